/*
 * Manages one turret slot on the tread: an add button, health sprites and an optional Gun. Update
 * follows the slot's tread position, toggles the button and updates the gun or drops it once dead.
 * A tap goes through HandleTouch and ReceiveClick to a popup. The popup's choice comes back in
 * PopupClosed, which buys, upgrades or sells through the moneyOrder event and then asks the parent
 * Dam to refresh availability. Firing, damage and repairs use the tread-adjusted lane from
 * GetIndex.
 */
using System;
using UnityEngine;
using Playspan.Analytics;
using System.Collections.Generic;


public class Turret : FContainer, Popup.PopupCallback
{
	private const float BOX_WIDTH = 25f;
	private const float BOX_HEIGHT = 35f;
	
	private const float EPSILON = 10f;

	private int idx;
	private float health;
	private bool isAvailable;
	private Tread tread;
	/// <summary>
	/// Where the current touch began; (10000, 10000) cancels a tap after a drag.
	/// </summary>
	private Vector2 touchDown;
	public Gun gun;
	private Player player;
	private HealthBar turretHealth;
	private FSprite healthSprite;
	private FSprite healthBg;
	public Vector2 healthPosition;
	public Vector2 healthPositionHidden;
	
	public FButton addButton;
	
	public Turret(int idx, Tread tread, Player player, 
			FButton addButton, FSprite healthSprite, 
			FSprite healthBg, FSprite healthSprite2, 
			FSprite healthBg2)
	{
		this.player = player;
		this.healthSprite = healthSprite;
		this.healthBg = healthBg;
		this.addButton = addButton;
		float scale = 1136f/(2 * Futile.screen.height);
		// Offsets are relative to the add button because the button sits at the container's
		// origin. The second pair supplies only healthPositionHidden and is removed.
		healthPosition = scale * (healthBg.GetPosition() - addButton.GetPosition());
		healthPositionHidden = scale * (healthBg2.GetPosition() - addButton.GetPosition());
		
		this.healthBg.SetPosition(healthPosition);
		this.healthBg.scale = scale;
		this.AddChild(this.healthBg);
		this.healthSprite.SetPosition(healthPosition);
		this.healthSprite.scale = scale;
		this.AddChild(this.healthSprite);		
		healthSprite2.RemoveFromContainer();
		healthBg2.RemoveFromContainer();
		
		addButton.x = 0;
		addButton.y = 0;
		addButton.scale = scale;
		AddChild(addButton);
		this.idx = idx;
		this.tread = tread;
		float houseOfGlass = ChallengeModel.IsChallengeActive("houseofglass") ? ChallengeModel.ModifierFor("houseofglass") : 1f;
		// E.g. a challenge modifier of 0.5 and a bonus of 0.2 give 500 × 0.5 × 1.2 = 300.
		this.turretHealth = new HealthBar(500f * houseOfGlass * (1 + player.GetTurretHealthBonus()));
		this.turretHealth.scale = .20f;
		this.turretHealth.y -= 20;
		gun = null;
		this.isAvailable = true;
	}

	public event MoneyOrderRequest moneyOrder;

	public void SetAvailable(bool enabled)
	{
		this.isAvailable = enabled;
		this.isVisible = isAvailable;
	}
	
	public void Update(float dt)
	{
		if(this.container == null)
		{
			return;
		}
		
		// Converts from the tread's space into the parent's so this container sits on its sliding
		// slot.
		Vector2 pos = this.container.OtherToLocal(tread, tread.GetTurretPosition(this.idx));
		
		x = pos.x;
		y = pos.y;
		if(this.gun == null)
		{
			this.addButton.isVisible = true;
			this.healthSprite.isVisible = false;
			this.healthBg.isVisible = false;
		}
		else if (this.gun != null)
		{
			this.addButton.isVisible = false;
		}
		
		if(this.gun != null && this.gun.IsAlive())
		{
			this.gun.Update(dt);
		}
		else if(this.gun != null && !this.gun.IsAlive())
		{
			// Clears a gun that died, including one sold in PopupClosed, so the add button
			// reappears next frame.
			this.RemoveChild(this.gun);
			this.gun = null;
		}
	}
	
	public List<Bullet> FireAtTargets(List<Creep>[] creeps, Boss boss)
	{
		if(!isAvailable)
		{
			return null;
		}
		// Null when unavailable or gunless; otherwise a list that may be empty.
		List<Bullet> bullets = null;
		if(gun != null && gun.IsAlive())
		{
			int gun_index = GetIndex();
			bullets = new List<Bullet>();
			var newBullets = gun.FireIfAble(creeps[gun_index], boss);
			if(newBullets != null)
			{
				bullets.AddRange(newBullets);
			}
			// Adjacent-lane guns also fire into neighbouring lanes, bounded to lanes 0 to 4.
			if (gun.HitsAdjacent() && gun_index > 0) {
				newBullets = gun.FireIfAble (creeps [gun_index - 1], boss);
				if (newBullets != null) {
					bullets.AddRange (newBullets);
				}
			}
			if (gun.HitsAdjacent() && gun_index < 4) {
				newBullets = gun.FireIfAble (creeps [gun_index + 1], boss);
				if (newBullets != null) {
					bullets.AddRange (newBullets);
				}
			}
		}
		
		return bullets;
	}		
	
	public bool ContainsPoint(Vector2 pos)
	{
		var mypos = tread.GetTurretPosition(idx);
		// Half-extents scale with screen height, e.g. 50 by 70 at a height of 1136.
		return Mathf.Abs(pos.x - mypos.x) < 2 * BOX_WIDTH * Futile.screen.height / 1136f
			&& Mathf.Abs(pos.y - mypos.y) < 2 * BOX_HEIGHT * Futile.screen.height / 1136f;
	}
	
	public bool TakeDamage(Bullet b)
	{
		TutorialManager.Show("damage");
		if(!b.IsAlive()) throw new FutileException("ZOMBIE BULLETS ARE NOT ALLOWED");
		// Only lanes 0 to 4 take hits.
		if(GetIndex() < 0 || GetIndex() > 4)
		{
			return false;
		}
		// Hits are tested against a circle of radius 27 at the turret's position.
		if (VerticalDefenderGame.DAMAGE_MECHANIC < 2 && turretHealth.IsAlive () && b.CheckCollision (new RXCircle (GetPosition (), 27.0f))) {
			
			if (gun != null && VerticalDefenderGame.DAMAGE_MECHANIC < 2) {
				b.DestroyBullet (false);
				if (b.GetStun() > 0) {
						this.gun.Stun(b.GetStun());
						Movie shock = AnimationManager.GetAnimationFromPool ("turretShock");
						shock.x = this.LocalToGlobal (this.gun.GetPosition ()).x * (Futile.resourceScale / 2.0f);
						shock.y -= 100f;
						LevelScreen.currentLevelScreen.effectsLayer.AddChild (shock);
						shock.playOnceThenCache (true);
				}
				gun.TakeDamage(b.GetDamage(0));
				return true;
			} else if (VerticalDefenderGame.DAMAGE_MECHANIC < 1) {
				b.DestroyBullet (false);
				// A gunless turret's bullet is destroyed either way, but true is returned only
				// when the hit destroys the turret.
				if (!turretHealth.Damage (b.GetDamage (0))) {
					this.RemoveAllChildren();
					return true;
				}
			}
		}
		return false;
	}
	
	public void HandleTouch(FTouch t)
	{
		if(!isAvailable)
		{
			return;
		}
		if (turretHealth.IsAlive() && ContainsPoint(t.position)) 
		{
			if(t.phase == TouchPhase.Began)
			{
				touchDown = t.position;
			}
			else if(t.phase == TouchPhase.Moved && Vector2.Distance(this.touchDown, t.position) > EPSILON)
			{
				// Moving the anchor far away makes the Ended check below fail, so a drag is not a
				// tap.
				touchDown = new Vector2(10000, 10000);
			}
			else if(t.phase == TouchPhase.Ended && Vector2.Distance(this.touchDown, t.position) < EPSILON)
			{
				ReceiveClick();
			}
		}
	}
	
	public void ReceiveClick()
	{
		if (ChallengeModel.IsChallengeActive("turtletime")) {
			// Under this challenge only slots 1 to 3 open popups.
			if(idx < 1 || idx > 3) {
				return;
			}
		}
		if (gun == null) {
					    Popup.create (PopupType.TurretSelection, this, null);
		} else {
			Popup.create (PopupType.TurretManagement, this, this.gun);
			TutorialManager.MarkTutorialShown("upgrade");
		}
	}
	
	public void PopupClosed(string gun_name)
	{
		GunModel model = BaseModel<GunModel>.FindByProperty("name", gun_name);
		// Buying needs a found model, an empty slot and a price other than -1. moneyOrder with a
		// negative amount must return true, which charges the cost.
		if(model != null && gun == null && moneyOrder != null
				&& model.GetPrice() != -1 && moneyOrder(-1 * model.GetPrice(), true))
		{
			PlaygroundSDK.LogEvent(LevelScreen.gameplayEventType, "turret_buy", LevelScreen.currentLevelScreen.model.name, "turret_name:" + model.name, new string[] { "turret_level:" + model.level });
			this.gun = Gun.create(model, this, this.player);
			AddChild(this.gun);
			this.gun.y = EPSILON;
		}
		else if(gun != null && gun.IsAlive() && gun_name.Equals("upgrade_gun"))
		{
			if(moneyOrder != null && moneyOrder(-1 * gun.UpgradeCost(), true))
			{
				this.gun.Upgrade();
				PlaygroundSDK.LogEvent(LevelScreen.gameplayEventType, "turret_buy", LevelScreen.currentLevelScreen.model.name, "turret_name:" + this.gun.model.name, new string[] { "turret_level:" + this.gun.model.level });
			}
		}
		else if(gun != null && moneyOrder != null && gun.IsAlive() && gun_name.Equals("remove_gun"))
		{
			PlaygroundSDK.LogEvent(LevelScreen.gameplayEventType, "turret_sell", LevelScreen.currentLevelScreen.model.name, "turret_name:" + gun.model.name, new string[] { "turret_level:" + gun.model.level });
			this.gun.Die();
			// Refunds price × selling bonus; the dead gun stays referenced until Update removes
			// it.
			moneyOrder((int)(this.gun.model.GetPrice() * Player.instance.GetTurretSellingBonus()), true);
			RemoveChild(this.gun);	
		}
		else if(moneyOrder == null)
		{
			Debug.Log("Unable to spend money; money event may not have been registered.");
		}
		((Dam) container).SetTurretAvailability();
	}
	
	public bool IsAlive()
	{
		return turretHealth.IsAlive();
	}
	
	public bool NeedsRepairs()
	{
		if(turretHealth.IsAlive() && gun != null)
		{
			return gun.NeedsRepairs();
		}
		else
		{
			return turretHealth.NeedsRepairs();
		}
	}
	
	public float GetVisibleHealth()
	{
		if(!IsAlive())
		{
			// -1 marks a destroyed turret.
			return -1;
		}
		
		if(this.gun == null)
		{
			return this.turretHealth.GetHealth();
		}
		
		return this.gun.GetHealth();
	}
	
	public void ApplyHealing(float health_powerup)
	{
		if (gun != null && gun.IsAlive()) {
			// E.g. 0.25 of a 400 max-health gun repairs 100.
			gun.AttemptRepairs (Mathf.RoundToInt(gun.model.maxHealth * health_powerup));
		}
	}
	
	public bool AttemptRepairs(int healing)
	{
		// E.g. a bonus of 0.5 turns 10 into 15; fractions are truncated.
		healing = (int)(healing * (1 + player.GetTurretHealingBonus()));
		if(this.gun == null && turretHealth.IsAlive())
		{
			return turretHealth.AttemptRepairs(healing, null);
		}
		else if(gun != null && gun.IsAlive())
		{
			return gun.AttemptRepairs(healing);
		}
		else
		{
			return false;
		}
	}
	
	public bool HasGun()
	{
		return gun != null && gun.IsAlive();
	}
	
	public int GetIndex()
	{
		return tread.GetTurretIndex(idx);
	}
	
	public void Kill()
	{
		turretHealth.Damage(turretHealth.GetHealth());	
	}
	
	public FSprite GetHealthSprite()
	{
		healthSprite.isVisible = true;
		// Re-parents the sprite into this container before returning it.
		AddChild(healthSprite);
		return healthSprite;
	}
	
	public FSprite GetHealthBackground()
	{
		healthBg.isVisible = true;
		return healthBg;
	}
	
	public bool CheckMoney(int cost)
	{
		// Passes false, unlike the purchase and refund calls, which pass true.
		return moneyOrder(cost, false);
	}	
}
