using UnityStandardAssets.ImageEffects;

/// <summary>
/// Manages the vignette and chromatic aberration camera effect, which can be toggled on or off. Its
/// intensity, chromaticAberration and blur are set by the sliders of its UI scene,
/// Photo_FX_Vignette.
/// </summary>
public class CameraFX_VignetteAndChromaticAberration : CameraFX_Effect<VignetteAndChromaticAberration> {

	// How dark the corners get.
	public float intensity = 0.375f;
	// Colour fringe strength at the edges.
	public float chromaticAberration = 0.2f;
	// Blur towards the corners.
	public float blur = 0.1f;

	public CameraFX_VignetteAndChromaticAberration() : base("Photo_FX_Vignette") {
		FXName = "Vignette";
		DisplayName = "Vignette";
	}

	protected override FXValue[] Values() {
		return new FXValue[] {
			new FXValue("Intensity", () => intensity, v => intensity = v),
			new FXValue("ChromaticAberration", () => chromaticAberration, v => chromaticAberration = v),
			new FXValue("Blur", () => blur, v => blur = v)
		};
	}
}
