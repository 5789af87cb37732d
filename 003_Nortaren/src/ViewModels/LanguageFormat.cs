/*
 * Pairs a language code with the title shown for it.
 */
namespace Nortaren.ViewModels
{
    public class LanguageFormat
    {
        public string LanguageCode { get; set; }

        public string LanguageTitle { get; set; }
    }
}
