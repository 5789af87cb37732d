// Stand-in of the device (Mono.Android): Android.Database.ICursor, with a list-backed cursor for the stand-in's providers.
using System;
using System.Collections.Generic;

namespace Android.Database
{
	public interface ICursor : IDisposable
	{
		int Count { get; }
		bool MoveToFirst();
		bool MoveToNext();
		int GetColumnIndex(string name);
		int GetInt(int index);
		long GetLong(int index);
		string GetString(int index);
		void Close();
	}

	public class MatrixCursor : Java.Lang.Object, ICursor
	{
		readonly string[] columns;
		readonly List<object[]> rows = new List<object[]>();
		int position = -1;

		public MatrixCursor(string[] columns) { this.columns = columns; }
		/// <summary>
		/// This stub takes a row of any length, while Android's MatrixCursor.addRow throws
		/// IllegalArgumentException when the row's length differs from the column count.
		/// </summary>
		public void AddRow(object[] values) { rows.Add(values); }

		public int Count { get { return rows.Count; } }
		public bool MoveToFirst() { return Move(0); }
		public bool MoveToNext() { return Move(position + 1); }
		bool Move(int p) { position = Math.Max(-1, Math.Min(p, rows.Count)); return position >= 0 && position < rows.Count; }
		public int GetColumnIndex(string name) { return Array.IndexOf(columns, name); }
		object At(int index) { return rows[position][index]; }
		public int GetInt(int index) { return At(index) == null ? 0 : Convert.ToInt32(At(index)); }
		public long GetLong(int index) { return At(index) == null ? 0 : Convert.ToInt64(At(index)); }
		public string GetString(int index) { return At(index) == null ? null : Convert.ToString(At(index), System.Globalization.CultureInfo.InvariantCulture); }
		public void Close() { }
	}
}
