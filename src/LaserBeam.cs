/*
 * A bullet that strikes along its gun's lane rather than at its own point: collision tests use the
 * gun's lane x, and each hit places the gun model's impact animation at that lane x and the
 * target's y.
 */
using UnityEngine;

public class LaserBeam : GunBullet
{
	public LaserBeam(Gun gun) : base(gun)
	{
	}

	public override void Update (float dt)
	{
		alive = false;
	}

	public override bool CheckCollision (Creep c)
	{
		bool collision = CheckCollision (c.GetCollider ());
		if (collision) {
			FNode fnode = gun.model.GetImpactAnimation ();
			fnode.x = gun.GetLaneX ();
			fnode.y = c.y;
			if (fnode is Movie) {
				_container.AddChild (fnode);
				(fnode as Movie).playOnceThenCache (true);
			}
		}
		return collision;
	}

	public override bool CheckCollision (Boss boss)
	{
		float[,] laneRanges = boss.GetLaneRanges ();
		// Lanes are 55 units apart and centred on zero, so x of -110 gives lane 0 and x of 110
		// gives lane 4; the boss is hit when that lane's first range value is below 1000.
		int lane = Mathf.RoundToInt (x / 55) + 2;
		if (lane < 5) {
			if (laneRanges [lane, 0] < 1000) {

				FNode fnode = gun.model.GetImpactAnimation ();
				fnode.x = gun.GetLaneX ();
				fnode.y = boss.y;
				if (fnode is Movie) {
					_container.AddChild (fnode);
					(fnode as Movie).playOnceThenCache (true);
				}
				return true;
			} else {
				return false;
			}
		} else {
			return false;
		}
	}

	public override bool CheckCollision (Rect r)
	{
		// Only the lane x is tested, at the rect's vertical centre, so any horizontal overlap
		// counts; alive is cleared by every Update.
		return alive && r.Contains (new Vector2 (gun.GetLaneX (), r.center.y));
	}

	public override bool CheckCollision (RXCircle c)
	{
		return alive && Mathf.Abs (gun.GetLaneX () - c.center.x) < c.radius;
	}

	public override bool IsFreezing ()
	{
		return UnityEngine.Random.value < Player.instance.GetGunUltimateBonus (gun.model.type);
	}

	public override float GetFreezeTime ()
	{
		return 0.5f;
	}

	public override void DestroyBullet(bool force = false)
	{
	}
}
