using System;
using System.Collections.Generic;

using UnityEngine;

public class FutileEffect
{        
    /* set on effect creation */
    public System.Action<FutileEffect> eachFrame;

    /* storage for keys this effect has been registered for */
    public HashSet<object> keys;

    delegate void CancelAllEffects();
    static CancelAllEffects cancelAllEffects;
    
    /// <summary>
    /// The effect subscribes to the update signal and the cancel-all list on construction; only
    /// Cancel undoes both, so an effect that is never cancelled runs every frame.
    /// </summary>
    private FutileEffect() 
    {
		eachFrame = null;
		keys = new HashSet<object>();
		Futile.instance.SignalUpdate += new Futile.FutileUpdateDelegate(Update);
		cancelAllEffects += Cancel;
	}

    /// <summary>
    /// Maps each registration key to its effects; a key is removed once its last effect is
    /// cancelled.
    /// </summary>
    static Dictionary<object, HashSet<FutileEffect>> registeredEffects = new Dictionary<object, HashSet<FutileEffect>>();
      
	/**
     * Create()
     * 
     * Build a new FutileEffect with update delegate: eachFrame
     * 
     * eg.
     * 
     * var effect = FutileEffect.Create( (e) => {
     *		Debug.Log("this is an effect at "+System.DateTime.Now());
     * }).RegisterAs("default");
     * 
     */
    public static FutileEffect Create(System.Action<FutileEffect> eachFrame) 
	{
		// eachFrame is set after the constructor has already subscribed Update; the null check in
		// Update covers that gap.
		return new FutileEffect() { eachFrame = eachFrame };
	}
        
    /**
     * Cancel(params)
     * 
     * Given a set of keys with which some FutileEffect object are registered,
     * cancel that set of effects.
     * 
     * eg.
     * FutileEffect.Create( action ).RegisterAs( node ); // can cancel this in three ways below.
     * 
     * (1) FutileEffect.Cancel( node );
     * Given some node makes the following calls, this call will stop the effect: 
     * anything.FadeIn( node ); <-- this function (see below) automatically does .RegisterAs(node)
     * anything.FadeOut( node ); 
     * ...
     * 
     * (2) FutileEffect.Cancel( someTag );
     * If we create an effect like this: FutileEffect.Create( action ).RegisterAs( someTag );
     * 
     * (3) FutileEffect.Cancel( someTag, node );
     * Effects could be tagged with both a specific object and some meaningful name.
     * 
     */
	public static void Cancel(params object[] keys) 
	{
        /* make a uniquified set */
        HashSet<FutileEffect> effectsToCancel = new HashSet<FutileEffect>();
		// Collecting into one set first cancels an effect registered under several keys only once,
		// and avoids changing a registry set while enumerating it.
		foreach( object key in keys ) 
		{
			if( registeredEffects.ContainsKey(key) && registeredEffects[key] != null ) 
			{
				foreach( FutileEffect effect in registeredEffects[key] ) {
					effectsToCancel.Add( effect );
				}
			}
		}
		/* cancel each effect */
		foreach( FutileEffect effect in effectsToCancel ) {
			effect.Cancel();
		}
	}
	
	/**
	 * CancelAll
	 * 
	 * Cancels all effects, regardless of registration. 
	 */
	public static void CancelAll() 
	{
		if( cancelAllEffects != null ) {
			cancelAllEffects();
		}
		// Cleared after the call, so effects created later start a fresh list.
		cancelAllEffects = null;
	}
        
    /**
	 * RegisterAs
	 * 
	 * As discussed above on Cancel, this function simply registers a key
	 * under which this FutileEffect will be stored. By default, adding a new FutileEffect under
	 * a key that is already registered, will just get added to the stack. 
     * 
     * If you set cancelExistingEffects = true, then all previously registered effects at 'key' will be cancelled. 
	 */
	public FutileEffect RegisterAs(object key, bool cancelExistingEffects = false) 
	{
        // Cancelling runs before this effect is added, so it never cancels itself.
        if (cancelExistingEffects) {
            Cancel(key);
        }

		/* keep track of actions so that effects can be cancelled in a general way */
		if( !registeredEffects.ContainsKey(key) ) 
		{
			registeredEffects.Add( key, new HashSet<FutileEffect>() );
		}
		registeredEffects[key].Add( this );

		keys.Add( key );

		return( this ); /* chainable */
	}
	
	/**
	 * Cancel
	 * 
	 * Internal cancelation, this effect will be removed from any and all keys it was registered under
	 * and the delegate will be unregistered from the update cycle. 
	 */
	public void Cancel() 
	{
		// A second Cancel does nothing: keys is empty and removing absent delegates has no effect.
		foreach( object key in this.keys ) 
		{
			if( registeredEffects.ContainsKey(key) ) 
			{
				if( registeredEffects[key] != null ) {
					registeredEffects[key].Remove( this ); /* we're removing an effect that is associated at some key */
				}
				if( registeredEffects[key] == null || registeredEffects[key].Count == 0 ) {
					registeredEffects.Remove( key ); /* since we removed the effect, maybe we should remove the hash of effects... */
				}
			}
		}
		keys.Clear();
		
        // A new delegate for the same method and target compares equal, so this removes the
        // constructor's subscription.
        Futile.instance.SignalUpdate -= new Futile.FutileUpdateDelegate(Update);
		cancelAllEffects -= Cancel;
	}
	
	private void Update()
	{
		if( eachFrame != null ) {
			eachFrame( this );
		}
	}

    #region Screen Shake behavior

    /// <summary>
    /// Strength comes from where t starts: a later start gives a shorter, weaker shake. Small
    /// starts at 1.5 and lasts 0.5 s; big starts at 0.5 and lasts 1.5 s.
    /// </summary>
    public static void SmallScreenShake(FNode node) 
	{
        HorizontalQuake(node, 1.5f, 2f, 2f, 72f);
    }
    
    public static void MediumScreenShake(FNode node) 
	{
        HorizontalQuake(node, 1f, 2f, 2f, 72f);
    }

    public static void BigScreenShake(FNode node) 
	{
        HorizontalQuake(node, 0.5f, 2f, 2f, 72f);
    }
    
    public static void HorizontalQuake( FNode node, float startTime = 0.5f, float kAmp = 2, float kDur = 2, float kFreq = 72f ) 
	{
	    float startX = node.x;
	    float t = startTime; /* offset by the delta time each frame */
        Create(
		    (FutileEffect effect) => {
                // With timeScale at 0 the shake freezes without ending.
                if (Time.timeScale > 0f) {
				    // The denominator is negative and grows with t, so the swing decays; with kAmp
				    // 2 and kDur 2 it peaks near 15 units at t 0.5 and near 1 at t 1.5. startTime
				    // must be above zero, since t = 0 makes the denominator zero.
				    node.x = startX + kAmp * Mathf.Sin(kFreq*t)/(1.0f-Mathf.Pow(2.7182817f, t*t/kDur));
				    t += Time.smoothDeltaTime; // time scale independent
				    if( t > kDur ) 
				    {
					    // Restores the x captured at start, so any move of the node during the
					    // shake is undone.
					    node.x = startX;
					    effect.Cancel();
				    }
                }
		    }
	    );
	}
    
    #endregion

	public static FutileEffect ActAfterSeconds( System.Action action, float seconds ) 
	{
		float startTime = Time.time;
		// Time.time is scaled, so a paused game delays the action.
		return Create( (FutileEffect effect) => { // time scale dependent
			if( Time.time - startTime > seconds ) 
			{
				action();
				effect.Cancel();
			}
		});
	}
	
    public static FutileEffect ActAfterFrames( System.Action action, int frames ) 
	{
		int startFrame = Time.frameCount;
		return Create( (FutileEffect effect) => {
			// Fires only when more than frames frames have passed, so 0 waits for a later frame.
			if( Time.frameCount - startFrame > frames ) 
			{
				action();
				effect.Cancel();
			}
		});
	}
}
