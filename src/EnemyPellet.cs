/*
 * Enemy projectile drawn upside down in its lane that falls 2.5 units per update, dies once it is
 * 15 units past the screen's bottom edge, and leaves a short hit sprite when destroyed.
 */
using UnityEngine;

public class EnemyPellet : SpriteBullet {
	
	public EnemyPellet(int lane, float damage, float y) : base("weapon_crossbow_projectile", damage)
	{
		this.team = 1;
		this.x = lane * 55 - 110;
		this.y = y;
		this.rotation = 180;
	}
	
	public override void Update (float dt)
	{
		y -= 2.5f;
		
		if (y < -15 - Futile.screen.halfHeight)
			alive = false;
	}
	
	public override void DestroyBullet (bool force = false)
	{
		alive = false;
		
		TemporalSprite.Create("weapon_crossbow_hit", 5, null, x, y, 1f, 1f, false, 0f, 0f);
	}
	
	public override float GetDamage (int armor = 0)
	{
		return damage;
	}
}
