/*
 * Runs the chest minigame. A tap on the closed chest draws a random outcome that sets the drink
 * count, may give the current player Double Damage or a Shield, and records whether the round
 * counts as won. A tap on the opened chest then hides the page and raises the won or lost event.
 * Both taps share one timestamp, so the finish tap is ignored until a second after the chest
 * opened. OnAppearing sets the player's name and music only on the first appearance.
 */
using System;
using SolnoNix.Classes;
using SolnoNix.Controls;
using Xamarin.Forms;

namespace SolnoNix.MiniGames
{
	public partial class Chest : ContentPage
	{
		/// <summary>
		/// Every branch of the outcome switch sets this, and GameFinished reads it to choose
		/// between the won and lost events.
		/// </summary>
		bool m_Won = false;
		/// <summary>
		/// Chest_Released casts a drawn number to this enum, so member order decides which outcome
		/// each number gives. Any value without its own case falls to the default, which repeats
		/// Double Damage.
		/// </summary>
		enum Options
		{
			DoubleDamage,
			Shield,
			DoubleDamageAndShield,
			DoubleDamageAndShield2,
			Boom,
			RIP,
			ExtraWin,
			LostDoubleDamageAndShield,
			TeleportBack
		}
		protected override bool OnBackButtonPressed()
		{
			Globals.StartExitPage();
			return true;
		}
		/// <summary>
		/// Shared throttle for both chest images. It is set when the chest opens, so a finish tap
		/// needs one second to pass and a repeated open tap needs three.
		/// </summary>
		DateTime m_LastChest = new DateTime();
		bool m_OnPage = false;
		public Chest()
		{
			InitializeComponent();
			ImgChest.Source = ImageHandler.GetImage(ImageHandler.Images.chest_closed, ImageHandler.ImageType.Graphics);
			ImgChest2.Source = ImageHandler.GetImage(ImageHandler.Images.chest_closed1, ImageHandler.ImageType.Graphics);
			if (!Globals.IsHighGFX())
				ImgBackground.Source = ImageHandler.GetImage(ImageHandler.Images.bkg_landscape, ImageHandler.ImageType.Backgrounds);
			ImgPage.Source = ImageHandler.GetImage(ImageHandler.Images.gui_page, ImageHandler.ImageType.GUI);
			ImgHeader.Source = ImageHandler.GetImage(ImageHandler.Images.header_chest, ImageHandler.ImageType.GUI);
			ImgName.Source = ImageHandler.GetImage(ImageHandler.Images.name_panel, ImageHandler.ImageType.GUI);
			ImgChest.Pressed += Chest_Pressed;
			ImgChest.Released += Chest_Released;
			ImgChest2.Pressed += ChestFinish_Pressed;
			ImgChest2.Released += ChestFinish_Released;
			NavigationPage.SetHasNavigationBar(this, false);
            LblFinsih.FontSize = CFont.GetFontSize(CFont.F_Size.SmallInfo);

            LblReward.FontSize = CFont.GetFontSize(CFont.F_Size.NormalInfo);
        }

		private void ChestFinish_Released(object sender, EventArgs e)
		{
			if (m_LastChest.AddSeconds(1) > DateTime.Now) return;
			m_LastChest = DateTime.Now;

			GameFinished();
		}

		private void ChestFinish_Pressed(object sender, EventArgs e)
		{
			
		}

		protected override void OnAppearing()
		{
			// Later appearances keep the name and music set the first time.
			if (m_OnPage) return;
			m_OnPage = true;

			Sound.PlaySound(Sound.SoundsMP3.bkg_general);
			LblName.Text = MinigameHandler.CurrentPlayer.Name;
		}

		private void Chest_Pressed(object sender, EventArgs e)
		{
		}
		private void Chest_Released(object sender, EventArgs e)
		{
			ImgChest.IsVisible = false;
			if (m_LastChest.AddSeconds(3) > DateTime.Now) return;
			m_LastChest = DateTime.Now;

			ImgChest2.IsVisible = true;
			LblFinsih.IsVisible = true;

			MinigameHandler.WonWithAssign = false;
			// Base count for the winning outcomes. Boom and RIP overwrite it with their own
			// ranges.
			Globals.SetDrinks(Globals.RandomNumber(0, 1));
			LblReward.FontSize = CFont.GetFontSize(CFont.F_Size.NormalInfo);
            int count = 5;
			// DoubleDamageAndShield2 shares its case with DoubleDamageAndShield, so that outcome
			// answers to two drawn numbers.
			Options rand = (Options)Globals.RandomNumber(0, count);
			switch (rand)
			{
				case Options.Boom:
					LblReward.TextColor = Color.DarkRed;
					Globals.SetDrinks(Globals.RandomNumber(2, 4));
					LblReward.Text = "The chest exploded, " + Globals.DrinkWord() + ": " + Globals.GetDrinks();
					ImgReward.Source = ImageHandler.GetImage(ImageHandler.Images.explosion02, ImageHandler.ImageType.Graphics);
					m_Won = false;
					Sound.PlaySound(Sound.SoundsMP3.explosion3);
					break;
				case Options.DoubleDamage:
					LblReward.TextColor = Color.Green;
					LblReward.Text = "You got Double Damage! Next time you assign " + Globals.DrinkWord() + " it will be twice as many.";
					ImgReward.Source = ImageHandler.GetImage(ImageHandler.Images.chest_doubledamage, ImageHandler.ImageType.Graphics);
					m_Won = true;
					Sound.PlaySound(Sound.SoundsMP3.powerup);
					// AssignDrinks multiplies the base count by (Damage + 1), so Damage 1 with a
					// base of 2 gives 4 to hand out. AssignDrinks sets Damage back to 0 once the
					// player assigns.
					MinigameHandler.CurrentPlayer.Damage += 1;
					break;
				case Options.DoubleDamageAndShield:
				case Options.DoubleDamageAndShield2:
					LblReward.TextColor = Color.Green;
					LblReward.Text = "You got Double Damage and Shield! Next time you assign " + Globals.DrinkWord() + " it will be twice as many. If someone assigns " + Globals.DrinkWord() + " to you they will get blocked.";
					ImgReward.Source = ImageHandler.GetImage(ImageHandler.Images.chest_damageshield, ImageHandler.ImageType.Graphics);
					m_Won = true;
					Sound.PlaySound(Sound.SoundsMP3.powerup);
					// AssignDrinks spends the shield when this player is picked. The drinks are
					// blocked, nothing is added to the player's total, and HasShield goes back to
					// false.
					MinigameHandler.CurrentPlayer.HasShield = true;
					MinigameHandler.CurrentPlayer.Damage += 1;
					break;
				case Options.Shield:
					LblReward.TextColor = Color.Green;
					if (Globals.IsiOS())
					{
						if (Globals.DrinkWord() == "Drink")
							LblReward.Text = "You found a Shield! Next time someone assigns you drinks they will get blocked.";
						else
							LblReward.Text = "You found a Shield! Next time someone assigns you damage they will get blocked.";
					}
					else
						LblReward.Text = "You found a Shield! Next time someone assigns you drinks they will get blocked.";
					ImgReward.Source = ImageHandler.GetImage(ImageHandler.Images.chest_shield, ImageHandler.ImageType.Graphics);
					MinigameHandler.CurrentPlayer.HasShield = true;
					m_Won = true;
					Sound.PlaySound(Sound.SoundsMP3.powerup);
					break;
				case Options.RIP:
					LblReward.TextColor = Color.DarkRed;

					Globals.SetDrinks(Globals.RandomNumber(4, 10));
					LblReward.Text = "Ouch, " + Globals.DrinkWord() + ": " + Globals.GetDrinks();
					ImgReward.Source = ImageHandler.GetImage(ImageHandler.Images.rip, ImageHandler.ImageType.Graphics);
					m_Won = false;
					Sound.PlaySound(Sound.SoundsMP3.explosion3);
					break;
				default:
					LblReward.TextColor = Color.Green;
					LblReward.Text = "You got Double Damage! Next time you assign " + Globals.DrinkWord() + " it will be twice as many.";
					ImgReward.Source = ImageHandler.GetImage(ImageHandler.Images.chest_doubledamage, ImageHandler.ImageType.Graphics);
					m_Won = true;
					Sound.PlaySound(Sound.SoundsMP3.powerup);
					MinigameHandler.CurrentPlayer.Damage += 1;
					break;
			}
			return;
		}

		private void GameFinished()
		{
			PageHandler.HidePage(previous: "Chest.GameFinished()");
			// m_Won is always set here, because GameFinished runs only from the finish tap, and
			// that image appears only after an outcome was drawn.
			if (m_Won)
				MinigameHandler.RaiseMiniGameWon();
			else
                MinigameHandler.RaiseMiniGameLost();
        }
	}
}
