using System;
using System.Globalization;
using System.Xml;
using UnityEngine;

/// <summary>
/// Static helpers to load XML documents and read rects, colors and vectors from node attributes.
/// Numbers use '.' decimals whatever the device culture.
/// </summary>
public static class XML
{
	/// <summary>
	/// True when the node should be skipped: null, not an element (comment, text, whitespace), or
	/// not named _expectedName when one is given. A wrong name is not an error.
	/// </summary>
	public static bool InvalidXmlNode(XmlNode _node, string _expectedName = null)
	{
		if (_node == null || _node.NodeType != XmlNodeType.Element)	{ return true; }
		
		return _expectedName != null && _node.Name != _expectedName;
	}
	
	/// <summary>
	/// Parses _xmlText and returns its root element, or null (logged) on a parse error or when the
	/// root is not named _rootName.
	/// </summary>
	public static XmlNode LoadRootXmlNode(string _xmlText, string _rootName)
	{
		if (string.IsNullOrEmpty(_xmlText))
		{
			Debug.LogWarning("[XML] LoadRootXmlNode - no text for root " + _rootName);
			return null;
		}
		
		XmlDocument document = new XmlDocument();
		try
		{
			document.LoadXml(_xmlText);
		}
		catch (XmlException e)
		{
			Debug.LogError("[XML] LoadRootXmlNode - failed to parse " + _rootName + ": " + e.Message);
			return null;
		}
		
		XmlNode root = document.DocumentElement;
		if (InvalidXmlNode(root, _rootName))
		{
			Debug.LogWarning("[XML] LoadRootXmlNode - root node is not " + _rootName);
			return null;
		}
		return root;
	}
	
	/// <summary>
	/// Same as LoadRootXmlNode for a TextAsset read through Resources (path without extension).
	/// </summary>
	public static XmlNode LoadRootXmlNodeFromFile(string _resourcePath, string _rootName)
	{
		TextAsset asset = Resources.Load<TextAsset>(_resourcePath);
		if (asset == null)
		{
			Debug.LogError("[XML] LoadRootXmlNodeFromFile - resource not found: " + _resourcePath);
			return null;
		}
		return LoadRootXmlNode(asset.text, _rootName);
	}
	
	/// <summary>
	/// True when the node has the x, y, width and height attributes GetRectFromNode reads.
	/// </summary>
	public static bool NodeContainsRect(XmlNode _node)
	{
		if (_node == null || _node.Attributes == null)	{ return false; }
		
		return _node.Attributes["x"] != null && _node.Attributes["y"] != null
			&& _node.Attributes["width"] != null && _node.Attributes["height"] != null;
	}
	
	public static Rect GetRectFromNode(XmlNode _node)
	{
		return new Rect(GetFloat(_node, "x", 0f), GetFloat(_node, "y", 0f), GetFloat(_node, "width", 0f), GetFloat(_node, "height", 0f));
	}
	
	/// <summary>
	/// Reads r, g, b (0 to 1) and an optional a, which defaults to 1.
	/// </summary>
	public static Color GetColorFromNode(XmlNode _node)
	{
		return new Color(GetFloat(_node, "r", 0f), GetFloat(_node, "g", 0f), GetFloat(_node, "b", 0f), GetFloat(_node, "a", 1f));
	}
	
	public static Vector3 GetVector3FromNode(XmlNode _node)
	{
		return new Vector3(GetFloat(_node, "x", 0f), GetFloat(_node, "y", 0f), GetFloat(_node, "z", 0f));
	}
	
	// A missing or unreadable attribute gives _default.
	private static float GetFloat(XmlNode _node, string _attribute, float _default)
	{
		if (_node == null || _node.Attributes == null || _node.Attributes[_attribute] == null)	{ return _default; }
		
		float value;
		if (float.TryParse(_node.Attributes[_attribute].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
		{
			return value;
		}
		Debug.LogWarning("[XML] Bad number in attribute " + _attribute + " of " + _node.Name);
		return _default;
	}
}
