// Stand-in for JsonFx (JsonFx.Json): reading and writing JSON, handed on to Newtonsoft.Json (public fields
// and properties of an object, as JsonFx serializes them).
using Newtonsoft.Json;

namespace JsonFx.Json
{
	public class JsonReader
	{
		public static T Deserialize<T>(string value)
		{
			return JsonConvert.DeserializeObject<T>(value);
		}
	}

	public class JsonWriter
	{
		public static string Serialize(object value)
		{
			return JsonConvert.SerializeObject(value);
		}
	}
}
