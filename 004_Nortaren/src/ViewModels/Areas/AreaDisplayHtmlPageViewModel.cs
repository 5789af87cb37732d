/*
 * Shows an area's scheme page as HTML. UpdateData looks up the area by id in the named collection
 * and hands its SchemeUrl to the inherited Url, or closes the page when there is nothing to show.
 * GoItemOrUrl gives the view a link callback that goes through the inherited OpenUrl.
 */
using Cirrious.MvvmCross.Interfaces.ViewModels;
using Nortaren.Mobile.Core.DAL;

namespace Nortaren.ViewModels.Areas
{
    public class AreaDisplayHtmlPageViewModel : DisplayHtmlPageViewModel
    {
        private readonly long areaId;
        public string CollectionName;

        public AreaDisplayHtmlPageViewModel(long areaId, string collectionName)
        {
            BlockFlayoutGestures = true;
            this.areaId = areaId;
            CollectionName = collectionName;
        }

        public Mobile.Core.BL.Contracts.BusinessEntityBase Area { get; set; }

        public override string Title
        {
            get { return LocalizationStrings.AreaDisplayHtmlPageViewModelTitle; }
        }

        public System.Func<string, bool> GoItemOrUrl
        {
            get
            {
                return url =>
                {
                    return OpenUrl(url);
                };
            }
        }

        public override void UpdateData()
        {
            Area = DataManager.GetItem(areaId, CollectionName);
            // A missing area or a blank SchemeUrl closes the page instead of loading an empty
            // address, and the method returns before Url is touched.
            if (Area == null || string.IsNullOrWhiteSpace(Area.Fields["SchemeUrl"].Value))
            {
                RequestClose(this);
                return;
            }
            // Url is raised by name after the assignment so that bound views pick up the new
            // address.
            Url = Area.Fields["SchemeUrl"].Value;
            RaisePropertyChanged("Url");
        }
    }
}
