// Stand-in for PlayerPrefsX, the community script for bool and int[] preferences: kept over PlayerPrefs as text.
using System;
using UnityEngine;

public static class PlayerPrefsX {
	public static bool GetBool(string name) => PlayerPrefs.GetInt(name) == 1;
	public static void SetBool(string name, bool value) => PlayerPrefs.SetInt(name, value ? 1 : 0);

	public static int[] GetIntArray(string key) {
		return Array.ConvertAll(PlayerPrefs.GetString(key).Split(',', StringSplitOptions.RemoveEmptyEntries), int.Parse);
	}

	public static void SetIntArray(string key, int[] intArray) => PlayerPrefs.SetString(key, string.Join(",", intArray));
}
