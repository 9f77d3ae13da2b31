/*
 * Forwards zone star counts to the base Update, but only for zones whose key is listed.
 */
using UnityEngine;

[System.Serializable]
public class DTDAchievement_PlayedToLevel : DAAchievementWithKey
{
	public override void Init()
	{
		MapScreen.OnStarCountCompletedForZones += Update;
	}

	protected override void Terminate()
	{
		MapScreen.OnStarCountCompletedForZones -= Update;
	}

	public void Update(string key, int starCount)
	{
		// Events for other zones are dropped before they reach the count.
		if(keys.Contains(key))
		{
			Update(starCount);
		}
	}
}
