/*
 * Holds one creep type's stats, tags, sound lists and animation names, and turns them into
 * gameplay values and effects. After loading, OnCreationComplete reads the space-separated tag
 * string once and sets the is-flags, so those flags stay stale if tagData changes later. The sound
 * and animation fields hold pipe-separated names. Each play or get method picks one name at
 * random, so repeated calls vary. Damage scales through the "hardhitters" challenge modifier.
 */
using System.Collections.Generic;

public class CreepModel : BaseModel<CreepModel>
{

    public int id;
    public int armor;
    public int reward;
    public int attackRate;
    public int armorHealth;
    public int resistance;
    public float velocity;
    public float damage;
    public float attackRange;
    public float health;
    public string name = string.Empty;
    public string baseCreep = string.Empty;
    public string tagData = string.Empty;
    public string displayName = string.Empty;
    public string flavorText = string.Empty;
    public string description1 = string.Empty;
    public string description2 = string.Empty;
    public bool damageFrames;
    public string attackSound;
    public string hitSound;
    public string deathSound;
    public string walkCycle;
    public string idleCycle;
    public string attackCycle;
    public string projectileNames;
    public string impactNames;
    public bool isFlying;
    public bool isCharge;
    public bool isMelee;
    public bool isRanged;
    public bool isPounce;
    public bool isAmbush;
    public bool isCloud;

    public const float MAX_HEALTH = 400f;
    public const float MAX_SPEED = 80f;
    public const float MAX_RANGE = 3.25f;
    public const float MAX_DAMAGE = 150f;
    public const float MAX_RESISTANCE = 30f;
    public const float MAX_ARMOR = 200f;
    
    public float animationScale = 1f;
    

    public CreepModel()
    {
    }

	/// <summary>
	/// Shown damage for a few named creeps is a multiple of the stored value. For example, a wolf
	/// with damage 10 shows 20, and a fox or skunk shows 30.
	/// </summary>
	public float DisplayDamage
	{
		get
		{
			if(name == "wolf") return 2 * damage;
			if(name == "fox" || name == "skunk") return 3 * damage;
			return damage;
		}
	}
	
	/// <summary>
	/// Tags are read once here, so the is-flags reflect tagData only as it stood when creation
	/// completed.
	/// </summary>
	public override void OnCreationComplete()
	{
		isFlying = hasTag("flying");
		isCharge = hasTag("charge");
		isMelee = hasTag("melee");
		isRanged = hasTag("ranged");
		isPounce = hasTag("pounce");
		isAmbush = hasTag("ambush");
		isCloud = hasTag("cloud");
	}
	
	/// <summary>
	/// The match is exact and case-sensitive against tokens split on single spaces. For example,
	/// "flying melee" matches "melee" but not "Melee".
	/// </summary>
	public bool hasTag(string tag_to_test)
	{
		string[] tags = tagData.Split(' ');
		for(int i = 0; i < tags.Length; i++)
		{
			if(tags[i] == tag_to_test) return true;
		}
		
		return false;
	}
	
	public int GetDamage()
	{

		// A challenge modifier of 0.5 turns damage 10 into 1.5 * 10 = 15. Mathf.RoundToInt rounds
		// .5 to the nearest even integer.
		float modifier = 1.0f + ChallengeModel.ModifierFor("hardhitters");

		return UnityEngine.Mathf.RoundToInt(modifier * damage);
	}
	
	public void PlayAttackSound()
	{
		if(attackSound == null || attackSound == string.Empty) return;
		
		// Random.Range with ints excludes the upper bound, so each listed sound can be chosen.
		string[] sounds = attackSound.Split('|');
		if(sounds.Length == 0) return;
		
		string sound = sounds[UnityEngine.Random.Range(0, sounds.Length)];
		FSoundManager.PlaySound(sound, 0.5f);
	}

	public void PlayHitSound()
	{
		if(hitSound == null || hitSound == string.Empty) return;
		
		string[] sounds = hitSound.Split('|');
		if(sounds.Length == 0) return;
		
		string sound = sounds[UnityEngine.Random.Range(0, sounds.Length)];
		FSoundManager.PlaySound(sound, 0.5f);
	}

	public void PlayDeathSound()
	{
		if(deathSound == null || deathSound == string.Empty) return;
		
		string[] sounds = deathSound.Split('|');
		if(sounds.Length == 0) return;
		
		string sound = sounds[UnityEngine.Random.Range(0, sounds.Length)];
		FSoundManager.PlaySound(sound, 0.5f);
	}
	
	public void PlayImpactSound()
	{
		
	}
	
	/// <summary>
	/// Returns an empty FContainer when no movie is found, so callers always get a node they can
	/// add.
	/// </summary>
	public FNode GetProjectileAnimation()
	{
		string[] names = projectileNames.Split('|');
		if(names.Length == 0)
		{
			UnityEngine.Debug.Log("GUN " + name + " HAS NO PROJECTILES");
			return new FContainer();
		}
		string animationName = names[UnityEngine.Random.Range(0, names.Length)];
		Movie movie = AnimationManager.GetAnimationFromPool(animationName);
		
		if(movie == null)
		{
			// Blank entries and the literal two-quote placeholder are expected to have no movie,
			// so they fail quietly without logging.
			if(animationName != string.Empty && animationName != "\"\"" && animationName != null) UnityEngine.Debug.Log("INVALID MOVIE " + animationName + " FOR GUN " + name);
			return new FContainer();
		}
		
		movie.play(true);
		return movie;
	}
	
	public FNode GetImpactAnimation()
	{
		string[] names = impactNames.Split('|');
		
		if(names.Length == 0) return new FContainer();
		if(names.Length == 1 && names[0] == "\"\"") return new FContainer();
		
		Movie movie = AnimationManager.GetAnimationFromPool(names[UnityEngine.Random.Range(0, names.Length)]);
		
		movie.play(true);
		return movie;
	}

    /// <summary>
    /// Returns every creep stored under the inherited cache's "id" index.
    /// </summary>
    public static Dictionary<object, CreepModel>.ValueCollection GetCreepsList()
    {
        return cache["id"].Values;
    }
}
