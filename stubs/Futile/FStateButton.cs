// Stand-in for the studio's FStateButton and FToggle (Futile additions). An FStateButton holds one FButton per
// state string (the caller adds them as children; finalize wires them); setting state shows that state's button
// and the nodes linked to that state and hides the others. An FToggle, on a release, fires SignalRelease and then
// SignalToggle, before its state changes, only while its state is in toggleStates ("on", "off" unless added to:
// a "locked" tab is no toggle); if the (last) SignalToggle handler returns true, the state moves to the next one.
using System;
using System.Collections.Generic;

public class FStateButton : FContainer
{
	public Dictionary<string, FButton> buttons = new Dictionary<string, FButton>();

	string _state;
	bool _isEnabled = true;
	bool _isFinalized;
	List<KeyValuePair<FNode, string>> _links = new List<KeyValuePair<FNode, string>>();

	public event Action<FStateButton> SignalPress;
	public event Action<FStateButton> SignalRelease;

	public FStateButton()
	{
	}

	public void addState(string state, FButton button)
	{
		buttons[state] = button;
		if (_isFinalized) Wire(button);
	}

	// Ends construction: the buttons report to this state button, and it starts in its first state.
	public void finalize()
	{
		if (_isFinalized) return;
		_isFinalized = true;
		foreach (FButton button in buttons.Values) Wire(button);
		if (_state == null)
		{
			foreach (string first in buttons.Keys) { state = first; break; }
		}
	}

	void Wire(FButton button)
	{
		button.SignalPress += HandlePress;
		button.SignalRelease += HandleRelease;
	}

	public string state
	{
		get { return _state; }
		set
		{
			_state = value;
			foreach (KeyValuePair<string, FButton> pair in buttons) pair.Value.isVisible = pair.Key == value;
			foreach (KeyValuePair<FNode, string> link in _links) link.Key.isVisible = IsLinkShown(link.Key);
		}
	}

	public bool isEnabled
	{
		get { return _isEnabled; }
		set
		{
			_isEnabled = value;
			foreach (FButton button in buttons.Values) button.isEnabled = value;
		}
	}

	// The node is visible only while this is in that state (or in another state it is linked to).
	public void linkNodeToState(FNode node, string state)
	{
		_links.Add(new KeyValuePair<FNode, string>(node, state));
		node.isVisible = IsLinkShown(node);
	}

	bool IsLinkShown(FNode node)
	{
		foreach (KeyValuePair<FNode, string> link in _links)
		{
			if (link.Key == node && link.Value == _state) return true;
		}
		return false;
	}

	void HandlePress(FButton button)
	{
		if (SignalPress != null) SignalPress(this);
	}

	protected virtual void HandleRelease(FButton button)
	{
		if (SignalRelease != null) SignalRelease(this);
	}
}

public class FToggle : FStateButton
{
	public delegate bool ToggleDelegate(FToggle toggle);

	public event ToggleDelegate SignalToggle;

	public List<string> toggleStates = new List<string> { "on", "off" };

	public FToggle()
	{
	}

	protected override void HandleRelease(FButton button)
	{
		base.HandleRelease(button);
		int index = toggleStates.IndexOf(state);
		bool advance = index >= 0 && SignalToggle != null && SignalToggle(this);
		if (advance) state = toggleStates[(index + 1) % toggleStates.Count];
	}
}
