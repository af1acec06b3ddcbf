/*
 * Routes button taps to GameController, SoundController or the VCore service, and manages the
 * UIScreen children that make up the menus. Awake collects all screens and deactivates them.
 * ToggleScreen then shows a screen by hiding every other visible screen except those in its
 * overdub list, and afterwards sets ads, tablet orientation and the sleep timeout from the result.
 * GetCurrentScreen picks the topmost visible screen, which drives back navigation in
 * CloseCurrentScreen and keyboard focus. Each frame CheckKeysInput switches between pointer mode
 * and key or gamepad mode, recoloring button highlights and moving focus to the current screen's
 * first button.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using NativeComm.components.store;
using Verto;

//Controller que administra los botones del juego
public class UIController : MonoBehaviour
{
    /// <summary>
    /// Highlight color that buttons get only in key mode; leaving key mode resets every highlight
    /// to white.
    /// </summary>
    public Color buttonHighlightedColor;
    public UICountDown uiCountDown;

    /// <summary>
    /// True while navigation is by keys or axes, false for pointer or touch; CheckKeysInput
    /// switches it, and UIScreen and UIScrollController read it to decide focus and scrolling.
    /// </summary>
    [HideInInspector]
    public bool keysInput;

    /// <summary>
    /// Every UIScreen under this object in hierarchy order, filled once in Awake; GetCurrentScreen
    /// depends on this order.
    /// </summary>
    private UIScreen[] screens;
    /// <summary>
    /// Render target reused by GetFXSnapshot and created again whenever the screen size changes.
    /// </summary>
    private RenderTexture fxTexture;

    public int globalShadowAlpha = 50;


	#region accions
	public void TappedPlay()
	{
        GameController.Instance.StartGame ();

        SoundController.Instance.PlayButtonOK ();
	}

	public void TappedMultiplayer()
	{
		//Inicio juego multiplayer
		GameController.Instance.SelectMultiplayerGame ();

		SoundController.Instance.PlayButtonOK ();
	}

	public void TappedStartMultiplayerGame()
	{
		//Inicio juego multiplayer
		GameController.Instance.StartMultiplayerGame ();

		SoundController.Instance.PlayButtonOK ();
	}



    public void TappedHomeMain()
	{
        GameController.Instance.MainHome();

        SoundController.Instance.PlayButtonOK ();
	}
    /// <summary>
    /// Each store or menu button opens its screen through ToggleScreen, which also hides the other
    /// visible screens.
    /// </summary>
    public void TappedStoreTrails()
    {
		ToggleScreen (GameScreens.StoreTrails, true);

        SoundController.Instance.PlayButtonOK ();
    }
    public void TappedStoreStars()
    {
        ToggleScreen(GameScreens.StoreStars, true);

        SoundController.Instance.PlayButtonOK ();
    }
    public void TappedMoreGames()
    {
        ToggleScreen(GameScreens.MoreGames, true);

        SoundController.Instance.PlayButtonOK ();
    }
    public void TappedRemoveAds()
    {
        ToggleScreen(GameScreens.RemoveAds, true);

        SoundController.Instance.PlayButtonOK ();
    }
		
    public void TappedOptions()
    {
		ToggleScreen (GameScreens.Options, true);

        SoundController.Instance.PlayButtonOK ();
    }
	public void TappedSound()
	{
		//empty
	}
    public void TappedAchievements()
    {
		SoundController.Instance.PlayButtonOK ();
		VCore vcore = VCore.get();
		vcore.showAchievements();
    }
    public void TappedLeaderboards()
    {
        SoundController.Instance.PlayButtonOK();
        VCore vcore = VCore.get();
        vcore.showScores();
    }
    public void TappedShare()
    {
		SoundController.Instance.PlayButtonOK ();
		VCore vcore = VCore.get();
		// Sharing from the Options screen passes true; from any other screen it passes false.
		bool post_share = false;
		UIScreen curScreen = GetCurrentScreen();
		if (curScreen.screenId == GameScreens.Options) 
			post_share = true;
			
		vcore.share(post_share);
    }
    public void TappedClose()
    {
        CloseCurrentScreen();

        SoundController.Instance.PlayButtonClose ();
    }
	public void TappedContinue()
	{
		GameController.Instance.GameContinue ();
		SoundController.Instance.PlayButtonOK ();
	}
	public void TappedCredits()
	{
		SoundController.Instance.PlayButtonOK ();
		ToggleScreen (GameScreens.Credits, true);
		VCore vcore = VCore.get();
		vcore.onCreditsOpened();
	}

	public void TappedToggleSubmenuDrawer()
	{
		UIScreen screen = GetCurrentScreen ();

		// The drawer exists only on the home screen; a tap anywhere else is ignored and plays no
		// sound.
		if (screen.screenId == GameScreens.MainHome)
		{
			screen.GetComponent<MainHomeHelper> ().ToggleSubmenuDrawer ();

			SoundController.Instance.PlayButtonOK ();
		}
	}

	public void TappedCobraRunGame()
	{
		VCore vcore = VCore.get();
		vcore.openCobraRun();
	}

	public void TappedMiniGameLeaderboard()
	{
		VCore vcore = VCore.get();
		vcore.showMiniGameScores();
	}

	public void TappedHowToPlayOK()
	{
		ToggleScreen (GameScreens.MainHome, true);
	}
    #endregion

    #region singleton
    /// <summary>
    /// Set in Awake, so SharedInstance returns null until then; if several instances exist, the
    /// last Awake wins.
    /// </summary>
    static UIController instance = null;

	public static UIController SharedInstance(){
		return instance;		
	}
    #endregion
	void Awake(){
		instance = this;

        // Requires at least one UICountDown under this object, active or not, or indexing [0]
        // fails.
        uiCountDown = GetComponentsInChildren < UICountDown>(true)[0];

        //inactivo todas las pantallas
        screens = GetComponentsInChildren<UIScreen>(true);
        // Screens start inactive; UIScreen.Toggle(true) reactivates a screen's GameObject when it
        // is shown.
        foreach (UIScreen screen in screens) {
			screen.gameObject.SetActive(false);
		}
    }

    private void Update()
    {
        CheckKeysInput();
    }

    /// <summary>
    /// Called when leaving key mode, so pointer hovering no longer shows the key-mode highlight.
    /// </summary>
    public void ResetAllButtonsHighlightedColor()
    {
        // Make all buttons as if they were not highlighted:
        Button[] buttons = this.transform.GetComponentsInChildren<Button>(true);
        foreach (Button b in buttons)
        {
            ColorBlock cb = b.colors;
            cb.highlightedColor = Color.white;
            b.colors = cb;
        }
    }

    public void SetAllButtonsHighlightedColor()
    {
        // Make all buttons to be highlighted with the parameter color:
        Button[] buttons = this.transform.GetComponentsInChildren<Button>(true);
        foreach (Button b in buttons)
        {
            ColorBlock cb = b.colors;
            cb.highlightedColor = buttonHighlightedColor;
            b.colors = cb;
        }
    }

    /// <summary>
    /// Colors buttons created after key mode began, such as those UIOptionsController instantiates,
    /// which SetAllButtonsHighlightedColor did not reach; in pointer mode it does nothing.
    /// </summary>
    public void SetButtonsHighlightedColorByUI(Transform uiGroup)
    {
        if (!keysInput) {
            return;
        }
        Button[] buttons = uiGroup.GetComponentsInChildren<Button>(true);
        foreach (Button b in buttons)
        {
            ColorBlock cb = b.colors;
            cb.highlightedColor = buttonHighlightedColor;
            b.colors = cb;
        }
    }

	public UIScreen GetCurrentScreen(){
        // Scans from the last screen backward, so when a screen and the screens under it are both
        // visible, the one later in the hierarchy counts as current; returns null if no screen is
        // visible.
        for (int n = screens.Length - 1; n >= 0; n--)
        {
            UIScreen scr = screens[n];
            if (scr.IsVisible()) {
                return scr;
            }
		}
		return null;
	}

	/// <summary>
	/// Returns the first screen with that id, or null if there is none.
	/// </summary>
	public UIScreen FindScreenById(GameScreens screenId)
	{
		foreach(UIScreen scr in screens){
			if (scr.screenId == screenId) {
				return scr;
			}
		}
		return null;
	}


    public void ToggleScreen(GameScreens screenId, bool visible)
    {
		UIScreen screen = FindScreenById(screenId);
		if (screen == null) {
			return;
		}
        // If the screen is already in the requested state, nothing changes, including ads,
        // orientation and sleep.
        if (screen.IsVisible() == visible) return;
        if (visible) {
            // Hides every visible screen except those in the new screen's overdub list, which stay
            // visible underneath it.
            HideVisibleScreens(screen.overdub);
        }
        screen.Toggle(visible);

		VCore vcore = VCore.get();
		// Ads follow the resulting top screen. Showing MainHome or GameOver turns ads on directly;
		// in any other case the current screen after the change decides. For example, hiding a
		// popup that sat over MainHome leaves MainHome current, so ads show again.
		if (visible && ScreensNeedsAds(screenId))
		{
			vcore.showAds();
		}
		else 
		{
			UIScreen curScreen = GetCurrentScreen();
			if (curScreen != null && ScreensNeedsAds(curScreen.screenId) )
			{
				vcore.showAds ();
			}
			else
			{
				vcore.hideAds ();
			}
		}	

		// On tablets the multiplayer screens are locked to portrait with autorotation off; any
		// other screen restores free rotation.
		if (GameController.Instance.mode == GameController.modes.Tablet) {

			bool autorotate = true;
			if (IsMultiplayerScreen (screenId)) {
				Screen.orientation = ScreenOrientation.Portrait;
				autorotate = false;
			} else {
				Screen.orientation = ScreenOrientation.AutoRotation;
				autorotate = true;
			}
			Screen.autorotateToPortraitUpsideDown = autorotate;
			Screen.autorotateToPortrait = autorotate;
			Screen.autorotateToLandscapeRight = autorotate;
			Screen.autorotateToLandscapeLeft = autorotate;
		}

		if (visible && screenId == GameScreens.GamePlay) {
			// Only gameplay keeps the display awake.
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
		} else {
			// Any other change, including hiding GamePlay, returns the display to the system sleep
			// setting.
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
		}
    }

	/// <summary>
	/// Renders the main camera, with its effect T on and the canvas drawn through the camera, into
	/// fxTexture; the effect and the canvas mode are then put back.
	/// </summary>
	public RenderTexture GetFXSnapshot<T>() where T : MonoBehaviour
	{
		Camera cam = Camera.main;
		// Creates a texture that matches the screen, with a 24-bit depth buffer, on first use or
		// after a resize; otherwise the previous texture is reused and overwritten.
		if (fxTexture == null || fxTexture.width != Screen.width || fxTexture.height != Screen.height) {
			fxTexture = new RenderTexture(Screen.width, Screen.height, 24);
		}
		T fx = cam.GetComponent<T>();
		// Stores the effect's previous enabled state so it can be restored after the render.
		bool fxEnabled = fx != null && fx.enabled;
		if (fx != null) {
			fx.enabled = true;
		}
		// The canvas must render through the camera for the UI to appear in the snapshot; the
		// original mode is restored afterwards.
		bool useCameraOrig = ToggleCanvasRenderMode(true);
		cam.targetTexture = fxTexture;
		cam.Render();
		// Clearing the target makes the camera draw to the screen again.
		cam.targetTexture = null;
		ToggleCanvasRenderMode(useCameraOrig);
		if (fx != null) {
			fx.enabled = fxEnabled;
		}
		return fxTexture;
	}

	/// <summary>
	/// Returns whether the canvas was in ScreenSpaceCamera before the switch, so passing that value
	/// back restores either camera mode or overlay.
	/// </summary>
	private bool ToggleCanvasRenderMode(bool useCamera){
		Canvas canvas = GetComponent<Canvas>();
		bool useCameraOrig = (canvas.renderMode == RenderMode.ScreenSpaceCamera);
		if (useCamera) {
			canvas.renderMode = RenderMode.ScreenSpaceCamera;
			canvas.worldCamera = Camera.main;
		}
		else{
			canvas.renderMode = RenderMode.ScreenSpaceOverlay;
		}
		return useCameraOrig;
	}

	/// <summary>
	/// Hides all the visible screens
	/// </summary>
	/// <param name="except">Do not hide these screens</param>
	private void HideVisibleScreens(List<GameScreens> except = null)
	{
        foreach (UIScreen scr in screens)
		{
			if (scr.IsVisible())
			{
				if (except != null)
				{
					if(except.Contains(scr.screenId)){
						continue;
					}
				}
				scr.Toggle(false);
			}
		}
	}

	/// <summary>
	/// Only MainHome and GameOver carry ads.
	/// </summary>
	public bool ScreensNeedsAds(GameScreens screenId){
		switch (screenId) {
			case GameScreens.MainHome:
				return true;
			case GameScreens.GameOver:
				return true;
			default:
				return false;
		}
	}

	/// <summary>
	/// These three screens count as multiplayer for tablet orientation and for back navigation.
	/// </summary>
	public bool IsMultiplayerScreen(GameScreens screenId){
		switch (screenId) {
            case GameScreens.MultiplayerGamePlay:
                return true;
            case GameScreens.SelectInput:
                return true;
            case GameScreens.MultiplayerGameOver:
                return true;
            default:
                return false;
		}
	}

	public void UpdateUIOrientation(string orient){
		// Each controller is called without traverse, because GetComponentsInChildren already
		// returns every nested controller, this object's own included.
		UIOrientationController[] orCtrlAll = transform.GetComponentsInChildren<UIOrientationController>(true);
		foreach (UIOrientationController orCtrl in orCtrlAll) {
			orCtrl.UseValues( orient );
		}
	}

	public void ApplyValues(string orient){
		// Saves each controller's current RectTransform layout as its values for orient.
		UIOrientationController[] orCtrlAll = transform.GetComponentsInChildren<UIOrientationController>(true);
		foreach (UIOrientationController orCtrl in orCtrlAll) {
			orCtrl.ApplyValues( orient );
		}
	}

	public void UseValues(string orient){
		UIOrientationController[] orCtrlAll = transform.GetComponentsInChildren<UIOrientationController>(true);
		foreach (UIOrientationController orCtrl in orCtrlAll) {
			orCtrl.UseValues( orient );
		}
	}

	/// <summary>
	/// Handles back or close on the top screen: MainHome quits the app, GamePlay passes it to
	/// GameController, MultiplayerGamePlay ignores it, game-over, pause and the other multiplayer
	/// screens go home, MoreGames and Credits return to Options, and any other screen is closed.
	/// </summary>
	public void CloseCurrentScreen(){
		UIScreen screen = GetCurrentScreen ();
		if (screen == null) {
			return;
		}

		if (screen.screenId == GameScreens.MainHome) {
			Application.Quit ();
		} else if (screen.screenId == GameScreens.GamePlay) {
			GameController.Instance.OnBackDuringGamePlay ();
		} else if (screen.screenId == GameScreens.MultiplayerGamePlay) {
            // This check must come before the IsMultiplayerScreen branch, because
            // MultiplayerGamePlay also counts as a multiplayer screen and would otherwise go home.
            return;
		} else if (screen.screenId == GameScreens.GameOver || IsMultiplayerScreen(screen.screenId)) {
			TappedHomeMain ();
        } else if (screen.screenId == GameScreens.PauseMenu) {
			TappedHomeMain ();
		} else if (screen.screenId == GameScreens.MoreGames || screen.screenId == GameScreens.Credits) {
			ToggleScreen (GameScreens.Options, true);
		} else {
			GameScreens closingId = screen.screenId;
			// A screen with no overdub goes home. Showing MainHome already hides it unless
			// MainHome's overdub keeps it visible, and the hide below then covers that case.
			if (screen.overdub.Count == 0) {
				ToggleScreen (GameScreens.MainHome, true);
			} else {
				bool someVisible = false;
				foreach (GameScreens id in screen.overdub) {
					// Every id in overdub must match a screen, because FindScreenById returns null
					// otherwise.
					if (FindScreenById (id).IsVisible ()) {
						someVisible = true;
					}
				}
				// If none of the screens it sat over is still visible, closing it would leave
				// nothing shown, so MainHome is shown instead.
				if (!someVisible) {
					ToggleScreen (GameScreens.MainHome, true);
					return;
				}
			}
			// Hiding the screen reveals the visible overdub screen beneath it, and ToggleScreen
			// recomputes ads from that screen.
			ToggleScreen (closingId, false);
		}
	}

    private void CheckKeysInput()
    {
        if (!keysInput)
        {   // get from mouse input to button input:
            // The two axes are summed before taking the absolute value, so only a nonzero sum
            // counts; for example, Horizontal 0.5 and Vertical 0 gives 0.5.
            bool inputAxis = (Mathf.Abs(Input.GetAxis("Horizontal") + Input.GetAxis("Vertical")) > 0);
            if (Input.anyKeyDown || inputAxis) {
                // Check if the button pressed are not from the cancel button:
                if (!MouseInput() && !Input.GetButtonDown("Cancel")) {
                    keysInput = true;
                    SetAllButtonsHighlightedColor();
                    // Only the current screen buttons are focused:
                    if (GetCurrentScreen() != null) {
                        GetCurrentScreen().SetFirstSelectedButton();
                    }
                }
			}
           
        }
        else
        {   // get back from button input to mouse input:
            // Any touch or held mouse button switches back to pointer mode.
            if (Input.touchCount > 0 || MouseInput()){
                ResetAllButtonsHighlightedColor();
                keysInput = false;
            }
            GameObject selectedBtn = GameController.Instance.GetEventSystemCurrentSelectedButton();
            // Still in key mode, but focus is on a button that is no longer active, for example
            // because its screen was hidden, so focus moves to the current screen's first button.
            if (keysInput && GetCurrentScreen() != null && selectedBtn != null && !selectedBtn.activeInHierarchy) {
                GetCurrentScreen().SetFirstSelectedButton();
            }
        }
	
    }

    /// <summary>
    /// True while the left, right or middle mouse button is held.
    /// </summary>
    private bool MouseInput(){
		if (Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetMouseButton(2))
        {
            return true;
        }
        return false;
    }
}
