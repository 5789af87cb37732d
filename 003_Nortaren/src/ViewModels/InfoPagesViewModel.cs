/*
 * Shows an info page whose content is found in two lookups through "Parameter" items of the
 * "Metadata" collection. Init sets the zoom and gesture flags from text, stores the page type and
 * calls UpdateData.
 */
using System.Linq;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Converters;
using Nortaren.Localization;
using Nortaren.Mobile.Core.DAL;
using Cirrious.MvvmCross.Plugins.WebBrowser;

namespace Nortaren.ViewModels
{
    public class InfoPagesViewModel : DisplayHtmlPageViewModel
	{
		#region Methods
		public void Init(string infoPageType, string blockFlayoutGestures, string canZoom, bool useLocalBrowser = false)
        {
        	Init("", useLocalBrowser);
         
         	// Null counts as false; any other text must equal "true", ignoring case.
         	this.CanZoom = (canZoom ?? "false").ToLower() == bool.TrueString.ToLower();
             this.BlockFlayoutGestures = (blockFlayoutGestures ?? "false").ToLower() == bool.TrueString.ToLower();
             // infoPageType is set before UpdateData because it names the first parameter that
             // UpdateData reads.
             this.infoPageType = infoPageType;

			this.UpdateData();
        }
		#endregion

		#region Properties

        public override string Title
        {
            get
            {
                return LocalizationStrings.Instance.InfoPagesViewModelTitle;
            }
		}

        public string PageTitle { get; private set; }

        public bool CanZoom { get; set; }

        public string InfoPage { get; set; }
		private string infoPageType;

		#endregion

		#region Methods

		public override void UpdateData()
		{
		    var metaData = DataManager.GetItemsWhere("Parameter", this.infoPageType, "Metadata").FirstOrDefault();

		    if (metaData == null)
                return;

            var page = (string) metaData.Fields["Value"].Value;

		    if (string.IsNullOrEmpty(page))
                return;

            // The first parameter's Value lists pages one per line as "id title", and only the
            // first non-empty line is used. That line must contain a space and its id must match a
            // parameter, otherwise Substring or First throws.
            var pageName = ((string)metaData.Fields["Value"].Value).ToString().Split(new[] { '\n', '\r'}, System.StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();

            if (pageName != null)
            {
                var spaceIndex = pageName.IndexOf(' ');
                var pageID = pageName.Substring(0, spaceIndex);
                var content = (string)DataManager.GetItemsWhere("Parameter", pageID, "Metadata").First().Fields["Value"].Value;
                this.PageTitle = pageName.Substring(spaceIndex + 1);
                this.InfoPage = content;
            }

            // Url receives the page content. When the first parameter is missing or empty, the
            // method returns earlier and nothing is updated or raised.
            this.Url = this.InfoPage;
		        
		    RaisePropertyChanged("InfoPage");
            RaisePropertyChanged("PageTitle");
		}

		#endregion
	}
}
