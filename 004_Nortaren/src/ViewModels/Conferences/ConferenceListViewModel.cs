/*
 * Backs the conference list page and the opening of a conference. UpdateData wraps each known
 * conference in an item view model that points back here. A tap calls NavigateConference, which
 * chooses a language, makes the conference current, starts its update and navigates. When no
 * language can be chosen automatically, the conference is kept in nowSelectingConference and the
 * view's dialog callback is shown with the supported languages. The bound LanguageSelectedCommand
 * then finishes the work through LanguageSelected.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Graphics;
using Cirrious.MvvmCross.Commands;
using Cirrious.MvvmCross.ExtensionMethods;
using System.Collections.Generic;
using System.Linq;
using System;
using Android.Graphics.Drawables;

namespace Nortaren.ViewModels.Conferences
{
    using Nortaren.ApplicationObjects;
    using Nortaren.Mobile.Core.BL.Managers;
    using Nortaren.ViewModels.BasedViewModels;
    using Nortaren.ViewModels.Catalog;
    using Nortaren.ViewModels.Menu;
    using QuaroLin.Nortaren.DataManifest;
    using System.Globalization;

    public class ConferenceListViewModel : BasePageViewModel
    {
        /// <summary>
        /// Holds the conference between showing the language dialog and the user's choice;
        /// LanguageSelected reads it.
        /// </summary>
        private ConferenceManifest nowSelectingConference;

        public List<ConferenceListItemViewModel> ConferenceList { get; private set; }

        public override string Title 
        { 
            get 
            {
                return LocalizationStrings.ConferenceListViewModelTitle;
            } 
        }

        public bool IsVisibilityMessageAbouteDeleteCurrentConference
        {
            get
            {
                // True when a conference name is stored in settings but no current conference is
                // loaded.
                if (SettingManager.CurrentConferenceInternalName != null
                    && EntitiesManager.CurrentConference == null)
                {
                    return true;
                }
                return false;
            }
        }

        public Android.Graphics.Color BadgeConferenceColor
        {
            get
            {
                var badgeColor = ConferenceColor;
                badgeColor.A = 78;
                return badgeColor;
            }
        }

        /// <summary>
        /// Set by the view; ShowLanguageSelectorPopup calls it without a null check, so it must be
        /// assigned before any conference needs the dialog.
        /// </summary>
        public Action<List<LanguageFormat>> ShowLanguageSelectiorDialog { get; set; }
        public MvxRelayCommand<LanguageFormat> LanguageSelectedCommand
        {
            get
            {
                // A new command is created on each read; a null selection does nothing.
                return new MvxRelayCommand<LanguageFormat>((LanguageFormat selectedLang) =>
                {
                    if (selectedLang != null)
                    {
                        LanguageSelected(selectedLang);
                    }
                });
            }
        }

        public bool MenuVisibilityButton
        {
            get
            {
                return EntitiesManager.CurrentConference != null;
            }
        }

        public override void UpdateData()
        {
            base.UpdateData();

            // Rebuilt on each call; each item holds this view model so that a tap can navigate.
            ConferenceList = EntitiesManager.Conferencies
                .Select(o => new ConferenceListItemViewModel(this) { Item = o })
                .ToList();

            RaisePropertyChanged("ConferenceList");
        }

        public void NavigateConference(ConferenceManifest conferenceManifest)
        {
            // Fast path for a conference whose data is already fully updated: keep the stored
            // language, refresh the menu, start an update and go straight to the first page.
            if (SettingManager.GetIsConferenceFullyUpdated(conferenceManifest.InternalName))
            {
                EntitiesManager.CurrentConference = conferenceManifest;

                LocalizationStrings.SetStringsLanguage(SettingManager.SelectedLanguage);
                
                MenuListViewModel.Instance.UpdateData();

                this.GetService<IInternetActivityReporter>().AddInternetActivity();
                UpdateManager.UpdateConference(EntitiesManager.CurrentConference);

                MenuListViewModel.ResetMainMenu();

                HomeViewModel.NavigateFirstPage();

                return;
            }

            // The two-letter code of the device UI language, e.g. "en", matched against the
            // supported entries below.
            string currentLanguage = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

            string languageCode = null;
            // With only one supported language, its code (the text before '|') is used without
            // asking; the loading page opens and this page closes.
            if (ApplicationConstants.SupportedLanguage.Length == 1)
            {
                EntitiesManager.CurrentConference = conferenceManifest;
                languageCode = ApplicationConstants.SupportedLanguage.First().Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)[0];
                SettingManager.SelectedLanguage = languageCode;
                LocalizationStrings.SetStringsLanguage(SettingManager.SelectedLanguage);
                this.GetService<IInternetActivityReporter>().AddInternetActivity();
                UpdateManager.UpdateConference(EntitiesManager.CurrentConference);

                MenuListItemViewModel.ClearTop();
                RequestNavigate<LoadingPageViewModel>(true);
                RequestClose(this);
                return;
            }
            foreach (var language in ApplicationConstants.SupportedLanguage)
            {
                // An entry such as "en-US|English" splits into "en", "US" and "English" and yields
                // "en-US" when the device language is "en"; a later match overwrites an earlier
                // one.
                var languageParts = language.Split(new[] { '-', '|' }, StringSplitOptions.RemoveEmptyEntries);
                if(languageParts[0] == currentLanguage)
                {
                    languageCode = languageParts[0] + "-" + languageParts[1];
                }
            }

            // This path leaves the list page open, unlike the single-language path.
            if (!string.IsNullOrWhiteSpace(languageCode))
            {
                EntitiesManager.CurrentConference = conferenceManifest;
                SettingManager.SelectedLanguage = languageCode;
                LocalizationStrings.SetStringsLanguage(SettingManager.SelectedLanguage);
                this.GetService<IInternetActivityReporter>().AddInternetActivity();
                UpdateManager.UpdateConference(EntitiesManager.CurrentConference);

                MenuListItemViewModel.ClearTop();
                RequestNavigate<LoadingPageViewModel>(true);
                return;
            }

            // No match: remember the conference and ask the user.
            nowSelectingConference = conferenceManifest;

            ShowLanguageSelectorPopup();
        }

        private void ShowLanguageSelectorPopup()
        {
            var listLanguageFormats = new List<LanguageFormat>();

            foreach (var lang in ApplicationConstants.SupportedLanguage)
            {
                // The text before '|' is the language code, and the text after it is the title
                // shown in the dialog.
                var temp = lang.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                var tempLangFormat = new LanguageFormat();
                tempLangFormat.LanguageCode = temp[0];
                tempLangFormat.LanguageTitle = temp[1];
                listLanguageFormats.Add(tempLangFormat);
            }


            ShowLanguageSelectiorDialog(listLanguageFormats);
        }

        private void LanguageSelected(LanguageFormat lang)
        {
            // Completes the conference chosen in NavigateConference with the picked language, then
            // follows the same steps as the automatic paths.
            EntitiesManager.CurrentConference = nowSelectingConference;
            SettingManager.SelectedLanguage = lang.LanguageCode;
            LocalizationStrings.SetStringsLanguage(lang.LanguageCode);
            this.GetService<IInternetActivityReporter>().AddInternetActivity();
            UpdateManager.UpdateConference(EntitiesManager.CurrentConference);

            MenuListItemViewModel.ClearTop();
            RequestNavigate<LoadingPageViewModel>(true);
            RequestClose(this);
        }
    }
}
