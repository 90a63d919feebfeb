/*
 * Runs the statistics screen. On entry or resume it moves the camera to a fixed setting, loads
 * three UI scenes and fills them from the current gun. On suspend or exit it resets the tab
 * buttons and unloads those scenes. LoadUI does three things: it finds the two tab buttons in the
 * main scene, builds the parts detail list as temporary labels stacked down a scroll view, and
 * fills the overview scene's dynamic labels. ProcessEvent switches panels by hiding one scene and
 * untoggling the other tab. UnloadUI uses the buttons and scenes that LoadUI stored, so it must
 * follow a LoadUI call.
 */
using UnityEngine;
using System;

public class StatisticsMode : Mode
{
	const string initialCameraName = "Cam_Statistics";
	const string initialSceneName = "Statistics_Scene";
	const string overviewSceneName = "Statistics_Overview_PanelScene";
	const string partsDetailSceneName = "Statistics_PartsDetail_PanelScene";
	
	UIScene statScene;
	UIScene partsDetailScene;
	UIScene overviewScene;
	
	/// <summary>
	/// Both buttons are set only when LoadUI finds them by name in the main scene. LoadUI and
	/// UnloadUI use them without null checks, so a scene that lacks either button fails at those
	/// calls.
	/// </summary>
	UIButton overviewButton;
	UIButton partdetailButton;
	
	/// <summary>
	/// The overview weight text turns this color when the weight string starts with "~"; otherwise
	/// it uses DefaultColor.
	/// </summary>
	Color WarningColor = Color.red;
	Color DefaultColor = new Color(0.47f, 0.47f, 0.47f, 1.0f); // retain the original grey color that defined for the original scene.
	
	public StatisticsMode() : base(ModeType.Statistics)
	{}
	
	public override void Enter()
	{
		base.Enter();
		Debug.Log ("[StatisticsMode] Enter()");
		
		// Set the initial camera.
		CameraManager.SetTargetFromCameraSettings(initialCameraName);
		CameraManager.StaticMode();
		CameraManager.SnapToTarget(false);
		
		LoadUI();
		
		state = ModeState.Active;
		
		InputManager.SetupTouch(1.0f, 0.0f);
	}

	public override void Suspend(ModeType _nextModeType)
	{
		Debug.Log ("[StatisticsMode] Suspend()");
		
		UnloadUI();
		
		state = ModeState.Suspended;
		
		InputManager.SetupTouch(0.0f, 1.0f);
	}
	
	public override void Resume(ModeType _previousModeType)
	{
		Debug.Log ("[StatisticsMode] Resume()");
		
		CameraManager.SetTargetFromCameraSettings(initialCameraName);
		CameraManager.StaticMode();
		CameraManager.SnapToTarget(false);
		
		LoadUI();
		
		state = ModeState.Active;
	}

	public override void Exit()
	{
		base.Exit();
		Debug.Log ("[StatisticsMode] Exit()");
		
		// The state changes before the UI is unloaded, so CanExit already returns false while the
		// teardown runs.
		state = ModeState.Exitting;
		
		UnloadUI();
		
		InputManager.SetupTouch(0.0f, 1.0f);
	}
	
	public override bool CanExit()
	{
		Debug.Log ("[StatisticsMode] CanExit()");
		
		// Exit is allowed only from Active, so a suspended or exiting mode refuses it.
		return state == ModeState.Active;
	}
	
	protected override void LoadUI()
	{
		statScene = UIManager.LoadScene(initialSceneName);
		
		foreach(SceneElementInformation si in statScene.elements)
		{
			UIElement _element = si.element;
			switch(_element.name)
			{
			case "Statistics_But_Overview":
			{
				overviewButton = (UIButton)_element;
				// Both tabs become toggle buttons. ProcessEvent turns off the other tab's toggle
				// whenever one is pressed, so only one tab shows as on.
				overviewButton.Toggle_Button = true;
				overviewButton.Toggle_CanOff = false;
				
				break;
			}
			case "Statistics_But_PartDetail":
			{
				partdetailButton = (UIButton)_element;
				partdetailButton.Toggle_Button = true;
				partdetailButton.Toggle_CanOff = false;
				break;
			}
					
			default:
				break;
			}
		}
		
		partsDetailScene = UIManager.LoadScene(partsDetailSceneName);
		// The detail list is built once per load, always for slot 0 (the A template labels). It
		// stays hidden until the Part Detail tab is pressed.
		BuildDetailUI(GunModel.currentGun, 0);
		partsDetailScene.hidden = true;
		
		overviewScene = UIManager.LoadScene(overviewSceneName);
		overviewScene.hidden = false;
		// The overview panel is shown first, with its tab toggled on to match.
		overviewButton.SetToggleState(true);
		ShowOverviewUI(GunModel.currentGun, 0);
	}
	
	protected override void UnloadUI()
	{
		overviewButton.SetToggleState(false);
		partdetailButton.SetToggleState(false);
		UIManager.UnloadScene(initialSceneName);
		UIManager.UnloadScene(overviewSceneName);
		
		// The labels added by BuildDetailUI are cleared before the scene is unloaded, because each
		// LoadUI adds a fresh set.
		partsDetailScene.ClearTemporaryElements();
		UIManager.UnloadScene(partsDetailSceneName);
	}
	
	public override bool ProcessEvent(string _event, string _value, string _value2)
	{
		Debug.Log ("[StatisticsMode] ProcessEvent: " + _event + " Data:" +_value);
		
		switch(_event)
		{
		case "OverviewPressed":
		{
			overviewScene.hidden = false;
			partsDetailScene.hidden = true;
			
			partdetailButton.SetToggleState(false);
			
			return true;
		}
		case "PartDetailPressed":
		{
			overviewScene.hidden = true;
			partsDetailScene.hidden = false;
			
			overviewButton.SetToggleState(false);
			
			return true;
		}
		}
		
		// Any event other than the two tab presses is left unhandled and returns false.
		return false;		
	}
	
	void BuildDetailUI(GunModel gun, int slotNumber)
	{
		string _prefix = "Det_";
		string _suffix = " ";
		UIElement _titleElem;
		UIElement _partElem;
	
		
		// Slot 0 uses the A template labels and the "SA" name suffix; any other slot number uses
		// the B labels and "SB".
		if (slotNumber == 0)
		{
			_suffix = "SA";
			_titleElem = partsDetailScene.GetUIElement("Det_TitleA");
			_partElem = partsDetailScene.GetUIElement("Det_PartA");
		}
		else
		{
			_suffix = "SB";
			_titleElem = partsDetailScene.GetUIElement("Det_TitleB");
			_partElem = partsDetailScene.GetUIElement("Det_PartB");
		}
		
		// Each row's height is the template's line height as a fraction of screen height. _posY
		// adds up in the same units, starting at the top.
		float _height = _partElem.style.lineHeight / UIManager.screenHeight;
		float _posY = 0;
				
		for(int i=0; i<gun.parts.Count; i++)
		{
			// Scratch parts get no rows in the list.
			if(gun.parts[i].isScratchPart) continue;
			
			//Category title
			UIElement _elem = UIElement.Create(UIElementType.Label,_prefix + gun.parts[i].name + _suffix, _titleElem.boundingBox.x, _posY, _titleElem.boundingBox.width, _height, UIManager.FindAnchor("UpperLeft"));
			_elem.hasText = _elem.dynamicText = true;
			_elem.style = _titleElem.style;
			_elem.SetDynamicText(gun.parts[i].partInfo.category.name);
			partsDetailScene.AddTemporaryElement(_elem);
			_elem.Initialize();
			
			//Part name
			UIElement _partElem1 = UIElement.Create(UIElementType.Label,_prefix + gun.parts[i].partInfo.category.name + "name" + _suffix, _partElem.boundingBox.x, _posY, _partElem.boundingBox.width, _height, UIManager.FindAnchor("UpperLeft"));
			_partElem1.hasText = _partElem1.dynamicText = true;
			_partElem1.style = _partElem.style;
			_partElem1.SetDynamicText(gun.parts[i].partInfo.displayName);
			_posY += _height;
			partsDetailScene.AddTemporaryElement(_partElem1);
			_partElem1.Initialize();
			
			//MSRP
			UIElement _partElem2 = UIElement.Create(UIElementType.Label,_prefix + gun.parts[i].partInfo.category.name + "price" + _suffix, _partElem.boundingBox.x, _posY, _partElem.boundingBox.width, _height, UIManager.FindAnchor("UpperLeft"));
			_partElem2.hasText = _partElem2.dynamicText = true;
			_partElem2.style = _partElem.style;
			// "$" is a literal in this custom format, so 12.5 becomes "$12.50". An msrp of zero
			// formats as "$0.00" and is shown as N/A.
			string _price = gun.parts[i].partInfo.msrp.ToString("$0.00");
			if(_price.Equals("$0.00")) _price = "N/A";
			_partElem2.SetDynamicText("MSRP: " + _price);
			_posY += _height;
			partsDetailScene.AddTemporaryElement(_partElem2);
			_partElem2.Initialize();
			
			//Weight
			UIElement _partElem3 = UIElement.Create(UIElementType.Label, _prefix + gun.parts[i].partInfo.category.name + "weight" + _suffix, _partElem.boundingBox.x, _posY, _partElem.boundingBox.width, _height, UIManager.FindAnchor("UpperLeft"));
			_partElem3.hasText = _partElem3.dynamicText = true;
			_partElem3.style = _partElem.style;
			_partElem3.SetDynamicText("Weight: " + gun.parts[i].partInfo.weight.ToString() + " oz");
			_posY += _height;
			partsDetailScene.AddTemporaryElement(_partElem3);
			_partElem3.Initialize();
			
			//MFR
			UIElement _partElem4 = UIElement.Create(UIElementType.Label, _prefix + gun.parts[i].partInfo.category.name + "mfr" + _suffix, _partElem.boundingBox.x, _posY, _partElem.boundingBox.width, _height, UIManager.FindAnchor("UpperLeft"));
			_partElem4.hasText = _partElem4.dynamicText = true;
			_partElem4.style = _partElem.style;
			if(gun.parts[i].partInfo.manufacturer == null)
				_partElem4.SetDynamicText("MFR: N/A");
			else 
				_partElem4.SetDynamicText("MFR: " + gun.parts[i].partInfo.manufacturer.name);
			_posY += _height;
			partsDetailScene.AddTemporaryElement(_partElem4);
			_partElem4.Initialize();
			
			// Metadata
			foreach(CategoryMetadata cValue in gun.parts[i].partInfo.category.relevantMetadata)
			{
				// Metadata shows in the list's own order. displayOrder is checked only for sign,
				// so any negative entry is skipped.
				if(cValue.displayOrder < 0) continue; // ignored
				
				UIElement _partElem5 = UIElement.Create(UIElementType.Label, _prefix + gun.parts[i].partInfo.category.name + cValue + _suffix, _partElem.boundingBox.x, _posY, _partElem.boundingBox.width, _height, UIManager.FindAnchor("UpperLeft"));
				_partElem5.hasText = _partElem5.dynamicText = true;
				_partElem5.style = _partElem.style;
				// A part with no value for this metadata shows "N/A" after the display name.
				string _text = gun.parts[i].partInfo.GetMetadataValue(cValue.name);
				if(_text != null)
					_partElem5.SetDynamicText(cValue.displayName +": " + _text);
				else 
					_partElem5.SetDynamicText(cValue.displayName + ": N/A");
				_posY += _height;
				partsDetailScene.AddTemporaryElement(_partElem5);
				_partElem5.Initialize();
			}
			// offset
			_posY += _height/2;
		}
		
		UIElement _line = partsDetailScene.GetUIElement("Line");
		// Unity's truth test also counts a destroyed Line element as absent.
		if(_line)
		{
			// The Line element stretches to the list's total height.
			_line.boundingBox.height = _posY;
			_line.Initialize();
		}
		
		((UIScrollViewScene)partsDetailScene).CalculateViewBoundingBox();		
	}	
	
	void ShowOverviewUI(GunModel gun, int slotNumber)
	{
		string _suffix = " ";
		
		// Slot 0 selects labels ending in "SlotA"; any other slot selects "SlotB".
		if(slotNumber == 0) _suffix = "SlotA";
		else 				_suffix = "SlotB";
		
		string _prefix = "Statistics_OV_";
		
		UIElement _element;
		foreach(SceneElementInformation si in overviewScene.elements)
		{
			_element = si.element;
			// Only dynamic-text labels are considered. Each is matched by full name, e.g.
			// "Statistics_OV_RifleCostSlotA" for slot 0.
			if(_element.hasText &&_element.dynamicText)
			{
				if(_element.name.Equals(_prefix + "RifleLength" + _suffix))
					_element.SetDynamicText(gun.GetOverallLength().ToString("0.00") + " inches");
				else if(_element.name.Equals(_prefix + "RifleWeight" + _suffix))
				{
					string _str = gun.GetWeightString();
					// A weight string starting with "~" turns red. The color is written into the
					// element's style, so every other case must reset it to grey.
					if(_str.StartsWith("~"))
						_element.style.normal.textColor = WarningColor;
					else 
						_element.style.normal.textColor = DefaultColor;
					
					_element.SetDynamicText(_str);
				}
				else if(_element.name.Equals(_prefix + "RifleCost" + _suffix))
					_element.SetDynamicText(gun.gunTotalMSRP.ToString("$0.00"));
				else if(_element.name.Equals(_prefix + "LengthOfPull" + _suffix))
					_element.SetDynamicText(gun.GetLenghtOfPull().ToString("0.00") + " inches");
				else if(_element.name.Equals(_prefix + "NFA" + _suffix))
					_element.SetDynamicText("???");
				else if(_element.name.Equals(_prefix + "CalLegal" + _suffix))
					_element.SetDynamicText("???");
			}
		}
		
		// The overview scene is un-hidden here whether or not any label matched.
		overviewScene.hidden = false;
	}
}
