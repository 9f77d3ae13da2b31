// The start: builds the scenes as Unity would load them, runs 60 frames a second paced to the wall clock, and reads
// commands from standard input (tap, drag, type, wait, screen, suspend, resume, quit) until quit or the end of input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;

public static class Program
{
	/// <summary>
	/// Set only by "--scene previewer"; when non-null, startup loads the previewer scene with these
	/// sets instead of level 0.
	/// </summary>
	static string[] previewerSets;
	/// <summary>
	/// While true, idle passes of the main loop and each frame of a wait sleep instead of running a
	/// frame.
	/// </summary>
	static bool suspended;

	const string Usage = "usage: Host [--launch-args TEXT] [--prefs FILE] [--server FILE] [--config FILE] [--scene previewer SET...]";

	public static int Main(string[] args)
	{
		// The default prefs path is stored before the arguments are read, so a later --prefs
		// replaces it.
		PlayerLoop.settings["prefs"] = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "tower-defence-host", "PlayerPrefs.txt");
		for (int i = 0; i < args.Length; i++) {
			string a = args[i];
			if ((a == "--launch-args" || a == "--prefs" || a == "--server" || a == "--config") && i + 1 < args.Length) {
				// Substring(2) drops the leading "--", so the keys are "launch-args", "prefs",
				// "server" and "config"; an option with no value after it falls to the usage
				// branch and exits with 2.
				PlayerLoop.settings[a.Substring(2)] = args[++i];
			} else if (a == "--scene" && i + 1 < args.Length && args[i + 1] == "previewer") {
				i++;
				List<string> sets = new List<string>();
				while (i + 1 < args.Length && !args[i + 1].StartsWith("--")) sets.Add(args[++i]);
				previewerSets = sets.ToArray();
			} else {
				Console.Error.WriteLine(Usage);
				return 2;
			}
		}

		PlayerLoop.sceneLoader = Scenes.Build;
		PlayerLoop.paced = true;
		if (previewerSets != null) PlayerLoop.LoadScene(() => Scenes.Previewer(previewerSets));
		else PlayerLoop.LoadLevel(0);

		BlockingCollection<string> lines = new BlockingCollection<string>();
		// ReadLine blocks, so input is read on its own thread and the main loop keeps running
		// frames; CompleteAdding at end of input lets the loop finish.
		Thread reader = new Thread(() => {
			string line;
			while ((line = Console.In.ReadLine()) != null) lines.Add(line);
			lines.CompleteAdding();
		});
		reader.IsBackground = true;
		reader.Start();

		// IsCompleted turns true only once input has ended and every queued line is taken, so
		// lines read before the end still run.
		while (!lines.IsCompleted) {
			string line;
			// Each pass either runs one queued command, sleeps while suspended, or runs one frame,
			// so commands go before frames.
			if (lines.TryTake(out line)) {
				if (!Command(line.Trim())) break;
			} else if (suspended) {
				Thread.Sleep(15);
			} else {
				PlayerLoop.RunFrame();
			}
		}
		// Unity writes PlayerPrefs when the application quits.
		PlayerPrefs.Save();
		return 0;
	}

	// One command; false for quit.
	static bool Command(string line)
	{
		if (line.Length == 0 || line.StartsWith("#")) return true;
		int space = line.IndexOf(' ');
		string verb = space < 0 ? line : line.Substring(0, space);
		string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
		// Null when rest is empty or any word is not a number, which sends "tap Play" to the name
		// lookup.
		float[] n = Numbers(rest);
		try {
			switch (verb) {
			case "quit":
				return false;
			case "wait":
				// A bad argument count breaks out of the switch into the unknown-command message.
				if (n == null || n.Length != 1) break;
				// Seconds become whole frames: 0.5 s at 1/60 s a frame gives 30 frames; a count
				// rounding to 0 or below runs none.
				for (int f = (int)Math.Round(n[0] / PlayerLoop.frameSeconds); f > 0; f--) {
					if (suspended) Thread.Sleep(16);
					else PlayerLoop.RunFrame();
				}
				return true;
			case "screen":
				Console.Write(FStageText.Describe());
				Console.Write(GUI.Describe());
				if (Scenes.music != null) Console.WriteLine("music: " + (Scenes.music.audio.isPlaying ? Scenes.music.audio.clip.name : "none"));
				return true;
			case "tap":
				Vector2 pixel;
				if (n != null && n.Length == 2) pixel = StageToPixel(n[0], n[1]);
				else if (!FindPixel(rest, out pixel)) {
					Console.WriteLine("tap: nothing named " + rest + " on screen");
					return true;
				}
				PlayerLoop.Tap(pixel);
				return true;
			case "drag":
				if (n == null || n.Length != 4) break;
				PlayerLoop.Drag(StageToPixel(n[0], n[1]), StageToPixel(n[2], n[3]), 15);
				return true;
			case "type":
				Input.TypeText(rest);
				return true;
			case "suspend":
				suspended = true;
				PlayerLoop.Pause(true);
				return true;
			case "resume":
				suspended = false;
				PlayerLoop.Pause(false);
				return true;
			}
		} catch (Exception e) {
			// A failing command is printed and the loop goes on.
			Console.WriteLine(verb + ": " + e);
			return true;
		}
		Console.WriteLine("unknown command: " + line + " (tap NAME | tap X Y | drag X1 Y1 X2 Y2 | type TEXT | wait SECONDS | screen | suspend | resume | quit)");
		return true;
	}

	static float[] Numbers(string text)
	{
		string[] parts = text.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length == 0) return null;
		float[] result = new float[parts.Length];
		for (int i = 0; i < parts.Length; i++) {
			if (!float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out result[i])) return null;
		}
		return result;
	}

	// Stage points have their origin at the screen centre; a point is displayScale pixels.
	public static Vector2 StageToPixel(float x, float y)
	{
		float scale = Futile.displayScale;
		// With scale 2 on a 1024 by 768 screen, stage point (10, -5) becomes pixel (532, 374).
		return new Vector2(Screen.width / 2f + x * scale, Screen.height / 2f + y * scale);
	}

	// A Futile node whose data is the name (FStageText, stubs/Futile), else a GUI control with that text.
	public static bool FindPixel(string name, out Vector2 pixel)
	{
		Vector2 stage;
		if (FStageText.Find(name, out stage)) {
			pixel = StageToPixel(stage.x, stage.y);
			return true;
		}
		Vector2 gui;
		if (GUI.Find(name, out gui)) {
			// GUI y counts down from the top, so it is flipped: y 100 on a 768-high screen becomes
			// 668.
			pixel = new Vector2(gui.x, Screen.height - gui.y);
			return true;
		}
		pixel = Vector2.zero;
		return false;
	}
}
