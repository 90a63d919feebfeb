/*
 * Stages the current gun model in a lit room for photos, lets the user adjust the camera field of
 * view, three lights, the background, camera filters and the gun's position and rotation, and
 * captures a screenshot cropped to a chosen aspect to save or share. Enter and Resume place the
 * camera and call LoadUI, which loads a set of UI scenes and binds their elements to fields by
 * name; Suspend, Exit and UnloadUI undo that. Update runs each frame and copies slider values into
 * the lights, camera and background colour, and drags the gun while the mouse button is held.
 * ProcessEvent routes UI events, while presets read from a per-gun, per-device XML file are
 * applied through Set_ methods that parse pipe- and comma-separated strings. A capture goes
 * through TakeScreenshot_Pre, which points SS_Camera at the shared render texture, then the
 * TakeScreenshot coroutine, which reads the crop at end of frame and hands the texture to a writer
 * callback that frees it.
 */
using Prime31;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Facebook.Unity;

public class PhotoMode : Mode
{
	#region Member Variables
	/// <summary>
	/// Camera settings name that SetInitialCamera passes to
	/// CameraManager.SetTargetFromCameraSettings whenever the mode is entered or resumed.
	/// </summary>
	private const string initialCameraName	= "Cam_GunPorn";
	/// <summary>
	/// These scene names go to UIManager.LoadScene in LoadUI and UnloadScene in UnloadUI, and
	/// several also serve as case labels for the HideScene event, so renaming a scene means
	/// changing both the UI data and these constants.
	/// </summary>
	private const string initialSceneName	= "Photo_Main";
	private const string watermarkSceneName = "Photo_Watermark";
	private const string cameraSceneName	= "Photo_Camera";
	private const string lightSceneName		= "Photo_Lights";
	private const string movegunSceneName	= "Photo_Movegun";
	private const string backgroundSceneName= "Photo_Background";
	private const string presetsSceneName	= "Photo_Presets";
	/// <summary>
	/// The filter dropdown scene; DropdownSelectionChanged matches it by StartsWith on the event
	/// value, while DropdownToggleChanged compares it exactly with the first pipe-separated part.
	/// </summary>
	private const string dropDownSceneName	= "CamFX_Sort_DropDown";
	private const string backgroundDropDownSceneName	= "Photo_backgroundDropDown";
	private const string presetsDropDownSceneName		= "Photo_presetDropDown";
	/// <summary>
	/// Share menu scene that PhotoTakeScreenshot toggles and that TakeScreenshot_Pre and CanExit
	/// hide.
	/// </summary>
	private const string photoShareMenu 	= "Photo_Capture_ShareMenu_Android";

	/// <summary>
	/// The prompt text doubles as the key that ConfirmBoxResult switches on, so the text that
	/// GetConfirmationSceneText returns must equal this constant exactly for a "Yes" answer to
	/// leave the mode.
	/// </summary>
	private const string backPromptMessage	= "Are you sure you want to exit?\n\nYour Photo Mode changes\nwill not be saved.";

	/// <summary>
	/// Event name handed to DisplayMessageScene; when the message scene sends it back, ProcessEvent
	/// closes that scene and returns true.
	/// </summary>
	private const string SAVE_TO_CAMERA_ROLL = "SaveRoll";
	private const string savingToCameraRoll	 = "Saved Screenshot to your Camera Roll.";
	

	/// <summary>
	/// ExplodeManager group name. While the photo mode is inside this group, dragging, resetting
	/// and saving act on explodeParent instead of gunParent.
	/// </summary>
	private const string photoExplodeGroup = "PhotoExplodeGroups";

	// Static UI stuff
	private static AndroidJavaClass 	jUnityPlayer;
	/// <summary>
	/// The Android Java handles are static: the constructor creates each one only when it is still
	/// null and later instances reuse them, which is what lets the static WriteToInstagram call the
	/// class held in jChocoInstagram.
	/// </summary>
	private static AndroidJavaObject 	jUnityActivity;
	private static AndroidJavaClass		jChocoInstagram;

	/// <summary>
	/// Scene handles are reassigned on each LoadUI; UnloadUI unloads the scenes by name rather than
	/// through these fields.
	/// </summary>
	private UIScene photoScene;
	private UIScene cameraScene;
	private UIScene lightScene;
	private UIScene movegunScene;
	private UIScene backgroundScene;
	private UIScene presetsScene;

	/// <summary>
	/// Mode buttons are set up as toggles that a touch cannot switch off; UnloadUI and the
	/// HideScene event clear their state, and both null-check them because they are bound only when
	/// LoadUI finds matching element names.
	/// </summary>
	private UIButton camera_Button;
	private UIButton moveGun_Button;
	private UIButton lights_Button;
	private UIButton filters_Button;
	private UIButton presets_Button;
	private UIButton room_Button;

	/// <summary>
	/// Filter instances in dropdown order. LoadUI rebuilds the list, Update ticks each one every
	/// frame, presets match entries by FXName, and screenshots copy each onto SS_Camera.
	/// </summary>
	private List<CameraFX> camFX = new List<CameraFX>();
	/// <summary>
	/// False after ToggleFilters has moved the effects off the main camera; the Filters and
	/// PhotoTakeScreenshot events toggle it back on before doing their own work.
	/// </summary>
	private bool filtersEnabled = true;

	/// <summary>
	/// Set from Camera.main in LoadUI; it is static because the static TakeScreenshot path relies
	/// on SS_Camera having copied its settings in TakeScreenshot_Pre.
	/// </summary>
	private static Camera mainCamera;
	private Light directionalLight;
	private Light fillLight;
	/// <summary>
	/// mainLight and fillLight are looked up by name inside the active background, so
	/// roomLoadFinished fetches them again after each background swap; lowResLight is found by a
	/// scene-wide name search.
	/// </summary>
	private Light mainLight;
	private Light lowResLight;
	private UIDropDown camFXDropDown;

	// Camera UI
	private UISlider fovSlider;

	// Light UI
	private UILabel directionSwatchLabel;
	private UILabel mainSwatchLabel;
	private UILabel fillSwatchLabel;

	// Size Mult used for upping the resolution of the screenshot
	private static int	screenShotSize_Mult = 1;
	
	/// <summary>
	/// The screenshot crop in screen pixels: Aspect_X and Aspect_Y give a corner, Aspect_W and
	/// Aspect_H the size. Example: a 800x450 box centred 100,50 from an anchor at 560,315 gives
	/// Aspect_X = 560+100-400 = 260 and Aspect_Y = 315+50-225 = 140. TakeScreenshot multiplies all
	/// four by screenShotSize_Mult.
	/// </summary>
	public static float Aspect_X;
	public static float Aspect_Y;
	public static float Aspect_W;
	public static float Aspect_H;

	/// <summary>
	/// Only one of these aspect frames is visible after an aspect event, and
	/// TakeScreenshot_Analytics names the aspect after whichever one is not hidden.
	/// </summary>
	private UILabel	ScreenShot_16x9;
	private UILabel	ScreenShot_1x1;
	private UILabel ScreenShot_16x10;

	/// <summary>
	/// The sliders hold the authoritative light values: Update copies them into the lights every
	/// frame, and Set_LightValues parses preset text straight into sliderValue through out
	/// parameters.
	/// </summary>
	private UISlider directionalSlider_R;
	private UISlider directionalSlider_G;
	private UISlider directionalSlider_B;
	private UISlider directionalIntensity;

	private UISlider mainSlider_R;
	private UISlider mainSlider_G;
	private UISlider mainSlider_B;
	private UISlider mainIntensity;

	private UISlider fillSlider_R;
	private UISlider fillSlider_G;
	private UISlider fillSlider_B;
	private UISlider fillIntensity;

	/// <summary>
	/// Each toggle button shows "X" when its light is enabled and empty text when it is off,
	/// matching the light's state at LoadUI and after each toggle event.
	/// </summary>
	private UIButton dirToggleButton;
	private UIButton mainToggleButton;
	private UIButton fillToggleButton;

	/// <summary>
	/// The share menu scene; CanExit and TakeScreenshot_Pre dereference it, so LoadUI must have run
	/// first.
	/// </summary>
	private UIScene photoShareMenuScene;

	// MoveGun UI
	private bool moveGun;
	/// <summary>
	/// Move and rotate are exclusive: each toggle event clears the other flag, and Update checks
	/// moveGun before rotateGun.
	/// </summary>
	private bool rotateGun;

	private UIButton rotateGunButton;
	private UIButton moveGunButton;

	/// <summary>
	/// gunParent is the parent of the current gun's root part and explodeParent the object of the
	/// photo explode group; Suspend and Exit zero both local transforms so other modes see the
	/// model at its origin.
	/// </summary>
	private GameObject gunParent;
	private GameObject explodeParent;

	/// <summary>
	/// Gun pose saved by Suspend and put back by Resume.
	/// </summary>
	private Vector3 storedGunPosition;
	private Quaternion storedGunRotation;

	/// <summary>
	/// Suspend clones the settings' orbit into storedOrbit, and Resume clones it back into the
	/// settings before CameraManager applies them.
	/// </summary>
	CameraSettings storedCameraSettings = new CameraSettings();
	OrbitCameraInfo storedOrbit = new OrbitCameraInfo();

	/// <summary>
	/// Room_Node holds the instantiated environment; roomLoadFinished destroys its old children and
	/// parents the new room under it.
	/// </summary>
	GameObject RoomNode;

	/// <summary>
	/// currentBackground holds the environment asset name. LoadUI finds the child of Room_Node by
	/// this name, and ChangeBackground starts a download only when the requested name differs from
	/// it.
	/// </summary>
	private Transform ActiveBackground; 
	private string currentBackground = "ENV_Flat";

	/// <summary>
	/// Dropdown scenes cast to UIDropDown; their GetValue results feed ChangeBackground,
	/// Preset_Load_Current and the analytics calls.
	/// </summary>
	private UIDropDown backgroundDropDown;
	private UIDropDown presetsDropDown;

	/// <summary>
	/// Background colour sliders are shown only for the "NONE" background, yet Update writes them
	/// into the camera's background colour every frame.
	/// </summary>
	private UISlider background_Color_R;
	private UISlider background_Color_G;
	private UISlider background_Color_B;
	private UILabel Background_Color_Label;

	/// <summary>
	/// The R, G and B caption labels that ChangeBackground shows and hides together with the colour
	/// sliders.
	/// </summary>
	private List<UILabel>	background_Color_Labels = new List<UILabel>();

	/// <summary>
	/// Render texture that TakeScreenshot_Pre assigns as SS_Camera's target and that TakeScreenshot
	/// reads the crop from.
	/// </summary>
	public static RenderTexture myRenderTexture;

	/// <summary>
	/// The callback receives the captured texture and owns it; each writer in this class destroys
	/// it once encoded.
	/// </summary>
	public delegate void TakeScreenshotCallback(Texture2D myTexture2D);

	/// <summary>
	/// Texture that ShareGunFacebook encodes for upload and WriteToFacebookWeb destroys afterwards.
	/// </summary>
	private static Texture2D Texture2D_FacebookTemp;
	#endregion

	#region Facebook

	// FACEBOOK WEB CALL - NEW

	private static string callbackGuid = string.Empty;

	/// <summary>
	/// Stores the guid in static state and starts the upload coroutine, returning true before the
	/// upload ends; the result arrives in WriteToFacebookWeb. A second call before that callback
	/// overwrites callbackGuid.
	/// </summary>
	public static bool ShareGunFacebook(string _guid)
	{
		callbackGuid = _guid;

		ModeManager.Coroutine(Backpack.UploadScreenshotToWeb(WriteToFacebookWeb, Texture2D_FacebookTemp.EncodeToPNG(),callbackGuid));

		return true;
	}
	
	public static void WriteToFacebookWeb(string _screenshotLocation)
	{
		// The upload callback passes the literal "FAILED" instead of a location when the upload
		// did not succeed.
		if(_screenshotLocation.Equals("FAILED"))
		{
			Debug.Log("FACEBOOK: Uploading screenshot to web failed!");
		}
		else
		{
			// With UIManager.GUNSTRUCTION_SOLSANIA set, the post links to a fixed page; otherwise
			// it links to WebUtils.ShareURL for the stored guid. Both attach
			// WebUtils.ScreenshotURL of the uploaded location.
			if(UIManager.GUNSTRUCTION_SOLSANIA)
			{
				WebUtils.PostShareToFacebook("http://www.partner-site.example/", WebUtils.ScreenshotURL(_screenshotLocation) );
			}
			else
			{
				WebUtils.PostShareToFacebook( WebUtils.ShareURL(callbackGuid), WebUtils.ScreenshotURL(_screenshotLocation) );
			}
		}

		// Cleanup runs on both success and failure, so the temporary texture and guid never
		// outlive one share.
		GameObject.Destroy(Texture2D_FacebookTemp);
		callbackGuid = string.Empty;
	}
	#endregion


	/// <summary>
	/// The render texture takes the screen size times screenShotSize_Mult with a 24-bit depth
	/// buffer; for example, a multiplier of 2 on a 1920x1080 screen gives a 3840x2160 texture.
	/// </summary>
	public PhotoMode() : base (ModeType.PhotoMode)
	{
		// x needs to be width, y to be height.
		myRenderTexture = new RenderTexture( Screen.width * screenShotSize_Mult, Screen.height * screenShotSize_Mult, 24, RenderTextureFormat.ARGB32);
		// Creating the texture here means it exists before any capture, since TakeScreenshot_Pre
		// only assigns it.
		myRenderTexture.Create();
		
		// Static UI stuff
        if ( jUnityPlayer == null )
		{
            jUnityPlayer  = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		}
        if ( jUnityActivity == null )
		{
			jUnityActivity = jUnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		}
		if ( jChocoInstagram == null )
		{
           	jChocoInstagram = new AndroidJavaClass("com.chocolapps.instagram");
		}

       	jChocoInstagram.CallStatic("registerMainActivity", jUnityActivity  );
		// Not sure if you need to do this every time, but it seems cheap enough.
	}


	[DllImport ("__Internal")]
	public static extern void preparinstagram(float x, float y);

	#region Mode Info Overrides
	/// <summary>
	/// Order matters: the gun check runs before any setup, and the state becomes Active only after
	/// LoadUI, so CanExit refuses exit requests that arrive during setup.
	/// </summary>
	public override void Enter ()
	{
		base.Enter ();
		
		Debug.Log("[PhotoMode] Enter()");

		// Forced, since CanExit refuses a mode that is not Active yet; LoadUI needs a gun.
		if ( GunModel.currentGun == null )
		{
			Debug.Log("[PhotoMode] Current gun is null - exitting mode");
			ModeManager.ExitCurrentMode(true);
			return;
		}

		// The camera must be placed before LoadUI, because LoadUI seeds the FOV slider from
		// mainCamera.fieldOfView and Update writes that slider back every frame.
		SetInitialCamera();

		LoadUI();

		state = ModeState.Active;
	}

	/// <summary>
	/// Saves the gun pose and camera, leaves the explode group and resets both parents to the
	/// origin, then unloads the UI, so the next mode finds the gun assembled and untransformed.
	/// </summary>
	public override void Suspend(ModeType _nextModeType)
	{
		Debug.Log("[PhotoMode] Suspend()");

		// Saved before the reset below; Resume puts these back.
		storedGunPosition = gunParent.transform.localPosition;
		storedGunRotation = gunParent.transform.localRotation;

		storedCameraSettings = CameraManager.GetCurrentCameraSettings();
		storedOrbit.Clone(storedCameraSettings.orbit);

		if(ExplodeManager.InExplodeGroup(photoExplodeGroup))
		{
			ExplodeManager.ExitExplodeGroup(photoExplodeGroup);
		}

		// Both parents are reset because the explode group may have moved explodeParent separately
		// from gunParent.
		gunParent.transform.localPosition = Vector3.zero;
		gunParent.transform.localRotation = Quaternion.identity;
		explodeParent.transform.localPosition = Vector3.zero;
		explodeParent.transform.localRotation = Quaternion.identity;

		UnloadUI();

		state = ModeState.Suspended;
	}

	/// <summary>
	/// SetInitialCamera first sets the target and orbit, then the stored orbit overrides it, so the
	/// user's view comes back rather than the default one.
	/// </summary>
	public override void Resume(ModeType _previousModeType)
	{
		Debug.Log("[PhotoMode] Resume()");

		SetInitialCamera();

		// Only gunParent is restored; Suspend left the explode group, so the model resumes
		// assembled.
		gunParent.transform.localPosition = storedGunPosition;
		gunParent.transform.localRotation = storedGunRotation;
		
		// Copies the saved orbit back into the settings before CameraManager applies them and
		// snaps.
		storedCameraSettings.orbit.Clone(storedOrbit);
		CameraManager.SetOrbitInfoFromCameraSettings(storedCameraSettings);
		CameraManager.SnapToTarget(true);

		LoadUI();
		
		state = ModeState.Active;
	}

	/// <summary>
	/// Never lets the manager exit directly. When Active it shows the confirmation dialog and
	/// returns false; the actual exit happens when ConfirmBoxResult receives "Yes" and calls
	/// ExitCurrentMode(true).
	/// </summary>
	public override bool CanExit()
	{
		Debug.Log("[PhotoMode] CanExit()");
		
		if(state != ModeState.Active) { return false; }

		// Hiding the share menu keeps it from staying open beneath the dialog.
		UIManager.DisplayConfirmationScene(backPromptMessage);

		photoShareMenuScene.hidden = true;
		
		return false;
	}

	/// <summary>
	/// Leaves the explode group and resets the gun, loads the default preset, turns SSAO off, then
	/// runs Update once so the preset's slider values reach the lights and camera before the UI
	/// that holds those sliders is unloaded.
	/// </summary>
	public override void Exit ()
	{
		base.Exit ();
		Debug.Log("[PhotoMode] Exit()");

		// Enter found no gun and set nothing up
		if ( gunParent == null ) { return; }

		if(ExplodeManager.InExplodeGroup(photoExplodeGroup))
		{
			ExplodeManager.ExitExplodeGroup(photoExplodeGroup);
		}

		gunParent.transform.localPosition = Vector3.zero;
		gunParent.transform.localRotation = Quaternion.identity;
		explodeParent.transform.localPosition = Vector3.zero;
		explodeParent.transform.localRotation = Quaternion.identity;

		state = ModeState.Exitting;

		// The chosen preset name must exist in the preset XML for the current gun and device;
		// otherwise nothing is applied.
		if ( WebUtils.LowRes() == true )
		{
			Preset_Load_Current("LOW RESOLUTION");
		}
		else
		{
			Preset_Load_Current("FLAT ROOM");
		}

		// SSAO is switched off on every exit, whatever the preset set.
		CameraManager.TurnOffSSAO();
		
		Update();
		
		UnloadUI();
	}
	#endregion

	#region Gameplay
	/// <summary>
	/// Aims the camera from the named settings, makes the gun model node the orbit target, snaps
	/// straight to it and sets OrbitMode(false).
	/// </summary>
	public void SetInitialCamera()
	{
		CameraManager.SetTargetFromCameraSettings(initialCameraName);
		CameraManager.SetOrbitTargetFromTransform(SceneUtils.GetGunModelNodeTransform(),null,null,null);
		CameraManager.SnapToTarget(true);
		CameraManager.OrbitMode(false);
	}

	/// <summary>
	/// Precondition: LoadUI has bound every slider, swatch label and light, since each is used here
	/// without a null check.
	/// </summary>
	public override void Update()
	{
		// NB: right now, all the controls are just based off the photo mode's UIscene
		// at some point when the actual UI stuff gets cleaned up, this should be changed.
		// That is, update should only do part of whats here.

		mainCamera.fieldOfView = fovSlider.sliderValue;

		directionalLight.color = new Color(directionalSlider_R.sliderValue, directionalSlider_G.sliderValue,directionalSlider_B.sliderValue, 1);
		mainLight.color = new Color(mainSlider_R.sliderValue, mainSlider_G.sliderValue,mainSlider_B.sliderValue, 1);
		fillLight.color = new Color(fillSlider_R.sliderValue, fillSlider_G.sliderValue,fillSlider_B.sliderValue, 1);

		directionalLight.intensity = directionalIntensity.sliderValue;
		mainLight.intensity = mainIntensity.sliderValue;
		fillLight.intensity = fillIntensity.sliderValue;

		// Update the swatch label to show the current light color
		Texture2D swatchText = null;
		// A one-element array fits because each swatch texture was created 1x1 in LoadUI;
		// SetPixels needs exactly width times height colours, and the label's existing texture is
		// rewritten and applied.
		Color[] colorArray = new Color[1];

		colorArray[0] = directionalLight.color;
		swatchText = directionSwatchLabel.GetDynamicLabel(true, false, false);
		swatchText.SetPixels(colorArray);
		swatchText.Apply();
		directionSwatchLabel.SetDynamicLabel(swatchText,true, false, false);

		colorArray[0] = mainLight.color;
		swatchText = mainSwatchLabel.GetDynamicLabel(true, false, false);
		swatchText.SetPixels(colorArray);
		swatchText.Apply();
		mainSwatchLabel.SetDynamicLabel(swatchText,true, false, false);

		colorArray[0] = fillLight.color;
		swatchText = fillSwatchLabel.GetDynamicLabel(true, false, false);
		swatchText.SetPixels(colorArray);
		swatchText.Apply();
		fillSwatchLabel.SetDynamicLabel(swatchText,true, false, false);

		// Update the Background
		mainCamera.backgroundColor = new Color(background_Color_R.sliderValue,background_Color_G.sliderValue,background_Color_B.sliderValue,1.0f);

		#region Move Gun Update
		// Dragging acts only while the left mouse button is down and, when the model is exploded,
		// on explodeParent instead of gunParent.
		if(InputManager.leftMouseButton.down)
		{
			GameObject moveObj = null;
		
			if(ExplodeManager.InExplodeGroup(photoExplodeGroup))
			{
				moveObj = explodeParent;
			}
			else
			{
				moveObj = gunParent;
			}
			
			
			if(moveGun)
			{
				// Moves along the camera's right and up axes so the drag follows the screen; the
				// mouse delta is scaled by 8, so a delta of (0.01, 0) shifts the object 0.08 units
				// along the camera's right.
				Vector3 horizontalMove	= mainCamera.transform.right;
				Vector3 verticalMove	= mainCamera.transform.up;
				moveObj.transform.position += horizontalMove * InputManager.mouseDelta.x *8.0f;
				moveObj.transform.position += verticalMove * InputManager.mouseDelta.y *8.0f;
			}
			else if(rotateGun)
			{
				// Rotates about the object's own position: the y delta turns it about the camera's
				// up axis and the negated x delta about its right axis, at 16 degrees per unit;
				// for example, an x delta of 0.5 gives -8 degrees about the right axis.
				Vector3 horizontalAxis	= mainCamera.transform.right;
				Vector3 verticalAxis	= mainCamera.transform.up;
				moveObj.transform.RotateAround(moveObj.transform.position, verticalAxis,InputManager.mouseDelta.y *16.0f);
				moveObj.transform.RotateAround(moveObj.transform.position, horizontalAxis,-InputManager.mouseDelta.x *16.0f);
			}
		}
		#endregion

		#region Cam FX
		// Each filter gets a per-frame tick, whether or not its UI is showing.
		foreach(CameraFX fx in camFX)
		{
			fx.Update();
		}
		#endregion
	}

	/// <summary>
	/// Searches the environment and its active descendants, the root included, and returns the
	/// Light of the first Transform whose name matches; it returns null when nothing matches or
	/// when that object has no Light.
	/// </summary>
	private Light GetLightByName(Transform _inEnvironment, string _name)
	{
		Transform[] children = _inEnvironment.GetComponentsInChildren<Transform>();
		
		foreach(Transform child in children)
		{
			if(child.gameObject.name == _name )
			{
				return child.GetComponent<Light>();
			}
		}
		
		return null;
	}
	
	#region UI Management
	/// <summary>
	/// Lights are gathered first because most slider setup below reads their current values. If no
	/// main camera exists it returns before binding anything, and Update would then find its fields
	/// unset.
	/// </summary>
	protected override void LoadUI()
	{
		#region Get Lights
		mainCamera = Camera.main;
		if(mainCamera == null)
		{
			Debug.LogError("[PhotoMode] Could not find the Main Camera");
			return ;
		}
		
		// On the first load, the default background "ENV_Flat" has to be a child of Room_Node
		// already, since this lookup does not start a download.
		RoomNode = GameObject.Find("Room_Node");
		
		
		ActiveBackground = RoomNode.transform.FindChild(currentBackground);
		
		directionalLight = CameraManager.CameraDirectionalLight;
		// The fill light is the child named "PornFill" and the main light the one named
		// "PornFill_Back" inside the active background.
		fillLight = GetLightByName(ActiveBackground, "PornFill");
		mainLight = GetLightByName(ActiveBackground, "PornFill_Back");
		
		// A scene-wide lookup; Get_LightValues and Set_LightValues save and restore its enabled
		// flag.
		lowResLight = GameObject.Find("LowResLight").GetComponent<Light>();
		#endregion
		
		// Elements are bound by splitting their names on '_': the second word picks the kind and
		// the third the slot. For example, "Photo_Button_Camera" becomes
		// ["Photo","Button","Camera"] and binds camera_Button.
		photoScene = UIManager.LoadScene(initialSceneName, false);		
		foreach(SceneElementInformation element in photoScene.elements)
		{
			UIElement uiElement = element.element;			
			string[] nameWords = uiElement.name.Split('_');
			
			// Names with fewer than three words, or with an unknown third word, are ignored.
			if(nameWords.Length > 2 && nameWords[1].Equals("Button"))
			{
				switch (nameWords[2])
				{
				case "Camera":	camera_Button	= (UIButton)uiElement;		camera_Button.Toggle_Button = true; camera_Button.Toggle_CanOff = false;break;
				case "MoveGun":	moveGun_Button	= (UIButton)uiElement;		moveGun_Button.Toggle_Button = true; moveGun_Button.Toggle_CanOff = false;break;
				case "Lights":	lights_Button	= (UIButton)uiElement;		lights_Button.Toggle_Button = true; lights_Button.Toggle_CanOff = false;break;
				case "Filters":	filters_Button	= (UIButton)uiElement;		filters_Button.Toggle_Button = true; filters_Button.Toggle_CanOff = false;break;
				case "Presets":	presets_Button	= (UIButton)uiElement;		presets_Button.Toggle_Button = true; presets_Button.Toggle_CanOff = false;break;
				case "Background":room_Button	= (UIButton)uiElement;		room_Button.Toggle_Button = true; room_Button.Toggle_CanOff = false;break;
				default:break;
				}
			}	
			else if(nameWords.Length > 2 && nameWords[1].Equals("Aspect"))
			{
				switch (nameWords[2])
				{
				// 16x9 is the default aspect: its frame is shown and its bounding box sets the
				// crop, while the 1x1 and 16x10 frames start hidden.
				case "16x9":	ScreenShot_16x9	= (UILabel)uiElement;		ScreenShot_16x9.hidden = false;	// setup the bounding box (that is, the actual screenshot dimensions).
					Aspect_W = ScreenShot_16x9.displayBoundingBox.width;
					Aspect_H = ScreenShot_16x9.displayBoundingBox.height;
					Aspect_X = ScreenShot_16x9.anchor.position.x + ScreenShot_16x9.displayBoundingBox.center.x - (Aspect_W/2);
					Aspect_Y = ScreenShot_16x9.anchor.position.y + ScreenShot_16x9.displayBoundingBox.center.y - (Aspect_H/2);
					
					// The watermark is a quarter of the crop width and a quarter of that in
					// height. Example: Screen 1920x1080, Aspect_X 0, Aspect_Y 60, Aspect_W 1920
					// gives a 480x120 rect at x = 1920-0-480 = 1440 and y = 1080-60-120 = 900.
					UIManager.UI_Watermark_Texture 		= (Texture2D)Resources.Load(UIManager.UI_Watermark_16x9_Name);
					UIManager.UI_Watermark_Rect.width 	= Aspect_W * 0.25f;
					UIManager.UI_Watermark_Rect.height 	= UIManager.UI_Watermark_Rect.width * 0.25f;
					UIManager.UI_Watermark_Rect.x 		= Screen.width	- Aspect_X	- UIManager.UI_Watermark_Rect.width;
					UIManager.UI_Watermark_Rect.y 		= Screen.height	- Aspect_Y	- UIManager.UI_Watermark_Rect.height;
					
					break;
				case "1x1":		ScreenShot_1x1	= (UILabel)uiElement;		ScreenShot_1x1.hidden = true;	break;
				case "16x10":	ScreenShot_16x10= (UILabel)uiElement;		ScreenShot_16x10.hidden = true;	break;
				default:break;
				}
			}
		}
		
		// Load the Watermark
		UIManager.LoadScene(watermarkSceneName, false);
		
		#region CamFX and Camera
		// The FOV slider starts at the camera's current field of view, so opening the mode does
		// not change the view.
		cameraScene = UIManager.LoadScene(cameraSceneName, false);
		
		foreach(SceneElementInformation element in cameraScene.elements)
		{
			switch (element.element.name)
			{
			case "Photo_Camera_FOV":
				fovSlider = (UISlider)element.element;
				fovSlider.sliderValue = mainCamera.fieldOfView;
				break;
			}
		}
		
		// Hide the camera Scene
		cameraScene.hidden = true;
		#endregion
		
		#region Lights
		// Each light control is seeded from its light, because Update writes every slider back
		// into the lights each frame, and an unseeded slider would overwrite the lighting.
		lightScene = UIManager.LoadScene(lightSceneName, false);
		lightScene.hidden = true;
		
		foreach(SceneElementInformation element in lightScene.elements)
		{
			switch (element.element.name)
			{
			case "Photo_Dir_Toggle":
				dirToggleButton = (UIButton)element.element;
				
				// The toggle's text mirrors the light's enabled state at load time.
				if(directionalLight.enabled)
				{
					dirToggleButton.SetDynamicText("X");
				}
				else
				{
					dirToggleButton.SetDynamicText(string.Empty);
				}
				
				break;		
			case "Photo_Dir_Swatch":
				directionSwatchLabel = (UILabel)element.element;
				// The 1x1 swatch textures are created here once; Update afterwards only rewrites
				// the texture it gets back from the label.
				Texture2D dirSwatchText = new Texture2D(1,1);
				Color[] dirColorArray = new Color[1];
				dirColorArray[0] = directionalLight.color;
				dirSwatchText.SetPixels(dirColorArray);
				dirSwatchText.Apply();
				directionSwatchLabel.SetDynamicLabel(dirSwatchText,true, false, false);
				break;
			case "Photo_Directional_R":
				directionalSlider_R = (UISlider)element.element;
				directionalSlider_R.sliderValue = directionalLight.color.r;
				break;
			case "Photo_Directional_G":
				directionalSlider_G = (UISlider)element.element;
				directionalSlider_G.sliderValue = directionalLight.color.g;
				break;
			case "Photo_Directional_B":
				directionalSlider_B = (UISlider)element.element;
				directionalSlider_B.sliderValue = directionalLight.color.b;
				break;
			case "Photo_Dir_Intensity":
				directionalIntensity = (UISlider)element.element;
				directionalIntensity.sliderValue = directionalLight.intensity;
				break;
			case "Photo_Main_Toggle":
				mainToggleButton = (UIButton)element.element;
				
				if(mainLight.enabled)
				{
					mainToggleButton.SetDynamicText("X");
				}
				else
				{
					mainToggleButton.SetDynamicText(string.Empty);
				}
				
				break;		
			case "Photo_Main_Swatch":
				mainSwatchLabel = (UILabel)element.element;
				Texture2D mainSwatchText = new Texture2D(1,1);
				Color[] mainColorArray = new Color[1];
				mainColorArray[0] = mainLight.color;
				mainSwatchText.SetPixels(mainColorArray);
				mainSwatchText.Apply();
				mainSwatchLabel.SetDynamicLabel(mainSwatchText,true, false, false);
				break;
			case "Photo_Main_R":
				mainSlider_R = (UISlider)element.element;
				mainSlider_R.sliderValue = mainLight.color.r;
				break;
			case "Photo_Main_G":
				mainSlider_G = (UISlider)element.element;
				mainSlider_G.sliderValue = mainLight.color.g;
				break;
			case "Photo_Main_B":
				mainSlider_B = (UISlider)element.element;
				mainSlider_B.sliderValue = mainLight.color.b;
				break;
			case "Photo_Main_Intensity":
				mainIntensity = (UISlider)element.element;
				mainIntensity.sliderValue = mainLight.intensity;
				break;
			case "Photo_Fill_Toggle":
				fillToggleButton = (UIButton)element.element;
				
				if(fillLight.enabled)
				{
					fillToggleButton.SetDynamicText("X");
				}
				else
				{
					fillToggleButton.SetDynamicText(string.Empty);
				}
				
				break;		
			case "Photo_Fill_Swatch":
				fillSwatchLabel = (UILabel)element.element;
				Texture2D fillSwatchText = new Texture2D(1,1);
				Color[] fillColorArray = new Color[1];
				fillColorArray[0] = fillLight.color;
				fillSwatchText.SetPixels(fillColorArray);
				fillSwatchText.Apply();
				fillSwatchLabel.SetDynamicLabel(fillSwatchText,true, false, false);
				break;
			case "Photo_Fill_R":
				fillSlider_R = (UISlider)element.element;
				fillSlider_R.sliderValue = fillLight.color.r;
				break;
			case "Photo_Fill_G":
				fillSlider_G = (UISlider)element.element;
				fillSlider_G.sliderValue = fillLight.color.g;
				break;
			case "Photo_Fill_B":
				fillSlider_B = (UISlider)element.element;
				fillSlider_B.sliderValue = fillLight.color.b;
				break;
			case "Photo_Fill_Intensity":
				fillIntensity = (UISlider)element.element;
				fillIntensity.sliderValue = fillLight.intensity;
				break;
			}
		}
		#endregion
		#endregion
		
		#region The Camera FX Instances
		// SelectingForcesToggleOn is set so that picking a filter in this dropdown also ticks its
		// checkbox.
		camFXDropDown = (UIDropDown)UIManager.LoadScene(dropDownSceneName, false);
		camFXDropDown.hidden = true;
		camFXDropDown.SelectingForcesToggleOn = true;
		
		// Rebuilt on every LoadUI: UnloadUI has unloaded the earlier instances' scenes.
		camFX.Clear();
		// The order of these additions is the order of the dropdown entries and of every loop over
		// camFX.
		camFX.Add(new CameraFX_VignetteAndChromaticAberration());
		camFX.Add(new CameraFX_ColorCorrection());
		camFX.Add(new CameraFX_ContrastEnhance());
		camFX.Add(new CameraFX_Noise());
		camFX.Add(new CameraFX_Grayscale());
		camFX.Add(new CameraFX_Fisheye());
		camFX.Add(new CameraFX_Bloom());
		camFX.Add(new CameraFX_Sepia());
		
		// Each entry's checkbox starts from that filter's own enabled state.
		foreach( CameraFX fx in camFX)
		{
			camFXDropDown.AddSelection(fx.DisplayName, fx.GetEnabledState());	
		}
		#endregion
		
		#region Move Camera
		// Depends on GunModel.currentGun, which Enter has already checked for null.
		gunParent = GunModel.currentGun.rootPart.transform.parent.gameObject;
		
		// Grab the PhotoMode Explode Group;
		ExplodeGroup pmExplodeGroup = ExplodeManager.GetExplodeGroup(photoExplodeGroup);
		
		// Without the group, explodeParent keeps whatever it held before, and later explode events
		// rely on it.
		if(pmExplodeGroup != null)
		{
			explodeParent = pmExplodeGroup.gameObject;
		}
		else
		{
			Debug.LogError("[PhotoMode] Could not find the ExplodeGroup named PhotoExplodeGroups");
		}
		
		
		movegunScene = UIManager.LoadScene(movegunSceneName, false);
		
		// Move-gun elements are bound by their third underscore word, "Rotate" or "Move"; names
		// with fewer than three words are skipped, as are those whose fourth word is "Label", so
		// "X_Gun_Rotate" binds and "X_Gun_Rotate_Label" does not.
		foreach(SceneElementInformation element in movegunScene.elements)
		{
			UIElement uiElement = element.element;
			
			string[] nameWords = uiElement.name.Split('_');
			
			if(nameWords.Length < 3 )
				continue;
			
			// Both move and rotate start off each time the UI loads, with cleared button text.
			if(nameWords.Length > 3 && uiElement.name.Split('_')[3].Equals("Label"))
				continue;
			
			switch (nameWords[2])
			{
			case "Rotate":
				rotateGunButton = (UIButton)uiElement;
				rotateGunButton.SetDynamicText(string.Empty);
				rotateGun = false;
				break;
			case "Move":
				moveGunButton = (UIButton)uiElement;
				moveGunButton.SetDynamicText(string.Empty);
				moveGun = false;
				break;
			}
		}
		
		// Hide the camera Scene
		movegunScene.hidden = true;
		#endregion
		
		#region Background
		backgroundScene = UIManager.LoadScene(backgroundSceneName, false);
		backgroundScene.hidden = true;
		
		// All background colour controls start hidden; ChangeBackground shows them only for
		// "NONE".
		foreach(SceneElementInformation element in backgroundScene.elements)
		{
			switch (element.element.name)
			{
			case "Photo_Background_Color_R":
				background_Color_R = (UISlider)element.element;
				background_Color_R.sliderValue = mainCamera.backgroundColor.r;
				background_Color_R.hidden = true;
				
				break;
			case "Photo_Background_Color_G":
				background_Color_G = (UISlider)element.element;
				background_Color_G.sliderValue = mainCamera.backgroundColor.g;
				background_Color_G.hidden = true;
				break;
			case "Photo_Background_Color_B":
				background_Color_B = (UISlider)element.element;
				background_Color_B.sliderValue = mainCamera.backgroundColor.b;
				background_Color_B.hidden = true;
				break;
			case "Photo_Background_Color_Label":
				Background_Color_Label = (UILabel)element.element;
				Background_Color_Label.hidden = true;
				break;
			case "Photo_Background_Color_RLabel":
			case "Photo_Background_Color_GLabel":
			case "Photo_Background_Color_BLabel":
				// Labels are appended on every LoadUI call and the list is never cleared here, so
				// each call adds these labels to the list again.
				background_Color_Labels.Add( (UILabel)element.element );
				element.element.hidden = true;
				
				break;
				
			}
		}
		#endregion
		
		#region Photo Scene stuff for saving image
		photoShareMenuScene = UIManager.LoadScene(photoShareMenu, false);
		photoShareMenuScene.hidden = true;
		#endregion

		#region The Background Dropdown
		// These display names have to match the cases in ChangeBackground, or selecting one logs
		// an error and changes nothing.
		backgroundDropDown = (UIDropDown)UIManager.LoadScene(backgroundDropDownSceneName, false);
		backgroundDropDown.AddSelection("CONCRETE BUNKER", false);
		backgroundDropDown.AddSelection("FLAT", false);
		backgroundDropDown.AddSelection("CLEAN ROOM", false);
		backgroundDropDown.AddSelection("MOUNTAIN LOOKOUT", false);
		backgroundDropDown.AddSelection("WORKSHOP", false);
		// NEW BACKGROUNDS
		backgroundDropDown.AddSelection("FORUM ROOM", false);
		backgroundDropDown.AddSelection("WINTER RANGE", false);
		backgroundDropDown.AddSelection("CEMENT FLOOR", false);
		backgroundDropDown.AddSelection("BRICK WALL", false);
		
		backgroundDropDown.AddSelection("NONE", false);
		backgroundDropDown.hidden = true;
		
		#endregion
		
		#region Presets
		presetsScene = UIManager.LoadScene(presetsSceneName, false);
		presetsScene.hidden = true;
		
		presetsDropDown = (UIDropDown)UIManager.LoadScene(presetsDropDownSceneName, false);
		// Preset names come from the XML file in document order; LoadUI iterates the list
		// directly.
		List<string> presetList = Preset_GetNames();
		
		foreach(string name in presetList)
		{
			presetsDropDown.AddSelection(name, false);
		}
		
		presetsDropDown.hidden = true;
		#endregion
	}

	/// <summary>
	/// Clears the mode buttons' toggle state, unloads each scene by name, the watermark scene
	/// included, and asks each filter to unload. The filter objects stay in camFX until the next
	/// LoadUI clears the list.
	/// </summary>
	protected override void UnloadUI()
	{
		#region Button State
		// Null checks cover buttons that LoadUI never bound, such as when it returned early.
		if(lights_Button)
			lights_Button.SetToggleState(false);
		if(filters_Button)
			filters_Button.SetToggleState(false);
		if(camera_Button)
			camera_Button.SetToggleState(false);
		if(room_Button)
			room_Button.SetToggleState(false);
		if(moveGun_Button)
			moveGun_Button.SetToggleState(false);
		if(presets_Button)
			presets_Button.SetToggleState(false);
		
		#endregion
		
		#region Unload Scenes
		UIManager.UnloadScene(photoShareMenu);
		UIManager.UnloadScene(initialSceneName);
		UIManager.UnloadScene(watermarkSceneName);
		UIManager.UnloadScene(lightSceneName);
		UIManager.UnloadScene(dropDownSceneName);
		UIManager.UnloadScene(movegunSceneName);
		UIManager.UnloadScene(backgroundSceneName);
		UIManager.UnloadScene(presetsSceneName);
		UIManager.UnloadScene(cameraSceneName);
		UIManager.UnloadScene(backgroundDropDownSceneName);
		UIManager.UnloadScene(presetsDropDownSceneName);
		#endregion
		
		#region Unload Cam FX
		foreach( CameraFX fx in camFX)
		{
			fx.Unload();
		}
		#endregion
	}
	#endregion
	
	#region Presets
	/// <summary>
	/// Loads "Data/PresetStore_&lt;GunType&gt;_iPad" on iPad and the "_iPhone5" file on every other
	/// device, then applies each Preset node whose name attribute equals _name. A child's element
	/// name selects the Set_ method; unknown children are ignored, and if two presets share a name
	/// both are applied in order.
	/// </summary>
	public bool Preset_Load_Current(string _name)
	{
		XmlNode rootNode = null;
		// Device choice only switches the file suffix; the preset format is the same in both.
		if(UIManager._deviceName == UIManager.DeviceOptions.iPad)
		{
			rootNode = XML.LoadRootXmlNodeFromFile("Data/PresetStore_"+SceneManager.GunType+"_iPad","PresetRoot"); 
		}
		else
		{
			rootNode = XML.LoadRootXmlNodeFromFile("Data/PresetStore_"+SceneManager.GunType+"_iPhone5","PresetRoot");
		}

		if(rootNode == null)
		{
			return false;	
		}
		
		// Non-"Preset" children are skipped through XML.InvalidXmlNode before their name attribute
		// is read.
		foreach(XmlNode presetNode in rootNode.ChildNodes)
		{
			if(XML.InvalidXmlNode(presetNode,  "Preset")) {continue;}
			
			string presetName = presetNode.Attributes["name"].Value;
			
			if(_name == presetName)
			{
				foreach(XmlNode node in presetNode.ChildNodes)
				{
					switch(node.Name)
					{
					case "Lights":
						Set_LightValues(node.Attributes["value"].Value);
						break;
					case "Filters":
						// Each CameraFX child is matched to a filter by FXName; its value string
						// is applied only if the first comma-separated field parses as a bool,
						// which also sets the dropdown checkbox, and the inner break stops after
						// the first filter with that name.
						foreach(XmlNode childNode in node.ChildNodes)
						{
							if(XML.InvalidXmlNode(childNode,  "CameraFX")) {continue;}
							
							string fxname	= childNode.Attributes["name"].Value;	
							string fxValue	= childNode.Attributes["value"].Value;
							
							foreach(CameraFX fx in camFX)
							{
								if(fx.FXName == fxname)
								{
									string[] parsedValues = fxValue.Split(',');
									bool enabled = false;
									// Only the leading enabled flag is checked here; the whole
									// string goes to Set_FXValues for that filter to parse.
									bool allValid = bool.TryParse(parsedValues[0], out enabled);
									
									if( allValid )
									{
										fx.Set_FXValues(fxValue);
										camFXDropDown.ToggleCheckBox(fxname, enabled);
									}
									break;
								}
							}
						}
						break;
					case "MoveGun":
						Set_MoveGunValues(node.Attributes["value"].Value);
						break;
					case "MoveCamera":
						Set_CameraValues(node.Attributes["value"].Value);
						break;
					case "Background":
						Set_BackgroundValues(node.Attributes["value"].Value);
						break;
					}
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Collects the name attribute of every "Preset" child in document order from the same
	/// device-specific file as Preset_Load_Current, or returns null when the file cannot be loaded.
	/// </summary>
	public List<string> Preset_GetNames()
	{
		List<string> names = new List<string>();
		
		XmlNode rootNode = null;
		
		if(UIManager._deviceName == UIManager.DeviceOptions.iPad)
		{
			rootNode = XML.LoadRootXmlNodeFromFile("Data/PresetStore_"+SceneManager.GunType+"_iPad","PresetRoot"); 
		}
		else
		{
			rootNode = XML.LoadRootXmlNodeFromFile("Data/PresetStore_"+SceneManager.GunType+"_iPhone5","PresetRoot");
		}
		
		if(rootNode == null)
		{
			return null;	
		}
		
		
		foreach(XmlNode presetNode in rootNode.ChildNodes)
		{
			if(XML.InvalidXmlNode(presetNode,  "Preset")) {continue;}
			
			string presetName = presetNode.Attributes["name"].Value;
			
			names.Add(presetName);
		}
		
		return names;
	}
	
	
	protected string Get_LightValues()
	{
		string lightData = string.Empty;
		
		// Format is enabled,R,G,B,intensity,| for the directional, main and fill lights, then the
		// low-res enabled flag. Each group ends in a trailing comma, so Split(',') yields six
		// entries and Set_LightValues reads only the first five. Example:
		// "True,1,1,1,0.5,|False,...". The numbers use the current culture's ToString, while
		// the Set_ functions parse them in the invariant culture that the preset files use.
		lightData += directionalLight.enabled.ToString()+",";
		lightData += directionalSlider_R.sliderValue.ToString()+",";
		lightData += directionalSlider_G.sliderValue.ToString()+",";
		lightData += directionalSlider_B.sliderValue.ToString()+",";
		lightData += directionalIntensity.sliderValue.ToString()+",";
		lightData += "|";
		
		lightData += mainLight.enabled.ToString()+",";
		lightData += mainSlider_R.sliderValue.ToString()+",";
		lightData += mainSlider_G.sliderValue.ToString()+",";
		lightData += mainSlider_B.sliderValue.ToString()+",";
		lightData += mainIntensity.sliderValue.ToString()+",";
		lightData += "|";
		
		lightData += fillLight.enabled.ToString()+",";
		lightData += fillSlider_R.sliderValue.ToString()+",";
		lightData += fillSlider_G.sliderValue.ToString()+",";
		lightData += fillSlider_B.sliderValue.ToString()+",";
		lightData += fillIntensity.sliderValue.ToString()+",";
		lightData += "|";
		
		lightData += lowResLight.enabled.ToString();
		
		return lightData;
	}
	
	/// <summary>
	/// Expects four '|' groups of directional, main and fill lights, then the low-res flag.
	/// Example: "True,1,0.5,0,2,|..." sets directional R 1, G 0.5, B 0 and intensity 2. Values go
	/// into the sliders, so the lights change on the next Update; a failed float parse leaves 0 in
	/// that slider, and the enabled flag is applied only when the whole group parses.
	/// </summary>
	protected void Set_LightValues(string _values)
	{
		// Should look something like this
		// Directional|Main|Fill|LowRes
		
		string[] parsedLights = _values.Split ('|');
		
		#region Directional
		// Each group is indexed 0 to 4, so a group with fewer than five comma fields throws
		// IndexOutOfRangeException.
		String[] directionalValues = parsedLights[0].Split(',');
		
		bool dirEnabled = false;
		bool allValid 	= bool.TryParse(directionalValues[0], out dirEnabled);	
		allValid 		&= float.TryParse(directionalValues[1], NumberStyles.Float, CultureInfo.InvariantCulture, out directionalSlider_R.sliderValue);
		allValid 		&= float.TryParse(directionalValues[2], NumberStyles.Float, CultureInfo.InvariantCulture, out directionalSlider_G.sliderValue);
		allValid 		&= float.TryParse(directionalValues[3], NumberStyles.Float, CultureInfo.InvariantCulture, out directionalSlider_B.sliderValue);
		allValid 		&= float.TryParse(directionalValues[4], NumberStyles.Float, CultureInfo.InvariantCulture, out directionalIntensity.sliderValue);
		
		if(allValid)
		{	
			directionalLight.enabled = dirEnabled;	
		}
		else
		{
			Debug.LogError("[PhotoMode] Set_LightValues() Failed Parsing Dir Light");
		}
		#endregion
		
		#region Main
		String[] mainValues	= parsedLights[1].Split(',');
		
		bool mainEnabled= false;
		allValid 				= bool.TryParse(mainValues[0], out mainEnabled);	
		allValid 				&= float.TryParse(mainValues[1], NumberStyles.Float, CultureInfo.InvariantCulture, out mainSlider_R.sliderValue);
		allValid 				&= float.TryParse(mainValues[2], NumberStyles.Float, CultureInfo.InvariantCulture, out mainSlider_G.sliderValue);
		allValid 				&= float.TryParse(mainValues[3], NumberStyles.Float, CultureInfo.InvariantCulture, out mainSlider_B.sliderValue);
		allValid 				&= float.TryParse(mainValues[4], NumberStyles.Float, CultureInfo.InvariantCulture, out mainIntensity.sliderValue);
		
		if(allValid)
		{	
			mainLight.enabled = mainEnabled;	
		}
		else
		{
			Debug.LogError("[PhotoMode] Set_LightValues() Failed Parsing Main Light");
		}
		#endregion
		
		#region Fill
		String[] fillValues	= parsedLights[2].Split(',');
		
		bool fillEnabled		= false;
		allValid 				= bool.TryParse(fillValues[0], out fillEnabled);	
		allValid 				&= float.TryParse(fillValues[1], NumberStyles.Float, CultureInfo.InvariantCulture, out fillSlider_R.sliderValue);
		allValid 				&= float.TryParse(fillValues[2], NumberStyles.Float, CultureInfo.InvariantCulture, out fillSlider_G.sliderValue);
		allValid 				&= float.TryParse(fillValues[3], NumberStyles.Float, CultureInfo.InvariantCulture, out fillSlider_B.sliderValue);
		allValid 				&= float.TryParse(fillValues[4], NumberStyles.Float, CultureInfo.InvariantCulture, out fillIntensity.sliderValue);
		
		if(allValid)
		{	
			fillLight.enabled = fillEnabled;	
		}
		else
		{
			Debug.LogError("[PhotoMode] Set_LightValues() Failed Parsing Fill Light");
		}
		#endregion
		
		#region Low Res
		bool lowResActive = false;
		// allValid still holds the fill group's result here, so the low-res flag is applied only
		// when both the fill light and this flag parse.
		allValid &= bool.TryParse(parsedLights[3], out lowResActive);
		if(allValid)
		{
			lowResLight.enabled = lowResActive;
		}
		#endregion
	}
	
	/// <summary>
	/// Produces "fov|angleX,angleY,distance,|x,y,z," from the camera and its CustomCamera orbit,
	/// for example "30|10,20,5,|0,0,0,"; each float is concatenated with the current culture's
	/// formatting.
	/// </summary>
	protected string Get_CameraValues()
	{
		string cameraValues = string.Empty;

		cameraValues += mainCamera.fieldOfView + "|";
		CustomCamera cc = mainCamera.GetComponent<CustomCamera>();
		cameraValues += cc.orbit.angleX 		+ ",";
		cameraValues += cc.orbit.angleY 		+ ",";
		cameraValues += cc.orbit.distance 		+ ",";
		cameraValues += "|";
		cameraValues += cc.orbit.positionOffset.x + ",";
		cameraValues += cc.orbit.positionOffset.y + ",";
		cameraValues += cc.orbit.positionOffset.z + ",";
		
		return cameraValues;
	}
	
	/// <summary>
	/// Writes the field of view into the slider, which Update then applies, and the orbit angles,
	/// distance and position offset straight into the CustomCamera. A failed parse is only logged:
	/// that field becomes 0 and the other values still apply.
	/// </summary>
	protected void Set_CameraValues(string _values)
	{
		// Should look something like this
		// Field of View|Angles...|Position...
		
		// Double check the values all parsed okay.
		string[] parsedCameraValues = _values.Split('|');		    
		bool allValid = true;
		
		// Field of view
		float fov = 30.0f;
		allValid &= float.TryParse(parsedCameraValues[0], NumberStyles.Float, CultureInfo.InvariantCulture, out fov);
		fovSlider.sliderValue  = fov;

		// X, Y Angles and Distance
		CustomCamera cc = mainCamera.GetComponent<CustomCamera>();
		// The trailing comma from Get_CameraValues yields an empty fourth field, which is never
		// read.
		string[] parsedOrbitValues = parsedCameraValues[1].Split(',');
		allValid &= float.TryParse(parsedOrbitValues[0], NumberStyles.Float, CultureInfo.InvariantCulture, out cc.orbit.angleX);
		allValid &= float.TryParse(parsedOrbitValues[1], NumberStyles.Float, CultureInfo.InvariantCulture, out cc.orbit.angleY);
		allValid &= float.TryParse(parsedOrbitValues[2], NumberStyles.Float, CultureInfo.InvariantCulture, out cc.orbit.distance);

		// Dats position, yo
		string[] parsedPositionValues = parsedCameraValues[2].Split(',');
		Vector3 loadedPos;
		loadedPos = new Vector3();
		allValid &= float.TryParse(parsedPositionValues[0], NumberStyles.Float, CultureInfo.InvariantCulture, out loadedPos.x );
		allValid &= float.TryParse(parsedPositionValues[1], NumberStyles.Float, CultureInfo.InvariantCulture, out loadedPos.y );
		allValid &= float.TryParse(parsedPositionValues[2], NumberStyles.Float, CultureInfo.InvariantCulture, out loadedPos.z );
		cc.orbit.positionOffset = loadedPos;

		if(!allValid)
		{
			Debug.LogError("[PhotoMode] Set_CameraValues() Failed Parsing Camera Values");
		}
	}
	
	/// <summary>
	/// Produces "ENV_name|r,g,b," from currentBackground and the colour sliders.
	/// </summary>
	protected string Get_BackgroundValues()
	{
		string backgroundValues = string.Empty;

		backgroundValues += currentBackground + "|";
		backgroundValues += background_Color_R.sliderValue.ToString() + ",";
		backgroundValues += background_Color_G.sliderValue.ToString() + ",";
		backgroundValues += background_Color_B.sliderValue.ToString() + ",";

		return backgroundValues;
	}
	
	/// <summary>
	/// The saved background name starts with "ENV_", which ChangeBackground accepts directly, so a
	/// saved string loads back; the room downloads asynchronously while the colour sliders update
	/// at once.
	/// </summary>
	protected void Set_BackgroundValues(string _values)
	{
		// Should look something like this
		// Background|Color...
		
		// Double check the values all parsed okay.
		string[] parsedBackgroundValues = _values.Split('|');		    
		bool allValid = true;
		
		// Background
		ChangeBackground(parsedBackgroundValues[0]);	
		
		// R,G,B Values
		string[] parsedColorValues = parsedBackgroundValues[1].Split(',');
		allValid = true;
		allValid &= float.TryParse(parsedColorValues[0], NumberStyles.Float, CultureInfo.InvariantCulture, out background_Color_R.sliderValue );
		allValid &= float.TryParse(parsedColorValues[1], NumberStyles.Float, CultureInfo.InvariantCulture, out background_Color_G.sliderValue );
		allValid &= float.TryParse(parsedColorValues[2], NumberStyles.Float, CultureInfo.InvariantCulture, out background_Color_B.sliderValue );

		if(!allValid)
		{
			Debug.LogError("[PhotoMode] Set_BackgroundValues() Failed Parsing Background Values");		
		}		
	}
	
	/// <summary>
	/// Produces "exploded|x,y,z,|ex,ey,ez,", with "true" or "false" for the explode state followed
	/// by gunParent's world position and Euler rotation.
	/// </summary>
	protected string Get_MoveGunValues()
	{
		string movegunValues = string.Empty;
		
		// Which model are we following?
		if(ExplodeManager.InExplodeGroup(photoExplodeGroup))
		{
			movegunValues += "true|";
		}
		else
		{
			movegunValues += "false|";
		}
		
		// +X,+Y,+Z Values
		movegunValues += gunParent.transform.position.x 				+ ",";
		movegunValues += gunParent.transform.position.y 				+ ",";
		movegunValues += gunParent.transform.position.z 				+ ",";
		movegunValues += "|";
		
		// X,Y,Z Values
		movegunValues += gunParent.transform.rotation.eulerAngles.x 	+ ",";
		movegunValues += gunParent.transform.rotation.eulerAngles.y 	+ ",";
		movegunValues += gunParent.transform.rotation.eulerAngles.z 	+ ",";

		return movegunValues;
	}
	
	/// <summary>
	/// Brings the explode state to the requested one by sending "PhotoExplode" only when the
	/// current state differs, then places the chosen parent. Example: "true|0,1,0,|0,90,0,"
	/// explodes the model if needed and puts explodeParent at (0,1,0), turned 90 degrees about y.
	/// </summary>
	protected void Set_MoveGunValues(string _values)
	{
		// Should look something like this
		// WhichModel|Translate....|Rotation...
		
		// Double check the values all parsed okay.
		string[] parsedMoveGunValues = _values.Split('|');		    
		bool allValid = true;
		
		// WhichModel Active
		allValid = true;
		bool whichModel = false;
		// If the flag fails to parse, whichModel stays false, so the model is unexploded and
		// gunParent is the one moved.
		allValid = allValid && bool.TryParse(parsedMoveGunValues[0], out whichModel );

		// Grab us the correct object
		if(whichModel == true)
		{
			if(!ExplodeManager.InExplodeGroup(photoExplodeGroup))
			{
				ProcessEvent("PhotoExplode",string.Empty,string.Empty);
			}
		}
		else
		{
			if(ExplodeManager.InExplodeGroup(photoExplodeGroup))
			{
				ProcessEvent("PhotoExplode",string.Empty,string.Empty);
			}
		}

		// Chosen after the explode toggle so it matches the state just set.
		GameObject useObj = null;
		if(whichModel == true)
		{
			useObj = explodeParent;
		}
		else
		{
			useObj = gunParent;
		}

		// +X,+Y,+Z Values
		string[] parsedTranslationValues = parsedMoveGunValues[1].Split(',');
		Vector3 loadedPos;
		loadedPos = new Vector3();
		allValid &= float.TryParse(parsedTranslationValues[0], NumberStyles.Float, CultureInfo.InvariantCulture, out loadedPos.x );
		allValid &= float.TryParse(parsedTranslationValues[1], NumberStyles.Float, CultureInfo.InvariantCulture, out loadedPos.y );
		allValid &= float.TryParse(parsedTranslationValues[2], NumberStyles.Float, CultureInfo.InvariantCulture, out loadedPos.z );
		useObj.transform.position = loadedPos;
		
		// X,Y,Z Values
		string[] parsedRotationValues = parsedMoveGunValues[2].Split(',');
		Vector3 loadedRot;
		loadedRot = new Vector3();
		allValid &= float.TryParse(parsedRotationValues[0], NumberStyles.Float, CultureInfo.InvariantCulture, out loadedRot.x );
		allValid &= float.TryParse(parsedRotationValues[1], NumberStyles.Float, CultureInfo.InvariantCulture, out loadedRot.y );
		allValid &= float.TryParse(parsedRotationValues[2], NumberStyles.Float, CultureInfo.InvariantCulture, out loadedRot.z );
		useObj.transform.rotation = Quaternion.Euler(loadedRot);
		
		if(!allValid)
		{
			Debug.LogError("[PhotoMode] Set_MoveGunValues() Failed Parsing Move Gun Values");
		}
	}
	#endregion
	
	#region Event Handling
	/// <summary>
	/// Cases that return true end the event here; cases that break fall through to the loop at the
	/// end, which offers the event to each filter, and any event not listed goes straight to that
	/// loop.
	/// </summary>
	public override bool ProcessEvent(string _event, string _value, string _value2) 
	{
		Debug.Log ("[PhotoMode] ProcessEvent( "+_event+ " Data:"+_value+" )");
		
		switch (_event)
		{
			#region Photo Save/Share
			// Save and share cases break rather than return, so the filters also see these events
			// after the capture starts.
			case "PhotoCapture_Save":
				SaveToCameraRoll();
				break;
			case "PhotoCapture_Twitter":
				break;
			case "PhotoCapture_FB":
				SaveToFaceBook();
				break;
			case "PhotoCapture_Instagram":
				SaveToInstagram();
				break;
			case SAVE_TO_CAMERA_ROLL:
				UIManager.CloseMessageScene();
				return true;
			#endregion
				
			#region ModeSuggested
			// The dialog text is read before the scene closes because it is the only way to tell
			// which prompt was answered; "Yes" to the exit prompt forces the exit that CanExit
			// refused.
			case "ConfirmBoxResult":
			{
				string dialogMessage = UIManager.GetConfirmationSceneText();
				UIManager.CloseConfirmationScene();
				
				switch(dialogMessage)
				{
					case backPromptMessage:
					switch(_value)
					{
						case "Yes":
							ModeManager.ExitCurrentMode(true);
						break;
						
						case "No":
						break;
						
						default:
						break;
					}
					break;
					
					default:
							break;
				}			
				return true;
			} 
			
			#endregion
			
			#region Hide Scene
			// _value names the scene being hidden; each case clears that scene's mode button
			// toggle and hides any dropdown or filter UI tied to it.
			case "HideScene":
				switch(_value)
				{
					case lightSceneName:
						if(lights_Button)
							lights_Button.SetToggleState(false);
						break;

					case cameraSceneName:
						if(camera_Button)
							camera_Button.SetToggleState(false);
						break;
					
					case "Photo_Filters":
						if(camFXDropDown)
							camFXDropDown.hidden = true;
						
						foreach ( CameraFX fx in camFX)
						{
							if( fx!=null )
							{ fx.ShowUI(false); }
						}				
						if(filters_Button)
							filters_Button.SetToggleState(false);
						break;
					
					case backgroundSceneName:
						if(backgroundDropDown)
							backgroundDropDown.hidden = true;
						if(room_Button)
							room_Button.SetToggleState(false);
						break;
						
					// Hiding the move-gun panel also stops both drag modes so a later drag does
					// not move the gun unseen.
					case movegunSceneName:
						if ( rotateGunButton ) { rotateGunButton.SetDynamicText(string.Empty); }
						if ( moveGunButton ) { moveGunButton.SetDynamicText(string.Empty); }
						
						rotateGun = moveGun = false;
						
						if(moveGun_Button)
							moveGun_Button.SetToggleState(false);
						break;
						
					case presetsSceneName:
						if ( presetsDropDown ) { presetsDropDown.hidden = true; }
						if(presets_Button)
							presets_Button.SetToggleState(false);
						break;
				}
				break;
			#endregion
				
				
			#region Photo UI
			// The panel buttons switch the camera out of orbit mode and report the button through
			// SplytUtils.PhotoModeButton; they break, so the filters also receive them.
			case "Camera":
				CameraManager.OrbitMode(false);
				SplytUtils.PhotoModeButton(transaction, _event);
			break;
			case "MoveGun":
				SplytUtils.PhotoModeButton(transaction, _event);
			break;
			case "Lights":
				CameraManager.OrbitMode(false);
				SplytUtils.PhotoModeButton(transaction, _event);
			break;
			// Shows the filter dropdown and only the UI of the filter whose DisplayName is
			// selected.
			case "Filters":

				// unfortunately, we need to re-enable this, because of how we do 
				// pre-post processing effects. Weird, I know
				if(!filtersEnabled) { ProcessEvent("ToggleFilters", string.Empty, string.Empty); }

				CameraManager.OrbitMode(false);
				camFXDropDown.hidden = false;
				
				foreach ( CameraFX fx in camFX)
				{
					if(fx.DisplayName == camFXDropDown.GetValue())
					{ fx.ShowUI(true); }
					else
					{ fx.ShowUI(false); }
				}

				SplytUtils.PhotoModeButton(transaction, _event);
			break;
			case "Presets":
				CameraManager.OrbitMode(false);
				presetsDropDown.hidden = false;
				SplytUtils.PhotoModeButton(transaction, _event);
			break;
			case "Background":
				CameraManager.OrbitMode(false);
				backgroundDropDown.hidden = false;
				SplytUtils.PhotoModeButton(transaction, _event);
			break;
			case "PhotoTakeScreenshot":
				
				// unfortunately, we need to re-enable this, because of how we do 
				// pre-post processing effects. Weird, I know
				if(!filtersEnabled) { ProcessEvent("ToggleFilters", string.Empty, string.Empty); }

				// XOR with true flips visibility, so each press shows a hidden menu or hides a
				// shown one.
				photoShareMenuScene.hidden ^= true;
				
				return true;
			// Needs a scene object named "SS_Camera". Turning filters off hands each one SS_Camera
			// through CopyFX_Component and then disables it, and closes the filter UI; turning
			// them on calls RestoreFX_Component for each.
			case "ToggleFilters":
				Camera ssCam = GameObject.Find("SS_Camera").GetComponent<Camera>();

				filtersEnabled = !filtersEnabled;

				// is what we're about to do good for performance long term? No. I'm not sure how we could make it better though.
				if( filtersEnabled == true )
				{
					foreach(CameraFX fx in camFX)
					{
						fx.RestoreFX_Component(ref ssCam);
					}
				}
				else
				{
					// Copying happens before disabling, so each filter is handed over in its
					// current configuration.
					foreach(CameraFX fx in camFX)
					{
						fx.CopyFX_Component(ref ssCam);
						fx.EnableFX(false);
					}

					#region Hide the other two FX UIs
					// Hide the filters scene, because it's disabled!
					if(camFXDropDown)
						camFXDropDown.hidden = true;

					foreach ( CameraFX fx in camFX)
					{
						if( fx!=null )
						{ fx.ShowUI(false); }
					}				
					if(filters_Button)
						filters_Button.SetToggleState(false);
					#endregion
				}

				return true;

			// Light toggles flip the light's enabled flag and mark the button with "X" when on;
			// they return false when LoadUI did not bind the button.
			case "PhotoDirToggle":
				if ( dirToggleButton == null )
				{ return false; }
				
				bool	newDirState = !directionalLight.enabled;
				
				if(newDirState == true)
				{
					directionalLight.enabled = true;
					dirToggleButton.SetDynamicText("X");
				}
				else
				{
					directionalLight.enabled = false;
					dirToggleButton.SetDynamicText(string.Empty);
				}
				return true;

			case "PhotoMainToggle":
				if ( mainToggleButton == null )
				{ return false; }
				
				bool	newMainState = !mainLight.enabled;
				
				if(newMainState == true)
				{
					mainLight.enabled = true;
					mainToggleButton.SetDynamicText("X");
				}
				else
				{
					mainLight.enabled = false;
					mainToggleButton.SetDynamicText(string.Empty);
				}
				return true;

			case "PhotoFillToggle":
				if ( fillToggleButton == null )
				{ return false; }
				
				bool	newFillState = !fillLight.enabled;
				
				if(newFillState == true)
				{
					fillLight.enabled = true;
					fillToggleButton.SetDynamicText("X");
				}
				else
				{
					fillLight.enabled = false;
					fillToggleButton.SetDynamicText(string.Empty);
				}
				return true;

			// Turning move on sets CameraManager.StaticMode so the drag moves the gun instead of
			// orbiting; turning it off goes back to orbit. Rotate is always cleared, which keeps
			// the two modes exclusive.
			case "PhotoMoveGun":

				moveGun = !moveGun;
				
				if(moveGun)
				{
					moveGunButton.SetDynamicText("X");
					CameraManager.StaticMode();
				}
				else
				{
					moveGunButton.SetDynamicText(string.Empty);
					CameraManager.OrbitMode(false);
				}
				
				rotateGun = false;
				rotateGunButton.SetDynamicText(string.Empty);

				return true;

			case "PhotoRotateGun":

				rotateGun = !rotateGun;
				
				if(rotateGun)
				{
					rotateGunButton.SetDynamicText("X");
					CameraManager.StaticMode();
				}
				else
				{
					rotateGunButton.SetDynamicText(string.Empty);
					CameraManager.OrbitMode(false);
				}
				
				moveGun = false;
				moveGunButton.SetDynamicText(string.Empty);
				
				return true;

			// Sets the world position of the active parent to the origin but leaves its rotation
			// unchanged.
			case "Reset_Position":
				GameObject moveObj = null;
			
				if(ExplodeManager.InExplodeGroup(photoExplodeGroup))
				{
					moveObj = explodeParent;
				}
				else
				{
					moveObj = gunParent;
				}
			
				moveObj.transform.position = Vector3.zero;
				return true;
				
			// Resets local rotation only; the position is left unchanged.
			case "Reset_Rotation":
				GameObject rotObj = null;
			
				if(ExplodeManager.InExplodeGroup(photoExplodeGroup))
				{
					rotObj = explodeParent;
				}
				else
				{
					rotObj = gunParent;
				}
				
				rotObj.transform.localRotation = Quaternion.identity;
				return true;
			
			// Toggles the explode group, first copying the world transform from the current parent
			// to the other so the model stays where it is, then swaps which of the explode and
			// unexplode buttons is visible. Mesh colliders are turned off in both directions.
			case "PhotoExplode":

				GunModel.currentGun.EnableMeshColliders(false);
				
				if(ExplodeManager.InExplodeGroup(photoExplodeGroup))
				{
					gunParent.transform.position = explodeParent.transform.position;
					gunParent.transform.rotation = explodeParent.transform.rotation;
					
					ExplodeManager.ExitExplodeGroup(photoExplodeGroup);
					movegunScene.ProcessEvent("Hide","Photo_Unexplode",string.Empty);
					movegunScene.ProcessEvent("Show","Photo_Explode",string.Empty);
				}
				else
				{
					explodeParent.transform.position = gunParent.transform.position;
					explodeParent.transform.rotation = gunParent.transform.rotation;
					
					ExplodeManager.EnterExplodeGroup(photoExplodeGroup);
					movegunScene.ProcessEvent("Show","Photo_Unexplode",string.Empty);
					movegunScene.ProcessEvent("Hide","Photo_Explode",string.Empty);
				}
				return true;
				
			#region Aspect Ratio
			// Each aspect event recomputes the crop from its frame, shows only that frame, and
			// places the watermark; 16x9 and 16x10 use the 16x9 watermark texture with the same
			// quarter-width formula as LoadUI.
			case "Photo16x9":
				Aspect_W = ScreenShot_16x9.displayBoundingBox.width;
				Aspect_H = ScreenShot_16x9.displayBoundingBox.height;
				Aspect_X = ScreenShot_16x9.anchor.position.x + ScreenShot_16x9.displayBoundingBox.center.x - (Aspect_W/2);
				Aspect_Y = ScreenShot_16x9.anchor.position.y + ScreenShot_16x9.displayBoundingBox.center.y - (Aspect_H/2);
				
				ScreenShot_16x9.hidden = false;		ScreenShot_1x1.hidden = true;			ScreenShot_16x10.hidden = true;
				
				UIManager.UI_Watermark_Texture = (Texture2D)Resources.Load(UIManager.UI_Watermark_16x9_Name);
				UIManager.UI_Watermark_Rect.width 	= Aspect_W * 0.25f;
				UIManager.UI_Watermark_Rect.height 	= UIManager.UI_Watermark_Rect.width * 0.25f;
				UIManager.UI_Watermark_Rect.x 		= Screen.width	- Aspect_X	- UIManager.UI_Watermark_Rect.width;
				UIManager.UI_Watermark_Rect.y 		= Screen.height	- Aspect_Y	- UIManager.UI_Watermark_Rect.height;
				
				return true;
				
			// The square crop puts a full-width watermark at the crop corner. Example: a 600x600
			// crop at (660,240) gets a 600x150 watermark at (660,240).
			case "Photo1x1":
				Aspect_W = ScreenShot_1x1.displayBoundingBox.width;
				Aspect_H = ScreenShot_1x1.displayBoundingBox.height;
				Aspect_X = ScreenShot_1x1.anchor.position.x + ScreenShot_1x1.displayBoundingBox.center.x - (Aspect_W/2);
				Aspect_Y = ScreenShot_1x1.anchor.position.y + ScreenShot_1x1.displayBoundingBox.center.y - (Aspect_H/2);
				
				ScreenShot_16x9.hidden = true;		ScreenShot_1x1.hidden = false;			ScreenShot_16x10.hidden = true;
				
				UIManager.UI_Watermark_Texture = (Texture2D)Resources.Load(UIManager.UI_Watermark_1x1_Name);
				UIManager.UI_Watermark_Rect.width 	= Aspect_W;
				UIManager.UI_Watermark_Rect.height 	= UIManager.UI_Watermark_Rect.width * 0.25f;
				UIManager.UI_Watermark_Rect.x 		= Aspect_X;
				UIManager.UI_Watermark_Rect.y 		= Aspect_Y;
				
				return true;

			case "Photo16x10":
				Aspect_W = ScreenShot_16x10.displayBoundingBox.width;
				Aspect_H = ScreenShot_16x10.displayBoundingBox.height;
				Aspect_X = ScreenShot_16x10.anchor.position.x + ScreenShot_16x10.displayBoundingBox.center.x - (Aspect_W/2);
				Aspect_Y = ScreenShot_16x10.anchor.position.y + ScreenShot_16x10.displayBoundingBox.center.y - (Aspect_H/2);
				
				ScreenShot_16x10.hidden = false;	ScreenShot_16x9.hidden = true;			ScreenShot_1x1.hidden = true;
				
				UIManager.UI_Watermark_Texture = (Texture2D)Resources.Load(UIManager.UI_Watermark_16x9_Name);
				UIManager.UI_Watermark_Rect.width 	= Aspect_W * 0.25f;
				UIManager.UI_Watermark_Rect.height 	= UIManager.UI_Watermark_Rect.width * 0.25f;
				UIManager.UI_Watermark_Rect.x 		= Screen.width	- Aspect_X	- UIManager.UI_Watermark_Rect.width;
				UIManager.UI_Watermark_Rect.y 		= Screen.height	- Aspect_Y	- UIManager.UI_Watermark_Rect.height;
				
				return true;
			#endregion
			#endregion
			
			#region Drop Downs
			// _value starts with the scene name of the dropdown that changed; background and
			// preset changes are reported to analytics and applied right away.
			case "DropdownSelectionChanged":
				if(_value.StartsWith(backgroundDropDownSceneName))
				{
					SplytUtils.PhotoModeBackgroundChanged(transaction, backgroundDropDown.GetValue());
					ChangeBackground(backgroundDropDown.GetValue());
				}
				else if (_value.StartsWith(presetsDropDownSceneName))
				{
					SplytUtils.PhotoModePresetChanged(transaction, presetsDropDown.GetValue());
					Preset_Load_Current(presetsDropDown.GetValue());
				}
				else if(_value.StartsWith(dropDownSceneName))
				{
					// send the value to all instances of the CamFX classes, let them decide which to do
					string fxNameEvent = null;
					string fxValue = null;
					foreach(CameraFX fx in camFX)
					{
						// Every filter gets the event, with _value2 "true" only for the one whose
						// DisplayName is selected; that filter's name and values are reported, or
						// null for both if none matched.
						_value2 = "false";
						if (fx.DisplayName == camFXDropDown.GetValue())
						{
							_value2 = "true";
							fxNameEvent = fx.FXName;
							fxValue = fx.Get_FXValues();
						}
						fx.ProcessEvent(_event, _value, _value2);
					}
					SplytUtils.PhotoModeFilterChanged( transaction, fxNameEvent, fxValue );
				}
				return true;
			
			// _value is "sceneName|displayName", and only the filter whose DisplayName matches the
			// second part receives the toggle.
			case "DropdownToggleChanged":
				string[] parsedValue = _value.Split('|');

				if(dropDownSceneName == parsedValue[0])
				{
					// send the value to all instances of the CamFX classes, let them decide which to do
					foreach(CameraFX fx in camFX)
					{
						if(fx.DisplayName == parsedValue[1])
						{
							fx.ProcessEvent(_event, _value, _value2);
						}
					}
				}
				return true;
			#endregion


		}
		
		// The fallback uses the two-argument ProcessEvent and stops at the first filter that
		// returns true.
		foreach(CameraFX fx in camFX)
		{
			if(fx.ProcessEvent (_event, _value)) { return true; }
		}
		
		return false;
	}
	#endregion
	
	#region Background
	/// <summary>
	/// Callback from WebUtils.LoadAsset. It rejects a null or non-GameObject result, instantiates
	/// the room at the origin, moves the current light settings onto the new room's lights,
	/// destroys the old rooms under Room_Node, parents the new one there and closes the downloading
	/// scene.
	/// </summary>
	public void roomLoadFinished(UnityEngine.Object prefabObject, string identifier)
	{  
		if(prefabObject == null)
		{
			Debug.LogError("[roomLoadFinished] prefabObject was null");
			return;
		}
		
		// Downkload Completed
		GameObject download = null;
		
		if(prefabObject is GameObject)
		{
			download = (GameObject)prefabObject;
		}
		
		if(download == null)
		{
			Debug.LogError("[roomLoadFinished] Download callback passed wrong kind of object");
			return;
		}

		// Instantiate it!
		GameObject instantiateEnvironment = UnityEngine.MonoBehaviour.Instantiate(download, Vector3.zero,Quaternion.identity) as GameObject;
		
		ShaderCopyHACK.HACKFixShadersFromAssetBundle(instantiateEnvironment);

		// Unity names an instance "<name>(Clone)", and dropping those seven characters leaves the
		// asset name, for example "ENV_Workshop", which matches currentBackground for LoadUI's
		// FindChild.
		instantiateEnvironment.name = instantiateEnvironment.name.Substring(0,instantiateEnvironment.name.Length-7);

		GameObject roomNode =  GameObject.Find("Room_Node");
		
		// Wow, this is really sloppy
		ActiveBackground = instantiateEnvironment.transform;
		
		// Save off the current lighting settings
		Light	srcDirLight = directionalLight;
		Light	srcFillLight = fillLight;
		Light	srcMainLight = mainLight;

		// Re-Grab the lights - the background downloaded may have new light snowflakes to load!
		directionalLight = CameraManager.CameraDirectionalLight;
		fillLight = GetLightByName(ActiveBackground, "PornFill");
		mainLight = GetLightByName(ActiveBackground, "PornFill_Back");

		// Set the 'settings'
		directionalLight.color		= srcDirLight.color;
		directionalLight.intensity	= srcDirLight.intensity;
		directionalLight.enabled	= srcDirLight.enabled;
		directionalLight.shadows	= LightShadows.None;

		fillLight.color		= srcFillLight.color;
		fillLight.intensity	= srcFillLight.intensity;
		fillLight.enabled	= srcFillLight.enabled;

		mainLight.color		= srcMainLight.color;
		mainLight.intensity	= srcMainLight.intensity;
		mainLight.enabled	= srcMainLight.enabled;

		// Destory any old environments
		for(int i = roomNode.transform.childCount-1; i >=0; --i)
		{
			// Looping backwards keeps child indices valid; the new room is not yet under
			// Room_Node, so it is not destroyed here.
			GameObject.Destroy(roomNode.transform.GetChild(i).gameObject);
		}
		
		// Move the Environment to Room_Node as a child, also resets its info.
		SceneUtils.ParentAndResetTransform(instantiateEnvironment.transform, roomNode.transform);
		
		// Remove the Loading! Em Ex Ex
		UIManager.DisplayDownloadingScene(false);
	}
	
	/// <summary>
	/// Hides the colour controls, maps a display name to its "ENV_" asset name, or takes an "ENV_"
	/// name as given, and starts a download if the room differs from the current one. An unknown
	/// name logs an error and returns without changing anything.
	/// </summary>
	private void ChangeBackground(string _background)
	{
		string backgroundString = "None";
		background_Color_R.hidden	= background_Color_G.hidden		= background_Color_B.hidden = Background_Color_Label.hidden = true;
		foreach(UILabel label in background_Color_Labels)
		{ label.hidden = true; }
		
		// Names that already start with "ENV_" come from saved presets and skip the display-name
		// table.
		if(_background.StartsWith("ENV_"))
		{
			backgroundString = _background;
		}
		else
		{
			switch(_background)
			{
				case "FLAT":
					backgroundString = "ENV_Flat";
					break;
				
				case "CONCRETE BUNKER":
					backgroundString = "ENV_ConcreteBunker";
					break;

				case "NONE":
					backgroundString = "ENV_None";
					background_Color_R.hidden	= background_Color_G.hidden		= background_Color_B.hidden = Background_Color_Label.hidden = false;
					foreach(UILabel label in background_Color_Labels)
					{ label.hidden = false; }				
					break;
				
				
				case "MOUNTAIN LOOKOUT":
					backgroundString = "ENV_DugOut";
					break;
				
				case "CLEAN ROOM":
					backgroundString = "ENV_WhiteWalls";
					break;
				
				case "WORKSHOP":
					backgroundString = "ENV_Workshop";
					break;
					
				case "FORUM ROOM":
				backgroundString = "ENV_Feet";
					break;
					
				case "WINTER RANGE":
				backgroundString = "ENV_WinterRange";
					break;
					
				case "CEMENT FLOOR":
				backgroundString = "ENV_Cement";
					break;
						
				case "BRICK WALL":
				backgroundString = "ENV_BrickWall";
					break;
					
				default:
				Debug.LogError("[PhotoMode] Could not find background named " + _background);
					return;
			}
		}
		
		Debug.Log("[PhotoMode] Changing background to "+ backgroundString);
		
		// A repeated selection of the same room does nothing, so the downloading scene appears
		// only when a load actually starts.
		if(currentBackground != backgroundString)
		{
			UIManager.DisplayDownloadingScene(true, false);	
			WebUtils.LoadAsset(backgroundString, Revision.RoomRevision,new AssetBundleDownloadRequest.AssetDownloadedCallback(this.roomLoadFinished),false);
			
			// Updated as soon as the load starts, not when it finishes, so a second request for
			// the same room during the download is ignored.
			currentBackground = backgroundString;
		}
	}
	#endregion
	
	#region Photo Save

	/// <summary>
	/// Capture is two-step: the synchronous camera setup, then the coroutine that reads pixels at
	/// end of frame and calls WriteFileToDisk.
	/// </summary>
	public void SaveToCameraRoll()
	{
		TakeScreenshot_Pre();
		ModeManager.Coroutine( TakeScreenshot( WriteFileToDisk) );
	}

	/// <summary>
	/// Encodes the texture to PNG and frees it, writes the file under persistentDataPath, adds it
	/// to the gallery's "Screenshots" album and shows a message whose close event is
	/// SAVE_TO_CAMERA_ROLL.
	/// </summary>
	public static void WriteFileToDisk(Texture2D myTexture2D)
	{
		byte[] bytes = myTexture2D.EncodeToPNG();
		GameObject.Destroy(myTexture2D);
		
		// The name has one-second resolution, and File.WriteAllBytes overwrites, so two saves in
		// the same second share one file.
		string screenShotName = Application.persistentDataPath + "/screenshot-" + System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".png";
		File.WriteAllBytes(screenShotName, bytes);
		
		Prime31.EtceteraAndroid.saveImageToGallery( screenShotName, "Screenshots" );		
		UIManager.DisplayMessageScene(savingToCameraRoll, SAVE_TO_CAMERA_ROLL);		
	}
	
	
	/// <summary>
	/// Switches to the 1x1 crop before capture because TakeScreenshot reads the crop at capture
	/// time; the aspect stays 1x1 afterwards.
	/// </summary>
	public void SaveToInstagram()
	{
		ProcessEvent("Photo1x1", null, null);
		TakeScreenshot_Pre();
		ModeManager.Coroutine( TakeScreenshot( WriteToInstagram) );
	}
	
   	public static void WriteToInstagram(Texture2D myTexture2D)
    {
		// A fixed path, so each share overwrites the previous image.
		string imagePath = Application.persistentDataPath + "/Image.ig";
		File.WriteAllBytes(imagePath, myTexture2D.EncodeToPNG());
    	
		// Passes the file path to the Java class's static "Android_Instagram" method, then frees
		// the texture.
		jChocoInstagram.CallStatic("Android_Instagram", imagePath);							
      	GameObject.Destroy(myTexture2D);
    }

	/// <summary>
	/// When the user is not logged in, this starts the Facebook login and asks them to tap again,
	/// without capturing; otherwise it captures and posts.
	/// </summary>
	public void SaveToFaceBook()
	{
        if(!FB.IsLoggedIn)
        {
            WebUtils.LoginToFacbook();
			UIManager.DisplayMessageScene("Redirected you to login to Facebook.\nWhen you return, touch the Facebook button again!", SAVE_TO_CAMERA_ROLL);
        }
		else
		{
			TakeScreenshot_Pre();
			ModeManager.Coroutine( TakeScreenshot( WriteToFaceBook) );
		}
	}

    /// <summary>
    /// Posts the PNG to the "me/photos" Graph API endpoint as the "image" field with a fixed
    /// message, then frees the texture.
    /// </summary>
    public static void WriteToFaceBook(Texture2D myTexture2D)
    {
        WWWForm form = new WWWForm();
        form.AddBinaryData( "image", myTexture2D.EncodeToPNG(), "test.png" );
        form.AddField("message", "Check out my build in @GUNSTRUCTION.\nThe Ultimate 3D Firearm Configurator.");
        // No callback is passed, so the success message below appears as soon as the request is
        // issued, whatever its outcome.
        FB.API("me/photos", HttpMethod.POST , null, form);
		GameObject.Destroy(myTexture2D);
        UIManager.DisplayMessageScene("Posted on your Facebook Wall!", SAVE_TO_CAMERA_ROLL);
    }

	/// <summary>
	/// Hides the share menu, enables SS_Camera, copies the main camera into it, points it at the
	/// shared render texture, gives each filter SS_Camera and reports the capture.
	/// </summary>
	public void TakeScreenshot_Pre()
	{
		photoShareMenuScene.hidden = true;

		Camera ssCam = GameObject.Find("SS_Camera").GetComponent<Camera>();
		ssCam.enabled = true;
		// CopyFrom copies every camera setting, the target texture included, which is why the
		// target is set on the next line.
		ssCam.CopyFrom(mainCamera);
		// The coroutine reads from this texture rather than from the screen.
		ssCam.targetTexture = myRenderTexture;
		foreach(CameraFX fx in camFX)
		{
			fx.CopyFX_Component(ref ssCam);
		}

		TakeScreenshot_Analytics();
	}

	/// <summary>
	/// Waits for the end of frame so SS_Camera has rendered, reads the crop from its target into a
	/// new RGB24 texture without mipmaps, disables the camera, restores the active render texture
	/// and hands the texture to the callback, which then owns it.
	/// </summary>
	public static IEnumerator TakeScreenshot( TakeScreenshotCallback _callback)
    {
		UIManager.UIRenderToCameraTexture = true;
        yield return new WaitForEndOfFrame();
		
		// The previous active render texture is saved so other rendering is unaffected once the
		// read finishes.
		RenderTexture previousRenderTexture = RenderTexture.active;
		Camera ss_Cam = GameObject.Find("SS_Camera").GetComponent<Camera>();
		RenderTexture.active = ss_Cam.targetTexture;

		// Create a new texture the size of the selected aspect area
		// By DEF, we want an RGB24 texture and no mips.
		// I should start caching this off, rather than re-malloc'in this memory bad boy
		Texture2D	myTexture2D	= new Texture2D((int)Aspect_W * screenShotSize_Mult,
		                             (int)Aspect_H * screenShotSize_Mult,
		                             TextureFormat.RGB24,
		                             false);
		
		// Read the data out
		myTexture2D.ReadPixels(new Rect(Aspect_X * screenShotSize_Mult,
		                                Aspect_Y * screenShotSize_Mult,
		                                Aspect_W * screenShotSize_Mult,
		                                Aspect_H * screenShotSize_Mult),
		                                0,
		                                0);
		// Apply uploads the read pixels; the callbacks then encode the texture to PNG.
		myTexture2D.Apply();
		
		ss_Cam.enabled = false;
		UIManager.UIRenderToCameraTexture = false;

		RenderTexture.active = previousRenderTexture;
		// Now pass off the image data to a callbackendo
		_callback(myTexture2D);
    }

	/// <summary>
	/// The last visible frame in this order decides the aspect name, which stays null if all three
	/// are hidden; it is reported with the current preset and background dropdown values.
	/// </summary>
	public void TakeScreenshot_Analytics()
	{
		string aspectName = null;
		if(ScreenShot_16x9.hidden == false) aspectName = "16x9";
		if(ScreenShot_1x1.hidden == false) aspectName = "1x1";
		if(ScreenShot_16x10.hidden == false) aspectName = "16x10";

		SplytUtils.PhotoModePictureTaken( transaction, aspectName, presetsDropDown.GetValue(), backgroundDropDown.GetValue() );
	}
	#endregion
}
