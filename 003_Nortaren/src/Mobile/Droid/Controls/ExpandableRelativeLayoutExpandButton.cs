/*
 * The arrow indicator used by ExpandableRelativeLayout. It inflates a layout with an up arrow and
 * a down arrow and shows exactly one of them for the collapsed and expanded states. Its State
 * property is the stored state that the parent layout reads and writes.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java;

namespace Nortaren.Mobile.Droid.Controls
{
    public class ExpandableRelativeLayoutExpandButton : LinearLayout
    {
        private ExpandableRelativeLayoutExpandButtonState state;
        private ImageView expandUpArrow;
        private ImageView expandDownArrow;

        public ExpandableRelativeLayoutExpandButton(Context context)
            : base(context)
        {
            var inflater = (LayoutInflater)Context.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.ExpandableRelativeLayoutExpandButton, this);

            this.expandUpArrow = FindViewById<ImageView>(Resource.Id.expandUpArrow);
            this.expandDownArrow = FindViewById<ImageView>(Resource.Id.expandDownArrow);
        }

        /// <summary>
        /// Setting the same value again does nothing. The hiden value matches neither case, so it
        /// leaves the arrows as they were and only records the state. The parent hides this whole
        /// view in that case.
        /// </summary>
        public ExpandableRelativeLayoutExpandButtonState State
        {
            get
            {
                return this.state;
            }

            set
            {
                if (this.state != value)
                {
                    switch (value)
                    {
                        // A collapsed panel shows the down arrow, meaning it can open further. An
                        // expanded panel shows the up arrow.
                        case ExpandableRelativeLayoutExpandButtonState.collaspsed:
                            this.expandUpArrow.Visibility = ViewStates.Invisible;
                            this.expandDownArrow.Visibility = ViewStates.Visible;
                            break;
                        case ExpandableRelativeLayoutExpandButtonState.expanded:
                            this.expandUpArrow.Visibility = ViewStates.Visible;
                            this.expandDownArrow.Visibility = ViewStates.Invisible;
                            break;
                    }

                    this.state = value;
                }
            }
        }
    }
}
