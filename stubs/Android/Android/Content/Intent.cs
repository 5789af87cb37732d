// Stand-in of the device (Mono.Android): Android.Content.Intent, an action or a component with extras and flags.
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.Content
{
	[Flags]
	public enum ActivityFlags
	{
		NoHistory = 0x40000000, NewTask = 0x10000000, ClearTop = 0x04000000, ReorderToFront = 0x00020000
	}

	public class Intent : Java.Lang.Object, IParcelable
	{
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string CategoryLauncher = "android.intent.category.LAUNCHER";
		public const string ExtraSubject = "android.intent.extra.SUBJECT";
		public const string ExtraText = "android.intent.extra.TEXT";
		public const string ExtraTitle = "android.intent.extra.TITLE";
		public const string ExtraIntent = "android.intent.extra.INTENT";
		public const string ExtraStream = "android.intent.extra.STREAM";

		Bundle extras;
		readonly List<string> categories = new List<string>();

		public Intent() { }
		public Intent(string action) { Action = action; }
		public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
		public Intent(Context context, Type type) { Component = new ComponentName(context, type); }
		/// <summary>
		/// The package is not copied here, unlike Android's copy constructor.
		/// </summary>
		public Intent(Intent other)
		{
			Action = other.Action; Data = other.Data; Type = other.Type; Flags = other.Flags; Component = other.Component;
			if (other.extras != null) extras = new Bundle(other.extras);
			categories.AddRange(other.categories);
		}

		public string Action { get; set; }
		public Android.Net.Uri Data { get; set; }
		public string Type { get; set; }
		public ActivityFlags Flags { get; set; }
		public ComponentName Component { get; set; }
		public string Package { get; set; }
		public ICollection<string> Categories { get { return categories; } }
		public Bundle Extras { get { return extras != null ? new Bundle(extras) : null; } }
		Bundle Put() { return extras ?? (extras = new Bundle()); }

		/// <summary>
		/// Data is kept here, whereas Android's setType clears any data set before.
		/// </summary>
		public Intent SetType(string type) { Type = type; return this; }
		public Intent SetPackage(string packageName) { Package = packageName; return this; }
		public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
		public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
		public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
		public Intent AddCategory(string category) { categories.Add(category); return this; }
		public Intent SetClass(Context context, Type type) { Component = new ComponentName(context, type); return this; }

		public Intent PutExtra(string key, string value) { Put().PutString(key, value); return this; }
		public Intent PutExtra(string key, int value) { Put().PutInt(key, value); return this; }
		public Intent PutExtra(string key, long value) { Put().PutLong(key, value); return this; }
		public Intent PutExtra(string key, bool value) { Put().PutBoolean(key, value); return this; }
		public Intent PutExtra(string key, Bundle value) { Put().PutBundle(key, value); return this; }
		public Intent PutExtra(string key, IParcelable value) { Put().PutParcelable(key, value); return this; }


		public string GetStringExtra(string key) { return extras != null ? extras.GetString(key) : null; }
		public long GetLongExtra(string key, long defaultValue) { return extras != null ? extras.GetLong(key, defaultValue) : defaultValue; }
		public Java.Lang.Object GetParcelableExtra(string key) { return extras != null ? extras.Get(key) : null; }

		public static Intent CreateChooser(Intent target, string title)
		{
			var chooser = new Intent(ActionChooser);
			chooser.PutExtra(ExtraIntent, target);
			chooser.PutExtra(ExtraTitle, title);
			return chooser;
		}

		public override string ToString()
		{
			return "Intent { " + (Action != null ? "act=" + Action + " " : "") + (Data != null ? "dat=" + Data + " " : "") + (Type != null ? "typ=" + Type + " " : "")
				+ (Component != null ? "cmp=" + Component.ClassName + " " : "") + (extras != null ? "(has extras) " : "") + "}";
		}
	}
}
