/*
 * Holds the identifiers of the currently loaded gun in one static instance: its id and name, its
 * hero bundle ids, one scratch bundle id per caliber and a default scratch bundle id.
 * LoadGunInformationFromXml writes parsed values from a "Gun" XML root straight into that
 * instance, and the static getters read from it, returning -1 or null if it is null. Loading never
 * clears earlier values, so an element absent from a new document keeps what a previous load set
 * unless ResetGun runs first. Every id starts at -1, which the load check treats as not set.
 */
using UnityEngine;
using System;
using System.Xml;

[System.Serializable]
public class Gun
{
	/// <summary>
	/// The constructor repeats the -1 defaults of the field initializers; mobileHeroGunBundleId is
	/// not listed here, but its initializer gives the same -1.
	/// </summary>
	public Gun() { id = -1; name = null; heroGunBundleId = -1; scratchGunBundleId = -1;
	scratchGun223BundleId = -1; scratchGun22BundleId = -1; scratchGun9BundleId = -1;
	scratchGun65BundleId = -1; scratchGun68BundleId = -1; scratchGun300BundleId = -1; scratchGun308BundleId = -1;
	scratchGun65cmBundleId = -1; scratchGun308GIIBundleId = -1; scratchGun545x39BundleId = -1; scratchGun762x39BundleId = -1; }
	public int id = -1;
	public string name;
	public int heroGunBundleId = -1;
	public int mobileHeroGunBundleId = -1;
	public int scratchGunBundleId = -1;
	public int scratchGun223BundleId = -1;
	public int scratchGun22BundleId = -1;
	public int scratchGun9BundleId = -1;
	public int scratchGun65BundleId = -1;
	public int scratchGun68BundleId = -1;
	public int scratchGun300BundleId = -1;
	public int scratchGun308BundleId = -1;
	public int scratchGun65cmBundleId = -1;
	public int scratchGun308GIIBundleId = -1;
	public int scratchGun545x39BundleId = -1;
	public int scratchGun762x39BundleId = -1;
	/// <summary>
	/// Created when the type initializes, so the getters answer -1 or null before any load.
	/// </summary>
	public static Gun singleton = new Gun();

	public static void ResetGun()
	{
			// After this every id is -1 and the name is null again, ready for a fresh load.
			singleton = null;
			singleton = new Gun();
	}
	public static int GetId()
	{
		if(singleton == null)
			return -1;
		return singleton.id;
	}
	
	public static string GetName()
	{
		if(singleton == null)
			return null;
		return singleton.name;
	}

	/// <summary>
	/// Reads mobileHeroGunBundleId; a value given only by the HeroBundleId element is not returned
	/// here.
	/// </summary>
	public static int GetHeroGunBundleId()
 	{
 		if(singleton == null)
 			return -1;
 		return singleton.mobileHeroGunBundleId;
 	}

 	/// <summary>
 	/// Each listed caliber has its own field with no fallback: for cal9mm the result is
 	/// scratchGun9BundleId, which stays -1 if no ScratchBundleId9 element was loaded. Any other
 	/// Diameter value returns the default scratchGunBundleId.
 	/// </summary>
 	public static int GetScratchGunBundleId(Caliber.Diameter _activeCaliber)
 	{
 		if (singleton == null)
 			return -1;

 		switch (_activeCaliber) {
			case Caliber.Diameter.cal223rem: return singleton.scratchGun223BundleId;
			case Caliber.Diameter.cal22lr: return singleton.scratchGun22BundleId;
			case Caliber.Diameter.cal300blk: return singleton.scratchGun300BundleId;
			case Caliber.Diameter.cal65grendel: return singleton.scratchGun65BundleId;
			case Caliber.Diameter.cal68spc: return singleton.scratchGun68BundleId;
			case Caliber.Diameter.cal9mm: return singleton.scratchGun9BundleId;
			case Caliber.Diameter.cal308Win: return singleton.scratchGun308BundleId;
			case Caliber.Diameter.cal65cm: return singleton.scratchGun65cmBundleId;
			case Caliber.Diameter.cal308GII: return singleton.scratchGun308GIIBundleId;
			case Caliber.Diameter.cal545x39: return singleton.scratchGun545x39BundleId;
			case Caliber.Diameter.cal762x39: return singleton.scratchGun762x39BundleId;
			default: return singleton.scratchGunBundleId;
		}
 	}

	public static bool LoadGunInformationFromXml(string _content)
	{
		Debug.Log("[Gun] Loading Gun Information from:\n"+_content);
		XmlNode gunNode = XML.LoadRootXmlNode(_content, "Gun");

		if(gunNode == null)
			return false;

		// Element names are matched exactly and case-sensitively; unknown elements are ignored,
		// and a repeated element overwrites the earlier value.
		foreach(XmlNode node in gunNode.ChildNodes)
		{
			if(XML.InvalidXmlNode(node))
				continue;

			switch(node.Name)
			{
				case "Id":
					// On a failed parse, each int.TryParse here stores 0 in its field, so the
					// field reads 0 afterwards rather than its earlier value; only the warning
					// records the failure.
					if(!int.TryParse(node.InnerText, out singleton.id))
						Debug.LogWarning("[Gun] Failed to parse gun id: ("+node.InnerText+")");
					break;
				case "Name":
					singleton.name = node.InnerText;
					break;
				case "HeroBundleId":
					if(!int.TryParse(node.InnerText, out singleton.heroGunBundleId))
						Debug.LogWarning("[Gun] Failed to parse gun's hero gun bundle id: ("+node.InnerText+")");
					break;
				case "MobileHeroBundleId":
					if(!int.TryParse(node.InnerText, out singleton.mobileHeroGunBundleId))
						Debug.LogWarning("[Gun] Failed to parse gun's mobile hero gun bundle id: ("+node.InnerText+")");
					break;
				case "ScratchBundleId":
					if(!int.TryParse(node.InnerText, out singleton.scratchGunBundleId))
						Debug.LogWarning("[Gun] Failed to parse gun's scratch bundle id: ("+node.InnerText+")");
					break;
				case "ScratchBundleId223":
					if(!int.TryParse(node.InnerText, out singleton.scratchGun223BundleId))
						Debug.LogWarning("[Gun] Failed to parse gun's scratch bundle id: ("+node.InnerText+")");
					break;
				case "ScratchBundleId22":
					if(!int.TryParse(node.InnerText, out singleton.scratchGun22BundleId))
						Debug.LogWarning("[Gun] Failed to parse gun's scratch bundle id: ("+node.InnerText+")");
					break;
				case "ScratchBundleId9":
					if(!int.TryParse(node.InnerText, out singleton.scratchGun9BundleId))
						Debug.LogWarning("[Gun] Failed to parse gun's scratch bundle id: ("+node.InnerText+")");
					break;
				case "ScratchBundleId65":
					if(!int.TryParse(node.InnerText, out singleton.scratchGun65BundleId))
						Debug.LogWarning("[Gun] Failed to parse gun's scratch bundle id: ("+node.InnerText+")");
					break;
				case "ScratchBundleId68":
					if(!int.TryParse(node.InnerText, out singleton.scratchGun68BundleId))
						Debug.LogWarning("[Gun] Failed to parse gun's scratch bundle id: ("+node.InnerText+")");
					break;
				case "ScratchBundleId300":
					if(!int.TryParse(node.InnerText, out singleton.scratchGun300BundleId))
						Debug.LogWarning("[Gun] Failed to parse gun's scratch bundle id: ("+node.InnerText+")");
					break;
				case "ScratchBundleId308":
					if(!int.TryParse(node.InnerText, out singleton.scratchGun308BundleId))
						Debug.LogWarning("[Gun] Failed to parse gun's scratch bundle id: ("+node.InnerText+")");
					break;
				case "ScratchBundleId65cm":
					if(!int.TryParse(node.InnerText, out singleton.scratchGun65cmBundleId))
						Debug.LogWarning("[Gun] Failed to parse gun's scratch bundle id: ("+node.InnerText+")");
					break;
				case "ScratchBundleId308GII":
					if(!int.TryParse(node.InnerText, out singleton.scratchGun308GIIBundleId))
						Debug.LogWarning("[Gun] Failed to parse gun's scratch bundle id: ("+node.InnerText+")");
					break;
				case "ScratchBundleId545x39":
					if(!int.TryParse(node.InnerText, out singleton.scratchGun545x39BundleId))
						Debug.LogWarning("[Gun] Failed to parse gun's scratch bundle id: ("+node.InnerText+")");
					break;
				case "ScratchBundleId762x39":
					if(!int.TryParse(node.InnerText, out singleton.scratchGun762x39BundleId))
						Debug.LogWarning("[Gun] Failed to parse gun's scratch bundle id: ("+node.InnerText+")");
					break;
			}
		}

		// Success needs a non-negative id, a name and a non-negative hero bundle id; the scratch
		// and mobile ids are optional. On false, the values already parsed stay in the singleton.
		if(singleton.id < 0 || singleton.name == null || singleton.heroGunBundleId < 0 || singleton.heroGunBundleId < 0)
			return false;

		return true;
	}
}
