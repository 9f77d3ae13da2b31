/*
 * A creep whose charge follows fixed phases: startCharge shows the attack animation and arms the
 * base charge, and Update then calls handleCharge, which sets y from progress through attackRate.
 */
using UnityEngine;

public class BighornCreep : Creep {
    public const int BIGHORN_ID = 20;

    public BighornCreep(float x, float y) : base(BIGHORN_ID, x, y) {
    }

    public override void startCharge() {
        state = STATE_ATTACKING;
		base.startCharge();
	}

	public override void handleCharge(float dt) {
		if (!isCharging) {
			return;
		}
		float modifier = Mathf.Max(1, ChallengeModel.ModifierFor("superfast"));
		float modifiedAttackRate = model.attackRate / modifier;
		// Progress below 0.05 holds at attackY, up to 0.15 slides to -150, up to 0.25 melees once
		// and holds, up to 0.65 returns, and then the charge ends; e.g. rate 2000 ms at 0.2 s
		// gives 0.1, remapped to 0.5.
		float percentAttacked = attackTime * 1000 / modifiedAttackRate;
		if (percentAttacked < .05f) {
			y = attackY;
		}
		else if (percentAttacked < .15f) {
			percentAttacked = (percentAttacked - 0.05f) / .1f;
			y = (1 - percentAttacked) * attackY - (percentAttacked * 150);
		}
		else if (percentAttacked < .25f) {
			if (!didAttack) {
				didAttack = true;
				handleMelee();
			}
			y = -150;
		}
		else if (percentAttacked < .65f) {
			percentAttacked = (percentAttacked - 0.25f) / .4f;
			y = percentAttacked * attackY - (1 - percentAttacked) * 150;
		}
		else {
			isCharging = false;
		}
	}
}
