/*
 * Adds a pounce state with its own animation and sound, and times the pounce curve by the
 * animation's frame rate instead of attackRate.
 */
using UnityEngine;

public class BobcatCreep : Creep {
    public const int BOBCAT_ID = 21;
	public const int BOBCAT_POUNCE = STATE_IDLE + 1;

    public BobcatCreep(float x, float y) : base(BOBCAT_ID, x, y) {
        AddState(BOBCAT_POUNCE, "bobcat_attackCycle");
    }

    public override void startPounce() {
		FSoundManager.PlaySound("bobcat_pounce");
		state = BOBCAT_POUNCE;
		base.startPounce();
	}

	public override void handlePounce(float dt) {
		float modifier = Mathf.Max(1, ChallengeModel.ModifierFor("superfast"));
		// Twenty times frameRate, e.g. 30 gives 600, divided by superfast floored at 1; Update
		// calls this only while isPouncing is set.
		float modifiedAttackRate = (20f * animation.frameRate / modifier);
		float percentAttacked = attackTime * 1000 / modifiedAttackRate * 2;
		int pouncePow = 3;
		if (percentAttacked < 1.0f) {
			y = damY / 2 * Mathf.Pow(percentAttacked, pouncePow) + attackY;
		} else {
			percentAttacked -= 2;
			y = damY / 2 * (Mathf.Pow(percentAttacked, pouncePow) + 2) + attackY;
		}
		if (y <= damY) {
			handleMelee();
		}
	}
}
