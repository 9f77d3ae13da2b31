// Stand-in for Futile's FContainer and FStage: an ordered list of child nodes (later children draw above
// earlier ones and take touches first); joining or leaving a stage runs the stage hooks down the subtree.
using System.Collections.Generic;
using UnityEngine;

public class FContainer : FNode
{
	protected List<FNode> _childNodes = new List<FNode>();

	public FContainer()
	{
	}

	public void AddChild(FNode node)
	{
		AddChildAtIndex(node, _childNodes.Count);
	}

	public void AddChildAtIndex(FNode node, int index)
	{
		if (node.container == this)
		{
			MoveChildToIndex(node, index);
			return;
		}
		node.RemoveFromContainer();
		_childNodes.Insert(Mathf.Clamp(index, 0, _childNodes.Count), node);
		node.HandleAddedToContainer(this);
		if (_stage != null) node.JoinStage(_stage);
	}

	public void RemoveChild(FNode node)
	{
		if (node == null || node.container != this) return;
		node.LeaveStage();
		_childNodes.Remove(node);
		node.HandleRemovedFromContainer();
	}

	public void RemoveAllChildren()
	{
		foreach (FNode node in _childNodes.ToArray()) RemoveChild(node);
	}

	public int GetChildCount()
	{
		return _childNodes.Count;
	}

	public FNode GetChildAt(int index)
	{
		return _childNodes[index];
	}

	public int IndexOf(FNode node)
	{
		return _childNodes.IndexOf(node);
	}

	internal void MoveChildToIndex(FNode node, int index)
	{
		if (!_childNodes.Remove(node)) return;
		_childNodes.Insert(Mathf.Clamp(index, 0, _childNodes.Count), node);
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		foreach (FNode node in _childNodes.ToArray()) if (node.container == this && _stage != null) node.JoinStage(_stage);
	}

	public override void HandleRemovedFromStage()
	{
		foreach (FNode node in _childNodes.ToArray()) node.LeaveStage();
		base.HandleRemovedFromStage();
	}
}

// A root container: always on stage itself; Futile.AddStage makes it take part in touches and the text view.
public class FStage : FContainer
{
	public string name;
	public int layer;

	public FStage(string name)
	{
		this.name = name;
		_stage = this;
	}

	public override void HandleRemovedFromStage()
	{
	}
}
