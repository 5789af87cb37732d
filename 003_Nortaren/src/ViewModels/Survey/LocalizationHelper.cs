/*
 * Returns the first enumerated value of a localization dictionary, or an empty string when it has
 * none.
 */
using System.Collections.Generic;
using System.Linq;

namespace Nortaren.ViewModels.Survey
{
    public static class LocalizationHelper
    {
        public static string GetLocalizedString(this Dictionary<string, string> localizations, string language)
        {
            return localizations.Values.FirstOrDefault() ?? string.Empty;
        }
    }
}
