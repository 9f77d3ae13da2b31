// Stand-in for Futile's FButton with the studio's additions (ClearButtonDelegates, FireReleaseSignal,
// clickDelay with its cooldown wipe overlay, SetScales): a sprite (and optional label) that the touch manager
// hit-tests. SignalPress fires when a touch begins on it, SignalRelease when that touch ends on it.
using System;
using UnityEngine;

public class FButton : FContainer
{
	protected FSprite _sprite;
	protected FLabel _label;
	protected string _upElementName;
	protected string _downElementName;
	protected Color _upColor = Color.white;
	protected Color _downColor = Color.white;
	protected float _upScale = 1.0f;
	protected float _downScale = 1.0f;
	protected bool _isEnabled = true;
	protected bool _isTouchDown;
	bool _hasColors;
	bool _hasScales;
	FWipeSprite _wipeSprite;

	public string clickSoundName;
	// Seconds the button stays locked after a click, shown by a wipe overlay (0: no lock).
	public float clickDelay;

	public event Action<FButton> SignalPress;
	public event Action<FButton> SignalRelease;

	public FButton(string upElementName, string downElementName = null, string overElementName = null, string clickSoundName = null)
	{
		_upElementName = upElementName;
		_downElementName = downElementName ?? upElementName;
		this.clickSoundName = clickSoundName;
		_sprite = new FSprite(upElementName);
		AddChild(_sprite);
	}

	public FSprite sprite { get { return _sprite; } }
	public FLabel label { get { return _label; } }

	public bool isEnabled
	{
		get { return _isEnabled; }
		set { _isEnabled = value; }
	}

	public FLabel AddLabel(string fontName, string text, Color color)
	{
		if (_label != null) _label.RemoveFromContainer();
		_label = new FLabel(fontName, text);
		_label.color = color;
		AddChild(_label);
		return _label;
	}

	public void SetColors(Color upColor, Color downColor)
	{
		_upColor = upColor;
		_downColor = downColor;
		_hasColors = true;
		_sprite.color = _isTouchDown ? downColor : upColor;
	}

	public void SetScales(float upScale, float downScale, float overScale)
	{
		_upScale = upScale;
		_downScale = downScale;
		_hasScales = true;
		_sprite.scale = _isTouchDown ? downScale : upScale;
	}

	public void ClearButtonDelegates()
	{
		SignalPress = null;
		SignalRelease = null;
	}

	public void FireReleaseSignal()
	{
		if (SignalRelease != null) SignalRelease(this);
	}

	// The sprite's rect in the button's space.
	public Rect localHitRect
	{
		get { return Bounds(_sprite.localRect, _sprite.LocalToParent); }
	}

	// The area the button takes touches in, in stage points.
	public Rect hitRect
	{
		get { return Bounds(localHitRect, LocalToGlobal); }
	}

	static Rect Bounds(Rect rect, Func<Vector2, Vector2> convert)
	{
		Vector2 a = convert(new Vector2(rect.xMin, rect.yMin));
		Vector2 b = convert(new Vector2(rect.xMax, rect.yMin));
		Vector2 c = convert(new Vector2(rect.xMin, rect.yMax));
		Vector2 d = convert(new Vector2(rect.xMax, rect.yMax));
		float xMin = Mathf.Min(Mathf.Min(a.x, b.x), Mathf.Min(c.x, d.x));
		float yMin = Mathf.Min(Mathf.Min(a.y, b.y), Mathf.Min(c.y, d.y));
		float xMax = Mathf.Max(Mathf.Max(a.x, b.x), Mathf.Max(c.x, d.x));
		float yMax = Mathf.Max(Mathf.Max(a.y, b.y), Mathf.Max(c.y, d.y));
		return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
	}

	// Takes touches while enabled, on a stage, visible with all its ancestors, not locked by a click delay,
	// and not under a node whose single touch is disabled.
	public bool isTouchable
	{
		get
		{
			if (!_isEnabled || _stage == null || _wipeSprite != null) return false;
			for (FNode node = this; node != null; node = node.container)
			{
				if (!node.isVisible || node.singleTouchDisabled) return false;
			}
			return true;
		}
	}

	public bool ContainsGlobalPoint(Vector2 globalPoint)
	{
		return localHitRect.Contains(GlobalToLocal(globalPoint));
	}

	internal void HandleTouchBegan()
	{
		SetTouchDown(true);
		if (!string.IsNullOrEmpty(clickSoundName)) FSoundManager.PlaySound(clickSoundName);
		if (SignalPress != null) SignalPress(this);
	}

	internal void HandleTouchMoved(bool isInside)
	{
		SetTouchDown(isInside);
	}

	internal void HandleTouchEnded(bool isInside)
	{
		SetTouchDown(false);
		if (!isInside) return;
		if (SignalRelease != null) SignalRelease(this);
		if (clickDelay > 0) WipeBottomAmount = 1.0f;
	}

	void SetTouchDown(bool isDown)
	{
		_isTouchDown = isDown;
		_sprite.SetElementByName(isDown ? _downElementName : _upElementName);
		if (_hasColors) _sprite.color = isDown ? _downColor : _upColor;
		if (_hasScales) _sprite.scale = isDown ? _downScale : _upScale;
	}

	public bool HasWipeSprite { get { return _wipeSprite != null; } }

	// The part of the click delay still to run, shown from the bottom of the overlay; 0 ends the lock.
	public float WipeBottomAmount
	{
		get { return _wipeSprite == null ? 0.0f : _wipeSprite.wipeBottomAmount; }
		set
		{
			if (value <= 0.0f)
			{
				if (_wipeSprite == null) return;
				_wipeSprite.RemoveFromContainer();
				_wipeSprite = null;
				Futile.instance.SignalUpdate -= UpdateWipeSprite;
				return;
			}
			if (_wipeSprite == null)
			{
				_wipeSprite = new FWipeSprite(_upElementName);
				_wipeSprite.color = new Color(0.0f, 0.0f, 0.0f, 0.5f);
				AddChild(_wipeSprite);
				Futile.instance.SignalUpdate += UpdateWipeSprite;
			}
			_wipeSprite.wipeBottomAmount = value;
		}
	}

	// Runs the lock one frame on.
	public void UpdateWipeSprite()
	{
		if (_wipeSprite == null) return;
		WipeBottomAmount = clickDelay > 0 ? WipeBottomAmount - Time.deltaTime / clickDelay : 0.0f;
	}
}
