using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using Verto;
using Xunit;

// J17-J21: music loops and colour sets, orientation, keys and gamepad, the fullscreen listener
// and the blurred snapshot, autoplay. Through the start as a child process where its status line
// and `show` tell it; the rest in-process on the start's scene (Example.Scene), which each test
// builds and takes down again.
public class PresentationTests {
	[Fact]
	public void J17_AfterFiveSecondsOfARunALoopEndMovesToTheNextColourSet() {
		using (var g = new ExampleProcess(ExampleData.Fresh())) {
			g.Do("tap").Do("click PlayButton").Do("wait 1");
			float played = 1;
			while (g["colors"] == "0" && played < 20) {
				played += g.Turn().wait + 1 / 60f; // the tap takes a frame
				Assert.Equal("IN_GAME", g["level"]);
			}
			// The music's first loop (8 s) ends about 8 s into the run.
			Assert.Equal("1", g["colors"]);
			Assert.InRange(played, 7.5f, 9f);
		}
	}

	[Fact]
	public void J18_AspectSwitchesTheOrientationAndTheCameraSize() {
		using (var g = new ExampleProcess(ExampleData.Fresh())) {
			g.Do("tap").Do("aspect 600 1000");
			Assert.Contains("  orientation Portrait (600x1000, camera size 5.00)", g.Out("show"));
			g.Do("aspect 1000 600");
			Assert.Contains("  orientation LandscapeLeft (1000x600, camera size 3.00)", g.Out("show"));
			g.Do("aspect 600 1000");
			Assert.Contains("  orientation Portrait (600x1000, camera size 5.00)", g.Out("show"));
		}
	}

	[Fact]
	public void J19_AKeySelectsTheScreensFirstButton() {
		using (var g = new ExampleProcess(ExampleData.Fresh())) {
			g.Do("tap");
			Assert.Contains("  selected none", g.Out("show"));
			g.Do("key DownArrow");
			Assert.Contains("  selected PlayButton", g.Out("show"));
			// The click goes back to pointer mode; the next key selects the new screen's first.
			g.Do("click OptionsButton").Do("key DownArrow");
			Assert.Equal("Options", g["screen"]);
			Assert.Contains("  selected CloseButton", g.Out("show"));
			g.Do("key Cancel");
			Assert.Equal("MainHome", g["screen"]);
			Assert.Contains("  selected PlayButton", g.Out("show"));
		}
	}

	[Fact]
	public void J20_NoFullScreenListenerOnOtherAndThePauseMenuShows() {
		using (var g = new ExampleProcess(ExampleData.Fresh())) {
			// Run on Other, the listener would have set the windowed 1280x720 at once.
			Assert.Contains("  orientation Portrait (1080x1920, camera size 5.00)", g.Do("tap").Do("wait 1").Out("show"));
			g.Do("click PlayButton").Do("wait 1").Do("pause");
			Assert.Equal("PauseMenu", g["screen"]);
			Assert.Equal("GamePlay", g.Do("click ContinueButton")["screen"]);
		}
	}

	// The start's scene in this process, on Main Home with sound on and nothing saved.
	sealed class Start : StartScene {
		public readonly List<string> exceptions = new List<string>();

		public Start() {
			NC.Init();
			VCore c = VCore.get();
			c.initCore(() => { });
			Reset(c);
			EngineHost.SetScreenSize(1080, 1920);
			Application.logMessageReceived += Log;
			Build();
			EngineHost.Step(1);
		}

		void Log(string message, string stack, LogType type) {
			if (type == LogType.Exception) {
				exceptions.Add(message + "\n" + stack);
			}
		}

		static void Reset(VCore c) {
			NoRun(c);
			c.getPublicStorage().set("firstLaunch", false);
			c.getPublicStorage().set("MusicStatus", false);
			c.getPublicStorage().commit();
		}

		public Button Btn(string name) {
			return UnityEngine.Object.FindObjectsOfType<Button>().First(b => b.name.Replace("(Clone)", "") == name && b.IsActive());
		}

		public void Click(string name) {
			EngineHost.SetClick(Btn(name).gameObject);
			EngineHost.SetMouseDown(0);
			EngineHost.Step(1);
		}

		public void Key(KeyCode k) {
			EngineHost.SetKey(k);
			EngineHost.Step(1);
		}

		public string Screen { get { return scene.ui.GetCurrentScreen().screenId.ToString(); } }
		public GameObject Selected { get { return EventSystem.current.currentSelectedGameObject; } }

		public override void Dispose() {
			Application.logMessageReceived -= Log;
			base.Dispose();
			Reset(VCore.get());
			Application.targetFrameRate = -1;
			UnityEngine.Screen.fullScreen = false;
			EngineHost.SetScreenSize(1080, 1920);
		}
	}

	[Fact]
	public void J21_AutoplayTurnsAtEachCornerByItself() {
		using (Start st = new Start()) {
			st.scene.game.autoPlay = true;
			st.Click("PlayButton");
			EngineHost.Advance(12);
			Assert.Equal(PlayerController.playerStates.Active, st.scene.game.GetPlayer(0).playerState);
			Assert.Equal(LevelController.LevelState.IN_GAME, LevelController.Instance.State);
			Assert.True(VCore.get().getCurrentScore() >= 12);
		}
	}

	[Fact]
	public void MusicAndColoursMoveOnAtALoopEndOnlyAfterFiveSecondsOfPlayAndTheUITakesTheSetsColours() {
		using (Start st = new Start()) {
			MusicController mc = st.scene.game.musicController;
			AudioSource[] loops = mc.GetComponents<AudioSource>();
			Assert.Equal(4, loops.Length);
			Assert.All(loops, l => Assert.True(l.loop && !l.mute && l.outputAudioMixerGroup.name == "Master"));
			Assert.True(loops[0].isPlaying);
			Assert.False(loops[1].isPlaying);
			// Loops 0 1 2 3 2 1, then 1 again in place of the intro.
			mc.loopType = MusicController.QLoopType.PingPong;
			mc.skipIntro = true;

			// A run from 5 s: the loop end at 8 s comes too soon, the one at 16 s moves on.
			EngineHost.Advance(5 - loops[0].time);
			st.scene.game.autoPlay = true;
			st.Click("PlayButton");
			EngineHost.Advance(10);
			Assert.Equal(0, LevelController.Instance.GetColorIndex());
			Assert.True(loops[0].isPlaying);
			EngineHost.Advance(2);
			Assert.Equal(1, LevelController.Instance.GetColorIndex());
			Assert.False(loops[0].isPlaying);
			Assert.True(loops[1].isPlaying);
			ColorController.ColorSet set = st.scene.game.colorController.palette[1];
			EngineHost.Advance(2);
			Assert.Equal(set.tilesA, st.scene.game.colorController.tileMaterial.GetColor("_ColorA"));

			// Loop 1 is not started again where the order comes back to the intro (at 56 s).
			EngineHost.Advance(36);
			while (loops[1].time < 7.8f) {
				EngineHost.Step(1);
			}
			// Past the point where the next loop is scheduled (0.1 s before the end), not yet at the end.
			EngineHost.Step(7);
			Assert.InRange(loops[1].time, 7.9f, 8f);
			set = st.scene.game.colorController.palette[LevelController.Instance.GetColorIndex()];

			// The Pause menu's header and background take the current set when it shows.
			EngineHost.SendApplicationPause(true);
			EngineHost.Step(1);
			Assert.Equal("PauseMenu", st.Screen);
			Transform menu = st.scene.ui.GetCurrentScreen().transform;
			Color header = set.uiElements;
			header.a = st.scene.game.colorController.HeaderAlpha;
			Assert.Equal(header, menu.Find("Header").GetComponent<Image>().color);
			Assert.Equal(set.BgGradientA, menu.Find("Background").GetComponent<Image>().color);
			Assert.Empty(st.exceptions);
		}
	}

	[Fact]
	public void TheOptionsSoundButtonMutesTheMusicToo() {
		using (Start st = new Start()) {
			AudioSource[] loops = st.scene.game.musicController.GetComponents<AudioSource>();
			st.Click("OptionsButton");
			EngineHost.Step(1);
			st.Click("SoundButton");
			Assert.All(loops, l => Assert.True(l.mute));
			Assert.True(st.scene.game.muteMusic);
			st.Click("SoundButton");
			Assert.All(loops, l => Assert.False(l.mute));
			Assert.False(st.scene.game.muteMusic);
		}
	}

	[Fact]
	public void AnAspectChangeUsesTheLayoutsValuesAndScalesTheGradient() {
		using (Start st = new Start()) {
			RectTransform prompt = (RectTransform) st.scene.ui.transform.Find("MainHome/TapToPlay");
			Material bg = st.scene.game.colorController.backgroundMaterial;
			Assert.Equal(-300f, prompt.anchoredPosition3D.y);
			EngineHost.SetScreenSize(1000, 600);
			EngineHost.Step(1);
			Assert.Equal(-200f, prompt.anchoredPosition3D.y);
			Assert.Equal(1.5f, bg.GetFloat("_GradientScale"));
			EngineHost.SetScreenSize(600, 1000);
			EngineHost.Step(1);
			Assert.Equal(-300f, prompt.anchoredPosition3D.y);
			Assert.Equal(1f, bg.GetFloat("_GradientScale"));
		}
	}

	[Fact]
	public void KeyModeHighlightsFallsBackToAnAlternativeOrTheFirstAndScrollsToTheSelection() {
		using (Start st = new Start()) {
			// With the first button hidden, the first active alternative is selected.
			st.Btn("PlayButton").gameObject.SetActive(false);
			st.Key(KeyCode.DownArrow);
			Assert.Equal("StoreTrailsButton", st.Selected.name);
			Assert.Equal(st.scene.ui.buttonHighlightedColor, st.Btn("OptionsButton").colors.highlightedColor);
			st.scene.ui.transform.Find("MainHome/PlayButton").gameObject.SetActive(true);

			// The scroll view follows the selection: a row lower down scrolls further.
			st.Key(KeyCode.Return);
			Assert.Equal("StoreTrails", st.Screen);
			ScrollRect scroll = UnityEngine.Object.FindObjectOfType<ScrollRect>();
			EventSystem.current.SetSelectedGameObject(st.Btn("Buy_gold").gameObject);
			EngineHost.Advance(1);
			Assert.InRange(scroll.verticalNormalizedPosition, 0.55f, 0.6f);
			EventSystem.current.SetSelectedGameObject(st.Btn("Buy_blue").gameObject);
			EngineHost.Advance(1);
			Assert.InRange(scroll.verticalNormalizedPosition, 0.9f, 0.93f);

			// A hidden selection goes back to the screen's first button.
			st.Btn("Buy_blue").gameObject.SetActive(false);
			EngineHost.Step(1);
			Assert.Equal("CloseButton", st.Selected.name);

			// The mouse goes back to pointer mode and white highlights.
			EngineHost.SetMouseDown(0);
			EngineHost.Step(1);
			Assert.False(st.scene.ui.keysInput);
			Assert.Equal(Color.white, st.Btn("CloseButton").colors.highlightedColor);
		}
	}

	[Fact]
	public void EachToggleOfThePauseMenuTakesABlurredSnapshotAndTheFullScreenListenerSetsTheResolution() {
		using (Start st = new Start()) {
			st.Click("PlayButton");
			EngineHost.Advance(1);
			EngineHost.SendApplicationPause(true);
			EngineHost.Step(1);
			UIScreen pause = st.scene.ui.GetCurrentScreen();
			Assert.Equal(GameScreens.PauseMenu, pause.screenId);
			RenderTexture shot = (RenderTexture) pause.fxImage.texture;
			Assert.Equal(1080, shot.width);
			Assert.True(pause.fxImage.enabled);
			// The effect and the canvas mode are put back after the snapshot.
			Assert.False(Camera.main.GetComponent<BlurOptimized>().enabled);
			Assert.Equal(RenderMode.ScreenSpaceOverlay, st.scene.ui.GetComponent<Canvas>().renderMode);
			EngineHost.SetScreenSize(1920, 1080);
			st.Click("ContinueButton");
			Assert.Equal(1920, ((RenderTexture) pause.fxImage.texture).width);

			// Desktop only, started here by name: fullscreen takes the last resolution; a change
			// is seen at the next poll (0.25 s), and windowed with fewer than three is 1280x720.
			UnityEngine.Screen.fullScreen = true;
			st.scene.game.StartCoroutine((System.Collections.IEnumerator) typeof(GameController).GetMethod("FullScreenListener", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(st.scene.game, null));
			Assert.Equal(1920, UnityEngine.Screen.width);
			UnityEngine.Screen.fullScreen = false;
			EngineHost.Step(1);
			Assert.Equal(1920, UnityEngine.Screen.width);
			EngineHost.Advance(0.3f);
			Assert.Equal(1280, UnityEngine.Screen.width);
			Assert.Equal(720, UnityEngine.Screen.height);
		}
	}
}
