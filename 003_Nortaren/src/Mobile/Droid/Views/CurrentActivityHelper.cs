/*
 * Global static slots for a current Activity and a back stack counter; nothing here updates them.
 */
using Android.App;
using Android.Content;
using Android.Hardware;
using Android.OS;

namespace Nortaren.Mobile.Droid.Views
{
	public static class CurrentActivityHelper 
	{
		public static Activity Current {get;set;}

		public static int backStackCounter = 0;
	}
}
