/*
 * Turns a button and a label into a text field. Releasing the button clears the label, opens the
 * on-screen keyboard and hooks Update to Futile's per-frame signal. Update mirrors the keyboard
 * text, reports completion, and unhooks itself once no keyboard remains.
 */
using UnityEngine;

public class FTextEntryField : FContainer
{
	public delegate void TextEntryDoneHandler(FTextEntryField field);

	private FButton background;
	
	private FLabel text;
	private TouchScreenKeyboard keyboard;

	public TextEntryDoneHandler signalTextEntryDone;

	public FTextEntryField(FButton background, FLabel text)
	{
		this.background = background;
		this.text = text;
		
		background.SignalRelease += GiveFocus;
	}

	public string Text
	{
		get { return text.text; }
		// Also pushes the value into an open keyboard, so the next Update does not overwrite the
		// label with old keyboard text.
		set { text.text = value; if (keyboard != null) { keyboard.text = text.text; }}
	}
	
	private void GiveFocus(FButton button)
	{
		text.text = string.Empty;
		
		keyboard = TouchScreenKeyboard.Open(text.text);
		
		Futile.instance.SignalUpdate += Update;
	}
	
	private void Update()
	{
		if (keyboard != null && keyboard.done == true)
		{
			keyboard = null;
			
			if (signalTextEntryDone != null)
			{
				signalTextEntryDone(this);
			}
		}
		else if (keyboard != null && keyboard.active == false)
		{
			keyboard = null;
		}
		else if (keyboard != null && keyboard.active == true)
		{
			text.text = keyboard.text;
		}
		
		// Check to see whether or not keyboard is null again
		if (keyboard == null)
		{
			Futile.instance.SignalUpdate -= Update;
		}    
	}
}
