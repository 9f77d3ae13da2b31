/*
 * A slot-machine modal that spends gems, a bonus spin or a timed free spin on a three-reel spin
 * and awards one boost for an equip slot. The constructor wires the buttons and hooks UpdateTimer
 * to the per-frame signal, and Init stores the slot and any boost already offered. SpinWheel
 * charges by the toggle's state and starts AnimateTheSlotMachine on every frame; that method stops
 * the reels one by one and then drops down the reward panel. RewardBoost picks the prize when the
 * tween ends, and EquipIt or UpgradeIt then act on chosenItem.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoosterScreen : GameScreen
{
	public MetaContainer slotContainer;
    public MetaContainer rewardContainer;
	public bool isSpinning;


    /// <summary>
    /// Chance per draw, 0 to 1, that a later reel copies the first reel's boost; also used for reel
    /// three's draw.
    /// </summary>
    public const float GOLD_FACTOR = 0.2f;
    public const int MAX_BOOSTS = 13; //Number of normal boosts in database, gold boosts are separate entities that start at a certain index

	/// <summary>
	/// Length in seconds of the all-reels-blurring phase; the later stop times of 1.5 and 2.25
	/// seconds are written out as literals in AnimateTheSlotMachine, not derived from this value.
	/// </summary>
	public const float SLOT_SPEED = 0.75f;
	public const int SPIN_AGAIN_COSTS = 1;
	public const int UPGRADE_COST = 1;
	public const int SPIN_COST = 3;
	/// <summary>
	/// Cooldown between free spins: 4 hours, or 14400 seconds.
	/// </summary>
	public const int SECONDS_PER_FREE_BOOST = 4 * 3600;

	public const string LAST_FREE_BOOST_UPDATE = "LAST_FREE_BOOST_UPDATE";

    /// <summary>
    /// The boost on offer in the dropdown; null means nothing has been won yet, and EquipIt,
    /// UpgradeIt and RefreshRewardContainer read it without a null check.
    /// </summary>
    private BoostModel chosenItem;
	/// <summary>
	/// The three reels' current models, indexed 0 to 2 left to right; RewardBoost compares them and
	/// picks from them.
	/// </summary>
	private BoostModel[] slotItems = new BoostModel[3];
    private FSprite[] slotItemIcons = new FSprite[3];
    public int slot;
    private FSprite chosenItemContainer;

    /// <summary>
    /// Frame counter kept in the range 0 to 2, so the blur frame advances once per frame, not per
    /// unit of time.
    /// </summary>
    private int slotUpdate;
    /// <summary>
    /// Seconds elapsed in the current spin, summed from Time.deltaTime.
    /// </summary>
    private float startTime;
    /// <summary>
    /// These flags make the first and second reels stop only once, on the first frame of their
    /// phase.
    /// </summary>
    private bool showedBoost1;
    private bool showedBoost2;

    public BoosterScreen(int boostSlot = 1, BoostModel boost = null)
    {
        // UpdateTimer is added to the global update signal here, so it runs every frame from now
        // on, even while the screen is hidden.
        AddModal();

		slotContainer = new MetaContainer("slotMachine", false);
        rewardContainer = new MetaContainer("slotMachine_dropdown", false);

        rewardContainer.buttons["slot_equip"].SignalRelease += EquipIt;
        rewardContainer.buttons["slot_max"].SignalRelease += UpgradeIt;
		slotContainer.buttons["slots_back"].SignalRelease += CloseSlots;
		slotContainer.buttons["slots_back"].SignalRelease += (button) => { PlaygroundSDK.LogEvent("buy", "boosts", "cancel"); };

		slotContainer.toggles["slot"].SignalRelease += SpinWheel;

		AddChild(slotContainer);
		// Index 0 puts the dropdown behind the rest of the machine, so it is hidden while it sits
		// at the anchor.
		slotContainer.AddChildAtIndex(rewardContainer, 0);

		Futile.instance.SignalUpdate += UpdateTimer;

        rewardContainer.buttons["slot_equip"].clickSoundName = "equip_boost";

        // Init runs last because it uses the containers built above.
        Init(boostSlot, boost);
    }



	public override void willShow()
	{
		slotContainer.buttons["slots_back"].isVisible = true;
	    slotContainer.toggles["slot"].isVisible = true;

		// The machine starts one screen height up and slides down to y = 0.
		slotContainer.y = Futile.screen.height;
		Go.to(slotContainer, 0.5f, new TweenConfig().floatProp("y", 0).setEaseType(EaseType.BackOut));
		
		// Note that the first blur image of reel three is keyed "blue_3_1" here and everywhere
		// else; the key is used as it stands.
		slotContainer.images["blur_1_1"].isVisible = false;
		slotContainer.images["blur_1_2"].isVisible = false;
		slotContainer.images["blur_1_3"].isVisible = false;
		slotContainer.images["blur_2_1"].isVisible = false;
		slotContainer.images["blur_2_2"].isVisible = false;
		slotContainer.images["blur_2_3"].isVisible = false;
		slotContainer.images["blue_3_1"].isVisible = false;
		slotContainer.images["blur_3_2"].isVisible = false;
		slotContainer.images["blur_3_3"].isVisible = false;

		rewardContainer.buttons["slot_max"].isVisible = false;

		if (chosenItem == null)
		{
            // These calls pass no name, so every reel shows the default "turrethealth1"
            // placeholder until a spin is drawn.
            ShowRandomBoost(0, slotContainer.images["spinner1_center"].GetPosition());
			ShowRandomBoost(1, slotContainer.images["spinner2_center"].GetPosition());
			ShowRandomBoost(2, slotContainer.images["spinner3_center"].GetPosition());

			slotContainer.buttons["slots_back"].isVisible = true;
			// UpdateTimer runs right after this and can still switch the state to "freeSpin".
			slotContainer.toggles["slot"].state = "spin";

			ResetSlotMachine();
		}
		else
		{
            ShowRandomBoost(0, slotContainer.images["spinner1_center"].GetPosition());
			ShowRandomBoost(1, slotContainer.images["spinner2_center"].GetPosition());
			ShowRandomBoost(2, slotContainer.images["spinner3_center"].GetPosition());

			slotContainer.buttons["slots_back"].isVisible = true;
			// With a boost already on offer, the dropdown is shown at once rather than kept at the
			// anchor.
			rewardContainer.y = 0;
		}

		UpdateTimer();
	}


	public void Init(int boostSlot = 1, BoostModel boost = null)
	{
		// The equip slot passed on to BoostModel.EquipBoost when the player equips the boost.
		slot = boostSlot;
		chosenItem = boost;

        if (chosenItemContainer != null)
        {
            rewardContainer.RemoveChild(chosenItemContainer);
        }

        if (chosenItem != null)
        {
            Debug.Log("SET CHOSEN ITEM TO "+chosenItem.id);
			// An offered boost turns the main toggle into the cheaper re-spin.
			slotContainer.toggles["slot"].state = "spinAgain";
			ShowRewardedBoost(chosenItem);
        }
	}


    private void ResetSlotMachine()
    {
        // Parks the dropdown at the anchor, behind the machine.
        rewardContainer.y = slotContainer.images["dropdown_anchor"].y;

        slotUpdate = 0;
        startTime = 0;

        // The reward sprite is removed but the field is kept; ShowRewardedBoost removes it again
        // before replacing it.
        if (chosenItemContainer != null)
        {
            rewardContainer.RemoveChild(chosenItemContainer);
        }

        showedBoost1 = false;
        showedBoost2 = false;

		// This shows the upgrade button, but SpinWheel hides it again before a spin, and it only
		// appears again through RefreshRewardContainer.
		rewardContainer.buttons["slot_max"].isVisible = true;
    }




    private void CloseSlots(FButton button)
    {
        // Slides the machine back up; the screen is hidden only when the tween completes.
        Go.to(slotContainer, 0.25f, new TweenConfig().floatProp("y", Futile.screen.height, false).setEaseType(EaseType.CircOut).onComplete(ReallyCloseSlots));
    }
    private void ReallyCloseSlots(AbstractTween obj)
    {
        ScreenManager.hideScreen(this, ScreenSourceDirection.Instant);
		DtDScreenManager.RefreshScreens ();
    }




    private void SpinWheel(FStateButton button)
    {
        rewardContainer.buttons["slot_max"].isVisible = false;

		// Both controls stay hidden for the whole spin; RewardBoost shows the toggle again, and
		// each out-of-gems branch restores both at once.
		slotContainer.toggles["slot"].isVisible = false;
		slotContainer.buttons["slots_back"].isVisible = false;

        switch (button.state)
        {
		case "spinAgain":
			// For example, with 0 gems this fails and opens the gem popup; with 5 gems the balance
			// drops to 4.
			if (Player.instance.currentGems < SPIN_AGAIN_COSTS)
			{
				PlaygroundSDK.LogEvent("buy", "gems", "out_of_gems");
				ScreenManager.showScreen(new GemPopup("moreGems_post"), ScreenSourceDirection.Instant, true);
				FSoundManager.PlaySound("rope_creak");
				slotContainer.buttons["slots_back"].isVisible = true;
				slotContainer.toggles["slot"].isVisible = true;
			}
			else
			{
				Player.instance.SetGems(Player.instance.currentGems - SPIN_AGAIN_COSTS);
				PlaygroundSDK.LogEvent("buy", "boosts", "spinagin", "boost_name:" +chosenItem.displayName);
                ResetSlotMachine();
                StartSpinning();
			}
            break;
		case "spin":
			// This branch does not reset the machine here; willShow has reset it on the way in
			// when nothing was on offer.
			if (Player.instance.currentGems < SPIN_COST)
			{
				PlaygroundSDK.LogEvent("buy", "gems", "out_of_gems");
				ScreenManager.showScreen(new GemPopup("moreGems_post"), ScreenSourceDirection.Instant, true);
				FSoundManager.PlaySound("rope_creak");
				slotContainer.buttons["slots_back"].isVisible = true;
				slotContainer.toggles["slot"].isVisible = true;
			}
			else
			{
				Player.instance.SetGems(Player.instance.currentGems - SPIN_COST);
				PlaygroundSDK.LogEvent("buy", "boosts", "paidspin");
				StartSpinning();
			}
            break;
        case "freeSpin":
			PlaygroundSDK.LogEvent("buy", "boosts", "freespin");
			// Free spins charge no gems; a bonus spin is spent if one is held, else the spin is the
			// cooldown's.
			if (Player.BonusSpins > 0) --Player.BonusSpins;
            ResetSlotMachine();
            StartSpinning();
            break;
        }
    }



    private void StartSpinning()
    {
        // While this is true UpdateTimer leaves the toggle alone, so the spin's kind is still in
        // the state when the spin ends.
        isSpinning = true;
        FSoundManager.PlaySound("slot_machine_spin");

        slotContainer.images["blur_1_1"].isVisible = false;
        slotContainer.images["blur_1_2"].isVisible = false;
        slotContainer.images["blur_1_3"].isVisible = false;
        slotContainer.images["blur_2_1"].isVisible = false;
        slotContainer.images["blur_2_2"].isVisible = false;
        slotContainer.images["blur_2_3"].isVisible = false;
        slotContainer.images["blue_3_1"].isVisible = false;
        slotContainer.images["blur_3_2"].isVisible = false;
        slotContainer.images["blur_3_3"].isVisible = false;

        // Clears the reels so no stale icons show under the blur; the final icons are created
        // again as each reel stops.
        for (var s = 0; s < slotItemIcons.Length; ++s)
        {
            slotContainer.RemoveChild(slotItemIcons[s]);
            slotItemIcons[s] = null;
        }

        // From here the animation runs once per frame until its last phase unsubscribes it.
        Futile.instance.SignalUpdate += AnimateTheSlotMachine;


    }





    private void  AnimateTheSlotMachine()
    {
        // Holding the dropdown at the anchor every frame keeps it hidden during the spin, even if
        // willShow had placed it at 0.
        rewardContainer.y = slotContainer.images["dropdown_anchor"].y;

        startTime += Time.deltaTime;
        slotUpdate++;
        slotUpdate %= 3;
        if(startTime < SLOT_SPEED)
        {
            // In the first 0.75 seconds all three reels cycle through their three blur frames, one
            // frame per update.
            switch (slotUpdate)
            {
                case 0:
                    
                    slotContainer.images["blur_1_1"].isVisible = true;
                    slotContainer.images["blur_1_2"].isVisible = false;
                    slotContainer.images["blur_1_3"].isVisible = false;
                    slotContainer.images["blur_2_1"].isVisible = true;
                    slotContainer.images["blur_2_2"].isVisible = false;
                    slotContainer.images["blur_2_3"].isVisible = false;
                    slotContainer.images["blue_3_1"].isVisible = true;
                    slotContainer.images["blur_3_2"].isVisible = false;
                    slotContainer.images["blur_3_3"].isVisible = false;


                    break;
                case 1:
                    slotContainer.images["blur_1_1"].isVisible = false;
					slotContainer.images["blur_1_2"].isVisible = true;
					slotContainer.images["blur_1_3"].isVisible = false;
					slotContainer.images["blur_2_1"].isVisible = false;
					slotContainer.images["blur_2_2"].isVisible = true;
					slotContainer.images["blur_2_3"].isVisible = false;
					slotContainer.images["blue_3_1"].isVisible = false;
					slotContainer.images["blur_3_2"].isVisible = true;
					slotContainer.images["blur_3_3"].isVisible = false;

                    break;
                case 2:
                    slotContainer.images["blur_1_1"].isVisible = false;
					slotContainer.images["blur_1_2"].isVisible = false;
					slotContainer.images["blur_1_3"].isVisible = true;
					slotContainer.images["blur_2_1"].isVisible = false;
					slotContainer.images["blur_2_2"].isVisible = false;
					slotContainer.images["blur_2_3"].isVisible = true;
					slotContainer.images["blue_3_1"].isVisible = false;
					slotContainer.images["blur_3_2"].isVisible = false;
					slotContainer.images["blur_3_3"].isVisible = true;

                    break;
            }


        }
        else if (startTime >= SLOT_SPEED && startTime <= 1.5f)
        {
            if(showedBoost1 == false)
            {
                ShowRandomBoost(0, slotContainer.images["spinner1_center"].GetPosition(), GetRandomBoost());
                showedBoost1 = true;
                slotContainer.images["blur_1_1"].isVisible = false;
				slotContainer.images["blur_1_2"].isVisible = false;
				slotContainer.images["blur_1_3"].isVisible = false;
                FSoundManager.PlaySound("slot_machine_drop");
            }
            switch (slotUpdate)
            {
                case 0:
                   slotContainer.images["blur_2_1"].isVisible = true;
					slotContainer.images["blur_2_2"].isVisible = false;
					slotContainer.images["blur_2_3"].isVisible = false;
					slotContainer.images["blue_3_1"].isVisible = true;
					slotContainer.images["blur_3_2"].isVisible = false;
					slotContainer.images["blur_3_3"].isVisible = false;
                    break;
                case 1:
                    slotContainer.images["blur_2_1"].isVisible = false;
					slotContainer.images["blur_2_2"].isVisible = true;
					slotContainer.images["blur_2_3"].isVisible = false;
					slotContainer.images["blue_3_1"].isVisible = false;
					slotContainer.images["blur_3_2"].isVisible = true;
					slotContainer.images["blur_3_3"].isVisible = false;
                    break;
                case 2:
                    slotContainer.images["blur_2_1"].isVisible = false;
					slotContainer.images["blur_2_2"].isVisible = false;
					slotContainer.images["blur_2_3"].isVisible = true;
					slotContainer.images["blue_3_1"].isVisible = false;
					slotContainer.images["blur_3_2"].isVisible = false;
					slotContainer.images["blur_3_3"].isVisible = true;
                    break;
            }
        }
        else if (startTime >= SLOT_SPEED &&  startTime <= 2.25f)
        {
            if (showedBoost2 == false)
            {
                // Reel one is always filled by now, because the earlier phase runs before this
                // one.
                ShowRandomBoost(1, slotContainer.images["spinner2_center"].GetPosition(), GetRandomBoost(slotItems[0].name));
                showedBoost2 = true;
                slotContainer.images["blur_2_1"].isVisible = false;
				slotContainer.images["blur_2_2"].isVisible = false;
				slotContainer.images["blur_2_3"].isVisible = false;
                FSoundManager.PlaySound("slot_machine_drop");
            }
            switch (slotUpdate)
            {
                case 0:
                   slotContainer.images["blue_3_1"].isVisible = true;
					slotContainer.images["blur_3_2"].isVisible = false;
					slotContainer.images["blur_3_3"].isVisible = false;
                    break;
                case 1:
                    slotContainer.images["blue_3_1"].isVisible = false;
					slotContainer.images["blur_3_2"].isVisible = true;
					slotContainer.images["blur_3_3"].isVisible = false;
                    break;
                case 2:
                    slotContainer.images["blue_3_1"].isVisible = false;
					slotContainer.images["blur_3_2"].isVisible = false;
					slotContainer.images["blur_3_3"].isVisible = true;
                    break;
            }
        }
        else 
        {
            slotContainer.images["blur_1_1"].isVisible = false;
            slotContainer.images["blur_1_2"].isVisible = false;
            slotContainer.images["blur_1_3"].isVisible = false;
            slotContainer.images["blur_2_1"].isVisible = false;
            slotContainer.images["blur_2_2"].isVisible = false;
            slotContainer.images["blur_2_3"].isVisible = false;
            slotContainer.images["blue_3_1"].isVisible = false;
            slotContainer.images["blur_3_2"].isVisible = false;
            slotContainer.images["blur_3_3"].isVisible = false;

            FSoundManager.PlaySound("slot_machine_drop");
            // Reel three copies reel one with chance 0.2, otherwise reel two with chance 0.4,
            // which is 0.8 × 0.4 = 0.32 overall, otherwise it draws fresh.
            ShowRandomBoost(2, slotContainer.images["spinner3_center"].GetPosition(), GetRandomBoost(slotItems[0].name, slotItems[1].name));

            rewardContainer.buttons["slot_max"].isVisible = false;
            // The reward is decided in the tween's completion callback, after the dropdown is back
            // in place, not on this frame; the toggle shows again there.
            Go.to(rewardContainer, 0.25f, new TweenConfig().onComplete(RewardBoost).floatProp("y", 0).setEaseType(EaseType.BackOut));
            isSpinning = false;
		    
			// The state still tells what kind of spin this was, because UpdateTimer left it
			// unchanged while isSpinning was true.
			if (slotContainer.toggles["slot"].state == "freeSpin") {
				// Saves the current local time as whole seconds since 1970, which starts the
				// free-spin cooldown.
				PlayerPrefs.SetInt (LAST_FREE_BOOST_UPDATE, (int)(System.DateTime.Now.Subtract(new System.DateTime(1970,1,1,0,0,0))).TotalSeconds);
			}
				
			// A remaining bonus spin keeps the next spin free; otherwise the player is offered the
			// 1-gem re-spin, which UpdateTimer may still turn into a free spin.
			slotContainer.toggles["slot"].state = Player.BonusSpins > 0 ? "freeSpin" : "spinAgain";

            Futile.instance.SignalUpdate -= AnimateTheSlotMachine;
        }
    }



    /// <summary>
    /// Replaces the icon on one reel and records its model; the sprite name is "slot_" followed by
    /// the boost name.
    /// </summary>
    private void ShowRandomBoost(int slot, UnityEngine.Vector2 position, string boost_name = "turrethealth1")
    {
        if (slotItemIcons[slot] != null)
        {
            slotContainer.RemoveChild(slotItemIcons[slot]);
        }

        slotItems[slot] = BoostModel.FindByProperty("name", boost_name);

        var boostIcon = new FSprite("slot_" + boost_name);
        slotItemIcons[slot] = boostIcon;
        slotContainer.AddChild(boostIcon);

        boostIcon.x = position.x;
        boostIcon.y = position.y;
    }
    private void RewardBoost(AbstractTween obj)
    {
        // Three matching reels give the gold version of the boost; gold entries sit MAX_BOOSTS
        // places after the normal ones, so boost id 4 gives id 17.
        if (slotItems[0] == slotItems[1] && slotItems[1] == slotItems[2])
        {
            chosenItem = BoostModel.Find(slotItems[0].id + MAX_BOOSTS);
            rewardContainer.buttons["slot_max"].isVisible = false;
            FSoundManager.PlaySound("golden_boost");
        }
        else
        {
            // Without a triple, one of the three reels is taken at random, so a pair makes its
            // boost more likely.
            chosenItem =  RXRandom.AnyItem(slotItems);
        }
        ShowRewardedBoost(chosenItem);
        slotContainer.toggles["slot"].isVisible = true;
    }

    private void ShowRewardedBoost(BoostModel boost)
    {
        // RefreshRewardContainer below decides if the upgrade button shows, based on the boost's
        // quality.
        rewardContainer.buttons["slot_max"].isVisible = false;
        if (chosenItemContainer != null)
        {
            rewardContainer.RemoveChild(chosenItemContainer);
        }
        chosenItemContainer = new FSprite("slot_"+boost.name);
        rewardContainer.AddChild(chosenItemContainer);
        chosenItemContainer.x = rewardContainer.images["slotReward_icon_center"].x;
        chosenItemContainer.y = rewardContainer.images["slotReward_icon_center"].y;


        RefreshRewardContainer();
    }

    private void EquipIt(FButton button)
    {
		PlaygroundSDK.LogEvent("buy", "boosts", "equip", "boost_name:" +chosenItem.displayName);
		// Equips the boost in the slot given to Init, then runs the same slide-out as the back
		// button.
		BoostModel.EquipBoost(chosenItem, slot);
		CloseSlots(button);
    }

    private void UpgradeIt(FButton button)
    {
		// The gem check comes before any change, so a failed upgrade leaves the offered boost as
		// it was.
		if (Player.instance.currentGems < UPGRADE_COST)
		{
			PlaygroundSDK.LogEvent("buy", "gems", "out_of_gems");
			ScreenManager.showScreen(new GemPopup("moreGems_post"), ScreenSourceDirection.Instant, true);
			FSoundManager.PlaySound("rope_creak");
			return;
		}

		PlaygroundSDK.LogEvent("buy", "boosts", "upgrade", "boost_name:" +chosenItem.displayName);
		Player.instance.SetGems(Player.instance.currentGems - UPGRADE_COST);

		// Upgrading uses the same id offset as a triple, so the upgraded boost is the gold entry,
		// for example 4 becomes 17.
		chosenItem = BoostModel.Find(chosenItem.id + MAX_BOOSTS);
		rewardContainer.RemoveChild(chosenItemContainer);
		chosenItemContainer = new FSprite("slot_"+chosenItem.name);
		rewardContainer.AddChild(chosenItemContainer);
		chosenItemContainer.x = rewardContainer.images["slotReward_icon_center"].x;
		chosenItemContainer.y = rewardContainer.images["slotReward_icon_center"].y;
		
		rewardContainer.buttons["slot_max"].isVisible = false;
        RefreshRewardContainer();
    }

    private void RefreshRewardContainer()
    {
        rewardContainer.labels["boost_name"].text = chosenItem.displayName;
        rewardContainer.labels["desc_line_one"].text = chosenItem.description1.ToUpper();
        rewardContainer.labels["desc_line_two"].text = chosenItem.description2.ToUpper();

		// Gold boosts can't be upgraded further, so the upgrade text and button are hidden for
		// them.
		if (chosenItem.quality == BoostModel.Quality.gold) {
			rewardContainer.labels["rarity"].text = "RARE!";
			rewardContainer.labels["max_it"].text = string.Empty;
			rewardContainer.buttons["slot_max"].isVisible = false;
		} else {
			rewardContainer.labels["rarity"].text = "COMMON";
			rewardContainer.labels["max_it"].text = chosenItem.upgradeDescription;
			rewardContainer.buttons["slot_max"].isVisible = true;
		}
    }




    /// <summary>
    /// Runs every frame but not while the reels spin, so the toggle keeps the kind of the spin under
    /// way. Any state other than the three ready strings switches the toggle to a paid spin, but a
    /// pending spinAgain is kept.
    /// </summary>
    private void UpdateTimer() {
		if (isSpinning) return;
		var timeToNextSpin = TimeToNextSpin();

		if (timeToNextSpin == string.Empty || timeToNextSpin == "NOW!" || timeToNextSpin == "FREE!") {
			slotContainer.toggles["slot"].state = "freeSpin";
		} else if (slotContainer.toggles["slot"].state != "spinAgain") {
			slotContainer.toggles["slot"].state = "spin";
		}
    }

	private static Dictionary<string, int> _showTimes = new Dictionary<string, int>();
	/// <summary>
	/// Returns "NOW!" when a bonus spin is held or the cooldown has passed; otherwise it returns
	/// the time left as h:mm:ss with the hours not padded.
	/// </summary>
	public static string TimeToNextSpin() {
		var toReturn = "NOW!";
		
		// Reads the timestamp through DataManager, while AnimateTheSlotMachine writes it with
		// PlayerPrefs under the same key.
		var lastUpdate = DataManager.GetInt (LAST_FREE_BOOST_UPDATE);
		var timeSpan = (System.DateTime.Now.Subtract(new System.DateTime(1970,1,1,0,0,0)));
		var seconds = (int)timeSpan.TotalSeconds;
		var diff = seconds - lastUpdate;
		// Time left before the next free spin; zero or less means a free spin is ready.
		var remaining = SECONDS_PER_FREE_BOOST - diff;
		
		if (remaining > 0 && Player.BonusSpins <= 0)
		{
			// For example, diff 3661 gives remaining 10739: s = 59, m = 178 % 60 = 58 and h =
			// (10739 − 59 − 3480) / 3600 = 2, so the result is "2:58:59".
			int s = remaining % 60;
			int m = ((remaining - s) / 60) % 60;
			int h = ((remaining - s - (m * 60))) / 3600;

			toReturn = h + ":";
			if(m < 10)
			{	
				toReturn +="0";
			}
			toReturn += m + ":";
			if(s < 10)
			{
				toReturn +="0";
			}
			toReturn += s;
		}


		return toReturn;



    }



	/// <summary>
    /// Random Boosts
    /// </summary>
    /// <returns>The random boost.</returns>
    private string GetRandomBoost()
    {
        // Used for the first reel: a uniform draw from BoostModel's random ids, returned as a
        // boost name.
        var id = BoostModel.RandomBoostId();
		return BaseModel<BoostModel>.Find(id).name;
    }

	private string GetRandomBoost(string slot1)
    {
		// The second reel copies the first reel's boost with chance GOLD_FACTOR, which makes
		// triples possible.
		if (UnityEngine.Random.value < GOLD_FACTOR) return slot1;
		
		var id = BoostModel.RandomBoostId();
		return BaseModel<BoostModel>.Find(id).name;
    }

	private string GetRandomBoost(string slot1, string slot2)
    {
		if (UnityEngine.Random.value < GOLD_FACTOR) return slot1;
		// The second check runs only when the first fails, so it copies reel two with an overall
		// chance of 0.8 × 0.4 = 0.32.
		if (UnityEngine.Random.value < .4f) return slot2;
		
		var id = BoostModel.RandomBoostId();
		return BaseModel<BoostModel>.Find(id).name;
    }
}
