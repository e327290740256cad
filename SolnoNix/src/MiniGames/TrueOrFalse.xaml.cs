/*
 * Runs a one-question true-or-false mini game page. On its first appearance it draws a random
 * question number, skipping numbers already drawn during the app's run, and shows that statement.
 * Pressing True or False compares the choice with the question's stored truth value, sets up
 * winner or loser drinks through MinigameHandler, plays a sound and shows the result with its
 * explanation. Pressing Finish hides the page and raises the mini game's won or lost event from
 * the last evaluated answer. Answer presses and Finish presses are each throttled to one per three
 * seconds.
 */
using SolnoNix.Classes;

using System;
using System.Collections.Generic;

using Xamarin.Forms;

namespace SolnoNix.MiniGames
{
	public partial class TrueOrFalse : ContentPage
	{
		/// <summary>
		/// Static, so the record of drawn question numbers outlives this page and carries into
		/// every later TrueOrFalse instance; only GetEnglishQuestions adds to it or replaces it.
		/// </summary>
		public static List<int> CachedUsedQuestions = new List<int>();
		/// <summary>
		/// Result of the last evaluated answer, which GameFinished reads to choose won or lost; it
		/// stays false if Finish is pressed before any answer has been evaluated.
		/// </summary>
		bool m_Won;
		/// <summary>
		/// Filled by GetEnglishQuestions during the first OnAppearing and read by both answer
		/// handlers, so the question must be drawn before either button is handled.
		/// </summary>
		Question m_CurrentQuestion;
		/// <summary>
		/// Time of the last accepted Finish press. It starts at DateTime.MinValue, so adding three
		/// seconds cannot overflow and the first press always passes the check.
		/// </summary>
		DateTime m_LastFinish;
		/// <summary>
		/// Time of the last accepted answer press, also starting at DateTime.MinValue so the first
		/// answer is always evaluated.
		/// </summary>
		DateTime m_LastAnswer;
		/// <summary>
		/// Set by the first OnAppearing so that later appearances of the same page instance keep
		/// the same question and do not restart the music.
		/// </summary>
		bool m_OnPage;
		/// <summary>
		/// One statement: Text is shown before answering, CorrectAnswear is the explanation shown
		/// afterwards for either button, and Answear is the statement's truth value that the
		/// pressed button is compared with.
		/// </summary>
		private class Question
		{
			public string Text = "";
			public string CorrectAnswear = "";
			public bool Answear;
		}
		/// <summary>
		/// Returning true tells Xamarin.Forms the back press has been handled, so the default back
		/// navigation is cancelled and only Globals.StartExitPage runs.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			Globals.StartExitPage();
			return true;
		}

		public TrueOrFalse()
		{
			InitializeComponent();

			ImgName.Source = ImageHandler.GetImage(ImageHandler.Images.name_panel, ImageHandler.ImageType.GUI);

            // The hills background is only assigned in low-graphics mode; in high-graphics mode
            // this code leaves ImgBackground.Source as it is.
            if (!Globals.IsHighGFX())
            {
                ImgBackground.Source = ImageHandler.GetImage(ImageHandler.Images.bkg_hills2, ImageHandler.ImageType.Backgrounds);
            }

			ImgPage.Source = ImageHandler.GetImage(ImageHandler.Images.gui_page, ImageHandler.ImageType.GUI);
			ImgHeader.Source = ImageHandler.GetImage(ImageHandler.Images.header_trueorfalse, ImageHandler.ImageType.GUI);
			ImgTrue.Source = ImageHandler.GetImage(ImageHandler.Images.btn_true, ImageHandler.ImageType.Buttons);
			ImgFalse.Source = ImageHandler.GetImage(ImageHandler.Images.btn_false, ImageHandler.ImageType.Buttons);
			// The finish button starts green; a wrong answer swaps it for the red image, while a
			// correct answer leaves it green.
			ImgFinish.Source = ImageHandler.GetImage(ImageHandler.Images.btn_finish_green, ImageHandler.ImageType.Buttons);

			// The three Released handlers make up the whole game flow: either answer button
			// evaluates the question, and the finish button ends the game.
			ImgTrue.Released += True_Released;
			ImgFalse.Released += False_Released;
			ImgFinish.Released += Finish_Released;
			// Hides the navigation bar, so leaving the page goes through OnBackButtonPressed or
			// the finish button.
			NavigationPage.SetHasNavigationBar(this, false);

			// Label sizes come from CFont categories: the start and explanation labels use
			// GameText, and the result and question labels use Title.
			LblStart.FontSize = CFont.GetFontSize(CFont.F_Size.GameText);
			LblAnswear.FontSize = CFont.GetFontSize(CFont.F_Size.GameText);
			LblIsCorrect.FontSize = CFont.GetFontSize(CFont.F_Size.Title);
			LblQuestion.FontSize = CFont.GetFontSize(CFont.F_Size.Title);
		}

		private void Finish_Released(object sender, EventArgs e)
		{
			// Accepts at most one Finish press every three seconds. For example, a press at
			// 10:00:00 is accepted; one at 10:00:02 fails because 10:00:03 is still later than
			// now; one at 10:00:04 runs. This stops a double tap from hiding the page and raising
			// the result twice.
			if (m_LastFinish.AddSeconds(3) > DateTime.Now)
			{
				return;
			}
			// The time is recorded before GameFinished runs, so a press arriving while it is still
			// working is already throttled.
			m_LastFinish = DateTime.Now;
			GameFinished();
		}

		private void False_Released(object sender, EventArgs e)
		{
			// The panels are switched before the throttle check, so a press that is ignored still
			// leaves the result panel showing.
			PnlStart.IsVisible = false;
			PnlFinish.IsVisible = true;
			// A press within three seconds of the last accepted answer is ignored. Tapping False
			// right after True therefore keeps the first result and its drinks setup.
			if (m_LastAnswer.AddSeconds(3) > DateTime.Now)
			{
				return;
			}
			m_LastAnswer = DateTime.Now;
			// Pressing False is correct when the statement's stored value is false.
			if (!m_CurrentQuestion.Answear)
			{
				// Drinks are always set up with Easy difficulty for this game, for both a win and
				// a loss.
				MinigameHandler.SetupWinnerDrinks(MinigameHandler.Difficulty.Easy);
				m_Won = true;
				Sound.PlaySound(Sound.SoundsMP3.won);
				LblIsCorrect.TextColor = Color.Green;
				LblIsCorrect.Text = "CORRECT!";
				// The explanation is shown whether the answer was right or wrong.
				LblAnswear.Text = m_CurrentQuestion.CorrectAnswear;
			}

			else
			{
				m_Won = false;
				MinigameHandler.SetupLooserDrinks(MinigameHandler.Difficulty.Easy);
				// Picks one of two losing sounds at random: only a result of 1 plays lost, and any
				// other value plays lost2.
				if (Globals.RandomNumber(1, 2) == 1)
				{
					Sound.PlaySound(Sound.SoundsMP3.lost);
				}
				else
				{
					Sound.PlaySound(Sound.SoundsMP3.lost2);
				}
				LblIsCorrect.TextColor = Color.DarkRed;
				// The text is built after SetupLooserDrinks has been called, so it reads the drink
				// word and count from Globals at that point.
				LblIsCorrect.Text = "WRONG! " + Globals.DrinkWord() + ": " + Globals.GetDrinks();
				LblAnswear.Text = m_CurrentQuestion.CorrectAnswear;
				// The red finish image marks a loss, and it stays red for the rest of this page.
				ImgFinish.Source = ImageHandler.GetImage(ImageHandler.Images.btn_finish_red, ImageHandler.ImageType.Buttons);
			}
		}

		/// <summary>
		/// Same flow as False_Released with the comparison reversed: pressing True is correct when
		/// Answear is true. The only other difference is that a loss here always plays the lost
		/// sound.
		/// </summary>
		private void True_Released(object sender, EventArgs e)
		{
			PnlStart.IsVisible = false;
			PnlFinish.IsVisible = true;
			if (m_LastAnswer.AddSeconds(3) > DateTime.Now)
			{
				return;
			}
			m_LastAnswer = DateTime.Now;
			// A match between the stored value and the True button counts as a win and sets m_Won,
			// which GameFinished reads later.
			if (m_CurrentQuestion.Answear)
			{
				MinigameHandler.SetupWinnerDrinks(MinigameHandler.Difficulty.Easy);
				m_Won = true;
				Sound.PlaySound(Sound.SoundsMP3.won);
				LblIsCorrect.TextColor = Color.Green;
				LblIsCorrect.Text = "CORRECT!";
				LblAnswear.Text = m_CurrentQuestion.CorrectAnswear;
			}

			else
			{
				// Loser drinks are set up before the label below reads the drink count from
				// Globals.
				MinigameHandler.SetupLooserDrinks(MinigameHandler.Difficulty.Easy);
				m_Won = false;
				Sound.PlaySound(Sound.SoundsMP3.lost);
				LblIsCorrect.TextColor = Color.DarkRed;
				LblIsCorrect.Text = "WRONG! " + Globals.DrinkWord() + ": " + Globals.GetDrinks();
				LblAnswear.Text = m_CurrentQuestion.CorrectAnswear;
				ImgFinish.Source = ImageHandler.GetImage(ImageHandler.Images.btn_finish_red, ImageHandler.ImageType.Buttons);
			}
		}
		protected override void OnAppearing()
		{
			// OnAppearing can fire again for the same page instance when it becomes visible again.
			// The guard keeps the first question, so the result shown and m_Won still refer to the
			// same statement.
			if (m_OnPage)
			{
				return;
			}
			m_OnPage = true;
			// Starts the game's background track once per page instance.
			Sound.PlaySound(Sound.SoundsMP3.bkg_trueorfalse);
			LblName.Text = MinigameHandler.CurrentPlayer.Name;
			// Both language settings draw from GetEnglishQuestions.
			if (Globals.Language == Globals.Languages.ENG)
			{
				GetEnglishQuestions();
			}
			else
			{
				GetEnglishQuestions();
			}
			// m_CurrentQuestion is set by now, because every draw that reaches the switch assigns
			// it through a case or the default.
			LblStart.Text = m_CurrentQuestion.Text;
		}

		void GameFinished()
		{
			// The page is hidden before the result event is raised. The string passed in labels
			// the call site for PageHandler.
			PageHandler.HidePage("TrueOrFalse.GameFinished()");
			if (m_Won)
			{
				// WonWithAssign is set before RaiseMiniGameWon, so it is already true while the
				// won event is being raised; it is only ever set to true here.
				MinigameHandler.WonWithAssign = true;
				MinigameHandler.RaiseMiniGameWon();
			}

			else
			{
				MinigameHandler.RaiseMiniGameLost();
			}
		}

		/// <summary>
		/// Draws a question number that is not in CachedUsedQuestions, records it, and assigns the
		/// matching question to m_CurrentQuestion. It calls itself again whenever the number has
		/// already been used.
		/// </summary>
		void GetEnglishQuestions()
		{
			// Used both as the upper bound passed to Globals.RandomNumber and to work out the
			// reset threshold, upperRand - 3 = 66.
			int upperRand = 69;
			int testRand = Globals.RandomNumber(0, upperRand);
			// The history is emptied at the start of a draw once it holds more than 66 numbers.
			// For example, when the 67th distinct number is stored, the next call clears the list,
			// and that call's number becomes the only entry, so questions may repeat from then on.
			if (CachedUsedQuestions.Count > upperRand - 3)
			{
				CachedUsedQuestions = new List<int>();
			}
			// A number not yet used is recorded before the switch, so it counts as used even if it
			// falls to the default question.
			if (!CachedUsedQuestions.Contains(testRand))
			{
				CachedUsedQuestions.Add(testRand);
			}
			else
			{
				// A repeated number triggers a fresh draw through recursion. The return stops this
				// outer call from running the switch, so the recursive call's question is not
				// overwritten.
				GetEnglishQuestions();
				return;
			}

			// Each number maps to one fixed question. Some pairs state the same fact with opposite
			// truth values, such as 44 and 45 (70% or 95% water cover) or 47 and 48 (the year the
			// Titanic sank).
			switch (testRand)
			{
				case 0:
				m_CurrentQuestion = new Question
				{
					Text = "There is a law in Colombia that says that all radio stations and TV stations has to play the National Anthem at twice every day.",
					CorrectAnswear = "The law was created in 1995, all stations are needed to play ¡Oh gloria inmarcesible! (O Unfading Glory) at 6AM and 6PM every day.",
					Answear = true
				};
				break;
				case 1:
				m_CurrentQuestion = new Question
				{
					Text = "If you accidentally hit an animal with your car in West Virginia USA, you can freely take it home to eat.",
					CorrectAnswear = "According to code §20-2-4, you have the right to take home and eat a wounded/killed animal thats been struck by a motor vehicle.",
					Answear = true
				};
				break;
				case 2:
				m_CurrentQuestion = new Question
				{
					Text = "Fugo (pufferfish) is a deadly fish in Japan. It's skin and organs contain a lethal poison called tetrodotoxin. It's free to catch the fish and sell it eventhough it's very deadly.",
					CorrectAnswear = "Fugo is controlled by law in Japan. It can however appear in supermarkets or restaurants prepared by a qualified and very well trained chef.",
					Answear = false
				};
				break;
				case 3:
				m_CurrentQuestion = new Question
				{
					Text = "You can be fined if you drive wearing flip-flops in Portugal.",
					CorrectAnswear = "The police can according to law fine drivers wearing flip-flops for up to €200.",
					Answear = true
				};
				break;
				case 4:
				m_CurrentQuestion = new Question
				{
					Text = "For an entire week each year in Bogota, Colombia, personal vehicles are not permitted to be driven on the streets.",
					CorrectAnswear = "This only last for 1 day of the year, not an entire week. During that day on vehicles such as buseses and taxis are allowed.",
					Answear = false
				};
				break;
				case 5:
				m_CurrentQuestion = new Question
				{
					Text = "Saudi Arabia has banned Valentine’s day.",
					CorrectAnswear = "All Valentine’s Day items are banned for sale in Saudi Arabia. Muslims are not allowed to celebrate the holiday, and non-Muslims are only allowed to celebrate behind closed doors.",
					Answear = true
				};
				break;
				case 6:
				m_CurrentQuestion = new Question
				{
					Text = "You are not allowed to use Facebook or YouTube in China, but it is okay to use Twitter.",
					CorrectAnswear = "China has banned all three social media networks..",
					Answear = false
				};
				break;
				case 7:
				m_CurrentQuestion = new Question
				{
					Text = "It's allowed to draw or write on money in the UK.",
					CorrectAnswear = "It's not allowed to draw or write (scribble) on it.",
					Answear = false
				};
				break;
				case 8:
				m_CurrentQuestion = new Question
				{
					Text = "Milkyway galaxy is estimated to have between 100-400 million stars.",
					CorrectAnswear = "Our galaxy is actually estimated to have between 100-400 BILLION stars.",
					Answear = false
				};
				break;
				case 9:
				m_CurrentQuestion = new Question
				{
					Text = "The earilest Egyptian pyramid is estimated to be built app. 4600years ago.",
					CorrectAnswear = "The pyramid of Djoser is estimated to be constructed between 2630 BC and 2611 BC.",
					Answear = true
				};
				break;
				case 10:
				m_CurrentQuestion = new Question
				{
					Text = "You can walk on the streets in Barcelona wearing a bikini, swimming suit or go bare-chested without being fined.",
					CorrectAnswear = "This used to be true until 2011, but today it's not allowed.",
					Answear = false
				};
				break;
				case 11:
				m_CurrentQuestion = new Question
				{
					Text = "The moon is app. 4 times smaller than the earth.",
					CorrectAnswear = "The moon is indeed 4 times smaller (27 percent to be exact).",
					Answear = true
				};
				break;
				case 12:
				m_CurrentQuestion = new Question
				{
					Text = "Cheddar cheese is only produced in the English village of Cheddar in Somerset.",
					CorrectAnswear = "There are no rules to where ‘cheddar cheese’ can be produced.",
					Answear = false
				};
				break;
				case 13:
				m_CurrentQuestion = new Question
				{
					Text = "You can be arrested if you use binoculars near and airport in Egypt.",
					CorrectAnswear = "You can be detained or arrested if you use binoculars at an airport due to security risks.",
					Answear = true
				};
				break;
				case 14:
				m_CurrentQuestion = new Question
				{
					Text = "If you chew gum on metro trains in Singapore you will be fined.",
					CorrectAnswear = "Import of chewing gum has been banned since 2004 because people was sticking gums into train doors.",
					Answear = true
				};
				break;
				case 15:
				m_CurrentQuestion = new Question
				{
					Text = "App. 25% of the human bones are in the feet.",
					CorrectAnswear = "There are 52 bones in the feet and 206 in the whole body.",
					Answear = true
				};
				break;
				case 16:
				m_CurrentQuestion = new Question
				{
					Text = "A person sheds 10 pounds of skin during their lifetime in average.",
					CorrectAnswear = "They actually shed 4 times as much, approximately 40 pounds.",
					Answear = false
				};
				break;
				case 17:
				m_CurrentQuestion = new Question
				{
					Text = "12.000 is the record for the most needles inserted into the head.",
					CorrectAnswear = "It is in fact 2,188.",
					Answear = false
				};
				break;
				case 18:
				m_CurrentQuestion = new Question
				{
					Text = "The fastest time a Rubik’s Cube was solved with only one hand is 29 seconds.",
					CorrectAnswear = "It is actually 12.56 seconds",
					Answear = false
				};
				break;
				case 19:
				m_CurrentQuestion = new Question
				{
					Text = "The earth is 9 billion years old.",
					CorrectAnswear = "The age of the Earth is actually 4.54 billion years.",
					Answear = false
				};
				break;
				case 20:
				m_CurrentQuestion = new Question
				{
					Text = "Is it true that lightning NEVER strikes in the same place twice.",
					CorrectAnswear = "It can often strike in the same place twice. Especially high buildings like The Empire State Building, ESB gets struck over 100 times a year.",
					Answear = false
				};
				break;
				case 21:
				m_CurrentQuestion = new Question
				{
					Text = "If you cry in space the tears float away in space.",
					CorrectAnswear = "It's false, tears stick to the face",
					Answear = false
				};
				break;
				case 22:
				m_CurrentQuestion = new Question
				{
					Text = "Both halves of an earthworm can regrow their bodies if the worm was cut in half.",
					CorrectAnswear = "The earthworm can only regrow the body from one half.",
					Answear = false
				};
				break;
				case 23:
				m_CurrentQuestion = new Question
				{
					Text = "A trillion different smells is approximate amount of smells the human can distinguish.",
					CorrectAnswear = "Dogs can distinguish a lot more, but humans are still pretty amazing.",
					Answear = true
				};
				break;
				case 24:
				m_CurrentQuestion = new Question
				{
					Text = "Babies have more bones than adults have.",
					CorrectAnswear = "Many bones in the body fuse together as they get older into a single bone.",
					Answear = true
				};
				break;
				case 25:
				m_CurrentQuestion = new Question
				{
					Text = "Napoleon Bonaparte was very short.",
					CorrectAnswear = "Napoleon Bonaparte was above average height during the time he lived.",
					Answear = false
				};
				break;
				case 26:
				m_CurrentQuestion = new Question
				{
					Text = "Goldfish has a very short memory of four seconds.",
					CorrectAnswear = "It's commonly believed that goldfishes dont remember much, but they can actually remember for a longer period of time.",
					Answear = false
				};
				break;
				case 27:
				m_CurrentQuestion = new Question
				{
					Text = "There are less human cells than there are cells of bacteria in the human body.",
					CorrectAnswear = "There are 10 times as many bacteria cells in the human body.",
					Answear = true
				};
				break;
				case 28:
				m_CurrentQuestion = new Question
				{
					Text = "When you die, fingernails and hair keeps growing.",
					CorrectAnswear = "They do not keep growing.",
					Answear = false
				};
				break;
				case 29:
				m_CurrentQuestion = new Question
				{
					Text = "Birds are descendents from dinosaurs.",
					CorrectAnswear = "All birds alive today are decendents from dinosaurs, so all dinosaurs did not die out.",
					Answear = true
				};
				break;
				case 30:
				m_CurrentQuestion = new Question
				{
					Text = "The creation of pennies and nickels in the US cost more than the value of the actual money.",
					CorrectAnswear = "Indeed it does, in 2013 it cost the taxpayers more than $100 million to create the coins.",
					Answear = true
				};
				break;
				case 31:
				m_CurrentQuestion = new Question
				{
					Text = "In the northern and southern part of the world, the water spirals down the toilet in opposite directions.",
					CorrectAnswear = "It does not, it's the same on all places.",
					Answear = false
				};
				break;
				case 32:
				m_CurrentQuestion = new Question
				{
					Text = "The first man to urinate on the moon was Buzz Aldrin during Apollo 11.",
					CorrectAnswear = "He was not the first to stand on the moon but he was the first to urinate in his space-suit.",
					Answear = true
				};
				break;
				case 33:
				m_CurrentQuestion = new Question
				{
					Text = "All humans can breathe and swallow at the same time.",
					CorrectAnswear = "It's not possible for humans to do this.",
					Answear = false
				};
				break;
				case 34:
				m_CurrentQuestion = new Question
				{
					Text = "The closest galaxy to our galaxy is Canis Major Dwarf Galaxy.",
					CorrectAnswear = "It is, many think Andromeda is closer but that is in fact the closest spiral galaxy.",
					Answear = true
				};
				break;
				case 35:
				m_CurrentQuestion = new Question
				{
					Text = "The company behind the famous Segways owner died driving his segway off a cliff.",
					CorrectAnswear = "The owner Jimi Heselden died from this tragic accident in 2010.",
					Answear = true
				};
				break;
				case 36:
				m_CurrentQuestion = new Question
				{
					Text = "The center of the earth, which is the hottest part of earth is actually solid.",
					CorrectAnswear = "The core is solid due to high pressure.",
					Answear = true
				};
				break;
				case 37:
				m_CurrentQuestion = new Question
				{
					Text = "The country with the most wins in the World Cup Soccer Championship is Brazil.",
					CorrectAnswear = "Brazil has won five times. After them comes Italy with 4 wins, then Germany with 3 Wins.",
					Answear = true
				};
				break;
				case 38:
				m_CurrentQuestion = new Question
				{
					Text = "The inventor of Champagne was a monk called Dom Perignon.",
					CorrectAnswear = "He did not invent it but he had certain rule for winemaking that helped make it famous.",
					Answear = false
				};
				break;
				case 39:
				m_CurrentQuestion = new Question
				{
					Text = "The first movie ever made was Arrival of a Train from brothers Lumiere in 1896.",
					CorrectAnswear = "This is considered the first movie ever made, there are however images combined into movies that predates this one.",
					Answear = true
				};
				break;
				case 40:
				m_CurrentQuestion = new Question
				{
					Text = "Chocolate can be very dangerious for dogs to eat.",
					CorrectAnswear = "Chocolate contains the substance theobromine which is very toxic for dogs.",
					Answear = true
				};
				break;
				case 41:
				m_CurrentQuestion = new Question
				{
					Text = "The universe is app. 13.8 billion years old.",
					CorrectAnswear = "The universe is indeed app. 13.8 billion years old.",
					Answear = true
				};
				break;
				// There is no case 42, so a draw of 42 is recorded as used and then gets the
				// default question.
				case 43:
				m_CurrentQuestion = new Question
				{
					Text = "The universe is app. 8.6 billion years old.",
					CorrectAnswear = "The universe is actually app. 13.8 billion years old.",
					Answear = false
				};
				break;
				case 44:
				m_CurrentQuestion = new Question
				{
					Text = "Water covers app. 70% of the earths surface.",
					CorrectAnswear = "It covers 70.8% of the surface.",
					Answear = true
				};
				break;
				case 45:
				m_CurrentQuestion = new Question
				{
					Text = "Water covers app. 95% of the earths surface.",
					CorrectAnswear = "It actually covers 70.8% of the surface.",
					Answear = false
				};
				break;
				case 46:
				m_CurrentQuestion = new Question
				{
					Text = "The moon is about one quarter the size of the earth.",
					CorrectAnswear = "The moon is about one quarter the size of the earth. It also weighs 80times less than the earth.",
					Answear = true
				};
				break;
				case 47:
				m_CurrentQuestion = new Question
				{
					Text = "Titanic sank 1931.",
					CorrectAnswear = "It actually sank between 14 april 1912 – 15 april 1912.",
					Answear = false
				};
				break;
				case 48:
				m_CurrentQuestion = new Question
				{
					Text = "Titanic sank 1912.",
					CorrectAnswear = "It sank between 14 april 1912 – 15 april 1912.",
					Answear = true
				};
				break;
				case 49:
				m_CurrentQuestion = new Question
				{
					Text = "Apollo 11 was the first manned mission that landed on the moon.",
					CorrectAnswear = "They did indeed land first on 20 July 1969.",
					Answear = true
				};
				break;
				case 50:
				m_CurrentQuestion = new Question
				{
					Text = "Leonardo da Vinci was born 1452.",
					CorrectAnswear = "He lived between April 15 1452 and May 2 1519.",
					Answear = true
				};
				break;
				case 51:
				m_CurrentQuestion = new Question
				{
					Text = "Leonardo da Vinci was born 1574.",
					CorrectAnswear = "He was born 1452 on April 15 and died in 1519.",
					Answear = false
				};
				break;
				case 52:
				m_CurrentQuestion = new Question
				{
					Text = "Millions of years ago penguins could fly.",
					CorrectAnswear = "They could actually fly millions of years ago. But since than they have adapted more to a life in water.",
					Answear = true
				};
				break;
				case 53:
				m_CurrentQuestion = new Question
				{
					Text = "The Blue Whale hold the record for being the largest creature that has ever lived.",
					CorrectAnswear = "They do hold the record, they can become almost 30metres long.",
					Answear = true
				};
				break;
				case 54:
				m_CurrentQuestion = new Question
				{
					Text = "The earilest written language every discovered came from the land we today call Iraq.",
					CorrectAnswear = "The Sumerian language is one of the earliest known written languages from Mesopotamia (Iraq).",
					Answear = true
				};
				break;
				case 55:
				m_CurrentQuestion = new Question
				{
					Text = "One sugar cube sized piece of a neutron star weighs as much as Mount Everest.",
					CorrectAnswear = "It also weighs as much as an iron cube 700meters across (1.000.000.000 tons).",
					Answear = true
				};
				break;
				case 56:
				m_CurrentQuestion = new Question
				{
					Text = "The French and Indian fought in the Seven Years’ War.",
					CorrectAnswear = "It's actually the French and British. Although its commonly refered to as the French and Indian War.",
					Answear = false
				};
				break;
				case 57:
				m_CurrentQuestion = new Question
				{
					Text = "George Washington was the first president of the Unites States.",
					CorrectAnswear = "Indeed it was.",
					Answear = true
				};
				break;
				case 58:
				m_CurrentQuestion = new Question
				{
					Text = "Titanic was built in Detroit.",
					CorrectAnswear = "It was actually built in Belfast.",
					Answear = false
				};
				break;
				case 59:
				m_CurrentQuestion = new Question
				{
					Text = "Titanic was built in Belfast.",
					CorrectAnswear = "It was built in Northern Ireland.",
					Answear = true
				};
				break;
				case 60:
				m_CurrentQuestion = new Question
				{
					Text = "Crocodiles have no sweat glands so they use their mouths to release heat.",
					CorrectAnswear = "They often sleep with their mouth open to cool down.",
					Answear = true
				};
				break;
				case 61:
				m_CurrentQuestion = new Question
				{
					Text = "Butterflies are insects.",
					CorrectAnswear = "They are insects.",
					Answear = true
				};
				break;
				case 62:
				m_CurrentQuestion = new Question
				{
					Text = "Bats are mammals.",
					CorrectAnswear = "They are mammals.",
					Answear = true
				};
				break;
				case 63:
				m_CurrentQuestion = new Question
				{
					Text = "Cougar’s are herbivores.",
					CorrectAnswear = "They are carnivores and only eat meat.",
					Answear = false
				};
				break;
				case 64:
				m_CurrentQuestion = new Question
				{
					Text = "A dolphin is a mammal.",
					CorrectAnswear = "They are part of the mammals.",
					Answear = true
				};
				break;
				case 65:
				m_CurrentQuestion = new Question
				{
					Text = "Snakes have slimy skin.",
					CorrectAnswear = "Snakeskin is smooth and dry.",
					Answear = false
				};
				break;
				case 66:
				m_CurrentQuestion = new Question
				{
					Text = "Rabbits are born blind.",
					CorrectAnswear = "They are born blind but later get their eyesight.",
					Answear = true
				};
				break;
				case 67:
				m_CurrentQuestion = new Question
				{
					Text = "Sound travels faster through water than air.",
					CorrectAnswear = "It travels faster in water.",
					Answear = true
				};
				break;
				case 68:
				m_CurrentQuestion = new Question
				{
					Text = "Ice sinks in water.",
					CorrectAnswear = "It floats.",
					Answear = false
				};
				break;
				case 69:
				m_CurrentQuestion = new Question
				{
					Text = "It snows on Mars.",
					CorrectAnswear = "NASA’s Phoenix Mars Lander detected snow falling from the Martian clouds back in September 2008.",
					Answear = true
				};
				break;
				// The default handles every number without a case, including 42 and any value
				// outside 0 to 69, with an earth-age statement whose stored value is false.
				default:
				m_CurrentQuestion = new Question
				{
					Text = "The earth is 6.5 billion years old.",
					CorrectAnswear = "The age of the Earth is actually 4.54 billion years.",
					Answear = false
				};
				break;
			}
		}
	}
}
