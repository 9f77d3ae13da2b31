/*
 * Draws the labels as an IMGUI toolbar and tracks the selected index, which starts at 0.
 * DrawElement lets GUI.Toolbar update the index, and it calls the callback with this bar only when
 * the selection changed. GetSelectedString needs idx to lie within elements.
 */
using System;
using UnityEngine;

public class UITabBar : UIElement {
	private Rect bounds;
	private string[] elements;
	private int idx;
	private Action<UITabBar> updateSelection;

	public UITabBar(Rect bounds, string[] elements) {
		this.bounds = bounds;
		this.elements = elements;
		this.idx = 0;

		this.updateSelection = null;
	}

	public UITabBar(Rect bounds, string[] elements, Action<UITabBar> updateSelection) {
		this.bounds = bounds;
		this.elements = elements;
		this.idx = 0;

		this.updateSelection = updateSelection;
	}

	public int GetSelectedIndex()
	{
		return idx;
	}

	public void SetSelectedIndex(int idx)
	{
		this.idx = idx;
	}

	public string GetSelectedString()
	{
		return elements[idx];
	}

	public Rect GetBounds ()
	{
		return bounds;
	}

	public void DrawElement()
	{
		int prevIdx = idx;

		idx = GUI.Toolbar(bounds, idx, elements);

		if (updateSelection != null && idx != prevIdx)
		{
			updateSelection(this);
		}
	}
}
