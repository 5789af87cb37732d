// Stand-in for MvvmCross 3 (Droid side): CrossCore.Droid pieces — the Java wrapper of adapter items, the tracker of
// the top activity (fed by the Mvx activities' lifecycle), and the main-thread dispatcher on the device's UI looper.
using System;
using Android.App;
using Android.OS;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Platform;

namespace Cirrious.CrossCore.Droid
{
	public class MvxJavaContainer : Java.Lang.Object
	{
		public MvxJavaContainer(object theObject)
		{
			Object = theObject;
		}

		public object Object { get; private set; }
	}
}

namespace Cirrious.CrossCore.Droid.Platform
{
	public interface IMvxAndroidCurrentTopActivity
	{
		Activity Activity { get; }
	}

	// The activity last created or resumed, until it is destroyed.
	public class MvxAndroidCurrentTopActivity : IMvxAndroidCurrentTopActivity
	{
		private readonly object sync = new object();
		private WeakReference<Activity> current;

		public Activity Activity
		{
			get
			{
				Activity activity = null;
				lock (sync)
					if (current != null)
						current.TryGetTarget(out activity);
				return activity;
			}
		}

		public void OnCreatedOrResumed(Activity activity)
		{
			lock (sync)
				current = new WeakReference<Activity>(activity);
		}

		public void OnDestroyed(Activity activity)
		{
			lock (sync)
				if (Activity == activity)
					current = null;
		}
	}

	// Runs actions on the UI thread: inline when already on it, else posted. Exceptions are traced, not thrown.
	public class MvxAndroidMainThreadDispatcher : IMvxMainThreadDispatcher
	{
		public bool RequestMainThreadAction(Action action)
		{
			if (Looper.MainLooper.IsCurrentThread)
				Run(action);
			else
				new Handler(Looper.MainLooper).Post(() => Run(action));
			return true;
		}

		private static void Run(Action action)
		{
			try
			{
				action();
			}
			catch (Exception exception)
			{
				MvxTrace.Error("Exception on the UI thread: {0}", exception);
			}
		}
	}
}

namespace Cirrious.CrossCore.Droid.Views
{
	internal static class NamespaceMarker
	{
	}
}
