// Stands in for the ad services (Unity Ads: UnityEngine.Advertisements; Chartboost: ChartboostSDK), not rebuilt.
// An ad the game shows plays to its end at once and reports so, as a watched ad would; nothing is displayed.
using System;
using UnityEngine;

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Finished
	}

	public class ShowOptions
	{
		public bool pause { get; set; }
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		public static bool allowPrecache { get; set; }

		public static bool isSupported
		{
			get { return true; }
		}

		public static void Initialize(string appId)
		{
		}

		public static bool isReady()
		{
			return true;
		}

		public static void Show(string zoneId, ShowOptions options)
		{
			Console.WriteLine("[ads] video ad shown to its end");
			if (options != null && options.resultCallback != null)
				options.resultCallback(ShowResult.Finished);
		}
	}
}

namespace ChartboostSDK
{
	public class CBLocation
	{
		public static readonly CBLocation Default = new CBLocation();

		internal bool cached;
	}

	public static class Chartboost
	{
		public static void cacheInterstitial(CBLocation location)
		{
			location.cached = true;
		}

		public static bool hasInterstitial(CBLocation location)
		{
			return location.cached;
		}

		// The cached interstitial is shown and dismissed at once, so no impression stays visible.
		public static void showInterstitial(CBLocation location)
		{
			if (!location.cached)
				return;
			location.cached = false;
			Console.WriteLine("[ads] interstitial shown and dismissed");
		}

		public static bool isImpressionVisible()
		{
			return false;
		}
	}
}
