/*
 * Builds one tile of a minigame list: a grid with an icon, title, info and highscore labels, a
 * start or purchase button, and an overlay label that reads Disabled or Locked. Callers set
 * TileType, the labels and the Purchased and Enabled properties after construction, and those two
 * setters decide which button and overlay are shown. Tapping the icon toggles the game's flag in
 * MinigameHandler.GameStatuses and stores it in the application properties. Tapping start opens
 * the page chosen by TileType through PageHandler. Tapping purchase runs PaymentHandler and raises
 * the static ReloadMinigamesEvent on success.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

using SolnoNix.Classes;
using static SolnoNix.Classes.Map;

namespace SolnoNix.Controls
{
	// Item for gridview
	public class MinigameItem : Grid
	{
		// Needed for showing page
		private Page __this;

		public ImageEx ImgIcon;

		// Labels
		public Label LblTitle;
		public Label LblHighscore;
		public Label LblInfo;
		public Label LblDisabled;

		// Stuff
		public ImageEx BtnStart;
		public ImageEx BtnPurchase;
		public string AppleID = "";
		public bool HasX2 = false;
		public ETileType TileType;
		public int Index;


		private bool m_Enabled = true;
		/// <summary>
		/// Setting this only updates the overlay: a purchased game shows Disabled while not
		/// enabled, and an unpurchased one always shows Locked whatever the value. It uses
		/// LblDisabled, so it works only after Init has built the labels, which the constructor
		/// does.
		/// </summary>
		public bool Enabled
		{
			get
			{
				return m_Enabled;
			}
			set
			{
				m_Enabled = value;
				if (m_Purchased)
				{
					LblDisabled.IsVisible = !m_Enabled;
					LblDisabled.Text = "Disabled";
				}
				else
				{
					LblDisabled.IsVisible = true;
					LblDisabled.Text = "Locked";
				}
			}
		}

		/// <summary>
		/// Starts true, so a fresh item shows the start button until Purchased is set to false.
		/// </summary>
		private bool m_Purchased = true;
		/// <summary>
		/// Shows exactly one of the two buttons that share the bottom-right cell. It does not touch
		/// the overlay, so Enabled has to be set afterwards for the Locked label to appear.
		/// </summary>
		public bool Purchased
		{
			get
			{
				return m_Purchased;
			}
			set
			{
				m_Purchased = value;
				BtnPurchase.IsVisible = !m_Purchased;
				BtnStart.IsVisible = m_Purchased;
			}
		}

		public bool ShowStartButtons = true;
		public bool ShowPurchase = true;
		public bool ShowEnabled = true;

		/// <summary>
		/// The page is kept so the handlers can show alerts on it.
		/// </summary>
		public MinigameItem(Page _this)
		{
			__this = _this;
			Init();
		}

		public void Init()
		{
			if (Globals.IsPhone())
			{
				this.HeightRequest = 150;
			}
			else
			{
				// Other devices take a third of GAME_HEIGHT, clamped to 175..300; for example 1200
				// gives 400, cut to 300, and 450 gives 150, raised to 175.
				double HR = Globals.GAME_HEIGHT / 3;
				if (HR > 300)
				{
					HR = 300;
				}
				if (HR < 175)
				{
					HR = 175;
				}
				this.HeightRequest = HR;
			}
			this.HorizontalOptions = LayoutOptions.Fill;
			this.VerticalOptions = LayoutOptions.Fill;

			// Create Columns and Rows
			this.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.5, GridUnitType.Star) });
			// Star rows of 1.5, 1.5, 3 and 0.5 split the height 3/13, 3/13, 6/13 and 1/13; nothing
			// is placed in the last row, so it acts as spacing.
			this.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.5, GridUnitType.Star) });
			this.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3.0, GridUnitType.Star) });
			this.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.5, GridUnitType.Star) });
			// Columns split the width 3:5, with the icon on the left and the buttons on the right.
			this.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3.0, GridUnitType.Star) });
			this.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5.0, GridUnitType.Star) });

			// Icon
			ImgIcon = new ImageEx
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Aspect = Aspect.AspectFill,
			};
			// Children.Add takes column then row, so the icon sits in column 0 of the large third
			// row.
			this.Children.Add(ImgIcon, 0, 2);

			// Title
			LblTitle = new Label()
			{
				FontSize = CFont.GetFontSize(CFont.F_Size.NormalInfo),
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.FromHex("#41260e"),
				VerticalOptions = LayoutOptions.Center
			};
			this.Children.Add(LblTitle, 0, 0);
			Grid.SetColumnSpan(LblTitle, 2);

			// Info
			LblInfo = new Label()
			{
				FontSize = CFont.GetFontSize(CFont.F_Size.SmallInfo),
				TextColor = Color.FromHex("#41260e")
			};
			this.Children.Add(LblInfo, 0, 1);
			Grid.SetColumnSpan(LblInfo, 2);

			// Score
			LblHighscore = new Label()
			{
				FontSize = CFont.GetFontSize(CFont.F_Size.SmallInfo),
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.End,
				TextColor = Color.FromHex("#41260e")
			};
			// Shares the top-right cell with the spanning title and is aligned to the end so it
			// sits beside the title text.
			this.Children.Add(LblHighscore, 1, 0);

			// Buttons
			BtnStart = new ImageEx()
			{ 
				Source = ImageHandler.GetImage(ImageHandler.Images.btn_startgame, ImageHandler.ImageType.Buttons),
				IsVisible = false,
				Aspect = Aspect.AspectFit,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
			};
			this.Children.Add(BtnStart, 1, 2);

			BtnPurchase = new ImageEx()
			{ 
				Source = ImageHandler.GetImage(ImageHandler.Images.btn_purchase, ImageHandler.ImageType.Buttons),
				IsVisible = false,
				Aspect = Aspect.AspectFit,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
			};
			// Both buttons occupy the same cell; only their visibility decides which one is seen.
			this.Children.Add(BtnPurchase, 1, 2);

			LblDisabled = new Label()
			{
				Text = "Disabled",
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				IsEnabled = false,
				IsVisible = false,
				BackgroundColor = Color.Black,
				FontAttributes = FontAttributes.Bold,
				FontSize = CFont.GetFontSize(CFont.F_Size.Items),
				TextColor = Color.White
			};
			// Placed on the icon's cell so it covers the icon when visible.
			this.Children.Add(LblDisabled, 0, 2);

			// Show the right button now
			if (Purchased) 
				BtnStart.IsVisible = true;
			else
				BtnPurchase.IsVisible = true;

			// Button handling
			BtnPurchase.Released += Purchase_Released;
			BtnStart.Released += Start_Released;
			// The icon doubles as the enable toggle.
			ImgIcon.Released += Enable_Pressed;
		}

		/// <summary>
		/// Asks for confirmation, then flips the enabled state on the item and on the matching
		/// GameStatuses entry and stores the new value under a key such as Enabled|Pong. Nothing
		/// happens for an unpurchased item or when no status matches TileType. Exceptions are
		/// logged, because an async void handler has no caller to catch them.
		/// </summary>
		private async void Enable_Pressed(object sender, EventArgs e)
		{
			try
			{
				if(!m_Purchased)
				{
					return;
				}

				var game = MinigameHandler.GameStatuses.Where(X => X.TileType == this.TileType).FirstOrDefault();

				if(game == null)
				{
					return;
				}

				string Action = "enable";
				// The offered action is the opposite of the current state: an enabled game offers
				// Disable.
				if(Enabled)
				{
					Action = "Disable";
				}
				else
				{
					Action = "Enable";
				}

				if(!await __this.DisplayAlert(Action + " Minigame", "Would you like to " + Action.ToLower() + " " + LblTitle.Text + "?" + Environment.NewLine + "A disabled minigame will not be active in the boardgame!", "Yes", "No"))
				{
					return;
				}

				// Attempt to toggle it
				Enabled = !Enabled;
				this.LblDisabled.IsVisible = !Enabled;
				game.Enabled = !game.Enabled;
				// The key joins a fixed prefix with the enum name; SavePropertiesAsync then writes
				// the properties to storage.
				Application.Current.Properties["Enabled|" + game.TileType.ToString()] = game.Enabled;
				await Application.Current.SavePropertiesAsync();
			}
			catch (Exception ex) 
			{ 
				Globals.Log("Enable_Pressed() Ex: " + ex.ToString());
			}
		}

		/// <summary>
		/// Static, so one subscriber hears purchases from every item; it is raised with the
		/// purchasing item as sender.
		/// </summary>
		public static event EventHandler ReloadMinigamesEvent;

		// Prevent spamming the buttons
		DateTime m_LastStart;
		/// <summary>
		/// Both timestamps start at DateTime.MinValue, so the first tap always passes its check.
		/// </summary>
		DateTime m_LastPurchase;

		// Button Handling
		private void Start_Released(object sender, EventArgs e)
		{
			// Ignores taps within 3 seconds of the last accepted one, so a double tap cannot open
			// two pages.
			if (m_LastStart.AddSeconds(3) > DateTime.Now)
			{
				return;
			}
			m_LastStart = DateTime.Now;

			StarGame();
		}

		// Button Handling
		private async void Purchase_Released(object sender, EventArgs e)
		{
			// Same throttle with a 2 second window.
			if (m_LastPurchase.AddSeconds(2) > DateTime.Now)
			{
				return;
			}
			m_LastPurchase = DateTime.Now;

			// The same index goes to PaymentHandler both to pick the product and to handle the
			// payment.
			int allMinigamesIndex = -1;

			await Task.Factory.StartNew(async () =>
			{
				try
				{
					string productID = PaymentHandler.GetProductID(allMinigamesIndex);
					// A product ID of platform means purchases cannot be made here, so the user
					// only gets an alert, posted to the main thread because this code runs inside
					// the started task.
					if (productID == "platform") // Platform
					{
						Device.BeginInvokeOnMainThread(() => { __this.DisplayAlert("Purchase", "You can not make purchases on this platform!", "Okay"); });
						return;
					}

					// Purchase
					if (await PaymentHandler.HandlePayment(productID, true, allMinigamesIndex, __this) == PaymentHandler.PaymentResult.Success)
					{
						// Reload all since purchase was successful
						if (ReloadMinigamesEvent != null)
						{
							ReloadMinigamesEvent(this, new EventArgs());
						}
					}
				}
				catch (Exception Ex)
				{
					Globals.Log("Purchase_Released() Ex: " + Ex.ToString());
				}
			});
		}

		/// <summary>
		/// The page starts as Arrows, so a TileType missing from the switch also opens Arrows.
		/// </summary>
		private void StarGame()
		{
			ContentPage page = new MiniGames.Arrows();

			// Set the games page
			switch (TileType)
			{
				case ETileType.Arrows:
					page = new MiniGames.Arrows();
					break;
				case ETileType.AssignDrinks:
					page = new MiniGames.AssignDrinks();
					break;
				case ETileType.Chest:
					page = new MiniGames.Chest();
					break;
				case ETileType.DrawCard:
					page = new MiniGames.DrawCard();
					break;
				case ETileType.Flags:
					page = new MiniGames.Flags();
					break;
				case ETileType.Airplane:
					// Airplane tiles open the Hovercraft page.
					page = new MiniGames.Hovercraft();
					break;
				case ETileType.JumpAcross:
					page = new MiniGames.JumpAcross();
					break;
				case ETileType.Pong:
					page = new MiniGames.Pong();
					break;
				case ETileType.Runner:
					page = new MiniGames.Runner();
					break;
				case ETileType.TrueOrFalse:
					page = new MiniGames.TrueOrFalse();
					break;
				case ETileType.Obstacles:
					page = new MiniGames.Obstacles();
					break;
				case ETileType.Moles:
					page = new MiniGames.Moles();
					break;
				case ETileType.Math:
					page = new MiniGames.Mathematics();
					break;
				case ETileType.Remember:
					page = new MiniGames.Remember();
					break;
				case ETileType.Fortune:
					page = new MiniGames.Fortune();
					break;
				case ETileType.Knowledge:
					page = new MiniGames.Knowledge();
					break;
				case ETileType.Gatherer:
					page = new MiniGames.Gatherer();
					break;
				case ETileType.SlingShot:
					page = new MiniGames.SlingShot();
					break;
				case ETileType.Timing:
					page = new MiniGames.Timing();
					break;
			}

			PageHandler.ShowPage(page);
		}
	}
}
