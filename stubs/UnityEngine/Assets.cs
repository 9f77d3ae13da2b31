// Stand-in for Unity's assets (UnityEngine): Resources.Load reading text files from the output's Resources/ folder, TextAsset,
// Texture (no images: a blank texture stands for any resource file at the path, e.g. an atlas's data), AudioClip
// (a blank clip with a name and a length) and a silent AudioSource.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		// Resources.Load(path) reads <root>/<path>.<any extension>.
		public static string root = Path.Combine(AppContext.BaseDirectory, "Resources");

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		public static Object Load(string path, Type systemTypeInstance)
		{
			bool texture = systemTypeInstance == typeof(Texture);
			if (!texture && !systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return null;
			string full = Path.Combine(root, path);
			string dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir)) return null;
			string[] files = Directory.GetFiles(dir, Path.GetFileName(full) + ".*");
			if (files.Length == 0) return null;
			if (texture) return new Texture { name = Path.GetFileName(full) };
			Array.Sort(files, StringComparer.Ordinal);
			TextAsset asset = new TextAsset(File.ReadAllText(files[0]));
			asset.name = Path.GetFileName(full);
			return asset;
		}

		public static void UnloadAsset(Object assetToUnload) {}

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
	}

	public class TextAsset : Object
	{
		readonly string content;

		public TextAsset(string text) { content = text; }

		public string text { get { return content; } }
		public byte[] bytes { get { return System.Text.Encoding.UTF8.GetBytes(content); } }
	}

	public class Texture : Object
	{
		public int width;
		public int height;
	}

	public class AudioClip : Object
	{
		readonly float clipLength;

		// Stand-in: a blank clip of the given length in seconds.
		public AudioClip(string name, float length)
		{
			this.name = name;
			clipLength = length;
		}

		public float length { get { return clipLength; } }
	}

	// Plays nothing; it keeps the state the game reads back (clip, loop, playing).
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		public float volume = 1f;
		public bool mute;
		bool playing;
		float startedAt;

		// A clip that does not loop stops at its end (unscaled time).
		public bool isPlaying
		{
			get
			{
				if (playing && !loop && clip != null && Time.unscaledTime >= startedAt + clip.length) playing = false;
				return playing;
			}
		}

		public void Play() { PlayDelayed(0f); }

		public void PlayDelayed(float delay)
		{
			playing = clip != null;
			startedAt = Time.unscaledTime + delay;
		}

		public void PlayOneShot(AudioClip clip) {}
		public void PlayOneShot(AudioClip clip, float volumeScale) {}
		public void Pause() { playing = false; }
		public void Stop() { playing = false; }
	}
}
