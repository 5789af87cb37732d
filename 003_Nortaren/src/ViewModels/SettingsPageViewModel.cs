/*
 * Backs the settings screen. It builds the language list from separator-split code and title
 * entries and preselects the entry matching the stored language. A change of selection becomes a
 * confirmation prompt: a yes reloads the app in the new language, and a no restores the previous
 * index. Login sets isAuthStateUpdateRequested, and logout subscribes to completion, so that
 * UpdateAuthState later re-raises the two button-visibility properties. The switch properties pass
 * straight through to SettingManager, so the only state held here is the two language indices and
 * the auth flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nortaren.Mobile.Core.BL.Managers;
using System.Windows.Input;
using Nortaren.ApplicationObjects;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.ViewModels.GuideTour;
using System.Threading.Tasks;
using Cirrious.CrossCore;

namespace Nortaren.ViewModels
{
    public class SettingsPageViewModel : BasePageViewModel
    {       
        /// <summary>
        /// Each supported-language entry must split into at least a code and a title, or indexing
        /// lang[1] throws. For example, entries "aa|A" and "bb|B" with stored language "bb" give
        /// two items and index 1. If several entries carry the stored code, the position of the
        /// last one is kept.
        /// </summary>
        public SettingsPageViewModel()
        {
            SupportedLanguage = new List<LanguageSelectorItemViewModel>();
            int selectedIndex = 0;
            int index = selectedIndex;
            bool fixed_selected_index = false;
            foreach (var l in ApplicationConstants.SupportedLanguage)
            {
                var lang = l.Split(languageSeparator, StringSplitOptions.RemoveEmptyEntries);
                var language = new LanguageFormat { LanguageCode = lang[0], LanguageTitle = lang[1] };
                if (!fixed_selected_index && language.LanguageCode == SettingManager.SelectedLanguage)
                {
                    index = selectedIndex;
                }
                SupportedLanguage.Add(new LanguageSelectorItemViewModel(language, fixed_selected_index ? null : EntitiesManager.CurrentConference));

                selectedIndex++;
            }
            // Going through the property runs ChangeApplicationLanguage, but the matched entry's
            // code equals the stored language, so no prompt appears. When nothing matches, index
            // stays 0, which equals the field's default, so the setter does nothing.
            if (!fixed_selected_index)
                this.LanguageSelectedIndex = index;
            // Remembered so a declined language change can restore this position.
            this.lastSelectedIndex = index;
        }

        private static readonly char[] languageSeparator = { '|' };

        private int languageSelectedIndex;
        private int lastSelectedIndex;
        public static string StaticTitle { get { return Localization.LocalizationStrings.Instance.SettingsPageViewModelStaticTitle; } }
        public override string Title { get { return LocalizationStrings.SettingsPageViewModelStaticTitle; } }

        /// <summary>
        /// The selector is shown only when two or more languages are configured.
        /// </summary>
        public bool VisibleLanguageSelector { get { return SupportedLanguage.Count > 1 ? true : false; } }

        public List<LanguageSelectorItemViewModel> SupportedLanguage { get; private set; }

        /// <summary>
        /// A new command is built on every read; executing it routes through the
        /// LanguageSelectedIndex setter, which raises the confirmation prompt.
        /// </summary>
        public MvxCommand<int> SelectionChangedCommand
        {
            get
            {
                return new MvxCommand<int>(delegate(int n) { LanguageSelectedIndex = n; });
            }
        }        

        public ICommand GoAuthentication
        {
            get
            {
                // The flag is set before navigating so that a later UpdateAuthState call without
                // force refreshes the login and logout buttons.
                return new MvxCommand(delegate 
                { 
                    isAuthStateUpdateRequested = true;
                    ShowViewModel<AuthenticationViewModel>(new { enableSkipCounting = false, isNavigatedFromSettingPage = true });
                });
            }
        }
        public ICommand Logout
        {
            get
            {
                return new MvxCommand(delegate
                {
                    ShowPrompt(LocalizationStrings.SettingsLogoutConfirmationMessage, 
                        delegate(bool result)
                        {                           
                            if (result)
                            {
                                IsLoading = true;
                                // The handler is subscribed before the logout starts on a worker
                                // thread, so the completion event cannot fire before anyone
                                // listens.
                                AuthenticationManager.Instance.LogoutCompleted += HandleAuthenticationChanged;
                                Task.Run(delegate { AuthenticationManager.Instance.Logout(); });
                            }
                        }
                    );
                });
            }
        }

        public bool AuthenticationIsSupported
        {
            get
            {
                return AuthenticationManager.CheckIfAuthenticationIsEnabled();
            }
        }

        /// <summary>
        /// A stored ParticipantId marks a logged-in user: login shows only without it, logout only
        /// with it, and both stay hidden while authentication is disabled.
        /// </summary>
        public bool AuthenticationButtonVisibility
        {
            get
            {
                return SettingManager.GetSetting<string>("ParticipantId") == null && AuthenticationManager.CheckIfAuthenticationIsEnabled();
            }
        }

        public bool LogoutButtonVisibility
        {
            get
            {
                return AuthenticationManager.CheckIfAuthenticationIsEnabled() && SettingManager.GetSetting<string>("ParticipantId") != null;
            }
        }

        public ICommand StartGuideTour
        {
            get
            {
                return new MvxCommand(delegate {
                                ShowViewModel<GuideTourViewModel>();
                                });
            }
        }

        public bool GuideTourButtonVisibility
        {
            get
            {
                // The tour button appears only when at least one welcome tour image is configured.
                return ApplicationConstants.WelcomeTourImages.Any();
            }
        }

        private bool isAuthStateUpdateRequested = false;
        /// <summary>
        /// Обновляет состояние кнопок "Вход" и "Выход" если был совершен вход или выход в пред.работе
        /// </summary>
        public void UpdateAuthState(bool force = false)
        {
            // Clearing the flag makes a non-forced refresh happen once per requested update; force
            // refreshes regardless.
            if (force || isAuthStateUpdateRequested)
            {
                isAuthStateUpdateRequested = false;
                this.RaisePropertyChanged(() => LogoutButtonVisibility);
                this.RaisePropertyChanged(() => AuthenticationButtonVisibility); 
            }
        }

        /// <summary>
        /// Both events are detached so that one notification is handled once and repeated logouts
        /// don't stack handlers. The UI update is marshalled to the main thread because the event
        /// can arrive from the background logout task.
        /// </summary>
        public void HandleAuthenticationChanged(AuthenticationManager.AuthenticationEventArg obj)
        {
            AuthenticationManager.Instance.LoginCompleted -= HandleAuthenticationChanged;
            AuthenticationManager.Instance.LogoutCompleted -= HandleAuthenticationChanged;

            this.InvokeOnMainThread(delegate
            {
                IsLoading = false;
                UpdateAuthState(true);
            });
        }

        public int LanguageSelectedIndex
        {
            get
            {
                return languageSelectedIndex;
            }
            set
            {
                // The equality guard stops loops: when a declined prompt writes lastSelectedIndex
                // back, the setter calls ChangeApplicationLanguage with the old entry, whose code
                // matches the stored language, so no second prompt appears.
                if (languageSelectedIndex != value)
                {
                    languageSelectedIndex = value;

                    // A value outside the SupportedLanguage range throws here after the field has
                    // already been updated.
                    ChangeApplicationLanguage(SupportedLanguage[languageSelectedIndex]);
                    RaisePropertyChanged("LanguageSelectedIndex");
                }
            }
        }

        public void ChangeApplicationLanguage(LanguageSelectorItemViewModel language)
        {
            // Only a code different from the stored one prompts; choosing the current language is
            // a no-op.
            if (SettingManager.SelectedLanguage != language.LanguageCode)
            {
                ShowPrompt(LocalizationStrings.SettingsPageViewModelMessageTextPert1 + language.LanguageTitle + LocalizationStrings.SettingsPageViewModelMessageTextPert2,
                                               delegate(bool result)
                                               {
                                                   if (result)
                                                   {
                                                       LocalizationStrings.SetStringsLanguage(language.LanguageCode);

                                                       // The stored fully-updated mark for the current
                                                       // conference is reset before navigating to the
                                                       // loading page.
                                                       SettingManager.SetIsConferenceFullyUpdated(EntitiesManager.CurrentConference.InternalName, false);

                                                       // The new and the stored language codes both go to
                                                       // the loading page, and the back stack is cleared so
                                                       // the user cannot return to this page.
                                                       ShowViewModel<LoadingPageViewModel>(new { newLanguage = language.LanguageCode, previousLanguage = SettingManager.SelectedLanguage }, ClearBackstackPresentationBundle, new MvxRequestedBy());

                                                       lastSelectedIndex = LanguageSelectedIndex;
                                                   }
                                                   else
                                                   {
                                                       // Example: last index 0, user picks 2 and declines,
                                                       // the setter receives 0, sees entry 0 matches the
                                                       // stored language and shows no prompt.
                                                       LanguageSelectedIndex = lastSelectedIndex;
                                                   }
                                               });
            }
        }

        /// <summary>
        /// These switches hold no local state; each read and write goes directly to SettingManager.
        /// A change of the notifications switch also goes to the favourites manager, which updates the reminders.
        /// </summary>
        public bool NotificationsSwitcher
        {
            get
            {
                return SettingManager.NotificationsSwitcher;
            }
            set
            {
                SettingManager.NotificationsSwitcher = value;
                Mvx.Resolve<IFavoritesManager>().ChangeAlarmsSettins(value);
            }
        }
        public Nortaren.Mobile.Core.BL.Managers.UserSelectableBool PushSwitcher
        {
            get
            {
                return SettingManager.EnablePushNotifications;
            }
            set
            {
                SettingManager.EnablePushNotifications = value;
            }
        }
        public Nortaren.Mobile.Core.BL.Managers.UserSelectableBool GeoLocationSwitcher
        {
            get
            {
                return SettingManager.EnableGeoLocation;
            }
            set
            {
                SettingManager.EnableGeoLocation = value;
            }
        }
    }
}
