using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;
using static Tests.GameDriver;

namespace Tests
{
	/// <summary>
	/// Progress, rewards, purchases and the server as the host drives them: the game started as the host starts
	/// it (GameDriver), the scene's achievements and billing, the service stand-ins with the host's options, and a
	/// restart on the prefs the first start saved.
	/// </summary>
	[Collection("Game")]
	public class MetaTests
	{
		// A later start on the map the splash's play button opens.
		static void Map(string prefs = "")
		{
			GameDriver.Start(Played + prefs);
			ToMap();
		}

		static string Label(string name)
		{
			foreach (string line in FStageText.Describe().Split('\n')) {
				string l = line.Trim();
				if (l.StartsWith("FLabel " + name + " \"")) return l.Split('"')[1];
			}
			return null;
		}

		// What the game's services print (notifications, server, billing, achievements) while the action runs.
		static string Printed(Action action)
		{
			TextWriter console = Console.Out;
			StringWriter printed = new StringWriter();
			Console.SetOut(printed);
			try {
				action();
			} finally {
				Console.SetOut(console);
			}
			return printed.ToString();
		}

		static string TempFile(string text)
		{
			string path = Path.GetTempFileName();
			File.WriteAllText(path, text);
			return path;
		}

		// Runs frames until the label shows the text; fails after the timeout.
		static void Until(string label, string text, float seconds)
		{
			for (int f = (int)(seconds / PlayerLoop.frameSeconds); Label(label) != text; f--) {
				Assert.True(f > 0, label + " did not show " + text + "; it shows " + Label(label));
				PlayerLoop.RunFrame();
			}
		}

		// The level the preview plays, once its screen is up and the doors are open.
		static LevelScreen Play()
		{
			GameDriver.WaitFor("levelPreview_play");
			GameDriver.Wait(1.5f);
			GameDriver.Tap("levelPreview_play");
			GameDriver.WaitFor("next_wave_bkg");
			return LevelScreen.currentLevelScreen;
		}

		// suspend: the game saves its prefs (the file is emptied first, so what it holds is what the suspend wrote).
		static string Suspend()
		{
			File.WriteAllText(PlayerPrefs.filePath, "");
			PlayerLoop.Pause(true);
			return File.ReadAllText(PlayerPrefs.filePath);
		}

		[Fact]
		public void ProgressSavedOnSuspendIsWhatTheNextStartShows()
		{
			string saved = GameDriver.Fresh(WinForest1ThenSuspend, Pref("hearts_1", 4) + Pref("last_heart_time_1", Now() - 60));
			GameDriver.Fresh(StartAgain, saved);
		}

		static string WinForest1ThenSuspend(string prefs)
		{
			Map(prefs);
			GameDriver.Tap("forest_1");
			// The level takes a heart, the win gives it back; the clock runs on.
			Play().showVictory();
			GameDriver.WaitFor("levelUp_okay");
			return Suspend();
		}

		static string StartAgain(string saved)
		{
			Map(saved);
			Assert.Equal("***", Label("forest_1_stars"));
			Assert.Equal("", Label("forest_2_stars"));
			Assert.Equal("locked", Label("forest_3_stars"));
			Assert.Equal("2", Label("levelNumber"));
			Assert.Equal("" + PlayerLevelModel.Find(1).gemReward, Label("gem_total"));
			Assert.Equal("4/5", Label("hearts_total"));
			Assert.StartsWith("18:", Label("hearts_timer"));
			// The achievement's count was kept: the next level-up reports one step, not three.
			string shown = Printed(() => Player.instance.AddXP(PlayerLevelModel.Find(2).threshold));
			Assert.Contains("achievement_level_up 1 steps", shown);
			return null;
		}

		[Fact]
		public void TheHudsHeartCountAndTimerFollowTheClockAndPremiumHidesThem()
		{
			if (GameDriver.Isolated()) return;
			Map(Pref("hearts_1", 3) + Pref("last_heart_time_1", Now()));
			Assert.Equal("3/5", Label("hearts_total"));
			Assert.StartsWith("19:5", Label("hearts_timer"));
			// One heart is due in seconds: its countdown, then 4 with a new interval of 20 minutes running.
			PlayerPrefs.SetInt("last_heart_time_1", Now() - 1198);
			GameDriver.Wait(0.1f);
			Assert.StartsWith("0:0", Label("hearts_timer"));
			Until("hearts_total", "4/5", 4f);
			GameDriver.Wait(1.1f);
			Assert.StartsWith("19:5", Label("hearts_timer"));

			// Premium has no count and no clock: the HUD shows none.
			Player.HasPremiumPack = true;
			Assert.Equal(int.MaxValue, Player.instance.GetHearts());
			Assert.Equal(-1, Player.instance.GetNextHeartTime());
			GameDriver.Wait(0.1f);
			Assert.Null(Label("hearts_total"));
			Assert.Null(Label("hearts_timer"));
		}

		[Fact]
		public void TheHeartClockAddsOneHeartPerIntervalCarriesTheRestAndStartsWhenLeavingFull()
		{
			if (GameDriver.Isolated()) return;
			PlayerPrefs.filePath = null;
			PlayerPrefs.DeleteAll();
			Assert.Equal(5, Player.GetHearts(1));
			Assert.Equal(-1, Player.GetNextHeartTime(1));

			// Leaving a full count starts the clock; a further loss keeps it running.
			Player.SetHearts(1, 4);
			int started = PlayerPrefs.GetInt("last_heart_time_1");
			Assert.InRange(started, Now() - 1, Now());
			PlayerPrefs.SetInt("last_heart_time_1", started - 100);
			Player.SetHearts(1, 3);
			Assert.Equal(started - 100, PlayerPrefs.GetInt("last_heart_time_1"));
			Assert.InRange(Player.GetNextHeartTime(1), 1099, 1100);
			Assert.Equal(3, Player.GetHearts(1));

			// 1500 s on: one heart, the 300 s over an interval carried into the next.
			PlayerPrefs.SetInt("last_heart_time_1", Now() - 1500);
			Assert.InRange(Player.GetNextHeartTime(1), 899, 900);
			Assert.Equal(4, Player.GetHearts(1));
			// Three intervals on with one missing: full, no clock.
			PlayerPrefs.SetInt("last_heart_time_1", Now() - 3700);
			Assert.Equal(-1, Player.GetNextHeartTime(1));
			Assert.Equal(5, Player.GetHearts(1));
			// Never more than five, never less than none.
			Player.SetHearts(1, 9);
			Assert.Equal(5, Player.GetHearts(1));
			Player.SetHearts(1, -2);
			Assert.Equal(0, Player.GetHearts(1));
		}

		[Fact]
		public void EachAchievementOfTheSceneReportsItsEventAndConnectShowsThemAll()
		{
			if (GameDriver.Isolated()) return;
			// Yesterday's daily win is saved: today's makes a streak of two.
			string yesterday = DateTime.Now.AddDays(-1).ToString();
			Map(Pref("Achievement_Daily_Challenger0", yesterday));

			// Each event as the game raises it.
			Wave.OnCreepDeath("mouse");
			Wave.OnCreepDeath("rabbit");
			Boss.OnBossDeath("bear");
			Assert.Equal(2, AchievementService.steps["achievement_kritter_killer"]);
			Player.instance.AddXP(PlayerLevelModel.Find(1).threshold);
			Assert.Equal(2, AchievementService.steps["achievement_level_up"]);
			VictoryScreen.OnLevelCompleteDifficulty(2);
			Assert.Equal(100, AchievementService.percent["achievement_hard_going"]);
			Gun.OnGunUpgraded(2);
			Assert.False(AchievementService.percent.ContainsKey("achievement_upgraded"));
			Gun.OnGunUpgraded(3);
			Assert.Equal(100, AchievementService.percent["achievement_upgraded"]);
			VictoryScreen.OnLevelCompletedWithChallenge(true);
			Assert.Equal(100, AchievementService.steps["achievement_daily_challenger"]);
			Assert.Equal(yesterday, PlayerPrefs.GetString("Achievement_Daily_Challenger0"));
			Assert.NotEqual("", PlayerPrefs.GetString("Achievement_Daily_Challenger1"));
			for (int wave = 1; wave <= 3; wave++) Wave.WaveMaker.OnLevelStartedEarly(wave, 3);
			Assert.Equal(100, AchievementService.steps["achievement_early_bird"]);
			UpgradeScreen.OnWeaponFullyUpgraded(false);
			Assert.False(AchievementService.percent.ContainsKey("achievement_to_the_max"));
			UpgradeScreen.OnWeaponFullyUpgraded(true);
			Dam.OnAllSlotsFilled(false);
			Assert.False(AchievementService.percent.ContainsKey("achievement_fully_loaded"));
			Dam.OnAllSlotsFilled(true);
			Assert.Equal(100, AchievementService.percent["achievement_to_the_max"]);
			Assert.Equal(100, AchievementService.percent["achievement_fully_loaded"]);

			// Settings' connect signs in, then opens the achievements with what was reported.
			GameDriver.Tap("map_settings");
			GameDriver.Tap("settings_connect");
			string shown = Printed(() => GameDriver.Tap("settings_connect"));
			Assert.Contains("achievement_hard_going 100%", shown);
			Assert.Contains("achievement_kritter_killer 2 steps", shown);
		}

		[Fact]
		public void ADailyWinAfterAMissedDayStartsANewStreakWithToday()
		{
			if (GameDriver.Isolated()) return;
			// The streak's last win was two days ago: today's win clears it and is the new streak's first day.
			GameDriver.Start(Played + Pref("Achievement_Daily_Challenger0", DateTime.Now.AddDays(-3).ToString()) + Pref("Achievement_Daily_Challenger1", DateTime.Now.AddDays(-2).ToString()));
			VictoryScreen.OnLevelCompletedWithChallenge(true);
			Assert.Equal(DateTime.Today, Convert.ToDateTime(PlayerPrefs.GetString("Achievement_Daily_Challenger0")).Date);
			Assert.False(PlayerPrefs.HasKey("Achievement_Daily_Challenger1"));
		}

		// The gems the level-ups up to the player's level gave.
		static int LevelUpGems()
		{
			int gems = 0;
			for (int level = 1; level < Player.instance.currentLevel; level++) gems += PlayerLevelModel.Find(level).gemReward;
			return gems;
		}

		[Fact]
		public void TheDailyChallengeOfTheDayCountsDownPostsItsScoreAndPaysItsGemsOnce()
		{
			if (GameDriver.Isolated()) return;
			Map(Pref("player_gems_1", 10));
			GameDriver.Tap("map_dailyChallenge");
			GameDriver.Tap("alert_okay");
			GameDriver.WaitFor("levelPreview_daily_challenge_header");
			LevelChallengeModel challenge = LevelChallengeModel.GetDailyChallenge();
			Assert.Equal(Player.GetDailySeed(), PlayerPrefs.GetInt("last_shown_challenge_seed"));
			GameDriver.Wait(1.1f);
			int seconds = 0;
			foreach (string part in Label("time_value").Split(':')) seconds = seconds * 60 + int.Parse(part);
			Assert.InRange(seconds, Player.SecondsUntilSeedChange(), Player.SecondsUntilSeedChange() + 2);

			LevelScreen level = Play();
			Assert.Equal(challenge.level, level.model.name);
			Assert.Same(challenge, level.dailyChallengeModel);
			int coins = level.dam.GetWallet();
			string shown = Printed(() => {
				level.showVictory();
				GameDriver.WaitFor("daily_okay");
			});
			string hash = SHA1Util.SHA1HashStringForUTF8String("1|" + coins + "|" + SystemInfo.deviceUniqueIdentifier);
			Assert.Contains("POST /scores/submit {\"leaderboard_user_id\":\"1\",\"score\":" + coins, shown);
			Assert.Contains("\"score_hash\":\"" + hash + "\"} -> {\"success\":true}", shown);
			Assert.Equal("" + challenge.GemReward, Label("gems_earned"));
			Assert.Equal(10 + challenge.GemReward + LevelUpGems(), Player.instance.currentGems);
			GameDriver.Tap("daily_okay");
			if (GameDriver.Shows("levelUp_okay")) GameDriver.Tap("levelUp_okay");

			// Another win the same day posts its score but pays nothing and shows no popup.
			shown = Printed(() => {
				ScreenManager.transitionScreen(new VictoryScreen(level.model, 1000, coins, 1, true), ScreenSourceDirection.Instant);
				GameDriver.Wait(3.5f);
			});
			Assert.Contains("POST /scores/submit", shown);
			Assert.False(GameDriver.Shows("daily_okay"));
			Assert.Equal(10 + challenge.GemReward + LevelUpGems(), Player.instance.currentGems);
		}

		[Fact]
		public void TheDailySeedTurnsAtTheServersMidnightAndPicksADailyChallengeForIt()
		{
			if (GameDriver.Isolated()) return;
			PlayerPrefs.filePath = null;
			PlayerPrefs.DeleteAll();
			BaseModel<LevelChallengeModel>.LoadFromData("level_challenges");
			double utc = DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
			// The server's day starts 5 hours after UTC's unless it told us its offset.
			Assert.Equal((int)((utc - 18000) / 86400), Player.GetDailySeed());
			DtDConfig.SecondsSinceServerEpoch = utc + 3600;
			Assert.Equal((int)((utc + 3600) / 86400), Player.GetDailySeed());
			Assert.InRange(Player.SecondsUntilSeedChange() + (utc + 3600) % 86400, 86399, 86401);

			for (int seed = 0; seed < 40; seed++) {
				PlayerPrefs.SetInt("last_shown_challenge_seed", seed);
				LevelChallengeModel pick = LevelChallengeModel.GetDailyChallenge();
				Assert.True(pick.isDailyChallenge);
				Assert.Same(pick, LevelChallengeModel.GetDailyChallenge());
				Assert.InRange(pick.GemReward, 1, 3);
			}
			PlayerPrefs.SetInt("last_shown_challenge_seed", Player.GetDailySeed() + 1);
			Assert.Same(LevelChallengeModel.GetDailyChallenge(), LevelChallengeModel.GetTomorrowsDailyChallenge());
		}

		[Fact]
		public void PurchasesAreRefusedUnpaidAndAStoreSuccessGrantsOnceEvenAfterARestart()
		{
			string saved = GameDriver.Fresh(BuyThenSuspend, null);
			GameDriver.Fresh(ReplayAfterRestart, saved);
		}

		static string BuyThenSuspend(string unused)
		{
			Map(Pref("hearts_1", 1) + Pref("last_heart_time_1", Now()));
			GameDriver.Tap("map_addGems");
			GameDriver.WaitFor("pre_moreGems_gem3");
			GameDriver.Wait(0.6f);
			string shown = Printed(() => GameDriver.Tap("pre_moreGems_gem3"));
			Assert.Contains("[billing] purchase of gems_large refused (unpaid)", shown);
			Assert.Equal(0, Player.instance.currentGems);

			GoogleIABManager.TestOnlyRaisePurchaseSucceeded("order-7", "gems_large");
			GoogleIABManager.TestOnlyRaisePurchaseSucceeded("order-8", "hearts_refill");
			Assert.Equal(600, Player.instance.currentGems);
			Assert.Equal(5, Player.instance.GetHearts());
			GoogleIABManager.TestOnlyRaisePurchaseSucceeded("order-7", "gems_large");
			Assert.Equal(600, Player.instance.currentGems);
			return Suspend();
		}

		static string ReplayAfterRestart(string saved)
		{
			Map(saved);
			GoogleIABManager.TestOnlyRaisePurchaseSucceeded("order-7", "gems_large");
			GoogleIABManager.TestOnlyRaisePurchaseSucceeded("order-8", "premium");
			Assert.Equal(600, Player.instance.currentGems);
			Assert.False(Player.HasPremiumPack);
			GoogleIABManager.TestOnlyRaisePurchaseSucceeded("order-9", "premium");
			Assert.True(Player.HasPremiumPack);
			Assert.Equal(650, Player.instance.currentGems);
			// With the premium pack the hearts button goes and the plain gem popup opens.
			GameDriver.Wait(0.2f);
			Assert.False(GameDriver.Shows("map_addHearts"));
			GameDriver.Tap("map_addGems");
			GameDriver.WaitFor("post_moreGems_gem1");
			Assert.False(GameDriver.Shows("pre_moreGems_gem1"));
			return null;
		}

		[Fact]
		public void LaunchLinksAtStartAndOnResumeClaimTheServersTokensOnce()
		{
			if (GameDriver.Isolated()) return;
			string server = TempFile("EMAIL50\nGIFT7 gems=25 hearts=3\nVIP premium ads\n");
			try {
				PlayerLoop.settings["server"] = server;
				PlayerLoop.settings["launch-args"] = ServerInteractions.URL_SCHEME + "://award/EMAIL50";
				string shown = Printed(() => Map(Pref("hearts_1", 1) + Pref("last_heart_time_1", Now())));
				Assert.Contains("[notification] Thank You! Enjoy your free gems!", shown);
				Assert.Equal(50, Player.instance.currentGems);
				Assert.True(Player.IsEmailCollected());
				// Again on resume: the email is collected, nothing more.
				shown = Printed(() => { PlayerLoop.Pause(true); PlayerLoop.Pause(false); GameDriver.Wait(0.2f); });
				Assert.DoesNotContain("award", shown);
				Assert.Equal(50, Player.instance.currentGems);

				PlayerLoop.settings["launch-args"] = ServerInteractions.URL_SCHEME + "://redeem/GIFT7";
				shown = Printed(() => { PlayerLoop.Pause(false); GameDriver.Wait(0.2f); });
				Assert.Contains("[notification] Woohoo! Enjoy your gems!", shown);
				Assert.Contains("[notification] Woohoo! Enjoy your hearts!", shown);
				Assert.Equal(75, Player.instance.currentGems);
				Assert.Equal("4/5", Label("hearts_total"));
				shown = Printed(() => { PlayerLoop.Pause(false); GameDriver.Wait(0.2f); });
				Assert.Contains("[notification] Uh oh! Reward already claimed.", shown);
				Assert.Equal(75, Player.instance.currentGems);

				// A server that is down sends no JSON: the redeem link says so, the award link has no reply to read.
				PlayerLoop.settings["server"] = server + ".down";
				PlayerLoop.settings["launch-args"] = ServerInteractions.URL_SCHEME + "://redeem/VIP";
				shown = Printed(() => { PlayerLoop.Pause(false); GameDriver.Wait(0.2f); });
				Assert.Contains("[notification] Uh oh! Something went wrong.", shown);
				Assert.False(Player.HasPremiumPack);
				PlayerPrefs.DeleteKey("email_collected");
				PlayerLoop.settings["launch-args"] = ServerInteractions.URL_SCHEME + "://award/EMAIL50";
				PlayerLoop.throwErrors = true;
				shown = Printed(() => { PlayerLoop.Pause(false); GameDriver.Wait(0.2f); });
				Assert.DoesNotContain("[notification]", shown);
				Assert.Equal(75, Player.instance.currentGems);

				// The same award token on another device's first start: already claimed.
				PlayerLoop.settings["server"] = server;
				shown = Printed(() => { PlayerLoop.Pause(false); GameDriver.Wait(0.2f); });
				Assert.Contains("[notification] Uh Oh! That reward has already been claimed!", shown);
				Assert.Equal(75, Player.instance.currentGems);
			} finally {
				File.Delete(server);
				File.Delete(server + ".claimed");
			}
		}

		[Fact]
		public void AConfigFileSetsTheHeartIntervalAndWithoutOneTheDefaultApplies()
		{
			if (GameDriver.Isolated()) return;
			string config = TempFile("# remote config\nseconds_per_heart = 5\nemail_reward=75\nad_upsell_probability=0.25\nbadger_stun_time=2.5\n");
			try {
				PlayerLoop.settings["config"] = config;
				Map(Pref("hearts_1", 3) + Pref("last_heart_time_1", Now()));
				Assert.Equal(5, DtDConfig.SecondsPerHeart);
				Assert.Equal(75, DtDConfig.FreeGemsFromEmail);
				Assert.Equal(120, DtDConfig.AdCooldownSeconds);
				// The config's decimals are read the same on a device whose region writes a decimal comma.
				CultureInfo culture = CultureInfo.CurrentCulture;
				CultureInfo.CurrentCulture = new CultureInfo("de-DE");
				try {
					Assert.Equal(0.25f, DtDConfig.AdUpsellProbability);
					Assert.Equal(2.5f, DtDConfig.BadgerStunTime);
				} finally {
					CultureInfo.CurrentCulture = culture;
				}
				Assert.StartsWith("0:0", Label("hearts_timer"));

				PlayerLoop.settings.Remove("config");
				Assert.Equal(1200, DtDConfig.SecondsPerHeart);
				Assert.Equal(50, DtDConfig.FreeGemsFromEmail);
				GameDriver.Wait(1.2f);
				Assert.StartsWith("19:", Label("hearts_timer"));
			} finally {
				File.Delete(config);
			}
		}
	}
}
