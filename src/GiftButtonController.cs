/*
 * Shows and claims a star gift. On enable it displays the core's gift amount as "+N" and resets
 * the button; a click disables the button, plays the gift animation and reports the tap to the
 * core.
 */
using UnityEngine;
using UnityEngine.UI;
using Verto;

public class GiftButtonController : MonoBehaviour {

	public Animator anim;
	public Button button;
	public Text txtStars;

	int starsNum;

	void OnEnable () {
		SetStars ();
		button.interactable = true;
		anim.Play ("Idle");
	}

	void SetStars ()
	{
		starsNum = VCore.get ().getGiftStars ();
		txtStars.text = "+" + starsNum.ToString ();
	}

	public void Click () {
		// The button stays disabled until the object is enabled again.
		button.interactable = false;
		anim.Play ("Gift Anim");
		AddStarsToPlayer ();
        SoundController.Instance.PlayButtonOK();
	}

	public void AddStarsToPlayer () {
		VCore.get ().onGiftTapped ();
	}
}
