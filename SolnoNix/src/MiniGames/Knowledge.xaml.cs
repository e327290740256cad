/*
 * Runs a one-question multiple-choice quiz minigame for the current player. When the page first
 * appears it picks a random question number, skipping those already in a static list of used
 * numbers. It then builds the matching question and shows its four answers in a partly shuffled
 * order. A tap on an option compares that label's text with the correct answer, sets up drinks
 * through MinigameHandler, and switches from the question panel to the result panel. A tap on the
 * finish button hides the page and raises the minigame's won or lost event. Taps on the options
 * and on the finish button are each ignored for three seconds after the last accepted one.
 */
using SolnoNix.Classes;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolnoNix.MiniGames
{
    public partial class Knowledge : ContentPage
    {
        #region Class Attributes
        /// <summary>
        /// Holds the outcome of the last accepted guess. Each option handler sets it before calling
        /// Finish, which chooses the result text from it. GameFinished reads it again later to
        /// choose between the won and lost events. It starts false until a guess is made.
        /// </summary>
        bool m_Won;
        /// <summary>
        /// Holds the text of the label the player tapped, not the question field it came from. Only
        /// the losing message in Finish uses it.
        /// </summary>
        string m_GuessedOption;
        /// <summary>
        /// Stays null until SetQuestionAndOptions runs from OnAppearing. The option handlers,
        /// Finish and RenderAnswers all dereference it, so they depend on that first appearance
        /// having happened.
        /// </summary>
        Question m_CurrentQuestion;
        /// <summary>
        /// Timestamp shared by all four option handlers, so one accepted tap blocks taps on any
        /// option for three seconds. As a DateTime field it starts at DateTime.MinValue, so the
        /// very first tap always passes the check.
        /// </summary>
        DateTime m_LastChoise;
        /// <summary>
        /// A separate timestamp for the finish button, so a recent option tap does not block the
        /// finish button and the reverse.
        /// </summary>
        DateTime m_LastFinish;
        /// <summary>
        /// Set on the first OnAppearing of this instance. Nothing in this class sets it back to
        /// false, so later appearances of the same page keep the question already chosen instead of
        /// picking a new one.
        /// </summary>
        bool m_OnPage;

        /// <summary>
        /// Question numbers already asked, shared by every Knowledge instance because the field is
        /// static. It therefore lasts across separate games for as long as the process runs.
        /// SetQuestionAndOptions adds to it and replaces it with an empty list once it grows past
        /// the reset threshold.
        /// </summary>
        public static List<int> CachedUsedQuestions = new List<int>();
        #endregion

        #region Events method
        /// <summary>
        /// Takes over the hardware back button during this minigame. It opens the exit page through
        /// Globals instead of letting navigation pop this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Globals.StartExitPage();
            // Returning true tells Xamarin.Forms the back press has been handled, so the default
            // navigation back does not also run.
            return true;
        }
        #endregion

        #region Construct
        /// <summary>
        /// Builds the page's static look only: images, tap handlers, the hidden navigation bar and
        /// font sizes. Choosing the question is left to OnAppearing, so constructing the page does
        /// not touch the static question list or the current player.
        /// </summary>
        public Knowledge()
        {
            // Must come first: it creates the named XAML elements (images, labels, panels) that
            // every following line assigns to.
            InitializeComponent();

            //Set pictures.
            ImgName.Source =    ImageHandler.GetImage(ImageHandler.Images.name_panel, ImageHandler.ImageType.GUI);
            // The hills background is only set when high graphics are off. With high graphics on,
            // this code leaves ImgBackground's source untouched.
            if (!Globals.IsHighGFX())
            {
                ImgBackground.Source = ImageHandler.GetImage(ImageHandler.Images.bkg_hills3, ImageHandler.ImageType.Backgrounds);
            }
                // The page frame image is set in every case, outside the graphics branch, despite
                // the indentation.
                ImgPage.Source =    ImageHandler.GetImage(ImageHandler.Images.gui_page, ImageHandler.ImageType.GUI);
            ImgHeader.Source =      ImageHandler.GetImage(ImageHandler.Images.header_knowledge, ImageHandler.ImageType.GUI);
            // All four option buttons start with the same blue image. Which answer each one offers
            // is decided only by the text RenderAnswers writes into LblOption1 to LblOption4.
            ImgChoise1.Source =     ImageHandler.GetImage(ImageHandler.Images.btn_blue, ImageHandler.ImageType.Buttons);
            ImgChoise2.Source =     ImageHandler.GetImage(ImageHandler.Images.btn_blue, ImageHandler.ImageType.Buttons);
            ImgChoise3.Source =     ImageHandler.GetImage(ImageHandler.Images.btn_blue, ImageHandler.ImageType.Buttons);
            ImgChoise4.Source =     ImageHandler.GetImage(ImageHandler.Images.btn_blue, ImageHandler.ImageType.Buttons);
            // The finish button starts green. Finish swaps it to the red image only when the guess
            // is wrong, so a winning result keeps this green one.
            ImgFinish.Source =      ImageHandler.GetImage(ImageHandler.Images.btn_finish_green, ImageHandler.ImageType.Buttons);

            //Set up events.
            ImgChoise1.Released += Choise1_Released;
            // Handlers are attached once per page instance, since the constructor runs once. Each
            // button is wired to its own handler, and all of them lead into Finish or
            // GameFinished.
            ImgChoise2.Released += Choise2_Released;
            ImgChoise3.Released += Choise3_Released;
            ImgChoise4.Released += Choise4_Released;
            ImgFinish.Released += Finish_Released;

            // Hides the navigation bar for this page, so leaving it goes through the overridden
            // back button or the finish button.
            NavigationPage.SetHasNavigationBar(this, false);

            //Set fonts
            LblQuestion.FontSize =     CFont.GetFontSize(CFont.F_Size.GameText);
            // The four option labels share one size category. The question text and the
            // correct/wrong result line use the larger GameText size.
            LblOption1.FontSize =      CFont.GetFontSize(CFont.F_Size.SmallInfo);
            LblOption2.FontSize =      CFont.GetFontSize(CFont.F_Size.SmallInfo);
            LblOption3.FontSize =      CFont.GetFontSize(CFont.F_Size.SmallInfo);
            LblOption4.FontSize =      CFont.GetFontSize(CFont.F_Size.SmallInfo);
            // The result labels sit on PnlFinish, which only becomes visible after Finish runs.
            // Their sizes are set here anyway, so they are ready when shown.
            LblIsCorrect.FontSize =    CFont.GetFontSize(CFont.F_Size.GameText);
            // LblAnswear shows the sentence stating the correct answer, sized with the Items
            // category.
            LblAnswear.FontSize =      CFont.GetFontSize(CFont.F_Size.Items);
        }
        #endregion

        #region Button Event methods
        /// <summary>
        /// Handles a tap on the fourth option. Like the other three handlers, it applies the shared
        /// three-second gate, records the label's text as the guess, decides win or loss by
        /// comparing that text with the question's correct answer, and then hands over to Finish.
        /// </summary>
        private void Choise4_Released(object sender, EventArgs e)
        {
            // Debounce. For example, an accepted tap at t=10s stores 10. A tap at t=12s computes
            // 10+3=13, which is greater than 12, so it returns without doing anything. A tap at
            // t=13.5s passes.
            if (m_LastChoise.AddSeconds(3) > DateTime.Now) { return; }
            // The timestamp is updated before the answer is checked. Even if the comparison below
            // threw, the next three seconds of taps would still be ignored.
            m_LastChoise = DateTime.Now;
            
            // Reads the label rather than a question field. After RenderAnswers, slot 4 can hold
            // any of the four answers, so this is the only way to know what was picked.
            m_GuessedOption = LblOption4.Text;
            // Lower-cases both sides, so a difference only in letter case still counts as correct.
            // Both strings come from the same Question object, so an exact text match with one
            // option is what normally decides a win.
            if (m_CurrentQuestion.CorrectAnswear.ToLower().Equals(LblOption4.Text.ToLower()))
            {
                m_Won =  true;
            }
            else
            {
                m_Won = false;
            }
            // Finish always runs for an accepted tap, whichever way the comparison went. It uses
            // m_Won and m_GuessedOption just set above.
            Finish();
        }

        /// <summary>
        /// Same flow as the fourth option's handler, reading LblOption3. Because the gate field is
        /// shared, a tap here within three seconds of a tap on any option is dropped.
        /// </summary>
        private void Choise3_Released(object sender, EventArgs e)
        {
            // Three-second gate on the shared m_LastChoise timestamp. A first tap always passes,
            // because the field starts at DateTime.MinValue.
            if (m_LastChoise.AddSeconds(3) > DateTime.Now) { return; }
            m_LastChoise = DateTime.Now;

            // Records whatever answer RenderAnswers placed in slot 3, which can be any of Answear1
            // to Answear4.
            m_GuessedOption = LblOption3.Text;
            if (m_CurrentQuestion.CorrectAnswear.ToLower().Equals(LblOption3.Text.ToLower()))
            {
                m_Won = true;
            }
            else
            {
                m_Won = false;
            }
            // Hands the outcome to Finish, which updates the result panel and plays the win or
            // loss sound.
            Finish();
        }

        /// <summary>
        /// Same flow for the second option label. Only the label read differs between the four
        /// handlers.
        /// </summary>
        private void Choise2_Released(object sender, EventArgs e)
        {
            // Shared debounce: an accepted tap on option 1, 3 or 4 also blocks this handler for
            // three seconds.
            if (m_LastChoise.AddSeconds(3) > DateTime.Now) { return; }
            m_LastChoise = DateTime.Now;

            m_GuessedOption = LblOption2.Text;
            // Case-insensitive match of the second label against CorrectAnswear. For question 2, a
            // label showing "2nd" matches and sets m_Won to true, while "1st" does not.
            if (m_CurrentQuestion.CorrectAnswear.ToLower().Equals(LblOption2.Text.ToLower()))
            {
                m_Won = true;
            }
            else
            {
                m_Won = false;
            }
            // Control passes to Finish with the guess and outcome already stored in the fields.
            Finish();
        }

        /// <summary>
        /// Handler for the first option label, following the same gate, compare and Finish sequence
        /// as the other three.
        /// </summary>
        private void Choise1_Released(object sender, EventArgs e)
        {
            // Any accepted option tap within the last three seconds makes this return early,
            // leaving the earlier result in place.
            if (m_LastChoise.AddSeconds(3) > DateTime.Now) { return; }
            m_LastChoise = DateTime.Now;

            m_GuessedOption = LblOption1.Text;
            // Example: with question 1, if RenderAnswers put "Kabul" in slot 1, "kabul" equals
            // "kabul" and the guess wins. If "Yerevan" landed there instead, it loses.
            if (m_CurrentQuestion.CorrectAnswear.ToLower().Equals(LblOption1.Text.ToLower()))
            {
                m_Won = true;
            }
            else
            {
                m_Won = false;
            }
            Finish();
        }
        /// <summary>
        /// Turns the stored outcome into drinks, result text, the finish button's color and a
        /// sound. It then swaps the question panel for the result panel. It does not leave the
        /// page: that waits for the finish button and GameFinished.
        /// </summary>
        private void Finish()
        {
            if (m_Won)
            {
                // Drinks are set up at the moment the answer is judged, always with Easy
                // difficulty, not when the finish button is pressed.
                MinigameHandler.SetupWinnerDrinks(MinigameHandler.Difficulty.Easy);
                LblIsCorrect.TextColor = Color.Green;
                // Only the fixed success line is shown. The guessed text is not repeated because
                // it equals the correct answer.
                LblIsCorrect.Text = "That was correct!";
                // Built from CorrectAnswear, not from the label text, so it shows the question's
                // own spelling and case even if the tapped label differed only in letter case.
                LblAnswear.Text = "The correct answer was indeed " + m_CurrentQuestion.CorrectAnswear + ".";
                Sound.PlaySound(Sound.SoundsMP3.won);
            }
            else
            {
                // On a wrong guess, loser drinks are set up with Easy difficulty before the
                // message below reads Globals.GetDrinks().
                MinigameHandler.SetupLooserDrinks(MinigameHandler.Difficulty.Easy);
                LblIsCorrect.TextColor = Color.DarkRed;
                // Example: a wrong guess of "Yerevan" gives "Yerevan was wrong! ", then the result
                // of DrinkWord(), a space, and then GetDrinks(), all on one line.
                LblIsCorrect.Text = m_GuessedOption + " was wrong! " + Globals.DrinkWord() + " " + Globals.GetDrinks();
                LblAnswear.Text = "The correct answer was: " + m_CurrentQuestion.CorrectAnswear + ".";
                // Only the losing branch swaps the finish button to red. The winning branch keeps
                // the green image set in the constructor.
                ImgFinish.Source =      ImageHandler.GetImage(ImageHandler.Images.btn_finish_red, ImageHandler.ImageType.Buttons);
                Sound.PlaySound(Sound.SoundsMP3.lost);
            }
            // Hides the question panel and shows the result panel. This runs for both outcomes
            // after the labels have been filled.
            PnlStart.IsVisible =  false;
            PnlFinish.IsVisible = true;
        }
        /// <summary>
        /// Handles the finish button on the result panel, behind its own three-second gate, and
        /// then leaves the minigame through GameFinished.
        /// </summary>
        private void Finish_Released(object sender, EventArgs e)
        {
            // Uses m_LastFinish, not the option timestamp, so pressing finish right after
            // answering is not blocked. A repeat press within three seconds is dropped, so
            // GameFinished runs at most once in that window.
            if (m_LastFinish.AddSeconds(3) > DateTime.Now) { return; }
            m_LastFinish = DateTime.Now;
            // The result was already decided and drinks were set up in Finish. This call only
            // hides the page and reports the outcome.
            GameFinished();
        }
        #endregion

        #region GUI metohds
        /// <summary>
        /// Sets up the round on the first appearance only. It starts the background sound, shows
        /// the player's name and chooses the question.
        /// </summary>
        protected override void OnAppearing()
        {
            // Guard so that reappearing, for example after an overlay closes, does not pick a
            // second question or add another number to the static used list.
            if (m_OnPage) { return; }
            m_OnPage = true;
            Sound.PlaySound(Sound.SoundsMP3.bkg_jungle);
            // Reads MinigameHandler.CurrentPlayer, which must already be set when the page
            // appears.
            LblName.Text = MinigameHandler.CurrentPlayer.Name;
            // The only caller of SetQuestionAndOptions here. m_CurrentQuestion stays null until
            // this line has run.
            SetQuestionAndOptions();
        }

        /// <summary>
        /// Places the four answers into the four option labels in a partly random order. Answears 1
        /// and 2 always stay together in one half (slots 1–2 or 3–4), and Answears 3 and 4 fill the
        /// other half. Each pair's order within its half is chosen separately, which gives 2×2×2 =
        /// 8 possible layouts rather than all 24 orderings.
        /// </summary>
        private void RenderAnswers()
        {
            // First choice decides which half holds which pair. A result of 1 puts Answears 1 and
            // 2 in slots 1–2; any other value sends them to slots 3–4 in the else branch.
            if (Globals.RandomNumber(1, 2) == 1)
            {
                // Order within the first half: 1 keeps Answear1 in slot 1; otherwise Answear2
                // takes slot 1 and Answear1 moves to slot 2.
                if (Globals.RandomNumber(1, 2) == 1)
                {
                    LblOption1.Text = m_CurrentQuestion.Answear1;
                    LblOption2.Text = m_CurrentQuestion.Answear2;
                }
                else
                {
                    LblOption2.Text = m_CurrentQuestion.Answear1;
                    LblOption1.Text = m_CurrentQuestion.Answear2;
                }

                // Independent choice for slots 3–4. For question 3 it could give slot 3 = "8" and
                // slot 4 = "7", leaving the correct "7" in slot 4.
                if (Globals.RandomNumber(1, 2) == 1)
                {
                    LblOption3.Text = m_CurrentQuestion.Answear3;
                    LblOption4.Text = m_CurrentQuestion.Answear4;
                }
                else
                {
                    LblOption4.Text = m_CurrentQuestion.Answear3;
                    LblOption3.Text = m_CurrentQuestion.Answear4;
                }
            }
            else
            {
                // Mirror layout: Answears 3 and 4 take slots 1–2, with their order chosen here.
                if (Globals.RandomNumber(1, 2) == 1)
                {
                    LblOption1.Text = m_CurrentQuestion.Answear3;
                    LblOption2.Text = m_CurrentQuestion.Answear4;
                }
                else
                {
                    LblOption2.Text = m_CurrentQuestion.Answear3;
                    LblOption1.Text = m_CurrentQuestion.Answear4;
                }

                // Answears 1 and 2 fill slots 3–4 in this branch. Since most questions list the
                // correct answer as Answear1, it then sits in slot 3 or slot 4.
                if (Globals.RandomNumber(1, 2) == 1)
                {
                    LblOption3.Text = m_CurrentQuestion.Answear1;
                    LblOption4.Text = m_CurrentQuestion.Answear2;
                }
                else
                {
                    LblOption4.Text = m_CurrentQuestion.Answear1;
                    LblOption3.Text = m_CurrentQuestion.Answear2;
                }
            }
        }
        #endregion

        #region Utillity methods
        /// <summary>
        /// Closes the minigame: it hides the page, then raises the won or lost event based on the
        /// outcome Finish already showed.
        /// </summary>
        private void GameFinished()
        {
            // The page is hidden before the event is raised. The string passed names this method
            // as the caller.
            PageHandler.HidePage("Knowledge.GameFinished()");
            if (m_Won)
            {
                // The flag is set before the won event is raised, so anything handling that event
                // can already read it as true. The lost branch does not touch it.
                MinigameHandler.WonWithAssign = true;
                MinigameHandler.RaiseMiniGameWon();
            }
            else
            {
                // A wrong guess only raises the lost event. Loser drinks were already set up in
                // Finish.
                MinigameHandler.RaiseMiniGameLost();
            }
        }

        /// <summary>
        /// Picks a question number not yet in the static used list, builds the matching Question,
        /// shows its text and lays out its answers. If the number drawn was already used, the
        /// method calls itself again and returns, so everything after the check runs exactly once,
        /// in the innermost call.
        /// </summary>
        private void SetQuestionAndOptions()
        {
            // Matches the highest case number in the switch below. It sets both the random range
            // passed to Globals.RandomNumber and the reset threshold.
            int amountOfQuestions = 70;
            // Drawn before the reset check, so a fresh list can still receive this number straight
            // away.
            int questionPicked = Globals.RandomNumber(1, amountOfQuestions);
            // The list is replaced once it holds more than 67 numbers. Example: after 68 different
            // questions have been asked, the next call starts with an empty list. Before any add,
            // the count is therefore at most 67, which leaves at least three of the 70 case
            // numbers free.
            if (CachedUsedQuestions.Count > amountOfQuestions - 3)
            {
                // Assigns a new list to the static field rather than clearing the old one. All
                // instances share the field, so every later page sees the fresh list.
                CachedUsedQuestions = new List<int>();
            }
            // A number is recorded as used as soon as it is drawn, before its question is shown or
            // answered.
            if (!CachedUsedQuestions.Contains(questionPicked))
            {
                // Any value RandomNumber returns is stored, including one that would fall through
                // to the default case below.
                CachedUsedQuestions.Add(questionPicked);
            }
            else
            {
                // A repeat draws again through recursion. Each failed draw adds one nested call,
                // and it only ends when an unused number comes up. Near the threshold, with 67
                // used, only three numbers can end it.
                SetQuestionAndOptions();
                return;
            }

            // Each case number from 1 to 70 maps to one hard-coded question. In every listed case,
            // CorrectAnswear repeats one of the four answers exactly, which is what the option
            // handlers compare against.
            switch (questionPicked)
            {
                // Every case has the same shape: question text, four answers in a fixed listed
                // order, and CorrectAnswear as a copy of one of them. RenderAnswers decides where
                // each answer is shown on screen.
                case 1:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What is the capital of Afghanistan?",
                            Answear1 = "Kabul",
                            Answear2 = "Kandahar",
                            Answear3 = "Yerevan",
                            Answear4 = "Shusha",
                            CorrectAnswear = "Kabul"
                        };
                        break;
                    }
                // Here the correct answer is Answear2, "2nd". With the pair layout it ends up in
                // slot 1 or 2 when answers 1 and 2 take the first half, and in slot 3 or 4
                // otherwise.
                case 2:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "You are at 3rd place in a race. What place are you in when you pass the person in 2nd place?",
                            Answear1 = "1st",
                            Answear2 = "2nd",
                            Answear3 = "3rd",
                            Answear4 = "None of the above",
                            CorrectAnswear = "2nd"
                        };
                        break;
                    }
                // Numeric answers are plain strings, so "7" is matched by text comparison and not
                // parsed as a number.
                case 3:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "How many colours are there in a rainbow?",
                            Answear1 = "5",
                            Answear2 = "6",
                            Answear3 = "7",
                            Answear4 = "8",
                            CorrectAnswear = "7"
                        };
                        break;
                    }
                case 4:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What do you call a time span of one thousand years?",
                            Answear1 = "Dome",
                            Answear2 = "Century",
                            Answear3 = "Millennium",
                            Answear4 = "Decade",
                            CorrectAnswear = "Millennium"
                        };
                        break;
                    }
                case 5:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "How many squares are there on a chess board?",
                            Answear1 = "36",
                            Answear2 = "49",
                            Answear3 = "64",
                            Answear4 = "81",
                            CorrectAnswear = "64"
                        };
                        break;
                    }
                case 6:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "In Japanese, what is the word for goodbye?",
                            Answear1 = "Adioiza",
                            Answear2 = "Sayonara",
                            Answear3 = "Nighiaga",
                            Answear4 = "Areveria",
                            CorrectAnswear = "Sayonara"
                        };
                        break;
                    }
                case 7:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "How many strings does a cello have?",
                            Answear1 = "3",
                            Answear2 = "4",
                            Answear3 = "5",
                            Answear4 = "6",
                            CorrectAnswear = "4"
                        };
                        break;
                    }
                case 8:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What is rum distilled from?",
                            Answear1 = "Sugar cane",
                            Answear2 = "Wheat",
                            Answear3 = "Corn",
                            Answear4 = "Apples & Pears",
                            CorrectAnswear = "Sugar cane"
                        };
                        break;
                    }
                // The correct answer is Answear3 here, so in RenderAnswers it travels with
                // Answear4 as a pair, not with Answear1.
                case 9:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What nationality of soldiers wear a white kilt?",
                            Answear1 = "Scottish",
                            Answear2 = "Spanish",
                            Answear3 = "Greeks",
                            Answear4 = "Irish",
                            CorrectAnswear = "Greeks"
                        };
                        break;
                    }
                case 10:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What is the capital of Argentina?",
                            Answear1 = "Buenos Aires",
                            Answear2 = "Córdoba",
                            Answear3 = "Huambo",
                            Answear4 = "Algiers",
                            CorrectAnswear = "Buenos Aires"
                        };
                        break;
                    }
                case 11:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What is the capital of Australia?",
                            Answear1 = "Canberra",
                            Answear2 = "Sydney",
                            Answear3 = "Melbourne",
                            Answear4 = "Tirana",
                            CorrectAnswear = "Canberra"
                        };
                        break;
                    }
                case 12:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What is the capital of Belgium?",
                            Answear1 = "Brussels",
                            Answear2 = "Antwerp",
                            Answear3 = "Riffa",
                            Answear4 = "Manama",
                            CorrectAnswear = "Brussels"
                        };
                        break;
                    }
                case 13:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What is the capital of Brazil?",
                            Answear1 = "Brasília",
                            Answear2 = "São Paulo",
                            Answear3 = "Rio de Janeiro",
                            Answear4 = "El Alto",
                            CorrectAnswear = "Brasília"
                        };
                        break;
                    }
                case 14:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What is the capital of Bulgaria?",
                            Answear1 = "Sofia",
                            Answear2 = "Plovdiv",
                            Answear3 = "Gaborone",
                            Answear4 = "Kuala Belait",
                            CorrectAnswear = "Sofia"
                        };
                        break;
                    }
                case 15:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What is the capital of Canada?",
                            Answear1 = "Ottawa",
                            Answear2 = "Toronto",
                            Answear3 = "Montreal",
                            Answear4 = "Douala",
                            CorrectAnswear = "Ottawa"
                        };
                        break;
                    }
                case 16:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What is the capital of Colombia?",
                            Answear1 = "Bogotá",
                            Answear2 = "Medellín",
                            Answear3 = "Beijing",
                            Answear4 = "Santiago",
                            CorrectAnswear = "Bogotá"
                        };
                        break;
                    }
                case 17:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What is the capital of India?",
                            Answear1 = "New Delhi",
                            Answear2 = "Mumbai",
                            Answear3 = "Bangalore",
                            Answear4 = "Gonaïves",
                            CorrectAnswear = "New Delhi"
                        };
                        break;
                    }
                case 18:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What is the capital of Lebanon?",
                            Answear1 = "Beirut",
                            Answear2 = "Tripoli",
                            Answear3 = "Riga",
                            Answear4 = "Daugavpils",
                            CorrectAnswear = "Beirut"
                        };
                        break;
                    }
                case 19:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What is the capital of New Zealand?",
                            Answear1 = "Wellington",
                            Answear2 = "Auckland",
                            Answear3 = "Rotterdam",
                            Answear4 = "Yaren",
                            CorrectAnswear = "Wellington"
                        };
                        break;
                    }
                case 20:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What is the capital of Nigeria?",
                            Answear1 = "Abuja",
                            Answear2 = "Lagos",
                            Answear3 = "Kano",
                            Answear4 = "Zinder",
                            CorrectAnswear = "Abuja"
                        };
                        break;
                    }
                case 21:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What is the capital of Switzerland?",
                            Answear1 = "Bern",
                            Answear2 = "Zürich",
                            Answear3 = "Geneva",
                            Answear4 = "Barentsburg",
                            CorrectAnswear = "Bern"
                        };
                        break;
                    }
                case 22:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "Which of the following is the longest running American animated TV show?",
                            Answear1 = "Simpsons",
                            Answear2 = "Rugrats",
                            Answear3 = "Family Guy",
                            Answear4 = "American Dad",
                            CorrectAnswear = "Simpsons"
                        };
                        break;
                    }
                // "-40" is matched as text. ToLower leaves the minus sign and digits unchanged, so
                // only a label showing exactly "-40" wins.
                case 23:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "At what temperature are Fahrenheit and Celsius the same?",
                            Answear1 = "20",
                            Answear2 = "0",
                            Answear3 = "-20",
                            Answear4 = "-40",
                            CorrectAnswear = "-40"
                        };
                        break;
                    }
                case 24:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What year was Facebook founded?",
                            Answear1 = "2000",
                            Answear2 = "2002",
                            Answear3 = "2004",
                            Answear4 = "2006",
                            CorrectAnswear = "2004"
                        };
                        break;
                    }
                // Question 25 also reappears in the default case below, with a different set of
                // answers but the same correct one.
                case 25:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What year was YouTube founded?",
                            Answear1 = "2005",
                            Answear2 = "2006",
                            Answear3 = "2007",
                            Answear4 = "2008",
                            CorrectAnswear = "2005"
                        };
                        break;
                    }
                case 26:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What is the largest type of cat animal in the world?",
                            Answear1 = "Lion",
                            Answear2 = "Puma",
                            Answear3 = "Liger",
                            Answear4 = "Siberian Tiger",
                            CorrectAnswear = "Liger"
                        };
                        break;
                    }
                case 27:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What are female elephants called?",
                            Answear1 = "Cows",
                            Answear2 = "Dogs",
                            Answear3 = "Cats",
                            Answear4 = "Goats",
                            CorrectAnswear = "Cows"
                        };
                        break;
                    }
                case 28:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "Bees are found on every continent of earth except for one, which is it?",
                            Answear1 = "Antarctica",
                            Answear2 = "Africa",
                            Answear3 = "Asia",
                            Answear4 = "Australia",
                            CorrectAnswear = "Antarctica"
                        };
                        break;
                    }
                case 29:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "How many hours a day in average does a cat sleep?",
                            Answear1 = "7-8",
                            Answear2 = "10-11",
                            Answear3 = "13-14",
                            Answear4 = "16-17",
                            CorrectAnswear = "13-14"
                        };
                        break;
                    }
                case 30:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What is the fastest land animal in the world?",
                            Answear1 = "Cheetah",
                            Answear2 = "Brown Hare",
                            Answear3 = "Antelope",
                            Answear4 = "Horse",
                            CorrectAnswear = "Cheetah"
                        };
                        break;
                    }
                case 31:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What is the largest land animal in the world?",
                            Answear1 = "Elephant",
                            Answear2 = "Brown Bear",
                            Answear3 = "White Bear",
                            Answear4 = "Rhino",
                            CorrectAnswear = "Elephant"
                        };
                        break;
                    }
                case 32:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What is the only continent on earth where Giraffes live in the wild?",
                            Answear1 = "Asia",
                            Answear2 = "Africa",
                            Answear3 = "Australia",
                            Answear4 = "South America",
                            CorrectAnswear = "Africa"
                        };
                        break;
                    }
                case 33:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "How many pairs of wings does a bee have?",
                            Answear1 = "1",
                            Answear2 = "2",
                            Answear3 = "3",
                            Answear4 = "4",
                            CorrectAnswear = "2"
                        };
                        break;
                    }
                case 34:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What type of animal is the largest primate in the world?",
                            Answear1 = "Gorilla",
                            Answear2 = "Mandrill",
                            Answear3 = "Orangutan",
                            Answear4 = "Chimpanzee",
                            CorrectAnswear = "Gorilla"
                        };
                        break;
                    }
                case 35:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What are baby goats called?",
                            Answear1 = "Kids",
                            Answear2 = "Babies",
                            Answear3 = "Goaties",
                            Answear4 = "Getties",
                            CorrectAnswear = "Kids"
                        };
                        break;
                    }
                case 36:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What is the most recognizable physical feature of the male lion?",
                            Answear1 = "Its mane",
                            Answear2 = "Its strength",
                            Answear3 = "Its size",
                            Answear4 = "Its claws",
                            CorrectAnswear = "Its mane"
                        };
                        break;
                    }
                case 37:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "How many legs does a spider have?",
                            Answear1 = "8",
                            Answear2 = "10",
                            Answear3 = "12",
                            Answear4 = "14",
                            CorrectAnswear = "8"
                        };
                        break;
                    }
                case 38:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "The crocodile species is believed to have been around for how many years?",
                            Answear1 = "200k",
                            Answear2 = "2 million",
                            Answear3 = "20 million",
                            Answear4 = "200 million",
                            CorrectAnswear = "200 million"
                        };
                        break;
                    }
                case 39:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What is the first element on the periodic table?",
                            Answear1 = "Hydrogen",
                            Answear2 = "Helium",
                            Answear3 = "Nitrogen",
                            Answear4 = "Neon",
                            CorrectAnswear = "Hydrogen"
                        };
                        break;
                    }
                case 40:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What is the centre of an atom called?",
                            Answear1 = "Nucleus",
                            Answear2 = "Proton",
                            Answear3 = "Electron",
                            Answear4 = "Neutron",
                            CorrectAnswear = "Nucleus"
                        };
                        break;
                    }
                case 41:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What is the main gas found in the air we breathe?",
                            Answear1 = "Nitrogen",
                            Answear2 = "Oxygen",
                            Answear3 = "Hydrogen",
                            Answear4 = "Helium",
                            CorrectAnswear = "Nitrogen"
                        };
                        break;
                    }
                case 42:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What is the longest river on Earth?",
                            Answear1 = "The Nile River",
                            Answear2 = "River Shannon",
                            Answear3 = "Vipava River",
                            Answear4 = "Amazon River",
                            CorrectAnswear = "The Nile River"
                        };
                        break;
                    }
                case 43:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "How many horns did Triceratops have?",
                            Answear1 = "1",
                            Answear2 = "3",
                            Answear3 = "5",
                            Answear4 = "7",
                            CorrectAnswear = "3"
                        };
                        break;
                    }
                case 44:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "The Hubble Space Telescope is named after which American astronomer?",
                            Answear1 = "Edwin Hubble",
                            Answear2 = "James Hubble",
                            Answear3 = "Ella Hubble",
                            Answear4 = "Jennifer Hubble",
                            CorrectAnswear = "Edwin Hubble"
                        };
                        break;
                    }
                case 45:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "Electric resistance is typically measured in what units?",
                            Answear1 = "Ohms",
                            Answear2 = "Volt",
                            Answear3 = "Ampere",
                            Answear4 = "Watts",
                            CorrectAnswear = "Ohms"
                        };
                        break;
                    }
                case 46:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What is the name of the biggest part of the human brain?",
                            Answear1 = "The cerebrum",
                            Answear2 = "Temporal lobe",
                            Answear3 = "Wernicke area",
                            Answear4 = "Broca area",
                            CorrectAnswear = "The cerebrum"
                        };
                        break;
                    }
                case 47:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "How many sides does a hexagon have?",
                            Answear1 = "4",
                            Answear2 = "6",
                            Answear3 = "8",
                            Answear4 = "10",
                            CorrectAnswear = "6"
                        };
                        break;
                    }
                case 48:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "How many points are there on a pentagram?",
                            Answear1 = "3",
                            Answear2 = "5",
                            Answear3 = "7",
                            Answear4 = "9",
                            CorrectAnswear = "5"
                        };
                        break;
                    }
                case 49:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What grain has the highest level of worldwide production?",
                            Answear1 = "Corn",
                            Answear2 = "Rice",
                            Answear3 = "Wheat",
                            Answear4 = "Carrots",
                            CorrectAnswear = "Corn"
                        };
                        break;
                    }
                case 50:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What is the name of the largest ocean on earth?",
                            Answear1 = "The Pacific Ocean",
                            Answear2 = "North Atlantic Ocean",
                            Answear3 = "Indian Ocean",
                            Answear4 = "Arctic Ocean",
                            CorrectAnswear = "The Pacific Ocean"
                        };
                        break;
                    }
                case 51:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What is the human body’s biggest organ?",
                            Answear1 = "The Skin",
                            Answear2 = "The Lung",
                            Answear3 = "The Heart",
                            Answear4 = "The Liver",
                            CorrectAnswear = "The Skin"
                        };
                        break;
                    }
                case 52:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "Which of the following applies for a domestic dog?",
                            Answear1 = "Carnivore",
                            Answear2 = "Omnivore",
                            Answear3 = "Herbivore",
                            Answear4 = "None",
                            CorrectAnswear = "Omnivore"
                        };
                        // Correct answer is Answear2 here, so it moves as a pair with Answear1 in
                        // RenderAnswers.
                        break;
                    }
                case 53:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "Ayers Rock in Australia is also know as what?",
                            Answear1 = "Uluru",
                            Answear2 = "Obongo",
                            Answear3 = "Andala",
                            Answear4 = "Irika",
                            CorrectAnswear = "Uluru"
                        };
                        break;
                    }
                case 54:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What state of the USA is the Grand Canyon located in?",
                            Answear1 = "Arizona",
                            Answear2 = "Las Vegas",
                            Answear3 = "Los Angeles",
                            Answear4 = "Buffalo",
                            CorrectAnswear = "Arizona"
                        };
                        break;
                    }
                case 55:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What is the next number in the Fibonacci sequence: 0, 1, 1, 2, 3, 5, 8, 13, 21, 34, ?",
                            Answear1 = "41",
                            Answear2 = "48",
                            Answear3 = "55",
                            Answear4 = "61",
                            CorrectAnswear = "55"
                        };
                        break;
                    }
                case 56:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "Botany is the study of?",
                            Answear1 = "Plants",
                            Answear2 = "Animals",
                            Answear3 = "Fish",
                            Answear4 = "Mountains",
                            CorrectAnswear = "Plants"
                        };
                        break;
                    }
                case 57:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "Now that Pluto is no longer included, how many planets are there in the Solar System?",
                            Answear1 = "6",
                            Answear2 = "7",
                            Answear3 = "8",
                            Answear4 = "9",
                            CorrectAnswear = "8"
                        };
                        break;
                    }
                case 58:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What is the hottest planet in the Solar System?",
                            Answear1 = "Venus",
                            Answear2 = "Jupiter",
                            Answear3 = "Mars",
                            Answear4 = "Saturnus",
                            CorrectAnswear = "Venus"
                        };
                        break;
                    }
                case 59:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What planet in the solar system is farthest from the Sun?",
                            Answear1 = "Neptune",
                            Answear2 = "Uranus",
                            Answear3 = "Saturnus",
                            Answear4 = "Mercury",
                            CorrectAnswear = "Neptune"
                        };
                        break;
                    }
                case 60:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What planet is closest in size to Earth?",
                            Answear1 = "Venus",
                            Answear2 = "Mars",
                            Answear3 = "Uranus",
                            Answear4 = "Jupiter",
                            CorrectAnswear = "Venus"
                        };
                        break;
                    }
                case 61:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What planet is closest to the Sun?",
                            Answear1 = "Mercury",
                            Answear2 = "Venus",
                            Answear3 = "Mars",
                            Answear4 = "Saturn",
                            CorrectAnswear = "Mercury"
                        };
                        break;
                    }
                case 62:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What kind of bridge is the Golden Gate Bridge in San Francisco?",
                            Answear1 = "Arch Bridge",
                            Answear2 = "Suspension Bridge",
                            Answear3 = "Moveable Bridge",
                            Answear4 = "Truss Bridge",
                            CorrectAnswear = "Suspension Bridge"
                        };
                        break;
                    }
                case 63:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "The Panama Canal joins which two oceans?",
                            Answear1 = "Atlantic and Pacific",
                            Answear2 = "Arctic and Indian",
                            Answear3 = "Indian and Southern",
                            Answear4 = "Southern and Pacific",
                            CorrectAnswear = "Atlantic and Pacific"
                        };
                        break;
                    }
                case 64:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "In what country is the Taj Mahal found?",
                            Answear1 = "Japan",
                            Answear2 = "China",
                            Answear3 = "Vietnam",
                            Answear4 = "India",
                            CorrectAnswear = "India"
                        };
                        break;
                    }
                case 65:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What year did the Eiffel Tower open?",
                            Answear1 = "1820",
                            Answear2 = "1857",
                            Answear3 = "1889",
                            Answear4 = "1903",
                            CorrectAnswear = "1889"
                        };
                        break;
                    }
                case 66:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "Which country gave the Statue of Liberty to the USA as a gift?",
                            Answear1 = "Spain",
                            Answear2 = "Canada",
                            Answear3 = "Italy",
                            Answear4 = "France",
                            CorrectAnswear = "France"
                        };
                        break;
                    }
                case 67:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What is the chemical symbol of gold?",
                            Answear1 = "Ag",
                            Answear2 = "Au",
                            Answear3 = "Gu",
                            Answear4 = "Ga",
                            CorrectAnswear = "Au"
                        };
                        break;
                    }
                case 68:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What metal has the chemical symbol Pb?",
                            Answear1 = "Iron",
                            Answear2 = "Zink",
                            Answear3 = "Lead",
                            Answear4 = "Copper",
                            CorrectAnswear = "Lead"
                        };
                        break;
                    }
                case 69:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "Stratus, cirrus, cumulus and nimbus are types of what?",
                            Answear1 = "Colors",
                            Answear2 = "Plants",
                            Answear3 = "Mountains",
                            Answear4 = "Clouds",
                            CorrectAnswear = "Clouds"
                        };
                        break;
                    }
                // The last numbered case, equal to amountOfQuestions. Adding a question means
                // adding a case here and raising that constant together.
                case 70:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "Chiffon, marble and bundt are types of what?",
                            Answear1 = "Cake",
                            Answear2 = "Nuts",
                            Answear3 = "Fruit",
                            Answear4 = "Icecream",
                            CorrectAnswear = "Cake"
                        };
                        break;
                    }
                // Catches any drawn value that no case lists. That value still went into the used
                // list above, so it counts toward the reset threshold like any other.
                default:
                    {
                        m_CurrentQuestion = new Question()
                        {
                            Text = "What year was YouTube founded?",
                            Answear1 = "2003",
                            Answear2 = "2004",
                            Answear3 = "2005",
                            Answear4 = "2006",
                            CorrectAnswear = "2005"
                        };
                        break;
                    }
            }

            // Both lines run after the switch, so every path, default included, shows its question
            // text and fills all four option labels from m_CurrentQuestion.
            LblQuestion.Text = m_CurrentQuestion.Text;
            // The labels are filled only after m_CurrentQuestion is assigned, so a handler reading
            // them always compares against the same question's answers.
            RenderAnswers();
        }
        #endregion

        #region SubClasses
        /// <summary>
        /// Plain data holder for one question: its text, four answers in listed order and the
        /// correct answer's text. It is private to this page and is built only inside
        /// SetQuestionAndOptions.
        /// </summary>
        private class Question
        {
            /// <summary>
            /// Every field starts as an empty string, so a field left out of an initializer reads
            /// as "" rather than null.
            /// </summary>
            public string Text = "";
            public string Answear1 = "";
            public string Answear2 = "";
            public string Answear3 = "";
            public string Answear4 = "";
            /// <summary>
            /// Must equal one of Answear1 to Answear4, ignoring case, for any option tap to count
            /// as a win. It is also copied verbatim into the result text.
            /// </summary>
            public string CorrectAnswear = "";
        }
        #endregion
    }
}
