/*
 * Lays out a horizontally draggable tread of turret slots from named images and anchor positions.
 * HandleTouch accumulates drag distance in treadX. TargetOffset converts treadX into whole slot
 * steps. Update moves offset one step every maxOffsetFrames frames until it matches.
 * GetTurretIndex and GetTurretPosition map a caller's slot through the current offset and
 * interpolate mid-step.
 */
using System;
using Random = System.Random;
using UnityEngine;

public class Tread : MetaContainer
{
	public const float CENTER_X = 0;
	public const float CENTER_Y = -225;
	public const float WIDTH = 260;
	public const float HEIGHT = 260;
	public const float PADDING = 100;
	
	/// <summary>
	/// Icons exist per level as name plus 1 to 3, e.g. "dam_cannon_lvl2".
	/// </summary>
	private string[] weaponIcons = new string[] { "dam_pellet_lvl", "dam_cannon_lvl", "dam_flame_lvl",
										       "dam_shotgun_lvl", "dam_crossbow_lvl", "dam_uvRay_lvl" };
	
	public int numTurrets;
	public bool didMove;
	public float treadX;
	public int offset;
	public float offsetFrames;
	/// <summary>
	/// Horizontal spacing between adjacent anchors, used to turn drag distance into slot steps.
	/// </summary>
	private float turretDistance;
	
	public float maxOffsetFrames = 3;
	
	private bool haventMoved = true;
	
	public Tread() : base("dam", false)
	{
		for(int i = 1; i <= 3; i++)
		{
			for(int j = 0; j < this.weaponIcons.Length; j++)
			{
				string key = this.weaponIcons[j] + i;
				if(this.images.ContainsKey(key))
				{
					this.images[key].isVisible = false;
				}
				else
				{
					Debug.LogError("WE DO NOT HAVE THE WEAPON ICON: " + key);
				}
			}
		}
		
		for(int i = 1; i <= 4; i++)
		{
			this.images["hatch" + i].isVisible = false;
		}
		
		// Counts anchors "addTurret2", "addTurret3", ... until one is missing. addTurret1 and
		// addTurret2 must exist for the spacing below.
		bool found = true;
		this.numTurrets = 1;
		while(found)
		{
			if(this.positions.ContainsKey("addTurret"+(this.numTurrets + 1)))
			{
				this.numTurrets++;
			}
			else
			{
				found = false;
			}
		}
		this.treadX = 0;
		this.turretDistance = this.positions["addTurret2"].x - this.positions["addTurret1"].x;
		// E.g. a screen height of 568 gives 1.0 and 1136 gives 0.5.
		this.scale = (1136f /(Futile.screen.height * 2));
	}
	
	public void Update()
	{
		if(this.offset == this.TargetOffset)
		{
			this.didMove = false;
		}
		else
		{
			// The first real drag marks the drag tutorial as shown, once per instance.
			if(this.haventMoved)
			{
				TutorialManager.MarkTutorialShown("drag");
				this.haventMoved = false;
			}
			this.didMove = true;
			this.offsetFrames++;
			// With maxOffsetFrames 3, going from offset 0 to target 2 takes 6 frames, one step
			// every third frame.
			if(this.offsetFrames >= this.maxOffsetFrames)
			{
				this.offsetFrames = 0;
				if(this.TargetOffset > this.offset)
				{
					this.offset++;
				}
				else
				{
					this.offset--;
				}
			}
		}
	}
	
	public int TargetOffset
	{
		get
		{
			// E.g. treadX 130 and spacing 50 give 2.6, rounded to 3; -60 gives -1.2, rounded to
			// -1.
			return Mathf.RoundToInt((this.treadX / this.turretDistance));
		}
	}
	
	public int GetTurretIndex(int idx)
	{
		// C# % keeps the dividend's sign, e.g. (0 + -7) % 5 = -2, and the loop lifts it to 3.
		int turretIndex = (idx + offset)%numTurrets;
		while(turretIndex < 0)
		{
			turretIndex += numTurrets;
		}
		return turretIndex;
	}
	
	public Vector2 GetTurretPosition(int index, bool snap=false)
	{
		int turretIndex = GetTurretIndex(index);
		// snap=true returns the anchor at once, which ends the recursive calls below.
		if(offset == TargetOffset || snap)
		{
			return positions["addTurret" + (turretIndex + 1)];
		}
		else
		{	
			// E.g. offset 0, target 1, frame 1 of 3: the position is one third of the way from
			// this slot's anchor to the next slot's anchor.
			float progress =  offsetFrames/maxOffsetFrames;
			int direction = offset > TargetOffset ? -1 : 1;
			
			Vector2 myPos = GetTurretPosition(index, true);
											   
			Vector2 otherPos = GetTurretPosition(index+direction, true);
			
			float x = Mathf.Lerp(myPos.x, otherPos.x, progress);
			float y = Mathf.Lerp(myPos.y, otherPos.y, progress);
			
			return new Vector2(x, y);
		}
	}
	
	public int GetTurretIndexAtPosition(Vector2 pos)
	{
		int closest_idx = 0;
		float closest_dist = Vector2.Distance(pos, this.GetTurretPosition(0));
		
		// Linear scan; strict < keeps the lowest index on ties.
		for(int i = 1; i < this.numTurrets; i++)
		{
			float currentDistance = Vector2.Distance(pos, this.GetTurretPosition(i));
			if(currentDistance < closest_dist)
			{
				closest_dist = currentDistance;
				closest_idx = i;
			}
		}
		
		return closest_idx;
	}
	
	public void HandleTouch(FTouch touch)
	{		
		if(!ContainsPoint(touch.position))
		{
			return;
		}
		if(touch.phase == TouchPhase.Moved)
		{
			this.treadX += Player.instance.GetDamSensitivity() * touch.deltaPosition.x;
			// Rollers spin 4 degrees per unit of drag purely as visual feedback; treadX alone
			// drives the offset.
			float rotation = (touch.deltaPosition.x * 4);
			for(int i = 1; i <= 38; i++)
			{
				this.images["roller"+i].rotation += rotation;
			}
		}
	}
	
	public bool ContainsPoint(Vector2 p)
	{
		// The box spans |x| < 230 and |y + 225| < 230, e.g. (200, -10) is inside.
		if(Mathf.Abs(p.x) < (CENTER_X + WIDTH/2 + PADDING) && Mathf.Abs(p.y - CENTER_Y) < (HEIGHT/2 + PADDING))
		{
			return true;
		}
		
		return false;
	}
}
