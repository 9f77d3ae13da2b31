/*
 * End-to-end tests of the menu screens. Each test reruns itself on fresh game assemblies through
 * GameDriver.Isolated, starts the game on a prefs file built from lines, then taps named nodes and
 * runs frames, asserting on screen fields, Player and PlayerPrefs. Map and ThroughDoors carry a
 * test from the splash to the map, checking DtDScreenManager's transition doors at each screen
 * change. The class's own Shown searches the whole stage tree for visible nodes, so nested popups
 * and screens can be found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;
using static Tests.GameDriver;

namespace Tests
{
	/// <summary>
	/// The menu screens as the host drives them: the game started as the host starts it (GameDriver), taps
	/// on what the screen shows, and DtDScreenManager's doors around each screen change.
	/// </summary>
	[Collection("Game")]
	public class MenuTests
	{
		// A later start (has_played_tutorial set): the splash's play button goes to the map, through the doors.
		static MapScreen Map(string prefs = "")
		{
			// Played marks player 1 as past the tutorial with hints off; the test's extra lines
			// are appended after it.
			GameDriver.Start(Played + prefs);
			ThroughDoors("start_play", "map_back");
			return Shown<MapScreen>();
		}

		/// <summary>
		/// Declared in this class, so it is found before GameDriver.Shown from the using static,
		/// and every Shown call here uses it. It searches depth first and returns the first match,
		/// so a matching container wins over its children. It returns null when nothing matches.
		/// </summary>
		static T Shown<T>(FContainer parent = null) where T : FNode
		{
			parent = parent ?? Futile.stage;
			for (int i = 0; i < parent.GetChildCount(); i++) {
				FNode node = parent.GetChildAt(i);
				// Only the node's own isVisible is checked, and the search still descends into
				// containers that are not a match.
				if (node is T && node.isVisible) return (T)node;
				FContainer inner = node as FContainer;
				T found = inner == null ? null : Shown<T>(inner);
				if (found != null) return found;
			}
			return null;
		}

		/// <summary>
		/// The doors are added to VerticalDefenderGame.blackBarStage, not Futile.stage, so Shown
		/// cannot reach them. This returns null if the doors are not there, and ThroughDoors then
		/// fails on doors.T.
		/// </summary>
		static DtDScreenManager.TransitionDoors Doors()
		{
			FStage stage = VerticalDefenderGame.blackBarStage;
			for (int i = 0; i < stage.GetChildCount(); i++) {
				if (stage.GetChildAt(i) is DtDScreenManager.TransitionDoors) return (DtDScreenManager.TransitionDoors)stage.GetChildAt(i);
			}
			return null;
		}

		// Taps the button, then: the doors close and hold every touch (a second tap on the same spot starts nothing), the
		// next screen shows the node, and the doors open again and stay open.
		static void ThroughDoors(string name, string shows)
		{
			// The doors are fetched once, before the tap, and the same object is followed through
			// the whole change.
			DtDScreenManager.TransitionDoors doors = Doors();
			Vector2 pixel;
			GameDriver.WaitFor(name);
			Program.FindPixel(name, out pixel);
			// T is 0 while the doors are open. The tap must start from fully open doors.
			Assert.Equal(0f, doors.T);
			PlayerLoop.Tap(pixel);
			// The doors count as closed when T reaches 1. The loop allows at most 120 frames.
			for (int f = 0; doors.T < 1f; f++) {
				Assert.True(f < 120, "the doors did not close after " + name);
				PlayerLoop.RunFrame();
			}
			// While the doors are closed, no touch is allowed even at the stage origin.
			Assert.False(Futile.touchManager.IsTouchAllowedAt(Vector2.zero));
			// Taps the same pixel while the doors are shut. If this tap started a second change,
			// the doors would close again and the final check on T would fail.
			PlayerLoop.Tap(pixel);
			GameDriver.WaitFor(shows);
			// Open means both T back at 0 and touches accepted again. Either one alone is not
			// enough.
			for (int f = 0; doors.T > 0f || !Futile.touchManager.IsTouchAllowedAt(Vector2.zero); f++) {
				Assert.True(f < 120, "the doors did not open on " + shows);
				PlayerLoop.RunFrame();
			}
			// The screen's intro guide (half a second) has brought its buttons to their places.
			GameDriver.Wait(0.6f);
			// Still open after the wait, which shows that the tap made while the doors were shut
			// was dropped.
			Assert.Equal(0f, doors.T);
		}

		/// <summary>
		/// Runs frames, up to 180, until FStageText no longer finds the node.
		/// </summary>
		static void Gone(string name)
		{
			for (int f = 0; GameDriver.Shows(name); f++) {
				Assert.True(f < 180, name + " is still shown");
				PlayerLoop.RunFrame();
			}
		}

		/// <summary>
		/// The tap focuses the field before Input.TypeText. The short wait lets a frame take in the
		/// text.
		/// </summary>
		static void Type(string field, string text)
		{
			GameDriver.Tap(field);
			Input.TypeText(text);
			GameDriver.Wait(0.1f);
		}

		/// <summary>
		/// With no prefs, has_played_tutorial is unset, so the splash's play button loads forest_1
		/// itself rather than the map. "pause" is the level screen's node.
		/// </summary>
		[Fact]
		public void FirstRunPlayGoesStraightIntoForest1()
		{
			if (GameDriver.Isolated()) return;
			GameDriver.Start();
			ThroughDoors("start_play", "pause");
			LevelScreen level = LevelScreen.currentLevelScreen;
			Assert.Equal("forest_1", level.model.name);
			Assert.Equal(1, level.mode);
			Assert.Null(Shown<MapScreen>());
			// Written before the level loads, so the next start goes to the map (every other test here starts so).
			Assert.Equal(1, PlayerPrefs.GetInt("has_played_tutorial"));
		}

		[Fact]
		public void ProfilesShowTheirSlotsCreateRenameDeleteAndAskPremiumForSlotsTwoAndThree()
		{
			if (GameDriver.Isolated()) return;
			// Player 3 is current. Its last heart time is written as Now(), so no heart has come
			// back yet: two heart images show and the third is hidden.
			GameDriver.Start("i\tplayer\t3\n" + Pref("player_name_3", "Cat") + Pref("player_gems_3", 7) + Pref("player_level_3", 2)
				+ Pref("hearts_3", 2) + Pref("last_heart_time_3", Now()) + Pref("stars_earned_forest_1_3", 3));
			GameDriver.Tap("start_profiles");
			GameDriver.WaitFor("saves_back");
			ProfileScreen profiles = Shown<ProfileScreen>();
			Assert.Equal("Cat", profiles.labels["p3_name"].text);
			Assert.Equal("7", profiles.labels["p3_diamonds"].text);
			Assert.Equal("Level 2", profiles.labels["slot_three"].text);
			Assert.Equal("3", profiles.labels["p3_stars"].text);
			Assert.True(profiles.images["heart2_p3"].isVisible);
			Assert.False(profiles.images["heart3_p3"].isVisible);
			// Slot 1 has no profile, so it shows its add label.
			Assert.True(profiles.labels["add_new_p1"].isVisible);

			// Slots 2 and 3 ask for premium first.
			GameDriver.Tap("p2");
			Assert.NotNull(Shown<Upsell>());
			GameDriver.Tap("premium_close");
			Assert.Null(Shown<Upsell>());
			// Closing the upsell leaves slot 2 uncreated.
			Assert.False(Player.HasPlayer(2));

			// An empty slot asks for a name and creates the profile.
			GameDriver.Tap("p1");
			Type("name", "Ann");
			GameDriver.Tap("confirm_okay");
			Assert.Null(Shown<GenericPopup>());
			Assert.Equal("Ann", Player.GetNameForPlayer(1));
			// A newly created profile becomes the current player.
			Assert.Equal(1, Player.instance.GetPlayerIndex());
			Assert.Equal("Ann", profiles.labels["p1_name"].text);

			GameDriver.Tap("editProfile3");
			Type("name", "Cy");
			GameDriver.Tap("confirm_okay");
			Assert.Equal("Cy", profiles.labels["p3_name"].text);
			// Editing slot 3 also makes it the current player again.
			Assert.Equal(3, Player.instance.GetPlayerIndex());

			// Delete asks first; cancel keeps the profile, okay wipes it and moves to another.
			GameDriver.Tap("deleteProfile3");
			Assert.Equal("Warning!", Shown<GenericPopup>().labels["header"].text);
			Assert.Equal(" this profile?", Shown<GenericPopup>().labels["line3"].text);
			GameDriver.Tap("confirm_cancel");
			Assert.True(Player.HasPlayer(3));
			GameDriver.Tap("deleteProfile3");
			GameDriver.Tap("confirm_okay");
			Assert.False(Player.HasPlayer(3));
			// The deleted slot's gems pref reads 0 after the wipe.
			Assert.Equal(0, PlayerPrefs.GetInt("player_gems_3"));
			// After the delete, the current player moves to slot 1, the other profile left.
			Assert.Equal(1, Player.instance.GetPlayerIndex());

			GameDriver.Tap("saves_back");
			GameDriver.WaitFor("start_play");
			Assert.Null(Shown<ProfileScreen>());
		}

		[Fact]
		public void TheMapShowsLevelsStarsAndHudAndALaterVisitTheUpsell()
		{
			if (GameDriver.Isolated()) return;
			// The config file is given through PlayerLoop.settings before the game starts. A
			// probability of 1 makes the upsell show on every later map.
			string config = Path.GetTempFileName();
			File.WriteAllText(config, "ad_upsell_probability=1\n");
			PlayerLoop.settings["config"] = config;
			// Two levels unlocked: forest_1 won with 3 stars, forest_2 with 4 (heroic).
			MapScreen map = Map(Pref("level_unlock_1", 2) + Pref("stars_earned_forest_1_1", 3) + Pref("stars_earned_forest_2_1", 4)
				+ Pref("player_gems_1", 9) + Pref("player_xp_1", 50) + Pref("hearts_1", 3) + Pref("last_heart_time_1", Now()));
			Assert.Equal("***", map.labels["forest_1_stars"].text);
			Assert.Equal("*** heroic", map.labels["forest_2_stars"].text);
			// forest_3 is open but unplayed, so its label is empty; forest_4 is past the unlock
			// count and shows locked.
			Assert.Equal("", map.labels["forest_3_stars"].text);
			Assert.Equal("locked", map.labels["forest_4_stars"].text);
			PersistentUI hud = Shown<PersistentUI>();
			Assert.Equal("9", hud.labels["gem_total"].text);
			Assert.Equal("3/5", hud.labels["hearts_total"].text);
			Assert.True(hud.labels["hearts_timer"].isVisible);
			// The heart time was written as Now() just before the start, so the countdown has lost
			// only a few seconds. The pattern passes for 19:50 to 19:59.
			Assert.Matches("^19:5[0-9]$", hud.labels["hearts_timer"].text);
			Assert.Equal("1", hud.labels["levelNumber"].text);
			// The total counts at most 3 stars a level: 3 from forest_1 plus 3 of forest_2's 4
			// gives 6.
			Assert.Equal("6/60", hud.labels["star_total"].text);
			// The XP bar's scaleX is the XP over player level 1's threshold, compared to three
			// decimals.
			Assert.Equal(50f / PlayerLevelModel.Find(1).threshold, hud.progress["xp"].scaleX, 3);
			// The first map of a run shows nothing more.
			GameDriver.Wait(0.5f);
			Assert.Null(Shown<Upsell>());

			// The daily challenge: its first alert, then its preview.
			GameDriver.Tap("map_dailyChallenge");
			Assert.Equal("Daily Challenge!", Shown<GenericPopup>().labels["header"].text);
			// The alert's okay leads through the doors to the daily challenge's preview.
			ThroughDoors("alert_okay", "levelPreview_back");
			Assert.Equal(LevelChallengeModel.GetDailyChallenge(), Shown<LevelPreviewScreen>().dailyChallenge);
			Assert.True(GameDriver.Shows("lvlPreview_dailyChallenge"));
			LevelPreviewScreen preview = Shown<LevelPreviewScreen>();

			// A later map shows the upsell (remote config: always).
			ThroughDoors("levelPreview_back", "map_back");
			// The preview left behind no longer ticks its challenge time nor pulses its free spin timer.
			string time = preview.labels["time_value"].text;
			// The values are sampled after the preview has been left, then compared after 1.2
			// seconds.
			float pulse = preview.labels["booster_timer"].scale;
			GameDriver.Wait(1.2f);
			Assert.Equal(time, preview.labels["time_value"].text);
			Assert.Equal(pulse, preview.labels["booster_timer"].scale);
			// The upsell comes after the doors open, so the test waits for its close button.
			GameDriver.WaitFor("premium_close");
			GameDriver.Tap("premium_close");
			Assert.Null(Shown<Upsell>());

			ThroughDoors("map_back", "start_play");
			Assert.Null(Shown<MapScreen>());
		}

		[Fact]
		public void ThePreviewShowsItsLevelModesAndSkullsAndPlaysTheChosenMode()
		{
			if (GameDriver.Isolated()) return;
			// Five stars on forest_2: the third preview star shows full.
			Map(Pref("level_unlock_1", 2) + Pref("stars_earned_forest_2_1", 5));
			ThroughDoors("forest_2", "levelPreview_play");
			LevelPreviewScreen preview = Shown<LevelPreviewScreen>();
			LevelModel level = preview.level;
			Assert.Equal("LEVEL 2", preview.labels["levelNumber"].text);
			Assert.True(preview.images["levelPreview_wildGrove_header"].isVisible);
			Assert.False(preview.images["levelPreview_dustyPlains_header"].isVisible);
			Assert.True(preview.images["preview_star3_full"].isVisible);
			// The level model writes commas in its quotes as '^'. The preview shows them as
			// commas.
			Assert.Equal(level.bronson1.Replace('^', ','), preview.labels["quote_line_one"].text);
			Assert.True(preview.labels["quote_line_one"].isVisible);

			GameDriver.Tap("mode2");
			Assert.Equal(2, preview.mode);
			// Each mode tab loads that challenge set's bonus cash and turns on its challenges;
			// mode 2 also hides the quote.
			Assert.Equal(level.heroicChallenge.bonusCash, preview.bonusCoins);
			Assert.True(ChallengeModel.IsChallengeActive(level.heroicChallenge.challenges[0]));
			Assert.True(preview.labels["bonusXP"].isVisible);
			Assert.False(preview.labels["quote_line_one"].isVisible);
			GameDriver.Tap("mode3");
			Assert.Equal(level.masterChallenge.bonusCash, preview.bonusCoins);
			Assert.True(ChallengeModel.IsChallengeActive(level.masterChallenge.challenges[1]));

			// Custom mode: the skull screen turns challenges on, totals their XP, and archives them on close.
			GameDriver.Tap("mode4");
			// Custom mode starts with no challenge active until skulls are chosen.
			Assert.Empty(ChallengeModel.GetActiveChallenges());
			GameDriver.Tap("specialMode");
			SkullSelectScreen skulls = Shown<SkullSelectScreen>();
			GameDriver.Tap("nolaser");
			GameDriver.Tap("nopeashooter");
			int bonus = 0;
			// The expected text sums each active challenge's xpBonus times 100, truncated
			// challenge by challenge: bonuses of 0.1 and 0.2 would give "+30%".
			foreach (ChallengeModel c in ChallengeModel.GetActiveChallenges()) bonus += (int)(c.xpBonus * 100);
			Assert.Equal(2, ChallengeModel.GetActiveChallenges().Count);
			Assert.True(ChallengeModel.IsChallengeActive("nolaser"));
			Assert.Equal("XP MULTIPLIER: +" + bonus + "%", skulls.labels["bonusValue"].text);
			Assert.Equal("2", skulls.labels["skullsActiveValue"].text);
			GameDriver.Tap("popupSkulls_close");
			Assert.Null(Shown<SkullSelectScreen>());
			// Closing the skull screen copies the active challenges string to player 1's archive
			// key.
			Assert.Equal(PlayerPrefs.GetString("active_challenges"), PlayerPrefs.GetString("archived_challenges_1"));
			Assert.Equal("2", preview.labels["skullsActiveNumber"].text);
			Assert.Equal("XP MULTIPLIER: +" + bonus + "%", preview.labels["bonusXP"].text);

			GameDriver.Tap("levelPreview_play");
			GameDriver.WaitFor("pause");
			Assert.Equal(4, LevelScreen.currentLevelScreen.mode);
			// Starting the level spends one heart, leaving 4.
			Assert.Equal(4, Player.instance.GetHearts());
			Assert.True(ChallengeModel.IsChallengeActive("nopeashooter"));
		}

		/// <summary>
		/// Opens nothing itself. It expects the booster screen to be showing, taps the slot toggle,
		/// and waits up to 300 frames for the reels to stop.
		/// </summary>
		static void Spin(BoosterScreen slots)
		{
			Vector2 pixel;
			// The pixel is kept so that the same spot can be tapped again once the reels stop.
			Program.FindPixel("slot", out pixel);
			GameDriver.Tap("slot");
			Assert.True(slots.isSpinning);
			for (int f = 0; slots.isSpinning; f++) {
				Assert.True(f < 300, "the reels did not stop");
				PlayerLoop.RunFrame();
			}
			// While the reward drops in, a tap on the spin toggle neither spins nor charges.
			int gems = Player.instance.currentGems;
			PlayerLoop.Tap(pixel);
			Assert.False(slots.isSpinning);
			Assert.Equal(gems, Player.instance.currentGems);
			// Lets the reward finish dropping in before the next tap.
			GameDriver.Wait(0.4f);
		}

		[Fact]
		public void TheSlotMachineSpinsUpgradesAndEquipsIntoThePreviewSlot()
		{
			if (GameDriver.Isolated()) return;
			Map(Pref("player_gems_1", 6));
			ThroughDoors("forest_1", "levelPreview_play");
			LevelPreviewScreen preview = Shown<LevelPreviewScreen>();
			// "NOW!" means the free spin is due.
			Assert.Equal("NOW!", preview.labels["booster_timer"].text);

			// No free spin used yet: it is due, and costs nothing.
			GameDriver.Tap("booster2");
			GameDriver.Wait(0.6f);
			BoosterScreen slots = Shown<BoosterScreen>();
			FToggle slot = slots.slotContainer.toggles["slot"];
			Assert.Equal("freeSpin", slot.state);
			Spin(slots);
			Assert.Equal(6, Player.instance.currentGems);
			Assert.Equal(0, Player.BonusSpins);
			// The free spin stamps LAST_FREE_BOOST_UPDATE with the current time, checked here to
			// within ten seconds.
			Assert.True(Now() - PlayerPrefs.GetInt(BoosterScreen.LAST_FREE_BOOST_UPDATE) < 10);
			// Then spin again for a gem, until a common (silver) boost comes up (three of a kind gives gold).
			Assert.Equal("spinAgain", slot.state);
			int gems = 6;
			MetaContainer reward = slots.rewardContainer;
			// Always spins at least once and at most four times. Each paid spin costs one gem:
			// from 6, four spins leave 2, so the gold upgrade can still be paid.
			for (int tries = 0; tries == 0 || reward.labels["rarity"].text != "COMMON"; tries++) {
				Assert.True(tries < 4, "no common boost in four spins");
				Spin(slots);
				Assert.Equal(--gems, Player.instance.currentGems);
			}

			// Going gold costs a gem.
			string silver = reward.labels["boost_name"].text;
			GameDriver.Tap("slot_max");
			Assert.Equal(--gems, Player.instance.currentGems);
			Assert.Equal("RARE!", reward.labels["rarity"].text);
			Assert.Equal("Gold " + silver, reward.labels["boost_name"].text);
			// After going gold, the max button hides, so gold cannot be bought twice.
			Assert.False(reward.buttons["slot_max"].isVisible);

			GameDriver.Tap("slot_equip");
			Gone("slot_equip");
			// Slot index 1 is the preview's booster2, the toggle that opened the machine.
			BoostModel boost = BoostModel.slots[1];
			Assert.Equal(BoostModel.Quality.gold, boost.quality);
			Assert.Equal("Gold " + silver, boost.displayName);
			Assert.Equal("goldBoost", preview.toggles["booster2"].state);
			Assert.Equal(boost.DisplayName, preview.images["booster_icon_2"].element.name);

			// The free spin is used: the next one costs gems, and too few open the gem popup.
			Player.instance.SetGems(2);
			GameDriver.Tap("booster3");
			GameDriver.Wait(0.6f);
			// In the "spin" state a spin is paid. With two gems it is refused without charge, and
			// the gem popup opens over the machine.
			Assert.Equal("spin", slot.state);
			GameDriver.Tap("slot");
			Assert.False(slots.isSpinning);
			Assert.Equal(2, Player.instance.currentGems);
			Assert.NotNull(Shown<GemPopup>());
			Assert.True(slot.isVisible);
		}

		[Fact]
		public void UpgradesBuyStatLevelsWithSkillPointsResetAndReturnToTheMap()
		{
			if (GameDriver.Isolated()) return;
			Map();
			ThroughDoors("map_upgrade", "metaupgrades_done");
			UpgradeScreen upgrades = Shown<UpgradeScreen>();
			// The label shows free points over total, both the total of player level 1 at the
			// start.
			int points = PlayerLevelModel.Find(1).TotalSkillPoints;
			Assert.Equal(points + " / " + points, upgrades.labels["skill_points"].text);
			// Tabs are tapped from 7 down to 1. tree % 7 + 1 is the next tab, wrapping around: for
			// 7 it checks that tab 1 is off, and for 1 that tab 2 is off.
			for (int tree = 7; tree >= 1; tree--) {
				GameDriver.Tap("tree" + tree);
				Assert.Equal("on", upgrades.toggles["tree" + tree].state);
				Assert.True(upgrades.containers[UpgradeScreen.keys[tree - 1]].isVisible);
				Assert.Equal("off", upgrades.toggles["tree" + (tree % 7 + 1)].state);
			}

			// The cannon: the blast radius costs 3 points, the price 1; a second blast level (3) is refused.
			GameDriver.Tap("tree3");
			// From the asserts, the total is 4: blast costs 3 and leaves 1. A second blast at 3 is
			// refused, and price at 1 leaves 0.
			GameDriver.Tap("buy_4");
			Assert.Equal(1, Player.instance.GetUpgrade("cannon", "blast"));
			Assert.Equal((points - 3) + " / " + points, upgrades.labels["skill_points"].text);
			Assert.Equal("3", upgrades.labels["cost_4"].text);
			Assert.True(upgrades.images["upgrade_4_jewel_1"].isVisible);
			GameDriver.Tap("buy_4");
			Assert.Equal(1, Player.instance.GetUpgrade("cannon", "blast"));
			GameDriver.Tap("buy_1");
			Assert.Equal(1, Player.instance.GetUpgrade("cannon", "price"));
			Assert.Equal(0, UpgradeScreen.CalculateFreeSP());

			// The reset refunds every point and sets the cannon's levels back to 0.
			GameDriver.Tap("metwupgrades_reset");
			Assert.Equal(0, Player.instance.GetUpgrade("cannon", "blast"));
			Assert.Equal(points + " / " + points, upgrades.labels["skill_points"].text);

			// The dam's start coins, three levels: the texts show whole percents.
			GameDriver.Tap("tree1");
			GameDriver.Tap("buy_2");
			GameDriver.Tap("buy_2");
			// After two of the three levels, the next-level text shows the third's whole percent.
			Assert.Equal("NEXT: 15%", upgrades.labels["next_2"].text);
			GameDriver.Tap("buy_2");
			Assert.Equal("15% more coins.", upgrades.labels["desc_2_line_2"].text);

			ThroughDoors("metaupgrades_done", "map_back");
			Assert.Null(Shown<UpgradeScreen>());
		}

		[Fact]
		public void TheBestiaryShowsSeenCreepsSilhouettesTheRestScrollsAndCloses()
		{
			if (GameDriver.Isolated()) return;
			// Seen flags for player 1. Seen creeps show in colour with stats, and the rest stay
			// silhouettes.
			Map(Pref("creep_seen_14_1", 1) + Pref("boss_seen_bear_1", 1));
			ThroughDoors("map_bestiary", "bestiary_close");
			BestiaryScreen bestiary = Shown<BestiaryScreen>();
			// The mouse is selected on opening; unseen, it is a black silhouette with no stats.
			Assert.Equal("offSelected", bestiary.scroll.toggles["bestiary_mouse"].state);
			Assert.Equal(Color.black, bestiary.images["bestiary_mouseBody_unlocked"].color);
			Assert.Equal("??????", bestiary.labels["animal_name"].text);
			Assert.Equal("on", bestiary.scroll.toggles["bestiary_rabbit"].state);
			Assert.Equal("on", bestiary.scroll.toggles["bestiary_bearBoss"].state);

			GameDriver.Tap("bestiary_bearBoss");
			Assert.Equal("Sarge", bestiary.labels["animal_name"].text);
			Assert.True(bestiary.images["bestiary_boss_icon"].isVisible);

			// A drag scrolls the strip and selects nothing.
			float x = bestiary.scroll.x;
			// A leftward drag of 200 stage units along the strip, in 15 steps. The strip must move
			// more than 150, and the selection must stay where it was.
			PlayerLoop.Drag(Program.StageToPixel(100, -234), Program.StageToPixel(-100, -234), 15);
			GameDriver.Wait(0.5f);
			Assert.True(bestiary.scroll.x < x - 150);
			Assert.Equal("onSelected", bestiary.scroll.toggles["bestiary_bearBoss"].state);

			GameDriver.Tap("bestiary_rabbit");
			Assert.Equal("onSelected", bestiary.scroll.toggles["bestiary_rabbit"].state);
			Assert.Equal("on", bestiary.scroll.toggles["bestiary_bearBoss"].state);
			Assert.Equal(Color.white, bestiary.images["bestiary_rabbitBody_unlocked"].color);
			Assert.Equal("Rabbit", bestiary.labels["animal_name"].text);
			Assert.False(bestiary.images["bestiary_boss_icon"].isVisible);
			Assert.True(bestiary.images["bestiary_health_square1"].isVisible);

			ThroughDoors("bestiary_close", "map_back");
			Assert.Null(Shown<BestiaryScreen>());
		}

		[Fact]
		public void SettingsToggleSoundMusicAndTutorialsSavedForTheNextStartAndConnect()
		{
			if (GameDriver.Isolated()) return;
			// Read back from the saved settings at the start: sound off.
			Map(Pref("sound_enabled", 0));
			// DamMusic keeps its instance in a private static field, read here by reflection to
			// reach its AudioSource.
			AudioSource music = ((DamMusic)typeof(DamMusic).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).audio;
			Assert.True(music.isPlaying);
			GameDriver.Tap("map_settings");
			SettingsScreen settings = Shown<SettingsScreen>();
			// sound_enabled 0 turns the SFX toggle off; music has no pref, so it is on. Tutorials
			// are off from Played.
			Assert.Equal("off", settings.toggles["settingsSFX"].state);
			Assert.Equal("on", settings.toggles["settingsVolume"].state);
			Assert.Equal("off", settings.toggles["settingsTutorial"].state);

			GameDriver.Tap("settingsSFX");
			Assert.Equal("on", settings.toggles["settingsSFX"].state);
			Assert.True(FSoundManager.SOUND_ENABLED);
			GameDriver.Tap("settingsVolume");
			Assert.False(music.isPlaying);
			GameDriver.Tap("settingsVolume");
			Assert.True(music.isPlaying);
			// The third tap leaves music off, so the saved music_enabled is 0.
			GameDriver.Tap("settingsVolume");
			Assert.Equal("off", settings.toggles["settingsVolume"].state);
			Assert.False(music.isPlaying);
			GameDriver.Tap("settingsTutorial");
			Assert.Equal("on", settings.toggles["settingsTutorial"].state);
			Assert.True(Player.instance.IsTutorialEnabled);
			// Saved to the prefs file, which the next start reads.
			string saved = File.ReadAllText(PlayerPrefs.filePath);
			Assert.Contains(Pref("sound_enabled", 1), saved);
			Assert.Contains(Pref("music_enabled", 0), saved);
			Assert.Contains(Pref("tutorial_enabled", 1), saved);

			// Connect signs in to the achievements service, then shows its UI.
			GameDriver.Tap("settings_connect");
			Assert.Equal("on", settings.toggles["settings_connect"].state);
			// The second tap opens the service's UI; nothing is asserted for it.
			GameDriver.Tap("settings_connect");

			GameDriver.Tap("settings_close");
			Assert.Null(Shown<SettingsScreen>());
			Assert.NotNull(Shown<MapScreen>());
		}

		/// <summary>
		/// Opens the hearts popup from the HUD and waits out its half-second intro.
		/// </summary>
		static void Hearts()
		{
			GameDriver.Tap("map_addHearts");
			GameDriver.WaitFor("moreHearts_close");
			GameDriver.Wait(0.6f);
		}

		[Fact]
		public void TheHudsGemAndHeartPopupsOfferPurchasesUnpaidTheEmailWidgetAndTheAdRefill()
		{
			if (GameDriver.Isolated()) return;
			// The price prefs are strings and are shown exactly as stored.
			Map(Pref("player_gems_1", 3) + Pref("hearts_1", 2) + Pref("last_heart_time_1", Now()) + Pref("smallGems_price", "1.99")
				+ Pref("mediumGems_price", "4.99") + Pref("largeGems_price", "9.99") + Pref("premiumPackage_price", "2.99"));
			GameDriver.Tap("map_addGems");
			GameDriver.WaitFor("pre_moreGems_gem1");
			GameDriver.Wait(0.6f);
			// PremiumGemPopup is a GemPopup, so its labels and emailWidget are read through that
			// type.
			GemPopup gems = Shown<PremiumGemPopup>();
			Assert.Equal("1.99", gems.labels["gem1_cost"].text);
			Assert.Equal("9.99", gems.labels["gem3_cost"].text);
			Assert.Equal("2.99", gems.labels["infiniteHearts_cost"].text);

			// The email goes out only past the age gate; the server's answer shows the thanks.
			EmailWidget email = gems.emailWidget;
			Type("emailButton", "ann@example.com");
			Assert.True(email.entryScreen.isVisible);
			// Until the verification toggle is on, the submit toggle does not turn on and the
			// email is not sent.
			GameDriver.Tap("verificationToggle");
			Assert.Equal("on", email.entryScreen.toggles["submitToggle"].state);
			GameDriver.Tap("submitToggle");
			GameDriver.Wait(0.2f);
			Assert.False(email.entryScreen.isVisible);
			Assert.True(GameDriver.Shows("email_thanks"));
			GameDriver.Tap("pre_moreGems_close");
			Gone("pre_moreGems_close");

			Hearts();
			// The refill tops the hearts up from 2 to 5 and closes the popup.
			GameDriver.Tap("moreHearts_refill");
			Gone("moreHearts_close");
			Assert.Equal(5, Player.instance.GetHearts());
			Hearts();
			GameDriver.Tap("moreHearts_close");
			Gone("moreHearts_close");
		}

		[Fact]
		public void GenericPopupsOfTheMapAndPreviewCloseByOkayOrCancel()
		{
			if (GameDriver.Isolated()) return;
			// Three stars on forest_1: heroic (mode 2) is open, master and custom are locked.
			Map(Pref("stars_earned_forest_1_1", 3));
			// The daily challenge's first alert: cancel closes it.
			GameDriver.Tap("map_dailyChallenge");
			Assert.Equal("Daily Challenge!", Shown<GenericPopup>().labels["header"].text);
			// The first alert's generic_close closes it without opening the preview.
			GameDriver.Tap("generic_close");
			Assert.Null(Shown<GenericPopup>());
			Assert.NotNull(Shown<MapScreen>());

			// Locked tabs (3 stars: master and custom locked) show why, keep the mode, and hold other touches.
			ThroughDoors("forest_1", "levelPreview_play");
			LevelPreviewScreen preview = Shown<LevelPreviewScreen>();
			GameDriver.Tap("mode3");
			GenericPopup locked = Shown<GenericPopup>();
			Assert.Equal("Master Mode Locked", locked.labels["header"].text);
			Assert.Equal("locked", preview.toggles["mode3"].state);
			// A locked tab keeps the current mode (1) and turns on no challenges.
			Assert.Equal(1, preview.mode);
			Assert.Empty(ChallengeModel.GetActiveChallenges());
			// The popup holds the tap on back: after half a second the same preview is still
			// shown.
			GameDriver.Tap("levelPreview_back");
			GameDriver.Wait(0.5f);
			Assert.Same(preview, Shown<LevelPreviewScreen>());
			GameDriver.Tap("alert_okay");
			Assert.Null(Shown<GenericPopup>());

			GameDriver.Tap("mode4");
			Assert.Equal("Custom Mode Locked", Shown<GenericPopup>().labels["header"].text);
			GameDriver.Tap("generic_close");
			Assert.Null(Shown<GenericPopup>());
			Assert.Equal("locked", preview.toggles["mode4"].state);
			// Heroic is open with three stars, so its tab switches the mode.
			GameDriver.Tap("mode2");
			Assert.Equal(2, preview.mode);
			Assert.Equal("on", preview.toggles["mode2"].state);
		}
	}
}
