// Stand-in for MvvmCross 3: runs an action on the UI thread (the platform side registers the implementation).
using System;

namespace Cirrious.CrossCore.Core
{
	public interface IMvxMainThreadDispatcher
	{
		bool RequestMainThreadAction(Action action);
	}
}
