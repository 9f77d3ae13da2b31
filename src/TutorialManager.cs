/*
 * Shows one-time tutorial overlays keyed by TutorialModel entries and records progress per player
 * in PlayerPrefs, where 2 means done and 0 means not done. Each public Show overload first passes
 * CanDisplay. Create then builds the overlay, pauses the game by zeroing Time.timeScale, and
 * attaches a completion handler that clears CurrentPopUp, resumes time and rechecks whether any
 * step remains. Only one overlay can be up at a time, because CanDisplay refuses while
 * CurrentPopUp is set. CreateAfterStep chains steps by checking an earlier key, and
 * CheckForCompletion turns the player's tutorial flag off once every model key holds a nonzero
 * value.
 */
using System;
using UnityEngine;

public class TutorialManager
{
    /// <summary>
    /// Prefix of every progress key; for player index 0 and key "drag" the stored key is
    /// "TUTORIAL_0drag".
    /// </summary>
    private const string TUTORIAL_PREFIX = "TUTORIAL_";

    public static TutorialOverlay CurrentPopUp { get { return popUp; } set { popUp = value; } }
    public static TutorialModel CurrentModel { get { return currentModel; } set { currentModel = value; } }
    private static string currentKey;

    #region Backing fields
	private static TutorialOverlay popUp;
	private static TutorialModel currentModel;

	/// <summary>
	/// Targets and arrow saved by Show(key, targets, direction) so the "buy" completion handler can
	/// open "buy2" with the same constraints; no other overload sets them.
	/// </summary>
	private static object[] constraints;
	private static TutorialOverlay.Direction arrowDirection;

	/// <summary>
	/// Guide animation attached by Show(key, movieName, target); the "drag" completion handler
	/// stops and detaches it.
	/// </summary>
	private static Movie popUpMovie;
	#endregion

    /// <summary>
    /// Gate used by every Show overload. Display needs tutorials enabled for the player, no overlay
    /// already up, a model with this key, and no stored value for the key. Any stored value blocks
    /// display, so a key set to 0 by SetEvent is not shown again even though GetEvent reports it as
    /// not done.
    /// </summary>
    private static bool CanDisplay(string key)
    {
        if (!Player.instance.IsTutorialEnabled)
        {
            return false;
        }

        if (key == currentKey)
        {
            return false;
        }

        if (CurrentPopUp != null)
        {
            return false;
        }
			
        TutorialModel model = TutorialModel.FindByProperty("key", key);

        if (model == null)
        {
            return false;
        }

        if (PlayerPrefs.HasKey(TUTORIAL_PREFIX + Player.instance.GetPlayerIndex() + key))
        {
            return false;
        }
    
        return true;
    }

	#region Creation
    /// <summary>
    /// Builds and shows the overlay for key; callers must have passed CanDisplay. Passing
    /// doInitialize false lets an overload add touch constraints, arrow and animation before
    /// calling Initialize itself.
    /// </summary>
    private static TutorialOverlay Create(string key, bool doInitialize = true)
    {
        // Stores 2 for the key before anything is shown, so from here on the step counts as done
        // for EventCompleted and CanDisplay, whether or not the player finishes it. It also sets
        // CurrentModel, which the text and switch below read.
        MarkTutorialShown(key);
		
        // In each of the three lines, every doubled quote pair is replaced by a space.
        CurrentPopUp = TutorialOverlay.Create()
            .SetText(CurrentModel.line_1.Replace("\"\"", " "), CurrentModel.line_2.Replace("\"\"", " "), CurrentModel.line_3.Replace("\"\"", " "));

        if (doInitialize)
        {
            CurrentPopUp.Initialize();
        }

        // Pauses gameplay while the overlay is up; every completion handler except the "buy" one
        // sets it back to 1.
        Time.timeScale = 0f;
		
        switch (CurrentModel.key)
        {
			#region Not tapable events
            // These steps are finished by the player's own action rather than a tap, so the tap
            // prompt is hidden.
            case "nextwave":
            case "wavestart":
            case "upgrade":
            case "preview":
            case "build":
            case "map":
                CurrentPopUp.labels["tap"].isVisible = false;
                CurrentPopUp.OnTutorialStepCompleted += delegate {
                    // Handlers read CurrentModel when they run, not when attached, so they record
                    // whichever model is current at that moment.
                    PlayerPrefs.SetInt(TUTORIAL_PREFIX + Player.instance.GetPlayerIndex() + CurrentModel.key, 2);
					
                    PlayerPrefs.Save();

                    CurrentPopUp = null;
                    Time.timeScale = 1f;

                    CheckForCompletion();
                };
                break;
			#endregion
			
			#region Buy steps
            case "buy":
                CurrentPopUp.labels["tap"].isVisible = false;
                // Lowers the panel by the half screen height divided by 1.25; with halfHeight 320
                // it moves down 256 units.
                CurrentPopUp.y -= (Futile.screen.halfHeight / 1.25f);
                CurrentPopUp.OnTutorialStepCompleted += delegate {
                    PlayerPrefs.SetInt(TUTORIAL_PREFIX + Player.instance.GetPlayerIndex() + CurrentModel.key, 2);
					
                    PlayerPrefs.Save();

                    // CurrentPopUp must be cleared before Show, since CanDisplay refuses while an
                    // overlay is up. Time stays paused into "buy2", whose handler resumes it.
                    CurrentPopUp = null;

                    Show("buy2", constraints, arrowDirection);
                };
                break;
				
            case "buy2":
                CurrentPopUp.labels["tap"].isVisible = false;
                CurrentPopUp.y -= (Futile.screen.halfHeight / 1.25f);
                CurrentPopUp.OnTutorialStepCompleted += delegate {
                    PlayerPrefs.SetInt(TUTORIAL_PREFIX + Player.instance.GetPlayerIndex() + CurrentModel.key, 2);
                    PlayerPrefs.Save();

                    CurrentPopUp = null;
                    Time.timeScale = 1f;

                    CheckForCompletion();
                };
                break;
			#endregion

			#region Drag step
            case "drag":
                CurrentPopUp.labels["tap"].isVisible = false;
                CurrentPopUp.OnTutorialStepCompleted += delegate {
                    PlayerPrefs.SetInt(TUTORIAL_PREFIX + Player.instance.GetPlayerIndex() + CurrentModel.key, 2);
					
                    PlayerPrefs.Save();
					
                    // Stops and removes the looping guide movie that Show(key, movieName, target)
                    // attached to the button's container.
                    TutorialManager.popUpMovie.stop(true);
                    TutorialManager.popUpMovie.RemoveFromContainer();

                    CurrentPopUp = null;
                    Time.timeScale = 1f;

                    CheckForCompletion();
                };
                break;
			#endregion
			
			#region Tapable events
            default:
			
                // Tap-to-continue steps first retire any popup on the current level screen by
                // clearing its alive flag, then show the tap prompt.
                if (LevelScreen.currentLevelScreen.hasPopup)
                {
                    LevelScreen.currentLevelScreen.popup.alive = false;
                }
			
                CurrentPopUp.labels["tap"].isVisible = true;
				
                CurrentPopUp.OnTutorialStepCompleted += delegate {
                    PlayerPrefs.SetInt(TUTORIAL_PREFIX + Player.instance.GetPlayerIndex() + CurrentModel.key, 2);

                    PlayerPrefs.Save();
					
                    CurrentPopUp = null;
                    Time.timeScale = 1f;

                    CheckForCompletion();
                };
				
				
                break;
			#endregion
        }

        // The overlay is shown with no transition, before the overloads apply their settings and
        // call Initialize.
        ScreenManager.showScreen(CurrentPopUp, ScreenSourceDirection.Instant, true);
        // The key is already stored as 2, so if it was the last outstanding key this switches the
        // tutorial off while this overlay is still up.
        CheckForCompletion();

        return CurrentPopUp;
    }
	
    /// <summary>
    /// Public, so a step can be marked done without being shown. The key must match a model;
    /// otherwise CurrentModel becomes null and reading its key throws.
    /// </summary>
    public static void MarkTutorialShown(string key)
    {
        CurrentModel = TutorialModel.FindByProperty("key", key);
        PlayerPrefs.SetInt(TUTORIAL_PREFIX + Player.instance.GetPlayerIndex() + CurrentModel.key, 2);
        PlayerPrefs.Save();
    }
	#endregion
	
	#region Before you read this...
	// ** tutorialManager.TutorialManager.Show Function
	// There are numerous overloaded "Show Functions" most of which do a similar thing.
	// THey are just different variations that the tutorial designer will use
	// When editing, please follow proper syntax. It is complicated enough as is.
	
	// tutorialManager.TutorialOverlay has a few varants of .Show()
	// but these are interpreted by TutorialManager before hitting Show.
	#endregion

	#region Show()
    public static void Show(string key)
    {
        // Plain tap overlay, initialized inside Create with the default doInitialize.
        if (CanDisplay(key))
        {
            Create(key);
        }
    }
	#endregion
	
	#region Show(&Movie&, &FButton&) (Animation Blocking Tutorial Overlay)
    /// <summary>
    /// Constrains touches to target and plays a looping guide movie on it. The movie is positioned
    /// at the button and added to the button's container.
    /// </summary>
    public static void Show(string key, string movieName, FButton target)
    {
        if (!CanDisplay(key))
        {
            return;
        }
        else
        {
            // Create tutorial helper animations 
			
            Create(key, false).
                ConstrainTouches(new object[] { target }).Initialize();

            // Set a new movie to be the animation we pass into the function.
            TutorialManager.popUpMovie = AnimationManager.GetAnimation(movieName);
			
            // Default scale for guide movies; "tutorial_intro" below overrides it to 0.55 and
            // raises it 10 units.
            TutorialManager.popUpMovie.scale = 1.115f;
            TutorialManager.popUpMovie.isGuide = true;
            TutorialManager.popUpMovie.loop(true);
			
            TutorialManager.popUpMovie.SetPosition(target.GetPosition());
			
			
			// Tutorial Intro is centered at the button it is in
            switch (movieName)
            {
                case "tutorial_intro": 
                    TutorialManager.popUpMovie.scale = 0.55f;
                    TutorialManager.popUpMovie.y += (10f);
                    break;
            }

            target.container.AddChild(TutorialManager.popUpMovie);
        }
    }
	#endregion

	#region Show(&object[]&) (Touches are constrained)
    public static void Show(string key, object[] targets)
    {
        if (CanDisplay(key))
        {
            Create(key, false).
                ConstrainTouches(targets).Initialize();
        }
    }
	#endregion
	
	#region Show(&TutorialOverlay.Direction&) (Arrow In A Place (Type). Tutorial does not advance until tap)
    public static void Show(string key, TutorialOverlay.Direction direction)
    {
        if (CanDisplay(key))
        {
            Create(key, false).
                SetPreferredArrow(direction).Initialize();
        }
    }
	#endregion
	
	#region Show(&TutorialOverlay.Direction&, &Action&) (Delegate describes the animation for the current tutorial arrow)
    public static void Show(string key, TutorialOverlay.Direction direction, Action animation)
    {
        if (CanDisplay(key))
        {
            Create(key, false).
                SetPreferredArrow(direction).
                AddArrowAnimation(animation).Initialize();
        }
    }
	#endregion

	#region
    /// <summary>
    /// The only overload that saves targets and direction for the "buy" to "buy2" hand-off. They
    /// are stored after Create, and the "buy" handler reads them later, when the player completes
    /// the step.
    /// </summary>
    public static void Show(string key, object[] targets, TutorialOverlay.Direction direction)
    {
        if (CanDisplay(key))
        {
            Create(key, false).
                ConstrainTouches(targets).
                SetPreferredArrow(direction).Initialize();

            constraints = targets;
            arrowDirection = direction;
        }
    }
	#endregion

	#region
    public static void Show(string key, object[] targets, TutorialOverlay.Direction direction, Action animation)
    {
        if (CanDisplay(key))
        {
            Create(key, false).
                ConstrainTouches(targets).
                SetPreferredArrow(direction).AddArrowAnimation(animation).Initialize();
        }
    }
	#endregion

	#region
    /// <summary>
    /// Returns true while a step is not done, meaning it has no stored value or a value below 1. A
    /// stored 0 returns true and a stored 2 returns false.
    /// </summary>
    public static bool GetEvent(string key)
    {
        if (PlayerPrefs.HasKey(TUTORIAL_PREFIX + Player.instance.GetPlayerIndex() + key))
        {
            if (PlayerPrefs.GetInt(TUTORIAL_PREFIX + Player.instance.GetPlayerIndex() + key) < 1)
            {
                return true;
            }
            return false;
        }

        return true;
    }
	#endregion

	#region
    /// <summary>
    /// Writes 2 when complete and 0 otherwise; either way CanDisplay will no longer show the key.
    /// </summary>
    public static void SetEvent(string key, bool isComplete)
    {
        PlayerPrefs.SetInt(TUTORIAL_PREFIX + Player.instance.GetPlayerIndex() + key, (isComplete) ? 2 : 0);
        PlayerPrefs.Save();
    }
	#endregion
	
	#region CreateAfterStep (Displays the new tutorial
	// if the previous key was completed. This lets you chain tutorial overlays
    public static void CreateAfterStep(string previousKey, string newKey)
    {
        // Create stores 2 as soon as a step is shown, so the previous step counts once it has been
        // displayed, not only after its overlay is dismissed; Show still applies CanDisplay to the
        // new key.
        if (EventCompleted(previousKey))
        {
            Show(newKey);
        }
    }
	
    public static void CreateAfterStep(string previousKey, string newKey, TutorialOverlay.Direction direction)
    {
        if (EventCompleted(previousKey))
        {
            Show(newKey, direction);
        }
    }
	
	public static void CreateAfterStep(string previousKey, string newKey, TutorialOverlay.Direction direction, Action animation)
	{
		if (EventCompleted(previousKey))
		{
			Show(newKey, direction, animation);
		}
	}
	
    public static void CreateAfterStep(string previousKey, string newKey, object[] targets, TutorialOverlay.Direction direction)
    {
        if (EventCompleted(previousKey))
        {
            Show(newKey, targets, direction);
        }
    }
	
	public static void CreateAfterStep(string previousKey, string newKey, object[] targets, TutorialOverlay.Direction direction, Action animation)
	{
		if (EventCompleted(previousKey))
		{
			Show(newKey, targets, direction, animation);
		}
	}
	#endregion
	
	#region EventCompleted (Returns true or false if a tutorial was completed)
    /// <summary>
    /// True only for a stored 2; a missing key or a 0 stored by SetEvent gives false.
    /// </summary>
    private static bool EventCompleted(string previousKey)
    {
        if (PlayerPrefs.HasKey(TUTORIAL_PREFIX + Player.instance.GetPlayerIndex() + previousKey))
        {
            return (PlayerPrefs.GetInt(TUTORIAL_PREFIX + Player.instance.GetPlayerIndex() + previousKey) == 2);
        }
        return false;
    }
	#endregion
	
    /// <summary>
    /// Deletes progress for the given index rather than the current player, and only for keys that
    /// still have a model.
    /// </summary>
    public static void ResetAll(int playerIndex)
    {
        foreach (TutorialModel model in TutorialModel.All)
        {
            if (PlayerPrefs.HasKey(TUTORIAL_PREFIX + playerIndex + model.key))
            {
                PlayerPrefs.DeleteKey(TUTORIAL_PREFIX + playerIndex + model.key);
            }
        }

        PlayerPrefs.Save();
    }

    /// <summary>
    /// The tutorial stays enabled while any model key is missing or stored as 0. With every key at
    /// a nonzero value, or with no models at all, it is disabled.
    /// </summary>
    private static void CheckForCompletion()
    {
        bool isComplete = true;

        foreach (TutorialModel model in TutorialModel.All)
        {
            if (PlayerPrefs.HasKey(TUTORIAL_PREFIX + Player.instance.GetPlayerIndex() + model.key))
            {
                if (PlayerPrefs.GetInt(TUTORIAL_PREFIX + Player.instance.GetPlayerIndex() + model.key) == 0)
                {
                    isComplete = false;
                }
            }
            else
            {
                isComplete = false;
            }
        }

        Player.instance.SetTutorialEnabled(!isComplete);
    }
}
