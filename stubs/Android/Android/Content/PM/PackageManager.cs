// Stand-in of the device (Mono.Android): Android.Content.PM, the package manager of the one installed app.
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.Content.PM
{
	[Flags] public enum PackageInfoFlags { MetaData = 128, MatchDefaultOnly = 65536 }
	[Flags] public enum ConfigChanges { KeyboardHidden = 32, Orientation = 128, ScreenSize = 1024 }

	public class ApplicationInfo : Java.Lang.Object
	{
		public string PackageName { get; set; }
		public Bundle MetaData { get; set; }
		public string LoadLabel(PackageManager pm) { return pm.GetApplicationLabel(this); }
	}

	public class ResolveInfo : Java.Lang.Object { }

	public class PackageManager : Java.Lang.Object
	{
		public static readonly PackageManager Instance = new PackageManager();

		public ApplicationInfo GetApplicationInfo(string packageName, PackageInfoFlags flags)
		{
			return new ApplicationInfo { PackageName = packageName, MetaData = new Bundle(Android.StandIn.Device.MetaData) };
		}
		public string GetApplicationLabel(ApplicationInfo info) { return Android.StandIn.Device.ApplicationLabel; }
		// The stand-in device has a viewer for every implicit intent; what is started is recorded in Device.ExternalIntents.
		public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
		{
			var list = new List<ResolveInfo>();
			if (intent.Component == null && intent.Action != null) list.Add(new ResolveInfo());
			return list;
		}
	}
}
