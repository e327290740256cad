/*
 * Starts an app rating flow for the current platform. iOS and Windows call the native StoreReview,
 * and Android shows the AppRater feedback dialog with a fixed email, title and package; other
 * platforms do nothing, and errors are logged.
 */
using System;
using FrazzApps.Xamarin.AppRater;
using Xamarin.Forms;

namespace SolnoNix.Classes
{
    public class RateHandler
    {
        static string Email = "support@games.example";
        static string Title = "SolnoNix";
        /// <summary>
        /// Opens the store's review page directly through the native service, using a fixed app id.
        /// </summary>
        public static void RateiOSFromStar()
        {
            Sound.Manager.OpenStoreReviewPage("YOUR_APP_STORE_ID");
        }
        public static void RateApp(Page page) //kick off a rate dialog from this "rate us" button
        {
            try
            {
                if (Globals.IsiOS())
                {
                    Sound.Manager.StoreReview();
                }
                else if (Globals.IsAndroid())
                {
                    var rateDialog = new RateFeedbackDialog(Email, Title, "YOUR_PACKAGE_NAME");
                    rateDialog.RateFeedbackCompleted += RateDialog_RateFeedbackCompleted;
                    rateDialog.Show(page);
                }
                else if (Globals.IsWindows())
                {
                    Sound.Manager.StoreReview();
                }
            }
            catch (Exception ex)
            {
                Globals.Log("RateApp() Ex: " + ex.ToString());
            }
        }

        /// <summary>
        /// Subscribed when the Android dialog is shown; it takes no action on completion.
        /// </summary>
        static void RateDialog_RateFeedbackCompleted(object sender, RateFeedbackEventArgs e)
        {

        }
    }
}
