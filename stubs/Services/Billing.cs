// Stands in for the billing plugins (IAP combo: IAP, IAPProduct; Google IAB: GoogleIABManager, GooglePurchase), not rebuilt.
// It answers unpaid: the store lists no products, a purchase reports failure and purchaseSucceededEvent is never raised,
// except by a test's own call to GoogleIABManager.TestOnlyRaisePurchaseSucceeded (internal: only the Tests assembly sees it).
using System;
using System.Collections.Generic;
using UnityEngine;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

public class IAPProduct
{
	public string productId;
	public string price;
	public string currencyCode;
}

public static class IAP
{
	private const string UNPAID = "billing stand-in: purchases are not available (unpaid)";

	public static void init(string androidPublicKey)
	{
	}

	public static void requestProductData(string[] iosProductIdentifiers, string[] androidSkus, Action<List<IAPProduct>> completionHandler)
	{
		completionHandler(new List<IAPProduct>());
	}

	public static void purchaseConsumableProduct(string productId, Action<bool, string> completionHandler)
	{
		Console.WriteLine("[billing] purchase of " + productId + " refused (unpaid)");
		completionHandler(false, UNPAID);
	}

	public static void purchaseNonconsumableProduct(string productId, Action<bool, string> completionHandler)
	{
		Console.WriteLine("[billing] purchase of " + productId + " refused (unpaid)");
		completionHandler(false, UNPAID);
	}

	public static void restoreCompletedTransactions(Action<string> completionHandler)
	{
		completionHandler("no purchases to restore");
	}
}

public class GooglePurchase
{
	public string productId;
	public string purchaseToken;
}

public static class GoogleIABManager
{
	public static event Action billingSupportedEvent;
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<GooglePurchase> purchaseSucceededEvent;
	public static event Action<string> purchaseFailedEvent;

	// TEST ONLY: raises a store purchase success, as a paid purchase would. No game or host path calls it.
	internal static void TestOnlyRaisePurchaseSucceeded(string purchaseToken, string productId)
	{
		GooglePurchase purchase = new GooglePurchase();
		purchase.purchaseToken = purchaseToken;
		purchase.productId = productId;
		if (purchaseSucceededEvent != null)
			purchaseSucceededEvent(purchase);
	}
}
