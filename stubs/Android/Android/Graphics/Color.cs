// Stand-in of the device (Mono.Android): Android.Graphics.Color, an ARGB value type.
namespace Android.Graphics
{
	public struct Color
	{
		int argb;
		public Color(int argb) { this.argb = argb; }
		public Color(int r, int g, int b) : this(r, g, b, 255) { }
		public Color(int r, int g, int b, int a) { argb = (a & 255) << 24 | (r & 255) << 16 | (g & 255) << 8 | (b & 255); }
		public byte A { get { return (byte)(argb >> 24); } set { argb = (argb & 0x00FFFFFF) | value << 24; } }
		public byte R { get { return (byte)(argb >> 16); } }
		public byte G { get { return (byte)(argb >> 8); } }
		public byte B { get { return (byte)argb; } }
		public int ToArgb() { return argb; }
		public static implicit operator int(Color c) { return c.argb; }
		public static bool operator ==(Color a, Color b) { return a.argb == b.argb; }
		public static bool operator !=(Color a, Color b) { return a.argb != b.argb; }
		public override bool Equals(object o) { return o is Color && ((Color)o).argb == argb; }
		public override int GetHashCode() { return argb; }
		public override string ToString() { return "#" + ((uint)argb).ToString("X8"); }
		public static Color Argb(int a, int r, int g, int b) { return new Color(r, g, b, a); }
		public static Color Rgb(int r, int g, int b) { return new Color(r, g, b); }
		/// <summary>
		/// Only hex digits are read here: "red", which Android accepts, throws FormatException, and
		/// "#FFF", which Android rejects, gives 0x00000FFF.
		/// </summary>
		public static Color ParseColor(string s)
		{
			var hex = s.TrimStart('#');
			var v = System.Convert.ToUInt32(hex, 16);
			if (hex.Length == 6) v |= 0xFF000000;
			return new Color((int)v);
		}
		public static int GetAlphaComponent(int c) { return (c >> 24) & 255; }
		public static int GetRedComponent(int c) { return (c >> 16) & 255; }
		public static int GetGreenComponent(int c) { return (c >> 8) & 255; }
		public static int GetBlueComponent(int c) { return c & 255; }
		public static Color Transparent { get { return new Color(0); } }
		public static Color Black { get { return new Color(0, 0, 0); } }
		public static Color White { get { return new Color(255, 255, 255); } }
		public static Color Red { get { return new Color(255, 0, 0); } }
		public static Color Green { get { return new Color(0, 255, 0); } }
		public static Color Blue { get { return new Color(0, 0, 255); } }
		public static Color Gray { get { return new Color(128, 128, 128); } }
		public static Color LightGray { get { return new Color(211, 211, 211); } }
		public static Color DarkGray { get { return new Color(169, 169, 169); } }
		public static Color Orange { get { return new Color(255, 165, 0); } }
		public static Color OrangeRed { get { return new Color(255, 69, 0); } }
		public static Color Yellow { get { return new Color(255, 255, 0); } }
	}
}
