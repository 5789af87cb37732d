/*
 * An EditText whose cursor visibility can be set through a write-only property, for example from a
 * data binding.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Widget;
using Android.Text;

namespace Nortaren.Mobile.Droid.Controls
{
    public class EditTextPlus : EditText
    {
        public EditTextPlus(Context c) : base(c)
        {
        }

        /// <summary>
        /// Passes the platform's EditTextStyle attribute as the default style, so layout-inflated
        /// instances keep the standard edit text look.
        /// </summary>
        public EditTextPlus(Context c, IAttributeSet attrs)
            : base(c, attrs, Android.Resource.Attribute.EditTextStyle)
        {
        }

        public EditTextPlus(Context c, IAttributeSet attrs, int defStyle)
            : base(c, attrs, defStyle)
        {
        }

        public bool CursorVisible
        {
            set
            {
                this.SetCursorVisible(value);
            }
        }
    }
}
