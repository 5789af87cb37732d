// Stand-in for MvvmCross 3 (binding, platform-neutral): value converters found by name, the binding of one target to
// one source path (converter, converter parameter, mode, fallback value; a path that can't be read, such as a getter
// that throws, gives the target the fallback or its type's default), and the binding context that holds the data
// context of a view tree and its bindings. Binding faults are traced, never thrown at the view.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Converters;
using Cirrious.MvvmCross.Binding.Bindings.Source;
using Cirrious.MvvmCross.Binding.Bindings.Target;
using Cirrious.MvvmCross.Binding.Bindings.Target.Construction;

namespace Cirrious.MvvmCross.Binding.Binders
{
	public interface IMvxValueConverterLookup
	{
		IMvxValueConverter Find(string converterName);
	}

	public interface IMvxValueConverterRegistry
	{
		void AddOrOverwrite(string name, IMvxValueConverter converter);
	}

	public class MvxValueConverterRegistry : IMvxValueConverterLookup, IMvxValueConverterRegistry
	{
		private readonly Dictionary<string, IMvxValueConverter> converters = new Dictionary<string, IMvxValueConverter>();

		public IMvxValueConverter Find(string converterName)
		{
			IMvxValueConverter converter;
			lock (converters)
				converters.TryGetValue(converterName, out converter);
			return converter;
		}

		public void AddOrOverwrite(string name, IMvxValueConverter converter)
		{
			lock (converters)
				converters[name] = converter;
		}

		// Registers each public IMvxValueConverter field of a new holder instance under the field name, and also
		// without a "ValueConverter"/"Converter" suffix where that name is still free.
		public void Fill(Type holderType)
		{
			var holder = Activator.CreateInstance(holderType);
			foreach (var field in holderType.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static))
			{
				var converter = field.GetValue(field.IsStatic ? null : holder) as IMvxValueConverter;
				if (converter == null)
					continue;
				AddOrOverwrite(field.Name, converter);
				foreach (var suffix in new[] { "ValueConverter", "Converter" })
					if (field.Name.EndsWith(suffix) && field.Name.Length > suffix.Length && Find(field.Name.Substring(0, field.Name.Length - suffix.Length)) == null)
						AddOrOverwrite(field.Name.Substring(0, field.Name.Length - suffix.Length), converter);
			}
		}
	}
}

namespace Cirrious.MvvmCross.Binding.Bindings
{
	public interface IMvxUpdateableBinding : IDisposable
	{
		object DataContext { get; set; }
	}

	public class MvxFullBinding : IMvxUpdateableBinding
	{
		private readonly MvxBindingDescription description;
		private readonly IMvxTargetBinding targetBinding;
		private readonly IMvxValueConverter converter;
		private readonly MvxBindingMode mode;
		private MvxSourcePathObserver source;
		private object dataContext;
		private bool isUpdatingSource;

		public MvxFullBinding(object target, MvxBindingDescription description)
		{
			this.description = description;
			IMvxTargetBindingFactory factory;
			if (Mvx.TryResolve(out factory))
				targetBinding = factory.CreateBinding(target, description.TargetName);
			if (targetBinding == null)
				MvxReflection.Trace("no target '{0}' on {1}", description.TargetName, target.GetType().Name);
			converter = FindConverter(description.Converter);
			mode = description.Mode != MvxBindingMode.Default ? description.Mode : targetBinding != null ? targetBinding.DefaultMode : MvxBindingMode.OneWay;
			if (targetBinding != null && (mode == MvxBindingMode.TwoWay || mode == MvxBindingMode.OneWayToSource))
			{
				targetBinding.ValueChanged += OnTargetValueChanged;
				targetBinding.SubscribeToEvents();
			}
		}

		public object DataContext
		{
			get { return dataContext; }
			set
			{
				dataContext = value;
				if (source != null)
				{
					source.Changed -= OnSourceChanged;
					source.Dispose();
				}
				source = new MvxSourcePathObserver(value, description.SourcePath);
				if (mode != MvxBindingMode.OneWayToSource)
					UpdateTarget();
				if (mode == MvxBindingMode.TwoWay || mode == MvxBindingMode.OneWay)
					source.Changed += OnSourceChanged;
			}
		}

		private void OnSourceChanged(object sender, EventArgs e)
		{
			if (!isUpdatingSource)
				UpdateTarget();
		}

		private void UpdateTarget()
		{
			if (targetBinding == null)
				return;
			try
			{
				object value;
				var found = source.TryGetValue(out value);
				if (found && converter != null)
					value = converter.Convert(value, targetBinding.TargetType, description.ConverterParameter, CultureInfo.CurrentUICulture);
				if ((!found || value == null) && description.HasFallbackValue)
					value = description.FallbackValue;
				else if (!found)
					value = null;
				targetBinding.SetValue(MvxValueCoercion.To(value, targetBinding.TargetType));
			}
			catch (Exception exception)
			{
				MvxReflection.Trace("setting '{0}' from '{1}' failed: {2}", description.TargetName, description.SourcePath, exception.InnerException ?? exception);
			}
		}

		private void OnTargetValueChanged(object sender, MvxTargetChangedEventArgs e)
		{
			if (source == null)
				return;
			isUpdatingSource = true;
			try
			{
				var value = e.Value;
				if (converter != null)
					value = converter.ConvertBack(value, source.ValueType, description.ConverterParameter, CultureInfo.CurrentUICulture);
				source.SetValue(value);
			}
			catch (Exception exception)
			{
				MvxReflection.Trace("setting '{0}' from '{1}' failed: {2}", description.SourcePath, description.TargetName, exception.InnerException ?? exception);
			}
			finally
			{
				isUpdatingSource = false;
			}
		}

		public void Dispose()
		{
			if (source != null)
			{
				source.Changed -= OnSourceChanged;
				source.Dispose();
			}
			if (targetBinding != null)
			{
				targetBinding.ValueChanged -= OnTargetValueChanged;
				targetBinding.Dispose();
			}
		}

		private static IMvxValueConverter FindConverter(string name)
		{
			Binders.IMvxValueConverterLookup lookup;
			if (string.IsNullOrEmpty(name) || !Mvx.TryResolve(out lookup))
				return null;
			var converter = lookup.Find(name);
			if (converter == null)
				MvxReflection.Trace("no converter named '{0}'", name);
			return converter;
		}
	}
}

namespace Cirrious.MvvmCross.Binding.BindingContext
{
	using Cirrious.MvvmCross.Binding.Bindings;

	/// <summary>
	/// Unlike MvvmCross, whose binding context also offers DelayBind and clearing the bindings of
	/// one target, this stub's context can only register bindings and clear all of them at once.
	/// </summary>
	public interface IMvxBindingContext
	{
		object DataContext { get; set; }
		event EventHandler DataContextChanged;
		void RegisterBinding(object target, IMvxUpdateableBinding binding);
		void ClearAllBindings();
	}

	public interface IMvxBindingContextOwner
	{
		IMvxBindingContext BindingContext { get; set; }
	}

	public class MvxBindingContext : IMvxBindingContext
	{
		private readonly List<KeyValuePair<object, IMvxUpdateableBinding>> bindings = new List<KeyValuePair<object, IMvxUpdateableBinding>>();
		private object dataContext;

		public MvxBindingContext(object dataContext = null)
		{
			this.dataContext = dataContext;
		}

		public event EventHandler DataContextChanged;

		public object DataContext
		{
			get { return dataContext; }
			set
			{
				if (ReferenceEquals(dataContext, value))
					return;
				dataContext = value;
				foreach (var binding in bindings.ToArray())
					binding.Value.DataContext = value;
				var handler = DataContextChanged;
				if (handler != null)
					handler(this, EventArgs.Empty);
			}
		}

		public void RegisterBinding(object target, IMvxUpdateableBinding binding)
		{
			bindings.Add(new KeyValuePair<object, IMvxUpdateableBinding>(target, binding));
			binding.DataContext = dataContext;
		}

		public void ClearAllBindings()
		{
			foreach (var binding in bindings.ToArray())
				binding.Value.Dispose();
			bindings.Clear();
		}
	}
}
