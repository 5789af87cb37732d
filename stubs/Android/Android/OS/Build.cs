// Stand-in of the device (Mono.Android): Android.OS.Build, the device's make and version.
namespace Android.OS
{
	public enum BuildVersionCodes { Base = 1, Froyo = 8, Gingerbread = 9, Honeycomb = 11, HoneycombMr1 = 12, HoneycombMr2 = 13, IceCreamSandwich = 14, JellyBean = 16, Kitkat = 19, Lollipop = 21 }

	public static class Build
	{
		/// <summary>
		/// These values are fixed here, unlike the device, where they describe its actual build.
		/// </summary>
		public static string Manufacturer = "Stand-in";
		public static string Model = "Stand-in device";
		public static string Brand = "stand-in";
		public static string Device = "stand-in";
		public static string Product = "stand-in";
		public static string Serial = "0000";
		public static class VERSION
		{
			public static BuildVersionCodes SdkInt = BuildVersionCodes.Kitkat;
			public static string Release = "4.4";
			public static string Sdk = "19";
		}
	}
}
