// Stand-in of the device (Mono.Android): Android.Views.ViewGroup, a view that keeps its children; FindViewById walks them, and a plain measure/layout pass sizes them.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.StandIn;
using Android.Util;

namespace Android.Views
{
	/// <summary>
	/// Android's ViewGroup is abstract with an abstract onLayout; this stub can be created directly
	/// and lays out its children itself.
	/// </summary>
	public class ViewGroup : View, IViewParent
	{
		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1, FillParent = -1, WrapContent = -2;
			public LayoutParams(int width, int height) { Width = width; Height = height; }
			public LayoutParams(LayoutParams source) : this(source.Width, source.Height) { }
			public LayoutParams(Context context, IAttributeSet attrs)
			{
				var a = attrs as XmlAttributeSet;
				// Android throws when layout_width or layout_height is missing; this stub falls
				// back to WrapContent.
				Width = a != null && a.Android("layout_width") != null ? ResourceTable.ParseLayoutSize(a.Android("layout_width")) : WrapContent;
				Height = a != null && a.Android("layout_height") != null ? ResourceTable.ParseLayoutSize(a.Android("layout_height")) : WrapContent;
			}
			public int Width { get; set; }
			public int Height { get; set; }
		}

		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int width, int height) : base(width, height) { }
			public MarginLayoutParams(LayoutParams source) : base(source) { var m = source as MarginLayoutParams; if (m != null) SetMargins(m.LeftMargin, m.TopMargin, m.RightMargin, m.BottomMargin); }
			public MarginLayoutParams(MarginLayoutParams source) : this((LayoutParams)source) { }
			public MarginLayoutParams(Context context, IAttributeSet attrs) : base(context, attrs)
			{
				var a = attrs as XmlAttributeSet;
				if (a == null) return;
				string v;
				// Android lets layout_margin override the individual side margins; here a
				// layout_marginLeft/Top/Right/Bottom read afterwards wins.
				if ((v = a.Android("layout_margin")) != null) LeftMargin = TopMargin = RightMargin = BottomMargin = (int)ResourceTable.ParseDimension(v);
				if ((v = a.Android("layout_marginLeft")) != null) LeftMargin = (int)ResourceTable.ParseDimension(v);
				if ((v = a.Android("layout_marginTop")) != null) TopMargin = (int)ResourceTable.ParseDimension(v);
				if ((v = a.Android("layout_marginRight")) != null) RightMargin = (int)ResourceTable.ParseDimension(v);
				if ((v = a.Android("layout_marginBottom")) != null) BottomMargin = (int)ResourceTable.ParseDimension(v);
			}
			public int LeftMargin { get; set; }
			public int TopMargin { get; set; }
			public int RightMargin { get; set; }
			public int BottomMargin { get; set; }
			public void SetMargins(int left, int top, int right, int bottom) { LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom; }
		}

		readonly List<View> children = new List<View>();

		public ViewGroup(Context context) : base(context) { }
		public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public ViewGroup(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
		protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public DescendantFocusability DescendantFocusability { get; set; }

		public int ChildCount { get { return children.Count; } }
		public View GetChildAt(int index) { return index >= 0 && index < children.Count ? children[index] : null; }
		public int IndexOfChild(View child) { return children.IndexOf(child); }

		public void AddView(View child) { AddView(child, -1); }
		public void AddView(View child, int index) { AddView(child, index, child.LayoutParameters ?? GenerateDefaultLayoutParams()); }
		public void AddView(View child, LayoutParams lp) { AddView(child, -1, lp); }
		public virtual void AddView(View child, int index, LayoutParams lp)
		{
			if (child == null) throw new ArgumentNullException("child");
			if (child.Parent != null) throw new InvalidOperationException("The specified child already has a parent. You must call RemoveView() on the child's parent first.");
			if (!CheckLayoutParams(lp)) lp = GenerateLayoutParams(lp);
			child.LayoutParameters = lp;
			if (index < 0 || index > children.Count) index = children.Count;
			children.Insert(index, child);
			child.Parent = this;
			if (Window != null) child.DispatchAttached(Window);
			RequestLayout();
		}

		public void RemoveView(View view) { var i = children.IndexOf(view); if (i >= 0) RemoveViewAt(i); }
		public virtual void RemoveViewAt(int index)
		{
			var child = children[index];
			children.RemoveAt(index);
			child.Parent = null;
			if (child.Window != null) child.DispatchDetached();
			RequestLayout();
		}
		public virtual void RemoveAllViews() { while (children.Count > 0) RemoveViewAt(children.Count - 1); }
		public void RemoveAllViewsInLayout() { RemoveAllViews(); }

		/// <summary>
		/// Android's ViewGroup makes and accepts plain LayoutParams; this stub makes
		/// MarginLayoutParams and converts any other kind in AddView.
		/// </summary>
		protected virtual LayoutParams GenerateDefaultLayoutParams() { return new MarginLayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent); }
		public virtual LayoutParams GenerateLayoutParams(IAttributeSet attrs) { return new MarginLayoutParams(Context, attrs); }
		protected virtual LayoutParams GenerateLayoutParams(LayoutParams p) { return new MarginLayoutParams(p); }
		protected virtual bool CheckLayoutParams(LayoutParams p) { return p is MarginLayoutParams; }

		internal override View FindViewTraversal(int id)
		{
			if (Id == id) return this;
			foreach (var c in children.ToArray()) { var v = c.FindViewTraversal(id); if (v != null) return v; }
			return null;
		}
		internal override void DispatchAttached(Window window)
		{
			base.DispatchAttached(window);
			foreach (var c in children.ToArray()) c.DispatchAttached(window);
		}
		internal override void DispatchDetached()
		{
			foreach (var c in children.ToArray()) c.DispatchDetached();
			base.DispatchDetached();
		}

		// Measure: children get the standard child specs; a group that is not sized exactly wraps its children (stacked when IsVertical).
		internal virtual bool IsVertical { get { return false; } }
		public static int GetChildMeasureSpec(int spec, int padding, int childDimension)
		{
			var mode = MeasureSpec.GetMode(spec);
			var size = Math.Max(0, MeasureSpec.GetSize(spec) - padding);
			if (childDimension >= 0) return MeasureSpec.MakeMeasureSpec(childDimension, MeasureSpecMode.Exactly);
			if (childDimension == LayoutParams.MatchParent) return MeasureSpec.MakeMeasureSpec(size, mode == MeasureSpecMode.Unspecified ? MeasureSpecMode.Unspecified : MeasureSpecMode.Exactly);
			return MeasureSpec.MakeMeasureSpec(size, mode == MeasureSpecMode.Unspecified ? MeasureSpecMode.Unspecified : MeasureSpecMode.AtMost);
		}
		protected void MeasureChild(View child, int parentWidthSpec, int parentHeightSpec)
		{
			var lp = child.LayoutParameters ?? GenerateDefaultLayoutParams();
			var m = lp as MarginLayoutParams;
			int mh = m != null ? m.LeftMargin + m.RightMargin : 0, mv = m != null ? m.TopMargin + m.BottomMargin : 0;
			child.Measure(GetChildMeasureSpec(parentWidthSpec, PaddingLeft + PaddingRight + mh, lp.Width), GetChildMeasureSpec(parentHeightSpec, PaddingTop + PaddingBottom + mv, lp.Height));
		}
		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			int w = 0, h = 0;
			foreach (var c in children.ToArray())
			{
				if (c.Visibility == ViewStates.Gone) continue;
				MeasureChild(c, widthMeasureSpec, heightMeasureSpec);
				if (IsVertical) { h += c.MeasuredHeight; w = Math.Max(w, c.MeasuredWidth); } else { h = Math.Max(h, c.MeasuredHeight); w = Math.Max(w, c.MeasuredWidth); }
			}
			SetMeasuredDimension(ResolveSize(Math.Max(w + PaddingLeft + PaddingRight, SuggestedMinimumWidth), widthMeasureSpec),
				ResolveSize(Math.Max(h + PaddingTop + PaddingBottom, SuggestedMinimumHeight), heightMeasureSpec));
		}
		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			int y = PaddingTop;
			foreach (var c in children.ToArray())
			{
				if (c.Visibility == ViewStates.Gone) continue;
				var m = c.LayoutParameters as MarginLayoutParams;
				int x = PaddingLeft + (m != null ? m.LeftMargin : 0), top = (IsVertical ? y : PaddingTop) + (m != null ? m.TopMargin : 0);
				c.Layout(x, top, x + c.MeasuredWidth, top + c.MeasuredHeight);
				if (IsVertical) y = top + c.MeasuredHeight + (m != null ? m.BottomMargin : 0);
			}
		}
	}
}
