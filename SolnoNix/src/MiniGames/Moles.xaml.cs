/*
 * Runs a whack-a-mole round on fifteen holes, five columns by three rows, where moles must be
 * tapped and rabbits left alone. A start button sets the difficulty. BeginGame then builds the
 * tiles through SetupGame, lays them out with RenderGameObjects and starts GameLoop, whose
 * background loop posts one tick to the main thread every waitTime milliseconds. Each tick
 * HandleEnemies spawns and animates tiles, and UpdateText pushes the miss count. The round ends in
 * StartPlayerLost once m_Hit reaches m_HitsNeeded, or in StartPlayerWon once the elapsed seconds
 * reach m_Map.Time. Taps arrive through Enemy_Pressed, which shares the per-tile flags and m_Hit
 * with HandleEnemies on the main thread, and after a four-second result screen GameFinished hides
 * the page and raises the won or lost event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using SolnoNix.Classes;
using SolnoNix.Controls;
using Xamarin.Forms;
using static System.Math;
using static SolnoNix.Classes.MinigameHandler;
using static SolnoNix.Classes.MinigameMapHandler;
using static SolnoNix.Classes.Sound;

namespace SolnoNix.MiniGames
{
    public partial class Moles : ContentPage
    {
        /// <summary>
        /// Frames are loaded once per page instance. AddEnemy seeds every hole with m_Mole0,
        /// m_Mole1, m_Mole2 and m_Empty, while HandleEnemies fetches its spawn frames through
        /// ImageHandler directly.
        /// </summary>
        private readonly ImageSource m_Mole0 = ImageHandler.GetImage(ImageHandler.Images.mole_0, ImageHandler.ImageType.Graphics);
        private readonly ImageSource m_Mole1 = ImageHandler.GetImage(ImageHandler.Images.mole_1, ImageHandler.ImageType.Graphics);
        private readonly ImageSource m_Mole2 = ImageHandler.GetImage(ImageHandler.Images.mole_2, ImageHandler.ImageType.Graphics);
        private readonly ImageSource m_Mole4 = ImageHandler.GetImage(ImageHandler.Images.mole_4, ImageHandler.ImageType.Graphics);

        private readonly ImageSource m_MoleMad1 = ImageHandler.GetImage(ImageHandler.Images.mole_mad_1, ImageHandler.ImageType.Graphics);
        private readonly ImageSource m_MoleMad2 = ImageHandler.GetImage(ImageHandler.Images.mole_mad_2, ImageHandler.ImageType.Graphics);
        private readonly ImageSource m_MoleMad3 = ImageHandler.GetImage(ImageHandler.Images.mole_mad_3, ImageHandler.ImageType.Graphics);

        private readonly ImageSource m_Bunny1 = ImageHandler.GetImage(ImageHandler.Images.bunny_1, ImageHandler.ImageType.Graphics);
        private readonly ImageSource m_Bunny2 = ImageHandler.GetImage(ImageHandler.Images.bunny_2, ImageHandler.ImageType.Graphics);
        private readonly ImageSource m_Bunny4 = ImageHandler.GetImage(ImageHandler.Images.bunny_4, ImageHandler.ImageType.Graphics);

        private readonly ImageSource m_BunnyHurt1 = ImageHandler.GetImage(ImageHandler.Images.bunny_hurt_1, ImageHandler.ImageType.Graphics);
        private readonly ImageSource m_BunnyHurt2 = ImageHandler.GetImage(ImageHandler.Images.bunny_hurt_2, ImageHandler.ImageType.Graphics);
        private readonly ImageSource m_BunnyHurt3 = ImageHandler.GetImage(ImageHandler.Images.bunny_hurt_3, ImageHandler.ImageType.Graphics);

        private readonly ImageSource m_Empty = ImageHandler.GetImage(ImageHandler.Images.empty, ImageHandler.ImageType.Graphics);

        private readonly ImageSource m_MoleHurt1 = ImageHandler.GetImage(ImageHandler.Images.mole_hurt_1, ImageHandler.ImageType.Graphics);
        private readonly ImageSource m_MoleHurt2 = ImageHandler.GetImage(ImageHandler.Images.mole_hurt_2, ImageHandler.ImageType.Graphics);
        private readonly ImageSource m_MoleHurt3 = ImageHandler.GetImage(ImageHandler.Images.mole_hurt_3, ImageHandler.ImageType.Graphics);

        /// <summary>
        /// Number of misses that ends the round. A tapped rabbit, a press on a sinking mole and a
        /// mole that stays up too long each add one to m_Hit, and reaching this count calls
        /// StartPlayerLost.
        /// </summary>
        private readonly int m_HitsNeeded = 3;
        private int m_PrevHit = -1; //used to refresh score only when different
        // ------------------------------------------

        // ------------------------------------------
        public Moles()
        {
            // The start buttons are wired before any map exists, so a round can only begin after
            // OnAppearing has created m_Map.
            InitializeComponent();

            ImgStart.Released += Start_Released;
            ImgStartX2.Released += StartX2_Released;
            ImgStartX3.Released += StartX3_Released;

            // Only the low-graphics path assigns a background source here.
            if (!Globals.IsHighGFX())
            {
                ImgBackground.Source = ImageHandler.GetImage(ImageHandler.Images.Background, ImageHandler.ImageType.GUI);
            }

            ImgPage.Source = ImageHandler.GetImage(ImageHandler.Images.gui_page, ImageHandler.ImageType.GUI);
            ImgHeader.Source = ImageHandler.GetImage(ImageHandler.Images.header_moles, ImageHandler.ImageType.GUI);

            ImgStart.Source = ImageHandler.GetImage(ImageHandler.Images.btn_easy, ImageHandler.ImageType.Buttons);
            ImgStartX2.Source = ImageHandler.GetImage(ImageHandler.Images.btn_normal, ImageHandler.ImageType.Buttons);
            ImgStartX3.Source = ImageHandler.GetImage(ImageHandler.Images.btn_hard, ImageHandler.ImageType.Buttons);

            ImgBoard.Source = ImageHandler.GetImage(ImageHandler.Images.bkg_moles, ImageHandler.ImageType.Backgrounds);
            ImgName.Source = ImageHandler.GetImage(ImageHandler.Images.name_panel, ImageHandler.ImageType.GUI);

            ImgScreen.Source = ImageHandler.GetImage(ImageHandler.Images.screen_mole, ImageHandler.ImageType.Graphics);
            ImgScreen2.Source = ImageHandler.GetImage(ImageHandler.Images.screen_mole2, ImageHandler.ImageType.Graphics);

            NavigationPage.SetHasNavigationBar(this, false);

            LblStart.FontSize = CFont.GetFontSize(CFont.F_Size.Items);

            // Background and board are passive pictures, so their press effect and click sound are
            // turned off; presses meant for holes go to each tile's hit box instead.
            ImgBackground.UseClickEffect = false;
            ImgBackground.UseSound = false;
            ImgBoard.UseClickEffect = false;
            ImgBoard.UseSound = false;
        }
        // ------------------------------------------

        // ------------------------------------------
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so the page stays where it is and
            // the exit page handles leaving.
            Globals.StartExitPage();
            return true;
        }
        // ------------------------------------------

        // ------------------------------------------
        protected override void OnAppearing()
        {
            // m_OnPage makes this body run only on the first appearance; later appearances keep
            // the running map and state instead of resetting them.
            if (m_OnPage)
                return;
            m_OnPage = true;

            try
            {
                PlaySound(SoundsMP3.bkg_jungle);

                // m_Finished is cleared so that GameLoop's while condition lets the loop run once
                // a round starts.
                m_Finished = false;
                LblName.Text = CurrentPlayer.Name;

                // create new map
                m_Map = new MapData();

                m_Map.ImageScore0.IsVisible = true;

                // The board is 43 units wide. Hole columns start at 4, 12, 20, 28 and 36 and are 4
                // units wide, so the last one ends at 40. RenderGameObjects divides the board
                // width by this value: for example, 860 px gives 20 px per unit.
                m_Map.Max_X = 43;

                m_Map.LblScore.TextColor = Color.Black;

                if (!Globals.IsTesting)
                {
                    // Outside testing the label starts as the seconds left; in testing GameLoop
                    // makes it count elapsed seconds up instead.
                    m_Map.LblScore.Text = (m_Map.Time - m_Map.ElapsedTime).ToString();
                }
                m_Map.MapTiles = new List<MapData.Tile>();

                // A player who has finished this game more than Globals.HardModeCount times loses
                // the easy option, while normal and hard stay available.
                if (CurrentPlayer.GamesFinished.Where(x => x == Map.ETileType.Moles.ToString()).Count() > Globals.HardModeCount)
                {
                    ImgStart.IsVisible = false;
                }
            }

            catch (Exception ex)
            {
                Globals.Log("Moles.OnAppearing() ex: " + ex);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            try
            {
                // Size changes before BeginGame has set up the tiles are ignored, because
                // RenderGameObjects lays out the tiles that SetupGame adds.
                if (!m_IsSetUp)
                    return;

                m_CurrentWidth = (int)width;
                m_CurrentHeight = (int)height;

                // Repeated calls with the same integer size do nothing, so only real size changes,
                // such as after the application resumes, trigger a relayout.
                if (m_CurrentWidth == m_PreviousWidth && m_CurrentHeight == m_PreviousHeight)
                    return;
                m_PreviousWidth = m_CurrentWidth;
                m_PreviousHeight = m_CurrentHeight;

                Globals.GAME_WIDTH = Floor(width);
                Globals.GAME_HEIGHT = Floor(height);

                if (m_Map != null)
                {
                    // Relayout runs only when the map and its timer image exist, since
                    // RenderGameObjects sizes ImgTimer directly.
                    if (m_Map.ImgTimer != null)
                    {
                        RenderGameObjects();
                    }
                }
            }

            catch (Exception ex)
            {
                Globals.Log("Moles.OnSizeAllocated() ex: " + ex);
            }
        }
        // ------------------------------------------

        #region Game Setup

        // ------------------------------------------
        private void SetupGame()
        {
            // The whole setup is posted to the main thread, where every tile view is created and
            // added to the board.
            Device.BeginInvokeOnMainThread(() =>
            {
                m_Map.ImageScore0.Source = ImageHandler.GetImage(ImageHandler.Images.score_0_3, ImageHandler.ImageType.Graphics);
                m_Map.ImageScore1.Source = ImageHandler.GetImage(ImageHandler.Images.score_1_3, ImageHandler.ImageType.Graphics);
                m_Map.ImageScore2.Source = ImageHandler.GetImage(ImageHandler.Images.score_2_3, ImageHandler.ImageType.Graphics);
                m_Map.ImageScore3.Source = ImageHandler.GetImage(ImageHandler.Images.score_3_3, ImageHandler.ImageType.Graphics);

                PnlGameBoard.Children.Add(m_Map.TimeComponent);

                // Five columns times three rows give fifteen holes. X steps by 8 from 4 to 36 and
                // Y steps by 5 from 3 to 13, in board units.
                for (int X = 0; X <= 4; X++)
                {
                    for (int Y = 0; Y <= 2; Y++)
                    {
                        AddEnemy(4 + (X * 8), 3 + (Y * 5));
                    }
                }

                // The four views of each tile are added in this order so that the hit box comes
                // last and stacks above the picture and both animation frames. It is also the only
                // one of the four not marked InputTransparent, so presses reach it.
                foreach (MapData.Tile T in m_Map.MapTiles)
                {
                    PnlGameBoard.Children.Add(T.TileImage);
                    PnlGameBoard.Children.Add(T.TileEnemy1);
                    PnlGameBoard.Children.Add(T.TileEnemy2);
                    PnlGameBoard.Children.Add(T.TileHitBox);
                }

                // StartingGrid is added after every tile, so the countdown overlay stacks above
                // the holes.
                PnlGameBoard.Children.Add(m_Map.StartingGrid);
            });
        }

        /// <summary>
        /// Creates one hole at board position (X, Y), 4 by 4 units, with a static picture, two
        /// animation frames hidden at opacity 0 and an empty hit box that receives presses. All
        /// views share the ClassId "Ene" followed by X and Y, e.g. "Ene43" for X=4, Y=3. For the
        /// fifteen positions SetupGame uses, all fifteen ids differ, which is how Enemy_Pressed
        /// finds the right tile.
        /// </summary>
        private void AddEnemy(int X, int Y)
        {
            MapData.Tile T = new MapData.Tile()
            {
                TileImage = new Image() { Source = m_Mole0, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, Aspect = Aspect.Fill, InputTransparent = true, Opacity = 1 },
                X = X,
                Y = Y,
                Width = 4,
                Height = 4,
                IsBlocked = false,
                IsFinish = false,
                IsEnemy = true,
                EnemySpeed = Globals.RandomNumber(0, 2),
                TileEnemy1 = new ImageEx() { Source = m_Mole1, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, Aspect = Aspect.Fill, Opacity = 0, InputTransparent = true, ClassId = "Ene" + X + Y },
                TileEnemy2 = new ImageEx() { Source = m_Mole2, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, Aspect = Aspect.Fill, Opacity = 0, InputTransparent = true, ClassId = "Ene" + X + Y },
                TileHitBox = new ImageEx() { Source = m_Empty, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, Aspect = Aspect.Fill, ClassId = "Ene" + X + Y }
            };

            m_Map.MapTiles.Add(T);

            // Only the hit box gets the handler, so the sender Enemy_Pressed casts is this
            // ImageEx.
            T.TileHitBox.Pressed += Enemy_Pressed;
        }

        /// <summary>
        /// Maps a press to its tile by comparing the hit box's ClassId with the tile picture's
        /// ClassId, which HandleEnemies rewrites together on each spawn. A rabbit ("Fri" prefix)
        /// counts a miss, and a mole still rising or idling (Direction 0) is a good hit with no
        /// penalty. Any other match, such as a mole already sinking, counts a miss. IsHit makes
        /// each outcome happen once per appearance, and the loop stops at the first match.
        /// </summary>
        private void Enemy_Pressed(object sender, EventArgs e)
        {
            ImageEx btn = (ImageEx)sender;

            foreach (MapData.Tile _T in m_Map.MapTiles)
            {
                // This test comes before the Direction test, so a rabbit costs a miss whether it
                // is coming up or going down.
                if (btn.ClassId.Contains("Fri") && btn.ClassId == _T.TileImage.ClassId)
                {
                    if (!_T.IsHit)
                    {
                        m_Hit++;
                        PlaySound(SoundsWAV.wrong);
                        _T.IsHit = true;
                        // Direction 1 sends the tile into the hit branch of HandleEnemies on its
                        // next step, where IsHit selects the hurt animation instead of a plain
                        // retreat.
                        _T.Direction = 1;
                    }
                    break;
                }
                else if (btn.ClassId == _T.TileImage.ClassId && _T.Direction == 0)
                {
                    if (!_T.IsHit)
                    {
                        PlaySound(SoundsWAV.coin2);
                        _T.IsHit = true;
                        _T.Direction = 1;
                    }
                    break;
                }
                else if (btn.ClassId == _T.TileImage.ClassId)
                {
                    if (!_T.IsHit)
                    {
                        m_Hit++;
                        PlaySound(SoundsWAV.wrong);
                        _T.IsHit = true;
                        _T.Direction = 1;
                    }
                    break;
                }
            }
        }

        #endregion

        #region Score

        /// <summary>
        /// Each change in m_Hit is pushed to the display. The first tick after a change calls
        /// UpdateScore, and the next tick pushes it again and records it in m_PrevHit, so a miss
        /// between the two ticks is shown too. This is why m_PrevHit starts at -1 and why the loss
        /// path calls UpdateText a second time.
        /// </summary>
        private void UpdateText()
        {
            if (m_Hit != m_PrevHit)
            {
                if (m_RefreshScore >= 1)
                {
                    m_Map.UpdateScore(m_Hit);
                    m_PrevHit = m_Hit;
                    m_RefreshScore = 0;
                }

                else
                {
                    m_Map.UpdateScore(m_Hit);
                    m_RefreshScore += 1;
                }
            }
        }
        #endregion

        #region Game Loop
        /// <summary>
        /// Plays a four-second countdown on the starting overlay, then starts a background loop
        /// that posts one game tick to the main thread and waits waitTime milliseconds before the
        /// next. The lambda given to Task.Factory.StartNew is async, so the awaited task completes
        /// at the lambda's first await. GameLoop therefore returns while the loop keeps running
        /// until m_Finished or Globals.Exited is set.
        /// </summary>
        private async void GameLoop()
        {
            Device.BeginInvokeOnMainThread(() => { m_Map.StartingTimer("3", true); });
            await Task.Delay(1000);

            Device.BeginInvokeOnMainThread(() => { m_Map.StartingTimer("2", true); });
            await Task.Delay(1000);

            Device.BeginInvokeOnMainThread(() => { m_Map.StartingTimer("1", true); });
            await Task.Delay(1000);

            Device.BeginInvokeOnMainThread(() => { m_Map.StartingTimer("HIT THE MOLES!", true); });
            await Task.Delay(1000);

            Device.BeginInvokeOnMainThread(() => { m_Map.StartingTimer("", false); });

            await Task.Factory.StartNew(async () =>
            {
                // Starting tick length in ms: easy 200, normal 180, hard 160. Each tick reassigns
                // it on the main thread as time passes, and the loop reads it for its next delay.
                int waitTime = 200;

                if (m_Difficult == 2)
                {
                    waitTime = 160;
                }

                else if (m_Difficult == 1)
                {
                    waitTime = 180;
                }

                // Create a new stopwatch timer
                Stopwatch Time = Stopwatch.StartNew();

                // The flags are checked here on the background thread and again inside each posted
                // tick, because ticks already queued may run after the round has ended.
                while (!m_Finished && !Globals.Exited)
                {
                    try
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                if (m_Finished || Globals.Exited)
                                    return;
                                HandleEnemies();
                                UpdateText();


                                // Loss is checked before the time limit, so a final miss in the
                                // same tick as the last second still loses.
                                if (m_Hit >= m_HitsNeeded)
                                {
                                    UpdateText();
                                    Time.Stop();
                                    StartPlayerLost();
                                    return;
                                }

                                if (m_Finished || Globals.Exited)
                                    return;

                                // Testing mode has no time limit. The label counts elapsed seconds
                                // up, the round ends only on the final miss, and HandleHighscore
                                // later stores the elapsed seconds.
                                if (Globals.IsTesting)
                                {
                                    m_Map.ElapsedTime = (int)(Time.ElapsedMilliseconds / 1000);
                                    // The label is rewritten only when the whole-second count
                                    // changes, not on every tick.
                                    if (m_PrevElapsedTime != m_Map.ElapsedTime)
                                    {
                                        m_PrevElapsedTime = m_Map.ElapsedTime;
                                        m_Map.LblScore.Text = m_Map.ElapsedTime.ToString();
                                    }
                                }

                                else
                                {
                                    m_Map.ElapsedTime = (int)(Time.ElapsedMilliseconds / 1000);
                                    if (m_PrevElapsedTime != m_Map.ElapsedTime)
                                    {
                                        m_PrevElapsedTime = m_Map.ElapsedTime;
                                        m_Map.LblScore.Text = (m_Map.Time - m_Map.ElapsedTime).ToString();
                                    }

                                    // Reaching m_Map.Time seconds wins. For example, with Time 25,
                                    // the first tick that sees 25 whole seconds elapsed calls
                                    // StartPlayerWon.
                                    if (m_Map.ElapsedTime >= m_Map.Time)
                                    {
                                        Time.Stop();
                                        StartPlayerWon();
                                        return;
                                    }
                                }
                                // The tick shortens as elapsed seconds pass 10, 20, 30, 40, 50, 60
                                // and 80, with the highest passed threshold deciding; e.g. hard at
                                // 35 s uses 130 ms. A timed round draws Time from 20 to at most 40
                                // and returns above on reaching it, so the tiers above 40 only
                                // come into play in testing mode.
                                if (m_Difficult == 2)
                                {
                                    if (m_Map.ElapsedTime > 80)
                                    {
                                        waitTime = 90;
                                    }

                                    else if (m_Map.ElapsedTime > 60)
                                    {
                                        waitTime = 100;
                                    }

                                    else if (m_Map.ElapsedTime > 50)
                                    {
                                        waitTime = 110;
                                    }

                                    else if (m_Map.ElapsedTime > 40)
                                    {
                                        waitTime = 120;
                                    }

                                    else if (m_Map.ElapsedTime > 30)
                                    {
                                        waitTime = 130;
                                    }

                                    else if (m_Map.ElapsedTime > 20)
                                    {
                                        waitTime = 140;
                                    }

                                    else if (m_Map.ElapsedTime > 10)
                                    {
                                        waitTime = 150;
                                    }
                                }

                                else if (m_Difficult == 1)
                                {
                                    if (m_Map.ElapsedTime > 80)
                                    {
                                        waitTime = 110;
                                    }
                                    else if (m_Map.ElapsedTime > 60)
                                    {
                                        waitTime = 120;
                                    }
                                    else if (m_Map.ElapsedTime > 50)
                                    {
                                        waitTime = 130;
                                    }
                                    else if (m_Map.ElapsedTime > 40)
                                    {
                                        waitTime = 140;
                                    }
                                    else if (m_Map.ElapsedTime > 30)
                                    {
                                        waitTime = 150;
                                    }
                                    else if (m_Map.ElapsedTime > 20)
                                    {
                                        waitTime = 160;
                                    }
                                    else if (m_Map.ElapsedTime > 10)
                                    {
                                        waitTime = 170;
                                    }
                                }
                                else
                                {
                                    if (m_Map.ElapsedTime > 80)
                                    {
                                        waitTime = 120;
                                    }
                                    else if (m_Map.ElapsedTime > 60)
                                    {
                                        waitTime = 140;
                                    }
                                    else if (m_Map.ElapsedTime > 50)
                                    {
                                        waitTime = 150;
                                    }
                                    else if (m_Map.ElapsedTime > 40)
                                    {
                                        waitTime = 160;
                                    }
                                    else if (m_Map.ElapsedTime > 30)
                                    {
                                        waitTime = 170;
                                    }
                                    else if (m_Map.ElapsedTime > 20)
                                    {
                                        waitTime = 180;
                                    }
                                    else if (m_Map.ElapsedTime > 10)
                                    {
                                        waitTime = 190;
                                    }
                                }
                            }

                            catch (Exception ex)
                            {
                                Globals.Log("Moles.GameLoop() ex: " + ex);
                            }
                        });

                        if (m_Finished || Globals.Exited)
                            break;

                        // This reads the waitTime left by the ticks that have already run on the
                        // main thread, so a change made by a tick still in the queue applies to a
                        // later delay.
                        await Task.Delay(waitTime);
                    }

                    catch (Exception ex)
                    {
                        Globals.Log("Moles.GameLoop() outer ex: " + ex);
                    }
                }
            });

        }

        /// <summary>
        /// Performs one game step over every tile. Idle tiles may spawn as a mole or rabbit, and
        /// moving tiles advance their animation on every second call, tracked in EnemyMoveCounter.
        /// MaxMovingEnemies caps how many tiles are up at once, and a tile spawns only when
        /// RandomNumber(1, Odds) returns 1. The defaults 12 and 20 are always replaced by one
        /// branch: hard allows all 15 holes up at once and uses the smallest Odds, 24 against 27
        /// and 29.
        /// </summary>
        private void HandleEnemies()
        {
            int MaxMovingEnemies = 12;
            int Odds = 20;

            if(m_Difficult == 2)
            {
                MaxMovingEnemies = 15;
                Odds = 24;
            }
            else if (m_Difficult == 1)
            {
                MaxMovingEnemies = 14;
                Odds = 27;
            }
            else
            {
                MaxMovingEnemies = 13;
                Odds = 29;
            }
            foreach (MapData.Tile T in m_Map.MapTiles)
            {
                if (!T.IsMoving)
                {
                    // if there aren't too many enemies out
                    if (m_Map.MapTiles.Where(ene => ene.IsMoving).Count() < MaxMovingEnemies)
                    {
                        if (Globals.RandomNumber(1, Odds) == 1)
                        {
                            // Spawning resets every counter and flag so nothing carries over from
                            // the tile's previous appearance. Direction 0 marks the tile as rising
                            // or idling, which Enemy_Pressed treats as hittable.
                            T.IsMoving = true;
                            T.Direction = 0;
                            T.EnemyMadCounter = 0;
                            T.EnemyAnimationIndex = 0;
                            T.FriendlyAnimationIndex = 0;
                            T.EnemyMoveCounter = 0;
                            T.IsHit = false;

                            T.TileEnemy1.Opacity = 1;

                            // iType 1 or 2 makes a mole, and any other value makes a rabbit.
                            int iType = Globals.RandomNumber(1, 3);

                            // Enemies that aren't friendly
                            if (iType == 1 || iType == 2)
                            {
                                // Enemy_Pressed reads the "Ene" or "Fri" prefix on the hit box and
                                // picture to tell a mole from a rabbit, so both ids are rewritten
                                // on every spawn.
                                T.TileHitBox.ClassId = "Ene" + T.X.ToString() + T.Y.ToString();
                                T.TileImage.ClassId = "Ene" + T.X.ToString() + T.Y.ToString();
                                T.TileEnemy1.ClassId = "Ene" + T.X.ToString() + T.Y.ToString();
                                T.TileEnemy1.Source = ImageHandler.GetImage(ImageHandler.Images.mole_1, ImageHandler.ImageType.Graphics);
                                T.IsEnemy = true;
                                T.IsFriendly = false;
                                T.ShowEnemyAnim(MapData.Tile.EnemyAnim.Anim1);
                            }
                            else // rabbit
                            {
                                T.TileHitBox.ClassId = "Fri" + T.X.ToString() + T.Y.ToString();
                                T.TileImage.ClassId = "Fri" + T.X.ToString() + T.Y.ToString();
                                T.TileEnemy1.ClassId = "Fri" + T.X.ToString() + T.Y.ToString();

                                // StyleId records on both frames which rabbit image was chosen:
                                // "1" goes with bunny_brown_1 and "2" with bunny_1.
                                if (Globals.RandomNumber(1, 2) == 1)
                                {
                                    T.TileEnemy1.Source = ImageHandler.GetImage(ImageHandler.Images.bunny_brown_1, ImageHandler.ImageType.Graphics);
                                    T.TileEnemy1.StyleId = "1";
                                    T.TileEnemy2.StyleId = "1";
                                }

                                else
                                {
                                    T.TileEnemy1.StyleId = "2";
                                    T.TileEnemy2.StyleId = "2";
                                    T.TileEnemy1.Source = ImageHandler.GetImage(ImageHandler.Images.bunny_1, ImageHandler.ImageType.Graphics);
                                }

                                T.IsEnemy = false;
                                T.IsFriendly = true;
                                T.ShowFriendlyAnim(MapData.Tile.FriendlyAnim.Anim1);
                            }
                        }
                    }
                }
                // This check comes right after the spawn block, so a tile spawned in this pass
                // also takes its first counter step now. The counter goes 0, 1, 2, acts when above
                // 1, then drops to 0 and is bumped back to 1. The first step therefore comes two
                // ticks after the spawn tick and then every second tick, which at 200 ms ticks is
                // one step per 400 ms.
                if (T.IsMoving)
                {
                    if (T.IsEnemy)
                    {
                        if (T.EnemyMoveCounter > 1)
                        {
                            // idiling
                            if (T.Direction == 0)
                            {
                                if (T.EnemyAnimationIndex <= 5)
                                {
                                    T.EnemyAnimationIndex += 1;
                                    if (T.EnemyAnimationIndex >= 5)
                                    {
                                        T.EnemyAnimationIndex = 5;
                                    }
                                    if (T.EnemyAnimationIndex == 5)
                                    {
                                        T.EnemyMadCounter += 1;

                                        if (T.EnemyMadCounter > 2)
                                        {
                                            m_Hit += 1;
                                            PlaySound(SoundsWAV.wrong);
                                            T.Direction = 1;
                                            T.EnemyMadCounter = 0;
                                        }
                                    }

                                    T.ShowEnemyAnim((MapData.Tile.EnemyAnim)T.EnemyAnimationIndex);
                                }
                            }
                            // hit
                            else
                            {
                                // A tapped mole advances one frame per step only once its index is
                                // 6 or more, and resets once the index passes 8. Below 6, each
                                // step shows AnimHurt1 and leaves the index as it is.
                                if (T.IsHit)
                                {
                                    if (T.EnemyAnimationIndex >= 6)
                                    {
                                        T.EnemyAnimationIndex += 1;
                                        T.ShowEnemyAnim((MapData.Tile.EnemyAnim)T.EnemyAnimationIndex);

                                        if (T.EnemyAnimationIndex > 8)
                                        {
                                            // Clearing IsEnemy and IsMoving frees the hole for a
                                            // new spawn on a later pass and removes it from the
                                            // MaxMovingEnemies count.
                                            T.ResetEnemyAnims();
                                            T.IsEnemy = false;
                                            T.IsHit = false;
                                            T.IsMoving = false;
                                        }
                                    }

                                    else
                                    {
                                        T.ShowEnemyAnim(MapData.Tile.EnemyAnim.AnimHurt1);
                                    }
                                }
                                else
                                {
                                    // An untapped sinking mole steps its index down one frame per
                                    // step, e.g. from 5 to -1 in six steps, and the tile resets
                                    // once the index goes below 0.
                                    if (T.EnemyAnimationIndex >= 0)
                                    {
                                        T.EnemyAnimationIndex -= 1;
                                        T.ShowEnemyAnim((MapData.Tile.EnemyAnim)T.EnemyAnimationIndex);

                                        if (T.EnemyAnimationIndex < 0)
                                        {
                                            T.ResetEnemyAnims();
                                            T.IsEnemy = false;
                                            T.IsMoving = false;
                                        }
                                    }
                                }
                            }

                            T.EnemyMoveCounter = 0;
                        }

                        T.EnemyMoveCounter += 1;
                    }

                    else if (T.IsFriendly)
                    {
                        // Rabbits use the same two-tick stepping as moles but a shorter cycle: the
                        // index rises to 2, and the second step that ends at 2 sends the rabbit
                        // down without adding a miss, so a rabbit left alone costs nothing.
                        if (T.EnemyMoveCounter > 1)
                        {
                            // idiling
                            if (T.Direction == 0)
                            {
                                if (T.FriendlyAnimationIndex <= 2)
                                {
                                    T.FriendlyAnimationIndex += 1;
                                    if (T.FriendlyAnimationIndex >= 2)
                                    {
                                        T.FriendlyAnimationIndex = 2;
                                    }
                                    if (T.FriendlyAnimationIndex == 2)
                                    {
                                        T.EnemyMadCounter += 1;

                                        if (T.EnemyMadCounter > 1)
                                        {
                                            T.Direction = 1;
                                            T.EnemyMadCounter = 0;
                                        }
                                    }
                                    T.ShowFriendlyAnim((MapData.Tile.FriendlyAnim)T.FriendlyAnimationIndex);
                                }
                            }
                            // hit
                            else
                            {
                                // A tapped rabbit, already counted as a miss in Enemy_Pressed,
                                // advances its hurt frames only from index 3 on and resets once
                                // the index passes 5. Below 3 it shows AnimHurt1 and leaves the
                                // index as it is.
                                if (T.IsHit)
                                {
                                    if (T.FriendlyAnimationIndex >= 3)
                                    {
                                        T.FriendlyAnimationIndex += 1;
                                        T.ShowFriendlyAnim((MapData.Tile.FriendlyAnim)T.FriendlyAnimationIndex);

                                        if (T.FriendlyAnimationIndex > 5)
                                        {
                                            T.ResetFriendlyAnims();
                                            T.IsFriendly = false;
                                            T.IsMoving = false;
                                            T.IsHit = false;
                                        }
                                    }

                                    else
                                    {
                                        T.ShowFriendlyAnim(MapData.Tile.FriendlyAnim.AnimHurt1);
                                    }
                                }
                                else
                                {
                                    // An untapped rabbit sinks frame by frame, e.g. from 2 to -1
                                    // in three steps, and resets once the index goes below 0.
                                    if (T.FriendlyAnimationIndex >= 0)
                                    {
                                        T.FriendlyAnimationIndex -= 1;
                                        T.ShowFriendlyAnim((MapData.Tile.FriendlyAnim)T.FriendlyAnimationIndex);

                                        if (T.FriendlyAnimationIndex < 0)
                                        {
                                            T.ResetFriendlyAnims();
                                            T.IsFriendly = false;
                                            T.IsMoving = false;
                                        }
                                    }
                                }
                            }

                            T.EnemyMoveCounter = 0;
                        }

                        T.EnemyMoveCounter += 1;

                    }
                }
            }
        }
        #region win/lose

        /// <summary>
        /// Ends the round as a win, at most once, since the m_Finished guard turns away a second
        /// call from a queued tick. m_Difficult is cast to Difficulty for the drink setup, so 0, 1
        /// and 2 must line up with that enum. m_Won is set inside the posted block, and
        /// GameFinished reads it after the result image has shown for four seconds.
        /// </summary>
        private async void StartPlayerWon()
        {
            if (m_Finished) return;
            m_Finished = true;

            PlaySound(SoundsMP3.won);

            SetupWinnerDrinks((Difficulty)m_Difficult);
            WonWithAssign = true;

            Device.BeginInvokeOnMainThread(() =>
            {
                m_Won = true;
                ImgWinLose.IsVisible = true;
                ImgWinLose.Source = ImageHandler.GetImage(ImageHandler.Images.text_win, ImageHandler.ImageType.Graphics);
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
        // ------------------------------------------

        // ------------------------------------------
        private async void StartPlayerLost()
        {
            // Follows the same flow as StartPlayerWon, but for a loss, and also writes Globals'
            // drink word and count, taken after SetupLooserDrinks, on the overlay's bottom line.
            if (m_Finished)
                return;
            m_Finished = true;

            PlaySound(SoundsMP3.lost);

            SetupLooserDrinks((Difficulty)m_Difficult);

            Device.BeginInvokeOnMainThread(() =>
            {
                m_Won = false;
                ImgWinLose.IsVisible = true;
                ImgWinLose.Source = ImageHandler.GetImage(ImageHandler.Images.text_lose, ImageHandler.ImageType.Graphics);
                m_Map.StartingTimerBottom(Globals.DrinkWord() + " " + Globals.GetDrinks(), true);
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
        // ------------------------------------------

        #region Rendering
        // ------------------------------------------
        private void RenderGameObjects()
        {
            // Sizes every view from the current game screen size. One board unit is the width
            // divided by Max_X across and the height divided by Max_Y down, and each tile's four
            // views get the same margin and size so they stack exactly. E.g. an 860 px wide board
            // with Max_X 43 gives 20 px per unit, so a hole at X=12 starts 240 px from the left
            // and is 80 px wide.
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        int fWidth = GetGameScreenSize().Item1;
                        int fHeight = GetGameScreenSize().Item2;

                        m_Map.BoardHeight = fHeight;
                        m_Map.BoardWidth = fWidth;

                        m_Map.TileSize = (double)fWidth / (double)m_Map.Max_X;
                        m_Map.TileSizeY = (double)(fHeight) / (double)(m_Map.Max_Y);

                        // The board's size request is rebuilt from the unit sizes, which gives
                        // back fWidth and fHeight.
                        PnlGameBoard.WidthRequest = m_Map.TileSize * m_Map.Max_X;
                        PnlGameBoard.HeightRequest = (m_Map.TileSizeY) * m_Map.Max_Y;

                        ImgBoard.WidthRequest = fWidth;
                        ImgBoard.HeightRequest = fHeight;

                        // Both sides of the timer image use fWidth divided by ScoreSizeY, keeping
                        // it square and scaled to the board width.
                        m_Map.ImgTimer.WidthRequest = fWidth / m_Map.ScoreSizeY;
                        m_Map.ImgTimer.HeightRequest = fWidth / m_Map.ScoreSizeY;
                        foreach (MapData.Tile T in m_Map.MapTiles)
                        {
                            var margin = new Thickness(T.X * m_Map.TileSize, T.Y * m_Map.TileSizeY, 0, 0);
                            double width = T.Width * m_Map.TileSize;
                            double height = T.Height * m_Map.TileSizeY;

                            T.TileImage.Margin = margin;
                            T.TileImage.WidthRequest = width;
                            T.TileImage.HeightRequest = height;

                            T.TileEnemy1.Margin = margin;
                            T.TileEnemy1.WidthRequest = width;
                            T.TileEnemy1.HeightRequest = height;
                            T.TileEnemy2.Margin = margin;
                            T.TileEnemy2.WidthRequest = width;
                            T.TileEnemy2.HeightRequest = height;

                            T.TileHitBox.Margin = margin;
                            T.TileHitBox.WidthRequest = width;
                            T.TileHitBox.HeightRequest = height;
                        }

                        // Each score image takes its width from ScoreSizeX and its height from
                        // ScoreSizeY, both divided into the board width, so the images keep their
                        // proportions as the page resizes.
                        m_Map.ImageScore0.WidthRequest = fWidth / m_Map.ScoreSizeX;
                        m_Map.ImageScore0.HeightRequest = fWidth / m_Map.ScoreSizeY;
                        m_Map.ImageScore1.WidthRequest = fWidth / m_Map.ScoreSizeX;
                        m_Map.ImageScore1.HeightRequest = fWidth / m_Map.ScoreSizeY;
                        m_Map.ImageScore2.WidthRequest = fWidth / m_Map.ScoreSizeX;
                        m_Map.ImageScore2.HeightRequest = fWidth / m_Map.ScoreSizeY;
                        m_Map.ImageScore3.WidthRequest = fWidth / m_Map.ScoreSizeX;
                        m_Map.ImageScore3.HeightRequest = fWidth / m_Map.ScoreSizeY;


                        if (m_Map.IsFirstStartup)
                        {
                            m_Map.IsFirstStartup = false;
                        }
                    }

                    catch (Exception ex)
                    {
                        Globals.Log("Moles.RenderGameObjects() ex: " + ex);
                    }
                });
            }

            catch (Exception ex)
            {
                Globals.Log("Moles.RenderGameObjects() outer ex: " + ex);
            }
        }
        #endregion

        // ------------------------------------------
        private void GameFinished()
        {
            // The page is hidden first. HandleHighscore is not awaited, so the result event can be
            // raised before its save finishes.
            PageHandler.HidePage("Moles.GameFinished()");

            HandleHighscore();

            if (m_Won)
                RaiseMiniGameWon();
            else RaiseMiniGameLost();
        }

        /// <summary>
        /// In testing mode only, stores the elapsed seconds as the highscore under the key
        /// "Highscore|" plus the Moles type name, replacing a stored value only when the new one is
        /// larger. The same value goes into the matching GameStatuses entry before the application
        /// properties are saved. The stored value is cast back to int, so it must have been written
        /// as an int, as both writes here do.
        /// </summary>
        private async void HandleHighscore()
        {
            if (Globals.IsTesting)
            {
                try
                {
                    object highscore;
                    Application.Current.Properties.TryGetValue("Highscore" + "|" + Map.ETileType.Moles.ToString(), out highscore);
                    if (highscore != null)
                    {
                        if (m_Map.ElapsedTime > (int)highscore)
                        {
                            Application.Current.Properties["Highscore" + "|" + Map.ETileType.Moles.ToString()] = m_Map.ElapsedTime;
                            GameStatuses.Where(x => x.TileType == Map.ETileType.Moles).FirstOrDefault().Highscore = m_Map.ElapsedTime;
                            await Application.Current.SavePropertiesAsync();
                        }
                    }
                    else
                    {
                        Application.Current.Properties["Highscore" + "|" + Map.ETileType.Moles.ToString()] = m_Map.ElapsedTime;
                        GameStatuses.Where(x => x.TileType == Map.ETileType.Moles).FirstOrDefault().Highscore = m_Map.ElapsedTime;
                        await Application.Current.SavePropertiesAsync();
                    }
                }

                catch (Exception ex)
                {
                    Globals.Log("Moles.GameFinished() Ex: " + ex.ToString());
                }
            }
        }
        // ------------------------------------------
        #endregion
        #region Button Events
        // ------------------------------------------
        private void Start_Released(object sender, EventArgs e)
        {
            // Easy start. Any press within three seconds of the last accepted one is ignored, so a
            // double tap cannot begin two rounds; this includes the first three seconds after the
            // page is created, since m_LastStart starts at construction time.
            if (m_LastStart.AddSeconds(3) > DateTime.Now)
                return;

            m_LastStart = DateTime.Now;

            m_Difficult = 0;
            BeginGame();
        }
        // ------------------------------------------

        // ------------------------------------------
        private void StartX2_Released(object sender, EventArgs e)
        {
            // Normal start, with the same three-second guard, sets m_Difficult to 1.
            if (m_LastStart.AddSeconds(3) > DateTime.Now)
                return;

            m_LastStart = DateTime.Now;

            m_Difficult = 1;
            BeginGame();
        }
        // ------------------------------------------

        // ------------------------------------------
        private void StartX3_Released(object sender, EventArgs e)
        {
            // Hard start, with the same three-second guard, sets m_Difficult to 2.
            if (m_LastStart.AddSeconds(3) > DateTime.Now)
                return;

            m_LastStart = DateTime.Now;

            m_Difficult = 2;
            BeginGame();
        }

        #endregion

        // ------------------------------------------
        private void BeginGame()
        {

            // Round length comes from RandomNumber with a lower bound of 20 and an upper bound of
            // 30, 35 or 40 by difficulty. m_IsSetUp stays false while SetupGame runs, so
            // OnSizeAllocated skips layout until the tiles are set up, and is true afterwards so
            // later size changes relayout. "Loading..." shows on the overlay until GameLoop's
            // countdown replaces it.
            try
            {
                if (m_Difficult == 2)
                {
                    m_Map.Time = Globals.RandomNumber(20, 40);
                }

                else if (m_Difficult == 1)
                {
                    m_Map.Time = Globals.RandomNumber(20, 35);
                }
                else
                {
                    m_Map.Time = Globals.RandomNumber(20, 30);
                }

                PnlBegin.IsVisible = false;
                PnlGameBoard.IsVisible = true;

                // Draw the screen for rendering
                m_IsSetUp = false;
                SetupGame();
                m_IsSetUp = true;
                m_Map.StartingTimer("Loading...", true);

                RenderGameObjects();

                GameLoop();
            }

            catch (Exception ex)
            {
                Globals.Log("Moles.BeginGame() ex: " + ex);
            }
        }

        // ------------------------------------------
        private bool m_Won = false;
        /// <summary>
        /// Set once by StartPlayerWon or StartPlayerLost and cleared in OnAppearing; the background
        /// loop and each queued tick stop when it is true.
        /// </summary>
        private bool m_Finished;
        private int m_Difficult = 0; // 0 = easy, 1 = normal, 2 = hard
        /// <summary>
        /// Created in OnAppearing, so start presses and layout depend on the page having appeared
        /// first.
        /// </summary>
        private MapData m_Map;



        private bool m_OnPage;

        // used for when application resumes and the page resizes
        private int m_CurrentWidth, m_CurrentHeight, m_PreviousWidth, m_PreviousHeight;


        /// <summary>
        /// Misses so far, raised by Enemy_Pressed for wrong presses and by HandleEnemies for moles
        /// left up too long, and compared with m_HitsNeeded on every tick.
        /// </summary>
        private int m_Hit = 0;

        /// <summary>
        /// Counts pushes of the current m_Hit to the display in UpdateText; it is only ever 0 or 1.
        /// </summary>
        private int m_RefreshScore = 0;
        /// <summary>
        /// Last whole-second value written to the score label, so the label changes once per second
        /// instead of on every tick.
        /// </summary>
        private int m_PrevElapsedTime = 0;
        private bool m_IsSetUp = false;

        /// <summary>
        /// Time of the last accepted start press, used by the three-second guard in the start
        /// handlers.
        /// </summary>
        DateTime m_LastStart = DateTime.Now;
        #endregion
    }
}
