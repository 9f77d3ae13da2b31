/// <summary>
/// The kinds of popup the game creates, such as the pause menu.
/// </summary>
public enum PopupType {
  TurretSelection,
  TurretManagement,
  PauseMenu,
  PowerupSelector,
  CreepPopup
}
