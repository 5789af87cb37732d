// Stand-in for MvvmCross 3 (Droid side): the activities. MvxSplashScreenActivity shows its layout, runs the app's
// Setup off the UI thread (once per process), then starts the app through IMvxAppStart on the UI thread.
// MvxFragmentActivity makes sure setup has run, loads its view model (from the request in its Intent, else the view
// model its [MvxViewFor] names) and inflates SetContentView layouts with bindings to it. Both keep the top-activity
// tracker up to date; activity results go to the IMvxIntentResultSink.
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Droid.Platform;
using Cirrious.CrossCore.Exceptions;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Cirrious.MvvmCross.Droid.Platform;
using Cirrious.MvvmCross.Droid.Views;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;

namespace Cirrious.MvvmCross.Droid.Views
{
	public class MvxIntentResultEventArgs : EventArgs
	{
		public MvxIntentResultEventArgs(int requestCode, Android.App.Result resultCode, Intent data)
		{
			RequestCode = requestCode;
			ResultCode = resultCode;
			Data = data;
		}

		public int RequestCode { get; private set; }
		public Android.App.Result ResultCode { get; private set; }
		public Intent Data { get; private set; }
	}

	public interface IMvxIntentResultSink
	{
		void OnResult(MvxIntentResultEventArgs result);
	}

	public interface IMvxIntentResultSource
	{
		event EventHandler<MvxIntentResultEventArgs> Result;
	}

	public class MvxIntentResultSink : IMvxIntentResultSink, IMvxIntentResultSource
	{
		public event EventHandler<MvxIntentResultEventArgs> Result;

		public void OnResult(MvxIntentResultEventArgs result)
		{
			var handler = Result;
			if (handler != null)
				handler(this, result);
		}
	}

	internal static class MvxActivityTracking
	{
		public static void Top(Activity activity)
		{
			MvxAndroidCurrentTopActivity top;
			if (Mvx.TryResolve(out top))
				top.OnCreatedOrResumed(activity);
		}

		public static void Destroyed(Activity activity)
		{
			MvxAndroidCurrentTopActivity top;
			if (Mvx.TryResolve(out top))
				top.OnDestroyed(activity);
		}
	}

	/// <summary>
	/// Derives from a plain Activity, not from MvxActivity as the MvvmCross splash screen does, so
	/// this stub has no binding context or view model of its own.
	/// </summary>
	public abstract class MvxSplashScreenActivity : Activity
	{
		private readonly int resourceId;

		protected MvxSplashScreenActivity(int resourceId)
		{
			this.resourceId = resourceId;
		}

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			// The layout is set at once and on every create. The MvvmCross splash screen instead
			// sets it only once its view model is set, and skips it when it was built without a
			// layout.
			SetContentView(resourceId);
			if (MvxAndroidSetupSingleton.IsInitialized)
			{
				MvxActivityTracking.Top(this);
				TriggerFirstNavigate();
				return;
			}
			var appAssembly = GetType().Assembly;
			Task.Run(() =>
			{
				try
				{
					MvxAndroidSetupSingleton.EnsureInitialized(ApplicationContext, appAssembly);
				}
				catch (Exception exception)
				{
					RunOnUiThread(() => { throw new MvxException("Setup failed: " + exception); });
					return;
				}
				RunOnUiThread(() =>
				{
					MvxActivityTracking.Top(this);
					TriggerFirstNavigate();
				});
			});
		}

		protected virtual void TriggerFirstNavigate()
		{
			Mvx.Resolve<IMvxAppStart>().Start();
		}

		protected override void OnResume()
		{
			base.OnResume();
			MvxActivityTracking.Top(this);
		}

		protected override void OnDestroy()
		{
			MvxActivityTracking.Destroyed(this);
			base.OnDestroy();
		}
	}
}

namespace Cirrious.MvvmCross.Droid.Fragging
{
	public class MvxFragmentActivity : FragmentActivity, IMvxView, IMvxBindingContextOwner, IMvxLayoutInflater
	{
		public MvxFragmentActivity()
		{
			BindingContext = new MvxAndroidBindingContext(this, this);
		}

		public IMvxBindingContext BindingContext { get; set; }

		public object DataContext
		{
			get { return BindingContext.DataContext; }
			set { BindingContext.DataContext = value; }
		}

		public IMvxViewModel ViewModel
		{
			get { return DataContext as IMvxViewModel; }
			set { DataContext = value; }
		}

		protected override void OnCreate(Bundle bundle)
		{
			MvxAndroidSetupSingleton.EnsureInitialized(ApplicationContext, GetType().Assembly);
			MvxActivityTracking.Top(this);
			base.OnCreate(bundle);
			if (ViewModel == null)
				ViewModel = LoadViewModel();
		}

		// The request in the Intent, else a request without parameters for the view model this view is for.
		protected virtual IMvxViewModel LoadViewModel()
		{
			var request = MvxAndroidViewModelRequest.Read(Intent);
			if (request == null)
			{
				var attribute = (MvxViewForAttribute)Attribute.GetCustomAttribute(GetType(), typeof(MvxViewForAttribute));
				if (attribute == null)
					return null;
				request = new MvxViewModelRequest(attribute.ViewModel, null, null, null);
			}
			return Mvx.Resolve<IMvxViewModelLoader>().LoadViewModel(request, null);
		}

		public override void SetContentView(int layoutResId)
		{
			SetContentView(this.BindingInflate(layoutResId, null));
		}

		protected override void OnResume()
		{
			base.OnResume();
			MvxActivityTracking.Top(this);
		}

		protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
		{
			IMvxIntentResultSink sink;
			if (Mvx.TryResolve(out sink))
				sink.OnResult(new MvxIntentResultEventArgs(requestCode, resultCode, data));
			base.OnActivityResult(requestCode, resultCode, data);
		}

		protected override void OnDestroy()
		{
			MvxActivityTracking.Destroyed(this);
			BindingContext.ClearAllBindings();
			base.OnDestroy();
		}
	}
}
