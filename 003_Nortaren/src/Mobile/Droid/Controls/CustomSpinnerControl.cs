/*
 * Wraps an inflated spinner between previous and next buttons, so the user can step through a list
 * of captions such as days or groups. Setting ItemsCaptions installs a new adapter, and SelectedId
 * moves the spinner. Every selection, from the spinner or from a button, passes through the
 * spinner's ItemSelected handler. That handler updates the shared selectedId, the adapter's
 * highlight and which buttons are enabled, then re-raises the event to outside listeners. ViewType
 * switches between a date layout with arrow buttons and a group layout without them.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Nortaren.Mobile.Droid.Adapters;
using Nortaren.Mobile.Droid.ColorsTransform;

namespace Nortaren.Mobile.Droid.Controls
{
	public class PositionChangedEventArgs
	{
		public PositionChangedEventArgs(int position, bool isLastPosition)
		{
			this.Position = position;
			this.IsLastPosition = isLastPosition;
		}

		public int Position { get; private set; }
		public bool IsLastPosition { get; private set; }
	}

	public class CustomSpinnerControl : LinearLayout
	{
		private Spinner mainSpinner;
		private RelativeLayout prevButton;
		private RelativeLayout nextButton;
		private LinearLayout prevButtonImage;
		private LinearLayout nextButtonImage;

		private List<string> itemsCaptions;
		/// <summary>
		/// Remembers the last requested or selected position, so it can be restored when the
		/// captions are replaced.
		/// </summary>
		private int selectedId = 0;

		private int textSize = 0;

		private ViewTypes viewType;

		public CustomSpinnerControl(Context context) : base(context)
		{
			InitComponents();
		}

		public CustomSpinnerControl(Context context, IAttributeSet attrs): base(context, attrs)
		{
			// Lets the layout draw itself; by default Android skips drawing for a ViewGroup.
			this.SetWillNotDraw(false);
			this.InitComponents();
		}

		/// <summary>
		/// Событие выбора элемента
		/// </summary>
		public new event EventHandler<AdapterView.ItemSelectedEventArgs> ItemSelected;

		public List<string> ItemsCaptions
		{
			get { return itemsCaptions; }
			set
			{
				itemsCaptions = value;
				// The new adapter copies the current TextSize, so a size set earlier is kept
				// across caption reloads.
				CustomSpinnerAdapter adapter = new CustomSpinnerAdapter(base.Context,itemsCaptions);
				adapter.TextSize = TextSize;
				mainSpinner.Adapter = adapter;
				// The remembered position is restored only if it fits the new list. For example,
				// selectedId 5 with 3 captions leaves the spinner at its default selection.
				if (selectedId < adapter.Count)
				{				
					mainSpinner.SetSelection(selectedId);
				}
			}
		}

		

		public int SelectedId
		{
			// Reads the adapter item id of the current selection. The prev and next buttons treat
			// this id as a position.
			get { return (int)mainSpinner.SelectedItemId; }
			set
			{
				selectedId = value;
				mainSpinner.SetSelection(value);
				// The refresh lets the adapter rebuild its views after the selection changes.
				if (mainSpinner.Adapter != null)
				{
					(mainSpinner.Adapter as CustomSpinnerAdapter).NotifyDataSetChanged();
				}
			}
		}

		public int TextSize
		{
			get { return textSize;}
			set
			{
				textSize = value;
				if (mainSpinner != null && mainSpinner.Adapter != null)
				{
					(mainSpinner.Adapter as CustomSpinnerAdapter).TextSize = value;
				}
			}
		}

		public ViewTypes ViewType
		{
			get { return viewType; }
			set
			{
				viewType = value;

				// Both view types get the same accent-tinted background; only the arrow images and
				// button visibility differ.
				var pin = this.Resources.GetDrawable(Resource.Drawable.date_selector);
				pin.SetColorFilter(ColorsBitmapTransformator.AccentColor, PorterDuff.Mode.Multiply);
				mainSpinner.SetBackgroundDrawable(pin);
				if (value == ViewTypes.GroupSelector)
				{					
					prevButtonImage.SetBackgroundResource(Resource.Drawable.prev_group__active);
					nextButtonImage.SetBackgroundResource(Resource.Drawable.next_group__active);
					// The group selector hides both step buttons, so groups can only be changed
					// through the spinner itself.
					nextButton.Visibility = ViewStates.Gone;
					prevButton.Visibility = ViewStates.Gone;
				}
				else
				{					
					prevButtonImage.SetBackgroundResource(Resource.Drawable.prev_day_active);
					nextButtonImage.SetBackgroundResource(Resource.Drawable.next_day_active);
					nextButton.Visibility = ViewStates.Visible;
					prevButton.Visibility = ViewStates.Visible;
				}

			}
		}

		protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
		{
			base.OnSizeChanged(w, h, oldw, oldh);
		}

		#region Init

		private void InitComponents()
		{
			LayoutInflater inflater = (LayoutInflater) Context.GetSystemService (Context.LayoutInflaterService);
			inflater.Inflate (Resource.Layout.custom_spinner_layout, this);
			
			this.mainSpinner = this.FindViewById<Spinner> (Resource.Id.mainSpinner);
			// This handler only runs on selection events, which come after the buttons below have
			// been looked up. It relies on ItemsCaptions being set.
			this.mainSpinner.ItemSelected += (s, e) =>
			{	
				selectedId = e.Position;
				(mainSpinner.Adapter as CustomSpinnerAdapter).SelectedId = e.Position;
				// The previous button is disabled at the first position and the next button at the
				// last. For example, with 3 captions, position 2 disables next and enables
				// previous.
				if (e.Position == 0)
				{
					this.prevButton.Enabled = false;
				}
				else
				{
					this.prevButton.Enabled = true;
				}
				
				if (e.Position == ItemsCaptions.Count - 1)
				{
					this.nextButton.Enabled = false;
				}
				else
				{
					this.nextButton.Enabled = true;
				}

				if (ItemSelected != null)
				{
					ItemSelected(this, e);
				}
			};

			this.prevButton = this.FindViewById<RelativeLayout> (Resource.Id.prevButton);
			this.prevButtonImage = this.FindViewById<LinearLayout>(Resource.Id.prevButtonImage);
			this.prevButton.Click += (s, e) =>
			{
				if (mainSpinner.SelectedItemId != 0)
				{
					// Moving back one goes through SelectedId, so the spinner's ItemSelected
					// handler updates the button states.
					this.SelectedId = (int)this.mainSpinner.SelectedItemId - 1;
				}
			};

			this.nextButton = this.FindViewById<RelativeLayout>(Resource.Id.nextButton);
			this.nextButtonImage = this.FindViewById<LinearLayout>(Resource.Id.nextButtonImage);
			this.nextButton.Click += (s, e) =>
			{
				// The bound is the last caption index. With 4 captions, a selection at 3 ignores
				// the click.
				if (mainSpinner.SelectedItemId < itemsCaptions.Count - 1)
				{
					this.SelectedId = (int)this.mainSpinner.SelectedItemId + 1;
				}
			};

		}

		#endregion
	}
}
