/*
 * Plain header data for one menu section, filled from a section element's attributes.
 */
namespace Nortaren.ViewModels.Menu
{
    public class MenuSectionListItemViewModel
    {
        public string Title { get; set; }

        public string SubTitle { get; set; }

        public string IconMetadataTitle { get; set; }

        public string IconUrl { get; set; }
    }
}
