/*
 * Static helpers for the single-game flow: saving per-difficulty highscores, launching a minigame
 * page, advancing turns, rating the app, and buying or restoring the unlock. State lives in static
 * fields and in Application.Current.Properties, so it is shared by all callers for the whole
 * process. GameFinished depends on CurrentTileType to know which game to restart, and on StartGame
 * being able to skip setup. The unlock is stored as the "Purchased|True" property: Restore writes
 * it, and IsUnlocked reads it.
 */
using FrazzApps.Xamarin.AppRater;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SolnoNix.Classes
{
    public class SingleHelper
    {
        public enum Difficulty { Easy, Normal, Hard }
        private static string Email = "feedback@mail.example";
        private static string Title = "SpaceShips";
        private static string Com = "com.SolnoNix.SpaceShips";
        private static string ProductID = "SpaceShip";
        private static string AppIdentifier = "YOUR_APP_STORE_ID";
        /// <summary>
        /// GameFinished restarts this tile type when a round ends without going forward.
        /// </summary>
        public static Map.ETileType CurrentTileType = Map.ETileType.Arrows;
        /// <summary>
        /// Set after the first upgrade prompt on a restart, so that path asks at most once per
        /// process run.
        /// </summary>
        private static bool HasAsked = false;

        #region PUBLIC METHODS

        /// <summary>
        /// Because this is async void, callers cannot await it or catch its errors. Each difficulty
        /// has its own property key. A Difficulty value outside the three cases writes and saves
        /// nothing.
        /// </summary>
        public static async void SetHighscore(Difficulty diff, int value)
        {
            switch (diff)
            {
                case Difficulty.Easy:
                    Application.Current.Properties["HighscoreEasy"] = value;
                    await Application.Current.SavePropertiesAsync();
                    break;
                case Difficulty.Normal:
                    Application.Current.Properties["HighscoreNormal"] = value;
                    await Application.Current.SavePropertiesAsync();
                    break;
                case Difficulty.Hard:
                    Application.Current.Properties["HighscoreHard"] = value;
                    await Application.Current.SavePropertiesAsync();
                    break;
            }
        }
        /// <summary>
        /// Moves the turn to the next player and wraps after the last one. For example, with 3
        /// players and WhosTurn 3, the counter becomes 4, which is more than 3, so it resets to 1.
        /// When forward is false, the same game restarts at once. The upgrade prompt then appears
        /// only if it hasn't been shown yet and RandomNumber(1, 4) returns 1 or less. When forward
        /// is true, the prompt always appears.
        /// </summary>
        public static async void GameFinished(Xamarin.Forms.Page _this, bool forward)
        {
            Globals.WhosTurn++;
            if (Globals.WhosTurn > Globals.Players.Count) { Globals.WhosTurn = 1; }
            if (!forward)
            {
                // Passing true for skipSetup keeps the turn counter just set above, rather than
                // resetting it to 1.
                StartGame(CurrentTileType, true);

                if (HasAsked) return;
                if (Globals.RandomNumber(1, 4) > 1) return;
                HasAsked = true;
            }
            // The platform checks below replace this default, so only the final else-if chain
            // decides the text.
            string message = "Would you like to try the FULL version with 15+ minigames?";
            if (Globals.IsWindows())
            {
                message = "Would you like to try the FULL version with 15+ minigames?";
            }
            else if (Globals.IsAndroid())
            {
                message = "Would you like to try the full version with lots of free minigames?";
            }
            else
            {
                message = "Would you like to try the FREE version with 15+ minigames?";
            }
            // The store page opens only if the player taps "Yes".
            if (await _this.DisplayAlert("SolnoNix", message, "Yes", "No"))
            {
                string link = "https://store.example/windows/full-version";
                if (Globals.IsiOS())
                {
                    link = "https://store.example/ios/full-version";
                }
                else if (Globals.IsAndroid())
                {
                    link = "https://store.example/android/full-version";
                }
                Device.OpenUri(new Uri(link));
            }
        }
        public static void RateiOSFromStar()
        {
            Sound.Manager.OpenStoreReviewPage(AppIdentifier);
        }
        /// <summary>
        /// iOS and Windows use the platform store review. Android shows the rate/feedback dialog.
        /// Any other platform does nothing. Exceptions are logged and not rethrown, so the caller
        /// is never interrupted.
        /// </summary>
        public static void RateApp(Xamarin.Forms.Page page)
        {
            try
            {
                if (Globals.IsiOS())
                {
                    Sound.Manager.StoreReview();
                }
                else if (Globals.IsAndroid())
                {
                    var dialog = new RateFeedbackDialog(Email, Title, Com);
                    dialog.RateFeedbackCompleted += RateDialog_RateFeedbackCompleted;
                    dialog.Show(page);
                }
                else if (Globals.IsWindows())
                {
                    Sound.Manager.StoreReview();
                }
            }
            catch (Exception e)
            {
                Globals.Log("RateApp() Ex: " + e);
            }
        }
        /// <summary>
        /// Handler for the dialog's completion event. Nothing happens after the dialog closes.
        /// </summary>
        private static void RateDialog_RateFeedbackCompleted(object sender, RateFeedbackEventArgs e)
        {

        }
        /// <summary>
        /// Only the presence of the key matters. Its stored value is never inspected, so any
        /// non-null value counts as unlocked.
        /// </summary>
        public static bool IsUnlocked()
        {
            object p;
            Application.Current.Properties.TryGetValue("Purchased|True", out p);
            if (p != null) return true;

            return false;
        }
        /// <summary>
        /// On Android the static ProductID is lowercased in place, so it stays lowercase for every
        /// later call. This matches the "spaceship" case that Restore accepts. Any result other
        /// than Success, and any exception, gives false.
        /// </summary>
        public async static Task<bool> UnlockHardMore(Xamarin.Forms.Page _this)
        {
            try
            {
                if (Globals.IsAndroid())
                {
                    ProductID = ProductID.ToLower();
                }
                int r = (int)await PaymentHandler.HandlePayment(ProductID, true, (int)PaymentHandler.GameIndexForPayment.Spaceship, _this);
                if (r == (int)PaymentHandler.PaymentResult.Success)
                {
                    return true;
                }

                return false;
            }
            catch (Exception) { }

            return false;
        }
        /// <summary>
        /// When skipSetup is false, a new session starts: turn 1, the share-ask counter cleared,
        /// and the testing and exit flags reset. Restarts from GameFinished pass true, so these
        /// values survive.
        /// </summary>
        public static void StartGame(Map.ETileType tileType, bool skipSetup)
        {
            try
            {
                if (!skipSetup)
                {
                    Globals.WhosTurn = 1;
                    ShareHandler.AlreadyAsked = 0;
                    Globals.IsTesting = true;
                    Globals.Exited = false;
                }
                // The Arrows page is built first as the default, so a tile type with no case below
                // still shows Arrows.
                ContentPage PageToShow = new MiniGames.Arrows();
                switch (tileType)
                {
                    case Map.ETileType.Arrows: PageToShow = new MiniGames.Arrows(); break;
                    case Map.ETileType.AssignDrinks: PageToShow = new MiniGames.AssignDrinks(); break;
                    case Map.ETileType.Chest: PageToShow = new MiniGames.Chest(); break;
                    case Map.ETileType.DrawCard: PageToShow = new MiniGames.DrawCard(); break;
                    case Map.ETileType.Flags: PageToShow = new MiniGames.Flags(); break;
                    // The Airplane tile opens the Hovercraft minigame.
                    case Map.ETileType.Airplane: PageToShow = new MiniGames.Hovercraft(); break;
                    case Map.ETileType.JumpAcross: PageToShow = new MiniGames.JumpAcross(); break;
                    case Map.ETileType.Pong: PageToShow = new MiniGames.Pong(); break;
                    case Map.ETileType.Runner: PageToShow = new MiniGames.Runner(); break;
                    case Map.ETileType.TrueOrFalse: PageToShow = new MiniGames.TrueOrFalse(); break;
                    case Map.ETileType.Obstacles: PageToShow = new MiniGames.Obstacles(); break;
                    case Map.ETileType.Moles: PageToShow = new MiniGames.Moles(); break;
                    case Map.ETileType.Math: PageToShow = new MiniGames.Mathematics(); break;
                    case Map.ETileType.Remember: PageToShow = new MiniGames.Remember(); break;
                    case Map.ETileType.Fortune: PageToShow = new MiniGames.Fortune(); break;
                    case Map.ETileType.Knowledge: PageToShow = new MiniGames.Knowledge(); break;
                }

                // If any constructor throws, the exception is logged and no page is shown.
                PageHandler.ShowPage(PageToShow);
            }
            catch (Exception e) { Globals.Log("SingleHelper.StartGame() " + e); }
        }
        /// <summary>
        /// Returns "success" or a message to show the user. Windows and Android return before any
        /// billing connection is made. On other platforms, the finally block disconnects on every
        /// path after the connect attempt, including the early returns inside the try.
        /// </summary>
        public static async Task<string> Restore()
        {
            if (Globals.IsWindows()) return "Cant restore on this platform!";
            if (Globals.IsAndroid()) return "Cant restore on this platform!";
            var billing = Plugin.InAppBilling.CrossInAppBilling.Current;
            try
            {
                var connected = await billing.ConnectAsync();
                if (!connected) return "Failed to connect to server!";

                // A null or empty purchase list gives the "no registered transaction" message.
                var purchases = await billing.GetPurchasesAsync(ItemType.InAppPurchase);
                if (purchases != null && purchases.Any())
                {
                    bool restored = false;
                    foreach (InAppBillingPurchase purchase in purchases)
                    {
                        // Only purchased or restored entries for this product set the unlock.
                        // restored is true when at least one entry matched.
                        if (purchase.State == PurchaseState.Purchased || purchase.State == PurchaseState.Restored)
                        {
                            switch (purchase.ProductId)
                            {
                                // Both casings are accepted because the product ID is lowercased
                                // on Android purchases.
                                case "SpaceShip":
                                case "spaceship":
                                    Application.Current.Properties["Purchased|True"] = true;
                                    await Application.Current.SavePropertiesAsync();
                                    restored = true;
                                    break;
                            }
                        }
                    }

                    if (restored)
                    {
                        // The sound plays once after the loop, even if several purchases matched.
                        Sound.PlaySound(Sound.SoundsMP3.won);
                    }
                    else
                    {
                        return "There is no registered transaction to restore!";
                    }
                }
                else
                {
                    return "There is no registered transaction to restore!";
                }
                return "success";
            }
            catch (InAppBillingPurchaseException pEx)
            {
                Globals.LogPayment("Restore() Ex: " + pEx);
                return "Failed to restore purchase with billing problem!";
            }
            catch (Exception ex)
            {
                Globals.LogPayment("Restore() ex: " + ex);
            }
            finally
            {
                await billing.DisconnectAsync();
            }
            return "Failed to restore purchase!";
        }

        #endregion
    }
}
