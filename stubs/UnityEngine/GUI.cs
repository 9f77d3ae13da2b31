// Stand-in for Unity's immediate-mode GUI (UnityEngine.GUI): controls answer the host's touches (GUI coordinates from the
// top-left, in screen pixels) and typed text, and every control drawn in the last frame is remembered for the host's screen.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace UnityEngine
{
	public static class GUI
	{
		public class Element
		{
			public string kind;
			public string text;
			public string state;
			public Rect rect;
		}

		enum Pointer { None, Down, Drag, Up }

		// Controls drawn in the last finished frame, in drawing order (screen rects; scrolled out of view left out).
		public static List<Element> drawn = new List<Element>();

		// Stand-in: text typed for the focused text field, used in the next frame.
		internal static string typed;

		static List<Element> drawing = new List<Element>();
		static Pointer pointer;
		static Vector2 at;
		static Vector2 downAt;
		static Vector2 moved;
		static Rect? focused;
		static bool focusTaken;
		static readonly Stack<Rect> clips = new Stack<Rect>();
		static readonly Stack<Vector2> offsets = new Stack<Vector2>();
		static Vector2 offset;

		internal static void BeginFrame()
		{
			drawing = new List<Element>();
			clips.Clear();
			offsets.Clear();
			offset = Vector2.zero;
			pointer = Pointer.None;
			if (Input.touchCount > 0) {
				Touch t = Input.GetTouch(0);
				at = new Vector2(t.position.x, Screen.height - t.position.y);
				moved = new Vector2(t.deltaPosition.x, -t.deltaPosition.y);
				if (t.phase == TouchPhase.Began) {
					pointer = Pointer.Down;
					downAt = at;
				} else if (t.phase == TouchPhase.Ended) {
					pointer = Pointer.Up;
				} else if (t.phase == TouchPhase.Canceled) {
					downAt = new Vector2(float.NaN, float.NaN);
				} else {
					pointer = Pointer.Drag;
				}
			}
			focusTaken = false;
		}

		internal static void EndFrame()
		{
			if (pointer == Pointer.Down && !focusTaken) focused = null;
			typed = null;
			drawn = drawing;
		}

		static Rect Place(Rect r)
		{
			return new Rect(r.x + offset.x, r.y + offset.y, r.width, r.height);
		}

		static bool Inside(Rect r, Vector2 p)
		{
			foreach (Rect clip in clips) {
				if (!clip.Contains(p)) return false;
			}
			return r.Contains(p);
		}

		static bool Clicked(Rect r)
		{
			return pointer == Pointer.Up && Inside(r, at) && Inside(r, downAt);
		}

		static Rect Record(string kind, Rect position, string text, string state)
		{
			Rect r = Place(position);
			foreach (Rect clip in clips) {
				if (!clip.Contains(r.center)) return r;
			}
			drawing.Add(new Element { kind = kind, text = text ?? "", state = state, rect = r });
			return r;
		}

		public static void Box(Rect position, string text)
		{
			Record("Box", position, text, null);
		}

		public static bool Button(Rect position, string text)
		{
			return Clicked(Record("Button", position, text, null));
		}

		public static bool Toggle(Rect position, bool value, string text)
		{
			Rect r = Place(position);
			if (Clicked(r)) value = !value;
			Record("Toggle", position, text, value ? "on" : "off");
			return value;
		}

		// Held down inside the bar, the touch sets the value from its x; the value stays within the ends.
		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
		{
			Rect r = Place(position);
			if (pointer != Pointer.None && Inside(r, downAt)) {
				value = leftValue + Mathf.Clamp01((at.x - r.x) / r.width) * (rightValue - leftValue);
			}
			value = Mathf.Clamp(value, Mathf.Min(leftValue, rightValue), Mathf.Max(leftValue, rightValue));
			Record("Slider", position, value.ToString("0.###", CultureInfo.InvariantCulture), null);
			return value;
		}

		// One button a text, side by side across the rect.
		public static int Toolbar(Rect position, int selected, string[] texts)
		{
			int count = texts.Length;
			int chosen = selected;
			for (int i = 0; i < count; i++) {
				Rect cell = new Rect(position.x + position.width * i / count, position.y, position.width / count, position.height);
				if (Clicked(Place(cell))) chosen = i;
			}
			for (int i = 0; i < count; i++) {
				Rect cell = new Rect(position.x + position.width * i / count, position.y, position.width / count, position.height);
				Record("Tab", cell, texts[i], i == chosen ? "selected" : null);
			}
			return chosen;
		}

		// A touch inside focuses the field; typed text then replaces its text.
		public static string TextField(Rect position, string text)
		{
			Rect r = Place(position);
			if (pointer == Pointer.Down && Inside(r, at)) {
				focused = r;
				focusTaken = true;
			}
			bool hasFocus = focused.HasValue && focused.Value == r;
			if (hasFocus && typed != null) {
				text = typed;
				typed = null;
			}
			Record("TextField", position, text, hasFocus ? "focused" : null);
			return text;
		}

		// Children are placed relative to the view; a drag that began inside scrolls it within the view's extent.
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
		{
			Rect r = Record("ScrollView", position, "", null);
			if (pointer == Pointer.Drag && Inside(r, downAt)) {
				scrollPosition -= moved;
			}
			scrollPosition.x = Mathf.Clamp(scrollPosition.x, 0f, Mathf.Max(0f, viewRect.width - position.width));
			scrollPosition.y = Mathf.Clamp(scrollPosition.y, 0f, Mathf.Max(0f, viewRect.height - position.height));
			offsets.Push(offset);
			clips.Push(r);
			offset = new Vector2(r.x - scrollPosition.x, r.y - scrollPosition.y);
			return scrollPosition;
		}

		public static void EndScrollView()
		{
			if (clips.Count == 0) return;
			clips.Pop();
			offset = offsets.Pop();
		}

		// Stand-in: the controls of the last frame, one a line.
		public static string Describe()
		{
			StringBuilder sb = new StringBuilder();
			foreach (Element e in drawn) {
				sb.AppendFormat(CultureInfo.InvariantCulture, "gui {0} \"{1}\"{2} at {3:0.#},{4:0.#} size {5:0.#}x{6:0.#}\n",
					e.kind, e.text, e.state == null ? "" : " " + e.state, e.rect.x, e.rect.y, e.rect.width, e.rect.height);
			}
			return sb.ToString();
		}

		// Stand-in: the centre (GUI coordinates) of the last-drawn control with that text (controls scrolled out of view are not drawn).
		public static bool Find(string text, out Vector2 guiPoint)
		{
			for (int i = drawn.Count - 1; i >= 0; i--) {
				Element e = drawn[i];
				if (e.text == text && e.kind != "ScrollView") {
					guiPoint = e.rect.center;
					return true;
				}
			}
			guiPoint = Vector2.zero;
			return false;
		}
	}
}
