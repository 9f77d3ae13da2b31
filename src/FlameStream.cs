/*
 * Continuous flamethrower shot tied to one gun. The constructor picks intro, loop and outro
 * animations by gun level and registers a per-frame effect that plays the intro, switches to the
 * loop once the intro ends, and keeps both at the gun's barrel. When the bullet dies, that effect
 * removes the loop and plays the outro if the gun is still active. Collision checks only record
 * which creeps and boss are in the gun's range. Update then deals damage scaled by dt to them and
 * clears the records, so a target must be in range again each frame.
 */
using System.Collections.Generic;

public class FlameStream : GunBullet
{
	private HashSet<Creep> impacted;
	private Boss hitBoss;

	public FlameStream(Gun gun) : base(gun)
	{
		alreadyHit = new HashSet<Creep>();
		// Integer division in (level + 1) / 2 maps levels 1 and 2 to set 1, levels 3 and 4 to set
		// 2, and so on.
		Movie flameIntro = AnimationManager.GetAnimation("flameThrowerLV0" + ((gun.model.level + 1) / 2) + "_intro");
		Movie flameMiddle = AnimationManager.GetAnimation("flameThrowerLV0" + ((gun.model.level + 1) / 2) + "_loop");
		Movie flameOutro = AnimationManager.GetAnimation("flameThrowerLV0" + ((gun.model.level + 1) / 2) + "_outro");
		
		LevelScreen.currentLevelScreen.bulletsLayer.AddChild(flameIntro);
		flameIntro.playOnceThenDestroy(true);
		flameMiddle.stop(true);
		flameOutro.stop(true);

		// Scale follows range over 135; for example, range 270 at resource scale 2 gives 270 / 135
		// * 2 * 0.5 = 2.
		float scale = gun.model.GetRange() / 135 * Futile.resourceScale * 0.5f;
		flameIntro.scale = scale;
		flameMiddle.scale = scale;
		flameOutro.scale = scale;
		
		FutileEffect.Create(effect => {
			if (flameIntro != null)
				flameIntro.isVisible = gun.IsAncestryVisible();
			if (flameMiddle != null)
				flameMiddle.isVisible = gun.IsAncestryVisible();
			if (flameOutro != null)
				flameOutro.isVisible = gun.IsAncestryVisible();
			
			if (!this.IsAlive()) {
				effect.Cancel();
				flameMiddle.stop(true);
				flameMiddle.RemoveFromContainer();
				// The outro plays only while the gun is active, set 9 above the barrel rather than
				// the loop's 11.
				if (gun.IsActive()) {
					LevelScreen.currentLevelScreen.bulletsLayer.AddChild(flameOutro);
					flameOutro.x = gun.GetLaneX() + 2;
					flameOutro.y = gun.GetLaneY() + gun.barrelOffset + 9;
					flameOutro.playOnceThenDestroy(true);
				}
				
				flameIntro = flameMiddle = flameOutro = null;
			}
			else {
				if (!flameIntro.isPlaying && !flameMiddle.isPlaying) {
					LevelScreen.currentLevelScreen.bulletsLayer.AddChild(flameMiddle);
					flameMiddle.loop(true);
					flameMiddle.play(true);
				}
				
				if (flameMiddle.isPlaying) {
					flameMiddle.x = gun.GetLaneX() + 2;
					flameMiddle.y = gun.GetLaneY() + gun.barrelOffset + 11;
				}
				else {
					flameIntro.x = gun.GetLaneX() + 2;
					flameIntro.y = gun.GetLaneY() + gun.barrelOffset + 11;
				}
			}
		}).RegisterAs(this, false);
	}
	
	public override bool CheckCollision (Creep c)
	{
		if (gun.CheckCreepRange(c)) {
			alreadyHit.Add(c);
			return true;
		}
		return false;
	}

	public override bool CheckCollision (Boss b)
	{	
		if (gun.CheckRange(b)) {
			hitBoss = b;
			return true;
		}
		return false;
	}

	public override bool IsBurning ()
	{
		return true;
	}

	public override void DestroyBullet (bool force = false)
	{
		// The flamethrower never actually destroys, it just burns out.
	}
	
	public override void Update (float dt)
	{
		this.x = gun.GetLaneX();
		
		if (gun.IsActive()) {
			this.isVisible = true;
		}
		else {
			this.isVisible = false;
		}
		
		foreach (Creep c in alreadyHit) {
			float dps = GetFlameDPS(c.GetArmor());
			float damage = dt * dps;
			// Burn receives this tick's damage times the player's ultimate bonus for this gun
			// type.
			c.Damage(damage, false).Burn(damage * Player.instance.GetGunUltimateBonus(gun.model.type));
		}
		
		if (hitBoss != null) {
			float dps = GetFlameDPS(hitBoss.armor);
			float damage = dt * dps;
			hitBoss.Damage(damage).Burn(damage * Player.instance.GetGunUltimateBonus(gun.model.type));
		}
		
		hitBoss = null;
		alreadyHit.Clear();
	}
	
	/// <summary>
	/// Spreads the armor-reduced damage over the gun's blast duration; for example, damage 30,
	/// armor reduction 10 and duration 2 give 10 per second.
	/// </summary>
	public float GetFlameDPS(int armor = 0)
	{	
		float duration = gun.GetBlastDuration();
		float damage = this.damage - gun.model.GetArmor(armor);
		return damage / duration;
	}
	
	public override float GetDamage(int armor = 0)
	{
		// Direct damage is 0; this bullet deals its damage through the per-frame ticks in Update.
		return 0f;
	}
}
