/*
 * A sign-up panel that takes an email address and, once it passes simple format checks, sends it
 * to DatabaseHandler and unlocks the Math minigame. Init builds a title, a description, an email
 * label and entry, and a join button. The button handler validates the text and records the unlock
 * both in Application.Current.Properties and in MinigameHandler.GameStatuses. It then saves the
 * properties, hides the panel and raises the static ReloadMinigamesEvent so listeners can refresh.
 * The page passed to the constructor is used only to show validation alerts.
 */
using System;
using System.Linq;
using SolnoNix.Classes;

using Xamarin.Forms;

namespace SolnoNix.Controls
{
    public class SubscribeItem : Grid
    {
        public class EmailData
        {
            public string Email;
            public string Platform;
            public string dDate;
        }

        public Label LblTitle;
        public Label LblEmailText;
        public Label LblInfo;
        public Entry TxtEmail;
        public ImageEx BtnSubscribe;

        public static event System.EventHandler ReloadMinigamesEvent;

        Xamarin.Forms.Page __this;

        public SubscribeItem(Page _this)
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
                // Same sizing rule as the restore panel: a third of GAME_HEIGHT held between 150
                // and 250.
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

            // Rows 1 : 2 : 2 : 3 hold the title, the description, the email line and the join
            // button. Columns 1 : 2 put the "Email: " label in the narrow column and the entry in
            // the wide one.
            RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition() { Height = new GridLength(2, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition() { Height = new GridLength(2, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition() { Height = new GridLength(3, GridUnitType.Star) });            

            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });

            LblTitle =  new Label { FontSize = CFont.GetFontSize(CFont.F_Size.NormalInfo), FontAttributes = FontAttributes.Bold, Text = "Subscribe to ElteMex" ,TextColor=Color.FromHex("#41260e")};
            Children.Add(LblTitle, 0, 0);
            Grid.SetColumnSpan(LblTitle, 2);


            LblInfo = new Label
            {
                FontSize = CFont.GetFontSize(CFont.F_Size.SmallInfo),
                Text = "Subscribe to our mailing list and receive newsletters about new products and updates, plus get unlock the Math Minigame Pack!",
                TextColor=Color.FromHex("#41260e")
            };
            Children.Add(LblInfo, 0, 1);
            Grid.SetColumnSpan(LblInfo, 2);

            TxtEmail = new Entry {FontSize = CFont.GetFontSize(CFont.F_Size.SmallInfo), HorizontalOptions =  LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center };
            Children.Add(TxtEmail, 1, 2);

            LblEmailText = new Label { FontSize = CFont.GetFontSize(CFont.F_Size.SmallInfo), VerticalOptions = LayoutOptions.Center, HorizontalOptions =  LayoutOptions.Center, Text = "Email: " };
            Children.Add(LblEmailText, 0, 2);

            BtnSubscribe = new ImageEx{Source = ImageHandler.GetImage(ImageHandler.Images.btn_join, ImageHandler.ImageType.Buttons), HorizontalOptions =  LayoutOptions.Center,VerticalOptions =  LayoutOptions.Center, Aspect = Aspect.AspectFit};
            Children.Add(BtnSubscribe, 0, 3);
            Grid.SetColumnSpan(BtnSubscribe, 2);



            BtnSubscribe.Released += Subscribe_Released;

        }

        DateTime m_LastStart;
        private async void Subscribe_Released(object sender, EventArgs e)
        {
            // Ignores presses within three seconds of the last accepted one. The stamp is set
            // before validation, so even a rejected address blocks a retry for that long.
            if (m_LastStart.AddSeconds(3) > DateTime.Now)
            {
                return;
            }
            m_LastStart = DateTime.Now;
            try
            {
                if (string.IsNullOrWhiteSpace(TxtEmail.Text))
                {
                    await __this.DisplayAlert("Email Alert", "Enter your email address!", "Okay");                                        
                    return;
                }
                if (TxtEmail.Text.Length < 6)
                {
                    await __this.DisplayAlert("Email Alert", "Enter a correct email address!", "Okay");                    
                    return;
                }
                if (TxtEmail.Text.Length > 150)
                {
                    await __this.DisplayAlert("Email Alert", "Your email address is too long, sorry!", "Okay");                    
                    return;
                }
                if (!TxtEmail.Text.Contains("@"))
                {
                    await __this.DisplayAlert("Email Alert", "Enter a correct email address!", "Okay");
                    return;
                }
                if (!TxtEmail.Text.Contains("."))
                {
                    await __this.DisplayAlert("Email Alert", "Enter a correct email address!", "Okay");
                    return;
                }

                // Because the catch is empty, a failing send still lets the unlock below go ahead.
                try
                {
                    DatabaseHandler.SendSubscription(TxtEmail.Text);
                }
                catch
                {
                }

                try
                {
                    
                    // The Properties key is built from Map.ETileType.Math, while GameStatuses is
                    // indexed by position. Both must point at the same minigame for the saved flag
                    // and the in-memory status to agree.
                    int i = 12; //Math
                    Application.Current.Properties["Purchased|" + Map.ETileType.Math.ToString()] = true;
                    MinigameHandler.GameStatuses[i].Purchased = true;
                    MinigameHandler.GameStatuses[i].Enabled = true;

                    
                    // SavePropertiesAsync writes both flags set above. The panel is cleared,
                    // hidden and the event raised only after the save returns. If saving throws,
                    // the panel stays visible and the error sound plays, while the GameStatuses
                    // flags already set in memory stay true.
                    Application.Current.Properties["Subscribed"] = true;
                    await Application.Current.SavePropertiesAsync();

                    TxtEmail.Text = "";
                    Sound.PlaySound(Sound.SoundsMP3.won);
                    IsVisible = false;
                    ReloadMinigamesEvent?.Invoke(this, new EventArgs());
                    return;
                }
                catch (Exception ex)
                {
                    Globals.Log("BtnSubscribe_Released() Purchased Ex: " + ex.ToString());
                    Sound.PlaySound(Sound.SoundsWAV.wrong);
                }
            }
            catch (Exception ex)
            {
                Globals.Log("BtnSubscribe_Released() ex " + ex.ToString());
                Sound.PlaySound(Sound.SoundsWAV.wrong);
            }
        }

    }
}
