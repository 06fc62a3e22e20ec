/*
 * Builds the game's two scenes as builder delegates stored under "Intro" and "Main", which Engine
 * runs when that scene loads. Fill gives a controller a child object for each of its unset object
 * fields, named after the field. Child finds or creates objects along a slash path. Under then
 * moves those children to where the layout needs them. Prefab makes tagged roots with Text
 * children and registers them with Engine.Prefab. In the player loop, fields set before Fill keep
 * their nested places, because Fill skips any field that already has a value.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

// The game's scenes and prefabs, built in code as the engine would load them from its scene files; the art is blank.
public static class Scenes {
	public static void Register() {
		Engine.scenes["Intro"] = BuildIntro;
		Engine.scenes["Main"] = BuildMain;
	}

	static void BuildIntro() {
		Fill(new GameObject("Intro").AddComponent<Intro>());
	}

	static void BuildMain() {
		new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();

		UIController ui = Fill(new GameObject("UI").AddComponent<UIController>());
		// Fill first puts these texts directly under UI; moving them into the dialog makes hiding
		// the dialog hide them as well.
		Under(ui.offlineDialog, ui.offlineTimeText, ui.offlineIncomeText);
		Child(ui.tutorialDialog, "close").AddComponent<Button>();
		Child(ui.offlineDialog, "close").AddComponent<Button>();
		// The dialogs are hidden only after their children exist, so Find and Fill can still reach
		// them.
		ui.tutorialDialog.SetActive(false);
		ui.offlineDialog.SetActive(false);
		// Hours match rewindTexts by index; ReloadRewinds reads both arrays with the same i.
		ui.rewindHours = new int[] {1, 24};
		ui.rewindTexts = new Text[] {Child(ui.gameObject, "Rewind1h").AddComponent<Text>(), Child(ui.gameObject, "Rewind24h").AddComponent<Text>()};
		Child(ui.gameObject, "TopPlayers/BallPos");
		Child(ui.gameObject, "PopupPos");
		Child(ui.gameObject, "BonusContent");
		Child(ui.gameObject, "AlertBonus/Text").AddComponent<Text>();

		GameObject popup = Prefab("Popup", "Untagged", "PopupIncoming");
		GameObject popupMini = Prefab("PopupMini", "Untagged", "PopupIncome/income-mini");
		// Ten players with ids 1 to 10, all tagged "Player", which is the range "buy N" and
		// "collect N" accept.
		for (int id = 1; id <= 10; id++) {
			PlayerController p = new GameObject("Player" + id) { tag = "Player" }.AddComponent<PlayerController>();
			p.id = id;
			p.popupPrefab = popup;
			p.popupMiniPrefab = popupMini;
			// Set before Fill so these objects stay nested under bonusInfo instead of being
			// created directly under the player.
			p.bonusInfo = Child(p.gameObject, "bonusInfo");
			p.bonusClock = Child(p.bonusInfo, "BonusClock");
			p.bonusBag = Child(p.bonusInfo, "BonusBag");
			p.bonusLevel = Child(p.bonusInfo, "BonusLevel").AddComponent<Text>();
			p.bonusEffect = Child(p.bonusInfo, "BonusEffect").AddComponent<Text>();
			Fill(p);
			p.player.AddComponent<Text>();
			p.details.AddComponent<Text>();
			Under(p.slider, p.sliderVal, p.sliderText, p.sliderTimeText, p.sliderAnimated);
			// Moving bonusInfo carries its clock, bag, level and effect children under the mini
			// slider.
			Under(p.sliderMini, p.sliderMiniVal, p.sliderMiniText, p.bonusInfo);
			Under(p.button.gameObject, p.buttonTopIcon, p.buttonTopText, p.buttonBottomText);
			Under(p.topPlayer, p.topPlayerAnim, p.topCoin, p.topCoinPos);
			Under(p.balloon, p.balloonText);
			p.topCoin.AddComponent<Button>();
			// Hidden so that "collect" does nothing until the game shows the coin, since it checks
			// activeInHierarchy.
			p.topPlayer.SetActive(false);
			p.topCoin.SetActive(false);
			p.balloon.SetActive(false);
		}

		GameController game = new GameObject("GameController") { tag = "Game" }.AddComponent<GameController>();
		game.bonuses = new BonusController[0];
		// Eleven blank sprites named sprite0 to sprite10, which Print shows as picture names.
		game.sprites = new Sprite[11];
		for (int i = 0; i < game.sprites.Length; i++) {
			game.sprites[i] = new Sprite { name = "sprite" + i };
		}
		game.popupMessagePrefab = Prefab("PopupMessage", "PopupMessage", "Title", "Text");
		Child(game.popupMessagePrefab, "Image").AddComponent<Image>();
		game.ballPrefab = Prefab("Ball", "Untagged");
		game.ballPrefab.AddComponent<Image>();
		// The bonus item is filled with its texts and button first, then registered as the prefab
		// the shop clones.
		game.bonusPrefab = Engine.Prefab(Fill(new GameObject("Bonus") { tag = "Bonus" }.AddComponent<BonusController>()).gameObject);
		Engine.Prefab(game.gameObject);
		new GameObject("Loader").AddComponent<Loader>().gameController = game.gameObject;
	}

	// Gives each unset public field of a component a child object named after the field, or a blank asset.
	static T Fill<T>(T component) where T : Component {
		foreach (FieldInfo f in component.GetType().GetFields()) {
			// Skips fields that already hold a value, and skips non-Unity types such as ints,
			// strings and arrays, so rewindTexts is never filled here.
			if (f.GetValue(component) != null || !typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType)) continue;
			if (f.FieldType == typeof(GameObject)) {
				f.SetValue(component, Child(component.gameObject, f.Name));
			} else if (f.FieldType.IsSubclassOf(typeof(Component))) {
				f.SetValue(component, Child(component.gameObject, f.Name).AddComponent(f.FieldType));
			} else {
				// Any other Unity object type, such as Sprite, gets a fresh blank instance named
				// after the field.
				UnityEngine.Object asset = (UnityEngine.Object) Activator.CreateInstance(f.FieldType);
				asset.name = f.Name;
				f.SetValue(component, asset);
			}
		}
		return component;
	}

	// The object at a path below the parent, made where it is missing.
	static GameObject Child(GameObject parent, string path) {
		// Each path segment reuses an existing child of the same name, so repeated calls return
		// one object; "AlertBonus/Text" creates both levels.
		foreach (string name in path.Split('/')) {
			Transform t = parent.transform.Find(name);
			if (t == null) {
				t = new GameObject(name).transform;
				t.SetParent(parent.transform, false);
			}
			parent = t.gameObject;
		}
		return parent;
	}

	/// <summary>
	/// Accepts GameObjects or Components; for a Component, its own GameObject is moved, and local
	/// placement is kept.
	/// </summary>
	static void Under(GameObject parent, params UnityEngine.Object[] children) {
		foreach (UnityEngine.Object child in children) {
			(child is Component c ? c.gameObject : (GameObject) child).transform.SetParent(parent.transform, false);
		}
	}

	static GameObject Prefab(string name, string tag, params string[] texts) {
		GameObject root = new GameObject(name) { tag = tag };
		foreach (string path in texts) {
			Child(root, path).AddComponent<Text>();
		}
		return Engine.Prefab(root);
	}
}
