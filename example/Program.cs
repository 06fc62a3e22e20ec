/*
 * Runs the game from the console: Main registers the scene builders, loads the Intro scene, passes
 * one frame, four seconds of game time and another frame, and prints the screen. It then reads
 * lines until input ends or a line is "quit". Command turns each line into the same controller
 * call a tap would make, and Print lists every object's text, button state and image, followed by
 * the scheduled notifications. PlayerPrefs are saved once, after the loop ends.
 */
using System;
using System.Globalization;
using System.Linq;
using SA.Common.Pattern;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// The start: opens the Intro scene as the engine does, lets game time pass, turns typed commands into presses
// and prints what the screen shows after each.
public static class Program {
	public static void Main() {
		Scenes.Register();
		SceneManager.LoadScene("Intro");
		Engine.Step();
		Print();
		Engine.Run(4f);
		Engine.Step();
		Print();
		string line;
		while ((line = Console.ReadLine()) != null && line.Trim() != "quit") {
			Console.WriteLine("> " + line);
			Command(line);
			Print();
		}
		PlayerPrefs.Save();
	}

	// A press on a button that is off does nothing; after a press one frame passes.
	public static void Command(string line) {
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		// The second word is read as a float and truncated, so "buy 2.7" picks player 2; with no
		// second word n is 0.
		int n = words.Length > 1 ? (int) float.Parse(words[1], CultureInfo.InvariantCulture) : 0;
		GameController game = GameController.instance;
		UIController ui = GameObject.Find("UI").GetComponent<UIController>();
		switch (words.FirstOrDefault()) {
			case "wait":
				// Returns before the trailing Step, because Run already passes the requested game
				// time.
				Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
				return;
			case "buy":
				PlayerController player = game.players.First(p => p.id == n);
				if (player.button.interactable) player.BuyLevel();
				break;
			case "collect":
				PlayerController coin = game.players.First(p => p.id == n);
				if (coin.topCoin.activeInHierarchy) coin.CollectIncoming();
				break;
			case "multi":
				ui.ChangeMulti();
				break;
			case "shop":
				// K counts only the active bonuses, from 1, in the order of game.bonuses; "shop 1"
				// takes the first active one.
				BonusController bonus = game.bonuses.Where(b => b.gameObject.activeSelf).ElementAt(n - 1);
				if (bonus.button.interactable) bonus.Buy();
				break;
			case "close":
				ui.HideDialogs();
				break;
			case "reset":
				game.ResetLevels();
				break;
			// An empty line reaches this case too, since FirstOrDefault gives null; no frame
			// passes.
			default:
				Console.WriteLine("commands: wait S, buy N, collect N, multi, shop K, close, reset, quit");
				return;
		}
		Engine.Step();
	}

	public static void Print() {
		foreach (GameObject g in Engine.Objects()) {
			Text text = g.GetComponent<Text>();
			Button button = g.GetComponent<Button>();
			Image image = g.GetComponent<Image>();
			// The null-conditional lets objects without a Text through, and empty texts are not
			// printed.
			if (!string.IsNullOrEmpty(text?.text)) Console.WriteLine(Engine.Path(g) + ": " + text.text);
			if (button != null) Console.WriteLine(Engine.Path(g) + (button.interactable ? " [on]" : " [off]"));
			// An image without a sprite prints an empty name.
			if (image != null) Console.WriteLine(Engine.Path(g) + " (picture " + image.sprite?.name + ")");
		}
		foreach (AndroidNotificationBuilder notification in Singleton<AndroidNotificationManager>.Instance.scheduled) {
			Console.WriteLine("notification in " + notification.seconds + " s: " + notification.message);
		}
		Console.WriteLine();
	}
}
