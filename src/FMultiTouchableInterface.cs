using UnityEngine;

/// <summary>
/// FMultiTouchableInterface - An object that implements this interface will be passed all available new touches via `HandleMultiTouch(FTouch[] touches)`.
/// 
/// \warning DOuble-check that the MultiTouch() pipeline is enabled or touches will not be passed!
/// 
/// \sa	FTouchableInterface, FTouch, FSingleTouchable(), FSingleTouchableInterface
/// </summary>
public interface FMultiTouchableInterface
{
	/// <summary>
	/// Implement this method to receive all new touches as an array.
	/// </summary>
	void HandleMultiTouch (FTouch[] touches);
}
