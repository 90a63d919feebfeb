using UnityEngine;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Manages the sepia tone camera effect, which can be toggled on or off. It has no values to set,
/// so its UI scene, Photo_FX_Sepia, holds no sliders.
/// </summary>
public class CameraFX_Sepia : CameraFX {
	
	/// <summary>
	/// Looked up on the main camera when the object is created. The main camera must already have a
	/// SepiaTone component at that time.
	/// </summary>
	public UnityStandardAssets.ImageEffects.SepiaTone cameraFX_Component = (SepiaTone)UnityEngine.Camera.main.GetComponent("SepiaTone");

	public CameraFX_Sepia() : base("Photo_FX_Sepia") {
		FXName = "Sepia";
		DisplayName = "Sepia";
	}
	
	/// <summary>
	/// Only the enabled flag is copied. The destination camera must have a SepiaTone component.
	/// </summary>
	public override void CopyFX_Component(ref UnityEngine.Camera _dest) {
		var Dest = (SepiaTone)_dest.GetComponent("SepiaTone");
		Dest.enabled = cameraFX_Component.enabled;
	}
	public override void RestoreFX_Component(ref UnityEngine.Camera _source) {
		var source = (SepiaTone)_source.GetComponent("SepiaTone");
		cameraFX_Component.enabled = source.enabled;
	}
		
	public override bool Load() {
		UISceneData = UIManager.LoadScene(UISceneName, false, false);
		if(UISceneData == null)
			return(false);
		ShowUI(false);
		return(true);
	}

	public override void Update() {}
	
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
	/// flag followed by a comma, e.g. "true,".
	/// </summary>
	public override string Get_FXValues() {
		var retValue = (cameraFX_Component.enabled ? "true" : "false") + ",";
		return retValue;
	}

	/// <summary> Sets the FX by the given values it's expected that the string follows 
	/// the same structure as it is returned by Get_FXValues
	/// </summary>
	public override void Set_FXValues(string _values) {
		// Extra fields are ignored. An unparsable first field leaves the current state as it is.
		var valueArray = _values.Split(',');
		bool enabled = false;
		if(!bool.TryParse(valueArray[0], out enabled)) {
			Debug.LogError("[CameraFX " + FXName + "] Set_FXValues() Failed Parsing");
			return;
		}
		cameraFX_Component.enabled = enabled;
	}
	
}
