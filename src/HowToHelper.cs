using UnityEngine;
using Verto;

public class HowToHelper : MonoBehaviour {

    public RectTransform touchTutorial;
    public RectTransform desktopTutorial;
    public RectTransform tvTutorial;

    void OnEnable ()
    {
        VCore core = VCore.get ();
        touchTutorial.gameObject.SetActive (false);
        desktopTutorial.gameObject.SetActive (false);
        tvTutorial.gameObject.SetActive (false);

        if (core.isPlatformStandalone ()) {
            desktopTutorial.gameObject.SetActive (true);
        } else if (core.isPlatformTV ())
        {
            tvTutorial.gameObject.SetActive(true);
        } else
        {
            touchTutorial.gameObject.SetActive(true);
        }
	}
	/// <summary>
	/// Any tap, click or Fire1 press goes back to the home screen; a Cancel press is left to
	/// UIController.CloseCurrentScreen, which also goes home from here.
	/// </summary>
	void Update()
	{
		bool tapped = Input.touchCount > 0 && Input.touches[0].phase == TouchPhase.Began;
		bool fired = Input.GetButtonDown("Fire1");
		bool mouse = Input.GetMouseButtonDown(0);
		
		if (tapped || fired || mouse)
		{
			UIController.SharedInstance().ToggleScreen(GameScreens.MainHome, true);
		}
	}

}
