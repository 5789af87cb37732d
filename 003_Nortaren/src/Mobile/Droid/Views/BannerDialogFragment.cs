/*
 * Shows a full-screen banner dialog whose layout is data-bound to a BannerViewModel. The dialog is
 * built without a title on the CustomDialog style, tapping either the close button or the image
 * dismisses it, and after each dismissal the Dismissed event is raised.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Droid.Fragging.Fragments;
using Nortaren.Mobile.Droid.Controls;
using Nortaren.ViewModels;

namespace Nortaren.Mobile.Droid.Views
{
    public class BannerDialogFragment : MvxDialogFragment, IDialogInterfaceOnKeyListener
    {
        public delegate void DialogDismissed(object sender, System.EventArgs e);

        /// <summary>
        /// Starting with an empty delegate lets Dismissed be raised without a null check when
        /// nobody has subscribed.
        /// </summary>
        public event DialogDismissed Dismissed = delegate { };

        public BannerViewModel BannerViewModel
        {
            get { return (BannerViewModel)ViewModel; }
        }

        public override void OnResume()
        {
            base.OnResume();

            if (Dialog == null || Dialog.Window == null)
                return;

            Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
        }

        public override Dialog OnCreateDialog(Bundle savedState)
        {
            // The binding context must exist before BindingInflate below, otherwise the inflated
            // layout has nothing to bind against.
            EnsureBindingContextSet(savedState);
            // Set before base.OnCreateDialog so that the created dialog picks up the CustomDialog
            // style.
            SetStyle(StyleNormal, Resource.Style.CustomDialog);
            var dialog = base.OnCreateDialog(savedState);
            
            dialog.RequestWindowFeature((int)WindowFeatures.NoTitle);
            var view = this.BindingInflate(Resource.Layout.fullscreen_banner, null);

            var closeButton = view.FindViewById<ImageButton>(Resource.Id.btnFullscreenBannerClose);
            var imageView = view.FindViewById<ResizableImageView>(Resource.Id.imgFullscreenBanner);
            closeButton.Click += (s, e) => Dismiss();
            imageView.Click += (s, e) => Dismiss();
            dialog.SetContentView(view);
            
            return dialog;
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            Dismissed(this, new System.EventArgs());
        }

        public bool OnKey(IDialogInterface dialog, Keycode keyCode, KeyEvent e)
        {
            // Reports Back as handled and lets every other key through.
            return keyCode == Keycode.Back;
        }
    }
}
