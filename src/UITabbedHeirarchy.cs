using System;
using UnityEngine;

public class UITabbedHeirarchy : UIScrollView {
	private UIScrollingTabBar[] bars;
	private Func<UITabBar, string[]>[] parameterSetters;

	/// <summary>
	/// Depth equals parameterSetters.Length and must be at least two, since level one reads bars[1]
	/// and parameterSetters[0].
	/// </summary>
	public UITabbedHeirarchy(Rect bounds, Func<UITabBar, string[]>[] parameterSetters, string[] elements) : base(bounds, false)
	{
		//Parameter setters are delegates.
		this.parameterSetters = parameterSetters;

		//# of parameterSetters specify the depth of the heirarchy,
		//so make different bars for each planned level of depth
		bars = new UIScrollingTabBar[parameterSetters.Length];

		//Make the first bar with the top level options
		bars[0] = new UIScrollingTabBar(new Rect(0.0f, 0.0f, bounds.width - 10, 45.0f), elements, (newBar) => {
			// Changing the top tab rebuilds every level below it from level one down.
			CascadeTabCreation(1, newBar);
		});
		//Add the bar
		AddElement(bars[0]);

		//Start an initial round of tab creation by making a second bar,
		//(parameterSetters[0] should be the functions which will be returning the labels for the next bar)
		CascadeTabCreation(1, bars[0].GetUITabBar());
	}

	/// <summary>
	/// Rebuilds the bar at idx from the selection in tab, then recurses so every deeper level is
	/// filled too.
	/// </summary>
	private void CascadeTabCreation(int idx, UITabBar tab)
	{
		#region removal
		//idx is the index with which to access the bar of tabs that needs to be removed (if it exists)
		if (bars[idx] != null)
		{
			// Drop the old bar first so stale labels from a previous selection are not drawn under
			// the new ones.
			RemoveElement(bars[idx]);
		}
		#endregion

		#region creation
		Action<UITabBar> creationAction;

		// The last level has no child bar; its selection is passed to the final setter instead.
		if (idx == bars.Length - 1)
		{
			creationAction = (newBar) => {
				//dont create any more tabs,
				//just tell the end of the current heirarchy what was selected
				parameterSetters[idx](newBar);
			};

			//We don't need to do any sub-creation, that's already handled by the CreationAction.
			bars[idx] = new UIScrollingTabBar(new Rect(0.0f, idx * 50.0f, position.width - 10, 45.0f), parameterSetters[idx - 1](tab), creationAction);

			//Set the value just in case
			parameterSetters[idx](bars[idx].GetUITabBar());
		}
		else
		{
			creationAction = (newBar) => {
				//Actually make the next set of tabs
				CascadeTabCreation(idx + 1, bars[idx].GetUITabBar());
			};

			// Bars sit 50 units apart, so level 2 starts at y = 100.
			bars[idx] = new UIScrollingTabBar(new Rect(0.0f, idx * 50.0f, position.width - 10, 45.0f), parameterSetters[idx - 1](tab), creationAction);
		}
			
		//Add the bar
		AddElement(bars[idx]);

		//We need to go ahead and cascade down when we created this level so that the children of this level
		//are displayed on creation. The alternative is that the kid from this new level is created, then has 
		//it's OnClick run, which would tell the parent tabbedHolder to make a kid tab, and THEN display that
		//level.
		//
		//This way, we create the kid of the new tabbedHolder and set its params without having to create a new
		//element in the heirarchy.
		if (idx < bars.Length - 1)
		{
			CascadeTabCreation(idx + 1, bars[idx].GetUITabBar());
		}
		#endregion
	}
}
