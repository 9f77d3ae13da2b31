/*
 * Tracks which challenges are active as comma-separated challenge ids stored in PlayerPrefs under
 * "active_challenges". Callers pass a challenge name, which is resolved with FindByProperty, and
 * every lookup throws a FutileException when the name is unknown. ActivateLevelChallenge clears
 * the stored list and then activates each of a level's challenges in turn. ModifierFor and
 * IsChallengeActive read the stored list through GetActiveChallenges on every call.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChallengeModel : BaseModel<ChallengeModel> {
	
	public string name = string.Empty, displayName = string.Empty;
	public int id;
    public float xpBonus;
    public float tweakValue;

    public static float ModifierFor(string challengeName)
    {
        ChallengeModel challenge = ChallengeModel.FindByProperty("name", challengeName);
        if (challenge == null)
        {
            throw new FutileException("NO CHALLENGE NAMED " + challengeName);
        }

        // An inactive challenge contributes 0, so callers can subtract or add the result without
        // checking first.
        if (IsChallengeActive(challengeName))
        {
            return challenge.tweakValue;
        }

        return 0.0f;
    }

    public static bool IsChallengeActive(string challengeName)
    {
        ChallengeModel challenge = ChallengeModel.FindByProperty("name", challengeName);
        if (challenge == null)
        {
            throw new FutileException("NO CHALLENGE NAMED " + challengeName);
        }

        List<ChallengeModel> challenges = GetActiveChallenges();
        return challenges.Contains(challenge);
    }

    /// <summary>
    /// Gets a list of currently active challenges
    /// </summary>
    public static List<ChallengeModel> GetActiveChallenges()
    {
        List<ChallengeModel> challengeNames = new List<ChallengeModel>();
        // An empty setting splits into a single empty string, and the joined list written by
        // ActivateChallenge starts with an empty entry, so empty pieces are skipped.
        string[] challenges = PlayerPrefs.GetString("active_challenges", string.Empty).Split(',');
        foreach (string s in challenges)
        {
            if (s != string.Empty)
            {
                // int.Parse throws on any non-numeric piece.
                challengeNames.Add(ChallengeModel.Find(int.Parse(s)));
            }
        }
        return challengeNames;
    }
	
	

    /// <summary>
    /// Sets and activates LevelChallenges
    /// </summary>
    public static void ActivateLevelChallenge(LevelChallengeModel model)
    {
        // The stored list is wiped first so the level's challenges replace the previous set
        // instead of adding to it.
        PlayerPrefs.SetString("active_challenges", string.Empty);
        PlayerPrefs.Save();

        foreach (string c in model.challenges)
        {
            ActivateChallenge(c);
        }
    }

    /// <summary>
    /// Activates a challenge
    /// </summary>
    public static bool ActivateChallenge(string challengeName)
    {
        List<string> currentChallenges = new List<string>();
        // Splitting an empty setting yields one empty entry, which stays in the list, so the first
        // activation stores a string such as ",5".
        currentChallenges.AddRange(PlayerPrefs.GetString("active_challenges", string.Empty).Split(','));

        ChallengeModel challenge = ChallengeModel.FindByProperty("name", challengeName);
        if (challenge == null)
        {
            throw new FutileException("NO CHALLENGE NAMED " + challengeName);
        }

        // Already active: returns false and leaves the stored string untouched.
        if (currentChallenges.Contains(challenge.id.ToString()))
        {
            return false;
        }

        currentChallenges.Add(challenge.id.ToString());
        PlayerPrefs.SetString("active_challenges", string.Join(",", currentChallenges.ToArray()));
        PlayerPrefs.Save();

        return true;
    }

    /// <summary>
    /// Deactivates a challenge
    /// null challengeName will clear all
    /// </summary>
    public static bool DeactivateChallenge(string challengeName = null)
    {
        // The default null clears every active challenge at once.
        if (challengeName == null)
        {
            PlayerPrefs.DeleteKey("active_challenges");
            PlayerPrefs.Save();
            return true;
        }

        List<string> currentChallenges = new List<string>();
        currentChallenges.AddRange(PlayerPrefs.GetString("active_challenges", string.Empty).Split(','));

        ChallengeModel challenge = ChallengeModel.FindByProperty("name", challengeName);
        if (challenge == null)
        {
            throw new FutileException("NO CHALLENGE NAMED " + challengeName);
        }

        if (currentChallenges.Contains(challenge.id.ToString()))
        {
            // Removes only the first matching id.
            currentChallenges.Remove(challenge.id.ToString());
            PlayerPrefs.SetString("active_challenges", string.Join(",", currentChallenges.ToArray()));
            PlayerPrefs.Save();

            return true;
        }
        return false;
    }
}
