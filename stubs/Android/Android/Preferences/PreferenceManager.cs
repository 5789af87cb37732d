// Stand-in of the device (Mono.Android): Android.Preferences.PreferenceManager, the app's default shared preferences.
using Android.Content;

namespace Android.Preferences
{
	public static class PreferenceManager
	{
		public static ISharedPreferences GetDefaultSharedPreferences(Context context) { return context.GetSharedPreferences(context.PackageName + "_preferences", FileCreationMode.Private); }
	}
}
