// Stand-in for the engine's standard image effects (UnityStandardAssets.ImageEffects): camera
// effects that keep their settings and draw nothing.
namespace UnityStandardAssets.ImageEffects {
  public class PostEffectsBase : UnityEngine.MonoBehaviour {
  }

  public class BlurOptimized : PostEffectsBase {
    public enum BlurType { StandardGauss = 0, SgxGauss = 1 }

    public int downsample = 1;
    public float blurSize = 3;
    public int blurIterations = 2;
    public BlurType blurType = BlurType.StandardGauss;
  }
}
