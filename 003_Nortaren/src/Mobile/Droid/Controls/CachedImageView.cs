/*
 * An image view that can tint its image by multiplying it with TransformColor and shows the
 * untinted image while pressed. Setting TransformColor applies the filter and builds a two-entry
 * colour state list. On each drawable state change, the colour for the current state is looked up
 * and reapplied as the filter. Setting the colour to null clears both the filter and the list.
 */
using System;
using Android.Graphics;
using Android.Content;
using Cirrious.MvvmCross.Binding.Droid.ResourceHelpers;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Platform;
using Android.Util;
using Cirrious.CrossCore.Core;
using Android.Runtime;
using Android.Content.Res;

namespace Nortaren.Mobile.Droid.Controls
{
	public class CachedImageView : ExtendedMvxImageView
	{
		#region Fields
		private Color? transformColor;
		private ColorStateList transformColorStateList;
		#endregion

		#region Constructors / Destructors
		public CachedImageView(Context context, IAttributeSet attrs) : base(context, attrs)
		{

		}

		public CachedImageView(Context context) : base(context)
		{
			
		}
		#endregion

		#region Properties

		public Color? TransformColor
		{
			get { return transformColor; }
			set
			{
				// Equal values return early so the filter and list are not rebuilt.
				if (transformColor == value) {
					return;
				}
				transformColor = value;
				CheckTransformColor();
			}
		}
		#endregion

		#region Methods

		private void CheckTransformColor()
		{
			if (TransformColor != null)
			{
				SetColorFilter(TransformColor.Value, PorterDuff.Mode.Multiply);
				// Pressed maps to white, which under Multiply leaves the image unchanged. The
				// empty state set matches every other state and maps to the tint; the first
				// matching entry wins, so the order matters.
				transformColorStateList = new ColorStateList(
					new int[][] { new int[] { global::Android.Resource.Attribute.StatePressed }, new int[0] },
					new int[] { (int)Color.White, (int)TransformColor.Value });
			}
			else 
			{
				ClearColorFilter();
				transformColorStateList = null;
			}
		}
		/// <summary>
		/// Android calls this when pressed or other states change, and Invalidate redraws with the
		/// new filter. Without a TransformColor only the base behaviour runs.
		/// </summary>
		protected override void DrawableStateChanged()
		{
			base.DrawableStateChanged();

			if (transformColorStateList != null)
			{
				int newColor = transformColorStateList.GetColorForState(base.GetDrawableState(), Color.Transparent);

				var newColorObj = new Color(newColor);
				SetColorFilter(newColorObj, PorterDuff.Mode.Multiply);
				Invalidate();
			}
		}
		#endregion
	}
}
