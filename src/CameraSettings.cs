/*
 * Describes one named camera setup, with position, rotation, vertical field of view and optional
 * orbit information, read from a Settings XML node.
 */
using System.Xml;
using UnityEngine;

public class CameraSettings {
	public string name;
	public Vector3 position = Vector3.zero;
	public Vector3 rotation = Vector3.zero;
	public float fieldOfView = 60f;	// Vertical fov
	public OrbitCameraInfo orbit;
	
	public static CameraSettings CreateFromXML(XmlNode _node) {
		CameraSettings newCameraSettings = new CameraSettings();
		// A missing name rejects the node with null; a missing fov keeps the 60 default.
		// float.Parse uses the current culture and throws on malformed text.
		if (_node.Attributes["name"]==null) {
			Debug.LogWarning("[CameraSettings] Could not find name for camera setting");
			return null;
		}
		newCameraSettings.name = _node.Attributes["name"].Value;
		if (_node.Attributes["fov"] != null) {
			newCameraSettings.fieldOfView = float.Parse(_node.Attributes["fov"].Value);
		} else {
			Debug.LogWarning("[CameraSettings] Could not find fov for camera setting "+newCameraSettings.name);
		}
		foreach (XmlNode childNode in _node.ChildNodes) {
			// Children are matched by exact name, unknown ones are skipped, and a repeated child
			// overwrites the earlier value.
			switch (childNode.Name) {
				case "Position":
					newCameraSettings.position = XML.GetVector3FromNode(childNode);
					break;
				case "Rotation":
					newCameraSettings.rotation = XML.GetVector3FromNode(childNode);
					break;
				case "Orbit":
					newCameraSettings.orbit = OrbitCameraInfo.CreateFromXML(childNode);
					break;
			}
		}
		return newCameraSettings;
	}
}
