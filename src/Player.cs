/*
 * Stores one local player's progress and settings in Unity PlayerPrefs, using keys that combine a
 * name with the static playerIdx, so changing the index changes every per-player read and write.
 * LoadPlayer must run first: it creates the shared instance, picks the saved or default player
 * slot, and pushes the sound settings into FSoundManager. Upgrades are saved as levels 0 to 5 for
 * each gun and type, and are turned into bonus fractions and display text through parallel tables
 * indexed by the upgrades array. XP, level-ups and gem rewards chain through PlayerLevelModel.
 * Hearts regenerate from a saved time stamp, and TimersCoroutine reports them once a second along
 * with the daily-challenge and free-spin countdowns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Per-player methods read the static playerIdx rather than any instance field, so the single
/// instance created by LoadPlayer acts on whichever slot is currently selected.
/// </summary>
public class Player
{
        public delegate void OnPlayerLevelUpHandler(int level);
        /// <summary>
        /// LevelUp invokes this with the new level's id after the level key has been written, so
        /// handlers that read currentLevel already see the new value.
        /// </summary>
        public static OnPlayerLevelUpHandler OnPlayerLevelUp = null;
        public delegate void OnSFXUpdatedHandler(bool isOn);
        /// <summary>
        /// SetSoundEnabled raises this with the new setting, after FSoundManager has been updated.
        /// </summary>
        public static OnSFXUpdatedHandler OnSFXUpdated;
        public delegate void OnVolumeUpdatedHandler(bool isOn);
        /// <summary>
        /// SetMusicEnabled raises this after the music has been resumed, restarted or paused.
        /// </summary>
        public static OnVolumeUpdatedHandler OnVolumeUpdated;
    
        /// <summary>
        /// FreeSpinSignal receives the text from BoosterScreen.TimeToNextSpin, while HeartsSignal
        /// carries either a heart count or a countdown in seconds.
        /// </summary>
        public delegate void FreeSpinSignal (string text);
        public delegate void HeartsSignal (int value);
        public static bool isNewWebPlayer = false;
        
        /// <summary>
        /// Shared slot number behind every per-player key; LoadPlayer and SetPlayerIndex set it,
        /// and CurrentStarsForPlayer swaps it briefly.
        /// </summary>
        private static int playerIdx;
        /// <summary>
        /// Upgrade type names whose index selects the matching row in upgradeTitles, upgradeValues
        /// and upgradeStrings, so all four tables must keep the same order; ClearDataForPlayer also
        /// iterates this list to delete saved levels.
        /// </summary>
        private readonly string[] upgrades = new string[] {"damage",
                                                          "cooldown",
                                                          "price",
                                                          "health",
                                                          "range",
                                                          "doublefire",
                                                          "piercing",
                                                          "spreadfire",
                                                          "blast",
                                                          "napalm",
                                                          "stun",
                                                          "damhealth",
                                                          "startcoins",
                                                          "repair",
                                                          "sellprice",
                                                          "pelletdamage"};

        /// <summary>
        /// Titles share the row order of upgrades; "MORE HEALTH" and "MORE DAMAGE" each appear
        /// twice because damhealth and pelletdamage reuse them.
        /// </summary>
        private readonly string[] upgradeTitles = new string[] {"MORE DAMAGE",
                                                               "FASTER RELOAD",
                                                               "LOWER PRICE",
                                                               "MORE HEALTH",
                                                               "SHOOT FARTHER",
                                                               "DOUBLE SHOT",
                                                               "PIERCING",
                                                               "SPREADFIRE",
                                                               "BLAST RADIUS",
                                                               "NAPALM",
                                                               "STUN",
                                                               "MORE HEALTH",
                                                               "STARTING COINS",
                                                               "FASTER REPAIR",
                                                               "SELL PRICE",
                                                               "MORE DAMAGE"};

        /// <summary>
        /// Rows follow the upgrades order and columns are levels 0 to 5, matching the range
        /// SetUpgrade accepts. Values are fractions except spreadfire, which counts extra shots.
        /// Cooldown and price rows are negative reductions, and sellprice starts at 0.50 rather
        /// than 0, so its level-0 value is already a return rate. Example: range at level 3 reads
        /// 0.15.
        /// </summary>
        private readonly float[,] upgradeValues = new float[,] {
                {0.0f,  0.03f,  0.06f,  0.09f,  0.12f,  0.15f}, //damage
                {0.0f, -0.03f, -0.06f, -0.09f, -0.12f, -0.15f},  //cooldown
                {0.0f, -0.03f, -0.06f, -0.09f, -0.12f, -0.16f},  //price
                {0.0f,  0.05f,  0.10f,  0.15f,  0.20f,  0.25f}, //health
                {0.0f,  0.05f,  0.10f,  0.15f,  0.20f,  0.25f},  //range
                {0.0f,  0.04f,  0.08f,  0.12f,  0.16f,  0.20f}, //doublefire
                {0.0f,  0.04f,  0.08f,  0.12f,  0.16f,  0.20f}, //piercing
                {0.0f,  1.0f , 2.00f,  3.00f,  4.00f,  5.00f},  //spreadfire
                {0.0f,  0.05f,  0.10f,  0.15f,  0.20f,  0.25f},  //blast
                {0.0f,  0.10f,  0.20f,  0.30f,  0.40f,  0.50f},  //napalm
                {0.0f,  0.05f,  0.10f,  0.15f,  0.20f,  0.25f},  //stun
                {0.0f,  0.05f,  0.10f,  0.15f,  0.20f,  0.25f},  //damhealth
                {0.0f,  0.05f,  0.10f,  0.15f,  0.20f,  0.25f},  //startcoins
                {0.0f,  0.10f,  0.20f,  0.30f,  0.40f,  0.50f},  //repaircooldown
                {0.50f, 0.65f,  0.70f,  0.75f,  0.80f,  0.85f},  //sellprice
                {0.0f,  0.04f,  0.08f,  0.12f,  0.16f,  0.20f},  //pelletdamage
        };
        
        /// <summary>
        /// GetUpgradeText replaces [pct] with the absolute value times 100, or times 1 for shotgun
        /// spreadfire, so a price value of -0.06 reads "Turret costs 6% less".
        /// </summary>
        private readonly string[] upgradeStrings = new string[] {"Shots deal [pct]% \nmore damage.",
                                                                "Turret reloads [pct]%\nfaster.",
                                                                "Turret costs [pct]% less\nto build.",
                                                                "Health is increased by\n[pct]%.",
                                                                "Turret shoots [pct]%\nfarther.",
                                                                "[pct]% chance to shoot\ntwo pellets at once.",
                                                                "[pct]% chance to shoot\nthrough enemies.",
                                                                "Shoot [pct] additional\nchips every shot.",
                                                                "Blast radius is [pct]%\nlarger.",
                                                                "[pct]% chance to burn\nenemies for a moment.",
                                                                "[pct]% chance to stun\nenemies for a moment.",
                                                                "Health is increased \nby [pct]%.",
                                                                "Start each level with\n[pct]% more coins.",
                                                                "Repair turrets [pct]%\nfaster.",
                                                                "Selling turrets returns\n[pct]% of coins.",
                                                                "Shots deal [pct]% \nmore damage."}; //pellets

        /// <summary>
        /// ChallengeAlertKey appends playerIdx to this prefix, giving each slot its own alert flag.
        /// </summary>
        private string challengeAlertKey = "challenge_alert_key_";
        
        /// <summary>
        /// Powerup identifiers, used as PlayerPrefs keys by the powerup supply methods and matched
        /// by GetPowerupSprite.
        /// </summary>
        public const string BOMB = "arsenal_bomb";
        public const string FREEZE = "arsenal_freeze";
        public const string HEAL = "arsenal_heal";     

        public static readonly string[] POWERUPS = new string[] { BOMB, FREEZE, HEAL };
        
        #region File paths for preferences

        /// <summary>
        /// The sound, music and tutorial keys carry no player index, so these settings are shared
        /// by every player slot.
        /// </summary>
        private const string SOUND_ENABLED_KEY = "sound_enabled";

        private const string MUSIC_ENABLED_KEY = "music_enabled";
        
        private const string TUTORIAL_ENABLED_KEY = "tutorial_enabled";
        
        /// <summary>
        /// Upper bound for stored hearts; SetHearts clamps to it, and regeneration in
        /// GetNextHeartTime stops there.
        /// </summary>
        public const int MAX_HEARTS = 5;
        
        
        
        #endregion
        
        /// <summary>
        /// Screens assign these to receive TimersCoroutine updates; ClearHeartsSignals resets only
        /// the two heart signals.
        /// </summary>
        public static Player.HeartsSignal signalHeartAwarded;
        public static Player.HeartsSignal signalHeartTick;
        public static Player.HeartsSignal signalDailyChallengeTick;
        
        /// <summary>
        /// Receives BoosterScreen.TimeToNextSpin once per TimersCoroutine pass while assigned.
        /// </summary>
        public static Player.FreeSpinSignal signalFreeSpinTick;
        
        /// <summary>
        /// Created by LoadPlayer; static members such as ClearDataForPlayer, PurchasePremiumPack
        /// and TimersCoroutine dereference it, so LoadPlayer must run before them.
        /// </summary>
        public static Player instance = null;

        
        public static void LoadPlayer()
        {
            instance = new Player();
            
            // A saved slot is read back directly; otherwise slot 1 is written through
            // SetPlayerIndex, which also saves it and refreshes the screens.
            if (PlayerPrefs.HasKey("player")) {
                playerIdx = PlayerPrefs.GetInt("player");
            } else {
                instance.SetPlayerIndex(1);
                playerIdx = 1;
            }    

            // FSoundManager starts from the stored preferences, which read as on when they have
            // never been set.
            FSoundManager.SOUND_ENABLED = instance.IsSoundEnabled;
            FSoundManager.MUSIC_ENABLED = instance.IsMusicEnabled;
        }

        public int GetPlayerIndex()
        {
            return playerIdx;
        }

        public void SetPlayerIndex(int idx)
        {
            playerIdx = idx;
            PlayerPrefs.SetInt("player", idx);
            PlayerPrefs.Save();
            // Screens are refreshed after the new index is in place, so they redraw with the new
            // slot's data.
            DtDScreenManager.RefreshScreens();
        }

        public bool HasPlayer()
        {
            return Player.HasPlayer(playerIdx);
        }
        
        public static bool HasPlayer(int player_index)
        {
            // A slot counts as created once a name has been stored for it.
            return PlayerPrefs.HasKey("player_name_"+player_index);
        }

        public string GetName()
        {
            return Player.GetNameForPlayer(playerIdx);
        }
        
        public static string GetNameForPlayer(int player_index)
        {
            // An unnamed slot gets a default such as "Player 3", and nothing is written.
            return PlayerPrefs.GetString("player_name_"+player_index, "Player "+player_index);
        }
        
        public static void SetNameForPlayer(int player_index, string name)
        {
            DataManager.SetString("player_name_"+player_index, name);
        }
        
        public void SetUpgradeNotification()
        {
            // The flag stays set until ClearUpgradeNotification deletes the key.
            DataManager.SetInt("player_leveled_up_"+playerIdx, 1);
        }

        public bool HasUpgradeNotification()
        {
            return DataManager.GetInt("player_leveled_up_"+playerIdx) == 1;
        }
        
        public void ClearUpgradeNotification()
        {
            PlayerPrefs.DeleteKey("player_leveled_up_"+playerIdx);
        }
        
        public static int BonusSkillPoints
        {
            // Global rather than per slot; PlayerLevelModel.TotalSkillPoints adds it to every
            // level's total.
            get { return PlayerPrefs.GetInt("bonus_skill_pts", 0); }
            set { PlayerPrefs.SetInt("bonus_skill_pts", value); }
        }

        public static int BonusSpins
        {
            // Global count that defaults to 0.
            get { return PlayerPrefs.GetInt("bonus_spins", 0); }
            set { PlayerPrefs.SetInt("bonus_spins", value); }
        }

        
        public static void ClearDataForPlayer(int player_index)
        {
            // Gun names as stored, meaning the forms CleanGunString produces (pellet, uvray,
            // flamer), plus dam, which holds the dam upgrades.
            string[] guns = new string[] {"pellet",
                                          "cannon",
                                          "crossbow",
                                          "dam",
                                          "flamer",
                                          "uvray",
                                          "shotgun"
                                         };

            // Upgrade keys put the index first ("{index}_{gun}_{type}"), unlike the keys below,
            // which end with the index.
            foreach (string gun in guns) {
                // Reads the shared instance's upgrades table, so instance must already exist.
                foreach (string up_type in instance.upgrades) {
                    PlayerPrefs.DeleteKey(player_index+"_"+gun+"_"+up_type);
                }
            }

            PlayerPrefs.DeleteKey("player_name_"+player_index);
            PlayerPrefs.DeleteKey("player_level_"+player_index);
            PlayerPrefs.DeleteKey("player_xp_"+player_index);
            PlayerPrefs.DeleteKey("player_gems_"+player_index);
            PlayerPrefs.DeleteKey("level_unlock_"+player_index);
            PlayerPrefs.DeleteKey("player_leveled_up_"+player_index);
            PlayerPrefs.DeleteKey("EQUIPPED_BOOSTS_KEY"+player_index);
            // Star keys are built from level names and creep keys from creep ids, so every known
            // level and creep is enumerated.
            foreach(string name in LevelModel.NAMES) {
                PlayerPrefs.DeleteKey("stars_earned_"+name+"_"+player_index);
            }
            
            PlayerPrefs.DeleteKey("dam_sensitivity_"+player_index);
            
            foreach(CreepModel creep in CreepModel.GetCreepsList()) {
                PlayerPrefs.DeleteKey("creep_seen_"+creep.id+"_"+player_index);
            }
            
            PlayerPrefs.DeleteKey("boss_seen_bear_"+player_index);
            PlayerPrefs.DeleteKey("boss_seen_buffalo_"+player_index);
            PlayerPrefs.DeleteKey("boss_seen_eagle_"+player_index);
            
            PlayerPrefs.DeleteKey("hearts_"+player_index);
            PlayerPrefs.DeleteKey("last_heart_time_"+player_index);
            
            PlayerPrefs.DeleteKey("archived_challenges_"+player_index);
            
            // TutorialManager owns tutorial progress and resets it for this slot.
            TutorialManager.ResetAll(player_index);

            PlayerPrefs.Save();
        }

        public int GetUpgrade(string gun, string type)
        {
            // A missing key reads as level 0, and the gun name is normalized so aliases such as
            // "Lightning" and "uvray" share one key.
            return PlayerPrefs.GetInt(playerIdx+"_"+CleanGunString(gun)+"_"+type, 0);
        }
        
        public void SetUpgrade(string gun, string type, int value)
        {
            // Only levels 0 to 5 exist, one for each column of upgradeValues; any other value
            // throws before anything is written.
            if (value < 0 || value >= 6) {
                throw new System.Exception("Illegal upgrade level: "+value);
            }
            
            PlayerPrefs.SetInt(playerIdx+"_"+CleanGunString(gun)+"_"+type, value);
            PlayerPrefs.Save();
        }
        
        private string CleanGunString(string gun)
        {
            // Lowercasing first lets "Flame" and "FLAME" both map to "flamer"; names without an
            // alias pass through in lower case, so "Cannon" becomes "cannon".
            gun = gun.ToLower();
            
            if (gun == "lightning") return "uvray";
            if (gun == "ballistic") return "pellet";

            return (gun == "flame") ? "flamer": gun;
        }

        public float GetUpgradeValue(string gun, string type)
        {
            // An unknown type makes Array.IndexOf return -1, and the array access below then
            // throws IndexOutOfRangeException.
            int tidx = Array.IndexOf(upgrades, type);
            int lvl = GetUpgrade(gun, type);
            // Example: cannon blast at stored level 2 returns 0.10.
            float up_value = upgradeValues[tidx,lvl];
            
            return up_value;
        }
        
        public string GetUpgradeTitle(string type)
        {
            // An unknown type gives index -1 here as well, so the lookup throws.
            int tidx = Array.IndexOf(upgrades, type);
            return upgradeTitles[tidx];
        }
        
        public string GetUpgradeText(string gun, string type)
        {
            int lvlModifier = 0;
            float modifier = 100f;
            
            // Spreadfire values are shot counts, so the shotgun shows them unscaled; the
            // comparison uses the raw argument and only matches lower-case "shotgun".
            if (gun == "shotgun" && type == "spreadfire") {
                modifier = 1f;
            }
            
            int tidx = Array.IndexOf(upgrades, type);
            int lvl = GetUpgrade(gun, type) + lvlModifier;

            float up_value = upgradeValues[tidx,lvl];
            
            // Mathf.Abs turns negative rows into positive wording, and G7 prints float products
            // such as 0.06f*100 as 6. Example: damage at level 2 yields "Shots deal 6% \nmore
            // damage.".
            return upgradeStrings[tidx].Replace("[pct]", Mathf.Abs(modifier*up_value).ToString("G7"));
        }
        
        public string GetNextUpgradeText(string gun, string type)
        {
            // Level 5 is the last column, so there is no next value to show.
            if (GetUpgrade(gun, type) >= 5) {
                return string.Empty;
            }
            
            if (gun == "shotgun" && type == "spreadfire") {
                // The next shot count is printed unscaled, so level 1 shows "NEXT: 2".
                return "NEXT: "+upgradeValues[Array.IndexOf(upgrades, type), GetUpgrade(gun, type)+1];
            }
            
            // Example: range at level 2 reads column 3, which is 0.15, and shows "NEXT: 15%".
            float up_value = upgradeValues[Array.IndexOf(upgrades, type), GetUpgrade(gun, type)+1];
            return "NEXT: "+Mathf.Abs(up_value*100).ToString("G7")+"%";
        }
        
        public float GetDamHealthBonus()
        {
            // Dam bonuses are ordinary upgrades stored under the gun name "dam".
            return GetUpgradeValue("dam", "damhealth");
        }
        
        public float GetStartingCashBonus()
        {
            return GetUpgradeValue("dam", "startcoins");
        }
        
        public float GetTurretHealthBonus()
        {
            return 0; 
        }

        public float GetTurretHealingBonus()
        {
            return GetUpgradeValue("dam", "repair"); 
        }
        
        public float GetTurretSellingBonus()
        {
            return GetUpgradeValue("dam", "sellprice"); 
        }
        
        public float GetGunDamageBonus(string gun_type)
        {
            // The ballistic gun takes its damage bonus from the pelletdamage row instead of
            // damage; the match is on the exact lower-case name.
            if(gun_type == "ballistic") {
                return GetUpgradeValue(gun_type, "pelletdamage");
            }
            
            return GetUpgradeValue(gun_type, "damage");
        }
        
        public float GetGunCooldownBonus(string gun_type)
        {
            return GetUpgradeValue(gun_type, "cooldown");
        }        
        
        public float GetGunPriceBonus(string gun_type)
        {
            return GetUpgradeValue(gun_type, "price");
        }

        public float GetGunHealthBonus(string gun_type)
        {
            return GetUpgradeValue(gun_type, "health");
        }

        public float GetGunRangeBonus(string gun_type)
        {
            return GetUpgradeValue(gun_type, "range"); 
        }

        public float GetGunUltimateBonus(string gun_type)
        {
            float value = 0;

            // Each gun type has one special upgrade. The match uses the upper-cased name, so any
            // casing works, while unknown types such as dam are logged and yield 0.
            switch (gun_type.ToUpper()) {
                case "BALLISTIC":
                    value = GetUpgradeValue(gun_type, "doublefire");
                    break;
                case "CROSSBOW":
                    value = GetUpgradeValue(gun_type, "piercing");
                    break;
                case "SHOTGUN":
                    value = GetUpgradeValue(gun_type, "spreadfire");
                    break;
                case "CANNON":
                    value = GetUpgradeValue(gun_type, "blast");
                    break;
                case "FLAME":
                    value = GetUpgradeValue(gun_type, "napalm");
                    break;
                case "LIGHTNING":
                    value = GetUpgradeValue(gun_type, "stun");
                    break;
                default:
                    Debug.Log("UNRECOGNIZED gun_type: "+gun_type);
                    value = 0;
                    break;
            }
            
            return value;
        }
        
        public int GetPowerupSupply(string powerup)
        {
            return 1;
        }
        
        public void AddPowerupSupply(string powerup, int number)
        {
            // Writes the value from GetPowerupSupply plus number, using the powerup's own id as
            // the key.
            PlayerPrefs.SetInt(powerup, GetPowerupSupply(powerup)+number);
            PlayerPrefs.Save();
        }
        
        public void SetPowerupSupply(string powerup, int number)
        {
            PlayerPrefs.SetInt(powerup, number);
            PlayerPrefs.Save();
        }
        
        public string GetPowerupInSlot(int slot)
        {
            // A slot with nothing equipped reads as string.Empty.
            return PlayerPrefs.GetString("powerup_slot_"+slot, string.Empty);
        }
        
        public void EquipPowerupInSlot(int slot, string powerup)
        {
            PlayerPrefs.SetString("powerup_slot_"+slot, powerup);
            PlayerPrefs.Save();
        }

        public string GetPowerupSprite(string powerup)
        {
            switch(powerup) {
                case BOMB:
                    return "bomb_icon";
                case FREEZE:
                    return "salmon_icon";
                case HEAL:
                    return "heal_icon";
                default:
                    // Any other id, including an empty slot, falls back to this sprite name.
                    return "turret1_hp_bkg";
            }
        }

        public void SetLevel(int which)
        {
            // Setting a level also resets XP, so progress starts from zero at that level.
            PlayerPrefs.SetInt("player_level_"+playerIdx, which);
            PlayerPrefs.SetInt("player_xp_"+playerIdx, 0);
        }

        public void SetGems(int gems)
        {
            PlayerPrefs.SetInt("player_gems_"+playerIdx, gems);
        }


        public bool AddXP(int how_much)
        {
            // The current level's row supplies the threshold; a level with no next level takes no
            // XP and returns false.
            PlayerLevelModel levelModel = PlayerLevelModel.Find(currentLevel); 
            if (levelModel.nextLevel == null) return false;
            
            PlayerPrefs.SetInt("player_xp_"+playerIdx, currentXP + how_much);
            PlayerPrefs.Save();
            
            // Reaching or passing the threshold hands off to LevelUp, which subtracts the
            // threshold again through this method. Example: with threshold 100 and XP 80, adding
            // 50 stores 130, levels up, and AddXP(-100) then leaves 30, which is checked against
            // the next level's threshold.
            if (currentXP >= levelModel.threshold)  {
                return LevelUp();
            } else {
                return false;
            }
        }
        
        /// <summary>
        /// Order matters: gems are paid for the old level, then the level key is advanced, so the
        /// recursive AddXP compares the surplus against the new level's threshold.
        /// </summary>
        public bool LevelUp()
        {
            PlayerLevelModel levelModel = PlayerLevelModel.Find(currentLevel);
            
            if (levelModel.nextLevel != null) {
                AddGems(levelModel.gemReward);
                PlayerPrefs.SetInt("player_level_"+playerIdx, levelModel.nextLevel.id);

                if (OnPlayerLevelUp != null) {
                    OnPlayerLevelUp(levelModel.nextLevel.id);
                }
                // Removes the old level's threshold; if the surplus still meets the new threshold,
                // this call levels up again, and LevelUp returns true either way.
                AddXP(-1 * levelModel.threshold);
                
                return true;
            } else {
                return false;
            }
        }

        public void AddGems(int how_many)
        {
            // Adds to the stored count, treating a missing key as 0; a negative amount subtracts.
            PlayerPrefs.SetInt("player_gems_"+playerIdx, currentGems + how_many);
        }

        public int currentGems
        {
            get
            {
                if (PlayerPrefs.HasKey("player_gems_"+playerIdx)) {
                    return PlayerPrefs.GetInt("player_gems_"+playerIdx);
                } else {
                    return 0;
                }
            }
        }
        
        public int CurrentGemsForPlayer(int player_index)
        {
            // Same lookup as currentGems but for any slot, without changing playerIdx.
            if (PlayerPrefs.HasKey("player_gems_"+player_index)) {
                return PlayerPrefs.GetInt("player_gems_"+player_index);
            } else {
                return 0;
            }
        }

        public int currentLevel
        {
            // Levels start at 1 when nothing is stored.
            get { return PlayerPrefs.GetInt("player_level_"+playerIdx, 1); }
        }

        public int CurrentLevelForPlayer(int player_index)
        {
            if (PlayerPrefs.HasKey("player_level_"+player_index)) {
                return PlayerPrefs.GetInt("player_level_"+player_index);
            } else {
                return 1;
            }
        }
        
        public int currentXP
        {
            get
            {
                if (PlayerPrefs.HasKey("player_xp_"+playerIdx)) {
                    return PlayerPrefs.GetInt("player_xp_"+playerIdx);
                } else {
                    return 0;
                }
            }
        }
        
        public static bool HasAdsHiddenByUncleQuavivo {
            // Global flag stored as 0 or 1; a missing key reads as false.
            get { return PlayerPrefs.GetInt("HasAdsHiddenByUncleQuavivo", 0) == 1; }
            set { PlayerPrefs.SetInt("HasAdsHiddenByUncleQuavivo", value ? 1 : 0); }
        }

        public void UnlockLevel(int levelIndex)
        {
            // The stored value is the highest unlocked level index, and 0 when nothing has been
            // unlocked.
            int current = PlayerPrefs.GetInt("level_unlock_"+playerIdx, 0);

            if (current + 1 == levelIndex && !DtDConfig.ShowComingSoonBanner && levelIndex < 20)  {
                MapScreen.celebrateNewLevel = true;
            }

            // Unlocking exactly the next level (current + 1) tells the map to celebrate; unlocking
            // again or skipping ahead does not.
            if(current + 1 == levelIndex) {
                MapScreen.celebrateNewLevel = true;
            }
            
            // Max keeps the record from moving backwards when an earlier level is unlocked again.
            PlayerPrefs.SetInt("level_unlock_"+playerIdx, Mathf.Max(levelIndex, current));
            PlayerPrefs.Save();
            DtDScreenManager.RefreshScreens();
        }
        
        public int MapUnlockLevel {
            get {
                int current = PlayerPrefs.GetInt("level_unlock_"+playerIdx, 0);
                
                // While the coming-soon banner is on, the map reports at most index 19, even if a
                // higher value is stored.
                if (DtDConfig.ShowComingSoonBanner) {
                    return Mathf.Min(19, current);
                } else {
                    Debug.Log("***********************   RETURNING "+current);                   
                    return current;
                }
            }
        } 
        public void SetStars(string levelName, int stars)
        {
            // Only a better result is kept: setting 2 stars over a stored 3 leaves 3.
            PlayerPrefs.SetInt("stars_earned_"+levelName+"_"+playerIdx, Mathf.Max(stars, GetStars(levelName)));
            PlayerPrefs.Save();
        }
        
        public int GetStars(string levelName)
        {
            return PlayerPrefs.GetInt("stars_earned_"+levelName+"_"+playerIdx, 0);
        }


        public string ChallengeAlertKey() 
        {
            return challengeAlertKey+playerIdx;
        }

        public bool HasShownChallengeAlert()
        {
            // Any nonzero stored value counts as shown; a missing key reads as 0.
            return PlayerPrefs.GetInt(ChallengeAlertKey(), 0) != 0;
        }
        public bool HasBeatenHeroic()
        {
            int mapIndex = MapUnlockLevel;
            
            // A stored count above 3 marks a heroic clear; forest_1 is checked directly before the
            // sequence scan.
            if (GetStars("forest_1") > 3) return true;
            
            // Checks the first level model of each sequence from 1 up to the map unlock index, and
            // skips sequences that have no models.
            for (int i = 0; i < mapIndex; ++i) {
                List<LevelModel> models = LevelModel.FindAllByProperty("sequence", i + 1);

                if (models.Count > 0 && GetStars(models[0].name) > 3) {
                    return true;
                }
            }

            return false;
        }


        public int CurrentStarsForPlayer(int player)
        {
            int total_stars = 0;
            int cur_player = playerIdx;
            
            // GetStars reads playerIdx, so the index is switched to the requested slot and
            // restored after the loop.
            playerIdx = player;
            
            foreach(string name in LevelModel.NAMES) {
                // Each level counts at most 3 and at least 0, so heroic results above 3 add
                // nothing extra.
                total_stars += Mathf.Clamp(GetStars(name), 0, 3);
            }
            
            playerIdx = cur_player;
            
            return total_stars;
        }
        
        public void SetSoundEnabled(bool enabled)
        {
            PlayerPrefs.SetInt(SOUND_ENABLED_KEY, enabled ? 1 : 0);
            PlayerPrefs.Save();
            
            FSoundManager.SOUND_ENABLED = enabled;
            
            if(OnSFXUpdated != null) {
                OnSFXUpdated(enabled);                       
            }
        }
        
        public void SetMusicEnabled(bool enabled)
        {
            PlayerPrefs.SetInt(MUSIC_ENABLED_KEY, enabled ? 1 : 0);
            PlayerPrefs.Save();
            
            FSoundManager.MUSIC_ENABLED = enabled;
            
            // With music enabled and no current track, paused music resumes; if a track is
            // recorded, that track is played again.
            if(enabled && MagicNumbers.CURRENT_MUSIC_TRACK == null) {
                DamMusic.ResumeMusic();
            } else if(enabled && MagicNumbers.CURRENT_MUSIC_TRACK != null) {
                DamMusic.PlayMusic(MagicNumbers.CURRENT_MUSIC_TRACK);
            } else if (!enabled) {
                DamMusic.PauseMusic();
            }
            
            if(OnVolumeUpdated != null) { 
                 OnVolumeUpdated(enabled);            
            }
        }
        
        public void SetTutorialEnabled(bool enabled)
        {
            // Tutorial progress is reset only when the setting switches from a stored 0 to
            // enabled, so the tutorials replay; a first enable or a repeated enable leaves
            // progress alone.
            if (PlayerPrefs.HasKey(TUTORIAL_ENABLED_KEY) && PlayerPrefs.GetInt(TUTORIAL_ENABLED_KEY) == 0 && enabled) {
                TutorialManager.ResetAll(instance.GetPlayerIndex());
            }

            PlayerPrefs.SetInt(TUTORIAL_ENABLED_KEY, enabled ? 1 : 0);
            PlayerPrefs.Save();
        }
        
        public bool IsSoundEnabled
        {
            get {
                // A missing key means the setting was never changed, so sound, music and tutorials
                // all read as on by default.
                if (PlayerPrefs.HasKey(SOUND_ENABLED_KEY)) {
                    return PlayerPrefs.GetInt(SOUND_ENABLED_KEY) == 1;
                } else {
                    return true;
                }
            }
        }
        
        public bool IsMusicEnabled
        {
            get {
                if (PlayerPrefs.HasKey(MUSIC_ENABLED_KEY)) {
                    return PlayerPrefs.GetInt(MUSIC_ENABLED_KEY) == 1;
                } else {
                    return true;
                }
            }
        }

        
        public bool IsTutorialEnabled
        {
            get {
                if (PlayerPrefs.HasKey(TUTORIAL_ENABLED_KEY)) {
                    return PlayerPrefs.GetInt(TUTORIAL_ENABLED_KEY) == 1;
                } else {
                    return true;
                }
            }
        }
        
        /// <summary>
        /// Counts set bits by testing the masks 1, 2, 4 and so on until the mask shifts into the
        /// sign bit and ends the loop; 0b1011 gives 3.
        /// </summary>
        private static int CountActiveFlags(uint flags)
        {
            int active_flags = 0;
            
            //won't release the last bit, keep it to max number of 31 :(
            for(int i=1; i>0; i<<=1) {
                if( (i & flags) != 0 ) {
                    active_flags += 1;
                }
            }
            
            return active_flags;
        }
        
        public float GetDamSensitivity()
        {
            // Per-slot float that reads as 3.5 on Android and 1 on other platforms until a value
            // is saved.
            return PlayerPrefs.GetFloat("dam_sensitivity_"+playerIdx, Application.platform == RuntimePlatform.Android ? 3.5f : 1f);
        }

        
        #region Boss seen/unlocked
        
        public static bool HasSeenBoss(LevelModel.BossType boss){
            string key = string.Empty;
            // Each boss type maps to its own per-slot key; HasSeenBoss checks only whether the key
            // exists, not its value.
            if(boss == LevelModel.BossType.bear) key = "boss_seen_bear_"+playerIdx;
            if(boss == LevelModel.BossType.buffalo) key = "boss_seen_buffalo_"+playerIdx;
            if(boss == LevelModel.BossType.eagle) key = "boss_seen_eagle_"+playerIdx;

            return PlayerPrefs.HasKey(key);
        }
        
        public static void SeeBoss(LevelModel.BossType boss){
            string key = string.Empty;
            if(boss == LevelModel.BossType.bear) key = "boss_seen_bear_"+playerIdx;
            if(boss == LevelModel.BossType.buffalo) key = "boss_seen_buffalo_"+playerIdx;
            if(boss == LevelModel.BossType.eagle) key = "boss_seen_eagle_"+playerIdx;

            // Writes the key that HasSeenBoss tests, and saves at once.
            PlayerPrefs.SetInt(key, 1);
            PlayerPrefs.Save();
        }
        
        public static bool HasSeenCreep(CreepModel model)
        {
            // A null model counts as unseen instead of throwing.
            if(model == null) {
                return false;
            } else {
                return PlayerPrefs.HasKey("creep_seen_"+model.id+"_"+playerIdx);            
            }
        }
        
        public static void SeeCreep(CreepModel model)
        {
            // model.id is dereferenced here, so SeeCreep needs a non-null model.
            PlayerPrefs.SetInt("creep_seen_"+model.id+"_"+playerIdx, 1);
            PlayerPrefs.Save();
        }

        #endregion


        #region Hearts & Timer 

        public int GetHearts()
        {
            return GetHearts(playerIdx);
        }

        public static int GetHearts(int player_id)
        {
            // Premium players report int.MaxValue as an effectively unlimited count; a slot with
            // no stored count starts full.
            if (HasPremiumPack) {
                return int.MaxValue;
            }

            return PlayerPrefs.GetInt("hearts_"+player_id, MAX_HEARTS);
        }

        public void AddHearts(int hearts_to_add)
        {
            AddHearts(playerIdx, hearts_to_add);
        }

        public static void AddHearts(int player_id, int hearts_to_add)
        {
            var current_hearts = GetHearts(player_id);
            // The sum is computed as a long and capped at int.MaxValue, so adding to a premium
            // player's int.MaxValue cannot overflow; SetHearts then clamps it, so 4 + 3 stores 5.
            SetHearts(player_id, (int)Math.Min((long)current_hearts + hearts_to_add, int.MaxValue));
        }

        public void SetHearts(int hearts)
        {
            SetHearts(playerIdx, hearts);
        }

        public static void SetHearts(int player_id, int hearts)
        {
            // The stored count is always kept within 0 to MAX_HEARTS.
            int val = Mathf.Clamp(hearts, 0, MAX_HEARTS);

            // The regeneration clock starts when hearts drop from a full count, measured in
            // seconds since 1970 by the local clock. A drop while already below full keeps the
            // older stamp, so partial progress carries on. Premium players read as int.MaxValue
            // here and never stamp.
            if(hearts < MAX_HEARTS && Player.GetHearts(player_id) == MAX_HEARTS) {
                PlayerPrefs.SetInt("last_heart_time_"+player_id, (int)DateTime.Now.Subtract(new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds);
            }
            
            PlayerPrefs.SetInt("hearts_"+player_id, val);
            PlayerPrefs.Save();
            
            // Premium players skip the heart notification refresh.
            if(!HasPremiumPack) {
                UpdateLocalHeartNotification();
            }
        }
        
        public static void UpdateLocalHeartNotification()
        {
        }

        public int GetNextHeartTime()
        {
            return GetNextHeartTime(playerIdx);
        }
        
        /// <summary>
        /// Besides returning the countdown, this saves regenerated hearts and the advanced stamp,
        /// so calling it is what moves regeneration forward.
        /// </summary>
        public static int GetNextHeartTime(int player_id)
        {
            int hearts = Player.GetHearts(player_id);
            if(hearts >= MAX_HEARTS) {
                // Full hearts mean there is no countdown, which is reported as -1.
                return -1;
            }
            
            int last_heart_time = PlayerPrefs.GetInt("last_heart_time_"+player_id, 0);
            int cur_time = (int)DateTime.Now.Subtract(new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;
            
            // Hearts are granted only once more than one interval has passed since the stamp. Each
            // elapsed interval adds a heart and moves the stamp forward by one interval, so
            // leftover seconds carry over.
            if(cur_time - DtDConfig.SecondsPerHeart > last_heart_time) {
                // Example with SecondsPerHeart 600, stamp 1000, now 2300 and 2 hearts: the loop
                // grants hearts at 1600 and 2200, giving 4 with stamp 2200, and the method returns
                // 600 - 2300 + 2200 = 500.
                for(; last_heart_time + DtDConfig.SecondsPerHeart < cur_time && hearts < MAX_HEARTS; hearts++, last_heart_time += DtDConfig.SecondsPerHeart);
                
                SetHearts(player_id, hearts);
                // Reaching full ends the countdown; the stamp is left unsaved because SetHearts
                // stamps again on the next drop from full.
                if(hearts == MAX_HEARTS) {
                    return -1;
                }
                
                PlayerPrefs.SetInt("last_heart_time_"+player_id, last_heart_time);
                PlayerPrefs.Save();
            }
            // Seconds until the next heart, never below 0.
            return Mathf.Clamp(DtDConfig.SecondsPerHeart - cur_time + last_heart_time, 0, int.MaxValue);
        }

        public void ClearHeartsSignals()
        {
            // Only the heart callbacks are cleared; the daily-challenge and free-spin callbacks
            // stay attached.
            signalHeartTick = null;
            signalHeartAwarded = null;
        }

        public static IEnumerator TimersCoroutine()
        {
            // Baseline count used to detect changes; it needs Player.instance, so LoadPlayer must
            // have run.
            int hearts = Player.instance.GetHearts();

            // Runs until the coroutine is stopped, waking once per second of scaled game time.
            while(true) {
                
                if(signalHeartTick != null) {
                    // The tick runs before the comparison below because GetNextHeartTime grants
                    // regenerated hearts, which the comparison then reports through
                    // signalHeartAwarded.
                    signalHeartTick(Player.instance.GetNextHeartTime());
                }
                
                if(Player.instance.GetHearts() != hearts) {
                    hearts = Player.instance.GetHearts();

                    if(signalHeartAwarded != null) {
                        signalHeartAwarded(hearts);
                    }
                }
                
                if(Player.signalDailyChallengeTick != null) {
                    Player.signalDailyChallengeTick(Player.SecondsUntilSeedChange());
                }
                
                if(signalFreeSpinTick != null) {
                    signalFreeSpinTick(BoosterScreen.TimeToNextSpin());
                }

               yield return new WaitForSeconds(1f); 
            }
        }
    
        #endregion
        
        #region Daily Challenge
        
        public void LoadArchivedChallenges()
        {
            // Copies this slot's archived challenges into the single shared active key;
            // ArchiveActiveChallenges copies them back, so the shared key holds one slot's
            // challenges at a time.
            PlayerPrefs.SetString("active_challenges", PlayerPrefs.GetString("archived_challenges_"+playerIdx, string.Empty));
            PlayerPrefs.Save(); 
        }
        
        public void ArchiveActiveChallenges()
        {
            PlayerPrefs.SetString("archived_challenges_"+playerIdx, PlayerPrefs.GetString("active_challenges", string.Empty));
            PlayerPrefs.Save();
        }
        
        #endregion
        
        #region E-mail
        
        public static void SetEmailCollected()
        {
            // Global flag that applies to every slot.
            DataManager.SetInt("email_collected", 1);
        }
        
        public static bool IsEmailCollected()
        {
            return DataManager.GetInt("email_collected") == 1;
        }
        
        #endregion
        
        
        #region Leaderboards
        
        public string GetLeaderboardUserID()
        {
            // A slot with no stored id reports "1".
            return DataManager.GetString("leaderboard_id_"+playerIdx, "1");
        }
        
        public void SetLeaderboardUserId(string id)
        {
            DataManager.SetString("leaderboard_id_"+playerIdx, id);
        }
        
        #endregion
        
        
        
        public static int GetDailySeed()
        {
            // Whole days since the server epoch, so the seed changes once a day; the cast applies
            // before the division, so 90000 seconds gives seed 1.
            return (int)DtDConfig.SecondsSinceServerEpoch / 86400;
        }
        
        /// <summary>
        /// Returns seconds until the next daily seed change.
        /// </summary>
        public static int SecondsUntilSeedChange()
        {
            // Example: 90000 seconds is 3600 seconds into day 1, which leaves 82800; exactly at a
            // day boundary it returns 86400, not 0.
            return 86400 - ((int)DtDConfig.SecondsSinceServerEpoch%86400);
        }
        
        public static int GetDailyChallengeIndex(int maxValue = 100)
        {
            var seed = GetDailySeed();
            // Seeding with the day number makes every call on the same day return the same index,
            // from 0 to maxValue - 1.
            var r = new System.Random(seed);
            
            return r.Next(maxValue);
        }
        
        public static void PurchasePremiumPack(int gems = 50)
        {
            // Grants gems to the current slot and then sets the global premium flag, after which
            // GetHearts reports int.MaxValue for every slot.
            instance.AddGems(gems);
            HasPremiumPack = true; 
            
            RemoveAllHeartNotifications();
        }
        
        public static bool HasPremiumPack
        {
            get {
                // Global rather than per slot; a missing key reads as false.
                if (PlayerPrefs.HasKey("PREMIUM")) {
                    return PlayerPrefs.GetInt("PREMIUM") == 1;
                } else {
                    return false;
                }
            }
            set {
                PlayerPrefs.SetInt("PREMIUM", value ? 1 : 0);
            }
        }

        #region Notifications
         
        public static void RemoveAllHeartNotifications()
        {
        }

        public static void RemoveNotificationForDailyChallenge()
        {
        }        
        
        public static void AddNotificationForDailyChallenge()
        {
        }        

        private static bool isADailyChallengeNotification(string alertAction)
        {
            // Case-sensitive substring checks on the alert text, or an exact match with the
            // new-challenge message.
            return alertAction.Contains("Level") || alertAction.Contains("challenge") || alertAction.Contains("daily") || alertAction == DtDConfig.NEW_DC_MESSAGE;
        }
        
        private static bool isScheduledToFireToday(DateTime fireDate)
        {
            // Compares calendar dates only and ignores the time of day.
            return fireDate.Date == DateTime.Today.Date;
        }

        
        #endregion
        
        
}
