// Stand-in of the device (Mono.Android): Android.Text; HTML is reduced to its text, text watchers get the new text.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Java.Lang;

namespace Android.Text
{
	public interface ISpanned : ICharSequence { }

	public class SpannedString : Java.Lang.Object, ISpanned
	{
		readonly string text;
		public SpannedString(string text) { this.text = text ?? ""; }
		public override string ToString() { return text; }
	}

	public static class Html
	{
		// Block ends become new lines, tags are dropped and entities decoded.
		public static ISpanned FromHtml(string source)
		{
			// Styling spans are dropped, unlike the library, so the result is plain text.
			var s = Regex.Replace(source ?? "", @"<\s*(br|/p|/div|/li|/h\d)\s*/?>", "\n", RegexOptions.IgnoreCase);
			s = Regex.Replace(s, "<[^>]*>", "");
			return new SpannedString(WebUtility.HtmlDecode(s).Trim());
		}
	}

	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after) { Text = text; Start = start; BeforeCount = before; AfterCount = after; }
		public IEnumerable<char> Text { get; private set; }
		public int Start { get; private set; }
		public int BeforeCount { get; private set; }
		public int AfterCount { get; private set; }
	}

	[Flags]
	public enum InputTypes
	{
		Null = 0, ClassText = 1, TextFlagMultiLine = 131072
	}

	public class TextPaint : Android.Graphics.Paint
	{
		public TextPaint() { }
	}

}

namespace Android.Text.Method
{
	public interface IMovementMethod { }
	public class ScrollingMovementMethod : Java.Lang.Object, IMovementMethod { }
}

namespace Android.Text.Style
{
	public class ForegroundColorSpan : Java.Lang.Object { public ForegroundColorSpan(Android.Graphics.Color color) { ForegroundColor = color; } public Android.Graphics.Color ForegroundColor { get; private set; } }
}

namespace Android.Text.Util
{
	[Flags] public enum MatchOptions { WebUrls = 1, EmailAddresses = 2, PhoneNumbers = 4, All = 15 }
	/// <summary>
	/// Adds no links and always returns true, where the library returns whether any link was found.
	/// </summary>
	public static class Linkify { public static bool AddLinks(Android.Widget.TextView text, MatchOptions mask) { return true; } }
}

namespace Android.Hardware
{
	public class Sensor : Java.Lang.Object { }
}
