// Stand-in for MvvmCross 3 (Droid binding): the binding context of an Android view tree. BindingInflate inflates a
// layout through a clone of the layout inflater whose factory builds each view itself, reads its MvxBind attribute
// and binds it to this context's data context. Also the BindingInflate extension for binding-context owners.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Util;
using Android.Views;
using Cirrious.MvvmCross.Binding.Bindings;
using Cirrious.MvvmCross.Binding.Bindings.Target;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.Binders;
using Cirrious.MvvmCross.Binding.Droid.Views;

namespace Cirrious.MvvmCross.Binding.Droid.Views
{
	public interface IMvxLayoutInflater
	{
		LayoutInflater LayoutInflater { get; }
	}
}

namespace Cirrious.MvvmCross.Binding.Droid.BindingContext
{
	public interface IMvxAndroidBindingContext : IMvxBindingContext
	{
		IMvxLayoutInflater LayoutInflater { get; }
		View BindingInflate(int resourceId, ViewGroup viewGroup);
	}

	public class MvxAndroidBindingContext : MvxBindingContext, IMvxAndroidBindingContext
	{
		[ThreadStatic]
		private static Stack<IMvxAndroidBindingContext> inflating;

		public MvxAndroidBindingContext(Context droidContext, IMvxLayoutInflater layoutInflater, object source = null)
			: base(source)
		{
			DroidContext = droidContext;
			LayoutInflater = layoutInflater;
		}

		// The context whose layout is being inflated on this thread, if any (list adapters built during inflation use it).
		public static IMvxAndroidBindingContext Current
		{
			get { return inflating != null && inflating.Count > 0 ? inflating.Peek() : null; }
		}

		public Context DroidContext { get; set; }
		public IMvxLayoutInflater LayoutInflater { get; set; }

		public virtual View BindingInflate(int resourceId, ViewGroup viewGroup)
		{
			return BindingInflate(resourceId, viewGroup, viewGroup != null);
		}

		public View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot)
		{
			var source = LayoutInflater != null && LayoutInflater.LayoutInflater != null ? LayoutInflater.LayoutInflater : Android.Views.LayoutInflater.From(DroidContext);
			var inflater = source.CloneInContext(DroidContext ?? source.Context);
			inflater.Factory2 = new MvxBindingLayoutInflaterFactory(this);
			if (inflating == null)
				inflating = new Stack<IMvxAndroidBindingContext>();
			inflating.Push(this);
			try
			{
				return inflater.Inflate(resourceId, viewGroup, attachToRoot);
			}
			finally
			{
				inflating.Pop();
			}
		}
	}

	public static class MvxBindingContextOwnerExtensions
	{
		public static View BindingInflate(this IMvxBindingContextOwner owner, int resourceId, ViewGroup viewGroup)
		{
			return ((IMvxAndroidBindingContext)owner.BindingContext).BindingInflate(resourceId, viewGroup);
		}
	}
}

namespace Cirrious.MvvmCross.Binding.Droid.Binders
{
	using Cirrious.MvvmCross.Binding.Droid.BindingContext;

	// Builds the views of a layout (tag name -> type, (Context, IAttributeSet) constructor) and binds each view's MvxBind.
	public class MvxBindingLayoutInflaterFactory : LayoutInflater.IFactory2
	{
		private readonly IMvxBindingContext bindingContext;

		public MvxBindingLayoutInflaterFactory(IMvxBindingContext bindingContext)
		{
			this.bindingContext = bindingContext;
		}

		public View OnCreateView(string name, Context context, IAttributeSet attrs)
		{
			return OnCreateView(null, name, context, attrs);
		}

		public View OnCreateView(View parent, string name, Context context, IAttributeSet attrs)
		{
			var type = MvxViewTypeResolver.Resolve(name);
			if (type == null)
				return null;
			View view;
			try
			{
				var constructor = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
				view = constructor != null ? (View)constructor.Invoke(new object[] { context, attrs }) : (View)Activator.CreateInstance(type, context);
			}
			catch (TargetInvocationException exception)
			{
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
				throw;
			}
			Bind(view, attrs);
			return view;
		}

		private void Bind(View view, IAttributeSet attrs)
		{
			string text = null;
			for (var i = 0; attrs != null && i < attrs.AttributeCount; i++)
				if (attrs.GetAttributeName(i) == "MvxBind")
					text = attrs.GetAttributeValue(i);
			if (string.IsNullOrWhiteSpace(text))
				return;
			try
			{
				foreach (var description in MvxBindingDescription.Parse(text))
					bindingContext.RegisterBinding(view, new MvxFullBinding(view, description));
			}
			catch (FormatException exception)
			{
				MvxReflection.Trace("cannot read MvxBind '{0}' of {1}: {2}", text, view.GetType().Name, exception.Message);
			}
		}
	}

	// The view type of a layout tag: "Mvx.X" names the binding views; other names are looked up in the Android view
	// assemblies of setup (full name in any letter case, or a unique simple name), then as the device resolves them.
	public static class MvxViewTypeResolver
	{
		private static readonly Dictionary<string, Type> cache = new Dictionary<string, Type>();
		private static readonly List<Assembly> assemblies = new List<Assembly>();

		public static void AddAssemblies(IEnumerable<Assembly> viewAssemblies)
		{
			lock (cache)
				assemblies.AddRange(viewAssemblies.Where(a => a != null && !assemblies.Contains(a)));
		}

		public static Type Resolve(string tag)
		{
			lock (cache)
			{
				Type type;
				if (cache.TryGetValue(tag, out type))
					return type;
				if (tag.StartsWith("Mvx.", StringComparison.Ordinal))
					type = typeof(MvxListView).Assembly.GetType("Cirrious.MvvmCross.Binding.Droid.Views." + tag.Substring(4));
				if (type == null && tag.Contains("."))
				{
					var views = assemblies.SelectMany(a => a.GetTypes()).Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract).ToList();
					type = views.FirstOrDefault(t => string.Equals(t.FullName, tag, StringComparison.OrdinalIgnoreCase));
				}
				if (type == null)
					type = LayoutInflater.ResolveViewType(tag);
				if (type != null)
					cache[tag] = type;
				return type;
			}
		}
	}
}
