/*
 * Runs a timed colour-matching mini game for the current player and reports the outcome to
 * MinigameHandler. One of three start buttons picks a difficulty, and StartGame then loops on a
 * background task every 200 ms. Each pass it posts a new target picture to the main thread
 * whenever the previous target was cleared, counts down the time, refreshes the labels and checks
 * for a loss or a win. The four answer buttons feed WasCorrect, which clears the target on a match
 * or costs one time unit on a miss. StartPlayerWon or StartPlayerLost then shows the result, sets
 * up drinks and, after a pause, calls GameFinished, which closes the page and raises the won or
 * lost event.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolnoNix.MiniGames
{
	public partial class Gatherer : ContentPage
	{
        /// <summary>
        /// Returning true marks the back press as handled, so the default back navigation does not
        /// run and Globals.StartExitPage is shown instead.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Classes.Globals.StartExitPage();
            return true;
        }

        /// <summary>
        /// Remaining time units; StartGame sets it by difficulty, the game loop lowers it by one
        /// about every second and each wrong answer lowers it by one more. It is changed from both
        /// the main thread and the loop task, which is why every decrement uses Interlocked.
        /// </summary>
        int m_Time = 10;
        /// <summary>
        /// 0, 1 or 2, set by the three start buttons; it is cast to MinigameHandler.Difficulty when
        /// drinks are set up.
        /// </summary>
        int m_Difficult;
        /// <summary>
        /// Number of correct answers needed to win; StartGame replaces this default with 10, 15 or
        /// 20.
        /// </summary>
        int m_Total = 5;
        /// <summary>
        /// Set by StartPlayerWon or StartPlayerLost before GameFinished reads it to choose which
        /// event to raise.
        /// </summary>
        bool m_Won;
        /// <summary>
        /// Gates the answer handlers and keeps the game loop going; it is cleared when time runs
        /// out or the total is reached.
        /// </summary>
        bool m_IsRunning = false;
        int m_Completed = 0;

        /// <summary>
        /// The colour the player must press next; None means the loop should pick a new one on its
        /// next pass.
        /// </summary>
        ColorButton m_Target;
        /// <summary>
        /// Last target shown, kept so that a newly picked target never repeats it; it starts as
        /// None, so the first pick is never rerolled.
        /// </summary>
        ColorButton m_PreviousTarget;


        /// <summary>
        /// One shared timestamp for all four answer buttons, so a press on any of them blocks every
        /// answer button for half a second.
        /// </summary>
        DateTime m_Last1;
        bool m_OnPage = false;
        /// <summary>
        /// Shared by the three start buttons so that only one start is accepted within three
        /// seconds.
        /// </summary>
        DateTime m_LastStart;

		public Gatherer()
		{
			InitializeComponent();


            // Each answer button maps to a fixed colour (1 Blue, 2 Green, 3 Red, 4 Yellow), the
            // same mapping the game loop uses to choose the target picture.
            ImgBook1.Released += Answer1_Released;
            ImgBook2.Released += Answer2_Released;
            ImgBook3.Released += Answer3_Released;
            ImgBook4.Released += Answer4_Released;

            ImgBook1.Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.btn_gather_1, Classes.ImageHandler.ImageType.Buttons);
            ImgBook2.Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.btn_gather_2, Classes.ImageHandler.ImageType.Buttons);
            ImgBook3.Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.btn_gather_3, Classes.ImageHandler.ImageType.Buttons);
            ImgBook4.Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.btn_gather_4, Classes.ImageHandler.ImageType.Buttons);

            ImgStart.Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.btn_easy, Classes.ImageHandler.ImageType.Buttons);
            ImgStartX2.Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.btn_normal, Classes.ImageHandler.ImageType.Buttons);
            ImgStartX3.Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.btn_hard, Classes.ImageHandler.ImageType.Buttons);

            ImgBackground.Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.bkg_gatherer, Classes.ImageHandler.ImageType.Backgrounds);
            ImgPage.Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.gui_page, Classes.ImageHandler.ImageType.GUI);
            ImgGatherBkg2.Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.gui_page, Classes.ImageHandler.ImageType.GUI);
            ImgGatherBkg.Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.gui_page, Classes.ImageHandler.ImageType.GUI);
            ImgDrinkBkg.Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.gui_page, Classes.ImageHandler.ImageType.GUI);
            ImgHeader.Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.header_gatherer, Classes.ImageHandler.ImageType.GUI);
            ImgName.Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.name_panel, Classes.ImageHandler.ImageType.GUI);

            ImgScreen.Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.screen_gather1, Classes.ImageHandler.ImageType.Graphics);
            ImgScreen2.Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.screen_gather2, Classes.ImageHandler.ImageType.Graphics);


            NavigationPage.SetHasNavigationBar(this, false);


            LblStart.FontSize = CFont.GetFontSize(CFont.F_Size.Items);
            LblCompleted.FontSize = CFont.GetFontSize(CFont.F_Size.Title);
            LblTimeLeft.FontSize = CFont.GetFontSize(CFont.F_Size.Title);
            LblHelp.FontSize = CFont.GetFontSize(CFont.F_Size.Items);
            LblTopHelp.FontSize = CFont.GetFontSize(CFont.F_Size.GameText);
            LblDrink.FontSize = CFont.GetFontSize(CFont.F_Size.Mega);


            ImgStart.Released += Start_Released;
            ImgStartX2.Released += StartX2_Released;
            ImgStartX3.Released += StartX3_Released;

            LblStart.TextColor = Color.FromHex("#41260e");
            LblHelp.TextColor = Color.FromHex("#41260e");
            LblDrink.TextColor = Color.FromHex("#41260e");

        }
       
        /// <summary>
        /// Each answer handler ignores presses while no game is running or within 0.5 s of the last
        /// accepted answer press, then passes its colour to WasCorrect.
        /// </summary>
        private void Answer1_Released(object sender, EventArgs e)
        {
            if (!m_IsRunning)
                return;
            // Example: an accepted press at 10.0 s sets m_Last1, so presses at 10.3 s are dropped
            // and one at 10.6 s is accepted.
            if (m_Last1.AddSeconds(0.5) > DateTime.Now)
                return;
            m_Last1 = DateTime.Now;

            WasCorrect(ColorButton.Blue);
        }

        private void Answer2_Released(object sender, EventArgs e)
        {
            if (!m_IsRunning)
                return;
            if (m_Last1.AddSeconds(0.5) > DateTime.Now)
                return;
            m_Last1 = DateTime.Now;

            WasCorrect(ColorButton.Green);
        }
        private void Answer3_Released(object sender, EventArgs e)
        {
            if (!m_IsRunning)
                return;
            if (m_Last1.AddSeconds(0.5) > DateTime.Now)
                return;
            m_Last1 = DateTime.Now;
            WasCorrect(ColorButton.Red);
        }

        private void Answer4_Released(object sender, EventArgs e)
        {
            if (!m_IsRunning)
                return;
            if (m_Last1.AddSeconds(0.5) > DateTime.Now)
                return;
            m_Last1 = DateTime.Now;
            WasCorrect(ColorButton.Yellow);
        }

        /// <summary>
        /// handles if correct
        /// otherwise wish warning, and a penalty
        /// </summary>
        /// <param name="cb"></param>
        private void WasCorrect(ColorButton cb)
        {
            // A match sets the target to None so the loop draws a new one on its next pass, at
            // most 200 ms later; the win itself is detected by the loop, not here.
            if (cb == m_Target)
            {
                m_Target = ColorButton.None;
                m_Completed++;
                return;
            }
            Classes.Sound.PlaySound(Classes.Sound.SoundsMP3.knock);
            // A miss costs one time unit at once, in addition to the regular countdown.
            System.Threading.Interlocked.Decrement(ref m_Time);
        }

        /// <summary>
        /// The numeric order matters: the loop casts a random number to this enum, so 1 to 4 give
        /// Red, Green, Blue and Yellow, and None (0) means no target.
        /// </summary>
        enum ColorButton
        {
            None, Red, Green, Blue, Yellow
        }


        protected override void OnAppearing()
        {
            // OnAppearing can fire more than once; the flag makes the setup below run only on the
            // first appearance.
            if (m_OnPage)
                return;
            m_OnPage = true;
            Classes.Sound.PlaySound(Classes.Sound.SoundsMP3.bkg_medieval);
            LblName.Text = Classes.MinigameHandler.CurrentPlayer.Name;
            // StartGame overwrites this value, so it only applies until a game starts.
            m_Time = 15;

            // Once the player has finished this mini game more than Globals.HardModeCount times,
            // the easiest start button is hidden and only the two harder levels remain.
            if (Classes.MinigameHandler.CurrentPlayer.GamesFinished.Where(x => x == Classes.Map.ETileType.Gatherer.ToString()).Count() > Classes.Globals.HardModeCount)
                ImgStart.IsVisible = false;

        }

        private void Start_Released(object sender, EventArgs e)
        {
            // Three-second guard against starting twice from repeated taps.
            if (m_LastStart.AddSeconds(3) > DateTime.Now)
                return;
            m_LastStart = DateTime.Now;

            m_Difficult = 0;
            PnlStartButtons.IsVisible = false;
            PnlGame.IsVisible = true;
            StartGame();
        }

        private void StartX2_Released(object sender, EventArgs e)
        {
            if (m_LastStart.AddSeconds(3) > DateTime.Now)
                return;
            m_LastStart = DateTime.Now;

            m_Difficult = 1;
            PnlStartButtons.IsVisible = false;
            PnlGame.IsVisible = true;
            StartGame();
        }

        private void StartX3_Released(object sender, EventArgs e)
        {
            if (m_LastStart.AddSeconds(3) > DateTime.Now)
                return;
            m_LastStart = DateTime.Now;

            m_Difficult = 2;
            PnlStartButtons.IsVisible = false;
            PnlGame.IsVisible = true;
            StartGame();
        }
        int m_TimeCounter;
        /// <summary>
        /// Runs the game loop; each pass waits 200 ms, so five passes make one time unit, roughly
        /// one second plus whatever time the posted UI work takes.
        /// </summary>
        private async void StartGame()
        {
            // Difficulty 0 asks for 10 answers, 1 for 15 and 2 for 20, each with its own random
            // starting time.
            if (m_Difficult == 0)
            {
                m_Total = 10;
                m_Time = Classes.Globals.RandomNumber(18, 22);
            }
            else if (m_Difficult == 1)
            {
                m_Total = 15;
                m_Time = Classes.Globals.RandomNumber(14, 16);
            }
            else
            {
                m_Total = 20;
                m_Time = Classes.Globals.RandomNumber(14, 18);
            }
            ImgPage.IsVisible = false;
            ImgHeader.IsVisible = false;
            PnlStart.IsVisible = false;
            m_IsRunning = true;

            // The loop runs off the main thread, so every change to controls is posted through
            // Device.BeginInvokeOnMainThread; the outer await only waits until this task is
            // started, not until the game ends.
            await Task.Factory.StartNew(async () =>
            {
                while (m_IsRunning)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (m_Target == ColorButton.None)
                        {
                            // Rerolls until the new target differs from the previous one, so the
                            // same colour never appears twice in a row.
                            do
                            {
                                m_Target = (ColorButton)Classes.Globals.RandomNumber(1, 4);
                            } while (m_PreviousTarget == m_Target);

                            switch (m_Target)
                            {
                                case ColorButton.Blue:
                                    ImgTarget.Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.btn_gather_1, Classes.ImageHandler.ImageType.Buttons);
                                    break;
                                case ColorButton.Green:
                                    ImgTarget.Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.btn_gather_2, Classes.ImageHandler.ImageType.Buttons);
                                    break;
                                case ColorButton.Red:
                                    ImgTarget.Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.btn_gather_3, Classes.ImageHandler.ImageType.Buttons);
                                    break;
                                case ColorButton.Yellow:
                                    ImgTarget.Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.btn_gather_4, Classes.ImageHandler.ImageType.Buttons);
                                    break;
                            }
                            m_PreviousTarget = m_Target;
                        }
                    });

                    await Task.Delay(200);

                    // Example: after five passes (about 1000 ms) m_TimeCounter reaches 5, m_Time
                    // drops from 18 to 17 and the counter resets to 0.
                    m_TimeCounter++;
                    if (m_TimeCounter >= 5)
                    {
                        System.Threading.Interlocked.Decrement(ref m_Time);
                        m_TimeCounter = 0;
                    }

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        LblTimeLeft.Text = "Time Left: " + m_Time;
                        LblCompleted.Text = "Completed: " + m_Completed + "/" + m_Total;

                        // The time label turns red when five or fewer units remain.
                        if (m_Time <= 5)
                            LblTimeLeft.TextColor = Color.Red;

                        if (m_Completed >= m_Total)
                            LblCompleted.TextColor = Color.Green;
                    });

                    // The loss check comes before the win check, so if time reaches zero in the
                    // same pass as the last correct answer, the game counts as lost.
                    if (m_Time <= 0)
                    {
                        m_IsRunning = false;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ImgTarget.IsVisible = false;
                            LblTopHelp.IsVisible = false;
                            ImgGatherBkg2.IsVisible = false;
                            StartPlayerLost();
                        });
                        return;
                    }

                    if (m_Completed >= m_Total)
                    {
                        m_IsRunning = false;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ImgTarget.IsVisible = false;
                            LblTopHelp.IsVisible = false;
                            ImgGatherBkg2.IsVisible = false;
                            StartPlayerWon();
                        });
                        return;
                    }
                }
            });



        }

        /// <summary>
        /// Hides the help text and the four answer buttons; only the losing path calls it.
        /// </summary>
        private void HideGamePanel()
        {
            LblHelp.IsVisible = false;
            ImgBook1.IsVisible = false;
            ImgBook2.IsVisible = false;
            ImgBook3.IsVisible = false;
            ImgBook4.IsVisible = false;
        }

        /// <summary>
        /// Runs on the main thread because the loop posts it there; it sets m_Won before
        /// GameFinished reads it.
        /// </summary>
        private async void StartPlayerWon()
        {
            m_Won = true;
            m_IsRunning = false;


            Device.BeginInvokeOnMainThread(() =>
            {
                ImgDrinkBkg.IsVisible = false;
                PnlFinish.IsVisible = true;
                ImgFinished.IsVisible = true;

                ImgFinished.Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.text_win, Classes.ImageHandler.ImageType.Graphics);

                LblDrink.IsVisible = false;
            });

            // Sets up the winner's drinks for the chosen difficulty; the number maps straight onto
            // the Difficulty enum by its value.
            Classes.MinigameHandler.SetupWinnerDrinks((Classes.MinigameHandler.Difficulty)m_Difficult);

            // Leaves the win screen up for four seconds before closing the page.
            await Task.Factory.StartNew(async () =>
            {
                await Task.Delay(4000);
                Device.BeginInvokeOnMainThread(() =>
                {
                    GameFinished();
                });
            });
        }

        private async void StartPlayerLost()
        {
            m_Won = false;
            m_IsRunning = false;
            // Drinks are set up before the posted UI block runs, so the block that builds the
            // drink text with Globals.GetDrinks runs after this setup.
            Classes.MinigameHandler.SetupLooserDrinks((Classes.MinigameHandler.Difficulty)m_Difficult);
            Device.BeginInvokeOnMainThread(() =>
            {
                ImgDrinkBkg.IsVisible = true;
                PnlFinish.IsVisible = true;
                ImgFinished.IsVisible = true;
                HideGamePanel();
                ImgFinished.Source = Classes.ImageHandler.GetImage(Classes.ImageHandler.Images.text_lose, Classes.ImageHandler.ImageType.Graphics);
                LblDrink.Text = Classes.Globals.DrinkWord() + " " + Classes.Globals.GetDrinks() + "!";
            });

            // Leaves the loss screen, with its drink text, up for 4.5 seconds before closing the
            // page.
            await Task.Factory.StartNew(async () =>
            {
                await Task.Delay(4500);
                Device.BeginInvokeOnMainThread(() =>
                {
                    GameFinished();
                });
            });
        }

        private DateTime m_LastFinish;

        /// <summary>
        /// Lets the player close the result screen early; a three-second guard drops repeated taps.
        /// </summary>
        private void Finish_Released(object sender, EventArgs e)
        {
            if (m_LastFinish.AddSeconds(3) > DateTime.Now)
                return;
            m_LastFinish = DateTime.Now;

            GameFinished();
        }

        /// <summary>
        /// Hides the page, then raises the won event (with WonWithAssign set) or the lost event
        /// based on m_Won.
        /// </summary>
        private void GameFinished()
        {
            PageHandler.HidePage("Gatherer.GameFinished()");
            if (m_Won)
            {
                Classes.MinigameHandler.WonWithAssign = true;
                Classes.MinigameHandler.RaiseMiniGameWon();
            }
            else
                Classes.MinigameHandler.RaiseMiniGameLost();
        }


    }
}
