// Stand-in of the device (no Android counterpart): the device's side of the app; it starts activities and services, delivers broadcasts, runs the lifecycle on the UI thread, and records what the device would show (dialogs, toasts, notifications, alarms, intents for other apps).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.StandIn
{
	public static class Device
	{
		static readonly object gate = new object();
		static Application application;
		static readonly List<Activity> stack = new List<Activity>();
		static readonly List<Dialog> dialogs = new List<Dialog>();
		static readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> receivers = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();
		static readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
		static List<Type> manifestReceivers;
		static int scannedAssemblies;

		public class PostedNotification { public string Tag; public int Id; public Notification Notification; public override string ToString() { return Notification.ToString(); } }
		public class Alarm { public AlarmType Type; public long TriggerAtMillis, IntervalMillis; public PendingIntent Operation; }
		class ForResult { public Activity Caller; public int RequestCode; public Intent Intent; }
		static readonly List<ForResult> forResult = new List<ForResult>();

		// What the device shows or hands to other apps, in the order it happened.
		public static readonly List<Android.Widget.Toast> Toasts = new List<Android.Widget.Toast>();
		public static readonly List<PostedNotification> Notifications = new List<PostedNotification>();
		public static readonly List<Alarm> Alarms = new List<Alarm>();
		public static readonly List<Intent> ExternalIntents = new List<Intent>();
		public static readonly List<Exception> Errors = new List<Exception>();

		public static event EventHandler<Exception> UnhandledException;
		public static event EventHandler<Intent> ExternalIntentStarted;
		public static event EventHandler Changed;
		public static event EventHandler AllActivitiesFinished;

		public static Looper UiThread { get { return Looper.MainLooper; } }
		static string packageName, applicationLabel;
		static Bundle metaData;
		// Read from the app's AndroidManifest.xml and Resource class once the app is loaded; the host may set them.
		public static string PackageName { get { return packageName ?? Settle(DefaultPackage(), ref packageName); } set { packageName = value; } }
		public static string ApplicationLabel { get { return applicationLabel ?? Settle(DefaultLabel(), ref applicationLabel); } set { applicationLabel = value; } }
		public static Bundle MetaData { get { return metaData ?? Settle(ManifestMetaData(), ref metaData); } }
		static T Settle<T>(T value, ref T field) where T : class { if (ResourceTable.ResourceClass != null) field = value; return value; }

		public static Application Application
		{
			get { lock (gate) return application ?? (application = new Application()); }
			set { lock (gate) application = value; }
		}

		public static Activity TopActivity { get { lock (gate) return stack.LastOrDefault(a => !a.IsFinishing); } }
		public static IList<Activity> Activities { get { lock (gate) return stack.ToList(); } }
		public static IList<Dialog> Dialogs { get { lock (gate) return dialogs.ToList(); } }

		static string DefaultPackage()
		{
			var m = ResourceTable.Manifest;
			var p = m != null ? (string)m.Root.Attribute("package") : null;
			if (p != null) return p;
			var rc = ResourceTable.ResourceClass;
			return rc != null && rc.Namespace != null ? rc.Namespace.ToLowerInvariant() : "app.standin";
		}
		static string DefaultLabel()
		{
			var m = ResourceTable.Manifest;
			var app = m != null ? m.Root.Element("application") : null;
			var label = app != null ? (string)app.Attribute(System.Xml.Linq.XName.Get("label", XmlAttributeSet.AndroidNamespace)) : null;
			if (label != null) return ResourceTable.ResolveString(label);
			var rc = ResourceTable.ResourceClass;
			return rc != null ? rc.Assembly.GetName().Name : "App";
		}
		static Bundle ManifestMetaData()
		{
			var b = new Bundle();
			var m = ResourceTable.Manifest;
			if (m != null)
				foreach (var e in m.Descendants("meta-data"))
					b.PutString((string)e.Attribute(System.Xml.Linq.XName.Get("name", XmlAttributeSet.AndroidNamespace)), ResourceTable.ResolveString((string)e.Attribute(System.Xml.Linq.XName.Get("value", XmlAttributeSet.AndroidNamespace))));
			return b;
		}

		// The app's private folders (files, cache, shared_prefs) under $HOME/.device/<package>.
		public static Java.IO.File DataDir(string name)
		{
			var dir = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile, System.Environment.SpecialFolderOption.DoNotVerify), ".device", PackageName, name);
			Directory.CreateDirectory(dir);
			return new Java.IO.File(dir);
		}

		// A per-device id, kept in the data folder.
		public static string DeviceId
		{
			get
			{
				var f = Path.Combine(DataDir("files").AbsolutePath, ".device_id");
				lock (gate) { if (!File.Exists(f)) File.WriteAllText(f, Guid.NewGuid().ToString("N")); return File.ReadAllText(f).Trim(); }
			}
		}

		internal static void ReportError(Exception e)
		{
			lock (gate) Errors.Add(e);
			var h = UnhandledException;
			if (h != null) h(null, e); else Console.Error.WriteLine("E/AndroidRuntime: " + e);
		}
		static void RaiseChanged() { var h = Changed; if (h != null) h(null, EventArgs.Empty); }

		internal static Java.Lang.Object SystemService(string name)
		{
			switch (name)
			{
				case Context.InputMethodService: return Android.Views.InputMethods.InputMethodManager.Instance;
				case Context.NotificationService: return NotificationManager.Instance;
				case Context.DownloadService: return DownloadManager.Instance;
				case Context.AlarmService: return AlarmManager.Instance;
				// Any other name gives null here, while the device serves many more system
				// services.
				default: return null;
			}
		}

		// --- activities ---

		// Starts the app as the launcher does: the activity marked MainLauncher in the given assembly.
		public static void LaunchMain(Assembly app)
		{
			var main = app.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttributes(typeof(ActivityAttribute), false).Cast<ActivityAttribute>().Any(a => a.MainLauncher));
			if (main == null) throw new InvalidOperationException("No [Activity(MainLauncher = true)] in " + app.GetName().Name);
			var intent = new Intent(Intent.ActionMain).SetClass(Application, main).AddCategory(Intent.CategoryLauncher).AddFlags(ActivityFlags.NewTask);
			Application.StartActivity(intent);
		}

		internal static void StartActivity(Context from, Intent intent, int requestCode)
		{
			// Only a component naming an Activity subclass starts inside the app. An implicit
			// intent is recorded as external even when one of the app's own activities declares a
			// matching filter, which the device would resolve to that activity.
			var type = intent.Component != null ? intent.Component.Type : null;
			if (type == null || !typeof(Activity).IsAssignableFrom(type))
			{
				// The caller is neither paused nor stopped while another app's activity is in
				// front, unlike the device, where it pauses and gets its result just before
				// resuming.
				lock (gate) { ExternalIntents.Add(intent); if (requestCode >= 0 && from is Activity) forResult.Add(new ForResult { Caller = (Activity)from, RequestCode = requestCode, Intent = intent }); }
				var h = ExternalIntentStarted;
				if (h != null) h(null, intent);
				RaiseChanged();
				return;
			}
			UiThread.Post(() => Launch(type, intent, from as Activity, requestCode));
		}

		static ActivityAttribute Attr(Type t) { return t.GetCustomAttributes(typeof(ActivityAttribute), true).Cast<ActivityAttribute>().FirstOrDefault(); }

		static void Launch(Type type, Intent intent, Activity caller, int requestCode)
		{
			if ((intent.Flags & ActivityFlags.ClearTop) != 0)
			{
				List<Activity> above;
				lock (gate) { var i = stack.FindIndex(a => a.GetType() == type && !a.IsFinishing); above = i >= 0 ? stack.Skip(i).ToList() : new List<Activity>(); }
				above.Reverse();
				foreach (var a in above) { a.IsFinishing = true; Pause(a); Stop(a); Destroy(a); }
			}
			var previous = TopActivity;
			if (previous != null) Pause(previous);
			Activity activity;
			lock (gate) activity = (intent.Flags & ActivityFlags.ReorderToFront) != 0 ? stack.LastOrDefault(a => a.GetType() == type && !a.IsFinishing) : null;
			// One that runs already comes to the front with the intent (FLAG_ACTIVITY_REORDER_TO_FRONT), else a new one starts.
			if (activity != null) { lock (gate) { stack.Remove(activity); stack.Add(activity); } activity.OnNewIntent(intent); Resume(activity); }
			else
			{
				activity = (Activity)Activator.CreateInstance(type);
				activity.Intent = intent;
				activity.Caller = caller;
				activity.RequestCode = requestCode;
				lock (gate) stack.Add(activity);
				// The saved state is always null, since nothing here re-creates a killed activity,
				// while the device passes the state saved before it was killed.
				activity.OnCreate(null);
				activity.State = ActivityState.Created;
				activity.DispatchState(ActivityState.Created);
				if (!activity.IsFinishing)
				{
					Start(activity);
					activity.OnPostCreate(null);
					Resume(activity);
				}
			}
			if (previous != null && previous.State == ActivityState.Paused && !previous.IsFinishing && TopActivity != previous)
			{
				var noHistory = (previous.Intent != null && (previous.Intent.Flags & ActivityFlags.NoHistory) != 0) || (Attr(previous.GetType()) != null && Attr(previous.GetType()).NoHistory);
				if (noHistory) previous.IsFinishing = true;
				else { var state = new Bundle(); previous.OnSaveInstanceState(state); }
				Stop(previous);
				if (noHistory) Destroy(previous);
			}
			if (activity.IsFinishing) { Destroy(activity); ResumeTop(); }
			RaiseChanged();
		}

		static void Start(Activity a) { if (a.State == ActivityState.Stopped) a.OnRestart(); a.OnStart(); a.State = ActivityState.Started; a.DispatchState(ActivityState.Started); }
		static void Resume(Activity a)
		{
			if (a.State == ActivityState.Stopped || a.State == ActivityState.Created) Start(a);
			a.OnResume(); a.State = ActivityState.Resumed; a.DispatchState(ActivityState.Resumed); a.OnPostResume();
			a.Window.Attach();
		}
		static void Pause(Activity a) { if (a.State != ActivityState.Resumed) return; a.DispatchState(ActivityState.Paused); a.OnPause(); a.State = ActivityState.Paused; }
		static void Stop(Activity a) { if (a.State == ActivityState.Resumed) Pause(a); if (a.State != ActivityState.Paused && a.State != ActivityState.Started) return; a.DispatchState(ActivityState.Stopped); a.OnStop(); a.State = ActivityState.Stopped; }
		static void Destroy(Activity a)
		{
			if (a.State == ActivityState.Destroyed) return;
			Stop(a);
			a.DispatchState(ActivityState.Destroyed);
			a.OnDestroy();
			a.State = ActivityState.Destroyed;
			a.Window.Detach();
			List<Dialog> leaked;
			lock (gate) { stack.Remove(a); leaked = dialogs.Where(d => d.Context == a).ToList(); }
			foreach (var d in leaked) d.Dismiss();
			// The caller gets its result here, after ResumeTop in Finish has already resumed it
			// when the finished activity was on top. On the device the result comes just before
			// the caller's OnResume.
			if (a.Caller != null && a.RequestCode >= 0 && !a.Caller.IsDestroyed) a.Caller.OnActivityResult(a.RequestCode, a.ResultCode, a.ResultData);
		}
		static void ResumeTop()
		{
			var top = TopActivity;
			if (top != null) { if (top.State != ActivityState.Resumed) Resume(top); }
			else if (AllActivitiesFinished != null) AllActivitiesFinished(null, EventArgs.Empty);
		}

		internal static void Finish(Activity a)
		{
			if (a.IsFinishing) return;
			a.IsFinishing = true;
			UiThread.Post(() =>
			{
				if (a.State == ActivityState.Destroyed) return;
				if (a.State == ActivityState.Initialized) { lock (gate) stack.Remove(a); return; }
				var wasTop = a.State == ActivityState.Resumed;
				Pause(a);
				if (wasTop) ResumeTop();
				Destroy(a);
				if (!wasTop && TopActivity == null && AllActivitiesFinished != null) AllActivitiesFinished(null, EventArgs.Empty);
				RaiseChanged();
			});
		}

		// The host's back key: another app's activity that awaits its result is cancelled, else the top dialog takes it, else the top activity.
		public static void Back()
		{
			UiThread.Invoke(() =>
			{
				var d = Dialogs.LastOrDefault();
				if (AwaitingResult != null) AnswerResult(Result.Canceled, null);
				else if (d != null) d.BackKey();
				else { var a = TopActivity; if (a != null) a.OnKeyDown(Keycode.Back, new KeyEvent(KeyEventActions.Down, Keycode.Back)); }
			});
		}

		// Rotates the display (swaps width and height) and tells the activities, as a configuration change the app handles itself.
		public static void Rotate()
		{
			UiThread.Invoke(() =>
			{
				var res = Android.Content.Res.Resources.System;
				var m = res.DisplayMetrics;
				var w = m.WidthPixels; m.WidthPixels = m.HeightPixels; m.HeightPixels = w;
				res.Configuration.Orientation = m.WidthPixels > m.HeightPixels ? Android.Content.Res.Orientation.Landscape : Android.Content.Res.Orientation.Portrait;
				// Every activity gets OnConfigurationChanged whatever it declares. On the device
				// an activity that does not declare it handles orientation changes is destroyed
				// and re-created instead.
				foreach (var a in Activities) { a.OnConfigurationChanged(res.Configuration); a.Window.LayoutRequested = true; }
			});
		}

		// The other app's activity that the app started for a result (e.g. a picture) stays on top until the host answers it.
		public static Intent AwaitingResult { get { lock (gate) return forResult.Select(r => r.Intent).LastOrDefault(); } }
		public static void AnswerResult(Result resultCode, Intent data)
		{
			ForResult r;
			lock (gate) { r = forResult.LastOrDefault(); forResult.Remove(r); }
			if (r == null) throw new InvalidOperationException("No activity waits for a result");
			UiThread.Post(() => r.Caller.OnActivityResult(r.RequestCode, resultCode, data));
			RaiseChanged();
		}

		internal static void LayoutIfRequested()
		{
			var top = TopActivity;
			if (top != null && top.State == ActivityState.Resumed) top.Window.LayoutIfRequested(false);
			foreach (var d in Dialogs) d.Window.LayoutIfRequested(true);
		}

		// --- dialogs, toasts, notifications, alarms ---

		internal static void AddDialog(Dialog d) { lock (gate) dialogs.Add(d); RaiseChanged(); }
		internal static void RemoveDialog(Dialog d) { lock (gate) dialogs.Remove(d); RaiseChanged(); }
		internal static void ShowToast(Android.Widget.Toast t) { lock (gate) Toasts.Add(t); RaiseChanged(); }

		internal static void PostNotification(string tag, int id, Notification n)
		{
			lock (gate) { Notifications.RemoveAll(p => p.Tag == tag && p.Id == id); Notifications.Add(new PostedNotification { Tag = tag, Id = id, Notification = n }); }
			RaiseChanged();
		}
		internal static void CancelNotification(string tag, int id) { lock (gate) Notifications.RemoveAll(p => p.Tag == tag && p.Id == id); RaiseChanged(); }
		internal static void CancelAllNotifications() { lock (gate) Notifications.Clear(); RaiseChanged(); }

		// The host's tap on a notification: its content intent is sent, and an auto-cancel notification goes away.
		public static void TapNotification(PostedNotification p)
		{
			if ((p.Notification.Flags & NotificationFlags.AutoCancel) != 0) CancelNotification(p.Tag, p.Id);
			if (p.Notification.ContentIntent != null) p.Notification.ContentIntent.Send();
		}

		internal static void SetAlarm(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation)
		{
			CancelAlarm(operation);
			var alarm = new Alarm { Type = type, TriggerAtMillis = triggerAtMillis, IntervalMillis = intervalMillis, Operation = operation };
			lock (gate) Alarms.Add(alarm);
			Schedule(alarm);
			RaiseChanged();
		}
		static long NowFor(AlarmType type)
		{
			return type == AlarmType.Rtc || type == AlarmType.RtcWakeup ? DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() : SystemClock.ElapsedRealtime();
		}
		static void Schedule(Alarm alarm)
		{
			var due = alarm.TriggerAtMillis;
			var delay = Math.Max(0, due - NowFor(alarm.Type));
			// An alarm more than int.MaxValue milliseconds (about 24.8 days) away is not posted,
			// so it rings only if the host calls Ring. The device rings it when its time comes.
			if (delay > int.MaxValue) return;
			UiThread.PostDelayed(() => { if (alarm.TriggerAtMillis == due) Ring(alarm); }, delay);
		}
		// The alarm's time has come (or the host lets it come now): a repeating one is set for its next time, and its intent is sent.
		public static void Ring(Alarm alarm)
		{
			lock (gate) if (!Alarms.Contains(alarm)) return;
			if (alarm.IntervalMillis > 0) { alarm.TriggerAtMillis += alarm.IntervalMillis * Math.Max(1, (NowFor(alarm.Type) - alarm.TriggerAtMillis) / alarm.IntervalMillis + 1); Schedule(alarm); }
			else lock (gate) Alarms.Remove(alarm);
			alarm.Operation.Send();
			RaiseChanged();
		}
		internal static void CancelAlarm(PendingIntent operation) { lock (gate) Alarms.RemoveAll(a => a.Operation.Equals(operation)); }

		// --- broadcasts and services ---

		internal static void RegisterReceiver(Context context, BroadcastReceiver receiver, IntentFilter filter) { lock (gate) receivers.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter)); }
		internal static void UnregisterReceiver(BroadcastReceiver receiver)
		{
			lock (gate) { if (receivers.RemoveAll(r => r.Key == receiver) == 0) throw new ArgumentException("Receiver not registered: " + receiver); }
		}

		// Receivers registered by the app and those declared with [BroadcastReceiver] + [IntentFilter] get the intent on the UI thread.
		internal static void SendBroadcast(Context context, Intent intent)
		{
			UiThread.Post(() =>
			{
				List<BroadcastReceiver> targets;
				lock (gate) targets = receivers.Where(r => intent.Component == null && r.Value.HasAction(intent.Action)).Select(r => r.Key).ToList();
				foreach (var t in ManifestReceivers(intent)) targets.Add((BroadcastReceiver)Activator.CreateInstance(t));
				// Every receiver gets the Application as its context, while the device hands a
				// registered receiver the context it was registered with.
				foreach (var r in targets) r.OnReceive(Application, intent);
			});
		}

		static IEnumerable<Type> ManifestReceivers(Intent intent)
		{
			if (intent.Component != null && intent.Component.Type != null) return new[] { intent.Component.Type };
			lock (gate)
			{
				var assemblies = System.Runtime.Loader.AssemblyLoadContext.GetLoadContext(typeof(Device).Assembly).Assemblies.ToArray().Length;
				if (manifestReceivers == null || assemblies != scannedAssemblies)
				{
					scannedAssemblies = assemblies;
					manifestReceivers = System.Runtime.Loader.AssemblyLoadContext.GetLoadContext(typeof(Device).Assembly).Assemblies.ToArray().Where(a => !a.IsDynamic && a != typeof(Device).Assembly).SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
						.Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract && t.IsDefined(typeof(BroadcastReceiverAttribute), false)).ToList();
				}
				// Declared receivers are matched on the action alone, while the device also checks
				// the filter's categories and data.
				return manifestReceivers.Where(t => t.GetCustomAttributes(typeof(IntentFilterAttribute), false).Cast<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action))).ToList();
			}
		}

		internal static void StartService(Context context, Intent intent)
		{
			var type = intent.Component != null ? intent.Component.Type : null;
			// An intent without a component type is dropped without error here, while the device
			// resolves or rejects it.
			if (type == null) return;
			UiThread.Post(() =>
			{
				Service s;
				bool created = false;
				lock (gate) if (!services.TryGetValue(type, out s)) { services[type] = s = (Service)Activator.CreateInstance(type); created = true; }
				if (created) s.OnCreate();
				// The start id is always 1 here, while the device gives each start request a new,
				// increasing id.
				s.OnStartCommand(intent, 0, 1);
			});
		}
		internal static void StopService(Service s) { lock (gate) if (!services.Remove(s.GetType())) return; UiThread.Post(s.OnDestroy); }
		public static Service RunningService(Type type) { lock (gate) { Service s; return services.TryGetValue(type, out s) ? s : null; } }
	}
}
