/*
 * Unlocks when every wave of a level is started early, in order. CurrentCount holds the last wave
 * started early and is reset when a level starts or ends.
 */
using UnityEngine;
using static Wave;

[System.Serializable]
public class DTDAchievement_Early : DAAchievementWithCount
{
	public override void Init()
	{
		WaveMaker.OnLevelStartedEarly += Update;
		LevelScreen.OnLevelStarted += LevelStarted;
		LevelScreen.OnLevelEnded += LevelCompleted;
	}
	
	protected override void Terminate()
	{
		WaveMaker.OnLevelStartedEarly -= Update;
		LevelScreen.OnLevelStarted -= LevelStarted;
		LevelScreen.OnLevelEnded -= LevelCompleted;
	}
	
	void Update(int currentWave, int totalWaves)
	{
		// Only the next wave advances the count. For example, with CurrentCount 2, an early start
		// of wave 4 is ignored, so missing wave 3 rules out the unlock for that level.
		if(currentWave == CurrentCount + 1)
		{
			CurrentCount = currentWave;
		}
		else
		{
			return;
		}

		if(CurrentCount == totalWaves)
		{
			Update(true);
		}
	}

	void LevelStarted()
	{
		CurrentCount = 0;
	}

	void LevelCompleted()
	{
		CurrentCount = 0;
	}
}
