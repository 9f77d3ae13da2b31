	/// <summary>
	/// AnimationCompleteDelegate - Delegate for when a FController animation completes
	/// </summary>
	public delegate void AnimationCompleteDelegate();
