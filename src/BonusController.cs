/*
 * Models one shop item. Start writes its name, details and abbreviated price into its texts.
 * Update copies canBuy onto the button every frame. Buy charges the price, records the item's id
 * and applies its effect through GameController's recalculations.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// One item of the shop, filled by GameController.LoadBonuses.
public class BonusController : MonoBehaviour {
	public int bonusID;
	public string bonusPrice;
	public int player_id;
	public int effect_id;
	public int effect_size;
	public string bonusName;
	public string bonusDetails;
	public Image bonusIcon;
	public bool show = true;
	public bool canBuy;

	[Header("Game Objects")]
	public Text nameText;
	public Text detailsText;
	public Text priceText;
	public Button button;

	void Start() {
		nameText.text = bonusName;
		detailsText.text = bonusDetails;
		priceText.text = Tools.Abbr(bonusPrice);
	}

	void Update() {
		button.interactable = canBuy;
	}

	public void Buy() {
		string cost = Tools.Dec(Values.balance, bonusPrice);
		// Dec gives "false" when the price exceeds the balance; nothing is charged or recorded
		// then.
		if (cost == "false") {
			return;
		}
		Values.balance = cost;
		// The array grows by one per purchase, so buying the same id twice records it twice.
		Array.Resize(ref Values.boughtBonuses, Values.boughtBonuses.Length + 1);
		Values.boughtBonuses[Values.boughtBonuses.Length - 1] = bonusID;

		GameController game = GameController.instance;
		// Effect 3 raises levels; player_id 0 means every player. For example, effect_size 5 with
		// player_id 0 adds 5 to each of the ten players.
		if (effect_id == 3) {
			for (int i = 0; i < game.players.Length; i++) {
				if (player_id == 0 || game.players[i].id == player_id) {
					game.players[i].level += effect_size;
					game.players[i].CheckBonuses();
				}
			}
		}
		// These recalculations run for every effect, not only effect 3.
		game.RecalculateBonuses();
		game.CalculateGlobalBonus();
		game.RecalculateSpeeds();
		game.UpdateBonuses();
		game.CheckBonusCount();
		game.RecalculatePrices();
	}
}
