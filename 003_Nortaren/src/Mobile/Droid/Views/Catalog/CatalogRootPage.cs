/*
 * Shows the catalog root with a search box. The box's hint comes from localized strings. Pressing
 * Done in the box closes the keyboard and raises a change notification for SearchText, so anything
 * bound to it re-reads the current text even when the text has not changed. The view model's
 * UpdateData is called on every start.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Nortaren.Mobile.Droid.Localization;
using Nortaren.ViewModels.Catalog;
using System.Linq.Expressions;
using Cirrious.MvvmCross.ViewModels;

namespace Nortaren.Mobile.Droid.Views.Catalog
{
    public class CatalogRootPage : BaseView <CatalogPageViewModel>
    {
        private EditText searchEditText;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, null, savedInstanceState);

            SetHeaderContent(Resource.Layout.Header_CatalogRootPageView);                       

            var view = this.BindingInflate(Resource.Layout.CatalogRootPageView, null);
            // The field keeps the search box for the life of the view; it is assigned only here.
            searchEditText = view.FindViewById<EditText>(Resource.Id.CatalogPage_SearchEditText);
            searchEditText.EditorAction += HandleTextEditorAction;
            searchEditText.Hint = ViewLocalizationStrings.Instance.SearchPlaceholder;

            return view;
        }

        private void HandleTextEditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            if (e.ActionId == ImeAction.Done)
            {
                activity.CloseKeyboard();
                // This raises the notification directly instead of setting the value, which makes
                // the search run again with the text already bound.
                ViewModel.RaisePropertyChanged<string>(() => ViewModel.SearchText);
                e.Handled = true;
            }
            else e.Handled = false;
        }

        public override void OnStart()
        {
            base.OnStart();
            ViewModel.UpdateData();
        }
    }
}
