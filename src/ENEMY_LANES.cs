/// <summary>
/// The five lanes creeps and boss shots travel in, left to right. A lane's centre is at
/// x = (lane - 2) * 55, so CENTER is the middle of the dam.
/// </summary>
public static class ENEMY_LANES
{
	public const int TENTH_L = 0;
	public const int LEFT = 1;
	public const int CENTER = 2;
	public const int RIGHT = 3;
	public const int TENT_R = 4;
}
