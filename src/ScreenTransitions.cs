using UnityEngine;

	//delegate called when the transition has finished
	internal delegate void FinishedScreenTween(GameScreen screen);

	//delegate called when a transition is initiated
	public delegate void LifecycleDelegate(GameScreen screen);

	public enum ScreenLifeCycle { Show, Hide };

	#region ScreenSourceDirection
	/// <summary>
	/// Values are explicit, so int casts stay stable. The colour tuning screen uses Instant (13)
	/// for its transition.
	/// </summary>
	public enum ScreenSourceDirection
	{
	  //Coming from top of screen.
	  Top = 0,
	  //Coming from bottom of screen
	  Bottom = 1,
	  //Coming from left side of the screen
	  Left = 2,
	  //Coming from the right of the screen
	  Right = 3,

	  //Between current screen and new screen, return to standardized spot. For example, when we leave LevelScreen to go to PreLevelScreen, we want PreLevelScreen's elements in their "cover" spot.
	  TopCover = 4,
	  BottomCover = 5,
	  LeftCover = 6,
	  RightCover = 7,

	  TopUncover = 8,
	  BottomUncover = 9,
	  LeftUncover = 10,
	  RightUncover = 11,

	  WaitForDoors = 12,

	  //Get to a screen instantly.
	  Instant = 13
	}
	#endregion
