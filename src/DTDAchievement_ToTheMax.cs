/*
 * Completes through the base Update whenever UpgradeScreen raises OnWeaponFullyUpgraded.
 */
using UnityEngine;

[System.Serializable]
public class DTDAchievement_ToTheMax : DAAchievement
{
	public override void Init()
	{
		UpgradeScreen.OnWeaponFullyUpgraded += Update;
	}
	
	protected override void Terminate()
	{
		UpgradeScreen.OnWeaponFullyUpgraded -= Update;
	}
}
