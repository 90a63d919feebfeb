using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class MainMenuMode : Mode
{
    public const string DOWNLOADING_SAVED_GUN = "DownloadingSavedGun";

    private const string initialCameraName = "Cam_MainMenu";
    private const string initialSceneName = "MainMenu";

    private const string downloadingCrackedMessage = "ERROR CODE: 0x01CE4FF (FAILED TO DOWNLOAD).";
    private const string downloadingFailedMessage = "FAILED TO DOWNLOAD\nREQUIRED INFORMATION.\nTRY RESTARTING THE APP.";
    private const string downloadingGunFailedMessage = "FAILED TO DOWNLOAD GUN.";


    private float CamTimer = 8.0f;

    private bool buildButtonSelectable = false;
    private UIScene mainMenuScene;
    private bool downloadingScratchGun = false;
    private bool newPartsModeChosen = false;

    private float fpsSampleTime;
    private int fpsFrameTotal;

    public static bool DirectLoad = false;

    public CameraShotCams CamState;

    public enum CameraShotCams { Cam_01, Cam_02, Cam_03, Cam_04, Cam_05, Cam_END };

	public MainMenuMode () : base(ModeType.MainMenu)
	{ }

    public override void Enter ()
    {
        base.Enter();
        Debug.Log("[MainMenuMode] Enter()");

        SetInitialCamera();

        buildButtonSelectable = true;
        downloadingScratchGun = false;

        ModeManager.Coroutine(DownloadInformation());

        state = ModeState.Active;
    }

    public static string StoredPlatformName = "AR15 Platform";

    public override void Suspend (ModeType _nextModeType)
    {
        SetInitialCamera();

        Debug.Log("[MainMenuMode] Suspend()");

        UnloadUI();
        if(GunModel.heroGun != null)
        {
            GameObject.Destroy(GunModel.heroGun.gameObject);
            GunModel.heroGun = null;
        }

        state = ModeState.Suspended;
    }

    public override void Resume (ModeType _previousModeType)
    {
        Debug.Log("[MainMenuMode] Resume()");
        if(UIManager.GUNSTRUCTION_FREE && PlayerPrefs.GetString("FullVersionPaid","false").Equals("true"))
        {
            UIManager.GUNSTRUCTION_FREE = false;
        }
        if(GunModel.heroGun != null)
        {
            GameObject.Destroy(GunModel.heroGun.gameObject);
            GunModel.heroGun = null;
        }
        if(GunModel.currentGun != GunModel.heroGun && GunModel.currentGun != null)
        {
            GameObject.Destroy(GunModel.currentGun.gameObject);
        }
        GunModel.currentGun = null;

        SetInitialCamera();

        buildButtonSelectable = true;
        downloadingScratchGun = false;

        LoadUI();

        if(GunModel.heroGun == null)
        {
            UIManager.DisplayDownloadingScene(true);
            DownloadHeroGun();
        }
        else
        {
            GunModel.heroGun.Show(true);
        }

        state = ModeState.Active;

        CamTimer = 2.0f;
        CamState = CameraShotCams.Cam_01;
    }

    public override bool CanExit ()
    {
        return true;
    }

    public override void Exit ()
    {
        base.Exit();
        Debug.Log("[MainMenuMode] Exit()");

        state = ModeState.Exitting;

        UnloadUI();

        if(GunModel.heroGun != null)
        {
            GameObject.Destroy(GunModel.heroGun.gameObject);
        }
        GunModel.heroGun = null;
    }

    public void SetInitialCamera ()
    {
        CameraManager.SetTargetFromCameraSettings(initialCameraName);
        CameraManager.StaticMode();
        CameraManager.SnapToTarget(false);
    }

    protected override void LoadUI ()
    {
        string suffix = string.Empty;

        if(SceneManager.GunType == "AR15")
        {
            suffix = "_Scene";
        }
        else
        {
            suffix = SceneManager.GunType+"_Scene";
        }

        mainMenuScene = UIManager.LoadScene(initialSceneName+suffix);

        UILabel flavorHeader = null;
        UILabel flavorBody = null;

        foreach(SceneElementInformation ei in mainMenuScene.elements)
        {
            UIElement _element = ei.element;
            string[] elementComponents = _element.name.Split('_');

            if(elementComponents.Length < 2)
            {
                continue;
            }

            switch(elementComponents[1])
            {
                case "Version":

                    string versionPrefix = string.Empty;
                    if(WebUtils.GetTarget() == WebUtils.WebLocation.Development)
                    {
                        versionPrefix = "DEV ";
                    }
                    if(WebUtils.GetTarget() == WebUtils.WebLocation.ASUS_PC)
                    {
                        versionPrefix = "SHOT ";
                    }

                    if(UIManager._deviceName == UIManager.DeviceOptions.iPhone5)
                    {
                        _element.SetDynamicText(versionPrefix + UIManager.GUNSTRUCTION_VERSION_ANDROID);
                    }
                    else
                    {
                        _element.SetDynamicText(versionPrefix + UIManager.GUNSTRUCTION_VERSION_ANDROID_HD);
                    }
                    break;

                case "Info01":
                    flavorHeader = (UILabel)_element;
                    break;

                case "Info02":
                    flavorBody = (UILabel)_element;
                    break;
                case "Platform":
                    switch(SceneManager.GunType)
                    {
                    case "AR15":
                        StoredPlatformName = "AR15 PLATFORM";
                        break;
                    case "AR308":
                        StoredPlatformName = "AR308 PLATFORM";
                        break;
                    case "R700":
                        StoredPlatformName = "R700 PLATFORM";
                        break;
                    case "AK":
                        StoredPlatformName = "AK PLATFORM";
                        break;
                    }
                    _element.SetDynamicText(StoredPlatformName);
                    break;
            }
        }

        if(flavorHeader != null && flavorBody != null && FlavorTxtData.Count > 0)
        {
            int roll = UnityEngine.Random.Range(0, FlavorTxtData.Count);
            _FlavorTxtData flavorData = FlavorTxtData[roll];
            flavorHeader.SetDynamicText(flavorData.Header);
            flavorBody.SetDynamicText(flavorData.Body);
        }

    }

    protected override void UnloadUI ()
    {
        string suffix = string.Empty;

        if(SceneManager.GunType == "AR15")
        {
            suffix = "_Scene";
        }
        else
        {
            suffix = SceneManager.GunType+"_Scene";
        }
        UIManager.UnloadScene(initialSceneName+suffix);
    }

    public void explodeLoadFinished (UnityEngine.Object prefabObject, string identifier)
    {
        if(prefabObject == null)
        {
            Debug.LogError("[explodeLoadFinished] prefabObject was null");
            return;

        }

        GameObject prefab = null;
        if(prefabObject as GameObject)
        {
            prefab = (GameObject)prefabObject;
        }
        if(prefab == null)
        {
            Debug.LogError("[explodeLoadFinished] Download callback passed wrong kind of object");
            return;
        }

        GameObject newExploder = GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
#if UNITY_EDITOR
        WebUtils.singleton.HACKFixShadersFromAssetBundle(newExploder);
#else
        ShaderCopyHACK.HACKFixShadersFromAssetBundle(newExploder,false);
#endif
        newExploder.name = newExploder.name.Replace("(Clone)", string.Empty);

        GameObject parent = GameObject.Find("Gunstruction");

        SceneUtils.ParentAndResetTransform(newExploder.transform, parent.transform);
    }

    public void roomLoadFinished (UnityEngine.Object prefabObject, string identifier)
    {

        if(prefabObject == null)
        {
            Debug.LogError("[roomLoadFinished] prefabObject was null");

            UIManager.DisplayMessageScene(downloadingFailedMessage, "DownloadFailed", string.Empty);

            return;
        }

        GameObject prefab = null;
        if(prefabObject as GameObject)
        {
            prefab = (GameObject)prefabObject;
        }
        if(prefab == null)
        {
            Debug.LogError("[roomLoadFinished] Download callback passed wrong kind of object");
            return;
        }

        GameObject newRoom = GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
#if UNITY_EDITOR
        WebUtils.singleton.HACKFixShadersFromAssetBundle(newRoom);
#else
        ShaderCopyHACK.HACKFixShadersFromAssetBundle(newRoom,false);
#endif
        newRoom.name = newRoom.name.Replace("(Clone)", string.Empty);

        GameObject roomNode = GameObject.Find("Room_Node");
        for(int _childIndex = roomNode.transform.childCount - 1; _childIndex >= 0; _childIndex--)
        {
            GameObject.Destroy(roomNode.transform.GetChild(_childIndex).gameObject);
        }

        SceneUtils.ParentAndResetTransform(newRoom.transform, roomNode.transform);
        WebUtils.singleton.SetiOSPlayer(string.Empty);
    }

    public IEnumerator DownloadInformation ()
    {
        Debug.Log("[MainMenuMode] DownloadInformation");


        yield return ModeManager.Coroutine(Backpack.DownloadBackpack(false));

        LoadUI();
        UIManager.DisplayDownloadingScene(true);

        WebUtils.LoadAsset("ExplodeGroups_"+SceneManager.GunType, Revision.FullgunRevision, explodeLoadFinished);
        WebUtils.LoadAsset("ENV_Flat", Revision.RoomRevision, roomLoadFinished);

        downloadingState = DownloadingState.XmlData;

        DownloadRequest request = WebUtils.GunQuery();
        yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());

        if(!string.IsNullOrEmpty(request.error))
        {
            Debug.LogError("[MainMenuMode] Failed to load gun information from the web "+request.error);
            downloadingState = DownloadingState.Failed;
            yield break;
        }

        if(!Gun.LoadGunInformationFromXml(request.www.text))
        {
            Debug.LogError("[MainMenuMode] Failed to load gun information from database");
            downloadingState = DownloadingState.Failed;
            yield break;
        }

        List<int> bundleIds = new List<int>();

        int bundleId = Gun.GetHeroGunBundleId();
        if(bundleId >= 0)
        {
            bundleIds.Add(bundleId);
        }

        // All calibers to prevent lag when downloading cals

        bundleId = Gun.GetScratchGunBundleId(Caliber.Diameter.cal22lr);
        if(bundleId >= 0)
        {
            bundleIds.Add(bundleId);
        }

        bundleId = Gun.GetScratchGunBundleId(Caliber.Diameter.cal223rem);
        if(bundleId >= 0)
        {
            bundleIds.Add(bundleId);
        }

        bundleId = Gun.GetScratchGunBundleId(Caliber.Diameter.cal300blk);
        if(bundleId >= 0)
        {
            bundleIds.Add(bundleId);
        }

        bundleId = Gun.GetScratchGunBundleId(Caliber.Diameter.cal65grendel);
        if(bundleId >= 0)
        {
            bundleIds.Add(bundleId);
        }

        bundleId = Gun.GetScratchGunBundleId(Caliber.Diameter.cal68spc);
        if(bundleId >= 0)
        {
            bundleIds.Add(bundleId);
        }

        bundleId = Gun.GetScratchGunBundleId(Caliber.Diameter.cal9mm);
        if(bundleId >= 0)
        {
            bundleIds.Add(bundleId);
        }

        bundleId = Gun.GetScratchGunBundleId(Caliber.Diameter.cal308Win);
        if(bundleId >= 0)
        {
            bundleIds.Add(bundleId);
        }

        bundleId = Gun.GetScratchGunBundleId(Caliber.Diameter.cal65cm);
        if(bundleId >= 0)
        {
            bundleIds.Add(bundleId);
        }

        bundleId = Gun.GetScratchGunBundleId(Caliber.Diameter.cal308GII);
        if(bundleId >= 0)
        {
            bundleIds.Add(bundleId);
        }

        bundleId = Gun.GetScratchGunBundleId(Caliber.Diameter.cal545x39);
        if(bundleId >= 0)
        {
            bundleIds.Add(bundleId);
        }

        bundleId = Gun.GetScratchGunBundleId(Caliber.Diameter.cal762x39);
        if(bundleId >= 0)
        {
            bundleIds.Add(bundleId);
        }

        request = WebUtils.ManufacturerQuery();
        yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());

        if(!string.IsNullOrEmpty(request.error))
        {
            Debug.LogError("[MainMenuMode] Failed to load manufacturer information from the web "+request.error);
            downloadingState = DownloadingState.Failed;
            yield break;
        }
        if(!Manufacturer.LoadManufacturersFromXml(request.www.text))
        {
            Debug.LogError("[MainMenuMode] Failed to load manufacturers from database");
            downloadingState = DownloadingState.Failed;
            yield break;
        }
        //Dealers shouldn't ever change, so we only need to update if we dont'have any
        if(Dealer.NeedToLoadDealers())
        {
            request = WebUtils.DealerQuery();
            yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());

            if(!string.IsNullOrEmpty(request.error))
            {
                Debug.LogError("[MainMenuMode] Failed to load dealer information from the web "+request.error);
                downloadingState = DownloadingState.Failed;
                yield break;
            }
            if(!Dealer.LoadDealersFromXml(request.www.text))
            {
                Debug.LogError("[MainMenuMode] Failed to load dealers from database");
                downloadingState = DownloadingState.Failed;
                yield break;
            }
        }
        request = WebUtils.RailInformationQuery();
        yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());

        if(!string.IsNullOrEmpty(request.error))
        {
            Debug.LogError("[MainMenuMode] Failed to load RailSpacing xml from the web "+request.error);
            downloadingState = DownloadingState.Failed;
            yield break;
        }

        RailInformation.LoadFromXML(request.www.text);

        //start download for vendor logos image asset bundle
        //if it hasnt been loaded already
        if(UIManager.vendorLogos == null)
        {
            request = WebUtils.ImageBundleQuery("ExportedLogos");
            yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());

            if(string.IsNullOrEmpty(request.error) && request.www.assetBundle != null)
            {
                UIManager.vendorLogos = request.www.assetBundle;
            }
            else
            {
                Debug.LogError("[MainMenuMode] Failed to load Streamed Vendor Logos from "+request.url+" error "+request.error);
            }
        }

        //start download for swatch image asset bundle
        //if it hasnt been loaded already
        if(UIManager.camoSwatches == null)
        {
            request = WebUtils.ImageBundleQuery("ExportedCamos");
            yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());

            if(string.IsNullOrEmpty(request.error) && request.www.assetBundle != null)
            {
                UIManager.camoSwatches = request.www.assetBundle;
            }
            else
            {
                Debug.LogError("[MainMenuMode] Failed to load camo swatch imagebundle from "+request.url+" error "+request.error);
            }
        }

        //Revisions should be loaded BEFORE swatches
        request = WebUtils.RevisionQuery();
        yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());

        if(!string.IsNullOrEmpty(request.error))
        {
            Debug.LogError("[MainMenuMode] Failed to load revision information from the web "+request.error);
            downloadingState = DownloadingState.Failed;
            yield break;
        }
        if(!Revision.LoadRevisionFromXml(request.www.text))
        {
            Debug.LogError("[MainMenuMode] Failed to load revisions from database");
            downloadingState = DownloadingState.Failed;
            yield break;
        }

        //Swatches shouldn't ever change, so we only need to update if we dont'have any
        if(Swatches.NeedToLoadSwatches())
        {
            request = WebUtils.SwatchesQuery();
            yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());

            if(!string.IsNullOrEmpty(request.error))
            {
                Debug.LogError("[MainMenuMode] Failed to load swatches information from the web "+request.error);
                downloadingState = DownloadingState.Failed;
                yield break;
            }
            if(!Swatches.LoadSwatchesFromXml(request.www.text))
            {
                Debug.LogError("[MainMenuMode] Failed to load swatches from database");
                downloadingState = DownloadingState.Failed;
                yield break;
            }
        }

        {
            request = WebUtils.CategoryQuery();
            yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());

            if(!string.IsNullOrEmpty(request.error))
            {
                Debug.LogError("[MainMenuMode] Failed to load category information from the web "+request.error);
                downloadingState = DownloadingState.Failed;
                yield break;
            }
            if(!Category.LoadCategoriesFromXml(request.www.text))
            {
                Debug.LogError("[MainMenuMode] Failed to load categories from database");
                downloadingState = DownloadingState.Failed;
            }
        }

        {
            request = WebUtils.EitherOrGroupQuery();
            yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());
            if(!string.IsNullOrEmpty(request.error))
            {
                Debug.LogError("[MainMenuMode] Failed to load either or group information from the web "+request.error);
                downloadingState = DownloadingState.Failed;
                yield break;
            }
            if(!EitherOrGroup.LoadFromXml(request.www.text, bundleIds))
            {
                Debug.LogError("[MainMenuMode] Failed to load either or groups from database");
                downloadingState = DownloadingState.Failed;
                yield break;
            }

            if(bundleIds.Count > 0)
            {
                //download bundle information for all bundles req'd by the either groups
                yield return ModeManager.Coroutine(BundleInformation.DownloadInformation(WebUtils.BundleListQuery(bundleIds), false));

                if(BundleInformation.DownloadFailed())
                {
                    Debug.LogError("[MainMenuMode] Failed to load required bundles from database");
                    downloadingState = DownloadingState.Failed;
                    yield break;
                }
                if(!EitherOrGroup.SetBundleInformation())
                {
                    Debug.LogError("[MainMenuMode] Failed to set bundle information for required bundles");
                    downloadingState = DownloadingState.Failed;
                    yield break;
                }
            }
        }

        {
            request = WebUtils.ConflictsQuery();
            yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());

            if(!string.IsNullOrEmpty(request.error))
            {
                Debug.LogError("[MainMenuMode] Failed to load conflict xml from the web "+request.error);
                downloadingState = DownloadingState.Failed;
                yield break;
            }
            PartConflicts.LoadFromXML(request.www.text);
        }

        if(UIManager.GUNSTRUCTION_FREE && UIManager.GUNSTRUCTION_ADSUPPORT)
        {
            request = WebUtils.AdSpotQuery();
            yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());

            if(!string.IsNullOrEmpty(request.error))
            {
                Debug.LogError("[MainMenuMode] Failed to load AdSpot xml from the web "+request.error);
                downloadingState = DownloadingState.Failed;
                yield break;
            }
            ModelViewerMode.LoadAdFromXML(request.www.text);
        }

        //Base information is loaded
        if(WebUtils.SharedGunGUID == null)
        {
            DownloadHeroGun();
        }
        else
        {
            //Get the user guid and try downloading the model
            downloadingState = DownloadingState.ModelData;
            GunModel _savedGun = GunModel.CreateInstance(SceneManager.GunType, SceneManager.GunRootCategory);
            _savedGun.name = "Shared Gun";
            ModeManager.Coroutine(_savedGun.DownloadSavedGunFromGUID(WebUtils.SharedGunGUID));
            downloadingScratchGun = false;
            GunModel.downloadingGun = _savedGun;
            WebUtils.singleton.ClearSharedGun();
        }
    }

    public void DownloadHeroGun ()
    {
        Debug.Log("[MainMenuMode] DownloadHeroGun");

        BundleInformation _bundleInfo = BundleInformation.GetBundleInformation(Gun.GetHeroGunBundleId());
        if(_bundleInfo == null)
        {
            return;
        }

        downloadingState = DownloadingState.HeroModelData;

        GunModel.heroGun = GunModel.CreateInstance(SceneManager.GunType, SceneManager.GunRootCategory);
        ModeManager.Coroutine(GunModel.heroGun.DownloadFullGun(_bundleInfo, "HeroGun"));

        foreach(GunModelPart gmp in GunModel.heroGun.parts)
        {
            gmp.ClearColor();
        }

    }

    public override void Update ()
    {
        CamTimer -= Time.deltaTime;
        if(CamTimer < 0.0f)
        {
            ++CamState;
            if(CamState >= CameraShotCams.Cam_END)
            {
                CamState = CameraShotCams.Cam_01;
            }
            switch(CamState)
            {
            case CameraShotCams.Cam_01:
                CameraManager.SetTargetFromCameraSettings(initialCameraName);
                CameraManager.TransitionToTarget("Gun_Porn_LONG");
                CamTimer = 10.0f;
                break;
            case CameraShotCams.Cam_02:
                CameraManager.SetTargetFromCameraSettings("Cam_MainMenuAnim_01");
                CameraManager.TransitionToTarget("Gun_Porn_LONG");
                CamTimer = 10.0f;
                break;
            case CameraShotCams.Cam_03:
                CameraManager.SetTargetFromCameraSettings("Cam_MainMenuAnim_02");
                CameraManager.TransitionToTarget("Gun_Porn_LONG");
                CamTimer = 10.0f;
                break;
            case CameraShotCams.Cam_04:
                CameraManager.SetTargetFromCameraSettings("Cam_MainMenuAnim_03");
                CameraManager.TransitionToTarget("Gun_Porn_LONG");
                CamTimer = 10.0f;
                break;
            case CameraShotCams.Cam_05:
                CameraManager.SetTargetFromCameraSettings("Cam_MainMenuAnim_04");
                CameraManager.TransitionToTarget("Gun_Porn_LONG");
                CamTimer = 10.0f;
                break;
            }
        }

        if(fpsSampleTime > 0.0f)
        {
            fpsSampleTime -= Time.deltaTime;
            ++fpsFrameTotal;

            if(fpsSampleTime <= 0.0f)
            {
                float frameRate = fpsFrameTotal / 3.0f;
                SplytUtils.LogFPS(frameRate);
            }
        }

        switch(downloadingState)
        {
        case DownloadingState.HeroModelData:
            if(CheckGunModelDownloadStatus(GunModel.heroGun))
            {
                if(GunModel.heroGun != null)
                {
                    GameObject.Destroy(GunModel.heroGun.gameObject);
                }
                GunModel.heroGun = null;
            }
            else if(GunModel.heroGun.IsLoaded())
            {
                UIManager.DisplayDownloadingScene(false);
                
                downloadingState = DownloadingState.Finished;
                SplytUtils.FinishedLoading();

                if(DirectLoad)
                {
                    DirectLoad = false;
                    GunModel.currentGun = GunModel.heroGun.CreateCopy();
                    ModeManager.EnterMode(ModeManager.CreateMode(ModeType.ModelViewer));
                }
                else
                {
                    fpsSampleTime = 3.0f;
                    fpsFrameTotal = 0;
                }
            }
            break;
        case DownloadingState.ModelData:
            if(CheckGunModelDownloadStatus(GunModel.downloadingGun))
            {
                if(GunModel.downloadingGun != null)
                {
                    GameObject.Destroy(GunModel.downloadingGun.gameObject);
                }
                GunModel.downloadingGun = null;
                if(GunModel.heroGun)
                {
                    GunModel.heroGun.Show(true);
                }
                if(GunModel.heroGun == null)
                {
                    UIManager.DisplayDownloadingScene(true);
                    DownloadHeroGun();
                }
                
            }
            else if(GunModel.downloadingGun.IsLoaded())
            {
                UIManager.DisplayDownloadingScene(false);
                downloadingState = DownloadingState.Finished;
                if(downloadingScratchGun)
                {
                    GunModel.downloadingGun.ScratchModel();
                }
                downloadingScratchGun = false;
                if(GunModel.currentGun != null)
                {
                    GameObject.Destroy(GunModel.currentGun.gameObject);
                }
                GunModel.currentGun = GunModel.downloadingGun;
                GunModel.downloadingGun = null;
                GunModel.currentGun.Show(true);
                EnterModelViewer();
            }
            break;
        case DownloadingState.Failed:
            Debug.LogError("[MainMenuMode] Failed to load required data");
            if(GunModel.heroGun)
            {
                GunModel.heroGun.Show(true);
            }
            if(WebUtils._CrackedDevice)
            {
                UIManager.DisplayMessageScene(downloadingCrackedMessage, "CloseMessageBox", string.Empty);
            }
            else
            {
                UIManager.DisplayMessageScene(downloadingFailedMessage, "CloseMessageBox", string.Empty);
            }

            UIManager.DisplayDownloadingScene(false);
            downloadingState = DownloadingState.Idle;
            break;
        }
    }

    private bool CheckGunModelDownloadStatus (GunModel _model)
    {
        if(_model == null)
        {
            return false;
        }

        if(_model.DownloadFailed())
        {
            Debug.LogError("[MainMenuMode] Failed to download gun model");
            UIManager.DisplayDownloadingScene(false);
            UIManager.DisplayMessageScene(downloadingGunFailedMessage, "CloseMessageBox", string.Empty);
            downloadingState = DownloadingState.Idle;
            return true;
        }
        return false;
    }

    public override bool ProcessEvent (string _event, string _value, string _value2)
    {
        Debug.Log("[MainMenuMode] ProcessEvent: " + _event + " Data:" + _value);
        switch(_event)
        {
        case "ExitMainMenu":
            ResetAndExitToMainerMenu();
            break;
        case "LoadHeroGun":
            GunModel.currentGun = GunModel.heroGun.CreateCopy();
            ModeManager.EnterMode(ModeManager.CreateMode(ModeType.ModelViewer));
            break;
        case "BuildButtonPressed":
            Debug.Log("[MainMenuMode] buildButtonSelectable: " + buildButtonSelectable);
            if(buildButtonSelectable)
            {
                mainMenuScene.ProcessEvent("Show", "AR15");
                buildButtonSelectable = false;
            }
            else
            {
                ProcessEvent("HideBuildOptions", null, null);
            }
            return true;
        case "HideBuildOptions":
            mainMenuScene.ProcessEvent("Hide", "AR15");
            mainMenuScene.ProcessEvent("Hide", "Template");
            mainMenuScene.ProcessEvent("Hide", "Scratch");
            mainMenuScene.ProcessEvent("Hide", "MainMenu_22LR");
            mainMenuScene.ProcessEvent("Hide", "MainMenu_223Rem");
            mainMenuScene.ProcessEvent("Hide", "MainMenu_6.5Grendel");
            mainMenuScene.ProcessEvent("Hide", "MainMenu_6.8SPC");
            mainMenuScene.ProcessEvent("Hide", "MainMenu_300BLK");
            mainMenuScene.ProcessEvent("Hide", "MainMenu_9mm");
            buildButtonSelectable = true;
            return true;
        case "DisplayLoadDialog":
            Backpack.DisplayLoadDialog();
            return true;
        case "TemplateButtonPressed":
            if(GunModel.heroGun != null)
            {
                GunModel.heroGun.Show(false);
            }
            ModeManager.EnterMode(ModeManager.CreateMode(ModeType.VendorSelect));
            return true;
        case "ScratchButtonPressed":
            mainMenuScene.ProcessEvent("Hide", "MainMenu_22LR_iPhone5");
            mainMenuScene.ProcessEvent("Hide", "MainMenu_223Rem_iPhone5");
            mainMenuScene.ProcessEvent("Hide", "MainMenu_6.5Grendel_iPhone5");
            mainMenuScene.ProcessEvent("Hide", "MainMenu_6.8SPC_iPhone5");
            mainMenuScene.ProcessEvent("Hide", "MainMenu_300BLK_iPhone5");
            mainMenuScene.ProcessEvent("Hide", "MainMenu_9mm_iPhone5");
            BundleInformation _scratchBundleInfo = BundleInformation.GetBundleInformation(Gun.GetScratchGunBundleId(GunModel.activeCaliber.calSize));
            if(_scratchBundleInfo == null)
            {
                return true;
            }
            if(GunModel.currentGun != null)
            {
                GameObject.Destroy(GunModel.currentGun.gameObject);
            }
            UIManager.DisplayDownloadingScene(true);
            if(GunModel.heroGun)
            {
                GunModel.heroGun.Show(false);
            }
            downloadingState = DownloadingState.ModelData;
            GunModel _scratchGun = GunModel.CreateInstance(SceneManager.GunType, SceneManager.GunRootCategory);
            ModeManager.Coroutine(_scratchGun.DownloadFullGun(_scratchBundleInfo, "ScratchGun"));
            downloadingScratchGun = true;
            GunModel.downloadingGun = _scratchGun;

            return true;
        case "SetActiveCaliber":
            GunModel.activeCaliber.calSize = Caliber.GetDiameterFromString(_value);
            return true;
        case DOWNLOADING_SAVED_GUN:
            if(GunModel.heroGun)
            {
                GunModel.heroGun.Show(false);
            }
            downloadingState = DownloadingState.ModelData;
            return true;
        case "CloseMessageBox":
            UIManager.CloseMessageScene();
            return true;
        case "NewPartsButtonPressed":
            BundleInformation _newPartsBundleInfo = BundleInformation.GetBundleInformation(Gun.GetScratchGunBundleId(GunModel.activeCaliber.calSize));
            if(_newPartsBundleInfo == null)
            {
                return true;
            }
            newPartsModeChosen = true;
            if(GunModel.currentGun != null)
            {
                GameObject.Destroy(GunModel.currentGun.gameObject);
            }
            UIManager.DisplayDownloadingScene(true);
            if(GunModel.heroGun)
            {
                GunModel.heroGun.Show(false);
            }
            downloadingState = DownloadingState.ModelData;
            GunModel _newPartsGun = GunModel.CreateInstance(SceneManager.GunType, SceneManager.GunRootCategory);
            ModeManager.Coroutine(_newPartsGun.DownloadFullGun(_newPartsBundleInfo, "ScratchGun"));
            downloadingScratchGun = true;
            GunModel.downloadingGun = _newPartsGun;

            return true;
        }
        return false;
    }

    private void EnterModelViewer ()
    {
        if(GunModel.currentGun == null)
        {
            return;
        }
        if(GunModel.heroGun != null)
        {
            GunModel.heroGun.Show(false);
        }
        if(newPartsModeChosen)
        {
            newPartsModeChosen = false;
            NewPartsMode _newPartsMode = (NewPartsMode)ModeManager.CreateMode(ModeType.NewPartsMode);
            ModeManager.EnterMode(_newPartsMode);
        }
        else
        {
            GunModel.currentGun.CalculateTotalMSRP();
            ModeManager.EnterMode(ModeManager.CreateMode(ModeType.ModelViewer));
        }
    }

    private void ResetAndExitToMainerMenu ()
    {

        UIManager.DisplayDownloadingScene(true);

        if(GunModel.heroGun != null)
        {
            GameObject.Destroy(GunModel.heroGun.gameObject);
        }
        if(GunModel.currentGun != null)
        {
            GameObject.Destroy(GunModel.currentGun.gameObject);
        }
        GunModel.heroGun = null;
        GunModel.currentGun = null;

        GameObject explodeModels = GameObject.Find("ExplodeGroups_"+SceneManager.GunType);
        if(explodeModels != null)
        {
            GameObject.Destroy(explodeModels.gameObject);
        }

        GameObject roomNode = GameObject.Find("Room_Node");

        for(int _childIndex = roomNode.transform.childCount - 1; _childIndex >= 0; _childIndex--)
        {
            GameObject.Destroy(roomNode.transform.GetChild(_childIndex).gameObject);
        }

        EitherOrGroup.ResetEitherOrGroup();
        Manufacturer.ResetManufacturers();
        Gun.ResetGun();
        Category.ResetCategories();
        PartInformation.ClearPartInformation();
        BundleInformation.ClearBundleInformation();
        ModeManager.ExitCurrentMode(false);
    }
    ///////////////////////////////////
    // Propeties for Flavor text of the main menu

    public class _FlavorTxtData
    {
        public string Header =string.Empty;
        public string Body =string.Empty;
    }

    static private List<_FlavorTxtData> FlavorTxtData = new List<_FlavorTxtData>();

    public static bool LoadFlavorTextFromXML (string _content)
    {


        System.Xml.XmlNode _flavorTextRoot = XML.LoadRootXmlNode(_content, "FlavorText");

        if(_flavorTextRoot == null)
        {
            return false;
        }
        foreach(System.Xml.XmlNode _textNode in _flavorTextRoot.ChildNodes)
        {
            if(XML.InvalidXmlNode(_textNode, "Text"))
            {
                continue;
            }
            if(_textNode.Attributes["header"] != null)
            {
                _FlavorTxtData entry = new _FlavorTxtData();

                entry.Header = _textNode.Attributes["header"].Value;
                entry.Body = _textNode.Attributes["body"].Value;

                MainMenuMode.FlavorTxtData.Add(entry);
            }
        }

        return true;
    }

    ////////////////////////////
}
