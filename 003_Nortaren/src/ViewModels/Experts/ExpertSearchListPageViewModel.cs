/*
 * Expert list page type that reuses ExpertListPageViewModel unchanged, marked NortarenMenuIgnore.
 */
namespace Nortaren.ViewModels.Experts
{
    [NortarenMenuIgnore]
    public class ExpertSearchListPageViewModel
        : ExpertListPageViewModel
    {
        public ExpertSearchListPageViewModel()
        {
        }
    }
}
