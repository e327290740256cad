/*
 * A panel that lets the user restore an earlier unlock of a minigame pack through
 * PaymentHandler.Restore. Init lays out a title, a description, an icon and a restore button, and
 * the button handler runs the restore. The outcome is reported through two static events:
 * ReloadMinigamesEvent on a "success" result, and AlertSubscribe, carrying the result text, on
 * anything else. Because the events are static, handlers subscribe on the class and hear from
 * every RestoreItem instance.
 */
using System;
using SolnoNix.Classes;

using Xamarin.Forms;

namespace SolnoNix.Controls
{
    public class RestoreItem : Grid
    {
        public class EmailData
        {
            public string Email;
            public string Platform;
        }
        
        public Image ImgIcon;
        public Label LblTitle;
        public Label LblInfo;
        public ImageEx BtnRestore;

        public static event System.EventHandler ReloadMinigamesEvent;
        public static event RestoreEventHandler AlertSubscribe;

        Xamarin.Forms.Page __this;

        public RestoreItem(Page _this)
        {
            __this = _this;
            Init();
        }


        public void Init()
        {
            if (Globals.IsPhone())
            {
                HeightRequest = 150;
            }
            else
            {
                // Off phones, the height is a third of GAME_HEIGHT held between 150 and 250. For a
                // GAME_HEIGHT of 600 it is 200; 900 gives 300, capped to 250; 300 gives 100,
                // raised to 150.
                double h = Globals.GAME_HEIGHT / 3;
                if (h > 250)
                {
                    h = 250;
                }
                if (h < 150)
                {
                    h = 150;
                }
                HeightRequest = h;
            }

            HorizontalOptions = LayoutOptions.Fill;
            VerticalOptions = LayoutOptions.Fill;

            // Rows 1.5 : 2 : 3 : 1 hold the title, the description, the icon-and-button pair and
            // blank space at the bottom. Columns 3 : 5 put the icon on the narrower side and the
            // button on the wider side.
            RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1.5, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition() { Height = new GridLength(2, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition() { Height = new GridLength(3, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(3, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(5, GridUnitType.Star) });

            ImgIcon = new Image { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Aspect = Aspect.AspectFill, Source = ImageHandler.GetImage(ImageHandler.Images.restore, ImageHandler.ImageType.GUI) };
            Children.Add(ImgIcon, 0, 2);

            LblTitle =  new Label { FontSize = CFont.GetFontSize(CFont.F_Size.NormalInfo), FontAttributes = FontAttributes.Bold, Text = "Restore email" ,TextColor=Color.FromHex("#41260e")};
            Children.Add(LblTitle, 0, 0);
            // Spans both columns, the full width of the item.
            Grid.SetColumnSpan(LblTitle, 2);


            LblInfo = new Label
            {
                FontSize = CFont.GetFontSize(CFont.F_Size.SmallInfo),
                Text = "Enables the Math Minigame Pack after you subscribe to ElteMex",
                TextColor=Color.FromHex("#41260e")
            };
            Children.Add(LblInfo, 0, 1);
            Grid.SetColumnSpan(LblInfo, 2);

          

            BtnRestore = new ImageEx{Source = ImageHandler.GetImage(ImageHandler.Images.btn_restore, ImageHandler.ImageType.Buttons), HorizontalOptions =  LayoutOptions.Center,VerticalOptions =  LayoutOptions.Center, Aspect = Aspect.AspectFit};
            Children.Add(BtnRestore, 1, 2);



            BtnRestore.Released += Restore_Released;

        }

        DateTime m_LastRestore;
        private async void Restore_Released(object sender, EventArgs e)
        {
            // Presses within three seconds of the last accepted one are ignored. m_LastRestore
            // starts at DateTime.MinValue, so the first press always passes. It is stamped before
            // the restore runs, so a failed attempt also starts the wait.
            if (m_LastRestore.AddSeconds(3) > DateTime.Now)
            {
                return;
            }
            m_LastRestore = DateTime.Now;
            try
            {
                await System.Threading.Tasks.Task.Factory.StartNew(async () =>
                {
                    string res = await PaymentHandler.Restore();
                    // Exact, case-sensitive match on "success". Any other text goes to
                    // AlertSubscribe as Result, so a subscriber receives the restore's reply.
                    if (res == "success")
                    {
                        ReloadMinigamesEvent?.Invoke(this, new EventArgs());
                    }
                    else
                    {
                        AlertSubscribe?.Invoke(this, new RestoreEventArgs { Result = res});
                    }
                });
            }
            catch (Exception ex)
            {
                Globals.Log("BtnSubscribe_Released() ex " + ex.ToString());
                Sound.PlaySound(Sound.SoundsWAV.wrong);
            }
        }

        /// <summary>
        /// Carries the non-success text from PaymentHandler.Restore to AlertSubscribe handlers.
        /// </summary>
        public class RestoreEventArgs : EventArgs
        {
            public string Result { get; set; }
        }

        public delegate void RestoreEventHandler(object sender, RestoreEventArgs e);

    }
}
