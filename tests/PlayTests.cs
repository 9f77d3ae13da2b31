using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Playing a level: the game started as the host starts it, the level opened from the
	/// map's button and its preview's play button, then taps on the dam, the turret popups, the wave panel and the pause
	/// popup. Long stretches of play run unpaced (frames as fast as they go; game time still 1/60 s a frame).
	/// </summary>
	[Collection("Game")]
	public class PlayTests
	{
		const string Profile = GameDriver.Played + "i\tlevel_unlock_1\t9\n";

		static void Start(string prefs)
		{
			GameDriver.Start(prefs);
			// An exception in the game's frame fails the test instead of being logged.
			PlayerLoop.throwErrors = true;
		}

		// Profile 1 past the first-run tutorial (plus the prefs lines given) on the map, then the level's preview and play.
		static LevelScreen Play(string level, string prefs = "")
		{
			Start(Profile + prefs);
			GameDriver.Tap("start_play");
			GameDriver.WaitFor("map_back");
			Settle();
			return PlayFromPreview(level);
		}

		static LevelScreen PlayFromPreview(string level)
		{
			if (!GameDriver.Shows("levelPreview_play")) GameDriver.Tap(level);
			GameDriver.WaitFor("levelPreview_play");
			Settle();
			GameDriver.Tap("levelPreview_play");
			GameDriver.WaitFor("pause");
			Settle();
			return LevelScreen.currentLevelScreen;
		}

		// Until the transition doors are open (touches pass again), then the screen's intro guide.
		static void Settle()
		{
			Vector2 door;
			for (int f = 300; FStageText.Find("transition_doorLeft", out door) && door.x > -159.5f && f > 0; f--) PlayerLoop.RunFrame();
			GameDriver.Wait(0.6f);
		}

		// The empty slot's point on the dam at rest: slots 1..5 are the lanes at x -110..110.
		static void TapSlot(int slot)
		{
			GameDriver.Tap((slot - 3) * 55f, -200f);
		}

		// The turret popup on an empty slot, the kind tapped once to choose it and once to buy it.
		static void Buy(int slot, string kind)
		{
			TapSlot(slot);
			GameDriver.Tap(kind);
			GameDriver.Tap(kind);
			GameDriver.Wait(0.1f);
		}

		static void Run(float seconds)
		{
			PlayerLoop.paced = false;
			GameDriver.Wait(seconds);
			PlayerLoop.paced = true;
		}

		// Unpaced frames until the condition holds; fails after that much game time.
		static void RunUntil(System.Func<bool> done, float seconds, string what)
		{
			PlayerLoop.paced = false;
			for (int f = (int)(seconds / PlayerLoop.frameSeconds); !done(); f--) {
				Assert.True(f > 0, what + " did not happen; the screen:\n" + FStageText.Describe());
				PlayerLoop.RunFrame();
			}
			PlayerLoop.paced = true;
		}

		static T Shown<T>() where T : FNode
		{
			for (int i = Futile.stage.GetChildCount() - 1; i >= 0; i--) {
				T node = Futile.stage.GetChildAt(i) as T;
				if (node != null) return node;
			}
			return null;
		}

		static AudioSource Music()
		{
			return Scenes.music.audio;
		}

		// The topmost visible node of that name (its data) on the game's stage.
		static T Node<T>(string name, FNode node = null) where T : FNode
		{
			if (node == null) {
				node = Node<T>(name, Futile.stage);
				Assert.True(node != null, name + " not shown");
				return (T)node;
			}
			if (!node.isVisible) return null;
			for (int i = node is FContainer ? ((FContainer)node).GetChildCount() - 1 : -1; i >= 0; i--) {
				T found = Node<T>(name, ((FContainer)node).GetChildAt(i));
				if (found != null) return found;
			}
			return node is T && name.Equals(node.data) ? (T)node : null;
		}

		static string Label(string name)
		{
			return Node<FLabel>(name).text;
		}

		[Fact]
		public void PlaySpendsAHeartAndTheBoostsAndStartsWithTheLevelsCoinsHealthMusicAndIntro()
		{
			if (GameDriver.Isolated()) return;
			// Piggy Bank (+20% coins), Sturdy Dam (+20% health), Discount; dam upgrades start coins and health at level 2 (+10%).
			LevelScreen level = Play("forest_2", "i\thearts_1\t3\ni\tlast_heart_time_1\t" + GameDriver.Now() + "\ns\tEQUIPPED_BOOSTS_KEY1\t4,5,1\n"
				+ "i\t1_dam_startcoins\t2\ni\t1_dam_damhealth\t2\n");

			Assert.Equal(2, Player.instance.GetHearts());
			Assert.Equal("0,0,0", PlayerPrefs.GetString("EQUIPPED_BOOSTS_KEY1"));
			Assert.Equal("moneysaver1", BoostModel.slots[0].name);
			// forest_2: 420 coins and 1000 health, each times 1 + 0.1 + 0.2.
			Assert.Equal(546, level.dam.GetWallet());
			Assert.Equal("546", Label("currency"));
			Assert.Equal(1300f, level.dam.damHealth.GetMaxHealth());
			Assert.Equal("Forest", Music().clip.name);
			Assert.True(Music().isPlaying);
			Assert.True(level.interfaceScreen.animations["intro"].animation.frame > 0);
		}

		[Fact]
		public void PlayWithNoHeartLeftShowsTheOutOfHeartsPopupInstead()
		{
			if (GameDriver.Isolated()) return;
			Start(Profile + "i\thearts_1\t0\ni\tlast_heart_time_1\t" + GameDriver.Now() + "\n");
			GameDriver.Tap("start_play");
			GameDriver.WaitFor("map_back");
			Settle();
			GameDriver.Tap("forest_2");
			GameDriver.WaitFor("levelPreview_play");
			Settle();
			GameDriver.Tap("levelPreview_play");
			GameDriver.WaitFor("moreHearts_close");
			Assert.Equal("YOU ARE OUT OF HEARTS!", Label("header"));
			GameDriver.Wait(1f);
			Assert.Null(LevelScreen.currentLevelScreen);
			Assert.Equal(0, Player.instance.GetHearts());
		}

		[Fact]
		public void AnEmptySlotOpensTheTurretPopupWhereATurretIsChosenThenBoughtOrRefusedWhenShort()
		{
			if (GameDriver.Isolated()) return;
			LevelScreen level = Play("forest_6");
			level.dam.SetWallet(100);
			TapSlot(3);
			GameDriver.WaitFor("buyTurret_close");
			string[] kinds = { "pellet", "cannon", "flame", "crossbow", "shotgun", "laser" };
			string[] costs = { "pellet_cost", "cannon_cost", "flamer_cost", "crossbow_cost", "shotgun_cost", "laser_cost" };
			string[] prices = { "80", "120", "130", "140", "110", "160" };
			string describe = FStageText.Describe();
			for (int i = 0; i < kinds.Length; i++) {
				Assert.Contains("FToggle " + kinds[i] + " [off]", describe);
				Assert.Equal(prices[i], Label(costs[i]));
				// Prices over the 100 coins held are red.
				Assert.Equal(i == 0 ? Color.white : new Color(1f, .28125f, .28125f), Node<FLabel>(costs[i]).color);
			}
			// The popup pauses play.
			Assert.Equal(0f, Time.timeScale);

			// Too dear: the first tap shows the stats and the "out" state, the second the not-enough-coins alert.
			GameDriver.Tap("cannon");
			Assert.Contains("FToggle cannon [out]", FStageText.Describe());
			Assert.Equal("CANNON", Label("turretName"));
			GameDriver.Tap("cannon");
			GameDriver.WaitFor("generic_close");
			Assert.Equal("Not enough coins!", Label("header"));
			GameDriver.Tap("generic_close");
			Assert.Null(level.dam.turrets[2].gun);

			GameDriver.Tap("pellet");
			Assert.Contains("FToggle pellet [on]", FStageText.Describe());
			Assert.Equal("PELLET GUN", Label("turretName"));
			Assert.Equal(100, level.dam.GetWallet());
			GameDriver.Tap("pellet");
			GameDriver.Wait(0.1f);
			Assert.Equal("ballistic_1", level.dam.turrets[2].gun.model.name);
			Assert.Equal(20, level.dam.GetWallet());
			Assert.False(level.hasPopup);
			Assert.Equal(1f, Time.timeScale);
		}

		[Fact]
		public void TheChallengeLocksCloseTheirTurretKinds()
		{
			if (GameDriver.Isolated()) return;
			LevelScreen level = Play("forest_6");
			ChallengeModel.ActivateChallenge("nocannon");
			ChallengeModel.ActivateChallenge("noshotgun");
			ChallengeModel.ActivateChallenge("therecanbeonlyone");
			TapSlot(3);
			GameDriver.WaitFor("buyTurret_close");
			string describe = FStageText.Describe();
			Assert.Contains("FToggle cannon [locked]", describe);
			Assert.Contains("FToggle shotgun [locked]", describe);
			Assert.Contains("FToggle flame [off]", describe);
			GameDriver.Tap("cannon");
			Assert.Contains("FToggle cannon [locked]", FStageText.Describe());
			GameDriver.Tap("pellet");
			GameDriver.Tap("pellet");
			GameDriver.Wait(0.1f);
			// There can be only one of each kind: the next popup locks the pellet gun.
			TapSlot(2);
			GameDriver.WaitFor("buyTurret_close");
			Assert.Contains("FToggle pellet [locked]", FStageText.Describe());
			Assert.Contains("FToggle crossbow [off]", FStageText.Describe());
			GameDriver.Tap("buyTurret_close");
			GameDriver.Wait(0.1f);
			Assert.Null(level.dam.turrets[1].gun);
			// Termites eat the pellet gun to its break: it is gone from its slot, and its lock with it.
			ChallengeModel.ActivateChallenge("termites");
			Gun pellet = level.dam.turrets[2].gun;
			pellet.TakeDamage(pellet.GetHealth() - 0.05f);
			GameDriver.Wait(1f);
			Assert.False(pellet.IsAlive());
			Assert.Null(level.dam.turrets[2].gun);
			TapSlot(2);
			GameDriver.WaitFor("buyTurret_close");
			Assert.Contains("FToggle pellet [off]", FStageText.Describe());
		}

		[Fact]
		public void APlacedTurretIsUpgradedTierByTierGreyedWhenShortAndSoldForItsRefund()
		{
			if (GameDriver.Isolated()) return;
			LevelScreen level = Play("forest_1");
			// forest_1's turret list ("one") leaves only the pellet gun open.
			TapSlot(3);
			GameDriver.WaitFor("buyTurret_close");
			Assert.Contains("FToggle cannon [locked]", FStageText.Describe());
			Assert.Contains("FToggle laser [locked]", FStageText.Describe());
			GameDriver.Tap("pellet");
			GameDriver.Tap("pellet");
			GameDriver.Wait(0.1f);
			Turret turret = level.dam.turrets[2];
			Assert.Equal(320, level.dam.GetWallet());

			TapSlot(3);
			GameDriver.WaitFor("upgrade_close");
			Assert.Equal("$100", Label("upgrade_price"));
			Assert.Equal("$40", Label("sell_price"));
			GameDriver.Tap("upgrade_buy");
			GameDriver.Wait(0.1f);
			Assert.Equal("ballistic_2", turret.gun.model.name);
			Assert.Equal(turret.gun.model.GetMaxHealth(), turret.gun.GetHealth());
			Assert.Equal(220, level.dam.GetWallet());

			// Short of the next tier's price: the button is greyed out and does nothing.
			level.dam.SetWallet(100);
			TapSlot(3);
			GameDriver.WaitFor("upgrade_close");
			Assert.Equal("$150", Label("upgrade_price"));
			GameDriver.Tap("upgrade_buy");
			GameDriver.Wait(0.1f);
			Assert.Equal("ballistic_2", turret.gun.model.name);
			Assert.Equal(100, level.dam.GetWallet());
			GameDriver.Tap("upgrade_close");
			GameDriver.Wait(0.1f);

			level.dam.SetWallet(150);
			TapSlot(3);
			GameDriver.Tap("upgrade_buy");
			GameDriver.Wait(0.1f);
			Assert.Equal("ballistic_3", turret.gun.model.name);
			Assert.Equal(0, level.dam.GetWallet());
			// The top tier hides the upgrade button.
			TapSlot(3);
			GameDriver.WaitFor("upgrade_close");
			Assert.False(GameDriver.Shows("upgrade_buy"));
			Assert.Equal("N/A", Label("upgrade_price"));
			Assert.Equal("$75", Label("sell_price"));
			GameDriver.Tap("upgrade_destroy");
			GameDriver.Wait(0.2f);
			Assert.Equal(75, level.dam.GetWallet());
			Assert.Null(turret.gun);
			Assert.True(GameDriver.Shows("addTurret3"));
		}

		[Fact]
		public void DraggingTheTreadShiftsTheSlotsAndOnlyTheFrontFiveShowAndFireTheirGuns()
		{
			if (GameDriver.Isolated()) return;
			LevelScreen level = Play("forest_1");
			Buy(3, "pellet");
			Turret turret = level.dam.turrets[2];
			Assert.Equal(2, turret.GetIndex());

			// 16 points at the phone's sensitivity 3.5 is one slot (55 points) to the right.
			PlayerLoop.Drag(Program.StageToPixel(0, -150), Program.StageToPixel(16, -150), 15);
			GameDriver.Wait(0.3f);
			Assert.Equal(3, turret.GetIndex());
			Assert.Equal(55f, turret.x, 1);
			Assert.True(turret.gun.isVisible);

			// Three more: the gun goes round to the back (tread position 6), shown only as an icon; it holds its fire and takes no hits.
			PlayerLoop.Drag(Program.StageToPixel(0, -150), Program.StageToPixel(48, -150), 15);
			GameDriver.Wait(0.3f);
			Assert.Equal(6, turret.GetIndex());
			Assert.False(turret.gun.isVisible);
			GameDriver.Tap("next_wave_bkg");
			Run(20f);
			Assert.DoesNotContain(level.bullets, b => b is GunBullet);
			// The critters in its old lane hit the dam, not the gun.
			Assert.True(level.dam.damHealth.GetHealth() < level.dam.damHealth.GetMaxHealth());
			Assert.Equal(turret.gun.model.GetMaxHealth(), turret.gun.GetHealth());

			PlayerLoop.Drag(Program.StageToPixel(0, -150), Program.StageToPixel(-64, -150), 15);
			RunUntil(() => level.bullets.Exists(b => b is GunBullet), 5f, "a shot from the front");
			Assert.Equal(2, turret.GetIndex());
		}

		[Fact]
		public void TheBeaverRepairsTheMostDamagedFrontTurretOnItsOwnUnlessOutToLunch()
		{
			if (GameDriver.Isolated()) return;
			LevelScreen level = Play("forest_1");
			Buy(2, "pellet");
			Buy(4, "pellet");
			Gun left = level.dam.turrets[1].gun, right = level.dam.turrets[3].gun;
			float full = right.model.GetMaxHealth();
			left.TakeDamage(40);
			right.TakeDamage(full - 50);

			// One repair of 50 every second or so, the weaker turret first.
			RunUntil(() => right.GetHealth() > 50, 3f, "a repair");
			Assert.Equal(100f, right.GetHealth());
			Assert.Equal(full - 40, left.GetHealth());
			RunUntil(() => !left.NeedsRepairs() && !right.NeedsRepairs(), 6f, "all repairs");

			ChallengeModel.ActivateChallenge("outtolunch");
			right.TakeDamage(full - 50);
			Run(4f);
			Assert.Equal(50f, right.GetHealth());
		}

		// The creep counts on the wave panel's preview, and those the level's waves hold.
		static List<string> PreviewCounts(Wave.WaveMaker maker)
		{
			List<string> counts = new List<string>();
			for (int i = 0; i < maker.GetChildCount(); i++) {
				FContainer c = maker.GetChildAt(i) as FContainer;
				if (c == null || c == maker.backdrop) continue;
				for (int j = 0; j < c.GetChildCount(); j++) {
					if (c.GetChildAt(j) is FLabel) counts.Add(((FLabel)c.GetChildAt(j)).text);
				}
			}
			return counts;
		}

		static List<string> WaveCounts(int level, int wave)
		{
			Dictionary<int, int> counts = new Dictionary<int, int>();
			foreach (int id in WaveFrameModel.BuildLevel(level)[wave]) {
				if (id != 0) counts[id] = (counts.ContainsKey(id) ? counts[id] : 0) + 1;
			}
			List<string> texts = new List<string>();
			foreach (int n in counts.Values) texts.Add(n + "X");
			return texts;
		}

		[Fact]
		public void WavesStartOnATapThenOnTheirOwnOrEarlyAndTheLastIsAnnounced()
		{
			if (GameDriver.Isolated()) return;
			LevelScreen level = Play("forest_1");
			for (int s = 1; s <= 5; s++) Buy(s, "pellet");
			Wave.WaveMaker maker = level.wave.waveMaker;
			Assert.Equal(WaveCounts(1, 0), PreviewCounts(maker));

			Run(30f);
			Assert.Equal("GET READY", Label("current_wave"));
			Assert.Equal(0, maker.liveCreepCount);
			GameDriver.Tap("next_wave_bkg");
			GameDriver.Wait(0.1f);
			Assert.Equal("WAVE 1/5", Label("current_wave"));
			Assert.True(maker.liveCreepCount > 0);

			// Once wave 1 has spawned, the panel previews wave 2 and wave 2 starts by itself 25 s later.
			RunUntil(() => maker.CurrentWave() == 1, 5f, "wave 1 spawned");
			Assert.Equal(WaveCounts(1, 1), PreviewCounts(maker));
			Run(24f);
			Assert.Equal("WAVE 1/5", Label("current_wave"));
			Run(1.5f);
			Assert.Equal("WAVE 2/5", Label("current_wave"));

			// Waves 3 and 4 called early; while the panel counts down to the last wave it says so.
			for (int w = 2; w <= 3; w++) {
				RunUntil(() => maker.CurrentWave() == w, 5f, "wave " + w + " spawned");
				GameDriver.Tap("next_wave_bkg");
				GameDriver.Wait(0.1f);
				Assert.Equal("WAVE " + (w + 1) + "/5", Label("current_wave"));
			}
			Assert.NotEqual("Final wave!", level.wave.waveMaker.backdrop.labels["tap_to_start"].text);
			RunUntil(() => maker.CurrentWave() == 4, 5f, "wave 4 spawned");
			GameDriver.Wait(0.1f);
			Assert.Equal("Final wave!", Label("tap_to_start"));
			GameDriver.Tap("next_wave_bkg");
			GameDriver.Wait(0.1f);
			Assert.Equal("WAVE 5/5", Label("current_wave"));
		}

		[Fact]
		public void CallingAWaveEarlyPaysFiveCoinsTimesTheWaveForTheTimeLeft()
		{
			if (GameDriver.Isolated()) return;
			LevelScreen level = Play("forest_1");
			Wave.WaveMaker maker = level.wave.waveMaker;
			FSprite lastSegment = maker.backdrop.images["timer_segment_12"];
			// The first wave pays nothing.
			GameDriver.Tap("next_wave_bkg");
			GameDriver.Wait(0.1f);
			Assert.Equal(400, level.dam.GetWallet());

			// Wave index 1 and 2, called the moment the countdown panel shows (20 s left of 20): 5 x 1 and 5 x 2, less a frame.
			for (int w = 1; w <= 2; w++) {
				RunUntil(() => maker.CurrentWave() == w, 5f, "wave " + w + " spawned");
				RunUntil(() => lastSegment.isVisible, 6f, "the countdown");
				int before = level.dam.GetWallet();
				GameDriver.Tap("next_wave_bkg");
				Assert.Equal(5 * w - 1, level.dam.GetWallet() - before);
				Assert.Equal("" + (5 * w - 1), Label("death_value"));
			}
			// Halfway through the countdown, half the pay: wave 3 with 10 of 20 s left pays 7.
			RunUntil(() => maker.CurrentWave() == 3, 5f, "wave 3 spawned");
			RunUntil(() => lastSegment.isVisible, 6f, "the countdown");
			Run(10f);
			int had = level.dam.GetWallet();
			GameDriver.Tap("next_wave_bkg");
			Assert.Equal(7, level.dam.GetWallet() - had);
		}

		[Fact]
		public void PauseOpensFromItsButtonAndOnSuspendStopsPlayResumesAndTogglesMusicAndSound()
		{
			if (GameDriver.Isolated()) return;
			LevelScreen level = Play("forest_1");
			GameDriver.Tap("next_wave_bkg");
			GameDriver.Tap("pause");
			GameDriver.WaitFor("paused_resume");
			Assert.Equal(0f, Time.timeScale);
			Assert.Equal("Level 1", Label("levelNumber"));
			float pausedAt = Time.time;
			GameDriver.Wait(0.5f);
			Assert.Equal(pausedAt, Time.time);

			GameDriver.Tap("volume");
			Assert.False(Player.instance.IsMusicEnabled);
			Assert.False(Music().isPlaying);
			GameDriver.Tap("SFX");
			Assert.False(Player.instance.IsSoundEnabled);
			Assert.Contains("FToggle volume [off]", FStageText.Describe());
			GameDriver.Tap("volume");
			Assert.True(Player.instance.IsMusicEnabled);
			Assert.True(Music().isPlaying);

			GameDriver.Tap("paused_resume");
			GameDriver.Wait(0.1f);
			Assert.False(level.hasPopup);
			Assert.Equal(1f, Time.timeScale);

			// The phone suspends the app: the pause popup opens and the prefs are written.
			PlayerPrefs.SetInt("written_on_suspend", 1);
			PlayerLoop.Pause(true);
			PlayerLoop.Pause(false);
			Assert.Contains("written_on_suspend", System.IO.File.ReadAllText(PlayerPrefs.filePath));
			GameDriver.WaitFor("paused_resume");
			Assert.True(level.hasPopup);
			Assert.Equal(0f, Time.timeScale);
		}

		[Fact]
		public void RestartOrQuitGiveTheHeartAndBoostsBackBeforeTheFirstWaveAndAskFirstAfterIt()
		{
			if (GameDriver.Isolated()) return;
			LevelScreen first = Play("forest_2", "i\thearts_1\t3\ni\tlast_heart_time_1\t" + GameDriver.Now() + "\ns\tEQUIPPED_BOOSTS_KEY1\t4,5,1\n");
			Assert.Equal(2, Player.instance.GetHearts());
			GameDriver.Tap("pause");
			GameDriver.Tap("paused_restart");
			GameDriver.WaitFor("levelPreview_play");
			Assert.Equal(3, Player.instance.GetHearts());
			Assert.Equal("4,5,1", PlayerPrefs.GetString("EQUIPPED_BOOSTS_KEY1"));

			LevelScreen level = PlayFromPreview("forest_2");
			Assert.Equal(2, Player.instance.GetHearts());
			GameDriver.Tap("next_wave_bkg");
			GameDriver.Tap("pause");
			GameDriver.Tap("paused_quit");
			GameDriver.WaitFor("confirm_okay");
			Assert.Equal("Are you sure?", Label("header"));
			// The pause popup went to the new level alone, not to the restarted one.
			Assert.False(first.hasPopup);
			GameDriver.Tap("confirm_cancel");
			GameDriver.Wait(0.1f);
			Assert.Same(level, LevelScreen.currentLevelScreen);
			Assert.Equal(1f, Time.timeScale);

			GameDriver.Tap("pause");
			GameDriver.Tap("paused_restart");
			GameDriver.Tap("confirm_okay");
			GameDriver.WaitFor("levelPreview_play");
			Assert.Equal(2, Player.instance.GetHearts());
			Assert.Equal("0,0,0", PlayerPrefs.GetString("EQUIPPED_BOOSTS_KEY1"));

			// Quit before the first wave goes to the map with the heart back.
			PlayFromPreview("forest_2");
			Assert.Equal(1, Player.instance.GetHearts());
			GameDriver.Tap("pause");
			GameDriver.Tap("paused_quit");
			GameDriver.WaitFor("map_back");
			Assert.Equal(2, Player.instance.GetHearts());
			Assert.Equal("Menu", Music().clip.name);
		}

		[Fact]
		public void VictoryGivesStarsAHeartTheXpWithALevelUpAndOpensTheNextLevel()
		{
			if (GameDriver.Isolated()) return;
			LevelScreen level = Play("forest_1", "i\thearts_1\t3\ni\tlast_heart_time_1\t" + GameDriver.Now() + "\ni\tlevel_unlock_1\t0\n");
			for (int s = 1; s <= 5; s++) Buy(s, "pellet");
			GameDriver.Tap("next_wave_bkg");
			Wave.WaveMaker maker = level.wave.waveMaker;
			for (int w = 1; w <= 4; w++) {
				RunUntil(() => maker.CurrentWave() == w, 10f, "wave " + w + " spawned");
				GameDriver.Tap("next_wave_bkg");
			}
			float health = level.dam.damHealth.GetHealth();
			RunUntil(() => GameDriver.Shows("victory_next"), 60f, "victory");
			Assert.Equal(health >= 800 ? 3 : health >= 400 ? 2 : 1, Player.instance.GetStars("forest_1"));
			Assert.Equal(3, Player.instance.GetHearts());
			Assert.Equal(1, PlayerPrefs.GetInt("level_unlock_1"));
			Assert.Equal("YOU GAINED 100 XP", Label("you_gained_xp"));
			// forest_1's 100 XP, counted up one a frame, reach player level 1's threshold (100) with the last one: the
			// level-up leaves none over, and its screen shows the rewards until its button is tapped.
			RunUntil(() => Player.instance.currentLevel == 2, 5f, "the level-up");
			Assert.Equal(0, Player.instance.currentXP);
			RunUntil(() => GameDriver.Shows("levelUp_okay"), 5f, "the level-up screen");
			Assert.Equal("LEVEL 2", Label("levelUp_level"));
			Assert.Equal("+1 GEMS", Label("levelUp_gems"));
			Assert.Equal("+11 SKILL POINTS", Label("levelUp_skills"));
			Assert.Equal(1, Player.instance.currentGems);
			GameDriver.Tap("levelUp_okay");
			GameDriver.Wait(0.5f);
			Assert.Null(Shown<LevelUpScreen>());
			Assert.NotNull(Shown<VictoryScreen>());
			Assert.Equal("Menu", Music().clip.name);
			GameDriver.Tap("victory_restart");
			GameDriver.WaitFor("levelPreview_play");
			Assert.Equal("forest_1", Shown<LevelPreviewScreen>().level.name);

			// XP past two thresholds at once (level 2's 140, then level 3's 180) levels up twice, each level paying its gems.
			Assert.True(Player.instance.AddXP(140 + 180 + 10));
			Assert.Equal(4, Player.instance.currentLevel);
			Assert.Equal(10, Player.instance.currentXP);
			Assert.Equal(3, Player.instance.currentGems);
		}

		static LevelModel Level(string name)
		{
			return BaseModel<LevelModel>.FindByProperty("name", name);
		}

		[Fact]
		public void StarsFollowTheDamsHealthLeftAndTheModeTheBestIsKeptAndXpCountsTheChallenges()
		{
			if (GameDriver.Isolated()) return;
			Start(Profile);
			// Normal mode: 3 stars from 80% of the level's starting health, 2 from 40%, else 1.
			VictoryScreen victory = new VictoryScreen(Level("forest_1"), 800, 0, 1, false);
			Assert.Equal(3, Player.instance.GetStars("forest_1"));
			Assert.True(victory.images["victory_star3_full"].isVisible);
			float[] health = { 799, 400, 399 };
			int[] stars = { 2, 2, 1 };
			for (int i = 0; i < 3; i++) {
				victory.SetLevel(Level("forest_" + (i + 2)), health[i], 1, false);
				Assert.Equal(stars[i], Player.instance.GetStars("forest_" + (i + 2)));
				Assert.Equal(stars[i] > 1, victory.images["victory_star2_full"].isVisible);
				Assert.False(victory.images["victory_star3_full"].isVisible);
			}
			victory.SetLevel(Level("forest_1"), 100, 1, false);
			Assert.Equal(3, Player.instance.GetStars("forest_1"));
			// Heroic gives 4 and its badge, master 5 and its badge; custom mode and the daily challenge give none.
			victory.SetLevel(Level("forest_5"), 100, 2, false);
			Assert.Equal(4, Player.instance.GetStars("forest_5"));
			Assert.True(victory.images["victory_heroicBadge"].isVisible);
			victory.SetLevel(Level("forest_6"), 100, 3, false);
			Assert.Equal(5, Player.instance.GetStars("forest_6"));
			Assert.True(victory.images["victory_masterBadge"].isVisible);
			Assert.False(victory.images["victory_heroicBadge"].isVisible);
			victory.SetLevel(Level("forest_7"), 1000, 4, false);
			victory.SetLevel(Level("forest_7"), 1000, 1, true);
			Assert.Equal(0, Player.instance.GetStars("forest_7"));

			// XP: the level's experience times 1 + the active challenges' XP bonuses (0.1 + 0.25).
			ChallengeModel.ActivateChallenge("hardhitters");
			ChallengeModel.ActivateChallenge("turtletime");
			victory.SetLevel(Level("forest_7"), 1000, 4, false);
			Assert.Equal("YOU GAINED " + Mathf.RoundToInt(1.35f * Level("forest_7").experience) + " XP", victory.labels["you_gained_xp"].text);

			ScreenManager.showScreen(victory, ScreenSourceDirection.Instant, true);
			GameDriver.Tap("victory_next");
			GameDriver.WaitFor("map_back");
		}

		[Fact]
		public void TurretPricesFollowChallengeBoostAndUpgradeAndSellingRefundsBySellPriceUpgrade()
		{
			if (GameDriver.Isolated()) return;
			// Discount boost (-10%), pellet price upgrade level 1 (-3%), sell price upgrade level 5 (85%, base 50%).
			LevelScreen level = Play("forest_6", "s\tEQUIPPED_BOOSTS_KEY1\t1,0,0\ni\t1_pellet_price\t1\ni\t1_dam_sellprice\t5\n");
			ChallengeModel.ActivateChallenge("paytheprice");
			int wallet = level.dam.GetWallet();
			TapSlot(3);
			// Pay the Price (+25%): pellet 80 x 1.12 = 89.6, cannon 120 x 1.15 = 138.
			Assert.Equal("90", Label("pellet_cost"));
			Assert.Equal("138", Label("cannon_cost"));
			GameDriver.Tap("pellet");
			GameDriver.Tap("pellet");
			GameDriver.Wait(0.1f);
			Assert.Equal(wallet - 90, level.dam.GetWallet());
			TapSlot(3);
			GameDriver.WaitFor("upgrade_close");
			Assert.Equal("$112", Label("upgrade_price"));
			Assert.Equal("$76", Label("sell_price"));
			GameDriver.Tap("upgrade_destroy");
			GameDriver.Wait(0.1f);
			Assert.Equal(wallet - 90 + 76, level.dam.GetWallet());
		}

		// Unpaced frames until the dam breaks and the defeat screen shows (the dam left with 10 health, a wave called).
		static void BreakTheDam(LevelScreen level)
		{
			level.dam.damHealth.Damage(level.dam.damHealth.GetHealth() - 10);
			GameDriver.Tap("next_wave_bkg");
			RunUntil(() => GameDriver.Shows("defeat_restart"), 60f, "the defeat screen");
		}

		[Fact]
		public void TheDamBreaksToTheDefeatScreenWhoseSkillPointAlertLeadsToUpgradesAndRestartToThePreview()
		{
			if (GameDriver.Isolated()) return;
			LevelScreen level = Play("forest_1", "i\thearts_1\t3\ni\tlast_heart_time_1\t" + GameDriver.Now() + "\ni\tbonus_skill_pts\t5\n");
			BreakTheDam(level);
			Assert.False(level.dam.IsAlive());
			Assert.Equal("YOU GAINED 0 XP", Label("you_gained_xp"));
			Assert.Equal("LEVEL 1", Shown<YouLoseScreen>().labels["levelNumber"].text);
			Assert.Equal(2, Player.instance.GetHearts());
			Assert.Equal(0, Player.instance.GetStars("forest_1"));
			GameDriver.WaitFor("upgrade_go");
			GameDriver.Tap("upgrades_close");
			GameDriver.Wait(0.2f);
			GameDriver.Tap("defeat_restart");
			GameDriver.WaitFor("levelPreview_play");
			Assert.Equal("forest_1", Shown<LevelPreviewScreen>().level.name);

			level = PlayFromPreview("forest_1");
			// On a tablet (no dam-break movie) the loss is told to the level-end listeners as well.
			int ended = 0;
			LevelScreen.OnLevelEnded += () => ended++;
			string suffix = Futile.resourceSuffix;
			Futile.resourceSuffix = "_ipad";
			BreakTheDam(level);
			Futile.resourceSuffix = suffix;
			Assert.Equal(1, ended);
			GameDriver.Tap("upgrade_go");
			GameDriver.WaitFor("metaupgrades_done");
			Assert.NotNull(Shown<UpgradeScreen>());
		}

		static string Hint()
		{
			return TutorialManager.CurrentPopUp == null ? null : TutorialManager.CurrentPopUp.labels["line_1"].text;
		}

		// Unpaced frames until the tutorial step shows; it pauses play.
		static void WaitForHint(string line)
		{
			RunUntil(() => Hint() == line, 30f, "the hint \"" + line + "\"");
			Assert.Equal(0f, Time.timeScale);
			GameDriver.Wait(0.6f);
		}

		static void Dismissed()
		{
			RunUntil(() => Hint() == null && Time.timeScale == 1f, 2f, "the hint's end");
		}

		[Fact]
		public void TheFirstLevelTeachesItsStepsInOrderEachPausingPlayAndShownOncePerProfile()
		{
			if (GameDriver.Isolated()) return;
			Start(null);
			GameDriver.Tap("start_play");
			GameDriver.WaitFor("pause");
			WaitForHint("Welcome to the dam!");
			// Without targets (a full-screen button takes the tap) the panel stays where the layout puts it.
			Assert.Equal(TutorialManager.CurrentPopUp.positions["tutorial"].y, TutorialManager.CurrentPopUp.images["tutorial"].y);
			GameDriver.Tap(0, 0);
			WaitForHint("Tap an empty slot");
			// The panel leaves slot 3 clear: it stays where the layout puts it, its text on it.
			TutorialOverlay hint = TutorialManager.CurrentPopUp;
			FSprite panel = hint.images["tutorial"];
			Assert.True(panel.LocalToGlobal(new Vector2(0, panel.localRect.yMin)).y > LevelScreen.currentLevelScreen.dam.turrets[2].addButton.hitRect.yMax);
			Assert.Equal(hint.positions["tutorial"].y, panel.y);
			Assert.Equal(hint.positions["line_1"].y - hint.positions["tutorial"].y, hint.labels["line_1"].y - hint.images["tutorial"].y, 1);
			TapSlot(3);
			WaitForHint("Pick a turret.");
			// Low on the screen with the whole overlay, the panel is already clear of the turret buttons.
			Assert.Equal(hint.positions["tutorial"].y, TutorialManager.CurrentPopUp.images["tutorial"].y);
			GameDriver.Tap("pellet");
			WaitForHint(TutorialModel.FindByProperty("key", "buy2").line_1);
			GameDriver.Tap("pellet");
			Dismissed();
			WaitForHint("Tap here to call");
			GameDriver.Tap("next_wave_bkg");
			Dismissed();
			GameDriver.Wait(0.1f);
			Assert.Equal("WAVE 1/5", Label("current_wave"));
			Buy(2, "pellet");
			Buy(4, "pellet");

			// Wave 1's critters gone and the countdown panel in: call the next wave early; then drag the dam.
			WaitForHint("Call the next wave early");
			GameDriver.Tap("next_wave_bkg");
			Dismissed();
			GameDriver.Wait(0.1f);
			Assert.Equal("WAVE 2/5", Label("current_wave"));
			WaitForHint("Drag the dam sideways");
			// The hand movie plays on slot 3.
			Turret slot = LevelScreen.currentLevelScreen.dam.turrets[2];
			bool hand = false;
			for (int i = 0; i < slot.GetChildCount(); i++) hand |= slot.GetChildAt(i) is Movie && ((Movie)slot.GetChildAt(i)).name == "tutorial_intro";
			Assert.True(hand);
			// Set up once, the step completes once.
			int completed = 0;
			TutorialManager.CurrentPopUp.OnTutorialStepCompleted += delegate { completed++; };
			TapSlot(3);
			Dismissed();
			Assert.Equal(1, completed);
			foreach (string key in new string[] { "intro", "build", "buy", "buy2", "wavestart", "nextwave", "drag" }) {
				Assert.Equal(2, PlayerPrefs.GetInt("TUTORIAL_1" + key));
			}
			TutorialManager.Show("intro");
			Assert.Null(Hint());
		}

		[Fact]
		public void TheContextualHintsShowWhenTheirMomentComes()
		{
			if (GameDriver.Isolated()) return;
			string done = "i\ttutorial_enabled\t1\n";
			foreach (string key in new string[] { "intro", "build", "buy", "buy2", "wavestart", "drag", "nextwave", "upgrade", "preview", "map" }) {
				done += "i\tTUTORIAL_1" + key + "\t2\n";
			}
			// forest_8's first wave: raccoons on the outer lanes reach the dam, a hawk and armoured mice meet the pellet guns.
			LevelScreen level = Play("forest_8", done);
			Buy(2, "pellet");
			Buy(3, "pellet");
			Buy(4, "pellet");
			GameDriver.Tap("next_wave_bkg");
			List<string> seen = new List<string>();
			for (int i = 0; i < 3; i++) {
				RunUntil(() => Hint() != null, 60f, "a hint after " + string.Join(", ", seen));
				seen.Add(TutorialManager.CurrentModel.key);
				Assert.Equal(0f, Time.timeScale);
				GameDriver.Wait(0.6f);
				GameDriver.Tap(0, 0);
				Dismissed();
			}
			seen.Sort();
			Assert.Equal(new List<string> { "armor", "damage", "flying" }, seen);
			// A stunned turret (a badger's bite, the buffalo's goo).
			level.dam.turrets[2].gun.Stun(500);
			Assert.Equal("Your turret is stunned!", Hint());
		}
	}
}
