// Stand-in of the device (Mono.Android): ISharedPreferences, kept in a small file per name under the device's data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Android.Content
{
	public interface ISharedPreferences
	{
		string GetString(string key, string defValue);
		bool GetBoolean(string key, bool defValue);
		int GetInt(string key, int defValue);
		ISharedPreferencesEditor Edit();
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor PutBoolean(string key, bool value);
		ISharedPreferencesEditor PutInt(string key, int value);
		bool Commit();
	}

	internal class SharedPreferences : Java.Lang.Object, ISharedPreferences
	{
		static readonly Dictionary<string, SharedPreferences> open = new Dictionary<string, SharedPreferences>();
		readonly Dictionary<string, object> values = new Dictionary<string, object>();
		readonly string path;

		public static SharedPreferences Open(string name)
		{
			lock (open)
			{
				SharedPreferences p;
				if (!open.TryGetValue(name, out p)) open[name] = p = new SharedPreferences(Path.Combine(Android.StandIn.Device.DataDir("shared_prefs").AbsolutePath, name + ".txt"));
				return p;
			}
		}

		SharedPreferences(string path)
		{
			this.path = path;
			if (!File.Exists(path)) return;
			foreach (var line in File.ReadAllLines(path))
			{
				var p = line.Split(new[] { '\t' }, 3);
				if (p.Length < 3) continue;
				var s = Uri.UnescapeDataString(p[2]);
				switch (p[0])
				{
					case "b": values[p[1]] = bool.Parse(s); break;
					case "i": values[p[1]] = int.Parse(s, CultureInfo.InvariantCulture); break;
					default: values[p[1]] = s; break;
				}
			}
		}

		/// <summary>
		/// A stored value of another type gives defValue in this stub, unlike Android, where the
		/// getter throws ClassCastException for a preference of the wrong type.
		/// </summary>
		T Read<T>(string key, T defValue) { lock (values) { object v; return values.TryGetValue(key, out v) && v is T ? (T)v : defValue; } }
		public string GetString(string key, string defValue) { return Read(key, defValue); }
		public bool GetBoolean(string key, bool defValue) { return Read(key, defValue); }
		public int GetInt(string key, int defValue) { return Read(key, defValue); }
		public ISharedPreferencesEditor Edit() { return new Editor(this); }

		void Save()
		{
			var lines = new List<string>();
			foreach (var kv in values)
			{
				var kind = kv.Value is bool ? "b" : kv.Value is int ? "i" : "s";
				lines.Add(kind + "\t" + kv.Key + "\t" + Uri.EscapeDataString(Convert.ToString(kv.Value, CultureInfo.InvariantCulture)));
			}
			File.WriteAllLines(path, lines);
		}

		class Editor : Java.Lang.Object, ISharedPreferencesEditor
		{
			readonly SharedPreferences owner;
			readonly Dictionary<string, object> changes = new Dictionary<string, object>();
			public Editor(SharedPreferences owner) { this.owner = owner; }
			ISharedPreferencesEditor Put(string key, object value) { changes[key] = value; return this; }
			public ISharedPreferencesEditor PutString(string key, string value) { return Put(key, value); }
			public ISharedPreferencesEditor PutBoolean(string key, bool value) { return Put(key, value); }
			public ISharedPreferencesEditor PutInt(string key, int value) { return Put(key, value); }
			public bool Commit()
			{
				lock (owner.values)
				{
					foreach (var kv in changes) { if (kv.Value == null) owner.values.Remove(kv.Key); else owner.values[kv.Key] = kv.Value; }
					owner.Save();
				}
				// This stub always reports true, while Android's commit returns false when the
				// write to storage fails; here a failed write throws from File.WriteAllLines.
				return true;
			}
		}
	}
}
