using UnityEngine;
using System;
using System.Collections.Generic;
public class GameScreen : MetaContainer {

	public LifecycleDelegate onWillShow;
	public LifecycleDelegate onDidShow;
	public LifecycleDelegate onWillHide;
	public LifecycleDelegate onDidHide;

	private List<GameScreen> boundScreens;

	/** 
	 * Creates a screen based on some metadata.
	 */
	public GameScreen(string metadata) : base(metadata, false)
	{
		boundScreens = new List<GameScreen>();
	}
	/** 
	 * Creates an empty screen that you will use to construct your own
	 * screen.
	 */
	public GameScreen() 
	{
		boundScreens = new List<GameScreen>();
	}

	
	public FButton modal;
	public void AddModal() 
	{
		// Only one modal per screen; later calls do nothing while it exists.
		if(modal != null) { return; }
		modal = new FButton("modal");
		modal.sprite.width = Futile.screen.width;
		modal.sprite.height = Futile.screen.height;
		// Stops at 0.65 alpha rather than fully opaque.
		modal.FadeIn(0.03f, 0.65f);
		AddChild(modal);
		// Moved behind the existing children so it sits under the screen's own content.
		modal.MoveToBack();
	}

	/** 
	 * Binds a screen to this one. By binding, the managment of shown and hidden
	 * is forwarded to the child symbols. E.g. when this screen is hidden the child screen 
	 * we're binding to will be hidden automatically.
	 */
	public virtual void bind(GameScreen screen) 
	{
		// Binding the same screen twice is ignored, so its lifecycle calls are not repeated.
		if( boundScreens.Contains(screen) ) { return; }
		boundScreens.Add( screen );
	}

	public virtual void unbind(GameScreen screen) 
	{
		boundScreens.Remove( screen );
	}

	/**
	 * Call this method to notify the screen that a modal it has been bound to
	 * has been closed.
	 */
	public virtual void popupClosed(GameScreen popup) {}

	/**
	 * Called when about to show this screen.
	 */
	public virtual void willShow() 
	{
        // Bound screens are notified before this screen's own callback.
        foreach (GameScreen screen in boundScreens) {
            screen.willShow();
        }
		if( onWillShow != null ) {
			onWillShow( this );
		}
	}
	/**
	 * Called when done showing this screen.
	 */
	public virtual void didShow() 
	{
        foreach (GameScreen screen in boundScreens) {
            screen.didShow();
        }
		if( onDidShow != null ) {
			onDidShow( this );
		}
	}
	
	/**
	 * Called when about to hide this screen.
	 */
	public virtual void willHide() 
	{
        foreach (GameScreen screen in boundScreens) {
            screen.willHide();
        }
		if( onWillHide != null ) {
			onWillHide( this );
		}
	}
	/**
	 * Called when done hiding this screen.
	 */
	public virtual void didHide() 
	{
		// Running animations stop before any bound screen is hidden.
		if( animations != null ) {
			foreach( GameScreenAnimation gsAnim in animations.Values ) {
				gsAnim.stop();
			}
		}
        /* make a copy as didHide may modify boundScreens */
        var boundScreens_copy = boundScreens.ToArray();
		
        foreach( GameScreen boundScreen in boundScreens_copy ) {
			// Bound screens are hidden instantly rather than animated out.
			ScreenManager.hideScreen( boundScreen, ScreenSourceDirection.Instant );
        }
        foreach (GameScreen screen in boundScreens) {
            screen.didHide();
        }
		if( onDidHide != null ) {
			onDidHide( this );
		}
	}

	/**** Animation related ****/

	public override GameScreenAnimation AddAnimationGuide(string animation_key, string animation_name, 
	                                                      string position_frame = "position", string animation_frame = "animation")
	{
		GameScreenAnimation gsa = base.AddAnimationGuide (animation_key, animation_name, position_frame, animation_frame);
		if( animation_key == "intro" ) {
			// The intro is prepared when the screen is about to show and played once it has shown.
			this.onWillShow +=  PrepIntroAnimation;
			this.onDidShow += PlayIntroAnimation;
		} else if ( animation_key == "exit" ) {
		}
		return gsa;
	}

	public virtual void PrepIntroAnimation(GameScreen screen) {
		// Every animation on the screen is stopped so prep starts from a still state.
		foreach (GameScreenAnimation gsAnim in animations.Values) {
			gsAnim.stop();
		}
		// Relies on an "intro" guide; these handlers are attached only when one is added.
		animations["intro"].prep();
	}
	public virtual void PlayIntroAnimation(GameScreen screen) {
		animations["intro"].playOnce();
	}
}
