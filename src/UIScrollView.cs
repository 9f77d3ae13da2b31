/*
 * Scrollable Unity GUI area whose scrollable size follows its children. Every add or remove
 * recomputes contentBox as the rectangle enclosing all child bounds. DrawElement then passes that
 * box to GUI.BeginScrollView before drawing the children inside it, so it must be called from
 * OnGUI, where GUI calls are valid.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

// Scrollable area that shows its contents.
public class UIScrollView: UIElement
{
		// Fields
		protected Rect position;
		/// <summary>
		/// Union of the children's bounds in the scroll view's own coordinates; an empty rect when
		/// there are no children.
		/// </summary>
		protected Rect contentBox;
		private Vector2 scrollPosition;
		private List< UIElement > contents;
		private bool hasBox = false;
	
		// ====================================================================================================
		// Constructors
		// ====================================================================================================
		public UIScrollView (Rect position, bool hasBox = false)
		{
				this.position = position;
				contentBox = new Rect ();
				scrollPosition = new Vector2 ();
				contents = new List< UIElement > ();
				this.hasBox = hasBox;
		}
	
		public void AddElement (UIElement element)
		{
				// Duplicates are ignored, so an element is drawn at most once per frame.
				if (!contents.Contains (element)) {
						contents.Add (element);
						RecalculateBounds ();
				}
		}
		
		public void RemoveElement (UIElement element)
		{
				if (contents.Contains (element)) {
						contents.Remove (element);
						RecalculateBounds ();
				}
		}
		
		public void RemoveAllElements ()
		{
				if (contents.Count > 0) {
						contents.Clear ();
						RecalculateBounds ();
				}
		}
	
		// ====================================================================================================
		// Private
		// ====================================================================================================
		private void RecalculateBounds ()
		{
				// Example: children at (0,0,100,30) and (20,40,100,30) give minX 0, minY 0, maxX
				// 120 and maxY 70, so contentBox is (0,0,120,70).
				if (contents.Count == 0) {
						contentBox = new Rect ();
				} else {
						Rect bounds = contents [0].GetBounds ();
						float minX = bounds.xMin;
						float minY = bounds.yMin;
						float maxX = bounds.xMax;
						float maxY = bounds.yMax;
		
						for (int i = 1; i < contents.Count; i++) {
								bounds = contents [i].GetBounds ();
								minX = Mathf.Min (minX, bounds.xMin);
								minY = Mathf.Min (minY, bounds.yMin);
								maxX = Mathf.Max (maxX, bounds.xMax);
								maxY = Mathf.Max (maxY, bounds.yMax);
						}
				
						contentBox = new Rect (minX, minY, maxX - minX, maxY - minY);
				}
		}
		
		// ====================================================================================================
		// UIElement
		// ====================================================================================================
		public void DrawElement ()
		{
			if (hasBox)
				GUI.Box (position, "");
		
			scrollPosition = GUI.BeginScrollView (position, scrollPosition, contentBox);
	
			// If an element's callback changes contents while the foreach runs, the enumerator
			// throws InvalidOperationException; the remaining elements are skipped this frame, and
			// EndScrollView still runs so the Begin and End calls stay paired.
			try {
				foreach (UIElement element in contents) {
						element.DrawElement ();
				}
			} catch(System.InvalidOperationException e)
			{
				Debug.LogWarning(e.Message);
			}
			
			GUI.EndScrollView ();
		}
	
		public Rect GetBounds ()
		{
				return position;
		}
}
