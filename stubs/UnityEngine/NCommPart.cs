// Stands in for part of the game engine (UnityEngine): the device information that NativeComm's
// WSA bridge reads (SystemInfo.deviceType, Input.touchSupported). To be merged with the rest of
// the engine stand-in. This host runs as a desktop without touch.
namespace UnityEngine {
  public enum DeviceType { Unknown, Handheld, Console, Desktop }

  public static class SystemInfo {
    public static DeviceType deviceType { get; internal set; } = DeviceType.Desktop;
  }

  public static partial class Input {
    public static bool touchSupported { get; internal set; }
  }
}
