/*
 * Runs a Pong minigame page. The current player's paddle on the right side plays first to three
 * goals against a computer paddle or a second local player on the left. A tap on a start button or
 * on a player entry leads to StartGame, which builds every view in SetupGame, sizes it in
 * RenderGameObjects and then starts GameLoop. After a countdown, GameLoop queues one frame on the
 * main thread about every 50 ms; each frame moves the computer paddle and ball, applies
 * button-driven paddle movement, advances animations and the timer, and checks for three goals.
 * Positions use a logical grid Max_X units wide and Max_Y high, turned into pixels through
 * TileSize and TileSizeY, while the ball and computer paddle are tracked directly in their view
 * margins. When a side reaches three, StartPlayerWon or StartPlayerLost stops the loop and
 * GameFinished reports the result to MinigameHandler.
 */
using SolnoNix.Classes;
using static SolnoNix.Classes.MinigameMapHandler;
using SolnoNix.Controls;
using SolnoNix.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolnoNix.MiniGames
{
  public partial class Pong : ContentPage
  {
    /// <summary>
    /// m_Won decides whether GameFinished raises the won or the lost event. m_Finished, once set by
    /// StartPlayerWon or StartPlayerLost, ends GameLoop and blocks a second end-of-game run.
    /// </summary>
    private bool m_Won = false, m_Finished = false;

    /// <summary>
    /// Base speed in logical units per frame. It sets the paddle step in HandleSideways, the
    /// computer paddle step (MinSpeed + 1) and the random ranges for ball offsets. HandleTime
    /// raises it by one every 16 counted seconds, so from 2 it becomes 3 after 16 seconds and 4
    /// after 32.
    /// </summary>
    public int MinSpeed = 2;

    /// <summary>
    /// Goals scored by the left side, computer or second player, counted when the ball leaves past
    /// the right edge; reaching 3 means the current player loses.
    /// </summary>
    private int LeftScore = 0;
    /// <summary>
    /// Goals scored by the current player on the right, counted when the ball passes the left edge;
    /// reaching 3 is a win.
    /// </summary>
    private int RightScore = 0;

    /// <summary>
    /// The current player's paddle. X stays at Max_X - 50 while Y moves, and its five sprite views
    /// are kept on the same spot.
    /// </summary>
    private GamePlayer m_Player;
    /// <summary>
    /// The second paddle, used only when m_IsVsPlayer is set; it sits at X = 30 and is handled like
    /// the current player's paddle.
    /// </summary>
    private GamePlayer m_Opponent;
    /// <summary>
    /// Board settings, controls and tiles: the ball, plus the computer paddle when not in vs mode.
    /// A new one is created in each OnAppearing that gets past the m_OnPage check.
    /// </summary>
    private MapData m_Map;

    /// <summary>
    /// Sprite sources for the computer paddle's two frames, loaded in SetupGame.
    /// </summary>
    private ImageSource m_CachedEneStand;
    private ImageSource m_CachedEneWalk;

    /// <summary>
    /// Set by HandleVsPlayer. When true, the left paddle is driven by a second pair of buttons
    /// instead of by HandleEnemy.
    /// </summary>
    private bool m_IsVsPlayer = false;
    /// <summary>
    /// The Globals.Players entry whose name matched the tapped item. Its AvatarIndex picks the
    /// opponent sprites and its Name labels the left side.
    /// </summary>
    private Classes.Player m_OpponentObject = null;

    /// <summary>
    /// Items built by ShowVsPlayers, kept so that OnSizeAllocated can put them back into LstPlayers
    /// after a resize.
    /// </summary>
    private List<SelectPlayerItem> m_Players   = new List<SelectPlayerItem>();

    /// <summary>
    /// Both are cleared for the pause after a goal, and HandleBall sets them again once
    /// m_GoalCounter passes 20.
    /// </summary>
    private bool m_BallMoving  = true;
    private bool m_IsEnemyMoving = true;

    /// <summary>
    /// Set a day in the past so that the first tap passes the three-second repeat check in
    /// HandleVsPlayer.
    /// </summary>
    private DateTime m_LastVSStart = DateTime.Now.AddDays(-1);

    /// <summary>
    /// Makes OnAppearing run its setup only once; nothing in this page clears it.
    /// </summary>
    private bool m_OnPage = false;

    /// <summary>
    /// The last size seen by OnSizeAllocated, so that an allocation with an unchanged size does no
    /// work.
    /// </summary>
    private int m_CurrentWidth = 0;
    private int m_CurrentHeight = 0;
    private int m_PreviousWidth = 0;
    private int m_PreviousHeight = 0;

    /// <summary>
    /// Goal counters drawn on the board. RenderGameObjects places m_LeftScore 8 units from the left
    /// and m_RightScore 16 units before Max_X.
    /// </summary>
    private Label m_LeftScore;
    private Label m_RightScore;

    /// <summary>
    /// A shared overlay: it shows the goal image during the pause after a goal, and at the end it
    /// is reused for the win or lose image.
    /// </summary>
    private Image Goal;

    /// <summary>
    /// The left label shows the computer or opponent name and the right label the current player's
    /// name.
    /// </summary>
    private Label m_LeftName;
    private Label m_RightName;

    /// <summary>
    /// Frame counters. m_TimeCounter counts frames toward one second, m_TimeSpeedCounter counts
    /// seconds toward a speed step, m_BallCounter drives the ball frames and m_GoalCounter the
    /// pause after a goal.
    /// </summary>
    private int m_TimeCounter = 0;
    private int m_TimeSpeedCounter = 0;
    private int m_BallCounter = 0;
    private int m_GoalCounter = 0;
    /// <summary>
    /// These stay at DateTime.MinValue until the first win or loss, so the ten-second checks in
    /// StartPlayerWon and StartPlayerLost pass the first time.
    /// </summary>
    private DateTime m_LastWon;
    private DateTime m_LastLost;

    /// <summary>
    /// Walk-cycle counters for the two human paddles, used by HandlePlayerAnimation.
    /// </summary>
    private int m_PlayerCounter = 0;
    private int m_OpponentCounter = 0;

    /// <summary>
    /// m_LastFinish limits GameFinished to one run per 15 seconds. m_IsSetUp lets OnSizeAllocated
    /// render only after SetupGame has built the views. m_LastStart is shared by both start
    /// buttons.
    /// </summary>
    private DateTime m_LastFinish = DateTime.Now.AddDays(-1);
    private bool m_IsSetUp = false;
    private DateTime m_LastStart = DateTime.Now.AddDays(-1);

    protected override bool OnBackButtonPressed()
    {
      // Show the exit page instead of going back
      Globals.StartExitPage();
      // Returning true tells Xamarin.Forms that the press was handled, so the page is not popped.
      return true;
    }

    /// <summary>
    /// Wires the two start buttons and loads the fixed artwork; game objects are created later, in
    /// OnAppearing and SetupGame.
    /// </summary>
    public Pong()
    {
      InitializeComponent();

      ImgStart.Released += Start_Released;
      ImgStartPlayer.Released += StartPlayer_Released;

      // The first background layer is filled only when high graphics are off; ImgBackground2 is
      // filled in both cases.
      if (!Globals.IsHighGFX())
        ImgBackground.Source = ImageHandler.GetImage(ImageHandler.Images.Background, ImageHandler.ImageType.GUI);
      
      ImgBackground2.Source = ImageHandler.GetImage(ImageHandler.Images.Background, ImageHandler.ImageType.GUI);

      ImgPage.Source = ImageHandler.GetImage(ImageHandler.Images.gui_page, ImageHandler.ImageType.GUI);
      ImgPage2.Source = ImageHandler.GetImage(ImageHandler.Images.gui_page, ImageHandler.ImageType.GUI);

      ImgHeader.Source = ImageHandler.GetImage(ImageHandler.Images.header_pong, ImageHandler.ImageType.GUI);
      ImgHeader2.Source = ImageHandler.GetImage(ImageHandler.Images.header_selectopponent, ImageHandler.ImageType.GUI);

      ImgStart.Source = ImageHandler.GetImage(ImageHandler.Images.btn_vs_computer, ImageHandler.ImageType.Buttons);
      ImgStartPlayer.Source = ImageHandler.GetImage(ImageHandler.Images.btn_vs_player, ImageHandler.ImageType.Buttons);

      ImgName.Source = ImageHandler.GetImage(ImageHandler.Images.name_panel, ImageHandler.ImageType.GUI);
      ImgBoard.Source = ImageHandler.GetImage(ImageHandler.Images.bkg_pong1, ImageHandler.ImageType.Graphics);
      ImgScreen.Source = ImageHandler.GetImage(ImageHandler.Images.screen_pong2, ImageHandler.ImageType.Graphics);
      ImgScreenHelp.Source = ImageHandler.GetImage(ImageHandler.Images.screen_pong, ImageHandler.ImageType.Graphics);

      // Hides the navigation bar so the board gets the full screen.
      NavigationPage.SetHasNavigationBar(this, false);

      LblStart.FontSize = CFont.GetFontSize(CFont.F_Size.Items);
      LblCard.FontSize = CFont.GetFontSize(CFont.F_Size.Title);
      LblFinish.FontSize = CFont.GetFontSize(CFont.F_Size.Title);
    }

    /// <summary>
    /// Starts a game against the tapped player. The sender is the SelectPlayerItem raised through
    /// the static VsPlayerEvent, and a three-second window drops repeated taps.
    /// </summary>
    private void HandleVsPlayer(object sender, EventArgs e)
    {
      if (m_LastVSStart.AddSeconds(3) > DateTime.Now)
        return;

      m_LastVSStart = DateTime.Now;

      SelectPlayerItem opponent = (SelectPlayerItem)sender;

      // Matches by display name. With duplicate names the first entry wins. With no match the
      // field is null, so SetupGame's AvatarIndex read throws and StartGame logs the exception.
      m_OpponentObject = Globals.Players.Where(x => x.Name == opponent.LblPlayer.Text).FirstOrDefault();

      m_IsVsPlayer = true;

      // A new paddle for the left side; SetupGame and RenderGameObjects fill in its sprites and
      // position.
      m_Opponent = new GamePlayer();

      StartGame();      
    }

    /// <summary>
    /// Rebuilds the opponent list from every player except the current one, with the most
    /// RouteSteps first.
    /// </summary>
    private void ShowVsPlayers()
    {
      // Both the kept list and the visible children are cleared, so repeated calls do not
      // duplicate entries.
      m_Players.Clear();

      LstPlayers.Children.Clear();

      // ToList takes a snapshot of the players before sorting, and the Index comparison leaves out
      // the current player.
      foreach (var player in Globals.Players.ToList().OrderByDescending(n => n.RouteSteps).ToList().Where(x => x.Index != MinigameHandler.CurrentPlayer.Index))
      {
        var p = new SelectPlayerItem();

        p.LblPlayer.Text = player.Name;
        p.LblWins.Text = player.Wins.ToString();
        p.LblLosses.Text = player.Losses.ToString();
        // The avatar image is fetched by the player's AvatarIndex turned into a string.
        p.ImageContainer.Source = ImageHandler.GetImage(player.AvatarIndex.ToString(), ImageHandler.ImageType.Avatars);

        m_Players.Add(p);
      }

      // Items are built first and added afterwards, so m_Players holds the same views that
      // OnSizeAllocated later re-adds.
      foreach (var p in m_Players)
      {
        LstPlayers.Children.Add(p);
      }
    }

    /// <summary>
    /// Switches from the start panel to the opponent list. It shares m_LastStart with
    /// Start_Released, so a tap on either start button blocks both for three seconds.
    /// </summary>
    private void StartPlayer_Released(object sender, EventArgs e)
    {
      if (m_LastStart.AddSeconds(3) > DateTime.Now)
        return;

      m_LastStart = DateTime.Now;

      PnlBegin.IsVisible = false;
      PnlSelectPlayer.IsVisible = true;

      ShowVsPlayers();
    }

    /// <summary>
    /// Prepares the game data when the page first appears: music, board art, the vs handler and the
    /// map settings. The views themselves are built later, in SetupGame.
    /// </summary>
    protected override void OnAppearing()
    {
      // Without this check, a later appearance would replace m_Player and m_Map under a game
      // already built from them.
      if (m_OnPage)
        return;

      m_OnPage = true;

      try
      {
        // Start playing puzzle music
        Sound.PlaySound(Sound.SoundsMP3.bkg_puzzle);

        // Remove vs mode if 1 player only
        if (Globals.Players.Count <= 1)
          ImgStartPlayer.IsVisible = false;

        // Setup vs player handler
        SelectPlayerItem.VsPlayerEvent -= HandleVsPlayer;
        // Removing the handler before adding it keeps this page to one subscription on the static
        // event, even if this code runs again.
        SelectPlayerItem.VsPlayerEvent += HandleVsPlayer;

        // Picks one of four board images; any value other than 1, 2 or 3 falls to the fourth.
        int rnd = Globals.RandomNumber(1, 4);

        if (rnd == 1)
          ImgBoard.Source = ImageHandler.GetImage(ImageHandler.Images.bkg_pong1, ImageHandler.ImageType.Graphics);
        else if (rnd == 2)
          ImgBoard.Source = ImageHandler.GetImage(ImageHandler.Images.bkg_pong2, ImageHandler.ImageType.Graphics);
        else if (rnd == 3)
          ImgBoard.Source = ImageHandler.GetImage(ImageHandler.Images.bkg_pong3, ImageHandler.ImageType.Graphics);
        else
          ImgBoard.Source = ImageHandler.GetImage(ImageHandler.Images.bkg_pong4, ImageHandler.ImageType.Graphics);

        // Cleared so that GameLoop's while condition lets the new game run.
        m_Finished = false;

        LblName.Text = MinigameHandler.CurrentPlayer.Name;

        m_Player = new GamePlayer();
        m_Map = new MapData();

        // Set the vs mode controller
        m_Map.ImageScore0.IsVisible = false;

        // The board is 300 logical units wide and the paddle is 18 by 14 units; Max_Y comes from
        // MapData.
        m_Map.Max_X = 300;
        m_Map.PlayerWidth = 18;
        m_Map.PlayerHeight = 14;
        m_Map.LblScore.TextColor = Color.Black;

        // The starting divisor for the controller size; RenderGameObjects replaces it with the
        // result of GetControllerSize.
        m_Map.ControllerSize = 10;

        // Starts empty. SetupGame adds the ball and, against the computer, the computer paddle.
        m_Map.MapTiles = new List<MapData.Tile>();
      }
      catch (Exception ex)
      {
        Globals.Log("Pong.OnAppearing() " + ex);
      }
    }

    /// <summary>
    /// Re-lays out the game when the page size really changes, but only once SetupGame has
    /// finished.
    /// </summary>
    protected override void OnSizeAllocated(double width, double height)
    {
      base.OnSizeAllocated(width, height);

      try
      {
        // Until StartGame sets m_IsSetUp, the controllers and sprites may not exist yet.
        if (!m_IsSetUp)
          return;

        // Sizes are cut to ints for the change check, so sub-pixel changes are ignored.
        m_CurrentWidth = (int)width;
        m_CurrentHeight = (int)height;

        // if nothing has changed, return
        if (m_CurrentWidth == m_PreviousWidth && m_CurrentHeight == m_PreviousHeight)
          return;

        // Update the previous height and width
        m_PreviousWidth = m_CurrentWidth;
        m_PreviousHeight = m_CurrentHeight;

        // Store the global height and weight to use with the gameloop
        Globals.GAME_WIDTH = Math.Floor(width);
        Globals.GAME_HEIGHT = Math.Floor(height);

        // The opponent list is re-added so it lays out again at the new size. Globals.GAME_WIDTH
        // and GAME_HEIGHT, set just above, feed GetControllerSize in RenderGameObjects.
        if (PnlSelectPlayer.IsVisible)
        {
          LstPlayers.Children.Clear();

          foreach (var p in m_Players)
          {
            LstPlayers.Children.Add(p);
          }
        }

        // Every view that RenderGameObjects touches must exist, and these checks keep a resize
        // during setup from reaching it.
        if (m_Player != null
          && m_Player.PlayerStand != null
          && m_Map != null
          && m_Map.ControllerLeft != null
          && m_Map.ControllerRight != null
          && m_Map.ImgTimer != null)
          RenderGameObjects();
      }
      catch (Exception ex)
      {
        Globals.Log("Pong.OnSizeAllocated() " + ex);
      }
    }

    /// <summary>
    /// Builds all board views for the chosen mode and adds them to the panels. It needs m_Map and
    /// m_Player set, and in vs mode also m_Opponent and m_OpponentObject. It runs before
    /// RenderGameObjects gives the views their sizes and positions.
    /// </summary>
    private void SetupGame()
    {
      // Set scores to 0
      RightScore = 0;
      LeftScore = 0;

      // Vs mode makes four buttons: up and down for the second player along the left edge, and up
      // and down for the current player along the right edge.
      if (m_IsVsPlayer)
      {
        m_Map.ControllerVsLeft = new ImageEx()
        {
          Source = ImageHandler.GetImage(ImageHandler.Images.btn_controller_yellow_up, ImageHandler.ImageType.Controller),
          HorizontalOptions = LayoutOptions.Start,
          VerticalOptions = LayoutOptions.Start,
          Aspect = Aspect.AspectFit,
          Margin = new Thickness(5),
          BackgroundColor = Color.Transparent
        };

        // ControllerVsLeft drives the second player's Left movement, which lowers Y and so moves
        // the paddle up.
        m_Map.ControllerVsLeft.Pressed += LeftVs_Pressed;
        m_Map.ControllerVsLeft.Released += LeftVs_Released;

        m_Map.ControllerVsRight = new ImageEx()
        {
          Source = ImageHandler.GetImage(ImageHandler.Images.btn_controller_yellow_down, ImageHandler.ImageType.Controller),
          HorizontalOptions = LayoutOptions.Start,
          VerticalOptions = LayoutOptions.End,
          Aspect = Aspect.AspectFit,
          Margin = new Thickness(5),
          BackgroundColor = Color.Transparent
        };

        m_Map.ControllerVsRight.Pressed += RightVs_Pressed;
        m_Map.ControllerVsRight.Released += RightVs_Released;

        PnlGameBoard.Children.Add(m_Map.ControllerVsRight);

        // The current player's up button sits at the top right and the down button at the bottom
        // right, away from the second player's pair.
        m_Map.ControllerLeft = new ImageEx()
        {
          Source = ImageHandler.GetImage(ImageHandler.Images.btn_controller_yellow_up, ImageHandler.ImageType.Controller),
          HorizontalOptions = LayoutOptions.End,
          VerticalOptions = LayoutOptions.Start,
          Aspect = Aspect.AspectFit,
          Margin = new Thickness(5),
          BackgroundColor = Color.Transparent
        };

        m_Map.ControllerLeft.Pressed += Left_Pressed;
        m_Map.ControllerLeft.Released += Left_Released;
        m_Map.ControllerRight = new ImageEx()
        {
          Source = ImageHandler.GetImage(ImageHandler.Images.btn_controller_yellow_down, ImageHandler.ImageType.Controller),
          HorizontalOptions = LayoutOptions.End,
          VerticalOptions = LayoutOptions.End,
          Aspect = Aspect.AspectFit,
          Margin = new Thickness(5),
          BackgroundColor = Color.Transparent
        };

        m_Map.ControllerRight.Pressed += Right_Pressed;
        m_Map.ControllerRight.Released += Right_Released;

        PnlBase.Children.Add(m_Map.ControllerRight);

        PnlBase.Children.Add(m_Map.ControllerLeft);

        PnlBase.Children.Add(m_Map.ControllerVsLeft);

        PnlBase.Children.Add(m_Map.ControllerVsRight);
      }
      else
      {
        // Against the computer both buttons sit along the bottom: up at the bottom right, down at
        // the bottom left.
        m_Map.ControllerLeft = new ImageEx()
        {
          Source = ImageHandler.GetImage(ImageHandler.Images.btn_controller_yellow_up, ImageHandler.ImageType.Controller),
          HorizontalOptions = LayoutOptions.End,
          VerticalOptions = LayoutOptions.End,
          Aspect = Aspect.AspectFit,
          Margin = new Thickness(5),
          BackgroundColor = Color.Transparent
        };

        m_Map.ControllerLeft.Pressed += Left_Pressed;
        m_Map.ControllerLeft.Released += Left_Released;

        m_Map.ControllerRight = new ImageEx()
        {
          Source = ImageHandler.GetImage(ImageHandler.Images.btn_controller_yellow_down, ImageHandler.ImageType.Controller),
          HorizontalOptions = LayoutOptions.Start,
          VerticalOptions = LayoutOptions.End,
          Aspect = Aspect.AspectFit,
          Margin = new Thickness(5),
          BackgroundColor = Color.Transparent
        };

        m_Map.ControllerRight.Pressed += Right_Pressed;
        m_Map.ControllerRight.Released += Right_Released;

        PnlBase.Children.Add(m_Map.ControllerLeft);
        PnlBase.Children.Add(m_Map.ControllerRight);
      }

      // TimeComponent and LblInfo come from MapData, and the timer is centered over the board.
      PnlGameBoard.Children.Add(m_Map.TimeComponent);

      m_Map.TimeComponent.HorizontalOptions = LayoutOptions.Center;

      PnlGameBoard.Children.Add(m_Map.LblInfo);

      // The player's five sprites share one spot and are rotated 90 degrees, so the walking figure
      // moves up and down as a paddle. HandlePlayerAnimation picks the frame through PlayerAnim.
      m_Player.PlayerStand = MinigameMapHandler.GetPlayerAnim(MinigameMapHandler.PlayerGFX.Standing);
      PnlGameBoard.Children.Add(m_Player.PlayerStand);

      m_Player.PlayerStand.RotationY = 0;
      m_Player.PlayerStand.Rotation = 90;

      m_Player.PlayerHit = MinigameMapHandler.GetPlayerAnim(MinigameMapHandler.PlayerGFX.Hit);
      PnlGameBoard.Children.Add(m_Player.PlayerHit);

      m_Player.PlayerHit.RotationY = 0;
      m_Player.PlayerHit.Rotation = 90;

      m_Player.PlayerDead = MinigameMapHandler.GetPlayerAnim(MinigameMapHandler.PlayerGFX.Dead);
      PnlGameBoard.Children.Add(m_Player.PlayerDead);

      m_Player.PlayerDead.RotationY = 0;
      m_Player.PlayerDead.Rotation = 90;

      m_Player.PlayerWalk = MinigameMapHandler.GetPlayerAnim(MinigameMapHandler.PlayerGFX.Walking);
      PnlGameBoard.Children.Add(m_Player.PlayerWalk);

      m_Player.PlayerWalk.RotationY = 0;
      m_Player.PlayerWalk.Rotation = 90;

      m_Player.PlayerWalk2 = MinigameMapHandler.GetPlayerAnim(MinigameMapHandler.PlayerGFX.Walking2);
      PnlGameBoard.Children.Add(m_Player.PlayerWalk2);

      m_Player.PlayerWalk2.RotationY = 0;
      m_Player.PlayerWalk2.Rotation = 90;

      // The ball is one tile whose three images serve as spin frames: TileImage and the two
      // TileEnemy slots. It starts at the board center, 150 units across, and is 8 by 8 units.
      m_Map.MapTiles.Add(new MapData.Tile()
      {
        TileImage = new Image() { Source = ImageHandler.GetImage(ImageHandler.Images.ball1, ImageHandler.ImageType.Graphics), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, Aspect = Aspect.Fill },
        TileEnemy1 = new ImageEx() { Source = ImageHandler.GetImage(ImageHandler.Images.ball2, ImageHandler.ImageType.Graphics), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, Aspect = Aspect.Fill },
        TileEnemy2 = new ImageEx() { Source = ImageHandler.GetImage(ImageHandler.Images.ball3, ImageHandler.ImageType.Graphics), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, Aspect = Aspect.Fill },
        X = m_Map.Max_X / 2,
        Y = m_Map.Max_Y / 2,
        Width = 8,
        Height = 8,
        IsBlocked = true,
        IsFinish = false,
        IsBall = true,
        EnemySpeed = 0
      });

      // The opponent's sprites use the chosen player's avatar and are rotated 270 degrees, so they
      // face the current player.
      if (m_IsVsPlayer)
      {
        m_Opponent.PlayerStand = MinigameMapHandler.GetPlayerAnimOpponent(m_OpponentObject.AvatarIndex, MinigameMapHandler.PlayerGFX.Standing);
        PnlGameBoard.Children.Add(m_Opponent.PlayerStand);
        
        m_Opponent.PlayerStand.RotationY = 0;
        m_Opponent.PlayerStand.Rotation = 270;
        
        m_Opponent.PlayerHit = MinigameMapHandler.GetPlayerAnimOpponent(m_OpponentObject.AvatarIndex, MinigameMapHandler.PlayerGFX.Hit);
        PnlGameBoard.Children.Add(m_Opponent.PlayerHit);
        
        m_Opponent.PlayerHit.RotationY = 0;
        m_Opponent.PlayerHit.Rotation = 270;
        
        m_Opponent.PlayerDead = MinigameMapHandler.GetPlayerAnimOpponent(m_OpponentObject.AvatarIndex, MinigameMapHandler.PlayerGFX.Dead);
        PnlGameBoard.Children.Add(m_Opponent.PlayerDead);
        
        m_Opponent.PlayerDead.RotationY = 0;
        m_Opponent.PlayerDead.Rotation = 270;
        
        m_Opponent.PlayerWalk = MinigameMapHandler.GetPlayerAnimOpponent(m_OpponentObject.AvatarIndex, MinigameMapHandler.PlayerGFX.Walking);
        PnlGameBoard.Children.Add(m_Opponent.PlayerWalk);
        
        m_Opponent.PlayerWalk.RotationY = 0;
        m_Opponent.PlayerWalk.Rotation = 270;
        
        m_Opponent.PlayerWalk2 = MinigameMapHandler.GetPlayerAnimOpponent(m_OpponentObject.AvatarIndex, MinigameMapHandler.PlayerGFX.Walking2);
        PnlGameBoard.Children.Add(m_Opponent.PlayerWalk2);
        
        m_Opponent.PlayerWalk2.RotationY = 0;
        m_Opponent.PlayerWalk2.Rotation = 270;
      }
      else
      {
        int rnd = 1;
        
        if (rnd == 1)
        {
          m_CachedEneStand = ImageHandler.GetImage(ImageHandler.Images.ene_stand, ImageHandler.ImageType.Graphics);
          m_CachedEneWalk = ImageHandler.GetImage(ImageHandler.Images.ene_walk, ImageHandler.ImageType.Graphics);
        }
        else if (rnd == 2)
        {
          m_CachedEneStand = ImageHandler.GetImage(ImageHandler.Images.ene_stand, ImageHandler.ImageType.Graphics);
          m_CachedEneWalk = ImageHandler.GetImage(ImageHandler.Images.ene_walk, ImageHandler.ImageType.Graphics);
        }
        else
        {
          m_CachedEneStand = ImageHandler.GetImage(ImageHandler.Images.ene_stand, ImageHandler.ImageType.Graphics);
          m_CachedEneWalk = ImageHandler.GetImage(ImageHandler.Images.ene_walk, ImageHandler.ImageType.Graphics);
        }
        
        // The computer paddle is a 15 by 18 unit tile at X = 30, centered vertically, with its
        // walk frame hidden at first. HandleEnemy moves it through its margins, not through X and
        // Y.
        m_Map.MapTiles.Add(new MapData.Tile()
        {
          TileEnemy1 = new ImageEx() { Source = m_CachedEneStand, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, Aspect = Aspect.Fill, RotationY = 180, Rotation = 90 },
          TileEnemy2 = new ImageEx() { Source = m_CachedEneWalk, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, Aspect = Aspect.Fill, RotationY = 180, Rotation = 90, Opacity = 0 },
          X = 30,
          Y = m_Map.Max_Y / 2,
          Width = 15,
          Height = 18,
          IsBlocked = true,
          IsFinish = false,
          IsEnemy = true,
          EnemySpeed = 0
        });
      }

      // Every non-null image of each tile goes on the board, and RenderGameObjects later gives
      // each one a size and position.
      foreach (var mapTile in m_Map.MapTiles)
      {
        if (mapTile.TileImage != null)
          PnlGameBoard.Children.Add(mapTile.TileImage);
        if (mapTile.TileEnemy1 != null)
          PnlGameBoard.Children.Add(mapTile.TileEnemy1);
        if (mapTile.TileEnemy2 != null)
          PnlGameBoard.Children.Add(mapTile.TileEnemy2);
      }

      // Score
      m_LeftScore = new Label() { FontSize = CFont.GetFontSize(CFont.F_Size.Title), VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Start, FontAttributes = FontAttributes.Bold };
      m_RightScore = new Label() { FontSize = CFont.GetFontSize(CFont.F_Size.Title), VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Start, FontAttributes = FontAttributes.Bold };

      PnlGameBoard.Children.Add(m_LeftScore);
      PnlGameBoard.Children.Add(m_RightScore);

      // The name header has three star columns in a 1.5 : 1 : 1.5 ratio, with the names in the
      // outer two. InputTransparent keeps the header from catching touches meant for the board and
      // buttons.
      Grid g = new Grid() { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Fill, InputTransparent = true };

      g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });
      g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
      g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });

      m_LeftName = new Label() { FontSize = CFont.GetFontSize(CFont.F_Size.Items), VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold, TextColor = Color.FromHex("#41260e"), InputTransparent = true };
      m_RightName = new Label() { FontSize = CFont.GetFontSize(CFont.F_Size.Items), VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold, TextColor = Color.FromHex("#41260e"), InputTransparent = true };

      g.Children.Add(m_LeftName, 0, 0);
      g.Children.Add(m_RightName, 2, 0);

      PnlGameBoard.Children.Add(g);

      // The starting grid and then Goal are added last, so they are drawn over the rest of the
      // board.
      PnlGameBoard.Children.Add(m_Map.StartingGrid);

      Goal = new Image() { Source = ImageHandler.GetImage(ImageHandler.Images.text_goal, ImageHandler.ImageType.Graphics), HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, BackgroundColor = Color.Transparent, Aspect = Aspect.AspectFit, IsVisible = false };

      PnlGameBoard.Children.Add(Goal);
    }

    /// <summary>
    /// Runs the countdown and then the frame loop on a pool thread. The awaited StartNew returns
    /// the outer task, which completes as soon as the async lambda reaches its first await, so
    /// StartGame does not wait for the game to end. Every view change is sent to the main thread
    /// with BeginInvokeOnMainThread.
    /// </summary>
    private async void GameLoop()
    {
      // Create task
      await Task.Factory.StartNew(async () =>
      {
        // Position the players and names
        Device.BeginInvokeOnMainThread(() =>
        {
          // Update object heights and weights if resized
          int width = MinigameMapHandler.GetGameScreenSize().Item1;
          int height = MinigameMapHandler.GetGameScreenSize().Item2;

          // TileSize is pixels per unit. With a game area 900 pixels wide and Max_X 300 it is 3,
          // so the player at X 250 sits 750 pixels from the left.
          m_Map.TileSize = (double)width / (double)m_Map.Max_X;
          m_Map.TileSizeY = (double)height / (double)m_Map.Max_Y;

          // The player starts 50 units from the right edge, centered vertically, and RenderPlayer
          // moves the sprites there.
          m_Player.X = m_Map.Max_X - 50;
          m_Player.Y = m_Map.Max_Y / 2;

          RenderPlayer();

          // This single HandleEnemy call moves the computer paddle one step before the countdown;
          // in vs mode there is no enemy tile, so it does nothing.
          HandleEnemy();

          if (m_IsVsPlayer)
          {
            try
            {
              // Guarded because m_OpponentObject can be null when no player name matched.
              m_LeftName.Text = m_OpponentObject.Name;
            }
            catch (Exception ex)
            {
              Globals.Log("Pong.GameLoop() " + ex);
            }
          }
          else
            m_LeftName.Text = "Computer";

          m_RightName.Text = MinigameHandler.CurrentPlayer.Name;
        });

        // Vs mode shows a preparing message for three seconds before the countdown starts.
        if (m_IsVsPlayer)
        {
          Device.BeginInvokeOnMainThread(() =>
          {
            m_Map.StartingTimer("Preparing" + Environment.NewLine + "2 player mode...", true);
          });

          await Task.Delay(3000);
        }

        // The countdown shows 3, 2, 1 and GO, one second apart; an empty text with false then ends
        // it.
        Device.BeginInvokeOnMainThread(() =>
        {
          m_Map.StartingTimer("3", true);
        });

        await Task.Delay(1000);

        Device.BeginInvokeOnMainThread(() =>
        {
          m_Map.StartingTimer("2", true);
        });

        await Task.Delay(1000);

        Device.BeginInvokeOnMainThread(() =>
        {
          m_Map.StartingTimer("1", true);
        });

        await Task.Delay(1000);

        Device.BeginInvokeOnMainThread(() =>
        {
          m_Map.StartingTimer("GO!", true);
        });

        await Task.Delay(1000);

        Device.BeginInvokeOnMainThread(() =>
        {
          m_Map.StartingTimer("", false);
        });

        // Repeat while true
        while (!m_Finished && !Globals.Exited)
        {
          try
          {
            // m_Finished is set on the main thread by StartPlayerWon or StartPlayerLost, and
            // Globals.Exited is set elsewhere. Both are checked again at each step because the
            // frame lambda runs later than this thread's check.
            if (m_Finished || Globals.Exited)
              break;

            // One frame, in a fixed order. The computer paddle chases the ball's last position.
            // The ball then moves and tests hits against paddle margins from the previous frame.
            // Only after that are the paddles' Y values stepped and drawn.
            Device.BeginInvokeOnMainThread(() =>
            {
              try
              {
                if (m_Finished || Globals.Exited)
                  return;

                HandleEnemy();
                HandleBall();

                HandleSideways();

                HandlePlayerUpdate();

                HandlePlayerAnimation();

                HandleTime();

                HandleScore();

                if (m_Finished || Globals.Exited)
                  return;

                // The left side reaching 3 goals means the current player lost; the right side
                // reaching 3 is a win.
                if (LeftScore >= 3)
                {
                  if (m_Finished || Globals.Exited)
                    return;

                  StartPlayerLost();
                }
                else if (RightScore >= 3)
                {
                  if (m_Finished || Globals.Exited)
                    return;

                  StartPlayerWon();
                }
              }
              catch (Exception ex)
              {
                Globals.Log("Pong.GameLoop() " + ex);
              }
            });

            if (m_Finished || Globals.Exited)
              break;

            // Gives about 20 frames a second. BeginInvokeOnMainThread does not wait, so this delay
            // runs alongside the frame it queued rather than after it.
            await Task.Delay(50);
          }
          catch (Exception ex)
          {
            Globals.Log("Pong.GameLoop() outer " + ex);
          }
        }
      });
    }

    /// <summary>
    /// Copies the two totals to the board labels each frame.
    /// </summary>
    private void HandleScore()
    {
      m_LeftScore.Text = LeftScore.ToString();
      m_RightScore.Text = RightScore.ToString();
    }

    /// <summary>
    /// Counts frames into seconds and seconds into speed steps. With the 50 ms delay, 20 frames
    /// count as one second, so the elapsed time is approximate.
    /// </summary>
    private void HandleTime()
    {
      // Update elapsed time every sec
      m_TimeCounter++;

      // After each counted second, the new ElapsedTime is shown in LblScore.
      if (m_TimeCounter >= 20)
      {
        // Update elapsed time
        m_Map.ElapsedTime += 1;
        m_TimeSpeedCounter += 1;

        // Update the overlay text
        m_Map.LblScore.Text = m_Map.ElapsedTime.ToString();

        // Reset counter
        m_TimeCounter = 0;
      }

      // Increase speed
      if (m_TimeSpeedCounter == 16)
      {
        // Every 16 counted seconds: in a game running 40 seconds, MinSpeed has been raised twice,
        // at 16 and at 32.
        MinSpeed++;

        m_TimeSpeedCounter = 0;
      }
    }

    /// <summary>
    /// Moves the computer paddle one step toward the ball each frame. It compares the top margins
    /// of ball and paddle in pixels and shifts by MinSpeed + 1 units; with MinSpeed 2 and TileSizeY
    /// 3 that is 9 pixels. Equal tops count as the ball being above, so the paddle steps up.
    /// </summary>
    private void HandleEnemy()
    {
      if (!m_IsEnemyMoving)
        return;

      int extraSpeed = 1;

      // Do computer enemy
      foreach (var enemy in m_Map.MapTiles.Where(x => x.IsEnemy))
      {
        // Both frame views get the same margin, so switching frames never makes the paddle jump.
        foreach (var ball in m_Map.MapTiles.Where(y => y.IsBall))
        {
          if (ball.TileImage.Margin.Top > enemy.TileEnemy1.Margin.Top)
          {
            enemy.TileEnemy1.Margin = new Thickness(enemy.TileEnemy1.Margin.Left, enemy.TileEnemy1.Margin.Top + ((MinSpeed + extraSpeed) * m_Map.TileSizeY), enemy.TileEnemy1.Margin.Right, enemy.TileEnemy1.Margin.Bottom);
            enemy.TileEnemy2.Margin = enemy.TileEnemy1.Margin;

            // The sprite is mirrored to face its direction of travel; Windows uses a different
            // rotation pair than the other platforms.
            if (Globals.IsWindows())
            {
              enemy.TileEnemy1.RotationX = 180;
              enemy.TileEnemy1.RotationY = 0;
              enemy.TileEnemy2.RotationX = 180;
              enemy.TileEnemy2.RotationY = 0;
            }
            else
            {
              enemy.TileEnemy1.RotationX = 0;
              enemy.TileEnemy2.RotationX = 0;
            }
          }
          else
          {
            enemy.TileEnemy1.Margin = new Thickness(enemy.TileEnemy1.Margin.Left, enemy.TileEnemy1.Margin.Top - ((MinSpeed + extraSpeed) * m_Map.TileSizeY), enemy.TileEnemy1.Margin.Right, enemy.TileEnemy1.Margin.Bottom);
            enemy.TileEnemy2.Margin = enemy.TileEnemy1.Margin;
            
            if (Globals.IsWindows())
            {
              enemy.TileEnemy1.RotationX = 180;
              enemy.TileEnemy1.RotationY = 180;
              enemy.TileEnemy2.RotationX = 180;
              enemy.TileEnemy2.RotationY = 180;
            }
            else
            {
              enemy.TileEnemy1.RotationX = 180;
              enemy.TileEnemy2.RotationX = 180;
            }
          }
        }

        // Update the sprite
        if (enemy.EnemyMoveCounter == 0)
        {
          // An 11-frame cycle: counts 0 to 4 show the stand frame and 5 to 10 the walk frame. At
          // 10 the counter is set to -1, so the increment below brings it back to 0.
          enemy.TileEnemy1.Opacity = 1;
          enemy.TileEnemy2.Opacity = 0;
        }
        else if (enemy.EnemyMoveCounter == 5)
        {
          enemy.TileEnemy2.Opacity = 1;
          enemy.TileEnemy1.Opacity = 0;
        }
        else if (enemy.EnemyMoveCounter >= 10)
          enemy.EnemyMoveCounter = -1;

        enemy.EnemyMoveCounter++;
      }
    }

    /// <summary>
    /// Moves each ball, scores goals and bounces the ball off the top and bottom bands, the paddles
    /// and four guard strips, with sounds. The ball's position lives only in its three views'
    /// margins. XOffset and YOffset are units per frame, and Direction 0 means travelling left.
    /// </summary>
    private void HandleBall()
    {
      foreach (var ball in m_Map.MapTiles.Where(x => x.IsBall))
      {
        if (m_BallMoving)
        {
          // Direction 0 subtracts XOffset units, moving left, and any other value adds them.
          // YOffset is added with its sign, so a negative value moves the ball up.
          if (ball.Direction == 0)
          {
            ball.TileImage.Margin = new Thickness(ball.TileImage.Margin.Left - (ball.XOffset * m_Map.TileSize), ball.TileImage.Margin.Top + (ball.YOffset * m_Map.TileSizeY), ball.TileImage.Margin.Right, ball.TileImage.Margin.Bottom);
            
            ball.TileEnemy1.Margin = new Thickness(ball.TileEnemy1.Margin.Left - (ball.XOffset * m_Map.TileSize), ball.TileEnemy1.Margin.Top + (ball.YOffset * m_Map.TileSizeY), ball.TileEnemy1.Margin.Right, ball.TileEnemy1.Margin.Bottom);
            ball.TileEnemy2.Margin = new Thickness(ball.TileEnemy2.Margin.Left - (ball.XOffset * m_Map.TileSize), ball.TileEnemy2.Margin.Top + (ball.YOffset * m_Map.TileSizeY), ball.TileEnemy2.Margin.Right, ball.TileEnemy2.Margin.Bottom);

            // Update the sprite
            if (m_BallCounter == 0)
            {
              // A 16-frame spin cycle with frame changes at counts 0, 5 and 10. This leftward
              // branch shows the frames in the opposite order to the rightward one, so the spin
              // follows the travel.
              ball.TileEnemy2.Opacity = 1;
              ball.TileImage.Opacity = 0;
              ball.TileEnemy1.Opacity = 0;
            }
            else if (m_BallCounter == 5)
            {
              ball.TileEnemy1.Opacity = 1;
              ball.TileImage.Opacity = 0;
              ball.TileEnemy2.Opacity = 0;
            }
            else if (m_BallCounter == 10)
            {
              ball.TileImage.Opacity = 1;
              ball.TileEnemy1.Opacity = 0;
              ball.TileEnemy2.Opacity = 0;
            }
            else if (m_BallCounter >= 15)
              m_BallCounter = -1;

            m_BallCounter++;
          }
          else
          {
            ball.TileImage.Margin = new Thickness(ball.TileImage.Margin.Left + (ball.XOffset * m_Map.TileSize), ball.TileImage.Margin.Top + (ball.YOffset * m_Map.TileSizeY), ball.TileImage.Margin.Right, ball.TileImage.Margin.Bottom);
            
            ball.TileEnemy1.Margin = new Thickness(ball.TileEnemy1.Margin.Left + (ball.XOffset * m_Map.TileSize), ball.TileEnemy1.Margin.Top + (ball.YOffset * m_Map.TileSizeY), ball.TileEnemy1.Margin.Right, ball.TileEnemy1.Margin.Bottom);
            ball.TileEnemy2.Margin = new Thickness(ball.TileEnemy2.Margin.Left + (ball.XOffset * m_Map.TileSize), ball.TileEnemy2.Margin.Top + (ball.YOffset * m_Map.TileSizeY), ball.TileEnemy2.Margin.Right, ball.TileEnemy2.Margin.Bottom);

            if (m_BallCounter == 0)
            {
              ball.TileImage.Opacity = 1;
              ball.TileEnemy1.Opacity = 0;
              ball.TileEnemy2.Opacity = 0;
            }
            else if (m_BallCounter == 5)
            {
              ball.TileEnemy1.Opacity = 1;
              ball.TileImage.Opacity = 0;
              ball.TileEnemy2.Opacity = 0;
            }
            else if (m_BallCounter == 10)
            {
              ball.TileEnemy2.Opacity = 1;
              ball.TileImage.Opacity = 0;
              ball.TileEnemy1.Opacity = 0;
            }
            else if (m_BallCounter >= 15)
              m_BallCounter = -1;

            m_BallCounter++;
          }
        }

        // Past the left edge, less than one unit from it, the current player scores. The ball goes
        // back to the board center, 150 units across, with a new random vertical speed, and play
        // pauses.
        if (ball.TileImage.Margin.Left < m_Map.TileSize)
        {
          ball.Direction = Globals.RandomNumber(0, 1);
          ball.YOffset = Globals.RandomNumber(MinSpeed, MinSpeed + 3);

          ball.TileImage.Margin = new Thickness(m_Map.Max_X / 2 * m_Map.TileSize, m_Map.Max_Y / 2 * m_Map.TileSizeY, ball.TileImage.Margin.Right, ball.TileImage.Margin.Bottom);

          ball.TileEnemy1.Margin = new Thickness(m_Map.Max_X / 2 * m_Map.TileSize, m_Map.Max_Y / 2 * m_Map.TileSizeY, ball.TileEnemy1.Margin.Right, ball.TileEnemy1.Margin.Bottom);
          ball.TileEnemy2.Margin = new Thickness(m_Map.Max_X / 2 * m_Map.TileSize, m_Map.Max_Y / 2 * m_Map.TileSizeY, ball.TileEnemy2.Margin.Right, ball.TileEnemy2.Margin.Bottom);

          RightScore++;

          Goal.IsVisible = true;

          m_GoalCounter = 0;

          // The ball and the computer paddle stop until the Goal check below has counted 21
          // frames, about one second.
          m_BallMoving = false;
          m_IsEnemyMoving = false;

          // The coin sound marks a goal; the knock sound marks bounces and paddle hits.
          Sound.PlaySound(Sound.SoundsMP3.coin);
        }
        else if (ball.TileImage.Margin.Left > (m_Map.Max_X - (ball.Width / 3)) * m_Map.TileSize)
        {
          // Past the right edge, within Width / 3 units of Max_X, the left side scores, followed
          // by the same reset and pause.
          ball.Direction = Globals.RandomNumber(0, 1);
          ball.YOffset = Globals.RandomNumber(MinSpeed, MinSpeed + 3);

          ball.TileImage.Margin = new Thickness(m_Map.Max_X / 2 * m_Map.TileSize, m_Map.Max_Y / 2 * m_Map.TileSizeY, ball.TileImage.Margin.Right, ball.TileImage.Margin.Bottom);

          ball.TileEnemy1.Margin = new Thickness(m_Map.Max_X / 2 * m_Map.TileSize, m_Map.Max_Y / 2 * m_Map.TileSizeY, ball.TileEnemy1.Margin.Right, ball.TileEnemy1.Margin.Bottom);
          ball.TileEnemy2.Margin = new Thickness(m_Map.Max_X / 2 * m_Map.TileSize, m_Map.Max_Y / 2 * m_Map.TileSizeY, ball.TileEnemy2.Margin.Right, ball.TileEnemy2.Margin.Bottom);

          LeftScore++;

          Goal.IsVisible = true;

          m_GoalCounter = 0;

          m_BallMoving = false;
          m_IsEnemyMoving = false;

          Sound.PlaySound(Sound.SoundsMP3.coin);
        }

        // While Goal is shown, each frame counts toward the end of the pause. The ball sits at the
        // center meanwhile, so the edge checks above do not fire again.
        if (Goal.IsVisible)
        {
          m_GoalCounter++;

          if (m_GoalCounter > 20)
          {
            m_GoalCounter = 0;

            Goal.IsVisible = false;

            m_BallMoving = true;
            m_IsEnemyMoving = true;
          }
        }

        // Bands 20 units deep at the top and bottom act as walls. The 8-unit ball bounces once its
        // top is above 21 units, or below Max_Y - 29 units.
        int pixelSpace = 20;

        if (ball.TileImage.Margin.Top > (m_Map.Max_Y - ball.Height - 1 - pixelSpace) * m_Map.TileSizeY)
        {
          // A bounce re-rolls the horizontal speed between MinSpeed and MinSpeed + 4, re-rolls the
          // vertical speed keeping its sign, then flips that sign. The ball is also pushed back by
          // its own pixel height so it is out of the band on the next frame.
          ball.XOffset = Globals.RandomNumber(MinSpeed, MinSpeed + 4);

          if (ball.YOffset < 0)
            ball.YOffset = -(Globals.RandomNumber(MinSpeed, MinSpeed + 3));
          else
            ball.YOffset = Globals.RandomNumber(MinSpeed, MinSpeed + 3);

          // The sign flip comes after the re-roll, so a ball moving down (positive YOffset) leaves
          // moving up, and the other way round.
          ball.YOffset = -ball.YOffset;

          ball.TileImage.Margin = new Thickness(ball.TileImage.Margin.Left, ball.TileImage.Margin.Top - ball.TileImage.Height, ball.TileImage.Margin.Right, ball.TileImage.Margin.Bottom);

          ball.TileEnemy1.Margin = new Thickness(ball.TileEnemy1.Margin.Left, ball.TileEnemy1.Margin.Top - ball.TileEnemy1.Height, ball.TileEnemy1.Margin.Right, ball.TileEnemy1.Margin.Bottom);
          ball.TileEnemy2.Margin = new Thickness(ball.TileEnemy2.Margin.Left, ball.TileEnemy2.Margin.Top - ball.TileEnemy2.Height, ball.TileEnemy2.Margin.Right, ball.TileEnemy2.Margin.Bottom);

          Sound.PlaySound(Sound.SoundsMP3.knock);
        }
        else if (ball.TileImage.Margin.Top < m_Map.TileSizeY + (pixelSpace * m_Map.TileSizeY))
        {
          ball.XOffset = Globals.RandomNumber(MinSpeed, MinSpeed + 4);

          if (ball.YOffset < 0)
            ball.YOffset = -(Globals.RandomNumber(MinSpeed, MinSpeed + 3));
          else
            ball.YOffset = Globals.RandomNumber(MinSpeed, MinSpeed + 3);

          ball.YOffset = -ball.YOffset;

          ball.TileImage.Margin = new Thickness(ball.TileImage.Margin.Left, ball.TileImage.Margin.Top + ball.TileImage.Height, ball.TileImage.Margin.Right, ball.TileImage.Margin.Bottom);

          ball.TileEnemy1.Margin = new Thickness(ball.TileEnemy1.Margin.Left, ball.TileEnemy1.Margin.Top + ball.TileEnemy1.Height, ball.TileEnemy1.Margin.Right, ball.TileEnemy1.Margin.Bottom);
          ball.TileEnemy2.Margin = new Thickness(ball.TileEnemy2.Margin.Left, ball.TileEnemy2.Margin.Top + ball.TileEnemy2.Height, ball.TileEnemy2.Margin.Right, ball.TileEnemy2.Margin.Bottom);

          Sound.PlaySound(Sound.SoundsMP3.knock);
        }

        // Hit boxes are in pixels. Width and Height are set last in each initializer, so each box
        // starts at Left and Top and takes those sizes. The player box is inset a fifth of the
        // paddle width (3.6 units) on the left and one unit at the top, and is PlayerHeight units
        // tall.
        var imageRec = new Rectangle { Left = ball.TileImage.Margin.Left, Top = ball.TileImage.Margin.Top, Bottom = ball.TileImage.Margin.Bottom, Right = ball.TileImage.Margin.Right, Width = ball.TileImage.Width, Height = ball.TileImage.Height };
        var playerRec = new Rectangle { Left = m_Player.PlayerStand.Margin.Left + ((m_Map.PlayerWidth * m_Map.TileSize) / 5), Top = m_Player.PlayerStand.Margin.Top + m_Map.TileSize, Bottom = m_Player.PlayerStand.Margin.Bottom - m_Map.TileSize, Right = m_Player.PlayerStand.Margin.Right, Width = m_Player.PlayerStand.Width - ((m_Map.PlayerWidth * m_Map.TileSize) / 5), Height = m_Map.TileSizeY * m_Map.PlayerHeight };

        // The player collides
        if (imageRec.IntersectsWith(playerRec))
        {
          // A paddle hit speeds the ball up sideways and flattens its path. The ball is then
          // placed clear of the paddle on the side it came from, and its direction is reversed. A
          // ball moving right into the player at X 250 is put at 250 - 8 - 1 = 241 units and sent
          // left; one moving left is put at 250 + 18 + 1 = 269.
          AdjustBallFromInteraction(ball);

          if (ball.Direction == 0)
          {
            ball.TileImage.Margin = new Thickness((m_Player.X * m_Map.TileSize) + ((m_Map.PlayerWidth * m_Map.TileSize) + (m_Map.TileSize)), ball.TileImage.Margin.Top, ball.TileImage.Margin.Right, ball.TileImage.Margin.Bottom);
            
            ball.TileEnemy1.Margin = new Thickness((m_Player.X * m_Map.TileSize) + ((m_Map.PlayerWidth * m_Map.TileSize) + (m_Map.TileSize)), ball.TileEnemy1.Margin.Top, ball.TileEnemy1.Margin.Right, ball.TileEnemy1.Margin.Bottom);
            ball.TileEnemy2.Margin = new Thickness((m_Player.X * m_Map.TileSize) + ((m_Map.PlayerWidth * m_Map.TileSize) + (m_Map.TileSize)), ball.TileEnemy2.Margin.Top, ball.TileEnemy2.Margin.Right, ball.TileEnemy2.Margin.Bottom);

            ball.Direction = 1;
          }
          else
          {
            ball.TileImage.Margin = new Thickness((m_Player.X * m_Map.TileSize) - (ball.Width * m_Map.TileSize) - (m_Map.TileSize), ball.TileImage.Margin.Top, ball.TileImage.Margin.Right, ball.TileImage.Margin.Bottom);

            ball.TileEnemy1.Margin = new Thickness((m_Player.X * m_Map.TileSize) - (ball.Width * m_Map.TileSize) - (m_Map.TileSize), ball.TileEnemy1.Margin.Top, ball.TileEnemy1.Margin.Right, ball.TileEnemy1.Margin.Bottom);
            ball.TileEnemy2.Margin = new Thickness((m_Player.X * m_Map.TileSize) - (ball.Width * m_Map.TileSize) - (m_Map.TileSize), ball.TileEnemy2.Margin.Top, ball.TileEnemy2.Margin.Right, ball.TileEnemy2.Margin.Bottom);

            ball.Direction = 0;
          }

          Sound.PlaySound(Sound.SoundsMP3.knock);
        }

        // In vs mode the second paddle uses the same box and placement rules as the player's.
        if (m_IsVsPlayer)
        {
          var playerRec2 = new Rectangle { Left = m_Opponent.PlayerStand.Margin.Left + ((m_Map.PlayerWidth * m_Map.TileSize) / 5), Top = m_Opponent.PlayerStand.Margin.Top + m_Map.TileSize, Bottom = m_Opponent.PlayerStand.Margin.Bottom - m_Map.TileSize, Right = m_Opponent.PlayerStand.Margin.Right, Width = m_Opponent.PlayerStand.Width - ((m_Map.PlayerWidth * m_Map.TileSize) / 5), Height = m_Map.TileSizeY * m_Map.PlayerHeight };

          // The player collides
          if (imageRec.IntersectsWith(playerRec2))
          {
            AdjustBallFromInteraction(ball);

            if (ball.Direction == 0)
            {
              ball.TileImage.Margin = new Thickness((m_Opponent.X * m_Map.TileSize) + ((m_Map.PlayerWidth * m_Map.TileSize) + (m_Map.TileSize)), ball.TileImage.Margin.Top, ball.TileImage.Margin.Right, ball.TileImage.Margin.Bottom);
              
              ball.TileEnemy1.Margin = new Thickness((m_Opponent.X * m_Map.TileSize) + ((m_Map.PlayerWidth * m_Map.TileSize) + (m_Map.TileSize)), ball.TileEnemy1.Margin.Top, ball.TileEnemy1.Margin.Right, ball.TileEnemy1.Margin.Bottom);
              ball.TileEnemy2.Margin = new Thickness((m_Opponent.X * m_Map.TileSize) + ((m_Map.PlayerWidth * m_Map.TileSize) + (m_Map.TileSize)), ball.TileEnemy2.Margin.Top, ball.TileEnemy2.Margin.Right, ball.TileEnemy2.Margin.Bottom);

              ball.Direction = 1;
            }
            else
            {
              ball.TileImage.Margin = new Thickness((m_Opponent.X * m_Map.TileSize) - (ball.Width * m_Map.TileSize) - (m_Map.TileSize), ball.TileImage.Margin.Top, ball.TileImage.Margin.Right, ball.TileImage.Margin.Bottom);

              ball.TileEnemy1.Margin = new Thickness((m_Opponent.X * m_Map.TileSize) - (ball.Width * m_Map.TileSize) - (m_Map.TileSize), ball.TileEnemy1.Margin.Top, ball.TileEnemy1.Margin.Right, ball.TileEnemy1.Margin.Bottom);
              ball.TileEnemy2.Margin = new Thickness((m_Opponent.X * m_Map.TileSize) - (ball.Width * m_Map.TileSize) - (m_Map.TileSize), ball.TileEnemy2.Margin.Top, ball.TileEnemy2.Margin.Right, ball.TileEnemy2.Margin.Bottom);

              ball.Direction = 0;
            }

            Sound.PlaySound(Sound.SoundsMP3.knock);
          }
        }
        else
        {
          // Against the computer, the paddle's box is shifted left and down by a fifth of its
          // pixel size. Only a ball moving left is turned around: it is placed one unit right of
          // the paddle's right edge and sent right.
          foreach (var enemy in m_Map.MapTiles.Where(x => x.IsEnemy))
          {
            var comColl = new Rectangle { Left = enemy.TileEnemy1.Margin.Left - (enemy.TileEnemy1.Width / 5), Top = enemy.TileEnemy1.Margin.Top + (enemy.TileEnemy1.Height / 5), Bottom = enemy.TileEnemy1.Margin.Bottom, Right = enemy.TileEnemy1.Margin.Right, Width = enemy.TileEnemy1.Width, Height = enemy.TileEnemy1.Height };

            if (imageRec.IntersectsWith(comColl))
            {
              AdjustBallFromInteraction(ball);

              if (ball.Direction == 0)
              {
                ball.TileImage.Margin = new Thickness(enemy.TileEnemy1.Margin.Left + enemy.TileEnemy1.Width + m_Map.TileSize, ball.TileImage.Margin.Top, ball.TileImage.Margin.Right, ball.TileImage.Margin.Bottom);

                ball.TileEnemy1.Margin = new Thickness(enemy.TileEnemy1.Margin.Left + enemy.TileEnemy1.Width + m_Map.TileSize, ball.TileEnemy1.Margin.Top, ball.TileEnemy1.Margin.Right, ball.TileEnemy1.Margin.Bottom);
                ball.TileEnemy2.Margin = new Thickness(enemy.TileEnemy1.Margin.Left + enemy.TileEnemy1.Width + m_Map.TileSize, ball.TileEnemy2.Margin.Top, ball.TileEnemy2.Margin.Right, ball.TileEnemy2.Margin.Bottom);

                ball.Direction = 1;
              }

              Sound.PlaySound(Sound.SoundsMP3.knock);
            }
          }
        }

        // Check sides
        int guardSize = 35;

        // Four strips, each 2 units wide and 35 units tall. Two sit at X = Max_X - 35 (265) and
        // two at X = 33, and each pair has one strip at the top and one ending at the bottom. They
        // lie in the two paddle columns near the corners.
        var topLeft = new Rectangle { Left = (m_Map.Max_X - guardSize) * m_Map.TileSize, Top = (m_Map.Max_Y - guardSize) * m_Map.TileSizeY, Bottom = 0, Right = 0, Width = m_Map.TileSize * 2, Height = m_Map.TileSizeY * guardSize };
        var topRight = new Rectangle { Left = (m_Map.Max_X - guardSize) * m_Map.TileSize, Top = 0, Bottom = 0, Right = 0, Width = m_Map.TileSize * 2, Height = m_Map.TileSizeY * guardSize };
        var bottomLeft = new Rectangle { Left = (guardSize - 2) * m_Map.TileSize, Top = 0, Bottom = 0, Right = 0, Width = m_Map.TileSize * 2, Height = m_Map.TileSizeY * guardSize };
        var bottomRight = new Rectangle { Left = (guardSize - 2) * m_Map.TileSize, Top = (m_Map.Max_Y - guardSize) * m_Map.TileSizeY, Bottom = 0, Right = 0, Width = m_Map.TileSize * 2, Height = m_Map.TileSizeY * guardSize };

        // We don't want the ball go outside the window
        if (imageRec.IntersectsWith(topLeft) || imageRec.IntersectsWith(topRight) || imageRec.IntersectsWith(bottomLeft) || imageRec.IntersectsWith(bottomRight))
        {
          // A ball touching any strip is pushed Width + 1 units (9 for this ball) against its
          // travel and its direction is reversed: a ball moving left moves 9 units right and is
          // then sent right.
          if (ball.Direction == 0)
          {
            ball.TileImage.Margin = new Thickness(ball.TileImage.Margin.Left + m_Map.TileSize + (ball.Width * m_Map.TileSize), ball.TileImage.Margin.Top, ball.TileImage.Margin.Right, ball.TileImage.Margin.Bottom);

            ball.TileEnemy1.Margin = new Thickness(ball.TileEnemy1.Margin.Left + m_Map.TileSize + (ball.Width * m_Map.TileSize), ball.TileEnemy1.Margin.Top, ball.TileEnemy1.Margin.Right, ball.TileEnemy1.Margin.Bottom);
            ball.TileEnemy2.Margin = new Thickness(ball.TileEnemy2.Margin.Left + m_Map.TileSize + (ball.Width * m_Map.TileSize), ball.TileEnemy2.Margin.Top, ball.TileEnemy2.Margin.Right, ball.TileEnemy2.Margin.Bottom);

            ball.Direction = 1;
          }
          else
          {
            ball.TileImage.Margin = new Thickness(ball.TileImage.Margin.Left - m_Map.TileSize - (ball.Width * m_Map.TileSize), ball.TileImage.Margin.Top, ball.TileImage.Margin.Right, ball.TileImage.Margin.Bottom);
            
            ball.TileEnemy1.Margin = new Thickness(ball.TileEnemy1.Margin.Left - m_Map.TileSize - (ball.Width * m_Map.TileSize), ball.TileEnemy1.Margin.Top, ball.TileEnemy1.Margin.Right, ball.TileEnemy1.Margin.Bottom);
            ball.TileEnemy2.Margin = new Thickness(ball.TileEnemy2.Margin.Left - m_Map.TileSize - (ball.Width * m_Map.TileSize), ball.TileEnemy2.Margin.Top, ball.TileEnemy2.Margin.Right, ball.TileEnemy2.Margin.Bottom);

            ball.Direction = 0;
          }

          Sound.PlaySound(Sound.SoundsMP3.knock);
        }
      }
    }

    /// <summary>
    /// Sets the speeds after a paddle hit. The horizontal speed is drawn between MinSpeed + 6 and
    /// MinSpeed + 10 (8 and 12 while MinSpeed is 2). The vertical speed gets a size from 1 to 3 and
    /// keeps its old sign, with zero counting as downward.
    /// </summary>
    private void AdjustBallFromInteraction(MapData.Tile b)
    {
      b.XOffset = Globals.RandomNumber(MinSpeed + 6, MinSpeed + 10);

      if (b.YOffset < 0)
        b.YOffset = -(Globals.RandomNumber(1, 3));
      else
        b.YOffset = Globals.RandomNumber(1, 3);
    }

    /// <summary>
    /// Ends the game as a win. m_Finished stops the loop and, with a ten-second window, guards
    /// against a second run. It sets the drinks and flags on MinigameHandler, shows the win image,
    /// gives the player the Hit sprite and the opponent the Dead sprite, and after three seconds
    /// calls GameFinished on the main thread.
    /// </summary>
    private async void StartPlayerWon()
    {
      // The handler is removed before the m_Finished check, so this happens on every call.
      SelectPlayerItem.VsPlayerEvent -= HandleVsPlayer;

      if (m_Finished)
        return;

      m_Finished = true;

      if (m_LastWon.AddSeconds(10) > DateTime.Now)
        return;

      m_LastWon = DateTime.Now;

      Sound.PlaySound(Sound.SoundsMP3.won);

      Goal.Source = ImageHandler.GetImage(ImageHandler.Images.text_win, ImageHandler.ImageType.Graphics);
      Goal.IsVisible = true;

      MinigameHandler.SetupWinnerDrinks(MinigameHandler.Difficulty.Normal);
      // WonWithAssign is set only on a win; the loss path leaves it untouched.
      MinigameHandler.WonWithAssign = true;

      m_Won = true;

      // RenderPlayer moves all five sprites, including the hit and dead frames that
      // HandlePlayerUpdate moves only while they are visible.
      RenderPlayer();

      Device.BeginInvokeOnMainThread(() =>
      {
        m_Player.PlayerAnim(MinigameMapHandler.PlayerGFX.Hit);
      });

      if (m_IsVsPlayer)
      {
        Device.BeginInvokeOnMainThread(() =>
        {
          m_Opponent.PlayerAnim(MinigameMapHandler.PlayerGFX.Dead);
        });
      }

      // Create task
      await Task.Factory.StartNew(async () =>
      {
        // The three-second wait runs on a pool thread, so the frame that called this method is not
        // held up; GameFinished is sent back to the main thread.
        await Task.Delay(3000);

        Device.BeginInvokeOnMainThread(() =>
        {
          GameFinished();
        });
      });
    }

    /// <summary>
    /// The loss counterpart of StartPlayerWon: loser drinks, the lose image, the Dead sprite for
    /// the player and Hit for the opponent, then GameFinished after three seconds.
    /// </summary>
    private async void StartPlayerLost()
    {
      SelectPlayerItem.VsPlayerEvent -= HandleVsPlayer;

      if (m_Finished)
        return;

      m_Finished = true;

      if (m_LastLost.AddSeconds(10) > DateTime.Now)
        return;

      m_LastLost = DateTime.Now;

      Sound.PlaySound(Sound.SoundsMP3.lost);

      Goal.Source = ImageHandler.GetImage(ImageHandler.Images.text_lose, ImageHandler.ImageType.Graphics);
      Goal.IsVisible = true;

      MinigameHandler.SetupLooserDrinks(MinigameHandler.Difficulty.Normal);

      m_Won = false;

      RenderPlayer();

      Device.BeginInvokeOnMainThread(() =>
      {
        m_Player.PlayerAnim(MinigameMapHandler.PlayerGFX.Dead);

        // The drink word and count from Globals are shown at the bottom of the board.
        m_Map.StartingTimerBottom(Globals.DrinkWord() + " " + Globals.GetDrinks(), true);
      });

      if (m_IsVsPlayer)
      {
        Device.BeginInvokeOnMainThread(() =>
        {
          m_Opponent.PlayerAnim(MinigameMapHandler.PlayerGFX.Hit);
        });
      }

      // Create task
      await Task.Factory.StartNew(async () =>
      {
        await Task.Delay(3000);

        Device.BeginInvokeOnMainThread(() =>
        {
          GameFinished();
        });
      });
    }

    /// <summary>
    /// Moves every sprite of each human paddle to its X and Y in pixels, but only when the stand
    /// sprite is out of place.
    /// </summary>
    private void RenderPlayer()
    {
      if (m_Player.X * m_Map.TileSize != m_Player.PlayerStand.Margin.Left || m_Player.Y * m_Map.TileSizeY != m_Player.PlayerStand.Margin.Top)
      {
        m_Player.PlayerStand.Margin = new Thickness(m_Player.X * m_Map.TileSize, m_Player.Y * m_Map.TileSizeY, m_Player.PlayerStand.Margin.Right, m_Player.PlayerStand.Margin.Bottom);
        m_Player.PlayerDead.Margin = new Thickness(m_Player.X * m_Map.TileSize, m_Player.Y * m_Map.TileSizeY, m_Player.PlayerDead.Margin.Right, m_Player.PlayerDead.Margin.Bottom);
        m_Player.PlayerHit.Margin = new Thickness(m_Player.X * m_Map.TileSize, m_Player.Y * m_Map.TileSizeY, m_Player.PlayerHit.Margin.Right, m_Player.PlayerHit.Margin.Bottom);
        m_Player.PlayerWalk.Margin = new Thickness(m_Player.X * m_Map.TileSize, m_Player.Y * m_Map.TileSizeY, m_Player.PlayerWalk.Margin.Right, m_Player.PlayerWalk.Margin.Bottom);
        m_Player.PlayerWalk2.Margin = new Thickness(m_Player.X * m_Map.TileSize, m_Player.Y * m_Map.TileSizeY, m_Player.PlayerWalk2.Margin.Right, m_Player.PlayerWalk2.Margin.Bottom);
      }

      if (m_IsVsPlayer)
      {
        if (m_Opponent.X * m_Map.TileSize != m_Opponent.PlayerStand.Margin.Left || m_Opponent.Y * m_Map.TileSizeY != m_Opponent.PlayerStand.Margin.Top)
        {
          m_Opponent.PlayerStand.Margin = new Thickness(m_Opponent.X * m_Map.TileSize, m_Opponent.Y * m_Map.TileSizeY, m_Opponent.PlayerStand.Margin.Right, m_Opponent.PlayerStand.Margin.Bottom);
          m_Opponent.PlayerDead.Margin = new Thickness(m_Opponent.X * m_Map.TileSize, m_Opponent.Y * m_Map.TileSizeY, m_Opponent.PlayerDead.Margin.Right, m_Opponent.PlayerDead.Margin.Bottom);
          m_Opponent.PlayerHit.Margin = new Thickness(m_Opponent.X * m_Map.TileSize, m_Opponent.Y * m_Map.TileSizeY, m_Opponent.PlayerHit.Margin.Right, m_Opponent.PlayerHit.Margin.Bottom);
          m_Opponent.PlayerWalk.Margin = new Thickness(m_Opponent.X * m_Map.TileSize, m_Opponent.Y * m_Map.TileSizeY, m_Opponent.PlayerWalk.Margin.Right, m_Opponent.PlayerWalk.Margin.Bottom);
          m_Opponent.PlayerWalk2.Margin = new Thickness(m_Opponent.X * m_Map.TileSize, m_Opponent.Y * m_Map.TileSizeY, m_Opponent.PlayerWalk2.Margin.Right, m_Opponent.PlayerWalk2.Margin.Bottom);
        }
      }
    }

    /// <summary>
    /// The per-frame form of RenderPlayer. The stand and walk frames always follow the paddle; the
    /// hit and dead frames follow only while fully visible (Opacity 1).
    /// </summary>
    private void HandlePlayerUpdate()
    {
      if (m_Player.X * m_Map.TileSize != m_Player.PlayerStand.Margin.Left || m_Player.Y * m_Map.TileSizeY != m_Player.PlayerStand.Margin.Top)
      {
        m_Player.PlayerStand.Margin = new Thickness(m_Player.X * m_Map.TileSize, m_Player.Y * m_Map.TileSizeY, m_Player.PlayerStand.Margin.Right, m_Player.PlayerStand.Margin.Bottom);

        m_Player.PlayerWalk.Margin = new Thickness(m_Player.X * m_Map.TileSize, m_Player.Y * m_Map.TileSizeY, m_Player.PlayerWalk.Margin.Right, m_Player.PlayerWalk.Margin.Bottom);
        m_Player.PlayerWalk2.Margin = new Thickness(m_Player.X * m_Map.TileSize, m_Player.Y * m_Map.TileSizeY, m_Player.PlayerWalk2.Margin.Right, m_Player.PlayerWalk2.Margin.Bottom);

        if(m_Player.PlayerDead.Opacity == 1)
          m_Player.PlayerDead.Margin = new Thickness(m_Player.X * m_Map.TileSize, m_Player.Y * m_Map.TileSizeY, m_Player.PlayerDead.Margin.Right, m_Player.PlayerDead.Margin.Bottom);

        if(m_Player.PlayerHit.Opacity == 1)
          m_Player.PlayerHit.Margin = new Thickness(m_Player.X * m_Map.TileSize, m_Player.Y * m_Map.TileSizeY, m_Player.PlayerHit.Margin.Right, m_Player.PlayerHit.Margin.Bottom);
      }

      if (m_IsVsPlayer)
      {
        if (m_Opponent.X * m_Map.TileSize != m_Opponent.PlayerStand.Margin.Left || m_Opponent.Y * m_Map.TileSizeY != m_Opponent.PlayerStand.Margin.Top)
        {
          m_Opponent.PlayerStand.Margin = new Thickness(m_Opponent.X * m_Map.TileSize, m_Opponent.Y * m_Map.TileSizeY, m_Opponent.PlayerStand.Margin.Right, m_Opponent.PlayerStand.Margin.Bottom);

          m_Opponent.PlayerWalk.Margin = new Thickness(m_Opponent.X * m_Map.TileSize, m_Opponent.Y * m_Map.TileSizeY, m_Opponent.PlayerWalk.Margin.Right, m_Opponent.PlayerWalk.Margin.Bottom);
          m_Opponent.PlayerWalk2.Margin = new Thickness(m_Opponent.X * m_Map.TileSize, m_Opponent.Y * m_Map.TileSizeY, m_Opponent.PlayerWalk2.Margin.Right, m_Opponent.PlayerWalk2.Margin.Bottom);

          if(m_Opponent.PlayerDead.Opacity == 1)
            m_Opponent.PlayerDead.Margin = new Thickness(m_Opponent.X * m_Map.TileSize, m_Opponent.Y * m_Map.TileSizeY, m_Opponent.PlayerDead.Margin.Right, m_Opponent.PlayerDead.Margin.Bottom);

          if(m_Opponent.PlayerHit.Opacity == 1)
            m_Opponent.PlayerHit.Margin = new Thickness(m_Opponent.X * m_Map.TileSize, m_Opponent.Y * m_Map.TileSizeY, m_Opponent.PlayerHit.Margin.Right, m_Opponent.PlayerHit.Margin.Bottom);
        }
      }
    }

    /// <summary>
    /// Steps the walk animation of the human paddles. Holding a button gives a 7-frame cycle:
    /// counts 0 to 2 show standing and 3 to 6 walking, then -1 plus the increment brings the count
    /// back to 0. Releasing shows standing and resets the count.
    /// </summary>
    private void HandlePlayerAnimation()
    {
      if (m_Player.SideWays == MinigameMapHandler.SideWaysType.None)
      {
        m_Player.PlayerAnim(MinigameMapHandler.PlayerGFX.Standing);

        m_PlayerCounter = 0;
      }
      else if (m_Player.SideWays == MinigameMapHandler.SideWaysType.Left || m_Player.SideWays == MinigameMapHandler.SideWaysType.Right)
      {
        if (m_PlayerCounter == 0)
          m_Player.PlayerAnim(MinigameMapHandler.PlayerGFX.Standing);
        else if (m_PlayerCounter == 3)
          m_Player.PlayerAnim(MinigameMapHandler.PlayerGFX.Walking);
        else if (m_PlayerCounter >= 6)
          m_PlayerCounter = -1;

        m_PlayerCounter++;
      }

      if (m_IsVsPlayer)
      {
        if (m_Opponent.SideWays == MinigameMapHandler.SideWaysType.None)
        {
          m_Opponent.PlayerAnim(MinigameMapHandler.PlayerGFX.Standing);

          m_OpponentCounter = 0;
        }
        else if (m_Opponent.SideWays == MinigameMapHandler.SideWaysType.Left || m_Opponent.SideWays == MinigameMapHandler.SideWaysType.Right)
        {
          if (m_OpponentCounter == 0)
            m_Opponent.PlayerAnim(MinigameMapHandler.PlayerGFX.Standing);
          else if (m_OpponentCounter == 3)
            m_Opponent.PlayerAnim(MinigameMapHandler.PlayerGFX.Walking);
          else if (m_OpponentCounter >= 6)
            m_OpponentCounter = -1;

          m_OpponentCounter++;
        }
      }
    }

    /// <summary>
    /// Turns the pressed direction into a Y change of MinSpeed units per frame: Left lowers Y,
    /// moving the paddle up the screen, and Right raises it. Y is clamped to 0 and Max_Y -
    /// PlayerHeight. The clamp is tested before the step, so a step from just inside a limit can
    /// pass it for one frame before being pinned.
    /// </summary>
    private void HandleSideways()
    {
      switch (m_Player.SideWays)
      {
        case MinigameMapHandler.SideWaysType.Left:
          if (m_Player.Y <= 0)
            m_Player.Y = 0;
          else
            m_Player.Y -= MinSpeed;
          break;

        case MinigameMapHandler.SideWaysType.Right:
          if (m_Player.Y >= m_Map.Max_Y - m_Map.PlayerHeight)
            m_Player.Y = m_Map.Max_Y - m_Map.PlayerHeight;
          else
            m_Player.Y += MinSpeed;
          break;

        default:
          break;
      }

      if (m_IsVsPlayer)
      {
        switch (m_Opponent.SideWays)
        {
          case MinigameMapHandler.SideWaysType.Left:
            if (m_Opponent.Y <= 0)
              m_Opponent.Y = 0;
            else
              m_Opponent.Y -= MinSpeed;
            break;

          case MinigameMapHandler.SideWaysType.Right:
            if (m_Opponent.Y >= m_Map.Max_Y - m_Map.PlayerHeight)
              m_Opponent.Y = m_Map.Max_Y - m_Map.PlayerHeight;
            else
              m_Opponent.Y += MinSpeed;
            break;

          default:
            break;
        }
      }
    }

    /// <summary>
    /// Recomputes every size and pixel position from the current game area, queued on the main
    /// thread; it is called after SetupGame and on real resizes. It also resets each tile's margins
    /// to the tile's stored X and Y, which change only when the tile is created, so the ball and
    /// computer paddle go back to their starting spots.
    /// </summary>
    private void RenderGameObjects()
    {
      try
      {
        // Always update GUI on mainthread
        Device.BeginInvokeOnMainThread(() =>
        {
          try
          {
            // Update object heights and weights if resized
            int width = MinigameMapHandler.GetGameScreenSize().Item1;
            int height = MinigameMapHandler.GetGameScreenSize().Item2;

            m_Map.BoardHeight = height;
            m_Map.BoardWidth = width;

            m_Map.TileSize = (double)width / (double)m_Map.Max_X;
            m_Map.TileSizeY = (double)height / (double)m_Map.Max_Y;
            
            // The left score sits 8 units from the left; the right score sits 16 units before the
            // right edge, which is 284 units with Max_X 300.
            m_LeftScore.Margin = new Thickness(m_Map.TileSize * 8, m_LeftScore.Margin.Top, m_LeftScore.Margin.Right, m_LeftScore.Margin.Bottom);
            m_RightScore.Margin = new Thickness((m_Map.Max_X * m_Map.TileSize) - (m_Map.TileSize * 16), m_RightScore.Margin.Top, m_RightScore.Margin.Right, m_RightScore.Margin.Bottom);
            
            PnlGameBoard.WidthRequest = m_Map.TileSize * m_Map.Max_X;
            PnlGameBoard.HeightRequest = m_Map.TileSizeY * m_Map.Max_Y;

            m_Player.PlayerStand.WidthRequest = m_Map.TileSize * m_Map.PlayerWidth;
            m_Player.PlayerStand.HeightRequest = m_Map.TileSizeY * m_Map.PlayerHeight;
            
            m_Player.PlayerDead.WidthRequest = m_Map.TileSize * m_Map.PlayerWidth;
            m_Player.PlayerDead.HeightRequest = m_Map.TileSizeY * m_Map.PlayerHeight;
            
            m_Player.PlayerHit.WidthRequest = m_Map.TileSize * m_Map.PlayerWidth;
            m_Player.PlayerHit.HeightRequest = m_Map.TileSizeY * m_Map.PlayerHeight;
            
            m_Player.PlayerWalk.WidthRequest = m_Map.TileSize * m_Map.PlayerWidth;
            m_Player.PlayerWalk.HeightRequest = m_Map.TileSizeY * m_Map.PlayerHeight;
            
            m_Player.PlayerWalk2.WidthRequest = m_Map.TileSize * m_Map.PlayerWidth;
            m_Player.PlayerWalk2.HeightRequest = m_Map.TileSizeY * m_Map.PlayerHeight;
            
            if (m_IsVsPlayer)
            {
              m_Opponent.PlayerStand.WidthRequest = m_Map.TileSize * m_Map.PlayerWidth;
              m_Opponent.PlayerStand.HeightRequest = m_Map.TileSizeY * m_Map.PlayerHeight;
              
              m_Opponent.PlayerDead.WidthRequest = m_Map.TileSize * m_Map.PlayerWidth;
              m_Opponent.PlayerDead.HeightRequest = m_Map.TileSizeY * m_Map.PlayerHeight;
              
              m_Opponent.PlayerHit.WidthRequest = m_Map.TileSize * m_Map.PlayerWidth;
              m_Opponent.PlayerHit.HeightRequest = m_Map.TileSizeY * m_Map.PlayerHeight;
              
              m_Opponent.PlayerWalk.WidthRequest = m_Map.TileSize * m_Map.PlayerWidth;
              m_Opponent.PlayerWalk.HeightRequest = m_Map.TileSizeY * m_Map.PlayerHeight;
              
              m_Opponent.PlayerWalk2.WidthRequest = m_Map.TileSize * m_Map.PlayerWidth;
              m_Opponent.PlayerWalk2.HeightRequest = m_Map.TileSizeY * m_Map.PlayerHeight;
            }

            // Each controller button is the game width divided by this number, and 5 pixels taller
            // than it is wide.
            m_Map.ControllerSize = MinigameMapHandler.GetControllerSize(Globals.GAME_WIDTH, Globals.GAME_HEIGHT);

            m_Map.ImgTimer.WidthRequest = width / m_Map.ScoreSizeY;
            m_Map.ImgTimer.HeightRequest = width / m_Map.ScoreSizeY;

            m_Map.ControllerLeft.WidthRequest = width / m_Map.ControllerSize;
            m_Map.ControllerLeft.HeightRequest = (width / m_Map.ControllerSize) + 5;

            m_Map.ControllerRight.WidthRequest = width / m_Map.ControllerSize;
            m_Map.ControllerRight.HeightRequest = (width / m_Map.ControllerSize) + 5;

            if (m_IsVsPlayer)
            {
              m_Map.ControllerVsLeft.WidthRequest = width / m_Map.ControllerSize;
              m_Map.ControllerVsLeft.HeightRequest = (width / m_Map.ControllerSize) + 5;

              m_Map.ControllerVsRight.WidthRequest = width / m_Map.ControllerSize;
              m_Map.ControllerVsRight.HeightRequest = (width / m_Map.ControllerSize) + 5;
            }

            // Update map values
            foreach (var mapTile in m_Map.MapTiles)
            {
              if (mapTile.TileImage != null)
              {
                mapTile.TileImage.Margin = new Thickness(mapTile.X * m_Map.TileSize, mapTile.Y * m_Map.TileSizeY, 0, 0);
                mapTile.TileImage.WidthRequest = mapTile.Width * m_Map.TileSize;
                mapTile.TileImage.HeightRequest = mapTile.Height * m_Map.TileSizeY;
              }

              if (mapTile.TileEnemy1 != null)
              {
                mapTile.TileEnemy1.Margin = new Thickness(mapTile.X * m_Map.TileSize, mapTile.Y * m_Map.TileSizeY, 0, 0);
                mapTile.TileEnemy1.WidthRequest = mapTile.Width * m_Map.TileSize;
                mapTile.TileEnemy1.HeightRequest = mapTile.Height * m_Map.TileSizeY;
              }

              if (mapTile.TileEnemy2 != null)
              {
                mapTile.TileEnemy2.Margin = new Thickness(mapTile.X * m_Map.TileSize, mapTile.Y * m_Map.TileSizeY, 0, 0);
                mapTile.TileEnemy2.WidthRequest = mapTile.Width * m_Map.TileSize;
                mapTile.TileEnemy2.HeightRequest = mapTile.Height * m_Map.TileSizeY;
              }
            }

            // Very first time
            if (m_Map.IsFirstStartup)
            {
              // Global start position
              m_Player.X = m_Map.Max_X - 50;
              m_Player.Y = m_Map.Max_Y / 2;

              if (m_IsVsPlayer)
              {
                // The second player starts 30 units from the left, where the computer paddle would
                // otherwise be.
                m_Opponent.X = 30;
                m_Opponent.Y = m_Map.Max_Y / 2;
              }

              // Cleared so that later resizes keep the paddles where play has moved them.
              m_Map.IsFirstStartup = false;
            }
          }
          catch (Exception ex)
          {
            Globals.Log("Pong.RenderGameObjects() " + ex);
          }
        });
      }
      catch (Exception ex)
      {
        Globals.Log("Pong.RenderGameObjects() outer " + ex);
      }
    }

    /// <summary>
    /// Hides the page and raises the won or lost event on MinigameHandler. The 15-second window
    /// keeps a repeated call from raising the result twice.
    /// </summary>
    private void GameFinished()
    {
      if (m_LastFinish.AddSeconds(15) > DateTime.Now)
        return;

      m_LastFinish = DateTime.Now;

      PageHandler.HidePage("Pong.GameFinished()");

      // Won or lost?
      if (m_Won)
        MinigameHandler.RaiseMiniGameWon();
      else
        MinigameHandler.RaiseMiniGameLost();
    }

    /// <summary>
    /// Starts a game against the computer, using the shared three-second check against repeated
    /// taps.
    /// </summary>
    private void Start_Released(object sender, EventArgs e)
    {
      if (m_LastStart.AddSeconds(3) > DateTime.Now)
        return;

      m_LastStart = DateTime.Now;

      StartGame();
    }

    /// <summary>
    /// Switches to the board and starts play. m_IsSetUp stays false while SetupGame builds the
    /// views, so OnSizeAllocated cannot render half-built objects. RenderGameObjects queues its
    /// sizing work on the main thread ahead of GameLoop's first frame.
    /// </summary>
    private void StartGame()
    {
      try
      {
        // Both menu panels are hidden so that only the board shows.
        PnlBegin.IsVisible = false;
        PnlSelectPlayer.IsVisible = false;

        PnlGameBoard.IsVisible = true;

        m_IsSetUp = false;

        SetupGame();

        m_IsSetUp = true;

        RenderGameObjects();

        GameLoop();
      }
      catch (Exception ex)
      {
        Globals.Log("Pong.StartGame() " + ex);
      }
    }

    /// <summary>
    /// The current player's up button. It mirrors the five sprites to face the move, about Y on
    /// Windows and about X elsewhere, and sets Left, which HandleSideways turns into a falling Y.
    /// </summary>
    private void Left_Pressed(object sender, EventArgs e)
    {
      try
      {
        if (Globals.IsWindows())
        {
          m_Player.PlayerStand.RotationY = 180;
          m_Player.PlayerDead.RotationY = 180;
          m_Player.PlayerHit.RotationY = 180;
          m_Player.PlayerWalk.RotationY = 180;
          m_Player.PlayerWalk2.RotationY = 180;
        }
        else
        {
          m_Player.PlayerStand.RotationX = 180;
          m_Player.PlayerDead.RotationX = 180;
          m_Player.PlayerHit.RotationX = 180;
          m_Player.PlayerWalk.RotationX = 180;
          m_Player.PlayerWalk2.RotationX = 180;
        }
        
        m_Player.SideWays = MinigameMapHandler.SideWaysType.Left;
      }
      catch (Exception ex)
      {
        Globals.Log("Pong.Left_Pressed() " + ex);
      }
    }

    /// <summary>
    /// Clears the movement only while it is still Left, so releasing one button while the other is
    /// held does not stop the newer move.
    /// </summary>
    private void Left_Released(object sender, EventArgs e)
    {
      try
      {
        if (m_Player.SideWays == MinigameMapHandler.SideWaysType.Left)
          m_Player.SideWays = MinigameMapHandler.SideWaysType.None;
      }
      catch (Exception ex)
      {
        Globals.Log("Pong.Left_Released() " + ex);
      }
    }

    /// <summary>
    /// The current player's down button: it undoes the mirroring from Left_Pressed and sets Right.
    /// </summary>
    private void Right_Pressed(object sender, EventArgs e)
    {
      try
      {
        if (Globals.IsWindows())
        {
          m_Player.PlayerStand.RotationY = 0;
          m_Player.PlayerDead.RotationY = 0;
          m_Player.PlayerHit.RotationY = 0;
          m_Player.PlayerWalk.RotationY = 0;
          m_Player.PlayerWalk2.RotationY = 0;
        }
        else
        {
          m_Player.PlayerStand.RotationX = 0;
          m_Player.PlayerDead.RotationX = 0;
          m_Player.PlayerHit.RotationX = 0;
          m_Player.PlayerWalk.RotationX = 0;
          m_Player.PlayerWalk2.RotationX = 0;
        }

        m_Player.SideWays = MinigameMapHandler.SideWaysType.Right;
      }
      catch (Exception ex)
      {
        Globals.Log("Pong.Right_Pressed() " + ex);
      }
    }

    private void Right_Released(object sender, EventArgs e)
    {
      try
      {
        if (m_Player.SideWays == MinigameMapHandler.SideWaysType.Right)
          m_Player.SideWays = MinigameMapHandler.SideWaysType.None;
      }
      catch (Exception ex)
      {
        Globals.Log("Pong.Right_Released() " + ex);
      }
    }

    /// <summary>
    /// The second player's up button. Its sprites are rotated 270 degrees, so the mirroring is the
    /// reverse of the current player's: 0 here and 180 for down.
    /// </summary>
    private void LeftVs_Pressed(object sender, EventArgs e)
    {
      try
      {
        if (Globals.IsWindows())
        {
          m_Opponent.PlayerStand.RotationY = 0;
          m_Opponent.PlayerDead.RotationY = 0;
          m_Opponent.PlayerHit.RotationY = 0;
          m_Opponent.PlayerWalk.RotationY = 0;
          m_Opponent.PlayerWalk2.RotationY = 0;
        }
        else
        {
          m_Opponent.PlayerStand.RotationX = 0;
          m_Opponent.PlayerDead.RotationX = 0;
          m_Opponent.PlayerHit.RotationX = 0;
          m_Opponent.PlayerWalk.RotationX = 0;
          m_Opponent.PlayerWalk2.RotationX = 0;
        }

        m_Opponent.SideWays = MinigameMapHandler.SideWaysType.Left;
      }
      catch (Exception ex)
      {
        Globals.Log("Pong.LeftVS_Pressed() " + ex);
      }
    }

    /// <summary>
    /// Clears the movement only while it is still Left, so the other held button keeps working.
    /// </summary>
    private void LeftVs_Released(object sender, EventArgs e)
    {
      try
      {
        if (m_Opponent.SideWays == MinigameMapHandler.SideWaysType.Left)
          m_Opponent.SideWays = MinigameMapHandler.SideWaysType.None;
      }
      catch (Exception ex)
      {
        Globals.Log("Pong.LeftVs_Released() " + ex);
      }
    }

    /// <summary>
    /// The second player's down button, which sets the rotation to 180 to match the reversed
    /// mirroring described for LeftVs_Pressed.
    /// </summary>
    private void RightVs_Pressed(object sender, EventArgs e)
    {
      try
      {
        if (Globals.IsWindows())
        {
          m_Opponent.PlayerStand.RotationY = 180;
          m_Opponent.PlayerDead.RotationY = 180;
          m_Opponent.PlayerHit.RotationY = 180;
          m_Opponent.PlayerWalk.RotationY = 180;
          m_Opponent.PlayerWalk2.RotationY = 180;
        }
        else
        {
          m_Opponent.PlayerStand.RotationX = 180;
          m_Opponent.PlayerDead.RotationX = 180;
          m_Opponent.PlayerHit.RotationX = 180;
          m_Opponent.PlayerWalk.RotationX = 180;
          m_Opponent.PlayerWalk2.RotationX = 180;
        }

        m_Opponent.SideWays = MinigameMapHandler.SideWaysType.Right;
      }
      catch (Exception ex)
      {
        Globals.Log("Pong.RightVs_Pressed() " + ex);
      }
    }

    private void RightVs_Released(object sender, EventArgs e)
    {
      try
      {
        if (m_Opponent.SideWays == MinigameMapHandler.SideWaysType.Right)
          m_Opponent.SideWays = MinigameMapHandler.SideWaysType.None;
      }
      catch (Exception ex)
      {
        Globals.Log("Pong.RightVs_Released() " + ex);
      }
    }
  }
}
