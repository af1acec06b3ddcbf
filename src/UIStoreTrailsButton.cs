/*
 * Drives one trail skin tile in the store. On enable it shows one of three states: current,
 * purchased, or buyable. Tapping it either applies the skin to player 0 and closes the screen, or
 * opens the stars store when VCore's selectSkin returns false.
 */
using UnityEngine;
using UnityEngine.UI;
using Verto;

public class UIStoreTrailsButton : MonoBehaviour {

	public string ide;
	public int priceStars;
	public Transform frame;
	public Transform frameWhite;
	public Button buttonBuy;
	public Button buttonSelect;
	public Button buttonCurrent;

	void Start () {
		// Takes the first Text under the buy button, including inactive ones, as its price label.
		buttonBuy.GetComponentsInChildren<Text>(true)[0].text = priceStars.ToString();
	}

	void OnEnable () {
		CheckButtonStatus();
	}

	/// <summary>
	/// On true, the skin goes to player 0 and an ancestor is told "TappedClose". On false, the
	/// StoreStars screen is toggled with true.
	/// </summary>
	public void SelectTrail () {
		if(VCore.get().selectSkin(ide, priceStars)){
			GameController.Instance.GetPlayer(0).ActivateSkinByName(ide);
			SendMessageUpwards("TappedClose");
		} else {
			UIController.SharedInstance().ToggleScreen(GameScreens.StoreStars, true);
		}
	}

	public void CheckButtonStatus () {
		// Clears every state first, so only the objects for the chosen state remain active.
		DeactivateAll();
		if(VCore.get().getCurrentSkin() == ide) {
			frameWhite.gameObject.SetActive(true);
			buttonCurrent.gameObject.SetActive(true);
		} else if(VCore.get().isSkinPurchased(ide)) {
			frame.gameObject.SetActive(true);
			buttonSelect.gameObject.SetActive(true);
		} else {
			frame.gameObject.SetActive(true);
			buttonBuy.gameObject.SetActive(true);
		}
	}

	void DeactivateAll () {
		frame.gameObject.SetActive(false);
		frameWhite.gameObject.SetActive(false);
		buttonBuy.gameObject.SetActive(false);
		buttonSelect.gameObject.SetActive(false);
		buttonCurrent.gameObject.SetActive(false);
	}

	void OnDisabel () {
		DeactivateAll();
	}
}
