// Stand-in of the PushSharp GCM client library: registration answers with a device-made id, and the registration/message intents go receiver -> service -> the app's hooks as with GCM.
using System;
using Android.App;
using Android.Content;
using Android.Preferences;

namespace PushSharp.Client
{
	public static class Resource
	{
		public static class Drawable
		{
			public static readonly int Icon = Android.StandIn.ResourceTable.Find("drawable", "Icon");
		}
	}

	public static class PushClient
	{
		public const string IntentFromGcmRegistrationCallback = "com.google.android.c2dm.intent.REGISTRATION";
		public const string IntentFromGcmMessage = "com.google.android.c2dm.intent.RECEIVE";
		public const string IntentFromGcmLibraryRetry = "com.google.android.gcm.intent.RETRY";
		public const string ExtraRegistrationId = "registration_id";
		public const string ExtraUnregistered = "unregistered";
		public const string ExtraError = "error";
		public const string ErrorServiceNotAvailable = "SERVICE_NOT_AVAILABLE";
		const string PrefRegistrationId = "gcm_registration_id";

		static ISharedPreferences Prefs(Context context) { return context.GetSharedPreferences("com.google.android.gcm", FileCreationMode.Private); }

		// The stand-in device supports GCM and the app's manifest is taken as right.
		public static void CheckDevice(Context context) { }
		public static void CheckManifest(Context context) { }

		/// <summary>
		/// Nothing reaches a GCM server here: the answer is broadcast at once, with an id made from
		/// the device id and a hash of the sender ids. The real client asks GCM instead and gets
		/// its token later.
		/// </summary>
		public static void Register(Context context, params string[] senderIds)
		{
			if (senderIds == null || senderIds.Length == 0) throw new ArgumentException("No sender ids");
			var intent = new Intent(IntentFromGcmRegistrationCallback).AddCategory(context.PackageName);
			intent.PutExtra(ExtraRegistrationId, "standin-gcm-" + Android.StandIn.Device.DeviceId + "-" + string.Join(",", senderIds).GetHashCode().ToString("x8"));
			context.SendBroadcast(intent);
		}
		/// <summary>
		/// Unregistering is answered at once by the same kind of broadcast, with no GCM server
		/// asked.
		/// </summary>
		public static void UnRegister(Context context)
		{
			var intent = new Intent(IntentFromGcmRegistrationCallback).AddCategory(context.PackageName);
			intent.PutExtra(ExtraUnregistered, context.PackageName);
			context.SendBroadcast(intent);
		}
		public static string GetRegistrationId(Context context) { return Prefs(context).GetString(PrefRegistrationId, ""); }
		public static bool IsRegistered(Context context) { return GetRegistrationId(context).Length > 0; }
		internal static void SetRegistrationId(Context context, string id) { Prefs(context).Edit().PutString(PrefRegistrationId, id ?? "").Commit(); }
	}

	// The app's GCM receiver: it hands every intent to its service.
	public abstract class PushHandlerBroadcastReceiverBase<TService> : BroadcastReceiver where TService : PushHandlerServiceBase
	{
		public override void OnReceive(Context context, Intent intent)
		{
			var forService = new Intent(intent).SetClass(context, typeof(TService));
			context.StartService(forService);
		}
	}

	public abstract class PushHandlerServiceBase : IntentService
	{
		readonly string[] senderIds;

		protected PushHandlerServiceBase(params string[] senderIds) { this.senderIds = senderIds; }

		protected abstract void OnRegistered(Context context, string registrationId);
		protected abstract void OnUnRegistered(Context context, string registrationId);
		protected abstract void OnMessage(Context context, Intent intent);
		protected abstract void OnError(Context context, string errorId);
		protected virtual bool OnRecoverableError(Context context, string errorId) { return true; }

		protected override void OnHandleIntent(Intent intent)
		{
			var context = Android.StandIn.Device.Application;
			switch (intent.Action)
			{
				case PushClient.IntentFromGcmRegistrationCallback:
					var id = intent.GetStringExtra(PushClient.ExtraRegistrationId);
					var error = intent.GetStringExtra(PushClient.ExtraError);
					if (id != null) { PushClient.SetRegistrationId(context, id); OnRegistered(context, id); }
					else if (intent.GetStringExtra(PushClient.ExtraUnregistered) != null) { var old = PushClient.GetRegistrationId(context); PushClient.SetRegistrationId(context, null); OnUnRegistered(context, old); }
					else if (error == PushClient.ErrorServiceNotAvailable) { if (OnRecoverableError(context, error)) PushClient.Register(context, senderIds); }
					else if (error != null) OnError(context, error);
					break;
				case PushClient.IntentFromGcmMessage: OnMessage(context, intent); break;
				case PushClient.IntentFromGcmLibraryRetry: PushClient.Register(context, senderIds); break;
			}
		}
	}
}
