/// <summary>
/// Tracks health against a maximum and shows the fraction as a wipe sprite over a background.
/// Damage lowers health and reports whether it is still above zero, and AttemptRepairs raises it,
/// clamped to the maximum. ChangeBaseHealth resets the maximum and either refills health or keeps
/// the damage taken. Every change ends with RefreshWipeSprite so the bar matches.
/// </summary>
public class HealthBar : FContainer
{
    const float BAR_SCALE = 1;
    const float BAR_RED_THRESHOLD = 0.3f;
    const float MIN_BAR_SCALE = .2f;

    float health;
    float maxHealth;
    FSprite background;
    FWipeSprite bar;
    public bool healOnBaseChange = true;
    public bool doColor;

    public HealthBar(float maxHealth)
    {
        this.maxHealth = maxHealth;
        this.health = maxHealth;
        background = new FSprite("health_bg");
        AddChild(background);
        bar = new FWipeSprite("health_fg");
        bar.scaleX = BAR_SCALE;
        AddChild(bar);
    }

    public HealthBar(float maxHealth, string fill)
    {
        this.maxHealth = maxHealth;
        this.health = maxHealth;
        background = new FSprite("health_bg");
        AddChild(background);
        bar = new FWipeSprite(fill);
        bar.scaleX = BAR_SCALE;
        AddChild(bar);
    }

    public void HideBackground()
    {
        background.isVisible = false;
    }

    /// <summary>
    /// Health may go below zero; zero damage only redraws, which other methods use to resync the
    /// bar.
    /// </summary>
    public bool Damage(float damage)
    {
        if (damage == 0)
        {
            RefreshWipeSprite();
            return IsAlive();
        }

        health -= damage;
        RefreshWipeSprite();
        return IsAlive();
    }

    /// <summary>
    /// Replaces this bar's children with a wipe sprite copied from the given sprite's element and
    /// transform, placed in that sprite's container in its stead; the bar then lives outside this
    /// HealthBar.
    /// </summary>
    public void UseCustomHealthBar(FSprite sprite, FSprite background = null, bool doColor = true)
    {
        this.doColor = doColor;
        RemoveAllChildren();
        bar = new FWipeSprite(sprite.element.name);
        bar.x = sprite.x;
        bar.y = sprite.y;
        bar.rotation = sprite.rotation;
        bar.scale = sprite.scale;
        sprite.container.AddChild(bar);
        sprite.container.RemoveChild(sprite);
        Damage(0);

        if (background != null)
        {
            this.background = background;
            this.background.isVisible = true;
        }
    }

    public bool IsAlive()
    {
        return health > 0;
    }

    public float GetHealth()
    {
        return health;
    }

    public float GetMaxHealth() {
        return maxHealth;
    }

    /// <summary>
    /// Keeps the damage taken or refills: a maximum of 100 at health 60 moved to 150 gives 110 when
    /// healOnBaseChange is false, and 150 when true.
    /// </summary>
    public void ChangeBaseHealth(float newHealth)
    {
        float damageTaken = maxHealth - health;
        maxHealth = newHealth;
        if (healOnBaseChange) {
            health = newHealth;
        } else {
            health = newHealth - damageTaken;
        }
        Damage(0);
    }

    /// <summary>
    /// Damaged but not destroyed.
    /// </summary>
    public bool NeedsRepairs()
    {
        return health != maxHealth && health > 0;
    }

    /// <summary>
    /// The boost effect plays only if damaged, and the result is true while health is still below
    /// the maximum. For example, 80 of 100 healed by 30 clamps to 100 and returns false.
    /// </summary>
    public bool AttemptRepairs(float healing, FContainer effectTarget = null)
    {
        if (health != maxHealth)
        {
            Movie movie = AnimationManager.GetAnimationFromPool("boostPlus02");
            if (effectTarget == null)
            {
                AddChild(movie);
            }
            else
            {
                effectTarget.AddChild(movie);
            }
            movie.playOnceThenCache(true);
        }
        health += healing;
        if (health > maxHealth)
        {
            health = maxHealth;
        }
        RefreshWipeSprite();
        return !(health == maxHealth);
    }

    public void MoveAssetsToFront(UnityEngine.Vector2 newCenter)
    {
        MoveAssetsToFront();
        background.SetPosition(newCenter);
        bar.SetPosition(newCenter);
    }

    public void MoveAssetsToFront() {
        MoveToFront();
        background.MoveToFront();
        bar.MoveToFront();
    }

    /// <summary>
    /// Fill fraction: 25 of 100 gives 0.25.
    /// </summary>
    void RefreshWipeSprite()
    {
        bar.wipeLeftAmount = health / maxHealth;
    }
}
