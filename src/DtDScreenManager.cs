/*
 * Runs every screen change in the game through one static hub. Each public Load method first
 * closes the door overlay, then clears the current screens and the main stage, then runs a
 * coroutine that unloads and loads atlases and animation sets while advancing the door progress
 * bar. When loading finishes it builds the new screen, hands it to ScreenManager and opens the
 * doors. The screen fields and the doors object are shared static state. AddDoorsToStage must have
 * run before any door call, and initSecondStage must have run before setScrollSize.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DtDScreenManager {

	public const float DOOR_TIME_CLOSE = 0.5f;
	public const float DOOR_TIME_OPEN = 0.3f;
	public static GameScreen splashScreen;
	public static bool isSplashScreen;
	public static ProfileScreen profileScreen;
	public static MapScreen mapScreen;
	private static LevelPreviewScreen levelPreviewScreen;
	private static SkullSelectScreen skullSelectScreen;
	private static BoosterScreen boosterScreen;
	private static LevelScreen levelScreen;

	private static GameObject _cameraHolder;
	public static Camera camera;
	public static FStage scrollStage;
	private static VictoryScreen tester;

	/// <summary>
	/// Builds a second orthographic camera that renders only the "ScrollLayer" layer, and restricts
	/// the main Futile camera to "Default", so content on the scroll stage is drawn by this camera
	/// alone. Depth 100 with clearFlags Nothing draws it over the main camera without wiping what
	/// is already there. The orthographic size (pixelHeight / 2 * displayScaleInverse) matches
	/// Futile's point scale. The camera starts disabled.
	/// </summary>
	public static void initSecondStage() {
		_cameraHolder = new GameObject();
		_cameraHolder.transform.parent = Futile.instance.gameObject.transform;
		camera = _cameraHolder.AddComponent<Camera>();
		camera.tag = String.Empty;
		camera.name = "ScrollView Camera";
		camera.clearFlags = CameraClearFlags.Nothing;
		camera.nearClipPlane = 0;
		camera.farClipPlane = 500;
		camera.depth = 100;
		camera.rect = new Rect(0, 0, 1, 1);
		camera.backgroundColor = Color.clear;
		camera.cullingMask = 1 << LayerMask.NameToLayer("ScrollLayer");
		Futile.instance.camera.cullingMask = 1 << LayerMask.NameToLayer("Default");
		camera.orthographic = true;
		camera.orthographicSize = (Futile.screen.pixelHeight / 2.0f) * Futile.displayScaleInverse;
		camera.enabled = false;
		scrollStage = new FStage("scroll");
		// The layer is assigned after the stage is added, so the stage's nodes end up on the layer
		// this camera culls to.
		Futile.AddStage(scrollStage);
		scrollStage.layer = LayerMask.NameToLayer("ScrollLayer");
	}

	/// <summary>
	/// Maps a rect given in centred Futile points onto the scroll camera's viewport. With a
	/// 1024x768 screen and rect (-200, -100, 400, 300): x = (-200 + 512) / 1024 ≈ 0.305, y = (384 -
	/// 100) / 768 ≈ 0.370, w ≈ 0.391, h ≈ 0.391. This reads camera, so initSecondStage must have
	/// run first.
	/// </summary>
	public static void setScrollSize(Rect rect) {
		//	Add 1/2 screen offset, convert px coords into portions of the overall screen.
		float xPercent = (rect.xMin + Futile.screen.halfWidth) / Futile.screen.width;
		float yPercent = (Futile.screen.halfHeight + rect.yMin) / Futile.screen.height;
		float wPercent = rect.width / Futile.screen.width;
		float hPercent = rect.height / Futile.screen.height;
		camera.rect = new Rect(xPercent, yPercent, wPercent, hPercent);
		// Scaling the orthographic size by the same height fraction keeps one point the same size
		// on screen as it is under the main camera.
		camera.orthographicSize = Futile.instance.camera.orthographicSize * hPercent;
	}

	/// <summary>
	/// The handler is subscribed only while the splash is showing, and the buttons are refreshed at
	/// once so they reflect the current account state.
	/// </summary>
	private static void OnShowSplash(GameScreen screen) {
		Kongregate.Instance.Trace("ON SHOW SPLASH");
		Kongregate.Instance.onAccountChange += UpdateKongButton;
		UpdateKongButton();
	}
	private static void OnHideSplash(GameScreen screen) {
		Kongregate.Instance.Trace("ON HIDE SPLASH");
		Kongregate.Instance.onAccountChange -= UpdateKongButton;
		UpdateKongButton();
	}

	/// <summary>
	/// Does nothing unless a splash screen exists and is flagged as showing. In any state other
	/// than UNAVAILABLE, sign-in is offered with a guest greeting, and play is revealed only in the
	/// GUEST state. In the UNAVAILABLE state, the greeting shows Username and play is revealed.
	/// </summary>
	public static void UpdateKongButton() {
		if (splashScreen != null && isSplashScreen) {
			if (Kongregate.Instance.GuestState != KongregateState.UNAVAILABLE) {
				splashScreen.buttons["startScreen_signIn"].isVisible = true;
				splashScreen.labels["welcome"].text = "welcome, guest";

				if (Kongregate.Instance.GuestState == KongregateState.GUEST) {
					splashScreen.labels["pleaseWait"].isVisible = false;
					splashScreen.labels["connecting"].isVisible = false;
					splashScreen.buttons["start_play"].isVisible = true;
				}
			} else {
				splashScreen.buttons["startScreen_signIn"].isVisible = false;
				splashScreen.labels["welcome"].text = Kongregate.Instance.Username;
				splashScreen.labels["pleaseWait"].isVisible = false;
				splashScreen.labels["connecting"].isVisible = false;
				splashScreen.buttons["start_play"].isVisible = true;
			}
		}
	}

	/// <summary>
	/// noDoors is not read anywhere in this class. firstMap suppresses the post-map upsell and ad
	/// logic the first time the map opens.
	/// </summary>
	public static bool noDoors = true;
	public static bool firstMap = true;

	public delegate void SignalDoorTransitionComplete();

	public static void LoadSplashAtlases(Action callback) {
		ScreenManager.StartCoroutine(CoLoadSplashAtlases(callback));
	}

	/// <summary>
	/// Progress runs in thirds. On web builds the unload steps are skipped, so the bar jumps from 0
	/// straight to full. Each yield waits one frame so the bar is drawn between steps. The callback
	/// runs only after the atlas load.
	/// </summary>
	public static IEnumerator CoLoadSplashAtlases(Action callback) {
		SetDoorProgress(0.0f);
		float steps = 3.0f;

		if (!DtDConfig.IS_WEB_BUILD) {
			SetDoorProgress(1.0f/steps);
			Futile.atlasManager.UnloadAtlas("Atlases/atlas_map");
			yield return new WaitForEndOfFrame();
			
			SetDoorProgress(2.0f/steps);
			AnimationManager.unloadAnimationSet("Animation/map_animations");
			yield return new WaitForEndOfFrame();
		}

		SetDoorProgress(1.0f);
		Futile.atlasManager.LoadAtlases("Atlases/atlas_start");
		yield return new WaitForEndOfFrame();

		callback();

	}

	/// <summary>
	/// The stage is cleared while splashScreen is kept as an exclusion. FirstLoadSplashScreen then
	/// replaces it with a new screen.
	/// </summary>
	public static void LoadSplashScreen(FButton button = null){
		Debug.Log("LOAD SPLASH SCREEN");
		CloseTransitionDoors( (tween) => {
			NullifyScreens(splashScreen);

			LoadSplashAtlases(delegate() {
				Debug.Log("ATLASES DONE, FIRST LOAD");
				FirstLoadSplashScreen();
			});

			// The door-open coroutine is started alongside the atlas coroutine and is not tied to
			// its callback. The doors begin opening 0.25 s after this point, whether or not
			// loading has finished.
			ScreenManager.StartCoroutine( DoorOpenWithDelay() );

		});
	}

	/// <summary>
	/// Builds the start screen, wires its buttons per platform, adds the sun rays and shows it at
	/// once. The start_play handler plays the exit animation before clearing isSplashScreen and
	/// moving on to the map.
	/// </summary>
	public static void FirstLoadSplashScreen(FButton button = null) {
		isSplashScreen = true;
		splashScreen = new GameScreen("startScreen");
		splashScreen.images["start_screen_bkg"].scaleX = Futile.screen.width;

		splashScreen.buttons["start_play"].SignalRelease += delegate(FButton btn) {
			splashScreen.ExitAnd(delegate() {
				isSplashScreen = false;
				HandleLoadMapScreen(btn);
			});
		};

		// On web builds, profiles and play start hidden. Play is revealed by UpdateKongButton,
		// which runs through the show and hide hooks.
		if (DtDConfig.IS_WEB_BUILD) {
			splashScreen.onWillShow += OnShowSplash;
			splashScreen.onWillHide += OnHideSplash;

			splashScreen.buttons["start_profiles"].isVisible = false;
			splashScreen.buttons["start_play"].isVisible = false;

			splashScreen.buttons["startScreen_signIn"].SignalRelease += delegate(FButton btn) {
				Debug.Log("SHOW KONGREGATE SIGN IN");
				Kongregate.Instance.Trace("WEB SHOW KONG SIGN IN");
				Kongregate.Instance.ShowSignIn();
			};


		} else {
			splashScreen.buttons["start_profiles"].SignalRelease += delegate(FButton btn) {
				LoadProfileScreen(btn);		
			};
			// Any resource suffix containing "ipad" hides the sign-in and connecting widgets on
			// non-web builds.
			if (Futile.resourceSuffix.Contains("ipad")) {
				splashScreen.containers["signIn"].isVisible = false;
				splashScreen.labels["pleaseWait"].isVisible = false;
				splashScreen.labels["connecting"].isVisible = false;
			}
		}

		splashScreen.buttons["start_fenviLor"].SignalPress += delegate(FButton btn) {
			Application.OpenURL("http://studio.example/");
		};


		splashScreen.AddAnimationGuide("intro", "startScreen_intro", "position", "in");
		splashScreen.AddAnimationGuide("exit", "startScreen_intro", "position", "out");
		splashScreen.AddAnimationGuide("loop", "startScreen_loop", "position", "loop");

		MakeSunRays();
		ScreenManager.transitionScreen(splashScreen, ScreenSourceDirection.Instant);
		// The loop animation starts a second after the intro, driven by SplashLoop.
		ScreenManager.coroutineHandler.StartCoroutine(SplashLoop());
	}

	/// <summary>
	/// The null check covers the case where the splash was cleared during the one-second wait.
	/// </summary>
	private static IEnumerator SplashLoop() {
		yield return new WaitForSeconds(1.0f);
		// Going to the profiles within that second has dropped the splash already.
		if (splashScreen != null) splashScreen.animations["loop"].prep().play();
	}

	/// <summary>
	/// Builds eight rotated, scaled copies of the ray image inside a container placed at the sun's
	/// position. The container is inserted at the sun's index, so it sits just beneath the sun. A
	/// per-frame effect then spins the container.
	/// </summary>
	private static void MakeSunRays() {
		FContainer container = new FContainer();

		container.SetPosition(splashScreen.images["start_screen_sun"].GetPosition());
		splashScreen.AddChildAtIndex(container, splashScreen.IndexOf(splashScreen.images["start_screen_sun"]));


		float[] rots = new float[] {0, 40, 100, 120, 180, 235, 250, 300};
		float[] scales = new float[] {0.8f, 1, 1.8f, 0.6f, 1.4f, 1, 0.6f, 1.8f};

		//	Generate rays
		FSprite ray;
		for (int i = 0; i < 8; i++) {
			ray = new FSprite(splashScreen.images["start_screen_ray"].element.name);
			// anchorY = 1 pivots each ray on its top edge, so all rays fan out from the container
			// origin.
			ray.anchorY = 1;
			container.AddChild(ray);
			ray.rotation = rots[i];
			ray.scaleX = scales[i];
		}


		// counter counts consecutive frames without a live splash container. The effect cancels
		// itself once counter passes 60, that is, on the 61st such frame. The container keeps
		// turning 0.15 degrees per frame until then.
		int counter = 0;
		FutileEffect.Create( delegate(FutileEffect effect) {
			if (splashScreen == null || splashScreen.container == null) {
				counter++;

			} else {
				counter = 0;

			}
			if (counter > 60) effect.Cancel();
			container.rotation += 0.15f;
		});


		// The template ray is removed from the screen and its dictionary, and the container is
		// registered as "rays" so the screen keeps a handle to the spinning group.
		splashScreen.images["start_screen_ray"].RemoveFromContainer();
		splashScreen.images.Remove("start_screen_ray");
		splashScreen.containers.Add("rays", container);
	}

	/// <summary>
	/// Picks where play begins. A new web player, or a player whose "has_played_tutorial" pref is
	/// still 0, goes straight into level forest_1 with mode 1. Everyone else goes to the map.
	/// </summary>
	public static void HandleLoadMapScreen(FButton button = null) {

		if (DtDConfig.IS_WEB_BUILD) {
			// The PENDING state is only logged here. Execution continues to LoadPlayer regardless.
			if (Kongregate.Instance.GuestState == KongregateState.PENDING) {
				Debug.Log("WAITING ON USER TO LOAD");
			}

			Debug.Log("------------------------ LoadPlayer");
			Player.LoadPlayer();

			if (Player.isNewWebPlayer) {
				// The flag is cleared before the doors close, so a repeated press cannot take this
				// branch twice.
				Player.isNewWebPlayer = false;
				CloseTransitionDoors( delegate(AbstractTween tween) {
					LoadGameAtlases( delegate() {
						DtDScreenManager.LoadLevelScreen(BaseModel<LevelModel>.FindByProperty("name", "forest_1"), ScreenSourceDirection.Instant).mode = 1;

						OpenTransitionDoors();
					}, "forest_1");


				});
				return;
			}
		}

		if (PlayerPrefs.GetInt("has_played_tutorial", 0) == 0) {
			// The tutorial flag is written before the level loads, so the tutorial branch is taken
			// only once even if loading is interrupted.
			PlayerPrefs.SetInt("has_played_tutorial", 1);
			CloseTransitionDoors( delegate(AbstractTween tween) {
				LoadGameAtlases( delegate() {
					DtDScreenManager.LoadLevelScreen(BaseModel<LevelModel>.FindByProperty("name", "forest_1"), ScreenSourceDirection.Instant).mode = 1;

					OpenTransitionDoors();
				}, "forest_1");
					

			});
		} else {		
			LoadMapScreen(ScreenSourceDirection.WaitForDoors);
			// The splash node is pushed behind the other nodes. LoadMapScreen clears the stage
			// only after its doors finish closing.
			splashScreen.MoveToBack();
		}
	}

	public static void LoadMapAtlases(Action callback) {
		ScreenManager.StartCoroutine(CoLoadMapAtlases(callback));
	}

	/// <summary>
	/// Progress runs in ninths. Non-web builds first unload background, gameplay, bestiary,
	/// creature, water and start assets one group per frame, so the bar advances from 1/9 through
	/// 7/9. Web builds skip to the map loads. The resource suffix "_ipad" loads map animations at
	/// scale 1.0, and every other suffix loads them at 0.5. A forced GC runs before the callback.
	/// </summary>
	public static IEnumerator CoLoadMapAtlases(Action callback) {
		SetDoorProgress(0.0f);
		float steps	= 9.0f;
		AnimationManager.FlushPools();

		if (!DtDConfig.IS_WEB_BUILD) {
			Futile.atlasManager.UnloadAtlas("Atlases/bg_forest");
			Futile.atlasManager.UnloadAtlas("Atlases/bg_plains");
			Futile.atlasManager.UnloadAtlas("Atlases/bg_mountains");
			Futile.atlasManager.UnloadAtlas("Atlases/bg_forest_mini");
			Futile.atlasManager.UnloadAtlas("Atlases/bg_plains_mini");
			Futile.atlasManager.UnloadAtlas("Atlases/bg_mountains_mini");
			yield return new WaitForEndOfFrame();
			
			SetDoorProgress(1.0f/steps);
			Futile.atlasManager.UnloadAtlases("Atlases/atlas_gameplay");
			yield return new WaitForEndOfFrame();
			
			SetDoorProgress(2.0f/steps);
			Futile.atlasManager.UnloadAtlases("Atlases/atlas_bestiary");
			yield return new WaitForEndOfFrame();
			
			SetDoorProgress(3.0f/steps);
			AnimationManager.unloadAnimationSet("Animation/dtd_critters");
			AnimationManager.unloadAnimationSet("Animation/boss_bear");
			yield return new WaitForEndOfFrame();
			
			SetDoorProgress(4.0f/steps);
			AnimationManager.unloadAnimationSet("Animation/boss_bison");
			yield return new WaitForEndOfFrame();
			
			SetDoorProgress(5.0f/steps);
			AnimationManager.unloadAnimationSet("Animation/boss_eagle");
			yield return new WaitForEndOfFrame();
			
			SetDoorProgress(6.0f/steps);
			AnimationManager.unloadAnimationSet("Animation/dtd_water");
			AnimationManager.unloadAnimationSet("Animation/dtd_water_idle");
			yield return new WaitForEndOfFrame();
			
			SetDoorProgress(7.0f/steps);
			Futile.atlasManager.UnloadAtlases("Atlases/atlas_start");
			yield return new WaitForEndOfFrame();
		}
		
		
		if (Futile.resourceSuffix == "_ipad") {
			AnimationManager.loadAnimationSet("Animation/map_animations", 1.0f, true);
		} else {
			AnimationManager.loadAnimationSet("Animation/map_animations", 0.5f, true);
		}
		yield return new WaitForEndOfFrame();
		
		SetDoorProgress(8.0f/steps);
		Futile.atlasManager.LoadAtlas("Atlases/atlas_map", false);
		yield return new WaitForEndOfFrame();
		
		SetDoorProgress(9.0f/steps);
		System.GC.Collect();
		yield return new WaitForEndOfFrame();
		
		callback();

	}

	/// <summary>
	/// After the doors close, the stage is cleared, map assets are loaded, and the map screen is
	/// reused or built. The ad logic runs after the doors reopen. The first map open skips all of
	/// it. Later opens may show the daily challenge, then roll against AdUpsellProbability for an
	/// upsell when no premium pack is owned (web builds do nothing there), and otherwise fall
	/// through to the interstitial path.
	/// </summary>
	public static void LoadMapScreen(ScreenSourceDirection direction = ScreenSourceDirection.WaitForDoors, bool wasDailyChallenge = false) {
		CloseTransitionDoors( delegate(AbstractTween tween) {
			NullifyScreens();

			if (!AnimationManager.isPlaying()) AnimationManager.play();


			LoadMapAtlases(delegate() {
				if (mapScreen == null) mapScreen = new MapScreen();
				ScreenManager.transitionScreen(mapScreen, direction);
				OpenTransitionDoors( delegate(AbstractTween obj) {
					if (firstMap) {
						firstMap = false;
						return;
					}

					if (wasDailyChallenge) {
						mapScreen.showDailyChallenge(null);
					}

					if (!Player.HasPremiumPack && RXRandom.Float() < DtDConfig.AdUpsellProbability) {
						if (DtDConfig.IS_WEB_BUILD) {

						} else {
							Debug.Log("---------- SHOW UPSELL");
							Upsell up = new Upsell();
							ScreenManager.showScreen(up, ScreenSourceDirection.Instant);
						}
					} else if (DtDConfig.ShowChartboostAds) {

						if (Player.HasPremiumPack) {
							Debug.Log ("PREMIUM PLAYER, NO ADS");
							return;
						}

						// now is whole seconds since 1970, taken from local time. lastAd defaults
						// to 0, so a first visit always passes the cooldown. Example: with lastAd
						// 1000 and a 300-second cooldown, an ad is allowed only once now reaches
						// 1300.
						int now, lastAd;
						DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0);
						TimeSpan timeSinceEpoch = DateTime.Now.Subtract (epochStart);
						now = (int)timeSinceEpoch.TotalSeconds;
						lastAd = PlayerPrefs.GetInt("last_cb_ad", 0);
						if (now - lastAd < DtDConfig.AdCooldownSeconds) {
							Debug.Log("TOOOOOO SOOOOOOON NO AD   " + (now - lastAd) + "/" + DtDConfig.AdCooldownSeconds);
							return;
						}

						if (ChartboostSDK.Chartboost.hasInterstitial( ChartboostSDK.CBLocation.Default )) {
							// The timestamp is saved only when an interstitial is actually
							// available to show.
							PlayerPrefs.SetInt("last_cb_ad", now);
							PlayerPrefs.Save();
							Debug.Log("SHOW CHARBOOST INTERSTITIAL");
							ChartboostSDK.Chartboost.showInterstitial( ChartboostSDK.CBLocation.Default );

							// While the interstitial is up, a clear, 4x-scaled button on the
							// black-bar stage sits over the game. It is removed after 16
							// consecutive frames in which no impression is visible.
							int cbFrames = 0;
							var button = new FButton("modal");
							button.scale = 4.0f;
							button.SetColors(Color.clear, Color.clear);
							VerticalDefenderGame.blackBarStage.AddChild(button);

							FutileEffect.Create( delegate(FutileEffect effect) {
								if (!ChartboostSDK.Chartboost.isImpressionVisible()) {
									cbFrames++;
								} else {
									cbFrames = 0;
								}

								if (cbFrames > 15) {
									button.RemoveFromContainer();
									effect.Cancel();
								}
							});
						}
						// Another interstitial is requested for the next visit whether or not one
						// was shown this time.
						ChartboostSDK.Chartboost.cacheInterstitial( ChartboostSDK.CBLocation.Default );
					}
				});
			});
	});
}

	public static void LoadGameAtlases(Action callback, string level_name) {
			ScreenManager.StartCoroutine(CoLoadGameAtlases(callback, level_name));
	}

	/// <summary>
	/// Progress runs in sixths. Non-web builds unload the start and map assets first. The
	/// background atlas is chosen by substring of the level name: "plains_3" loads bg_plains_mini,
	/// a name containing neither "forest" nor "plains" loads bg_mountains_mini, and "forest" is
	/// tested first. Both suffix branches give the "_mini" tag.
	/// </summary>
	private static IEnumerator CoLoadGameAtlases(Action callback, string level_name) {
		SetDoorProgress(0.0f);
		float steps = 6.0f;
		if (!DtDConfig.IS_WEB_BUILD) {
			Futile.atlasManager.UnloadAtlases("Atlases/atlas_start");
			yield return new WaitForEndOfFrame();


			SetDoorProgress(1.0f/steps);
			Futile.atlasManager.UnloadAtlas("Atlases/atlas_map");
			AnimationManager.unloadAnimationSet("Animation/map_animations");
			yield return new WaitForEndOfFrame();

		}


		SetDoorProgress(2.0f/steps);
		string extra_tag = string.Empty;

		if (Futile.resourceSuffix == "_ipad") {
			extra_tag = "_mini";
		} else {
			extra_tag = "_mini";
		}
		AnimationManager.FlushPools();
		if (level_name.Contains("forest")) {
			Futile.atlasManager.LoadAtlas("Atlases/bg_forest" + extra_tag, true);
		} else if (level_name.Contains("plains")) {
			Futile.atlasManager.LoadAtlas("Atlases/bg_plains" + extra_tag, true);
		} else {
			Futile.atlasManager.LoadAtlas("Atlases/bg_mountains" + extra_tag, true);
		}
		yield return new WaitForEndOfFrame();


		SetDoorProgress(3.0f/steps);
		Futile.atlasManager.LoadAtlases("Atlases/atlas_gameplay");
		yield return new WaitForEndOfFrame();


		SetDoorProgress(4.0f/steps);
		// "_ipad" loads only the idle water set at scale 1.0. Every other suffix loads both water
		// sets at 0.5.
		if (Futile.resourceSuffix == "_ipad") {
			AnimationManager.loadAnimationSet("Animation/dtd_water_idle", 1.0f, true);
		} else if (Futile.resourceSuffix == "_ipad_retina") {
			AnimationManager.loadAnimationSet("Animation/dtd_water", 0.5f, true);
			AnimationManager.loadAnimationSet("Animation/dtd_water_idle", 0.5f, true);
		} else {
			AnimationManager.loadAnimationSet("Animation/dtd_water", 0.5f, true);
			AnimationManager.loadAnimationSet("Animation/dtd_water_idle", 0.5f, true);
		}
		yield return new WaitForEndOfFrame();
		

		// Both branches load the critters at 0.5. Only "_ipad" also sets the extra layer
		// multiplier to 0.5.
		if (Futile.resourceSuffix == "_ipad") {
			SetDoorProgress(5.0f/steps);
			AnimationManager.loadAnimationSet("Animation/dtd_critters", 0.5f, true).SetExtraLayerMultiplier(0.5f);
			yield return new WaitForEndOfFrame();
		} else {
			SetDoorProgress(5.0f/steps);
			AnimationManager.loadAnimationSet("Animation/dtd_critters", 0.5f, true);
			yield return new WaitForEndOfFrame();
		}
		SetDoorProgress(1.0f);
		System.GC.Collect();
		yield return new WaitForEndOfFrame();

		callback();
	}

	/// <summary>
	/// The level model is looked up before the doors close. Screens are cleared only after the game
	/// atlases are loaded, so the old screens stay referenced during loading. loadPriorMode
	/// restores the preview's previous mode before it is shown.
	/// </summary>
	public static void LoadPreviewScreen(string level_name, ScreenSourceDirection direction = ScreenSourceDirection.WaitForDoors, LevelChallengeModel challengeModel = null, bool loadPriorMode = false) {
		LevelModel level = BaseModel<LevelModel>.FindByProperty ("name", level_name);


		CloseTransitionDoors( delegate(AbstractTween tween) {
			if (!AnimationManager.isPlaying()) AnimationManager.play();
			LoadGameAtlases( delegate() {
				NullifyScreens();

				levelPreviewScreen = new LevelPreviewScreen(level);
				levelPreviewScreen.dailyChallenge = challengeModel;
				if (loadPriorMode) levelPreviewScreen.LoadPriorMode();
				ScreenManager.transitionScreen(levelPreviewScreen, direction);
				OpenTransitionDoors();
			}, level_name);
		});
	}

	public static void LoadBestiaryScreen(ScreenSourceDirection direction = ScreenSourceDirection.Instant) {
		CloseTransitionDoors( delegate(AbstractTween tween) {
			ScreenManager.StartCoroutine(CoLoadBestiaryScreen(direction));
		});
	}

	/// <summary>
	/// Progress runs in quarters, and web builds skip the map unloads. The screen is built and the
	/// doors opened from inside the coroutine, so nothing runs after this method returns. This path
	/// does not call NullifyScreens.
	/// </summary>
	public static IEnumerator CoLoadBestiaryScreen(ScreenSourceDirection direction) {
		AnimationManager.FlushPools();
		float steps = 4.0f;
		if (!DtDConfig.IS_WEB_BUILD) {
			SetDoorProgress(1.0f/steps);
			Futile.atlasManager.UnloadAtlas("Atlases/atlas_map");
			yield return new WaitForEndOfFrame();
			
			SetDoorProgress(2.0f/steps);
			AnimationManager.unloadAnimationSet("Animation/map_animations");
			yield return new WaitForEndOfFrame();
		}
		
		
		SetDoorProgress(3.0f/steps);
		Futile.atlasManager.LoadAtlases("Atlases/atlas_bestiary");
		yield return new WaitForEndOfFrame();
		
		SetDoorProgress(1.0f);
		yield return new WaitForEndOfFrame();	

		ScreenManager.transitionScreen(new BestiaryScreen(), direction);
		OpenTransitionDoors();
	}

	/// <summary>
	/// Map atlases are reused for the upgrade screen. A new UpgradeScreen is built on each call and
	/// is not cached in any field.
	/// </summary>
	public static void LoadUpgradeScreen() {
		CloseTransitionDoors( delegate(AbstractTween tween) {
			LoadMapAtlases(delegate() {
				GameScreen upgradeScreen = new UpgradeScreen();
				ScreenManager.transitionScreen(upgradeScreen, ScreenSourceDirection.Instant);
				OpenTransitionDoors();
			});
		});
	}

	/// <summary>
	/// The level screen is returned so a caller can set its mode right after the transition starts,
	/// as the tutorial paths do.
	/// </summary>
	public static LevelScreen LoadLevelScreen(LevelModel level, ScreenSourceDirection trans = ScreenSourceDirection.Instant) {
		levelScreen = new LevelScreen(level);
		ScreenManager.transitionScreen(levelScreen, trans);
		return levelScreen;
	}

	/// <summary>
	/// This path clears the stage without closing the doors, then reuses or builds the profile
	/// screen.
	/// </summary>
	private static void LoadProfileScreen(FButton button) {
		NullifyScreens();
		if (profileScreen == null) profileScreen = new ProfileScreen();
		ScreenManager.transitionScreen(profileScreen, ScreenSourceDirection.Instant);
	}

	/// <summary>
	/// The skull select screen is attached to levelPreviewScreen, so a preview screen must exist
	/// when this is called.
	/// </summary>
	public static void showSkullSelectScreen(bool interactive = true) {
		skullSelectScreen = new SkullSelectScreen();
		skullSelectScreen.setInteractive(interactive);
		skullSelectScreen.show();
		levelPreviewScreen.AddChild(skullSelectScreen);
	}

	public static void ShowBoostScreen(int which_slot) {
		PlaygroundSDK.LogEvent ("buy", "boosts", "open", new KeyValuePair<string, string>[0]);
		// One booster screen is kept and re-initialised for each slot. NullifyScreens drops it,
		// which forces a fresh instance on the next call.
		if (boosterScreen == null) boosterScreen = new BoosterScreen(which_slot, BoostModel.slots[which_slot]);
		else boosterScreen.Init(which_slot, BoostModel.slots[which_slot]);	
		
		ScreenManager.showScreen(boosterScreen, ScreenSourceDirection.Instant, true);
	}

	/// <summary>
	/// Dropping mapScreen makes the next LoadMapScreen build a new map. The preview is only
	/// refreshed in place.
	/// </summary>
	public static void RefreshScreens() {
		mapScreen = null;
		if (levelPreviewScreen != null) levelPreviewScreen.refreshTotals();
	}

	private static SettingsScreen settings = null;

	public static void ShowSettingsScreen() {
		settings = new SettingsScreen();
		ScreenManager.showScreen(settings, ScreenSourceDirection.Instant, true);
	}

	public static void HideSettingsScreen() {
		if (settings == null) return;
		ScreenManager.hideScreen(settings, ScreenSourceDirection.Instant);
		settings = null;
	}

	private static List<FNode> focusModals = new List<FNode>();
	/// <summary>
	/// Darkens everything outside zone using eight 60 %-black sprites on the black-bar stage, then
	/// limits touches to zone. Four screen-sized sprites fill the corners, two zone-wide sprites
	/// cover above and below, and two zone-high sprites cover left and right. Any previous mask is
	/// cleared first, so calls do not stack.
	/// </summary>
	public static void SetFocusModal(Rect zone) {
		ClearFocusModal ();
		FSprite leftMask = new FSprite("modal");
		leftMask.color = Color.black;
		leftMask.alpha = 0.6f;
		leftMask.width = Futile.screen.width;
		leftMask.height = Futile.screen.height;
		// A full-screen sprite centred halfWidth left of zone.min.x has its right edge exactly at
		// zone.min.x. Example: with a 1024-wide screen and zone.min.x = 100, the centre is at -412
		// and the right edge at 100. The other offsets use the same idea.
		leftMask.x = zone.min.x - Futile.screen.halfWidth;
		leftMask.y = zone.max.y + Futile.screen.halfHeight;
		focusModals.Add (leftMask);
		VerticalDefenderGame.blackBarStage.AddChild (leftMask);

		leftMask = new FSprite("modal");
		leftMask.color = Color.black;
		leftMask.alpha = 0.6f;
		leftMask.width = Futile.screen.width;
		leftMask.height = Futile.screen.height;
		leftMask.x = zone.max.x + Futile.screen.halfWidth;
		leftMask.y = zone.max.y + Futile.screen.halfHeight;
		focusModals.Add (leftMask);
		VerticalDefenderGame.blackBarStage.AddChild (leftMask);

		leftMask = new FSprite("modal");
		leftMask.color = Color.black;
		leftMask.alpha = 0.6f;
		leftMask.width = Futile.screen.width;
		leftMask.height = Futile.screen.height;
		leftMask.x = zone.min.x - Futile.screen.halfWidth;
		leftMask.y = zone.min.y - Futile.screen.halfHeight;
		focusModals.Add (leftMask);
		VerticalDefenderGame.blackBarStage.AddChild (leftMask);

		leftMask = new FSprite("modal");
		leftMask.color = Color.black;
		leftMask.alpha = 0.6f;
		leftMask.width = Futile.screen.width;
		leftMask.height = Futile.screen.height;
		leftMask.x = zone.max.x + Futile.screen.halfWidth;
		leftMask.y = zone.min.y - Futile.screen.halfHeight;
		focusModals.Add (leftMask);
		VerticalDefenderGame.blackBarStage.AddChild (leftMask);

		leftMask = new FSprite("modal");
		leftMask.color = Color.black;
		leftMask.alpha = 0.6f;
		leftMask.width = zone.width;
		leftMask.height = Futile.screen.height;
		leftMask.x = zone.center.x;
		leftMask.y = zone.max.y + Futile.screen.halfHeight;
		focusModals.Add (leftMask);
		VerticalDefenderGame.blackBarStage.AddChild (leftMask);

		leftMask = new FSprite("modal");
		leftMask.color = Color.black;
		leftMask.alpha = 0.6f;
		leftMask.width = zone.width;
		leftMask.height = Futile.screen.height;
		leftMask.x = zone.center.x;
		leftMask.y = zone.min.y - Futile.screen.halfHeight;
		focusModals.Add (leftMask);
		VerticalDefenderGame.blackBarStage.AddChild (leftMask);

		leftMask = new FSprite("modal");
		leftMask.color = Color.black;
		leftMask.alpha = 0.6f;
		leftMask.width = Futile.screen.width;
		leftMask.height = zone.height;
		leftMask.x = zone.min.x - Futile.screen.halfWidth;
		leftMask.y = zone.center.y;
		focusModals.Add (leftMask);
		VerticalDefenderGame.blackBarStage.AddChild (leftMask);

		leftMask = new FSprite("modal");
		leftMask.color = Color.black;
		leftMask.alpha = 0.6f;
		leftMask.width = Futile.screen.width;
		leftMask.height = zone.height;
		leftMask.x = zone.max.x + Futile.screen.halfWidth;
		leftMask.y = zone.center.y;
		focusModals.Add (leftMask);
		VerticalDefenderGame.blackBarStage.AddChild (leftMask);

		Futile.touchManager.ConstrainTouchToArea(zone);

	}

	public static void ClearFocusModal() {
		// Removes every mask and the touch restriction set by SetFocusModal.
		foreach(FNode mask in focusModals) mask.RemoveFromContainer();
		focusModals.Clear();
		Futile.touchManager.ClearTouchConstraints();
	}

	private static IEnumerator DoorOpenWithDelay(float delay = 0.25f) {
		yield return new WaitForSeconds(delay);
		OpenTransitionDoors();
	}

	/// <summary>
	/// Full-screen door overlay. T drives both doors and the backdrop. 0 means open and 1 means
	/// closed.
	/// </summary>
	public class TransitionDoors : GameScreen {
		public FSprite leftDoor;
		public FSprite rightDoor;
		public FSprite maskPanel;
		public FWipeSprite progressBar;
		public float doorWidth;
		public Rect touchConstraint;

		private float t = 0;
		public float T {
			get { return t; }
			set {
				// Input is stretched by 1.05 and clamped to [0, 1], so the doors meet once the
				// tween passes about 0.952. The backdrop alpha t^1000 stays near zero until fully
				// closed. For example, 0.99^1000 is about 4e-5, while 1.0 gives 1.
				t = Mathf.Max(0, Mathf.Min(1, value * 1.05f));
				leftDoor.x = Mathf.Lerp(-doorWidth, 0, t);
				rightDoor.x = Mathf.Lerp(doorWidth, 0, t);
				maskPanel.alpha = Mathf.Pow(t, 1000.0f);
			}
		}

		public TransitionDoors() : base("transitionDoors") {
			leftDoor = images["transition_doorLeft"];
			rightDoor = images["transition_doorRight"];

			progressBar = AddProgressBar("progress", "transition_loading_bar", true) as FWipeSprite;
			progressBar.isVisible = false;

			// These anchors make the left door extend leftwards from its x and the right door
			// rightwards. Lerping both x values toward 0 brings their inner edges together at
			// screen centre. Both doors travel by the left door's width.
			leftDoor.anchorX = 1;
			rightDoor.anchorX = 0;
			doorWidth = leftDoor.width;

			// This 20000-point rect is added as a touch constraint while the doors close and
			// removed when they finish opening.
			touchConstraint = new Rect(-10000, -10000, 20000, 20000);

			maskPanel = new FSprite("modal");
			maskPanel.shader = FShader.SolidColored;
			maskPanel.color = RXUtils.GetColorFromHex("e3ba82");
			maskPanel.width = Futile.screen.width;
			maskPanel.height = Futile.screen.height;
			AddChild(maskPanel);
			maskPanel.MoveToBack();

			// Setting T runs the setter, which positions both doors fully open before first
			// display.
			T = 0.0f;
		}

		/// <summary>
		/// The doors are created once and reused. Every door method and SetDoorProgress
		/// dereferences transitionDoors, so this must run first.
		/// </summary>
		public static void AddDoorsToStage(FStage stage) {
			if (DtDScreenManager.transitionDoors == null) DtDScreenManager.transitionDoors = new TransitionDoors();
			stage.AddChild(DtDScreenManager.transitionDoors);
		}
	}

	private  static TransitionDoors transitionDoors;
	/// <summary>
	/// One-shot listener: the open methods invoke it once and then clear it.
	/// </summary>
	public static SignalDoorTransitionComplete signalDoorTransitionComplete;

	/// <summary>
	/// Clamps f to [0, 1] and shows that much of the bar, shifting it left by the hidden fraction
	/// of its width. Example: with f = 0.25 and a width of 200, the bar moves 150 to the left of
	/// its stored position.
	/// </summary>
	private static void SetDoorProgress(float f) {
		FWipeSprite sprite = transitionDoors.progressBar;
		sprite.wipeRightAmount = Mathf.Clamp(f, 0, 1);
		sprite.x = transitionDoors.positions["transition_loading_bar"].x - (sprite.width * (1.0f - Mathf.Clamp(f, 0, 1)));
	}

	/// <summary>
	/// The touch constraint is added as closing starts. The doors tween to T = 1 over 0.5 s with an
	/// expo-out ease. On completion, T is forced to exactly 1, the progress bar is shown, and the
	/// optional callback runs.
	/// </summary>
	public static void CloseTransitionDoors(Action<AbstractTween> onComplete) {
		FSoundManager.PlaySound("door_close");
		Futile.touchManager.AddTouchConstraint(transitionDoors.touchConstraint);
		Go.to(transitionDoors, DOOR_TIME_CLOSE, new TweenConfig()
		      .floatProp("T", 1.0f)
		      .setEaseType(EaseType.ExpoOut)
		      .onComplete(delegate(AbstractTween obj) {
			transitionDoors.T = 1.0f;
			transitionDoors.progressBar.isVisible = true;
			if (onComplete != null) onComplete(obj);
		}));
	}

	public static void CloseTransitionDoors() {
		FSoundManager.PlaySound("door_close");
		Futile.touchManager.AddTouchConstraint(transitionDoors.touchConstraint);
		Go.to(transitionDoors, DOOR_TIME_CLOSE, new TweenConfig()
		      .floatProp("T", 1.0f)
		      .setEaseType(EaseType.ExpoOut)
		      .onComplete(delegate(AbstractTween obj) {
			transitionDoors.progressBar.isVisible = true;
			transitionDoors.T = 1.0f;
		}));
	}

	/// <summary>
	/// The progress bar is hidden before the 0.3 s linear open. On completion the touch constraint
	/// is removed, then onComplete runs, then the one-shot listener fires.
	/// </summary>
	public static void OpenTransitionDoors(Action<AbstractTween> onComplete) {
		transitionDoors.progressBar.isVisible = false;
		FSoundManager.PlaySound("door_open");
		Go.to(transitionDoors, DOOR_TIME_OPEN, new TweenConfig()
		      .floatProp("T", 0.0f, false)
		      .setEaseType(EaseType.Linear)
		      .onComplete(delegate(AbstractTween obj) {
			Futile.touchManager.RemoveTouchConstraint(transitionDoors.touchConstraint);
			onComplete(obj);

			if (signalDoorTransitionComplete != null) {
				signalDoorTransitionComplete();
				signalDoorTransitionComplete = null;
			} else {
				Debug.Log("BUT NO ONE LISTENING");
			}

		}));
	}

	/// <summary>
	/// Same as the overload above, without a callback.
	/// </summary>
	public static void OpenTransitionDoors() {
		transitionDoors.progressBar.isVisible = false;
		FSoundManager.PlaySound("door_open");

		Go.to(transitionDoors, DOOR_TIME_OPEN, new TweenConfig()
		      .floatProp("T", 0.0f, false)
		      .setEaseType(EaseType.Linear)
		      .onComplete(delegate(AbstractTween obj) {
			Futile.touchManager.RemoveTouchConstraint(transitionDoors.touchConstraint);
			if (signalDoorTransitionComplete != null) {
				signalDoorTransitionComplete();
				signalDoorTransitionComplete = null;
			}

		}));
	}

	/// <summary>
	/// Nulls every cached screen field, including LevelScreen.currentLevelScreen, except any passed
	/// as exclusions. Matching uses HashSet equality, and calling with no arguments clears them
	/// all. It then cancels every FutileEffect, which stops the sun-ray spinner, and empties the
	/// main stage.
	/// </summary>
	private static void NullifyScreens(params object[] exclusions) {
		HashSet<object> exclusion = new HashSet<object>();
		foreach (object excluded in exclusions) exclusion.Add(excluded);

		if (!exclusion.Contains(splashScreen)) splashScreen = null;
		if (!exclusion.Contains(profileScreen)) profileScreen = null;
		if (!exclusion.Contains(mapScreen)) mapScreen = null;
		if (!exclusion.Contains(levelPreviewScreen)) levelPreviewScreen = null;
		if (!exclusion.Contains(skullSelectScreen)) skullSelectScreen = null;
		if (!exclusion.Contains(boosterScreen)) boosterScreen = null;
		if (!exclusion.Contains(levelScreen)) levelScreen = null;
		if (!exclusion.Contains(LevelScreen.currentLevelScreen)) LevelScreen.currentLevelScreen = null;

		FutileEffect.CancelAll();

		Futile.stage.RemoveAllChildren();
	}
}
