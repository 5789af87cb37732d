/*
 * Compile-time app settings; each SupportedLanguage entry pairs a culture code and a display
 * title, separated by '|'.
 */
namespace Nortaren
{
	public static class ApplicationConstants
	{
		public const string AppInternalName = "128a6715-709f-4950-bcaa-b50570cbb427";

		public const bool AllowAddingExpertToContacts = false;

		public const string DefaultAccentColor = "5E5E5E";

		public const double AppVersion = 1;

		public static readonly string[] SupportedLanguage = {
			"ru-Ru|Русский"
		};
	}
}
