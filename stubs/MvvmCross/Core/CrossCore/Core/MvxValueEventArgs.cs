// Stand-in for MvvmCross 3: event arguments that carry one value.
using System;

namespace Cirrious.CrossCore.Core
{
	public class MvxValueEventArgs<T> : EventArgs
	{
		public MvxValueEventArgs(T value)
		{
			Value = value;
		}

		public T Value { get; private set; }
	}
}
