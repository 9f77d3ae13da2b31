using System;
using System.Collections;
using System.IO;
using UnityEngine;
using Xunit;

namespace Tests
{
	// The server, launch-argument and purchase jobs, through src's ServerInteractions and DABilling with the service stand-ins.
	// They share PlayerPrefs, PlayerLoop and the static billing events, so they run one at a time with the other game tests.
	[Collection("Game")]
	public class ServicesTests
	{
		static void NewPlayer()
		{
			PlayerPrefs.DeleteAll();
			PlayerPrefs.SetInt("player", 1);
			Player.LoadPlayer();
		}

		// What the stand-ins print (native notifications, server requests) while the action runs.
		static string Printed(Action action)
		{
			TextWriter console = Console.Out;
			StringWriter printed = new StringWriter();
			Console.SetOut(printed);
			try
			{
				action();
			}
			finally
			{
				Console.SetOut(console);
			}
			return printed.ToString();
		}

		static string Launch(string args)
		{
			PlayerLoop.settings["launch-args"] = args;
			return Printed(() =>
			{
				IEnumerator launch = ServerInteractions.HandleLaunchArguments();
				while (launch.MoveNext())
				{
				}
			});
		}

		[Fact]
		public void RedeemLinkGrantsTheTokensGemsAndHeartsOnceThenShowsTheClaimedReply()
		{
			string server = Path.GetTempFileName();
			File.WriteAllText(server, "GIFT7 gems=25 hearts=3\n");
			PlayerLoop.settings["server"] = server;
			try
			{
				NewPlayer();
				Player.instance.SetHearts(1);
				int gems = Player.instance.currentGems;

				string shown = Launch(ServerInteractions.URL_SCHEME + "://redeem/GIFT7");
				Assert.Equal(gems + 25, Player.instance.currentGems);
				Assert.Equal(4, Player.instance.GetHearts());
				Assert.Contains("Enjoy your gems!", shown);
				Assert.Contains("Enjoy your hearts!", shown);

				shown = Launch(ServerInteractions.URL_SCHEME + "://redeem/GIFT7");
				Assert.Equal(gems + 25, Player.instance.currentGems);
				Assert.Equal(4, Player.instance.GetHearts());
				Assert.Contains("Reward already claimed.", shown);
			}
			finally
			{
				PlayerLoop.settings.Remove("launch-args");
				PlayerLoop.settings.Remove("server");
				File.Delete(server);
				File.Delete(server + ".claimed");
			}
		}

		[Fact]
		public void ParseTokenOnTextThatIsNotJsonGrantsNothingAndSaysSomethingWentWrong()
		{
			NewPlayer();
			int gems = Player.instance.currentGems;

			string shown = Printed(() => ServerInteractions.ParseToken("<html>502 Bad Gateway</html>"));

			Assert.Equal(gems, Player.instance.currentGems);
			Assert.Contains("Something went wrong.", shown);
		}

		static DAProduct Product(string name, string key, int count)
		{
			DAProduct product = new DAProduct();
			product.name = name;
			product.androidProductKey = key;
			product.iosProductKey = key;
			product.count = count;
			return product;
		}

		[Fact]
		public void DABillingRewardsOnlyAStoreSuccessAndOnlyOnceForItsToken()
		{
			NewPlayer();
			GameObject store = new GameObject("billing");
			DABilling billing = store.AddComponent<DABilling>();
			billing.smallGems = Product("small_gems", "gems_small", 10);
			billing.mediumGems = Product("medium_gems", "gems_medium", 50);
			billing.largeGems = Product("large_gems", "gems_large", 120);
			billing.heartsRefill = Product("hearts_refill", "hearts_refill", 5);
			billing.premiumPackage = Product("premium_pack", "premium_pack", 1);
			try
			{
				PlayerLoop.RunFrame();
				int gems = Player.instance.currentGems;

				DABilling.PurchaseMediumGems();
				Assert.Equal(gems, Player.instance.currentGems);

				GoogleIABManager.TestOnlyRaisePurchaseSucceeded("order-1", "gems_medium");
				Assert.Equal(gems + 50, Player.instance.currentGems);

				GoogleIABManager.TestOnlyRaisePurchaseSucceeded("order-1", "gems_medium");
				Assert.Equal(gems + 50, Player.instance.currentGems);
			}
			finally
			{
				UnityEngine.Object.Destroy(store);
			}
		}
	}
}
