/*
 * Runs a timed shooting minigame in which the player slides a character along the floor and fires
 * a single projectile upward at enemies crossing the board, needing five hits before the countdown
 * reaches zero. A difficulty button calls BeginGame, which builds the board in SetupGame, sizes it
 * in RenderGameObjects, picks a time limit and starts GameLoop. After a three-second countdown the
 * loop posts a tick to the main thread about every 52 ms. Each tick applies falling and sideways
 * movement, animation, the projectile, the enemies and the labels, then checks for a win or a
 * loss. The move buttons only set SideWays, which the next tick applies, and the shoot button
 * fires once enemy handling is idle. m_Finished, set by StartPlayerWon or StartPlayerLost, stops
 * the loop and leads four seconds later to GameFinished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolnoNix.Classes;
using SolnoNix.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static SolnoNix.Classes.MinigameMapHandler;
using static SolnoNix.Classes.Sound;
using static SolnoNix.Classes.MinigameHandler;
using static SolnoNix.Classes.ImageHandler;
using static SolnoNix.PageHandler;

namespace SolnoNix.MiniGames
{
    public partial class Arrows : ContentPage
    {
        /// <summary>
        /// True only once the hit target was reached; GameFinished reads it to choose between the
        /// won and lost events.
        /// </summary>
        private bool m_Won;
        /// <summary>
        /// Set first thing by StartPlayerWon or StartPlayerLost; it stops GameLoop and makes any
        /// later win or loss call return at once.
        /// </summary>
        private bool m_Finished;
        /// <summary>
        /// 0, 1 or 2 from the easy, normal and hard buttons; it picks the time range in BeginGame
        /// and the enemy settings in HandleEnemies, and is cast to Difficulty for the drink setup.
        /// </summary>
        private int m_Difficult;
        private int m_Hit;
        /// <summary>
        /// Counted each time the projectile reaches the top of the board without a hit.
        /// </summary>
        private int m_Missed;
        private int m_HitsNeeded;
        /// <summary>
        /// Counted each time HandleEnemies launches an enemy.
        /// </summary>
        private int m_Flying;
        private GamePlayer m_Player;
        private MapData m_Map;
        /// <summary>
        /// Stays true after the first OnAppearing, so later appearances keep the running game
        /// instead of recreating m_Player and m_Map.
        /// </summary>
        private bool m_OnPage;
        /// <summary>
        /// OnSizeAllocated compares each new integer size with the previous one and redraws only
        /// when it changed.
        /// </summary>
        private int m_CurrentWidth;
        private int m_CurrentHeight;
        private int m_PreviousWidth;
        private int m_PreviousHeight;
        /// <summary>
        /// Makes the first loop tick place the player images once, even before any movement.
        /// </summary>
        private bool m_UpdatedOnce;
        /// <summary>
        /// Loop ticks since the last whole second was added to ElapsedTime; 20 ticks count as one
        /// second.
        /// </summary>
        private int m_TimeCounter;
        /// <summary>
        /// Starts at -1 so the first UpdateText sees a change from 0 hits and draws the score.
        /// </summary>
        private int m_PrevHit;
        private int m_RefreshScore;
        /// <summary>
        /// False until SetupGame has created the controllers and player images; OnSizeAllocated
        /// does nothing before then.
        /// </summary>
        private bool m_IsSetUp;
        /// <summary>
        /// Time of the last accepted start press; DateTime.MinValue at first, so the first press is
        /// never blocked.
        /// </summary>
        private DateTime m_LastStart;
        /// <summary>
        /// True while HandleEnemies walks the enemies; Shoot_Pressed waits for it to turn false
        /// before firing.
        /// </summary>
        private bool m_IsHandlingEnemies;
        /// <summary>
        /// Set when the countdown ends; shots are refused until then.
        /// </summary>
        private bool m_Started;
        /// <summary>
        /// The single projectile, reused for every shot; it also sits in MapTiles, so
        /// RenderGameObjects sizes and places it with the other tiles.
        /// </summary>
        private MapData.Tile m_Arrow;
        /// <summary>
        /// Set when a shot is requested and cleared when the projectile hits or leaves the board,
        /// so presses during the wait before ShootArrow do not queue a second shot.
        /// </summary>
        private bool m_ArrowStarted;

        /// <summary>
        /// Returning true marks the back press as handled, so the page is not popped and the exit
        /// page opens instead.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Globals.StartExitPage();
            return true;
        }

        /// <summary>
        /// Builds the 3 by 3 projectile tile, wires the three difficulty buttons and loads the page
        /// images.
        /// </summary>
        public Arrows()
        {
            // Five hits win a round at every difficulty.
            m_HitsNeeded = 5;
            m_PrevHit = -1;
            // The projectile starts invisible and not moving; ShootArrow shows it and later ticks
            // hide it again through opacity.
            m_Arrow = new MapData.Tile() { TileImage = new Image() { Source = GetImage(Images.skelly_bomb, ImageType.Graphics), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, Aspect = Aspect.AspectFit, IsVisible = false}, Width = 3, Height = 3, IsArrow = true, IsMoving = false };
            InitializeComponent();
            ImgStart.Released += Start_Released;
            ImgStartX2.Released += StartX2_Released;
            ImgStartX3.Released += StartX3_Released;
            if (!Globals.IsHighGFX())
            {
                ImgBackground.Source = GetImage(Images.Background, ImageType.GUI);
            }
            ImgPage.Source = GetImage(Images.gui_page, ImageType.GUI);
            ImgHeader.Source = GetImage(Images.header_spaceships, ImageType.GUI);
            ImgStart.Source = GetImage(Images.btn_easy, ImageType.Buttons);
            ImgStartX2.Source = GetImage(Images.btn_normal, ImageType.Buttons);
            ImgStartX3.Source = GetImage(Images.btn_hard, ImageType.Buttons);
            ImgBoard.Source = GetImage(Images.bkg_alien, ImageType.Backgrounds);
            ImgName.Source = GetImage(Images.name_panel, ImageType.GUI);
            ImgScreen.Source = GetImage(Images.screen_space2, ImageType.Graphics);
            ImgScreenHelp.Source = GetImage(Images.screen_space, ImageType.Graphics);
            NavigationPage.SetHasNavigationBar(this, false);
            LblStart.FontSize = CFont.GetFontSize(CFont.F_Size.Items);
        }

        protected override void OnAppearing()
        {
            // Only the first appearance resets the round.
            if (m_OnPage)
            {
                return;
            }

            m_OnPage = true;
            try
            {
                PlaySound(SoundsMP3.bkg_space);
                ImgBoard.Source = GetImage(Images.bkg_alien, ImageType.Backgrounds);
                m_Finished = false;
                LblName.Text = MinigameHandler.CurrentPlayer.Name;
                m_Player = new GamePlayer();
                m_Map = new MapData();
                m_Map.LblScore.Text = "";
                m_Map.MapTiles = new List<MapData.Tile>();
                // Hides the easy button once the current player's finished-games list holds this
                // game's name more than Globals.HardModeCount times, leaving only normal and hard.
                if (MinigameHandler.CurrentPlayer.GamesFinished.Where(x => x == Map.ETileType.Arrows.ToString()).Count() > Globals.HardModeCount)
                {
                    ImgStart.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                Globals.Log("Arrows.OnAppearing() " + ex);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            try
            {
                // Nothing happens until BeginGame has set m_IsSetUp, because the elements resized
                // here are created in SetupGame.
                if (!m_IsSetUp)
                {
                    return;
                }
                m_CurrentWidth = (int)width; m_CurrentHeight = (int)height;
                // Sizes are truncated first, so 800.4 and then 800.7 both give 800 and cause no
                // redraw.
                if (m_CurrentWidth == m_PreviousWidth && m_CurrentHeight == m_PreviousHeight) { return; }
                m_PreviousWidth = m_CurrentWidth; m_PreviousHeight = m_CurrentHeight;
                // The floored size is kept globally; HandleEnemies compares enemy positions with
                // GAME_WIDTH and RenderGameObjects passes it to GetControllerSize.
                Globals.GAME_WIDTH = Math.Floor(width); Globals.GAME_HEIGHT = Math.Floor(height);

                // Redraws only when every element RenderGameObjects resizes exists.
                if (m_Player != null && m_Player.PlayerStand != null && m_Map != null && m_Map.ControllerShoot != null && m_Map.ControllerLeft != null && m_Map.ControllerRight != null && m_Map.ImageScore0 != null && m_Map.ImgTimer != null)
                    RenderGameObjects();
            }
            catch (Exception ex)
            {
                Globals.Log("Arrows.OnSizeAllocated() " + ex);
            }
        }

        /// <summary>
        /// Builds the board for a round: seven enemy tiles, the five player poses, the controllers
        /// and the projectile are added to the panels and the controller events are hooked. It runs
        /// before RenderGameObjects, which gives every element its size and position.
        /// </summary>
        private void SetupGame()
        {
            // Left and right share one horizontal panel at the bottom left; the shoot button gets
            // its own grid at the bottom right.
            var controllerLeftPanel = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.End };
            m_Map.ControllerLeft.Pressed += Left_Pressed;
            m_Map.ControllerLeft.Released += Left_Released;
            controllerLeftPanel.Children.Add(new Grid { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.End, Children = { m_Map.ControllerLeft } });
            controllerLeftPanel.Children.Add(new Grid { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.End, Children = { m_Map.ControllerRight } });
            m_Map.ControllerRight.Pressed += Right_Pressed;
            m_Map.ControllerRight.Released += Right_Released;

            // Seven enemies with image indexes 1 to 7, all parked at X = Max_X; HandleEnemies sets
            // their real size, side and height when it launches one.
            AddBlock(m_Map.Max_X, 2, 20, 15, false, true, 1);
            AddBlock(m_Map.Max_X, 2, 20, 15, false, true, 2);
            AddBlock(m_Map.Max_X, 2, 20, 15, false, true, 3);
            AddBlock(m_Map.Max_X, 2, 20, 15, false, true, 4);
            AddBlock(m_Map.Max_X, 2, 20, 15, false, true, 5);
            AddBlock(m_Map.Max_X, 2, 20, 15, false, true, 6);
            AddBlock(m_Map.Max_X, 2, 20, 15, false, true, 7);

            foreach (var tile in m_Map.MapTiles)
            {
                PnlGameBoard.Children.Add(tile.TileImage);
            }
            PnlGameBoard.Children.Add(m_Map.TimeComponent);
            PnlGameBoard.Children.Add(m_Map.StartingGrid);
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
            var controlShootPanel = new Grid { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.End, Children = { m_Map.ControllerShoot } };
            PnlBase.Children.Add(controlShootPanel);
            m_Map.ControllerShoot.Pressed += Shoot_Pressed;

            // The shoot button plays no click sound of its own; ShootArrow plays the laser sound
            // instead.
            m_Map.ControllerShoot.UseSound = false;

            PnlBase.Children.Add(controllerLeftPanel);

            m_Arrow.TileImage.WidthRequest = m_Arrow.Width * m_Map.TileSize;
            m_Arrow.TileImage.HeightRequest = m_Arrow.Height * m_Map.TileSizeY;
            m_Arrow.Y = m_Player.Y;
            // The projectile joins MapTiles after the enemies, so the moving-tile count in
            // HandleEnemies also sees it while it flies.
            m_Map.MapTiles.Add(m_Arrow);
            PnlGameBoard.Children.Add(m_Arrow.TileImage);
        }

        /// <summary>
        /// Runs off the main thread: shows 3, 2, 1 and SHOOT! one second apart, then ticks until
        /// m_Finished or Globals.Exited. Every UI change is posted to the main thread through
        /// Device.BeginInvokeOnMainThread.
        /// </summary>
        private async void GameLoop()
        {
            // Cleared during the countdown so shots are refused.
            m_Started = false;
            await Task.Factory.StartNew(async () =>
            {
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
                    m_Map.StartingTimer("SHOOT!", true);
                });
                await Task.Delay(1000);
                Device.BeginInvokeOnMainThread(() =>
                {
                    m_Map.StartingTimer("", false);
                    m_Player.PlayerAnim(PlayerGFX.Standing);
                });

                // From here on Shoot_Pressed accepts presses.
                m_Started = true;
                while (!m_Finished && !Globals.Exited)
                {
                    try
                    {
                        if (m_Finished || Globals.Exited)
                        {
                            return;
                        }
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                // Checked again inside the callback because it runs some time
                                // after it was posted, and a win or loss may have been set in
                                // between.
                                if (m_Finished || Globals.Exited)
                                {
                                    return;
                                }
                                HandleGravity(); //player fall
                                // The first tick pushes the player's start position to all pose
                                // images.
                                if (!m_UpdatedOnce)
                                {
                                    HandlePlayerUpdate();
                                    m_UpdatedOnce = true;
                                }
                                HandlePlayerAnimation();
                                HandleArrows();
                                HandleEnemies();
                                UpdateText();
                                m_TimeCounter++;
                                if (m_Finished || Globals.Exited)
                                {
                                    return;
                                }
                                // Hits are checked before time, so a fifth hit on the tick the
                                // time runs out still wins; returning ends this callback and
                                // m_Finished stops the loop.
                                if (m_Hit >= (m_HitsNeeded))
                                {
                                    UpdateText();
                                    StartPlayerWon();
                                    return;
                                }
                                // Example: with Time 15 the loss comes when ElapsedTime reaches
                                // 15, after about 300 ticks.
                                if (m_Map.ElapsedTime >= m_Map.Time)
                                {
                                    UpdateText();
                                    StartPlayerLost();
                                    return;
                                }

                                // 20 ticks at 52 ms or more each make one counted second of about
                                // 1.04 s or longer.
                                if (m_TimeCounter >= 20)
                                {
                                    m_Map.ElapsedTime += 1;
                                    m_TimeCounter = 0;
                                }
                            }
                            catch (Exception ex)
                            {
                                Globals.Log("Arrows.GameLoop() " + ex);
                            }
                        });
                        if (m_Finished || Globals.Exited)
                        {
                            return;
                        }
                        // Posting does not wait for the callback, so this delay alone sets the
                        // pace of at most about 19 ticks per second.
                        await Task.Delay(52);
                    }
                    catch (Exception ex)
                    {
                        Globals.Log("Arrows.GameLoop() outer " + ex);
                    }
                }

                // A last refresh of the time and score labels after the loop ends.
                Device.BeginInvokeOnMainThread(UpdateText);
            });
        }

        /// <summary>
        /// Shows the seconds left, for example Time 15 minus ElapsedTime 4 shows 11. The score
        /// image is redrawn once per new hit count: the next call records m_PrevHit
        /// and resets the refresh counter.
        /// </summary>
        private void UpdateText()
        {
            m_Map.LblScore.Text = (m_Map.Time - m_Map.ElapsedTime).ToString();
            if (m_Hit != m_PrevHit)
            {
                if (m_RefreshScore < 1)
                {
                    m_Map.UpdateScore(m_Hit);
                    m_RefreshScore++;
                }
                else
                {
                    m_PrevHit = m_Hit;
                    m_RefreshScore = 0;
                }
            }
        }

        /// <summary>
        /// Moves a flying projectile three tiles up per tick. At the top (Y at or below 0) it
        /// counts a miss, returns to the player's middle height, turns transparent and clears both
        /// shot flags so the next press can fire; fired from Y 30, for example, it gets there after
        /// 10 ticks.
        /// </summary>
        private void HandleArrows()
        {
            if (!m_Arrow.IsMoving)
            {
                return;
            }
            m_Arrow.Y -= 3;
            if (m_Arrow.Y <= 0)
            {
                m_Missed++;
                m_Arrow.IsMoving = false;
                m_ArrowStarted = false;
                m_Arrow.TileImage.Opacity = 0;
                m_Arrow.Y = m_Player.Y + (m_Map.PlayerHeight / 2);
                m_Arrow.TileImage.Margin = new Thickness(m_Arrow.X * m_Map.TileSize, m_Arrow.Y * m_Map.TileSizeY, m_Arrow.TileImage.Margin.Right, m_Arrow.TileImage.Margin.Bottom);
            }
            // Tile coordinates become pixels: X 42 with TileSize 8 gives a left margin of 336.
            m_Arrow.TileImage.Margin = new Thickness(m_Arrow.X * m_Map.TileSize, m_Arrow.Y * m_Map.TileSizeY, m_Arrow.TileImage.Margin.Right, m_Arrow.TileImage.Margin.Bottom);
        }

        /// <summary>
        /// Sets m_Finished before anything else so the loop stops and later calls return, sets up
        /// the winner drinks for the current difficulty and shows the win text on the main thread.
        /// GameFinished follows four seconds later so the result stays visible.
        /// </summary>
        private async void StartPlayerWon()
        {
            if (m_Finished)
            {
                return; //already won, skip
            }
            m_Finished = true;
            PlaySound(SoundsMP3.won);
            WonWithAssign = true;
            MinigameHandler.SetupWinnerDrinks((Difficulty)m_Difficult);
            Device.BeginInvokeOnMainThread(() =>
            {
                m_Won = true;
                ImgWinLose.IsVisible = true;
                ImgWinLose.Source = GetImage(Images.text_win, ImageType.Graphics);
                m_Player.Gravity = GravityType.None;
            });
            // The wait runs off the main thread; GameFinished is posted back because it changes
            // the page.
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
        /// Same flow as StartPlayerWon for a loss; it also shows the drink word and count at the
        /// bottom and switches to the dead pose.
        /// </summary>
        private async void StartPlayerLost()
        {
            if (m_Finished)
            {
                return; //already lost, skip
            }
            m_Finished = true;
            PlaySound(SoundsMP3.lost);
            MinigameHandler.SetupLooserDrinks((Difficulty)m_Difficult);
            Device.BeginInvokeOnMainThread(() =>
            {
                m_Won = false;
                ImgWinLose.IsVisible = true;
                ImgWinLose.Source = GetImage(Images.text_lose, ImageType.Graphics);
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
        /// Applies vertical and sideways movement once per tick. Falling moves the player down one
        /// tile per tick until the top reaches Max_Y - PlayerHeight; a player placed at Max_Y by
        /// RenderGameObjects is already past that line, so the first Falling tick snaps it up to
        /// the floor and ends the fall.
        /// </summary>
        private void HandleGravity()
        {
            switch (m_Player.Gravity)
            {
                case GravityType.Falling:
                    if (m_Player.Y >= (m_Map.Max_Y - m_Map.PlayerHeight))
                    {
                        m_Player.Gravity = GravityType.None;
                        HandlePlayerUpdate();
                        m_Player.Y = m_Map.Max_Y - m_Map.PlayerHeight;
                    }
                    else
                    {
                        m_Player.Y++;
                    }
                    break;
            }
            // While a move button is held the player moves 3 tiles per tick, held between 0 and
            // Max_X - PlayerWidth, and every step repositions the images.
            switch (m_Player.SideWays)
            {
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
                    if (m_Player.X >= (m_Map.Max_X - m_Map.PlayerWidth))
                    {
                        m_Player.X = m_Map.Max_X - m_Map.PlayerWidth;
                    }
                    else
                    {
                        m_Player.X += 3;
                    }
                    HandlePlayerUpdate();
                    break;
            }
        }

        /// <summary>
        /// Moves all five pose images to the same pixel spot, tile position times tile size, so
        /// swapping the visible pose does not jump; X 40 with TileSize 8 gives 320. It returns
        /// early when the standing image's margin already equals the target.
        /// </summary>
        private void HandlePlayerUpdate()
        {
            if ((m_Player.X * m_Map.TileSize) == m_Player.PlayerStand.Margin.Left
                && (m_Player.Y * m_Map.TileSizeY) == m_Player.PlayerStand.Margin.Top)
                return;
            var x = m_Player.X * m_Map.TileSize;
            var y = m_Player.Y * m_Map.TileSizeY;
            m_Player.PlayerStand.TranslateTo(x, y, Globals.AnimationSpeed, Globals.AnimationType);
            m_Player.PlayerDead.TranslateTo(x, y, Globals.AnimationSpeed, Globals.AnimationType);
            m_Player.PlayerHit.TranslateTo(x, y, Globals.AnimationSpeed, Globals.AnimationType);
            m_Player.PlayerWalk.TranslateTo(x, y, Globals.AnimationSpeed, Globals.AnimationType);
            m_Player.PlayerWalk2.TranslateTo(x, y, Globals.AnimationSpeed, Globals.AnimationType);
        }

        /// <summary>
        /// Only runs when the player is not falling. Each 3-tile step flips whether X is odd, and
        /// each flip adds one to IsStandingCounter, so while walking the pose is set on every third
        /// tick: odd X sets walking, even X sets standing, then the counter resets. Standing still
        /// keeps the parity, so the counter does not move.
        /// </summary>
        private void HandlePlayerAnimation()
        {
            if (m_Player.Gravity != GravityType.None)
            {
                return;
            }
            if (Globals.IsOdd(m_Player.X))
            {
                if (m_Player.IsStanding)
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
                if (!m_Player.IsStanding)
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

        /// <summary>
        /// Recomputes every size from the current game screen on the main thread. TileSize is the
        /// board width over Max_X and TileSizeY the height over Max_Y; 800 px over 100 columns
        /// gives 8 px per tile, and every image size and margin is a tile count times these.
        /// </summary>
        private void RenderGameObjects()
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        var size = GetGameScreenSize();
                        var width = size.Item1;
                        var height = size.Item2;
                        m_Map.BoardHeight = height;
                        m_Map.BoardWidth = width;
                        m_Map.TileSize = width / (double)m_Map.Max_X;
                        m_Map.TileSizeY = height / (double)m_Map.Max_Y;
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
                        // Both score sizes are taken from the width, not the height.
                        var coinSize = width / m_Map.ScoreSizeX;
                        var coinSizeY = width / m_Map.ScoreSizeY;
                        m_Map.ImageScore0.WidthRequest = coinSize;
                        m_Map.ImageScore0.HeightRequest = coinSizeY;
                        m_Map.ImageScore1.WidthRequest = coinSize;
                        m_Map.ImageScore1.HeightRequest = coinSizeY;
                        m_Map.ImageScore2.WidthRequest = coinSize;
                        m_Map.ImageScore2.HeightRequest = coinSizeY;
                        m_Map.ImageScore3.WidthRequest = coinSize;
                        m_Map.ImageScore3.HeightRequest = coinSizeY;
                        m_Map.ImageScore4.WidthRequest = coinSize;
                        m_Map.ImageScore4.HeightRequest = coinSizeY;
                        m_Map.ImageScore5.WidthRequest = coinSize;
                        m_Map.ImageScore5.HeightRequest = coinSizeY;
                        // Controllers are squares of width / controllerSize, with left and right 5
                        // px taller; the timer image uses coinSizeY on both sides.
                        var controllerSize = GetControllerSize(Globals.GAME_WIDTH, Globals.GAME_HEIGHT);
                        m_Map.ControllerSize = controllerSize;
                        m_Map.ControllerShoot.WidthRequest = width / controllerSize;
                        m_Map.ControllerShoot.HeightRequest = width / controllerSize;
                        m_Map.ControllerLeft.WidthRequest = width / controllerSize;
                        m_Map.ControllerLeft.HeightRequest = width / controllerSize + 5;
                        m_Map.ControllerRight.WidthRequest = width / controllerSize;
                        m_Map.ControllerRight.HeightRequest = width / controllerSize + 5;
                        m_Map.ImgTimer.WidthRequest = coinSizeY;
                        m_Map.ImgTimer.HeightRequest = coinSizeY;
                        // Each tile gets a fresh margin from its tile coordinates, with right and
                        // bottom cleared.
                        foreach (var tile in m_Map.MapTiles)
                        {
                            tile.TileImage.Margin = new Thickness(tile.X * m_Map.TileSize, tile.Y * m_Map.TileSizeY, 0, 0);
                            tile.TileImage.WidthRequest = tile.Width * m_Map.TileSize;
                            tile.TileImage.HeightRequest = tile.Height * m_Map.TileSizeY;
                        }
                        // A new round starts the player at PlayerStartPosition on row Max_Y, from
                        // where HandleGravity settles it; clearing the flag keeps later resizes
                        // from moving the player back.
                        if (m_Map.IsFirstStartup)
                        {
                            m_Player.X = m_Map.PlayerStartPosition;
                            m_Player.Y = m_Map.Max_Y;
                            m_Map.IsFirstStartup = false;
                        }
                        HandlePlayerUpdate();
                    }
                    catch (Exception ex)
                    {
                        Globals.Log("Arrows.RenderGameObjects() " + ex);
                    }
                });
            }
            catch (Exception ex)
            {
                Globals.Log("Arrows.RenderGameObjects() outer " + ex);
            }
            
        }

        /// <summary>
        /// Each tick picks settings by difficulty, may launch idle enemies, retires those that left
        /// the board, moves the rest and tests them against the projectile. For difficulty 0, 1 and
        /// 2 the settings are at most 3 moving tiles, a launch chance of 1 in 55, 52 or 50 per idle
        /// enemy per tick, speed arguments 2-5, 2-6 or 3-7 and size arguments 6-11, 5-10 or 4-8.
        /// </summary>
        private void HandleEnemies()
        {
            var eTotal = 6;
            var eNewChance = 10;
            var eSpeedMin = 2;
            var eSpeedMax = 4;
            var eSizeMin = 6;
            var eSizeMax = 15;
            if (m_Difficult == 2)
            {
                eTotal = 3;
                eNewChance = 50;
                eSpeedMin = 3;
                eSpeedMax = 7;
                eSizeMin = 4;
                eSizeMax = 8;
            }
            else if (m_Difficult == 1)
            {
                eTotal = 3;
                eNewChance = 52;
                eSpeedMin = 2;
                eSpeedMax = 6;
                eSizeMin = 5;
                eSizeMax = 10;
            }
            else
            {
                eTotal = 3;
                eNewChance = 55;
                eSpeedMin = 2;
                eSpeedMax = 5;
                eSizeMin = 6;
                eSizeMax = 11;
            }

            // Shoot_Pressed polls this flag and fires only once it is false again.
            m_IsHandlingEnemies = true;
            foreach (var enemy in m_Map.MapTiles.Where(x => x.IsEnemy))
            {

                if (!enemy.IsMoving)
                {
                    // The count runs over all of MapTiles, so a flying projectile takes one of the
                    // eTotal places.
                    if (m_Map.MapTiles.Where(ene => ene.IsMoving).Count() < eTotal)
                    {
                        if (Globals.RandomNumber(1, eNewChance) == 1)
                        {
                            // Direction 0 enters at Max_X - 5 and flies left; any other value
                            // enters at 0, mirrored with RotationY 180, and flies right.
                            enemy.Direction = Globals.RandomNumber(0, 1);
                            enemy.EnemySpeed = Globals.RandomNumber(eSpeedMin, eSpeedMax);
                            // Restores the enemy picture in case its last flight ended as an
                            // explosion.
                            enemy.TileImage.Source = enemy.DefaultImage;
                            enemy.IsMoving = true;
                            enemy.IsHit = false;
                            m_Flying++;
                            if (enemy.Direction == 0)
                            {
                                enemy.TileImage.RotationY = 0;
                                enemy.X = m_Map.Max_X - 5;
                            }
                            else
                            {
                                enemy.TileImage.RotationY = 180;
                                enemy.X = 0;
                            }
                            enemy.Y = Globals.RandomNumber(3, 25);                            
                            // Width is the size plus half of it, truncated: size 7 gives half 3,
                            // so the enemy is 10 tiles wide and 7 high.
                            var eSize = Globals.RandomNumber(eSizeMin, eSizeMax);
                            var eHalfSize = (int)((double)eSize * 0.5f);
                            enemy.Width = eSize + eHalfSize;
                            enemy.Height = eSize;
                            enemy.TileImage.WidthRequest = (eSize + eHalfSize) * m_Map.TileSize;
                            enemy.TileImage.HeightRequest = eSize * m_Map.TileSizeY;
                            enemy.TileImage.IsVisible = true;
                            enemy.TileImage.Margin = new Thickness(enemy.X * m_Map.TileSize, enemy.Y * m_Map.TileSizeY, enemy.TileImage.Margin.Right, enemy.TileImage.Margin.Bottom);
                        }
                    }
                }

                // Uses the margin from the previous move, so an enemy is retired on the tick after
                // it passed the left edge or GAME_WIDTH; it is hidden, stopped and parked at Max_X
                // until launched again.
                if (enemy.TileImage.Margin.Left <= 0 && enemy.Direction == 0)
                {
                    enemy.X = m_Map.Max_X;
                    enemy.TileImage.IsVisible = false;
                    enemy.IsMoving = false;
                }
                else if (enemy.TileImage.Margin.Left >= Globals.GAME_WIDTH && enemy.Direction == 1)
                {
                    enemy.X = m_Map.Max_X;
                    enemy.TileImage.IsVisible = false;
                    enemy.IsMoving = false;
                }

                if (enemy.IsMoving)
                {
                    if (enemy.Direction == 0)
                    {
                        enemy.X -= enemy.EnemySpeed;
                    }
                    else
                    {
                        enemy.X += enemy.EnemySpeed;
                    }
                    enemy.TileImage.Margin = new Thickness(enemy.X * m_Map.TileSize, enemy.Y * m_Map.TileSizeY, enemy.TileImage.Margin.Right, enemy.TileImage.Margin.Bottom);
                    if (m_Arrow.IsMoving)
                    {
                        // Width and Height are assigned after Right and Bottom and decide the
                        // final size, so each rectangle is its image's position plus its rendered
                        // size.
                        var arrowRect = new Rectangle { Left = m_Arrow.TileImage.Margin.Left, Top = m_Arrow.TileImage.Margin.Top, Bottom = m_Arrow.TileImage.Margin.Bottom, Right = m_Arrow.TileImage.Margin.Right, Width = m_Arrow.TileImage.Width, Height = m_Arrow.TileImage.Height };
                        // The enemy box moves its left and top edges in by one tile and keeps its
                        // right and bottom edges, giving a target smaller than the picture.
                        var enemyRect = new Rectangle { Left = enemy.TileImage.Margin.Left + m_Map.TileSize, Top = enemy.TileImage.Margin.Top + m_Map.TileSizeY, Bottom = enemy.TileImage.Margin.Bottom, Right = enemy.TileImage.Margin.Right, Width = enemy.TileImage.Width - m_Map.TileSize, Height = enemy.TileImage.Height - m_Map.TileSizeY };
                        // IsHit keeps an exploded enemy, which flies on, from scoring again; only
                        // a new launch clears it.
                        if (arrowRect.IntersectsWith(enemyRect) && !enemy.IsHit)
                        {
                            if (Globals.RandomNumber(1, 2) == 1)
                            {
                                enemy.TileImage.Source = GetImage(Images.explosion01, ImageType.Graphics);
                            }
                            else
                            {
                                enemy.TileImage.Source = GetImage(Images.explosion02, ImageType.Graphics);
                            }
                            // The projectile returns under the player, hidden, and both shot flags
                            // are cleared so a new shot can be fired.
                            m_Arrow.Y = m_Player.Y + (m_Map.PlayerHeight / 2);
                            m_Arrow.TileImage.Margin = new Thickness(m_Arrow.X * m_Map.TileSize, m_Arrow.Y * m_Map.TileSizeY, m_Arrow.TileImage.Margin.Right, m_Arrow.TileImage.Margin.Bottom);
                            m_Arrow.IsMoving = false;
                            m_ArrowStarted = false;
                            m_Arrow.TileImage.Opacity = 0;

                            if (enemy.IsHit == false)
                            {
                                m_Hit++;
                                PlaySound(SoundsMP3.crash);
                            }
                            enemy.IsHit = true;
                        }
                    }
                }

            }
            m_IsHandlingEnemies = false;
        }

        /// <summary>
        /// Hides the page and raises the won or lost event based on m_Won, which StartPlayerWon or
        /// StartPlayerLost set before their four-second wait.
        /// </summary>
        private void GameFinished()
        {
            HidePage("Arrows.GameFinished()");
            if (m_Won)
            {
                RaiseMiniGameWon();
                return;
            }
            RaiseMiniGameLost();
        }

        private void Start_Released(object sender, EventArgs e)
        {
            // A press within three seconds of the last accepted one is ignored, so a double tap
            // cannot start two rounds.
            if (m_LastStart.AddSeconds(3) > DateTime.Now)
            {
                return;
            }
            m_LastStart = DateTime.Now;
            // The easy, normal and hard buttons set difficulty 0, 1 and 2.
            m_Difficult = 0;
            BeginGame();
        }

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
        /// Starts a round: the player is set to fall, the start panel gives way to the board,
        /// SetupGame builds it while m_IsSetUp is false so OnSizeAllocated stays out, and
        /// RenderGameObjects sizes it. The time limit comes from RandomNumber(15, 20), (14, 18) or
        /// (13, 16) for difficulty 0, 1 or 2, and GameLoop starts without being awaited.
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
                // Sets the None pose; GameLoop switches to standing after the countdown.
                m_Player.PlayerAnim(PlayerGFX.None);

                if (m_Difficult == 2)
                {
                    m_Map.Time = Globals.RandomNumber(13, 16);
                }
                else if (m_Difficult == 1)
                {
                    m_Map.Time = Globals.RandomNumber(14, 18);
                }
                else
                {
                    m_Map.Time = Globals.RandomNumber(15, 20);
                }
                GameLoop();
            }
            catch (Exception ex)
            {
                Globals.Log("Arrows.BeginGame() " + ex);
            }
        }

        private async void Shoot_Pressed(object sender, EventArgs e)
        {
            try
            {
                // A press is refused while the projectile flies or a shot is already pending.
                if (m_Arrow.IsMoving || m_ArrowStarted)
                {
                    return;
                }
                if (!m_Started)
                {
                    return;
                }
                // Set before the wait so a second press during it is refused.
                m_ArrowStarted = true;
                await Task.Factory.StartNew(async () =>
                {
                    // Waits off the main thread in 20 ms steps until HandleEnemies is not running,
                    // then fires on the main thread.
                    while (m_IsHandlingEnemies)
                    {
                        await Task.Delay(20);
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ShootArrow();
                    });
                });
            }
            catch (Exception ex)
            {
                Globals.Log("Arrows.Shoot_Pressed() outer " + ex);
            }
        }

        /// <summary>
        /// Mirrors all five poses to face left with RotationY 180 and starts moving left;
        /// HandleGravity moves the player while SideWays stays set.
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
                Globals.Log("Arrows.Left_Pressed() outer " + ex);
            }
        }

        /// <summary>
        /// Releasing either button stops sideways movement, even if the other one is still held.
        /// </summary>
        private void Left_Released(object sender, EventArgs e)
        {
            try
            {
                m_Player.SideWays = SideWaysType.None;
            }
            catch (Exception ex)
            {
                Globals.Log("Arrows.Left_Released() outer " + ex);
            }
        }

        /// <summary>
        /// RotationY 0 turns all five poses back to face right.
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
                Globals.Log("Arrows.Right_Pressed() outer " + ex);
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
                Globals.Log("Arrows.Right_Released() outer " + ex);
            }
        }

        /// <summary>
        /// Adds one tile to MapTiles. isWin makes a finish tile with the coin image. isMonster
        /// makes an enemy whose picture comes from imgIndex, with 1 to 6 picking fixed pictures and
        /// any other value the ufo; it is stored as DefaultImage so HandleEnemies can restore it
        /// after an explosion. Otherwise a plain tile with the bomb picture is added.
        /// </summary>
        private void AddBlock(int x, int y, int width, int height, bool isWin, bool isMonster, int imgIndex)
        {
            if (isWin)
            {
                m_Map.MapTiles.Add(new MapData.Tile { TileImage = new Image { Source = m_Map.CachedCoin1, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, Aspect = Aspect.Fill }, X = x, Y = y, Width = width, Height = height, IsBlocked = false, IsFinish = true });
            }
            else if (isMonster)
            {
                ImageSource img;
                if(imgIndex == 1)
                {
                    img = GetImage(Images.ship1, ImageType.Graphics);
                }
                else if (imgIndex == 2)
                {
                    img = GetImage(Images.ship2, ImageType.Graphics);
                }
                else if (imgIndex == 3)
                {
                    img = GetImage(Images.ship3, ImageType.Graphics);
                }
                else if (imgIndex == 4)
                {
                    img = GetImage(Images.ufo_1, ImageType.Graphics);
                }
                else if (imgIndex == 5)
                {
                    img = GetImage(Images.ship1, ImageType.Graphics);
                }
                else if (imgIndex == 6)
                {
                    img = GetImage(Images.ship3, ImageType.Graphics);
                }
                else
                {
                    img = GetImage(Images.ufo_1, ImageType.Graphics);
                }
                // The speed set here is replaced by HandleEnemies on each launch.
                m_Map.MapTiles.Add(new MapData.Tile { TileImage = new Image { Source = img, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, Aspect = Aspect.Fill },  X = x, Y = y, Width = width, Height = height, DefaultImage = img, IsBlocked = false, IsFinish = false, IsEnemy = isMonster, IsHit = false, EnemySpeed = Globals.RandomNumber(2, 4) });
            }
            else
            {
                ImageSource imgBomb;
                if (Globals.RandomNumber(1,2) == 1 )
                {
                    imgBomb = GetImage(Images.skelly_bomb, ImageType.Graphics);                   
                }
                else
                {
                    imgBomb = GetImage(Images.skelly_bomb, ImageType.Graphics);
                }
                m_Map.MapTiles.Add(new MapData.Tile { TileImage = new Image { Source = imgBomb, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, Aspect = Aspect.Fill }, X = x, Y = y, Width = width, Height = height });
            }
        }

        /// <summary>
        /// Launches from the player's middle. X is the player's X plus half the player width minus
        /// 1, so player X 40 with width 6 gives 42, and the 3-wide projectile spans 42 to 45,
        /// centred on 43 like the player; Y is halfway down the player.
        /// </summary>
        private void ShootArrow()
        {
            m_Arrow.Y = m_Player.Y + (m_Map.PlayerHeight / 2);
            m_Arrow.X = m_Player.X + (m_Map.PlayerWidth / 2) - 1;
            m_Arrow.TileImage.Margin = new Thickness(m_Arrow.X * m_Map.TileSize, m_Arrow.Y * m_Map.TileSizeY, m_Arrow.TileImage.Margin.Right, m_Arrow.TileImage.Margin.Bottom);
            m_Arrow.TileImage.IsVisible = true;
            m_Arrow.TileImage.Opacity = 1;
            m_Arrow.IsMoving = true;
            PlaySound(SoundsMP3.laser_shot3);
        }
    }
}
