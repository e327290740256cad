/*
 * Runs a side-scrolling dodge minigame in which the player taps to jump over enemies that slide in
 * from the right edge. Outside testing builds, surviving a random countdown wins. OnAppearing
 * builds the map and player state once. A difficulty button then calls BeginGame, which queues
 * SetupGame's view creation and RenderGameObjects' sizing on the main thread and starts GameLoop.
 * GameLoop counts down on a pool task, then posts a frame about every 50 ms for gravity,
 * animation, enemies, ground scrolling and the clock. A collision or time-out goes through
 * StartPlayerWon or StartPlayerLost, which set m_Finished to stop the loop and later call
 * GameFinished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolnoNix.MiniGames
{
    public partial class Runner : ContentPage
    {
        #region CONSTRUCTORS
        /// <summary>
        /// Wires the three difficulty buttons and the Ready button to their handlers and loads
        /// every static image and font size. The plain background image is assigned only when
        /// Globals.IsHighGFX() is false.
        /// </summary>
        public Runner()
        {
            InitializeComponent();
            // All three start handlers end in BeginGame. They differ only in the m_Difficult value
            // they store and in whether they clear m_IsReady.
            ImgStart.Released += Start_Released;
            ImgStartX2.Released += StartX2_Released;
            ImgStartX3.Released += StartX3_Released;

            if (!Classes.Globals.IsHighGFX())
            {
                ImgBackground.Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.Background, Classes.ImageHandler.ImageType.GUI);
            }

            ImgPage.Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.gui_page, Classes.ImageHandler.ImageType.GUI);
            ImgHeader.Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.header_runner, Classes.ImageHandler.ImageType.GUI);
            ImgStart.Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.btn_easy, Classes.ImageHandler.ImageType.Buttons);
            ImgStartX2.Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.btn_normal, Classes.ImageHandler.ImageType.Buttons);
            ImgStartX3.Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.btn_hard, Classes.ImageHandler.ImageType.Buttons);
            ImgBoard.Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.bkg_hills3, Classes.ImageHandler.ImageType.Backgrounds);
            ImgName.Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.name_panel, Classes.ImageHandler.ImageType.GUI);
            ImgScreen.Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.screen_run, Classes.ImageHandler.ImageType.Graphics);
            ImgScreen2.Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.screen_run2, Classes.ImageHandler.ImageType.Graphics);
            ImgReady.Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.btn_ready, Classes.ImageHandler.ImageType.Buttons);
            ImgReadyBkg.Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.gui_page, Classes.ImageHandler.ImageType.GUI);
            ImgReady.Released += Ready_Released;

            NavigationPage.SetHasNavigationBar(this, false);
            LblReadyInfo.FontSize = CFont.GetFontSize(CFont.F_Size.SmallInfo);
            LblReadyInfo2.FontSize = CFont.GetFontSize(CFont.F_Size.NormalInfo);
            LblStart.FontSize = CFont.GetFontSize(CFont.F_Size.Items);
        } // CTOR
        #endregion

        #region VARIABLES
        /// <summary>
        /// Ground strip images, kept in left-to-right order. GameLoop scrolls them and uses the
        /// last one to decide when to lay the strip out again from x = 0.
        /// </summary>
        List<Image> m_GroundImages = new List<Image>();
        /// <summary>
        /// Outcome read by GameFinished; only StartPlayerWon sets it to true.
        /// </summary>
        bool m_Won;
        /// <summary>
        /// Set once by StartPlayerWon or StartPlayerLost. It stops GameLoop and makes any later
        /// outcome call return early.
        /// </summary>
        bool m_Finished;
        /// <summary>
        /// Difficulty index: 0 easy, 1 normal, 2 hard. It picks the time range and enemy parameters
        /// and is cast to MinigameHandler.Difficulty for the drink setup.
        /// </summary>
        int m_Difficult;
        Classes.MinigameMapHandler.GamePlayer m_Player;
        Classes.MinigameMapHandler.MapData m_Map;
        /// <summary>
        /// Keeps OnAppearing from rebuilding the map and player state after the first appearance of
        /// this page instance.
        /// </summary>
        bool m_OnPage;
        /// <summary>
        /// Last size seen by OnSizeAllocated. The previous pair lets repeated layout passes with an
        /// unchanged size skip the re-render.
        /// </summary>
        int m_CurrentWidth;
        int m_CurrentHeight;
        int m_PreviousWidth;
        int m_PreviousHeight;
        /// <summary>
        /// Ready-frame counter. It drives the one-second clock tick every 20 frames and is the
        /// input to the ground-scrolling parity gate.
        /// </summary>
        int m_TimeCounter;
        /// <summary>
        /// Animation phase cycled by HandlePlayerAnimation through 0 to 6.
        /// </summary>
        int m_MoveCounter;
        /// <summary>
        /// False on the menu and while SetupGame runs, so OnSizeAllocated never renders views that
        /// are not built yet.
        /// </summary>
        bool m_IsSetUp;
        /// <summary>
        /// Frames since the last enemy spawn; it starts at 5. Normal (minWait 5) and hard (minWait
        /// 4) can spawn on the first ready frame, since the increment makes it 6. Easy (minWait 7)
        /// must wait until it reaches 8.
        /// </summary>
        int m_AllowOne = 5;
        /// <summary>
        /// Timestamps for the three-second debounce of the start buttons and the Ready button.
        /// Their default DateTime.MinValue lets the first tap through.
        /// </summary>
        DateTime m_LastStart;
        DateTime m_LastReady;
        /// <summary>
        /// While false, enemies and the clock stay paused behind the Ready panel. Only the easy
        /// start clears it.
        /// </summary>
        bool m_IsReady = true;
        /// <summary>
        /// Tracks whether the jump touch is held. A touch still held when landing turns straight
        /// into another jump.
        /// </summary>
        bool m_HasReleasedJump = true;
        /// <summary>
        /// Allows one extra jump started while falling. It is cleared when used and restored on
        /// every landing.
        /// </summary>
        bool m_CanJumpAgain = true;
        #endregion VARIABLES

        #region MISC FUNCTIONS
        /// <summary>
        /// Consumes the hardware back button by returning true and opens the exit page instead of
        /// leaving this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Classes.Globals.StartExitPage();
            return true;
        }
        #endregion MISC FUNCTIONS

        #region ON APPEARING
        protected override void OnAppearing()
        {
            // OnAppearing can fire again when the page comes back into view; this guard keeps the
            // game state from being rebuilt mid-game.
            if (m_OnPage) { return; }
            m_OnPage = true;

            try
            {
                Classes.Sound.PlaySound(Classes.Sound.SoundsMP3.bkg_flyrun);

                m_Finished = false;
                LblName.Text = Classes.MinigameHandler.CurrentPlayer.Name;

                m_Player = new Classes.MinigameMapHandler.GamePlayer();
                m_Map = new Classes.MinigameMapHandler.MapData();
                m_Map.ImageScore0.IsVisible = false;
                // Provisional duration only; SetupGame replaces it with a value drawn for the
                // chosen difficulty.
                m_Map.Time = Classes.Globals.RandomNumber(15, 30);
                // The board is 50 tile columns wide. RenderGameObjects divides the screen width by
                // this to get TileSize, and enemies spawn at this column.
                m_Map.Max_X = 50;
                m_Map.StartPosDivider = 6;
                // The player sprite is 6 columns by 5 rows. These sizes feed sprite sizing, the
                // ground snap in HandleGravity and both collision boxes.
                m_Map.PlayerHeight = 5;
                m_Map.LblScore.TextColor = Color.Black;
                m_Map.PlayerWidth = 6;

                // Outside testing builds the score label starts empty, and GameLoop later fills it
                // with the seconds remaining.
                if (!Classes.Globals.IsTesting)
                {
                    m_Map.LblScore.Text = "";
                }

                // Fresh tile list that SetupGame fills with enemy tiles, so it must exist before a
                // difficulty button is pressed.
                m_Map.MapTiles = new List<Classes.MinigameMapHandler.MapData.Tile>();
                // Once the current player has finished this game more than HardModeCount times,
                // the easy button is hidden and only normal and hard remain.
                if (Classes.MinigameHandler.CurrentPlayer.GamesFinished.Where(x => x == Classes.Map.ETileType.Runner.ToString()).Count() > Classes.Globals.HardModeCount)
                {
                    ImgStart.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                Classes.Globals.Log("Runner.OnAppearing() " + ex.ToString());
            } // try catch
        } // OnAppearing
        #endregion APPEARING

        #region SIZE ALLOCATED
        /// <summary>
        /// Re-renders the board whenever the page size really changes after setup. It also
        /// publishes the floored size to Globals.GAME_WIDTH and GAME_HEIGHT.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            try
            {
                // Before setup the sprites do not exist, so sizing is skipped. BeginGame calls
                // RenderGameObjects itself once set up.
                if (!m_IsSetUp) { return; }

                m_CurrentWidth = (int)width;
                m_CurrentHeight = (int)height;

                // Comparing truncated integer sizes avoids re-rendering for repeated layout passes
                // that report the same size.
                if (m_CurrentWidth != m_PreviousWidth || m_CurrentHeight != m_PreviousHeight)
                {
                    m_PreviousWidth = m_CurrentWidth;
                    m_PreviousHeight = m_CurrentHeight;

                    Classes.Globals.GAME_WIDTH = Math.Floor(width);
                    Classes.Globals.GAME_HEIGHT = Math.Floor(height);

                    // PlayerStand is assigned inside SetupGame's queued main-thread action, so
                    // this waits until that action has run before sizing objects.
                    if (m_Player != null && m_Player.PlayerStand != null && m_Map != null && m_Map.ImgTimer != null)
                    {
                        RenderGameObjects();
                    }
                }
            }
            catch (Exception ex)
            {
                Classes.Globals.Log("Runner.OnSizeAllocated() " + ex.ToString());
            }
        } // OnSizeAllocated
        #endregion SIZE ALLOCATED

        #region START GAME
        /// <summary>
        /// Builds every game view inside one main-thread action: ground strip, five player sprites,
        /// eight hidden enemy tiles, timer, starting grid and the jump handlers. The time limit at
        /// the end is set at once on the calling thread, outside that action.
        /// </summary>
        void SetupGame()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Eleven ground images of 6 columns each make a 66-column strip against a
                // 50-column board. GameLoop can therefore scroll it 10 columns before laying it
                // out again.
                for (int i = 0; i < 11; i++)
                {
                    Image img = new Image()
                    {
                        Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.grass_cliff2, Classes.ImageHandler.ImageType.Graphics),
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start,
                        BackgroundColor = Color.Transparent,
                        Aspect = Aspect.AspectFill,
                        InputTransparent = true
                    };
                    PnlGameBoard.Children.Add(img);
                    m_GroundImages.Add(img);
                } // for i

                // All five player sprites share one position. HandleGravity and the collision
                // boxes read PlayerStand's margin and size as the player's place on the board.
                m_Player.PlayerStand = Classes.MinigameMapHandler.GetPlayerAnim(Classes.MinigameMapHandler.PlayerGFX.Standing);
                PnlGameBoard.Children.Add(m_Player.PlayerStand);
                
                m_Player.PlayerHit = Classes.MinigameMapHandler.GetPlayerAnim(Classes.MinigameMapHandler.PlayerGFX.Hit);
                PnlGameBoard.Children.Add(m_Player.PlayerHit);

                m_Player.PlayerDead = Classes.MinigameMapHandler.GetPlayerAnim(Classes.MinigameMapHandler.PlayerGFX.Dead);
                PnlGameBoard.Children.Add(m_Player.PlayerDead);

                m_Player.PlayerWalk = Classes.MinigameMapHandler.GetPlayerAnim(Classes.MinigameMapHandler.PlayerGFX.Walking);
                PnlGameBoard.Children.Add(m_Player.PlayerWalk);

                m_Player.PlayerWalk2 = Classes.MinigameMapHandler.GetPlayerAnim(Classes.MinigameMapHandler.PlayerGFX.Walking2);
                PnlGameBoard.Children.Add(m_Player.PlayerWalk2);
                
                // Starting sizes only. HandleEnemies sets each enemy's Width and Height again at
                // spawn, so these values matter only for RenderGameObjects' first layout.
                int width = 6;
                // Enemies start at column 0 with opacity 0 and stay hidden until HandleEnemies
                // launches them at column Max_X.
                m_Map.MapTiles.Add(new Classes.MinigameMapHandler.MapData.Tile()
                {
                    TileImage = new Image()
                    {
                        Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.enemy_cockroach1, Classes.ImageHandler.ImageType.Graphics),
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start,
                        Aspect = Aspect.AspectFill,
                        InputTransparent = true,
                        Opacity = 0
                    },
                    X = 0,
                    Y = 0,
                    Width = width,
                    Height = 4,
                    IsBlocked = false,
                    IsFinish = false,
                    IsEnemy = true,
                    EnemySpeed = Classes.Globals.RandomNumber(0, 2),
                });
                m_Map.MapTiles.Add(new Classes.MinigameMapHandler.MapData.Tile()
                {
                    TileImage = new Image()
                    {
                        Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.enemy_cockroach1, Classes.ImageHandler.ImageType.Graphics),
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start,
                        Aspect = Aspect.AspectFill,
                        InputTransparent = true,
                        Opacity = 0
                    },
                    X = 0,
                    Y = 0,
                    Width = width,
                    Height = 4,
                    IsBlocked = false,
                    IsFinish = false,
                    IsEnemy = true,
                    EnemySpeed = Classes.Globals.RandomNumber(0, 2),
                });
                m_Map.MapTiles.Add(new Classes.MinigameMapHandler.MapData.Tile()
                {
                    TileImage = new Image()
                    {
                        Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.enemy_cockroach1, Classes.ImageHandler.ImageType.Graphics),
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start,
                        Aspect = Aspect.AspectFill,
                        InputTransparent = true,
                        Opacity = 0
                    },
                    X = 0,
                    Y = 0,
                    Width = width,
                    Height = 4,
                    IsBlocked = false,
                    IsFinish = false,
                    IsEnemy = true,
                    EnemySpeed = Classes.Globals.RandomNumber(0, 2),
                });
                m_Map.MapTiles.Add(new Classes.MinigameMapHandler.MapData.Tile()
                {
                    TileImage = new Image()
                    {
                        Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.enemy_cockroach1, Classes.ImageHandler.ImageType.Graphics),
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start,
                        Aspect = Aspect.AspectFill,
                        InputTransparent = true,
                        Opacity = 0
                    },
                    X = 0,
                    Y = 0,
                    Width = width,
                    Height = 4,
                    IsBlocked = false,
                    IsFinish = false,
                    IsEnemy = true,
                    EnemySpeed = Classes.Globals.RandomNumber(0, 2),
                });
                m_Map.MapTiles.Add(new Classes.MinigameMapHandler.MapData.Tile()
                {
                    TileImage = new Image()
                    {
                        Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.enemy_meduza, Classes.ImageHandler.ImageType.Graphics),
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start,
                        Aspect = Aspect.AspectFill,
                        InputTransparent = true,
                        Opacity = 0
                    },
                    X = 0,
                    Y = 0,
                    Width = width,
                    Height = 4,
                    IsBlocked = false,
                    IsFinish = false,
                    IsEnemy = true,
                    EnemySpeed = Classes.Globals.RandomNumber(0, 2),
                });
                m_Map.MapTiles.Add(new Classes.MinigameMapHandler.MapData.Tile()
                {
                    TileImage = new Image()
                    {
                        Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.enemy_meduza, Classes.ImageHandler.ImageType.Graphics),
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start,
                        Aspect = Aspect.AspectFill,
                        InputTransparent = true,
                        Opacity = 0
                    },
                    X = 0,
                    Y = 0,
                    Width = 4,
                    Height = 4,
                    IsBlocked = false,
                    IsFinish = false,
                    IsEnemy = true,
                    EnemySpeed = Classes.Globals.RandomNumber(0, 2),
                });
                m_Map.MapTiles.Add(new Classes.MinigameMapHandler.MapData.Tile()
                {
                    TileImage = new Image()
                    {
                        Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.enemy_meduza, Classes.ImageHandler.ImageType.Graphics),
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start,
                        Aspect = Aspect.AspectFill,
                        InputTransparent = true,
                        Opacity = 0
                    },
                    X = 0,
                    Y = 0,
                    Width = width,
                    Height = 4,
                    IsBlocked = false,
                    IsFinish = false,
                    IsEnemy = true,
                    EnemySpeed = Classes.Globals.RandomNumber(0, 2),
                });
                m_Map.MapTiles.Add(new Classes.MinigameMapHandler.MapData.Tile()
                {
                    TileImage = new Image()
                    {
                        Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.enemy_meduza, Classes.ImageHandler.ImageType.Graphics),
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start,
                        Aspect = Aspect.AspectFill,
                        InputTransparent = true,
                        Opacity = 0
                    },
                    X = 0,
                    Y = 0,
                    Width = width,
                    Height = 4,
                    IsBlocked = false,
                    IsFinish = false,
                    IsEnemy = true,
                    EnemySpeed = Classes.Globals.RandomNumber(0, 2),
                });

                // Tiles are added after the ground and player sprites and before the timer and
                // starting grid, which fixes their place in the board's child order.
                foreach (Classes.MinigameMapHandler.MapData.Tile tile in m_Map.MapTiles)
                {
                    PnlGameBoard.Children.Add(tile.TileImage);
                } // foreach

                PnlGameBoard.Children.Add(m_Map.TimeComponent);
                PnlGameBoard.Children.Add(m_Map.StartingGrid);

                // The board image and the background both take press and release, so a touch
                // anywhere on them starts and ends a jump.
                ImgBoard.UseClickEffect = false;
                ImgBoard.Pressed += Jump_Pressed;
                ImgBoard.Released += Jump_Released;

                ImgBackground.UseClickEffect = false;
                ImgBackground.Pressed += Jump_Pressed;
                ImgBackground.Released += Jump_Released;
            });

            // Seconds to survive outside testing builds, drawn with Globals.RandomNumber: hard
            // uses 15 to 30, normal 15 to 25 and easy 13 to 20.
            if (m_Difficult == 2) m_Map.Time = Classes.Globals.RandomNumber(15, 30);
            else if (m_Difficult == 1) m_Map.Time = Classes.Globals.RandomNumber(15, 25);
            else m_Map.Time = Classes.Globals.RandomNumber(13, 20);
        } // SetupGame
        #endregion START GAME

        #region GAME LOOP
        /// <summary>
        /// Runs a four-step countdown and then the frame loop on a pool task. Because that task is
        /// off the UI thread, every view change is posted to the main thread.
        /// </summary>
        async void GameLoop()
        {
            await Task.Factory.StartNew(async () =>
            {
                // Player position is set on the first render at Max_Y - 4 with gravity Falling.
                // This first HandleGravity call snaps the player to Max_Y - PlayerHeight - 3
                // (Max_Y - 8 for height 5), so it stands on the ground during the countdown.
                Device.BeginInvokeOnMainThread(() =>
                {
                    HandleGravity();
                    RenderPlayer();
                    HandlePlayerAnimation();

                    m_Map.StartingTimer("3", true);
                });

                // Each count step shows for about one second. After GO!, StartingTimer with false
                // clears the overlay.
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
                    // An easy start leaves m_IsReady false, so the Ready panel appears here.
                    // Enemies and the clock stay paused until Ready_Released.
                    if (!m_IsReady)
                    {
                        PnlReady.IsVisible = true;
                        PnlReadyButton.IsVisible = true;
                    }
                    m_Map.StartingTimer("", false);
                });

                // Each pass posts one frame and then sleeps 50 ms without waiting for that frame
                // to run, pacing frames at roughly 20 per second.
                while (!m_Finished && !Classes.Globals.Exited)
                {
                    try
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                // m_Finished may be set between posting and running a frame, so it
                                // is checked again on the main thread.
                                if (m_Finished || Classes.Globals.Exited)
                                {
                                    return;
                                }

                                HandleGravity();
                                HandlePlayerUpdate();
                                HandlePlayerAnimation();
                                if (m_IsReady)
                                {
                                    HandleEnemies();
                                }

                                // The ground shifts one column left on frames where
                                // Globals.IsOdd(m_TimeCounter) holds. m_TimeCounter only advances
                                // while m_IsReady, so during the Ready wait the gate keeps the
                                // result of the frozen counter.
                                if (Classes.Globals.IsOdd(m_TimeCounter))
                                {
                                    foreach (Image img in m_GroundImages)
                                    {
                                        img.Margin = new Thickness(img.Margin.Left - m_Map.TileSize, img.Margin.Top, 0, 0);
                                    }
                                    // The strip is re-laid from x = 0 once the last image's left
                                    // edge reaches the board's right edge. With 11 images of 6
                                    // columns, that is after 10 shifts, when the image starting at
                                    // column 60 reaches column 50.
                                    if (m_GroundImages.LastOrDefault().Margin.Left <= m_Map.BoardWidth)
                                    {
                                        // Images are re-laid edge to edge by truncated pixel
                                        // width, the same spacing rule RenderGameObjects uses.
                                        int t = 0;
                                        foreach (Image img in m_GroundImages)
                                        {
                                            img.Margin = new Thickness(t, img.Margin.Top, 0, 0);
                                            t += (int)img.WidthRequest;
                                        }
                                    }
                                }

                                if (m_Finished || Classes.Globals.Exited)
                                {
                                    return;
                                }
                                if (m_IsReady)
                                {
                                    if (Classes.Globals.IsTesting)
                                    {
                                        // Testing builds count up with no time limit. Only a
                                        // collision ends the run, and ElapsedTime becomes the
                                        // highscore.
                                        if (m_TimeCounter >= 20)
                                        {
                                            m_Map.ElapsedTime++;
                                            m_Map.LblScore.Text = m_Map.ElapsedTime.ToString();
                                            m_TimeCounter = 0;
                                        }
                                    } // if testing
                                    else
                                    {
                                        // The first tick comes on the 21st ready frame, since the
                                        // counter starts at 0. After that the counter is reset to
                                        // 0 and incremented to 1, so each later tick takes exactly
                                        // 20 frames, about one second at 50 ms.
                                        if (m_TimeCounter >= 20)
                                        {
                                            m_Map.ElapsedTime++;
                                            // Shows seconds left; for example, Time 18 with
                                            // ElapsedTime 5 displays 13.
                                            m_Map.LblScore.Text = (m_Map.Time - m_Map.ElapsedTime).ToString();
                                            m_TimeCounter = 0;
                                        }
                                        // Survival win, checked every ready frame. The return
                                        // skips the counter increment, and StartPlayerWon's
                                        // m_Finished flag stops later frames.
                                        if (m_Map.ElapsedTime >= m_Map.Time)
                                        {
                                            StartPlayerWon();
                                            return;
                                        }
                                    } // else

                                    m_TimeCounter++;
                                }
                            }
                            catch (Exception ex)
                            {
                                Classes.Globals.Log("Runner.GameLoop() " + ex.ToString());
                            }
                        });

                        // Checked before sleeping, so the task ends without one more 50 ms wait
                        // once the game is over.
                        if (m_Finished || Classes.Globals.Exited) { break; }
                        await Task.Delay(50);
                    } // try
                    catch (Exception ex)
                    {
                        Classes.Globals.Log("Runner.GameLoop() outer " + ex.ToString());
                    } // try catch
                } // while

                return;
            }); // task
        } // GameLoop
        #endregion GAME LOOP

        #region ENEMIES
        /// <summary>
        /// Runs each ready frame. It picks enemy limits by difficulty and may launch one idle enemy
        /// at the right edge. It then hides enemies that reached the left edge, moves each active
        /// one a column left and tests it against the player.
        /// </summary>
        void HandleEnemies()
        {
            // A spawn resets this to 0, so consecutive spawns are at least minWait + 1 frames
            // apart.
            m_AllowOne++;

            // These starting values are always replaced by one of the three difficulty branches
            // below.
            int maxEnemies = 4;
            int minWait = 5;
            int enemyChance = 20;
            int minWidth = 3;
            int maxWidth = 5;
            if (m_Difficult == 2)
            {
                maxEnemies = 7;
                minWait = 4;
                enemyChance = 13;
                minWidth = 3;
                maxWidth = 5;
            } // hard
            else if (m_Difficult == 1)
            {
                maxEnemies = 5;
                minWait = 5;
                enemyChance = 18;
                minWidth = 3;
                maxWidth = 5;
            } // medium
            else
            {
                maxEnemies = 2;
                minWait = 7;
                enemyChance = 27;
                minWidth = 3;
                maxWidth = 4;
            } // easy

            // Idle and moving enemies both pass through this loop. A spawn resets m_AllowOne, so
            // at most one enemy can launch per frame.
            foreach (Classes.MinigameMapHandler.MapData.Tile ene in m_Map.MapTiles.Where(x => x.IsEnemy))
            {
                if (!ene.IsMoving)
                {
                    if (m_Map.MapTiles.Where(x => x.IsMoving).Count() < maxEnemies && m_AllowOne > minWait)
                    {
                        // Spawn roll: each idle enemy needs a draw of 1 from a range of enemy
                        // count × enemyChance. For example, 8 enemies on hard gives
                        // RandomNumber(1, 104), so a smaller enemyChance means more frequent
                        // spawns.
                        if (Classes.Globals.RandomNumber(1, m_Map.MapTiles.Where(x => x.IsEnemy).Count() * enemyChance) == 1)
                        {
                            m_AllowOne = 0;
                            ene.IsMoving = true;
                            ene.X = m_Map.Max_X;
                            // Y is a row counted from the top. Each reroll below a third or half
                            // of Max_Y raises the lower bound, biasing enemies toward lower rows
                            // near the running player, with Max_Y - 7 as the upper limit.
                            int randY = Classes.Globals.RandomNumber(1, m_Map.Max_Y - 7);
                            if (randY < m_Map.Max_Y / 3)
                            {
                                randY = Classes.Globals.RandomNumber(3, m_Map.Max_Y - 7);
                            }
                            if (randY < m_Map.Max_Y / 2)
                            {
                                randY = Classes.Globals.RandomNumber(5, m_Map.Max_Y - 7);
                            }
                            if (randY < m_Map.Max_Y / 2)
                            {
                                randY = Classes.Globals.RandomNumber(5, m_Map.Max_Y - 7);
                            }

                            ene.Y = randY;
                            int randWidth = Classes.Globals.RandomNumber(minWidth, maxWidth);
                            // Enemies are twice as wide as tall: randWidth 4 gives an 8 by 4 tile
                            // enemy, sized 8 × TileSize by 4 × TileSizeY.
                            ene.Width = randWidth + randWidth;
                            ene.Height = randWidth;
                            ene.TileImage.WidthRequest = (randWidth + randWidth) * m_Map.TileSize;
                            ene.TileImage.HeightRequest = randWidth * m_Map.TileSizeY;
                            ene.TileImage.Opacity = 1;
                            ene.TileImage.Margin = new Thickness(ene.X * m_Map.TileSize, ene.Y * m_Map.TileSizeY, ene.TileImage.Margin.Right, ene.TileImage.Margin.Bottom);
                        }
                    }
                } // if moving

                // Retiring runs before the move, so an enemy that reaches x = 0 is hidden on the
                // next frame. Idle enemies still at margin 0 also pass this test each frame and
                // simply stay hidden.
                if (ene.TileImage.Margin.Left <= 0)
                {
                    ene.IsMoving = false;
                    ene.X = m_Map.Max_X;
                    ene.TileImage.Opacity = 0;
                }

                if (ene.IsMoving)
                {
                    // Moves one column per ready frame. From column 50 an enemy crosses the board
                    // in about 50 frames, roughly 2.5 seconds at 50 ms.
                    ene.X = ene.X - 1;
                    ene.TileImage.Margin = new Thickness(ene.X * m_Map.TileSize, ene.Y * m_Map.TileSizeY, ene.TileImage.Margin.Right, ene.TileImage.Margin.Bottom);

                    // PlayerWidth / 3 is integer division, 2 columns for width 6. Together with
                    // one row off the top this gives a 4 by 4 tile box; Width and Height are
                    // assigned last, so they fix its size.
                    Rectangle rect1 = new Rectangle()
                    {
                        Left = m_Player.PlayerStand.Margin.Left + m_Map.TileSize * (m_Map.PlayerWidth / 3), // ignore "head" when checking collision
                        Top = m_Player.PlayerStand.Margin.Top + m_Map.TileSizeY,
                        Bottom = m_Player.PlayerStand.Margin.Bottom,
                        Right = m_Player.PlayerStand.Margin.Right,
                        Width = m_Player.PlayerStand.Width - m_Map.TileSize * (m_Map.PlayerWidth / 3),
                        Height = m_Map.TileSizeY * m_Map.PlayerHeight - m_Map.TileSizeY
                    };
                    // The enemy box drops one column at the left and one row at the top of the
                    // rendered image, so grazing its top-left edge does not count as a hit.
                    Rectangle rect2 = new Rectangle()
                    {
                        Left = ene.TileImage.Margin.Left + m_Map.TileSize,
                        Top = ene.TileImage.Margin.Top + m_Map.TileSizeY,
                        Bottom = ene.TileImage.Margin.Bottom,
                        Right = ene.TileImage.Margin.Right,
                        Width = ene.TileImage.Width - m_Map.TileSize,
                        Height = ene.TileImage.Height - m_Map.TileSizeY
                    };
                    // Every moving enemy is tested. After the first hit, StartPlayerLost returns
                    // early because m_Finished is already set.
                    if (rect1.IntersectsWith(rect2))
                    {
                        StartPlayerLost();
                    }
                }
            }
        } // HandleEnemies
        #endregion ENEMIES

        #region FINISHED
        /// <summary>
        /// Marks the run finished and plays the win sound. It sets up winner drinks for the
        /// difficulty, flags WonWithAssign, shows the win text and freezes the player, then calls
        /// GameFinished on the main thread after about four seconds.
        /// </summary>
        async void StartPlayerWon()
        {
            // The timer and a finish-tile landing can both reach here. The flag makes only the
            // first outcome count and also stops GameLoop.
            if (m_Finished) { return; }
            m_Finished = true;
            Classes.Sound.PlaySound(Classes.Sound.SoundsMP3.won);
            Classes.MinigameHandler.SetupWinnerDrinks((Classes.MinigameHandler.Difficulty)m_Difficult);
            Classes.MinigameHandler.WonWithAssign = true;
            Device.BeginInvokeOnMainThread(() =>
            {
                m_Won = true;
                RenderPlayer();
                ImgWinLose.IsVisible = true;
                ImgWinLose.Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.text_win, Classes.ImageHandler.ImageType.Graphics);
                m_Player.PlayerAnim(Classes.MinigameMapHandler.PlayerGFX.Hit);
                m_Player.Gravity = Classes.MinigameMapHandler.GravityType.None;
            });
            await Task.Factory.StartNew(async () =>
            {
                await Task.Delay(4000);
                Device.BeginInvokeOnMainThread(() =>
                {
                    GameFinished();
                });
            });
        }

        /// <summary>
        /// Mirrors StartPlayerWon for a collision: crash sound, loser drinks, lose text with the
        /// drink count at the bottom, dead sprite, then GameFinished after about four seconds.
        /// </summary>
        async void StartPlayerLost()
        {
            // The shared m_Finished check also blocks a loss after a win was already recorded.
            if (m_Finished) { return; }
            m_Finished = true;
            Classes.Sound.PlaySound(Classes.Sound.SoundsMP3.crash);
            Classes.MinigameHandler.SetupLooserDrinks((Classes.MinigameHandler.Difficulty)m_Difficult);
            Device.BeginInvokeOnMainThread(() =>
            {
                RenderPlayer();
                m_Won = false;
                ImgWinLose.IsVisible = true;
                ImgWinLose.Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.text_lose, Classes.ImageHandler.ImageType.Graphics);
                m_Map.StartingTimerBottom(Classes.Globals.DrinkWord() + " " + Classes.Globals.GetDrinks(), true);
                m_Player.PlayerAnim(Classes.MinigameMapHandler.PlayerGFX.Dead);
                m_Player.Gravity = Classes.MinigameMapHandler.GravityType.None;
            });
            await Task.Factory.StartNew(async () =>
            {
                await Task.Delay(4000);
                Device.BeginInvokeOnMainThread(() =>
                {
                    GameFinished();
                });
            });
        }
        #endregion FINISHED

        #region PLAYER
        /// <summary>
        /// Moves the sprites only when PlayerStand's margin differs from X × TileSize, Y ×
        /// TileSizeY. The dead and hit sprites move only while their opacity is exactly 1.
        /// </summary>
        void HandlePlayerUpdate()
        {
            if (m_Player.X * m_Map.TileSize != m_Player.PlayerStand.Margin.Left || m_Player.Y * m_Map.TileSizeY != m_Player.PlayerStand.Margin.Top)
            {
                if (m_Player.PlayerDead.Opacity == 1)
                {
                    m_Player.PlayerDead.Margin = new Thickness(m_Player.X * m_Map.TileSize, m_Player.Y * m_Map.TileSizeY, m_Player.PlayerDead.Margin.Right, m_Player.PlayerDead.Margin.Bottom);
                }
                if (m_Player.PlayerHit.Opacity == 1)
                {
                    m_Player.PlayerHit.Margin = new Thickness(m_Player.X * m_Map.TileSize, m_Player.Y * m_Map.TileSizeY, m_Player.PlayerHit.Margin.Right, m_Player.PlayerHit.Margin.Bottom);
                }
                m_Player.PlayerStand.Margin = new Thickness(m_Player.X * m_Map.TileSize, m_Player.Y * m_Map.TileSizeY, m_Player.PlayerStand.Margin.Right, m_Player.PlayerStand.Margin.Bottom);
                m_Player.PlayerWalk.Margin = new Thickness(m_Player.X * m_Map.TileSize, m_Player.Y * m_Map.TileSizeY, m_Player.PlayerWalk.Margin.Right, m_Player.PlayerWalk.Margin.Bottom);
                m_Player.PlayerWalk2.Margin = new Thickness(m_Player.X * m_Map.TileSize, m_Player.Y * m_Map.TileSizeY, m_Player.PlayerWalk2.Margin.Right, m_Player.PlayerWalk2.Margin.Bottom);
            }
        } // HandlePlayerUpdate

        /// <summary>
        /// Unconditional version of HandlePlayerUpdate: it recomputes pixel position from tile
        /// coordinates and applies it to all five sprites. It runs before the countdown and when
        /// the game ends.
        /// </summary>
        void RenderPlayer()
        {
            double x = m_Player.X * m_Map.TileSize;
            double y = m_Player.Y * m_Map.TileSizeY;
            m_Player.PlayerStand.Margin = new Thickness(x, y, m_Player.PlayerStand.Margin.Right, m_Player.PlayerStand.Margin.Bottom);
            m_Player.PlayerDead.Margin = new Thickness(x, y, m_Player.PlayerDead.Margin.Right, m_Player.PlayerDead.Margin.Bottom);
            m_Player.PlayerHit.Margin = new Thickness(x, y, m_Player.PlayerHit.Margin.Right, m_Player.PlayerHit.Margin.Bottom);
            m_Player.PlayerWalk.Margin = new Thickness(x, y, m_Player.PlayerWalk.Margin.Right, m_Player.PlayerWalk.Margin.Bottom);
            m_Player.PlayerWalk2.Margin = new Thickness(x, y, m_Player.PlayerWalk2.Margin.Right, m_Player.PlayerWalk2.Margin.Bottom);
        } // RenderPlayer

        /// <summary>
        /// Walking is requested at 0 and standing at 3; at 6 the counter becomes -1, so the
        /// increment returns it to 0. A full cycle is 7 frames: 3 walking and 4 standing.
        /// </summary>
        void HandlePlayerAnimation()
        {
            if (m_MoveCounter == 0)
            {
                m_Player.PlayerAnim(Classes.MinigameMapHandler.PlayerGFX.Walking);
            }
            else if (m_MoveCounter == 3)
            {
                m_Player.PlayerAnim(Classes.MinigameMapHandler.PlayerGFX.Standing);
            }
            else if (m_MoveCounter >= 6)
            {
                m_MoveCounter = -1;
            }
            m_MoveCounter++;
        } // HandlePlayerAnimation

        /// <summary>
        /// Moves the player one row per frame by gravity state: Jumping goes up, Falling goes down
        /// until landing on a tile or the ground, and None holds still.
        /// </summary>
        void HandleGravity()
        {
            switch (m_Player.Gravity)
            {
                // The feet box is the one-row strip just below the sprite (its top plus
                // PlayerHeight rows), narrowed by one column on each side.
                case Classes.MinigameMapHandler.GravityType.Falling:
                    // check collision with boxes
                    Rectangle rect1 = new Rectangle()
                    {
                        Left = m_Player.PlayerStand.Margin.Left + m_Map.TileSize,
                        Top = m_Player.PlayerStand.Margin.Top + m_Map.PlayerHeight * m_Map.TileSizeY - 0,
                        Bottom = m_Player.PlayerStand.Margin.Bottom,
                        Right = m_Player.PlayerStand.Margin.Right,
                        Width = m_Player.PlayerStand.Width - m_Map.TileSize * 2,
                        Height = m_Map.TileSizeY
                    };

                    bool intersected = false;
                    foreach (var kvp in m_Map.MapTiles.Where(t => t.IsBlocked || t.IsFinish))
                    {
                        // For a block, the tile's height is cut by Height - 1 rows so only its top
                        // row can catch the feet. A finish tile is instead grown by one row and
                        // tested against the whole player.
                        int changer = (int)((kvp.Height - 1) * m_Map.TileSizeY);
                        if (kvp.IsFinish)
                        {
                            changer = (int)(-m_Map.TileSizeY);
                            rect1.Top = m_Player.PlayerStand.Margin.Top;
                            rect1.Height = m_Map.PlayerHeight * m_Map.TileSizeY;
                        }
                        else
                        {
                            rect1.Height = m_Map.TileSizeY;
                            rect1.Top = m_Player.PlayerStand.Margin.Top + m_Map.PlayerHeight * m_Map.TileSizeY - 0;
                        }

                        Rectangle rect2 = new Rectangle()
                        {
                            Left = kvp.TileImage.Margin.Left,
                            Top = kvp.TileImage.Margin.Top,
                            Bottom = kvp.TileImage.Margin.Bottom,
                            Right = kvp.TileImage.Margin.Right,
                            Width = kvp.TileImage.Width,
                            Height = kvp.TileImage.Height - changer
                        };

                        if (rect1.IntersectsWith(rect2))
                        {
                            // Landing puts the sprite's bottom on the tile's top row and restores
                            // the extra jump. Touching a finish tile also wins.
                            m_Player.Y = kvp.Y - m_Map.PlayerHeight;
                            m_Player.Gravity = Classes.MinigameMapHandler.GravityType.None;
                            m_CanJumpAgain = true;
                            intersected = true;
                            if (kvp.IsFinish)
                            {
                                StartPlayerWon();
                            }
                        }
                    } // foreach

                    if (intersected) { }
                    else
                    {
                        // Ground check with PlayerHeight 5: the player falls until Y reaches Max_Y
                        // - 9, then snaps to Max_Y - 8. The sprite's bottom then sits at row Max_Y
                        // - 3, one row into the 4-row ground strip.
                        if (m_Player.Y >= m_Map.Max_Y - m_Map.PlayerHeight - 4)
                        {
                            // A touch still held on landing turns straight into a new jump, so
                            // holding makes the player hop repeatedly.
                            if (!m_HasReleasedJump)
                            {
                                m_Player.Gravity = Classes.MinigameMapHandler.GravityType.Jumping;
                            }
                            else
                            {
                                m_Player.Gravity = Classes.MinigameMapHandler.GravityType.None;
                                m_CanJumpAgain = true;
                            }

                            m_Player.Y = m_Map.Max_Y - m_Map.PlayerHeight - 3;
                        }
                        else
                        {
                            m_Player.Y += 1;
                        }
                    }
                    break;
                case Classes.MinigameMapHandler.GravityType.Jumping:
                    // Rises one row per frame and turns into falling after 12 frames, about 0.6 s.
                    // Releasing earlier in Jump_Released cuts the jump short.
                    m_Player.Y--;
                    m_Player.JumpCounter++;
                    if (m_Player.JumpCounter >= 12)
                    {
                        m_Player.Gravity = Classes.MinigameMapHandler.GravityType.Falling;
                        m_Player.JumpCounter = 0;
                    }
                    break;
                case Classes.MinigameMapHandler.GravityType.None:
                    break;
            }
        } // HandleGravity
        #endregion PLAYER

        #region RENDER GAME OBJECTS
        /// <summary>
        /// Derives tile sizes from the game screen size and lays out the board, sprites, timer,
        /// ground strip and tiles on the main thread. It runs once at game start and again on every
        /// real size change.
        /// </summary>
        void RenderGameObjects()
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        Tuple<int, int> gameSize = Classes.MinigameMapHandler.GetGameScreenSize();
                        int width = gameSize.Item1;
                        int height = gameSize.Item2;

                        m_Map.BoardHeight = height;
                        m_Map.BoardWidth = width;

                        // Example: a 1000 by 600 game area with Max_X 50 gives TileSize 20 pixels;
                        // TileSizeY is the height divided by Max_Y.
                        m_Map.TileSize = (double)width / m_Map.Max_X;
                        m_Map.TileSizeY = (double)height / m_Map.Max_Y;

                        // The board is sized back from the tile sizes, so it matches the game area
                        // up to floating-point rounding.
                        PnlGameBoard.WidthRequest = m_Map.TileSize * m_Map.Max_X;
                        PnlGameBoard.HeightRequest = m_Map.TileSizeY * m_Map.Max_Y;

                        ImgBoard.WidthRequest = width;
                        ImgBoard.HeightRequest = height;

                        double tileX = m_Map.TileSize * m_Map.PlayerWidth;
                        double tileY = m_Map.TileSizeY * m_Map.PlayerHeight;
                        m_Player.PlayerStand.WidthRequest = tileX;
                        m_Player.PlayerStand.HeightRequest = tileY;

                        m_Player.PlayerDead.WidthRequest = tileX;
                        m_Player.PlayerDead.HeightRequest = tileY;

                        m_Player.PlayerHit.WidthRequest = tileX;
                        m_Player.PlayerHit.HeightRequest = tileY;

                        m_Player.PlayerWalk.WidthRequest = tileX;
                        m_Player.PlayerWalk.HeightRequest = tileY;

                        m_Player.PlayerWalk2.WidthRequest = tileX;
                        m_Player.PlayerWalk2.HeightRequest = tileY;

                        m_Map.ImgTimer.WidthRequest = width / m_Map.ScoreSizeY;
                        m_Map.ImgTimer.HeightRequest = width / m_Map.ScoreSizeY;

                        // The ground strip is 4 rows tall and flush with the board bottom. Images
                        // are placed edge to edge by truncated pixel width, the same rule GameLoop
                        // uses when wrapping.
                        int groundRows = 4;
                        int lastX = 0;

                        foreach (Image img in m_GroundImages)
                        {
                            img.WidthRequest = m_Map.TileSize * 6;
                            img.HeightRequest = m_Map.TileSizeY * groundRows;
                            img.Margin = new Thickness(lastX, height - img.HeightRequest, 0, 0);
                            lastX += (int)img.WidthRequest;
                        }

                        // Margins come from tile coordinates, so after a resize each enemy is
                        // redrawn at its current column and row with the new tile size.
                        foreach (Classes.MinigameMapHandler.MapData.Tile tile in m_Map.MapTiles)
                        {
                            tile.TileImage.Margin = new Thickness(tile.X * m_Map.TileSize, tile.Y * m_Map.TileSizeY, 0, 0);
                            tile.TileImage.WidthRequest = tile.Width * m_Map.TileSize;
                            tile.TileImage.HeightRequest = tile.Height * m_Map.TileSizeY;
                        } // foreach

                        // Only the first render places the player, at PlayerStartPosition and row
                        // Max_Y - 4. Later resizes keep its current tile coordinates.
                        if (m_Map.IsFirstStartup) // startpos
                        {
                            m_Player.X = m_Map.PlayerStartPosition;
                            m_Player.Y = m_Map.Max_Y - groundRows;
                            m_Map.IsFirstStartup = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        Classes.Globals.Log("Runner.RenderGameObjects() " + ex.ToString());
                    }
                });
            } // try
            catch (Exception ex)
            {
                Classes.Globals.Log("Runner.RenderGameObjects() outer " + ex.ToString());
            }
        } // RenderGameObjects
        #endregion RENDER GAME OBJECTS

        #region EVENT CALL END
        /// <summary>
        /// Hides the page and starts the testing highscore update without awaiting it. It then
        /// raises the won or lost event based on m_Won.
        /// </summary>
        void GameFinished()
        {
            PageHandler.HidePage("Runner.GameFinished()");
            HandleHighscore();
            if (m_Won)
            {
                Classes.MinigameHandler.RaiseMiniGameWon();
            }
            else
            {
                Classes.MinigameHandler.RaiseMiniGameLost();
            }
        } // GameFinished
        #endregion EVENT CALL END

        #region HANDLE HIGHSCORE
        /// <summary>
        /// Runs only in testing builds. It stores ElapsedTime under the "Highscore|Runner" key in
        /// Application.Current.Properties when nothing is stored yet or the new time is larger,
        /// copies it into the matching GameStatuses entry and saves the properties.
        /// </summary>
        async void HandleHighscore()
        {
            if (Classes.Globals.IsTesting)
            {
                try
                {
                    object obj;
                    Application.Current.Properties.TryGetValue("Highscore|" + Classes.Map.ETileType.Runner.ToString(), out obj);

                    if (obj != null) // highscore was already saved
                    {
                        // Longer survival counts as better, so only a larger ElapsedTime replaces
                        // the stored value.
                        if (m_Map.ElapsedTime > (int)obj)
                        {
                            Application.Current.Properties["Highscore|" + Classes.Map.ETileType.Runner.ToString()] = m_Map.ElapsedTime;
                            Classes.MinigameHandler.GameStatuses.Where(x => x.TileType == Classes.Map.ETileType.Runner).FirstOrDefault().Highscore = m_Map.ElapsedTime;
                            await Application.Current.SavePropertiesAsync();
                        }
                    }
                    else // first ever highscore
                    {
                        Application.Current.Properties["Highscore|" + Classes.Map.ETileType.Runner.ToString()] = m_Map.ElapsedTime;
                        Classes.MinigameHandler.GameStatuses.Where(x => x.TileType == Classes.Map.ETileType.Runner).FirstOrDefault().Highscore = m_Map.ElapsedTime;
                        await Application.Current.SavePropertiesAsync();
                    }
                } // try
                catch (Exception ex)
                {
                    Classes.Globals.Log("Runner.GameFinished() Ex: " + ex);
                }
            } // if testing build
        } // HandleHighscore
        #endregion HANDLE HIGHSCORE

        #region MAIN MENU
        /// <summary>
        /// The easy start is the only one that clears m_IsReady, so this game waits behind the
        /// Ready panel after the countdown.
        /// </summary>
        void Start_Released(object sender, EventArgs e)
        {
            // m_LastStart is shared by all three start buttons, so any tap within three seconds of
            // the last accepted start is ignored.
            if (m_LastStart.AddSeconds(3) > DateTime.Now) { return; }
            m_LastStart = DateTime.Now;
            
            m_IsReady = false;
            m_Difficult = 0;
            BeginGame();
        }

        /// <summary>
        /// Normal start. m_IsReady keeps its default true, so enemies and the clock run as soon as
        /// the countdown ends.
        /// </summary>
        void StartX2_Released(object sender, EventArgs e)
        {
            if (m_LastStart.AddSeconds(3) > DateTime.Now) { return; }
            m_LastStart = DateTime.Now;

            m_Difficult = 1;
            BeginGame();
        }

        void StartX3_Released(object sender, EventArgs e)
        {
            if (m_LastStart.AddSeconds(3) > DateTime.Now) { return; }
            m_LastStart = DateTime.Now;

            m_Difficult = 2;
            BeginGame();
        }

        /// <summary>
        /// Hides the Ready panel and sets m_IsReady, which unpauses enemies and the clock in
        /// GameLoop. Taps within three seconds of the last accepted one are ignored.
        /// </summary>
        void Ready_Released(object sender, EventArgs e)
        {
            if (m_LastReady.AddSeconds(3) > DateTime.Now) { return; }
            m_LastReady = DateTime.Now;

            PnlReady.IsVisible = false;
            PnlReadyButton.IsVisible = false;
            m_IsReady = true;
        }

        /// <summary>
        /// Order matters here. Falling gravity lets the first frame snap the player to the ground.
        /// Keeping m_IsSetUp false around SetupGame stops OnSizeAllocated from rendering too early.
        /// RenderGameObjects is queued after SetupGame's main-thread action, so the views exist
        /// when sized.
        /// </summary>
        void BeginGame()
        {
            try
            {
                m_Player.Gravity = Classes.MinigameMapHandler.GravityType.Falling;
                PnlBegin.IsVisible = false;
                PnlGameBoard.IsVisible = true;

                m_IsSetUp = false;
                SetupGame();
                m_IsSetUp = true;

                RenderGameObjects();
                // GameLoop is not awaited; the countdown and frame loop go on in a pool task after
                // BeginGame returns.
                GameLoop();

            }
            catch (Exception ex)
            {
                Classes.Globals.Log("Runner.BeginGame() " + ex.ToString());
            }
        } // BeginGame
        #endregion MAIM MENU

        #region GUI
        /// <summary>
        /// Starts a jump from standing, or uses the single mid-air jump while falling. A press
        /// during Jumping only marks the touch as held.
        /// </summary>
        void Jump_Pressed(object sender, EventArgs e)
        {
            m_HasReleasedJump = false;
            try
            {
                foreach (Classes.MinigameMapHandler.MapData.Tile tile in m_Map.MapTiles)
                {
                    tile.PrevIntersected = false;
                } // foreach

                if (m_Player.Gravity == Classes.MinigameMapHandler.GravityType.None)
                {
                    m_Player.Gravity = Classes.MinigameMapHandler.GravityType.Jumping;
                }
                else if (m_Player.Gravity == Classes.MinigameMapHandler.GravityType.Falling && m_CanJumpAgain)
                {
                    m_CanJumpAgain = false;
                    m_Player.Gravity = Classes.MinigameMapHandler.GravityType.Jumping;
                }
            }
            catch (Exception ex)
            {
                Classes.Globals.Log("Runner.Jump_Pressed() " + ex.ToString());
            }
        } // Jump_Pressed

        /// <summary>
        /// Ends a rising jump early by switching to Falling. Resetting JumpCounter gives the next
        /// jump the full 12 frames again.
        /// </summary>
        void Jump_Released(object sender, EventArgs e)
        {
            m_HasReleasedJump = true;
            try
            {
                if (m_Player.Gravity == Classes.MinigameMapHandler.GravityType.Jumping)
                {
                    m_Player.Gravity = Classes.MinigameMapHandler.GravityType.Falling;
                    m_Player.JumpCounter = 0;
                }
            }
            catch (Exception ex)
            {
                Classes.Globals.Log("Runner.Jump_Released() " + ex.ToString());
            }
        } // Jump_Released
        #endregion GUI
    } // Runner
}
