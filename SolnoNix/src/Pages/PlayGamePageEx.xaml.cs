/*
 * Builds the minigame list page and keeps it in sync with the shared minigame state in
 * MinigameHandler.GameStatuses. ReloadMinigames clears the panel and, on the main thread, rebuilds
 * one MinigameItem per game from that state. It puts an optional subscribe entry before the games
 * and a restore entry after them. Later visits, size changes and the static reload events from the
 * item controls either refresh the highscore labels or re-add the cached items through
 * RedrawItems. Each appearance also moves Globals.WhosTurn on to the next player, and the close
 * button clears Globals.Players before hiding the page.
 */
using SolnoNix.Classes;
using SolnoNix.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace SolnoNix.Pages
{
    public partial class PlayGamePageEx : ContentPage
    {
        /// <summary>
        /// False until the first OnAppearing, which does the full build; every later appearance
        /// takes the lighter refresh path instead.
        /// </summary>
        private bool m_OnPage = false;
        /// <summary>
        /// Time of the last accepted close press. It starts at DateTime.MinValue, so the first
        /// press is never ignored.
        /// </summary>
        private DateTime m_LastBack;
        /// <summary>
        /// Cached minigame controls in display order. RedrawItems re-adds these same instances
        /// instead of building new ones, and RenderGame updates their labels in place.
        /// </summary>
        List<MinigameItem> m_Items = new List<MinigameItem>();
        /// <summary>
        /// Last width handled by OnSizeAllocated. Its starting value of 0 means the first non-zero
        /// width always triggers a redraw.
        /// </summary>
        private double prevWidth;
        public PlayGamePageEx()
        {
            InitializeComponent();
            ImgBack.Released += Back_Pressed;
            // The background image is only assigned when Globals.IsHighGFX() is false; otherwise
            // ImgBackground keeps whatever source the XAML gives it.
            if (!Globals.IsHighGFX())
            {
                ImgBackground.Source = ImageHandler.GetImage(ImageHandler.Images.Background, ImageHandler.ImageType.GUI);
            }
            ImgPage.Source = ImageHandler.GetImage(ImageHandler.Images.gui_page, ImageHandler.ImageType.GUI);
            ImgBack.Source = ImageHandler.GetImage(ImageHandler.Images.btn_close, ImageHandler.ImageType.Buttons);
            ImgHeader.Source = ImageHandler.GetImage(ImageHandler.Images.header_minigames, ImageHandler.ImageType.GUI);
            // The events are static, so each -= before += stops this instance's handler from being
            // attached twice. A handler bound to a different page instance is a different delegate
            // and is not removed here. These events call ReloadMinigames, which rebuilds the whole
            // list.
            MinigameItem.ReloadMinigamesEvent -= ReloadMinigames;
            MinigameItem.ReloadMinigamesEvent += ReloadMinigames;
            SubscribeItem.ReloadMinigamesEvent -= ReloadMinigames;
            SubscribeItem.ReloadMinigamesEvent += ReloadMinigames;
            RestoreItem.ReloadMinigamesEvent -= ReloadMinigames;
            RestoreItem.ReloadMinigamesEvent += ReloadMinigames;
            RestoreItem.AlertSubscribe -= AlertRestore;
            RestoreItem.AlertSubscribe += AlertRestore;
            NavigationPage.SetHasNavigationBar(this, false);
        }

        /// <summary>
        /// Shows the restore result text from RestoreItem in an alert.
        /// </summary>
        void AlertRestore(object sender, RestoreItem.RestoreEventArgs e)
        {
            // The alert is posted to the main thread, so it is shown from the UI thread whichever
            // thread raised AlertSubscribe.
            Device.BeginInvokeOnMainThread(
                        async () =>
                        {
                            await DisplayAlert("Restore", e.Result, "Okay");
                        });
        }
        /// <summary>
        /// Each appearance plays the main background sound, moves the turn on, then either builds
        /// the list (first time) or refreshes it.
        /// </summary>
        protected override void OnAppearing()
        {
            Sound.PlaySound(Sound.SoundsMP3.bkg_main);
            // Turns are 1-based and wrap around the player count. With 3 players, 3 becomes 4,
            // which is greater than 3, so it becomes 1. With an empty Players list, as
            // Back_Pressed leaves it, the value becomes 1 > 0 and is reset to 1.
            Globals.WhosTurn++;
            if (Globals.WhosTurn > Globals.Players.Count)
            {
                Globals.WhosTurn = 1;
            }
            // Returning to the page keeps the existing items and only refreshes highscores. On
            // Android the cached items are also put back into the panel.
            if (m_OnPage)
            {
                RenderGame();
                if (Globals.IsAndroid())
                {
                    RedrawItems();
                }
            }
            else
            {
                // Set before the reload so any later OnAppearing goes down the refresh branch,
                // even though the rebuild itself runs later on the main thread.
                m_OnPage = true;
                ReloadMinigames(null, null);
            }
        }
        /// <summary>
        /// Refreshes highscore text from the current GameStatuses without rebuilding any controls.
        /// </summary>
        void RenderGame()
        {
            // Only items whose highscore label is non-blank are touched. ReloadMinigames sets this
            // text only for Moles, Airplane and Runner and leaves it "" for every other game, so
            // the filter limits the update to those three.
            foreach (MinigameItem i in m_Items.Where(x => !String.IsNullOrWhiteSpace(x.LblHighscore.Text)))
            {
                // Takes the first status with the same TileType. If no status matches, the label
                // keeps its old text.
                var stat = MinigameHandler.GameStatuses.Where(x => x.TileType == i.TileType).FirstOrDefault();
                if (stat != null)
                    i.LblHighscore.Text = "Highscore: " + stat.Highscore;
            }
        }
        /// <summary>
        /// Closes the page, ignoring repeat presses within 3 seconds. With an accepted press at
        /// time t, a press at t+2s is dropped because t+3s is later than t+2s, while a press at
        /// t+3.5s goes through.
        /// </summary>
        void Back_Pressed(object sender, EventArgs e)
        {
            if (m_LastBack.AddSeconds(3) > DateTime.Now)
                return;
            m_LastBack = DateTime.Now;
            // Clears the shared player list before leaving, so the next game starts with no
            // players.
            Globals.Players = new List<Player>();
            PageHandler.HidePage("PlayGamePage.Back_Pressed()");
        }
        /// <summary>
        /// Adds the newsletter entry at the current end of PnlItems unless the app properties
        /// record a true "Subscribed" flag.
        /// </summary>
        void HandleSubscribe()
        {
            try
            {
                object o;
                // TryGetValue leaves o null when the key is absent, and the check below treats
                // that the same as false.
                Application.Current.Properties.TryGetValue("Subscribed", out o);
                // A stored value that is not a bool makes the cast throw. The catch below then
                // logs it, and no subscribe entry is added.
                if (o == null || !(bool)o)
                {
                    SubscribeItem item = new SubscribeItem(this);
                    item.LblTitle.Text = "Newsletter";
                    // Reads GameStatuses by position rather than by TileType. If the list has 12
                    // or fewer entries, the indexer throws and is caught below, so the entry is
                    // skipped.
                    int mathIndex = 12;
                    // The unlock offer text is only shown when that status is not purchased and
                    // the platform is not Windows.
                    if (MinigameHandler.GameStatuses[mathIndex].Purchased || Globals.IsWindows())
                    {
                        item.LblInfo.Text = "Receive important info and updates!";
                    }
                    else
                    {
                        item.LblInfo.Text = "Unlock the Math Game for FREE with your email address!";
                    }
                    PnlItems.Children.Add(item);
                }
            }
            catch (Exception ex)
            {
                // Failures here are only logged. The rest of the list is still built by the
                // caller.
                Globals.Log("HandleSubscribe() Ex: " + ex.ToString());
            }
        }
        /// <summary>
        /// Re-adds the items only when the width actually changes to a non-zero value. Height-only
        /// changes and zero-width passes leave the panel as it is.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            //the width hasn't changed. do nothing
            if (this.prevWidth == width || width == 0) return;

            RedrawItems();

            // Stored after the redraw, so a width of 0 never replaces the last real width.
            this.prevWidth = width;
        }
        /// <summary>
        /// Repopulates PnlItems from the cached m_Items without rebuilding them. The order is
        /// subscribe entry (if any), then the cached games, then the restore entry.
        /// </summary>
        void RedrawItems()
        {
            try
            {
                // Clearing first stops the cached items from being added twice. The subscribe and
                // restore entries are new controls on every redraw, while the MinigameItems are
                // reused.
                PnlItems.Children.Clear();
                // Called after the clear so the subscribe entry lands first in the panel.
                HandleSubscribe();
                foreach (MinigameItem i in m_Items)
                {
                    PnlItems.Children.Add(i);
                }
                // Called last so the restore entry follows all games.
                HandleRestore();
            }
            catch (Exception ex)
            {
                Globals.Log("PlageGamePageEx.RedrawItems() Ex: " + ex.ToString());
                // Any failure while repopulating is logged, and then PageHandler.HideAll() is
                // called.
                PageHandler.HideAll();
            }
        }
        /// <summary>
        /// Rebuilds m_Items and the panel from a snapshot of GameStatuses. It is the handler for
        /// the static reload events and the first-appearance build. All work is posted to the main
        /// thread, so this method returns before any control exists.
        /// </summary>
        void ReloadMinigames(object sender, EventArgs e)
        {
            // Progress marker that the inner catch writes into the log. The value shows the last
            // checkpoint set before a failure. The checkpoints are not strictly increasing, and
            // several game blocks set none, so it only narrows the failing point down roughly.
            int state = 0;
            try
            {
                // The outer try only covers posting the delegate. Exceptions thrown inside the
                // delegate are handled by its own catch.
                Device.BeginInvokeOnMainThread(
                    () =>
                    {
                        try
                        {
                            // ToList takes a new list of the current statuses, so every lookup
                            // below reads one consistent set even if GameStatuses is changed
                            // meanwhile.
                            var statuses = MinigameHandler.GameStatuses.ToList();
                            state = 1;
                            // Dropping the old items lets every reload build fresh controls that
                            // carry the latest Enabled and Purchased values.
                            m_Items.Clear();
                            state = 2;
                            PnlItems.Children.Clear();
                            state = 3;
                            // Added before any game so the subscribe entry sits at the top of the
                            // panel.
                            HandleSubscribe();
                            state = 4;

                            // Defaults used when a game has no status entry: the game is shown as
                            // enabled and purchased, with a highscore of 0. Each block below
                            // resets these values before its lookup.
                            bool enabled = true, purchased = true;
                            MinigameItem newItem;
                            MinigameHandler.GameStatus status;
                            int highscore = 0;
                            {
                                state = 5;
                                // Every game follows the same pattern. It creates an item bound to
                                // this page, looks up the first status for its TileType, copies
                                // Enabled and Purchased if one is found, then sets text, icon,
                                // TileType and Index and appends it to m_Items.
                                newItem = new MinigameItem(this);
                                status = statuses.Where(x => x.TileType == Map.ETileType.Arrows).FirstOrDefault();
                                enabled = true;
                                purchased = true;
                                if (status != null)
                                {
                                    enabled = status.Enabled;
                                    purchased = status.Purchased;
                                }
                                newItem.LblTitle.Text = "Spaceship";
                                newItem.LblInfo.Text = "Shoot down five spaceships within the given time.";
                                // An empty highscore label keeps this item out of RenderGame's
                                // refresh.
                                newItem.LblHighscore.Text = "";
                                newItem.ImgIcon.Source = ImageHandler.GetImage(ImageHandler.Images.tile_space, ImageHandler.ImageType.Tiles);
                                newItem.Purchased = purchased;
                                newItem.Enabled = enabled;
                                newItem.TileType = Map.ETileType.Arrows;
                                // Index values are fixed per game and do not follow the build
                                // order. Moles gets 12, Gatherer 17 and Knowledge 16, for example.
                                newItem.Index = 1;
                                m_Items.Add(newItem);
                                state = 16;
                            }
                            newItem = new MinigameItem(this);
                            status = statuses.Where(x => x.TileType == Map.ETileType.Moles).FirstOrDefault();
                            enabled = true;
                            purchased = true;
                            // Highscore is reset before each of the three games that show one, so
                            // a value from an earlier game never carries over when the status is
                            // missing.
                            highscore = 0;
                            if (status != null)
                            {
                                enabled = status.Enabled;
                                purchased = status.Purchased;
                                highscore = status.Highscore;
                            }
                            newItem.LblTitle.Text = "Moles";
                            newItem.LblInfo.Text = "Tap the moles before they get angry.";
                            // With no status the label reads "Highscore: 0". This non-blank text
                            // is what lets RenderGame update the item later.
                            newItem.LblHighscore.Text = "Highscore: " + highscore;
                            newItem.ImgIcon.Source = ImageHandler.GetImage(ImageHandler.Images.tile_mole, ImageHandler.ImageType.Tiles);
                            newItem.Purchased = purchased;
                            newItem.Enabled = enabled;
                            newItem.TileType = Map.ETileType.Moles;
                            newItem.Index = 12;
                            m_Items.Add(newItem);

                            state = 6;
                            newItem = new MinigameItem(this);
                            status = statuses.Where(x => x.TileType == Map.ETileType.Chest).FirstOrDefault();
                            enabled = true;
                            purchased = true;
                            if (status != null)
                            {
                                enabled = status.Enabled;
                                purchased = status.Purchased;
                            }
                            newItem.LblTitle.Text = "Chest";
                            newItem.LblInfo.Text = "Open the magical chest and see what it gives. (Enables the Double Damage and Shield feature)";
                            newItem.LblHighscore.Text = "";
                            newItem.ImgIcon.Source = ImageHandler.GetImage(ImageHandler.Images.tile_chest, ImageHandler.ImageType.Tiles);
                            newItem.Purchased = purchased;
                            newItem.Enabled = enabled;
                            newItem.TileType = Map.ETileType.Chest;
                            newItem.Index = 2;
                            m_Items.Add(newItem);

                            state = 7;
                            newItem = new MinigameItem(this);
                            status = statuses.Where(x => x.TileType == Map.ETileType.DrawCard).FirstOrDefault();
                            enabled = true;
                            purchased = true;
                            if (status != null)
                            {
                                enabled = status.Enabled;
                                purchased = status.Purchased;
                            }
                            newItem.LblTitle.Text = "Take a Chance";
                            newItem.LblInfo.Text = "Look inside the magical scrolls and do as it says.";
                            newItem.LblHighscore.Text = "";
                            newItem.ImgIcon.Source = ImageHandler.GetImage(ImageHandler.Images.tile_chance, ImageHandler.ImageType.Tiles);
                            newItem.Purchased = purchased;
                            newItem.Enabled = enabled;
                            newItem.TileType = Map.ETileType.DrawCard;
                            newItem.Index = 3;
                            m_Items.Add(newItem);


                            state = 8;
                            newItem = new MinigameItem(this);
                            status = statuses.Where(x => x.TileType == Map.ETileType.Flags).FirstOrDefault();
                            enabled = true;
                            purchased = true;
                            if (status != null)
                            {
                                enabled = status.Enabled;
                                purchased = status.Purchased;
                            }
                            newItem.LblTitle.Text = "Flags";
                            newItem.LblInfo.Text = "Guess the flag!";
                            newItem.LblHighscore.Text = "";
                            newItem.ImgIcon.Source = ImageHandler.GetImage(ImageHandler.Images.tile_flags, ImageHandler.ImageType.Tiles);
                            newItem.Purchased = purchased;
                            newItem.Enabled = enabled;
                            newItem.TileType = Map.ETileType.Flags;
                            newItem.Index = 4;
                            m_Items.Add(newItem);


                            state = 9;
                            newItem = new MinigameItem(this);
                            status = statuses.Where(x => x.TileType == Map.ETileType.Airplane).FirstOrDefault();
                            enabled = true;
                            purchased = true;
                            highscore = 0;
                            if (status != null)
                            {
                                enabled = status.Enabled;
                                purchased = status.Purchased;
                                highscore = status.Highscore;
                            }
                            newItem.LblTitle.Text = "Airplane";
                            newItem.LblInfo.Text = "Are you an airplane pilot? Try to survive this one.";
                            newItem.LblHighscore.Text = "Highscore: " + highscore;
                            newItem.ImgIcon.Source = ImageHandler.GetImage(ImageHandler.Images.tile_choper, ImageHandler.ImageType.Tiles);
                            newItem.Purchased = purchased;
                            newItem.Enabled = enabled;
                            newItem.TileType = Map.ETileType.Airplane;
                            newItem.Index = 5;
                            m_Items.Add(newItem);

                            state = 10;
                            // On Windows the info text gets a "Requires touchscreen. " prefix; on
                            // other platforms the prefix is empty.
                            string additional = "";
                            if (Globals.IsWindows())
                            {
                                additional = "Requires touchscreen. ";
                            }
                            newItem = new MinigameItem(this);
                            status = statuses.Where(x => x.TileType == Map.ETileType.JumpAcross).FirstOrDefault();
                            enabled = true;
                            purchased = true;
                            if (status != null)
                            {
                                enabled = status.Enabled;
                                purchased = status.Purchased;
                            }
                            newItem.LblTitle.Text = "Jump Across";
                            newItem.LblInfo.Text = additional + "Reach the spinning coin and avoid the enemies on the way.";
                            newItem.LblHighscore.Text = "";
                            newItem.ImgIcon.Source = ImageHandler.GetImage(ImageHandler.Images.tile_jumpacross, ImageHandler.ImageType.Tiles);
                            newItem.Purchased = purchased;
                            newItem.Enabled = enabled;
                            newItem.TileType = Map.ETileType.JumpAcross;
                            newItem.Index = 6;
                            m_Items.Add(newItem);

                            state = 11;
                            newItem = new MinigameItem(this);
                            status = statuses.Where(x => x.TileType == Map.ETileType.AssignDrinks).FirstOrDefault();
                            enabled = true;
                            purchased = true;
                            if (status != null)
                            {
                                enabled = status.Enabled;
                                purchased = status.Purchased;
                            }
                            // Title and info text depend on the platform and on
                            // Globals.DrinkWord().
                            string drinkText = "";
                            string drinkWord = "";
                            // On iOS the title is "Assign" plus the word with no trailing "s", and
                            // the info mentions damage, unless the word is exactly "Drink". In
                            // that case the title is "AssignDrinks" and the info is the drink
                            // text.
                            if (Globals.IsiOS())
                            {
                                drinkText = "Do damage to a selected player!";
                                drinkWord = "Assign" + Globals.DrinkWord();

                                if (Globals.DrinkWord() == "Drink")
                                {
                                    drinkText = "Select a player who has to drink!";
                                    drinkWord = "AssignDrinks";
                                }
                            }
                            else
                            {
                                drinkText = "Select a player who has to drink!";
                                // Other platforms always append "s". For example, a word of
                                // "Drink" gives "AssignDrinks".
                                drinkWord = "Assign" + Globals.DrinkWord() + "s";
                            }
                            newItem.LblTitle.Text = drinkWord;
                            newItem.LblInfo.Text = drinkText;
                            newItem.LblHighscore.Text = "";
                            newItem.ImgIcon.Source = ImageHandler.GetImage(ImageHandler.Images.tile_assign, ImageHandler.ImageType.Tiles);
                            newItem.Purchased = purchased;
                            newItem.Enabled = enabled;
                            newItem.TileType = Map.ETileType.AssignDrinks;
                            newItem.Index = 7;
                            m_Items.Add(newItem);

                            state = 12;
                            newItem = new MinigameItem(this);
                            status = statuses.Where(x => x.TileType == Map.ETileType.Pong).FirstOrDefault();
                            enabled = true;
                            purchased = true;
                            if (status != null)
                            {
                                enabled = status.Enabled;
                                purchased = status.Purchased;
                            }
                            newItem.LblTitle.Text = "Pong";
                            newItem.LblInfo.Text = "Play a soccer match solo or against a friend.";
                            newItem.LblHighscore.Text = "";
                            newItem.ImgIcon.Source = ImageHandler.GetImage(ImageHandler.Images.tile_pong, ImageHandler.ImageType.Tiles);
                            newItem.Purchased = purchased;
                            newItem.Enabled = enabled;
                            newItem.TileType = Map.ETileType.Pong;
                            newItem.Index = 8;
                            m_Items.Add(newItem);

                            state = 13;
                            newItem = new MinigameItem(this);
                            status = statuses.Where(x => x.TileType == Map.ETileType.Runner).FirstOrDefault();
                            enabled = true;
                            purchased = true;
                            // Runner is the third and last game that shows a highscore.
                            highscore = 0;
                            if (status != null)
                            {
                                enabled = status.Enabled;
                                purchased = status.Purchased;
                                highscore = status.Highscore;
                            }
                            newItem.LblTitle.Text = "Runner";
                            newItem.LblInfo.Text = "Jump and avoid all enemies coming your way!";
                            newItem.LblHighscore.Text = "Highscore: " + highscore;
                            newItem.ImgIcon.Source = ImageHandler.GetImage(ImageHandler.Images.tile_runner, ImageHandler.ImageType.Tiles);
                            newItem.Purchased = purchased;
                            newItem.Enabled = enabled;
                            newItem.TileType = Map.ETileType.Runner;
                            newItem.Index = 9;
                            m_Items.Add(newItem);

                            state = 14;
                            newItem = new MinigameItem(this);
                            status = statuses.Where(x => x.TileType == Map.ETileType.TrueOrFalse).FirstOrDefault();
                            enabled = true;
                            purchased = true;
                            if (status != null)
                            {
                                enabled = status.Enabled;
                                purchased = status.Purchased;
                            }
                            newItem.LblTitle.Text = "True or False";
                            newItem.LblInfo.Text = "Are you smart enough for these questions?";
                            newItem.LblHighscore.Text = "";
                            newItem.ImgIcon.Source = ImageHandler.GetImage(ImageHandler.Images.tile_trueorfalse, ImageHandler.ImageType.Tiles);
                            newItem.Purchased = purchased;
                            newItem.Enabled = enabled;
                            newItem.TileType = Map.ETileType.TrueOrFalse;
                            newItem.Index = 10;
                            m_Items.Add(newItem);

                            state = 15;
                            newItem = new MinigameItem(this);
                            status = statuses.Where(x => x.TileType == Map.ETileType.Obstacles).FirstOrDefault();
                            enabled = true;
                            purchased = true;
                            if (status != null)
                            {
                                enabled = status.Enabled;
                                purchased = status.Purchased;
                            }
                            newItem.LblTitle.Text = "Obstacles";
                            newItem.LblInfo.Text = "Shoot the coin upwards and avoid the greedy enemies trying to take it.";
                            newItem.LblHighscore.Text = "";
                            newItem.ImgIcon.Source = ImageHandler.GetImage(ImageHandler.Images.tile_obstacles, ImageHandler.ImageType.Tiles);
                            newItem.Purchased = purchased;
                            newItem.Enabled = enabled;
                            newItem.TileType = Map.ETileType.Obstacles;
                            newItem.Index = 11;
                            m_Items.Add(newItem);

                            state = 17;
                            newItem = new MinigameItem(this);
                            status = statuses.Where(x => x.TileType == Map.ETileType.Math).FirstOrDefault();
                            enabled = true;
                            purchased = true;
                            if (status != null)
                            {
                                enabled = status.Enabled;
                                purchased = status.Purchased;
                            }
                            newItem.LblTitle.Text = "Math";
                            newItem.LblInfo.Text = "Solve the Equation before the time runs out.";
                            newItem.LblHighscore.Text = "";
                            newItem.ImgIcon.Source = ImageHandler.GetImage(ImageHandler.Images.tile_math, ImageHandler.ImageType.Tiles);
                            newItem.Purchased = purchased;
                            newItem.Enabled = enabled;
                            newItem.TileType = Map.ETileType.Math;
                            newItem.Index = 13;
                            m_Items.Add(newItem);

                            state = 18;
                            newItem = new MinigameItem(this);
                            status = statuses.Where(x => x.TileType == Map.ETileType.Remember).FirstOrDefault();
                            enabled = true;
                            purchased = true;
                            if (status != null)
                            {
                                enabled = status.Enabled;
                                purchased = status.Purchased;
                            }
                            newItem.LblTitle.Text = "Remember";
                            newItem.LblInfo.Text = "See the images for a few seconds and pick them out amongst many.";
                            newItem.LblHighscore.Text = "";
                            newItem.ImgIcon.Source = ImageHandler.GetImage(ImageHandler.Images.tile_remember, ImageHandler.ImageType.Tiles);
                            newItem.Purchased = purchased;
                            newItem.Enabled = enabled;
                            newItem.TileType = Map.ETileType.Remember;
                            newItem.Index = 14;
                            m_Items.Add(newItem);

                            newItem = new MinigameItem(this);
                            status = statuses.Where(x => x.TileType == Map.ETileType.Fortune).FirstOrDefault();
                            enabled = true;
                            purchased = true;
                            if (status != null)
                            {
                                enabled = status.Enabled;
                                purchased = status.Purchased;
                            }
                            newItem.LblTitle.Text = "Fortune";
                            newItem.LblInfo.Text = "Spin that wheel three times and hope for the best! (Enables the Double Damage and Shield feature)";
                            newItem.LblHighscore.Text = "";
                            newItem.ImgIcon.Source = ImageHandler.GetImage(ImageHandler.Images.tile_fortune, ImageHandler.ImageType.Tiles);
                            newItem.Purchased = purchased;
                            newItem.Enabled = enabled;
                            newItem.TileType = Map.ETileType.Fortune;
                            newItem.Index = 15;
                            m_Items.Add(newItem);

                            newItem = new MinigameItem(this);
                            status = statuses.Where(x => x.TileType == Map.ETileType.Gatherer).FirstOrDefault();
                            enabled = true;
                            purchased = true;
                            if (status != null)
                            {
                                enabled = status.Enabled;
                                purchased = status.Purchased;
                            }
                            newItem.LblTitle.Text = "Gatherer";
                            newItem.LblInfo.Text = "Catch the rare creatures.";
                            newItem.LblHighscore.Text = "";
                            newItem.ImgIcon.Source = ImageHandler.GetImage(ImageHandler.Images.tile_gatherer, ImageHandler.ImageType.Tiles);
                            newItem.Purchased = purchased;
                            newItem.Enabled = enabled;
                            newItem.TileType = Map.ETileType.Gatherer;
                            newItem.Index = 17;
                            m_Items.Add(newItem);

                            newItem = new MinigameItem(this);
                            status = statuses.Where(x => x.TileType == Map.ETileType.Knowledge).FirstOrDefault();
                            enabled = true;
                            purchased = true;
                            if (status != null)
                            {
                                enabled = status.Enabled;
                                purchased = status.Purchased;
                            }
                            newItem.LblTitle.Text = "Knowledge";
                            newItem.LblInfo.Text = "Which of the four answers is correct?";
                            newItem.LblHighscore.Text = "";
                            newItem.ImgIcon.Source = ImageHandler.GetImage(ImageHandler.Images.tile_knowledge, ImageHandler.ImageType.Tiles);
                            newItem.Purchased = purchased;
                            newItem.Enabled = enabled;
                            newItem.TileType = Map.ETileType.Knowledge;
                            newItem.Index = 16;
                            m_Items.Add(newItem);

                            newItem = new MinigameItem(this);
                            status = statuses.Where(x => x.TileType == Map.ETileType.SlingShot).FirstOrDefault();
                            enabled = true;
                            purchased = true;
                            if (status != null)
                            {
                                enabled = status.Enabled;
                                purchased = status.Purchased;
                            }
                            newItem.LblTitle.Text = "Slingshot";
                            newItem.LblInfo.Text = "Sling the stone into the shield.";
                            newItem.LblHighscore.Text = "";
                            newItem.ImgIcon.Source = ImageHandler.GetImage(ImageHandler.Images.tile_slingshot, ImageHandler.ImageType.Tiles);
                            newItem.Purchased = purchased;
                            newItem.Enabled = enabled;
                            newItem.TileType = Map.ETileType.SlingShot;
                            newItem.Index = 18;
                            m_Items.Add(newItem);

                            newItem = new MinigameItem(this);
                            status = statuses.Where(x => x.TileType == Map.ETileType.Timing).FirstOrDefault();
                            enabled = true;
                            purchased = true;
                            if (status != null)
                            {
                                enabled = status.Enabled;
                                purchased = status.Purchased;
                            }
                            newItem.LblTitle.Text = "Timing";
                            newItem.LblInfo.Text = "Tap the Stop button at the exact time.";
                            newItem.LblHighscore.Text = "";
                            newItem.ImgIcon.Source = ImageHandler.GetImage(ImageHandler.Images.tile_timing, ImageHandler.ImageType.Tiles);
                            newItem.Purchased = purchased;
                            newItem.Enabled = enabled;
                            newItem.TileType = Map.ETileType.Timing;
                            newItem.Index = 19;
                            m_Items.Add(newItem);

                            // Items were built Spaceship first and Timing last. Reversing puts
                            // Timing at the top of the game list and Spaceship at the bottom, and
                            // RedrawItems keeps that order because it walks m_Items.
                            m_Items.Reverse();

                            state = 20;
                            // The games go after the subscribe entry added earlier in this
                            // delegate.
                            foreach (MinigameItem cntrl in m_Items)
                            {
                                PnlItems.Children.Add(cntrl);
                            }
                            state = 21;
                            // The restore entry goes last, after all games.
                            HandleRestore();
                        }
                        catch (Exception ex)
                        {
                            // Any failure during the rebuild is logged with the last checkpoint.
                            // Items added before the failure stay in m_Items and in the panel.
                            Globals.Log("ReloadMinigames() state: " + state + " Inner Ex: " + ex.ToString());
                        }
                    });
                // This runs right after the delegate is posted, usually before the delegate itself
                // has run. The captured state can therefore already read 20 when the delegate
                // starts, until the delegate overwrites it.
                state = 20;
            }
            catch (Exception ex)
            {

                // Only reached if posting to the main thread throws. It logs the state value at
                // that moment.
                Globals.Log("ReloadMinigames() state " + state + " Ex: " + ex.ToString());
            }
        }
        /// <summary>
        /// Appends a "Restore Transactions" entry at the current end of PnlItems on every platform
        /// except Windows.
        /// </summary>
        void HandleRestore()
        {
            // On Windows no restore entry is ever added, so the list ends with the last game.
            if (Globals.IsWindows())
                return;
            try
            {
                RestoreItem item = new RestoreItem(this);
                item.LblTitle.Text = "Restore Transactions";
                item.LblInfo.Text = "Restore purchased minigames.";

                PnlItems.Children.Add(item);
            }
            catch (Exception ex)
            {
                // A failure while building the entry is only logged, and the list is left without
                // a restore entry.
                Globals.Log("HandleRestore() Ex: " + ex.ToString());
            }
        }
    }
}
