// Stand-in of the device (Mono.Android): Android.App.Activity, Application and services; Android.StandIn.Device creates them and makes their lifecycle calls on the UI thread.
using System;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Database;
using Android.OS;
using Android.StandIn;
using Android.Views;

namespace Android.App
{
	public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }
	public enum DialogFragmentStyle { Normal = 0, NoTitle = 1, NoFrame = 2, NoInput = 3 }

	[AttributeUsage(AttributeTargets.Class)]
	public class ActivityAttribute : Attribute
	{
		public bool MainLauncher { get; set; }
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public bool NoHistory { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
		public string Name { get; set; }
		public bool Exported { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ServiceAttribute : Attribute { public string Name { get; set; } public bool Exported { get; set; } public string Permission { get; set; } }

	public class Application : ContextWrapper
	{
		public Application() { }
		protected Application(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }
		// The app-wide context (the device's one Application object).
		public static Context Context { get { return Device.Application; } }
		public virtual void OnCreate() { }
		public virtual void OnLowMemory() { }
		public virtual void OnTerminate() { }
		public override Context ApplicationContext { get { return this; } }
	}

	internal enum ActivityState { Initialized, Created, Started, Resumed, Paused, Stopped, Destroyed }

	public class Activity : ContextThemeWrapper
	{
		Window window;
		internal ActivityState State;
		internal int RequestCode = -1;
		internal Activity Caller;
		internal Result ResultCode = Result.Canceled;
		internal Intent ResultData;

		public Activity() { }
		protected Activity(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

		public Intent Intent { get; set; }
		public Window Window { get { return window ?? (window = new Window(this)); } }
		public IWindowManager WindowManager { get { return Android.Views.WindowManager.Instance; } }
		public LayoutInflater LayoutInflater { get { return (LayoutInflater)GetSystemService(LayoutInflaterService); } }
		public View CurrentFocus { get { return Window.CurrentFocus; } }
		public bool IsFinishing { get; internal set; }
		public bool IsDestroyed { get { return State == ActivityState.Destroyed; } }
		public bool IsResumedState { get { return State == ActivityState.Resumed; } }
		public Application Application { get { return Device.Application; } }
		public string Title { get; set; }
		public ComponentName ComponentName { get { return new ComponentName(this, GetType()); } }
		public Activity Parent { get { return null; } }

		public View FindViewById(int id) { return Window.FindViewById(id); }
		public T FindViewById<T>(int id) where T : View { return Window.FindViewById<T>(id); }
		public virtual void SetContentView(int layoutResID) { SetContentView(LayoutInflater.Inflate(layoutResID, Window.DecorView, false), null); }
		public virtual void SetContentView(View view) { SetContentView(view, null); }
		public virtual void SetContentView(View view, ViewGroup.LayoutParams lp) { Window.SetContentView(view, lp ?? view.LayoutParameters ?? new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)); }
		public bool RequestWindowFeature(WindowFeatures featureId) { return Window.RequestFeature(featureId); }
		public void SetTitle(int resId) { Title = Resources.GetString(resId); }

		public void RunOnUiThread(Action action) { if (Looper.MainLooper.IsCurrentThread) action(); else Looper.MainLooper.Post(action); }
		public virtual void Finish() { Device.Finish(this); }
		public void SetResult(Result resultCode) { ResultCode = resultCode; }
		public void SetResult(Result resultCode, Intent data) { ResultCode = resultCode; ResultData = data; }
		public void StartActivityForResult(Intent intent, int requestCode) { Device.StartActivity(this, intent, requestCode); }
		public void StartActivityForResult(Type activityType, int requestCode) { StartActivityForResult(new Intent(this, activityType), requestCode); }
		public void StartActivity(Type activityType) { StartActivity(new Intent(this, activityType)); }
		public ICursor ManagedQuery(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) { return ContentResolver.Query(uri, projection, selection, selectionArgs, sortOrder); }

		public virtual void OnBackPressed() { Finish(); }
		/// <summary>
		/// The back key reaches OnBackPressed on key down here, and OnKeyUp does nothing; Android,
		/// on current targets, only starts tracking the key on key down and calls onBackPressed
		/// from onKeyUp.
		/// </summary>
		public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e) { if (keyCode == Keycode.Back) { OnBackPressed(); return true; } return false; }
		public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e) { return false; }
		public virtual void OnConfigurationChanged(Configuration newConfig) { }
		public virtual void OnLowMemory() { }
		public virtual void OnWindowFocusChanged(bool hasFocus) { }
		public virtual void OnAttachedToWindow() { }
		public virtual void OnDetachedFromWindow() { }

		/// <summary>
		/// These bodies are empty and a skipped base call goes unnoticed; Android's lifecycle
		/// methods do work of their own and throw SuperNotCalledException when an override does not
		/// call them.
		/// </summary>
		protected internal virtual void OnCreate(Bundle savedInstanceState) { }
		protected internal virtual void OnPostCreate(Bundle savedInstanceState) { }
		protected internal virtual void OnStart() { }
		protected internal virtual void OnRestart() { }
		protected internal virtual void OnResume() { }
		protected internal virtual void OnPostResume() { }
		protected internal virtual void OnPause() { }
		protected internal virtual void OnStop() { }
		protected internal virtual void OnDestroy() { }
		protected internal virtual void OnSaveInstanceState(Bundle outState) { }
		protected internal virtual void OnRestoreInstanceState(Bundle savedInstanceState) { }
		protected internal virtual void OnNewIntent(Intent intent) { }
		protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

		// The fragment machinery hooks in here (Support FragmentActivity); state is the activity's new state.
		internal virtual void DispatchState(ActivityState state) { }
		internal virtual bool HandleBackInternally() { return false; }
	}

	public enum StartCommandResult { StickyCompatibility = 0, Sticky = 1, NotSticky = 2, RedeliverIntent = 3 }
	[Flags] public enum StartCommandFlags { Redelivery = 1, Retry = 2 }

	public abstract class Service : ContextWrapper
	{
		protected Service() { }
		protected Service(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }
		public Application Application { get { return Device.Application; } }
		public virtual void OnCreate() { }
		public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) { return StartCommandResult.Sticky; }
		/// <summary>
		/// OnBind has a body returning null here; in Android and Mono.Android it is abstract, so
		/// every service must override it.
		/// </summary>
		public virtual IBinder OnBind(Intent intent) { return null; }
		public virtual void OnDestroy() { }
		public void StopSelf() { Device.StopService(this); }
		/// <summary>
		/// The start id is ignored and the service always stops; Android's stopSelf(int) stops only
		/// when the id is the latest start.
		/// </summary>
		public void StopSelf(int startId) { StopSelf(); }
	}

	// Handles each started intent in turn on a worker thread.
	public abstract class IntentService : Service
	{
		readonly object gate = new object();
		System.Threading.Tasks.Task last = System.Threading.Tasks.Task.CompletedTask;

		protected IntentService() { }
		protected IntentService(string name) { Name = name; }
		protected IntentService(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }
		public string Name { get; private set; }
		protected abstract void OnHandleIntent(Intent intent);
		public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			// Android's IntentService stops itself once its intents are handled, which nothing
			// here does; an exception from OnHandleIntent is caught and passed to
			// Device.ReportError instead of ending the process.
			lock (gate) last = last.ContinueWith(_ => { try { OnHandleIntent(intent); } catch (Exception e) { Device.ReportError(e); } });
			return StartCommandResult.NotSticky;
		}
		// Waits until the intents started so far are handled (for the host and tests).
		public void WaitIdle() { System.Threading.Tasks.Task t; lock (gate) t = last; t.Wait(); }
	}
}
