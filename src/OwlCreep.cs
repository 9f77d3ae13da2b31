/*
 * An owl whose attack runs from its animation labels: startCharge only shows the attack movie, the
 * spin label resets attackTime and arms the base charge, and that charge's melee jumps to Impact.
 * Reaching Impact before the melee loops back to just after spin, and the last frame returns to
 * idle.
 */
using UnityEngine;
public class OwlCreep : Creep {
    public const int OWL_ID = 19;
	public const string OWL_ATTACK_INTRO_A = "flap02";
	public const string OWL_ATTACK_INTRO_B = "show blades";
    public const string OWL_SPIN = "spin";
    public const string OWL_RECOVER = "Impact";

    public OwlCreep(float x, float y) : base(OwlCreep.OWL_ID, x, y) {

    }

    public override void startCharge() {
        state = Creep.STATE_ATTACKING;
		FSoundManager.PlaySound("OwlAttack1");
    }

    public override void handleMelee() {
        base.handleMelee();
		AudioClip clip = FSoundManager.PlaySound("OwlAttack2");
		FutileEffect.ActAfterSeconds(() => {
			FSoundManager.PlaySound("OwlAttack3");
		}, clip == null ? 1 : clip.length);
        animation.goTo(OWL_RECOVER);
    }

    public override void OnLabelPassed(Movie movie, string frame_label) {
        if (_state == Creep.STATE_ATTACKING) { 
            if (frame_label == OWL_SPIN) {
                attackTime = 0;
                base.startCharge();
            }
            else if (frame_label == OWL_RECOVER) {
                if (!didAttack) {
                    movie.goTo(movie.extractFrame(OWL_SPIN) + 1);
                }
            }
			else if (frame_label == "movie.last_frame"){
				state = Creep.STATE_IDLE;
            }
        }
    }
}
