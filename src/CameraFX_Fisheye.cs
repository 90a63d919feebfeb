using UnityStandardAssets.ImageEffects;

/// <summary>
/// Manages the fisheye camera effect, which can be toggled on or off. Its strengthX and strengthY
/// are set by the sliders of its UI scene, Photo_FX_Fisheye.
/// </summary>
public class CameraFX_Fisheye : CameraFX_Effect<Fisheye> {

	// Horizontal bulge.
	public float strengthX = 0.05f;
	// Vertical bulge.
	public float strengthY = 0.05f;

	public CameraFX_Fisheye() : base("Photo_FX_Fisheye") {
		FXName = "Fisheye";
		DisplayName = "Fisheye";
	}

	protected override FXValue[] Values() {
		return new FXValue[] {
			new FXValue("StrengthX", () => strengthX, v => strengthX = v),
			new FXValue("StrengthY", () => strengthY, v => strengthY = v)
		};
	}
}
