using UnityEngine;

/// <summary>
/// The popup VictoryScreen shows when the player levels up: the new level, the gems Player.LevelUp paid
/// (the reward of the level left) and the skill points the new level brings.
/// </summary>
public class LevelUpScreen : GameScreen {

	public LevelUpScreen() : base("levelUp") {
		PlayerLevelModel level = PlayerLevelModel.Find(Player.instance.currentLevel);
		labels["levelUp_level"].text = "LEVEL " + level.id;
		labels["levelUp_gems"].text = "+" + (level.prevLevel != null ? level.prevLevel.gemReward : 0) + " GEMS";
		labels["levelUp_skills"].text = "+" + level.skillPointReward + " SKILL POINTS";

		buttons["levelUp_okay"].clickSoundName = "button_tap";
		buttons["levelUp_okay"].SignalRelease += delegate(FButton button) {
			ScreenManager.hideScreen(this, ScreenSourceDirection.Instant);
		};

		AddModal();
	}
}
