/*
 * After the device boots, hands the broadcast's context to NotificationManagerService and calls
 * Update, the same steps Setup.CreateApp runs at app start. The action check ignores any other
 * intent delivered here.
 */
using Android.App;
using Android.Content;
using Nortaren.Mobile.Droid.ServiceConsumers.Notifications;

namespace Velbeto.Mobile
{
	[BroadcastReceiver]
	[IntentFilter (new[] { "android.intent.action.BOOT_COMPLETED" }, Categories=new[] { "android.intent.category.DEFAULT" })]
	public class OnBootReceiver : BroadcastReceiver
	{
		public override void OnReceive (Context context, Intent intent)
		{
			if ("android.intent.action.BOOT_COMPLETED".Equals (intent.Action)) {
				NotificationManagerService.StaticContext = context;
				NotificationManagerService.Update ();
			}
		}
	}
}
