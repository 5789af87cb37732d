using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Nortaren.ViewModels.Survey
{
    /// <summary>
    /// Reads a multilingual survey text into a language → text dictionary. The service sends an associative
    /// array when the text exists in several languages, a plain string when it exists in one (kept under an
    /// empty key), and an empty array when there is no text.
    /// </summary>
    public class DictionaryConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Dictionary<string, string>);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            var result = new Dictionary<string, string>();
            switch (token.Type)
            {
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                case JTokenType.Object:
                    foreach (var property in ((JObject)token).Properties())
                    {
                        result[property.Name] = property.Value.Type == JTokenType.Null ? null : property.Value.ToString();
                    }
                    break;
                case JTokenType.Array:
                    var items = (JArray)token;
                    for (int i = 0; i < items.Count; i++)
                    {
                        result[i.ToString()] = items[i].ToString();
                    }
                    break;
                default:
                    result[string.Empty] = token.ToString();
                    break;
            }
            return result;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }
    }
}
