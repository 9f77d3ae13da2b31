// Stands in for the publisher's PlaygroundSDK, not rebuilt: events are not recorded; launch arguments and the config
// file come from the host's options (PlayerLoop.settings "launch-args" and "config"); native notifications are printed;
// PostJSON, VerifyPurchase and the downloads hand their requests to the game's server stand-in (GameServer).
// Config file: one "name=value" a line, '#' starts a comment line; a name it does not hold reads as null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class PlaygroundSDK
{
	private static Dictionary<string, string> downloads = new Dictionary<string, string>();
	private static List<Action> replies;

	public static void Init()
	{
	}

	public static void LogEvent(string type, string action, string label)
	{
	}

	public static void LogEvent(string type, string action, string label, string extra, params string[] extras)
	{
	}

	public static void LogEvent(string type, string action, string label, KeyValuePair<string, string>[] parameters)
	{
	}

	public static void LogEvent(string type, string action, string label, Dictionary<string, string> parameters)
	{
	}

	public static string GetLaunchArguments()
	{
		return GameServer.Setting("launch-args") ?? "";
	}

	public static void ShowNativeNotification(string title, string message)
	{
		Console.WriteLine("[notification] " + title + " " + message);
	}

	public static string GetConfigVariable(string name)
	{
		string file = GameServer.Setting("config");
		if (string.IsNullOrEmpty(file) || !File.Exists(file))
			return null;
		foreach (string line in File.ReadAllLines(file))
		{
			int eq = line.IndexOf('=');
			if (eq > 0 && !line.TrimStart().StartsWith("#") && line.Substring(0, eq).Trim() == name)
				return line.Substring(eq + 1).Trim();
		}
		return null;
	}

	// The reply reaches the callback in a later engine update, as a web request's does (the game asks at launch, before
	// its player is loaded); a request that no server answered has no reply, and the callback is not called.
	public static void PostJSON(string url, Dictionary<string, object> body, Action<string> callback)
	{
		string reply = GameServer.Answer(url, body);
		if (callback == null || reply == null)
			return;
		if (replies == null)
		{
			replies = new List<Action>();
			PlayerLoop.AddEngineUpdate(300, delegate
			{
				Action[] due = replies.ToArray();
				replies.Clear();
				foreach (Action deliver in due)
					deliver();
			});
		}
		replies.Add(delegate { callback(reply); });
	}

	public static IEnumerator VerifyPurchase(string type, string category, string itemName, string token, string productId, string extra)
	{
		Dictionary<string, object> body = new Dictionary<string, object>();
		body["type"] = type;
		body["category"] = category;
		body["item_name"] = itemName;
		body["token"] = token;
		body["product_id"] = productId;
		body["extra"] = extra;
		GameServer.Answer("https://playground/purchases/verify", body);
		yield break;
	}

	public static void DownloadTextFromNetwork(string url, string localName, Action<bool> callback)
	{
		Download(url, localName, callback);
	}

	public static void DownloadTextureFromNetwork(string url, string localName, Action<bool> callback)
	{
		Download(url, localName, callback);
	}

	private static void Download(string url, string localName, Action<bool> callback)
	{
		string reply = GameServer.Answer(url, null);
		if (reply != null)
			downloads[localName] = reply;
		callback(reply != null);
	}

	public static bool DownloadedFileExists(string localName)
	{
		return downloads.ContainsKey(localName);
	}

	public static string LoadDownloadedText(string localName)
	{
		string text;
		return downloads.TryGetValue(localName, out text) ? text : null;
	}

	// Art is a blank placeholder: no image is ever loaded.
	public static Texture LoadDownloadedTexture(string localName)
	{
		return null;
	}
}
