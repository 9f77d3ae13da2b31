/*
 * Describes one player level loaded through BaseModel: the XP threshold for leaving it, its
 * rewards, and links to the neighbouring levels by id.
 */
using UnityEngine;

public class PlayerLevelModel : BaseModel<PlayerLevelModel>
{
    public int id;    
    public int threshold;
    public int skillPointReward;
    public int totalSkillPoints;
    public int gemReward;
    
    public int TotalSkillPoints {
        get { return totalSkillPoints + Player.BonusSkillPoints; }
    }

    public PlayerLevelModel nextLevel { 
        get {
            // A threshold of 0 or less marks the last level, which stops Player.AddXP and LevelUp.
            if (threshold > 0) {
                return Find(id+1);
            } else {
                return null;
            }
        }
    }

    public PlayerLevelModel prevLevel { 
        get {
            if (id > 1) {
                return Find(id-1);
            } else {
                return null;
            }
        }
    }
}
