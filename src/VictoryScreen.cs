/*
 * Builds the victory screen from the "victory" layout and records the win. It adds a heart, rates
 * the level by remaining health and difficulty mode, fires the static completion events and, for a
 * daily challenge, posts the score with a hash. SetLevel, run from the constructor, sets xpToGive
 * and the per-frame step. didShow then starts CountXP, which drains xpToGive into the player's XP
 * one chunk per frame, refreshing the bar and opening the level-up screen on each level gained,
 * and finally pays the daily gem reward once per daily seed. Meanwhile an update effect rains star
 * particles.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class VictoryScreen : GameScreen
{
	/// <summary>
	/// Static events, so subscribers stay attached across screen instances; each is null-checked
	/// before it is raised.
	/// </summary>
	public delegate void OnLevelCompleteDifficultyHandler(int difficulty);
	public delegate void OnLevelCompletedHandler(int level);
    public delegate void OnLevelCompletedWithChallengeHandler(bool challenge);

    /// <summary>
    /// Compared with the fraction of starting health left when a mode 1 level ends.
    /// </summary>
    public const float THREE_STAR_THRESHOLD = 0.8f;
	public const float TWO_STAR_THRESHOLD = 0.4f;
	
	public static OnLevelCompleteDifficultyHandler OnLevelCompleteDifficulty;
	public static OnLevelCompletedHandler OnLevelComplete;
    public static OnLevelCompletedWithChallengeHandler OnLevelCompletedWithChallenge;

	private LevelModel level;
	private int xpToGive;
	/// <summary>
	/// Width and x of the layout's bar, kept so refreshXP can slide the wipe sprite left by its
	/// unfilled fraction.
	/// </summary>
	private float xpBarWidth;
	private float xpBarX;
	private FWipeSprite xpBar;
	private PersistentUI hud;
    private bool wasDailyChallenge = false;

	public VictoryScreen (LevelModel level, float healthRemaining, int coinsRemaining, int mode, bool wasDailyChallenge) : base ("victory")
	{
        this.wasDailyChallenge = wasDailyChallenge;
		
		FSprite banner;
		
		// A level name with neither "forest" nor "plain" gets the frozen mountain header.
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
		
		banner.SetPosition(positions["victory_banner_anchor"]);
		positions["banner"] = banner.GetPosition();
		images["banner"] = banner;
		banner.data = "banner";
		containers["header"].AddChild(banner);
		
		labels["levelNumber"].MoveToFront();
		
		xpBarWidth = images["victory_xpBar"].width;
		xpBarX = images["victory_xpBar"].x; 
		xpBar = new FWipeSprite("victory_xpBar");
		xpBar.x = images["victory_xpBar"].x;
		// The y offset differs for resources whose suffix contains "iphone"; inserting at the old
		// sprite's index keeps draw order, and the dictionary entry then points at the wipe
		// sprite.
		xpBar.y = images["victory_xpBar"].y + (Futile.resourceSuffix.Contains("iphone") ? 28 : 62);
		xpBar.scale = images["victory_xpBar"].scale;
		images["victory_xpBar"].container.AddChildAtIndex(xpBar, images["victory_xpBar"].container.IndexOf(images["victory_xpBar"]));
		images["victory_xpBar"].RemoveFromContainer();
		images["victory_xpBar"] = xpBar;
		
		// Move all flourishes to the back!!
		foreach(string key in images.Keys) 
		{
			if (key.Contains("flourish"))
				images[key].MoveToBack();
		}		
	
		images["flipX_victory_flourish1"].MoveToFront();
		images["victory_flourish2"].MoveToFront();
		
		Player.instance.SetHearts(Mathf.Min(Player.instance.GetHearts() + 1 , Player.MAX_HEARTS));
		
		// Stop current music
		DamMusic.StopMusic();
		
		// Victory noise
		AudioClip victorySound = FSoundManager.PlaySound("Victory", 0.75f);
		if(victorySound != null)
		DamMusic.PlayMusic("Menu", victorySound.length);
		DateTime startWaiting = DateTime.Now;
		FutileEffect.Create (delegate(FutileEffect effect) 
		{
			// Polled every update: once the screen is out of its container after 1 second, or
			// after 10 seconds regardless, the effect cancels itself and starts menu music, which
			// also covers a missing victory clip.
			if( (container == null && DateTime.Now.Subtract(startWaiting).TotalSeconds > 1) || DateTime.Now.Subtract(startWaiting).TotalSeconds > 10 )
			{
				effect.Cancel();
				DamMusic.PlayMusic("Menu");
			}
		});
		
		SetLevel(level, healthRemaining, mode, wasDailyChallenge);
		
        if (wasDailyChallenge)
        {
            Player.RemoveNotificationForDailyChallenge();

            //WAS DAILY CHALLENGE, LETS UPLOAD IT
            //leaderboard_user_id: an identifier used to describe the user.
            //score: number that is added to the score of that user in the leaderboard
            //device_unique_identifier: an identifier used to describe the device of the user.
            //score_hash: SHA1 hash of the leaderboard_user_id, score as a string and device_unique_identifier, separated by |

            var leaderboardDictionary = new Dictionary<string, object>();
            leaderboardDictionary.Add("leaderboard_user_id", Player.instance.GetLeaderboardUserID());
            leaderboardDictionary.Add("score", coinsRemaining);

            leaderboardDictionary.Add("device_unique_identifier", SystemInfo.deviceUniqueIdentifier);
            // Joins the same three values in dictionary order with "|": user "u1", 120 coins and
            // device "d" hash the string "u1|120|d".
            string hash = SHA1Util.SHA1HashStringForUTF8String(Player.instance.GetLeaderboardUserID() + "|" + coinsRemaining + "|" + SystemInfo.deviceUniqueIdentifier);
            leaderboardDictionary.Add("score_hash", hash);

            PlaygroundSDK.PostJSON("http://dtd.fenvilor.com/scores/submit", leaderboardDictionary, delegate (string obj)
            {
            });

            if (OnLevelCompletedWithChallenge != null)
                OnLevelCompletedWithChallenge(true);
        }
        
        hud = new PersistentUI(this);
        this.AddChild(hud);
		
		AddAnimationGuide("intro", "victory_intro", "position", "in");
		AddAnimationGuide("loop", "victory_intro", "position", "loop");							
		CreateStarRainingEffect();
	}
	
	public static int XP_PER_FRAME = 5;
	IEnumerator LoopHorns()
	{
		// WaitForSeconds runs in scaled time, so the scale is set to 1 first; at 0 the wait would
		// never end.
		Time.timeScale = 1f;
		yield return new WaitForSeconds(0.5f);
		animations["loop"].prep().play();
	}
	
	
	/// <summary>
	/// Mode 1 rates one to three stars, mode 2 records four with the heroic badge, mode 3 records
	/// five with the master badge, and a daily challenge records none; Mathf.Max keeps a better
	/// earlier result.
	/// </summary>
	public void SetLevel(LevelModel level, float healthRemaining, int mode, bool wasDailyChallenge)
	{
        this.level = level;
        
		List<ChallengeModel> challenges = ChallengeModel.GetActiveChallenges();
		float bonus = 1;
		
		// With 20 starting health, 17 left gives 0.85 and three stars, 10 gives 0.5 and two, and 5
		// gives 0.25 and one.
		float healthPercentage = healthRemaining / ((float) level.startingHealth);
		
		images["victory_star1_empty"].isVisible = false;
		images["victory_star2_empty"].isVisible = false;
		images["victory_star3_empty"].isVisible = false;
		images["victory_star1_full"].isVisible = false;
		images["victory_star2_full"].isVisible = false;
		images["victory_star3_full"].isVisible = false;
		images["victory_heroicBadge"].isVisible = false;
		images["victory_masterBadge"].isVisible = false;

        if (wasDailyChallenge)
        {
        }
        else if (mode == 1)
        {
            images["victory_star1_empty"].isVisible = true;
            images["victory_star2_empty"].isVisible = true;
            images["victory_star3_empty"].isVisible = true;
            if (healthPercentage >= THREE_STAR_THRESHOLD)
            {
                Player.instance.SetStars(level.name, Mathf.Max(3, Player.instance.GetStars(level.name)));
            }
            else if (healthPercentage >= TWO_STAR_THRESHOLD)
            {
                Player.instance.SetStars(level.name, Mathf.Max(2, Player.instance.GetStars(level.name)));
            }
            else
            {
                Player.instance.SetStars(level.name, Mathf.Max(1, Player.instance.GetStars(level.name)));
            }

            images["victory_star1_full"].isVisible = true;
            images["victory_star2_full"].isVisible = healthPercentage >= TWO_STAR_THRESHOLD;
            images["victory_star3_full"].isVisible = healthPercentage >= THREE_STAR_THRESHOLD;
        } // END MODE 1
        else if (mode == 2)
        {
            Player.instance.SetStars(level.name, Mathf.Max(4, Player.instance.GetStars(level.name)));
            if (OnLevelCompleteDifficulty != null)
                OnLevelCompleteDifficulty(2);

            images["victory_heroicBadge"].isVisible = true;
        } // END MODE 2
        else if (mode == 3)
        {
            Player.instance.SetStars(level.name, Mathf.Max(5, Player.instance.GetStars(level.name)));
            if (OnLevelCompleteDifficulty != null)
                OnLevelCompleteDifficulty(3);

            images["victory_masterBadge"].isVisible = true;
        } // END MODE 3

        if (OnLevelComplete != null)
            OnLevelComplete(level.id);
		
        
        foreach (ChallengeModel challenge in challenges)
        {
            bonus += challenge.xpBonus;
        }
		// Each active challenge adds its bonus to a base of 1: bonuses of 0.25 and 0.5 on 200
		// experience give round(1.75 × 200) = 350 XP.
		xpToGive = Mathf.RoundToInt(bonus * level.experience);
		// xpToGive / 100 is integer division: 350 counts 3 per frame, and anything under 200
		// counts 1.
		XP_PER_FRAME = Mathf.Max(1, Mathf.RoundToInt(xpToGive / 100));
		
		// If MAX level then don't show the text
		PlayerLevelModel pLevel = PlayerLevelModel.Find(Player.instance.currentLevel);
		// A threshold of -1 marks the top player level; the text below is still set but stays
		// hidden.
		if(pLevel.threshold == -1) {
			labels["you_gained_xp"].isVisible = false;	
		}
		
		labels["you_gained_xp"].text = "YOU GAINED " + xpToGive + " XP";
		refreshXP();
		
		labels["levelNumber"].text = "LEVEL " + level.sequence;
		buttons["victory_restart"].SignalRelease += OnRestart;
		buttons["victory_next"].SignalRelease += OnNext;
		

		AddModal();
	}
	
	public override void didShow ()
	{
		base.didShow ();
		ScreenManager.coroutineHandler.StartCoroutine(LoopHorns());
		ScreenManager.StartCoroutine(CountXP());
		FSoundManager.PlaySound("rope_creak");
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
			// With 250 of 1000 XP the wipe shows 0.25 and the sprite moves left by 0.75 of the bar
			// width; Min keeps the fill at most 1.
			float xpPercent = Mathf.Min(1, ((float) Player.instance.currentXP) / ((float) pLevel.threshold));
			xpBar.wipeRightAmount = xpPercent;
			xpBar.x = xpBarX - ((1 - xpPercent) * xpBarWidth);
		}
		
		
		
	}
	
	IEnumerator CountXP()
	{
		
		yield return new WaitForSeconds(0.5f);
		
		while(xpToGive > 0 ) 
		{
			// The last chunk may be smaller: 350 XP at 3 per frame ends with a chunk of 2.
			int xp = Mathf.Min(xpToGive, XP_PER_FRAME);
			xpToGive -= xp;
			// True means a level was gained; the level-up screen opens on top at once while
			// counting goes on behind it.
			if(Player.instance.AddXP(xp)) {
				// LEVEL UP!!
				ScreenManager.showScreen(new LevelUpScreen(), ScreenSourceDirection.Instant, true);	
				Player.instance.SetUpgradeNotification();
				// LEVEL UP PING
				
				FSoundManager.PlaySound("level_up");
                PlaygroundSDK.LogEvent("meta", "level_up", "" + Player.instance.currentLevel, new KeyValuePair<string, string>[] { });
			}
			refreshXP();
			yield return new WaitForEndOfFrame();
		}
		
		// Award daily bonus !!
		if(wasDailyChallenge)
		{
			// The stored seed limits the gem reward to once per daily seed; GetInt returns 0 when
			// nothing is stored.
			if (PlayerPrefs.GetInt("last_beaten_challenge_seed") != Player.GetDailySeed())
			{
				PlayerPrefs.SetInt("last_beaten_challenge_seed", Player.GetDailySeed());
				LevelChallengeModel val = LevelChallengeModel.GetDailyChallenge();
				
				Debug.Log ("DAILY CHALLENGE: AWARD " + val.GemReward + " GEMS");
				Player.instance.AddGems(val.GemReward);
				
				GenericPopup popup = GenericPopup.CreateGenericPopup(GenericPopup.Type.DailyChallengeAlert)
					.SetHeader ( string.Empty )
					.SetMessage ( string.Empty, string.Empty, string.Empty, ' ' )
					.ConfineTouchToPopup();
				ScreenManager.showScreen(popup, ScreenSourceDirection.Instant, true);
				
				popup.buttons["daily_okay"].SignalRelease += delegate (FButton button)
				{
					ScreenManager.hideScreen(popup, ScreenSourceDirection.Instant);
				};

			}
		}
	}
	
	public void OnRestart(FButton button)
	{
		
		DtDScreenManager.LoadPreviewScreen(level.name, ScreenSourceDirection.WaitForDoors, null, false);
		DamMusic.PlayMusic("Menu");

	}
	
	public void OnNext(FButton button)
	{
 		DtDScreenManager.LoadMapScreen(ScreenSourceDirection.WaitForDoors, wasDailyChallenge);
		DamMusic.PlayMusic("Menu");
	}
	
	

   
	/// <summary>
	/// growingProb accumulates the expected number of new stars each update; a star spawns while a
	/// random draw is below it, taking 1 off per star. With the default rate and a screen as wide
	/// as widescreenWidth, that is 3 × 3 × 1.1111 ≈ 10 stars per second.
	/// </summary>
	void CreateStarRainingEffect(int starRate = 3)
	{
		float growingProb = 0;
		int startFrame = Time.frameCount;
		// This effect is rather complex, so let's manage it's lifecyle with an update loop. 
        FutileEffect.Create(delegate(FutileEffect rainEffect) 
        {
			growingProb += ((float) starRate) * 3 * 1.1111f * Futile.screen.width * Time.deltaTime / Futile.screen.widescreenWidth;
			// The rain runs for at least 30 frames, then stops once the screen is out of its
			// container.
			if(Time.frameCount - startFrame > 30 && container == null) 
			{
				FutileEffect.Cancel(rainEffect);
				rainEffect.Cancel();
			} 
			else 
			{
				while(UnityEngine.Random.value < growingProb) 
				{
					try
					{
						FSprite newParticle = new FSprite("victory_particle");
						// Each star spins 20 to 40 degrees, scaled by smoothDeltaTime, in a random
						// direction and falls 2 to 4 units per frame.
						float rot = Mathf.Sign(UnityEngine.Random.value - .5f) * (20 * UnityEngine.Random.value + 20) * Time.smoothDeltaTime;
						float vel = (UnityEngine.Random.value * -2f) - 2f;
						newParticle.scale = 1 - .5f * UnityEngine.Random.value;
						newParticle.rotation = UnityEngine.Random.value * 360;
						// Starts one sprite height above the top edge, at a random x across the
						// screen width.
						newParticle.y = (Futile.screen.halfHeight + newParticle.height);
						newParticle.x = (UnityEngine.Random.value - .5f) * Futile.screen.width;
						newParticle.alpha = .6f + (UnityEngine.Random.value * .4f);
						AddChildAtIndex(newParticle, 1);
						FutileEffect.Create(
							 delegate(FutileEffect effect) 
							 {
								newParticle.y += vel;
								newParticle.rotation += rot;
								// Removed once it falls 1.1 half-heights below the screen center.
								if(newParticle.y < -1.1f * Futile.screen.halfHeight) 
								{
									newParticle.RemoveFromContainer();
									effect.Cancel();
								}
							}
						).RegisterAs(rainEffect, false);
						--growingProb;
					
						
						
					} catch (Exception e)
					{
						Debug.Log (e.ToString ());
						FutileEffect.Cancel(rainEffect);
						rainEffect.Cancel();
					}
				}
			}
           
        });
      
    }
}
