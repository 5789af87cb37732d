/*
 * Shows one HTML info page taken from a data collection. Init, called directly or by the second
 * constructor, stores the collection name and browser choice, keeps the first id from a list, and
 * calls UpdateData. UpdateData loads the item, builds HTML limited to the item's width, and sets
 * the zoom and gesture flags from that width.
 */
using System;
using System.Linq;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Converters;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL;
using Cirrious.MvvmCross.Plugins.WebBrowser;
using Cirrious.MvvmCross.Plugins.Messenger;
using Nortaren.ViewModels.Experts;

namespace Nortaren.ViewModels.Info
{
    public class InfoPagesModernViewModel : DisplayHtmlPageViewModel
	{
	    String collectionName;

	    #region Constructors

        public InfoPagesModernViewModel()
        {
        }

        public InfoPagesModernViewModel(String collectionName, String infoPagesIds, bool forceCollectionUpdate = false, bool useLocalBrowser = false) : base("", useLocalBrowser)
        {
            this.Init(collectionName, infoPagesIds, forceCollectionUpdate, useLocalBrowser);
        }

	    public void Init(String collectionName, String infoPagesIds, bool forceCollectionUpdate, bool useLocalBrowser)
	    {
		    this.collectionName = collectionName;
		    this.UseLocalBrowser = useLocalBrowser;

		    long infoPageId;
		    // Only the first id in a comma- or space-separated list is used, so "12, 15" gives 12.
		    // An empty list or unparsable text leaves 0. infoPagesIds must not be null.
		    long.TryParse(infoPagesIds.Split(new[]{',',' '}, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault(), out infoPageId);
		    this.InfoPageId = infoPageId;

		    UpdateData();
	    }

	    #endregion

        #region Properties

	    public long InfoPageId
	    {
		    get;
		    private set;
	    }

	    private string infoPage;
        public string InfoPage
        {
            get
            {
                return infoPage;
            }
            set
            {
                this.infoPage = value;
            }
        }

        public string PageTitle { get; set; }

        public bool CanZoom { get; set; }

        public override string Title
        {
            get
            {
                return string.Empty;
            }
        }

        #endregion

		#region Methods

        public override void UpdateData()
        {
            var item = DataManager.GetItem(this.InfoPageId, this.collectionName);

            if (item != null)
            {
                var infoPageTitle = (String)item.Fields["Title"].Value;
                var infoPageDescription = (String)item.Fields["Description"].Value;
				var maxWidth = item.GetValueOrDefault<int>("Width");

				 infoPageDescription = HtmlConverter.BuildHtml(infoPageDescription, maxWidth);

				this.InfoPage = infoPageDescription;
                this.PageTitle = infoPageTitle;

				// Width 0 turns zoom off and allows flyout gestures; any other width turns zoom on
				// and blocks them. CanZoom raises no notification of its own.
				if (maxWidth == 0)
				{
					this.CanZoom = false;
					BlockFlayoutGestures = false;
				}
				else
				{
					this.CanZoom = true;
					BlockFlayoutGestures = true;
				}
			}

            // These are raised even when the item is missing, in which case the previous values
            // stay.
            RaisePropertyChanged("InfoPage");
            RaisePropertyChanged("PageTitle");
        }

        #endregion
	}
}
