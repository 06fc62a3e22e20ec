// Stand-in for LitJson, which no registry serves: JsonMapper.ToObject and a read-only JsonData,
// handing the parsing to System.Text.Json.
using System.Text.Json;

namespace LitJson {
	public class JsonData {
		JsonElement element;

		public JsonData(JsonElement element) {
			this.element = element;
		}

		public JsonData this[string key] => new JsonData(element.GetProperty(key));
		public JsonData this[int index] => new JsonData(element[index]);
		public int Count => element.GetArrayLength();

		// The plain value: a string without its quotes, a number as written.
		public override string ToString() => element.ToString();
	}

	public static class JsonMapper {
		public static JsonData ToObject(string json) => new JsonData(JsonDocument.Parse(json).RootElement);
	}
}
