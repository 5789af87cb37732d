// Stand-in for MvvmCross 3: a bundle of string values (navigation parameters or presentation values).
using System.Collections.Generic;

namespace Cirrious.MvvmCross.ViewModels
{
	public interface IMvxBundle
	{
		IDictionary<string, string> Data { get; }
	}

	public class MvxBundle : IMvxBundle
	{
		public MvxBundle()
			: this(null)
		{
		}

		// The values are copied; a null dictionary gives an empty bundle.
		public MvxBundle(IDictionary<string, string> data)
		{
			Data = data == null ? new Dictionary<string, string>() : new Dictionary<string, string>(data);
		}

		public IDictionary<string, string> Data { get; private set; }
	}
}
