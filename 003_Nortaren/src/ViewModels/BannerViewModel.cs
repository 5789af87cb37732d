/*
 * Wraps a banner entity as a list item whose image, large image and title come from the entity's
 * field dictionary by key. A tap on a banner with a non-blank Url logs an analytics event, stops
 * both the bar and page banners and opens the link.
 */
using Nortaren.ViewModels.BasedViewModels;
using Nortaren.Mobile.Core.BL.Contracts;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.ViewModels.ApplicationObjects;
using Nortaren.ApplicationObjects;
using Cirrious.CrossCore;

namespace Nortaren.ViewModels
{
    public class BannerViewModel : ListItemViewModel<BusinessEntityBase>
    {
        public BannerViewModel(BusinessEntityBase banner)
        {
            Item = banner;
        }

        public string Image
        {
            get
            {
                return (string)Item.Fields["Image"].Value;
            }
        }

        public string ImageLarge
        {
            get
            {
                // Falls back to Image when ImageLarge is null, empty or whitespace.
                return string.IsNullOrWhiteSpace((string)Item.Fields["ImageLarge"].Value) ? (string)Item.Fields["Image"].Value : (string)Item.Fields["ImageLarge"].Value;
            }
        }

        public string CachedImageUrl { get; set; }

        public override string Title
        {
            get { return (string)Item.Fields["Title"].Value; }
        }

        public bool ImageCached { get; set; }

        protected override void TapAction()
        {
            string url = (string)Item.Fields["Url"].Value;
            // A banner without a link ignores taps entirely: nothing is tracked and the banners
            // keep running.
            if (string.IsNullOrWhiteSpace(url))
                return;

            Mvx.Resolve<IAnalyticsTracker>().TrackEvent("Advertising", "OpenUrl", Title);

            AdvertisingManager.Instance.StopBarBanner();
            AdvertisingManager.Instance.StopPageBanner();

            OpenUrl(url);
        }
    }
}
