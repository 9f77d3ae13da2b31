using UnityEngine;

public class EnemyCloud : SpriteBullet {
	
	private int damageDealt;
	private int blastTime;
	private int currDamage;
	private float birthday;
	private Rect collider;
	
	public EnemyCloud(int lane, float damage, float y) : base("turret1_hp_bkg", damage)
	{
		this.team = 1;
		// The same lane mapping as the collider: lane 2 is at x=0.
		this.x = lane * 55 - 110;
		this.y = y;
		this.scale = 2;
		this.sprite.color = Color.green;
		birthday = Time.time;
		damageDealt = 0;
		// The damage is spread over 500 ms.
		blastTime = 500;
		this.collider = new Rect((lane - 2f) * 55 - 10, -10000, 20, 20000);
		this.isVisible = false;
	}
	
	public override void Update (float dt)
	{
		rotation += 1;
		
		isVisible = false;
		
		// Damage goes up in a straight line with time, and this gives only the part not yet dealt,
		// capped at what is left. The int cast drops fractions, so a frame can deal 0 and only the
		// whole part of the damage is dealt.
		currDamage = (int)Mathf.Min(((Time.time - birthday)/(blastTime / 1000f) * damage - damageDealt), damage - damageDealt);
		damageDealt += currDamage;
		
		if (damageDealt >= (int)damage)
		{
			alive = false;
		}
	}
	
	/// <summary>
	/// This does nothing, so hits never end the cloud; only reaching its full damage does.
	/// </summary>
	public override void DestroyBullet (bool force = false)
	{
	}
	
	public override bool CheckCollision (Rect r) {
		return alive && r.CheckIntersect(this.collider);
	}

	public override bool CheckCollision (RXCircle c) {
		return alive && c.CheckIntersectWithRect(this.collider);
	}

	public override float GetDamage (int armor = 0) {
		// This frame's damage only, so total damage cannot go over the cloud's damage.
		return currDamage;
	}
}
