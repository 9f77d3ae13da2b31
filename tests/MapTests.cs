using UnityEngine;
using Xunit;
using static Tests.GameDriver;

namespace Tests
{
	/// <summary>
	/// The map as the game shows it: the game started as the host starts it (GameDriver), the
	/// map reached by the splash's play button, and taps and drags through Futile's touches.
	/// </summary>
	[Collection("Game")]
	public class MapTests
	{
		// Profile 1 with its first levels beaten (and the prefs lines given), tutorials off, on the map the splash's play
		// button loads (the first map of a run shows no upsell or ad), once the doors are open.
		static MapScreen StartOnMap(int levelsBeaten, string prefs = "")
		{
			GameDriver.Start(GameDriver.Played + "i\tlevel_unlock_1\t" + levelsBeaten + "\n" + prefs);
			GameDriver.ToMap();
			return Shown<MapScreen>();
		}

		static void Drag(Vector2 from, Vector2 to)
		{
			PlayerLoop.Drag(Program.StageToPixel(from.x, from.y), Program.StageToPixel(to.x, to.y), 15);
		}

		[Fact]
		public void ALevelButtonOpensThePreviewOfItsLevelOnlyWhenTheLevelIsOpen()
		{
			if (GameDriver.Isolated()) return;
			MapScreen map = StartOnMap(2);
			Assert.Equal("locked", map.labels["forest_4_stars"].text);

			GameDriver.Tap("forest_4");
			GameDriver.Wait(2f);
			Assert.Same(map, Shown<MapScreen>());
			Assert.Null(Shown<LevelPreviewScreen>());

			GameDriver.Tap("forest_3");
			GameDriver.WaitFor("levelPreview_play");
			Assert.Null(Shown<MapScreen>());
			Assert.Equal("forest_3", Shown<LevelPreviewScreen>().level.name);
		}

		[Fact]
		public void TheMapReportsTheStarsOfEachLevelAndZoneToTheAchievementsListening()
		{
			if (GameDriver.Isolated()) return;
			// A heroic win on forest_2: 4 stars for the level, 3 of them count for its zone.
			MapScreen map = StartOnMap(3, "i\tstars_earned_forest_1_1\t3\ni\tstars_earned_forest_2_1\t4\n");
			Assert.Equal("*** heroic", map.labels["forest_2_stars"].text);

			// The scene's Star Collector counts forest_1's stars, Forest Explorer those of the forest.
			Assert.Equal(3, AchievementService.steps["achievement_star_collector"]);
			Assert.Equal(6, AchievementService.steps["achievement_forest_explorer"]);
		}

		[Fact]
		public void ADragScrollsTheMapWhileItsScrollerIsOnAndOpensNoLevel()
		{
			if (GameDriver.Isolated()) return;
			MapScreen map = StartOnMap(0);
			FButton level = map.buttons["forest_8"];
			Vector2 start = level.LocalToGlobal(Vector2.zero);
			Vector2 end = start - new Vector2(0, 60);

			map.scroller.isEnabled = false;
			Drag(start, end);
			GameDriver.Wait(1f);
			Assert.Equal(start, level.LocalToGlobal(Vector2.zero));

			// The map opens at its bottom (forest_1); the drag down moves the level with the finger, so it ends on it.
			map.scroller.isEnabled = true;
			Drag(start, end);
			Assert.True(level.ContainsGlobalPoint(end));
			GameDriver.Wait(2f);
			Assert.True(level.LocalToGlobal(Vector2.zero).y < start.y - 40);
			Assert.Same(map, Shown<MapScreen>());
			Assert.Null(Shown<LevelPreviewScreen>());
		}
	}
}
