// Stand-in for MvvmCross 3: base of objects that run work on the UI thread through the registered
// IMvxMainThreadDispatcher. Nothing is resolved at construction; with no dispatcher registered yet, work runs inline.
using System;

namespace Cirrious.CrossCore.Core
{
	public abstract class MvxMainThreadDispatchingObject
	{
		protected IMvxMainThreadDispatcher Dispatcher
		{
			get
			{
				IMvxMainThreadDispatcher dispatcher;
				Mvx.TryResolve(out dispatcher);
				return dispatcher;
			}
		}

		protected void InvokeOnMainThread(Action action)
		{
			var dispatcher = Dispatcher;
			if (dispatcher != null)
				dispatcher.RequestMainThreadAction(action);
			else
				action();
		}
	}
}
