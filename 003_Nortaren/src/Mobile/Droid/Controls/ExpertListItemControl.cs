/*
 * Displays one speaker entry: a name line and a position line that can be shortened to fit. Both
 * come from the Expert_Item layout, which both constructors inflate into the control.
 */
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Runtime;
using Android.Text.Util;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;

namespace Nortaren.Mobile.Droid.Controls
{
    public class ExpertListItemControl : LinearLayout
    {
        private TextViewPlus name;
        private EllipsizingTextView position;

        public ExpertListItemControl(Context context)
            : base(context)
        {
            InitComponents();
        }

        public ExpertListItemControl(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            InitComponents();
        }

        /// <summary>
        /// Passes straight through to the inflated name view. It works only because both
        /// constructors run InitComponents before any caller can reach it.
        /// </summary>
        public String FullName
        {
            get
            {
                return this.name.Text;
            }
            set
            {
                this.name.Text = value;
            }
        }

        /// <summary>
        /// Passes through to the position view, which is an EllipsizingTextView, so long text may
        /// be cut to fit.
        /// </summary>
        public String Subtitle
        {
            get
            {
                return this.position.Text;
            }
            set
            {
                this.position.Text = value;
            }
        }

        private void InitComponents()
        {
            var inflater = (LayoutInflater)Context.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.Expert_Item, this);

            // The layout must contain views with the ids name and position of these exact types.
            // Otherwise the properties fail when they are used.
            this.name = FindViewById<TextViewPlus>(Resource.Id.name);
            this.position = FindViewById<EllipsizingTextView>(Resource.Id.position);
        }

        private void name_SizeChanged(object sender, EventArgs e)
        {
            this.position.SetHeight(this.Height - this.name.Height);
        }
    }
}
