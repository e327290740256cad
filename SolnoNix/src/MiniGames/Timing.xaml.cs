/*
 * Runs a three-round timing minigame: the player picks a difficulty, starts a stopwatch and tries
 * to stop it on a shown target time, and after three rounds the summed error decides win or loss.
 * A difficulty button calls BeginGame, which builds the three targets and shows the first; Begin
 * starts GameLoop, which counts on a background task and posts the label updates to the UI thread;
 * Stop records the hit and calls LoadNext. The loop, the stop handler and the result code all
 * coordinate through the shared flags m_Finished and m_StopPressed. Once no target is left,
 * LoadNext shows a summary and sets the outcome, and Finish hands it to MinigameHandler.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using SolnoNix.Classes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolnoNix.MiniGames
{
	public partial class Timing : ContentPage
	{
        /// <summary>
        /// One round: the target time in seconds, whether the player has stopped on it, and the
        /// elapsed seconds when they did.
        /// </summary>
        class GameObject
        {
            public double Time = 4.0;
            public bool Finished = false;
            public double HitTime = 0.0;
        }

        private void Begin_Released(object sender, EventArgs e)
        {
            // Ignores a tap within 0.5 s of the last Begin or Stop, because both handlers share
            // m_LastBegin.
            if(m_LastBegin.AddSeconds(0.5) > DateTime.Now)
            {
                return;
            }

            m_LastBegin = DateTime.Now;

            ImgBegin.IsVisible = false;
            ImgStop.IsVisible = true;
            GameLoop();
        }

        /// <summary>
        /// Handles Pressed rather than Released, so the time is taken at touch-down; a press within
        /// 1 s of Begin is ignored by the shared timestamp.
        /// </summary>
        private void Stop_Pressed(object sender, System.EventArgs e)
        {
            if (m_LastBegin.AddSeconds(1.0) > DateTime.Now)
            {
                return;
            }

            m_LastBegin = DateTime.Now;

            m_TimeStarted.Stop();
            m_Steps++;

            // The current round is the first unfinished target, the same one GameLoop and LoadNext
            // used.
            var curr = GetNextTime();
            curr.Finished = true;
            // Converts milliseconds to seconds, e.g. 2345 ms becomes 2.345, to match the units of
            // Time.
            curr.HitTime = m_TimeStarted.ElapsedMilliseconds/1000.0;
            // Ends GameLoop's while loop and blocks any queued label update from overwriting the
            // text LoadNext writes next.
            m_StopPressed = true;

            ImgStop.IsVisible = false;
            ImgBegin.IsVisible = true;

            // Shows the next target, or the summary once this was the third round.
            LoadNext();
        }

        private List<GameObject> m_Times = new List<GameObject>();
        private Stopwatch m_TimeStarted = new Stopwatch();

        /// <summary>
        /// Called from the UI thread by Begin_Released; the counting runs on a background task so
        /// the page stays responsive.
        /// </summary>
        private async void GameLoop()
        {
            m_StopPressed = false;
            var curr = GetNextTime();

            Device.BeginInvokeOnMainThread(() =>
            {
                PnlGameLoop.IsVisible = true;
            });

            await Task.Factory.StartNew(async () =>
            {
                // A new stopwatch per round, so every round is timed from zero; Stop_Pressed reads
                // this instance.
                m_TimeStarted = Stopwatch.StartNew();

                while (!m_Finished && !Globals.Exited && !m_StopPressed)
                {
                    try
                    {
                        // Label changes have to be made on the main thread, so each tick is posted
                        // there instead of set directly.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                // Checked again because the posted action can run after Stop or
                                // the finish has already changed the label.
                                if (m_Finished || Globals.Exited || m_StopPressed)
                                {
                                    return;
                                }

                                LblTimer.Text = (m_TimeStarted.ElapsedMilliseconds/1000.0).ToString("0.00");
                            }
                            catch (Exception ex)
                            {
                                Globals.Log("Timing.GameLoop() " + ex);
                            }
                            
                        });

                        if (m_Finished || Globals.Exited || m_StopPressed)
                        {
                            break;
                        }

                        // Posts an update roughly every 10 ms; the label shows two decimals.
                        await Task.Delay(10);
                    }
                    catch (Exception ex)
                    {
                        Globals.Log("Timing.GameLoop() outer " + ex);
                    }
                   
                }
            });
        }

        GameResult m_Result = new GameResult();

        /// <summary>
        /// Allowed total error in seconds across all three rounds for hard, normal and easy.
        /// </summary>
        const double m_Hard = 0.25;
        const double m_Normal = 0.5;
        const double m_Easy = 1.0;


        /// <summary>
        /// Wires the board and background touch events and creates the three targets, each drawn by
        /// the Globals random calls in a lower band than the one before, so the rounds run in that
        /// order.
        /// </summary>
        void SetupGame()
        {
            ImgBoard.UseClickEffect = false;
            ImgBoard.Pressed += Target_Pressed;
            ImgBoard.Released += Target_Released;

            ImgBackground.UseClickEffect = false;
            ImgBackground.Pressed += Target_Pressed;
            ImgBackground.Released += Target_Released;
          
            m_Times.Add(new GameObject() { Time = Globals.RandomNumber(3, 4) + Globals.RandomNumberDbl()});
            m_Times.Add(new GameObject() { Time = Globals.RandomNumber(2, 3) + Globals.RandomNumberDbl()});
            m_Times.Add(new GameObject() { Time = Globals.RandomNumber(1, 2) + Globals.RandomNumberDbl()});
        }
        
        private void Target_Pressed(object sender, EventArgs e)
        {
  
        }

        private void Target_Released(object sender, EventArgs e)
        {

        }


        /// <summary>
        /// Returns the first target in list order that has not been stopped yet, or null once every
        /// target is finished.
        /// </summary>
        GameObject GetNextTime()
        {
            return m_Times.Where(s => s.Finished == false).FirstOrDefault();
        }

        /// <summary>
        /// The finish image only acts once a result exists; earlier taps are ignored, and repeated
        /// taps are throttled to one per 0.5 s.
        /// </summary>
        private void Finish_Released(object sender, EventArgs e)
        {
            if(m_LastClick.AddSeconds(0.5) > DateTime.Now)
            {
                return;
            }

            m_LastClick = DateTime.Now;

            if(m_Finished)
            {
                GameFinished();
            }
        }

        class GameResult
        {
            public double Result = 0.0;
            public bool Won = false;
        }

        /// <summary>
        /// Sums the absolute gap between target and hit over all rounds and compares it with the
        /// tolerance for m_Difficult. Example: targets 3.4, 2.7, 1.2 hit at 3.5, 2.5, 1.2 give 0.1
        /// + 0.2 + 0 = 0.3, which wins on easy (1.0) and normal (0.5) but loses on hard (0.25).
        /// </summary>
        GameResult GetResult()
        {
            var res = new GameResult();

            foreach (var curr in m_Times)
            {
                if (curr.Time != curr.HitTime)
                {
                    res.Result += Math.Max(curr.Time, curr.HitTime) - Math.Min(curr.Time, curr.HitTime);
                }
            }

            // 0 is easy, 1 is normal, and any other value falls through to hard.
            if (m_Difficult == 0)
            {
                if (res.Result <= m_Easy)
                {
                    res.Won = true;
                }
                else
                {
                    res.Won = false;
                }
            }
            else if (m_Difficult == 1)
            {
                if (res.Result <= m_Normal)
                {
                    res.Won = true;
                }
                else
                {
                    res.Won = false;
                }
            }
            else
            {
                if (res.Result <= m_Hard)
                {
                    res.Won = true;
                }
                else
                {
                    res.Won = false;
                }
            }

            return res;
        }

        void LoadNext()
        {
            // A null result means all three rounds are done, so the summary branch runs; otherwise
            // the next target is shown.
            var res = GetNextTime();

            if (res == null)
            {
                ImgStop.IsVisible = false;
                ImgBegin.IsVisible = false;
                ImgBkgFinish.IsVisible = true;

                // Switches the label from the large counter style to a smaller font so the
                // per-round lines and the total fit.
                LblTimer.FontSize = CFont.GetFontSize(CFont.F_Size.Title);
                LblTimer.TextColor = Color.FromHex("#41260e");

                LblTimer.Text = "";
                var counter = 0;

                foreach (var curr in m_Times)
                {
                    counter++;
                    LblTimer.Text += "Attemp " + counter + ": " + curr.HitTime.ToString("0.00") + "! Wanted: " + curr.Time.ToString("0.00") + Environment.NewLine;
                }

                var wanted = "";
                if(m_Difficult == 0)
                {
                    wanted = m_Easy.ToString();
                }
                else if (m_Difficult == 1)
                {
                    wanted = m_Normal.ToString();
                }
                else
                {
                    wanted = m_Hard.ToString();
                }

                // Produces text like "Result: 0.30s/1s." on easy, since 1.0 formats as "1" with
                // ToString().
                LblTimer.Text += "Result: " + GetResult().Result.ToString("0.00") + "s/" + wanted + "s.";

                // Only the first of StartPlayerWon or StartPlayerLost has an effect, because both
                // return early once m_Finished is set.
                if (GetResult().Won)
                {
                    StartPlayerWon();
                }
                else
                {
                    StartPlayerLost();
                }

                ImgFinish.IsVisible = true;
            }
            else
            {
                // m_Steps was already incremented in Stop_Pressed, so 0 means no round has been
                // played yet and the text leads into the first target.
                if (m_Steps == 0)
                {
                    LblTimer.Text = "Stop timer on:" + Environment.NewLine + res.Time.ToString("0.00");
                }
                else if (m_Steps == 1)
                {
                    LblTimer.Text = "Now stop on:" + Environment.NewLine + res.Time.ToString("0.00");
                }
                else
                {
                    LblTimer.Text = "Finally stop on:" + Environment.NewLine + res.Time.ToString("0.00");
                }
            }

        }

        /// <summary>
        /// Marks the game finished, which also stops any running loop, plays the win sound, sets up
        /// the winner's drinks for the chosen difficulty and switches the page to the green finish
        /// button and win text.
        /// </summary>
        void StartPlayerWon()
        {
            if(m_Finished)
            {
                return;
            }

            m_Finished = true;

            Sound.PlaySound(Sound.SoundsMP3.won);

            // The int m_Difficult is cast straight to MinigameHandler.Difficulty, so its 0 to 2
            // values have to line up with that enum's order.
            MinigameHandler.SetupWinnerDrinks((MinigameHandler.Difficulty)m_Difficult);
            MinigameHandler.WonWithAssign = true;

            Device.BeginInvokeOnMainThread(() =>
            {
                ImgFinish.Source = ImageHandler.GetImage(ImageHandler.Images.btn_finish_green, ImageHandler.ImageType.Buttons);

                // m_Won is set on the UI thread here and read later by GameFinished when Finish is
                // tapped.
                m_Won = true;
                ImgWinLose.IsVisible = true;
                ImgWinLose.Source = ImageHandler.GetImage(ImageHandler.Images.text_win, ImageHandler.ImageType.Graphics);
            });
        }

        /// <summary>
        /// Counterpart to StartPlayerWon for a loss: red finish button, lose text, and the drink
        /// count from Globals shown to the player.
        /// </summary>
        void StartPlayerLost()
        {
            if (m_Finished)
            {
                return;
            }

            m_Finished = true;

            Sound.PlaySound(Sound.SoundsMP3.lost);

            MinigameHandler.SetupLooserDrinks((MinigameHandler.Difficulty)m_Difficult);

            Device.BeginInvokeOnMainThread(() =>
            {
                ImgFinish.Source = ImageHandler.GetImage(ImageHandler.Images.btn_finish_red, ImageHandler.ImageType.Buttons);

                m_Won = false;
                ImgWinLose.IsVisible = true;
                ImgWinLose.Source = ImageHandler.GetImage(ImageHandler.Images.text_lose, ImageHandler.ImageType.Graphics);

                LblDrink.Text = Globals.DrinkWord() + " " + Globals.GetDrinks();
                LblDrink.IsVisible = true;
            });
        }

        /// <summary>
        /// Hides the page, then reports the outcome stored in m_Won to MinigameHandler.
        /// </summary>
        void GameFinished()
        {
            PageHandler.HidePage("Timing.GameFinished()");

            if (m_Won)
            {
                MinigameHandler.RaiseMiniGameWon();
            }
            else
            {
                MinigameHandler.RaiseMiniGameLost();
            }
        }

        /// <summary>
        /// The three difficulty handlers share m_LastStart, so once any of them has started a game,
        /// the others are ignored for 3 s.
        /// </summary>
        private void Start_Released(object sender, EventArgs e)
        {
            // m_LastStart starts at construction time, so taps in the first 3 s after the page is
            // created are also ignored.
            if(m_LastStart.AddSeconds(3.0) > DateTime.Now)
            {
                return;
            }

            m_LastStart = DateTime.Now;

            m_Difficult = 0;
            BeginGame();
        }

        private void StartX2_Released(object sender, EventArgs e)
        {
            if (m_LastStart.AddSeconds(3.0) > DateTime.Now)
            {
                return;
            }

            m_LastStart = DateTime.Now;

            m_Difficult = 1;
            BeginGame();
        }

        private void StartX3_Released(object sender, EventArgs e)
        {
            if (m_LastStart.AddSeconds(3.0) > DateTime.Now)
            {
                return;
            }

            m_LastStart = DateTime.Now;

            m_Difficult = 2;
            BeginGame();
        }

        bool m_Won = false;
        bool m_Finished = false;

        /// <summary>
        /// Selected difficulty: 0 easy, 1 normal, 2 hard; read by GetResult, LoadNext and the drink
        /// setup.
        /// </summary>
        int m_Difficult = 0;

        /// <summary>
        /// Swaps the difficulty panel for the game board, creates the targets and shows the first
        /// one; the player still has to press Begin to start timing.
        /// </summary>
        void BeginGame()
        {
            try
            {
                PnlBegin.IsVisible = false;
                PnlGameBoard.IsVisible = true;

                m_IsSetUp = false;

                SetupGame();
                m_IsSetUp = true;

                PnlGameLoop.IsVisible = true;
                LoadNext();
            }
            catch (Exception ex)
            {
                Globals.Log("Timing.BeginGame() " + ex);
            }
        }

        bool m_OnPage = false;
        bool m_IsSetUp = false;

        /// <summary>
        /// m_OnPage makes the setup run only on the first appearance, so returning to the page does
        /// not reset m_Finished or replay the music.
        /// </summary>
        protected override void OnAppearing()
        {
            if (m_OnPage)
            {
                return;
            }

            m_OnPage = true;
            try
            {
                Sound.PlaySound(Sound.SoundsMP3.bkg_medieval);

                // Cleared here so GameLoop, Finish and the result handlers see a fresh game.
                m_Finished = false;

                LblName.Text = MinigameHandler.CurrentPlayer.Name;

                m_Player = new MinigameMapHandler.GamePlayer();
                m_Map = new MinigameMapHandler.MapData();

                m_Map.ImageScore0.IsVisible = false;
                m_Map.Time = Globals.RandomNumber(15, 30);
                m_Map.Max_X = 50;
                m_Map.StartPosDivider = 6;
                m_Map.PlayerHeight = 5;

                m_Map.LblScore.TextColor = Color.Black;

                m_Map.PlayerWidth = 6;

                if (!Globals.IsTesting)
                {
                   m_Map.LblScore.Text = "";
                }

                m_Map.MapTiles = new List<MinigameMapHandler.MapData.Tile>();

                // Counts this player's entries for the Timing tile in GamesFinished; above
                // Globals.HardModeCount the easy button is hidden, leaving only normal and hard.
                if (MinigameHandler.CurrentPlayer.GamesFinished.Where(x => x == Map.ETileType.Timing.ToString()).ToList().Count() > Globals.HardModeCount)
                {
                    ImgStart.IsVisible = false;
                }


            }
            catch (Exception ex)
            {
                Globals.Log("Timing.OnAppearing() " + ex);
            }
            
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

        DateTime m_LastStart = DateTime.Now;
        int m_Steps = 0;

        /// <summary>
        /// Returns true to consume the back press, so the page stays and the exit page opens
        /// instead.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Globals.StartExitPage();
            return true;
        }


        #region GUI
        /// <summary>
        /// Shared by Begin and Stop for debouncing; set to construction time, so Begin needs 0.5 s
        /// after the page is created.
        /// </summary>
        private DateTime m_LastBegin = DateTime.Now;
        private bool m_StopPressed = false;
        private DateTime m_LastClick = DateTime.Now;

        /// <summary>
        /// Hooks each button to its handler and loads every image and font size before the page is
        /// shown; Stop uses Pressed while the others use Released.
        /// </summary>
        public Timing()
        {
            InitializeComponent();

            ImgBegin.Released += Begin_Released;
            ImgFinish.Released += Finish_Released;
            ImgStop.Pressed += Stop_Pressed;
            ImgStart.Released += Start_Released;
            ImgStartX2.Released += StartX2_Released;
            ImgStartX3.Released += StartX3_Released;

            ImgPage.Source = ImageHandler.GetImage(ImageHandler.Images.gui_page, ImageHandler.ImageType.GUI);
            ImgHeader.Source = ImageHandler.GetImage(ImageHandler.Images.header_timing, ImageHandler.ImageType.GUI);

            ImgStop.Source = ImageHandler.GetImage(ImageHandler.Images.btn_stop, ImageHandler.ImageType.Buttons);
            ImgFinish.Source = ImageHandler.GetImage(ImageHandler.Images.btn_finish_green, ImageHandler.ImageType.Buttons);
            ImgBegin.Source = ImageHandler.GetImage(ImageHandler.Images.btn_start, ImageHandler.ImageType.Buttons);


            ImgStart.Source = ImageHandler.GetImage(ImageHandler.Images.btn_easy, ImageHandler.ImageType.Buttons);
            ImgStartX2.Source = ImageHandler.GetImage(ImageHandler.Images.btn_normal, ImageHandler.ImageType.Buttons);
            ImgStartX3.Source = ImageHandler.GetImage(ImageHandler.Images.btn_hard, ImageHandler.ImageType.Buttons);

            ImgBoard.Source = ImageHandler.GetImage(ImageHandler.Images.bkg_timing, ImageHandler.ImageType.Backgrounds);
            ImgName.Source = ImageHandler.GetImage(ImageHandler.Images.name_panel, ImageHandler.ImageType.GUI);

            ImgScreen.Source = ImageHandler.GetImage(ImageHandler.Images.screen_timing1, ImageHandler.ImageType.Graphics);
            ImgScreen2.Source = ImageHandler.GetImage(ImageHandler.Images.screen_timing2, ImageHandler.ImageType.Graphics);

            ImgBkgFinish.Source = ImageHandler.GetImage(ImageHandler.Images.gui_page, ImageHandler.ImageType.GUI);

            ImgBoard.UseSound = false;
            NavigationPage.SetHasNavigationBar(this, false);

            LblStart.FontSize = CFont.GetFontSize(CFont.F_Size.Items);
            LblTimer.FontSize = CFont.GetFontSize(CFont.F_Size.Huge);

            LblDrink.FontSize = CFont.GetFontSize(CFont.F_Size.Mega);
        }

        MinigameMapHandler.GamePlayer m_Player = new MinigameMapHandler.GamePlayer();
        MinigameMapHandler.MapData m_Map = new MinigameMapHandler.MapData();



        #endregion
    }
}
