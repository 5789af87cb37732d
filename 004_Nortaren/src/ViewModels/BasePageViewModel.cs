/*
 * Base for full pages. Each instance subscribes to the static
 * UpdateManager.UpdateConferenceFinished event when created. After a successful update of the
 * conference saved as current, it reloads its data and refreshes the shared menu binding.
 */
using Nortaren.Mobile.Core;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.ViewModels.Menu;

namespace Nortaren.ViewModels
{
	public class BasePageViewModel
		: BaseViewModel
	{
		private bool blockFlayoutGestures;

		public BasePageViewModel()
		{
			// The static event holds a reference to this instance until ReleaseDelegates or the
			// finalizer detaches it.
			UpdateManager.UpdateConferenceFinished += HandleUpdateConferenceFinished;
		}

		~BasePageViewModel()
		{
			UpdateManager.UpdateConferenceFinished -= HandleUpdateConferenceFinished;
		}

		public MenuListViewModel MenuList
		{
            get { return MenuListViewModel.Instance; }
		}

		public bool BlockFlayoutGestures
		{
			get { return this.blockFlayoutGestures; }
			set { this.blockFlayoutGestures = value; }
		}

		public void ReleaseDelegates()
		{
			UpdateManager.UpdateConferenceFinished -= HandleUpdateConferenceFinished;
		}

		public void HandleUpdateConferenceFinished(object sender, UpdateConferenceFinishedEventArgs e)
		{
			// Updates that failed, or that belong to another conference, are ignored.
			if (e.Success && (e.InternalConferenceName == SettingManager.CurrentConferenceInternalName))
			{
                ConferenceUpdateFinished();
			}
		}

        protected virtual void ConferenceUpdateFinished()
        {
            this.UpdateData();
            RaisePropertyChanged("MenuList");
        }
	}
}
