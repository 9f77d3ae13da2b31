// Stand-in for Futile's RX helpers: RXUtils (hex colours), RXRandom, RXCircle (circle/rect collision),
// RXScroller (drag with inertia and springy bounds) and the Rect extensions CheckIntersect and CloneAndOffset.
using System.Collections.Generic;
using UnityEngine;

public static class RXUtils
{
	// "rrggbb" or "rrggbbaa", with or without a leading '#'.
	public static Color GetColorFromHex(string hex)
	{
		hex = hex.TrimStart('#');
		float r = System.Convert.ToInt32(hex.Substring(0, 2), 16) / 255.0f;
		float g = System.Convert.ToInt32(hex.Substring(2, 2), 16) / 255.0f;
		float b = System.Convert.ToInt32(hex.Substring(4, 2), 16) / 255.0f;
		float a = hex.Length >= 8 ? System.Convert.ToInt32(hex.Substring(6, 2), 16) / 255.0f : 1.0f;
		return new Color(r, g, b, a);
	}
}

public static class RXRectExtensions
{
	public static bool CheckIntersect(this Rect rect, Rect otherRect)
	{
		return rect.xMax > otherRect.xMin && rect.xMin < otherRect.xMax && rect.yMax > otherRect.yMin && rect.yMin < otherRect.yMax;
	}

	public static Rect CloneAndOffset(this Rect rect, float offsetX, float offsetY)
	{
		return new Rect(rect.x + offsetX, rect.y + offsetY, rect.width, rect.height);
	}
}

public static class RXRandom
{
	static System.Random _random = new System.Random();

	public static float Float()
	{
		return (float)_random.NextDouble();
	}

	public static float Float(float max)
	{
		return (float)_random.NextDouble() * max;
	}

	public static T AnyItem<T>(T[] items)
	{
		return items[_random.Next(items.Length)];
	}

	public static T AnyItem<T>(List<T> items)
	{
		return items[_random.Next(items.Count)];
	}
}

public class RXCircle
{
	public Vector2 center;
	public float radius;

	public RXCircle(Vector2 center, float radius)
	{
		this.center = center;
		this.radius = radius;
	}

	// True when the point of the rect nearest the centre lies within the radius.
	public bool CheckIntersectWithRect(Rect rect)
	{
		float nearestX = Mathf.Clamp(center.x, rect.xMin, rect.xMax);
		float nearestY = Mathf.Clamp(center.y, rect.yMin, rect.yMax);
		float dx = center.x - nearestX;
		float dy = center.y - nearestY;
		return dx * dx + dy * dy <= radius * radius;
	}
}

// A position driven by drags: while dragging it follows the finger (half as far past the bounds); after a
// drag it keeps the last speed, slowed by friction, and springs back inside the bounds. A disabled scroller
// ignores drags and stops where it is.
public class RXScroller
{
	const float FRICTION = 0.9f;
	const float SPRING = 0.2f;
	const float MIN_SPEED = 0.05f;

	float _pos;
	float _speed;
	float _boundsMin;
	float _boundsMax;
	bool _isDragging;
	bool _isEnabled = true;
	float _dragStartPos;
	float _dragStartTouch;
	float _reportedPos;

	public RXScroller(float basePos, float boundsMin, float boundsMax)
	{
		_pos = basePos;
		_reportedPos = basePos;
		_boundsMin = boundsMin;
		_boundsMax = boundsMax;
	}

	public bool isDragging { get { return _isDragging; } }

	public bool isEnabled
	{
		get { return _isEnabled; }
		set
		{
			_isEnabled = value;
			if (value) return;
			_isDragging = false;
			_speed = 0;
		}
	}

	public float GetPos()
	{
		return _pos;
	}

	public void BeginDrag(float touchPos)
	{
		if (!_isEnabled) return;
		_isDragging = true;
		_speed = 0;
		_dragStartPos = _pos;
		_dragStartTouch = touchPos;
	}

	public void UpdateDrag(float touchPos)
	{
		if (!_isDragging) return;
		float target = _dragStartPos - (touchPos - _dragStartTouch);
		if (target < _boundsMin) target = _boundsMin - (_boundsMin - target) * 0.5f;
		if (target > _boundsMax) target = _boundsMax + (target - _boundsMax) * 0.5f;
		_pos = target;
	}

	public void EndDrag(float touchPos)
	{
		UpdateDrag(touchPos);
		_isDragging = false;
	}

	// Moves one frame on; true when the position changed since the last call. While dragging it only measures
	// the speed (the drag's movement since the last call).
	public bool Update()
	{
		if (_isDragging)
		{
			_speed = _pos - _reportedPos;
		}
		else
		{
			_pos += _speed;
			_speed *= FRICTION;
			if (Mathf.Abs(_speed) < MIN_SPEED) _speed = 0;
			float bound = Mathf.Clamp(_pos, _boundsMin, _boundsMax);
			if (bound != _pos)
			{
				_speed = 0;
				_pos += (bound - _pos) * SPRING;
				if (Mathf.Abs(bound - _pos) < MIN_SPEED) _pos = bound;
			}
		}
		bool changed = _pos != _reportedPos;
		_reportedPos = _pos;
		return changed;
	}
}
