/*
 * Holds catalog data for a bundle of parts, parsed from a Bundles XML document, and keeps every
 * parsed bundle in a static cache keyed by database id. The download coroutines run in sequence:
 * DownloadInformation fetches and parses the XML, then hands the bundles to
 * DownloadPartInformation, which fetches the referenced parts and links each BundlePart to its
 * PartInformation. DownloadImageInformation separately fills in preview textures from per-category
 * asset bundles. Progress and failure are tracked in one static state that DownloadFailed reads.
 * Hero and featured flags are stored per gun type and resolved against the current gun each time
 * they are read.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

[System.Serializable]
public class BundleInformation
{
	public int id = -1; //id in database
	/// <summary>
	/// LoadFromXml replaces the -1 default with 0 when lockerItemID is missing or not an integer,
	/// because TryParse writes 0 to its out value on failure.
	/// </summary>
	public int gearLockerID = -1; //id pointed to GearLocker.xml
	public string displayName = "NO NAME";
	/// <summary>
	/// Set from the Data node's Gun element text and not parsed further here.
	/// </summary>
	public string type;
	public bool hidePart;

	public Category category; // name of the gun part category it is
	public float msrp;
	public Manufacturer manufacturer; // Manufacturer of the weapon
	public bool noLongerAvailable;
	/// <summary>
	/// Holds string pairs from the Metadata node plus the Data node's Description and URL elements;
	/// a later key with the same name overwrites an earlier one.
	/// </summary>
	public Hashtable metadata = new Hashtable();
	/// <summary>
	/// Stays null until LoadDealerDataFromXML finds a valid dealer, so readers must handle null.
	/// </summary>
	public Dictionary<Dealer, string> dealers; //dealers you can buy from with URL's
	public string filename = string.Empty; //string of the image file name
	[System.NonSerialized]
	public Texture2D image; //image of the part/bundle

	/// <summary>
	/// Indexed by (int)Caliber.Diameter; slot 0 (allcal) marks a bundle as fitting every caliber.
	/// Sized by Diameter.calCount.
	/// </summary>
	public bool[] calibers = new bool[(int)Caliber.Diameter.calCount];
	/// <summary>
	/// Keyed by the gun type strings AR15, AR308, R700, AK and M870, and filled only from the
	/// matching hero elements of the Data node; a missing key reads as not a hero.
	/// </summary>
	Dictionary<string, int> isHeroByCal = new Dictionary<string, int>();
	Dictionary<string, bool> isFeaturedByCal = new Dictionary<string, bool>();
	/// <summary>
	/// Looks up the current gun's gunType, so one bundle can be a hero on one gun and not on
	/// another. Returns 0 when there is no current gun or no entry. Example: heroAR15 text 2 reads
	/// as 2 while an AR15 is current and as 0 while an R700 is.
	/// </summary>
	public int isHeroBundle //Sets this bundle as a hero if 1 or more; also defines different categories of hero bundles
	{
		get{
			if(GunModel.currentGun != null && isHeroByCal.ContainsKey(GunModel.currentGun.gunType))
				return isHeroByCal[GunModel.currentGun.gunType];
			return 0;
		}
	}
	/// <summary>
	/// Reads the flag set by a trailing s on a hero element, resolved the same way as isHeroBundle;
	/// false without a current gun or an entry.
	/// </summary>
	public bool isFeaturedPlus
	{
		get{
			if(GunModel.currentGun != null && isFeaturedByCal.ContainsKey(GunModel.currentGun.gunType))
				return isFeaturedByCal[GunModel.currentGun.gunType];
			return false;
		}
	}

	public List<BundlePart> bundleParts = new List<BundlePart> ();

	#region Static Functions
	/// <summary>
	/// Process-wide cache shared by all loads: LoadBundlesFromXml adds to it,
	/// ClearBundleInformation empties it and DownloadPartInformation walks all of it.
	/// </summary>
	public static Dictionary<int, BundleInformation> availableBundles = new Dictionary<int, BundleInformation>();
	/// <summary>
	/// Static and shared by every download coroutine, so starting a new download overwrites the
	/// outcome of an earlier one.
	/// </summary>
	[System.NonSerialized]
	static DownloadingState downloadingState = DownloadingState.Idle;

	/// <summary>
	/// Returns null for a key that was never added, since the Hashtable indexer yields null for
	/// missing keys.
	/// </summary>
	public string GetMetadataValue(string _metadataName)
	{
		return (string)metadata[_metadataName];
	}
	public void AddMetadata(string _metadataName, string _metadataValue)
	{
		metadata[_metadataName] = _metadataValue;
	}

	//Checks to see if a bundle contains a part in that category (to see if a bundle contains a scope?)
	public bool ContainsCategory(Category _category)
	{
		// Reads part.category of each bundle part, so the result depends on the parts having been
		// connected by DownloadPartInformation.
		foreach(BundlePart bundlePart in bundleParts)
		{
			if(bundlePart.part.category == _category)
				return true;
		}
		return false;
	}

	public static void ClearBundleInformation()
	{
		availableBundles.Clear();
	}
	public static bool ContainsBundleInformation(int _bundleId)
	{
		return availableBundles.ContainsKey(_bundleId);
	}
	/// <summary>
	/// Negative ids return null silently; a non-negative id that is not cached logs a warning and
	/// returns null.
	/// </summary>
	public static BundleInformation GetBundleInformation(int _bundleId)
	{
		if(_bundleId < 0)
			return null;
		if(availableBundles.ContainsKey(_bundleId))
			return availableBundles[_bundleId];

		Debug.LogWarning("[BundleInformation] Unable to find bundle "+_bundleId+" in list of available bundles");
		return null;
	}
	/// <summary>
	/// Filters the cache down to visible bundles of one category whose manufacturer is set and is
	/// not Standard and, when _checkCaliber is true, that fit the active caliber. Returns null
	/// rather than an empty list when nothing passes.
	/// </summary>
	public static List<BundleInformation> CreateBundleInformationList(Category _category, bool _checkCaliber = true)
	{
		List<BundleInformation> list = new List<BundleInformation>();
		foreach(BundleInformation bundleInformation in availableBundles.Values)
		{
			if(bundleInformation.category != _category) 
				continue;
			if(bundleInformation.manufacturer == null) 
				continue;
			if(bundleInformation.hidePart) 
				continue;
			if(bundleInformation.manufacturer.name.Equals("Standard")) 
				continue;
			// A bundle passes if its allcal slot or the active caliber's slot is set. Example:
			// with activeCaliber cal308Win, a bundle flagged only cal223rem is skipped, while one
			// flagged allcal is kept.
			if(_checkCaliber && !bundleInformation.calibers[(int)Caliber.Diameter.allcal] &&
				!bundleInformation.calibers[(int)GunModel.activeCaliber.calSize]) 
				continue;
			list.Add(bundleInformation);
		}
		if(list.Count > 0)
			return list;
		return null;
	}
	public static bool DownloadFailed()
	{
		return downloadingState == DownloadingState.Failed;
	}
	#region Download Functions
	/// <summary>
	/// On a request error or a missing Bundles root it sets Failed and stops without running the
	/// part step; otherwise DownloadPartInformation decides between Finished and Failed.
	/// </summary>
	public static IEnumerator DownloadInformation(
		DownloadRequest _request, bool _platformFilter = true)
	{
		Debug.Log("[BundleInformation] DownloadInformation");
		downloadingState = DownloadingState.XmlData;
		
		//download xml
		DownloadRequest request = _request;
		yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());
		
		if(!string.IsNullOrEmpty(request.error))
		{
			Debug.LogError("[BundleInformation] Failed to load information from the web " + request.error);
			downloadingState = DownloadingState.Failed;
			yield break;
		}
		
		// Null here means only that the Bundles root was missing; an empty list still goes on to
		// the part step.
		List<BundleInformation> loadedBundles = LoadBundlesFromXml(request.www.text);
		if(loadedBundles == null)
		{
			Debug.LogError("[BundleInformation] Failed to load bundle information from:\n"
				+ request.www.text);
			downloadingState = DownloadingState.Failed;
			yield break;
		}
		
		yield return ModeManager.Coroutine(DownloadPartInformation(loadedBundles, _platformFilter));
	}
	/// <summary>
	/// Collects each distinct part id across the given bundles, downloads those parts in one query,
	/// then connects bundle parts to the downloaded information.
	/// </summary>
	public static IEnumerator DownloadPartInformation(List<BundleInformation> _newBundles, bool _platformFilter = true)
	{
		//try to load the parts from the web
		List<int> partIds = new List<int>();
		foreach(BundleInformation currentBundle in _newBundles)
		{
			foreach(BundlePart bundlePart in currentBundle.bundleParts)
			{
				// The Contains check keeps each id once when several bundles share a part, so the
				// query lists no duplicates.
				if(!partIds.Contains(bundlePart.id))
					partIds.Add(bundlePart.id);
			}
		}
		
		yield return ModeManager.Coroutine(PartInformation.DownloadInformation(
			WebUtils.PartListQuery(partIds, _platformFilter)));
		
		//all parts and their information that we have are connected, 
		//however there might be information missing
		if(PartInformation.DownloadFailed())
		{
			Debug.LogError("[BundleInformation] Failed to load bundle part information from the web");
			downloadingState = DownloadingState.Failed;
			yield break;			
		}
		
		//connect the bundle parts to the part information
		foreach(BundleInformation bundleInformation in availableBundles.Values)
		{
			// Iterates the whole cache, not only _newBundles, so bundles loaded earlier are
			// connected again; parts already connected return true at once from
			// SetPartInformation.
			bool connectionFailed = false;
			foreach(BundlePart bundlePart in bundleInformation.bundleParts)
			{
				if(!bundlePart.SetPartInformation())
				{
					Debug.LogError("[BundleInformation] Failed to connect bundle (" 
						+ bundleInformation.filename + ")'s part (id:" + bundlePart.id 
						+ ") to part information");
					connectionFailed = true;
				}
			}
			// All failing parts of the current bundle are logged before the loop stops; bundles
			// processed earlier keep their connections, and Finished is not set.
			if(connectionFailed)
			{
				Debug.LogError("[BundleInformation] Failed to connect bundle parts to part information");
				downloadingState = DownloadingState.Failed;
				yield break;
			}
		}
		downloadingState = DownloadingState.Finished;
	}
	/// <summary>
	/// Loads one asset bundle per category and takes each bundle's image from it by filename,
	/// falling back to UIManager.missingPartImage when the asset is absent. A new asset bundle is
	/// fetched only when the category name differs from the previous bundle's, so grouping
	/// _newBundles by category avoids fetching one category twice.
	/// </summary>
	public static IEnumerator DownloadImageInformation(List<BundleInformation> _newBundles)
	{
		float startTime = Time.time;
		downloadingState = DownloadingState.ImageData;
		string currentCategory = string.Empty;
		// Starting request without a www, so the first category skips the unload step.
		DownloadRequest bundleRequest = new DownloadRequest(string.Empty, 120f);
	
		foreach(BundleInformation bundleInformation in _newBundles)
		{
			//try to load the bundle from the web
			if(currentCategory != bundleInformation.category.name)
			{
				currentCategory = bundleInformation.category.name;
				// the previous category's bundle is freed before the next one replaces it
				if(bundleRequest.www != null)
				{
					// Unload(false) frees the asset bundle but keeps textures already loaded from
					// it, so images given to earlier bundles stay usable.
					bundleRequest.www.assetBundle.Unload(false);
					bundleRequest.www.Dispose();
				}
				bundleRequest = WebUtils.ImageBundleQuery(currentCategory);

				yield return WebUtils.singleton.StartCoroutine(bundleRequest.WaitForDownloadRequest());
				if(!string.IsNullOrEmpty(bundleRequest.error))
				{
					Debug.LogError("[PartInformation] DownloadImageInformation failed to load " + currentCategory + " error " + bundleRequest.error);
					downloadingState = DownloadingState.Failed;
					yield break;
				}
				if(bundleRequest.www.assetBundle == null)
				{
					Debug.LogError("[PartInformation] Failed To Find AssetBundle. (NULL)");
					downloadingState = DownloadingState.Failed;
					yield break;
				}
			}
			//load the part image out of the bundle
			Texture2D bundleImage = bundleRequest.www.assetBundle.LoadAsset(
				bundleInformation.filename, typeof(Texture2D)) as Texture2D;
		
			// A missing asset does not stop the loop: the bundle gets the placeholder image and
			// the next bundle is processed.
			if(bundleImage == null)
			{
				Debug.LogWarning("[PartInformation] Failed to load gun model part image (" 
					+ bundleInformation.filename + ") from the bundle ");
				bundleInformation.image = UIManager.missingPartImage;
			}
			else
			{
				bundleInformation.image = bundleImage;
			}

		} 
		downloadingState = DownloadingState.Finished;
		// Releases the last category's asset bundle in the same way, then has Unity drop assets
		// nothing references any more.
		bundleRequest.www.assetBundle.Unload(false);
		bundleRequest.www.Dispose();
		Resources.UnloadUnusedAssets();
		Debug.Log("downloading this bundle info category took " + (Time.time - startTime) + " seconds");

		downloadingState = DownloadingState.Finished;
	}
	#endregion
	#region Load From Xml Functions
	/// <summary>
	/// Returns null when the Bundles root is missing. Otherwise the list holds, in document order,
	/// the instance for each valid bundle node: the cached one when the id is already known, or a
	/// newly parsed one when LoadFromXml succeeds.
	/// </summary>
	public static List<BundleInformation> LoadBundlesFromXml(string _content)
	{
		Debug.Log("[BundleInformation] Loading bundles:\n" + _content);
		//load the bundles node
		XmlNode bundleNode = XML.LoadRootXmlNode(_content, "Bundles");
		if(bundleNode == null)
			return null;

		List<BundleInformation> bundlesLoaded = new List<BundleInformation>();

		foreach(XmlNode childNode in bundleNode.ChildNodes)
		{
			//ensure the node is a bundle node type and we can get the bundle's id and name
			if(XML.InvalidXmlNode(childNode, "Bundle"))
				continue;
			// A node lacking id or name, or with a non-numeric or negative id, is skipped without
			// stopping the load.
			if(childNode.Attributes["id"] == null
			   || childNode.Attributes["name"] == null)
				continue;
			int bundleId = -1;
			if(!int.TryParse(childNode.Attributes["id"].Value,
				out bundleId) || bundleId < 0)
			{
				Debug.LogWarning("[BundleInformation] Bad bundle id in bundle xml node");
				continue;
			}

			// Known ids are reused without reparsing, so a second node with the same id in one
			// document yields the first instance instead of making Add throw.
			if(availableBundles.ContainsKey(bundleId))
			{
				bundlesLoaded.Add(availableBundles[bundleId]);
				continue;
			}

			//information startup ok and can be added to the collection
			BundleInformation newBundleInformation = new BundleInformation();
			// A bundle that fails LoadFromXml, such as one with no parts, is neither returned nor
			// cached.
			if(newBundleInformation.LoadFromXml(childNode))
			{
				bundlesLoaded.Add(newBundleInformation);
				availableBundles.Add(newBundleInformation.id, newBundleInformation);
			}
		}
		return bundlesLoaded;
	}
	/// <summary>
	/// Reads id, lockerItemID and name from attributes, then dispatches the child nodes in document
	/// order, ignoring unknown names. Returns false when no part was created, which the caller
	/// treats as a rejected bundle.
	/// </summary>
	bool LoadFromXml(XmlNode _node)
	{
		if(_node.Attributes["id"] == null 
		   || _node.Attributes["name"] == null)
			return false;
		//set the id and name
		id = int.Parse(_node.Attributes["id"].Value);
		// The log shows filename, which is still empty at this point, because the Data node is
		// read later.
		if(!int.TryParse(_node.Attributes["lockerItemID"]?.Value, out gearLockerID))
		{
			Debug.Log("[BundleInformation] - Failed to parse lockerItemID from " + filename);
		}
		displayName = _node.Attributes["name"].Value;
		
		//then load the data and parts for the bundle
		foreach(XmlNode childNode in _node.ChildNodes)
		{
			// Data and Metadata both write through AddMetadata, so whichever comes later can
			// overwrite the Description or URL key set by the other.
			switch(childNode.Name)
			{
				case "Data":
					LoadBundleDataFromXML(childNode);
					break;
				case "Metadata":
					LoadBundleMetadataFromXML(childNode);
					break;
				case "Dealers":
					LoadDealerDataFromXML(childNode);
					break;
				case "Parts":
				{
					foreach(XmlNode partNode in childNode.ChildNodes)
					{
						BundlePart newBundlePart = BundlePart.CreatFromXml(partNode);
						if(newBundlePart != null)
							bundleParts.Add(newBundlePart);
					}
					break;
				}
			}
		}
		if(bundleParts.Count <= 0)
			return false;
		return true;
	}
	/// <summary>
	/// Each recognised child sets one field; unrecognised names and HeroBundle are ignored.
	/// </summary>
	void LoadBundleDataFromXML(XmlNode _node)
	{
		//scan child nodes for filename, manufacturer, description etc etc
		foreach(XmlNode childNode in _node.ChildNodes)
		{
			switch(childNode.Name)
			{
				case "Gun":
					{
						type = childNode.InnerText;
						break;
					}
				case "Category":
					{
						// After a failed parse categoryId is 0, because TryParse writes 0, and
						// that 0 is still passed to GetCategory after the warning.
						int categoryId = -1;
						if(!int.TryParse(childNode.InnerText, out categoryId))
						{
							Debug.LogWarning("[PartInformation] Unable to parse category id " + childNode.InnerText
							                 + " for part " + displayName);
						}
						category = Category.GetCategory(categoryId);
						if(category == null)
						{
							Debug.LogWarning("[PartInformation] Unable to find category id " + categoryId + " for part " + displayName);
						}
						break;
					}
				case "HidePart":
					{
						// Empty text leaves hidePart false with no warning.
						if(!string.IsNullOrEmpty(childNode.InnerText) && !bool.TryParse(childNode.InnerText, out hidePart))
						{
							Debug.LogWarning("[PartInformation] Unable to parse hide part bool " + childNode.InnerText
							                 + " for part " + displayName);
						}
						break;
					}
				case "Manufacturer":
					{
						// As with the category, a failed parse leaves 0 and that value is still
						// looked up.
						int manufacturerId = -1;
						if(!int.TryParse(childNode.InnerText, out manufacturerId))
						{
							Debug.LogWarning("[PartInformation] Unable to parse manufacturer id " + childNode.InnerText
							                 + " for part " + displayName);
						}
						manufacturer = Manufacturer.GetManufacturer(manufacturerId);
						break;
					}
				case "MSRP":
					{
						if(!float.TryParse(childNode.InnerText, out msrp))
						{
							Debug.LogWarning("[PartInformation] Unable to parse msrp (" + childNode.InnerText + ") for part " + displayName);
							msrp = 0.0f;
						}
						break;
					}
				case "Description":
				case "URL":
					{
						AddMetadata(childNode.Name, childNode.InnerText);
						break;
					}
				case "HeroBundle":
					//handled by data
					break;
				// The element's presence alone sets the flag; its text is not read.
				case "NoLongerAvailable": {
					noLongerAvailable = true;
					break;
				}
				case "Filename":
					filename = childNode.InnerText;
					break;
				// Caliber flags are set only for the exact text True and are never cleared here,
				// so text such as true or False leaves the slot as it was.
				case "allcal":
					if(childNode.InnerText == "True")
						calibers[(int)Caliber.Diameter.allcal] = true;
					break;
				case "cal22lr":
					if(childNode.InnerText == "True")
						calibers[(int)Caliber.Diameter.cal22lr] = true;
					break;
				case "cal223rem":
					if(childNode.InnerText == "True")
						calibers[(int)Caliber.Diameter.cal223rem] = true;
					break;
				case "cal65grendel":
					if(childNode.InnerText == "True")
						calibers[(int)Caliber.Diameter.cal65grendel] = true;
					break;
				case "cal68spc":
					if(childNode.InnerText == "True")
						calibers[(int)Caliber.Diameter.cal68spc] = true;
					break;
				case "cal300blk":
					if(childNode.InnerText == "True")
						calibers[(int)Caliber.Diameter.cal300blk] = true;
					break;
				case "cal9mm":
					if(childNode.InnerText == "True")
						calibers[(int)Caliber.Diameter.cal9mm] = true;
					break;
				case "cal308Win":
					if(childNode.InnerText == "True")
						calibers[(int)Caliber.Diameter.cal308Win] = true;
					break;
				case "cal308GII":
					if(childNode.InnerText == "True")
						calibers[(int)Caliber.Diameter.cal308GII] = true;
					break;
				case "cal65cm":
					if(childNode.InnerText == "True")
						calibers[(int)Caliber.Diameter.cal65cm] = true;
					break;
				case "cal545x39":
					if(childNode.InnerText == "True")
						calibers[(int)Caliber.Diameter.cal545x39] = true;
					break;
				case "cal762x39":
					if(childNode.InnerText == "True")
						calibers[(int)Caliber.Diameter.cal762x39] = true;
					break;
				// A trailing s marks the bundle as featured for this gun and is stripped from the
				// node's own text before the number is parsed. Example: 2s sets isFeaturedByCal
				// AR15 to true and isHeroByCal AR15 to 2, while plain 2 sets only the hero value.
				case "heroAR15":
					if(childNode.InnerText.EndsWith("s"))
					{
						isFeaturedByCal["AR15"] = true;
						childNode.InnerText = childNode.InnerText.Substring(0,childNode.InnerText.Length-1);
					}
					int heroAR15 = 0;
					if(!int.TryParse(childNode.InnerText, out heroAR15))
					{
						Debug.LogWarning("[PartInformation] Unable to parse hero part (" + childNode.InnerText + ") for part " + displayName);
					}
					else
						isHeroByCal["AR15"] = heroAR15;
					break;
				case "heroAR308":
					if(childNode.InnerText.EndsWith("s"))
					{
						isFeaturedByCal["AR308"] = true;
						childNode.InnerText = childNode.InnerText.Substring(0,childNode.InnerText.Length-1);
					}
					int heroAR308 = 0;
					if(!int.TryParse(childNode.InnerText, out heroAR308))
					{
						Debug.LogWarning("[PartInformation] Unable to parse hero part (" + childNode.InnerText + ") for part " + displayName);
					}
					else
						isHeroByCal["AR308"] = heroAR308;
					break;
				case "heroR700":
					if(childNode.InnerText.EndsWith("s"))
					{
						isFeaturedByCal["R700"] = true;
						childNode.InnerText = childNode.InnerText.Substring(0,childNode.InnerText.Length-1);
					}
					int heroR700 = 0;
					if(!int.TryParse(childNode.InnerText, out heroR700))
					{
						Debug.LogWarning("[PartInformation] Unable to parse hero part (" + childNode.InnerText + ") for part " + displayName);
					}
					else
						isHeroByCal["R700"] = heroR700;
					break;
				case "heroAK":
					if(childNode.InnerText.EndsWith("s"))
					{
						isFeaturedByCal["AK"] = true;
						childNode.InnerText = childNode.InnerText.Substring(0,childNode.InnerText.Length-1);
					}
					int heroAK = 0;
					if(!int.TryParse(childNode.InnerText, out heroAK))
					{
						Debug.LogWarning("[PartInformation] Unable to parse hero part (" + childNode.InnerText + ") for part " + displayName);
					}
					else
						isHeroByCal["AK"] = heroAK;
					break;
				case "heroM870":
					if(childNode.InnerText.EndsWith("s"))
					{
						isFeaturedByCal["M870"] = true;
						childNode.InnerText = childNode.InnerText.Substring(0,childNode.InnerText.Length-1);
					}
					int heroM870 = 0;
					if(!int.TryParse(childNode.InnerText, out heroM870))
					{
						Debug.LogWarning("[PartInformation] Unable to parse hero part (" + childNode.InnerText + ") for part " + displayName);
					}
						isHeroByCal["M870"] = heroM870;
					break;
			}
		}
		
	}
	/// <summary>
	/// Copies each child's name and text into metadata, so a repeated name keeps its last value.
	/// </summary>
	void LoadBundleMetadataFromXML(XmlNode _node)
	{
		//scan child nodes for all metadata
		foreach(XmlNode childNode in _node.ChildNodes)
		{
			AddMetadata(childNode.Name, childNode.InnerText);
		}
	}
	/// <summary>
	/// Skips a dealer node with a missing id or url, a negative or non-numeric id, or an id that
	/// GetDealer does not resolve.
	/// </summary>
	void LoadDealerDataFromXML(XmlNode _node)
	{
		//scan child nodes for dealer information
		foreach(XmlNode childNode in _node.ChildNodes)
		{
			if(XML.InvalidXmlNode(childNode, "Dealer"))
				continue;
			if(childNode.Attributes["id"] == null 
			   || childNode.Attributes["url"] == null)
				continue;
			int dealerId = -1;
			if(int.TryParse(childNode.Attributes["id"].Value, out dealerId)
			   && dealerId >= 0)
			{
				Dealer dealer = Dealer.GetDealer(dealerId);
				if(dealer != null)
				{
					if(dealers == null)
						dealers = new Dictionary<Dealer, string>();
					// Dictionary.Add throws if the same dealer appears twice in one bundle.
					dealers.Add(dealer, childNode.Attributes["url"].Value);
				}	
			}
			
		}
	}
	#endregion
	#endregion
}
