// Stand-in for the game engine (UnityEngine): Input. The host sets the touches, keys, buttons,
// axes and mouse for one frame (through EngineHost); the default input manager's buttons and
// axes (Fire1, Submit, Cancel, Jump, Horizontal, Vertical) follow their keys.
using System.Collections.Generic;

namespace UnityEngine {
  public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

  public struct Touch {
    public Vector2 position { get; set; }
    public TouchPhase phase { get; set; }
  }

  public enum KeyCode {
    None, Backspace, Tab, Return, Escape, Space, Delete, KeypadEnter,
    Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
    A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    UpArrow, DownArrow, RightArrow, LeftArrow, LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
    F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    Mouse0, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    JoystickButton0, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5, JoystickButton6, JoystickButton7,
    Joystick1Button0, Joystick1Button1, Joystick2Button0, Joystick2Button1, Joystick3Button0, Joystick3Button1, Joystick4Button0, Joystick4Button1
  }

  public static partial class Input {
    internal class State {
      internal readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
      internal readonly HashSet<string> buttons = new HashSet<string>();
      internal readonly Dictionary<string, float> axes = new Dictionary<string, float>();
      internal readonly List<Touch> touches = new List<Touch>();
      internal readonly List<GameObject> clicks = new List<GameObject>();
    }

    internal static State next = new State();
    static State now = new State();

    static readonly Dictionary<string, KeyCode[]> buttonKeys = new Dictionary<string, KeyCode[]> {
      { "Fire1", new[] { KeyCode.LeftControl, KeyCode.Mouse0, KeyCode.JoystickButton0 } },
      { "Fire2", new[] { KeyCode.LeftAlt, KeyCode.Mouse1, KeyCode.JoystickButton1 } },
      { "Submit", new[] { KeyCode.Return, KeyCode.KeypadEnter, KeyCode.Space, KeyCode.JoystickButton0 } },
      { "Cancel", new[] { KeyCode.Escape, KeyCode.JoystickButton1 } },
      { "Jump", new[] { KeyCode.Space, KeyCode.JoystickButton3 } },
    };

    public static bool touchSupported { get; internal set; }

    internal static void BeginFrame() {
      now = next;
      next = new State();
    }

    internal static List<GameObject> clicks {
      get { return now.clicks; }
    }

    public static bool GetKeyDown(KeyCode k) { return now.down.Contains(k); }
    public static bool GetKeyUp(KeyCode k) { return now.up.Contains(k); }
    /// <summary>
    /// True only on frames the host reports the key down, the same as GetKeyDown. In Unity, GetKey
    /// stays true on every frame the key is held.
    /// </summary>
    public static bool GetKey(KeyCode k) { return now.down.Contains(k); }
    public static bool GetMouseButtonDown(int b) { return GetKeyDown(KeyCode.Mouse0 + b); }
    public static bool GetMouseButton(int b) { return GetKey(KeyCode.Mouse0 + b); }

    public static bool anyKeyDown {
      get { return now.down.Count > 0 || now.buttons.Count > 0; }
    }

    static bool Mapped(string name, HashSet<KeyCode> keys) {
      KeyCode[] ks;
      if (buttonKeys.TryGetValue(name, out ks)) {
        foreach (KeyCode k in ks) {
          if (keys.Contains(k)) {
            return true;
          }
        }
      }
      return false;
    }

    public static bool GetButtonDown(string name) {
      return now.buttons.Contains(name) || Mapped(name, now.down);
    }

    public static bool GetButtonUp(string name) {
      return Mapped(name, now.up);
    }

    public static float GetAxis(string name) {
      float v;
      if (now.axes.TryGetValue(name, out v)) {
        return v;
      }
      // Keys give a raw -1, 0 or 1 at once, like Unity's GetAxisRaw. Unity's GetAxis moves toward
      // these values over several frames.
      if (name == "Horizontal") {
        return Key(KeyCode.RightArrow, KeyCode.D) - Key(KeyCode.LeftArrow, KeyCode.A);
      }
      if (name == "Vertical") {
        return Key(KeyCode.UpArrow, KeyCode.W) - Key(KeyCode.DownArrow, KeyCode.S);
      }
      return 0;
    }

    static float Key(KeyCode a, KeyCode b) {
      return GetKey(a) || GetKey(b) ? 1 : 0;
    }

    public static int touchCount {
      get { return now.touches.Count; }
    }

    public static Touch[] touches {
      get { return now.touches.ToArray(); }
    }

    public static Touch GetTouch(int index) {
      return now.touches[index];
    }
  }
}
