/*
 * Holds a named position and rotation offset for a prefab mount point and builds it from an XML
 * element.
 */
using System.Xml;
using UnityEngine;

[System.Serializable]
public class PrefabMountPointOffset
{
    public string name;
    public Vector3 position;
    public Quaternion rotation;

    public PrefabMountPointOffset(string _name) 
    {
        this.name = _name;

    }
    
    /// <summary>
    /// Returns null with a warning when the name attribute is missing. Otherwise reads "Pos" and
    /// "Rot" children, ignores other elements, and lets a repeated child overwrite the earlier one.
    /// </summary>
    public static PrefabMountPointOffset LoadFromXml(XmlNode _node)
    {
        if (_node.Attributes["name"] == null)
        {
            Debug.LogWarning("[PrefabMountPointOffset] Missing mount point name");
            return null;
        }

        PrefabMountPointOffset offset = new PrefabMountPointOffset(_node.Attributes["name"].Value);

        foreach (XmlNode childNode in _node.ChildNodes)
        {
            if (XML.InvalidXmlNode(childNode, null))
                continue;

            switch (childNode.Name)
            {
                case "Pos":
                    offset.position = XML.GetVector3FromNode(childNode);
                    break;
                case "Rot":
                    // "Rot" holds Euler angles, which are converted to a quaternion.
                    offset.rotation = Quaternion.Euler(XML.GetVector3FromNode(childNode));
                    break;
                default:
                    break;
            }
        }

        return offset;
    }
}
