// Stand-in of the device (Mono.Android): Android.Graphics; bitmaps keep their size and encoded bytes, drawing calls do nothing.
using System;
using System.IO;

namespace Android.Graphics
{
	public class Bitmap : Java.Lang.Object
	{
		internal byte[] Encoded;

		internal Bitmap(int width, int height, byte[] encoded) { Width = width; Height = height; Encoded = encoded; }

		public int Width { get; private set; }
		public int Height { get; private set; }

		// Writes the bytes the bitmap was decoded from (a bitmap made in memory writes an empty image).
		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			// Format and quality are not used, so a PNG source comes out as PNG bytes even when
			// Jpeg is asked for; Android re-encodes the pixels in the requested format.
			var bytes = Encoded ?? new byte[0];
			stream.Write(bytes, 0, bytes.Length);
			return true;
		}

		public static Bitmap CreateBitmap(int width, int height, Config config) { return new Bitmap(width, height, null); }
		/// <summary>
		/// The result keeps only the scaled size and no bytes, so it compresses to an empty image.
		/// For example, width 100 with a post-scale of 0.5 gives width 50, while Android copies the
		/// source pixels.
		/// </summary>
		public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
		{
			return new Bitmap((int)(width * (m != null ? m.ScaleX : 1)), (int)(height * (m != null ? m.ScaleY : 1)), null);
		}
		/// <summary>
		/// The source's bytes are kept, so Compress writes the unscaled image; Android scales the
		/// pixels.
		/// </summary>
		public static Bitmap CreateScaledBitmap(Bitmap source, int width, int height, bool filter) { return new Bitmap(width, height, source.Encoded); }

		public sealed class Config : Java.Lang.Object
		{
			Config() { }
			public static readonly Config Argb8888 = new Config();
		}

		public sealed class CompressFormat : Java.Lang.Object
		{
			CompressFormat() { }
			public static readonly CompressFormat Jpeg = new CompressFormat();
		}
	}

	public static class BitmapFactory
	{
		public class Options : Java.Lang.Object
		{
			public int OutWidth { get; set; }
			public int OutHeight { get; set; }
		}

		// Reads the size from a PNG or JPEG header; other data gives a 1x1 bitmap.
		static Bitmap Decode(byte[] data, Options options)
		{
			int w = 1, h = 1;
			if (data == null || data.Length == 0) return null;
			if (data.Length > 24 && data[0] == 0x89 && data[1] == 'P')
			{
				w = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
				h = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
			}
			else if (data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8)
			{
				for (int i = 2; i + 9 < data.Length;)
				{
					if (data[i] != 0xFF) break;
					int marker = data[i + 1], len = data[i + 2] << 8 | data[i + 3];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC) { h = data[i + 5] << 8 | data[i + 6]; w = data[i + 7] << 8 | data[i + 8]; break; }
					i += 2 + len;
				}
			}
			if (options != null) { options.OutWidth = w; options.OutHeight = h; }
			// Data that is not recognised still gives a 1x1 bitmap here, while Android returns
			// null for data it cannot decode.
			return new Bitmap(w, h, data);
		}

		public static Bitmap DecodeByteArray(byte[] data, int offset, int length) { return DecodeByteArray(data, offset, length, null); }
		public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options options)
		{
			var slice = new byte[length];
			Array.Copy(data, offset, slice, 0, length);
			return Decode(slice, options);
		}
		public static Bitmap DecodeFile(string path) { return DecodeFile(path, null); }
		public static Bitmap DecodeFile(string path, Options options) { return File.Exists(path) ? Decode(File.ReadAllBytes(path), options) : null; }
		public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id) { return DecodeResource(res, id, null); }
		public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id, Options options)
		{
			var d = Android.StandIn.ResourceTable.Drawable(id);
			var w = Math.Max(1, d.IntrinsicWidth); var h = Math.Max(1, d.IntrinsicHeight);
			if (options != null) { options.OutWidth = w; options.OutHeight = h; }
			return new Bitmap(w, h, null);
		}
	}

	public class Matrix : Java.Lang.Object
	{
		internal float ScaleX = 1, ScaleY = 1;
		public bool PostScale(float sx, float sy) { ScaleX *= sx; ScaleY *= sy; return true; }
	}

	public class Canvas : Java.Lang.Object
	{
		/// <summary>
		/// This stub accepts any bitmap, while Android's Canvas throws IllegalStateException for an
		/// immutable one, such as one from BitmapFactory.
		/// </summary>
		public Canvas(Bitmap bitmap) { Width = bitmap.Width; Height = bitmap.Height; }
		public int Width { get; private set; }
		public int Height { get; private set; }
		public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint) { }
		public void DrawCircle(float cx, float cy, float radius, Paint paint) { }
		public void DrawText(string text, float x, float y, Paint paint) { }
	}

	public class Paint : Java.Lang.Object
	{
		public sealed class Align : Java.Lang.Object
		{
			Align() { }
			public static readonly Align Left = new Align(), Center = new Align(), Right = new Align();
		}

		public Paint() { }

		public bool AntiAlias { get; set; }
		public Color Color { get; set; }
		public float TextSize { get; set; } = 12f;
		public Align TextAlign { get; set; }
		public ColorFilter ColorFilter { get; private set; }
		public Shader Shader { get; private set; }
		public Typeface Typeface { get; private set; }

		public ColorFilter SetColorFilter(ColorFilter filter) { return ColorFilter = filter; }
		public Shader SetShader(Shader shader) { return Shader = shader; }
		public Typeface SetTypeface(Typeface typeface) { return Typeface = typeface; }
		// Text width estimated at 0.55 em a character.
		public float MeasureText(string text) { return (text ?? "").Length * TextSize * 0.55f; }
		/// <summary>
		/// The bounds use the same width estimate as MeasureText, with the top at -0.75 em and the
		/// bottom at 0.25 em. For example, TextSize 20 gives -15..5, where Android measures the
		/// glyphs.
		/// </summary>
		public void GetTextBounds(string text, int start, int end, Rect bounds)
		{
			bounds.Left = 0; bounds.Right = (int)MeasureText(text.Substring(start, end - start));
			bounds.Top = -(int)(TextSize * 0.75f); bounds.Bottom = (int)(TextSize * 0.25f);
		}
	}

	public class Rect : Java.Lang.Object
	{
		public Rect() { }
		public Rect(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
		public int Left { get; set; }
		public int Top { get; set; }
		public int Right { get; set; }
		public int Bottom { get; set; }
	}

	public class Typeface : Java.Lang.Object
	{
		Typeface(string name) { Name = name; }
		public string Name { get; private set; }
		public static readonly Typeface Default = new Typeface("default");
		public static readonly Typeface DefaultBold = new Typeface("default-bold");
		public static Typeface CreateFromAsset(Android.Content.Res.AssetManager assets, string path) { return new Typeface(path); }
	}


	public class Shader : Java.Lang.Object
	{
		public sealed class TileMode : Java.Lang.Object
		{
			TileMode() { }
			public static readonly TileMode Clamp = new TileMode();
		}
	}

	public class BitmapShader : Shader
	{
		public BitmapShader(Bitmap bitmap, TileMode x, TileMode y) { Bitmap = bitmap; }
		public Bitmap Bitmap { get; private set; }
	}

	public class ColorFilter : Java.Lang.Object { }

	public class ColorMatrix : Java.Lang.Object
	{
		float[] values = { 1, 0, 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 1, 0 };
		public ColorMatrix() { }
		public ColorMatrix(float[] src) { Set(src); }
		public void Set(float[] src) { values = (float[])src.Clone(); }
		public void SetSaturation(float sat)
		{
			float r = 0.213f * (1 - sat), g = 0.715f * (1 - sat), b = 0.072f * (1 - sat);
			values = new[] { r + sat, g, b, 0, 0, r, g + sat, b, 0, 0, r, g, b + sat, 0, 0, 0, 0, 0, 1, 0 };
		}
	}

	public class ColorMatrixColorFilter : ColorFilter
	{
		public ColorMatrixColorFilter(ColorMatrix matrix) { Matrix = matrix; }
		public ColorMatrixColorFilter(float[] array) { Matrix = new ColorMatrix(array); }
		public ColorMatrix Matrix { get; private set; }
	}

	public class PorterDuffColorFilter : ColorFilter
	{
		public PorterDuffColorFilter(Color color, PorterDuff.Mode mode) { Color = color; Mode = mode; }
		public Color Color { get; private set; }
		public PorterDuff.Mode Mode { get; private set; }
	}

	public class PorterDuff : Java.Lang.Object
	{
		public sealed class Mode : Java.Lang.Object
		{
			readonly string name;
			Mode(string name) { this.name = name; }
			public override string ToString() { return name; }
			public static readonly Mode SrcAtop = new Mode("SrcAtop"), Multiply = new Mode("Multiply");
		}
	}
}
