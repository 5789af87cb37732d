/*
 * One entry in the language selector list. Tapping it switches the app to that conference and
 * language and then restarts loading.
 */
using Cirrious.MvvmCross.Interfaces.ServiceProvider;
using QuaroLin.Nortaren.DataManifest;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.ViewModels.BasedViewModels;
using Cirrious.MvvmCross.ExtensionMethods;
using Nortaren.ApplicationObjects;

namespace Nortaren.ViewModels
{
    public class LanguageSelectorItemViewModel : ListItemViewModel<BusinessEntityBase>, IMvxServiceConsumer
    {
        private ConferenceManifest conference;

        public LanguageSelectorItemViewModel(LanguageFormat language, ConferenceManifest conference)
        {
            this.conference = conference;
            this.LanguageTitle = language.LanguageTitle;
            this.LanguageCode = language.LanguageCode;
        }

        public string LanguageCode { get; set; }
        public string LanguageTitle { get; set; }

        /// <summary>
        /// Order matters. The conference, language setting and localized strings are switched
        /// before UpdateConference reads CurrentConference, the internet activity is marked before
        /// the update starts, and navigation to the loading page comes last.
        /// </summary>
        protected override void TapAction()
        {
            EntitiesManager.CurrentConference = this.conference;
            SettingManager.SelectedLanguage = this.LanguageCode;
            LocalizationStrings.SetStringsLanguage(this.LanguageCode);
            this.GetService<IInternetActivityReporter>().AddInternetActivity();

            UpdateManager.UpdateConference(EntitiesManager.CurrentConference);
            RequestNavigate<LoadingPageViewModel>(true);
        }
    }
}
