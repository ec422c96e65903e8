using System;

using Android.App;
using Android.OS;
using Akavache;
using Plugin.CurrentActivity;
using Zalraria.ViewModels.Base;

namespace Zalraria.Droid
{
    #if DEBUG
    [Application(Debuggable=true)]
    #else
    [Application(Debuggable=false)]
    #endif
    public class MainApplication : Android.App.Application, Application.IActivityLifecycleCallbacks
    {
        public MainApplication(IntPtr handle, Android.Runtime.JniHandleOwnership transer)
          :base(handle, transer)
        { 
        }

        public override void OnCreate()
        {
            base.OnCreate();
			CrossCurrentActivity.Current.Init(this);
			RegisterActivityLifecycleCallbacks(this);
		}

        public override void OnTerminate()
        {
			base.OnTerminate();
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
