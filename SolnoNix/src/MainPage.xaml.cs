/*
 * Drives the start screen. The constructor picks images per platform and wires button and tap
 * handlers; on Windows it hides the unlock button and shows tappable store QR images instead. Each
 * time the page appears, OnAppearing stores the page size in Globals, loads minigame statuses,
 * shows how many are purchased, sends or offers any stored crash report, restores saved sound
 * settings and may ask for a rating after a finished game. The main buttons share one two-second
 * debounce timestamp, then open player setup, start a four-player minigame test session, or buy
 * all minigames.
 */
using SolnoNix.Classes;
using SolnoNix.Pages;
using System;

using System.Collections.Generic;



using System.Threading.Tasks;



using Xamarin.Forms;



namespace SolnoNix

{
    public partial class MainPage : ContentPage



    {

        /// <summary>
        /// m_Last holds the time of the last accepted press and is shared by Player_Released,
        /// Minigames_Released and UnlockAll_Released, so an accepted press on any of them blocks
        /// all three for two seconds. m_LastRestore is a separate three-second gate used only by
        /// Restore_Released. Both start as default DateTime (MinValue), so the first press always
        /// passes.
        /// </summary>
        DateTime m_Last, m_LastRestore;



        public MainPage()

        {

            InitializeComponent();

            BtnPlayers.Released += Player_Released;

            BtnMinigames.Pressed += Minigames_Pressed;

            BtnMinigames.Released += Minigames_Released;

            BtnUnlockAll.Released += UnlockAll_Released;



            // When Globals.IsHighGFX() is true, this constructor leaves ImgBackground.Source
            // untouched.
            if (!Globals.IsHighGFX())

            {

                ImgBackground.Source = ImageHandler.GetImage(ImageHandler.Images.Background, ImageHandler.ImageType.GUI);

            }

            if (Globals.IsiOS())

            {
               
                // On iOS the logo depends on the word Globals.DrinkWord() returns. Exactly "Drink"
                // keeps the same logo used on other platforms; any other value switches to the
                // iOS-specific logo.
                if (Globals.DrinkWord() == "Drink")
                {
                    ImgLogo.Source = ImageHandler.GetImage(ImageHandler.Images.logo, ImageHandler.ImageType.GUI);
                }
                else
                    ImgLogo.Source = ImageHandler.GetImage(ImageHandler.Images.logo_ios, ImageHandler.ImageType.GUI);



            }

            else

            {
              
                ImgLogo.Source = ImageHandler.GetImage(ImageHandler.Images.logo, ImageHandler.ImageType.GUI);

            }



            // Windows offers no in-app purchase button. Instead the games label opens the website
            // when tapped, and two QR images open the store pages for iOS and Android.
            // UpdateGamesOwned matches this by writing availability text rather than an owned
            // count on Windows.
            if (Globals.IsWindows())

            {

                BtnUnlockAll.IsVisible = false;



                var tgrImATap = new TapGestureRecognizer();

                tgrImATap.Tapped += VisitWebsite;



                LblGames.GestureRecognizers.Add(tgrImATap);



                ImgAndroid.Source = ImageHandler.GetImage(ImageHandler.Images.android_qr, ImageHandler.ImageType.GUI);

                ImgiOS.Source = ImageHandler.GetImage(ImageHandler.Images.ios_qr, ImageHandler.ImageType.GUI);

                ImgiOS.IsVisible = true;

                ImgAndroid.IsVisible = true;



                var tgrImATap1 = new TapGestureRecognizer();

                tgrImATap1.Tapped += VisitWebsiteIOS;



                ImgiOS.GestureRecognizers.Add(tgrImATap1);



                var tgrImATap2 = new TapGestureRecognizer();

                tgrImATap2.Tapped += VisitWebsiteAndroid;



                ImgAndroid.GestureRecognizers.Add(tgrImATap2);



            }







            // ImgSound starts as toggle_on and ImgSoundBkg as toggle_off here. HandleSound redraws
            // both from the saved settings every time OnAppearing runs.
            BtnPlayers.Source = ImageHandler.GetImage(ImageHandler.Images.btn_newgame, ImageHandler.ImageType.Buttons);

            BtnMinigames.Source = ImageHandler.GetImage(ImageHandler.Images.btn_minigames, ImageHandler.ImageType.Buttons);

            BtnUnlockAll.Source = ImageHandler.GetImage(ImageHandler.Images.btn_unlock_all, ImageHandler.ImageType.Buttons);

            ImgShare.Source = ImageHandler.GetImage(ImageHandler.Images.chat, ImageHandler.ImageType.Graphics);

            ImgRate.Source = ImageHandler.GetImage(ImageHandler.Images.chest_star, ImageHandler.ImageType.Graphics);

            ImgRate.Pressed += Rating_Pressed;

            ImgRate.Released += Rating_Released;

            ImgShare.Released += Share_Released;

            ImgPage.Source = ImageHandler.GetImage(ImageHandler.Images.gui_page, ImageHandler.ImageType.GUI);

            ImgSound.Source = ImageHandler.GetImage(ImageHandler.Images.toggle_on, ImageHandler.ImageType.Buttons);

            ImgSound.Pressed += Sound_Pressed;

            ImgSoundBkg.Source = ImageHandler.GetImage(ImageHandler.Images.toggle_off, ImageHandler.ImageType.Buttons);

            ImgSoundBkg.Pressed += SoundBkg_Pressed;

            LblSound.FontSize = CFont.GetFontSize(CFont.F_Size.GameText);

            LblSoundBkg.FontSize = CFont.GetFontSize(CFont.F_Size.GameText);

            LblGames.FontSize = CFont.GetFontSize(CFont.F_Size.Title);

            NavigationPage.SetHasNavigationBar(this, false);



        }



        /// <summary>
        /// The three tap handlers each open a fixed address with Device.OpenUri. They are attached
        /// only in the Windows branch of the constructor.
        /// </summary>
        private void VisitWebsite(object sender, EventArgs e)

        {

            Device.OpenUri(new System.Uri("http://www.fun-app.example"));



        }



        private void VisitWebsiteIOS(object sender, EventArgs e)

        {

            Device.OpenUri(new System.Uri("https://itunes.apple.com/us/app/mini-games/id0000000000"));



        }



        private void VisitWebsiteAndroid(object sender, EventArgs e)

        {

            Device.OpenUri(new System.Uri("https://play.google.com/store/apps/details?id=com.example.game"));



        }



        private void Share_Released(object sender, EventArgs e)

        {

            ShareHandler.ShareApp(this);



        }



        /// <summary>
        /// On iOS this asks first and rates only after a "Yes". Other platforms go straight to
        /// RateHandler.RateApp with this page. Unlike HandleFinishingGame, this path never stores
        /// "RatedIt".
        /// </summary>
        private async void Rating_Released(object sender, EventArgs e)

        {

            if (Globals.IsiOS())

            {

                var result = await DisplayAlert("Rate App", "Would you like to rate SolnoNix on AppStore?", "Yes", "No");

                if (result)

                {

                    RateHandler.RateiOSFromStar();

                }

            }

            else

            {

                //else do platform specific stuff

                RateHandler.RateApp(this);

            }



        }



        private void Rating_Pressed(object sender, EventArgs e)

        {



        }



        private void UnlockAll_Released(object sender, EventArgs e)

        {

            // Example: if m_Last is 10:00:00, a release at 10:00:01.5 returns early because
            // 10:00:02 is later than now. A release at 10:00:02.1 passes and resets m_Last.
            if (m_Last.AddSeconds(2) > DateTime.Now) //only every x seconds are we allowed to press this button

            {

                return;

            }

            m_Last = DateTime.Now;

            // UnlockAllMinigames is async void, so this handler returns before the purchase
            // finishes. Exceptions are caught and logged inside it.
            UnlockAllMinigames();



        }

        /// <summary>
        /// The flag is flipped before saving. If saving throws, the exception is only logged, and
        /// the in-memory setting and toggle image still change; only the persisted value is lost.
        /// </summary>
        private async void Sound_Pressed(object sender, EventArgs e)

        {

            Globals.SoundSFXEnabled = !Globals.SoundSFXEnabled;

            try

            {

                // Stored as a boxed bool under "SFX". HandleSound casts it back with (bool) and
                // falls back to true if the cast fails.
                Application.Current.Properties["SFX"] = Globals.SoundSFXEnabled;

                await Application.Current.SavePropertiesAsync();

            }

            catch (Exception ex)

            {

                Globals.Log("Sound_Pressed() Ex: " + ex);

            }

            RenderSoundToggles();



        }



        /// <summary>
        /// Same pattern as Sound_Pressed, but for the "Music" key. Its redraw also starts or stops
        /// the background track.
        /// </summary>
        private async void SoundBkg_Pressed(object sender, EventArgs e)

        {

            Globals.SoundMusicEnabled = !Globals.SoundMusicEnabled;

            try

            {

                Application.Current.Properties["Music"] = Globals.SoundMusicEnabled;

                await Application.Current.SavePropertiesAsync();

            }

            catch (Exception ex)

            {

                Globals.Log("SoundBkg_Pressed() Ex: " + ex);

            }

            RenderSoundMusicToggles();



        }



        /// <summary>
        /// Only swaps the effects toggle image; playing the effects themselves is left to code that
        /// reads Globals.SoundSFXEnabled.
        /// </summary>
        void RenderSoundToggles()

        {

            if (Globals.SoundSFXEnabled)

            {

                ImgSound.Source = ImageHandler.GetImage(ImageHandler.Images.toggle_on, ImageHandler.ImageType.Buttons);

            }

            else

            {

                ImgSound.Source = ImageHandler.GetImage(ImageHandler.Images.toggle_off, ImageHandler.ImageType.Buttons);

            }



        }

        /// <summary>
        /// Unlike the effects toggle, redrawing this one has a side effect. Enabled plays bkg_main;
        /// disabled calls Sound.StopBkg. HandleSound calls this on every OnAppearing, so returning
        /// to this page with music on calls PlaySound again.
        /// </summary>
        void RenderSoundMusicToggles()

        {

            if (Globals.SoundMusicEnabled)

            {

                Sound.PlaySound(Sound.SoundsMP3.bkg_main);



                ImgSoundBkg.Source = ImageHandler.GetImage(ImageHandler.Images.toggle_on, ImageHandler.ImageType.Buttons);



            }

            else

            {

                Sound.StopBkg();

                ImgSoundBkg.Source = ImageHandler.GetImage(ImageHandler.Images.toggle_off, ImageHandler.ImageType.Buttons);

            }

        }



        /// <summary>
        /// Runs before HandleGamesOwned in OnAppearing, and HandleGamesOwned reads
        /// MinigameHandler.GameStatuses.
        /// </summary>
        private void HandleAllGames()

        {

                MinigameHandler.LoadGames();



        }



        private void Exit_Released(object sender, EventArgs e)

        {

        }



        private void Exit_Pressed(object sender, EventArgs e)

        {

        }



        /// <summary>
        /// A normal game clears test mode and resets ShareHandler.AlreadyAsked to 0 before
        /// PlayersPage is created and shown.
        /// </summary>
        private void Player_Released(object sender, EventArgs e)

        {

            if (m_Last.AddSeconds(2) > DateTime.Now) //only every x seconds are we allowed to press this button

            {

                return;

            }

            m_Last = DateTime.Now;

            Globals.IsTesting = false;

            ShareHandler.AlreadyAsked = 0;

            PageHandler.ShowPage(new PlayersPage());

        }



        /// <summary>
        /// Builds four default players with zeroed stats and Damage 1, then opens PlayGamePageEx in
        /// test mode. Any exception while building or navigating is logged, and the page stays
        /// where it is.
        /// </summary>
        private void Minigames_Released(object sender, EventArgs e)

        {

            if (m_Last.AddSeconds(2) > DateTime.Now) //only every x seconds are we allowed to press this button

            {

                return;

            }

            m_Last = DateTime.Now;

            try

            {

                Globals.Players = new List<Player>();

                // Each player's avatar is drawn once and feeds both AvatarIndex and AVA.
                int Start = 2;

                // Start and Stop are the bounds passed to Globals.RandomNumber for every avatar
                // draw. The drawn number, turned into a string, is the avatar image name: 7
                // requests image "7" of type Avatars.
                int Stop = 25;



                Globals.Players.Clear();

                int avatar = Globals.RandomNumber(Start, Stop);

                Globals.Players.Add(new Player

                {

                    Index = 1,

                    AvatarIndex = avatar,

                    Losses = 0,

                    Damage = 1,

                    Name = "Player 1",

                    Wins = 0,

                    HasShield = false,

                    RouteSteps = 0,

                    TotalDrinks = 0,

                    AVA = ImageHandler.GetImage(avatar.ToString(), ImageHandler.ImageType.Avatars),



                });

                avatar = Globals.RandomNumber(Start, Stop);

                Globals.Players.Add(new Player

                {

                    Index = 2,

                    AvatarIndex = avatar,

                    Losses = 0,

                    Damage = 1,

                    Name = "Player 2",

                    RouteSteps = 0,

                    HasShield = false,

                    Wins = 0,

                    TotalDrinks = 0,

                    AVA = ImageHandler.GetImage(avatar.ToString(), ImageHandler.ImageType.Avatars),

                });

                avatar = Globals.RandomNumber(Start, Stop);

                Globals.Players.Add(new Player

                {

                    Index = 3,

                    AvatarIndex = avatar,

                    Losses = 0,

                    Damage = 1,

                    Name = "Player 3",

                    RouteSteps = 0,

                    HasShield = false,

                    Wins = 0,

                    TotalDrinks = 0,

                    AVA = ImageHandler.GetImage(avatar.ToString(), ImageHandler.ImageType.Avatars),

                });

                avatar = Globals.RandomNumber(Start, Stop);

                Globals.Players.Add(new Player

                {

                    Index = 4,

                    AvatarIndex = avatar,

                    Losses = 0,

                    Damage = 1,

                    Name = "Player 4",

                    RouteSteps = 0,

                    HasShield = false,

                    Wins = 0,

                    TotalDrinks = 0,

                    AVA = ImageHandler.GetImage(avatar.ToString(), ImageHandler.ImageType.Avatars),

                });



                // These globals are set before PlayGamePageEx is constructed, so its constructor
                // already sees test mode, Exited false and WhosTurn 0. Player_Released sets
                // IsTesting back to false for a normal game.
                Globals.IsTesting = true;

                Globals.Exited = false;

                Globals.WhosTurn = 0;

                PageHandler.ShowPage(new PlayGamePageEx());

            }

            catch (Exception ex)

            {

                Globals.Log("MiniGame.Minigames_Released() " + ex);

            }



        }



        private void Minigames_Pressed(object sender, EventArgs e)

        {



        }



        private void Restore_Pressed(object sender, EventArgs e)

        {

        }



        /// <summary>
        /// Restores the previous game only when Globals.Players is non-empty and
        /// Globals.PreviousMap is set; otherwise it shows an alert and returns. The restore is
        /// gated to one attempt per three seconds by m_LastRestore.
        /// </summary>
        private async void Restore_Released(object sender, EventArgs e)

        {

            if (m_LastRestore.AddSeconds(3) > DateTime.Now) //only every x seconds are we allowed to press this button

            {

                return;

            }

            m_LastRestore = DateTime.Now;

            try

            {

                if (Globals.Players == null || Globals.Players.Count == 0)

                {

                    await DisplayAlert("Restore Game", "There are no players found from a previous game, start a new one and have fun!", "Okay");

                    return;

                }

                if (Globals.PreviousMap == null)

                {

                    await DisplayAlert("Restore Game", "There was no previous map found, start a new one and have fun!", "Okay");

                    return;

                }

                try

                {

                    // A failure while unhooking or waiting is logged, and the restore still
                    // continues.
                    MinigameHandler.FinishUnhooking();

                    await Task.Delay(25);

                }

                catch (Exception ex)

                {

                    Globals.Log("MainPage.Restore_Released() " + ex);

                }



                //hack to prevent this page going back if a button is pushed multiple times...

                PageHandler.ShowPage(new PlayersPage());

                // WhosTurn is set to 1 and the screen is shown before RestoreGame runs on it. Any
                // exception from these steps reaches the outer catch, which shows the "no game to
                // restore" alert and logs.
                GameScreen pg = new GameScreen();

                Globals.WhosTurn = 1;

                PageHandler.ShowPage(pg);

                pg.RestoreGame();



            }

            catch (Exception ex)

            {

                await DisplayAlert("Restore Game", "There are no game to restore, start a new one and have fun!", "Okay");

                Globals.Log("MainPage.Restore_Released() outer ex " + ex);

            }





        }







        /// <summary>
        /// Height and Width can still be -1 here if the page has not been laid out yet. The steps
        /// share one try, so a synchronous exception skips the rest. HandleErrorReporting and
        /// HandleFinishingGame are async void, so exceptions they throw after their first await do
        /// not reach this catch.
        /// </summary>
        protected override void OnAppearing()

        {

            try

            {

                Globals.GAME_HEIGHT = this.Height;

                Globals.GAME_WIDTH = this.Width;

                HandleAllGames();

                HandleGamesOwned();

                HandleErrorReporting();



                HandleSound();

                HandleFinishingGame();

            }

            catch (Exception ex)

            {

                Globals.Log("MainPage.OnAppearing() " + ex);

            }



        }



        /// <summary>
        /// Counts statuses marked Purchased. Example: 12 statuses with 3 purchased shows "Unlocked:
        /// 3/12 minigames." and keeps the unlock button. With all 12 purchased, the button is
        /// hidden. An empty status list also gives 0 == 0 and hides it.
        /// </summary>
        void HandleGamesOwned()

        {

            int gamesOwned = 0;

            int gamesTotal = MinigameHandler.GameStatuses.Count;



            foreach (var mg in MinigameHandler.GameStatuses)

            {

                if (mg.Purchased)

                {

                    gamesOwned += 1;

                }

            }



            UpdateGamesOwned(gamesOwned, gamesTotal);



            //if all games are owned: hide bottom row

            if (gamesOwned == gamesTotal)

            {

                BtnUnlockAll.IsVisible = false;

                // Row 4 of MainGrid is collapsed only off Windows. On Windows the row stays,
                // because LblGames shows availability text there.
                if (!Globals.IsWindows())

                {

                    //if this is Microsoft then display a diffrent LblGames

                    //else hide unlock all row

                    MainGrid.RowDefinitions[4].Height = new GridLength(0);

                }

            }



        }



        /// <summary>
        /// Acts only when a game has just finished. The flag is cleared at the end on every path,
        /// so the prompt comes at most once per finished game. On the dialog path the flag is
        /// cleared only after the user answers.
        /// </summary>
        async void HandleFinishingGame()

        {

            if (Globals.DidFinishGame)

            {

                // Once "RatedIt" is stored, iOS gets the system store review and other platforms
                // get nothing. A "No" answer stores nothing, so the question returns after the
                // next finished game.
                if (DatabaseHandler.GetLocal("RatedIt"))

                {



                    //already rated the game: call store review on ios

                    if (Globals.IsiOS())

                    {



                        Sound.Manager.StoreReview();

                    }

                }

                else

                {



                    var result = await DisplayAlert("Rate App", "Would you like to rate SolnoNix?", "Yes", "No");

                    if (result)

                    {



                        //rate the app in platform specific way

                        DatabaseHandler.SaveLocal("RatedIt");



                        if (Globals.IsiOS())

                        {

                            RateHandler.RateiOSFromStar();

                        }

                        else

                        {

                            //else do platform specific stuff

                            RateHandler.RateApp(this);

                        }



                    }

                }



            }



            Globals.DidFinishGame = false;





        }



        /// <summary>
        /// Missing or non-bool values default to effects on and music off. Example: a stored
        /// "Music" of true sets the flag and starts bkg_main through RenderSoundMusicToggles. The
        /// same setting variable is reused, but TryGetValue resets it when "Music" is missing, so
        /// the SFX value cannot leak into the music check.
        /// </summary>
        void HandleSound()

        {

            try

            {

                object setting;

                Application.Current.Properties.TryGetValue("SFX", out setting);



                if (setting != null)

                {

                    try

                    {

                        Globals.SoundSFXEnabled = (bool)setting;

                    }

                    catch (Exception ex)

                    {

                        Globals.Log("HandleSound.sfx loading() ex: " + ex);

                        Globals.SoundSFXEnabled = true;

                    }

                }

                else

                {

                    Globals.SoundSFXEnabled = true;

                }



                RenderSoundToggles();



                Application.Current.Properties.TryGetValue("Music", out setting);



                if (setting != null)

                {

                    try

                    {

                        Globals.SoundMusicEnabled = (bool)setting;

                    }

                    catch (Exception ex)

                    {

                        Globals.Log("HandleSound.music loading() ex: " + ex);

                        Globals.SoundMusicEnabled = false;

                    }

                }

                else

                {

                    Globals.SoundMusicEnabled = false;

                }



                RenderSoundMusicToggles();

                

            }

            catch (Exception ex)

            {

                Globals.Log("HandleSound.Music handling loading() ex: " + ex);

                //do nothing.

            }

        }



        /// <summary>

        /// Handles the after crash Engine data:

        /// Sends the report, or prompts the user to send an email

        /// </summary>

        async void HandleErrorReporting()

        {

            // The report is first handed to DatabaseHandler.SendUnhandled. Only if that throws
            // does the user get the email offer or the screenshot request.
            string errorText = Sound.GetCrashReport();

            if (!string.IsNullOrWhiteSpace(errorText))

            {



                try

                {

                    DatabaseHandler.SendUnhandled(errorText);

                }

                catch (Exception)

                {

                    try

                    {

                        if (Plugin.Messaging.CrossMessaging.Current.EmailMessenger.CanSendEmail)

                        {

                            var result = await DisplayAlert("Crash Report", "Would you like to send a crash report? This greatly supports the development of the game!", "Yes", "No");

                            if (result)

                            {

                                // Prefixes the report with the platform and idiom, such as
                                // "Android, Phone", on its own line.
                                errorText = (Device.RuntimePlatform + ", " + Device.Idiom) +

                                    System.Environment.NewLine +

                                    errorText;



                                Plugin.Messaging.CrossMessaging.Current.EmailMessenger.SendEmail("support@fun-app.example", "SolnoNix - Crash Report", errorText);

                                // This reminder is shown even after SendEmail is called, with the
                                // full report text included.
                                await DisplayAlert("Crash Report", "Please also take a screenshot and email: support@fun-app.example in case you have SendEmail disabled! " + errorText, "Okay");

                            }

                            else

                            {

                                await DisplayAlert("Crash Report", "Please take a screenshot and email: support@fun-app.example Thanks for the help! " + errorText, "Okay");

                            }

                        }

                        else

                        {

                            await DisplayAlert("Crash Report", "Please take a screenshot and email: support@fun-app.example Thanks for the help! " + errorText, "Okay");

                        }

                    }

                    catch

                    {

                        //do nothing



                    }

                }



                // Runs after either path, including when the fallback alerts themselves failed and
                // were swallowed. Each stored report is therefore handled only once.
                Sound.DeleteCrashReport();

            }

        }



        /// <summary>
        /// Buys the all-minigames bundle. A product ID of "platform" means purchases are
        /// unavailable here, so an alert is posted and nothing else happens. Only
        /// PaymentResult.Success changes the page; any other result leaves it as it was.
        /// </summary>
        async void UnlockAllMinigames()

        {

            try

            {

                // The AllMinigames payment index is handed to PaymentHandler both for the product
                // lookup and for the payment.
                var PaymentID = (int)PaymentHandler.GameIndexForPayment.AllMinigames;



                var productID = PaymentHandler.GetProductID(PaymentID);

                if (productID == "platform")

                {

                    Device.BeginInvokeOnMainThread(() =>

                    {

                        DisplayAlert("Purchase", "You can not make purchases on this platform!", "Okay");

                    });

                    return;

                }



                var result = await PaymentHandler.HandlePayment(productID, true, PaymentID, this);



                //check purchases

                if (result == PaymentHandler.PaymentResult.Success)

                {

                    // Recounts the purchased statuses after HandlePayment returns. The grid,
                    // button and label updates are then posted together through
                    // BeginInvokeOnMainThread.
                    int gamesOwned = 0;

                    int gamesTotal = MinigameHandler.GameStatuses.Count;



                    foreach (var mg in MinigameHandler.GameStatuses)

                    {

                        if (mg.Purchased)

                        {

                            gamesOwned += 1;

                        }

                    }



                    Device.BeginInvokeOnMainThread(() =>

                    {

                        if (!Globals.IsWindows())

                        {

                            MainGrid.RowDefinitions[4].Height = new GridLength(0);

                        }

                        BtnUnlockAll.IsVisible = false;

                        UpdateGamesOwned(gamesOwned, gamesTotal);

                    });



                }

            }

            catch (Exception ex)

            {

                Globals.Log("MainPage.UnlockAllMinigames() " + ex);

            }

        }



        /// <summary>
        /// Example: gamesOwned 3 and gamesTotal 12 give "Unlocked: 3/12 minigames.". On Windows
        /// both counts are ignored and the availability text is written instead.
        /// </summary>
        void UpdateGamesOwned(int gamesOwned, int gamesTotal)

        {

            Device.BeginInvokeOnMainThread(() =>

            {

                if (Globals.IsWindows())

                {



                    LblGames.Text = "SolnoNix Drinking Game is also available on:" + System.Environment.NewLine +

                        "iOS and Android: www.fun-app.example";



                }

                else

                {

                    LblGames.Text = "Unlocked: " + gamesOwned + "/" + gamesTotal + " minigames.";

                }

            });

        }



        /// <summary>
        /// A plain holder of three strings with no behaviour of its own. dDate is a string, not a
        /// DateTime, so its format is set by whatever code fills it.
        /// </summary>
        public class ErrorLogData

        {

            public string Error;

            public string Platform;

            public string dDate;

        }

    }

}
