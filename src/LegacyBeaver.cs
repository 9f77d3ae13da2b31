/*
 * Moves a repair sprite through a per-frame state machine driven by Update. SetDestination stores
 * a target and starts it at state 1. Each frame it then turns to face the target's x, slides
 * horizontally within ±BEAVER_MAX_WANDER, and turns up or down toward the target's y. After that
 * it calls healTurret until the handler returns false. Finally it restores the DUMMY_DEST
 * sentinel, so NeedsNewDestination reports true again. FROZEN skips exactly one Update and clears
 * itself.
 */
using System;
using Playspan.Analytics;
using UnityEngine;

public class LegacyBeaver : FSprite
{
	public static bool FROZEN = false;

	public const float UP = 180.0f;
	public const float DOWN = 0.0f;
	public const float LEFT = 90.0f;
	public const float RIGHT = 270.0f;
	
	public const float BEAVER_MOVE_SPEED = 1.5f;
	public const float BEAVER_ROTATE_SPEED = 2.0f;
	public const float HEAL_PER_SECOND = 30f;
	public const float MIN_HEAL = 1f;
	public const float BEAVER_MAX_WANDER = 117.0f;
	

	/// <summary>
	/// 0 idle, 1 turn horizontally, 2 move, 3 turn vertically, 4 heal; any higher value resets on
	/// the next frame.
	/// </summary>
	private int state = 0;
	private Vector2 beaverDest;
	/// <summary>
	/// Sentinel meaning "no destination"; NeedsNewDestination compares against it by value.
	/// </summary>
	private readonly Vector2 DUMMY_DEST = new Vector2(10000, 10000);
	
	public LegacyBeaver () : base("beaver")
	{
		this.y = -222;
		this.rotation = RIGHT;
		this.beaverDest = DUMMY_DEST;		
	}
	
	public event HealTurret healTurret;
	
	public void Update()
	{
		if (FROZEN) {
			FROZEN = false;
			return;
		}
		
		switch(state)
		{
			case 0:
				//noop
				break;
			case 1: //rotate left and right to turn
				// Returns true when facing the target or already within BEAVER_MOVE_SPEED of it,
				// so a target straight ahead skips turning.
				if(this.RotateTowardDest(this.beaverDest.x))
				{
					this.state++;
				}
				break;
			case 2: //move left and right
				// Past the wander limit it is clamped back to the edge and goes straight to the
				// vertical turn, even if the target x lies further out.
				if(Mathf.Abs(this.x) > BEAVER_MAX_WANDER)
				{
					if(this.x > BEAVER_MAX_WANDER)
					{
						this.x = BEAVER_MAX_WANDER;
					}
					else
					{
						this.x = -1 * BEAVER_MAX_WANDER;
					}
					this.state++;
				}
				else if(this.x - this.beaverDest.x > BEAVER_MOVE_SPEED)
				{
					this.x -= BEAVER_MOVE_SPEED;
				}
				else if(this.beaverDest.x - this.x > BEAVER_MOVE_SPEED)
				{
					this.x += BEAVER_MOVE_SPEED;
				}
				else
				{
					// Within 1.5 of the target x: stops there, up to 1.5 short rather than
					// snapping onto it.
					this.state++;
				}
				break;
			case 3: //rotate up and down to prepare for repair
				if(this.RotateToRepair(beaverDest.y))
				{
					this.state++;
				}
				break;
			case 4: //repair
				// Heals by at least MIN_HEAL per frame, e.g. deltaTime 0.016 gives 0.48, raised to
				// 1. The state advances once the handler returns false or there is no subscriber.
				if(healTurret == null || !healTurret((int)Math.Max((Time.deltaTime * HEAL_PER_SECOND), MIN_HEAL), beaverDest))
				{
					this.state++;
				}
				break;
			default:	//reset 
				this.beaverDest = DUMMY_DEST;
				this.state = 0;
				break;
		}
	}
	
	public bool NeedsNewDestination()
	{
		return this.beaverDest == DUMMY_DEST;
	}
	
	public void SetDestination(Vector2 dest)
	{
		this.beaverDest = dest;
		this.state = 1;
	}
	
	private void RotateSprite(float rot)
	{
		// Adding 360 keeps the modulo non-negative, e.g. 359 + 2 gives (359+360+2)%360 = 1 and 0 -
		// 2 gives 358.
		this.rotation = (this.rotation +360.0f + rot) % 360.0f;
	}
	
	private bool RotateTowardDest(float dest)
	{
		if(Mathf.Abs(this.x - dest) < BEAVER_MOVE_SPEED || (this.x < dest && Mathf.Abs(this.rotation - RIGHT) < BEAVER_ROTATE_SPEED)
				|| (this.x > dest && Mathf.Abs(this.rotation - LEFT) < BEAVER_ROTATE_SPEED))
		{
			return true;
		}
		if(this.x < dest)
		{
			// Heading right toward 270: rotations in [0,90) or [270,360) decrease, e.g. 0 wraps to
			// 358, and the rest increase.
			if((this.rotation+LEFT)%360.0f < UP)
			{
				RotateSprite(-BEAVER_ROTATE_SPEED);
			}
			else
			{
				RotateSprite(BEAVER_ROTATE_SPEED);
			}
		}
		else
		{
			// Heading left toward 90: rotations in (90,270) decrease and the others increase, e.g.
			// 0 climbs to 90.
			if((this.rotation + LEFT) % 360.0f > UP)
			{
				RotateSprite(-BEAVER_ROTATE_SPEED);
			}
			else
			{
				RotateSprite(BEAVER_ROTATE_SPEED);
			}
		}
		return false;
	}
	
	private bool RotateToRepair(float dest)
	{
		// Target above faces UP (180), target below faces 0, and equal y needs no turn.
		if(this.y < dest)
		{
			if(Mathf.Abs(this.rotation - UP) < BEAVER_ROTATE_SPEED)
			{
				return true;
			}
			else if(rotation > UP)
			{
				RotateSprite( -BEAVER_ROTATE_SPEED);
			}
			else
			{
				RotateSprite(BEAVER_ROTATE_SPEED);
			}
		}
		else if(dest < this.y)
		{
			if(Mathf.Abs(this.rotation) < BEAVER_ROTATE_SPEED)
			{
				return true;
			}
			else if(rotation > UP)
			{
				// Above 180 it increases through 360, which RotateSprite wraps to 0.
				RotateSprite(BEAVER_ROTATE_SPEED);
			}
			else
			{
				RotateSprite(-BEAVER_ROTATE_SPEED);
			}
		}
		else if(dest == this.y)
		{
			return true;
		}
		return false;
	}
	
}
