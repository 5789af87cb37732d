// Stand-in of the device (Mono.Android): Android.Text; HTML is reduced to its text, text watchers get the new text.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Java.Lang;

namespace Android.Text
{
	public interface ISpanned : ICharSequence { }
	public interface IEditable : ICharSequence { }
	public interface ITextWatcher { }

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
			var s = Regex.Replace(source ?? "", @"<\s*(br|/p|/div|/li|/h\d)\s*/?>", "\n", RegexOptions.IgnoreCase);
			s = Regex.Replace(s, "<[^>]*>", "");
			return new SpannedString(WebUtility.HtmlDecode(s).Trim());
		}
		public static string ToHtml(ISpanned text) { return WebUtility.HtmlEncode(text.ToString()); }
	}

	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after) { Text = text; Start = start; BeforeCount = before; AfterCount = after; }
		public IEnumerable<char> Text { get; private set; }
		public int Start { get; private set; }
		public int BeforeCount { get; private set; }
		public int AfterCount { get; private set; }
	}

	public class AfterTextChangedEventArgs : EventArgs
	{
		public AfterTextChangedEventArgs(IEditable editable) { Editable = editable; }
		public IEditable Editable { get; private set; }
	}

	[Flags]
	public enum InputTypes
	{
		Null = 0, ClassText = 1, ClassNumber = 2, ClassPhone = 3, ClassDatetime = 4, TextVariationEmailAddress = 32, TextVariationPassword = 128,
		TextVariationVisiblePassword = 144, TextFlagCapSentences = 16384, TextFlagAutoCorrect = 32768, TextFlagMultiLine = 131072, TextFlagNoSuggestions = 524288
	}

	public static class TextUtils
	{
		public static bool IsEmpty(string s) { return string.IsNullOrEmpty(s); }
		public sealed class TruncateAt : Java.Lang.Object
		{
			TruncateAt() { }
			public static readonly TruncateAt Start = new TruncateAt(), Middle = new TruncateAt(), End = new TruncateAt(), Marquee = new TruncateAt();
		}
	}

	public class TextPaint : Android.Graphics.Paint
	{
		public TextPaint() { }
	}

	public class StaticLayout : Java.Lang.Object
	{
		public enum Alignment { AlignNormal, AlignCenter, AlignOpposite }
	}
}

namespace Android.Text.Method
{
	public interface IMovementMethod { }
	public interface ITransformationMethod { }
	public class ScrollingMovementMethod : Java.Lang.Object, IMovementMethod { public static IMovementMethod Instance { get; } = new ScrollingMovementMethod(); }
	public class LinkMovementMethod : ScrollingMovementMethod { public new static IMovementMethod Instance { get; } = new LinkMovementMethod(); }
	public class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod { public static ITransformationMethod Instance { get; } = new PasswordTransformationMethod(); }
}

namespace Android.Text.Style
{
	public class ForegroundColorSpan : Java.Lang.Object { public ForegroundColorSpan(Android.Graphics.Color color) { ForegroundColor = color; } public Android.Graphics.Color ForegroundColor { get; private set; } }
	public class UnderlineSpan : Java.Lang.Object { }
}

namespace Android.Text.Util
{
	[Flags] public enum MatchOptions { WebUrls = 1, EmailAddresses = 2, PhoneNumbers = 4, All = 15 }
	public static class Linkify { public static bool AddLinks(Android.Widget.TextView text, MatchOptions mask) { return true; } }
}

namespace Android.Hardware
{
	public class Sensor : Java.Lang.Object { }
}
