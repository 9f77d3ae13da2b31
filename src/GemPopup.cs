/*
 * Shows the gem store popup in one of two layout variants and wires its three gem buttons and its
 * close button to ButtonRelease, which starts the matching purchase or closes the screen. The
 * constructor places an email widget at a layout anchor, then empties the email containers again
 * when an email was already sent, collection is off or the player already has one. The static
 * sentUpEmail flag is shared by every instance, so a successful submission in one popup hides the
 * email area in all later ones. Cost labels take fixed text on web builds and billing prices
 * otherwise.
 */
using UnityEngine;

public class GemPopup : GameScreen
{
	/// <summary>
	/// Set only by the email widget's success callback; because it is static, it outlives the popup
	/// that set it.
	/// </summary>
	protected static bool sentUpEmail = false;
    public FTextEntryField emailField;
    public EmailWidget emailWidget;

    /// <summary>
    /// Any popupName other than "moreGems_post" selects the "pre_" button keys, so that layout must
    /// contain buttons named with that prefix.
    /// </summary>
    public GemPopup(string popupName = "moreGems_post")
        : base(popupName)
    {
        AddModal();
        string prefix = popupName == "moreGems_post" ? "post_" : "pre_";
        buttons[prefix + "moreGems_gem3"].clickSoundName = "buy_something";
        buttons[prefix + "moreGems_gem2"].clickSoundName = "buy_something";
        buttons[prefix + "moreGems_gem1"].clickSoundName = "buy_something";
        buttons[prefix + "moreGems_gem3"].SignalRelease += ButtonRelease;
        buttons[prefix + "moreGems_gem2"].SignalRelease += ButtonRelease;
        buttons[prefix + "moreGems_gem1"].SignalRelease += ButtonRelease;
        buttons[prefix + "moreGems_close"].SignalRelease += ButtonRelease;
        // This subscribes to a static billing event, so any successful purchase runs HideScreen on
        // this popup.
        DABilling.OnPurchaseSuccessful += HideScreen;

        //try adding email collection
        string anchorName = "moreGems_pre_email_anchor";
        if (!images.ContainsKey(anchorName))
        {
            //if no pre anchor, use post
            anchorName = "moreGems_post_email_anchor";
        }
        emailWidget = new EmailWidget("moreGems_emailPre", "moreGems_emailPost");
        emailWidget.x = images[anchorName].x;
        emailWidget.y = images[anchorName].y;
        containers["bottom"].AddChild(emailWidget);
        emailWidget.onSubmissionSuccess += () => {
           sentUpEmail = true;
        };
        positions.Add("emailWidget", emailWidget.GetPosition() /* this is the anchor */);
        emailWidget.data = "emailWidget";

        AddAnimationGuide("intro", "moreGems_intro", "position", "in");
        AddAnimationGuide("exit", "moreGems_intro", "position", "out");

        // The widget is added first and removed here, so the bottom and rope containers end up
        // empty when an email is already known or collection is disabled.
        if (sentUpEmail || !DtDConfig.CollectEmails || Player.IsEmailCollected())
        {
            containers["bottom"].RemoveAllChildren();
            containers["rope"].RemoveAllChildren();
        }

        if (DtDConfig.IS_WEB_BUILD)
        {
            labels["gem1_cost"].text = "20 KREDS";
            labels["gem2_cost"].text = "50 KREDS";
            labels["gem3_cost"].text = "200 KREDS";
            images["moreGems_" + prefix + "gemSlab1"].scaleX = 1.4f;
            images["moreGems_" + prefix + "gemSlab2"].scaleX = 1.4f;
            images["moreGems_" + prefix + "gemSlab3"].scaleX = 1.6f;
        }
        else
        {
            // A zero price leaves the label text from the layout untouched; the same rule applies
            // to each package below.
            if (DABilling.instance.smallGems.Price != 0)
            {
                labels["gem1_cost"].text = DABilling.instance.smallGems.Price.ToString() + "";
            }
            if (DABilling.instance.mediumGems.Price != 0)
            {
                labels["gem2_cost"].text = DABilling.instance.mediumGems.Price.ToString() + "";
            }
            if (DABilling.instance.largeGems.Price != 0)
            {
                labels["gem3_cost"].text = DABilling.instance.largeGems.Price.ToString() + "";
            }
            if (DABilling.instance.premiumPackage.Price != 0)
            {
                labels["infiniteHearts_cost"].text = DABilling.instance.premiumPackage.Price.ToString() + "";
            }
            Debug.Log("****************** " + DABilling.instance.smallGems.Price);
        }
    }

    protected static string SUBMIT_URL = "http://dtd.example/webviews/register_json";

    public void ButtonRelease(FButton button)
    {
        // Dispatches on the button's data string, where the pre and post variants of a gem button
        // map to the same package; any unlisted data string reaches the default branch.
        switch ((string)button.data)
        {
            case "pre_moreGems_gem1":
            case "post_moreGems_gem1":
                PlaygroundSDK.LogEvent("buy", "gems", "click", "package:" + DABilling.instance.smallGems.name);
                DABilling.PurchaseSmallGems();
                break;
            case "pre_moreGems_gem2":
            case "post_moreGems_gem2":
                PlaygroundSDK.LogEvent("buy", "gems", "click", "package:" + DABilling.instance.mediumGems.name);
                DABilling.PurchaseMediumGems();
                break;
            case "pre_moreGems_gem3":
            case "post_moreGems_gem3":
                PlaygroundSDK.LogEvent("buy", "gems", "click", "package:" + DABilling.instance.largeGems.name);
                DABilling.PurchaseLargeGems();
                break;
            case "kongregate_moreGemss_infiniteHearts":
            case "moreGemsPre_infiniteHearts":
                // Closes the popup right after starting the purchase, without waiting for
                // OnPurchaseSuccessful.
                PlaygroundSDK.LogEvent("buy", "premium", "click", "location:gems");
                BuyPremium();
                HideScreen();
                break;
            default:
                HideScreen();
				// This is the constructor's condition reversed, so the bottom container is shown
				// only when the constructor did not empty it.
				if (!sentUpEmail && DtDConfig.CollectEmails && !Player.IsEmailCollected())
				{
                    containers["bottom"].isVisible = true;
				}
                break;
        }
    }

    /// <summary>
    /// Static so other screens can start the premium purchase without a GemPopup instance;
    /// HeartPopup calls it this way.
    /// </summary>
    public static void BuyPremium()
    {
        DABilling.PurchasePremiumPack();
    }

    /// <summary>
    /// Also runs from OnPurchaseSuccessful, so the close event is logged after a purchase as well
    /// as on a plain close; the screen is hidden only inside the delegate handed to ExitAnd.
    /// </summary>
    public void HideScreen()
    {
        PlaygroundSDK.LogEvent("buy", "gems", "close");
        FSoundManager.PlaySound("rope_creak");
        ExitAnd(delegate()
        {
            ScreenManager.hideScreen(this, ScreenSourceDirection.Instant);
        });
    }
}
