/*
 * Makes a set of toggles act as exclusive tabs: the first one added starts on, and turning any
 * other on switches the rest off and raises TabChanged.
 */
using System.Collections.Generic;
using UnityEngine;

public class FToggleGroup
{
	public delegate void FToggleGroupChanged(FToggle toggle);
	public event FToggleGroupChanged TabChanged;
	
	private List<FToggle> toggles;

	public FToggleGroup()
	{	
		toggles = new List<FToggle>();
	}

	public FToggleGroup(List<FToggle> in_toggles)
	{
		toggles = new List<FToggle>();
		
		foreach(FToggle toggle in in_toggles)
		{
			Add(toggle);
		}
	}
	
	public void Add(FToggle toggle)
	{
		if (toggles.Count == 0)
		{
			toggle.state = "on"; 
		}
		else
		{
			toggle.state = "off";
		}
		
		toggles.Add (toggle);
		toggle.SignalToggle += ToggleToggled;
	}
	
	public bool ToggleToggled(FToggle toggle)
	{
		// A toggle that is already on stays on and raises nothing; the handler returns false on
		// every path.
		if (toggle.state == "on")
		{
			return false;
		}
		
		foreach(FToggle t in toggles)
		{
			t.state = "off"; 
		}
		
		toggle.state = "on"; 
		
		if (TabChanged != null)
		{
			TabChanged(toggle);
		}
		
		return false;
	}
}
