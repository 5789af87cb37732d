/*
 * Base for page view models that re-run their data loading when the update manager reports that
 * their conference finished updating. The constructor records the current conference's internal
 * name and subscribes a wrapped handler to UpdateManager.UpdateConferenceFinished. A successful
 * update for that same conference calls ConferenceUpdateFinished, which calls UpdateData and
 * raises a change for MenuList. ReleaseDelegates and the finalizer both remove the same handler,
 * and Start reports the concrete view model's type name to the analytics tracker.
 */
namespace Nortaren.ViewModels
{
	using System.Linq.Expressions;
	using Android.Graphics;
	using Cirrious.CrossCore;
	using Cirrious.CrossCore.UI;
	using Cirrious.MvvmCross.Plugins.Email;
	using Cirrious.MvvmCross.ViewModels;
	using Nortaren.Mobile.Core;
	using Nortaren.Mobile.Core.BL.Managers;
	using Nortaren.ApplicationObjects;
	
	public class BasePageViewModel: BaseViewModel
	{
		private bool blockFlayoutGestures;
		private string linkedConferenceName;
		/// <summary>
		/// One wrapper instance is created per view model, so the Handler added in the constructor
		/// is the same delegate later removed in ReleaseDelegates and the finalizer.
		/// </summary>
		private readonly WeakEventHandler<UpdateConferenceFinishedEventArgs> updateConferenceFinishedHandler;
		
		public BasePageViewModel()
		{
			this.updateConferenceFinishedHandler = new WeakEventHandler<UpdateConferenceFinishedEventArgs>(HandleUpdateConferenceFinished);
			UpdateManager.UpdateConferenceFinished += this.updateConferenceFinishedHandler.Handler;
			// Captured once at construction, so a later switch of the current conference does not
			// change which update notifications this instance reacts to.
			this.linkedConferenceName = SettingManager.CurrentConferenceInternalName;
			IsLoading = false;
		}

		~BasePageViewModel() {
			UpdateManager.UpdateConferenceFinished -= this.updateConferenceFinishedHandler.Handler;
		}
		
		private bool isLoading;				
		public virtual bool IsLoading {
			get { 
				return isLoading;
			}
			set { 
				SetProperty (ref isLoading, value);
				// Keeps the two bindable flags opposite: setting IsLoading to false, as the
				// constructor does, sets IsNotLoading to true.
				IsNotLoading = !value;
			}
		}
		
		private bool isNotLoading;				
		public virtual bool IsNotLoading {
			get { 
				return isNotLoading;
			}
			set { 
				SetProperty (ref isNotLoading, value);
			}
		}

		public Nortaren.ViewModels.Menu.MenuListViewModel MenuList {
			get {
				return Nortaren.ViewModels.Menu.MenuListViewModel.Instance;
			}
		}

		public bool BlockFlayoutGestures {
			get {
				return this.blockFlayoutGestures;
			}
			set {
				this.blockFlayoutGestures = value;
			}
		}

		public override void Start ()
		{
			base.Start ();
		    Mvx.Resolve<IAnalyticsTracker> ().TrackViewStarting (this.GetType ().Name);	
		}

		public void ReleaseDelegates(){
			UpdateManager.UpdateConferenceFinished -= this.updateConferenceFinishedHandler.Handler;
		}

		public void HandleUpdateConferenceFinished (object sender, UpdateConferenceFinishedEventArgs e)
		{
			// Failed updates and updates for other conferences are ignored; a view model linked to
			// conference A does nothing when B finishes.
			if (e.Success && e.InternalConferenceName == this.linkedConferenceName) {
				this.ConferenceUpdateFinished();
			}
		}

		protected virtual void ConferenceUpdateFinished ()
		{
			this.UpdateData ();
			// MenuList always returns the shared menu instance, so this notification makes
			// bindings read it again after the data refresh.
			this.RaisePropertyChanged (() => MenuList);
		}
		

	}
}
