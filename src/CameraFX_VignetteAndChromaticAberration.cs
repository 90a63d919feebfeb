using System.Globalization;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Manages the vignette and chromatic aberration camera effect, which can be toggled on or off. Its
/// intensity, chromaticAberration and blur are set by the sliders of its UI scene,
/// Photo_FX_Vignette.
/// </summary>
public class CameraFX_VignetteAndChromaticAberration : CameraFX {
	
	/// <summary>
	/// Looked up on the main camera when the object is created. The main camera must already have a
	/// VignetteAndChromaticAberration component at that time. The component only switches the effect
	/// on and off, so the effect's values are kept in the fields below.
	/// </summary>
	public UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration cameraFX_Component = (VignetteAndChromaticAberration)UnityEngine.Camera.main.GetComponent("VignetteAndChromaticAberration");

	// How dark the corners get.
	public float intensity = 0.375f;
	// Colour fringe strength at the edges.
	public float chromaticAberration = 0.2f;
	// Blur towards the corners.
	public float blur = 0.1f;

	private UISlider intensitySlider;
	private UISlider chromaticAberrationSlider;
	private UISlider blurSlider;

	public CameraFX_VignetteAndChromaticAberration() : base("Photo_FX_Vignette") {
		FXName = "Vignette";
		DisplayName = "Vignette";
	}
	
	/// <summary>
	/// Only the enabled flag is copied. The destination camera must have a
	/// VignetteAndChromaticAberration component.
	/// </summary>
	public override void CopyFX_Component(ref UnityEngine.Camera _dest) {
		var Dest = (VignetteAndChromaticAberration)_dest.GetComponent("VignetteAndChromaticAberration");
		Dest.enabled = cameraFX_Component.enabled;
	}
	public override void RestoreFX_Component(ref UnityEngine.Camera _source) {
		var source = (VignetteAndChromaticAberration)_source.GetComponent("VignetteAndChromaticAberration");
		cameraFX_Component.enabled = source.enabled;
	}
		
	/// <summary>
	/// Runs from the base constructor, after the field initializers, so the sliders start at the
	/// default values.
	/// </summary>
	public override bool Load() {
		UISceneData = UIManager.LoadScene(UISceneName, false, false);
		if(UISceneData == null)
			return(false);

		for(int i = 0; i < UISceneData.elements.Count; i++) {
			SceneElementInformation elementInfo = UISceneData.elements[i];
			switch(elementInfo.element.name){
			case "Photo_FX_Vignette_Intensity":
				intensitySlider = (UISlider)elementInfo.element;
				break;
			case "Photo_FX_Vignette_ChromaticAberration":
				chromaticAberrationSlider = (UISlider)elementInfo.element;
				break;
			case "Photo_FX_Vignette_Blur":
				blurSlider = (UISlider)elementInfo.element;
				break;
			}
		}
		SetSliders();
		ShowUI(false);
		return(true);
	}

	/// <summary>
	/// The sliders give the values every frame.
	/// </summary>
	public override void Update() {
		if(intensitySlider)
			intensity = intensitySlider.sliderValue;
		if(chromaticAberrationSlider)
			chromaticAberration = chromaticAberrationSlider.sliderValue;
		if(blurSlider)
			blur = blurSlider.sliderValue;
	}
	
	public override void EnableFX(bool _value) {
		Debug.Log("[CameraFX " + FXName + "] - " + (_value ? "Enabled" : "Disabled"));
		cameraFX_Component.enabled = _value;
	}
	
	public override void ShowUI(bool _value) {
		if(UISceneData)
			UISceneData.hidden = !_value;
		Debug.Log("[CameraFX " + FXName + "] - " + (_value ? "Visible" : "Hidden"));
	}
	
	public override bool GetEnabledState() {
		return cameraFX_Component.enabled;
	}
	
	public override bool ProcessEvent(string _eventHash, string _value, string _value2) {
		switch(_eventHash) {
			case "DropdownToggleChanged":
				Debug.Log("[CameraFX " + FXName + "] Toggled " + _value2);
				// _value2 must be "true" or "false", otherwise bool.Parse throws.
				EnableFX(bool.Parse(_value2));
				break;
			case "DropdownSelectionChanged":
				ShowUI(bool.Parse(_value2));
				break;
		}
		return false;
	}

	/// <summary> Fetches all relevant information about the FX so it can be saved: the enabled
	/// flag, then intensity, chromaticAberration and blur, each followed by a comma, e.g.
	/// "true,0.375,0.2,0.1,".
	/// </summary>
	public override string Get_FXValues() {
		var retValue = (cameraFX_Component.enabled ? "true" : "false") + ",";
		retValue += intensity.ToString(CultureInfo.InvariantCulture) + ",";
		retValue += chromaticAberration.ToString(CultureInfo.InvariantCulture) + ",";
		retValue += blur.ToString(CultureInfo.InvariantCulture) + ",";
		return retValue;
	}

	/// <summary> Sets the FX by the given values it's expected that the string follows 
	/// the same structure as it is returned by Get_FXValues
	/// </summary>
	public override void Set_FXValues(string _values) {
		// A missing or unreadable value keeps its current setting. An unparsable first field
		// changes nothing.
		var valueArray = _values.Split(',');
		bool enabled = false;
		if(!bool.TryParse(valueArray[0], out enabled)) {
			Debug.LogError("[CameraFX " + FXName + "] Set_FXValues() Failed Parsing");
			return;
		}
		cameraFX_Component.enabled = enabled;
		intensity = ReadValue(valueArray, 1, intensity);
		chromaticAberration = ReadValue(valueArray, 2, chromaticAberration);
		blur = ReadValue(valueArray, 3, blur);
		SetSliders();
	}

	private void SetSliders() {
		if(intensitySlider)
			intensitySlider.sliderValue = intensity;
		if(chromaticAberrationSlider)
			chromaticAberrationSlider.sliderValue = chromaticAberration;
		if(blurSlider)
			blurSlider.sliderValue = blur;
	}

	private float ReadValue(string[] _values, int _index, float _current) {
		float value;
		if(_index < _values.Length && float.TryParse(_values[_index], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			return value;
		return _current;
	}
	
}
