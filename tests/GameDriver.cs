using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using UnityEngine;
using Xunit;

namespace Tests
{
	// Drives the game as the host does: scene 0, then scene 1, frames paced to the wall clock (the guide movies run on it),
	// taps on what the screen shows. The game keeps its state in statics, as a Unity game does in its one process, so each
	// test that starts it begins with `if (GameDriver.Isolated()) return;`: the test then runs again on fresh copies of the
	// game's assemblies, as a new start of the program would.
	public static class GameDriver
	{
		class FreshStart : AssemblyLoadContext
		{
			public FreshStart() : base(true) { }

			protected override Assembly Load(AssemblyName name)
			{
				string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
				return name.Name == "Game" || name.Name == "Host" || name.Name == "Tests" ? LoadFromAssemblyPath(path) : null;
			}
		}

		// True when the calling test has been run on a fresh start (the caller returns); false when this is that run.
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool Isolated()
		{
			if (AssemblyLoadContext.GetLoadContext(typeof(GameDriver).Assembly) != AssemblyLoadContext.Default) return false;
			RunFresh(new StackFrame(1).GetMethod(), null);
			return true;
		}

		// Runs the step (a static method of a test class) on fresh copies of the game's assemblies, as one start of the
		// program, and returns what it returns: a test of two starts hands the first one's saved prefs to the second.
		public static string Fresh(Func<string, string> step, string arg)
		{
			return (string)RunFresh(step.Method, new object[] { arg });
		}

		static object RunFresh(MethodBase test, object[] args)
		{
			FreshStart context = new FreshStart();
			try {
				Type type = context.LoadFromAssemblyName(new AssemblyName("Tests")).GetType(test.DeclaringType.FullName);
				MethodInfo method = type.GetMethod(test.Name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
				return method.Invoke(method.IsStatic ? null : Activator.CreateInstance(type), args);
			} catch (TargetInvocationException e) {
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				return null;
			} finally {
				context.Unload();
			}
		}

		// Starts the game on a new PlayerPrefs file (with the given lines, in its format, if any) and waits for the splash.
		public static void Start(string prefs = null)
		{
			PlayerPrefs.filePath = Path.GetTempFileName();
			File.WriteAllText(PlayerPrefs.filePath, prefs ?? "");
			UnityEngine.Debug.output = TextWriter.Null;
			PlayerLoop.paced = true;
			PlayerLoop.sceneLoader = Scenes.Build;
			PlayerLoop.LoadLevel(0);
			WaitFor("start_play");
		}

		// A later start: the splash's play button opens the map; waits until its doors are open.
		public static void ToMap()
		{
			Tap("start_play");
			WaitFor("map_back");
			Wait(1f);
		}

		// The first node of that kind on the game's stage.
		public static T Shown<T>() where T : FNode
		{
			for (int i = 0; i < Futile.stage.GetChildCount(); i++) {
				T node = Futile.stage.GetChildAt(i) as T;
				if (node != null) return node;
			}
			return null;
		}

		// Prefs lines of a player past the first-run tutorial level, with the tutorial hints off.
		public const string Played = "i\tplayer\t1\ni\thas_played_tutorial\t1\ni\ttutorial_enabled\t0\n";

		// One prefs line: a string value, else an int.
		public static string Pref(string key, object value)
		{
			return (value is string ? "s\t" : "i\t") + key + "\t" + value + "\n";
		}

		// Seconds since 1970, as Player keeps its heart clock.
		public static int Now()
		{
			return (int)DateTime.Now.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
		}

		// Futile at the host's screen, as VerticalDefenderGame sets it up, for tests of parts without the whole game.
		public static void InitFutile()
		{
			if (Futile.resourceSuffix != "") return;
			FutileParams fp = new FutileParams(false, false, true, false);
			fp.AddResolutionLevel(640f, 1136f, 2f, 2f, "_iphone5");
			fp.origin = new Vector2(0.5f, 0.5f);
			Futile.instance.Init(fp);
		}

		// Runs frames until a visible node has that name; fails after the timeout.
		public static void WaitFor(string name, float seconds = 15f)
		{
			Vector2 point;
			for (int f = (int)(seconds / PlayerLoop.frameSeconds); !FStageText.Find(name, out point); f--) {
				Assert.True(f > 0, name + " did not show; the screen:\n" + FStageText.Describe());
				PlayerLoop.RunFrame();
			}
		}

		public static bool Shows(string name)
		{
			Vector2 point;
			return FStageText.Find(name, out point);
		}

		// Waits for the node, then taps its centre.
		public static void Tap(string name)
		{
			WaitFor(name);
			Vector2 pixel;
			Program.FindPixel(name, out pixel);
			PlayerLoop.Tap(pixel);
		}

		public static void Tap(float x, float y)
		{
			PlayerLoop.Tap(Program.StageToPixel(x, y));
		}

		public static void Wait(float seconds)
		{
			PlayerLoop.Wait(seconds);
		}
	}
}
