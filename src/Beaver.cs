/*
 * Shows a beaver repair animation at one of four dam hatches, then reports a heal at the chosen
 * spot through healTurret. The constructor reads hatch x positions from the dam metadata and
 * builds a left- and right-facing animation per hatch. SetDestination is accepted only after a
 * hidden timekeeper animation has been idle for over a second. It plays an animation, restarts the
 * timekeeper and arms a 0.5-second cooldown, and Update fires healTurret with 50 once that
 * cooldown crosses zero.
 */
using System;
using UnityEngine;

public class Beaver : FContainer {

	public static bool FROZEN = false;

	public const float UP = 180f;
	public const float DOWN = 0f;
	public const float LEFT = 90f;
	public const float RIGHT = 270f;

	public const float SECONDS_BETWEEN_HEALS = 1f;
	public const float HEAL_PER_SECOND = 50f;
	public const float MIN_HEAL = 1f;

	public const float BEAVER_MAX_WANDER = 117f;
	
	public Movie[] beaverRight;
	public Movie[] beaverLeft;
	public Movie beaverTimekeeper;

	private float cooldown;
	private float animationNotPlayingForSeconds;
	private Vector2 beaverDest;
	private readonly Vector2 DUMMY_DEST = new Vector2(10000, 10000);

	public static float[] positions;
	
	public event HealTurret healTurret;
	
	public Beaver() {
		// Children get scale 1/scale so they draw at their own size; e.g. a screen height of 1136
		// gives scale 0.5 and child scale 2.
		scale = 1136/(2*Futile.screen.height);
		MetaContainer damMeta = new MetaContainer("dam", false);
		y = 1136*damMeta.images["hatch1"].y/(2*Futile.screen.height);

		positions = new float[4];
		beaverDest = DUMMY_DEST;

		beaverRight = new Movie[4];
		beaverLeft = new Movie[4];
		
		for (int i = 0; i < 4; i ++){
			positions[i] = damMeta.images["hatch" + (i+1) ].x;
			
			beaverRight[i] = AnimationManager.GetAnimation("beaver_fix01");
			beaverRight[i].stop(true);
			beaverRight[i].x = positions[i]-2/scale;
			beaverRight[i].y = -8/scale;
			AddChild(beaverRight[i]);
			
			beaverLeft[i] = AnimationManager.GetAnimation("beaver_fix02");
			beaverLeft[i].stop(true);
			beaverLeft[i].x = positions[i]-2/scale;
			beaverLeft[i].y = -8/scale;
			AddChild(beaverLeft[i]);
			
			beaverRight[i].scale = 1/scale;
			beaverLeft[i].scale = 1/scale;
		}
		
		beaverTimekeeper = AnimationManager.GetAnimation("beaver_fix01");
		beaverTimekeeper.stop(true);

		damMeta = null;
	}

	public void Update() {
		// Fires only on the Update where cooldown passes from zero or above to below zero, so once
		// per accepted SetDestination.
		if (cooldown >= 0 && cooldown - Time.deltaTime < 0 && healTurret != null) {
			healTurret(50, beaverDest);
		}

		cooldown -= Time.deltaTime;
		
		if (beaverTimekeeper.isPlaying) {
			animationNotPlayingForSeconds = 0;
		} else {
			animationNotPlayingForSeconds += Time.deltaTime;
		}
	}
	
	public bool NeedsNewDestination() {
		// While the outtolunch challenge is active no destination is accepted.
		if (ChallengeModel.IsChallengeActive("outtolunch")) {
			return false;
		}
		return animationNotPlayingForSeconds > 1f;
	}

	public void SetDestination(Vector2 dest, int turretIndex) {
		dest = GlobalToLocal(dest);
		if(NeedsNewDestination() == false) {
			return;
		}

		beaverDest = dest;
		cooldown = 0.5f;
		
		// Indexes of 5 and above skip the visible animation but still restart the timekeeper.
		if (turretIndex < 5) {
			Movie movieToBePlayed = null;

			// Past the outer hatches the nearest one plays; between two hatches one of the two
			// animations facing that gap is picked at random, e.g. between hatches 0 and 1 either
			// right 0 or left 1.
			if (dest.x < positions[0]) {
				movieToBePlayed = beaverLeft[0];
			}else if(dest.x > positions[3]) {
				movieToBePlayed = beaverRight[3];
			}else if (dest.x < positions[1]) {
				if (UnityEngine.Random.value > .5f) {
					movieToBePlayed = beaverRight[0];	
				}else {
					movieToBePlayed = beaverLeft[1];	
				}
			}else if(dest.x > positions[2]) {
				if (UnityEngine.Random.value > .5f) {
					movieToBePlayed = beaverRight[2];	
				}else {
					movieToBePlayed = beaverLeft[3];	
				}
			}else if (UnityEngine.Random.value > .5f) {
				movieToBePlayed = beaverRight[1];	
			}else {
				movieToBePlayed = beaverLeft[2];	
			}

			movieToBePlayed.MoveToFront();
			movieToBePlayed.goTo(1, true);
			movieToBePlayed.playOnce(true);

			FSoundManager.PlaySound("Beaver_Fix_Squeak", 0.25f);
		}
		// Restarting the timekeeper keeps NeedsNewDestination false for its play time plus one
		// second.
		beaverTimekeeper.goTo(1, true);
		beaverTimekeeper.playOnce(true);
	}
}
