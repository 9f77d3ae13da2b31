/*
 * Each Player.OnPlayerLevelUp event is forwarded directly to the base count Update.
 */
using UnityEngine;

[System.Serializable]
public class DTDAchievement_PlayerLevelUp : DAAchievementWithCount
{
	public override void Init()
	{
		Player.OnPlayerLevelUp += Update;
	}
	
	protected override void Terminate()
	{
		Player.OnPlayerLevelUp -= Update;
	}
}
