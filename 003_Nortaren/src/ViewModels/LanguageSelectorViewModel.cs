/*
 * Builds one language item for each entry in ApplicationConstants.SupportedLanguage, and every
 * item shares the conference whose InternalName matches the given name.
 */
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Mobile.Core.BL.Managers;
using System.Collections.Generic;
using System.Linq;
using Nortaren.Localization;
using System;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.DAL;
using QuaroLin.Nortaren.DataManifest;

namespace Nortaren.ViewModels
{
    [NortarenMenuIgnore]
	[Obsolete]
	public class LanguageSelectorViewModel : BasePageViewModel
	{
		public LanguageSelectorViewModel(string conferenceName)
		{
			// With no match, the conference is null, and each item applies that null when tapped.
			var conference = EntitiesManager.Conferencies.Where(o => o.InternalName == conferenceName).FirstOrDefault();
			this.SupportedLanguage = new List<LanguageSelectorItemViewModel>();
			foreach (var lng in ApplicationConstants.SupportedLanguage)
			{
				// Each entry has the form "code|title": "xx|Title" gives code "xx" and title
				// "Title". An entry with fewer than two non-empty parts throws.
				var items = lng.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
				var language = new LanguageFormat() { LanguageCode = items[0], LanguageTitle = items[1] };
				this.SupportedLanguage.Add(new LanguageSelectorItemViewModel(language, conference));
			}
		}

		#region Properties

		public List<LanguageSelectorItemViewModel> SupportedLanguage { get; set; }

		#endregion
	}
}
