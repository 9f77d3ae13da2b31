/*
 * Drives a bestiary screen: a horizontally scrolling strip of creature toggles beside a detail
 * panel. The panel shows the selected creature's name, text and six five-square stat bars. The
 * constructor sets each toggle on or off from the creeps and bosses the player has seen, selects
 * the mouse entry, and gives every toggle one handler. That handler deselects the other entries
 * and fills the panel through PopulateStats or one of the three boss methods. Touch input drives
 * an RXScroller, and Update, hooked only while on stage, copies the scroller position into the
 * strip; the wasDragging flag set by touch handling makes toggle presses during a drag do nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class BestiaryScreen : GameScreen, FMultiTouchableInterface
{
	/// <summary>
	/// The three arrays are parallel: index i gives the snapshot image, the toggle and the creep id
	/// of the same entry, so adding or reordering an entry means changing all three together.
	/// </summary>
	static readonly string[] snapshotNames = new string[] { "badgerBody", "bisonBody", "blackBear", "bobcatBody", "brownBearBody", "eagleBody", "foxBody", "mouseArmorBody", "mouseBody", "owlBody", "porcupineBody", "prairieDogBody", "rabbitBody", "raccoonBody", "ramBody", "skunkBody", "wolfBody" };
	static readonly string[] toggleNames = new string[] { "badger", "bisonBoss", "blackBear", "bobcat", "bearBoss", "eagleBoss", "fox", "mouseArmor", "mouse", "owl", "porcupine", "prarieDog", "rabbit", "raccoon", "ram", "skunk", "wolf" };
	/// <summary>
	/// Bosses have no creep id and are marked -1 here (entries 1, 4 and 5); code that meets a
	/// negative id falls back to Player.HasSeenBoss.
	/// </summary>
	static readonly int[] creepIds = new int[] { 23, -1, 25, 21, -1, -1, 15, 26, 13, 19, 16, 22, 14, 17, 20, 24, 18 };
	/// <summary>
	/// Set once a touch moves past the drag threshold and cleared on the next touch down; while it
	/// is set, toggle presses are ignored so a swipe does not select a creature.
	/// </summary>
	bool wasDragging;
	/// <summary>
	/// Last touch position inside the scroll band, used as the origin for the 10-unit drag
	/// threshold.
	/// </summary>
	Vector2 touchDown;
	public GameScreen scroll;
	RXScroller scroller;
	
	public BestiaryScreen() : base("bestiary")
	{
		scroll = new GameScreen("bestiaryScroll");
		// Clamping 10000 into the range yields its upper bound, so the strip starts at its right
		// end; e.g. rootWidth 1500 and widescreenWidth 1136 give a range of -182..182 and x = 182.
		scroll.x = Mathf.Clamp(10000f,(scroll.rootWidth - Futile.screen.widescreenWidth ) /-2f,(scroll.rootWidth - Futile.screen.widescreenWidth) /2f);
		scroll.y = scroll.rootHeight /2f - Futile.screen.halfHeight;
		AddChild(scroll);
		
		// The scroller tracks the negated x (Update writes scroll.x = -pos), so it starts at
		// -scroll.x with the same symmetric bounds.
		scroller = new RXScroller(-scroll.x, (scroll.rootWidth-Futile.screen.widescreenWidth) / -2f, (scroll.rootWidth - Futile.screen.widescreenWidth)/ 2f);
		
		for (int i = 0; i < creepIds.Length; i++)
		{
			// Boss entries also reach this line with Find(-1); their toggle states are overwritten
			// from HasSeenBoss below.
			scroll.toggles["bestiary_" + toggleNames[i]].state = Player.HasSeenCreep(BaseModel<CreepModel>.Find(creepIds[i])) ? "on" : "off";
			// Snapshots are images on this screen, not on the scroll strip, and all start hidden
			// until an entry is selected.
			this.images["bestiary_" + snapshotNames[i] +"_unlocked"].isVisible = false;
		}
		
		this.images["bestiary_boss_icon"].isVisible = false;
		
		// Opens with the mouse (id 13) selected, setting the same selected state, snapshot tint
		// and panel that the toggle handler sets for a normal creep.
		scroll.toggles["bestiary_mouse"].state = Player.HasSeenCreep(BaseModel<CreepModel>.Find(13)) ? "onSelected" : "offSelected";
		this.images["bestiary_mouseBody_unlocked"].isVisible = true;
		this.images["bestiary_mouseBody_unlocked"].color = Player.HasSeenCreep(BaseModel<CreepModel>.Find(13)) ? Color.white : Color.black;
		PopulateStats(BaseModel<CreepModel>.Find(13));
		
		LevelModel.BossType boss = LevelModel.BossType.bear;
		LevelModel.BossType boss2 = LevelModel.BossType.buffalo;
		LevelModel.BossType boss3 = LevelModel.BossType.eagle;
		
		scroll.toggles["bestiary_bearBoss"].state = Player.HasSeenBoss(boss) ? "on" : "off";
		scroll.toggles["bestiary_bisonBoss"].state = Player.HasSeenBoss(boss2) ? "on" : "off";
		scroll.toggles["bestiary_eagleBoss"].state = Player.HasSeenBoss(boss3) ? "on" : "off";
		for (int i = 0; i < toggleNames.Length; i++)
		{
			// Copy of the loop index for the closure; capturing i directly would leave every
			// handler reading i's final value.
			int safeIndex = i;
			scroll.toggles["bestiary_" + toggleNames[i]].SignalToggle += delegate(FToggle toggle) {
				
				// A release that ends a drag still fires the toggle signal; this turns it into a
				// no-op.
				if (wasDragging)
				{
					return false;
				}
				
				CreepModel model = BaseModel<CreepModel>.Find(creepIds[safeIndex]);
				// Deselects every other entry by restoring its plain on/off state and hiding its
				// snapshot.
				for (int k = 0; k < creepIds.Length; k++)
				{
					if (k != safeIndex)
					{
						// For boss entries Find(-1) feeds this call, so the switch below replaces
						// the value with the HasSeenBoss result.
						bool seen = Player.HasSeenCreep(BaseModel<CreepModel>.Find(creepIds[k]));
						if (creepIds[k] < 0)
						{
							switch(toggleNames[k])
							{
								case "bearBoss":
									seen = Player.HasSeenBoss(boss);
									break;
								case "eagleBoss":
									seen = Player.HasSeenBoss(boss3);
									break;
								case "bisonBoss":
									seen = Player.HasSeenBoss(boss2);
										break;
							}
						}
						scroll.toggles["bestiary_" + toggleNames[k]].state = seen ? "on" : "off";				
						this.images["bestiary_" + snapshotNames[k] +"_unlocked"].isVisible = false;
					}
				}
				
				string state = string.Empty;
				
				// A null model means a boss entry, and the toggle's data string picks which one;
				// each boss sets the background images itself because PopulateStats only changes
				// them for a non-null model.
				if (model == null)
				{
					if (toggle.data as string == "bestiary_bearBoss")
					{
						state = Player.HasSeenBoss(boss) ? "onSelected" : "offSelected";
						this.images["bestiary_plainsBKG"].isVisible = false;
						this.images["bestiary_mountainBKG"].isVisible = false;
						PopulateBearStats();
					}
					else if (toggle.data as string == "bestiary_bisonBoss")
					{
						state = Player.HasSeenBoss(boss2) ? "onSelected" : "offSelected";
						this.images["bestiary_plainsBKG"].isVisible = true;
						this.images["bestiary_mountainBKG"].isVisible = false;
						PopulateBuffaloStats();
					}
					else if (toggle.data as string == "bestiary_eagleBoss")
					{
						state = Player.HasSeenBoss(boss3) ? "onSelected" : "offSelected";
						this.images["bestiary_plainsBKG"].isVisible = false;
						this.images["bestiary_mountainBKG"].isVisible = true;
						PopulateEagleStats();
					}
				}
				else
				{
					state = Player.HasSeenCreep(model) ? "onSelected" : "offSelected";
					PopulateStats(model);
				}
				
				// The selected entry gets onSelected or offSelected, and its snapshot is tinted
				// white when seen and black when not.
				toggle.state = state;
				this.images["bestiary_" + snapshotNames[safeIndex] +"_unlocked"].isVisible = true;
				this.images["bestiary_" + snapshotNames[safeIndex] +"_unlocked"].color = state == "onSelected" ? Color.white : Color.black;
				
				// The boss icon shows only while a boss entry is selected.
				this.images["bestiary_boss_icon"].isVisible = model == null;
				
				return false;
			};
		}
		
		buttons["bestiary_close"].SignalRelease += delegate(FButton button) {
			DtDScreenManager.LoadMapScreen(ScreenSourceDirection.WaitForDoors, false);
		};
	}
	
	public override void willShow()
	{
		// Paired with willHide, so the screen receives touches and the strip is visible only while
		// shown.
		Futile.touchManager.AddMultiTouchTarget(this);
		scroll.isVisible = true;
	}
	
	public override void willHide()
	{
		Futile.touchManager.RemoveMultiTouchTarget(this);
		scroll.isVisible = false;
	}
	
	public void HandleMultiTouch(FTouch[] touches)
	{
		// Only the first touch is read; any other fingers are ignored.
		FTouch t = touches[0];
		switch (t.phase)
		{
			case TouchPhase.Began:
				wasDragging = false;
				// Touches count only below y = scroll.rootHeight - halfHeight; a touch starting
				// above it stores a far-off sentinel, so any later move inside the band passes the
				// threshold at once.
				if (t.position.y < scroll.rootHeight - Futile.screen.halfHeight)
				{
					touchDown = t.position;
				}
				else
				{
					touchDown = new Vector2(10000,10000);
				}
				break;
			
			case TouchPhase.Moved:
				if (t.position.y < scroll.rootHeight - Futile.screen.halfHeight)
				{
					// Dragging starts after moving more than 10 units from the last recorded
					// point; after that every move inside the band feeds the scroller and
					// touchDown follows the finger.
					if (wasDragging || Vector2.Distance(touchDown, t.position) > 10)
					{
						if (!wasDragging)
						{
							scroller.BeginDrag(t.position.x);
						}
						wasDragging = true;
						scroller.UpdateDrag(t.position.x);
						touchDown = t.position;
					}
				}
				break;
			
			case TouchPhase.Ended:
				// The end is passed to the scroller even for a tap that never began a drag.
				scroller.EndDrag(t.position.x);
				break;
			
			case TouchPhase.Canceled:
				break;
		
		}
    }
	
	/// <summary>
	/// Boss panels use fixed stat values instead of CreepModel fields; an unseen boss defers to
	/// PopulateStats(null), which shows its placeholder branch when HasSeenCreep reports the null
	/// model as unseen.
	/// </summary>
	void PopulateBearStats()
	{
		if (!Player.HasSeenBoss(LevelModel.BossType.bear))
		{
			PopulateStats(null);
			return;
		}
		labels["animal_name"].text = "Sarge";
		labels["flavor"].text = "GRRRRR";
		labels["description_one"].text = "Fierce punches.";
		labels["description_two"].text = "Fierce appetite.";
		
		int health = 5;
		// Each bar shows the first n of its five squares, all in the color for n, and hides the
		// rest; e.g. health 5 gives five red squares.
		for (int i = 1; i <= 5; i++)
		{
			images["bestiary_health_square" + i].isVisible = true;
			if (i <= health)
			{
				images["bestiary_health_square" + i].color = GetColorForNumber(health);
			}
			else
			{
				images["bestiary_health_square" + i].isVisible = false;
			}
		}
		
		int speed = 1;
		for (int i = 1; i <= 5; i++)
		{
			images["bestiary_speed_square" + i].isVisible = true;
			if (i <= speed)
			{
				images["bestiary_speed_square" + i].color = GetColorForNumber(speed);
			}
			else
			{
				images["bestiary_speed_square" + i].isVisible = false;
			}
		}
		
		int range = 1;
		for (int i = 1; i <= 5; i++)
		{
			images["bestiary_range_square" + i].isVisible = true;
			if (i <= range)
			{
				images["bestiary_range_square" + i].color = GetColorForNumber(range);
			}
			else
			{
				images["bestiary_range_square" + i].isVisible = false;
			}
		}
		
		int damage = 5;
		for (int i = 1; i <= 5; i++)
		{
			images["bestiary_damage_square" + i].isVisible = true;
			if (i <= damage)
			{
				images["bestiary_damage_square" + i].color = GetColorForNumber(damage);
			}
			else
			{
				images["bestiary_damage_square" + i].isVisible = false;
			}
		}
		
		//boss res
		int resistance = 1;
		// Adds the same +1 offset that PopulateStats applies to its scaled values, so resistance 1
		// draws two green squares.
		resistance = Mathf.Max(0, resistance) + 1;
		for (int i = 1; i <= 5; i++)
		{
			images["bestiary_resistance_square" + i].isVisible = true;
			if (i <= resistance)
			{
				images["bestiary_resistance_square" + i].color = GetColorForNumber(resistance);
			}
			else
			{
				images["bestiary_resistance_square" + i].isVisible = false;
			}
		}

		int armor = 1;
		for (int i = 1; i <= 5; i++)
		{
			images["bestiary_armor_square" + i].isVisible = true;
			if (i <= armor)
			{
				images["bestiary_armor_square" + i].color = GetColorForNumber(armor);
			}
			else
			{
				images["bestiary_armor_square" + i].isVisible = false;
			}
		}
		
	}
	
	/// <summary>
	/// Same layout as PopulateBearStats, with the bison's values and unseen check.
	/// </summary>
	void PopulateBuffaloStats()
	{
		if (!Player.HasSeenBoss(LevelModel.BossType.buffalo))
		{
			PopulateStats(null);
			return;
		}
		labels["animal_name"].text = "Rowdy";
		labels["flavor"].text = "PCHEW PCHEW PCHEW";
		labels["description_one"].text = "A flare for";
		labels["description_two"].text = "the dramatic.";
		
		int health = 5;
		for (int i = 1; i <= 5; i++)
		{
			images["bestiary_health_square" + i].isVisible = true;
			if (i <= health)
			{
				images["bestiary_health_square" + i].color = GetColorForNumber(health);
			}
			else
			{
				images["bestiary_health_square" + i].isVisible = false;
			}
		}
		
		int speed = 3;
		for (int i = 1; i <= 5; i++)
		{
			images["bestiary_speed_square" + i].isVisible = true;
			if (i <= speed)
			{
				images["bestiary_speed_square" + i].color = GetColorForNumber(speed);
			}
			else
			{
				images["bestiary_speed_square" + i].isVisible = false;
			}
		}
		
		int range = 3;
		for (int i = 1; i <= 5; i++)
		{
			images["bestiary_range_square" + i].isVisible = true;
			if (i <= range)
			{
				images["bestiary_range_square" + i].color = GetColorForNumber(range);
			}
			else
			{
				images["bestiary_range_square" + i].isVisible = false;
			}
		}
		
		int damage = 5;
		for (int i = 1; i <= 5; i++)
		{
			images["bestiary_damage_square" + i].isVisible = true;
			if (i <= damage)
			{
				images["bestiary_damage_square" + i].color = GetColorForNumber(damage);
			}
			else
			{
				images["bestiary_damage_square" + i].isVisible = false;
			}
		}
		
		int resistance = 2;
		// Resistance 2 plus the offset gives three yellow squares.
		resistance = Mathf.Max(0, resistance) + 1;
		for (int i = 1; i <= 5; i++)
		{
			images["bestiary_resistance_square" + i].isVisible = true;
			if (i <= resistance)
			{
				images["bestiary_resistance_square" + i].color = GetColorForNumber(resistance);
			}
			else
			{
				images["bestiary_resistance_square" + i].isVisible = false;
			}
		}

		int armor = 1;
		for (int i = 1; i <= 5; i++)
		{
			images["bestiary_armor_square" + i].isVisible = true;
			if (i <= armor)
			{
				images["bestiary_armor_square" + i].color = GetColorForNumber(armor);
			}
			else
			{
				images["bestiary_armor_square" + i].isVisible = false;
			}
		}
	}
	
	/// <summary>
	/// Same layout as PopulateBearStats, with the eagle's values and unseen check.
	/// </summary>
	void PopulateEagleStats()
	{
		if (!Player.HasSeenBoss(LevelModel.BossType.eagle))
		{
			PopulateStats(null);
			return;
		}
		labels["animal_name"].text = "Talon";
		labels["flavor"].text = "CHICK CHICK BOOM";
		labels["description_one"].text = "Every day is";
		labels["description_two"].text = "the 4th of July.";
		
		int health = 5;
		for (int i = 1; i <= 5; i++)
		{
			images["bestiary_health_square" + i].isVisible = true;
			if (i <= health)
			{
				images["bestiary_health_square" + i].color = GetColorForNumber(health);
			}
			else
			{
				images["bestiary_health_square" + i].isVisible = false;
			}
		}
		
		int speed = 5;
		for (int i = 1; i <= 5; i++)
		{
			images["bestiary_speed_square" + i].isVisible = true;
			if (i <= speed)
			{
				images["bestiary_speed_square" + i].color = GetColorForNumber(speed);
			}
			else
			{
				images["bestiary_speed_square" + i].isVisible = false;
			}
		}
		
		int range = 4;
		for (int i = 1; i <= 5; i++)
		{
			images["bestiary_range_square" + i].isVisible = true;
			if (i <= range)
			{
				images["bestiary_range_square" + i].color = GetColorForNumber(range);
			}
			else
			{
				images["bestiary_range_square" + i].isVisible = false;
			}
		}
		
		int damage = 5;
		for (int i = 1; i <= 5; i++)
		{
			images["bestiary_damage_square" + i].isVisible = true;
			if (i <= damage)
			{
				images["bestiary_damage_square" + i].color = GetColorForNumber(damage);
			}
			else
			{
				images["bestiary_damage_square" + i].isVisible = false;
			}
		}
		
		int resistance = 2;
		resistance = Mathf.Max(0, resistance) + 1;
		for (int i = 1; i <= 5; i++)
		{
			images["bestiary_resistance_square" + i].isVisible = true;
			if (i <= resistance)
			{
				images["bestiary_resistance_square" + i].color = GetColorForNumber(resistance);
			}
			else
			{
				images["bestiary_resistance_square" + i].isVisible = false;
			}
		}

		int armor = 1;
		for (int i = 1; i <= 5; i++)
		{
			images["bestiary_armor_square" + i].isVisible = true;
			if (i <= armor)
			{
				images["bestiary_armor_square" + i].color = GetColorForNumber(armor);
			}
			else
			{
				images["bestiary_armor_square" + i].isVisible = false;
			}
		}
	}
	
	/// <summary>
	/// Fills the panel from a creep model when it has been seen; otherwise shows question-mark
	/// placeholders with every stat square hidden and reset to white.
	/// </summary>
	void PopulateStats(CreepModel cm)
	{
		if (cm != null)
		{
			List<string> plains = new List<string>();
			plains.Add("prairiedog");
			plains.Add("badger");
			plains.Add("skunk");
			
			List<string> mountains = new List<string>();
			mountains.Add("bobcat");
			mountains.Add("bighorn");
			mountains.Add("porcupine");
			
			// A name in neither list hides both backgrounds; with a null model they keep whatever
			// the caller set.
			images["bestiary_plainsBKG"].isVisible = plains.IndexOf(cm.name) >= 0;
			images["bestiary_mountainBKG"].isVisible = mountains.IndexOf(cm.name) >= 0;
		}
		
		if(Player.HasSeenCreep(cm))
		{
			labels["animal_name"].text = cm.displayName;
			labels["flavor"].text = cm.flavorText;
			labels["description_one"].text = cm.description1;
			labels["description_two"].text = cm.description2;
			
			// Scales each stat to a square count: 4 x value / max, truncated, floored at 0, plus
			// 1. Health at half of MAX_HEALTH gives 2 + 1 = 3 yellow squares, and at MAX_HEALTH 5
			// red. A value above the max yields more than 5, which still draws five red squares.
			int health = Mathf.Max(0, (int)(4f * cm.health / CreepModel.MAX_HEALTH)) + 1;
			for (int i = 1; i <= 5; i++)
			{
				images["bestiary_health_square" + i].isVisible = true;
				if (i <= health)
				{
					images["bestiary_health_square" + i].color = GetColorForNumber(health);
				}
				else
				{
					images["bestiary_health_square" + i].isVisible = false;
				}
			}
			
			int speed = Mathf.Max(0, (int)(4f * cm.velocity / CreepModel.MAX_SPEED)) + 1;
			for (int i = 1; i <= 5; i++)
			{
				images["bestiary_speed_square" + i].isVisible = true;
				if (i <= speed)
				{
					images["bestiary_speed_square" + i].color = GetColorForNumber(speed);
				}
				else
				{
					images["bestiary_speed_square" + i].isVisible = false;
				}
			}
			
			int range = Mathf.Max(0, (int)(4f * cm.attackRange / CreepModel.MAX_RANGE)) + 1;
			for (int i = 1; i <= 5; i++)
			{
				images["bestiary_range_square" + i].isVisible = true;
				if (i <= range)
				{
					images["bestiary_range_square" + i].color = GetColorForNumber(range);
				}
				else
				{
					images["bestiary_range_square" + i].isVisible = false;
				}
			}
			
			// Reads DisplayDamage rather than a raw damage field.
			int damage = Mathf.Max(0, (int)(4f * cm.DisplayDamage/ CreepModel.MAX_DAMAGE)) + 1;
			for (int i = 1; i <= 5; i++)
			{
				images["bestiary_damage_square" + i].isVisible = true;
				if (i <= damage)
				{
					images["bestiary_damage_square" + i].color = GetColorForNumber(damage);
				}
				else
				{
					images["bestiary_damage_square" + i].isVisible = false;
				}
			}
			
			int resistance = Mathf.Max(0, (int)(4f * cm.resistance / CreepModel.MAX_RESISTANCE)) + 1;
			for (int i = 1; i <= 5; i++)
			{
				images["bestiary_resistance_square" + i].isVisible = true;
				if (i <= resistance)
				{
					images["bestiary_resistance_square" + i].color = GetColorForNumber(resistance);
				}
				else
				{
					images["bestiary_resistance_square" + i].isVisible = false;
				}
			}

			int armor = Mathf.Max(0, (int)(4f * cm.armor / CreepModel.MAX_ARMOR)) + 1;
			for (int i = 1; i <= 5; i++)
			{
				images["bestiary_armor_square" + i].isVisible = true;
				if (i <= armor)
				{
					images["bestiary_armor_square" + i].color = GetColorForNumber(armor);
				}
				else
				{
					images["bestiary_armor_square" + i].isVisible = false;
				}
			}
		}
		else
		{
			labels["animal_name"].text = "??????";
			labels["flavor"].text = "???? ????????? ????";
			labels["description_one"].text = "?? ??? ? ???? ??? ?????? ??????";
			labels["description_two"].text = "??? ???? ???? ?? ???????? ?? ?????????";
			
			for (int i = 1; i <= 5; i++)
			{
				images["bestiary_health_square" + i].isVisible = false;
				images["bestiary_health_square" + i].color = Color.white;
				images["bestiary_speed_square" + i].isVisible = false;
				images["bestiary_speed_square" + i].color = Color.white;
				images["bestiary_range_square" + i].isVisible = false;
				images["bestiary_range_square" + i].color = Color.white;
				images["bestiary_damage_square" + i].isVisible = false;
				images["bestiary_damage_square" + i].color = Color.white;
				images["bestiary_resistance_square" + i].isVisible = false;
				images["bestiary_resistance_square" + i].color = Color.white;
				images["bestiary_armor_square" + i].isVisible = false;
				images["bestiary_armor_square" + i].color = Color.white;
			}
		}
	}
	
	void Update()
	{
		// Moves the strip only on frames where the scroller's Update returns true, negating its
		// position to get x.
		if (scroller != null && scroller.Update())
		{
			scroll.x = -scroller.GetPos();
		}
	}
	
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		// Update runs only while on stage; HandleRemovedFromStage unhooks it again.
		Futile.instance.SignalUpdate += Update;
	}
	
	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		Futile.instance.SignalUpdate -= Update;
	}
	
	/// <summary>
	/// Maps a square count to a tint: 1-2 green, 3-4 yellow, and 5 or any other value, including 0,
	/// red.
	/// </summary>
	Color GetColorForNumber(int num)
	{
		switch (num)
		{
			case 1:
				return Color.green;
			case 2:
				return Color.green;
			case 3:
				return Color.yellow;
			case 4:
				return Color.yellow;
			case 5:
				return Color.red;
			default:
				return Color.red;
		}
	}
}
