/*
 * Handles GCM events. A registration is sent to the backend through ServiceClient only when the
 * token has changed or the last subscribe did not succeed. An incoming message becomes a
 * notification that opens FragmentContainer at its url, but only for the current user, once the
 * current conference is fully updated and the chat at that url is not already open. A message for
 * another user id asks the backend to remove that user instead. Unregistering unsubscribes, and
 * errors are only logged.
 */
namespace PushSharp.ClientSample.MonoForAndroid
{
	using System;

	using Android.App;
	using Android.Content;
	using Android.Util;

	using Nortaren.Mobile.Core.BL.Managers;
	using Nortaren.Mobile.Core.SAL;
	using Nortaren.Mobile.Droid.Views;
	using Nortaren.ViewModels.Helpers;

	using PushSharp.Client;

	[Service] //Must use the service tag
	public class PushHandlerService : PushHandlerServiceBase
	{
		/// <summary>
		/// This is static because the arguments of a constructor initializer cannot refer to
		/// instance members.
		/// </summary>
		static string[] senders = PushHandlerBroadcastReceiver.SENDER_IDS;

      	//Must call the base constructor passing the Sender Ids that can send push notifications to this app
		public PushHandlerService() : base(senders)
        {

		}

		protected override void OnRegistered(Context context, string registrationId)
		{
			Log.Verbose(PushHandlerBroadcastReceiver.TAG, "GCM Registered");

			var lastPushToken = SettingManager.GetSetting<string>("LastPushToken");
			var isRegistered = SettingManager.GetSetting<bool>("PushSuccessfulRegistred");

			// LastPushToken is saved at once, but PushSuccessfulRegistred is saved only when the
			// call completes. A failed subscribe is therefore tried again at the next
			// registration, even if the token has not changed.
			if (!isRegistered || registrationId != lastPushToken)
			{
				ServiceClient client = new ServiceClient();

				client.OperationCompleted += this.RegistrationComplete;
				client.SubscribeForPushes(registrationId);

				SettingManager.SetSetting("LastPushToken", registrationId);
			}
		}

		private void RegistrationComplete(object sender, ServiceOperationCompletedEventArgs e)
		{
			SettingManager.SetSetting("PushSuccessfulRegistred", e.Success);
		}

		protected override void OnUnRegistered(Context context, string registrationId)
		{
			Log.Verbose(PushHandlerBroadcastReceiver.TAG, "GCM Unregistered");

			var client = new ServiceClient();
			client.UnsubscribeForPushes();
		}

		protected override void OnMessage(Context context, Intent intent)
		{
			Log.Info(PushHandlerBroadcastReceiver.TAG, "GCM Message Received!");

            if (intent == null || intent.Extras == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(SettingManager.CurrentConferenceInternalName) && SettingManager.GetIsConferenceFullyUpdated(SettingManager.CurrentConferenceInternalName) && !ApplicationUriHelper.IsCurrentlyOpenedChatUrl((string)intent.Extras.Get("url")))
            {
                if ((string)intent.Extras.Get("mobileUserId") == SettingManager.MobileUserId.ToString())
                {
                    CreateNotification(Application.Context.ApplicationInfo.LoadLabel(PackageManager), (string)intent.Extras.Get("title"), (string)intent.Extras.Get("url"));
                    return;
                }
            }

            // Reached when any check above fails. A message addressed to a different, non-empty
            // user id then calls RemoveObsoleteUser, and the Guid constructor throws if the id is
            // not in Guid form.
            if (!string.IsNullOrEmpty((string)intent.Extras.Get("mobileUserId")))
            {
                if ((string)intent.Extras.Get("mobileUserId") != SettingManager.MobileUserId.ToString())
                {
                    ServiceClient client = new ServiceClient();
                    client.RemoveObsoleteUser(new Guid((string)intent.Extras.Get("mobileUserId")));
                }
            }
		}

		protected override bool OnRecoverableError(Context context, string errorId)
		{
			Log.Warn(PushHandlerBroadcastReceiver.TAG, "Recoverable Error: " + errorId);

			return base.OnRecoverableError(context, errorId);
		}

		protected override void OnError(Context context, string errorId)
		{
			Log.Error(PushHandlerBroadcastReceiver.TAG, "GCM Error: " + errorId);
		}

        private void CreateNotification(string title, string desc, string url)
        {
            NotificationManager notificationManager = GetSystemService(Context.NotificationService) as NotificationManager;

            // NewTask lets an activity start from a service, and ClearTop closes any activities
            // above an existing FragmentContainer. The url travels in the URL extra.
            Intent intent = new Intent(this, typeof(FragmentContainer));
            intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);
            intent.PutExtra("URL", url);

            // The low 32 bits of the tick count serve as both the notification id and the request
            // code, so notifications differ, and CancelCurrent replaces only an intent with the
            // same code.
            int notificationId = (int)DateTime.UtcNow.Ticks;
            PendingIntent pendingIntent = PendingIntent.GetActivity(this, notificationId, intent, PendingIntentFlags.CancelCurrent);

            Notification notification = new Notification.Builder(this).SetContentIntent(pendingIntent).SetSmallIcon(Resource.Drawable.Icon).SetDefaults(NotificationDefaults.All).SetContentTitle(title).SetContentText(desc).SetAutoCancel(true).Build();

            if (notificationManager != null)
            {
                notificationManager.Notify(notificationId, notification);
            }
        }
	}
}
