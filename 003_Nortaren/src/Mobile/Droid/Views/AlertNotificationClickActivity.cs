/*
 * Handles a notification tap. If the launching intent carries a "URL" extra, it is opened through
 * ApplicationUriHelper. Both branches finish the activity at once, and NoHistory keeps it out of
 * the back stack.
 */
using Android.App;
using Android.OS;
using Android.Util;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.WebBrowser;
using Nortaren.ViewModels.Helpers;

namespace Nortaren.Mobile.Droid.Views
{
	[Activity(NoHistory=true)]
	public class AlertNotificationClickActivity: Activity
	{		
		protected override void OnCreate (Bundle savedInstanceState)
		{			
			if (Intent.Extras != null && Intent.Extras.ContainsKey ("URL")) {
				var url = Intent.GetStringExtra ("URL");					
				ApplicationUriHelper.OpenApplicationUrl(url, null, true);
				Finish ();
			}
			else 
			{
				Finish ();
			}
			base.OnCreate (savedInstanceState);

		}
	}
}
