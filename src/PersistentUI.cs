/*
 * A map-screen HUD that shows gems, stars, player level, XP and hearts from Player and opens gem
 * or heart purchase screens. Refresh rewrites every label from Player and, from the heart
 * countdown, decides whether the timer strip should slide in or out. The timer strip moves between
 * its resting y and 100 units above it, through per-frame easing handlers that unsubscribe
 * themselves on arrival. On web builds, both purchase buttons first require a logged-in Kongregate
 * state; otherwise they show a locked alert that blocks map scrolling until it is dismissed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PersistentUI : MetaContainer {

	/// <summary>
	/// Resting y of the timer background, recorded only on the constructor branch that shows the
	/// timer; HeartsAnimateOn eases back to it, and HeartsAnimateOff eases to it plus 100.
	/// </summary>
	private float heartsBkgY;
	/// <summary>
	/// Label y minus background y, so the label keeps its place while the background moves; for
	/// example, a background at 300 and a label at 310 give 10.
	/// </summary>
	private float heartsTextOffset;

	private GameScreen owner;

	/// <summary>
	/// Gates Refresh from starting the slide-off: the constructor's timer branch and
	/// HeartsAnimateOn's arrival set it true, and HeartsAnimateOff's arrival sets it false.
	/// </summary>
	private bool heartsUIAnimated;

	public PersistentUI(GameScreen owner) : base("persistentUI", false) {

		// The button is placed at the container image's position and inserted at child index 0, so
		// it sits beneath the container's existing children.
		FButton MapUIButton = new FButton("map_UIcontainer", "map_UIcontainer");
		MapUIButton.x = images ["map_UIcontainer"].x;
		MapUIButton.y = images ["map_UIcontainer"].y;
		images ["map_UIcontainer"].container.AddChildAtIndex (MapUIButton, 0);

		buttons ["map_addGems"].SignalRelease += onGemsPressed;
		buttons ["map_addGems"].clickSoundName = "button_tap";
		buttons ["map_addHearts"].SignalRelease += onHeartsPressed;
		buttons ["map_addHearts"].clickSoundName = "button_tap";

		// With the premium pack or 5 hearts there is no countdown, so the timer starts hidden and
		// never animates.
		if (Player.HasPremiumPack || Player.instance.GetHearts() == 5) {
			images["map_heartsTimer_bkg"].isVisible = false;
			labels["hearts_timer"].isVisible = false;
			this.heartsUIAnimated = false;
		} else {
			// The resting position and label offset are captured before both are shifted 100
			// units, so the easing handlers can slide them back.
			this.heartsBkgY = images["map_heartsTimer_bkg"].y;
			this.heartsTextOffset = labels["hearts_timer"].y - heartsBkgY;
			images["map_heartsTimer_bkg"].y += 100;
			labels["hearts_timer"].y += 100;
			images["map_heartsTimer_bkg"].isVisible = true;
			labels["hearts_timer"].isVisible = true;
			this.heartsUIAnimated = true;
		}


		// This registers progress["xp"], whose scaleX Refresh sets as the fill fraction.
		AddProgressBar ("xp", "map_xpBar", false);
		
		// Refresh runs once here so every label is filled before the first show.
		Refresh ();
		
		MoveToFront ();
		
		// willShow preps the intro before the owner shows and hooks Refresh to every frame;
		// didShow plays the intro, and didHide unhooks Refresh.
		owner.onDidShow += didShow;
		owner.onWillShow += willShow;
		owner.onDidHide += didHide;
		
		// Intro and exit use the same source, played "in" or "out"; the intro is prepped now so it
		// starts staged.
		AddAnimationGuide ("intro", "persistentUI_intro", "position", "in");
		AddAnimationGuide ("exit", "persistentUI_intro", "position", "out");
		animations ["intro"].prep ();
	}

	public void willShow(GameScreen screen) {
		Futile.instance.SignalUpdate += Refresh;
		animations ["intro"].prep ();
	}
	
	public void didShow(GameScreen screen) {
		animations ["intro"].playOnce ();
	}
	
	public void didHide(GameScreen screen) {
		Futile.instance.SignalUpdate -= Refresh;
	}
	
	public void Exit() {
		animations ["exit"].prep ().playOnce ();

		// Without a countdown, the timer is hidden outright instead of waiting for a tick.
		if (Player.HasPremiumPack || Player.instance.GetHearts() == 5) {
			images ["map_heartsTimer_bkg"].isVisible = false;
			labels ["hearts_timer"].isVisible = false;
		}
	}
	
	public void Refresh() {
		// The star cap is 90, or 60 when the coming-soon banner is configured.
		int maxStars = 90; //if comingSoon Banner:60
		if (DtDConfig.ShowComingSoonBanner) { maxStars = 60;}
		labels ["gem_total"].text = "" + Player.instance.currentGems;
		labels ["star_total"].text = "" + Player.instance.CurrentStarsForPlayer(Player.instance.GetPlayerIndex()) + "/" + maxStars;
		labels["levelNumber"].text = "" + Player.instance.currentLevel;
		
		PlayerLevelModel level = PlayerLevelModel.Find (Player.instance.currentLevel);
		if (level.nextLevel != null) {
			// XP is the fraction of this level's threshold, capped at 1; for example, 150 of 200
			// gives 0.75, and 250 of 200 gives 1.0. A level with no next level shows a full bar
			// and "Maxed Out". The xp label is optional, hence the ContainsKey checks.
			float progress = Mathf.Min(1.0f, (float)Player.instance.currentXP / level.threshold);
			
			this.progress["xp"].scaleX = progress;
			
			if (labels.ContainsKey("xp")) {
				this.labels["xp"].text = "" + Player.instance.currentXP + "/" + level.threshold + " XP";
			}
		} else {
			this.progress["xp"].scaleX = 1.0f;
			
			if (this.labels.ContainsKey("xp")) {
				this.labels["xp"].text = "Maxed Out";
			}
		}

		
		// Refresh runs every frame while shown, so Unity's time scale is forced back to 1 each
		// frame.
		Time.timeScale = 1.0f;
		
		Player.instance.ClearHeartsSignals();

		// Premium players see no heart UI at all; the text below is still updated on the hidden
		// labels.
		if (Player.HasPremiumPack) {
			labels["hearts_total"].isVisible = false;
			buttons ["map_addHearts"].isVisible = false;
			images ["persistentUI_hearts_container"].isVisible = false;
			images["map_heartsTimer_bkg"].isVisible = false;
			labels["hearts_timer"].isVisible = false;
		}
		
		int hearts = Player.instance.GetHearts();
		labels ["hearts_total"].text = hearts.ToString () + "/" + Player.MAX_HEARTS;
		// This keeps the total current when a heart is awarded between refreshes.
		Player.signalHeartAwarded += delegate (int value) {
			labels ["hearts_total"].text = value.ToString () + "/" + Player.MAX_HEARTS;
		};

		
		string timeString;
		
		int timeUntilNextHeart = Player.instance.GetNextHeartTime();
		
		// Seconds become m:ss; 125 gives "2:05". A negative value such as -5 truncates to 0
		// minutes, and its -5 remainder clamps to 0, giving "0:00".
		timeString = "" + (timeUntilNextHeart / 60) + ":" + Mathf.Clamp((timeUntilNextHeart % 60), 0, 59).ToString("D2");
		labels ["hearts_timer"].text = timeString;
		
		// A positive countdown subscribes to per-second ticks. A negative one, while the strip is
		// below half the screen height and flagged animated, starts the slide-off. Zero does
		// neither.
		if (timeUntilNextHeart > 0) {
			Player.signalHeartTick += OnHeartTick;
		} else if (timeUntilNextHeart < 0 && images["map_heartsTimer_bkg"].y < Futile.screen.widescreenHalfHeight && this.heartsUIAnimated) {
			Futile.instance.SignalUpdate += HeartsAnimateOff;
		}
	}
	
	public void OnHeartTick(int value) {
		labels ["hearts_timer"].isVisible = true;
		images["map_heartsTimer_bkg"].isVisible = true;
		// Negative remainders show as "00". A negative value slides the strip off if it is still
		// on screen, and a positive value slides it back if it sits above half height.
		labels ["hearts_timer"].text = "" + (value/60) + ":" + Mathf.Max(0, value % 60).ToString("D2");

		if (value < 0 && images["map_heartsTimer_bkg"].y < Futile.screen.widescreenHalfHeight) {
			Futile.instance.SignalUpdate += HeartsAnimateOff;
		}

		if (value > 0 && images["map_heartsTimer_bkg"].y > Futile.screen.widescreenHalfHeight) {
			Futile.instance.SignalUpdate += HeartsAnimateOn;
		}
	}

	private void HeartsAnimateOn() {
		// Each frame moves 10% of the remaining distance; from 400 toward 300, y goes 390, then
		// 381, and so on, until it is within 0.5 and the handler detaches itself.
		images ["map_heartsTimer_bkg"].y = 0.9f * images ["map_heartsTimer_bkg"].y + 0.1f * heartsBkgY;
		labels ["hearts_timer"].y = images ["map_heartsTimer_bkg"].y + heartsTextOffset;

		if (Mathf.Abs (images ["map_heartsTimer_bkg"].y - heartsBkgY) < 0.5f) {
			Debug.Log ("hearts UI animated false");
			Futile.instance.SignalUpdate -= HeartsAnimateOn;
			this.heartsUIAnimated = true;
		}
	}

	private void HeartsAnimateOff() {
		// This is the same easing, aimed at the raised position heartsBkgY + 100.
		images ["map_heartsTimer_bkg"].y = 0.9f * images["map_heartsTimer_bkg"].y + 0.1f * (heartsBkgY + 100);
		labels ["hearts_timer"].y = images ["map_heartsTimer_bkg"].y + heartsTextOffset;
		
		if (Mathf.Abs(images ["map_heartsTimer_bkg"].y - heartsBkgY - 100) < 0.5f) {
			Futile.instance.SignalUpdate -= HeartsAnimateOff;
			this.heartsUIAnimated = false;
		}
	}
	
	public void onGemsPressed(FButton button) {
		// Web builds sell only to a logged-in Kongregate user; other builds go straight to the
		// store popups.
		if(DtDConfig.IS_WEB_BUILD)
		{

			if(Kongregate.Instance.GuestState == KongregateState.LOGGED_IN) //no pop up
			{
				// Non-premium players are offered the premium pack; premium players get the plain
				// gem popup.
				if(Player.HasPremiumPack == false)
				{
					ScreenManager.showScreen(new PremiumGemPopup(), ScreenSourceDirection.Instant, true);
				}
				else
				{
					ScreenManager.showScreen(new GemPopup("moreGems_post"), ScreenSourceDirection.Instant, true);
				}
				
				PlaygroundSDK.LogEvent("buy", "gems", "open_click", new KeyValuePair<string, string>[0]);
				FSoundManager.PlaySound("rope_creak");
			}
			else
			{
				Kongregate.Instance.ShowSignIn();
				
				// The alert is lowered 50 units and map scrolling is disabled; either button
				// removes the alert and re-enables scrolling.
				GenericPopup popUp = GenericPopup.CreateGenericPopup(GenericPopup.Type.LockedAlert).SetHeader("Purchasing Locked").SetMessage("You must sign in to your","Kongregate account to purchase","anything!", ' ');
				
				popUp.ConfineTouchToPopup().AddModal();
				
				popUp.y = popUp.y - 50;
				
				DtDScreenManager.mapScreen.scroller.isEnabled = false;
				
				popUp.cancelButton.SignalRelease += delegate (FButton cancelB) {
					popUp.RemoveFromContainer ();
					DtDScreenManager.mapScreen.scroller.isEnabled = true;
				};
				popUp.okayButton.SignalRelease += delegate (FButton okayB) {
					popUp.RemoveFromContainer ();
					DtDScreenManager.mapScreen.scroller.isEnabled = true;
				};
				// The alert is added directly to the stage rather than through ScreenManager.
				Futile.stage.AddChild(popUp);
			}
		}
		else
		{
			if(Player.HasPremiumPack == false)
			{
				ScreenManager.showScreen(new PremiumGemPopup(), ScreenSourceDirection.Instant, true);
			}
			else
			{
				ScreenManager.showScreen(new GemPopup("moreGems_post"), ScreenSourceDirection.Instant, true);
			}
			
			PlaygroundSDK.LogEvent("buy", "gems", "open_click", new KeyValuePair<string, string>[0]);
			FSoundManager.PlaySound("rope_creak");
		}
	
	}
	
	/// <summary>
	/// This mirrors onGemsPressed with the heart popup, which is shown with its header label
	/// hidden.
	/// </summary>
	public void onHeartsPressed(FButton button) {

		//			  purchase hearts screen		//
		
		if(DtDConfig.IS_WEB_BUILD)
		{
			if(Kongregate.Instance.GuestState == KongregateState.LOGGED_IN) //no pop up
			{
			
				PlaygroundSDK.LogEvent("buy", "hearts", "open_click", new KeyValuePair<string, string>[0]);
			
				HeartPopup popup = new HeartPopup ();
				popup.labels["header"].isVisible = false;
				ScreenManager.showScreen(popup, ScreenSourceDirection.Instant, true);
				FSoundManager.PlaySound("rope_creek");
			}
			else
			{
				Kongregate.Instance.ShowSignIn();
				
				GenericPopup popUp = GenericPopup.CreateGenericPopup(GenericPopup.Type.LockedAlert).SetHeader("Purchasing Locked").SetMessage("You must sign in to your","Kongregate account to purchase","anything!", ' ');
				
				popUp.ConfineTouchToPopup().AddModal();
				
				popUp.y = popUp.y - 50;
				
				DtDScreenManager.mapScreen.scroller.isEnabled = false;
				
				popUp.cancelButton.SignalRelease += delegate (FButton cancelB) {
					popUp.RemoveFromContainer ();
					DtDScreenManager.mapScreen.scroller.isEnabled = true;
				};
				popUp.okayButton.SignalRelease += delegate (FButton okayB) {
					popUp.RemoveFromContainer ();
					DtDScreenManager.mapScreen.scroller.isEnabled = true;
				};
				
				Futile.stage.AddChild(popUp);
				
			}
		}
		else
		{
			PlaygroundSDK.LogEvent("buy", "hearts", "open_click", new KeyValuePair<string, string>[0]);
			
			HeartPopup popup = new HeartPopup ();
			popup.labels["header"].isVisible = false;
			ScreenManager.showScreen(popup, ScreenSourceDirection.Instant, true);
			FSoundManager.PlaySound("rope_creek");
		}

	}
	
}
