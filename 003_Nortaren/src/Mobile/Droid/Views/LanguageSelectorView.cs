/*
 * Inflates the language selector layout and gives its MvxListView a plain MvxAdapter built on the
 * current activity.
 */
using Android.OS;
using Android.Views;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Nortaren.Mobile.Droid.Controls;
using Nortaren.ViewModels;

namespace Nortaren.Mobile.Droid.Views
{
	public class LanguageSelectorView : BaseView<LanguageSelectorViewModel>
	{
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, null, savedInstanceState);

			var view = this.BindingInflate(Resource.Layout.LanguageSelectorView, null);

			var langList = view.FindViewById<MvxListView>(Resource.Id.languageListView);

			langList.Adapter = new MvxAdapter(this.Activity as global::Android.Content.Context);

			return view;
		}
	}
}
