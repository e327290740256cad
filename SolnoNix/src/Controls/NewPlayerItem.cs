/*
 * Builds a list cell for entering a new player: left and right arrow buttons around an avatar
 * image, and a name entry bound to Name. The avatar number is kept in _Ava, clamped to 2 through
 * 20; each arrow press steps it, writes it into a hidden entry bound to AvatarIndex and reloads
 * the avatar image. Entry.Text binds two-way by default, so that hidden entry is what carries the
 * chosen avatar back to the bound item, which needs AvatarIndex and Name properties like those of
 * PlayerData. Init runs once from the constructor and ends by making ContentGrid the cell's View.
 */
using SolnoNix.Classes;
using Xamarin.Forms;

namespace SolnoNix.Controls
{
    public class NewPlayerItem : ViewCell
    {
        public Image ImageContainer;
        public ImageEx ImageLeft;
        public ImageEx ImageRight;
        protected Label LblPlayer;
        /// <summary>
        /// Hidden entry whose Text carries the avatar number into the AvatarIndex binding; the
        /// binding turns the string into the int property.
        /// </summary>
        public Entry LblAva;
        public Entry TxtPlayer;
        protected Grid ContentGrid = new Grid();
        /// <summary>
        /// Current avatar number, 2 to 20; it starts at 2 and is not read back from the bound
        /// AvatarIndex.
        /// </summary>
        int _Ava = 2;

        public NewPlayerItem()
        {
            Init();
        }

        public void Init()
        {
          
            // Both branches set 100, so phones and other devices get the same cell height.
            if (Globals.IsPhone())
            {
                Height = 100;
                ContentGrid.HeightRequest = 100;
            }
            else
            {
                Height = 100;
                ContentGrid.HeightRequest = 100;
            }

            ContentGrid = new Grid()
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions   = LayoutOptions.Fill,
                BackgroundColor   = Color.Transparent,
            };

            // Four columns 1:1:1:3 over 6 stars: left arrow, avatar and right arrow each get 1/6
            // of the width, the name area half.
            ContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            ContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            ContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            ContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });

            var ViewDataContainer = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Two columns 6:1; the name row sits in the 6-star column and nothing is placed in the
            // 1-star column.
            var WindowLayOut = new Grid();
            WindowLayOut.VerticalOptions = LayoutOptions.Center;

            WindowLayOut.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
            WindowLayOut.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });


            LblPlayer = new Label()
            {
                FontSize = 18,
                Text = "Name: ",
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex("#41260e"),
                HorizontalOptions = LayoutOptions.Center
            };
            ViewDataContainer.Children.Add(LblPlayer);

            // Invisible, so it cannot be edited on screen; only the arrow handlers write to it.
            LblAva = new Entry()
            {
                FontSize = 22,
                Text = "",
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex("#41260e"),
                IsVisible = false,
                HorizontalOptions = LayoutOptions.Center
            };
            LblAva.SetBinding(Entry.TextProperty, new Binding("AvatarIndex"));
            ViewDataContainer.Children.Add(LblAva);


            TxtPlayer = new Entry()
            {
                FontSize = CFont.GetFontSize(CFont.F_Size.SmallInfo),
                Text = "",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Typing here updates Name on the bound item directly through the default two-way
            // binding.
            TxtPlayer.SetBinding(Entry.TextProperty, new Binding("Name"));
            ViewDataContainer.Children.Add(TxtPlayer);


            WindowLayOut.Children.Add(ViewDataContainer, 0, 0);

            ContentGrid.Children.Add(WindowLayOut, 3, 0);


            // Each of the three image containers uses 1:8:1 columns, placing its image in the
            // middle 80% of its ContentGrid column.
            var LeftContainer = new Grid()
            {
                VerticalOptions = LayoutOptions.Start,
            };

            LeftContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            LeftContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
            LeftContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var MidContainer = new Grid()
            {
                VerticalOptions = LayoutOptions.Start,
            };

            MidContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            MidContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
            MidContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var RightContainer = new Grid()
            {
                VerticalOptions = LayoutOptions.Start,
            };

            RightContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            RightContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
            RightContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            ImageLeft = new ImageEx()
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFill,
                Source = ImageHandler.GetImage(ImageHandler.Images.btn_arrow_left, ImageHandler.ImageType.Buttons)
            };
            LeftContainer.Children.Add(ImageLeft, 1, 0);

            // Starts at avatar "2", matching _Ava's initial value.
            ImageContainer = new Image()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFill,
                Source = ImageHandler.GetImage("2", ImageHandler.ImageType.Avatars)
            };
            MidContainer.Children.Add(ImageContainer, 1, 0);

            ImageRight = new ImageEx()
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFill,
                Source = ImageHandler.GetImage(ImageHandler.Images.btn_arrow_right, ImageHandler.ImageType.Buttons)
            };
            RightContainer.Children.Add(ImageRight, 1, 0);

            ContentGrid.Children.Add(LeftContainer, 0, 0);
            ContentGrid.Children.Add(MidContainer, 1, 0);
            ContentGrid.Children.Add(RightContainer, 2, 0);


            var SepContainer = new Image()
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFill,
                Source = ImageHandler.GetImage(ImageHandler.Images.gui_page_separator, ImageHandler.ImageType.GUI)
            };
            // Row 0 spanning columns 0 to 2 with End alignment draws the separator along the
            // bottom under the arrows and avatar, not under the name area.
            ContentGrid.Children.Add(SepContainer, 0, 0);
            Grid.SetColumnSpan(SepContainer, 3);

            ImageLeft.Released  += Left_Released;
            ImageRight.Released += Right_Released;

            // Assigned after ContentGrid was rebuilt above, so the cell shows the grid that holds
            // all the children.
            View = ContentGrid;
        }

        void Left_Released(object sender, System.EventArgs e)
        {
            // Lower bound 2: at 2 the press is ignored and nothing is redrawn. From 5 a press
            // gives 4, sets LblAva to "4" and loads avatar "4".
            if (_Ava <= 2)
            {
                _Ava = 2;
                return;
            }
            _Ava--;
            // Writing this text, rather than any property, is what updates AvatarIndex on the
            // bound item.
            LblAva.Text = _Ava.ToString();
            UpdateImage();
        }

        void Right_Released(object sender, System.EventArgs e)
        {
            // Upper bound 20: at 20 the press is ignored; from 19 it gives 20 and loads avatar
            // "20".
            if (_Ava >= 20)
            {
                _Ava = 20;
                return;
            }

            _Ava++;
            LblAva.Text = _Ava.ToString();
            UpdateImage();
        }

        /// <summary>
        /// Loads the avatar named by the current _Ava as a string, e.g. 7 loads "7" from the
        /// Avatars set.
        /// </summary>
        public void UpdateImage()
        {
            ImageContainer.Source = ImageHandler.GetImage(_Ava.ToString(), ImageHandler.ImageType.Avatars);
        }
    }
}
