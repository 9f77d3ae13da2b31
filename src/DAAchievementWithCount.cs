using UnityEngine;

/// <summary>
/// The class manages a single counted achievement update.
/// Derived classes should not be activated on awake, unless they're
/// especially made to handle a single achievement instance.
/// </summary>
public class DAAchievementWithCount : DAAchievement {
  /// <summary>
  /// Count of incremental count needed for the achievement to complete.
  /// </summary>
  public int countNeeded;

  /// <summary>
  /// Count updated to the current stage.
  /// </summary>
  protected int currentCount;

  #region Track the current progress proprty
  /// <summary>
  /// Gets the current count of this Increment achievement.
  /// </summary>
  /// <value>The current count.</value>
  protected int CurrentCount
  {
    get{
      // Every read reloads from PlayerPrefs, defaulting to 0, so the field is only a copy of the
      // stored value.
      this.currentCount = PlayerPrefs.GetInt(this.SaveKey, 0);
      return this.currentCount;
    }
    set{
      this.currentCount = value;
      PlayerPrefs.SetInt(this.SaveKey, this.currentCount);
    }
  }
  #endregion

  #region DAAchievement class implementation
  /// <summary>
  /// Init this instance.
  /// This returns the achievement class to its initial state.
  /// </summary>
  public override void Init() { }

  /// <summary>
  /// Called by update if the argument complete is true.
  /// This Terminates this particular Achievement.
  /// </summary>
  protected override void Terminate() { }
  #endregion

  #region public functions to update count based achievement
  /// <summary>
  /// Update this instance.
  /// Use this if the incremented achievement doesn't need the passing of the value
  /// (to asertain its validity) to increment. This just increments its count on every call.
  /// </summary>
  public void Update() {
    // The count is stored first so the report below sees the new value.
    this.CurrentCount = this.CurrentCount + 1;
    if (this.isIncremented) {
      this.UpdateProgress(1);
    } else {
      this.UpdateProgress();
    }
  }

  /// <summary>
  /// Update the specified countEstablished.
  /// Use this if the incremented achievement needs to have the value to assert (whether it
  /// should be counted as an increment). If the value passed matches the rules perpetuated
  /// then the count of the achievement is incremented. If not, no increment occurs.
  /// </summary>
  /// <param name="countEstablished">Count established.</param>
  public virtual void Update(int countEstablished) {
    // The delta is taken before storing: stored 4 and established 7 reports 3. A lower value
    // reports a negative delta. The count is stored first, so a percentage shows 7 of countNeeded.
    int countUpdated = countEstablished - this.CurrentCount;
    this.CurrentCount = countEstablished;
    this.UpdateProgress(countUpdated);
  }

  /// <summary>
  /// Updates the progress to an achievement based on already passed value, by the
  /// Udpate functions.
  /// </summary>
  protected void UpdateProgress() {
    // Only this parameterless form checks countNeeded and calls Terminate, and progress is still
    // reported afterwards. A countNeeded of 0 gives an infinite or NaN percentage, not an
    // exception.
    if(this.CurrentCount >= this.countNeeded) {
      this.Terminate();
    }
    if(this.isIncremented) {
      this.ReportProgress(this.CurrentCount, this.countNeeded);
    } else {
      this.ReportProgress(((float)this.CurrentCount/(float)this.countNeeded)*100.0F);
    }
  }

  /// <summary>
  /// Updates the progress with value passed by the Udpate functions.
  /// </summary>
  /// <param name="countUpdated">Count updated.</param>
  protected void UpdateProgress(int countUpdated) {
    if(this.isIncremented){
      this.ReportProgress(countUpdated, this.countNeeded);
    } else {
      // The uncounted path ignores countUpdated and reports the stored count, e.g. 5 of 20 gives
      // 25.
      this.ReportProgress(((float)this.CurrentCount/(float)this.countNeeded)*100.0F);
    }
  }
  #endregion
}
