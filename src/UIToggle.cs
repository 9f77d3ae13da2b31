/*
 * Draws a labeled IMGUI toggle at bounds, starting off unless isOn is given. Each draw stores the
 * toggle's new state and calls onValueChanged with it only when the state flipped.
 */
using System;
using UnityEngine;

public class UIToggle : UIElement {
	private Rect bounds;
	private bool isOn;
	private string label;
	private Action<bool> onValueChanged;

	public UIToggle(Rect bounds, string label, Action<bool> onValueChanged = null, bool isOn = false) 
	{
		this.bounds = bounds;
		this.label = label;
		this.isOn = isOn;

		this.onValueChanged = onValueChanged;
	}

	public void DrawElement()
	{
		bool prevOn = this.isOn;

		this.isOn = GUI.Toggle(this.bounds, this.isOn, this.label);

		if (onValueChanged != null && this.isOn != prevOn)
		{
			onValueChanged(isOn);
		}
	}

	public Rect GetBounds ()
	{
		return bounds;
	}

	public bool GetValue ()
	{
		return isOn;
	}
}
