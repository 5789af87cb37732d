/*
 * Receives GCM push, registration and retry broadcasts for the com.nortaren.main category, only
 * from senders that hold the c2dm SEND permission, and passes them through the PushSharp base to
 * PushHandlerService.
 */
namespace PushSharp.ClientSample.MonoForAndroid
{
	using Android.App;
	using Android.Content;

	using PushSharp.Client;

	[BroadcastReceiver(Permission = "com.google.android.c2dm.permission.SEND")]
	[IntentFilter(new[] { "com.google.android.c2dm.intent.RECEIVE" },
		Categories = new[] { "com.nortaren.main" })]
	[IntentFilter(new[] { "com.google.android.c2dm.intent.REGISTRATION" },
		Categories = new[] { "com.nortaren.main" })]
	[IntentFilter(new[] { "com.google.android.gcm.intent.RETRY" },
		Categories = new[] { "com.nortaren.main" })]
	public class PushHandlerBroadcastReceiver : PushSharp.Client.PushHandlerBroadcastReceiverBase<PushHandlerService>
	{
		public const string TAG = "Nortaren-GCM";

        public PushHandlerBroadcastReceiver() { }

		// PushHandlerService reads these as the sender ids it passes to its base constructor.
		public static string[] SENDER_IDS = new[] { "YOUR_GCM_SENDER_ID" };
	}
}
