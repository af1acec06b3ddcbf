// Stand-in for the engine's standard image effects (UnityStandardAssets.ImageEffects): a camera
// effect that draws nothing.
namespace UnityStandardAssets.ImageEffects {
  public class BlurOptimized : UnityEngine.MonoBehaviour {
  }
}
