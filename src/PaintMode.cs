/*
 * Runs the paint screen for the current gun model. Entering points the camera at the gun, makes
 * every part ignore collisions, binds the UI scenes by element name and then turns on mesh
 * colliders, so a click can raycast to a part. Each frame, Update keeps the two camo sliders in
 * step, pushes the camo scale to one part or to all parts, and applies the current PaintAction to
 * the part under an unconsumed left click. ProcessEvent takes UI event names to switch the action,
 * show and hide panels, pick swatches by index, apply to all, erase or toggle the explode group.
 * The selected part and swatches survive UnloadUI, but every LoadUI resets the action to
 * PaintSelect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Splyt;

/// <summary>
/// UI references below are set only in LoadUI, by matching element names, so they stay null until
/// it runs or if a scene lacks the named element.
/// </summary>
public class PaintMode : Mode
{
	private const string initialCameraName = "Cam_PaintShop";
	private const string initialSceneName = "PaintMode_Scene";
	private const string selectInfoSceneName = "PaintMode_SelectInfo_Scene";
	private const string swatchPanelSceneName = "PaintMode_Swatch_Scene";
	private const string colorSwatchSceneName = "ColorSwatchSelection_PanelScene";
	private const string camoSwatchSceneName = "CamoSwatchSelection_PanelScene";
	/// <summary>
	/// Explode group toggled by the PaintExplode event; Suspend and Exit both leave it if it is
	/// active.
	/// </summary>
	private const string paintExplodeGroup = "PaintExplodeGroups";

	/// <summary>
	/// Event names handed to the swatch scenes, so their buttons call ProcessEvent with one of
	/// these names and the swatch index as _value.
	/// </summary>
	public const string SELECT_COLOR_SWATCH = "SelectColorSwatch";
	public const string SELECT_CAMO_SWATCH = "SelectCamoSwatch";

	/// <summary>
	/// Chooses what a left click on a part does: PaintSelect loads its camo scale and preview,
	/// PaintColor and PaintCamo apply the selected swatch, and PaintErase clears it.
	/// </summary>
	public enum PaintAction
	{
		PaintSelect,
		PaintColor,
		PaintCamo,
		PaintErase
	}

	private PaintMode.PaintAction currentAction;

	// color selection
	private ColorSwatch selectedSwatch;

	// camo selection
	private CamoSwatch selectedCamoSwatch;
	/// <summary>
	/// Set from the camo swatch's defaultValue whenever one is selected; when
	/// UIManager.GUNSTRUCTION_SOLSANIA is set, it replaces the slider value in every SetCamo and
	/// SetCamoScale call.
	/// </summary>
	public float SolsaniaOEM_DefaultValue;
	
	// apply camo scale to all?
	private bool applyCamoScaleToAll;

	// gun model part selection
	private GunModelPart selectedPart;
	/// <summary>
	/// Bound only if the element has dynamic text; click handling and LoadUI write to it without a
	/// null check.
	/// </summary>
	private UIElement selectedPartNameUI;

	// camo slider
	private float currentCamoScale;
	/// <summary>
	/// Top slider in the select-info scene; Update treats it as the source during PaintSelect and
	/// copies the bottom slider into it during any other action.
	/// </summary>
	private UISlider camoSlider;
	private UIElement camoSliderText;
	
	/// <summary>
	/// Bottom slider in the swatch panel, the source for camo scale outside PaintSelect and for
	/// PaintApplyToAll.
	/// </summary>
	private UISlider camoSliderBottom;
	private UIElement camoSliderBottomText;
	private UIElement camoSliderBottomBox;
	
	// info
	private UIButton paintPartInfo;
	/// <summary>
	/// Top labels and their Bottom twins always get the same text, so both panels show the same
	/// swatch.
	/// </summary>
	private UIElement paintColor;
	private UIElement paintBrand;
	private UIElement paintType;
	
	private UIElement paintColorBottom;
	private UIElement paintBrandBottom;
	private UIElement paintTypeBottom;
	
	// swatch preview
	private UIElement paintSample;
	/// <summary>
	/// Label cloned from paintSample in LoadUI; exactly one of the two is visible, the copy while a
	/// swatch texture is shown.
	/// </summary>
	private UIElement paintSampleCopy;

	// swatch scene
	private ImageSelectScene colorSwatchScene;
	private ImageSelectScene camoSwatchScene;

	// UI Scenes
	private UIScene paintSelectInfoScene;
	private UIScene paintSwatchPanelScene;

	/// <summary>
	/// Registers with the base Mode as the Paint mode type.
	/// </summary>
	public PaintMode() : base(ModeType.Paint)
	{
	}
	
	/// <summary>
	/// The top camo slider exists only outside Solsania; in Solsania it is never shown or hidden
	/// here.
	/// </summary>
	private void ShowTopCamoUI(bool show)
	{
		if(!UIManager.GUNSTRUCTION_SOLSANIA)
		{
			camoSlider.hidden = !show;
			camoSliderText.hidden = !show;
		}
	}
	
	/// <summary>
	/// When a part has both a color swatch and a camo swatch, the color swatch is shown; with
	/// neither, the info button is hidden and the preview cleared. A null part hides the button but
	/// leaves the preview text as it was.
	/// </summary>
	private void UpdateSwatchPreview(GunModelPart _part)
	{
		if(_part == null) 
		{
			if(!UIManager.GUNSTRUCTION_SOLSANIA)
			{
				paintPartInfo.hidden = true;
			}
			return;
		}
		
		if(!UIManager.GUNSTRUCTION_SOLSANIA)
		{
			paintPartInfo.hidden = false;
		}

		if(_part.colorSwatch != null)
		{
			UpdateSwatchPreview(_part.colorSwatch);	
		}
		else
		if(_part.camoSwatch != null)
		{
			UpdateSwatchPreview(_part.camoSwatch);
		}
		else
		{
			if(!UIManager.GUNSTRUCTION_SOLSANIA)
			{
				paintPartInfo.hidden = true;
			}
			ClearSwatchPreview();
		}
	}

	/// <summary>
	/// Shows the swatch texture and the first paint swatch's manufacturer, name and type in the top
	/// and bottom labels, and hides the top camo slider because a color has no scale. A null or
	/// empty paintSwatches list clears the preview instead.
	/// </summary>
	private void UpdateSwatchPreview(ColorSwatch _swatch)
	{
		if(_swatch == null) return;

		ShowTopCamoUI(false);

		if(_swatch.paintSwatches == null || _swatch.paintSwatches.Count == 0)
		{
			ClearSwatchPreview();
			return;
		}

		paintSampleCopy.SetDynamicLabel(_swatch.texture, true, true, true);
		paintSampleCopy.hidden = false;
		paintSample.hidden = true;

		paintBrand.SetDynamicText(_swatch.paintSwatches[0].manufacturer.name);
		paintColor.SetDynamicText(_swatch.paintSwatches[0].name);
		paintType.SetDynamicText(_swatch.paintSwatches[0].paintType);
		
		paintBrandBottom.SetDynamicText(_swatch.paintSwatches[0].manufacturer.name);
		paintColorBottom.SetDynamicText(_swatch.paintSwatches[0].name);
		paintTypeBottom.SetDynamicText(_swatch.paintSwatches[0].paintType);
	}
	
	/// <summary>
	/// Mirrors the color version but shows the top camo slider; if paintSwatches is empty,
	/// ClearSwatchPreview hides the slider again straight away.
	/// </summary>
	private void UpdateSwatchPreview(CamoSwatch _swatch)
	{
		if(_swatch == null) return;

		ShowTopCamoUI(true);

		if(_swatch.paintSwatches == null || _swatch.paintSwatches.Count == 0)
		{
			ClearSwatchPreview();
			return;
		}

		paintSampleCopy.SetDynamicLabel(_swatch.texture, true, true, true);
		paintSampleCopy.hidden = false;
		paintSample.hidden = true;

		paintBrand.SetDynamicText(_swatch.paintSwatches[0].manufacturer.name);
		paintColor.SetDynamicText(_swatch.paintSwatches[0].name);
		paintType.SetDynamicText(_swatch.paintSwatches[0].paintType);
		
		paintBrandBottom.SetDynamicText(_swatch.paintSwatches[0].manufacturer.name);
		paintColorBottom.SetDynamicText(_swatch.paintSwatches[0].name);
		paintTypeBottom.SetDynamicText(_swatch.paintSwatches[0].paintType);
	}

	/// <summary>
	/// Restores the placeholder sample and blanks all six labels; UnloadUI calls it before
	/// unloading, while these elements are still bound.
	/// </summary>
	private void ClearSwatchPreview()
	{
		ShowTopCamoUI(false);

		paintSampleCopy.hidden = true;
		paintSample.hidden = false;

		paintBrand.SetDynamicText(string.Empty);
		paintColor.SetDynamicText(string.Empty);
		paintType.SetDynamicText(string.Empty);
		
		paintBrandBottom.SetDynamicText(string.Empty);
		paintColorBottom.SetDynamicText(string.Empty);
		paintTypeBottom.SetDynamicText(string.Empty);
	}

	/// <summary>
	/// The state turns Active only after SetupMode finishes, so CanExit returns false until setup
	/// has run.
	/// </summary>
	public override void Enter()
	{
		base.Enter();
		
		// Post-increment: the first entry uses id 0 and the next 1. The transaction is ended in
		// Exit and passed to each SplytUtils call.
		transaction = Splyt.Instrumentation.Transaction(type.ToString(), (Mode.UniqueTransactionId++).ToString());
		transaction.begin();

		Debug.Log("[PaintMode] Enter()");

		SetupMode();

		state = ModeState.Active;
	}

	/// <summary>
	/// Reverses the collider and collision settings from SetupMode, then unloads the UI, so Resume
	/// has to apply both again.
	/// </summary>
	public override void Suspend(ModeType _nextModeType)
	{
		Debug.Log("[PaintMode] Suspend()");

		if(ExplodeManager.InExplodeGroup(paintExplodeGroup))
		{
			ExplodeManager.ExitExplodeGroup(paintExplodeGroup);
		}

		// handle mesh colliders..
		GunModel.currentGun.EnableMeshColliders(false);
		foreach(GunModelPart part in GunModel.currentGun.parts)
		{
			part.ignoreCollisions = false;
		}

		UnloadUI();
		state = ModeState.Suspended;
	}

	/// <summary>
	/// Repeats SetupMode, except that mesh colliders are enabled at once instead of through the
	/// loading-overlay coroutine.
	/// </summary>
	public override void Resume(ModeType _previousModeType)
	{
		Debug.Log("[PaintMode] Resume()");

		CameraManager.SetTargetFromCameraSettings(initialCameraName);
		CameraManager.SetOrbitTargetFromTransform(SceneUtils.GetGunModelNodeTransform(), null, null, null);
		CameraManager.SetOrbitInfoFromCameraSettings(initialCameraName);
		CameraManager.SnapToTarget();
		CameraManager.OrbitMode(false);
		
		foreach(GunModelPart part in GunModel.currentGun.parts)
		{
			part.ignoreCollisions = true;
		}

		// handle mesh colliders..
		GunModel.currentGun.EnableMeshColliders(true);

		LoadUI();
		state = ModeState.Active;
	}

	/// <summary>
	/// Sets the camera target, orbits it around the gun model node, snaps without moving and turns
	/// orbit mode off. The colliders come from the coroutine after the UI is loaded.
	/// </summary>
	public void SetupMode()
	{
		CameraManager.SetTargetFromCameraSettings(initialCameraName);
		CameraManager.SetOrbitTargetFromTransform(SceneUtils.GetGunModelNodeTransform(), null, null, null);
		CameraManager.SetOrbitInfoFromCameraSettings(initialCameraName);
		CameraManager.SnapToTarget();
		CameraManager.OrbitMode(false);
		
		foreach(GunModelPart part in GunModel.currentGun.parts)
		{
			part.ignoreCollisions = true;
		}

		LoadUI();
		ModeManager.Coroutine(EnableMeshColliders(true));
	}
	
	/// <summary>
	/// Shows the downloading overlay, waits two end-of-frame points so it gets drawn, runs the
	/// collider call and then hides the overlay.
	/// </summary>
	public IEnumerator EnableMeshColliders(bool _value)
	{
		UIManager.DisplayDownloadingScene(true);
		
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		
		GunModel.currentGun.EnableMeshColliders(_value);
		
		UIManager.DisplayDownloadingScene(false);

		yield return false;
	}

	/// <summary>
	/// The state becomes Exitting before teardown, so CanExit returns false from here on.
	/// </summary>
	public override void Exit()
	{
		base.Exit();
		transaction.end();

		Debug.Log("[PaintMode] Exit()");
		
		if(ExplodeManager.InExplodeGroup(paintExplodeGroup))
		{
			ExplodeManager.ExitExplodeGroup(paintExplodeGroup);
		}
		
		state = ModeState.Exitting;

		// handle mesh colliders..
		GunModel.currentGun.EnableMeshColliders(false);
		foreach(GunModelPart part in GunModel.currentGun.parts)
		{
			part.ignoreCollisions = false;
		}
		
		UnloadUI();
	}

	/// <summary>
	/// False in any state other than Active: before Enter completes, while suspended or while
	/// exiting.
	/// </summary>
	public override bool CanExit()
	{
		Debug.Log("[PaintMode] CanExit()");

		return state == ModeState.Active;
	}

	/// <summary>
	/// The initial scene is loaded but not kept; the other two are walked by element name to bind
	/// the fields below.
	/// </summary>
	protected override void LoadUI()
	{
		UIManager.LoadScene(initialSceneName);

		paintSelectInfoScene = UIManager.LoadScene(selectInfoSceneName);
		paintSwatchPanelScene = UIManager.LoadScene(swatchPanelSceneName);
	
		// bind ui	
		foreach(SceneElementInformation sceneElement in paintSelectInfoScene.elements)
		{
			UIElement element = sceneElement.element;
			
			switch(sceneElement.element.name)
			{
				// selected part name
				case "PaintMode_SelectInfo_SampleInfo":
					if(element.hasText && element.dynamicText)
					{
						selectedPartNameUI = element;

						if(selectedPart != null)
						{
							selectedPartNameUI.SetDynamicText(selectedPart.partInfo.displayName);
						}
						else
						{
							selectedPartNameUI.SetDynamicText(string.Empty);
						}
					}
					break;
					
				// camo slider
				case "PaintMode_SelectInfo_CamoSlider":
					// An explicit cast, so it throws if the element with this name is not a
					// UISlider.
					camoSlider = (UISlider)element;
					break;
					
				case "PaintMode_SelectInfo_CamoSize":
					camoSliderText = element;
					break;
					
				// gun part selected, button
				case "PaintMode_SelectInfo_PartInfo":
					paintPartInfo = (UIButton)element;
					break;
					
				// swatch preview
				case "PaintMode_SelectInfo_Color":
					paintColor = element;
					break;
				case "PaintMode_SelectInfo_Brand":
					paintBrand = element;
					break;
				case "PaintMode_SelectInfo_Type":
					paintType = element;
					break;
				case "PaintMode_SelectInfo_Sample":
					paintSample = element;
					break;
			}
		}
		
		// clone the sample so we can "preview" swatches
		if(paintSample != null)
		{
			// The copy starts hidden and is added as a temporary element of the select-info scene,
			// beside the original sample.
			paintSampleCopy = UIElement.Create(UIElementType.Label);
			paintSampleCopy.CopyInformation(paintSample);
			paintSampleCopy.hidden = true;
			
			paintSelectInfoScene.AddTemporaryElement(paintSampleCopy);
		}
		
		// Binds the bottom labels and camo controls from the swatch panel scene.
		foreach(SceneElementInformation sceneElement in paintSwatchPanelScene.elements)
		{
			UIElement element = sceneElement.element;
			
			switch(sceneElement.element.name)
			{
				// swatch preview
				case "PaintMode_Swatch_Brand":
					paintBrandBottom = element;
					break;
				case "PaintMode_Swatch_Color":
					paintColorBottom = element;
					break;
				case "PaintMode_Swatch_Type":
					paintTypeBottom = element;
					break;
					
				// camo slider
				case "PaintMode_Swatch_CamoSlider":
					camoSliderBottom = (UISlider)element;
					break;
				
				case "PaintMode_Swatch_CamoSize":
					camoSliderBottomText = element;
					break;
				
				case "PaintMode_Swatch_CamoBox":
					camoSliderBottomBox = element;
					break;
			}
		}

		// With no part, the placeholder words stay, because UpdateSwatchPreview below returns
		// early on null; with a part, that call overwrites the labels.
		if(selectedPart != null)
		{
			selectedPartNameUI.SetDynamicText(selectedPart.partInfo.displayName);
		}
		else
		{
			selectedPartNameUI.SetDynamicText("SELECT A PART");
			
			paintBrand.SetDynamicText("BRAND");
			paintColor.SetDynamicText("COLOR");
			paintType.SetDynamicText("TYPE");

			paintBrandBottom.SetDynamicText("BRAND");
			paintColorBottom.SetDynamicText("COLOR");
			paintTypeBottom.SetDynamicText("TYPE");
		}
		
		// start on paint select
		currentAction = PaintMode.PaintAction.PaintSelect;
		// The swatch panel is hidden to match the PaintSelect action set just above.
		paintSwatchPanelScene.hidden = true;
		
		UpdateSwatchPreview(selectedPart);

		// color swatches
		colorSwatchScene = (ImageSelectScene)UIManager.LoadScene(colorSwatchSceneName);
		// Both swatch scenes load hidden until ShowColorSwatches or ShowCamoSwatches shows them,
		// and both have deleteImagesOnExit turned off.
		colorSwatchScene.AddColorSwatches(SELECT_COLOR_SWATCH);
		colorSwatchScene.hidden = true;
		colorSwatchScene.deleteImagesOnExit = false;

		// camo swatches
		camoSwatchScene = (ImageSelectScene)UIManager.LoadScene(camoSwatchSceneName);
		camoSwatchScene.AddCamoSwatches(SELECT_CAMO_SWATCH);
		camoSwatchScene.hidden = true;
		camoSwatchScene.deleteImagesOnExit = false;
	}

	/// <summary>
	/// The swatch scene references are nulled so that ProcessEvent's null checks skip them; the
	/// other scene and element fields keep their old values.
	/// </summary>
	protected override void UnloadUI()
	{
		ClearSwatchPreview();

		UIManager.UnloadScene(initialSceneName);
		UIManager.UnloadScene(selectInfoSceneName);
		UIManager.UnloadScene(swatchPanelSceneName);
		
		UIManager.UnloadScene(colorSwatchSceneName);
		colorSwatchScene = null;

		UIManager.UnloadScene(camoSwatchSceneName);
		camoSwatchScene = null;
	}

	public override void Update()
	{
		// Once "apply to all" is on, every part's camo scale follows the slider each frame, until
		// a single part is clicked. In Solsania the swatch default is pushed once and the flag
		// clears.
		if(applyCamoScaleToAll)
		{
			// paint scene
			switch(currentAction)
			{
				// After this switch both sliders hold the same value; which one wins depends on
				// which panel the current action shows.
				case PaintAction.PaintSelect:
					camoSliderBottom.sliderValue = camoSlider.sliderValue;
					break;
				default:
					camoSlider.sliderValue = camoSliderBottom.sliderValue;
					break;
			}
			
			// No change check here: every part gets the scale again each frame while the flag is
			// on.
			foreach(GunModelPart part in GunModel.currentGun.parts)
			{
				if(UIManager.GUNSTRUCTION_SOLSANIA)
				{
					part.SetCamoScale(SolsaniaOEM_DefaultValue);
				}
				else
				{
					part.SetCamoScale(camoSlider.sliderValue);
				}
			}
			
			if(UIManager.GUNSTRUCTION_SOLSANIA)
			{
				// apply camo scale ONLY one time if in Solsania
				applyCamoScaleToAll = false;
			}
		}
		else 
		if(selectedPart != null)
		{
			// paint scene
			switch(currentAction)
			{
				case PaintAction.PaintSelect:
					camoSliderBottom.sliderValue = camoSlider.sliderValue;
					break;
				default:
					camoSlider.sliderValue = camoSliderBottom.sliderValue;
					break;
			}
			
			// Pushes the scale only when the slider moved since the last push. Example: clicking a
			// part with scale 2.0 sets both sliders and currentCamoScale to 2.0, so nothing is
			// written; dragging to 2.5 calls SetCamoScale(2.5) once.
			if(currentCamoScale != camoSlider.sliderValue)
			{
				if(UIManager.GUNSTRUCTION_SOLSANIA)
				{
					selectedPart.SetCamoScale(SolsaniaOEM_DefaultValue);
				}
				else
				{
					selectedPart.SetCamoScale(camoSlider.sliderValue);
				}
				
				
				currentCamoScale = camoSlider.sliderValue;
			}
		}
		
		// Only clicks that the UI has not consumed select or paint; the ray is cast up to 10000
		// units.
		if(!InputManager.clickConsumed && InputManager.leftMouseButton.clicked)
		{
			RaycastHit hit = new RaycastHit();
			Ray ray = Camera.main.ScreenPointToRay(InputManager.mousePosition);
				
			if(Physics.Raycast(ray, out hit, 10000.0f))
			{						
				// not performing a selection.. it's paint mode.. let's see what was hit...
				Debug.Log("[PaintMode] Clicked on " + hit.transform.gameObject.name);
				
				// lets see if we landed on a gun part...
				Transform iterator = hit.transform;
				GunModelPart part = hit.transform.gameObject.GetComponent<GunModelPart>();
				selectedPart = null;
				
				// Walks from the hit transform up through its parents, so the nearest GunModelPart
				// ancestor is chosen; selectedPart was cleared first, so a miss leaves it null.
				while(iterator)
				{
					part = iterator.gameObject.GetComponent<GunModelPart>();

					if(part != null)
					{
						selectedPart = part;
						selectedPartNameUI.SetDynamicText(selectedPart.partInfo.displayName);

						// success
						break;
					}
					
					iterator = iterator.transform.parent;
				}
				
				// if it's not a part or it's a scratch part, just move on..
				if(selectedPart == null || selectedPart.isScratchPart)
				{
					// A scratch part gets the same UI as a miss, but selectedPart still refers to
					// it, so the slider branch in Update keeps applying to it.
					if(!UIManager.GUNSTRUCTION_SOLSANIA)
					{
						paintPartInfo.hidden = true;
					}
					selectedPartNameUI.SetDynamicText("SELECT A PART");
					
					if(selectedPart == null)
					{
						Debug.LogError("[PaintMode] Could not find gun model part in " + hit.transform.gameObject.name);
					}
				}
				else
				{
					// Clicking a real part ends apply-to-all, so the slider drives only this part
					// again.
					applyCamoScaleToAll = false;
					if(!UIManager.GUNSTRUCTION_SOLSANIA)
					{
						paintPartInfo.hidden = false;
					}
					
					switch(currentAction)
					{
						// Loading the part's scale into currentCamoScale as well stops the next
						// Update from seeing a change and rewriting it.
						case PaintMode.PaintAction.PaintSelect:
							{
								camoSlider.sliderValue = selectedPart.camoScale;
								camoSliderBottom.sliderValue = selectedPart.camoScale;
								currentCamoScale = selectedPart.camoScale;
							}
							
							UpdateSwatchPreview(selectedPart);
							
							break;
							
						case PaintMode.PaintAction.PaintErase:
							if(selectedPart != null)
								selectedPart.ClearColor();
							break;
							
						case PaintMode.PaintAction.PaintColor:
							if(selectedPart != null && selectedSwatch != null)
							{
								// start a new base coat...
								selectedPart.SetColor(selectedSwatch, true);
								
								// Logs the paint action on the mode's transaction.
								SplytUtils.ColorPart(transaction, selectedPart, selectedSwatch);
							}
							break;
							
						case PaintMode.PaintAction.PaintCamo:
							if(selectedPart != null && selectedCamoSwatch != null)
							{
								// The camo scale comes from SolsaniaOEM_DefaultValue or from the
								// top slider, which Update has just synced with the bottom one.
								if(UIManager.GUNSTRUCTION_SOLSANIA)
								{
									selectedPart.SetCamo(selectedCamoSwatch, SolsaniaOEM_DefaultValue);
								}
								else
								{
									selectedPart.SetCamo(selectedCamoSwatch, camoSlider.sliderValue);
								}
								
								SplytUtils.CamoPart(transaction, selectedPart, selectedCamoSwatch);
							}
							break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns true for every event name it handles, even when nothing changes, as with
	/// PaintPartInfo and no part or a bad index, and false for any other name.
	/// </summary>
	public override bool ProcessEvent(string _event, string _value, string _value2)
	{
		Debug.Log("[PaintMode] ProcessEvent( "+_event+" Data:"+_value+" )");
		switch(_event)
		{
			// Shows only the select-info scene.
			case "PaintSelect":
				currentAction = PaintMode.PaintAction.PaintSelect;
				
				if(colorSwatchScene != null)
				{
					colorSwatchScene.hidden = true;
				}
				
				if(camoSwatchScene != null)
				{
					camoSwatchScene.hidden = true;
				}
				
				if(paintSelectInfoScene != null)
				{
					paintSelectInfoScene.hidden = false;
				}
				
				if(paintSwatchPanelScene != null)
				{
					paintSwatchPanelScene.hidden = true;
				}
				return true;
			// Hides all four scenes, so erasing works on clicks with no panel showing.
			case "PaintErase":
				currentAction = PaintMode.PaintAction.PaintErase;
				
				if(colorSwatchScene != null)
				{
					colorSwatchScene.hidden = true;
				}

				if(camoSwatchScene != null)
				{
					camoSwatchScene.hidden = true;
				}
				
				if(paintSelectInfoScene != null)
				{
					paintSelectInfoScene.hidden = true;
				}
				
				if(paintSwatchPanelScene != null)
				{
					paintSwatchPanelScene.hidden = true;
				}
				return true;
			// Clearing both selected swatches means a swatch must be picked again after each panel
			// switch before a click paints.
			case "ShowColorSwatches":
				currentAction = PaintMode.PaintAction.PaintColor;
				
				if(!UIManager.GUNSTRUCTION_SOLSANIA)
				{
					camoSliderBottom.hidden = true;
					camoSliderBottomText.hidden = true;
					camoSliderBottomBox.hidden = true;
				}
				
				selectedSwatch = null;
				selectedCamoSwatch = null;
				ClearSwatchPreview();
				
				if(colorSwatchScene != null)
				{
					colorSwatchScene.hidden = false;
				}

				if(camoSwatchScene != null)
				{
					camoSwatchScene.hidden = true;
				}
				
				if(paintSelectInfoScene != null)
				{
					paintSelectInfoScene.hidden = true;
				}
				
				if(paintSwatchPanelScene != null)
				{
					paintSwatchPanelScene.hidden = false;
				}				
				
				return true;
			// Shows the bottom camo controls, outside GUNSTRUCTION_SOLSANIA, together with the
			// camo swatch scene.
			case "ShowCamoSwatches":
				currentAction = PaintMode.PaintAction.PaintCamo;
				
				if(!UIManager.GUNSTRUCTION_SOLSANIA)
				{
					camoSliderBottom.hidden = false;
					camoSliderBottomText.hidden = false;
					camoSliderBottomBox.hidden = false;
				}
				
				// only once this has been entered will we have access to the bottom (PaintMode_Swatch) camo slider, so
				// we'll slide it if it's 0, which happens if PaintSelect mode has been entered before a part has been selected
				// really just a UI fix...
				if(camoSliderBottom.sliderValue == 0)
				{
					camoSliderBottom.sliderValue = 1.55f;
				}
								
				selectedSwatch = null;
				selectedCamoSwatch = null;
				ClearSwatchPreview();
				
				if(colorSwatchScene != null)
				{
					colorSwatchScene.hidden = true;
				}

				if(camoSwatchScene != null)
				{
					camoSwatchScene.hidden = false;
				}
				
				if(paintSelectInfoScene != null)
				{
					paintSelectInfoScene.hidden = true;
				}
				
				if(paintSwatchPanelScene != null)
				{
					paintSwatchPanelScene.hidden = false;
				}
				
				return true;
			case "PaintPartInfo":
				// Unity's object truth test, false for null or a destroyed part.
				if(selectedPart)
				{
					PartInfoMode mode = (PartInfoMode)ModeManager.CreateMode(ModeType.PartInfo);
					mode.partInfo = selectedPart.partInfo;
					ModeManager.EnterMode(mode);
				}
				
				return true;
			// Only PaintCamo and PaintColor act. Camo passes false as a third argument and reads
			// the bottom slider; color passes false where a click passes true. The camo branch
			// sets applyCamoScaleToAll even with no swatch selected, so Update then drives every
			// part's scale.
			case "PaintApplyToAll":
				if(currentAction == PaintAction.PaintCamo)
				{
					if(selectedCamoSwatch != null)
					{
						foreach(GunModelPart part in GunModel.currentGun.parts)
						{
							if(UIManager.GUNSTRUCTION_SOLSANIA)
							{
								part.SetCamo(selectedCamoSwatch, SolsaniaOEM_DefaultValue, false);
							}
							else
							{
								part.SetCamo(selectedCamoSwatch, camoSliderBottom.sliderValue, false);
							}
						}
	
						SplytUtils.ApplyAllCamo(transaction, selectedCamoSwatch);
					}
				
					applyCamoScaleToAll = true;
				}
				else
				if(currentAction == PaintAction.PaintColor)
				{
					if(selectedSwatch != null)
					{
						foreach(GunModelPart part in GunModel.currentGun.parts)
						{
							part.SetColor(selectedSwatch, false);
						}
	
						SplytUtils.ApplyAllColor(transaction, selectedSwatch);
					}
				}
				
				return true;
			// Clears every part whatever the current action is.
			case "EraseAll":
				foreach(GunModelPart part in GunModel.currentGun.parts)
				{
					part.ClearColor();
				}
				
				return true;
			
			// _value carries the swatch index; a parse failure is only logged.
			case SELECT_COLOR_SWATCH:
				int colorSwatchIndex = -1;
				if(int.TryParse(_value, out colorSwatchIndex))
				{
					Debug.Log("[PaintMode] Select Color Swatch Index: " + _value);
					colorSwatchScene.SetSelectedButton(colorSwatchIndex);
					selectedSwatch = Swatches.GetColorSwatch(colorSwatchIndex);
					UpdateSwatchPreview(selectedSwatch);
					
					SplytUtils.SelectColor(transaction, selectedSwatch);
					Debug.Log("[PaintMode] Select Color Swatch: " + selectedSwatch.name);
				}
				else
				{
					Debug.Log("[PaintMode] Error parsing select color swatch index: " + _value);
				}
				
				return true;
			
			case SELECT_CAMO_SWATCH:
				int camoSwatchIndex = -1;
				if(int.TryParse(_value, out camoSwatchIndex))
				{
					Debug.Log("[PaintMode] Select Camo Swatch Index: " + _value);
					camoSwatchScene.SetSelectedButton(camoSwatchIndex);
					// Selecting a camo swatch also copies its defaultValue into
					// SolsaniaOEM_DefaultValue before the preview updates.
					selectedCamoSwatch = Swatches.GetCamoSwatch(camoSwatchIndex);
					
					// Set the SolsaniaOEM (only OEM) camo scale default value
					SolsaniaOEM_DefaultValue = selectedCamoSwatch.defaultValue;
					
					UpdateSwatchPreview(selectedCamoSwatch);
					
					SplytUtils.SelectCamo(transaction, selectedCamoSwatch);
				}
				else
				{
					Debug.Log("[PaintMode] Error parsing select camo swatch index: " + _value);
				}
				
				return true;
			// Colliders go off and the callback is registered before the toggle, so they come back
			// only once the parts stop moving.
			case "PaintExplode":
				GunModel.currentGun.SetPartsNoLongerMovingCallback(PartsNoLongerMovingCallback);
				GunModel.currentGun.EnableMeshColliders(false);
				if(ExplodeManager.InExplodeGroup(paintExplodeGroup))
				{
					ExplodeManager.ExitExplodeGroup(paintExplodeGroup);
				}
				else
				{
					ExplodeManager.EnterExplodeGroup(paintExplodeGroup);
				}
				
				return true;
			default:
				return false;
		}
	}
	
    /// <summary>
    /// If the movement was interrupted, the colliders stay disabled until another explode toggle
    /// finishes or setup runs again.
    /// </summary>
    public void PartsNoLongerMovingCallback(bool _interrupted)
    {
		if(!_interrupted)
		{
			GunModel.currentGun.EnableMeshColliders(true);
		}
	}
}
