// Stand-in of the device (Mono.Android): Android.Database.ICursor, with a list-backed cursor for the stand-in's providers.
using System;
using System.Collections.Generic;

namespace Android.Database
{
	public interface ICursor : IDisposable
	{
		int Count { get; }
		int Position { get; }
		bool MoveToFirst();
		bool MoveToNext();
		bool MoveToPosition(int position);
		int GetColumnIndex(string name);
		string GetColumnName(int index);
		int ColumnCount { get; }
		int GetInt(int index);
		long GetLong(int index);
		string GetString(int index);
		double GetDouble(int index);
		bool IsNull(int index);
		void Close();
	}

	public class MatrixCursor : Java.Lang.Object, ICursor
	{
		readonly string[] columns;
		readonly List<object[]> rows = new List<object[]>();
		int position = -1;

		public MatrixCursor(string[] columns) { this.columns = columns; }
		public void AddRow(object[] values) { rows.Add(values); }

		public int Count { get { return rows.Count; } }
		public int Position { get { return position; } }
		public int ColumnCount { get { return columns.Length; } }
		public bool MoveToFirst() { return MoveToPosition(0); }
		public bool MoveToNext() { return MoveToPosition(position + 1); }
		public bool MoveToPosition(int p) { position = Math.Max(-1, Math.Min(p, rows.Count)); return position >= 0 && position < rows.Count; }
		public int GetColumnIndex(string name) { return Array.IndexOf(columns, name); }
		public string GetColumnName(int index) { return columns[index]; }
		object At(int index) { return rows[position][index]; }
		public int GetInt(int index) { return At(index) == null ? 0 : Convert.ToInt32(At(index)); }
		public long GetLong(int index) { return At(index) == null ? 0 : Convert.ToInt64(At(index)); }
		public double GetDouble(int index) { return At(index) == null ? 0 : Convert.ToDouble(At(index)); }
		public string GetString(int index) { return At(index) == null ? null : Convert.ToString(At(index), System.Globalization.CultureInfo.InvariantCulture); }
		public bool IsNull(int index) { return At(index) == null; }
		public void Close() { }
	}
}
