/*
 * Builds evenly spaced rail mount points between a begin and an end transform, using per-type
 * spacing and naming data loaded from XML into a static list. LoadFromXML must fill RailInfo
 * first, because CreateMountPoints and GetMountPointName look a type up there.
 * CreateRailInformation checks its inputs, forces unit scale on both ends and asks
 * CreateMountPoints for the ordered list of points. It then wraps that list with the part, type
 * and rotation. DetachMountPoints later unparents every point in the list.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class RailInfo_Data
{
	public string RailType;
	public float RailSpacing;
	public string MountPtName;

	public RailInfo_Data()
	{
		RailType = string.Empty;
		RailSpacing = 0;
		MountPtName = string.Empty;
	}
}

[System.Serializable]
public class RailInformation
{
	const float railTolerance = 0.01f;

	public string name;
	public string mountType;
	public string type;
	public List<Transform> mountPoints;
	public float rotation;
	public GunModelPart part;

    /// <summary>
    /// Shared by every rail. LoadFromXML only appends to it, so entries from earlier loads remain.
    /// </summary>
    public static List<RailInfo_Data> RailInfo = new List<RailInfo_Data>();

    public RailInformation()
    {
        name = null;
        type = "PIC";
        mountPoints = null;
        rotation = 0;
    }

	public void DetachMountPoints()
	{
		if (mountPoints == null)
			return;

		for (int i = 0; i < mountPoints.Count; ++i)
		{
			SceneUtils.ParentAndResetTransform(mountPoints[i], null);
		}
	}

    /// <summary>
    /// Returns the mount point name of the first entry whose type matches exactly. An unknown type
    /// logs a warning and yields "RAIL_INVALID".
    /// </summary>
    public static string GetMountPointName(string _type)
    {
        foreach (RailInfo_Data _data in RailInfo)
        {
            if (_data.RailType == _type)
            {
                return _data.MountPtName;
            }
        }

        Debug.LogWarning("[RailInformation] Unsupported rail type " + _type);

        return "RAIL_INVALID";
    }

	/// <summary>
	/// Returns null when the part or either end is missing. Otherwise the names follow the inputs:
	/// type "PIC" with name "Top" gives name "PIC_Top" and mountType "RAIL_PIC".
	/// </summary>
	public static RailInformation CreateRailInformation(GunModelPart _part, string _name, string _type, Transform _begin, Transform _end)
	{
		if (_part == null || _begin == null || _end == null)
			return null;

		if (_begin.localScale != Vector3.one || _end.localScale != Vector3.one)	// hopefully catch CSX1 rail being nornalized to (0, 180, 0) but local scale being (.95, 1, 1). normally we would not want to touch another artists transform, but when doing preview, and not games mesh supports this."
		{
			Debug.LogWarning("[RailInformation] " + _part.name + " " + _name + " has an invalid scale on Begin: " + _begin.name + " or End: " + _end.name);
			_begin.localScale = Vector3.one;
			_end.localScale = Vector3.one;
		}

        List<Transform> _mountPoints = CreateMountPoints(_name, _type, _begin, _end, _part.name);
		if (_mountPoints == null)
		{
			Debug.LogWarning("[RailInformation] Unable to create list of mount points " + _name);
			return null;
		}

		RailInformation _rail = new RailInformation();
		_rail.name = _type + "_" + _name;
		_rail.mountType = "RAIL_" + _type;
		_rail.part = _part;
		_rail.type = _type;
		_rail.rotation = Mathf.Round(_begin.localRotation.eulerAngles.y);	// for prisim rails
		_rail.mountPoints = _mountPoints;
		return _rail;
	}

    /// <summary>
    /// Returns the begin transform, any new clones and the end transform, in order along the rail.
    /// The begin and end objects are renamed in place.
    /// </summary>
    public static List<Transform> CreateMountPoints(string _name, string _type, Transform _begin, Transform _end, string _objectName)
    {
        float _railSpacing = 0;
        // There is no break, so if several entries share a type the last one's spacing is used. A
        // type with no entry leaves the spacing at 0.
        foreach (RailInfo_Data _data in RailInfo)
        {
            if (_data.RailType == _type)
            {
                _railSpacing = _data.RailSpacing;
            }
        }
        List<Transform> __mountPoints = new List<Transform>();
        Vector3 _startPoint = _begin.localPosition;
        Vector3 _endPoint = _end.localPosition;
        Vector3 v_diff = (_endPoint - _startPoint);
        float railLength = v_diff.magnitude;

        string keyName = "RAIL_" + _type + "_" + _name + "_";

        __mountPoints.Add(_begin);
        // For type "PIC" and name "Top" this gives "RAIL_PIC_Top_001". Later points count up from
        // 002.
        _begin.name = keyName + "001";

        // A rail shorter than one spacing, or of a type with no spacing, keeps only the begin
        // point. The end transform is destroyed, so callers must not hold on to it.
        if (railLength < _railSpacing || _railSpacing <= 0)
        {
            GameObject.Destroy(_end.gameObject);
            return __mountPoints;
        }

        // Clones are parented to the begin point's parent, so local positions taken from begin and
        // end place them on the same line.
        Transform _parent = _begin.parent;
        Vector3 v_step = v_diff.normalized * _railSpacing;
        Vector3 nextSpot = _startPoint + v_step;
        int pointNumber = 2;

        // Stepping stops once the next spot is within spacing minus tolerance of the end. Example:
        // length 0.1 and spacing 0.03 add clones at 0.03 (distance 0.07) and 0.06 (distance 0.04).
        // The spot at 0.09 is only 0.01 from the end, so the end becomes 004.
        while (Vector3.Distance(nextSpot, _endPoint) > (_railSpacing - railTolerance))
        {
            GameObject newPoint = GameObject.Instantiate(_begin.gameObject);
            newPoint.transform.parent = _parent;
            newPoint.transform.localScale = Vector3.one;
            newPoint.transform.localRotation = _begin.localRotation;
            newPoint.transform.localPosition = nextSpot;
            newPoint.name = keyName + pointNumber.ToString("D3");		// padded to 3 digits, base 10	
            __mountPoints.Add(newPoint.transform);
            ++pointNumber;
            nextSpot += v_step;
        }

        // The end transform takes the number after the last clone, so the names stay consecutive.
        _end.name = keyName + pointNumber.ToString("D3");
        __mountPoints.Add(_end);
        return __mountPoints;
    }

    /// <summary>
    /// Reads each child node that passes XML.InvalidXmlNode as a "Rail" into a RailInfo_Data entry.
    /// Returns false when there is no root node or a Rail node lacks a type.
    /// </summary>
    public static bool LoadFromXML(string _content) {
        XmlNode _root = XML.LoadRootXmlNode(_content, "RailInfo");
        if (_root == null) {
            return false;
        }
        
        foreach (XmlNode _node in _root.ChildNodes)
        {
            if (XML.InvalidXmlNode(_node, "Rail")) {
                continue;
            }
            
            // Returning here leaves any entries already added in RailInfo.
            if (_node.Attributes["type"] == null)
            {
                return false;
            }
            RailInfo_Data _data = new RailInfo_Data();
            _data.RailType = _node.Attributes["type"].Value;
            // A missing spacing stays 0, and a failed parse also gives 0 because TryParse writes 0
            // on failure. With a spacing of 0, CreateMountPoints keeps only the begin point for
            // that type.
            if (_node.Attributes["spacing"] != null && !float.TryParse(_node.Attributes["spacing"].Value, out _data.RailSpacing))
            {
                Debug.LogWarning("[RailInformation] Unable to parse rail spacing for rail " + _data.RailType);
            }
            if (_node.Attributes["mountPtName"] != null)
            {
                _data.MountPtName = _node.Attributes["mountPtName"].Value;
            }
            RailInfo.Add(_data);
        }
        return true;
    }
}
