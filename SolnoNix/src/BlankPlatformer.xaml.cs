/*
 * Runs a tap-to-start side-view minigame on a Xamarin.Forms page, in which the player sprite drops
 * onto the floor of a tile grid and is redrawn every 50 ms. The constructor loads the artwork and
 * wires up the start image, and OnAppearing creates the player and map state once. Start_Pressed
 * then builds the board, sizes it from the page size that OnSizeAllocated recorded in Globals, and
 * starts the loop. On each tick, HandleGravity moves the player in grid units, HandlePlayerUpdate
 * turns grid units into pixel margins through TileSize, and HandlePlayerAnimation swaps the run
 * and stand images. GameFinished reports a win or loss to MinigameHandler and hides the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Diagnostics;
using SolnoNix.Classes;
using Plugin.Messaging;

namespace SolnoNix.MiniGames
{
	public partial class BlankPlatformer : ContentPage
	{




		/// <summary>
		/// Chooses whether GameFinished raises the won or the lost event.
		/// </summary>
		bool m_Won;

        /// <summary>
        /// Once set, the game loop stops at its next check; the loop also stops when Globals.Exited
        /// is set.
        /// </summary>
        bool m_Finished;

        GamePlayer m_Player;

        MapData m_Map;

        /// <summary>
        /// Makes OnAppearing initialise only once, so the player and map state survive if the page
        /// appears again.
        /// </summary>
        bool m_OnPage = false;

		protected override bool OnBackButtonPressed()
		{
            // Returning true suppresses the default back navigation, and Globals.StartExitPage
            // handles leaving instead.
            Globals.StartExitPage();
            return true;
		}

		public BlankPlatformer()
		{
			InitializeComponent ();

            var tapped = new TapGestureRecognizer();
            tapped.Tapped += Start_Pressed;
            ImgStart.GestureRecognizers.Add(tapped);


            // The plain background image is only loaded when high graphics are off.
            if(!Globals.IsHighGFX())
                ImgBackground.Source = ImageHandler.GetImage(ImageHandler.Images.Background, ImageHandler.ImageType.GUI);
            ImgPage.Source = ImageHandler.GetImage(ImageHandler.Images.gui_page, ImageHandler.ImageType.GUI);
            ImgHeader.Source = ImageHandler.GetImage(ImageHandler.Images.header_blank, ImageHandler.ImageType.GUI);
            ImgStart.Source = ImageHandler.GetImage(ImageHandler.Images.btn_save, ImageHandler.ImageType.Buttons);
            ImgBoard.Source = ImageHandler.GetImage(ImageHandler.Images.bkg_hills, ImageHandler.ImageType.Backgrounds);

            NavigationPage.SetHasNavigationBar(this, false);
		}

        protected override void OnAppearing()
        {

            // A repeat appearance returns early, so a running game is not replaced with a fresh
            // player and map.
            if (m_OnPage)
                return;

            m_OnPage = true;

            m_Player = new GamePlayer();
            m_Player.CachedPlayerRun = ImageHandler.GetImage(ImageHandler.Images.sprite_ice_wizard_run, ImageHandler.ImageType.Sprites);
            m_Player.CachedPlayerStand = ImageHandler.GetImage(ImageHandler.Images.sprite_ice_wizard_stand, ImageHandler.ImageType.Sprites);
            
            m_Map = new MapData();

        }



        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            try
            {

                // RenderGameObjects derives the board and tile size from these floored values.
                Globals.GAME_WIDTH = Math.Floor(width);
                Globals.GAME_HEIGHT = Math.Floor(height);

            }
            catch (Exception ex)
            {
                Globals.Log("BlankPage.OnSizeAllocated() " + ex);
            }


        }

        void SetupGame()
        {
            // The sprite is anchored top-left, so the Margin that HandlePlayerUpdate sets acts as
            // its absolute offset from the board's top-left corner.
            m_Player.Player = new Image() { Source = ImageHandler.GetImage(ImageHandler.Images.sprite_ice_wizard_stand, ImageHandler.ImageType.Sprites), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, BackgroundColor = Color.Transparent };
            PnlGameBoard.Children.Add(m_Player.Player);


            // A horizontal row anchored to the bottom-left of the board.
            StackLayout stackController = new StackLayout() { Orientation = StackOrientation.Horizontal,HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.End };

            m_Map.LblScore = new Label() { Margin = new Thickness(5), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, FontSize = 16, Text = "Score: 0 / 3"};
            PnlGameBoard.Children.Add(m_Map.LblScore);

            PnlGameBoard.Children.Add(stackController);
        }

        void GameFinished()
        {
            // m_Won picks which MinigameHandler event is raised before the page is hidden.
            if (m_Won)
                MinigameHandler.RaiseMiniGameWon();
            else
                MinigameHandler.RaiseMiniGameLost();
            PageHandler.HidePage("BlankPlatformer.GameFinished()");
        }

        async void GameLoop()
        {
            



            // The loop runs on a background task. Each tick posts the three handlers to the main
            // thread, because they touch UI elements, and then waits 50 ms, which gives about 20
            // ticks per second. The handlers run in order: positions change first, then Margin is
            // applied, then the image is picked.
            await Task.Factory.StartNew((async () =>
            {

                while(!m_Finished && !Globals.Exited)
                {

                    try
                    {
                        Device.BeginInvokeOnMainThread(() => 
                        {
                            HandleGravity();
                            HandlePlayerUpdate();
                            HandlePlayerAnimation();
                        });
                    
                        // Any exception thrown here is logged, and the loop goes on to its next
                        // iteration.
                        await Task.Delay(50);

                    }
                    catch (Exception ex)
                    {
                        Globals.Log("BlankPlatformer.GameLoop() " + ex);
                    }
                    



                }



            }));
        }


        void HandlePlayerUpdate()
        {
            // Converts grid units to pixels. For example, X=23 and Y=21 with TileSize=8 give a
            // left margin of 184 and a top margin of 168, while the right and bottom margins are
            // kept.
            m_Player.Player.Margin = new Thickness(m_Player.X * m_Map.TileSize, m_Player.Y * m_Map.TileSize, m_Player.Player.Margin.Right, m_Player.Player.Margin.Bottom);
        }


        void HandlePlayerAnimation()
        {
            // Animation only changes while the player is on the ground; during a jump or a fall
            // the current image stays.
            if (m_Player.Gravity == GravityType.None)
            {
                // IsStandingCounter counts flips in the parity of X in either direction. On the
                // fifth flip the image is set to match the current parity and the counter resets.
                // Walking one tile per tick therefore switches the image every five ticks, and a
                // player who stays still never switches.
                if (Globals.IsOdd(m_Player.X))
                {
                    if (m_Player.IsStanding)
                    {
                        m_Player.IsStandingCounter++;
                        if (m_Player.IsStandingCounter > 4)
                        {
                            m_Player.Player.Source = m_Player.CachedPlayerRun;
                            m_Player.IsStandingCounter = 0;
                        }
                       
                    }

                    m_Player.IsStanding = false;
                }
                else
                {

                    if (!m_Player.IsStanding)
                    {
                        m_Player.IsStandingCounter++;
                        if (m_Player.IsStandingCounter > 4)
                        {
                            m_Player.Player.Source = m_Player.CachedPlayerStand;
                            m_Player.IsStandingCounter = 0;
                        }
                    }

                    m_Player.IsStanding = true;


                }


            }
        }

        void HandleGravity()
        {
            switch (m_Player.Gravity)
            {
                case GravityType.Falling:

                    // Y grows downward, and the floor is Max_Y - PlayerHeight, which is 25 - 4 =
                    // 21 with the defaults. A fall moves one tile per tick and is clamped onto the
                    // floor, where gravity becomes None.
                    if(m_Player.Y >= m_Map.Max_Y - m_Map.PlayerHeight)
                    {
                        m_Player.Gravity = GravityType.None;
                        m_Player.Y = m_Map.Max_Y - m_Map.PlayerHeight;
                    }
                    else
                    {
                        m_Player.Y += 1;
                    }

                    break;

                case GravityType.Jumping:

                    // A jump raises the player one tile per tick. Once JumpCounter exceeds 15,
                    // after 16 ticks and 16 tiles of rise, it turns into a fall and the counter
                    // resets for the next jump.
                    m_Player.Y -= 1;
                    m_Player.JumpCounter++;

                    if(m_Player.JumpCounter > 15)
                    {
                        m_Player.Gravity = GravityType.Falling;
                        m_Player.JumpCounter = 0;
                    }
                    

                    break;

                case GravityType.None:

                    break;
            }


            switch(m_Player.SideWays)
            {
                case SideWaysType.Left:

                    // Horizontal movement is one tile per tick, clamped to the range 0 to Max_X -
                    // PlayerWidth, which is 46 with the defaults.
                    if(m_Player.X <= 0)
                        m_Player.X = 0;
                    else
                        m_Player.X -= 1;

                    break;
                case SideWaysType.Right:

                    if (m_Player.X >= m_Map.Max_X - m_Map.PlayerWidth)
                        m_Player.X = m_Map.Max_X - m_Map.PlayerWidth;
                    else
                        m_Player.X += 1;
                    break;
                case SideWaysType.None:

                break;
            }
        }

        void RenderGameObjects()
        {
            try
            {

            Device.BeginInvokeOnMainThread(() => 
            {
                // The board height is half the width, capped at the page height; it is only stored
                // in BoardHeight.
                int width = (int)Globals.GAME_WIDTH;
                int height = (int)Globals.GAME_WIDTH / 2;

                if (height > Globals.GAME_HEIGHT)
                    height = (int)Globals.GAME_HEIGHT;

                m_Map.BoardHeight = height;
                m_Map.BoardWidth = width;

                // Integer division makes the board a whole number of tiles. A 410-pixel width
                // gives TileSize 8 and a board of 400 by 200 pixels (8 × 25 rows), so the board
                // can be slightly narrower than the page.
                m_Map.TileSize = width / m_Map.Max_X;

                PnlGameBoard.WidthRequest = m_Map.TileSize * m_Map.Max_X;
                PnlGameBoard.HeightRequest = m_Map.TileSize * m_Map.Max_Y;

                // The sprite spans PlayerWidth by PlayerHeight tiles, which is 32 by 32 pixels at
                // TileSize 8.
                m_Player.Player.WidthRequest = m_Map.TileSize * m_Map.PlayerWidth;
                m_Player.Player.HeightRequest = m_Map.TileSize * m_Map.PlayerHeight;

                // Only the first render places the player at the middle column, X = 25. Later
                // renders keep the player's current position.
                if(m_Map.IsFirstStartup)
                {
                    m_Player.X = m_Map.PlayerStartPosition;
                    m_Map.IsFirstStartup = false;
                }

                
            });

                
            }
            catch (Exception ex)
            {
                Globals.Log("BlankPlatformer.RenderGameObject() " + ex);
            }
        }


        void Start_Pressed(object sender, EventArgs e)
        {
            try
            {

                // The game starts in the falling state, so the player drops from Y = 0 to the
                // floor. SetupGame runs before RenderGameObjects because rendering sizes the
                // sprite that SetupGame creates.
                m_Player.Gravity = GravityType.Falling;

                PnlBegin.IsVisible = false;
                PnlGameBoard.IsVisible = true;

                SetupGame();
                RenderGameObjects();
                GameLoop();

            }
            catch (Exception ex)
            {
                Globals.Log("BlankPlatformer.Start_Pressed() " + ex);
            }
        }

        void Jump_Pressed(object sender, EventArgs e)
        {
            
        }

        void Jump_Released(object sender, EventArgs e)
        {
            
        }

        void Left_Pressed(object sender, EventArgs e)
        {
            
        }

        void Left_Released(object sender, EventArgs e)
        {
            
        }

        void Right_Pressed(object sender, EventArgs e)
        {
            
        }

        void Right_Released(object sender, EventArgs e)
        {
            // Clearing the direction leaves X unchanged on later ticks of HandleGravity.
            m_Player.SideWays = SideWaysType.None;
        }

        /// <summary>
        /// The vertical state moves from Jumping to Falling to None. None means the player is
        /// grounded, and only in that state does animation run.
        /// </summary>
        enum GravityType
        {
            None,
            Falling,
            Jumping
        }


        /// <summary>
        /// The horizontal direction that HandleGravity applies once per tick.
        /// </summary>
        enum SideWaysType
        {
            None,
            Left,
            Right
        }

        /// <summary>
        /// X and Y are in tile units, with Y measured from the top of the board to the top of the
        /// sprite.
        /// </summary>
        class GamePlayer
        {

            

            public GravityType Gravity;
            public SideWaysType SideWays;

            public Image Player;
            public int X;
            public int Y;
            public ImageSource CachedPlayerStand;
            public ImageSource CachedPlayerRun;
            /// <summary>
            /// Holds the parity of X from the last grounded tick (true when X was even), not the
            /// image that is currently shown.
            /// </summary>
            public bool IsStanding = true;
            public int IsStandingCounter = 0;
            /// <summary>
            /// Counts the rising ticks of the current jump.
            /// </summary>
            public int JumpCounter;
            public int Score;
        }


         class MapData
        {
            /// <summary>
            /// The grid width in tiles; Max_Y and the start column are derived from it.
            /// </summary>
            public int Max_X = 50;
            public int PlayerHeight = 4;
            public int PlayerWidth = 4;
            public int TileSize;
            public int BoardWidth;
            public int BoardHeight;

            public bool IsFirstStartup = true;

            public int ControllerSize = 8;

            public Label LblScore;

            /// <summary>
            /// Half the width, which is 25 rows with the defaults.
            /// </summary>
            public int Max_Y
            {
                get
                {
                    return Max_X / 2;
                }
            }

            /// <summary>
            /// The middle column, which is 25 with the defaults.
            /// </summary>
            public int PlayerStartPosition
            {

                get
                {
                    return Max_X / 2;
                }
            }
        }
	}
}
