/*
 * Builds one statistics row: an avatar, a name, a drinks group, win and loss labels, a second
 * image and a separator line. The constructor runs Init, which picks a height by device type,
 * creates a 3-row by 7-column star grid and fills its middle row. The layout matches FinishedItem
 * except for the drinks column, which holds a horizontal StackLayout of four labels. With
 * LblDrinks "12" and LblLastDrinks "3", that column reads "12 (3)", and the parenthesised part is
 * red. Every label, both images and the stack are public fields for other code to update.
 */
using Xamarin.Forms;
using SolnoNix.Classes;

namespace SolnoNix.Controls
{
    public class StatsItem : Grid
    {
        public Image ImageContainer;
        public Image ImageContainerPower;
        public Label LblPlayer;
        public Label LblDrinks;
        /// <summary>
        /// Red value shown between the parentheses after LblDrinks.
        /// </summary>
        public Label LblLastDrinks;
        public Label LblWins;
        public Label LblLosses;
        /// <summary>
        /// Public, so other code can reach the whole drinks group as well as its two value labels.
        /// </summary>
        public StackLayout StackDrinks;

        /// <summary>
        /// Protected for subclasses; Init replaces it with a new Grid before adding any rows,
        /// columns or children.
        /// </summary>
        protected Grid ContentGrid = new Grid ();

        public StatsItem ()
        {
            Init ();
        }

        public void Init ()
        {
            // Phones get a 60-unit row and other devices 100; the star rows divide whichever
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

            ContentGrid = new Grid 
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };

            //HeightRow
            ContentGrid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Star) });
            // Rows are 1:6:1, so 60 units split into 7.5, 45 and 7.5; row 1 holds the content and
            // row 2 the separator.
            ContentGrid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (6, GridUnitType.Star) });
            ContentGrid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Star) });

            // Columns total 12 stars (0.5, 2, 3, 2, 2, 2, 0.5), so the name column takes 3/12 and
            // each stat column 2/12 of the width.
            ContentGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (0.5, GridUnitType.Star) });
            ContentGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (2, GridUnitType.Star) });
            ContentGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (3, GridUnitType.Star) });
            ContentGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (2, GridUnitType.Star) });
            ContentGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (2, GridUnitType.Star) });
            ContentGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (2, GridUnitType.Star) });
            ContentGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (0.5, GridUnitType.Star) });

            Grid GridIcon = new Grid();
            GridIcon.VerticalOptions = LayoutOptions.Start;
            // The 1:15:1 split leaves the avatar 15/17 (about 88%) of its cell, with a thin border
            // on every side.
            GridIcon.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Star) });
            GridIcon.RowDefinitions.Add (new RowDefinition { Height = new GridLength (15, GridUnitType.Star) });
            GridIcon.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Star) });

            GridIcon.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });
            GridIcon.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (15, GridUnitType.Star) });
            GridIcon.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });

            Grid GridIconPower = new Grid();
            GridIconPower.VerticalOptions = LayoutOptions.Start;
            // Same padding layout as GridIcon, used for ImageContainerPower.
            GridIconPower.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Star) });
            GridIconPower.RowDefinitions.Add (new RowDefinition { Height = new GridLength (15, GridUnitType.Star) });
            GridIconPower.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Star) });

            GridIconPower.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });
            GridIconPower.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (15, GridUnitType.Star) });
            GridIconPower.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });

            // Horizontal orientation lines the drinks labels up left to right inside the single
            // drinks cell, each sized to its own text.
            StackDrinks = new StackLayout{ Orientation = StackOrientation.Horizontal }; 

            //Player Name
            LblPlayer = new Label
            {
                FontSize = CFont.GetFontSize (CFont.F_Size.Items),
                Text = "Player Name",
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex ("#41260e"),
                HorizontalOptions = LayoutOptions.Start
            };
            // Grid.Children.Add takes the column first, so the name goes to column 2 of the
            // content row 1.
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

            // The parentheses are separate labels so that only they and LblLastDrinks are red
            // while LblDrinks keeps the brown text; the leading space in " (" keeps the bracket
            // apart from the first number.
            Label sep = new Label{ FontSize = CFont.GetFontSize (CFont.F_Size.Items), Text = " (", VerticalOptions = LayoutOptions.Center, TextColor = Color.Red, HorizontalOptions = LayoutOptions.Start };
            LblLastDrinks = new Label
            { 
                FontSize = CFont.GetFontSize (CFont.F_Size.Items),
                Text = "0",
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Red,
                HorizontalOptions = LayoutOptions.Start
            };
            Label sep2 = new Label{ FontSize = CFont.GetFontSize (CFont.F_Size.Items), Text = ")", VerticalOptions = LayoutOptions.Center, TextColor = Color.Red, HorizontalOptions = LayoutOptions.Start };

            // The order of these adds is the left-to-right display order, so moving a line moves
            // its text.
            StackDrinks.Children.Add (LblDrinks);
            StackDrinks.Children.Add (sep);
            StackDrinks.Children.Add (LblLastDrinks);
            StackDrinks.Children.Add (sep2);

            // The stack, not LblDrinks, fills column 3 of row 1.
            ContentGrid.Children.Add (StackDrinks, 3, 1);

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
            // Spans columns 0 to 5 of the bottom row, so the line stops short of the last 0.5-star
            // margin column.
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

            // The padding grid, not the image, fills the avatar column.
            ContentGrid.Children.Add (GridIcon, 1, 1);

            ImageContainerPower = new Image 
            { 
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Aspect = Aspect.AspectFit,
                Source = ImageHandler.GetImage ("2", ImageHandler.ImageType.Avatars)
            };
            GridIconPower.Children.Add (ImageContainerPower, 1, 1);

            // Shares column 5, row 1 with LblLosses; the label aligns Start and this image End, so
            // they sit at opposite sides of the cell.
            ContentGrid.Children.Add (GridIconPower, 5, 1);

            // Only ContentGrid is added to the control, so every element built above appears
            // through it.
            Children.Add (ContentGrid);

        }
    }
}
