/*
 * Connects the scene's main camera to static helpers that the rest of the game can call without a
 * camera reference. Awake stores Camera.main and its CustomCamera in static fields, turns off
 * shadows on every light under the camera, records the light named CameraDirectional, and loads
 * named CameraSettings from an XML file. Each static method then checks those fields through
 * InvalidMainCamera and forwards to CustomCamera, looking up settings by name where a string is
 * given.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;
using System.Xml;
using UnityStandardAssets.ImageEffects;

public class CameraManager : MonoBehaviour {
	/// <summary>
	/// Shared by every instance, so Awake on a second object overwrites them; the warnings below
	/// report that case.
	/// </summary>
	private static Camera mainCamera = null;
	private static CustomCamera mainCameraScript;

	public static Dictionary<string,CameraSettings> cameraSettings;
	public static Light CameraDirectionalLight;

	public void Awake() {
		if (mainCamera != null) {
			Debug.LogWarning("[CameraManager] CameraManager script already initialized (On too many cameras?)");
		}
		if (mainCameraScript != null) {
			Debug.LogWarning("[CameraManager] CameraManager script already initialized (On too many cameras?)");
		}
		// If the camera or its CustomCamera is missing, Awake returns before the lights and
		// settings are processed, so cameraSettings may stay null and name lookups only log
		// warnings.
		mainCamera = Camera.main;
		if (mainCamera == null) {
			Debug.LogError("[CameraManager] Could not find Main Camera");
			return;
		}
		mainCameraScript = mainCamera.GetComponent<CustomCamera>();
		if (mainCameraScript == null) {
			Debug.LogError("[CameraManager] Could not find CustomCamera component in Main Camera");
			return;
		}
		Light[] childLights = mainCamera.GetComponentsInChildren<Light>();
		for (int index=0;index<childLights.Length;++index) {
			childLights[index].shadows = LightShadows.None;
			// The name match ignores case; if several lights match, the last one found is kept.
			if (string.Compare(childLights[index].name,"CameraDirectional",true) == 0) {
				CameraDirectionalLight = childLights[index];
			}
		}
		LoadCameraSettings("Data/CameraSettings");
	}

    /// <summary>
    /// Does not go through InvalidMainCamera: it does nothing when there is no camera or no
    /// ScreenSpaceAmbientOcclusion component.
    /// </summary>
    public static void TurnOffSSAO()
    {
        if (mainCamera != null)
        {
            ScreenSpaceAmbientOcclusion ssao = mainCamera.gameObject.GetComponent<ScreenSpaceAmbientOcclusion>();
            if (ssao != null)
            {
                ssao.enabled = false;
            }
        }
    }

	/// <summary>
	/// Logs an error and returns true when either cached reference is missing; every forwarding
	/// method below returns early on true, and GetCurrentCameraSettings then returns null.
	/// </summary>
	static bool InvalidMainCamera() {
		if (mainCamera == null || mainCameraScript == null) {
			Debug.LogError("[CameraManager] Can not run CameraManager.TransitionToCameraSettings() due to missing required components");
			return true;
		}
		return false;
	}

	public static void SetTargetFromTransform(Transform _transform) {
		if (InvalidMainCamera()) { return; }
		mainCameraScript.SetTargetFromTransform(_transform);
	}

	/// <summary>
	/// An unknown name or an unloaded settings table logs a warning and leaves the camera target as
	/// it was.
	/// </summary>
	public static void SetTargetFromCameraSettings(string _settingsName) {
		if (InvalidMainCamera()) { return; }
		if (cameraSettings != null && cameraSettings.ContainsKey(_settingsName)) {
			mainCameraScript.SetTargetFromCameraSettings(cameraSettings[_settingsName]);
		} else {
			Debug.LogWarning("[CameraManager] Failed to find specified camera settings: "+_settingsName);
		}
	}

	public static void SetTargetFromCameraSettings(CameraSettings _settings) {
		if (InvalidMainCamera()) { return; }
		mainCameraScript.SetTargetFromCameraSettings(_settings);
	}

	public static void SetOrbitTargetFromTransform(Transform _orbitTransform,OrbitCameraInfo _initialOrbit = null,OrbitCameraInfo _minimumOrbit = null,OrbitCameraInfo _maximumOrbit = null) {
		if (InvalidMainCamera()) { return; }
		mainCameraScript.SetOrbitTargetFromTransform(_orbitTransform,_initialOrbit,_minimumOrbit,_maximumOrbit);
	}

	public static void SetOrbitInfoFromCameraSettings(CameraSettings _settings) {
		if (InvalidMainCamera()) { return; }
		mainCameraScript.SetOrbitInfoFromCameraSettings(_settings);
	}

	public static void SetOrbitInfoFromCameraSettings(string _settingsName) {
		if (InvalidMainCamera()) { return; }
		if (cameraSettings != null && cameraSettings.ContainsKey(_settingsName)) {
			mainCameraScript.SetOrbitInfoFromCameraSettings(cameraSettings[_settingsName]);
		} else {
			Debug.LogWarning("[CameraManager] Failed to find specified camera settings: "+_settingsName);
		}
	}


	public static void SnapToTarget(bool _hasOrbitTarget = false) {
		if (InvalidMainCamera()) { return; }
		mainCameraScript.SnapToTarget(_hasOrbitTarget);
	}

	public static void TransitionToTarget(string _animation, CustomCamera.TransitionEndedDelegate _delegate = null,bool _hasOrbitTarget = false) {
		if (InvalidMainCamera()) { return; }
		mainCameraScript.TransitionToTarget(_animation,_delegate,_hasOrbitTarget);
	}

	public static void TransitionToTarget(string _animation, CustomCameraMode _nextCameraMode,bool _hasOrbitTarget = false) {
		if (InvalidMainCamera()) { return; }
		mainCameraScript.TransitionToTarget(_animation,_nextCameraMode,_hasOrbitTarget);
	}

	public static void StaticMode() {
		if (InvalidMainCamera()) { return; }
		mainCameraScript.SetMode(CustomCameraMode.Static);
	}

	/// <summary>
	/// _limited chooses LimitedOrbit instead of Orbit.
	/// </summary>
	public static void OrbitMode (bool _limited = false) {
		if (InvalidMainCamera()) { return; }
		if (_limited) {
			mainCameraScript.SetMode(CustomCameraMode.LimitedOrbit);
		} else {
			mainCameraScript.SetMode(CustomCameraMode.Orbit);
		}
	}

	public static void AimDownSightMode() {
		if (InvalidMainCamera()) { return; }
		mainCameraScript.SetMode(CustomCameraMode.AimDownSight);
	}

    public static void ZPanAndZoom(Vector3 _initialOffset)
    {
        if (InvalidMainCamera()) { return; }
        // The mode is set before the initial offset is passed in.
        mainCameraScript.SetMode(CustomCameraMode.ZPanAndZoom);
        mainCameraScript.SetInitalOffset(_initialOffset);
    }
	
	public static void EnableInput(bool _enable) {
		if (InvalidMainCamera()) { return; }
		mainCameraScript.EnableInput(_enable);
	}

	public static CameraSettings GetCurrentCameraSettings() {
		if (InvalidMainCamera()) { return null; }
		return mainCameraScript.GetCurrentCameraSettings();
	}

	/// <summary>
	/// Returns false only when the CameraSettings root node can't be loaded. Entries go into the
	/// existing dictionary rather than a new one, and Dictionary.Add throws on a name already
	/// present, whether repeated in the file or left from an earlier load; nodes that
	/// CameraSettings.CreateFromXML rejects are skipped.
	/// </summary>
	static bool LoadCameraSettings(string _filePath) {
		Debug.Log("[CameraManager] Loading camera settings located in "+_filePath);
		XmlNode rootNode = XML.LoadRootXmlNodeFromFile(_filePath,"CameraSettings");
		if (rootNode == null) { return false; }
		if (cameraSettings == null) {
			cameraSettings = new Dictionary<string, CameraSettings>();
		}
		foreach(XmlNode childNode in rootNode.ChildNodes) {
			if (XML.InvalidXmlNode(childNode,"Settings")) { continue; }
			CameraSettings newSettings = CameraSettings.CreateFromXML(childNode);
			if (newSettings != null) {
				cameraSettings.Add(newSettings.name,newSettings);
			}
		}
		return true;
	}
}
