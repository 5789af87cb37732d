/*
 * A TextView with write-only properties that each format or restyle the text for one use. These
 * cover HTML text, plain text taken from HTML, a percentage badge colored by value, a numeric
 * indicator, a likes counter, like/unlike labels and visibility. The indicator and likes setters
 * read IsIndicatorSelected and IsLikeSelected at the moment they run, so those flags must be set
 * before the text. For an unselected indicator, a color state list is kept in a field and
 * reapplied to the background in DrawableStateChanged whenever the pressed state changes.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Text;
using Android.Content.Res;
using Java.Lang;
using Nortaren.Mobile.Droid.Localization;

namespace Nortaren.Mobile.Droid.Controls
{
    public class TextViewPlus : TextView
    {
        public TextViewPlus(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public TextViewPlus(Context c) : base(c)
        {
        }

        public TextViewPlus(Context c, IAttributeSet attrs) : base(c, attrs)
        {
        }

        public TextViewPlus(Context c, IAttributeSet attrs, int defStyle)
            : base(c, attrs, defStyle)
        {
        }

        public string HtmlText
        {
            set
            {
                this.TextFormatted = Html.FromHtml(value);
            }
        }

        public string TextNotHtml
        {
            set
            {
                // A null value is ignored and leaves the current text in place.
                if (value != null)
                {

					// The HTML is parsed only to remove its markup; the resulting plain characters
					// are set without any spans.
					var ch = Html.FromHtml(value).ToString().ToCharArray();
					SetText(ch, 0, ch.Length);
                }
            }
        }

        public string CompabilityText
        {
            set
            {
                float result = 0;
                // Commas become dots and parsing uses the invariant culture, so "0,85" and "0.85"
                // both give 0.85; unparsable or null input leaves the result at 0.
                float.TryParse(value != null ? value.Replace(",", ".") : null, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out result);
                // The fraction becomes a whole percentage: 0.85 gives 85 and the text "85%".
                double percent = System.Math.Round(result * 100);
                var realVal = percent.ToString() + "%";
                this.SetText(realVal, BufferType.Normal);
                // Values of 60 and below keep this default color, while 61 to 69, 70 to 79, 80 to
                // 89 and 90 and up each get their own color; 85, for example, is drawn on
                // "#b9e100".
                string badgeColor = "#ff7937";
                if (percent > 60 && percent < 70)
                { badgeColor = "#ffbd1f"; }
                if (percent >= 70 && percent < 80)
                { badgeColor = "#e1c900"; }
                if (percent >= 80 && percent < 90)
                { badgeColor = "#b9e100"; }
                if (percent >= 90)
                { badgeColor = "#00aa00"; }

                // A rounded rectangle filled with the chosen color replaces the background, with
                // white text on top.
                var shape = new Android.Graphics.Drawables.GradientDrawable();
                shape.SetCornerRadius(5);
                shape.SetColor(Android.Graphics.Color.ParseColor(badgeColor).ToArgb());
                this.SetBackgroundDrawable(shape);
                this.SetTextColor(Android.Graphics.Color.White);
            }
        }

        ColorStateList indicatorBackgroundColor;
        public string IndicatorText
        {
            set
            {
                // The value must be an integer string; int.Parse throws otherwise.
                var result = int.Parse(value);
                if (result == 0)
                {
                    // A zero count hides the view and returns before any styling, so the earlier
                    // colors stay in place.
                    Visibility = ViewStates.Gone;
                    return;
                }
                Visibility = ViewStates.Visible;
                if (IsIndicatorSelected == false)
                {
                    // Unselected: the text is white normally and accent-colored when pressed, and
                    // the background is tinted with the accent color. The second state list, white
                    // when pressed, is stored so that DrawableStateChanged can swap the tint.
                    var states = new int[][] { new int[] { Android.Resource.Attribute.StatePressed }, new int[] { } };
                    var colors = new int[] { Android.Graphics.Color.ParseColor(ViewModels.BaseViewModel.SataticMenuAccentColor), Android.Graphics.Color.White };
                    var stateList = new ColorStateList(states, colors);
                    SetTextColor(stateList);
                    Background.SetColorFilter(Android.Graphics.Color.ParseColor(ViewModels.BaseViewModel.SataticMenuAccentColor), Android.Graphics.PorterDuff.Mode.Multiply);
                    var states2 = new int[][] { new int[] { Android.Resource.Attribute.StatePressed }, new int[] { } };
                    var colors2 = new int[] { Android.Graphics.Color.White, Android.Graphics.Color.ParseColor(ViewModels.BaseViewModel.SataticMenuAccentColor) };
                    indicatorBackgroundColor = new ColorStateList(states2, colors2);
                }
                else
                { 
                    // Selected: the text is accent-colored, the background is untinted, and the
                    // state list is set to null so DrawableStateChanged leaves the background
                    // alone.
                    SetTextColor(Android.Graphics.Color.ParseColor(ViewModels.BaseViewModel.SataticMenuAccentColor));
                    Background.ClearColorFilter();
                    indicatorBackgroundColor = null;
                }
                SetTextSize(Android.Util.ComplexUnitType.Dip, 12);
                this.SetText(value, BufferType.Normal);
                // The font is loaded from the app assets on every assignment.
                this.Typeface = Android.Graphics.Typeface.CreateFromAsset(Context.Assets, "dincondensedc.ttf");
                this.Invalidate();
            }
        }

        public bool IsLikeSelected
        {
            get;
            set;
        }

        public string LikesNumber
        {
            set
            {
                Android.Graphics.Color orange = Android.Graphics.Color.ParseColor("#f7aa2e");
                Android.Graphics.Color textColor;
                // IsLikeSelected picks either a white-on-orange or an orange-on-white look; in
                // both cases the background is then multiplied with orange.
                if (IsLikeSelected)
                {
                    textColor = Android.Graphics.Color.White;
                    this.SetBackgroundResource(Resource.Drawable.LikesIndicatorOrange);
                }
                else
                {
                    textColor = orange;
                    this.SetBackgroundResource(Resource.Drawable.LikesIndicatorWhite);
                }
                SetTextColor(textColor);
                SetTextSize(Android.Util.ComplexUnitType.Dip, 9);
                this.SetText(value, BufferType.Normal);
                this.Typeface = Android.Graphics.Typeface.CreateFromAsset(Context.Assets, "dincondensedc.ttf");
                Background.SetColorFilter(orange, Android.Graphics.PorterDuff.Mode.Multiply);
                this.Invalidate();
            }
        }

        public bool IsIndicatorSelected
        {
            get;
            set;
        }

        public bool LikeText
        {
            set
            {
                
                if (value)
                {
					string myString = ViewLocalizationStrings.Instance.TextViewPlusLikeTextLike;
					var ch = myString.ToCharArray();
					SetText(ch, 0, ch.Length);
                }
                else
                {
					string myString = ViewLocalizationStrings.Instance.TextViewPlusLikeTextUnLike;
					var ch = myString.ToCharArray();
					SetText(ch, 0, ch.Length);
                }
            }
        }

        public bool IsVisibility
        {
            set
            {
                if(value)
                {
                    Visibility = ViewStates.Visible;
                }
                else
                {
                    // Gone rather than Invisible, so the hidden view takes no space in its layout.
                    Visibility = ViewStates.Gone;
                }
            }
        }

        protected override void DrawableStateChanged()
        {
            base.DrawableStateChanged();
            if (indicatorBackgroundColor !=null)
            {
                // Picks the tint for the current drawable state, falling back to transparent if no
                // state matches, and reapplies it so that pressing swaps the badge colors.
                int color = indicatorBackgroundColor.GetColorForState(GetDrawableState(), Android.Graphics.Color.Transparent);
                var tintColor = new Android.Graphics.Color(color);
                Background.SetColorFilter(tintColor, Android.Graphics.PorterDuff.Mode.Multiply);
                this.Invalidate();
            }
        }
    }
}
