/*
 * Keeps one shared record per prefab id and attaches mount point offsets to those records in a
 * second pass. LoadPrefabInformationFromXml creates or returns the cached record while parts are
 * parsed. LoadPrefabMountPointOffsets later reads a Prefabs document and hands each Prefab node to
 * ProcessMountPointOffsetNode, which only updates prefabs already in the cache.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Collections.Generic;

[Serializable]
public class PrefabInformation {
	public string name;
	public string path;
	/// <summary>
	/// A revision that is not a number becomes 0 through TryParse.
	/// </summary>
	public int revision=-1;
	
	[NonSerialized]
	public List<PrefabMountPointOffset> mountPoints;
	
	public static Dictionary<int, PrefabInformation> prefabs=new Dictionary<int, PrefabInformation>();
	
	public static PrefabInformation LoadPrefabInformationFromXml(XmlNode _node) {
		if(_node.Attributes["id"]==null || _node.Attributes["name"]==null || _node.Attributes["path"]==null || _node.Attributes["revision"]==null) {
			return null;
		}
		int prefabId=-1;
		// A bad id gives no prefab, so the part that names it is not loaded.
		if(!int.TryParse(_node.Attributes["id"].Value, out prefabId) || prefabId<0) {
			Debug.LogWarning("[PartInformation] LoadPrefabInformationFromXml() - Unable to parse prefab index " + _node.Attributes["id"].Value);
			return null;
		}
		// A cached prefab is returned as is, so the name, path and revision of later nodes with
		// the same id are ignored.
		if(prefabs.ContainsKey(prefabId)) {
			return prefabs[prefabId];
		}
		PrefabInformation prefab=new PrefabInformation();
		prefab.name=_node.Attributes["name"].Value;
		prefab.path=_node.Attributes["path"].Value;
		if(!int.TryParse(_node.Attributes["revision"].Value, out prefab.revision)) {
			Debug.LogWarning("[PartInformation] LoadPrefabInformationFromXml() - Unable to parse revision number " + _node.Attributes["revision"].Value);
		}
		prefabs.Add(prefabId, prefab);
		return prefab;
	}
	
	public static bool LoadPrefabMountPointOffsets(string _content) {
		Debug.Log("[PartInformation] Loading gun model parts' offsets from " + _content);
		
		System.Xml.XmlNode rootNode=XML.LoadRootXmlNode(_content, "Prefabs");
		if(rootNode==null) {
			return false;
		}
		
		// load parts
		foreach(System.Xml.XmlNode node in rootNode.ChildNodes) {
			if(XML.InvalidXmlNode(node, "Prefab")) {
				continue;
			}
			ProcessMountPointOffsetNode(node);
		}
		
		// Returns true once the root reads, even if every Prefab node was skipped or failed.
		return true;
	}
	
	private static void ProcessMountPointOffsetNode(System.Xml.XmlNode _node) {
		int index=-1;
		if(!int.TryParse(_node.Attributes["id"].Value, out index) || index<0) {
			Debug.LogWarning("[PartInformation] ProcessMountPointOffsetNode() - Unable to parse prefab index " + _node.Attributes["id"].Value);
			return;
		}
		if(!prefabs.ContainsKey(index)) {
			Debug.LogWarning("[PartInformation] ProcessMountPointOffsetNode() - Unable to find prefab index " + _node.Attributes["id"].Value + " in list of prefab information");
			return;
		}
		PrefabInformation prefab=prefabs[index];
		
		// The list is replaced, so a prefab listed twice keeps only the mount points from its last
		// node.
		prefab.mountPoints=new List<PrefabMountPointOffset>();
		
		foreach(System.Xml.XmlNode mountPointNode in _node.ChildNodes) {
			if(XML.InvalidXmlNode(mountPointNode, "MountPoint")) {
				continue;
			}
			PrefabMountPointOffset mountPointOffset=PrefabMountPointOffset.LoadFromXml(mountPointNode);
			if(mountPointOffset==null) {
				Debug.LogWarning("[PartInformation] ProcessMountPointOffsetNode() - Failed to load mount point offset for : " + index);
				continue;
			}
			prefab.mountPoints.Add(mountPointOffset);
		}
	}
}
