/*
 * Builds the server URLs and HTTP requests the app uses to fetch gun data, parts, images, fonts
 * and asset bundles. It also keeps a scene singleton that the static helpers use. Awake registers
 * the singleton, starts Facebook init, then SetURLs fills the static URL fields from the chosen
 * target. After that, each Query method joins one of those fields with a filename or a WWWForm
 * into a DownloadRequest that the caller runs. Asset bundle loads are deduplicated by name in a
 * shared dictionary, and later callers are chained onto the download already running. The class
 * also validates shared-gun GUIDs from share links, handles Facebook login callbacks, applies
 * low-resolution rendering settings and shows a one-time in-app message.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using SimpleJSON;
using System.Text;
using UnityStandardAssets.ImageEffects;
using System.Text.RegularExpressions;


using Facebook.Unity;

public class WebUtils : MonoBehaviour 
{
	/// <summary>
	/// Selects the server root used by SetURLs. The inspector value of target decides which case
	/// runs, and a value without its own case falls to Production through the default label.
	/// </summary>
	public enum WebLocation
	{
		Production,
		Staging,
		Testing,
		Development,
		Solsania_Production,
		Intranet_Testing,
		Intranet_Development,
		ASUS_PC,
	}

	/// <summary>
	/// Appended to the script, font, image-bundle and prefab paths, so those URLs end with a slash
	/// and callers append a bare filename.
	/// </summary>
	private const String SERVERLOCATION_BUILD_VERSION = "/4_5/";

	const string REDIRECTOR_URL = "http://www.partner.example/gunstruction/transfer.html?nu=";

	public WebLocation target = WebLocation.Development;

	/// <summary>
	/// Set in Awake to the most recent instance. Static helpers read it to start coroutines or to
	/// get the target, and they bail out or fall back when it is null.
	/// </summary>
	public static WebUtils singleton = null;

	public static bool _CrackedDevice = false;

	public bool hideLocation;

	/// <summary>
	/// Shared by all instances and read through LowRes(). The setters shown only ever set it to
	/// true.
	/// </summary>
	private static bool lowRes = false;

	/// <summary>
	/// Keyed by bundle or prefab name. An entry means a download for that name is in flight, so
	/// later LoadAsset calls add their callback instead of starting a second coroutine. Entries
	/// leave only through RemoveDownloadingAssetBundle.
	/// </summary>
	private static Dictionary<string, AssetBundleDownloadRequest> downloadingAssetBundles = new Dictionary<string, AssetBundleDownloadRequest>();

    /// <summary>
    /// Returns null in two cases: when no WebUtils instance exists, and when LoadSharedGun has not
    /// stored a valid GUID.
    /// </summary>
    public static string SharedGunGUID
    {
        get 
		{
			if(singleton == null)
			{
				return null;
			}

			return singleton.sharedGunGUID;
		}
    }

	private string sharedGunGUID = null;
	/// <summary>
	/// Holds the last login error text, prefixed with a header line. Only LoginCallback writes it.
	/// </summary>
	private string facebookLastError = null;
    
	private static Dictionary<string, int> hp;

	public static bool LowRes()
	{
		return lowRes;
	}

	/// <summary>
	/// The order matters. SetURLs must run before any Query method, because until then every URL
	/// field is null, and string concatenation with null yields only the suffix; for example
	/// AssetBundleURL("x") would return "x.unity3d". A second instance replaces the singleton after
	/// only a warning.
	/// </summary>
	public void Awake()
	{
		if(singleton != null)
			Debug.LogWarning("[WebUtils] WebUtils singleton already exists in the scene");

		singleton = this;

		// SetInit and OnHideUnity are passed as the init and visibility callbacks. SetInit acts
		// only when a Facebook session already exists.
		FB.Init(SetInit, OnHideUnity, null);

		SetURLs();

		CheckForInitialSharedGun();

		CheckForLowRes();

		hideLocation = true;
	}

	// --------------------- Images ---------------------
	#region Static

	private static string fontURL = null;

	private static string inAppMsgURL = null;
	private static string imageBundleURL = null;
	private static string prefabURL = null;
	private static string litePrefabURL = null;
	private static string facebookURL = null;
	private static string userInfoURL = null;
	private static string userLoadURL = null;
	private static string gunURL = null;
	private static string manufacturerURL = null;
	private static string dealerURL = null;
	private static string swatchesURL = null;
	private static string categoryURL = null;
	private static string eitherOrGroupURL = null;
	private static string conflictsURL = null;

	private static string AdSpotURL = null;
	private static string AdSpotImageURL = null;
	private static string FlavorTxtURL = null;
	private static string HeadsUpURL = null;
	private static string HeadsUpImageURL = null;
	private static string TipTxtURL = null;
	private static string RailSpacingURL = null;
	private static string ReticleImageURL = null;

	private static string partListURL = null;
	private static string partMountPointOffsetListURL = null;
	private static string partSelectListURL = null;
	private static string newPartListURL = null;
	private static string bundleListURL = null;
	private static string sharedGunURL = null;
	private static string sharedGunURL_GunType = null;
	private static string revisionURL = null;

	private static string uploadScreenshotURL = null;
	
	private static string baseSaveGunURL = null;
	private static string saveGunURL = null;
	private static string saveOwnedURL = null;

	/// <summary>
	/// Timeouts in seconds, handed to DownloadRequest. Page and image queries use 60. Asset bundles
	/// use 120, and the font and image-bundle queries pass a literal 120.
	/// </summary>
	private static float pageTimeout = 60.0f;
	private static float imageTimeout = 60.0f;
	private static float assetBundleTimeout = 120.0f;

	/// <summary>
	/// Picks a base URL from target, derives coreURL under it and scriptURL under that, then
	/// assigns the static URL fields. For Staging, the core path drops the leading "core/" segment
	/// and userInfoURL is pinned to the production root; the other targets keep the standard
	/// layout. Calling it again after changing target rebuilds every field.
	/// </summary>
	void SetURLs()
	{
		string baseURL = null;

		switch(target)
		{
		default:
		case WebLocation.Production:		baseURL = "http://gs.partner.example/gunstruction/";										break;
		case WebLocation.Staging:			baseURL = "http://gs.partner.example/gunstruction/core/jkasfhStaging/";					break;
		case WebLocation.Testing:			baseURL = "http://203.0.113.10/gunstruction/";									break;
		case WebLocation.Development:		baseURL = "http://devserver.builder.example/gunstruction_dev/";					break;

		case WebLocation.Intranet_Testing:			baseURL = "http://localhost/gunstruction/";											break;
		case WebLocation.Intranet_Development:		baseURL = "http://localhost/gunstruction_dev/";										break;
		
		case WebLocation.Solsania_Production:				baseURL = "http://www.partner.example/gunstruction/";													break;
		case WebLocation.ASUS_PC:			baseURL = "http://192.168.1.100/gunstruction_dev/";										break;
		}
		
        // Most endpoint fields hang off coreURL. facebookURL, userInfoURL and baseSaveGunURL are
        // built from baseURL directly, so they skip the core folders.
        string coreURL = baseURL + "core/fewifowenfoe/nfweionfo/";
		if(target == WebLocation.Staging)
		{
			coreURL = baseURL + "fewifowenfoe/nfweionfo/";
		}
        inAppMsgURL = coreURL + "Messages/MessageWeb.gsdata";
        inAppMsgURL = coreURL + "Messages/MessageDroid.gsdata";
		// scriptURL ends with the build-version folder. For example, gunURL becomes coreURL +
		// "Scripts/Android" + "/4_5/" + "gun.html", which is "Scripts/Android/4_5/gun.html" under
		// coreURL.
		string scriptURL = (coreURL + "Scripts/Android" + SERVERLOCATION_BUILD_VERSION);
		fontURL  = coreURL + "Fonts/web" + SERVERLOCATION_BUILD_VERSION;
		  fontURL  = coreURL + "Fonts/Android" + SERVERLOCATION_BUILD_VERSION;
        // When the OEM flag on UIManager is set, image bundles and prefabs come from OEM folders
        // with no platform/version suffix. Otherwise the "Android" plus build-version suffix is
        // appended.
        if (UIManager.GUNSTRUCTION_SOLSANIA)

        {

            imageBundleURL = coreURL + "ImageBundles/OEM/Solsania/";

        }

        else

        {

            imageBundleURL = coreURL + "ImageBundles/";

        }

		if (!UIManager.GUNSTRUCTION_SOLSANIA) { imageBundleURL += "Android" + SERVERLOCATION_BUILD_VERSION; }
		
		if(UIManager.GUNSTRUCTION_SOLSANIA)
		{
			prefabURL = coreURL + "Prefabs/OEM/Solsania/Web/";
		}
		else
		{
			prefabURL = coreURL + "Prefabs/Android" + SERVERLOCATION_BUILD_VERSION;
		}
		
		facebookURL = baseURL + "core/Facebook/";
		userInfoURL = baseURL + "lib/jobs/gsiAuthCheckApi.html";

		if(target == WebLocation.Staging)
		{
			userInfoURL = "http://gs.partner.example/gunstruction/lib/jobs/gsiAuthCheckApi.html";
		}

		userLoadURL = scriptURL + "backpack.html";
		gunURL = scriptURL + "gun.html";
		manufacturerURL = scriptURL + "manufacturers.html";
		dealerURL = scriptURL + "dealers.html";
		swatchesURL = scriptURL + "swatches.html";
		categoryURL = scriptURL + "categories.html";
		// These are prefixes completed per request. For example, ConflictsQuery appends the gun
		// type and ".xml", and HeadsUpQuery appends only ".xml".
		conflictsURL = coreURL + "Scripts/Conflicts/Conflicts_";
		AdSpotURL = coreURL + "Scripts/LiteAds/AdSpot_";
		AdSpotImageURL = coreURL + "Scripts/LiteAds/";
		FlavorTxtURL =  coreURL + "Scripts/FlavorTxt/FlavorText_";
		HeadsUpURL = coreURL + "Scripts/HeadsUp/HeadsUp";
		HeadsUpImageURL = coreURL + "Scripts/HeadsUp/";
		TipTxtURL =  coreURL + "Scripts/FlavorTxt/Tips_";
		RailSpacingURL = coreURL + "Scripts/RailInfo/RailSpacing";
		
		ReticleImageURL = coreURL + "Images/";

		eitherOrGroupURL = scriptURL + "eitherOrGroup.html";
		partListURL = scriptURL + "partList.html";
		partMountPointOffsetListURL = scriptURL + "mountPoints.html";
		partSelectListURL = scriptURL + "partList.html";
		bundleListURL = scriptURL + "bundleList.html";
		newPartListURL = scriptURL + "newPartList.html";
		sharedGunURL = scriptURL + "sharedGun.html";
		sharedGunURL_GunType = scriptURL + "sharedGunType.html";
		revisionURL = scriptURL + "revision.html";

		uploadScreenshotURL = scriptURL + "uploadShareImage.html";

		// The share-link prefix. ShareURL appends a GUID to it and GetSavedGunGUID strips it back
		// off, so both must keep using this same field.
		baseSaveGunURL = baseURL + "?guid=";
		saveGunURL = scriptURL + "saveGun.html";
		saveOwnedURL = scriptURL + "saveOwned.html";
	}

	public static void UseLitePrefab()
	{
	}

	/// <summary>
	/// If Awake has not run yet, this logs an error and falls back to Production, so callers still
	/// get a value.
	/// </summary>
	public static WebLocation GetTarget()
	{
		if(singleton == null)
		{
			Debug.LogError("[WebUtils] Failed to find singleton - assuming production target");
			return WebLocation.Production;
		}

		return singleton.target;
	}

	// paths are relative to loading path
	public static string AssetBundleURL(string _assetFilename)
	{
		// Returns prefabURL + name + ".unity3d" as is, with no escaping of the name; the log line
		// shows the same string.
		Debug.Log("[WebUtils] AssetBundleURL: "	+ (prefabURL) + _assetFilename + ".unity3d");
		return (prefabURL) + _assetFilename + ".unity3d";
	}

	/// <summary>
	/// Lower-cases the font filename before appending ".unity3d". The image-bundle query, by
	/// contrast, keeps the category name's case.
	/// </summary>
	public static DownloadRequest FontQuery(string _filename)
	{
        
        Debug.Log("[WebUtils] ImageQuery: "	+ (fontURL) + _filename.ToLower() + ".unity3d");
		return new DownloadRequest((fontURL) + _filename.ToLower() + ".unity3d", 120.0f);
	}
    
	public static DownloadRequest ImageBundleQuery(string _categoryName)
	{
		Debug.Log("[WebUtils] ImageBundleQuery: "	+ (imageBundleURL) + _categoryName + ".unity3d");
		return new DownloadRequest((imageBundleURL) + _categoryName + ".unity3d", 120.0f);
	}

    /// <summary>
    /// Builds a plain GET for the message file. DownloadInAppMessages runs it and parses the reply.
    /// </summary>
    public static DownloadRequest InAppMessageQuery()
    {
       
        Debug.Log("[WebUtils] InAppMessageQuery: " + (inAppMsgURL));
        return new DownloadRequest((inAppMsgURL), 120.0f);
    }
	// note - do not call directly.
	public static DownloadRequest UserInfoQuery()
	{
		Debug.Log("[WebUtils] UserInfoQuery: " + (userInfoURL));
		return new DownloadRequest((userInfoURL), pageTimeout);
	}
	
	/// <summary>
	/// Returns null when the user id is zero or negative, so callers must check the result before
	/// starting the request. The gun type string maps to a numeric gunID: AR15 gives 1, AR308 gives
	/// 2, AK gives 3, M870 gives 4 and R700 gives 5; any other type sends 0.
	/// </summary>
	public static DownloadRequest UserLoadQuery()
	{
		if(UserInformation.id <= 0)
		{
			return null;
		}

		WWWForm form = new WWWForm();
		form.AddField("userId", UserInformation.id);

		// set gun value based on gun type
		int gunval = 0;
		switch (SceneManager.GunType)
		{
			case"AR15":
			gunval = 1;
			break;
			
			case"AR308":
			gunval = 2;
			break;
			
			case"AK":
			gunval = 3;
			break;
			
			case"M870":
			gunval = 4;
			break;
			
			case"R700":
			gunval = 5;
			break;
		}

		form.AddField("gunID", gunval );

		// The form bytes are decoded here only for the log line; the request itself sends the raw
		// form.
		Debug.Log("[WebUtils] UserLoadQuery: "	+ userLoadURL + " " + Encoding.Default.GetString(form.data));
		return new DownloadRequest(userLoadURL, form, pageTimeout);
	}
	
	public static DownloadRequest GunQuery()
	{
		WWWForm form = new WWWForm();
		form.AddField("gun", SceneManager.GunType);
		Debug.Log("[WebUtils] GunQuery: "	+ gunURL + " " + Encoding.Default.GetString(form.data));
		return new DownloadRequest(gunURL, form, pageTimeout);
	}
	
	/// <summary>
	/// Both manufacturer queries post to the same script along with platformID. This one sends
	/// gunId, while the caliber variant sends the caliber string instead.
	/// </summary>
	public static DownloadRequest ManufacturerQuery()
	{
		WWWForm form = new WWWForm();
		form.AddField("gunId", Gun.GetId());
		form.AddField("platformID", SceneManager.GunType);
		Debug.Log("[WebUtils] ManufacturerQuery: "	+ manufacturerURL + " " + Encoding.Default.GetString(form.data));
		return new DownloadRequest(manufacturerURL, form, pageTimeout);
	}
	
	public static DownloadRequest ManufacturerCaliberQuery(string _caliber)
	{
		WWWForm form = new WWWForm();
		form.AddField("caliber", _caliber);
		form.AddField("platformID", SceneManager.GunType);
		Debug.Log("[WebUtils] ManufacturerCaliberQuery: "	+ manufacturerURL + " " + Encoding.Default.GetString(form.data));
		return new DownloadRequest(manufacturerURL, form, pageTimeout);
	}
	
	public static DownloadRequest DealerQuery()
	{
		Debug.Log("[WebUtils] DealerQuery: "	+ dealerURL);
		return new DownloadRequest(dealerURL, pageTimeout);
	}

	/// <summary>
	/// Sends the ids in the parenthesised form produced by GetListAsString to the bundle list
	/// script; for example [3, 8] becomes "(3,8)".
	/// </summary>
	public static DownloadRequest ManufacturerFullGunQuery(List<int> _fullGunIds)
	{
		WWWForm form = new WWWForm();
		form.AddField("gunId", Gun.GetId());
		form.AddField("bundleIds", GetListAsString(_fullGunIds));
		Debug.Log("[WebUtils] ManufacturerFullGunQuery: "	+ bundleListURL + " " + Encoding.Default.GetString(form.data));
		return new DownloadRequest(bundleListURL, form, pageTimeout);
	}
	
	public static DownloadRequest SwatchesQuery()
	{
		WWWForm form = new WWWForm();
		form.AddField("gunId", Gun.GetId());
		Debug.Log("[WebUtils] SwatchesQuery: "	+ swatchesURL + " " + Encoding.Default.GetString(form.data));
		return new DownloadRequest(swatchesURL, form, pageTimeout);		
	}

	public static DownloadRequest RevisionQuery()
	{
		WWWForm form = new WWWForm();
		form.AddField("gunId", Gun.GetId());
		Debug.Log("[WebUtils] RevisionQuery: "	+ revisionURL + " " + Encoding.Default.GetString(form.data));
		return new DownloadRequest(revisionURL, form, pageTimeout);		
	}
	
	public static DownloadRequest CategoryQuery()
	{
		WWWForm form = new WWWForm();
		form.AddField("platformID", SceneManager.GunType);
		Debug.Log("[WebUtils] CategoryQuery: "	+ categoryURL + " " + Encoding.Default.GetString(form.data));
		return new DownloadRequest(categoryURL, form, pageTimeout);		
	}

	public static DownloadRequest EitherOrGroupQuery()
	{
		WWWForm form = new WWWForm();
		form.AddField("gunId", Gun.GetId());
		Debug.Log("[WebUtils] EitherOrGroupQuery: "	+ eitherOrGroupURL + " " + Encoding.Default.GetString(form.data));
		return new DownloadRequest(eitherOrGroupURL, form, pageTimeout);
	}
	
	/// <summary>
	/// The file name depends on the current gun type; for example, an AR15 gun requests
	/// conflictsURL + "AR15.xml".
	/// </summary>
	public static DownloadRequest ConflictsQuery()
	{
		Debug.Log("[WebUtils] ConflictQuery: "	+ conflictsURL + SceneManager.GunType + ".xml");
		return new DownloadRequest(conflictsURL + SceneManager.GunType + ".xml", pageTimeout);
	}

	public static DownloadRequest AdSpotQuery()
	{
		Debug.Log("[WebUtils] AdSpotQuery: "	+ AdSpotURL + SceneManager.GunType + ".xml");
		return new DownloadRequest(AdSpotURL + SceneManager.GunType + ".xml", pageTimeout);
	}

	/// <summary>
	/// The texture goes to DownloadRequest along with the URL. Here the image name must carry its
	/// own extension, whereas ReticleImageQuery adds ".png" itself.
	/// </summary>
	public static DownloadRequest AdSpotImageQuery(string _imageName, Texture2D _texture)
	{
		Debug.Log("[WebUtils] AdSpotImageQuery: "	+ _imageName);
		return new DownloadRequest(AdSpotImageURL + _imageName,  _texture, pageTimeout);
	}

	public static DownloadRequest HeadsUpImageQuery(string _imageName, Texture2D _texture)
	{
		Debug.Log("[WebUtils] HeadsUpImageQuery: "	+ _imageName);
		return new DownloadRequest(HeadsUpImageURL + _imageName,  _texture, pageTimeout);
	}

	public static DownloadRequest TipTextQuery(string _name)
	{
		Debug.Log("[WebUtils] TipTextQuery: "	+ TipTxtURL + _name + ".xml");
		return new DownloadRequest(TipTxtURL + _name + ".xml", pageTimeout);
	}

	public static DownloadRequest CustomFlavorTextQuery(string _name)
	{
		Debug.Log("[WebUtils] CustomFlavorTextQuery: "	+ FlavorTxtURL + _name + ".xml");
		return new DownloadRequest(FlavorTxtURL + _name + ".xml", pageTimeout);
	}
	public static DownloadRequest HeadsUpQuery()
	{
		Debug.Log("[WebUtils] HeadsUpQuery: "	+ HeadsUpURL + ".xml");
		return new DownloadRequest(HeadsUpURL + ".xml", pageTimeout);
	}
	public static DownloadRequest RailInformationQuery()
	{
		Debug.Log("[WebUtils] RailInformationQuery: "	+ RailSpacingURL + ".xml");
		return new DownloadRequest(RailSpacingURL + ".xml", pageTimeout);
	}

	public static DownloadRequest ReticleImageQuery(string _imageName, Texture2D _texture)
	{
		Debug.Log("[WebUtils] ReticleImageQuery: "	+ _imageName);
		return new DownloadRequest(ReticleImageURL + _imageName + ".png",  _texture, pageTimeout);		
	}

	/// <summary>
	/// platformID is sent only when _platformFilter is true, and partIds only when the list is
	/// non-null. With both left out, the script receives just gunId.
	/// </summary>
	public static DownloadRequest PartListQuery(List<int> _partIdsList, bool _platformFilter = true)
	{
		WWWForm form = new WWWForm();
		form.AddField("gunId", Gun.GetId());
		if(_platformFilter)
		{
		    form.AddField("platformID", SceneManager.GunType);
		}
        if (_partIdsList != null)
	    {
		    form.AddField("partIds", GetListAsString(_partIdsList));
        }
		Debug.Log("[WebUtils] PartListQuery: "	+ partListURL + " " + Encoding.Default.GetString(form.data));
		return new DownloadRequest(partListURL, form, pageTimeout);
	}

	/// <summary>
	/// Unlike PartListQuery, this passes the list to GetListAsString without a null check, and that
	/// method iterates it directly.
	/// </summary>
	public static DownloadRequest PartMountPointOffsetListQuery(List<int> _partIdsList)
	{
		WWWForm form = new WWWForm();
		form.AddField("gunId", Gun.GetId());
		form.AddField("partIds", GetListAsString(_partIdsList));
		Debug.Log("[WebUtils] PartMountPointOffsetListQuery: "	+ partMountPointOffsetListURL + " " + Encoding.Default.GetString(form.data));
		return new DownloadRequest(partMountPointOffsetListURL, form, pageTimeout);
	}

	public static DownloadRequest NewPartListQuery()
	{
		WWWForm form = new WWWForm();
		form.AddField("gunId", Gun.GetId());
		Debug.Log("[WebUtils] NewPartListQuery: "	+ newPartListURL + " " + Encoding.Default.GetString(form.data));
		return new DownloadRequest(newPartListURL, form, pageTimeout);
	}

	/// <summary>
	/// partSelectListURL and partListURL point to the same script, so this request differs from
	/// PartListQuery only in the fields it sends.
	/// </summary>
	public static DownloadRequest PartSelectListQuery(int _categoryId)
	{
		WWWForm form = new WWWForm();
		form.AddField("gunId", Gun.GetId());
		form.AddField("category", _categoryId.ToString());
		form.AddField("platformID", SceneManager.GunType);
		Debug.Log("[WebUtils] PartSelectListQuery: "	+ partSelectListURL + " " + Encoding.Default.GetString(form.data));
		return new DownloadRequest(partSelectListURL, form, pageTimeout);
	}

	public static DownloadRequest BundleListQuery(List<int> _bundleIdsList)
	{
		WWWForm form = new WWWForm();
		form.AddField("gunId", Gun.GetId());

        if (_bundleIdsList != null)
		{
			form.AddField("bundleIds", GetListAsString(_bundleIdsList));
        }
		Debug.Log("[WebUtils] BundleListQuery: "	+ bundleListURL + " " + Encoding.Default.GetString(form.data));
		return new DownloadRequest(bundleListURL, form, pageTimeout);
	}
	
	/// <summary>
	/// Shares bundleListURL with BundleListQuery and ManufacturerFullGunQuery; only the fields sent
	/// tell these requests apart.
	/// </summary>
	public static DownloadRequest BundleSelectListQuery(int _categoryId)
	{
		WWWForm form = new WWWForm();
		form.AddField("gunId", Gun.GetId());
		form.AddField("category", _categoryId.ToString());
		Debug.Log("[WebUtils] BundleSelectListQuery: "	+ bundleListURL + " " + Encoding.Default.GetString(form.data));
		return new DownloadRequest(bundleListURL, form, pageTimeout);
	}

	/// <summary>
	/// Both shared-gun queries post the GUID as "id". This one goes to the gun-type script, and
	/// SharedGunQuery goes to the gun script.
	/// </summary>
	public static DownloadRequest SharedGunTypeQuery(string _guid)
	{
		WWWForm form = new WWWForm();
		form.AddField("id", _guid);
		Debug.Log("[WebUtils] SharedGunTypeQuery: "	+ sharedGunURL_GunType + " " + Encoding.Default.GetString(form.data));
		return new DownloadRequest(sharedGunURL_GunType, form, pageTimeout);
	}
	public static DownloadRequest SharedGunQuery(string _guid)
	{
		WWWForm form = new WWWForm();
		form.AddField("id", _guid);
		Debug.Log("[WebUtils] SharedGunQuery: "	+ sharedGunURL + " " + Encoding.Default.GetString(form.data));
		return new DownloadRequest(sharedGunURL, form, pageTimeout);
	}

	/// <summary>
	/// The caller builds the whole form; this and the two methods that follow only bind a ready
	/// form to its endpoint and the page timeout.
	/// </summary>
	public static DownloadRequest SaveGunQuery(WWWForm _gunForm)
	{
		Debug.Log("[WebUtils] SaveGunQuery: "	+ saveGunURL + " " + Encoding.Default.GetString(_gunForm.data));
		return new DownloadRequest(saveGunURL, _gunForm, pageTimeout);
	}

	public static DownloadRequest SaveOwnedQuery(WWWForm _ownedForm)
	{
		Debug.Log("[WebUtils] SaveOwnedQuery: "	+ saveOwnedURL + " " + Encoding.Default.GetString(_ownedForm.data));
		return new DownloadRequest(saveOwnedURL, _ownedForm, pageTimeout);
	}

	public static DownloadRequest UploadScreenshotQuery(WWWForm _uploadForm)
	{
		Debug.Log("[WebUtils] UploadScreenshotQuery: "	+ uploadScreenshotURL + " " + Encoding.Default.GetString(_uploadForm.data));
		return new DownloadRequest(uploadScreenshotURL, _uploadForm, pageTimeout);
	}
	
	/// <summary>
	/// Joins ids as "(a,b,c)". The first id opens with "(", each later id adds ",id", and ")"
	/// closes the list. For example, [5, 12] builds "(5", then "(5,12", then "(5,12)". An empty
	/// list leaves txtList null, and null + ")" gives ")".
	/// </summary>
	static string GetListAsString(List<int> _partIdsList)
	{
		string txtList = null;
		foreach(int id in _partIdsList)
		{
			if(txtList == null)
			{
				txtList = "(" + id;
			}
			else
			{
				txtList += ("," + id);
			}
		}
		txtList +=")";
		return txtList;
	}

	// --------------------- Asset Bundles ---------------------
	public static void LoadAsset_Bundles(string _name, int _revision, AssetBundleDownloadRequest.AssetBundleDownloadedCallback _callback, BundleInformation _bundle, bool _returnBundle = false)
	{
		// The singleton is needed to host the coroutine. Without it, the request is dropped and
		// the callback never fires.
		if(singleton == null)
		{
			Debug.Log("[WebUtils] LoadAsset - Can not load null part (or can not find WebUtils component)");
			return;
		}

		// If this name is already in flight, the new callback is added to callbackAB so it fires
		// when the existing download finishes. The revision, bundle and return flag of this later
		// call are not used.
		if(!downloadingAssetBundles.ContainsKey(_name))
		{
			Debug.Log("[WebUtils] LoadAsset - Downloading " + _name);

			AssetBundleDownloadRequest abdr = new AssetBundleDownloadRequest(_name, _revision, _callback, _bundle, _returnBundle, assetBundleTimeout);
			downloadingAssetBundles[_name] = abdr;
			singleton.StartCoroutine(abdr.WaitForDownloadRequest());
		}
		else
		{
			Debug.Log("[WebUtils] LoadAsset - Already Downloading " + _name);
			downloadingAssetBundles[_name].callbackAB += _callback;
		}
	}
	
	/// <summary>
	/// Same deduplication flow as LoadAsset_Bundles, but later callers are chained onto the
	/// callback delegate instead of callbackAB.
	/// </summary>
	public static void LoadAsset(string _name, int _revision, AssetBundleDownloadRequest.AssetDownloadedCallback _callback, bool _returnBundle = false)
	{
		if(singleton == null)
		{
			Debug.Log("[WebUtils] LoadAsset - Can not load null part (or can not find WebUtils component)");
			return;
		}

		if(!downloadingAssetBundles.ContainsKey(_name))
		{
			Debug.Log("[WebUtils] LoadAsset - Downloading " + _name);
			
			AssetBundleDownloadRequest abdr = new AssetBundleDownloadRequest(_name, _revision, _callback, _returnBundle, assetBundleTimeout);
			downloadingAssetBundles[_name] = abdr;
			singleton.StartCoroutine(abdr.WaitForDownloadRequest());
		}
		else
		{
			Debug.Log("[WebUtils] LoadAsset - Already Downloading " + _name);
			downloadingAssetBundles[_name].callback += _callback;
		}
	}
	
	/// <summary>
	/// Deduplicates by the prefab's name only, so parts whose prefabs share a name but differ in
	/// path share one download; the path appears only in the log.
	/// </summary>
	public static void LoadAsset(PartInformation _part, AssetBundleDownloadRequest.AssetDownloadedCallback _callback)
	{
		// easy outs
		if(_part == null || singleton == null)
		{
			Debug.Log("[WebUtils] LoadAsset - Can not load null part (or can not find WebUtils component)");
			return;
		}
		
		PrefabInformation pi = _part.prefab;
		if(_part.prefab == null)
		{
			Debug.Log("[WebUtils] LoadAsset - Can not load part that has no prefab " + _part.id);
			return;
		}

		// concurrent downloads prevention
		if(!downloadingAssetBundles.ContainsKey(pi.name))
		{
			Debug.Log("[WebUtils] LoadAsset - Downloading " + pi.path + pi.name);

			AssetBundleDownloadRequest abdr = new AssetBundleDownloadRequest(pi, _callback, false, assetBundleTimeout);
			downloadingAssetBundles[pi.name] = abdr;
			singleton.StartCoroutine(abdr.WaitForDownloadRequest());
		}
		else
		{
			Debug.Log("[WebUtils] LoadAsset - Already Downloading " + pi.path + pi.name);
			downloadingAssetBundles[pi.name].callback += _callback;
		}
	}

	/// <summary>
	/// A null name, or a name not being tracked, is quietly ignored. Once an entry is removed, the
	/// next LoadAsset for that name starts a fresh download.
	/// </summary>
	public static void RemoveDownloadingAssetBundle(string _assetBundle)
	{
		if(_assetBundle == null)
		{
			return;
		}
		else if(downloadingAssetBundles == null)
		{
			return;
		}
		else if(!downloadingAssetBundles.ContainsKey(_assetBundle))
		{
			return;
		}

		downloadingAssetBundles.Remove(_assetBundle);
	}

	/// <summary>
	/// When _sendSplyt is true, the URL and type are first passed to the LaunchURL helper. The URL
	/// is opened with Application.OpenURL either way.
	/// </summary>
	public static void OpenUrl(string _url, string _type = null, bool _sendSplyt = true)
	{
		if(_sendSplyt)
		{
			SplytUtils.LaunchURL(_url, _type);
		}
		Application.OpenURL(_url);
	}
	#endregion
 
	// --------------------- Sharing ---------------------
	#region Sharing

	// Website \ Facebook
	public static string ShareURL(string _guid)
    {
		// Appends the GUID to baseSaveGunURL without checking it. GetSavedGunGUID turns the result
		// back into the GUID, provided the GUID passes IsValidGUID.
		Debug.Log("[WebUtils] ShareGunURL: "	+ baseSaveGunURL + _guid);
		return (baseSaveGunURL + _guid);
    }

	// Facebook
	public static string ScreenshotURL(string _screenshot)
	{
		// The query string carries the current local time down to the second, so calls made in
		// different seconds return different URLs. The logged URL leaves the time out.
		Debug.Log("[WebUtils] ScreenshotURL: "	+ facebookURL + _screenshot);
		return (facebookURL + _screenshot + "?facebook_uniqueId=" + System.DateTime.Now.ToString("yyyyMMddhhmmss"));
	}

	/// <summary>
	/// Trims the input, requires it to start with baseSaveGunURL, then validates what follows. For
	/// example, baseSaveGunURL + "0F1E2D3C-4B5A-6978-8796-A5B4C3D2E1F0" returns that GUID, while
	/// any extra text after the GUID breaks the 36-character length check and yields null.
	/// </summary>
	public static string GetSavedGunGUID(string _url)
	{
		if(_url == null)
		{
			return null;
		}

		string url = _url.Trim();
		string urlStart = baseSaveGunURL;

		if(!url.StartsWith(urlStart))
		{
			return null;
		}

		string guidText = url.Substring(urlStart.Length);

		if(IsValidGUID(guidText))
		{
			return guidText;
		}

		return null;
	}

    /// <summary>
    /// This function checks to see if the given string is a valid GUID
    /// It does very basic binary checking based on GUID structure
    /// and a regular expression check on the values contained within the string.
    /// This can still produce false positives but it is a good solid check with
    /// minimum overhead.
    /// </summary>
    /// <param name="_guid"></param>
    /// <returns></returns>
    public static bool IsValidGUID(string _guid)
    {
        bool isValidGUID = true;

        // Sanity Checking
        if (_guid.Length != 36 ||
            _guid[8] != '-' ||
            _guid[13] != '-' ||
            _guid[18] != '-' ||
            _guid[23] != '-')
        {
            isValidGUID = false;
            return isValidGUID;
        }

        // The length and dash checks run first, so the regex only sees 36-character strings. The
        // pattern accepts uppercase hex only, so a lowercase GUID returns false.
        Regex check = new Regex(@"[A-F0-9]{8}(-[A-F0-9]{4}){3}-[A-F0-9]{12}");

        if (!check.IsMatch(_guid))
        {
            isValidGUID = false;   
            return isValidGUID;
        }

        return isValidGUID;
    }

	/// <summary>
	/// Only logs, although Awake calls it during startup.
	/// </summary>
	public void CheckForInitialSharedGun()
	{
		Debug.Log("[WebUtils] CheckForInitialSharedGun");
	}

	/// <summary>
	/// Only logs, although Awake calls it during startup; low-res mode is actually switched on by
	/// SetiOSPlayer or SetLowResPlayer.
	/// </summary>
	public void CheckForLowRes()
	{
		Debug.Log("[WebUtils] CheckForLowRes");
	}

	// Website \ Facebook
	public static void PostShareToFacebook(string _url, string _pictureLocation)
	{
		// Only logs the URL, the picture location and a timestamp; nothing is posted.
		Debug.Log("[WebUtils] PostShareToFacebook - " + _url + " " + _pictureLocation + " " + System.DateTime.Now.ToString("yyyyMMddhhmmss"));
	}

	/// <summary>
	/// Needs the singleton, whose methods receive the result. If a session exists, login is
	/// reported at once. Otherwise the publish_actions permission is requested and LoginCallback
	/// handles the reply.
	/// </summary>
	public static void LoginToFacbook()
	{
		Debug.Log("SetInit");
		if (FB.IsLoggedIn)
		{
			Debug.Log("Already logged in");
			singleton.OnLoggedIn();
		}
		if (!FB.IsLoggedIn) {
			var perms = new List<string>(){"publish_actions"};
			FB.LogInWithPublishPermissions(perms, singleton.LoginCallback);
		}
	}
    private void SetInit()
    {
		Debug.Log("SetInit");
		if (FB.IsLoggedIn)
		{
			Debug.Log("Already logged in");
			OnLoggedIn();
		}
    }
	/// <summary>
	/// Writes Time.timeScale directly, 0 while hidden and 1 when shown. Any other time scale set
	/// elsewhere is replaced when visibility changes.
	/// </summary>
	private void OnHideUnity(bool isGameShown)
	{
		Debug.Log("OnHideUnity");
		if (!isGameShown)
		{
			// Pause the game - we will need to hide
			Time.timeScale = 0;
		}
		else
		{
			// Resume the game - we're getting focus again
			Time.timeScale = 1;
		}
	}
	/// <summary>
	/// Stores the error text before checking the session, so a failed attempt leaves its message in
	/// facebookLastError. OnLoggedIn runs whenever a session exists, even if an error was also
	/// reported.
	/// </summary>
	private void LoginCallback(IResult result)
    {
		Debug.Log("LoginCallback");
		if (result.Error != null) {
			facebookLastError = "Error Response:\n" + result.Error;
			Debug.LogError(facebookLastError);
		}
		if (FB.IsLoggedIn) {
			OnLoggedIn();
		}
    }
	
	private void OnLoggedIn()
	{
		Debug.Log("Logged in");
	}

	public void ClearSharedGun()
	{
		sharedGunGUID = null;
	}

	/// <summary>
	/// Trims the GUID before validating it. An invalid GUID leaves any earlier sharedGunGUID in
	/// place rather than clearing it.
	/// </summary>
	public void LoadSharedGun(string _guid)
	{
		Debug.LogWarning("Loading gun from GUID: " + _guid);

		string guidText = _guid.Trim();
		if(IsValidGUID(guidText))
		{
			sharedGunGUID = guidText;
		}
	}

	//call from iOS
	public void SetiOSPlayer(string _lowRes)
	{
		//check to see of this is a lowRes iOS device
		if (_lowRes.Equals("1"))
		{
			// For "1", this path turns off the directional light, both fill lights and LowResLight
			// (with its shadows), then every listed camera effect. ProcessLowResSettings, by
			// contrast, turns LowResLight on. Any other value still disables ten camera effects in
			// the else branch, leaving DepthOfField as it was.
			lowRes = true;

			CameraManager.CameraDirectionalLight.enabled = false;
			CameraManager.CameraDirectionalLight.shadows = LightShadows.None;

			GameObject.Find("PornFill").GetComponent<Light>().enabled = false;
			GameObject.Find("PornFill_Back").GetComponent<Light>().enabled = false;
			GameObject.Find("LowResLight").GetComponent<Light>().enabled = false;
			GameObject.Find("LowResLight").GetComponent<Light>().shadows = LightShadows.None;

			((Antialiasing)Camera.main.GetComponent("Antialiasing")).enabled = false;
			((BloomAndFlares)Camera.main.GetComponent("BloomAndFlares")).enabled = false;
			((ColorCorrectionCurves)Camera.main.GetComponent("ColorCorrectionCurves")).enabled = false;
			((ContrastEnhance)Camera.main.GetComponent("ContrastEnhance")).enabled = false;
			((DepthOfField)Camera.main.GetComponent("DepthOfField")).enabled = false;
			((Fisheye)Camera.main.GetComponent("Fisheye")).enabled = false;
			((Grayscale)Camera.main.GetComponent("Grayscale")).enabled = false;
			((NoiseAndGrain)Camera.main.GetComponent("NoiseAndGrain")).enabled = false;
			((SepiaTone)Camera.main.GetComponent("SepiaTone")).enabled = false;
			((ScreenSpaceAmbientOcclusion)Camera.main.GetComponent("ScreenSpaceAmbientOcclusion")).enabled = false;
			((VignetteAndChromaticAberration)Camera.main.GetComponent("VignetteAndChromaticAberration")).enabled = false;
		}
		else
		{
		((VignetteAndChromaticAberration)Camera.main.GetComponent("VignetteAndChromaticAberration")).enabled = false;
		((ColorCorrectionCurves)Camera.main.GetComponent("ColorCorrectionCurves")).enabled = false;
		((ContrastEnhance)Camera.main.GetComponent("ContrastEnhance")).enabled = false;
		((ScreenSpaceAmbientOcclusion)Camera.main.GetComponent("ScreenSpaceAmbientOcclusion")).enabled = false;
		((Antialiasing)Camera.main.GetComponent("Antialiasing")).enabled = false;
		((NoiseAndGrain)Camera.main.GetComponent("NoiseAndGrain")).enabled = false;
		((Grayscale)Camera.main.GetComponent("Grayscale")).enabled = false;
		((Fisheye)Camera.main.GetComponent("Fisheye")).enabled = false;
		((BloomAndFlares)Camera.main.GetComponent("BloomAndFlares")).enabled = false;
		((SepiaTone)Camera.main.GetComponent("SepiaTone")).enabled = false;
		}

	}

	//call from Android -- can call multiple times. Once when initial gun is loaded, and again when user hits happy button
	public void SetLowResPlayer(string _lowRes)
	{
		//- this can be called multiple times. once when first loaded, and once when someone hits happy button
		//set a flag to mark if lowres, this will be used for the earth cubemap
		if (_lowRes == "1")
		{
			// The flag is set before calling ProcessLowResSettings because that method does
			// nothing unless lowRes is true. Values other than "1" change nothing, so repeated
			// calls never undo low-res mode.
			lowRes = true;
			ProcessLowResSettings();
		}
	}

	//various settings to achieve low+ fidelity
	public void ProcessLowResSettings()
	{
		// Each named light is looked up and changed only if it is found, and the directional light
		// only if CameraManager has one. LowResLight is enabled as the replacement light while the
		// fill lights and all listed camera effects are switched off.
		if(lowRes) 
		{

			if(CameraManager.CameraDirectionalLight != null)
			{
				CameraManager.CameraDirectionalLight.enabled = false;
			}


			GameObject fillLight = GameObject.Find("PornFill");
			if(fillLight)
				fillLight.GetComponent<Light>().enabled = false;
			
			GameObject fillBackLight = GameObject.Find("PornFill_Back");
			if(fillBackLight)
				fillBackLight.GetComponent<Light>().enabled = false;

			GameObject lowResLight = GameObject.Find("LowResLight");
			if(lowResLight)
				lowResLight.GetComponent<Light>().enabled = true;

			((Antialiasing)Camera.main.GetComponent("Antialiasing")).enabled = false;
			((BloomAndFlares)Camera.main.GetComponent("BloomAndFlares")).enabled = false;
			((ColorCorrectionCurves)Camera.main.GetComponent("ColorCorrectionCurves")).enabled = false;
			((ContrastEnhance)Camera.main.GetComponent("ContrastEnhance")).enabled = false;
			((DepthOfField)Camera.main.GetComponent("DepthOfField")).enabled = false;
			((Fisheye)Camera.main.GetComponent("Fisheye")).enabled = false;
			((Grayscale)Camera.main.GetComponent("Grayscale")).enabled = false;
			((NoiseAndGrain)Camera.main.GetComponent("NoiseAndGrain")).enabled = false;
			((SepiaTone)Camera.main.GetComponent("SepiaTone")).enabled = false;
			((ScreenSpaceAmbientOcclusion)Camera.main.GetComponent("ScreenSpaceAmbientOcclusion")).enabled = false;
			((VignetteAndChromaticAberration)Camera.main.GetComponent("VignetteAndChromaticAberration")).enabled = false;
		}
	}

	
	public void PostShareToFacebookCallback(string _result)
	{
	}
	#endregion
    /// <summary>
    /// Coroutine that needs the singleton to run the request, and is skipped entirely under the OEM
    /// flag. The reply is split on commas: the first field is a numeric message id and the second
    /// is the text, with literal \n sequences turned into line breaks.
    /// </summary>
    public static IEnumerator DownloadInAppMessages()
    {
        if (UIManager.GUNSTRUCTION_SOLSANIA) { yield break; }

         DownloadRequest request = InAppMessageQuery();
        Debug.Log("[WebUtils] Downloading In App Mesages " + request.url);
        yield return singleton.StartCoroutine(request.WaitForDownloadRequest());

        if (!string.IsNullOrEmpty(request.error))
        {
            Debug.LogError("[WebUtils] DownloadInAppMessages failed to download - " + request.url + " error " + request.error);
            yield break;
        }

        string txtData = request.www.text;
        string[] data = txtData.Split(',');
        if (data.Length > 1)
        {
            int messageID = 0;
            // Example: the reply "7,Welcome\nback" parses id 7. If PlayerPrefs holds a different
            // id (0 when unset), the message is shown and 7 is saved, so it appears once until the
            // server id changes. Text after a second comma is not shown, and an id of 0 equals the
            // unset default, so it is never displayed.
            if (Int32.TryParse(data[0], out messageID))
            {
             int storedMessageID = PlayerPrefs.GetInt("InAppMessageId");
                
                if(messageID != storedMessageID)
                {
                    UIManager.DisplayMessageScene(data[1].Replace("\\n", "\n"), "CloseMessageBox");
                    PlayerPrefs.SetInt("InAppMessageId", messageID);
                    PlayerPrefs.Save();
                }
                
            }
                
        }
    }
}
