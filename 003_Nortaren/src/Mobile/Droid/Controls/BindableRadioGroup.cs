/*
 * A radio group that draws its choices as segmented buttons built from a list of captions. Setting
 * ItemsCaptions rebuilds the buttons. Each button gets a position (single, left, middle or right)
 * that decides which inner padding is dropped, an id equal to its index, and an equal share of the
 * last known control width. The rebuild then restores the previous selection or selects the first
 * button. The Check override keeps checkedId in step so the selection survives a rebuild, and
 * selection changes reach CheckedChangeCommand as the checked button id.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using Cirrious.MvvmCross.Binding;
using Cirrious.CrossCore.Core;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Binding.Attributes;
using Cirrious.CrossCore.Platform;
using Cirrious.CrossCore;

namespace Nortaren.Mobile.Droid.Controls
{
	public class BindableRadioGroup : RadioGroup
	{
		#region Fields

		/// <summary>
		/// Buttons from the last rebuild, in caption order; null until ItemsCaptions is first set.
		/// </summary>
		protected List<RadioButton> items;
		/// <summary>
		/// Last measured width, 0 until a size change or draw; it is split evenly between the
		/// buttons.
		/// </summary>
		private int controlWidth = 0;
		private List<string> itemsCaptions = null;
		/// <summary>
		/// Id from the last Check call, -1 when nothing is selected; read during a rebuild to keep
		/// the selection.
		/// </summary>
		private int checkedId = -1;

		private int paddingLeft = 10;
		private int paddingRight = 10;
		private int paddingTop = 10;
		private int paddingBottom = 10;
		private int textSize = 12;
		private ViewTypes viewType = ViewTypes.SegmentedControl;

		#endregion

		#region Constructors and Destructors

		public BindableRadioGroup(Context context) : 
			base(context)
		{
			// ViewGroups skip OnDraw unless told otherwise, and OnDraw here recomputes the button
			// widths.
			this.SetWillNotDraw(false);

			this.CheckedChange += RadioGroup_CheckedChange;
		}

		public BindableRadioGroup(Context context, IAttributeSet attrs) : 
			base(context, attrs)
		{
			this.SetWillNotDraw(false);

			// Same reporting as RadioGroup_CheckedChange, written inline: the command receives the
			// checked button id, which equals its caption index.
			this.CheckedChange += (s, e) => {
				if (CheckedChangeCommand != null)
					CheckedChangeCommand.Execute(CheckedRadioButtonId);
			};
		}
		#endregion
		public MvxCommand<int> CheckedChangeCommand { get; set; }
	    
		#region Public Properties
		
		public List<string> ItemsCaptions
		{
			get { return itemsCaptions; }
			set {

				bool needRedraw = false;

				// Null is treated as an empty list, which clears the buttons and hides the group.
				if (value == null)
					value = new List<string>();
				
				// A rebuild happens when the count differs or when any new caption is missing from
				// the current list. Only membership is compared, not order, so [A, B] followed by
				// [B, A] keeps the existing buttons.
				if (itemsCaptions == null || itemsCaptions.Count != value.Count)
				{
					needRedraw = true;
				}
				else
				{
					foreach (var element in value)
					{
						if (!itemsCaptions.Contains(element))
							needRedraw = true;
					}
				}

				if (needRedraw)
				{
					itemsCaptions = value;

					if (this.ChildCount != 0)
					{
						this.RemoveAllViewsInLayout();
					}

					if (value.Count == 0)
					{
						// Invisible rather than Gone, so the group keeps its space in the layout.
						this.Visibility = ViewStates.Invisible;
					}
					else
					{
						this.Visibility = ViewStates.Visible;
					}

					items = new List<RadioButton>();

					int index = 0;
					foreach (var item in value)
					{
						// With three captions the positions are Left, Middle, Right; with one
						// caption the position is Single.
						var positionType = SegmentedControlButtonPositionType.Single;

						if (value.Count == 1)
						{
							positionType = SegmentedControlButtonPositionType.Single;
						}
						else if (index == 0)
						{
							positionType = SegmentedControlButtonPositionType.Left;
						}
						else if (index == (value.Count - 1))
						{
							positionType = SegmentedControlButtonPositionType.Right;
						}
						else
						{
							positionType = SegmentedControlButtonPositionType.Middle;
						}

						SegmentedControlButton button = new SegmentedControlButton(this.Context, positionType, TextSize);
						button.Text = item;
						// The id is the caption index, which is what Check and
						// CheckedChangeCommand work with.
						button.Id = index;
						button.SetTextSize(Android.Util.ComplexUnitType.Sp, TextSize);
						button.ViewType = ViewType;

						// Inner edges between neighbouring segments get zero horizontal padding,
						// so paddingLeft and paddingRight apply only to the outer edges of the
						// whole strip.
						switch (positionType)
						{
							case SegmentedControlButtonPositionType.Single:
								button.PaddingLeft = paddingLeft;
								button.PaddingTop = paddingTop;
								button.PaddingRight = paddingRight;
								button.PaddingBottom = paddingBottom;
								break;
								
							case SegmentedControlButtonPositionType.Left:
								button.PaddingLeft = paddingLeft;
								button.PaddingTop = paddingTop;
								button.PaddingRight = 0;
								button.PaddingBottom = paddingBottom;
								break;
								
							case SegmentedControlButtonPositionType.Right:
								button.PaddingLeft = 0;
								button.PaddingTop = paddingTop;
								button.PaddingRight = paddingRight;
								button.PaddingBottom = paddingBottom;
								break;
								
							case SegmentedControlButtonPositionType.Middle:
								button.PaddingLeft = 0;
								button.PaddingTop = paddingTop;
								button.PaddingRight = 0;
								button.PaddingBottom = paddingBottom;
								break;
						}
							
						index++;

						items.Add(button);

						this.AddView(button);
					}

					// Before the first size change controlWidth is 0, and OnSizeChanged or OnDraw
					// set the widths later. Otherwise each button gets width divided by count; for
					// example, 302 px over 4 buttons gives 75 each, with the remainder dropped by
					// integer division.
					if (controlWidth != 0)
					{
						foreach (var item in items)
						{
							(item as SegmentedControlButton).CalculatedWidth = controlWidth / items.Count;
						}
					}
					
					if (items.Count != 0)
					{
						// Saved first because Check(-1) overwrites checkedId. Clearing and then
						// checking again makes a new button checked, falling back to the first
						// button when nothing was selected.
						int previousCheckedId = checkedId;
						
						Check(-1);
						Check(previousCheckedId >= 0 ? previousCheckedId : 0);
					}
				}
			}
		}

		public int PaddingLeft
		{
			get { return paddingLeft; } 
			set
			{
			}
		}

		public int PaddingRight
		{
			get { return paddingRight; }
			set
			{
			}
		}

		public int PaddingTop
		{
			get { return paddingTop; }
			set
			{
			}
		}

		public int PaddingBottom
		{
			get { return paddingBottom; }
			set
			{
			}
		}

		/// <summary>
		/// Applied in scaled pixels to the existing buttons; buttons made by a later rebuild take
		/// the stored value.
		/// </summary>
		public int TextSize
		{
			get { return textSize; }
			set { 
				textSize = value;

				if (items != null){
					foreach (var item in items) {
						item.SetTextSize(Android.Util.ComplexUnitType.Sp, value);
					}
				}
			}
		}

		public ViewTypes ViewType
		{
			get { return viewType; }
			set { 
				viewType = value;

				if (items != null){
					foreach (var item in items) {
						(item as SegmentedControlButton).ViewType = value;
					}         
				}

				// GroupSelector gets an orange background; other types get a colour with zero
				// alpha, which is fully transparent.
				if (value == ViewTypes.GroupSelector)
				{
					SetBackgroundColor(Color.Orange);
				}
				else
				{
					SetBackgroundColor(new Android.Graphics.Color(50, 50, 50, 0));
				}
			}
		}
		#endregion
    
		#region Public Members

		
		/// <summary>
		/// Records the id so a later ItemsCaptions rebuild can restore it.
		/// </summary>
		public override void Check(int id)
		{
			this.checkedId = id;
			base.Check(id);
		}

		/// <summary>
		/// Stores the paddings for later rebuilds and reapplies them to the current buttons with
		/// the same position rules that ItemsCaptions uses.
		/// </summary>
		public void SetChildPadding(int left, int top, int right, int bottom)
		{
			paddingLeft = left;
			paddingTop = top;
			paddingRight = right;
			paddingBottom = bottom;

			if (items != null)
			{
				foreach (var itemBase in items)
				{
					var item = itemBase as SegmentedControlButton;

					switch (item.PositionType)
					{
						case SegmentedControlButtonPositionType.Left:
							item.SetPadding(paddingLeft, paddingTop, 0, paddingBottom);
							break;
							
						case SegmentedControlButtonPositionType.Middle:
							item.SetPadding(0, paddingTop, 0, paddingBottom);
							break;
							
						case SegmentedControlButtonPositionType.Right:
							item.SetPadding(0, paddingTop, paddingRight, paddingBottom);
							break;
							
						case SegmentedControlButtonPositionType.Single:
							item.SetPadding(paddingLeft, paddingTop, paddingRight, paddingBottom);
							break;
					}
				}
			}
		}

		#endregion
		#region Protected Members

		/// <summary>
		/// Recomputes each button's share of the width. The empty catch covers the case where no
		/// captions have been set yet and items is null.
		/// </summary>
		protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
		{
			try
			{
				controlWidth = this.Width;
				foreach (var item in items)
				{
					(item as SegmentedControlButton).CalculatedWidth = controlWidth / items.Count;
				}
			}
			catch { }

			SetBackgroundColor(new Color(50, 50, 250, 0));
			
			base.OnSizeChanged(w, h, oldw, oldh);
		}

		/// <summary>
		/// Repeats the width split on every draw, so the buttons follow the current width even if
		/// OnSizeChanged ran before the buttons existed.
		/// </summary>
		protected override void OnDraw(Canvas canvas)
		{
			try
			{
				controlWidth = this.Width;
				foreach (var item in items)
				{
					(item as SegmentedControlButton).CalculatedWidth = controlWidth / items.Count;
				}
			}
			catch { }

			SetBackgroundColor(new Color(50, 50, 250, 0));

			base.OnDraw(canvas);
		}

		#endregion

		#region private methods

		int CheckedRadioButton()
		{
			return CheckedRadioButtonId;
		}

		/// <summary>
		/// Handler wired by the single-argument constructor.
		/// </summary>
		private void RadioGroup_CheckedChange(object s, RadioGroup.CheckedChangeEventArgs e)
		{
			if (CheckedChangeCommand != null)
				CheckedChangeCommand.Execute(CheckedRadioButton());
		}

		#endregion
	}
}
