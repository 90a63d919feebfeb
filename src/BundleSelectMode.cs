/*
 * Lets the user pick a bundle of parts for one category of the current gun, previewing each choice
 * on a working copy while the untouched original is kept hidden. Enter ghosts and hides the
 * original, makes a copy the current gun, loads the UI and starts a coroutine. The coroutine
 * downloads the category's bundle list, part data and images, then BundlesLoaded builds
 * availableBundles, and FilterAndSortBundles fills the image list from it through the filters and
 * the comparer. Selecting a bundle rebuilds the copy from the original with that bundle applied,
 * and Update polls downloadingState to see the model finish loading or fail. Leaving either keeps
 * the copy and destroys the original (AttachSelectedPart) or destroys the copy and restores the
 * original (RemoveSelectedPart).
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// categoryName must be set before Enter, because Enter looks the category up by that name and
/// exits the mode at once when no category is found.
/// </summary>
public class BundleSelectMode : Mode
{
	private const string initialSceneName = "PartSelect_Scene";
	private const string infoSceneName = "PartSelectInfoBox_Scene";
	private const string imageSelectionSceneName = "ImageSelection_PanelScene";
	private const string dropDownSceneName = "Sort_DropDown";
	/// <summary>
	/// Also serves as the key for the confirmation answer: ConfirmBoxResult reads the confirmation
	/// scene's text back and compares it with this constant, so both the prompt and its handling
	/// follow this one string.
	/// </summary>
	private const string backPromptMessage = "ACCEPT CHANGES?";
	
	private const string downloadingFailedMessage = "FAILED TO DOWNLOAD\nREQUIRED INFORMATION.";
	private const string downloadingCrackedMessage = "ERROR CODE: 0x01CE4FF (FAILED TO DOWNLOAD).";
	private const string noBundlesMessage = "NO SUPPORTED BUNDLES\nIN THIS CALIBER.";
	
	/// <summary>
	/// The camera settings key is this prefix, the gun type and the category joined by underscores,
	/// e.g. gun type "AR" and category "Optics" give "Cam_PART_AR_Optics".
	/// </summary>
	private const string BUNDLESELECT_CAMERA_PREPEND = "Cam_PART";
	
	private UIDropDown sortDropDown;
	private UIScene infoScene;
	private ImageSelectScene imageSelectionScene;
	
	public string categoryName = null;
	
	private Category category = null;
	
	/// <summary>
	/// Set on every SELECT_BUNDLE event, even when the id fails to parse, and never reset in this
	/// class; once true, CanExit asks for confirmation instead of exiting quietly.
	/// </summary>
	private bool isChanged = false;
	
	/// <summary>
	/// Holds the gun's name from before Enter renames the original to "originalGun"; attaching and
	/// removing both give this name back to whichever gun is kept.
	/// </summary>
	private string originalName = string.Empty;
	private GunModel originalGun = null;
	/// <summary>
	/// The full bundle list for the category; null until the first BundlesLoaded, and emptied by
	/// Suspend and Exit.
	/// </summary>
	private List<BundleInformation> availableBundles = null;

	/// <summary>
	/// The filtered and sorted subset shown in the image selection scene, rebuilt from scratch by
	/// each FilterAndSortBundles call.
	/// </summary>
	private List<BundleInformation> displayBundles = new List<BundleInformation>();
	private List<BundleInformation> loadingBundles = null;
	
	private BundleInformationComparer comparer = null;
	
	private BundleInformation selectedBundle = null;
	
	/// <summary>
	/// A bundle is left out of the display as soon as any one of these filters' FilterBundle
	/// returns true for it.
	/// </summary>
	private List<BundleFilter> filters = new List<BundleFilter>();
	private FilterScene filterScene = null;
	
	private UIButton sortAscendingButton = null;
	private UIButton sortDecendingButton = null;
	
	private const string DOWNLOADING_FAILED_EVENT = "DownloadFailed";
	private const string SELECT_BUNDLE = "SelectBundle";
	
	public BundleSelectMode() : base(ModeType.BundleSelect)
	{
		categoryName = null;
	}
	
	public void ResetFilters()
	{
		// Used together with AddFilter by the ApplyFilters event to replace the whole filter set;
		// AddFilter skips null filters.
		filters.Clear();
	}
	
	public void AddFilter(BundleFilter _filter)
	{
		if(_filter != null)
			filters.Add(_filter);
	}
	
	public override void Enter()
	{
		base.Enter();
		
		Debug.Log("[BundleSelectMode] Enter()");
		
		category = Category.GetCategory(categoryName);
		if(category == null)
		{
			Debug.LogError("[BundleSelectMode] Category was not set before entering bundle select mode");
			ModeManager.ExitCurrentMode(true);
			return;
		}
		SplytUtils.SetCategory(transaction, categoryName);
		
		CameraManager.SetTargetFromCameraSettings(BUNDLESELECT_CAMERA_PREPEND + "_" + SceneManager.GunType + "_" + categoryName);
		CameraManager.TransitionToTarget(null, CustomCameraMode.Static, false);
		
		// The original is renamed, ghosted and hidden but kept, because SetSelectedBundle and
		// RemoveSelectedPart both need it as the clean source for every new copy.
		originalName = GunModel.currentGun.name;
		originalGun = GunModel.currentGun;
		originalGun.name = "originalGun";
		originalGun.GhostAllParts();
		
		GunModel.currentGun = originalGun.CreateCopy();
		originalGun.Show(false);

		comparer = new BundleInformationComparer();
		
		LoadUI();

		// The download runs on its own while state turns Active at once; CanExit still refuses to
		// leave while downloadingState is XmlData.
		ModeManager.Coroutine(DownloadBundleInformation());
		
		state = ModeState.Active;
	}
	
	public override void Suspend(ModeType _nextModeType)
	{
		Debug.Log("[BundleSelectMode] Suspend()");
		
		// Only the lists are emptied; selectedBundle, filters and comparer are kept so that Resume
		// can restore the selection and the sort order.
		if(displayBundles != null)
			displayBundles.Clear();
	
		if(availableBundles != null)
			availableBundles.Clear();
		
		UnloadUI();
		
		state = ModeState.Suspended;
	}
	
	public override void Resume(ModeType _previousModeType)
	{
		Debug.Log("[BundleSelectMode] Resume()");
		
		CameraManager.SetTargetFromCameraSettings(BUNDLESELECT_CAMERA_PREPEND + "_" + SceneManager.GunType + "_" + categoryName);
		CameraManager.TransitionToTarget(null, CustomCameraMode.Static, false);
		
		LoadUI();
		
		// The download is repeated on resume, so the FilterAndSortBundles call below runs over the
		// list Suspend emptied and shows nothing until BundlesLoaded rebuilds it.
		ModeManager.Coroutine(DownloadBundleInformation());
		
		FilterAndSortBundles();
		
		state = ModeState.Active;
	}
	
	public override void Exit()
	{
		base.Exit();
		
		Debug.Log("[BundleSelectMode] Exit()");
		
		// The download may still be running at exit, so its overlay is taken down here.
		UIManager.DisplayDownloadingScene(false, false);
	
		// The download coroutine checks for this state after its last stage and stops without
		// touching the UI.
		state = ModeState.Exitting;
		
		if(displayBundles != null)
			displayBundles.Clear();
		displayBundles = null;
		
		if(availableBundles != null)
			availableBundles.Clear();
		
		comparer = null;
		
		UnloadUI();
	}
	
	/// <summary>
	/// Refuses to leave until the mode is Active, no list or model download is running and the
	/// current gun is loaded; unchanged picks restore the original and allow exit, otherwise the
	/// prompt is shown, and its answer later exits through ConfirmBoxResult.
	/// </summary>
	public override bool CanExit()
	{
		Debug.Log("[BundleSelectMode] CanExit()");
		
		//if mode is still active then it can't exit
		if(state != ModeState.Active)
			return false;
		
		//if files are still being downloaded it can't exit
		switch(downloadingState)
		{
			// XmlData lasts for the whole list download, ModelData from SetSelectedBundle until
			// Update sees the model loaded or failed.
			case DownloadingState.XmlData:
			case DownloadingState.ModelData:
			{
				return false;
			}
		}
		
		//if any of the objects are still loading it can't exit
		if(GunModel.currentGun != null && GunModel.currentGun.IsLoaded() == false)
		{
			return false;
		}
		
		//if there is no change just remove the selected part and return true
		if(isChanged == false)
		{
			RemoveSelectedPart();
			return true;
		}
		
		UIManager.DisplayConfirmationScene(backPromptMessage, null);
		return false;
	}
	
	protected override void LoadUI()
	{
		// In this scene the conflict toggle is hidden, the title is set, and both sort buttons are
		// captured for SortOrderToggled to swap.
		UIScene initialScene = UIManager.LoadScene(initialSceneName, false, false);

		imageSelectionScene = (ImageSelectScene) UIManager.LoadScene(imageSelectionSceneName, false, false);
		
		foreach (SceneElementInformation sceneElement in initialScene.elements)
		{
			switch (sceneElement.element.name)
			{
				case "PartSelect_ConflictToggleTitle":
				case "PartSelect_ConflictToggle":
				{
					sceneElement.element.hidden = true;
					break;
				}
				case "PartSelect_Title":
				{
					sceneElement.element.SetDynamicText("BUNDLE PART SELECT");
					break;
				}
				case "PartSelect_SortAscending":
				{
					sortAscendingButton = (UIButton) sceneElement.element;
					break;
				}
				case "PartSelect_SortDescending":
				{
					sortDecendingButton = (UIButton) sceneElement.element;
					break;
				}
			}
		}

		// The info box stays hidden until a bundle is selected, and its owned and remove elements
		// are hidden for the whole mode.
		infoScene = UIManager.LoadScene(infoSceneName, false, false);
		infoScene.hidden = true;
		
		foreach (SceneElementInformation sceneElement in infoScene.elements)
		{
			string name = sceneElement.element.name;
			
			//hide all the owned stuff
			if( name.StartsWith("PartSelect_OwnedCheck") ||
				name.StartsWith("PartSelect_OwnedTitle") ||
				name.StartsWith("Remove") ||
				name.StartsWith("Remove_iPhone5"))
			{
				sceneElement.element.hidden = true;
			}

		}
		
		sortDropDown = (UIDropDown) UIManager.LoadScene(dropDownSceneName, false, false);
		
		// Five fixed sort entries come first, then each category metadata field marked inSortList
		// == 1, listed by display name; DropdownSelectionChanged maps that name back to the field.
		sortDropDown.AddSelection("Default", false);
		sortDropDown.AddSelection("MSRP", false);
		sortDropDown.AddSelection("Weight", false);
		sortDropDown.AddSelection("Manufacturer", false);
		sortDropDown.AddSelection("Newly Added", false);

		foreach(CategoryMetadata metadata in category.relevantMetadata)
		{
			if(metadata.inSortList == 1)
			{
				sortDropDown.AddSelection(metadata.displayName, false);
			}
		}
	}
	
	protected override void UnloadUI()
	{
		UIManager.ClosePartSelectOverlay();
		
		UIManager.UnloadScene(initialSceneName);

		UIManager.UnloadScene(infoSceneName);
		UIManager.UnloadScene(imageSelectionSceneName);

		if(sortDropDown)
			sortDropDown.Unload();
		UIManager.UnloadScene(dropDownSceneName);
			
		sortDropDown = null;
		imageSelectionScene = null;
	}
	
	/// <summary>
	/// Returns true for events it handles; "Buy" and "BuyClose" act but then fall through to return
	/// false, as do unknown events and "Select" while the model is loading.
	/// </summary>
	public override bool ProcessEvent(string _event, string _value, string _value2)
	{
		Debug.Log("[BundleSelectMode] ProcessEvent( " + _event + " Data:" + _value + " )");
		
		switch(_event)
		{
			case "Buy":
			{
				if(selectedBundle != null)
				{
					// The dealers list of the bundle is passed by ref, so the buy scene can
					// replace the list held on the bundle itself.
					UIManager.DisplayBuyScene(ref selectedBundle.dealers, selectedBundle.displayName, selectedBundle.manufacturer.name, selectedBundle.category.name, selectedBundle.msrp.ToString(), selectedBundle.isHeroBundle);
				}
				break;
			}
			
			case "BuyClose":
			{
				UIManager.CloseDealerBuyScene();
				break;
			}
			
			case DOWNLOADING_FAILED_EVENT:
			{
				UIManager.CloseMessageScene();
				ModeManager.ExitCurrentMode(true);
				return true;
			}
			
			case SELECT_BUNDLE:
			{
				isChanged = true;
				
				int bundleID = 0;
				
				// The value is the bundle id as text, as sent by the image buttons and by the
				// featured overlay's UIEvent built from firstBundle.id.
				if(int.TryParse(_value, out bundleID))
				{
					BundleInformation bundleInfo = BundleInformation.GetBundleInformation(bundleID);
					SetSelectedBundle(bundleInfo);
				}
				return true;
			}
			
			case "InfoMode":
			{
				if(selectedBundle == null)
					return true;
				
				// The info mode gets the current selection and category; when this mode resumes,
				// Resume reloads the UI and downloads the list again.
				BundleInfoMode infoMode = (BundleInfoMode) ModeManager.CreateMode(ModeType.BundleInfo);
				infoMode.selectedBundle = selectedBundle;
				infoMode.categoryName = categoryName;
				ModeManager.EnterMode(infoMode);
				return true;
			}
			
			case "EnterFilterMode":
			{
				//also show filter scene
				UIManager.LoadScene("Filter_Scene", false, false);
				filterScene = (FilterScene) UIManager.LoadScene("Filter_PanelScene", false, false);
				// The filter panel is built from the full available list and the filters currently
				// in force.
				filterScene.CreateFromBundles(availableBundles, filters);
				
				UIManager.ClosePartSelectOverlay();
				
				return true;
			}
			
			case "ExitFilterMode":
			{
				// Closing the filter panel clears filterScene, so dropdown and select events go
				// back to sorting and attaching, and the list is refiltered with the filters
				// applied meanwhile.
				filterScene.Unload();
				filterScene = null;
				
				UIManager.UnloadScene("Filter_Scene");
				UIManager.UnloadScene("Filter_PanelScene");
				
				UIManager.HideScene(imageSelectionSceneName, false);
				UIManager.HideScene(initialSceneName, false);

				FilterAndSortBundles();
				
				return true;
			}
			
			case "DropdownSelectionChanged":
			{
				// The same dropdown event serves both the filter panel and the sort dropdown; the
				// open filter panel takes priority.
				if(filterScene != null)
				{
					filterScene.ProcessEvent(_event, _value, _value2);
				}
				else if(sortDropDown != null)
				{
					string selection = sortDropDown.GetValue();

					if(selection == "Default")
					{
						// "Default" resets the comparer instead of setting a field.
						comparer.Reset();
					}
					else
					{
						string fieldType = string.Empty;
						string fieldValue = selection;

						// Only metadata entries whose display name matches change the field and
						// type, the last match winning; fixed entries such as "MSRP" match none,
						// so SetComparisonField gets "MSRP" with an empty type.
						foreach(CategoryMetadata metadata in category.relevantMetadata)
						{
							if(metadata.displayName.Equals(selection))
							{
								fieldType = metadata.dataType;
								fieldValue = metadata.name;
							}	
						}

						// Hero and vendor-complete grouping are turned off before every field
						// sort, keeping the current ascending or descending order.
						comparer.compareHeroParts	 				  = false;
						comparer.sortVendorCompleteParts			  = false;
						comparer.SetComparisonField(fieldValue, comparer.descendingOrder, fieldType);
					}
					
					FilterAndSortBundles();
				}

				return true;
			}

			case "SortOrderToggled":
			{
				if(sortDropDown != null)
				{
					string selection = sortDropDown.GetValue();

					// On "Default" the order is not flipped and only the re-sort runs; otherwise
					// the visible button always matches the new order.
					if(selection != "Default")
					{
						comparer.descendingOrder = !comparer.descendingOrder;
						
						if(comparer.descendingOrder)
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

				FilterAndSortBundles();
				
				return true;
			}

			
			case "ApplyFilters":
			{
				// Only replaces the filter list; the display is refreshed when ExitFilterMode runs
				// FilterAndSortBundles.
				ResetFilters();
				
				List<BundleFilter> filters = filterScene.getBundleFilters();
				foreach(BundleFilter filter in filters)
				{
					Debug.Log("[PartSelectMode] adding filterField: " + filter.filterField + " value: " + filter.filterValue);
					AddFilter(filter);
				}
				
				return true;
			}
			
			case "Expand":
			{
				if(filterScene != null)
				{
					filterScene.ProcessEvent(_event, _value, _value2);
				}
				return true;
			}
			
			case "Select":
			{
				//in filter mode
				if(filterScene != null)
				{
					filterScene.ProcessEvent(_event, _value, _value2);
				}
				//not in filter mode
				else
				{
					// Returning false here keeps the mode open until the bundle model finishes
					// loading.
					if(GunModel.currentGun.IsLoaded() == false)
					{
						return false;
					}
	
					AttachSelectedPart();
					
					ModeManager.ExitCurrentMode(true);
				}

				return true;
			}
			
			case "Remove":
			{
				RemoveSelectedPart();
				return true;
			}
			
			case "CloseSelectBox":
			{
				UIManager.CloseMessageScene();
				return true;
			}
			
			case "ConfirmBoxResult":
			{
				// The title is read before the scene is closed, and only backPromptMessage is
				// acted on; any other confirmation is just closed.
				string confirmationTitle = UIManager.GetConfirmationSceneText();
				
				UIManager.CloseConfirmationScene();
				
				switch(confirmationTitle)
				{
					//the user selected whether or not they wanted to exit out of the changes they made
					case backPromptMessage:
					{
						switch(_value)
						{
							//the user answered Yes so attach the selected part
							case "Yes":
							{
								AttachSelectedPart();
								ModeManager.ExitCurrentMode(true);
								break;
							}
							
							//the user answered no so remove the selected part
							case "No":
							{
								RemoveSelectedPart();
								ModeManager.ExitCurrentMode(true);
								break;
							}
						}
						break;	
					}
				}
				
				return true;
			}
			
			case "CloseMessageBox":
			{
				// Download failure messages shown by Update close through this event, which
				// discards the selection and leaves the mode.
				UIManager.CloseMessageScene();
				
				RemoveSelectedPart();
				ModeManager.ExitCurrentMode(true);
				
				return true;
			}
			
			case "LoadPartURL":
			{
				if(selectedBundle != null && 
				   selectedBundle.manufacturer != null && 
				   selectedBundle.manufacturer.valid)
				{
					string url = selectedBundle.manufacturer.url;
					if(url != null)
					{
						WebUtils.OpenUrl(url, "VendorLogo", true);
					}
				}
				
				return true;
			}
		}
		
		return false;
	}
	
	
	
	/// <summary>
	/// Each of the three stages, list, part data and images, sets Failed and stops on error; Update
	/// then hides the downloading overlay and shows the failure message on its next pass.
	/// </summary>
	public IEnumerator DownloadBundleInformation()
	{
		Debug.Log("[BundleSelectMode] DownloadBundleInformation");
		
		downloadingState = DownloadingState.XmlData;
		
		UIManager.DisplayDownloadingScene(true, false);
		
		DownloadRequest request = WebUtils.BundleSelectListQuery(category.id);
		
		yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());
		
		if(!string.IsNullOrEmpty(request.error))
		{
			Debug.LogError("[BundleSelectMode] Failed to load bundle information from the web " + request.error);
			downloadingState = DownloadingState.Failed;
			yield break;
		}
		
		List<BundleInformation> loadedBundles = BundleInformation.LoadBundlesFromXml(request.www.text);
		
		// An empty bundle list is treated the same as a download error.
		if(loadedBundles == null || loadedBundles.Count <= 0)
		{
			Debug.LogError("[BundleSelectMode] Failed to load bundle information from:\n" + request.www.text);
			downloadingState = DownloadingState.Failed;
			yield break;
		}
		
		yield return ModeManager.Coroutine(BundleInformation.DownloadPartInformation(loadedBundles, true));
		
		if (BundleInformation.DownloadFailed ())
		{
			Debug.LogError ("[BundleSelectMode] Failed to load associated bundle information");
			downloadingState = DownloadingState.Failed;
			yield break;
		}
		
		yield return ModeManager.Coroutine(BundleInformation.DownloadImageInformation(loadedBundles));
		
		// A picker that left meanwhile (bundle info's SELECT resumes it, then selects) stops here.
		if(state == ModeState.Exitting) yield break;
		
		UIManager.DisplayDownloadingScene(false, false);
		
		// Finished lets CanExit pass the download check.
		downloadingState = DownloadingState.Finished;
		
		BundlesLoaded ();
	}

	/// <summary>
	/// When the category yields no bundle list, the message's DOWNLOADING_FAILED_EVENT closes it
	/// and exits, and the working copy is unghosted before that.
	/// </summary>
	private void BundlesLoaded()
	{
		availableBundles = BundleInformation.CreateBundleInformationList(category, true);

		if(availableBundles == null)
		{
			UIManager.DisplayMessageScene(noBundlesMessage, DOWNLOADING_FAILED_EVENT, string.Empty);
			
			GunModel.currentGun.UnghostAllParts();
		}
		else
		{
			FilterAndSortBundles();
		}
	}
	
	/// <summary>
	/// doNotFilter turns false only if there is at least one filter and at least one bundle; the
	/// featured overlay shows only in the unfiltered case, e.g. with no filters and a first sorted
	/// bundle marked isFeaturedPlus its image is shown and tapping it sends SELECT_BUNDLE with its
	/// id.
	/// </summary>
	private void FilterAndSortBundles()
	{
		displayBundles.Clear();
		
		bool doNotFilter = true;
		
		foreach(BundleInformation bundle in availableBundles)
		{
			bool addPart = true;

			if(filters != null)
			{
				foreach(BundleFilter filter in filters)
				{
					doNotFilter = false;
					
					if(filter.FilterBundle(bundle))
					{
						addPart = false;
						break;
					}
				}
			}

			if(addPart == true)
			{
				displayBundles.Add(bundle);
			}
		}
		
		// comparer is null after Exit, in which case the filtered list keeps its original order.
		if(comparer != null)
			displayBundles.Sort(comparer);
		
		imageSelectionScene.AddBundles(SELECT_BUNDLE, displayBundles, false, false);
		
		// The current selection is marked again after every rebuild; if filters removed it, the
		// info box is hidden instead.
		if(selectedBundle != null)
		{
			if(imageSelectionScene.SetSelectedButton(selectedBundle.id) == false)
			{
				ShowBundleInfoUI(null);
			}
			else
			{
				ShowBundleInfoUI(selectedBundle);
			}
		}
		
		if(doNotFilter && displayBundles.Count > 0)
		{
			BundleInformation firstBundle = displayBundles[0];

			if(firstBundle.isFeaturedPlus)
			{
				UIManager.DisplayPartSelectOverlay(firstBundle.image, new UIEvent(SELECT_BUNDLE, firstBundle.id.ToString()), false);
			}
		}
		else
		{
			UIManager.ClosePartSelectOverlay();
		}
	}

	/// <summary>
	/// Collects display name and value pairs from category metadata with displayOrder of zero or
	/// more and a non-null value, in metadata order, then fills the numbered category and field
	/// elements from those pairs by position.
	/// </summary>
	private void ShowBundleInfoUI(BundleInformation _bundleInfo)
	{
		if(_bundleInfo == null)
		{
			infoScene.hidden = true;
			return;
		}

		List<string> displayNames = new List<string>();
		List<string> fieldValues = new List<string>();
		foreach(CategoryMetadata metadata in category.relevantMetadata)
		{
			if(metadata.displayOrder < 0)
				continue;

			string data = _bundleInfo.GetMetadataValue(metadata.name);
			if(data != null)
			{
				displayNames.Add(metadata.displayName);
				fieldValues.Add(data);
			}
		}

		foreach (SceneElementInformation sceneElement in infoScene.elements)
		{
			UIElement element = sceneElement.element;

			if(element.name.StartsWith("PartSelect_OwnedCheck"))
			{
				continue;
			}

			switch(element.name)
			{
			case "PartSelect_ManufacturerLogoFrame":
			{
				// The logo frame and the logo both hide when the manufacturer is not valid; the
				// logo also hides if no texture is returned.
				element.hidden = !_bundleInfo.manufacturer.valid;
				break;
			}
			case "PartSelect_VendorLogo":
			{
				if(!_bundleInfo.manufacturer.valid)
				{
					element.hidden = true;
					break;
				}
				Texture2D vendorlogo = null;
				if(_bundleInfo.manufacturer != null)
				{
					vendorlogo = _bundleInfo.manufacturer.GetLogo();
				}
				
				if(vendorlogo != null)
				{
					element.SetDynamicLabel(vendorlogo);
					element.hidden = false;
				}
				else
				{
					element.hidden = true;
				}
				break;
			}
			case "PartSelect_ReticleBackdrop":
			{
				element.hidden = true;
				break;
			}
			case "PartSelect_Reticle":
			{
				element.hidden = true;
				break;
			}
			}
			
			if(element.hasText && element.dynamicText)
			{
				if(element.name.Equals("PartSelect_CategoryName"))
				{
					element.SetDynamicText(categoryName);
				}
				else if(element.name.Equals("PartSelect_PartName"))
				{
					element.SetDynamicText(_bundleInfo.displayName);
				}
				else if(element.name.Equals("PartSelect_Price"))
				{
					element.SetDynamicText(_bundleInfo.msrp.ToString("$0.00"));
				}
				else if(element.name.Equals("PartSelect_Manufacturer"))
				{
					if(_bundleInfo.manufacturer != null)
					{
						element.SetDynamicText(_bundleInfo.manufacturer.name);
					}
				}
				else if(element.name.Equals("PartSelect_Weight"))
				{
					float bundleWeight = 0f;
					foreach(BundlePart bundlePart in selectedBundle.bundleParts)
					{
						PartInformation partInformation = PartInformation.GetPartInformation(bundlePart.id);
						if(partInformation != null)
						{
							bundleWeight += partInformation.weight;
						}
					}
					string weightString = null;
					// Weights are summed in ounces: 40 oz gives Floor(40/16)=2 and 40%16=8, shown
					// as "2 lbs 8.00 oz"; exactly 16 oz stays "16.00 oz" because the test is
					// strictly greater.
					if(bundleWeight > 16f)
					{
						weightString = Mathf.Floor(bundleWeight/16).ToString("0") + " lbs " + (bundleWeight%16).ToString("0.00") + " oz";
					}
					else
					{
						weightString = (bundleWeight).ToString("0.00") + " oz";
					}
					element.SetDynamicText(weightString);
				}
				else
				{
					// The last two characters give a 1-based slot, e.g. "PartSelect_Field03"
					// yields 3, index 2, the third value; slots beyond the collected pairs get
					// empty text.
					int textLength = element.name.Length;
					string indexString = element.name.Substring(textLength-2, 2);
					
					//to ensure that this element belongs to the category the order number must be extracted
					int indexNumber = -1;
					
					//only try to set the name and value if parse worked
					if(int.TryParse(indexString, out indexNumber) == false || indexNumber < 0)
					{
						Debug.LogWarning("[BundleSelectMode] Unable parse int in element name " + element.name);
					}
					else
					{
						//0-based index arrays
						indexNumber--;
						
						if(element.name.StartsWith("PartSelect_Category"))
						{
							if (indexNumber < displayNames.Count)
							{
								element.SetDynamicText(displayNames[indexNumber]);
							}
							else
							{
								element.SetDynamicText(string.Empty);
							}
						}
						else if(element.name.StartsWith("PartSelect_Field"))
						{
							if (indexNumber < fieldValues.Count)
							{
								element.SetDynamicText(fieldValues[indexNumber]);
							}
							else
							{
								element.SetDynamicText(string.Empty);
							}
						}
					}
				}
			}
		}

		infoScene.hidden = false;
	}
	
	/// <summary>
	/// Passed to ApplyBundle, and hides the downloading overlay that SetSelectedBundle showed.
	/// </summary>
	public void ApplyBundleCallback()
	{
		UIManager.DisplayDownloadingScene(false, false);
		return;
	}
	
	/// <summary>
	/// The previous working copy is destroyed and a fresh copy of the original gets the bundle, so
	/// selections never stack; ModelData then makes Update watch the load and CanExit wait for it.
	/// </summary>
	public void SetSelectedBundle(BundleInformation bundleInfo)
	{
		UIManager.DisplayDownloadingScene(true, false);
		
		SplytUtils.SetSelectedBundle(transaction, bundleInfo);

		Object.Destroy(GunModel.currentGun.gameObject);
		GunModel.currentGun = originalGun.CreateCopy();
		originalGun.Show(false);

		GunModel.currentGun.ApplyBundle(bundleInfo, ApplyBundleCallback);
		
		selectedBundle = bundleInfo;
		imageSelectionScene.SetSelectedButton(selectedBundle.id);
		
		// A bundle's "SelectPrompt" metadata, when present, is shown in a message box that
		// "CloseSelectBox" simply closes.
		string promptText = bundleInfo.GetMetadataValue("SelectPrompt");
		if(promptText != null)
			UIManager.DisplayMessageScene(promptText, "CloseSelectBox", string.Empty);
		
		GunModel.currentGun.CalculateTotalMSRP();
		
		ShowBundleInfoUI(selectedBundle);
		
		GunModel.currentGun.CheckForConflicts();
		
		downloadingState = DownloadingState.ModelData;
	}
	
	/// <summary>
	/// Destroys the working copy and makes the original current again with its name restored and
	/// parts unghosted; CanExit also calls it when nothing was changed.
	/// </summary>
	public void RemoveSelectedPart()
	{
		if(GunModel.currentGun != null)
		{
			Object.Destroy(GunModel.currentGun.gameObject);
		}
		
		GunModel.currentGun = originalGun;
		GunModel.currentGun.name = originalName;
		GunModel.currentGun.UnghostAllParts();
		
		SplytUtils.DiscardSelectedBundle(transaction, selectedBundle);
	}
	
	/// <summary>
	/// Keeps the working copy as the current gun and destroys the original, giving the copy the
	/// saved name.
	/// </summary>
	public void AttachSelectedPart()
	{
		if(originalGun != null)
		{
			Object.Destroy(originalGun.gameObject);
		}
		
		GunModel.currentGun.name = originalName;
		GunModel.currentGun.UnghostAllParts();
		
		SplytUtils.AttachSelectedBundle(transaction, selectedBundle);
	}
	
	/// <summary>
	/// Polls only two states: ModelData waits for the gun to load or fail, Failed reports the
	/// download error; both then go to Idle so each message is shown once.
	/// </summary>
	public override void Update()
	{
		switch(downloadingState)
		{
			case DownloadingState.ModelData:
			{
				if(GunModel.currentGun == null){
					break;
				}
				
				if(GunModel.currentGun.IsLoaded() == true)
				{
					downloadingState = DownloadingState.Idle;
				}
				else if(GunModel.currentGun.loadFailed == true)
				{
					Debug.LogWarning("[AccessoriesPartSelectMode] Downloading bundle failed");
					downloadingState = DownloadingState.Idle;
					
					// Both failure messages close through "CloseMessageBox", which discards the
					// selection and exits.
					if(WebUtils._CrackedDevice)
					{
						UIManager.DisplayMessageScene(downloadingCrackedMessage, "CloseMessageBox", string.Empty);
					}
					else
					{
						UIManager.DisplayMessageScene(downloadingFailedMessage, "CloseMessageBox", string.Empty);
					}
				}
				break;
			}
			
			case DownloadingState.Failed:
			{
				Debug.LogWarning("[AccessoriesPartSelectMode] Downloading Failed");
				
				UIManager.DisplayDownloadingScene(false, false);
				
				downloadingState = DownloadingState.Idle;
				
				if(WebUtils._CrackedDevice)
				{
					UIManager.DisplayMessageScene(downloadingCrackedMessage, "CloseMessageBox", string.Empty);
				}
				else
				{
					UIManager.DisplayMessageScene(downloadingFailedMessage, "CloseMessageBox", string.Empty);
				}
				break;
			}
		}
	}
}
