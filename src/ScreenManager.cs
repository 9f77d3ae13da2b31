using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/**
 * Shows, hides and swaps the game's screens on Futile's stage and drives their lifecycle:
 * willShow, didShow, willHide and didHide, in that order.
 * 
 * transitionScreen replaces the current screen. showScreen lays a popup over it; when
 * bound, the popup is bound to the current screen (GameScreen.bind), so hiding the screen
 * hides the popup too, and hiding the popup unbinds it and calls the screen's popupClosed.
 * WaitForDoors holds didShow until the transition doors have opened; every other
 * direction shows at once, as Instant does.
 */
public static class ScreenManager {

	private static MonoBehaviour _coroutineHandler;
	public static MonoBehaviour coroutineHandler { get { return _coroutineHandler; } }

	// The atlas element used for modal backdrops.
	public static string modalElementName;

	private static GameScreen currentScreen;
	private static List<GameScreen> popups = new List<GameScreen>();
	private static Dictionary<GameScreen, GameScreen> owners = new Dictionary<GameScreen, GameScreen>();

	public static void init(MonoBehaviour coroutine_handler, string modal_element_name)
	{
		_coroutineHandler = coroutine_handler;
		modalElementName = modal_element_name;
	}

	public static Coroutine StartCoroutine(IEnumerator routine)
	{
		return _coroutineHandler.StartCoroutine(routine);
	}

	/**
	 * Replaces the current screen with this one.
	 */
	public static void transitionScreen(GameScreen screen, ScreenSourceDirection direction)
	{
		GameScreen previous = currentScreen;
		if( previous == screen ) {
			previous = null;
		}
		if( previous != null ) {
			previous.willHide();
		}
		popups.Remove(screen);
		currentScreen = screen;
		screen.willShow();
		Futile.stage.AddChild(screen);
		if( previous != null ) {
			previous.RemoveFromContainer();
			previous.didHide();
		}
		FinishShowing(screen, direction);
	}

	/**
	 * Shows a popup over the current screen; bind_to_current binds it to that screen.
	 */
	public static void showScreen(GameScreen screen, ScreenSourceDirection direction, bool bind_to_current = false)
	{
		if( !popups.Contains(screen) ) {
			popups.Add(screen);
		}
		screen.willShow();
		Futile.stage.AddChild(screen);
		if( bind_to_current && currentScreen != null && currentScreen != screen ) {
			currentScreen.bind(screen);
			owners[screen] = currentScreen;
		}
		FinishShowing(screen, direction);
	}

	/**
	 * Hides a screen that is showing, the current one or a popup. A popup bound to a screen is
	 * unbound from it and the screen's popupClosed is called.
	 */
	public static void hideScreen(GameScreen screen, ScreenSourceDirection direction)
	{
		if( screen != currentScreen && !popups.Contains(screen) ) {
			return;
		}
		screen.willHide();
		screen.RemoveFromContainer();
		if( screen == currentScreen ) {
			currentScreen = null;
		} else {
			popups.Remove(screen);
		}
		screen.didHide();

		GameScreen owner;
		if( owners.TryGetValue(screen, out owner) ) {
			owners.Remove(screen);
			owner.unbind(screen);
			owner.popupClosed(screen);
		}
	}

	private static void FinishShowing(GameScreen screen, ScreenSourceDirection direction)
	{
		if( direction == ScreenSourceDirection.WaitForDoors ) {
			// The signal is one-shot: DtDScreenManager clears it once the doors have opened.
			DtDScreenManager.signalDoorTransitionComplete += delegate() {
				screen.didShow();
			};
		} else {
			screen.didShow();
		}
	}
}
