// The scenes, built in code as Unity would load them from scene files: the host's PlayerLoop.sceneLoader. Tests start
// the game the same way: PlayerLoop.sceneLoader = Scenes.Build; PlayerLoop.LoadLevel(0); then frames.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the game's scenes in code by index, adding GameObjects and components and setting their
/// public fields as scene files would. Scene 0 holds a camera and the loader, which lists the
/// camera as a neighbor. Scene 1 holds the music player with its clips, the game, billing with its
/// products, and the achievement manager with one achievement in each list. Achievements are set up
/// through Keyed, Counted and Named, each calling the next, so a keyed achievement also gets its
/// count, name and IDs. The music field keeps the player of the last scene 1 built.
/// </summary>
public static class Scenes
{
	// The game's music player (scene 1), so the host can show what plays.
	public static DamMusic music;

	// Scene 0 is the loader, whose Start asks for scene 1, the game. Inspector values are set here, before Awake.
	public static void Build(int index)
	{
		if (index == 0) {
			GameObject camera = new GameObject("Main Camera");
			camera.AddComponent<Camera>();
			OBBLoaderScreen loader = new GameObject("OBBLoaderScreen").AddComponent<OBBLoaderScreen>();
			loader.neighbors = new GameObject[] { camera };
		} else if (index == 1) {
			music = new GameObject("DamMusic").AddComponent<DamMusic>();
			music.forest = new AudioClip("Forest", 120f);
			music.forestBoss = new AudioClip("Forest_BOSS", 120f);
			music.plains = new AudioClip("Plains", 120f);
			music.plainsBoss = new AudioClip("Plains_BOSS", 120f);
			music.mountains = new AudioClip("Mountains", 120f);
			music.mountainsBoss = new AudioClip("Mountains_BOSS", 120f);
			music.menu = new AudioClip("Menu", 120f);

			new GameObject("VerticalDefenderGame").AddComponent<VerticalDefenderGame>();

			DABilling billing = new GameObject("DABilling").AddComponent<DABilling>();
			billing.AndroidKey = "ANDROID_BILLING_KEY";
			billing.smallGems = Product("smallGems", "gems_small", 100);
			billing.mediumGems = Product("mediumGems", "gems_medium", 250);
			billing.largeGems = Product("largeGems", "gems_large", 600);
			billing.heartsRefill = Product("heartsRefill", "hearts_refill", 5);
			billing.premiumPackage = Product("premiumPackage", "premium", 1);

			DTDAchievementManager a = new GameObject("DTDAchievementManager").AddComponent<DTDAchievementManager>();
			a.levelAchievements = One(Keyed(new DTDAchievement_PlayedToLevel(), "Forest Explorer", 3, "forest"));
			a.kritterAchievements = One(Keyed(new DTDAchievement_KritterKiller(), "Kritter Killer", 100, "mouse", "bear"));
			a.playerLevelUpAchievements = One(Counted(new DTDAchievement_PlayerLevelUp(), "Level Up", 5));
			a.starAchievements = One(Keyed(new DTDAchievement_StarCount(), "Star Collector", 3, "forest_1"));
			// A heroic win (difficulty 2) completes it; it reports a percentage.
			a.difficultyAchievements = One(Counted(new DTDAchievement_Difficulty(), "Hard Going", 2));
			// Counted sets isIncremented for any count above one, so this line must come after it
			// to turn that back off.
			a.difficultyAchievements[0].isIncremented = false;
			a.boostAchievements = One(Keyed(new DTDAchievement_Boost(), "Pinecone Smash", 5, "pinecone"));
			// With countNeeded 1, Counted leaves isIncremented false.
			a.turretAchievements = One(Counted(new DTDAchievement_UpgradeTurret { upgradeLevel = 3 }, "Upgraded", 1));
			a.dailyChallengeAchievements = One(Keyed(new DTDAchievement_DailyChallenge(), "Daily Challenger", 2));
			a.earlyAchievement = Counted(new DTDAchievement_Early(), "Early Bird", 3);
			a.maxAchievement = Named(new DTDAchievement_ToTheMax(), "To The Max");
			a.loadedAchievement = Named(new DTDAchievement_FullyLoaded(), "Fully Loaded");
		} else {
			// Any other index builds nothing and only logs.
			Debug.Log("No scene " + index);
		}
	}

	// The animation previewer on the named sets.
	public static void Previewer(string[] sets)
	{
		new GameObject("MoviePreviewer").AddComponent<MoviePreviewer>().animationSets = sets;
	}

	static DAProduct Product(string name, string key, int count)
	{
		// One store key serves as both the iOS and the Android product key.
		return new DAProduct { name = name, iosProductKey = key, androidProductKey = key, count = count };
	}

	static T Named<T>(T a, string name) where T : DAAchievement
	{
		// For example, "Kritter Killer" gives "achievement_kritter_killer", which is used as both
		// platform IDs.
		string id = "achievement_" + name.ToLowerInvariant().Replace(' ', '_');
		a.name = name;
		a.iOSAchievementID = id;
		a.androidAchievementID = id;
		return a;
	}

	static T Counted<T>(T a, string name, int countNeeded) where T : DAAchievementWithCount
	{
		Named(a, name).countNeeded = countNeeded;
		// For example, a count of 3 gives true and a count of 1 gives false.
		a.isIncremented = countNeeded > 1;
		return a;
	}

	static T Keyed<T>(T a, string name, int countNeeded, params string[] keys) where T : DAAchievementWithKey
	{
		// The params keys are copied into a new list; with no keys given, as for Daily Challenger,
		// the list is empty.
		Counted(a, name, countNeeded).keys = new List<string>(keys);
		return a;
	}

	static List<T> One<T>(T item) { return new List<T> { item }; }
}
