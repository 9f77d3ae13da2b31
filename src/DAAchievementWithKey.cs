using System.Collections.Generic;

/// <summary>
/// The class manages a single counted achievement update, which matches a key.
/// This is used when updating progress depends on a bunch of keys matching.
/// Derived classes should not be activated on awake, unless they're
/// especially made to handle a single achievement instance.
/// </summary>
[System.Serializable]
public class DAAchievementWithKey : DAAchievementWithCount {
  /// <summary>
  /// Set of keys which can be used to increment the count of the achievement.
  /// </summary>
  public List<string> keys; 

  #region DAAchievementWithCount implementation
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

  #region Update with key implementation
  /// <summary>
  /// Update this instance.
  /// Use this if the incremented achievement doesn't need the passing of the value
  /// (to ascertain its validity) to increment.
  /// </summary>
  public void Update(string key) {
    // Keys match by exact, case-sensitive string equality. An unmatched key changes nothing, and a
    // matching key adds one on every call, even when repeated. A null list throws.
    if(this.keys.Contains(key)) {
      this.Update();
    }
  }
  #endregion
}
