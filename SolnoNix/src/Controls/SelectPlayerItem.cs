/*
 * Builds one selectable row of a player list: a grid with an avatar, the player's name, wins and
 * losses labels, a separator line and a select button. Everything lives in ContentGrid, which is
 * added as the item's only child. Callers fill the public labels and image after construction.
 * Tapping select, at most once every 3 seconds, invokes the static VsPlayerEvent with the item as
 * sender, so a single handler can tell which row was chosen.
 */
using System;

using Xamarin.Forms;

using SolnoNix.Classes;

namespace SolnoNix.Controls
{
	public class SelectPlayerItem : Grid
	{
		// Stats
		public Image ImageContainer;
		public Image ImageContainerWon;
		public Label LblPlayer;
		public Label LblDrinks;
		public Label LblWins;
		public Label LblLosses;

		private ImageEx ImageSelect;
		protected Grid ContentGrid = new Grid();

		/// <summary>
		/// A public static delegate field rather than an event, so any code can assign it outright,
		/// replacing earlier handlers, or invoke it; all rows share it.
		/// </summary>
		public static EventHandler VsPlayerEvent;

		// Prevent spamming the buttons
		DateTime m_Last;

		public SelectPlayerItem()
		{
			Init();
		}

		// Init
		public void Init()
		{
			// Phones get a 60 unit row, other devices 100.
			if (Globals.IsPhone())
			{
				this.HeightRequest = 60;
				ContentGrid.HeightRequest = 60;
			}
			else
			{
				this.HeightRequest = 100;
				ContentGrid.HeightRequest = 100;
			}

			// Main Content
			ContentGrid = new Grid()
			{
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Fill
			};

			// Create Content Rows and Columns
			ContentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.0, GridUnitType.Star) });
			// Rows weighted 1:6:1 give the content row 6/8 of the height; the bottom row holds the
			// separator.
			ContentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(6.0, GridUnitType.Star) });
			ContentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.0, GridUnitType.Star) });
			// Seven columns weighted 0.5, 2, 3, 2, 2, 2, 0.5 (total 12) hold the avatar, name,
			// wins, losses and select button in columns 1 to 5, with the thin outer columns as
			// margins.
			ContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
			ContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.0, GridUnitType.Star) });
			ContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3.0, GridUnitType.Star) });
			ContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.0, GridUnitType.Star) });
			ContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.0, GridUnitType.Star) });
			ContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.0, GridUnitType.Star) });
			ContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });

			//=================
			// Content Columns
			//=================
			var ContentColumnLeft = new Grid()
			{
				VerticalOptions = LayoutOptions.Start
			};
			// Wrapper grid weighted 1:15:1 both ways; the avatar goes in the centre cell, leaving
			// a border of 1/17 on each side.
			ContentColumnLeft.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.0, GridUnitType.Star) });
			ContentColumnLeft.RowDefinitions.Add(new RowDefinition { Height = new GridLength(15.0, GridUnitType.Star) });
			ContentColumnLeft.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.0, GridUnitType.Star) });
			ContentColumnLeft.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });
			ContentColumnLeft.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15.0, GridUnitType.Star) });
			ContentColumnLeft.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });

			var ContentColumnRight = new Grid()
			{
				VerticalOptions = LayoutOptions.Start
			};
			// Same 1:15:1 wrapper for the select button.
			ContentColumnRight.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.0, GridUnitType.Star) });
			ContentColumnRight.RowDefinitions.Add(new RowDefinition { Height = new GridLength(15.0, GridUnitType.Star) });
			ContentColumnRight.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.0, GridUnitType.Star) });
			ContentColumnRight.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });
			ContentColumnRight.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15.0, GridUnitType.Star) });
			ContentColumnRight.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });

			// Player
			LblPlayer = new Label()
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Start,
				FontSize = CFont.GetFontSize(CFont.F_Size.Items),
				Text = "Player Name",
				TextColor = Color.FromHex("#41260e")
			};
			// Children.Add takes column then row; the labels all sit in the middle row.
			ContentGrid.Children.Add(LblPlayer, 2, 1);

			// Wins
			LblWins = new Label()
			{ 
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Start,
				FontSize = CFont.GetFontSize(CFont.F_Size.Items),
				Text = "0",
				TextColor = Color.FromHex("#41260e")
			};
			ContentGrid.Children.Add(LblWins, 3, 1);

			// Losses
			LblLosses = new Label() 
			{ 
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Start,
				FontSize = CFont.GetFontSize(CFont.F_Size.Items),
				Text = "0",
				TextColor = Color.FromHex("#41260e")
			};
			ContentGrid.Children.Add(LblLosses, 4, 1);

			//=================
			// Content Row Bot
			//=================

			// Page Seperator
			var ImageSeperator = new Image()
			{
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Aspect = Aspect.Fill,
				Source = ImageHandler.GetImage(ImageHandler.Images.gui_page_separator, ImageHandler.ImageType.GUI),
			};
			ContentGrid.Children.Add(ImageSeperator, 0, 2);
			// Spans columns 0 to 4, stopping before the select button column and the right margin.
			Grid.SetColumnSpan(ImageSeperator, 5);

			//=================
			// Content Columns
			//=================

			// Player Image Container
			ImageContainer = new Image()
			{
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Start,
				Aspect = Aspect.AspectFit,
				Source = ImageHandler.GetImage("2", ImageHandler.ImageType.Avatars)
			};
			// The avatar goes in the wrapper's centre cell, and the wrapper goes in column 1 of
			// the content row.
			ContentColumnLeft.Children.Add(ImageContainer, 1, 1);
			ContentGrid.Children.Add(ContentColumnLeft, 1, 1);

			// Select Button
			ImageSelect = new ImageEx()
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Start,
				Aspect = Aspect.Fill,
				Source = ImageHandler.GetImage(ImageHandler.Images.btn_select, ImageHandler.ImageType.Buttons)
			};
			ContentColumnRight.Children.Add(ImageSelect, 1, 1);
			ContentGrid.Children.Add(ContentColumnRight, 5, 1);

			// Only the select button reacts to taps; the rest of the row does not.
			ImageSelect.Released += Play_Released;

			this.Children.Add(ContentGrid);
		}


		/// <summary>
		/// Ignores taps within 3 seconds of the last accepted one. m_Last starts at
		/// DateTime.MinValue, so the first tap passes.
		/// </summary>
		private void Play_Released(object sender, EventArgs e)
		{
			if (m_Last.AddSeconds(3) > DateTime.Now)
			{
				return;
			}
			m_Last = DateTime.Now;

			// Null until some handler has been assigned; subscribers receive this row as sender
			// and empty EventArgs.
			if (VsPlayerEvent != null)
			{
				VsPlayerEvent(this, new EventArgs());
			}
		}
	}
}
