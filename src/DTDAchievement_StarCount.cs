/*
 * Forwards completed star counts to the base Update, but only for keys in this achievement's list.
 */
using UnityEngine;

[System.Serializable]
public class DTDAchievement_StarCount : DAAchievementWithKey
{
	public override void Init()
	{
		MapScreen.OnStarCountCompleted += Update;
	}
	
	protected override void Terminate()
	{
		MapScreen.OnStarCountCompleted -= Update;
	}
	
	public void Update(string key, int starCount)
	{
		if(keys.Contains(key))
		{
			Update(starCount);
		}
	}
}
