// Stand-in for the Android API members that SolnoNix.Droid calls (Android.*, Java.*,
// Plugin.CurrentActivity, Facebook app events, the billing plugin's activity-result hook and the
// AppRater plugin's Android part). Assets, the media player and the crash-log folder work on real
// files; sounds, dialogs and app events are printed.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Content.Res;
using Android.OS;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public string Name { get; set; }
        public string Theme { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1
    }

    public class Application : Context
    {
        /// <summary>The application context, set when Android creates the application.</summary>
        public static Context Context { get; private set; }

        readonly List<IActivityLifecycleCallbacks> m_Callbacks = new List<IActivityLifecycleCallbacks>();

        public Application(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
            Context = this;
        }

        public virtual void OnCreate()
        {
        }

        public virtual void OnTerminate()
        {
        }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            m_Callbacks.Add(callback);
        }

        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            m_Callbacks.Remove(callback);
        }

        internal void Dispatch(Action<IActivityLifecycleCallbacks> call)
        {
            foreach (var callback in m_Callbacks.ToArray())
                call(callback);
        }

        /// <summary>The lifecycle steps the stand-in takes an activity through.</summary>
        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityStarted(Activity activity);
            void OnActivityResumed(Activity activity);
        }
    }

    /// <summary>
    /// Phone runs Create, Start and Resume the way Android launches an activity; the base
    /// OnCreate, OnStart and OnResume report to the application's lifecycle callbacks.
    /// </summary>
    public class Activity : Context
    {
        public Application Application { get; private set; }

        internal void Launch(Application application)
        {
            Application = application;
            OnCreate(null);
            OnStart();
            OnResume();
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
            Application.Dispatch(c => c.OnActivityCreated(this, savedInstanceState));
        }

        protected virtual void OnStart()
        {
            Application.Dispatch(c => c.OnActivityStarted(this));
        }

        protected virtual void OnResume()
        {
            Application.Dispatch(c => c.OnActivityResumed(this));
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        /// <summary>The back key: with nothing to go back to, the activity finishes and the app ends.</summary>
        public virtual void OnBackPressed()
        {
            Android.Phone.Quit();
        }
    }

    /// <summary>A dialog is printed and left open: nobody presses its buttons.</summary>
    public class AlertDialog
    {
        public class Builder
        {
            string m_Title, m_Message;

            public Builder(Context context)
            {
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => this;
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => this;

            public Builder SetMessage(string message)
            {
                m_Message = message;
                return this;
            }

            public Builder SetTitle(string title)
            {
                m_Title = title;
                return this;
            }

            public void Show()
            {
                Console.WriteLine("dialog: " + m_Title + " | " + m_Message);
            }
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.Content
{
    public class Context
    {
        public AssetManager Assets { get; } = new AssetManager();
    }

    public class Intent
    {
    }

    public class DialogClickEventArgs : EventArgs
    {
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024
    }
}

namespace Android.Content.Res
{
    /// <summary>The package's assets: SolnoNix.Droid's Assets folder, copied beside the program.</summary>
    public class AssetManager
    {
        /// <summary>Throws FileNotFoundException for a missing asset, as on a phone.</summary>
        public AssetFileDescriptor OpenFd(string fileName)
        {
            var path = Path.Combine(AppContext.BaseDirectory, "Assets", fileName);
            if (!File.Exists(path))
                throw new FileNotFoundException(fileName);
            return new AssetFileDescriptor(new Java.IO.FileDescriptor(fileName, path), new FileInfo(path).Length);
        }
    }

    public class AssetFileDescriptor
    {
        internal AssetFileDescriptor(Java.IO.FileDescriptor fd, long length)
        {
            FileDescriptor = fd;
            Length = length;
        }

        public Java.IO.FileDescriptor FileDescriptor { get; }
        public long StartOffset => 0;
        public long Length { get; }

        // The descriptor holds the asset's path and no open handle, so there is nothing to give back.
        public void Close()
        {
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception e)
        {
            Exception = e;
        }

        public Exception Exception { get; }
        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        /// <summary>Raised for an exception that nothing caught on the main thread; unhandled, the app dies.</summary>
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        internal static bool Raise(Exception e)
        {
            var args = new RaiseThrowableEventArgs(e);
            UnhandledExceptionRaiser?.Invoke(null, args);
            return args.Handled;
        }
    }
}

namespace Android.Util
{
    /// <summary>Logcat: the device's log, here standard error.</summary>
    public static class Log
    {
        public static int Error(string tag, string msg)
        {
            Console.Error.WriteLine("E/" + tag + ": " + msg);
            return 0;
        }
    }
}

namespace Android.Media
{
    /// <summary>
    /// Android's player states: PrepareAsync reads the data source and raises Prepared on the main
    /// loop; Start "plays" by printing the asset's name and raises Completion. Stop on a released
    /// player throws IllegalStateException, as Android's does; Release may be repeated.
    /// </summary>
    public class MediaPlayer
    {
        Java.IO.FileDescriptor m_Source;
        bool m_Released;

        public event EventHandler Prepared;
        public event EventHandler Completion;
        public event EventHandler Error;

        public void SetDataSource(Java.IO.FileDescriptor fd, long offset, long length)
        {
            Check();
            m_Source = fd;
        }

        public void PrepareAsync()
        {
            Check();
            var source = m_Source ?? throw new Java.Lang.IllegalStateException();
            Android.Phone.Post(() =>
            {
                try
                {
                    File.ReadAllBytes(source.Path);
                }
                catch (IOException)
                {
                    Error?.Invoke(this, EventArgs.Empty);
                    return;
                }
                Prepared?.Invoke(this, EventArgs.Empty);
            });
        }

        public void Start()
        {
            Check();
            Console.WriteLine("sound: " + m_Source.Name);
            Android.Phone.Post(() => Completion?.Invoke(this, EventArgs.Empty));
        }

        public void Stop()
        {
            Check();
        }

        public void Release()
        {
            m_Released = true;
        }

        void Check()
        {
            if (m_Released)
                throw new Java.Lang.IllegalStateException();
        }
    }
}

namespace Android.Views
{
    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3
    }

    public class MotionEvent
    {
        internal MotionEvent(MotionEventActions action)
        {
            Action = action;
        }

        public MotionEventActions Action { get; }
    }

    public class View
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        /// <summary>Android hands a touch to the view here, which passes it to OnTouchEvent.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            return OnTouchEvent(e);
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            return false;
        }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context)
        {
        }
    }
}

namespace Android.Widget
{
    /// <summary>MainActivity names this namespace; nothing in it is used.</summary>
    static class Unused
    {
    }
}

namespace Android.Graphics.Drawables
{
    /// <summary>MainActivity names this namespace; nothing in it is used.</summary>
    static class Unused
    {
    }
}

namespace Java.IO
{
    public class FileDescriptor
    {
        internal FileDescriptor(string name, string path)
        {
            Name = name;
            Path = path;
        }

        internal string Name { get; }
        internal string Path { get; }
    }
}

namespace Java.Lang
{
    public class IllegalStateException : System.Exception
    {
    }
}

namespace Java.Util
{
    public class Currency
    {
        Currency(string code)
        {
            CurrencyCode = code;
        }

        public string CurrencyCode { get; }

        public static Currency GetInstance(string currencyCode)
        {
            return new Currency(currencyCode);
        }
    }
}

namespace Java.Math
{
    public class BigDecimal
    {
        readonly decimal m_Value;

        public BigDecimal(int value)
        {
            m_Value = value;
        }

        public override string ToString()
        {
            return m_Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}

namespace Plugin.CurrentActivity
{
    public class CrossCurrentActivity
    {
        public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();

        public Android.App.Activity Activity { get; set; }
    }
}

namespace Xamarin.Facebook.AppEvents
{
    /// <summary>Facebook's app events: each event is printed.</summary>
    public class AppEventsLogger
    {
        public static void ActivateApp(Android.App.Application application)
        {
            Console.WriteLine("app event: activate app");
        }

        public static AppEventsLogger NewLogger(Context context)
        {
            return new AppEventsLogger();
        }

        public void LogEvent(string eventName, double valueToSum)
        {
            Console.WriteLine("app event: " + eventName + " " + valueToSum);
        }

        public void LogPurchase(Java.Math.BigDecimal purchaseAmount, Java.Util.Currency currency)
        {
            Console.WriteLine("app event: purchase " + purchaseAmount + " " + currency.CurrencyCode);
        }
    }
}

namespace Plugin.InAppBilling
{
    public static class InAppBillingImplementation
    {
        /// <summary>
        /// The billing stand-in (stubs/Plugins) answers each purchase at once and opens no store
        /// activity, so no purchase waits for a result here.
        /// </summary>
        public static void HandleActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
        {
        }
    }
}

namespace FrazzApps.Xamarin.AppRater.Android
{
    /// <summary>The AppRater plugin's Android part: Init only ties the dialog to the activity.</summary>
    public static class AppRater
    {
        public static void Init()
        {
        }
    }
}
