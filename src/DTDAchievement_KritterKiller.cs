/*
 * Creep deaths and boss deaths both feed the same base Update, so both kinds count toward this
 * achievement.
 */
using UnityEngine;

[System.Serializable]
public class DTDAchievement_KritterKiller : DAAchievementWithKey
{
	public override void Init()
	{
		Wave.OnCreepDeath += Update;
		Boss.OnBossDeath += Update;
	}
	
	protected override void Terminate()
	{
		Wave.OnCreepDeath -= Update;
		Boss.OnBossDeath -= Update;
	}
}
