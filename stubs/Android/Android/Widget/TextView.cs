// Stand-in of the device (Mono.Android): TextView and its family (EditText, Button, CompoundButton, CheckBox, RadioButton); text, checks and their events, nothing drawn.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.StandIn;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
	public interface ICheckable { bool Checked { get; set; } void Toggle(); }

	public class TextView : View
	{
		public enum BufferType { Normal, Spannable, Editable }

		public class EditorActionEventArgs : EventArgs
		{
			public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e) { Handled = handled; ActionId = actionId; Event = e; }
			public bool Handled { get; set; }
			public ImeAction ActionId { get; private set; }
			public KeyEvent Event { get; private set; }
		}

		string text = "";
		ColorStateList textColors = ColorStateList.Of(Color.Black);
		Drawable[] compound = new Drawable[4];

		public TextView(Context context) : base(context) { }
		public TextView(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
		public TextView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { ApplyTextAttributes(attrs as XmlAttributeSet); }
		protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		void ApplyTextAttributes(XmlAttributeSet a)
		{
			if (a == null) return;
			string v;
			if ((v = a.Android("text")) != null) text = ResourceTable.ResolveString(v);
			if ((v = a.Android("hint")) != null) Hint = ResourceTable.ResolveString(v);
			if ((v = a.Android("textSize")) != null) TextSize = ResourceTable.ParseDimension(v);
			// Only literal #colors are applied; a color resource reference leaves the text black
			// here, while Android resolves it.
			if ((v = a.Android("textColor")) != null && v.StartsWith("#")) textColors = ColorStateList.Of(ResourceTable.ParseColor(v));
			// android:singleLine sets only the flag here and leaves MaxLines as it was, whereas
			// SetSingleLine and Android both limit the view to one line.
			if ((v = a.Android("singleLine")) != null) SingleLine = bool.Parse(v);
			if ((v = a.Android("maxLines")) != null) MaxLines = int.Parse(v);
			// android:lines only caps MaxLines here; Android's setLines fixes both the minimum and
			// the maximum.
			if ((v = a.Android("lines")) != null) MaxLines = int.Parse(v);
			if ((v = a.Android("inputType")) != null && v.Contains("textMultiLine")) InputType = InputTypes.ClassText | InputTypes.TextFlagMultiLine;
			string[] sides = { "drawableLeft", "drawableTop", "drawableRight", "drawableBottom" };
			for (int i = 0; i < 4; i++)
				if ((v = a.Android(sides[i])) != null) compound[i] = ResourceTable.DrawableFromValue(v);
		}

		public string Text
		{
			get { return text; }
			set
			{
				var old = text;
				text = value ?? "";
				// Assigning the same text raises nothing in this stub, while Android's setText
				// notifies its text watchers anyway.
				if (old == text) return;
				OnTextChanged(text, 0, old.Length, text.Length);
				if (TextChanged != null) TextChanged(this, new TextChangedEventArgs(text, 0, old.Length, text.Length));
				RequestLayout();
			}
		}
		public Java.Lang.ICharSequence TextFormatted { get { return new SpannedString(text); } set { Text = value != null ? value.ToString() : null; } }
		public void SetText(string value, BufferType type) { Text = value; }
		public void SetText(char[] chars, int start, int len) { Text = new string(chars, start, len); }
		protected virtual void OnTextChanged(string text, int start, int lengthBefore, int lengthAfter) { }

		public string Hint { get; set; }
		public float TextSize { get; set; } = 28f;
		public void SetTextSize(ComplexUnitType unit, float size) { TextSize = TypedValue.ApplyDimension(unit, size, Resources.DisplayMetrics); RequestLayout(); }
		public Typeface Typeface { get; set; }
		public GravityFlags Gravity { get; set; }
		public InputTypes InputType { get; set; }
		public IMovementMethod MovementMethod { get; set; }
		public bool SingleLine { get; private set; }
		public int MaxLines { get; set; } = int.MaxValue;
		public int MinLines { get; private set; }
		/// <summary>
		/// Counts pieces split at '\n' with no wrapping, so "a\nb" gives 2 and "" gives 1; Android
		/// counts wrapped lines from its layout and gives 0 before one exists.
		/// </summary>
		public int LineCount { get { return Math.Max(1, text.Split('\n').Length); } }
		int LineHeight { get { return (int)(TextSize * 1.2f); } }

		public ColorStateList TextColors { get { return textColors; } }
		public int CurrentTextColor { get { return textColors.GetColorForState(GetDrawableState(), textColors.DefaultColor); } }
		public void SetTextColor(Color color) { textColors = ColorStateList.Of(color); }
		public void SetTextColor(ColorStateList colors) { textColors = colors; }
		public void SetCursorVisible(bool visible) { }
		public void SetSingleLine(bool single) { SingleLine = single; if (single) MaxLines = 1; }
		public void SetMinLines(int lines) { MinLines = lines; }
		/// <summary>
		/// Only the minimum height is set here; Android's setHeight makes the view exactly that
		/// tall, and SetWidth likewise exactly that wide.
		/// </summary>
		public void SetHeight(int pixels) { MinimumHeight = pixels; RequestLayout(); }
		public void SetWidth(int pixels) { MinimumWidth = pixels; RequestLayout(); }
		public void SetScroller(Scroller s) { Scroller = s; }
		public Scroller Scroller { get; private set; }
		public Drawable[] GetCompoundDrawables() { return (Drawable[])compound.Clone(); }

		public event EventHandler<TextChangedEventArgs> TextChanged;
		public event EventHandler<EditorActionEventArgs> EditorAction;

		// The host's "enter" on the soft keyboard: the editor action goes to the listeners, as the device sends it.
		public void OnEditorAction(ImeAction actionCode)
		{
			if (EditorAction != null) EditorAction(this, new EditorActionEventArgs(true, actionCode, null));
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			var lines = string.IsNullOrEmpty(text) && Hint == null ? 0 : Math.Min(LineCount, MaxLines);
			var w = (int)(TextSize * 0.55f * text.Length) + PaddingLeft + PaddingRight;
			var h = Math.Max(MinLines, lines) * LineHeight + PaddingTop + PaddingBottom;
			SetMeasuredDimension(ResolveSize(Math.Max(w, SuggestedMinimumWidth), widthMeasureSpec), ResolveSize(Math.Max(h, SuggestedMinimumHeight), heightMeasureSpec));
		}

		public override string ToString() { return base.ToString() + " \"" + text + "\""; }

	}


	public class EditText : TextView
	{
		public EditText(Context context) : base(context) { Focusable = FocusableInTouchMode = Clickable = true; }
		public EditText(Context context, IAttributeSet attrs) : this(context, attrs, Android.Resource.Attribute.EditTextStyle) { }
		public EditText(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { Focusable = FocusableInTouchMode = Clickable = true; }
		protected EditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		public int Selection { get; private set; }
		/// <summary>
		/// The index is stored without a range check; Android throws for an index past the text's
		/// length.
		/// </summary>
		public void SetSelection(int index) { Selection = index; }
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context) { Clickable = Focusable = true; }
		public Button(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
		public Button(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { Clickable = Focusable = true; }
		protected Button(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}

	public abstract class CompoundButton : Button, ICheckable
	{
		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
			public bool IsChecked { get; private set; }
		}

		bool isChecked;

		protected CompoundButton(Context context) : base(context) { }
		protected CompoundButton(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
		protected CompoundButton(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			var a = attrs as XmlAttributeSet;
			if (a != null && a.Android("checked") != null) isChecked = bool.Parse(a.Android("checked"));
		}
		protected CompoundButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public virtual bool Checked
		{
			get { return isChecked; }
			set
			{
				if (isChecked == value) return;
				isChecked = value;
				RefreshDrawableState();
				if (CheckedChange != null) CheckedChange(this, new CheckedChangeEventArgs(value));
				var group = Parent as RadioGroup;
				if (group != null && this is RadioButton) group.ChildCheckedChanged(this, value);
			}
		}
		public virtual void Toggle() { Checked = !Checked; }
		public Drawable ButtonDrawable { get; private set; }
		public void SetButtonDrawable(Drawable d) { ButtonDrawable = d; }
		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		// A tap toggles the check before the click listeners run, as on the device.
		public override bool PerformClick() { if (!Enabled) return false; Toggle(); base.PerformClick(); return true; }
		internal override void AddStates(List<int> states) { if (isChecked) states.Add(Android.Resource.Attribute.StateChecked); }
	}

	public class CheckBox : CompoundButton
	{
		public CheckBox(Context context) : base(context) { }
		public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public CheckBox(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
		protected CheckBox(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}

	public class RadioButton : CompoundButton
	{
		public RadioButton(Context context) : base(context) { }
		public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public RadioButton(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
		protected RadioButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		// A checked radio button stays checked when tapped again.
		public override void Toggle() { if (!Checked) Checked = true; }
	}
}
