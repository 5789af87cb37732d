// Stand-in of the device (Mono.Android): Android.OS.Bundle, a string-keyed bag of values.
using System.Collections.Generic;

namespace Android.OS
{
	public interface IParcelable { }
	public interface IBinder { }

	public class Bundle : Java.Lang.Object, IParcelable
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public Bundle() { }
		public Bundle(Bundle other) { if (other != null) PutAll(other); }

		public int Size() { return values.Count; }
		public bool IsEmpty { get { return values.Count == 0; } }
		public ICollection<string> KeySet() { return new List<string>(values.Keys); }
		public bool ContainsKey(string key) { return values.ContainsKey(key); }
		public void Remove(string key) { values.Remove(key); }
		public void Clear() { values.Clear(); }
		public void PutAll(Bundle other) { foreach (var kv in other.values) values[kv.Key] = kv.Value; }

		public Java.Lang.Object Get(string key) { object v; return values.TryGetValue(key, out v) ? Java.Lang.Object.Wrap(v) : null; }
		T Read<T>(string key, T fallback) { object v; return values.TryGetValue(key, out v) && v is T ? (T)v : fallback; }

		public void PutString(string key, string value) { values[key] = value; }
		public void PutInt(string key, int value) { values[key] = value; }
		public void PutLong(string key, long value) { values[key] = value; }
		public void PutBoolean(string key, bool value) { values[key] = value; }
		public void PutDouble(string key, double value) { values[key] = value; }
		public void PutFloat(string key, float value) { values[key] = value; }
		public void PutBundle(string key, Bundle value) { values[key] = value; }
		public void PutStringArrayList(string key, IList<string> value) { values[key] = value; }
		public void PutParcelable(string key, IParcelable value) { values[key] = value; }

		public string GetString(string key) { return Read<string>(key, null); }
		public string GetString(string key, string defaultValue) { return Read(key, defaultValue); }
		public int GetInt(string key, int defaultValue = 0) { return Read(key, defaultValue); }
		public long GetLong(string key, long defaultValue = 0) { return Read(key, defaultValue); }
		public bool GetBoolean(string key, bool defaultValue = false) { return Read(key, defaultValue); }
		public double GetDouble(string key, double defaultValue = 0) { return Read(key, defaultValue); }
		public float GetFloat(string key, float defaultValue = 0) { return Read(key, defaultValue); }
		public Bundle GetBundle(string key) { return Read<Bundle>(key, null); }
		public IList<string> GetStringArrayList(string key) { return Read<IList<string>>(key, null); }
		public Java.Lang.Object GetParcelable(string key) { return Get(key); }
	}
}
