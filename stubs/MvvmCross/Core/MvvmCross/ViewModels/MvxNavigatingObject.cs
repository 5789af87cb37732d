// Stand-in for MvvmCross 3: ShowViewModel turns its parameter object (an anonymous object, a dictionary or an
// IMvxBundle) into an MvxViewModelRequest and hands it to the registered IMvxViewDispatcher; Close asks the
// dispatcher to close the view model. Both return false while no view dispatcher is registered.
using System;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Platform;
using Cirrious.MvvmCross.Views;

namespace Cirrious.MvvmCross.ViewModels
{
	public abstract class MvxNavigatingObject : MvxNotifyPropertyChanged
	{
		protected IMvxViewDispatcher ViewDispatcher
		{
			get
			{
				IMvxViewDispatcher dispatcher;
				Mvx.TryResolve(out dispatcher);
				return dispatcher;
			}
		}

		protected bool ShowViewModel<TViewModel>(object parameterValuesObject = null, IMvxBundle presentationBundle = null, MvxRequestedBy requestedBy = null)
			where TViewModel : IMvxViewModel
		{
			return ShowViewModel(typeof(TViewModel), parameterValuesObject, presentationBundle, requestedBy);
		}

		protected bool ShowViewModel(Type viewModelType, object parameterValuesObject = null, IMvxBundle presentationBundle = null, MvxRequestedBy requestedBy = null)
		{
			var parameterBundle = parameterValuesObject as IMvxBundle ?? new MvxBundle(parameterValuesObject.ToSimplePropertyDictionary());
			var request = new MvxViewModelRequest(viewModelType, parameterBundle, presentationBundle, requestedBy);
			var dispatcher = ViewDispatcher;
			return dispatcher != null && dispatcher.ShowViewModel(request);
		}

		protected bool Close(IMvxViewModel viewModel)
		{
			var dispatcher = ViewDispatcher;
			return dispatcher != null && dispatcher.Close(viewModel);
		}
	}
}
