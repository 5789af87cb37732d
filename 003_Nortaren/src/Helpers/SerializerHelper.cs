/*
 * Converts navigation parameter dictionaries to and from JSON strings. Dictionaries with object
 * values are first reduced to string values.
 */
using System.Collections.Generic;
using Cirrious.MvvmCross.Platform;
using Newtonsoft.Json;

namespace Nortaren.Helpers
{
	public static class SerializerHelper
	{
		public static string SerializeInitParamsToString(this IDictionary<string, object> dict)
		{
			// ToSimplePropertyDictionary yields a string-valued dictionary, so the call goes to
			// the string overload below and the JSON always holds string values.
			return dict.ToSimplePropertyDictionary().SerializeInitParamsToString();
		}

		public static string SerializeInitParamsToString(this IDictionary<string, string> dict)
		{
			return JsonConvert.SerializeObject(dict);
		}

		public static IDictionary<string, string> DeserializeToInitParams(this string paramsString)
		{
			return JsonConvert.DeserializeObject<IDictionary<string, string>>(paramsString);
		}
	}
}
