using System;
using System.Collections.Generic;
using SolnoNix.Classes;
using SolnoNix.Controls;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Linq;
using System.Timers;

namespace SolnoNix.MiniGames
{
	public partial class AssignDrinks : ContentPage
	{
		List<AssignDrinksItem> m_Players = new List<AssignDrinksItem>();
		/// <summary>
		/// Static, so the flag is shared by every AssignDrinks instance. The constructor and
		/// OnAppearing reset it so a new page does not inherit a stuck true.
		/// </summary>
		static bool m_EventRaised = false;
		DateTime m_LastAssignment = new DateTime();
		protected override bool OnBackButtonPressed()
		{
			Globals.StartExitPage();
			return true;
		}
		public static event EventHandler MiniGameWon;
		bool m_OnPage = false;
		public AssignDrinks()
		{
			InitializeComponent();
			if (!Globals.IsHighGFX())
				ImgBackground.Source = ImageHandler.GetImage(ImageHandler.Images.Background, ImageHandler.ImageType.GUI);
			ImgPage.Source = ImageHandler.GetImage(ImageHandler.Images.gui_page, ImageHandler.ImageType.GUI);
			if (Globals.IsiOS())
			{
				if (Globals.DrinkWord() == "Drink")
					ImgHeader.Source = ImageHandler.GetImage(ImageHandler.Images.header_assigndrinks, ImageHandler.ImageType.GUI);
				else
					ImgHeader.Source = ImageHandler.GetImage(ImageHandler.Images.header_assign_damage, ImageHandler.ImageType.GUI);
			}
			else
				ImgHeader.Source = ImageHandler.GetImage(ImageHandler.Images.header_assigndrinks, ImageHandler.ImageType.GUI);
			ImgName.Source = ImageHandler.GetImage(ImageHandler.Images.name_panel, ImageHandler.ImageType.GUI);
			NavigationPage.SetHasNavigationBar(this, false);
            m_EventRaised = false;

            LblBlocked.FontSize = CFont.GetFontSize(CFont.F_Size.GameText);
            LblGiveAway.FontSize = CFont.GetFontSize(CFont.F_Size.GameText);
            LblPlayerH.FontSize = CFont.GetFontSize(CFont.F_Size.GameText);
            LblDrinksH.FontSize = CFont.GetFontSize(CFont.F_Size.GameText);
            if (Globals.IsiOS())
            {
                if (Globals.DrinkWord() == "Drink")
                {
                    LblDrinksH.Text = "Total Drinks";
                    LblGiveAway.Text = "Give Away: 2";
                }
                else
                {
                    LblDrinksH.Text = "Damage";
                    LblGiveAway.Text = "Do Dmg: 2";
                }
            }
            else
            {
                LblDrinksH.Text = "Total Drinks";
                LblGiveAway.Text = "Give Away: 2";
            }
		}
        private async void HandleAssignment(object sender, EventArgs e)
		{
			bool raised = false;
			try
			{
				// The handler unsubscribes itself on its first call and is resubscribed only in
				// OnAppearing, when the page shows again after the exit page, so each page
				// handles one assignment.
				AssignDrinksItem.AssignEvent -= HandleAssignment;           //We are only doing this because the event is firing twice... Maybe a bug in teh List<> library that is prevent the event from firing properly. ALSO if somebody tries to exit the app by speeding through the menu it does chrash the app with event fireing twice.
				// A second tap within 3 seconds of the last accepted one is ignored.
				if (m_LastAssignment.AddSeconds(3) > DateTime.Now) return;
				m_LastAssignment = DateTime.Now;

				if (m_EventRaised)
				{
					Globals.Log("Event already raised. But tried to raise again.");
					return;
				}
				// The flag guards against reentry while the awaited shield delay is pending. The
				// finally block of the call that set it clears it on every exit path, including
				// exceptions.
				m_EventRaised = true;
				raised = true;

				AssignDrinksItem item = (AssignDrinksItem)sender;
				foreach (AssignDrinksItem i in m_Players)
				{
					// Names are compared case-insensitively and the first matching row wins.
					// Duplicate names differing only in case resolve to the first one in display
					// order.
					if (i.LblPlayer.Text.ToLower() == item.LblPlayer.Text.ToLower())
					{
                        // The boost is consumed before the shield check, so it is spent even when
                        // the target blocks.
                        MinigameHandler.CurrentPlayer.Damage = 0;//Reset current damage because the player already assigned.
						var chosen = Globals.Players.Where(x => x.Name == i.LblPlayer.Text).FirstOrDefault();
						MinigameHandler.PreviousAssignedPlayer = chosen;
						// Stays 0 when the shield blocks, so the previous-assignment record shows
						// no drinks given.
						MinigameHandler.PreviousAssignedDrinks = 0;
                        // The amount is read back from the label's third word. "Give Away: 6" and
                        // "Do Dmg: 6" both split into three parts with 6 at index 2, so any label
                        // format change must keep the number in that position.
                        int Drinks = Convert.ToInt32(LblGiveAway.Text.Split(' ')[2]);

						if (chosen.HasShield)
						{
							// A shield absorbs exactly one assignment and then is gone.
							chosen.HasShield = false;
							if (Globals.IsiOS())
							{
								if (Globals.DrinkWord() == "Drink")
									LblBlocked.Text = chosen.Name + " blocked " + Drinks + " drinks with the Shield!";
								else
									LblBlocked.Text = chosen.Name + " blocked " + Drinks + " damage with the Shield!";
							}
							else
								LblBlocked.Text = chosen.Name + " blocked " + Drinks + " drinks with the Shield!";

                            LstPlayers.IsVisible = false;
							PnlBlocked.IsVisible = true;
							// Keeps the blocked message on screen for 4 seconds before the page is
							// hidden.
							await Task.Delay(4000);
						}
						else
						{
							chosen.TotalDrinks += Drinks;
							chosen.LastDrinks = Drinks;
							MinigameHandler.PreviousAssignedDrinks = Drinks;
						}
						PageHandler.HidePage(previous: "AssignDrinks.HandleAssignment()");
						if (MiniGameWon != null)
							MiniGameWon(null, new EventArgs());
						return;
					}
				}
			}
			catch (Exception ex)
			{
				Globals.Log("HandleAssignment(): " + ex);
			}
			finally
			{
				if (raised)
					m_EventRaised = false;
			}
		}

        double prevWidth = 0;
		protected override void OnDisappearing()
		{
			// A page left without an assignment (through the exit page) hands out nothing later.
			AssignDrinksItem.AssignEvent -= HandleAssignment;
			base.OnDisappearing();
		}
		protected override void OnAppearing()
		{
			// Subscribed on every appearance, as OnDisappearing lets go of the static event.
			AssignDrinksItem.AssignEvent -= HandleAssignment;           //We are only doing this because the event is firing twice... Maybe a bug in teh List<> library that is prevent the event from firing properly. ALSO if somebody tries to exit the app by speeding through the menu it does chrash the app with event fireing twice.
			AssignDrinksItem.AssignEvent += HandleAssignment;
			if (m_OnPage) return;
			m_OnPage = true;
			try
			{
				Sound.PlaySound(Sound.SoundsMP3.assign);
				Sound.PlaySound(Sound.SoundsMP3.bkg_main);
				int drinks = Globals.GetDrinks();
				if (MinigameHandler.CurrentPlayer.Damage > 0)
				{
                    // Each Damage level adds one multiple of the base. Base 2 with Damage 1 gives
                    // 2 * 2 = 4, and with Damage 2 gives 2 * 3 = 6.
                    drinks = Globals.GetDrinks() * (MinigameHandler.CurrentPlayer.Damage + 1);
					LblGiveAway.TextColor = Color.Red;
				}
				// In testing mode a random amount replaces the computed one, including any boost.
				if (Globals.IsTesting)
					drinks = Globals.RandomNumber(1, 10);
				if (Globals.IsiOS())
				{
					if (Globals.DrinkWord() == "Drink")
						LblGiveAway.Text = "Give Away: " + drinks;
					else
						LblGiveAway.Text = "Do Dmg: " + drinks;
				}
				else
					LblGiveAway.Text = "Give Away: " + drinks;
                
                LblName.Text = MinigameHandler.CurrentPlayer.Name;
				m_Players.Clear();
				LstPlayers.Children.Clear();
				// Rows are listed with the fewest total drinks first.
				List<Player> players = Globals.Players.ToList().OrderBy(n => n.TotalDrinks).ToList();
				foreach (Player p in players)
				{
                    AssignDrinksItem item = new AssignDrinksItem();
					item.LblPlayer.Text = p.Name;
					// Shown as total followed by the last assignment in brackets, e.g. "12 (4)".
					item.LblDrinks.Text = p.TotalDrinks.ToString() + " (" + p.LastDrinks + ")";
                    item.ImageContainer.Source = ImageHandler.GetImage(p.AvatarIndex.ToString(), ImageHandler.ImageType.Avatars);
					m_Players.Add(item);
				}
				foreach (AssignDrinksItem i in m_Players)
				{
					LstPlayers.Children.Add(i);
				}
				m_EventRaised = false;

            }
			catch (Exception ex)
			{
				Globals.Log("AssignDrinks.OnAppearing(): " + ex);
				try
				{
					PageHandler.HidePage("AssignDrinks.OnAppearing()");
				}
				catch (Exception)
				{ }
			}
		}
		protected override void OnSizeAllocated(double width, double height)
		{
            base.OnSizeAllocated(width, height);
            // Rows are re-added only when the width actually changes, so height-only layout passes
            // do not rebuild the list.
            if (prevWidth != width)
			{
                LstPlayers.Children.Clear();
                foreach (AssignDrinksItem i in m_Players)
                {
                    LstPlayers.Children.Add(i);
                }
                prevWidth = width;
			}
		}
		
	}
}
