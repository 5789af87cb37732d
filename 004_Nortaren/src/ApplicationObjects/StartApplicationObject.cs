/*
 * Drives app start-up and resume. It chooses the first screen, then chains user registration, the
 * manifest update and the conference update through manager events. Start and Resume each count
 * one internet activity and call UsersManager.EnsureUserRegistration; a successful registration
 * starts UpdateManager.UpdateManifest. The manifest handler selects the conference and the
 * language, raises PopupRequested when the device language cannot be matched, and triggers
 * UpdateConference. A conference awaiting a language choice is held until PopupRequestedCompleted.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Cirrious.MvvmCross.ExtensionMethods;
using Cirrious.MvvmCross.Interfaces.ServiceProvider;
using Cirrious.MvvmCross.Interfaces.ViewModels;
using Cirrious.MvvmCross.ViewModels;
using QuaroLin.Nortaren.DataManifest;
using Nortaren.Localization;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.ViewModels;
using Nortaren.ViewModels.Conferences;

namespace Nortaren.ApplicationObjects
{
    public class StartApplicationObject : MvxApplicationObject, IMvxStartNavigation, IMvxServiceConsumer
    {
        /// <summary>
        /// Conference found in the manifest while the language popup is open;
        /// PopupRequestedCompleted makes it current once a language is chosen.
        /// </summary>
        private ConferenceManifest nowSelectingConference;

        /// <summary>
        /// Stays null until a view subscribes, so it is checked before being raised.
        /// </summary>
        private EventHandler<LanguagePopupRequestEventArgs> _popupRequested;

        public StartApplicationObject()
        {
        }

        public event EventHandler<LanguagePopupRequestEventArgs> PopupRequested
        {
            // Retries until no other thread swapped the chain between the read and the
            // compare-exchange, so concurrent subscriptions are not lost.
            add
            {
                EventHandler<LanguagePopupRequestEventArgs> handler = _popupRequested;
                EventHandler<LanguagePopupRequestEventArgs> assumed;

                do
                {
                    assumed = handler;
                    EventHandler<LanguagePopupRequestEventArgs> desired = (EventHandler<LanguagePopupRequestEventArgs>) Delegate.Combine(assumed,
                                                                                                value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _popupRequested, desired, assumed);
                }
                while (handler != assumed);
            }
            remove
            {
                EventHandler<LanguagePopupRequestEventArgs> handler = _popupRequested;
                EventHandler<LanguagePopupRequestEventArgs> assumed;

                do
                {
                    assumed = handler;
                    EventHandler<LanguagePopupRequestEventArgs> desired = (EventHandler<LanguagePopupRequestEventArgs>) Delegate.Remove(assumed,
                                                                                                value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _popupRequested, desired, assumed);
                }
                while (handler != assumed);
            }
        }

        public List<LanguageFormat> SupportedLanguage { get; set; }
        /// <summary>
        /// Unlike the favorites events, this field starts null, so Resume checks it before raising.
        /// </summary>
        private EventHandler _appResumed;

        public event EventHandler AppResumed
        {
            add
            {
                EventHandler handler = _appResumed;
                EventHandler assumed;

                do
                {
                    assumed = handler;
                    EventHandler desired = (EventHandler) Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _appResumed, desired, assumed);
                }
                while (handler != assumed);
            }
            remove
            {
                EventHandler handler = _appResumed;
                EventHandler assumed;

                do
                {
                    assumed = handler;
                    EventHandler desired = (EventHandler) Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _appResumed, desired, assumed);
                }
                while (handler != assumed);
            }
        }

        public bool ApplicationCanOpenBookmarks
        {
            get { return true; }
        }

        /// <summary>
        /// Both manager events are subscribed before EnsureUserRegistration is called, so a finish
        /// raised during that call is still handled.
        /// </summary>
        public void Start()
        {
            UpdateManager.UpdateManifestFinished += UpdateManager_UpdateManifestFinished;
            UsersManager.EnsureUserRegistrationFinished += UsersManager_EnsureUserRegistrationFinished;

            // A stored manifest plus a fully updated current conference go straight to the home
            // page; otherwise the loading page is shown.
            if (SettingManager.ManifestString != null && EntitiesManager.CurrentConference != null && SettingManager.GetIsConferenceFullyUpdated(EntitiesManager.CurrentConference.InternalName))
            {
                HomeViewModel.NavigateFirstPage();
            }
            else if (!string.IsNullOrWhiteSpace(SettingManager.SelectedLanguage))
            {
                RequestNavigate<LoadingPageViewModel>();
            }
            else
            {
                var twoLetterCodeLanguage = Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
                foreach (var language in ApplicationConstants.SupportedLanguage)
                {
                    // Example: "ru-Ru|title" splits on '-' and '|' into "ru", "Ru" and the title.
                    // A culture whose two-letter name is "ru" then stores "ru-Ru". The loop has no
                    // break, so if several entries match, the last one wins.
                    var splitted = language.Split(new[] { '-', '|' }, StringSplitOptions.RemoveEmptyEntries);
                    if (splitted[0] == twoLetterCodeLanguage)
                    {
                        SettingManager.SelectedLanguage = splitted[0] + "-" + splitted[1];
                    }
                }
                // If nothing matched, the first entry's first five characters are used, e.g.
                // "ru-Ru"; this relies on every code being exactly five characters long.
                if (string.IsNullOrWhiteSpace(SettingManager.SelectedLanguage))
                {
                    var lang = ApplicationConstants.SupportedLanguage.First();
                    SettingManager.SelectedLanguage = lang.Substring(0,5);
                }
                RequestNavigate<LoadingPageViewModel>();
            }
            // One activity is counted here; the registration and manifest handlers below remove it
            // on several of their paths.
            this.GetService<IInternetActivityReporter>().AddInternetActivity();
            UsersManager.EnsureUserRegistration();
        }

        /// <summary>
        /// Raises AppResumed, then restarts the same registration-and-manifest chain as Start.
        /// </summary>
        public void Resume()
        {
            if (_appResumed != null)
            {
                _appResumed(this, EventArgs.Empty);
            }
            // Removing before adding leaves each handler attached exactly once, whether or not the
            // previous run already unsubscribed it; -= on an absent handler does nothing.
            UpdateManager.UpdateManifestFinished -= UpdateManager_UpdateManifestFinished;
            UsersManager.EnsureUserRegistrationFinished -= UsersManager_EnsureUserRegistrationFinished;
            UpdateManager.UpdateManifestFinished += UpdateManager_UpdateManifestFinished;
            UsersManager.EnsureUserRegistrationFinished += UsersManager_EnsureUserRegistrationFinished;
            this.GetService<IInternetActivityReporter>().AddInternetActivity();
            UsersManager.EnsureUserRegistration();
        }

        /// <summary>
        /// Called with the language chosen in the popup. It makes the remembered conference
        /// current, applies the language to settings and localized strings, and starts the
        /// conference update with a new activity counted.
        /// </summary>
        public void PopupRequestedCompleted(LanguageFormat selectedItem)
        {
            EntitiesManager.CurrentConference = nowSelectingConference;
            SettingManager.SelectedLanguage = selectedItem.LanguageCode;
            LocalizationStrings.Instance.SetStringsLanguage(selectedItem.LanguageCode);
                
            this.GetService<IInternetActivityReporter>().AddInternetActivity();
            UpdateManager.UpdateConference(EntitiesManager.CurrentConference);
        }

        /// <summary>
        /// Unsubscribes itself at the end on both success and failure, so it runs once per
        /// subscription.
        /// </summary>
        private void UpdateManager_UpdateManifestFinished(object sender, UpdateFinishedEventArgs e)
        {
            if (e.Success)
            {
                if (EntitiesManager.CurrentConference == null)
                {
                    // With no current conference, exactly one conference and no stored conference
                    // name lead to automatic language selection.
                    if (EntitiesManager.Conferencies.Count == 1 && SettingManager.CurrentConferenceInternalName == null)
                    {
                        var twoLetterCodeLanguage = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                        string finalLanguage = null;

                        var conferenceManifest = EntitiesManager.Conferencies.First();

                        var supportedLanguage = new List<LanguageFormat>();

                        // With one supported language there is nothing to ask: the part before '|'
                        // (e.g. "ru-Ru") is stored and applied, and the sole conference is
                        // updated.
                        if (ApplicationConstants.SupportedLanguage.Length == 1)
                        {
                            EntitiesManager.CurrentConference = conferenceManifest;
                            finalLanguage = ApplicationConstants.SupportedLanguage.First().Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)[0];
                            SettingManager.SelectedLanguage = finalLanguage;
                            LocalizationStrings.Instance.SetStringsLanguage(SettingManager.SelectedLanguage);
                            UpdateManager.UpdateConference(EntitiesManager.CurrentConference);
                        }
                        else
                        {
                            // Every entry becomes a LanguageFormat for the popup, and one matching
                            // the UI culture's two-letter code is chosen directly. This compares
                            // against CurrentUICulture, while Start uses the thread's
                            // CurrentCulture.
                            foreach (var language in ApplicationConstants.SupportedLanguage)
                            {
                                var splitted = language.Split(new[] { '-', '|' }, StringSplitOptions.RemoveEmptyEntries);

                                if (splitted[0] == twoLetterCodeLanguage)
                                {
                                    finalLanguage = splitted[0] + "-" + splitted[1];
                                }

                                var languageFormat = new LanguageFormat();
                                languageFormat.LanguageCode = splitted[0] + "-" + splitted[1];
                                // The third split part is the display title after '|'.
                                languageFormat.LanguageTitle = splitted[2];
                                supportedLanguage.Add(languageFormat);
                            }

                            if (!string.IsNullOrWhiteSpace(finalLanguage))
                            {
                                EntitiesManager.CurrentConference = conferenceManifest;
                                SettingManager.SelectedLanguage = finalLanguage;
                                LocalizationStrings.Instance.SetStringsLanguage(SettingManager.SelectedLanguage);
                                UpdateManager.UpdateConference(EntitiesManager.CurrentConference);
                            }
                            else
                            {
                                // With no match, the activity is released while the user chooses,
                                // and the conference waits in nowSelectingConference for
                                // PopupRequestedCompleted.
                                this.GetService<IInternetActivityReporter>().RemoveInternetActivity();
                                nowSelectingConference = conferenceManifest;
                                if (_popupRequested != null)
                                    _popupRequested(this, new LanguagePopupRequestEventArgs() { SupportedLanguages = supportedLanguage });
                            }
                        }
                    }
                    else
                    {
                        // Zero or several conferences, or a stored conference name without a
                        // current conference, lead to the conference list instead.
                        this.GetService<IInternetActivityReporter>().RemoveInternetActivity();
                        RequestNavigate<ConferenceListViewModel>(true);
                    }
                }
                else
                {
                    // A current conference only needs refreshing. Declaring the variable first
                    // lets the lambda remove itself, so it runs once and releases the activity
                    // when the update finishes.
                    EventHandler<UpdateConferenceFinishedEventArgs> updateManager_UpdateConferenceFinished = null;
                    updateManager_UpdateConferenceFinished = (s, e1) =>
                    {
                        UpdateManager.UpdateConferenceFinished -= updateManager_UpdateConferenceFinished;
                        this.GetService<IInternetActivityReporter>().RemoveInternetActivity();
                    };
                    UpdateManager.UpdateConferenceFinished += updateManager_UpdateConferenceFinished;
                    UpdateManager.UpdateConference(EntitiesManager.CurrentConference);
                }
            }
            else
            {
                this.GetService<IInternetActivityReporter>().RemoveInternetActivity();
            }
            UpdateManager.UpdateManifestFinished -= UpdateManager_UpdateManifestFinished;
        }

        /// <summary>
        /// On success, registration leads into the manifest update and this handler detaches. On
        /// failure it stays subscribed, and Resume re-attaches it only once.
        /// </summary>
        private void UsersManager_EnsureUserRegistrationFinished(object sender, EnsureUserRegistrationFinishedEventArgs e)
        {
            if (e.Success)
            {
                UpdateManager.UpdateManifest();
                UsersManager.EnsureUserRegistrationFinished -= UsersManager_EnsureUserRegistrationFinished;
            }
            else this.GetService<IInternetActivityReporter>().RemoveInternetActivity();
        }
    }

    /// <summary>
    /// Sent to the view so it can offer SupportedLanguages; the LanguageCode of the chosen item is
    /// what PopupRequestedCompleted stores.
    /// </summary>
    public class LanguagePopupRequestEventArgs : EventArgs
    {
        public List<LanguageFormat> SupportedLanguages { get; set; }
    }
}
