// LitJson's JsonMapper: reads JSON text into a JsonData tree and writes one back, through System.Text.Json.
using System.Text.Json;

namespace LitJson
{
	public class JsonMapper
	{
		/// <summary>
		/// Comments in the input are skipped instead of rejected.
		/// </summary>
		static readonly JsonDocumentOptions mOptions = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip };

		public static JsonData ToObject(string json)
		{
			// Whitespace-only text gives an uninitialized JsonData instead of an error; a null
			// string throws here.
			if (json.Trim().Length == 0) {
				return new JsonData();
			}
			try {
				using (JsonDocument doc = JsonDocument.Parse(json, mOptions)) {
					JsonValueKind kind = doc.RootElement.ValueKind;
					// A scalar root such as 42 is rejected with LitJson's JsonException, and
					// syntax errors from System.Text.Json are rewrapped as that same type.
					if (kind != JsonValueKind.Object && kind != JsonValueKind.Array) {
						throw new JsonException("Input is not a JSON object or array", null);
					}
					return Read(doc.RootElement);
				}
			} catch (System.Text.Json.JsonException e) {
				throw new JsonException(e.Message, e);
			}
		}

		public static string ToJson(JsonData json)
		{
			return json == null ? "null" : json.ToJson();
		}

		static JsonData Read(JsonElement e)
		{
			switch (e.ValueKind) {
			case JsonValueKind.Object:
				JsonData obj = new JsonData();
				obj.SetJsonType(JsonType.Object);
				foreach (JsonProperty p in e.EnumerateObject()) {
					obj[p.Name] = Read(p.Value);
				}
				return obj;
			case JsonValueKind.Array:
				JsonData arr = new JsonData();
				arr.SetJsonType(JsonType.Array);
				foreach (JsonElement item in e.EnumerateArray()) {
					arr.Add(Read(item));
				}
				return arr;
			case JsonValueKind.String:
				return e.GetString();
			case JsonValueKind.Number:
				string raw = e.GetRawText();
				int i;
				long l;
				// Integers become Int when they fit in 32 bits and Long when they fit in 64;
				// anything else becomes Double, e.g. 5 is Int, 5000000000 is Long and 5.0 is
				// Double.
				if (raw.IndexOfAny(new char[] { '.', 'e', 'E' }) < 0) {
					if (e.TryGetInt32(out i)) {
						return i;
					}
					if (e.TryGetInt64(out l)) {
						return l;
					}
				}
				return e.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			}
			// For a parsed document, only JSON null reaches here and gives a null child.
			return null;
		}
	}
}
