/*
 * Holds four content revision numbers read from a Revision XML document, each reported with a
 * shared clearCacheModifier added, which is kept in PlayerPrefs across sessions.
 */
using System;
using UnityEngine;
using System.Xml;

[Serializable()]
public class Revision
{
	/// <summary>
	/// Start at 1 until LoadRevisionFromXml overwrites them.
	/// </summary>
	static int partRevision = 1;
	static int roomRevision = 1;
	static int bundleRevision = 1;
	static int fullgunRevision = 1;
	
	static ushort clearCacheModifier;
	
	public static int PartRevision
	{
		get
		{
			// Raising the modifier raises every revision by the same amount, e.g. partRevision 3
			// with modifier 2 gives PartRevision 5.
			return partRevision+clearCacheModifier;
		}
	}
	
	public static int RoomRevision
	{
		get
		{
			return roomRevision+clearCacheModifier;
		}
	}
	
	public static int BundleRevision
	{
		get
		{
			return bundleRevision+clearCacheModifier;
		}
	}
	
	public static int FullgunRevision
	{
		get
		{
			return fullgunRevision+clearCacheModifier;
		}
	}
	
	public static ushort ClearCacheModifier
	{
		get
		{
		 	return clearCacheModifier;
		}
		set
		{
			clearCacheModifier = value;
			// Persisted right away so LoadRevisionFromXml restores the same value on the next
			// start.
			PlayerPrefs.SetInt("clearCacheModifier",clearCacheModifier);
			Debug.Log("[Revision] clearCacheModifer is now "+ clearCacheModifier);
		}
	}
	
	public static bool LoadRevisionFromXml(string _content)
	{
		// Restored before parsing so the getters include the stored modifier; it defaults to 0
		// when none was saved.
		clearCacheModifier = (ushort)PlayerPrefs.GetInt("clearCacheModifier",0);	
		
		Debug.Log("[Revision] Loading revision from " + _content +" clearCacheModifer "+ clearCacheModifier);
		XmlNode rootNode = XML.LoadRootXmlNode( _content, "Revision");
		if(rootNode == null)
		{
			return false;
		}
		
		foreach(XmlNode node in rootNode.ChildNodes)
		{
			if(XML.InvalidXmlNode(node))
			{
				continue;
			}
			
			switch(node.Name)
			{
				// <Rev name="Parts" revisionNumber="1" />
				case "Rev":
					// Rev entries whose name matches none of the four cases are ignored.
					switch(node.Attributes["name"].InnerText)
					{
						case "Parts":
							// When the text is not a number, TryParse leaves the revision at 0
							// rather than its earlier value.
							int.TryParse(node.Attributes["revisionNumber"].InnerText, out partRevision);
						Debug.Log("partRevision "+ partRevision);
							break;
						case "BundleParts":
							int.TryParse(node.Attributes["revisionNumber"].InnerText, out bundleRevision);
						Debug.Log("bundleRevision "+ bundleRevision);
							break;
						case "FullGuns":
							int.TryParse(node.Attributes["revisionNumber"].InnerText, out fullgunRevision);
						Debug.Log("fullgunRevision "+ fullgunRevision);
							break;
						case "Rooms":
							int.TryParse(node.Attributes["revisionNumber"].InnerText, out roomRevision);
						Debug.Log("roomRevision "+ roomRevision);
							break;
					}
					break;
			}
		}
		
		return true;
	}

}
