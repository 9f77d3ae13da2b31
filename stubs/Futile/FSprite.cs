// Stand-in for Futile's FSprite, the studio's FWipeSprite and FShader. Nothing is drawn: a sprite holds its
// atlas element (a blank placeholder, see FAtlasManager), anchors, colour and shader; its size comes from the element.
using UnityEngine;

public class FSprite : FNode
{
	protected FAtlasElement _element;
	protected float _anchorX = 0.5f;
	protected float _anchorY = 0.5f;
	protected Color _color = Color.white;

	public FShader shader;

	public FSprite(string elementName)
	{
		SetElementByName(elementName);
	}

	public FAtlasElement element
	{
		get { return _element; }
		set { _element = value; }
	}

	public void SetElementByName(string elementName)
	{
		_element = Futile.atlasManager.GetElementWithName(elementName);
	}

	public virtual Color color
	{
		get { return _color; }
		set { _color = value; }
	}

	public float anchorX { get { return _anchorX; } set { _anchorX = value; } }
	public float anchorY { get { return _anchorY; } set { _anchorY = value; } }

	// Width and height are the element's size times the scale; setting them changes the scale.
	public float width
	{
		get { return _scaleX * _element.sourceSize.x; }
		set { _scaleX = value / _element.sourceSize.x; }
	}

	public float height
	{
		get { return _scaleY * _element.sourceSize.y; }
		set { _scaleY = value / _element.sourceSize.y; }
	}

	// The element's rect in the sprite's own (unscaled) space, placed by the anchors.
	public Rect localRect
	{
		get
		{
			Vector2 size = _element.sourceSize;
			return new Rect(-_anchorX * size.x, -_anchorY * size.y, size.x, size.y);
		}
	}
}

// A sprite showing only part of its element: wipeLeftAmount keeps that fraction from the left edge,
// wipeRightAmount that fraction from the right edge, wipeBottomAmount from the bottom (button cooldowns).
public class FWipeSprite : FSprite
{
	float _wipeLeftAmount = 1.0f;
	float _wipeRightAmount = 1.0f;
	float _wipeBottomAmount = 1.0f;

	public FWipeSprite(string elementName) : base(elementName)
	{
	}

	public float wipeLeftAmount { get { return _wipeLeftAmount; } set { _wipeLeftAmount = Mathf.Clamp01(value); } }
	public float wipeRightAmount { get { return _wipeRightAmount; } set { _wipeRightAmount = Mathf.Clamp01(value); } }
	public float wipeBottomAmount { get { return _wipeBottomAmount; } set { _wipeBottomAmount = Mathf.Clamp01(value); } }
}

public class FShader
{
	public static FShader SolidColored = new FShader("SolidColored");

	public string name;

	public FShader(string name)
	{
		this.name = name;
	}
}
