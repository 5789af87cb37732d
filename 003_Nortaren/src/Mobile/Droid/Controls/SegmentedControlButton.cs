/*
 * A radio button that paints itself as one segment of a segmented control. OnDraw picks a
 * background drawable from ViewType, PositionType and whether the button is checked or pressed,
 * tints it, insets it by the custom padding properties and draws the text centred on top. mX, the
 * horizontal text position, is set only in OnSizeChanged once the view's width equals
 * CalculatedWidth, so CalculatedWidth must be set before layout. ViewType must be set before the
 * first draw, because its setter is the only place the tint color is chosen.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Widget;
using Nortaren.Mobile.Droid.ColorsTransform;
using Math = System.Math;

namespace Nortaren.Mobile.Droid.Controls
{
    public class SegmentedControlButton : RadioButton
    {
        private float mX;
        private Color backgroundColor;
        private int calculatedWidth;
        private ViewTypes viewType;

        /// <summary>
        /// textSize goes to TextView.TextSize, which takes scaled pixels; OnDraw later reads
        /// TextSize back as a pixel size for its paint.
        /// </summary>
        public SegmentedControlButton(Context context, SegmentedControlButtonPositionType positiontType, int textSize) : base(context)
        {
            PositionType = positiontType;
            TextSize = textSize;
        }

        public SegmentedControlButtonPositionType PositionType { get; private set; }

        public ViewTypes ViewType
        {
            get { return viewType; }
            set
            {
                viewType = value;
                // DatesSelector buttons use the dates color and every other type uses the accent
                // color. This color tints the background and colors the text of unchecked
                // segments.
                switch (viewType)
                {
                    case ViewTypes.DatesSelector:
                        backgroundColor = ColorsBitmapTransformator.DatesColor;
                        break;
                    default:
                        backgroundColor = ColorsBitmapTransformator.AccentColor;
                        break;
                }
            }
        }

        public int CalculatedWidth
        {
            get { return calculatedWidth; }
            // Stores the width and requests it at once. OnDraw and OnSizeChanged keep pushing the
            // view back to this width if layout gives it another.
            set
            {
                calculatedWidth = value;
                SetWidth(value);
            }
        }
        /// <summary>
        /// When set, NormalColor replaces the ViewType color as the background tint, and
        /// NormalTextColor replaces the text color in every state, checked or not.
        /// </summary>
        public Color? NormalColor { get; set; }
        public Color? NormalTextColor { get; set; }
        /// <summary>
        /// These hide the view's own padding and only inset the background bounds in OnDraw; text
        /// placement ignores them.
        /// </summary>
        public int PaddingLeft { get; set; }
        public int PaddingRight { get; set; }
        public int PaddingTop { get; set; }
        public int PaddingBottom { get; set; } 

        protected override void OnDraw(Canvas canvas)
        {
            if (Width != CalculatedWidth)
                SetWidth(CalculatedWidth);

            var text = Text;
            // A fresh paint on every draw, centre-aligned so that the x passed to DrawText is the
            // middle of the text.
            var textPain = new TextPaint();
            textPain.SetTypeface(Typeface.DefaultBold);
            textPain.AntiAlias = true;
            textPain.TextSize = TextSize;
            textPain.TextAlign = Paint.Align.Center;

            var viewWidth = canvas.Width;
            
            var textBounds = new Rect();

            textPain.GetTextBounds(text, 0, text.Length == 0 ? 0 : text.Length - 1, textBounds);
            Drawable r = null;

            // Only DatesSelector and GroupSelector get a background; for any other type r stays
            // null and only the text is drawn.
            switch (ViewType)
            {
                case ViewTypes.DatesSelector:
                case ViewTypes.GroupSelector:
                    {
                        var resId = 0;
                        // Checked or pressed segments use the _pressed drawable variant with white
                        // text. All others use the plain variant with text in the ViewType color.
                        if (Checked || Pressed)
                        {
                            textPain.Color = Color.White;
                            switch (PositionType)
                            {
                                case SegmentedControlButtonPositionType.Left:
                                    resId = Resource.Drawable.btn_segment_left_pressed;
                                    break;
                                case SegmentedControlButtonPositionType.Middle:
                                    resId = Resource.Drawable.btn_segment_middle_pressed;
                                    break;
                                case SegmentedControlButtonPositionType.Right:
                                    resId = Resource.Drawable.btn_segment_right_pressed;
                                    break;
                                case SegmentedControlButtonPositionType.Single:
                                    resId = Resource.Drawable.btn_segment_single_pressed;
                                    break;
                            }
                        }
                        else
                        {
                            textPain.Color = backgroundColor;

                            switch (PositionType)
                            {
                                case SegmentedControlButtonPositionType.Left:
                                    resId = Resource.Drawable.btn_segment_left;
                                    break;
                                case SegmentedControlButtonPositionType.Middle:
                                    resId = Resource.Drawable.btn_segment_middle;
                                    break;
                                case SegmentedControlButtonPositionType.Right:
                                    resId = Resource.Drawable.btn_segment_right;
                                    break;
                                case SegmentedControlButtonPositionType.Single:
                                    resId = Resource.Drawable.btn_segment_single;
                                    break;
                            }
                        }

                        var color = backgroundColor;
                        if (NormalColor != null)
                            color = NormalColor.Value;

                        if (NormalTextColor != null)
                            textPain.Color = NormalTextColor.Value;

                        var drawable = Resources.GetDrawable(resId);
                        drawable.SetColorFilter(color, PorterDuff.Mode.Multiply);
                        r = drawable;
                    }
                    break;
            }

            if (r != null)
            {
                r.SetBounds(PaddingLeft, PaddingTop, Width - PaddingRight, Height - PaddingBottom);
                // A Single segment with blank text draws no background, so a lone empty segment
                // shows nothing; other positions always draw theirs.
                if (!string.IsNullOrWhiteSpace(text) || PositionType != SegmentedControlButtonPositionType.Single)
                    r.Draw(canvas);
            }


            // The baseline sits at the vertical middle plus half the text's height above its
            // baseline. For example, Height 40 and textBounds.Top -14 give 20 + 7 = 27.
            var distanceY = Height / 2f + Math.Abs(textBounds.Top / 2f);
            canvas.DrawText(text, mX, distanceY, textPain);
        }

        protected override void OnSizeChanged(int w, int h, int ow, int oh)
        {
            base.OnSizeChanged(w, h, ow, oh);
            // SetWidth triggers another layout and size change. mX is fixed only once the width
            // has settled at CalculatedWidth; for example, a width of 120 gives mX 60.
            if (w == CalculatedWidth)
                mX = (float)w * 0.5f;
            else
                SetWidth(CalculatedWidth);
        }
    }
}
