// Stand-in for MvvmCross 3: loads the image at ImageUrl (falling back to DefaultImagePath / ErrorImagePath)
// and raises ImageChanged with each image it shows. The platform side implements it.
using System;

namespace Cirrious.CrossCore.Core
{
	public interface IMvxImageHelper<T> : IDisposable
		where T : class
	{
		string ImageUrl { get; set; }
		string DefaultImagePath { get; set; }
		string ErrorImagePath { get; set; }
		event EventHandler<MvxValueEventArgs<T>> ImageChanged;
	}
}
