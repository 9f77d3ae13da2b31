/*
 * Lets the player spend skill points on four upgrades in each of seven trees. The trees are listed
 * in keys, with their upgrade names in the matching row of tabs. The screen keeps no count of
 * spent points; CalculateFreeSP rebuilds it from the Player's upgrade levels and upgradeCosts.
 * InitializeTab redraws the selected tree after construction, on each toggle change, on reset and
 * after each purchase, so the labels, jewels, costs and buy buttons follow Player state.
 * UpgradeToggle is a three-state tab button whose sprites are named from an upgrade key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Three-state tab button: on, off and purchased each get up and down sprites named from key.
/// </summary>
internal class UpgradeToggle : FStateButton {
	public UpgradeToggle(string key) {
		this.upgradeKey = key;
		
		FButton on = new FButton("btn_tab_stat_"+upgradeKey+"_on_up", "btn_tab_stat_"+upgradeKey+"_on_down");
		FButton off = new FButton("btn_tab_stat_"+upgradeKey+"_off_up", "btn_tab_stat_"+upgradeKey+"_off_down");
		FButton completed = new FButton("btn_tab_stat_"+upgradeKey+"_purchased_up", "btn_tab_stat_"+upgradeKey+"_purchased_down");

		this.addState("on", on);
		this.addState("off", off);
		this.addState("purchased", completed);
		
		this.AddChild(on);
		this.AddChild(off);
		this.AddChild(completed);
		// The purchased button sits 6 units higher than the other two.
		completed.y += 6;

		finalize();
	}
	
	public string upgradeKey;
}

public class UpgradeScreen : GameScreen {

	public UpgradeScreen() : base("upgrade") {
		PlaygroundSDK.LogEvent("meta", "upgrades", "open");
		// buttonCache is static and shared by every UpgradeScreen, so it is created only once.
		if (buttonCache == null)
			buttonCache = new Dictionary<string,UpgradeToggle>();
		InitUpgradeTitles();
		images["tab_bg"].width = placeholders["tabbg"].width;
		images["tab_bg"].x = placeholders["tabbg"].center.x;
		// The tab background is swapped for a solid-colour sprite 5% larger. The new sprite is
		// inserted at the old image's index before that image is removed, so it keeps the same
		// draw order, and it is stored back under the same key.
		FSprite modal = new FSprite("modal");
		modal.shader = FShader.SolidColored;
		modal.color = new Color(0.21960784f, 0.1764706f, 0.1254902f);

		modal.height = images["tab_bg"].height * 1.05f;
		modal.width = images["tab_bg"].width * 1.05f;
		modal.SetPosition(images["tab_bg"].GetPosition());
		
		images["tab_bg"].container.AddChildAtIndex(modal, images["tab_bg"].container.IndexOf(images["tab_bg"]));
		images["tab_bg"].RemoveFromContainer();
		images["tab_bg"] = modal;

		buttons["metwupgrades_reset"].SignalRelease += OnReset;
		buttons["metaupgrades_done"].SignalRelease += OnDone;

		// All seven tree toggles share one handler, which maps each toggle to its tab index.
		toggles["tree1"].SignalToggle += HandleSignalToggle;
		toggles["tree2"].SignalToggle += HandleSignalToggle;
		toggles["tree3"].SignalToggle += HandleSignalToggle;
		toggles["tree4"].SignalToggle += HandleSignalToggle;
		toggles["tree5"].SignalToggle += HandleSignalToggle;
		toggles["tree6"].SignalToggle += HandleSignalToggle;
		toggles["tree7"].SignalToggle += HandleSignalToggle;
		
		toggles["tree1"].linkNodeToState(containers["dam"], "on");
		toggles["tree2"].linkNodeToState(containers["pellet"], "on");
		toggles["tree3"].linkNodeToState(containers["cannon"], "on");
		toggles["tree4"].linkNodeToState(containers["flamer"], "on");
		toggles["tree5"].linkNodeToState(containers["crossbow"], "on");
		toggles["tree6"].linkNodeToState(containers["shotgun"], "on");
		toggles["tree7"].linkNodeToState(containers["uvray"], "on");
		
		//makes a solid background
		FSprite background=new FSprite("modal");
		background.shader=FShader.SolidColored;
		background.color=RXUtils.GetColorFromHex("e3ba82");
		background.width=Futile.screen.width;
		background. height=Futile.screen.height;
		AddChild(background);
		
		// Moved behind all other children so it does not cover the screen.
		background.MoveToBack();

		// The screen opens on the map tree.
		InitializeTab(0);
	}
	
	public delegate void OnWeaponFullyUpgradedHandler(bool upgraded);
	public static OnWeaponFullyUpgradedHandler OnWeaponFullyUpgraded;
	
	/// <summary>
	/// Sets all 4 upgrades of all 7 trees to 0, which frees every spent point because free points
	/// are derived from levels. Then it redraws the current tab.
	/// </summary>
	public void OnReset(FButton button) {
		PlaygroundSDK.LogEvent("meta", "upgrades", "reset");
		for(int i=0; i<keys.Length; i++)
			for(int j=0; j<4; j++)
				Player.instance.SetUpgrade(keys[i], tabs[i,j], 0);
		InitializeTab(currentTab);
	}

	public void OnDone(FButton button) {
		DtDScreenManager.LoadMapScreen(ScreenSourceDirection.WaitForDoors, false);
	}

	public void OnNext(FButton button) {
		// Wraps past the last tab: tab 6 goes to 7, which wraps to 0. OnPrev wraps 0 to 6 the same
		// way.
		int tab = currentTab + 1;
		while(tab >= keys.Length)
			tab -= keys.Length;

		InitializeTab(tab);
	}

	public void OnPrev(FButton button) {
		int tab = currentTab - 1;
		while(tab < 0)
			tab += keys.Length;

		InitializeTab(tab);
	}
	
	public void OnUpgradeButtonPressed(FButton button) {
		// The row index comes from the first digit from 1 to 4 found in the button's data, checked
		// in that order; for example, "buy_3" gives 2.
		int upgradeKey = -1;
		if(button.data.ToString().Contains("1")) {
			upgradeKey = 0;
		} else if(button.data.ToString().Contains("2")) {
			upgradeKey = 1;
		} else if(button.data.ToString().Contains("3")) {
			upgradeKey = 2;
		} else if(button.data.ToString().Contains("4")) {
			upgradeKey = 3;
		}

		// Going from level n costs upgradeCost[n]. The fourth upgrade of a weapon tree uses
		// 3,3,4,4,5 and every other upgrade uses 1,1,2,2,3, matching upgradeCosts. For example,
		// doublefire at level 2 costs 4.
		List<int> upgradeCost = new List<int>() {1,1,2,2,3};

		if(currentTab!=0 && upgradeKey==3) {
			upgradeCost = new List<int>() {3,3,4,4,5};
		}

		int currentUpgrade = Player.instance.GetUpgrade(keys[currentTab], tabs[currentTab, upgradeKey]);
		// At level 5, or with too few free points, nothing is bought and only the locked sound
		// plays.
		if(currentUpgrade < 5 && CalculateFreeSP() >= upgradeCost[currentUpgrade]) {
			Player.instance.SetUpgrade(keys[currentTab], tabs[currentTab, upgradeKey], Mathf.Min(currentUpgrade + 1, 5));

			FSoundManager.PlaySound("buy_something");
			InitializeTab(currentTab);
		} else {
			FSoundManager.PlaySound("locked");
		}
	}

	/// <summary>
	/// Rebuilt on each construction; its keys match the upgrade names used in tabs.
	/// </summary>
	Dictionary<string,string> InitUpgradeTitles() {
		upgradeTitles = new Dictionary<string,string>();

		// Upgrade tree entries:
		upgradeTitles["damage"] = "Damage";
		upgradeTitles["price"] = "Price";
		upgradeTitles["cooldown"] = "Cooldown";
		upgradeTitles["health"] = "Health";
		upgradeTitles["range"] = "Range";
		upgradeTitles["doublefire"] = "Double Shot";
		upgradeTitles["piercing"] = "Penetration";
		upgradeTitles["spreadfire"] = "Spreadfire";
		upgradeTitles["blast"] = "Blast Radius";
		upgradeTitles["napalm"] = "Napalm";
		upgradeTitles["stun"] = "Freeze Ray";
		
		upgradeTitles["damhealth"] = "Dam Health";
		upgradeTitles["startcoins"] = "Starting Coins";
		upgradeTitles["repair"] = "Repair Rate";
		upgradeTitles["sellprice"] = "Sell Price";
		
		upgradeTitles["pelletdamage"] = "Damage";

		return upgradeTitles;
	}

	static Dictionary<string, string>  upgradeTitles = null;

	//Upgrade array for price scaling: SP for level 1-5, individually
	static readonly int[,]	upgradeCosts = {
		{1,1,2,2,3},
		{1,1,2,2,3},
		{1,1,2,2,3},
		{1,1,2,2,3},
		{3,3,4,4,5}
	};
	
	//Upgrade Array: // Tabs are setting names
	static readonly string[,]	tabs = {
		{"damhealth",	"startcoins",	"repair",		"sellprice"},   // Map Upgrades
		{"health",		"price",		"pelletdamage", "doublefire"},  // Pellet Upgrades
		{"price",		"damage",		"cooldown",		"blast"},		// Cannon Upgrades
		{"cooldown",	"health",		"range",		"napalm"},		// Flamethrower Upgrades
		{"range",		"price",		"damage",		"piercing"},	// Crossbow Upgrades
		{"range",		"cooldown",		"health",		"spreadfire"},	// Shotgun Upgrades
		{"health",		"price",		"damage",		"stun"}			// UVRay Upgrades
		
	};
	//Key Array: // Matches the rows of tabs, used for Player upgrade lookups.
	public static readonly string[] keys = {"dam", "pellet", "cannon", "flamer", "crossbow", "shotgun", "uvray"};

	// Finds *FREE* skill points.
	public static int CalculateFreeSP(int forTab = -1) {
		
		PlayerLevelModel model = BaseModel<PlayerLevelModel>.Find(Player.instance.currentLevel);

		// Each owned level k of an upgrade adds upgradeCosts[row,k], where row is 0 on the map
		// tree and j+1 for the j-th upgrade elsewhere. For example, pellet doublefire at level 2
		// adds 3+3 = 6. With 10 total points and nothing else bought, 4 are free.
		int used = 0;
		for(int i=0; i < keys.Length; i++) {
			
			if(forTab == -1 || forTab == i)
			{
				string key = keys[i];
				for(int j=0; j<4; j++) {
					for(int k=0; k<Player.instance.GetUpgrade(key, tabs[i,j]); k++) {
						if(i==0)
							used += upgradeCosts[0, k];
						else
							used += upgradeCosts[j+1, k];
					}
				}
				// With forTab set, the sum for that tree alone is returned, which is the points
				// spent there, not the free points.
				if(forTab != -1)
					return used;
			}
		}
			
		return model.TotalSkillPoints-used;
		
	}

	/// <summary>
	/// Row in keys and tabs of the tree on screen; set by InitializeTab.
	/// </summary>
	private int currentTab;
	
	private static Dictionary<string, UpgradeToggle> buttonCache;

	private bool HandleSignalToggle(FToggle toggle) {
		if (toggle == toggles["tree1"])
			InitializeTab(0);
		if (toggle == toggles["tree2"])
			InitializeTab(1);
		if (toggle == toggles["tree3"])
			InitializeTab(2);
		if (toggle == toggles["tree4"])
			InitializeTab(3);
		if (toggle == toggles["tree5"])
			InitializeTab(4);
		if (toggle == toggles["tree6"])
			InitializeTab(5);
		if (toggle == toggles["tree7"])
			InitializeTab(6);
		
		// After switching tabs, the cover image moves to the pressed toggle's height.
		images["upgrade_tab_cover"].y = toggle.y;
		
		return false;
	}
	
	public void InitializeTab(int tab) {
		// Only the toggle of the selected tree is on.
		toggles["tree1"].state = tab == 0 ? "on" : "off";
		toggles["tree2"].state = tab == 1 ? "on" : "off";
		toggles["tree3"].state = tab == 2 ? "on" : "off";
		toggles["tree4"].state = tab == 3 ? "on" : "off";
		toggles["tree5"].state = tab == 4 ? "on" : "off";
		toggles["tree6"].state = tab == 5 ? "on" : "off";
		toggles["tree7"].state = tab == 6 ? "on" : "off";
		
		// Empties the shared cache, detaching each cached button from its container first.
		foreach (FStateButton button in buttonCache.Values) {
			button.RemoveFromContainer();
		}
		buttonCache.Clear();
		
		PlayerLevelModel levelModel = BaseModel<PlayerLevelModel>.Find(Player.instance.currentLevel);
		currentTab = tab;
		
		// Sets Skill Points.
		labels["skill_points"].text = CalculateFreeSP() + " / " + levelModel.TotalSkillPoints;
		labels["levelNumber"].text = levelModel.id + "";
		
		// pass stays true only if all four upgrades are at level 5. It is reported through
		// OnWeaponFullyUpgraded on every redraw.
		bool pass = true;
		for (int i=1; i<=4; i++) {
			labels["stat_"+i].text = Player.instance.GetUpgradeTitle(tabs[tab,i-1]);
			labels["next_"+i].text = Player.instance.GetNextUpgradeText(keys[tab], tabs[tab,i-1]);
			buttons["buy_"+i].clickSoundName = string.Empty;
			// Handlers are cleared before OnUpgradeButtonPressed is added, because this method
			// runs again after every purchase and tab change.
			buttons["buy_"+i].ClearButtonDelegates();
			buttons["buy_"+i].SignalPress += OnUpgradeButtonPressed;
			buttons["buy_"+i].clickDelay = 0.0f;
			for (int j=1; j<=5; j++) {
				images["upgrade_"+i+"_jewel_"+j].isVisible = Player.instance.GetUpgrade(keys[tab], tabs[tab,i-1]) >= j;
			}
			// Only the first two lines of the upgrade text are shown. A label with no matching
			// line keeps its earlier text.
			string[] lines = Player.instance.GetUpgradeText(keys[tab], tabs[tab,i-1]).Split(new char[]{'\n'});
			
			if (lines.Length > 0) {
				labels["desc_"+i+"_line_1"].text = lines[0];
			}
			
			if (lines.Length > 1) {
				labels["desc_"+i+"_line_2"].text = lines[1];
			}
			
			if ( Player.instance.GetUpgrade(keys[tab], tabs[tab,i-1]) < 5 )
			{
				// The cost shown is for the next level. It uses row 0 on the map tree and row i
				// elsewhere, so the fourth upgrade reads the costlier row 4.
				if(tab == 0) {
					labels["cost_"+i].text = ""+upgradeCosts[0,Player.instance.GetUpgrade(keys[tab], tabs[tab,i-1])];
				} else {
					labels["cost_"+i].text = ""+upgradeCosts[i,Player.instance.GetUpgrade(keys[tab], tabs[tab,i-1])];
				}
				
				buttons["buy_"+i].isVisible = true;
				pass = false;
			}
			else
			{
				// A maxed upgrade shows no cost and its buy button is hidden.
				labels["cost_"+i].text = string.Empty;
				buttons["buy_"+i].isVisible = false;
			}
		}
		
		if (OnWeaponFullyUpgraded != null) OnWeaponFullyUpgraded(pass);
	}
}
