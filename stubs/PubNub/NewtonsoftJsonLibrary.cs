// Stand-in for the PubNub Unity SDK (PubNubAPI): the default IJsonLibrary, handed on to Newtonsoft.Json.
// Parsed JSON comes back as plain .NET values (Dictionary<string, object>, List<object>, long, double,
// bool, string, null), as the SDK's own serializer returns them.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PubNubAPI
{
    public class NewtonsoftJsonLibrary : IJsonLibrary
    {
        public bool IsArrayCompatible(string jsonString)
        {
            return jsonString != null && jsonString.TrimStart().StartsWith("[");
        }

        public bool IsDictionaryCompatible(string jsonString)
        {
            return jsonString != null && jsonString.TrimStart().StartsWith("{");
        }

        public string SerializeToJsonString(object objectToSerialize)
        {
            return JsonConvert.SerializeObject(objectToSerialize);
        }

        public List<object> DeserializeToListOfObject(string jsonString)
        {
            return ToPlain(Parse(jsonString)) as List<object>;
        }

        public object DeserializeToObject(string jsonString)
        {
            return ToPlain(Parse(jsonString));
        }

        public Dictionary<string, object> DeserializeToDictionaryOfObject(string jsonString)
        {
            return ToPlain(Parse(jsonString)) as Dictionary<string, object>;
        }

        /// <summary>
        /// A deep copy of a value through JSON, so receivers never share objects with the sender.
        /// </summary>
        internal object RoundTrip(object value)
        {
            if (value == null)
            {
                return null;
            }
            return DeserializeToObject(SerializeToJsonString(value));
        }

        private static JToken Parse(string jsonString)
        {
            // Date-like strings stay strings, as they were sent.
            using (var reader = new JsonTextReader(new System.IO.StringReader(jsonString)) { DateParseHandling = DateParseHandling.None })
            {
                return JToken.ReadFrom(reader);
            }
        }

        private static object ToPlain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (var prop in ((JObject)token).Properties())
                    {
                        dict[prop.Name] = ToPlain(prop.Value);
                    }
                    return dict;
                case JTokenType.Array:
                    var list = new List<object>();
                    foreach (var item in (JArray)token)
                    {
                        list.Add(ToPlain(item));
                    }
                    return list;
                case JTokenType.Integer:
                    return token.Value<long>();
                case JTokenType.Float:
                    return token.Value<double>();
                case JTokenType.Boolean:
                    return token.Value<bool>();
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return token.ToString();
            }
        }
    }
}
