using UnityEngine;

/// <summary>
/// Base of the game's achievement manager. Init signs in to the platform's achievements service
/// with the achievement IDs; progress is reported through the statics.
/// </summary>
public class DAAchievementManager : MonoBehaviour
{
	public delegate void LoginSuccessfulHandler();
	public static LoginSuccessfulHandler OnLoginSuccessful;

	/// <summary>
	/// Signs in to the achievements service, which keeps progress by achievement ID. OnLoginSuccessful fires when the sign-in succeeds.
	/// </summary>
	public void Init(string[] achievementIDs)
	{
		AchievementService.Authenticate(delegate(bool success) {
			if (success && OnLoginSuccessful != null) {
				OnLoginSuccessful();
			}
		});
	}

	/// <summary>
	/// Reports steps of a counted achievement.
	/// </summary>
	public static void ReportProgress(string achievementID, string name, int incrementCount)
	{
		Debug.Log("ACHIEVEMENT " + name + " +" + incrementCount);
		AchievementService.IncrementSteps(achievementID, incrementCount);
	}

	/// <summary>
	/// Reports an achievement's completion as a percentage, where 100 means complete.
	/// </summary>
	public static void ReportProgress(string achievementID, string name, float percentComplete)
	{
		Debug.Log("ACHIEVEMENT " + name + " " + percentComplete + "%");
		AchievementService.ReportProgress(achievementID, percentComplete);
	}

	public static void ShowAchievementUI()
	{
		AchievementService.ShowAchievementsUI();
	}
}
