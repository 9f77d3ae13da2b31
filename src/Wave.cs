/*
This class represents a wave of enemies to slay
*/

using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Holds the creeps of one level in five lanes, removes dead ones, routes bullet hits by lane, and
/// owns the WaveMaker that spawns each wave and shows its countdown.
/// </summary>
public class Wave : FContainer
{
	private const int CREEP_ID = 13;
	/// <summary>
	/// One list per lane, indexed 0 to 4; a creep spawned from row i of a wave grid goes into list
	/// i.
	/// </summary>
	public List<Creep>[] creeps;
	/// <summary>
	/// Dead creeps are gathered here while the lane lists are being iterated and are removed only
	/// after the loops, because a list can't be changed inside its own foreach.
	/// </summary>
	private List<Creep> morgue;
	public WaveMaker waveMaker;
	private FLabel waveLabel;
	
	/// <summary>
	/// One 2D grid per wave, indexed [lane, column], holding creep ids where 0 means no creep.
	/// </summary>
	private int[][,] level;
	
	public FContainer flyingCreeps;

	/// <summary>
	/// Each lane rect is 20 px wide and tall enough to cover any height; lane 0 spans x -120 to
	/// -100, centred on the spawn x of 55*0-110 = -110, and likewise -55, 0, 55 and 110 for lanes 1
	/// to 4.
	/// </summary>
	private Rect lane0 = new Rect(-120, -10000f, 20f, 20000.0f);
	private Rect lane1 = new Rect(-65, -10000f, 20f, 20000.0f);
	private Rect lane2 = new Rect(-10, -10000f, 20f, 20000.0f);
	private Rect lane3 = new Rect(45, -10000f, 20f, 20000.0f);
	private Rect lane4 = new Rect(100, -10000f, 20f, 20000.0f);
	
	public event MoneyOrderRequest moneyOrder;
    public event BulletRequest bulletOrder;
	
	/// <summary>
	/// Static hook raised with a creep's model name when that creep is found dead.
	/// </summary>
	public static OnCreepDeathHandler OnCreepDeath;
	
	private int[][,] paramWaveSet;
	
	public Wave(int[][,] waveSet = null)
    {
		paramWaveSet = waveSet;
		
        // The lane lists and morgue are created before the null check, so the exception below
        // leaves them built.
        creeps = new List<Creep>[5];

        for (int i = 0; i < 5; i++)
        {
            creeps[i] = new List<Creep>();
        }

        morgue = new List<Creep>();
		
		if(waveSet == null)
		{
			throw new FutileException("waveSet == null!");
		}
		
		level = waveSet;
		
		waveLabel = new FLabel("KTF-Roadbrush","GET READY");
		waveLabel.y = Futile.screen.halfHeight - 50;
		waveLabel.x = 35 - Futile.screen.widescreenHalfWidth;
		waveLabel.color = Color.black;
		waveLabel.alignment = FLabelAlignment.Left;
		waveLabel.scale = 0.5f;
		
		flyingCreeps = new FContainer();
		flyingCreeps.SetPosition(GetPosition());
		// Scales content to screen height against 1136: a 1136 px screen gives 2, a 568 px screen
		// gives 1.
		flyingCreeps.scale = 2 * Futile.screen.height / 1136f;
		
		AddChild(waveLabel);
		
		scale = 2 * Futile.screen.height / 1136f;
    }
	
	public bool HasLevelStarted()
	{
		return waveMaker.HasLevelStarted();
	}
	
	/// <summary>
	/// The old label leaves this container and its text moves to the new label, which is not added
	/// here, so the caller places it.
	/// </summary>
	public void SetWaveLabel(FLabel label)
	{
		RemoveChild(waveLabel);
		label.text = waveLabel.text;
		waveLabel = label;
	}

    /// <summary>
    /// Must run before Update, HandleTouch or any method that reads waveMaker; it also adds
    /// flyingCreeps to this Wave's container, so the Wave must already be in one.
    /// </summary>
    public void Initialize()
    {
        waveMaker = new WaveMaker(level, this);
        waveMaker.y = Futile.screen.halfHeight - 30;
		container.AddChild(flyingCreeps);
		
        LevelScreen.waveMakerLayer.AddChild(waveMaker);
    }

    public void Update(float dt)
    {
        // The wave maker runs first so creeps spawned this frame are in the lane lists before they
        // are updated.
        waveMaker.Update();
        for (int lane = 0; lane < creeps.Length; lane++)
        {
            List<Creep> lc = creeps[lane];
            foreach (Creep c in lc)
            {
                if (!c.IsDead())
                {
                    c.Update(dt);
                }
                else
                {
					//this hook is for tutorials!
					if(OnCreepDeath != null)
						OnCreepDeath(c.model.name);
					
                    // A dead creep is removed later this same frame, so the hook above fires once
                    // per creep.
                    morgue.Add(c);
                }
            }

            // reorder draw depth by height every few frames
            if (Time.frameCount % 15 == 0)
            {
                // Sorting by ascending y and sending each creep to the back in that order leaves
                // the highest creep at the very back, so lower creeps draw in front.
                creeps[lane] = lc.OrderBy(x => x.y).ToList();
                foreach (Creep c in creeps[lane])
                {
                    c.MoveToBack();
                }
            }
        }

        foreach (Creep c in morgue)
        {
            creeps[c.GetLane()].Remove(c);
            c.CleanUp();
			c.RemoveFromContainer();
            // Keeps WaveMaker's live count in step with the lane lists; tutorials and the
            // countdown read it.
            waveMaker.liveCreepCount--;
        }

        morgue.Clear();

        int sum = 0;
        for (int i = 0; i < creeps.Length; i++)
        {
            sum += creeps[i].Count;
        }

        // All lanes empty and no creep still to spawn in this wave: the next wave's countdown
        // starts at once.
        if (sum == 0 && waveMaker.GetEnemiesLeftInWave() == 0)
        {
            waveMaker.NextWave();
        }
    }

    public int CurrentWave()
    {
        return waveMaker.CurrentWave();
    }
	
	public Creep NearestCreepToPoint(Vector2 hit)
	{
		Creep closest = null;
        // Starts high so the first creep checked always becomes the closest; with no creeps the
        // result is null.
        float dist = 10000000;
		
		for(int i = 0; i < 5; i++)
		{
			foreach(Creep c in creeps[i])
			{
				float d = Vector2.Distance(hit, c.GetPosition());
								
                if (closest == null || d < dist)
                {
                    closest = c;
                    dist = d;
                }
			}
		}

        Debug.Log("CREEP " + closest + " IS CLOSEST AT " + dist + " PX");
        return closest;
	}
	
	public List<Creep> GetAllCreeps()
	{
		List<Creep> _creeps = new List<Creep>();
		
        for (int a = 0; a < 5; a++)
        {
            foreach (Creep thisCreep in creeps[a])
            {
                _creeps.Add(thisCreep);
            }
        }
			
		return _creeps;
	}
			
    public void TakeDamage(Bullet b)
    {
        // Each lane is tested on its own, so a bullet touching two lane rects is resolved by the
        // creeps in both lanes.
        if (b.CheckCollision(lane0))
        {
            foreach (Creep c in creeps[0])
            {
                c.ResolveBullet(b);
            }
        }

        if (b.CheckCollision(lane1))
        {
            foreach (Creep c in creeps[1])
            {
                c.ResolveBullet(b);
            }
        }

        if (b.CheckCollision(lane2))
        {
            foreach (Creep c in creeps[2])
            {
                c.ResolveBullet(b);
            }
        }

        if (b.CheckCollision(lane3))
        {
            foreach (Creep c in creeps[3])
            {
                c.ResolveBullet(b);
            }
        }

        if (b.CheckCollision(lane4))
        {
            foreach (Creep c in creeps[4])
            {
                c.ResolveBullet(b);
            }
        }
    }

    public void HandleTouch(FTouch touch)
    {
		// When the panel is not clickable, any touch just releases it.
		if(waveMaker.IsClickable())
		{
        	if (touch.phase == TouchPhase.Ended)
        	{
        	    waveMaker.Release();
        	}
        	else if (waveMaker.IsGrabbed())
        	{
        	    waveMaker.Drag(touch.position);
        	}
		}
		else
		{
			waveMaker.Release();
		}
    }

    private bool MoneyOrder(int value, bool doDeduct = true)
    {
        // Creeps subscribe to this through WaveMaker; with no listener the order fails and returns
        // false.
        if (moneyOrder != null)
        {
            return moneyOrder(value, doDeduct);
        }

        Debug.Log("Wave could not find a way to deliver money orders!");
        return false;
    }

    private void BulletOrder(Bullet b)
    {
        if (bulletOrder != null)
        {
            bulletOrder(b);
        }
        else
        {
            Debug.Log("Wave has no way to create new bullets!");
        }
    }
	
	public Wave Recreate()
	{
		// Builds a fresh Wave from the same grids; it needs its own Initialize call.
		return new Wave(paramWaveSet);
	}
	
	public bool IsFinished()
	{
		// Aggregate starts at true and ANDs in each lane's emptiness, so this holds only when
		// every wave has spawned and all five lanes are empty.
		if(waveMaker.IsFinished() && creeps.Aggregate(true, (curr, next) => { return curr && next.Count == 0;}))
		{
			return true;
		}
		
		return false;
	}
	
    /// <summary>
    /// Runs the spawn timeline for the waves, the twelve-segment countdown, the preview of the next
    /// wave's creeps and the slide-down panel the player can tap or drag.
    /// </summary>
    public class WaveMaker : FContainer
    {
        /// <summary>
        /// Seconds between spawned grid columns, before scaling by multiplier.
        /// </summary>
        private const float INTERVAL = 1.25f;
		
        public const float ICON_RADIUS = 35.0f;
        public const float CLICK_TIME = 0.25f;
        public const float DRAG_THRESHOLD = 10.0f;
		
		public delegate void OnLevelStartedEarlyHandler(int currentWave, int totalWaves);
		public static OnLevelStartedEarlyHandler OnLevelStartedEarly;
		
        /// <summary>
        /// Time at which the current wave starts spawning; birthday minus Time.time is the
        /// countdown shown by the indicator.
        /// </summary>
        private float birthday;
        /// <summary>
        /// Last wave a tutorial hint was started for, so each hint starts only once.
        /// </summary>
        private int hintWave = -1;
		
        private float grabTime;

        /// <summary>
        /// Scales every interval and countdown: 1 normally, or 0.75 when the "theykeepcoming"
        /// challenge is active with a tweakValue of 0.25.
        /// </summary>
        private float multiplier;
		
		private float tapToStartScale;
        private int[][,] waves;
        private int frame;
        private int wave;
        private Wave context;
        private FSprite[] indicator;
        private FContainer preview;

        public GameScreen backdrop;
        private bool grabbed;
        public int liveCreepCount;
        /// <summary>
        /// The panel's shown position, captured before backdrop.y is reset to 0; AnimateIn tweens
        /// to it and AnimateOut back to 0.
        /// </summary>
        private float yPosition;

        private bool isAnimating = false;
        private DragState dragState = DragState.Grabbed;
        private float dragY = 0;
		
		private FSprite previewBackdrop;

        public WaveMaker(int[][,] waves, Wave context)
        {
            backdrop = new GameScreen("previewWave");
            if(Futile.resourceSuffix == "_iphone5") 
            {
                backdrop.y -= 102;
            } 
            else 
            {
                backdrop.y -= 250;
            }
            AddChild(backdrop);
            yPosition = backdrop.y;
            backdrop.y = 0;

            // First countdown is 20 seconds.
            birthday = Time.time + 20;

            this.waves = waves;
            this.context = context;
            frame = 0;
			
			// With "changeofplans" active, the first wave grid is skipped.
			wave = ChallengeModel.IsChallengeActive ("changeofplans") ? 1 : 0;

            grabbed = false;

            indicator = new FSprite[12];
            for (int i = 0; i < 12; i++)
            {
                // Segments are named timer_segment_01 to timer_segment_12 through the two-digit
                // format.
                indicator[i] = backdrop.images["timer_segment_" + (i + 1).ToString("D2")];
            }
			
			//background
			previewBackdrop = new FSprite("turret1_hp_bkg");
			previewBackdrop.y = previewBackdrop.height / 2 + 70;
			
			//preview (little creeps)
            preview = new FContainer();
			preview.y = previewBackdrop.y;
            AddChild(preview);

            preview.scale = 2 * Futile.screen.height / 1136f;
			
			backdrop.buttons["next_wave_bkg"].SignalPress += (FButton b1) => {
				this.Grab();
			};
			
			backdrop.buttons["next_wave_bkg"].SignalRelease += (FButton b2) => {
				// Only a tap shorter than CLICK_TIME starts the wave; a longer hold is treated as
				// a drag.
				if(GrabTime() < CLICK_TIME)
				{
					PlaygroundSDK.LogEvent(LevelScreen.gameplayEventType,
	                                        "early_wave",
	                                        LevelScreen.currentLevelScreen.model.name,
	                                        "wave:" + wave);

					if (wave == 0)
                	{
                	    TutorialManager.SetEvent("wavestart", true);
                	}
					else if(wave == 1)
					{
						TutorialManager.SetEvent("nextwave", true);
					}
					
					this.BeginWave();
					System.GC.Collect();
				}
			};
			
			tapToStartScale = backdrop.labels["tap_to_start"].scale;
			
			multiplier = 1.0f - ChallengeModel.ModifierFor("theykeepcoming");
			
			LoadPreview();
        }

        public void Update()
        {
			// Last wave: the label pulses between 1.0 and 1.2 times its base scale once a second.
			if(wave == waves.GetLength(0) - 1)
			{
				if(backdrop.labels["tap_to_start"].text != "Final wave!")
				{
					backdrop.labels["tap_to_start"].text = "Final wave!";
					backdrop.labels["tap_to_start"].isVisible = true;
				}
				
				backdrop.labels["tap_to_start"].scale = tapToStartScale * (1.1f + 0.1f * Mathf.Sin(2 * Mathf.PI * Time.time));
				backdrop.labels["tap_to_start"].color = new Color(1.0f, 0.28125f, 0.28125f);
			}
			
			if(wave == 0 || (ChallengeModel.IsChallengeActive ("changeofplans") && wave == 1))
			{
                // Before the level starts, the prompt blinks, shown on even whole seconds while
                // the countdown is positive.
                if (birthday - Time.time > 0 && (int)Time.time % 2 == 0)
				{
	            	backdrop.labels["tap_to_start"].isVisible = true;
				}
				else
				{
					backdrop.labels["tap_to_start"].isVisible = false;
				}
			}
			
			if(wave == 0 && birthday - Time.time > 0)
			{
				// On wave 0 the countdown keeps being pushed back to 19.99 seconds, so the first
				// wave waits for a tap that calls BeginWave.
				birthday = Time.time + 19.99f;
			}
			
            // Each wave's hint is started once, not on every frame of the pause.
            if (wave == 1 && hintWave != wave && liveCreepCount == 0 && TutorialManager.GetEvent("drag"))
            {
                hintWave = wave;
                ScreenManager.coroutineHandler.StartCoroutine(DelayTutorialDrag());
            }
			
            if (wave == 4 && hintWave != wave && liveCreepCount == 0 && TutorialManager.GetEvent("upgrade"))
            {
                hintWave = wave;
                ScreenManager.coroutineHandler.StartCoroutine(DelayTutorialUpgrade());
            }

            // indicator stuff
            bool engage = false;
            for (int i = 0; i < indicator.Length; i++)
            {
                // Segment i shows while the remaining fraction of 20*multiplier, times 12, exceeds
                // i; with multiplier 1 and 10 s left that is 6, so segments 0 to 5 show. After
                // NextWave the countdown is 25*multiplier, so nothing shows until it drops below
                // 20 s unless no creeps are alive.
                if (wave < waves.Length 
					&& birthday > Time.time 
					&& (birthday - Time.time < 20 || WaveIsDepleted()) 
					&& (birthday - Time.time) / (20 * multiplier) * indicator.Length > i)
                {
					engage = true;
                    indicator[i].isVisible = true;

                    if (!isAnimating && wave != 0)
                    {
                        AnimateIn();
                    }
                }
                else
                {
                    indicator[i].isVisible = false;
                }
            }

            // With no segment visible, the panel slides back out.
            if (!engage)
            {
                AnimateOut();
            }

            if (!IsGrabbed())
            {
                // When not held, the panel eases up 10% of the remaining distance per frame toward
                // widescreenHalfHeight - 30; it is never pushed down here.
                if (y < Futile.screen.widescreenHalfHeight - 30)
                {
                    y += 0.1f * (Futile.screen.widescreenHalfHeight - 30 - y);
                }
            }

            // no more waves, creating no more creeps                
            if (wave >= waves.Length)
            {
                return;
            }

            // otherwise spawn new creeps over time
            if (frame < waves[wave].GetLength(1) &&
                Time.time > birthday &&
                (int)((Time.time - birthday) / (multiplier * INTERVAL)) == frame)
            {
                for (int i = 0; i < waves[wave].GetLength(0); i++)
                {
                    if (waves[wave][i, frame] != 0)
                    {
                        // Row i of the grid is the lane; x runs from -110 to 110 in steps of 55,
                        // matching the lane rects.
                        Creep c = Creep.Create(waves[wave][i, frame], 55.0f * i - 110, 309);
                        c.moneyOrder += context.MoneyOrder;
                        c.bulletOrder += context.BulletOrder;
						
						if(c.IsFlying)
						{
							context.flyingCreeps.AddChild(c);
						}
						else
							context.AddChild(c);
						
						// Flying creeps sit in a different display container but still belong to
						// lane i for damage and counts.
						context.creeps[i].Add(c);
                        liveCreepCount++;
                    }
                }
				
				if(frame == 0)
				{
					context.waveLabel.text = "WAVE " + (wave + 1) + "/" + waves.Length;
				}
				
				// Raised for every column spawned, not only the first.
				if(OnLevelStartedEarly != null)
					OnLevelStartedEarly(wave + 1, waves.Length);

                frame++;
            }
            else if (frame >= waves[wave].GetLength(1))
            {
                NextWave();
            }
        }

        public void NextWave()
        {
            // Next countdown is 25 seconds times multiplier; wave may pass waves.Length, which
            // Update, LoadPreview and IsFinished check.
            birthday = Time.time + multiplier * 25;
            frame = 0;
            wave++;
            LoadPreview();
        }
		
		public int GetEnemiesLeftInWave()
		{
			if(wave >= waves.Length) 
			{
				return 0;
			}
			
			int count = 0;
			
			// Counts non-zero cells in the columns not yet spawned, reading five rows per column.
			for(int i = frame; i < waves[wave].GetLength(1); i++)
			{	
				for(int j = 0; j < 5; j++)
				{
					if(waves[wave][j, i] != 0)
					{
						count++;
					}
				}
			}
			return count;
		}

        private void AnimateOut()
        {
            isAnimating = false;
            Go.to(backdrop, CLICK_TIME, new TweenConfig().floatProp("y", 0).setEaseType(EaseType.BounceOut));
        }

        public void AnimateIn()
        {
            isAnimating = true;
            // When the panel finishes sliding in, the last wave plays a horn and wave 1 queues its
            // tutorial.
            Go.to(backdrop, CLICK_TIME, new TweenConfig().floatProp("y", yPosition).setEaseType(EaseType.BounceIn).onComplete((t) =>
            {
                if (wave == waves.Length - 1)
                {
                    FSoundManager.PlaySound("daily_challenge_horn");
                }

                else if (wave == 1)
                {
                    ScreenManager.coroutineHandler.StartCoroutine(DelayTutorialNextWave());
                }
            }));
        }

        /// <summary>
        /// Shows one icon per distinct creep id in the current wave with an "NX" count label,
        /// spaced 40 px apart from x = -80; for instance, four of one id and two of another give
        /// two icons labelled 4X and 2X.
        /// </summary>
        private void LoadPreview()
        {
            // clear previous preview children
            preview.RemoveAllChildren();

            // get counts of each enemy as to not show multiples
            Dictionary<int, int> countMap = new Dictionary<int, int>();
			
            if (wave < waves.Length && waves[wave].Length > 0)
            {
                int c;
                int[,] waveArr = waves[wave];
				
                int d1;
                int d1Max = waveArr.GetLength(0);
				
                int d2;
                int d2Max = waveArr.GetLength(1);
                for(d1 = 0; d1 < d1Max; d1++)
				{
					for(d2 = 0; d2 < d2Max; d2++)
					{
						c = waveArr[d1,d2];
	                    if (c != 0)
	                    {
	                        if (countMap.ContainsKey(c))
	                        {
	                            countMap[c]++;
	                        }
	                        else
	                        {
	                            countMap.Add(c, 1);
	                        }
	                    }
					}
                }

            }
			
            float xOffset = -80.0f;
            foreach (int i in countMap.Keys)
            {
                Creep c = new Creep(i, xOffset, 0, false);
                c.animation.advanceTime(0);
                c.animation.stop(true);

                preview.AddChild(c);

                FLabel text = new FLabel("KTF-Roadbrush", countMap[i] + "X");
                text.scale = 0.125f * Futile.resourceScale;
                text.x = xOffset;
                text.y = -30;

                preview.AddChild(text);

                xOffset += 40;
            }
			
			// Nothing to preview, because the wave is empty or past the last one: the countdown
			// ends at once.
			if(xOffset == -80.0f)
			{
				birthday = Time.time;
			}
		}

        public bool IsClickable()
        {
            // Depends on the twelfth segment's alpha, not on its visibility.
            return indicator[11].alpha == 1;
        }
        public void BeginWave()
        {
            if (birthday > Time.time)
            {
                // Early-start bonus: 5 * wave * remaining / (20*multiplier), truncated; wave 2
                // with 10 s left and multiplier 1 gives 5, and wave 0 always gives 0.
                int bonus = (int)(5f * wave * (birthday - Time.time) / (20 * multiplier));
				
                context.MoneyOrder(bonus);
				
				if(bonus != 0)
				{
					GameScreen dc = new GameScreen("deathCoin");
                    dc.AddAnimationGuide("intro", "deathCoin_intro", "position", "in");

                    dc.labels["death_value"].text = string.Empty + bonus;
           
                    dc.animations["intro"].prep().animation.playOnceThenCache(true);
                    dc.RemoveAfterFrames(120);
										
					dc.SetPosition(GetPosition());
                    // Popup placement differs by resource set; resource sets without "iphone" in
                    // their suffix get the popup 220 px lower.
                    if (!Futile.resourceSuffix.Contains("iphone")) {
                        dc.y -= 220;
                    }

                    Futile.stage.AddChild(dc);
				}

                FButton boostButton;
                for (int slot = 0; slot < BoostModel.slots.Length; slot++)
                {
                    if (LevelScreen.currentLevelScreen.interfaceScreen.buttons.ContainsKey("booster" + slot + "_silver"))
                    {
                        boostButton = LevelScreen.currentLevelScreen.interfaceScreen.buttons["booster" + slot + "_silver"];
                        // Advances each booster's wipe once per frame the skipped countdown would
                        // have taken, so its cooldown display keeps pace with the skipped time.
                        for (int j = 0; j < (birthday - Time.time) / Time.deltaTime && boostButton.HasWipeSprite; j++)
                        {
                            boostButton.UpdateWipeSprite();
                        }
                    }

                    if (LevelScreen.currentLevelScreen.interfaceScreen.buttons.ContainsKey("booster" + slot + "_gold"))
                    {
                        boostButton = LevelScreen.currentLevelScreen.interfaceScreen.buttons["booster" + slot + "_gold"];
                        for (int j = 0; j < (birthday - Time.time) / Time.deltaTime && boostButton.HasWipeSprite; j++)
                        {
                            boostButton.UpdateWipeSprite();
                        }
                    }
                }

                // Countdown ends now, so spawning starts on the next Update.
                birthday = Time.time;
            }
            AnimateOut();
        }

        public bool IsFinished()
        {
            return wave >= waves.Length;
        }

        public int CurrentWave()
        {
            return wave;
        }

        public void Grab()
        {
            // Resets the drag state so the next Drag call only records the starting y.
            grabbed = true;
            dragState = DragState.Grabbed;
            grabTime = Time.time;
        }

        public void Release()
        {
            grabbed = false;
        }

        public bool IsGrabbed()
        {
            return grabbed;
        }

        public float GrabTime()
        {
            return Time.time - grabTime;
        }

        public void Drag(Vector2 destination)
        {
			// Panel travel is 180 px on the "_iphone5" resource set and 260 px otherwise, where
			// the touch y is also offset by 30.
			float MOVE_Y = Futile.resourceSuffix == "_iphone5" ? 180f : 260f;
			float y = destination.y + (MOVE_Y == 180 ? 0 : 30);
			
            // The panel follows the finger only after it has moved more than DRAG_THRESHOLD (10
            // px) from the first recorded y, so a tap doesn't jitter it.
            if (dragState == DragState.Grabbed)
            {
                dragY = y;
                dragState = DragState.SetPosition;
            }
            else if (dragState == DragState.SetPosition)
            {
                if (Mathf.Abs(dragY - y) > DRAG_THRESHOLD)
                {
                    dragState = DragState.Dragging;
                }
            }
            else if (dragState == DragState.Dragging)
            {
                this.y = y;
            }
			
			// Above widescreenHalfHeight - 60 it snaps to the resting height of -30; below that it
			// is clamped to MOVE_Y under the top.
			if(this.y > Futile.screen.widescreenHalfHeight - 60)
			{
				this.y = Futile.screen.widescreenHalfHeight - 30;
			}
			else if(this.y < Futile.screen.widescreenHalfHeight - MOVE_Y)
			{
				this.y = Futile.screen.widescreenHalfHeight - MOVE_Y;
			}
			
        }
		
        public bool HasLevelStarted()
        {
            // Not started while the first playable wave's countdown is still running.
            if ((wave == 0 || (ChallengeModel.IsChallengeActive("changeofplans") && wave == 1)) && birthday - Time.time > 0)
            {
                return false;
            }
			
            return true;
        }
		
		public bool WaveIsDepleted()
		{
			return liveCreepCount == 0;
		}
		
		IEnumerator DelayTutorialNextWave() 
	    {
			// If the event is already set, waits one frame; then waits until no creeps are alive
			// before showing the hint.
			if(TutorialManager.GetEvent("nextwave"))
			{
				yield return null;
			}
			while(liveCreepCount > 0)
			{
				yield return new WaitForEndOfFrame();
			}
			TutorialManager.Show("nextwave", new object[] { backdrop.buttons["next_wave_bkg"] }, TutorialOverlay.Direction.Up);
		}
		
		IEnumerator DelayTutorialUpgrade()
	    {
			yield return new WaitForSeconds(1);
			
			List<object> guns = new List<object>();
			
			foreach(Turret t in LevelScreen.currentLevelScreen.dam.turrets)
			{
				// Invisible buttons cover each armed turret with index 4 or less; releasing any
				// one clicks its turret and removes all of them.
				if(t.HasGun() && t.GetIndex() <= 4)
				{
					FButton button = new FButton("btn_addTurret" + (t.GetIndex() + 1) + "_up");
					button.SetColors(Color.clear, Color.clear);
					t.AddChild(button);
					button.SignalRelease += (FButton b) => {
						((Turret)b.container).ReceiveClick();
						
						foreach(FButton gun in guns)
						{
							gun.ClearButtonDelegates();
							gun.RemoveFromContainer();
						}
					};
					guns.Add(button);
				}
			}
			
			if(guns.Count > 0)
			{
				TutorialManager.Show("upgrade", guns.ToArray(), TutorialOverlay.Direction.Down);
			}
			
		}
		
		IEnumerator DelayTutorialDrag()
	    {
			yield return new WaitForSeconds(6.0f);
			// Stops if the level or its turrets are gone after the six-second wait.
			if(LevelScreen.currentLevelScreen == null || LevelScreen.currentLevelScreen.dam == null || LevelScreen.currentLevelScreen.dam.turrets == null) {yield break;}
			
			FButton button = new FButton("btn_addTurret1_up");
			button.SetColors(Color.clear, Color.clear);
			LevelScreen.currentLevelScreen.dam.turrets[2].AddChild(button);
			button.SetPosition(Vector2.zero);
			// Pressing removes the invisible button and fires its release signal so the tutorial
			// sees it as tapped.
			button.SignalPress += (b) => {
					b.RemoveFromContainer();
					b.FireReleaseSignal();
			};
			TutorialManager.Show("drag", "tutorial_intro", button);
		}
		
		/// <summary>
		/// Grabbed records the start y, SetPosition waits for the threshold, and Dragging moves the
		/// panel.
		/// </summary>
		enum DragState
		{
			Grabbed, SetPosition, Dragging
		}
    }
	
	public delegate void OnCreepDeathHandler(string name);
}
