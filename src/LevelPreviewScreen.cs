/*
 * Shows the pre-game preview for one level: a backdrop of the level's background and dam, a
 * header, earned stars, four difficulty tabs unlocked by star count, challenge banners, three
 * booster slots and the summed XP multiplier. The constructor builds the backdrop, wires buttons
 * and ties UI nodes to each tab's "on" state in initializeUI, then draws a layout through
 * refreshUI. That layout is either the normal tab view or, when dailyChallenge is set, the
 * daily-challenge view. willShow re-selects the current tab through ModeChange, which activates
 * the matching challenges in ChallengeModel and redraws. StartGame plays both exit animations,
 * then loads LevelScreen with mode, dailyChallenge and bonusCoins. The Player tick signals
 * subscribed in the constructor are removed in HandleRemovedFromStage.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelPreviewScreen : GameScreen
{
	/// <summary>
	/// Scale given to every booster icon sprite that refreshTotals creates.
	/// </summary>
	private const float BOOST_SCALE = 0.5f;

	private LevelModel _level;
	/// <summary>
	/// Switching levels resets mode to 1 and bonusCoins to 0 and updates the number label,
	/// background, header and challenge banners. It does not call refreshUI or clear
	/// dailyChallenge.
	/// </summary>
	public LevelModel level
	{
		get
		{
			return _level;
		}
		set
		{
			// Must be assigned first, because the label below reads it back through the level
			// getter.
			_level = value;
			labels["levelNumber"].text = "LEVEL "+level.sequence;
			mode = 1;
			bonusCoins = 0;
			// Unlike the constructor, which picks the background from the level name, this uses
			// the level's BackgroundImage element name.
			background.SetElementByName(_level.BackgroundImage);
			UpdateHeader();
			UpdateChallengeBanners();
		}
	}
	private int[][,] waveSet;
	private int wave;

	private FContainer preview;

	/// <summary>
	/// When non-null, refreshUI uses the daily layout, ModeChange activates this challenge and
	/// ignores the tab, and StartGame passes it on with gameplay type "daily". The constructor's
	/// refreshUI runs while it is still null, so the first layout is always the normal one.
	/// </summary>
	public LevelChallengeModel dailyChallenge;

	/// <summary>
	/// Holds the background and the dam; it is inserted at child index 0 so it draws beneath the
	/// rest of the screen.
	/// </summary>
	private FContainer fakeLevel;
	private FSprite background;
	private MetaContainer dam;

	private PersistentUI hud;

	/// <summary>
	/// Selected tab, 1 to 4, used to build toggle keys such as "mode3". A value outside 1 to 4 has
	/// no matching toggle.
	/// </summary>
	public int mode = 1;

	/// <summary>
	/// Bonus cash from the active heroic, master or daily challenge. StartGame hands it to the
	/// dam's MoneyOrder and then clears it.
	/// </summary>
	public int bonusCoins = 0;
	
	public LevelPreviewScreen(LevelModel level) : base ("levelPreview")
	{
		_level = level;
		fakeLevel = new FContainer();
		// Matching uses substrings: "forest" gives bg_forest and "plain" gives bg_plains. Any
		// other name falls back to bg_mountains.
		if(level.name.Contains("forest"))
		{
			background = new FSprite("bg_forest");
		}
		else if(level.name.Contains("plain"))
		{
			background = new FSprite("bg_plains");
		}
		else
		{
			background = new FSprite("bg_mountains");
		}
		dam = new MetaContainer("dam", false);
		dam.containers["icons"].isVisible = false;
		dam.containers["hp"].isVisible = false;
		// Scales the background to fill the screen height. For example, a 320-pixel-high sprite on
		// a 640-pixel-high screen gets scale 2.
		background.scale = Futile.screen.height/background.height;

		fakeLevel.AddChild(background);
		fakeLevel.AddChild(dam);
		
		AddModal();
		
		AddChildAtIndex(fakeLevel,0);

		// initializeUI must come first: it creates the challenge sprites and modeTabs, which the
		// refresh path and the tab links rely on.
		initializeUI();
		refreshUI();

		// Starts with the free-spin countdown text; willShow overwrites it with the
		// daily-challenge countdown.
		labels["time_value"].text = BoosterScreen.TimeToNextSpin();

		// The handler is stored in a field so it can be unsubscribed later and called directly
		// from willShow. It formats seconds as H:MM:SS without leading zero units: 5 gives "5", 42
		// gives "42", 75 gives "1:15", and 3725 gives "05", then "02:05", then "1:02:05".
		Player.signalDailyChallengeTick += dailyChallengeTick = (value) => 
		{
			string str = (value<10)?value.ToString():(value % 60).ToString("D2");
			if(value >= 60)
				str = ((value<3600)?(value/60).ToString():(value/60%60).ToString("D2"))+":"+str;
			if(value >= 3600) 
				str = (value/3600)+":"+str;
			labels["time_value"].text = str;
		};


		// While the text contains "NOW", the label pulses every frame. isPulsing keeps
		// PulseBoosterTimer from being subscribed twice, and on stopping the label's base scale is
		// restored.
		Player.signalFreeSpinTick += freeSpinTick = (text) => 
		{
			if(text.Contains("NOW"))
			{
				if(!isPulsing)
				{
					isPulsing = true;
					Futile.instance.SignalUpdate += PulseBoosterTimer;
				}
			}
			else if(isPulsing)
			{
				isPulsing = false;
				Futile.instance.SignalUpdate -= PulseBoosterTimer;
				labels["booster_timer"].scale = pulseScale;
			}
			labels["booster_timer"].text = text;
		};

		// Base scale that the pulse oscillates around and that is restored when pulsing stops.
		pulseScale = labels["booster_timer"].scale;

		
		// Added after everything else, so it sits on top; StartGame waits for its exit animation
		// as well.
		hud = new PersistentUI(this);
		AddChild(hud);

		AddAnimationGuide("intro", "levelPreview_intro", "position", "in");
		AddAnimationGuide("exit", "levelPreview_intro", "position", "out");
	}

	private FToggleGroup modeTabs;
	private float pulseScale;
	private bool isPulsing = false;
	private Player.HeartsSignal dailyChallengeTick;
	private Player.FreeSpinSignal freeSpinTick;
	/// <summary>
	/// Turns button data like "booster2" into "2", then into slot index 1. int.Parse throws if what
	/// remains after removing "booster" is not a number.
	/// </summary>
	public void onClick(FButton button)
	{
		string itemText = (string)button.data;
		itemText = itemText.Replace("booster", string.Empty);
		Debug.Log("onClick: " + (int.Parse(itemText)-1));
		DtDScreenManager.ShowBoostScreen(int.Parse(itemText)-1);
	}

	public override void didShow ()
	{
		base.didShow ();
		FSoundManager.PlaySound("rope_creak");
	}


	/// <summary>
	/// Re-selects the tab for the current mode without a sound, which reactivates its challenges
	/// and redraws. It then fills the countdown at once rather than waiting for the next tick, and
	/// reloads the booster and XP totals.
	/// </summary>
	public override void willShow ()
	{
		base.willShow ();
		labels["booster_timer"].text = BoosterScreen.TimeToNextSpin();
		
		ScreenManager.coroutineHandler.StartCoroutine(ShowTutorial());

		modeTabs.ToggleToggled(toggles["mode"+mode]);
		ModeChange(toggles["mode"+mode], false);

		dailyChallengeTick(Player.SecondsUntilSeedChange());

		refreshTotals();

	}

	/// <summary>
	/// After one second, points the "preview" tutorial downward at every state button of the first
	/// booster toggle.
	/// </summary>
	public IEnumerator ShowTutorial()
	{
		yield return new WaitForSeconds(1.0f);
		List<FButton> buttons = new List<FButton>();
		foreach(FButton button in toggles["booster1"].buttons.Values)
		{
			buttons.Add(button);
		}
		TutorialManager.Show("preview", buttons.ToArray(),  TutorialOverlay.Direction.Down);
	}

	/// <summary>
	/// Static, so it outlives this screen. StartGame stores the chosen mode here and LoadPriorMode
	/// copies it back; until a game is started it stays 0.
	/// </summary>
	static int priorMode = 0;
	/// <summary>
	/// Reloads boosters and challenge totals after any popup closes, so changes made there appear
	/// here.
	/// </summary>
	public override void popupClosed(GameScreen popup)
	{
		refreshTotals();
	}

	/// <summary>
	/// Each header shows when its substring is found in the level name. A name matching none hides
	/// all three.
	/// </summary>
	public void UpdateHeader()
	{
		images["levelPreview_frozenMountain_header"].isVisible = _level.name.Contains("mountain");
		images["levelPreview_dustyPlains_header"].isVisible = _level.name.Contains("plains");
		images["levelPreview_wildGrove_header"].isVisible = _level.name.Contains("forest");
	}

	public void LoadPriorMode()
	{
		this.mode = priorMode;
	}

	/// <summary>
	/// Scale swings between pulseScale and pulseScale + 0.05 at 4 radians per second, about a
	/// 1.57-second cycle. For example, with a base of 1 it ranges from 1.0 to 1.05.
	/// </summary>
	private void PulseBoosterTimer()
	{
		labels["booster_timer"].scale = pulseScale + 0.025f+Mathf.Sin(Time.time*4.0f)*0.025f;
	}

	/// <summary>
	/// The first call creates the three sprites and later calls only swap their elements. Banner 1
	/// uses the heroic challenge's first entry; banners 2 and 3 use the master challenge's first
	/// two, so those lists need at least one and two entries. Each call re-anchors the sprites,
	/// records their positions and adds them to the "modes" container.
	/// </summary>
	private void UpdateChallengeBanners()
	{
		if(challenge1 == null)
		{
			challenge1 = new FSprite("challenge_"+level.heroicChallenge.challenges[0]);
			challenge2 = new FSprite("challenge_"+level.masterChallenge.challenges[0]);
			challenge3 = new FSprite("challenge_"+level.masterChallenge.challenges[1]);
			challenge1.scale = 0.9f;
			challenge2.scale = 0.9f;
			challenge3.scale = 0.9f;
		}
		else
		{
			challenge1.SetElementByName("challenge_"+level.heroicChallenge.challenges[0]);
			challenge2.SetElementByName("challenge_"+level.masterChallenge.challenges[0]);
			challenge3.SetElementByName("challenge_"+level.masterChallenge.challenges[1]);
		}
		challenge1.data = "challenge1";
		challenge2.data = "challenge2";
		challenge3.data = "challenge3";
		challenge1.SetPosition(images["levelPreview_challenge1Anchor"].GetPosition());
		challenge2.SetPosition(images["levelPreview_challenge2Anchor"].GetPosition());
		challenge3.SetPosition(images["levelPreview_challenge3Anchor"].GetPosition());
		positions["challenge1"] = challenge1.GetPosition();
		positions["challenge2"] = challenge2.GetPosition();
		positions["challenge3"] = challenge3.GetPosition();
		containers["modes"].AddChild(challenge1);
		containers["modes"].AddChild(challenge2);
		containers["modes"].AddChild(challenge3);
	}

	/// <summary>
	/// Null until the first UpdateChallengeBanners call; initializeUI links them to the mode2 and
	/// mode3 tabs.
	/// </summary>
	FSprite challenge1;
	FSprite challenge2;
	FSprite challenge3;

	/// <summary>
	/// The daily layout is chosen purely by whether dailyChallenge is set.
	/// </summary>
	private void refreshUI()
	{
		UpdateHeader();
		if(dailyChallenge != null)
		{
			refreshChallengeUI();
		}
		else
		{
			refreshNormalUI();
		}
	}

	/// <summary>
	/// Baseline for refreshNormalUI, which hides everything here and then turns back on only what
	/// the normal layout needs.
	/// </summary>
	void hideAllUI()
	{
		images["unlock_challenge"].isVisible = false;
		images["unlock_master"].isVisible = false;
		images["unlock_heroic"].isVisible = false;
		images["preview_bronson"].isVisible = false;
		labels["quote_line_one"].isVisible = false;
		labels["quote_line_two"].isVisible = false;
		labels["quote_line_three"].isVisible = false;
		images["levelPreview_challenge1Anchor"].isVisible = false;
		images["levelPreview_challenge2Anchor"].isVisible = false;
		images["levelPreview_challenge3Anchor"].isVisible = false;
		images["levelPreview_challengeBox1"].isVisible = false;
		images["levelPreview_challengeBox2"].isVisible = false;
		images["levelPreview_challengeBox3"].isVisible = false;
		toggles["mode1"].isVisible = false;
		toggles["mode2"].isVisible = false;
		toggles["mode3"].isVisible = false;
		toggles["mode4"].isVisible = false;
		labels["bonusXP"].isVisible = false;
		labels["skullsActiveNumber"].isVisible = false;
		labels["skullsActive"].isVisible = false;
		labels["Challenges"].isVisible = false;
		labels["tapToAdd"].isVisible = false;
		buttons["specialMode"].isVisible = false;
		images["preview_star3_full"].isVisible = false;
		images["preview_star3_empty"].isVisible = false;
		images["preview_star2_full"].isVisible = false;
		images["preview_star2_empty"].isVisible = false;
		images["preview_star1_full"].isVisible = false;
		images["preview_star1_empty"].isVisible = false;
		images["levelPreview_daily_challenge_header"].isVisible = false;
		images["flipX_levelPreview_dailyChallengeBanner_left"].isVisible = false;
		images["levelPreview_dailyChallengeBanner_right"].isVisible = false;
		images["preview_star2_empty_copy"].isVisible = false;
		images["preview_star3_empty_copy"].isVisible = false;
		images["preview_star2_full_copy"].isVisible = false;
		images["preview_star3_full_copy"].isVisible = false;
		labels["time_title"].isVisible = false;
		labels["time_value"].isVisible = false;
		buttons["lvlPreview_dailyChallenge"].isVisible = false;
		buttons["lvlPreview_dailyChallenge"].isEnabled = false;

		toggles["mode1"].isVisible = false;
		toggles["mode2"].isVisible = false;
		toggles["mode3"].isVisible = false;
		toggles["mode4"].isVisible = false;
	}

	/// <summary>
	/// Unlocks tabs by star count: heroic at 3 or more, master at 4 or more, custom at 5 or more.
	/// For example, with 4 stars all three stars are full, heroic and master are "off" with the
	/// first copy star filled, and custom stays locked.
	/// </summary>
	private void refreshNormalUI()
	{
		hideAllUI();
		toggles["mode1"].isVisible = true;
		toggles["mode2"].isVisible = true;
		toggles["mode3"].isVisible = true;
		toggles["mode4"].isVisible = true;
		labels["levelNumber"].text = "LEVEL "+level.sequence;
		images["preview_star2_empty_copy"].isVisible = true;
		images["preview_star3_empty_copy"].isVisible = true;
		// A value made of two double quotes means an empty line; any '^' is shown as ','.
		labels["quote_line_one"].text = level.bronson1 == "\"\""?String.Empty:level.bronson1.Replace('^',',');
		labels["quote_line_two"].text = level.bronson2 == "\"\""?String.Empty:level.bronson2.Replace('^',',');
		labels["quote_line_three"].text = level.bronson3 == "\"\""?String.Empty:level.bronson3.Replace('^',',');
		labels["quote_line_four"].text = level.bronson4 == "\"\""?String.Empty:level.bronson4.Replace('^',',');
		
		if(dailyChallenge == null)
		{
			int stars = Player.instance.GetStars(level.name);
			// Only three star slots exist, so any count of 3 or more fills all of them.
			for(int i = 1; i<4; i++)
			{
				images["preview_star"+i+"_full"].isVisible = (i <= stars) ;
				images["preview_star"+i+"_empty"].isVisible = true;
			}

			if(stars < 3)
			{
				toggles["mode2"].state = "locked";
			}
			else
			{
				toggles["mode2"].state = "off";
			}
			
			if(stars < 4)
			{
				toggles["mode3"].state = "locked";
				images["preview_star2_full_copy"].isVisible = false;
			}
			else
			{
				toggles["mode3"].state = "off";
				images["preview_star2_full_copy"].isVisible = true;
			}
			
			if(stars < 5)
			{
				toggles["mode4"].state = "locked";
				images["preview_star3_full_copy"].isVisible = false;
			}
			else
			{
				toggles["mode4"].state = "off";
				images["preview_star3_full_copy"].isVisible = true;
			}
			
			// Unlock hints appear only on the tab just below the next lock: heroic while on mode 1
			// under 3 stars, master on mode 2 at exactly 3, challenge on mode 3 at exactly 4.
			if(mode == 1 && stars < 3)
			{
				images["unlock_heroic"].isVisible = true;
			}
			
			if(mode == 2 && stars == 3)
			{
				images["unlock_master"].isVisible = true;
			}
			
			if(mode == 3 && stars == 4)
			{
				images["unlock_challenge"].isVisible = true;
			}
		}
		else
		{
			Debug.Log(dailyChallenge.id);
			images["preview_star2_empty_copy"].isVisible = false;
			images["preview_star3_empty_copy"].isVisible = false;
			images["preview_star2_full_copy"].isVisible = false;
			images["preview_star3_full_copy"].isVisible = false;
		}
		// Runs last so the selected tab reads "on" even if the lines above set it to "off" or
		// "locked".
		toggles["mode"+mode].state = "on";
		refreshTotals();
	}

	/// <summary>
	/// Release handlers for the three booster toggles; each opens the boost screen for its
	/// zero-based slot.
	/// </summary>
	void ShowBoostScreen1( FStateButton button )
	{
		DtDScreenManager.ShowBoostScreen(0);
	}
	void ShowBoostScreen2( FStateButton button )
	{
		DtDScreenManager.ShowBoostScreen(1);
	}
	void ShowBoostScreen3( FStateButton button )
	{
		DtDScreenManager.ShowBoostScreen(2);
	}
	
	/// <summary>
	/// Activates the daily challenge and takes its bonus cash. It then hides the tabs, stars,
	/// quotes and challenge boxes and shows the daily header, banners, countdown and daily button,
	/// each driven by challengeIsActive.
	/// </summary>
	private void refreshChallengeUI()
	{
		ChallengeModel.ActivateLevelChallenge(dailyChallenge);
		if(dailyChallenge != null)
			bonusCoins = dailyChallenge.bonusCash;
		bool challengeIsActive = dailyChallenge != null;
		images["levelPreview_challenge1Anchor"].isVisible = false;
		images["levelPreview_challenge2Anchor"].isVisible = false;
		images["levelPreview_challenge3Anchor"].isVisible = false;
		images["unlock_challenge"].isVisible = !challengeIsActive;
		images["unlock_master"].isVisible = !challengeIsActive;
		images["unlock_heroic"].isVisible = !challengeIsActive;
		images["preview_bronson"].isVisible = !challengeIsActive;
		labels["quote_line_one"].isVisible = !challengeIsActive;
		labels["quote_line_two"].isVisible = !challengeIsActive;
		labels["quote_line_three"].isVisible = !challengeIsActive;
		images["levelPreview_challengeBox3"].isVisible = !challengeIsActive;
		images["levelPreview_challengeBox2"].isVisible = !challengeIsActive;
		images["levelPreview_challengeBox1"].isVisible = !challengeIsActive;
		
		toggles["mode4"].isEnabled = !challengeIsActive;
		toggles["mode4"].isVisible = !challengeIsActive;
		toggles["mode3"].isEnabled = !challengeIsActive;
		toggles["mode3"].isVisible = !challengeIsActive;
		toggles["mode2"].isEnabled = !challengeIsActive;
		toggles["mode2"].isVisible = !challengeIsActive;
		toggles["mode1"].isEnabled = !challengeIsActive;
		toggles["mode1"].isVisible = !challengeIsActive;
		
		images["preview_star2_empty_copy"].isVisible = false;
		images["preview_star3_empty_copy"].isVisible = false;
		images["preview_star2_full_copy"].isVisible = false;
		images["preview_star3_full_copy"].isVisible = false;
		
		// The XP line shows for a daily challenge or for any tab other than normal.
		labels["bonusXP"].isVisible = challengeIsActive || mode != 1;
		
		labels["skullsActiveNumber"].isVisible = !challengeIsActive && mode == 4;
		labels["skullsActive"].isVisible = !challengeIsActive && mode == 4;
		labels["Challenges"].isVisible = !challengeIsActive && mode == 4;
		labels["tapToAdd"].isVisible = !challengeIsActive && mode == 4;
		buttons["specialMode"].isEnabled = !challengeIsActive && mode == 4;
		buttons["specialMode"].isVisible = !challengeIsActive && mode == 4;
		
		images["preview_star3_full"].isVisible = !challengeIsActive;
		images["preview_star3_empty"].isVisible = !challengeIsActive;
		images["preview_star2_full"].isVisible = !challengeIsActive;
		images["preview_star2_empty"].isVisible = !challengeIsActive;
		images["preview_star1_full"].isVisible = !challengeIsActive;
		images["preview_star1_empty"].isVisible = !challengeIsActive;
		
		images["levelPreview_daily_challenge_header"].isVisible = challengeIsActive;
		images["flipX_levelPreview_dailyChallengeBanner_left"].isVisible = challengeIsActive;
		images["levelPreview_dailyChallengeBanner_right"].isVisible = challengeIsActive;
		
		labels["time_title"].isVisible = challengeIsActive;
		labels["time_value"].isVisible = challengeIsActive;
		
		buttons["lvlPreview_dailyChallenge"].isVisible = challengeIsActive;
		buttons["lvlPreview_dailyChallenge"].isEnabled = challengeIsActive;
		
		images["unlock_master"].isVisible = false;
		images["unlock_heroic"].isVisible = false;

		labels["levelNumber"].text = "LEVEL "+level.sequence;
		int stars = Player.instance.GetStars(level.name);
		for(int i = 1; i<4; i++)
		{
			images["preview_star"+i+"_full"].isVisible = (i <= stars) && !challengeIsActive;
			images["preview_star"+i+"_empty"].isVisible = !challengeIsActive;
		}
		
		// With a challenge active, every tab is forced "off" so none is highlighted. Otherwise the
		// current tab is re-selected through ModeChange.
		if(challengeIsActive)
		{
			toggles["mode1"].state = "off";
			toggles["mode2"].state = "off";
			toggles["mode3"].state = "off";
			toggles["mode4"].state = "off";
		}
		else
		{
			modeTabs.ToggleToggled(toggles["mode"+mode]);
			ModeChange(toggles["mode"+mode]);
		}

		// The lock states are still computed from stars, while the tab visibility lines after them
		// follow challengeIsActive.
		if(stars < 3)
		{
			toggles["mode2"].state = "locked";
		}
		else
		{
			toggles["mode2"].state = "off";
		}
		
		if(stars < 4)
		{
			toggles["mode3"].state = "locked";
		}
		else
		{
			toggles["mode3"].state = "off";
		}
		
		if(stars < 5)
		{
			toggles["mode4"].state = "locked";
		}
		else
		{
			toggles["mode4"].state = "off";
		}

		toggles["mode1"].isVisible = !challengeIsActive;
		toggles["mode2"].isVisible = !challengeIsActive;
		toggles["mode3"].isVisible = !challengeIsActive;
		toggles["mode4"].isVisible = !challengeIsActive;
	}

	/// <summary>
	/// Wires the back, play, skull and daily buttons and groups the four tabs so TabChanged reaches
	/// OnModeChange. It also sets up the tab sounds and links each tab's nodes to its "on" state.
	/// </summary>
	void initializeUI()
	{
		UpdateChallengeBanners();
		buttons["levelPreview_back"].SignalRelease += GoBack;
		buttons["levelPreview_play"].SignalRelease += StartGame;
		buttons["specialMode"].clickSoundName = "skull_toggle_off";
		buttons["specialMode"].SignalRelease += onSelectSkulls;
		buttons["lvlPreview_dailyChallenge"].SignalRelease += onShowSkulls;

		List<FToggle> modeToggleList = new List<FToggle>();
		modeToggleList.Add(toggles["mode1"]);
		modeToggleList.Add(toggles["mode2"]);
		modeToggleList.Add(toggles["mode3"]);
		modeToggleList.Add(toggles["mode4"]);
		modeTabs = new FToggleGroup(modeToggleList);
		modeTabs.TabChanged += OnModeChange;
		
		// Click sounds are cleared on every tab state so that ModeChange alone plays "normal_tab".
		// The locked state then gets its own sound and the locked popup below.
		foreach(FToggle toggle in modeToggleList)
		{
			foreach(FButton button in toggle.buttons.Values)
			{
				button.clickSoundName = string.Empty;
			}
		}

		foreach(FToggle toggle in modeToggleList)
		{
			toggle.buttons["locked"].clickSoundName  =  "locked";
			toggle.buttons["locked"].SignalRelease += ShowModeLocked;
		}
		
		// Nodes tied to each tab's "on" state. bonusXP appears in the mode 2, 3 and 4 lists.
		FNode[] mode1Stack = {
			images["preview_bronson"], 
			labels["quote_line_one"],
			labels["quote_line_two"],
			labels["quote_line_three"],
			labels["quote_line_four"]
		};
		foreach(FNode node in mode1Stack)
		{
			toggles["mode1"].linkNodeToState(node, "on");
		}
		
		FNode[] mode2Stack = {
			labels["bonusXP"],			
			images["levelPreview_challengeBox1"],
			challenge1
		};
		
		foreach(FNode node in mode2Stack)
		{
			toggles["mode2"].linkNodeToState(node, "on");
		}
		
		FNode[] mode3Stack = {
			labels["bonusXP"],			
			images["levelPreview_challengeBox2"],
			images["levelPreview_challengeBox3"],
			challenge2,
			challenge3,
		};
		
		foreach(FNode node in mode3Stack)
		{
			toggles["mode3"].linkNodeToState(node, "on");
		}
		
		FNode[] mode4Stack = {
			labels["bonusXP"],
			buttons["specialMode"],
			labels["tapToAdd"],
			labels["Challenges"],
			labels["skullsActive"],
			labels["skullsActiveNumber"]
		};
		
		foreach(FNode node in mode4Stack)
		{
			toggles["mode4"].linkNodeToState(node, "on");
		}
	}

	/// <summary>
	/// Picks the message by whether the button data contains "mode2", "mode3" or "mode4"; any other
	/// data only logs and returns without a popup. The data must be a string, because a non-string
	/// becomes null through "as" and IndexOf would then throw.
	/// </summary>
	void ShowModeLocked(FButton button)
	{
		Debug.Log(button.data+" <--------");
		GenericPopup locked;

		if((button.data as string).IndexOf("mode2") != -1)
			locked = GenericPopup.CreateGenericPopup(GenericPopup.Type.LockedAlert).SetHeader("Heroic Mode Locked").SetMessage("You must earn three stars","in regular mode to unlock this","difficulty!",' ');
		else if((button.data as string).IndexOf("mode3") != -1)
			locked = GenericPopup.CreateGenericPopup(GenericPopup.Type.LockedAlert).SetHeader("Master Mode Locked").SetMessage("You must beat Heroic Mode","to unlock this difficulty!",String.Empty,' ');
		else if((button.data as string).IndexOf("mode4") != -1)
			locked = GenericPopup.CreateGenericPopup(GenericPopup.Type.LockedAlert).SetHeader("Custom Mode Locked").SetMessage("You must beat Master Mode","to unlock this difficulty!",string.Empty,' ');
		else
		{
			Debug.Log("UNIDENTIFIED MODE "+button.data);
			return;
		}
		// The popup takes all touches, gets its own modal and sits 50 units lower. Either button
		// removes it, and it goes on the stage rather than this screen.
		locked.ConfineTouchToPopup();
		locked.AddModal();
		locked.y -= 50;
		locked.cancelButton.SignalRelease += delegate (FButton cancelB) { locked.RemoveFromContainer(); };
		locked.okayButton.SignalRelease += delegate (FButton okayB) { locked.RemoveFromContainer(); };
		Futile.stage.AddChild(locked);
		
	}
	
	/// <summary>
	/// Adapter for the tab group's TabChanged, so user switches always play the tab sound.
	/// </summary>
	private void OnModeChange(FToggle toggle)
	{
		ModeChange(toggle);
	}
	
	/// <summary>
	/// Deactivates any challenge first, so only the chosen tab's challenges stay active. Mode 1
	/// adds none, mode 2 adds the heroic challenge, mode 3 the master challenge, and mode 4 reloads
	/// archived challenges with no bonus coins. Unknown toggle data throws.
	/// </summary>
	private void ModeChange(FToggle toggle, bool play_sound = true)
	{
		ChallengeModel.DeactivateChallenge();
		if(dailyChallenge == null)
		{
			switch(toggle.data as string) {
				case "mode1":
					mode = 1;
					bonusCoins = 0;
					if(play_sound)
						FSoundManager.PlaySound("normal_tab");
					break;
				case "mode2":
					mode = 2;
					if(play_sound)
						FSoundManager.PlaySound("normal_tab");
					ChallengeModel.ActivateLevelChallenge(level.heroicChallenge);
					bonusCoins = level.heroicChallenge.bonusCash;
					break;
				case "mode3":
					mode = 3;
					if(play_sound)
						FSoundManager.PlaySound("normal_tab");
					ChallengeModel.ActivateLevelChallenge(level.masterChallenge);
					bonusCoins = level.masterChallenge.bonusCash;
					break;
				case "mode4":
					mode = 4;
					if(play_sound)
						FSoundManager.PlaySound("normal_tab");
					Player.instance.LoadArchivedChallenges();
					bonusCoins = 0;
					break;
				default:
					throw new FutileException("UNRECOGNIZED GAME MODE IN LEVEL PREVIEW");
			}
		}
		else
		{
			ChallengeModel.ActivateLevelChallenge(dailyChallenge);
		}
		refreshUI();
	}

	
	/// <summary>
	/// Rebuilds the booster slots and the challenge and XP labels from BoostModel and
	/// ChallengeModel; it runs on show, on each mode change and after popups.
	/// </summary>
	public void refreshTotals()
	{
		//Remove old icons
		if(images.ContainsKey("booster_icon_1"))
		{
			images["booster_icon_1"].RemoveFromContainer();
			images.Remove("booster_icon_1");
		}
		if(images.ContainsKey("booster_icon_2"))
		{
			images["booster_icon_2"].RemoveFromContainer();
			images.Remove("booster_icon_2");
		}
		if(images.ContainsKey("booster_icon_3"))
		{
			images["booster_icon_3"].RemoveFromContainer();
			images.Remove("booster_icon_3");
		}
		toggles["booster1"].MoveToFront();
		toggles["booster2"].MoveToFront();
		toggles["booster3"].MoveToFront();

		// For each slot, null shows "noBoost" and silver shows "silverBoost"; any other quality
		// shows "goldBoost". Both non-empty cases add a half-scale icon named by DisplayName at
		// the slot's anchor.
		BoostModel.LoadBoosts();
		
		if(BoostModel.slots[0] == null)
		{
			toggles["booster1"].state = "noBoost";
		}
		else if(BoostModel.slots[0].quality == BoostModel.Quality.silver)
		{
			toggles["booster1"].state = "silverBoost";
			images.Add("booster_icon_1",new FSprite(BoostModel.slots[0].DisplayName));
			images["booster_icon_1"].scale = BOOST_SCALE;
			images["booster_icon_1"].SetPosition(images["levelPreview_booster1Anchor"].GetPosition());
			images["levelPreview_booster1Anchor"].container.AddChild(images["booster_icon_1"]);
		}
		else
		{
			toggles["booster1"].state = "goldBoost";
			images.Add("booster_icon_1",new FSprite(BoostModel.slots[0].DisplayName));
			images["booster_icon_1"].scale = BOOST_SCALE;
			images["booster_icon_1"].SetPosition(images["levelPreview_booster1Anchor"].GetPosition());
			images["levelPreview_booster1Anchor"].container.AddChild(images["booster_icon_1"]);
		}

		if(BoostModel.slots[1] == null)
		{
			toggles["booster2"].state = "noBoost";
		}
		else if(BoostModel.slots[1].quality == BoostModel.Quality.silver)
		{
			toggles["booster2"].state = "silverBoost";
			images.Add("booster_icon_2",new FSprite(BoostModel.slots[1].DisplayName));
			images["booster_icon_2"].scale = BOOST_SCALE;
			images["booster_icon_2"].SetPosition(images["levelPreview_booster2Anchor"].GetPosition());
			images["levelPreview_booster2Anchor"].container.AddChild(images["booster_icon_2"]);
		}
		else
		{
			toggles["booster2"].state = "goldBoost";
			images.Add("booster_icon_2",new FSprite(BoostModel.slots[1].DisplayName));
			images["booster_icon_2"].scale = BOOST_SCALE;
			images["booster_icon_2"].SetPosition(images["levelPreview_booster2Anchor"].GetPosition());
			images["levelPreview_booster2Anchor"].container.AddChild(images["booster_icon_2"]);
		}

		if(BoostModel.slots[2] == null)
		{
			toggles["booster3"].state = "noBoost";
		}
		else if(BoostModel.slots[2].quality == BoostModel.Quality.silver)
		{
			toggles["booster3"].state = "silverBoost";
			images.Add("booster_icon_3",new FSprite(BoostModel.slots[2].DisplayName));
			images["booster_icon_3"].scale = BOOST_SCALE;
			images["booster_icon_3"].SetPosition(images["levelPreview_booster3Anchor"].GetPosition());
			images["levelPreview_booster3Anchor"].container.AddChild(images["booster_icon_3"]);
		}
		else
		{
			toggles["booster3"].state = "goldBoost";
			images.Add("booster_icon_3",new FSprite(BoostModel.slots[2].DisplayName));
			images["booster_icon_3"].scale = BOOST_SCALE;
			images["booster_icon_3"].SetPosition(images["levelPreview_booster3Anchor"].GetPosition());
			images["levelPreview_booster3Anchor"].container.AddChild(images["booster_icon_3"]);
		}


		// Removing before adding keeps exactly one handler per toggle, even though this method
		// runs many times.
		toggles["booster1"].SignalRelease -= ShowBoostScreen1;
		toggles["booster2"].SignalRelease -= ShowBoostScreen2;
		toggles["booster3"].SignalRelease -= ShowBoostScreen3;
		toggles["booster1"].SignalRelease += ShowBoostScreen1;
		toggles["booster2"].SignalRelease += ShowBoostScreen2;
		toggles["booster3"].SignalRelease += ShowBoostScreen3;
		
		// Each xpBonus is a fraction turned into whole percent and truncated. For example, 0.25
		// and 0.1 give 25 + 10, shown as "+35%".
		List<ChallengeModel> challenges = ChallengeModel.GetActiveChallenges();
		
		int totalXPBonus = 0;
		foreach(ChallengeModel challenge in challenges)
		{
			totalXPBonus += (int)(challenge.xpBonus * 100);
		}

		// With no active challenges the labels read "TAP TO ADD CHALLENGES"; otherwise they read
		// "CHALLENGES ACTIVE:" and the count.
		labels["tapToAdd"].text = challenges.Count == 0?"TAP TO ADD":string.Empty;
		labels["Challenges"].text = challenges.Count == 0?"CHALLENGES":string.Empty;
		labels["skullsActive"].text = challenges.Count == 0?string.Empty:"CHALLENGES ACTIVE:";
		labels["skullsActiveNumber"].text = challenges.Count == 0?string.Empty:challenges.Count.ToString();
		labels["bonusXP"].text = "XP MULTIPLIER: +"+totalXPBonus+"%";

	}
	
	/// <summary>
	/// Hearts are checked when play is pressed. The level screen loads only after this screen's
	/// exit and then the HUD's exit have finished, and it receives the daily challenge, mode and
	/// bonus coins, with the coins cleared afterward. With no hearts, an analytics event is logged
	/// and the heart popup is shown instead.
	/// </summary>
	private void StartGame(FButton button)
	{
		if(Player.instance.GetHearts() > 0)
		{
			ExitAnd(delegate() 
			{
				hud.ExitAnd(delegate ()
				    {
					SetLevelScreenMode();
					priorMode = mode;
					LevelScreen ls = DtDScreenManager.LoadLevelScreen(_level,ScreenSourceDirection.Instant);
					ls.dailyChallengeModel = dailyChallenge;
					ls.mode = mode;

					ls.dam.MoneyOrder(bonusCoins); 
					bonusCoins = 0;

				});
			});
		}
		else
		{
			PlaygroundSDK.LogEvent("buy", "hearts", "out_of_hearts");
			HeartPopup heart = new HeartPopup();
			heart.labels["header"].text = "YOU ARE OUT OF HEARTS!";
			ScreenManager.showScreen(heart,ScreenSourceDirection.Instant,true);
			FSoundManager.PlaySound("lose_heart");
		}
	}

	/// <summary>
	/// A daily challenge overrides the tab. Modes 1 to 4 map to campaign, heroic, master and
	/// custom, and any other value, such as 0, gives "tutorial".
	/// </summary>
	private void SetLevelScreenMode()
	{
		if(dailyChallenge != null)
		{
			LevelScreen.gameplayEventType = "daily";
			return;
		}
		switch(mode)
		{
			case 1:
				LevelScreen.gameplayEventType = "campaign";
				break;
			case 2:
				LevelScreen.gameplayEventType = "heroic";
				break;
			case 3:
				LevelScreen.gameplayEventType = "master";
				break;
			case 4:
				LevelScreen.gameplayEventType = "custom";
				break;
			default:
				LevelScreen.gameplayEventType = "tutorial";
				break;
		}
	}
	
	/// <summary>
	/// After the exit animation, returns to the map screen.
	/// </summary>
	private void GoBack(FButton button)
	{
		ExitAnd(delegate() 
		{
			DtDScreenManager.LoadMapScreen(ScreenSourceDirection.WaitForDoors,false);
		});
	}

	/// <summary>
	/// Reached from the mode 4 special button; it opens the skull select screen with true.
	/// </summary>
	public void onSelectSkulls(FButton button)
	{
		Debug.Log("onSelectSkulls "+button.hitRect.ToString());
		DtDScreenManager.showSkullSelectScreen(true);
	}
	/// <summary>
	/// Reached from the daily-challenge button; it opens the same screen with false.
	/// </summary>
	public void onShowSkulls(FButton button)
	{
		Debug.Log("onShowSkulls");
		DtDScreenManager.showSkullSelectScreen(false);
	}

	// The screen is left for good: its tick handlers and the timer's pulse stop with it.
	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		// The stored delegate fields make removal possible, since the lambdas given to += could
		// not otherwise be referenced.
		Player.signalDailyChallengeTick -= dailyChallengeTick;
		Player.signalFreeSpinTick -= freeSpinTick;
		Futile.instance.SignalUpdate -= PulseBoosterTimer;
	}

	/// <summary>
	/// Plays the same creak on exit as on didShow, once the exit animation has been started.
	/// </summary>
	public override void ExitAnd (AnimationCompleteDelegate handler)
	{
		base.ExitAnd (handler);
		FSoundManager.PlaySound("rope_creak");
	}
}
