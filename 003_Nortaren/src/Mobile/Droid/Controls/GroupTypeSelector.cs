/*
 * Shows a list of captions as the choice that fits the available width. It uses a radio group when
 * every caption fits side by side, a spinner when they do not, and a plain text line when a group
 * selector has a single item. All three child views are inflated at once, and only the one
 * matching CurrentControlType is visible. The type starts as Unknown, so Items assigned before the
 * first layout are only stored; OnSizeChanged supplies realWidth, picks the type and fills the
 * view. A choice made in the radio group or the spinner goes through SwitchItem to both the
 * SelectionChanged event and CheckedChangeCommand.
 */
namespace Nortaren.Mobile.Droid.Controls
{
    using Android.Content;
    using Android.Content.Res;
    using Android.Graphics;
    using Android.Text;
    using Android.Text.Style;
    using Android.Util;
    using Android.Views;
    using Android.Widget;
    using Nortaren.ViewModels;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Cirrious.MvvmCross.ViewModels;

    /// <summary>
    /// Control, that displays all group values.
    /// </summary>
    public class GroupTypeSelector : LinearLayout
    {
        /// <summary>
        /// Given in dp per side of each item and doubled in IsTextSuitable to cover the left and
        /// right sides.
        /// </summary>
        private const int ChildrenHorizontalPadding = 8;

        /// <summary>
        /// The last width passed to OnSizeChanged, in pixels. It stays 0 until the first layout.
        /// </summary>
        private int realWidth;
        private BindableRadioGroup radioGroup;
        private CustomSpinnerControl customSpinner;
        private TextViewPlus textView;
        /// <summary>
        /// Starts with an empty delegate, so SwitchItem can raise the event without checking for
        /// null.
        /// </summary>
        public event EventHandler<TabChangeEventArgs> SelectionChanged = delegate { };
        /// <summary>
        /// Holds the selection while no radio group or spinner is active (Unknown or Text). The
        /// value -1 means nothing is selected.
        /// </summary>
        private int checkedId = -1;
        private SelectorViewType currentControlType;
        private List<string> items;
        private ViewTypes viewType;
        private int textSize;
        private int paddingLeft;
        private int paddingRight;
        private int paddingTop;
        private int paddingBottom;

        public GroupTypeSelector(Context contex)
            : base(contex)
        {
            this.InitComponents();
            this.CurrentControlType = SelectorViewType.Unknown;
        }

        public GroupTypeSelector(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            this.InitComponents();
            this.InitAttrs(attrs);
            this.CurrentControlType = SelectorViewType.Unknown;
        }

        public MvxCommand<int> CheckedChangeCommand { get; set; }

        /// <summary>
        /// Reads and writes the selection in the child that is currently active, so the same id has
        /// to make sense for both the radio group and the spinner. In the Unknown and Text types it
        /// falls back to the checkedId field.
        /// </summary>
        public int CheckedId
        {
            get
            {
                switch (this.CurrentControlType)
                {
                    case SelectorViewType.RadioGroup:
                        return this.radioGroup.CheckedRadioButtonId;
                    case SelectorViewType.Spiner:
                        return this.customSpinner.SelectedId;
                    default:
                        return this.checkedId;
                }
            }

            set
            {
                switch (this.CurrentControlType)
                {
                    case SelectorViewType.RadioGroup:
                        this.radioGroup.Check(value);
                        break;
                    case SelectorViewType.Spiner:
                        this.customSpinner.SelectedId = value;
                        break;
                    default:
                        this.checkedId = value;
                        break;
                }
            }
        }

        public SelectorViewType CurrentControlType
        {
            get
            {
                return this.currentControlType;
            }

            // Changed only with results of CalculateControlType. Callers must run
            // UpdateControlsView afterwards to make the visible child match.
            private set
            {
                if (value != this.currentControlType)
                {
                    this.currentControlType = value;
                }
            }
        }

        /// <summary>
        /// These overrides return the values stored by SetChildPadding and not the real padding,
        /// which SetChildPadding sets to zero. IsTextSuitable therefore subtracts the item padding
        /// from the width.
        /// </summary>
        public override int PaddingLeft
        {
            get
            {
                return this.paddingLeft;
            }
        }

        public override int PaddingRight
        {
            get
            {
                return this.paddingRight;
            }
        }

        public override int PaddingTop
        {
            get
            {
                return this.paddingTop;
            }
        }

        public override int PaddingBottom
        {
            get
            {
                return this.paddingBottom;
            }
        }

        public int TextSize
        {
            get
            {
                return this.textSize;
            }

            // The value is stored as well as forwarded, because InitComponents copies TextSize and
            // ViewType into the child views each time it runs.
            set
            {
                this.textSize = value;

                if (this.radioGroup != null)
                {
                    this.radioGroup.TextSize = value;
                }

                if (this.customSpinner != null)
                {
                    this.customSpinner.TextSize = value;
                }
            }
        }

        public ViewTypes ViewType
        {
            get
            {
                return this.viewType;
            }

            set
            {
                this.viewType = value;

                if (this.radioGroup != null)
                {
                    this.radioGroup.ViewType = value;
                }

                if (this.customSpinner != null)
                {
                    this.customSpinner.ViewType = value;
                }
            }
        }

        public List<string> Items
        {
            get
            {
                return this.items;
            }

            // Null is ignored. A change in item count clears only the stored checkedId, not the
            // active child's selection. For example, going from 3 to 4 items resets it to -1,
            // while a new list with the same count keeps it.
            set
            {
                if (value != null)
                {
                    if (this.items != null && this.items.Count != value.Count)
                    {
                        this.checkedId = -1;
                    }

                    this.items = value;

                    // An empty list hides the whole control with Gone, so it takes no space. Any
                    // later non-empty list makes it visible again.
                    if (this.items.Count == 0) 
                    {
                        this.Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        this.Visibility = ViewStates.Visible;
                    }

                    // Before the first layout the type is Unknown and nothing is drawn. Once it is
                    // known, a new list re-picks the type, because longer or more captions may no
                    // longer fit. Visibility is updated before the new captions are filled in.
                    if (this.CurrentControlType != SelectorViewType.Unknown)
                    {
                        var newSelectorType = this.CalculateControlType();
                        if (newSelectorType != this.CurrentControlType)
                        {
                            this.CurrentControlType = newSelectorType;
                            this.UpdateControlsView();
                            this.UpdateFields();
                        }
                        else
                        {
                            this.UpdateFields();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The horizontal values go to the radio buttons. The spinner gets only the vertical ones,
        /// and the control's own padding is cleared. It needs radioGroup and customSpinner to
        /// exist, so it may run only after InitComponents.
        /// </summary>
        public void SetChildPadding(int left, int top, int right, int bottom)
        {
            this.paddingLeft = left;
            this.paddingTop = top;
            this.paddingRight = right;
            this.paddingBottom = bottom;

            this.radioGroup.SetChildPadding(left, top, right, bottom);
            this.customSpinner.SetPadding(0, top, 0, bottom);
            this.SetPadding(0, 0, 0, 0);
        }

        protected override void OnFinishInflate()
        {
            // Every child after the first that is a TextView gives one caption, so captions can be
            // written as XML children of the control. The type is still Unknown here, so the list
            // is only stored until the first size change.
            if (this.ChildCount > 1) 
            {
                var captions = new List<string>();
                for (int i = 1; i < this.ChildCount; i++) 
                {
                    View childView = this.GetChildAt(i);
                    if (childView is TextView) 
                    {
                        captions.Add(((TextView)childView).Text);
                    }
                }

                this.Items = captions;
            }

            base.OnFinishInflate();
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            this.realWidth = w;
            // A width of 0, for example while the control is Gone, leaves the type unchanged.
            if (w != 0)
            {
                var newSelectorType = this.CalculateControlType();
                if (newSelectorType != this.CurrentControlType)
                {
                    // The selection is read from the old active child before the type switch and
                    // written to the new one afterwards. Without this, moving between radio group
                    // and spinner would lose it.
                    var checkedId = this.CheckedId;
                    this.CurrentControlType = newSelectorType;
                    this.UpdateControlsView();
                    this.CheckedId = checkedId;
                }

                this.UpdateFields();
            }

            base.OnSizeChanged(w, h, oldw, oldh);
        }

        /// <summary>
        /// Runs from both constructors and again from every UpdateControlsView. Only the first run
        /// inflates the layout, wires the child event handlers and pushes the stored TextSize and
        /// ViewType into the children; later runs return at once.
        /// </summary>
        private void InitComponents()
        {
            if (this.radioGroup != null)
            {
                return;
            }

            var inflater = (LayoutInflater)Context.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.GroupSelector, this);

            this.radioGroup = FindViewById<BindableRadioGroup>(Resource.Id.radioGroup);
            this.radioGroup.CheckedChange += (s, e) => { this.SwitchItem(e.CheckedId); };
            this.radioGroup.TextSize = this.TextSize;
            this.radioGroup.ViewType = this.ViewType;

            this.customSpinner = FindViewById<CustomSpinnerControl>(Resource.Id.customSpinner);
            // The spinner reports a long id, which is cast to int so both children raise the same
            // kind of selection.
            this.customSpinner.ItemSelected += (s, e) => { this.SwitchItem((int)e.Id); };
            this.customSpinner.ViewType = this.ViewType;
            this.customSpinner.TextSize = this.TextSize;

            this.textView = FindViewById<TextViewPlus>(Resource.Id.textView);
            // The header colour string goes through Color.ParseColor, which throws if the string
            // is not a colour it can read.
            this.textView.SetTextColor(Color.ParseColor(BaseViewModel.StaticHeaderColor));
        }

        private void InitAttrs(IAttributeSet attrs)
        {
            var typedArray = Context.ObtainStyledAttributes(attrs, Resource.Styleable.GroupTypeSelector);
            // Read as a plain integer with a default of 20. IsTextSuitable treats it as dp.
            this.TextSize = typedArray.GetInteger(Resource.Styleable.GroupTypeSelector_textSize, 20);

            string viewType = typedArray.GetString(Resource.Styleable.GroupTypeSelector_viewType);
            // The attribute is compared as a string. Only exactly "0x1" selects GroupSelector, and
            // any other value, including a missing attribute, gives DatesSelector.
            if (viewType == "0x1")
            {
                this.ViewType = ViewTypes.GroupSelector;
            }
            else
            {
                this.ViewType = ViewTypes.DatesSelector;
            }

            int defultBindingHorizontalPadding = typedArray.GetDimensionPixelOffset(Resource.Styleable.GroupTypeSelector_defultBindingHorizontalPadding, 0);
            int defultBindingVerticalPadding = typedArray.GetDimensionPixelOffset(Resource.Styleable.GroupTypeSelector_defultBindingVerticalPadding, 0);
            int defultBindingTop = typedArray.GetDimensionPixelOffset(Resource.Styleable.GroupTypeSelector_defultBindingTop, 0);
            int defultBindingBottom = typedArray.GetDimensionPixelOffset(Resource.Styleable.GroupTypeSelector_defultBindingBottom, 0);
            this.SetChildPadding(defultBindingHorizontalPadding, defultBindingTop, defultBindingVerticalPadding, defultBindingBottom);

            typedArray.Recycle();
        }

        private void UpdateControlsView()
        {
            this.InitComponents();
            this.RefreshDrawableState();

            var radioGroupVisibility = ViewStates.Gone;
            var spinnerVisibility = ViewStates.Gone;
            var textViewVisibility = ViewStates.Gone;

            // Exactly one child is visible for RadioGroup, Spiner or Text, and the Unknown type
            // leaves all three hidden.
            switch (this.CurrentControlType)
            {
                case SelectorViewType.RadioGroup:
                    radioGroupVisibility = ViewStates.Visible;
                    break;
                case SelectorViewType.Spiner:
                    spinnerVisibility = ViewStates.Visible;
                    break;
                case SelectorViewType.Text:
                    textViewVisibility = ViewStates.Visible;
                    break;
            }

            this.radioGroup.Visibility = radioGroupVisibility;
            this.customSpinner.Visibility = spinnerVisibility;
            this.textView.Visibility = textViewVisibility;
        }

        private void PopulateRadioGroup()
        {
            this.radioGroup.ItemsCaptions = items;
        }

        private void PopulateSpinner()
        {
            this.customSpinner.ItemsCaptions = items;
            // In the Spiner type, CheckedId reads the spinner's own SelectedId, so this puts the
            // current selection back after the captions are replaced.
            this.customSpinner.SelectedId = this.CheckedId;
        }

        private void PopulateTextView()
        {
            // Shows the first caption and reports item 0 as selected on every refresh in this
            // type, so the event and the command fire again each time Items is set.
            this.textView.Text = this.items.FirstOrDefault();
            this.SwitchItem(0);
        }

        private void UpdateFields()
        {
            switch (this.CurrentControlType)
            {
                case SelectorViewType.RadioGroup:
                    this.PopulateRadioGroup();
                    break;
                case SelectorViewType.Spiner:
                    this.PopulateSpinner();
                    break;
                case SelectorViewType.Text:
                    this.PopulateTextView();
                    break;
            }
        }

        /// <summary>
        /// Assumes every item is as wide as the caption with the most characters, so one long
        /// caption can force the spinner. For example, with a 120 px caption, 16 dp padding at
        /// density 2 (32 px) and 3 items, the items need (120 + 32) × 3 = 456 px. A width of 600 px
        /// minus 40 px padding is 560, which fits. With 5 items (760 px) they do not.
        /// </summary>
        private bool IsTextSuitable(List<string> items, DisplayMetrics metrics)
        {
            var paint = new TextPaint();
            paint.TextSize = TypedValue.ApplyDimension(ComplexUnitType.Dip, this.radioGroup.TextSize, metrics);
            var padding = TypedValue.ApplyDimension(ComplexUnitType.Dip, GroupTypeSelector.ChildrenHorizontalPadding * 2, metrics);
            int groupPadding = this.PaddingLeft + this.PaddingRight;

            // Compares character counts, not measured widths, and keeps the earlier of two
            // equal-length captions. An empty list gives "", so any width larger than the padding
            // counts as fitting.
            var maxItem = items.Aggregate("", (max, cur) => max.Length > cur.Length ? max : cur);
            var textWidth = (paint.MeasureText(maxItem) + padding) * items.Count;

            return this.realWidth - groupPadding > textWidth;
        }

        private SelectorViewType CalculateControlType()
        {
            if (this.items != null)
            {
                // This check comes first, so a lone group caption is always shown as text even
                // when it would fit a radio group. Date selectors with one item still use the
                // width test.
                if (this.ViewType == ViewTypes.GroupSelector && this.items.Count == 1)
                {
                    return SelectorViewType.Text;
                }
                else if (!this.IsTextSuitable(this.items, this.Resources.DisplayMetrics))
                {
                    return SelectorViewType.Spiner;
                }
                else
                {
                    return SelectorViewType.RadioGroup;
                }
            }
            else
            {
                // Null items keep the control Unknown, so nothing is drawn.
                return SelectorViewType.Unknown;
            }
        }

        /// <summary>
        /// Always raises SelectionChanged. The command runs only when one is bound.
        /// </summary>
        private void SwitchItem(int arg)
        {
            this.SelectionChanged(this, new TabChangeEventArgs(arg));
            if (this.CheckedChangeCommand != null)
            {
                this.CheckedChangeCommand.Execute(arg);
            }
        }
    }
}
