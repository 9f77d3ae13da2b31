// Stand-in for Futile's FTouch and FTouchManager with the studio's touchable contexts and touch constraints.
// Each frame Futile hands it the Unity touches in stage points. A touch inside a blocked area (AddTouchConstraint)
// or outside a ConstrainTouchToArea zone is dropped. Single touches go to the topmost touchable button (stages
// last added first, later children first) in the top touchable context, if any; multi-touch targets get the
// frame's touches (never an empty array) unless they are nodes off stage or outside the top context.
using System.Collections.Generic;
using UnityEngine;

public struct FTouch
{
	public int fingerId;
	public Vector2 position;
	public Vector2 deltaPosition;
	public TouchPhase phase;
}

public class FTouchManager
{
	struct Constraint
	{
		public Rect area;
		public bool blocksInside;
	}

	List<FMultiTouchableInterface> _multiTouchTargets = new List<FMultiTouchableInterface>();
	List<List<object>> _contexts = new List<List<object>>();
	List<Constraint> _constraints = new List<Constraint>();
	Dictionary<int, FButton> _capturedButtons = new Dictionary<int, FButton>();

	public static FTouch[] ReadInputTouches()
	{
		Touch[] touches = Input.touches;
		FTouch[] result = new FTouch[touches.Length];
		for (int i = 0; i < touches.Length; i++)
		{
			result[i].fingerId = touches[i].fingerId;
			result[i].position = Futile.screen.ScreenToStage(touches[i].position);
			result[i].deltaPosition = touches[i].deltaPosition * Futile.displayScaleInverse;
			result[i].phase = touches[i].phase;
		}
		return result;
	}

	public void AddMultiTouchTarget(FMultiTouchableInterface target)
	{
		if (!_multiTouchTargets.Contains(target)) _multiTouchTargets.Add(target);
	}

	public void RemoveMultiTouchTarget(FMultiTouchableInterface target)
	{
		_multiTouchTargets.Remove(target);
	}

	// Contexts form a stack; only nodes in the top one (or under them) take touches.
	public void AddTouchableContext(params object[] targets)
	{
		_contexts.Add(new List<object>(targets));
	}

	public void AddToTouchableContext(params object[] targets)
	{
		if (_contexts.Count == 0) _contexts.Add(new List<object>());
		_contexts[_contexts.Count - 1].AddRange(targets);
	}

	public void RemoveTouchableContext()
	{
		if (_contexts.Count > 0) _contexts.RemoveAt(_contexts.Count - 1);
	}

	public void RemoveAllTouchableContexts()
	{
		_contexts.Clear();
	}

	public void ConstrainTouchToArea(Rect area)
	{
		Constraint constraint = new Constraint();
		constraint.area = area;
		_constraints.Add(constraint);
	}

	public void AddTouchConstraint(Rect area)
	{
		Constraint constraint = new Constraint();
		constraint.area = area;
		constraint.blocksInside = true;
		_constraints.Add(constraint);
	}

	public void RemoveTouchConstraint(Rect area)
	{
		for (int i = 0; i < _constraints.Count; i++)
		{
			Rect other = _constraints[i].area;
			if (_constraints[i].blocksInside && other.x == area.x && other.y == area.y && other.width == area.width && other.height == area.height)
			{
				_constraints.RemoveAt(i);
				return;
			}
		}
	}

	public void ClearTouchConstraints()
	{
		_constraints.Clear();
	}

	public bool IsTouchAllowedAt(Vector2 position)
	{
		foreach (Constraint constraint in _constraints)
		{
			if (constraint.area.Contains(position) == constraint.blocksInside) return false;
		}
		return true;
	}

	public bool IsInTouchableContext(FNode node)
	{
		if (_contexts.Count == 0) return true;
		List<object> context = _contexts[_contexts.Count - 1];
		for (FNode ancestor = node; ancestor != null; ancestor = ancestor.container)
		{
			if (context.Contains(ancestor)) return true;
		}
		return false;
	}

	// The button a touch beginning at this stage point goes to, or null.
	public FButton GetButtonAt(Vector2 position)
	{
		for (int s = Futile.stages.Count - 1; s >= 0; s--)
		{
			FButton button = FindButton(Futile.stages[s], position);
			if (button != null) return button;
		}
		return null;
	}

	FButton FindButton(FNode node, Vector2 position)
	{
		if (!node.isVisible || node.singleTouchDisabled) return null;
		FContainer container = node as FContainer;
		if (container != null)
		{
			for (int i = container.GetChildCount() - 1; i >= 0; i--)
			{
				FButton found = FindButton(container.GetChildAt(i), position);
				if (found != null) return found;
			}
		}
		FButton button = node as FButton;
		if (button != null && button.isTouchable && IsInTouchableContext(button) && button.ContainsGlobalPoint(position)) return button;
		return null;
	}

	public void Update(FTouch[] touches)
	{
		List<FTouch> allowed = new List<FTouch>();
		foreach (FTouch touch in touches)
		{
			if (IsTouchAllowedAt(touch.position)) allowed.Add(touch);
			else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) _capturedButtons.Remove(touch.fingerId);
		}

		foreach (FTouch touch in allowed) UpdateSingleTouch(touch);

		if (allowed.Count == 0) return;
		FTouch[] multiTouches = allowed.ToArray();
		foreach (FMultiTouchableInterface target in _multiTouchTargets.ToArray())
		{
			if (!_multiTouchTargets.Contains(target)) continue;
			FNode node = target as FNode;
			if (node != null && (node.stage == null || node.stage.multiTouchDisabled || !IsInTouchableContext(node))) continue;
			target.HandleMultiTouch(multiTouches);
		}
	}

	void UpdateSingleTouch(FTouch touch)
	{
		FButton button;
		if (touch.phase == TouchPhase.Began)
		{
			button = GetButtonAt(touch.position);
			if (button == null) return;
			_capturedButtons[touch.fingerId] = button;
			button.HandleTouchBegan();
			return;
		}
		if (!_capturedButtons.TryGetValue(touch.fingerId, out button)) return;
		bool isInside = button.isTouchable && button.ContainsGlobalPoint(touch.position);
		if (touch.phase == TouchPhase.Ended)
		{
			_capturedButtons.Remove(touch.fingerId);
			button.HandleTouchEnded(isInside);
		}
		else if (touch.phase == TouchPhase.Canceled)
		{
			_capturedButtons.Remove(touch.fingerId);
			button.HandleTouchEnded(false);
		}
		else
		{
			button.HandleTouchMoved(isInside);
		}
	}
}
