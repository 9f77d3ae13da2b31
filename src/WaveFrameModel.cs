/*
 * Holds one spawn frame of a wave, a creep type for each of five lanes keyed by level and wave,
 * and turns a level's stored frames into integer grids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class WaveFrameModel : BaseModel<WaveFrameModel>
{
	public enum CreepType
	{
		nil = 0,
		mouse = 13,
		rabbit = 14,
		fox = 15,
		porcupine = 16,
		raccoon = 17,
		wolf = 18,
		hawk = 19,
		bighorn = 20,
		bobcat = 21,
		prairiedog = 22,
		badger = 23,
		skunk = 24,
		black_bear = 25,
		swat_mouse = 26,
		boss = 0
	}
	
	public int id;
	public int levelId;
	public int waveId;
	public CreepType lane1;
	public CreepType lane2;
	public CreepType lane3;
	public CreepType lane4;
	public CreepType lane5;

	/// <summary>
	/// Groups the level's frames by waveId and returns one [lane, frame] grid per wave in ascending
	/// waveId order, so waves 3 and 7 become indices 0 and 1; frames keep the order the lookup
	/// returned.
	/// </summary>
	public static int[][,] BuildLevel(int level)
	{
		var origFrames = FindAllByProperty("levelId", level).GroupBy(x => x.waveId).ToDictionary(y => y.Key, z => z.ToList());

		int[][,] lvl = new int[origFrames.Count][,];

		int wave = 0;
		List<int> waves = origFrames.Keys.ToList();

		waves.Sort();
		foreach (var key in waves)
		{
			lvl[wave] = new int[5,origFrames[key].Count];
			
			//for each creep, move it into 2D array
			for (int creepPos = 0; creepPos < origFrames[key].Count ; creepPos++)
			{
				lvl[wave][0,creepPos] = (int)origFrames[key][creepPos].lane1;
				lvl[wave][1,creepPos] = (int)origFrames[key][creepPos].lane2;
				lvl[wave][2,creepPos] = (int)origFrames[key][creepPos].lane3;
				lvl[wave][3,creepPos] = (int)origFrames[key][creepPos].lane4;
				lvl[wave][4,creepPos] = (int)origFrames[key][creepPos].lane5;
			}
			wave++;
		}

		return lvl;
	}
	/// <summary>
	/// Lane values in lane order, matching one column of a BuildLevel grid.
	/// </summary>
	public int[] ToRawFrame()
	{
		return new int[]{
				 (int)lane1,
		 		 (int)lane2,
				 (int)lane3,
				 (int)lane4,
				 (int)lane5};
	}
}
