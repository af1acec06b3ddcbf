// Stand-in for the game engine (UnityEngine): the application, the platform and the
// device's Java side, and the driver through which the host sets them.
namespace UnityEngine {
  public enum RuntimePlatform {
    OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor,
    WSAPlayerX86, WSAPlayerX64, WSAPlayerARM
  }

  public static class Application {
    public static RuntimePlatform platform { get; internal set; } = RuntimePlatform.LinuxPlayer;
    public static string persistentDataPath { get; internal set; } = System.IO.Path.GetTempPath();
  }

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

  /// The host's driver: not part of the engine's API.
  public static class EngineHost {
    public static void SetPersistentDataPath(string path) {
      Application.persistentDataPath = path;
    }

    public static void SetPlatform(RuntimePlatform p) {
      Application.platform = p;
    }
  }
}
