/*
 * Defines the level bosses: GetBossForLevel builds one of three private subclasses, each an
 * animation-driven state machine on top of Character. State changes happen in OnLabelPassed when a
 * movie reaches its "movie.last_frame" label, while OnFramePassed switches to the death state as
 * soon as health runs out. Attacks are created at animation labels or frames, queued inside the
 * boss, and moved into the caller's list by FireWhenReady. Damage arrives through TakeDamage,
 * Damage and Burn, with burn drained a slice per Update. Once the death animation ends, IsAlive
 * turns false and OnBossDeath receives the boss's key.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public abstract class Boss : Character {
	public float velocity;
	public int armor;
	public int maxHealth;
	public float attackRate;
	public float attackDamage;
	public HealthBar health;

	public delegate void OnBossDeathHandler(string name);
	/// <summary>
	/// Static and shared by every boss; each subclass invokes it with its own key when its death
	/// animation finishes.
	/// </summary>
	public static OnBossDeathHandler OnBossDeath;

	private float timeToAttack;
	/// <summary>
	/// Added to the lane distance in GetRangeForX; Bear sets 45, Eagle 80, and Buffalo keeps 0.
	/// </summary>
	public float CENTER_MASS_OFFSET;

	public abstract Boss Damage(float damage);
	public abstract Boss Burn(float burnDamage);
	public abstract bool IsAlive();
	public abstract Rect GetColliderForX(float x);
	
	/// <summary>
	/// nil yields null, meaning no boss; a value outside the listed cases throws.
	/// </summary>
	public static Boss GetBossForLevel(LevelModel.BossType whichBoss) {
		switch (whichBoss) {
			case LevelModel.BossType.bear   : return new BearBoss();
			case LevelModel.BossType.buffalo: return new BuffaloBoss();
			case LevelModel.BossType.eagle  : return new EagleBoss();
			case LevelModel.BossType.nil   : return null;
			default							: throw new FutileException("INVALID BOSS TYPE");
		}
	}

	public virtual void Update(float dt) {}
	public virtual void FireWhenReady(List<Bullet> bullets) {}
	public virtual List<Creep> SpawnCreeps() {return null;}
	/// <summary>
	/// Five lane rows of two values each; 10000 marks a lane with nothing in range, and subclasses
	/// overwrite column 0 of the lanes they occupy.
	/// </summary>
	public virtual float[,] GetLaneRanges() {
		return new float[,] {{10000, 10000}, {10000, 10000}, {10000, 10000}, {10000, 10000}, {10000, 10000}};
	}
	public virtual void TakeDamage(Bullet b) {}

	public virtual float GetRangeForX(float test_x) {
		// Maps x to a lane at 55-unit spacing: x = -55 gives 1, 0 gives 2, 55 gives 3; anything
		// rounding outside 1..3, e.g. x = 110 giving 4, reports 10000.
		int test_lane = Mathf.RoundToInt(test_x / 55f) + 2;
		float[,] ranges = GetLaneRanges();
		
		if (test_lane < 1 || test_lane > 3) {
			return 10000;
		}
		return  ranges[test_lane, 0] + CENTER_MASS_OFFSET;
	}
	
	public virtual bool IsFlying {
		get { return false; }
	}
	
	public virtual string Name {
		get{ return string.Empty; }
	}
	
	private class BearBoss : Boss {
		/// <summary>
		/// Bear flow: entering, walking down to ATTACK_Y, then alternating attacking and idle until
		/// health runs out and the dead animation plays.
		/// </summary>
		public const int STATE_ENTERING = 1;
		public const int STATE_WALKING = 2;
		public const int STATE_ATTACKING = 3;
		public const int STATE_IDLE = 4;
		public const int STATE_DEAD = 5;
		
		/// <summary>
		/// The walk goes from START_Y down to ATTACK_Y; iphone-sized resources stop higher, at -95.
		/// </summary>
		public float START_Y = 60;
		public float ATTACK_Y = -165;
		
		/// <summary>
		/// Cycles 0 to 3 per hit label: left lane, right lane, center lane, then all three at once.
		/// </summary>
		private int attackState;
		/// <summary>
		/// Counts finished idle loops; the second completed loop starts the next attack.
		/// </summary>
		private int idleState;
		
		private float freezeTime;
		/// <summary>
		/// burnAmount is the burn still owed and burnFrame the slice dealt on each Update.
		/// </summary>
		private float burnAmount;
		private float burnFrame;
		private Rect collider;
		
		private bool readyToDie;
		
		/// <summary>
		/// Bullets created by animation labels wait here until FireWhenReady hands them over.
		/// </summary>
		private List<Bullet> animationQueuedBullets;
		
		public Vector2 avatarImageSize;
		
		public BearBoss() {
			// Set Scale
			float halfResourceScale = Futile.resourceScale/2;
			// Halves the resource scale and scales by screen height relative to 1136, so a
			// 568-high screen with resource scale 2 gives scale 1.
			scale = (2*Futile.screen.height/1136) * halfResourceScale;
			
			if (Futile.resourceSuffix.Contains("iphone")) {
				ATTACK_Y = -95f;
			}
			
			armor = 20;
			maxHealth = 5500;
			velocity = 20;
			attackRate = 1.2f;
			attackDamage = 180;
			CENTER_MASS_OFFSET = 45f;

			animationQueuedBullets = new List<Bullet>();
			AddState(STATE_ENTERING, "brownBear_entrance02");
			AddState(STATE_WALKING, "brownBear_walkCycle");
			AddState(STATE_ATTACKING, "brownBear_attack", "brownBear_attack_punch"); 
			AddState(STATE_IDLE, "brownBear_idle02");
			AddState(STATE_DEAD, "brownBear_death", "brownBear_death");
			
			avatarImageSize = new Vector2(613, 542);
			health = new HealthBar(maxHealth);
			freezeTime = 0f;
			burnAmount = 0f;
			burnFrame = 0f;
			// Centered on the origin; TakeDamage moves it to the current position before every
			// collision test.
			collider = new Rect(-avatarImageSize.x/2, -avatarImageSize.y/2, avatarImageSize.x, avatarImageSize.y);
			
			attackState = 0;
			x = 0;
			y = START_Y;
			
			// The backing state is set to -1 first, so STATE_ENTERING differs from the current
			// value when assigned.
			_state = -1;
			state = STATE_ENTERING;
		}
		
		public override string Name{
			get { return "SARGE"; }
		}
		
		public override bool IsAlive() {
			return !readyToDie;
		}
		
		public override void TakeDamage(Bullet b) {
			collider.x = x - avatarImageSize.x/2;
			collider.y = y - avatarImageSize.y/2;
			
			// A hit deals the armor-adjusted damage in full, sets freeze to half the bullet's
			// freeze time, and destroys the bullet.
			if (b.CheckCollision(this)) {
				float damage = b.GetDamage(armor);
				health.Damage(damage);
				if (b.IsFreezing()) {
					freezeTime = 0.5f * b.GetFreezeTime();
				}
				b.DestroyBullet(true);
			}
		}
		
		public override Boss Damage(float damage) {
			health.Damage(damage);
			return this;
		}
		
		/// <summary>
		/// Burning cancels any freeze and adds to the debt; the slice is a quarter of the largest
		/// single burn so far, e.g. Burn(40) alone deals 10 on each of the next four Updates.
		/// </summary>
		public override Boss Burn(float burnDamage) {
			freezeTime = 0;
			burnAmount += burnDamage;
			burnFrame = Mathf.Max(burnFrame,  burnDamage /4f);
			return this;
		}
		
		public override void OnFramePassed (Movie movie, int frame)	{
			// Runs on every frame, but the state check makes the death switch, music stop and
			// health bar hide happen once.
			if (!health.IsAlive() && state != STATE_DEAD) {
				state = STATE_DEAD;
				DamMusic.StopMusic();
				health.isVisible = false;
			}
		}

		public override void OnLabelPassed (Movie movie, string frame_label) {
			// Only when the death animation reaches its end is the boss reported dead and the
			// shared death callback raised.
			if (state == STATE_DEAD && frame_label == "movie.last_frame") {
				movie.stop(true);
				readyToDie = true;

				if (BearBoss.OnBossDeath != null) {
					BearBoss.OnBossDeath("bear");
				}
			}
			// Labels are matched by prefix, so any label starting with impact, step, hit or swipe
			// triggers its effect.
			if(state == STATE_ENTERING && frame_label.IndexOf("impact")==0) {
				FSoundManager.PlaySound("bear_intro_step");
				FutileEffect.BigScreenShake(LevelScreen.currentLevelScreen);	
			}
			if (state == STATE_ENTERING && frame_label == "movie.last_frame") {
				state = STATE_WALKING;
			}
			
			if(state == STATE_WALKING && frame_label.IndexOf("step")==0) {
				FSoundManager.PlaySound("bear_foot_thud");
			}
			
			if (state == STATE_ATTACKING) {
				if (frame_label.IndexOf("hit") == 0){
					if (attackState == 0) {
						animationQueuedBullets.Add(new EnemyBullet(ENEMY_LANES.LEFT, attackDamage));
						FutileEffect.SmallScreenShake(LevelScreen.currentLevelScreen);
					}
					else if (attackState == 1) {
						animationQueuedBullets.Add(new EnemyBullet(ENEMY_LANES.RIGHT, attackDamage));
						FutileEffect.SmallScreenShake(LevelScreen.currentLevelScreen);
					}
					else if (attackState == 2) {
						animationQueuedBullets.Add(new EnemyBullet(ENEMY_LANES.CENTER, attackDamage));
						FutileEffect.SmallScreenShake(LevelScreen.currentLevelScreen);
					}
					else {
						animationQueuedBullets.Add(new EnemyBullet(ENEMY_LANES.LEFT, attackDamage));
						animationQueuedBullets.Add(new EnemyBullet(ENEMY_LANES.CENTER, attackDamage));
						animationQueuedBullets.Add(new EnemyBullet(ENEMY_LANES.RIGHT, attackDamage));
						FutileEffect.MediumScreenShake(LevelScreen.currentLevelScreen);
					}
					
					// Pre-increment then wrap: 3 becomes 0, restarting the cycle.
					attackState = (++attackState) % 4;
				}else if(frame_label.IndexOf("swipe") == 0) {
					FSoundManager.PlaySound("brownBear_attack_swipe");
				}
				
				if (frame_label == "movie.last_frame") {
					state = STATE_IDLE;
					idleState = 0;
				}
			}else if (state == STATE_IDLE && frame_label == "movie.last_frame") {
				// The first idle end raises idleState to 1, the second starts an attack.
				if (idleState >= 1) {
					state = STATE_ATTACKING;
					idleState = 0;
				}else {
					idleState++;
				}
			}
		}
		
		public override void Update(float dt) {
			// Freezing only pauses the attack timer; burn and walking continue.
			if (freezeTime > 0) {
				freezeTime -= dt;
			}else {
				timeToAttack -= dt;
			}
			
			if (burnAmount > 0) {
				Debug.Log("TODO: TINT RED");
				burnAmount -= burnFrame;
				health.Damage(burnFrame);
			}else {
				burnFrame = 0;
			}
			
			if (state == STATE_WALKING) {
				// Mathf.Max clamps the descent at ATTACK_Y, e.g. y 60, velocity 20 and dt 0.5 give
				// 50; the clamp lets FireWhenReady see y land within 1 of ATTACK_Y.
				y = Mathf.Max(ATTACK_Y, y - velocity * dt);
			}
		}

		public override float[,] GetLaneRanges() {
			float[,] lanes_ranges = base.GetLaneRanges();
			
			if (!health.IsAlive()) {
				return lanes_ranges;
			}
			
			if (IsAlive()) {
				// Fills lanes 1 to 3 with y converted by the inverse of the screen factor used for
				// scale.
				lanes_ranges[1,0] = y * 1136/(2*Futile.screen.height);
				lanes_ranges[2,0] =  y * 1136/(2*Futile.screen.height);
				lanes_ranges[3,0] =  y * 1136/(2*Futile.screen.height);
			}else {
				lanes_ranges[1,0] = 10000;
				lanes_ranges[2,0] = 10000;
				lanes_ranges[3,0] = 10000;
			}
			return lanes_ranges;
		}

		public override void FireWhenReady(List<Bullet> bullets) {
			// Reaching the attack line while walking starts the attack; that call hands over
			// nothing, and queued bullets move on later calls.
			if (Mathf.Abs(y - ATTACK_Y) < 1f && state == STATE_WALKING) {
				state = STATE_ATTACKING;
			}else {
				foreach(Bullet b in animationQueuedBullets) {
					bullets.Add(b);
				}
				animationQueuedBullets.Clear();
			}
		}
		
		/// <summary>
		/// Ignores x: the bear uses one collider for all lanes.
		/// </summary>
		public override Rect GetColliderForX (float x) {
			return collider;
		}
	}
	
	private class BuffaloBoss : Boss {
		/// <summary>
		/// Cycle driven by OnLabelPassed: entering, then charging, idle, shooting, and back to
		/// charging until dying.
		/// </summary>
		private const int STATE_ENTERING = 0;
		private const int STATE_IDLE = 1;
		private const int STATE_SHOOTING = 2;
		private const int STATE_CHARGING = 3;
		private const int STATE_DYING = 4;

		private const float ATTACK_Y = -100;
		private const float DESCEND_TO_Y = 20;
		private const float BACKUP_TO_Y = 100;
		
		private const float CHARGE_TIME = 0.2f;
		private const float RETREAT_TIME = 0.3f;
		
		private float freezeTime;
		private float burnAmount;
		private float burnFrame;
		private Rect collider;
		private Rect avatar;
		
		/// <summary>
		/// Queued attacks; FireWhenReady empties them into the caller's list.
		/// </summary>
		private HashSet<Bullet> bulletSet;
		
		private bool readyToDie;
		
		/// <summary>
		/// Holds Time.frameCount of the last handled label, so at most one label is acted on per
		/// frame.
		/// </summary>
		private int lastFrameLabelled;
		private float retreatTime;
		private float chargeTime;
		/// <summary>
		/// Previous animation frame; frame triggers fire only when a frame is first reached, and -1
		/// lets frame 0 count as new.
		/// </summary>
		private int lastFrame = -1;
		
		public BuffaloBoss() {
			// Set Scale
			float halfResourceScale = Futile.resourceScale/2;

			scale = (2*Futile.screen.height/1136) * halfResourceScale;
			
			armor = 10;
			maxHealth = 8000;
			velocity = DESCEND_TO_Y;
			attackRate = 2.25f;
			attackDamage = 350;
			
			AddState(STATE_ENTERING, "bison_intro", "bison_intro");
			AddState(STATE_IDLE, "bison_idle");
			AddState(STATE_CHARGING, "bison_attack02", "bison_attack02");
			AddState(STATE_SHOOTING, "bison_attack01", "bison_attack01");
			AddState(STATE_DYING, "bison_death", "bison_death");
			
			// A 331 by 442 box centered on the boss; the health bar sits above it at its height
			// and moves with the boss as a child.
			avatar = new Rect(-331/2f, -442/2f, 331, 442);
			health = new HealthBar(maxHealth);
			health.scaleY = 0.2f;
			health.scaleX = 1.2f;
			health.y = avatar.height;
			AddChild(health);
			
			freezeTime = 0;
			burnAmount = 0;
			burnFrame = 0;
			
			bulletSet = new HashSet<Bullet>();
			// Update replaces this collider's y with the chest hair layer's position; its x is not
			// changed.
			collider = new Rect(-avatar.width/2, -avatar.height/2, avatar.width, avatar.height);
			
			x = 0;
			y = 50;
			
			Debug.Log("BISON ENTER NOW");
			_state = -1;
			state = STATE_ENTERING;
		}
		
		public override string Name{
			get { return "ROWDY"; }
		}
		
		public override bool IsAlive() {
			return !readyToDie;
		}
		
		public override void TakeDamage(Bullet b) {
			if (b.CheckCollision(this)) {
				// Damage is scaled by the bullet's collision scalar against the avatar and
				// truncated, e.g. 0.75 of 101 gives 75.
				float damagePercent = b.GetCollisionScalar(avatar.CloneAndOffset( x, y ));
				health.Damage((int)(damagePercent * b.GetDamage(armor)));
				if (b.IsFreezing()) {
					freezeTime = 0.5f * b.GetFreezeTime();
				}
				b.DestroyBullet(true);
			}
		}
		
		public override Boss Damage(float damage) {
			health.Damage(damage);
			return this;
		}
		
		public override Boss Burn(float burnDamage) {
			freezeTime = 0;
			burnAmount += burnDamage;
			burnFrame = Mathf.Max(burnFrame,  burnDamage /4f);
			return this;
		}
		
		public override void Update(float dt) {
			if (burnAmount > 0) {
				burnAmount -= burnFrame;
				health.Damage(burnFrame);
			}else {
				burnFrame = 0;
			}
			
			// Charging reaching frame 30 queues one bullet in each of the three lanes plus a big
			// shake.
			if (state == STATE_CHARGING && lastFrame != 30 && animation.frame == 30) {
				bulletSet.Add(new EnemyBullet(ENEMY_LANES.LEFT, attackDamage));
				bulletSet.Add(new EnemyBullet(ENEMY_LANES.CENTER, attackDamage));
				bulletSet.Add(new EnemyBullet(ENEMY_LANES.RIGHT, attackDamage));
				FutileEffect.BigScreenShake(LevelScreen.currentLevelScreen);
			}else if (state == STATE_SHOOTING && lastFrame != animation.frame) {
				// Shooting drops electric goo left, center and right at frames 22, 34 and 45, each
				// at a fifth of attackDamage (70), with the stun time multiplied by 1000.
				switch (animation.frame) {
					case 22:
						bulletSet.Add(new EnemyElectricGooBullet(ENEMY_LANES.LEFT, attackDamage/5f, (int)(DtDConfig.BisonStunTime * 1000)));
						break;
					case 34:
						bulletSet.Add(new EnemyElectricGooBullet(ENEMY_LANES.CENTER, attackDamage/5f, (int)(DtDConfig.BisonStunTime * 1000)));
						break;
					case 45:
						bulletSet.Add(new EnemyElectricGooBullet(ENEMY_LANES.RIGHT, attackDamage/5f, (int)(DtDConfig.BisonStunTime * 1000)));
						break;
				}
			}
			// Tracks the chest hair layer so the collider's y follows the animated body.
			Layer chest = animation.GetLayerByName("chest hair");
			if (chest != null && chest.currentNode != null) {
				collider.y = animation.y + chest.currentNode.LocalToGlobal( chest.currentNode.GetPosition() ).y;
			}
			
			// Stored last so the frame checks above compare against the previous Update.
			lastFrame = animation.frame;
		}

		public override void OnFramePassed(Movie movie, int frame)
		{
			if (!health.IsAlive() && state != STATE_DYING) {
				state = STATE_DYING;
				DamMusic.StopMusic();
				health.isVisible = false;
			}
		}

		public override void OnLabelPassed (Movie movie, string frame_label)
		{
			// Several labels on one frame would otherwise advance the state more than once.
			if (lastFrameLabelled == Time.frameCount) {
				return;
			}
			lastFrameLabelled = Time.frameCount;
			
			if (state == STATE_DYING && frame_label == "movie.last_frame") {
				movie.stop(true);
				readyToDie = true;
				
				if (BuffaloBoss.OnBossDeath != null) {
					BuffaloBoss.OnBossDeath("buffalo");
				}
			}else if (state == STATE_SHOOTING && frame_label == "movie.last_frame") {
				state = STATE_CHARGING;
			}else if (state == STATE_CHARGING && frame_label == "movie.last_frame") {
				state = STATE_IDLE;
			}else if (state == STATE_IDLE && frame_label == "movie.last_frame") {
				state = STATE_SHOOTING;
			}else if (state == STATE_ENTERING && frame_label == "movie.last_frame") {
				state = STATE_CHARGING;
			}
		}
		
		public override float[,] GetLaneRanges() {
			float[,] lanes_ranges = base.GetLaneRanges();
			
			if (!health.IsAlive()) {
				return lanes_ranges;
			}

			// (int)x/55 truncates toward zero, so at x = 0 lanes 1 to 3 are filled; the distance
			// is the collider's y capped at 50.
			lanes_ranges[((int)x / 55) + 1,0] = Mathf.Min(collider.y, 50f);
			lanes_ranges[((int)x / 55) + 2,0] = Mathf.Min(collider.y, 50f);
			lanes_ranges[((int)x / 55) + 3,0] = Mathf.Min(collider.y, 50f);
			
			return lanes_ranges;
		}
		
		public override void FireWhenReady(List<Bullet> bullets) {
			// HashSet order is unspecified, so the bullets are added in no set order.
			bullets.AddRange(bulletSet);
			bulletSet.Clear();
		}
		
		public override Rect GetColliderForX (float x) {
			return collider;
		}
	}
	
	private class EagleBoss : Boss {
		private const float ATTACK_INTERVAL = 1.5f;

		/// <summary>
		/// Cycle: entering, idle loops, firing, back to idle, until dying.
		/// </summary>
		private const int STATE_ENTERING = 0;
		private const int STATE_IDLE = 1;
		private const int STATE_FIRING = 2;
		private const int STATE_DYING = 3;
		
		/// <summary>
		/// Pooled effect animations placed in the level's effects layer during firing.
		/// </summary>
		private const string TARGETING_ANIM = "targeting";
		private const string IMPACT_ANIM = "explions02";
		
		private float freezeTime;
		private float burnAmount;
		private float burnFrame;
		private Rect collider;
		private Rect avatar;
		
		private int fireState;
		
		private HashSet<Bullet> bulletSet;
		
		private bool readyToDie;
		
		/// <summary>
		/// Compared after a post-increment in OnLabelPassed, so firing starts at the end of the
		/// fourth idle loop.
		/// </summary>
		private int IDLE_ITERATIONS = 2;
		private Movie targetMovie;
		
		private int lastFrameLabelled;
		private int idleCount;
		private int lastFrame = -1;
		
		public EagleBoss() {
			float halfResourceScale = Futile.resourceScale/2;
			scale = (2*Futile.screen.height/1136) * halfResourceScale;
			
			armor = 5;
			maxHealth = 6000;
			velocity = 25;
			attackRate = 0.6f;
			attackDamage = 150;
			CENTER_MASS_OFFSET = 80f;
			IDLE_ITERATIONS = 2;
			
			AddState(STATE_ENTERING, "eagle_intro", "eagle_intro_flap_attack1");
			AddState(STATE_IDLE, "eagle_idle", "eagle_intro_flap_attack1");
			AddState(STATE_FIRING, "eagle_attack02");
			AddState(STATE_DYING,  "eagle_death", "eagle_death");
			
			// 423 wide and 512 high, spanning -406 to 106 on y, so it is not centered vertically.
			avatar = new Rect(-423/2f, -406, 423, 512);
			health = new HealthBar(10000);
			health.scaleY = 0.2f;
			health.scaleX = 1.2f;
			health.y = avatar.height;
			AddChild(health);
			
			freezeTime = 0;
			burnAmount = 0;
			burnFrame = 0;
			
			bulletSet = new HashSet<Bullet>();
			collider = new Rect(-avatar.width/2, -avatar.height/2, avatar.width, avatar.height);
			fireState = 0;
			
			x = 0;
			y = 120;
			_state = -1;
			state = STATE_ENTERING;
			Debug.Log("SCREE SCREE");
			FSoundManager.PlaySound("eagle_screech");
		}

		public override string Name {
			get {
				return "TALON";
			}
		}

		public override bool IsFlying {
			get {
				return true;
			}
		}

		public override bool IsAlive() {
			return !readyToDie;
		}
		
		public override void TakeDamage(Bullet b) {
			// The collider is re-centered on the current position before each test.
			collider.x = x - avatar.width/2;
			collider.y = y - avatar.height/2;
			
			if (b.CheckCollision(this)) {
				float damagePercent = b.GetCollisionScalar(avatar.CloneAndOffset( x, y ));
				health.Damage((int)(damagePercent * b.GetDamage(armor)));
				if (b.IsFreezing()) {
					freezeTime = 0.5f * b.GetFreezeTime();
				}
				b.DestroyBullet(true);
			}
		}
		
		public override Boss Damage(float damage) {
			health.Damage(damage);
			return this;
		}
		
		public override Boss Burn(float burnDamage) {
			freezeTime = 0;
			burnAmount += burnDamage;
			burnFrame = Mathf.Max(burnFrame,  burnDamage /4f);
			return this;
		}
		
		public override void Update(float dt) {
			if (burnAmount > 0) {
				burnAmount -= burnFrame;
				health.Damage(burnFrame);
			}else {
				burnFrame = 0;
			}
			
			// Firing events are tied to animation frames: 15 shows the targeting effect, 62 the
			// impact, and 64, 67 and 70 release bullets; the else-if chain handles at most one per
			// Update.
			if (state == STATE_FIRING && lastFrame != 15 && animation.frame == 15) {
				FSoundManager.PlaySound("eagle_intro_flap_attack2");
				targetMovie = AnimationManager.GetAnimationFromPool(TARGETING_ANIM);
				targetMovie.y = -140;
				targetMovie.x = -115;
				// _ipad resources halve the effect and lower it by 35.
				if (Futile.resourceSuffix == "_ipad") {
					targetMovie.scale = .5f;
					targetMovie.y-=35;
				}
				LevelScreen.currentLevelScreen.effectsLayer.AddChild(targetMovie);
				targetMovie.playOnceThenCache(true);
			}else if (state == STATE_FIRING && lastFrame != 62 && animation.frame == 62) {
				Movie impactMovie = AnimationManager.GetAnimationFromPool(IMPACT_ANIM);
				impactMovie.y = -130;
				if (Futile.resourceSuffix == "_ipad") {
					impactMovie.scale = .5f;
					impactMovie.y-=35;
				}
				LevelScreen.currentLevelScreen.effectsLayer.AddChild(impactMovie);
				impactMovie.playOnceThenDestroy(true);
				// The targeting movie is left to finish and cache itself; only the reference is
				// dropped.
				targetMovie = null;
			}else if(state == STATE_FIRING && lastFrame != 64 && animation.frame == 64) {
				bulletSet.Add(new EnemyBullet(ENEMY_LANES.TENTH_L, attackDamage));
				bulletSet.Add(new EnemyBullet(ENEMY_LANES.TENT_R, attackDamage));
				FutileEffect.BigScreenShake(LevelScreen.currentLevelScreen);
			}else if(state == STATE_FIRING && lastFrame != 67 && animation.frame == 67) {
				bulletSet.Add(new EnemyBullet(ENEMY_LANES.LEFT, attackDamage));
				bulletSet.Add(new EnemyBullet(ENEMY_LANES.RIGHT, attackDamage));
			}else if (state == STATE_FIRING && lastFrame != 70 && animation.frame == 70){
				bulletSet.Add(new EnemyBullet(ENEMY_LANES.CENTER, attackDamage));
			}
			
			lastFrame = animation.frame;
		}
		
		public override float[,] GetLaneRanges() {
			float[,] lanes_ranges = base.GetLaneRanges();
			
			if (!health.IsAlive()) {
				return lanes_ranges;
			}
			
			// Lanes around the eagle: the side lanes at 25, the middle at 20.
			lanes_ranges[((int)x / 55) + 1,0] = 25;
			lanes_ranges[((int)x / 55) + 2,0] = 20;
			lanes_ranges[((int)x / 55) + 3,0] = 25;
			
			return lanes_ranges;
		}
		
		public override void FireWhenReady(List<Bullet> bullets) {
			bullets.AddRange(bulletSet);
			bulletSet.Clear();
		}
		
		public override Rect GetColliderForX (float x) {
			return collider;
		}

		public override void OnFramePassed (Movie movie, int frame)
		{
			if (!health.IsAlive() && state != STATE_DYING) {
				state = STATE_DYING;
				DamMusic.StopMusic();
				health.isVisible = false;
			}
		}

		public override void OnLabelPassed (Movie movie, string frame_label)
		{
			if (lastFrameLabelled == Time.frameCount) {
				return;
			}
			lastFrameLabelled = Time.frameCount;
			if (state == STATE_ENTERING && frame_label == "movie.last_frame") {
				state = STATE_IDLE;
			}else if (state == STATE_IDLE && frame_label == "movie.last_frame") {
				// Trace: idleCount values 0, 1 and 2 fail the test and 3 passes, so four idle
				// loops run before each firing.
				if (idleCount ++ > IDLE_ITERATIONS) {
					idleCount = 0;
					state = STATE_FIRING;
				}
			}else if(state == STATE_FIRING && frame_label == "movie.last_frame") {
				state = STATE_IDLE;
			}else if (state == STATE_DYING && frame_label == "movie.last_frame") {
				movie.stop(true);
				readyToDie = true;
				
				if (EagleBoss.OnBossDeath != null) {
					EagleBoss.OnBossDeath("eagle");
				}
			}
		}
	}
}
