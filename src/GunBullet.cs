using System;
using UnityEngine;
using System.Collections.Generic;

public class GunBullet : MovieBullet
{
    public Gun gun;
    public GunModel gunModel;
    protected HashSet<Creep> alreadyHit;
    /// <summary>
    /// Creation counts per model; the debug log is printed only when DEBUG_POOL is set.
    /// </summary>
    protected static Dictionary<GunModel, int> BulletCount = new Dictionary<GunModel, int>();
    /// <summary>
    /// Free bullets kept per model; a pooled bullet can only be reused by the same model.
    /// </summary>
    protected static Dictionary<GunModel, List<GunBullet>> BulletPool = new Dictionary<GunModel, List<GunBullet>>();
    private static bool DEBUG_POOL = false;

    // Velocity for moving along x and y axes.  For most non-angled bullets, this will be 0 for velocityX
    // For angled bullets, this will be dependent on the angle
    protected float _velocityX;
    protected float _velocityY;
    // Cached and calculated range value for each bullet since they all track the same way
    protected float _cachedRange;
    // Do bullets of this type damage flying targets as well?
    private bool _hitsFlying;
    // Multipler for damage bullets deal with blast radius
    private float _blastMultiplier = 1.0f;

    // Blast radius variables
    private float _blastRadius;
    private bool _hasDetonated;
    private bool _shouldDetonate;
    private int _blastTime;  // number of update cycles to live for if detonating

    // Penetration variables
    private float _penetration;
    private bool _shouldPenetrate;

    // Angling variables
    private float _distanceTraveled;
    private float _angle;
    private bool _isAngled;

    //Pooling and recycling variables
    private RXCircle _cachedCircle;

    // Used as dummy rect for blast collision checking
    private Rect _boomRect;

    public GunBullet(GunModel model)
        : base(model.GetProjectileAnimation(), model.GetDamage())
    {
        //Debugging code
        if (DEBUG_POOL) {
            if (BulletCount.ContainsKey(model)) {
                BulletCount[model]++;
            }
            else {
                BulletCount[model] = 1;
            }
            Debug.Log("GUN BULLET " + model.name + ": " + BulletCount[model]);
        }

        this.gun = null;
        this.gunModel = model;
        this.velocity = model.projectileSpeed;

        switch (model.type) 
        {
            case "BALLISTIC":
            case "CROSSBOW":
            case "SHOTGUN":
                ((Movie)movie).stop(true);
                break;
            default: 
                break; 
        }

        this._hitsFlying = true;
        this.alreadyHit = new HashSet<Creep>();
        this._cachedRange = model.GetRange();
    }

    public GunBullet(Gun gun)
        : base(gun.model.GetProjectileAnimation(), gun.model.GetDamage())
    {
        //Debugging code
        if (BulletCount.ContainsKey(gun.model)) {
            BulletCount[gun.model]++;
        }
        else {
            BulletCount[gun.model] = 1;
        }

        this.gun = gun;
        this.gunModel = gun.model;
        this.x = gun.GetLaneX();
        // Spawns 40 units above the gun's lane position.
        this.y = gun.GetLaneY() + 40;
        this.scale = Futile.resourceScale * 0.5f;
        this.velocity = gun.model.projectileSpeed;

        switch (gunModel.type) 
        {
            case "BALLISTIC":
            case "CROSSBOW":
            case "SHOTGUN":
                ((Movie)movie).stop(true);
                break;
            default: 
                break; 
        }

        this._hitsFlying = true;
        this.alreadyHit = new HashSet<Creep>();
        this._cachedRange = gun.model.GetRange();
    }

    /**
     * Properties and methods related to Pooling and Blast
     * radius for bullets.
     */
    public HashSet<Creep> AlreadyHit {
        get { return alreadyHit; }
    }

    public GunBullet SetHitsFlying (bool new_status)
    {
        this._hitsFlying = new_status;
        return this;
    }

    public GunBullet SetBlastRadius(float blast_radius)
    {
        this._blastRadius = blast_radius;
        // Arms detonation. _blastTime is 2, so the area hit happens on the update where it drops
        // to 1, and the bullet dies on the next one.
        this._shouldDetonate = true;
        this._hasDetonated = false;
        this._blastTime = 2;
        return this;
    }

    public GunBullet SetBlastDamage(float blast_multiplier)
    {
        this._blastMultiplier = blast_multiplier;
        return this;
    }

    public GunBullet AddPenetration (float chance_to_keep_going)
    {
        this._shouldPenetrate = true;
        // Calls add up, so two calls of 0.3 give a 0.6 chance to survive each hit; a total of 1 or
        // more always survives.
        this._penetration += chance_to_keep_going;
        return this;
    }

    public GunBullet SetAngle(float angle)
    {
        this._angle = angle;

        this._distanceTraveled = 0;
        this._isAngled = true;

        // Using trigonometry to break down X and Y parts of velocity
        // depending on the angle of the shot.  Angled bullets need
        // specific logic for their movement.
        this._velocityX = this.velocity * Mathf.Sin(this._angle);
        // This uses the current velocity, so SetAngle must come after any change to velocity.
        this._velocityY = this.velocity * Mathf.Cos(this._angle);

        return this;
    }

    /**
     * Static logic for retrieving bullets from pool,
     * releasing them back to the pool, and resetting
     * them to be used again.
     */
    public static GunBullet GetGunBulletFromPool(GunModel gunModel)
    {
        if (BulletPool.ContainsKey(gunModel)) {
            if (BulletPool[gunModel].Count > 0) {
                // Pop is a project extension on List; the popped bullet is reset before it is
                // returned.
                return BulletPool[gunModel].Pop().Reset(gunModel);
            }
            else {
                return new GunBullet(gunModel);
            }   
        }
        else {
            // The list is created on the first request for a model, and Release depends on it
            // existing.
            BulletPool[gunModel] = new List<GunBullet>();
            return new GunBullet(gunModel);
        }
    }

    public static GunBullet GetGunBulletFromPool(Gun gun)
    {
        // Resets by model, then again with this gun's position and damage.
        return GetGunBulletFromPool(gun.model).Reset(gun);
    }

    public static void Release(GunBullet bullet)
    {
        // Adding the same bullet twice would let two shooters take the same instance.
        BulletPool[bullet.gunModel].Add(bullet);
        bullet.CleanUp();
    }

    /**
     * Bullet logic for cleaning up, pooling, and reusing
     * pooled bullets.
     */
    public void CleanUp()
    {
        this._velocityX = 0;
        this._velocityY = 0;

        this._angle = 0;
        this._isAngled = false;
        this._distanceTraveled = 0;

        if (this.alreadyHit != null) {
            this.alreadyHit.Clear();
        }

        this._hasDetonated = false;
        this._shouldDetonate = false;
        this._blastTime = 0;

        this._penetration = 0;
        this._shouldPenetrate = false;
        
    }

    public virtual GunBullet Reset(Gun gun)
    {
        if (gun.model != this.gunModel) {
            // A pooled bullet carries its model's animation, so a different gun cannot reuse it.
            throw new FutileException("POOLING IS MESSED UP! SHOULD BE POOLING BY GUN MODEL");
        }

        this.gun = gun;
        this.x = gun.GetLaneX();
        this.y = gun.GetLaneY() + 40;
        this.damage = gun.model.GetDamage();
        return Reset(gun.model);
    }

    public GunBullet Reset(GunModel model)
    {
        if (model != this.gunModel) {
            throw new FutileException("POOLING IS MESSED UP! SHOULD BE POOLING BY GUN MODEL");
        }

        this._velocityX = 0;
        this._velocityY = 0;

        this.velocity = model.projectileSpeed;

        this.scale = Futile.resourceScale * 0.5f;
        // Detaches from the old scene position; the caller adds it again.
        if (this.container != null) { 
            this.RemoveFromContainer();
        }
        // Undoes the hidden movie left by a detonation.
        this.movie.isVisible = true;

        this._hitsFlying = true;
        this.alreadyHit.Clear();
        this._cachedRange = model.GetRange();
        // Blast and penetration settings are cleared on Release, not here, so a pooled bullet must
        // be set up again by the shooter.
        this.alive = true;

        return this;
    }

    public override void Update (float dt)
    {
        // Should this bullet explode?
        if (this._hasDetonated) {
            this._blastTime--;
            // The bullet dies one update after detonating, because _blastTime runs 2, then 1, then
            // 0.
            if (this._blastTime <= 0) {
                this.alive = false;
            }
        }

        // Bullet movement based on angle
        if (this._isAngled) {
            this.x += this._velocityX;
            this.y += this._velocityY;

            this._distanceTraveled += this.velocity;
            // Angled shots are limited by distance travelled, not by screen y.
            if (this._distanceTraveled > this._cachedRange) {
                this.alive = false;
            }
        }

        // Bullet moving without angles
        else {
            y += velocity;
            // A straight shot dies 125 units below its model range, counted as an absolute screen
            // y.
            if (y > (_cachedRange - 125))
            {
                this.alive = false;
            }
        }


    }

    public override void DestroyBullet(bool force = false)
    {
        // Blast bullets ignore force: the first call detonates and stops the shot, and it stays
        // alive until _blastTime runs out.
        if (this._shouldDetonate) {
            if (!this._hasDetonated) {
                this._hasDetonated = true;
                this.movie.isVisible = false;
                this.velocity = 0;
                this._velocityX = 0;
                this._velocityY = 0;

            }
        }
        else if (this._shouldPenetrate && !force) {
            float chanceToSurvive = RXRandom.Float();
            // Rolls again on each hit, so surviving n hits with chance p happens with probability
            // pⁿ.
            if (chanceToSurvive < this._penetration) {
                this.alive = true;
            }
            else {
                this.alive = false;
            }
        }
        else {
            this.alive = false;
        }

        FNode impact = gunModel.GetImpactAnimation();
        if (impact is Movie) {
            impact.x = x;
            impact.y = y;
            // A fresh impact animation is played each time, even on a penetration that survives.
            impact.scale *= 0.5f * Futile.resourceScale;
            if (gunModel.type == "CROSSBOW") {
                impact.y += 35;
            }
            _container.AddChild(impact);
            ((Movie)impact).playOnceThenCache(true);
        }
        gunModel.PlayProjectileHitSound();
    }

    public bool simpleDistanceCheck(float y_value) 
    {
        return this.y > y_value - 20;
    }

    public bool CollisionCheck(Creep c)
    {
        return c.GetCollider().Contains(GetPosition());
    }

    public override bool CheckCollision(Creep c)
    {
        // If the creep is a flying unit and this bullet can't hit them, simply return false
        if (c.IsFlying && !this._hitsFlying) {
            return false;
        }

        // If the bullet is actively detonating, do area damage
        if (this._blastTime == 1) {
            // Bullet calculates all blast at once, so make sure it
            // only actually blasts once per bullet
            if (alreadyHit.Contains(c)) {
                return false;
            }
            else {
                // If a creep is in range of the bullet when it blows, mark it
                // as having already been hit (so it won't be hit twice)
                // and return true because it was hit
                if (Vector2.Distance(GetPosition(), c.GetPosition()) < this._blastRadius) {
                    // Adding here makes the count that GetDamage reads, so the first creep hit
                    // takes direct damage and later ones take blast damage.
                    this.alreadyHit.Add(c);
                    return true;
                }
                else {
                    return false;
                }
            }
        }

        // If the bullet is penetrating, only return a hit if the bullet is still alive.
        // If the bullet is alive register the hit and make sure the enemy doesn't get hit
        // by this bullet the next frame.
        else if (this._shouldPenetrate) {
            // alive is checked because a failed penetration roll clears it while other creeps are
            // still being tested in the same frame.
            if (!this.alive || alreadyHit.Contains(c)) {
                return false;
            }
            else if (CollisionCheck(c)) {
                alreadyHit.Add(c);
                return true;
            }
            else {
                return false;
            }
        }

        // Normal single-hit bullet checking
        else {
            if (alreadyHit.Contains(c)) {
                return false;
            }
            else if (CollisionCheck(c)) {
                alreadyHit.Add(c);
                return true;
            }
            else {
                return false;
            }
        }
    }
    
    public override bool CheckCollision(Boss b)
    {
        // Bosses are hit by height only, so alreadyHit does not apply and every frame past the
        // line counts.
        return simpleDistanceCheck(b.GetRangeForX(x));
    }
    
    public override float GetDamage(int armor = 0)
    {
        if (this._hasDetonated) {
            if (this.alreadyHit.Count == 1) {
                // With only one creep hit, that creep takes full armour-reduced damage instead of
                // the multiplier.
                return Mathf.Max(0, damage - gunModel.GetArmor(armor));
            }
            else {
                // Blast splash ignores armour and scales base damage; a 20-damage shot at
                // multiplier 0.5 deals 10.
                return Mathf.Max(0, damage * _blastMultiplier);
            }
        }
        else {
            return Mathf.Max(0, damage - gunModel.GetArmor(armor));
        }
    }

    public override bool CheckCollision (Rect r)
    {
        if (this._hasDetonated) {
            // A square box of side 2×radius around the bullet, bigger than the circle used for
            // creeps.
            _boomRect = new Rect(x - _blastRadius, y - _blastRadius, _blastRadius * 2, _blastRadius * 2);
            if (alive && r.CheckIntersect(_boomRect)) {
                return true;
            }
            else {
                return false;
            }
        }
        else {
            return alive && r.Contains(GetPosition());
        }
    }

    public override float GetCollisionScalar (Rect r)
    {
        return 1.0f;
    }

    public override float range {
        get { return gunModel.GetRange(); }
    }

    public override bool hitsFlying {
        get { return _hitsFlying; }
    }
}
