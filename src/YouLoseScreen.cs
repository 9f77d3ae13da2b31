/*
 * Builds the defeat screen from the "defeat" layout with the same level banner and wipe-sprite XP
 * bar as the victory screen, but gives no XP: SetLevel shows 0 gained and only redraws the bar
 * from the player's current progress. After didShow, LoopDefeat waits 0.7 seconds and starts the
 * looping animation. When at least five free skill points are reported, it also opens an upgrade
 * alert.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class YouLoseScreen : GameScreen
{
	public const float THREE_STAR_THRESHOLD = 0.8f;
	public const float TWO_STAR_THRESHOLD = 0.4f;
	private LevelModel level;
	private int xpToGive;
	private float xpBarWidth;
	private float xpBarX;
	private FWipeSprite xpBar;
	private PersistentUI hud;
	
	public YouLoseScreen (LevelModel level) : base ("defeat")
	{
		// Get level banner image.
		FSprite banner;
		
		if (level.name.Contains("forest"))
		{
			banner = new FSprite("levelPreview_wildGrove_header");
		}
		else if (level.name.Contains("plain"))
		{
			banner = new FSprite("levelPreview_dustyPlains_header");
		}
		else
		{
			banner = new FSprite("levelPreview_frozenMountain_header");
		}
		
		// Place banner where it belongs within the screen positions
		banner.SetPosition(positions["defeat_banner_anchor"]);
		positions["banner"] = banner.GetPosition();
		
		// Add banner to images and allow for vibration
		images["banner"] = banner;
		banner.data = "banner";
		
		// Place banner within proper container
		containers["header"].AddChild(banner);
		
		// Place levelnumber over banner sign
		labels["levelNumber"].MoveToFront();
		
		// Add settings for the xp bar
		xpBarWidth = images["defeat_xpBar"].width;
		xpBarX = images["defeat_xpBar"].x; 
		xpBar = new FWipeSprite("defeat_xpBar");
		xpBar.x = images["defeat_xpBar"].x;
		// The offset differs for resources whose suffix contains "iphone"; the new sprite takes
		// the old one's container index so draw order is kept, while images["defeat_xpBar"] keeps
		// the removed sprite and refreshXP uses the xpBar field.
		xpBar.y = images["defeat_xpBar"].y + (Futile.resourceSuffix.Contains("iphone") ? 51 : 104);
		images["defeat_xpBar"].container.AddChildAtIndex(xpBar, images["defeat_xpBar"].container.IndexOf(images["defeat_xpBar"]));
		images["defeat_xpBar"].RemoveFromContainer();
		
		// Move all flourishes to the back!!
		foreach(string key in images.Keys) 
		{
			if (key.Contains("flourish"))
				images[key].MoveToBack();
		}
		
		
		// Stop current music
		DamMusic.StopMusic();
		
		// Death noise
		FSoundManager.PlaySound("Defeat", 0.75f);
		
		SetLevel(level);
		
		AddAnimationGuide("intro", "defeat_intro", "position", "in");
		AddAnimationGuide("loop", "defeat_intro", "position", "loop");
		
		AddModal();
	}
	
	public static int XP_PER_FRAME = 5;
	
	public void SetLevel(LevelModel level)
	{
		this.level = level;
	
		// A loss always reports zero XP gained.
		labels["you_gained_xp"].text = "YOU GAINED " + 0 + " XP";	
		refreshXP();
		
		labels["levelNumber"].text = "LEVEL " + level.sequence;
		buttons["defeat_restart"].SignalRelease += OnRestart;
		buttons["defeat_next"].SignalRelease += OnNext;

        hud = new PersistentUI(this);
        this.AddChild(hud);
	}
	
	public override void didShow()
	{
		base.didShow();	
		ScreenManager.coroutineHandler.StartCoroutine(LoopDefeat());
		FSoundManager.PlaySound("rope_creak");
	}
	
	IEnumerator LoopDefeat()
	{
		// WaitForSeconds runs in scaled time, so a time scale of 0 would hold back both the loop
		// animation and the alert.
		yield return new WaitForSeconds(0.7f);
		animations["loop"].prep().play();
		
		// CalculateFreeSP(-1) must report 5 or more for the alert; its close button hides the
		// popup and upgrade_go loads the upgrade screen.
		if (UpgradeScreen.CalculateFreeSP (-1) >= 5) {
			PlaygroundSDK.LogEvent ("meta", "upgrades", "unspent_alert");
			GenericPopup popup = GenericPopup.CreateGenericPopup (GenericPopup.Type.UpgradeAlert)
				. SetHeader ( string.Empty )
				. SetMessage ( string.Empty, string.Empty, string.Empty, ' ' )
				. ConfineTouchToPopup ();
			ScreenManager.showScreen (popup, ScreenSourceDirection.Instant, true);
			
			popup.buttons ["upgrades_close"].SignalRelease += delegate(FButton button) {
				ScreenManager.hideScreen (popup, ScreenSourceDirection.Instant);
			};
			popup.buttons ["upgrade_go"].SignalRelease += delegate(FButton button) {
				DtDScreenManager.LoadUpgradeScreen ();
			};
		}
	}
	
	private void refreshXP()
	{
		PlayerLevelModel pLevel = PlayerLevelModel.Find(Player.instance.currentLevel);
		labels["xp_remaining"].text = (pLevel.threshold - Player.instance.currentXP) + " XP UNTIL NEXT LEVEL";	
		labels["playerLevel_number"].text = "" + Player.instance.currentLevel;
		
		// max level 
		if(pLevel.nextLevel == null) {
			xpBar.wipeRightAmount = 1;
			labels["xp_remaining"].isVisible = false;	
		}
		else {
			// Same fill as the victory bar: 600 of 800 XP gives 0.75 and a left shift of 0.25 of
			// the bar width.
			float xpPercent = Mathf.Min(1, ((float) Player.instance.currentXP) / ((float) pLevel.threshold));
			xpBar.wipeRightAmount = xpPercent;
			xpBar.x = xpBarX - ((1 - xpPercent) * xpBarWidth);
		}
		
		
		
	}
		
	
	public void OnRestart(FButton button)
	{
		DamMusic.StopMusic();
		DamMusic.PlayMusic("Menu");
		// Reads the daily challenge model from LevelScreen.currentLevelScreen, so that screen must
		// still be set when restart is pressed.
		DtDScreenManager.LoadPreviewScreen(level.name, ScreenSourceDirection.WaitForDoors, LevelScreen.currentLevelScreen.dailyChallengeModel, true);
	}
	
	public void OnNext(FButton button)
	{
		DamMusic.StopMusic();
		DamMusic.PlayMusic("Menu");
		// Returns to the map with false for the daily flag.
		DtDScreenManager.LoadMapScreen(ScreenSourceDirection.WaitForDoors, false);
		
		
	}
}
