// Stand-in for MiniJSON: JSON read and written by Newtonsoft.Json, converted to MiniJSON's shapes
// (objects as Dictionary<string,object>, arrays as List<object>, integers as long, other numbers
// as double; Deserialize(null) gives null, text that is not JSON gives null).
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			try { return Convert(JToken.Parse(json)); }
			catch (JsonException) { return null; }
		}

		static object Convert(JToken t)
		{
			switch (t.Type)
			{
				case JTokenType.Object: return ((JObject)t).Properties().ToDictionary(p => p.Name, p => Convert(p.Value));
				case JTokenType.Array: return t.Select(Convert).ToList();
				case JTokenType.Integer: return t.Value<long>();
				case JTokenType.Float: return t.Value<double>();
				case JTokenType.Boolean: return t.Value<bool>();
				case JTokenType.Null: case JTokenType.Undefined: return null;
				default: return t.ToString();
			}
		}

		public static string Serialize(object obj) { return JsonConvert.SerializeObject(obj); }
	}
}
