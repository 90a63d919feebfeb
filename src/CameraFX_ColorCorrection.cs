using UnityStandardAssets.ImageEffects;

/// <summary>
/// Manages the colour correction camera effect, which can be toggled on or off. Its saturation is
/// set by the sliders of its UI scene, Photo_FX_ColorCorrection.
/// </summary>
public class CameraFX_ColorCorrection : CameraFX_Effect<ColorCorrectionCurves> {

	// 0 is grey, 1 unchanged, above 1 more colourful.
	public float saturation = 1.0f;

	public CameraFX_ColorCorrection() : base("Photo_FX_ColorCorrection") {
		FXName = "Color Correction";
		DisplayName = "Color Correction";
	}

	protected override FXValue[] Values() {
		return new FXValue[] {
			new FXValue("Saturation", () => saturation, v => saturation = v)
		};
	}
}
