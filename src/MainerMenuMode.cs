/*
 * Runs the top-level gun-selection menu. Enter places the camera, builds two UI scenes and
 * requests the room model, then a coroutine downloads user data, flavor text and tip text before
 * loading a shared gun or fetching in-app messages. Update cycles five camera shots once the room
 * exists, and watches flags raised by shared-gun loading and purchases to switch into the main
 * menu mode. ProcessEvent turns UI events into gun choices, purchase prompts and cache clearing;
 * confirmation replies come back tagged with the label given to DisplayConfirmationScene.
 */
using UnityEngine;
using System.Collections;
using System.Xml;
using System;


public class MainerMenuMode : Mode
{
	private const string downloadingFailedMessage = "FAILED TO DOWNLOAD\nREQUIRED INFORMATION.\nTRY RESTARTING THE APP.";	
	
	
	private const string initialCameraName = "Cam_MainerMenu";	
	private const string initialSceneName = "MainerMenu_Scene";
	private const string loadSceneName = "LoadWebLink_Scene";
	private const string EVT_LoadMenu = "EVT_LoadMenu";

	private const string AR308_FreeVersionMessage = "AR308 Platform available for purchase\n\nPlease upgrade to full version\nbefore adding AR308.";
	private const string AR308_PaidVersionMessage = "AR308 Platform available for purchase\n\nPlease click YES to begin\nin-app purchase.";
	
	private const string R700_FreeVersionMessage = "R700 Platform available for purchase\n\nPlease upgrade to full version\nbefore adding R700.";
	private const string R700_PaidVersionMessage = "R700 Platform available for purchase\n\nPlease click YES to begin\nin-app purchase.";

	private const string clearCachePromptMessage = "Clearing cache will force all\nparts to re-download.\nIf you are having issues with\nparts not loading, please try this.";
	private const string cacheClearedMessage = "Cache Cleared";
	
	private UITextField LoadWebLink_URL;
	/// <summary>
	/// Set by LoadSharedGun only when every gun in the reply is usable; Update then counts
	/// ShareGunTimer down from 1 second before entering the main menu.
	/// </summary>
	private bool ShareGunDownloaded = false;
	private float ShareGunTimer = 1.0f;
	
	/// <summary>
	/// Starts large so the camera cycle in Update stays idle until roomLoadFinished sets it to
	/// zero.
	/// </summary>
	private float CamTimer = 2000.0f;
	
	/// <summary>
	/// Static flags polled by Update: when either is set, Update clears both, picks that gun and
	/// enters the main menu. Resume clears them so returning to this mode does not jump straight
	/// back out.
	/// </summary>
	public static bool JustPurchasedAR308 = false;
	public static bool JustPurchasedR700 = false;
	
	public enum CameraShotCams
	{
		Cam_01 = 0,
		Cam_02,
		Cam_03,
		Cam_04,
		Cam_05,
		Cam_END
	}
	
	/// <summary>
	/// Defaults to Cam_01, so the first expiry after the room loads advances to Cam_02 and shows
	/// the first animated camera.
	/// </summary>
	public CameraShotCams CamState;
	
	
	
	public MainerMenuMode() : base(ModeType.MainerMenu)
	{
	}

	public override void Enter()
	{
		base.Enter();

		Debug.Log("[MainerMenuMode] Enter()");

		SetInitialCamera();
		
		LoadUI();
		SplytUtils.Init();

		// Downloads run in the background; the mode becomes Active right away, before any of them
		// finish.
		ModeManager.Coroutine(this.DownloadInformation());


		state = ModeState.Active;
	}
	
	/// <summary>
	/// Steps run in a fixed order. A failed user-info download is only logged and the sequence goes
	/// on, but a failed flavor or tip text download ends the coroutine, so neither the shared gun
	/// load nor the in-app messages start.
	/// </summary>
	public IEnumerator DownloadInformation()
	{
		UserInformation.Initialize();
		
		DownloadRequest request = WebUtils.UserInfoQuery();
		yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());
		
		if(String.IsNullOrEmpty(request.error))
		{
			if(!UserInformation.LoadFromXml(request.www.text))
			{				
				Debug.LogError("[MainMenuMode] Failed to load user information");
			}
		}
		else
		{
			Debug.LogError("[MainMenuMode] Failed to load user information from the web " + request.error);
		}
		
		SplytUtils.InitConfirmation();

		
		if(UIManager.GUNSTRUCTION_DURACOAT)
		{
			request = WebUtils.CustomFlavorTextQuery("Duracoat");
			yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());
			if(!String.IsNullOrEmpty(request.error))
			{
				Debug.LogError("[MainerMenuMode] Failed to load FlavorText xml from the web " + request.error);
				yield break;
			}			
			MainMenuMode.LoadFlavorTextFromXML(request.www.text);
		}
		

		request = WebUtils.TipTextQuery("AR15");
    		yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());
		if(!String.IsNullOrEmpty(request.error))
		{
			Debug.LogError("[MainerMenuMode] Failed to load TipText xml from the web " + request.error);
			yield break;
		}
		SceneManager.LoadTipTextFromXML(request.www.text, "AR15");
        
		request = WebUtils.TipTextQuery("AR308");
    		yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());
        
		if(!String.IsNullOrEmpty(request.error))
		{
			Debug.LogError("[MainerMenuMode] Failed to load TipText xml from the web " + request.error);
			yield break;
		}
		SceneManager.LoadTipTextFromXML(request.www.text, "AR308");
        
		request = WebUtils.TipTextQuery("R700");
    		yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());
        
		if(!String.IsNullOrEmpty(request.error))
		{
			Debug.LogError("[MainerMenuMode] Failed to load TipText xml from the web " + request.error);
			yield break;
		}
		SceneManager.LoadTipTextFromXML(request.www.text, "R700");
		
		
		// A pending shared gun GUID takes the place of the in-app message download; only one of
		// the two is started.
		if(WebUtils.SharedGunGUID != null)
		{
			ModeManager.Coroutine(LoadSharedGun());
		}
		else
		{
			ModeManager.Coroutine(WebUtils.DownloadInAppMessages());
		}
	}
	
	public override void Suspend(ModeType _nextModeType)
	{
		Debug.Log("[MainerMenuMode] Suspend()");
		UnloadUI();
		state = ModeState.Suspended;
	}
	
	/// <summary>
	/// Unlike Enter, the downloads are not repeated here; only the camera, tip order and UI are
	/// reset.
	/// </summary>
	public override void Resume(ModeType _previousModeType)
	{
		Debug.Log("[MainerMenuMode] Resume()");
		
		JustPurchasedAR308 = false;
		JustPurchasedR700 = false;
		
		SetInitialCamera();
		SceneManager.ResetNextTip();
		LoadUI();
		state = ModeState.Active;
		
	}
	
	/// <summary>
	/// Always false here, while the base class allows exit whenever the mode is Active.
	/// </summary>
	public override bool CanExit()
	{
		Debug.Log("[MainerMenuMode] CanExit()");
		return false;
	}
	
	public override void Exit()
	{
		base.Exit();
		
		Debug.Log("[MainerMenuMode] Exit()");
		
		state = ModeState.Exitting;
		UnloadUI();
	}
	
	public void SetInitialCamera()
	{
		CameraManager.SetTargetFromCameraSettings(initialCameraName);
		CameraManager.StaticMode();
		CameraManager.SnapToTarget(false);

	}

	/// <summary>
	/// The room asset loads asynchronously; the downloading overlay shown here is hidden by
	/// roomLoadFinished when the callback fires. Elements are matched by the second '_'-separated
	/// token of their name, so an element named like "Txt_Version" receives the version string.
	/// </summary>
	protected override void LoadUI()
	{
		UIManager.DisplayDownloadingScene(true, false);
		WebUtils.LoadAsset("ENV_GunRack_Mobile", Revision.RoomRevision, roomLoadFinished);
		
		UIScene scene = UIManager.LoadScene(initialSceneName);
		
		foreach(SceneElementInformation Element in scene.elements)
		{
			// Extract a UIElement type for easy code completion :)
			UIElement element = Element.element;
		
			// Split up the current object name using the _ as deliminator
			string[] elementInformation = element.name.Split('_');
		
			// Handle the so called invalid name
			if(elementInformation.Length < 2)
			{
				continue;
			}
		
			switch(elementInformation[1])
			{
			case "Version":
				string prefix = string.Empty;
				// The two targets are checked one after the other, so on the ASUS_PC target the
				// prefix becomes "SHOT " and on Development "DEV "; any other target leaves it
				// empty.
				if(WebUtils.GetTarget() == WebUtils.WebLocation.Development)
				{
					prefix = "DEV ";
				}
				if(WebUtils.GetTarget() == WebUtils.WebLocation.ASUS_PC)
				{
					prefix = "SHOT ";
				}
				
				if(UIManager._deviceName == UIManager.DeviceOptions.iPhone5)
				{
					element.SetDynamicText(prefix + UIManager.GUNSTRUCTION_VERSION_ANDROID);
				}
				else
				{
					element.SetDynamicText(prefix + UIManager.GUNSTRUCTION_VERSION_ANDROID_HD);
				}
				
				break;
			}
		}
		
		// The link-entry scene is built hidden; its TextField element is kept in LoadWebLink_URL
		// for ProcessEvent and UnloadUI.
		UIScene loadScene = UIManager.LoadScene(loadSceneName);
		loadScene.hidden = true;
		foreach(SceneElementInformation Element in loadScene.elements)
		{
			// Extract a UIElement type for easy code completion :)
			UIElement element = Element.element;
		
			// Split up the current object name using the _ as deliminator
			string[] elementInformation = element.name.Split('_');
		
			// Handle the so called invalid name
			if(elementInformation.Length < 2)
			{
				continue;
			}
		
			switch(elementInformation[1])
			{
			case "TextField":
				LoadWebLink_URL = (UITextField)element;
				break;
				}
			}
	}

	/// <summary>
	/// Removes every room object that roomLoadFinished parented under Room_Node, so a later LoadUI
	/// does not add a second room. LoadWebLink_URL must already be set by LoadUI before this runs.
	/// </summary>
	protected override void UnloadUI()
	{
		GameObject roomNode = GameObject.Find("Room_Node");
		for( int index = roomNode.transform.childCount - 1; index >= 0; index-- )
		{
			UnityEngine.Object.Destroy( roomNode.transform.GetChild( index ).gameObject );
		}
        UIManager.UnloadScene(initialSceneName);
        LoadWebLink_URL.text = string.Empty;
        UIManager.UnloadScene(loadSceneName);
    }

	public override void Update()
	{

		// Example: once roomLoadFinished sets CamTimer to 0, the next frame moves to Cam_02, then
		// every 10 seconds on through Cam_05, after which Cam_END wraps back to Cam_01 and the
		// initial camera.
		CamTimer -= Time.deltaTime;
		if(CamTimer < 0.0f)
		{
			CamState++;
			if(CamState >= CameraShotCams.Cam_END)
				CamState = CameraShotCams.Cam_01;

			switch(CamState)
			{
			case CameraShotCams.Cam_01:
				CameraManager.SetTargetFromCameraSettings(initialCameraName);
				CameraManager.TransitionToTarget("Gun_Porn_LONG", null, false);
				CamTimer = 10f;
				break;
			case CameraShotCams.Cam_02:
				CameraManager.SetTargetFromCameraSettings("Cam_MainerMenuAnim_01");
				CameraManager.TransitionToTarget("Gun_Porn_LONG", null, false);
				CamTimer = 10f;
				break;
			case CameraShotCams.Cam_03:
				CameraManager.SetTargetFromCameraSettings("Cam_MainerMenuAnim_02");
				CameraManager.TransitionToTarget("Gun_Porn_LONG", null, false);
				CamTimer = 10f;
				break;			
			case CameraShotCams.Cam_04:
				CameraManager.SetTargetFromCameraSettings("Cam_MainerMenuAnim_03");
				CameraManager.TransitionToTarget("Gun_Porn_LONG", null, false);
				CamTimer = 10f;
				break;
			case CameraShotCams.Cam_05:
				CameraManager.SetTargetFromCameraSettings("Cam_MainerMenuAnim_04");
				CameraManager.TransitionToTarget("Gun_Porn_LONG", null, false);
				CamTimer = 10f;
				break;
			}
		}
		
		
		// The downloading overlay is shown again each frame while the one-second delay runs.
		if(ShareGunDownloaded == true)
		{
			UIManager.DisplayDownloadingScene(true);
			ShareGunTimer -= Time.deltaTime;
			if(ShareGunTimer < 0.0f)
			{
				ShareGunDownloaded = false;
				UIManager.DisplayDownloadingScene(true);
				// These three gun types use "Receiver" as their root category and all others use
				// "LowerReceiver", matching the categories set in ProcessEvent.
				if(SceneManager.GunType.Equals("R700") || SceneManager.GunType.Equals("AK") || SceneManager.GunType.Equals("M870"))
				{
					SceneManager.GunRootCategory = "Receiver";
				}
				else				
				{
					SceneManager.GunRootCategory = "LowerReceiver";
				}
				ModeManager.EnterMode(ModeManager.CreateMode(ModeType.MainMenu));
			}
		}
		
		// AR308 wins if both flags are set; both are cleared either way so only one mode switch
		// happens.
		if(JustPurchasedAR308 == true)
		{
			JustPurchasedAR308 = false;
			JustPurchasedR700 = false;
			SceneManager.GunType = "AR308";
			SceneManager.GunRootCategory = "LowerReceiver";
			GunModel.activeCaliber.calSize = Caliber.GetDiameterFromString("cal308Win");

			ModeManager.EnterMode(ModeManager.CreateMode(ModeType.MainMenu));
		}
		else if(JustPurchasedR700 == true)
		{
			JustPurchasedR700 = false;
			JustPurchasedAR308 = false;
			SceneManager.GunType = "R700";
			SceneManager.GunRootCategory = "Receiver";
			
			ModeManager.EnterMode(ModeManager.CreateMode(ModeType.MainMenu));
		}
	}

	/// <summary>
	/// Simple events return true, but ConfirmBoxResult and EVT_LoadMenu leave the switch with break
	/// and fall through to return false even when handled.
	/// </summary>
	public override bool ProcessEvent(string _event, string _value, string _value2)
	{
		Debug.Log("[MainerMenuMode] ProcessEvent( " + _event + " Data:" + _value + " )");
		
		switch(_event)
		{
		case "TextFieldChanged":				
			// Extracts a saved-gun GUID from the pasted link text; a null result leaves the mode
			// unchanged.
			string gunGUID = WebUtils.GetSavedGunGUID(LoadWebLink_URL.text);
			if(gunGUID != null)
			{
				WebUtils.singleton.LoadSharedGun(gunGUID);
				ModeManager.Coroutine(this.LoadSharedGun());
			}
			return true;
			
		case "CloseMessageBox":
			UIManager.CloseMessageScene();
			return true;
			
		case "HeadsUp_Close":
			UIManager.CloseHeadsUpScene();
			return true;
			
		case "HeadsUp":
			ModeManager.Coroutine(LoadHeadsupMenu("Android"));
			return true;
			
		case "ClearCache":
			UIManager.DisplayConfirmationScene(clearCachePromptMessage, "CLEARCACHE");
			return true;
			
		case "RestorePurchases":
			string[] skus = {"net.gunstruction.lite.fullupgrade", "net.gunstruction.full.ar308upgrade", "net.gunstruction.full.r700upgrade"};
			Prime31.GoogleIAB.queryInventory(skus);
			return true;
			
		// _value carries the button ("Yes") and _value2 the tag given when the confirmation was
		// shown, e.g. "CLEARCACHE" from the ClearCache event. The confirmation scene is closed for
		// every tag, including unknown ones.
		case "ConfirmBoxResult":
			switch(_value2)
			{
			case "CLEARCACHE":
				if(_value == "Yes")
				{   
                    Debug.Log("[MainerMenuMode] Clearing Cache");
					// Increments the cache modifier rather than deleting anything here.
					Revision.ClearCacheModifier++;
					UIManager.DisplayMessageScene(cacheClearedMessage, "CloseMessageBox");
				}
				break;
			case "AR308":
				if(_value == "Yes")
				{   
                    Prime31.GoogleIAB.purchaseProduct("net.gunstruction.full.ar308upgrade", "voodoobullshittestpayload");
				}
				break;
			case "R700":
				if(_value == "Yes")
				{   
                    Prime31.GoogleIAB.purchaseProduct("net.gunstruction.full.r700upgrade", "voodoobullshittestpayload2");
				}
				break;
			// Tag used by the free-build prompts for gun choices "2" and "5"; answering Yes opens
			// the AR15 with DirectLoad set instead of the chosen gun.
			case "FREE":
				if(_value == "Yes")
				{   
					MainMenuMode.DirectLoad = true;
					SceneManager.GunType = "AR15";
					SceneManager.GunRootCategory = "LowerReceiver";
					GunModel.activeCaliber.calSize = Caliber.GetDiameterFromString("223Rem");
					
					ModeManager.EnterMode(ModeManager.CreateMode(ModeType.MainMenu));
				}
				break;
			}
		
			UIManager.CloseConfirmationScene();
			break;
			
		case EVT_LoadMenu:
			// Menu values "1" to "5" use the same numbering as the Gun node read in LoadSharedGun:
			// AR15, AR308, AK, M870, R700.
			switch(_value)
			{
			case "1":
				SceneManager.GunType = "AR15";
				SceneManager.GunRootCategory = "LowerReceiver";
				GunModel.activeCaliber.calSize = Caliber.GetDiameterFromString("cal223rem");
				ModeManager.EnterMode(ModeManager.CreateMode(ModeType.MainMenu));
				break;
			case "2":
						// Gated guns check the free build first, then ownership; only an owned gun
						// is entered directly, otherwise a confirmation is shown and the reply
						// comes back through ConfirmBoxResult.
						if(UIManager.GUNSTRUCTION_FREE)
						{
							UIManager.DisplayConfirmationScene(AR308_FreeVersionMessage, "FREE");
						}
						else if(!UIManager.GUNSTRUCTION_AR308)
						{
					UIManager.DisplayConfirmationScene(AR308_PaidVersionMessage, "AR308");
				}
				else
				{
					SceneManager.GunType = "AR308";
					SceneManager.GunRootCategory = "LowerReceiver";
					GunModel.activeCaliber.calSize = Caliber.GetDiameterFromString("cal308Win");
					ModeManager.EnterMode(ModeManager.CreateMode(ModeType.MainMenu));
				}
				
				break;
			case "3":
				SceneManager.GunType = "AK";
				SceneManager.GunRootCategory = "Receiver";
				ModeManager.EnterMode(ModeManager.CreateMode(ModeType.MainMenu));
				
				break;
			case "4":
				SceneManager.GunType = "M870";
				SceneManager.GunRootCategory = "Receiver";
				ModeManager.EnterMode(ModeManager.CreateMode(ModeType.MainMenu));
				break;
			case "5":
				
				if(UIManager.GUNSTRUCTION_FREE)
				{
					UIManager.DisplayConfirmationScene(R700_FreeVersionMessage, "FREE");
				}
				else if(!UIManager.GUNSTRUCTION_R700)
				{
					UIManager.DisplayConfirmationScene(R700_PaidVersionMessage, "R700");
				}
				else
				{
					SceneManager.GunType = "R700";
					SceneManager.GunRootCategory = "Receiver";
					ModeManager.EnterMode(ModeManager.CreateMode(ModeType.MainMenu));
				}
				break;
			}
			break;
		}
		
		return false;
	}
	
	/// <summary>
	/// The platform string only selects which Platform node of the downloaded XML is shown; parsing
	/// and display run in a separate coroutine that is not awaited.
	/// </summary>
	public IEnumerator LoadHeadsupMenu(string platform)
	{
		DownloadRequest request = WebUtils.HeadsUpQuery();
		yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());
		if(!String.IsNullOrEmpty(request.error))
		{
			Debug.LogError("[MainerMenuMode] Failed to load HeadsUp xml from the web " + request.error);
			yield break;
		}
		
		WebUtils.singleton.StartCoroutine(LoadHeadsUpFromXML(request.www.text, platform));
	}
	
	/// <summary>
	/// Reads the SavedGun reply: the Gun node picks the gun type by the same "1" to "5" numbering
	/// as the menu, and the Caliber node sets the active caliber. An unowned AR308 or R700 hides
	/// the overlay and shows a purchase prompt instead of loading. Every failure path hides the
	/// overlay.
	/// </summary>
	public IEnumerator LoadSharedGun()
	{
		UIManager.DisplayDownloadingScene(true);
		DownloadRequest request = WebUtils.SharedGunTypeQuery(WebUtils.SharedGunGUID);
		yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());
		if(!String.IsNullOrEmpty(request.error))
		{
			Debug.LogWarning("[MainerMenu] ShareCurrentGunType Failed to save specified gun: " + request.error);
			UIManager.DisplayDownloadingScene(false);
		}
		else
		{
			Debug.Log("[MainerMenu] ShareCurrentGunType save query Result:\n" + request.www.text);
		
		
			XmlNode rootNode = XML.LoadRootXmlNode(request.www.text, "SavedGun");
			
			if(rootNode != null)
			{
				bool purchaseCheck = true;
				// Nodes are handled in document order, so the gun type and caliber come from the
				// last Gun and Caliber nodes present.
				foreach(XmlNode childNode in rootNode.ChildNodes)
				{
					switch(childNode.Name)
					{
					case "Gun":
						switch(childNode.InnerText)
						{
						case "1":
							SceneManager.GunType = "AR15";
							break;
						case "2":
							if(UIManager.GUNSTRUCTION_AR308)
							{
								SceneManager.GunType = "AR308";
							}
							else
							{
						UIManager.DisplayDownloadingScene(false);
								purchaseCheck = false;
						UIManager.DisplayConfirmationScene(MainerMenuMode.AR308_PaidVersionMessage, "AR308");
							}
							break;
						case "3":
							SceneManager.GunType = "AK";
							break;
						case "4":
							SceneManager.GunType = "M870";
							break;
						case "5":
							if(UIManager.GUNSTRUCTION_R700)
							{
								SceneManager.GunType = "R700";
							}
							else
							{
						UIManager.DisplayDownloadingScene(false);
								purchaseCheck = false;
						UIManager.DisplayConfirmationScene(MainerMenuMode.R700_PaidVersionMessage, "R700");
							}
							break;
						}
						
						break;
						
					case "Caliber":
							GunModel.activeCaliber.calSize = Caliber.GetDiameterFromString(childNode.InnerText);
						break;
					}
				}
				
				
				if(purchaseCheck == true)
				{
				ShareGunDownloaded = true;
			}
		}
			else
			{
				UIManager.DisplayDownloadingScene(false);
			}
		}
		
	}
	
	/// <summary>
	/// Callback for the room asset requested in LoadUI. A null object shows the download failure
	/// message; an object that is not a GameObject is only logged.
	/// </summary>
	public void roomLoadFinished(UnityEngine.Object prefabObject, string identifier)
	{
		UIManager.DisplayDownloadingScene(false);
		
		if(prefabObject == null)
		{
			Debug.LogError("[MainerMenuMode] room finished loading. prefabObject was null");
			UIManager.DisplayMessageScene(downloadingFailedMessage, "DownloadFailed");
			return;
		}
		
		GameObject roomPrefab = null;
		if(prefabObject is GameObject)
			roomPrefab = (GameObject)prefabObject;
	
		if(roomPrefab == null)
		{
			Debug.LogError("[MainerMenuMode] room finihsed loading, Download callback passed wrong kind of object");
			return;
		}
        
		GameObject newRoom = UnityEngine.Object.Instantiate(roomPrefab, Vector3.zero, Quaternion.identity) as GameObject;		                
		ShaderCopyHACK.HACKFixShadersFromAssetBundle(newRoom);
		// Removes the "(Clone)" suffix Unity adds to instantiated objects, leaving the prefab's
		// own name.
		newRoom.name = newRoom.name.Replace("(Clone)", string.Empty);
		
		GameObject roomNode = GameObject.Find("Room_Node");
		SceneUtils.ParentAndResetTransform(newRoom.transform, roomNode.transform);
		// Zero makes the next Update start the camera cycle.
		CamTimer = 0.0f;
		WebUtils.singleton.SetiOSPlayer(string.Empty);
	}
	
	/// <summary>
	/// Only turns ownership on: a stored "true" sets a flag that is still false, and nothing here
	/// ever clears a flag.
	/// </summary>
	public static void RefreshInAppPurchases()
	{
		
		if(UIManager.GUNSTRUCTION_AR308 == false)
		{
			if(PlayerPrefs.GetString("AR308VersionPaid", "false").Equals("true"))
			{
				UIManager.GUNSTRUCTION_AR308 = true;
			}
		}
		
		if(UIManager.GUNSTRUCTION_R700 == false)
		{
			if(PlayerPrefs.GetString("R700VersionPaid", "false").Equals("true"))
			{
				UIManager.GUNSTRUCTION_R700 = true;
			}
		}
		
		
	}
	
   /// <summary>
   /// Each matching Platform node overwrites text, link and image with those of its later children;
   /// if no node matches, the heads-up scene is shown with null values.
   /// </summary>
   public IEnumerator LoadHeadsUpFromXML(string _content, string platform)
    {
        XmlNode rootNode = XML.LoadRootXmlNode(_content, "HeadsUp");
        if (rootNode == null)
		yield break;

	string text = null;
	string url = null;

        string urlbuttontext = null;

        Texture2D file = null;

        foreach (XmlNode childNode in rootNode.ChildNodes)
        {
            if (XML.InvalidXmlNode(childNode, "Platform"))
                continue;

            if (childNode.Attributes["id"] != null)
            {
                if (childNode.Attributes["id"].InnerText.Equals(platform))
                {

                    foreach (XmlNode grandchildNode in childNode.ChildNodes)
                    {
                        if (grandchildNode.Attributes["text"] != null)
                        {
                            // Turns the two-character sequence backslash-n in the attribute into
                            // real line breaks.
                            text = grandchildNode.Attributes["text"].Value.Replace("\\n", "\n");
                        }

                        if (grandchildNode.Attributes["link"] != null)
                        {
                            url = grandchildNode.Attributes["link"].Value;
                            urlbuttontext = grandchildNode.Attributes["urltext"].Value;
                        }
				if (grandchildNode.Attributes["file"] != null)
                        {
                            string fileValue = grandchildNode.Attributes["file"].Value;
                            
                            // An 80x80 texture is created and handed to the image query, and the
                            // download is waited on before the scene is shown.
                            file = new Texture2D(80, 80);                                                       
                            DownloadRequest request = WebUtils.HeadsUpImageQuery(fileValue, file);
                            yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());
                        }
                    }                            
                }
            }
        }
        
        UIManager.DisplayHeadsUpScene(text, url, urlbuttontext, file);

        yield return true;
    }
}
