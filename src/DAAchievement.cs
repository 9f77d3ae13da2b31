using UnityEngine;

/// <summary>
/// The class manages a single achievement update.
/// Derived classes should not be activated on awake, unless they're
/// especially made to handle a single achievement instance.
/// </summary>
[System.Serializable]
public class DAAchievement {
  /// <summary>
  /// Save key for progress (completion).
  /// </summary>
  public const string ACHIEVEMENT_SAVE = "Achievement_";

  /// <summary>
  /// The name of the achievement. If a separate UI name is required, then
  /// used UI names e.g. "DailyLogin" could be fetched from the LEF and added to the manager
  /// as a part of achievementUINames list.
  /// </summary>
  public string name;

  /// <summary>
  /// The i OS achievement I d.
  /// </summary>
  public string iOSAchievementID;

  /// <summary>
  /// The android achievement I d.
  /// </summary>
  public string androidAchievementID;

  /// <summary>
  /// Set to true if this is an achievement which counts.
  /// The update function should pass countEstablished instead of percentCompleted if the achievement
  /// has been rgistered as incremented.
  /// Don't change these once the achievement is live, if an achievement that's already in
  /// play becomes countable. Create a new achievement for counting, with a different
  /// message instead.
  /// </summary>
  public bool isIncremented;

  /// <summary>
  /// Gets the Android achievement identifier.
  /// </summary>
  /// <value>The achievement identifier.</value>
  public string AchievementID {
    get {
      // Only the Android identifier is returned here, whatever the platform.
      return this.androidAchievementID;
    }
  }

  /// <summary>
  /// Gets the save key for PlayerPrefs.
  /// </summary>
  /// <value>The save key.</value>
  protected string SaveKey {
    get {
      // Spaces become underscores, so "Daily Login" saves under "Achievement_Daily_Login". Names
      // differing only in space versus underscore share one key.
      return ACHIEVEMENT_SAVE + this.name.Replace(' ', '_');
    }
  }

  #region public funtions to manage an achievement
  /// <summary>
  /// Init this instance.
  /// This returns the achievement class to its initial state.
  /// </summary>
  public virtual void Init() { }

  /// <summary>
  /// Update the specified completed achievement status.
  /// If complete is set to true it means the goal for the achievement was completed for
  /// this update.
  /// If the achievement is a counted type, then this should be passing percentCompleted i.e.
  /// 100 or 0, not the count established till now.
  /// </summary>
  /// <param name="completed">Completed acheivement.</param>
  public virtual void Update(bool completed) {
    // A call with false reports nothing and leaves the achievement running.
    if (completed) {
      if (this.isIncremented) {
        // Counted achievements report completion as an increment of 100, matching the default
        // countNeeded.
        ReportProgress(100, 100);
      } else {
        ReportProgress(100.0F);
      }
      // Terminate runs only after completion has been reported.
      Terminate();
    }
  }
  #endregion

  /// <summary>
  /// Reports the progress to respective achievement system.
  /// Note: If achievement is of counted type pass the option to incremen by instead of
  /// progress percentage floating number.
  /// </summary>
  /// <param name="incrementCount">Increment count.</param>
  protected void ReportProgress(int incrementCount, int countNeeded = 100) {
    // countNeeded is not passed on. The manager receives the achievement ID, name and increment
    // only.
    DAAchievementManager.ReportProgress(this.AchievementID, this.name, incrementCount);
  }

  /// <summary>
  /// Reports the progress to respective achievement system.
  /// Note: If the achievement is incremented, then report progess should pass the progress percentage.
  /// </summary>
  /// <param name="completed">Completed.</param>
  protected void ReportProgress(float completed) {
    // For uncounted achievements this is a percentage, where 100 means complete.
    DAAchievementManager.ReportProgress(this.AchievementID, this.name, completed);
  }

  /// <summary>
  /// Called by update if the argument complete is true.
  /// This Terminates this particular Achievement.
  /// </summary>
  protected virtual void Terminate() { }
}
