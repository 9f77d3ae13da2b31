/*
 * Links each level and difficulty to a set of named challenges, a cash bonus and a gem reward.
 * ChallengeFor scans all loaded entries for the first match on level name and difficulty. The
 * daily-challenge methods filter entries flagged as daily and pick one with a seeded
 * System.Random. Under the same framework, an equal seed and an equal list order always give the
 * same pick. The pipe-separated challenge names are split on first access and kept.
 */
using System.Collections.Generic;
using System.Linq;

public class LevelChallengeModel : BaseModel<LevelChallengeModel>
{

    /// <summary>
    /// The explicit numbers differ from the listed order, because heroic and master come first.
    /// </summary>
    public enum Difficulty
    {
        heroic = 0,
        master = 1,
        easy = 2,
        medium = 3,
        hard = 4
    }

    public int id;
    public string challengeNames;
    public int bonusCash;
    public string level;
    public Difficulty difficulty;
    public bool isDailyChallenge;
    private string[] _challenges;

    /// <summary>
    /// Returns null when nothing matches, and the first entry in All order when several do.
    /// </summary>
    public static LevelChallengeModel ChallengeFor(string level_name, Difficulty difficulty)
    {
        foreach (LevelChallengeModel challenge in All)
        {
            if (challenge.level == level_name && challenge.difficulty == difficulty)
            {
                return challenge;
            }
        }
        return null;
    }

    public string[] challenges
    {
        get
        {
            // Split once and cached, so later edits to challengeNames are not seen.
            if (_challenges == null) _challenges = challengeNames.Split('|');
            return _challenges;
        }
    }

    public int GemReward
    {
        get
        {
            switch (difficulty)
            {
                case Difficulty.easy:
                    return 1;
                case Difficulty.medium:
                    return 2;
                case Difficulty.hard:
                    return 3;
            }
            // Heroic and master fall through to zero gems.
            return 0;
        }
    }

    public static LevelChallengeModel GetDailyChallenge()
    {
        // The seed is the last stored one rather than today's, so the pick stays the same until
        // that stored value changes.
        int key = DataManager.GetInt("last_shown_challenge_seed");
        List<LevelChallengeModel> challenges = new List<LevelChallengeModel>();
        
        foreach(LevelChallengeModel challenge in All)
        {
        	if(!challenge.isDailyChallenge) continue;
        	challenges.Add(challenge);
        }
        
        var r = new System.Random(key);
        var index = r.Next(challenges.Count);
        return challenges[index];
    }
    
    public static LevelChallengeModel GetTomorrowsDailyChallenge()
    {
        // Tomorrow's pick comes from the player's daily seed plus one.
        int key = Player.GetDailySeed() + 1;
        List<LevelChallengeModel> challenges = new List<LevelChallengeModel>();
        
        foreach(LevelChallengeModel challenge in All)
        {
        	if(!challenge.isDailyChallenge) continue;
        	challenges.Add(challenge);
        }
        
        var r = new System.Random(key);
        var index = r.Next(challenges.Count);
        return challenges[index];
    }

    public LevelModel Level
    {
        get { return LevelModel.FindByProperty("name", level); }
    }
}
