/*
 * Turret weapons: an abstract base with six private nested kinds, which outside code obtains only
 * through create, keyed on the GunModel type string. Update takes a frame delta and drains
 * cooldownLeft at a rate set by challenge slowdown and berserk time. It also swaps between the
 * mounted gun and its icon by turret slot and applies termite damage. FireIfAble then needs an
 * expired cooldown and a creep or boss within range, and returns a bullet list or null. Subclasses
 * override it, the range checks and barrelOffset to shape their shots. A static per-type count
 * rises in the constructor, falls in Die and is cleared by ResetGuns.
 */
using System.Collections.Generic;
using System;
using UnityEngine;


public abstract class Gun : FContainer
{
    /// <summary>
    /// Seconds; ResetMoveCooldown raises cooldownLeft to at least this many seconds.
    /// </summary>
    public const float MOVE_COOLDOWN = 0.35f;

    public delegate void OnGunUpgradedHandler(int level);
    /// <summary>
    /// Raised by Upgrade with the new model level, and only when a next model exists; it is checked
    /// for null because no subscriber is required.
    /// </summary>
    public static OnGunUpgradedHandler OnGunUpgraded;

    #region animation stuff
    protected FSprite gunSprite;
    protected FSprite gunIcon;
    protected GunAnimation gunAnimation;
    /// <summary>
    /// Owning turret: its x sets the lane, its rotation whether the gun is active, and its index
    /// whether the gun or the icon is shown. It also supplies the health-bar sprites and the icon
    /// scale.
    /// </summary>
    private Turret turret;
    #endregion

    protected HealthBar gunHealth;
    private bool alive;


    public GunModel model;
    protected Player player;

    /// <summary>
    /// Seconds until the next shot; CanFire is true once it reaches zero or below. Update drains
    /// it, while ResetCooldown, ResetMoveCooldown and Stun raise it, and Flame also times its
    /// stream from it.
    /// </summary>
    private float cooldownLeft;
    /// <summary>
    /// Seconds of berserk left; while positive, berserkBonus speeds up the cooldown drain in
    /// Update.
    /// </summary>
    private float berserkLeft;
    /// <summary>
    /// Set when a gun whose model has fireFrame has started its fire animation but not yet released
    /// its bullet; cleared when the bullet is released.
    /// </summary>
    protected bool isFiring = false;

    private bool shouldShowDebug = false;
    private FSprite[] debugRangeMarkers;
    private FSprite primaryRangeMarker;
    private FSprite meleeMarker;
    private float markerRange = 1.0f;

    /// <summary>
    /// Private, so only the nested subclasses can derive from Gun; they run this before their own
    /// bodies add the icon sprite.
    /// </summary>
    private Gun(GunModel model, Turret turret, Player player)
    {
        this.model = model;
        this.turret = turret;
        this.player = player;
        gunAnimation = new GunAnimation(this, model);
        alive = true;
        // A fresh gun waits 0.1 s of drained cooldown time before its first shot.
        cooldownLeft = 0.1f;


        // The health bar starts full at the model's maximum and is then reskinned with the
        // turret's own health sprites, which replace the default bar.
        gunHealth = new HealthBar(model.GetMaxHealth());
        gunHealth.scale = .1f;
        gunHealth.y -= 20;
        gunHealth.UseCustomHealthBar(turret.GetHealthSprite(), turret.GetHealthBackground());
        AddChild(gunHealth);

        // Under this challenge, upgrading keeps the damage already taken instead of refilling
        // health; see HealthBar.ChangeBaseHealth.
        if (ChallengeModel.IsChallengeActive("rustychains"))
            gunHealth.healOnBaseChange = false;

        // Counted here for every kind, since every subclass chains to this constructor; Die takes
        // the count back down.
        if (currentGunCounts.ContainsKey(model.type))
            currentGunCounts[model.type] ++;
        else
            currentGunCounts[model.type] = 1;

        if (shouldShowDebug) {
            showDebugSprites();
        }

        // The pooled repair effect plays once over the new gun; Upgrade plays it again.
        Movie repairAnimation = AnimationManager.GetAnimationFromPool("turretRepair");
        repairAnimation.y = -20;
        AddChild(repairAnimation);
        repairAnimation.playOnceThenCache(true);
    }

    /// <summary>
    /// Live guns per model type string; a type absent from the map has a count of zero.
    /// </summary>
    private static Dictionary<string, int> currentGunCounts = new Dictionary<string, int>();

    public static void LoadGunsFromData(string file)
    {
        BaseModel<GunModel>.LoadFromData(file);
    }

    public static void ResetGuns()
    {
        currentGunCounts.Clear();
    }

    public void StopAnimations()
    {
        gunAnimation.movie.onStop += TraceStopped;
        gunAnimation.movie.stop(true);
    }

    public void TraceStopped(Movie movie, int frame)
    {
    }

    /// <summary>
    /// Builds a sprite name from type and level, e.g. ("CANNON", 2) gives "Cannon_2@2x"; unknown
    /// types give an empty string.
    /// </summary>
    public static string SpriteNameFromGunType(string gun_type, int level = 1)
    {
        switch (gun_type)
        {
            case "CANNON":
                    return "Cannon_" + level + "@2x";
            case "CROSSBOW":
                    return "Crossbow_" + level + "@2x";
            case "FLAME":
                    return "Flames_" + level + "@2x";
            case "LIGHTNING":
                    return "Laser_" + level + "@2x";
            case "BALLISTIC":
                    return "Gun_" + level + "@2x";
            case "SHOTGUN":
                    return "Spread_" + level + "@2x";
            default:
                    return string.Empty;
        }
    }

    /// <summary>
    /// The upgrade sound plays before the type is checked, so it also plays when an unknown type
    /// makes this return null.
    /// </summary>
    public static Gun create(GunModel model, Turret turr, Player player)
    {
        FSoundManager.PlaySound("weapon_upgrade");

        switch (model.type)
        {
            case "CANNON":
                return new Cannon(model, turr, player);
            case "CROSSBOW":
                return new Crossbow(model, turr, player);
            case "FLAME":
                return new Flame(model, turr, player);
            case "LIGHTNING":
                return new Laser(model, turr, player);
            case "BALLISTIC":
                return new Pellet(model, turr, player);
            case "SHOTGUN":
                return new Shotgun(model, turr, player);
            default:
                return null;
        }
    }

    /// <summary>
    /// How many guns of this type are currently counted, or 0 for a type not built since the last
    /// ResetGuns.
    /// </summary>
    public static int GetGunCount(string gun_type) {
        if (currentGunCounts.ContainsKey(gun_type))
            return currentGunCounts[gun_type];
        else
            return 0;
    }

    /// <summary>
    /// Splash shots that cannot target flying enemies.
    /// </summary>
    private class Cannon : Gun
    {
        public Cannon(GunModel model, Turret turr, Player player) : base(model, turr, player)
        {
            gunIcon = new FSprite("dam_cannon_lvl" + model.level);
            turret.AddChild(gunIcon);
            gunIcon.scale = turret.addButton.scale;
        }

        public override List<Bullet> FireIfAble(List<Creep> creeps, Boss boss)
        {
            // An empty list, from a fireFrame shot that has only started, is turned into null here
            // as well, so callers see no bullets until it is released.
            List<Bullet> bullets = base.FireIfAble(creeps, boss);
            if (bullets == null || bullets.Count == 0)
                return null;

            // Blast radius grows with the ultimate bonus: a bonus of 0.5 gives 90 * 1.5 = 135, and
            // with no bonus it is 90.
            float scaling_factor = 1 + Player.instance.GetGunUltimateBonus(model.type);
            float radius = 45 * 2 * scaling_factor;
            foreach (Bullet bullet in bullets){
                ((GunBullet)bullet).SetBlastRadius(radius).SetBlastDamage(0.75f).SetHitsFlying(false);
            }

            return bullets;
        }
        /// <summary>
        /// Makes both CheckCreepRange and CheckBossRangeForX reject flying targets, so flying
        /// targets never count toward being in range.
        /// </summary>
        public override bool HitsFlying(){
            return false;
        }
    }

    /// <summary>
    /// Piercing shots: each bullet gains extra penetration from the ultimate bonus.
    /// </summary>
    private class Crossbow : Gun
    {
        public Layer projectileLayer;
        public Crossbow(GunModel model, Turret turr, Player player) : base(model, turr, player)
        {
            gunIcon = new FSprite("dam_crossbow_lvl" + model.level);
            turret.AddChild(gunIcon);
            gunIcon.scale = turret.addButton.scale;
        }

        public override List<Bullet> FireIfAble(List<Creep> creeps, Boss boss)
        {
            List<Bullet> bullets = base.FireIfAble(creeps, boss);
            if (bullets == null || bullets.Count == 0)
                return null;
            
            // Looked up after each shot, since Upgrade rebuilds the movie and its layers, and then
            // hidden.
            projectileLayer = gunAnimation.fireLayer.GetLayerByName("Projectile", false);
            projectileLayer.isVisible = false;

            float fireScaling = player.GetGunUltimateBonus(model.type);
            // Each pooled bullet is moved 30 units on y and gains penetration equal to the
            // ultimate bonus.
            foreach (Bullet bullet in bullets)
            {
                bullet.y -= 30;
                ((GunBullet)bullet).AddPenetration(fireScaling);
            }

            return bullets;
        }
    }

    /// <summary>
    /// Fires a FlameStream that lives for a blast window and then enters a normal cooldown; the
    /// movie runs once per blast and goes back to an idle pilot flame.
    /// </summary>
    private class Flame : Gun
    {
        private Layer flameLayer;

        /// <summary>
        /// True from firing until the blast window ends in Update, or until Die; while it is true,
        /// FireIfAble returns null.
        /// </summary>
        private bool isOnFire;
        private FlameStream flameStream;

        public Flame(GunModel model, Turret turr, Player player) : base(model, turr, player)
        {
            gunIcon = new FSprite("dam_flame_lvl" + model.level);
            turret.AddChild(gunIcon);
            gunIcon.scale = turret.addButton.scale;

            configureAnimation();
            DontFire();
        }

        /// <summary>
        /// When the movie reaches its last frame, the full animation is parked on frame 0 with only
        /// the pilot flame looping.
        /// </summary>
        void onLabelPassed(Movie movie, string label)
        {
            if (label == "movie.last_frame")
            {
                DontFire();
            }
        }

        /// <summary>
        /// The cooldown covers the blast plus the normal pause: a 2000 ms model cooldown and a 0.8
        /// s blast give 2.8 s.
        /// </summary>
        public override void ResetCooldown()
        {
            cooldownLeft = model.GetCooldown() / 1000.0f + GetBlastDuration();
        }

        /// <summary>
        /// 80% of the movie's running time in seconds: 30 frames at 30 fps give 0.8 s.
        /// </summary>
        public override float GetBlastDuration()
        {
            return .8f * gunAnimation.movie.numFrames / gunAnimation.movie.frameRate;
        }

        /// <summary>
        /// Removing before adding keeps exactly one subscription, even though this runs from the
        /// constructor, Update and Upgrade. Upgrade's rebuilt movie needs the handler attached
        /// again.
        /// </summary>
        public override void configureAnimation()
        {
            gunAnimation.movie.labelPassed -= onLabelPassed;
            gunAnimation.movie.labelPassed += onLabelPassed;
        }

        /// <summary>
        /// base.Upgrade rebuilds the movie, and DontFire then puts it in the idle pilot-flame
        /// state.
        /// </summary>
        public override void Upgrade()
        {
            base.Upgrade();
            DontFire();
        }

        public override List<Bullet> FireIfAble(List<Creep> creeps, Boss boss)
        {
            if (isOnFire)
                return null;

            if (!CanFire())
                return null;

            // Unlike the base, every creep is tested with no early exit; the outcome is the same.
            bool canHit = false;
            if (creeps != null)
            {
                foreach (Creep creep in creeps)
                {
                    if (CheckRange(creep, null))
                    {
                        canHit = true;
                    }
                }
            }

            if (CheckRange(null, boss))
            {
                canHit = true;
            }

            if (!canHit)
                return null;

            // Starts the movie, sets the combined cooldown that Update uses to time the blast, and
            // marks the stream active.
            DoFire();
            ResetCooldown();

            isOnFire = true;

            model.PlayProjectileFireSound();

            List<Bullet> bullets = new List<Bullet>();
            // Kept so Update and Die can end the stream by clearing its alive flag.
            flameStream = new FlameStream(this);
            bullets.Add(flameStream);

            return bullets;
        }

        private void DoFire()
        {
            gunAnimation.movie.goTo(0, true);
            gunAnimation.movie.play(true);
        }

        /// <summary>
        /// Rewinds and stops the main movie, then loops the Pilot_flame sub-movie so an idle flame
        /// still plays.
        /// </summary>
        private void DontFire()
        {
            gunAnimation.movie.goTo(0, true);
            gunAnimation.movie.stop(true);
            gunAnimation.movie.GetLayerByName("Pilot_flame", true).GetLayerAsMovie().loop(true);
            gunAnimation.movie.GetLayerByName("Pilot_flame", true).GetLayerAsMovie().play(true);
        }

        private float GetMaxScaleY()
        {
            return model.GetRange() / 250f * Futile.resourceScale; //hardcoded
        }

        private float ScaleXRatio()
        {
            if (model.tier == 1)
                return .6f;
            if (model.tier == 2)
                return .8f;
            return 1;
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            if (!isOnFire)
                return;

            // The blast is over once cooldownLeft falls back to the plain cooldown. With 2.8 s set
            // at firing and a 2.0 s cooldown, this happens after 0.8 s of drained time, leaving
            // 2.0 s before the next shot.
            float flame_duration = model.GetCooldown() / 1000.0f;

            if (cooldownLeft <= flame_duration)
            {
                configureAnimation();
                flameStream.alive = false;
                isOnFire = false;
            }
        }

        /// <summary>
        /// Ends any live stream before the shared teardown in base.Die.
        /// </summary>
        public override void Die()
        {
            if (flameStream != null)
                flameStream.alive = false;
            isOnFire = false;
            base.Die();
        }
    }

    /// <summary>
    /// Instant beam shot: it ignores the model's fireFrame delay and returns a single LaserBeam.
    /// </summary>
    private class Laser : Gun
    {
        public Layer laserLayer;
        public Laser(GunModel model, Turret turr, Player player) : base(model, turr, player)
        {
            gunIcon = new FSprite("dam_uvRay_lvl" + model.level);
            turret.AddChild(gunIcon);
            gunIcon.scale = turret.addButton.scale;
        }
        public override List<Bullet> FireIfAble(List<Creep> creeps, Boss boss)
        {
            if (!CanFire())
                return null;

            bool canHit = false;
            if (creeps != null)
            {
                foreach (Creep creep in creeps)
                {
                    if (CheckRange(creep, null))
                    {
                        canHit = true;
                    }
                }
            }

            if (CheckRange(null, boss))
            {
                canHit = true;
            }

            if (!canHit)
                return null;

            gunAnimation.Fire();
            laserLayer = gunAnimation.fireLayer.GetLayerByName("Projectile", false);
            laserLayer.scaleY = 250;

            ResetCooldown();
                        
            model.PlayProjectileFireSound();

            List<Bullet> bullets = new List<Bullet>();
            bullets.Add(new LaserBeam(this));
            return bullets;
        }
    }

    /// <summary>
    /// Single-bullet gun that may add a second bullet from the ultimate bonus.
    /// </summary>
    private class Pellet : Gun
    {
        public Pellet(GunModel model, Turret turr, Player player) : base(model, turr, player)
        {
            gunIcon = new FSprite("dam_pellet_lvl" + model.level);
            turret.AddChild(gunIcon);
            gunIcon.scale = turret.addButton.scale;
        }

        public override float barrelOffset {
            get { return MagicNumbers.gridRangeToPixelRange / 2f + 5; }
        }

        public override List<Bullet> FireIfAble(List<Creep> creeps, Boss boss)
        {
            var bullets = base.FireIfAble(creeps, boss);
            if (bullets == null || bullets.Count == 0)
                return null;

            // The bonus acts as a probability: 0.25 gives about a one-in-four chance of a second
            // pooled bullet, and the first bullet is then moved 20 units on y.
            if (UnityEngine.Random.value < player.GetGunUltimateBonus(model.type))
            {
                bullets[0].y += 20;
                bullets.Add(GunBullet.GetGunBulletFromPool(this));
            }

            return bullets;
        }
    }

    /// <summary>
    /// Fires a fan of bullets and can hit creeps in the neighbouring lanes within its cone.
    /// </summary>
    private class Shotgun : Gun
    {
        /// <summary>
        /// Full cone width in radians, since CheckCreepRange converts its half with Rad2Deg; the
        /// bullets are spread across it.
        /// </summary>
        const float CONE_SPREAD = 0.8726647f;
        public Shotgun(GunModel model, Turret turr, Player player) : base(model, turr, player)
        {
            gunIcon = new FSprite("dam_shotgun_lvl" + model.level);
            turret.AddChild(gunIcon);
            gunIcon.scale = turret.addButton.scale;
        }

        /// <summary>
        /// 10 units less than the base offset, which every range check subtracts.
        /// </summary>
        public override float barrelOffset {
            get { return MagicNumbers.gridRangeToPixelRange / 2f - 5; }
        }

        public override List<Bullet> FireIfAble(List<Creep> creeps, Boss boss)
        {
            if (!CanFire())
                return null;

            bool canHit = false;
            if (creeps != null)
            {
                foreach (Creep creep in creeps)
                {
                    if (CheckRange(creep, null))
                    {
                        canHit = true;
                    }
                }
            }

            // A boss counts if it is within the shotgun's edge-lane reach or passes the normal
            // lane check.
            if (CheckBossShotgunRange(boss) || CheckRange(null, boss))
            {
                canHit = true;
            }

            if (!canHit)
                return null;

            gunAnimation.Fire();
            ResetCooldown();

            model.PlayProjectileFireSound();

            List<Bullet> bullets = new List<Bullet>();

            // Eight bullets plus the ultimate bonus truncated to an int: a bonus of 1.7 gives 9.
            int bulletCount = 8 + (int)player.GetGunUltimateBonus(model.type);

            for (int i = 0; i < bulletCount; i++)
            {
                // Each bullet takes the centre of one of bulletCount equal slices of the cone.
                // With 8 bullets and spread S, bullet 0 sits at -7S/16 and bullet 7 at +7S/16,
                // symmetric about zero.
                float dtheta = (i * CONE_SPREAD) / bulletCount;
                float angleOffset = dtheta - CONE_SPREAD / 2f + CONE_SPREAD/bulletCount/2f;

                bullets.Add(GunBullet.GetGunBulletFromPool(this)
                		.SetAngle(angleOffset)
                		);
            }

            return bullets;
        }

        public override bool HitsAdjacent() {
            return true;
        }

        /// <summary>
        /// Same-lane creeps use the base vertical test. Creeps in other lanes must be within
        /// straight-line range of the barrel and inside the cone's half-angle from straight up (0,
        /// 1).
        /// </summary>
        public override bool CheckCreepRange(Creep creep) {
            if (creep == null) {
                return false;
            }
            if (creep.GetLane() == turret.GetIndex()) {
                return base.CheckCreepRange(creep);
            } else {
                //target adjacent lanes with offset
                Vector2 barrel_location = new Vector2(GetLaneX(),
                    GetLaneY() + barrelOffset);
                if (Vector2.Distance(barrel_location, creep.GetPosition()) >= model.GetRange()) {
                    return false;
                }
                //second condition is to ensure it's within the cone spread of the center line
                return Vector2.Angle(creep.GetPosition() - barrel_location, new Vector2(0, 1)) < (CONE_SPREAD / 2f * Mathf.Rad2Deg);
            }
        }

        /// <summary>
        /// Only guns in the outermost lanes, -2 and 2, check the boss at the next lane inward;
        /// other lanes return false here and rely on CheckRange.
        /// </summary>
        bool CheckBossShotgunRange(Boss boss) {
            if (boss == null) {
                return false;
            }
            if (GetLane() == -2) {
                return CheckBossRangeForX(boss, XForLane(-1));
            }
            if (GetLane() == 2) {
                return CheckBossRangeForX(boss, XForLane(1));
            }
            return false;
        }
    }

    /// <summary>
    /// Distance above the gun's y that every range check subtracts: half of gridRangeToPixelRange
    /// plus 5.
    /// </summary>
    public virtual float barrelOffset {
        get { return MagicNumbers.gridRangeToPixelRange / 2f + 5; }
    }

    private void showDebugSprites() {
        if (!shouldShowDebug) {
            return;
        }
        if (primaryRangeMarker == null) {
            primaryRangeMarker = new FSprite("turret1_hp_bkg");
            primaryRangeMarker.anchorY = 0;
            AddChild(primaryRangeMarker);
            primaryRangeMarker.alpha = 0.5f;
            primaryRangeMarker.y += barrelOffset;
            debugRangeMarkers = new FSprite[7];
            for (int i = 0; i < 7; i++) {
                debugRangeMarkers[i] = new FSprite("turret1_hp_bkg");
                debugRangeMarkers[i].alpha = 0.5f;
                debugRangeMarkers[i].y += barrelOffset ;
                debugRangeMarkers[i].MoveToBack();
                debugRangeMarkers[i].color = RXUtils.GetColorFromHex("00ff00");
                AddChild(debugRangeMarkers[i]);
            }
            meleeMarker = new FSprite("turret1_hp_bkg");
            meleeMarker.color = RXUtils.GetColorFromHex("0000ff");
            meleeMarker.width = 10;
            meleeMarker.height = 10;
            meleeMarker.isVisible = false;
            AddChild(meleeMarker);
            primaryRangeMarker.MoveToBack();
        }
        primaryRangeMarker.width = 55;
        primaryRangeMarker.height = model.GetRange() * markerRange;
        int j = 0;
        foreach (FSprite marker in debugRangeMarkers) {
            j++;
            marker.width = 55;
            marker.height = 5;
            marker.y = j * MagicNumbers.gridRangeToPixelRange * markerRange + barrelOffset;
        }
    }

    /// <summary>
    /// Durations add up, so repeated grants extend berserk rather than resetting it.
    /// </summary>
    public void AddBerserkTime(float how_long)
    {
        berserkLeft += how_long;
        Debug.Log("berserkLeft = " + berserkLeft);
    }

    /// <summary>
    /// Subtracted from the drain divisor in Update while any berserk time remains.
    /// </summary>
    public float berserkBonus
    {
        get { return berserkLeft > 0 ? 0.5f : 0f; }
    }

    /// <summary>
    /// Returns false once health reaches zero or below, after logging the break and running Die;
    /// otherwise returns true.
    /// </summary>
    public bool TakeDamage(float damage)
    {
        if (!gunHealth.Damage(damage))
        {
            PlaygroundSDK.LogEvent(LevelScreen.gameplayEventType, "turret_break", LevelScreen.currentLevelScreen.model.name, "turret_name:" + model.name, "turret_level:" + model.level);
            Die();
            return false;
        }
        return true;
    }

    /// <summary>
    /// Never shortens a longer pending cooldown: 1.2 s left stays 1.2 s, while 0.1 s becomes 0.35
    /// s.
    /// </summary>
    public virtual void ResetMoveCooldown()
    {
        cooldownLeft = Mathf.Max(MOVE_COOLDOWN, cooldownLeft);
    }

    /// <summary>
    /// The model cooldown is in milliseconds: 1500 gives 1.5 s.
    /// </summary>
    public virtual void ResetCooldown()
    {
        cooldownLeft = model.GetCooldown() / 1000f;
    }

    public virtual float GetBlastDuration()
    {
        return 0;
    }

    /// <summary>
    /// Default shot: returns null when cooling down or when nothing is in range. It returns an
    /// empty list when a fireFrame shot has only started, otherwise one pooled bullet.
    /// </summary>
    public virtual List<Bullet> FireIfAble(List<Creep> creeps, Boss boss)
    {
        var bullets = new List<Bullet>();

        // Checked before CanFire because ResetCooldown already ran when the animation began. The
        // held bullet is released once the fire layer reaches its fire label, whatever the
        // cooldown.
        if (isFiring) {
            int fire_frame = gunAnimation.fireLayer.getFrameForLabel("fire");
            if (gunAnimation.fireLayer.frame >= fire_frame) {
                isFiring = false;
                bullets.Add(GunBullet.GetGunBulletFromPool(this));
                model.PlayProjectileFireSound();
                return bullets;
            }
        }

        if (!CanFire())
            return null;

        bool canHit = false;
        if (creeps != null)
        {
            foreach (Creep creep in creeps)
            {
                if (CheckRange(creep, null))
                {
                    canHit = true;
                    // One in-range creep is enough.
                    break;
                }
            }
        }

        if (CheckRange(null, boss))
        {
            canHit = true;
        }

        if (!canHit)
            return null;

        gunAnimation.Fire();
        ResetCooldown();

        // With fireFrame, the bullet waits for the animation's fire label on later calls;
        // otherwise it is released now.
        if (model.fireFrame) {
            isFiring = true;
        } else {
            bullets.Add(GunBullet.GetGunBulletFromPool(this));
            model.PlayProjectileFireSound();
        }

        return bullets;
    }

    /// <summary>
    /// A gun counts as active only while its turret is unrotated.
    /// </summary>
    public bool IsActive()
    {
        return turret.rotation == 0;
    }

    public bool NeedsRepairs()
    {
        return gunHealth.NeedsRepairs();
    }

    /// <summary>
    /// Lane from turret x in 55-unit steps, clamped to -2..2: x = 100 gives round(1.82) = 2, and x
    /// = -30 gives -1.
    /// </summary>
    public int GetLane()
    {
        return UnityEngine.Mathf.Clamp(UnityEngine.Mathf.RoundToInt(turret.x / 55.0f), -2, 2);
    }

    /// <summary>
    /// An inactive gun reports -10000, far from any lane, instead of its lane x.
    /// </summary>
    public float GetLaneX()
    {
        return IsActive() ? 55 * GetLane() : -10000;
    }

    /// <summary>
    /// Unlike GetLaneX, there is no clamp and no active check: lane 1 gives 55.
    /// </summary>
    public float XForLane(int lane) {
        return 55 * lane;
    }

    public float GetLaneY()
    {
        return IsActive() ? turret.y : -10000;
    }

    public virtual bool HitsFlying()
    {
        return true;
    }

    public virtual bool HitsAdjacent()
    {
        return false;
    }

	public virtual void Update(float dt)
    {
        gunAnimation.Update(dt);
        // Slots 0 to 4 show the mounted gun; any other index hides it and shows the icon instead.
        if (turret.GetIndex() >= 0 && turret.GetIndex() < 5)
        {
            gunIcon.isVisible = false;

            this.isVisible = true;
        }
        else
        {
            gunIcon.isVisible = true;

            this.isVisible = false;
        }

        // The health bar follows whichever of the gun or icon is visible and is kept above them.
        gunHealth.MoveAssetsToFront(gunIcon.isVisible ? turret.healthPositionHidden : turret.healthPosition);

        // The cooldown drains at dt divided by this value. No challenge and no berserk give 1.
        // Berserk gives 0.5, draining twice as fast. A slowloadtimes modifier of 0.5 gives 1.5,
        // draining at two thirds speed.
        float slow_modifier = 1f + ChallengeModel.ModifierFor("slowloadtimes") - berserkBonus;
        cooldownLeft -= dt / slow_modifier;
        if (berserkLeft > 0) {
            berserkLeft -= dt;
        }
        // Termite damage goes through TakeDamage, so a gun it kills is routed through Die().
        TakeDamage(ChallengeModel.ModifierFor("termites") * Time.deltaTime);
	}

    public virtual bool IsAlive()
    {
        return alive;
    }
        
    /// <summary>
    /// Teardown: lowers the type count, empties health, removes the icon, marks the gun dead and
    /// plays a destroy effect at the turret's position on the level effects layer.
    /// </summary>
    public virtual void Die()
    {
        FSoundManager.PlaySound("weapon_destroyed");

        currentGunCounts[model.type]--;
        // Damaging by the remaining health leaves the bar at exactly zero.
        gunHealth.Damage(gunHealth.GetHealth());
        if (gunIcon != null && gunIcon.container != null)
        {
            gunIcon.container.RemoveChild(gunIcon);  
        }
        gunIcon = null;
        alive = false;

        Movie destroyAnimation = AnimationManager.GetAnimationFromPool("turretDestroy");
        Vector2 turretPosition = turret.GetPosition();
        LevelScreen.currentLevelScreen.effectsLayer.AddChild(destroyAnimation);
        destroyAnimation.SetPosition(turretPosition);
        destroyAnimation.playOnceThenCache(true);
    }

    public virtual void configureAnimation()
    {
    }

    /// <summary>
    /// Does nothing at the last level, where nextTurretId is -1. Otherwise it moves to the next
    /// model and rebuilds health, animation and icon for it.
    /// </summary>
    public virtual void Upgrade()
    {
        if (model.nextTurretId != -1)
        {
            model = BaseModel<GunModel>.Find(model.nextTurretId);
            // Health follows the new maximum; whether it refills depends on healOnBaseChange.
            gunHealth.ChangeBaseHealth(model.GetMaxHealth());

            RemoveChild(gunSprite);
            
			// initialize swaps in the new model's movie, so configureAnimation must run after it
			// to hook the new movie. The health bar is then brought in front of it.
			gunAnimation.initialize(this, model, model.level);
            configureAnimation();
            gunHealth.MoveToFront();

            showDebugSprites();

            Movie repairAnimation = AnimationManager.GetAnimationFromPool("turretRepair");
            repairAnimation.y = -20;
            AddChild(repairAnimation);
            repairAnimation.playOnceThenCache(true);

            FSprite newGunIcon = null;

            if (this is Cannon)
                newGunIcon = new FSprite("dam_cannon_lvl" + model.level);
            else if (this is Crossbow)
                newGunIcon = new FSprite("dam_crossbow_lvl" + model.level);
            else if (this is Flame)
                newGunIcon = new FSprite("dam_flame_lvl" + model.level);
            else if (this is Laser)
                newGunIcon = new FSprite("dam_uvRay_lvl" + model.level);
            else if (this is Pellet)
                newGunIcon = new FSprite("dam_pellet_lvl" + model.level);
            else if (this is Shotgun)
                newGunIcon = new FSprite("dam_shotgun_lvl" + model.level);

            // The new icon takes the old one's position, container and visibility before the old
            // one is removed.
            newGunIcon.SetPosition(gunIcon.GetPosition());
            gunIcon.container.AddChild(newGunIcon);
            newGunIcon.isVisible = gunIcon.isVisible;
            gunIcon.RemoveFromContainer();
            gunIcon = newGunIcon;
            gunIcon.scale = turret.addButton.scale;

            FSoundManager.PlaySound("weapon_upgrade");

            if (OnGunUpgraded != null)
            {
                OnGunUpgraded(model.level);
            }

            TutorialManager.MarkTutorialShown("upgrade");
        }
    }

    /// <summary>
    /// Price of the next model, or -1 when there is none.
    /// </summary>
    public virtual int UpgradeCost()
    {
        if (model.nextTurretId != -1)
            return BaseModel<GunModel>.Find(model.nextTurretId).GetPrice();
        else
            return -1;
    }

    public bool CheckRange(Boss b)
    {
        return CheckBossRange(b);
    }

    /// <summary>
    /// In range if either the creep or the boss is in range; either may be null.
    /// </summary>
    protected bool CheckRange(Creep lowestCreep, Boss boss)
    {
        return CheckCreepRange(lowestCreep) || CheckBossRange(boss);
    }

    protected bool CheckBossRange(Boss boss) {
        return CheckBossRangeForX(boss, GetLaneX());
    }

    /// <summary>
    /// Tests the boss at a given lane x: its range point for that x is converted from the boss's
    /// container into this container's space and compared like a creep.
    /// </summary>
    protected bool CheckBossRangeForX(Boss boss, float x_check) {
        if (boss == null)
            return false;

        if (boss.IsFlying && !HitsFlying())
            return false;

        Vector2 boss_destination = new Vector2(x_check, boss.GetRangeForX(x_check));
        Debug.Log(boss_destination);
        Vector2 boss_point = OtherToLocal(boss.container, boss_destination);
        // Vertical distance past the barrel, where less than the model range counts as in range;
        // horizontal offset is not measured here.
        float boss_distance = boss_point.y - y - barrelOffset;
        Debug.Log(boss_distance + " vs " + model.GetRange());
        bool in_range = boss_distance < model.GetRange();
        if (shouldShowDebug) {
            meleeMarker.isVisible = true;
            meleeMarker.y = boss_point.y;
        }
        return in_range;
    }

    /// <summary>
    /// Null creeps, flying creeps this gun cannot reach, buried creeps and dead creeps are all
    /// rejected before any distance is computed.
    /// </summary>
    public virtual bool CheckCreepRange(Creep lowestCreep) {
        if (shouldShowDebug) {
            meleeMarker.isVisible = false;
        }
        if (lowestCreep == null)
            return false;

        if (!HitsFlying() && lowestCreep.IsFlying)
            return false;

        if (lowestCreep.IsBuried())
            return false;

        if (lowestCreep.IsDead())
            return false;

        Vector2 creepPoint = lowestCreep.GetPosition();

        Vector2 checkPoint = OtherToLocal(lowestCreep.container, creepPoint);

        float distance = checkPoint.y - y - barrelOffset;

        bool inRange = distance < model.GetRange();
        if (shouldShowDebug) {
            meleeMarker.isVisible = true;
            meleeMarker.y = checkPoint.y;
        }

        return inRange;
    }

    protected bool CanFire() {
        return cooldownLeft <= 0;
    }

	public float GetHealth() {
		return gunHealth.GetHealth ();
	}

	/// <summary>
	/// Passes this gun as the effect target, so the repair effect plays on the gun rather than on
	/// the bar.
	/// </summary>
	public bool AttemptRepairs(int healing)
    {
        return gunHealth.AttemptRepairs(healing, this);
    }

    /// <summary>
    /// Stuns by lengthening the current cooldown; zero or negative durations do nothing.
    /// </summary>
    public virtual void Stun(int millis) {
        //stores all turret cooldown
        if (millis > 0) {
            // Float division keeps fractions: 1500 ms adds 1.5 s, where integer 1500/1000 would
            // add 1.
            cooldownLeft += 1f*millis/1000;
            TutorialManager.Show("stun");

            Movie animation = AnimationManager.GetAnimationFromPool("turretShock");
            LevelScreen.currentLevelScreen.effectsLayer.AddChild(animation);
            Debug.Log("GET POSITION " + GetPosition());
            Debug.Log("LOCAL TO GLOBAL " + LocalToGlobal(GetPosition()));

            // The shock effect is placed at the gun's global position on the effects layer, then
            // offset 400 units on y.
            animation.SetPosition(LocalToGlobal(GetPosition()));
            animation.y -= 400;
            Debug.Log(animation.GetPosition());

            animation.playOnceThenCache(true);
        }
    }
}
