/*
 * Shows the store. The three gem-pack buttons add a fixed number of gems to the player and the gem
 * total label is rewritten after each purchase, while Done returns to the map screen.
 */
using UnityEngine;

public class StoreScreen : GameScreen
{
    public StoreScreen() : base("store")
    {
        buttons["storeDone"].SignalRelease += onDone;
        buttons["storeGemsPack1"].clickSoundName = "buy_something";
        buttons["storeGemsPack2"].clickSoundName = "buy_something";
        buttons["storeGemsPack3"].clickSoundName = "buy_something";
        buttons["storeGemsPack1"].SignalRelease += onBuy;
        buttons["storeGemsPack2"].SignalRelease += onBuy;
        buttons["storeGemsPack3"].SignalRelease += onBuy;

        foreach (string key in labels.Keys)
        {
            Debug.Log(key);
        }

        // Each weapon's cost label is linked to its toggle's "on" state.
        toggles["storeUVRay"].linkNodeToState(labels["UVRay_cost"], "on");
        toggles["storeShotgun"].linkNodeToState(labels["shotgun_cost"], "on");
        toggles["storeCrossbow"].linkNodeToState(labels["crossbow_cost"], "on");

        refreshGems();
    }

    public void refreshGems()
    {
        Debug.Log("PLAYER SHOULD HAVE " + Player.instance.currentGems + "" + "");
        // The label is rewritten from Player's current gem count each time this runs.
        labels["gem_total"].text = Player.instance.currentGems + "";
    }

    public void onDone(FButton button)
    {
        DtDScreenManager.LoadMapScreen(ScreenSourceDirection.WaitForDoors);
    }

    public void onBuy(FButton button)
    {
        Debug.Log(button.data + "");
        switch (button.data as string)
        {
            // Packs 1, 2 and 3 add 25, 50 and 100 gems. Other data adds nothing, but the total is
            // still refreshed.
            case "storeGemsPack1":
                Player.instance.AddGems(25);
                break;
            case "storeGemsPack2":
                Player.instance.AddGems(50);
                break;
            case "storeGemsPack3":
                Player.instance.AddGems(100);
                break;
            default:
                break;
        }

        refreshGems();
    }
}
