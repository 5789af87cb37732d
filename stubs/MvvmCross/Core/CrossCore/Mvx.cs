// Stand-in for MvvmCross 3 (Cirrious.CrossCore.Mvx): the static IoC container the app calls.
// Registrations: singleton instance, lazy singleton (built once on first resolve), type (built on each resolve
// with constructor injection). The last registration for a type wins. TryResolve builds nothing unregistered.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cirrious.CrossCore.Exceptions;

namespace Cirrious.CrossCore
{
	public static class Mvx
	{
		private static readonly object Sync = new object();
		private static readonly Dictionary<Type, Func<object>> Resolvers = new Dictionary<Type, Func<object>>();

		public static T Resolve<T>() where T : class
		{
			return (T)Resolve(typeof(T));
		}

		public static object Resolve(Type type)
		{
			object result;
			if (!TryResolve(type, out result))
				throw new MvxException("Failed to resolve type " + type.FullName);
			return result;
		}

		public static bool TryResolve<T>(out T resolved) where T : class
		{
			object result;
			var ok = TryResolve(typeof(T), out result);
			resolved = ok ? (T)result : null;
			return ok;
		}

		public static bool TryResolve(Type type, out object resolved)
		{
			Func<object> resolver;
			lock (Sync)
				Resolvers.TryGetValue(type, out resolver);
			resolved = resolver == null ? null : resolver();
			return resolver != null;
		}

		public static bool CanResolve<T>() where T : class
		{
			return CanResolve(typeof(T));
		}

		public static bool CanResolve(Type type)
		{
			lock (Sync)
				return Resolvers.ContainsKey(type);
		}

		public static void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class
		{
			Register(typeof(TInterface), () => instance);
		}

		public static void RegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class
		{
			var lazy = new Lazy<TInterface>(constructor, true);
			Register(typeof(TInterface), () => lazy.Value);
		}

		public static void LazyConstructAndRegisterSingleton<TInterface, TType>()
			where TInterface : class
			where TType : class, TInterface
		{
			RegisterSingleton<TInterface>(() => IocConstruct<TType>());
		}

		public static void RegisterType<TFrom, TTo>()
			where TFrom : class
			where TTo : class, TFrom
		{
			Register(typeof(TFrom), () => IocConstruct(typeof(TTo)));
		}

		public static void RegisterType<TInterface>(Func<TInterface> constructor) where TInterface : class
		{
			Register(typeof(TInterface), () => constructor());
		}

		public static T IocConstruct<T>() where T : class
		{
			return (T)IocConstruct(typeof(T));
		}

		// Uses the public constructor with the most parameters that the container can all supply.
		public static object IocConstruct(Type type)
		{
			// Unlike MvvmCross 3, which takes the first public constructor and throws when any of
			// its parameters cannot be resolved, this stub tries constructors from most to fewest
			// parameters and fills unresolvable parameters from their declared default values.
			var constructors = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
				.OrderByDescending(c => c.GetParameters().Length);
			foreach (var constructor in constructors)
			{
				var parameters = constructor.GetParameters();
				if (!parameters.All(p => CanResolve(p.ParameterType) || p.HasDefaultValue))
					continue;
				var args = parameters.Select(p => CanResolve(p.ParameterType) ? Resolve(p.ParameterType) : p.DefaultValue).ToArray();
				return constructor.Invoke(args);
			}
			throw new MvxException("No constructor of " + type.FullName + " can be filled from the container");
		}

		private static void Register(Type type, Func<object> resolver)
		{
			lock (Sync)
				Resolvers[type] = resolver;
		}
	}
}
