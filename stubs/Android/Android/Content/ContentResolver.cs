// Stand-in of the device (Mono.Android): ContentResolver with in-memory providers (calendar, contacts) that keep what the app inserts.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Database;

namespace Android.Content
{
	public class ContentValues : Java.Lang.Object
	{
		internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
		public void Put(string key, string value) { Values[key] = value; }
		public void Put(string key, int value) { Values[key] = value; }
		public void Put(string key, long value) { Values[key] = value; }
		public void Put(string key, bool value) { Values[key] = value; }
		public void Put(string key, double value) { Values[key] = value; }
		public void Put(string key, byte[] value) { Values[key] = value; }
		public void PutNull(string key) { Values[key] = null; }
		public object Get(string key) { object v; return Values.TryGetValue(key, out v) ? v : null; }
		public bool ContainsKey(string key) { return Values.ContainsKey(key); }
		public ICollection<string> KeySet() { return Values.Keys; }
		public int Size() { return Values.Count; }
	}

	public static class ContentUris
	{
		public static Android.Net.Uri WithAppendedId(Android.Net.Uri contentUri, long id) { return Android.Net.Uri.WithAppendedPath(contentUri, id.ToString()); }
		/// <summary>
		/// A last segment that is not a number gives -1 here, where Android throws a
		/// NumberFormatException.
		/// </summary>
		public static long ParseId(Android.Net.Uri uri) { long id; return long.TryParse(uri.LastPathSegment, out id) ? id : -1; }
	}

	public class ContentProviderResult : Java.Lang.Object
	{
		public ContentProviderResult(Android.Net.Uri uri) { Uri = uri; }
		public ContentProviderResult(int count) { Count = count; }
		public Android.Net.Uri Uri { get; private set; }
		public int Count { get; private set; }
	}

	public class ContentProviderOperation : Java.Lang.Object
	{
		internal Android.Net.Uri Uri;
		internal readonly ContentValues Values = new ContentValues();
		internal readonly Dictionary<string, int> BackReferences = new Dictionary<string, int>();

		public static Builder NewInsert(Android.Net.Uri uri) { return new Builder(uri); }

		public class Builder : Java.Lang.Object
		{
			readonly ContentProviderOperation op = new ContentProviderOperation();
			internal Builder(Android.Net.Uri uri) { op.Uri = uri; }
			public Builder WithValue(string key, Java.Lang.Object value) { op.Values.Values[key] = Java.Lang.Object.Unwrap(value); return this; }
			public Builder WithValueBackReference(string key, int previousResult) { op.BackReferences[key] = previousResult; return this; }
			public Builder WithValues(ContentValues values) { foreach (var kv in values.Values) op.Values.Values[kv.Key] = kv.Value; return this; }
			public ContentProviderOperation Build() { return op; }
		}
	}

	public class ContentResolver : Java.Lang.Object
	{
		public static readonly ContentResolver Instance = new ContentResolver();
		readonly Dictionary<string, List<Dictionary<string, object>>> tables = new Dictionary<string, List<Dictionary<string, object>>>();
		long nextId = 1;

		ContentResolver()
		{
			Table("content://com.android.calendar/calendars").Add(new Dictionary<string, object> { { "_id", nextId++ }, { "visible", 1 }, { "name", "Stand-in calendar" } });
		}

		// The rows that the app has stored in a table of the stand-in's providers, e.g. "content://com.android.calendar/events".
		public List<Dictionary<string, object>> Table(string uri)
		{
			lock (tables)
			{
				List<Dictionary<string, object>> t;
				if (!tables.TryGetValue(uri, out t)) tables[uri] = t = new List<Dictionary<string, object>>();
				return t;
			}
		}

		static string Key(Android.Net.Uri uri, out long id)
		{
			var s = uri.ToString().TrimEnd('/');
			var last = s.Substring(s.LastIndexOf('/') + 1);
			if (long.TryParse(last, out id)) return s.Substring(0, s.LastIndexOf('/'));
			id = -1;
			return s;
		}

		public Android.Net.Uri Insert(Android.Net.Uri uri, ContentValues values)
		{
			long ignored;
			var row = new Dictionary<string, object>(values.Values);
			long id;
			lock (tables) { id = nextId++; row["_id"] = id; Table(Key(uri, out ignored)).Add(row); }
			return ContentUris.WithAppendedId(uri, id);
		}

		public int Delete(Android.Net.Uri uri, string where, string[] selectionArgs)
		{
			long id;
			var table = Table(Key(uri, out id));
			lock (tables) return table.RemoveAll(r => id >= 0 ? Equals(r["_id"], id) : Matches(r, where));
		}

		/// <summary>
		/// A selection that is not a single column=value comparison matches every row, whereas a
		/// real provider evaluates it as SQL; selectionArgs are never bound in this stub.
		/// </summary>
		static bool Matches(Dictionary<string, object> row, string where)
		{
			if (string.IsNullOrWhiteSpace(where)) return true;
			var parts = where.Split('=');
			if (parts.Length != 2) return true;
			object v;
			return row.TryGetValue(parts[0].Trim(), out v) && Convert.ToString(v) == parts[1].Trim().Trim('\'');
		}

		/// <summary>
		/// sortOrder and selectionArgs are ignored here, so rows come back in insertion order.
		/// </summary>
		public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
		{
			long id;
			var table = Table(Key(uri, out id));
			List<Dictionary<string, object>> rows;
			lock (tables) rows = table.Where(r => (id < 0 || Equals(r["_id"], id)) && Matches(r, selection)).ToList();
			var columns = projection ?? rows.SelectMany(r => r.Keys).Distinct().ToArray();
			var cursor = new MatrixCursor(columns);
			foreach (var r in rows) cursor.AddRow(columns.Select(c => { object v; return r.TryGetValue(c, out v) ? v : null; }).ToArray());
			return cursor;
		}

		/// <summary>
		/// The authority is ignored and every operation is run as an insert into its own Uri.
		/// </summary>
		public ContentProviderResult[] ApplyBatch(string authority, IList<ContentProviderOperation> operations)
		{
			var results = new ContentProviderResult[operations.Count];
			for (int i = 0; i < operations.Count; i++)
			{
				var op = operations[i];
				var values = new ContentValues();
				foreach (var kv in op.Values.Values) values.Values[kv.Key] = kv.Value;
				foreach (var kv in op.BackReferences) values.Values[kv.Key] = ContentUris.ParseId(results[kv.Value].Uri);
				results[i] = new ContentProviderResult(Insert(op.Uri, values));
			}
			return results;
		}
	}
}
