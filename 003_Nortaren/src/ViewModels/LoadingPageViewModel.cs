/*
 * Drives the loading screen: it tracks a LoadingState, listens for manifest, user-registration and
 * conference-update results from UpdateManager and UsersManager, and leaves the page for the first
 * page or the welcome tour once the current conference has loaded. Failures go through
 * ProcessError, which either offers to retry or revert a pending language change or offers to
 * resume the start object. Handlers are wrapped in WeakEventHandler and are usually detached
 * before being attached, so each one stays subscribed at most once. Clear and GoFirstPage detach
 * handlers and reset the static Instance, which points to the most recently constructed loading
 * page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using Nortaren.ApplicationObjects;
using Nortaren.Mobile.Core;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Droid;
using Nortaren.Mobile.Droid.Localization;
using Nortaren.ViewModels.Helpers;
using Nortaren.ViewModels.Menu;

namespace Nortaren.ViewModels
{
    [NortarenMenuIgnore]
    public class LoadingPageViewModel : BasePageViewModel
    {
        public LoadingPageViewModel()
        {
            // The newest instance replaces any earlier one; GoFirstPage and Clear reset it to
            // null.
            Instance = this;
            updateManifestFinishedHandler = new WeakEventHandler<UpdateFinishedEventArgs>(UpdateManifestFinished);
            ensureUserRegistrationFinishedHandler = new WeakEventHandler<EnsureUserRegistrationFinishedEventArgs>(EnsureUserRegistrationFinished);
            updateConferenceFinishedHandler = new WeakEventHandler<UpdateConferenceFinishedEventArgs>(UpdateManager_UpdateConferenceFinished);
            saoAppResumedHandler = new WeakEventHandler<EventArgs>(Sao_AppResumed);
            UpdateManager.UpdateManifestFinished += updateManifestFinishedHandler.Handler;
            UsersManager.EnsureUserRegistrationFinished += ensureUserRegistrationFinishedHandler.Handler;
            // Detaching before attaching keeps the conference handler from being registered twice.
            UpdateManager.UpdateConferenceFinished -= updateConferenceFinishedHandler.Handler;
            UpdateManager.UpdateConferenceFinished += updateConferenceFinishedHandler.Handler;
            UpdateManager.LoadingPercentageChanged += UpdateManager_LoadingPercentageChanged;
            RefreshCurrentLanguage();
            State = LoadingState.InProgress;
            StartCommand = new MvxCommand(this.GoFirstPage);
            NextCommand = new MvxCommand(GoNext);
            // The resolved app start is cast to StartApplicationObject, and the popup and resume
            // events below are taken from it.
            sao = Mvx.Resolve<IMvxAppStart>() as StartApplicationObject;
            sao.PopupRequested += new WeakEventHandler<LanguagePopupRequestEventArgs>(Sao_PopupRequested).Handler;
            sao.AppResumed += saoAppResumedHandler.Handler;
        }

        #region - fields -

        /// <summary>
        /// Unknown is set while the language popup is open, Failed by ProcessError, and Done when
        /// loading finishes and the welcome tour is shown or AppResumed finds loading complete.
        /// </summary>
        public enum LoadingState
        {
            Unknown,
            InProgress,
            Failed,
            Done
        }

        private LoadingState state;
        private string currentLanguage;
        private string previousLanguage;
        private string newLanguage;
        private StartApplicationObject sao;
        /// <summary>
        /// The wrappers are kept in fields because removal needs the same Handler delegate that was
        /// added; a new wrapper's delegate would not match and nothing would be removed.
        /// </summary>
        WeakEventHandler<UpdateFinishedEventArgs> updateManifestFinishedHandler;
        WeakEventHandler<EnsureUserRegistrationFinishedEventArgs> ensureUserRegistrationFinishedHandler;
        WeakEventHandler<UpdateConferenceFinishedEventArgs> updateConferenceFinishedHandler;
        WeakEventHandler<EventArgs> saoAppResumedHandler;
        /// <summary>
        /// Holds the most recent conference update result.
        /// </summary>
        private UpdateConferenceFinishedEventArgs updateConferenceFinishedEventArgs;

        #endregion

        #region - events -

        public event EventHandler UpdateConferenceFinished;
        public event EventHandler NextButton_Click;

        #endregion

        #region - properties -

        public static LoadingPageViewModel Instance { get; private set; }

        /// <summary>
        /// When set, GoFirstPage opens this URL instead of the first menu page.
        /// </summary>
        public string NavigatingUrl { get; set; }

        public LoadingState State
        {
            get { return state; }
            set
            {
                // Setting the current value again raises no notifications.
                if (state == value)
                    return;
                state = value;
                this.RaisePropertyChanged(() => State);
                // ConferenceAccentColor and IsProgressBarVisible are also announced, so views
                // bound to them refresh together with State.
                this.RaisePropertyChanged(() => ConferenceAccentColor);
                this.RaisePropertyChanged(() => IsProgressBarVisible);
            }
        }

        public bool IsLoadingCompleted
        {
            // Loading also counts as complete when the current conference is marked fully updated
            // and the selected language equals the loaded one, even if State is not yet Done.
            get { return State == LoadingState.Done || ((SettingManager.GetIsConferenceFullyUpdated(SettingManager.CurrentConferenceInternalName)) && SettingManager.SelectedLanguage == SettingManager.LoadedLanguage); }
        }

        public bool IsProgressBarVisible
        {
            // The bar stays visible in the Unknown, InProgress and Failed states.
            get { return state != LoadingState.Done; }
        }

        public bool ShowWelcomeTour
        {
            get { return ApplicationConstants.WelcomeTourImages.Any(); }
        }

        public bool ShowNextButton
        {
            // The Next button is needed only when the tour has more than one image.
            get { return ApplicationConstants.WelcomeTourImages.Count() > 1; }
        }

        public IEnumerable<string> WelcomeTourImages
        {
            get
            {
                // Each name gets a language suffix before its extension, e.g. "tour.png" with
                // currentLanguage "de" becomes "tour_de.png"; with no current language the first
                // supported language is used.
                return ApplicationConstants.WelcomeTourImages.Select(name =>
                    string.Format("{0}_{1}{2}", 
                    System.IO.Path.GetFileNameWithoutExtension(name),
                    string.IsNullOrEmpty(currentLanguage) ? ApplicationConstants.SupportedLanguage.First() : currentLanguage, System.IO.Path.GetExtension(name)));
            }
        }

        public double LoadingPercentage
        {
            // The value is read from UpdateManager; UpdateManager_LoadingPercentageChanged raises
            // the change notification.
            get { return UpdateManager.LoadingPercentage; }
        }
   
        public string LoadingMessage
        {
            get { return ViewLocalizationStrings.Instance.LoadingPageViewLoadingText; }
        }

        public Action<List<LanguageFormat>> ShowLanguageSelectiorDialog { get; set;}

        public MvxCommand<LanguageFormat> LanguageSelectedCommand
        {
            get
            {
                // A new command is built on each read; a non-null choice resumes loading with that
                // language, while a null choice closes this page.
                return new MvxCommand<LanguageFormat>(selectedLang =>
                                                      {
                                                          if (selectedLang != null)
                                                          {
                                                              State = LoadingState.InProgress;
                                                              sao.PopupRequestedCompleted(selectedLang);
                                                              // The message is re-announced so the view reads the
                                                              // localized text again after the language choice.
                                                              this.RaisePropertyChanged(() => LoadingMessage);
                                                          }
                                                          else
                                                          {
                                                              Close(this);
                                                          }
                                                      });
            }
        }

        public MvxCommand StartCommand { get; private set; }

        public MvxCommand NextCommand { get; private set; }

        #endregion

        #region - public methods -

        /// <summary>
        /// Handles conference update results: success for the current conference detaches the
        /// loading handlers, refreshes the menu and shows the welcome tour or navigates; failure
        /// re-attaches the manifest and registration handlers and reports the error.
        /// </summary>
        public void UpdateManager_UpdateConferenceFinished(object sender, UpdateConferenceFinishedEventArgs e)
        {
            updateConferenceFinishedEventArgs = e;
            
            // The public event is raised only on success with a listener, and the conference
            // handler is then detached.
            if (e.Success && UpdateConferenceFinished != null)
            { 
                UpdateManager.UpdateConferenceFinished -= updateConferenceFinishedHandler.Handler;
                UpdateConferenceFinished(this, new EventArgs());
            }
            
            if (!updateConferenceFinishedEventArgs.Success)
            {
                UsersManager.EnsureUserRegistrationFinished -= ensureUserRegistrationFinishedHandler.Handler;
                UsersManager.EnsureUserRegistrationFinished += ensureUserRegistrationFinishedHandler.Handler;
                UpdateManager.UpdateManifestFinished -= updateManifestFinishedHandler.Handler;
                UpdateManager.UpdateManifestFinished += updateManifestFinishedHandler.Handler;
                ProcessError();
                return;
            }

            // Results for another conference are ignored, and the handlers stay attached for the
            // current one.
            if (updateConferenceFinishedEventArgs.InternalConferenceName != SettingManager.CurrentConferenceInternalName)
                return;
            UsersManager.EnsureUserRegistrationFinished -= ensureUserRegistrationFinishedHandler.Handler;
            UpdateManager.UpdateManifestFinished -= updateManifestFinishedHandler.Handler;
            UpdateManager.UpdateConferenceFinished -= updateConferenceFinishedHandler.Handler;
            MenuListViewModel.Instance.UpdateData();
            MenuListViewModel.Instance.Update();
            // With tour images present, Done hides the progress bar and the user leaves through
            // StartCommand; otherwise navigation happens at once.
            if (ShowWelcomeTour)
            {
                State  = LoadingState.Done;
                return;
            }
            GoFirstPage();
        }

        public void EnsureUserRegistrationFinished(object sender, EnsureUserRegistrationFinishedEventArgs e)
        {
            // Success just detaches this handler; only a failure is reported.
            if (e.Success)
            {
                UsersManager.EnsureUserRegistrationFinished -= ensureUserRegistrationFinishedHandler.Handler;
                return;
            }
            ProcessError();
        }
    
        public void UpdateManifestFinished(object sender, UpdateFinishedEventArgs e)
        {
            if (e.Success)
            {
                UpdateManager.UpdateManifestFinished -= updateManifestFinishedHandler.Handler;
                return;
            }
            // On a manifest failure the registration handler is attached again before the error is
            // reported.
            UsersManager.EnsureUserRegistrationFinished += ensureUserRegistrationFinishedHandler.Handler;
            ProcessError();
        }

        private void UpdateManager_LoadingPercentageChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged("LoadingPercentage");
        }

        /// <summary>
        /// Unknown keeps the progress bar visible while the dialog is open; the view-supplied
        /// dialog action runs on the main thread.
        /// </summary>
        private void Sao_PopupRequested(object sender, LanguagePopupRequestEventArgs e)
        {
            State = LoadingState.Unknown;
            InvokeOnMainThread(() => ShowLanguageSelectiorDialog(e.SupportedLanguages));
        }

        /// <summary>
        /// Only one branch runs: the registration flag restarts the update through the start
        /// object, the conference flag reloads the current conference in the selected language, and
        /// otherwise a non-empty newLanguage reloads it in that language.
        /// </summary>
        public void Init(string ensureUserRegistrationFlag, string updateConferenceFlag, string newLanguage, string previousLanguage, string selectConference)
        {
            this.previousLanguage = previousLanguage;
            if (!String.IsNullOrWhiteSpace(ensureUserRegistrationFlag))
            {
                sao.StartUpdate(null);
            }
            else if (!String.IsNullOrWhiteSpace(updateConferenceFlag))
            {
                Mvx.Resolve<IInternetActivityReporter>().AddInternetActivity();
                // The start object's handler is detached before being attached so it receives the
                // reload result only once.
                UpdateManager.UpdateConferenceFinished -= sao.UpdateManager_UpdateConferenceFinished;
                UpdateManager.UpdateConferenceFinished += sao.UpdateManager_UpdateConferenceFinished;
                UpdateManager.ReloadConference(EntitiesManager.CurrentConference, SettingManager.SelectedLanguage);
            }
            else
            {
                this.newLanguage = newLanguage;
                if (!String.IsNullOrWhiteSpace(newLanguage))
                {
                    RefreshCurrentLanguage();
                    Mvx.Resolve<IInternetActivityReporter>().AddInternetActivity();
                    UpdateManager.ReloadConference(EntitiesManager.CurrentConference, newLanguage);
                }
            }
        }

        #endregion

        #region - private helpers -

        private void ProcessError()
        {
            State = LoadingState.Failed;
            
            // A pending language change lets the user retry it or go back to the previous
            // language, which also marks the conference fully updated so the old data is used.
            if (!string.IsNullOrWhiteSpace(newLanguage))
            {
                ShowPrompt(string.Format(LocalizationStrings.LoadingPageViewModelChangeLanguageError, newLanguage), result =>
                {
                    if (result)
                    {
                        ChangeLanguage(newLanguage);
                    }
                    else
                    {
                        LocalizationStrings.SetStringsLanguage(previousLanguage);
                        SettingManager.SelectedLanguage = previousLanguage;
                        SettingManager.SetIsConferenceFullyUpdated(EntitiesManager.CurrentConference.InternalName, true);
                        UpdateManager.UpdateManifestFinished -= updateManifestFinishedHandler.Handler;
                        GoFirstPage();
                    }
                });
                return;
            }
            // Without a language change, a positive answer asks the start object to resume.
            ShowPrompt(LocalizationStrings.LoadingPageViewModelReportError, result =>
                {
                    if (result)
                    {
                        sao.Resume();
                    }
                });
        }

        private void Sao_AppResumed(object sender, EventArgs e)
        {
            // After a resume the conference handler is attached again, without duplication, and
            // State becomes Done or InProgress from the loading check.
            UpdateManager.UpdateConferenceFinished -= updateConferenceFinishedHandler.Handler;
            UpdateManager.UpdateConferenceFinished += updateConferenceFinishedHandler.Handler;
            var isComplete = IsLoadingCompleted || State == LoadingState.Done;
            State = isComplete ? LoadingState.Done : LoadingState.InProgress;
        }

        private void ChangeLanguage(string newLang)
        {
            State = LoadingState.InProgress;
            RefreshCurrentLanguage();
            AddInternetActivity();
            // The three handlers are detached and then attached, so each listens exactly once for
            // the new reload's results.
            UpdateManager.UpdateManifestFinished -= updateManifestFinishedHandler.Handler;
            UsersManager.EnsureUserRegistrationFinished -= ensureUserRegistrationFinishedHandler.Handler;
            UpdateManager.UpdateConferenceFinished -= updateConferenceFinishedHandler.Handler;
            UpdateManager.UpdateManifestFinished += updateManifestFinishedHandler.Handler;
            UsersManager.EnsureUserRegistrationFinished += ensureUserRegistrationFinishedHandler.Handler;
            UpdateManager.UpdateConferenceFinished += updateConferenceFinishedHandler.Handler;
            UpdateManager.ReloadConference(EntitiesManager.CurrentConference, newLang);
            // LoadedLanguage is written after the reload call, and IsLoadingCompleted compares it
            // with SelectedLanguage.
            SettingManager.LoadedLanguage = newLang;
        }

        public override void Clear()
        {
            base.Clear();
            // Also clears the static reference and detaches the update, manifest, progress and
            // resume handlers.
            Instance = null;
            UpdateManager.UpdateConferenceFinished -= updateConferenceFinishedHandler.Handler;
            UpdateManager.UpdateManifestFinished -= updateManifestFinishedHandler.Handler;
            UpdateManager.LoadingPercentageChanged -= UpdateManager_LoadingPercentageChanged;
            sao.AppResumed -= saoAppResumedHandler.Handler;
        }

        private void GoFirstPage()
        {
            var presenter = (NortarenPresenter)Mvx.Resolve<IMvxViewPresenter>();
            // The method returns without navigating while the fragment container is finishing or
            // has saved its instance state, so the loading page stays.
            if (presenter.FragmentContainer.IsFinishing || presenter.FragmentContainer.IsAfterSaveInstanceState)
                return;
            Instance = null;
            sao.AppResumed -= saoAppResumedHandler.Handler;
            if (NavigatingUrl != null)
            {
                ApplicationUriHelper.OpenApplicationUrl(NavigatingUrl, null);
                return;
            }
            MenuListViewModel.Instance.NavigateFirstPage();
        }

        private void GoNext()
        {
            // The view subscribes to this event to move to the next tour image.
            if(NextButton_Click != null)
                NextButton_Click(this, new EventArgs()); 
        }
    
        private void RefreshCurrentLanguage()
        {
            var lang = SettingManager.SelectedLanguage;
            // A pending newLanguage wins over the selection, e.g. SelectedLanguage "en-US" with
            // newLanguage "fr-FR" gives "fr-FR".
            if (lang == null || (newLanguage != null && newLanguage != lang))
                lang = newLanguage;
            // Only the first two characters are kept, so "fr-FR" becomes "fr"; null or empty
            // values are kept as they are.
            currentLanguage = string.IsNullOrEmpty(lang) ? lang : lang.Remove(2);
        }
        #endregion
    }
}
