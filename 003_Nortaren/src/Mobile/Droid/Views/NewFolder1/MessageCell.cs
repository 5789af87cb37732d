/*
 * A chat bubble row whose setters restyle inflated child controls: IsLeft sets side, colors and
 * margins, IsSent shows or hides the sending icon, IsRead sets the row background, and two
 * properties hold the texts. The InitControls override looks up the controls from the base
 * constructor, so they exist before any setter runs.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding.Droid.Target;

namespace Nortaren.Mobile.Droid.Views.NewFolder1
{
    public class MessageCell : CustomViewBase
    {
        #region Readonly Fields

        /// <summary>
        /// Text color for bubbles on the left; right-side bubbles use white text.
        /// </summary>
        private static Color YourMessageColor = Color.Rgb(51, 51, 51);
        private static Color MineMessageColor = Color.White;

        #endregion

        #region Fields

        private RelativeLayout pnlBubble;
        private LinearLayout pnlBubbleContainer;
        private ImageView imageIsSending;
        private TextView lblMessage;
        private TextView lblDateTime;

        /// <summary>
        /// Null until IsLeft is first set, so the first assignment always applies styling, even for
        /// false; after that, setting the same value again skips restyling.
        /// </summary>
        private bool? _IsLeft;

        #endregion
        
        #region Constructor

        public MessageCell(Context context, LayoutInflater layoutInflater)
            : base(context, layoutInflater, 2130903089)
        {
        }

        #endregion
        
        public bool IsSent
        {
            set
            {
                // The sending icon stays visible until the message is marked sent.
                this.imageIsSending.Visibility = value ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        public bool IsRead
        {
            set
            {
                // Unread rows get a light gray background; read rows are transparent.
                this.SetBackgroundColor(value ? Color.Transparent : Color.ParseColor("#eeeeee"));
            }
        }


        public bool IsLeft
        {
            get
            {
                // Reads as false until a value has been set.
                return this._IsLeft == true;
            }

            set
            {
                if (this._IsLeft == value)
                {
                    return;
                }

                this._IsLeft = value;

                // Left bubbles get a right margin of 100 and right bubbles a left margin of 100,
                // so each bubble leaves space on the side opposite its owner.
                if (value)
                {
                    this.lblMessage.SetTextColor(YourMessageColor);
                    this.pnlBubble.SetBackgroundResource(2130837796);
                    this.pnlBubbleContainer.LayoutParameters = new LinearLayout.LayoutParams(-1, -2)
                    {
                        LeftMargin = 0,
                        RightMargin = 100
                    };
                }
                else
                {
                    lblMessage.SetTextColor(MineMessageColor);

                    var drawable = Resources.GetDrawable(2130837680);
                    // Multiply mode tints the bubble drawable with the accent color parsed from
                    // StaticAccentColor.
                    drawable.SetColorFilter(Color.ParseColor(Nortaren.ViewModels.BaseViewModel.StaticAccentColor), PorterDuff.Mode.Multiply);
                    pnlBubble.SetBackgroundDrawable(drawable);

                    pnlBubbleContainer.LayoutParameters = new LinearLayout.LayoutParams(-1, -2)
                    {
                        LeftMargin = 100,
                        RightMargin = 0
                    };
                }
            }
        }
        
        public string MessageText
        {
            get
            {
                return this.lblMessage.Text;
            }

            set
            {
                // Null is shown as an empty string; the same holds for DateTimeText.
                this.lblMessage.Text = value ?? "";
            }
        }

        public string DateTimeText
        {
            get
            {
                return this.lblDateTime.Text;
            }

            set
            {
                this.lblDateTime.Text = value ?? "";
            }
        }

        protected override void InitControls(LayoutInflater layoutInflater, int layoutResourceId)
        {
            // The base call inflates the layout first; each lookup below needs RootSubview.
            base.InitControls(layoutInflater, layoutResourceId);
            this.pnlBubble = this.RootSubview.FindViewById<RelativeLayout>(2131427452);
            this.pnlBubbleContainer = this.RootSubview.FindViewById<LinearLayout>(2131427450);
            this.imageIsSending = this.RootSubview.FindViewById<ImageView>(2131427451);
            this.lblMessage = this.RootSubview.FindViewById<TextView>(2131427453);
            this.lblDateTime = this.RootSubview.FindViewById<TextView>(2131427449);
        }
    }
}
