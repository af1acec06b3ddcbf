/*
 * Toggles music muting and keeps two icons in line with GameController's muteMusic flag, reading
 * it again on enable and after each toggle.
 */
using UnityEngine;

public class UISoundButton : MonoBehaviour {

	public Transform iconOn;
	public Transform iconOff;

	void OnEnable () {
		UpdateSoundIcon(GameController.Instance.muteMusic);
	}

	/// <summary>
	/// The argument is the mute flag, so true shows iconOff.
	/// </summary>
	void UpdateSoundIcon (bool isOn) {
		iconOn.gameObject.SetActive(!isOn);
		iconOff.gameObject.SetActive(isOn);
	}

	public void SoundOnOff () {
		SoundController.Instance.SetAudioSourcesMuted(!GameController.Instance.muteMusic);
		UpdateSoundIcon(GameController.Instance.muteMusic);
	}
}
