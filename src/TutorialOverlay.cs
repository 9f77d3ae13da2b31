/*
 * Shows a modal tutorial panel with up to three lines of text. It can point a bouncing arrow at
 * one target button, and it plays an entrance and exit animation before removing itself. Callers
 * chain Create, the setters and ConstrainTouches, then Initialize; Initialize reads everything the
 * setters stored, so the setters must come first. Initialize subscribes Update to Futile's frame
 * signal, and Update runs a small state machine that Dismiss drives into its exit phase. Dismiss
 * is reached from a target button release, a multi-touch on the overlay, WaitToKill, or the
 * full-screen catch button.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class TutorialOverlay : GameScreen, FMultiTouchableInterface {

	/// <summary>
	/// Starts with all four arrows hidden and placeholder text. The touch contexts already
	/// registered are removed and the overlay registers itself, so by default HandleMultiTouch
	/// dismisses it on a touch.
	/// </summary>
	private TutorialOverlay() : base("tutorialAssets") {
		images["tutorial_arrowUp"].isVisible = false;
		images["tutorial_arrowDown"].isVisible = false;
		images["tutorial_arrowRight"].isVisible = false;
		images["tutorial_arrowLeft"].isVisible = false;
		
		labels["line_1"].text = "Lorem ipsum dolor sit amet";
		labels["line_2"].text = "Lorem ipsum dolor sit amet";
		labels["line_3"].text = "Lorem ipsum dolor sit amet";

		Futile.touchManager.RemoveTouchableContext();
		Futile.touchManager.RemoveAllTouchableContexts();
		Futile.touchManager.AddMultiTouchTarget(this);
		Futile.touchManager.AddTouchableContext(this);
	}
	
	/// <summary>
	/// Unset lines default to a single space. Returns this so it chains with the other setters.
	/// </summary>
	public TutorialOverlay SetText(string line1, string line2 = " ", string line3 = " ") {
		labels["line_1"].text = line1;
		labels["line_2"].text = line2;
		labels["line_3"].text = line3;
		return this;
	}
	
	public static TutorialOverlay Create() {
		return new TutorialOverlay();
	}
	
	/// <summary>
	/// Set once ConstrainTouches runs. It tells Dismiss that the overlay's multi-touch registration
	/// was already removed.
	/// </summary>
	private bool hasTouchableContext = false;
	/// <summary>
	/// Replaces the overlay's own touch context and multi-touch registration with the given
	/// targets, so Dismiss has only the targets' context to remove.
	/// </summary>
	public TutorialOverlay ConstrainTouches(params object[] targets) {
		this.constraints = targets;
		
		Futile.touchManager.RemoveTouchableContext();
		Futile.touchManager.RemoveMultiTouchTarget(this);
		hasTouchableContext = true;
		// Initialize later hooks these same targets to DismissDelegate.
		Futile.touchManager.AddTouchableContext(targets);
		return this;
	}
	
	public TutorialOverlay SetAnimation(EntranceAnimation animation) {
		this.animation = animation;
		return this;
	}
	
	public TutorialOverlay SetPreferredArrow(Direction dir) {
		preferredArrow = dir;
		return this;
	}
	
	/// <summary>
	/// Runs once per Update frame in every state until the overlay finishes. Only the last action
	/// passed in is kept.
	/// </summary>
	private Action arrowAnimation = null;
	public TutorialOverlay AddArrowAnimation(Action animation) {
		arrowAnimation = animation;
		return this;
	}

	public enum Direction {
		Up,
		Down,
		Left,
		Right,
		None
	}

	/// <summary>
	/// Initialize sets None for an overlay created without targets, which skips both the panel
	/// shift and the arrow.
	/// </summary>
	public Direction preferredArrow = Direction.Down;

	public enum EntranceAnimation {
		Pop,
		Expand,
		FromAlpha,
		FromLeft,
		FromRight,
		FromTop,
		FromBottom
	}
	private EntranceAnimation animation;
	
	public TutorialOverlay Initialize() {
		// Without targets, an invisible button scaled 100 times over the panel becomes the only
		// target, so a tap over that area reaches it.
		if (constraints == null) {
			FButton button = new FButton("tutorial_arrowRight");
			button.SetColors(Color.clear, Color.clear);
			button.SetPosition(images["tutorial"].GetPosition());
			button.scaleX = 100;
			button.scaleY = 100;
			images["tutorial"].container.AddChild(button);
			
			ConstrainTouches(button);
			preferredArrow = Direction.None;
			// Real time is used, so the delay ignores Time.timeScale. Until 0.5 s have passed,
			// every effect tick calls ClearButtonDelegates on the catch button. The first tick
			// after that adds Dismiss to its release and cancels the effect.
			float startTime = Time.realtimeSinceStartup;
			FutileEffect.Create(delegate (FutileEffect effect) {
				if ( Time.realtimeSinceStartup - startTime > 0.5f ) {
					button.SignalRelease += delegate (FButton b) {
						Dismiss();
					};
					effect.Cancel();
				} else {
					button.ClearButtonDelegates();
				}
			});
		}
		
		if (constraints != null && constraints.Length > 0) {
			FButton firstButton = null;
			List<Rect> noblock = new List<Rect>();
			
			// An FButton target adds itself and an FToggle target adds each of its buttons; each
			// is hooked to DismissDelegate and its hitRect goes into noblock. firstButton is the
			// first button added, so noblock[0] is its rect, and the arrow offsets below use its
			// size.
			for (int i = 0; i < constraints.Length; i++) {
				if (constraints[i] is FButton) {
					if (firstButton == null) firstButton = (FButton)constraints[i];
					((FButton)constraints[i]).SignalRelease += DismissDelegate;
					
					noblock.Add(((FButton)constraints[i]).hitRect);
				} else if (constraints[i] is FToggle) {
					foreach (FButton button in ((FToggle)constraints[i]).buttons.Values) {
						if (firstButton == null) firstButton = button;
						button.SignalRelease += DismissDelegate;
						
						noblock.Add(button.hitRect);
					}
				} else {
					Debug.Log("constraint is nothing that we recognize");
				}
			}
			
			if (noblock.Count > 0) {
				float originalY = images["tutorial"].y;
				
				// The panel's y flips sign and grows by 5% each pass while it overlaps one of the
				// target rects (in stage space, so the overlay's own y counts), so it leaves them clear;
				// the full-screen button of an overlay without targets (no arrow) does not move it.
				// For example, y = 10 goes to -10.5, then 11.03. A y near zero is first set to 1 so
				// that the product can grow.
				while (preferredArrow != Direction.None && IntersectsOne(images["tutorial"].localRect.CloneAndOffset(images["tutorial"].x, images["tutorial"].y + y), noblock)) {
					if (images["tutorial"].y < 1f && images["tutorial"].y > -1f)
						images["tutorial"].y = 1f;
					images["tutorial"].y *= -1.05f;
				}
				
				// The labels move by the distance the panel moved, so they stay on it.
				labels["line_1"].y += images["tutorial"].y - originalY;
				labels["line_2"].y += images["tutorial"].y - originalY;
				labels["line_3"].y += images["tutorial"].y - originalY;
				
				// The arrow is placed from the first button's global position. Each arrow y
				// subtracts the overlay's own y, while x is used as it is.
				Vector2 globalizedButtonPosition = firstButton.container.LocalToGlobal(firstButton.GetPosition());
				
				// Each case offsets the arrow by half the button's size plus about half the
				// arrow's, then bounces it 10 units along that axis. For example, with a button 80
				// high and an arrow 36 high, the Down arrow sits at button y + 40 + 20 - y. Right
				// places the arrowLeft image to the left of the button, Left places arrowRight to
				// its right, and None draws no arrow.
				switch (preferredArrow) {
					case Direction.Down:
						images["tutorial_arrowDown"].isVisible = true;
						images["tutorial_arrowDown"].x = globalizedButtonPosition.x;
						images["tutorial_arrowDown"].y = globalizedButtonPosition.y + noblock[0].height / 2f + images["tutorial_arrowDown"].height / 1.8f - y;
						FNodeFutileEffectExtensions.Bounce(images["tutorial_arrowDown"], new Vector2(0, 10), 3f);
						break;
					case Direction.Up:
						images["tutorial_arrowUp"].isVisible = true;
						images["tutorial_arrowUp"].x = globalizedButtonPosition.x;
						images["tutorial_arrowUp"].y = globalizedButtonPosition.y - noblock[0].height / 2f - images["tutorial_arrowUp"].height / 2f - y;
						FNodeFutileEffectExtensions.Bounce(images["tutorial_arrowUp"], new Vector2(0, -10), 3f);
						break;
					case Direction.Right:
						images["tutorial_arrowLeft"].isVisible = true;
						images["tutorial_arrowLeft"].x = globalizedButtonPosition.x - noblock[0].width / 2f - images["tutorial_arrowLeft"].width / 2f;
						images["tutorial_arrowLeft"].y = globalizedButtonPosition.y - y;
						FNodeFutileEffectExtensions.Bounce(images["tutorial_arrowLeft"], new Vector2(-10, 0), 3f);
						break;
					case Direction.Left:
						images["tutorial_arrowRight"].isVisible = true;
						images["tutorial_arrowRight"].x = globalizedButtonPosition.x + noblock[0].width / 2f + images["tutorial_arrowRight"].width / 2f;
						images["tutorial_arrowRight"].y = globalizedButtonPosition.y - y;
						FNodeFutileEffectExtensions.Bounce(images["tutorial_arrowRight"], new Vector2(10, 0), 3f);
						break;
				}
			}
		}
		
		// Every animation except Pop sets its start value here: scale 0, alpha 0, or the overlay
		// offset by one full screen width or height. Update then eases it back. Pop goes straight
		// to state 1.
		state = 0;

		switch (animation) {
			case EntranceAnimation.Pop:
				state = 1;
				break;
			case EntranceAnimation.Expand:
				scale = 0;
				break;
			case EntranceAnimation.FromAlpha:
				alpha = 0;
				break;
			case EntranceAnimation.FromLeft:
				x = x - Futile.screen.width;
				break;
			case EntranceAnimation.FromRight:
				x = x + Futile.screen.width;
				break;
			case EntranceAnimation.FromTop:
				y = y + Futile.screen.height;
				break;
			case EntranceAnimation.FromBottom:
				y = y - Futile.screen.height;
				break;
		}
		
		
		// Update is subscribed only here, so an overlay that is never initialized never animates
		// or finishes.
		Futile.instance.SignalUpdate += Update;
		return this;
	}
	
	/// <summary>
	/// Each phase moves a value 10% of the way to its target per frame. For Expand, scale goes 0,
	/// 0.1, 0.19, 0.271 and gets within 0.01 of 1 after 44 frames (0.9^44 ≈ 0.0097). Entering eases
	/// the offsets back to 0. Leaving eases them to a full screen away on the side they came from,
	/// and eases scale or alpha back to 0.
	/// </summary>
	public void Update() {
		if (arrowAnimation != null)
			arrowAnimation();

		switch (state) {
		case 0:
			switch (animation) {
			case EntranceAnimation.Pop:
				state = 1;
				break;
			case EntranceAnimation.Expand:
				scale = 0.9f * scale + 0.1f;
				if ( 1f - scale < 0.01f ) state = 1;
				break;
			case EntranceAnimation.FromAlpha:
				alpha = 0.9f * alpha + 0.1f;
				if ( 1f - alpha < 0.01f ) state = 1;
				break;
			case EntranceAnimation.FromLeft:
				x = 0.9f * x;
				if ( Mathf.Abs(x) < 0.01f ) state = 1;
				break;
				
			case EntranceAnimation.FromRight:
				x = 0.9f * x;
				if ( Mathf.Abs(x) < 0.01f ) state = 1;
				break;
				
			case EntranceAnimation.FromTop:
				y = 0.9f * y;
				if ( Mathf.Abs(y) < 0.01f ) state = 1;
				break;
				
			case EntranceAnimation.FromBottom:
				y = 0.9f * y;
				if ( Mathf.Abs(y) < 0.01f ) state = 1;
				break;
			}
			
			break;
			
		case 1:
			break;
			
			
		case 2:
			switch (animation) {
			case EntranceAnimation.Pop:
				state = 3;
				break;
			case EntranceAnimation.Expand:
				scale = 0.9f * scale;
				if (scale < 0.01f) state = 3;
				break;
			case EntranceAnimation.FromAlpha:
				alpha = 0.9f * alpha;
				if (alpha < 0.01f) state = 3;
				break;
			case EntranceAnimation.FromLeft:
				x = 0.9f * x - 0.1f * Futile.screen.width;
				if ( Mathf.Abs(x+Futile.screen.width) < 0.01f ) state = 3;
				break;
				
			case EntranceAnimation.FromRight:
				x = 0.9f * x + 0.1f * Futile.screen.width;
				if ( Mathf.Abs(x-Futile.screen.width) < 0.01f ) state = 3;
				break;
				
			case EntranceAnimation.FromTop:
				y = 0.9f * y + 0.1f * Futile.screen.height;
				if ( Mathf.Abs(y-Futile.screen.height) < 0.01f ) state = 3;
				break;
				
			case EntranceAnimation.FromBottom:
				y = 0.9f * y - 0.1f * Futile.screen.height;
				if ( Mathf.Abs(y+Futile.screen.height) < 0.01f ) state = 3;
				break;
			}
			
			break;
			
			
		// Raises OnTutorialStepCompleted before detaching, then unsubscribes Update so this case
		// runs only once.
		case 3:
			if (OnTutorialStepCompleted != null) OnTutorialStepCompleted();
			RemoveFromContainer();
			Futile.instance.SignalUpdate -= Update;
			break;
			
		}
	}
	
	/// <summary>
	/// Unhooks DismissDelegate from the FButton entries of constraints only; buttons reached
	/// through an FToggle entry are left as they are. Needs constraints to be set.
	/// </summary>
	public void RemoveDismissDelegate() {
		for (int i = 0; i < constraints.Length; i++) {
			if (constraints[i] is FButton) {
				((FButton)constraints[i]).SignalRelease -= DismissDelegate;
			}
		}
	}
	
	/// <summary>
	/// Setting state 2 makes Update start the exit animation. The multi-touch target is removed
	/// here only when ConstrainTouches has not already removed it.
	/// </summary>
	public TutorialOverlay Dismiss() {
		Futile.touchManager.RemoveTouchableContext();
		if (!hasTouchableContext)
			Futile.touchManager.RemoveMultiTouchTarget(this);
		state = 2;
		
		return this;
	}
	
	/// <summary>
	/// Unhooks itself only from the button that was released.
	/// </summary>
	public void DismissDelegate(FButton button) {
		Dismiss();
		button.SignalRelease -= DismissDelegate;
	}
	
	/// <summary>
	/// Registered only while touches are not constrained.
	/// </summary>
	public void HandleMultiTouch(FTouch[] touches) {
		Dismiss();
	}
	
	/// <summary>
	/// Returns true as soon as box overlaps any rect; an empty list gives false.
	/// </summary>
	private bool IntersectsOne(Rect box, List<Rect> noblock) {
		foreach (Rect rect in noblock) {
			if (box.CheckIntersect(rect)) return true;
		}
		return false;
	}
	
	/// <summary>
	/// Coroutine that waits 6 s of scaled game time, then calls Dismiss.
	/// </summary>
	public IEnumerator WaitToKill() {
		yield return new WaitForSeconds(6f);
		Dismiss();
	}
	
	/// <summary>
	/// Coroutine that waits 1 s of scaled time, then asks TutorialManager to show the tutorial for
	/// key.
	/// </summary>
	public static IEnumerator ShowOnCompletion(string key) {
		yield return new WaitForSeconds(1f);
		TutorialManager.Show(key);
	}
	
	/// <summary>
	/// Targets set by ConstrainTouches. Null until then, which Initialize treats as the no-target
	/// case.
	/// </summary>
	public object[] constraints;

	public delegate void OnTutorialStepCompletedHandler();
	public OnTutorialStepCompletedHandler OnTutorialStepCompleted;
	
	/// <summary>
	/// Stays -1 before Initialize; after that, 0 is entering, 1 shown, 2 leaving and 3 finished.
	/// </summary>
	private int state = -1;
}
