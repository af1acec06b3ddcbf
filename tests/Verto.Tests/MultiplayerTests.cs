using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Verto;
using Xunit;

// J16, two players on one screen, in-process on the start's scene: the Multiplayer button only
// shows on tablets, TVs and desktops, and Other reports a phone, so the job is driven from the
// button's handler (UIController.TappedMultiplayer). Player 1 plays with the mouse, player 2 with
// the keyboard (Space, which is also Submit on the selected button).
public class MultiplayerTests {
	sealed class Game : StartScene {
		readonly OwnAchievements achievements;

		public Game(bool starsInMultiplayer = false) {
			NC.Init();
			// VCore's achievements (the multiplayer one is reported once) are kept apart from the
			// other tests'.
			achievements = new OwnAchievements();
			// No run left going and no saved game to restore by another test.
			try { VCore.get().onGameOver(false); } catch (Exception) { }
			VCore.get().saveGameState(null);
			Build();
			try {
				LevelController.Instance.starsInMultiplayer = starsInMultiplayer;
				EngineHost.Advance(1);
				if (Screen == "HowToPlay") Click("OKButton");
				Assert.Equal("MainHome", Screen);
				// The rule kept: a phone (Other) gets no Multiplayer button.
				Assert.False(Shown("MultiplayerButton"));
				scene.ui.TappedMultiplayer();
				EngineHost.Step(1);
			} catch {
				Dispose();
				throw;
			}
		}

		// The scene goes, and VCore is left as the other tests expect it: no callbacks into the
		// scene, not in multiplayer.
		public override void Dispose() {
			base.Dispose();
			Refl.SetField(VCore.get(), "inMultiplayer", false);
			achievements.Dispose();
		}

		public string Screen {
			get { UIScreen s = UIController.SharedInstance().GetCurrentScreen(); return s != null ? s.screenId.ToString() : "none"; }
		}

		public Component Find(string name) {
			UIScreen s = UIController.SharedInstance().GetCurrentScreen();
			foreach (Text t in s.GetComponentsInChildren<Text>(true)) if (t.name == name) return t;
			foreach (Button b in s.GetComponentsInChildren<Button>(true)) if (b.name == name) return b;
			throw new ArgumentException(name);
		}

		public string Label(string name) {
			Text t = (Text) Find(name);
			return t.gameObject.activeInHierarchy ? t.text : null;
		}

		public bool Shown(string name) { return Find(name).gameObject.activeInHierarchy; }

		// A mouse click on a button: pressed and released over it in one frame.
		public void Click(string name) {
			EngineHost.SetClick(Find(name).gameObject);
			EngineHost.SetMouseDown(0);
			EngineHost.SetMouseUp(0);
			EngineHost.Step(1);
		}

		public void Space() { EngineHost.SetKey(KeyCode.Space); EngineHost.Step(1); }

		public PlayerGuidance P(int id) { return LevelController.Instance.GetPlayer(id); }
		public PlayerController.playerStates State(int id) { return P(id).Player.playerState; }

		// Where a player stands on its own level: its position less its container's.
		public Vector3 At(int id) { return P(id).Player.transform.position - P(id).LevelContainer.position; }

		public void WaitFor(Func<bool> done, float seconds) {
			for (float t = 0; t < seconds && !done(); t += 1f / 60) EngineHost.Step(1);
			Assert.True(done());
		}
	}

	static void Near(Vector3 a, Vector3 b) { Assert.True((a - b).magnitude < 0.01f, a + " is not " + b); }

	// The built tiles of a player's path, oldest first.
	static List<Tile> Path(PlayerGuidance pg) {
		List<Tile> path = new List<Tile>();
		for (SegmentFlow f = pg.OldestSegment; f != null; f = f.Next)
			for (int i = 0; i < f.GetTilesCount(); i++)
				if (f.GetTile(i) != null && f.GetTile(i).Transform != null) path.Add(f.GetTile(i));
		return path;
	}

	// Runs player id to the next corner ahead and presses Space just past its centre, with what
	// `alsoPress` adds to that frame's input.
	static void TurnAtNextCorner(Game g, int id, Action alsoPress = null) {
		List<Tile> path = Path(g.P(id));
		Vector3 p = g.P(id).Player.transform.position;
		int at = 0;
		for (int i = 1; i < path.Count; i++)
			if ((path[i].TruePosition - p).sqrMagnitude < (path[at].TruePosition - p).sqrMagnitude) at = i;
		int k = at + 1;
		while (!Utils.IsTurn(path[k], path[k + 1])) k++;
		Vector3 d = path[k].TruePosition - p;
		EngineHost.Advance((Math.Max(Math.Abs(d.x), Math.Abs(d.z)) + 0.1f) / g.P(id).Player.speed);
		alsoPress?.Invoke();
		g.Space();
	}

	// Player 1 presses in the frame that player 2 turns at the next corner, and lets go in the
	// frames that `release` sets: both then run on the same way.
	static void TurnBothAtNextCorner(Game g, Action press, params Action[] release) {
		TurnAtNextCorner(g, 1, press);
		foreach (Action r in release) {
			r();
			EngineHost.Step(1);
		}
		Assert.Equal(PlayerController.playerStates.Active, g.State(0));
		Assert.Equal(g.P(1).Player.CurrentDirection, g.P(0).Player.CurrentDirection);
	}

	[Fact]
	public void J16_TwoPlayersJoinByTheirInputsRaceWinPointsRematchAndGoHome() {
		using (Game g = new Game()) {
			// Two players, each with one skin shown, on its own level container with its own
			// camera, half the (portrait) screen each, and no stars: the level's
			// starsInMultiplayer is off.
			Assert.Equal("SelectInput", g.Screen);
			Assert.Equal(2, GameController.Instance.GetPlayersCount());
			Assert.Single(g.P(0).Player.skinPrefabs, t => t.gameObject.activeSelf);
			Assert.Single(g.P(1).Player.skinPrefabs, t => t.gameObject.activeSelf);
			Assert.NotSame(g.P(0).LevelContainer, g.P(1).LevelContainer);
			Assert.Equal(new Rect(0, 0.5f, 1, 0.5f), g.P(0).Player.cam.GetComponent<Camera>().rect);
			Assert.Equal(new Rect(0, 0, 1, 0.5f), g.P(1).Player.cam.GetComponent<Camera>().rect);
			Assert.DoesNotContain(Path(g.P(0)).Concat(Path(g.P(1))), t => t.HasStar);

			// Player 1 joins with the mouse, player 2 with Space: the first press selects its
			// button (keys mode), the second submits it.
			g.Click("P1Button");
			Assert.Equal("READY", g.Label("P1Ready"));
			Assert.False(g.Shown("P1Button"));
			g.Space();
			Assert.Equal("SelectInput", g.Screen);
			g.Space();
			Assert.Equal(InputHelper.InputTypes.MouseInput, g.P(0).playerInputType);
			Assert.Equal(InputHelper.InputTypes.KeyboardInput, g.P(1).playerInputType);

			// The countdown, then both run on the same plan side by side.
			Assert.Equal("MultiplayerGamePlay", g.Screen);
			List<string> count = new List<string>();
			g.WaitFor(() => {
				string c = g.Label("CountDownText");
				if (c != null && (count.Count == 0 || count[count.Count - 1] != c)) count.Add(c);
				return LevelController.Instance.State == LevelController.LevelState.IN_GAME;
			}, 5);
			Assert.Equal(new[] { "3", "2", "1", "Start" }, count);
			EngineHost.Advance(0.5f);
			Assert.Equal(PlayerController.playerStates.Active, g.State(0));
			Assert.Equal(PlayerController.playerStates.Active, g.State(1));
			Near(g.At(0), g.At(1));
			Assert.NotEqual(Vector3.zero, g.At(0));

			// One click of player 1's turns it once, at the release, and so does one tap of a
			// touch player's (as a touch join sets it).
			TurnBothAtNextCorner(g, () => EngineHost.SetMouseDown(0), () => EngineHost.SetMouseUp(0));
			g.P(0).playerInputType = InputHelper.InputTypes.TouchInput;
			TurnBothAtNextCorner(g, () => EngineHost.SetTouch(TouchPhase.Began, Vector2.zero), () => EngineHost.SetTouch(TouchPhase.Ended, Vector2.zero));
			g.P(0).playerInputType = InputHelper.InputTypes.MouseInput;

			// Player 2 turns at its next corner; player 1 does not, leaves the path and loses.
			TurnAtNextCorner(g, 1);
			g.WaitFor(() => LevelController.Instance.State == LevelController.LevelState.STOP, 2);
			Assert.Equal(PlayerController.playerStates.Unactive, g.State(0));
			Assert.Equal(PlayerController.playerStates.Active, g.State(1));
			Assert.Equal("LOSE", g.Label("P1"));
			Assert.Equal("WIN", g.Label("P2"));
			// Player 2 steers by itself for up to 0.8 s, then stops.
			Vector3 won = g.At(1);
			EngineHost.Advance(0.85f);
			Assert.Equal(PlayerController.playerStates.Unactive, g.State(1));
			Assert.True((g.At(1) - won).magnitude > 1);

			g.WaitFor(() => g.Screen == "MultiplayerGameOver", 2);
			Assert.Equal("0", g.Label("P1Score"));
			Assert.Equal("1", g.Label("P2Score"));

			// A rematch by both continues from the oldest common point.
			g.Click("P1Rematch");
			Assert.Equal("READY", g.Label("P1Ready"));
			g.Space();
			g.Space();
			Assert.Equal("MultiplayerGamePlay", g.Screen);
			g.WaitFor(() => LevelController.Instance.State == LevelController.LevelState.IN_GAME, 3);
			Assert.Equal(PlayerController.playerStates.Active, g.State(0));
			Assert.Equal(PlayerController.playerStates.Active, g.State(1));
			Near(g.At(0), g.At(1));

			// Neither turns: player 1 leaves first, player 2 has a second point.
			g.WaitFor(() => g.Screen == "MultiplayerGameOver", 20);
			Assert.Equal("2", g.Label("P2Score"));

			// Home drops player 2 and rebuilds the level for one.
			g.Click("HomeButton");
			g.WaitFor(() => g.Screen == "MainHome", 4);
			Assert.Equal(1, GameController.Instance.GetPlayersCount());
			Assert.Single(LevelController.Instance.players);
			Assert.Equal(InputHelper.InputTypes.Default, g.P(0).playerInputType);
			Assert.Equal(new Rect(0, 0, 1, 1), g.P(0).Player.cam.GetComponent<Camera>().rect);
			Assert.Equal(LevelController.LevelState.RESET, LevelController.Instance.State);
		}
	}

	[Fact]
	public void ATakenInputIsRefusedAndARematchPressFromTheOtherInputIsIgnored() {
		using (Game g = new Game(starsInMultiplayer: true)) {
			// The level says stars in multiplayer: they are laid on the players' paths.
			Assert.Contains(Path(g.P(1)), t => t.HasStar);

			g.Click("P1Button");
			g.Click("P2Button");
			Assert.True(g.Shown("P2Button"));
			Assert.Null(g.Label("P2Ready"));
			Assert.Equal(InputHelper.InputTypes.Default, g.P(1).playerInputType);
			g.Space();
			g.Space();
			Assert.Equal("MultiplayerGamePlay", g.Screen);

			g.WaitFor(() => g.Screen == "MultiplayerGameOver", 15);
			// Space on player 1's button (selected first) and a click on player 2's: both from
			// the other player's input, both ignored.
			g.Space();
			g.Space();
			g.Click("P2Rematch");
			Assert.True(g.Shown("P1Rematch"));
			Assert.True(g.Shown("P2Rematch"));
			Assert.Null(g.Label("P1Ready"));
			Assert.Null(g.Label("P2Ready"));
			Assert.Equal("MultiplayerGameOver", g.Screen);
		}
	}
}
