// Stand-in for the game engine (UnityEngine): the application, the screen, the log, the
// device's Java side, and the driver through which the host runs the frames and sets them.
using System;

namespace UnityEngine {
  public enum RuntimePlatform {
    OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor,
    WSAPlayerX86, WSAPlayerX64, WSAPlayerARM
  }

  public enum DeviceType { Unknown, Handheld, Console, Desktop }

  // This host runs as a desktop without touch.
  public static class SystemInfo {
    public static DeviceType deviceType { get; internal set; } = DeviceType.Desktop;
  }

  public static class Application {
    public static RuntimePlatform platform { get; internal set; } = RuntimePlatform.LinuxPlayer;
    public static string persistentDataPath { get; internal set; } = System.IO.Path.GetTempPath();
    public static int targetFrameRate = -1;

    public static void Quit() {
      EngineHost.QuitRequested = true;
    }

    public delegate void LogCallback(string condition, string stackTrace, LogType type);
    public static event LogCallback logMessageReceived;

    internal static void Log(string condition, string stackTrace, LogType type) {
      if (logMessageReceived != null) {
        logMessageReceived(condition, stackTrace, type);
      }
    }
  }

  public enum LogType { Error, Exception }

  // The engine's log: the standard error stream, and Application.logMessageReceived.
  public static class Debug {
    public static void LogError(object message) {
      Console.Error.WriteLine("Error: " + message);
      Application.Log("" + message, "", LogType.Error);
    }

    public static void LogException(Exception e) {
      Console.Error.WriteLine(e);
      Application.Log(e.GetType().Name + ": " + e.Message, e.StackTrace, LogType.Exception);
    }
  }

  public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = LandscapeLeft }

  public static class SleepTimeout {
    public const int NeverSleep = -1;
    public const int SystemSetting = -2;
  }

  public struct Resolution {
    public int width, height;
  }

  public static class Screen {
    public static int width { get; internal set; } = 1080;
    public static int height { get; internal set; } = 1920;
    public static bool fullScreen;
    public static int sleepTimeout = SleepTimeout.SystemSetting;
    public static bool autorotateToPortrait = true, autorotateToPortraitUpsideDown = true, autorotateToLandscapeLeft = true, autorotateToLandscapeRight = true;

    // The orientation follows the screen's size; a requested orientation changes nothing here.
    public static ScreenOrientation orientation {
      get { return width > height ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait; }
      set { }
    }

    public static Resolution[] resolutions {
      get { return new[] { new Resolution { width = width, height = height } }; }
    }

    public static void SetResolution(int w, int h, bool full) {
      width = w;
      height = h;
      fullScreen = full;
    }
  }

  [AttributeUsage(AttributeTargets.Field)]
  public class SerializeField : Attribute { }
  [AttributeUsage(AttributeTargets.Field)]
  public class HideInInspector : Attribute { }
  public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
  public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
  public class CreateAssetMenuAttribute : Attribute { public string fileName, menuName; public int order; }

  /// Plain stand-in for the device's Java side: it takes static calls and answers nothing.
  public class AndroidJavaClass {
    public readonly string className;
    public readonly System.Collections.Generic.List<object[]> calls = new System.Collections.Generic.List<object[]>();

    public AndroidJavaClass(string className) {
      this.className = className;
    }

    public void CallStatic(string methodName, params object[] args) {
      calls.Add(new object[] { methodName, args });
    }
  }

  /// The host's driver: not part of the engine's API. It runs the frame loop and sets what the
  /// engine would read from the device.
  public static class EngineHost {
    public static void SetPersistentDataPath(string path) {
      Application.persistentDataPath = path;
    }

    public static void SetPlatform(RuntimePlatform p) {
      Application.platform = p;
    }

    // Runs frames of 1/60 s (or 1/targetFrameRate).
    public static void Step(int frames = 1) {
      for (int i = 0; i < frames; i++) {
        Engine.Frame();
      }
    }

    // Runs frames until the given time has passed.
    public static void Advance(float seconds) {
      float end = Time.time + seconds - 0.0001f;
      do {
        Engine.Frame();
      } while (Time.time < end);
    }

    public static void SetScreenSize(int width, int height) {
      Screen.width = width;
      Screen.height = height;
    }

    // Set once the application calls Application.Quit; the host then ends its loop.
    public static bool QuitRequested { get; internal set; }

    // Input for the next frame only: a key or mouse button pressed or released, a button of the
    // input manager, an axis, a touch, and a click on a UI object (in place of the renderer's
    // raycast, the host names the object under the pointer).
    public static void SetKey(KeyCode key) { Input.next.down.Add(key); }
    public static void SetKeyUp(KeyCode key) { Input.next.up.Add(key); }
    public static void SetMouseDown(int button) { SetKey(KeyCode.Mouse0 + button); }
    public static void SetMouseUp(int button) { SetKeyUp(KeyCode.Mouse0 + button); }
    public static void SetButton(string name) { Input.next.buttons.Add(name); }
    public static void SetAxis(string name, float value) { Input.next.axes[name] = value; }
    public static void SetClick(GameObject target) { Input.next.clicks.Add(target); }

    public static void SetTouch(TouchPhase phase, Vector2 position) {
      Input.next.touches.Add(new Touch { phase = phase, position = position });
    }

    // The message that the engine sends to every active script when the application is paused
    // or resumed.
    public static void SendApplicationPause(bool paused) {
      Engine.SendToAll("OnApplicationPause", paused);
    }
  }
}
