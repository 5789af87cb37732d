// Stand-in of Google Analytics v3 (EasyTracker API): trackers keep their parameters and record every hit they send in EasyTracker.SentHits; nothing goes on the network.
using System.Collections.Generic;
using Android.Content;

namespace Google.Analytics.Tracking
{
	public class EasyTracker : Java.Lang.Object
	{
		static EasyTracker instance;
		static readonly object gate = new object();
		readonly Dictionary<string, string> parameters = new Dictionary<string, string>();

		// Every hit sent by any tracker: the tracker's parameters merged with the hit's.
		public static readonly List<IDictionary<string, string>> SentHits = new List<IDictionary<string, string>>();

		EasyTracker() { }
		/// <summary>
		/// The context is ignored; the real EasyTracker reads its settings from the app's resources
		/// through it.
		/// </summary>
		public static EasyTracker GetInstance(Context context) { lock (gate) return instance ?? (instance = new EasyTracker()); }

		public void Set(string key, string value) { lock (parameters) { if (value == null) parameters.Remove(key); else parameters[key] = value; } }
		public string Get(string key) { lock (parameters) { string v; return parameters.TryGetValue(key, out v) ? v : null; } }
		public void Send(IDictionary<string, string> hit)
		{
			Dictionary<string, string> merged;
			lock (parameters) merged = new Dictionary<string, string>(parameters);
			foreach (var kv in hit) if (kv.Value != null) merged[kv.Key] = kv.Value;
			lock (gate) SentHits.Add(merged);
		}
	}

	public class MapBuilder : Java.Lang.Object
	{
		readonly Dictionary<string, string> map = new Dictionary<string, string>();

		public static MapBuilder CreateEvent(string category, string action, string label, Java.Lang.Long value)
		{
			var b = new MapBuilder().Set("&t", "event").Set("&ec", category).Set("&ea", action).Set("&el", label);
			return value != null ? b.Set("&ev", value.LongValue().ToString()) : b;
		}
		public static MapBuilder CreateAppView() { return new MapBuilder().Set("&t", "appview"); }
		public MapBuilder Set(string key, string value) { if (value == null) map.Remove(key); else map[key] = value; return this; }
		public IDictionary<string, string> Build() { return new Dictionary<string, string>(map); }
	}

	public abstract class ServiceManager : Java.Lang.Object
	{
		public abstract void SetLocalDispatchPeriod(int dispatchPeriodInSeconds);
	}

	public class GAServiceManager : ServiceManager
	{
		static readonly GAServiceManager instance = new GAServiceManager();
		public static GAServiceManager Instance { get { return instance; } }
		public int LocalDispatchPeriod { get; private set; } = 1800;
		/// <summary>
		/// The period is only stored; no dispatch is scheduled.
		/// </summary>
		public override void SetLocalDispatchPeriod(int dispatchPeriodInSeconds) { LocalDispatchPeriod = dispatchPeriodInSeconds; }
	}
}
