/*
 * Builds the settings overlay. Each toggle is loaded from the current sound, music or tutorial
 * setting and flips the matching Player setting when pressed. The connect toggle either opens the
 * achievements UI or starts a sign-in attempt, and a login-success event from DAAchievementManager
 * turns it on.
 */
using System;
using UnityEngine;

public class SettingsScreen : GameScreen
{
    public SettingsScreen() : base("settings")
    {
        buttons["settings_close"].SignalRelease += (button) =>
        {
            // The touchable context is removed before the screen is hidden.
            Futile.touchManager.RemoveTouchableContext();

            DtDScreenManager.HideSettingsScreen();
        };

        AddModal();

        // load in from player
        toggles["settingsSFX"].state = FSoundManager.SOUND_ENABLED ? "on" : "off";
        toggles["settingsVolume"].state = Player.instance.IsMusicEnabled ? "on" : "off";
        toggles["settingsTutorial"].state = Player.instance.IsTutorialEnabled ? "on" : "off";

        toggles["settingsSFX"].SignalToggle += ToggleSFX;
        toggles["settingsVolume"].SignalToggle += ToggleMusic;
        toggles["settingsTutorial"].SignalToggle += ToggleTutorial;
        images["setting_gameCenter_icon"].isVisible = false;
        buttons["settings_restore"].isVisible = false;

        // The connect toggle is only forced off here; when the local user is authenticated it
        // keeps the layout's state.
        if (!Social.localUser.authenticated)
        {
            toggles["settings_connect"].state = "off";
        }
        toggles["settings_connect"].SignalToggle += OnSocialButtonPressed;
        DAAchievementManager.OnLoginSuccessful += ToggleSocialButton;
    }

    /// <summary>
    /// Static, so sign-in attempts are counted across every SettingsScreen instance for the run.
    /// </summary>
    private static int settingCount = 0;
    private bool OnSocialButtonPressed(FToggle toggle)
    {
        Debug.Log("SOCIAL PRESS");

        switch (toggle.state)
        {
            case "on":
            Debug.Log("SHOW ACHIEVEMENT UI");
            DAAchievementManager.ShowAchievementUI();
            break;

            case "off":
            // The first three "off" presses each call Launch. From the fourth on, an alert popup
            // is added straight to the stage instead.
            if (settingCount >= 3)
            {
                GenericPopup gp2 = GenericPopup.CreateGenericPopup(GenericPopup.Type.EmphasisAlert);
                gp2.SetHeader("Uh Oh!").SetMessage("To enable GameCenter, sign in through your device settings or directly in the GameCenter app.").ConfineTouchToPopup();
                gp2.AddModal();

                // Only the okay button is shown, and either button removes the popup from its
                // container.
                gp2.cancelButton.isVisible = false;

                gp2.cancelButton.SignalRelease += delegate(FButton cancelB)
                {
                    gp2.RemoveFromContainer();
                };

                gp2.okayButton.SignalRelease += delegate(FButton okayB)
                {
                    gp2.RemoveFromContainer();
                };

                Futile.stage.AddChild(gp2);
            }
            else
            {
                ++settingCount;
                DTDAchievementManager.Launch();
            }

            break;
        }

        return false;
    }

    private void ToggleSocialButton()
    {
        Debug.Log("TOGGLE SOCIAL BUTTON");
        // The toggle is moved to "on" only if it is currently "off"; an "on" toggle is left alone.
        if (toggles["settings_connect"].state == "off")
        {
            toggles["settings_connect"].state = "on";
        }
    }

    private bool ToggleSFX(FToggle toggle)
    {
        // Each handler inverts the stored value rather than reading the toggle's state, then
        // returns true.
        Player.instance.SetSoundEnabled(!FSoundManager.SOUND_ENABLED);
        return true;
    }

    private bool ToggleMusic(FToggle toggle)
    {
        Player.instance.SetMusicEnabled(!Player.instance.IsMusicEnabled);
        return true;
    }

    private bool ToggleTutorial(FToggle toggle)
    {
        Player.instance.SetTutorialEnabled(!Player.instance.IsTutorialEnabled);
        return true;
    }

    private void RestorePurchases(FButton button)
    {
        Debug.Log("restore purchases");
        DABilling.RestorePurchase();
    }
}
