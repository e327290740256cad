/*
 * Builds one row of a drinks-assignment list: an avatar, a player name label, a drinks count label
 * and an assign button, laid out on nested star-sized grids. The constructor runs Init once, which
 * creates every child, places it by column and row and attaches the button handler. Releasing the
 * button raises the static AssignEvent with the row as sender, so one subscriber list serves every
 * row and tells rows apart by sender. Presses are throttled per row to one every three seconds,
 * and a flag blocks a second raise while the first is still running.
 */
using SolnoNix.Classes;
using System;
using Xamarin.Forms;

namespace SolnoNix.Controls
{
    public class AssignDrinksItem : Grid
    {
        /// <summary>
        /// Public fields assigned in Init with initial values (avatar "2", "Player Name", "0"),
        /// which other code can replace through these references.
        /// </summary>
        public Image ImageContainer;
        public ImageEx ImageAssign;
        public Label LblPlayer;
        public Label LblDrinks;
        /// <summary>
        /// Static, so one delegate list is shared by all instances; handlers receive the pressed
        /// row as sender and empty EventArgs.
        /// </summary>
        public static EventHandler AssignEvent;

        /// <summary>
        /// True only while AssignEvent handlers are running, so a release that arrives during that
        /// call is dropped.
        /// </summary>
        private bool m_IsRaising;
        /// <summary>
        /// Time of the last accepted press; it starts at DateTime.MinValue, so the first press
        /// always passes the three-second check.
        /// </summary>
        private DateTime m_Last;

        protected Grid ContentGrid = new Grid();

        public AssignDrinksItem()
        {
            Init();
        }

        public void Init()
        {

            // Phone rows are 60 units tall, other devices 100.
            if (Globals.IsPhone())
            {
                HeightRequest = 60;
                ContentGrid.HeightRequest = 60;
            }
            else
            {
                HeightRequest = 100;
                ContentGrid.HeightRequest = 100;
            }

            ContentGrid = new Grid()
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.Transparent,
            };

            // Rows 1:6:1 total 8 stars, so the middle row gets three quarters of the height, e.g.
            // 45 of a 60-unit phone row, with thin bands above and below; the separator uses the
            // bottom band.
            ContentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            ContentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(6, GridUnitType.Star) });
            ContentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // Columns 0.5:2:3:2:3:0.5 total 11 stars: margin, avatar (1), name (2), drinks (3),
            // button (4), margin; the name and button columns each get 3/11 of the width.
            ContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
            ContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            ContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            ContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            ContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            ContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });

            // Wraps the avatar with 1:15:1 margins in both directions, so the image gets 15/17 of
            // its cell each way.
            var MyContainer = new Grid()
            {
                VerticalOptions = LayoutOptions.Start,
            };
            MyContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            MyContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(15, GridUnitType.Star) });
            MyContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            MyContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            MyContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15, GridUnitType.Star) });
            MyContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            Grid assignGrid = new Grid()
            {
                VerticalOptions = LayoutOptions.Start,
            };
            // The button gets 20 of 22 stars of width, with a thin margin on each side.
            assignGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            assignGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });
            assignGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            ImageAssign = new ImageEx()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Aspect = Aspect.AspectFit,
                Source = ImageHandler.GetImage(ImageHandler.Images.btn_assign, ImageHandler.ImageType.Buttons)
            };
            assignGrid.Children.Add(ImageAssign, 1, 0);
            ContentGrid.Children.Add(assignGrid, 4, 0);
            // Spans all three rows so the button is sized by the full row height, not only the
            // middle row.
            Grid.SetRowSpan(assignGrid, 3);

            LblPlayer = new Label()
            {
                FontSize = CFont.GetFontSize(CFont.F_Size.Items),
                Text = "Player Name",
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex("#41260e"),
                HorizontalOptions = LayoutOptions.Start
            };
            ContentGrid.Children.Add(LblPlayer, 2, 1);

            LblDrinks = new Label()
            {
                FontSize = CFont.GetFontSize(CFont.F_Size.Items),
                Text = "0",
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex("#41260e"),
                HorizontalOptions = LayoutOptions.Start
            };
            ContentGrid.Children.Add(LblDrinks, 3, 1);

            var SepContainer = new Image()
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.Fill,
                Source = ImageHandler.GetImage(ImageHandler.Images.gui_page_separator, ImageHandler.ImageType.GUI)
            };
            ContentGrid.Children.Add(SepContainer, 0, 2);
            // Column 0 with span 5 covers columns 0 to 4, leaving the right margin column bare;
            // row 2 and End alignment keep the line at the bottom of the row.
            Grid.SetColumnSpan(SepContainer, 5);




            // Avatar images are looked up by number as a string; "2" is the same initial avatar
            // number used by NewPlayerItem and PlayerData.
            ImageContainer = new Image()
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Aspect = Aspect.AspectFit,
                Source = ImageHandler.GetImage("2", ImageHandler.ImageType.Avatars)
            };
            MyContainer.Children.Add(ImageContainer, 1, 1);

            ContentGrid.Children.Add(MyContainer, 1, 1);

            ImageAssign.Released += Assign_Released;
            // ContentGrid is the only direct child of this grid and fills it.
            Children.Add(ContentGrid);
        }

        private void Assign_Released(object sender, EventArgs e)
        {
            // Throttle: if the last accepted press was under three seconds ago, ignore this one.
            // E.g. accepted at t=0s, a release at t=2s fails because 3s > 2s, one at t=4s passes.
            // Ignored presses do not update m_Last, so they do not extend the window.
            if (m_Last.AddSeconds(3) > DateTime.Now)
                return;

            m_Last = DateTime.Now;

            // Because m_Last was set just above, this only catches a release arriving while a
            // handler has already been running for more than three seconds.
            if (m_IsRaising)
            {
                Globals.Log("Already raising an event.");
                return;
            }
            m_IsRaising = true;

            // Copying the static delegate to a local means an unsubscribe between the null check
            // and the call cannot leave a null to invoke.
            var handler = AssignEvent;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }

            m_IsRaising = false;
        }
    }
}
