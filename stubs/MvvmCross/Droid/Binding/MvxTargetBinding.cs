// Stand-in for MvvmCross 3 (binding, platform-neutral): target bindings. A target binding sets one value on a view
// (SetValue) and, for two-way bindings, reports the view's changes (ValueChanged). MvxConvertingTargetBinding sets on
// the UI thread and ignores the view's own echo while it sets. MvxPropertyInfoTargetBinding sets a property (or a
// one-argument SetXxx method) and reports the property through a change event; MvxEventNameTargetBinding runs a
// bound ICommand when the target raises the named event.
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.Binding.Attributes;

namespace Cirrious.MvvmCross.Binding.Bindings.Target
{
	public class MvxTargetChangedEventArgs : EventArgs
	{
		public MvxTargetChangedEventArgs(object value)
		{
			Value = value;
		}

		public object Value { get; private set; }
	}

	public interface IMvxTargetBinding : IDisposable
	{
		Type TargetType { get; }
		MvxBindingMode DefaultMode { get; }
		void SetValue(object value);
		void SubscribeToEvents();
		event EventHandler<MvxTargetChangedEventArgs> ValueChanged;
	}

	public abstract class MvxTargetBinding : IMvxTargetBinding
	{
		private readonly WeakReference target;

		protected MvxTargetBinding(object target)
		{
			this.target = new WeakReference(target);
		}

		protected object Target
		{
			get { return target.Target; }
		}

		public abstract Type TargetType { get; }

		public virtual MvxBindingMode DefaultMode
		{
			get { return MvxBindingMode.OneWay; }
		}

		public event EventHandler<MvxTargetChangedEventArgs> ValueChanged;

		public abstract void SetValue(object value);

		public virtual void SubscribeToEvents()
		{
		}

		protected virtual void FireValueChanged(object newValue)
		{
			var handler = ValueChanged;
			if (handler != null)
				handler(this, new MvxTargetChangedEventArgs(newValue));
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool isDisposing)
		{
		}
	}

	public abstract class MvxConvertingTargetBinding : MvxTargetBinding
	{
		private bool isUpdatingTarget;

		protected MvxConvertingTargetBinding(object target)
			: base(target)
		{
		}

		public override void SetValue(object value)
		{
			IMvxMainThreadDispatcher dispatcher;
			if (Mvx.TryResolve(out dispatcher))
				dispatcher.RequestMainThreadAction(() => SetValueNow(value));
			else
				SetValueNow(value);
		}

		private void SetValueNow(object value)
		{
			var target = Target;
			if (target == null)
				return;
			isUpdatingTarget = true;
			try
			{
				SetValueImpl(target, value);
			}
			finally
			{
				isUpdatingTarget = false;
			}
		}

		protected abstract void SetValueImpl(object target, object value);

		protected override void FireValueChanged(object newValue)
		{
			if (!isUpdatingTarget)
				base.FireValueChanged(newValue);
		}
	}

	public class MvxPropertyInfoTargetBinding : MvxConvertingTargetBinding
	{
		private readonly PropertyInfo property;
		private readonly MethodInfo[] setters;
		private readonly EventInfo changedEvent;
		private Delegate handler;

		// changedEventName null: the event "<Property>Changed", if the target has one, reports changes.
		public MvxPropertyInfoTargetBinding(object target, PropertyInfo property, string changedEventName = null)
			: base(target)
		{
			this.property = property;
			changedEvent = MvxReflection.FindEvent(target.GetType(), changedEventName ?? property.Name + "Changed");
		}

		// Overloads of a one-argument setter method: the one that takes the value is called.
		public MvxPropertyInfoTargetBinding(object target, MethodInfo[] setters)
			: base(target)
		{
			this.setters = setters;
		}

		public override Type TargetType
		{
			get { return property != null ? property.PropertyType : setters.Length == 1 ? setters[0].GetParameters()[0].ParameterType : typeof(object); }
		}

		public override MvxBindingMode DefaultMode
		{
			get { return changedEvent != null && property.CanRead ? MvxBindingMode.TwoWay : MvxBindingMode.OneWay; }
		}

		protected override void SetValueImpl(object target, object value)
		{
			if (setters != null)
			{
				var setter = setters.FirstOrDefault(m => value == null ? !m.GetParameters()[0].ParameterType.IsValueType : m.GetParameters()[0].ParameterType.IsInstanceOfType(value)) ?? setters[0];
				setter.Invoke(target, new[] { MvxValueCoercion.To(value, setter.GetParameters()[0].ParameterType) });
				return;
			}
			// An unchanged value or string is not set again; an object (a list raised again after a change) is.
			if (property.CanRead && (value == null || value is string || value.GetType().IsValueType) && Equals(CurrentValue(target), value))
				return;
			property.SetValue(target, value);
		}

		// The target's value, or this binding (equal to no value) when the getter throws, e.g. before a first set.
		private object CurrentValue(object target)
		{
			try
			{
				return property.GetValue(target);
			}
			catch (TargetInvocationException)
			{
				return this;
			}
		}

		public override void SubscribeToEvents()
		{
			var target = Target;
			if (target == null || changedEvent == null || handler != null || !property.CanRead)
				return;
			handler = MvxReflection.CreateHandler(changedEvent, () => FireValueChanged(property.GetValue(Target)));
			changedEvent.AddEventHandler(target, handler);
		}

		protected override void Dispose(bool isDisposing)
		{
			var target = Target;
			if (isDisposing && target != null)
			{
				if (handler != null)
					changedEvent.RemoveEventHandler(target, handler);
				handler = null;
				if (property != null && property.CanWrite && property.GetCustomAttributes(typeof(MvxSetToNullAfterBindingAttribute), true).Any())
					property.SetValue(target, null);
			}
			base.Dispose(isDisposing);
		}
	}

	public class MvxEventNameTargetBinding : MvxTargetBinding
	{
		private readonly EventInfo targetEvent;
		private readonly Delegate handler;
		private ICommand command;

		public MvxEventNameTargetBinding(object target, EventInfo targetEvent)
			: base(target)
		{
			this.targetEvent = targetEvent;
			handler = MvxReflection.CreateHandler(targetEvent, Raised);
			targetEvent.AddEventHandler(target, handler);
		}

		public override Type TargetType
		{
			get { return typeof(ICommand); }
		}

		public override void SetValue(object value)
		{
			command = value as ICommand;
		}

		private void Raised()
		{
			if (command != null && command.CanExecute(null))
				command.Execute(null);
		}

		protected override void Dispose(bool isDisposing)
		{
			var target = Target;
			if (isDisposing && target != null)
				targetEvent.RemoveEventHandler(target, handler);
			base.Dispose(isDisposing);
		}
	}

	public static class MvxReflection
	{
		// The most derived public instance property of that name (views hide base properties with `new`).
		public static PropertyInfo FindProperty(Type type, string name)
		{
			for (var t = type; t != null; t = t.BaseType)
			{
				var property = t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
					.FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);
				if (property != null)
					return property;
			}
			return null;
		}

		public static EventInfo FindEvent(Type type, string name)
		{
			for (var t = type; t != null; t = t.BaseType)
			{
				var info = t.GetEvent(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				if (info != null)
					return info;
			}
			return null;
		}

		// A delegate of the event's handler type (sender, args) that calls action.
		public static Delegate CreateHandler(EventInfo info, Action action)
		{
			var invoke = info.EventHandlerType.GetMethod("Invoke");
			var parameters = invoke.GetParameters().Select(p => System.Linq.Expressions.Expression.Parameter(p.ParameterType, p.Name)).ToArray();
			var body = System.Linq.Expressions.Expression.Invoke(System.Linq.Expressions.Expression.Constant(action));
			return System.Linq.Expressions.Expression.Lambda(info.EventHandlerType, body, parameters).Compile();
		}

		public static void Trace(string format, params object[] args)
		{
			MvxTrace.Error("Binding: " + format, args);
		}
	}
}
