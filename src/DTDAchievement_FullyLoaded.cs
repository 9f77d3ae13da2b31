/*
 * Init ties the base Update to Dam.OnAllSlotsFilled, and Terminate removes it.
 */
using UnityEngine;

[System.Serializable]
public class DTDAchievement_FullyLoaded : DAAchievement
{
	public override void Init()
	{
		Dam.OnAllSlotsFilled += Update;
	}
	
	protected override void Terminate()
	{
		Dam.OnAllSlotsFilled -= Update;
	}
}
