/*
 * Registers itself for activity lifecycle callbacks and keeps CrossCurrentActivity pointing at the
 * most recently created, started or resumed activity. Plugins that need the current activity can
 * read it from there. The other callbacks do nothing.
 */
using System;

using Android.App;
using Android.Runtime;
using Android.OS;
using Plugin.CurrentActivity;

namespace SolnoNix.Droid
{
    //You can specify additional application information in this attribute
    [Application]
    public class MainApplication : Application, Application.IActivityLifecycleCallbacks
    {
        /// <summary>
        /// The Android runtime uses this handle-based constructor to create the managed wrapper for
        /// the application.
        /// </summary>
        public MainApplication(IntPtr handle, JniHandleOwnership transer)
          :base(handle, transer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            // Registered before any activity is created, so the first activity is recorded too.
            RegisterActivityLifecycleCallbacks(this);
        }

        public override void OnTerminate()
        {
            base.OnTerminate();
            // Android does not call OnTerminate on production devices, so this unregistering may
            // never run.
            UnregisterActivityLifecycleCallbacks(this);
        }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityDestroyed(Activity activity)
        {
        }

        public void OnActivityPaused(Activity activity)
        {
        }

        public void OnActivityResumed(Activity activity)
        {
            // Updated on resume too, so the reference follows whichever activity comes back to the
            // front.
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        public void OnActivityStarted(Activity activity)
        {
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityStopped(Activity activity)
        {
        }

    }
}
