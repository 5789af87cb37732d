// Stand-in of the device (Mono.Android): Java.Lang.Object, the base of every Android peer, wrapping plain values as Xamarin does.
using System;
using Android.Runtime;

namespace Java.Lang
{
	public interface ICharSequence { }

	public class Object : IDisposable
	{
		internal object Value;

		/// <summary>
		/// Handle stays zero here, whereas Xamarin's constructor creates a Java instance and keeps
		/// its handle.
		/// </summary>
		public Object() { }
		/// <summary>
		/// The transfer argument is ignored here, whereas Xamarin uses it to decide whether to take
		/// over or copy the JNI reference.
		/// </summary>
		protected Object(IntPtr handle, JniHandleOwnership transfer) { Handle = handle; }
		internal Object(object value) { Value = value; }

		public IntPtr Handle { get; private set; }
		public bool IsDisposed { get; private set; }

		public void Dispose() { Dispose(true); IsDisposed = true; GC.SuppressFinalize(this); }
		protected virtual void Dispose(bool disposing) { }

		public override string ToString() { return Value != null ? Value.ToString() : base.ToString(); }
		public override bool Equals(object o) { return Value != null && o is Object ? Equals(Value, ((Object)o).Value) : ReferenceEquals(this, o); }
		public override int GetHashCode() { return Value != null ? Value.GetHashCode() : base.GetHashCode(); }

		public static Object Wrap(object value) { return value == null ? null : value as Object ?? new Object(value); }
		public static object Unwrap(Object o) { return o == null ? null : o.Value ?? o; }

		public static implicit operator Object(int v) { return new Object(v); }
		public static implicit operator Object(long v) { return new Object(v); }
		public static implicit operator Object(bool v) { return new Object(v); }
		public static implicit operator Object(double v) { return new Object(v); }
		public static implicit operator Object(string v) { return v == null ? null : new Object(v); }
		public static implicit operator Object(byte[] v) { return v == null ? null : new Object(v); }
		public static explicit operator string(Object o) { return o == null ? null : o.Value as string ?? o.ToString(); }
		public static explicit operator int(Object o) { return Convert.ToInt32(o.Value); }
		public static explicit operator long(Object o) { return Convert.ToInt64(o.Value); }
		public static explicit operator bool(Object o) { return Convert.ToBoolean(o.Value); }
		public static explicit operator double(Object o) { return Convert.ToDouble(o.Value); }
		public static explicit operator byte[](Object o) { return o == null ? null : (byte[])o.Value; }
	}

	public class Long : Object
	{
		public Long(long value) : base(value) { }
		public long LongValue() { return (long)Value; }
	}
}
