/*
 * Instant enemy strike on one lane: invisible and on team 1, it dies on its first update. While
 * alive it collides through a tall 20-wide strip on its lane and may carry a stun.
 */
using UnityEngine;

public class EnemyBullet : SpriteBullet {
	
	private Rect collider;
	private int stun;
	
	public EnemyBullet(int lane, float damage) : base("turret1_hp_bkg", damage)
	{
		this.team = 1;
		this.alpha = 0;
		this.stun = 0;
		// Lane 2 gives x from -10 to 10, and each lane step shifts the strip by 55.
		this.collider = new Rect((lane - 2f) * 55 - 10, -10000, 20, 20000);
	}
	
	public EnemyBullet AddStun(int how_long) {
		stun = how_long;
		return this;
	}
	
	public override void Update (float dt) {
		DestroyBullet();
	}
	
	public override bool CheckCollision (Rect r) {
		return alive && r.CheckIntersect(this.collider);
	}

	public override bool CheckCollision (RXCircle c) {
		return alive && c.CheckIntersectWithRect(this.collider);
	}

	public override float GetDamage (int armor = 0) {
		return damage;
	}

	public override int GetStun () {
		return stun;
	}

	public override Rect GetCollider () {
		return collider;
	}
}
