/*
 * A menu entry view that inflates one of two layouts, list or grid depending on the menu view
 * model's mode, into itself and keeps references to its background, icon, label and indicator
 * children. Most properties forward to those children. Getters return a neutral value when a child
 * was not found, but setters use the children directly, so they need a finished inflate or bind
 * first. IsSelected combines the stored AccentColor and BackgroundColor into either a
 * pressed-state selector or a solid highlight and sets the icon tint to match, so both colors must
 * be assigned before IsSelected is.
 */
namespace Nortaren.Mobile.Droid.Controls
{
    using System;

    using Android.Content;
    using Android.Content.Res;
    using Android.Database;
    using Android.Graphics;
    using Android.Graphics.Drawables;
    using Android.OS;
    using Android.Runtime;
    using Android.Text;
    using Android.Util;
    using Android.Views;
    using Android.Widget;

    using Nortaren.Mobile.Droid.ColorsTransform;
    using Nortaren.Mobile.Droid.Localization;
    using Nortaren.ViewModels;
    using Nortaren.ViewModels.Menu;

    using Object = Java.Lang.Object;

    /// <summary>
    /// The main menu item control.
    /// </summary>
    public class MainMenuItemControl : RelativeLayout
    {
        private RelativeLayout menuItemBackground;

        private TextViewPlus menuText;

        private TextViewPlus menuIndicator;

        private CachedImageView image;

        private bool isSelected;

        /// <summary>
        /// Initializes a new instance of the <see cref="MainMenuItemControl"/> class.
        /// </summary>
        public MainMenuItemControl(Context context)
            : base(context)
        {
            InitComponents();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MainMenuItemControl"/> class.
        /// </summary>
        public MainMenuItemControl(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            InitComponents();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MainMenuItemControl"/> class.
        /// </summary>
        public MainMenuItemControl(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            // This constructor runs when a wrapper is made for an existing Java view. If that view
            // already has children, the layout was inflated before, so only the references are
            // looked up again; inflating a second time would add a second copy of the children.
            if (ChildCount > 0)
            {
                BindComponents();
            }
            else
            {
                InitComponents();
            }
        }

        /// <summary>
        /// The image src name.
        /// </summary>
        public string ImageSrcName
        {
            get
            {
                if (this.image == null)
                {
                    return null;
                }

                return this.image.ImageUrl;
            }

            set
            { 
                // Unlike the getter, this does not check for null, so the image child must exist.
                this.image.ImageUrl = value; 
            }
        }

        /// <summary>
        /// The navigation command.
        /// </summary>
        public System.Windows.Input.ICommand NavigationCommand { get; set; }

        /// <summary>
        /// Sets the Menu text.
        /// </summary>
        public string MenuText
        {
            get
            {
                if (this.menuText == null)
                {
                    return string.Empty;
                }

                return this.menuText.Text;
            }

            set
            {
                // The string is copied to a char array and passed with its full range. A null
                // value throws at ToCharArray, so pass an empty string to clear the label.
                char[] buffer = value.ToCharArray();
                this.menuText.SetText(buffer, 0, buffer.Length);
            }
        }

        /// <summary>
        /// Sets the indicator text.
        /// </summary>
        public string IndicatorText
        {
            get
            {
                if (this.menuIndicator == null)
                {
                    return string.Empty;
                }

                return this.menuIndicator.Text;
            }

            set
            {
                this.menuIndicator.IndicatorText = value;
            }
        }

        /// <summary>
        /// Sets whether or not the indicator is selected.
        /// </summary>
        public bool IsIndicatorSelected
        {
            get
            {
                if (this.menuIndicator == null)
                {
                    return false;
                }

                return this.menuIndicator.IsIndicatorSelected;
            }

            set
            {
                this.menuIndicator.IsIndicatorSelected = value;
            }
        }

        /// <summary>
        /// The accent color
        /// </summary>
        public Color AccentColor
        {
            // Read only when IsSelected is assigned; changing it later does not repaint the item
            // until IsSelected is set again.
            get; set;
        }
        
        /// <summary>
        /// The background color
        /// </summary>
        public Color BackgroundColor
        {
            get; set;
        }

        /// <summary>
        /// Sets whether or not the item is selected
        /// </summary>
        public bool IsSelected
        {
            set
            {
                // Stays null for a selected item, which clears the icon tint; an unselected item
                // gets the app accent color as its tint.
                Color? color = null;

                if (!value)
                {
                    // A StateListDrawable uses the first state that matches, so pressed is added
                    // before enabled: a pressed, enabled item shows AccentColor, and an idle one
                    // shows BackgroundColor.
                    var drawable = new StateListDrawable();
                    drawable.AddState(
                        new[] { Android.Resource.Attribute.StatePressed },
                        new ColorDrawable(AccentColor));
                    drawable.AddState(
                        new[] { Android.Resource.Attribute.StateEnabled },
                        new ColorDrawable(this.BackgroundColor));

                    // The empty state array matches every state and so acts as the fallback: white
                    // text while pressed, dark gray otherwise. The states array and the colours
                    // array are matched by position, so their order must stay paired.
                    var states = new[] { new[] { Android.Resource.Attribute.StatePressed }, new int[0] };
                    var colours = new[] { (int)Color.White, (int)Color.ParseColor("#434343") };
                    ColorStateList myList = new ColorStateList(states, colours);                
                    this.menuText.SetTextColor(myList);

                    this.menuItemBackground.SetBackgroundDrawable(drawable);

                    color = Color.ParseColor(BaseViewModel.StaticAccentColor);
                }
                else
                {
                    // A selected item ignores press state and shows a solid accent background with
                    // white text.
                    this.menuItemBackground.SetBackgroundColor(this.AccentColor);
                    this.menuText.SetTextColor(Color.ParseColor("#FFFFFF"));
                }

                this.image.TransformColor = color;
            }
        }

        private void InitComponents()
        {
            var inflater = (LayoutInflater)Context.GetSystemService(Context.LayoutInflaterService);
            // The grid or list layout is chosen once, at construction, from the shared view model,
            // so switching modes later does not re-inflate an existing control. Passing this as
            // the root attaches the inflated children directly to this layout.
            inflater.Inflate(MenuListViewModel.Instance.IsInGridMode ? Resource.Layout.MenuControlLayoutGrid : Resource.Layout.MenuControlLayout, this);
            this.menuItemBackground = FindViewById<RelativeLayout>(Resource.Id.MenuItemBackground);
            this.image = FindViewById<CachedImageView>(Resource.Id.menuItemImageView);
            this.menuText = (TextViewPlus)FindViewById<TextViewPlus>(Resource.Id.menuItemTextTextView);
            // Only the inflate path sets this default selector color; BindComponents leaves the
            // text color as it finds it.
            this.menuText.SetTextColor(ViewColors.GrayOrWhiteSelectorTextColor);
            this.menuIndicator = (TextViewPlus)FindViewById<TextViewPlus>(Resource.Id.menuItemIndicatorTextView);
        }

        /// <summary>
        /// Looks up the same four children as InitComponents without inflating, for a view that
        /// already holds them.
        /// </summary>
        private void BindComponents()
        {
            this.menuItemBackground = FindViewById<RelativeLayout>(Resource.Id.MenuItemBackground);
            this.image = FindViewById<CachedImageView>(Resource.Id.menuItemImageView);
            this.menuText = FindViewById<TextViewPlus>(Resource.Id.menuItemTextTextView);
            this.menuIndicator = FindViewById<TextViewPlus>(Resource.Id.menuItemIndicatorTextView);
        }
    }
}
