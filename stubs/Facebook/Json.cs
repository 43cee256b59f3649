// Stand-in for Facebook.MiniJSON, the JSON reader and writer shipped with the Facebook SDK (here over Json.NET).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Facebook.MiniJSON {
	public static class Json {
		/// <summary>Objects as Dictionary&lt;string, object&gt;, arrays as List&lt;object&gt;, whole numbers as long,
		/// other numbers as double; null for text that is not JSON.</summary>
		public static object Deserialize(string json) {
			if (json == null) {
				return null;
			}
			try {
				var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None };
				JToken token = JToken.ReadFrom(reader);
				return reader.Read() ? null : Plain(token);
			} catch (JsonException) {
				return null;
			}
		}

		static object Plain(JToken token) {
			switch (token.Type) {
				case JTokenType.Object:
					return ((JObject)token).Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
				case JTokenType.Array:
					return token.Select(Plain).ToList();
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
