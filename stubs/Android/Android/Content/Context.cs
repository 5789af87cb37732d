// Stand-in of the device (Mono.Android): Android.Content.Context and ContextWrapper; system services, activities, services and broadcasts go through Android.StandIn.Device.
using System;
using Android.Content.PM;
using Android.Content.Res;
using Android.StandIn;
using Android.Util;

namespace Android.Content
{
	public enum FileCreationMode { Private = 0, Append = 32768 }

	public abstract class Context : Java.Lang.Object
	{
		public const string LayoutInflaterService = "layout_inflater";
		public const string InputMethodService = "input_method";
		public const string NotificationService = "notification";
		public const string DownloadService = "download";
		public const string AlarmService = "alarm";

		Android.Views.LayoutInflater inflater;

		protected Context() { }
		protected Context(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

		/// <summary>
		/// Android gives the app's own resources here, while Resources.System holds only system
		/// resources; in this stub both are the same object.
		/// </summary>
		public virtual Resources Resources { get { return Resources.System; } }
		public virtual AssetManager Assets { get { return AssetManager.Instance; } }
		public virtual Context ApplicationContext { get { return Android.App.Application.Context; } }
		public virtual ApplicationInfo ApplicationInfo { get { return PackageManager.GetApplicationInfo(PackageName, 0); } }
		public virtual PackageManager PackageManager { get { return PackageManager.Instance; } }
		public virtual string PackageName { get { return Device.PackageName; } }
		public virtual ContentResolver ContentResolver { get { return ContentResolver.Instance; } }
		public virtual Java.IO.File FilesDir { get { return Device.DataDir("files"); } }
		public virtual Java.IO.File CacheDir { get { return Device.DataDir("cache"); } }

		public virtual Java.Lang.Object GetSystemService(string name)
		{
			if (name == LayoutInflaterService) return inflater ?? (inflater = new Android.Views.LayoutInflater(this));
			return Device.SystemService(name);
		}

		public string GetString(int resId) { return Resources.GetString(resId); }

		public TypedArray ObtainStyledAttributes(IAttributeSet attrs, int[] styleable) { return new TypedArray(this, attrs, styleable); }
		public TypedArray ObtainStyledAttributes(IAttributeSet attrs, int[] styleable, int defStyleAttr, int defStyleRes) { return new TypedArray(this, attrs, styleable); }

		public virtual void StartActivity(Intent intent) { Device.StartActivity(this, intent, -1); }
		public virtual ComponentName StartService(Intent intent) { Device.StartService(this, intent); return intent.Component; }
		public virtual void SendBroadcast(Intent intent) { Device.SendBroadcast(this, intent); }
		/// <summary>
		/// Always returns null here, where Android returns the current sticky broadcast that
		/// matches the filter, if there is one.
		/// </summary>
		public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) { Device.RegisterReceiver(this, receiver, filter); return null; }
		public virtual void UnregisterReceiver(BroadcastReceiver receiver) { Device.UnregisterReceiver(receiver); }
		public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) { return SharedPreferences.Open(name); }
	}

	public class ContextWrapper : Context
	{
		public ContextWrapper() { }
		public ContextWrapper(Context baseContext) { BaseContext = baseContext; }
		protected ContextWrapper(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }
		public Context BaseContext { get; private set; }
	}

	public class ComponentName : Java.Lang.Object
	{
		public ComponentName(Context context, Type type) { Type = type; PackageName = context != null ? context.PackageName : Device.PackageName; }
		public ComponentName(string packageName, string className) { PackageName = packageName; ClassName = className; }
		public Type Type { get; private set; }
		public string PackageName { get; private set; }
		string className;
		public string ClassName { get { return className ?? (Type != null ? Type.FullName : null); } private set { className = value; } }
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		protected BroadcastReceiver() { }
		protected BroadcastReceiver(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }
		public abstract void OnReceive(Context context, Intent intent);
		public Android.App.Result ResultCode { get; set; }
		public string ResultData { get; set; }
		/// <summary>
		/// Does nothing here; on Android it stops an ordered broadcast from reaching the receivers
		/// after this one.
		/// </summary>
		public void AbortBroadcast() { }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class BroadcastReceiverAttribute : Attribute
	{
		public bool Enabled { get; set; } = true;
		public bool Exported { get; set; }
		public string Name { get; set; }
		public string Permission { get; set; }
		public string Label { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) { Actions = actions; }
		public string[] Actions { get; private set; }
		public string[] Categories { get; set; }
		public string DataScheme { get; set; }
		public string DataHost { get; set; }
		public string DataMimeType { get; set; }
		public int Priority { get; set; }
		public string Label { get; set; }
		public string Icon { get; set; }
	}

	public class IntentFilter : Java.Lang.Object
	{
		readonly System.Collections.Generic.List<string> actions = new System.Collections.Generic.List<string>();
		public IntentFilter() { }
		public IntentFilter(string action) { actions.Add(action); }
		public void AddAction(string action) { actions.Add(action); }
		/// <summary>
		/// The category is dropped here, whereas Android keeps it and requires it when matching
		/// intents.
		/// </summary>
		public void AddCategory(string category) { }
		public bool HasAction(string action) { return actions.Contains(action); }
		public int Priority { get; set; }
	}

	public interface IDialogInterface { void Cancel(); void Dismiss(); }
	public interface IDialogInterfaceOnKeyListener { bool OnKey(IDialogInterface dialog, Android.Views.Keycode keyCode, Android.Views.KeyEvent e); }
	public interface IDialogInterfaceOnCancelListener { void OnCancel(IDialogInterface dialog); }
	public interface IDialogInterfaceOnDismissListener { void OnDismiss(IDialogInterface dialog); }
	public interface IDialogInterfaceOnClickListener { void OnClick(IDialogInterface dialog, int which); }

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which) { Which = which; }
		public int Which { get; private set; }
	}

	public enum DialogButtonType { Positive = -1, Negative = -2, Neutral = -3 }
}
