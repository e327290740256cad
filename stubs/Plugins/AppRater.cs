// Replacement for FrazzApps' AppRater rating dialog: it asks through the page's DisplayAlert and
// raises RateFeedbackCompleted with the answer.
using System;
using Xamarin.Forms;

namespace FrazzApps.Xamarin.AppRater
{
    public class RateFeedbackEventArgs : EventArgs
    {
        public bool Rated { get; set; }
    }

    public class RateFeedbackDialog
    {
        readonly string m_Title;

        public RateFeedbackDialog(string email, string title, string package)
        {
            m_Title = title;
        }

        public event EventHandler<RateFeedbackEventArgs> RateFeedbackCompleted;

        public async void Show(Page page)
        {
            var rated = await page.DisplayAlert(m_Title, "Do you enjoy " + m_Title + "? Rate it in the store.", "Rate", "Not now");
            RateFeedbackCompleted?.Invoke(this, new RateFeedbackEventArgs { Rated = rated });
        }
    }
}
