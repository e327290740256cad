/*
 * Runs a timed arithmetic quiz: the player picks a difficulty, RenderEquation builds a random
 * three-term equation with four numeric choices, and a background countdown runs until an answer
 * is tapped or time reaches zero. Tapping an answer clears m_IsRunning, which stops the countdown,
 * marks the chosen slot right or wrong, sets drinks and, after a short delay, calls GameFinished.
 * The finish button, the post-answer delay and the timeout all lead to GameFinished, whose
 * m_Finished flag lets it act once: it hides the page and raises a won or lost event on
 * MinigameHandler.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

using SolnoNix.Classes;
using SolnoNix.Controls;
using static SolnoNix.Classes.Map;

namespace SolnoNix.MiniGames
{
	public partial class Mathematics : ContentPage
	{
		/// <summary>
		/// Seconds left in the countdown. OnAppearing resets it to 15 for display, and each start
		/// button replaces it with a random value for the chosen difficulty.
		/// </summary>
		private int m_Time = 15;
		/// <summary>
		/// Difficulty chosen by the start button: 0, 1 or 2. It picks both the equation form in
		/// RenderEquation and the drink count in SetWinDrinks.
		/// </summary>
		private int m_Difficult;
		/// <summary>
		/// Result read by GameFinished. It is set true only when the tapped label's text matches
		/// m_CorrectValue, and false on a wrong answer or timeout.
		/// </summary>
		private bool m_Won;
		/// <summary>
		/// Set true inside the countdown task; cleared by the first answer tap or by the timeout.
		/// Answer taps are ignored while it is false, and the countdown loop exits once it goes
		/// false.
		/// </summary>
		private bool m_IsRunning;

		/// <summary>
		/// Time of the last accepted answer tap, shared by all four answer buttons. A tap on any of
		/// them blocks taps on the others for three seconds.
		/// </summary>
		private DateTime m_Last1;
		/// <summary>
		/// Makes OnAppearing set up the page only the first time it appears.
		/// </summary>
		private bool m_OnPage;
		private DateTime m_LastStart;

		/// <summary>
		/// Result of the current equation. Answer labels are compared with it as text, so "42"
		/// matches only the label reading exactly "42".
		/// </summary>
		private int m_CorrectValue;
		private int m_Value1, m_Value2, m_Value3;

		/// <summary>
		/// Equation text saved before LblStart is overwritten, so the result and timeout messages
		/// can show "equation = result".
		/// </summary>
		private string m_PreviousText;

		private DateTime m_LastFinish;
		/// <summary>
		/// Guard that lets GameFinished run its body only once, whichever path reaches it first.
		/// </summary>
		private bool m_Finished;

		protected override bool OnBackButtonPressed ()
		{
			// Returning true consumes the back press, so the page is left only through the exit
			// page Globals shows.
			Globals.StartExitPage ();
			return true;
		}

		public Mathematics ()
		{
			InitializeComponent ();

			// All four answer buttons share the same guard-and-check logic and differ only in the
			// slot index they pass to WasCorrect.
			ImgBook1.Released += Answer1_Released;
			ImgBook2.Released += Answer2_Released;
			ImgBook3.Released += Answer3_Released;
			ImgBook4.Released += Answer4_Released;

			ImgBook1.Source = ImageHandler.GetImage ( ImageHandler.Images.btn_blue, ImageHandler.ImageType.Buttons );
			ImgBook2.Source = ImageHandler.GetImage ( ImageHandler.Images.btn_blue, ImageHandler.ImageType.Buttons );
			ImgBook3.Source = ImageHandler.GetImage ( ImageHandler.Images.btn_blue, ImageHandler.ImageType.Buttons );
			ImgBook4.Source = ImageHandler.GetImage ( ImageHandler.Images.btn_blue, ImageHandler.ImageType.Buttons );

			ImgTime.Source = ImageHandler.GetImage ( ImageHandler.Images.timer, ImageHandler.ImageType.Graphics );

			// Answer taps stay silent here because WasCorrect plays the won or lost sound itself.
			ImgBook1.UseSound = false;
			ImgBook2.UseSound = false;
			ImgBook3.UseSound = false;
			ImgBook4.UseSound = false;

			ImgFinish.Released += Finish_Released;

			ImgStart.Source = ImageHandler.GetImage ( ImageHandler.Images.btn_easy, ImageHandler.ImageType.Buttons );
			ImgStartX2.Source = ImageHandler.GetImage ( ImageHandler.Images.btn_normal, ImageHandler.ImageType.Buttons );
			ImgStartX3.Source = ImageHandler.GetImage ( ImageHandler.Images.btn_hard, ImageHandler.ImageType.Buttons );

			// The landscape background is loaded only when IsHighGFX returns false. RenderEquation
			// clears it later in either case.
			if (!Globals.IsHighGFX ()) 
			{
				ImgBackground.Source = ImageHandler.GetImage ( ImageHandler.Images.bkg_landscape, ImageHandler.ImageType.Backgrounds );
			}

			ImgPage.Source = ImageHandler.GetImage ( ImageHandler.Images.gui_page, ImageHandler.ImageType.GUI );
			ImgHeader.Source = ImageHandler.GetImage ( ImageHandler.Images.header_math, ImageHandler.ImageType.GUI );
			ImgName.Source = ImageHandler.GetImage ( ImageHandler.Images.name_panel, ImageHandler.ImageType.GUI );
			ImgFinish.Source = ImageHandler.GetImage ( ImageHandler.Images.btn_finish_green, ImageHandler.ImageType.Buttons );

			ImgScreen.Source = ImageHandler.GetImage ( ImageHandler.Images.screen_math, ImageHandler.ImageType.Graphics );
			ImgScreen2.Source = ImageHandler.GetImage ( ImageHandler.Images.screen_math2, ImageHandler.ImageType.Graphics );

			NavigationPage.SetHasNavigationBar ( this, false );
			LblStart.FontSize = CFont.GetFontSize ( CFont.F_Size.Items );
			LblCard.FontSize = CFont.GetFontSize ( CFont.F_Size.GameText );
			LblFinish.FontSize = CFont.GetFontSize ( CFont.F_Size.Items );
			LblTime.FontSize = CFont.GetFontSize ( CFont.F_Size.GameText );

			ImgStart.Released += Start_Released;
			ImgStartX2.Released += StartX2_Released;
			ImgStartX3.Released += StartX3_Released;

			LblStart.TextColor = Color.FromHex ( "#41260e" );
			LblCard.TextColor = Color.FromHex ( "#41260e" );
			LblFinish.TextColor = Color.FromHex ( "#41260e" );
			LblTime.TextColor = Color.FromHex ( "#41260e" );

			Lbl1.FontSize = CFont.GetFontSize ( CFont.F_Size.Title );
			Lbl2.FontSize = CFont.GetFontSize ( CFont.F_Size.Title );
			Lbl3.FontSize = CFont.GetFontSize ( CFont.F_Size.Title );
			Lbl4.FontSize = CFont.GetFontSize ( CFont.F_Size.Title );
		}

		private void Answer1_Released (object sender, EventArgs e)
		{
			// Taps before a round starts or after it ends are ignored, so an answer cannot be
			// judged twice or after the timeout.
			if (!m_IsRunning) return;

			// Debounce: a tap is rejected if the previous accepted answer tap on any button was
			// less than three seconds ago.
			if (m_Last1.AddSeconds ( 3 ) > DateTime.Now) return;

			m_Last1 = DateTime.Now;

			WasCorrect ( 0 );
		}

		private void Answer2_Released (object sender, EventArgs e)
		{
			if (!m_IsRunning) return;

			if (m_Last1.AddSeconds ( 3 ) > DateTime.Now) return;

			m_Last1 = DateTime.Now;

			WasCorrect ( 1 );
		}

		private void Answer3_Released (object sender, EventArgs e)
		{
			if (!m_IsRunning) return;

			if (m_Last1.AddSeconds ( 3 ) > DateTime.Now) return;

			m_Last1 = DateTime.Now;

			WasCorrect ( 2 );
		}

		private void Answer4_Released (object sender, EventArgs e)
		{
			if (!m_IsRunning) return;

			if (m_Last1.AddSeconds ( 3 ) > DateTime.Now) return;

			m_Last1 = DateTime.Now;

			WasCorrect ( 3 );
		}

		private void SetWinDrinks ()
		{
			// Hard sets RandomNumber(3, 4) drinks, normal always sets 2, and easy or any other
			// value sets RandomNumber(0, 1).
			if (m_Difficult == 2) 
			{
				Globals.SetDrinks ( Globals.RandomNumber ( 3, 4 ) );
			} 
			else if (m_Difficult == 1) 
			{
				Globals.SetDrinks ( 2 );
			} 
			else 
			{
				Globals.SetDrinks ( Globals.RandomNumber ( 0, 1 ) );
			}
		}

		/// <summary>
		/// The answer index runs from 0 to 3 and matches Lbl1–Lbl4 and ImgAnswear1–ImgAnswear4. Any
		/// other index only schedules GameFinished, with m_Won left at its previous value.
		/// </summary>
		private async void WasCorrect ( int answear )
		{
			// Clearing this first stops the countdown loop on its next check and blocks further
			// answer taps.
			m_IsRunning = false;

			MinigameHandler.SetupWinnerDrinks ( MinigameHandler.Difficulty.Easy );

			switch (answear) {
			case 0:
				// The comparison uses the label's text, so it depends on the labels holding the
				// exact ToString of an int, as RenderEquation writes them.
				if (m_CorrectValue.ToString () == Lbl1.Text)
				{
					//Correct!!
					ImgAnswear1.Source = ImageHandler.GetImage ( ImageHandler.Images.correct, ImageHandler.ImageType.Graphics );
					m_Won = true;

					// Drinks are set only on a correct answer. The loss message below shows
					// whatever Globals.GetDrinks returns at that moment.
					SetWinDrinks();
					Sound.PlaySound ( Sound.SoundsMP3.won );
					LblStart.Text = m_PreviousText + " = " + m_CorrectValue.ToString ();
					LblStart.TextColor = Color.LightGreen;
				}
				else
				{
					ImgAnswear1.Source = ImageHandler.GetImage ( ImageHandler.Images.wrong, ImageHandler.ImageType.Graphics );
					m_Won = false;

					Sound.PlaySound ( Sound.SoundsMP3.lost );
					LblStart.Text = m_PreviousText + " = " + m_CorrectValue.ToString () + Environment.NewLine + Globals.DrinkWord () + ": " + Globals.GetDrinks();
					// Only the loss path shrinks the font, because its message adds a second line
					// for drinks.
					LblStart.FontSize = CFont.GetFontSize( CFont.F_Size.GameText );
					LblStart.TextColor = Color.Red;
				}
				break;
			case 1:
				if (m_CorrectValue.ToString () == Lbl2.Text)
				{
					//Correct!!
					ImgAnswear2.Source = ImageHandler.GetImage ( ImageHandler.Images.correct, ImageHandler.ImageType.Graphics );
					m_Won = true;

					SetWinDrinks();
					Sound.PlaySound ( Sound.SoundsMP3.won );

					LblStart.Text = m_PreviousText + " = " + m_CorrectValue.ToString ();
					LblStart.TextColor = Color.LightGreen;
				}
				else
				{
					ImgAnswear2.Source = ImageHandler.GetImage ( ImageHandler.Images.wrong, ImageHandler.ImageType.Graphics );
					m_Won = false;

					Sound.PlaySound ( Sound.SoundsMP3.lost );
					LblStart.Text = m_PreviousText + " = " + m_CorrectValue.ToString () + Environment.NewLine + Globals.DrinkWord () + ": " + Globals.GetDrinks();
					LblStart.FontSize = CFont.GetFontSize( CFont.F_Size.GameText );
					LblStart.TextColor = Color.Red;
				}
				break;
			case 2:
				if (m_CorrectValue.ToString () == Lbl3.Text)
				{
					//Correct!!
					ImgAnswear3.Source = ImageHandler.GetImage ( ImageHandler.Images.correct, ImageHandler.ImageType.Graphics );
					m_Won = true;

					SetWinDrinks();
					Sound.PlaySound ( Sound.SoundsMP3.won );
					LblStart.Text = m_PreviousText + " = " + m_CorrectValue.ToString ();
					LblStart.TextColor = Color.LightGreen;
				}
				else
				{
					ImgAnswear3.Source = ImageHandler.GetImage ( ImageHandler.Images.wrong, ImageHandler.ImageType.Graphics );
					m_Won = false;

					Sound.PlaySound ( Sound.SoundsMP3.lost );
					LblStart.Text = m_PreviousText + " = " + m_CorrectValue.ToString () + Environment.NewLine + Globals.DrinkWord () + ": " + Globals.GetDrinks();
					LblStart.FontSize = CFont.GetFontSize( CFont.F_Size.GameText );
					LblStart.TextColor = Color.Red;
				}
				break;
			case 3:
				if (m_CorrectValue.ToString () == Lbl4.Text)
				{
					//Correct!!
					ImgAnswear4.Source = ImageHandler.GetImage ( ImageHandler.Images.correct, ImageHandler.ImageType.Graphics );
					m_Won = true;

					SetWinDrinks();
					Sound.PlaySound ( Sound.SoundsMP3.won );
					LblStart.Text = m_PreviousText + " = " + m_CorrectValue.ToString ();
					LblStart.TextColor = Color.LightGreen;
				}
				else
				{
					ImgAnswear4.Source = ImageHandler.GetImage ( ImageHandler.Images.wrong, ImageHandler.ImageType.Graphics );
					m_Won = false;

					Sound.PlaySound ( Sound.SoundsMP3.lost );
					LblStart.Text = m_PreviousText + " = " + m_CorrectValue.ToString () + Environment.NewLine + Globals.DrinkWord () + ": " + Globals.GetDrinks();
					LblStart.FontSize = CFont.GetFontSize( CFont.F_Size.GameText );
					LblStart.TextColor = Color.Red;
				}
				break;
			default:
				break;
			}

			// Awaiting StartNew on an async lambda waits only until the lambda reaches its first
			// await. The delay of 4 s after a win or 5 s after a loss, and the GameFinished call,
			// run afterwards without blocking this method.
			await Task.Factory.StartNew ( async () => 
			{
				if (m_Won) 
				{
					await Task.Delay ( 4000 );
				} 
				else 
				{
					await Task.Delay ( 5000 );
				}

				// GameFinished touches the page and raises events, so it is marshalled back to the
				// main thread after the delay.
				Device.BeginInvokeOnMainThread ( () => 
				{
					GameFinished ();
				});
			});
		}

		protected override void OnAppearing ()
		{
			// The guard keeps a later reappearance from restarting the music or resetting the name
			// and timer mid-game.
			if (m_OnPage) return;
			m_OnPage = true;
			Sound.PlaySound ( Sound.SoundsMP3.bkg_general );

			LblName.Text = MinigameHandler.CurrentPlayer.Name;
			m_Time = 15;
			LblTime.Text = m_Time.ToString ();

			// Once the player has finished the Math tile more than Globals.HardModeCount times,
			// the easy start button is hidden and only normal and hard remain.
			if (MinigameHandler.CurrentPlayer.GamesFinished.Where ( x => x == ETileType.Math.ToString () ).Count () > Globals.HardModeCount) 
			{
				ImgStart.IsVisible = false;
			}
		}

		private void Start_Released (object sender, EventArgs e)
		{
			// Debounce shared by the three start buttons through m_LastStart: a second start
			// within three seconds is dropped, so two rounds cannot overlap.
			if (m_LastStart.AddSeconds ( 3 ) > DateTime.Now)
				return;
			m_LastStart = DateTime.Now;

			// Easy gives a RandomNumber(10, 15) second limit; normal and hard below use shorter
			// ranges (8–12 and 6–10).
			m_Time = Globals.RandomNumber ( 10, 15 );
			m_Difficult = 0;

			PnlStartButtons.IsVisible = false;
			PnlGame.IsVisible = true;

			RenderEquation ();
		}

		private void StartX2_Released (object sender, EventArgs e)
		{
			if (m_LastStart.AddSeconds ( 3 ) > DateTime.Now)
				return;
			m_LastStart = DateTime.Now;

			m_Time = Globals.RandomNumber ( 8, 12 );
			m_Difficult = 1;

			PnlStartButtons.IsVisible = false;
			PnlGame.IsVisible = true;

			RenderEquation ();
		}

		private void StartX3_Released (object sender, EventArgs e)
		{
			if (m_LastStart.AddSeconds ( 3 ) > DateTime.Now)
				return;
			m_LastStart = DateTime.Now;

			m_Time = Globals.RandomNumber ( 6, 10 );
			m_Difficult = 2;

			PnlStartButtons.IsVisible = false;
			PnlGame.IsVisible = true;

			RenderEquation ();
		}

		/// <summary>
		/// Order matters here. The countdown task is started first, and because only the outer task
		/// is awaited, the equation and answer labels below are built while the countdown waits out
		/// its first second.
		/// </summary>
		private async void RenderEquation ()
		{
			Device.BeginInvokeOnMainThread ( () =>
			{
				LblTime.Text = m_Time.ToString();
			});

			ImgTime.IsVisible = true;
			LblTime.IsVisible = true;

			LblStart.TextColor = Color.White;
			LblCard.TextColor = Color.White;
			LblFinish.TextColor = Color.White;
			LblTime.TextColor = Color.White;

			// The landscape background is dropped and the page image is swapped for the math
			// background for the rest of the round.
			ImgBackground.Source = null;
			ImgPage.Source = ImageHandler.GetImage ( ImageHandler.Images.bkg_math, ImageHandler.ImageType.Backgrounds );

			await Task.Factory.StartNew ( async () =>
			{
				// m_IsRunning becomes true only here, so answer taps made before this point are
				// ignored.
				m_IsRunning = true;

				while ( m_IsRunning && !Globals.Exited )
				{
					await Task.Delay ( 1000 );

					// Checked again after the delay because an answer may have cleared m_IsRunning
					// during the wait; without it the timer would tick once more after a tap.
					if (!m_IsRunning || Globals.Exited) break;

					m_Time--;

					Device.BeginInvokeOnMainThread ( () =>
					{
						LblTime.Text = m_Time.ToString();
					});

					// The timeout fires when the counter reaches 0. For example, hard with m_Time
					// = 6 shows 5,4,3,2,1,0, then "Times up!" after about six seconds.
					if (m_Time < 1) 
					{
						Device.BeginInvokeOnMainThread ( async () =>
						{
							m_IsRunning = false;
							// On timeout, drinks are set to RandomNumber(0, 1) whatever the
							// difficulty, and the round counts as lost.
							Globals.SetDrinks ( Globals.RandomNumber ( 0, 1) );
							LblTime.Text = "Times up!";
							LblTime.TextColor = Color.Red;

							m_Won = false;
							LblStart.Text = m_PreviousText + " = " + m_CorrectValue.ToString() + Environment.NewLine + Globals.DrinkWord () + ": " + Globals.GetDrinks ();
							LblStart.FontSize = CFont.GetFontSize( CFont.F_Size.GameText );
							LblStart.TextColor = Color.Red;

							await Task.Delay ( 5000 );

							GameFinished ();
						});
						// The loop stops here, and the main-thread callback above waits 5 s before
						// calling GameFinished.
						break;
					}
				}
			});

			LblStart.FontSize = CFont.GetFontSize ( CFont.F_Size.Title );

			int r = 1;
			int tmp;

			switch (m_Difficult) 
			{
			case 0://Easy
				// Easy uses one form: 5..25 plus 5..20, with the last term added or subtracted.
				// For example, 10 + 7 - 12 gives 5.
				r = Globals.RandomNumber ( 1, 2 );

				if (r == 1) 
				{
					m_Value1 = Globals.RandomNumber ( 5, 25 );
					m_Value2 = Globals.RandomNumber ( 5, 20 );
					m_Value3 = Globals.RandomNumber ( 5, 20 );

					LblStart.Text = m_Value1 + " + " + m_Value2 + " + " + m_Value3;
					m_CorrectValue = m_Value1 + m_Value2 + m_Value3;

				} 
				else 
				{
					m_Value1 = Globals.RandomNumber ( 5, 25 );
					m_Value2 = Globals.RandomNumber ( 5, 20 );
					m_Value3 = Globals.RandomNumber ( 5, 20 );

					LblStart.Text = m_Value1 + " + " + m_Value2 + " - " + m_Value3;
					m_CorrectValue = m_Value1 + m_Value2 - m_Value3;

				}

				break;
			case 1://Medium
				// Normal has four forms. The subtraction form can give negatives, such as 60 - 70
				// - 80 = -90, and the multiplication forms give results such as 4 * 9 + 20 = 56.
				r = Globals.RandomNumber ( 1, 4 );

				if (r == 1) 
				{
					m_Value1 = Globals.RandomNumber ( 50, 100 );
					m_Value2 = Globals.RandomNumber ( 50, 100 );
					m_Value3 = Globals.RandomNumber ( 50, 100 );

					LblStart.Text = m_Value1 + " + " + m_Value2 + " + " + m_Value3;
					m_CorrectValue = m_Value1 + m_Value2 + m_Value3;

				} 
				else if (r == 2) 
				{
					m_Value1 = Globals.RandomNumber ( 50, 100 );
					m_Value2 = Globals.RandomNumber ( 50, 100 );
					m_Value3 = Globals.RandomNumber ( 50, 100 );

					LblStart.Text = m_Value1 + " - " + m_Value2 + " - " + m_Value3;
					m_CorrectValue = m_Value1 - m_Value2 - m_Value3;

				}
				else if (r == 3) 
				{
					m_Value1 = Globals.RandomNumber ( 2, 10 );
					m_Value2 = Globals.RandomNumber ( 2, 10 );
					m_Value3 = Globals.RandomNumber ( 10, 30 );

					LblStart.Text = m_Value1 + " * " + m_Value2 + " + " + m_Value3;
					m_CorrectValue = (m_Value1 * m_Value2) + m_Value3;

				}
				else
				{
					m_Value1 = Globals.RandomNumber ( 2, 10 );
					m_Value2 = Globals.RandomNumber ( 2, 10 );
					m_Value3 = Globals.RandomNumber ( 10, 30 );

					LblStart.Text = m_Value1 + " * " + m_Value2 + " - " + m_Value3;
					m_CorrectValue = (m_Value1 * m_Value2) - m_Value3;
				}

				break;
			case 2://Hard
				// Hard has four forms. Any r other than 1..3 chooses the triple product, which
				// goes up to about 15 * 13 * 11 = 2145 if the upper bounds are reachable.
				r = Globals.RandomNumber ( 1, 5 );

				if (r == 1) 
				{
					m_Value1 = Globals.RandomNumber ( 100, 300 );
					m_Value2 = Globals.RandomNumber ( 100, 300 );
					m_Value3 = Globals.RandomNumber ( 100, 300 );

					LblStart.Text = m_Value1 + " + " + m_Value2 + " + " + m_Value3;
					m_CorrectValue = m_Value1 + m_Value2 + m_Value3;

				} 
				else if (r == 2) 
				{
					m_Value1 = Globals.RandomNumber ( 100, 300 );
					m_Value2 = Globals.RandomNumber ( 100, 300 );
					m_Value3 = Globals.RandomNumber ( 100, 300 );

					LblStart.Text = m_Value1 + " - " + m_Value2 + " - " + m_Value3;
					m_CorrectValue = m_Value1 - m_Value2 - m_Value3;

				}
				else if (r == 3) 
				{
					m_Value1 = Globals.RandomNumber ( 100, 300 );
					m_Value2 = Globals.RandomNumber ( 100, 300 );
					m_Value3 = Globals.RandomNumber ( 100, 300 );

					LblStart.Text = m_Value1 + " + " + m_Value2 + " - " + m_Value3;
					m_CorrectValue = m_Value1 + m_Value2 - m_Value3;

				}
				else
				{
					m_Value1 = Globals.RandomNumber ( 3, 15 );
					m_Value2 = Globals.RandomNumber ( 3, 13 );
					m_Value3 = Globals.RandomNumber ( 3, 11 );

					LblStart.Text = m_Value1 + " * " + m_Value2 + " * " + m_Value3;
					m_CorrectValue = m_Value1 * m_Value2 * m_Value3;
				}

				break;
			default:
				break;
			}

			// Saved before LblStart is overwritten by the result or timeout message.
			m_PreviousText = LblStart.Text;

			// Each choice is the correct value shifted by RandomNumber(-10, 10). One slot is
			// overwritten with the exact answer afterwards.
			Lbl1.Text = (m_CorrectValue + Globals.RandomNumber ( -10, 10 )).ToString ();
			Lbl2.Text = (m_CorrectValue + Globals.RandomNumber ( -10, 10 )).ToString ();
			Lbl3.Text = (m_CorrectValue + Globals.RandomNumber ( -10, 10 )).ToString ();
			Lbl4.Text = (m_CorrectValue + Globals.RandomNumber ( -10, 10 )).ToString ();

			// Only neighbouring pairs are compared, in a cycle, with a different shift for each
			// pair. For example, if Lbl1 and Lbl2 both read "17", Lbl1 becomes "16". These steps
			// do not make all four values distinct.
			if (Lbl1.Text == Lbl2.Text) 
			{
				Lbl1.Text = (Int32.Parse( Lbl1.Text ) - 1).ToString();
			}

			if (Lbl2.Text == Lbl3.Text) 
			{
				Lbl2.Text = (Int32.Parse( Lbl2.Text ) - 2).ToString();
			}

			if (Lbl3.Text == Lbl4.Text) 
			{
				Lbl3.Text = (Int32.Parse( Lbl3.Text ) - 3).ToString();
			}

			if (Lbl4.Text == Lbl1.Text) 
			{
				Lbl4.Text = (Int32.Parse( Lbl4.Text ) - 4).ToString();
			}

			// The correct answer goes into one random slot and replaces that slot's distractor. r
			// values other than 1..3 fall through to Lbl4.
			tmp = Globals.RandomNumber ( 1, 4 );

			if (tmp == 1) 
			{
				Lbl1.Text = m_CorrectValue.ToString();
			} 
			else if (tmp == 2) 
			{
				Lbl2.Text = m_CorrectValue.ToString();
			} 
			else if (tmp == 3) 
			{
				Lbl3.Text = m_CorrectValue.ToString();
			}
			else
			{
				Lbl4.Text = m_CorrectValue.ToString();
			}
		}

		private void Finish_Released (object sender, EventArgs e)
		{
			if (m_LastFinish.AddSeconds ( 3 ) > DateTime.Now)
				return;
			m_LastFinish = DateTime.Now;

			// Finish passes through the same once-only GameFinished as the answer and timeout
			// paths, so pressing it mid-round ends the game with the current m_Won.
			GameFinished ();
		}

		private void GameFinished ()
		{
			// Finish, the countdown and the delay after an answer each end the round; only the
			// first of them closes the page and raises the result.
			if (m_Finished)
				return;
			m_Finished = true;

			// The page is hidden before the result is raised.
			PageHandler.HidePage ( "Math.GameFinished()" );

			if (m_Won) 
			{
				// WonWithAssign is set before the won event is raised; the loss path does not
				// touch it.
				MinigameHandler.WonWithAssign = true;
				MinigameHandler.RaiseMiniGameWon ();
			} 
			else 
			{
				MinigameHandler.RaiseMiniGameLost ();
			}
		}
	}
}
