using UnityStandardAssets.ImageEffects;

/// <summary>
/// Manages the noise and grain camera effect, which can be toggled on or off. Its intensity and
/// softness are set by the sliders of its UI scene, Photo_FX_Noise.
/// </summary>
public class CameraFX_Noise : CameraFX_Effect<NoiseAndGrain> {

	// How strong the grain is.
	public float intensity = 0.5f;
	// How soft the grain is.
	public float softness = 0.05f;

	public CameraFX_Noise() : base("Photo_FX_Noise") {
		FXName = "Noise";
		DisplayName = "Noise";
	}

	protected override FXValue[] Values() {
		return new FXValue[] {
			new FXValue("Intensity", () => intensity, v => intensity = v),
			new FXValue("Softness", () => softness, v => softness = v)
		};
	}
}
