/*
 * Makes a navigation stack over MainPage the app's root page and stores that same page in
 * PageHandler.MainPage.
 */
using Xamarin.Forms;

namespace SolnoNix
{
	public partial class App : Application
	{
		public App ()
		{
			InitializeComponent();

            this.MainPage = new NavigationPage(new MainPage());
            PageHandler.MainPage = this.MainPage;
        }

		protected override void OnStart ()
		{
		}

		protected override void OnSleep ()
		{
		}

		protected override void OnResume ()
		{
		}
	}
}
