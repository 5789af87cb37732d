/*
 * Handles the reminder broadcast. It reads the event's id, title, begin time and URL from the
 * extras and posts a notification under that id; tapping it opens AlertNotificationClickActivity
 * with the URL. The id serves both as the notification id and as the PendingIntent request code,
 * so each event gets one notification and one click intent.
 */
using Android.App;
using Android.Content;
using Nortaren.Mobile.Droid.Localization;
using Nortaren.Mobile.Droid.Views;

namespace Nortaren.Mobile.Droid.ServiceConsumers.Notifications
{
	/// <summary>
	/// The reminder alarm of NotificationManagerService: posts the notification of the event, which opens
	/// the event's page through AlertNotificationClickActivity.
	/// </summary>
	[BroadcastReceiver]
	public class NotificationExecutor : BroadcastReceiver
	{
		public const string IdExtra = "Id";
		public const string TitleExtra = "Title";
		public const string BeginExtra = "Begin";
		public const string UrlExtra = "URL";

		public override void OnReceive(Context context, Intent intent)
		{
			// The id arrives as a long and is truncated to int; a missing extra gives 0.
			var id = (int)intent.GetLongExtra(IdExtra, 0);
			var clickIntent = new Intent(context, typeof(AlertNotificationClickActivity));
			clickIntent.PutExtra(UrlExtra, intent.GetStringExtra(UrlExtra));
			var strings = ViewLocalizationStrings.Instance;
			var notification = new Notification.Builder(context)
				.SetSmallIcon(Resource.Drawable.icon)
				.SetContentTitle(strings.NotificationExecutorText)
				.SetContentText(intent.GetStringExtra(TitleExtra) + ". " + strings.NotificationExecutorBeginIn + intent.GetStringExtra(BeginExtra))
				.SetContentIntent(PendingIntent.GetActivity(context, id, clickIntent, PendingIntentFlags.UpdateCurrent))
				.SetAutoCancel(true)
				.Build();
			var notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
			notificationManager.Notify(id, notification);
		}
	}
}
