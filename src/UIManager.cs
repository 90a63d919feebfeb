/*
 * Runs the app's GUI: Start asks the font manager to prepare fonts, and the callback then loads
 * anchors, elements and scene templates from XML, lays them out for the current screen and starts
 * ModeManager. Scenes are picked by name through AppendSceneName, which prefers device and
 * free-build variants. LoadScene shows a scene, and UnloadScene or HideScene remove or hide it.
 * Update redoes the layout when the screen size changes and ticks the loaded scenes. OnGUI draws
 * the loaded scenes, then the overlay scenes held in their own static fields. While inputOnlyScene
 * is set, only that scene updates and gets input, and nearly all of this state is static and
 * shared by every caller.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// MonoBehaviour whose static members form the shared UI registry. Awake stores the instance in
/// singleton, which the dealer-button methods use to hold their per-instance default textures.
/// </summary>
public class UIManager : MonoBehaviour
{
	void Awake()
	{
		// A second instance only logs a warning and then replaces singleton, so the most recently
		// awakened instance wins.
		if (singleton != null)
		{
			Debug.LogWarning("[UIManager] UIManager script already initialized");
		}

		singleton = this;
		Debug.Log("[UIManager] Awake()");
		
		// ===== Init variables
		scenes = new List<UIScene>();
		// These lists must exist before fontLoadedCb runs LoadFromXml, because that method adds to
		// them without creating them.
		loadedScenes = new List<UIScene>();
		inputOnlyScene = null;

		elements = new List<UIElement>();
		anchors = new List<UIAnchor>();

		// Cached so that Update can compare them with Screen every frame to detect a resolution or
		// orientation change.
		screenWidth = Screen.width;
		screenHeight = Screen.height;
		halfScreenWidth = screenWidth * 0.5f;
		halfScreenHeight = screenHeight * 0.5f;
		
		// Defaults kept when the XML root lacks either axis attribute. RecalculateUI reads them to
		// choose which screen side each axis scales by.
		xWidthBased = true;
		yHeightBased = true;

		missingPartImage = (Texture2D)Resources.Load(missingPartImageName);
		// Purchase records in PlayerPrefs only upgrade the compiled flags, and only when the
		// stored value is exactly "true". A missing or different value leaves each flag as
		// declared.
		if (GUNSTRUCTION_FREE && PlayerPrefs.GetString("FullVersionPaid", "false").Equals("true"))
		{
			GUNSTRUCTION_FREE = false;
		}
		if (!GUNSTRUCTION_AR308 && PlayerPrefs.GetString("AR308VersionPaid", "false").Equals("true")) 
		{
			GUNSTRUCTION_AR308 = true;
		}
		if(!GUNSTRUCTION_R700 && PlayerPrefs.GetString("R700VersionPaid", "false").Equals("true"))
		{
			GUNSTRUCTION_R700 = true;
		}
		
		Debug.Log("[UIManager] XML.ImportUI() - Generic scenes");
	}

	void OnApplicationPause(bool pausedStatus)
	{
		if (pausedStatus)
		{
		}
	}

	/// <summary>
	/// Completion callback handed to FontManager.PrepareFonts in Start. Everything that needs fonts
	/// runs here in a fixed order: import the UI, load the watermark, lay out, mark loaded, start
	/// ModeManager, free the splash, then do device setup.
	/// </summary>
	private void fontLoadedCb()
	{
		// LoadFromXml only returns false when the root node can't be loaded, and in that case no
		// anchors, elements or scenes have been added. The failure is logged and setup continues
		// with empty lists.
		if (LoadFromXml() == false)
		{
			Debug.LogError("[UIManager] Failed to import UI - generic scenes");
		}

	// The watermark is loaded once with an empty rect. OnGUI draws it only on the camera-texture
	// path.
	if (!UI_Watermark_Texture) {
			UI_Watermark_Texture = (Texture2D)Resources.Load(UI_Watermark_16x9_Name);
			UI_Watermark_Rect = new Rect(0, 0, 0, 0);
		}

		// Layout is computed before loaded is set and before ModeManager.Load runs, so mode
		// startup finds positions already worked out for the current screen.
		RecalculateUI();
		loaded = true;
		
		ModeManager.Load();

		// The splash stays on screen, drawn by OnGUI, until the UI is ready. Clearing the static
		// reference after destroying it stops OnGUI from drawing it again.
		if (UI_Splash_Texture) {
			DestroyImmediate(UI_Splash_Texture,true);
			UI_Splash_Texture = null;
		}
		
		MiscDeviceSetup();
	}

	private void MiscDeviceSetup()
	{
	}
	
	void Start()
	{	
		// Font preparation runs as a coroutine through ModeManager. The UI is therefore not loaded
		// yet when Start returns, and only fontLoadedCb finishes setup.
		ModeManager.Coroutine(FontManager.Instance.PrepareFonts(fontLoadedCb));
		
		_deviceName = DeviceOptions.Default;
			
		//Force the devicename for testing
		_deviceName = DeviceOptions.iPhone5;

		// Initializes the in-app billing plugin with the stored key.
		Prime31.GoogleIAB.init(UIManager.storedKey);
	}
		
	void Update()
	{
		// Example: rotating from 1136x640 to 640x1136 sets the halves to 320 and 568, and every
		// anchor, element and scene box is recomputed once in that frame.
		if (screenWidth != Screen.width || screenHeight != Screen.height)
		{
			screenWidth = Screen.width;
			screenHeight = Screen.height;
			halfScreenWidth = screenWidth * 0.5f;
			halfScreenHeight = screenHeight * 0.5f;
			RecalculateUI();
		}
		// Guards against running before Awake has created the list.
		if (loadedScenes == null)
		{
			return;
		}
		// ToArray copies the list so scenes loaded or unloaded during an update don't break the
		// loop.
		foreach (UIScene _scene in loadedScenes.ToArray())	//use the arrayized version incase an event or action messes with the list.  Updating happens every frame, so this has got to be fast
		{
			// While a blocking scene is set, only it updates, and every other loaded scene is
			// frozen until that scene is unloaded.
			if (inputOnlyScene == null || _scene == inputOnlyScene)
			{
				_scene.Update();
			}
		}
	}
		
	/// <summary>
	/// Recomputes layout in a fixed order: the scale factors, then anchor positions, then element
	/// boxes, then the extra boxes of the scene types that lay themselves out.
	/// </summary>
	public static void RecalculateUI()
	{
		// Each axis scales by the screen width or height as configured. With xWidthBased false on
		// a 1136x640 screen, scaleX becomes 640, the height.
		if (xWidthBased)
		{
			scaleX = screenWidth;
		}
		else
		{
			scaleX = screenHeight;
		}
		if (yHeightBased)
		{
			scaleY = screenHeight;
		}
		else
		{
			scaleY = screenWidth;
		}
		if (anchors != null)
		{
			foreach (UIAnchor _anchor in anchors)
			{
				_anchor.CalculatePosition();
			}
		}
		if (elements != null)
		{
			foreach (UIElement _element in elements)
			{
				_element.CalculateBoundingBox();
			}
		}
		if (scenes != null)
		{
			foreach (UIScene _scene in scenes)
			{
				// Only DropDown, ScrollView, ImageSelect and PartList scenes have a layout step
				// here; scenes of any other type are skipped.
				switch (_scene.type)
				{
					case UISceneType.DropDown:
						((UIDropDown)_scene).CalculateBoundingBox();
						break;
					case UISceneType.ScrollView:
						((UIScrollViewScene)_scene).CalculateBoundingBox();
						break;
					case UISceneType.ImageSelect:
						((ImageSelectScene)_scene).CalculateBoundingBox();
						break;
					case UISceneType.PartList:
						((PartListScene)_scene).CalculateBoundingBox();
						break;
				}
			}
		}
	}
		
	/// <summary>
	/// Element names act as unique keys here. A null element is ignored, and a duplicate name is
	/// logged and dropped, so the first registration stays.
	/// </summary>
	public static void AddUIElement(UIElement _element)
	{
		if (_element == null)
		{
			return;
		}
		if (FindElement(_element.name) != null)
		{
			Debug.LogWarning("[UIManager] Could not add duplicate UIElement: " + _element.name);
			return;
		}
		elements.Add(_element);
	}
	
	/// <summary>
	/// Tests one scene against a requested name and stores it in _loadedScene when it matches. A
	/// true return means the caller should stop searching. Example with the name "Main", device
	/// iPhone5 and the free build: "Main_iPhone5_L" or "Main_L" ends the search at once, while
	/// "Main_iPhone5" or "Main" is only recorded. Any later match overwrites a recorded candidate,
	/// so among non-final matches the last in list order is kept.
	/// </summary>
	private static bool AppendSceneName(UIScene _scene, string _sceneName, ref UIScene _loadedScene)
	{
		//special handling for name + device
		if ( GUNSTRUCTION_FREE && _deviceName != DeviceOptions.Default && _scene.name.Equals(_sceneName + "_" + _deviceName.ToString() + "_L"))
		{
			_loadedScene = _scene;
			return true;
		}
		// With a device set, the device variant ends the search in the paid build. In the free
		// build it is only recorded, so an "_L" variant later in the list can still win.
		if(_deviceName != DeviceOptions.Default && _scene.name.Equals(_sceneName + "_" + _deviceName.ToString()))
		{
			_loadedScene = _scene;
			if(!GUNSTRUCTION_FREE)
			{
				return true;
			}
		}
		
		//use this special scene if using .L and not loaded one yet
		if(GUNSTRUCTION_FREE && _scene.name.Equals(_sceneName + "_L"))
		{
			_loadedScene = _scene;
			return true;
		}
		//defualt / non-freeverison loaded scene
		if (_scene.name.Equals(_sceneName))
		{
			_loadedScene = _scene;
		}
		return false;
	}
	/// <summary>
	/// Scenes come from the templates built by LoadFromXml. The chosen scene is loaded and
	/// unhidden. _isinputOnlyScene makes it the blocking scene. The overlay helpers pass
	/// _doNotAddToLoadedList because OnGUI draws them through their own fields, which would
	/// otherwise draw them twice.
	/// </summary>
	public static UIScene LoadScene(string _sceneName, bool _isinputOnlyScene = false, bool _doNotAddToLoadedList = false)
	{
		UIScene _loadedScene = null;
		
		foreach (UIScene _scene in scenes)
		{
			if(AppendSceneName(_scene, _sceneName, ref _loadedScene))
			{
				break;
			}
		}
		
		// Returns null when no template matches, and callers that store the result, such as the
		// overlay fields, then stay null.
		if (_loadedScene == null)
		{
			return null;
		}
		
		Debug.Log("[UIManager] LoadScene() - Loading scene: " + _loadedScene.name);
		_loadedScene.Load();
		_loadedScene.hidden = false;
		
		// A new blocking scene replaces any previous one without unloading it.
		if (_isinputOnlyScene)
		{
			inputOnlyScene = _loadedScene;
		}
		if (_doNotAddToLoadedList)
		{
			return _loadedScene;
		}
		loadedScenes.Add(_loadedScene);
		return _loadedScene;
	}
	
	/// <summary>
	/// Searches only loadedScenes, using the same variant rules as LoadScene, and sets hidden to
	/// the given flag. hide defaults to false, so a call with only a name unhides the scene. The
	/// scene stays loaded and in the list either way.
	/// </summary>
	public static void HideScene(string _sceneName, bool hide = false)
	{
		UIScene _loadedScene = null;
		
		foreach(UIScene _scene in loadedScenes)
		{
			if(AppendSceneName(_scene,_sceneName, ref _loadedScene))
			{
				break;
			}
		}
		
		if (_loadedScene != null)
		{
			Debug.Log("[UIManager] HideScene() - Unloading scene from list: " + _sceneName);
			_loadedScene.hidden = hide;
		}
		else
		{
			Debug.Log("[UIManager] HideScene() - Unable to find the " + _sceneName + " scene in the list of loaded scenes");
		}
	}
	
	public static void UnloadScene(string _sceneName)
	{
		UIScene _loadedScene = null;
		
		foreach(UIScene _scene in loadedScenes)
		{
			if(AppendSceneName(_scene, _sceneName, ref _loadedScene))
			{
				break;
			}
		}
		
		if (_loadedScene != null)
		{
			Debug.Log("[UIManager] UnloadScene() - Unloading scene from list: " + _sceneName);
			_loadedScene.hidden = true;
			_loadedScene.Unload();
			// The blocking slot is released so Update and OnGUI stop restricting input to a scene
			// that is gone.
			if (inputOnlyScene == _loadedScene)
			{
				inputOnlyScene = null;
			}
			// A new list is built instead of removing in place. This also drops null entries and
			// every reference to the matched scene, not just the first.
			List<UIScene> _newLoadedScenes = new List<UIScene>();
			foreach (UIScene _scene in loadedScenes)
			{
				if (_scene == null || _scene == _loadedScene)
				{}
				else
				{
					_newLoadedScenes.Add(_scene);
				}
			}
			// The old list object is emptied before the field moves to the new one, so any caller
			// still holding the old list sees it empty.
			loadedScenes.Clear();
			loadedScenes = _newLoadedScenes;
		}
		else
		{
			Debug.Log("[UIManager] UnloadScene() - Unable to find the " + _sceneName + " scene in the list of loaded scenes");
		}
	}

	/// <summary>
	/// Runs for each GUI event. Draw order is the splash, then the loaded scenes, then the overlays
	/// in a fixed sequence, so later overlays appear on top and headsUpScene is drawn last.
	/// </summary>
	public void OnGUI()
	{
		if (UI_Splash_Texture) {
			GUI.DrawTexture(UI_Spash_Texture_Rect, UI_Splash_Texture);
		}

		// In camera-texture mode only the watermark is drawn, into SS_Camera's target texture, and
		// the normal UI is skipped for this event. The previously active render texture is
		// restored before returning.
		if (UIRenderToCameraTexture)
		{
			RenderTexture oldRT = RenderTexture.active;
			Camera ssCamera = GameObject.Find ("SS_Camera").GetComponent<Camera>();
			RenderTexture.active = ssCamera.targetTexture;
			if (UI_Watermark_Texture)
			{GUI.DrawTexture(UI_Watermark_Rect,UI_Watermark_Texture);
			}
			RenderTexture.active = oldRT;
			return;
		}
		
		GUI.skin = guiSkin;
		
		// The skin with scroll bars is used while a touch moved this frame or scroll momentum
		// remains, and the no-bars skin otherwise. Both branches overwrite the guiSkin set just
		// above.
		bool isScrolling = false;
		if (Input.touchCount > 0 && InputManager.MovedThisFrame == true) {
			isScrolling = true;
		}
		if (InputManager.scrollMomentum.magnitude > 0.0f) {
			isScrolling = true;
		}
		if (isScrolling == true) {
			GUI.skin = guiSkin_iPad;
		} else {
			GUI.skin = guiSkin_iPad_NoBars;
		}
		
		//this is a complete hack, but it'll work to fix the text
		//label stuff until they replace GUI with something else.
		GUI.SetNextControlName(hackControlName);
		// An off-screen, zero-size button named hackControlName is emitted every event so that it
		// exists as a focus target.
		GUI.Button(hackControlBoundingBox, GUIContent.none);
		
		// After DropFocus records a name, and while that control still has focus, a dummy button
		// with its name is emitted and focus moves to the hidden control. On the next event the
		// names no longer match, so the record is cleared.
		if (hackCurrentControlName != null)
		{
			if(GUI.GetNameOfFocusedControl().Equals(hackCurrentControlName))
			{
				
				GUI.SetNextControlName(hackCurrentControlName);
				GUI.Button(hackControlBoundingBox, GUIContent.none);
				GUI.FocusControl(hackControlName);
			}
			else
			{
				hackCurrentControlName = null;
			}
		}

		// pressedKey is reset every GUI event and holds a key only during its KeyDown event, so
		// scenes reading it in Display see at most one key per event.
		pressedKey = UnityEngine.KeyCode.None;
		Event e = Event.current;
		if (e != null)
		{
			if (e.type == UnityEngine.EventType.KeyDown)
			{
				pressedKey = e.keyCode;
				if (pressedKey != KeyCode.None)
				{
					Debug.Log ("[UIManager] DisplayScenes() - Key pressed " + pressedKey.ToString() + " " + GUI.GetNameOfFocusedControl());
				}
			}
		}
		
		if (loadedScenes == null)
		{
			return;
		}
		
		
		// While any of these modal overlays is open, no regular loaded scene gets input.
		// partSelectOverlayScene and headsUpScene are not counted.
		bool anyNonEditNonLoadScenes = messageScene != null ||
										confirmationScene != null ||
										uploadingScene != null ||
										downloadingIconScene != null ||
										downloadingScene != null ||
										fullImageScene != null ||
										dealerBuyScene != null;
		
		foreach (UIScene _scene in loadedScenes.ToArray())
		{
				// Otherwise a scene gets input when no blocking scene is set or when it is the
				// blocking scene.
				bool isInputScene = !anyNonEditNonLoadScenes && (inputOnlyScene == null || _scene == inputOnlyScene);
				_scene.Display(isInputScene);
		}
		// Overlays are drawn after the loaded scenes, and each gets input under the blocking-scene
		// rule alone.
		if (partSelectOverlayScene != null)
		{
			partSelectOverlayScene.Display(inputOnlyScene == null || partSelectOverlayScene == inputOnlyScene);
		}
		if (messageScene != null)
		{
			messageScene.Display(inputOnlyScene == null || messageScene == inputOnlyScene);
		}
		if (confirmationScene != null)
		{
			confirmationScene.Display(inputOnlyScene == null || confirmationScene == inputOnlyScene);
		}
		if (uploadingScene != null)
		{
			uploadingScene.Display(inputOnlyScene == null || uploadingScene == inputOnlyScene);
		}
		if (downloadingIconScene != null)
		{
			downloadingIconScene.Display(inputOnlyScene == null || downloadingIconScene == inputOnlyScene);
		}
		if (downloadingScene != null)
		{
			downloadingScene.Display(inputOnlyScene == null || downloadingScene == inputOnlyScene);
		}
		if (dealerBuyScene != null)
		{
			dealerBuyScene.Display(inputOnlyScene == null || dealerBuyScene == inputOnlyScene);
		}
		if (fullImageScene != null)
		{
			fullImageScene.Display(inputOnlyScene == null || fullImageScene == inputOnlyScene);
		}
		if (headsUpScene != null)
		{
			headsUpScene.Display(inputOnlyScene == null || headsUpScene == inputOnlyScene);
		}
	}
		
	/// <summary>
	/// Records the name only when that control currently has focus. OnGUI moves focus off it on a
	/// later pass.
	/// </summary>
	public static void DropFocus(string _name)
	{
		if (GUI.GetNameOfFocusedControl().Equals(_name))
		{
			hackCurrentControlName = _name;
		}
	}
	
	/// <summary>
	/// Linear search by name. With the default Invalid type any type matches. Otherwise an element
	/// with the same name but another type is skipped and the search continues.
	/// </summary>
	public static UIElement GetUIElement(string _name, UIElementType _type = UIElementType.Invalid)
	{
		foreach (UIElement _element in elements)
		{
			if (_element.name.Equals(_name))
			{
				if (_type == UIElementType.Invalid || _type == _element.type)
				{
					return _element;
				}
			}
		}
		return null;
	}
		
	/// <summary>
	/// Scene events are handled here first, and then every event, including those, is passed to
	/// ModeManager.ProcessEvent, whose result is returned.
	/// </summary>
	public static bool ProcessEvent(string _event, string _value = null, string _value2 = null)
	{
		Debug.Log("[UIManager] Processing Event: " + _event + " Data: " + _value);
		switch (_event)
		{
		case "LoadScene":
			LoadScene(_value);
			break;
		case "LoadBlockingScene":
			LoadScene(_value, true);
			break;
		case "UnloadScene":
			UnloadScene(_value);
			break;
		case "HideScene":
			HideScene(_value, true);
			break;
		case "UnhideScene":
			HideScene(_value, false);
			break;
		// _value2 is replaced by the value stored when the confirmation box opened, so the mode
		// handler receives that context and not the caller's.
		case "ConfirmBoxResult":
			_value2 = CONFIRMATIONBOX_EVENT_VALUE2;
			break;
		}
		return ModeManager.ProcessEvent(_event, _value, _value2);
	}
	
	/// <summary>
	/// Showing starts the device activity indicator and loads the full or icon-only scene as a
	/// blocking scene outside loadedScenes, and a repeated show call reuses an open scene. Hiding
	/// stops the indicator and unloads and clears both variants.
	/// </summary>
	public static void DisplayDownloadingScene(bool _show, bool _iconOnly = false)
	{
		if (_show)
		{
			Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Large);
			Handheld.StartActivityIndicator();
			// The scene name depends on the gun type. For AR15 it is "Downloading_Scene"; any
			// other type T gives "DownloadingT_Scene".
			string gunSceneSuffix = string.Empty;
			if ( SceneManager.GunType == "AR15" ) {
				gunSceneSuffix = "_Scene";
			}
			else{
				gunSceneSuffix = SceneManager.GunType +  "_Scene";
			}
			if (!_iconOnly && downloadingScene == null)
			{
				downloadingScene = LoadScene(downloadingSceneName + gunSceneSuffix, true, true);
				
				// A tip label gets the next tip text, but only if it exists and is a UILabel.
				UIElement _element = downloadingScene.GetUIElement("LoadingScreenTip");
				if(_element != null)
				{
					UILabel _label = _element as UILabel;
					if(_label != null)
					{
						_label.SetDynamicText(SceneManager.GetNextTip());
					}
				}
			}
			else if (_iconOnly && downloadingIconScene == null)
			{
				downloadingIconScene = LoadScene(downloadingIconSceneName, true, true);
			}
			
			// The analytics call runs on every non-icon show call, even when the scene was already
			// open.
			if ( !_iconOnly ) {
				SplytUtils.DisplayDownloadScene();
			}
		}
		else
		{
			Handheld.StopActivityIndicator();
			if (downloadingScene != null)
			{
				UnloadSpecialScene(downloadingScene);
			}
			downloadingScene = null;
			if (downloadingIconScene != null)
			{
				UnloadSpecialScene(downloadingIconScene);
			}
			downloadingIconScene = null;
		}
	}
	
	/// <summary>
	/// Loads the scene once as a blocking scene outside loadedScenes. Hiding unloads it and clears
	/// the field.
	/// </summary>
	public static void DisplayUploadingScene(bool _show)
	{
		if (_show)
		{
			if (uploadingScene == null)
			{
				uploadingScene = LoadScene(uploadingSceneName, true, true);
			}
		}
		else
		{
			if (uploadingScene != null)
			{
				UnloadSpecialScene(uploadingScene);
			}
			uploadingScene = null;
		}
	}
	
	/// <summary>
	/// Must be run as a coroutine. It opens the scene once, finds the Reticle_Reticle label,
	/// creates a texture the size of the label's box and waits for the reticle download into that
	/// texture. On error only a log is written and the scene stays open. On success the texture
	/// becomes the label's image for all states. The request's WWW is disposed in both cases.
	/// </summary>
	public static IEnumerator DisplayFullImageScene(string imageFileName)
	{
		if (fullImageScene == null)
		{
			UILabel largeImage = null;
			fullImageScene = LoadScene(fullImageSceneName, true, true);
			foreach (SceneElementInformation elementInfo in fullImageScene.elements)
			{
				UIElement element = elementInfo.element;
				if (element.name.Equals("Reticle_Reticle"))
				{
					largeImage = (UILabel)element;
				}
			}
			
			// The size is taken from the label's current box, so a 512x384 box gives a 512x384
			// texture, which is handed to the query.
			Texture2D imageData = new Texture2D((int)largeImage.boundingBox.width, (int)largeImage.boundingBox.height);
			DownloadRequest request = WebUtils.ReticleImageQuery(imageFileName, imageData);
			yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());
			
			if (!string.IsNullOrEmpty(request.error))
			{
				Debug.LogError("[UIManager] DownloadFullImageScene failed to load image error " + request.error);
			}
			else
			{
				largeImage.SetDynamicLabel(imageData, true, true, true);
			}
			request.www.Dispose();
		}
	}
	
	/// <summary>
	/// The label's dynamic texture was created with new Texture2D in DisplayFullImageScene, so it
	/// is destroyed here before the scene is unloaded.
	/// </summary>
	public static void CloseFullImageScene()
	{
		if (fullImageScene != null)
		{
			foreach (SceneElementInformation elementInfo in fullImageScene.elements)
			{
				UIElement element = elementInfo.element;
				if (element.name.Equals("Reticle_Reticle"))
				{
					UILabel largeImage = (UILabel)element;
					Texture2D texture = largeImage.GetDynamicLabel(true, true, true);
					GameObject.DestroyImmediate(texture);
				}
			}
			UnloadSpecialScene(fullImageScene);
			fullImageScene = null;
		}
	}
	
	/// <summary>
	/// Opens the overlay once, non-blocking and outside loadedScenes. The conflict label shows only
	/// when showConflicts is true, the name label shows _buttonImage, and the button's press events
	/// are replaced by _event alone. The button's normal label is saved for
	/// SelectPartSelectOverlay. A call while the overlay is open changes nothing.
	/// </summary>
	public static void DisplayPartSelectOverlay(Texture2D _buttonImage, UIEvent _event, bool showConflicts = false)
	{
		if (partSelectOverlayScene == null)
		{
			UILabel _conflictDisplay = null;
			UILabel _nameDisplay = null;
			UIButton _button = null;
			partSelectOverlayScene = LoadScene(partSelectOverlaySceneName, false, true);
			foreach (SceneElementInformation elementInfo in partSelectOverlayScene.elements)
			{
				UIElement element = elementInfo.element;
			
				if (element.name.Equals("PartSelect_Overlay_Conflict_Label"))
				{
					_conflictDisplay = (UILabel)element;
					_conflictDisplay.hidden = !showConflicts;
				}
				if (element.name.Equals("PartSelect_Overlay_Label"))
				{
					_nameDisplay = (UILabel)element;
					_nameDisplay.SetDynamicLabel(_buttonImage, true, true, true);
				}
				if (element.name.Equals("PartSelect_Overlay_Button"))
				{
					_button = (UIButton)element;
					_button.pressEvents.Clear();
					_button.pressEvents.Add(_event);
					partSelectOverlay_DefaultLabel = _button.GetDynamicLabel(true);
				}			
			}
		}
	}
	
	/// <summary>
	/// Selected copies the button's hover texture into all three states. Unselected restores only
	/// the normal state from the saved label.
	/// </summary>
	public static void SelectPartSelectOverlay(bool _selected)
	{
		if (partSelectOverlayScene != null)
		{
			UIButton _button = null;
			foreach (SceneElementInformation elementInfo in partSelectOverlayScene.elements)
			{
				UIElement element = elementInfo.element;
				if (element.name.Equals("PartSelect_Overlay_Button"))
				{
					_button = (UIButton)element;
					if (_selected)
					{
						Texture2D _texture = _button.GetDynamicLabel(false, true, false);
						_button.SetDynamicLabel(_texture, true, true, true);
					}
					else
					{
						_button.SetDynamicLabel(partSelectOverlay_DefaultLabel, true);
					}
				}
			}
		}
	}
	
	public static void ClosePartSelectOverlay()
	{
		// Deselecting first restores the normal label from the saved texture before that reference
		// is cleared below; the other order would lose the saved label.
		UIManager.SelectPartSelectOverlay(false);
		if (partSelectOverlayScene != null)
		{
			UnloadSpecialScene(partSelectOverlayScene);
		}
		partSelectOverlayScene = null;
		partSelectOverlay_DefaultLabel = null;
	}
	
	/// <summary>
	/// Opens the buy scene once as a blocking scene. From the Buy_DealerLink01 button, its normal,
	/// hover and pressed textures and first press event are saved on the singleton, each only if
	/// not already saved. Buttons whose names start with Buy_DealerLink01 to 06 are collected in
	/// scene order, and each dealer then fills the next button.
	/// </summary>
	public static void DisplayBuyScene(ref Dictionary<Dealer, string> dealers, string name, string manu, string category, string msrp, int isHeroPart)
	{
		if (dealerBuyScene == null)
		{
			SplytUtils.BuyPart(name, category, manu, msrp, isHeroPart);
			
			dealerBuyScene = LoadScene(dealerBuySceneName, true, true);
			foreach (SceneElementInformation elementInfo in dealerBuyScene.elements)
			{
				UIElement element = elementInfo.element;				
				if (element.name.StartsWith("Buy_DealerLink01"))
				{
					if (singleton.DealerButton_Default_Nrml == null)
					{
						singleton.DealerButton_Default_Nrml = ((UIButton)element).GetDynamicLabel(true);
					}
					if (singleton.DealerButton_Default_Hover == null)
					{
						singleton.DealerButton_Default_Hover = ((UIButton)element).GetDynamicLabel(false, true);
					}
					if (singleton.DealerButton_Default_Pressed == null)
					{
						singleton.DealerButton_Default_Pressed = ((UIButton)element).GetDynamicLabel(false, false, true);
					}
					if (singleton.DealerButton_Default_Event == null)
					{
						singleton.DealerButton_Default_Event = ((UIButton)element).pressEvents[0];
					}
					UIManager.DealerButtons.Add((UIButton)element);
				}
				if (element.name.StartsWith("Buy_DealerLink02"))
				{
					UIManager.DealerButtons.Add((UIButton)element);
				}
				if (element.name.StartsWith("Buy_DealerLink03"))
				{
					UIManager.DealerButtons.Add((UIButton)element);
				}
				if (element.name.StartsWith("Buy_DealerLink04"))
				{
					UIManager.DealerButtons.Add((UIButton)element);
				}
				if (element.name.StartsWith("Buy_DealerLink05"))
				{
					UIManager.DealerButtons.Add((UIButton)element);
				}
				if (element.name.StartsWith("Buy_DealerLink06"))
				{
					UIManager.DealerButtons.Add((UIButton)element);
				}
			}
			
			if (dealers != null)
			{
				int i = 0;
				foreach (KeyValuePair<Dealer, string> kvp in dealers)
				{
					// Each used button shows the dealer logo on all states, is unhidden, and gets
					// a single LaunchDealerLink event.
					UIManager.DealerButtons[i].SetDynamicLabel(kvp.Key.GetLogo(), true, true, true);
					UIManager.DealerButtons[i].hidden = false;
					UIManager.DealerButtons[i].pressEvents.Clear();
					string _eventData = string.Empty;
					if (!string.IsNullOrEmpty(kvp.Key.dealerPreURL))
					{
						// Event data is comma-separated: name, category, manu, msrp, URL, dealer
						// name. With the prefix "p/" and the value "item/1", the URL field is
						// "p/item/1"; with no prefix it is just "item/1".
						_eventData = name + "," + category + "," + manu + "," + msrp + "," + kvp.Key.dealerPreURL + kvp.Value + "," + kvp.Key.name;
					}
					else
						_eventData = name + "," + category + "," + manu + "," + msrp + "," + kvp.Value + "," + kvp.Key.name;
					UIManager.DealerButtons[i].pressEvents.Add(new UIEvent("LaunchDealerLink", _eventData));
					i++;
					// Stops once every collected button is used, so with six buttons a seventh
					// dealer is never shown.
					if (i >= DealerButtons.Count)
					{
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// The scene is the same template object the next LoadScene returns, so each collected button
	/// is reset to the saved default textures and event and hidden. The list is then emptied and
	/// the saved hover, pressed and event defaults are cleared, which DisplayBuyScene captures
	/// again.
	/// </summary>
	public static void CloseDealerBuyScene()
	{
		foreach (UIButton _button in UIManager.DealerButtons)
		{
			_button.SetDynamicLabel(singleton.DealerButton_Default_Nrml, true);
			_button.SetDynamicLabel(singleton.DealerButton_Default_Hover, false, true);
			_button.SetDynamicLabel(singleton.DealerButton_Default_Pressed, false, false, true);
			_button.hidden = true;
			_button.pressEvents.Clear();
			_button.pressEvents.Add(singleton.DealerButton_Default_Event);
		}
		UIManager.DealerButtons.Clear();
		singleton.DealerButton_Default_Hover = null;
		singleton.DealerButton_Default_Hover = null;
		singleton.DealerButton_Default_Pressed = null;
		singleton.DealerButton_Default_Event = null;
		if (dealerBuyScene != null)
		{
			UnloadSpecialScene(dealerBuyScene);
		}
		dealerBuyScene = null;
	}
	/// <summary>
	/// Fills the scene only when it first opens: the text block, the link button with its text and
	/// a single LaunchURL event, and the image on all states. Returns true even when the scene was
	/// already open and nothing changed.
	/// </summary>
	public static bool DisplayHeadsUpScene(string _textBox, string _url, string _urlText, Texture2D image)
	{
		if(headsUpScene == null)
		{
			headsUpScene = LoadScene(headsUpScenename, false, true);
			foreach (SceneElementInformation elementInfo in headsUpScene.elements)
			{
				UIElement element = elementInfo.element;
				if (element.name.StartsWith("HeadsUp_TextBlock"))
				{
					UILabel tempLabel = ((UILabel)element);
					tempLabel.SetDynamicText(_textBox);
				}
				if (element.name.StartsWith("HeadsUp_Link"))
				{
					UIButton tempButton = (UIButton)element;
					tempButton.SetDynamicText(_urlText);
					tempButton.pressEvents.Clear();
					tempButton.pressEvents.Add(new UIEvent("LaunchURL", _url));
				}
				if (element.name.StartsWith("HeadsUp_ImageBlock"))
				{
					UILabel tempLabel = ((UILabel)element);
					tempLabel.SetDynamicLabel(image, true, true, true);
				}
			}
		}
		return true;
	}
	
	public static void CloseHeadsUpScene()
	{
		if(headsUpScene != null)
		{
			UnloadSpecialScene(headsUpScene);
			headsUpScene = null;
		}
	}
	
	/// <summary>
	/// Allows one box at a time, returning false if a box is already open or the text is null.
	/// Returns true once it tries to load, even if no template matched. _eventValue2 is kept for
	/// ProcessEvent's ConfirmBoxResult.
	/// </summary>
	public static bool DisplayConfirmationScene(string _dynamicText, string _eventValue2 = null)
	{
		if (confirmationScene == null && _dynamicText != null)
		{
			confirmationScene = UIManager.LoadScene(confirmationSceneName, true, true);
			if (confirmationScene != null)
			{
				CONFIRMATIONBOX_EVENT_VALUE2 = _eventValue2;
				foreach (SceneElementInformation elementInfo in confirmationScene.elements)
				{
					if (elementInfo.element.name.Equals(confirmationSceneTextName))
					{
						// The label is kept in a static field so GetConfirmationSceneText can read
						// what the box shows.
						confirmationSceneText = (UILabel)elementInfo.element;
						break;
					}
				}
				if (confirmationSceneText != null)
				{
					confirmationSceneText.SetDynamicText(_dynamicText);
				}
			}
			return true;
		}
		return false;
	}
	
	public static void CloseConfirmationScene()
	{
		if (confirmationScene != null)
		{
			UnloadSpecialScene(confirmationScene);
		}
		confirmationScene = null;
	}
	
	/// <summary>
	/// Closes any confirmation box first, then opens the message box once and sizes it to its text.
	/// Pass one sizes the label, and pass two moves and stretches the frame pieces to fit.
	/// </summary>
	public static void DisplayMessageScene(string _dynamicText, string _eventName = "CloseMessageBox", string _eventValue = "")
	{
		CloseConfirmationScene();
		if (messageScene == null && _dynamicText != null)
		{
			messageScene = UIManager.LoadScene(messageSceneName, true, true);
			if (messageScene != null)
			{
				UILabel _label = null;
				float _y = 0.0f;
				float _minWidth = 0.0f;
				float _maxWidth = 0.0f;
				foreach (SceneElementInformation elementInfo in messageScene.elements)
				{
					UIElement element = elementInfo.element;
					switch(element.name)
					{
						case messageSceneTextName:
							Debug.Log ("[UIManager] DisplayMessageScene: " + _dynamicText);
							_label = (UILabel)element;
							_label.SetDynamicText(_dynamicText);
							_label.RecalculateHeight();
							_y = _label.displayBoundingBox.y;
							// The width is the style's maximum text width plus 30, centred by x =
							// -width/2. Text needing 270 gives a width of 300 and x of -150.
							_label.style.CalcMinMaxWidth(_label.content, out _minWidth, out _maxWidth);
							_maxWidth += 30; //padding
							_label.displayBoundingBox.width = _maxWidth;
							_label.displayBoundingBox.x = -_maxWidth / 2;
							break;
					}
				}
				// _newY is the text's bottom edge, and the exit button, lines and backgrounds are
				// placed relative to it.
				float _newY = _y + _label.displayBoundingBox.height;
				foreach (SceneElementInformation elementInfo in messageScene.elements)
				{
					UIElement element = elementInfo.element;
					switch(element.name)
					{
						case messageSceneExitButtonNameiPhone:
						case messageSceneExitButtonName:
							// The elements are modified in place and reused on later displays, so
							// their original layout values are captured once, on first display.
							// Without this each display would offset from already shifted values.
							// With text at y 40 and height 60, _newY is 100, and an exit button
							// originally at 20 moves to 120.
							if (originalMessageExitY == -1.0f)
							{
								originalMessageExitY = element.displayBoundingBox.y;
							}
							UIButton _exitButton = (UIButton)element;
							_exitButton.pressEvents.Clear();
							_exitButton.pressEvents.Add(new UIEvent(_eventName, _eventValue));
							_exitButton.displayBoundingBox.y = _newY + originalMessageExitY;
							break;
						case "MessageBox_OrangeLine01":
						case "MessageBox_Lines01":
							if (originalMessageBottomY == -1.0f)
							{
								originalMessageBottomY = element.displayBoundingBox.y;
							}
							element.displayBoundingBox.y = _newY + originalMessageBottomY;
							element.displayBoundingBox.width = _maxWidth;
							element.displayBoundingBox.x = -_maxWidth / 2;
							break;
						// Backgrounds grow to _newY plus their original height and take the text
						// width, centred the same way.
						case "MessageBox_Border":
						case "MessageBox_FlatGrey01":
							if (originalMessageHeight == -1.0f)
							{
								originalMessageHeight = element.displayBoundingBox.height;
							}
							element.displayBoundingBox.height = _newY + originalMessageHeight;
							element.displayBoundingBox.width = _maxWidth;
							element.displayBoundingBox.x = -_maxWidth / 2;
							break;
					}
				}
			}
		}
	}
	
	public static void CloseMessageScene()
	{
		if (messageScene != null)
		{
			UnloadSpecialScene(messageScene);
		}
		messageScene = null;
	}
	
	/// <summary>
	/// Returns null unless a confirmation box is open and its label was found.
	/// </summary>
	public static string GetConfirmationSceneText()
	{
		if (confirmationScene == null || confirmationSceneText == null)
		{
			return null;
		}
		return confirmationSceneText.text;
	}

	/// <summary>
	/// Defaults captured from the first dealer button by DisplayBuyScene, which CloseDealerBuyScene
	/// uses to reset every collected button.
	/// </summary>
	private Texture2D DealerButton_Default_Nrml;
	private Texture2D DealerButton_Default_Hover;
	private Texture2D DealerButton_Default_Pressed;
	private UIEvent DealerButton_Default_Event;

	/// <summary>
	/// Unloads an overlay kept outside loadedScenes, so there is no list to rebuild. It still
	/// releases the blocking slot when this scene held it.
	/// </summary>
	private static void UnloadSpecialScene(UIScene _scene)
	{
		if (_scene == null)
		{
			return;
		}
		if (inputOnlyScene == _scene)
		{
			inputOnlyScene = null;
		}
		_scene.Unload();
	}

	/// <summary>
	/// _ignore skips one instance by reference, so an anchor can look for a different anchor with
	/// its own name.
	/// </summary>
	public static UIAnchor FindAnchor(string _name, UIAnchor _ignore = null)
	{
		if (anchors == null)
		{
			return null;
		}
		foreach (UIAnchor _anchor in anchors)
		{
			if (_anchor == _ignore)
			{
				continue;
			}
			if (_anchor.name.Equals(_name))
			{
				return _anchor;
			}
		}
		return null;
	}

	/// <summary>
	/// Used by AddUIElement for its duplicate check. _ignoreElement skips one instance by
	/// reference.
	/// </summary>
	public static UIElement FindElement(string _name, UIElement _ignoreElement = null)
	{
		if (elements == null)
		{
			return null;
		}
		foreach (UIElement _element in elements)
		{
			if (_element == _ignoreElement)
			{
				continue;
			}
			if (_element.name.Equals(_name))
			{
				return _element;
			}
		}
		return null;
	}

	/// <summary>
	/// Reads Data/UI, or Data/UI_Duracoat when GUNSTRUCTION_DURACOAT is set, expecting a UI root.
	/// The three passes mean anchors are always created before elements, and elements before
	/// scenes, whatever order the sections appear in the file. Bad nodes and unknown types are
	/// skipped.
	/// </summary>
	public static bool LoadFromXml()
	{
		XmlNode _rootNode = null;
		if (GUNSTRUCTION_DURACOAT)
		{
			_rootNode = XML.LoadRootXmlNodeFromFile("Data/UI_Duracoat", "UI");
		}
		else
		{
			_rootNode = XML.LoadRootXmlNodeFromFile("Data/UI", "UI");
		}
		if (_rootNode == null)
		{
			return false;
		}
		// The axis settings change only when both attributes exist. The comparison is
		// case-sensitive, so "true" counts as false.
		if (_rootNode.Attributes["xWidthBased"] != null && _rootNode.Attributes["yHeightBased"] != null)
		{
			xWidthBased = _rootNode.Attributes["xWidthBased"].Value.Equals("True");
			yHeightBased = _rootNode.Attributes["yHeightBased"].Value.Equals("True");
		}

		foreach (XmlNode _anchorsNode in _rootNode.ChildNodes)
		{
			if (XML.InvalidXmlNode(_anchorsNode, "UIAnchors"))
			{
				continue;
			}
			foreach (XmlNode _anchorNode in _anchorsNode.ChildNodes)
			{
				if (XML.InvalidXmlNode(_anchorNode, "UIAnchor"))
				{
					continue;
				}
				// Anchors are ScriptableObjects, so they are created through CreateInstance and
				// not with new.
				UIAnchor _anchor = ScriptableObject.CreateInstance<UIAnchor>();
				if (_anchor == null)
				{
					continue;
				}
				if (_anchor.LoadFromXml(_anchorNode))
				{
					anchors.Add(_anchor);
				}
			}
		}

		foreach (XmlNode _elementsNode in _rootNode.ChildNodes)
		{
			if (XML.InvalidXmlNode(_elementsNode, "UIElements"))
			{
				continue;
			}
			foreach (XmlNode _elementNode in _elementsNode.ChildNodes)
			{
				if (XML.InvalidXmlNode(_elementNode, "UIElement"))
				{
					continue;
				}
				// Elements without a type attribute are skipped silently, unlike unknown types,
				// which log a warning.
				if (_elementNode.Attributes["type"] == null)
				{
					continue;
				}
				string _typeName = _elementNode.Attributes["type"].Value;
				UIElementType _type = UIElementType.Invalid;
				switch (_typeName)
				{
				case "Label":
					_type = UIElementType.Label;
					break;
				case "Button":
					_type = UIElementType.Button;
					break;
				case "TextField":
					_type = UIElementType.TextField;
					break;
				case "ScrollBar":
					_type = UIElementType.ScrollBar;
					break;
				case "Animation":
					_type = UIElementType.Animation;
					break;
				case "Slider":
					_type = UIElementType.Slider;
					break;
				case "Texture":
					_type = UIElementType.Texture;
					break;
				default:
					Debug.LogWarning("[UIManager] Unable to load UIElement " + _typeName + " - invalid type");
					// continue inside the switch moves to the next XML node, skipping creation.
					continue;
				}
				// Initialize runs only after a successful LoadFromXml. Elements are added here
				// without the duplicate-name check AddUIElement applies.
				UIElement _element = UIElement.Create(_type, null);
				if (_element != null && _element.LoadFromXml(_elementNode))
				{
					_element.Initialize();
					elements.Add(_element);
				}
				else
				{
					Debug.LogWarning("[UIManager] Unable to load UIElement " + _typeName + " - invalid xml data");
				}
			}
		}

		foreach (XmlNode _scenesNode in _rootNode.ChildNodes)
		{
			if (XML.InvalidXmlNode(_scenesNode, "UIScenes"))
			{
				continue;
			}
			foreach (XmlNode _sceneNode in _scenesNode.ChildNodes)
			{
				if (XML.InvalidXmlNode(_sceneNode, "UIScene"))
				{
					continue;
				}
				if (_sceneNode.Attributes["type"] == null)
				{
					continue;
				}
				string _typeName = _sceneNode.Attributes["type"].Value;
				UISceneType _type = UISceneType.Invalid;
				switch (_typeName)
				{
				case "Normal":
					_type = UISceneType.Normal;
					break;
				case "ScrollView":
					_type = UISceneType.ScrollView;
					break;
				case "ImageSelect":
					_type = UISceneType.ImageSelect;
					break;
				case "PartList":
					_type = UISceneType.PartList;
					break;
				case "DropDown":
					_type = UISceneType.DropDown;
					break;
				case "FilterScene":
					_type = UISceneType.FilterScene;
					break;
				case "LoadScene":
					_type = UISceneType.LoadScene;
					break;
				case "SaveScene":
					_type = UISceneType.SaveScene;
					break;
				default:
					Debug.LogWarning("[UIManager] Unable to load UIScene " + _typeName + " - invalid type");
					continue;
				}
				// Scene templates are built once here and reused by every later LoadScene call.
				UIScene _scene = UIScene.Create(_type);
				if (_scene != null && _scene.LoadFromXml(_sceneNode))
				{
					_scene.Initialize();
					scenes.Add(_scene);
				}
				else
				{
					Debug.LogWarning("[UIManager] Unable to load UIScene " + _typeName + " - invalid xml data");
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Tells whether the pointer is over visible UI. y is flipped against screenHeight to match GUI
	/// rects, so on a 640-high screen y 600 is tested as 40. Each visible loaded scene is asked
	/// first, then Normal scenes also check each visible input-consuming element. Overlays outside
	/// loadedScenes aren't checked.
	/// </summary>
	public static bool UIConsumesInput()
	{
		Vector2 _mousePosition = InputManager.mousePosition;
		_mousePosition.y = screenHeight - _mousePosition.y;
		foreach (UIScene _scene in loadedScenes)
		{
			if (_scene == null || _scene.hidden)
			{
				continue;
			}
			if (_scene.UISceneConsumesInput(_mousePosition))
			{
				return true;
			}
			if (_scene.type != UISceneType.Normal)
			{
				continue;
			}
			foreach (SceneElementInformation elementInfo in _scene.elements)
			{
				if (elementInfo == null)
				{
					continue;
				}
				UIElement _element = elementInfo.element;
				if (_element == null || _element.hidden || !_element.consumesInput)
				{
					continue;
				}
				if (_element.GetScreenBoundingBox().Contains(_mousePosition))
				{
					return true;
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Default turns off device-suffixed lookups in AppendSceneName. Any other value supplies the
	/// suffix through ToString, so iPhone5 looks for "Name_iPhone5".
	/// </summary>
	public enum DeviceOptions
	{
		Default,
		iPhone4,
		iPhone5,
		iPad,
	}
	
	public static bool GUNSTRUCTION_DURACOAT = false; 
	public static string GUNSTRUCTION_VERSION = "3.5";
	public static string GUNSTRUCTION_VERSION_IOS = "4.0";
	public static string GUNSTRUCTION_VERSION_IOS_HD = "4.0";
	public static string GUNSTRUCTION_VERSION_ANDROID = "4.5";
	public static string GUNSTRUCTION_VERSION_ANDROID_HD = "4.5";
	/// <summary>
	/// Starts true; Awake clears it from a purchase record, and while true AppendSceneName prefers
	/// "_L" scene variants.
	/// </summary>
	public static bool GUNSTRUCTION_FREE = true;
	public static bool GUNSTRUCTION_AR308  = false;
	public static bool GUNSTRUCTION_R700  = false;
	public static bool GUNSTRUCTION_SOLSANIA = false;
	public static bool GUNSTRUCTION_ADSUPPORT = true;
	
	private const string APP_ID = "YOUR_APP_ID";
	private const string LOCAL_PUSH_MESSAGE1 = "Come and Make Them!"; 
	private const string LOCAL_PUSH_MESSAGE3 = "Wouldn't you rather be building ARs?"; 
	private const string LOCAL_PUSH_MESSAGE7 = "We give away an AR every month. Shouldn't you be working on an entry?"; 
	private const string LOCAL_PUSH_BUTTON_PROMPT = "Launch"; 
	
	public static Texture2D missingPartImage = null;
	
		public bool loaded = false;
	
		public static bool xWidthBased;
		public static bool yHeightBased;
	
		public static List<UIScene> scenes;
		public static List<UIScene> loadedScenes;
		/// <summary>
		/// Set by LoadScene's blocking flag and cleared by UnloadScene and UnloadSpecialScene.
		/// </summary>
		public static UIScene inputOnlyScene;
	
		public static List<UIElement> elements;
		public static List<UIAnchor> anchors;
	
		public static float screenWidth;
		public static float screenHeight;
		public static float halfScreenWidth;
		public static float halfScreenHeight;
		/// <summary>
		/// Set by RecalculateUI to the screen width or height, according to xWidthBased and
		/// yHeightBased.
		/// </summary>
		public static float scaleX;
		public static float scaleY;
	
		public const string missingPartImageName = "UI/UI_But_Blank";
		
		private static UIManager singleton = null;
	
		private const string downloadingSceneName = "Downloading";
	private const string downloadingIconSceneName = "DownloadingIcon_Scene";
	private const string uploadingSceneName = "Downloading_Scene";
	private const string confirmationSceneName = "ConfirmBox_Scene";
	private const string confirmationSceneTextName = "ConfirmBox_Text";
	private const string messageSceneName = "MessageBox_Scene";
	private const string messageSceneTextName = "MessageBox_Text";
	private const string fullImageSceneName = "Reticle_Scene";
	private const string partSelectOverlaySceneName = "PartSelect_Overlay_Scene";
	private const string headsUpScenename = "HeadsUp_Scene";
	private const string dealerBuySceneName = "Buy_Scene";
	private static UIScene downloadingScene = null;
	private static UIScene downloadingIconScene = null;
	private static UIScene uploadingScene = null;
	private static UIScene confirmationScene = null;
	private static UILabel confirmationSceneText = null;
	private static UIScene messageScene = null;
	/// <summary>
	/// Set by DisplayConfirmationScene and substituted as _value2 for ConfirmBoxResult events.
	/// </summary>
	public static string CONFIRMATIONBOX_EVENT_VALUE2 = null;
	private const string messageSceneExitButtonName = "MessageBox_Exit";
	private const string messageSceneExitButtonNameiPhone = "MessageBox_Exit_iPhone5";
	public const string MESSAGE_SCENE_EXIT_BUTTON_EVENT = "CloseMessageBox";
	private static UIScene dealerBuyScene = null;
	private static UIScene headsUpScene = null;
	
	public static bool UnsupportedDevice = false;
	public static bool UIRenderToCameraTexture = false;


	private static UIScene fullImageScene = null;
	public static UIScene partSelectOverlayScene = null;
	private static Texture2D partSelectOverlay_DefaultLabel = null;
	
	
	public GUISkin guiSkin;
	public GUISkin guiSkin_iPad;
	public GUISkin guiSkin_iPad_NoBars;
	public GUISkin guiSkin_iPadMini;
	public GUISkin guiSkin_iPadMini_NoBars;
	public static KeyCode pressedKey;
	

	public static Texture2D UI_Watermark_Texture = null;
	public static string UI_Watermark_16x9_Name = "UI/UI_Watermark_16x9";
	public static string UI_Watermark_1x1_Name = "UI/UI_Watermark_1x1";
	public static Texture2D UI_Splash_Texture = null;
	public static string UI_Splash_iPad_Name = "ApIcons/SplashPage_01_4x3";
	public static string UI_Splash_iPhone16x9_Name = "ApIcons/SplashPage_01_16x9";

	public static Rect UI_Watermark_Rect;
	public static Rect UI_Spash_Texture_Rect;

	public static AssetBundle vendorLogos = null;
	public static AssetBundle camoSwatches = null;
	
	/// <summary>
	/// Start assigns iPhone5, so device-variant lookups use that suffix.
	/// </summary>
	public static UIManager.DeviceOptions _deviceName = UIManager.DeviceOptions.Default;
	
	public const string hackControlName = "None";
	public static string hackCurrentControlName = null;
	
	/// <summary>
	/// Placed at x -100 with zero size so the focus-target buttons are never visible.
	/// </summary>
	private static Rect hackControlBoundingBox = new Rect(-100,0,0,0);

	
	/// <summary>
	/// -1 means the original layout value hasn't been captured yet; DisplayMessageScene fills these
	/// once.
	/// </summary>
	private static float originalMessageBottomY = -1.0f;
	private static float originalMessageExitY = -1.0f;
	private static float originalMessageHeight = -1.0f;
	/// <summary>
	/// Buttons of the open buy scene in collection order, emptied by CloseDealerBuyScene.
	/// </summary>
	private static List<UIButton> DealerButtons = new List<UIButton>();
	
	private const string storedKey = "YOUR_GOOGLE_PLAY_LICENSE_KEY";
}
