/*
 * Runs a flag-guessing minigame page. When the page first appears it picks a random member of
 * ImageHandler.Flags as the answer and shows its picture. It fills the four choice labels with
 * distinct random other flags, then overwrites one randomly chosen label with the answer. Tapping
 * a choice compares that label with m_CorrectFlag, sets m_Won and calls Finish, which records
 * drinks through MinigameHandler and swaps to the result panel. The finish button then hides the
 * page and raises the won or lost event.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System;
using System.Collections.Generic;

using SolnoNix.Classes;

namespace SolnoNix.MiniGames
{
    public partial class Flags : ContentPage
    {
        /// <summary>
        /// Maximum displayed flag-name length. A longer name is cut to this many characters plus
        /// ".", so a 25-character name becomes 21 characters. The answer and the labels are cut the
        /// same way, so they still compare equal.
        /// </summary>
        int m_FlagNameLength = 20;
        /// <summary>
        /// Result of the accepted guess, set by a choice handler and read by Finish and
        /// GameFinished.
        /// </summary>
        bool m_Won = false;
        /// <summary>
        /// Display form of the answer (converted and truncated), which is compared against the
        /// tapped label's text.
        /// </summary>
        string m_CorrectFlag;
        /// <summary>
        /// Raw enum name of the answer, used as the image key rather than the display form.
        /// </summary>
        string m_CorrectFlagPicture;
        /// <summary>
        /// Text of the tapped label, shown in the loss message.
        /// </summary>
        string m_GuessedFlag;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first tap always passes the 3-second debounce. All
        /// four choice buttons share this value.
        /// </summary>
        DateTime m_LastChoise;
        /// <summary>
        /// Debounce timestamp for the finish button, kept separate from the choice buttons.
        /// </summary>
        DateTime m_LastFinish;
        bool m_OnPage = false;

        /// <summary>
        /// Returning true stops the default back navigation; the exit page is opened instead.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Globals.StartExitPage();
            return true;
        }

        // The constructor
        public Flags()
        {
            // Must run before any named control is touched, because the XAML creates ImgName,
            // LblFlag1 and the other controls here.
            InitializeComponent();

            // Added Imagees
            this.ImgName.Source = ImageHandler.GetImage(ImageHandler.Images.name_panel, ImageHandler.ImageType.GUI);
            // With high graphics on, the constructor leaves ImgBackground's source untouched.
            if (!Globals.IsHighGFX())
            {
                this.ImgBackground.Source = ImageHandler.GetImage(ImageHandler.Images.bkg_hills3, ImageHandler.ImageType.Backgrounds);
            }
            this.ImgPage.Source = ImageHandler.GetImage(ImageHandler.Images.gui_page, ImageHandler.ImageType.GUI);
            this.ImgHeader.Source = ImageHandler.GetImage(ImageHandler.Images.header_flags, ImageHandler.ImageType.GUI);

            // All four choices share the blue button image; only the finish button changes colour,
            // on a loss.
            this.ImgChoise1.Source = ImageHandler.GetImage(ImageHandler.Images.btn_blue, ImageHandler.ImageType.Buttons);
            this.ImgChoise2.Source = ImageHandler.GetImage(ImageHandler.Images.btn_blue, ImageHandler.ImageType.Buttons);
            this.ImgChoise3.Source = ImageHandler.GetImage(ImageHandler.Images.btn_blue, ImageHandler.ImageType.Buttons);
            this.ImgChoise4.Source = ImageHandler.GetImage(ImageHandler.Images.btn_blue, ImageHandler.ImageType.Buttons);

            // Green by default; Finish swaps it to red when the guess is wrong.
            this.ImgFinish.Source = ImageHandler.GetImage(ImageHandler.Images.btn_finish_green, ImageHandler.ImageType.Buttons);

            // Added click events
            this.ImgChoise1.Released += Choise1_Released;
            // The four choice handlers differ only in which label they read.
            this.ImgChoise2.Released += Choise2_Released;
            this.ImgChoise3.Released += Choise3_Released;
            this.ImgChoise4.Released += Choise4_Released;
            this.ImgFinish.Released += Finish_Released;

            // Hide the NavigationBar
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);

            // Set fonts
            this.LblWhatFlag.FontSize = CFont.GetFontSize(CFont.F_Size.GameText);

            // The four choice labels share one size so their names line up.
            this.LblFlag1.FontSize = CFont.GetFontSize(CFont.F_Size.SmallInfo);
            this.LblFlag2.FontSize = CFont.GetFontSize(CFont.F_Size.SmallInfo);
            this.LblFlag3.FontSize = CFont.GetFontSize(CFont.F_Size.SmallInfo);
            this.LblFlag4.FontSize = CFont.GetFontSize(CFont.F_Size.SmallInfo);

            this.LblIsCorrect.FontSize = CFont.GetFontSize(CFont.F_Size.Items);
            this.LblAnswear.FontSize = CFont.GetFontSize(CFont.F_Size.Items);

        }

        void Choise4_Released(object sender, EventArgs e)
        {
            // Ignores taps less than 3 seconds after the last accepted choice on any button.
            // Example: a tap at 10.0 s is accepted, a tap at 12.5 s is dropped (13.0 > 12.5), and
            // a tap at 13.1 s passes.
            if (m_LastChoise.AddSeconds(3) > DateTime.Now) { return; }
            m_LastChoise = DateTime.Now;

            m_GuessedFlag = LblFlag4.Text;
            // Both sides are lowercased, though both already went through the same ConvertFlagName
            // and truncation in OnAppearing.
            if (m_CorrectFlag.ToLower().Equals(this.LblFlag4.Text.ToLower()))
            {
                m_Won = true;
            }
            else
            {
                m_Won = false;
            }

            Finish();

        }

        void Choise3_Released(object sender, EventArgs e)
        {
            // Same debounce and check as Choise4_Released, reading LblFlag3.
            if (m_LastChoise.AddSeconds(3) > DateTime.Now) { return; }
            m_LastChoise = DateTime.Now;

            m_GuessedFlag = LblFlag3.Text;
            if (m_CorrectFlag.ToLower().Equals(this.LblFlag3.Text.ToLower()))
            {
                m_Won = true;
            }
            else
            {
                m_Won = false;
            }

            Finish();

        }

        void Choise2_Released(object sender, EventArgs e)
        {
            // Same debounce and check as Choise4_Released, reading LblFlag2.
            if (m_LastChoise.AddSeconds(3) > DateTime.Now) { return; }
            m_LastChoise = DateTime.Now;

            m_GuessedFlag = LblFlag2.Text;
            if (m_CorrectFlag.ToLower().Equals(this.LblFlag2.Text.ToLower()))
            {
                m_Won = true;
            }
            else
            {
                m_Won = false;
            }

            Finish();

        }

        void Choise1_Released(object sender, EventArgs e)
        {
            // Same debounce and check as Choise4_Released, reading LblFlag1.
            if (m_LastChoise.AddSeconds(3) > DateTime.Now) { return; }
            m_LastChoise = DateTime.Now;

            m_GuessedFlag = LblFlag1.Text;
            if (m_CorrectFlag.ToLower().Equals(this.LblFlag1.Text.ToLower()))
            {
                m_Won = true;
            }
            else
            {
                m_Won = false;
            }

            Finish();

        }

        #region Finish

        /// <summary>
        /// Needs m_Won, m_CorrectFlag and m_GuessedFlag already set by a choice handler. Both
        /// outcomes use Easy difficulty for the drink setup.
        /// </summary>
        void Finish()
        {
            // Figure out if you won or not
            if (m_Won == true)
            {
                // you won the game
                MinigameHandler.SetupWinnerDrinks(MinigameHandler.Difficulty.Easy);
                this.LblIsCorrect.TextColor = Color.Green;
                this.LblIsCorrect.Text = "CORRECT!";
                this.LblAnswear.Text = m_CorrectFlag + " was correct:";

                // Play sound
                Sound.PlaySound(Sound.SoundsMP3.won);
            }

            else
            {
                // you lost the game
                MinigameHandler.SetupLooserDrinks(MinigameHandler.Difficulty.Easy);
                this.LblIsCorrect.TextColor = Color.DarkRed;
                // Globals.GetDrinks is read only after SetupLooserDrinks has run above.
                this.LblIsCorrect.Text = m_GuessedFlag + " was WRONG! " + Globals.DrinkWord() + " " + Globals.GetDrinks();
                this.LblAnswear.Text = "The correct flag was: " + m_CorrectFlag;
                // A red finish button marks a loss; a win keeps the green one from the
                // constructor.
                this.ImgFinish.Source = ImageHandler.GetImage(ImageHandler.Images.btn_finish_red, ImageHandler.ImageType.Buttons);

                // Play sound
                Sound.PlaySound(Sound.SoundsMP3.lost);
            }

            // Setup the image and name of the flag
            this.ImgRealFlag.Source = ImageHandler.GetImage(m_CorrectFlagPicture, ImageHandler.ImageType.Flags);

            // Switch between panels
            this.PnlStart.IsVisible = false;
            // The result panel replaces the choice panel, which takes the choice buttons out of
            // view.
            this.PnlFinish.IsVisible = true;
            
        }

        void Finish_Released(object sender, EventArgs e)
        {
            // Same 3-second debounce as the choices, so a double tap cannot raise the won or lost
            // event twice.
            if (m_LastFinish.AddSeconds(3) > DateTime.Now) { return; }
            m_LastFinish = DateTime.Now;

            GameFinished();
        }

        #endregion

        #region Startup

        /// <summary>
        /// Setup runs only on the first appearance. Any later appearance returns at once, so the
        /// question and choices are not re-rolled.
        /// </summary>
        protected override void OnAppearing()
        {
            if (m_OnPage)
            {
                return;
            }
            m_OnPage = true;


            // Play sound
            Sound.PlaySound(Sound.SoundsMP3.bkg_ninja);

            LblName.Text = MinigameHandler.CurrentPlayer.Name;

            // Generate first flag paramaters
            int radNummer = Globals.RandomNumber(0, 203);
            // The answer's index is kept because radNummer is reused for the distractors.
            int CorrectNummer = radNummer;
            // Make the names look OK
            string Flag = ConvertFlagName(((ImageHandler.Flags)Enum.ToObject(typeof(ImageHandler.Flags), radNummer)).ToString());
            // A name over m_FlagNameLength is cut and marked with a trailing period.
            if (Flag.Length > m_FlagNameLength)
            {
                Flag = Flag.Substring(0, m_FlagNameLength) + ".";
            }
            m_CorrectFlag = Flag;
            // Enum.ToObject turns the index into an ImageHandler.Flags member, and its name
            // becomes the image key.
            m_CorrectFlagPicture = (((ImageHandler.Flags)Enum.ToObject(typeof(ImageHandler.Flags), radNummer)).ToString());

            // Setup the image and name of the flag
            this.ImgFlag.Source = ImageHandler.GetImage(m_CorrectFlagPicture, ImageHandler.ImageType.Flags);

            // Holds every index already used, starting with the answer. This keeps each distractor
            // different from the answer and from each other.
            List<int> ListFlags = new List<int>();
            ListFlags.Add(radNummer);

            // Redraws until an unused index comes up.
            do
            {
                radNummer = Globals.RandomNumber(0, 203);
            }
            while (ListFlags.Contains(radNummer));
            ListFlags.Add(radNummer);

            // Make the names look OK
            string Flag1 = ConvertFlagName(((ImageHandler.Flags)Enum.ToObject(typeof(ImageHandler.Flags), radNummer)).ToString());
            if (Flag1.Length > m_FlagNameLength)
            {
                Flag1 = Flag1.Substring(0, m_FlagNameLength) + ".";
            }
            // Each label first gets a distractor; one label is overwritten with the answer below.
            this.LblFlag1.Text = Flag1;

            do
            {
                radNummer = Globals.RandomNumber(0, 203);
            }
            while (ListFlags.Contains(radNummer));
            ListFlags.Add(radNummer);

            // Make the names look OK
            string Flag2 = ConvertFlagName(((ImageHandler.Flags)Enum.ToObject(typeof(ImageHandler.Flags), radNummer)).ToString());
            if (Flag2.Length > m_FlagNameLength)
            {
                Flag2 = Flag2.Substring(0, m_FlagNameLength) + ".";
            }
            this.LblFlag2.Text = Flag2;

            do
            {
                radNummer = Globals.RandomNumber(0, 203);
            }
            while (ListFlags.Contains(radNummer));
            ListFlags.Add(radNummer);

            // Make the names look OK
            string Flag3 = ConvertFlagName(((ImageHandler.Flags)Enum.ToObject(typeof(ImageHandler.Flags), radNummer)).ToString());
            if (Flag3.Length > m_FlagNameLength)
            {
                Flag3 = Flag3.Substring(0, m_FlagNameLength) + ".";
            }
            this.LblFlag3.Text = Flag3;

            do
            {
                radNummer = Globals.RandomNumber(0, 203);
            }
            while (ListFlags.Contains(radNummer));
            ListFlags.Add(radNummer);

            // Make the names look OK
            string Flag4 = ConvertFlagName(((ImageHandler.Flags)Enum.ToObject(typeof(ImageHandler.Flags), radNummer)).ToString());
            if (Flag4.Length > m_FlagNameLength)
            {
                Flag4 = Flag4.Substring(0, m_FlagNameLength) + ".";
            }
            this.LblFlag4.Text = Flag4;

            // insert the correct flag at a random place
            int RealRadNummber = Globals.RandomNumber(1, 4);
            if (RealRadNummber == 1)
            {
                // Make the names look OK
                string Flag11 = ConvertFlagName(((ImageHandler.Flags)Enum.ToObject(typeof(ImageHandler.Flags), CorrectNummer)).ToString());
                if (Flag11.Length > m_FlagNameLength)
                {
                    Flag11 = Flag11.Substring(0, m_FlagNameLength) + ".";
                }
                this.LblFlag1.Text = Flag11;
                return;
            }
            else if (RealRadNummber == 2)
            {
                // Make the names look OK
                string Flag22 = ConvertFlagName(((ImageHandler.Flags)Enum.ToObject(typeof(ImageHandler.Flags), CorrectNummer)).ToString());
                if (Flag22.Length > m_FlagNameLength)
                {
                    Flag22 = Flag22.Substring(0, m_FlagNameLength) + ".";
                }
                this.LblFlag2.Text = Flag22;
                return;
            }
            else if (RealRadNummber == 3)
            {
                // Make the names look OK
                string Flag33 = ConvertFlagName(((ImageHandler.Flags)Enum.ToObject(typeof(ImageHandler.Flags), CorrectNummer)).ToString());
                if (Flag33.Length > m_FlagNameLength)
                {
                    Flag33 = Flag33.Substring(0, m_FlagNameLength) + ".";
                }
                this.LblFlag3.Text = Flag33;
                return;
            }
            else
            {
                // Make the names look OK
                string Flag44 = ConvertFlagName(((ImageHandler.Flags)Enum.ToObject(typeof(ImageHandler.Flags), CorrectNummer)).ToString());
                if (Flag44.Length > m_FlagNameLength)
                {
                    Flag44 = Flag44.Substring(0, m_FlagNameLength) + ".";
                }
                this.LblFlag4.Text = Flag44;
                return;
            }

        }

        /// <summary>
        /// Turns underscores into spaces and uppercases only the first character, so
        /// "united_kingdom" becomes "United kingdom". An empty name would make Substring(0, 1)
        /// throw.
        /// </summary>
        string ConvertFlagName(string flag)
        {
            string newflag = flag.Replace("_", " ");
            newflag = newflag.Substring(0, 1).ToUpper() + newflag.Substring(1, newflag.Length - 1);
            return newflag;
        }

        #endregion

        /// <summary>
        /// Called only from the debounced finish button, after Finish has set m_Won.
        /// </summary>
        private void GameFinished()
        {
            // Hides this page first, then reports the result; the string identifies the caller to
            // PageHandler.
            PageHandler.HidePage("Flags.GameFinished()");
            if (m_Won)
            {
                // The flag is set before the won event is raised.
                MinigameHandler.WonWithAssign = true;
                MinigameHandler.RaiseMiniGameWon();
            }
            else
            {
                MinigameHandler.RaiseMiniGameLost();
            }

        }
    }
}
