/*
 * View contract for displaying a full-screen banner from its view model.
 */
using Nortaren.ViewModels;

namespace Nortaren
{
    public interface IAdvertisingView
    {
        void ShowFullScreenBanner(BannerViewModel viewModel);
    }
}
