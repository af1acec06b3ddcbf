/*
 * Drives the home screen. The tap-to-play prompt fades out while a submenu drawer is open and
 * fades back in when it closes, and its scale pulses. Either the remove-ads button or the store
 * button is shown, depending on whether VCore will show ads. On phones (not tablet, PC or TV) the
 * multiplayer button is hidden and the prompt text is rewritten. The prompt is also centred
 * horizontally, with x zeroed in both orientation layouts so that a rotation keeps it centred.
 */
using UnityEngine;
using UnityEngine.UI;
using Verto;

public class MainHomeHelper : MonoBehaviour {

    public CanvasGroup tapToPlayPrompt;
    public RectTransform MultiplayerButton;
    public RectTransform RemoveAdsButton;
    public RectTransform StoreStarsButton;

    bool drawerOpen;

	void Awake()
    {
        drawerOpen = false;
	}

    public bool animatePlayButton = true;

    void OnEnable()
    {
        // Every showing starts with the drawer closed and the prompt visible.
        drawerOpen = false;
        UpdateButtons();

        VCore core = VCore.get ();
        bool isTV = core.isPlatformTV ();
        bool isPC = core.isPlatformStandalone ();
        bool isTablet = core.isPlatformTablet ();
        bool isMobile = !isTablet && !isPC && !isTV;
        if (isMobile)
        {
			MultiplayerButton.gameObject.SetActive (false);
			Text tapToPlayPromptText = tapToPlayPrompt.GetComponentInChildren<Text> ();

			if (tapToPlayPromptText) {
				tapToPlayPromptText.text = "TAP TO PLAY";
			}

			Vector3 currentPromptPos = tapToPlayPrompt.GetComponent<RectTransform> ().anchoredPosition3D;
			tapToPlayPrompt.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(0f, currentPromptPos.y, currentPromptPos.z);
			UIOrientationController orientationController = tapToPlayPrompt.GetComponent<UIOrientationController>();
			orientationController.portraitRectAnchoredPosition3D.x = 0f;
			orientationController.landscapeRectAnchoredPosition3D.x = 0f;
        }
    }

	void Update()
	{
		float targetAlpha = drawerOpen ? 0.0f : 1.0f;
		float currentAlpha = tapToPlayPrompt.alpha;
		
		if(currentAlpha != targetAlpha)
		{
            // Unscaled time keeps the fade running when Time.timeScale is 0; at 2 units per second
            // a full fade takes half a second.
            tapToPlayPrompt.alpha = Mathf.MoveTowards(currentAlpha, targetAlpha, 2.0f * Time.unscaledDeltaTime);
		}

        if (animatePlayButton)
        {
            // PingPong goes 0 to 1 and back over two seconds, so the scale cycles between 0.9 and
            // 1.0.
            float scale = 0.9f + Mathf.PingPong(Time.time, 1) * 0.1f;
            tapToPlayPrompt.transform.localScale = new Vector3(scale,scale,1);
        }
	}

    public void ToggleSubmenuDrawer()
    {
        drawerOpen = !drawerOpen;
    }

    public void OrientationDidChange(ScreenOrientation orient)
    {
        // A rotation closes the drawer, which brings the prompt back.
        drawerOpen = false;
    }

    void UpdateButtons()
    {
        bool showAds = VCore.get().willShowAds();
        RemoveAdsButton.gameObject.SetActive(showAds);
        StoreStarsButton.gameObject.SetActive(!showAds);
    }

}
