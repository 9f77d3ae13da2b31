// Stands in for Futile's renderer when the host prints the screen: nothing is drawn, so the stages are
// described as text, and a node can be found by its data name for a tap.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

public static class FStageText
{
	// Every visible node of every stage in draw order, one a line, indented by depth:
	// kind, data name (or <element> for a sprite without one), "text" or [state], stage position, extras
	// (disabled, wipe amount, scale drawn at when not 1, alpha when below 1).
	// Plain containers without a name are not listed; their children are.
	public static string Describe()
	{
		StringBuilder text = new StringBuilder();
		foreach (FStage stage in Futile.stages)
		{
			if (!stage.isVisible) continue;
			text.Append("FStage ").Append(stage.name).Append('\n');
			DescribeChildren(stage, 1, text);
		}
		return text.ToString();
	}

	static void DescribeChildren(FContainer container, int depth, StringBuilder text)
	{
		for (int i = 0; i < container.GetChildCount(); i++)
		{
			FNode node = container.GetChildAt(i);
			if (!node.isVisible) continue;
			bool isWidget = node is FButton || node is FStateButton;
			bool listed = isWidget || !(node is FContainer) || node.data != null;
			if (listed) text.Append(new string(' ', depth * 2)).Append(DescribeNode(node)).Append('\n');
			if (node is FContainer && !isWidget) DescribeChildren((FContainer)node, listed ? depth + 1 : depth, text);
		}
	}

	static string DescribeNode(FNode node)
	{
		StringBuilder line = new StringBuilder(node.GetType().Name);
		FSprite sprite = node as FSprite;
		if (node.data != null) line.Append(' ').Append(node.data);
		else if (sprite != null) line.Append(" <").Append(sprite.element.name).Append('>');
		else line.Append(" -");

		FLabel label = node as FLabel;
		FButton button = node as FButton;
		FStateButton stateButton = node as FStateButton;
		if (label != null) line.Append(" \"").Append(label.text.Replace("\n", "\\n")).Append('"');
		if (button != null && button.label != null) line.Append(" \"").Append(button.label.text).Append('"');
		if (stateButton != null) line.Append(" [").Append(stateButton.state).Append(']');

		Vector2 position = Center(node);
		line.Append(" (").Append(Number(position.x)).Append(", ").Append(Number(position.y)).Append(')');

		if (button != null && !button.isTouchable) line.Append(" disabled");
		if (stateButton != null && !stateButton.isEnabled) line.Append(" disabled");
		FWipeSprite wipe = node as FWipeSprite;
		if (wipe != null) line.Append(" wipe ").Append(Number(Mathf.Min(wipe.wipeLeftAmount, wipe.wipeRightAmount)));
		if (button != null) sprite = button.sprite;
		Vector2 scale = Scale(sprite != null ? sprite : node);
		if (scale.x != 1.0f || scale.y != 1.0f) line.Append(" scale ").Append(Number(scale.x)).Append(',').Append(Number(scale.y));
		float alpha = node.alpha * (sprite == null ? 1.0f : sprite.color.a * (sprite == node ? 1.0f : sprite.alpha));
		if (alpha < 1.0f) line.Append(" alpha ").Append(Number(alpha));
		return line.ToString();
	}

	// The scale the node is drawn at: its own times its containers'.
	static Vector2 Scale(FNode node)
	{
		Vector2 scale = Vector2.one;
		for (; node != null; node = node.container) scale = new Vector2(scale.x * node.scaleX, scale.y * node.scaleY);
		return scale;
	}

	static string Number(float value)
	{
		if (value == 0) value = 0;
		return value.ToString("0.#", CultureInfo.InvariantCulture);
	}

	// Buttons: the centre of their hit area; toggles: that of the current state's button; others: their origin.
	static Vector2 Center(FNode node)
	{
		FStateButton stateButton = node as FStateButton;
		if (stateButton != null && stateButton.state != null && stateButton.buttons.ContainsKey(stateButton.state)) node = stateButton.buttons[stateButton.state];
		if (node is FButton) return ((FButton)node).hitRect.center;
		return node.LocalToGlobal(Vector2.zero);
	}

	// The topmost visible, enabled button or toggle whose data is that name; else the topmost visible node.
	public static bool Find(string data, out Vector2 stagePoint)
	{
		FNode found = null;
		for (int s = Futile.stages.Count - 1; s >= 0 && found == null; s--) found = FindNode(Futile.stages[s], data, true);
		for (int s = Futile.stages.Count - 1; s >= 0 && found == null; s--) found = FindNode(Futile.stages[s], data, false);
		stagePoint = found == null ? Vector2.zero : Center(found);
		return found != null;
	}

	static FNode FindNode(FNode node, string data, bool widgetsOnly)
	{
		if (!node.isVisible) return null;
		FContainer container = node as FContainer;
		if (container != null)
		{
			for (int i = container.GetChildCount() - 1; i >= 0; i--)
			{
				FNode found = FindNode(container.GetChildAt(i), data, widgetsOnly);
				if (found != null) return found;
			}
		}
		if (node.data == null || node.data.ToString() != data) return null;
		if (!widgetsOnly) return node;
		if (node is FButton && ((FButton)node).isTouchable) return node;
		FStateButton stateButton = node as FStateButton;
		if (stateButton != null && stateButton.state != null && stateButton.buttons.ContainsKey(stateButton.state) && stateButton.buttons[stateButton.state].isTouchable) return node;
		return null;
	}
}
