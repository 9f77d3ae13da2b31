/*
 * Loads the game's nine data tables into the model classes and checks three things: that rows
 * point at each other correctly, that lookups and reloads return the rows expected, and that
 * challenges, boosts and player levels change the values derived from those rows. Every test
 * begins with LoadTables, because the tables are static state shared by all tests. Tests that
 * touch the player also call NewPlayer, which clears PlayerPrefs first. Most modifier checks
 * rebuild the expected value from the loaded rows (price, tweakValue, totalSkillPoints), so they
 * test the formula rather than the current numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The nine data tables and BaseModel, through the model classes as the game uses them. They share
	/// PlayerPrefs and the loaded tables, so they run one at a time with the other game tests.
	/// </summary>
	[Collection("Game")]
	public class DataTests
	{
		/// <summary>
		/// Every challenge name the table must hold, 24 in all; its length also sets the expected
		/// id range 1 to 24, and names are compared sorted, so the order here is free.
		/// </summary>
		static readonly string[] CHALLENGES = { "armorall", "buildoutb4buildup", "changeofplans", "hardhitters", "houseofglass",
			"lowceiling", "nearsighted", "nocannon", "nocrossbow", "noflame", "nolaser", "nopeashooter", "noshotgun", "outtolunch",
			"paytheprice", "rustychains", "sawtooth", "slowloadtimes", "superfast", "termites", "therecanbeonlyone",
			"theykeepcoming", "thickskin", "turtletime" };

		/// <summary>
		/// Keys that must each match a tutorial row by its key column; only presence is checked,
		/// not order or count.
		/// </summary>
		static readonly string[] TUTORIALS = { "intro", "build", "map", "preview", "buy", "buy2", "drag", "wavestart", "nextwave",
			"upgrade", "flying", "armor", "stun", "damage" };

		/// <summary>
		/// The same nine calls VerticalDefenderGame makes at start.
		/// </summary>
		static void LoadTables()
		{
			// The string picks the data table and the type argument picks the class its rows
			// become; lookups in the tests go through these classes, so all nine must load before
			// any assertion.
			BaseModel<CreepModel>.LoadFromData("creeps");
			BaseModel<GunModel>.LoadFromData("turrets");
			BaseModel<LevelModel>.LoadFromData("levels");
			BaseModel<WaveFrameModel>.LoadFromData("waves");
			BaseModel<PlayerLevelModel>.LoadFromData("playerLevels");
			BaseModel<ChallengeModel>.LoadFromData("challenges");
			BaseModel<BoostModel>.LoadFromData("boosts");
			BaseModel<TutorialModel>.LoadFromData("tutorials");
			BaseModel<LevelChallengeModel>.LoadFromData("level_challenges");
		}

		/// <summary>
		/// Clears every saved key before setting "player" and loading, so Player.instance starts
		/// from an empty profile; loading before the clear would pick up an earlier test's saves.
		/// </summary>
		static void NewPlayer()
		{
			PlayerPrefs.DeleteAll();
			PlayerPrefs.SetInt("player", 1);
			Player.LoadPlayer();
		}

		/// <summary>
		/// Shorthand for finding a level row by its name column.
		/// </summary>
		static LevelModel Level(string name)
		{
			return LevelModel.FindByProperty("name", name);
		}

		[Fact]
		public void CreepsAndWavesReferToEachOther()
		{
			LoadTables();

			// Enumerable.Range takes a start and a count, so creep ids must run 13 to 26, in table
			// order.
			Assert.Equal(Enumerable.Range(13, 14), CreepModel.All.Select(c => c.id));
			Assert.Equal(14, CreepModel.GetCreepsList().Count);
			// Tags reach each subclass's override (Creep.Attack); the riot mouse carries an armour bar.
			Assert.True(CreepModel.Find(19).isFlying && CreepModel.Find(19).isMelee && CreepModel.Find(19).isCharge);
			Assert.True(CreepModel.Find(20).isMelee && CreepModel.Find(20).isCharge);
			Assert.True(CreepModel.Find(21).isMelee && CreepModel.Find(21).isPounce);
			Assert.True(CreepModel.Find(22).isRanged && CreepModel.Find(22).isAmbush);
			Assert.True(CreepModel.Find(23).isMelee && CreepModel.Find(24).isCloud);
			Assert.True(CreepModel.Find(26).armorHealth > 0);

			// Collects each creep id used in any wave frame; a 0 in a frame is an empty lane and
			// is skipped before the lookup.
			HashSet<int> used = new HashSet<int>();
			foreach (WaveFrameModel row in WaveFrameModel.All)
			{
				Assert.NotNull(LevelModel.Find(row.levelId));
				foreach (int creep in row.ToRawFrame())
				{
					if (creep == 0) continue;
					Assert.NotNull(CreepModel.Find(creep));
					used.Add(creep);
				}
			}
			// All 14 creeps must appear in at least one wave.
			Assert.Equal(14, used.Count);

			foreach (LevelModel level in LevelModel.All)
			{
				// Every level must build at least one wave from the wave rows.
				Assert.NotEmpty(level.getWaveSet());
			}
			// The tutorial hooks look at waves 1 and 4 of the first level.
			Assert.True(Level("forest_1").getWaveSet().Length >= 5);
		}

		[Fact]
		public void TurretsLevelsChallengesAndBoostsReferToEachOther()
		{
			LoadTables();

			// Turret kinds in id order, three levels each: id 6 gives kinds[(6 - 1) / 3] =
			// kinds[1] = "cannon", so its name must be "cannon_3" and its type "CANNON".
			string[] kinds = { "ballistic", "cannon", "flame", "lightning", "crossbow", "shotgun" };
			Assert.Equal(Enumerable.Range(1, 18), GunModel.All.Select(g => g.id));
			foreach (GunModel gun in GunModel.All)
			{
				Assert.Equal(kinds[(gun.id - 1) / 3] + "_" + gun.level, gun.name);
				Assert.Equal(gun.level, gun.tier);
				Assert.Equal(kinds[(gun.id - 1) / 3].ToUpper(), gun.type);
				Assert.True(gun.price > 0);
				// Level 3 is the top of a chain and must hold -1; lower levels must point to the
				// same type at the next level.
				if (gun.level == 3)
				{
					Assert.Equal(-1, gun.nextTurretId);
					continue;
				}
				GunModel next = GunModel.Find(gun.nextTurretId);
				Assert.Equal(gun.type, next.type);
				Assert.Equal(gun.level + 1, next.level);
			}

			Assert.Equal(LevelModel.NAMES, LevelModel.All.Select(l => l.name));
			foreach (LevelModel level in LevelModel.All)
			{
				// Ids equal sequences, and GetIndexFromName is zero-based, so sequence 1 gives
				// index 0.
				Assert.Equal(level.id, level.sequence);
				Assert.Equal(level.sequence - 1, level.GetIndexFromName());
				Assert.True(level.heroicChallenge.challenges.Length >= 1);
				Assert.True(level.masterChallenge.challenges.Length >= 2);
			}
			// Each of the three boss types must belong to at least one level.
			LevelModel.BossType[] bosses = LevelModel.All.Select(l => l.bossType).ToArray();
			Assert.Contains(LevelModel.BossType.bear, bosses);
			Assert.Contains(LevelModel.BossType.buffalo, bosses);
			Assert.Contains(LevelModel.BossType.eagle, bosses);

			// Names are compared as sorted lists, so table order need not match the array.
			Assert.Equal(Enumerable.Range(1, CHALLENGES.Length), ChallengeModel.All.Select(c => c.id));
			Assert.Equal(CHALLENGES.OrderBy(n => n), ChallengeModel.All.Select(c => c.name).OrderBy(n => n));
			foreach (LevelChallengeModel challenge in LevelChallengeModel.All)
			{
				Assert.NotNull(challenge.Level);
				foreach (string name in challenge.challenges)
				{
					Assert.NotNull(ChallengeModel.FindByProperty("name", name));
				}
			}
			// The daily challenge must be a row flagged as daily.
			Assert.True(LevelChallengeModel.GetDailyChallenge().isDailyChallenge);

			// The slot machine's placeholder reel, and each silver boost's gold twin MAX_BOOSTS ids on.
			Assert.NotNull(BoostModel.FindByProperty("name", "turrethealth1"));
			foreach (BoostModel boost in BoostModel.All.Where(b => b.quality == BoostModel.Quality.silver))
			{
				// Assert.StartsWith takes the expected prefix first, so the gold name must begin
				// with the silver name.
				BoostModel gold = BoostModel.Find(boost.id + BoosterScreen.MAX_BOOSTS);
				Assert.Equal(BoostModel.Quality.gold, gold.quality);
				Assert.StartsWith(boost.name, gold.name);
			}
			// One random draw must name a silver boost.
			Assert.Equal(BoostModel.Quality.silver, BoostModel.Find(BoostModel.RandomBoostId()).quality);

			foreach (string key in TUTORIALS)
			{
				Assert.NotNull(TutorialModel.FindByProperty("key", key));
			}
		}

		[Fact]
		public void LookupsFollowTheTableRows()
		{
			LoadTables();

			// An id with no row gives null rather than throwing; challenge ids start at 1, so 0 is
			// absent.
			Assert.Null(CreepModel.Find(-1));
			Assert.False(ChallengeModel.ContainsId(0));
			Assert.True(ChallengeModel.ContainsId(1));

			GunModel cannon = GunModel.FindByProperty("name", "cannon_3");
			// Lookups by property and by id return the same instance, so callers share rows
			// instead of getting copies.
			Assert.Same(cannon, GunModel.FindByProperty("name", "cannon_3"));
			Assert.Same(cannon, GunModel.Find(6));
			// A name no row has gives null.
			Assert.Null(GunModel.FindByProperty("name", "cannon_4"));

			// Cells are kept as written: the models read "" and ^ themselves.
			Assert.Equal("\"\"", CreepModel.Find(13).impactNames);
			Assert.Contains("^", Level("forest_1").bronson1);
			// A level's master challenge carries the master difficulty.
			Assert.Equal(LevelChallengeModel.Difficulty.master, Level("forest_1").masterChallenge.difficulty);

			// Sequence 11 must match exactly one level.
			List<LevelModel> bySequence = LevelModel.FindAllByProperty("sequence", 11);
			Assert.Equal("plains_1", bySequence.Single().name);
			List<WaveFrameModel> rows = WaveFrameModel.FindAllByProperty("levelId", 1);
			// FindAllByProperty keeps table order, the same as filtering All.
			Assert.Equal(WaveFrameModel.All.Where(w => w.levelId == 1).Select(w => w.id), rows.Select(w => w.id));

			// Loading again replaces the rows instead of adding to them.
			CreepModel mouse = CreepModel.Find(13);
			BaseModel<CreepModel>.LoadFromData("creeps");
			Assert.NotSame(mouse, CreepModel.Find(13));
			// After the reload the count stays 14, not 28.
			Assert.Equal(14, CreepModel.All.Count());
		}

		[Fact]
		public void BuildLevelGroupsALevelsRowsIntoItsWaves()
		{
			LoadTables();

			LevelModel level = Level("forest_1");
			List<WaveFrameModel> rows = WaveFrameModel.All.Where(r => r.levelId == level.id).ToList();
			// Distinct wave ids in ascending order give the order BuildLevel must put the waves
			// in.
			List<int> waveIds = rows.Select(r => r.waveId).Distinct().OrderBy(id => id).ToList();
			int[][,] waves = WaveFrameModel.BuildLevel(level.id);

			Assert.Equal(waveIds.Count, waves.Length);
			for (int w = 0; w < waves.Length; w++)
			{
				List<WaveFrameModel> columns = rows.Where(r => r.waveId == waveIds[w]).ToList();
				// Each wave is lanes by columns: dimension 0 is the 5 lanes, dimension 1 one
				// column per row of that wave, so waves[w][lane, c] is that lane's entry in the
				// c-th row.
				Assert.Equal(5, waves[w].GetLength(0));
				Assert.Equal(columns.Count, waves[w].GetLength(1));
				for (int c = 0; c < columns.Count; c++)
				{
					int[] lanes = columns[c].ToRawFrame();
					for (int lane = 0; lane < 5; lane++)
					{
						Assert.Equal(lanes[lane], waves[w][lane, c]);
					}
				}
			}
			// A level id with no rows gives an empty array, not null.
			Assert.Empty(WaveFrameModel.BuildLevel(-1));
		}

		[Fact]
		public void ChallengesActivateAndGiveTheirModifiers()
		{
			LoadTables();
			// Clears saved prefs so that thickskin starts inactive, as the first assert expects.
			PlayerPrefs.DeleteAll();

			ChallengeModel thickskin = ChallengeModel.FindByProperty("name", "thickskin");
			// An inactive challenge gives 0; once active it gives its tweakValue.
			Assert.Equal(0f, ChallengeModel.ModifierFor("thickskin"));
			// Activating returns true only when the challenge was not already active.
			Assert.True(ChallengeModel.ActivateChallenge("thickskin"));
			Assert.False(ChallengeModel.ActivateChallenge("thickskin"));
			Assert.True(ChallengeModel.IsChallengeActive("thickskin"));
			Assert.Equal(thickskin.tweakValue, ChallengeModel.ModifierFor("thickskin"));

			CreepModel wolf = CreepModel.FindByProperty("name", "wolf");
			int plain = wolf.GetDamage();
			Assert.True(ChallengeModel.ActivateChallenge("hardhitters"));
			// With damage 10 and a tweakValue of 0.5, the expected damage is RoundToInt(1.5 * 10)
			// = 15.
			Assert.Equal(Mathf.RoundToInt((1 + ChallengeModel.FindByProperty("name", "hardhitters").tweakValue) * wolf.damage), wolf.GetDamage());
			// Holds only while the tweakValue is positive and large enough to survive rounding.
			Assert.True(wolf.GetDamage() > plain);

			// A level challenge replaces whatever was active with its own names.
			LevelChallengeModel master = Level("forest_2").masterChallenge;
			Assert.DoesNotContain("thickskin", master.challenges);
			ChallengeModel.ActivateLevelChallenge(master);
			// The active list must hold the level's names in the level's order.
			Assert.Equal(master.challenges, ChallengeModel.GetActiveChallenges().Select(c => c.name));
			Assert.False(ChallengeModel.IsChallengeActive("thickskin"));

			// Deactivating returns true once, then false because the challenge is already
			// inactive.
			Assert.True(ChallengeModel.DeactivateChallenge(master.challenges[0]));
			Assert.False(ChallengeModel.DeactivateChallenge(master.challenges[0]));
			// An unknown name throws FutileException rather than giving 0.
			Assert.Throws<FutileException>(() => ChallengeModel.ModifierFor("nosuchchallenge"));
			// The master challenge holds at least two names and only one was removed, so the empty
			// assert after this relies on a null name clearing all that remain.
			ChallengeModel.DeactivateChallenge(null);
			Assert.Empty(ChallengeModel.GetActiveChallenges());
		}

		[Fact]
		public void TurretPriceRisesWithPayThePrice()
		{
			LoadTables();
			NewPlayer();
			// Three empty slots, so no boost left by an earlier test changes the price.
			BoostModel.slots = new BoostModel[3];

			GunModel pellet = GunModel.FindByProperty("name", "ballistic_1");
			Assert.Equal(pellet.price, pellet.GetPrice());

			ChallengeModel.ActivateChallenge("paytheprice");
			float tweak = ChallengeModel.FindByProperty("name", "paytheprice").tweakValue;
			// With price 100 and a tweakValue of 0.2, GetPrice gives RoundToInt(1.2 * 100) = 120.
			Assert.Equal(Mathf.RoundToInt((1 + tweak) * pellet.price), pellet.GetPrice());

			BoostModel discount = BoostModel.FindByProperty("name", "turretprice1");
			BoostModel.slots[0] = discount;
			// A slotted boost subtracts its tweakValue from the same factor: 100 with 0.2 and a
			// 0.1 discount gives RoundToInt(1.1 * 100) = 110.
			Assert.Equal(Mathf.RoundToInt((1 + tweak - discount.tweakValue) * pellet.price), pellet.GetPrice());
			// Empties the slots again so later tests don't inherit the discount.
			BoostModel.slots = new BoostModel[3];
		}

		[Fact]
		public void LevellingUpRaisesTheSkillPoints()
		{
			LoadTables();
			NewPlayer();

			PlayerLevelModel first = PlayerLevelModel.Find(1);
			// A fresh player at level 1 has exactly that level's total as free points.
			Assert.Equal(first.totalSkillPoints, UpgradeScreen.CalculateFreeSP());
			// Going 5 past the threshold raises the level once, keeps the 5 as current XP, pays
			// the level's gem reward and returns true.
			Assert.True(Player.instance.AddXP(first.threshold + 5));
			Assert.Equal(2, Player.instance.currentLevel);
			Assert.Equal(5, Player.instance.currentXP);
			Assert.Equal(first.gemReward, Player.instance.currentGems);

			// Free points: the level's total plus the shared bonus, less what upgrades cost (1 + 1 here).
			PlayerLevelModel second = PlayerLevelModel.Find(2);
			Assert.True(second.totalSkillPoints > first.totalSkillPoints);
			Assert.Equal(second.totalSkillPoints, UpgradeScreen.CalculateFreeSP());
			Player.BonusSkillPoints = 3;
			Player.instance.SetUpgrade("pellet", "health", 2);
			Assert.Equal(second.totalSkillPoints + 3 - 2, UpgradeScreen.CalculateFreeSP());

			// The last level (threshold -1) has no next level, and XP stops counting there.
			PlayerLevelModel last = first;
			while (last.nextLevel != null) last = last.nextLevel;
			Assert.Equal(-1, last.threshold);
			// The end of the nextLevel chain must also be the table's last row.
			Assert.Equal(PlayerLevelModel.All.Last(), last);
			// Writes the saved level key directly, so the player sits on the last level without
			// earning the XP.
			PlayerPrefs.SetInt("player_level_" + Player.instance.GetPlayerIndex(), last.id);
			// At the last level AddXP returns false and the level stays where it is.
			Assert.False(Player.instance.AddXP(1000));
			Assert.Equal(last.id, Player.instance.currentLevel);
		}
	}
}
