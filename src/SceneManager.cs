/*
 * Holds scene-wide state behind a static singleton set in Awake: the selected gun type, its root
 * category, and tip strings per gun. Tips are parsed from XML into platformTips at the index
 * GunIDFromString gives. GetNextTip reads the list for the current gun. Each frame it also makes
 * sure an enabled ErrorMessages component exists, and every 30th frame it unloads unused assets
 * and forces a garbage collection.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

public class SceneManager : MonoBehaviour
{
	public static SceneManager singleton;

	public string gunType;
    public string gunRootCategory;

	public int nextTipMessage;

	private ErrorMessages errorMessages;

	public const int TIME_BETWEEN_UNLOADS = 30;

	/// <summary>
	/// One tip list per gun ID from 0 to 5, where 0 stands for any unrecognised gun; each slot
	/// stays null until LoadTipTextFromXML fills it.
	/// </summary>
	public static List<string>[] platformTips = new List<string>[6];

	/// <summary>
	/// Expects a Tips root whose children pass XML.InvalidXmlNode for Platform and hold nodes with
	/// a tip attribute. Platform elements whose id is WEB, in any letter case, are skipped.
	/// Reloading the same gun replaces its list, and a missing root returns false and keeps the old
	/// list.
	/// </summary>
	public static bool LoadTipTextFromXML( string _content, string _gunString )
	{
		int gunID = GunIDFromString( _gunString );

		XmlNode root = XML.LoadRootXmlNode( _content, "Tips" );
		if( root == null )
			return false;

		platformTips[gunID] = new List<string>();

		foreach( XmlNode tipChild in root.ChildNodes )
		{
			if( XML.InvalidXmlNode(tipChild, "Platform") == true )
				continue;

			if( tipChild.Attributes != null && tipChild.Attributes["id"] != null && tipChild.Attributes["id"].Value.ToUpper() == "WEB")
			{
				continue;
			}
		
			foreach( XmlNode tipNode in tipChild )
			{
				if( tipNode.Attributes != null )
				{
					XmlAttribute tipAttribute = tipNode.Attributes["tip"];
					if( tipAttribute != null )
						platformTips[gunID].Add( tipAttribute.Value );
				}
			}
		}
		
		return true;
	}

	/// <summary>
	/// Returns the tip at nextTipMessage, then picks a random index from 0 to Count-1 for the next
	/// call, so the first call after ResetNextTip gives the first tip. Returns an empty string when
	/// the current gun has no tips, and clamps an index such as 7 in a list of 5 down to 4.
	/// </summary>
	public static string GetNextTip()
	{
		string returnValue = string.Empty;
		if (platformTips[GunTypeID] != null && platformTips[GunTypeID].Count > 0) {
			// This can only occur on rare (cheating) bad bad occasions.
			// Ignore it. Just nip it in the bud.
			if (singleton.nextTipMessage > platformTips[GunTypeID].Count - 1) {
				singleton.nextTipMessage = platformTips[GunTypeID].Count - 1;
			}
		
			returnValue = platformTips[GunTypeID] [singleton.nextTipMessage];
			singleton.nextTipMessage = Random.Range(0, platformTips[GunTypeID].Count);
		}
		return returnValue;
	}

	public static void ResetNextTip()
	{
		singleton.nextTipMessage = 0;
	}

    public static string GunType
    {
        get { if (singleton == null) { return null; }  return singleton.gunType; }
        set { if (singleton != null) { singleton.gunType = value; } }
    }

	/// <summary>
	/// Case-insensitive match; any other string maps to 0.
	/// </summary>
	public static int GunIDFromString( string _gunString )
	{
		int returnValue = 0;
		switch( _gunString.ToUpper() )
		{
			case "AR15": returnValue = 1; break;
			case "AR308": returnValue = 2; break;
			case "AK": returnValue = 3; break;
			case "M870": returnValue = 4; break;
			case "R700": returnValue = 5; break;
		}
	
		return returnValue;
	}

	/// <summary>
	/// Recomputed from gunType on every read; 0 when no singleton exists.
	/// </summary>
	public static int GunTypeID
	{
		get { if( singleton == null ) { return 0; } return GunIDFromString( singleton.gunType ); }
	}

    public static string GunRootCategory
    {
        get { if (singleton == null) { return null; }  return singleton.gunRootCategory; }
        set { if (singleton != null) { singleton.gunRootCategory = value; } }
    }

	/// <summary>
	/// The last SceneManager to wake becomes the singleton; this also adds WebUtils to the object
	/// if it has none.
	/// </summary>
	void Awake()
	{
		singleton = this;

		if( gameObject.GetComponent<WebUtils>() == null )
		{
			gameObject.AddComponent<WebUtils>();
		}

		errorMessages = gameObject.GetComponent<ErrorMessages>();
		if( errorMessages == null )
		{
			errorMessages = gameObject.AddComponent<ErrorMessages>();
		}
		else if( errorMessages.enabled == false )
		{
			errorMessages.enabled = true;
		}
	}
	
	void Update()
	{
		// Runs every 30th frame, so at 60 fps this unloads and collects twice a second.
		if( Time.frameCount % TIME_BETWEEN_UNLOADS == 0 )
		{
			Resources.UnloadUnusedAssets();
			System.GC.Collect();
		}

		// Checked every frame, so ErrorMessages is re-added if removed and re-enabled if turned
		// off.
		errorMessages = gameObject.GetComponent<ErrorMessages>();
		if( errorMessages == null )
		{
			errorMessages = gameObject.AddComponent<ErrorMessages>();
		}
		else if( errorMessages.enabled == false )
		{
			errorMessages.enabled = true;
		}
	}
}
