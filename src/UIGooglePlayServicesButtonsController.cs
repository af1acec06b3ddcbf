/*
 * On start, shows the game-services button when VCore reports game services and the alternative
 * button otherwise.
 */
using UnityEngine;
using Verto;



public class UIGooglePlayServicesButtonsController : MonoBehaviour {

	public Transform playServicesButton;
	public Transform alternativeButton;


	// Use this for initialization
	void Start () {
		if (VCore.get().hasGameServices ()) {
            playServicesButton.gameObject.SetActive(true);
		} else {
            alternativeButton.gameObject.SetActive(true);
		}
	}
}
