/*
 * A button that inflates a single icon and tints it with the app accent color. The tint is
 * refreshed only when IsMenuOpen actually changes, and then only when the current conference
 * differs from the one the tint was last applied for. The open or closed state itself never
 * changes how the icon looks.
 */
namespace Nortaren.Mobile.Droid.Controls.Menu
{
    using Android.Content;
    using Android.Graphics;
    using Android.Util;
    using Android.Views;
    using Android.Widget;

    using Nortaren.Mobile.Core.BL.Managers;
    using Nortaren.ViewModels;

    /// <summary>
    /// The menu caller button.
    /// </summary>
    public class MenuCallerButton : LinearLayout
    {
        /// <summary>
        /// The menu image view.
        /// </summary>
        private ImageView menuImageView;

        /// <summary>
        /// Null until IsMenuOpen is first assigned; reading IsMenuOpen before that throws, because
        /// the getter casts the null to bool.
        /// </summary>
        private bool? isMenuOpen;

        private string conferenceAccentColorSet;

        /// <summary>
        /// Initializes a new instance of the <see cref="MenuCallerButton"/> class.
        /// </summary>
        public MenuCallerButton(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            this.InitComponents();
            this.InitAttrs(attrs);
        }

        /// <summary>
        /// Inits controll's components.
        /// </summary>
        private void InitComponents()
        {
            var inflater = (LayoutInflater)Context.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.MenuControlLayoutCallerIcon, this);
            this.menuImageView = FindViewById<ImageView>(Resource.Id.menuItemImageView);
            this.menuImageView.SetImageResource(Resource.Drawable.R_Icon);
        }

        /// <summary>
        /// Init Attributes.
        /// </summary>
        /// <param name="attrs">
        /// The attrs.
        /// </param>
        private void InitAttrs(IAttributeSet attrs)
        {
        }

        /// <summary>
        /// Gets or sets IsMenuOpen.
        /// </summary>
        public bool IsMenuOpen
        {
            get
            {
                return (bool)this.isMenuOpen;
            }

            set
            {
                // The null test makes the first assignment always go through; after that, only a
                // real change of value reaches the tint check.
                if (this.isMenuOpen != value || this.isMenuOpen == null)
                {
                    this.isMenuOpen = value;
                    this.SetFilterColorIfNeeded();
                }
            }
        }

        private void SetFilterColorIfNeeded()
        {
            // The cached conference name keeps the multiply tint from being reapplied on every
            // toggle. If the current name is null or empty, the cache never counts as set, so the
            // tint is applied on each change.
            if (string.IsNullOrEmpty(this.conferenceAccentColorSet) || this.conferenceAccentColorSet != SettingManager.CurrentConferenceInternalName)
            {
                this.menuImageView.SetColorFilter(Color.ParseColor(BaseViewModel.StaticAccentColor), PorterDuff.Mode.Multiply);
                this.conferenceAccentColorSet = SettingManager.CurrentConferenceInternalName;
            }
        }
    }
}
