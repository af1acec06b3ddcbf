/*
 * Remove-ads store panel. On each enable it shows the original label, hides the purchase buttons
 * and asks VCore for the product. On success the buttons show with that product; on error the
 * error text replaces the label.
 */
using UnityEngine;
using UnityEngine.UI;
using Verto;
using NativeComm.components.store;


public class UIRemoveAdsController : MonoBehaviour {

	public Text storeStatus;
	public UIStoreStarsButton button;
	public Transform buttonsGroup;

	private string labelText;


	void Awake(){
		// Cached once so each OnEnable can restore the label after a previous status message.
		labelText = storeStatus.text;
	}

	void OnEnable(){
		SetStoreStatusText (labelText);

		VCore vcore = VCore.get ();
		vcore.getInAppAdsData(delegate(StoreProduct product, string error){
			if (error == null) {
				button.product = product;
				SetStoreStatusText (string.Empty,true);
			}
			else
			{
				// On error the buttons stay hidden because OnEnable already hid them.
				storeStatus.text = error;
			}
		});
	}

	void SetStoreStatusText(string txt, bool active = false){
		buttonsGroup.gameObject.SetActive (active);
		storeStatus.text = txt;
	}

	public void LoadingStoreStatus(){
		SetStoreStatusText ("Loading ...");
	}

	public void PurchaseFailedStoreStatus(){
		SetStoreStatusText ("Could not make purchase.\nPlease try again later!");
	}

	public void RestorePurchases(){
		LoadingStoreStatus ();
		VCore vcore = VCore.get ();
		vcore.restorePurchases ();

		SoundController.Instance.PlayButtonOK ();
	}
}
