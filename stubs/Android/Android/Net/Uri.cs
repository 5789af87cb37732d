// Stand-in of the device (Mono.Android): Android.Net.Uri, an immutable URI string with its parts.
namespace Android.Net
{
	public abstract class Uri : Java.Lang.Object, Android.OS.IParcelable
	{
		sealed class StringUri : Uri { public StringUri(string s) : base(s) { } }

		readonly string text;
		protected Uri(string text) { this.text = text; }

		/// <summary>
		/// A null string gives null here, unlike Android, whose Uri.Parse throws.
		/// </summary>
		public static Uri Parse(string text) { return text == null ? null : new StringUri(text); }
		public static Uri WithAppendedPath(Uri baseUri, string segment) { return new StringUri(baseUri.text.TrimEnd('/') + "/" + segment); }

		System.Uri Parsed { get { System.Uri u; return System.Uri.TryCreate(text, System.UriKind.Absolute, out u) ? u : null; } }
		public string Scheme { get { var i = text.IndexOf(':'); return i > 0 ? text.Substring(0, i) : null; } }
		public string Path { get { var u = Parsed; return u != null ? System.Uri.UnescapeDataString(u.AbsolutePath) : text; } }
		public string LastPathSegment { get { var p = Path.TrimEnd('/'); var i = p.LastIndexOf('/'); return i >= 0 ? p.Substring(i + 1) : p; } }

		public override string ToString() { return text; }
		public override bool Equals(object o) { return o is Uri && ((Uri)o).text == text; }
		public override int GetHashCode() { return text.GetHashCode(); }
	}
}
