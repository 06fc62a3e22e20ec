/*
 * Plays the game through whole scenes. Game resets the shared static state between tests: it
 * destroys the previous GameController's object, puts Values' public fields back as they were when
 * Game was first used, makes a new notification manager and points PlayerPrefs at a fresh file.
 * Each test then drives time with Engine.Step and Engine.Run at 0.1 s a frame, acts through
 * Program.Command, and checks Values, the players and the texts of the scene. The tests run one at
 * a time, since they all share this static state, the engine's object lists and its clock.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using SA.Common.Pattern;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Opens the example's scenes as a program start does: its own preferences file, Values and the device as new.
public static class Game {
	/// <summary>
	/// GetFields takes only public fields, so private tables such as basePrices are not part of
	/// what gets restored.
	/// </summary>
	static (FieldInfo field, object value)[] newGame = typeof(Values).GetFields().Select(f => (f, f.GetValue(null))).ToArray();

	/// <summary>
	/// Each call gives a new file name, and since that file does not exist, PlayerPrefs starts with
	/// no keys.
	/// </summary>
	public static string NewPrefs() => Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");

	/// <summary>
	/// Destroy only schedules the removal, so the Step after it is what takes the previous game's
	/// object out of the scene. Setting the path drops the cached preferences, so the next read
	/// loads from the new file.
	/// </summary>
	public static void New(string prefs) {
		if (GameController.instance != null) UnityEngine.Object.Destroy(GameController.instance.gameObject);
		Engine.Step();
		GameController.instance = null;
		foreach (var (field, value) in newGame) field.SetValue(null, value);
		Singleton<AndroidNotificationManager>.Instance = new AndroidNotificationManager();
		PlayerPrefs.path = prefs;
		Scenes.Register();
	}

	/// <summary>
	/// LoadScene builds the scene and runs its Awakes, and the Step then runs every Start and a
	/// first Update before GameController.instance is read.
	/// </summary>
	public static GameController OpenMain(string prefs = null) {
		New(prefs ?? NewPrefs());
		SceneManager.LoadScene("Main");
		Engine.Step();
		return GameController.instance;
	}

	// A saved game, left the given seconds ago; started at the top of a second, so that no second ticks meanwhile.
	public static GameController Saved(string prefs, int secondsAway = 0) {
		// At 12.300 s past the minute, for example, this sleeps 700 ms. The values must reach the
		// file before OpenMain, because New resets PlayerPrefs.path and the cache with it, so only
		// what Save wrote survives. The balance is set to 0 only when the test has not stored one.
		Thread.Sleep(1000 - DateTime.UtcNow.Millisecond);
		PlayerPrefs.SetInt("time", (int) (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds - secondsAway);
		if (!PlayerPrefs.HasKey("balance")) PlayerPrefs.SetString("balance", "0");
		PlayerPrefs.Save();
		return OpenMain(prefs);
	}

	public static PlayerController Player(int id) => GameController.instance.players.First(p => p.id == id);
	public static UIController UI => GameObject.Find("UI").GetComponent<UIController>();
	/// <summary>
	/// Gives null when no active object matches the path.
	/// </summary>
	public static string Text(string path) => GameObject.Find(path)?.GetComponent<Text>().text;
}

public class JobTests {
	[Fact]
	public void IntroShowsTheVersionAndOpensMainFourSecondsLater() {
		Game.New(Game.NewPrefs());
		SceneManager.LoadScene("Intro");
		Engine.Step();
		Assert.Equal("v1.0", Game.Text("Intro/versionText"));
		// The first Step plus these 39 frames make 40. The test expects Main only in the 41st
		// frame, 4.0 s after the first one.
		Engine.Run(3.9f);
		Assert.Null(GameObject.Find("UI"));
		Engine.Step();
		Assert.NotNull(GameObject.Find("UI"));
		Assert.Null(GameObject.Find("Intro"));
	}

	[Fact]
	public void StartMakesOneGameControllerWithTheTenPlayersAndOpensTheTutorial() {
		GameController game = Game.OpenMain();
		// A second Loader copy is made after the game is open, and the test expects it not to add
		// a second object tagged Game.
		UnityEngine.Object.Instantiate(GameObject.Find("Loader"));
		Assert.Single(GameObject.FindGameObjectsWithTag("Game"));
		Assert.Equal(Enumerable.Range(1, 10), game.players.Select(p => p.id));
		Assert.Equal("English", Values.lang);
		Assert.True(Game.UI.tutorialDialog.activeSelf);
		Assert.Equal("Hire", Game.Player(1).buttonTopText.text);
	}

	[Fact]
	public void HiringPaysThePriceRaisesTheLevelAndStartsTheTimer() {
		Game.OpenMain();
		PlayerController player = Game.Player(1);
		Assert.True(player.button.interactable);
		Assert.False(Game.Player(2).button.interactable);
		Program.Command("buy 1");
		// A new game's balance is 1, and player 1's first level costs prices[1, 1] = 1 × 1.07^0 =
		// 1, so 0 is left. Player 2's first level costs 60, which is out of reach.
		Assert.Equal("0", Values.balance);
		Assert.Equal(1, player.level);
		Assert.True(player.timer > 0f);
		Engine.Run(1f);
		Assert.False(player.button.interactable);
		Assert.Equal(Tools.Abbr(Values.prices[2, 1]), Game.Player(2).buttonBottomText.text);
	}

	[Fact]
	public void TheMultiplierBuysTenLevelsAtTheirSummedPrice() {
		Game.OpenMain();
		Program.Command("buy 1");
		Values.balance = "1000";
		Program.Command("multi");
		PlayerController player = Game.Player(1);
		string price = "0";
		// prices[1, n] is 1.07^(n − 1) cut to a whole number, which is 1 for n from 2 to 11
		// (1.07^10 ≈ 1.97). So the ten levels cost 10 and 990 is left.
		for (int n = 2; n <= 11; n++) price = Tools.Inc(price, Values.prices[1, n]);
		Assert.Equal("x10", player.buttonTopText.text);
		Assert.Equal(price, player.buttonBottomText.text);
		Program.Command("buy 1");
		Assert.Equal(11, player.level);
		Assert.Equal(Tools.Dec("1000", price), Values.balance);
	}

	[Fact]
	public void IncomeWaitsAsACoinUntilCollectedOrCollectsItself() {
		Game.OpenMain();
		Values.balance = "60";
		Engine.Run(1f);
		// The 60 set by hand pays exactly prices[2, 1] = 60, leaving 0.
		Program.Command("buy 2");
		PlayerController player = Game.Player(2);
		Engine.Run(1f);
		Assert.Equal("00:00:01", player.sliderTimeText.text);
		Assert.False(player.topCoin.activeSelf);
		// Player 2's cycle is speeds[2] = 3 s, so after 3.2 s in all its coin is waiting.
		Engine.Run(2.2f);
		Assert.True(player.topCoin.activeSelf);
		Program.Command("collect 2");
		Assert.Equal("60", Values.balance);
		Assert.Equal("60", Values.glory);
		Assert.Equal("60", Game.Text("Player2/topPlayer/topCoinPos/Popup/PopupIncoming"));
		// With autoCollect set by hand, the next cycle's 60 is expected without a collect command,
		// making 120.
		player.autoCollect = true;
		Engine.Run(3.1f);
		Assert.Equal("120", Values.balance);
		Assert.False(player.topCoin.activeSelf);
		while (Values.balance == "120") Engine.Step();
		// The loop above waits for the next auto-collected 60, which makes 180, and player 1's
		// first level then costs 1, leaving 179.
		Program.Command("buy 1");
		Assert.Equal(Tools.Dec("180", Values.prices[1, 1]), Values.balance);
	}

	[Fact]
	public void MilestonesDoubleTheSpeedOnceAndTurnOnAutoCollect() {
		Game.OpenMain();
		Values.balance = "1000000";
		Engine.Run(1f);
		PlayerController player = Game.Player(1);
		// Ten levels reach autocollects[1] = 10.
		for (int i = 0; i < 10; i++) Program.Command("buy 1");
		Assert.True(player.autoCollect);
		Assert.Equal("Ball boy - auto-collect!", Game.Text("PopupMessage/Text"));
		for (int i = 0; i < 15; i++) Program.Command("buy 1");
		// Level 25 halves player 1's 0.6 s cycle to 0.3 s and shows 50 as the next milestone.
		// Level 26 must leave the speed alone.
		Assert.Equal(0.3f, player.speed, 4);
		Assert.Equal("Level 25", Game.Text("PopupMessage/Title"));
		Assert.Equal("Ball boy - Speed x2", Game.Text("PopupMessage/Text"));
		Assert.Equal("x2", player.bonusEffect.text);
		Assert.Equal("50", player.bonusLevel.text);
		Program.Command("buy 1");
		Assert.Equal(0.3f, player.speed, 4);
	}

	[Fact]
	public void TheShopShowsTenItemsCountsWhatIsAffordableAndSellsThem() {
		GameController game = Game.OpenMain();
		Assert.Equal(10, game.bonuses.Count(b => b.gameObject.activeSelf));
		Values.balance = "300";
		Engine.Run(1.5f);
		// After 1.5 s the alert counts one item that 300 can buy.
		Assert.Equal("1", Game.Text("AlertBonus/Text"));
		Assert.Equal("Upgrade 1", Game.Text("BonusContent/Bonus/nameText"));
		Assert.Equal("Ball boy - Income x3", Game.Text("BonusContent/Bonus/detailsText"));
		// Upgrade 1 costs 250, since 300 falls to 50, and it triples player 1's income. The shop
		// then still shows ten items, now starting at Upgrade 2.
		Program.Command("shop 1");
		Assert.Equal("50", Values.balance);
		Assert.Equal(new[] {1}, Values.boughtBonuses);
		Assert.Equal(3f, Game.Player(1).incomeBonusRatio);
		Assert.Equal(10, game.bonuses.Count(b => b.gameObject.activeSelf));
		Assert.Equal("Upgrade 2", Game.Text("BonusContent/Bonus/nameText"));
	}

	[Fact]
	public void TimeAwayIsPaidForAutoCollectingPlayers() {
		string prefs = Game.NewPrefs();
		Game.New(prefs);
		PlayerPrefs.SetInt("level2", 1);
		PlayerPrefsX.SetBool("auto2", true);
		PlayerPrefs.SetFloat("timer2", 3f);
		PlayerPrefs.SetInt("level3", 1);
		PlayerPrefs.SetFloat("timer3", 50f);
		// Player 2 collects by itself and player 3 does not, and Saved stores a balance of 0 and a
		// leave 100 s ago.
		Game.Saved(prefs, 100);
		// 1980 = 33 × 60, the whole 3-second cycles of player 2 in 100 s, and Abbr cuts it to 198
		// hundredths, 1.98K. Player 3's timer goes from 50 to 50 − 100 = −50.
		Assert.Equal("1980", Values.balance);
		Assert.Equal("1m 40s ", Game.Text("offlineDialog/offlineTimeText"));
		Assert.Equal("1.98K", Game.Text("offlineDialog/offlineIncomeText"));
		Assert.Equal(-50f, Game.Player(3).timer);
	}

	[Fact]
	public void ProgressIsSavedAndRestored() {
		string prefs = Game.NewPrefs();
		Game.OpenMain(prefs);
		Values.balance = "1000000";
		Engine.Run(1f);
		for (int i = 0; i < 30; i++) Program.Command("buy 2");
		Program.Command("shop 1");
		// One multi turns x1 into x10, which the reopened game must keep.
		Program.Command("multi");
		Engine.Run(1f);
		// The test compares the stored balance rather than Values.balance, because the stored one
		// is what the reopened game reads. Saved leaves it as it is, since the key exists.
		string balance = PlayerPrefs.GetString("balance");

		Game.Saved(prefs);
		Assert.Equal(balance, Values.balance);
		Assert.Equal(new[] {1}, Values.boughtBonuses);
		Assert.Equal("x10", Values.multi);
		PlayerController player = Game.Player(2);
		// Level 30 is past the 25 milestone, so auto-collect is on, the cycle is 3 / 2 = 1.5 s and
		// the slider runs from 25 to 50.
		Assert.Equal(30, player.level);
		Assert.True(player.autoCollect);
		Assert.Equal(25f, player.sliderMiniVal.minValue);
		Assert.Equal(50f, player.sliderMiniVal.maxValue);
		Assert.Equal(1.5f, player.speed);
	}

	[Fact]
	public void MessagesBalloonsAndTheBallComeAndGoByThemselves() {
		GameController game = Game.OpenMain();
		game.ShowMessage("Title", "Text", 3);
		Assert.Equal("sprite3", GameObject.Find("PopupMessage/Image").GetComponent<Image>().sprite.name);
		Program.Command("buy 1");
		// Counted from here, the message and the ball are gone after 30 s, and the balloon tip
		// shows at 40 s and is gone at 47.5 s. With a balance of 5 the ball is back at 92.5 s and
		// gone at 106.5 s.
		Engine.Run(30f);
		Assert.Null(GameObject.Find("PopupMessage"));
		Assert.Null(GameObject.Find("BallPos/Ball"));
		Engine.Run(10f);
		Assert.Equal("Tap the coin to collect!", Game.Text("Player1/balloon/balloonText"));
		Engine.Run(7.5f);
		Assert.Null(GameObject.Find("Player1/balloon"));
		Values.balance = "5";
		Engine.Run(45f);
		Assert.NotNull(GameObject.Find("BallPos/Ball"));
		Engine.Run(14f);
		Assert.Null(GameObject.Find("BallPos/Ball"));
	}

	[Fact]
	public void RemindersAreScheduledAgainEveryMinute() {
		Game.OpenMain();
		Engine.Run(62.5f);
		var scheduled = Singleton<AndroidNotificationManager>.Instance.scheduled;
		// Exactly two reminders are expected after more than a minute, at 5400 s (1.5 h) and 86400
		// s (24 h). So each round of scheduling has to follow a cancel, which empties the
		// manager's list.
		Assert.Equal(new[] {5400, 86400}, scheduled.Select(n => n.seconds));
		Assert.All(scheduled, n => Assert.Equal("Your players have earned money. Come and collect it!", n.message));
	}

	[Fact]
	public void RewindsShowTheIncomeOfTheirSpan() {
		Game.OpenMain();
		Values.balance = "60";
		Engine.Run(1f);
		Program.Command("buy 2");
		// Player 2 earns 60 per 3 s, which is 20 a second. So 3600 × 20 = 72000 shows as 72.00K,
		// and 86400 × 20 = 1728000 shows as 1.72M.
		Assert.Equal("72.00K", Game.Text("UI/Rewind1h"));
		Assert.Equal("1.72M", Game.Text("UI/Rewind24h"));
	}

	[Fact]
	public void ResetPutsEveryPlayerBackToLevelZero() {
		GameController game = Game.OpenMain();
		Values.balance = "1000000";
		Engine.Run(1f);
		for (int i = 0; i < 30; i++) Program.Command("buy 1");
		// After reset the test expects every level and timer at 0, with the first milestone, 25,
		// shown again.
		Program.Command("reset");
		PlayerController player = Game.Player(1);
		Assert.All(game.players, p => Assert.Equal(0, p.level));
		Assert.Equal(0f, player.timer);
		Assert.Equal(25f, player.sliderMiniVal.maxValue);
		Assert.Equal("25", player.bonusLevel.text);
		Assert.False(player.topPlayer.activeSelf);
	}

	[Fact]
	public void TheBalanceIsShownAndTheDialogsClose() {
		Game.OpenMain();
		Values.balance = "1234";
		Engine.Step();
		// 1234 is cut to 123 hundredths, which shows as 1.23K.
		Assert.Equal("1.23K", Game.Text("UI/balanceText"));
		Game.UI.offlineDialog.SetActive(true);
		// The tutorial dialog is open from the start of a new game, and close is expected to shut
		// both it and the offline dialog.
		Program.Command("close");
		Assert.False(Game.UI.tutorialDialog.activeSelf);
		Assert.False(Game.UI.offlineDialog.activeSelf);
	}
}
