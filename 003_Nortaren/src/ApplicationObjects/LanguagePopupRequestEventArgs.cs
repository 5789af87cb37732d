using System;
using System.Collections.Generic;
using Nortaren.ViewModels;

namespace Nortaren.ApplicationObjects
{
	/// <summary>
	/// The event arguments of language popup request event.
	/// </summary>
	public class LanguagePopupRequestEventArgs : EventArgs
	{
		public List<LanguageFormat> SupportedLanguages { get; set; }
	}
}
