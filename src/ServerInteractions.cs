/*
 * Grants rewards that reach the game through its launch arguments. HandleLaunchArguments, a
 * coroutine run on launch, takes one path by the argument's prefix. An award link posts the token
 * with the device identifier and grants the email gems on success. A redeem link fetches the
 * token's reward, waits for it and hands the body to ParseToken, which checks the JSON envelope
 * and passes its "data" object to ParseData to apply each reward. Any other non-empty argument
 * goes to CheckNotifications, and ParseNotification applies the same reward keys from a caller's
 * dictionary without a per-reward notification.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

public class ServerInteractions
{
	public const string URL_SCHEME = "defendthedam"; 
	private static Dictionary<string, int> QUEUED_NOTIFICATIONS;
	private static Dictionary<string, int> CLAIMED_NOTIFICATIONS;
	
	public ServerInteractions()
	{
	}
	
	// Called on launch.
	public static IEnumerator HandleLaunchArguments() {
		Debug.Log ("HANDLE LAUNCH ARGUMENTS");

		string args = PlaygroundSDK.GetLaunchArguments();

		// Claiming an email award.
		if (args.Contains("defendthedam://award/") && !Player.IsEmailCollected())
		{
			Debug.Log ("AWARD SEASON");
		    string token = args.Replace("defendthedam://award/","");
			
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			parameters["device_unique_identifier"] = SystemInfo.deviceUniqueIdentifier;
			parameters["token"] = token;
				
			string url = "http://dtd.fenvilor.com/webviews/award";

			// Nothing is yielded here, so the coroutine ends at once and the callback runs
			// whenever the POST answers; a reply without a "success" key shows nothing.
			PlaygroundSDK.PostJSON(url, parameters, delegate (string response)
			{
				Debug.Log ("RESPONSE: " + response);
				Dictionary<string, object> result = Json.Deserialize(response) as Dictionary<string, object>;
				if (result != null && result.ContainsKey("success"))
				{
					if ((bool)result["success"])
					{
						int gems = DtDConfig.FreeGemsFromEmail;
						Player.instance.AddGems(gems);
						PlaygroundSDK.ShowNativeNotification("Thank You!", "Enjoy your free gems!");
						PlaygroundSDK.LogEvent("playground", "email", "redeem", new KeyValuePair<string, string>[] { });
						// Set last, so the same link on a later launch fails the IsEmailCollected
						// check above.
						Player.SetEmailCollected();
					}
					else if (result["message"] as string == "Reward already claimed.")
					{
						PlaygroundSDK.ShowNativeNotification("Uh Oh!", "That reward has already been claimed!");
					}
					else
					{
						PlaygroundSDK.ShowNativeNotification("Uh Oh!", "Something went wrong!");
					}
				}
			});

		}
		// Redeeming a token.
		else if (args.StartsWith("defendthedam://redeem/"))
		{
			Debug.Log ("REDEEM AN AWARD");
            string token = args.Replace ("defendthedam://redeem/", "");
			Debug.Log ("TOKEN IS " + token);

			WWW www = new WWW("http://dtd.fenvilor.com/webviews/redeem?token=" + token + "&device_unique_identifier=" + SystemInfo.deviceUniqueIdentifier);
			yield return www;

			PlaygroundSDK.LogEvent("playground", "token", "redeemed", "token:" + token, new string[] { });
			ParseToken(www.text);
		}
		// Check if any rewards have been left.
		else if (!string.IsNullOrEmpty(args)) // This is a DTD notification launch.
		{
			CheckNotifications();
		}
	}

	public static void CheckNotifications()
	{
	}

	public static void ParseToken(string text)
	{
		Debug.Log ("RESPONSE TEXT: " + text);
		try
		{
			// A non-object top level fails the cast, and unparsable text leaves result null so
			// ContainsKey throws; both reach the catch and show the generic error.
			Dictionary<string, object> result = (Dictionary<string, object>)Json.Deserialize(text);
			if (result.ContainsKey("success") && (bool)result["success"])
			{
				if (result.ContainsKey("data"))
				{
					// If "data" is not an object, result becomes null and ParseData throws into
					// the same catch.
					result = result["data"] as Dictionary<string, object>;
					ParseData(result);
				}
				else
				{
					PlaygroundSDK.ShowNativeNotification("Uh oh!", "Something went wrong.");
				}
			}
			else if (result.ContainsKey("message"))
			{
				PlaygroundSDK.ShowNativeNotification("Uh oh!", (string)result["message"]);
			}
			else
			{
				PlaygroundSDK.ShowNativeNotification("Uh oh!", "Something went wrong.");
			}
		}
		catch (Exception e)
		{
			Debug.Log (e.Message);
			PlaygroundSDK.ShowNativeNotification("Uh oh!", "Something went wrong.");
		}
	}

	public static void ParseData(Dictionary<string, object> dict)
	{
		Debug.Log ("DATA HAS " + dict.Keys.Count + " KEYS");
		// Keys are handled one by one, each with its own notification, so {"hearts":2,"gems":5}
		// adds both and shows two; an unknown key reports "Unrecognized reward" and the loop goes
		// on.
		foreach (string key in dict.Keys)
		{
			Debug.Log ("PROCESS KEY " + key);
			switch (key)
			{
			case "hearts":
				// Appending "" turns the parsed JSON value into text for int.Parse; a value such
				// as 2.5 makes it throw.
				int hearts = int.Parse(dict[key] + "");
				Player.instance.AddHearts(hearts);
				PlaygroundSDK.ShowNativeNotification("Woohoo!", "Enjoy your hearts!");
				break;
			case "gems":
				int gems = int.Parse(dict[key] + "");
				Player.instance.AddGems(gems);
				PlaygroundSDK.ShowNativeNotification("Woohoo!", "Enjoy your gems!");
				break;
			case "email":
				Player.SetEmailCollected();
				break;
			case "unlock":
				Player.instance.UnlockLevel(int.Parse(dict[key].ToString()));
				PlaygroundSDK.ShowNativeNotification("Woohoo!", "Have fun on level " + dict[key].ToString() + "!");
				break;
			case "level":
				Player.instance.SetLevel(int.Parse(dict[key].ToString()));
				PlaygroundSDK.ShowNativeNotification("Woohoo!", "Upgraded to level " + dict[key].ToString() + "!");
				break;
			case "skill":
				// Assigns rather than adds, so a later redeem replaces the earlier count; spins
				// work the same way.
				Player.BonusSkillPoints = int.Parse(dict[key].ToString());
				PlaygroundSDK.ShowNativeNotification("Woohoo!", "Enjoy " + dict[key].ToString() + " skill points!");
				break;
			case "spins":
				Player.BonusSpins = int.Parse(dict[key].ToString());
				PlaygroundSDK.ShowNativeNotification("Woohoo!", dict[key].ToString() + " extra bonus spins!");
				break;
			case "premium":
				// The value under "premium" is not read; the pack is always bought with 50.
				Player.PurchasePremiumPack(50);
				PlaygroundSDK.ShowNativeNotification("Woohoo!", "Enjoy premium!");
				break;
			case "ads":
				Player.HasAdsHiddenByUncleQuavivo = true;
				PlaygroundSDK.ShowNativeNotification("Woohoo!", "No ads!");
				break;
			default:
				PlaygroundSDK.ShowNativeNotification("Uh oh!", "Unrecognized reward.");
				break;
			}
		}
	}

	/// <summary>
	/// Keys must be strings or the foreach cast throws, and parse errors are not caught here but
	/// reach the caller. Only a "message" entry shows a notification, and unknown keys are just
	/// logged.
	/// </summary>
	public static void ParseNotification(IDictionary dict)
	{
		Debug.Log ("DATA HAS " + dict.Keys.Count + " KEYS");
		foreach (string key in dict.Keys)
		{
			Debug.Log ("PROCESS KEY " + key);
			switch (key)
			{
			case "hearts":
				int hearts = int.Parse(dict[key] + "");
				Player.instance.AddHearts(hearts);
				break;
			case "gems":
				int gems = int.Parse(dict[key] + "");
				Player.instance.AddGems(gems);
				break;
			case "email":
				Player.SetEmailCollected();
				break;
			case "unlock":
				Player.instance.UnlockLevel(int.Parse(dict[key].ToString()));
				break;
			case "level":
				Player.instance.SetLevel(int.Parse(dict[key].ToString()));
				break;
			case "skill":
				Player.BonusSkillPoints = int.Parse(dict[key].ToString());
				break;
			case "spins":
				Player.BonusSpins = int.Parse(dict[key].ToString());
				break;
			case "premium":
				Player.PurchasePremiumPack(50);
				break;
			case "ads":
				Player.HasAdsHiddenByUncleQuavivo = true;
				break;
			case "message":
				PlaygroundSDK.ShowNativeNotification("Woohoo!", dict[key].ToString());
				break;
			default:
				Debug.Log ("unrecognized reward");
				break;
			}
		}
	}
}
