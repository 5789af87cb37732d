/*
 * Turns a RelativeLayout into a panel that can shrink to a fixed collapsed height and be tapped to
 * expand to its full content height. An arrow button pinned to the bottom-right corner shows the
 * state. On each size change the panel measures its content against the collapsedHeitght
 * attribute: content taller than that limit starts collapsed, and shorter content hides the arrow.
 * The State setter changes the height by replacing LayoutParameters, which triggers another size
 * change. The innerStateChangeFlag marks that next size change as caused by the control itself, so
 * it is not measured again.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Nortaren.Mobile.Droid.Views;
using System;

namespace Nortaren.Mobile.Droid.Controls
{
    public class ExpandableRelativeLayout : RelativeLayout
    {
        /// <summary>
        /// The arrow child. It holds the current state, so State reads it back from here and keeps
        /// no separate copy.
        /// </summary>
        private ExpandableRelativeLayoutExpandButton expandControl;

        public ExpandableRelativeLayout(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            // InitComponents runs before InitAttrs, so minimizedHeight is still 0 while the arrow
            // is being created.
            InitComponents();
            InitAttrs(attrs);
        }

        public ExpandableRelativeLayoutExpandButtonState State
        {
            get
            {
                return this.expandControl.State;
            }

            set
            {
                if (value != this.expandControl.State)
                {
                    // The hidden state only hides the arrow and leaves the height as it is, so
                    // content shorter than the limit keeps its natural size.
                    if (value == ExpandableRelativeLayoutExpandButtonState.hiden)
                    {
                        this.expandControl.Visibility = ViewStates.Invisible;
                    }
                    else
                    {
                        this.expandControl.Visibility = ViewStates.Visible;

                        // Height changes go through a new layout params object assigned to
                        // LayoutParameters, because assigning it makes the view request a new
                        // layout.
                        var newParams = new LayoutParams(this.LayoutParameters);
                        if (value == ExpandableRelativeLayoutExpandButtonState.expanded)
                        {
                            newParams.Height = LayoutParams.WrapContent;
                        }
                        else
                        {
                            // For example, with collapsedHeitght at 100 px and content at 250 px,
                            // collapsing sets the height to 100 px. Expanding sets it to
                            // WrapContent, so it grows back to 250 px.
                            newParams.Height = this.minimizedHeight;
                        }

                        // Set just before the height change, so the OnSizeChanged call that
                        // follows only clears the flag and does not pick a new state from the
                        // resized height.
                        this.innerStateChangeFlag = true;
                        this.LayoutParameters = newParams;
                    }

                    this.expandControl.State = value;
                }
            }
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);

            // A size change with the flag clear comes from outside, such as new content. The state
            // is then recomputed from the new height h. The State setter sets the flag itself only
            // when it changes the height, so that resize is consumed and not measured again.
            if (!this.innerStateChangeFlag)
            {
                this.innerStateChangeFlag = false;
                // Taller than the limit means collapsing is useful. For example, h = 250 with a
                // 100 px limit gives collapsed, while h = 80 gives hiden.
                if (h > this.minimizedHeight)
                {
                    this.State = ExpandableRelativeLayoutExpandButtonState.collaspsed;
                }
                else
                {
                    this.State = ExpandableRelativeLayoutExpandButtonState.hiden;
                }
            }
            else
            {
                this.innerStateChangeFlag = false;
            }
        }

        private int minimizedHeight;
        private void InitAttrs(IAttributeSet attrs)
        {
            var typedArray = Context.ObtainStyledAttributes(attrs, Resource.Styleable.ExpandableRelativeLayout);
            // Read in pixels with a default of 0. When the attribute is missing, any content with
            // a positive height counts as taller than the limit.
            this.minimizedHeight = typedArray.GetDimensionPixelOffset(Resource.Styleable.ExpandableRelativeLayout_collapsedHeitght, 0);
            typedArray.Recycle();
        }

        private void InitComponents()
        {
            // The arrow sits at the bottom-right corner with a 3 dp top margin. Extra top and
            // right padding are added below.
            var btnLayoutParams = new LayoutParams(new MarginLayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent) { TopMargin = (int)ScreenHelper.ConvertDPIToPixels(3) });
            btnLayoutParams.AddRule(LayoutRules.AlignParentRight);
            btnLayoutParams.AddRule(LayoutRules.AlignParentBottom);

            this.expandControl = new ExpandableRelativeLayoutExpandButton(this.Context);
            this.expandControl.LayoutParameters = btnLayoutParams;
            this.expandControl.SetPadding(
                this.expandControl.PaddingLeft,
                this.expandControl.PaddingTop + (int)ScreenHelper.ConvertDPIToPixels(3),
                this.expandControl.PaddingRight + (int)ScreenHelper.ConvertDPIToPixels(5),
                this.expandControl.PaddingBottom);

            // The click handler is on the whole layout, not on the arrow, so a tap anywhere
            // toggles the panel.
            this.Click += this.ExpandControl_Click;
            this.AddView(this.expandControl);
        }

        private void ExpandControl_Click(object sender, EventArgs e)
        {
            // Only collapsed and expanded toggle. In the hiden state a tap does nothing.
            switch (this.State)
            {
                case ExpandableRelativeLayoutExpandButtonState.collaspsed:
                    this.innerStateChangeFlag = true;
                    this.State = ExpandableRelativeLayoutExpandButtonState.expanded;
                    break;
                case ExpandableRelativeLayoutExpandButtonState.expanded:
                    this.innerStateChangeFlag = true;
                    this.State = ExpandableRelativeLayoutExpandButtonState.collaspsed;
                    break;
            }
        }

        /// <summary>
        /// True means the next OnSizeChanged was caused by this control's own height change. That
        /// call clears the flag and skips measuring.
        /// </summary>
        private bool innerStateChangeFlag = false;
    }
}
