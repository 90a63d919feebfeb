/*
 * Main gun viewer screen: on enter and resume it frames the gun with a fixed camera preset, loads
 * its UI scene and recomputes the gun's total MSRP; on suspend or exit it unloads the scene. A
 * normal exit is always refused in favour of a confirmation prompt, and a Yes answer force-exits
 * through ModeManager. In the free build an ad button rotates through ads that LoadAdFromXML
 * parsed into a shared static list, downloading one image per load and remembering the next index
 * in PlayerPrefs.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

using Prime31;
using com.zalravex.valrilin.web;

public class ModelViewerMode : Mode
{
    /// <summary>
    /// Counted in frames, not milliseconds. Update fires when frameCount % 9000 == 0, that is on
    /// frames 9000, 18000 and so on, or about every 150 seconds at 60 frames per second.
    /// </summary>
    public const int TIME_BETWEEN_INAPPMESSAGECHECKS = 9000;

    const string initialCameraName = "Cam_GunPorn";
    const string initialSceneName = "GunPorn_Scene";
    const string backPromptMessage = "ABANDON CURRENT BUILD?";

    UIButton AdSpot;


    public ModelViewerMode() : base(ModeType.ModelViewer)
    {

    }

    public override void Enter()
    {
        base.Enter();
        
        Debug.Log("[ModelViewerMode] Enter()");

        SetInitialCamera();
        LoadUI();

        GunModel.currentGun.CalculateTotalMSRP();

        state = ModeState.Active;
    }

    public override void Suspend(ModeType _nextModeType)
    {
        Debug.Log("[ModelViewerMode] Suspend()");
        UnloadUI();

        state = ModeState.Suspended;
    }

    public override void Resume(ModeType _previousModeType)
    {
        Debug.Log("[ModelViewerMode] Resume()");

        SetInitialCamera();
        LoadUI();

        GunModel.currentGun.CalculateTotalMSRP();

        state = ModeState.Active;
    }

    /// <summary>
    /// Always returns false after showing the prompt, so a non-forced exit never leaves this mode;
    /// the exit happens only when ConfirmBoxResult answers Yes.
    /// </summary>
    public override bool CanExit()
    {
        Debug.Log("[ModelViewerMode] CanExit()");
        UIManager.DisplayConfirmationScene(backPromptMessage);
        return false;
    }

    public override void Exit()
    {
        base.Exit();

        Debug.Log("[ModelViewerMode] Exit()");

        state = ModeState.Exitting;
        UnloadUI();
    }

    public void SetInitialCamera()
    {
        CameraManager.SetTargetFromCameraSettings(initialCameraName);
        CameraManager.SetOrbitTargetFromTransform(SceneUtils.GetGunModelNodeTransform());
        CameraManager.SnapToTarget(true);
        CameraManager.OrbitMode(false);
    }

    public class AdSpotData
    {
        public Texture2D ImageData;
        public string Name = string.Empty;
        public string Image = string.Empty;
        public string URL = string.Empty;
    }

    /// <summary>
    /// Static, so it is shared by every instance and persists after the mode is left; LoadAdFromXML
    /// only appends to it.
    /// </summary>
    static List<AdSpotData> AdData = new List<AdSpotData>();

    public IEnumerator LoadAdSpot(UIButton _button)
    {
        // Textures from any earlier load are destroyed first, so only the ad about to be shown
        // holds an image.
        if (AdData.Count > 0)
        {
            foreach (AdSpotData _ad in AdData)
            {
                if (_ad.ImageData != null)
                {
                    Texture2D.DestroyImmediate(_ad.ImageData);
                    _ad.ImageData = null;
                }
            }
            // The stored index wraps around: with 3 ads, a stored 3 becomes 0 and the rotation
            // restarts.
            int _adIndex = PlayerPrefs.GetInt("AdSpotIndex", 0);
            if (_adIndex >= AdData.Count)
            {
                _adIndex = 0;
            }
            AdSpotData _data = AdData[_adIndex];
            //load it

            _data.ImageData = new Texture2D((int)_button.boundingBox.width, (int)_button.boundingBox.height);
            // The texture is sized to the button's bounding box and handed to the request to fill;
            // the coroutine waits for the download before showing the button.
            DownloadRequest request = WebUtils.AdSpotImageQuery(_data.Image, _data.ImageData);
            yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());

            _button.hidden = false;
            _button.SetDynamicLabel(_data.ImageData, true, true,true);
            _button.pressEvents.Clear();
            _button.pressEvents.Add(new UIEvent("LaunchAdLinkURL", _data.Name + "," + _data.URL));

            // Stores the index after the one shown; for example, showing ad 2 stores 3, so the
            // next load shows the following ad.
            PlayerPrefs.SetInt("AdSpotIndex", ++_adIndex);
            SplytUtils.ServeAdLink(_data.Name, _data.URL);
        }
        else
        {
            _button.hidden = true;
        }
    }

    protected override void LoadUI()
    {
        UIScene scene = UIManager.LoadScene(initialSceneName);

        foreach( SceneElementInformation elementInfo in scene.elements)
        {
            UIElement element = elementInfo.element;
            if ( !UserInformation.canSaveAndLoad && element.name.Equals("Save"))
            {
                element.hidden = true;
            }
			if(UIManager.GUNSTRUCTION_FREE && element.name.Equals ("AdSpot_L"))
			{
				// Runs on ModeManager as a coroutine, so the scene appears before the ad image
				// arrives.
				ModeManager.Coroutine(LoadAdSpot((UIButton)element));
            }
        }
    }

    protected override void UnloadUI()
    {
        UIManager.UnloadScene(initialSceneName);
    }

    public override void Update()
    {
        if (UIManager.GUNSTRUCTION_SOLSANIA == false && Time.frameCount % TIME_BETWEEN_INAPPMESSAGECHECKS == 0)
        {
            ModeManager.Coroutine(WebUtils.DownloadInAppMessages());
        }
    }


    public override bool ProcessEvent(string _event, string _value, string _value2)
    {
        Debug.Log("[ModelViewerMode] ProcessEvent( " + _event + " Data:" + _value + " )");

        switch (_event)
        {
            // Upgrade and Restore start store calls and then fall out of the switch, so they
            // report the event as not handled.
            case "Upgrade":
                GoogleIAB.purchaseProduct("net.gunstruction.lite.fullupgrade", "voodoobullshittestpayload3");
                break;
            case "Restore":
                string[] skus = new string[]
                {
                    "net.Gunstruction.Lite.FullUpgrade",
                    "net.gunstruction.full.ar308upgrade",
                    "net.gunstruction.full.r700upgrade"
                };
                GoogleIAB.queryInventory(skus);
                break;
            case "CloseMessageBox":
                UIManager.CloseMessageScene();
                return true;

            case "ConfirmBoxResult":
                // The prompt text identifies which question the answer belongs to. Only the back
                // prompt answered with Yes force-exits; any other answer just closes the prompt.
                string dialogMessage = UIManager.GetConfirmationSceneText();
                UIManager.CloseConfirmationScene();

                switch (dialogMessage)
                {
                    case backPromptMessage:
                        {
                            switch (_value)
                            {
                                case "Yes":
                                    {
                                        ModeManager.ExitCurrentMode(true);
                                        break;
                                    }
                            }
                            break;
                        }
                }

                return true;
            default:
                break;
        }
        return false;
    }

    /// <summary>
    /// Returns false only when the root node is missing. Otherwise it returns true, even if nothing
    /// is added; only Ad children with a name attribute are appended.
    /// </summary>
    public static bool LoadAdFromXML(string _content)
    {
        XmlNode rootNode = XML.LoadRootXmlNode(_content, "Ads");
        if (rootNode == null)
        {
            return false;
        }
        //get list
        AdSpotData _ad;
        foreach (XmlNode childNode in rootNode.ChildNodes)
        {
            if (XML.InvalidXmlNode(childNode, "Ad"))
            {
                continue;
            }
            if (childNode.Attributes["name"] != null)
            {
                _ad = new AdSpotData();
                _ad.Name = childNode.Attributes["name"].Value;
                _ad.Image = childNode.Attributes["image"].Value;
                _ad.URL = childNode.Attributes["url"].Value;
                AdData.Add(_ad);
            }
        }
        return true;
    }
}
