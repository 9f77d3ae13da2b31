/*
 * Two xUnit tests drive code through the static PlayerLoop, GUI and Screen hooks: one swaps in a
 * scene loader that records the requested index, the other draws a tabbed panel and taps its
 * labels.
 */
using System;
using UnityEngine;
using Xunit;

namespace Tests
{
	// The src files that run on the Unity stand-in alone: the loader scene and the previewer's OnGUI panel.
	public class UnityTests
	{
		static void TapGui(string text)
		{
			Vector2 p;
			Assert.True(GUI.Find(text, out p), text + " not drawn");
			// GUI.Find gives y from the top, while Tap takes y from the bottom, so y is flipped
			// against Screen.height.
			PlayerLoop.Tap(new Vector2(p.x, Screen.height - p.y));
		}

		[Fact]
		public void LoaderSceneAsksForTheGameAndTheGameClearsIt()
		{
			Action<int> saved = PlayerLoop.sceneLoader;
			int asked = -1;
			PlayerLoop.sceneLoader = index => asked = index;
			try {
				GameObject camera = null;
				OBBLoaderScreen loader = null;
				PlayerLoop.LoadScene(() => {
					camera = new GameObject("Main Camera");
					loader = new GameObject("OBBLoaderScreen").AddComponent<OBBLoaderScreen>();
					loader.neighbors = new GameObject[] { camera };
				});
				PlayerLoop.RunFrame();
				Assert.Equal(1, asked);
				Assert.Same(loader, OBBLoaderScreen.instance);

				OBBLoaderScreen.instance.ClearSplashScreen();
				Assert.Null(OBBLoaderScreen.instance);
				// Unity's overloaded == treats destroyed objects as null, so this checks both were
				// destroyed.
				Assert.True(camera == null && loader == null);
			} finally {
				PlayerLoop.sceneLoader = saved;
			}
		}

		[Fact]
		public void PreviewerTabsListWhatTheSelectedLibraryHolds()
		{
			GameObject go = new GameObject("MoviePreviewer");
			string clip = null;
			try {
				UI ui = go.AddUnityUI();
				ui.Add(new UITabbedHeirarchy(new Rect(25, 375, 300, 110), new Func<UITabBar, string[]>[] {
					bar => bar.GetSelectedString() == "beaver" ? new string[] { "fix01", "fix02" } : new string[] { "walk" },
					bar => { clip = bar.GetSelectedString(); return null; }
				}, new string[] { "weapons", "beaver" }));
				// The first frame selects the first entry of each bar, so the second function
				// receives "walk".
				PlayerLoop.RunFrame();
				Vector2 p;
				Assert.True(GUI.Find("walk", out p));
				Assert.Equal("walk", clip);

				TapGui("beaver");
				PlayerLoop.RunFrame();
				Assert.False(GUI.Find("walk", out p));
				Assert.Equal("fix01", clip);

				TapGui("fix02");
				// No frame runs here, so the tap alone must update the selection.
				Assert.Equal("fix02", clip);
			} finally {
				UnityEngine.Object.Destroy(go);
			}
		}
	}
}
