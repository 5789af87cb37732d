/*
 * Shows the modern info page. The layout root is inflated as a MyWebViewLayout and kept in a
 * field. The start and pause handlers return early when that field is null.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Nortaren.Mobile.Droid.Controls;
using Nortaren.ViewModels.Info;
using System;

namespace Nortaren.Mobile.Droid.Views
{
    public class InfoPagesModernView : BaseView<InfoPagesModernViewModel>
    {
        private MyWebViewLayout webViewLayout;
        /// <summary>
        /// Nullable scroll offsets and scale; null means no value is stored. OnStart checks that
        /// all three are present.
        /// </summary>
        private int? scrollX = null;
        private int? scrollY = null;
        private float? scale = null;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, null, savedInstanceState);

            this.SetHeaderContent(Resource.Layout.InfoPageHeader);

            // The current activity is set on MyWebView before inflating, so web views created from
            // the layout can read it.
            MyWebView.CurrentActivity = this.Activity;
            // "as" yields null when the root is not a MyWebViewLayout; the null checks in OnStart
            // and OnPause cover that case.
            var view = this.BindingInflate(Resource.Layout.InfoPageModernView, null) as MyWebViewLayout;


            return webViewLayout = view;
        }

        public override void OnStart()
        {
            base.OnStart();

            if (webViewLayout == null)
                return;

            if (this.scrollX.HasValue && this.scrollY.HasValue && this.scale.HasValue)
            {
            }
        }

        private void SetScrollAfterLoad(object sender, EventArgs e)
        {
        }

        public override void OnPause()
        {
            base.OnPause();

            if (webViewLayout == null)
                return;
        }
    }
}
