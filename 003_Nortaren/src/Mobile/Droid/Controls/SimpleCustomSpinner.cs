/*
 * A Spinner whose rows come from a CustomSpinnerAdapter built over a string list, drawn on an
 * accent-tinted background. Assigning Items creates the adapter with the current text size. A
 * user's selection flows through ItemSelected into SelectedId, which updates the spinner, the
 * adapter and the optional SelectionChanged command.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Widget;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Mobile.Droid.Adapters;
using Nortaren.Mobile.Droid.ColorsTransform;

namespace Nortaren.Mobile.Droid.Controls
{
    public class SimpleCustomSpinner : Spinner
    {
        private int textSize;
        private Android.Graphics.Typeface typeface;

        public SimpleCustomSpinner(Context context) :
            base(context)
        {
            InitComponents();
        }

        public SimpleCustomSpinner(Context context, IAttributeSet attrs) :
            base(context, attrs)
        {
            InitComponents();
            InitAttrs(attrs);
        }

        public List<string> Items
        {
            get
            {
                // Builds a new list from the adapter on each read, casting every item to string,
                // so Items must have been set first.
                var items = new List<string>();
                for (var i = 0; i < Adapter.Count; i++)
                    items.Add((string) Adapter.GetItem(i));

                return items;
            }
            set
            {
                // A new adapter is created on every assignment, so a text size set before Items is
                // carried into it here.
                var spinnerAdapter = new CustomSpinnerAdapter(Context, value) { TextSize = textSize, Typeface = typeface };
                Adapter = spinnerAdapter;
            }
        }

        public int SelectedId
        {
            get { return SelectedItemPosition; }
            set
            {
                // Needs the adapter to be a CustomSpinnerAdapter, so Items must be assigned first.
                // The command runs on every assignment, including those coming from user taps
                // through the ItemSelected handler.
                SetSelection(value);
                ((CustomSpinnerAdapter)Adapter).SelectedId = value;

                if (SelectionChanged != null)
                    SelectionChanged.Execute(value);
            }
        }

        public MvxCommand<int> SelectionChanged { get; set; }

        public int TextSize
        {
            get { return textSize; }
            set
            {
                textSize = value;
                // Before Items is set there is no adapter, so the size is only stored and applied
                // later when the adapter is created.
                if (Adapter != null)
                    ((CustomSpinnerAdapter)Adapter).TextSize = value;
            }
        }

        private void InitComponents()
        {
            ItemSelected += SimpleCustomSpinner_ItemSelected;
            var drawable = Resources.GetDrawable(Resource.Drawable.btn_segment_single_pressed);
            drawable.SetColorFilter(ColorsBitmapTransformator.AccentColor, Android.Graphics.PorterDuff.Mode.Multiply);
            SetBackgroundDrawable(drawable);
        }

        private void SimpleCustomSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            SelectedId = e.Position;
        }

        private void InitAttrs(IAttributeSet attrs)
        {
            var ta = Context.ObtainStyledAttributes(attrs, Resource.Styleable.SimpleCustomSpinner);
            // Index 0 in the SimpleCustomSpinner styleable, defaulting to 0 when the attribute is
            // absent. At this point InitComponents has run but no adapter exists yet.
            TextSize = ta.GetInteger(0, 0);

            ta.Recycle();
        }
    }
}
