// Stand-in of the device (Mono.Android): Android.Content.Res; resources are looked up by name through Android.StandIn.ResourceTable.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.StandIn;
using Android.Util;

namespace Android.Content.Res
{
	[Flags] public enum ScreenLayout { SizeMask = 15, SizeUndefined = 0, SizeSmall = 1, SizeNormal = 2, SizeLarge = 3, SizeXlarge = 4 }
	public enum Orientation { Undefined = 0, Portrait = 1, Landscape = 2 }

	public class Configuration : Java.Lang.Object
	{
		public ScreenLayout ScreenLayout { get; set; } = ScreenLayout.SizeNormal;
		public Orientation Orientation { get; set; } = Orientation.Portrait;
	}

	public class Resources : Java.Lang.Object
	{
		public static readonly Resources System = new Resources();

		public DisplayMetrics DisplayMetrics { get; private set; } = new DisplayMetrics();
		public Configuration Configuration { get; private set; } = new Configuration();

		public class NotFoundException : Exception { public NotFoundException(string message) : base(message) { } }

		public Drawable GetDrawable(int id) { return ResourceTable.Drawable(id); }
		public Color GetColor(int id) { return ResourceTable.Color(id); }
		public float GetDimension(int id) { return ResourceTable.Dimension(id); }
		/// <summary>
		/// Math.Round rounds halves to even, so 2.5 gives 2, and a value such as 0.3 gives 0;
		/// Android rounds halves up (3) and turns any non-zero size into at least one pixel.
		/// </summary>
		public int GetDimensionPixelSize(int id) { return (int)Math.Round(ResourceTable.Dimension(id)); }
		public int GetDimensionPixelOffset(int id) { return (int)ResourceTable.Dimension(id); }
		/// <summary>
		/// An unknown id gives "" here, and GetInteger gives 0; Android throws
		/// Resources.NotFoundException.
		/// </summary>
		public string GetString(int id) { return ResourceTable.Value("string", id) ?? ""; }
		public int GetInteger(int id) { return int.Parse(ResourceTable.Value("integer", id) ?? "0"); }
		// name is "type/name" or "package:type/name", or a plain name with defType.
		public int GetIdentifier(string name, string defType, string defPackage)
		{
			var n = name;
			var colon = n.IndexOf(':');
			if (colon >= 0) n = n.Substring(colon + 1);
			var slash = n.IndexOf('/');
			var type = slash >= 0 ? n.Substring(0, slash) : defType;
			if (slash >= 0) n = n.Substring(slash + 1);
			return type == null ? 0 : ResourceTable.Find(type, n);
		}
	}

	public class ColorStateList : Java.Lang.Object
	{
		readonly int[][] states;
		readonly int[] colors;
		public ColorStateList(int[][] states, int[] colors) { this.states = states; this.colors = colors; }
		internal static ColorStateList Of(Color color) { return new ColorStateList(new[] { new int[0] }, new int[] { color }); }
		public int DefaultColor { get { return colors.Length > 0 ? colors[colors.Length - 1] : 0; } }
		public int GetColorForState(int[] stateSet, int defaultColor)
		{
			for (int i = 0; i < states.Length; i++)
				if (StateSet.Matches(states[i], stateSet)) return colors[i];
			return defaultColor;
		}
	}

	internal static class StateSet
	{
		// A spec matches when each positive state is present and each negative state is absent.
		public static bool Matches(int[] spec, int[] state)
		{
			state = state ?? new int[0];
			foreach (var s in spec)
			{
				if (s == 0) break;
				bool present = Array.IndexOf(state, Math.Abs(s)) >= 0;
				if (s > 0 != present) return false;
			}
			return true;
		}
	}

	public class AssetManager : Java.Lang.Object
	{
		public static readonly AssetManager Instance = new AssetManager();
		public Stream Open(string fileName) { return File.OpenRead(Path.Combine(ResourceTable.AssetsFolder, fileName)); }
		public string[] List(string path)
		{
			var dir = Path.Combine(ResourceTable.AssetsFolder, path);
			if (!Directory.Exists(dir)) return new string[0];
			var names = new List<string>();
			foreach (var e in Directory.GetFileSystemEntries(dir)) names.Add(Path.GetFileName(e));
			return names.ToArray();
		}
	}

	public class TypedArray : Java.Lang.Object
	{
		readonly Context context;
		readonly string[] values;
		readonly List<int> present = new List<int>();

		// Each attribute id of the styleable is mapped to its name, and its value is read from the XML attributes.
		internal TypedArray(Context context, IAttributeSet attrs, int[] styleable)
		{
			this.context = context;
			styleable = styleable ?? new int[0];
			values = new string[styleable.Length];
			var names = ResourceTable.StyleableAttributeNames(styleable);
			var set = attrs as XmlAttributeSet;
			for (int i = 0; i < styleable.Length; i++)
			{
				if (attrs == null || names[i] == null) continue;
				values[i] = set != null ? set.Find(names[i]) : attrs.GetAttributeValue(null, names[i]);
				if (values[i] != null) present.Add(i);
			}
		}

		public int IndexCount { get { return present.Count; } }
		public int GetIndex(int at) { return present[at]; }
		public bool HasValue(int index) { return index >= 0 && index < values.Length && values[index] != null; }
		string At(int index) { return HasValue(index) ? values[index] : null; }

		public string GetString(int index) { return ResourceTable.ResolveString(At(index)); }
		public bool GetBoolean(int index, bool defValue) { var s = ResourceTable.ResolveString(At(index)); return s == null ? defValue : bool.Parse(s); }
		public int GetInt(int index, int defValue) { return GetInteger(index, defValue); }
		public int GetInteger(int index, int defValue) { var s = ResourceTable.ResolveString(At(index)); return s == null ? defValue : ResourceTable.ParseInt(s); }
		public Color GetColor(int index, int defValue) { var s = At(index); return s == null ? new Color(defValue) : ResourceTable.ParseColor(s); }
		public float GetDimension(int index, float defValue) { var s = At(index); return s == null ? defValue : ResourceTable.ParseDimension(s); }
		public int GetDimensionPixelSize(int index, int defValue) { var s = At(index); return s == null ? defValue : (int)Math.Round(ResourceTable.ParseDimension(s)); }
		public int GetDimensionPixelOffset(int index, int defValue) { var s = At(index); return s == null ? defValue : (int)ResourceTable.ParseDimension(s); }
		public int GetResourceId(int index, int defValue) { var s = At(index); return s == null ? defValue : ResourceTable.Reference(s, defValue); }
		public Drawable GetDrawable(int index) { var s = At(index); return s == null ? null : ResourceTable.DrawableFromValue(s); }
		public void Recycle() { }
	}

}
