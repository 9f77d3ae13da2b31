/*
 * Wraps an IMGUI horizontal slider, fixed to the range 0 to 1, as a UIElement. DrawElement redraws
 * it at bounds on each GUI pass and stores the returned value. When a callback was given, it
 * passes that value on every draw, not only when it changes.
 */
using System;
using UnityEngine;

public class UIHorizontalSlider : UIElement {
	private Rect bounds;
	private float value;
	private Action<float> updateValue;

	public UIHorizontalSlider(Rect bounds, float value = 0f) {
		this.bounds = bounds;
		this.value = value;
		this.updateValue = null;
	}

	public UIHorizontalSlider(Rect bounds, Action<float> updateValue, float value = 0f) {
		this.bounds = bounds;
		this.value = value;

		this.updateValue = updateValue;
	}

	public float GetValue()
	{
		return value;
	}

	public void SetValue(float value)
	{
		this.value = value;
	}
	
	public Rect GetBounds ()
	{
		return bounds;
	}

	public void DrawElement()
	{
		value = GUI.HorizontalSlider(bounds, value, 0.0f, 1.0f);

		if (updateValue != null)
		{	
			updateValue(value);
		}
	}
}
