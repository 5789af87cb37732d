// Stand-in for MvvmCross 3: calls a view model's public Init methods (base class first) with arguments read from
// string values by exact parameter name. A missing or unreadable value gives the parameter's default value, or
// default(T). Readable types: string, bool, numbers, enums (by name or number), Guid, DateTime, and their nullables.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Cirrious.CrossCore.Platform;

namespace Cirrious.MvvmCross.ViewModels
{
	internal static class MvxInitCaller
	{
		public static void CallInitMethods(object target, IDictionary<string, string> values)
		{
			var methods = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
				.Where(m => m.Name == "Init" && !m.IsGenericMethodDefinition)
				.OrderBy(m => Depth(m.DeclaringType))
				.ToList();
			foreach (var method in methods)
			{
				var args = method.GetParameters().Select(p => ReadArgument(p, values)).ToArray();
				try
				{
					method.Invoke(target, args);
				}
				catch (TargetInvocationException exception)
				{
					System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
				}
			}
		}

		private static int Depth(Type type)
		{
			var depth = 0;
			for (; type != null; type = type.BaseType)
				depth++;
			return depth;
		}

		private static object ReadArgument(ParameterInfo parameter, IDictionary<string, string> values)
		{
			var type = parameter.ParameterType;
			var fallback = parameter.HasDefaultValue && parameter.DefaultValue != null ? parameter.DefaultValue
				: type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
			string text;
			if (values == null || !values.TryGetValue(parameter.Name, out text) || text == null)
				return fallback;
			try
			{
				return ReadValue(text, type, fallback);
			}
			catch (Exception exception) when (exception is FormatException || exception is OverflowException || exception is ArgumentException || exception is InvalidCastException)
			{
				MvxTrace.Error("Init parameter {0}: cannot read '{1}' as {2}", parameter.Name, text, type.Name);
				return fallback;
			}
		}

		private static object ReadValue(string text, Type type, object fallback)
		{
			if (type == typeof(string) || type == typeof(object))
				return text;
			var underlying = Nullable.GetUnderlyingType(type);
			if (underlying != null)
			{
				if (text.Length == 0)
					return null;
				type = underlying;
			}
			if (type.IsEnum)
				return Enum.Parse(type, text, true);
			if (type == typeof(Guid))
				return Guid.Parse(text);
			if (type == typeof(DateTime))
				return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
			if (typeof(IConvertible).IsAssignableFrom(type))
				return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
			// Any other parameter type gets the fallback here, whereas MvvmCross fills a single
			// Init parameter of a non-simple type from the bundle's values, matching them to that
			// type's properties by name.
			return fallback;
		}
	}
}
