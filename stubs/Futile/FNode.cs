// Stand-in for Futile's FNode: a node of the display tree with its transform (x, y, scale, rotation in
// degrees clockwise), alpha, visibility, data tag, stage membership hooks, update listening and touch flags.
// Coordinates convert through every parent up to the stage ("global" = stage points, origin at the screen centre).
using UnityEngine;

/// <summary>
/// A display-tree node whose transform is applied on each call by walking the container chain:
/// LocalToGlobal applies LocalToParent from this node up to the root, and GlobalToLocal collects
/// the chain and undoes each step from the root down. JoinStage and LeaveStage skip repeats and run
/// the stage hooks, which add the node to Futile.updateNodes while it has an update callback and to
/// the touch manager while it wants multi-touch; leaving removes both, and CallUpdate also runs
/// only while the node is on a stage.
/// </summary>
public class FNode
{
	protected FContainer _container;
	protected FStage _stage;

	protected float _x;
	protected float _y;
	protected float _scaleX = 1.0f;
	protected float _scaleY = 1.0f;
	protected float _rotation;
	protected float _alpha = 1.0f;
	protected bool _isVisible = true;

	public object data;

	Futile.FutileUpdateDelegate _updateDelegate;
	bool _wantsMultiTouch;
	internal bool singleTouchDisabled;
	internal bool multiTouchDisabled;

	public FNode()
	{
	}

	public FContainer container { get { return _container; } }
	public FStage stage { get { return _stage; } }

	public virtual float x { get { return _x; } set { _x = value; } }
	public virtual float y { get { return _y; } set { _y = value; } }
	public virtual float scaleX { get { return _scaleX; } set { _scaleX = value; } }
	public virtual float scaleY { get { return _scaleY; } set { _scaleY = value; } }
	public virtual float scale { get { return _scaleX; } set { _scaleX = value; _scaleY = value; } }
	public virtual float rotation { get { return _rotation; } set { _rotation = value; } }
	public virtual float alpha { get { return _alpha; } set { _alpha = Mathf.Max(0.0f, Mathf.Min(1.0f, value)); } }
	public virtual bool isVisible { get { return _isVisible; } set { _isVisible = value; } }

	public Vector2 GetPosition()
	{
		return new Vector2(_x, _y);
	}

	public void SetPosition(Vector2 position)
	{
		x = position.x;
		y = position.y;
	}

	public bool IsAncestryVisible()
	{
		for (FNode node = this; node != null; node = node._container)
		{
			if (!node._isVisible) return false;
		}
		return true;
	}

	// A point in this node's own space to its parent's space: scale, then rotate clockwise, then move.
	internal Vector2 LocalToParent(Vector2 point)
	{
		float radians = _rotation * Mathf.Deg2Rad;
		float cos = Mathf.Cos(radians);
		float sin = Mathf.Sin(radians);
		float px = point.x * _scaleX;
		float py = point.y * _scaleY;
		return new Vector2(_x + px * cos + py * sin, _y - px * sin + py * cos);
	}

	internal Vector2 ParentToLocal(Vector2 point)
	{
		float radians = _rotation * Mathf.Deg2Rad;
		float cos = Mathf.Cos(radians);
		float sin = Mathf.Sin(radians);
		float dx = point.x - _x;
		float dy = point.y - _y;
		return new Vector2((dx * cos - dy * sin) / _scaleX, (dx * sin + dy * cos) / _scaleY);
	}

	public Vector2 LocalToGlobal(Vector2 localPoint)
	{
		for (FNode node = this; node != null; node = node._container)
		{
			localPoint = node.LocalToParent(localPoint);
		}
		return localPoint;
	}

	public Vector2 GlobalToLocal(Vector2 globalPoint)
	{
		System.Collections.Generic.List<FNode> chain = new System.Collections.Generic.List<FNode>();
		for (FNode node = this; node != null; node = node._container) chain.Add(node);
		for (int i = chain.Count - 1; i >= 0; i--)
		{
			globalPoint = chain[i].ParentToLocal(globalPoint);
		}
		return globalPoint;
	}

	public Vector2 LocalToOther(Vector2 localPoint, FNode otherNode)
	{
		return otherNode.GlobalToLocal(LocalToGlobal(localPoint));
	}

	public Vector2 OtherToLocal(FNode otherNode, Vector2 otherPoint)
	{
		return GlobalToLocal(otherNode.LocalToGlobal(otherPoint));
	}

	public void RemoveFromContainer()
	{
		if (_container != null) _container.RemoveChild(this);
	}

	public void MoveToFront()
	{
		if (_container != null) _container.MoveChildToIndex(this, _container.GetChildCount() - 1);
	}

	public void MoveToBack()
	{
		if (_container != null) _container.MoveChildToIndex(this, 0);
	}

	internal void JoinStage(FStage newStage)
	{
		if (_stage != null) return;
		_stage = newStage;
		HandleAddedToStage();
	}

	internal void LeaveStage()
	{
		if (_stage == null) return;
		HandleRemovedFromStage();
		_stage = null;
	}

	public virtual void HandleAddedToContainer(FContainer newContainer)
	{
		_container = newContainer;
	}

	public virtual void HandleRemovedFromContainer()
	{
		_container = null;
	}

	public virtual void HandleAddedToStage()
	{
		if (_updateDelegate != null && !Futile.updateNodes.Contains(this)) Futile.updateNodes.Add(this);
		if (_wantsMultiTouch && this is FMultiTouchableInterface) Futile.touchManager.AddMultiTouchTarget((FMultiTouchableInterface)this);
	}

	public virtual void HandleRemovedFromStage()
	{
		Futile.updateNodes.Remove(this);
		if (_wantsMultiTouch && this is FMultiTouchableInterface) Futile.touchManager.RemoveMultiTouchTarget((FMultiTouchableInterface)this);
	}

	// The callback runs every frame while the node is on a stage.
	public void ListenForUpdate(Futile.FutileUpdateDelegate handleUpdateCallback)
	{
		_updateDelegate = handleUpdateCallback;
		if (_stage != null && !Futile.updateNodes.Contains(this)) Futile.updateNodes.Add(this);
	}

	public void RemoveListenForUpdate()
	{
		_updateDelegate = null;
		Futile.updateNodes.Remove(this);
	}

	internal void CallUpdate()
	{
		if (_updateDelegate != null && _stage != null) _updateDelegate();
	}

	// Buttons (and everything under a stage or container) stop taking single touches.
	public void DisableSingleTouch()
	{
		singleTouchDisabled = true;
	}

	// A node that is an FMultiTouchableInterface gets the touches while it is on a stage.
	public void EnableMultiTouch()
	{
		_wantsMultiTouch = true;
		multiTouchDisabled = false;
		if (_stage != null && this is FMultiTouchableInterface) Futile.touchManager.AddMultiTouchTarget((FMultiTouchableInterface)this);
	}

	public void DisableMultiTouch()
	{
		_wantsMultiTouch = false;
		multiTouchDisabled = true;
		if (this is FMultiTouchableInterface) Futile.touchManager.RemoveMultiTouchTarget((FMultiTouchableInterface)this);
	}
}
