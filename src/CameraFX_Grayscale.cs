using UnityStandardAssets.ImageEffects;

/// <summary>
/// Manages the grayscale camera effect, which can be toggled on or off. Its rampOffset is set by
/// the sliders of its UI scene, Photo_FX_Grayscale.
/// </summary>
public class CameraFX_Grayscale : CameraFX_Effect<Grayscale> {

	// Shifts the grey ramp darker (below 0) or lighter.
	public float rampOffset = 0.0f;

	public CameraFX_Grayscale() : base("Photo_FX_Grayscale") {
		FXName = "Grayscale";
		DisplayName = "Grayscale";
	}

	protected override FXValue[] Values() {
		return new FXValue[] {
			new FXValue("RampOffset", () => rampOffset, v => rampOffset = v)
		};
	}
}
