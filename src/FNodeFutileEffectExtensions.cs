using System;
using UnityEngine;

public static class FNodeFutileEffectExtensions 
{
    /// <summary>
    /// With the default step of 0.03, a fade from 0 to 1 takes 34 updates.
    /// </summary>
    public static FNode FadeIn( this FNode node, float alphaIncreasePerUpdate = 0.03f, float targetAlpha = 1.0f ) 
    {
        return FadeIn( node, ( alpha ) => alpha + alphaIncreasePerUpdate, targetAlpha );
    }

    public static FNode FadeIn( this FNode node, Func<float,float> alphaFunction, float targetAlpha ) 
    {
        // Alpha restarts at 0 on every call, even if the node was already partly visible.
        node.alpha = 0.0f;

        /* Simple effect - increase alpha each update until targetAlpha is reached */
        FutileEffect.Create(
            (FutileEffect effect) => {
                float value = alphaFunction( node.alpha );
                // The last step snaps to targetAlpha instead of overshooting; a function that
                // never reaches targetAlpha keeps the effect running.
                if( value >= targetAlpha ) {
                    /* once we reach targetAlpha, sit a the value and end the effect */
                    node.alpha = targetAlpha;
                    effect.Cancel();
                }
                else {
                    /* set the result of alphaFunction */
                    node.alpha = value;
                }
            }
        ).RegisterAs(node, true); /* cancel all other effects registered to control the fading of this node */

        return( node ); /* chainable */
    }
    
    /* 
     * FadeOut
     * 
     * Simple effect - decrease alpha of 'node' per update until 0.0f is reach, 
     * then remove the node from its container node. 
     */
    public static FNode FadeOut( this FNode node, float alphaDecreasePerUpdate = 0.03f ) 
    {
        return FadeOut(node, (alpha)=>alpha-alphaDecreasePerUpdate);
    }

    public static FNode FadeOut( this FNode node, Func<float,float> alphaFunction ) 
    {
        /* Simple effect - decrease alpha each update until 0.0f is reached */
        FutileEffect.Create(
            (FutileEffect effect) => {
                float value = alphaFunction( node.alpha );
                // Alpha is never set to 0; the node is removed while still at its last positive
                // alpha.
                if( value <= 0.0f ) {
                    /* when we reach a negative alpha, the item is invisible... we remove it and end the effect */
                    node.RemoveFromContainer();
                    effect.Cancel();
                }
                else {
                    /* set the result of alphaFunction */
                    node.alpha = value;
                }
            }
        ).RegisterAs( node, true); /* cancel all other effects registered to control the fading of this node */

        return( node ); /* chainable */
    }

    /* 
     * RemoveAfterSeconds
     * 
     * Simple effect - remove 'node' from its container after 'delay' seconds elapses.
     */
    public static FNode RemoveAfterSeconds( this FNode node, float delay ) 
    {
        // Time.time is scaled, so a paused game delays removal.
        float start = Time.time;
        FutileEffect.Create(
            (FutileEffect effect) => {
		        if( Time.time - start > delay ) {
			        node.RemoveFromContainer();
                    effect.Cancel();
		        }
            } 
        );

        return( node ); /* chainable */
    }

    /* 
     * RemoveAfterFrames
     * 
     * Simple effect - remove 'node' from its container after 'frames' frames update.
     */
    public static FNode RemoveAfterFrames( this FNode node, int frames ) 
    {
		int start = Time.frameCount;
        FutileEffect.Create(
            (FutileEffect effect) => {
		        if( Time.frameCount - start > frames ) {
			        node.RemoveFromContainer();
                    effect.Cancel();
		        }
            } 
        );

        return( node ); /* chainable */
    }

    /* 
     * Bounce
     * 
     * Translates bounce the item by a cycle of offset, allowing a reference point
     * to be used for the orignal pre-bounced node position and all bouncing perturbations.
     */
    public static FNode Bounce( this FNode node, Vector2 offset, float frequency = 1f, FNode referencePoint = null ) 
    {
        var startPos = node.GetPosition();
        if( referencePoint != null ) {
            startPos -= referencePoint.GetPosition();
        }
        else {
            // Without a reference point an empty node is used, so the bounce stays relative to the
            // node's start.
            referencePoint = new FNode();
        }

        /* time in seconds (assume x,y offset is in pixel co-ordinates) */
        DateTime startTime = DateTime.Now;
        // Registered under the node without cancelling, so a bounce can run beside a fade, and
        // FutileEffect.Cancel(node) stops both.
        FutileEffect.Create(
            (FutileEffect effect) => {
                /* this effect uses wall-clock time, independent of Time.timeScale */
                float elapsedTime = (float)DateTime.Now.Subtract(startTime).TotalSeconds;
                // Abs(cos) keeps the offset between zero and full, so the node only moves one way
                // from its start; at frequency 1 a cycle takes about 3.14 s.
                node.SetPosition(referencePoint.GetPosition() + startPos + offset * Mathf.Abs(Mathf.Cos(elapsedTime*frequency)));

                /* once the node is removed from the display tree, the effect is cleaned up */
                if( node.container == null || ( node.container.container == null && !( node.container is FStage ) ) ) {
                    // The check runs after positioning, so the node moves once more on the frame
                    // it is found detached.
                    effect.Cancel();
                }
            }
        ).RegisterAs( node, false );
        return( node ); /* chainable */
    }
}
