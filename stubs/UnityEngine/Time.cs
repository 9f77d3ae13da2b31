// Stand-in for Unity's Time (UnityEngine): the frame clock that PlayerLoop advances; timeScale scales deltaTime, time and WaitForSeconds.
namespace UnityEngine
{
	public static class Time
	{
		static float scale = 1f;

		public static float deltaTime { get; private set; }
		/// <summary>
		/// Unsmoothed here, unlike Unity.
		/// </summary>
		public static float smoothDeltaTime { get { return deltaTime; } }
		public static float time { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		/// <summary>
		/// Advanced frame seconds here, unlike Unity's real elapsed time.
		/// </summary>
		public static float realtimeSinceStartup { get { return unscaledTime; } }
		public static int frameCount { get; private set; }

		public static float timeScale
		{
			get { return scale; }
			set { scale = value < 0f ? 0f : value; }
		}

		internal static void Advance(float frameSeconds)
		{
			frameCount++;
			unscaledDeltaTime = frameSeconds;
			unscaledTime += frameSeconds;
			deltaTime = frameSeconds * scale;
			time += deltaTime;
		}
	}
}
