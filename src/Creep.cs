/*
 * Runs one enemy on the field: Update advances attackTime, handles freeze and burn, walks the
 * creep down to attackY and calls Attack once attackTime in seconds passes attackRate in
 * milliseconds, then steps any charge, pounce or ambush motion and the newest status modifier.
 * Attacks leave as bullets through bulletOrder, either at once or on animation labels. Hits arrive
 * through ResolveBullet, which scales damage by armor, lets Damage drain the armor bar before the
 * health bar, and pays the reward through moneyOrder on the kill. Create picks the subclass for an
 * id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class Creep : Character {
	public event MoneyOrderRequest moneyOrder;
	public event BulletRequest bulletOrder;

	public const int STATE_WALKING = 1;
	public const int STATE_ATTACKING = 2;
	public const int STATE_IDLE = 3;

	const float POUNCE_DAMAGE_MULTIPLIER = 3f;
	const float FLASH_BLUE_DAMAGE_THRESHOLD = 1f;
	const float EPSILON = 0.1f;
	/// <summary>
	/// The y that the base charge moves toward and holds during its hit phase.
	/// </summary>
	const float CHARGE_HEIGHT = -130f;

	public FContainer healthContainer;
	public int healthContainerDepth;

	private static bool shouldShowDebug = false;

	public HealthBar creepHealth;
	public HealthBar armorHealth;
	public CreepModel model;
	protected float startY;
	public float freezeTime;
	public float burnAmount;
	protected float burnFrame;
	protected bool alive;
	protected bool didAttack;
	protected bool buried;
	private bool hasSeenCreep;

	FutileEffect creepHealthEffect;
	FSprite[] debugRangeMarkers;
	FSprite primaryRangeMarker;
	FSprite meleeMarker;
	FSprite rangedMarker;
	bool shotThisFrame;

	protected bool hasPounced;
	protected bool isCharging, isPouncing, isAmbushing;
	/// <summary>
	/// Seconds since the last Attack; compared against attackRate in milliseconds and used as the
	/// timeline of charge, pounce and ambush.
	/// </summary>
	protected float attackTime;

	public float speedMultiplier = 1f;

	/// <summary>
	/// Only the top entry runs each Update; each closure carries the Time.time at which it was
	/// pushed.
	/// </summary>
	Stack<System.Action> statusModifiers = new Stack<System.Action>();

	Rect _cachedCollider;

	/// <summary>
	/// Health is scaled by the thickskin challenge modifier, e.g. a modifier of 0.5 gives a 100
	/// health model 150 health. With healthIsVisible false no health bar or container exists, and
	/// Damage and ResolveBullet then cannot use them.
	/// </summary>
	public Creep(int id, float x, float y, bool healthIsVisible = true) {
		model = BaseModel<CreepModel>.Find(id);
		hasSeenCreep = Player.HasSeenCreep(model);
		float modifier = 1 + ChallengeModel.ModifierFor("thickskin");
		if (healthIsVisible) {
			creepHealth = new HealthBar(modifier * model.health);
			creepHealth.scale = 0.7f * Futile.resourceScale * 0.5f;
			healthContainer = new FContainer();
			healthContainer.AddChild(creepHealth);
		}

		// Registered before the first state is set so the walking movie already gets it. On a
		// state change whose movie has an Anchor layer, an effect hides the anchor node and eases
		// the health container toward it; once the anchor leaves its container or is hidden, the
		// effect stops and the container moves onto this creep, its position converted into this
		// creep's space.
		stateChanged += delegate {
			if (animation.GetLayerByName("Anchor", true) != null && creepHealth != null) {
				FNode anchorNode = animation.GetLayerByName("Anchor", true).currentNode;
				creepHealthEffect = FutileEffect.Create( delegate(FutileEffect effect) {
					anchorNode.alpha = 0;
					if (anchorNode.container == null || !anchorNode.isVisible) {
						effect.Cancel();
						healthContainer.SetPosition(healthContainer.LocalToOther(healthContainer.GetPosition(), this));
						AddChild(healthContainer);
					}
					else if(creepHealth.container != anchorNode.container) {
						anchorNode.container.AddChild(healthContainer);	
					}
					healthContainer.MoveToFront();
					// Moves 30% of the way to the anchor each tick: from (0,0) toward an anchor at
					// (10,20) gives (3,6), then (5.1,10.2).
					healthContainer.SetPosition(0.7f*healthContainer.GetPosition()+0.3f*anchorNode.GetPosition());
				}).RegisterAs(creepHealth);
			}
		};

		if (model.armorHealth > 0 && creepHealth != null) {
			armorHealth = new HealthBar(modifier * model.armorHealth, "shield_fg");
			armorHealth.HideBackground();
			armorHealth.scale = creepHealth.scale;
			armorHealth.x = creepHealth.x;
			armorHealth.y = creepHealth.y;
			healthContainer.AddChild(armorHealth);
		}

		alive = true;
		buried = false;

		AddState(STATE_WALKING, model.walkCycle);
		AddState(STATE_IDLE, model.idleCycle);
		AddState(STATE_ATTACKING, model.attackCycle);

		state = STATE_WALKING;

		if (model.id == 13) {
			AddEffect("remove_armor", RemoveArmor);
		}

		var button = new FButton("health_bg"); //invisible button that lets us do it.
		button.SetColors(Color.clear,Color.clear);
		button.scaleX = 50f/button.sprite.width;
		button.scaleY = 50f/button.sprite.height;
		button.SignalRelease += delegate(FButton button2) {
			Popup.create(PopupType.CreepPopup, null, this);
		};
        
        AddChild(button);

		// The parameters shadow the x and y properties here, so startY is the spawn height passed
		// in.
		startY = y;
		this.x = x;
		this.y = y;
		freezeTime = 0;
		burnAmount = 0;
		didAttack = false;

		if (shouldShowDebug)
			showDebugSprites();
	}

	public static void LoadCreepsFromData(string file) {
		BaseModel<CreepModel>.LoadFromData(file);
	}

	public static Creep Create(int id, float x, float y) {
		Creep result;
		switch (id) {
			case OwlCreep.OWL_ID:
				result = new OwlCreep(x, y);
				break;
			case RabbitCreep.RABBIT_ID:
				result = new RabbitCreep(x, y);
				break;
			case PrairieDogCreep.PRAIRIE_DOG_ID:
				result = new PrairieDogCreep(x, y);
				break;
			case BobcatCreep.BOBCAT_ID:
				result = new BobcatCreep(x, y);
				break;
			case BighornCreep.BIGHORN_ID:
				result = new BighornCreep(x, y);
				break;
			default:
				result = new Creep(id, x, y);
				break;
		}
		return result;
	}

	/// <summary>
	/// A creep made with hidden health has no health bar, and one without an Anchor layer has no
	/// health effect; CleanUp skips what is missing.
	/// </summary>
	public override void CleanUp() {
		base.CleanUp();
		if (creepHealth != null) {
			healthContainer.RemoveFromContainer();
			creepHealth.RemoveFromContainer();
		}
		if (armorHealth != null) {
			armorHealth.RemoveFromContainer();
		}
		if (creepHealthEffect != null) {
			creepHealthEffect.Cancel();
		}
	}

	void showDebugSprites() {
		if (primaryRangeMarker == null) {
			primaryRangeMarker = new FSprite("turret1_hp_bkg");
			primaryRangeMarker.anchorY = 1;
			AddChild(primaryRangeMarker);
			primaryRangeMarker.alpha = .5f;

			debugRangeMarkers = new FSprite[7];
			for (int i = 0; i < 7; i++) {
				debugRangeMarkers[i] = new FSprite("turret1_hp_bkg");
				debugRangeMarkers[i].alpha = .5f;
				debugRangeMarkers[i].MoveToBack();
				debugRangeMarkers[i].color = RXUtils.GetColorFromHex("00ff00");
				AddChild(debugRangeMarkers[i]);
			}

			meleeMarker = new FSprite("turret1_hp_bkg");
			meleeMarker.color = RXUtils.GetColorFromHex("0000ff");
			meleeMarker.width = 10f;
			meleeMarker.height = 10f;
			meleeMarker.isVisible = false;
			AddChild(meleeMarker);

			rangedMarker = new FSprite("turret1_hp_bkg");
			rangedMarker.color = RXUtils.GetColorFromHex("ff0000");
			rangedMarker.height = 10f;
			rangedMarker.height = 10f;
			rangedMarker.isVisible = false;
			AddChild(rangedMarker);

			primaryRangeMarker.MoveToBack();
		}
		primaryRangeMarker.width = 55;
		primaryRangeMarker.height = model.attackRange * MagicNumbers.gridRangeToPixelRange;

		int num = 0;
		foreach (var debugRangeMarker in debugRangeMarkers) {
			num++;
			debugRangeMarker.width = 55;
			debugRangeMarker.height = 5;
	    }

	}

	/// <summary>
	/// Each state movie added through this overload gets the model's scale and its name-based
	/// offset; unlisted names get no offset.
	/// </summary>
	protected override Movie AddState(int state_index, string movie_name) {
		Movie animation = base.AddState(state_index, movie_name);
		animation.scale = model.animationScale;
		
		//Positioning of the mouse in 
		//a dirty way until we decide how to 
		//position creeps
		switch (model.name) {
			case "raccoon":
				animation.y -= 12;
				animation.x += 2;
				break;
			case "mouse":
				animation.y -= 5;
				break;
			case "riot mouse":
				animation.y -= 5;
				break;
			case "rabbit":
				animation.y += 5;
				animation.x += 2;
				break;
			case "bighorn":
				animation.y += 20;
				break;
			case "black bear":
				animation.y -= 15;
				break;
			case "badger":
				animation.y -= 10;	
				break;
			case "bobcat":
				animation.y += 15;
				break;
			case "fox":
				animation.y += 5;
				break;
			case "hawk":
				animation.y -= 5;
				break;
			case "porcupine":
				animation.y -= 5;
				animation.x -= 3;
				break;
			case "prairiedog":
				animation.y -= 10;
				break;
			case "skunk":
				animation.y -= 10;
				break;
			case "wolf":
				animation.y += 15;
				animation.x += 5;
				break;
		}
		return animation;
	}
	
	public override void OnLabelPassed(Movie movie, string frame_label) {
		// Checked first; once the state turns idle, the shoot and hit checks below no longer
		// match.
		if (_state == STATE_ATTACKING && frame_label == "movie.last_frame") {
			state = STATE_IDLE;
		}
		// shotThisFrame stops a second bullet while the shoot label repeats and is cleared by any
		// other label; a time scale of 0 suppresses shooting.
		if (_state == STATE_ATTACKING && frame_label == "bullet shoot start") {
			if (bulletOrder != null && ! shotThisFrame && Time.timeScale != 0) {
				bulletOrder(new CreepBullet(this));
				shotThisFrame = true;
			}
		}
		else {
			shotThisFrame = false;
		}
		// Labels starting with hit, e.g. hit2, deal damage only for frame-timed models, for which
		// handleMelee skips ApplyDamage.
		if (_state == STATE_ATTACKING && frame_label.IndexOf("hit") == 0 && model.damageFrames && Time.timeScale != 0) {
			ApplyDamage();
		}
		currentFrameLabel = frame_label;
	}

	public virtual void Move(float dt) {
		// Steps down by velocity times dt but not below attackY; e.g. velocity 50 and dt 0.02
		// lower y by 1.
		y = Mathf.Max(attackY, y - (dt * GetVelocity()));

		if (y < Futile.screen.widescreenHalfWidth && !hasSeenCreep && LevelScreen.currentLevelScreen != null) {
			hasSeenCreep = Player.HasSeenCreep(model);
			if (!hasSeenCreep) {
				Player.SeeCreep(model);
				FSoundManager.PlaySound("new_enemy_alert");
				var button = new FButton("scalebtn_newEnemyAlert", "scalebtn_newEnemyAlert");
				button.SetScales (1.0f, 0.9f, 1.05f);
				button.SignalRelease += delegate(FButton b2) {
					Popup.create(PopupType.CreepPopup, null, this);
					LevelScreen.currentLevelScreen.RemoveNotification(b2);
				};
				
				LevelScreen.currentLevelScreen.AddNotification(button);
			}
		}
    }

	/// <summary>
	/// Progress is split in quarters: blend toward CHARGE_HEIGHT, hold and hit once, blend with the
	/// weights reversed, then stop. Each blend uses the current y, so at progress 0.125 the weight
	/// is (0.125*4)^2 = 0.25 and y becomes 0.75*y + 0.25*-130.
	/// </summary>
	public virtual void handleCharge(float dt) {
		if (!isCharging) {
			return;
		}
		// superfast, floored at 1, shortens the timeline: modifier 2 with attackRate 1000 ms makes
		// progress reach 1 after 0.5 s.
		float modifier = Mathf.Max(1, ChallengeModel.ModifierFor("superfast"));
		float modifiedAttackRate = model.attackRate / modifier;
		float percentAttacked = attackTime * 1000 / modifiedAttackRate;
		if (percentAttacked < 0.25) {
	        percentAttacked *= 4;
			percentAttacked *= percentAttacked;
	        y = (1 - percentAttacked) * y + percentAttacked * CHARGE_HEIGHT;
	    } else if (percentAttacked < 0.5f) {
	        if (!didAttack) {
	            didAttack = true;
	            handleMelee();
	        }
			y = CHARGE_HEIGHT;
	    } else if (percentAttacked < 0.75f) {
	        percentAttacked -= 0.5f;
	        percentAttacked *= 4;
			percentAttacked *= percentAttacked;
	        y = percentAttacked * y + (1 - percentAttacked) * CHARGE_HEIGHT;
		} else {
			isCharging = false;
		}
    }

	/// <summary>
	/// Progress runs at twice attackTime over attackRate. Below 1, y = attackY + damY/2 * p^3; from
	/// 1 on, the cube is shifted by 2 so both branches give damY/2 + attackY at 1. While y is at or
	/// below damY, handleMelee runs every frame.
	/// </summary>
	public virtual void handlePounce(float dt) {
		if (!isPouncing) {
			return;
		}
		float modifier = Mathf.Max(1, ChallengeModel.ModifierFor("superfast"));
		float modifiedAttackRate = model.attackRate / modifier;
		float percentAttacked = attackTime * 1000 / modifiedAttackRate * 2;
		int pouncePow = 3;
		if (percentAttacked < 1.0f) {
			y = damY / 2 * Mathf.Pow (percentAttacked, pouncePow) + attackY;
		} else {
			percentAttacked -= 2;
			y = damY / 2 * (Mathf.Pow (percentAttacked, pouncePow) + 2) + attackY;
		}
		if (y <= damY) {
			handleMelee();
		}
	}

	/// <summary>
	/// Exposed for the first half of attackRate after Attack resets attackTime, buried after;
	/// ResolveBullet ignores buried creeps.
	/// </summary>
	public virtual void handleAmbush(float dt) {
		float percentAttacked = 1000 * attackTime / model.attackRate;
		if (percentAttacked < 0.5f) {
			buried = false;
		} else {
			buried = true;
		}
	}

	public virtual void Attack() {
		if (isPouncing || isCharging) {
			return;
		}
		attackTime = 0f;
		if (model.isMelee) {
			if (model.isCharge) {
				startCharge();
			}
			else if (model.isPounce && !hasPounced) {
				startPounce();
			}
			else {
				handleMelee();
			}
		}
		if (model.isRanged) {
			if (model.isAmbush) {
				isAmbushing = true;
				buried = false;
				handleRanged();
			}
			else if (model.isCloud) {
				handleCloud();
			}
			else {
				handleRanged();
			}
		}
		model.PlayAttackSound();
	}

	public virtual void startPounce() {
		isPouncing = true;
		didAttack = false;
	}
	public virtual void startCharge() {
		isCharging = true;
		didAttack = false;
	}

    /// <summary>
    /// Frame-timed damage waits for a hit label in OnLabelPassed; otherwise it lands at once.
    /// </summary>
    public virtual void handleMelee() {
		state = STATE_ATTACKING;
		
		if (!model.damageFrames) {
			ApplyDamage();
		}
	}

	public virtual void ApplyDamage() {
		int damage = model.GetDamage();
		if (isPouncing) {
			// e.g. 7 damage becomes 21, and the pounce ends with this hit.
			damage = Mathf.RoundToInt(damage * POUNCE_DAMAGE_MULTIPLIER);
			hasPounced = true;
			isPouncing = false;
		}

		// Model id 23 also gets a stun of BadgerStunTime times 1000, cast to int.
		var b1 = new EnemyBullet(GetLane(), damage);
		if (model.id == 23) {
			b1.AddStun((int)(1000*DtDConfig.BadgerStunTime));
		}
		bulletOrder(b1);
	}

	public virtual void handleRanged() {
		state = STATE_ATTACKING;
	}

	public virtual void handleCloud() {
		state = STATE_ATTACKING;
		int lane = GetLane();
		// Hits its lane and neighbors inside lanes 0 to 4: lane 0 covers 0 and 1, lane 2 covers 1
		// to 3.
		if (lane > 0) {
			bulletOrder(new EnemyCloud(lane - 1, model.GetDamage(), y));
		}
		bulletOrder(new EnemyCloud(lane, model.GetDamage(), y));
		if (lane < 4) {
			bulletOrder(new EnemyCloud(lane + 1, model.GetDamage(), y));
		}
	}

	public float laneHeight {
		get {
			return 7f * gridSize;
		}
	}

	public float gridSize {
		get {
			return MagicNumbers.gridRangeToPixelRange;
		}
	}

	public float damY {
		get {
			return (Futile.screen.halfHeight / (container != null ? container.scale : 1)) - laneHeight;
		}
	}

	public float attackY {
		get {
			if (model.isPounce && hasPounced) {
				return damY;
			}
			else {
				// attackRange is in grid units; e.g. range 3 stops the creep three grid sizes
				// above damY.
				return damY + (model.attackRange * gridSize);
			}
		}
	}

	public bool canAttack {
		get {
			// 1.5 s of attackTime against a 1000 ms attackRate gives true.
			return attackTime * 1000f > model.attackRate;
		}
	}

    public virtual void Update(float dt) {
		MoveToBack();
		attackTime += dt;

		// A frozen creep stops its animation and skips burn, movement and attacks, but attackTime
		// grew above, so an attack can fire on the first frame after thawing.
		if (freezeTime > 0) {
			freezeTime -= dt;

			if (animation.isPlaying) {
				animation.stop(true);
			}
			return;
		}

		// Burn is per frame: Burn(20) sets burnFrame 5, so four frames deal 5 each without the
		// armor sound.
		if (burnAmount > 0) {
            Debug.Log("TODO: TINT RED");
			burnAmount -= burnFrame;
			Damage(burnFrame, false);
		} else {
			burnFrame = 0;
		}

		if (freezeTime <= 0 && !animation.isPlaying) {
			animation.play(true);
		}

		Move(dt);

		// Rounded so a y clamped to attackY by Move still counts despite float error.
		if (Math.Round(y) <= Math.Round(attackY)) {
			if (canAttack) {
				Attack();
			}
		}
		// Move has already clamped y; these handlers then set y directly.
		if (isCharging) {
			handleCharge(dt);
		}
		if (isPouncing) {
			handlePounce(dt);
		}
		if (isAmbushing) {
			handleAmbush(dt);
		}

		if (statusModifiers.Count > 0) {
			statusModifiers.Peek()();
		}
	}

	public int GetArmor() {

		// e.g. resistance 10, armorall 0.5 and an armor boost of 0.2 give 10*1.3 = 13, and the
		// result is never below 0. A live armor bar uses model.armor instead of resistance.
		float modifier = 1.0f;
		modifier += ChallengeModel.ModifierFor("armorall");
		modifier -= BoostModel.CombinedModifier("armor");
		if (model.armorHealth > 0) {
			if (!armorHealth.IsAlive()) {
				return Mathf.Max(0, (int)(model.resistance * modifier));
			}
		} else {
			return Mathf.Max(0, (int)(model.resistance * modifier));
		}
		return Mathf.Max(0, (int)(model.armor * modifier));
	}
	
	public bool ResolveBullet(Bullet bullet) {
		if (IsBuried()) {
			return false;
		}

		if (IsFlying) {
			TutorialManager.Show("flying");
		}

		if (bullet.IsAlive() && bullet.CheckCollision(this)) {
			bullet.DestroyBullet();

			// Damage is the bullet's damage after armor, scaled by its collision scalar for this
			// collider; negatives become 0, and burning bullets pass false so no armor sound
			// plays.
			float percent = bullet.GetCollisionScalar(GetCollider());
			float damage = percent * (bullet.GetDamage(GetArmor()));

			Damage(Math.Max(0, damage), !bullet.IsBurning());

			if (creepHealth.IsAlive()) {
                model.PlayHitSound();
			}

			if (bullet.IsFreezing()) {
				burnAmount = 0;
				freezeTime = bullet.GetFreezeTime();

				Movie ef = AnimationManager.GetAnimationFromPool("turretShock");
				animation.AddChild(ef);
				ef.y += 30;
				ef.playOnceThenCache();
			}
			else if (bullet.IsBurning()) {
				freezeTime = 0;
				burnAmount = 0;
			}

			// alive guards against a second payout, and moneyOrder is cleared after paying.
			if (!creepHealth.IsAlive() && alive) {
				alive = false;


				if (moneyOrder != null) {
					moneyOrder(model.reward, true);
				}
				else {
					Debug.Log("Creep could not find a way to deliver money orders!");
				}
				moneyOrder = null;

				//chance to have a cannon bullet explode
				//when a creep dies
				float boomtimeModifier = BoostModel.CombinedModifier("boomtime");
				// The combined boomtime modifier is the chance, e.g. 0.25 means one kill in four
				// on average; the blast deals 10% of the model's health.
				if (RXRandom.Float() < boomtimeModifier) {
					var cannonModel = BaseModel<GunModel>.FindByProperty("name", "cannon_1");
					var cannonBullet = GunBullet.GetGunBulletFromPool(cannonModel).SetBlastRadius(70);
					cannonBullet.damage = model.health * 0.1f;
					cannonBullet.x = x;
					cannonBullet.y = y;
					container.AddChild(cannonBullet);
					bulletOrder(cannonBullet);
					cannonBullet.DestroyBullet();
				}

				var metaContainer = new MetaContainer("deathCoin", false);
				metaContainer.AddAnimationGuide("intro", "deathCoin_intro", "position", "in");
				metaContainer.labels["death_value"].text = "" + model.reward;
				metaContainer.scale = 1136f / (2.0f * Futile.screen.height);
				metaContainer.x = x;
				metaContainer.y = y;
				container.AddChild(metaContainer);
				
				metaContainer.animations["intro"].prep().playOnceThenCache();

				model.PlayDeathSound();
				
				Movie death = AnimationManager.GetAnimation("creeperDeath");
				death.scale = 0.5f;
				death.playOnceThenDestroy();
				death.SetPosition(GetPosition());
				LevelScreen.currentLevelScreen.effectsLayer.AddChild(death);
			}
			return true;
		}
		return false;
	}

	void MakeBullet(Bullet b) {
		if (bulletOrder != null) {
			bulletOrder(b);
		}
		else {
			Debug.Log("Creep has no way to add bullets!");
		}
	}

	public bool IsDead() {
		return !alive;
	}

	public bool IsBuried() {
		return buried;
	}

	public int GetLane() {
		// Lanes are 55 px wide from x = -110: x 0 is lane 2 and x 110 lane 4; the cast truncates
		// toward zero.
		return (int)((x + 110) / 55.0f);
	}

	public float GetHeight() {
		return y;
	}

	public bool IsUnderRange(float edgeOfVisibility, bool hitsFlying = false) {
		if(IsFlying) {
			if(hitsFlying) {
				// Flyers need hitsFlying and count at half the edge: edge 400 gives 75 for flyers
				// and 275 for ground creeps.
				return y <= (edgeOfVisibility/2) - 125;
			} else {
				return false;
			}
		} else {
			return y <= edgeOfVisibility - 125;
		}
	}

	public virtual Rect GetCollider() {
		// A 60 wide box centered on x, spanning y-20 to y.
		_cachedCollider.Set(x - 30, y - 20, 60, 20);
		return _cachedCollider;
	}
	
	public float GetStartY() {
		return startY;
	}
	
	public float GetVelocity() {
		float multiplier = speedMultiplier;
		
		//apply challenge modifier
		multiplier *= Mathf.Max(1, ChallengeModel.ModifierFor("superfast"));
		
		return model.velocity * multiplier;
	}
	
	public float GetRange() {
		return model.attackRange;
	}
	
	public bool IsFlying {
		get {
			if(String.IsNullOrEmpty(model.tagData)) {
				return false;
			}
			return model.tagData.Contains("flying");
		}
	}
	
	public Creep Damage(float regular_damage, bool playSoundEffect = true) {
		if (creepHealth != null) {
			float hp_before = creepHealth.GetHealth();

			// Totals include a live armor bar; losing more than 1 point in all flashes red,
			// otherwise blue with the armor sound.
			if (model.armorHealth > 0 && armorHealth.IsAlive()) {
				hp_before += armorHealth.GetHealth();
			}

			if (model.armorHealth > 0) {
				// A live armor bar takes the whole hit and the health bar is untouched; breaking
				// it hides the armor_ layers and plays the break effect.
				if (armorHealth.IsAlive()) {
					armorHealth.Damage(regular_damage);
					if (!armorHealth.IsAlive()) {
						armorHealth.RemoveFromContainer();
						AddEffect("remove_armor", RemoveArmor);
						FSoundManager.PlaySound("armor_break", 0.5f);
						Movie ef = AnimationManager.GetAnimationFromPool("armorBreak");
						ef.scale = 0.5f;
						AddChild(ef);
						ef.playOnceThenCache();
					}
					TutorialManager.Show("armor");
				} else {
					creepHealth.Damage(regular_damage);
				}
			} else {
				creepHealth.Damage(regular_damage);
			}

			float hp_after = creepHealth.GetHealth();
			if (model.armorHealth > 0 && armorHealth.IsAlive()) {
				hp_after += armorHealth.GetHealth();
			}

			if (hp_before - hp_after > 1)
				FlashRed();
			else {
				FlashBlue();
				if (playSoundEffect) {
					FSoundManager.PlaySound("armor_hit", 0.5f);
				}
			}

			return this;
		}
		return this;
	}
	
	public Creep Burn(float burn_damage) {
		freezeTime = 0;
		burnAmount += burn_damage;
		// Amounts add up while the per-frame rate keeps the largest quarter: Burn(20) then Burn(8)
		// gives 28 at 5 per frame.
		burnFrame = Mathf.Max(burnFrame, burn_damage / 4);
		FlashBurning();
		return this;
	}
	
	public int GetID() {
		return model.id;
	}
	
	/// <summary>
	/// Pulses green and blue down to 0 and back by cos(100*d) for duration seconds, then removes
	/// itself.
	/// </summary>
	void FlashRed(float duration = 0.1f) {
		animation.AddColorFunction((movie, time) => {
			float d = Time.time - time;
			if (d > duration) {
				movie.PopColorFunction();
			}
			else {
				movie.SetColor(new Color(1, (Mathf.Cos(d * 100) + 1) / 2, (Mathf.Cos(d * 100) + 1) / 2));
			}
		});
	}
	
	void FlashBlue(float duration = 0.1f) {
		animation.AddColorFunction((movie, time) => {
			float d = Time.time - time;
			if (d > duration) {
				movie.PopColorFunction();
			}
			else {
				movie.SetColor(new Color((Mathf.Cos(d * 100) + 1) / 2, (Mathf.Cos(d * 100) + 1) / 2, 1));
			}
		});
	}
	
	void FlashBurning() {
		animation.AddColorFunction((movie, time) => {
			if (Time.time - time > 0.5f) {
				movie.PopColorFunction();
			}
			else {
				movie.SetColor(new Color(1, (Mathf.Sin((Time.time - time - Time.deltaTime) * 100) + 1) / 2, 0));
			}
		});
	}
	
	void RemoveArmor(Movie movie, float time) {
		foreach(Layer layer in movie.layers) {
			if(layer.name.StartsWith("armor_")) {
				layer.isVisible = false;
			}
		}
	}
	
	/// <summary>
	/// The start time is taken now and passed on each call; PopStatusModifier removes the newest
	/// first.
	/// </summary>
	public void AddStatusModifier(System.Action<Creep, float> action) {
		float time = Time.time;
		statusModifiers.Push(() => {
		   action(this, time);
		});
	}
	
	public void PopStatusModifier() {
		if (statusModifiers.Count > 0) {
			statusModifiers.Pop();
		}
	}
}
