// Stand-in for MiniJSON, which cannot run here: Deserialize hands the text on to System.Text.Json and answers objects as Dictionary<string, object>, arrays as List<object>, whole numbers as long, other numbers as double, strings, bools and null.
using System.Collections.Generic;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			using (JsonDocument doc = JsonDocument.Parse(json))
			{
				return ToObject(doc.RootElement);
			}
		}

		static object ToObject(JsonElement e)
		{
			switch (e.ValueKind)
			{
			case JsonValueKind.Object:
				var dic = new Dictionary<string, object>();
				foreach (JsonProperty p in e.EnumerateObject())
				{
					dic[p.Name] = ToObject(p.Value);
				}
				return dic;
			case JsonValueKind.Array:
				var list = new List<object>();
				foreach (JsonElement item in e.EnumerateArray())
				{
					list.Add(ToObject(item));
				}
				return list;
			case JsonValueKind.String:
				return e.GetString();
			case JsonValueKind.Number:
				long l;
				return e.TryGetInt64(out l) ? l : (object)e.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
			}
		}
	}
}
