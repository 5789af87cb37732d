/*
 * Wraps an event callback so the subscription holds only a weak reference to the callback's target
 * object, letting that object be collected while still subscribed; attach Handler to the event.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace Nortaren.Mobile.Core
{
	[DebuggerNonUserCode]
	public sealed class WeakEventHandler<TEventArgs> where TEventArgs : EventArgs
	{
		private readonly WeakReference targetReference;

		private readonly MethodInfo method;

		public WeakEventHandler (EventHandler<TEventArgs> callback)
		{
			this.method = callback.Method;
			this.targetReference = new WeakReference(callback.Target);
		}

		[DebuggerNonUserCode]
		public void Handler (object sender, TEventArgs e)
		{
			// Once the target has been collected, the call is skipped; otherwise a delegate is
			// rebuilt from the stored method on each invocation.
			var target = this.targetReference.Target;
			if (target != null)
			{
				var callback = (Action<object, TEventArgs>)Delegate.CreateDelegate(typeof(Action<object, TEventArgs>), target, this.method, true);
				if (callback != null)
				{
					callback(sender, e);
				}
			}
		}
	}
}
