using System.Globalization;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Manages the grayscale camera effect, which can be toggled on or off. Its rampOffset is set by
/// the sliders of its UI scene, Photo_FX_Grayscale.
/// </summary>
public class CameraFX_Grayscale : CameraFX {
	
	/// <summary>
	/// Looked up on the main camera when the object is created. The main camera must already have a
	/// Grayscale component at that time. The component only switches the effect on and off, so the
	/// effect's values are kept in the fields below.
	/// </summary>
	public UnityStandardAssets.ImageEffects.Grayscale cameraFX_Component = (Grayscale)UnityEngine.Camera.main.GetComponent("Grayscale");

	// Shifts the grey ramp darker (below 0) or lighter.
	public float rampOffset = 0.0f;

	private UISlider rampOffsetSlider;

	public CameraFX_Grayscale() : base("Photo_FX_Grayscale") {
		FXName = "Grayscale";
		DisplayName = "Grayscale";
	}
	
	/// <summary>
	/// Only the enabled flag is copied. The destination camera must have a Grayscale component.
	/// </summary>
	public override void CopyFX_Component(ref UnityEngine.Camera _dest) {
		var Dest = (Grayscale)_dest.GetComponent("Grayscale");
		Dest.enabled = cameraFX_Component.enabled;
	}
	public override void RestoreFX_Component(ref UnityEngine.Camera _source) {
		var source = (Grayscale)_source.GetComponent("Grayscale");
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
			case "Photo_FX_Grayscale_RampOffset":
				rampOffsetSlider = (UISlider)elementInfo.element;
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
		if(rampOffsetSlider)
			rampOffset = rampOffsetSlider.sliderValue;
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
	/// flag, then rampOffset, each followed by a comma, e.g. "true,0,".
	/// </summary>
	public override string Get_FXValues() {
		var retValue = (cameraFX_Component.enabled ? "true" : "false") + ",";
		retValue += rampOffset.ToString(CultureInfo.InvariantCulture) + ",";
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
		rampOffset = ReadValue(valueArray, 1, rampOffset);
		SetSliders();
	}

	private void SetSliders() {
		if(rampOffsetSlider)
			rampOffsetSlider.sliderValue = rampOffset;
	}

	private float ReadValue(string[] _values, int _index, float _current) {
		float value;
		if(_index < _values.Length && float.TryParse(_values[_index], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			return value;
		return _current;
	}
	
}
