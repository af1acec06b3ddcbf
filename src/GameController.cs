/*
 * Central scene controller. It owns the list of PlayerController instances, reacts to callbacks
 * from the VCore service and moves the game between home, play, pause, save-me and game-over
 * screens through UIController. Setup waits on two events, Unity's Start and the asynchronous core
 * init started in Awake, and InitializeScene runs its body only after both. A round goes from
 * StartGame or StartMultiplayerGame to LevelController.StartGame. When a player leaves the path,
 * OnPlayerOutsidePath scores the others, stops play and reaches GameOver through a timed Invoke.
 * State is saved to the core when the app pauses, and on game over when the core asks for it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Verto;
using static InputHelper;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using NativeComm.storage;

public class GameController : MonoBehaviour {


    public Transform playerPFB;
    public ParticleSystem newBestParticle;

    public bool autoPlay = false;

    public Text[] scoreLabels;
    public Text[] starLabels;

    public UIBestScore bestScoreController;

    [HideInInspector]public LevelController levelController;
    public ColorController colorController;
    public SoundController soundController;
    public MusicController musicController;

    public enum modes {
        Editor,
        Player,
        Mobile,
        Tablet
    };
    public modes mode = modes.Editor;

    private static GameController instance;
    public static GameController Instance
    {
        get
        {
            if (instance == null) {
                // Lazy lookup covers calls that arrive before Awake assigns instance.
                instance = GameObject.FindObjectOfType<GameController>();
            }
            return instance;
        }
    }

    public EventSystem eventSystem
    {
        get
        {
            return UnityEngine.EventSystems.EventSystem.current;
        }
    }

    void Awake() {
        instance = this;
        Application.targetFrameRate = 60;
        // Core init completes through a callback. Setting hasInitCore and calling InitializeScene
        // makes setup wait for both this callback and Start.
        VCore.get().initCore(delegate() {
            hasInitCore = true;
            InitializeScene();
        });
    }

    /// <summary>
    /// Editor platforms map to Editor. Otherwise TV or standalone maps to Player, tablet to Tablet
    /// and anything else to Mobile.
    /// </summary>
    void CheckMode() {
        if( Application.platform == RuntimePlatform.WindowsEditor || 
            Application.platform == RuntimePlatform.OSXEditor)
        {
            mode = modes.Editor;
        }
        else {
            VCore core = VCore.get();
            if (core.isPlatformTV() || core.isPlatformStandalone()) {
                mode = modes.Player;
            } else if (core.isPlatformTablet()) {
                mode = modes.Tablet;
			} else {
                mode = modes.Mobile;
            }
        }
    }
    bool hasInitCore = false;
    bool hasStarted = false;
    public string buildVersion;

    void Start() {
        hasStarted = true;
        InitializeScene();
    }

    void InitializeScene() {
        // Called from both Start and the core-init callback; whichever arrives second passes this
        // check and performs the setup.
        if (hasStarted && hasInitCore) {

            VCore core = VCore.get();
            CheckMode();

            // A successful purchase closes the current screen. On failure, the
            // PurchaseFailedStoreStatus message goes to the current screen only if it is
            // StoreStars or RemoveAds.
            core.setInAppCallback(delegate(bool status, string productId) {
                if (status) {
                    UIController.SharedInstance().CloseCurrentScreen();
                } else {
                    UIScreen screen = UIController.SharedInstance().GetCurrentScreen();
                    if (screen == UIController.SharedInstance().FindScreenById(GameScreens.StoreStars)) {
                        screen.gameObject.SendMessage("PurchaseFailedStoreStatus");
                    }
                    if (screen == UIController.SharedInstance().FindScreenById(GameScreens.RemoveAds)) {
                        screen.gameObject.SendMessage("PurchaseFailedStoreStatus");
                    }
                }

            });

            core.setScoreAndStarsUpdatedCB(delegate(int score, int oldScore, bool isNewBest) {
                UpdateCurrentScore(score, oldScore, isNewBest);
            }, delegate(int stars) {
                UpdateStars(stars);
            });

            // Drops to 10 fps while the core reports a pause and returns to 60 on resume.
            core.setActivityCallback(delegate(bool pause) {
                Application.targetFrameRate = pause ? 10 : 60;
            });
            // levelController must be found before CreatePlayer, which attaches the new player to
            // it.
            levelController = GetComponentInChildren<LevelController>();
            CreatePlayer();

            bool wasRestoredFromSavedState = false;
            if (core.hasSavedGameState()) {
                string gameState = core.getSavedGameState();
                // Restoring can fail; wasRestoredFromSavedState then stays false and the
                // fresh-start path below runs.
                wasRestoredFromSavedState = levelController.InitializeLevelWithState(gameState, core.isSavedGameStateInDiedCondition());

                if (wasRestoredFromSavedState == true) {
                    core.onGameRestoredFromSavedState();
                    // A restored round jumps straight to its saved color index, with no
                    // transition.
                    colorController.ResetColorSet(false, levelController.GetColorIndex());
                    GetPlayer().AlignCamera();

                    // A state saved in the died condition reopens on the game-over screen with the
                    // player deactivated; any other restored state opens paused.
                    if (core.isSavedGameStateInDiedCondition()) {
                        GetPlayer().Deactivate(false);
                        UIController.SharedInstance().ToggleScreen(GameScreens.GameOver, true);
                    }
                    else {
                        PauseGame();
                    }
                } else {
                    // A saved state that can't be restored is overwritten with null before the
                    // fresh start.
                    core.saveGameState(null, true);
                }
            }
            if (!wasRestoredFromSavedState) {
                GameScreens startScreen = GameScreens.MainHome;

                Storage publicStorage = core.getPublicStorage();

                // A missing key defaults to true, so the first launch shows HowToPlay once and
                // then stores false.
                bool firstLaunch = publicStorage.get("firstLaunch", true);
                if (firstLaunch) {
                    startScreen = GameScreens.HowToPlay;
                    publicStorage.set("firstLaunch", false);
                    publicStorage.commit();
                }

                UIController.SharedInstance().ToggleScreen(startScreen, true);
                musicController.TransitionToMainMenu();
                colorController.ResetColorSet(false, 0);
                levelController.BuildLevel();
            }


            // Runs on both paths, so the labels show the core's values even before any update
            // callback fires.
            UpdateCurrentScore(core.getCurrentScore());
            UpdateStars(core.getStarsCount());

            if (VCore.get().isPlatformStandalone()) {
                // Only standalone builds poll for full-screen changes.
                StartCoroutine(FullScreenListener());
            }
        }
    }

    /// <summary>
    /// Holds at most one controller per PlayerId, because CreatePlayer first destroys any existing
    /// one with the same id.
    /// </summary>
    List<PlayerController> players = new List<PlayerController>();

    /// <summary>
    /// Linear search that returns null when no player has the id.
    /// </summary>
    public PlayerController GetPlayer(int playerId = 0) {
        foreach (var item in players) {
			if (item.PlayerId == playerId)
				return item;
		}
		return null;
    }

    public PlayerController player { get { return GetPlayer(); } }

    /// <summary>
    /// The place of player 0's shown skin among its skins.
    /// </summary>
    public int PlayerIndex {
        // Returns -1 when there is no player 0 or when none of its skin prefabs is active.
        get { return player != null ? player.skinPrefabs.FindIndex(t => t.gameObject.activeSelf) : -1; }
        set { if (player != null) player.ActivateSkinPrefab(value); }
    }

    public int GetPlayersCount() {
        return players.Count;
    }

    void DestroyPlayer(PlayerController player, bool detachPlayer) {
        if (player == null)
			return;

        // Removed from the list before Destroy so that GetPlayer no longer finds it. Unity defers
        // Destroy to the end of the frame, so PlayerId can still be read for the detach.
        players.Remove(player);
        Destroy(player.gameObject);
        if (detachPlayer)
			levelController.DetachPlayer(player.PlayerId);

        // The remaining players' cameras are refreshed because the player count has changed.
        UpdatePlayerCameras();
			
    }

    void UpdatePlayerCameras() {
        foreach (var item in players) {
            item.cam.UpdateCamera();
        }
    }

    /// <summary>
    /// Replaces any player with the same id, and detachPlayer also detaches the old one from the
    /// level. The new player is attached to levelController and added to players, so
    /// levelController must already be set.
    /// </summary>
    void CreatePlayer(int playerId = 0, bool detachPlayer = false, bool randomSkin = false) {
        DestroyPlayer(GetPlayer(playerId), detachPlayer);

        Transform player = Instantiate(playerPFB, Vector3.zero, Quaternion.identity);

        PlayerController controller = player.GetComponent<PlayerController>();
		controller.randomSkin = randomSkin;
        controller.CreateCamera();

        controller.PlayerId = playerId;

        levelController.AttachPlayer(controller);
        players.Add(controller);
    }
    
    /// <summary>
    /// Does nothing unless player 0 exists.
    /// </summary>
    public void StartGame() {
        if (GetPlayer(0) != null) {
            ResetScore();
            VCore.get().onGameStart();
            Application.targetFrameRate = 60;
            UIController.SharedInstance().ToggleScreen(GameScreens.GamePlay, true);

            musicController.advance = true;
            musicController.GameDidStart();

            musicController.TransitionToGameplay();
			
			GetPlayer(0).cam.UpdateCamera();
            GetPlayer(0).playerState = PlayerController.playerStates.Active;
            // The level starts 0.5 s later through Invoke by method name, so renaming
            // LevelControllerStartGame means changing this string too.
            Invoke("LevelControllerStartGame", 0.5f);
        }
    }

    void LevelControllerStartGame() {
        levelController.StartGame();
    }

    public void SelectMultiplayerGame() {
        ResetScore();
        Application.targetFrameRate = 60;
        // Both players are recreated with random skins and detached from the old level before it
        // is rebuilt.
        CreatePlayer(0, true, true);
        CreatePlayer(1, true, true);
        levelController.BuildLevel();
        UIController.SharedInstance().ToggleScreen(GameScreens.SelectInput, true);
    }

    public void StartMultiplayerGame() {
        UIController.SharedInstance().ToggleScreen(GameScreens.MultiplayerGamePlay, true);

        // Players become Active and the level starts only when the countdown reports that it has
        // finished.
        StartCoroutine(UIController.SharedInstance().uiCountDown.Coroutine(delegate(bool isFinish){
            if (isFinish) {
                foreach (var player in players) {
				    player.playerState = PlayerController.playerStates.Active;
			    } 
                VCore.get().onGameStart(true);
                levelController.StartGame();

            }
        },3,"Start"));
    }

    void ResetScore() {
        foreach (var item in scoreLabels) {
            item.text = string.Empty;
        }
		
	}

    public void MainHome() {
        UIController.SharedInstance().ToggleScreen(GameScreens.GameOver, false);
        UIController.SharedInstance().ToggleScreen(GameScreens.MultiplayerGameOver, false);
        UIController.SharedInstance().ToggleScreen(GameScreens.SelectInput, false);

        // Leaves only player 0, recreated and hidden. AfterCreate shows it again, together with
        // the home screen, once the level rebuild calls back.
        DestroyPlayer(GetPlayer(1), true);
        CreatePlayer(0);
        // Resets player 0's input type; IsInputTypeAvailable checks the input types of the level's
        // players.
        levelController.GetPlayer(0).playerInputType = InputTypes.Default;
        GetPlayer().gameObject.SetActive(false);

        levelController.BuildLevel(true, AfterDestroy, AfterCreate);

    }
    void AfterDestroy() {
        musicController.TransitionToMainMenu();
    }
    void AfterCreate() {
        GetPlayer().gameObject.SetActive(true);
        UIController.SharedInstance().ToggleScreen(GameScreens.MainHome, true);

        VCore.get().saveGameState();
    }

    public int GetSaveMeStars() {
        return VCore.get().getSaveMeCost();
    }
	
	public bool IsSaveMeAvailable() {
		return VCore.get().isSaveMeAvailable();
	}
    public bool HasStarsForSaveMe() {
        return VCore.get().hasStarsForSaveMe();
    }

    public void SaveMe() {
        // Acts only once the player is Unactive. The core decides whether the save-me can start;
        // if it can't, the star store opens instead.
        if ( GetPlayer().playerState == PlayerController.playerStates.Unactive) {

            if (VCore.get().onGameStartFromSaveMe()) {
                GetPlayer().playerState = PlayerController.playerStates.Idle;
                UIController.SharedInstance().ToggleScreen(GameScreens.GamePlay, true);

                musicController.advance = true;
                musicController.GameDidStart();

                musicController.TransitionToGameplay();
                Application.targetFrameRate = 60;
                // A fresh player is created hidden, and PrepareSaveMe's callback then runs
                // DelayPlayerStart to show it and resume.
                CreatePlayer();
                GetPlayer().transform.gameObject.SetActive(false);
                levelController.PrepareSaveMe(delegate() {
                    StartCoroutine(DelayPlayerStart());
                });
            }
            else {
                UIController.SharedInstance().ToggleScreen(GameScreens.StoreStars, true);
            }
        }
        
    }

    public void MultiplayerContinue() {
        // Acts only when the level is stopped. Both players are recreated hidden and revived
        // together through PrepareSaveMe.
        if (LevelController.Instance.State == LevelController.LevelState.STOP) {
            VCore.get().onGameStart(true);
            foreach (var player in players) {
				player.playerState = PlayerController.playerStates.Idle;
			}
            UIController.SharedInstance().ToggleScreen(GameScreens.MultiplayerGamePlay, true);

            musicController.advance = true;
            musicController.GameDidStart();

            musicController.TransitionToGameplay();
			
            Application.targetFrameRate = 60;
            CreatePlayer(0, false, true);
            CreatePlayer(1, false, true);

            foreach (var player in players) {
				player.transform.gameObject.SetActive(false);
			}
            levelController.PrepareSaveMe(delegate() {
                StartCoroutine(DelayPlayerStart());
            });
        }
    }

    void LateUpdate() {
        // Runs every frame; with autoPlay on, the level tries a turn for every player.
        AndroidBackButtonListner();
        if (autoPlay) {
            foreach (var player in players) {
                levelController.TryAutoPlayTurnForPlayer(player.PlayerId);
            }
        }
    }

    /// <summary>
    /// Shows every player, waits 0.2 s, then activates them and starts the level. SaveMe,
    /// MultiplayerContinue and GameContinue all end here.
    /// </summary>
    IEnumerator DelayPlayerStart() {

        foreach (var player in players) {
			player.transform.gameObject.SetActive(true);
		}

        yield return new WaitForSeconds(0.2f);

        foreach (var player in players) {
			player.playerState = PlayerController.playerStates.Active;
		}
        levelController.StartGame();
    }


    /// <summary>
    /// Same revive path as SaveMe, but without the core's onGameStartFromSaveMe check, and it also
    /// hides the pause menu.
    /// </summary>
    public void GameContinue() {
        if (GetPlayer().playerState == PlayerController.playerStates.Unactive) {
            GetPlayer().playerState = PlayerController.playerStates.Idle;
            UIController.SharedInstance().ToggleScreen(GameScreens.PauseMenu, false);
            UIController.SharedInstance().ToggleScreen(GameScreens.GamePlay, true);
			
            musicController.advance = true;
			VCore.get().onGameStart();
            Application.targetFrameRate = 60;
            CreatePlayer();
            GetPlayer().transform.gameObject.SetActive(false);

            levelController.PrepareSaveMe(delegate() {
                StartCoroutine(DelayPlayerStart());
            });
        }
    }

    public int ColorCyclePoints = 10;
    public void OnPlayerOutsidePath(int playerId) {
        VCore core = VCore.get();
        core.onGameOver(true);

        // Only single-player rounds save state here, and only when the core asks for it.
        if (core.mustSaveStateOnGameOver() && players.Count == 1) {
            core.saveGameState(levelController.GetPersistentStateForPlayer(0), true);
        }
        // Every player other than the loser gains a win point; with players 0 and 1, player 1
        // leaving the path gives player 0 one point.
        foreach (var player in players) {
            if (player.PlayerId != playerId) {
                levelController.GetPlayer(player.PlayerId).winPoints++;
            }
			
		}
        StopGame(playerId);
    }

    void StopGame(int playerId = 0) {
        UIScreen screen = UIController.SharedInstance().GetCurrentScreen();
        // The multiplayer screen is told the loser's id before any player is deactivated.
        if (screen.screenId == GameScreens.MultiplayerGamePlay) {
            screen.transform.GetComponent<UIMultiplayerGamePlay>().InitStopGameUIByLoserId(playerId);
        }
        foreach (var player in players) {
            if (player.PlayerId == playerId) {
                player.Deactivate();  
                continue;
            }
            // Every other player keeps moving under autoplay for a short time before being
            // deactivated.
            StartCoroutine(AutoplayForPlayer(player.PlayerId));
        }
        musicController.TransitionToGameOver();
        // GameOver runs 2 s later when an interstitial will show and 1 s later otherwise; it is
        // invoked by name.
        Invoke("GameOver", VCore.get().willShowInterstitial() ? 2 : 1);
    }

    IEnumerator AutoplayForPlayer(int playerId) {
        float startTime = Time.time;
        PlayerGuidance pg = levelController.GetPlayer(playerId);
        // Always takes at least one step. It continues while UpdatePlayerPosition stays
        // non-negative, for up to 0.8 s, then clears the trailing tiles and deactivates the
        // player.
        do
        {
            int isOnPath = pg.UpdatePlayerPosition();
            if (isOnPath < 0) {
                break;
            }
            levelController.TryAutoPlayTurnForPlayer(playerId);
            yield return null;
        } while (Time.time - startTime < 0.8f);
        pg.DestroyTrailingTiles(true);
        pg.Player.Deactivate(true);

    }

    void PauseGame() {
        GetPlayer().Pause();
        LevelController.Instance.GamePaused();
        UIController.SharedInstance().ToggleScreen(GameScreens.PauseMenu, true);
        musicController.advance = false;
    }

    void GameOver() {// !!!! this is called by a timer
        // More than one player selects the multiplayer game-over screen.
        if (players.Count > 1) {
            UIController.SharedInstance().ToggleScreen(GameScreens.MultiplayerGameOver, true);
        }
        else {
            UIController.SharedInstance().ToggleScreen(GameScreens.GameOver, true);
        }
        musicController.advance = false;
    }

    /// <summary>
    /// Starts at negative infinity so that the first press always shows the toast.
    /// </summary>
    float lastBackTime = float.NegativeInfinity;
    public void OnBackDuringGamePlay() {
        // Presses count only while player 0 is Active.
        if (GetPlayer().playerState != PlayerController.playerStates.Active) {
            return;
        }

        // A second back press within 2 s of the previous one quits the round. Otherwise a toast is
        // shown. lastBackTime is updated on every call.
        if (Time.time - lastBackTime < 2.0f) {
            levelController.GameStopped();
            VCore.get().onGameOver(false);
            GetPlayer().Deactivate(true);
            musicController.advance = false;
            // On quit, a hidden player 0 is recreated and the level is rebuilt with the same
            // callbacks as MainHome, ending on the home screen.
            CreatePlayer();
            GetPlayer().transform.gameObject.SetActive(false);
            levelController.BuildLevel(true, AfterDestroy, AfterCreate);
        }
        else {
            VCore.get().showToast("Tap again to quit");
        }
        lastBackTime = Time.time;
    }

    public void OnPlayerMadeTurn(int playerId) {
        VCore.get().incrementScore();
    }

    public int GetPlayerStarsCount() {
        return VCore.get().getStarsCount();
    }

    public int GetPlayerBestScore() {
        return VCore.get().getBestScore();
    }

    void UpdateCurrentScore(int score, int oldScore = -1, bool isNewBest = false)
    {
        foreach (var item in scoreLabels) {
            item.text = score.ToString();
        }
        // A new best raises the badge flag, plays the particles and plays the hi-score sound.
        if (isNewBest) {
            bestScoreController.NewBestScore = true;
            newBestParticle.Play();
            soundController.PlayHiScoreSound();
        }
    }

    void UpdateStars(int stars = 0, bool animated = false) {
        foreach (var item in starLabels) {
            // Only labels active in the hierarchy animate; the rest are set directly.
            if (animated && item.gameObject.activeInHierarchy) {
                StartCoroutine(UpdateStarsCoroutine(item, stars));
            }
            else {
                item.text = stars.ToString();
            }
        }
    }

    IEnumerator UpdateStarsCoroutine(Text starLabel, int newStarsCount) {
        float duration = 3.0f;
        // The label text must parse as an int, or int.Parse throws.
        int currentStars = int.Parse(starLabel.text);
        // Counts up by one per frame until it reaches the new count or 3 s pass, then shows the
        // exact value. Going from "10" to 15 shows 11 to 15 over five frames. A lower target
        // breaks on the first frame.
        while(duration > 0) {
            duration -= Time.deltaTime;
            currentStars += 1;
            starLabel.text = currentStars.ToString();

            if (currentStars >= newStarsCount) {
                break;
            }
            yield return null;
        }
        starLabel.text = newStarsCount.ToString();

    }

	void AndroidBackButtonListner() {
		// A Cancel press, as set up in Unity's input settings, closes the current screen.
		if (Input.GetButtonDown("Cancel")) {
			UIController.SharedInstance().CloseCurrentScreen();
		}
	}

    public void OnStarPickup(Transform other) {
        other.gameObject.GetComponentInChildren<Animator>().Play("Star Pickup");
        other.GetComponentInChildren<Animator>().SetTrigger("Picked");

        VCore.get().incrementStars();
        soundController.PlayStarSound();
        // The 0.9 s delay lets the pickup animation play before the star is removed.
        Destroy(other.gameObject, 0.9f);
    }

    void OnApplicationPause(bool didPause) {

        // Only going to the background is handled; resuming does nothing here.
        if (didPause)
        {
            LevelController.LevelState state = LevelController.Instance.State;
            var core = VCore.get();

            // Only single-player state is saved. IN_GAME or PAUSE saves plainly, while STOP passes
            // the same true flag that OnPlayerOutsidePath uses.
            if (players.Count == 1) {
                string levelState = levelController.GetPersistentStateForPlayer(0);
                
                if (state == LevelController.LevelState.IN_GAME ||
                    state == LevelController.LevelState.PAUSE)
                {
                    core.saveGameState(levelState);
                }
                else if (state == LevelController.LevelState.STOP)
                {
                    core.saveGameState(levelState, true);
                }
            }

            // stop the game 
            if (state == LevelController.LevelState.IN_GAME)
            {
                // Single player pauses and tells the core. Multiplayer ends the round instead, and
                // StopGame's default makes player 0 the loser.
                if (players.Count == 1) {
                    PauseGame();
					core.onGamePaused();
                }
                else 
                {
                    core.onGameOver(true);
                    levelController.GameStopped();
                    StopGame();
                }
            }
        } 
    }

    public bool muteMusic {
        get {
            // Stored under MusicStatus in public storage with a default of false; the setter
            // commits at once.
            return VCore.get().getPublicStorage().get("MusicStatus", false);
        }
        set {
            Storage storage = VCore.get().getPublicStorage();
            storage.set("MusicStatus", value);
            storage.commit();
        }
    }

    public void SetEventSystemFirstSelectedButton(Transform button)
    {
        eventSystem.firstSelectedGameObject = button.gameObject;
        // With the standalone input module active, the button is also selected at once so that
        // navigation starts with a focus.
        if (IsEventSystemStandaloneModuleActive()) {
            eventSystem.SetSelectedGameObject(button.gameObject);    
        }
    }

    public bool IsEventSystemStandaloneModuleActive()
    {
        if (eventSystem.currentInputModule is StandaloneInputModule) {
            return true;
        }
        return false;
    }

    public GameObject GetEventSystemCurrentSelectedButton()
    {
        return eventSystem.currentSelectedGameObject;
    }

    IEnumerator FullScreenListener() {
        
        bool wasFullScreen = Screen.fullScreen;
        // Applied once at start, then polled every 0.25 s and reapplied only when the full-screen
        // state changes.
        SetMaximumResolution(wasFullScreen);

        while(true) {
            if (wasFullScreen != Screen.fullScreen) {
                SetMaximumResolution(Screen.fullScreen);
            }
            wasFullScreen = Screen.fullScreen;
            yield return new WaitForSeconds(0.25f);
        }
    }

    void SetMaximumResolution(bool fullScreen) {
		Resolution[] res = Screen.resolutions;
		if (res.Length > 0) {
			// Full screen takes the last entry. Windowed takes the next-to-last when more than two
			// exist, and 1280×720 otherwise; three entries windowed give res[1]. An empty list
			// changes nothing.
			var resolution = res[res.Length - 1];
			if (!fullScreen) {
				if (res.Length > 2) {
					resolution = res[res.Length - 2];
				} else {
					resolution = new Resolution();
					resolution.width = 1280;
                    resolution.height = 720;
				}
			}
			Screen.SetResolution(resolution.width, resolution.height, fullScreen);
		}
    }

    public bool IsInputTypeAvailable(InputTypes type) {
        // A type is available only if no level player already uses it.
        foreach (var item in LevelController.Instance.players) {
            if (item.playerInputType == type) {
                return false;
            }
        }
        return true;
    }
}
