/*
 * Runs an idle game's main loop as a singleton MonoBehaviour. On Awake it finds the tagged player
 * objects, restores settings and saved progress from PlayerPrefs, builds the shop bonus list from
 * Values.json and works out the global and per-player multipliers. It then credits income earned
 * while the app was closed and schedules the repeating tasks. Shared state lives in the static
 * Values class, and money amounts are strings combined through Tools.Inc, Tools.Mult and
 * Tools.Dec. Save writes a UTC Unix timestamp every second, and CalculateOfflineIncome measures
 * time away against that timestamp.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class GameController : MonoBehaviour {
	public PlayerController[] players;
	public BonusController[] bonuses;
	public GameObject[] goBonuses;
	public Sprite[] sprites;
	[Header("Game Objects")]
	public GameObject popupMessagePrefab;
	public GameObject ballPrefab;
	public GameObject bonusPrefab;
	GameObject alertBonus;
	UIController ui;
	/// <summary>
	/// Unix epoch; subtracting it from UtcNow gives the whole-second timestamp stored under the
	/// "time" key.
	/// </summary>
	DateTime epochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
	/// <summary>
	/// Update compares this against the current time each frame, so a gap of 60 seconds or more
	/// between frames counts as time away.
	/// </summary>
	DateTime lastTime = DateTime.Now;
	public static GameController instance = null;
	void Awake() {
		// Keeps the first instance as the shared one and destroys any later duplicate object.
		if (instance == null) {
			instance = this;
		} else if (instance != this) {
			Destroy(gameObject);
		}
		DontDestroyOnLoad(gameObject);

		ui = GameObject.Find("UI").GetComponent<UIController>();

		GameObject[] playersGO = GameObject.FindGameObjectsWithTag("Player");

		players = new PlayerController[playersGO.Length];

		for (int i = 0; i < playersGO.Length; i++) {
			players[i] = playersGO[i].GetComponent<PlayerController>();
		}

		// Order matters here. LoadSettings sets Values.lang, which LoadBonuses uses to build the
		// bonus texts, and LoadBonuses fills the bonuses array that the two bonus calculations
		// scan. RecalculateSpeeds(false) keeps the timers restored by Load. CalculateOfflineIncome
		// runs here, before the first scheduled Save overwrites the stored time.
		LoadSettings();
		Load();
		
		LoadBonuses();
		CalculateGlobalBonus();
		RecalculateBonuses();
		RecalculateSpeeds(false);
		CalculateOfflineIncome();
		ShowTutorial();

		// Calls are made by method name, with the first delay and the repeat interval in seconds;
		// for example, Ball first runs after 30 s and then every 60 s.
		InvokeRepeating("Ball", 30f, 60f);
		InvokeRepeating("RecalculatePrices", 0f, 1f);
		InvokeRepeating("Save", 0f, 1f);
		InvokeRepeating("CheckBonusCount", 0f, 1f);
		InvokeRepeating("ShowBalloon", 40f, 150f);
		InvokeRepeating("LocalNotify", 2f, 60f);
	}

	/// <summary>
	/// Cancels every pending notification and schedules two fresh ones with the localized text.
	/// Because this repeats every minute, only the most recent pair stays pending.
	/// </summary>
	public void LocalNotify() {
		SA.Common.Pattern.Singleton<AndroidNotificationManager>.Instance.CancelAllLocalNotifications();
		AndroidNotificationBuilder notify_1 = new AndroidNotificationBuilder(SA.Common.Util.IdFactory.NextId, "Football Manager Tycoon",  Values.json["Lang"][Values.lang]["code"]["notify"].ToString(), 5400); 
		AndroidNotificationBuilder notify_2 = new AndroidNotificationBuilder(SA.Common.Util.IdFactory.NextId, "Football Manager Tycoon",  Values.json["Lang"][Values.lang]["code"]["notify"].ToString(), 86400);

		SA.Common.Pattern.Singleton<AndroidNotificationManager>.Instance.ScheduleLocalNotification(notify_1);
		SA.Common.Pattern.Singleton<AndroidNotificationManager>.Instance.ScheduleLocalNotification(notify_2);
	}

	/// <summary>
	/// Opens the tutorial only before any global level is gained, and only while the player with id
	/// 1 is still at level 0.
	/// </summary>
	public void ShowTutorial() {
		if (Values.globalLevel > 0) {
			return;
		}

		for (int i = 0; i < players.Length; i++) {
			if (players[i].id == 1 && players[i].level == 0) {
				ui.tutorialDialog.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Creates one bonus item per Shop entry. A player_id of 0 means the bonus applies to all
	/// players. effect_id 1 multiplies income, 2 multiplies speed and 3 adds levels. The sprites
	/// array is indexed by player_id, so it needs an entry for every id the shop uses.
	/// </summary>
	public void LoadBonuses() {
		GameObject bContent = GameObject.Find("BonusContent");
		alertBonus = GameObject.Find("AlertBonus");
		string f_player = string.Empty;
		string f_effect = string.Empty;
		int player = 0;

		//LOAD BONUSES
		for (var i = 0; i < Values.json["Shop"].Count; i++) {
			GameObject bonusItem = Instantiate(bonusPrefab, bContent.transform.position, Quaternion.identity);
			bonusItem.transform.SetParent(bContent.transform, false);
			BonusController bonus = bonusItem.GetComponent<BonusController>();
			bonus.bonusID = Int32.Parse(Values.json["Shop"][i]["id"].ToString());
			bonus.bonusPrice = Values.json["Shop"][i]["price"].ToString();
			bonus.player_id = Int32.Parse(Values.json["Shop"][i]["player_id"].ToString());
			bonus.effect_id = Int32.Parse(Values.json["Shop"][i]["effect_id"].ToString());
			bonus.effect_size = Int32.Parse(Values.json["Shop"][i]["effect_size"].ToString());
			if (bonus.player_id == 0) {
				bonus.bonusName = Values.json["Lang"][Values.lang]["code"]["advert"].ToString() + " x" + bonus.effect_size;
			} else {
				bonus.bonusName = Values.json["Lang"][Values.lang]["code"]["upgrade"].ToString() + " "+bonus.player_id;
			}
			bonus.bonusIcon.sprite = sprites[bonus.player_id];
			for (var j = 0; j < players.Length; j++) {
				if(players[j].id == bonus.player_id){
					player = j;
					break;
				}
			}
			if (bonus.player_id == 0){
				f_player = Values.json["Lang"][Values.lang]["code"]["all"].ToString();
			} else {
				f_player = Values.json["Lang"][Values.lang]["players"]["player" + bonus.player_id].ToString();
			}
			if (bonus.effect_id == 1) {
				f_effect = Values.json["Lang"][Values.lang]["code"]["income"].ToString() + " x" + bonus.effect_size;
			} else if (bonus.effect_id == 2) {
				f_effect = Values.json["Lang"][Values.lang]["code"]["speed"].ToString() + " x" + bonus.effect_size;
			} else if (bonus.effect_id == 3) {
				f_effect = Values.json["Lang"][Values.lang]["code"]["levels"].ToString() + " +" + bonus.effect_size;
			}
			bonus.bonusDetails = f_player + " - " + f_effect;
		}
		// The lookup runs after instantiation so the new items are found. All items are hidden
		// first, and UpdateBonuses then decides which ones to show.
		goBonuses = GameObject.FindGameObjectsWithTag("Bonus");
		bonuses = new BonusController[goBonuses.Length];
		for (int i = 0; i < goBonuses.Length; i++) {
			bonuses[i] = goBonuses[i].GetComponent<BonusController>();
			goBonuses[i].SetActive(false);
		}
        UpdateBonuses();
	}

	/// <summary>
	/// Walks the items in order and shows up to ten that are visible and not yet bought. Once ten
	/// are shown the loop stops, and any later items keep whatever active state they already had.
	/// </summary>
	public void  UpdateBonuses() {
		int count = 0;

		for (int i = 0; i < goBonuses.Length; i++) {
			if (count > 9) {
				break;
			}
			if (bonuses[i].show && Array.IndexOf(Values.boughtBonuses, bonuses[i].bonusID) == -1) {
				count++;
				goBonuses[i].SetActive(true);
			} else {
				goBonuses[i].SetActive(false);
			}
		}
	}

	/// <summary>
	/// A long frame gap, for example after the app resumes, credits offline income. lastTime is
	/// updated every frame, so only the gap since the last frame is measured.
	/// </summary>
	void Update() {
		if ((DateTime.Now - lastTime).TotalSeconds >= 60)
    	{
        	CalculateOfflineIncome();
    	}
        lastTime = DateTime.Now;
		// Set every frame so the screen never dims while the game runs.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    /// <summary>
    /// Marks each unbought, visible bonus as affordable unless Tools.Dec(balance, price) returns
    /// the string "false". The number of affordable bonuses is shown on the alert badge, and the
    /// badge is hidden when that number is zero.
    /// </summary>
    public void CheckBonusCount() {
    	int count = 0;

    	for (int i = 0; i < bonuses.Length; i++) {
    		if (bonuses[i].show && Array.IndexOf(Values.boughtBonuses, bonuses[i].bonusID) == -1) {
    			if (Tools.Dec(Values.balance, bonuses[i].bonusPrice) == "false") {
    				bonuses[i].canBuy = false;
    			} else {
    				bonuses[i].canBuy = true;
    				count++;
    			}
			}
    	}

    	if (count > 0) {
    		alertBonus.transform.Find("Text").GetComponent<Text>().text = count.ToString();
    		alertBonus.SetActive(true);
    	} else {
			alertBonus.SetActive(false);
    	}
    }

    /// <summary>
    /// Returns the lowest level across all players, so it needs at least one player.
    /// </summary>
    public int MinLevel() {
    	int min = players[0].level;

		for (int i = 1; i < players.Length; i++) {
			if (players[i].level < min) {
				min = players[i].level;
			}
		}

		return min;
    }

    /// <summary>
    /// Counts the players whose level is at or above the given value.
    /// </summary>
    public int CountMinLevel(int min) {
    	int count = 0;

		for (int i = 0; i < players.Length; i++) {
			if (players[i].level >= min) {
				count += 1;
			}
		}

		return count;
    }

    /// <summary>
    /// Resets both ratios to 1 so repeated calls never compound. globalBonusLevel becomes the first
    /// threshold in Bonuses[0].level that is strictly above the lowest player level, and each
    /// threshold below it multiplies in its speed and income factors. For example, with thresholds
    /// [25, 50, 100] and a lowest level of 30, globalBonusLevel is 50 and only the factors at index
    /// 0 apply. If every threshold is reached, globalBonusLevel keeps its previous value.
    /// </summary>
    public void CalculateGlobalBonus() {
    	Values.speedRatio = 1;
    	Values.incomeRatio = 1;
    	for (int i = 0; i < Values.json["Bonuses"][0]["level"].Count; i++) {
    		if (MinLevel() < Int32.Parse(Values.json["Bonuses"][0]["level"][i].ToString())) {
    			Values.globalBonusLevel = Int32.Parse(Values.json["Bonuses"][0]["level"][i].ToString());
    			break;
    		}
    	}
    	for (int i = 0; i < Values.json["Bonuses"][0]["level"].Count; i++) {
    		if (Values.globalBonusLevel > Int32.Parse(Values.json["Bonuses"][0]["level"][i].ToString())) {
    			Values.speedRatio *= Int32.Parse(Values.json["Bonuses"][0]["speed"][i].ToString());
    			Values.incomeRatio *= Int32.Parse(Values.json["Bonuses"][0]["income"][i].ToString());
    		}
    	}

		// Bought bonuses with player_id 0 apply to everyone and stack on top of the level-based
		// factors.
		for (int i = 0; i < bonuses.Length; i++) {
			if (Array.IndexOf(Values.boughtBonuses, bonuses[i].bonusID) > -1 && bonuses[i].player_id == 0) {
				if (bonuses[i].effect_id == 1) {
					Values.incomeRatio *= bonuses[i].effect_size;
				}
				if (bonuses[i].effect_id == 2) {
					Values.speedRatio *= bonuses[i].effect_size;
				}
			}
		}
	}

	/// <summary>
	/// Each speed is the base cycle time for the player's id divided by that player's speedRatio.
	/// When changeTimer is true, the time already elapsed in the current cycle is kept. For
	/// example, with an old speed of 10 and a timer of 7, 3 s have elapsed, so a new speed of 5
	/// gives a timer of 2.
	/// </summary>
	public void RecalculateSpeeds(bool changeTimer = true) {
		float lSpeed;

		for (int i = 0; i < players.Length; i++) {
			lSpeed = players[i].speed;

			players[i].CalculateBonuses();
			players[i].speed = Values.speeds[players[i].id] / players[i].speedRatio;
			players[i].sliderVal.maxValue = players[i].speed;

			if (changeTimer) {
				players[i].timer = players[i].speed - (lSpeed - players[i].timer);
			}

			players[i].incoming = players[i].GetIncoming(players[i].level);

			// Cycles shorter than 0.2 s are counted as five per second.
			if (players[i].speed < 0.2f) {
				players[i].incomingPerSec = Tools.Mult(players[i].incoming, "5", true);
			}
		}
	}

	/// <summary>
	/// Returns every player to level 0 and resets the mini slider to the 1 to 25 range, with labels
	/// showing a bonus of 2 at level 25.
	/// </summary>
	public void ResetLevels() {
		for (int i = 0; i < players.Length; i++) {
			players[i].level = 0;
			players[i].timer = 0f;
			players[i].sliderMiniVal.minValue = 1f;
			players[i].sliderMiniVal.value = 1f;
			players[i].sliderMiniVal.maxValue = 25f;
			players[i].bonusClock.SetActive(true);
			players[i].bonusBag.SetActive(false);
			players[i].bonusLevel.text = "25";
			players[i].bonusEffect.text = "2";
			players[i].bonusInfo.SetActive(false);
			players[i].topPlayer.SetActive(false);
		}
		ui.RepaintSliderMini();
	}

	/// <summary>
	/// Rebuilds each player's income and speed multipliers from scratch, using the bought bonuses
	/// whose player_id matches that player's id. Bonuses with effect_id 3 are not counted here.
	/// </summary>
	public void RecalculateBonuses() {
		for (int i = 0; i < players.Length; i++) {
			players[i].incomeBonusRatio = 1f;
			players[i].speedBonusRatio = 1f;
			for (int j = 0; j < bonuses.Length; j++) {
				if (Array.IndexOf(Values.boughtBonuses, bonuses[j].bonusID) > -1 && bonuses[j].player_id == players[i].id) {
					if (bonuses[j].effect_id == 1) {
						players[i].incomeBonusRatio *= bonuses[j].effect_size;
					}
					if (bonuses[j].effect_id == 2) {
						players[i].speedBonusRatio *= bonuses[j].effect_size;
					}
				}
			}
		}
	}

	/// <summary>
	/// Adds incoming divided by speed for every player above level 0, with short cycles capped at
	/// five per second. For example, a speed of 0.5 contributes incoming × 2. As a side effect, it
	/// also rewrites each player's speed and incoming values.
	/// </summary>
	public string FullIncomingPerSec() {
		string totalPerSec = "0";

		for (int i = 0; i < players.Length; i++) {
			if (players[i].level == 0) {
				continue;
			}
			players[i].speed = Values.speeds[players[i].id] / players[i].speedRatio;
			players[i].incoming = players[i].GetIncoming(players[i].level);

			if (players[i].speed < 0.2f) {
				totalPerSec = Tools.Inc(totalPerSec, Tools.Mult(players[i].incoming, "5", true));
			} else {
				// The reciprocal is formatted with many decimals so Tools.Mult receives it as a
				// string without losing precision.
				totalPerSec = Tools.Inc(totalPerSec, Tools.Mult(players[i].incoming, (1f / players[i].speed).ToString("f30"), true));
			}
		}
		return totalPerSec;
	}

	/// <summary>
	/// The presence of the "sound" key decides whether both the sound and music flags are read or
	/// both default to on. Without a saved language, it uses Russian on Russian systems and English
	/// otherwise.
	/// </summary>
	public void LoadSettings() {
		if (PlayerPrefs.HasKey("sound")) {
			Values.sound = PlayerPrefsX.GetBool("sound");
			Values.music = PlayerPrefsX.GetBool("music");
		} else {
			Values.sound = true;
			Values.music = true;
		}
		if (PlayerPrefs.HasKey("lang")) {
			Values.lang = PlayerPrefs.GetString("lang");
		} else {
			if (Application.systemLanguage.ToString() == "Russian") {
				Values.lang = "Russian";
			} else {
				Values.lang = "English";
			}
		}
	}

	/// <summary>
	/// Nothing is restored unless a saved balance exists. Each player's speed is reset to its base
	/// value here and is divided by the ratios later, in RecalculateSpeeds.
	/// </summary>
	public void Load() {
		if (PlayerPrefs.HasKey("balance")) {
			Values.balance = PlayerPrefs.GetString("balance");
			if (PlayerPrefs.HasKey("glory")) {
				Values.glory = PlayerPrefs.GetString("glory");
			}
			if (PlayerPrefs.HasKey("globalLevel")) {
				Values.globalLevel = PlayerPrefs.GetInt("globalLevel");
			}
			if (PlayerPrefs.HasKey("rubyBalance")) {
				Values.rubyBalance = PlayerPrefs.GetInt("rubyBalance");
			}
			if (PlayerPrefs.HasKey("boughtBonuses")) {
				Values.boughtBonuses = PlayerPrefsX.GetIntArray("boughtBonuses");
			}
			if (PlayerPrefs.HasKey("multi")) {
				Values.multi = PlayerPrefs.GetString("multi");
			}
			for (int i = 0; i < players.Length; i++) {
				players[i].level = PlayerPrefs.GetInt("level"+players[i].id);
				players[i].autoCollect = PlayerPrefsX.GetBool("auto"+players[i].id);
				players[i].speed = Values.speeds[players[i].id];
				if (players[i].level > 0) {
				players[i].timer = PlayerPrefs.GetFloat("timer"+players[i].id);
				players[i].sliderVal.maxValue = players[i].speed;
				players[i].topPlayer.SetActive(true);
				int el;
				int next = 0;
				// Finds the index of the first level threshold above the player's level. The mini
				// slider then spans from the previous threshold, or 0, up to that threshold. For
				// example, with thresholds [25, 50, 100] and level 30, next is 1 and the slider
				// runs from 25 to 50 with a value of 30.
				el = Int32.Parse(Values.json["Bonuses"][players[i].id]["level"][next].ToString());
				while (players[i].level >= el) {
					next += 1;
					el = Int32.Parse(Values.json["Bonuses"][players[i].id]["level"][next].ToString());
				}
				if(next == 0){
					players[i].sliderMiniVal.minValue = 0f;
					players[i].sliderMiniVal.maxValue = Int32.Parse(Values.json["Bonuses"][players[i].id]["level"][next].ToString());
				} else {
					players[i].sliderMiniVal.minValue = Int32.Parse(Values.json["Bonuses"][players[i].id]["level"][next-1].ToString());
					players[i].sliderMiniVal.maxValue = Int32.Parse(Values.json["Bonuses"][players[i].id]["level"][next].ToString());
				}
				players[i].sliderMiniVal.value = players[i].level;
				CalculateGlobalBonus();
				players[i].CalculateBonuses();
			}}
		}
	}

	/// <summary>
	/// offtime is the number of seconds since the last Save, and nothing happens for one second or
	/// less. Only players with autoCollect who are above level 0 earn income. Players without it
	/// who have cycles of at least 1 s just have their timers wound down.
	/// </summary>
	public void CalculateOfflineIncome() {
		if (PlayerPrefs.HasKey("time")) {
			int time = (int) (DateTime.UtcNow - epochStart).TotalSeconds;

			int offtime = time - PlayerPrefs.GetInt("time");

			if (offtime > 1) {
				string totalInc = "0";

				for (int i = 0; i < players.Length; i++) {
					string inc = "0";

					if (players[i].autoCollect && players[i].level > 0) {
						if (players[i].speed >= 1f) {
							// speed and timer are truncated to ints before use. For example, with
							// a speed of 10, a timer of 4 and an offtime of 25, the sum is 31, so
							// counter is 3 and rest is 1, which sets the timer to 9.
							int counter = Mathf.FloorToInt(((int) players[i].speed - (int) players[i].timer + offtime) / players[i].speed);
							int rest = Mathf.FloorToInt(((int) players[i].speed - (int) players[i].timer + offtime) % players[i].speed);
							if (rest <= 0) {
								players[i].timer -= offtime;
							} else {
								players[i].timer = players[i].speed - rest;
							}
							if (counter > 0) {
								inc = Tools.Mult(players[i].GetIncoming(players[i].level), counter.ToString(), true);
							}
						} else if (players[i].speed >= 0.2f) {
							// Cycles between 0.2 and 1 s are paid fractionally as offtime divided
							// by speed, rounded to two decimals.
							float cycles = 1f/players[i].speed*offtime;
							inc = Tools.Mult(players[i].GetIncoming(players[i].level), cycles.ToString("f2"), true);
						} else {
							float cycles = 5 * offtime;
							inc = Tools.Mult(players[i].GetIncoming(players[i].level), cycles.ToString("f2"), true);
						}
					} else if (players[i].speed >= 1f) {
						players[i].timer -= offtime;
					}
					if (inc != "0") {
						totalInc = Tools.Inc(totalInc, inc);
					}
				}
				// The same total is added to both balance and glory, and then the away time is
				// spelled out. For example, an offtime of 90061 becomes 1 day, 1 hour, 1 minute
				// and 1 second, and any zero parts are left out.
				if (totalInc != "0"){
					ui.HideDialogs();
					Values.balance = Tools.Inc(Values.balance, totalInc);
					Values.glory = Tools.Inc(Values.glory, totalInc);
					string timeString = string.Empty;
					int days = Mathf.FloorToInt(offtime / 86400); 
					int hours = Mathf.FloorToInt((offtime - days * 86400) / 3600); 
					int minutes = Mathf.FloorToInt((offtime - (days * 86400) - (hours * 3600)) / 60);
					int seconds = Mathf.FloorToInt(offtime % 60);
					if (days != 0) {
						timeString = timeString+days.ToString()+Values.json["Lang"][Values.lang]["ui"]["days"].ToString()+ " ";
					}
					if (hours != 0) {
						timeString = timeString+hours.ToString()+Values.json["Lang"][Values.lang]["ui"]["hours"].ToString()+" ";
					}
					if (minutes != 0) {
						timeString = timeString+minutes.ToString()+Values.json["Lang"][Values.lang]["ui"]["min"].ToString()+" ";
					}
					if (seconds != 0) {
						timeString = timeString+seconds.ToString()+Values.json["Lang"][Values.lang]["ui"]["sec"].ToString()+" ";
					}
					ui.ShowOfflineDialog(timeString, totalInc);
				}
			}
		}
    }

	/// <summary>
	/// Runs every second and writes the current UTC Unix seconds alongside the progress, so the
	/// next offline calculation starts from this moment.
	/// </summary>
	public void Save() {
		PlayerPrefs.SetString("balance", Values.balance);
		PlayerPrefs.SetString("glory", Values.glory);
		PlayerPrefs.SetInt("globalLevel", Values.globalLevel);
		PlayerPrefs.SetInt("rubyBalance", Values.rubyBalance);
		PlayerPrefsX.SetIntArray("boughtBonuses", Values.boughtBonuses);
		PlayerPrefsX.SetBool("sound", Values.sound);
		PlayerPrefsX.SetBool("music", Values.music);
		PlayerPrefs.SetString("lang", Values.lang);
		PlayerPrefs.SetString("multi", Values.multi);
		int time = (int) (DateTime.UtcNow - epochStart).TotalSeconds;
		PlayerPrefs.SetInt("time", time);
		for (int i = 0; i < players.Length; i++) {
			PlayerPrefs.SetInt("level"+players[i].id, players[i].level);
			PlayerPrefsX.SetBool("auto"+players[i].id, players[i].autoCollect);
			PlayerPrefs.SetFloat("timer"+players[i].id, players[i].timer);
		}
	}

	/// <summary>
	/// Asks every player to refresh its price; this runs once per second.
	/// </summary>
	public void RecalculatePrices() {
		for (int i = 0; i < players.Length; i++) {
			players[i].RecalculatePrice();
		}
	}

	public void ShowMessage(string title, string text, int img = 0) {
        StartCoroutine(ShowPopupMessage(title, text, img));
    }

	/// <summary>
	/// Destroys any existing popup first so only one is visible at a time. The new popup removes
	/// itself after 2.5 s, and img selects its picture from sprites.
	/// </summary>
	IEnumerator ShowPopupMessage(string title, string text, int img) {
		GameObject[] popups = GameObject.FindGameObjectsWithTag("PopupMessage");
        foreach (GameObject popup in popups) {
			Destroy(popup);
		}
		GameObject popupPos = GameObject.Find("PopupPos");
		GameObject popUp = Instantiate(popupMessagePrefab, popupPos.transform.position, Quaternion.identity);
		popUp.transform.Find("Title").GetComponent<Text>().text = title;
		popUp.transform.Find("Text").GetComponent<Text>().text = text;
		popUp.transform.Find("Image").GetComponent<Image>().sprite = sprites[img];
		popUp.transform.SetParent(popupPos.transform, false);
		Destroy(popUp, 2.5f);
        yield return null;
    }

    /// <summary>
    /// Does nothing while the player with id 1 is at level 0. Once that player has a level, at
    /// least one candidate exists, so the random pick loop ends on a player above level 0.
    /// </summary>
    public void ShowBalloon() {
		for (int i = 0; i < players.Length; i++) {
			if (players[i].id == 1 && players[i].level == 0) {
				return;
			}
		}
    	int random;
    	do {
    		random = UnityEngine.Random.Range(0, players.Length);
    	} while (players[random].level == 0);
    	StartCoroutine(ShowBalloonMessage(i: random));
    }

	/// <summary>
	/// While no global level has been gained and the player is below its autocollect level, message
	/// 0 is shown. Otherwise one of messages 1 to 3 is picked, because the upper bound of
	/// Random.Range is exclusive for ints. The balloon hides after 7 s.
	/// </summary>
	IEnumerator ShowBalloonMessage(int i) {
		players[i].balloon.SetActive(true);
		if (Values.globalLevel == 0 && players[i].level < Values.autocollects[players[i].id]) {
			players[i].balloonText.text = Values.json["Lang"][Values.lang]["code"]["messages"][players[i].id][0].ToString();
		} else {
			players[i].balloonText.text = Values.json["Lang"][Values.lang]["code"]["messages"][players[i].id][UnityEngine.Random.Range(1,4)].ToString();
		}
		yield return new WaitForSeconds(7f);
		players[i].balloon.SetActive(false);
		yield return null;
    }

	/// <summary>
	/// No ball appears while the balance string is exactly "0" or "1".
	/// </summary>
	void Ball() {
		if (Values.balance == "1" || Values.balance == "0") {
			return;
		}
    	StartCoroutine(ShowBall());
    }

	/// <summary>
	/// Places a ball at the BallPos anchor and removes it after 14 s.
	/// </summary>
	IEnumerator ShowBall() {
		GameObject ballPos = GameObject.Find("UI/TopPlayers/BallPos");
		GameObject ball = Instantiate(ballPrefab, ballPos.transform.position, Quaternion.identity);
		ball.transform.SetParent(ballPos.transform, false);
		Destroy(ball, 14f);
        yield return null;
    }
}
