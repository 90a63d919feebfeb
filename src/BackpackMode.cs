using System;
using System.Collections;
using System.Collections.Generic;
using Splyt;
using UnityEngine;

/// <summary>
/// Backpack screen with three exclusive panels: saved guns, the current gun cart with totals, and
/// owned parts. Changes not yet applied block leaving a panel or the mode until the user confirms
/// them.
/// </summary>
public class BackpackMode : Mode
{
    private const string initialCameraName = "Cam_AR15_SharePicture";
    private const string initialSceneName = "Backpack_Scene";
    private const string shareScreenshotSceneName = "SharePicture_Scene";
    private const string saveDialogSceneName = "Save_Scene";
    private const string currentGunCartSceneName = "BackpackCurrentGun_Scene";
    private const string currentGunCartPanelSceneName = "BackpackCurrentGun_PanelScene";
    private const string ownedPartsSceneName = "BackpackOwnedParts_Scene";
    private const string ownedPartsPanelSceneName = "BackpackOwnedParts_PanelScene";
    private const string downloadingPartFailedMessage = "FAILED TO DOWNLOAD\nREQUIRED INFORMATION.";
    private const string DOWNLOADING_FAILED_EVENT = "DownloadFailed";

    enum BackpackDisplayOption
    {
        None,
        SavedGun,
        CurrentGun,
        OwnedPartList
    }

    private const string applyChangesMessage = "Apply Changes?";
    private const string applyConfirmChangesMessage = "You're removing a part\nthat has attachements.\nAll attachments will be \nremoved. Are you sure?";
    /// <summary>
    /// Starts as SavedGun, so the first LoadUI opens the saved-gun panel. UnloadUI sets it to the
    /// panel that was open, so Resume reopens that panel.
    /// </summary>
    BackpackDisplayOption previousDisplayOption = BackpackDisplayOption.SavedGun;
    BackpackDisplayOption currentDisplayOption = BackpackDisplayOption.None;
    /// <summary>
    /// Target of a switch that was put off by the apply prompt; None means the prompt came from
    /// leaving the whole mode.
    /// </summary>
    BackpackDisplayOption nextDisplayOption = BackpackDisplayOption.None;
    public UIButton saveGunButton;
    public UIButton currentGunButton;
    public UIButton ownedPartsButton;

    // The initial scene
    private UIScene initialScene = null;

    // Backpack saved gun listing
    private SaveScene saveScene = null;
    private PartListScene currentGunCartScene = null;
    private PartListScene ownedPartListScene = null;
    private UILabel currentGunTotalMSRP = null;
    private UILabel currentGunTotalPrice = null;

    /// <summary>
    /// True when the apply prompt came from CanExit, false when it came from CanSuspend. This
    /// decides what the answer to the prompt does afterwards.
    /// </summary>
    bool applyChangesForExit = false;

    // Share info
    private string callbackGuid;
    private string callbackScreenshotLocation;

    UIButton FBLogin;
    UIButton FBShare;
    UIButton FBLogout;

    public BackpackMode() : base(ModeType.Backpack)
    {
    }

    //Called when entering this mode
    public override void Enter()
    {
        //Call base class to do the standard stuff first
        base.Enter();
        Debug.Log("[BackpackMode] Enter()");

        //Set the camera to show the gun model
        SetInitialCamera();

        //Load the UI
        LoadUI();

        //Get sale item
        ModeManager.Coroutine(DownloadInformation());

        //Set the current state
        state = ModeState.Active;

        // Only the saved-gun button is turned on, whatever panel LoadUI restored from
        // previousDisplayOption.
        saveGunButton.SetToggleState(true);
        currentGunButton.SetToggleState(false);
        ownedPartsButton.SetToggleState(false);

        // Touch setup is changed on entry; Suspend and Exit both set it back to (0, 1).
        InputManager.SetupTouch(1f, 0f);
    }

    //Long term download information from the web
    public IEnumerator DownloadInformation()
    {
        Debug.Log("[BackpackMode] DownloadInformation");

        // Only get the parts from the user's backpack
        Backpack backpack = UserInformation.backpack;
        // Parts are gathered from saved guns and owned parts; ids already present in
        // availableGunParts are then dropped, so only unknown parts are requested.
        List<int> downloadPartIds = backpack.GetSavedGunsPartIds();
        foreach( int partID in backpack.ownedPartIds )
        {
            downloadPartIds.Add( partID );
        }

        // Remove parts that we already have
        int[] partIds = downloadPartIds.ToArray();
        foreach( int id in partIds )
        {
            // Already have it
            if( PartInformation.availableGunParts.ContainsKey( id ) )
            {
                // No need to download it again
                downloadPartIds.Remove( id );
            }
        }

        // No new parts to download
        if( downloadPartIds.Count == 0 )
        {
            // Leave
            backpack.UpdateOwnedPartList();
            yield break;
        }

        // This is a quick download - don't just fail if this goes wrong
        downloadingState = DownloadingState.XmlData;
        UIManager.DisplayDownloadingScene(true, false);
        // The download runs as a nested coroutine, and the yield waits for it to finish before the
        // failure check.
        yield return ModeManager.Coroutine(PartInformation.DownloadInformation(WebUtils.PartListQuery(downloadPartIds, true)));
        UIManager.DisplayDownloadingScene(false, false);
        if (PartInformation.DownloadFailed())
        {
            Debug.LogError("[BackpackMode] Failed to load required information from the web");
            downloadingState = DownloadingState.Failed;
            // The message sends DownloadFailed when dismissed, and ProcessEvent then exits the
            // mode.
            UIManager.DisplayMessageScene(downloadingPartFailedMessage, DOWNLOADING_FAILED_EVENT, string.Empty);
            yield break;
        }

        // Update the available lists and the display
        backpack.UpdateOwnedPartList();

        // Finished
        downloadingState = DownloadingState.Finished;
    }

    //Callback after a gun share request has completed
    public bool ShareGunCallback( string _guid )
    {
        if( _guid == null )
        {
            // The marker FAILED is set instead of leaving null, because ShareToFacebook polls for
            // a non-null value and would wait forever.
            callbackGuid = "FAILED";
            return false;
        }
        else
        {
            callbackGuid = _guid;
            return true;
        }
    }

    //Callback after a screenshot upload request has completed
    //NOTE: This can also be set to "FAILED" if an error occurs
    public void UploadedScreenshotCallback( string _screenshotLocation )
    {
        if( _screenshotLocation == null )
        {
            callbackScreenshotLocation = "FAILED";
            return;
        }

        // The location is trimmed of surrounding whitespace before it is stored.
        callbackScreenshotLocation = _screenshotLocation.Trim();
    }

    //Share to facebook
    public IEnumerator ShareToFacebook()
    {
        Debug.Log("[BackpackMode] ShareToFacebook");

        // Start the WWW request and wait until it's complete
        callbackGuid = null;
        // callbackGuid is cleared before the request starts, so the wait loop below ends only when
        // the callback reports.
        ModeManager.Coroutine(Backpack.ShareCurrentGun(ShareGunCallback));
        while (callbackGuid == null)
        {
            yield return new WaitForEndOfFrame();
        }

        // Hide the scenes
        if (initialScene != null)
        {
            initialScene.hidden = true;
        }
        if (saveScene != null)
        {
            saveScene.hidden = true;
        }
        if (currentGunCartScene != null)
        {
            currentGunCartScene.hidden = true;
        }
        if (ownedPartListScene != null)
        {
            ownedPartListScene.hidden = true;
        }

        // Display the share scene
        UIManager.LoadScene(shareScreenshotSceneName, false);
        // Two frame waits give the share scene time to render before the screenshot upload starts.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        // Start the WWW screenshot request and wait until it's complete
        callbackScreenshotLocation = null;
        // The upload runs even when callbackGuid is FAILED; the scenes are restored below in
        // either case.
        ModeManager.Coroutine(Backpack.UploadScreenshot(UploadedScreenshotCallback, callbackGuid));

        // As long as the web is loading
        while (callbackScreenshotLocation == null)
        {
            yield return new WaitForEndOfFrame();
        }

        UIManager.UnloadScene(shareScreenshotSceneName);

        // Show the scenes
        if (initialScene != null)
        {
            initialScene.hidden = false;
        }
        if (saveScene != null)
        {
            saveScene.hidden = false;
        }
        if (currentGunCartScene != null)
        {
            currentGunCartScene.hidden = false;
        }
        if (ownedPartListScene != null)
        {
            ownedPartListScene.hidden = false;
        }

        yield break;
    }
        
    //Called by base mode when this mode can be suspended
    public override bool CanSuspend()
    {
        Debug.Log("[BackpackMode] CanSuspend()");

        // Returning false unless the mode is Active keeps Suspend from being called more than
        // once.
        if( state != ModeState.Active ) return false;

        // changes not applied - prompt
        if( ChangesNotApplied() )
        {
            // The prompt is marked as coming from a suspend, so its answer refreshes the panel
            // instead of exiting the mode.
            applyChangesForExit = false;
            UIManager.DisplayConfirmationScene(applyChangesMessage);
            nextDisplayOption = BackpackDisplayOption.None;

            return false;
        }

        // You can suspend this mode only if it is currently "Active"
        // This helps stop a case where "Suspend()" can get called multiple times
        return true;
    }

    //Called when suspending this mode to go to screenshots
    public override void Suspend(ModeType _nextModeType)
    {
        Debug.Log("[BackpackMode] Suspend()");

        //Unload the UI - We do not simply disable it because the UI information may change when we return
        UnloadUI();

        //Set the current state
        state = ModeState.Suspended;

        InputManager.SetupTouch(0f, 1f);
    }
    
    //Called when resuming this mode from screenshots
    public override void Resume(ModeType _previousModeType)
    {
        Debug.Log("[BackpackMode] Resume()");

        //Set the camera to show the gun model
        SetInitialCamera();

        //Load the UI
        LoadUI();

        //Set the current state
        state = ModeState.Active;
    }
    
    //Check to see if this Mode can exit
    public override bool CanExit()
    {
        Debug.Log("[BackpackMode] CanExit()");

        // Not ready to exit
        if( state != ModeState.Active ) return false;

        // changes not applied - prompt
        if( ChangesNotApplied() )
        {
            // The prompt is marked as coming from an exit; nextDisplayOption set to None makes a
            // Yes or No answer exit the mode.
            applyChangesForExit = true;
            UIManager.DisplayConfirmationScene(applyChangesMessage);
            nextDisplayOption = BackpackDisplayOption.None;

            return false;
        }

        return true;
    }
    
    //Called when exiting this mode
    public override void Exit()
    {
        //Call base class to do the standard stuff first
        base.Exit();
        Debug.Log("[BackpackMode] Exit()");

        //Unload the UI
        state = ModeState.Exitting;
        UnloadUI();

        InputManager.SetupTouch(0f, 1f);
    }
    
    //Set the camera according to the orientation
    public void SetInitialCamera()
    {
        CameraManager.SetTargetFromCameraSettings(initialCameraName);
        CameraManager.StaticMode();
        CameraManager.SnapToTarget(false);
    }

    //Specific routines called when UI is loaded or unloaded
    protected override void LoadUI()
    {
        // The three tab buttons are found by the second underscore-separated part of each element
        // name, for example X_SavedGuns. Names with no underscore are skipped.
        initialScene = UIManager.LoadScene(initialSceneName, false);

        foreach (SceneElementInformation info in initialScene.elements)
        {
            UIElement element = info.element;
            string[] splitNames = element.name.Split(new char[] { '_' });
            if (splitNames.Length < 2)
            {
                continue;
            }
            switch (splitNames[1])
            {
                case "SavedGuns":
                    saveGunButton = (UIButton)element;
                    saveGunButton.Toggle_Button = true;
                    saveGunButton.Toggle_CanOff = false;
                    break;
                case "CurrentGun":
                    currentGunButton = (UIButton)element;
                    currentGunButton.Toggle_Button = true;
                    currentGunButton.Toggle_CanOff = false;
                    break;
                case "OwnedParts":
                    ownedPartsButton = (UIButton)element;
                    ownedPartsButton.Toggle_Button = true;
                    ownedPartsButton.Toggle_CanOff = false;
                    break;
            }
        }

        // If currentDisplayOption already equals this value, nothing is loaded. UnloadUI sets it
        // to None first, so a reload always shows a panel.
        ChangeDisplayOption(previousDisplayOption);
    }

    protected override void UnloadUI()
    {
        UIManager.UnloadScene(initialSceneName);
        initialScene = null;
        // Changing to None skips the apply prompt and unloads the open panel. Its
        // previousDisplayOption is what the next LoadUI restores.
        ChangeDisplayOption(BackpackDisplayOption.None);
    }

    //Called once per frame
    public override void Update()
    {
        // The FB buttons are only assigned when the saved-gun panel loads, and they are read every
        // frame here.
        if (Facebook.Unity.FB.IsLoggedIn)
        {
            FBLogin.hidden = true;
            FBShare.hidden = false;
            FBLogout.hidden = false;
        }
        else
        {
            FBLogin.hidden = false;
            FBShare.hidden = true;
            FBLogout.hidden = true;
        }
    }
    
    //Called when an event needs to be processed by a mode
    //All UI Events are sent to the currently active mode
    //Return false if event needs to be passed to a lower mode
    public override bool ProcessEvent(string _event, string _value, string _value2)
    {
        Debug.Log("[BackpackMode] ProcessEvent( " + _event + " Data:" + _value + " )");

        switch (_event)
        {
            case "BuyClose":
                UIManager.CloseDealerBuyScene();
                return true;
            case "LoadSavedGunsScene":
                // change successful
                if (ChangeDisplayOption(BackpackDisplayOption.SavedGun))
                {
                    currentGunButton.SetToggleState(false);
                    ownedPartsButton.SetToggleState(false);
                }
                // change failed
                else
                {
                    // When the switch is refused, the buttons of the other panels are turned off
                    // so the toggles go back to the panel that stays open.
                    switch (currentDisplayOption)
                    {
                        case BackpackDisplayOption.CurrentGun:
                            saveGunButton.SetToggleState(false);
                            ownedPartsButton.SetToggleState(false);
                            break;
                        case BackpackDisplayOption.OwnedPartList:
                            saveGunButton.SetToggleState(false);
                            currentGunButton.SetToggleState(false);
                            break;
                    }
                }
                return true;
            case "LoadShoppingCartScene":
                // change successful
                if (ChangeDisplayOption(BackpackDisplayOption.CurrentGun))
                {
                    saveGunButton.SetToggleState(false);
                    ownedPartsButton.SetToggleState(false);
                }
                else
                {
                    switch (currentDisplayOption)
                    {
                        case BackpackDisplayOption.SavedGun:
                            currentGunButton.SetToggleState(false);
                            ownedPartsButton.SetToggleState(false);
                            break;
                        case BackpackDisplayOption.OwnedPartList:
                            saveGunButton.SetToggleState(false);
                            currentGunButton.SetToggleState(false);
                            break;
                    }
                }
                return true;
            case "LoadOwnedPartsScene":
                // change successful
                if (ChangeDisplayOption(BackpackDisplayOption.OwnedPartList))
                {
                    saveGunButton.SetToggleState(false);
                    currentGunButton.SetToggleState(false);
                }
                else
                {
                    switch (currentDisplayOption)
                    {
                        case BackpackDisplayOption.SavedGun:
                            currentGunButton.SetToggleState(false);
                            ownedPartsButton.SetToggleState(false);
                            break;
                        case BackpackDisplayOption.CurrentGun:
                            saveGunButton.SetToggleState(false);
                            ownedPartsButton.SetToggleState(false);
                            break;
                    }
                }
                return true;
            case "ApplyChanges":
                ApplyChanges();
                return true;
            case DOWNLOADING_FAILED_EVENT:
                UIManager.CloseMessageScene();
                ModeManager.ExitCurrentMode(true);
                return true;
            case "FaceBookLogin":
                if (!Facebook.Unity.FB.IsLoggedIn)
                {
                    Debug.Log("Trying to log into facebook");
                    WebUtils.LoginToFacbook();
                }
                return true;

            case "FaceBookLogout":
                if (Facebook.Unity.FB.IsLoggedIn)
                {
                    Facebook.Unity.FB.LogOut();
                }
                return true;

            case "FaceBookShare":
                ModeManager.Coroutine(ShareToFacebook());
                SplytUtils.SharedGun (true);
                return true;
            case "ConfirmBoxResult":
                string dialogMessage = UIManager.GetConfirmationSceneText();
                UIManager.CloseConfirmationScene();
                switch (dialogMessage)
                {
                    case applyConfirmChangesMessage:
                        switch (_value)
                        {
                            case "Yes":
                                // Yes removes the parts and rebuilds the cart on the next frame.
                                // No adds the current gun's parts back, which drops the pending
                                // removals.
                                ApplyRemovePartRequests(currentGunCartScene);
                                ModeManager.Coroutine(RefreshParts());
                                break;
                            case "No":
                                // put it all back
                                currentGunCartScene.AddCurrentGunParts();
                                CalculateCurrentGunTotals();
                                break;
                        }
                        break;
                    case "OVERWRITE SAVED GUN?":
                        if (saveScene != null)
                        {
                            saveScene.ProcessEvent("OverwriteSave", _value, _value2);
                        }
                        break;
                    case applyChangesMessage:
                        switch (_value)
                        {
                            case "Yes":
                                ApplyChanges();
                                break;
                            case "No":
                                ResetChangesNotAppliedFlag();
                                break;
                            default:
                                // Any answer other than Yes or No leaves the prompt state as it is
                                // and does not exit or switch.
                                return true;
                        }

                        if (applyChangesForExit)
                        {
                            // return back
                            if (nextDisplayOption == BackpackDisplayOption.None)
                            {
                                ModeManager.ExitCurrentMode(true);
                            }
                            // switch
                            else
                            {
                                // Switching after the prompt works because ApplyChanges or the
                                // flag reset has cleared changesNotApplied, so ChangeDisplayOption
                                // no longer prompts.
                                ChangeDisplayOption(nextDisplayOption);
                            }
                        }
                        else
                        {
                            // Force it to refresh
                            BackpackDisplayOption refreshedDisplayOption = currentDisplayOption;
                            // Going through None forces the same panel to unload and load again,
                            // since ChangeDisplayOption ignores a change to the current value.
                            ChangeDisplayOption(BackpackDisplayOption.None);
                            ChangeDisplayOption(refreshedDisplayOption);
                        }
                        break;
                }
                return true;
            case "TextFieldEntered":
            case "TextFieldCanceled": // Same thing, entering nothing
                                      // In the current gun list
                if (currentDisplayOption != BackpackDisplayOption.CurrentGun || currentGunCartScene == null)
                {
                    return true;
                }
                currentGunCartScene.UpdateCurrentGunModelTextField(_value);
                CalculateCurrentGunTotals();
                return true;
            case "CloseMessageBox":
                UIManager.CloseMessageScene();
                return true;
        }

        return false;	//ALL MODES MUST RETURN FALSE AT MINIMUM
    }

    /// <summary>
    /// Only the cart and owned-part panels can hold changes that are not applied; the saved-gun
    /// panel always reports false.
    /// </summary>
    private bool ChangesNotApplied()
    {
        bool changesNotApplied = false;

        switch (currentDisplayOption)
        {
            case BackpackDisplayOption.CurrentGun:
                if (currentGunCartScene != null)
                {
                    changesNotApplied = currentGunCartScene.changesNotApplied;
                }
                break;
            case BackpackDisplayOption.OwnedPartList:
                if (ownedPartListScene != null)
                {
                    changesNotApplied = ownedPartListScene.changesNotApplied;
                }
                break;
        }

        return changesNotApplied;
    }

    private void ResetChangesNotAppliedFlag()
    {
        switch (currentDisplayOption)
        {
            case BackpackDisplayOption.CurrentGun:
                if (currentGunCartScene != null)
                {
                    currentGunCartScene.changesNotApplied = false;
                }

                break;
            case BackpackDisplayOption.OwnedPartList:
                if (ownedPartListScene != null)
                {
                    ownedPartListScene.changesNotApplied = false;
                }
                break;
        }
    }

    private void ApplyChanges()
    {
        // Owned part list changes
        switch (currentDisplayOption)
        {
            case BackpackDisplayOption.OwnedPartList:
                ApplyOwnedPartChanges(ownedPartListScene);
                // The list is rebuilt from the backpack after applying, so the display matches
                // what was saved.
                ownedPartListScene.AddOwnedParts(UserInformation.backpack.ownedParts);     // Re-initialize the display with all the currently owned parts
                break;
            case BackpackDisplayOption.CurrentGun:
                ApplyOwnedPartChanges(currentGunCartScene);
                // If removing a part would also remove accessories, a confirmation is shown and
                // the refresh waits for its answer.
                if(!PromptApplyRemovePartRequests(currentGunCartScene)) 
                {
                    ModeManager.Coroutine(RefreshParts());
                }
                break;
        }
    }

    private void ApplyOwnedPartChanges(PartListScene _scene)
    {
        // Remove any owned part request
        List<PartInformation> ownedPartsToRemove = _scene.GetOwnedPartsList(true);
        if (ownedPartsToRemove.Count > 0)
        {
            foreach (PartInformation part in ownedPartsToRemove)
            {
                UserInformation.backpack.RemoveOwnedPart(part);
            }
        }

        // Add any owned part
        List<PartInformation> ownedPartsToAdd = _scene.GetOwnedPartsList(false);
        if (ownedPartsToAdd.Count > 0)
        {
            foreach (PartInformation part in ownedPartsToAdd)
            {
                UserInformation.backpack.AddOwnedPart(part);
            }
        }

        // Save the new lists
        Backpack.SavedOwnedLists();
    }

    //Prompt before removing parts that have attachments
    private bool PromptApplyRemovePartRequests(PartListScene _scene)
    {
        bool prompting = false;

        if (_scene == null)
        {
            return prompting;
        }

        // Do any remove part request
        List<GunModelPart> partsToRemove = _scene.GetPartsToRemove();
        if (partsToRemove.Count > 0)
        {
            foreach( GunModelPart part in partsToRemove )
            {
                if (part == null)
                {
                    continue;
                }

                // Get the childss
                foreach( GunModelPart child in part.GetChildren() )
                {
                    // Accessory?
                    if( child == null || child.partInfo == null || child.partInfo.isAccessory == false )
                    {
                        continue;
                    }

                    // Prompting is needed as soon as any part to be removed has a child whose
                    // partInfo is marked as an accessory.
                    prompting = true;
                }
            }

            if (prompting)
            {
                UIManager.DisplayConfirmationScene(applyConfirmChangesMessage);
            }
            else
            {
                ApplyRemovePartRequests(_scene);
            }
        }

        return prompting;
    }
    
    //Part it all back on (asynchronously)
    IEnumerator RefreshParts()
    {
        // The refresh waits one frame before the cart is rebuilt.
        yield return new WaitForEndOfFrame();

        // Add all the guns parts back to the cart
        if (currentGunCartScene)
        {
            currentGunCartScene.AddCurrentGunParts();
        }
        CalculateCurrentGunTotals();
    }
    
    //Remove all the parts that scenes are requesting
    private void ApplyRemovePartRequests(PartListScene _scene)
    {
        // Do any remove part request
        if (_scene != null)
        {
            List<GunModelPart> partsToRemove = _scene.GetPartsToRemove();
            if (partsToRemove.Count > 0)
            {
                foreach (GunModelPart part in partsToRemove)
                {
                    // Make sure the gun model still has the part
                    if (part == null)
                    {
                        continue;
                    }

                    // Remove it or scratch it
                    GunModel.currentGun.ScratchOrRemovePart(part);
                }
            }
        }
    }

    private bool ChangeDisplayOption(BackpackDisplayOption _newDisplayOption)
    {
        // Not a change
        if (_newDisplayOption == currentDisplayOption)
        {
            return false;
        }

        // save this display option in the case we need to revert back
        nextDisplayOption = _newDisplayOption;
        // nextDisplayOption is set before the prompt, so a later Yes or No answer can finish the
        // switch. A change to None never prompts, which lets the UI unload.
        if (ChangesNotApplied() && nextDisplayOption != BackpackDisplayOption.None)
        {
            UIManager.DisplayConfirmationScene(applyChangesMessage);
            return false;
        }

        // Need to clean up the current display?
        switch (currentDisplayOption)
        {
            case BackpackDisplayOption.CurrentGun:
                // There is cart to unload
                if (currentGunCartScene != null)
                {
                    UIManager.UnloadScene(currentGunCartSceneName);
                    UIManager.UnloadScene(currentGunCartPanelSceneName);
                    currentGunCartScene = null;
                    currentGunTotalMSRP = null;
                    currentGunTotalPrice = null;
                }
                break;
            case BackpackDisplayOption.OwnedPartList:
                // There is an owned part library to unload
                if (ownedPartListScene != null)
                {
                    UIManager.UnloadScene(ownedPartsSceneName);
                    UIManager.UnloadScene(ownedPartsPanelSceneName);
                    ownedPartListScene = null;
                }
                break;
            case BackpackDisplayOption.SavedGun:
                // There is a save scene
                if (saveScene != null)
                {
                    UIManager.UnloadScene(saveDialogSceneName);
                }
                // saveScene is cleared even when it was already null.
                saveScene = null;
                break;
        }

        // remember
        previousDisplayOption = currentDisplayOption;
        currentDisplayOption = _newDisplayOption;
        
        // load the new display
        switch (currentDisplayOption)
        {
            case BackpackDisplayOption.CurrentGun:
                // Show the current gun cart and load up the parts
                UIScene currentGunCartUI = UIManager.LoadScene(currentGunCartSceneName, false);
                foreach( SceneElementInformation info in currentGunCartUI.elements )
                {
                    UIElement element = info.element;
                    if( element == null ) continue;

                    // Get off the labels that need to be updated
                    if( element.type == UIElementType.Label )
                    {
                        if (element.name.StartsWith("BackpackCurrentGun_MSRPTotal"))
                        {
                            currentGunTotalMSRP = (UILabel)element;
                            currentGunTotalMSRP.SetDynamicText(string.Empty);
                        }
                        else if (element.name.StartsWith("BackpackCurrentGun_PaidTotal"))
                        {
                            currentGunTotalPrice = (UILabel)element;
                            currentGunTotalPrice.SetDynamicText(string.Empty);
                        }
                    }
                }
                // The label pass must come before this, because CalculateCurrentGunTotals returns
                // early while either total label is null.
                currentGunCartScene = (PartListScene)UIManager.LoadScene(currentGunCartPanelSceneName, false);
                currentGunCartScene.AddCurrentGunParts();
                CalculateCurrentGunTotals();
                break;
            case BackpackDisplayOption.OwnedPartList:
                // Show the current owned part list and load them up
                UIManager.LoadScene(ownedPartsSceneName, false);
                ownedPartListScene = (PartListScene)UIManager.LoadScene(ownedPartsPanelSceneName, false);
                ownedPartListScene.AddOwnedParts(UserInformation.backpack.ownedParts);
                break;
            case BackpackDisplayOption.SavedGun:
                // Show the save scene
                saveScene = (SaveScene)UIManager.LoadScene(saveDialogSceneName, false);

                // Facebook buttons
                foreach (SceneElementInformation info in saveScene.elements)
                {
                    UIElement element = info.element;
                    // The Facebook buttons are found by exact element name.
                    if (element.name == "Login_FB")
                    {
                        FBLogin = (UIButton)element;
                    }
                    else if (element.name == "Save_FB")
                    {
                        FBShare = (UIButton)element;
                    }
                    else if (element.name == "Logout_FB")
                    {
                        FBLogout = (UIButton)element;
                    }
                }
                break;
        }

        return true;
    }

    private void CalculateCurrentGunTotals()
    {
        // Nothing is done unless the cart panel and both total labels are loaded.
        if( currentGunTotalMSRP == null || currentGunTotalPrice == null || currentGunCartScene == null )
        {
            return;
        }

        // Update the current total cost
        GunModel.currentGun.UpdateBundles();
        float totalPrice = currentGunCartScene.GetCurrentGunTotalPrice();

        // Display cost
        currentGunTotalPrice.SetDynamicText(totalPrice.ToString("$0.00"));

        // First calculate the total MSRP for the gun
        GunModel.currentGun.CalculateTotalMSRP();

        // Display MSRP
        currentGunTotalMSRP.SetDynamicText(GunModel.currentGun.gunTotalMSRP.ToString("$0.00"));
    }
}
