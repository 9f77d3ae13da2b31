using UnityEngine;

public class Salmon : SpriteBullet
{
	private Rect collider;
	private float health;
	private float topHealth;

	public Salmon (float damage, float x, float y) : base ("Salmon-icon", 0)
	{
		health = damage;
		topHealth = health;
		
		//snap to a lane
		this.x = ((int)(x/55))*55;
		if (this.x > 110) {
			this.x = 110;
		}else if(this.x < -110) {
			this.x = -110;
		}
		this.y = y;
		//x and y are the centers of the bullet, so in order to build the rect, we must subtract it by half of the width and height
		this.collider = new Rect (this.x-27, this.y-7, 55, 15);
	}

	public override void Update (float dt)
	{
	}

	public override void DestroyBullet (bool force = false)
	{
		// Health drains with frame time, so the damage value acts as a lifetime in seconds.
		health -= Time.deltaTime;
		
		if (health < 0) {
			alive = false;
		} else {
			// Alpha falls linearly from 1 at full health to 0.5 as health reaches zero.
			alpha = (2*health/topHealth + 2)/4;
		}
	}

	public override bool CheckCollision (Rect r)
	{
		return r.CheckIntersect (collider);
	}

	public override bool CheckCollision (RXCircle c)
	{
		return c.CheckIntersectWithRect (collider);
	}

	public override float GetDamage (int armor = 0)
	{
		return 0;
	}

	public override bool IsFreezing ()
	{
		return true;
	}

	public override float GetFreezeTime ()
	{
		return Time.deltaTime / 1000;
	}
}
