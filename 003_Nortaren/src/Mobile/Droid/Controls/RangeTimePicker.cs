/*
 * An hour:minute picker in which the minute choices depend on the chosen hour. DisplayedValues
 * maps each hour to its allowed minutes. The left NumberPicker lists the keys, and the right one
 * lists the minutes of the selected hour. Both pickers work on indices from 0 to count minus 1 and
 * show strings, so the change handlers parse the shown text back into numbers. Changing the hour
 * refills the minute picker and reads SelectedMinute again from its current index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Nortaren.Mobile.Droid;
using Nortaren.Mobile.Droid.Localization;

namespace Nortaren.Mobile.Droid.Controls
{
    public class RangeTimePicker : LinearLayout
    {
        private NumberPicker leftNumberPicker;
        private NumberPicker rightNumberPicker;
        /// <summary>
        /// The left picker lists keys in the dictionary's enumeration order, and the first key
        /// becomes the initial hour.
        /// </summary>
        private Dictionary<int, List<int>> displayedValues;

        public RangeTimePicker(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            CreateViews();
        }

        public Dictionary<int, List<int>> DisplayedValues
        {
            set
            {
                // Null is ignored. An empty dictionary reaches First(), which throws
                // InvalidOperationException.
                if (value != null)
                {
                    this.displayedValues = value;

                    this.PopulateLeftPicker();
                    // Resets the hour picker to index 0, which matches the First() key assigned
                    // just after.
                    this.leftNumberPicker.Value = 0;

                    this.SelectedHour = value.First().Key;

                    this.PopulateRightPicker();
                }
            }
        }

        public int SelectedHour { get; private set; }

        public int SelectedMinute { get; private set; }

        private void CreateViews()
        {
            this.leftNumberPicker = new NumberPicker(this.Context);
            this.rightNumberPicker = new NumberPicker(this.Context);
            // BlockDescendants stops the pickers' text fields from taking focus, so values are
            // changed by scrolling rather than by typing.
            this.leftNumberPicker.DescendantFocusability = DescendantFocusability.BlockDescendants;
            this.rightNumberPicker.DescendantFocusability = DescendantFocusability.BlockDescendants;

            this.leftNumberPicker.ValueChanged += this.LeftNumberChanged;
            this.rightNumberPicker.ValueChanged += this.RightNumberChanged;

            var separatorTextView = new TextView(this.Context);
            separatorTextView.Text = ":";

            separatorTextView.SetTextSize(ComplexUnitType.Dip, 12);

            this.Orientation = Orientation.Horizontal;

            var layoutParams = new LinearLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent)
                { Gravity = GravityFlags.CenterVertical };

            this.AddView(this.leftNumberPicker, 0, layoutParams);
            this.AddView(separatorTextView, 1, layoutParams);
            this.AddView(this.rightNumberPicker, 2, layoutParams);
        }

        private void PopulateLeftPicker()
        {
            var hours = this.displayedValues.Select(x => x.Key.ToString()).ToArray();
            // Displayed values are cleared before MaxValue changes, because NumberPicker rejects a
            // range longer than the current string array. For example, going from 2 strings to a
            // MaxValue of 3 would throw.
            this.leftNumberPicker.SetDisplayedValues(null);
            this.leftNumberPicker.MinValue = 0;
            this.leftNumberPicker.MaxValue = hours.Count() - 1;
            this.leftNumberPicker.SetDisplayedValues(hours);
        }

        private void PopulateRightPicker()
        {
            // SelectedHour always comes from the dictionary's keys, so the lookup finds an entry.
            var minutes = this.displayedValues[this.SelectedHour].Select(x => x.ToString()).ToArray();
            this.rightNumberPicker.SetDisplayedValues(null);
            this.rightNumberPicker.MinValue = 0;
            this.rightNumberPicker.MaxValue = minutes.Count() - 1;
            this.rightNumberPicker.SetDisplayedValues(minutes);
            // The right picker keeps its previous index, which NumberPicker clamps to the new
            // range. For example, index 3 becomes 1 when the new hour has only 2 minutes.
            this.SelectedMinute = this.displayedValues[this.SelectedHour][this.rightNumberPicker.Value];
        }

        private void LeftNumberChanged(object sender, NumberPicker.ValueChangeEventArgs e)
        {
            // NewVal is an index into the shown strings. Index 2 of {"9","10","11"} gives hour 11.
            this.SelectedHour = Int32.Parse(e.Picker.GetDisplayedValues()[e.NewVal]);
            this.PopulateRightPicker();
        }

        private void RightNumberChanged(object sender, NumberPicker.ValueChangeEventArgs e)
        {
            // Same index-to-text parsing as the hour handler, applied to the minute strings.
            this.SelectedMinute = Int32.Parse(e.Picker.GetDisplayedValues()[e.NewVal]);
        }
    }
}
