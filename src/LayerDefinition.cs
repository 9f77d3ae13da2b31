using System.Collections.Generic;

/// <summary>
/// A named layer of a movie definition: its keyframes in timeline order.
/// JSON: {"name":"body","keyframes":[{"index":0,"duration":10,"ref":"symbol"}, ...]}
/// </summary>
public class LayerDefinition {
	public string name;
	public List<Keyframe> keyframes;
	public int numFrames;

	public LayerDefinition(Dictionary<string, object> json) {
		name = (string)json["name"];
		keyframes = new List<Keyframe>();
		numFrames = 0;
		if (json.ContainsKey("keyframes")) {
			foreach (Dictionary<string, object> keyframe_json in (List<object>)json["keyframes"]) {
				Keyframe keyframe = new Keyframe(keyframe_json);
				keyframes.Add(keyframe);
				if (keyframe.index + keyframe.duration > numFrames) {
					numFrames = keyframe.index + keyframe.duration;
				}
			}
		}
	}

	/// <summary>
	/// The keyframe covering the frame, or -1 past the last one.
	/// </summary>
	public int KeyframeIndexAt(int frame) {
		for (int i = keyframes.Count - 1; i >= 0; i--) {
			if (keyframes[i].index <= frame) {
				return frame < keyframes[i].index + keyframes[i].duration ? i : -1;
			}
		}
		return -1;
	}
}
