/*
 * Turns inspector-assigned achievement objects into one registered set at scene start. Start calls
 * Init on each one so it subscribes to its game event, and collects their IDs in a fixed order:
 * the eight lists first, then the early, max and loaded achievements. It then stores itself as the
 * static Instance, which Launch needs, and calls Launch. Launch hands the ID array to the base
 * Init. It also runs that Init again each time the reachability verifier reports a verified
 * connection.
 */
using System.Collections.Generic;
using UnityEngine;

public class DTDAchievementManager : DAAchievementManager
{
	// play to level
	public List<DTDAchievement_PlayedToLevel> levelAchievements;
	
	// kritter killer
	public List<DTDAchievement_KritterKiller> kritterAchievements;
	
	// player level up
	public List<DTDAchievement_PlayerLevelUp> playerLevelUpAchievements;
	
	// star count
	public List<DTDAchievement_StarCount> starAchievements;
	
	// difficulty
	public List<DTDAchievement_Difficulty> difficultyAchievements;
	
	// boost
	public List<DTDAchievement_Boost> boostAchievements;
	
	// upgrade turret
	public List<DTDAchievement_UpgradeTurret> turretAchievements;
	
	// daily challenge
	public List<DTDAchievement_DailyChallenge> dailyChallengeAchievements;

	// early - start wave early
	public DTDAchievement_Early earlyAchievement;
	
	// to the max - upgrade everything
	public DTDAchievement_ToTheMax maxAchievement;
	
	// fully loaded - put all upgrades in sidebar
	public DTDAchievement_FullyLoaded loadedAchievement;

	private static DTDAchievementManager instance = null;
	
	/// <summary>
	/// Filled at runtime by Start, so it is hidden from the inspector instead of being set there.
	/// </summary>
	[HideInInspector]
	public List<string> achievementIDs;
	
	public static DTDAchievementManager Instance
	{
		get { return instance; }
		set { instance = value; }
	}

	void Start()
	{
		// Every list and all three single fields must be assigned, because Start loops over and
		// dereferences them with no null checks.
		achievementIDs = new List<string>();
		
		foreach(DTDAchievement_PlayedToLevel aAchievement in levelAchievements)
		{
			aAchievement.Init();
			achievementIDs.Add(aAchievement.AchievementID);
		}

		foreach(DTDAchievement_KritterKiller aAchievement in kritterAchievements)
		{
			aAchievement.Init();
			achievementIDs.Add(aAchievement.AchievementID);
		}

		foreach(DTDAchievement_PlayerLevelUp aAchievement in playerLevelUpAchievements)
		{
			aAchievement.Init();
			achievementIDs.Add(aAchievement.AchievementID);
		}
		
		foreach(DTDAchievement_StarCount aAchievement in starAchievements)
		{
			aAchievement.Init();
			achievementIDs.Add(aAchievement.AchievementID);
		}

		foreach(DTDAchievement_Difficulty aAchievement in difficultyAchievements)
		{
			aAchievement.Init();
			achievementIDs.Add(aAchievement.AchievementID);
		}
		
		foreach(DTDAchievement_Boost aAchievement in boostAchievements)
		{
			aAchievement.Init();
			achievementIDs.Add(aAchievement.AchievementID);
		}
		
		foreach(DTDAchievement_UpgradeTurret aAchievement in turretAchievements)
		{
			aAchievement.Init();
			achievementIDs.Add(aAchievement.AchievementID);
		}

		foreach(DTDAchievement_DailyChallenge aAchievement in dailyChallengeAchievements)
		{
			aAchievement.Init();
			achievementIDs.Add(aAchievement.AchievementID);
		}

		earlyAchievement.Init();
		achievementIDs.Add(earlyAchievement.AchievementID);
		
		maxAchievement.Init();
		achievementIDs.Add(maxAchievement.AchievementID);
		
		loadedAchievement.Init();
		achievementIDs.Add(loadedAchievement.AchievementID);

		// Must be set before Launch, because Launch reads the ID list through Instance rather than
		// through this.
		Instance = this;

		Launch();
	}

	public static void Launch()
	{
		// Registers right away with whatever connectivity exists now; the handler below repeats
		// this with the same IDs.
		Instance.Init(Instance.achievementIDs.ToArray());

		// Each call adds another handler to the verifier's delegate.
		InternetReachabilityVerifier.Instance.statusChangedDelegate += delegate(InternetReachabilityVerifier.Status newStatus)
		{
			// Only NetVerified triggers work; error, mismatch, offline and pending states are
			// ignored.
			switch (newStatus)
			{
			    case InternetReachabilityVerifier.Status.Error: break;
				case InternetReachabilityVerifier.Status.Mismatch: break;
				case InternetReachabilityVerifier.Status.NetVerified: Instance.Init(Instance.achievementIDs.ToArray()); break;
				case InternetReachabilityVerifier.Status.Offline: break;
				case InternetReachabilityVerifier.Status.PendingVerification: break;
			}
		};
	}
}
