/*
 * Shows a list of newly released gun parts and bundles fetched from the web and lets the player
 * inspect, buy or open the vendor page for each. Entering or resuming the mode hides the current
 * gun, fixes the camera and loads three UI scenes. It then starts DownloadPartsInformation, which
 * parses the XML item list, loads thumbnails through DownloadImages, fills the image selection
 * scene and preselects the first item via SetSelectedPart. SetSelectedPart fetches full part or
 * bundle information and fills the info box through ShowPartInfoUI or ShowBundleInfoUI. The
 * inherited downloadingState is shared with Update, which shows the failure message once when any
 * step sets it to Failed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using Splyt;

public class NewPartsMode : Mode {

	//--------------//
	// CONST VALUES //
	//--------------//

	private const string initialSceneName 				= "NewPartsSelect_Scene";
	private const string infoSceneName 					= "NewPartsSelectInfoBox_Scene";
	private const string imageSelectionSceneName 		= "NewPartsImageSelection_PanelScene";

	private const string initialCameraName 				= "Cam_MainerMenu";

	/// <summary>
	/// Event name given to the image selection scene for its item buttons and matched in
	/// ProcessEvent; the button's value carries the item id.
	/// </summary>
	private const string SELECT_PART_EVENT				= "SelectPart";

	private const string backPromptMessage 				= "ACCEPT CHANGES?";
	private const string downloadingFailedMessage		= "FAILED TO DOWNLOAD\nREQUIRED INFORMATION.";
	private const string downloadingCrackedMessage		= "ERROR CODE: 0x01CE4FF (FAILED TO DOWNLOAD).";
	private const string downloadingPartFailedMessage	= "FAILED TO DOWNLOAD PART.";

	/// <summary>
	/// Event names attached to message boxes; ProcessEvent handles each when the box is dismissed.
	/// </summary>
	private const string DOWNLOADING_FAILED_EVENT 		= "DownloadFailed";
	private const string DOWNLOADING_HERO_PART_FAILED_EVENT = "HeroPartDownloadFailed";
	private const string DOWNLOADING_PART_FAILED_EVENT	= "PartDownloadFailed";

	//--------------------//
	// PRIVATE MEMBER VARIABLES //
	//--------------------//

	private List<NewPartListInfo> downloadedNewPartList 				= new List<NewPartListInfo>();

	private List<PartInformation> availableParts 						= null;
	private List<PartInformation> displayAvailableParts 				= null;
	/// <summary>
	/// Keyed by part id; UpdateModelDownloading removes entries by partInfo.id when their model
	/// fails to load.
	/// </summary>
	private Dictionary<int, GunModelPart> downloadedParts				= new Dictionary<int, GunModelPart>();

	private UIScene infoScene 											= null;
	private ImageSelectScene imageSelectionScene						= null;

	/// <summary>
	/// SetSelectedPart clears both selections and then sets at most one of them; Buy, Info and
	/// LoadPartURL check the part first, then the bundle.
	/// </summary>
	private BundleInformation selectedBundleInfo 						= null;
	private PartInformation selectedPartInfo 							= null;

	public NewPartsMode() : base(ModeType.NewPartsMode) { }

	/// <summary>
	/// LoadUI must run before the download coroutine starts, because that coroutine fills
	/// imageSelectionScene.
	/// </summary>
	public override void Enter()	{
		base.Enter();
		
		Debug.Log("[NewPartsMode] Enter()");
		
		GunModel.currentGun.Show(false);

		SetInitialCamera();
		LoadUI();

		ModeManager.Coroutine(DownloadPartsInformation());

		state = ModeState.Active;
	}
	/// <summary>
	/// Destroys the part models and unloads the scenes; Resume rebuilds the UI and downloads the
	/// whole list again.
	/// </summary>
	public override void Suspend(ModeType _nextModeType)
	{
		Debug.Log("[NewPartsMode] Suspend()");

		foreach (GunModelPart part in downloadedParts.Values) {
			part.Destroy();
		}
		downloadedParts.Clear();
		
		displayAvailableParts 	= null;
		availableParts 			= null;

		UnloadUI();
		state = ModeState.Suspended;
	}

	public override void Resume(ModeType _previousModeType)
	{
		Debug.Log("[NewPartsMode] Resume()");
		
		GunModel.currentGun.Show(false);
		
		SetInitialCamera();
		LoadUI();
		
		ModeManager.Coroutine(DownloadPartsInformation());

		state = ModeState.Active;
	}

	/// <summary>
	/// Leaving is refused while the base class reports a download in progress or while the mode is
	/// not Active.
	/// </summary>
	public override bool CanExit()
	{
		Debug.Log("[NewPartsMode] CanExit()");
		if (IsDownloading()) {
			return false;
		}

		if (state != ModeState.Active) {
			return false;
		}

		return true;
	}

	public override void Exit()
	{
		base.Exit();

		Debug.Log("[NewPartsMode] Exit()");

		// Hides the downloading overlay, which a coroutine may still be showing at this point.
		UIManager.DisplayDownloadingScene(false, false);
		state = ModeState.Exitting;

		foreach (GunModelPart part in downloadedParts.Values) {
			part.Destroy();
		}

		displayAvailableParts 	= null;
		availableParts 			= null;

		UnloadUI();
	}

	public void SetInitialCamera(){
		CameraManager.SetTargetFromCameraSettings(initialCameraName);
		CameraManager.SnapToTarget(false);
		CameraManager.StaticMode();
	}

	protected override void LoadUI()
	{
		Debug.Log("[NewPartsMode] LoadUI()");

		// Only elements whose name has a second underscore-separated token are considered; for
		// example "X_Title" splits to ["X","Title"] and gets the mode title.
		UIScene initialScene = UIManager.LoadScene(initialSceneName, false, false);

		foreach (SceneElementInformation partElement in initialScene.elements)
		{
			string[] elementName = partElement.element.name.Split('_');
			if (elementName.Length <= 1) {
				continue;
			}

			switch (elementName[1]) {
			case "Title":
				partElement.element.SetDynamicText("NEW PARTS MODE");
				break;
			}
		}

		infoScene = UIManager.LoadScene(infoSceneName, false, false);
		// The info box stays hidden until a selection fills it.
		infoScene.hidden = true;
		foreach (SceneElementInformation partElement in infoScene.elements)
		{	
			if (partElement.element == null || partElement.element.type != UIElementType.Button) {
				continue;
			}
		}

		// LoadScene returns a UIScene, so this scene must really be an ImageSelectScene, or the
		// cast throws InvalidCastException.
		imageSelectionScene = (ImageSelectScene)UIManager.LoadScene(imageSelectionSceneName, false, false);
	}

	protected override void UnloadUI()
	{
		Debug.Log("[NewPartsMode] UnloadUI()");
		UIManager.UnloadScene(initialSceneName);
		UIManager.UnloadScene(infoSceneName);
		UIManager.UnloadScene(imageSelectionSceneName);

		imageSelectionScene	= null;
	}

	/// <summary>
	/// Loads every thumbnail from one asset bundle, looking each up by the item's fileName. If the
	/// request fails or has no bundle, the method stops early and leaves every image unset.
	/// </summary>
	public IEnumerator DownloadImages()
	{
		DownloadRequest bundleRequest = WebUtils.ImageBundleQuery("ExportedNewParts");
		yield return WebUtils.singleton.StartCoroutine(bundleRequest.WaitForDownloadRequest());
		if (!string.IsNullOrEmpty(bundleRequest.error)) {
			Debug.LogError("[NewPartsMode] DownloadImages failed to load error: " + bundleRequest.error);
			yield break;
		}
		
		if (bundleRequest.www.assetBundle == null) {
			Debug.LogError("[NewPartsMode] Failed To Find AssetBundle. (NULL)");
			yield break;
		}
		
		for (int i = 0; i < downloadedNewPartList.Count; i++)
		{
			Texture2D partImage = bundleRequest.www.assetBundle.LoadAsset(downloadedNewPartList[i].fileName, typeof(Texture2D)) as Texture2D;
			if (partImage == null) {
				Debug.LogWarning("[NewPartsMode] Failed to load gun model part image (" + downloadedNewPartList[i].fileName + ") from the bundle ");
				// If an image is missing from the bundle, the shared placeholder image is used so
				// the button still shows something.
				downloadedNewPartList[i].image = UIManager.missingPartImage;
			} else {
				downloadedNewPartList[i].image = partImage;
			}
		}
		
		// Unload(false) frees the bundle but keeps the textures already loaded from it, which the
		// items still reference.
		bundleRequest.www.assetBundle.Unload(false);
		bundleRequest.www.Dispose();
		Resources.UnloadUnusedAssets();
	}

	public IEnumerator DownloadPartsInformation()
	{
		Debug.Log("[NewPartsMode] DownloadPartsInformation");
		downloadingState = DownloadingState.XmlData;
		UIManager.DisplayDownloadingScene(true, false);

		// Clearing here stops a resumed mode from appending a second copy of the list.
		downloadedNewPartList.Clear();

		DownloadRequest request = WebUtils.NewPartListQuery();
		yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());

		XmlNode rootNode = XML.LoadRootXmlNode(request.www.text, "NewPartList");
		// A missing or malformed root fails the download; Update then hides the downloading scene
		// and shows the failure message.
		if (rootNode == null) {
			downloadingState = DownloadingState.Failed;
			yield break;
		}
		
		foreach (XmlNode childNode in rootNode.ChildNodes)
		{
			// Only "Item" children become list entries; any other node is skipped.
			if (XML.InvalidXmlNode(childNode, "Item")) {
				continue;
			}

			NewPartListInfo _item = new NewPartListInfo();
			// The type, id and name attributes are read without checks. A missing attribute or a
			// non-numeric id throws and stops the coroutine.
			string itemType = childNode.Attributes["type"].Value;
			// The match is case-sensitive. Only the exact value "bundle" marks a bundle; any other
			// type is treated as a single part.
			if (itemType.Equals("bundle")) {
				_item.isBundle = true;
			} else {
				_item.isBundle = false;
			}
			_item.id = int.Parse(childNode.Attributes["id"].Value);
			_item.name = childNode.Attributes["name"].Value;
			
			foreach (XmlNode child in childNode.ChildNodes)
			{
				switch (child.Name) {
				case "Category":
					_item.category = child.InnerText;
					break;
				case "Manufacturer":
					// If parsing fails, -1 is passed on to the manufacturer lookup.
					int manufacturerId = -1;
					if (!int.TryParse(child.InnerText, out manufacturerId)) {
						Debug.LogWarning("[NewPartsMode] Unable to parse manufacturer id " + child.InnerText + " for part " + _item.name);
					}
					_item.manufacturer = Manufacturer.GetManufacturer(manufacturerId);
					break;
				case "Filename":
					_item.fileName = child.InnerText;
					break;
				case "Description":
					_item.desc = child.InnerText;
					break;
				default:
					break;
				}
			}
			
			downloadedNewPartList.Add(_item);
		}
		
		// Images are loaded before AddNewParts so the buttons are created with their thumbnails.
		yield return ModeManager.Coroutine(DownloadImages());
		imageSelectionScene.AddNewParts(SELECT_PART_EVENT, ref downloadedNewPartList, false, false);
		// Preselects the first item. With an empty list, no selection is made and the info box
		// stays hidden.
		if (downloadedNewPartList.Count > 0) {
			yield return ModeManager.Coroutine(SetSelectedPart(downloadedNewPartList[0].id, downloadedNewPartList[0].isBundle));
		}

		// Also reached after a failed selection; in that case Update hides the overlay as well
		// when it handles the Failed state.
		UIManager.DisplayDownloadingScene(false, false);
	}

	/// <summary>
	/// Asks the server for one id, as a one-element list, using the bundle or the part query. It
	/// then reads the result back from the cache that the shared DownloadInformation fills. The
	/// info box is shown only when the selection scene has a button for that id; otherwise it is
	/// hidden. A failure sets downloadingState to Failed and leaves both selections null.
	/// </summary>
	public IEnumerator SetSelectedPart(int partID, bool bundle = false)
	{
		selectedPartInfo 	= null;
		selectedBundleInfo 	= null;

		downloadingState 	= DownloadingState.XmlData;

		List<int> _partList = new List<int>();
		_partList.Add(partID);
		
		if (bundle) {
			DownloadRequest request = WebUtils.BundleListQuery(_partList);
			yield return ModeManager.Coroutine(BundleInformation.DownloadInformation(request, true));
			if (BundleInformation.DownloadFailed()) {		
				Debug.LogError("[NewPartsMode] Failed to load bundle information from the web");
				downloadingState = DownloadingState.Failed;
				yield break;
			}

			selectedBundleInfo = BundleInformation.GetBundleInformation(partID);
			if (imageSelectionScene.SetSelectedButton(selectedBundleInfo.id)) {
				ShowBundleInfoUI(selectedBundleInfo);
			} else {
				ShowBundleInfoUI(null);
			}
		} else {
			DownloadRequest request = WebUtils.PartListQuery(_partList, true);
			List<PartInformation> downloadedGunModelParts = new List<PartInformation>();	
			yield return ModeManager.Coroutine(PartInformation.DownloadInformation(request, downloadedGunModelParts));
			if (PartInformation.DownloadFailed()) {		
				Debug.LogError("[NewPartsMode] Failed to load part information from the web");
				downloadingState = DownloadingState.Failed;
				yield break;
			}

			selectedPartInfo = PartInformation.GetPartInformation(partID);
			if (imageSelectionScene.SetSelectedButton(selectedPartInfo.id)) {
				ShowPartInfoUI(selectedPartInfo);
			} else {
				ShowPartInfoUI(null);
			}
		}

		// Reset to Idle only on success, so Update shows no message.
		downloadingState = DownloadingState.Idle;
		yield return true;
	}

	/// <summary>
	/// Runs every frame. Model states poll the part models. Failed shows its message once and then
	/// drops back to Idle, so the box does not reopen on every frame.
	/// </summary>
	public override void Update()
	{
		switch (downloadingState)
		{
		case DownloadingState.HeroModelData:
			UpdateModelDownloading(true);
			break;
		case DownloadingState.ModelData:
			UpdateModelDownloading(false);
			break;
		case DownloadingState.Failed:
			Debug.LogWarning("[NewPartsMode] Downloading Failed");
			UIManager.DisplayDownloadingScene(false, false);
			downloadingState = DownloadingState.Idle;
			// The WebUtils flag picks between the two failure texts, and each text has its own
			// close event.
			if(WebUtils._CrackedDevice) {
				UIManager.DisplayMessageScene(downloadingCrackedMessage, "CloseMessageBox", string.Empty);
			} else {
				UIManager.DisplayMessageScene(downloadingFailedMessage, DOWNLOADING_FAILED_EVENT, string.Empty);
			}
			break;
		default:
			break;
		}
	}
	
	/// <summary>
	/// Scans the part models for any that are not loaded yet. The ones marked loadFailed are
	/// gathered into a separate list first, because removing entries from a Dictionary while
	/// enumerating its Values throws. Failed models are removed and destroyed, a message is shown
	/// and the state becomes Failed. If every model is loaded, the overlay is hidden and the state
	/// becomes Finished. If models are still loading and none failed, nothing changes this frame.
	/// </summary>
	private void UpdateModelDownloading(bool _heroModel)
	{
		bool allLoaded = true;
		
		List<GunModelPart> failedLoading = new List<GunModelPart>();
		foreach (GunModelPart part in downloadedParts.Values) 
		{
			if (part.modelLoaded) {
				continue;
			}

			allLoaded = false;

			if (part.loadFailed) {
				failedLoading.Add(part);
			}
		}

		if (failedLoading.Count > 0) {
			foreach (GunModelPart part in failedLoading)
			{
				// Drops the selection when its model failed, so Buy and Info no longer act on a
				// part with no model.
				if (part.partInfo == selectedPartInfo) {
					selectedPartInfo = null;
				}
				
				downloadedParts.Remove(part.partInfo.id);
				part.Destroy();
			}

			string failedEventName = null;
			
			failedEventName = DOWNLOADING_HERO_PART_FAILED_EVENT;
			UIManager.DisplayMessageScene(downloadingPartFailedMessage, failedEventName, string.Empty);
			downloadingState = DownloadingState.Failed;
		} else if (allLoaded) {
			UIManager.DisplayDownloadingScene(false, false);
			downloadingState = DownloadingState.Finished;
		}
	}

	/// <summary>
	/// Returns true for the events it consumes; anything else falls through to the final return
	/// false.
	/// </summary>
	public override bool ProcessEvent(string _event, string _value, string _value2)
	{
		Debug.Log("[NewPartsMode] ProcessEvent( " + _event + " Data:" + _value + " )");

		switch (_event)
		{
		case SELECT_PART_EVENT:
			Debug.Log("[PartSelectMode] SelectPart: " + _value);
			int partID = -1;
			// Only a non-negative id that matches a downloaded item is accepted. The item's
			// isBundle flag decides which query SetSelectedPart runs.
			if (int.TryParse(_value, out partID) && partID >= 0) {
				foreach (NewPartListInfo _part in downloadedNewPartList)
				{
					if (_part.id == partID) {
						ModeManager.Coroutine(SetSelectedPart(partID, _part.isBundle));
					}
				}
			}
			return true;
		case "Buy":
			if (selectedPartInfo != null) {
				// The manufacturer name falls back to an empty string when the part has no
				// manufacturer.
				UIManager.DisplayBuyScene(ref selectedPartInfo.dealers, selectedPartInfo.displayName, selectedPartInfo.manufacturer != null ? selectedPartInfo.manufacturer.name : string.Empty, selectedPartInfo.category.name, selectedPartInfo.msrp.ToString(), selectedPartInfo.isHeroPart);
			} else if (selectedBundleInfo != null) {
				UIManager.DisplayBuyScene(ref selectedBundleInfo.dealers, selectedBundleInfo.displayName, selectedBundleInfo.manufacturer != null ? selectedBundleInfo.manufacturer.name : string.Empty, selectedBundleInfo.category.name, selectedBundleInfo.msrp.ToString(), selectedBundleInfo.isHeroBundle);
			}
			break;
		case "BuyClose":
			UIManager.CloseDealerBuyScene();
			break;
		case "Info":
			if (selectedPartInfo != null) {
				// Opens the part's info mode with its select button hidden, since nothing can be
				// equipped from this list.
				PartInfoMode partInfoMode = (PartInfoMode)ModeManager.CreateMode(ModeType.PartInfo);
				partInfoMode.partInfo = selectedPartInfo;
				partInfoMode.ShowSelectButton = false;
				ModeManager.EnterMode(partInfoMode);
			} else if (selectedBundleInfo != null) {
				// Every bundle part is unhidden before ApplyBundle puts the bundle on the current
				// gun for the bundle info mode.
				foreach (BundlePart bundlePart in selectedBundleInfo.bundleParts)
				{
					bundlePart.part.hidePart = false;
				}
				GunModel.currentGun.ApplyBundle(selectedBundleInfo, null);

				BundleInfoMode bundleInfoMode = (BundleInfoMode)ModeManager.CreateMode(ModeType.BundleInfo);
				bundleInfoMode.selectedBundle = selectedBundleInfo;
				bundleInfoMode.categoryName = selectedBundleInfo.category.name;
				bundleInfoMode.ShowSelectButton = false;
				ModeManager.EnterMode(bundleInfoMode);
			}
			return true;
		case DOWNLOADING_FAILED_EVENT:
			UIManager.CloseMessageScene();
			// A failed list download leaves the mode as soon as its message box is closed.
			ModeManager.ExitCurrentMode(true);
			return true;
		case DOWNLOADING_HERO_PART_FAILED_EVENT:
		case DOWNLOADING_PART_FAILED_EVENT:
			UIManager.CloseMessageScene();
			return true;
		case "LoadPartURL":
			// A vendor page opens only when the manufacturer is valid and has a non-null url.
			if (selectedPartInfo != null && selectedPartInfo.manufacturer != null && selectedPartInfo.manufacturer.valid) {
				string url = selectedPartInfo.manufacturer.url;
				if (url != null) {
					WebUtils.OpenUrl(url, "VendorLogo", true);
				}
			} else if (selectedBundleInfo != null && selectedBundleInfo.manufacturer != null && selectedBundleInfo.manufacturer.valid) {
				string url = selectedBundleInfo.manufacturer.url;
				if (url != null) {
					WebUtils.OpenUrl(url, "VendorLogo", true);
				}
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// A null bundle just hides the box. Otherwise the category's metadata with a non-negative
	/// displayOrder and a non-null value is collected into two parallel lists, names and values,
	/// which numbered elements read by index.
	/// </summary>
	private void ShowBundleInfoUI(BundleInformation _bundleInfo)
	{
		if (_bundleInfo == null) {
			infoScene.hidden = true;
			return;
		}

		List<string> metadataNames = new List<string>();
		List<string> metadataValues = new List<string>();
		foreach (CategoryMetadata _metadata in _bundleInfo.category.relevantMetadata)
		{
			if (_metadata.displayOrder < 0) {
				continue;
			}

			string _metadataValue = _bundleInfo.GetMetadataValue(_metadata.name);
			if (_metadataValue != null) {
				metadataNames.Add(_metadata.displayName);
				metadataValues.Add(_metadataValue);
			}
		}
		
		foreach (SceneElementInformation partInfoElement in infoScene.elements)
		{
			UIElement element = partInfoElement.element;
			switch (element.name)
			{
			case "NewPartsSelect_VendorLogo":
				// An item without a manufacturer shows no logo.
				if (_bundleInfo.manufacturer == null || !_bundleInfo.manufacturer.valid) {
					element.hidden = true;
				} else {
					Texture2D manufacturerLogo = null;
					if (_bundleInfo.manufacturer != null) {
						manufacturerLogo = _bundleInfo.manufacturer.GetLogo();
					}
					if (manufacturerLogo != null) {
						element.SetDynamicLabel(manufacturerLogo, true, true, true);
						element.hidden = false;
					} else {
						element.hidden = true;
					}
				}
				break;
			case "NewPartsSelect_ManufacturerLogoFrame":
				// This reads the selectedBundleInfo field rather than the parameter;
				// SetSelectedPart passes that same object.
				if (selectedBundleInfo != null && selectedBundleInfo.manufacturer != null && selectedBundleInfo.manufacturer.valid) {
					element.hidden = false;
				} else {
					element.hidden = true;
				}
				break;
			}

			// Only elements with dynamic text go on to the name-based text assignment below.
			if (!element.hasText || !element.dynamicText) {
				continue;
			}
			
			string [] elementName = element.name.Split('_');
			if (elementName.Length > 1 && elementName[1].Equals("CategoryName"))
			{
				element.SetDynamicText(_bundleInfo.category.name);
			} else if (elementName.Length > 1 && elementName[1].Equals("PartName")) {
				element.SetDynamicText(_bundleInfo.displayName);
			} else if (elementName.Length > 1 && elementName[1].Equals("Price")) {
				// The format puts a literal dollar sign before the amount, so 12.5 becomes
				// "$12.50". Any price that rounds to "$0.00" is shown as "N/A".
				string bundleMSRP = _bundleInfo.msrp.ToString("$0.00");
				if (bundleMSRP.Equals("$0.00")) {
					bundleMSRP = "N/A";
				}
				element.SetDynamicText(bundleMSRP);
			} else if (elementName.Length > 1 && elementName[1].Equals("Manufacturer")) {
				if (_bundleInfo.manufacturer != null) {
					element.SetDynamicText(_bundleInfo.manufacturer.name);
				}
			} else if (elementName.Length > 1 && elementName[1].Equals("Weight")) {
				// Adds up the cached weights, in ounces, of the bundle's parts and skips parts
				// with no cached information. For example, 40 oz gives Floor(2.5)=2 and 40%16=8,
				// so "2 lbs 8.00 oz". Exactly 16 does not pass the strict > test and shows "16.00
				// oz".
				float totalWeight = 0;
				foreach (BundlePart part in _bundleInfo.bundleParts)
				{
					PartInformation _partInformation = PartInformation.GetPartInformation(part.id);
					if (_partInformation == null) {
						continue;
					}
					totalWeight += _partInformation.weight;
				}
				string _weightString = null;
				if (totalWeight > 16.0f) {
					_weightString = Mathf.Floor(totalWeight/16).ToString("0") + " lbs " + (totalWeight%16).ToString("0.00") + " oz";
				} else {
					_weightString = totalWeight.ToString("0.00") + " oz";
				}
				element.SetDynamicText(_weightString);
			} else {
				// The remaining elements take a 1-based index from the last two characters of
				// their name. For example, "NewPartsSelect_Field03" gives "03", then 3, then index
				// 2, so it shows metadataValues[2].
				int charIndex = element.name.Length;
				string idString = element.name.Substring(charIndex - 2, 2);
				int index = -1;
				if (!int.TryParse(idString, out index) || index < 0) {
					Debug.LogWarning("[PartSelectMode] Unable parse int in element name " + element.name);
					continue;
				}
				index--;
				
				if (element.name.StartsWith("NewPartsSelect_Category")) {
					// Slots past the end of the collected metadata are blanked, so fewer entries
					// than slots leaves the extra ones empty.
					if (index < metadataNames.Count) {
						element.SetDynamicText(metadataNames[index]);
					} else {
						element.SetDynamicText(string.Empty);
					}
				} else if (element.name.StartsWith("NewPartsSelect_Field")) {
					if (index < metadataValues.Count) {
						element.SetDynamicText(metadataValues[index]);
					} else {
						element.SetDynamicText(string.Empty);
					}
				}
			}
		}
		
		infoScene.hidden = false;
	}

	/// <summary>
	/// Mirrors ShowBundleInfoUI, except that the weight comes from the part alone and the logo
	/// frame checks selectedPartInfo.
	/// </summary>
	private void ShowPartInfoUI(PartInformation _partInfo)
	{	
		if (_partInfo == null) {
			infoScene.hidden = true;
			return;
		}

		List<string> metadataNames = new List<string>();
		List<string> metadataValues = new List<string>();
		foreach (CategoryMetadata _metadata in _partInfo.category.relevantMetadata)
		{
			if (_metadata.displayOrder < 0) {
				continue;
			}

			string _metadataValue = _partInfo.GetMetadataValue(_metadata.name);
			if (_metadataValue != null) {
				metadataNames.Add(_metadata.displayName);
				metadataValues.Add(_metadataValue);
			}
		}
		
		foreach (SceneElementInformation partInfoElement in infoScene.elements)
		{
			UIElement element = partInfoElement.element;
			switch (element.name)
			{
			case "NewPartsSelect_VendorLogo":
				if (_partInfo.manufacturer == null || !_partInfo.manufacturer.valid) {
					element.hidden = true;
				} else {
					Texture2D manufacturerLogo = null;
					if (_partInfo.manufacturer != null) {
						manufacturerLogo = _partInfo.manufacturer.GetLogo();
					}
					if (manufacturerLogo != null) {
						element.SetDynamicLabel(manufacturerLogo, true, true, true);
						element.hidden = false;
					} else {
						element.hidden = true;
					}
				}
				break;
			case "NewPartsSelect_ManufacturerLogoFrame":
				// This reads the selectedPartInfo field rather than the parameter; SetSelectedPart
				// passes that same object.
				if (selectedPartInfo != null && selectedPartInfo.manufacturer != null && selectedPartInfo.manufacturer.valid) {
					element.hidden = false;
				} else {
					element.hidden = true;
				}
				break;

			}

			if (!element.hasText || !element.dynamicText) {
				continue;
			}
			
			string [] elementName = element.name.Split('_');
			if (elementName.Length > 1 && elementName[1].Equals("CategoryName"))
			{
				element.SetDynamicText(_partInfo.category.name);
			} else if (elementName.Length > 1 && elementName[1].Equals("PartName")) {
				element.SetDynamicText(_partInfo.displayName);
			} else if (elementName.Length > 1 && elementName[1].Equals("Price")) {
				string partMSRP = _partInfo.msrp.ToString("$0.00");
				if (partMSRP.Equals("$0.00")) {
					partMSRP = "N/A";
				}
				element.SetDynamicText(partMSRP);
			} else if (elementName.Length > 1 && elementName[1].Equals("Manufacturer")) {
				if (_partInfo.manufacturer != null) {
					element.SetDynamicText(_partInfo.manufacturer.name);
				}
			} else if (elementName.Length > 1 && elementName[1].Equals("Weight")) {
				float totalWeight = _partInfo.weight;
				string _weightString = null;
				// The same ounce-to-pounds split as for bundles; for example, 20 oz shows "1 lbs
				// 4.00 oz".
				if (totalWeight > 16.0f) {
					_weightString = Mathf.Floor(totalWeight/16).ToString("0") + " lbs " + (totalWeight%16).ToString("0.00") + " oz";
				} else {
					_weightString = totalWeight.ToString("0.00") + " oz";
				}
				element.SetDynamicText(_weightString);
			} else {
				// Same 1-based suffix rule as for bundles; for example,
				// "NewPartsSelect_Category01" shows metadataNames[0].
				int charIndex = element.name.Length;
				string idString = element.name.Substring(charIndex - 2, 2);
				int index = -1;
				if (!int.TryParse(idString, out index) || index < 0) {
					Debug.LogWarning("[PartSelectMode] Unable parse int in element name " + element.name);
					continue;
				}
				index--;
				
				if (element.name.StartsWith("NewPartsSelect_Category")) {
					if (index < metadataNames.Count) {
						element.SetDynamicText(metadataNames[index]);
					} else {
						element.SetDynamicText(string.Empty);
					}
				} else if (element.name.StartsWith("NewPartsSelect_Field")) {
					if (index < metadataValues.Count) {
						element.SetDynamicText(metadataValues[index]);
					} else {
						element.SetDynamicText(string.Empty);
					}
				}
			}
		}
		
		infoScene.hidden = false;
	}
}
