/*
 * A display container holding one pooled Movie per integer state and showing only the one for the
 * current state. Setting state hides the rest, makes the shown movie the first child, fires
 * stateChanged, restarts it from frame 0 and plays the state's sound if registered. Label and
 * frame events from every movie record the last label and frame seen, which subclasses read and
 * extend; CleanUp unhooks each movie and returns it to the pool.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Character : FContainer {
    public event System.Action stateChanged;

    protected string currentFrameLabel = null;
    protected string CurrentFrameLabel {
        get {
            // Before any label has passed this returns an empty string, so comparisons need no
            // null check.
            if (currentFrameLabel != null) {
                return currentFrameLabel;
            }
            return string.Empty;
        }
    }
	protected int currentFrame = 0;

    public Movie animation {
        get {
            // The first visible movie in dictionary order; null while none is visible, e.g. before
            // the first state is set.
            foreach (Movie animation in animations.Values) {
                if (animation != null && animation.isVisible) {
                    return animation;
                }
            }
            return null;
        }
    }

    public Dictionary<int, Movie> animations = new Dictionary<int,Movie>();
    public Dictionary<int, string> soundEffects = new Dictionary<int, string>();
    
	protected int _state;
	public int state {
		get {
            return _state;
        }
		set {
            // Setting the same state again is ignored, so callers may set it every frame without
            // restarting its movie.
            if (value == _state) {
				return;
			}

            _state = value;

            foreach (int key in animations.Keys) {
                if (animations[key] != null) {
                    animations[key].isVisible = (key == _state);
                }
            }
            // With no movie registered for the new state nothing is shown and no event, restart or
            // sound follows; stateChanged listeners run before the movie restarts.
            if (animation != null) {
                AddChildAtIndex(animation, 0);
				if (stateChanged != null) {
					stateChanged(); //dispatch event
				}
				animation.goTo(0).play();

                if (soundEffects.ContainsKey(_state)) {
                   	FSoundManager.PlaySound(soundEffects[_state]);
                }
            }
	    }
	}

    protected virtual Movie AddState(int state_index, string movie_name) {
        return AddState(state_index, movie_name, null);
    }

    protected virtual Movie AddState(int state_index, string movie_name, string sfx_name) {
        Movie animation = AnimationManager.GetAnimationFromPool(movie_name);

        animation.labelPassed += new LabelPassed(OnLabelPassed);
        animation.framePassed += new FramePassed(OnFramePassed);

        animations[state_index] = animation;
        if (sfx_name != null) {
            soundEffects[state_index] = sfx_name;
        }
        AddChild(animation);
        animation.isVisible = false;
        return animation;
    }

    public virtual void CleanUp() {
        foreach (Movie anim in animations.Values) {
            anim.labelPassed -= OnLabelPassed;
            anim.framePassed -= OnFramePassed;
            RemoveChild(anim);
            AnimationManager.Release(anim);
        }
    }

    public virtual void OnLabelPassed(Movie movie, string frame_label) {
		currentFrameLabel = frame_label;
	}

    public virtual void OnFramePassed(Movie movie, int frame_passed) {
		currentFrame = frame_passed;
	}

    protected virtual void AddEffect(string key, System.Action<Movie, float> action) {
        foreach (Movie anim in animations.Values) {
            anim.AddEffectFunction(key, action);
        }
    }
	
}
