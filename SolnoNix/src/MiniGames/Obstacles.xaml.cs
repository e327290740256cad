/*
 * Runs a shooting minigame: after a difficulty is picked, the player walks along the bottom of the
 * board and fires one reusable projectile upward while enemies fly across. A shot that reaches the
 * top edge is a hit and a shot that touches an enemy is a miss; 5 hits out of 10 shots wins,
 * otherwise the round is lost once all 10 are used. BeginGame builds the board through SetupGame,
 * sizes it in RenderGameObjects and starts GameLoop, which queues a frame to the main thread about
 * every 52 ms. Shared fields such as m_Finished, m_Started and m_IsHandlingEnemies coordinate
 * those background tasks with the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using FrazzApps.Xamarin.AppRater;
using SolnoNix.Classes;
using System.Threading.Tasks;
using static SolnoNix.Classes.MinigameMapHandler;
using SolnoNix.Controls;
using Xamarin.Forms.Xaml;

namespace SolnoNix.MiniGames
{
    public partial class Obstacles : ContentPage
    {
        /// <summary>
        /// Result read by GameFinished; StartPlayerWon or StartPlayerLost sets it on the main
        /// thread well before their 4 s delay ends.
        /// </summary>
        private bool m_Won = false;
        /// <summary>
        /// Latches true in StartPlayerWon or StartPlayerLost so the outcome is handled only once;
        /// the loop and each queued frame stop as soon as they see it.
        /// </summary>
        private bool m_Finished = false;
        /// <summary>
        /// 0 easy, 1 normal, 2 hard, set by the start buttons; HandleEnemies picks its tuning from
        /// it, and it is cast to MinigameHandler.Difficulty for the drink setup.
        /// </summary>
        private int m_Difficult = 0;
        /// <summary>
        /// Shots that reached the top edge without touching an enemy, counted in HandleArrows.
        /// </summary>
        private int m_Hit = 0;
        /// <summary>
        /// Shots that touched an enemy, counted in HandleEnemies.
        /// </summary>
        private int m_Missed = 0;
        /// <summary>
        /// Hits needed to win; GameLoop also uses it as the threshold for the green and red score
        /// colours.
        /// </summary>
        private int m_HitsNeeded = 5;
        /// <summary>
        /// Shots per round; the round ends when hits plus misses reach it, and the score label
        /// shows how many are left.
        /// </summary>
        private int m_Total = 10;
        /// <summary>
        /// Incremented for each enemy launch and set to m_Total when the round ends.
        /// </summary>
        private int m_Flying = 0;

        /// <summary>
        /// Created fresh in OnAppearing; SetupGame and everything after it rely on this and m_Map
        /// being set.
        /// </summary>
        private GamePlayer m_Player = null;
        private MapData m_Map = null;

        /// <summary>
        /// Guards OnAppearing so the page initializes only on its first appearance.
        /// </summary>
        private bool m_OnPage = false;
        /// <summary>
        /// Last allocated size; OnSizeAllocated re-renders only when a new size differs from the
        /// previous one.
        /// </summary>
        private int m_CurrentWidth = 0;
        private int m_CurrentHeight = 0;
        private int m_PreviousWidth = 0;
        private int m_PreviousHeight = 0;
        /// <summary>
        /// Lets the first frame push the player's position to the sprites once, even when nothing
        /// moves.
        /// </summary>
        private bool m_UpdatedOnce = false;
        /// <summary>
        /// Becomes true after the countdown; Shoot_Pressed ignores presses until then.
        /// </summary>
        private bool m_Started = false;

        /// <summary>
        /// Frames since ElapsedTime last advanced; 20 frames of about 52 ms make one step.
        /// </summary>
        private int m_TimeCounter = 0;
        /// <summary>
        /// Hit count last shown by the score images; the starting -1 forces the first UpdateText
        /// call to draw 0.
        /// </summary>
        private int m_PrevHit = -1;
        /// <summary>
        /// Two-phase flag for UpdateText: 0 means the score images still need redrawing for a new
        /// hit count.
        /// </summary>
        private int m_RefreshScore = 0;

        /// <summary>
        /// Frames since the last spawn attempt in HandleEnemies, compared with the difficulty's
        /// spawn interval.
        /// </summary>
        private int m_Enecount = 0;
        /// <summary>
        /// True while HandleEnemies runs, so a queued shot waits instead of moving the projectile
        /// in the middle of a pass.
        /// </summary>
        private bool m_IsHandlingEnemies = false;
        /// <summary>
        /// False until SetupGame has built the board; OnSizeAllocated does nothing before then.
        /// </summary>
        private bool m_IsSetUp = false;
        /// <summary>
        /// Time of the last accepted start press; the default value lets the first press through,
        /// and later presses within 3 s of it are ignored.
        /// </summary>
        private DateTime m_LastStart;
        /// <summary>
        /// The one projectile: a 3 by 3 tile, hidden at first, reused for every shot and put back
        /// after it reaches the top or touches an enemy. IsMoving tells whether a shot is in
        /// flight.
        /// </summary>
        private MapData.Tile m_Arrow = new MapData.Tile()
        {
            TileImage = new Image()
            {
                Source = ImageHandler.GetImage(ImageHandler.Images.coin, ImageHandler.ImageType.Graphics),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                Aspect = Aspect.AspectFit,
                IsVisible = false
            },
            Width = 3,
            Height = 3,
            IsArrow = true,
            IsMoving = false
        };
        /// <summary>
        /// Set as soon as a shot is accepted, before the projectile actually moves, so repeated
        /// presses cannot queue a second shot.
        /// </summary>
        private bool m_ArrowStarted = false;

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press; the exit page opens instead of the minigame
            // closing.
            Globals.StartExitPage();
            return true;
        }

        /// <summary>
        /// Wires the easy, normal and hard start buttons and loads the fixed artwork; the game
        /// board itself is built only after a difficulty is chosen.
        /// </summary>
        public Obstacles()
        {
            InitializeComponent();

            ImgStart.Released += Start_Released;
            ImgStartX2.Released += StartX2_Released;
            ImgStartX3.Released += StartX3_Released;

            // The plain background image is set only when high graphics are off.
            if (!Globals.IsHighGFX())
            {
                ImgBackground.Source = ImageHandler.GetImage(ImageHandler.Images.Background, ImageHandler.ImageType.GUI);
            }
            ImgPage.Source = ImageHandler.GetImage(ImageHandler.Images.gui_page, ImageHandler.ImageType.GUI);
            ImgHeader.Source = ImageHandler.GetImage(ImageHandler.Images.header_obstacles, ImageHandler.ImageType.GUI);

            ImgStart.Source = ImageHandler.GetImage(ImageHandler.Images.btn_easy, ImageHandler.ImageType.Buttons);
            ImgStartX2.Source = ImageHandler.GetImage(ImageHandler.Images.btn_normal, ImageHandler.ImageType.Buttons);
            ImgStartX3.Source = ImageHandler.GetImage(ImageHandler.Images.btn_hard, ImageHandler.ImageType.Buttons);

            ImgBoard.Source = ImageHandler.GetImage(ImageHandler.Images.bkg_clouds, ImageHandler.ImageType.Backgrounds);
            ImgName.Source = ImageHandler.GetImage(ImageHandler.Images.name_panel, ImageHandler.ImageType.GUI);

            ImgScreen.Source = ImageHandler.GetImage(ImageHandler.Images.screen_obsacles, ImageHandler.ImageType.Graphics);
            ImgScreenHelp.Source = ImageHandler.GetImage(ImageHandler.Images.screen_obsacles2, ImageHandler.ImageType.Graphics);

            NavigationPage.SetHasNavigationBar(this, false);

            LblStart.FontSize = CFont.GetFontSize(CFont.F_Size.Items);
        }

        /// <summary>
        /// Starts the round's sound, creates a fresh player and map and clears the finish flag;
        /// because of m_OnPage this runs once per page instance.
        /// </summary>
        protected override void OnAppearing()
        {
            if (m_OnPage == true) { return; }
            m_OnPage = true;

            try
            {
                Sound.PlaySound(Sound.SoundsMP3.bkg_space);

                m_Finished = false;
                LblName.Text = MinigameHandler.CurrentPlayer.Name;
                m_Player = new GamePlayer();
                m_Map = new MapData();

                m_Map.ImgTimer.Source = ImageHandler.GetImage(ImageHandler.Images.arrow, ImageHandler.ImageType.Graphics);
                m_Map.Time = Globals.RandomNumber(20, 30);

                m_Map.LblScore.Text = "";
                m_Map.LblScore.TextColor = Color.Black;

                m_Map.MapTiles = new List<MapData.Tile>();

                // Counts how often this player has finished this minigame; once that exceeds
                // Globals.HardModeCount, the easy button is hidden and only normal and hard
                // remain.
                if (MinigameHandler.CurrentPlayer.GamesFinished.Where(x => x == Map.ETileType.Obstacles.ToString()).Count() > Globals.HardModeCount)
                {
                    ImgStart.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                Globals.Log("Obstacles.OnAppearing() " + ex);
            }
        }

        /// <summary>
        /// Recomputes the layout when the page size really changes after setup; repeated
        /// allocations of the same size are ignored.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            try
            {
                // Until BeginGame has run SetupGame, the sprites and controllers do not exist yet.
                if (m_IsSetUp == false) { return; }

                m_CurrentWidth = (int)width;
                m_CurrentHeight = (int)height;

                if (m_CurrentWidth == m_PreviousWidth && m_CurrentHeight == m_PreviousHeight) { return; }

                m_PreviousWidth = m_CurrentWidth;
                m_PreviousHeight = m_CurrentHeight;

                // GAME_WIDTH is also the right-hand limit HandleEnemies uses to retire
                // right-moving enemies.
                Globals.GAME_WIDTH = Math.Floor(width);
                Globals.GAME_HEIGHT = Math.Floor(height);

                // Re-renders only once the player sprite, all three controllers and the first
                // score image are present.
                if (m_Player != null && m_Player.PlayerStand != null && m_Map != null && m_Map.ControllerShoot != null && m_Map.ControllerLeft != null && m_Map.ControllerRight != null && m_Map.ImageScore0 != null)
                {
                    RenderGameObjects();
                }
            }
            catch (Exception ex)
            {
                Globals.Log("Obstacles.OnSizeAllocated() " + ex);
            }
        }
        
        /// <summary>
        /// Builds the round's visuals: the left, right and shoot controls with their handlers, 23
        /// enemy tiles, the five player pose sprites and the projectile, adding each image to the
        /// board or the base panel.
        /// </summary>
        private void SetupGame()
        {
            StackLayout leftright = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End
            };

            Grid gLeft = new Grid()
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End
            };
            gLeft.Children.Add(m_Map.ControllerLeft);
            leftright.Children.Add(gLeft);
            m_Map.ControllerLeft.Pressed += Left_Pressed;
            m_Map.ControllerLeft.Released += Left_Released;

            Grid gRight = new Grid()
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End
            };
            gRight.Children.Add(m_Map.ControllerRight);
            leftright.Children.Add(gRight);
            m_Map.ControllerRight.Pressed += Right_Pressed;
            m_Map.ControllerRight.Released += Right_Released;

            // Spacing for the first thirteen enemies is a tenth of the board width; for example,
            // with Max_X = 100 they sit at X = 120, 110, 100, 90 and so on down to 0, all at Y =
            // 2.
            int width = m_Map.Max_X / 10;

            AddBlock(m_Map.Max_X + width * 2, 2, 8, 8, false, true, 1);
            AddBlock(m_Map.Max_X + width, 2, 8, 8, false, true, 1);
            AddBlock(m_Map.Max_X, 2, 8, 8, false, true, 1);
            AddBlock(m_Map.Max_X - width, 2, 8, 8, false, true, 1);
            AddBlock(m_Map.Max_X - width * 2, 2, 8, 8, false, true, 2);
            AddBlock(m_Map.Max_X - width * 3, 2, 8, 8, false, true, 3);
            AddBlock(m_Map.Max_X - width * 4, 2, 8, 8, false, true, 4);
            AddBlock(m_Map.Max_X - width * 5, 2, 8, 8, false, true, 5);
            AddBlock(m_Map.Max_X - width * 6, 2, 8, 8, false, true, 6);
            AddBlock(m_Map.Max_X - width * 7, 2, 8, 8, false, true, 1);
            AddBlock(m_Map.Max_X - width * 8, 2, 8, 8, false, true, 2);
            AddBlock(m_Map.Max_X - width * 9, 2, 8, 8, false, true, 3);
            AddBlock(m_Map.Max_X - width * 10, 2, 8, 8, false, true, 4);

            // Only those thirteen exist at this point, so only they are set moving and sized 8
            // high by 12 wide (8 + 8 / 2), with matching pixel size and position.
            foreach (var item in m_Map.MapTiles.Where(x => x.IsEnemy))
            {
                var size = 8;
                item.IsMoving = true;

                item.Height = size;
                item.Width = size + (size / 2);

                item.TileImage.WidthRequest = (size + (size / 2)) * m_Map.TileSize;
                item.TileImage.HeightRequest = size * m_Map.TileSizeY;
                item.TileImage.IsVisible = true;

                item.TileImage.Margin = new Thickness(item.X * m_Map.TileSize, item.Y * m_Map.TileSizeY, item.TileImage.Margin.Right, item.TileImage.Margin.Bottom);
            }

            // These ten extra enemies are added after the loop, so they keep AddBlock's settings
            // until HandleEnemies launches them.
            AddBlock(m_Map.Max_X, 2, 8, 8, false, true, 5);
            AddBlock(m_Map.Max_X, 2, 8, 8, false, true, 6);
            AddBlock(m_Map.Max_X, 2, 8, 8, false, true, 5);
            AddBlock(m_Map.Max_X, 2, 8, 8, false, true, 6);
            AddBlock(m_Map.Max_X, 2, 8, 8, false, true, 5);
            AddBlock(m_Map.Max_X, 2, 8, 8, false, true, 6);
            AddBlock(m_Map.Max_X, 2, 8, 8, false, true, 5);
            AddBlock(m_Map.Max_X, 2, 8, 8, false, true, 6);
            AddBlock(m_Map.Max_X, 2, 8, 8, false, true, 5);
            AddBlock(m_Map.Max_X, 2, 8, 8, false, true, 6);

            // Every tile created so far is an enemy and goes onto the board here; the projectile
            // is added on its own at the end.
            foreach (var item in m_Map.MapTiles)
            {
                PnlGameBoard.Children.Add(item.TileImage);
            }

            PnlGameBoard.Children.Add(m_Map.TimeComponent);
            PnlGameBoard.Children.Add(m_Map.StartingGrid);

            // One image per pose; in this file all five always get the same position, size and
            // facing.
            m_Player.PlayerStand = GetPlayerAnim(PlayerGFX.Standing);
            PnlGameBoard.Children.Add(m_Player.PlayerStand);

            m_Player.PlayerHit = GetPlayerAnim(PlayerGFX.Hit);
            PnlGameBoard.Children.Add(m_Player.PlayerHit);

            m_Player.PlayerDead = GetPlayerAnim(PlayerGFX.Dead);
            PnlGameBoard.Children.Add(m_Player.PlayerDead);

            m_Player.PlayerWalk = GetPlayerAnim(PlayerGFX.Walking);
            PnlGameBoard.Children.Add(m_Player.PlayerWalk);

            m_Player.PlayerWalk2 = GetPlayerAnim(PlayerGFX.Walking2);
            PnlGameBoard.Children.Add(m_Player.PlayerWalk2);

            Grid gControl = new Grid()
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End
            };
            // The shoot control goes on PnlBase, outside the scaled game board, as does the left
            // and right row added after it.
            gControl.Children.Add(m_Map.ControllerShoot);
            PnlBase.Children.Add(gControl);
            m_Map.ControllerShoot.Pressed += Shoot_Pressed;

            PnlBase.Children.Add(leftright);

            // The controller's own press sound is turned off; ShootArrow plays the shot sound
            // itself.
            m_Map.ControllerShoot.UseSound = false;

            // The projectile joins MapTiles only after the enemy setup loops, so those loops do
            // not touch it; while it flies it counts among the moving tiles that cap spawns in
            // HandleEnemies.
            m_Arrow.TileImage.WidthRequest = m_Arrow.Width * m_Map.TileSize;
            m_Arrow.TileImage.HeightRequest = m_Arrow.Height * m_Map.TileSizeY;
            m_Arrow.Y = m_Player.Y;
            m_Map.MapTiles.Add(m_Arrow);
            PnlGameBoard.Children.Add(m_Arrow.TileImage);
        }

        /// <summary>
        /// Runs the countdown and then the frame loop on a background task. Awaiting
        /// Task.Factory.StartNew with an async lambda waits only for the lambda's first await, so
        /// GameLoop returns to BeginGame while both keep running.
        /// </summary>
        private async void GameLoop()
        {
            m_Started = false;

            // Play Begin
            await Task.Factory.StartNew(async () =>
            {
                // Each countdown step is queued to the main thread and followed by a one second
                // delay; there are four steps before the board goes live.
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
                    m_Map.StartingTimer("AIM AND SHOOT!", true);
                });
                await Task.Delay(1000);
                Device.BeginInvokeOnMainThread(() =>
                {
                    m_Map.StartingTimer("", false);
                    m_Player.PlayerAnim(PlayerGFX.Standing);
                });

                // Only from this point on does Shoot_Pressed accept a shot.
                m_Started = true;

                // Play Loop
                while (m_Finished == false && Globals.Exited == false)
                {
                    try
                    {
                        // Each iteration queues one frame to the main thread and then waits 52 ms,
                        // so frames run roughly every 52 ms plus their own cost. The frame checks
                        // m_Finished again because the outcome may have been decided after it was
                        // queued.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                if (m_Finished == true || Globals.Exited == true) { return; }

                                // Order matters: movement comes first, then HandleArrows scores a
                                // shot that reached the top before HandleEnemies checks
                                // collisions, so a shot that reaches the top edge in this frame
                                // can no longer count as a miss.
                                HandleGravity();

                                if (m_UpdatedOnce == false)
                                {
                                    HandlePlayerUpdate();

                                    m_UpdatedOnce = true;
                                }

                                HandlePlayerAnimation();

                                HandleArrows();

                                HandleEnemies();

                                UpdateText();

                                // Green once the win threshold is reached; red once misses exceed
                                // it. For example, 6 misses leave at most 4 of the 10 shots, so 5
                                // hits are no longer possible.
                                if (m_Hit >= m_HitsNeeded)
                                {
                                    m_Map.LblScore.TextColor = Color.DarkGreen;
                                }
                                if (m_Missed > m_HitsNeeded)
                                {
                                    m_Map.LblScore.TextColor = Color.DarkRed;
                                }

                                m_TimeCounter++;

                                if (m_Finished == true || Globals.Exited == true) { return; }

                                // Win is tested before loss, so a tenth shot that brings hits to
                                // 5, with 5 misses, still wins.
                                if (m_Hit >= m_HitsNeeded)
                                {
                                    m_Flying = m_Total;
                                    UpdateText();
                                    StartPlayerWon();
                                }
                                else if (m_Missed + m_Hit >= m_Total)
                                {
                                    m_Flying = m_Total;
                                    UpdateText();
                                    StartPlayerLost();
                                }
                                else if (m_TimeCounter >= 20)
                                {
                                    m_Map.ElapsedTime++;
                                    m_TimeCounter = 0;
                                }
                            }
                            catch (Exception ex)
                            {
                                Globals.Log("Obstacles.GameLoop() " + ex);
                            }
                        });
                        // Stops queueing frames as soon as the outcome or an app exit is known.
                        if (m_Finished == true || Globals.Exited == true) { break; }
                        await Task.Delay(52);
                    }
                    catch (Exception e)
                    {
                        Globals.Log("Obstacles.GameLoop() outer " + e);
                    }
                }
            });
        }

        /// <summary>
        /// Shows the shots left as m_Total minus the shots used, so 3 hits and 2 misses show 5. The
        /// score images are redrawn once per hit change: the first call after a change draws and
        /// returns, and the next call records the new value as shown.
        /// </summary>
        private void UpdateText()
        {
            m_Map.LblScore.Text = (m_Total - (m_Hit + m_Missed)).ToString();
            if (m_Hit != m_PrevHit)
            {
                if (m_RefreshScore < 1)
                {
                    m_Map.UpdateScore(m_Hit);
                    m_RefreshScore++;
                    return;
                }
                else
                {
                    m_PrevHit = m_Hit;
                    m_RefreshScore = 0;
                }
            }
        }

        /// <summary>
        /// Moves a flying projectile 2 tiles up per frame. When Y reaches 0 or below without having
        /// touched an enemy, it is hidden, put back at the player's mid height and counted as a
        /// hit.
        /// </summary>
        private void HandleArrows()
        {
            if (m_Arrow.IsMoving)
            {
                m_Arrow.Y = m_Arrow.Y - 2;

                m_Arrow.TileImage.Margin = new Thickness(m_Arrow.X * m_Map.TileSize, m_Arrow.Y * m_Map.TileSizeY, m_Arrow.TileImage.Margin.Right, m_Arrow.TileImage.Margin.Bottom);

                if (m_Arrow.Y <= 0)
                {
                    m_Arrow.IsMoving = false;
                    m_ArrowStarted = false;

                    // Reset Position
                    m_Arrow.TileImage.Opacity = 0;
                    m_Arrow.Y = m_Player.Y + (m_Map.PlayerHeight / 2);
                    m_Arrow.TileImage.Margin = new Thickness(m_Arrow.X * m_Map.TileSize, m_Arrow.Y * m_Map.TileSizeY, m_Arrow.TileImage.Margin.Right, m_Arrow.TileImage.Margin.Bottom);

                    m_Hit++;
                    Sound.PlaySound(Sound.SoundsMP3.coin);
                }
            }
        }

        /// <summary>
        /// Ends the round as a win only once; m_Finished makes repeat calls return at once. Drinks
        /// and the win flag are set straight away, the win banner is shown on the main thread, and
        /// after 4 s GameFinished runs on the main thread.
        /// </summary>
        private async void StartPlayerWon()
        {
            if (m_Finished == true) { return; }
            m_Finished = true;

            Sound.PlaySound(Sound.SoundsMP3.won);
            MinigameHandler.SetupWinnerDrinks((MinigameHandler.Difficulty)m_Difficult);
            MinigameHandler.WonWithAssign = true;
            Device.BeginInvokeOnMainThread(() =>
            {
                m_Won = true;

                ImgWinLose.IsVisible = true;
                ImgWinLose.Source = ImageHandler.GetImage(ImageHandler.Images.text_win, ImageHandler.ImageType.Graphics);

                m_Player.Gravity = GravityType.None;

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
        /// Loss counterpart of StartPlayerWon, also guarded by m_Finished. It shows the drink text
        /// from Globals below the banner and switches the player to the dead pose before
        /// GameFinished runs 4 s later.
        /// </summary>
        private async void StartPlayerLost()
        {
            if (m_Finished == true) { return; }
            m_Finished = true;

            Sound.PlaySound(Sound.SoundsMP3.lost);
            MinigameHandler.SetupLooserDrinks((MinigameHandler.Difficulty)m_Difficult);
            Device.BeginInvokeOnMainThread(() =>
            {
                m_Won = false;

                ImgWinLose.IsVisible = true;
                ImgWinLose.Source = ImageHandler.GetImage(ImageHandler.Images.text_lose, ImageHandler.ImageType.Graphics);

                m_Map.StartingTimerBottom(Globals.DrinkWord() + " " + Globals.GetDrinks(), true);

                m_Player.PlayerAnim(PlayerGFX.Dead);
                m_Player.Gravity = GravityType.None;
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
        /// While Falling, the player drops 1 tile per frame until it reaches the bottom row, Max_Y
        /// - PlayerHeight, where it snaps to that row and gravity stops. RenderGameObjects starts
        /// the player at Max_Y, so the first frame snaps at once.
        /// </summary>
        private void HandleGravity()
        {
            switch (m_Player.Gravity)
            {
                case GravityType.None:
                    break;
                case GravityType.Falling:
                    if (m_Player.Y >= m_Map.Max_Y - m_Map.PlayerHeight)
                    {
                        m_Player.Gravity = GravityType.None;
                        HandlePlayerUpdate();
                        m_Player.Y = m_Map.Max_Y - m_Map.PlayerHeight;
                    }
                    else
                    {
                        m_Player.Y += 1;
                    }
                    break;
                default:
                    break;
            }

            // Holding left or right moves the player 3 tiles per frame, clamped to 0 and Max_X -
            // PlayerWidth, and pushes each new position to the sprites.
            switch (m_Player.SideWays)
            {
                case SideWaysType.None:
                    break;
                case SideWaysType.Left:
                    if (m_Player.X <= 0)
                    {
                        m_Player.X = 0;

                    }
                    else
                    {
                        m_Player.X -= 3;
                    }
                    HandlePlayerUpdate();
                    break;
                case SideWaysType.Right:
                    if (m_Player.X >= m_Map.Max_X - m_Map.PlayerWidth)
                    {
                        m_Player.X = m_Map.Max_X - m_Map.PlayerWidth;
                    }
                    else
                    {
                        m_Player.X += 3;
                    }
                    HandlePlayerUpdate();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Converts the player's tile position to pixels and animates all five pose sprites there
        /// with the global speed and easing, so whichever pose is showing stays in place.
        /// </summary>
        private void HandlePlayerUpdate()
        {
            if (m_Player.X * m_Map.TileSize != m_Player.PlayerStand.Margin.Left || m_Player.Y * m_Map.TileSizeY != m_Player.PlayerStand.Margin.Top)
            {
                var newLeft = m_Player.X * m_Map.TileSize;
                var newTop = m_Player.Y * m_Map.TileSizeY;

                m_Player.PlayerStand.TranslateTo(newLeft, newTop, Globals.AnimationSpeed, Globals.AnimationType);

                m_Player.PlayerDead.TranslateTo(newLeft, newTop, Globals.AnimationSpeed, Globals.AnimationType);

                m_Player.PlayerHit.TranslateTo(newLeft, newTop, Globals.AnimationSpeed, Globals.AnimationType);

                m_Player.PlayerWalk.TranslateTo(newLeft, newTop, Globals.AnimationSpeed, Globals.AnimationType);

                m_Player.PlayerWalk2.TranslateTo(newLeft, newTop, Globals.AnimationSpeed, Globals.AnimationType);
            }
        }

        /// <summary>
        /// Acts only while not falling, and only when the IsOdd result for X changes between
        /// frames. Each change bumps IsStandingCounter, and the third change switches to Walking or
        /// Standing according to the current result. With 3-tile steps the pose switches about
        /// every third frame while a direction is held; standing still freezes it.
        /// </summary>
        private void HandlePlayerAnimation()
        {
            if (m_Player.Gravity == GravityType.None)
            {
                if (Globals.IsOdd(m_Player.X))
                {
                    if (m_Player.IsStanding == true)
                    {
                        m_Player.IsStandingCounter++;
                        if (m_Player.IsStandingCounter > 2)
                        {
                            m_Player.PlayerAnim(PlayerGFX.Walking);
                            m_Player.IsStandingCounter = 0;
                        }
                    }
                    m_Player.IsStanding = false;
                }
                else
                {
                    if (m_Player.IsStanding == false)
                    {
                        m_Player.IsStandingCounter++;
                        if (m_Player.IsStandingCounter > 2)
                        {
                            m_Player.PlayerAnim(PlayerGFX.Standing);
                            m_Player.IsStandingCounter = 0;
                        }
                    }
                    m_Player.IsStanding = true;
                }
            }
        }

        /// <summary>
        /// Scales everything to the current screen. Tile size is the screen size divided by the
        /// map's tile count, so a 1000 pixel wide area with Max_X = 100 gives 10 pixels per tile.
        /// All sprite, control and tile sizes and margins are then recomputed from tile units, and
        /// on first startup the player is placed at PlayerStartPosition on row Max_Y.
        /// </summary>
        private void RenderGameObjects()
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        int width = GetGameScreenSize().Item1;
                        int height = GetGameScreenSize().Item2;

                        m_Map.BoardHeight = height;
                        m_Map.BoardWidth = width;

                        m_Map.TileSize = (double)width / m_Map.Max_X;
                        m_Map.TileSizeY = (double)height / m_Map.Max_Y;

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

                        m_Map.ImageScore0.WidthRequest = width / m_Map.ScoreSizeX;
                        m_Map.ImageScore0.HeightRequest = width / m_Map.ScoreSizeY;

                        m_Map.ImageScore1.WidthRequest = width / m_Map.ScoreSizeX;
                        m_Map.ImageScore1.HeightRequest = width / m_Map.ScoreSizeY;

                        m_Map.ImageScore2.WidthRequest = width / m_Map.ScoreSizeX;
                        m_Map.ImageScore2.HeightRequest = width / m_Map.ScoreSizeY;

                        m_Map.ImageScore3.WidthRequest = width / m_Map.ScoreSizeX;
                        m_Map.ImageScore3.HeightRequest = width / m_Map.ScoreSizeY;

                        m_Map.ImageScore4.WidthRequest = width / m_Map.ScoreSizeX;
                        m_Map.ImageScore4.HeightRequest = width / m_Map.ScoreSizeY;

                        m_Map.ImageScore5.WidthRequest = width / m_Map.ScoreSizeX;
                        m_Map.ImageScore5.HeightRequest = width / m_Map.ScoreSizeY;

                        // Controller size comes from the global game size, while the widths below
                        // are divided from the board width returned by GetGameScreenSize.
                        m_Map.ControllerSize = GetControllerSize(Globals.GAME_WIDTH, Globals.GAME_HEIGHT);

                        m_Map.ControllerShoot.WidthRequest = width / m_Map.ControllerSize;
                        m_Map.ControllerShoot.HeightRequest = width / m_Map.ControllerSize;

                        m_Map.ControllerLeft.WidthRequest = width / m_Map.ControllerSize;
                        // The left and right controls are made 5 pixels taller than they are wide.
                        m_Map.ControllerLeft.HeightRequest = (width / m_Map.ControllerSize) + 5;

                        m_Map.ControllerRight.WidthRequest = width / m_Map.ControllerSize;
                        m_Map.ControllerRight.HeightRequest = (width / m_Map.ControllerSize) + 5;

                        m_Map.ImgTimer.WidthRequest = width / m_Map.ScoreSizeY;
                        m_Map.ImgTimer.HeightRequest = width / m_Map.ScoreSizeY;

                        // Tile margins are rebuilt from tile coordinates with right and bottom set
                        // to 0, so positions hold across a resize.
                        foreach (var item in m_Map.MapTiles)
                        {
                            item.TileImage.Margin = new Thickness(item.X * m_Map.TileSize, item.Y * m_Map.TileSizeY, 0, 0);
                            item.TileImage.WidthRequest = item.Width * m_Map.TileSize;
                            item.TileImage.HeightRequest = item.Height * m_Map.TileSizeY;
                        }

                        if (m_Map.IsFirstStartup == true)
                        {
                            m_Player.X = m_Map.PlayerStartPosition;
                            m_Player.Y = m_Map.Max_Y;
                            m_Map.IsFirstStartup = false;
                        }

                        HandlePlayerUpdate();
                    }
                    catch (Exception ex)
                    {
                        Globals.Log("Obstacles.RenderGameObjects() " + ex);
                    }
                });
            }
            catch (Exception ex)
            {
                Globals.Log("Obstacles.RenderGameObjects() outer " + ex);
            }
        }

        /// <summary>
        /// Runs once per frame: it picks tuning from m_Difficult, may launch one idle enemy,
        /// retires enemies that have left the screen, moves the rest and checks each against the
        /// flying projectile.
        /// </summary>
        private void HandleEnemies()
        {
            // Easy defaults, overwritten by whichever branch below applies.
            int maxArrow = 10; // If more they will not spawn
            int difEnemySpawnChance = 1;
            int difEnemySpeedMin = 2;

            int difEnemySpeedMax = 2;

            int difEnemyWidthHeightMin = 5;
            int difEnemyWidthHeightMax = 5;

            int difEnemyDirectionPath = 0;
            int difEnemyCounterMin = 15; // How often should an enemy spawn?

            // Hard allows up to 20 moving tiles, speed from RandomNumber(2, 4), size from
            // RandomNumber(8, 14), direction from RandomNumber(0, 1), and a spawn attempt after 8
            // frames instead of 15.
            if (m_Difficult == 2) // Hard
            {
                maxArrow = 20; // If more they will not spawn
                difEnemySpawnChance = 1;
                difEnemySpeedMin = 2;

                difEnemySpeedMax = 4;

                difEnemyWidthHeightMin = 8;
                difEnemyWidthHeightMax = 14;

                difEnemyDirectionPath = 1;
                difEnemyCounterMin = 8; // How often should an enemy spawn?
            }
            else if (m_Difficult == 1) // Normal
            {
                maxArrow = 10; // If more they will not spawn
                difEnemySpawnChance = 1;
                difEnemySpeedMin = 2;

                difEnemySpeedMax = 2;

                // Normal differs from easy only in enemy size: 10 high and 15 wide instead of 8 by
                // 12.
                difEnemyWidthHeightMin = 10;
                difEnemyWidthHeightMax = 10;

                difEnemyDirectionPath = 0;
                difEnemyCounterMin = 15; // How often should an enemy spawn?
            }
            else // Easy
            {
                maxArrow = 10; // If more they will not spawn
                difEnemySpawnChance = 1;
                difEnemySpeedMin = 2;

                difEnemySpeedMax = 2;

                difEnemyWidthHeightMin = 8;
                difEnemyWidthHeightMax = 8;

                difEnemyDirectionPath = 0;
                difEnemyCounterMin = 15; // How often should an enemy spawn?
            }

            // With easy's interval of 15, the first attempt happens on the 16th frame after the
            // last reset.
            m_Enecount++;

            m_IsHandlingEnemies = true;

            // ToList takes a snapshot of the enemies, so the tiles can be changed during the pass.
            foreach (var ene in m_Map.MapTiles.Where(x => x.IsEnemy).ToList())
            {
                // Should a Arrow Spawn?
                if (m_Enecount > difEnemyCounterMin && ene.IsMoving == false)
                {
                    // maxArrow caps all moving tiles, including a projectile in flight and enemies
                    // already crossing.
                    if (m_Map.MapTiles.Where(x => x.IsMoving == true).Count() < maxArrow)
                    {
                        if (Globals.RandomNumber(1, difEnemySpawnChance) == 1)
                        {
                            // Direction 0 starts at Max_X - 5 with no mirroring and moves left;
                            // any other value starts at X = 0, mirrored, and moves right. Size
                            // keeps a 3:2 width-to-height ratio with integer division, so 5 gives
                            // 7 by 5 and 14 gives 21 by 14.
                            ene.Direction = Globals.RandomNumber(0, difEnemyDirectionPath);
                            ene.EnemySpeed = Globals.RandomNumber(difEnemySpeedMin, difEnemySpeedMax);
                            ene.TileImage.Source = ene.DefaultImage;
                            ene.IsMoving = true;
                            ene.IsHit = false;
                            m_Flying++;

                            if (ene.Direction == 0) // Left
                            {
                                ene.TileImage.RotationY = 0;
                                ene.X = m_Map.Max_X - 5;
                            }
                            else // Right
                            {
                                ene.TileImage.RotationY = 180;
                                ene.X = 0;
                            }

                            ene.Y = Globals.RandomNumber(5, 15);

                            int size = Globals.RandomNumber(difEnemyWidthHeightMin, difEnemyWidthHeightMax);
                            int sizeX = size + (size / 2);
                            ene.Width = sizeX;
                            ene.Height = size;

                            ene.TileImage.WidthRequest = sizeX * m_Map.TileSize;
                            ene.TileImage.HeightRequest = size * m_Map.TileSizeY;
                            ene.TileImage.IsVisible = true;

                            ene.TileImage.Margin = new Thickness(ene.X * m_Map.TileSize, ene.Y * m_Map.TileSizeY, ene.TileImage.Margin.Right, ene.TileImage.Margin.Bottom);
                        }
                        // Reset after one attempt, so later idle enemies in this pass fail the
                        // interval check. If the moving cap blocks the attempt, the counter is not
                        // reset and the next frame tries again.
                        m_Enecount = 0;
                    }
                }

                // Check if enemy is off the screeen
                if (ene.TileImage.Margin.Left <= 0 && ene.Direction == 0)
                {
                    ene.X = m_Map.Max_X;
                    ene.TileImage.IsVisible = false;
                    ene.IsMoving = false;
                }
                else if (ene.TileImage.Margin.Left >= Globals.GAME_WIDTH && ene.Direction == 1)
                {
                    ene.X = m_Map.Max_X;
                    ene.TileImage.IsVisible = false;
                    ene.IsMoving = false;
                }

                // Enemy Movement
                if (ene.IsMoving)
                {
                    // Speed is in tiles per frame, fixed at launch.
                    if (ene.Direction == 0) // Left
                    {
                        ene.X = ene.X - ene.EnemySpeed;
                    }
                    else // Right
                    {
                        ene.X = ene.X + ene.EnemySpeed;
                    }

                    ene.TileImage.Margin = new Thickness(ene.X * m_Map.TileSize, ene.Y * m_Map.TileSizeY, ene.TileImage.Margin.Right, ene.TileImage.Margin.Bottom);

                    // Check Enemy Bounds
                    if (m_Arrow.IsMoving == true)
                    {
                        Rectangle rect1 = new Rectangle
                        {
                            Left = m_Arrow.TileImage.Margin.Left,
                            Top = m_Arrow.TileImage.Margin.Top,
                            Bottom = m_Arrow.TileImage.Margin.Bottom,
                            Right = m_Arrow.TileImage.Margin.Right,
                            Width = m_Arrow.TileImage.Width,
                            Height = m_Arrow.TileImage.Height
                        };
                        Rectangle rect2 = new Rectangle
                        {
                            Left = ene.TileImage.Margin.Left + m_Map.TileSize,
                            Top = ene.TileImage.Margin.Top + m_Map.TileSizeY,
                            Bottom = ene.TileImage.Margin.Bottom,
                            Right = ene.TileImage.Margin.Right,
                            Width = ene.TileImage.Width - m_Map.TileSize,
                            Height = ene.TileImage.Height - m_Map.TileSizeY
                        };

                        // A touch ends the shot just as reaching the top does, but it counts a
                        // miss instead of a hit.
                        if (rect1.IntersectsWith(rect2))
                        {
                            // Destory Arrow
                            m_Arrow.Y = m_Player.Y + (m_Map.PlayerHeight / 2);
                            m_Arrow.TileImage.Margin = new Thickness(m_Arrow.X * m_Map.TileSize, m_Arrow.Y * m_Map.TileSizeY, m_Arrow.TileImage.Margin.Right, m_Arrow.TileImage.Margin.Bottom);
                            m_Arrow.IsMoving = false;

                            // Reset Position
                            m_ArrowStarted = false;
                            m_Arrow.TileImage.Opacity = 0;

                            // IsHit stops an enemy from counting a second miss until it is
                            // relaunched, which clears IsHit.
                            if (ene.IsHit == false)
                            {
                                m_Missed++;
                                Sound.PlaySound(Sound.SoundsMP3.crash);
                            }

                            ene.IsHit = true;
                        }
                    }

                }

            }

            m_IsHandlingEnemies = false;
        }

        /// <summary>
        /// Hides the page and reports the result stored in m_Won; it runs on the main thread 4 s
        /// after StartPlayerWon or StartPlayerLost.
        /// </summary>
        private void GameFinished()
        {
            PageHandler.HidePage("Obstacles.GameFinished()");

            if (m_Won == true)
            {
                MinigameHandler.RaiseMiniGameWon();
            }
            else
            {
                MinigameHandler.RaiseMiniGameLost();
            }
        }

        /// <summary>
        /// Easy start. Each start handler ignores presses within 3 s of the last accepted one,
        /// stores its difficulty and calls BeginGame.
        /// </summary>
        private void Start_Released(object sender, EventArgs e)
        {
            if (m_LastStart.AddSeconds(3) > DateTime.Now)
            {
                return;
            }
            m_LastStart = DateTime.Now;
            m_Difficult = 0;
            BeginGame();
        }

        /// <summary>
        /// Normal start, same pattern with difficulty 1.
        /// </summary>
        private void StartX2_Released(object sender, EventArgs e)
        {
            if (m_LastStart.AddSeconds(3) > DateTime.Now)
            {
                return;
            }
            m_LastStart = DateTime.Now;
            m_Difficult = 1;
            BeginGame();
        }

        /// <summary>
        /// Hard start, same pattern with difficulty 2.
        /// </summary>
        private void StartX3_Released(object sender, EventArgs e)
        {
            if (m_LastStart.AddSeconds(3) > DateTime.Now)
            {
                return;
            }
            m_LastStart = DateTime.Now;
            m_Difficult = 2;
            BeginGame();
        }

        /// <summary>
        /// Gravity is set first so the player drops to the bottom row on the first frame. m_IsSetUp
        /// stays false while SetupGame builds the board so that OnSizeAllocated cannot render a
        /// half-built board, and rendering runs before GameLoop so sizes exist when the countdown
        /// shows.
        /// </summary>
        private void BeginGame()
        {
            try
            {
                m_Player.Gravity = GravityType.Falling;
                PnlBegin.IsVisible = false;
                PnlGameBoard.IsVisible = true;
                m_IsSetUp = false;
                SetupGame();
                m_IsSetUp = true;
                RenderGameObjects();
                m_Player.PlayerAnim(PlayerGFX.None);
                GameLoop();
            }
            catch (Exception ex)
            {
                Globals.Log("Obstacles.BeginGame() " + ex);
            }
        }

        /// <summary>
        /// Accepts a shot only when none is flying or pending and the countdown is over. A
        /// background task then waits in 20 ms steps until HandleEnemies is not running and queues
        /// ShootArrow to the main thread.
        /// </summary>
        private async void Shoot_Pressed(object sender, EventArgs e)
        {
            try
            {
                if (m_Arrow.IsMoving == true || m_ArrowStarted == true) { return; }

                if (m_Started == false) { return; }

                m_ArrowStarted = true;

                await Task.Factory.StartNew(async () =>
                {
                    while (m_IsHandlingEnemies == true) { await Task.Delay(20); }

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ShootArrow();
                    });
                });
            }
            catch (Exception ex)
            {
                Globals.Log("Obstacles.Shoot_Pressed() " + ex);
            }
        }

        /// <summary>
        /// Mirrors all five pose sprites to face left and starts leftward movement, which
        /// HandleGravity applies each frame until release.
        /// </summary>
        private void Left_Pressed(object sender, EventArgs e)
        {
            try
            {
                m_Player.PlayerStand.RotationY = 180;
                m_Player.PlayerDead.RotationY = 180;
                m_Player.PlayerHit.RotationY = 180;
                m_Player.PlayerWalk.RotationY = 180;
                m_Player.PlayerWalk2.RotationY = 180;
                m_Player.SideWays = SideWaysType.Left;
            }
            catch (Exception ex)
            {
                Globals.Log("Obstacles.Left_Pressed() " + ex);
            }
        }

        /// <summary>
        /// Releasing either direction stops sideways movement.
        /// </summary>
        private void Left_Released(object sender, EventArgs e)
        {
            try
            {
                m_Player.SideWays = SideWaysType.None;
            }
            catch (Exception ex)
            {
                Globals.Log("Obstacles.Left_Released() " + ex);
            }
        }

        /// <summary>
        /// Mirror image of Left_Pressed: removes the mirroring and moves the player right.
        /// </summary>
        private void Right_Pressed(object sender, EventArgs e)
        {
            try
            {
                m_Player.PlayerStand.RotationY = 0;
                m_Player.PlayerDead.RotationY = 0;
                m_Player.PlayerHit.RotationY = 0;
                m_Player.PlayerWalk.RotationY = 0;
                m_Player.PlayerWalk2.RotationY = 0;
                m_Player.SideWays = SideWaysType.Right;
            }
            catch (Exception ex)
            {
                Globals.Log("Obstacles.Right_Pressed() " + ex);
            }
        }

        private void Right_Released(object sender, EventArgs e)
        {
            try
            {
                m_Player.SideWays = SideWaysType.None;
            }
            catch (Exception ex)
            {
                Globals.Log("Obstacles.Right_Released() " + ex);
            }
        }

        /// <summary>
        /// Adds a tile to MapTiles in one of three forms: a finish tile with the map's cached coin
        /// image when isWin, an enemy when isMonster (isWin takes precedence if both are set), or a
        /// plain coin tile otherwise. The images are created here but added to the board by
        /// SetupGame.
        /// </summary>
        private void AddBlock(int x, int y, int width, int height, bool isWin, bool isMonster, int imgIndex)
        {
            if (isWin)
            {
                m_Map.MapTiles.Add(new MapData.Tile()
                {
                    TileImage = new Image()
                    {
                        Source = m_Map.CachedCoin1, // Same Image every Tile Use same reference
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start,
                        Aspect = Aspect.Fill
                    },
                    X = x,
                    Y = y,
                    Width = width,
                    Height = height,
                    IsBlocked = false,
                    IsFinish = true
                });
            }
            else if (isMonster)
            {
                ImageSource imgSource;

                // Each index resolves to the same enemy image here; DefaultImage keeps it so that
                // a launch in HandleEnemies can restore it.
                if (imgIndex == 1)
                {
                    imgSource = ImageHandler.GetImage(ImageHandler.Images.enemy_spiky, ImageHandler.ImageType.Graphics);
                }
                else if (imgIndex == 2)
                {
                    imgSource = ImageHandler.GetImage(ImageHandler.Images.enemy_spiky, ImageHandler.ImageType.Graphics);
                }
                else if (imgIndex == 3)
                {
                    imgSource = ImageHandler.GetImage(ImageHandler.Images.enemy_spiky, ImageHandler.ImageType.Graphics);
                }
                else if (imgIndex == 4)
                {
                    imgSource = ImageHandler.GetImage(ImageHandler.Images.enemy_spiky, ImageHandler.ImageType.Graphics);
                }
                else if (imgIndex == 5)
                {
                    imgSource = ImageHandler.GetImage(ImageHandler.Images.enemy_spiky, ImageHandler.ImageType.Graphics);
                }
                else if (imgIndex == 6)
                {
                    imgSource = ImageHandler.GetImage(ImageHandler.Images.enemy_spiky, ImageHandler.ImageType.Graphics);
                }
                else
                {
                    imgSource = ImageHandler.GetImage(ImageHandler.Images.enemy_spiky, ImageHandler.ImageType.Graphics);
                }

                // The speed set here is random and is replaced by the difficulty's speed whenever
                // HandleEnemies launches the tile.
                m_Map.MapTiles.Add(new MapData.Tile()
                {
                    TileImage = new Image()
                    {
                        Source = imgSource,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start,
                        Aspect = Aspect.Fill
                    },
                    X = x,
                    Y = y,
                    Width = width,
                    Height = height,
                    DefaultImage = imgSource,
                    IsBlocked = false,
                    IsFinish = false,
                    IsEnemy = isMonster,
                    IsHit = false,
                    EnemySpeed = Globals.RandomNumber(2, 4),
                });
            }
            else
            {
                ImageSource imgSource;

                // Both choices give the coin image.
                if (Globals.RandomNumber(1, 2) == 1)
                {
                    imgSource = ImageHandler.GetImage(ImageHandler.Images.coin, ImageHandler.ImageType.Graphics);
                }
                else
                {
                    imgSource = ImageHandler.GetImage(ImageHandler.Images.coin, ImageHandler.ImageType.Graphics);
                }

                m_Map.MapTiles.Add(new MapData.Tile()
                {
                    TileImage = new Image
                    {
                        Source = imgSource,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start,
                        Aspect = Aspect.Fill
                    },
                    X = x,
                    Y = y,
                    Width = width,
                    Height = height,
                });
            }
        }

        /// <summary>
        /// Places the 3-wide projectile at the player's horizontal centre and mid height; with
        /// PlayerWidth = 10 it starts at X + 4 and covers X + 4 to X + 6. It is then shown and
        /// marked moving, so HandleArrows moves it from the next frame, and m_ArrowStarted stays
        /// true until the shot ends.
        /// </summary>
        private void ShootArrow()
        {
            m_Arrow.Y = m_Player.Y + (m_Map.PlayerHeight / 2);
            m_Arrow.X = m_Player.X + (m_Map.PlayerWidth / 2) - 1;
            m_Arrow.TileImage.Margin = new Thickness(m_Arrow.X * m_Map.TileSize, m_Arrow.Y * m_Map.TileSizeY, m_Arrow.TileImage.Margin.Right, m_Arrow.TileImage.Margin.Bottom);
            m_Arrow.TileImage.IsVisible = true;
            m_Arrow.TileImage.Opacity = 1;
            m_Arrow.IsMoving = true;
            Sound.PlaySound(Sound.SoundsMP3.laser_shot3);
        }
    }
}
