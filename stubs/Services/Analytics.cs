// Stands in for the analytics services (Flurry, Unity Analytics, Google Analytics, Playspan), not rebuilt:
// they record nothing the game reads. PlaygroundSDK.LogEvent is in PlaygroundSDK.cs.
using UnityEngine;

public class FlurryAgent
{
	private static FlurryAgent instance = new FlurryAgent();

	public static FlurryAgent Instance
	{
		get { return instance; }
	}

	public void onStartSession(string apiKey)
	{
	}
}

// Only the type of an Inspector field (VerticalDefenderGame.googleAnalyticsPrefab).
public class GoogleAnalyticsV3 : MonoBehaviour
{
}

namespace UnityEngine.Cloud.Analytics
{
	public static class UnityAnalytics
	{
		public static void Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)
		{
		}
	}
}

// src only names the namespace (using Playspan.Analytics;); a namespace exists only through a type in it.
namespace Playspan.Analytics
{
	static class NamespaceMarker
	{
	}
}
