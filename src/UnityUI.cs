using UnityEngine;
using System.Collections.Generic;

// Use this class to create custom OnGUI UI elements in Unity. Simply add the component to a GameObject
// in the Inspector and access its ui property. You can then add UIElement instances to it.
public class UnityUI : MonoBehaviour
{
	public UI ui;
	public UnityUI()
	{
		// Created in the constructor so AddUnityUI can return it straight after AddComponent.
		ui = new UI();
	}
	
	private void OnGUI()
	{
		// OnGUI can run several times per frame, once per GUI event, and every element is drawn on
		// each call.
		ui.DrawElement();
	}
}

public static class GameObjectUnityUIExtensions
{
	// Add a UnityUI component to the GameObject and return it's UI property.
	public static UI AddUnityUI( this GameObject go )
	{ 
		return go.AddComponent<UnityUI>().ui;
	}
	
	// It returns the GameObject's UI property only if a UnityUI component is is present on it.
	public static UI UI( this GameObject go )
	{
		// Returns null when the GameObject has no UnityUI component.
		if (go.GetComponent<UnityUI>() != null)
			return go.GetComponent<UnityUI>().ui;
		else 
			return null;
	}
}

// Encapsulates a list of UIElement instances that can be treated as one entity. Empty UI containers will not
// be displayed.
public class UI: List<UIElement>, UIElement
{
	public UI()
	{
	}
	
	public void DrawElement ()
	{
		foreach( UIElement element in this )
			element.DrawElement();
	}

	public Rect GetBounds ()
	{
		// Union of the element bounds, computed on each call. An empty container gives a zero
		// rect.
		if( Count == 0 ) return new Rect();
		
		var bounds = this[0].GetBounds();
		var minX = bounds.xMin;
		var minY = bounds.yMin;
		var maxX = bounds.xMax;
		var maxY = bounds.yMax;
		
		for (int i = 1; i < Count; i ++){
			bounds = this[i].GetBounds();
			minX = Mathf.Min(minX, bounds.xMin);
			minY = Mathf.Min(minY, bounds.yMin);
			maxX = Mathf.Max(maxX, bounds.xMax);
			maxY = Mathf.Max(maxY, bounds.yMax);
        }
	
		return new Rect(minX, minY, maxX-minX, maxY-minY);
	}
}
