/*
 * Offers the app for sharing and, now and then, offers the unlock-all purchase. ShareApp asks the
 * user, then InviteFriend sends a title, text and platform store link through the Share plugin.
 * AskToUnlockAll runs a chain of guards before asking, and HandleUnlocking resolves the
 * all-minigames product id and passes it to PaymentHandler.HandlePayment. The public methods are
 * async void, so callers cannot await them, and each one catches and logs its own exceptions.
 */
using System;
using Plugin.Share;
using Plugin.Share.Abstractions;
using Xamarin.Forms;

namespace SolnoNix.Classes
{
    public class ShareHandler
    {
        /// <summary>
        /// Static, so it lasts for the whole process run; once nonzero, AskToUnlockAll never
        /// prompts again.
        /// </summary>
        public static int AlreadyAsked = 0;
        public static async void ShareApp(Page _this)
        {
            try
            {
                var ans1 = await _this.DisplayAlert("Share App", "Would you like to share SolnoNix with a friend?", "Yes", "No");
                if (ans1)
                {
                    if (Globals.IsWindows())
                    {
                        InviteFriend(ShareUIActivityType.Mail);
                        return;
                    }
                    InviteFriend(ShareUIActivityType.Mail);
                }
            }
            catch (Exception ex)
            {

                Globals.Log("ShareApp() Ex: " + ex.ToString());
            }
        }

        static void InviteFriend(ShareUIActivityType type)
        {
            try
            {

                // On platforms without share support nothing happens and no error is shown.
                if (!CrossShare.IsSupported)
                    return;

                string title = "SolnoNix";
                string text = "Try this fun Party App!";
                string url = "http://www.games.example";

                // The link is chosen by platform; any platform other than iOS and Android gets the
                // third link.
                if (Globals.IsiOS())
                {
                    url = "https://itunes.apple.com/us/app/YOUR_APP_NAME/idYOUR_APP_STORE_ID";
                }
                else if (Globals.IsAndroid())
                {
                    url = "https://play.google.com/store/apps/details?id=YOUR_PACKAGE_NAME";
                }
                else
                {
                    url = "https://www.microsoft.com/en-us/p/YOUR_APP_NAME/YOUR_STORE_ID";
                }

                // The activity type passed in goes into the chooser's excluded list.
                CrossShare.Current.Share(new ShareMessage
                {
                    Title = title,
                    Text = text,
                    Url = url

                }, new ShareOptions
                {
                    ChooserTitle = "Share SolnoNix",
                    ExcludedUIActivityTypes = new[]
                    {
                       type
                    }
                });
            }
            catch (Exception ex)
            {

                Globals.Log("InviteFriend() Ex: " + ex.ToString());
            }
        }

        public static async void AskToUnlockAll(Page _this)
        {
            try
            {
                // The guards run in order: already asked, random roll, Windows, then the purchased
                // flag. The counter goes up only after the first three pass, so a miss on the
                // random roll leaves the next call free to try again.
                if (AlreadyAsked != 0)
                    return;
                if (Globals.RandomNumber(1, 8) != 1)
                    return;
                if (Globals.IsWindows())
                    return;
                AlreadyAsked++;
                object val;
                // Any stored value under "Purchased|ALL", which
                // PaymentHandler.UnlockInAppAllMinigames sets, counts as already owned.
                Application.Current.Properties.TryGetValue("Purchased|ALL", out val);
                if (val != null)
                    return;//user already unlocked all minigames

                var ans1 = await _this.DisplayAlert("Access all Minigames", "Would you like to Unlock all Minigames? They will be active in your current match and all future matches.", "Yes", "No");
                if (ans1)
                {
                    HandleUnlocking(_this);
                }
            }
            catch (Exception ex)
            {

                Globals.Log("ShareHandler.AskToUnlockAll() Ex: " + ex.ToString()); 
            }
        }
        public static async void HandleUnlocking(Page _this)
        {
            try
            {
                int index = (int)PaymentHandler.GameIndexForPayment.AllMinigames;//-1 = allMinigames
                string productID = PaymentHandler.GetProductID(index);
                // GetProductID returns "platform" on platforms without a store, which stops here
                // before billing is touched.
                if (productID == "platform")
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                         _this.DisplayAlert("Purchase", "You can not make purchases on this platform!", "Okay");
                    });
                    return;
                }

                // Only Success gets a message here; HandlePayment already shows its own alerts for
                // most failures.
                var paymentResult = await PaymentHandler.HandlePayment(productID, true, index, _this);
                switch (paymentResult)
                {
                    case PaymentHandler.PaymentResult.Success:
                        //unlock all minigames
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            _this.DisplayAlert("Success", "All minigames are now unlocked and available in your match!", "Awesome");
                        });
                        break;
                }
            }
            catch (Exception ex)
            {
                Globals.Log("ShareHandler.HandleUnlocking() " + ex);
            }
        }
    }
}
