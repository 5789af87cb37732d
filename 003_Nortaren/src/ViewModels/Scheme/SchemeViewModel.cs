/*
 * Shows a vector scheme page built from an info page item's HTML description, and tracks one
 * selected element on it. Init stores the collections and the mode, optionally selects an element,
 * and then loads the page through UpdateData. The selected element's description depends on
 * whether the scheme belongs to the catalog or to areas, and so does the page that OpenElement
 * opens.
 */
using System.Linq.Expressions;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Localization;
using Nortaren.Mobile.Core.BL;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.DAL;
using Nortaren.Mobile.Core.SAL;
using Nortaren.Mobile.Droid.Views;
using Nortaren.ViewModels.Areas;
using Nortaren.ViewModels.Catalog;
using Nortaren.ViewModels.Program.EventProfile;
using HtmlConverter = Nortaren.Converters.HtmlConverter;
using Nortaren.ViewModels.Program;

namespace Nortaren.ViewModels.Scheme
{
    public class SchemeViewModel : DisplayHtmlPageViewModel
    {
        private BusinessEntityBase selectedElement;
        private string collectionName;
        private string infoPageCollection;
        private long infoPage;
        private bool isCatalogView;

        public BusinessEntityBase SelectedElement
        {
            get
            {
                return selectedElement;
            }
            set
            {
                if (selectedElement != value)
                {
                    selectedElement = value;
                    // SelectedElementDescription is derived from the selection, so both are raised
                    // on each real change. Assigning the same reference raises nothing.
                    RaisePropertyChanged(() => SelectedElement);
                    RaisePropertyChanged(() => SelectedElementDescription);
                }
            }
        }

        public string SelectedElementDescription
        {
            get 
            { 
                if (SelectedElement == null)
                    return string.Empty;
                // Area schemes show the element's Address and catalog schemes show its Subtitle.
                // With no selection the description is an empty string.
                if (!isCatalogView)
                    return SelectedElement.Fields["Address"].Value.ToString();
                return SelectedElement.Fields["Subtitle"].Value.ToString();
            }
        }

        public string PageTitle { get; set; }

        public string VectorSchemeHtml { get; set; }

        public void OpenElement()
        {
            if (selectedElement != null)
            {
                if (isCatalogView)
                    ShowViewModel<CatalogItemProfilePageViewModel>(new
                    {
                        id = selectedElement.ID,
                        collectionName = collectionName,
                        showFavBtn = false.ToString(),
                        showSchemeBtn = false.ToString()
                    });
                else
                    ShowViewModel<AreaProfilePageViewModel>(new
                    {
                        id = selectedElement.ID,
                        collectionName = collectionName
                    });
            }
        }

        public void Init(string collectionName, string infoPageCollectionName, string infoPageId, bool isCatalogView, string selectedItemId = null)
        {
            this.collectionName = collectionName;
            this.infoPageCollection = infoPageCollectionName;
            this.isCatalogView = isCatalogView;

            // An unparsable id leaves infoPage at 0, since TryParse sets its output to 0 on
            // failure.
            long.TryParse(infoPageId, out infoPage);

            long selectedId;
            // A null, unparsable or zero id leaves the selection as it is. collectionName must
            // already be stored at this point, because SetSelectedElement looks the item up in it.
            if (selectedItemId != null && long.TryParse(selectedItemId, out selectedId))
            {
                if (selectedId != 0)
                    SetSelectedElement(selectedId);
            }

            UpdateData();
        }

        public override void UpdateData()
        {
            var infoPageEvent = DataManager.GetItem(infoPage, infoPageCollection);
            // When no item is found, the HTML and the title keep their previous values.
            if (infoPageEvent != null)
            {
                var html = (string)infoPageEvent.Fields["Description"].Value;
                var width = (int)infoPageEvent.Fields["Width"].Value;
                // Zoom is allowed only when the page gives a positive Width. Width must hold an
                // int, or the cast throws.
                CanZoom = width > 0;

                VectorSchemeHtml = HtmlConverter.BuildHtml(html, width, true);
                RaisePropertyChanged(() => VectorSchemeHtml);

                PageTitle = (string)infoPageEvent.Fields["Title"].Value;
                RaisePropertyChanged(() => PageTitle);
            }
        }

        public bool CanZoom { get; private set; }

        public void SetSelectedElement(long? selectedElementId)
        {
            // Null clears the selection. Otherwise the item is fetched from the scheme's
            // collection.
            SelectedElement = selectedElementId.HasValue ? DataManager.GetItem(selectedElementId.Value, collectionName) : null;
        }
    }
}
