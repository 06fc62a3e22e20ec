/*
 * Runs one income-producing unit of an idle game: buying levels spends the shared balance, a
 * countdown produces income once per cycle, and bonus thresholds from the JSON table multiply the
 * unit's speed and income. Start reads the name, base speed and price and sets up the bonus badge.
 * Update then drives the countdown each frame and, when it ends, either collects at once or shows
 * a coin and waits for CollectIncoming. BuyLevel spends the price, raises the level, runs
 * CheckBonuses and asks GameController to refresh prices and global bonuses. All money values are
 * strings handled by Tools, and a Tools.Dec result of "false" is treated as "cannot afford".
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerController : MonoBehaviour {

	[HeaderAttribute ("Настройки игрока")]
	public int           id;
	public string        playerName;
	public string        detailsText;
	public int           level;
	public bool          autoCollect;

	[HeaderAttribute ("Game Objects")]
	public AudioClip     cashRegisterClip;
	public GameObject    player;
	public GameObject    details;
	public Button        button;
	public GameObject    slider;
	public Slider        sliderVal;
	public Text          sliderText;
	public Text          sliderTimeText;
	public GameObject    sliderAnimated;
	public GameObject    sliderMini;
	public Slider        sliderMiniVal;
	public Text          sliderMiniText;

	public GameObject    buttonTopIcon;
	public Text          buttonTopText;
	public Text          buttonBottomText;

	public GameObject    topPlayer;
	public Animator      topPlayerAnim;
	public GameObject    topCoin;
	public GameObject    topCoinPos;

	public GameObject    popupPrefab;
	public GameObject    popupMiniPrefab;
	
	public GameObject    bonusInfo;
	public GameObject    bonusClock;
	public GameObject    bonusBag;
	public Text          bonusLevel;
	public Text          bonusEffect;

	public GameObject    balloon;
	public Text          balloonText;

	public float         timer;
	public float         speedRatio = 1f;
	public float         incomeRatio = 1f;
	public float         speedBonusRatio = 1f;
	public float         incomeBonusRatio = 1f;

	public string        incoming;
	public string        incomingPerSec;

	/// <summary>
	/// Holds Tools.Dec(balance, price) from the last price check; "false" disables the button and
	/// blocks BuyLevel.
	/// </summary>
	private string       cost = "0";
	private string       price;

	public float         speed;
	/// <summary>
	/// Levels added per purchase; RecalculatePrice sets it from Values.multi.
	/// </summary>
	private int          amount;
	/// <summary>
	/// Level before the last purchase, so the auto-collect unlock fires only on the purchase that
	/// crosses its threshold.
	/// </summary>
	private int          prevLevel;
	/// <summary>
	/// Set when a cycle ended without auto-collect; the income then waits until CollectIncoming
	/// runs.
	/// </summary>
	private bool         delayedIncome;

	private Color        normalColor        = new Color32(255, 255, 255, 255);
	private Color        normalColorHover   = new Color32(245, 245, 245, 255);
	private Color        newColor           = new Color32(206, 255, 149, 255);
	private Color        newColorHover      = new Color32(186, 230, 135, 255);

	private GameController gameController;

	// Start is called before the first frame update
	void Start() {

		gameController = GameObject.FindGameObjectWithTag("Game").GetComponent<GameController>();

		AudioListener.volume = 0.2f;
		playerName = Values.json["Lang"][Values.lang]["players"]["player" + id].ToString();
		player.GetComponent<Text>().text = id + ". " + playerName;
		details.GetComponent<Text>().text = detailsText;

		// Sums the price of the next single level, e.g. prices[id,1] at level 0.
		price = GetPriceOfLevels(1);

		// Cycle length in seconds; the timer counts down from it, and CalculateBonuses later
		// divides it by speedRatio.
		speed  = Values.speeds[id];
		amount = 1;

		if (bonusInfo != null) {
			if (level == 0) bonusInfo.SetActive(false);
			bonusClock  = bonusInfo.transform.Find("BonusClock").gameObject;
			bonusBag    = bonusInfo.transform.Find("BonusBag").gameObject;
			bonusLevel  = bonusInfo.transform.Find("BonusLevel").GetComponent<Text>();
			bonusEffect = bonusInfo.transform.Find("BonusEffect").GetComponent<Text>();
			bonusBag.SetActive(false);
		}

		InitBonuses();
		incoming = GetIncoming(level);
		sliderText.text = Tools.Abbr(incoming);
		buttonBottomText.text = Tools.Abbr(price);

		// Fast units restart every 0.2 s, so five payouts a second: an incoming of 40 per tick
		// shows as 200 per second.
		if (speed < 0.2f) {
			incomingPerSec = Tools.Mult(incoming, "5");
		}
	}

	/// <summary>
	/// Multiplies level by the base income, then by the global level ratio, then by incomeRatio
	/// rounded to a whole number when above 1. Below 0.2 s it multiplies by 0.2/speed, so each 0.2
	/// s payout covers several cycles. Example: level 3, base 50, global ratio 2, incomeRatio 4
	/// gives 1200. A speed of 0.05 adds a factor of 4.00.
	/// </summary>
	public string GetIncoming(int lvl) {
		string incoming = Tools.Mult(lvl.ToString(), Values.incomings[id]);
		incoming = Tools.Mult(incoming, Values.globalLevelRatio[Values.globalLevel]);
		if (incomeRatio > 1) incoming = Tools.Mult(incoming, incomeRatio.ToString("f0"));
		if (speed < 0.2f) {
			float factor = 0.2f / speed;
			incoming = Tools.Mult(incoming, factor.ToString("f2"));
		}
		return incoming;
	}

	/// <summary>
	/// Finds index i of the first level threshold above the current level; entries 0..i-1 are the
	/// bonuses already reached. Example: thresholds 10, 25, 50 at level 30 give i = 2 and a mini
	/// slider maximum of 50. The table must hold a threshold above every reachable level, or the
	/// search runs past its end.
	/// </summary>
	public int CalculateBonuses() {
		int b_level;
		int b_speed;
		int b_income;

		int i = 0;

		b_level = int.Parse(Values.json["Bonuses"][id]["level"][i].ToString());

		while (level >= b_level) {
			i++;
			b_level = int.Parse(Values.json["Bonuses"][id]["level"][i].ToString());
		}

		sliderMiniVal.maxValue = int.Parse(Values.json["Bonuses"][id]["level"][i].ToString());
		sliderMiniVal.value = level;

		// Multiplies only the reached speed entries greater than 1, then applies this unit's extra
		// ratio and the global Values.speedRatio. Entries 2 and 1 give 2.
		int sq = 1;
		for (int j = 0; j < i; j++) {
			b_speed = int.Parse(Values.json["Bonuses"][id]["speed"][j].ToString());
			if (b_speed > 1) sq *= b_speed;
		}
		speedRatio  = sq;
		speedRatio *= speedBonusRatio;
		speedRatio *= Values.speedRatio;

		int iq = 1;
		for (int j = 0; j < i; j++) {
			b_income = int.Parse(Values.json["Bonuses"][id]["income"][j].ToString());
			if (b_income > 1) iq *= b_income;
		}
		incomeRatio  = iq;
		incomeRatio *= incomeBonusRatio;
		incomeRatio *= Values.incomeRatio;

		// A shorter cycle: a base of 10 s with speedRatio 4 gives 2.5 s.
		speed = Values.speeds[id] / speedRatio;
		sliderVal.maxValue = speed;

		return i;
	}

	/// <summary>
	/// Shows the upcoming bonus, at index i, on the badge: a clock for a speed multiplier, a bag
	/// for income. If both entries are "1", the icons keep their last state. The label shows the
	/// threshold level.
	/// </summary>
	public int InitBonuses() {
		int i = CalculateBonuses();

		if (Values.json["Bonuses"][id]["speed"][i].ToString() != "1") {
			bonusClock.SetActive(true);
			bonusBag.SetActive(false);
			bonusEffect.text = "x" + Values.json["Bonuses"][id]["speed"][i].ToString();
		} else if (Values.json["Bonuses"][id]["income"][i].ToString() != "1") {
			bonusClock.SetActive(false);
			bonusBag.SetActive(true);
			bonusEffect.text = "x" + Values.json["Bonuses"][id]["income"][i].ToString();
		}

		bonusLevel.text = sliderMiniVal.maxValue.ToString();

		return i;
	}

	public void CheckBonuses() {
		 
		float prev_speed = speed;
		bonusInfo.SetActive(true);

		// Threshold reached. The mini slider's minimum moves up to it, so the bar measures
		// progress to the next one. The messages use i - 1, the bonus just earned.
		if (level >= sliderMiniVal.maxValue) {
			sliderMiniVal.minValue = sliderMiniVal.maxValue;

			int i = InitBonuses();

			if (Values.json["Bonuses"][id]["speed"][i - 1].ToString() != "1") {
				gameController.ShowMessage(Values.json["Lang"][Values.lang]["code"]["level"].ToString() + " " + Values.json["Bonuses"][id]["level"][i - 1].ToString(), playerName + " - " + Values.json["Lang"][Values.lang]["code"]["speed"].ToString() + " x" + Values.json["Bonuses"][id]["speed"][i - 1].ToString(), id);
			} else if (Values.json["Bonuses"][id]["income"][i - 1].ToString() != "1") {
				gameController.ShowMessage(Values.json["Lang"][Values.lang]["code"]["level"].ToString() + " " + Values.json["Bonuses"][id]["level"][i - 1].ToString(), playerName + " - " + Values.json["Lang"][Values.lang]["code"]["income"].ToString() + " x" + Values.json["Bonuses"][id]["income"][i - 1].ToString(), id);
			}

			// Keeps the time already elapsed in the cycle. Example: previous speed 10 and timer 4
			// means 6 s elapsed; with a new speed of 5 the timer becomes -1, so the next Update
			// finishes the cycle.
			timer = speed - (prev_speed - timer);
			sliderVal.maxValue = speed;

		}

		// Fires only when this purchase crosses the auto-collect level; the flag check stops a
		// repeat.
		if (level >= Values.autocollects[id] && prevLevel < Values.autocollects[id]) {
			if (autoCollect == false) {
				autoCollect = true;
				gameController.ShowMessage(Values.json["Lang"][Values.lang]["code"]["level"].ToString() + " " + Values.autocollects[id].ToString(), playerName + " - " + Values.json["Lang"][Values.lang]["code"]["autocollect"].ToString() + "!", id);
			}
		}

		// The Bonuses[0] row is a shared bonus for all units, keyed by GameController.MinLevel().
		// The loop announces the entry before the first threshold above that level, then
		// GameController recomputes global bonuses and speeds.
		if (gameController.MinLevel() >= Values.globalBonusLevel) {
			
			for (int i = 0; i < Values.json["Bonuses"][0]["level"].Count; i++) {
				if (gameController.MinLevel() < int.Parse(Values.json["Bonuses"][0]["level"][i].ToString())) {

					if (Values.json["Bonuses"][0]["speed"][i - 1].ToString() != "1") {
						gameController.ShowMessage(Values.json["Lang"][Values.lang]["code"]["level"].ToString() + " " + Values.globalBonusLevel, Values.json["Lang"][Values.lang]["code"]["all"].ToString() + " - " + Values.json["Lang"][Values.lang]["code"]["speed"].ToString() + " x" + Values.json["Bonuses"][0]["speed"][i - 1].ToString(), 0);
					} else if (Values.json["Bonuses"][0]["income"][i - 1].ToString() != "1") {
						gameController.ShowMessage(Values.json["Lang"][Values.lang]["code"]["level"].ToString() + " " + Values.globalBonusLevel, Values.json["Lang"][Values.lang]["code"]["all"].ToString() + " - " + Values.json["Lang"][Values.lang]["code"]["income"].ToString() + " x" + Values.json["Bonuses"][0]["income"][i - 1].ToString(), 0);
					}

					break;
				}
			}

			gameController.CalculateGlobalBonus();
			gameController.RecalculateSpeeds(true);
		}

		GameObject.Find("UI").GetComponent<UIController>().RepaintSliderMini();
	}

	/// <summary>
	/// Uses the price, amount and cost from the last RecalculatePrice.
	/// </summary>
	public void BuyLevel() {
		if (cost != "false") {
			if (Values.sound) AudioSource.PlayClipAtPoint(cashRegisterClip, Camera.main.transform.position);
			prevLevel = level;
			Values.balance = Tools.Dec(Values.balance, price);
			level += amount;
			sliderMiniVal.value = level;

			// The first hire starts a full cycle from an empty slider.
			if (timer <= 0 && level == 1) {
				timer = speed;
				sliderVal.maxValue = speed;
				sliderVal.value = 0;
				sliderTimeText.text = "00:00:00";
			}

			CheckBonuses();

			// Recomputed after CheckBonuses so that it uses the updated incomeRatio and speed.
			incoming = GetIncoming(level);

			if (speed < 0.2f) {
				incomingPerSec = Tools.Mult(incoming, "5");
			}

			// A pending payout is paid at once when auto-collect has just unlocked, at the new
			// level's income.
			if (delayedIncome && autoCollect) CollectIncoming();

			if (level > 0) {
				topPlayer.SetActive(true);
			}

			gameController.RecalculatePrices();
			gameController.CalculateGlobalBonus();
			gameController.CheckBonusCount();

			// Writes stored preferences to disk after each purchase.
			PlayerPrefs.Save();

			GameObject.Find("UI").GetComponent<UIController>().ReloadRewinds();
		}
	}

	public void RecalculatePrice() {
		// An unhired unit is always priced as a single hire, whatever multiplier is chosen.
		if (level == 0) {
			amount = 1;
			price = Values.prices[id, 1];
			buttonBottomText.text = Tools.Abbr(price);
			cost = Tools.Dec(Values.balance, price);
			button.interactable = cost != "false";
			return;
		}

		if (Values.multi == "x1") {
			amount = 1;
		} else if (Values.multi == "x10") {
			amount = 10;
		} else if (Values.multi == "x100") {
			amount = 100;
		} else if (Values.multi == "MAX") {
			price = "0";
			for (int i = 1; i <= 10000; i++) {
				price = Tools.Inc(price, Values.prices[id, level + i]);
				amount = i;
				if (Tools.Dec(Values.balance, price) == "false") {
					if (i == 1) {
						amount = 1;
						break;
					}
					amount = i - 1;
					price = Tools.Dec(price, Values.prices[id, level + i]);
					break;
				}
			}
		}

		if (Values.multi != "MAX") price = GetPriceOfLevels(amount);

		buttonBottomText.text = Tools.Abbr(price);
		cost = Tools.Dec(Values.balance, price);
		button.interactable = cost != "false";
	}

	/// <summary>
	/// Sums prices for levels level+1 through level+count; level 5 with count 10 covers levels 6 to
	/// 15.
	/// </summary>
	private string GetPriceOfLevels(int count) {
		string result = "0";
		for (int i = 1; i <= count; i++) {
			result = Tools.Inc(result, Values.prices[id, level + i]);
		}
		return result;
	}

	public void CollectIncoming() {

		// Fast units restart at 0.2 s rather than their true speed; GetIncoming's 0.2/speed factor
		// makes up the difference.
		if (speed >= 0.2f) { 
			timer = speed;
			sliderVal.maxValue = speed;
			sliderVal.value = 0f;
		} else {
			timer = 0.2f;
		}

		Income();

		topPlayerAnim.enabled = true;
		topCoin.SetActive(false);
		
		// A collection after waiting plays a sound, refreshes prices and shows a 2 s popup at the
		// coin. An automatic one shows a 0.4 s mini popup 80 units below the unit icon.
		if (delayedIncome) {
			if (Values.sound) AudioSource.PlayClipAtPoint(cashRegisterClip, Camera.main.transform.position);
			gameController.RecalculatePrices();

			GameObject popUp = Instantiate(popupPrefab, topCoinPos.transform.position, Quaternion.identity);
			popUp.transform.Find("PopupIncoming").GetComponent<Text>().text = Tools.Abbr(incoming);
			popUp.transform.SetParent(topCoinPos.transform, false);
			Destroy(popUp, 2.0f);

		} else {
			GameObject popUp;
			Vector3 position = new Vector3(topPlayer.transform.position.x, topPlayer.transform.position.y - 80f, 1f);
			popUp = Instantiate(popupMiniPrefab, position, Quaternion.identity);
			popUp.transform.Find("PopupIncome/income-mini").GetComponent<Text>().text = Tools.Abbr(incoming);
			popUp.transform.SetParent(topPlayer.transform, false);
			Destroy(popUp, 0.4f);
		}

		delayedIncome = false;
	}

	// Update is called once per frame
	void Update() {

		// Fast units show income per second with an animated bar in place of the per-cycle amount.
		if (speed >= 0.2f) {
			sliderAnimated.SetActive(false);
			sliderText.text = Tools.Abbr(incoming);
		} else {
			sliderAnimated.SetActive(true);
			sliderText.text = Tools.Abbr(incomingPerSec) + " / " + Values.json["Lang"][Values.lang]["ui"]["sec"].ToString();
		}

		if (level == 0) {
			slider.SetActive(false);
			sliderMini.SetActive(false);
			details.SetActive(true);
			buttonTopIcon.SetActive(false);
			
			var colors = button.colors;
			colors.normalColor = newColor;
			colors.highlightedColor = newColorHover;
			button.colors = colors;

			buttonTopText.text = Values.json["Lang"][Values.lang]["ui"]["hire"].ToString();
		} else {
			slider.SetActive(true);
			sliderMini.SetActive(true);
			details.SetActive(false);
			buttonTopIcon.SetActive(true);

			var colors = button.colors;
			colors.normalColor = normalColor;
			colors.highlightedColor = normalColorHover;
			button.colors = colors;

			sliderMiniText.text = level.ToString();
			buttonTopText.text = "x" + amount.ToString();

			// Cycle finished. It collects automatically if allowed and nothing is pending;
			// otherwise it marks income pending, shows the full cycle length and shows the coin.
			// Example: a speed of 3725 s shows 01:02:05.
			if (timer <= 0) {
				if (autoCollect && !delayedIncome) {
					CollectIncoming();
				} else { 
					delayedIncome = true;
					if (speed >= 1f) {
						int hour  = Mathf.FloorToInt(speed / 3600);
						int min   = Mathf.FloorToInt((speed - (hour * 3600)) / 60);
						int sec   = Mathf.FloorToInt((speed % 60));
						sliderTimeText.text = hour.ToString("00") + ":" + min.ToString("00") + ":" + sec.ToString("00");
						sliderVal.value = 0;
					} else if (speed >= 0.2f) {
						sliderTimeText.text = "00:00:00";
						sliderVal.value = 0;
					} else {
						sliderTimeText.text = string.Empty;
					}

					topPlayerAnim.enabled = false;
					topCoin.SetActive(true);
				}
			}

			// Runs in the same frame after CollectIncoming restarts the timer. The slider fills as
			// time passes, and the last second shows 00:00:00.
			if (timer > 0) {
				timer -= Time.deltaTime;

				if (speed >= 0.2f) {
					sliderVal.value = sliderVal.maxValue - timer;

					int hour  = Mathf.FloorToInt(timer / 3600);
					int min   = Mathf.FloorToInt((timer - (hour * 3600)) / 60);
					int sec   = Mathf.FloorToInt((timer % 60));

					if (timer < 1) {
						sliderTimeText.text = "00:00:00";
					} else {
						sliderTimeText.text = hour.ToString("00") + ":" + min.ToString("00") + ":" + sec.ToString("00");
					}
				} else {
					sliderTimeText.text = string.Empty;
				}
			}
		}
	}

	/// <summary>
	/// Adds each payout to both the spendable balance and the glory total.
	/// </summary>
	private void Income() {
		Values.balance  = Tools.Inc(Values.balance, incoming);
		Values.glory    = Tools.Inc(Values.glory, incoming);
	}
}
