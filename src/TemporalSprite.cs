using UnityEngine;

/// <summary>
/// A sprite that shows for a number of frames and then removes itself, e.g. a hit flash.
/// Without a container of its own it goes to the screen set by SetTargetScreen.
/// </summary>
public class TemporalSprite : FSprite {
	static FContainer _targetScreen;

	int _framesLeft;
	int _frames;
	bool _fadeOut;
	float _velocityX;
	float _velocityY;

	public static void SetTargetScreen(FContainer screen) {
		_targetScreen = screen;
	}

	/// <summary>
	/// frames: how many frames it shows. fadeOut: alpha falls to 0 over them. velocityX/Y: points
	/// moved each frame.
	/// </summary>
	public static TemporalSprite Create(string elementName, int frames, FContainer container, float x, float y,
										float scaleX, float scaleY, bool fadeOut, float velocityX, float velocityY) {
		TemporalSprite sprite = new TemporalSprite(elementName, frames, fadeOut, velocityX, velocityY);
		sprite.x = x;
		sprite.y = y;
		sprite.scaleX = scaleX;
		sprite.scaleY = scaleY;
		(container != null ? container : _targetScreen).AddChild(sprite);
		sprite.ListenForUpdate(sprite.HandleUpdate);
		return sprite;
	}

	TemporalSprite(string elementName, int frames, bool fadeOut, float velocityX, float velocityY) : base(elementName) {
		_frames = frames;
		_framesLeft = frames;
		_fadeOut = fadeOut;
		_velocityX = velocityX;
		_velocityY = velocityY;
	}

	void HandleUpdate() {
		_framesLeft--;
		if (_framesLeft <= 0) {
			RemoveListenForUpdate();
			RemoveFromContainer();
			return;
		}
		x += _velocityX;
		y += _velocityY;
		if (_fadeOut) {
			alpha = _framesLeft / (float)_frames;
		}
	}
}
