/*
 * Shows a detail view for one part. On entering or resuming, it hides the current gun, snaps the
 * camera to a fixed setting, loads two UI scenes and fills their labels, dealer buttons and
 * reticle from partInfo. It then starts a coroutine that loads a separate model of the part under
 * a scene node, which Update rotates with a mouse drag and scales with the scroll wheel within
 * limits. Exit, which Suspend also runs, destroys that model, shows the gun again, unloads the
 * scenes and puts the dealer buttons back to the textures and press event captured during LoadUI.
 * partInfo must be assigned before Enter, since every load step reads it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Splyt;

public class PartInfoMode : Mode {
	
	private const string initialCameraName = "Cam_PART_Info";
	private const string initialSceneName = "PartInfo_Scene";
	public bool ShowSelectButton = true;
	private const string partDescriptionScrollName = "PartInfo_Description_PanelScene";
	private const string GearLocker_URL = "http://www.ar15.com/gear-locker/gearLockerItem.html?i=";
	/// <summary>
	/// Assigned from outside before Enter; LoadUI, LoadModel and ProcessEvent all read it, and none
	/// of them check it for null.
	/// </summary>
	public 		PartInformation	  partInfo;
	private 	GunModelPart	  selectedPart;
	private 	Transform		  partInfoNodeTransform; 
	/// <summary>
	/// Despite the name, Update uses this as the uniform scale of the part node, clamped to
	/// minDistance..maxDistance. Enter and Resume do not reset it, so the zoom level carries over
	/// to the next part shown.
	/// </summary>
	public 		float		 	  ObjectDistance 	= 1.0f;
	/// <summary>
	/// Multiplier on the raw scroll wheel delta: a wheel delta of 0.001 adds 0.1 to ObjectDistance
	/// before clamping.
	/// </summary>
	public		float		 	  scaleDistance 	= 100.0f;
	public		float		 	  minDistance		= 0.24f;
	public		float		 	  maxDistance		= 1.8f;
	/// <summary>
	/// Rotation per unit of mouse movement while dragging; holding Shift drops it to 1 for finer
	/// turning.
	/// </summary>
	public		float			  scaleAngle		= 5.0f;
	private		UIScene			  partInfoScene;
	private		UIScene			  partDescriptionScrollScene;

    // Reticle related
    private UILabel reticleImage;
    /// <summary>
    /// Kept so LoadModel can reveal the reticle once a late download finishes; UnloadUI nulls both,
    /// which stops that reveal after the UI is gone.
    /// </summary>
    private UIButton reticleButton;

    // Dealer Links
    List<UIButton> DealerButtons = new List<UIButton>();
    /// <summary>
    /// Captured from the first Dealer01 button in LoadUI so UnloadUI can restore every dealer
    /// button to this look and press event; UnloadUI nulls them, so each LoadUI captures them
    /// afresh.
    /// </summary>
    Texture2D DealerButton_Default_Nrml;
    Texture2D DealerButton_Default_Hover;
    Texture2D DealerButton_Default_Pressed;
    UIEvent DealerButton_Default_Event;

	public PartInfoMode() : base(ModeType.PartInfo) {}

    // Called when mode is explicitly entered
	public override void Enter() {
		base.Enter();
		Debug.Log("[PartInfoMode] Enter()");
        SplytUtils.PartInfo(transaction, partInfo);
		GunModel.currentGun.Show(false);
        GunModel.currentGun.CalculateTotalMSRP();
        SetInitialCamera();		
		
		LoadUI();
		ModeManager.Coroutine(LoadModel());
		
		state = ModeState.Active;
		
		// Touch input is set up on Enter and Resume, and restored on Exit, which Suspend runs.
		InputManager.SetupTouch(1, 0);
	}

    // Called when another mode places itself on top of this mode. This mode is 
    // "suspended", but not exited
	public override void Suspend(ModeType _nextModeType) {
		Debug.Log("[PartInfoMode] Suspend()");
		state = ModeState.Suspended;
		Exit();
	}
	
    // Called when the mode that had been on top of this mode is exited. This
    // mode is returned to "the top", and is still active
	public override void Resume(ModeType _previousModeType) {
		Debug.Log("[PartInfoMode] Resume()");
		GunModel.currentGun.Show(false);
        GunModel.currentGun.CalculateTotalMSRP();
		SetInitialCamera();		
		
		LoadUI();
		ModeManager.Coroutine(LoadModel());
		
		state = ModeState.Active;
		InputManager.SetupTouch(1, 0);
	}
	
	public override bool CanExit() {
		Debug.Log("[PartInfoMode] CanExit()");
		return (state == ModeState.Active);
	}
	
    // Called when this mode is explicitly exitted
	public override void Exit() {
		base.Exit();
		Debug.Log("[PartInfoMode] Exit()");
		state = ModeState.Exitting;
		selectedPart.Destroy();
		GunModel.currentGun.Show(true);
		UnloadUI();
		InputManager.SetupTouch(0, 1);
	}
	
	public void SetInitialCamera() {
		CameraManager.SetTargetFromCameraSettings(initialCameraName);
		CameraManager.SnapToTarget(false);
		CameraManager.StaticMode();
	}
	
	/// <summary>
	/// Builds parallel title and value lists from the category metadata for the numbered slots,
	/// fills the description scroll scene, then walks the main scene's elements to set texts,
	/// visibility and buttons, and finally assigns one dealer to each collected dealer button.
	/// </summary>
	protected override void LoadUI() {
		partInfoScene = UIManager.LoadScene(initialSceneName);
		partDescriptionScrollScene = UIManager.LoadScene(partDescriptionScrollName);
		
		List<string> titles = new List<string>();
		List<string> values = new List<string>();
		foreach (CategoryMetadata metadata in partInfo.category.relevantMetadata) {
			// A negative displayOrder hides the entry, and so does a null value below. The lists
			// follow the order of relevantMetadata; displayOrder is not used to sort them.
			if (metadata.displayOrder < 0) continue;
			string val = partInfo.GetMetadataValue(metadata.name);
			if (val != null) {
				titles.Add(metadata.displayName);
				values.Add(val);
			}
		}

		// Set the description
		foreach (SceneElementInformation info in partDescriptionScrollScene.elements) {
			UIElement element = info.element;
			if (element.hasText && element.dynamicText) {
				if (element.name.Equals("Description")){
				
					element.SetDynamicText(partInfo.GetMetadataValue("Description"));
					UILabel desc = (UILabel)element;
					desc.RecalculateHeight();
					
				}
			}
		}
		
		// Set the scroll view bounding box described by the dimensions of this
		// menu item as well as for scroll view controls
		((UIScrollViewScene)partDescriptionScrollScene).CalculateViewBoundingBox();

		foreach (SceneElementInformation info in partInfoScene.elements) {
			UIElement element = info.element;
			if (element.name.StartsWith("PartInfo_Dealer01")) {

				// The null checks mean only the first matching Dealer01 element supplies the
				// defaults during one load.
				if (DealerButton_Default_Nrml == null) { DealerButton_Default_Nrml = ((UIButton)element).GetDynamicLabel(true, false, false); }
				if (DealerButton_Default_Hover == null) { DealerButton_Default_Hover = ((UIButton)element).GetDynamicLabel(false, true, false); }
				if (DealerButton_Default_Pressed == null) { DealerButton_Default_Pressed = ((UIButton)element).GetDynamicLabel(false, false, true); }
				if (DealerButton_Default_Event == null) { DealerButton_Default_Event = ((UIButton)element).pressEvents[0]; }
				DealerButtons.Add((UIButton)element);
			}
			else if (element.name.StartsWith("PartInfo_Dealer02")) { DealerButtons.Add((UIButton)element); }
			else if (element.name.StartsWith("PartInfo_Dealer03")) { DealerButtons.Add((UIButton)element); }
			else if (element.name.StartsWith("PartInfo_Dealer04")) { DealerButtons.Add((UIButton)element); }
			else if (element.name.StartsWith("PartInfo_Dealer05")) { DealerButtons.Add((UIButton)element); }
			else if (element.name.StartsWith("PartInfo_Dealer06")) { DealerButtons.Add((UIButton)element); }
				
			// These price and select elements appear only when ShowSelectButton is true, so the
			// same view can be shown without them.
			if (element.name.StartsWith("PriceTally") || element.name.StartsWith("PriceTally_TIP") || element.name.StartsWith("BackPack") || element.name.StartsWith("PartInfo_Select")) {
				if (ShowSelectButton) element.hidden = false;
				else element.hidden = true;
			}
			
			bool isDynLabel = element.hasText && element.dynamicText;
			// The exact names below cover the fixed slots 01 to 04; any other PartInfo_ label
			// falls to the default case and is filled from the metadata lists.
			switch (element.name) {
				case "PartInfo_ReviewNumber": // Do Nothing
					break;
				case "PartInfo_ManufacturerLogoFrame":
					// A part without a manufacturer, or with an invalid one, shows no logo.
					if (partInfo.manufacturer == null || !partInfo.manufacturer.valid) {
						element.hidden = true;
					}
					break;
				case "PartInfo_ManufacturerLogo":
					if (partInfo.manufacturer == null || !partInfo.manufacturer.valid) {
						element.hidden = true;
					}
					else {
						Texture2D logo = null;
						if(partInfo.manufacturer != null) {
							logo = partInfo.manufacturer.GetLogo();
						}
						if (logo != null) {
							element.SetDynamicLabel(logo, true, true, true);
							element.hidden = false;
						}
						else {
							element.hidden = true;
						}
						break;
					}
					break;
			 	case "PartInfo_Category01":
					if (isDynLabel) {
						element.SetDynamicText(partInfo.category.name);
					}
					break;
				case "PartInfo_Field01":
					if (isDynLabel) {
						element.SetDynamicText(partInfo.displayName);
					}
					break;
				case "PartInfo_Category02":
					if (isDynLabel) {
						element.SetDynamicText("MSRP");
					}
					break;
				case "PartInfo_Field02":
					if (isDynLabel) {
						// An msrp of 12.5 shows as "$12.50"; a zero price formats as "$0.00" and
						// is replaced with N/A.
						string msrpString = partInfo.msrp.ToString("$0.00");
						if (msrpString.Equals("$0.00")) { msrpString = "N/A"; }
						
						element.SetDynamicText(msrpString);
					}
					break;
			 	case "PartInfo_Category03":
					if (isDynLabel) {
						element.SetDynamicText("Manufacturer");
					}
					break;
				case "PartInfo_Field03":
					if (isDynLabel && partInfo.manufacturer != null) {
						element.SetDynamicText(partInfo.manufacturer.name);
					}
					break;
		 		case "PartInfo_Category04":
					if (isDynLabel) {
						element.SetDynamicText("Weight");
					}
					break;
				case "PartInfo_Field04":
					if (isDynLabel) {
						float oz = partInfo.weight;
						string weight = null;
						// Weight is stored in ounces. 40 oz shows as "2 lbs 8.00 oz". Exactly 16 oz
						// stays as "16.00 oz".
						if (oz > 16.0f) {
							weight = Mathf.Floor(oz/16).ToString("0") + " lbs " + (oz%16).ToString("0.00") + " oz";
						}
						else {
							weight = oz.ToString("0.00") + " oz";
						}
						element.SetDynamicText(weight);
					}
					break;
			 	case "ARF_FORUMS": 
	 				element.hidden = false;

					UIButton ARFButton = (UIButton)element;
					
					ARFButton.pressEvents.Clear();
					// Whatever press events the scene defined are replaced with a single LaunchURL
					// event whose value is GearLocker_URL followed by the part's gearLockerID.
					ARFButton.pressEvents.Add(new UIEvent("LaunchURL", GearLocker_URL + partInfo.gearLockerID.ToString()));
					break;
				case "PartInfo_ReticleBackdrop":
					reticleButton = (UIButton)element;
					// Hidden unless the reticle image is already loaded; when it still has to be
					// downloaded, LoadModel shows it afterwards.
					element.hidden = true;
					if (partInfo.reticleImage != null) {
						element.hidden = false;
					}
					break;
				case "PartInfo_Reticle":
					reticleImage = (UILabel)element;
					element.hidden = true;
					if (partInfo.reticleImage != null) {
						UILabel reticleLabel = (UILabel)element;
						reticleLabel.SetDynamicLabel(partInfo.reticleImage, true, true, true);
						element.hidden = false;
					}
					break;
				default:
					// The last two characters of the name give the slot number, and 5 is
					// subtracted to get the list index. For example, "PartInfo_Field07" gives 7,
					// then index 2, so it shows values[2]; slots past the end of the list get
					// empty text.
					if (isDynLabel && element.name.StartsWith("PartInfo_")) {
						int length = element.name.Length;
						string subString = element.name.Substring(length-2, 2);
						int counter = -1;
						bool couldParse = int.TryParse(subString, out counter);
						if (!couldParse || counter < 0) {
							Debug.LogWarning("[PartInfoMode] Unable to parse int in element name " + element.name);
							break;
						}
						counter -= 5;
						if (element.name.StartsWith("PartInfo_Category")) {
							if (counter < titles.Count) {
								element.SetDynamicText(titles[counter]);
							}
							else {
								element.SetDynamicText(string.Empty);
							}
						}
						else if (element.name.StartsWith("PartInfo_Field")) {
							if (counter < values.Count) {
								element.SetDynamicText(values[counter]);
							}
							else {
								element.SetDynamicText(string.Empty);
							}
						}
					}
					break;
			}
		}


        // Dealers go onto the buttons in the dictionary's enumeration order, and the loop stops
        // once every collected button has a dealer. Buttons with no dealer keep their scene state.
        if (partInfo.dealers != null)
        {
            int count = 0;
            foreach (KeyValuePair<Dealer, string> pair in partInfo.dealers) {
                DealerButtons[count].SetDynamicLabel(pair.Key.GetLogo(), true, true, true);
                DealerButtons[count].hidden = false;
                DealerButtons[count].pressEvents.Clear();

                // Create a string like this: displayName,category,manufacturer,msrp,dealerLink,dealerName
            	string dealerString = string.Empty;
				// With a dealerPreURL, the link field is that prefix plus the pair's value;
				// without one, the value alone is the link. Either way the event value is six
				// comma-joined fields.
				if (string.IsNullOrEmpty(pair.Key.dealerPreURL) == false) {
					dealerString = partInfo.displayName + "," + partInfo.category.name + "," + (partInfo.manufacturer != null ? partInfo.manufacturer.name : string.Empty)
						+ "," + partInfo.msrp.ToString() + "," + pair.Key.dealerPreURL + pair.Value + "," + pair.Key.name;
				} else {
					dealerString = partInfo.displayName + "," + partInfo.category.name + "," + (partInfo.manufacturer != null ? partInfo.manufacturer.name : string.Empty)
						+ "," + partInfo.msrp.ToString() + "," + pair.Value + "," + pair.Key.name;
				}
                DealerButtons[count].pressEvents.Add(new UIEvent("LaunchDealerLink", dealerString));
                
                count++;
                if (count >= DealerButtons.Count) { break; }
            }
        }
	}
	
	/// <summary>
	/// The dealer buttons are restored before the list is cleared, so the next LoadUI finds
	/// Dealer01 with its original textures and event and captures the right defaults again.
	/// </summary>
	protected override void UnloadUI() {
		UIManager.UnloadScene(initialSceneName);
		UIManager.UnloadScene(partDescriptionScrollName);
        
        foreach (UIButton dealerButton in DealerButtons) {
            dealerButton.SetDynamicLabel(DealerButton_Default_Nrml, true, false, false);
            dealerButton.SetDynamicLabel(DealerButton_Default_Hover, false, true, false);
            dealerButton.SetDynamicLabel(DealerButton_Default_Pressed, false, false, true);
            dealerButton.hidden = true;
            dealerButton.pressEvents.Clear();
            dealerButton.pressEvents.Add(DealerButton_Default_Event);
        }
        DealerButtons.Clear();
        DealerButton_Default_Nrml = null;
        DealerButton_Default_Hover = null;
        DealerButton_Default_Pressed = null;
        DealerButton_Default_Event = null;
        reticleImage = null;
        reticleButton = null;
	}

	/// <summary>
	/// Offsets the part by the distance from its own bounds center to the parent. When the part
	/// sits at the parent's position, this puts the bounds center on the parent: a center 0.1 to
	/// the right of the parent moves the part 0.1 to the left.
	/// </summary>
	private void ModelLoadFinished(GunModelPart part) {
		Debug.Log("[PartInfoMode] finished load for " + part.name);
		
		Bounds bounds = part.GetBoundsNoChildren();
		part.gameObject.transform.position = part.gameObject.transform.parent.position + (part.gameObject.transform.parent.position - bounds.center);
	}
	
	/// <summary>
	/// The part info and load callback are set before LoadPrefab so that ModelLoadFinished can
	/// center the model. The node's scale and its fixed tilt of 295 degrees about z are reset on
	/// each load, which discards any rotation left from an earlier drag.
	/// </summary>
	protected IEnumerator LoadModel() {
		string uniqueName = "PartInfoModel";
		selectedPart = GunModelPart.CreateInstance(uniqueName, null);
		selectedPart.SetPartInfo(partInfo, true);
		selectedPart.loadFinishedCb += ModelLoadFinished;
		
		partInfoNodeTransform = SceneUtils.GetPartInfoNodeTransform ();
		partInfoNodeTransform.localScale = Vector3.one;
		partInfoNodeTransform.localRotation = Quaternion.Euler (new Vector3 (0, 0, 295));

		SceneUtils.ParentAndResetTransform(selectedPart.transform, partInfoNodeTransform);
		selectedPart.LoadPrefab();
		
		// Downloads only when a filename exists and no image is cached on partInfo yet. After the
		// wait, the reticle elements are shown only if the UI still holds them.
		if (!string.IsNullOrEmpty(selectedPart.partInfo.reticleImageFilename) && (selectedPart.partInfo.reticleImage == null)) {
			// Get reticle image if possible
			yield return ModeManager.Coroutine(PartInformation.DownloadReticleImageInformation(selectedPart.partInfo));
			if (reticleImage != null) {
				reticleImage.SetDynamicLabel(selectedPart.partInfo.reticleImage, true, true, true);
				reticleImage.hidden = false;
			}
			if (reticleButton != null) {
				reticleButton.hidden = false;
			}

		}

	}
	
	public override void Update() {
		// Nothing to move until LoadModel has found the part node.
		if (partInfoNodeTransform == null) return;

		float x = 0.0f;
		float y = 0.0f;
		bool leftMouseDown = InputManager.leftMouseButton.down;
		Vector2 mouseDelta = InputManager.mouseDelta;
		float scrollDelta = InputManager.mouseScrollWheelDelta;

		if(leftMouseDown) {
			// Shift rotates one unit per unit of mouse delta instead of scaleAngle, giving finer
			// control.
			if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)){
				y -= mouseDelta.x;
				x -= mouseDelta.y;
			}
			else {
				y -= mouseDelta.x * scaleAngle;
				x -= mouseDelta.y * scaleAngle;
			}
		}
	
		// The scroll is applied every frame, whether or not the mouse button is down.
		ObjectDistance += scrollDelta * scaleDistance;
		ObjectDistance = Mathf.Clamp(ObjectDistance, minDistance, maxDistance);

		partInfoNodeTransform.localScale = Vector3.one * ObjectDistance;
		partInfoNodeTransform.RotateAround(Vector3.up, y);
		partInfoNodeTransform.RotateAround(Vector3.right, x);
	}
	
	/// <summary>
	/// Returns true for the three handled events even when nothing opens, such as a part with no
	/// manufacturer URL; any other event returns false.
	/// </summary>
	public override bool ProcessEvent(string _event, string _value, string _value2) {
		Debug.Log("[PartInfoMode] ProcessEvent( " + _event + " Data:" + _value + " )");
		
		switch (_event) {
			case "ReticlePopUp":
				ModeManager.Coroutine(UIManager.DisplayFullImageScene(partInfo.reticleImageFilename));
				return true;
			case "ReticleClose":
				UIManager.CloseFullImageScene();
				return true;
			case "LoadPartURL":
				// A part without a manufacturer has no link to open.
				if (partInfo.manufacturer != null && partInfo.manufacturer.valid) {
					string url = partInfo.manufacturer.url;
					if(url != null) { WebUtils.OpenUrl(url, "VendorLogo", true); }
				}
				return true;
			default:
				return false;
		}
	}
}
