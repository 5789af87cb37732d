/*
 * An MvvmCross trace sink whose three overloads do nothing, so any trace messages routed to it are
 * dropped.
 */
namespace Nortaren.Mobile.Droid
{
	using System;

	using Cirrious.CrossCore.Platform;

	public class DebugTrace : IMvxTrace
	{
		public void Trace(MvxTraceLevel level, string tag, Func<string> message)
		{
		}

		public void Trace(MvxTraceLevel level, string tag, string message)
		{
		}

		public void Trace(MvxTraceLevel level, string tag, string message, params object[] args)
		{
		}
	}
}
