// Stand-in for Unity's engine services (UnityEngine): Debug printing, Application (Android platform, LoadLevel handed to the
// host), SystemInfo, Screen (a 640x1136 portrait phone), SleepTimeout, LayerMask and a Camera that holds its settings.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Debug
	{
		// Where log lines go; tests may silence it.
		public static TextWriter output = Console.Out;

		static void Write(string prefix, object message)
		{
			if (output != null) output.WriteLine(prefix + (message == null ? "Null" : message.ToString()));
		}

		public static void Log(object message) { Write("", message); }
		public static void LogWarning(object message) { Write("Warning: ", message); }
		public static void LogError(object message) { Write("Error: ", message); }
		public static void LogException(Exception exception) { Write("Exception: ", exception); }
	}

	public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer }

	public static class Application
	{
		// The phone platform the store and billing code is written for.
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isEditor { get { return false; } }
		public static int targetFrameRate = 60;
		public static int loadedLevel { get; private set; }

		public static void LoadLevel(int index)
		{
			loadedLevel = index;
			PlayerLoop.RequestLevel(index);
		}

		public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
	}

	public static class SystemInfo
	{
		static string deviceId;

		// Stable for this machine and user.
		public static string deviceUniqueIdentifier
		{
			get
			{
				if (deviceId == null) {
					byte[] hash = System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
					deviceId = Convert.ToHexString(hash).ToLowerInvariant();
				}
				return deviceId;
			}
		}
	}

	public static class Screen
	{
		public static int width { get { return 640; } }
		public static int height { get { return 1136; } }
		public static float dpi { get { return 326f; } }
		public static int sleepTimeout = SleepTimeout.SystemSetting;
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public struct LayerMask
	{
		static readonly System.Collections.Generic.List<string> layers = new System.Collections.Generic.List<string> { "Default" };

		// "Default" is layer 0; other names get the user layers from 8 up, in the order they are first asked for.
		public static int NameToLayer(string layerName)
		{
			int i = layers.IndexOf(layerName);
			if (i < 0) {
				layers.Add(layerName);
				i = layers.Count - 1;
			}
			return i == 0 ? 0 : i + 7;
		}
	}

	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

	public class Camera : Behaviour
	{
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Color backgroundColor = Color.black;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		public bool orthographic;
		public float orthographicSize = 5f;
		public float depth;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public int cullingMask = -1;

		public Rect pixelRect
		{
			get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
			set { rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
		}

		// Orthographic projection: the camera's position maps to its viewport centre, orthographicSize world units to half its height.
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Rect pr = pixelRect;
			Vector3 eye = transform.position;
			float unit = pr.height / (2f * orthographicSize);
			return new Vector3(pr.center.x + (position.x - eye.x) * unit, pr.center.y + (position.y - eye.y) * unit, position.z - eye.z);
		}
	}
}
