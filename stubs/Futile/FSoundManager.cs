// Stand-in for the studio's FSoundManager (Futile addition). No sound files exist and nothing is played:
// PlaySound answers a blank AudioClip named after the sound, CLIP_LENGTH seconds long, or null while sound is off.
using System.Collections.Generic;
using UnityEngine;

public class FSoundManager
{
	public const float CLIP_LENGTH = 1.0f;

	public static bool SOUND_ENABLED = true;
	public static bool MUSIC_ENABLED = true;

	static Dictionary<string, AudioClip> _clips = new Dictionary<string, AudioClip>();

	public static void Init()
	{
	}

	public static AudioClip PlaySound(string resourceName)
	{
		return PlaySound(resourceName, 1.0f);
	}

	public static AudioClip PlaySound(string resourceName, float volume)
	{
		if (!SOUND_ENABLED) return null;
		AudioClip clip;
		if (!_clips.TryGetValue(resourceName, out clip))
		{
			clip = new AudioClip(resourceName, CLIP_LENGTH);
			_clips[resourceName] = clip;
		}
		return clip;
	}
}
