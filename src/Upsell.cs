/*
 * Premium upsell popup whose purchase buttons all log a click, hide the popup at once and call
 * GemPopup.BuyPremium. The constructor picks a layout. Web builds blank the standard feature
 * labels, set the cost text and hide the standard hearts button. Resource suffixes containing ipad
 * instead blank the kongregate labels and hide that button.
 */
using UnityEngine;

public class Upsell : GameScreen {
	
	public Upsell() : base("premium") {
		buttons["premium_infiniteHearts"].clickSoundName = "buy_something";
		buttons["premium_infiniteHearts"].SignalRelease += ButtonRelease;

		if (DtDConfig.IS_WEB_BUILD) {
			buttons["kongregate_premium_infiniteHearts"].clickSoundName = "buy_something";
			buttons["kongregate_premium_infiniteHearts"].SignalRelease += ButtonRelease;
		}

		buttons["premium_go"].clickSoundName = "buy_something";
		buttons["premium_go"].SignalRelease += ButtonRelease;
		buttons["premium_close"].SignalRelease += onClose;

		if (DtDConfig.IS_WEB_BUILD) {
			labels["unlimited"].text = string.Empty;
			labels["hearts"].text = string.Empty;
			labels["all_ads"].text = string.Empty;
			labels["removes"].text = string.Empty;
			labels["more_profiles"].text = string.Empty;
			labels["25_gems"].text = string.Empty;

			labels["infiniteHearts_cost"].text = "50 KREDS";

			images["premium_infiniteHearts_slab"].scaleX = 1.5f;
			buttons["premium_infiniteHearts"].isVisible = false;
		} else if (Futile.resourceSuffix.Contains("ipad")) {
			labels["kongregate_1"].text = string.Empty;
			labels["kongregate_2"].text = string.Empty;
			labels["kongregate_3"].text = string.Empty;
			buttons["kongregate_premium_infiniteHearts"].isVisible = false;
		}

		AddModal();
	}


	void ButtonRelease(FButton button) {
		PlaygroundSDK.LogEvent("buy", "premium", "click", "location:upsell");
		ScreenManager.hideScreen(this, ScreenSourceDirection.Instant);
		GemPopup.BuyPremium();
	}

	void onClose(FButton button) {
		// Clears the delegates of every button before hiding, detaching the popup's handlers.
		foreach (FButton btn in buttons.Values) {
			btn.ClearButtonDelegates();
		}
		ScreenManager.hideScreen(this, ScreenSourceDirection.Instant);
	}
}
