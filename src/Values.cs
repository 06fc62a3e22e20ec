using System;
using System.Numerics;
using LitJson;
using UnityEngine;

// The game's state, as in a new game, and its tables by player id (index 0 unused).
public static class Values {
	/// <summary>
	/// Read once, when Values is first touched; the tables below do not depend on it.
	/// </summary>
	public static JsonData json = JsonMapper.ToObject(Resources.Load<TextAsset>("data").text);

	public static string lang = "English";
	public static bool sound = true;
	public static bool music = true;
	public static string balance = "1";
	public static string glory = "0";
	public static int globalLevel = 0;
	public static int rubyBalance = 0;
	public static int[] boughtBonuses = new int[0];
	public static string multi = "x1";
	public static float speedRatio = 1f;
	public static float incomeRatio = 1f;
	public static int globalBonusLevel;

	// Seconds of one cycle, income of one level, the level that turns auto-collect on.
	public static float[] speeds = {0f, 0.6f, 3f, 6f, 12f, 24f, 96f, 384f, 1536f, 6144f, 36864f};
	public static string[] incomings = {"0", "1", "60", "540", "4320", "51840", "622080", "7464960", "89579520", "1074954240", "29668737024"};
	public static int[] autocollects = {0, 10, 25, 25, 50, 50, 75, 75, 100, 100, 100};
	public static string[] globalLevelRatio = {"1", "2", "4", "8", "16"};

	// prices[id, n]: the price of the player's n-th level, rising geometrically from its base price,
	// up to past the last milestone (1000), which no game reaches, with room for x100.
	static double[] basePrices = {0, 1, 60, 720, 8640, 103680, 1244160, 14929920, 179159040, 2149908480, 25798901760};
	static double[] priceRates = {0, 1.07, 1.15, 1.14, 1.13, 1.12, 1.11, 1.10, 1.09, 1.08, 1.07};
	/// <summary>
	/// Field initializers run in order of declaration, so basePrices and priceRates must stay above
	/// this line; below it, Prices would read null.
	/// </summary>
	public static string[,] prices = Prices(1100);

	static string[,] Prices(int levels) {
		// Row 0 and column 0 stay null, because ids and levels count from 1.
		string[,] table = new string[basePrices.Length, levels + 1];
		for (int id = 1; id < basePrices.Length; id++) {
			for (int n = 1; n <= levels; n++) {
				// BigInteger drops the fraction. For id 2, level 3 is 60 × 1.15² = 79.35, stored
				// as "79"; level 1 is always the base price.
				table[id, n] = new BigInteger(basePrices[id] * Math.Pow(priceRates[id], n - 1)).ToString();
			}
		}
		return table;
	}
}
