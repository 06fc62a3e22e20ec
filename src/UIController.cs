/*
 * Drives the scene's UI object from the shared Values. Update rewrites the balance and multiplier
 * text every frame, so other code only needs to change Values. The remaining methods are called
 * from outside to show the offline dialog, size the milestone bar, fill the rewind earnings and
 * cycle the multiplier.
 */
using UnityEngine;
using UnityEngine.UI;

// The scene's "UI" object: balance, dialogs, the all-players milestone bar, rewinds and the multiplier.
public class UIController : MonoBehaviour {
	public Text balanceText;
	public Text multiText;
	public GameObject tutorialDialog;
	public GameObject offlineDialog;
	public Text offlineTimeText;
	public Text offlineIncomeText;
	public Slider sliderMini;
	public int[] rewindHours;
	public Text[] rewindTexts;

	void Update() {
		balanceText.text = Tools.Abbr(Values.balance);
		multiText.text = Values.multi;
	}

	public void ShowOfflineDialog(string time, string income) {
		offlineTimeText.text = time;
		offlineIncomeText.text = Tools.Abbr(income);
		offlineDialog.SetActive(true);
	}

	public void HideDialogs() {
		tutorialDialog.SetActive(false);
		offlineDialog.SetActive(false);
	}

	public void RepaintSliderMini() {
		// The bar spans up to the global bonus level and fills to the lowest player level.
		sliderMini.maxValue = Values.globalBonusLevel;
		sliderMini.value = GameController.instance.MinLevel();
	}

	// What the whole team earns in each rewind's span.
	public void ReloadRewinds() {
		string perSec = GameController.instance.FullIncomingPerSec();
		for (int i = 0; i < rewindTexts.Length; i++) {
			// Hours become seconds times the per-second income; for 1 hour at "5" per second that
			// is "18000", shown as "18.00K".
			rewindTexts[i].text = Tools.Abbr(Tools.Mult(perSec, (rewindHours[i] * 3600).ToString()));
		}
	}

	/// <summary>
	/// Cycles x1, x10, x100, MAX and back; any other value restarts at x1.
	/// </summary>
	public void ChangeMulti() {
		if (Values.multi == "x1") {
			Values.multi = "x10";
		} else if (Values.multi == "x10") {
			Values.multi = "x100";
		} else if (Values.multi == "x100") {
			Values.multi = "MAX";
		} else {
			Values.multi = "x1";
		}
		// Prices are recomputed right after each change of Values.multi.
		GameController.instance.RecalculatePrices();
	}
}
