/*
 * Builds modal popups for a Futile-based tower-defense screen. Callers ask for a popup through the
 * static create method, which picks one of five private subclasses and hands the new instance to
 * every handler on popupRequestEvent; with no handler nothing is built. Each subclass loads a
 * named GameScreen layout, wires its buttons and toggles, and sets alive to true as its last step.
 * A close, pick or purchase clears alive, which the host reads through IsAlive. Choices go back as
 * strings through PopupCallback.PopupClosed, and CheckMoney, given a negated price, decides which
 * prices turn red or which purchases are refused.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;



/// <summary>
/// Handlers receive each fully built popup from create; what they do with it is up to them.
/// </summary>
public delegate void PopupRequest(Popup req);

/// <summary>
/// The only constructor is private, so only the nested popup types below can derive from this
/// class.
/// </summary>
public abstract class Popup : FContainer
{
	public const int TYPE_TURRET_SELECTION = 0;

	/// <summary>
	/// Each constructor sets this to true at its end. Any close, pick or purchase handler sets it
	/// back to false, and the host reads it through IsAlive.
	/// </summary>
	public bool alive;
	protected PopupCallback callback;
	protected FSprite modal;

	/// <summary>
	/// Static, so one set of handlers serves every popup. PurgeDelegates trims it back to the
	/// current level screen's handlers.
	/// </summary>
	public static event PopupRequest popupRequestEvent;

	/// <summary>
	/// toManage matters only for TurretManagement, which needs a Gun, and CreepPopup, which needs a
	/// Creep. A wrong type or null there builds nothing and raises no error. CreepPopup is the only
	/// type built without the callback.
	/// </summary>
	public static void create(PopupType type, PopupCallback callback, FNode toManage = null)
	{
		switch(type)
		{
			case PopupType.TurretSelection:
				if(popupRequestEvent != null) { popupRequestEvent(new TurretPopup(callback)); }
				break;
			
			case PopupType.TurretManagement:
				if(popupRequestEvent != null && toManage is Gun) { popupRequestEvent(new ManagementPopup(callback, (Gun)toManage)); }
				break;
			
			case PopupType.PauseMenu:
				if(popupRequestEvent != null) { popupRequestEvent(new PausePopup(callback)); }
				break;
			
			case PopupType.PowerupSelector:
				if(popupRequestEvent != null) { popupRequestEvent(new PowerupPopup(callback)); }
				break;
			
			case PopupType.CreepPopup:
				if(popupRequestEvent != null && toManage is Creep) { popupRequestEvent(new CreepPopup((Creep)toManage)); }
				break;
		}
	}

	
	#region required class definitions
	/// <summary>
	/// Turret shop. The player presses a turret toggle once to see its stats and check that they
	/// can afford it, and presses the same toggle again to buy it.
	/// </summary>
	private class TurretPopup : Popup{
		const float TURRET_SPACING = 40f;
		const float CLOSE_X = 100f;
		const float CLOSE_Y = 50f;

		FSprite background, cannon, crossbow, flame, laser, pellet, shotgun, minelayer, ice, slow, close_button;
		FLabel cannonPrice, crossbowPrice, flamePrice, laserPrice, pelletPrice, shotgunPrice, minelayerPrice, icePrice, slowPrice;
		GameScreen screen;

		/// <summary>
		/// Setup order: load the layout, reset the toggles, lock turrets barred by tower mode,
		/// challenges or turrets already placed, hide the stats panel, fill in prices, and set
		/// alive last.
		/// </summary>
		public TurretPopup(PopupCallback callback) : base(callback){
			screen = new GameScreen("buyWeapon");
			AddChild(screen);

			screen.AddModal();
			
			// Every toggle starts "off" and gets the extra "out" state, which TogglePressed uses
			// for turrets the player cannot afford.
			foreach(FToggle toggle in screen.toggles.Values){
				toggle.state = "off";
				toggle.SignalToggle += TogglePressed;
				toggle.toggleStates.Add("out");
			}
			 
			// In tower mode, turretsAllowed sets how many turrets can be used. "one" leaves only
			// pellet; "two" adds flame; "three" adds cannon; "four" adds shotgun; "five" adds
			// crossbow. Any other value allows all six. In "one" and "two", cannon is locked but
			// kept in the dictionary, so pressing it reaches the locked check in TogglePressed.
			if(LevelScreen.currentLevelScreen.mode == GameMode.TOWER){
				switch(LevelScreen.currentLevelScreen.model.turretsAllowed){
					case "one":
						screen.toggles["cannon"].state = "locked";

						screen.toggles["shotgun"].state = "locked";
						screen.toggles.Remove("shotgun");
						screen.toggles["flame"].state = "locked";
						screen.toggles.Remove("flame");
						screen.toggles["crossbow"].state = "locked";
						screen.toggles.Remove("crossbow");
						screen.toggles["laser"].state = "locked";
						screen.toggles.Remove("laser");
						
						break;
					
					case "two":
						screen.toggles["cannon"].state = "locked";

						screen.toggles["shotgun"].state = "locked";
						screen.toggles.Remove("shotgun");
						screen.toggles["crossbow"].state = "locked";
						screen.toggles.Remove("crossbow");
						screen.toggles["laser"].state = "locked";
						screen.toggles.Remove("laser");

						break;
						
					case "three":
						screen.toggles["shotgun"].state = "locked";
						screen.toggles.Remove("shotgun");
						screen.toggles["crossbow"].state = "locked";
						screen.toggles.Remove("crossbow");
						screen.toggles["laser"].state = "locked";
						screen.toggles.Remove("laser");
						break;

					case "four":
						screen.toggles["crossbow"].state = "locked";
						screen.toggles.Remove("crossbow");
						screen.toggles["laser"].state = "locked";
						screen.toggles.Remove("laser");
						break;

					case "five":
						screen.toggles["laser"].state = "locked";
						screen.toggles.Remove("laser");
						break;
						
					default:
						break; // do nothing
				}
			}
			
			// ContainsKey skips toggles the tower-mode switch has already removed.
			if(ChallengeModel.IsChallengeActive("nocannon") && screen.toggles.ContainsKey("cannon")){
				screen.toggles["cannon"].state = "locked";
				screen.toggles.Remove("cannon");
			}
			
			if(ChallengeModel.IsChallengeActive("nopeashooter") && screen.toggles.ContainsKey("pellet")){
				screen.toggles["pellet"].state = "locked";
				screen.toggles.Remove("pellet");
			}
			
			if(ChallengeModel.IsChallengeActive("noflame") && screen.toggles.ContainsKey("flame")){
				screen.toggles["flame"].state = "locked";
				screen.toggles.Remove("flame");
			}

			if(ChallengeModel.IsChallengeActive("noshotgun") && screen.toggles.ContainsKey("shotgun")){
				screen.toggles["shotgun"].state = "locked";
				screen.toggles.Remove("shotgun");
			}

			if(ChallengeModel.IsChallengeActive("nolaser") && screen.toggles.ContainsKey("laser")){
				screen.toggles["laser"].state = "locked";
				screen.toggles.Remove("laser");
			}
			
			if(ChallengeModel.IsChallengeActive("nocrossbow") && screen.toggles.ContainsKey("crossbow")){
				screen.toggles["crossbow"].state = "locked";
				screen.toggles.Remove("crossbow");
			}
			
			// Locks each turret type that already has a placed gun. Keys map to gun types: pellet
			// to BALLISTIC and laser to LIGHTNING, the rest by name. These lookups have no
			// ContainsKey guard.
			if(ChallengeModel.IsChallengeActive("therecanbeonlyone")){
				if(Gun.GetGunCount("CANNON") > 0){
					screen.toggles["cannon"].state = "locked";
					screen.toggles.Remove("cannon");
				}

				if(Gun.GetGunCount("BALLISTIC") > 0){
					screen.toggles["pellet"].state = "locked";
					screen.toggles.Remove("pellet");
				}

				if(Gun.GetGunCount("FLAME") > 0){
					screen.toggles["flame"].state = "locked";
					screen.toggles.Remove("flame");
				}

				if(Gun.GetGunCount("SHOTGUN") > 0){
					screen.toggles["shotgun"].state = "locked";
					screen.toggles.Remove("shotgun");
				}

				if(Gun.GetGunCount("LIGHTNING") > 0){
					screen.toggles["laser"].state = "locked";
					screen.toggles.Remove("laser");
				}

				if(Gun.GetGunCount("CROSSBOW") > 0){
					screen.toggles["crossbow"].state = "locked";
					screen.toggles.Remove("crossbow");
				}
			}
			
			// The stats panel stays hidden until a turret is first pressed.
			SetStatsEnabled(false);

			// TutorialManager coroutines run on ScreenManager.coroutineHandler because a Futile
			// node is not a MonoBehaviour and cannot start them itself.
			if(TutorialManager.GetEvent("buy")){
				ScreenManager.coroutineHandler.StartCoroutine(ShowTheDamPopUp());
			}

			screen.buttons["buyTurret_close"].clickSoundName = "button_tap";
			
			// Closing only clears alive; no result goes through the callback.
			screen.buttons["buyTurret_close"].SignalRelease += delegate(FButton button) {
														alive = false;
													};

			// Prices shown come from each type's level-one model ("<type>_1"). The label keys do
			// not all match the model names: flame_1 goes to flamer_cost and lightning_1 to
			// laser_cost.
			screen.labels["pellet_cost"].text = "" + BaseModel<GunModel>.FindByProperty("name","ballistic_1").GetPrice();
			screen.labels["cannon_cost"].text = "" + BaseModel<GunModel>.FindByProperty("name","cannon_1").GetPrice();
			screen.labels["flamer_cost"].text = "" + BaseModel<GunModel>.FindByProperty("name","flame_1").GetPrice();
			screen.labels["crossbow_cost"].text = "" + BaseModel<GunModel>.FindByProperty("name","crossbow_1").GetPrice();
			screen.labels["shotgun_cost"].text = "" + BaseModel<GunModel>.FindByProperty("name","shotgun_1").GetPrice();
			screen.labels["laser_cost"].text = "" + BaseModel<GunModel>.FindByProperty("name","lightning_1").GetPrice();

			// Red tint for prices the player cannot pay. ManagementPopup uses the same color for
			// the upgrade price.
			Color textColor = new Color(1f, .28125f, .28125f);

			if(!callback.CheckMoney(-BaseModel<GunModel>.FindByProperty("name","ballistic_1").GetPrice())) {
				screen.labels["pellet_cost"].color = textColor;
			}
			
			if(!callback.CheckMoney(-BaseModel<GunModel>.FindByProperty("name","cannon_1").GetPrice())) {
				screen.labels["cannon_cost"].color = textColor;
			}

			if(!callback.CheckMoney(-BaseModel<GunModel>.FindByProperty("name","flame_1").GetPrice())) {
				screen.labels["flamer_cost"].color = textColor;
			}

			if(!callback.CheckMoney(-BaseModel<GunModel>.FindByProperty("name","crossbow_1").GetPrice())) {
				screen.labels["crossbow_cost"].color = textColor;
			}

			if(!callback.CheckMoney(-BaseModel<GunModel>.FindByProperty("name","shotgun_1").GetPrice())) {
				screen.labels["shotgun_cost"].color = textColor;
			}

			if(!callback.CheckMoney(-BaseModel<GunModel>.FindByProperty("name","lightning_1").GetPrice())) {
				screen.labels["laser_cost"].color = textColor;
			}

			alive = true;
			
		}
		
		
		/// <summary>
		/// After 0.3 s, if the popup is already closed, marks both "buy" tutorial events set and
		/// stops. Otherwise points the "buy" tutorial at the pellet toggle's buttons.
		/// </summary>
		private IEnumerator ShowTheDamPopUp() {
			
			yield return new WaitForSeconds(.3f);

			if(!alive){
				TutorialManager.SetEvent("buy", true);
				TutorialManager.SetEvent("buy2", true);
				yield break;
			}
			
			List<object> btnLst = new List<object>();

			foreach(FButton btn in screen.toggles["pellet"].buttons.Values){
				btnLst.Add(btn);
			}
			
			TutorialManager.Show("buy", btnLst.ToArray(), TutorialOverlay.Direction.Left);

			yield return null;
		}
		
		/// <summary>
		/// After 0.1 s, if the popup is still open, hooks the pellet toggle so pressing it marks
		/// the "buy2" tutorial as shown.
		/// </summary>
		private IEnumerator ShowTheDamPopUp2() {
			yield return new WaitForSeconds(.1f);

			if(!alive) yield break;

			List<object> btnLst = new List<object>();
			
			screen.toggles["pellet"].SignalPress += delegate(FStateButton button) {
				TutorialManager.MarkTutorialShown("buy2");
			};

			foreach(FButton btn in screen.toggles["pellet"].buttons.Values){
				btnLst.Add(btn);
			}

			yield return null;
		}

		/// <summary>
		/// Started when a pellet gun is bought, after the popup has closed. It waits 2.5 s, then
		/// points the "wavestart" tutorial at the next-wave button.
		/// </summary>
		IEnumerator ShowTheDamPopUp3()
		{
			yield return new WaitForSeconds(2.5f);
			
			// The catch swallows any exception from the long lookup chain, for example when the
			// current level screen or its wave is gone.
			try{
				TutorialManager.Show("wavestart", new object[]{ LevelScreen.currentLevelScreen.wave.waveMaker.backdrop.buttons["next_wave_bkg"] }, TutorialOverlay.Direction.Up);
			} catch {
				Debug.Log("TUTORIAL CRASHED -- PROBABLY NOT ON LEVEL SCREEN ANY MORE AND TOO LAZY TO FIX IT PROPERLY");
			}

		}

		/// <summary>
		/// Handles every state change of the shop toggles. Only toggles still in screen.toggles
		/// count; removed ones return false at once. The state the toggle holds when this runs
		/// chooses the step: "off" previews the turret, "out" shows the coins alert, and "on"
		/// completes the purchase.
		/// </summary>
		public bool TogglePressed(FToggle toggle){
			
			if(screen.toggles.ContainsValue(toggle)){
				
				if(toggle.state == "locked"){ return false; }
				
				// Filled by the loop below with the dictionary key of the pressed toggle. That key
				// selects the turret in both switches.
				string myKey = string.Empty;

				// Resets every other unlocked toggle to "off", so only one turret is previewed at
				// a time. Only state properties change, not the dictionary itself, so iterating
				// Keys here does not fail.
				foreach(string key in screen.toggles.Keys){
					if(screen.toggles[key] != toggle){
						if(screen.toggles[key].state != "locked"){
							screen.toggles[key].state = "off";
						}
					}
					else{
						myKey = key;
					}
				}
				
				// First press: shows the stats for the turret and checks whether the player can
				// afford its level-one price.
				if(toggle.state == "off"){
			
					bool moneyCheck = false;
					
					switch(myKey){
						case "pellet":

							// The pellet toggle also moves the shop tutorial to its second step
							// while the "buy2" event is set.
							if(TutorialManager.GetEvent("buy2")){
								ScreenManager.coroutineHandler.StartCoroutine(ShowTheDamPopUp2());
							}
							
							GunModel petemodel = BaseModel<GunModel>.FindByProperty("name","ballistic_1");
							moneyCheck = callback.CheckMoney(-petemodel.GetPrice());							
							// The strings are the display name, then description lines one and
							// two; SetStatsEnabled uppercases them.
							SetStatsEnabled(true, petemodel, "Pellet Gun", "Pew pew pew", "Doink doink doink");
							break;

						case "cannon":
							GunModel cannonmodel = BaseModel<GunModel>.FindByProperty("name","cannon_1");
							moneyCheck = callback.CheckMoney(-cannonmodel.GetPrice());
							SetStatsEnabled(true, cannonmodel, "Cannon", "Dooom", "Kaboom!");
							break;
						
						case "flame":
							GunModel flamerModel = BaseModel<GunModel>.FindByProperty("name","flame_1");
							moneyCheck = callback.CheckMoney(-flamerModel.GetPrice());
							SetStatsEnabled(true, flamerModel, "Flamethrower", "Fshshshsh", "Fwaaaaaaaah");
							break;
						
						case "crossbow":
							GunModel crossbowGunModel = BaseModel<GunModel>.FindByProperty("name","crossbow_1");
							moneyCheck = callback.CheckMoney(-crossbowGunModel.GetPrice());
							SetStatsEnabled(true, crossbowGunModel, "Crossbow", "Twangangang", "Thunk");
							break;
						
						case "shotgun":
							GunModel shotgunModel = BaseModel<GunModel>.FindByProperty("name","shotgun_1");
							moneyCheck = callback.CheckMoney(-shotgunModel.GetPrice());
							SetStatsEnabled(true, shotgunModel, "Shotgun", "Shkchk", "Blam!");
							break;
						
						case "laser":
							GunModel laserModel = BaseModel<GunModel>.FindByProperty("name","lightning_1");
							moneyCheck = callback.CheckMoney(-laserModel.GetPrice());
							SetStatsEnabled(true, laserModel, "Sunburn", "What a lovely day!", "Zzzzzzzzzzzz...");
							break;
					}
					
					// An unaffordable pick becomes "out", so the next press on it opens the
					// not-enough-coins alert instead of buying.
					if(!moneyCheck){
						toggle.state = "out"; 
						return false;
					}

					// An affordable pick becomes "on", so a second press on the same toggle
					// completes the purchase.
					toggle.state = "on";
					return false;

				}
				else if(toggle.state == "out") {
					// The toggle stays "out"; the alert changes no state here.
					ShowPaidPopup();
					return false;
				} else if(toggle.state == "on"){
					
					// Purchase: hides the stats, reports the level-one model name through
					// PopupClosed and ends the popup.
					SetStatsEnabled(false);
					
					switch(myKey){
						case "pellet":
							callback.PopupClosed("ballistic_1");
							ScreenManager.coroutineHandler.StartCoroutine(ShowTheDamPopUp3());
							alive = false;
							break;
						
						case "cannon":
							callback.PopupClosed("cannon_1");
							alive = false;
							break;

						case "flame":
							callback.PopupClosed("flame_1");
							alive = false;
							break;

						case "crossbow":
							callback.PopupClosed("crossbow_1");
							alive = false;
							break;

						case "shotgun":
							callback.PopupClosed("shotgun_1");
							alive = false;
							break;

						case "laser":
							callback.PopupClosed("lightning_1");
							alive = false;
							break;

					}
					
					
				}
							
				// Reached after the "on" branch, or when the state is none of the four handled
				// values.
				return true;
			}
			
			return false;
			
		}
		
		/// <summary>
		/// Alert that keeps touches inside itself and hides its okay button. Only the cancel button
		/// is visible, and it hides the alert instantly.
		/// </summary>
		private void ShowPaidPopup() {
			
			GenericPopup gp = GenericPopup.CreateGenericPopup(GenericPopup.Type.EmphasisAlert)
				.ConfineTouchToPopup()
				.SetHeader("Not enough coins!")
				.SetMessage(
				"You don't have enough coins", 
				"to purchase this turret.",
				string.Empty,
				' '
			);

			gp.AddModal();

			gp.cancelButton.SignalRelease += delegate(FButton button) {
				ScreenManager.hideScreen(gp, ScreenSourceDirection.Instant);
			};
			
			gp.okayButton.isVisible = false;
			
			ScreenManager.showScreen(gp, ScreenSourceDirection.Instant, true);
		}
		
		/// <summary>
		/// The strings are uppercased in place, and missing ones leave their labels unchanged. When
		/// enabled is true, model must not be null, since its stats are read without a check.
		/// </summary>
		public void SetStatsEnabled(bool enabled, GunModel model=null, params string[] strings){
			
			for(int i = 0; i < strings.Length; i++) {
				strings[i] = strings[i].ToUpper();
			}

			if(enabled){
				screen.containers["weaponInfo"].isVisible = true;

				if(strings.Length > 0){
					screen.labels["turretName"].text = strings[0];
				}

				if(strings.Length > 1){
					screen.labels["description_line_one"].text = strings[1];
				}

				if(strings.Length > 2){
					screen.labels["description_line_two"].text = strings[2];
				}
				
				screen.labels["damage"].text = model.GetDamage().ToString();
				screen.labels["reload"].text = model.GetFireRate().ToString();
				screen.labels["health"].text = model.GetMaxHealth().ToString();
				// "G7" keeps up to seven significant digits of the display range.
				screen.labels["range"].text = model.GetDisplayRange().ToString("G7");
                

				// Maps the gun type to an armor-break level (0 none, 1 low, 2 high) and to whether
				// the "can't hit flying" note shows. Only CANNON shows that note.
				switch(model.type){
					case "BALLISTIC":
						SetArmorBreak(0);
						SetFlyingIcon(false);
						break;
					
					case "CANNON":
						SetArmorBreak(1);
						SetFlyingIcon(true);
						break;

					case "FLAME":
						SetArmorBreak(1);
						SetFlyingIcon(false);
						break;

					case "LIGHTNING":
						SetArmorBreak(2);
						SetFlyingIcon(false);
						break;
					
					case "CROSSBOW":
						SetArmorBreak(2);
						SetFlyingIcon(false);
						break;

					case "SHOTGUN":
						SetArmorBreak(0);
						SetFlyingIcon(false);
						break;
					
					default:
						Debug.Log("UNRECOGNIZED WEAPON IN BUY POPUP: " + model.type);
						break;
				}
				
			}
			else{
				screen.containers["weaponInfo"].isVisible = false;
			}
		}

		/// <summary>
		/// 0 hides the armor-break image and labels; 1 and 2 show them with LOW or HIGH. Any other
		/// value only logs.
		/// </summary>
		private void SetArmorBreak(int armor_break) {
			switch(armor_break) {
				case 0:
					screen.labels["breakValue"].text = string.Empty;
					screen.images["buyWeapon_armorBreak"].isVisible = false;
					screen.labels["armor"].isVisible = false;
					screen.labels["break"].isVisible = false;
					break;
				case 1:
					screen.labels["breakValue"].text = "LOW";
					screen.images["buyWeapon_armorBreak"].isVisible = true;
					screen.labels["armor"].isVisible = true;
					screen.labels["break"].isVisible = true;
					break;
				case 2:
					screen.labels["breakValue"].text = "HIGH";
					screen.images["buyWeapon_armorBreak"].isVisible = true;
					screen.labels["armor"].isVisible = true;
					screen.labels["break"].isVisible = true;
					break;
				default:
					Debug.Log("INVALID ARMOR BREAK: " + armor_break);
					break;
			}
		}

		private void SetFlyingIcon(bool do_show) {
			if(do_show) {
				screen.images["buyWeapon_noFlying"].isVisible = true;
				screen.labels["canthit"].isVisible = true;
				screen.labels["flying"].isVisible = true;
			} else {
				screen.images["buyWeapon_noFlying"].isVisible = false;
				screen.labels["canthit"].isVisible = false;
				screen.labels["flying"].isVisible = false;
			}
		}
	}
	
	/// <summary>
	/// Upgrade and sell panel for one placed gun. Buying reports "upgrade_gun", selling reports
	/// "remove_gun", and closing reports nothing.
	/// </summary>
	private class ManagementPopup : Popup{
		private Gun gun;
		private GameScreen screen;
		
		/// <summary>
		/// gun must be assigned before PopulateFields, which reads it on every line.
		/// </summary>
		public ManagementPopup(PopupCallback callback, Gun gun) : base(callback){
			screen = new GameScreen("upgrade_turret");
			
			screen.AddModal();
			
			screen.buttons["upgrade_close"].SignalPress += delegate(FButton close) {
														alive = false;
													};
			screen.buttons["upgrade_close"].clickSoundName = "button_tap";
			
			
			// PopulateFields runs again after the callback, so the panel reads the gun's model as
			// it is after the callback has run.
			screen.buttons["upgrade_buy"].SignalPress += delegate(FButton buy) {
														callback.PopupClosed("upgrade_gun");
														PopulateFields();
														alive = false;
													};
			screen.buttons["upgrade_buy"].clickSoundName = "button_tap";
			
			
			screen.buttons["upgrade_destroy"].SignalPress += delegate(FButton destroy) {
														alive = false;
                                                        callback.PopupClosed("remove_gun");
													};
			screen.buttons["upgrade_destroy"].clickSoundName = "button_tap";

			
			this.gun = gun;
			
			PopulateFields();
			
			AddChild(screen);
			
			
			alive = true;
		}

		private void SetArmorBreak(int armor_break) {
			switch(armor_break) {
				case 0:
					screen.labels["breakValue"].text = string.Empty;
					screen.images["upgrade_armorBreak"].isVisible = false;
					screen.labels["armor"].isVisible = false;
					screen.labels["break"].isVisible = false;
					break;
				case 1:
					screen.labels["breakValue"].text = "LOW";
					screen.images["upgrade_armorBreak"].isVisible = true;
					screen.labels["armor"].isVisible = true;
					screen.labels["break"].isVisible = true;
					break;
				case 2:
					screen.labels["breakValue"].text = "HIGH";
					screen.images["upgrade_armorBreak"].isVisible = true;
					screen.labels["armor"].isVisible = true;
					screen.labels["break"].isVisible = true;
					break;
				default:
					Debug.Log("INVALID ARMOR BREAK: " + armor_break);
					break;
			}
		}

		private void SetFlyingIcon(bool do_show) {
			if(do_show) {
				screen.images["upgrade_noFlying"].isVisible = true;
				screen.labels["canthit"].isVisible = true;
				screen.labels["flying"].isVisible = true;
			} else {
				screen.images["upgrade_noFlying"].isVisible = false;
				screen.labels["canthit"].isVisible = false;
				screen.labels["flying"].isVisible = false;
			}
		}
		
		/// <summary>
		/// Fills the panel from gun.model and can run more than once per popup. The icon
		/// placeholders in screen.images are swapped for real sprites each time, so a later call
		/// finds its positions there.
		/// </summary>
		private void PopulateFields(){

            // && binds tighter than ||, so this reads level == 3 || (lowceiling active && level ==
            // 2). Under that challenge, the level-2 cap hides the buy button.
            if(gun.model.level == 3 || ChallengeModel.IsChallengeActive("lowceiling") && gun.model.level == 2) {
                screen.buttons["upgrade_buy"].isEnabled = false;
                screen.buttons["upgrade_buy"].isVisible = false;
            }

			// Gun ids run in bands of three: 1–3 pellet, 4–6 cannon, 7–9 flame, 10–12 sunburn,
			// 13–15 crossbow, 16–18 shotgun. For example, id 8 gives FLAME with no flying note and
			// LOW armor break.
			if(gun.model.id < 4) {
				screen.labels["upgrade_turret"].text = "PELLET GUN";
				SetFlyingIcon(false);
				SetArmorBreak(0);
            } else if(gun.model.id < 7) {
				screen.labels["upgrade_turret"].text = "CANNON";
				SetFlyingIcon(true);
				SetArmorBreak(1);
            } else if(gun.model.id < 10) {
				screen.labels["upgrade_turret"].text = "FLAME";
				SetFlyingIcon(false);
				SetArmorBreak(1);
            } else if(gun.model.id < 13) {
				screen.labels["upgrade_turret"].text = "SUNBURN";
				SetFlyingIcon(false);
				SetArmorBreak(2);
            } else if(gun.model.id < 16) {
				screen.labels["upgrade_turret"].text = "CROSSBOW";
				SetFlyingIcon(false);
				SetArmorBreak(2);
            } else if(gun.model.id < 19) {
				screen.labels["upgrade_turret"].text = "SHOTGUN";
				SetFlyingIcon(false);
				SetArmorBreak(0);
            }
			
			// At level 3, "N/A" replaces the upgrade price.
			screen.labels["upgrade_price"].text = gun.model.level < 3? "$" + gun.UpgradeCost() : "N/A";
			// The sell price is the model price times the player's bonus, truncated by the int
			// cast. For example, 100 × 0.755 = 75.5 shows "$75".
			screen.labels["sell_price"].text = "$" + (int)(gun.model.GetPrice() * Player.instance.GetTurretSellingBonus());
			
			screen.labels["current_damage"].text = "" + gun.model.GetDamage();
			screen.labels["current_health"].text = "" + gun.model.GetMaxHealth();
			screen.labels["current_reload"].text = "" + gun.model.GetCooldown();
			screen.labels["current_range"].text = "" + gun.model.range;
                                                    
			// A nextTurretId of 0 or less means no next level, and the next-stat labels are
			// blanked.
			GunModel nextModel = gun.model.nextTurretId > 0 ? BaseModel<GunModel>.Find(gun.model.nextTurretId) : null;
			if (nextModel == null) {
				screen.labels["next_damage"].text = "";
				screen.labels["next_health"].text = "";
				screen.labels["next_reload"].text = "";
				screen.labels["next_range"].text = "";
			} else {
				screen.labels["next_damage"].text = nextModel.GetDamage() + "";
				screen.labels["next_health"].text = nextModel.GetMaxHealth() + "";
				screen.labels["next_reload"].text = nextModel.GetCooldown() + "";
				screen.labels["next_range"].text = nextModel.range + "";

			}
			
			
			// Sprite name prefix for this gun's type; the level number (1–3) is appended below.
			string turretSprite = "";
			if(gun.model.id < 4) {
				turretSprite = "upgrade_pellet_lvl";
			} else if(gun.model.id < 7) {
				turretSprite = "upgrade_cannon_lvl";
			} else if(gun.model.id < 10) {
				turretSprite = "upgrade_flame_lvl";
			} else if(gun.model.id < 13) {
				turretSprite = "upgrade_uvRay_lvl";
			} else if(gun.model.id < 16) {
				turretSprite = "upgrade_crossbow_lvl";
            } else if(gun.model.id < 19) {
				turretSprite = "upgrade_shotgun_lvl";
            }

			
			// Hides all eighteen level icons so only the two chosen ones show.
			for(int i = 1; i <= 3; i++) {
				screen.images["upgrade_pellet_lvl" + i].isVisible = false;
				screen.images["upgrade_cannon_lvl" + i].isVisible = false;
				screen.images["upgrade_flame_lvl" + i].isVisible = false;
				screen.images["upgrade_uvRay_lvl" + i].isVisible = false;
				screen.images["upgrade_crossbow_lvl" + i].isVisible = false;
				screen.images["upgrade_shotgun_lvl" + i].isVisible = false;
			}
			
			// Moves the current-level icon onto the placeholder's position, takes the placeholder
			// off the screen and stores the icon under the placeholder's key. A later call then
			// positions against this icon. For example, a flame gun at level 2 shows
			// upgrade_flame_lvl2.
			FSprite prev_gun_icon = screen.images[turretSprite + gun.model.level];
			prev_gun_icon.isVisible = true;
			prev_gun_icon.SetPosition(screen.images["prev_gun_icon"].GetPosition());
			screen.RemoveChild(screen.images["prev_gun_icon"]);
			screen.images["prev_gun_icon"] = prev_gun_icon;
			
			if(gun.model.level < 3) {

				// The next level's sprite, clamped to 1–3. For example, level 2 gives "_lvl3".
				// This runs only below level 3.
				string nextSprite = turretSprite + 
					Mathf.Clamp(gun.model.level+1, 1, 3);
				
				FSprite next_gun_icon = screen.images[nextSprite];
				next_gun_icon.isVisible = true;
				next_gun_icon.SetPosition(screen.images["next_gun_icon"].GetPosition());
				screen.RemoveChild(screen.images["next_gun_icon"]);
				screen.images["next_gun_icon"] = next_gun_icon;
				
				// If the upgrade cost cannot be paid, the price turns red and the buy button stops
				// taking touches and turns gray.
				if(!callback.CheckMoney(-gun.UpgradeCost())){
					screen.labels["upgrade_price"].color = new Color(1f, .28125f, .28125f);
					screen.buttons["upgrade_buy"].DisableSingleTouch();
					screen.buttons["upgrade_buy"].RemoveListenForUpdate();
					screen.buttons["upgrade_buy"].SetColors(Color.gray, Color.gray);
				}
			}
			
			
			
		}
		
		/// <summary>
		/// Empty override; this popup does nothing with touches passed through HandleTouch.
		/// </summary>
		public override void HandleTouch(FTouch touch){
		}

	}
	
	
	/// <summary>
	/// Pause menu. Sound toggles flip the player's settings directly, and resume, restart and quit
	/// report "resume", "restart" and "exit".
	/// </summary>
	private class PausePopup : Popup{
		
		public PausePopup(PopupCallback callback) : base(callback){
			GameScreen screen = new GameScreen("pause");
			
			// Both toggles share soundToggle, which tells them apart by toggle.data.
			screen.toggles["volume"].SignalToggle += soundToggle;
			screen.toggles["SFX"].SignalToggle += soundToggle;
			
			
			// Toggles start "off" to match the current sound manager flags.
			if(!FSoundManager.MUSIC_ENABLED) {
				screen.toggles["volume"].state = "off";
			}
			
			if(!FSoundManager.SOUND_ENABLED) {
				screen.toggles["SFX"].state = "off";
			}
			
			FSprite mapBanner;
			// The banner comes from the level name: "forest" first, then "plain", and any other
			// name gets the frozen-mountain banner.
			if(LevelScreen.currentLevelScreen.model.name.Contains("forest")) {
				mapBanner = new FSprite("levelPreview_wildGrove_header");
			} else if(LevelScreen.currentLevelScreen.model.name.Contains("plain")) {
				mapBanner = new FSprite("levelPreview_dustyPlains_header");
			} else {
				mapBanner = new FSprite("levelPreview_frozenMountain_header");
			}
			// Full scale when the resource suffix contains "iphone", otherwise 0.82.
			mapBanner.scale = Futile.resourceSuffix.Contains( "iphone" ) ? 1 : .82f;
			mapBanner.SetPosition(screen.images["pause_banner_location"].GetPosition());
			
			// The banner takes the placeholder's position and is kept in screen.images under
			// "banner". The placeholder goes to the back and the header container to the front.
			screen.images.Add("banner", mapBanner);
			screen.AddChild(mapBanner);
			screen.images["pause_banner_location"].MoveToBack();
			screen.containers["header"].MoveToFront();
			
			screen.labels["levelNumber"].text = "Level " + LevelScreen.currentLevelScreen.model.sequence;
			
			screen.buttons["paused_resume"].SignalRelease += delegate(FButton resume) {
														alive = false;
														callback.PopupClosed("resume");
													};
			// Music switches to "Menu" before the restart is reported.
			screen.buttons["paused_restart"].SignalRelease += delegate(FButton restart) {
				DamMusic.StopMusic();
				DamMusic.PlayMusic("Menu");
														alive = false;
														callback.PopupClosed("restart");
													};
			screen.buttons["paused_quit"].SignalRelease += delegate(FButton resume) {
														alive = false;
														callback.PopupClosed("exit");
													};
			
			AddChild(screen);

			screen.AddModal();
			
			alive = true;
		}
		
		/// <summary>
		/// Flips the player setting named by toggle.data and always returns true. Any other data
		/// value is ignored.
		/// </summary>
		bool soundToggle(FToggle toggle){
			switch(toggle.data as string){
				case "volume":
					Player.instance.SetMusicEnabled(!Player.instance.IsMusicEnabled);
					break;
				case "SFX":
					Player.instance.SetSoundEnabled(!Player.instance.IsSoundEnabled);
					break;
				case "Tutorial":
					Player.instance.SetTutorialEnabled(!Player.instance.IsTutorialEnabled);
					break;
				default:
					break;
			}
			
			return true;
		}
		
		public override void HandleTouch(FTouch touch){
		}
	}
	
	
	/// <summary>
	/// Power-up picker. Each power-up button ends the popup and reports "health", "bomb" or
	/// "salmon"; the close button reports nothing.
	/// </summary>
	private class PowerupPopup : Popup{
		
		public PowerupPopup(PopupCallback callback) : base(callback){
			GameScreen screen = new GameScreen("powerup");

			screen.AddModal();
			
			screen.buttons["powerup_heal"].SignalRelease += delegate(FButton resume) {
														alive = false;
														callback.PopupClosed("health");
													};
			screen.buttons["powerup_bomb"].SignalRelease += delegate(FButton restart) {
														alive = false;
														callback.PopupClosed("bomb");
													};
			screen.buttons["powerup_salmon"].SignalRelease += delegate(FButton resume) {
														alive = false;
														callback.PopupClosed("salmon");
													};

			screen.buttons["powerup_close"].SignalRelease += delegate(FButton exit) {
														alive = false;
													};
			
			AddChild(screen);
			
			
			alive = true;
		}
		
		public override void HandleTouch(FTouch touch){
		}
	}

	
	/// <summary>
	/// Info card for an enemy type. It shows a display copy of the creep and five-square bars for
	/// six stats. Its callback is null, and nothing here uses it.
	/// </summary>
	private class CreepPopup : Popup{
		
		public CreepPopup(Creep creep) : base(null){
			GameScreen screen = new GameScreen("enemy_info");
			// The name label is set here from the model looked up by id, then overwritten below
			// with displayName.
			screen.labels["animal_name"].text = BaseModel<CreepModel>.Find(creep.GetID()).name;
		
			screen.AddModal();
			
			// A separate creep built from the same id at the locator image's position, used only
			// for display.
			Creep creepInfo = Creep.Create(creep.GetID(), screen.images["enemy_placement_locator"].x, screen.images["enemy_placement_locator"].y);
			
			if( creepInfo.armorHealth != null ) {
				creepInfo.armorHealth.isVisible = false;
			}
			
			if( creepInfo.creepHealth != null ) {
				creepInfo.creepHealth.isVisible = false;
			}
			
			
			// Per-id vertical nudge from GetCreepOffset.
			creepInfo.y += GetCreepOffset(creep);
			
			// Layer 0 of the display creep's animation is hidden.
			creepInfo.animation.layers[0].isVisible = false; // Hide idle creeps
			
			screen.AddChild(creepInfo);
			
			// Scale doubles when the resource suffix contains "ipad". The wolf factor then applies
			// on top: a wolf on an "ipad" suffix ends at 2 × 0.8 = 1.6.
			if(Futile.resourceSuffix.IndexOf("ipad") >= 0)
			{
				creepInfo.scale *= 2;
			}
			
			// Wolves shrink to 0.95 on "_iphone" suffixes and to 0.8 otherwise.
			if(creep.model.name.Equals("wolf") && Futile.resourceSuffix.Contains("_iphone")) {
                creepInfo.scale *= .95f;
            } else if(creep.model.name.Equals("wolf")) {
                creepInfo.scale *= .8f;
            }
				
		
			screen.labels["animal_name"].text = creep.model.displayName;
			
			screen.labels["flavor"].text = creep.model.flavorText;
			
			screen.labels["description_one"].text = creep.model.description1;
			
			screen.labels["description_two"].text = creep.model.description2;
			
			//This filled in colored squares upto 5
			int threat = Mathf.Max( 0, (int)( 4 * creep.model.health / CreepModel.MAX_HEALTH )) + 1;
			// Each bar's value is max(0, (int)(4 × stat / max)) + 1, and the loop colors that many
			// squares and hides the rest. A stat of 0 gives 1 green square; 0.6 × max gives
			// (int)2.4 + 1 = 3 yellow squares; a stat at max gives 5 red squares. Stats above max
			// still show at most five squares.
			for(int i=1; i<=5; ++i) {
				if( i <= threat)
					screen.images["health_square"+i].color = GetColorForNumber( threat );
				else
					screen.images["health_square"+i].isVisible = false;
			}
			//This filled in colored squares upto 5
			threat = Mathf.Max( 0, (int)( 4 * creep.model.velocity / CreepModel.MAX_SPEED )) + 1;
			for(int i=1; i<=5; ++i) {
				if( i <= threat)
					screen.images["speed_square"+i].color = GetColorForNumber( threat );
				else
					screen.images["speed_square"+i].isVisible = false;
			}
			//Range higher the better
			//This filled in colored squares upto 5
			threat = Mathf.Max( 0, (int)( 4 * creep.model.attackRange / CreepModel.MAX_RANGE )) + 1;
			for(int i=1; i<=5; ++i) {
				if( i <= threat)
					screen.images["range_square"+i].color = GetColorForNumber( threat );
				else
					screen.images["range_square"+i].isVisible = false;
			}
			//Damage higher the better
			//This filled in colored squares upto 5
			threat = Mathf.Max( 0, (int)( 4 * creep.model.DisplayDamage  / CreepModel.MAX_DAMAGE )) + 1;
			for(int i=1; i<=5; ++i) {
				if( i <= threat)
					screen.images["damage_square"+i].color = GetColorForNumber( threat );
				else
					screen.images["damage_square"+i].isVisible = false;
			}
			
			// Resistance bar from armor, on the same scale as the bars above.
			threat = Mathf.Max( 0, (int)( 4 * creep.model.armor / CreepModel.MAX_RESISTANCE )) + 1;
			for(int i=1; i<=5; ++i) {
				if( i <= threat)
					screen.images["resistance_square"+i].color = GetColorForNumber( threat );
				else
					screen.images["resistance_square"+i].isVisible = false;
			}
			
			// Armor bar from the model's armor health, on the same scale.
			threat = Mathf.Max( 0, (int)( 4 * creep.model.armorHealth / CreepModel.MAX_ARMOR )) + 1;
			for(int i=1; i<=5; ++i) {
				if( i <= threat)
					screen.images["armor_square"+i].color = GetColorForNumber( threat );
				else
					screen.images["armor_square"+i].isVisible = false;
			}
			
			// Closing only clears alive.
			screen.buttons["enemyInfo_close"].SignalRelease += delegate(FButton exit) {
														alive = false;
													};
			
			AddChild(screen);
			
			
			alive = true;
		}

		/// <summary>
		/// 1–2 green, 3–4 yellow, 5 and anything else red. The bar values above are never below 1.
		/// </summary>
		Color GetColorForNumber( int num )
		{
			switch( num )
			{
				case 1:
					return Color.green;
				case 2:
					return Color.green;
				case 3:
					return Color.yellow;
				case 4:
					return Color.yellow;
				case 5:
					return Color.red;
				default:
					return Color.red;
			}
		}	
		
		/// <summary>
		/// Vertical offset for the display creep by model id; ids not listed get 0.
		/// </summary>
		float GetCreepOffset( Creep creep ) {
			switch(creep.model.id) {
				case 14:
					return -5f;
				case 16:
					return -20f;
				case 18:
					return -5f;
				case 19:
					return -5f;
				case 20:
					return -15f;
				case 21:
					return -5f;
				case 23:
					return 5f;
				case 24:
					return -10f;
				case 25:
					return -10f;
				default:
					return 0f;
			}
		}
	}

	#endregion required class definitions

	/// <summary>
	/// Only the nested popups can call this. CreepPopup passes null.
	/// </summary>
	private Popup(PopupCallback callback){
		this.callback = callback;
	}
	
	/// <summary>
	/// Empty by default; ManagementPopup, PausePopup, PowerupPopup and CreepPopup override it with
	/// empty bodies.
	/// </summary>
	public virtual void HandleTouch(FTouch touch){
	}
	
	public bool IsAlive(){
		return alive;
	}

	/// <summary>
	/// Drops the popupRequestEvent handlers of level screens other than the current one, which
	/// each LevelScreen adds when it is built and takes off only when it leaves the stage.
	/// </summary>
	public void PurgeDelegates(){
		if(popupRequestEvent == null) { return; }
		// The loop walks the array from GetInvocationList, so handlers can be removed during it.
		// Static handlers have a null Target, so they are removed too.
		foreach(System.Delegate handler in popupRequestEvent.GetInvocationList()){
			if(handler.Target != LevelScreen.currentLevelScreen) { popupRequestEvent -= (PopupRequest)handler; }
		}
	}
	
	public interface PopupCallback{
		/// <summary>
		/// Receives the result string of a popup, such as a gun model name or "resume".
		/// </summary>
		void PopupClosed(string val);
		/// <summary>
		/// Every call here passes a negated price or upgrade cost. A false result marks that cost
		/// as unaffordable.
		/// </summary>
		bool CheckMoney(int cost);
	}
}
