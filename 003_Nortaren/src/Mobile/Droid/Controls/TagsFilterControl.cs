/*
 * Shows a filter button whose icon reflects whether a tag filter is active, and lets the user pick
 * tags in a multi-select dialog. A click anywhere on the control builds a fresh
 * MultipleSelectionDialog from the current SourceItems, SelectedItems and SelectAllItem. Each
 * selection event the dialog raises is passed unchanged to the TagsSelectionChanged command. The
 * control never writes the chosen tags back into SelectedItems, so the owner must push the new
 * selection and active state back in.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Nortaren.ApplicationObjects;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Droid.ColorsTransform;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Nortaren.Mobile.Droid.Controls
{
    public class TagsFilterControl : LinearLayout
    {
        /// <summary>
        /// Null until IsActicve is first assigned; the setter treats that first assignment as a
        /// change, so the icon is always drawn once.
        /// </summary>
        private bool? isActive;
        private ImageView filterImageView;
        private MultipleSelectionDialog<FilterPopupListItemControl, BusinessEntityBase> dialog;

        public TagsFilterControl(Context context) : base(context)
        {
            InitComponents();
        }

        public TagsFilterControl(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            InitComponents();
        }

        public IEnumerable<BusinessEntityBase> SourceItems { get; set; }

        public IEnumerable<BusinessEntityBase> SelectedItems { get; set; }

        public BusinessEntityBase SelectAllItem { get; set; }

        public ICommand TagsSelectionChanged { get; set; }

        public bool IsActicve
        {
            get
            {
                return this.isActive.Value;
            }

            set
            {
                // The icon is rebuilt only when the value differs from the stored one or nothing
                // has been stored yet, so repeated assignments of the same value skip bitmap
                // decoding.
                if (this.isActive != value || !this.isActive.HasValue || !this.isActive.HasValue)
                {
                    this.isActive = value;
                    Bitmap bmp;
                    // Both the selected and the plain icon go through ConvertToBright with the
                    // accent colour, so the two states differ only by their source drawable.
                    if (this.isActive.Value)
                    {
                        bmp = ColorsBitmapTransformator.ConvertToBright(this.Context, BitmapFactory.DecodeResource(Context.Resources, Resource.Drawable.ico_filter_selected), ColorsBitmapTransformator.AccentColor);
                   }
                    else
                    {
                        bmp = ColorsBitmapTransformator.ConvertToBright(this.Context, BitmapFactory.DecodeResource(Context.Resources, Resource.Drawable.ico_filter), ColorsBitmapTransformator.AccentColor);
                    }

                    var drawable = new BitmapDrawable(bmp);
                    filterImageView.SetBackgroundDrawable(drawable);
                }
            }
        }

        private void InitComponents()
        {
            var inflater = (LayoutInflater)Context.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.Filter_Popup, this);

            // The icon lives in the view with id removeIcon in the Filter_Popup layout, and
            // IsActicve draws into it as a background drawable.
            this.filterImageView = FindViewById<ImageView>(Resource.Id.removeIcon);

            // The handler is attached to the whole control, so a tap anywhere on it opens the
            // dialog.
            this.Click += MainButton_Click;
        }

        private void MainButton_Click(object sender, EventArgs e)
        {
            // ToList copies both sequences, so the dialog works on snapshots taken at click time.
            // SourceItems and SelectedItems must be set before the first click, because ToList
            // throws on null. Each click creates a new dialog and subscribes to it again.
            dialog = new MultipleSelectionDialog<FilterPopupListItemControl, BusinessEntityBase>(this.Context, SourceItems.ToList(), SelectedItems.ToList(), SelectAllItem);
            dialog.ItemSelected += Dialog_ItemSelected;
            dialog.Show();
        }

        private void Dialog_ItemSelected(object sender, SelectionChangedEventArgs e)
        {
            // Without a bound command, selections in the dialog have no effect outside it.
            if (this.TagsSelectionChanged != null)
            {
                this.TagsSelectionChanged.Execute(e);
            }
        }
    }
}
