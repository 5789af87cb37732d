/*
 * View model for an under-development screen, exposing a localized placeholder text.
 */
using Nortaren.Localization;

namespace Nortaren.ViewModels
{
    public class UnderDevelopmentViewModel : BaseViewModel
    {
        public UnderDevelopmentViewModel():base()
        {
        }

        public string EmptyText { get { return LocalizationStrings.UnderDevelopment; } }
    }
}
