/*
 * Describes makers of parts and full guns, built from a "Manufacturers" XML document into the
 * static manufacturers list and found again by id. Each child element becomes one instance only if
 * it has id and name attributes and the id parses as non-negative. Its child elements fill in
 * contact details, logo filenames, full gun bundles and per-platform flags, and valid checks those
 * flags against SceneManager.GunType. Loading appends, so ResetManufacturers clears the list
 * before a reload to avoid a second copy of each maker.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

[Serializable]
public class Manufacturer
{
	public Manufacturer(string _name) { name = _name; }
	public int id = -1;
	public string name;
	public string logoFilename;
	public string thumbnailFilename;
	public string url;
	public string address;
	public string phone;
	public string email;
	public string description;
	[NonSerialized] public List<FullGunBundle> fullGuns = new List<FullGunBundle>();
	
	/// <summary>
	/// Keyed by platform name ("AR15", "AR308", "R700", "AK", "M870"); a key is present only if its Valid_
	/// element was in the XML.
	/// </summary>
	Dictionary<string, bool> validPlatforms = new Dictionary<string, bool>();
	/// <summary>
	/// Caches filled on first request by GetLogo and GetThumbnail.
	/// </summary>
	Texture2D logo;
	Texture2D thumbnail;
	/// <summary>
	/// False for a platform with no Valid_ entry for this maker.
	/// </summary>
	public bool valid { get { bool isValid; return validPlatforms.TryGetValue(SceneManager.GunType, out isValid) && isValid; } }

	[NonSerialized] public static List<Manufacturer> manufacturers = new List<Manufacturer>();

	public static void ResetManufacturers() { manufacturers.Clear(); }
	
	/// <summary>
	/// Returns the cached texture or loads it from UIManager.vendorLogos by filename. With no
	/// filename it returns null, and if the asset is not found as a Texture2D the cache stays null
	/// and the next call tries again.
	/// </summary>
	public Texture2D GetLogo()
	{
		if(logo != null)
			return logo;
		if(logoFilename != null)
			logo = UIManager.vendorLogos.LoadAsset(logoFilename, typeof(Texture2D)) as Texture2D;
		return logo;
	}
	
	public Texture2D GetThumbnail()
	{
		if(thumbnail != null)
			return thumbnail;
		if(thumbnailFilename != null)
			thumbnail = UIManager.vendorLogos.LoadAsset(thumbnailFilename, typeof(Texture2D)) as Texture2D;
		return thumbnail;
	}
	
	/// <summary>
	/// True as soon as any full gun lacks a bundle or that bundle lacks an image; with no full guns
	/// it returns false.
	/// </summary>
	public bool DownloadRequired()
	{
		bool downloadAll = false;
		
		foreach(FullGunBundle fullGun in fullGuns)
		{
			if(fullGun.bundle == null || fullGun.bundle.image == null)
			{
				downloadAll = true;
				break;
			}
		}
		
		return downloadAll;
	}
	
	/// <summary>
	/// A linear search that returns the first match, so after a reload without reset the earlier
	/// copy wins; a missing id logs a warning and returns null.
	/// </summary>
	public static Manufacturer GetManufacturer(int _manufacturerId)
	{
		foreach(Manufacturer manufacturer in manufacturers)
		{
			if(manufacturer.id == _manufacturerId)
				return manufacturer;
		}
		
		Debug.LogWarning("[Manufacturer] Unable to find manufacturer id "+_manufacturerId+" in list of current manufacturers");
		
		return null;
	}

	/// <summary>
	/// Returns false only when the root is not found, and true even if no child became a
	/// manufacturer.
	/// </summary>
	public static bool LoadManufacturersFromXml(string _content)
	{
		Debug.Log("[Manufacturer] Loading manufacturers from "+_content);
		XmlNode manufacturersNode = XML.LoadRootXmlNode(_content, "Manufacturers");
		
		if(manufacturersNode == null)
			return false;
		
		foreach(XmlNode node in manufacturersNode.ChildNodes)
		{
			if(XML.InvalidXmlNode(node, "Manufacturer"))
				continue;

			ProcessManufacturerNode(node);
		}
		
		return true;
	}

	static void ProcessManufacturerNode(XmlNode _node)
	{
		if(_node.Attributes["id"] == null || _node.Attributes["name"] == null)
			return;
		
		Manufacturer newManufacturer = new Manufacturer(_node.Attributes["name"].Value);
		
		// An unparsable or negative id discards the instance before it is added to the list.
		if(!int.TryParse(_node.Attributes["id"].Value, out newManufacturer.id) ||
			newManufacturer.id < 0)
		{
			Debug.LogWarning("[Manufacturer] ProcessManufacturerNode() - Unable to parse manufacturer index "+_node.Attributes["id"].Value);
			return;
		}
		
		foreach(XmlNode node in _node.ChildNodes)
		{
			if(XML.InvalidXmlNode(node))
				continue;

			switch(node.Name)
			{
				case "Valid_AR15":
					// bool.Parse accepts "true" or "false" in any case with surrounding spaces;
					// other text throws FormatException, which is not caught here.
					newManufacturer.validPlatforms["AR15"] = bool.Parse(node.InnerText);
					break;
				case "Valid_AR308":
					newManufacturer.validPlatforms["AR308"] = bool.Parse(node.InnerText);
					break;
				case "Valid_R700":
					newManufacturer.validPlatforms["R700"] = bool.Parse(node.InnerText);
					break;
				case "Valid_AK":
					newManufacturer.validPlatforms["AK"] = bool.Parse(node.InnerText);
					break;
				case "Valid_M870":
					newManufacturer.validPlatforms["M870"] = bool.Parse(node.InnerText);
					break;
				case "Logo":
					if(node.Attributes["filename"] != null)
						newManufacturer.logoFilename = node.Attributes["filename"].Value;
					
					if(node.Attributes["thumbnail"] != null)
						newManufacturer.thumbnailFilename = node.Attributes["thumbnail"].Value;
					break;
				case "FullGun":
					FullGunBundle tempFullGun = FullGunBundle.CreateFromXML(node);
					
					if(tempFullGun != null)
						newManufacturer.fullGuns.Add(tempFullGun);
					break;
				case "URL":
					newManufacturer.url = node.InnerText;
					break;
				case "Address":
					newManufacturer.address = node.InnerText;
					break;
				case "Phone":
					newManufacturer.phone = node.InnerText;
					break;
				case "Email":
					newManufacturer.email = node.InnerText;
					break;
				case "Description":
					newManufacturer.description = node.InnerText;
					break;
			}
		}
		
		// Added only after all child elements are read, so a half-built maker never appears in the
		// list.
		manufacturers.Add(newManufacturer);
	}
}
