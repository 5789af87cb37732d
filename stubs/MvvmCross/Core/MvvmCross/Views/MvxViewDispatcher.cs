// Stand-in for MvvmCross 3: IMvxViewPresenter (the platform side shows and closes views), IMvxViewDispatcher and
// MvxViewDispatcher, which runs Show/Close on the UI thread through the given main-thread dispatcher, on the
// IMvxViewPresenter registered at the time of each call.
using System;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.MvvmCross.ViewModels;

namespace Cirrious.MvvmCross.Views
{
	public interface IMvxViewPresenter
	{
		void Show(MvxViewModelRequest request);
		void Close(IMvxViewModel viewModel);
	}

	public interface IMvxViewDispatcher : IMvxMainThreadDispatcher
	{
		bool ShowViewModel(MvxViewModelRequest request);
		bool Close(IMvxViewModel viewModel);
	}

	public class MvxViewDispatcher : IMvxViewDispatcher
	{
		private readonly IMvxMainThreadDispatcher mainThreadDispatcher;

		public MvxViewDispatcher(IMvxMainThreadDispatcher mainThreadDispatcher)
		{
			this.mainThreadDispatcher = mainThreadDispatcher;
		}

		public bool RequestMainThreadAction(Action action)
		{
			return mainThreadDispatcher.RequestMainThreadAction(action);
		}

		public bool ShowViewModel(MvxViewModelRequest request)
		{
			return RequestMainThreadAction(() => Mvx.Resolve<IMvxViewPresenter>().Show(request));
		}

		public bool Close(IMvxViewModel viewModel)
		{
			return RequestMainThreadAction(() => Mvx.Resolve<IMvxViewPresenter>().Close(viewModel));
		}
	}
}
