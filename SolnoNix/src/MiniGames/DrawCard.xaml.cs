/*
 * Runs a card-drawing mini-game for the current player of MinigameHandler. Tapping any of eight
 * scroll images calls Start_Released, which picks a random Cards value and shows its text, picture
 * and sound. For some cards it also stores a drink count in Globals or adds it to players' totals.
 * The chosen card decides m_Won, and the finish button later hands that result to MinigameHandler
 * as a win or a loss. Both buttons ignore repeat taps for three seconds, so a double tap cannot
 * draw twice or finish twice.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SolnoNix.Controls;
using SolnoNix.Classes;

namespace SolnoNix.MiniGames
{
	public partial class DrawCard : ContentPage
    {
		/// <summary>
		/// Set by each card case in Start_Released and read only by GameFinished, which picks the
		/// won or lost event from it; it stays false if Finish runs before any draw.
		/// </summary>
		bool m_Won;
		/// <summary>
		/// Guards OnAppearing so its setup runs once per page instance, even if the page appears
		/// again.
		/// </summary>
		bool m_OnPage;

		/// <summary>
		/// Returning true consumes the hardware back press, so the page is not popped; the exit
		/// page is shown instead.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			Globals.StartExitPage();
			return true;
		}

		/// <summary>
		/// Draw outcomes; Start_Released casts a random integer to this enum, so the member order
		/// fixes which numbers map to which card.
		/// </summary>
		enum Cards {
			None,
			Drink,
			GiveAwayDrink,
			TorbedorCard,
			SingOrDrink,
			SaySomethingFunny,
			Share,
			NeighbourDrink,
			AllDrink,
			AllButYou,
			KissOrDrink,
			HugOrDrink
		}      

		#region Con-/Destructors      
		/// <summary>
		/// Builds the page; all eight scroll images share one Released handler, so tapping any of
		/// them gives the same kind of random draw.
		/// </summary>
		public DrawCard()
        {
            InitializeComponent();

			ImgBook1.Released += Start_Released;
			ImgBook2.Released += Start_Released;
			ImgBook3.Released += Start_Released;
			ImgBook4.Released += Start_Released;
			ImgBook5.Released += Start_Released;
			ImgBook6.Released += Start_Released;
			ImgBook7.Released += Start_Released;
			ImgBook8.Released += Start_Released;   

			ImgBook1.Source = ImageHandler.GetImage(ImageHandler.Images.scroll, ImageHandler.ImageType.Graphics);
			ImgBook2.Source = ImageHandler.GetImage(ImageHandler.Images.scroll, ImageHandler.ImageType.Graphics);
			ImgBook3.Source = ImageHandler.GetImage(ImageHandler.Images.scroll, ImageHandler.ImageType.Graphics);
			ImgBook4.Source = ImageHandler.GetImage(ImageHandler.Images.scroll, ImageHandler.ImageType.Graphics);
			ImgBook5.Source = ImageHandler.GetImage(ImageHandler.Images.scroll, ImageHandler.ImageType.Graphics);
			ImgBook6.Source = ImageHandler.GetImage(ImageHandler.Images.scroll, ImageHandler.ImageType.Graphics);
			ImgBook7.Source = ImageHandler.GetImage(ImageHandler.Images.scroll, ImageHandler.ImageType.Graphics);
			ImgBook8.Source = ImageHandler.GetImage(ImageHandler.Images.scroll, ImageHandler.ImageType.Graphics);

			// Tap sounds are switched off on the scroll images; Start_Released plays a sound
			// chosen by the card drawn.
			ImgBook1.UseSound = false;
			ImgBook2.UseSound = false;
			ImgBook3.UseSound = false;
			ImgBook4.UseSound = false;
			ImgBook5.UseSound = false;
			ImgBook6.UseSound = false;
			ImgBook7.UseSound = false;
			ImgBook8.UseSound = false;

			ImgFinish.Released += Finish_Released;
            #region Set images and fonts           
            
			// The landscape background is loaded only when high graphics is off; otherwise
			// ImgBackground keeps whatever source it already has.
			if (!Globals.IsHighGFX())
				ImgBackground.Source = ImageHandler.GetImage(ImageHandler.Images.bkg_landscape, ImageHandler.ImageType.Backgrounds);

            ImgPage.Source = ImageHandler.GetImage(ImageHandler.Images.gui_page, ImageHandler.ImageType.GUI);
            ImgHeader.Source = ImageHandler.GetImage(ImageHandler.Images.header_lucky, ImageHandler.ImageType.GUI);
            ImgName.Source = ImageHandler.GetImage(ImageHandler.Images.name_panel, ImageHandler.ImageType.GUI);
            ImgFinish.Source = ImageHandler.GetImage(ImageHandler.Images.btn_finish_green, ImageHandler.ImageType.Buttons);
            NavigationPage.SetHasNavigationBar(this, false);

			LblStart.FontSize = CFont.GetFontSize(CFont.F_Size.Items);
			LblCard.FontSize = CFont.GetFontSize(CFont.F_Size.GameText);
			LblFinish.FontSize = CFont.GetFontSize(CFont.F_Size.Items);
            #endregion
        }

		/// <summary>
		/// Fills in the player's name and starts the background sound only on the first appearance,
		/// guarded by m_OnPage.
		/// </summary>
		protected override void OnAppearing()
		{
			if (m_OnPage)
				return;
			m_OnPage = true;
			LblName.Text = MinigameHandler.CurrentPlayer.Name;
			Sound.PlaySound(Sound.SoundsMP3.bkg_moles);
		}
        #endregion


		void Start_Pressed(object sender, EventArgs e)
		{
		   
		}

        /// <summary>
        /// Time of the last accepted draw; its default DateTime.MinValue lets the very first tap
        /// through.
        /// </summary>
        DateTime m_Last;
		/// <summary>
		/// Draws one card and switches the view from the start panel to the finish panel, writing
		/// the card title to LblCard and the instruction to LblFinish.
		/// </summary>
		async void Start_Released(object sender, EventArgs e)
		{
			// Ignores taps within three seconds of the last accepted one: a tap at t=0 s is taken,
			// one at t=2 s is dropped because 0+3 > 2, and one at t=4 s is taken.
			if (m_Last.AddSeconds(3) > DateTime.Now)
				return;

			m_Last = DateTime.Now;
			// Enables ImgFinish about one second later; the change is posted to the main thread
			// because Xamarin.Forms view properties must be set there.
			await Task.Factory.StartNew(async () =>
			{
				await Task.Delay(1000);
				Device.BeginInvokeOnMainThread(() => {
					ImgFinish.IsEnabled = true;
				});
			});

			PnlGame.IsVisible = false;
			PnlStart.IsVisible = false;
			PnlFinish.IsVisible = true;
			ImgFinish.IsVisible = true;
			// Cleared on every draw; only the GiveAwayDrink card sets it back to true.
			MinigameHandler.WonWithAssign = false;

			// The random value is asked for between Drink and HugOrDrink; whether HugOrDrink
			// itself can come up depends on how Globals.RandomNumber treats its upper bound.
			Cards c = (Cards)Globals.RandomNumber((int)Cards.Drink, (int)Cards.HugOrDrink);
			switch (c){
			// None shares the Drink branch, so an out-of-range zero still gives a plain drink
			// card.
			case Cards.None:
			case Cards.Drink:
				LblCard.Text = Globals.DrinkWord().ToUpper();
				// The amount is stored in Globals first, and every message below reads it back
				// with GetDrinks, so text and stored count always match.
				Globals.SetDrinks (Globals.RandomNumber(0, 2));
					// On iOS the wording depends on DrinkWord(); any value other than "Drink"
					// switches the text to damage or shame wording.
					if (Globals.IsiOS())
					{
						if (Globals.DrinkWord() == "Drink") {
							LblFinish.Text = "You need to drink: " + Globals.GetDrinks ();
						}
						else
							LblFinish.Text = "You took: " + Globals.GetDrinks() + " damage";
					}
					else {
						LblFinish.Text = "You need to drink: " + Globals.GetDrinks ();
					}
				// A lost draw; the red finish button marks it, and GameFinished will raise the
				// lost event.
				m_Won = false;
				Sound.PlaySound(Sound.SoundsMP3.explosion2);
				ImgFinish.Source = ImageHandler.GetImage(ImageHandler.Images.btn_finish_red, ImageHandler.ImageType.Buttons);
				ImgTask.Source = ImageHandler.GetImage(ImageHandler.Images.chest_boom, ImageHandler.ImageType.Graphics);
				break;
			case Cards.GiveAwayDrink:
				    Globals.SetDrinks (Globals.RandomNumber(0, 2));
				if (Globals.IsiOS())
				{
					if (Globals.DrinkWord() == "Drink") {
						LblCard.Text = "GIVE AWAY";
						LblFinish.Text = "You can give away: " + Globals.GetDrinks () + " with the assign system.";
					}
					else
					{
						LblCard.Text = "DO DAMAGE";
						LblFinish.Text = "You can do: " + Globals.GetDrinks () + " damage with the assign system.";
					}
				}
				else {
				    LblCard.Text = "GIVE AWAY";
				    LblFinish.Text = "You can give away: " + Globals.GetDrinks () + " with the assign system.";
				}
				m_Won = true;
				Sound.PlaySound(Sound.SoundsMP3.powerup);
				// The only card that sets WonWithAssign, so MinigameHandler can tell this win
				// apart from the other winning cards.
				MinigameHandler.WonWithAssign = true;
				ImgFinish.Source = ImageHandler.GetImage(ImageHandler.Images.btn_finish_green, ImageHandler.ImageType.Buttons);
				ImgTask.Source = ImageHandler.GetImage(ImageHandler.Images.clover, ImageHandler.ImageType.Graphics);
				break;
			case Cards.TorbedorCard:
				LblCard.Text = "TORBEDOR TIME";
				Globals.SetDrinks (Globals.RandomNumber(0, 1));
				if (Globals.IsiOS())
				{
					if (Globals.DrinkWord() == "Drink") {
						LblFinish.Text = "All other players pour " + Globals.GetDrinks () + " into a glass for you to drink.";
					}
					else
						LblFinish.Text = "All other players did " + Globals.GetDrinks() + " damage to you.";
				}
				else {
					LblFinish.Text = "All other players pour " + Globals.GetDrinks () + " into a glass for you to drink.";
				}
				m_Won = false;
				Sound.PlaySound(Sound.SoundsMP3.explosion3);
				ImgFinish.Source = ImageHandler.GetImage(ImageHandler.Images.btn_finish_red, ImageHandler.ImageType.Buttons);
				ImgTask.Source = ImageHandler.GetImage(ImageHandler.Images.torbedor, ImageHandler.ImageType.Graphics);
				break;
			case Cards.SingOrDrink:
				Globals.SetDrinks (Globals.RandomNumber(0, 2));
				if (Globals.IsiOS())
				{
					if (Globals.DrinkWord() == "Drink") {
						LblCard.Text = "SING OR DRINK";
						LblFinish.Text = "Sing a short song or drink: " + Globals.GetDrinks();
					}
					else
					{
						LblCard.Text = "SING OR SHAME";
						LblFinish.Text = "Sing a short song or feel ashamed";
					}
				}
				else {
					LblCard.Text = "SING OR DRINK";
					LblFinish.Text = "Sing a short song or drink: " + Globals.GetDrinks();
				}
				m_Won = true;
				Sound.PlaySound(Sound.SoundsMP3.powerup2);
				ImgTask.Source = ImageHandler.GetImage(ImageHandler.Images.sing, ImageHandler.ImageType.Graphics);
				ImgFinish.Source = ImageHandler.GetImage(ImageHandler.Images.btn_finish_green, ImageHandler.ImageType.Buttons);
				break;
			case Cards.SaySomethingFunny:
				LblCard.Text = "BE FUNNY QUICK";
				Globals.SetDrinks (Globals.RandomNumber(0, 2));
				if (Globals.IsiOS())
				{
					if (Globals.DrinkWord() == "Drink") {
						LblFinish.Text = "Make one other player laugh within 10 seconds, otherwise drink: " + Globals.GetDrinks ();
					}
					else
						LblFinish.Text = "Make one other player laugh within 10 seconds, otherwise feel ashamed";
				}
				else {
					LblFinish.Text = "Make one other player laugh within 10 seconds, otherwise drink: " + Globals.GetDrinks ();
				}
				m_Won = true;
				Sound.PlaySound(Sound.SoundsMP3.funny);
				ImgTask.Source = ImageHandler.GetImage(ImageHandler.Images.funny, ImageHandler.ImageType.Graphics);
				ImgFinish.Source = ImageHandler.GetImage(ImageHandler.Images.btn_finish_green, ImageHandler.ImageType.Buttons);
				break;
			case Cards.Share:
				LblCard.Text = "SHARE";
				Globals.SetDrinks (Globals.RandomNumber(0, 2));
				if (Globals.IsiOS())
				{
					if (Globals.DrinkWord() == "Drink") {
						LblFinish.Text = "Share something personal about yourself or drink: " + Globals.GetDrinks ();
					}
					else
						LblFinish.Text = "Share something personal about yourself or feel ashamed";
				}
				else {
					LblFinish.Text = "Share something personal about yourself or drink: " + Globals.GetDrinks ();
				}
				m_Won = true;
				Sound.PlaySound(Sound.SoundsMP3.funny);
				ImgTask.Source = ImageHandler.GetImage(ImageHandler.Images.share, ImageHandler.ImageType.Graphics);
				ImgFinish.Source = ImageHandler.GetImage(ImageHandler.Images.btn_finish_green, ImageHandler.ImageType.Buttons);
				break;
			case Cards.NeighbourDrink:
				LblCard.Text = "LOVE THY NEIGHBOUR";
				// The only card drawing from 2 to 4 instead of starting at 0.
				Globals.SetDrinks (Globals.RandomNumber(2, 4));
				if (Globals.IsiOS())
				{
					if (Globals.DrinkWord() == "Drink") {
						LblFinish.Text = "The player to your left gives away " + Globals.GetDrinks() + "!";
					}
					else
						LblFinish.Text = "The player to your left does " + Globals.GetDrinks() + " damage to anyone!";
				}
				else {
					LblFinish.Text = "The player to your left gives away " + Globals.GetDrinks() + "!";
				}
				m_Won = false;
				Sound.PlaySound(Sound.SoundsMP3.lost);
				ImgTask.Source = ImageHandler.GetImage(ImageHandler.Images.neighbour, ImageHandler.ImageType.Graphics);
				ImgFinish.Source = ImageHandler.GetImage(ImageHandler.Images.btn_finish_red, ImageHandler.ImageType.Buttons);
				break;
			case Cards.AllDrink:
				Globals.SetDrinks (Globals.RandomNumber(0, 1));
				if (Globals.IsiOS())
				{
					if (Globals.DrinkWord() == "Drink") {
						LblCard.Text = "EVERYBODY DRINK";
						LblFinish.Text = "Everybody drink " + Globals.GetDrinks() + "!";
					}
					else
					{
						LblCard.Text = "EVERYBODY TOOK DAMAGE";
						LblFinish.Text = "Everybody received " + Globals.GetDrinks() + " damage!";
					}
				}
				else {
					LblCard.Text = "EVERYBODY DRINK";
					LblFinish.Text = "Everybody drink " + Globals.GetDrinks() + "!";
				}
				m_Won = false;
				Sound.PlaySound(Sound.SoundsMP3.airplane_launch);
				// Adds the drawn amount to every player's TotalDrinks, including the current
				// player, then sets DrinksAlreadyAdded on MinigameHandler.
				foreach (var g in Globals.Players)
					g.TotalDrinks += Globals.GetDrinks();
				ImgTask.Source = ImageHandler.GetImage(ImageHandler.Images.chest_boom, ImageHandler.ImageType.Graphics);
				MinigameHandler.DrinksAlreadyAdded = true;
				ImgFinish.Source = ImageHandler.GetImage(ImageHandler.Images.btn_finish_red, ImageHandler.ImageType.Buttons);
				break;
			case Cards.AllButYou:
				Globals.SetDrinks (Globals.RandomNumber(0, 1));
				if (Globals.IsiOS())
				{
					if (Globals.DrinkWord() == "Drink") {
						LblCard.Text = "ALL BUT YOU DRINK";
						LblFinish.Text = "All other players drink " + Globals.GetDrinks() + "!";
					}
					else
					{
						LblCard.Text = "ALL BUT YOU TOOK DAMAGE";
						LblFinish.Text = "All other players took " + Globals.GetDrinks() + " dmg!";
					}
				}
				else {
					LblCard.Text = "ALL BUT YOU DRINK";
					LblFinish.Text = "All other players drink " + Globals.GetDrinks() + "!";
				}
				m_Won = true;
				Sound.PlaySound(Sound.SoundsMP3.powerup);
				// Players are matched by Name, not by reference, so any player whose name equals
				// the current player's is skipped too.
				foreach (var g in Globals.Players.Where(s=>s.Name != MinigameHandler.CurrentPlayer.Name)) {
					g.TotalDrinks += Globals.GetDrinks();
				}
				ImgTask.Source = ImageHandler.GetImage(ImageHandler.Images.clover, ImageHandler.ImageType.Graphics);
				// Set after the totals above were already raised for the other players.
				MinigameHandler.DrinksAlreadyAdded = true;
				ImgFinish.Source = ImageHandler.GetImage(ImageHandler.Images.btn_finish_green, ImageHandler.ImageType.Buttons);
				break;
			case Cards.KissOrDrink:
				LblCard.Text = "KISS TIME";           
				Globals.SetDrinks (Globals.RandomNumber(0, 1));
				if (Globals.IsiOS())
				{
					if (Globals.DrinkWord() == "Drink") {
						LblFinish.Text = "Kiss the person to your left or drink " + Globals.GetDrinks() + "!";
					}
					else
						LblFinish.Text = "Kiss the person to your left or feel ashamed!";
				}
				else {
					LblFinish.Text = "Kiss the person to your left or drink " + Globals.GetDrinks() + "!";
				}
				m_Won = true;
				Sound.PlaySound(Sound.SoundsMP3.assign);
				ImgTask.Source = ImageHandler.GetImage(ImageHandler.Images.kiss, ImageHandler.ImageType.Graphics);
				MinigameHandler.DrinksAlreadyAdded = true;
				ImgFinish.Source = ImageHandler.GetImage(ImageHandler.Images.btn_finish_green, ImageHandler.ImageType.Buttons);
				break;
			case Cards.HugOrDrink:
				LblCard.Text = "HUG TIME";           
				Globals.SetDrinks (Globals.RandomNumber(0, 1));
				if (Globals.IsiOS())
				{
					if (Globals.DrinkWord() == "Drink") {
						LblFinish.Text = "Hug the person to your left or drink " + Globals.GetDrinks()  + "!";
					}
					else
						LblFinish.Text = "Hug the person to your left or feel ashamed!";
				}
				else {
					LblFinish.Text = "Hug the person to your left or drink " + Globals.GetDrinks()  + "!";
				}
				m_Won = true;
				Sound.PlaySound(Sound.SoundsMP3.assign);
				ImgTask.Source = ImageHandler.GetImage(ImageHandler.Images.hug, ImageHandler.ImageType.Graphics);
				MinigameHandler.DrinksAlreadyAdded = true;
				ImgFinish.Source = ImageHandler.GetImage(ImageHandler.Images.btn_finish_green, ImageHandler.ImageType.Buttons);
				break;
			}
		}

		/// <summary>
		/// Time of the last accepted finish tap, throttled in the same three-second way as m_Last.
		/// </summary>
		DateTime m_LastFinish;
		void Finish_Released(object sender, EventArgs e)
		{
			if (m_LastFinish.AddSeconds(3) > DateTime.Now)
				return;

			m_LastFinish = DateTime.Now;
			GameFinished();
		}

		/// <summary>
		/// Hides the page first, then raises exactly one of the two result events, chosen by m_Won
		/// from the last draw.
		/// </summary>
		void GameFinished()
		{
			PageHandler.HidePage("DrawCard.GameFinished()");

			if (m_Won)
				MinigameHandler.RaiseMiniGameWon();
			else
				MinigameHandler.RaiseMiniGameLost();
		}
    }
}
