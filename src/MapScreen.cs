using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The map's scroller. A drag moves it only while it is enabled; PersistentUI turns it off while its
/// sign-in notice is up.
/// </summary>
public class MapScroller : RXScroller {
	public bool isEnabled = true;

	public MapScroller(float basePos, float boundsMin, float boundsMax) : base(basePos, boundsMin, boundsMax) {}
}

/// <summary>
/// The world map: a button for each level of the map with its stars, the HUD, and the buttons to the
/// upgrades, the bestiary, the settings, the daily challenge and back to the splash. The levels scroll
/// up and down by drag when they don't fit the window.
/// </summary>
public class MapScreen : GameScreen, FMultiTouchableInterface {

	public delegate void StarCountHandler(string key, int starCount);
	// A level's name and its stars, for each level the player has stars on, when the map is built.
	public static StarCountHandler OnStarCountCompleted;
	// A zone's name (forest, plains, mountain) and the stars earned in it, at most 3 a level.
	public static StarCountHandler OnStarCountCompletedForZones;

	// Set when a new level opens; the next map pops its button in.
	public static bool celebrateNewLevel;

	private static readonly string[] ZONES = { "forest", "plains", "mountain" };

	public MapScroller scroller;

	private FContainer levels;
	private Rect window;
	// The nodes of the map that are shown; those scrolled out of the window are hidden.
	private List<FNode> mapNodes = new List<FNode>();
	// The last level that is open, the one to play next.
	private string newest;
	private PersistentUI hud;
	private bool wasDragging;
	private float touchDownY;

	public MapScreen() : base("map") {
		levels = containers["levels"];
		window = placeholders["levelsWindow"];

		// With the coming-soon banner the map ends at plains_10 (Player.MapUnlockLevel stops at 19).
		bool comingSoon = DtDConfig.ShowComingSoonBanner;
		int count = comingSoon ? 20 : LevelModel.NAMES.Length;
		int unlocked = Player.instance.MapUnlockLevel;
		Dictionary<string, int> zoneStars = new Dictionary<string, int>();

		foreach (string zone in ZONES) mapNodes.Add(images["map_" + zone]);
		images["map_comingSoon"].isVisible = comingSoon;
		if (comingSoon) mapNodes.Add(images["map_comingSoon"]);

		for (int i = 0; i < LevelModel.NAMES.Length; i++) {
			string name = LevelModel.NAMES[i];
			FButton button = buttons[name];
			FLabel label = labels[name + "_stars"];
			if (i >= count) {
				button.isVisible = false;
				label.isVisible = false;
				continue;
			}
			// Levels up to the one after the last beaten (level_unlock) are open.
			bool locked = i > unlocked;
			int stars = Player.instance.GetStars(name);
			label.text = locked ? "locked" : StarText(stars);
			button.clickSoundName = locked ? "locked" : "button_tap";
			button.SignalRelease += OpenLevel;
			mapNodes.Add(button);
			mapNodes.Add(label);
			if (!locked) newest = name;

			string zone = name.Substring(0, name.IndexOf('_'));
			zoneStars[zone] = (zoneStars.ContainsKey(zone) ? zoneStars[zone] : 0) + Mathf.Clamp(stars, 0, 3);
			if (stars > 0 && OnStarCountCompleted != null) OnStarCountCompleted(name, stars);
		}
		foreach (KeyValuePair<string, int> zone in zoneStars) {
			if (zone.Value > 0 && OnStarCountCompletedForZones != null) OnStarCountCompletedForZones(zone.Key, zone.Value);
		}

		// levels.y runs from hi (the top of the map at the window's top) to lo (its bottom at the bottom);
		// a map that fits stays put in the middle.
		float minY = float.MaxValue;
		float maxY = float.MinValue;
		foreach (FNode node in mapNodes) {
			minY = Mathf.Min(minY, node.y);
			maxY = Mathf.Max(maxY, node.y);
		}
		float lo = window.yMin - minY;
		float hi = window.yMax - maxY;
		if (lo <= hi) lo = hi = (lo + hi) / 2;
		levels.y = Mathf.Clamp(window.center.y - buttons[newest].y, hi, lo);
		scroller = new MapScroller(-levels.y, -lo, -hi);
		Clip();

		buttons["map_back"].SignalRelease += DtDScreenManager.LoadSplashScreen;
		buttons["map_settings"].SignalRelease += delegate(FButton button) {
			DtDScreenManager.ShowSettingsScreen();
		};
		buttons["map_bestiary"].SignalRelease += delegate(FButton button) {
			DtDScreenManager.LoadBestiaryScreen();
		};
		buttons["map_upgrade"].SignalRelease += delegate(FButton button) {
			Player.instance.ClearUpgradeNotification();
			DtDScreenManager.LoadUpgradeScreen();
		};
		buttons["map_dailyChallenge"].SignalRelease += showDailyChallenge;
		foreach (string key in new string[] { "map_back", "map_settings", "map_bestiary", "map_upgrade", "map_dailyChallenge" }) {
			buttons[key].clickSoundName = "button_tap";
		}
		images["map_upgrade_alert"].isVisible = Player.instance.HasUpgradeNotification();
		labels["daily_time"].text = TimeText(Player.SecondsUntilSeedChange());

		hud = new PersistentUI(this);
		AddChild(hud);
	}

	// "*" a star, 3 at most; a heroic (4) or master (5) win is named after them.
	private static string StarText(int stars) {
		return new string('*', Mathf.Clamp(stars, 0, 3)) + (stars >= 5 ? " master" : stars == 4 ? " heroic" : string.Empty);
	}

	// Seconds as h:mm:ss.
	private static string TimeText(int seconds) {
		return (seconds / 3600) + ":" + (seconds / 60 % 60).ToString("D2") + ":" + (seconds % 60).ToString("D2");
	}

	private void OpenLevel(FButton button) {
		// A drag that ends on a level doesn't open it, nor does a tap on a locked level.
		string name = (string)button.data;
		if (wasDragging || Array.IndexOf(LevelModel.NAMES, name) > Player.instance.MapUnlockLevel) return;
		DtDScreenManager.LoadPreviewScreen(name);
	}

	/// <summary>
	/// Opens the preview of today's daily challenge. The first time, an alert tells the player what it is.
	/// </summary>
	public void showDailyChallenge(FButton button) {
		// GetDailyChallenge picks by the last shown seed, so today's is written first.
		DataManager.SetInt("last_shown_challenge_seed", Player.GetDailySeed());
		LevelChallengeModel challenge = LevelChallengeModel.GetDailyChallenge();
		if (Player.instance.HasShownChallengeAlert()) {
			DtDScreenManager.LoadPreviewScreen(challenge.level, ScreenSourceDirection.WaitForDoors, challenge);
			return;
		}
		PlayerPrefs.SetInt(Player.instance.ChallengeAlertKey(), 1);
		GenericPopup popup = GenericPopup.CreateGenericPopup(GenericPopup.Type.Alert)
			.SetHeader("Daily Challenge!")
			.SetMessage("A new challenge every day.", "Beat it for bonus gems!")
			.ConfineTouchToPopup();
		popup.AddModal();
		popup.okayButton.SignalRelease += delegate(FButton okay) {
			ScreenManager.hideScreen(popup, ScreenSourceDirection.Instant);
			DtDScreenManager.LoadPreviewScreen(challenge.level, ScreenSourceDirection.WaitForDoors, challenge);
		};
		popup.cancelButton.SignalRelease += delegate(FButton cancel) {
			ScreenManager.hideScreen(popup, ScreenSourceDirection.Instant);
		};
		ScreenManager.showScreen(popup, ScreenSourceDirection.Instant, true);
	}

	public override void didShow() {
		base.didShow();
		if (celebrateNewLevel) {
			celebrateNewLevel = false;
			FButton button = buttons[newest];
			float scale = button.scale;
			button.scale = 0;
			Go.to(button, 0.5f, new TweenConfig().floatProp("scale", scale).setEaseType(EaseType.BackOut));
		}
		ScreenManager.coroutineHandler.StartCoroutine(ShowTutorial());
	}

	private IEnumerator ShowTutorial() {
		yield return new WaitForSeconds(1.0f);
		// Only while the map is still up.
		if (stage != null) {
			TutorialManager.Show("map", new object[] { buttons[newest] }, TutorialOverlay.Direction.Down);
		}
	}

	// Hides the map's nodes outside the window.
	private void Clip() {
		foreach (FNode node in mapNodes) {
			float y = levels.y + node.y;
			node.isVisible = y >= window.yMin && y <= window.yMax;
		}
	}

	private void Update() {
		if (scroller.Update()) {
			levels.y = -scroller.GetPos();
			Clip();
		}
	}

	private void OnDailyChallengeTick(int seconds) {
		labels["daily_time"].text = TimeText(seconds);
	}

	public void HandleMultiTouch(FTouch[] touches) {
		FTouch touch = touches[0];
		switch (touch.phase) {
			case TouchPhase.Began:
				wasDragging = false;
				touchDownY = touch.position.y;
				break;
			case TouchPhase.Moved:
				// A drag starts once the touch has moved 10 points, while the scroller is on.
				if (!wasDragging && scroller.isEnabled && Mathf.Abs(touch.position.y - touchDownY) > 10) {
					wasDragging = true;
					scroller.BeginDrag(touch.position.y);
				}
				if (wasDragging) scroller.UpdateDrag(touch.position.y);
				break;
			case TouchPhase.Ended:
			case TouchPhase.Canceled:
				if (wasDragging) scroller.EndDrag(touch.position.y);
				break;
		}
	}

	public override void HandleAddedToStage() {
		base.HandleAddedToStage();
		Futile.instance.SignalUpdate += Update;
		Futile.touchManager.AddMultiTouchTarget(this);
		Player.signalDailyChallengeTick += OnDailyChallengeTick;
	}

	public override void HandleRemovedFromStage() {
		base.HandleRemovedFromStage();
		Futile.instance.SignalUpdate -= Update;
		Futile.touchManager.RemoveMultiTouchTarget(this);
		Player.signalDailyChallengeTick -= OnDailyChallengeTick;
	}
}
