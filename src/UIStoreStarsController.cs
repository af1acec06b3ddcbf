/*
 * Runs the stars store screen. On each enable it hides the product list, shows the saved label,
 * and asks VCore for product data. On success it fills four buttons and shows the list; otherwise
 * it shows the error text and the list stays hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using Verto;
using NativeComm.components.store;
using System.Collections.Generic;

public class UIStoreStarsController : MonoBehaviour {

	public Text storeStatus;
	public UIStoreStarsButton[] buttons;
	public Transform scrollRect;
	private string labelText;
	
	/// <summary>
	/// Saving the scene's label here lets each enable restore it after a loading or failure message
	/// has replaced it.
	/// </summary>
	void Awake () {
		labelText = storeStatus.text;
	}

	void OnEnable () {
		SetStoreStatusText(labelText);
		VCore.get().getInAppStarsData((Dictionary<string, StoreProduct> products, string error) => {
			if(error == null) {
				InitStoreButtons(products);
				SetStoreStatusText(string.Empty, true);
			} else {
				storeStatus.text = error;
			}
		});
	}

	/// <summary>
	/// Uses fixed product keys in button order; a missing key makes the indexer throw, and the
	/// array must hold at least four buttons.
	/// </summary>
	void InitStoreButtons (Dictionary<string, StoreProduct> products) {
		buttons[0].product = products[VCore.INAPP_STARS_200];
		buttons[1].product = products[VCore.INAPP_STARS_700];
		buttons[2].product = products[VCore.INAPP_STARS_1600];
		buttons[3].product = products[VCore.INAPP_STARS_3000];
	}

	/// <summary>
	/// Every status message hides the list unless active is true.
	/// </summary>
	void SetStoreStatusText (string txt, bool active = false) {
		scrollRect.gameObject.SetActive(active);
		storeStatus.text = txt;
	}

	/// <summary>
	/// Called by name through SendMessageUpwards from UIStoreStarsButton.
	/// </summary>
	public void LoadingStoreStatus () {
		SetStoreStatusText("Loading ...");
	}

	public void PurchaseFailedStoreStatus () {
		SetStoreStatusText("Could not make purchase.\nPlease try again later!");
	}
}
