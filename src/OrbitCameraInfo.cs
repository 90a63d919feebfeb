using System;
using System.Globalization;
using System.Xml;
using UnityEngine;

/// <summary>
/// Where an orbiting camera sits: angleX (pitch) and angleY (yaw) in degrees, the distance back
/// from the point it looks at, and positionOffset, that point's world offset from the orbit
/// target. Read from the Orbit child of a camera Settings node.
/// </summary>
[Serializable]
public class OrbitCameraInfo {
	public float angleX;
	public float angleY;
	public float distance;
	public Vector3 positionOffset = Vector3.zero;

	/// <summary>
	/// Copies _source's values into this object; it does not make a new one.
	/// </summary>
	public void Clone(OrbitCameraInfo _source) {
		angleX = _source.angleX;
		angleY = _source.angleY;
		distance = _source.distance;
		positionOffset = _source.positionOffset;
	}

	/// <summary>
	/// Reads a node such as
	/// &lt;Orbit angleX="15" angleY="-30" distance="6"&gt;&lt;PositionOffset x="0" y="0.1" z="0"/&gt;&lt;/Orbit&gt;.
	/// A missing attribute or child leaves that value at 0.
	/// </summary>
	public static OrbitCameraInfo CreateFromXML(XmlNode _node) {
		OrbitCameraInfo newOrbit = new OrbitCameraInfo();
		newOrbit.angleX = ReadFloat(_node, "angleX");
		newOrbit.angleY = ReadFloat(_node, "angleY");
		newOrbit.distance = ReadFloat(_node, "distance");
		foreach (XmlNode childNode in _node.ChildNodes) {
			if (XML.InvalidXmlNode(childNode, "PositionOffset")) { continue; }
			newOrbit.positionOffset = XML.GetVector3FromNode(childNode);
		}
		return newOrbit;
	}

	static float ReadFloat(XmlNode _node, string _attribute) {
		float value = 0f;
		if (_node.Attributes[_attribute] != null && !float.TryParse(_node.Attributes[_attribute].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value)) {
			Debug.LogWarning("[OrbitCameraInfo] Could not read " + _attribute + " of an Orbit node");
		}
		return value;
	}
}
