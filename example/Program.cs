// The start: does the engine's part for the game. It builds the scene, runs the frame loop and
// takes typed commands, one per line, printing one status line after each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example {
  public static class Program {
    static Scene scene;

    public static int Main(string[] args) {
      CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
      CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
      string user = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
      string data = Path.Combine(user != "" ? user : Path.GetTempPath(), "Verto");
      for (int i = 0; i < args.Length; i++) {
        if (args[i] == "--data" && i + 1 < args.Length) {
          data = args[++i];
        } else {
          Console.Error.WriteLine("usage: example [--data DIR]");
          return 2;
        }
      }
      Directory.CreateDirectory(data);
      EngineHost.SetPersistentDataPath(data);

      scene = Scene.Build();
      EngineHost.Step(1);
      Console.WriteLine(Status());

      string line;
      while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null) {
        string[] w = line.Trim().Split((char[]) null, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) {
          continue;
        }
        if (w[0] == "quit") {
          break;
        }
        try {
          if (!Run(w)) {
            Console.WriteLine("unknown command: " + line.Trim() + " (wait SECONDS, tap, click NAME, key NAME, pause, resume, aspect W H, bubble ROW COLUMN, show, look, quit)");
            continue;
          }
        } catch (Exception e) {
          Console.Error.WriteLine(e.InnerException ?? e);
        }
        Console.WriteLine(Status());
        if (w[0] == "show") {
          Show();
        } else if (w[0] == "look") {
          Look();
        }
      }
      return 0;
    }

    static bool Run(string[] w) {
      switch (w[0]) {
        case "wait":
          if (Float(w, 1) > 0) {
            EngineHost.Advance(Float(w, 1));
          }
          return true;
        case "tap":
          // As the engine sees a touch: the touch, the mouse it simulates, and Fire1.
          EngineHost.SetTouch(TouchPhase.Began, new Vector2(Screen.width / 2f, Screen.height / 2f));
          EngineHost.SetMouseDown(0);
          EngineHost.SetButton("Fire1");
          EngineHost.Step(1);
          return true;
        case "click":
          Click(w.Length > 1 ? w[1] : "");
          return true;
        case "key":
          Key(w.Length > 1 ? w[1] : "");
          return true;
        case "pause":
        case "resume":
          EngineHost.SendApplicationPause(w[0] == "pause");
          EngineHost.Step(1);
          return true;
        case "aspect":
          EngineHost.SetScreenSize((int) Float(w, 1), (int) Float(w, 2));
          EngineHost.Step(1);
          return true;
        case "bubble":
          Bubble((int) Float(w, 1), (int) Float(w, 2));
          return true;
        case "show":
        case "look":
          return true;
      }
      return false;
    }

    static float Float(string[] w, int i) {
      if (w.Length <= i) {
        throw new ArgumentException(w[0] + ": a number is missing");
      }
      return float.Parse(w[i], CultureInfo.InvariantCulture);
    }

    static readonly string[] buttons = { "Cancel", "Fire1", "Submit", "Jump" };

    // A key or a button for one frame: "Cancel" is back, "Space" the space bar.
    static void Key(string name) {
      if (Array.IndexOf(buttons, name) >= 0) {
        EngineHost.SetButton(name);
      } else {
        KeyCode k;
        if (!Enum.TryParse(name, true, out k)) {
          throw new ArgumentException("key: no key or button named " + name);
        }
        EngineHost.SetKey(k);
      }
      EngineHost.Step(1);
    }

    // Clicks the active, interactable button of that name, the current screen's first: the
    // pointer is pressed and released over it in the next frame.
    static void Click(string name) {
      Button b = FindButton(name);
      if (b == null) {
        // A screen just shown builds some buttons in its first frame.
        EngineHost.Step(1);
        b = FindButton(name);
      }
      if (b == null) {
        throw new ArgumentException("click: no active, interactable button named " + name);
      }
      Click(b.gameObject);
    }

    static void Click(GameObject target) {
      EngineHost.SetClick(target);
      EngineHost.SetMouseDown(0);
      EngineHost.SetMouseUp(0);
      EngineHost.Step(1);
    }

    static Button FindButton(string name) {
      Button found = null;
      UIScreen current = CurrentScreen();
      foreach (Button b in UnityEngine.Object.FindObjectsOfType<Button>()) {
        if ((b.name != name && b.name != name + "(Clone)") || !b.IsActive() || !b.IsInteractable()) {
          continue;
        }
        if (current != null && b.transform.IsChildOf(current.transform)) {
          return b;
        }
        if (found == null) {
          found = b;
        }
      }
      return found;
    }

    // Clicks a bubble of the mini-game, when the grid takes input.
    static void Bubble(int row, int column) {
      MiniBubbles.GridController grid = MiniBubbles.GridController.Instance;
      if (grid == null || !grid.gameObject.activeInHierarchy || !grid.IsCellInRange(row, column)) {
        throw new ArgumentException("bubble: no bubble grid, or no cell at " + row + " " + column);
      }
      MiniBubbles.Bubble bubble = grid.GetBubble(row, column);
      if (bubble == null || !bubble.ButtonComponent.IsActive() || !bubble.ButtonComponent.IsInteractable()) {
        throw new ArgumentException("bubble: the bubble at " + row + " " + column + " takes no click now");
      }
      Click(bubble.gameObject);
    }

    static UIScreen CurrentScreen() {
      global::UIController ui = global::UIController.SharedInstance();
      return ui != null ? ui.GetCurrentScreen() : null;
    }

    // One line: the current screen, the score, stars and best labels, the player's and the
    // level's states, the player's position and the level's colour set.
    static string Status() {
      UIScreen screen = CurrentScreen();
      PlayerController p = GameController.Instance != null ? GameController.Instance.GetPlayer(0) : null;
      LevelController lc = LevelController.Instance;
      StringBuilder sb = new StringBuilder();
      sb.Append("screen=").Append(screen != null ? screen.screenId.ToString() : "none");
      sb.Append(" score=").Append(Quote(Shown(scene.game.scoreLabels, screen)));
      sb.Append(" stars=").Append(Quote(Shown(scene.game.starLabels, screen)));
      sb.Append(" best=").Append(Quote(Shown(scene.bestLabels.ToArray(), screen)));
      sb.Append(" player=").Append(p != null ? p.playerState.ToString() + (p.gameObject.activeInHierarchy ? "" : "(hidden)") : "none");
      sb.Append(" level=").Append(lc != null ? lc.State.ToString() : "none");
      sb.Append(" pos=").Append(p != null ? Pos(p.transform.position) : "-");
      sb.Append(" colors=").Append(lc != null ? lc.GetColorIndex() : 0);
      return sb.ToString();
    }

    // The label that shows: the one on the current screen, else any active one, else the first.
    static string Shown(Text[] labels, UIScreen screen) {
      if (labels == null || labels.Length == 0) {
        return "";
      }
      Text active = null;
      foreach (Text t in labels) {
        if (t == null || !t.gameObject.activeInHierarchy) {
          continue;
        }
        if (screen != null && t.transform.IsChildOf(screen.transform)) {
          return t.text;
        }
        if (active == null) {
          active = t;
        }
      }
      return (active ?? labels[0]).text;
    }

    static string Quote(string s) {
      return "\"" + (s ?? "").Replace("\n", "\\n") + "\"";
    }

    static string Pos(Vector3 v) {
      return string.Format(CultureInfo.InvariantCulture, "{0:0.00},{1:0.00},{2:0.00}", v.x, v.y, v.z);
    }

    // The texts of the current screen's active labels, the names of its active buttons, the
    // selected object and the screen orientation.
    static void Show() {
      UIScreen screen = CurrentScreen();
      if (screen != null) {
        foreach (Text t in screen.GetComponentsInChildren<Text>()) {
          Console.WriteLine("  label " + t.name + " " + Quote(t.text));
        }
        // Buttons of one name in a row (the bubbles) are shown once, with their count.
        Button[] buttons = screen.GetComponentsInChildren<Button>();
        for (int i = 0, n; i < buttons.Length; i += n) {
          for (n = 1; i + n < buttons.Length && buttons[i + n].name == buttons[i].name; n++) {
          }
          Console.WriteLine("  button " + buttons[i].name + (n > 1 ? " x" + n : "") + (buttons[i].IsInteractable() ? "" : " (not interactable)"));
        }
      }
      GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
      Console.WriteLine("  selected " + (selected != null ? selected.name : "none"));
      Console.WriteLine("  orientation " + scene.mainCamera.screenOrientation + " (" + Screen.width + "x" + Screen.height
        + ", camera size " + scene.mainCamera.mainCamera.orthographicSize.ToString("0.00", CultureInfo.InvariantCulture) + ")");
    }

    // In place of the missing renderer: the player's tile and the next ten tiles of its path. A
    // corner is a tile where the path turns, so a tap there turns the player.
    static void Look() {
      PlayerGuidance pg = LevelController.Instance != null ? LevelController.Instance.GetPlayer(0) : null;
      if (pg == null || pg.Player == null || pg.OldestSegment == null) {
        Console.WriteLine("  no path");
        return;
      }
      List<Tile> path = new List<Tile>();
      for (SegmentFlow f = pg.OldestSegment; f != null; f = f.Next) {
        for (int i = 0; i < f.GetTilesCount(); i++) {
          Tile t = f.GetTile(i);
          if (t != null && t.Transform != null) {
            path.Add(t);
          }
        }
      }
      Vector3 p = pg.Player.transform.position;
      int at = -1;
      float best = float.MaxValue;
      for (int i = 0; i < path.Count; i++) {
        float d = (path[i].TruePosition - p).sqrMagnitude;
        if (d < best) {
          best = d;
          at = i;
        }
      }
      for (int i = Math.Max(at, 0); i < path.Count && i <= at + 10; i++) {
        Tile t = path[i];
        Console.WriteLine("  " + (i == at ? "player " : "tile+" + (i - at) + " ") + Pos(t.TruePosition)
          + (i + 1 < path.Count && Utils.IsTurn(t, path[i + 1]) ? " corner" : "") + (t.HasStar ? " star" : ""));
      }
    }
  }
}
