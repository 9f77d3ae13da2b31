/*
 * Turns one shared "generic" layout into alerts, confirmations, text-entry prompts, a daily
 * challenge notice or an upgrade notice by hiding and disabling the parts a type does not use and
 * choosing which buttons act as okayButton and cancelButton. Instances come only from
 * CreateGenericPopup, which also records the widest placeholder line length that SetMessage later
 * uses to wrap text. The Set methods and the touch methods return the same popup, so calls can be
 * chained after creation. ConfineTouchToPopup limits touches to the popup's buttons until okay or
 * cancel is released, when FreeTouchFromPopup undoes it.
 */
using UnityEngine;

public class GenericPopup : GameScreen
{
    /// <summary>
    /// Plain, Locked and Emphasis variants differ only in decoration: plain hides the confirm icon
    /// and both lock images, Locked keeps the lock images, and Emphasis keeps the confirm icon.
    /// Alert types use alert_okay and generic_close, while Confirm and TextEntry types use
    /// confirm_okay and confirm_cancel.
    /// </summary>
    public enum Type
    {
        Alert,
        LockedAlert,
        EmphasisAlert,
        Confirm,
        LockedConfirm,
        EmphasisConfirm,
        TextEntryAlert,
        LockedTextEntryAlert,
        EmphasisTextEntryAlert,
        DailyChallengeAlert,
        UpgradeAlert
    }

    /// <summary>
    /// True between ConfineTouchToPopup and FreeTouchFromPopup; it keeps the touch context from
    /// being removed twice.
    /// </summary>
    private bool touchIsConfined;

    /// <summary>
    /// Set by CreateGenericPopup to whichever layout button the type uses; it stays null for a
    /// value outside the enum, as does cancelButton.
    /// </summary>
    public FButton okayButton;

    public FButton cancelButton;

    /// <summary>
    /// Created only for the three text-entry types and null for every other type.
    /// </summary>
    public FTextEntryField textField;

    /// <summary>
    /// Holds -1 until CreateGenericPopup replaces it with the longest placeholder line length.
    /// </summary>
    private int maxCharsPerLine = -1;

    /// <summary>
    /// Private so every popup goes through CreateGenericPopup; the daily and upgrades containers
    /// start hidden, and only the DailyChallengeAlert and UpgradeAlert branches show them again.
    /// </summary>
    private GenericPopup() : base("generic")
    {
        okayButton = null;
        cancelButton = null;
        textField = null;
        containers["daily"].isVisible = false;
        containers["upgrades"].isVisible = false;
    }

    public static GenericPopup CreateGenericPopup(Type popupType)
    {
        GenericPopup message = new GenericPopup();
        // Reads the layout's initial line texts before SetMessage overwrites them; for example,
        // placeholder lengths of 20, 28 and 15 give a limit of 28 characters per line.
        message.maxCharsPerLine = Mathf.Max(message.labels["line1"].text.Length,
                                            message.labels["line2"].text.Length,
                                            message.labels["line3"].text.Length);

        // Every branch except UpgradeAlert leaves the header and the three message lines visible;
        // there is no default case, so an undefined value returns the popup with nothing hidden.
        switch (popupType)
        {
            case Type.Alert:
                message.buttons["confirm_cancel"].isEnabled = false;
                message.buttons["confirm_cancel"].isVisible = false;
                message.buttons["confirm_okay"].isEnabled = false;
                message.buttons["confirm_okay"].isVisible = false;

                // The name button and label serve text entry, so alert and confirm types hide
                // them.
                message.buttons["name"].isVisible = false;
                // Unlike the constructor, which only hides these containers, this detaches them
                // from the popup.
                message.containers["daily"].RemoveFromContainer();
                message.containers["upgrades"].RemoveFromContainer();
                message.images["generic_confirm_icon"].isVisible = false;
                message.images["generic_lock_top"].isVisible = false;
                message.images["generic_lock_bottom"].isVisible = false;
                message.labels["name"].isVisible = false;

                message.okayButton = message.buttons["alert_okay"];
                message.cancelButton = message.buttons["generic_close"];
                break;

            case Type.LockedAlert:
                message.buttons["confirm_cancel"].isEnabled = false;
                message.buttons["confirm_cancel"].isVisible = false;
                message.buttons["confirm_okay"].isEnabled = false;
                message.buttons["confirm_okay"].isVisible = false;

                message.buttons["name"].isVisible = false;
                message.containers["daily"].RemoveFromContainer();
                message.containers["upgrades"].RemoveFromContainer();
                message.images["generic_confirm_icon"].isVisible = false;
                message.labels["name"].isVisible = false;

                message.okayButton = message.buttons["alert_okay"];
                message.cancelButton = message.buttons["generic_close"];
                break;

            case Type.EmphasisAlert:
                message.buttons["confirm_cancel"].isEnabled = false;
                message.buttons["confirm_cancel"].isVisible = false;
                message.buttons["confirm_okay"].isEnabled = false;
                message.buttons["confirm_okay"].isVisible = false;

                message.buttons["name"].isVisible = false;
                message.containers["daily"].RemoveFromContainer();
                message.containers["upgrades"].RemoveFromContainer();
                message.images["generic_lock_top"].isVisible = false;
                message.images["generic_lock_bottom"].isVisible = false;
                message.labels["name"].isVisible = false;

                message.okayButton = message.buttons["alert_okay"];
                message.cancelButton = message.buttons["generic_close"];
                break;

            case Type.Confirm:
                message.buttons["alert_okay"].isEnabled = false;
                message.buttons["alert_okay"].isVisible = false;
                message.buttons["generic_close"].isEnabled = false;
                message.buttons["generic_close"].isVisible = false;

                message.buttons["name"].isVisible = false;
                message.containers["daily"].RemoveFromContainer();
                message.containers["upgrades"].RemoveFromContainer();
                message.images["generic_confirm_icon"].isVisible = false;
                message.images["generic_lock_top"].isVisible = false;
                message.images["generic_lock_bottom"].isVisible = false;
                message.labels["name"].isVisible = false;

                message.okayButton = message.buttons["confirm_okay"];
                message.cancelButton = message.buttons["confirm_cancel"];
                break;

            case Type.LockedConfirm:
                message.buttons["alert_okay"].isEnabled = false;
                message.buttons["alert_okay"].isVisible = false;
                message.buttons["generic_close"].isEnabled = false;
                message.buttons["generic_close"].isVisible = false;

                message.buttons["name"].isVisible = false;
                message.containers["daily"].RemoveFromContainer();
                message.containers["upgrades"].RemoveFromContainer();
                message.images["generic_confirm_icon"].isVisible = false;
                message.labels["name"].isVisible = false;

                message.okayButton = message.buttons["confirm_okay"];
                message.cancelButton = message.buttons["confirm_cancel"];
                break;

            case Type.EmphasisConfirm:
                message.buttons["alert_okay"].isEnabled = false;
                message.buttons["alert_okay"].isVisible = false;
                message.buttons["generic_close"].isEnabled = false;
                message.buttons["generic_close"].isVisible = false;

                message.buttons["name"].isVisible = false;
                message.images["generic_lock_top"].isVisible = false;
                message.images["generic_lock_bottom"].isVisible = false;
                message.containers["daily"].RemoveFromContainer();
                message.containers["upgrades"].RemoveFromContainer();
                message.labels["name"].isVisible = false;

                message.okayButton = message.buttons["confirm_okay"];
                message.cancelButton = message.buttons["confirm_cancel"];
                break;

            case Type.TextEntryAlert:
                message.buttons["alert_okay"].isEnabled = false;
                message.buttons["alert_okay"].isVisible = false;
                message.buttons["generic_close"].isEnabled = false;
                message.buttons["generic_close"].isVisible = false;

                message.images["generic_confirm_icon"].isVisible = false;
                message.images["generic_lock_top"].isVisible = false;
                message.images["generic_lock_bottom"].isVisible = false;
                message.containers["daily"].RemoveFromContainer();
                message.containers["upgrades"].RemoveFromContainer();

                message.okayButton = message.buttons["confirm_okay"];
                message.cancelButton = message.buttons["confirm_cancel"];

                // Wraps the visible name button and label so the user can type into them;
                // LockedTextEntryAlert and EmphasisTextEntryAlert do the same.
                message.textField = new FTextEntryField(message.buttons["name"], message.labels["name"]);
                break;

            case Type.LockedTextEntryAlert:
                message.buttons["alert_okay"].isEnabled = false;
                message.buttons["alert_okay"].isVisible = false;
                message.buttons["generic_close"].isEnabled = false;
                message.buttons["generic_close"].isVisible = false;
                
                message.containers["daily"].RemoveFromContainer();
                message.containers["upgrades"].RemoveFromContainer();
                message.images["generic_confirm_icon"].isVisible = false;

                message.okayButton = message.buttons["confirm_okay"];
                message.cancelButton = message.buttons["confirm_cancel"];

                message.textField = new FTextEntryField(message.buttons["name"], message.labels["name"]);
                break;

            case Type.EmphasisTextEntryAlert:
                message.buttons["alert_okay"].isEnabled = false;
                message.buttons["alert_okay"].isVisible = false;
                message.buttons["generic_close"].isEnabled = false;
                message.buttons["generic_close"].isVisible = false;

                message.containers["daily"].RemoveFromContainer();
                message.containers["upgrades"].RemoveFromContainer();
                message.images["generic_lock_top"].isVisible = false;
                message.images["generic_lock_bottom"].isVisible = false;

                message.okayButton = message.buttons["confirm_okay"];
                message.cancelButton = message.buttons["confirm_cancel"];

                message.textField = new FTextEntryField(message.buttons["name"], message.labels["name"]);
                break;
            // Hides every standard button and shows the daily container instead; okayButton is
            // daily_okay, while cancelButton is confirm_cancel, which this branch leaves hidden
            // and disabled.
            case Type.DailyChallengeAlert:
                message.buttons["confirm_cancel"].isEnabled = false;
                message.buttons["confirm_cancel"].isVisible = false;
                message.buttons["confirm_okay"].isEnabled = false;
                message.buttons["confirm_okay"].isVisible = false;
                message.buttons["name"].isVisible = false;
                message.buttons["generic_close"].isVisible = false;
                message.buttons["generic_close"].isEnabled = false;
                message.images["generic_confirm_icon"].isVisible = false;
                message.images["generic_lock_top"].isVisible = false;
                message.images["generic_lock_bottom"].isVisible = false;
                message.buttons["alert_okay"].isVisible = false;
                message.buttons["alert_okay"].isEnabled = false;
                message.labels["name"].isVisible = false;
                message.cancelButton = message.buttons["confirm_cancel"];
                message.okayButton = message.buttons["daily_okay"];

                // The gems_earned label shows the current daily challenge's gem reward as plain
                // text.
                LevelChallengeModel dailyChallenge = LevelChallengeModel.GetDailyChallenge();

                message.containers["daily"].isVisible = true;
                message.labels["gems_earned"].text = dailyChallenge.GemReward + "";

                // Within this factory, only DailyChallengeAlert and UpgradeAlert add a modal.
                message.AddModal();
                break;
            // This type also hides the header and the three message lines, so SetHeader and
            // SetMessage change nothing visible here; its buttons come from the upgrades
            // container.
            case Type.UpgradeAlert:
                message.buttons["confirm_cancel"].isEnabled = false;
                message.buttons["confirm_cancel"].isVisible = false;
                message.buttons["confirm_okay"].isEnabled = false;
                message.buttons["confirm_okay"].isVisible = false;
                
                message.buttons["name"].isVisible = false;
                message.buttons["alert_okay"].isVisible = false;
                message.buttons["alert_okay"].isEnabled = false;
                message.buttons["generic_close"].isVisible = false;
                message.buttons["generic_close"].isEnabled = false;
                message.images["generic_confirm_icon"].isVisible = false;
                message.images["generic_lock_top"].isVisible = false;
                message.images["generic_lock_bottom"].isVisible = false;
                message.labels["name"].isVisible = false;
                message.labels["line1"].isVisible = false;
                message.labels["line2"].isVisible = false;
                message.labels["line3"].isVisible = false;
                message.labels["header"].isVisible = false;

                message.containers["upgrades"].isVisible = true;
                message.okayButton = message.buttons["upgrade_go"];
                message.cancelButton = message.buttons["upgrades_close"];

                message.labels["skills_value"].text = UpgradeScreen.CalculateFreeSP(-1) + "";

                message.AddModal();
                break;
        }
        return message;
    }

    /// <summary>
    /// Needs okayButton and cancelButton to be set, so call it on a popup created with a type from
    /// the enum; the name button is included even when the type hides it. Releasing either okay or
    /// cancel runs ReleaseTouchContext, which frees the touch context.
    /// </summary>
    public GenericPopup ConfineTouchToPopup()
    {
        Futile.touchManager.AddToTouchableContext(okayButton, cancelButton, buttons["name"]);
        okayButton.SignalRelease += ReleaseTouchContext;
        cancelButton.SignalRelease += ReleaseTouchContext;

        touchIsConfined = true;

        return this;
    }

    /// <summary>
    /// Once touchIsConfined is cleared, further calls do nothing; otherwise this removes the touch
    /// context and the two release handlers that ConfineTouchToPopup added.
    /// </summary>
    public GenericPopup FreeTouchFromPopup()
    {
        if (!touchIsConfined)
        {
            return this;
        }

        Futile.touchManager.RemoveTouchableContext();
        okayButton.SignalRelease -= ReleaseTouchContext;
        cancelButton.SignalRelease -= ReleaseTouchContext;

        touchIsConfined = false;

        return this;
    }

    /// <summary>
    /// Matches the SignalRelease signature so that releasing okay or cancel ends the confinement;
    /// the button argument is not used.
    /// </summary>
    private void ReleaseTouchContext(FButton button)
    {
        FreeTouchFromPopup();
    }

    /// <summary>
    /// Returns this so calls can be chained, e.g.
    /// CreateGenericPopup(Type.Alert).SetHeader(header).SetMessage(text).
    /// </summary>
    public GenericPopup SetHeader(string header)
    {
        labels["header"].text = header;

        return this;
    }

    /// <summary>
    /// Uses the given lines as they are unless only text was passed and it is longer than
    /// maxCharsPerLine; in that case it splits text on separator and fills the three lines
    /// greedily.
    /// </summary>
    public GenericPopup SetMessage(string text, string secondLine = "", string thirdLine = "", char separator = ' ')
    {
        //attempt to free-format what we received if secondLine/thirdLine are not specified
        if (secondLine == string.Empty && thirdLine == string.Empty && text.Length > maxCharsPerLine)
        {
            string[] allWords = text.Split(separator);

            text = string.Empty;
            int i = 0;
            // A word is added only while the line length plus one space plus the word stays
            // strictly below maxCharsPerLine; with a limit of 10, "one two three four" becomes "
            // one two", " three" and " four", and each line keeps a leading space.
            for (; i < allWords.Length && text.Length + 1 + allWords[i].Length < maxCharsPerLine; ++i)
            {
                text += " " + allWords[i];
            }
            secondLine = string.Empty;
            for (; i < allWords.Length && secondLine.Length + 1 + allWords[i].Length < maxCharsPerLine; ++i)
            {
                secondLine += " " + allWords[i];
            }
            thirdLine = string.Empty;
            // Words left after the third line are dropped, and a word of maxCharsPerLine - 1 or
            // more characters fits no line, so it and every word after it are lost.
            for (; i < allWords.Length && thirdLine.Length + 1 + allWords[i].Length < maxCharsPerLine; ++i)
            {
                thirdLine += " " + allWords[i];
            }
        }

        // The labels receive whatever was built, so a line may be empty when the words ran out
        // early.
        labels["line1"].text = text;
        labels["line2"].text = secondLine;
        labels["line3"].text = thirdLine;

        return this;
    }
}
