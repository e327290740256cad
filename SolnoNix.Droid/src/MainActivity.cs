/*
 * Hosts the Xamarin.Forms app on Android. On creation it sets up Forms, app rating and Facebook
 * app events, and subscribes to DeviceSpecificClass's static events so that shared-code purchase
 * and event calls become Facebook logs. It hooks three sources of unhandled exceptions, and each
 * writes the error to Fatal.log, which DeviceSpecificClass later reads and deletes. Activity
 * results are handed on to the in-app billing plugin.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Android.Content;
using Android.Views;

using Java.Util;
using Xamarin.Forms;
using Android.Graphics.Drawables;
using SolnoNix;
using SolnoNix.Droid;
using System.Diagnostics;

namespace SolnoNix.Droid
{
    /// <summary>
    /// Declaring ScreenSize and Orientation in ConfigurationChanges makes the activity handle
    /// rotation itself rather than being destroyed and recreated. MainLauncher is false, so this
    /// activity is not the launcher entry.
    /// </summary>
    [Activity(Label = "SolnoNix", MainLauncher = false, Icon = "@drawable/ic_launcher", Name = "com.SolnoNix.DrinkingGame.MainActivity", Theme = "@style/MainTheme", ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            // Set before base.OnCreate because FormsAppCompatActivity reads these layouts while it
            // is being created.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(bundle);

            global::Xamarin.Forms.Forms.Init(this, bundle);

            // app rating
            try
            {
                // Failures are swallowed so that app rating or analytics can't stop the app from
                // starting.
                FrazzApps.Xamarin.AppRater.Android.AppRater.Init();
            }
            catch (System.Exception ex)
            {
            }

            try
            {
                Xamarin.Facebook.AppEvents.AppEventsLogger.ActivateApp(this.Application);
            }
            catch
            {
            }
            // These subscribe to static events, so the handlers stay attached to them apart from
            // this activity's lifetime.
            DeviceSpecificClass.LogInApp += HandleInApp;
            DeviceSpecificClass.RealCustomEv += HandleCustomEv;

            // setup for error reporting of unhandled exception
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            // Exceptions from tasks that nobody observed.
            TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;
            // Exceptions raised through the Android runtime. The three hooks all end in
            // LogUnhandledException.
            AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironmentOnUnhandledException;

            // Runs last, so all handlers are in place before any shared App code runs.
            LoadApplication(new SolnoNix.App());
        }

        void HandleCustomEv(object sender, DeviceSpecificClass.LogCustomArgs e)
        {
            try
            {
                // Code 1 logs an add-to-cart event with a value of 30. Code 2 logs a
                // level-achieved event with a value of 5. Any other code is ignored.
                switch (e.Ev)
                {
                    case 1: // in app clicked
                        Xamarin.Facebook.AppEvents.AppEventsLogger logger = Xamarin.Facebook.AppEvents.AppEventsLogger.NewLogger(this);
                        logger.LogEvent("fb_mobile_add_to_cart", 30);
                        break;
                    case 2: // level achieved
                        Xamarin.Facebook.AppEvents.AppEventsLogger logger2 = Xamarin.Facebook.AppEvents.AppEventsLogger.NewLogger(this);
                        logger2.LogEvent("fb_mobile_level_achieved", 5);
                        break;
                    default:
                        break;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Logs a purchase of a fixed 30 SEK, whatever item was bought, because the event carries
        /// no details.
        /// </summary>
        void HandleInApp(object sender, System.EventArgs e)
        {
            try
            {
                // log in-app purchase
                Xamarin.Facebook.AppEvents.AppEventsLogger logger = Xamarin.Facebook.AppEvents.AppEventsLogger.NewLogger(this);
                Java.Util.Currency currency = Java.Util.Currency.GetInstance("SEK");
                int price = 30;
                logger.LogPurchase(new Java.Math.BigDecimal(price), currency);
            }
            catch (System.Exception e2)
            {
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // After the base handling, every activity result is handed to the billing plugin
            // whatever its request code is.
            Plugin.InAppBilling.InAppBillingImplementation.HandleActivityResult(requestCode, resultCode, data);
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        /// <summary>
        /// Each handler wraps the original exception in one whose message names its source, so the
        /// log shows which hook caught it.
        /// </summary>
        void AndroidEnvironmentOnUnhandledException(object sender, RaiseThrowableEventArgs e)
        {
            LogUnhandledException(new Exception("AndroidEnvironmentOnUnhandledException", e.Exception));
        }

        static void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
        {
            LogUnhandledException(new Exception("TaskSchedulerOnUnobservedTaskException", unobservedTaskExceptionEventArgs.Exception));
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            // When ExceptionObject is not an Exception, the cast yields null and the log records
            // the source name only.
            LogUnhandledException(new Exception("CurrentDomain_UnhandledException", unhandledExceptionEventArgs.ExceptionObject as Exception));
        }

        /// <summary>
        /// WriteAllText replaces the file, so Fatal.log holds only the latest crash. It also goes
        /// to the Android log under the tag "Crash Report". Errors are swallowed, because this runs
        /// while the app is already failing.
        /// </summary>
        internal static void LogUnhandledException(Exception exception)
        {
            try
            {
                const string errorFileName = "Fatal.log";
                var libraryPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal); // Documents folder
                var errorFilePath = Path.Combine(libraryPath, errorFileName);
                var errorMessage = String.Format("Time: {0}\r\nError: Unhandled Exception\r\n{1}", DateTime.Now, exception);
                File.WriteAllText(errorFilePath, errorMessage);
                // log it         
                Log.Error("Crash Report", errorMessage);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Calls to this method are compiled out unless DEBUG is defined. Choosing Clear deletes
        /// the log, and Close leaves it in place.
        /// </summary>
        [Conditional("DEBUG")]
        void DisplayCrashReport()
        {
            try
            {
                const string errorFilename = "Fatal.log";
                var libraryPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal); // Documents folder
                var errorFilePath = System.IO.Path.Combine(libraryPath, errorFilename);

                if (!System.IO.File.Exists(errorFilePath))
                {
                    return;
                }

                var errorText = System.IO.File.ReadAllText(errorFilePath);
                new AlertDialog.Builder(this)
                    .SetPositiveButton("Clear", (sender, args) =>
                    {
                        System.IO.File.Delete(errorFilePath);
                    })
                    .SetNegativeButton("Close", (sender, args) =>
                    {
                        // User pressed no 
                    })
                    .SetMessage(errorText)
                    .SetTitle("Crash Report")
                    .Show();
            }
            catch (System.Exception ex)
            {
            }
        }
    }
}
