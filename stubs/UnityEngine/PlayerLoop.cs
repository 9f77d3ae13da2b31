// Stand-in for the part of the Unity engine that runs a scene (UnityEngine): scene loading, the frame loop, the MonoBehaviour
// messages called by name, and coroutines. The host and the tests drive it; Futile and GoKit hook their updates into it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		// Host options for the stand-ins: "launch-args", "server", "config", "prefs".
		public static Dictionary<string, string> settings = new Dictionary<string, string>();

		// Builds scene <index> (GameObjects and their Inspector values); set by the host.
		public static Action<int> sceneLoader;

		public const float frameSeconds = 1f / 60f;

		// When set, each frame waits for its turn on the wall clock (60 a second).
		public static bool paced;

		// When set, an exception in a message or coroutine leaves RunFrame instead of being logged.
		public static bool throwErrors;

		class Hook
		{
			public int order;
			public Action update;
		}

		static readonly List<Hook> hooks = new List<Hook>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static List<MonoBehaviour> building;
		static int pendingLevel = -1;
		static int endOfFrameRan = -1;
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static double nextFrameAt;

		public static void AddEngineUpdate(int order, Action update)
		{
			int i = 0;
			while (i < hooks.Count && hooks[i].order <= order) i++;
			hooks.Insert(i, new Hook { order = order, update = update });
		}

		// Runs build (which creates GameObjects and sets their fields as a scene file would), then Awake on every behaviour it added.
		public static void LoadScene(Action build)
		{
			List<MonoBehaviour> outer = building;
			building = new List<MonoBehaviour>();
			List<MonoBehaviour> added = building;
			try {
				build();
			} finally {
				building = outer;
			}
			foreach (MonoBehaviour mb in added) Awake(mb);
		}

		public static void LoadLevel(int index)
		{
			if (sceneLoader == null) {
				Debug.Log("No scene loader for level " + index);
				return;
			}
			LoadScene(() => sceneLoader(index));
		}

		// Application.LoadLevel: the scene is built at the end of this frame.
		internal static void RequestLevel(int index) { pendingLevel = index; }

		internal static void Register(MonoBehaviour mb)
		{
			behaviours.Add(mb);
			if (building != null) building.Add(mb);
			else Awake(mb);
		}

		internal static void Unregister(MonoBehaviour mb)
		{
			behaviours.Remove(mb);
			StopCoroutines(mb, null);
		}

		static void Awake(MonoBehaviour mb)
		{
			if (mb.awoken || mb.destroyed) return;
			mb.awoken = true;
			Send(mb, "Awake");
		}

		public static void RunFrame()
		{
			if (paced) Pace();
			Time.Advance(frameSeconds);

			List<MonoBehaviour> toStart;
			while ((toStart = behaviours.FindAll(mb => !mb.started && mb.awoken && Live(mb))).Count > 0) {
				foreach (MonoBehaviour mb in toStart) {
					mb.started = true;
					IEnumerator co = Send(mb, "Start") as IEnumerator;
					if (co != null) StartCoroutine(mb, co);
				}
			}

			foreach (Hook h in hooks.ToArray()) Guard(h.update);

			foreach (MonoBehaviour mb in behaviours.ToArray()) {
				if (mb.started && Live(mb)) Send(mb, "Update");
			}

			foreach (Coroutine c in coroutines.ToArray()) {
				if (c.done) continue;
				if (c.wait == CoroutineWait.NextFrame && Time.frameCount >= c.frame) Resume(c);
				else if (c.wait == CoroutineWait.Seconds && Time.frameCount >= c.frame && Time.time >= c.until) Resume(c);
			}

			endOfFrameRan = Time.frameCount;
			foreach (Coroutine c in coroutines.ToArray()) {
				if (!c.done && c.wait == CoroutineWait.EndOfFrame && Time.frameCount >= c.frame) Resume(c);
			}

			GUI.BeginFrame();
			foreach (MonoBehaviour mb in behaviours.ToArray()) {
				if (mb.started && Live(mb)) Send(mb, "OnGUI");
			}
			GUI.EndFrame();

			coroutines.RemoveAll(c => c.done);
			if (pendingLevel >= 0) {
				int level = pendingLevel;
				pendingLevel = -1;
				LoadLevel(level);
			}
			Input.EndFrame();
		}

		public static void RunFrames(int count)
		{
			for (int i = 0; i < count; i++) RunFrame();
		}

		// Runs frames for that many (unscaled) seconds.
		public static void Wait(float seconds)
		{
			RunFrames((int)Math.Round(seconds / frameSeconds));
		}

		// OnApplicationPause(paused) on every behaviour, as when the phone suspends or resumes the app.
		public static void Pause(bool paused)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray()) {
				if (!mb.destroyed) Send(mb, "OnApplicationPause", paused);
			}
		}

		// A touch that begins and ends at a screen pixel (origin bottom-left), over two frames.
		public static void Tap(Vector2 pixel)
		{
			Input.SetTouches(new Touch(0, pixel, Vector2.zero, TouchPhase.Began));
			RunFrame();
			Input.SetTouches(new Touch(0, pixel, Vector2.zero, TouchPhase.Ended));
			RunFrame();
		}

		// A touch that moves from one pixel to another over the given number of frames.
		public static void Drag(Vector2 from, Vector2 to, int frames)
		{
			if (frames < 1) frames = 1;
			Vector2 last = from;
			Input.SetTouches(new Touch(0, from, Vector2.zero, TouchPhase.Began));
			RunFrame();
			for (int i = 1; i <= frames; i++) {
				Vector2 p = from + (to - from) * ((float)i / frames);
				Input.SetTouches(new Touch(0, p, p - last, TouchPhase.Moved));
				RunFrame();
				last = p;
			}
			Input.SetTouches(new Touch(0, to, Vector2.zero, TouchPhase.Ended));
			RunFrame();
		}

		static bool Live(MonoBehaviour mb)
		{
			return !mb.destroyed && mb.enabled && mb.gameObject.activeSelf;
		}

		static void Pace()
		{
			double now = clock.Elapsed.TotalSeconds;
			if (nextFrameAt < now - 0.25) nextFrameAt = now;
			while (now < nextFrameAt) {
				System.Threading.Thread.Sleep(Math.Max(0, (int)((nextFrameAt - now) * 1000)));
				now = clock.Elapsed.TotalSeconds;
			}
			nextFrameAt += frameSeconds;
		}

		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> messageCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		// Finds a message on the class or its bases, private ones included, as Unity does by name.
		static MethodInfo FindMessage(Type type, string message)
		{
			Dictionary<string, MethodInfo> byName;
			if (!messageCache.TryGetValue(type, out byName)) messageCache[type] = byName = new Dictionary<string, MethodInfo>();
			MethodInfo found;
			if (byName.TryGetValue(message, out found)) return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (m.Name == message && m.GetParameters().Length == (message == "OnApplicationPause" ? 1 : 0)) {
						found = m;
						break;
					}
				}
				if (found != null) break;
			}
			byName[message] = found;
			return found;
		}

		static object Send(MonoBehaviour mb, string message, params object[] args)
		{
			MethodInfo m = FindMessage(mb.GetType(), message);
			if (m == null) return null;
			try {
				return m.Invoke(mb, args.Length == 0 ? null : args);
			} catch (TargetInvocationException e) {
				Report(e.InnerException);
				return null;
			}
		}

		static void Guard(Action action)
		{
			try {
				action();
			} catch (Exception e) {
				Report(e);
			}
		}

		static void Report(Exception e)
		{
			if (throwErrors) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e).Throw();
			Debug.LogException(e);
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine(owner, routine);
			coroutines.Add(c);
			Resume(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
		{
			foreach (Coroutine c in coroutines) {
				if (c.owner == (object)owner && (routine == null || c.routine == routine)) c.Stop();
			}
		}

		// Steps the coroutine until it waits on something; a finished child hands on to its parent.
		static void Resume(Coroutine c)
		{
			while (c != null && !c.done) {
				c.wait = CoroutineWait.None;
				bool more;
				try {
					more = c.routine.MoveNext();
				} catch (Exception e) {
					c.done = true;
					Report(e);
					return;
				}
				if (!more) {
					c.done = true;
					Coroutine parent = c.parent;
					c.parent = null;
					c = parent;
					continue;
				}
				if (Yield(c, c.routine.Current)) return;
			}
		}

		// Sets what the coroutine waits on; false when it may go on at once.
		static bool Yield(Coroutine c, object current)
		{
			if (current is WaitForSeconds) {
				c.wait = CoroutineWait.Seconds;
				c.until = Time.time + ((WaitForSeconds)current).seconds;
				c.frame = Time.frameCount + 1;
			} else if (current is WaitForEndOfFrame) {
				c.wait = CoroutineWait.EndOfFrame;
				c.frame = endOfFrameRan == Time.frameCount ? Time.frameCount + 1 : Time.frameCount;
			} else if (current is Coroutine) {
				Coroutine child = (Coroutine)current;
				if (child.done) return false;
				child.parent = c;
				c.wait = CoroutineWait.Other;
				c.frame = int.MaxValue;
			} else if (current is IEnumerator) {
				Coroutine child = new Coroutine(c.owner, (IEnumerator)current);
				coroutines.Add(child);
				child.parent = c;
				c.wait = CoroutineWait.Other;
				c.frame = int.MaxValue;
				Resume(child);
				return c.wait != CoroutineWait.None || c.done;
			} else {
				c.wait = CoroutineWait.NextFrame;
				c.frame = Time.frameCount + 1;
			}
			return true;
		}
	}
}
