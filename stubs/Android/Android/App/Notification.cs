// Stand-in of the device (Mono.Android): notifications, pending intents and alarms; posted notifications and set alarms are recorded in Android.StandIn.Device, and a due alarm sends its intent.
using System;
using Android.Content;
using Android.StandIn;

namespace Android.App
{
	[Flags] public enum NotificationFlags { ShowLights = 1, OngoingEvent = 2, Insistent = 4, OnlyAlertOnce = 8, AutoCancel = 16, NoClear = 32, ForegroundService = 64 }
	[Flags] public enum NotificationDefaults { Sound = 1, Vibrate = 2, Lights = 4, All = -1 }
	[Flags] public enum PendingIntentFlags { OneShot = 1073741824, NoCreate = 536870912, CancelCurrent = 268435456, UpdateCurrent = 134217728 }
	public enum NotificationPriority { Min = -2, Low = -1, Default = 0, High = 1, Max = 2 }

	public class Notification : Java.Lang.Object
	{
		public Notification() { When = DateTime.Now; }
		public Notification(int icon, string tickerText) : this() { Icon = icon; TickerText = tickerText; }
		/// <summary>
		/// The when argument is ignored, so When stays at the time of construction; Android stores
		/// the given time instead.
		/// </summary>
		public Notification(int icon, string tickerText, long when) : this(icon, tickerText) { }

		public int Icon { get; set; }
		public string TickerText { get; set; }
		public DateTime When { get; set; }
		public NotificationFlags Flags { get; set; }
		public NotificationDefaults Defaults { get; set; }
		public int Number { get; set; }
		public string ContentTitle { get; set; }
		public string ContentText { get; set; }
		public PendingIntent ContentIntent { get; set; }
		public PendingIntent DeleteIntent { get; set; }

		public void SetLatestEventInfo(Context context, string contentTitle, string contentText, PendingIntent contentIntent)
		{
			ContentTitle = contentTitle; ContentText = contentText; ContentIntent = contentIntent;
		}

		public override string ToString() { return (ContentTitle ?? TickerText) + (ContentText != null ? ": " + ContentText : ""); }

		public class Builder : Java.Lang.Object
		{
			readonly Notification n = new Notification();
			public Builder(Context context) { }
			public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
			public Builder SetDeleteIntent(PendingIntent intent) { n.DeleteIntent = intent; return this; }
			public Builder SetSmallIcon(int icon) { n.Icon = icon; return this; }
			public Builder SetDefaults(NotificationDefaults defaults) { n.Defaults = defaults; return this; }
			public Builder SetContentTitle(string title) { n.ContentTitle = title; return this; }
			public Builder SetContentText(string text) { n.ContentText = text; return this; }
			public Builder SetTicker(string text) { n.TickerText = text; return this; }
			public Builder SetAutoCancel(bool autoCancel) { n.Flags = autoCancel ? n.Flags | NotificationFlags.AutoCancel : n.Flags & ~NotificationFlags.AutoCancel; return this; }
			public Builder SetOngoing(bool ongoing) { n.Flags = ongoing ? n.Flags | NotificationFlags.OngoingEvent : n.Flags & ~NotificationFlags.OngoingEvent; return this; }
			public Builder SetNumber(int number) { n.Number = number; return this; }
			public Builder SetWhen(long when) { n.When = DateTimeOffset.FromUnixTimeMilliseconds(when).LocalDateTime; return this; }
			/// <summary>
			/// Priority is ignored and never stored, whereas Android keeps it on the built
			/// notification.
			/// </summary>
			public Builder SetPriority(int priority) { return this; }
			public Notification Build() { return n; }
			public Notification Notification { get { return n; } }
		}
	}

	public class NotificationManager : Java.Lang.Object
	{
		public static readonly NotificationManager Instance = new NotificationManager();
		public void Notify(int id, Notification notification) { Device.PostNotification(null, id, notification); }
		public void Notify(string tag, int id, Notification notification) { Device.PostNotification(tag, id, notification); }
		public void Cancel(int id) { Device.CancelNotification(null, id); }
		public void Cancel(string tag, int id) { Device.CancelNotification(tag, id); }
		public void CancelAll() { Device.CancelAllNotifications(); }
	}

	public class PendingIntent : Java.Lang.Object
	{
		internal enum Kind { Activity, Broadcast, Service }

		PendingIntent(Context context, Kind kind, int requestCode, Intent intent) { Context = context; Target = kind; RequestCode = requestCode; Intent = intent; }
		public Context Context { get; private set; }
		internal Kind Target { get; private set; }
		public int RequestCode { get; private set; }
		public Intent Intent { get; private set; }

		/// <summary>
		/// The flags are ignored and a new object is always returned; Android gives back the
		/// existing matching pending intent, returns null for NoCreate when none exists, and
		/// replaces its extras under UpdateCurrent.
		/// </summary>
		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) { return new PendingIntent(context, Kind.Activity, requestCode, new Intent(intent)); }
		public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) { return new PendingIntent(context, Kind.Broadcast, requestCode, new Intent(intent)); }
		public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags) { return new PendingIntent(context, Kind.Service, requestCode, new Intent(intent)); }

		// Does what the intent was made for: starts the activity or service, or sends the broadcast.
		public void Send()
		{
			var ctx = Device.Application;
			switch (Target)
			{
				case Kind.Activity: ctx.StartActivity(Intent); break;
				case Kind.Broadcast: ctx.SendBroadcast(Intent); break;
				default: ctx.StartService(Intent); break;
			}
		}
		/// <summary>
		/// Does nothing here, so the same object can still be sent; on Android a cancelled pending
		/// intent can no longer be sent.
		/// </summary>
		public void Cancel() { }

		// Two pending intents are the same when kind, request code, action, data and component agree.
		public override bool Equals(object o)
		{
			var p = o as PendingIntent;
			// Unlike Android, the intent's type, categories and package are not compared, and the
			// component is compared by class name only.
			return p != null && p.Target == Target && p.RequestCode == RequestCode && p.Intent.Action == Intent.Action && Equals(p.Intent.Data, Intent.Data)
				&& (p.Intent.Component != null ? p.Intent.Component.ClassName : null) == (Intent.Component != null ? Intent.Component.ClassName : null);
		}
		public override int GetHashCode() { return RequestCode ^ (Intent.Action ?? "").GetHashCode(); }
	}

	public enum AlarmType { RtcWakeup = 0, Rtc = 1, ElapsedRealtimeWakeup = 2, ElapsedRealtime = 3 }

	public class AlarmManager : Java.Lang.Object
	{
		public static readonly AlarmManager Instance = new AlarmManager();
		public const long IntervalFifteenMinutes = 900000, IntervalHalfHour = 1800000, IntervalHour = 3600000, IntervalHalfDay = 43200000, IntervalDay = 86400000;

		public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation) { Device.SetAlarm(type, triggerAtMillis, 0, operation); }
		public void SetExact(AlarmType type, long triggerAtMillis, PendingIntent operation) { Set(type, triggerAtMillis, operation); }
		public void SetRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation) { Device.SetAlarm(type, triggerAtMillis, intervalMillis, operation); }
		public void SetInexactRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation) { SetRepeating(type, triggerAtMillis, intervalMillis, operation); }
		public void Cancel(PendingIntent operation) { Device.CancelAlarm(operation); }
	}
}
