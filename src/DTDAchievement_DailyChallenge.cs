/*
 * Tracks a streak of days on which a level was finished with the challenge. Each day is stored as
 * a date string in PlayerPrefs under SaveKey plus an index. Init loads the saved days, and Update
 * adds today at most once. When a day is skipped, Update wipes the saved days and the streak
 * restarts. Progress is 100 once the streak reaches countNeeded.
 */
using UnityEngine;
using System;

using System.Collections.Generic;

[System.Serializable]
public class DTDAchievement_DailyChallenge : DAAchievementWithKey
{
	public override void Init()
	{
		GetKeys();
		
		VictoryScreen.OnLevelCompletedWithChallenge += Update;
	}
	
	protected override void Terminate()
	{
		VictoryScreen.OnLevelCompletedWithChallenge -= Update;
	}

	public override void Update(bool wasChallenge)
	{
		if(!wasChallenge)
			return;

		bool shouldAddKey = true;
		if(keys.Count > 0)
		{
			// Keys are appended in date order, so the last one is the most recent day recorded.
			DateTime lastDateTime = Convert.ToDateTime(keys[keys.Count - 1]);

			// Today is already recorded, so a second challenge win on the same day does not
			// lengthen the streak.
			if(lastDateTime.Date >= DateTime.Now.Date)
				shouldAddKey = false;

			// A gap of more than a day breaks the streak. For example, last key Monday and now
			// Wednesday deletes the saved keys, and today starts a new streak.
			if(DateTime.Now.Date > lastDateTime.Date.AddDays(1))
			{
				shouldAddKey = true;

				// Deletes the persisted entries while keys.Count still holds the old size;
				// clearing first would delete nothing.
				RemoveKeys(keys.Count);
				
				keys.Clear();
			}
		}

		if(shouldAddKey)
		{
			keys.Add(DateTime.Now.ToString());
			// Rewrites every index from 0, keeping stored entries contiguous so GetKeys can read
			// them back.
			SaveKeys();
		}
		else
		{
			Debug.Log("key not accepted");
		}

		foreach(string aKey in keys)
		{
			Debug.Log(aKey);
		}

		Debug.Log("DTDAchievement_DailyChallenge " + keys.Count);
		// Anything short of the streak reports 0. For example, with countNeeded 3, two days gives
		// 0 and three gives 100.
		ReportProgress(keys.Count >= countNeeded ? 100 : 0);
	}

	void RemoveKeys(int count)
	{
		for(int i = 0; i < count; i++)
		{
			if(PlayerPrefs.HasKey(SaveKey + i))
			{
				PlayerPrefs.DeleteKey(SaveKey + i);
			}
		}
	}
	
	void SaveKeys()
	{
		for(int i = 0; i < keys.Count; i++)
		{
			PlayerPrefs.SetString(SaveKey + i, keys[i]);
		}
	}
	
	void GetKeys()
	{
		keys = new List<string>();
		// Reads indices from 0 upward and stops at the first gap, loading at most 100 days.
		for(int i = 0; i < 100; i++)
		{
			if(PlayerPrefs.HasKey(SaveKey + i))
			{
				keys.Add(PlayerPrefs.GetString(SaveKey + i));
			}
			else
			{
				return;
			}
		}
	}
}
