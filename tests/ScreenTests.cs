using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The screen layer: MetaContainer built from the shipped layouts, ScreenManager's lifecycle and popup binding,
	/// and the exit guides, through the game's own screen code. ScreenManager, AnimationManager and PlayerLoop are
	/// static, so these run one at a time with the other game tests.
	/// </summary>
	[Collection("Game")]
	public class ScreenTests
	{
		class ScreenHost : MonoBehaviour
		{
		}

		class OwnerScreen : GameScreen
		{
			public List<GameScreen> closed = new List<GameScreen>();

			public override void popupClosed(GameScreen popup)
			{
				closed.Add(popup);
			}
		}

		static ScreenHost host;

		static void Start()
		{
			Time.timeScale = 1f;
			GameDriver.InitFutile();
			if (host == null) {
				host = new GameObject("screen host").AddComponent<ScreenHost>();
			}
			ScreenManager.init(host, "modal");
		}

		// The screens' guide movies: the animation runtime playing, with the UI set loaded.
		static void PlayGuides()
		{
			if (!AnimationManager.isPlaying()) {
				AnimationManager.init(host);
			}
			AnimationManager.loadAnimationSet("Animation/dtd_ui", 1f, false);
		}

		static List<string> Record(GameScreen screen, string name)
		{
			List<string> log = new List<string>();
			screen.onWillShow += s => log.Add(name + " willShow");
			screen.onDidShow += s => log.Add(name + " didShow");
			screen.onWillHide += s => log.Add(name + " willHide");
			screen.onDidHide += s => log.Add(name + " didHide");
			return log;
		}

		[Fact]
		public void GenericPopupFindsEveryElementItLooksUpEachNamedInItsData()
		{
			Start();
			// CreateGenericPopup looks up some twenty buttons, labels, images and containers of the "generic" layout.
			GenericPopup popup = GenericPopup.CreateGenericPopup(GenericPopup.Type.Confirm);

			Assert.Same(popup.buttons["confirm_okay"], popup.okayButton);
			Assert.Equal("confirm_okay", popup.okayButton.data);
			Assert.Equal("confirm_cancel", popup.cancelButton.data);
			Assert.Same(popup, popup.okayButton.container);
			Assert.Equal(popup.positions["confirm_okay"], popup.okayButton.GetPosition());
			// A node inside a container keeps its own place; positions holds it relative to the screen.
			FButton daily = popup.buttons["daily_okay"];
			Assert.Same(popup.containers["daily"], daily.container);
			Assert.Equal(popup.containers["daily"].GetPosition() + daily.GetPosition(), popup.positions["daily_okay"]);

			List<KeyValuePair<string, FNode>> nodes = new List<KeyValuePair<string, FNode>>();
			foreach (var pair in popup.images) nodes.Add(new KeyValuePair<string, FNode>(pair.Key, pair.Value));
			foreach (var pair in popup.buttons) nodes.Add(new KeyValuePair<string, FNode>(pair.Key, pair.Value));
			foreach (var pair in popup.labels) nodes.Add(new KeyValuePair<string, FNode>(pair.Key, pair.Value));
			foreach (var pair in popup.containers) nodes.Add(new KeyValuePair<string, FNode>(pair.Key, pair.Value));
			Assert.True(nodes.Count >= 20);
			foreach (var pair in nodes) {
				Assert.Equal(pair.Key, pair.Value.data);
				Assert.True(popup.positions.ContainsKey(pair.Key), pair.Key);
			}
		}

		[Fact]
		public void AConfinedPopupGivesUpItsTouchContextOnce()
		{
			Start();
			GenericPopup popup = GenericPopup.CreateGenericPopup(GenericPopup.Type.Confirm).ConfineTouchToPopup();
			Futile.stage.AddChild(popup);
			FButton other = new FButton("modal");
			try {
				Vector2 okay = popup.positions["confirm_okay"];
				PlayerLoop.Tap(Program.StageToPixel(okay.x, okay.y));
				// A screen's own context after the popup's: freeing the popup again leaves it.
				Futile.touchManager.AddTouchableContext(other);
				popup.FreeTouchFromPopup();
				Assert.True(Futile.touchManager.IsInTouchableContext(other));
				Assert.False(Futile.touchManager.IsInTouchableContext(popup.okayButton));
			} finally {
				Futile.touchManager.RemoveAllTouchableContexts();
				popup.RemoveFromContainer();
			}
		}

		[Fact]
		public void ToggleGetsAButtonForEveryStateItsScreenSets()
		{
			Start();
			// TurretPopup puts each turret toggle in off, on, locked and out, and reads its buttons.
			GameScreen screen = new GameScreen("buyWeapon");

			Assert.Equal(6, screen.toggles.Count);
			foreach (KeyValuePair<string, FToggle> pair in screen.toggles) {
				Assert.Equal(pair.Key, pair.Value.data);
				Assert.Equal("off", pair.Value.state);
				foreach (string state in new[] { "off", "on", "locked", "out" }) {
					Assert.Equal(pair.Key + "_" + state, pair.Value.buttons[state].data);
				}
			}
		}

		[Fact]
		public void HidingAScreenHidesItsBoundPopupsAndTellsTheScreen()
		{
			Start();
			OwnerScreen owner = new OwnerScreen();
			GameScreen first = new GameScreen();
			GameScreen second = new GameScreen();
			List<string> ownerLog = Record(owner, "owner");
			List<string> secondLog = Record(second, "second");

			ScreenManager.transitionScreen(owner, ScreenSourceDirection.Instant);
			ScreenManager.showScreen(first, ScreenSourceDirection.Instant, true);
			ScreenManager.showScreen(second, ScreenSourceDirection.Instant, true);
			Assert.Equal(new[] { "owner willShow", "owner didShow" }, ownerLog);
			Assert.Equal(new[] { "second willShow", "second didShow" }, secondLog);
			Assert.Same(Futile.stage, second.container);

			// Hiding a popup itself unbinds it and tells its screen, which stays.
			ScreenManager.hideScreen(first, ScreenSourceDirection.Instant);
			Assert.Null(first.container);
			Assert.Equal(new GameScreen[] { first }, owner.closed);
			Assert.Same(Futile.stage, owner.container);

			// Hiding the screen hides the popup still bound to it.
			ScreenManager.hideScreen(owner, ScreenSourceDirection.Instant);
			Assert.Null(owner.container);
			Assert.Null(second.container);
			Assert.Equal(new GameScreen[] { first, second }, owner.closed);
			Assert.Equal("owner didHide", ownerLog[ownerLog.Count - 1]);
			Assert.Equal("second didHide", secondLog[secondLog.Count - 1]);

			// A screen that is not showing is left alone.
			int logged = secondLog.Count;
			ScreenManager.hideScreen(second, ScreenSourceDirection.Instant);
			Assert.Equal(logged, secondLog.Count);
			Assert.Equal(2, owner.closed.Count);
		}

		[Fact]
		public void TransitionReplacesTheScreenAndWaitForDoorsHoldsDidShowUntilTheDoorsOpen()
		{
			Start();
			GameScreen old = new GameScreen();
			GameScreen next = new GameScreen();
			ScreenManager.transitionScreen(old, ScreenSourceDirection.Instant);
			List<string> log = Record(old, "old");
			List<string> nextLog = Record(next, "next");
			next.onWillShow += s => log.Add("next willShow");
			next.onDidShow += s => log.Add("next didShow");
			DtDScreenManager.signalDoorTransitionComplete = null;

			ScreenManager.transitionScreen(next, ScreenSourceDirection.WaitForDoors);

			Assert.Equal(new[] { "old willHide", "next willShow", "old didHide" }, log);
			Assert.Null(old.container);
			Assert.Same(Futile.stage, next.container);

			// DtDScreenManager fires the signal once the doors have opened.
			DtDScreenManager.signalDoorTransitionComplete();
			Assert.Equal("next didShow", log[log.Count - 1]);
			Assert.Equal(new[] { "next willShow", "next didShow" }, nextLog);
			DtDScreenManager.signalDoorTransitionComplete = null;
			ScreenManager.hideScreen(next, ScreenSourceDirection.Instant);
		}

		[Fact]
		public void ExitAndCallsBackOnceTheExitGuideHasPlayed()
		{
			Start();
			PlayGuides();
			// As HeartPopup does: its exit guide moves the layout's "main" box, then the popup hides itself.
			GameScreen popup = new GameScreen("moreHearts");
			popup.AddAnimationGuide("exit", "moreHearts_intro", "position", "out");
			ScreenManager.showScreen(popup, ScreenSourceDirection.Instant, true);
			int calls = 0;

			popup.ExitAnd(delegate() {
				calls++;
				ScreenManager.hideScreen(popup, ScreenSourceDirection.Instant);
			});
			Assert.Equal(0, calls);
			PlayerLoop.paced = true;
			try {
				PlayerLoop.Wait(0.2f);
				Assert.Equal(0, calls);
				Assert.Same(Futile.stage, popup.container);
				// "out" is 15 frames at 30 a second, on the wall clock.
				PlayerLoop.Wait(1f);
			} finally {
				PlayerLoop.paced = false;
			}

			Assert.Equal(1, calls);
			Assert.Null(popup.container);
			Assert.True(Mathf.Abs(popup.containers["main"].y) > Futile.screen.halfHeight);
		}

		[Fact]
		public void ProgressBarTakesThePlaceOfItsLayoutImage()
		{
			Start();
			// The doors' loading bar is a wipe bar; the HUD's XP bar is filled by its scaleX from its left edge.
			DtDScreenManager.TransitionDoors doors = new DtDScreenManager.TransitionDoors();
			FWipeSprite bar = doors.progressBar;
			Assert.NotNull(bar);
			Assert.Same(bar, doors.progress["progress"]);
			Assert.Same(bar, doors.images["transition_loading_bar"]);
			Assert.Equal("transition_loading_bar", bar.data);
			Assert.Same(doors, bar.container);
			Assert.Equal(doors.positions["transition_loading_bar"], bar.GetPosition());

			MetaContainer hud = new MetaContainer("persistentUI", false);
			FSprite image = hud.images["map_xpBar"];
			FSprite xp = hud.AddProgressBar("xp", "map_xpBar", false);
			Assert.False(xp is FWipeSprite);
			Assert.Equal(0f, xp.anchorX);
			Assert.Null(image.container);
			Assert.Same(hud.containers["hud"], xp.container);
			Assert.Equal(image.GetPosition(), xp.GetPosition());

			// A screen's intro guide puts a bar outside the boxes it moves at the layout image's left edge, each time it shows.
			PlayGuides();
			GameScreen screen = new GameScreen("transitionDoors");
			FSprite loading = screen.AddProgressBar("loading", "transition_loading_bar", false);
			screen.AddAnimationGuide("intro", "moreHearts_intro", "position", "in");
			for (int i = 0; i < 2; i++) {
				ScreenManager.showScreen(screen, ScreenSourceDirection.Instant);
				Assert.Equal(screen.positions["transition_loading_bar"].x - loading.width / 2f, loading.x);
				ScreenManager.hideScreen(screen, ScreenSourceDirection.Instant);
			}
		}

		[Fact]
		public void ReplacedMetadataBuildsScreensUntilPutBack()
		{
			Start();
			string patch = "{\"w\":100,\"h\":50,\"c\":[{\"k\":\"lbl\",\"n\":\"note\",\"tx\":\"patched\",\"x\":5}]}";
			string shipped = MetaContainer.ReplaceMetadata("entry", patch);
			try {
				Assert.Equal(MetaContainer.LoadMetadataFromFile("Layouts/entry"), shipped);
				MetaContainer patched = new MetaContainer("entry", false);
				Assert.Equal("patched", patched.labels["note"].text);
				Assert.Equal(100f, patched.rootWidth);
				Assert.Equal(new Vector2(5, 0), patched.positions["note"]);
			} finally {
				// FPatch.Unload hands back the text ReplaceMetadata returned.
				Assert.Equal(patch, MetaContainer.ReplaceMetadata("entry", shipped));
			}
			Assert.Empty(new MetaContainer("entry", false).labels);
			Assert.Null(MetaContainer.LoadMetadataFromFile("Layouts/no_such_layout"));
		}
	}
}
