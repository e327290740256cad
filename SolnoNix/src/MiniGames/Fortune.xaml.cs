/*
 * Runs a three-spin fortune wheel mini-game for the current player. Each spin press goes through a
 * debounce and busy check, then SpinIt animates the wheel on the UI thread. The random outcome
 * changes the player's stats or the shared drink count, and shows up as a coloured label line.
 * Once the third spin is done, the finish button replaces the spin button, and GameFinished
 * reports a win if any spin set m_Won.
 */
namespace SolnoNix.MiniGames {
	using SolnoNix.Classes;
	using System;
	using System.Threading.Tasks;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	public partial class Fortune : ContentPage {
		/// <summary>
		/// m_Won is set by every green outcome and picks which event GameFinished raises;
		/// m_IsRunning blocks both buttons while a spin is in progress.
		/// </summary>
		bool m_Won, m_IsRunning;
		/// <summary>
		/// Counts only the drinks from red outcomes 3, 7 and 10; it is copied to LastDrinks when
		/// the game finishes.
		/// </summary>
		int m_OwnDrinsk;
		/// <summary>
		/// Timestamps for the 3-second debounce on each button.
		/// </summary>
		DateTime m_LastFinish, m_LastSpin;
		bool m_OnPage;
		int m_Spins;

		/// <summary>
		/// Returning true stops the default back navigation after the exit page is started.
		/// </summary>
		protected override bool OnBackButtonPressed() {
			Globals.StartExitPage();
			return true;
		}

		public Fortune() {
			InitializeComponent();

			ImgName.Source = ImageHandler.GetImage(ImageHandler.Images.name_panel, ImageHandler.ImageType.GUI);

			if (!Globals.IsHighGFX()) {
				ImgBackground.Source = ImageHandler.GetImage(ImageHandler.Images.bkg_hills3, ImageHandler.ImageType.Backgrounds);
			}

			ImgPage.Source = ImageHandler.GetImage(ImageHandler.Images.gui_page, ImageHandler.ImageType.GUI);
			ImgHeader.Source = ImageHandler.GetImage(ImageHandler.Images.header_fortune, ImageHandler.ImageType.GUI);

			ImgSpin.Source = ImageHandler.GetImage(ImageHandler.Images.btn_spin, ImageHandler.ImageType.Buttons);
			ImgFinish.Source = ImageHandler.GetImage(ImageHandler.Images.btn_finish_green, ImageHandler.ImageType.Buttons);

			ImgWheel.Source = ImageHandler.GetImage(ImageHandler.Images.wheel, ImageHandler.ImageType.Graphics);
			ImgMarker.Source = ImageHandler.GetImage(ImageHandler.Images.marker, ImageHandler.ImageType.Graphics);

			ImgSpin.Released += Spin_Released;
			ImgFinish.Released += Finish_Released;

			NavigationPage.SetHasNavigationBar(this, false);

			LblAnswear.FontSize = CFont.GetFontSize(CFont.F_Size.GameText);
			LblIsCorrect.FontSize = CFont.GetFontSize(CFont.F_Size.Title);

			LblPart1.FontSize = CFont.GetFontSize(CFont.F_Size.SmallInfo);
			LblPart2.FontSize = CFont.GetFontSize(CFont.F_Size.SmallInfo);
			LblPart3.FontSize = CFont.GetFontSize(CFont.F_Size.SmallInfo);
		}

		void Finish_Released(object sender, EventArgs e) {
			// Presses are ignored within 3 seconds of the last one, during a spin, or before three
			// spins have been made.
			if (m_LastFinish.AddSeconds(3) > DateTime.Now || m_IsRunning || m_Spins < 3) {
				return;
			}
			m_LastFinish = DateTime.Now;
			GameFinished();
		}

		void Spin_Released(object sender, EventArgs e) {
			if (m_LastSpin.AddSeconds(3) > DateTime.Now || m_IsRunning) {
				return;
			}
			m_LastSpin = DateTime.Now;
			// Set before SpinIt so a second press during the animation is rejected; it is cleared
			// only in SpinIt's inner finally.
			m_IsRunning = true;
			SpinIt();
		}

		protected override void OnAppearing() {
			// The guard makes the drink and assign resets happen only the first time this page
			// instance appears.
			if (m_OnPage) {
				return;
			}
			m_OnPage = true;
			m_OwnDrinsk = 0;
			Sound.PlaySound(Sound.SoundsMP3.bkg_puzzle);
			LblName.Text = MinigameHandler.CurrentPlayer.Name;
			MinigameHandler.WonWithAssign = false;
			Globals.SetDrinks(0);
		}

		async void SpinIt() {
			m_Spins++;
			var zahl = Globals.RandomNumber(1, 10);
			// BeginInvokeOnMainThread only posts the work, so this await returns early; the busy
			// flag is released by the posted lambda instead.
			await Task.Run(() => Device.BeginInvokeOnMainThread(async () => {
				try {
					ImgWheel.Rotation = 0;
					var duration = (uint)Globals.RandomNumber(3500, 5500);
					// Two full turns plus 36 degrees per number, so ten numbers fill one circle;
					// e.g. zahl 3 turns to 720 + 108 = 828 degrees from the reset 0.
					await ImgWheel.RotateTo(720 + (36 * zahl), duration, Easing.CubicOut);
					var txt = "";
					var drinks = Globals.RandomNumber(2, 4);
					switch (zahl) {
					case 3:
					case 7:
					case 10:
						txt = Globals.DrinkWord() + " " + drinks;
						MinigameHandler.CurrentPlayer.TotalDrinks += drinks;
						m_OwnDrinsk += drinks;
						Sound.PlaySound(Sound.SoundsMP3.explosion3);
						MakeColor(Color.Red);
						break;
					case 9:
						txt = "Double Damage";
						Sound.PlaySound(Sound.SoundsMP3.powerup);
						MinigameHandler.CurrentPlayer.Damage += 1;
						m_Won = true;
						MakeColor(Color.Green);
						break;
					case 1:
					case 4:
					case 8:
						// On a draw of 1 the player gains a win; otherwise drinks are added to the
						// shared ExtraDrinks and WonWithAssign is set.
						if (Globals.RandomNumber(1, 4) == 1) {
							txt = "+1 Wins";
							MinigameHandler.CurrentPlayer.Wins++;
							Sound.PlaySound(Sound.SoundsMP3.coin);
							m_Won = true;
						}
						else {
							var extra = "";
							// The plural "s" is always added off iOS; on iOS it is added only when
							// the drink word is "Drink".
							if (!Globals.IsiOS()) {
								extra = "s";
							}
							else if (Globals.DrinkWord() == "Drink") {
								extra = "s";
							}
							txt = "Assign " + drinks + " " + Globals.DrinkWord() + extra;
							Globals.SetDrinks(Globals.ExtraDrinks + drinks);
							Sound.PlaySound(Sound.SoundsMP3.coin);
							MinigameHandler.WonWithAssign = true;
							m_Won = true;
						}
						MakeColor(Color.Green);
						break;
					case 6:
						txt = "Double Damage + Shield";
						Sound.PlaySound(Sound.SoundsMP3.powerup);
						MinigameHandler.CurrentPlayer.HasShield = true;
						MinigameHandler.CurrentPlayer.Damage += 1;
						m_Won = true;
						MakeColor(Color.Green);
						break;
					case 5:
						// A larger redraw goes to the shared ExtraDrinks, not to this player's
						// totals, and does not mark a win.
						drinks = Globals.RandomNumber(5, 8);
						txt = Globals.DrinkWord() + " " + drinks;
						Globals.SetDrinks(Globals.ExtraDrinks + drinks);
						Sound.PlaySound(Sound.SoundsMP3.explosion3);
						MakeColor(Color.Red);
						break;
					case 2:
						txt = "Shield";
						MinigameHandler.CurrentPlayer.HasShield = true;
						Sound.PlaySound(Sound.SoundsMP3.powerup);
						MakeColor(Color.Green);
						m_Won = true;
						break;
					default:
						break;
					}

					// m_Spins was already incremented before the animation, so it picks this
					// spin's label; a value with no case leaves txt empty.
					switch (m_Spins) {
					case 1:
						LblPart1.Text = "Spin 1: " + txt;
						break;
					case 2:
						LblPart2.Text = "Spin 2: " + txt;
						break;
					case 3:
						LblPart3.Text = "Spin 3: " + txt;
						ImgSpin.IsVisible = false;
						ImgFinish.IsVisible = true;
						break;
					default:
						break;
					}
				} catch (Exception ex) {
					Globals.Log("SpinIt() Ex: " + ex.ToString());
				} finally {
					m_IsRunning = false;
				}
			}));
		}

		/// <summary>
		/// Colours the label that belongs to the current spin, keyed by m_Spins just like the text
		/// switch.
		/// </summary>
		void MakeColor(Color c) {
			switch (m_Spins) {
			case 1:
				LblPart1.TextColor = c;
				break;
			case 2:
				LblPart2.TextColor = c;
				break;
			case 3:
				LblPart3.TextColor = c;
				break;
			default:
				break;
			}
		}

		void GameFinished() {
			MinigameHandler.CurrentPlayer.LastDrinks = m_OwnDrinsk;

			PageHandler.HidePage("Fortune.GameFinished()");
			if (m_Won) {
				MinigameHandler.RaiseMiniGameWon();
			}
			else {
				// On a loss DrinksAlreadyAdded is set before the lost event is raised.
				MinigameHandler.DrinksAlreadyAdded = true;
				MinigameHandler.RaiseMiniGameLost();
			}
		}
    }
}
