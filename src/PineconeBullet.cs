/*
 * A cannon_3 bullet tagged "pinecone", spawned at a given point and damage with a 125 blast
 * radius; when it leaves its container it counts the dead creeps in alreadyHit and passes its tag
 * and that count to the static OnBulletDestroyed handler.
 */
using UnityEngine;

public class PineconeBullet : GunBullet
{
	public delegate void OnBulletDestroyedHandler(string name, int kills);
	public static OnBulletDestroyedHandler OnBulletDestroyed;
	
	private PineconeBullet(GunModel model) : base(model)
	{
	}

	public static PineconeBullet SpawnPineconeBullet(float x, float y, float damage)
	{
		GunModel cannon = GunModel.FindByProperty ("name", "cannon_3");

		PineconeBullet bullet = new PineconeBullet (cannon);
		bullet.SetBlastRadius (125);
		bullet.damage = damage;
		bullet.x = x;
		bullet.y = y;
		bullet.data = "pinecone";

		return bullet;
	}

	public override void HandleRemovedFromContainer ()
	{
		base.HandleRemovedFromContainer ();
        int kills = 0;
        foreach (Creep c in alreadyHit)
        {
            if (c.IsDead())
            {
                ++kills;
            }
        }
		OnBulletDestroyed((string)data, kills);
	}
}
