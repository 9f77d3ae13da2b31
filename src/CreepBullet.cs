/*
 * Projectile fired by a creep: it starts 40 units below the creep at the creep's scale and falls
 * by velocity each update. It never hits creeps or bosses, and on destruction plays the creep
 * model's impact animation and sound and releases its own movie.
 */
using UnityEngine;

public class CreepBullet : MovieBullet
{	
	public Creep creep;
	
	public CreepBullet(Creep creep)
		: base(creep.model.GetProjectileAnimation(), creep.model.GetDamage())
	{
		this.creep = creep;
		this.scale = creep.scale;
		this.x = creep.x;
		this.y = creep.y - 40;
	}
	
	public override void Update (float dt)
	{
		y -= velocity;
	}
	
	public override void DestroyBullet(bool force = false)
	{
		alive = false;
		
		FNode impact = creep.model.GetImpactAnimation();
		if (impact is Movie) {
			impact.x = x;
			impact.y = y;
			_container.AddChild(((Movie)impact).playOnceThenCache(true));
		}
		
		if (movie is Movie) {
			AnimationManager.Release((movie as Movie));
		}
		
		creep.model.PlayImpactSound();
	}
	
	public override bool CheckCollision(Creep c)
	{
		return false;
	}

	public override bool CheckCollision(Boss b)
	{
		return false;
	}
	
	public override float GetDamage(int armor = 0)
	{ return damage; }
	
	public bool simpleDistanceCheck(float y_value) 
	{ return y > y_value - 20; }
	
	public override bool IsPlayerBullet ()
	{
		return false;
	}
}
