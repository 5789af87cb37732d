/*
 * Spinner adapter over a list of strings. The closed spinner shows the chosen text in a
 * SpinnerItem layout with the set size and typeface. The open list shows SpinnerPopupItemControl
 * rows and checks the row whose position equals SelectedId.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Nortaren.Mobile.Droid.Controls;

namespace Nortaren.Mobile.Droid.Adapters
{
	public class CustomSpinnerAdapter : ArrayAdapter
	{
		public CustomSpinnerAdapter(Context context, List<string> items)
			: base(context, Resource.Layout.SpinnerTextViewItem, items)
		{
		}

		public int TextSize { get; set; }

		public Typeface Typeface { get; set; }

		public int SelectedId { get; set; }
        
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var inflater = (LayoutInflater)this.Context.GetSystemService(Context.LayoutInflaterService);
			// Reuses the recycled view when one is given; otherwise it inflates SpinnerItem, not
			// the SpinnerTextViewItem layout passed to the base.
			var view = (convertView ?? inflater.Inflate(Resource.Layout.SpinnerItem, parent, false)) as RelativeLayout;
            TextView text = view.FindViewById<TextView>(Resource.Id.SpinnerItemText);
			text.Text = (string)GetItem(position);
			text.TextSize = TextSize;
			if (Typeface != null)
			{
				text.Typeface = Typeface;
			}
            return view;
		}

		public override View GetDropDownView(int position, View convertView, ViewGroup parent)
		{
			var spinnerItem = (convertView ?? new SpinnerPopupItemControl(Context)) as SpinnerPopupItemControl;
			spinnerItem.Text = (string)GetItem(position);
			// SelectedId is compared with the row position, so it must hold an index into the
			// items rather than some other identifier.
			spinnerItem.Checked = SelectedId == position;
			spinnerItem.TextSize = TextSize;
			return spinnerItem;
		}
	}
}
