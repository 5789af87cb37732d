// Stand-in for MvvmCross 3: the exception the stand-in throws (unresolvable types, unknown views).
using System;

namespace Cirrious.CrossCore.Exceptions
{
	public class MvxException : Exception
	{
		public MvxException(string message)
			: base(message)
		{
		}
	}
}
