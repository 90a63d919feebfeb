/*
 * Lets the user browse the parts of one accessory category, preview one on the accessories float
 * area and hand the chosen model to AccessoriesManagerMode through its partInfoPart field. Enter
 * resolves the category from categoryName and loads the UI scenes. It then starts a coroutine that
 * downloads the part list and image data, builds availableParts, starts loading hero-part models
 * and calls FilterAndSortParts. Update polls downloadingState each frame to follow model loading
 * and report failures, while ProcessEvent routes UI events for sorting, filtering, paging,
 * selection, ownership and the exit prompt. Loaded models are cached in downloadedParts by part
 * id; when the mode suspends or exits, every cached model except the selected one is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AccessoriesPartSelectMode : Mode
{
	private const string initialCameraName = "Cam_AccessoriesManager";

	private const string initialSceneName = "PartSelect_Scene";

	private const string infoSceneName = "PartSelectInfoBox_Scene";

	private const string imageSelectionSceneName = "ImageSelection_PanelScene";

	private const string dropDownSceneName = "Sort_DropDown";

	/// <summary>
	/// Event name given to the image selection buttons and the featured overlay; ProcessEvent
	/// parses its value as a part id.
	/// </summary>
	private const string SELECT_PART_EVENT = "SelectPart";

	/// <summary>
	/// ProcessEvent tells which prompt was answered by comparing the confirmation scene's text with
	/// this constant, so the text is also the prompt's key.
	/// </summary>
	private const string backPromptMessage = "USE SELECTED PART?";

	private const string backModularFilterPromptMessage = "Your current handguard does not support\nmodular parts. To use modular parts, please\nselect a modular handguard.";

	private const string backSuppressorFilterPromptMessage = "Your current muzzle device does not support\na quick detach suppressor. To use a QD suppessor,\nplease select a QD muzzle device.";

	private const string downloadingFailedMessage = "FAILED TO DOWNLOAD\nREQUIRED INFORMATION.";

	private const string downloadingPartFailedMessage = "FAILED TO DOWNLOAD PART.";

	/// <summary>
	/// The general failure event makes the mode exit; the two part-failure events below only close
	/// their message.
	/// </summary>
	private const string DOWNLOADING_FAILED_EVENT = "DownloadFailed";

	private const string DOWNLOADING_HERO_PART_FAILED_EVENT = "HeroPartDownloadFailed";

	private const string DOWNLOADING_PART_FAILED_EVENT = "PartDownloadFailed";

	private UIDropDown sortDropDown;

	/// <summary>
	/// Must be set before Enter, which exits at once if Category.GetCategory finds nothing for it;
	/// it is also compared with "Modular" and "QDSuppressor" to choose explanatory messages.
	/// </summary>
	public string categoryName;

	private Category category;

	/// <summary>
	/// Model being previewed; it is also published to AccessoriesManagerMode.partInfoPart and is
	/// spared when cached models are destroyed.
	/// </summary>
	private GunModelPart selectedPart;

	/// <summary>
	/// availableParts holds every part of the category; displayAvailableParts is the filtered and
	/// sorted subset, and currentlyDisplayedParts is the page built from it.
	/// </summary>
	private List<PartInformation> availableParts;

	private List<PartInformation> displayAvailableParts;

	private List<PartInformation> currentlyDisplayedParts;

	/// <summary>
	/// Index into displayAvailableParts of the first regular part on the current page; NextParts
	/// and PrevParts move it by maxItemsPerScreen.
	/// </summary>
	private int currentItemOffset;

	private int maxItemsPerScreen = 50;

	/// <summary>
	/// Part id to model; it holds hero models created after the download and models created on
	/// selection, so reselecting a part reuses its model.
	/// </summary>
	private Dictionary<int, GunModelPart> downloadedParts = new Dictionary<int, GunModelPart>();

	/// <summary>
	/// A part for which any filter's FilterPartInformation returns true is left out of the list;
	/// changes apply on the next FilterAndSortParts.
	/// </summary>
	private List<PartFilter> filters = new List<PartFilter>();

	/// <summary>
	/// Created on Enter and dropped on Exit, so the chosen sort field and direction survive a
	/// Suspend and Resume.
	/// </summary>
	private PartInformationComparer comparer;

	private UIScene infoScene;

	private ImageSelectScene imageSelectionScene;

	private UIButton ownedCheckButton;

	private FilterScene filterScene;

	private UIButton sortAscendingButton;

	private UIButton sortDecendingButton;

	public AccessoriesPartSelectMode()
		: base(ModeType.AccessoriesPartSelect)
	{
		categoryName = null;
	}

	public void ResetFilters()
	{
		filters.Clear();
	}

	public void AddFilter(PartFilter _filter)
	{
		if (_filter != null)
		{
			filters.Add(_filter);
		}
	}

	/// <summary>
	/// The category must resolve before LoadUI, because LoadUI reads its relevantMetadata for the
	/// sort list.
	/// </summary>
	public override void Enter()
	{
		base.Enter();
		Debug.Log("[AccessoriesPartSelectMode] Enter()");
		SetInitialCamera();
		comparer = new PartInformationComparer();
		category = Category.GetCategory(categoryName);
		if (category == null)
		{
			Debug.Log("[AccessoriesPartSelectMode] Failed to load specified category: " + categoryName);
			ModeManager.ExitCurrentMode(true);
			return;
		}
		SplytUtils.SetCategory(transaction, categoryName);
		GunModel.currentGun.GhostAllPartsExceptAccessories();
		LoadUI();
		if (SceneUtils.GetAccessoriesFloatAreaTransform() == null)
		{
			Debug.LogError("[AccessoriesPartSelectMode] - Failed to get accessories float area transform");
			ModeManager.ExitCurrentMode(true);
		}
		// The mode becomes Active while the download coroutine is still running; CanExit refuses
		// to exit until IsDownloading reports false.
		ModeManager.Coroutine(DownloadPartsInformation());
		state = ModeState.Active;
	}

	/// <summary>
	/// The selected model stays in downloadedParts, so the download that runs on Resume skips it
	/// rather than loading it again.
	/// </summary>
	public override void Suspend(ModeType _nextModeType)
	{
		Debug.Log("[AccessoriesPartSelectMode] Suspend()");
		UnloadUI();
		// Ids are gathered first and removed after the loop, because removing entries while
		// enumerating the dictionary's Values would invalidate the enumerator.
		List<int> destroyedIds = new List<int>();
		foreach (GunModelPart part in downloadedParts.Values)
		{
			if (part == selectedPart)
			{
				continue;
			}
			part.Destroy();
			destroyedIds.Add(part.partInfo.id);
		}
		foreach (int id in destroyedIds)
		{
			downloadedParts.Remove(id);
		}
		// The lists are cleared rather than set to null, so the FilterAndSortParts call in Resume
		// runs on empty lists.
		displayAvailableParts.Clear();
		availableParts.Clear();
		state = ModeState.Suspended;
	}

	public override void Resume(ModeType _previousModeType)
	{
		Debug.Log("[AccessoriesPartSelectMode] Resume()");
		SetInitialCamera();
		GunModel.currentGun.GhostAllPartsExceptAccessories();
		LoadUI();
		// The coroutine rebuilds availableParts through LoadSpecifiedCategory and calls
		// FilterAndSortParts again when its downloads finish.
		ModeManager.Coroutine(DownloadPartsInformation());
		FilterAndSortParts();
		state = ModeState.Active;
	}

	/// <summary>
	/// With no selection the mode may leave at once; with a selection it shows the confirmation
	/// prompt and returns false, and the answer arrives later as ConfirmBoxResult.
	/// </summary>
	public override bool CanExit()
	{
		Debug.Log("[AccessoriesPartSelectMode] CanExit()");
		if (IsDownloading())
		{
			return false;
		}
		if (state != ModeState.Active)
		{
			return false;
		}
		if (selectedPart == null)
		{
			return true;
		}
		UIManager.DisplayConfirmationScene(backPromptMessage);
		return false;
	}

	public override void Exit()
	{
		base.Exit();
		Debug.Log("[AccessoriesPartSelectMode] Exit()");
		UIManager.DisplayDownloadingScene(false);
		// Set before the cleanup below; the download coroutine checks for this state and stops
		// instead of filling lists that have been dropped.
		state = ModeState.Exitting;
		GunModel.currentGun.UnghostAllParts();
		GunModel.currentGun.CheckForConflicts();
		foreach (GunModelPart part in downloadedParts.Values)
		{
			if (part != selectedPart)
			{
				part.Destroy();
			}
		}
		category = null;
		selectedPart = null;
		displayAvailableParts = null;
		availableParts = null;
		comparer = null;
		UnloadUI();
		// Saves ownership changes made through OwnedCheckToggled.
		Backpack.SavedOwnedLists();
	}

	public void SetInitialCamera()
	{
		CameraManager.SetTargetFromCameraSettings(initialCameraName);
		CameraManager.StaticMode();
		CameraManager.SnapToTarget();
	}

	protected override void LoadUI()
	{
		Debug.Log("[AccessoriesPartSelectMode] LoadUI()");
		UIScene scene = UIManager.LoadScene(initialSceneName);
		// Conflict toggles are hidden and the title text is set; the sort buttons are kept so
		// SortOrderToggled can switch which one is visible.
		foreach (SceneElementInformation element in scene.elements)
		{
			if (element.element.name.StartsWith("PartSelect_ConflictToggleTitle"))
			{
				element.element.hidden = true;
			}
			if (element.element.name.StartsWith("PartSelect_ConflictToggle"))
			{
				element.element.hidden = true;
			}
			if (element.element.name.StartsWith("PartSelect_Title"))
			{
				element.element.SetDynamicText("ACCESSORIES PART SELECT");
			}
			if (element.element.name.StartsWith("PartSelect_SortAscending"))
			{
				sortAscendingButton = (UIButton)element.element;
			}
			if (element.element.name.StartsWith("PartSelect_SortDescending"))
			{
				sortDecendingButton = (UIButton)element.element;
			}
		}
		infoScene = UIManager.LoadScene(infoSceneName);
		// If the info box scene fails to load, the mode exits before the image selection and
		// drop-down scenes are loaded.
		if (infoScene == null)
		{
			Debug.LogError("[AccessoriesPartSelectMode] Unable to load PartSelectMode's part info box scene - Exiting to previous mode");
			ModeManager.ExitCurrentMode(true);
			return;
		}
		infoScene.hidden = true;
		foreach (SceneElementInformation element in infoScene.elements)
		{
			if (element.element == null || element.element.type != UIElementType.Button)
			{
				continue;
			}
			if (element.element.name.StartsWith("Remove"))
			{
				element.element.hidden = true;
			}
			if (element.element.name.StartsWith("PartSelect_OwnedCheck"))
			{
				ownedCheckButton = (UIButton)element.element;
			}
		}
		imageSelectionScene = (ImageSelectScene)UIManager.LoadScene(imageSelectionSceneName);
		sortDropDown = (UIDropDown)UIManager.LoadScene(dropDownSceneName);
		// The first five entries are fixed; entries taken from metadata are later matched by
		// display name in DropdownSelectionChanged to find the metadata field and data type.
		sortDropDown.AddSelection("Default");
		sortDropDown.AddSelection("MSRP");
		sortDropDown.AddSelection("Weight");
		sortDropDown.AddSelection("Manufacturer");
		sortDropDown.AddSelection("Newly Added");
		foreach (CategoryMetadata metadata in category.relevantMetadata)
		{
			if (metadata.inSortList == 1)
			{
				sortDropDown.AddSelection(metadata.displayName);
			}
		}
	}

	protected override void UnloadUI()
	{
		Debug.Log("[AccessoriesPartSelectMode] UnloadUI()");
		UIManager.ClosePartSelectOverlay();
		UIManager.UnloadScene(initialSceneName);
		UIManager.UnloadScene(infoSceneName);
		UIManager.UnloadScene(imageSelectionSceneName);
		if (sortDropDown)
		{
			sortDropDown.Unload();
		}
		UIManager.UnloadScene(dropDownSceneName);
		sortDropDown = null;
		imageSelectionScene = null;
	}

	/// <summary>
	/// downloadingState goes from XmlData either to Failed, or to HeroModelData and then to
	/// Finished, which is set here or later by UpdateModelDownloading.
	/// </summary>
	public IEnumerator DownloadPartsInformation()
	{
		Debug.Log("[AccessoriesPartSelectMode] DownloadPartsInformation");
		downloadingState = DownloadingState.XmlData;
		UIManager.DisplayDownloadingScene(true);
		DownloadRequest request = WebUtils.PartSelectListQuery(category.id);
		List<PartInformation> downloadedGunModelParts = new List<PartInformation>();
		// Waits for the nested coroutine, which fills downloadedGunModelParts with the parsed
		// list.
		yield return ModeManager.Coroutine(PartInformation.DownloadInformation(request, downloadedGunModelParts));
		if (PartInformation.DownloadFailed())
		{
			Debug.LogError("[AccessoriesPartSelectMode] Failed to load part information from the web");
			downloadingState = DownloadingState.Failed;
		}
		else
		{
			if (downloadedGunModelParts.Count > 0)
			{
				yield return ModeManager.Coroutine(PartInformation.DownloadImageInformation(downloadedGunModelParts));
			}
			// A picker that left meanwhile (part info's SELECT resumes it, then selects) stops here.
			if (state == ModeState.Exitting) yield break;
			if (!LoadSpecifiedCategory())
			{
				Debug.LogError("[AccessoriesPartSelectMode] Unable to load PartSelectMode - Exiting to previous mode");
				ModeManager.ExitCurrentMode(true);
			}
			else
			{
				// From here Update calls UpdateModelDownloading(true) each frame until every hero
				// model has loaded or one has failed.
				downloadingState = DownloadingState.HeroModelData;
				bool hasHeroPart = false;
				foreach (PartInformation availablePart in availableParts)
				{
					// The selected part, kept over a suspend, is not loaded again on resume.
					if (availablePart != null && availablePart.isHeroPart != 0 && !downloadedParts.ContainsKey(availablePart.id))
					{
						hasHeroPart = true;
						string instanceName = availablePart.id + "_" + availablePart.displayName + "_AccessoriesPartSelect";
						GunModelPart modelPart = GunModelPart.CreateInstance(instanceName);
						modelPart.SetPartInfo(availablePart, true);
						downloadedParts.Add(availablePart.id, modelPart);
						// Hero models start hidden; SetSelectedPart shows one when it is chosen.
						modelPart.ShowPart(false);
						modelPart.LoadPrefab();
					}
				}
				// When no hero model was started, no frame polling will finish the download, so
				// the state is set to Finished here.
				if (!hasHeroPart)
				{
					UIManager.DisplayDownloadingScene(false);
					downloadingState = DownloadingState.Finished;
				}
				FilterAndSortParts();
			}
		}
	}

	/// <summary>
	/// Finished, Idle and XmlData need no work each frame; Failed is handled once and then becomes
	/// Idle.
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
			Debug.LogWarning("[AccessoriesPartSelectMode] Downloading Failed");
			UIManager.DisplayDownloadingScene(false);
			downloadingState = DownloadingState.Idle;
			UIManager.DisplayMessageScene(downloadingFailedMessage, DOWNLOADING_FAILED_EVENT, string.Empty);
			break;
		}
	}

	/// <summary>
	/// Scans all cached models, not only the ones started most recently. A model that is neither
	/// loaded nor failed keeps allLoaded false, so the scan repeats on the next frame.
	/// </summary>
	private void UpdateModelDownloading(bool _heroModel)
	{
		bool allLoaded = true;
		List<GunModelPart> failedParts = new List<GunModelPart>();
		foreach (GunModelPart part in downloadedParts.Values)
		{
			if (!part.modelLoaded)
			{
				allLoaded = false;
				if (part.loadFailed)
				{
					failedParts.Add(part);
				}
			}
		}
		if (failedParts.Count > 0)
		{
			foreach (GunModelPart part in failedParts)
			{
				if (part == selectedPart)
				{
					// Clears the selection so nothing keeps pointing at the model destroyed below.
					selectedPart = null;
				}
				downloadedParts.Remove(part.partInfo.id);
				part.Destroy();
			}
			string failedEvent = null;
			if (!_heroModel)
			{
				failedEvent = DOWNLOADING_PART_FAILED_EVENT;
			}
			else
			{
				failedEvent = DOWNLOADING_HERO_PART_FAILED_EVENT;
			}
			UIManager.DisplayMessageScene(downloadingPartFailedMessage, failedEvent, string.Empty);
			// Because the state becomes Failed, the next Update also shows the general failure
			// message, whose event makes the mode exit.
			downloadingState = DownloadingState.Failed;
		}
		else if (allLoaded)
		{
			UIManager.DisplayDownloadingScene(false);
			downloadingState = DownloadingState.Finished;
		}
	}

	/// <summary>
	/// Returns true for handled events. Several cases end with break instead, so they also reach
	/// the final return false.
	/// </summary>
	public override bool ProcessEvent(string _event, string _value, string _value2)
	{
		Debug.Log("[AccessoriesPartSelectMode] ProcessEvent( " + _event + " Data:" + _value + " )");
		switch (_event)
		{
		case "SortOrderToggled":
			if (sortDropDown)
			{
				string selection = sortDropDown.GetValue();
				// Under "Default" the direction is not flipped, but the list is still rebuilt
				// below.
				if (selection != "Default")
				{
					comparer.descendingOrder = !comparer.descendingOrder;
					if (comparer.descendingOrder)
					{
						sortDecendingButton.hidden = false;
						sortAscendingButton.hidden = true;
					}
					else
					{
						sortDecendingButton.hidden = true;
						sortAscendingButton.hidden = false;
					}
				}
			}
			FilterAndSortParts();
			return true;
		case "ConfirmBoxResult":
		{
			// The text is read before the scene is closed, because it is the only way this branch
			// knows which prompt was answered.
			string confirmationSceneText = UIManager.GetConfirmationSceneText();
			UIManager.CloseConfirmationScene();
			switch (confirmationSceneText)
			{
			case backPromptMessage:
				switch (_value)
				{
				case "Yes":
					// A part whose "MountGroup" metadata is "Yes" is moved under a new MountGroup
					// object, placed at the part's old parent with a reset transform; a ScopeGroup
					// on that object points to the part and the part points back.
					if (selectedPart && selectedPart.partInfo.GetMetadataValue("MountGroup") == "Yes")
					{
						GameObject mountGroup = new GameObject("MountGroup");
						SceneUtils.ParentAndResetTransform(mountGroup.transform, selectedPart.transform.parent);
						selectedPart.transform.parent = mountGroup.transform;
						ScopeGroup scopeGroup = mountGroup.AddComponent<ScopeGroup>();
						scopeGroup.scope = selectedPart;
						selectedPart.scopeGroup = scopeGroup;
					}
					AccessoriesManagerMode.partInfoPart = selectedPart;
					SplytUtils.AttachSelectedPart(transaction, selectedPart.partInfo);
					ModeManager.ExitCurrentMode(true);
					break;
				case "No":
					if (selectedPart != null)
					{
						UnityEngine.Object.Destroy(selectedPart.gameObject);
					}
					SplytUtils.DiscardSelectedPart(transaction, selectedPart.partInfo);
					AccessoriesManagerMode.partInfoPart = null;
					ModeManager.ExitCurrentMode(true);
					break;
				}
				break;
			}
			return true;
		}
		case "OwnedCheckToggled":
			if (ownedCheckButton == null || selectedPart == null || selectedPart.partInfo == null)
			{
				return true;
			}
			Backpack backpack = UserInformation.backpack;
			if (backpack == null)
			{
				return true;
			}
			// The button text "X" marks the part as owned, so any other text means this toggle
			// marks it as owned.
			bool workAsOwned = !ownedCheckButton.text.Equals("X");
			if (workAsOwned)
			{
				backpack.AddOwnedPart(selectedPart.partInfo);
				ownedCheckButton.SetDynamicText("X");
			}
			else
			{
				backpack.RemoveOwnedPart(selectedPart.partInfo);
				ownedCheckButton.SetDynamicText(string.Empty);
			}
			if (imageSelectionScene != null)
			{
				imageSelectionScene.SetSelectedButtonOwnedIcon(selectedPart.partInfo.id.ToString(), workAsOwned);
			}
			return true;
		case DOWNLOADING_FAILED_EVENT:
			UIManager.CloseMessageScene();
			ModeManager.ExitCurrentMode(true);
			return true;
		case DOWNLOADING_HERO_PART_FAILED_EVENT:
		case DOWNLOADING_PART_FAILED_EVENT:
			UIManager.CloseMessageScene();
			return true;
		case "LoadPartURL":
			if (selectedPart != null && selectedPart.partInfo != null && selectedPart.partInfo.manufacturer != null && selectedPart.partInfo.manufacturer.valid)
			{
				string url = selectedPart.partInfo.manufacturer.url;
				if (url != null)
				{
					WebUtils.OpenUrl(url, "VendorLogo", true);
				}
			}
			return true;
		case "CloseSelectBox":
			UIManager.CloseMessageScene();
			return true;
		case "DisplayMessageScene":
			UIManager.CloseMessageScene();
			ModeManager.ExitCurrentMode(true);
			break;
		case "InfoMode":
			if (selectedPart == null)
			{
				return true;
			}
			// Opens part info for the selected part; the comment in DownloadPartsInformation
			// covers the return path through this mode.
			PartInfoMode partInfoMode = (PartInfoMode)ModeManager.CreateMode(ModeType.PartInfo);
			partInfoMode.partInfo = selectedPart.partInfo;
			ModeManager.EnterMode(partInfoMode);
			return true;
		case "Buy":
			if (selectedPart != null)
			{
				UIManager.DisplayBuyScene(ref selectedPart.partInfo.dealers, selectedPart.partInfo.displayName, selectedPart.partInfo.manufacturer.name, selectedPart.partInfo.category.name, selectedPart.partInfo.msrp.ToString(), selectedPart.partInfo.isHeroPart);
			}
			break;
		case "BuyClose":
			UIManager.CloseDealerBuyScene();
			break;
		case "ExitFilterMode":
			filterScene.Unload();
			filterScene = null;
			// Removes both filter scenes, then rebuilds the list with the filters that
			// ApplyFilters stored.
			UIManager.UnloadScene("Filter_Scene");
			UIManager.UnloadScene("Filter_PanelScene");
			UIManager.HideScene(imageSelectionSceneName);
			UIManager.HideScene(initialSceneName);
			FilterAndSortParts();
			break;
		case "DropdownSelectionChanged":
			// While the filter scene is open, drop-downs belong to it and the sort drop-down is
			// left alone.
			if (filterScene != null)
			{
				filterScene.ProcessEvent(_event, _value, _value2);
			}
			else if (sortDropDown != null)
			{
				string selection = sortDropDown.GetValue();
				if (selection == "Default")
				{
					comparer.Reset();
				}
				else
				{
					string dataType = string.Empty;
					string field = selection;
					// A selection that matches a metadata display name sorts on that metadata's
					// name and data type; fixed entries such as "MSRP" are passed through as the
					// field name with an empty data type. If several entries match, the last one
					// wins.
					foreach (CategoryMetadata metadata in category.relevantMetadata)
					{
						if (metadata.displayName.Equals(selection))
						{
							dataType = metadata.dataType;
							field = metadata.name;
						}
					}
					// Turns off the comparer's grouping of hero, vendor-complete and conflicting
					// parts, so the list follows the chosen field only.
					comparer.compareHeroParts = false;
					comparer.sortVendorCompleteParts = false;
					comparer.sortConflicts = false;
					comparer.SetComparisonField(field, comparer.descendingOrder, dataType);
				}
				FilterAndSortParts();
			}
			return true;
		case "ApplyFilters":
		{
			// Replaces the stored filters with the filter scene's list; the part list is not
			// rebuilt until ExitFilterMode.
			ResetFilters();
			List<PartFilter> filterList = filterScene.getFilters();
			foreach (PartFilter filter in filterList)
			{
				foreach (string filterValue in filter.filterValues)
				{
					Debug.Log("[PartSelectMode] adding filterField: " + filter.filterField + " value: " + filterValue);
				}
				AddFilter(filter);
			}
			return true;
		}
		case "Expand":
			if (filterScene != null)
			{
				filterScene.ProcessEvent(_event, _value, _value2);
			}
			return true;
		case "EnterFilterMode":
			UIManager.LoadScene("Filter_Scene");
			filterScene = (FilterScene)UIManager.LoadScene("Filter_PanelScene");
			// The filter scene is built from all available parts, not only the ones shown,
			// together with the current filters.
			filterScene.CreateFromParts(availableParts, filters);
			UIManager.ClosePartSelectOverlay();
			return true;
		case "Select":
			if (filterScene != null)
			{
				filterScene.ProcessEvent(_event, _value, _value2);
			}
			else
			{
				// Confirms the choice without the prompt. With no selection, partInfoPart becomes
				// null and the mode still exits.
				if (selectedPart && selectedPart.partInfo.GetMetadataValue("MountGroup") == "Yes")
				{
					GameObject mountGroup = new GameObject("MountGroup");
					SceneUtils.ParentAndResetTransform(mountGroup.transform, selectedPart.transform.parent);
					selectedPart.transform.parent = mountGroup.transform;
					ScopeGroup scopeGroup = mountGroup.AddComponent<ScopeGroup>();
					scopeGroup.scope = selectedPart;
					selectedPart.scopeGroup = scopeGroup;
				}
				AccessoriesManagerMode.partInfoPart = selectedPart;
				if (selectedPart != null)
				{
					SplytUtils.AttachSelectedPart(transaction, selectedPart.partInfo);
				}
				ModeManager.ExitCurrentMode(true);
			}
			return true;
		case "NextParts":
			Debug.Log("[PartSelectMode] Go To Next List Items: " + _value);
			// Moving past the end is handled in FilterAndSortParts, which resets the offset to 0.
			// With 60 parts, offset 50 becomes 100, which is at least 60, so the list wraps to the
			// first page.
			currentItemOffset += maxItemsPerScreen;
			FilterAndSortParts();
			break;
		case "PrevParts":
			Debug.Log("[PartSelectMode] Go To Prev List Items: " + _value);
			currentItemOffset -= maxItemsPerScreen;
			if (currentItemOffset < 0)
			{
				currentItemOffset = 0;
			}
			FilterAndSortParts();
			break;
		case "ReticlePopUp":
			ModeManager.Coroutine(UIManager.DisplayFullImageScene(selectedPart.partInfo.reticleImageFilename));
			return true;
		case "ReticleClose":
			UIManager.CloseFullImageScene();
			return true;
		case SELECT_PART_EVENT:
		{
			Debug.Log("[PartSelectMode] SelectPart: " + _value);
			int partId = -1;
			// Values that do not parse or are negative are ignored; the grid highlight is set only
			// if the selection took effect.
			if (int.TryParse(_value, out partId) && partId >= 0)
			{
				SetSelectedPart(PartInformation.GetPartInformation(partId));
				if (selectedPart != null)
				{
					imageSelectionScene.SetSelectedButton(partId);
				}
			}
			return true;
		}
		}
		return false;
	}

	/// <summary>
	/// Fails when there is no current gun, when the category is a bundle, or when no part list
	/// exists. "QDSuppressor" is the exception: it gets an empty list and the explanatory message.
	/// On success the display lists and the page offset are reset.
	/// </summary>
	private bool LoadSpecifiedCategory()
	{
		if (GunModel.currentGun == null)
		{
			Debug.LogError("[AccessoriesPartSelectMode] Current gun model is null");
			return false;
		}
		if (category.isBundle)
		{
			Debug.LogError("[AccessoriesPartSelectMode] " + categoryName + " category is a bundle category - exiting");
			return false;
		}
		availableParts = PartInformation.CreatePartInformationList(category, true);
		if (availableParts == null)
		{
			Debug.LogError("[AccessoriesPartSelectMode] EnterMode() - Could not find any available parts for " + categoryName + " category " + category.id);
			if (categoryName == "QDSuppressor")
			{
				UIManager.DisplayMessageScene(backSuppressorFilterPromptMessage, "DisplayMessageScene", null);
				availableParts = new List<PartInformation>();
			}
			else
			{
				return false;
			}
		}
		GunModel.currentGun.MoveToNormalPosition(true);
		Debug.Log("[AccessoriesPartSelectMode] GhostAllPartsExcept " + category.name);
		displayAvailableParts = new List<PartInformation>();
		currentlyDisplayedParts = new List<PartInformation>();
		currentItemOffset = 0;
		return true;
	}

	/// <summary>
	/// Any filter that is present, as long as at least one part is available, or a non-default
	/// comparer clears defaultOrder; the featured overlay appears only in default order.
	/// </summary>
	private void FilterAndSortParts()
	{
		displayAvailableParts.Clear();
		currentlyDisplayedParts.Clear();
		bool defaultOrder = true;
		foreach (PartInformation availablePart in availableParts)
		{
			bool showPart = true;
			if (filters != null)
			{
				foreach (PartFilter filter in filters)
				{
					defaultOrder = false;
					if (filter.FilterPartInformation(availablePart))
					{
						showPart = false;
						break;
					}
				}
			}
			// In this free mode, parts without a valid manufacturer are never listed.
			if (UIManager.GUNSTRUCTION_FREE && !availablePart.manufacturer.valid)
			{
				showPart = false;
			}
			if (showPart)
			{
				displayAvailableParts.Add(availablePart);
			}
		}
		if (comparer != null)
		{
			displayAvailableParts.Sort(comparer);
			if (!comparer.defaultSort)
			{
				defaultOrder = false;
			}
		}
		bool moreItemsAvailable = false;
		int currentIndex = 0;
		int extraParts = 0;
		if (currentItemOffset >= displayAvailableParts.Count)
		{
			currentItemOffset = 0;
		}
		// Featured-plus, hero and currently selected parts are added on every page and counted in
		// extraParts, so they do not use up the page size. With 3 such parts, 120 others and offset 50,
		// the page holds those 3 plus others 50 to 99, 53 entries in total.
		foreach (PartInformation displayAvailablePart in displayAvailableParts)
		{
			if (displayAvailablePart.isFeaturedPlus)
			{
				currentlyDisplayedParts.Add(displayAvailablePart);
				extraParts++;
			}
			else if (displayAvailablePart.isHeroPart > 0)
			{
				currentlyDisplayedParts.Add(displayAvailablePart);
				extraParts++;
			}
			else if (selectedPart != null && selectedPart.partInfo == displayAvailablePart)
			{
				currentlyDisplayedParts.Add(displayAvailablePart);
				extraParts++;
			}
			else if (currentIndex >= currentItemOffset && currentlyDisplayedParts.Count - extraParts < maxItemsPerScreen)
			{
				currentlyDisplayedParts.Add(displayAvailablePart);
			}
			currentIndex++;
			// moreItemsAvailable becomes true once the page holds maxItemsPerScreen regular parts
			// and entries remain after the current index.
			if (currentlyDisplayedParts.Count - extraParts >= maxItemsPerScreen && currentIndex < displayAvailableParts.Count)
			{
				moreItemsAvailable = true;
			}
		}
		bool showingPreviousList = currentItemOffset != 0;
		imageSelectionScene.AddParts(SELECT_PART_EVENT, currentlyDisplayedParts, moreItemsAvailable, showingPreviousList);
		if (selectedPart != null)
		{
			// SetSelectedButton reports whether the selected part has a button on this page; the
			// info box is shown only when it does.
			if (imageSelectionScene.SetSelectedButton(selectedPart.partInfo.id))
			{
				ShowPartInfoUI(selectedPart);
			}
			else
			{
				ShowPartInfoUI(null);
			}
		}
		else
		{
			ShowPartInfoUI(null);
		}
		if (defaultOrder && currentlyDisplayedParts.Count > 0)
		{
			PartInformation partInformation = currentlyDisplayedParts[0];
			if (partInformation.isFeaturedPlus)
			{
				UIManager.DisplayPartSelectOverlay(partInformation.image, new UIEvent(SELECT_PART_EVENT, partInformation.id.ToString()));
			}
		}
		else
		{
			UIManager.ClosePartSelectOverlay();
		}
		// An empty result of listed parts for these two categories means the gun cannot take such
		// parts, so a message explains why; its event leaves the mode. Lists that Suspend cleared,
		// before the download on Resume fills them again, show no message.
		if (displayAvailableParts.Count <= 0 && availableParts.Count > 0)
		{
			if (categoryName == "Modular")
			{
				UIManager.DisplayMessageScene(backModularFilterPromptMessage, "DisplayMessageScene", null);
			}
			if (categoryName == "QDSuppressor")
			{
				UIManager.DisplayMessageScene(backSuppressorFilterPromptMessage, "DisplayMessageScene", null);
			}
		}
	}

	/// <summary>
	/// Hidden for no model, a scratch part or a model that is not shown. The owned check reads
	/// selectedPart, not _modelPart.
	/// </summary>
	private void ShowPartInfoUI(GunModelPart _modelPart)
	{
		if (_modelPart == null || _modelPart.isScratchPart || !_modelPart.shown)
		{
			infoScene.hidden = true;
			return;
		}
		if (ownedCheckButton != null)
		{
			if (selectedPart == null || selectedPart.partInfo == null)
			{
				ownedCheckButton.hidden = true;
			}
			else
			{
				Backpack backpack = UserInformation.backpack;
				if (backpack != null)
				{
					if (backpack.OwnsPart(selectedPart.partInfo))
					{
						ownedCheckButton.SetDynamicText("X");
					}
					else
					{
						ownedCheckButton.SetDynamicText(string.Empty);
					}
				}
			}
		}
		// displayNames holds metadata display names and fieldValues the matching values; they are
		// filled together so index i pairs them.
		List<string> displayNames = new List<string>();
		List<string> fieldValues = new List<string>();
		foreach (CategoryMetadata metadata in category.relevantMetadata)
		{
			if (metadata.displayOrder < 0)
			{
				continue;
			}
			string metadataValue = _modelPart.partInfo.GetMetadataValue(metadata.name);
			if (metadataValue != null)
			{
				displayNames.Add(metadata.displayName);
				fieldValues.Add(metadataValue);
			}
		}
		foreach (SceneElementInformation element in infoScene.elements)
		{
			UIElement uiElement = element.element;
			if (uiElement == ownedCheckButton)
			{
				continue;
			}
			// Elements handled by this switch still go on to the text checks below.
			switch (uiElement.name)
			{
			case "PartSelect_ManufacturerLogoFrame":
				uiElement.hidden = !_modelPart.partInfo.manufacturer.valid;
				break;
			case "PartSelect_VendorLogo":
			{
				if (!_modelPart.partInfo.manufacturer.valid)
				{
					uiElement.hidden = true;
					break;
				}
				Texture2D vendorLogo = null;
				if (_modelPart.partInfo.manufacturer != null)
				{
					vendorLogo = _modelPart.partInfo.manufacturer.GetLogo();
				}
				if (vendorLogo != null)
				{
					uiElement.SetDynamicLabel(vendorLogo);
					uiElement.hidden = false;
				}
				else
				{
					uiElement.hidden = true;
				}
				break;
			}
			case "PartSelect_ReticleBackdrop":
				uiElement.hidden = true;
				if (_modelPart.partInfo.reticleImage != null)
				{
					uiElement.hidden = false;
				}
				break;
			case "PartSelect_Reticle":
				uiElement.hidden = true;
				if (_modelPart.partInfo.reticleImage != null)
				{
					UILabel reticleLabel = (UILabel)uiElement;
					reticleLabel.SetDynamicLabel(_modelPart.partInfo.reticleImage);
					uiElement.hidden = false;
				}
				break;
			}
			if (!uiElement.hasText || !uiElement.dynamicText)
			{
				continue;
			}
			// "PartSelect_CategoryName" must be checked before the numbered "PartSelect_Category"
			// slots, because it also starts with that prefix.
			if (uiElement.name.StartsWith("PartSelect_CategoryName"))
			{
				uiElement.SetDynamicText(categoryName);
				continue;
			}
			if (uiElement.name.StartsWith("PartSelect_PartName"))
			{
				uiElement.SetDynamicText(_modelPart.partInfo.displayName);
				continue;
			}
			if (uiElement.name.StartsWith("PartSelect_Price"))
			{
				// The "$" is a literal in the custom format: 129.5 gives "$129.50", and 0 gives
				// "$0.00", which becomes "N/A".
				string priceText = _modelPart.partInfo.msrp.ToString("$0.00");
				if (priceText.Equals("$0.00"))
				{
					priceText = "N/A";
				}
				uiElement.SetDynamicText(priceText);
				continue;
			}
			if (uiElement.name.StartsWith("PartSelect_Manufacturer"))
			{
				if (_modelPart.partInfo.manufacturer != null)
				{
					uiElement.SetDynamicText(_modelPart.partInfo.manufacturer.name);
				}
				continue;
			}
			if (uiElement.name.StartsWith("PartSelect_Weight"))
			{
				float weight = _modelPart.partInfo.weight;
				string weightText = null;
				// The weight is in ounces. 40 gives "2 lbs 8.00 oz"; exactly 16 is not above 16
				// and gives "16.00 oz".
				if (weight > 16f)
				{
					weightText = Mathf.Floor(weight / 16f).ToString("0") + " lbs " + (weight % 16f).ToString("0.00") + " oz";
				}
				else
				{
					weightText = weight.ToString("0.00") + " oz";
				}
				uiElement.SetDynamicText(weightText);
				continue;
			}
			// The remaining labels are numbered by their last two characters, starting at 1.
			// "PartSelect_Field03" shows fieldValues[2]; slots beyond the part's metadata are blanked.
			int length = uiElement.name.Length;
			string slotText = uiElement.name.Substring(length - 2, 2);
			int index = -1;
			// A name ending in text such as "xx" fails to parse and is skipped with a warning.
			if (!int.TryParse(slotText, out index) || index < 0)
			{
				Debug.LogWarning("[AccessoriesPartSelectMode] Unable parse int in element name " + uiElement.name);
				continue;
			}
			index--;
			if (uiElement.name.StartsWith("PartSelect_Category"))
			{
				if (index < displayNames.Count)
				{
					uiElement.SetDynamicText(displayNames[index]);
				}
				else
				{
					uiElement.SetDynamicText(string.Empty);
				}
			}
			else if (uiElement.name.StartsWith("PartSelect_Field"))
			{
				if (index < fieldValues.Count)
				{
					uiElement.SetDynamicText(fieldValues[index]);
				}
				else
				{
					uiElement.SetDynamicText(string.Empty);
				}
			}
		}
		infoScene.hidden = false;
	}

	/// <summary>
	/// Ignores null and the part already selected. A cached model is shown; otherwise a new one is
	/// created, loaded and watched by Update in the ModelData state.
	/// </summary>
	public void SetSelectedPart(PartInformation _partInfo)
	{
		if (_partInfo == null)
		{
			return;
		}
		if (selectedPart != null && _partInfo == selectedPart.partInfo)
		{
			return;
		}
		SplytUtils.SetSelectedPart(transaction, _partInfo);
		GunModelPart gunModelPart = null;
		if (downloadedParts.ContainsKey(_partInfo.id))
		{
			gunModelPart = downloadedParts[_partInfo.id];
			gunModelPart.ShowPart(true);
		}
		else
		{
			// Named only by display name, unlike the hero instances, which also carry the id.
			gunModelPart = GunModelPart.CreateInstance(_partInfo.displayName);
			gunModelPart.SetPartInfo(_partInfo, true);
			downloadedParts.Add(_partInfo.id, gunModelPart);
			gunModelPart.LoadPrefab();
			UIManager.DisplayDownloadingScene(true, true);
			downloadingState = DownloadingState.ModelData;
		}
		if (gunModelPart == null)
		{
			Debug.LogError("[AccessoriesPartSelectMode] Failed to create/get newly selected part");
			return;
		}
		if (selectedPart != null)
		{
			// Hides the previous model, which stays in the cache for reuse.
			selectedPart.ShowPart(false);
		}
		selectedPart = gunModelPart;
		AccessoriesManagerMode.partInfoPart = selectedPart;
		SceneUtils.ParentAndResetTransform(selectedPart.transform, SceneUtils.GetAccessoriesFloatAreaTransform());
		// The spawn point is looked up by the part's category name and sets the world position and
		// rotation after parenting.
		Transform accesorySpawnPoint = SceneUtils.GetAccesorySpawnPoint(selectedPart.partInfo.category.name);
		selectedPart.transform.position = accesorySpawnPoint.position;
		selectedPart.transform.rotation = accesorySpawnPoint.rotation;
		ShowPartInfoUI(selectedPart);
		// A part with "SelectPrompt" metadata shows that text in a message that the
		// "CloseSelectBox" event closes.
		string metadataValue = _partInfo.GetMetadataValue("SelectPrompt");
		if (metadataValue != null)
		{
			UIManager.DisplayMessageScene(metadataValue, "CloseSelectBox", string.Empty);
		}
	}
}
