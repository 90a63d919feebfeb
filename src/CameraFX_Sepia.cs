using UnityStandardAssets.ImageEffects;

/// <summary>
/// Manages the sepia tone camera effect, which can be toggled on or off. It has no values to set,
/// so its UI scene, Photo_FX_Sepia, holds no sliders.
/// </summary>
public class CameraFX_Sepia : CameraFX_Effect<SepiaTone> {

	public CameraFX_Sepia() : base("Photo_FX_Sepia") {
		FXName = "Sepia";
		DisplayName = "Sepia";
	}
}
