// Stand-in of the device (Mono.Android): Android.Content.PM, the package manager of the one installed app.
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.Content.PM
{
	[Flags] public enum PackageInfoFlags { MetaData = 128, MatchDefaultOnly = 65536, Activities = 1 }
	[Flags] public enum ConfigChanges { Mcc = 1, Mnc = 2, Locale = 4, Touchscreen = 8, Keyboard = 16, KeyboardHidden = 32, Navigation = 64, Orientation = 128, ScreenLayout = 256, UiMode = 512, ScreenSize = 1024, SmallestScreenSize = 2048 }
	public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, Sensor = 4 }
	public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

	public class ApplicationInfo : Java.Lang.Object
	{
		public string PackageName { get; set; }
		public Bundle MetaData { get; set; }
		public string LoadLabel(PackageManager pm) { return pm.GetApplicationLabel(this); }
	}

	public class PackageInfo : Java.Lang.Object
	{
		public string PackageName { get; set; }
		public string VersionName { get; set; }
		public int VersionCode { get; set; }
	}

	public class ResolveInfo : Java.Lang.Object
	{
		public string Label { get; set; }
	}

	public class PackageManager : Java.Lang.Object
	{
		public static readonly PackageManager Instance = new PackageManager();

		public ApplicationInfo GetApplicationInfo(string packageName, PackageInfoFlags flags)
		{
			return new ApplicationInfo { PackageName = packageName, MetaData = new Bundle(Android.StandIn.Device.MetaData) };
		}
		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
		{
			return new PackageInfo { PackageName = packageName, VersionName = Android.StandIn.Device.VersionName, VersionCode = Android.StandIn.Device.VersionCode };
		}
		public string GetApplicationLabel(ApplicationInfo info) { return Android.StandIn.Device.ApplicationLabel; }
		// The stand-in device has a viewer for every implicit intent; what is started is recorded in Device.ExternalIntents.
		public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
		{
			var list = new List<ResolveInfo>();
			if (intent.Component == null && intent.Action != null) list.Add(new ResolveInfo { Label = "Stand-in viewer" });
			return list;
		}
	}
}
