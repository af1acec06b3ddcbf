/*
 * Shows one star pack's price when enabled. When tapped, it starts the purchase through VCore,
 * asks its ancestors by message to show the loading status, and plays the OK sound.
 */
using UnityEngine;
using UnityEngine.UI;
using Verto;
using NativeComm.components.store;

public class UIStoreStarsButton : MonoBehaviour {

	public UIStorePriceController price;
	public StoreProduct product;

	void OnEnable () {
		price.SetPrice(product.price);
	}

	public void BuyProduct () {
		VCore.get().buyProduct(product);
		gameObject.SendMessageUpwards("LoadingStoreStatus");
		SoundController.Instance.PlayButtonOK();
	}
}
