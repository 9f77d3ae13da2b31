/*
 * Describes one level: its starting values, allowed turrets, boss type and wave data. Heroic and
 * master challenges are looked up through LevelChallengeModel by this level's name and kept once
 * found. The background comes from the sequence number in bands of ten. The wave grid is built
 * from the level id. NAMES fixes a 30-entry order of the forest, plains and mountain levels, which
 * GetIndexFromName uses.
 */
using System.Collections.Generic;

public class LevelModel : BaseModel<LevelModel>
{
    public int id;
    public int sequence;
    public int startingHealth;
    public int startingCash;
    public int experience;
    public string name;
    public string description;
    public string turretsAllowed;
    public BossType bossType;
    
    public static readonly string[] NAMES = {
    	"forest_1", "forest_2", "forest_3", "forest_4", "forest_5", "forest_6", "forest_7", "forest_8", "forest_9", "forest_10",
    	"plains_1", "plains_2", "plains_3", "plains_4", "plains_5", "plains_6", "plains_7", "plains_8", "plains_9", "plains_10", 
    	"mountain_1", "mountain_2", "mountain_3", "mountain_4", "mountain_5", "mountain_6", "mountain_7", "mountain_8", "mountain_9", "mountain_10" };
    
    public string bronson1;
    public string bronson2;
    public string bronson3;
    public string bronson4;
    
    private LevelChallengeModel _heroicChallenge;
    public LevelChallengeModel heroicChallenge
    {
        get
        {
            // A null lookup is not cached, so a level without a heroic challenge repeats the scan
            // on every access.
            if (_heroicChallenge == null)
            {
                _heroicChallenge = LevelChallengeModel.ChallengeFor(name,
                                                                    LevelChallengeModel.Difficulty.heroic);
            }
            return _heroicChallenge;
        }
    }

    private LevelChallengeModel _masterChallenge;
    public LevelChallengeModel masterChallenge
    {
        get
        {
            if (_masterChallenge == null)
            {
                _masterChallenge = LevelChallengeModel.ChallengeFor(name,
                                                                    LevelChallengeModel.Difficulty.master);
            }
            return _masterChallenge;
        }
    }

    public string BackgroundImage
    {
        get
        {
            // A sequence of 1 to 10 gives forest, 11 to 20 gives plains, and anything higher gives
            // mountains. For example, sequence 15 returns "bg_plains".
            if(this.sequence <= 10) return "bg_forest";
            if(this.sequence <= 20) return "bg_plains";
            return "bg_mountains";
        }
    }


    public enum BossType
    {
        nil = 0,
        bear = 1,
        buffalo = 2,
        eagle = 3,
    }

    public int[][,] getWaveSet()
    {
        // Delegates to WaveFrameModel with this level's id.
        return WaveFrameModel.BuildLevel(id);
    }
    
    public int GetIndexFromName()
    {
    	List<string> names = new List<string>(NAMES);
    	// Gives the zero-based position in NAMES, such as 10 for "plains_1", or -1 when the name
    	// is not listed.
    	return names.IndexOf(name);
    }

}
