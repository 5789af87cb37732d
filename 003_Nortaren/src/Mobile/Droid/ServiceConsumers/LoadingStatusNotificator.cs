/*
 * Mirrors IInternetActivityService in the status bar: ActivityShown posts a loading notification
 * and ActivityHidden removes it. Both use notification id 1, so repeated shows replace the same
 * entry and a single hide clears it.
 */
using Android.App;
using Android.Content;
using Cirrious.CrossCore;
using Nortaren.ApplicationObjects;
using Nortaren.Mobile.Droid.Localization;
using System;
using Android.Content.PM;

namespace Nortaren.Mobile.Droid.ServiceConsumers
{
	public class LoadingStatusNotificator
	{
		private Context context;
		private NotificationManager notifer;

		public LoadingStatusNotificator (Context applicationContext)
		{
			context = applicationContext;
			var source = Mvx.Resolve<IInternetActivityService> ();
			source.ActivityShown += Source_ActivityShown;
			source.ActivityHidden += Source_ActivityHidden;
			notifer = (NotificationManager)context.GetSystemService (Context.NotificationService);			
		}

		private void Source_ActivityShown (object sender, EventArgs e)
		{			
			var notification = new Notification (2130837658, ViewLocalizationStrings.Instance.LoadingStatusNotificatorLoadingText);
			// OngoingEvent keeps the entry from being swiped away, and OnlyAlertOnce stops a
			// re-post with the same id from alerting again.
			notification.Flags |= NotificationFlags.OngoingEvent | NotificationFlags.OnlyAlertOnce | NotificationFlags.AutoCancel;
			var pendIntent = PendingIntent.GetActivity (context, 0, new Intent (), PendingIntentFlags.UpdateCurrent);
			// The notification title is the application label read from the package manager.
			string appName = context.ApplicationContext.PackageManager.GetApplicationLabel (context.ApplicationContext.PackageManager.GetApplicationInfo (context.PackageName, 0));
			notification.SetLatestEventInfo (context, appName, ViewLocalizationStrings.Instance.LoadingStatusNotificatorLoadingDataText, pendIntent);
			notifer.Notify (1, notification);
		}

		private void Source_ActivityHidden (object sender, EventArgs e)
		{
			notifer.Cancel (1);
		}
	}
}
