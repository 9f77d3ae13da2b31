using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Primary class for the gameplay state.
/// This is what the player does when a level is loaded.
/// </summary>
public class LevelScreen : GameScreen, FMultiTouchableInterface, Popup.PopupCallback {
	private const float BUTTON_BOOST_DISTANCE = 40;
	private const float PAN_TIME = 1.0f; // in seconds
	private const float MAX_BOOMTIME = 0.5f;
	public delegate void OnBulletDestroyedHandler ( string name, int kills );
	public static OnBulletDestroyedHandler OnBulletDestroyed;
	public delegate void OnLevelStartedHandler ();
	public static OnLevelStartedHandler OnLevelStarted;
	public delegate void OnLevelEndedHandler ();
	public static OnLevelEndedHandler OnLevelEnded;
	
	private static bool DO_PAN = true;
	private float PAN_DELAY = 1f;
	private float FINAL_COOLDOWN = 0.5f;
	private float BOSS_DELAY_SECONDS = 2f;
	public static string gameplayEventType = "undefined";
	FSprite background;
	GameScreen screen;
	VictoryScreen victoryScreen;
	YouLoseScreen youLoseScreen;
	private float bossDelayCounter;
	public static LevelScreen currentLevelScreen;
	public Dam dam;
	public List<Bullet> bullets;
	public List<Bullet> bulletBorn;
	public List<Bullet> bulletBin;
	public Wave wave;
	public Boss boss;
	public LevelChallengeModel dailyChallengeModel;
	public List<FButton> notifications;
	public Popup popup;
	public bool hasPopup;
	public bool noUpdate;
	int bombsLeft;
	float boomTime;
	BoostModel dragBoost;
	FSprite dragBoostIcon;
	public LevelModel model;

	public FContainer effectsLayer;
	public FContainer bulletsLayer;
	public FContainer cannonLayer;
	public static FContainer waveMakerLayer;
	public GameScreen interfaceScreen { get { return screen; } }

	public bool isDailyChallenge { get { return dailyChallengeModel != null; } }
	private int _mode = GameMode.TOWER; // 1 for normal

	public int mode {
		get { return _mode; }
		set {
			_mode = value;
			
			for (int i = 1; i <= 4; ++i) {
			}
			// Modes above 1 and daily challenges use the plain health bar with no stars. Mode 1
			// uses the segmented bar and the three gold stars.
			if (_mode > 1 || isDailyChallenge) {
				dam.SetHealthBarSprite(screen.images["gameplayUI_health_meter"]);
				screen.images["gameplayUI_health_meter_segmented"].isVisible = false;
				screen.images["gameplay_health_meter_semgented_BKG"].isVisible = false;
				screen.images["gameplayUI_goldStar1"].isVisible = false;
				screen.images["gameplayUI_goldStar2"].isVisible = false;
				screen.images["gameplayUI_goldStar3"].isVisible = false;
			} else {
				dam.SetHealthBarSprite(screen.images["gameplayUI_health_meter_segmented"]);
				screen.images["gameplay_health_meter_semgented_BKG"].isVisible = true;
				screen.images["gameplayUI_health_meter"].isVisible = false;
				screen.images["gameplay_health_meter_BKG"].isVisible = false;
				screen.images["gameplayUI_goldStar1"].isVisible = true;
				screen.images["gameplayUI_goldStar2"].isVisible = true;
				screen.images["gameplayUI_goldStar3"].isVisible = true;
			}
		}
	}

	// this does the dam breaking at the end of the game.
	Movie dambreak;
	bool firstWaterCycle;
	private static Dictionary<string, int>kk;
	private static Dictionary<string, int>kl;
	readonly UnityEngine.Rect boardRect = new UnityEngine.Rect(-1 * Futile.screen.widescreenHalfWidth, -125.0f, Futile.screen.widescreenWidth, 125.0f + Futile.screen.widescreenHalfHeight);

	/// <summary>
	/// The constructor. This sets up all of the functions and variables required
	/// for the gameplay.
	/// </summary>
	/// <param name="model">The level to set the gameplay up to.</param>
	public LevelScreen(LevelModel model) {
		AnimationManager.FlushPools();
		string challenge_ids = string.Empty;
		foreach (ChallengeModel challenge in ChallengeModel.GetActiveChallenges()) {
			challenge_ids += ((challenge_ids == string.Empty) ? string.Empty : ";") + challenge.id;
		}
		Dictionary<string, string> events = new Dictionary<string, string>();
		if (BoostModel.slots[0] != null)
			events.Add("boostID_0", BoostModel.slots[0].displayName);
		if (BoostModel.slots[1] != null)
			events.Add("boostID_1", BoostModel.slots[1].displayName);
		if (BoostModel.slots[2] != null)
			events.Add("boostID_2", BoostModel.slots[2].displayName);
		if (challenge_ids != null && challenge_ids != string.Empty)
			events.Add("challenges", challenge_ids);
		PlaygroundSDK.LogEvent(gameplayEventType, "start", model.name, events);
		currentLevelScreen = this;
		this.model = model;
		// Boss animations load at full scale for the _ipad resource suffix and at half scale
		// otherwise.
		if (Futile.resourceSuffix == "_ipad") {
            switch (model.bossType) {
                case LevelModel.BossType.bear:
                    AnimationManager.loadAnimationSet("Animation/boss_bear", 1f, true);
                    break;
                case LevelModel.BossType.buffalo:
                    AnimationManager.loadAnimationSet("Animation/boss_bison", 1f, true);
                    break;
                case LevelModel.BossType.eagle:
                    AnimationManager.loadAnimationSet("Animation/boss_eagle", 1f, true);
                    break;
            }
		} else {
			switch (model.bossType) {
				case LevelModel.BossType.bear:
					AnimationManager.loadAnimationSet("Animation/boss_bear", 0.5f, true);
					break;
				case LevelModel.BossType.buffalo:
					AnimationManager.loadAnimationSet("Animation/boss_bison", 0.5f, true);
					break;
				case LevelModel.BossType.eagle:
					AnimationManager.loadAnimationSet("Animation/boss_eagle", 0.5f, true);
					break;
			}
		}
		// Entering a level spends one heart, and the count never goes below 0. Quitting or
		// restarting before the level has started gives it back, up to 5.
		Player.instance.SetHearts(Mathf.Max(Player.instance.GetHearts() - 1, 0));
		// load up the background image
		background = new FSprite(this.model.BackgroundImage);
		background.scale = Futile.screen.height / background.height;
		AddChild(background);
		//INITIALIZE THE SCREEN            ////////
		screen = new GameScreen("gameplay_revamped");
		screen.containers["boss_health"].isVisible = false;

		// DO_PAN is static. When it is false, one level skips the pan delay and then turns panning
		// back on for the next level.
		if (DO_PAN) {
			this.y = -background.y;
		} else {
			PAN_DELAY = 0f;
			DO_PAN = true;
		}

		waveMakerLayer = new FContainer();
		wave = new Wave(WaveFrameModel.BuildLevel(this.model.id));
		wave.SetWaveLabel(screen.labels["current_wave"]);
		AddChild(wave);
		wave.Initialize();
		//INITIALIZE THE DAM             ////////
		dam = new Dam(Player.instance);
		dam.SetWalletTarget(screen.labels["currency"]); // points the wallet at it's UI element

		float BoostBonus = BoostModel.CombinedModifier("moneysaver");
		// The starting cash bonus and the boost modifier add together. With 100 cash, a 0.1 player
		// bonus and a 0.2 boost, the start is (int)(100 * 1.3) = 130.
		dam.SetWallet((int) (model.startingCash * (1 + Player.instance.GetStartingCashBonus() + BoostBonus)));
		float BoostHealthBonus = BoostModel.CombinedModifier("damhealth");
		dam.SetHealth((int) (model.startingHealth * (1 + Player.instance.GetDamHealthBonus() + BoostHealthBonus)));
		AddChild(dam);
		//FIRST SETUP FOR CREEP GENERATION     ////////
		wave.moneyOrder += new MoneyOrderRequest(dam.MoneyOrder);
		wave.bulletOrder += new BulletRequest(AddBullet);
		//FINAL SETUP OF BULLETS & BOSS     ////////
		Gun.ResetGuns();
		this.bullets = new List<Bullet>();
		this.bulletBorn = new List<Bullet>();
		this.bulletBin = new List<Bullet>();
		boss = null;
		// notifications for boss and things are held here, hold onto them for
		// memory management purposes
		notifications = new List<FButton>();

		// Setup music reasoning
		DamMusic.StopMusic();
		if (model.name.Contains("forest")) {
			DamMusic.PlayMusic("Forest");
		} else if (model.name.Contains("plains")) {
			DamMusic.PlayMusic("Plains");
		} else {
			DamMusic.PlayMusic("Mountains");
		}
		//FINAL SETUP FOR INTERACTION     ////////
		screen.buttons["pause"].SignalRelease += this.OpenMenu;
		screen.buttons["newEnemyAlert"].RemoveFromContainer();
		hasPopup = false;

		// Setup a place to place things on the screen
		cannonLayer = new FContainer();
		// These layers are scaled against a 1136-pixel-high reference. At a screen height of 568
		// the scale is 1.
		cannonLayer.scale = 2f * Futile.screen.height / 1136f;
		AddChild(cannonLayer);
		bulletsLayer = new FContainer();
		bulletsLayer.scale = 2f * Futile.screen.height / 1136f;
		AddChild(bulletsLayer);

		// Setup the effects layer to be with the dam
		effectsLayer = new FContainer();
		AddChild(effectsLayer);
		effectsLayer.scale = 2f * Futile.screen.height / 1136f;
		TemporalSprite.SetTargetScreen(effectsLayer);

		// Setup a place for popups to appear
		Popup.popupRequestEvent += DisplayPopup;

		AddChild(waveMakerLayer);
		AddChild(screen);
		Time.timeScale = 1;
		AddBoosts();
		// SCREEN ANIMATION GUIDES
		// intro
		screen.AddAnimationGuide("intro", "gameplay_intro", "position", "in");
		screen.AddAnimationGuide("exit", "gameplay_intro", "position", "out");
		screen.animations["intro"].prep();

		if (OnLevelStarted != null) {
			OnLevelStarted ();
		}

		if (isDailyChallenge) {
			Player.RemoveNotificationForDailyChallenge();
		}
	}

	/// <summary>
	/// Prepares the intro animation and hides the wave indicator.
	/// </summary>
	public override void willShow() {
		screen.animations["intro"].prep();
		wave.waveMaker.isVisible = false;
	}

	/// <summary>
	/// Plays the intro animation and starts the indicator and tutorial coroutines.
	/// </summary>
	public override void didShow() {
		base.didShow();
		screen.animations["intro"].playOnce();
		ScreenManager.coroutineHandler.StartCoroutine(ShowIndicator());
		if (model.name == "forest_1") {
			ScreenManager.coroutineHandler.StartCoroutine(ShowIntro());
		}
	}

	private IEnumerator ShowIndicator() {
		yield return new WaitForSeconds(0.5f);
		wave.waveMaker.isVisible = true;
		wave.waveMaker.AnimateIn();
	}

	private IEnumerator ShowIntro() {
		yield return new WaitForSeconds(0.5f);
		TutorialManager.Show("intro");
		if (TutorialManager.CurrentPopUp != null) {
			TutorialManager.CurrentPopUp.OnTutorialStepCompleted += delegate() {
				// Turret index 2 is assumed to exist in the first forest level, where this
				// tutorial is shown. The handler unhooks itself on the first click.
				dam.turrets[2].addButton.SignalRelease += TutorialTurretClicked;
				TutorialManager.Show("build", new object[] { dam.turrets[2].addButton }, TutorialOverlay.Direction.Down);
			};
		}
	}

	public void TutorialTurretClicked(FButton button) {
		button.SignalRelease -= TutorialTurretClicked;
		dam.turrets[2].ReceiveClick();
	}

	/// <summary>
	/// Hides all of the boost images on the interface and caches the consumed boosts.
	/// </summary>
	public void AddBoosts() {
		foreach (string image in screen.images.Keys) {
			if (image.Contains("gameplay_") && image != "gameplay_UI_bkg") {
				screen.images[image].isVisible = false;
			}
		}
		// Boosts are consumed and cached when the level is entered. Quitting or restarting before
		// the level has started returns them through RegurgitateCachedBoosts.
		BoostModel.ConsumeAndCache();
	}

	/// <summary>
	/// Handles the signal for when a boost is clicked.
	/// Will apply boosts locally if it is an automatic effect,
	/// or will hook up a dragging effect if it is a standard effect.
	/// </summary>
	/// <param name="button">.
	/// The button signaling
	/// </param>
	public void PowerupButtonDown(FButton button) {
		if (hasPopup)
			return;
		string boosterName = (string)button.data;
		BoostModel boost = BoostModel.FindByProperty("name", boosterName);
		switch (boosterName) {
		case "heal1":
			ActivateDragBoost(button);
			break;
		case "heal2":
			foreach ( Turret t in dam.turrets ) {
				if ( t.IsAlive() && t.HasGun() && t.gun.IsAlive() ) {
					t.gun.AttemptRepairs( Mathf.RoundToInt( t.gun.model.maxHealth * boost.tweakValue ) );
				}
			}
			break;
		case "fragpinecone1":
			ActivateDragBoost(button);
			break;
		case "fragpinecone2":
			SpawnPinecone(boost.tweakValue);
			// fragpinecone2 drops one pinecone now and sets bombsLeft to 4 with a 0.5 second
			// timer. HandleUpdate then drops one more each time the timer expires, re-arming while
			// bombs are left, so 5 pinecones fall in total.
			boomTime = MAX_BOOMTIME;
			bombsLeft = 4;
			break;
		case "freeze1":
			ActivateDragBoost(button);
			break;
		case "freeze2":
			List<Creep> allCreeps = wave.GetAllCreeps();
			foreach ( Creep c in allCreeps ) {
				c.freezeTime = 5f;
			}
			break;
		case "berserk1":
			ActivateDragBoost(button);
			break;
		case "berserk2":
			foreach ( Turret t in dam.turrets ) {
				if ( t.IsAlive() && t.HasGun() && t.gun.IsAlive() ) {
					t.gun.AddBerserkTime( boost.tweakValue );
				}
			}
			break;
		default:
			throw new FutileException("UNRECOGNIZED ACTIVE BOOST: " + boosterName);
		}
	}

	/// <summary>
	/// Activates the boost that has been selected into dragging mode,
	/// showing the drag graphic to the user.
	/// </summary>
	/// <param name="button">.
	/// The button that was clicked to activate
	/// </param>
	private void ActivateDragBoost(FButton button) {
		if (hasPopup)
			return;
		string boosterName = (string)button.data;
		BoostModel boost = BoostModel.FindByProperty("name", boosterName);
		dragBoost = boost;
		dragBoostIcon = new FSprite("gameplay_" + (string)button.data);
		AddChild(dragBoostIcon);
		dragBoostIcon.x = button.x;
		dragBoostIcon.y = button.y;
	}

	/// <summary>
	/// Drops the drag boost into the point at the x/y coordinates provided,
	/// performing whatever effect necessary based on the boost type.
	/// </summary>
	/// <param name="boost">.
	/// Boost.
	/// </param>
	/// <param name="x">.
	/// The x coordinate of the drag
	/// </param>
	/// <param name="y">.
	/// The y coordinate of the drag
	/// </param>
	private void DropDragBoost(BoostModel boost, float x, float y) {
		if (hasPopup)
			return;
		switch(boost.name) {
		case "heal1":
			if ( !BoostIsCloseToButton( new Vector2( x, y ), boost.name ) ) {
				Gun gun_to_repair = dam.GetGunForX(x);
				if (gun_to_repair != null) {
					gun_to_repair.AttemptRepairs( Mathf.RoundToInt( gun_to_repair.model.maxHealth * boost.tweakValue ) );
				}
			}
			break;
		case "fragpinecone1":
			if ( !BoostIsCloseToButton( new Vector2( x, y ), boost.name ) ) {
				SpawnPinecone( x, y, boost.tweakValue );
			}
			break;
		case "freeze1":
			if ( !BoostIsCloseToButton( new Vector2( x, y ), boost.name ) ) {
				Creep creep_to_freeze = wave.NearestCreepToPoint( new Vector2( x, y ) );
				if (creep_to_freeze != null) {
					creep_to_freeze.freezeTime = 5f;
				}
			}
			break;
		case "berserk1":
			if ( !BoostIsCloseToButton( new Vector2( x, y ), boost.name ) ) {
				Gun gun_to_berserk = dam.GetGunForX ( x );
				if (gun_to_berserk != null) {
					gun_to_berserk.AddBerserkTime( boost.tweakValue );
					//Create berserk effect to gun.
					Movie effect = AnimationManager.GetAnimation("turretBerserk");
						// The berserk effect removes itself once the gun's berserkBonus drops back
						// to 0.
						effect.ListenForUpdate(() => {
							if (gun_to_berserk.berserkBonus == 0) {
								gun_to_berserk.RemoveChild(effect);
								effect.stop();
							}
						});
					effect.scale = 2f;
					gun_to_berserk.AddChild(effect);
					effect.loop();
				}
			}
			break;
		default:
			throw new FutileException("UNRECOGNIZED ACTIVE BOOST: " + boost.name);
		}
	}

	/// <summary>
	/// Drops the pinecone with the specified damage.
	/// </summary>
	/// <param name='damage'>.
	/// Damage.
	/// </param>
	public void SpawnPinecone( float damage ) {
		// The random point is taken from boardRect. That covers the full widescreen width and runs
		// from y = -125 up to the top of the screen.
		float x = RXRandom.Float( boardRect.width ) + boardRect.xMin;
		float y = RXRandom.Float( boardRect.height ) + boardRect.yMin;
		SpawnPinecone( x, y, damage );
	}

	/// <summary>
	/// Drops the pinecone with specified x, y, and damage
	/// </summary>
	/// <param name='x'>.
	/// Screen x coordinate.
	/// </param>
	/// <param name='y'>.
	/// Screen y coordinate.
	/// </param>
	/// <param name='damage'>.
	/// Damage.
	/// </param>
	public void SpawnPinecone(float x, float y, float damage) {
		GunModel model = GunModel.FindByProperty("name", "cannon_3");
		// The pinecone is built from the cannon_3 model with a blast radius of 125. It is added
		// and then destroyed at once, so it exists only to deal its blast at x, y.
		GunBullet pinecone = GunBullet.GetGunBulletFromPool(model).SetBlastRadius(125);
		pinecone.damage = damage;
		pinecone.x = x;
		pinecone.y = y;
		pinecone.data = "pinecone";
		AddChild(pinecone);
		AddBullet(pinecone);
		pinecone.DestroyBullet(false);
	}

	//-----------------
	// Methods begin //

	/// <summary>
	/// Adds event listeners to listen for updates from the
	/// stage this is added to.
	/// </summary>
	public override void HandleAddedToStage (){
		Futile.instance.SignalUpdate += HandleUpdate;
		Futile.touchManager.AddMultiTouchTarget(this);
		base.HandleAddedToStage();
	}
	
	/// <summary>
	/// Removes the event listeners.
	/// </summary>
	public override void HandleRemovedFromStage (){
		Futile.instance.SignalUpdate -= HandleUpdate;
		Futile.touchManager.RemoveMultiTouchTarget(this);
		Popup.popupRequestEvent -= DisplayPopup;
		base.HandleRemovedFromStage();
	}

	/// <summary>
	/// Handles the update checks necessary to keep the game going.
	/// </summary>
	private void HandleUpdate () {
		float deltaTime = Time.deltaTime;
		// A popup must not stay up once the dam is dead, because the lose branch below removes the
		// pause listener and hands control to the defeat flow.
		if (hasPopup && !dam.IsAlive()) {
			ClosePopup();
		}
		// The level starts scrolled up by background.y and pans down to y = 0. While PAN_DELAY
		// runs down, and during the pan itself, Beaver.FROZEN is held true.
		if ( PAN_DELAY > 0f ) {
			Beaver.FROZEN = true;
			PAN_DELAY -= Time.deltaTime;
		} else if ( this.y > 0 ) {
			Beaver.FROZEN = true;
			// This step is proportional to background.y. So the pan scrolls at a fixed fraction of
			// the background offset per second, whatever the screen size.
			this.y += Time.deltaTime * PAN_TIME * background.y;
		}
		// ------------------------
		// CHECK FOR THE YOU LOSE STATE
		if (!dam.IsAlive()) {
			PlaygroundSDK.LogEvent(gameplayEventType, "youlose", this.model.name, "wave:" + wave.CurrentWave(), new string[0]);
			// The update handler is unhooked first, so this lose branch runs exactly once and the
			// dam-break movie is not restarted every frame.
			Futile.instance.SignalUpdate -= HandleUpdate;

			screen.buttons["pause"].SignalRelease -= this.OpenMenu;

			if (youLoseScreen == null)
			{
				youLoseScreen = new YouLoseScreen(model);
			}
			else
			{
				youLoseScreen.SetLevel(model);
			}
			StopAllAnimations();
			
			if (popup != null)
			{
				popup.PurgeDelegates();
				RemoveChild(popup);
				popup = null;
			}
			screen.animations["exit"].prep().playOnce();
			// turn off looping animations that should no longer be looping
			wave.waveMaker.isVisible = false;

			bool ShowDamBreak = true;
			if (Futile.resourceSuffix == "_ipad") {
				ShowDamBreak = false;
			}
			if(!ShowDamBreak)
			{
				ScreenManager.showScreen(youLoseScreen, ScreenSourceDirection.Instant, true);
				if (OnLevelEnded != null) {
					OnLevelEnded ();
				}
			} else {
				if (dambreak == null) {
					dambreak = AnimationManager.GetAnimation ("damBreak_intro");
					if (Futile.resourceSuffix == "_ipad_retina") {
                        dambreak.x -= Futile.screen.halfWidth;
                        dambreak.y += Futile.screen.halfHeight;
						dambreak.scale = 1.05f;
					} else if (Futile.resourceSuffix == "_ipad") {
                        dambreak.x -= Futile.screen.halfWidth;
                        dambreak.y += Futile.screen.halfHeight;
						dambreak.scale = 0.525f;
					} else {
                        dambreak.x -= Futile.screen.halfWidth;
                        dambreak.y += Futile.screen.halfHeight;
						dambreak.scale = 0.575f;
					}
				}
				firstWaterCycle = true;
				dambreak.frameRate = 24;
				// The movie is inserted just below the UI screen, so it covers the board while the
				// HUD stays on top.
				AddChildAtIndex (dambreak, IndexOf (screen));
				dambreak.goTo (0).playOnce ();
				// HandleDamLoop runs on every stop. The first stop shows the lose screen, and each
				// stop replays from frame 30, so the water keeps looping without the intro part.
				dambreak.onStop += this.HandleDamLoop;
			}
			dam.water.stop();
			screen.containers["boss_health"].isVisible = false;
		} else {
			if (wave.IsFinished ()) {
				if (bossDelayCounter == 0 && model.bossType != LevelModel.BossType.nil) {
					if (model.bossType == LevelModel.BossType.bear) {
						DamMusic.StopMusic ();
						DamMusic.PlayMusic ("Forest_BOSS");
					} else if (model.bossType == LevelModel.BossType.buffalo) {
						DamMusic.StopMusic ();
						DamMusic.PlayMusic ("Plains_BOSS");
					} else {
						DamMusic.StopMusic ();
						DamMusic.PlayMusic ("Mountains_BOSS");
					}
				}
				// BOSS DELAY INITIALIZATION
				if (bossDelayCounter++ * Time.smoothDeltaTime > BOSS_DELAY_SECONDS) {
					// add the boss to the screen and readjust
					if (boss != null) {
						// check the boss and run game over checks
						if (!boss.IsAlive ()) {
							// kill off any creeps on the screen
							foreach (Bullet b in bullets) {
								if (b.team != 0)
									b.DestroyBullet (false);
							}
							ProcessBullets (deltaTime);
							// cool down processing, to see the final bullet and animation
							if (FINAL_COOLDOWN < 0f) {
								showVictory ();
							} else {
								FINAL_COOLDOWN -= Time.deltaTime;
							}
							// Returning here skips the dam, wave and notification updates for the
							// rest of the frame, so only bullets keep moving during the final
							// cooldown.
							return;
						}
					} else {
						// check for boss type
						boss = Boss.GetBossForLevel (model.bossType);
						// if it exists, add it to the screen
						if (boss != null) {
							screen.containers ["boss_health"].isVisible = true;
							screen.setText ("boss_name", boss.Name);
							FINAL_COOLDOWN += 1f;
							
							boss.health.UseCustomHealthBar(screen.images["boss_health_fg"], screen.images["boss_health_bkg"]);

							AddChild (boss);
							boss.MoveToBack ();
							background.MoveToBack ();
						} else {
							// no boss for this level, time to go to victory
							// close any popups
							if (hasPopup) {
								ClosePopup ();
							}
							// destroy any creeps
							foreach (Bullet b in bullets) {
								if (b.team != 0)
									b.DestroyBullet (false);
							}
							ProcessBullets (deltaTime);
							// cool down processing, to see the final bullet and animation
							if (FINAL_COOLDOWN < 0f) {
								showVictory ();
							} else {
								FINAL_COOLDOWN -= Time.deltaTime;
							}
							return;
						}
						if (!Player.HasSeenBoss (model.bossType)) {
							Player.SeeBoss (model.bossType);
						}
					}
				}
			}
			// the last block of code should have ensured that a popup closed if it
			// should have closed during gameplay
			if (hasPopup && !popup.IsAlive ()) {
				ClosePopup ();
			}
			// update everything that needs to be existent, without popup blocking
			if (!hasPopup) {
				dam.Update (deltaTime);
				wave.Update (deltaTime);
				if (boomTime > 0) {
				boomTime -= deltaTime;
					if (boomTime <= 0) {
						Debug.Log("boomTime is " + boomTime);
						BoostModel boost = BoostModel.FindByProperty("name", "fragpinecone2");
						SpawnPinecone(boost.tweakValue);
						--bombsLeft;
						if (bombsLeft > 0) {
							// The timer uses += rather than = so the time it overran is carried
							// into the next interval.
							boomTime += MAX_BOOMTIME;
						}
					Debug.Log("BOMBS LEFT: " + bombsLeft + " AND BOOMTIME IS " + boomTime);
					}
				}
				if (boss != null) {
					boss.Update(deltaTime);
					boss.FireWhenReady(bulletBorn);
				}
				dam.FireWhenReady(wave, bulletBorn, boss);
				ProcessBullets(deltaTime);

				// Realign boost notification buttons
				float x = BUTTON_BOOST_DISTANCE - Futile.screen.widescreenHalfWidth;
				if(DtDConfig.IS_WEB_BUILD)
					x -= 50;
				for (int i = 0; i < notifications.Count; ++i) {
					if (i == 0) {
						// Each frame the notifications move 10% of the way toward their targets.
						// The first one settles at 80% of half the screen height, and each
						// following one stacks below the previous with a 10-pixel gap.
						notifications[i].y += 0.1f * (Futile.screen.halfHeight * 0.8f - notifications[i].y);
					} else {
						notifications[i].y += 0.1f * (notifications[i-1].y - notifications[i-1].sprite.height * notifications[i-1].sprite.scale * 0.5f - notifications[i].sprite.height * notifications[i].scale * 0.5f - 10 - notifications[i].y);
					}
					notifications[i].x += 0.1f * (x - notifications[i].x);
				}
			}
		}
	}

	/// <summary>
	/// Prepares the level to be removed from the stage
	/// </summary>
	public override void willHide() {
		if (dambreak != null) {
			dambreak.onStop -= this.HandleDamLoop;
			dambreak.stop ();
			dambreak.RemoveFromContainer ();
		}
	}

	/// <summary>
	/// firstWaterCycle makes sure the lose screen and OnLevelEnded fire only once, however many
	/// times the loop restarts.
	/// </summary>
	private void HandleDamLoop( Movie movie, int frame) {
		if (firstWaterCycle) {
			ScreenManager.showScreen (youLoseScreen, ScreenSourceDirection.Instant, true);
			if (OnLevelEnded != null) {
				OnLevelEnded ();
			}
			firstWaterCycle = false;
		}
		dambreak.goTo (30).playOnce ();
	}

	private void ProcessBullets(float dt) {
		// Bullets are never removed inside this loop. Dead ones are queued in bulletBin and new
		// ones wait in bulletBorn, and FlushBullets applies both afterwards so the list is not
		// changed while it is being iterated.
		foreach (Bullet envelope in bullets) {
			// deal the bullet damage to any object that needs to take damage
			if (envelope.IsPlayerBullet ()) {
				wave.TakeDamage (envelope);
				if (boss != null)
					boss.TakeDamage (envelope);
			} else {
				dam.TakeDamage (envelope);
				if ( mode == GameMode.TOWER && !isDailyChallenge) {
					// The star thresholds are more than 80%, 40% and 0% of max health. With 100
					// max health and 50 left, stars 1 and 2 stay visible and star 3 is hidden.
					// These divisions work in floating point only if GetHealth returns a float
					// type.
					screen.images["gameplayUI_goldStar3"].isVisible = dam.damHealth.GetHealth() / dam.damHealth.GetMaxHealth() > 0.8f;
					screen.images["gameplayUI_goldStar2"].isVisible = dam.damHealth.GetHealth() / dam.damHealth.GetMaxHealth() > 0.4f;
					screen.images["gameplayUI_goldStar1"].isVisible = dam.damHealth.GetHealth() / dam.damHealth.GetMaxHealth() > 0f;
				}
			}
			
			// update the bullet
			envelope.Update (dt);
			
			// if it is out of range, dump it
			if (!envelope.IsAlive ()) {
				bulletBin.Add (envelope);
			}
		}
		
		// clean up bullets
		FlushBullets ();
	}
		
	/// <summary>
	/// Stops all the animations the level is running
	/// on creep deaths, etc. so that stale animations don't
	/// play between games.
	/// </summary>
	public void StopAllAnimations() {
		foreach (List<Creep> lc in wave.creeps) {
			foreach (Creep c in lc) {
				c.animation.stop ();
			}
		}
		
		foreach (Turret t in dam.turrets) {
			int i = 0;
			if (t.HasGun ()) {
				++i;
				t.gun.StopAnimations ();
			} else {
				++i;
			}
		}
		if (boss != null) {
			boss.animation.stop();
		}
		
	}
	
	/// <summary>
	/// Initializes the victory state by turning off the HandleUpdate,
	/// destroying the level, and bringing up the victory screen.
	/// </summary>
	public void showVictory()
	{
		PlaygroundSDK.LogEvent(gameplayEventType, "youwin", this.model.name);
		StopAllAnimations();
		if (OnLevelEnded != null) {
			OnLevelEnded ();
		}
		Futile.instance.SignalUpdate -= HandleUpdate;

		screen.buttons["pause"].SignalRelease -= this.OpenMenu;
		
		Player.instance.UnlockLevel(model.sequence);
		
		if (victoryScreen == null)
		{
			// The victory screen is created once and then reused through SetLevel. The wallet is
			// passed only when it is first created.
			victoryScreen = new VictoryScreen(model, this.dam.damHealth.GetHealth(), this.dam.GetWallet(), this.mode, isDailyChallenge);
		}
		else
		{
			victoryScreen.SetLevel(model, this.dam.damHealth.GetHealth(), this.mode, isDailyChallenge);
		}
		if (popup != null)
		{
			popup.PurgeDelegates();
			RemoveChild(popup);
			popup = null;
		}
		screen.ExitAnd(delegate()
		{
			ScreenManager.showScreen(victoryScreen, ScreenSourceDirection.Instant, true);
		});
	}

	public void HandleMultiTouch(FTouch[] touches) {
		// Only the first touch is used, and this assumes the array holds at least one touch.
		if (hasPopup) {
			popup.HandleTouch(touches[0]);
		} else {
			FTouch t = touches[0];
			// While a boost is being dragged, touches move its icon instead of reaching the dam
			// and wave. Ending or cancelling the touch drops the boost where the finger is.
			if (dragBoost != null) {
				if (t.phase == TouchPhase.Moved) {
					dragBoostIcon.x += t.deltaPosition.x;
					dragBoostIcon.y += t.deltaPosition.y;
				} else if(t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) {
					dragBoostIcon.RemoveFromContainer();
					dragBoostIcon = null;
					DropDragBoost(dragBoost, t.position.x, t.position.y);
					dragBoost = null;
				}
			} else {
				dam.HandleTouch(touches[0]);
				wave.HandleTouch (touches [0]);
			}
		}
	}

	//---------------------
	/// <summary>
	/// Displays the popup specified.
	/// </summary>
	/// <param name="popup">.
	/// Popup.
	/// </param>
	public void DisplayPopup( Popup popup ) {
		// Only one popup is shown at a time. Popups are also refused once the level is won or the
		// dam is dead, because the end flows remove popups themselves.
		if (hasPopup) {
			return;
		}
		if (wave.IsFinished () && (boss == null || !boss.IsAlive ())) {
			return;
		}
		if (!dam.IsAlive ()) {
			return;
		}
		this.popup = popup;
		AddChild(popup);
		hasPopup = true;
		// Setting timeScale to 0 pauses any logic driven by deltaTime. ClosePopup and PopupClosed
		// set it back to 1.
		Time.timeScale = 0f;
	}

	/// <summary>
	/// Opens the menu handler based on which button passes to this method.
	/// </summary>
	/// <param name="button">.
	/// Button.
	/// </param>
	public void OpenMenu( FButton button ) {
		if ( button == screen.buttons["pause"] ) {
			Popup.create( PopupType.PauseMenu, this, null );
		}
	}

	/// <summary>
	/// Closes the currently active popup.
	/// </summary>
	public void ClosePopup() {
		popup.PurgeDelegates();
		RemoveChild( popup );
		hasPopup = false;
		popup = null;
		Time.timeScale = 1f;
	}

	//----------------------
	// END CONTROLS //
	//----------------------

	/// <summary>
	/// Adds a bullet to this level.
	/// </summary>
	/// <param name="bullet">.
	/// Bullet.
	/// </param>
	public void AddBullet ( Bullet bullet ) {
		bulletBorn.Add( bullet );
	}

	/// <summary>
	/// Flushes the bullets that need to be added or removed.
	/// </summary>
	public void FlushBullets() {
		// Bullets that already have a container keep it; an example is a pinecone, which
		// SpawnPinecone adds to this screen directly. Otherwise ground-only gun bullets go to
		// cannonLayer and all the rest go to bulletsLayer.
		foreach (Bullet b in this.bulletBorn) {
			if (b != null) {
				this.bullets.Add(b);
				if (b.container == null) {
					if (b is GunBullet && !((GunBullet)b).hitsFlying) {
						this.cannonLayer.AddChild(b);
					} else {
						this.bulletsLayer.AddChild(b);
					}
				}
			}
		}
		this.bulletBorn.Clear();

		foreach (Bullet b in bulletBin) {
			if (b != null) {
				bullets.Remove(b);
				b.RemoveFromContainer();
				if (b is GunBullet) {
					GunBullet pb = (GunBullet)b;
					// OnBulletDestroyed is raised when a bullet leaves the live list, before the
					// pool clears its AlreadyHit, so the count it gives is every creep it hit.
					if (LevelScreen.OnBulletDestroyed != null) {
						LevelScreen.OnBulletDestroyed((string)pb.data, pb.AlreadyHit.Count);
					}
				}
				// FlameStream and LaserBeam are excluded here, so they are never given back to the
				// GunBullet pool.
				if (b is GunBullet && !(b is FlameStream) && !(b is LaserBeam)) {
					GunBullet.Release(b as GunBullet);
				}
			}
		}
		bulletBin.Clear();
	}

	/// <summary>
	/// Fired when a popup has been closed.
	/// </summary>
	/// <param name="val">.
	/// A string indicating what action the player desires
	/// </param>
	public void PopupClosed(string val) {
		Time.timeScale = 1f;
		if (val == "restart") {

			// Once the level has started, a restart needs confirmation. If the player cancels,
			// control goes back to this screen, but the pause popup is removed further down while
			// timeScale is left at 0.
			if(this.wave.HasLevelStarted()) {
				GenericPopup askConfirm = GenericPopup.CreateGenericPopup(GenericPopup.Type.Confirm)
					.SetHeader("Are you sure?")
					.SetMessage("Restarting a level will discard all your current progress, use up your boosts, and consume a heart.")
					.ConfineTouchToPopup();
				askConfirm.AddModal();
				askConfirm.okayButton.SignalRelease += delegate ( FButton button ) {
					AnimationManager.stop();
					Time.timeScale = 1f;
					Futile.instance.SignalUpdate -= HandleUpdate;

					LevelChallengeModel challenge = dailyChallengeModel;

					DtDScreenManager.LoadPreviewScreen(this.model.name, ScreenSourceDirection.WaitForDoors, challenge);

					AnimationManager.unloadAnimationSet("Animation/boss_bear");
					AnimationManager.unloadAnimationSet("Animation/boss_bison");
					AnimationManager.unloadAnimationSet("Animation/boss_eagle");

					ScreenManager.hideScreen(askConfirm, ScreenSourceDirection.Instant);
				};
				askConfirm.cancelButton.SignalRelease += delegate( FButton button ) {
					Time.timeScale = 1f;
					ScreenManager.hideScreen(askConfirm, ScreenSourceDirection.Instant);
				};
				ScreenManager.showScreen(askConfirm, ScreenSourceDirection.Instant, true);
			}
			else {
				Futile.instance.SignalUpdate -= HandleUpdate;
				Time.timeScale = 1f;
				AnimationManager.stop();
				// Nothing has been played yet, so the heart spent on entry is refunded, up to 5.
				Player.instance.SetHearts(Mathf.Min(Player.instance.GetHearts() + 1, 5));
				BoostModel.RegurgitateCachedBoosts();
				LevelChallengeModel challenge = dailyChallengeModel;

				DtDScreenManager.LoadPreviewScreen(this.model.name, ScreenSourceDirection.WaitForDoors, challenge);

				RemoveChild(popup);
				hasPopup = false;
				popup.PurgeDelegates();
				popup = null;
				return;
			}
			RemoveChild(popup);
			hasPopup = false;
			popup.PurgeDelegates();
			popup = null;
			Time.timeScale = 0f;
		} else if (val == "exit") {
			if(this.wave.HasLevelStarted()) {
				GenericPopup askConfirm = GenericPopup.CreateGenericPopup(GenericPopup.Type.Confirm)
					.SetHeader("Are you sure?")
						.SetMessage("Quitting a level will discard all your current progress, use up your boosts, and consume a heart.")
						.ConfineTouchToPopup();
				askConfirm.AddModal();
				askConfirm.okayButton.SignalRelease += delegate ( FButton button ) {
					Futile.instance.SignalUpdate -= HandleUpdate;
					Time.timeScale = 1f;
					AnimationManager.stop();

					DtDScreenManager.LoadMapScreen(ScreenSourceDirection.WaitForDoors);

					AnimationManager.unloadAnimationSet("Animation/boss_bear");
					AnimationManager.unloadAnimationSet("Animation/boss_bison");
					AnimationManager.unloadAnimationSet("Animation/boss_eagle");

					ScreenManager.hideScreen(askConfirm, ScreenSourceDirection.Instant);
					if (OnLevelEnded != null) {
						OnLevelEnded ();
					}
					DamMusic.StopMusic();
					DamMusic.PlayMusic("Menu");
				};
				askConfirm.cancelButton.SignalRelease += delegate( FButton button ) {
					Time.timeScale = 1f;
					ScreenManager.hideScreen(askConfirm, ScreenSourceDirection.Instant);
				};
				ScreenManager.showScreen(askConfirm, ScreenSourceDirection.Instant, true);
			}
			else {
				Futile.instance.SignalUpdate -= HandleUpdate;
				Time.timeScale = 1f;
				AnimationManager.stop();
				Player.instance.SetHearts(Mathf.Min(Player.instance.GetHearts() + 1, 5));
				BoostModel.RegurgitateCachedBoosts();

				DtDScreenManager.LoadMapScreen(ScreenSourceDirection.WaitForDoors);
				DamMusic.StopMusic();
				DamMusic.PlayMusic("Menu");
				RemoveChild(popup);
				hasPopup = false;
				popup.PurgeDelegates();
				popup = null;
				return;
			}
			RemoveChild(popup);
			hasPopup = false;
			popup.PurgeDelegates();
			popup = null;
			Time.timeScale = 0f;
		}
	}

	/// <summary>
	/// Adds the notification passed from wherever it has been
	/// asynchronously sent
	/// </summary>
	/// <param name="button">.
	/// The button to add. This should usually be a boost button.
	/// </param>
	public void AddNotification(FButton button) {
		// New notifications start one full widescreen width off to the left and slide in toward x
		// through the easing in HandleUpdate.
		button.x = -Futile.screen.widescreenWidth;
		if (notifications.Count > 0) {
			button.y = notifications[notifications.Count-1].y - notifications[notifications.Count-1].sprite.height * notifications[notifications.Count-1].sprite.scale / 2 - button.sprite.height * button.scale / 2 - 10;
		} else {
			button.y = Futile.screen.widescreenHalfHeight / 1.25f;
		}
		notifications.Add (button);
		AddChild (button);
	}

	/// <summary>
	/// Removes the notification from the current persistent list
	/// </summary>
	/// <param name="button">.
	/// The button to remove
	/// </param>
	public void RemoveNotification (FButton button) {
		notifications.Remove(button);
		RemoveChild(button);
	}

	private bool BoostIsCloseToButton( Vector2 position, string boostName ) {
		bool answer = false;
		for (int i = 1; i <= BoostModel.slots.Length; ++i) {
			// A drop within BUTTON_BOOST_DISTANCE (40) of its own visible boost button counts as
			// cancelled. That button's wipe amount is reset, and the drop then has no effect.
			if (screen.buttons["booster"+i+"_silver"].isVisible && (string)screen.buttons["booster"+i+"_silver"].data == boostName && Vector2.Distance(screen.buttons["booster"+i+"_silver"].GetPosition(), position) <= BUTTON_BOOST_DISTANCE ) {
				screen.buttons["booster"+i+"_silver"].WipeBottomAmount = 0f;
				return true;
			}
		}
		return answer;
	}

	public bool CheckMoney (int cost) {
		return this.dam.MoneyOrder (cost, doDeduct: true);
	}
}
