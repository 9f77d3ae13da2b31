/*
 * Hosts a UITabBar inside a UIScrollView and forwards selection calls to it. The bar is 150 units
 * wide per label and 25 high, so five labels give a 750-wide strip. The optional callback is
 * handed to the bar.
 */
using System;
using UnityEngine;

public class UIScrollingTabBar : UIScrollView {
	private UITabBar tabBar;
	
	public UIScrollingTabBar(Rect bounds, string[] elements) : base(bounds, false)
	{
		tabBar = new UITabBar(new Rect(0.0f, 0.0f, 150.0f * elements.Length, 25.0f), elements);
		AddElement(tabBar);
	}

	public UIScrollingTabBar(Rect bounds, string[] elements, Action<UITabBar> updateSelection) : base(bounds, false)
	{
		tabBar = new UITabBar(new Rect(0.0f, 0.0f, 150.0f * elements.Length, 25.0f), elements, updateSelection);
		AddElement(tabBar);
	}

	public int GetSelectedIndex()
	{
		return tabBar.GetSelectedIndex();
	}

	public void SetSelectedIndex(int idx)
	{
		tabBar.SetSelectedIndex(idx);
	}

	public string GetSelectedString()
	{
		return tabBar.GetSelectedString();
	}

	public UITabBar GetUITabBar()
	{
		return tabBar;
	}
}
