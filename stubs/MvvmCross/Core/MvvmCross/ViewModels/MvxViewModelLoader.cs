// Stand-in for MvvmCross 3: builds the view model of a request through the IoC container, fills its Init
// parameters from the request's values, then calls Start. Exceptions go to the caller.
using Cirrious.CrossCore;

namespace Cirrious.MvvmCross.ViewModels
{
	public interface IMvxViewModelLoader
	{
		IMvxViewModel LoadViewModel(MvxViewModelRequest request, IMvxBundle savedState);
	}

	public class MvxViewModelLoader : IMvxViewModelLoader
	{
		// savedState is not read: no view model of the app restores state from a bundle.
		public IMvxViewModel LoadViewModel(MvxViewModelRequest request, IMvxBundle savedState)
		{
			var viewModel = (IMvxViewModel)Mvx.IocConstruct(request.ViewModelType);
			var mvxViewModel = viewModel as MvxViewModel;
			if (mvxViewModel != null)
				mvxViewModel.CallInitFromBundle(new MvxBundle(request.ParameterValues));
			viewModel.Start();
			return viewModel;
		}
	}
}
