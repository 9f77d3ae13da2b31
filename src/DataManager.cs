using UnityEngine;

/**
 * Key/value store for the player's data. It keeps its values in PlayerPrefs under the
 * same keys, so values written here can be read or deleted through PlayerPrefs and the
 * other way round.
 */
public static class DataManager {

	public static string GetString(string key)
	{
		return PlayerPrefs.GetString(key);
	}

	public static string GetString(string key, string defaultValue)
	{
		return PlayerPrefs.GetString(key, defaultValue);
	}

	public static void SetString(string key, string value)
	{
		PlayerPrefs.SetString(key, value);
	}

	public static int GetInt(string key)
	{
		return PlayerPrefs.GetInt(key);
	}

	public static void SetInt(string key, int value)
	{
		PlayerPrefs.SetInt(key, value);
	}
}
