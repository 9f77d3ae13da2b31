/*
 * Passes VictoryScreen.OnLevelCompleteDifficulty events straight to the base count Update.
 */
using UnityEngine;

[System.Serializable]
public class DTDAchievement_Difficulty : DAAchievementWithCount
{
	public override void Init()
	{
		VictoryScreen.OnLevelCompleteDifficulty += Update;
	}
	
	protected override void Terminate()
	{
		VictoryScreen.OnLevelCompleteDifficulty -= Update;
	}
}
