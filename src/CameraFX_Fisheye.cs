using System.Globalization;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Manages the fisheye camera effect, which can be toggled on or off. Its strengthX and strengthY
/// are set by the sliders of its UI scene, Photo_FX_Fisheye.
/// </summary>
public class CameraFX_Fisheye : CameraFX {
	
	/// <summary>
	/// Looked up on the main camera when the object is created. The main camera must already have a
	/// Fisheye component at that time. The component only switches the effect on and off, so the
	/// effect's values are kept in the fields below.
	/// </summary>
	public UnityStandardAssets.ImageEffects.Fisheye cameraFX_Component = (Fisheye)UnityEngine.Camera.main.GetComponent("Fisheye");

	// Horizontal bulge.
	public float strengthX = 0.05f;
	// Vertical bulge.
	public float strengthY = 0.05f;

	private UISlider strengthXSlider;
	private UISlider strengthYSlider;

	public CameraFX_Fisheye() : base("Photo_FX_Fisheye") {
		FXName = "Fisheye";
		DisplayName = "Fisheye";
	}
	
	/// <summary>
	/// Only the enabled flag is copied. The destination camera must have a Fisheye component.
	/// </summary>
	public override void CopyFX_Component(ref UnityEngine.Camera _dest) {
		var Dest = (Fisheye)_dest.GetComponent("Fisheye");
		Dest.enabled = cameraFX_Component.enabled;
	}
	public override void RestoreFX_Component(ref UnityEngine.Camera _source) {
		var source = (Fisheye)_source.GetComponent("Fisheye");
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
			case "Photo_FX_Fisheye_StrengthX":
				strengthXSlider = (UISlider)elementInfo.element;
				break;
			case "Photo_FX_Fisheye_StrengthY":
				strengthYSlider = (UISlider)elementInfo.element;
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
		if(strengthXSlider)
			strengthX = strengthXSlider.sliderValue;
		if(strengthYSlider)
			strengthY = strengthYSlider.sliderValue;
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
	/// flag, then strengthX and strengthY, each followed by a comma, e.g. "true,0.05,0.05,".
	/// </summary>
	public override string Get_FXValues() {
		var retValue = (cameraFX_Component.enabled ? "true" : "false") + ",";
		retValue += strengthX.ToString(CultureInfo.InvariantCulture) + ",";
		retValue += strengthY.ToString(CultureInfo.InvariantCulture) + ",";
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
		strengthX = ReadValue(valueArray, 1, strengthX);
		strengthY = ReadValue(valueArray, 2, strengthY);
		SetSliders();
	}

	private void SetSliders() {
		if(strengthXSlider)
			strengthXSlider.sliderValue = strengthX;
		if(strengthYSlider)
			strengthYSlider.sliderValue = strengthY;
	}

	private float ReadValue(string[] _values, int _index, float _current) {
		float value;
		if(_index < _values.Length && float.TryParse(_values[_index], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			return value;
		return _current;
	}
	
}
