/*
 * Switches the localized strings to the given language identifier.
 */
namespace Nortaren.Localization
{
    public interface ILocalizationStrings
    {
        void SetStringsLanguage(string language);
    }
}
