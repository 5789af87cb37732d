/*
 * Shows an area's scheme as an HTML page. Init stores the area id and collection name and blocks
 * flyout gestures. UpdateData later loads the area, publishes its SchemeUrl field as Url and
 * raises that change by hand. When the area is not found or its SchemeUrl is blank, the page
 * closes itself instead of loading.
 */
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.DAL;

namespace Nortaren.ViewModels.Areas
{
    [NortarenMenuIgnore]
    public class AreaDisplayHtmlPageViewModel : DisplayHtmlPageViewModel
    {
        private long areaId;

        public string CollectionName;

        public void Init(long areaId, string collectionName)
        {
            BlockFlayoutGestures = true;
            this.areaId = areaId;
            CollectionName = collectionName;
        }

        public BusinessEntityBase Area { get; set; }

        public override string Title
        {
            get { return LocalizationStrings.AreaDisplayHtmlPageViewModelTitle; }
        }

        public override void UpdateData()
        {
            Area = DataManager.GetItem(areaId, CollectionName);

            if (Area == null ||
                string.IsNullOrWhiteSpace((string) Area.Fields["SchemeUrl"].Value))
            {
                Close(this);
                return;
            }

            Url = (string) Area.Fields["SchemeUrl"].Value;
            RaisePropertyChanged("Url");
        }
    }
}
