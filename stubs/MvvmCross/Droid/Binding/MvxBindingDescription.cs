// Stand-in for MvvmCross 3 (binding, platform-neutral): binding modes, the attribute that nulls a target property when
// its binding is cleared, and the reader of MvxBind texts: "Target Source.Path, Converter=Name, ConverterParameter=x,
// Mode=TwoWay, FallbackValue=y; Target2 Path2". Values may be quoted with ' or "; numbers and true/false are typed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Cirrious.MvvmCross.Binding
{
	public enum MvxBindingMode
	{
		Default,
		TwoWay,
		OneWay,
		OneTime,
		OneWayToSource
	}

	public class MvxBindingDescription
	{
		public string TargetName { get; set; }
		public string SourcePath { get; set; }
		public string Converter { get; set; }
		public object ConverterParameter { get; set; }
		public object FallbackValue { get; set; }
		public bool HasFallbackValue { get; set; }
		public MvxBindingMode Mode { get; set; }

		public static IList<MvxBindingDescription> Parse(string text)
		{
			var result = new List<MvxBindingDescription>();
			foreach (var part in Split(text ?? "", ';'))
			{
				if (part.Trim().Length == 0)
					continue;
				var items = Split(part, ',');
				var head = items[0].Trim();
				var space = head.IndexOfAny(new[] { ' ', '\t', '\r', '\n' });
				var description = new MvxBindingDescription
				{
					TargetName = space < 0 ? head : head.Substring(0, space),
					SourcePath = space < 0 ? "" : Unquote(head.Substring(space + 1).Trim()) as string ?? ""
				};
				for (var i = 1; i < items.Count; i++)
				{
					var item = items[i];
					var equals = item.IndexOf('=');
					if (equals < 0)
						throw new FormatException("Expected Key=Value in binding '" + part.Trim() + "'");
					var key = item.Substring(0, equals).Trim();
					var value = Unquote(item.Substring(equals + 1).Trim());
					switch (key)
					{
						case "Path":
							description.SourcePath = Convert.ToString(value, CultureInfo.InvariantCulture);
							break;
						case "Converter":
							description.Converter = Convert.ToString(value, CultureInfo.InvariantCulture);
							break;
						case "ConverterParameter":
							description.ConverterParameter = value;
							break;
						case "FallbackValue":
							description.FallbackValue = value;
							description.HasFallbackValue = true;
							break;
						case "Mode":
							description.Mode = (MvxBindingMode)Enum.Parse(typeof(MvxBindingMode), Convert.ToString(value, CultureInfo.InvariantCulture), true);
							break;
						default:
							throw new FormatException("Unknown binding key '" + key + "' in '" + part.Trim() + "'");
					}
				}
				result.Add(description);
			}
			return result;
		}

		// Splits at the separator outside quotes, brackets and parentheses.
		private static List<string> Split(string text, char separator)
		{
			var parts = new List<string>();
			var current = new StringBuilder();
			char quote = '\0';
			var depth = 0;
			foreach (var c in text)
			{
				if (quote != '\0')
				{
					if (c == quote)
						quote = '\0';
				}
				else if (c == '\'' || c == '"')
					quote = c;
				else if (c == '(' || c == '[')
					depth++;
				else if (c == ')' || c == ']')
					depth--;
				else if (c == separator && depth == 0)
				{
					parts.Add(current.ToString());
					current.Clear();
					continue;
				}
				current.Append(c);
			}
			parts.Add(current.ToString());
			return parts;
		}

		private static object Unquote(string value)
		{
			if (value.Length >= 2 && (value[0] == '\'' || value[0] == '"') && value[value.Length - 1] == value[0])
				return value.Substring(1, value.Length - 2);
			if (value == "null")
				return null;
			bool flag;
			if (bool.TryParse(value, out flag))
				return flag;
			long integer;
			if (long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out integer))
				return integer >= int.MinValue && integer <= int.MaxValue ? (object)(int)integer : integer;
			double real;
			if (value.Length > 0 && (char.IsDigit(value[0]) || value[0] == '-') && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out real))
				return real;
			return value;
		}
	}

	// Turns a value into the given type where it can: enums from names or numbers, IConvertible values, ToString for
	// string targets; null gives default(T) for value types. Other values are returned unchanged.
	public static class MvxValueCoercion
	{
		public static object To(object value, Type type)
		{
			if (type == null || type == typeof(object))
				return value;
			if (value == null)
				return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
			if (type.IsInstanceOfType(value))
				return value;
			if (type == typeof(string))
				return Convert.ToString(value, CultureInfo.InvariantCulture);
			var underlying = Nullable.GetUnderlyingType(type) ?? type;
			try
			{
				if (underlying.IsEnum)
					return value is string ? Enum.Parse(underlying, (string)value, true) : Enum.ToObject(underlying, value);
				if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(underlying))
					return Convert.ChangeType(value, underlying, CultureInfo.InvariantCulture);
			}
			catch (Exception exception) when (exception is FormatException || exception is InvalidCastException || exception is OverflowException || exception is ArgumentException)
			{
			}
			return value;
		}
	}
}

namespace Cirrious.MvvmCross.Binding.Attributes
{
	// On a target property: when its binding is cleared, the property is set to null.
	[AttributeUsage(AttributeTargets.Property)]
	public class MvxSetToNullAfterBindingAttribute : Attribute
	{
	}
}

namespace Cirrious.MvvmCross.Binding.ExtensionMethods
{
	public static class MvxEnumerableExtensions
	{
		public static int Count(this IEnumerable source)
		{
			var collection = source as ICollection;
			if (collection != null)
				return collection.Count;
			var count = 0;
			foreach (var item in source)
				count++;
			return count;
		}

		public static object ElementAt(this IEnumerable source, int position)
		{
			var list = source as IList;
			if (list != null)
				return list[position];
			foreach (var item in source)
				if (position-- == 0)
					return item;
			throw new ArgumentOutOfRangeException("position");
		}
	}
}
