/*
 * Holds one subtitle string for binding, set through the constructor.
 */
namespace Nortaren.ViewModels
{
    public class ListSubtitleViewModel : BaseViewModel
    {
        public ListSubtitleViewModel(string subtitleText)
        {
            SubTitleText = subtitleText;
        }

        public string SubTitleText { get; set; }
    }
}
