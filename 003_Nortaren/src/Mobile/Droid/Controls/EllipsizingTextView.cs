/*
 * Cuts the text to MaxLines lines, counted by newline characters rather than by wrapped display
 * lines. It then trims trailing whitespace and appends an ellipsis.
 */
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Widget;

namespace Nortaren.Mobile.Droid.Controls
{
	/// <summary>
	/// A multi-line text that is cut after MaxLines lines and then ends with an ellipsis.
	/// </summary>
	public class EllipsizingTextView : TextView
	{
		private const string Ellipsis = "…";
		private bool isEllipsizing;

		public EllipsizingTextView(Context context) : base(context)
		{
		}

		public EllipsizingTextView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public EllipsizingTextView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}

		protected override void OnTextChanged(string text, int start, int lengthBefore, int lengthAfter)
		{
			base.OnTextChanged(text, start, lengthBefore, lengthAfter);
			var lines = text.Split('\n');
			if (isEllipsizing || lines.Length <= MaxLines)
				return;
			isEllipsizing = true;
			// Assigning Text calls OnTextChanged again; the flag stops that nested call. For
			// example, with MaxLines 2, "a\nb\nc" becomes "a\nb…".
			Text = string.Join("\n", lines.Take(MaxLines)).TrimEnd() + Ellipsis;
			isEllipsizing = false;
		}
	}
}
