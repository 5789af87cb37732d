// Stand-in of the device (Mono.Android): Java.Net.URI, a parsed URI string.
namespace Java.Net
{
	public class URI : Java.Lang.Object
	{
		readonly string text;
		public URI(string text) { this.text = text; }
		public static URI Create(string text) { return new URI(text); }
		public override string ToString() { return text; }
	}
}
