// Stand-in for MvvmCross 3 (Droid binding): the base of Android target bindings (the app derives its own), the
// default Android targets (Click runs an ICommand and follow its CanExecute in Enabled; Visible/Hidden take
// a bool; Checked/Rating report the user's changes) and the binding set-up that setup runs.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Input;
using Android.Views;
using Android.Widget;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Binding.Binders;
using Cirrious.MvvmCross.Binding.Bindings.Target;
using Cirrious.MvvmCross.Binding.Bindings.Target.Construction;
using Cirrious.MvvmCross.Binding.Droid.Binders;
using Cirrious.MvvmCross.Binding.Droid.ResourceHelpers;

namespace Cirrious.MvvmCross.Binding.Droid.Target
{
	public abstract class MvxAndroidTargetBinding : MvxConvertingTargetBinding
	{
		protected MvxAndroidTargetBinding(object target)
			: base(target)
		{
		}
	}

	public class MvxViewClickBinding : MvxAndroidTargetBinding
	{
		private ICommand command;

		public MvxViewClickBinding(View view)
			: base(view)
		{
			view.Click += OnClick;
		}

		public override Type TargetType
		{
			get { return typeof(ICommand); }
		}

		protected override void SetValueImpl(object target, object value)
		{
			if (command != null)
				command.CanExecuteChanged -= OnCanExecuteChanged;
			command = value as ICommand;
			if (command != null)
				command.CanExecuteChanged += OnCanExecuteChanged;
			OnCanExecuteChanged(null, EventArgs.Empty);
		}

		private void OnCanExecuteChanged(object sender, EventArgs e)
		{
			var view = Target as View;
			if (view != null)
				view.Enabled = command == null || command.CanExecute(null);
		}

		private void OnClick(object sender, EventArgs e)
		{
			if (command != null && command.CanExecute(null))
				command.Execute(null);
		}

		protected override void Dispose(bool isDisposing)
		{
			var view = Target as View;
			if (isDisposing && view != null)
				view.Click -= OnClick;
			if (isDisposing && command != null)
				command.CanExecuteChanged -= OnCanExecuteChanged;
			base.Dispose(isDisposing);
		}
	}

	public class MvxViewVisibleBinding : MvxAndroidTargetBinding
	{
		private readonly bool hidden;

		public MvxViewVisibleBinding(View view, bool hidden = false)
			: base(view)
		{
			this.hidden = hidden;
		}

		public override Type TargetType
		{
			get { return typeof(bool); }
		}

		protected override void SetValueImpl(object target, object value)
		{
			((View)target).Visibility = (value is bool && (bool)value) != hidden ? ViewStates.Visible : ViewStates.Gone;
		}
	}
}

namespace Cirrious.MvvmCross.Binding.Droid
{
	using Cirrious.MvvmCross.Binding.Droid.Target;

	// Registers the binding services: converters, target factories (defaults, then the app's), the binding resources.
	public class MvxAndroidBindingBuilder
	{
		/// <summary>
		/// Unlike MvvmCross, where the Android binding builder takes its fill actions in its
		/// constructor and DoRegistration takes no arguments, this stub's DoRegistration receives
		/// the converter holders, view assemblies and target-factory filler directly, and it calls
		/// fillTargetFactories without a null check.
		/// </summary>
		public virtual void DoRegistration(IEnumerable<Type> valueConverterHolders, IEnumerable<Assembly> viewAssemblies, Action<IMvxTargetBindingFactoryRegistry> fillTargetFactories)
		{
			var converters = new MvxValueConverterRegistry();
			foreach (var holder in valueConverterHolders ?? new Type[0])
				converters.Fill(holder);
			Mvx.RegisterSingleton<IMvxValueConverterLookup>(converters);
			Mvx.RegisterSingleton<IMvxValueConverterRegistry>(converters);

			var registry = new MvxTargetBindingFactoryRegistry();
			fillTargetFactories(registry);
			Mvx.RegisterSingleton<IMvxTargetBindingFactoryRegistry>(registry);
			Mvx.RegisterSingleton<IMvxTargetBindingFactory>(registry);

			MvxViewTypeResolver.AddAssemblies(viewAssemblies ?? new Assembly[0]);
			Mvx.RegisterSingleton<IMvxAndroidBindingResource>(new MvxAndroidBindingResource());
		}

		/// <summary>
		/// This stub registers only these five default targets, while the MvvmCross Android builder
		/// registers many more.
		/// </summary>
		public static void FillDefaultTargetFactories(IMvxTargetBindingFactoryRegistry registry)
		{
			registry.RegisterFactory(new MvxCustomBindingFactory<View>("Click", view => new MvxViewClickBinding(view)));
			registry.RegisterFactory(new MvxCustomBindingFactory<View>("Visible", view => new MvxViewVisibleBinding(view)));
			registry.RegisterFactory(new MvxCustomBindingFactory<View>("Hidden", view => new MvxViewVisibleBinding(view, true)));
			registry.RegisterFactory(new MvxCustomBindingFactory<CompoundButton>("Checked", view => PropertyWithEvent(view, "Checked", "CheckedChange")));
			registry.RegisterFactory(new MvxCustomBindingFactory<RatingBar>("Rating", view => PropertyWithEvent(view, "Rating", "RatingBarChange")));
		}

		private static IMvxTargetBinding PropertyWithEvent(object view, string property, string changedEvent)
		{
			return new MvxPropertyInfoTargetBinding(view, MvxReflection.FindProperty(view.GetType(), property), changedEvent);
		}
	}
}
