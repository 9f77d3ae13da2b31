using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/**
 * GameScreenAnimation is a convenience class that wraps certain logic
 * for displaying certain MetaContainer animations.
 * 
 * Here, the GameScreenAnimation wraps around a Movie, preparing the screen 
 * with animation and some external decor.
 * 
 * GameScreenAnimation and Movie are not unified at this time because there
 * are instances where certain stateful behavior needs to be encapsulated but the
 * original game was built off of Movie and it was easier to simple adapt
 * then to modify
 */
public class GameScreenAnimation
{
	public string positionFrame;
	public string animationFrame;

	public MetaContainer screen;
	public Movie animation;
    public float delay;

	public GameScreenAnimation(MetaContainer screen, string animation_name, string position_frame="position", string animation_frame="animation")
	{	
		positionFrame = position_frame;
		animationFrame = animation_frame;
		
		this.screen = screen;
		
		this.animation = AnimationManager.GetAnimationFromPool (animation_name);
		this.animation.isGuide = true;
	}
	
	//stops the animation and prepares the screen (goes to position frame)
	//for the animation by placing the individual movieclips to locations specified.
	public GameScreenAnimation prep() 
	{
		// Jumps to the position frame and halts there so layer positions can be read as layout.
		this.animation.goTo(positionFrame, true).stop(true);
		
		foreach(Layer l in this.animation.layers)
		{
			// A layer named frames is never matched to a container.
			if(l.name == "frames") continue;
			Vector2 animationLayerPosition = l.currentNode.GetPosition();
			// if there is a container with this id, then we sould 
			// set the position of the node (layer) to be equals
			// of the position of the container
			if(this.screen.containers.ContainsKey(l.name))
			{
				FContainer container = this.screen.containers[l.name];
				// The layer now drives the screen's container instead of its own node, so the
				// animation moves the real content.
				l.currentNode = container;
				container.SetPosition(animationLayerPosition);
				// per child of the container, we change the 
				// position. The new position of children is equals
				// to the position defined by metacontainer object. 
				// dif is here because the .SetPosition of container
				// already changed the position of the children.
				for(int i = 0; i < container.GetChildCount(); i++){
					var child = container.GetChildAt(i);
					if( child.data == null ) {
						continue;
					}
					// Children without data keep their position. e.g. a child stored at (100, 40)
					// in a container placed at (60, 10) gets (40, 30), keeping it at (100, 40) on
					// screen.
					child.x = this.screen.positions[child.data as string].x - animationLayerPosition.x;
					child.y = this.screen.positions[child.data as string].y - animationLayerPosition.y;
				}
			}
		}

		foreach( var gameScreenProgress in this.screen.progress.Values ) {
			/* hold width change from affecting pos */
			float prevScaleX = gameScreenProgress.scaleX;
			// Width is read at scale 1, so a bar 200 wide sits 100 left of its layout place whatever
			// its scaleX. The place is read from the layout, so every prep puts it at the same x.
			gameScreenProgress.scaleX = 1.0f;
			gameScreenProgress.x = gameScreenProgress.container.OtherToLocal(this.screen, this.screen.positions[gameScreenProgress.data as string]).x - gameScreenProgress.width/2.0f;
			gameScreenProgress.scaleX = prevScaleX;
		}

		// Leaves the movie stopped at the animation frame; playback is started separately.
		this.animation.stop(true).goTo(animationFrame, true);
		
		return this;
	}
	
	public GameScreenAnimation stop() 
	{
		this.animation.stop(true);
		return this;
	}

	public GameScreenAnimation playOnceThenCache(bool and_purge=true) 
	{
		this.animation.playOnceThenCache(true);
		if( and_purge ) {
			// The screen is removed from its container once the movie is cached.
			this.animation.onCache += HandleonCacheOrDestroy;
		}
		return this;
	}

	private void HandleonCacheOrDestroy(Movie movie) {
		this.screen.RemoveFromContainer();
	}
	
	public GameScreenAnimation playOnceThenDestroy(bool and_purge=true) 
	{		
		this.animation.playOnceThenDestroy(true);
		if( and_purge ) {
			this.animation.onDestroy += HandleonCacheOrDestroy;
		}
		return this;
	}

    public GameScreenAnimation playOnce()
    {
		// The delay is read when playback is requested; later changes do not affect this call.
		ScreenManager.coroutineHandler.StartCoroutine( delayAndPlayOnce(delay) );
        return this;
    }

    public IEnumerator delayAndPlayOnce(float wait)
    {
		yield return new WaitForSeconds(wait);
        this.animation.playOnce(animationFrame, true);
    }

	public GameScreenAnimation play()
	{
		ScreenManager.coroutineHandler.StartCoroutine( delayAndPlay(delay) );
		return this;
	}

	public IEnumerator delayAndPlay(float wait)
	{
		yield return new WaitForSeconds(wait);
		// loop keeps replaying the animation frame until stopped.
		this.animation.goTo(animationFrame, true).loop(animationFrame, true).play(true);
	}
}
