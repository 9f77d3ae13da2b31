using System.Collections.Generic;

/// <summary>
/// One library of an animation set, read from its JSON object:
/// {"name":"dtd_ui","frameRate":30,"symbols":{"coin":["coin_image",12,12]},"movies":{"coin_spin":[layers]}}
/// "symbols" is optional: it gives a symbol's atlas image and origin (pivot, in source pixels);
/// a keyframe ref that is neither a movie nor a symbol names an atlas element directly.
/// </summary>
public class LibraryDefinition {
	public string name;
	public float frameRate;
	public float sizeMultiplier;
	public float extraLayerMultiplier = 1f;
	public Dictionary<string, MovieDefinition> movies;
	public Dictionary<string, SymbolDefinition> symbols;

	public LibraryDefinition(Dictionary<string, object> json, float size_multiplier) {
		name = (string)json["name"];
		frameRate = json.ContainsKey("frameRate") ? float.Parse(json["frameRate"].ToString()) : 30f;
		sizeMultiplier = size_multiplier;
		symbols = new Dictionary<string, SymbolDefinition>();
		if (json.ContainsKey("symbols")) {
			foreach (KeyValuePair<string, object> entry in (Dictionary<string, object>)json["symbols"]) {
				List<object> values = (List<object>)entry.Value;
				SymbolDefinition symbol = new SymbolDefinition();
				symbol.symbol_name = entry.Key;
				symbol.image = (string)values[0];
				symbol.origin_x = values.Count > 1 ? float.Parse(values[1].ToString()) : 0;
				symbol.origin_y = values.Count > 2 ? float.Parse(values[2].ToString()) : 0;
				symbols[entry.Key] = symbol;
			}
		}
		movies = new Dictionary<string, MovieDefinition>();
		foreach (KeyValuePair<string, object> entry in (Dictionary<string, object>)json["movies"]) {
			movies[entry.Key] = new MovieDefinition(entry.Key, (List<object>)entry.Value);
		}
	}

	/// <summary>
	/// Applies to movies made after the call.
	/// </summary>
	public void SetExtraLayerMultiplier(float multiplier) {
		extraLayerMultiplier = multiplier;
	}

	/// <summary>
	/// Drops the definitions; movies already made keep theirs.
	/// </summary>
	public void Unload() {
		movies.Clear();
		symbols.Clear();
	}
}
