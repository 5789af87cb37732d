/*
 * Represents one language choice for a conference; tapping it applies that conference and language
 * and navigates to the loading page.
 */
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.SAL;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Localization;
using Nortaren.ViewModels.BasedViewModels;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.DAL;
using QuaroLin.Nortaren.DataManifest;

namespace Nortaren.ViewModels
{
	public class LanguageSelectorItemViewModel : ListItemViewModel<BusinessEntityBase>
	{
		private ConferenceManifest conference;
		public LanguageSelectorItemViewModel(LanguageFormat language, ConferenceManifest conference)
		{
			this.conference = conference;
			this.LanguageTitle = language.LanguageTitle;
			this.LanguageCode = language.LanguageCode;
		}

		#region Properties

        public string LanguageCode { get; set; }

        public string LanguageTitle { get; set; }

		#endregion

		#region Methods

		protected override void TapAction()
		{
			// The conference, the stored language and the localization strings are all set before
			// navigating, so the loading page starts with the new language. The navigation passes
			// ClearBackstackPresentationBundle as its presentation bundle.
			EntitiesManager.CurrentConference = conference;
			SettingManager.SelectedLanguage = LanguageCode;
			LocalizationStrings.SetStringsLanguage(LanguageCode);

			this.ShowViewModel<LoadingPageViewModel>(new { newLanguage = LanguageCode }, BaseViewModel.ClearBackstackPresentationBundle, MvxRequestedBy.UserAction);
		}

		#endregion
	}
}
