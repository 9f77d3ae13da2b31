// Stands in for the game's web server (award, redeem and register web views; score submit), not rebuilt. UnityEngine.WWW
// and PlaygroundSDK hand it their requests, with no sockets. It answers from the token file named by
// PlayerLoop.settings["server"]: one token a line, then what it grants (KEY=VALUE, or KEY alone for true), '#' starts a
// comment. A listed token is granted once; its claim is recorded in "<token file>.claimed". Other paths are not served.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

public static class GameServer
{
	// The reply text the server sends for the request, or null when it does not serve that path.
	// body is a POST's JSON body; a GET's query parameters are read from the url.
	public static string Answer(string url, Dictionary<string, object> body)
	{
		Uri uri;
		if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
			return null;
		Dictionary<string, object> request = body != null ? new Dictionary<string, object>(body) : new Dictionary<string, object>();
		foreach (string pair in uri.Query.TrimStart('?').Split('&'))
		{
			int eq = pair.IndexOf('=');
			if (eq > 0)
				request[Uri.UnescapeDataString(pair.Substring(0, eq))] = Uri.UnescapeDataString(pair.Substring(eq + 1));
		}

		string reply = null;
		string file = Setting("server");
		// A --server file that does not exist stands for a server that is down: nothing is served.
		switch (file != null && !File.Exists(file) ? "" : uri.AbsolutePath)
		{
		case "/webviews/award":
			reply = Claim(request, false);
			break;
		case "/webviews/redeem":
			reply = Claim(request, true);
			break;
		case "/webviews/register_json":
			reply = Value(request, "email_address").Contains("@") ? Reply(true, null, null) : Reply(false, "Please enter a valid email address.", null);
			break;
		case "/scores/submit":
			string hash = SHA1Util.SHA1HashStringForUTF8String(Value(request, "leaderboard_user_id") + "|" + Value(request, "score") + "|" + Value(request, "device_unique_identifier"));
			reply = Value(request, "score_hash") == hash ? Reply(true, null, null) : Reply(false, "Invalid score hash.", null);
			break;
		}
		Console.WriteLine("[server] " + (body != null ? "POST " : "GET ") + uri.AbsolutePath + " " + JsonSerializer.Serialize(request) + " -> " + (reply ?? "not served"));
		return reply;
	}

	// A token the file lists and nobody has claimed is granted now (the redeem reply carries its grants as "data").
	private static string Claim(Dictionary<string, object> request, bool withData)
	{
		string token = Value(request, "token");
		string file = Setting("server");
		Dictionary<string, object> grants = token == "" || string.IsNullOrEmpty(file) || !File.Exists(file) ? null : Grants(file, token);
		if (grants == null)
			return Reply(false, "Invalid token.", null);
		string claims = file + ".claimed";
		if (File.Exists(claims) && File.ReadAllLines(claims).Any(line => Words(line).FirstOrDefault() == token))
			return Reply(false, "Reward already claimed.", null);
		File.AppendAllText(claims, token + " " + Value(request, "device_unique_identifier") + Environment.NewLine);
		return Reply(true, null, withData ? grants : null);
	}

	private static Dictionary<string, object> Grants(string file, string token)
	{
		foreach (string line in File.ReadAllLines(file))
		{
			string[] words = Words(line);
			if (words.Length == 0 || words[0] != token)
				continue;
			Dictionary<string, object> grants = new Dictionary<string, object>();
			foreach (string word in words.Skip(1))
			{
				int eq = word.IndexOf('=');
				long number;
				if (eq < 0)
					grants[word] = true;
				else if (long.TryParse(word.Substring(eq + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
					grants[word.Substring(0, eq)] = number;
				else
					grants[word.Substring(0, eq)] = word.Substring(eq + 1);
			}
			return grants;
		}
		return null;
	}

	private static string[] Words(string line)
	{
		int comment = line.IndexOf('#');
		return (comment < 0 ? line : line.Substring(0, comment)).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
	}

	private static string Reply(bool success, string message, Dictionary<string, object> data)
	{
		Dictionary<string, object> reply = new Dictionary<string, object>();
		reply["success"] = success;
		if (message != null)
			reply["message"] = message;
		if (data != null)
			reply["data"] = data;
		return JsonSerializer.Serialize(reply);
	}

	private static string Value(Dictionary<string, object> request, string key)
	{
		object value;
		return request.TryGetValue(key, out value) && value != null ? Convert.ToString(value, CultureInfo.InvariantCulture) : "";
	}

	// A host option (PlayerLoop.settings), or null when it was not given.
	public static string Setting(string key)
	{
		string value;
		return PlayerLoop.settings != null && PlayerLoop.settings.TryGetValue(key, out value) ? value : null;
	}
}
