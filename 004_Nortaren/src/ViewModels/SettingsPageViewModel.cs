/*
 * Settings page model that offers a language picker built from code|title entries and passes the
 * notification, push and geolocation switches straight through to SettingManager. Picking a
 * language sets LanguageSelectedIndex, whose setter asks the user to confirm the change. On yes,
 * the strings and the conference reload and the app navigates to the loading page; on no, the
 * index reverts to lastSelectedIndex.
 */
using Cirrious.MvvmCross.Commands;
using System.Collections.Generic;
using System;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.ApplicationObjects;

namespace Nortaren.ViewModels
{
    /// <summary>
    /// Holds one parsed supported-language entry: its code and its display title.
    /// </summary>
    public class LanguageFormat
    {
        public string LanguageCode { get; set; }
        public string LanguageTitle { get; set; }

    }
    public class SettingsPageViewModel : BasePageViewModel
    {
        public SettingsPageViewModel()
        {
            SupportedLanguage = new List<LanguageSelectorItemViewModel>();
            int i = 0;
            // Stays 0 when no entry matches the saved language.
            int selectedIndex = i;

            foreach (var lng in ApplicationConstants.SupportedLanguage)
            {
                // Each entry has the form code|title; for example, "en|English" gives the code en
                // and the title English.
                string[] parts = lng.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                var item = new LanguageFormat();
                item.LanguageCode = parts[0];
                item.LanguageTitle = parts[1];
                if (item.LanguageCode == CurrentLanguage)
                {
                    selectedIndex = i;
                }

                SupportedLanguage.Add(new LanguageSelectorItemViewModel(item, Mobile.Core.BL.Managers.EntitiesManager.CurrentConference));
                i++;
            }

            // The setter runs here. For a nonzero index it calls ChangeApplicationLanguage, but
            // that entry's code equals CurrentLanguage, so no prompt appears.
            LanguageSelectedIndex = selectedIndex;
            // Remembers the confirmed index so that a rejected prompt can restore it.
            lastSelectedIndex = selectedIndex;

        }


        #region Static
        public static string StaticTitle
        {
            get
            {
                return Localization.LocalizationStrings.Instance.SettingsPageViewModelStaticTitle;
            }
        }
        #endregion

        public override string Title
        {
            get
            {
                return LocalizationStrings.SettingsPageViewModelStaticTitle;
            }
        }

        public bool VisibleLanguageSelector
        {
            get
            {
                // The picker appears only when there are two or more languages.
                if (SupportedLanguage.Count > 1)
                    return true;
                return false;

            }
        }

        public List<LanguageSelectorItemViewModel> SupportedLanguage { get; set; }

        public string CurrentLanguage
        {
            get
            {
                return SettingManager.SelectedLanguage;
            }

        }

        public MvxRelayCommand<int> SelectionChangedCommand
        {
            get
            {
                return new MvxRelayCommand<int>(
                    (n) =>
                    {
                        // Goes through the setter, which may prompt for a language change.
                        LanguageSelectedIndex = n;
                    });
            }
        }


        private int languageSelectedIndex;
        /// <summary>
        /// Holds the last index the user confirmed, or the index found during construction.
        /// </summary>
        private int lastSelectedIndex;
        public int LanguageSelectedIndex
        {
            get
            {
                return this.languageSelectedIndex;
            }
            set
            {
                // Only a different index triggers the change flow and the notification.
                if (languageSelectedIndex != value)
                {
                    languageSelectedIndex = value;
                    ChangeApplicationLanguage(SupportedLanguage[languageSelectedIndex]);
                    RaisePropertyChanged("LanguageSelectedIndex");
                }
            }
        }

        public bool NotificationsSwitcher
        {
            get
            {
                return SettingManager.NotificationsSwitcher;
            }
            set
            {
                SettingManager.NotificationsSwitcher = value;
            }
        }

        public UserSelectableBool PushSwitcher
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

        public UserSelectableBool GeoLocationSwitcher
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

        public void ChangeApplicationLanguage(LanguageSelectorItemViewModel language)
        {
            // Choosing the language already in use shows no prompt.
            if (CurrentLanguage != language.LanguageCode)
            {
                var message = LocalizationStrings.SettingsPageViewModelMessageTextPert1 + language.LanguageTitle + LocalizationStrings.SettingsPageViewModelMessageTextPert2;
                ShowPrompt(message, new System.Action<bool>(
                    (result) =>
                    {
                        if (result)
                        {

                            // On confirm, it marks internet activity, switches the strings,
                            // reloads the conference in the new language, and then opens the
                            // loading page.
                            AddInternetActivity();
                            LocalizationStrings.SetStringsLanguage(language.LanguageCode);
                            UpdateManager.ReloadConference(EntitiesManager.CurrentConference, language.LanguageCode);
                            RequestNavigate<LoadingPageViewModel>(new { languageCode = language.LanguageCode });
                            // Records the accepted choice as the fallback for later rejections.
                            lastSelectedIndex = LanguageSelectedIndex;
                        }
                        else
                        {
                            // Rejecting restores the old index. For example, going from index 1
                            // back to 0 re-enters the setter, whose ChangeApplicationLanguage call
                            // sees the current language and shows no second prompt.
                            LanguageSelectedIndex = lastSelectedIndex;
                        }
                    }
                    ));

            }
        }

    }
}
