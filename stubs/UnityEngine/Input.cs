// Stand-in for Unity's touch input and on-screen keyboard (UnityEngine): Input.touches as the host feeds them for one frame,
// Touch, TouchPhase, and a TouchScreenKeyboard whose text the host types.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		int id;
		Vector2 pos;
		Vector2 delta;
		TouchPhase touchPhase;

		// Stand-in: a touch at a screen pixel (origin bottom-left).
		public Touch(int fingerId, Vector2 position, Vector2 deltaPosition, TouchPhase phase)
		{
			id = fingerId;
			pos = position;
			delta = deltaPosition;
			touchPhase = phase;
		}

		public int fingerId { get { return id; } }
		public Vector2 position { get { return pos; } }
		public Vector2 deltaPosition { get { return delta; } }
		public TouchPhase phase { get { return touchPhase; } }
		public int tapCount { get { return 1; } }
		public float deltaTime { get { return Time.deltaTime; } }
	}

	public static class Input
	{
		static Touch[] current = new Touch[0];

		public static bool multiTouchEnabled = true;

		public static Touch[] touches { get { return (Touch[])current.Clone(); } }
		public static int touchCount { get { return current.Length; } }
		public static Touch GetTouch(int index) { return current[index]; }

		// Stand-in: the touches of the next frame (they last that frame only).
		public static void SetTouches(params Touch[] frameTouches)
		{
			current = frameTouches ?? new Touch[0];
		}

		internal static void EndFrame() { current = new Touch[0]; }

		// Stand-in: typed text goes to the open keyboard (shown for a frame, then done), else to the focused GUI text field.
		public static void TypeText(string text)
		{
			TouchScreenKeyboard k = TouchScreenKeyboard.current;
			if (k != null && k.active) {
				k.text = text;
				k.doneAtFrame = Time.frameCount + 2;
				TouchScreenKeyboard.current = null;
			} else {
				GUI.typed = text;
			}
		}
	}

	public class TouchScreenKeyboard
	{
		// Stand-in: the keyboard last opened, while it is open.
		public static TouchScreenKeyboard current;

		public string text;
		bool open = true;
		internal int doneAtFrame = int.MaxValue;

		public bool done { get { return Time.frameCount >= doneAtFrame; } }
		public bool active { get { return open && !done; } set { open = value; } }

		public static TouchScreenKeyboard Open(string text)
		{
			current = new TouchScreenKeyboard { text = text };
			return current;
		}
	}
}
