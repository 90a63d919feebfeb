using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// What the photo-mode effects share: an image-effect component of type T on the main camera,
/// switched on and off, and a list of values, each set by a slider named
/// "&lt;UISceneName&gt;_&lt;suffix&gt;" in the effect's UI scene. A subclass gives its name, its scene and,
/// through Values, its values.
/// </summary>
public abstract class CameraFX_Effect<T> : CameraFX where T : Behaviour {

	/// <summary>
	/// Looked up on the main camera when the object is created, by the component's type name. The
	/// main camera must already have that component at that time. The component only switches the
	/// effect on and off, so the effect's values are kept in the subclass's fields.
	/// </summary>
	public T cameraFX_Component = (T)UnityEngine.Camera.main.GetComponent(typeof(T).Name);

	/// <summary> One value of the effect: the suffix of its slider's name, and how to read and
	/// write the subclass field that keeps it.
	/// </summary>
	protected struct FXValue {
		public string Suffix;
		public Func<float> Get;
		public Action<float> Set;

		public FXValue(string _suffix, Func<float> _get, Action<float> _set) {
			Suffix = _suffix;
			Get = _get;
			Set = _set;
		}
	}

	private FXValue[] values;
	private UISlider[] sliders;

	protected CameraFX_Effect(string _UIScene) : base(_UIScene) {}

	/// <summary> The effect's values, in the order Get_FXValues writes them. None by default.
	/// </summary>
	protected virtual FXValue[] Values() {
		return new FXValue[0];
	}

	/// <summary>
	/// Only the enabled flag is copied. The destination camera must have a T component.
	/// </summary>
	public override void CopyFX_Component(ref UnityEngine.Camera _dest) {
		var Dest = (T)_dest.GetComponent(typeof(T).Name);
		Dest.enabled = cameraFX_Component.enabled;
	}
	public override void RestoreFX_Component(ref UnityEngine.Camera _source) {
		var source = (T)_source.GetComponent(typeof(T).Name);
		cameraFX_Component.enabled = source.enabled;
	}

	/// <summary>
	/// Runs from the base constructor, after the field initializers, so the sliders start at the
	/// default values.
	/// </summary>
	public override bool Load() {
		values = Values();
		sliders = new UISlider[values.Length];
		UISceneData = UIManager.LoadScene(UISceneName, false, false);
		if(UISceneData == null)
			return(false);

		for(int i = 0; i < UISceneData.elements.Count; i++) {
			SceneElementInformation elementInfo = UISceneData.elements[i];
			for(int v = 0; v < values.Length; v++) {
				if(elementInfo.element.name == UISceneName + "_" + values[v].Suffix)
					sliders[v] = (UISlider)elementInfo.element;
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
		for(int v = 0; v < values.Length; v++) {
			if(sliders[v])
				values[v].Set(sliders[v].sliderValue);
		}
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
	/// flag, then each value, each followed by a comma, e.g. "true,1,0.5,".
	/// </summary>
	public override string Get_FXValues() {
		var retValue = (cameraFX_Component.enabled ? "true" : "false") + ",";
		foreach(FXValue value in values)
			retValue += value.Get().ToString(CultureInfo.InvariantCulture) + ",";
		return retValue;
	}

	/// <summary> Sets the FX by the given values it's expected that the string follows
	/// the same structure as it is returned by Get_FXValues
	/// </summary>
	public override void Set_FXValues(string _values) {
		// A missing or unreadable value keeps its current setting. An unparsable first field
		// changes nothing; extra fields are ignored.
		var valueArray = _values.Split(',');
		bool enabled = false;
		if(!bool.TryParse(valueArray[0], out enabled)) {
			Debug.LogError("[CameraFX " + FXName + "] Set_FXValues() Failed Parsing");
			return;
		}
		cameraFX_Component.enabled = enabled;
		for(int v = 0; v < values.Length; v++)
			values[v].Set(ReadValue(valueArray, v + 1, values[v].Get()));
		SetSliders();
	}

	private void SetSliders() {
		for(int v = 0; v < values.Length; v++) {
			if(sliders[v])
				sliders[v].sliderValue = values[v].Get();
		}
	}

	private float ReadValue(string[] _values, int _index, float _current) {
		float value;
		if(_index < _values.Length && float.TryParse(_values[_index], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			return value;
		return _current;
	}

}
