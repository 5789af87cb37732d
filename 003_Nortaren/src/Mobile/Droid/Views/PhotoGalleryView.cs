/*
 * Full-screen photo gallery fragment: the constructor hides the header and menu before any view is
 * built, and OnCreateView passes -1 in place of a header layout.
 */
using Android.Views;

using Cirrious.MvvmCross.Binding.Droid.BindingContext;

using Nortaren.ViewModels;

namespace Nortaren.Mobile.Droid.Views
{
    public class PhotoGalleryView:BaseView<PhotoGalleryViewModel>
    {
        public PhotoGalleryView()
        {
            this.IsHeaderHidden = true;
            this.IsMenuHidden = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, null, savedInstanceState);
            SetHeaderContent(-1);
            return this.BindingInflate(Resource.Layout.photo_gallery_view, null);
        }
    }
}
