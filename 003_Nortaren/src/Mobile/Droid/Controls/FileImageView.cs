/*
 * Shows the icon for a link or file type as the view's background, picked by the write-only
 * FileType property. The three constructors cover creation from code and inflation from XML with
 * or without a default style.
 */
using Android.Content;
using Android.Util;
using Android.Widget;
using Nortaren.Link;

namespace Nortaren.Mobile.Droid.Controls
{
    public class FileImageView : ImageView
    {
        public FileImageView(Context context)
            : base(context)
        {
            // ignore
        }

        public FileImageView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            // ignore
        }

        public FileImageView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            // ignore
        }

        /// <summary>
        /// Write-only: each assignment replaces the background drawable, and nothing records the
        /// last type, so the icon cannot be read back. For example, assigning LinkType.FilePptx
        /// sets ico_Pptx. The older and newer Office formats (Doc and Docx, Ppt and Pptx, Xls and
        /// Xlsx) each have their own icon.
        /// </summary>
        public LinkType FileType
        {
            set
            {
                switch (value)
                {
                    case LinkType.Email:
                        SetBackgroundResource(Resource.Drawable.ico_Email);
                        break;
                    case LinkType.FileDoc:
                        SetBackgroundResource(Resource.Drawable.ico_Doc);
                        break;

                    case LinkType.FileDocx:
                        SetBackgroundResource(Resource.Drawable.ico_Docx);
                        break;

                    // FileOther and the default branch use the same generic icon, so unknown types
                    // look like other files.
                    case LinkType.FileOther:
                        SetBackgroundResource(Resource.Drawable.ico_Other);
                        break;
                    case LinkType.FilePdf:
                        SetBackgroundResource(Resource.Drawable.ico_Pdf);
                        break;
                    case LinkType.FilePpt:
                        SetBackgroundResource(Resource.Drawable.ico_Ppt);
                        break;
                    case LinkType.FilePptx:
                        SetBackgroundResource(Resource.Drawable.ico_Pptx);
                        break;
                    case LinkType.FileXls:
                        SetBackgroundResource(Resource.Drawable.ico_Xls);
                        break;
                    case LinkType.FileXlsx:
                        SetBackgroundResource(Resource.Drawable.ico_Xlsx);
                        break;

                    case LinkType.Phone:
                        SetBackgroundResource(Resource.Drawable.ico_Call);
                        break;
                    // Web links use the drawable named www, which does not follow the ico_ naming
                    // of the others.
                    case LinkType.WebSite:
                        SetBackgroundResource(Resource.Drawable.www);
                        break;
                    case LinkType.FileMp4:
                        SetBackgroundResource(Resource.Drawable.ico_mp4);
                        break;

                    // Any LinkType value without its own case, including values added to the enum
                    // later, shows the generic icon and does not throw.
                    default:
                        SetBackgroundResource(Resource.Drawable.ico_Other);
                        break;
                }
            }
        }
    }
}
