/*
 * Sells and rewards in-app products through the IAP and Google billing events. Start stores the
 * static instance and loads the saved purchase tokens; once the reachability verifier reports a
 * verified connection, the store is initialised with AndroidKey, each returned price is copied
 * onto the matching DAProduct, and Google purchase events are hooked. The static Purchase methods
 * go through instance to PurchaseItem. A successful Google purchase reaches RewardItem, which
 * rewards each purchase token only once by checking it against the tokens saved in PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Cloud.Analytics;

public class DABilling : MonoBehaviour
{
	/// <summary>
	/// Prefix for PlayerPrefs keys that hold rewarded purchase tokens; entry i lives under "token_"
	/// + i, for example "token_0" and "token_1".
	/// </summary>
	private const String TOKEN = "token_";

	public delegate void OnPurchaseSuccessfulHandler();
	/// <summary>
	/// Raised at the end of RewardItem for each unseen token, except when a premium purchase
	/// arrives while the premium pack is already owned.
	/// </summary>
	public static OnPurchaseSuccessfulHandler OnPurchaseSuccessful;

	/// <summary>
	/// Set in Start; the static Purchase and Restore methods dereference it, so Start must have run
	/// on some instance before they are called.
	/// </summary>
	public static DABilling instance;

#pragma warning disable 0649
	public string AndroidKey;
	
	public DAProduct smallGems;
	public DAProduct mediumGems;
	public DAProduct largeGems;
	public DAProduct heartsRefill;
	public DAProduct premiumPackage;
		

	/// <summary>
	/// Purchase tokens already rewarded, filled by RetrieveTokens and extended by CheckTokens.
	/// </summary>
	private List<String> tokens;
#pragma warning restore 0649

	// Use this for initialization
	void Start ()
	{
		instance = this;

		Init ();
	}

	private String[] IOSProductKeys {
		get { 
			string[] productKeys = new string[] {
				smallGems.iosProductKey, 
				mediumGems.iosProductKey,
				largeGems.iosProductKey,
				heartsRefill.iosProductKey,
				premiumPackage.iosProductKey
			};
			return productKeys;
		}
	}
	
	private String[] AndroidProductKeys {
		get { 
			string[] productKeys = new string[] {
				smallGems.androidProductKey, 
				mediumGems.androidProductKey,
				largeGems.androidProductKey,
				heartsRefill.androidProductKey,
				premiumPackage.androidProductKey
			};
			return productKeys;
		}
	}
	
	private void Init ()
	{		
        // Store setup waits for the verifier to report a verified connection; everything in this
        // block runs on that status change, not during Init itself.
        InternetReachabilityVerifier.Instance.statusChangedDelegate += delegate(InternetReachabilityVerifier.Status newStatus) 
        {
		    if(newStatus == InternetReachabilityVerifier.Status.NetVerified)
		    {
					IAP.init(AndroidKey);
					IAP.requestProductData (IOSProductKeys, AndroidProductKeys, productList =>
					{
						foreach (IAPProduct prod in productList)
						{
							// Matching uses Contains and the first hit wins, in the order hearts,
							// premium, small, medium, large; a returned id that contains none of
							// the keys is ignored.
							if (prod.productId.Contains(heartsRefill.ProductKey))
							{
								heartsRefill.SetPrice(prod.price, prod.currencyCode);
							}
							else if (prod.productId.Contains(premiumPackage.ProductKey))
							{
								premiumPackage.SetPrice(prod.price, prod.currencyCode);
							}
							else if (prod.productId.Contains(smallGems.ProductKey))
							{
								smallGems.SetPrice(prod.price, prod.currencyCode);
							}
							else if (prod.productId.Contains(mediumGems.ProductKey))
							{
								mediumGems.SetPrice(prod.price, prod.currencyCode);
							}
							else if (prod.productId.Contains(largeGems.ProductKey))
							{
								largeGems.SetPrice(prod.price, prod.currencyCode);
							}
						}
					});
					
					// Only this Google success event leads to a reward; the callbacks in
					// PurchaseItem only log failures.
					GoogleIABManager.purchaseSucceededEvent += PurchaseSuccessful;
					
					GoogleIABManager.billingNotSupportedEvent += delegate(string obj) {
						Debug.Log ("TESS billingNotSupportedEvent: " + obj);
					};
					
					GoogleIABManager.billingSupportedEvent += delegate() {
						Debug.Log ("TESS billingSupportedEvent");
					};
					
					GoogleIABManager.purchaseFailedEvent += delegate(string obj) {
						Debug.Log ("TESS purchaseFailedEvent: " + obj);
					};
			}

		};

		
		RetrieveTokens();
	}
	
	private void PurchaseItem(String id)
	{
		Debug.Log("DABilling PurchaseItem");
		
		// This is an exact match, unlike the Contains matching used when rewarding; only the
		// premium key is bought as non-consumable, and every other id as consumable.
		if (id.Equals(premiumPackage.ProductKey))
		{
			Debug.Log ("TESS purchasing premium pack");
				IAP.purchaseNonconsumableProduct(id, (succeeded,  errorMessage) => {
						if (!succeeded)
						{
							Debug.Log (errorMessage);
						}
					});
				return;
				
		}
						
				
			IAP.purchaseConsumableProduct(id, (succeeded,  errorMessage) => {
				if (!succeeded)
				{
					Debug.Log (errorMessage);
				}
			});
	}

	private void PurchaseSuccessful (GooglePurchase transaction)
	{
		Debug.Log ("GOOGLE PURCHASE");
		RewardItem(transaction.purchaseToken, transaction.productId);
		
	}
	
	private void RestorePurchases()
	{
		Debug.Log("DABilling RestorePurchases");

			IAP.restoreCompletedTransactions((errorMessage) => {
				Debug.Log ("restore purchases "+errorMessage);
			});
	}

	/// <summary>
	/// Grants the purchased item once per token. CheckTokens records and saves the token before the
	/// reward is applied, so a repeated token returns here with no reward and no event.
	/// </summary>
	private void RewardItem(String token, String productID)
	{
		Debug.Log("DABilling Reward Item");
		
		if (CheckTokens(token))
		{
			return;
		}
		if (productID.Contains(heartsRefill.ProductKey))
		{
			Player.instance.SetHearts(Player.instance.GetHearts() + heartsRefill.count);
			PlaygroundSDK.LogEvent("buy", "hearts", "complete");
            StartCoroutine (PlaygroundSDK.VerifyPurchase("buy", "hearts", heartsRefill.name, token, productID, string.Empty));
			
	    	UnityAnalytics.Transaction (heartsRefill.name, heartsRefill.Price, heartsRefill.currencyCode, token, null);	        
	        Player.RemoveAllHeartNotifications();
		}
		else if (productID.Contains(premiumPackage.ProductKey))
		{
            // A second premium purchase is ignored: no reward, analytics or OnPurchaseSuccessful,
            // although its token is already stored.
            if (Player.HasPremiumPack)
            {
                return;
            }

            PlaygroundSDK.LogEvent("buy", "premium", "complete");
            StartCoroutine (PlaygroundSDK.VerifyPurchase("buy", "premium", premiumPackage.name, token, productID, string.Empty));

	        Player.PurchasePremiumPack(50);

            UnityAnalytics.Transaction(premiumPackage.name, premiumPackage.Price, premiumPackage.currencyCode, token, null);

	        Player.RemoveAllHeartNotifications();
		}
		else if (productID.Contains(smallGems.ProductKey))
		{
			Player.instance.AddGems(smallGems.count);

            PlaygroundSDK.LogEvent("buy", "gems", "complete", "package:" + smallGems.name);
            StartCoroutine (PlaygroundSDK.VerifyPurchase("buy", "gems", smallGems.name, token, productID, string.Empty));

            UnityAnalytics.Transaction (smallGems.name, smallGems.Price, smallGems.currencyCode, token, null);
		}
		else if (productID.Contains(mediumGems.ProductKey))
		{
			Player.instance.AddGems(mediumGems.count);

            PlaygroundSDK.LogEvent("buy", "gems", "complete", "package:" + mediumGems.name);
            StartCoroutine (PlaygroundSDK.VerifyPurchase("buy", "gems", mediumGems.name, token, productID, string.Empty));
		    UnityAnalytics.Transaction (mediumGems.name, mediumGems.Price, mediumGems.currencyCode, token, null);
				
		}
		else if (productID.Contains(largeGems.ProductKey))
		{
			Player.instance.AddGems(largeGems.count);

            PlaygroundSDK.LogEvent("buy", "gems", "complete", "package:" + largeGems.name);
            StartCoroutine (PlaygroundSDK.VerifyPurchase("buy", "gems", largeGems.name, token, productID, string.Empty));
		    UnityAnalytics.Transaction (largeGems.name, largeGems.Price, largeGems.currencyCode, token, null);				
		}
		
		// Reached for any unseen token, including product ids that matched no branch above.
		if (OnPurchaseSuccessful != null)
		{
			OnPurchaseSuccessful();
		}
	}
	
	
	/// <summary>
	/// Reads token_0, token_1 and so on, stopping at the first missing key or after 100 entries, so
	/// a gap in the numbering hides every later token.
	/// </summary>
	private void RetrieveTokens()
	{
		tokens = new List<String> ();
		
		for (int i = 0; i < 100; ++i)
		{
			if (PlayerPrefs.HasKey(TOKEN + i))
			{
				tokens.Add (PlayerPrefs.GetString(TOKEN + i));
			}
			else
			{
				break;
			}
		}
	}
	
	private void SaveTokens()
	{
		Debug.Log("DABilling SaveTokens");
		
		// Rewrites every entry from index 0 on each call; no keys are deleted here.
		for (int i = 0; i < tokens.Count; ++i)
		{
			PlayerPrefs.SetString (TOKEN + i, tokens [i]);
		}
	}
	
	/// <summary>
	/// Returns true if the token was rewarded before; otherwise records it, saves the whole list
	/// and returns false.
	/// </summary>
	private Boolean CheckTokens (String token)
	{
		Debug.Log("DABilling CheckTokens");
		
		if (tokens.Contains(token))
		{
			return true;
		}
		else
		{
			tokens.Add (token);
			SaveTokens();
			
			return false;
		}
	}
	
	
	
	/// <summary>
	/// EXTERNAL
	/// </summary>
	public static void PurchaseSmallGems()
	{
		instance.PurchaseItem(instance.smallGems.ProductKey);
	}
	
	public static void PurchaseMediumGems()
	{
		instance.PurchaseItem (instance.mediumGems.ProductKey);
	}
	
	public static void PurchaseLargeGems()
	{
		instance.PurchaseItem (instance.largeGems.ProductKey);
	}
	
	public static void PurchaseHeartsRefill()
	{
		instance.PurchaseItem (instance.heartsRefill.ProductKey);
	}
	
	public static void PurchasePremiumPack()
	{
		instance.PurchaseItem (instance.premiumPackage.ProductKey);
	}
	
	public static void RestorePurchase()
	{
		instance.RestorePurchases();
	}

}

[Serializable]
public class DAProduct
{
	public string name;
	public string iosProductKey;
	public string androidProductKey;
	public int count;
    public string currencyCode = "USD";
	
	/// <summary>
	/// Returns the Android key on every platform; DABilling uses it both for matching and for
	/// purchasing.
	/// </summary>
	public string ProductKey{ 
		get{
			return androidProductKey;
		}
			
	}
	
	/// <summary>
	/// Stored in PlayerPrefs under name + "_price" and parsed on every read; before any price is
	/// stored, it reads "0.00", which is 0. Parsing and formatting use the current culture.
	/// </summary>
	public decimal Price{
		get {
			return decimal.Parse (PlayerPrefs.GetString (name+"_price", "0.00"));
		}
		set {
			PlayerPrefs.SetString (name+"_price", value.ToString());
		}
		
	}
	
	/// <summary>
	/// Takes the store's price string; decimal.Parse throws FormatException if the string is not a
	/// plain number in the current culture. This method does not save currencyCode.
	/// </summary>
	public void SetPrice (string prc, string currency)
	{
		Debug.Log ("************** SET PRICE: "+prc);
		
		Price = decimal.Parse (prc);
		currencyCode = currency;
	
	}
}
