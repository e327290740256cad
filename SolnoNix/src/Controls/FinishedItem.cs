/*
 * Builds one fixed-layout row for a list of finished games: an avatar, a name, three numeric
 * labels, a second image and a separator line. The constructor runs Init, which sizes the row by
 * device type, lays a 3-row by 7-column star grid inside the control and places each element in
 * its cell. The labels and both images are public fields, so other code can replace their
 * placeholder text and image sources after construction. Each image sits inside its own small
 * padding grid rather than directly in the main grid.
 */
using Xamarin.Forms;
using SolnoNix.Classes;

namespace SolnoNix.Controls
{
    public class FinishedItem : Grid
    {
        /// <summary>
        /// Avatar image, held inside GridIcon in column 1; it starts with the same avatar source as
        /// ImageContainerWon until other code replaces it.
        /// </summary>
        public Image ImageContainer;
        /// <summary>
        /// Second image, placed in column 5 at the right edge of the cell it shares with LblLosses.
        /// </summary>
        public Image ImageContainerWon;
        public Label LblPlayer;
        public Label LblDrinks;
        public Label LblWins;
        public Label LblLosses;

        /// <summary>
        /// Protected, so subclasses can reach the inner layout; Init reassigns it to a new Grid
        /// before any rows, columns or children are added.
        /// </summary>
        protected Grid ContentGrid = new Grid ();

        public FinishedItem ()
        {
            Init ();
        }

        public void Init ()
        {
            // Phones get a 60-unit row and other devices 100; the star rows below divide whichever
            // height applies.
            if(Globals.IsPhone())
            {
                HeightRequest = 60;
                ContentGrid.HeightRequest = 60;
            }
            else
            {
                HeightRequest = 100;
                ContentGrid.HeightRequest = 100;
            }

            ContentGrid = new Grid {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };

            //HeightRow
            ContentGrid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Star) });
            // Rows are 1:6:1, so a height of 60 gives 7.5, 45 and 7.5 units; row 1 holds the
            // content and row 2 the separator line.
            ContentGrid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (6, GridUnitType.Star) });
            ContentGrid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Star) });

            // Seven columns total 12 stars: a 0.5 margin, avatar 2, name 3, three 2-star stat
            // columns and a 0.5 margin, so the name column gets 3/12, a quarter of the width.
            ContentGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (0.5, GridUnitType.Star) });
            ContentGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (2, GridUnitType.Star) });
            ContentGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (3, GridUnitType.Star) });
            ContentGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (2, GridUnitType.Star) });
            ContentGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (2, GridUnitType.Star) });
            ContentGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (2, GridUnitType.Star) });
            ContentGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (0.5, GridUnitType.Star) });

            // The 1:15:1 rows and columns give the image 15/17 (about 88%) of the cell, leaving a
            // thin border on every side; VerticalOptions Start keeps this grid at the top of its
            // cell.
            Grid GridIcon = new Grid();
            GridIcon.VerticalOptions = LayoutOptions.Start;
            GridIcon.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Star) });
            GridIcon.RowDefinitions.Add (new RowDefinition { Height = new GridLength (15, GridUnitType.Star) });
            GridIcon.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Star) });

            GridIcon.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });
            GridIcon.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (15, GridUnitType.Star) });
            GridIcon.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });

            // Same padding layout as GridIcon, used for the second image.
            Grid GridWon = new Grid();
            GridWon.VerticalOptions = LayoutOptions.Start;
            GridWon.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Star) });
            GridWon.RowDefinitions.Add (new RowDefinition { Height = new GridLength (15, GridUnitType.Star) });
            GridWon.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Star) });

            GridWon.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });
            GridWon.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (15, GridUnitType.Star) });
            GridWon.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });

            //Player Name
            LblPlayer = new Label
            {
                FontSize = CFont.GetFontSize (CFont.F_Size.Items),
                Text = "Player Name",
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex ("#41260e"),
                HorizontalOptions = LayoutOptions.Start
            };
            // Grid.Children.Add takes the column first and the row second, so the name goes to
            // column 2 of the content row 1.
            ContentGrid.Children.Add (LblPlayer, 2, 1);

            //Drinks Label
            LblDrinks = new Label
            { 
                FontSize = CFont.GetFontSize (CFont.F_Size.Items),
                Text = "0",
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex ("#41260e"),
                HorizontalOptions = LayoutOptions.Start
            };
            ContentGrid.Children.Add (LblDrinks, 3, 1);

            //Wins Label
            LblWins = new Label
            { 
                FontSize = CFont.GetFontSize (CFont.F_Size.Items),
                Text = "0",
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex ("#41260e"),
                HorizontalOptions = LayoutOptions.Start
            };
            ContentGrid.Children.Add (LblWins, 4, 1);

            //Lose Label
            LblLosses = new Label
            { 
                FontSize = CFont.GetFontSize (CFont.F_Size.Items),
                Text = "0",
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex ("#41260e"),
                HorizontalOptions = LayoutOptions.Start
            };
            ContentGrid.Children.Add (LblLosses, 5, 1);

            var LineHolder = new Image 
            { 
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Aspect = Aspect.AspectFill,
                Source = ImageHandler.GetImage (ImageHandler.Images.gui_page_separator, ImageHandler.ImageType.GUI)
            };
            // Starts in column 0 of the bottom row and spans six columns (0 to 5), so the line
            // stops short of the final 0.5-star margin column.
            ContentGrid.Children.Add (LineHolder, 0, 2);
            Grid.SetColumnSpan (LineHolder, 6);

            ImageContainer = new Image 
            { 
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Aspect = Aspect.AspectFit,
                Source = ImageHandler.GetImage ("2", ImageHandler.ImageType.Avatars)
            };
            GridIcon.Children.Add (ImageContainer, 1, 1);

            // The padding grid, not the image itself, fills the avatar column.
            ContentGrid.Children.Add (GridIcon, 1, 1);

            ImageContainerWon = new Image 
            { 
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Aspect = Aspect.AspectFit,
                Source = ImageHandler.GetImage ("2", ImageHandler.ImageType.Avatars)
            };
            GridWon.Children.Add (ImageContainerWon, 1, 1);

            // Column 5, row 1 is also the cell of LblLosses; the label aligns Start and this image
            // aligns End, so they sit at opposite sides of the same cell.
            ContentGrid.Children.Add (GridWon, 5, 1);

            // Only ContentGrid is added to the control itself, so every element built above
            // appears through it.
            Children.Add (ContentGrid);
        }
    }
}
