/*
 * Keeps a static list of dealers parsed from Dealers XML and loads each dealer's logo texture
 * lazily. LoadDealersFromXml appends every valid Dealer element without clearing the list, so
 * NeedToLoadDealers, which is true only while the list is empty, guards against loading twice.
 * ClearDealers resets the list.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

[System.Serializable]
public class Dealer {
	public Dealer( string _name) {
		name = _name;
	}

	public int		id = -1;
	public string	name;
	public string	logoFilename;
	public string	dealerPreURL;
	
	private Texture2D logo;
		
	public static List<Dealer> dealers = new List<Dealer>();

	public static bool NeedToLoadDealers() {
		if (dealers.Count > 0)
			return false;

		return true;
	}

	public static void ClearDealers() {
		dealers.Clear();
	}

	/// <summary>
	/// The texture is cached once loaded. If LoadAsset yields null, the load is tried again on the
	/// next call.
	/// </summary>
	public Texture2D GetLogo() {
		if (logo != null)
			return logo;

		if (logoFilename != null) {
			logo = UIManager.vendorLogos.LoadAsset(logoFilename, typeof(Texture2D)) as Texture2D;
		}

		return logo;
	}
	
	/// <summary>
	/// Linear scan that returns the first dealer with a matching id, since duplicate ids are not
	/// rejected.
	/// </summary>
	public static Dealer GetDealer(int _dealerId) {
		foreach (Dealer dealer in dealers) {
			if (dealer.id == _dealerId)
				return dealer;
		}

		Debug.LogWarning("[Dealer] Unable to find dealer id " + _dealerId + " in list of current dealers");
		return null;
	}

	public static bool LoadDealersFromXml(string _content) {
		Debug.Log("[Dealer] Loading Dealers from "+ _content);

		XmlNode dealerRootNode = XML.LoadRootXmlNode(_content, "Dealers");
		if (dealerRootNode == null)
			return false;
		
		foreach (XmlNode dealerNode in dealerRootNode.ChildNodes) {
			if (XML.InvalidXmlNode(dealerNode, "Dealer"))
				continue;

			ProcessDealerNode(dealerNode);
		}

		return true;
	}

	static void ProcessDealerNode(XmlNode _node) {
		// Needs an id plus either a name or a filename. A dealer with only a filename is named "NO
		// NAME".
		if (_node.Attributes["id"] == null || (_node.Attributes["name"] == null && _node.Attributes["filename"] == null))
			return;

		string dealerName = "NO NAME";
		if (_node.Attributes["name"] != null)
			dealerName = _node.Attributes["name"].Value;

		Dealer dealer = new Dealer( dealerName);
		// Parses straight into the new dealer's id. An unparsable or negative id drops the dealer
		// before it reaches the list.
		if (!int.TryParse(_node.Attributes["id"].Value, out dealer.id) || dealer.id < 0 ) { 
			Debug.LogWarning("[Dealer] ProcessDealerNode() - Unable to parse dealer index "+ _node.Attributes["id"].Value);
			return;	
		}
		
		if (_node.Attributes["filename"] != null)
			dealer.logoFilename = _node.Attributes["filename"].Value;

		if (_node.Attributes["dealerURL"] != null)
			dealer.dealerPreURL = _node.Attributes["dealerURL"].Value;

		dealers.Add( dealer);
	}
}
