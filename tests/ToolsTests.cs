using System.IO;
using UnityEngine;
using Xunit;
using static Tests.GameDriver;

namespace Tests
{
	/// <summary>
	/// The developers' tools: the animation previewer scene as the host builds it, fed by taps and
	/// typing on its OnGUI panel; the colour-tuning screen, art patches and the store, reached by calling them as their
	/// public signatures offer (nothing in the game opens them).
	/// </summary>
	[Collection("Game")]
	public class ToolsTests
	{
		// A tap on a GUI point (GUI coordinates: pixels from the top-left).
		static void TapGui(float x, float y)
		{
			PlayerLoop.Tap(new Vector2(x, Screen.height - y));
		}

		static void TapGui(string text)
		{
			Vector2 p;
			Assert.True(GUI.Find(text, out p), text + " not drawn:\n" + GUI.Describe());
			TapGui(p.x, p.y);
		}

		static void TypeInto(float x, float y, string text)
		{
			TapGui(x, y);
			Input.TypeText(text);
			PlayerLoop.RunFrame();
		}

		static bool Drawn(string text)
		{
			Vector2 p;
			return GUI.Find(text, out p);
		}

		static bool ShowsText(string text)
		{
			return FStageText.Describe().Contains("\"" + text + "\"");
		}

		[Fact]
		public void ThePreviewerAddsSelectsScalesDragsAndRemovesMoviesFromItsPanel()
		{
			if (GameDriver.Isolated()) return;
			UnityEngine.Debug.output = TextWriter.Null;
			PlayerLoop.LoadScene(() => Scenes.Previewer(new string[] { "dtd_beaver", "dtd_effects" }));
			PlayerLoop.RunFrames(2);

			// The library tab lists the set's movies as clip tabs and fills the two fields.
			TapGui("dtd_effects");
			PlayerLoop.RunFrame();
			Assert.Equal(new string[] { "dtd_effects", "boostPlus02" }, GUI.drawn.FindAll(e => e.kind == "TextField").ConvertAll(e => e.text));
			Assert.True(Drawn("turretShock") && !Drawn("beaver_fix01"));

			// Fields at 25,300 and 135,300 (100x20).
			TypeInto(185, 310, "nosuch");
			TapGui("Add");
			PlayerLoop.RunFrame();
			Assert.Equal(2, GUI.drawn.FindAll(e => e.kind == "TextField" && e.text == "No such clip!").Count);
			Assert.Null(Shown<Movie>());

			TypeInto(75, 310, "dtd_effects");
			TypeInto(185, 310, "turretRepair");
			TapGui("Add");
			Movie movie = Shown<Movie>();
			Assert.Equal("turretRepair", movie.name);
			int frame = movie.frame;
			PlayerLoop.RunFrames(3);
			Assert.NotEqual(frame, movie.frame);

			// Tapping the movie selects it: a toggle per layer, which hides and shows that layer.
			GameDriver.Tap(0, 100);
			PlayerLoop.RunFrame();
			Layer layer = movie.layers[0];
			Assert.Equal(movie.layers.Count, GUI.drawn.FindAll(e => e.kind == "Toggle").Count);
			TapGui(layer.name);
			Assert.Equal(Color.clear, layer.GetColor());
			TapGui(layer.name);
			Assert.Equal(Color.white, layer.GetColor());

			TapGui("+X");
			TapGui("-Y");
			Assert.Equal(1.1f, movie.scaleX, 3);
			Assert.Equal(0.9f, movie.scaleY, 3);
			PlayerLoop.Drag(Program.StageToPixel(0, 100), Program.StageToPixel(40, 60), 10);
			Assert.Equal(new Vector2(40, 60), new Vector2(Mathf.Round(movie.x), Mathf.Round(movie.y)));

			// A second movie selected takes the drag: pressing the first one no longer moves it (its release selects it again).
			TapGui("Add");
			GameDriver.Tap(0, 100);
			PlayerLoop.Drag(Program.StageToPixel(40, 60), Program.StageToPixel(48, 52), 10);
			Assert.Equal(new Vector2(40, 60), new Vector2(Mathf.Round(movie.x), Mathf.Round(movie.y)));

			// The slider (25,340, 300 wide) gives 0..1 for a time scale of 0..2.
			TapGui(25 + 300 * 0.25f, 350);
			Assert.Equal(0.5f, Time.timeScale, 2);

			TapGui("Del");
			Assert.Null(movie.container);
		}

		[Fact]
		public void TheColourScreenStepsTheTintSavesASwatchThatRestoresItAndGoesBackToTheMap()
		{
			if (GameDriver.Isolated()) return;
			GameDriver.Start(Played);
			VerticalDefenderGame.instance.LoadColorFiddleScreen(null);
			GameDriver.Wait(0.2f);

			// R+ stays at the top; R- (-90,-200) steps 1%; in 10x mode G- (-30,-200) steps 10%.
			GameDriver.Tap(-90, -150);
			GameDriver.Tap(-90, -200);
			Assert.True(ShowsText("R99%") && ShowsText("G100%"));
			GameDriver.Tap(-110, 184);
			Assert.True(ShowsText("10x"));
			GameDriver.Tap(-30, -200);
			GameDriver.Tap(90, -200);
			Assert.True(ShowsText("G90%") && ShowsText("A90%"));

			// Save (-110,134) adds swatch sv1 at the top right; pressing it brings its tint back.
			GameDriver.Tap(-110, 134);
			GameDriver.Tap(30, -200);
			GameDriver.Tap(30, -200);
			Assert.True(ShowsText("B80%"));
			Assert.True(ShowsText("sv1"));
			GameDriver.Tap(110, 234);
			Assert.True(ShowsText("B100%") && ShowsText("G90%") && ShowsText("R99%"));

			GameDriver.Tap(-110, 234);
			GameDriver.WaitFor("map_back");
		}

		[Fact]
		public void APatchReplacesElementsAndALayoutUntilUnloadedAndLoadsOnce()
		{
			if (GameDriver.Isolated()) return;
			GameDriver.Start(Played);
			FAtlasElement pack = Futile.atlasManager.GetElementWithName("storeGemsPack1");
			Assert.False(new MetaContainer("store", false).labels.ContainsKey("sale"));

			FPatchManager.LoadLocalPatch("store_sale", "store");
			FAtlasElement patched = Futile.atlasManager.GetElementWithName("storeGemsPack1");
			Assert.NotSame(pack, patched);
			Assert.Equal(80f, new FSprite("storeGemsPack1").width);
			Assert.Equal("SALE", new MetaContainer("store", false).labels["sale"].text);
			Assert.Throws<FutileException>(() => FPatchManager.LoadLocalPatch("store_sale", "store"));

			FPatchManager.GetPatchWithName("store_sale").Unload();
			Assert.Same(pack, Futile.atlasManager.GetElementWithName("storeGemsPack1"));
			Assert.False(new MetaContainer("store", false).labels.ContainsKey("sale"));
		}

		[Fact]
		public void TheStoresPacksAddTheirGemsToTheTotalAndDoneGoesToTheMap()
		{
			if (GameDriver.Isolated()) return;
			GameDriver.Start(Played);
			int gems = Player.instance.currentGems;
			StoreScreen store = new StoreScreen();
			ScreenManager.transitionScreen(store, ScreenSourceDirection.Instant);
			GameDriver.Wait(0.2f);

			GameDriver.Tap("storeGemsPack1");
			GameDriver.Tap("storeGemsPack3");
			Assert.Equal(gems + 125, Player.instance.currentGems);
			Assert.Equal((gems + 125).ToString(), store.labels["gem_total"].text);

			GameDriver.Tap("storeDone");
			GameDriver.WaitFor("map_back");
		}
	}
}
