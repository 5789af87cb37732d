// Stand-in of the device (Mono.Android): Android.Util; IAttributeSet, display metrics, unit conversion and the log (written to standard error).
using System;

namespace Android.Util
{
	public interface IAttributeSet
	{
		int AttributeCount { get; }
		string GetAttributeName(int index);
		string GetAttributeValue(int index);
		string GetAttributeValue(string namespaceUri, string name);
		int GetAttributeResourceValue(string namespaceUri, string name, int defaultValue);
		int GetAttributeIntValue(string namespaceUri, string name, int defaultValue);
		bool GetAttributeBooleanValue(string namespaceUri, string name, bool defaultValue);
		float GetAttributeFloatValue(string namespaceUri, string name, float defaultValue);
		string IdAttribute { get; }
		string ClassAttribute { get; }
		string PositionDescription { get; }
	}

	public class DisplayMetrics : Java.Lang.Object
	{
		public float Density { get; set; } = 2f;
		public float ScaledDensity { get; set; } = 2f;
		public int WidthPixels { get; set; } = 720;
		public int HeightPixels { get; set; } = 1280;
		public float Xdpi { get; set; } = 320f;
		public float Ydpi { get; set; } = 320f;
	}

	public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5 }

	public class TypedValue : Java.Lang.Object
	{
		public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
		{
			switch (unit)
			{
				case ComplexUnitType.Dip: return value * metrics.Density;
				case ComplexUnitType.Sp: return value * metrics.ScaledDensity;
				case ComplexUnitType.Pt: return value * metrics.Xdpi / 72f;
				case ComplexUnitType.In: return value * metrics.Xdpi;
				case ComplexUnitType.Mm: return value * metrics.Xdpi / 25.4f;
				default: return value;
			}
		}
	}

	public enum LogPriority { Verbose = 2, Debug = 3, Info = 4, Warn = 5, Error = 6, Assert = 7 }

	public static class Log
	{
		public static LogPriority Level = LogPriority.Warn;
		static int Write(LogPriority p, string tag, string msg)
		{
			// Messages below Level, which is Warn by default, are dropped, so Verbose and Info
			// calls print nothing unless Level is lowered. The return value is always 0, where the
			// library returns the number of bytes written.
			if (p >= Level) Console.Error.WriteLine("{0}/{1}: {2}", p.ToString()[0], tag, msg);
			return 0;
		}
		public static int Verbose(string tag, string msg) { return Write(LogPriority.Verbose, tag, msg); }
		public static int Info(string tag, string msg) { return Write(LogPriority.Info, tag, msg); }
		public static int Warn(string tag, string msg) { return Write(LogPriority.Warn, tag, msg); }
		public static int Error(string tag, string msg) { return Write(LogPriority.Error, tag, msg); }
		public static int Error(string tag, string msg, Exception e) { return Write(LogPriority.Error, tag, msg + " " + e); }
		public static int Verbose(string tag, string format, params object[] args) { return Write(LogPriority.Verbose, tag, string.Format(format, args)); }
		public static int Info(string tag, string format, params object[] args) { return Write(LogPriority.Info, tag, string.Format(format, args)); }
		public static int Warn(string tag, string format, params object[] args) { return Write(LogPriority.Warn, tag, string.Format(format, args)); }
		public static int Error(string tag, string format, params object[] args) { return Write(LogPriority.Error, tag, string.Format(format, args)); }
	}
}
