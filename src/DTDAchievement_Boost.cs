/*
 * Unlocks when a destroyed pinecone bullet with a listed key reports enough damage.
 */
using UnityEngine;

[System.Serializable]
public class DTDAchievement_Boost : DAAchievementWithKey
{
	public override void Init()
	{
		PineconeBullet.OnBulletDestroyed += Update;
	}
	
	protected override void Terminate()
	{
		PineconeBullet.OnBulletDestroyed -= Update;
	}

	public void Update(string key, int damageCount)
	{
		Debug.Log("DTDAchievement_Boost key: " + key + " damageCount: " + damageCount);
		if(keys.Contains(key))
		{
			// For example, with countNeeded 5, a bullet reporting 4 does nothing and one reporting
			// 5 unlocks.
			if(damageCount >= countNeeded)
			{
				base.Update(true);
			}
		}
	}
}
