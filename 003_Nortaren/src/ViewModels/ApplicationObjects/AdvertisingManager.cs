/*
 * Rotates banners through two display slots on timers. The full-width bar banner is exposed
 * through the bindable BarBanner property, and the full-screen page banner is pushed to the
 * registered IAdvertisingView on the main thread. Show… picks a banner group, and each timer tick
 * takes the next banner of that group from the local Banners collection and caches its image,
 * resized to the slot width. The result is published only if the group has not changed meanwhile.
 * The group ids, rotation indexes and stopped flags are shared between callers and timer
 * callbacks, partly under syncRoot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.DAL;
using Nortaren.Mobile.Core.SAL;

namespace Nortaren.ViewModels.ApplicationObjects
{
    /// <summary>
    /// Shows the banners of the "Banners" collection: the bar banner under the pages and the full-screen page banner.
    /// A menu item names a group of banners (barBannerId / pageBannerId, matched with the banners' GroupId field);
    /// the banners of the group take turns, in SortIndex order, on a timer. A banner is shown once its image is cached.
    /// A stopped timer (a banner's tap, a conversation) runs again when its group is shown again, the page banner's after its period.
    /// </summary>
    public class AdvertisingManager : MvxNotifyPropertyChanged
    {
        public const string BannersCollectionName = "Banners";
        /// <summary>
        /// The source image URL is URL-encoded into the file parameter, and the width is the slot's
        /// pixel width. The host comes from the NORTAREN_MEDIA_URL environment variable, with a
        /// fallback when it is unset.
        /// </summary>
        private static readonly string ResizedImageUrlFormat = (Environment.GetEnvironmentVariable("NORTAREN_MEDIA_URL") ?? "http://media.example") + "/MobilePhotos/Image.jpg?width={0}&file={1}";
        private static readonly TimeSpan BarBannerPeriod = TimeSpan.FromSeconds(15);
        private static readonly TimeSpan PageBannerPeriod = TimeSpan.FromMinutes(3);

        /// <summary>
        /// A lazily created singleton, so both timers and their rotation state exist once per
        /// process.
        /// </summary>
        private static AdvertisingManager instance;
        private static readonly object syncRoot = new object();

        private readonly Timer barBannerTimer;
        private readonly Timer pageBannerTimer;
        private long? barBannerGroupId;
        private long? pageBannerGroupId;
        private int barBannerIndex;
        private int pageBannerIndex;
        private bool barBannerStopped;
        private bool pageBannerStopped;
        private IAdvertisingView advertisingView;
        private BannerViewModel barBanner;

        /// <summary>
        /// When set, the bar slot loads ImageLarge instead of Image.
        /// </summary>
        public bool isPad;

        private AdvertisingManager()
        {
            // Timers built with only a callback stay idle until Change is called in StartBarBanner
            // or StartPageBanner. Their callbacks run on thread-pool threads.
            barBannerTimer = new Timer(o => NextBarBanner());
            pageBannerTimer = new Timer(o => NextPageBanner());
        }

        public static AdvertisingManager Instance
        {
            get
            {
                lock (syncRoot)
                {
                    if (instance == null)
                    {
                        instance = new AdvertisingManager();
                    }
                    return instance;
                }
            }
        }

        public int BarBannerWidth { get; set; }

        public int PageBannerWidth { get; set; }

        public BannerViewModel BarBanner
        {
            get { return barBanner; }
            private set
            {
                barBanner = value;
                RaisePropertyChanged(() => BarBanner);
            }
        }

        public void SetAdvertisingView(IAdvertisingView view)
        {
            advertisingView = view;
        }

        public void ShowBarBanner(long barBannerId)
        {
            lock (syncRoot)
            {
                // Showing the group that is already set does not reset the rotation. It only
                // resumes the timer if a Stop… call paused it, so returning to a page keeps the
                // banner order going.
                if (barBannerGroupId == barBannerId)
                {
                    if (barBannerStopped)
                    {
                        StartBarBanner();
                    }
                    return;
                }
                barBannerGroupId = barBannerId;
                // A new group starts from its first banner by SortIndex, and the due time of zero
                // shows it at once.
                barBannerIndex = 0;
            }
            StartBarBanner();
        }

        public void HideBarBanner()
        {
            lock (syncRoot)
            {
                // The group is cleared before the timer stops. A NextBarBanner whose image load
                // finishes later then fails its group check and does not set BarBanner.
                barBannerGroupId = null;
            }
            StopBarBanner();
            BarBanner = null;
        }

        public void StartBarBanner()
        {
            if (barBannerGroupId != null)
            {
                barBannerStopped = false;
                // The first banner comes immediately, then one every 15 seconds.
                barBannerTimer.Change(TimeSpan.Zero, BarBannerPeriod);
            }
        }

        public void StopBarBanner()
        {
            barBannerStopped = true;
            barBannerTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public void ShowFullscreenBanner(long pageBannerId)
        {
            lock (syncRoot)
            {
                if (pageBannerGroupId == pageBannerId)
                {
                    if (pageBannerStopped)
                    {
                        // A paused page banner of the same group resumes only after a full
                        // three-minute period. Returning to the group therefore does not pop the
                        // full-screen banner up again at once.
                        StartPageBanner(PageBannerPeriod);
                    }
                    return;
                }
                pageBannerGroupId = pageBannerId;
                pageBannerIndex = 0;
            }
            StartPageBanner();
        }

        public void HideFullscreenBanner()
        {
            lock (syncRoot)
            {
                pageBannerGroupId = null;
            }
            StopPageBanner();
        }

        public void StartPageBanner()
        {
            StartPageBanner(TimeSpan.Zero);
        }

        private void StartPageBanner(TimeSpan dueTime)
        {
            if (pageBannerGroupId != null)
            {
                pageBannerStopped = false;
                pageBannerTimer.Change(dueTime, PageBannerPeriod);
            }
        }

        public void StopPageBanner()
        {
            pageBannerStopped = true;
            pageBannerTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        private async void NextBarBanner()
        {
            var banner = TakeNextBanner(barBannerGroupId, ref barBannerIndex);
            if (banner == null)
            {
                return;
            }

            var viewModel = new BannerViewModel(banner);
            // The bar banner is published after the cache attempt whether or not ImageCached came
            // back true.
            await CacheImage(viewModel, isPad ? viewModel.ImageLarge : viewModel.Image, BarBannerWidth);
            // The group may have changed or been hidden while the image was loading, so the banner
            // is dropped if it no longer belongs to the current group.
            if (barBannerGroupId == banner.GetValueOrDefault<long>("GroupId"))
            {
                BarBanner = viewModel;
            }
        }

        private async void NextPageBanner()
        {
            var banner = TakeNextBanner(pageBannerGroupId, ref pageBannerIndex);
            if (banner == null)
            {
                return;
            }

            var viewModel = new BannerViewModel(banner);
            await CacheImage(viewModel, viewModel.ImageLarge, PageBannerWidth);
            // The view is read once so that a concurrent SetAdvertisingView cannot swap it between
            // the null check and the invoke.
            var view = advertisingView;
            if (viewModel.ImageCached && view != null && pageBannerGroupId == banner.GetValueOrDefault<long>("GroupId"))
            {
                InvokeOnMainThread(() => view.ShowFullScreenBanner(viewModel));
            }
        }

        /// <summary>
        /// The index is passed by ref so that one helper serves both slots. The list is re-read
        /// from DataManager on every tick, so banners added or removed are picked up.
        /// </summary>
        private static BusinessEntityBase TakeNextBanner(long? groupId, ref int index)
        {
            lock (syncRoot)
            {
                if (groupId == null)
                {
                    return null;
                }

                List<BusinessEntityBase> banners = DataManager.GetItems(BannersCollectionName)
                    .Where(o => o.GetValueOrDefault<long>("GroupId") == groupId.Value)
                    .OrderBy(o => o.GetValueOrDefault<int>("SortIndex"))
                    .ToList();
                if (banners.Count == 0)
                {
                    return null;
                }

                // The modulo keeps a stored index in range after the group has shrunk. For
                // example, with 3 banners and an index of 4, banners[1] is returned and the index
                // becomes 2.
                var banner = banners[index % banners.Count];
                index = (index + 1) % banners.Count;
                return banner;
            }
        }

        private static async Task CacheImage(BannerViewModel viewModel, string imageUrl, int width)
        {
            // Without an image URL or a cacher, the flags on the view model are left untouched.
            if (string.IsNullOrWhiteSpace(imageUrl) || GlobalUrlCacher.Cacher == null)
            {
                return;
            }

            var url = width > 0 ? string.Format(ResizedImageUrlFormat, width, System.Web.HttpUtility.UrlEncode(imageUrl)) : imageUrl;
            // ImageCached is true when the cacher's LoadAsync returns something non-null.
            // CachedImageUrl records the URL that was actually requested, either resized or the
            // original when the width is 0 or less.
            viewModel.ImageCached = await GlobalUrlCacher.Cacher.LoadAsync(url) != null;
            viewModel.CachedImageUrl = url;
        }
    }
}
