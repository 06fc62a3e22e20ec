/*
 * Checks the game's rules one by one: how many levels the largest multiplier buys, income and
 * speed milestones for one player and for all, pay for time away by fast players, the shop's
 * effects, Russian text under a Russian system, and the money arithmetic of Tools. Saved games are
 * made by writing preferences before Game.Saved opens Main.
 */
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

public class RuleTests {
	/// <summary>
	/// Buys a shop item by its bonusID, calling its Buy method directly.
	/// </summary>
	static void Buy(int bonusID) => GameController.instance.bonuses.First(b => b.bonusID == bonusID).Buy();

	[Fact]
	public void MaxBuysTheMostLevelsThatTheBalancePaysAndNoMore() {
		Game.OpenMain();
		Values.balance = "100000";
		Engine.Run(1f);
		Program.Command("buy 2");
		// Three multi commands step the multiplier past x10 to the largest setting.
		for (int i = 0; i < 3; i++) Program.Command("multi");
		PlayerController player = Game.Player(2);
		string before = Values.balance;
		Program.Command("buy 2");
		string paid = "0";
		for (int n = 2; n <= player.level; n++) paid = Tools.Inc(paid, Values.prices[2, n]);
		Assert.True(player.level > 2);
		Assert.Equal(Tools.Dec(before, paid), Values.balance);
		// The remaining balance cannot pay the next level, so Dec returns "false" because the
		// price is larger.
		Assert.Equal("false", Tools.Dec(Values.balance, Values.prices[2, player.level + 1]));
	}

	[Fact]
	public void AnIncomeMilestoneMultipliesOnce() {
		string prefs = Game.NewPrefs();
		Game.New(prefs);
		PlayerPrefs.SetString("balance", "1000000000");
		// Level 99 is saved, so the next buy reaches 100.
		PlayerPrefs.SetInt("level2", 99);
		Game.Saved(prefs);
		PlayerController player = Game.Player(2);
		Assert.Equal(1f, player.incomeRatio);
		Program.Command("buy 2");
		Assert.Equal(3f, player.incomeRatio);
		// 60 income × 100 levels × 3 = 18000. The cycle is 3 s / 4 = 0.75 s, and level 101 changes
		// neither value.
		Assert.Equal("18000", player.incoming);
		Assert.Equal("Goalkeeper - Income x3", Game.Text("PopupMessage/Text"));
		Program.Command("buy 2");
		Assert.Equal(3f, player.incomeRatio);
		Assert.Equal(0.75f, player.speed);
	}

	[Fact]
	public void TheAllPlayersMilestoneSpeedsUpEveryPlayer() {
		string prefs = Game.NewPrefs();
		Game.New(prefs);
		PlayerPrefs.SetString("balance", "1000000000000000");
		// Every player starts at 24, so one buy each reaches 25.
		for (int id = 1; id <= 10; id++) PlayerPrefs.SetInt("level" + id, 24);
		Game.Saved(prefs);
		for (int id = 1; id < 10; id++) Program.Command("buy " + id);
		Assert.Equal(1f, Values.speedRatio);
		Program.Command("buy 10");
		Assert.Equal(2f, Values.speedRatio);
		Assert.Equal("All players - Speed x2", Game.Text("PopupMessage/Text"));
		Assert.Equal(50f, Game.UI.sliderMini.maxValue);
		Assert.Equal(25f, Game.UI.sliderMini.value);
		// Each player's own level-25 milestone and the all-players one each halve its cycle,
		// giving speeds[id] / 4.
		Assert.All(GameController.instance.players, p => Assert.Equal(Values.speeds[p.id] / 4, p.speed));
	}

	[Fact]
	public void TimeAwayPaysFastAndVeryFastPlayersPerSecond() {
		string prefs = Game.NewPrefs();
		Game.New(prefs);
		PlayerPrefs.SetInt("level1", 1);
		PlayerPrefsX.SetBool("auto1", true);
		PlayerPrefs.SetFloat("timer1", 0.5f);
		PlayerPrefs.SetInt("level2", 400);
		PlayerPrefsX.SetBool("auto2", true);
		PlayerPrefs.SetFloat("timer2", 0.5f);
		Game.Saved(prefs, 100);
		Assert.Equal(0.6f, Game.Player(1).speed);
		// Player 2's 3 s cycle halved four times is 3 / 16 = 0.1875 s.
		Assert.Equal(0.1875f, Game.Player(2).speed);
		// 1 / 0.6 s × 100 s × 1, and 5 × 100 s × 400 levels × 60 × 9 (milestones) × 1.07 (for 0.2 / 0.1875)
		Assert.Equal(Tools.Inc("167", "115560000"), Values.balance);
	}

	[Fact]
	public void ShopEffectsApplyToTheirPlayerOrToAll() {
		GameController game = Game.OpenMain();
		Values.balance = "1000000000";
		Engine.Run(1f);
		Program.Command("buy 1");
		Buy(3);
		Assert.Equal(0.3f, Game.Player(1).speed, 4);
		Buy(4);
		// Item 4 adds ten levels to every player: 1 + 10 for player 1, and 0 + 10 for the rest.
		Assert.Equal(11, Game.Player(1).level);
		Assert.All(game.players.Where(p => p.id > 1), p => Assert.Equal(10, p.level));
		Buy(7);
		Assert.Equal(3f, Values.incomeRatio);
		// Item 7 triples all income, so player 2 at level 10 makes 60 × 10 × 3 = 1800.
		Assert.Equal("1800", Game.Player(2).incoming);
		Buy(10);
		// Item 10 gives player 2 a 1.5 s cycle, half of its 3 s.
		Assert.Equal(1.5f, Game.Player(2).speed);
		Assert.DoesNotContain(game.bonuses, b => b.gameObject.activeSelf && new[] {3, 4, 7, 10}.Contains(b.bonusID));
	}

	[Fact]
	public void ARussianSystemGetsRussianTextAndItsDecimalCommasAreRead() {
		CultureInfo culture = CultureInfo.CurrentCulture;
		// Both cultures are set, since Application.systemLanguage reads the UI culture's parent,
		// Russian. The finally block restores them for the tests that follow.
		CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("ru-RU");
		try {
			Game.OpenMain();
			Assert.Equal("Russian", Values.lang);
			Assert.Equal("1. Подающий мячи", Game.Text("Player1/player"));
			Assert.Equal("Нанять", Game.Player(1).buttonTopText.text);
			Assert.Equal("Подающий мячи - Доход x3", Game.Text("BonusContent/Bonus/detailsText"));
			Values.balance = "60";
			Engine.Run(1f);
			Program.Command("buy 2");
			Assert.Equal("72.00K", Game.Text("UI/Rewind1h"));
		} finally {
			CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = culture;
		}
	}

	[Fact]
	public void ToolsAddAndSubtractMoneyOfAnyLength() {
		// Twenty nines plus 1 is 10^20, which is beyond the range of a long.
		Assert.Equal("100000000000000000000", Tools.Inc("99999999999999999999", "1"));
		Assert.Equal("0", Tools.Dec("5", "5"));
		Assert.Equal("false", Tools.Dec("5", "6"));
	}

	[Fact]
	public void ToolsMultiplyByFractionsWithPointOrCommaCutOrRounded() {
		Assert.Equal("500", Tools.Mult("100", "5"));
		// 3 × 167 = 501, and dividing by 100 gives 5 with 1 left. A comma gives the same result.
		Assert.Equal("5", Tools.Mult("3", "1.67"));
		Assert.Equal("5", Tools.Mult("3", "1,67"));
		Assert.Equal("1", Tools.Mult("1", "1.666"));
		// 1666 / 1000 is 1 with 666 left, and since 2 × 666 ≥ 1000 it rounds up to 2.
		Assert.Equal("2", Tools.Mult("1", "1.666", true));
	}

	[Fact]
	public void ToolsAbbreviateEachThousand() {
		Assert.Equal("999", Tools.Abbr("999"));
		Assert.Equal("1.23K", Tools.Abbr("1234"));
		// Eight digits give k = 2, and 12345678 / 10^4 = 1234 hundredths, which shows as 12.34M.
		Assert.Equal("12.34M", Tools.Abbr("12345678"));
		Assert.Equal("1.00B", Tools.Abbr("1000000000"));
		Assert.Equal("1.00T", Tools.Abbr("1" + new string('0', 12)));
		// Sixteen digits give k = 5, the first two-letter suffix, aa, and k = 6 gives ab.
		Assert.Equal("1.00aa", Tools.Abbr("1" + new string('0', 15)));
		Assert.Equal("1.00ab", Tools.Abbr("1" + new string('0', 18)));
	}
}
