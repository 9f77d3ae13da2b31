using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The animation runtime on the shipped sets, advanced by AnimationManager's own coroutine as the game runs it.
	/// AnimationManager, its pools and PlayerLoop are static, so these run one at a time with the other game tests.
	/// </summary>
	[Collection("Game")]
	public class AnimationTests
	{
		class AnimationHost : MonoBehaviour
		{
		}

		static AnimationHost host;

		/// <summary>
		/// The sets VerticalDefenderGame and LevelScreen load, at the iPhone suffix, and one AnimationManager coroutine
		/// of our own (an earlier one is let run out first, so movies advance once a frame).
		/// </summary>
		static void Start()
		{
			Time.timeScale = 1f;
			GameDriver.InitFutile();
			if (host == null) {
				AnimationManager.stop();
				PlayerLoop.RunFrames(2);
				host = new GameObject("animation host").AddComponent<AnimationHost>();
				AnimationManager.init(host);
			}
			AnimationManager.loadAnimationSet("Animation/dtd_effects", 0.5f, true);
			AnimationManager.loadAnimationSet("Animation/dtd_ui", 1f, false);
			AnimationManager.loadAnimationSet("Animation/boss_bear", 0.5f, true);
		}

		[Fact]
		public void ShippedMovieFiresItsLabelsInOrderAndItsLastFrame()
		{
			Start();
			Movie attack = AnimationManager.GetAnimation("brownBear_attack");
			Assert.Equal("brownBear_attack", attack.name);
			List<string> passed = new List<string>();
			attack.labelPassed += (movie, label) => passed.Add(label);

			// 40 frames at 30 a second take 80 game frames.
			PlayerLoop.RunFrames(82);

			Assert.True(passed.Count >= 5, string.Join(",", passed));
			Assert.Equal(new[] { "swipe1", "hit1", "swipe2", "hit2", "movie.last_frame" }, passed.GetRange(0, 5));
			// A new movie loops: it goes round again after its last frame.
			Assert.True(attack.isPlaying);
			Assert.True(attack.frame < 10);
			attack.stop();
		}

		[Fact]
		public void PlayOnceThenCacheReturnsTheMovieToThePoolWhichHandsItOutReset()
		{
			Start();
			AnimationManager.FlushPools();
			FContainer effects = new FContainer();
			Movie ef = AnimationManager.GetAnimationFromPool("armorBreak");
			effects.AddChild(ef);
			ef.x = 30;
			int cached = 0;
			ef.onCache += movie => cached++;
			ef.playOnceThenCache();

			PlayerLoop.RunFrames(40);

			Assert.Equal(1, cached);
			Assert.False(ef.isPlaying);
			Assert.Null(ef.container);
			Assert.Contains(ef, AnimationManager.MoviePool["armorBreak"]);

			Movie again = AnimationManager.GetAnimationFromPool("armorBreak");
			Assert.Same(ef, again);
			Assert.Equal(0, again.frame);
			Assert.Equal(0f, again.x);
			Assert.True(again.isPlaying);
			// Handed out again it is fresh: it loops instead of caching itself a second time.
			PlayerLoop.RunFrames(40);
			Assert.True(again.isPlaying);
			Assert.Equal(1, cached);
			Assert.Empty(AnimationManager.MoviePool["armorBreak"]);
			again.stop();
		}

		[Fact]
		public void PlayAfterStopInTheSameFrameOrWhilePlayingStillAdvancesMoviesOnceAFrame()
		{
			Start();
			Movie attack = AnimationManager.GetAnimation("brownBear_attack");
			PlayerLoop.RunFrame();
			AnimationManager.stop();
			AnimationManager.play();
			AnimationManager.play();
			int frame = attack.frame;
			// 30 frames a second: 20 game frames step it 10.
			PlayerLoop.RunFrames(20);
			Assert.Equal(frame + 10, attack.frame);
			attack.stop();
		}

		[Fact]
		public void ASetLoadedAgainWithoutResolutionIndependenceIsTheSetAlreadyLoaded()
		{
			Start();
			AnimationSet ui = AnimationManager.loadAnimationSet("Animation/dtd_ui", 1f, false);
			Assert.Same(ui, AnimationManager.loadAnimationSet("Animation/dtd_ui", 1f, false));
		}

		[Fact]
		public void NameNoSetHoldsThrows()
		{
			Start();
			Assert.Throws<FutileException>(() => AnimationManager.GetAnimation("no_such_movie"));
			Assert.Null(AnimationManager.GetAnimation("dtd_effects", "no_such_movie"));
		}

		/// <summary>
		/// What GameScreenAnimation and ExitAnd rest on: a guide drives a screen's container through Layer.currentNode
		/// without taking it from its parent, advances by the wall clock while the game is paused, and playOnce(label)
		/// plays only that label's segment, firing onStop once at its end.
		/// </summary>
		[Fact]
		public void GuidePlaysItsLabelSegmentOnWallClockTimeAndStopsOnce()
		{
			Start();
			Movie guide = AnimationManager.GetAnimation("victory_intro");
			guide.isGuide = true;
			FContainer screen = new FContainer();
			FContainer header = new FContainer();
			screen.AddChild(header);
			Layer layer = guide.GetLayerByName("header");
			guide.goTo("position", true).stop(true);
			layer.currentNode = header;
			int stops = 0;
			guide.onStop += (movie, frame) => stops++;

			guide.stop(true).goTo("in", true);
			Assert.True(header.y > 300);
			Time.timeScale = 0f;
			PlayerLoop.paced = true;
			try {
				guide.playOnce("in", true);
				PlayerLoop.RunFrame();
				Assert.Contains(guide, AnimationManager.activeGuideMovies);
				Assert.DoesNotContain(guide, AnimationManager.activeMovies);
				// "in" is 15 frames at 30 a second; a second of wall clock is ample.
				PlayerLoop.Wait(1f);
			} finally {
				PlayerLoop.paced = false;
				Time.timeScale = 1f;
			}

			Assert.Equal(1, stops);
			Assert.False(guide.isPlaying);
			Assert.Equal(guide.getFrameForLabel("loop") - 1, guide.frame);
			Assert.Equal(Vector2.zero, header.GetPosition());
			Assert.Same(screen, header.container);
		}
	}
}
