/*
 * A grid row for entering one player's name and choosing an avatar picture. The constructor builds
 * three stacked rows: an avatar picker with left and right arrows, a label with a text entry for
 * the name, and a separator image. It also wires the two arrow buttons. Each arrow release steps
 * CurrentPlayer.Avatar through a closed range and reloads the picture from ImageHandler by that
 * number. CurrentPlayer.Avatar is therefore where the chosen picture number is held.
 */
using System;

using SolnoNix.Classes;

using Xamarin.Forms;

namespace SolnoNix.Controls
{
    class PlayerItemEx : Grid
    {
        public class T_Player
        {
            /// <summary>
            /// Starts at 2, which matches the hard-coded "2" the constructor loads into ImgAvatar.
            /// Changing one without the other leaves the picture out of step until the first arrow
            /// press.
            /// </summary>
            public int Avatar = 2;
        }

        public T_Player CurrentPlayer = new T_Player();

        public int Index = 1;
        public Label LblName;
        public Entry TxtName;
        
        public Image ImgAvatar;
        public ImageEx BtnLeft;
        public ImageEx BtnRight;
        public Image ImgLine;

        /// <summary>
        /// Inclusive bounds of the avatar numbers the arrows cycle through. Both handlers wrap from
        /// one end to the other, so starting inside 2..25 the value stays inside it.
        /// </summary>
        int MIN_AVA = 2;
        int MAX_AVA = 25;

        public PlayerItemEx()
        {
            // Phones get a fixed height of 120. Other devices take the shared
            // Globals.PlayerListHeight. The minimum is set equal to the height so the row keeps
            // that size.
            if (Globals.IsPhone())
            {
                HeightRequest = 120;
                MinimumHeightRequest = 120;
            }
            else
            {
                HeightRequest = Globals.PlayerListHeight;
                MinimumHeightRequest = Globals.PlayerListHeight;
            }
            HorizontalOptions = LayoutOptions.Fill;
            VerticalOptions = LayoutOptions.Fill;

            // Star rows split the height 5 : 2.4 : 0.5 (total 7.9) between the avatar picker, the
            // name line and the separator. With the 120 phone height the avatar row gets 5/7.9,
            // about 63%, before row spacing.
            RowDefinitions.Add(new RowDefinition() { Height = new GridLength(5, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition() { Height = new GridLength(2.4, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0.5, GridUnitType.Star) });

            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });


            Grid LblAndTxtGrid = new Grid { VerticalOptions= LayoutOptions.Center, HorizontalOptions =  LayoutOptions.Center  };
            // The label and the entry share the inner row 1.3 : 3, which gives the entry about 70%
            // of the centered width.
            LblAndTxtGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.3, GridUnitType.Star) });
            LblAndTxtGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(3, GridUnitType.Star) });
            LblName = new Label { FontSize = CFont.GetFontSize( CFont.F_Size.NormalInfo),  Text = "Player 1" ,VerticalOptions = LayoutOptions.Center,HorizontalOptions =  LayoutOptions.Center};
            LblName.TextColor = Color.FromHex("#41260e");
            TxtName = new Entry { HorizontalTextAlignment =TextAlignment.Center, FontSize = CFont.GetFontSize(CFont.F_Size.SmallInfo), TextColor = Color.FromHex("#41260e") };
            LblAndTxtGrid.Children.Add(LblName, 0, 0);
            LblAndTxtGrid.Children.Add(TxtName, 1, 0);

            Children.Add(LblAndTxtGrid, 0, 1);




            Grid AvatarGrid = new Grid { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };
            AvatarGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            // Columns 1 : 4 : 1 hold the left arrow, the avatar and the right arrow, with the
            // avatar in the wide middle column.
            AvatarGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(4, GridUnitType.Star) });
            AvatarGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            ImgAvatar = new Image { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, Aspect = Aspect.AspectFit, Source = ImageHandler.GetImage("2", ImageHandler.ImageType.Avatars) };
            AvatarGrid.Children.Add(ImgAvatar, 1, 0);


            BtnLeft = new ImageEx { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, Aspect = Aspect.AspectFit, Source = ImageHandler.GetImage(ImageHandler.Images.btn_arrow_left, ImageHandler.ImageType.Buttons) };
            AvatarGrid.Children.Add(BtnLeft, 0, 0);

            BtnRight = new ImageEx { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, Aspect = Aspect.AspectFit, Source = ImageHandler.GetImage(ImageHandler.Images.btn_arrow_right, ImageHandler.ImageType.Buttons) };
            AvatarGrid.Children.Add(BtnRight, 2, 0);

            ImgLine = new Image { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, Aspect = Aspect.Fill, Source = ImageHandler.GetImage(ImageHandler.Images.gui_page_separator, ImageHandler.ImageType.GUI) };
            Children.Add(ImgLine, 0, 2);

            Children.Add(AvatarGrid, 0, 0);
                            

            // Each Released event changes the avatar by exactly one step.
            BtnLeft.Released += Left_Released;
            BtnRight.Released += Right_Released;
                    
        }

        private void Right_Released(object sender, EventArgs e)
        {
            // Steps forward and wraps past the top: from 25 the value becomes 26, exceeds MAX_AVA
            // and resets to 2. The picture is refreshed only here and in Left_Released, so setting
            // CurrentPlayer from elsewhere does not update ImgAvatar.
            CurrentPlayer.Avatar++;
            if (CurrentPlayer.Avatar > MAX_AVA)
            {
                CurrentPlayer.Avatar = MIN_AVA;
            }
            ImgAvatar.Source = ImageHandler.GetImage(CurrentPlayer.Avatar.ToString(), ImageHandler.ImageType.Avatars);
        }

        private void Left_Released(object sender, EventArgs e)
        {
            // Mirror of Right_Released: from 2 the value drops to 1, falls below MIN_AVA and wraps
            // to 25. The image is then reloaded using that number as text.
            CurrentPlayer.Avatar--;
            if (CurrentPlayer.Avatar < MIN_AVA)
            {
                CurrentPlayer.Avatar = MAX_AVA;
            }
            ImgAvatar.Source = ImageHandler.GetImage(CurrentPlayer.Avatar.ToString(), ImageHandler.ImageType.Avatars);
        }


    }
}
