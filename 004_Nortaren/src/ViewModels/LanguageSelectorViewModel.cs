/*
 * Builds the language choices for one conference. The conference is looked up by internal name,
 * and each configured language entry becomes one item view model tied to that conference.
 */
namespace Nortaren.ViewModels
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using Cirrious.MvvmCross.ExtensionMethods;
	using Cirrious.MvvmCross.Interfaces.ViewModels;

	using QuaroLin.Nortaren.DataManifest;

	using Nortaren.Mobile.Core.BL.Managers;

    public class LanguageSelectorViewModel: BasePageViewModel
	{
        public LanguageSelectorViewModel(string conferenceName)
		{
			// FirstOrDefault gives null when no conference has this internal name, and that null
			// is passed to every item.
			ConferenceManifest currentConference =
				EntitiesManager.Conferencies.Where(o => o.InternalName == conferenceName).FirstOrDefault();

			SupportedLanguage = new List<LanguageSelectorItemViewModel>();

			foreach (string supportedString in ApplicationConstants.SupportedLanguage)
			{
				// Empty pieces are dropped, so "en|English" gives code "en" and title "English";
				// an entry with fewer than two pieces throws at the indexing below.
				string[] splitted = supportedString.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

			    LanguageFormat lf = new LanguageFormat();

			    lf.LanguageCode = splitted[0];
			    lf.LanguageTitle = splitted[1];

				SupportedLanguage.Add(new LanguageSelectorItemViewModel(lf, currentConference));
			}
        }

		public List<LanguageSelectorItemViewModel> SupportedLanguage { get; set; }
    }
}
