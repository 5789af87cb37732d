// Stand-in of the device (Mono.Android): layout groups (LinearLayout, RelativeLayout, FrameLayout, ScrollView, RadioGroup) with their layout params.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.StandIn;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public enum Orientation { Horizontal = 0, Vertical = 1 }
	public enum LayoutRules
	{
		LeftOf = 0, RightOf = 1, Above = 2, Below = 3, AlignBaseline = 4, AlignLeft = 5, AlignTop = 6, AlignRight = 7, AlignBottom = 8,
		AlignParentLeft = 9, AlignParentTop = 10, AlignParentRight = 11, AlignParentBottom = 12, CenterInParent = 13, CenterHorizontal = 14, CenterVertical = 15
	}

	public class LinearLayout : ViewGroup
	{
		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
			public LayoutParams(ViewGroup.LayoutParams source) : base(source) { var l = source as LayoutParams; if (l != null) { Weight = l.Weight; Gravity = l.Gravity; } }
			public LayoutParams(MarginLayoutParams source) : this((ViewGroup.LayoutParams)source) { }
			/// <summary>
			/// Only layout_weight is read here; android:layout_gravity stays unset, while Android's
			/// LinearLayout.LayoutParams reads both.
			/// </summary>
			public LayoutParams(Context context, IAttributeSet attrs) : base(context, attrs)
			{
				var a = attrs as XmlAttributeSet;
				var w = a != null ? a.Android("layout_weight") : null;
				if (w != null) Weight = float.Parse(w, System.Globalization.CultureInfo.InvariantCulture);
			}
			public float Weight { get; set; }
			public GravityFlags Gravity { get; set; }
		}

		public LinearLayout(Context context) : base(context) { }
		public LinearLayout(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
		public LinearLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			var a = attrs as XmlAttributeSet;
			if (a != null && a.Android("orientation") == "vertical") Orientation = Orientation.Vertical;
		}
		protected LinearLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public Orientation Orientation { get; set; }
		internal override bool IsVertical { get { return Orientation == Orientation.Vertical; } }

		protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() { return new LayoutParams(Orientation == Orientation.Vertical ? ViewGroup.LayoutParams.MatchParent : ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent); }
		public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) { return new LayoutParams(Context, attrs); }
		protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) { return new LayoutParams(p); }
		protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) { return p is LayoutParams; }
	}

	public class RelativeLayout : ViewGroup
	{
		public const int True = -1;

		public new class LayoutParams : MarginLayoutParams
		{
			readonly int[] rules = new int[22];
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(ViewGroup.LayoutParams source) : base(source) { var r = source as LayoutParams; if (r != null) Array.Copy(r.rules, rules, rules.Length); }
			public LayoutParams(MarginLayoutParams source) : this((ViewGroup.LayoutParams)source) { }
			public LayoutParams(Context context, IAttributeSet attrs) : base(context, attrs)
			{
				var a = attrs as XmlAttributeSet;
				if (a == null) return;
				foreach (LayoutRules rule in Enum.GetValues(typeof(LayoutRules)))
				{
					var n = rule.ToString();
					var v = a.Android("layout_" + char.ToLowerInvariant(n[0]) + n.Substring(1));
					if (v == "true") rules[(int)rule] = True;
					else if (v != null && v.StartsWith("@")) rules[(int)rule] = ResourceTable.Reference(v, 0);
				}
			}
			public void AddRule(LayoutRules verb) { rules[(int)verb] = True; }
			public void AddRule(LayoutRules verb, int anchor) { rules[(int)verb] = anchor; }
		}

		public RelativeLayout(Context context) : base(context) { }
		public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public RelativeLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
		protected RelativeLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() { return new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent); }
		public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) { return new LayoutParams(Context, attrs); }
		protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) { return new LayoutParams(p); }
		protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) { return p is LayoutParams; }
	}

	public class FrameLayout : ViewGroup
	{
		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height) { Gravity = gravity; }
			public LayoutParams(ViewGroup.LayoutParams source) : base(source) { var f = source as LayoutParams; if (f != null) Gravity = f.Gravity; }
			public LayoutParams(MarginLayoutParams source) : this((ViewGroup.LayoutParams)source) { }
			/// <summary>
			/// This stub reads no android:layout_gravity, unlike Android's
			/// FrameLayout.LayoutParams.
			/// </summary>
			public LayoutParams(Context context, IAttributeSet attrs) : base(context, attrs) { }
			public GravityFlags Gravity { get; set; }
		}

		public FrameLayout(Context context) : base(context) { }
		public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public FrameLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
		protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() { return new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent); }
		public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) { return new LayoutParams(Context, attrs); }
		protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) { return new LayoutParams(p); }
		protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) { return p is LayoutParams; }
	}

	public class ScrollView : FrameLayout
	{
		public ScrollView(Context context) : base(context) { }
		public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public ScrollView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
		protected ScrollView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		internal override bool IsVertical { get { return true; } }
		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			base.OnMeasure(widthMeasureSpec, MeasureSpec.MakeMeasureSpec(MeasureSpec.GetSize(heightMeasureSpec), MeasureSpecMode.Unspecified));
			SetMeasuredDimension(MeasuredWidth, ResolveSize(MeasuredHeight, heightMeasureSpec));
		}
	}

	public class AbsoluteLayout : ViewGroup
	{
		public AbsoluteLayout(Context context) : base(context) { }
		public AbsoluteLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public AbsoluteLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
		protected AbsoluteLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}

	// Keeps one radio button checked among its children and reports the checked id.
	public class RadioGroup : LinearLayout
	{
		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(int checkedId) { CheckedId = checkedId; }
			public int CheckedId { get; private set; }
		}
		public new class LayoutParams : LinearLayout.LayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(int width, int height, float weight) : base(width, height, weight) { }
			public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
			public LayoutParams(Context context, IAttributeSet attrs) : base(context, attrs) { }
		}

		int checkedId = NoId;
		bool protect;

		public RadioGroup(Context context) : base(context) { Orientation = Orientation.Vertical; }
		/// <summary>
		/// Without an android:orientation attribute this group stays horizontal, since LinearLayout
		/// picks up only the value vertical; Android's RadioGroup defaults to vertical and also
		/// reads android:checkedButton, which this stub ignores.
		/// </summary>
		public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected RadioGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public int CheckedRadioButtonId { get { return checkedId; } }
		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		public virtual void Check(int id)
		{
			if (id != NoId && id == checkedId) return;
			if (checkedId != NoId) SetChecked(checkedId, false);
			if (id != NoId) SetChecked(id, true);
			SetCheckedId(id);
		}
		public void ClearCheck() { Check(NoId); }

		void SetChecked(int id, bool value)
		{
			var b = FindViewById(id) as CompoundButton;
			if (b == null) return;
			protect = true;
			try { b.Checked = value; } finally { protect = false; }
		}
		void SetCheckedId(int id)
		{
			checkedId = id;
			if (CheckedChange != null) CheckedChange(this, new CheckedChangeEventArgs(id));
		}
		internal void ChildCheckedChanged(CompoundButton child, bool isChecked)
		{
			if (protect || !isChecked) return;
			if (checkedId != NoId && checkedId != child.Id) SetChecked(checkedId, false);
			SetCheckedId(child.Id);
		}
		public override void AddView(View child, int index, ViewGroup.LayoutParams lp)
		{
			var b = child as RadioButton;
			// A checked button added here takes the checked id without raising CheckedChange,
			// whereas Android's RadioGroup.addView goes through setCheckedId and calls the
			// listener.
			if (b != null && b.Checked) { if (checkedId != NoId) SetChecked(checkedId, false); checkedId = b.Id; }
			base.AddView(child, index, lp);
		}
		public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) { return new LayoutParams(Context, attrs); }
	}
}
