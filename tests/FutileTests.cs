/*
 * Drives the game's effect scheduler, its fade extensions on nodes, the toggle group, the text
 * entry field and the health bar by running whole frames through PlayerLoop and tapping screen
 * points. Each test calls Start, which resets time, sets Futile up, clears touch contexts and
 * constraints, and puts a fresh layer on the stage. Most tests remove that layer at the end so the
 * next test sees an empty stage. The keyed-effect test cancels both of its keys before it returns.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The game's own Futile-style code (FutileEffect and its node extensions, FToggleGroup, FTextEntryField, HealthBar)
	/// on the Futile stand-in, driven by PlayerLoop frames and host taps as the game runs it.
	/// </summary>
	[Collection("Game")]
	public class FutileTests
	{
		static FContainer Start()
		{
			// Restores normal speed in case an earlier test left time paused.
			Time.timeScale = 1f;
			GameDriver.InitFutile();
			// Drops earlier touch contexts so toggles from a previous test can't take these taps.
			Futile.touchManager.RemoveAllTouchableContexts();
			Futile.touchManager.ClearTouchConstraints();
			FContainer layer = new FContainer();
			Futile.stage.AddChild(layer);
			return layer;
		}

		// A host tap on a stage point (stage points are displayScale pixels, origin at the screen centre).
		static void Tap(Vector2 stagePoint)
		{
			// Converts a stage point to host pixels: with halfWidth 160 and displayScale 2, a
			// stage x of 100 becomes (100 + 160) * 2 = 520.
			PlayerLoop.Tap(new Vector2((stagePoint.x + Futile.screen.halfWidth) * Futile.displayScale, (stagePoint.y + Futile.screen.halfHeight) * Futile.displayScale));
		}

		[Fact]
		public void ActAfterSecondsRunsOnceAfterScaledTimeAndWaitsWhilePaused()
		{
			Start();
			int calls = 0;
			FutileEffect.ActAfterSeconds(() => calls++, 0.5f);
			try {
				// The asserts need 24 frames to fall short of 0.5 s and 32 frames to reach it, so
				// each frame's step must lie between 1/64 and 1/48 s.
				PlayerLoop.RunFrames(24);
				Assert.Equal(0, calls);
				Time.timeScale = 0f;
				// At timeScale 0 these frames add no time toward the delay.
				PlayerLoop.RunFrames(60);
				Assert.Equal(0, calls);
				Time.timeScale = 1f;
				PlayerLoop.RunFrames(8);
				Assert.Equal(1, calls);
				// The action runs once, never again.
				PlayerLoop.RunFrames(60);
				Assert.Equal(1, calls);
			} finally {
				Time.timeScale = 1f;
			}
		}

		[Fact]
		public void CancelByKeyStopsOnlyThatKeysEffectsAndRegisterAsCanReplaceThem()
		{
			Start();
			object key = new object();
			object other = new object();
			int first = 0, second = 0, kept = 0;
			FutileEffect.Create(e => first++).RegisterAs(key);
			FutileEffect.Create(e => kept++).RegisterAs(other);
			PlayerLoop.RunFrames(3);
			// Passing true replaces the key's earlier effect, so first stops at 3 and only second
			// runs after this.
			FutileEffect.Create(e => second++).RegisterAs(key, true);
			PlayerLoop.RunFrames(2);
			Assert.Equal(3, first);
			Assert.Equal(2, second);

			FutileEffect.Cancel(key);
			PlayerLoop.RunFrames(2);
			Assert.Equal(2, second);
			// Cancelling one key leaves other keys alone: kept ran 3 + 2 + 2 = 7 frames.
			Assert.Equal(7, kept);
			// Stops the other effect so it doesn't keep running into later tests.
			FutileEffect.Cancel(other);
		}

		[Fact]
		public void FadeOutRemovesTheNodeUnlessAFadeInTakesOver()
		{
			FContainer layer = Start();
			FSprite gone = new FSprite("modal");
			FSprite stays = new FSprite("modal");
			layer.AddChild(gone);
			layer.AddChild(stays);

			gone.FadeOut(0.1f);
			stays.FadeOut(0.1f);
			PlayerLoop.RunFrames(3);
			// A fade-in started partway through takes over, so the pending removal of stays never
			// happens.
			stays.FadeIn(0.1f);
			PlayerLoop.RunFrames(15);

			Assert.Null(gone.container);
			Assert.Equal(layer, stays.container);
			Assert.Equal(1f, stays.alpha);
			layer.RemoveFromContainer();
		}

		// A toggle built as the layouts build them: a button per state, added as children, then finalize.
		static FToggle MakeToggle(FContainer layer, string name, float x)
		{
			FToggle toggle = new FToggle();
			foreach (string state in new[] { "on", "off" }) {
				FButton button = new FButton(name + "_" + state);
				// Each state is registered with the toggle and also added as its child; finalize
				// runs only after every state is in.
				toggle.addState(state, button);
				toggle.AddChild(button);
			}
			toggle.finalize();
			toggle.data = name;
			toggle.x = x;
			layer.AddChild(toggle);
			return toggle;
		}

		[Fact]
		public void TappedToggleOfAGroupIsTheOnlyOneOn()
		{
			FContainer layer = Start();
			List<FToggle> tabs = new List<FToggle> { MakeToggle(layer, "a", -100f), MakeToggle(layer, "b", 0f), MakeToggle(layer, "c", 100f) };
			FToggleGroup group = new FToggleGroup(tabs);
			List<FToggle> changes = new List<FToggle>();
			group.TabChanged += t => changes.Add(t);
			// A new group turns its first toggle on.
			Assert.Equal(new[] { "on", "off", "off" }, tabs.ConvertAll(t => t.state));

			Tap(new Vector2(100f, 0f));
			Assert.Equal(new[] { "off", "off", "on" }, tabs.ConvertAll(t => t.state));
			// Tapping the toggle that is already on changes nothing and raises no event, so
			// changes holds one entry.
			Tap(new Vector2(100f, 0f));
			Assert.Equal(new[] { "off", "off", "on" }, tabs.ConvertAll(t => t.state));
			Assert.Equal(new List<FToggle> { tabs[2] }, changes);

			layer.RemoveFromContainer();
		}

		[Fact]
		public void TextEntryFieldShowsTypedTextAndReportsDone()
		{
			FContainer layer = Start();
			FButton background = new FButton("email_field");
			FLabel label = new FLabel("woodbadge", "ENTER YOUR EMAIL");
			FTextEntryField field = new FTextEntryField(background, label);
			field.AddChild(background);
			field.AddChild(label);
			field.y = -150f;
			layer.AddChild(field);
			int done = 0;
			field.signalTextEntryDone = f => done++;

			Tap(new Vector2(0f, -150f));
			Assert.Equal("", field.Text);
			Input.TypeText("me@example.com");
			// Running frames lets the field take in the typed text and report done once.
			PlayerLoop.RunFrames(3);
			Assert.Equal(1, done);
			Assert.Equal("me@example.com", label.text);
			layer.RemoveFromContainer();
		}

		[Fact]
		public void HealthBarKeepsDamageAcrossANewMaximumOnItsCustomBar()
		{
			FContainer layer = Start();
			FSprite custom = new FSprite("boss_health_fg");
			custom.SetPosition(new Vector2(10f, 20f));
			layer.AddChild(custom);
			HealthBar bar = new HealthBar(100f);
			bar.healOnBaseChange = false;
			bar.UseCustomHealthBar(custom);
			// The custom sprite's place in its container goes to a wipe copy of it.
			Assert.Null(custom.container);
			FWipeSprite wipe = (FWipeSprite)layer.GetChildAt(0);
			Assert.Equal("boss_health_fg", wipe.element.name);
			Assert.Equal(new Vector2(10f, 20f), wipe.GetPosition());

			bar.Damage(30f);
			bar.ChangeBaseHealth(150f);
			Assert.Equal(120f, bar.GetHealth());
			Assert.Equal(0.8f, wipe.wipeLeftAmount, 4);
			Assert.True(bar.NeedsRepairs());
			Assert.False(bar.Damage(130f));
			Assert.False(bar.NeedsRepairs());
			layer.RemoveFromContainer();
		}
	}
}
