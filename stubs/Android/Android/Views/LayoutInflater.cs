// Stand-in of the device (Mono.Android): Android.Views.LayoutInflater, building views from the app's layout files (Resources/layout/<name>.axml) by tag name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.StandIn;
using Android.Util;

namespace Android.Views
{
	public class InflateException : Exception { public InflateException(string message, Exception inner = null) : base(message, inner) { } }

	public class LayoutInflater : Java.Lang.Object
	{
		public interface IFactory { View OnCreateView(string name, Context context, IAttributeSet attrs); }
		public interface IFactory2 : IFactory { View OnCreateView(View parent, string name, Context context, IAttributeSet attrs); }

		static readonly Dictionary<string, XElement> files = new Dictionary<string, XElement>();
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
		static readonly string[] prefixes = { "Android.Widget.", "Android.Views.", "Android.Webkit." };

		public LayoutInflater(Context context) { Context = context; }
		protected LayoutInflater(LayoutInflater original, Context newContext) { Context = newContext; Factory = original.Factory; Factory2 = original.Factory2; }

		public Context Context { get; private set; }
		/// <summary>
		/// Both factories are plain settable properties here, while Android throws once a factory
		/// has already been set and also fills Factory when Factory2 is set.
		/// </summary>
		public IFactory Factory { get; set; }
		public IFactory2 Factory2 { get; set; }

		public static LayoutInflater From(Context context) { return (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService); }
		public virtual LayoutInflater CloneInContext(Context newContext) { return new LayoutInflater(this, newContext); }

		public View Inflate(int resource, ViewGroup root) { return Inflate(resource, root, root != null); }
		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			return Inflate(Load(resource), root, attachToRoot);
		}

		static XElement Load(int layoutId)
		{
			var file = ResourceTable.LayoutFile(layoutId);
			XElement element;
			lock (files)
				if (!files.TryGetValue(file, out element)) files[file] = element = XDocument.Load(file, LoadOptions.SetLineInfo).Root;
			return element;
		}

		// Inflates one layout element (as read from a layout file) under root.
		public View Inflate(XElement element, ViewGroup root, bool attachToRoot)
		{
			if (element.Name.LocalName == "merge")
			{
				if (root == null || !attachToRoot) throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
				// Android inflates merge children without calling the root's onFinishInflate; here
				// InflateChildren ends with root.FinishInflate(), so the root's OnFinishInflate
				// runs.
				InflateChildren(element, root);
				return root;
			}
			var attrs = new XmlAttributeSet(element);
			var view = CreateViewFromTag(root, element, attrs);
			ViewGroup.LayoutParams lp = null;
			if (root != null)
			{
				lp = root.GenerateLayoutParams(attrs);
				if (!attachToRoot) view.LayoutParameters = lp;
			}
			var group = view as ViewGroup;
			if (group != null) InflateChildren(element, group); else view.FinishInflate();
			if (root != null && attachToRoot) { root.AddView(view, lp); return root; }
			return view;
		}

		void InflateChildren(XElement element, ViewGroup parent)
		{
			View focus = null;
			foreach (var child in element.Elements())
			{
				var name = child.Name.LocalName;
				// Only requestFocus, include and merge are special here, so a tag element, which
				// Android applies as a view tag, goes on to CreateViewFromTag as a class name.
				if (name == "requestFocus") { focus = parent; continue; }
				if (name == "include") { Include(child, parent); continue; }
				if (name == "merge") throw new InflateException("<merge /> must be the root element");
				var attrs = new XmlAttributeSet(child);
				var view = CreateViewFromTag(parent, child, attrs);
				var lp = parent.GenerateLayoutParams(attrs);
				var group = view as ViewGroup;
				if (group != null) InflateChildren(child, group); else view.FinishInflate();
				parent.AddView(view, lp);
			}
			parent.FinishInflate();
			if (focus != null) focus.RequestFocus();
		}

		void Include(XElement include, ViewGroup parent)
		{
			var layout = (string)include.Attribute("layout");
			var root = Load(ResourceTable.Reference(layout, 0));
			// As with a root merge, Android skips the parent's onFinishInflate here; this stub
			// calls it in InflateChildren, and again when the enclosing InflateChildren finishes
			// the parent.
			if (root.Name.LocalName == "merge") { InflateChildren(root, parent); return; }
			var attrs = new XmlAttributeSet(root);
			var view = CreateViewFromTag(parent, root, attrs);
			var includeAttrs = new XmlAttributeSet(include);
			var lp = includeAttrs.Android("layout_width") != null && includeAttrs.Android("layout_height") != null ? parent.GenerateLayoutParams(includeAttrs) : parent.GenerateLayoutParams(attrs);
			var group = view as ViewGroup;
			if (group != null) InflateChildren(root, group); else view.FinishInflate();
			var includeId = includeAttrs.Android("id");
			if (includeId != null) view.Id = ResourceTable.Reference(includeId, View.NoId);
			var visibility = includeAttrs.Android("visibility");
			if (visibility != null) view.Visibility = visibility == "gone" ? ViewStates.Gone : visibility == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
			parent.AddView(view, lp);
		}

		View CreateViewFromTag(View parent, XElement element, IAttributeSet attrs)
		{
			var name = element.Name.LocalName;
			if (name == "view") name = (string)element.Attribute("class");
			try
			{
				View view = null;
				if (Factory2 != null) view = Factory2.OnCreateView(parent, name, Context, attrs);
				if (view == null && Factory != null) view = Factory.OnCreateView(name, Context, attrs);
				if (view == null) view = CreateView(name, null, attrs);
				return view;
			}
			catch (Exception e)
			{
				var line = ((System.Xml.IXmlLineInfo)element).LineNumber;
				throw new InflateException("Layout file line #" + line + ": Error inflating class " + name + ": " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException.Message : e.Message), e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
			}
		}

		// Builds a view of the tag's type with its (Context, IAttributeSet) constructor, else its (Context) one.
		public View CreateView(string name, string prefix, IAttributeSet attrs)
		{
			var type = ResolveViewType((prefix ?? "") + name);
			if (type == null) throw new InflateException("Class not found: " + name);
			var ctor = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Context), typeof(IAttributeSet) }, null);
			if (ctor != null) return (View)ctor.Invoke(new object[] { Context, attrs });
			// Android requires the (Context, AttributeSet) constructor; this fallback to a
			// (Context) one, and the use of non-public constructors, are this stub's own.
			ctor = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Context) }, null);
			if (ctor == null) throw new InflateException(type.FullName + " has no (Context, IAttributeSet) or (Context) constructor");
			return (View)ctor.Invoke(new object[] { Context });
		}

		// The view type of a layout tag: a plain name in Android.Widget/Views/Webkit, a full name (any letter case, "com.google." dropped), else a unique View type of that simple name.
		public static Type ResolveViewType(string tag)
		{
			lock (types)
			{
				Type found;
				if (types.TryGetValue(tag, out found)) return found;
				var views = System.Runtime.Loader.AssemblyLoadContext.GetLoadContext(typeof(LayoutInflater).Assembly).Assemblies.ToArray().Where(a => !a.IsDynamic).SelectMany(SafeTypes).Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract).ToList();
				if (!tag.Contains("."))
					found = prefixes.Select(p => typeof(View).Assembly.GetType(p + tag)).FirstOrDefault(t => t != null);
				if (found == null)
				{
					var full = tag.StartsWith("com.google.", StringComparison.OrdinalIgnoreCase) ? tag.Substring(11) : tag;
					found = views.FirstOrDefault(t => string.Equals(t.FullName, full, StringComparison.OrdinalIgnoreCase));
				}
				if (found == null)
				{
					var simple = tag.Substring(tag.LastIndexOf('.') + 1);
					var matches = views.Where(t => t.Name == simple).ToList();
					if (matches.Count == 1) found = matches[0];
				}
				if (found != null) types[tag] = found;
				return found;
			}
		}

		static IEnumerable<Type> SafeTypes(Assembly a)
		{
			try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
		}
	}
}
