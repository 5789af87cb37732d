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
		/// <summary>
		/// A null bundle gives an empty copy here, whereas Android's copy constructor throws on
		/// null.
		/// </summary>
		public Bundle(Bundle other) { if (other != null) PutAll(other); }

		public bool ContainsKey(string key) { return values.ContainsKey(key); }
		public ICollection<string> KeySet() { return values.Keys; }
		public void PutAll(Bundle other) { foreach (var kv in other.values) values[kv.Key] = kv.Value; }

		public Java.Lang.Object Get(string key) { object v; return values.TryGetValue(key, out v) ? Java.Lang.Object.Wrap(v) : null; }
		T Read<T>(string key, T fallback) { object v; return values.TryGetValue(key, out v) && v is T ? (T)v : fallback; }

		public void PutString(string key, string value) { values[key] = value; }
		public void PutInt(string key, int value) { values[key] = value; }
		public void PutLong(string key, long value) { values[key] = value; }
		public void PutBoolean(string key, bool value) { values[key] = value; }
		public void PutBundle(string key, Bundle value) { values[key] = value; }
		public void PutParcelable(string key, IParcelable value) { values[key] = value; }

		public string GetString(string key) { return Read<string>(key, null); }
		public string GetString(string key, string defaultValue) { return Read(key, defaultValue); }
		public int GetInt(string key, int defaultValue = 0) { return Read(key, defaultValue); }
		public long GetLong(string key, long defaultValue = 0) { return Read(key, defaultValue); }
		public bool GetBoolean(string key, bool defaultValue = false) { return Read(key, defaultValue); }
	}
}
