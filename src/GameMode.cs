/// <summary>
/// Values of LevelScreen.mode. The normal mode (1) is the tower mode, in which a level's
/// turretsAllowed locks turret types.
/// </summary>
public static class GameMode
{
	public const int TOWER = 1;
}
