using System.Collections.Generic;

/// <summary>
/// A movie of a library: its layers (first drawn at the back) and the frame labels found on
/// their keyframes. JSON: the movie's name maps to its list of layers.
/// </summary>
public class MovieDefinition {
	public string name;
	public List<LayerDefinition> layers;
	public int numFrames;
	// The first frame of each label, and the labels on each frame (null where there are none).
	public Dictionary<string, int> labels;
	public List<string>[] frameLabels;

	public MovieDefinition(string movie_name, List<object> json) {
		name = movie_name;
		layers = new List<LayerDefinition>();
		numFrames = 1;
		foreach (Dictionary<string, object> layer_json in json) {
			LayerDefinition layer = new LayerDefinition(layer_json);
			layers.Add(layer);
			if (layer.numFrames > numFrames) {
				numFrames = layer.numFrames;
			}
		}
		labels = new Dictionary<string, int>();
		frameLabels = new List<string>[numFrames];
		foreach (LayerDefinition layer in layers) {
			foreach (Keyframe keyframe in layer.keyframes) {
				if (keyframe.label == null) {
					continue;
				}
				if (!labels.ContainsKey(keyframe.label) || labels[keyframe.label] > keyframe.index) {
					labels[keyframe.label] = keyframe.index;
				}
				if (frameLabels[keyframe.index] == null) {
					frameLabels[keyframe.index] = new List<string>();
				}
				frameLabels[keyframe.index].Add(keyframe.label);
			}
		}
	}
}
