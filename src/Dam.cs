/*
 * Builds and runs a dam made of a tread of turret slots, a repair beaver, a health bar and a money
 * label. The constructor creates these children and wires turret spending to MoneyOrder and beaver
 * healing to RepairTurret. Each frame Update advances the tread and turrets, reports whether every
 * slot has a gun, and sends the beaver to the weakest turret that needs repair. FireWhenReady
 * gathers new bullets from working turrets, and TakeDamage gives an incoming bullet to a turret
 * first and to the dam hull only when no turret takes it.
 */
using System.Collections.Generic;
using UnityEngine;

public class Dam : FContainer
{
/// <summary>
/// Starting minimum for the beaver's search in Update, so a turret whose visible health is at or
/// above this value is never chosen.
/// </summary>
private const float TURRET_HEALTH_CEILING = 10000f;
public delegate void OnAllSlotsFilledHandler(bool filled);
/// <summary>
/// Static, so it is shared by every Dam; while the dam is alive, Update invokes it once per frame
/// with whether every slot holds a gun.
/// </summary>
public static OnAllSlotsFilledHandler OnAllSlotsFilled;
/// <summary>
/// One hit animation per lane, keyed by the lane number from TakeDamage, so repeated hits in a lane
/// reuse a playing effect.
/// </summary>
private Dictionary<int, Movie> hitEffects = new Dictionary<int, Movie>();
private Player player;
public Tread tread;
public Turret[] turrets;
private Beaver beaver;
public HealthBar damHealth;
private int wallet;
private FLabel walletSprite;
private Rect damHull;
public Movie water;

public Dam (Player player)
{
	this.player = player;
	// Scale comes from the screen height; for example, a height of 568 gives 2*568/1136 = 1.
	this.scale = 2*Futile.screen.height/1136;
	tread = new Tread();
	this.AddChild(tread);
	
	water = AnimationManager.GetAnimation("damWater_idle");
	water.frameRate = 18;
	water.y = -310f;
	water.scaleY = Futile.resourceScale*.5f;
	water.scaleX = Futile.resourceScale;
  water.loop(true);
	this.AddChild(water);
	
	turrets = new Turret[tread.numTurrets];
	for (int i = 0; i < tread.numTurrets; i++)
	{
		// Each slot's button and meter images are looked up by its 1-based number, so slot 0 uses
		// "addTurret1".
		turrets[i] = new Turret(i,tread,player,
			tread.buttons["addTurret"+(i+1)],
			tread.images["turret"+(i+1)+"_hp_meter"],
			tread.images["turret"+(i+1)+"_hp_bkg"],
			tread.images["turret"+(i+1)+"_hp_meter2"],
			tread.images["turret"+(i+1)+"_hp_bkg2"]
		);
		turrets[i].moneyOrder += MoneyOrder;
	
	// Under sawtooth, only indices 0, 2, 4 and 6 are kept; the others are killed and never added
	// as children, but they stay in the array.
	if (ChallengeModel.IsChallengeActive("sawtooth") && new List<int>{0,2,4,6}.IndexOf(i) == -1)
	{
		turrets[i].Kill();
	}
  else
  {
		AddChild(turrets[i]);
	}
	}
	
	// Runs only after every turret exists, because it indexes the array.
	SetTurretAvailability();
	
	beaver = new Beaver();
	this.AddChild(beaver);
	
	// A health modifier of 0.25 gives 1000 * 1.25 = 1250 dam health.
	float healthMultiplier = 1f + BoostModel.CombinedModifier("health");
	damHealth = new HealthBar(1000f * healthMultiplier);
	damHealth.scale = .4f;
	damHealth.x = -Futile.screen.widescreenHalfWidth/2;
	damHealth.y = Futile.screen.widescreenHalfHeight - 25;
	beaver.healTurret +=RepairTurret;
	this.AddChild(damHealth);
	
	walletSprite = new FLabel("woodbadge","$100");
	walletSprite.x = 0.75f * Futile.screen.widescreenHalfWidth;
	walletSprite.y = Futile.screen.widescreenHalfHeight - 25;
	walletSprite.color = Color.black;
	AddChild(walletSprite);
	wallet = 100;


	damHull = new Rect(-Futile.screen.widescreenHalfWidth, -Futile.screen.widescreenHalfHeight,
		Futile.screen.widescreenWidth, 
		Futile.screen.widescreenHalfHeight - 150);
}

public void SetTurretAvailability ()
{
	// Assumes at least 9 turrets; only indices 1 to 3 are made available.
	if (ChallengeModel.IsChallengeActive("turtletime"))
	{
		for (int i = 0 ; i < 9; i++)
		{
		  bool available = true;
			if (i < 1 || i > 3)
			{
				available = false;
			}
			turrets[i].SetAvailable(available);
		}
	}

	// Runs after turtletime and overrides it. A slot is available if it or a wrapping neighbour
	// has a gun, or it is index 2 when no gun exists. With 9 slots and a gun only at 0, slots 8, 0
	// and 1 open, since (8+10)%9 = 0.
	if (ChallengeModel.IsChallengeActive("buildoutb4buildup"))
	{
		foreach (Turret turret in turrets)
		{
			turret.SetAvailable(false);
		}

		bool hadGun = false;
		foreach (Turret turret in turrets)
		{
			hadGun |= turret.HasGun();
		}

		for (int i = 0; i < turrets.Length; i++)
		{
			if (
				(!hadGun && i == 2)
				|| (turrets[(i+(turrets.Length - 1)) % turrets.Length].HasGun()
				|| (turrets[(i + turrets.Length) % turrets.Length].HasGun()
				|| (turrets[(i+(turrets.Length + 1)) % turrets.Length].HasGun())) 
				))
			{
				turrets[i].SetAvailable(true);
			}
		}
	}
}
	
public void Update(float dt)
{
  if (damHealth.IsAlive())
  {
    tread.Update();
    bool filled = true;
    for(int i = 0; i < turrets.Length; i++)
    {
      turrets[i].Update(dt);
      // When the tread moves, every living gun gets its move cooldown reset.
      if (tread.didMove && turrets[i].HasGun() && turrets[i].gun.IsAlive())
      {
          turrets[i].gun.ResetMoveCooldown();
      }
      if (!turrets[i].HasGun())
      {
        filled = false;
      }
    } //for

    if (OnAllSlotsFilled != null)
    {
      OnAllSlotsFilled(filled);
    }

    // The beaver is retargeted after tread movement because turret positions shift.
    if (beaver.NeedsNewDestination() || tread.didMove)
    {
      int idx = -1;
      float minHealth = TURRET_HEALTH_CEILING;
      for(int i=0; i < turrets.Length; i++)
      {
        // Only slots at tread index below 5 are considered. Because the comparison is strict, the
        // lower i wins a tie. If no slot qualifies, the beaver keeps its old destination.
        if(turrets[i].NeedsRepairs() && tread.GetTurretIndex(i) < 5)
        {
          if (turrets[i].GetVisibleHealth() < minHealth)
          {
            minHealth = turrets[i].GetVisibleHealth();
            idx = i;
          }
        }
      }
      if (idx != -1)
      {
        beaver.SetDestination(tread.GetTurretPosition(idx), tread.GetTurretIndex(idx));
      }
    }

    beaver.Update();
  } //if alive
}

//Checks turrets for gun readiness and fires based on that
public void FireWhenReady(Wave wave, List<Bullet> bullets, Boss boss = null)
{

  for(int i = 0; i < turrets.Length; i++)
  {
    // Only index below 5 with a living, active gun may fire.
    if (turrets[i].GetIndex() >= 5)
    {
      continue;
    }

    if (!turrets[i].HasGun())
    {
	  continue;
	}

    if (!turrets[i].gun.IsAlive())
    {
	  continue;
    }

    if (!turrets[i].gun.IsActive())
    {
	  continue;
    }


    List<Bullet> newBullets = turrets[i].FireAtTargets(wave.creeps, boss);
    if (newBullets != null)
	{
      foreach (Bullet bullet in newBullets)
	  {
		// Each GunBullet gets the penetrate boost before joining the shared list.
		float penetrationMod = BoostModel.CombinedModifier("penetrate");
		if (bullet is GunBullet)
		{
		  (bullet as GunBullet).AddPenetration(penetrationMod);
        }
      }

      bullets.AddRange(newBullets); //by returning null in GunTypes, no bullets should be added
    }
  }//foreach turret
} //FireWhenReady

public bool RepairTurret(int healing, Vector2 pos)
{
  // The turret is found from the beaver's position through the tread, and the result is whether
  // the repair succeeded.
  return turrets[tread.GetTurretIndexAtPosition(pos)].AttemptRepairs(healing);
}

//checks all turrets for dragging gun
public void HandleTouch(FTouch t)
{
  tread.HandleTouch(t);
  // Touch follows the same neighbour rule as availability, but with no guns anywhere every turret
  // gets the touch.
  if (!ChallengeModel.IsChallengeActive("buildoutb4buildup"))
  {
		foreach(Turret turret in turrets)
	  {
		turret.HandleTouch(t);
	  }
  }
  else
  {
		bool hadGun = false;
		foreach (Turret turret in turrets)
		{
			hadGun |= turret.HasGun();
		}

		for (int i = 0; i < turrets.Length; i++)
		{
			if (!hadGun || (
					(turrets[(i+(turrets.Length - 1)) % turrets.Length].HasGun()
					|| (turrets[(i + turrets.Length) % turrets.Length].HasGun()
					|| (turrets[(i+(turrets.Length + 1)) % turrets.Length].HasGun())) 
					)
			))
			{
				turrets[i].HandleTouch(t);
			}
		}
  }
}

//check bullet against turrets
public void TakeDamage(Bullet b)
{
  // Lanes are 55 units wide; for example, x = -110 gives lane -2 and turret index 0, and x = 60
  // rounds to lane 1 and index 3.
  int target_lane = Mathf.RoundToInt(((b is CreepBullet)? b.x : b.GetCollider().center.x) / 55f);
  int turretIndex = target_lane + 2;
  bool turretHit = false;
  bool alreadyHit = false;
  bool turretValid = false;
  for(int i=0; i < 9; i++)
  {
	int tidx = tread.GetTurretIndex(i);
    if (tidx >= 5)
    {
      continue;
    }


	if (tidx == turretIndex)
	{
	  // If the slot in the bullet's lane has a working gun, the hull is spared below even when no
	  // turret reports a hit.
	  turretValid = turrets[i].IsAlive() && turrets[i].HasGun() && turrets[i].gun.IsAlive()
		&& turrets[i].gun.IsActive();

	}
    alreadyHit = turretHit;
    // Short-circuit means that once one turret is hit, later turrets' TakeDamage is not called, so
    // at most one turret takes the bullet; alreadyHit makes the decal target only that first
    // turret.
    turretHit = turretHit || turrets[i].TakeDamage(b);
	if (b is DecalBullet && turretHit && (!alreadyHit))
	{
	  (b as DecalBullet).SetDecalTarget(turrets[i].gun);
	}
  }

  // The hull is damaged only when no turret was hit and the lane's slot has no working gun.
  if (!turretHit && !turretValid)
  {
    if (b.CheckCollision(damHull))
    {
      damHealth.Damage(b.GetDamage());
      // Only make a new hit effect if this is the first time this cell has been hit (or if 
      // the anim was stopped for some reason).
      if (!hitEffects.ContainsKey(target_lane) || !hitEffects[target_lane].isPlaying)
      {
        Movie movie = AnimationManager.GetAnimationFromPool("damHit01");
        movie.y = -135f;
        movie.x = 55f*target_lane;
        AddChild(movie);
        movie.MoveToBack();
        movie.playOnceThenCache(true);
        hitEffects[target_lane] = movie;
      }
      //Bullet was handled by dam hull
      b.DestroyBullet();
    }
  }
} //TakeDamage

//returns gun nearest to position
public Gun GetGunForX(float x)
{
  // Returns the working gun whose lane x is closest; the earlier turret wins a tie, and the result
  // is null when no gun qualifies.
  Gun result = null;
  foreach(Turret turret in turrets)
  {
    if (turret.IsAlive() && turret.HasGun() && turret.gun.IsAlive() && turret.gun.IsActive())
    {
      if (result == null || Mathf.Abs(turret.gun.GetLaneX() - x) < Mathf.Abs(result.GetLaneX() - x))
      {
        result = turret.gun;
      }
    }
  }
  return result;
} //get gun for x

public void SetHealth(int value)
{
  damHealth.ChangeBaseHealth(value);
}

public bool IsAlive()
{
  return damHealth.IsAlive();
}

public int GetWallet()
{
  return wallet;
}

public void SetWallet(int value) 
{
  // No range check, so a negative wallet can be set here, unlike MoneyOrder.
  wallet = value;
  walletSprite.text = ""+wallet;
}

public void SetWalletTarget(FLabel label)
{
  // The old label is removed, and MoneyOrder(0) writes the current balance into the new label,
  // which is not added as a child.
  RemoveChild(walletSprite);
  walletSprite = label;
  MoneyOrder(0);
}

public void SetHealthBarSprite(FSprite sprite)
{
  damHealth.UseCustomHealthBar(sprite);
}

/// <summary>
/// A negative value spends, and the change is kept only if the wallet stays at or above zero; with
/// doDeduct false it only checks. With a wallet of 100 and a value of -150, it returns false and
/// the wallet is unchanged.
/// </summary>
public bool MoneyOrder(int value, bool doDeduct = true)
{
  if (doDeduct)
  {
    if (wallet + value >= 0)
    {
      wallet += value;
      walletSprite.text = ""+wallet;
      return true;
    } else
    {
      return false;
    }
  }
  else
  {
    return (wallet + value >= 0);
  }

}

public Dam Recreate()
{
  // The new Dam starts with a fresh wallet of 100 and full health.
  return new Dam(player);
}

public int GetExistingTurretIndex(int idx)
{
  // Prefers the left neighbour, wrapping, so idx 0 checks 8 first, then 1, then the first slot
  // with a gun. It returns -1 when no slot has a gun.
  if (turrets[(idx+8)%9].HasGun())
  {
    return (idx + 8)%9;
  }
  else if (turrets[(idx+1)%9].HasGun())
  {
    return (idx + 1) % 9;
  }
  else
  {
    for(int i=0; i<9; i++)
    {
      if (turrets[i].HasGun())
      {
        return i;
      }
    }
    return -1; //this shouldn't happen
  }
}

}//class
