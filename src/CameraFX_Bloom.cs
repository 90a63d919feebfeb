using UnityStandardAssets.ImageEffects;

/// <summary>
/// Manages the bloom camera effect, which can be toggled on or off. Its bloomIntensity and
/// bloomThreshold are set by the sliders of its UI scene, Photo_FX_Bloom.
/// </summary>
public class CameraFX_Bloom : CameraFX_Effect<BloomAndFlares> {

	// How strong the glow is.
	public float bloomIntensity = 1.0f;
	// The brightness above which things glow.
	public float bloomThreshold = 0.5f;

	public CameraFX_Bloom() : base("Photo_FX_Bloom") {
		FXName = "Bloom";
		DisplayName = "Bloom";
	}

	protected override FXValue[] Values() {
		return new FXValue[] {
			new FXValue("Intensity", () => bloomIntensity, v => bloomIntensity = v),
			new FXValue("Threshold", () => bloomThreshold, v => bloomThreshold = v)
		};
	}
}
