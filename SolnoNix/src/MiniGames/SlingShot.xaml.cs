/*
 * Runs a tap-timed slingshot minigame: the player picks a difficulty, taps once to stop a block
 * sliding along a horizontal bar and again to stop one on a vertical bar, and the two stop
 * positions set the ball's flight. After a spoken-style countdown, GameLoop posts
 * HandleBlockMovement, HandleProjectile and HandleScoreUpates to the main thread about every 30
 * ms, and m_Running decides which of them acts. Target_Pressed advances m_Running,
 * HandleProjectile animates the shot and records hits, and after five attempts HandleScoreUpates
 * ends the game as a win if at least two shots hit. Positions are kept in tile units and turned
 * into pixel margins with the TileSize and TileSizeY values computed in RenderGameObjects.
 */
using SolnoNix.Classes;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolnoNix.MiniGames {
  public partial class SlingShot : ContentPage {
    /// <summary>
    /// Set on the main thread by StartPlayerWon or StartPlayerLost and read by GameFinished to
    /// choose which result event to raise.
    /// </summary>
    private bool m_Won = false;
    /// <summary>
    /// Stops the game loop and guards StartPlayerWon and StartPlayerLost so only one of them runs
    /// per game.
    /// </summary>
    private bool m_Finished = false;
    /// <summary>
    /// 0, 1 or 2 from the three start buttons; it picks the enemy size and spawn range and is cast
    /// to MinigameHandler.Difficulty for the drink setup.
    /// </summary>
    private int m_Difficult = 0;
    /// <summary>
    /// Incremented on every failed intersection check, so one missed shot can add up to 20.
    /// </summary>
    private int m_Misses = 0;
    /// <summary>
    /// Incremented in Target_Pressed when a shot is launched, so during a flight it already holds
    /// that shot's 1-based number, which Hits.SetHit uses.
    /// </summary>
    private int m_Attempts = 0;
    private int m_MaxAttempts = 5;
    private Classes.MinigameMapHandler.GamePlayer m_Player;
    private Classes.MinigameMapHandler.MapData m_Map;
    /// <summary>
    /// Keeps OnAppearing's setup from running again when the page reappears.
    /// </summary>
    private bool m_OnPage = false;
    private int m_CurrentWidth;
    private int m_CurrentHeight;
    /// <summary>
    /// Last size handled by OnSizeAllocated; starting at zero means the first real size always
    /// triggers a re-render.
    /// </summary>
    private int m_PreviousWidth = 0;
    private int m_PreviousHeight = 0;
    private Hits m_Hits = new Hits();
    /// <summary>
    /// Phase of the current shot: First moves the horizontal block, Second moves the vertical
    /// block, Projectile starts a flight, None waits during a flight or after a hit, and Finish
    /// ends the game.
    /// </summary>
    private State m_Running = State.None;
    /// <summary>
    /// Block1 starts moving right so the first phase begins in motion; None freezes it.
    /// </summary>
    private Direction m_Block1Dir = Direction.Right;
    /// <summary>
    /// For the vertical block, Right means increasing Y and Left decreasing Y in
    /// HandleBlockMovement.
    /// </summary>
    private Direction m_Block2Dir = Direction.None;
    /// <summary>
    /// Five ball icons showing shots left; Target_Pressed hides and removes the last one on each
    /// launch.
    /// </summary>
    private List<GameObject> m_Icons = new List<GameObject>();
    /// <summary>
    /// Five star icons that start fully transparent; ShowHit reveals one per hit, left to right in
    /// list order.
    /// </summary>
    private List<GameObject> m_Stars = new List<GameObject>();
    private Image m_Bar = new Image();
    private GameObject m_Block = new GameObject();
    private Image m_Bar2 = new Image();
    private GameObject m_Block2 = new GameObject();
    private GameObject m_Ball = new GameObject();
    private GameObject m_Enemy = new GameObject();
    private GameObject m_Slingshot = new GameObject();
    /// <summary>
    /// False while SetupGame's work is pending so OnSizeAllocated doesn't lay out pieces that
    /// aren't in the panel yet.
    /// </summary>
    private bool m_IsSetUp = false;
    /// <summary>
    /// Both timestamps start at DateTime.MinValue, so the first start press and first tap always
    /// pass their debounce checks.
    /// </summary>
    private DateTime m_LastStart;
    private DateTime m_LastClick;

    private enum Direction {
      None,
      Left,
      Right
    }

    private enum State {
      None,
      First,
      Second,
      Projectile,
      Finish
    }

    /// <summary>
    /// One flag per attempt number 1 to 5; setting a flag twice leaves it set, so several hit
    /// frames in one shot count once.
    /// </summary>
    private class Hits {
      public bool Hit1 = false;
      public bool Hit2 = false;
      public bool Hit3 = false;
      public bool Hit4 = false;
      public bool Hit5 = false;

      /// <summary>
      /// Attempt numbers outside 1 to 5 match no case and are ignored.
      /// </summary>
      public void SetHit( int attempt ) {
        switch ( attempt ) {
          case 1:
            this.Hit1 = true;
            break;
          case 2:
            this.Hit2 = true;
            break;
          case 3:
            this.Hit3 = true;
            break;
          case 4:
            this.Hit4 = true;
            break;
          case 5:
            this.Hit5 = true;
            break;
        }
      }

      /// <summary>
      /// Returns how many of the five flags are set, from 0 to 5; two or more means a win.
      /// </summary>
      public int Count() {
        int count = 0;
        if ( this.Hit1 ) {
          count++;
        }
        if ( this.Hit2 ) {
          count++;
        }
        if ( this.Hit3 ) {
          count++;
        }
        if ( this.Hit4 ) {
          count++;
        }
        if ( this.Hit5 ) {
          count++;
        }

        return count;
      }
    }

    /// <summary>
    /// Position and size in tile units; pixel margins and sizes come from multiplying by the map's
    /// tile sizes.
    /// </summary>
    private class GameObject {
      public double X;
      public double Y;
      public double Width;
      public double Height;
      public Image Avatar = new Image();
    }

    /// <summary>
    /// Returning true consumes the back press, so the page stays and the exit page opens instead.
    /// </summary>
    protected override bool OnBackButtonPressed() {
      Globals.StartExitPage();
      return true;
    }


    public SlingShot() {
      InitializeComponent();

      // Each of the three start buttons sets a different difficulty before calling BeginGame.
      ImgStart.Released += this.Start_Released;
      ImgStartX2.Released += this.StartX2_Released;
      ImgStartX3.Released += this.StartX3_Released;

      // The static background image is loaded only when high graphics are off.
      if ( !Globals.IsHighGFX() ) {
        this.ImgBackground.Source = ImageHandler.GetImage( ImageHandler.Images.Background, ImageHandler.ImageType.GUI );
      }

      this.ImgPage.Source = ImageHandler.GetImage( ImageHandler.Images.gui_page, ImageHandler.ImageType.GUI );
      this.ImgHeader.Source = ImageHandler.GetImage( ImageHandler.Images.header_slingshot, ImageHandler.ImageType.GUI );
      this.ImgStart.Source = ImageHandler.GetImage( ImageHandler.Images.btn_easy, ImageHandler.ImageType.Buttons );
      this.ImgStartX2.Source = ImageHandler.GetImage( ImageHandler.Images.btn_normal, ImageHandler.ImageType.Buttons );
      this.ImgStartX3.Source = ImageHandler.GetImage( ImageHandler.Images.btn_hard, ImageHandler.ImageType.Buttons );
      this.ImgBoard.Source = ImageHandler.GetImage( ImageHandler.Images.bkg_slingshot, ImageHandler.ImageType.Backgrounds );
      this.ImgName.Source = ImageHandler.GetImage( ImageHandler.Images.name_panel, ImageHandler.ImageType.GUI );
      this.ImgScreen.Source = ImageHandler.GetImage( ImageHandler.Images.screen_slingshot, ImageHandler.ImageType.Graphics );
      this.ImgScreen2.Source = ImageHandler.GetImage( ImageHandler.Images.screen_slingshot2, ImageHandler.ImageType.Graphics );

      // The board is tapped many times per game, so its click sound is turned off here.
      this.ImgBoard.UseSound = false;

      NavigationPage.SetHasNavigationBar( this, false );

      this.LblStart.FontSize = CFont.GetFontSize( CFont.F_Size.Items );      
    }

    protected override void OnAppearing() {
      // OnAppearing can fire again after other pages close; the flag keeps the map and player from
      // being rebuilt mid-game.
      if ( m_OnPage ) {
        return;
      }

      m_OnPage = true;

      try {
        Sound.PlaySound( Sound.SoundsMP3.bkg_medieval );

        this.m_Finished = false;
        this.LblName.Text = MinigameHandler.CurrentPlayer.Name;

        this.m_Player = new Classes.MinigameMapHandler.GamePlayer();
        this.m_Map = new Classes.MinigameMapHandler.MapData();

        this.m_Map.ImageScore0.IsVisible = false;

        // Only the map settings used here are set; Max_X of 50 makes the board 50 tiles wide,
        // which fixes TileSize in RenderGameObjects.
        this.m_Map.Time = Globals.RandomNumber( 15, 30 );
        this.m_Map.Max_X = 50;
        this.m_Map.StartPosDivider = 6;
        this.m_Map.PlayerHeight = 5;
        this.m_Map.LblScore.TextColor = Color.Black;
        this.m_Map.PlayerWidth = 6;
        if ( !Globals.IsTesting ) {
          this.m_Map.LblScore.Text = "";
        }

        this.m_Map.MapTiles = new List<Classes.MinigameMapHandler.MapData.Tile>();

        // Once the player has finished this minigame more than Globals.HardModeCount times, the
        // easy button is hidden, leaving normal and hard.
        if ( MinigameHandler.CurrentPlayer.GamesFinished.Where( x => x == SolnoNix.Classes.Map.ETileType.SlingShot.ToString() ).Count() > Globals.HardModeCount ) {
          ImgStart.IsVisible = false;
        }
      }
      catch ( Exception ex ) {
        Globals.Log( "SlingShot.OnAppearing() " + ex.ToString() );
      }
    }

    /// <summary>
    /// Re-lays out the pieces when the page size changes, but only after BeginGame has set up the
    /// board and only when the integer size differs from the last one handled.
    /// </summary>
    protected override void OnSizeAllocated( double width, double height ) {
      base.OnSizeAllocated( width, height );

      try {
        if ( !m_IsSetUp ) {
          return;
        }

        m_CurrentWidth = (int)width;
        m_CurrentHeight = (int)height;
        if ( m_CurrentWidth == m_PreviousWidth &&
          m_CurrentHeight == m_PreviousHeight ) {
          return;
        }

        m_PreviousWidth = m_CurrentWidth;
        m_PreviousHeight = m_CurrentHeight;

        // Floored sizes are stored globally before re-rendering, presumably so GetGameScreenSize
        // in RenderGameObjects can work from them.
        Globals.GAME_WIDTH = Math.Floor( width );
        Globals.GAME_HEIGHT = Math.Floor( height );

        if ( m_Map != null && m_Map.ImgTimer != null ) {
          RenderGameObjects();
        }
      }
      catch ( Exception ex ) {
        Globals.Log( "SlingShot.OnSizeAllocated() " + ex.ToString() );
      }
    }

    /// <summary>
    /// Builds every visual piece once and adds it to PnlGameBoard on the main thread; the ball,
    /// enemy, blocks and bars get their sizes and margins later in RenderGameObjects.
    /// </summary>
    private void SetupGame() {
      Device.BeginInvokeOnMainThread( ( ) => {
        this.m_Map.ImgTimer.IsVisible = false;

        // Ball icons sit on row 1 at X = 4, 8, 12, 16 and 20, each 3 tiles square.
        for ( int i = 1; i <= 5; i++ ) {
          GameObject otherIcon = new GameObject { X = i * 4, Y = 1, Width = 3, Height = 3 };
          otherIcon.Avatar = new Image { Source = ImageHandler.GetImage( ImageHandler.Images.sling_ball, ImageHandler.ImageType.Graphics ) };
          otherIcon.Avatar.InputTransparent = true;
          otherIcon.Avatar.HorizontalOptions = LayoutOptions.Start;
          otherIcon.Avatar.VerticalOptions = LayoutOptions.Start;
          otherIcon.Avatar.Aspect = Aspect.AspectFit;
          this.m_Icons.Add( otherIcon );
          this.PnlGameBoard.Children.Add( otherIcon.Avatar );
        }

        // Stars mirror the icons from the right edge: X = 50 - 4i gives 46, 42, 38, 34 and 30.
        for ( int i = 1; i <= 5; i++ ) {
          GameObject otherIcon = new GameObject { X = 50 - ( i * 4 ), Y = 1, Width = 3, Height = 3 };
          otherIcon.Avatar = new Image { Source =  ImageHandler.GetImage( ImageHandler.Images.chest_star, ImageHandler.ImageType.Graphics ) };
          otherIcon.Avatar.InputTransparent = true;
          otherIcon.Avatar.HorizontalOptions = LayoutOptions.Start;
          otherIcon.Avatar.VerticalOptions = LayoutOptions.Start;
          otherIcon.Avatar.Aspect = Aspect.AspectFit;
          otherIcon.Avatar.Opacity = 0;
          this.m_Stars.Add( otherIcon );
          this.PnlGameBoard.Children.Add( otherIcon.Avatar );
        }

        // The slingshot sits in column 1, five rows above the board's bottom row count Max_Y.
        this.m_Slingshot = new GameObject { X = 1, Y = this.m_Map.Max_Y - 5, Width = 4, Height = 4 };
        this.m_Slingshot.Avatar = new Image { Source = ImageHandler.GetImage( ImageHandler.Images.slingshot, ImageHandler.ImageType.Graphics ) };
        this.m_Slingshot.Avatar.InputTransparent = true;
        this.m_Slingshot.Avatar.HorizontalOptions = LayoutOptions.Start;
        this.m_Slingshot.Avatar.VerticalOptions = LayoutOptions.Start;
        this.m_Slingshot.Avatar.Aspect = Aspect.AspectFit;
        this.PnlGameBoard.Children.Add( this.m_Slingshot.Avatar );

        //Add the bar
        this.m_Bar.BackgroundColor = Color.Transparent;
        this.m_Bar.InputTransparent = true;
        this.m_Bar.Source = ImageHandler.GetImage( ImageHandler.Images.bar_bkg, ImageHandler.ImageType.Graphics );
        this.m_Bar.HorizontalOptions = LayoutOptions.Start;
        this.m_Bar.VerticalOptions = LayoutOptions.Start;

        this.m_Bar.Aspect = Aspect.AspectFit;
        this.PnlGameBoard.Children.Add( this.m_Bar );

        //Add the Block
        this.m_Block.Avatar.BackgroundColor = Color.Black;
        this.m_Block.Avatar.InputTransparent = true;
        this.m_Block.Avatar.HorizontalOptions = LayoutOptions.Start;
        this.m_Block.Avatar.VerticalOptions = LayoutOptions.Start;
        this.PnlGameBoard.Children.Add( this.m_Block.Avatar );

        //Add the bar2
        this.m_Bar2.BackgroundColor = Color.Transparent;
        this.m_Bar2.Source = ImageHandler.GetImage( ImageHandler.Images.bar_bkg_vert, ImageHandler.ImageType.Graphics );
        this.m_Bar2.InputTransparent = true;
        this.m_Bar2.HorizontalOptions = LayoutOptions.Start;
        this.m_Bar2.VerticalOptions = LayoutOptions.Start;
        this.m_Bar2.Aspect = Aspect.AspectFit;
        this.PnlGameBoard.Children.Add( this.m_Bar2 );

        //Add the Block2
        this.m_Block2.Avatar.BackgroundColor = Color.Black;
        this.m_Block2.Avatar.InputTransparent = true;
        this.m_Block2.Avatar.HorizontalOptions = LayoutOptions.Start;
        this.m_Block2.Avatar.VerticalOptions = LayoutOptions.Start;
        this.PnlGameBoard.Children.Add( this.m_Block2.Avatar );

        //Add the Ball
        this.m_Ball.Avatar.BackgroundColor = Color.Transparent;
        this.m_Ball.Avatar.Source = ImageHandler.GetImage( ImageHandler.Images.sling_ball, ImageHandler.ImageType.Graphics);
        this.m_Ball.Avatar.InputTransparent = true;
        this.m_Ball.Avatar.HorizontalOptions = LayoutOptions.Start;
        this.m_Ball.Avatar.VerticalOptions = LayoutOptions.Start;
        this.PnlGameBoard.Children.Add( this.m_Ball.Avatar );

        //Add the enemy
        this.m_Enemy.Avatar.BackgroundColor = Color.Transparent;
        this.m_Enemy.Avatar.InputTransparent = true;
        this.m_Enemy.Avatar.Source = ImageHandler.GetImage( ImageHandler.Images.shield_target, ImageHandler.ImageType.Graphics);
        this.m_Enemy.Avatar.HorizontalOptions = LayoutOptions.Start;
        this.m_Enemy.Avatar.VerticalOptions = LayoutOptions.Start;
        this.m_Enemy.Avatar.Aspect = Aspect.AspectFit;
        this.PnlGameBoard.Children.Add( this.m_Enemy.Avatar );


        // The countdown and starting grid are added after the game pieces, so they come later in
        // the child order and draw over them.
        this.PnlGameBoard.Children.Add( this.m_Map.TimeComponent );
        this.PnlGameBoard.Children.Add( this.m_Map.StartingGrid );

        this.ImgBoard.UseClickEffect = false;
        // Taps on either the board or the background drive the shot phases through Target_Pressed;
        // Released is wired to an empty handler.
        this.ImgBoard.Pressed += this.Target_Pressed;
        this.ImgBoard.Released += this.Target_Released;

        this.ImgBackground.UseClickEffect = false;
        this.ImgBackground.Pressed += this.Target_Pressed;
        this.ImgBackground.Released += this.Target_Released;
      } );
    }

    /// <summary>
    /// Runs the round on a background task: it places the pieces, shows a 3-2-1-GO countdown one
    /// second apart, and then ticks every 30 ms until the game finishes or the app exits. All UI
    /// work is posted to the main thread.
    /// </summary>
    private async void GameLoop() {
      await Task.Factory.StartNew( async ( ) => {

        //Starting formation
        Device.BeginInvokeOnMainThread( ( ) => {
          // Block starts at X 15 on row 22, which is the horizontal bar's row in
          // RenderGameObjects, and Block2 at Y 8 in column 2, the vertical bar's column.
          this.m_Block.X = 15;
          this.m_Block.Y = 22;
          this.m_Block.Avatar.Margin = new Thickness( this.m_Block.X * this.m_Map.TileSize, this.m_Block.Y * this.m_Map.TileSizeY, 0, 0 );

          this.m_Block2.X = 2;
          this.m_Block2.Y = 8;
          this.m_Block2.Avatar.Margin = new Thickness( this.m_Block2.X * this.m_Map.TileSize, this.m_Block2.Y * this.m_Map.TileSizeY, 0, 0 );

          this.m_Ball.X = 10;
          this.m_Ball.Y = 15;
          this.m_Ball.Avatar.Margin = new Thickness( this.m_Ball.X * this.m_Map.TileSize, this.m_Ball.Y * this.m_Map.TileSizeY, 0, 0 );

          // RenderEnemy also resets the ball to (6, 19), so the ball position set just above is
          // replaced before the first frame.
          this.RenderEnemy();

          this.m_Map.StartingTimer( "3", true );
        } );

        await Task.Delay( 1000 );

        Device.BeginInvokeOnMainThread( ( ) => {
          this.m_Map.StartingTimer( "2", true );
        } );

        await Task.Delay( 1000 );

        Device.BeginInvokeOnMainThread( ( ) => {
          this.m_Map.StartingTimer( "1", true );
        } );

        await Task.Delay( 1000 );

        Device.BeginInvokeOnMainThread( ( ) => {
          this.m_Map.StartingTimer( "GO!", true );
        } );

        await Task.Delay( 1000 );

        Device.BeginInvokeOnMainThread( ( ) => {
          // An empty text with false hides the countdown display.
          this.m_Map.StartingTimer( "", false );
        } );

        //Start with the first one
        this.m_Running = State.First;

        while ( this.m_Finished == false && Globals.Exited == false ) {
          try {
            Device.BeginInvokeOnMainThread( ( ) => {
              try {
                // Checked again inside the posted work because a callback queued before the game
                // ended can still run after.
                if ( this.m_Finished || Globals.Exited ) {
                  return;
                }

                this.HandleBlockMovement();
                this.HandleProjectile();

                if ( this.m_Finished || Globals.Exited ) {
                  return;
                }

                // Scoring runs after movement and projectile handling in the same tick, so a
                // Finish set by HandleProjectile is seen on a later tick.
                this.HandleScoreUpates();
              }
              catch ( Exception ex ) {
                Globals.Log( "SlingShot.GameLoop() " + ex.ToString() );
              }
            } );

            // The loop exits on the next check after StartPlayerWon or StartPlayerLost sets
            // m_Finished.
            if ( this.m_Finished || Globals.Exited ) {
              break;
            }

            await Task.Delay( 30 );
          }
          catch ( Exception ex ) {
            Globals.Log( "SlingShot.GameLoop() outer " + ex.ToString() );
          }
        }
      } );
    }

    /// <summary>
    /// Ends the game once all attempts are used and HandleProjectile has set Finish; m_Finished
    /// keeps this from firing on every later tick.
    /// </summary>
    private void HandleScoreUpates() {

      if ( this.m_Attempts >= this.m_MaxAttempts
          && this.m_Running == State.Finish 
          && this.m_Finished == false ) {
        if ( this.m_Hits.Count() >= 2 ) {
          this.StartPlayerWon();
        }
        else {
          this.StartPlayerLost();
        }
      }
    }

    /// <summary>
    /// Called each tick but acts only in State.Projectile; setting State.None first stops later
    /// ticks from starting a second flight while this one is awaiting. The horizontal stop sets the
    /// flight's x distance and the vertical stop its rise.
    /// </summary>
    private async void HandleProjectile() {
      if ( m_Running == State.Projectile ) {
        m_Running = State.None;

        // Worked example with TileSize 20 and the block at X 15: 15*20 - (200 - 10) = 110 pixels
        // before scaling.
        double toX = m_Block.X * m_Map.TileSize - ( ( m_Map.TileSize * 10 ) - 10 );
        // (13 - Block2.Y) tiles of rise: with Block2.Y 8 and TileSizeY 20 this is 5*20 = 100.
        // Stops at Y 13 or lower on screen give zero or negative rise.
        double barY = ( 16 - m_Block2.Y - 4 + 1 ) * m_Map.TileSizeY;
        // A rise of 5 pixels or less is replaced by a random value between one and two tile
        // heights, so the ball still goes up.
        if ( barY <= 5 ) {
          barY = Globals.RandomNumber( (int)m_Map.TileSizeY, (int)( m_Map.TileSizeY * 2 ) );
        }

        // Both distances are scaled by 1.5 after the low-rise check, so the example above becomes
        // 165 across and 150 up.
        toX *= 1.5;
        barY *= 1.5;

        // The clamp is tested after scaling against the board's pixel width, TileSize * Max_X.
        if ( ( toX ) > ( m_Map.TileSize * m_Map.Max_X ) ) {
          toX = m_Map.TileSize * ( m_Map.Max_X - ( ( m_Ball.X * m_Map.TileSize ) ) );
        }

        // The flight is 20 straight-line steps of equal size; with the example, each step moves
        // 8.25 pixels right and 7.5 up.
        double lengthX = toX / 20;
        double lengthY = barY / 20;

        bool hit = false;
        for ( int i = 1; i <= 20; i++ ) {
          // The ball moves from its current margin, so each flight starts where RenderEnemy last
          // placed it.
          m_Ball.Avatar.Margin = new Thickness( m_Ball.Avatar.Margin.Left + lengthX, m_Ball.Avatar.Margin.Top - lengthY, 0, 0 );

          // 20 steps of 50 ms give a flight of about one second; each step checks the ball against
          // the enemy.
          await Task.Delay( 50 );

          hit = this.Intersected();
          // The first overlap ends the flight early and hands off to ShowHit, which resets the
          // round after its own delay.
          if ( hit ) {
            Sound.PlaySound( Sound.SoundsMP3.coin );
            this.ShowHit();
            break;
          }
        }

        // After the last attempt the game waits half a second and then freezes both blocks and
        // sets Finish, which HandleScoreUpates turns into a win or loss.
        if ( m_Attempts >= m_MaxAttempts ) {
          if ( m_Hits.Count() < 2 ) {
            Sound.PlaySound( Sound.SoundsMP3.lost );
          }

          await Task.Delay( 500 );
          m_Block1Dir = Direction.None;
          m_Block2Dir = Direction.None;
          m_Running = State.Finish;
        }
        else if ( hit == false ) {
          RenderEnemy();

          m_Block1Dir = Direction.Right;
          m_Block2Dir = Direction.None;
          m_Running = State.First;

        }
      }
    }

    /// <summary>
    /// Swaps the enemy for one of two explosion images and shows the next star, then after one
    /// second restores the target and starts the next shot if attempts remain.
    /// </summary>
    private async void ShowHit() {
      await Task.Factory.StartNew( async ( ) => {
        Device.BeginInvokeOnMainThread( ( ) => {
          if ( Globals.RandomNumber( 1, 2 ) == 1 ) {
            m_Enemy.Avatar.Source = ImageHandler.GetImage( ImageHandler.Images.explosion01, ImageHandler.ImageType.Graphics );
          }
          else {
            m_Enemy.Avatar.Source = ImageHandler.GetImage( ImageHandler.Images.explosion02, ImageHandler.ImageType.Graphics );
          }

          // Stars stay in the order SetupGame added them, so the first hit lights the star at X
          // 46, the next at X 42, and so on.
          foreach ( GameObject star in this.m_Stars ) {
            if ( star.Avatar.Opacity == 0 ) {
              star.Avatar.Opacity = 1;
              break;
            }
          }
        } );

        await Task.Delay( 1000 );

        // After the last attempt nothing is reset here; HandleProjectile has already moved the
        // game toward Finish.
        if ( m_Attempts < m_MaxAttempts ) {
          Device.BeginInvokeOnMainThread( ( ) => {
            m_Enemy.Avatar.Source = ImageHandler.GetImage( ImageHandler.Images.shield_target, ImageHandler.ImageType.Graphics );
            RenderEnemy();

            m_Block1Dir = Direction.Right;
            m_Block2Dir = Direction.None;
            m_Running = State.First;
          } );
        }
      } );
    }

    /// <summary>
    /// Tests the ball's current pixel rectangle against the enemy's, records a hit for the current
    /// attempt, and counts a miss otherwise.
    /// </summary>
    private bool Intersected() {
      // The ball rectangle uses its margin and its rendered Width and Height, so it follows the
      // animated position.
      Rectangle ballRect = new Rectangle {
        X = m_Ball.Avatar.Margin.Left,
        Y = m_Ball.Avatar.Margin.Top,
        Width = m_Ball.Avatar.Width,
        Height = m_Ball.Avatar.Height
      };

      // The enemy rectangle comes from its tile position times the tile sizes, which matches the
      // margin RenderEnemy gives it.
      Rectangle enemyRect = new Rectangle {
        X = m_Enemy.X * m_Map.TileSize,
        Y = m_Enemy.Y * m_Map.TileSizeY,
        Width = m_Enemy.Avatar.Width,
        Height = m_Enemy.Avatar.Height
      };

      if ( ballRect.IntersectsWith( enemyRect ) ) {
        this.m_Hits.SetHit( this.m_Attempts );

        return true;
      }

      this.m_Misses++;

      return false;
    }

    /// <summary>
    /// Moves one block one tile per tick, depending on the phase, and bounces it between fixed
    /// limits; the tick that reverses direction doesn't move the block.
    /// </summary>
    private void HandleBlockMovement() {
      if ( this.m_Running == State.First ) {
        if ( this.m_Block1Dir == Direction.Left ) {
          // Block1 travels between X 11 and X 38, inside the horizontal bar, which starts at tile
          // 10 and is 30 tiles wide.
          if ( this.m_Block.X <= 11 ) {
            this.m_Block1Dir = Direction.Right;
          }
          else {
            this.m_Block.X--;
            this.m_Block.Avatar.Margin = new Thickness( this.m_Block.X * this.m_Map.TileSize, this.m_Block.Y * this.m_Map.TileSizeY, 0, 0 );
          }
        }
        else if ( this.m_Block1Dir == Direction.Right ) {
          if ( this.m_Block.X >= 38 ) {
            this.m_Block1Dir = Direction.Left;
          }
          else {
            this.m_Block.X++;
            this.m_Block.Avatar.Margin = new Thickness( this.m_Block.X * this.m_Map.TileSize, this.m_Block.Y * this.m_Map.TileSizeY, 0, 0 );
          }
        }
      }

      if ( this.m_Running == State.Second ) {
        if ( this.m_Block2Dir == Direction.Left ) {
          // Block2 travels between Y 4 and Y 16, inside the vertical bar, which starts at row 3
          // and is 14 rows high.
          if ( this.m_Block2.Y <= 4 ) {
            this.m_Block2Dir = Direction.Right;
          }
          else {
            this.m_Block2.Y--;
            this.m_Block2.Avatar.Margin = new Thickness( this.m_Block2.X * this.m_Map.TileSize, this.m_Block2.Y * this.m_Map.TileSizeY, 0, 0 );
          }
        }
        else if ( this.m_Block2Dir == Direction.Right ) {
          if ( this.m_Block2.Y >= 16 ) {
            this.m_Block2Dir = Direction.Left;
          }
          else {
            this.m_Block2.Y++;
            this.m_Block2.Avatar.Margin = new Thickness( this.m_Block2.X * this.m_Map.TileSize, this.m_Block2.Y * this.m_Map.TileSizeY, 0, 0 );
          }
        }
      }
    }

    /// <summary>
    /// Marks the game finished, plays the win sound, sets up the winner's drinks for the chosen
    /// difficulty, shows the win text, and closes the page after four seconds.
    /// </summary>
    private async void StartPlayerWon() {
      if ( m_Finished ) {
        return;
      }

      // Set before any other work so a second call, from a later tick or a late callback, returns
      // at the guard.
      this.m_Finished = true;

      Sound.PlaySound( Sound.SoundsMP3.won );

      MinigameHandler.SetupWinnerDrinks( (MinigameHandler.Difficulty)this.m_Difficult );
      MinigameHandler.WonWithAssign = true;

      Device.BeginInvokeOnMainThread( ( ) => {
        this.m_Won = true;
        this.ImgWinLose.IsVisible = true;
        this.ImgWinLose.Source = ImageHandler.GetImage( ImageHandler.Images.text_win, ImageHandler.ImageType.Graphics );
      } );

      await Task.Factory.StartNew( async ( ) => {
        await Task.Delay( 4000 );

        Device.BeginInvokeOnMainThread( ( ) => {
          this.GameFinished();
        } );
      } );
    }

    /// <summary>
    /// Same flow as StartPlayerWon, but it sets up the loser's drinks and shows the drink text at
    /// the bottom before the four-second close.
    /// </summary>
    private async void StartPlayerLost() {
      if ( m_Finished ) {
        return;
      }

      m_Finished = true;

      MinigameHandler.SetupLooserDrinks( (MinigameHandler.Difficulty)this.m_Difficult );

      Device.BeginInvokeOnMainThread( ( ) => {
        this.m_Won = false;
        this.ImgWinLose.IsVisible = true;
        this.ImgWinLose.Source = ImageHandler.GetImage( ImageHandler.Images.text_lose, ImageHandler.ImageType.Graphics );
        this.m_Map.StartingTimerBottom( Globals.DrinkWord() + " " + Globals.GetDrinks(), true );
      } );

      await Task.Factory.StartNew( async ( ) => {
        await Task.Delay( 4000 );

        Device.BeginInvokeOnMainThread( ( ) => {
          this.GameFinished();
        } );
      } );
    }


    /// <summary>
    /// Sets the enemy's size in tiles: 8 for difficulty 0, 5 for 1, and 2 for any other value.
    /// </summary>
    private void SetupEnemy() {
      if ( m_Difficult == 0 ) {
        this.m_Enemy.Width = 8;
        this.m_Enemy.Height = 8;
      }
      else if ( m_Difficult == 1 ) {
        this.m_Enemy.Width = 5;
        this.m_Enemy.Height = 5;
      }
      else {
        this.m_Enemy.Width = 2;
        this.m_Enemy.Height = 2;
      }
    }

    /// <summary>
    /// Puts the ball back at (6, 19) and places the enemy at random inside a range that narrows
    /// vertically and widens horizontally as the difficulty rises, then applies both pixel margins.
    /// </summary>
    private void RenderEnemy() {
      this.m_Ball.X = 6;
      this.m_Ball.Y = 19;

      if ( m_Difficult == 0 ) {
        this.SetupEnemy();

        m_Enemy.X = Globals.RandomNumber( 12, 39 );
        m_Enemy.Y = Globals.RandomNumber( 5, 12 );

        //Just to make sure not to block
        if ( m_Enemy.X < 20 && m_Enemy.Y > 7 ) {
          m_Enemy.X = Globals.RandomNumber( 12, 39 );
          m_Enemy.Y = Globals.RandomNumber( 5, 12 );
        }

      }
      else if ( m_Difficult == 1 ) {
        this.SetupEnemy();

        m_Enemy.X = Globals.RandomNumber( 10, 42 );
        m_Enemy.Y = Globals.RandomNumber( 5, 15 );

        //Just to make sure not to block
        if ( m_Enemy.X < 20 && m_Enemy.Y > 8 ) {
          m_Enemy.X = Globals.RandomNumber( 10, 42 );
          m_Enemy.Y = Globals.RandomNumber( 5, 15 );
        }
      }
      else {
        this.SetupEnemy();

        m_Enemy.X = Globals.RandomNumber( 10, 44 );
        m_Enemy.Y = Globals.RandomNumber( 5, 17 );

        //Just to make sure not to block
        if ( m_Enemy.X < 20 && m_Enemy.Y > 9 ) {
          m_Enemy.X = Globals.RandomNumber( 10, 44 );
          m_Enemy.Y = Globals.RandomNumber( 5, 17 );
        }
      }

      // Margins use the current tile sizes, so calling this before RenderGameObjects has set them
      // places pieces with whatever tile size the map holds.
      this.m_Ball.Avatar.Margin = new Thickness( this.m_Map.TileSize * this.m_Ball.X, this.m_Map.TileSizeY * this.m_Ball.Y, 0, 0 );
      this.m_Enemy.Avatar.Margin = new Thickness( this.m_Map.TileSize * this.m_Enemy.X, this.m_Map.TileSizeY * this.m_Enemy.Y, 0, 0 );
    }


    /// <summary>
    /// Recomputes the tile sizes from the game screen size and resizes and repositions every piece
    /// on the main thread.
    /// </summary>
    private void RenderGameObjects() {
      try {
        Device.BeginInvokeOnMainThread( ( ) => {
          try {
            var dims = Classes.MinigameMapHandler.GetGameScreenSize();
            var width = dims.Item1;
            var height = dims.Item2;

            this.m_Map.BoardHeight = height;
            this.m_Map.BoardWidth = width;
            // With a 1000-pixel-wide board and Max_X 50, TileSize is 20, so a piece at X 15 sits
            // 300 pixels from the left.
            this.m_Map.TileSize = ( (double)width / (double)m_Map.Max_X );
            this.m_Map.TileSizeY = ( (double)height / (double)m_Map.Max_Y );

            this.PnlGameBoard.WidthRequest = this.m_Map.TileSize * this.m_Map.Max_X;
            this.PnlGameBoard.HeightRequest = this.m_Map.TileSizeY * this.m_Map.Max_Y;
            this.ImgBoard.WidthRequest = Convert.ToDouble( width );
            this.ImgBoard.HeightRequest = Convert.ToDouble( height );
            // The timer image is square, with both sides taken from the width divided by
            // ScoreSizeY.
            m_Map.ImgTimer.WidthRequest = Convert.ToInt32( width / this.m_Map.ScoreSizeY );
            m_Map.ImgTimer.HeightRequest = Convert.ToInt32( width / m_Map.ScoreSizeY );

            m_Bar.WidthRequest = this.m_Map.TileSize * 30;
            m_Bar.HeightRequest = this.m_Map.TileSize * 2;
            // The horizontal bar spans tiles 10 to 40 on row 22, the same row Block1 moves along.
            m_Bar.Margin = new Thickness( this.m_Map.TileSize * 10, this.m_Map.TileSizeY * 22, 0, 0 );

            // The block's thickness is a fixed 5 pixels whatever the tile size, and its height is
            // two tiles; Block2 below is the reverse.
            m_Block.Avatar.WidthRequest = 1 * 5;
            m_Block.Avatar.HeightRequest = this.m_Map.TileSize * 2;
            m_Block.Avatar.Margin = new Thickness( this.m_Map.TileSize * this.m_Block.X, this.m_Map.TileSizeY * this.m_Block.Y, 0, 0 );

            m_Bar2.WidthRequest = this.m_Map.TileSize * 2;
            m_Bar2.HeightRequest = this.m_Map.TileSizeY * 14;
            m_Bar2.Margin = new Thickness( this.m_Map.TileSize * 2, this.m_Map.TileSizeY * 3, 0, 0 );

            m_Block2.Avatar.WidthRequest = this.m_Map.TileSize * 2;
            m_Block2.Avatar.HeightRequest = 1 * 5;
            m_Block2.Avatar.Margin = new Thickness( this.m_Map.TileSize * this.m_Block2.X, this.m_Map.TileSizeY * this.m_Block2.Y, 0, 0 );

            m_Ball.Avatar.WidthRequest = this.m_Map.TileSize * 2;
            m_Ball.Avatar.HeightRequest = this.m_Map.TileSize * 2;
            m_Ball.Avatar.Margin = new Thickness( this.m_Map.TileSize * this.m_Ball.X, this.m_Map.TileSizeY * this.m_Ball.Y, 0, 0 );

            // Enemy height uses TileSize rather than TileSizeY, so the target keeps the same pixel
            // proportions on any board shape.
            m_Enemy.Avatar.WidthRequest = this.m_Map.TileSize * this.m_Enemy.Width;
            m_Enemy.Avatar.HeightRequest = this.m_Map.TileSize * this.m_Enemy.Height;
            m_Enemy.Avatar.Margin = new Thickness( this.m_Map.TileSize * this.m_Enemy.X, this.m_Map.TileSizeY * this.m_Enemy.Y, 0, 0 );

            foreach ( GameObject gameObject in this.m_Icons ) {
              gameObject.Avatar.WidthRequest = this.m_Map.TileSize * gameObject.Width;
              gameObject.Avatar.HeightRequest = this.m_Map.TileSize * gameObject.Height;
              // Icons and stars are positioned with TileSize on both axes, unlike the game pieces,
              // which use TileSizeY for the top margin.
              gameObject.Avatar.Margin = new Thickness( this.m_Map.TileSize * gameObject.X, this.m_Map.TileSize * gameObject.Y, 0, 0 );
            }

            foreach ( GameObject gameObject in this.m_Stars ) {
              gameObject.Avatar.WidthRequest = this.m_Map.TileSize * gameObject.Width;
              gameObject.Avatar.HeightRequest = this.m_Map.TileSize * gameObject.Height;
              gameObject.Avatar.Margin = new Thickness( this.m_Map.TileSize * gameObject.X, this.m_Map.TileSize * gameObject.Y, 0, 0 );
            }

            this.m_Slingshot.Avatar.WidthRequest = this.m_Map.TileSize * this.m_Slingshot.Width;
            this.m_Slingshot.Avatar.HeightRequest = this.m_Map.TileSize * this.m_Slingshot.Height;
            this.m_Slingshot.Avatar.Margin = new Thickness( this.m_Map.TileSize * this.m_Slingshot.X, this.m_Map.TileSizeY * this.m_Slingshot.Y, 0, 0 );
          }
          catch ( Exception ex ) {
            Globals.Log( "SlingShot.RenderGameObjects() " + ex.ToString() );
          }
        } );
      }
      catch ( Exception ex ) {
        Globals.Log( "SlingShot.RenderGameObjects() outer " + ex.ToString() );
      }
    }

    /// <summary>
    /// Hides this page first and then raises the won or lost event according to m_Won.
    /// </summary>
    private void GameFinished() {
      PageHandler.HidePage( "SlingShot.GameFinished()" );

      if ( m_Won ) {
        MinigameHandler.RaiseMiniGameWon();
      }
      else {
        MinigameHandler.RaiseMiniGameLost();
      }
    }

    private void Start_Released( object sender, EventArgs e ) {
      // Presses within three seconds of the last accepted start press are ignored, which also
      // covers the other two start buttons.
      if ( this.m_LastStart.AddSeconds( 3 ) > DateTime.Now ) {
        return;
      }

      this.m_LastStart = DateTime.Now;

      this.m_Difficult = 0;
      BeginGame();
    }

    private void StartX2_Released( object sender, EventArgs e ) {
      if ( this.m_LastStart.AddSeconds( 3 ) > DateTime.Now ) {
        return;
      }

      this.m_LastStart = DateTime.Now;

      this.m_Difficult = 1;
      BeginGame();
    }

    private void StartX3_Released( object sender, EventArgs e ) {
      if ( this.m_LastStart.AddSeconds( 3 ) > DateTime.Now ) {
        return;
      }
      this.m_LastStart = DateTime.Now;

      this.m_Difficult = 2;
      BeginGame();
    }

    /// <summary>
    /// Swaps the start panel for the board and prepares the game. SetupGame and RenderGameObjects
    /// only post their work, and on the main thread it runs in posting order, so the pieces exist
    /// before they are laid out. GameLoop then starts the countdown.
    /// </summary>
    private void BeginGame() {
      try {
        this.PnlBegin.IsVisible = false;
        this.PnlGameBoard.IsVisible = true;

        // m_IsSetUp is set true right after SetupGame posts its work, so OnSizeAllocated can
        // re-render from then on.
        this.m_IsSetUp = false;
        this.SetupGame();
        this.m_IsSetUp = true;
        this.SetupEnemy();
        this.RenderGameObjects();
        this.GameLoop();
      }
      catch ( Exception ex ) {
        Globals.Log( "SlingShot.BeginGame() " + ex.ToString() );
      }
    }

    /// <summary>
    /// Advances the shot: the first accepted tap stops the horizontal block and starts the vertical
    /// one, and the second stops it, uses up one attempt and launches the flight. Taps in any other
    /// phase only update the debounce time.
    /// </summary>
    private void Target_Pressed( object sender, EventArgs e ) {
      try {
        // Taps less than half a second after the last accepted one are dropped, so a double tap
        // can't skip the vertical phase.
        if ( this.m_LastClick.AddSeconds( 0.5 ) > DateTime.Now ) {
          return;
        }

        this.m_LastClick = DateTime.Now;

        if ( this.m_Running == State.First ) {
          //Stop left to right block
          this.m_Running = State.Second;
          Sound.PlayButtonPlop();

          this.m_Block1Dir = Direction.None;
          this.m_Block2Dir = Direction.Right;
        }
        else if ( this.m_Running == State.Second ) {
          //Stop bottom to top block
          this.m_Running = State.Projectile;
          Sound.PlayButtonPlop();

          this.m_Block2Dir = Direction.None;
          // The attempt is counted before the flight, so Intersected records the hit under this
          // attempt's number.
          this.m_Attempts++;

          // The last icon in the list is the one at X 20, so shots-left icons disappear from right
          // to left.
          if ( this.m_Icons.Count > 0 ) {
            this.m_Icons.LastOrDefault().Avatar.IsVisible = false;
            this.m_Icons.Remove( this.m_Icons.LastOrDefault() );
          }
        }
      }
      catch ( Exception ex ) {
        Globals.Log( "SlingShot.Target_Pressed() " + ex.ToString() );
      }
    }

    private void Target_Released( object sender, EventArgs e ) {

    }
  }
}
