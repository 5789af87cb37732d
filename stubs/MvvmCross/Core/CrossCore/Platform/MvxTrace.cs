// Stand-in for MvvmCross 3 tracing: MvxTraceLevel, IMvxTrace (implemented by the app's DebugTrace) and MvxTrace,
// which writes through the registered IMvxTrace, or to standard error when none is registered.
using System;

namespace Cirrious.CrossCore.Platform
{
	public enum MvxTraceLevel
	{
		Diagnostic,
		Warning,
		Error
	}

	public interface IMvxTrace
	{
		void Trace(MvxTraceLevel level, string tag, Func<string> message);
		void Trace(MvxTraceLevel level, string tag, string message);
		void Trace(MvxTraceLevel level, string tag, string message, params object[] args);
	}

	public static class MvxTrace
	{
		public const string Tag = "mvx";

		public static void Error(string format, params object[] args)
		{
			IMvxTrace trace;
			if (Mvx.TryResolve(out trace))
				trace.Trace(MvxTraceLevel.Error, Tag, format, args);
			else
				Console.Error.WriteLine(Tag + ": " + (args == null || args.Length == 0 ? format : string.Format(format, args)));
		}
	}
}
