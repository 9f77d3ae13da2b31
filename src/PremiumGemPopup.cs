/*
 * Sets up the premium purchase popup from the "moreGems_pre" layout. Its buy buttons are routed to
 * the inherited ButtonRelease handler, and the layout is then adapted to the build. Web builds get
 * a widened slab, a fixed cost label and their own buy button. Builds whose resource suffix
 * contains "ipad" hide the web-only parts and show the billing price.
 */
using System;
using UnityEngine;

public class PremiumGemPopup : GemPopup
{
    public PremiumGemPopup() : base("moreGems_pre")
    {
        buttons["moreGemsPre_infiniteHearts"].clickSoundName = "buy_something";
        buttons["moreGemsPre_infiniteHearts"].SignalRelease += ButtonRelease;

        // The web-build buy button is wired only when IS_WEB_BUILD is set, matching the layout
        // branch below that keeps it visible.
        if (DtDConfig.IS_WEB_BUILD)
        {
            buttons["kongregate_moreGemss_infiniteHearts"].clickSoundName = "buy_something";
            buttons["kongregate_moreGemss_infiniteHearts"].SignalRelease += ButtonRelease;
        }

        // we hide the arrows
        images["moreGems_gold_arrow_right"].isVisible = false;
        images["moreGems_gold_arrow_left"].isVisible = false;

        // change layout if this is web build
        if (DtDConfig.IS_WEB_BUILD)
        {
            labels["unlimited"].text = string.Empty;
            labels["hearts"].text = string.Empty;
            labels["all_ads"].text = string.Empty;
            labels["removes"].text = string.Empty;
            labels["more_profiles"].text = string.Empty;
            labels["25_gems"].text = string.Empty;
            labels["infiniteHearts_cost"].text = "50 KREDS";

            images["moreGems_infiniteHearts_slab"].scaleX = 1.5f;
            buttons["moreGemsPre_infiniteHearts"].isVisible = false;
        }
        else if (Futile.resourceSuffix.Contains("ipad"))
        {
            labels["kongregate_1"].text = string.Empty;
            labels["kongregate_2"].text = string.Empty;
            labels["kongregate_3"].text = string.Empty;
            buttons["kongregate_moreGemss_infiniteHearts"].isVisible = false;

            // A price of 0 keeps the layout's own cost text. For a non-web build without "ipad" in
            // the resource suffix neither branch runs, so every label stays as laid out.
            if (DABilling.instance.premiumPackage.Price != 0)
            {
                labels["infiniteHearts_cost"].text = DABilling.instance.premiumPackage.Price.ToString();
            }
        }
    }
}
