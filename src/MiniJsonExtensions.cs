using System.Collections.Generic;

/// <summary>
/// JSON text to MiniJSON's objects: lists are List&lt;object&gt;, objects Dictionary&lt;string, object&gt;.
/// Text of the other kind, or bad text, gives null.
/// </summary>
public static class MiniJsonExtensions {
	public static List<object> listFromJson(this string json) {
		return MiniJSON.Json.Deserialize(json) as List<object>;
	}

	public static Dictionary<string, object> dictionaryFromJson(this string json) {
		return MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
	}
}
