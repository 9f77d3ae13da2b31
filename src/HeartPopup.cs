using System;
using UnityEngine;
using UnityEngine.Advertisements;

public class HeartPopup : GameScreen
{
    public HeartPopup()
        : base("moreHearts")
    {
        AddModal();
        buttons["moreHearts_refill"].SignalRelease += ButtonRelease;
        buttons["moreHearts_close"].SignalRelease += ButtonRelease;
        DABilling.OnPurchaseSuccessful += HideScreen;
        AddAnimationGuide("intro", "moreHearts_intro", "position", "in");
        AddAnimationGuide("exit", "moreHearts_intro", "position", "out");
        if (DtDConfig.IS_WEB_BUILD)
        {
            buttons["moreHearts_infiniteHearts"].isVisible = false;
            buttons["kongregate_moreHearts_infiniteHearts"].SignalRelease += ButtonRelease;
            labels["unlimited"].text = string.Empty;
            labels["hearts"].text = string.Empty;
            labels["all_ads"].text = string.Empty;
            labels["removes"].text = string.Empty;
            labels["more_profiles"].text = string.Empty;
            labels["25_gems"].text = string.Empty;
            labels["infiniteHearts_cost"].text = "50 KREDS";
            images["moreHearts_infiniteHearts_slab"].scale = 1.4f;
            labels["refill"].text = string.Empty;
            images["moreHearts_smHeartIcon"].isVisible = false;
            buttons["moreHearts_refill"].isVisible = false;
        }
        else
        {
            if (Futile.resourceSuffix.Contains("ipad"))
            {
                buttons["kongregate_moreHearts_infiniteHearts"].isVisible = false;
                labels["kongregate_1"].text = string.Empty;
                labels["kongregate_2"].text = string.Empty;
                labels["kongregate_3"].text = string.Empty;
            }
            buttons["moreHearts_infiniteHearts"].SignalRelease += ButtonRelease;
            if (DABilling.instance.premiumPackage.Price != 0)
            {
                labels["infiniteHearts_cost"].text = DABilling.instance.premiumPackage.Price.ToString() + "";
            }

#if !UNITY_EDITOR
                if (!Advertisement.isReady())
                {
                    labels["refill"].text = string.Empty;
                    images["moreHearts_smHeartIcon"].isVisible = false;
                    buttons["moreHearts_refill"].isVisible = false;
                }
#endif
        
        }
    }

    public void ButtonRelease(FButton button)
    {
#if !UNITY_EDITOR
        switch ((string)button.data)
        {
            case "moreHearts_refill":
                PlaygroundSDK.LogEvent("buy", "hearts", "show_ad");
                var options = new ShowOptions();
                options.pause = true;
                options.resultCallback = result =>
                {
                    Debug.Log("RESULT: " + result.ToString());
                    switch (result)
                    {
                        case ShowResult.Finished:
                            Debug.Log("REFILL HEARTS");
                            Player.instance.SetHearts(Player.MAX_HEARTS);
                            HideScreen();
                            break;
                        default:
                            Debug.Log("VIDEO CANCELLED");
                            break;
                    }
                };
                Advertisement.Show(null, options);
                break;
            case "moreHearts_infiniteHearts":
                PlaygroundSDK.LogEvent("buy", "premium", "click", "location:hearts");
                GemPopup.BuyPremium();
                HideScreen();
                break;
            case "kongregate_moreHearts_infiniteHearts":
                PlaygroundSDK.LogEvent("buy", "premium", "click", "location:hearts");
                GemPopup.BuyPremium();
                HideScreen();
                break;
            default:
                PlaygroundSDK.LogEvent("buy", "hearts", "cancel");
                HideScreen();
                break;
        }
#endif
    }

    public void HideScreen()
    {
        PlaygroundSDK.LogEvent("buy", "hearts", "close");
        ExitAnd(delegate()
        {
            ScreenManager.hideScreen(this, ScreenSourceDirection.Instant);
        });
    }
}
