/*
 * Holds the game's one-shot audio sources and a static handle to the last instance that ran Awake,
 * falling back to GameController's reference if none has. Muting applies to the music controller,
 * to the AudioSources on this object and its active children, and to GameController's stored flag.
 */
using UnityEngine;

public class SoundController : MonoBehaviour {
	
	public AudioSource starSource, bestSource, deathSource, buttonAccept, buttonCancel;

	static SoundController instance;

	void Awake()
	{
		instance = this;
	}

	public static SoundController Instance
	{
		get
		{
			// Covers calls that arrive before this object's Awake has run.
			if (instance == null)
			{
				instance = GameController.Instance.soundController;
			}
			return instance;
		}
	}
	
	// Use this for initialization
	void Start () {
		// Applies the stored mute setting once at start.
		bool mute = GameController.Instance.muteMusic;
		SetAudioSourcesMuted(mute);
	}

	public void PlayStarSound()
	{
		starSource.Play ();
	}

	public void PlayHiScoreSound()
	{
		bestSource.Play ();
	}

	public void PlayDeathSound()
	{
		deathSource.Play ();
	}

	public void PlayButtonOK()
	{
		buttonAccept.Play ();
	}

	public void PlayButtonClose()
	{
		buttonCancel.Play ();
	}

	public void SetAudioSourcesMuted(bool mute)
	{
		GameController.Instance.musicController.SetAudioSourcesMuted (mute);
		AudioSource[] sources = transform.GetComponentsInChildren<AudioSource>();
		foreach (AudioSource source in sources)
		{
			source.mute = mute;
		}
		
		GameController.Instance.muteMusic = mute;
	}

}
