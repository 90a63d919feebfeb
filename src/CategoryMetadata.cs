/*
 * Builds one metadata descriptor from an XML element for Category.CreateFromXML. It returns null
 * unless all five attributes (name, displayName, displayOrder, dataType, inSortList) are present
 * and displayOrder parses as an integer.
 */
using System.Xml;
using UnityEngine;

public class CategoryMetadata
{
	public static CategoryMetadata CreateFromXML(XmlNode _node)
	{
		if ((_node.Attributes["name"] == null) || (_node.Attributes["displayName"] == null) || (_node.Attributes["displayOrder"] == null) || (_node.Attributes["dataType"] == null) || (_node.Attributes["inSortList"] == null))
		{
			return null;
		}
		int displayOrder = -1;
		if (!int.TryParse(_node.Attributes["displayOrder"].Value, out displayOrder))
		{
			Debug.LogWarning("[CategoryMetadata] Invalid display order id: " + _node.Attributes["displayOrder"].Value + " for category metadata " + _node.Attributes["displayName"].Value);
			return null;
		}
		CategoryMetadata cm = new CategoryMetadata();
		cm.name = _node.Attributes["name"].Value;
		cm.displayName = _node.Attributes["displayName"].Value;
		cm.displayOrder = displayOrder;
		cm.dataType = _node.Attributes["dataType"].Value;
		// An empty inSortList leaves the field at 0, and a non-numeric one makes int.Parse throw
		// FormatException.
		if (!string.IsNullOrEmpty(_node.Attributes["inSortList"].Value))
		{
			cm.inSortList = int.Parse(_node.Attributes["inSortList"].Value);
		}
		return cm;
	}

	public string name;
	public string displayName;
	public int displayOrder;
	public int inSortList;
	public string dataType;
}
