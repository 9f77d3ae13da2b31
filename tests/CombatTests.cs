using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Combat and bosses: the game started as the host starts it (GameDriver), a level loaded as
	/// the game loads it, guns placed through the turret popup's callback, creeps spawned as the wave maker spawns them,
	/// and the fight run frame by frame (unpaced: the fight runs on the game clock, not the wall clock).
	/// </summary>
	[Collection("Game")]
	public class CombatTests
	{
		// The level loaded as the first run's shortcut loads forest_1: the game atlases, then the level in mode 1.
		static LevelScreen Play(string level, string prefs = "")
		{
			GameDriver.Start(GameDriver.Played + prefs);
			DtDScreenManager.LoadGameAtlases(delegate { DtDScreenManager.LoadLevelScreen(LevelModel.FindByProperty("name", level)).mode = 1; }, level);
			GameDriver.WaitFor("pause");
			PlayerLoop.throwErrors = true;
			return LevelScreen.currentLevelScreen;
		}

		// A gun on the slot, as the turret popup buys it (the coins added first).
		static Gun Build(LevelScreen ls, int slot, string model)
		{
			ls.dam.MoneyOrder(GunModel.FindByProperty("name", model).GetPrice());
			ls.dam.turrets[slot].PopupClosed(model);
			return ls.dam.turrets[slot].gun;
		}

		// A creep in the lane, as the wave maker spawns one.
		static Creep Spawn(LevelScreen ls, int id, int lane, float y = 200)
		{
			Creep c = Creep.Create(id, 55f * lane - 110, y);
			c.moneyOrder += ls.dam.MoneyOrder;
			c.bulletOrder += ls.AddBullet;
			if (c.IsFlying) ls.wave.flyingCreeps.AddChild(c);
			else ls.wave.AddChild(c);
			ls.wave.creeps[lane].Add(c);
			ls.wave.waveMaker.liveCreepCount++;
			return c;
		}

		// Runs the game clock for up to that many seconds, unpaced; stops early when `done` (checked after each frame).
		static void Run(float seconds, Func<bool> done = null)
		{
			PlayerLoop.paced = false;
			for (int f = (int)(seconds * 60); f > 0; f--) {
				PlayerLoop.RunFrame();
				if (done != null && done()) break;
			}
			PlayerLoop.paced = true;
		}

		// Watches the bullets the level takes in, frame by frame: each new one with the game time and the gun that fired it
		// (pooled bullets change guns later).
		class Shot { public float t; public Bullet b; public Gun gun; }

		class Shots
		{
			public List<Shot> all = new List<Shot>();
			HashSet<Bullet> last = new HashSet<Bullet>();
			readonly LevelScreen ls;

			public Shots(LevelScreen ls) { this.ls = ls; }

			// Records the bullets new this frame; false, so it can be Run's `done`.
			public bool Look()
			{
				foreach (Bullet b in ls.bullets) if (!last.Contains(b)) all.Add(new Shot { t = Time.time, b = b, gun = b is GunBullet ? ((GunBullet)b).gun : null });
				last = new HashSet<Bullet>(ls.bullets);
				return false;
			}

			// The times at which the gun fired (once for bullets fired together).
			public List<float> Of(Gun g)
			{
				List<float> times = new List<float>();
				foreach (Shot s in all) if (s.gun == g && (times.Count == 0 || times[times.Count - 1] != s.t)) times.Add(s.t);
				return times;
			}

			public List<Bullet> Enemy() { return all.FindAll(s => !s.b.IsPlayerBullet()).ConvertAll(s => s.b); }
		}

		[Fact]
		public void AGunShootsTheCreepInRangeItsDeathPaysTheRewardWithACoinANewKindRaisesTheAlertAndTappingACreepShowsItsInfoAndPauses()
		{
			if (GameDriver.Isolated()) return;
			// The first run's shortcut into forest_1 (tutorials off), a pellet gun on slot 3 (lane 2), the first wave called.
			GameDriver.Start("i\tplayer\t1\ni\ttutorial_enabled\t0\n");
			GameDriver.Tap("start_play");
			GameDriver.WaitFor("pause");
			PlayerLoop.throwErrors = true;
			LevelScreen ls = LevelScreen.currentLevelScreen;
			Gun gun = Build(ls, 2, "ballistic_1");
			GameDriver.Tap("next_wave_bkg");
			int wallet = ls.dam.GetWallet();
			Shots shots = new Shots(ls);
			List<Creep> lane = ls.wave.creeps[2];
			float inRange = 0, firstShot = 0;
			Creep dead = null;
			List<int> told = new List<int>();
			LevelScreen.OnBulletDestroyed += (name, kills) => told.Add(kills);
			Run(30, delegate {
				shots.Look();
				foreach (Creep c in lane) {
					Vector2 at = gun.OtherToLocal(c.container, c.GetPosition());
					if (inRange == 0 && at.y - gun.y - gun.barrelOffset < gun.model.GetRange()) inRange = Time.time;
					if (c.IsDead()) dead = c;
				}
				if (firstShot == 0 && shots.Of(gun).Count > 0) firstShot = Time.time;
				return dead != null;
			});

			// The gun held its fire until a creep of its lane came within its model's range, then shot it dead.
			Assert.True(inRange > 0 && firstShot == inRange, "in range at " + inRange + ", first shot at " + firstShot);
			Assert.NotNull(dead);
			Assert.Equal(wallet + dead.model.reward, ls.dam.GetWallet());
			// Each bullet is told when it is spent, with the creeps it hit: those that hit the mouse, one each.
			Assert.Contains(1, told);
			GameDriver.WaitFor("death_value");
			Assert.Contains("FLabel death_value \"" + dead.model.reward + "\"", FStageText.Describe());

			// The first mouse seen raised the new-enemy alert; tapping it shows the mouse's info and pauses play.
			Assert.True(Player.HasSeenCreep(dead.model));
			FButton alert = Assert.Single(ls.notifications);
			TapNode(alert);
			GameDriver.WaitFor("enemyInfo_close");
			Assert.Contains("FLabel animal_name \"" + dead.model.displayName + "\"", FStageText.Describe());
			Assert.Equal(0f, Time.timeScale);
			Creep walker = ls.wave.GetAllCreeps().Find(c => !c.IsDead());
			float y = walker.y;
			GameDriver.Wait(0.5f);
			Assert.Equal(y, walker.y);
			GameDriver.Tap("enemyInfo_close");
			GameDriver.Wait(0.2f);
			Assert.False(ls.hasPopup);
			Assert.Equal(1f, Time.timeScale);
			Assert.Empty(ls.notifications);

			// A tap on a creep itself opens the same popup.
			TapNode(walker);
			GameDriver.WaitFor("enemyInfo_close");
			Assert.Contains("FLabel animal_name \"" + walker.model.displayName + "\"", FStageText.Describe());
			Assert.Equal(0f, Time.timeScale);
		}

		[Fact]
		public void TheBearEntersAfterTheLastWaveWithItsMusicNameAndHealthBarSwipesLeftRightCentreThenAllAndItsDeathWins()
		{
			if (GameDriver.Isolated()) return;
			// forest_10 from its preview's play button, pellet guns on lanes 1 to 3.
			GameDriver.Start(GameDriver.Played);
			DtDScreenManager.LoadPreviewScreen("forest_10");
			GameDriver.WaitFor("levelPreview_play");
			GameDriver.Wait(1.5f);
			GameDriver.Tap("levelPreview_play");
			GameDriver.WaitFor("pause");
			PlayerLoop.throwErrors = true;
			LevelScreen ls = LevelScreen.currentLevelScreen;
			for (int slot = 1; slot <= 3; slot++) Build(ls, slot, "ballistic_3");
			Assert.Equal("Forest", Music());
			Assert.False(ls.interfaceScreen.containers["boss_health"].isVisible);

			// The waves end (as each cleared wave calls the next): the boss music starts, the bear comes 2 s later.
			while (!ls.wave.IsFinished()) ls.wave.waveMaker.NextWave();
			Run(1.5f);
			Assert.Equal("Forest_BOSS", Music());
			Assert.Null(ls.boss);
			Run(1f, () => ls.boss != null);
			Boss bear = ls.boss;
			Assert.NotNull(bear);
			Assert.True(ls.interfaceScreen.containers["boss_health"].isVisible);
			Assert.Equal("SARGE", ls.interfaceScreen.labels["boss_name"].text);
			Assert.True(Player.HasSeenBoss(LevelModel.BossType.bear));

			// It walks down, then hits the left lane, the right, the centre, then all three; the guns wear it down.
			float y = bear.y;
			Shots shots = new Shots(ls);
			Run(40, delegate { shots.Look(); return shots.Enemy().Count >= 6; });
			Assert.True(bear.y < y);
			Assert.Equal(new float[] { -55, 55, 0, -55, 0, 55 }, shots.Enemy().ConvertAll(b => b.GetCollider().center.x));
			Assert.True(bear.health.GetHealth() < bear.maxHealth);
			// Its hit box is centred on it.
			Assert.Equal(bear.x, bear.GetColliderForX(0).center.x);
			FContainer bar = ls.interfaceScreen.containers["boss_health"];
			for (int i = 0; i < bar.GetChildCount(); i++) if (bar.GetChildAt(i) is FWipeSprite) Assert.Equal(bear.health.GetHealth() / bear.maxHealth, ((FWipeSprite)bar.GetChildAt(i)).wipeLeftAmount, 3);

			// Its death plays out, the music stops, and the level is won.
			string died = null;
			Boss.OnBossDeath += name => died = name;
			bear.Damage(bear.health.GetHealth());
			Run(5, () => died != null);
			Assert.Equal("bear", died);
			Assert.Null(Music());
			GameDriver.WaitFor("victory_next");
			Assert.Equal("Menu", Music());
		}

		[Fact]
		public void AHitLosesTheCreepsArmourLessArmourPiercingToItsShieldWhileTheShieldHoldsThenItsResistanceToItsHealth()
		{
			if (GameDriver.Isolated()) return;
			LevelScreen ls = Play("forest_2");
			// Riot mice (a shield over their health) before a pellet gun and a crossbow, a fox (no shield) before a pellet gun.
			Gun[] guns = { Build(ls, 1, "ballistic_1"), Build(ls, 2, "ballistic_1"), Build(ls, 3, "crossbow_1") };
			Creep[] creeps = { Spawn(ls, 26, 1), Spawn(ls, 15, 2), Spawn(ls, 26, 3) };
			float[] shield = new float[3], health = new float[3];
			int[] hits = new int[3], shieldHits = new int[3];
			for (int i = 0; i < 3; i++) {
				shield[i] = creeps[i].armorHealth != null ? creeps[i].armorHealth.GetHealth() : 0;
				health[i] = creeps[i].creepHealth.GetHealth();
			}
			Run(60, delegate {
				bool done = true;
				for (int i = 0; i < 3; i++) {
					Creep c = creeps[i];
					float s = c.armorHealth != null ? c.armorHealth.GetHealth() : 0, h = c.creepHealth.GetHealth();
					if (s != shield[i]) {
						Assert.Equal(Hit(guns[i].model, c.model.armor), shield[i] - s);
						Assert.Equal(health[i], h);
						shieldHits[i]++;
					} else if (h != health[i]) {
						Assert.False(c.armorHealth != null && c.armorHealth.IsAlive());
						Assert.Equal(Hit(guns[i].model, c.model.resistance), health[i] - h);
						hits[i]++;
					}
					shield[i] = s;
					health[i] = h;
					done &= c.IsDead();
				}
				return done;
			});
			Assert.All(creeps, c => Assert.True(c.IsDead()));
			Assert.True(shieldHits[0] > 0 && shieldHits[2] > 0 && hits[0] > 0 && hits[1] > 0 && hits[2] > 0);
			Assert.Equal(0, shieldHits[1]);
		}

		[Fact]
		public void OnlyGunsThatHitFlyingShootAtTheFlyingEagleOrAFlyingCreepAndACannonBlastSparesFlyers()
		{
			if (GameDriver.Isolated()) return;
			LevelScreen ls = Play("mountain_10");
			Gun cannon = Build(ls, 1, "cannon_3"), pellet = Build(ls, 3, "ballistic_3");
			Shots shots = new Shots(ls);

			// The eagle (the waves ended) is in reach of both guns' lanes; only the pellet gun fires at it.
			while (!ls.wave.IsFinished()) ls.wave.waveMaker.NextWave();
			Run(5, () => ls.boss != null);
			Assert.True(ls.boss.IsFlying);
			Run(5, shots.Look);
			Assert.Empty(shots.Of(cannon));
			Assert.NotEmpty(shots.Of(pellet));
			Assert.True(ls.boss.health.GetHealth() < 10000);

			// An owl over the cannon is left alone, and the blast of the cannon's shot at a mouse behind it spares it;
			// the owl over the pellet gun is shot down.
			Creep owl = Spawn(ls, 19, 1), mouse = Spawn(ls, 13, 1, 230), owl2 = Spawn(ls, 19, 3);
			Run(20, () => { shots.Look(); return mouse.IsDead() && owl2.IsDead(); });
			Assert.True(mouse.IsDead() && owl2.IsDead());
			Assert.NotEmpty(shots.Of(cannon));
			Assert.Equal(owl.model.health, owl.creepHealth.GetHealth());

			// Its death plays out and is told (the level is won once no creep is left).
			string died = null;
			Boss.OnBossDeath += n => died = n;
			ls.boss.Damage(ls.boss.health.GetHealth());
			Run(5, () => died != null);
			Assert.Equal("eagle", died);
			Assert.False(ls.boss.IsAlive());
		}

		[Fact]
		public void APelletGunFiresTwiceByChanceACannonBlastsTheNeighboursAndASunburnHitsTheWholeLaneAndFreezesByChance()
		{
			if (GameDriver.Isolated()) return;
			// Double fire, blast radius and stun at their top levels.
			LevelScreen ls = Play("forest_2", "i\t1_pellet_doublefire\t5\ni\t1_cannon_blast\t5\ni\t1_uvray_stun\t5\n");
			UnityEngine.Random.InitState(7);
			Gun pellet = Build(ls, 0, "ballistic_1"), cannon = Build(ls, 2, "cannon_1"), sunburn = Build(ls, 4, "lightning_1");
			// A frozen black bear the pellets cannot hurt; a mouse before the cannon, a frozen raccoon beside it; two black bears before the sunburn.
			Creep bear = Spawn(ls, 25, 0, 0), mouse = Spawn(ls, 13, 2, 60), raccoon = Spawn(ls, 17, 3, 50);
			Creep[] lane4 = { Spawn(ls, 25, 4, 150), Spawn(ls, 25, 4, 100) };
			bear.freezeTime = raccoon.freezeTime = 1000;
			float raccoonHp = raccoon.creepHealth.GetHealth();
			Shots shots = new Shots(ls);
			bool bothAtOnce = false, frozen = false;
			Run(30, delegate {
				shots.Look();
				float a = lane4[0].creepHealth.GetHealth(), b = lane4[1].creepHealth.GetHealth();
				if (!bothAtOnce && (a < lane4[0].model.health || b < lane4[1].model.health)) {
					int hit = Hit(sunburn.model, lane4[0].model.resistance);
					Assert.Equal(lane4[0].model.health - hit, a);
					Assert.Equal(lane4[1].model.health - hit, b);
					bothAtOnce = true;
				}
				frozen |= lane4[0].freezeTime > 0 || lane4[1].freezeTime > 0;
				return false;
			});

			// Some pellet shots are two bullets at once, most are one.
			int doubles = 0, singles = 0;
			foreach (float t in shots.Of(pellet)) {
				int n = shots.all.FindAll(s => s.t == t && s.gun == pellet).Count;
				if (n == 2) doubles++; else if (n == 1) singles++;
			}
			Assert.True(doubles > 0 && singles > doubles, doubles + " doubles, " + singles + " singles");
			// The cannon's shot at the mouse took three quarters of its damage off the raccoon in the next lane.
			Assert.True(mouse.IsDead());
			Assert.Equal(raccoonHp - 0.75f * cannon.model.GetDamage() * (float)Math.Ceiling(mouse.model.health / Hit(cannon.model, 0)), raccoon.creepHealth.GetHealth(), 3);
			Assert.True(bothAtOnce && frozen);
		}

		[Fact]
		public void AShotgunSpraysChipsIntoTheNeighbourLanesAFlameBurnsOnAfterItsStreamAndACrossbowBoltPierces()
		{
			if (GameDriver.Isolated()) return;
			// Spread fire, napalm and piercing at their top levels.
			LevelScreen ls = Play("forest_2", "i\t1_shotgun_spreadfire\t5\ni\t1_flamer_napalm\t5\ni\t1_crossbow_piercing\t5\n");
			// The "Gold Piercing Shot" boost in a slot, so most bolts go on.
			BoostModel.slots[0] = BoostModel.FindByProperty("name", "penetrate1_gold");
			Gun crossbow = Build(ls, 0, "crossbow_1"), shotgun = Build(ls, 2, "shotgun_1"), flame = Build(ls, 4, "flame_1");
			// Two frozen black bears in a row before the crossbow; frozen mice in the shotgun's neighbour lanes; foxes before the flame.
			Creep front = Spawn(ls, 25, 0, 0), back = Spawn(ls, 25, 0, 60), left = Spawn(ls, 13, 1, -20), right = Spawn(ls, 13, 3, -20);
			Creep[] foxes = { Spawn(ls, 15, 4, 60), Spawn(ls, 15, 4, 30) };
			front.freezeTime = back.freezeTime = left.freezeTime = right.freezeTime = 1000;
			Shots shots = new Shots(ls);
			bool bothBurnt = false, burntOn = false;
			float[] last = { foxes[0].model.health, foxes[1].model.health };
			Run(15, delegate {
				shots.Look();
				bool stream = ls.bullets.Exists(b => b is FlameStream && b.IsAlive());
				bothBurnt |= stream && foxes[0].creepHealth.GetHealth() < last[0] && foxes[1].creepHealth.GetHealth() < last[1];
				burntOn |= !stream && foxes[0].creepHealth.GetHealth() < last[0];
				last[0] = foxes[0].creepHealth.GetHealth();
				last[1] = foxes[1].creepHealth.GetHealth();
				return false;
			});

			// Each shotgun shot is 8 chips plus the spread-fire level's, and they hit the mice in both neighbour lanes.
			float first = shots.Of(shotgun)[0];
			Assert.Equal(8 + (int)Player.instance.GetGunUltimateBonus("SHOTGUN"), shots.all.FindAll(s => s.t == first && s.gun == shotgun).Count);
			Assert.True(left.IsDead() && right.IsDead());
			// The flame's stream burns every fox in its reach, and the napalm burns on after the stream is gone.
			Assert.True(bothBurnt && burntOn);
			// Bolts went through the front bear into the one behind it.
			Assert.True(back.creepHealth.GetHealth() < back.model.health && front.creepHealth.GetHealth() > 0);
		}

		[Fact]
		public void EachCreepAttacksByItsTagsAndAGunInItsLaneTakesTheHitsElseTheDam()
		{
			if (GameDriver.Isolated()) return;
			LevelScreen ls = Play("forest_2");
			// Guns on lanes 1 to 4; those on 1 to 3 stunned for good, so the creeps there live to show their attacks.
			Gun[] guns = { null, Build(ls, 1, "ballistic_1"), Build(ls, 2, "ballistic_1"), Build(ls, 3, "ballistic_1"), Build(ls, 4, "ballistic_1") };
			for (int i = 1; i <= 3; i++) guns[i].Stun(1000000);
			// A mouse (melee) near the dam's open lane 0 with a skunk (ranged cloud) far behind it, a bobcat (melee pounce),
			// a bighorn (melee charge), a porcupine (ranged) and a prairie dog (ranged ambush) before the live gun.
			Creep mouse = Spawn(ls, 13, 0, -40), skunk = Spawn(ls, 24, 0, 200), bobcat = Spawn(ls, 21, 1), bighorn = Spawn(ls, 20, 2),
				porcupine = Spawn(ls, 16, 3), dog = Spawn(ls, 22, 4);
			Shots shots = new Shots(ls);
			float dam = ls.dam.damHealth.GetHealth(), bobcatGun = guns[1].GetHealth(), bighornY = 0, porcupineGun = guns[3].GetHealth(), porcupineY = 0;
			bool exposedWhenShot = true;

			Run(12, delegate {
				int seen = shots.all.Count;
				shots.Look();
				for (int n = seen; n < shots.all.Count; n++) {
					Bullet b = shots.all[n].b;
					if (shots.all[n].gun == guns[4]) exposedWhenShot &= !dog.IsBuried();
					if (b is EnemyBullet && b.GetCollider().center.x == 0 && bighornY == 0) bighornY = bighorn.y;
					if (b is CreepBullet && ((CreepBullet)b).creep == porcupine) porcupineY = porcupine.y;
				}
				return false;
			});
			float damY = Futile.screen.halfHeight - 7 * MagicNumbers.gridRangeToPixelRange;
			List<Bullet> bites = shots.Enemy();

			// The mouse bites the dam itself (no gun in its lane) for its damage.
			Bullet bite = bites.Find(b => b is EnemyBullet && b.GetCollider().center.x == -110);
			Assert.Equal(mouse.model.GetDamage(), bite.damage);
			Assert.True(ls.dam.damHealth.GetHealth() < dam);
			// The bobcat's first bite is a pounce for three times its damage; it then stands at the dam.
			Assert.Equal(3 * bobcat.model.GetDamage(), bites.Find(b => b.GetCollider().center.x == -55).damage);
			Assert.Equal(damY, bobcat.y, 3);
			// The bighorn charges down to hit, and goes back up.
			Assert.Equal(-150, bighornY);
			Assert.True(bighorn.y > -150);
			// The porcupine shoots quills from its range, which the gun takes.
			Assert.Equal(damY + porcupine.model.attackRange * MagicNumbers.gridRangeToPixelRange, porcupineY, 3);
			Assert.True(guns[3].GetHealth() < porcupineGun);
			// The prairie dog digs in and shoots; the live gun fires at it only while it is up.
			Assert.True(bites.Exists(b => b is CreepBullet && ((CreepBullet)b).creep == dog));
			Assert.True(shots.Of(guns[4]).Count > 0 && exposedWhenShot);
			// The skunk's cloud covers its lane and the next one, each for its damage.
			List<Bullet> clouds = bites.FindAll(b => b is EnemyCloud);
			Assert.Equal(new float[] { -110, -55 }, clouds.ConvertAll(b => b.x).GetRange(0, 2));
			Assert.True(clouds.TrueForAll(b => b.damage == skunk.model.GetDamage()));
			// A cloud of a damage with a fraction ends too.
			EnemyCloud cloud = new EnemyCloud(0, 6.5f, 0);
			ls.AddBullet(cloud);
			Run(1);
			Assert.False(cloud.IsAlive());
			// A creep shown with its health hidden (as the wave panel shows them) cleans up.
			new Creep(13, 0, 0, false).CleanUp();
		}

		[Fact]
		public void AFlamesNapalmBurnsTheBuffaloAndTheEagleOnAfterItsStream()
		{
			GameDriver.Fresh(BossBurnsOn, "plains_10");
			GameDriver.Fresh(BossBurnsOn, "mountain_10");
		}

		// A flame gun with napalm and range at their top levels (to reach the eagle) before the boss: the boss's health
		// falls while no stream is out.
		static string BossBurnsOn(string level)
		{
			LevelScreen ls = Play(level, "i\t1_flamer_napalm\t5\ni\t1_flamer_range\t5\n");
			Build(ls, 2, "flame_3");
			while (!ls.wave.IsFinished()) ls.wave.waveMaker.NextWave();
			Run(5, () => ls.boss != null);
			bool stream = true, burntOn = false;
			float last = ls.boss.health.GetHealth();
			Run(15, delegate {
				bool now = ls.bullets.Exists(b => b is FlameStream && b.IsAlive());
				burntOn |= !now && !stream && ls.boss.health.GetHealth() < last;
				stream = now;
				last = ls.boss.health.GetHealth();
				return burntOn;
			});
			Assert.True(burntOn, level);
			return null;
		}

		[Fact]
		public void TheBuffalosGooAndABadgersBiteStunTheGunTheyHitForTheirStunTime()
		{
			if (GameDriver.Isolated()) return;
			// Cannons (with the top health upgrade, to outlast a charge) on the buffalo's three lanes, a pellet gun on lane 0;
			// the goo's stun set to 1 s by remote config, so a gun outlives it until the next charge.
			string config = System.IO.Path.GetTempFileName();
			System.IO.File.WriteAllText(config, "bison_stun_time=1\n");
			PlayerLoop.settings["config"] = config;
			LevelScreen ls = Play("plains_10", "i\t1_cannon_health\t5\n");
			Gun pellet = Build(ls, 0, "ballistic_1");
			Gun[] cannons = { Build(ls, 1, "cannon_3"), Build(ls, 2, "cannon_3"), Build(ls, 3, "cannon_3") };
			while (!ls.wave.IsFinished()) ls.wave.waveMaker.NextWave();
			Run(5, () => ls.boss != null);
			Assert.Equal("ROWDY", ls.boss.Name);
			// A badger close to the pellet gun.
			Creep badger = Spawn(ls, 23, 0, -40);
			Shots shots = new Shots(ls);
			Run(8, shots.Look);

			// The buffalo spits goo on the left, centre and right lanes in turn (after its first charge, which hits all three);
			// each gun it hits and the badger's bitten gun hold fire for their cooldown plus the stun time.
			List<Shot> stuns = shots.all.FindAll(s => s.b.GetStun() > 0);
			List<float> goo = stuns.FindAll(s => s.b is EnemyElectricGooBullet).ConvertAll(s => s.b.GetCollider().center.x);
			Assert.Equal(new float[] { -55, 0, 55 }, goo.GetRange(0, 3));
			Assert.True(stuns.TrueForAll(s => s.b.GetStun() == (int)(1000 * (s.b is EnemyElectricGooBullet ? DtDConfig.BisonStunTime : DtDConfig.BadgerStunTime))));
			int goos = 0, bites = 0;
			foreach (Shot stun in stuns) {
				Gun gun = stun.b is EnemyElectricGooBullet ? cannons[(int)stun.b.GetCollider().center.x / 55 + 1] : pellet;
				List<float> fired = shots.Of(gun);
				// The stun lands in the next frame, after the guns have fired in it.
				int next = fired.FindIndex(t => t > stun.t + 0.025f);
				if (next < 1) continue;
				Assert.True(fired[next] - fired[next - 1] > gun.model.GetCooldown() / 1000f + stun.b.GetStun() / 1000f - 0.02f,
					gun.model.name + " fired at " + fired[next - 1] + " and " + fired[next] + ", stunned at " + stun.t);
				if (gun == pellet) bites++; else goos++;
			}
			Assert.True(goos > 0 && bites > 0, goos + " goo stuns, " + bites + " bites seen");

			// Its death plays out and is told (the level is won once no creep is left).
			string died = null;
			Boss.OnBossDeath += n => died = n;
			ls.boss.Damage(ls.boss.health.GetHealth());
			Run(5, () => died != null);
			Assert.Equal("buffalo", died);
			Assert.False(ls.boss.IsAlive());
		}

		// Damage of one hit of the gun on an armour (or resistance) value: armour-piercing first, never below 0.
		static int Hit(GunModel g, int armor) { return Math.Max(0, g.GetDamage() - Math.Max(0, armor - g.armorPiercing)); }

		static string Music() { return Scenes.music.audio.isPlaying ? Scenes.music.audio.clip.name : null; }

		static void TapNode(FNode node)
		{
			Vector2 p = node.LocalToGlobal(Vector2.zero);
			GameDriver.Tap(p.x, p.y);
		}
	}
}
