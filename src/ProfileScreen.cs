/*
 * Shows the three save slots and lets the player pick, rename, create or delete a profile. Each
 * slot button passes its data string (for example "p2" or "deleteProfile3") to a shared handler,
 * which maps it to a slot number from 1 to 3. Rename and delete go through a generic popup whose
 * okay handler reads the slot from editIndex or deleteIndex, so that field must be set before okay
 * is released. Selecting an empty slot falls through to the naming popup, and Refresh redraws
 * every slot from Player's stored data after each change.
 */
using System;
using UnityEngine;

public class ProfileScreen : GameScreen
{
    public ProfileScreen() : base("player_select")
    {
        buttons["p1"].SignalRelease += SelectProfile;
        buttons["p2"].SignalRelease += SelectProfile;
        buttons["p3"].SignalRelease += SelectProfile;

        buttons["editProfile1"].SignalRelease += EditProfileClicked;
        buttons["editProfile2"].SignalRelease += EditProfileClicked;
        buttons["editProfile3"].SignalRelease += EditProfileClicked;

        buttons["deleteProfile1"].SignalRelease += DeleteProfileClicked;
        buttons["deleteProfile2"].SignalRelease += DeleteProfileClicked;
        buttons["deleteProfile3"].SignalRelease += DeleteProfileClicked;

        buttons["saves_back"].SignalRelease += DtDScreenManager.FirstLoadSplashScreen;
        
        // A full-screen, solid-coloured sprite is pushed behind every other child to serve as the
        // screen's backdrop.
        FSprite modal = new FSprite("modal");
        modal.shader = FShader.SolidColored;
        modal.color = RXUtils.GetColorFromHex("e3ba82");
        modal.width = Futile.screen.width;
        modal.height = Futile.screen.height;
        AddChild(modal);
        modal.MoveToBack();
        
        // highlight the one the player is using now
        int currentProfile = Player.instance.GetPlayerIndex();
        // The button key is built from the index, so GetPlayerIndex is expected to return 1, 2 or
        // 3.
        images["selection"].SetPosition(buttons["p" + currentProfile].GetPosition());

        Refresh();
    }

    /// <summary>
    /// Slot being renamed or created. It stays 0 until a slot is chosen, and it keeps its last
    /// value if a click carries unrecognised data.
    /// </summary>
    private int editIndex = 0;
    private int deleteIndex;
    public void DeleteProfileClicked(FButton button)
    {
        GenericPopup gp = GenericPopup.CreateGenericPopup(GenericPopup.Type.EmphasisConfirm);
        gp.SetHeader("Warning!");
        gp.SetMessage("Profile deletion is irreversible.  Are you sure you want to destroy this profile?");
        gp.AddModal();
        gp.okayButton.SignalRelease += delegate(FButton b)
        {
            ScreenManager.hideScreen(gp, ScreenSourceDirection.Instant);
            DeleteProfileConfirmed();
        };
        
        gp.cancelButton.SignalRelease += delegate(FButton b)
        {
            ScreenManager.hideScreen(gp, ScreenSourceDirection.Instant);
        };
        ScreenManager.showScreen(gp, ScreenSourceDirection.Instant, true);
        
        // deleteIndex is set after the popup is shown. This still works because
        // DeleteProfileConfirmed reads it only once okay is released. Data other than the three
        // delete keys leaves the previous index in place.
        if ((button.data as string ) == "deleteProfile1")
        {
            deleteIndex = 1;
        }
        else if ((button.data as string ) == "deleteProfile2")
        {
            deleteIndex = 2;
        }
        else if ((button.data as string ) == "deleteProfile3")
        {
            deleteIndex = 3;
        }
    }
    
    public void DeleteProfileConfirmed()
    {
        PlaygroundSDK.LogEvent("meta", "profile", "delete", "which_profile:" + deleteIndex);
        Player.ClearDataForPlayer(deleteIndex);
        Refresh();
        
        // Deleting the active profile switches to the lowest-numbered slot that still has a
        // player. For example, deleting active slot 2 while slots 1 and 3 are filled selects slot
        // 1.
        if (Player.instance.GetPlayerIndex() == deleteIndex)
        {
            bool hasswitched = false;
            for (int i = 1; i <= 3; i++)
            {
                if (Player.HasPlayer(i))
                {
                    Debug.Log("SWITCH TO PLAYER " + i);
                    SelectOrCreate(i);
                    hasswitched = true;
                    break;
                }
            }
            
            // With no profile left, slot 1 goes through SelectOrCreate, which opens the naming
            // popup whenever that slot has no player.
            if (!hasswitched)
            {
                SelectOrCreate(1);
            }
        }
    }
    
    public void EditProfileClicked(FButton button)
    {
        string clicked = button.data as string;
        switch (clicked)
        {
            case "editProfile1":
                PlaygroundSDK.LogEvent("meta", "profile", "edit", "which_profile:1");
                editIndex = 1;
            break;
            
            case "editProfile2":
                PlaygroundSDK.LogEvent("meta", "profile", "edit", "which_profile:2");
                editIndex = 2;
            break;
            
            case "editProfile3":
                PlaygroundSDK.LogEvent("meta", "profile", "edit", "which_profile:3");
                editIndex = 3;
            break;
        }
        
        Debug.Log("EDIT INDEX IS " + editIndex + " (" + clicked + ")");

        EditProfile();
    }
    
    public void EditProfile()
    {
        Debug.Log("SET MESSAGE TO " + Player.GetNameForPlayer(editIndex));

        GenericPopup gp = GenericPopup.CreateGenericPopup(GenericPopup.Type.EmphasisTextEntryAlert);
        gp.SetHeader("Choose a Profile Name");
        gp.SetMessage(string.Empty);
        gp.AddModal();
        // The entry field starts out holding the slot's current name.
        gp.textField.Text = Player.GetNameForPlayer(editIndex);

        gp.okayButton.SignalRelease += delegate(FButton b)
        {
            // The name is saved before SelectOrCreate and Refresh run, so both of them read the
            // new value.
            Player.SetNameForPlayer(editIndex, gp.textField.Text);
            labels["p" + editIndex + "_name"].text = Player.GetNameForPlayer(editIndex);
            SelectOrCreate(editIndex);
            Refresh();
            ScreenManager.hideScreen(gp, ScreenSourceDirection.Instant);
        };
        
        gp.cancelButton.SignalRelease += delegate(FButton b)
        {
            ScreenManager.hideScreen(gp, ScreenSourceDirection.Instant);
        };
        
        ScreenManager.showScreen(gp, ScreenSourceDirection.Instant, true);
    }
    
    public void SelectProfile(FButton button)
    {
        string clicked = button.data as string;
        switch (clicked)
        {
            case "p1":
                SelectOrCreate(1);
            break;
            
            case "p2":
                // Slots 2 and 3 need the premium pack. Without it the upsell screen opens and no
                // slot changes.
                if (Player.HasPremiumPack)
                {
                    SelectOrCreate(2);
                }
                else
                {
                    ScreenManager.showScreen(new Upsell(), ScreenSourceDirection.Instant, true);
                }
            break;
            
            case "p3":
                if (Player.HasPremiumPack)
                {
                    SelectOrCreate(3);
                }
                else
                {
                    ScreenManager.showScreen(new Upsell(), ScreenSourceDirection.Instant, true);
                }
            break;
        }
    }

    /// <summary>
    /// An existing slot becomes active and the selection marker moves onto its button. An empty
    /// slot is logged as a create event and opened in the naming popup instead.
    /// </summary>
    private void SelectOrCreate(int which)
    {
        if (Player.HasPlayer(which))
        {
            Player.instance.SetPlayerIndex(which);
            images["selection"].SetPosition(buttons["p" + which].GetPosition());
        }
        else
        {            
            PlaygroundSDK.LogEvent("meta", "profile", "create", "which_profile:" + which);
            editIndex = which;
            EditProfile();
        }
    }
    
    public override void willShow()
    {
        Refresh();
    }
    
    public void Refresh()
    {
        int hp1 = Player.GetHearts(1);
        int hp2 = Player.GetHearts(2);
        int hp3 = Player.GetHearts(3);

        // Hearts are shown as a count: with 3 hearts, heart1 to heart3 are visible and heart4 and
        // heart5 are hidden.
        for (int i = 1; i <= 5; ++i)
        {
            images["heart" + i + "_p1"].isVisible = hp1 >= i;
            images["heart" + i + "_p2"].isVisible = hp2 >= i;
            images["heart" + i + "_p3"].isVisible = hp3 >= i;
        }
        
        // name
        labels["p1_name"].text = Player.GetNameForPlayer(1);
        labels["p1_diamonds"].text = "" + Player.instance.CurrentGemsForPlayer(1);
        labels["slot_one"].text = "Level " + Player.instance.CurrentLevelForPlayer(1);
        labels["p1_stars"].text = "" + Player.instance.CurrentStarsForPlayer(1);

        labels["p2_name"].text = Player.GetNameForPlayer(2);
        labels["p2_diamonds"].text = "" + Player.instance.CurrentGemsForPlayer(2);
        labels["slot_two"].text = "Level " + Player.instance.CurrentLevelForPlayer(2);
        labels["p2_stars"].text = "" + Player.instance.CurrentStarsForPlayer(2);

        labels["p3_name"].text = Player.GetNameForPlayer(3);
        labels["p3_diamonds"].text = "" + Player.instance.CurrentGemsForPlayer(3);
        labels["slot_three"].text = "Level " + Player.instance.CurrentLevelForPlayer(3);
        labels["p3_stars"].text = "" + Player.instance.CurrentStarsForPlayer(3);
        
        // Slot 1's panel is also shown when no profile exists at all, and in that case its add-new
        // label is hidden. With only slot 2 filled, slot 1's panel is hidden and its add-new label
        // is shown.
        containers["p1"].isVisible = (!Player.HasPlayer(1) && !Player.HasPlayer(2) && !Player.HasPlayer(3)) || Player.HasPlayer(1);
        containers["p2"].isVisible = Player.HasPlayer(2);
        containers["p3"].isVisible = Player.HasPlayer(3);
        
        labels["add_new_p1"].isVisible = (!Player.HasPlayer(1) && !Player.HasPlayer(2) && !Player.HasPlayer(3)) ? false : !Player.HasPlayer(1);
        labels["add_new_p2"].isVisible = !Player.HasPlayer(2);
        labels["add_new_p3"].isVisible = !Player.HasPlayer(3);
    }
    
    public override void willHide()
    {
    }
}
