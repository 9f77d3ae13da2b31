// Stands in for Unity's Social API (UnityEngine.Social, SocialPlatforms.ILocalUser) and the platform's achievements
// service behind it (Game Center / Google Play Games), not rebuilt: no local user signs in; AchievementService records
// the progress reported for each achievement id and prints it, and ShowAchievementsUI prints what it holds.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}
}

namespace UnityEngine
{
	public static class Social
	{
		private class LocalUser : ILocalUser
		{
			public bool authenticated
			{
				get { return false; }
			}

			public void Authenticate(Action<bool> callback)
			{
				Console.WriteLine("[social] sign-in is not available");
				if (callback != null)
					callback(false);
			}
		}

		private static ILocalUser user = new LocalUser();

		public static ILocalUser localUser
		{
			get { return user; }
		}
	}
}

public static class AchievementService
{
	// Highest percentage (0-100) reported per achievement id.
	public static readonly Dictionary<string, double> percent = new Dictionary<string, double>();
	// Steps reported per achievement id, summed.
	public static readonly Dictionary<string, int> steps = new Dictionary<string, int>();

	// The achievements service's own sign-in (the platform's games service): it answers at once, signed in.
	public static void Authenticate(Action<bool> callback)
	{
		Console.WriteLine("[achievements] signed in to the achievements service");
		callback(true);
	}

	public static void ReportProgress(string achievementId, double percentComplete)
	{
		double old;
		percent[achievementId] = percent.TryGetValue(achievementId, out old) ? Math.Max(old, percentComplete) : percentComplete;
		Console.WriteLine("[achievements] " + achievementId + " " + percent[achievementId] + "%");
	}

	public static void IncrementSteps(string achievementId, int count)
	{
		int old;
		steps[achievementId] = (steps.TryGetValue(achievementId, out old) ? old : 0) + count;
		Console.WriteLine("[achievements] " + achievementId + " " + steps[achievementId] + " steps");
	}

	public static void ShowAchievementsUI()
	{
		Console.WriteLine("[achievements] " + (percent.Count + steps.Count == 0 ? "no progress reported" : "progress reported:"));
		foreach (KeyValuePair<string, double> entry in percent)
			Console.WriteLine("[achievements]   " + entry.Key + " " + entry.Value + "%");
		foreach (KeyValuePair<string, int> entry in steps)
			Console.WriteLine("[achievements]   " + entry.Key + " " + entry.Value + " steps");
	}
}
