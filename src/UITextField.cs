/*
 * Wraps a GUI.TextField; each DrawElement stores the returned string so typed edits persist and
 * GetText sees them.
 */
using UnityEngine;

public class UITextField : UIElement {
	private Rect bounds;
	private string text;
	
	public UITextField( Rect bounds, string text = "" )
	{
		this.bounds = bounds;
		this.text = text;
	}
	
	public void DrawElement()
	{
		text = GUI.TextField( bounds, text );
	}	
	
	public Rect GetBounds()
	{
		return bounds;
	}
	
	public string GetText()
	{
		return text;
	}
	
	public void SetText( string str )
	{
		text = str;
	}
}
