// Stand-in for MvvmCross 3: turns a parameter object into string values, as ShowViewModel does.
// null -> empty; IDictionary<string,string> -> returned as is; other dictionaries -> each value as a string;
// any other object -> its public readable instance properties as strings. Values are written with the
// invariant culture, so that Init parameters read them back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Cirrious.MvvmCross.Platform
{
	public static class MvxSimplePropertyDictionaryExtensionMethods
	{
		public static IDictionary<string, string> ToSimplePropertyDictionary(this object input)
		{
			if (input == null)
				return new Dictionary<string, string>();
			var strings = input as IDictionary<string, string>;
			if (strings != null)
				return strings;
			var result = new Dictionary<string, string>();
			var dictionary = input as IDictionary;
			var objects = input as IEnumerable<KeyValuePair<string, object>>;
			if (dictionary != null)
			{
				foreach (DictionaryEntry entry in dictionary)
					result[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = ToStringValue(entry.Value);
			}
			else if (objects != null)
			{
				foreach (var pair in objects)
					result[pair.Key] = ToStringValue(pair.Value);
			}
			else
			{
				foreach (var property in input.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
					result[property.Name] = ToStringValue(property.GetValue(input, null));
			}
			return result;
		}

		private static string ToStringValue(object value)
		{
			if (value is DateTime)
				return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
			return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
		}
	}
}
