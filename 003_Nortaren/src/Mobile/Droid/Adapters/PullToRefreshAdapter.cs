/*
 * Bound list adapter that uses the given binding context and binds every row with the
 * PullToRefreshListItem layout, ignoring the requested template id. The items source passes to
 * MvxAdapter unchanged.
 */
using System.Collections;
using Android.Content;
using Android.Views;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.Views;

namespace Nortaren.Mobile.Droid.Adapters
{
	public class PullToRefreshAdapter : MvxAdapter
	{
		public PullToRefreshAdapter(Context context, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext)
		{
		}

		protected override void SetItemsSource(IEnumerable value)
		{
			base.SetItemsSource(value);
		}

		protected override View GetBindableView(View convertView, object source, int templateId)
		{
			return base.GetBindableView(convertView, source, Resource.Layout.PullToRefreshListItem);
		}
	}
}
