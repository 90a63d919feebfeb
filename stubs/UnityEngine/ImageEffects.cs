// Engine stand-in: the Standard Assets image-effect components, empty (a camera renders nothing here).
namespace UnityStandardAssets.ImageEffects
{
    /// <summary>
    /// Unlike the Standard Assets classes, these expose no settings fields or shader references.
    /// </summary>
    public class Antialiasing : UnityEngine.MonoBehaviour { }
    public class BloomAndFlares : UnityEngine.MonoBehaviour { }
    public class ColorCorrectionCurves : UnityEngine.MonoBehaviour { }
    public class ContrastEnhance : UnityEngine.MonoBehaviour { }
    public class DepthOfField : UnityEngine.MonoBehaviour { }
    public class Fisheye : UnityEngine.MonoBehaviour { }
    public class Grayscale : UnityEngine.MonoBehaviour { }
    public class NoiseAndGrain : UnityEngine.MonoBehaviour { }
    public class ScreenSpaceAmbientOcclusion : UnityEngine.MonoBehaviour { }
    public class SepiaTone : UnityEngine.MonoBehaviour { }
    public class VignetteAndChromaticAberration : UnityEngine.MonoBehaviour { }
}
