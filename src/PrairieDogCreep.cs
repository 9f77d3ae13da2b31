/// <summary>
/// Its first Attack plays a setup animation instead; once that movie's last frame passes it goes
/// idle and later Attacks use the base attack. While idle or diving its collider is an empty
/// rectangle at (10000,10000).
/// </summary>
public class PrairieDogCreep : Creep {
    public const int PRAIRIE_DOG_ID = 22;
    public const int STATE_DIVING = STATE_IDLE + 1;

    public bool hasSetUpTurret = false;

    public PrairieDogCreep(float x, float y) : base(PRAIRIE_DOG_ID, x, y) {
        AddState(STATE_DIVING, "prairieDog_weaponSetup");
    }

    public override void Attack() {
        if (hasSetUpTurret) {
            base.Attack();
        }
        else {
            // attackTime is not reset, so this repeats each frame; the setter ignores the
            // unchanged state.
            state = STATE_DIVING;
        }
    }

    public override void OnLabelPassed(Movie movie, string frame_label) {
        if (_state == STATE_DIVING && frame_label == "movie.last_frame") {
            state = STATE_IDLE;
            hasSetUpTurret = true;
        }
        else {
            base.OnLabelPassed(movie, frame_label);
        }
    }

	public override void Update(float dt) {
		base.Update(dt);
	}

	public override UnityEngine.Rect GetCollider() {
		if (_state == STATE_IDLE || state == STATE_DIVING) {
			return new UnityEngine.Rect(10000, 10000, 0, 0);
		}
	    return base.GetCollider();
	}
}
