using UnityEngine;
using System;

// Simple UI button element class that calls back into a custom handler.
public class UIButton: UIElement {
	private Rect bounds;
	private string label;
	private Action<string> callback;
	
	public UIButton( Rect bounds, string label, Action<string> callback )
	{
		this.bounds = bounds;
		this.label = label;
		this.callback = callback;
	}
	
	public void DrawElement()
	{
		if( GUI.Button( bounds, label ) )
		{
			// The label is passed to the handler so one handler can serve several buttons.
			callback( label );
		}
	}
	
	public Rect GetBounds()
	{
		return bounds;
	}
}
