// Stand-in for MvvmCross 3 (binding, platform-neutral): the registry of target-binding factories that setup fills
// (FillTargetFactories). A binding "Name" on a target uses, in this order: the factory registered for the most derived
// type of the target with that name (the last registration of a pair wins), the target's property of that name, its
// event of that name (for commands), its one-argument method "SetName".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Cirrious.MvvmCross.Binding.Bindings.Target.Construction
{
	public interface IMvxPluginTargetBindingFactory
	{
		Type TargetType { get; }
		string TargetName { get; }
		IMvxTargetBinding CreateBinding(object target);
	}

	public interface IMvxTargetBindingFactoryRegistry
	{
		void RegisterFactory(IMvxPluginTargetBindingFactory factory);
	}

	public interface IMvxTargetBindingFactory
	{
		IMvxTargetBinding CreateBinding(object target, string targetName);
	}

	public class MvxCustomBindingFactory<TTarget> : IMvxPluginTargetBindingFactory
		where TTarget : class
	{
		private readonly Func<TTarget, IMvxTargetBinding> creator;

		public MvxCustomBindingFactory(string targetFakePropertyName, Func<TTarget, IMvxTargetBinding> targetBindingCreator)
		{
			TargetName = targetFakePropertyName;
			creator = targetBindingCreator;
		}

		public Type TargetType
		{
			get { return typeof(TTarget); }
		}

		public string TargetName { get; private set; }

		public IMvxTargetBinding CreateBinding(object target)
		{
			var typed = target as TTarget;
			return typed == null ? null : creator(typed);
		}
	}

	public class MvxTargetBindingFactoryRegistry : IMvxTargetBindingFactoryRegistry, IMvxTargetBindingFactory
	{
		private readonly Dictionary<string, IMvxPluginTargetBindingFactory> factories = new Dictionary<string, IMvxPluginTargetBindingFactory>();

		public void RegisterFactory(IMvxPluginTargetBindingFactory factory)
		{
			lock (factories)
				factories[Key(factory.TargetType, factory.TargetName)] = factory;
		}

		public IMvxTargetBinding CreateBinding(object target, string targetName)
		{
			if (target == null)
				return null;
			for (var type = target.GetType(); type != null; type = type.BaseType)
			{
				IMvxPluginTargetBindingFactory factory;
				lock (factories)
					factories.TryGetValue(Key(type, targetName), out factory);
				if (factory != null)
					return factory.CreateBinding(target);
			}
			var property = MvxReflection.FindProperty(target.GetType(), targetName);
			if (property != null && property.CanWrite)
				return new MvxPropertyInfoTargetBinding(target, property);
			var targetEvent = MvxReflection.FindEvent(target.GetType(), targetName);
			if (targetEvent != null)
				return new MvxEventNameTargetBinding(target, targetEvent);
			var setters = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
				.Where(m => m.Name == "Set" + targetName && m.GetParameters().Length == 1).ToArray();
			return setters.Length == 0 ? null : new MvxPropertyInfoTargetBinding(target, setters);
		}

		private static string Key(Type type, string name)
		{
			return type.FullName + "|" + name;
		}
	}
}
