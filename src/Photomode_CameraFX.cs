using UnityEngine;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Base for a photo-mode camera effect that has its own UI scene. The constructor calls the
/// abstract Load, so subclass Load runs before the subclass constructor body and field initializers
/// that come after it.
/// </summary>
public abstract class CameraFX {
	public	string					DisplayName;
	public	string					FXName;
	public	string					UISceneName;
	protected UIScene				UISceneData;									// UIScene to work with

	public abstract void Update();													// Update the FX
	public abstract bool Load();													// Load the Camera FX UI scene
	public abstract void EnableFX(bool _value = true);								// Sets if the FX is enabled or disabled.
	public abstract bool GetEnabledState();											// get if the FX is enabled
	public abstract void ShowUI(bool _value);										// Toggles visibility of the UIScene
	public abstract string Get_FXValues();											// Return the FX Values
	public abstract void Set_FXValues(string _values);								// Set the FX Values
	public abstract void CopyFX_Component(ref UnityEngine.Camera _dest);			// Copy the FX state to the given Camera
	public abstract void RestoreFX_Component(ref UnityEngine.Camera _source);		// Restore the FX state from the given Camera

	public abstract bool ProcessEvent(string _eventHash, string _value = null, string _value2 = null);
	
	public CameraFX(string _sceneName) {
		UISceneName = _sceneName;		// Set the UIScene
		if(!Load())														// Load this FX
			Debug.Log("[Photomode CameraFX] Failed to load UIScene " + UISceneName );
	}

	public virtual void Unload() {
		if(UISceneData)
			UIManager.UnloadScene(UISceneName);
	}

}

/// <summary> Manages the antialiasing camera effect, which can be toggled on or off.
/// </summary>
public class CameraFX_AA : CameraFX {
	
	/// <summary>
	/// Looked up on the main camera when the object is created. The main camera must already have
	/// an Antialiasing component at that time.
	/// </summary>
	public UnityStandardAssets.ImageEffects.Antialiasing cameraFX_Component = (Antialiasing)UnityEngine.Camera.main.GetComponent("Antialiasing");

	public CameraFX_AA() : base("Photo_FX_AA") {
		FXName = "Antialiasing";
		DisplayName = "Antialiasing";
	}
	
	/// <summary>
	/// Only the enabled flag is copied. The destination camera must have an Antialiasing component.
	/// </summary>
	public override void CopyFX_Component(ref UnityEngine.Camera _dest) {
		var Dest = (Antialiasing)_dest.GetComponent("Antialiasing");
		Dest.enabled = cameraFX_Component.enabled;

	}
	public override void RestoreFX_Component(ref UnityEngine.Camera _source) {
		var source = (Antialiasing)_source.GetComponent("Antialiasing");
		cameraFX_Component.enabled = source.enabled;

	}
		
	public override bool Load() {
		UISceneData = UIManager.LoadScene(UISceneName, false, false);

		for(int i = 0; i < UISceneData.elements.Count; i++) {
			SceneElementInformation elementInfo = UISceneData.elements[i];
			switch(elementInfo.element.name){
			case "test": 
				break;
			}
		}
		ShowUI(false);
		return(true);
	}
	
	public override void Unload() {
		base.Unload();	
	}

	public override void Update() {}
	
	public override void EnableFX(bool _value) {
		if(_value){
			Debug.Log("[CameraFX " + FXName + "] - Enabled");
			cameraFX_Component.enabled = _value;							// enable it
		}
		else {
			Debug.Log("[CameraFX " + FXName + "] - Disabled");
			cameraFX_Component.enabled = _value;							// disable it
		}
	}
	
	public override void ShowUI(bool _value) {
		UISceneData.hidden = !_value;
		if(_value){
			Debug.Log("[CameraFX " + FXName + "] - Visible");
		}
		else {
			Debug.Log("[CameraFX " + FXName + "] - Hidden");
		}
	}
	
	public override bool GetEnabledState() {
		return cameraFX_Component.enabled;
	}
	
	public override bool ProcessEvent(string _eventHash, string _value, string _value2) {
		switch(_eventHash) {
			case "DropdownToggleChanged":
				Debug.Log("[CameraFX " + FXName + "] Toggled " + _value2);
				// _value2 must be "true" or "false", otherwise bool.Parse throws.
				var enabled = bool.Parse(_value2);
				EnableFX(enabled);
				break;
			case "DropdownSelectionChanged":
				var isSelected = bool.Parse(_value2);
				this.ShowUI(isSelected);
				break;
		}
		return false;
	}

	/// <summary> Fetches all relevant information about the FX so it can be saved
	/// i.e.: All its values, Custom objects ect.
	/// </summary>
	public override string Get_FXValues() {
		// The format is the enabled flag followed by a comma, for example "true,". Set_FXValues
		// reads only the first field.
		return (cameraFX_Component.enabled ? "true" : "false") + ",";
	}

	/// <summary> Sets the FX by the given values it's expected that the string follows 
	/// the same structure as it is returned by Get_FXValues
	/// </summary>
	public override void Set_FXValues(string _values) {
		// Extra fields are ignored. An unparsable first field leaves the current state as it is.
		var valueArray = _values.Split(',');
		bool enabled = false;
		bool parseSuccess = bool.TryParse(valueArray[0], out enabled);
		if(parseSuccess)
			cameraFX_Component.enabled = enabled;
		else
			Debug.LogError("[CameraFX " + FXName + "] Set_FXValues() Failed Parsing");
	}
	
}
