using UnityEngine;

[System.Serializable]
public class DTDAchievement_UpgradeTurret : DAAchievementWithCount
{
	/// <summary>
	/// Upgrade level that a gun upgrade must match exactly. For example, with 3, an upgrade to
	/// level 2 is ignored.
	/// </summary>
	public int upgradeLevel;
	
	public override void Init()
	{
		Gun.OnGunUpgraded += Update;
	}

	protected override void Terminate()
	{
		Gun.OnGunUpgraded -= Update;
	}
	
	public override void Update(int upgrade)
	{
		// Calls the parameterless base Update, so each match counts once.
		if(upgrade == upgradeLevel)
			Update();
	}
}
