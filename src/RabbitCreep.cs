/// <summary>
/// Advances only while the last label passed is startJump or endJump, so it moves in hops.
/// </summary>
public class RabbitCreep : Creep {
    public const int RABBIT_ID = 14;
    public const string RABBIT_STARTJUMPING = "startJump";
	public const string RABBIT_ENDJUMPING = "endJump";


    public RabbitCreep(float x, float y) : base(RABBIT_ID, x, y) {
    }

    public override void Move(float dt) {
        if (CurrentFrameLabel == RABBIT_STARTJUMPING || CurrentFrameLabel == RABBIT_ENDJUMPING) {
            base.Move(dt);
        }
    }
}
