// Stand-in of the device (no Android counterpart): the app's resources by name, from its generated Resource class and its Resources folder (layout/*.axml, values/*.xml).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.StandIn
{
	public static class ResourceTable
	{
		static readonly object gate = new object();
		static Type resourceClass;
		static string resourcesFolder, assetsFolder;
		static Dictionary<string, Dictionary<string, int>> byName;
		static Dictionary<int, KeyValuePair<string, string>> byId;
		static Dictionary<string, string> values;
		/// <summary>
		/// Names the generated Resource class lacks get ids counted up from this value, in the
		/// order they are first asked for. So such an id is fixed only within one run.
		/// </summary>
		static int nextSynthetic = 0x7F200000;

		static readonly Dictionary<string, string> kindClass = new Dictionary<string, string>
		{
			{ "id", "Id" }, { "layout", "Layout" }, { "drawable", "Drawable" }, { "color", "Color" }, { "dimen", "Dimension" }, { "style", "Style" },
			{ "anim", "Animation" }, { "attr", "Attribute" }, { "string", "String" }, { "integer", "Integer" }, { "bool", "Boolean" }, { "array", "Array" },
			{ "raw", "Raw" }, { "menu", "Menu" }, { "xml", "Xml" }, { "mipmap", "Mipmap" }, { "animator", "Animator" }
		};

		// The app's generated Resource class (nested Id, Layout, Drawable, ...); found among the loaded assemblies unless set.
		public static Type ResourceClass
		{
			get
			{
				lock (gate)
				{
					if (resourceClass != null) return resourceClass;
					var own = typeof(ResourceTable).Assembly;
					foreach (var asm in System.Runtime.Loader.AssemblyLoadContext.GetLoadContext(typeof(ResourceTable).Assembly).Assemblies.ToArray())
					{
						if (asm == own || asm.IsDynamic) continue;
						Type[] types;
						try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
						var found = types.FirstOrDefault(t => t.Name == "Resource" && t.DeclaringType == null && t.Namespace != "PushSharp.Client" && t.GetNestedType("Layout") != null);
						if (found != null) return resourceClass = found;
					}
					return null;
				}
			}
			set { lock (gate) { resourceClass = value; byName = null; byId = null; values = null; } }
		}

		static string AppFolder
		{
			get
			{
				var rc = ResourceClass;
				var loc = rc != null ? rc.Assembly.Location : null;
				return string.IsNullOrEmpty(loc) ? AppContext.BaseDirectory : Path.GetDirectoryName(loc);
			}
		}

		// The folder holding layout/, values/ and drawable*/; default: "Resources" beside the app's assembly, else beside the program.
		public static string ResourcesFolder
		{
			get { return resourcesFolder ?? FirstExisting("Resources"); }
			set { lock (gate) { resourcesFolder = value; values = null; } }
		}

		// The folder of the app's assets (file:///android_asset/); default: "Assets" beside the app's assembly, else beside the program.
		public static string AssetsFolder { get { return assetsFolder ?? FirstExisting("Assets"); } set { assetsFolder = value; } }

		static string FirstExisting(string name)
		{
			var a = Path.Combine(AppFolder, name);
			if (Directory.Exists(a)) return a;
			var b = Path.Combine(AppContext.BaseDirectory, name);
			return Directory.Exists(b) ? b : a;
		}

		static Type loadedFrom;

		static void Load()
		{
			var rc = ResourceClass;
			if (byName != null && (loadedFrom != null || rc == null)) return;
			loadedFrom = rc;
			var names = new Dictionary<string, Dictionary<string, int>>();
			var ids = new Dictionary<int, KeyValuePair<string, string>>();
			foreach (var kv in kindClass) names[kv.Key] = new Dictionary<string, int>(StringComparer.Ordinal);
			if (rc != null)
				foreach (var kv in kindClass)
				{
					var nested = rc.GetNestedType(kv.Value);
					if (nested == null) continue;
					foreach (var f in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
					{
						var id = (int)f.GetValue(null);
						names[kv.Key][f.Name] = id;
						if (!ids.ContainsKey(id)) ids[id] = new KeyValuePair<string, string>(kv.Key, f.Name);
					}
				}
			byId = ids;
			byName = names;
		}

		// The id of a named resource; a name that the Resource class lacks gets a fresh id of its own.
		public static int Find(string kind, string name)
		{
			if (kind == "dimension") kind = "dimen";
			if (kind.StartsWith("android:")) return Framework(kind.Substring(8), name);
			lock (gate)
			{
				Load();
				Dictionary<string, int> table;
				if (!byName.TryGetValue(kind, out table)) byName[kind] = table = new Dictionary<string, int>(StringComparer.Ordinal);
				int id;
				if (table.TryGetValue(name, out id)) return id;
				var other = table.Keys.FirstOrDefault(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase));
				if (other != null) return table[other];
				id = nextSynthetic++;
				table[name] = id;
				byId[id] = new KeyValuePair<string, string>(kind, name);
				return id;
			}
		}

		static int Framework(string kind, string name)
		{
			string cls;
			var nested = typeof(Android.Resource).GetNestedType(kindClass.TryGetValue(kind, out cls) ? cls : kind, BindingFlags.Public);
			var pascal = string.Concat(name.Split('_').Select(p => p.Length == 0 ? p : char.ToUpperInvariant(p[0]) + p.Substring(1)));
			var f = nested == null ? null : nested.GetFields().FirstOrDefault(x => string.Equals(x.Name, pascal, StringComparison.OrdinalIgnoreCase));
			return f != null ? (int)f.GetValue(null) : Find(kind, "android:" + name);
		}

		// The name and kind of a resource id, or null.
		public static string Name(int id, out string kind)
		{
			lock (gate)
			{
				Load();
				KeyValuePair<string, string> e;
				if (byId.TryGetValue(id, out e)) { kind = e.Key; return e.Value; }
			}
			foreach (var nested in typeof(Android.Resource).GetNestedTypes())
				foreach (var f in nested.GetFields())
					if (f.FieldType == typeof(int) && (int)f.GetValue(null) == id) { kind = "android:" + nested.Name.ToLowerInvariant(); return f.Name; }
			kind = null;
			return null;
		}

		public static string IdName(int id) { string kind; return id == Android.Views.View.NoId || id == 0 ? null : Name(id, out kind); }

		// The file of a layout id: <ResourcesFolder>/layout/<name>.axml (or .xml).
		public static string LayoutFile(int layoutId)
		{
			string kind;
			var name = Name(layoutId, out kind);
			if (name == null) throw new Android.Content.Res.Resources.NotFoundException("No layout with id 0x" + layoutId.ToString("X8"));
			var dir = Path.Combine(ResourcesFolder, "layout");
			if (Directory.Exists(dir))
				foreach (var f in Directory.GetFiles(dir))
					if (string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase)) return f;
			throw new Android.Content.Res.Resources.NotFoundException("Layout file " + name + ".axml not found in " + dir);
		}

		// values/*.xml: color, dimen, string, integer, bool and item entries by "kind/name".
		static Dictionary<string, string> Values
		{
			get
			{
				lock (gate)
				{
					if (values != null) return values;
					var v = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					var dir = Path.Combine(ResourcesFolder, "values");
					if (Directory.Exists(dir))
						foreach (var file in Directory.GetFiles(dir, "*.xml"))
							foreach (var e in XDocument.Load(file).Root.Elements())
							{
								var name = (string)e.Attribute("name");
								if (name == null) continue;
								var kind = e.Name.LocalName == "item" ? (string)e.Attribute("type") ?? "item" : e.Name.LocalName;
								if (kind == "declare-styleable" || kind == "style") continue;
								v[kind + "/" + name] = e.Value.Trim();
							}
					return values = v;
				}
			}
		}

		public static string Value(string kind, int id) { string k; var name = Name(id, out k); return name == null ? null : Value(kind, name); }
		public static string Value(string kind, string name) { string v; return Values.TryGetValue(kind + "/" + name, out v) ? v : null; }

		static readonly Dictionary<string, int> frameworkColors = new Dictionary<string, int>
		{
			{ "white", unchecked((int)0xFFFFFFFF) }, { "black", unchecked((int)0xFF000000) }, { "transparent", 0 },
			{ "darker_gray", unchecked((int)0xFFAAAAAA) }, { "holo_blue_light", unchecked((int)0xFF33B5E5) }, { "holo_red_light", unchecked((int)0xFFFF4444) }
		};

		/// <summary>
		/// Android's Resources.GetColor throws NotFoundException for an unknown id. Here an unknown
		/// id, a missing values entry or a framework color outside the six listed gives 0
		/// (transparent).
		/// </summary>
		public static Color Color(int id)
		{
			string kind;
			var name = Name(id, out kind);
			if (name == null) return new Color(0);
			if (kind != null && kind.StartsWith("android:")) { int c; return new Color(frameworkColors.TryGetValue(name.ToLowerInvariant(), out c) ? c : 0); }
			var v = Value("color", name);
			return v == null ? new Color(0) : ParseColor(v);
		}

		/// <summary>
		/// Android's Resources.GetDimension throws NotFoundException for an unknown id; here it
		/// gives 0.
		/// </summary>
		public static float Dimension(int id) { string kind; var name = Name(id, out kind); var v = name == null ? null : Value("dimen", name); return v == null ? 0 : ParseDimension(v); }

		public static Drawable Drawable(int id)
		{
			string kind;
			var name = Name(id, out kind);
			if (kind == "color") return new ColorDrawable(Color(id));
			return new ResourceDrawable(id, name);
		}

		public static Drawable DrawableFromValue(string s)
		{
			if (s.StartsWith("#")) return new ColorDrawable(ParseColor(s));
			return Drawable(Reference(s, 0));
		}

		// "@kind/name", "@+id/name" or "@android:kind/name" to an id; other text gives defaultValue.
		public static int Reference(string s, int defaultValue)
		{
			if (s == null || !s.StartsWith("@")) { int n; return s != null && int.TryParse(s, out n) ? n : defaultValue; }
			var body = s.TrimStart('@', '+');
			var android = body.StartsWith("android:");
			if (android) body = body.Substring(8);
			var slash = body.IndexOf('/');
			if (slash < 0) return defaultValue;
			var kind = body.Substring(0, slash);
			return Find(android ? "android:" + kind : kind, body.Substring(slash + 1));
		}

		public static string ResolveString(string s)
		{
			if (s == null || !s.StartsWith("@") || s.StartsWith("@+")) return s;
			var body = s.Substring(1);
			var slash = body.IndexOf('/');
			if (slash < 0) return s;
			return Value(body.Substring(0, slash), body.Substring(slash + 1)) ?? s;
		}

		public static int ParseInt(string s)
		{
			s = s.Trim();
			if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) return int.Parse(s.Substring(2), NumberStyles.HexNumber);
			return int.Parse(s, CultureInfo.InvariantCulture);
		}

		public static Color ParseColor(string s)
		{
			s = s.Trim();
			if (s.StartsWith("@")) return Color(Reference(s, 0));
			var hex = s.TrimStart('#');
			if (hex.Length == 3 || hex.Length == 4) hex = string.Concat(hex.Select(c => new string(c, 2)));
			var v = Convert.ToUInt32(hex, 16);
			if (hex.Length == 6) v |= 0xFF000000;
			return new Color((int)v);
		}

		/// <summary>
		/// A number with no unit is taken as pixels here, whereas Android's resource compiler
		/// rejects a dimension written without a unit.
		/// </summary>
		public static float ParseDimension(string s)
		{
			s = s.Trim();
			if (s.StartsWith("@")) return Dimension(Reference(s, 0));
			var m = Android.Content.Res.Resources.System.DisplayMetrics;
			var units = new[] { "dip", "dp", "sp", "px", "pt", "mm", "in" };
			var unit = units.FirstOrDefault(u => s.EndsWith(u, StringComparison.OrdinalIgnoreCase));
			var number = float.Parse(unit == null ? s : s.Substring(0, s.Length - unit.Length), CultureInfo.InvariantCulture);
			switch (unit)
			{
				case "dip": case "dp": return number * m.Density;
				case "sp": return number * m.ScaledDensity;
				case "pt": return number * m.Xdpi / 72f;
				case "mm": return number * m.Xdpi / 25.4f;
				case "in": return number * m.Xdpi;
				default: return number;
			}
		}

		public static int ParseLayoutSize(string s)
		{
			if (s == "match_parent" || s == "fill_parent") return Android.Views.ViewGroup.LayoutParams.MatchParent;
			if (s == "wrap_content") return Android.Views.ViewGroup.LayoutParams.WrapContent;
			return (int)Math.Round(ParseDimension(s));
		}

		// For each attribute id of a styleable group, the attribute's name as written in the XML ("name" or "android:name").
		public static string[] StyleableAttributeNames(int[] styleable)
		{
			var names = new string[styleable.Length];
			var rc = ResourceClass;
			var nested = rc != null ? rc.GetNestedType("Styleable") : null;
			if (nested != null)
			{
				var fields = nested.GetFields(BindingFlags.Public | BindingFlags.Static);
				var group = fields.FirstOrDefault(f => f.FieldType == typeof(int[]) && (ReferenceEquals(f.GetValue(null), styleable) || ((int[])f.GetValue(null)).SequenceEqual(styleable)));
				if (group != null)
					foreach (var f in fields.Where(f => f.FieldType == typeof(int) && f.Name.StartsWith(group.Name + "_")))
					{
						var index = (int)f.GetValue(null);
						var attr = f.Name.Substring(group.Name.Length + 1);
						if (index >= 0 && index < names.Length) names[index] = attr.StartsWith("android_") ? "android:" + attr.Substring(8) : attr;
					}
			}
			for (int i = 0; i < styleable.Length; i++)
			{
				if (names[i] != null) continue;
				string kind;
				var name = Name(styleable[i], out kind);
				if (name == null) continue;
				names[i] = kind != null && kind.StartsWith("android:") ? "android:" + char.ToLowerInvariant(name[0]) + name.Substring(1) : name;
			}
			return names;
		}

		// The manifest's meta-data and label, read from AndroidManifest.xml beside the Resources folder (or in Properties/) when there is one.
		internal static XDocument Manifest
		{
			get
			{
				foreach (var f in new[] { Path.Combine(ResourcesFolder, "..", "AndroidManifest.xml"), Path.Combine(ResourcesFolder, "..", "Properties", "AndroidManifest.xml") })
					if (File.Exists(f)) return XDocument.Load(f);
				return null;
			}
		}
	}

	// A drawable of the app's resources; it draws nothing and knows its name and, where the file is a PNG, its size.
	public class ResourceDrawable : Drawable
	{
		static readonly Dictionary<string, int[]> sizes = new Dictionary<string, int[]>();

		public ResourceDrawable(int id, string name)
		{
			ResourceId = id;
			Name = name;
			int[] size;
			lock (sizes) if (!sizes.TryGetValue(name ?? "", out size)) sizes[name ?? ""] = size = Measure(name);
			Width = size[0]; Height = size[1];
		}

		/// <summary>
		/// The size is the PNG's own pixel width and height from its header. Android scales
		/// resource bitmaps by the density of their drawable folder; here there is no such scaling.
		/// The first matching file in any drawable* folder wins, and a name without a PNG gets 48
		/// by 48.
		/// </summary>
		static int[] Measure(string name)
		{
			int w = 48, h = 48;
			var dirs = Directory.Exists(ResourceTable.ResourcesFolder) ? Directory.GetDirectories(ResourceTable.ResourcesFolder, "drawable*") : new string[0];
			var file = name == null ? null : dirs.SelectMany(Directory.GetFiles).FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase) && f.EndsWith(".png", StringComparison.OrdinalIgnoreCase));
			if (file != null)
			{
				var head = new byte[24];
				using (var s = File.OpenRead(file)) s.Read(head, 0, 24);
				w = head[16] << 24 | head[17] << 16 | head[18] << 8 | head[19];
				h = head[20] << 24 | head[21] << 16 | head[22] << 8 | head[23];
			}
			return new[] { w, h };
		}
		public int ResourceId { get; private set; }
		public string Name { get; private set; }
		internal int Width, Height;
		public override int IntrinsicWidth { get { return Width; } }
		public override int IntrinsicHeight { get { return Height; } }
		public override string ToString() { return "@drawable/" + Name; }
	}
}
