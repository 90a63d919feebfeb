/*
 * Builds and caches gun part records from server XML, then fills in their images.
 * DownloadInformation fetches the part list. LoadGunPartsFromXml turns each new Part node into a
 * PartInformation stored by id in the static availableGunParts. The ids of newly added parts then
 * drive a second request for prefab mount point offsets. DownloadImageInformation takes a list of
 * such parts and loads each image from a per-category asset bundle and each reticle from a shared
 * reticle bundle. Every download reports through one static downloadingState, which DownloadFailed
 * reads.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

[Serializable]
public class PartInformation {
	/// <summary>
	/// Stays -1 until LoadFromXml reads the id attribute; availableGunParts is keyed by this value.
	/// </summary>
	public int id=-1;
	/// <summary>
	/// Filled from the lockerItemID attribute; when that is missing or not numeric, TryParse leaves
	/// it 0, not -1.
	/// </summary>
	public int gearLockerID=-1;
	public string displayName="NO NAME";
	/// <summary>
	/// Holds Description, URL and every child of a Metadata node, keyed by element name; a later
	/// entry with the same name overwrites the earlier one.
	/// </summary>
	public Hashtable metadata=new Hashtable(); // Name/Value pairs
	
	/// <summary>
	/// Index 0 (allcal) means the part fits every caliber; other slots are indexed by the Caliber
	/// enum value.
	/// </summary>
	public bool[] calibers=new bool[(int)Caliber.Diameter.calCount];
	
	/// <summary>
	/// Keyed by the gun type strings AR15, AR308, R700, AK and M870, filled from the matching hero
	/// elements of the Data node.
	/// </summary>
	private Dictionary<string, int> isHeroByCal=new Dictionary<string, int>();
	/// <summary>
	/// Set to true only when the matching hero text ends in s; no path stores false.
	/// </summary>
	private Dictionary<string, bool> isFeaturedByCal=new Dictionary<string, bool>();
	
	/// <summary>
	/// Looks up the hero value for the gun type of GunModel.currentGun, giving 0 when the part has
	/// no entry; for example heroAR15 text 2s on an AR15 gun gives 2.
	/// </summary>
	public int isHeroPart {
		get {
			if(isHeroByCal.ContainsKey(GunModel.currentGun.gunType)) {
				return isHeroByCal[GunModel.currentGun.gunType];
			}
			return 0;
		}
	}
	
	/// <summary>
	/// Same lookup as isHeroPart on the featured flags, so a part is featured for a gun type only
	/// when that type's hero text ended in s.
	/// </summary>
	public bool isFeaturedPlus {
		get {
			if(isFeaturedByCal.ContainsKey(GunModel.currentGun.gunType)) {
				return isFeaturedByCal[GunModel.currentGun.gunType];
			}
			return false;
		}
	}
	
	/// <summary>
	/// Shared with other parts naming the same prefab id, since LoadPrefabInformationFromXml
	/// returns cached instances; a part without one is not kept.
	/// </summary>
	public PrefabInformation prefab;
	
	public string type;
	public Category category;
	
	public bool hidePart=false;
	
	public Manufacturer manufacturer;
	public float msrp=0.0f;
	public float weight=0.0f;
	
	public bool isAccessory=false;
	
	/// <summary>
	/// Set by LoadFromXml to MNT_ plus the category name, or for accessory parts to the MountPoint
	/// metadata value when present.
	/// </summary>
	public string mountPointName=string.Empty;
	
	public string reticleImageFilename;
	public Texture2D reticleImage;
	
	public bool noLongerAvailable;
	
	public string filename;
	/// <summary>
	/// Images are filled at run time from asset bundles and are left out of serialization.
	/// </summary>
	[NonSerialized]
	public Texture2D image;
	[NonSerialized]
	public Texture2D imageOverlay;
	
	/// <summary>
	/// Stays null until a valid dealer is parsed, so parts without dealers have null here rather
	/// than an empty dictionary.
	/// </summary>
	public Dictionary<Dealer, string> dealers;
	
	/// <summary>
	/// At most one of colorSwatch and camoSwatch is kept: a non-null result for either clears the
	/// other, so the later Color or Camo element wins.
	/// </summary>
	public ColorSwatch colorSwatch;
	public CamoSwatch camoSwatch;
	
	public Category parentPartCategory;
	
	public string GetMetadataValue(string _metadataName) {
		// Hashtable returns null for a missing key, so an absent name gives null rather than
		// throwing.
		return (string)metadata[_metadataName];
	}
	
	public void AddMetadata(string _metadataName, string _metadataValue) {
		// Indexer assignment adds or replaces, so a repeated name keeps the last value.
		metadata[_metadataName] = _metadataValue;
	}
	
	private static Dictionary<string, int> nameIndices;
	private static Dictionary<string, int> orderIndices;
	
	// static information since all gun parts have all the same data but different images
	public static Dictionary<int, PartInformation> availableGunParts = new Dictionary<int, PartInformation>();
	
	/// <summary>
	/// Empties only the part cache; PrefabInformation.prefabs keeps its entries, so parts loaded
	/// afterwards reuse those prefab records.
	/// </summary>
	public static void ClearPartInformation()
	{
		availableGunParts.Clear();
	}
	
	public static bool ContainsPartInformation(int _partId)
	{
		return availableGunParts.ContainsKey( _partId );		
	}
	
	/// <summary>
	/// Logs a warning and returns null for an unknown id, so callers must check the result.
	/// </summary>
	public static PartInformation GetPartInformation(int _partId)
	{
		if( availableGunParts.ContainsKey(_partId) )
		{
			return availableGunParts[ _partId ];
		}
		Debug.LogWarning("[PartInformation] Unable to find part " + _partId + " in list of available gun parts");
		return null;
	}
	
	/// <summary>
	/// Filters the cached parts by category and, by default, by GunModel's active caliber. A part
	/// passes the caliber test when either its allcal slot or the slot at
	/// GunModel.activeCaliber.calSize is true. Parts without a manufacturer, hidden parts and parts
	/// whose manufacturer is named Standard are dropped. Result order follows the dictionary's
	/// enumeration.
	/// </summary>
	public static List<PartInformation> CreatePartInformationList(Category _category, bool _restrictToActiveCaliber=true)
	{
		List<PartInformation> list = new List<PartInformation>();
		foreach( PartInformation info in availableGunParts.Values )
		{
			if (info.category != _category)
			{
				continue;// skip category not in gun
			}
			
			// A part that set only allcal passes for any active caliber; one with no caliber flags
			// never passes while the restriction is on.
			if( _restrictToActiveCaliber && !info.calibers[(int)Caliber.Diameter.allcal] && !info.calibers[ (int)GunModel.activeCaliber.calSize ] )
			{
				continue;// skip part not available for active caliber
			}
			if ( info.manufacturer ==null)
			{
				continue;// skip part excluded because it is missing a manufacturer
			}
			if ( info.hidePart )
			{
				continue;// skip part excluded because it is a hide part section
			}
			if ( info.manufacturer.name.Equals("Standard"))
			{
				continue;// skip part excluded because it has a standard manufacturer
			}
			
			list.Add(info);
		}
		
		// An empty result is returned as null, not as an empty list.
		if(list.Count <= 0)
		{
			return null;
		}
		
		return list;
	}
	
	[NonSerialized]
	private static DownloadingState downloadingState=DownloadingState.Idle;
	
	public static bool DownloadFailed() {
		return downloadingState==DownloadingState.Failed;
	}
	
	/// <summary>
	/// Waits on the given request, parses its text into parts, then requests mount point offsets
	/// for only the newly created part ids. Every failure sets Failed and stops, and success ends
	/// at Finished. When _downloadedParts is given, it collects both new and already cached parts
	/// from the response.
	/// </summary>
	public static IEnumerator DownloadInformation(DownloadRequest _request, List<PartInformation> _downloadedParts = null) {
		Debug.Log("[PartInformation] DownloadInformation");
		
		downloadingState=DownloadingState.XmlData;
		DownloadRequest request=_request;
		yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());
		
		if(!string.IsNullOrEmpty(request.error)) {
			Debug.LogError("[PartInformation] Failed to load information from the web " + request.error);
			downloadingState=DownloadingState.Failed;
			yield break;
		}
		// first load the gun parts
		List<int> partIds=LoadGunPartsFromXml(request.www.text, _downloadedParts);
		// Null means the Parts root could not be read; an empty list is success with nothing new.
		if(partIds==null) {
			Debug.LogError("[PartInformation] Failed to load part information from:\n" + request.www.text);
			downloadingState=DownloadingState.Failed;
			yield break;
		}
		// then they've been created we can download their mount points.
		if (partIds.Count>0) {
			request=WebUtils.PartMountPointOffsetListQuery(partIds);
			yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());
			
			if(!string.IsNullOrEmpty(request.error)) {
				Debug.LogError("[PartInformation] Failed to load information from the web " + request.error);
				downloadingState=DownloadingState.Failed;
				yield break;
			}
			// now load the mount points information
			if(!PrefabInformation.LoadPrefabMountPointOffsets(request.www.text)) {
				Debug.LogError("[PartInformation] Failed to load prefab mount point offsets: " + request.www.text);
				downloadingState=DownloadingState.Failed;
				yield break;
			}
		}
		
		downloadingState=DownloadingState.Finished;
	}
	
	/// <summary>
	/// Sets the shared state to ImageData, then to Failed on a request error or a missing bundle,
	/// else to Finished.
	/// </summary>
	public static IEnumerator DownloadReticleImageInformation(PartInformation _part) {
		float startTime = Time.time;
		
		downloadingState=DownloadingState.ImageData;
		
		DownloadRequest bundleRequest=new DownloadRequest(string.Empty, 120);
		
		bundleRequest=WebUtils.ImageBundleQuery("ExportedReticles");
		yield return WebUtils.singleton.StartCoroutine(bundleRequest.WaitForDownloadRequest());
		
		if(!string.IsNullOrEmpty(bundleRequest.error)) {
			Debug.LogError("[PartInformation] DownloadImageInformation reticle bundle failed to load error " + bundleRequest.error);
			downloadingState=DownloadingState.Failed;
			yield break;
		}
		
		if(bundleRequest.www.assetBundle == null) {
			Debug.LogError("[PartInformation] Failed To Find Reticle AssetBundle. (NULL)");
			downloadingState=DownloadingState.Failed;
			yield break;
		}
		
		// The reticle bundle is downloaded even when the part has no reticle filename; then
		// nothing is loaded and the state still ends at Finished.
		if(!string.IsNullOrEmpty(_part.reticleImageFilename)) {
			_part.reticleImage=bundleRequest.www.assetBundle.LoadAsset(_part.reticleImageFilename, typeof(Texture2D)) as Texture2D;
			if(_part.reticleImage==null) {
				Debug.LogWarning("[PartInformation] Failed to load reticle image (" + _part.filename + ") from the bundle ");
				// A named but missing asset falls back to UIManager.missingPartImage, so the
				// reticle is not left null.
				_part.reticleImage=UIManager.missingPartImage;
			}
		}
		
		downloadingState=DownloadingState.Finished;
		
		// Unload(false) frees the bundle but keeps already loaded textures alive for the part.
		bundleRequest.www.assetBundle.Unload(false);
		bundleRequest.www.Dispose();
		Resources.UnloadUnusedAssets();
	}
	
	/// <summary>
	/// Downloads the reticle bundle once, then walks the parts, fetching a new image bundle
	/// whenever the category name differs from the previous part's. Parts grouped by category cost
	/// one bundle per category, while alternating categories fetch the same bundle again. A bundle
	/// failure sets Failed, unloads the reticle bundle and stops, leaving earlier parts with their
	/// images.
	/// </summary>
	public static IEnumerator DownloadImageInformation(List<PartInformation> _downloadedParts) {
		float startTime = Time.time;
		
		downloadingState=DownloadingState.ImageData;
		
		string currentCategory=string.Empty;
		
		DownloadRequest bundleRequest=new DownloadRequest(string.Empty, 120);
		
		bundleRequest=WebUtils.ImageBundleQuery("ExportedReticles");
		yield return WebUtils.singleton.StartCoroutine(bundleRequest.WaitForDownloadRequest());
		
		if(!string.IsNullOrEmpty(bundleRequest.error)) {
			Debug.LogError("[PartInformation] DownloadImageInformation reticle bundle failed to load error " + bundleRequest.error);
			downloadingState=DownloadingState.Failed;
			yield break;
		}
		
		if(bundleRequest.www.assetBundle == null) {
			Debug.LogError("[PartInformation] Failed To Find Reticle AssetBundle. (NULL)");
			downloadingState=DownloadingState.Failed;
			yield break;
		}
		
		AssetBundle reticleAB=bundleRequest.www.assetBundle;
		
		foreach(PartInformation partInformation in _downloadedParts) {
			// load the asset bundle for this category (deals with all of them)
			if(currentCategory!=partInformation.category.name) {
				currentCategory=partInformation.category.name;
				// the previous category's bundle is freed before the next one replaces it; the reticle bundle stays open
				if(bundleRequest.www.assetBundle!=reticleAB) {
					bundleRequest.www.assetBundle.Unload(false);
				}
				bundleRequest.www.Dispose();
				bundleRequest=WebUtils.ImageBundleQuery(currentCategory);
				yield return WebUtils.singleton.StartCoroutine(bundleRequest.WaitForDownloadRequest());
				
				if(!string.IsNullOrEmpty(bundleRequest.error)) {
					Debug.LogError("[PartInformation] DownloadImageInformation failed to load " + currentCategory + " error " + bundleRequest.error);
					downloadingState=DownloadingState.Failed;
					reticleAB.Unload(false);
					yield break;
				}
				
				if(bundleRequest.www.assetBundle == null) {
					Debug.LogError("[PartInformation] Failed To Find AssetBundle. (NULL)");
					downloadingState=DownloadingState.Failed;
					reticleAB.Unload(false);
					yield break;
				}
			}
			
			// Looks the image up by filename in the current category's bundle; a missing asset
			// gets UIManager.missingPartImage instead of null.
			Texture2D partImage=bundleRequest.www.assetBundle.LoadAsset(partInformation.filename, typeof(Texture2D)) as Texture2D;
			if(partImage==null) {
				Debug.LogWarning("[PartInformation] Failed to load gun model part image (" + partInformation.filename + ") from the bundle ");
				partInformation.image=UIManager.missingPartImage;
			}
			else {
				partInformation.image=partImage;
			}
			
			// A reticle already set, for example by DownloadReticleImageInformation, is not loaded
			// again.
			if(!string.IsNullOrEmpty(partInformation.reticleImageFilename) && partInformation.reticleImage==null) {
				partInformation.reticleImage=reticleAB.LoadAsset(partInformation.reticleImageFilename, typeof(Texture2D)) as Texture2D;
				if(partInformation.reticleImage==null) {
					Debug.LogWarning("[PartInformation] Failed to load reticle image (" + partInformation.filename + ") from the bundle ");
					partInformation.reticleImage=UIManager.missingPartImage;
				}
			}
		}
		
		downloadingState=DownloadingState.Finished;
		
		// The last category bundle is unloaded here; earlier ones are unloaded in the loop.
		bundleRequest.www.assetBundle.Unload(false);
		reticleAB.Unload (false);
		bundleRequest.www.Dispose();
		Resources.UnloadUnusedAssets();
		
		Debug.Log("downloading this part info category took " + (Time.time - startTime).ToString() + " seconds");
	}
	
	/// <summary>
	/// Returns null only when the Parts root node cannot be loaded. Nodes missing id or name, or
	/// with a negative or non-numeric id, are skipped. A cached part is not rebuilt but is still
	/// appended to _downloadedParts. Only ids of parts created here are returned, which limits the
	/// mount point request to new parts.
	/// </summary>
	public static List<int> LoadGunPartsFromXml(string _content, List<PartInformation> _downloadedParts) {
		Debug.Log ("[PartInformation] Loading gun parts\n" + _content);
		
		System.Xml.XmlNode rootNode=XML.LoadRootXmlNode(_content, "Parts");
		if(rootNode==null) {
			return null;
		}
		List<int> partIds=new List<int>();
		// load parts
		foreach(System.Xml.XmlNode node in rootNode.ChildNodes) {
			if(XML.InvalidXmlNode(node, "Part")) {
				continue;
			}
			
			if(node.Attributes["id"]==null || node.Attributes["name"]==null) {
				continue;
			}
			
			int partId=-1;
			if(!int.TryParse(node.Attributes["id"].Value, out partId) || partId<0) {
				Debug.LogWarning("[PartInformation] Bad part id in part xml node");
				continue;
			}
			
			// Also catches an id repeated later in the same response, which then appears twice in
			// _downloadedParts.
			if(availableGunParts.ContainsKey(partId)) {
				if(_downloadedParts!=null) {
					_downloadedParts.Add(availableGunParts[partId]);
				}
				continue;
			}
			
			PartInformation partInformation=new PartInformation();
			// A part rejected by LoadFromXml for lack of a category or prefab is neither cached
			// nor returned.
			if(!partInformation.LoadFromXml(node)) {
				continue;
			}
			partIds.Add(partInformation.id);
			availableGunParts.Add(partInformation.id, partInformation);
			if(_downloadedParts!=null) {
				_downloadedParts.Add(partInformation);
			}
		}
		
		return partIds;
	}
	
	/// <summary>
	/// Fills this instance from one Part node and returns whether it is usable. Prefab, Data,
	/// Dealers and Metadata children are read, and other children are ignored. Returns false when
	/// the id is already cached, no category was found or no prefab could be read.
	/// </summary>
	private bool LoadFromXml(System.Xml.XmlNode _node) {
		if(_node.Attributes["id"]==null || _node.Attributes["name"]==null) {
			return false;
		}
		
		// LoadGunPartsFromXml has already checked this id with TryParse before calling here.
		id=int.Parse(_node.Attributes["id"].Value);
		// A missing or non-numeric lockerItemID is only logged, as for bundles.
		if(!int.TryParse(_node.Attributes["lockerItemID"]?.Value, out gearLockerID)) {
			Debug.Log("[PartInformation] - Failed to parse lockerItemID of part " + id);
		}
		if(availableGunParts.ContainsKey(id)) {
			// no need to load again
			return false;
		}
		
		displayName=_node.Attributes["name"].Value;
		foreach(System.Xml.XmlNode node in _node.ChildNodes) {
			switch(node.Name) {
			case "Prefab":
				prefab=PrefabInformation.LoadPrefabInformationFromXml(node);
				break;
			case "Data":
				LoadPartDataFromXML(node);
				break;
			case "Dealers":
				LoadDealerDataFromXML(node);
				break;
			case "Metadata":
				LoadPartMetadataFromXML(node);
				break;
			}
		}
		
		// The mount point is worked out after all children are read, because isAccessory and the
		// MountPoint metadata come from Data and Metadata in either order. Example: a category
		// named Stock gives MNT_Stock.
		if(this.category!=null) {
			mountPointName="MNT_"+this.category.name;
			if(isAccessory) {
				string value=GetMetadataValue("MountPoint");
				if(value!=null){
					mountPointName=value;
				}
			}
		}
		else {
			// can't without a category!
			return false;
		}
		
		// make sure the part is all loaded before saving it off
		if(this.prefab==null) {
			return false;
		}
		
		return true;
	}
	
	//this function loads all the xml data for a single part
	private void LoadPartDataFromXML(System.Xml.XmlNode _node) {
		// Unknown element names are ignored, and a repeated element overwrites the earlier value,
		// except the caliber flags, which are only ever turned on.
		foreach(System.Xml.XmlNode node in _node.ChildNodes) {
			switch(node.Name) {
				case "Gun":
					type=node.InnerText;
					break;
			
				case "Category":
					int categoryId=-1;
					// On a parse failure TryParse sets categoryId to 0 and the lookup still runs
					// with 0; when that finds no category the part is rejected later.
					if(!int.TryParse(node.InnerText, out categoryId)) {
						Debug.LogWarning("[PartInformation] Unable to parse category id " + node.InnerText + " for part " + displayName);
					}
					category=Category.GetCategory(categoryId);
					if(category==null) {
						Debug.LogWarning("[PartInformation] Unable to find category id " + categoryId + " for part " + displayName);
					}
					break;
				case "Color":
					colorSwatch=ColorSwatch.CreateFromPartInformationXML(node);
					if(colorSwatch!=null) {
						camoSwatch=null;
					}
					break;
				case "Camo":
					camoSwatch=CamoSwatch.CreateFromPartInformationXML(node);
					if(camoSwatch!=null) {
						colorSwatch=null;
					}
					break;
				case "HidePart":
					// Empty text leaves hidePart false; text that is not a bool is logged, and
					// TryParse sets hidePart false.
					if(!string.IsNullOrEmpty(node.InnerText) && !bool.TryParse(node.InnerText, out hidePart)) {
						Debug.LogWarning("[PartInformation] Unable to parse hide part bool " + node.InnerText + " for part " + displayName);
					}
					break;
				case "Manufacturer":
					int mfrId=-1;
					if(!int.TryParse(node.InnerText, out mfrId)) {
						Debug.LogWarning("[PartInformation] Unable to parse manufacturer id " + node.InnerText + " for part " + displayName);
					}
					// The lookup runs even after a failed parse, with mfrId 0; a null manufacturer
					// later keeps the part out of CreatePartInformationList.
					manufacturer=Manufacturer.GetManufacturer(mfrId);
					break;
				case "MSRP":
					if(!float.TryParse(node.InnerText, out msrp)) {
						Debug.LogWarning("[PartInformation] Unable to parse msrp (" + node.InnerText + ") for part " + displayName);
						msrp=0;
					}
					break;
				case "Description":
				case "URL":
					AddMetadata(node.Name, node.InnerText);
					break;
			
				case "Weight":
					if(!float.TryParse(node.InnerText, out weight)) {
						Debug.LogWarning("[PartInformation] Unable to parse weight (" + node.InnerText + ") for part " + displayName);
						weight=0;
					}
					break;
				//This sections deals with what gun calibers the part is compatible with.
				case "allcal":
					// Only the exact text True sets a flag; any other text, including lowercase
					// true, leaves it unchanged.
					if(node.InnerText=="True") {
						calibers[(int)Caliber.Diameter.allcal]=true;
					}
					break;
				case "cal22lr":
					if(node.InnerText=="True") {
						calibers[(int)Caliber.CAL22]=true;
					}
					break;
				case "cal223rem":
					if(node.InnerText=="True") {
						calibers[(int)Caliber.CAL223]=true;
					}
					break;
				case "cal65grendel":
					if(node.InnerText=="True") {
						calibers[(int)Caliber.CAL65G]=true;
					}
					break;
				case "cal68spc":
					if(node.InnerText=="True") {
						calibers[(int)Caliber.CAL68]=true;
					}
					break;
				case "cal300blk":
					if(node.InnerText=="True") {
						calibers[(int)Caliber.CAL300BO]=true;
					}
					break;
				case "cal9mm":
					if(node.InnerText=="True") {
						calibers[(int)Caliber.CAL9MM]=true;
					}
					break;
				case "cal308Win":
					if(node.InnerText=="True") {
						calibers[(int)Caliber.CAL308]=true;
					}
					break;
				case "cal65cm":
					if(node.InnerText=="True") {
						calibers[(int)Caliber.CAL65C]=true;
					}
					break;
				case "cal308GII":
					if(node.InnerText=="True") {
						calibers[(int)Caliber.CAL308_GII]=true;
					}
					break;
				case "cal545x39":
					if(node.InnerText=="True") {
						calibers[(int)Caliber.CAL545]=true;
					}
					break;
				case "cal762x39":
					if(node.InnerText=="True") {
						calibers[(int)Caliber.CAL762]=true;
					}
					break;
				case "heroAR15":
					// A trailing s marks the part as featured for this gun type and is stripped
					// before parsing, so 3s gives featured true and hero 3. A bare s leaves empty
					// text that fails to parse and stores no hero value. The stripping writes back
					// into the XML node.
					if(node.InnerText.EndsWith("s")) {
						isFeaturedByCal["AR15"]=true;
						node.InnerText=node.InnerText.Substring(0, node.InnerText.Length-1);
					}
					int heroAR15=0;
					if(!int.TryParse(node.InnerText, out heroAR15)) {
						Debug.LogWarning("[PartInformation] Unable to parse hero part (" + node.InnerText + ") for part " + displayName);
					}
					else {
						isHeroByCal["AR15"]=heroAR15;
					}
					break;
				case "heroAR308":
					if(node.InnerText.EndsWith("s")) {
						isFeaturedByCal["AR308"]=true;
						node.InnerText=node.InnerText.Substring(0, node.InnerText.Length-1);
					}
					int heroAR308=0;
					if(!int.TryParse(node.InnerText, out heroAR308)) {
						Debug.LogWarning("[PartInformation] Unable to parse hero part (" + node.InnerText + ") for part " + displayName);
					}
					else {
						isHeroByCal["AR308"]=heroAR308;
					}
					break;
				case "heroR700":
					if(node.InnerText.EndsWith("s")) {
						isFeaturedByCal["R700"]=true;
						node.InnerText=node.InnerText.Substring(0, node.InnerText.Length-1);
					}
					int heroR700=0;
					if(!int.TryParse(node.InnerText, out heroR700)) {
						Debug.LogWarning("[PartInformation] Unable to parse hero part (" + node.InnerText + ") for part " + displayName);
					}
					else {
						isHeroByCal["R700"]=heroR700;
					}
					break;
				case "heroAK":
					if(node.InnerText.EndsWith("s")) {
						isFeaturedByCal["AK"]=true;
						node.InnerText=node.InnerText.Substring(0, node.InnerText.Length-1);
					}
					int heroAK=0;
					if(!int.TryParse(node.InnerText, out heroAK)) {
						Debug.LogWarning("[PartInformation] Unable to parse hero part (" + node.InnerText + ") for part " + displayName);
					}
					else {
						isHeroByCal["AK"]=heroAK;
					}
					break;
				case "heroM870":
					if(node.InnerText.EndsWith("s")) {
						isFeaturedByCal["M870"]=true;
						node.InnerText=node.InnerText.Substring(0, node.InnerText.Length-1);
					}
					int heroM870=0;
					if(!int.TryParse(node.InnerText, out heroM870)) {
						Debug.LogWarning("[PartInformation] Unable to parse hero part (" + node.InnerText + ") for part " + displayName);
					}
					// Unlike the other hero cases, this stores the value even when parsing fails,
					// so unparsable text records 0 for M870.
					isHeroByCal["M870"]=heroM870;
					break;
				case "AccessoryPart":
					// The element's presence alone marks an accessory, whatever its text;
					// NoLongerAvailable works the same way.
					isAccessory=true;
					break;
				case "ReticleImage":
					if(!string.IsNullOrEmpty(node.InnerText)) {
						reticleImageFilename=node.InnerText;
					}
					break;
				case "NoLongerAvailable":
					noLongerAvailable=true;
					break;
				case "Filename":
					this.filename = node.InnerText;
					break;
			}
		}
	}
	
	// load all the information about where you can buy this particular gun part from
	private void LoadDealerDataFromXML(System.Xml.XmlNode _node) {
		// Keeps only Dealer nodes with both id and url, a non-negative numeric id and a dealer
		// known to Dealer.GetDealer; Dictionary.Add throws if the same dealer appears twice.
		foreach(System.Xml.XmlNode node in _node.ChildNodes) {
			if(XML.InvalidXmlNode(node, "Dealer")) {
				continue;
			}
			if(node.Attributes["id"]==null || node.Attributes["url"]==null) {
				continue;
			}
			int dealerId=-1;
			if(int.TryParse(node.Attributes["id"].Value, out dealerId) && dealerId>=0) {
				Dealer dealer=Dealer.GetDealer(dealerId);
				if(dealer!=null) {
					if(dealers==null) {
						dealers=new Dictionary<Dealer, string>();
					}
					dealers.Add(dealer, node.Attributes["url"].Value);
				}
			}
		}
	}
	
	// load an xml node full of metadata
	private void LoadPartMetadataFromXML(System.Xml.XmlNode _node) {
		// get all our little variables in this metadata section and store them
		foreach(System.Xml.XmlNode node in _node.ChildNodes) {
			// Each child is stored by its element name, so a Description or URL here and one from
			// the Data node replace each other, depending on which node came first.
			AddMetadata(node.Name, node.InnerText);
		}
	}
}
