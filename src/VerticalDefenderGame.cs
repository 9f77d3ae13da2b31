/*
 * Boots the game from a Unity MonoBehaviour. Start sets up services, then Futile with its
 * resolution levels, then atlases, animation sets, fonts, data models, the player and the first
 * screen. It finishes by adding a top stage of black bars and door graphics to cover the
 * letterbox. Order matters here: the resource suffix chosen by Futile's Init decides the animation
 * scales, and the managers are initialized before the UI animation set and the screens load.
 * OnApplicationPause opens the pause menu and saves prefs on suspend, and rereads launch arguments
 * on resume. The rest builds a color-tuning screen whose buttons share one handler that adjusts
 * and stores RGBA tint values.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class VerticalDefenderGame : MonoBehaviour
{
    public GoogleAnalyticsV3 googleAnalyticsPrefab;
    /// <summary>
    /// Mechanic for damage, 0 for health mechanic, 1 for time mechanic
    /// </summary>
    public static int DAMAGE_MECHANIC = 1;

    /// <summary>
    /// Damage texts for forced versions.
    /// </summary>
    public static readonly string[] DAMAGE_TEXTS = new string[] { "DTG", "DG", "D" };

    /// <summary>
    /// Kongregate stuff. Here for future reference.
    /// </summary>
    public Kongregate kongregate;


    /// <summary>
    /// Static handle to the running game, assigned in Start; it stays null until Start runs.
    /// </summary>
    public static VerticalDefenderGame instance;
    private FContainer screen;

    /// <summary>
    /// Holds the letterbox bars and transition doors; it is built in Start and added after every
    /// stage that existed at that point.
    /// </summary>
    public static FStage blackBarStage;

    private bool is_kong_initialized;

    /// <summary>
    /// Start this instance.
    /// </summary>
    void Start()
    {
        //turn off auto sleep
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // hackily remove splash screen from first level load
        if(OBBLoaderScreen.instance != null) {
          OBBLoaderScreen.instance.ClearSplashScreen();
        }

        instance = this;

        PlaygroundSDK.Init();
        // Launch arguments are handled in a coroutine, both here and on every resume.
        StartCoroutine(ServerInteractions.HandleLaunchArguments());

        // Analytics sessions start only in device players: editor runs are skipped, and platforms
        // other than Android and iOS start none.
        if(Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
          if(Application.platform == RuntimePlatform.Android) {
            FlurryAgent.Instance.onStartSession("FLURRY_ANDROID_API_KEY");
          } else if(Application.platform == RuntimePlatform.IPhonePlayer) {
            FlurryAgent.Instance.onStartSession("FLURRY_IOS_API_KEY");
          }

        }

        //setup Futile
        Go.defaultEaseType = EaseType.Linear;

        Go.duplicatePropertyRule = DuplicatePropertyRuleType.RemoveOnConflictingDuplicate;

        // The four flags pick Futile's supported orientations; only the third, portrait, is
        // enabled.
        FutileParams fp = new FutileParams(false, false, true, false);
        // The "_ipad" and "_ipad_retina" levels get their own resources, but the three levels
        // below all reuse "_iphone5", so the suffix checks later treat them alike.
        fp.AddResolutionLevel(768f, 1024f, 1f, 1f, "_ipad");
        fp.AddResolutionLevel(1536f, 2048f, 2f, 2f, "_ipad_retina");

        // iPhone 6 Plus Params
        fp.AddResolutionLevel(750f, 1334f, 2.35f, 2f, "_iphone5");

         // iPhone 5 Params
        fp.AddResolutionLevel(640f, 1136f, 2f, 2f, "_iphone5");

        // iPhone 4 Params
        fp.AddResolutionLevel(640f, 960, 1.69f, 2f, "_iphone5");
        // Centers the coordinate origin, so (0,0) is mid-screen; the bar offsets and the
        // fiddle-screen button positions are measured from there.
        fp.origin = new Vector2(0.5f, 0.5f);

        // Init picks the resolution level and sets Futile.resourceSuffix, so every suffix check
        // below must come after it.
        Futile.instance.Init(fp);

        // turn off RX
        Futile.instance.shouldTrackNodesInRXProfiler = false;

        // Load the wood for the menu backgrounds and preload it
        Futile.atlasManager.LoadImage("Atlases/wood");

        //load atlases
        Futile.atlasManager.LoadAtlases("Atlases/atlas_start");
        Futile.atlasManager.LoadAtlas("Atlases/atlas_popups", false);
        Futile.atlasManager.LoadAtlas("Atlases/font_atlas", true);

        //load in animation sets
        if(Futile.resourceSuffix == "_ipad") {
          // On "_ipad", weapons load at full scale and effects and beaver at half scale with an
          // extra layer multiplier of 0.5. Every other suffix, including "_ipad_retina", loads all
          // three at 0.5 with no multiplier.
          AnimationManager.loadAnimationSet("Animation/dtd_weapons", 1f, true);
          AnimationManager.loadAnimationSet("Animation/dtd_effects", 0.5f, true).SetExtraLayerMultiplier(0.5f);
          AnimationManager.loadAnimationSet("Animation/dtd_beaver", 0.5f, true).SetExtraLayerMultiplier(0.5f);
        } else {
          AnimationManager.loadAnimationSet("Animation/dtd_weapons", 0.5f, true);
          AnimationManager.loadAnimationSet("Animation/dtd_effects", 0.5f, true);
          AnimationManager.loadAnimationSet("Animation/dtd_beaver", 0.5f, true);
        }


        //load fonts
        MetaContainer.loadFont("KTF-Roadbrush", 120, "ktf_roadbrush", "Atlases/ktf_roadbrush", 0, 0);
        MetaContainer.loadFont("TrebuchetMS-Bold", 64, "trebuchet_64", "Atlases/trebuchet_64", 0, 0);
        // "woodbadge" and "BarutaBlack" reuse the roadbrush atlas and font, so labels using those
        // names render in that font.
        MetaContainer.loadFont("woodbadge", 120, "ktf_roadbrush", "Atlases/ktf_roadbrush", 0, 0);
        MetaContainer.loadFont("BarutaBlack", 120, "ktf_roadbrush", "Atlases/ktf_roadbrush", 0, 0);

        // The screen and animation managers are initialized after the fonts and before the UI
        // animation set, the models and the screens that follow.
        ScreenManager.init(this, "modal");
        AnimationManager.init(this);

        // UI animations load at 0.5 for both iPad suffixes and at 1 for all "_iphone5" levels.
        if(Futile.resourceSuffix == "_ipad") {
          AnimationManager.loadAnimationSet("Animation/dtd_ui", 0.5f, false);
        } else if(Futile.resourceSuffix == "_ipad_retina") {
          AnimationManager.loadAnimationSet("Animation/dtd_ui", 0.5f, false);
        } else {
          AnimationManager.loadAnimationSet("Animation/dtd_ui", 1f, false);
        }

        //initialize models
        BaseModel<CreepModel>.LoadFromData("creeps");
        // Each model type loads from its own named data set, all before the player is loaded
        // below.
        BaseModel<GunModel>.LoadFromData("turrets");
        BaseModel<LevelModel>.LoadFromData("levels");
        BaseModel<WaveFrameModel>.LoadFromData("waves");
        BaseModel<PlayerLevelModel>.LoadFromData("playerLevels");
        BaseModel<ChallengeModel>.LoadFromData("challenges");
        BaseModel<BoostModel>.LoadFromData("boosts");
        BaseModel<TutorialModel>.LoadFromData("tutorials");
        BaseModel<LevelChallengeModel>.LoadFromData("level_challenges");

        //load player!
        Player.LoadPlayer();
        // The timers coroutine runs on this behaviour, so it ends if the behaviour is destroyed or
        // its object deactivated.
        StartCoroutine(Player.TimersCoroutine());

        //deactivate first
        ChallengeModel.DeactivateChallenge();

        //init screens!
        DtDScreenManager.initSecondStage();

        //load first screen!
        DtDScreenManager.FirstLoadSplashScreen();

        //Load fullscreen sprites to go over the letterbox.
        FSprite blackLeft = new FSprite("modal");
        blackLeft.color = Color.black;

        FSprite blackRight = new FSprite("modal");
        blackRight.color = Color.black;

        blackLeft.scaleY = 100;
        blackRight.scaleY = 100;

        blackLeft.scaleX = 6f;
        blackRight.scaleX = 6f;

        // blackLeft covers everything to the left of the visible width and blackRight everything
        // to the right. Each "modal" sprite is stretched 6x wide and 100x tall.
        blackLeft.anchorX = 1;
        blackRight.anchorX = 0;

        // Visible width is height times aspect. For example, height 1024 and aspect 0.75 give 768,
        // which puts blackLeft's right edge at -384 and blackRight's left edge at 384, just
        // outside the visible area.
        float width = (Futile.screen.height * Futile.screen.aspect);
        blackLeft.x = -width/2;
        blackRight.x = width/2;

        blackBarStage = new FStage("BlackBarStage");

        // The doors go in before the bars, so the bars draw above them.
        DtDScreenManager.TransitionDoors.AddDoorsToStage(blackBarStage);

        blackBarStage.AddChild(blackLeft);
        blackBarStage.AddChild(blackRight);

        // Touch is off for this top stage so the bars and doors do not take input meant for the
        // stages beneath.
        blackBarStage.DisableMultiTouch();
        blackBarStage.DisableSingleTouch();

        // Added last, this stage draws over every stage added before it.
        Futile.AddStage(blackBarStage);

        DamMusic.PlayMusic("Menu");

        //Chartboost launch methods
        ChartboostSDK.Chartboost.cacheInterstitial(ChartboostSDK.CBLocation.Default);
        Player.AddNotificationForDailyChallenge();

        // initialize unity ads
        if(Advertisement.isSupported) {
          // Ads start only where supported: iOS gets its own game ID, and every other supported
          // platform gets the Android ID.
          Advertisement.allowPrecache = true;

          if(Application.platform == RuntimePlatform.IPhonePlayer) {
            Advertisement.Initialize("UNITY_ADS_IOS_GAME_ID");
          }else{
            Advertisement.Initialize("UNITY_ADS_ANDROID_GAME_ID");
          }
        }
        else{
          UnityEngine.Debug.Log("[UnityAds] Platform not supported");
        }
    }

    //Anything that has to be done when our app focus changes like when the app is switched out (Suspend) or returned to (Resume)
    public void OnApplicationPause(bool pause)
    {
        if(pause)
        {
        //Do something on suspend.
          Debug.Log("SUSPEND");
          // Opens the pause menu only while a level screen with a live container is showing, and
          // skips it when the time scale is already 0.
          if(LevelScreen.currentLevelScreen != null &&
             LevelScreen.currentLevelScreen.container != null && Time.timeScale != 0)
          {
            Popup.create(PopupType.PauseMenu, LevelScreen.currentLevelScreen); }
            // Saves on every suspend, whether or not a pause menu opened, so preferences persist
            // if the app is closed in the background.
            PlayerPrefs.Save();
        }
        else
        {
          Debug.Log("RESUME");
          StartCoroutine(ServerInteractions.HandleLaunchArguments());
        }
    }


    /// <summary>
    /// Show each tint channel as a percentage; ChangeChannel and the saved swatches rewrite them.
    /// </summary>
    FLabel labelR, labelG, labelB, labelA;

    /// <summary>
    /// Gradient sprite tinted with the current color; the channels start at 1 (white, opaque) and
    /// stay clamped to 0..1.
    /// </summary>
    FSprite tint;
    float tintR = 1f;
    float tintG = 1f;
    float tintB = 1f;
    float tintA = 1f;
    /// <summary>
    /// Step factor: 1 gives 1% steps and 10 gives 10% steps; the 1x/10x button flips it.
    /// </summary>
    float multiplier = 1f;
    /// <summary>
    /// Number for the next saved swatch; the swatch is labeled "sv" plus this number and sits that
    /// many button heights below the top.
    /// </summary>
    int saveY = 1;

    /// <summary>
    /// The incoming button is never read; the parameter is reused for each button built here. Label
    /// texts must match ChangeChannel's cases exactly, since that is how it tells the buttons
    /// apart.
    /// </summary>
    public void LoadColorFiddleScreen(FButton button) {
      GameScreen screen = new GameScreen("entry");
      screen.RemoveAllChildren();
      // Reset so swatches on this new screen start at the top; the tint channels and the
      // multiplier keep their values.
      saveY = 1;
      FSprite fox = new FSprite("tinting_fox_base");
      screen.AddChild(fox);

      tint = new FSprite("tinting_fox_gradient");
      screen.AddChild(tint);

      button = new FButton("btn_store_up", "btn_store_down");
      button.AddLabel("woodbadge", "R+", Color.black);
      button.SignalRelease += ChangeChannel;
      button.x = -90;
      button.y = -150f;
      screen.AddChild(button);

      button = new FButton("btn_store_up", "btn_store_down");
      button.AddLabel("woodbadge", "R-", Color.black);
      button.SignalRelease += ChangeChannel;
      button.x = -90;
      button.y = -200f;
      screen.AddChild(button);

      button = new FButton("btn_store_up", "btn_store_down");
      button.AddLabel("woodbadge", "G+", Color.black);
      button.SignalRelease += ChangeChannel;
      button.x = -30;
      button.y = -150f;
      screen.AddChild(button);

      button = new FButton("btn_store_up", "btn_store_down");
      button.AddLabel("woodbadge", "G-", Color.black);
      button.SignalRelease += ChangeChannel;
      button.x = -30;
      button.y = -200f;
      screen.AddChild(button);

      button = new FButton("btn_store_up", "btn_store_down");
      button.AddLabel("woodbadge", "B+", Color.black);
      button.SignalRelease += ChangeChannel;
      button.x = 30;
      button.y = -150f;
      screen.AddChild(button);

      button = new FButton("btn_store_up", "btn_store_down");
      button.AddLabel("woodbadge", "B-", Color.black);
      button.SignalRelease += ChangeChannel;
      button.x = 30;
      button.y = -200f;
      screen.AddChild(button);

      button = new FButton("btn_store_up", "btn_store_down");
      button.AddLabel("woodbadge", "A+", Color.black);
      button.SignalRelease += ChangeChannel;
      button.x = 90;
      button.y = -150f;
      screen.AddChild(button);

      button = new FButton("btn_store_up", "btn_store_down");
      button.AddLabel("woodbadge", "A-", Color.black);
      button.SignalRelease += ChangeChannel;
      button.x = 90;
      button.y = -200f;
      screen.AddChild(button);

      button = new FButton("btn_back_up", "btn_back_down");
      button.SignalRelease += DtDScreenManager.HandleLoadMapScreen;
      // Sits one button width in from the left edge and one height down from the top; the 1x/10x
      // and Save buttons stack two and three heights down.
      button.x = button.sprite.width - Futile.screen.widescreenHalfWidth;
      button.y = Futile.screen.widescreenHalfHeight - button.sprite.height;
      screen.AddChild(button);


      button = new FButton("btn_store_up", "btn_store_down");
      button.AddLabel("woodbadge", "1x", Color.black);
      button.SignalRelease += delegate(FButton b) {
        multiplier = (multiplier == 1f) ? 10f : 1f;
        b.label.text = ""+((int)multiplier)+"x";
      };
      button.x = button.sprite.width - Futile.screen.widescreenHalfWidth;
      button.y = Futile.screen.widescreenHalfHeight - 2*button.sprite.height;
      screen.AddChild(button);


      button = new FButton("btn_store_up", "btn_store_down");
      button.AddLabel("woodbadge", "Save", Color.black);
      button.SignalRelease += ChangeChannel;
      button.x = button.sprite.width - Futile.screen.widescreenHalfWidth;
      button.y = Futile.screen.widescreenHalfHeight - 3*button.sprite.height;
      screen.AddChild(button);



      labelR = new FLabel("woodbadge", "R100%");
      labelR.x = -90;
      labelR.y = -110;
      labelR.scale = 0.5f;
      screen.AddChild(labelR);


      labelG = new FLabel("woodbadge", "G100%");
      labelG.x = -30;
      labelG.y = -110;
      labelG.scale = 0.5f;
      screen.AddChild(labelG);


      labelB = new FLabel("woodbadge", "B100%");
      labelB.x = 30;
      labelB.y = -110;
      labelB.scale = 0.5f;
      screen.AddChild(labelB);


      labelA = new FLabel("woodbadge", "A100%");
      labelA.x = 90;
      labelA.y = -110;
      labelA.scale = 0.5f;
      screen.AddChild(labelA);

      ScreenManager.transitionScreen(screen, ScreenSourceDirection.Instant);
    }


    /// <summary>
    /// Dispatches on the pressed button's label text. Each step is 0.01 times the multiplier,
    /// clamped to 0..1; for example, R at 1.0 with "R-" at 10x becomes 0.9 and shows "R90%".
    /// </summary>
    void ChangeChannel(FButton button) {
      switch(button.label.text) {
        case "R+":
          tintR = Mathf.Clamp(tintR + (0.01f*multiplier), 0f, 1f);
          labelR.text = "R"+Mathf.RoundToInt(100*tintR)+"%";
          break;
        case "R-":
          tintR = Mathf.Clamp(tintR - (0.01f*multiplier), 0f, 1f);
          labelR.text = "R"+Mathf.RoundToInt(100*tintR)+"%";
          break;
        case "G+":
          tintG = Mathf.Clamp(tintG + (0.01f*multiplier), 0f, 1f);
          labelG.text = "G"+Mathf.RoundToInt(100*tintG)+"%";
          break;
        case "G-":
          tintG = Mathf.Clamp(tintG - (0.01f*multiplier), 0f, 1f);
          labelG.text = "G"+Mathf.RoundToInt(100*tintG)+"%";
          break;
        case "B+":
          tintB = Mathf.Clamp(tintB + (0.01f*multiplier), 0f, 1f);
          labelB.text = "B"+Mathf.RoundToInt(100*tintB)+"%";
          break;
        case "B-":
          tintB = Mathf.Clamp(tintB - (0.01f*multiplier), 0f, 1f);
          labelB.text = "B"+Mathf.RoundToInt(100*tintB)+"%";
          break;
        case "A+":
          tintA = Mathf.Clamp(tintA + (0.01f*multiplier), 0f, 1f);
          labelA.text = "A"+Mathf.RoundToInt(100*tintA)+"%";
          break;
        case "A-":
          tintA = Mathf.Clamp(tintA - (0.01f*multiplier), 0f, 1f);
          labelA.text = "A"+Mathf.RoundToInt(100*tintA)+"%";
          break;
        case "Save":
          // Save creates a swatch filled with the current color. val is a fresh local each time,
          // so each swatch's press handler keeps its own color.
          FButton newButton = new FButton("btn_store_up", "btn_store_down");
          Color val = new Color(tintR, tintG, tintB, tintA);
          newButton.AddLabel("woodbadge", "sv"+(saveY), Color.black);
          newButton.sprite.shader = FShader.SolidColored;
          newButton.SetColors(val, val);
          newButton.SignalPress += delegate(FButton bb) {
            // Pressing a swatch restores its color to the tint and to all four channels, so later
            // steps continue from it.
            tint.color = val;

            tintR = val.r;
            tintG = val.g;
            tintB = val.b;
            tintA = val.a;

            labelR.text = "R"+Mathf.RoundToInt(100*tintR)+"%";
            labelG.text = "G"+Mathf.RoundToInt(100*tintG)+"%";
            labelB.text = "B"+Mathf.RoundToInt(100*tintB)+"%";
            labelA.text = "A"+Mathf.RoundToInt(100*tintA)+"%";
          };
          newButton.x = Futile.screen.widescreenHalfWidth-newButton.sprite.width;
          // Swatches stack down the right edge: sv1 one height below the top, sv2 two, and so on;
          // saveY increments after use.
          newButton.y = Futile.screen.widescreenHalfHeight-newButton.sprite.height*(saveY++);
          button.container.AddChild(newButton);
          break;
      }
      // Applied after every press; for a label that matches no case, the unchanged channels are
      // simply reapplied.
      tint.color = new Color(tintR, tintG, tintB, tintA);
    }


    void Update()
    {
      // Notifications are polled once per frame.
      ServerInteractions.CheckNotifications();
    }
}
