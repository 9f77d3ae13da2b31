/*
 * Abstract projectile base: an FContainer holding damage, speed, team and an alive flag, with
 * virtual hooks for movement, collision, armor-adjusted damage and status effects (freeze, burn,
 * stun) that subclasses override. Rect and circle collisions test GetCollider shifted to the
 * node's position and fail once alive is false; DestroyBullet here only clears alive.
 */
using UnityEngine;

public abstract class Bullet : FContainer
{
    public int team;
	
#region Attributes
	public float damage;
	public float velocity = 5;
	public bool alive;
#endregion
	
#region Construction
	public Bullet(float damage)
	{
		this.damage = damage;
		this.team = 0;
		this.alive = true;
	}
#endregion

#region Interface
	public abstract bool CheckCollision(Creep c);
	public abstract bool CheckCollision(Boss b);
	public abstract float GetDamage(int armor = 0);
	
	public virtual void Update(float dt)
	{
		// The base update only raises the bullet above its siblings so it draws on top.
		MoveToFront();
	}
	
	public virtual Rect GetCollider()
	{ return new Rect(-10, -10, 20, 20); }
	
	public virtual bool CheckCollision(Rect r)
	{
		if (alive && r.CheckIntersect(this.GetCollider().CloneAndOffset(x, y)))
			return true;
		
		return false;
	}
	
	public virtual bool CheckCollision(RXCircle c)
	{
		if (alive && c.CheckIntersectWithRect(this.GetCollider().CloneAndOffset(x, y))) {
			return true;
		}
		else {
			return false;
		}
	}
	
	public virtual float GetCollisionScalar(Rect r)
	{ Debug.Log("RETURN 1.0f"); return 1.0f; }
	
	/// <summary>
	/// Team 0 counts as the player's side; the enemy types here set team 1.
	/// </summary>
	public virtual bool IsPlayerBullet()
	{ return team == 0; }
	
	public virtual void DestroyBullet(bool force = false)
	{ 
		alive = false;
	}
	
	public bool IsAlive()
	{ return alive; }

	public virtual float range {
		get { return 1000f; }
	}

	public virtual bool hitsFlying {
		get { return true; }
	}

	public virtual bool IsFreezing()
	{ return false; }

	public virtual float GetFreezeTime()
	{ return 0f; }

	public virtual bool IsBurning()
	{ return false; }

	public virtual int GetStun()
	{ return 0; }
#endregion
}
