/// <summary>
/// Describes one turret level and works out its effective price, damage, cooldown, health and
/// range. Each value starts from the stored base and adds or subtracts challenge, boost and
/// per-type player bonuses, with the gun's type lowercased as the bonus key. Range comes in two
/// forms: a grid value for display and that value scaled to pixels. The sound and animation helpers
/// pick a random entry from pipe-separated name lists, and animation handling depends on the type
/// ("CANNON", "LIGHTNING") and on level.
/// </summary>
public class GunModel : BaseModel<GunModel>
{

    public int id;
    public int level;
    public int nextTurretId;
    public int price = -1;
    public int cooldown;
    public string name;
    public string type;
    public string projectileNames;
    public string impactNames;
    public string projectileFireSounds;
    public string projectileHitSounds;
    public float range;
    public float damage;
    public float maxHealth;
    public float projectileSpeed;
    public bool fireFrame;
    
    public int armorPiercing;

    public string swfName;
    public string movieName;
    
    /// <summary>
    /// The name must hold a number after its first underscore. For example, "cannon_2" gives tier
    /// 2.
    /// </summary>
    public int tier
	{
		get
		{
			string[] tiers = name.Split('_');
			return int.Parse(tiers[1]);
		}
	}
	
    public int GetPrice()
    {
    	
    	// With "paytheprice" at 0.25, a turret-price boost of 0.1 and no player bonus, the
    	// modifier is 1.15, so price 100 becomes 115.
    	float modifier = 1.0f + ChallengeModel.ModifierFor("paytheprice");
    	modifier -= BoostModel.CombinedModifier("turretprice");
    	modifier += Player.instance.GetGunPriceBonus(type.ToLower());
    	
        return UnityEngine.Mathf.RoundToInt(modifier * price);
    }
    
    public float GetFireRate()
    {
    
    	int cooldown = GetCooldown();
    	// Divides the bonus-adjusted cooldown by 1000, so a cooldown of 1500 returns 1.5.
    	return 1.0f * cooldown / 1000.0f;
    }
    
    public int GetDamage()
    {
    	// The cast truncates. Damage 10 with a 0.25 bonus gives 12.5, which becomes 12.
    	return (int)(this.damage * (1.0f + Player.instance.GetGunDamageBonus(type.ToLower())));
    }
    
    public int GetArmorPiercing()
    {
    	return this.armorPiercing;
    }
    
    public int GetArmor(int armor)
    {
    	int armorPiercing = GetArmorPiercing();
    	
    	// Clamped at zero, so armor 5 against piercing 8 gives 0, not -3.
    	return UnityEngine.Mathf.Max(0, armor - armorPiercing);
    }

    public int GetCooldown()
    {
    	return (int)(cooldown * (1.0f + Player.instance.GetGunCooldownBonus(type.ToLower())));
    }
    
    public int GetMaxHealth()
    {
    	float modifier = 1.0f;
    	modifier += BoostModel.CombinedModifier("turrethealth");
    	modifier -= ChallengeModel.ModifierFor("houseofglass");
    	modifier += Player.instance.GetGunHealthBonus(type.ToLower());
    	
        return (int)(this.maxHealth * modifier);
    }

    public float GetDisplayRange()
    {
    	
    	// The boost is added after the multiplier rather than scaled by it. For example, range 3
    	// with modifier 0.9 and boost 0.5 gives 3.2.
    	float bonus = BoostModel.CombinedModifier("range");
    	
    	float modifier = 1.0f;
    	modifier -= ChallengeModel.ModifierFor("nearsighted");
    	modifier += Player.instance.GetGunRangeBonus(type.ToLower());
    	
    	return (range * modifier + bonus);
    }
    
    public float GetRange()
    {
    	
    	float bonus = BoostModel.CombinedModifier("range");
    	
    	float modifier = 1.0f;
    	modifier -= ChallengeModel.ModifierFor("nearsighted");
    	modifier += Player.instance.GetGunRangeBonus(type.ToLower());
    	
        // Same formula as GetDisplayRange, converted from grid units to pixels.
        return (range * modifier + bonus) * MagicNumbers.gridRangeToPixelRange;
    }
    
    public void PlayProjectileFireSound()
    {
    	if(projectileFireSounds == null || projectileFireSounds == string.Empty) return;
    	string[] sounds = projectileFireSounds.Split('|');
    	if(sounds.Length == 0) return;
    	
    	string sound = sounds[UnityEngine.Random.Range(0, sounds.Length)];
    	FSoundManager.PlaySound(sound, 0.5f);
    }
    
    public void PlayProjectileHitSound()
    {
    	if(projectileHitSounds == null || projectileHitSounds == string.Empty) return;
    	string[] sounds = projectileHitSounds.Split('|');
    	if(sounds.Length == 0) return;
    	
    	string sound = sounds[UnityEngine.Random.Range(0, sounds.Length)];
    	FSoundManager.PlaySound(sound, 0.5f);
    }
    
    public FNode GetProjectileAnimation()
    {
    	string[] names = projectileNames.Split('|');
    	if(names.Length == 0 || projectileNames == string.Empty || projectileNames == "\"\"") return new FContainer();
    	string animationName = names[UnityEngine.Random.Range(0, names.Length)];
    	// Takes the movie from GetAnimation, while the impact and creep helpers use the pool.
    	Movie movie = AnimationManager.GetAnimation(animationName);
    	
    	if(movie == null)
		{
			if(animationName != string.Empty && animationName != "\"\"" && animationName != null) UnityEngine.Debug.Log("INVALID MOVIE " + animationName + " FOR GUN " + name);
			return new FContainer();
		}
		
		// Only cannon projectiles animate. Other types are returned stopped.
		if(type == "CANNON") movie.play(true);
		else movie.stop(true);
    	return movie;

    }
    
    public FNode GetImpactAnimation()
    {
    	string[] names = impactNames.Split('|');
		if(names.Length == 0) return new FContainer();
		if(names.Length == 1 && names[0] == "\"\"") return new FContainer();
		
		Movie movie = AnimationManager.GetAnimationFromPool(names[UnityEngine.Random.Range(0, names.Length)]);
		
		// Impact scale depends on type. A cannon below level 3 gets 3, a level-3 cannon gets 2,
		// and lightning gets 0.5 only with the "_ipad" resource suffix.
		if(type == "CANNON" && level != 3) movie.scale = 3.0f;
		else if(type == "CANNON") movie.scale = 2.0f;
		else if(type == "LIGHTNING" && Futile.resourceSuffix == "_ipad") movie.scale = 0.5f;
		movie.play(true);
		return movie;
    }
}
