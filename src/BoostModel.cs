/*
 * Keeps the three equipped boost slots in a static array and persists them per player through
 * DataManager as a comma-separated id string, such as "4,0,7", where "0" marks an empty slot.
 * LoadBoosts rebuilds the array from that string, and every change made through EquipBoost or
 * Clear is written straight back by SaveBoosts. ConsumeAndCache writes an empty set to storage
 * while keeping the equipped boosts in memory, and RegurgitateCachedBoosts later writes those
 * in-memory boosts back. CombinedModifier and RandomBoostId only read the slots and the model
 * table.
 */
using UnityEngine;

using System.Collections.Generic;

public class BoostModel : BaseModel<BoostModel>
{
    public const bool ACTIVE_BOOSTS_ENABLED = false;
	
    public enum Quality { silver, gold };
    public enum BoostType { passive, drag, all };

    public int id;
    public string name;
    public string displayName;
    public float tweakValue;
    public float cooldown;
    public string description1;
    public string description2;
    public string upgradeDescription;

    public Quality quality;
    public BoostType boostType;

    /// <summary>
    /// Fixed at three entries; the load, save and sum loops all assume exactly three slots.
    /// </summary>
    public static BoostModel[] slots = new BoostModel[3];

    public const string EQUIPPED_BOOSTS_KEY = "EQUIPPED_BOOSTS_KEY";

    public string DisplayName { get { return "slot_" + name; } }

    public static void LoadBoosts()
    {
        string boostList = DataManager.GetString(EQUIPPED_BOOSTS_KEY + Player.instance.GetPlayerIndex());

        // Nothing stored for this player yet: start with three empty slots.
        if (boostList == null || boostList == string.Empty)
        {
            slots = new BoostModel[3];
            return;
        }

        string[] boostIds = boostList.Split(',');
        // Only a string with exactly three ids is applied; otherwise the current slots are left as
        // they were.
        if (boostIds.Length == 3)
        {
            for (int i = 0; i < 3; i++)
            {
                BoostModel b;
                // Throws if a stored id is not an integer; the "0" written for an empty slot is
                // passed to Find like any other id.
                int boostId = int.Parse(boostIds[i]);
                b = BoostModel.Find(boostId);
                slots[i] = b;
            }
        }
        else
        {
            Debug.Log("YOU DIDNT HAVE ALL YOUR BOOSTS!");
        }
    }

    public static void SaveBoosts()
    {
        string[] s = new string[3];
        for (int i = 0; i < 3; i++)
        {
            if (slots[i] == null)
            {
                s[i] = "0";
            }
            else
            {
                s[i] = slots[i].id.ToString();
            }
        }

        DataManager.SetString(EQUIPPED_BOOSTS_KEY + Player.instance.GetPlayerIndex(), string.Join(",", s));
    }

    public static void EquipBoost(BoostModel boost, int slot)
    {      
        slots[slot] = boost;
        SaveBoosts();
    }

    // used to get combined oil per second bonus of all plasma boosters
    public static float CombinedModifier(string base_name)
    {
        // For example, two equipped boosts whose names start with base_name, with tweakValue 0.1
        // and 0.2, give 0.3.
        float count = 0;
        for (int i = 0; i < 3; i++)
        {
            // if this slot has an equipped booster
            // and if it is the same prefix as base_name(like 'plasma_booster' or something)
            if(slots[i] != null && slots[i].name.IndexOf(base_name) == 0)
            {
                count += slots[i].tweakValue;
            }
        }

        return count;
    }

    public static void Clear()
    {
        slots = new BoostModel[3];
        SaveBoosts();
    }

    public static void ConsumeAndCache()
    {
        // Storage gets three empty slots, but the in-memory slots keep the equipped boosts so
        // RegurgitateCachedBoosts can save them again.
        BoostModel[] cached = slots;
        slots = new BoostModel[3];
        SaveBoosts();
        slots = cached;
    }

    public static void RegurgitateCachedBoosts()
    {
        SaveBoosts();
    }
	
	public static int RandomBoostId()
	{
		List<int> boostIds = new List<int>();
		// Collects only silver, passive boosts, so gold, drag and all types are never picked.
		foreach(BoostModel b in All)
		{
			if(b.quality == Quality.gold)
			{continue;}
			
			if(b.boostType != BoostType.passive)
			{continue;}
				
			boostIds.Add(b.id);
		}
		
		return RXRandom.AnyItem(boostIds);
	}
}
