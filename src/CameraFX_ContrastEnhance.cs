using UnityStandardAssets.ImageEffects;

/// <summary>
/// Manages the contrast enhance camera effect, which can be toggled on or off. Its intensity,
/// threshold and blurSpread are set by the sliders of its UI scene, Photo_FX_Contrast.
/// </summary>
public class CameraFX_ContrastEnhance : CameraFX_Effect<ContrastEnhance> {

	// How much contrast is added.
	public float intensity = 0.5f;
	// The difference below which nothing is enhanced.
	public float threshold = 0.0f;
	// The size of the area compared.
	public float blurSpread = 1.0f;

	public CameraFX_ContrastEnhance() : base("Photo_FX_Contrast") {
		FXName = "Contrast";
		DisplayName = "Contrast";
	}

	protected override FXValue[] Values() {
		return new FXValue[] {
			new FXValue("Intensity", () => intensity, v => intensity = v),
			new FXValue("Threshold", () => threshold, v => threshold = v),
			new FXValue("BlurSpread", () => blurSpread, v => blurSpread = v)
		};
	}
}
