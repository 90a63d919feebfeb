using System.Globalization;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Manages the contrast enhance camera effect, which can be toggled on or off. Its intensity,
/// threshold and blurSpread are set by the sliders of its UI scene, Photo_FX_Contrast.
/// </summary>
public class CameraFX_ContrastEnhance : CameraFX {
	
	/// <summary>
	/// Looked up on the main camera when the object is created. The main camera must already have a
	/// ContrastEnhance component at that time. The component only switches the effect on and off, so
	/// the effect's values are kept in the fields below.
	/// </summary>
	public UnityStandardAssets.ImageEffects.ContrastEnhance cameraFX_Component = (ContrastEnhance)UnityEngine.Camera.main.GetComponent("ContrastEnhance");

	// How much contrast is added.
	public float intensity = 0.5f;
	// The difference below which nothing is enhanced.
	public float threshold = 0.0f;
	// The size of the area compared.
	public float blurSpread = 1.0f;

	private UISlider intensitySlider;
	private UISlider thresholdSlider;
	private UISlider blurSpreadSlider;

	public CameraFX_ContrastEnhance() : base("Photo_FX_Contrast") {
		FXName = "Contrast";
		DisplayName = "Contrast";
	}
	
	/// <summary>
	/// Only the enabled flag is copied. The destination camera must have a ContrastEnhance component.
	/// </summary>
	public override void CopyFX_Component(ref UnityEngine.Camera _dest) {
		var Dest = (ContrastEnhance)_dest.GetComponent("ContrastEnhance");
		Dest.enabled = cameraFX_Component.enabled;
	}
	public override void RestoreFX_Component(ref UnityEngine.Camera _source) {
		var source = (ContrastEnhance)_source.GetComponent("ContrastEnhance");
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
			case "Photo_FX_Contrast_Intensity":
				intensitySlider = (UISlider)elementInfo.element;
				break;
			case "Photo_FX_Contrast_Threshold":
				thresholdSlider = (UISlider)elementInfo.element;
				break;
			case "Photo_FX_Contrast_BlurSpread":
				blurSpreadSlider = (UISlider)elementInfo.element;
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
		if(thresholdSlider)
			threshold = thresholdSlider.sliderValue;
		if(blurSpreadSlider)
			blurSpread = blurSpreadSlider.sliderValue;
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
	/// flag, then intensity, threshold and blurSpread, each followed by a comma, e.g. "true,0.5,0,1,".
	/// </summary>
	public override string Get_FXValues() {
		var retValue = (cameraFX_Component.enabled ? "true" : "false") + ",";
		retValue += intensity.ToString(CultureInfo.InvariantCulture) + ",";
		retValue += threshold.ToString(CultureInfo.InvariantCulture) + ",";
		retValue += blurSpread.ToString(CultureInfo.InvariantCulture) + ",";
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
		threshold = ReadValue(valueArray, 2, threshold);
		blurSpread = ReadValue(valueArray, 3, blurSpread);
		SetSliders();
	}

	private void SetSliders() {
		if(intensitySlider)
			intensitySlider.sliderValue = intensity;
		if(thresholdSlider)
			thresholdSlider.sliderValue = threshold;
		if(blurSpreadSlider)
			blurSpreadSlider.sliderValue = blurSpread;
	}

	private float ReadValue(string[] _values, int _index, float _current) {
		float value;
		if(_index < _values.Length && float.TryParse(_values[_index], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			return value;
		return _current;
	}
	
}
