/*
 * Runs the part select screen for one category of the current gun: it downloads the category's
 * part list and thumbnails, preloads hero-part models, and shows a filtered, sorted and paged list
 * of parts. Picking any part other than a non-scratch original throws away the earlier edited
 * copy, makes a fresh copy of originalGun and swaps or attaches the newly loaded model on that
 * copy, so originalGun stays untouched until the user accepts. downloadingState is shared by the
 * download coroutine, SetSelectedPart and Update, which polls model loading each frame and reports
 * failures. UI events arrive through ProcessEvent, and on leaving, the accepted or restored gun
 * stays current while Exit frees the rest.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// PartSelectMode represents the state of the game when the user is viewing a GunModel in the part select screen.
/// This mode allows the user rotate and zoom in and out on parts of their model and choose new parts to attach.
/// </summary>
public class PartSelectMode : Mode
{
    // Camera naming settings
    private const string PARTSELECT_CAMERA_PREPEND = "Cam_PART";

    // UI scene handles
    private const string initialSceneName = "PartSelect_Scene";
    /// <summary>
    /// Scene holding the detail panel for the selected part; LoadUI loads it hidden and
    /// ShowPartInfoUI fills and reveals it.
    /// </summary>
    private const string infoSceneName = "PartSelectInfoBox_Scene";
    /// <summary>
    /// Scene of part thumbnails; FilterAndSortParts pushes each page into it, and SetSelectedButton
    /// highlights the chosen part there.
    /// </summary>
    private const string imageSelectionSceneName = "ImageSelection_PanelScene";
    /// <summary>
    /// Sort choice list; it holds five fixed labels followed by category metadata labels, and its
    /// current value decides how the comparer orders parts.
    /// </summary>
    private UIDropDown sortDropDown;
    private const string dropDownSceneName = "Sort_DropDown";

    // Events
    private const string SELECT_PART_EVENT = "SelectPart";  

    // Messagebox settings
    private const string backPromptMessage = "ACCEPT CHANGES?";

    // Messagebox settings
    private const string downloadingFailedMessage = "FAILED TO DOWNLOAD\nREQUIRED INFORMATION.";
    /// <summary>
    /// Shown instead of the general failure text when WebUtils._CrackedDevice is set; its event
    /// only closes the box, so the mode stays open.
    /// </summary>
    private const string downloadingCrackedMessage = "ERROR CODE: 0x01CE4FF (FAILED TO DOWNLOAD).";
    private const string downloadingPartFailedMessage = "FAILED TO DOWNLOAD PART.";
    /// <summary>
    /// Of these three failure events, the first exits the mode when its message is dismissed, while
    /// the other two only close the message box.
    /// </summary>
    private const string DOWNLOADING_FAILED_EVENT = "DownloadFailed";
    private const string DOWNLOADING_HERO_PART_FAILED_EVENT = "HeroPartDownloadFailed";
    private const string DOWNLOADING_PART_FAILED_EVENT = "PartDownloadFailed";

    /// <summary>
    /// Set by the caller before Enter; it names the category to load and is also part of the camera
    /// target name.
    /// </summary>
    public string categoryName;
    /// <summary>
    /// Resolved from categoryName in Enter and kept through Suspend, so Resume can ghost and query
    /// the same category; it is cleared only in Exit.
    /// </summary>
    private Category category;

    // Maximum number of items per screen
    private int maxItemsPerScreen = 50;

    // Original gun
    GunModel originalGun;
    /// <summary>
    /// Whether the gun's part in this category was a scratch part on entry; a scratch original is
    /// never preselected, and it makes a featured-plus part select itself after the list is built.
    /// </summary>
    bool originalPartIsScratch;
    /// <summary>
    /// Part info of the gun's part in this category, captured by LoadSpecifiedCategory; once set,
    /// later loads read the part from originalGun instead of the possibly edited current gun.
    /// </summary>
    PartInformation originalPartInfo;

    // Original/desired part's parent
    PartInformation parentPartInfo;
    /// <summary>
    /// The part the user has picked; it stays pinned on every page and is what Select commits.
    /// </summary>
    PartInformation selectedPartInfo;

    // Collection of downloaded GunModelParts
    private Dictionary<int, GunModelPart> downloadedParts = new Dictionary<int, GunModelPart>();

    // List of available parts for this category attachment
    private List<PartInformation> availableParts;
    /// <summary>
    /// availableParts after the filters, the incompatibility toggle and the manufacturer check,
    /// sorted by comparer.
    /// </summary>
    private List<PartInformation> displayAvailableParts;
    /// <summary>
    /// The page actually handed to the thumbnail scene: featured-plus, hero and selected parts plus
    /// up to maxItemsPerScreen other parts.
    /// </summary>
    private List<PartInformation> currentlyDisplayedParts;
    /// <summary>
    /// Index into displayAvailableParts at which regular parts start on the current page; NextParts
    /// and PrevParts move it in steps of maxItemsPerScreen.
    /// </summary>
    private int currentItemOffset;

    // list of available filters
    private List<PartFilter> filters = new List<PartFilter>();

    // List sorter
    private PartInformationComparer comparer;

    // the individual part info
    private UIScene infoScene;

    // possible buttons within the infoScene
    private UIButton ownedCheckButton;
    /// <summary>
    /// Static, so the hide-incompatible choice is shared by every instance and survives leaving and
    /// re-entering part select; LoadUI uses it to draw the toggle's X.
    /// </summary>
    private static bool hideIncompatible = false;
    private UIButton incompatibleButton;

    /// <summary>
    /// Set only between LoadUI and UnloadUI; FilterAndSortParts and the selection code dereference
    /// it, so they have to run while the UI is loaded.
    /// </summary>
    private ImageSelectScene imageSelectionScene;
    /// <summary>
    /// Non-null only while filter mode is open; while it is set, Select, DropdownSelectionChanged
    /// and Expand events go to it instead of this mode.
    /// </summary>
    private FilterScene filterScene;
    /// <summary>
    /// Only one of the two sort buttons is visible at a time; SortOrderToggled swaps them to match
    /// the comparer's direction.
    /// </summary>
    private UIButton sortAscendingButton;
    private UIButton sortDecendingButton;


    public PartSelectMode() : base(ModeType.PartSelect)
    {
        // categoryName starts null; a caller assigns it before the mode is entered.
        this.categoryName = null;
    }

    /// <summary>
    /// Sets the parent part to use when filtering part selection options.
    /// </summary>
    public void SetParentPart(GunModelPart _parentPart)
    {
        // A null argument leaves any parent info set earlier in place rather than clearing it.
        if (_parentPart != null)
        {
            this.parentPartInfo = _parentPart.partInfo;
        }
    }

    /// <summary>
    /// Clears all filters
    /// </summary>
    public void ResetFilters()
    {
        // Only empties the list; the displayed parts change on the next FilterAndSortParts call.
        filters.Clear();
    }

    /// <summary>
    /// Adds a filter to the PartSelectMode.
    /// </summary>
    /// <param name="_filter">The PartFilter to add to the GUI.</param>
    public void AddFilter(PartFilter _filter)
    {
        // Null filters are ignored and duplicates are kept; FilterAndSortParts hides a part as
        // soon as any one filter in the list rejects it.
        if (_filter != null)
        {
            filters.Add(_filter);
        }
    }

    /// <summary>
    /// Order matters here: the gun and category are checked before anything depends on them, LoadUI
    /// needs category for its sort list, and the comparer must exist before the download coroutine
    /// ends in FilterAndSortParts. Downloading runs as a coroutine, so the mode is marked Active
    /// while data is still loading.
    /// </summary>
    public override void Enter()
    {
        base.Enter();
        Debug.Log("[PartSelectMode] Enter()");
        
        // The camera is set before the gun check, so it moves even when the mode then exits at
        // once.
        SetInitialCamera();

        if (GunModel.currentGun == null)
        {
            Debug.LogError("[PartSelectMode] Current gun model is null in PartSelectMode::Enter()");
            ModeManager.ExitCurrentMode(true);
            return;
        }

        // The gun model to edit is the passed into this mode
        originalGun = GunModel.currentGun;

        // Set the main category of this part select mode
        category = Category.GetCategory(categoryName);
        // An unknown category name ends the mode before any ghosting or UI loading happens.
        if (category == null)
        {
            Debug.Log("[PartSelectMode] Failed to load specified category: " + categoryName);
            ModeManager.ExitCurrentMode(true);
            return;
        }

        // Records the category on this mode's transaction.
        SplytUtils.SetCategory(transaction, categoryName);

        // ghost everything not within this category
        GunModel.currentGun.GhostAllPartsExceptCategory(category);

        // create the part sorter
        this.comparer = new PartInformationComparer();

        // LoadUI runs before the download coroutine starts because the coroutine finishes by
        // filling imageSelectionScene with parts.
        LoadUI();
        ModeManager.Coroutine(this.DownloadPartsInformation());

        state = ModeState.Active;
    }

    /// <summary>
    /// Frees the downloaded models and part lists but keeps category, originalPartInfo,
    /// parentPartInfo and selectedPartInfo, so Resume can rebuild the list with the same original
    /// part and selection.
    /// </summary>
    public override void Suspend(ModeType _nextModeType)
    {
        Debug.Log("[PartSelectMode] Suspend()");

        // unghost for the next mode
        GunModel.currentGun.UnghostAllParts();

        // Every loaded model is destroyed here; Resume downloads the hero models again.
        foreach (GunModelPart m in this.downloadedParts.Values)
        {
            m.Destroy();
        }
        this.downloadedParts.Clear();

        // LoadSpecifiedCategory recreates these lists once Resume's download has finished.
        this.displayAvailableParts = null;
        this.currentlyDisplayedParts = null;
        this.currentItemOffset = 0;
        this.availableParts = null;
        this.comparer = null;

        UnloadUI();

        state = ModeState.Suspended;
    }

    /// <summary>
    /// Repeats Enter's setup without its checks, relying on category and originalGun kept through
    /// Suspend. Because a fresh comparer is created, any sort choice made before suspending goes
    /// back to the default order.
    /// </summary>
    public override void Resume(ModeType _previousModeType)
    {
        Debug.Log("[PartSelectMode] Resume()");
        this.SetInitialCamera();
            
        // ghost everything not within this category
        GunModel.currentGun.GhostAllPartsExceptCategory(this.category);

        LoadUI();
        this.comparer = new PartInformationComparer();
        ModeManager.Coroutine(this.DownloadPartsInformation());

        this.state = ModeState.Active;
    }

    /// <summary>
    /// Returns true only when nothing is downloading, the mode is Active and the gun is still the
    /// original; a changed gun instead opens the accept-changes prompt, whose answer comes back as
    /// ConfirmBoxResult in ProcessEvent.
    /// </summary>
    public override bool CanExit()
    {
        Debug.Log("[PartSelectMode] CanExit()");
        // Disable all inputs if the game is currently downloading data from the web
        if (IsDownloading())
        {
            return false;
        }

        // check to see if the mode can actually exit (if it hasn't already or doesn't want to for some reason)
        if (state != ModeState.Active)
        {
            return false;
        }

        // if the gun hasn't been changed, we can exit without closing any more windows
        if (GunModel.currentGun == originalGun)
        {
            return true;
        }

        // The prompt text also identifies the prompt: ConfirmBoxResult compares the closed
        // prompt's text against backPromptMessage.
        UIManager.DisplayConfirmationScene(backPromptMessage, null);

        return false;
    }

    /// <summary>
    /// Runs after AttachSelectedPartAndExit or AttachOriginalPartAndExit has settled which gun is
    /// current; it unghosts and checks conflicts on that gun, destroys the downloaded models, drops
    /// every part reference, and saves the backpack's owned lists so owned toggles persist.
    /// </summary>
    public override void Exit()
    {
        base.Exit();
        Debug.Log("[PartSelectMode] Exit()");
        UIManager.DisplayDownloadingScene(false, false);

        // Set before the cleanup, so a download coroutine still running sees Exitting after its
        // image download and stops.
        state = ModeState.Exitting;

        GunModel.currentGun.UnghostAllParts();
        GunModel.currentGun.CheckForConflicts();

        foreach (GunModelPart m in this.downloadedParts.Values)
        {
            m.Destroy();
        }

        this.category = null;
        this.originalPartInfo = null;
        this.parentPartInfo = null;
        this.selectedPartInfo = null;
        this.displayAvailableParts = null;
        this.currentlyDisplayedParts = null;
        this.currentItemOffset = 0;
        this.availableParts = null;
        this.comparer = null;

        GunModel.currentGun.CalculateTotalMSRP();

        UnloadUI();

        Backpack.SavedOwnedLists();
    }

    /// <summary>
    /// The camera settings key joins three values; for gun type Rifle and category Stock it is
    /// Cam_PART_Rifle_Stock.
    /// </summary>
    public void SetInitialCamera()
    {
        // Set the camera starting target to the category name
        CameraManager.SetTargetFromCameraSettings(string.Format("{0}_{1}_{2}", PARTSELECT_CAMERA_PREPEND, SceneManager.GunType, categoryName));
        CameraManager.TransitionToTarget(null, CustomCameraMode.Static, false);
    }
    
    /// <summary>
    /// Element roles come from the text after the first underscore of each element name, so an
    /// element named PartSelect_SortAscending fills sortAscendingButton; names without an
    /// underscore are skipped. Needs category set, since the sort list reads its metadata.
    /// </summary>
    protected override void LoadUI()
    {
        Debug.Log("[PartSelectMode] LoadUI()");

        // load the rest of the UI elements
        UIScene scene = UIManager.LoadScene(initialSceneName, false, false);

        foreach (SceneElementInformation element in scene.elements)
        {
            string[] splitName = element.element.name.Split(new char[] { '_' });
            if (splitName.Length <= 1)
            {
                continue;
            }
            switch (splitName[1])
            {
                case "ConflictToggle":
                    // The toggle shows X when incompatible parts are hidden, redrawing the static
                    // choice on every load.
                    this.incompatibleButton = (UIButton)element.element;
                    if (hideIncompatible)
                    {
                        this.incompatibleButton.SetDynamicText("X");
                    }
                    else
                    {
                        this.incompatibleButton.SetDynamicText(string.Empty);
                    }
                    break;
                case "Title":
                    element.element.SetDynamicText("PART SELECT");
                    break;
                case "SortAscending":
                    this.sortAscendingButton = (UIButton)element.element;
                    break;
                case "SortDescending":
                    this.sortDecendingButton = (UIButton)element.element;
                    break;
            }
        }

        // The info scene starts hidden and stays hidden until a part is selected and
        // ShowPartInfoUI fills it.
        this.infoScene = UIManager.LoadScene(infoSceneName, false, false);
        infoScene.hidden = true;

        // find any buttons within the info scene
        foreach (SceneElementInformation element in this.infoScene.elements)
        {
            if (element.element != null && element.element.type == UIElementType.Button)
            {
                string[] splitName = element.element.name.Split(new char[] { '_' });
                if (splitName.Length > 1 && splitName[1].Equals("OwnedCheck"))
                {
                    this.ownedCheckButton = (UIButton)element.element;
                }
            }
        }

        this.imageSelectionScene = (ImageSelectScene)UIManager.LoadScene(imageSelectionSceneName, false, false);

        this.sortDropDown = (UIDropDown)UIManager.LoadScene(dropDownSceneName, false, false);

        // Entry order matters: DropdownSelectionChanged treats Default specially and maps other
        // labels to metadata by display name, while labels with no matching metadata, such as
        // MSRP, are passed on unchanged as the comparison field.
        if (this.sortDropDown != null)
        {
            this.sortDropDown.AddSelection("Default");
            this.sortDropDown.AddSelection("MSRP");
            this.sortDropDown.AddSelection("Weight");
            this.sortDropDown.AddSelection("Manufacturer");
            this.sortDropDown.AddSelection("Newly Added");
            foreach (CategoryMetadata metadata in category.relevantMetadata)
            {
                // Only metadata whose inSortList equals 1 becomes a sort option; any other value
                // is left out.
                if (metadata.inSortList == 1)
                {
                    this.sortDropDown.AddSelection(metadata.displayName);
                }
            }
        }
    }

    /// <summary>
    /// Unloads the four scenes LoadUI loaded and closes the featured-plus overlay; sortDropDown has
    /// to still be non-null here, since it is unloaded directly before its scene.
    /// </summary>
    protected override void UnloadUI()
    {
        Debug.Log("[PartSelectMode] UnloadUI()");
        UIManager.UnloadScene(initialSceneName);
        UIManager.UnloadScene(infoSceneName);
        UIManager.UnloadScene(imageSelectionSceneName);
        this.imageSelectionScene = null;

        this.sortDropDown.Unload();
        UIManager.UnloadScene(dropDownSceneName);
        this.sortDropDown = null;

        UIManager.ClosePartSelectOverlay();
    }

    /// <summary>
    /// Runs as a coroutine in stages: part list, thumbnails, category resolution, then hero models.
    /// Each stage sets downloadingState so Update can react, and a failed list download only sets
    /// Failed, leaving the message to Update. Hero models load asynchronously, so the final
    /// FilterAndSortParts shows the list before they finish.
    /// </summary>
    public IEnumerator DownloadPartsInformation()
    {
        Debug.Log("[PartSelectMode] DownloadPartsInformation");
        downloadingState = DownloadingState.XmlData;
        UIManager.DisplayDownloadingScene(true, false);

        DownloadRequest request = WebUtils.PartSelectListQuery(this.category.id);
        List<PartInformation> downloadedGunModelParts = new List<PartInformation>();
        // DownloadInformation fills downloadedGunModelParts; success or failure is read afterward
        // from PartInformation.DownloadFailed, not from the list.
        yield return ModeManager.Coroutine(PartInformation.DownloadInformation(request, downloadedGunModelParts));
        if (PartInformation.DownloadFailed())
        {
            Debug.LogError("[PartSelectMode] Failed to load part information from the web");
            downloadingState = DownloadingState.Failed;
            yield break;
        }

        // Download the icons for the parts (store them in the PartInformation class)
        // process the actual Prefabs after the images
        if (downloadedGunModelParts.Count > 0)
        {
            // Download needed images for the thumbnails
            yield return ModeManager.Coroutine(PartInformation.DownloadImageInformation(downloadedGunModelParts));
        }
        
        // A picker that left meanwhile (part info's SELECT resumes it, then selects) stops here.
        if (state == ModeState.Exitting) yield break;

        // Filter out all of the parts that don't match this category
        if (!LoadSpecifiedCategory())
        {
            // We should never get here, but if we do.... boom goes the dynamite.
            Debug.LogError("[PartSelectMode] Unable to load PartSelectMode - Exiting to previous mode");
            ModeManager.ExitCurrentMode(true);
            yield break;
        }

        // Download needed models
        downloadingState = DownloadingState.HeroModelData;
        // Hero parts are created hidden under the gun node and tracked by id in downloadedParts;
        // while the state is HeroModelData, UpdateModelDownloading checks them every frame.
        bool hasHeroPart = false;
        foreach (PartInformation partInfo in this.availableParts)
        {
            if (partInfo == null)
            {
                continue;
            }

            if (partInfo.isHeroPart != 0)
            {
                hasHeroPart = true;
                // For a part with id 12 and display name Grip the unique name is
                // 12_Grip_PartSelect.
                string uniqueName = string.Format("{0}_{1}_PartSelect", partInfo.id, partInfo.displayName);
                GunModelPart modelPart = GunModelPart.CreateInstance(uniqueName);
                modelPart.SetPartInfo(partInfo);
                // Hero part ids have to be unique, since Dictionary.Add rejects a repeated key.
                this.downloadedParts.Add(partInfo.id, modelPart);
                modelPart.transform.ParentAndResetTransform(SceneUtils.GetGunModelNodeTransform());
                modelPart.ShowPart(false);

                modelPart.LoadPrefab();
            }
        }

        // With no hero models to wait for, the downloading scene closes here; otherwise
        // UpdateModelDownloading closes it once every model has loaded.
        if (!hasHeroPart)
        {
            UIManager.DisplayDownloadingScene(false, false);
            downloadingState = DownloadingState.Finished;
        }

        // Builds the first page now, even while hero models may still be loading.
        this.FilterAndSortParts();
    }

    /// <summary>
    /// Called every frame: the two model states check load progress, and Failed shows one message
    /// and moves to Idle so it is not shown again on the next frame. Other states need no per-frame
    /// work.
    /// </summary>
    public override void Update()
    {
        switch (downloadingState)
        {
            case DownloadingState.HeroModelData:
                UpdateModelDownloading(true);
                break;
            case DownloadingState.ModelData:
                UpdateModelDownloading(false);
                break;
            case DownloadingState.Failed:
                Debug.LogWarning("[PartSelectMode] Downloading Failed");
                UIManager.DisplayDownloadingScene(false, false);
                downloadingState = DownloadingState.Idle;
                // The event attached to the message decides what follows: CloseMessageBox keeps
                // the mode open, while DOWNLOADING_FAILED_EVENT exits it when dismissed.
                if (WebUtils._CrackedDevice)
                {
                    UIManager.DisplayMessageScene(downloadingCrackedMessage, "CloseMessageBox", string.Empty);
                }
                else
                {
                    UIManager.DisplayMessageScene(downloadingFailedMessage, DOWNLOADING_FAILED_EVENT, string.Empty);
                }
                break;
        }
    }

    /// <summary>
    /// Scans every tracked model: any model not yet loaded keeps isFinished false, and a failed one
    /// is also queued for removal. Failure wins over completion; with three models where two loaded
    /// and one failed, the failed one is destroyed and the state becomes Failed, not Finished.
    /// </summary>
    private void UpdateModelDownloading(bool _heroModel)
    {
        bool isFinished = true;
        // Failures are collected first because the dictionary cannot be changed while it is being
        // enumerated.
        List<GunModelPart> removalList = new List<GunModelPart>();

        foreach (GunModelPart m in this.downloadedParts.Values)
        {
            if (m.modelLoaded)
            {
                continue;
            }

            isFinished = false;

            if (m.loadFailed)
            {
                removalList.Add(m);
            }
        }

        // did any fail to load?
        if (removalList.Count > 0)
        {
            foreach (GunModelPart m in removalList)
            {
                // If the failed model was the selection, it stops being the selected part.
                if (m.partInfo == this.selectedPartInfo)
                {
                    this.selectedPartInfo = null;
                }
                this.downloadedParts.Remove(m.partInfo.id);
                m.Destroy();
            }
            
            string failMessageEvent = null;
            
            // When the selected model fails, the copy built for it is thrown away and the original
            // gun is shown again; hero-model failures leave the gun unchanged.
            if (!_heroModel)
            {
                if (GunModel.currentGun != this.originalGun && GunModel.currentGun != null)
                {
                    UnityEngine.Object.Destroy(GunModel.currentGun.gameObject);
                }
                GunModel.currentGun = this.originalGun;
                GunModel.currentGun.Show(true);
                failMessageEvent = DOWNLOADING_PART_FAILED_EVENT;
            }
            else
            {
                failMessageEvent = DOWNLOADING_HERO_PART_FAILED_EVENT;
            }

            UIManager.DisplayMessageScene(downloadingPartFailedMessage, failMessageEvent, string.Empty);
            // Setting Failed hands the next Update the general failure path, which closes the
            // downloading scene and shows its own message as well.
            downloadingState = DownloadingState.Failed;
        }

        // are we done?
        else if (isFinished)
        {
            UIManager.DisplayDownloadingScene(false, false);
            downloadingState = DownloadingState.Finished;
        }
    }

    /// <summary>
    /// Returns true for events this mode consumes; NextParts, PrevParts, Buy, BuyClose and
    /// ExitFilterMode break out and reach the final return false, as does any unknown event.
    /// </summary>
    public override bool ProcessEvent(string _event, string _value, string _value2 = null)
    {
        Debug.Log("[PartSelectMode] ProcessEvent( " + _event + " Data:" + _value + " )");
        switch (_event)
        {
            // NextParts
            // next page of parts
            case "NextParts":
                Debug.Log("[PartSelectMode] Go To Next List Items: " + _value);
                // Paging example: with 120 shown parts the offset goes from 0 to 50, then 100; one
                // more step gives 150, which FilterAndSortParts resets to 0 because it is past the
                // end.
                this.currentItemOffset += this.maxItemsPerScreen;
                this.FilterAndSortParts();
                break;

            // PrevParts
            // prev page of parts
            case "PrevParts":
                Debug.Log("[PartSelectMode] Go To Prev List Items: " + _value);
                // From 50 this goes back to 0; from 0 it would be -50 and is clamped to 0.
                this.currentItemOffset -= this.maxItemsPerScreen;
                if (this.currentItemOffset < 0)
                {
                    this.currentItemOffset = 0;
                }
                this.FilterAndSortParts();
                break;

            // SelectPart
            // selects a specific part based upon the provided information
            case SELECT_PART_EVENT:
                Debug.Log("[PartSelectMode] SelectPart: " + _value);
                int partId = -1;
                // Non-numeric or negative ids are ignored, but the event still counts as handled.
                if (int.TryParse(_value, out partId) && partId >= 0)
                {
                    this.SetSelectedPart(PartInformation.GetPartInformation(partId));
                }
                return true;

            // InfoMode
            // Used when the player wants more information about the current part
            case "InfoMode":
                // Without a selection there is nothing to describe, so the event is consumed and
                // the mode stays.
                if (this.selectedPartInfo == null)
                {
                    // nothing to display as more info
                    return true;
                }
                PartInfoMode nextMode = (PartInfoMode)ModeManager.CreateMode(ModeType.PartInfo);
                nextMode.partInfo = this.selectedPartInfo;

                ModeManager.EnterMode(nextMode);
                return true;

            // Buy
            // displays the dealers that have this part.
            case "Buy":
                // display the dealers and a back button
                if (this.selectedPartInfo != null)
                {
                    // The dealer list is passed by ref, so the buy scene may replace it on the
                    // selected part's info.
                    UIManager.DisplayBuyScene(ref this.selectedPartInfo.dealers, this.selectedPartInfo.displayName, this.selectedPartInfo.manufacturer.name, this.selectedPartInfo.category.name, this.selectedPartInfo.msrp.ToString(), this.selectedPartInfo.isHeroPart);
                }
                break;

            case "BuyClose":
                UIManager.CloseDealerBuyScene();
                break;

            // Exit / Select
            // choose the specified part and return to the main menu
            case "Select":
                // In filter mode, Select belongs to the filter panel; otherwise it commits the
                // selection and leaves.
                if (this.filterScene != null)
                {
                    this.filterScene.ProcessEvent(_event, _value, _value2);
                }
                else
                { 
                    AttachSelectedPartAndExit(); 
                }
                return true;

            // Removing works on a fresh copy of the original gun: a missing or scratch part means
            // there is nothing to remove, so the original gun is shown again; otherwise the copy's
            // part in this category is scratched or removed and the selection UI is cleared.
            case "Remove":
                {
                    UIManager.SelectPartSelectOverlay(false);

                    // destroy the modified gunmodel.
                    if (GunModel.currentGun != this.originalGun)
                    {
                        UnityEngine.Object.Destroy(GunModel.currentGun.gameObject);
                    }

                    // remove the currently selected part
                    GunModelPart currentPart = GunModel.currentGun.GetCategoryPart(this.category);
                    // if part is null or scratch part, exit to part select screen.
                    if (currentPart == null || currentPart.isScratchPart)
                    {
                        GunModel.currentGun = originalGun;
                        GunModel.currentGun.Show(true);

                        this.imageSelectionScene.SetSelectedButton(null);
                        this.ShowPartInfoUI(null);

                        return true;
                    }
                    else
                    {
                        // The copy becomes the current gun and the original is hidden, so CanExit
                        // now sees a change and asks for confirmation.
                        GunModel.currentGun = originalGun.CreateCopy();
                        this.originalGun.Show(false);

                        currentPart = GunModel.currentGun.GetCategoryPart(this.category);
                        if (currentPart != null)
                        {
                            GunModel.currentGun.ScratchOrRemovePart(currentPart);
                            
                            this.imageSelectionScene.SetSelectedButton(null);
                            this.ShowPartInfoUI(null);
                        }
                    }
                }
                return true;

            // CloseMessageBox
            // Backs away from the current messagebox
            case "CloseMessageBox":
                UIManager.CloseMessageScene();
                return true;
                
            // The prompt's text is read before closing it, since it identifies which prompt
            // answered; Yes keeps the edited gun, No restores the original, and both leave the
            // mode.
            case "ConfirmBoxResult":
                string confirmText = UIManager.GetConfirmationSceneText();
                UIManager.CloseConfirmationScene();
                switch (confirmText)
                {
                    case backPromptMessage:
                        switch (_value)
                        {
                            case "Yes":
                                AttachSelectedPartAndExit();
                                break;
                            case "No":
                                AttachOriginalPartAndExit();
                                break;
                        }
                        break;
                }
                return true;
            
            // The button's X marks ownership. hasPart holds the new state: any text other than X
            // means the part was not owned, so it is added and marked; X means it is removed and
            // cleared. The thumbnail's owned icon is then updated to match.
            case "OwnedCheckToggled":
                if (this.ownedCheckButton == null || this.selectedPartInfo == null)
                {
                    return true;
                }

                Backpack backpack = UserInformation.backpack;

                if (backpack == null)
                {
                    return true;
                }

                bool hasPart = !this.ownedCheckButton.text.Equals("X");
                if (hasPart)
                {
                    backpack.AddOwnedPart(this.selectedPartInfo);
                    this.ownedCheckButton.SetDynamicText("X");
                }
                else
                {
                    backpack.RemoveOwnedPart(this.selectedPartInfo);
                    this.ownedCheckButton.SetDynamicText(string.Empty);
                }

                if (this.imageSelectionScene != null)
                {
                    this.imageSelectionScene.SetSelectedButtonOwnedIcon(this.selectedPartInfo.id.ToString(), hasPart);
                }

                return true;

            case "IncompatibleToggled":
                // Flips the shared static choice and rebuilds the page, so incompatible parts drop
                // out or come back at once.
                hideIncompatible = !hideIncompatible;
                if (hideIncompatible)
                {
                    this.incompatibleButton.SetDynamicText("X");
                }
                else
                {
                    this.incompatibleButton.SetDynamicText(string.Empty);
                }
                this.FilterAndSortParts();

                return true;

            // The filter panel is built from the full availableParts list and the current filters,
            // not from the displayed page.
            case "EnterFilterMode":
                UIManager.LoadScene("Filter_Scene");
                this.filterScene = (FilterScene)UIManager.LoadScene("Filter_PanelScene");
                this.filterScene.CreateFromParts(this.availableParts, this.filters);
                UIManager.ClosePartSelectOverlay();

                return true;

            // Leaving filter mode tears down both filter scenes and rebuilds the page, which is
            // when filters stored by ApplyFilters take effect.
            case "ExitFilterMode":
                this.filterScene.Unload();
                this.filterScene = null;
                UIManager.UnloadScene("Filter_Scene");
                UIManager.UnloadScene("Filter_PanelScene");
                UIManager.HideScene(imageSelectionSceneName);
                UIManager.HideScene(initialSceneName);
                this.FilterAndSortParts();
                break;

            case "DropdownSelectionChanged":
                if (this.filterScene != null)
                {
                    this.filterScene.ProcessEvent(_event, _value, _value2);
                }
                else if (this.sortDropDown != null)
                {
                    // Default restores the comparer's initial ordering. Any other label is mapped
                    // to its metadata name and data type, or used as is with an empty data type
                    // when no metadata display name matches; for such a field the hero,
                    // vendor-complete and conflict groupings are turned off and the current
                    // direction is kept.
                    string ddValue = this.sortDropDown.GetValue();

                    if (ddValue == "Default")
                    {
                        this.comparer.Reset();
                    }
                    else
                    {
                        string dataType = string.Empty;
                        string field = ddValue;

                        foreach (CategoryMetadata metadata in this.category.relevantMetadata)
                        {
                            if (metadata.displayName.Equals(ddValue))
                            {
                                dataType = metadata.dataType;
                                field = metadata.name;
                            }
                        }

                        this.comparer.compareHeroParts = false;
                        this.comparer.sortVendorCompleteParts = false;
                        this.comparer.sortConflicts = false;
                        this.comparer.SetComparisonField(field, this.comparer.descendingOrder, dataType);
                    }

                    this.FilterAndSortParts();
                }

                return true;

            // The direction flips only for a non-default sort; the page is rebuilt in every case.
            case "SortOrderToggled":
                if (this.sortDropDown != null)
                {
                    string ddValue = this.sortDropDown.GetValue();

                    if (ddValue != "Default")
                    {

                        this.comparer.descendingOrder = !this.comparer.descendingOrder;

                        if (this.comparer.descendingOrder)
                        {
                            this.sortDecendingButton.hidden = false;
                            this.sortAscendingButton.hidden = true;
                        }
                        else
                        {
                            this.sortDecendingButton.hidden = true;
                            this.sortAscendingButton.hidden = false;
                        }
                    }
                }
                this.FilterAndSortParts();
                return true;

            // Replaces the filter list with the panel's filters; the visible page is not rebuilt
            // until ExitFilterMode.
            case "ApplyFilters":
                this.ResetFilters();

                List<PartFilter> filterList = this.filterScene.getFilters();
                foreach (PartFilter filter in filterList)
                {
                    foreach (string filterValue in filter.filterValues)
                    {
                        Debug.Log("[PartSelectMode] adding filterField: " + filter.filterField + " value: " + filterValue);
                    }
                    this.AddFilter(filter);
                }

                return true;

            case "Expand":
                if (this.filterScene != null)
                {
                    this.filterScene.ProcessEvent(_event, _value, _value2);
                }
                return true;

            // Dismissing the general failure message leaves part select, since the part list could
            // not be loaded.
            case DOWNLOADING_FAILED_EVENT:
                UIManager.CloseMessageScene();
                ModeManager.ExitCurrentMode(true);
                return true;

            // After a model failure the list is still usable, so only the message closes.
            case DOWNLOADING_HERO_PART_FAILED_EVENT:
            case DOWNLOADING_PART_FAILED_EVENT:
                UIManager.CloseMessageScene();
                return true;

            case "LoadPartURL":
                // validity check on this.selectedPartInfo
                if (this.selectedPartInfo != null && this.selectedPartInfo.manufacturer != null && this.selectedPartInfo.manufacturer.valid)
                {
                    // Only a non-null URL of a valid manufacturer is opened.
                    string url = this.selectedPartInfo.manufacturer.url;
                    if (url != null)
                    {
                        WebUtils.OpenUrl(url, "VendorLogo");
                    }
                }
                return true;

            case "ReticlePopUp":
                // Shows the selected part's reticle image full screen; selectedPartInfo is read
                // directly, so a part has to be selected.
                ModeManager.Coroutine(UIManager.DisplayFullImageScene(this.selectedPartInfo.reticleImageFilename));
                return true;

            case "ReticleClose":
                UIManager.CloseFullImageScene();
                return true;
        }

        return false;
    }

    // Parses the file to find specific parts that match the specified category
    private bool LoadSpecifiedCategory()
    {
        // Goes on only when a parent was given through SetParentPart or the current gun has
        // somewhere to attach this category.
        if (this.parentPartInfo == null && !GunModel.currentGun.CanAttachCategory(this.category))
        {
            Debug.LogWarning("[PartSelectMode] Could not find a parent part that supports attaching part in the category: " + this.categoryName);
            return false;
        }

        // Builds the candidate list for the category; null means the category cannot be offered at
        // all, while an empty list is accepted.
        this.availableParts = PartInformation.CreatePartInformationList(this.category, true);

        // if there are no available parts, something went horribly wrong.
        if (this.availableParts == null)
        {
            Debug.LogError("[PartSelectMode] Could not find any available parts for category: " + this.categoryName + "\nExiting current mode");
            return false;
        }
        
        // move the gun to its normal position so we have an actual bounding base
        GunModel.currentGun.MoveToNormalPosition(true);

        Debug.Log("[PartSelectMode] GhostAllPartsExcept " + this.category.name);

        GunModelPart originalPart = null;
        // On the first load originalPartInfo is null, so the part comes from the current gun;
        // later loads read it from originalGun, because the current gun may by then be an edited
        // copy.
        if (this.originalPartInfo == null)
        {
            originalPart = GunModel.currentGun.GetCategoryPart(this.category);
        }
        else
        {
            originalPart = this.originalGun.GetCategoryPart(this.category);
        }

        if (originalPart != null)
        {
            this.originalPartInfo = originalPart.partInfo;
            this.originalPartIsScratch = originalPart.isScratchPart;

            // A non-scratch original part becomes the initial selection, unless a selection is
            // already kept from before a suspend.
            if (!this.originalPartIsScratch && this.selectedPartInfo == null)
            {
                this.selectedPartInfo = originalPartInfo;
            }
        }

        // get the parent part of the currently
        if (originalPart == null)
        {
            // see if we can look up the parent from the mount points
            if (this.parentPartInfo == null)
            {
                // we failed to get a part for this category, but we can look at the mount points at least
                GunModelPart parentPart = GunModel.currentGun.GetPartWithMountPointByName("MNT_" + this.category.name);
                // With no part in the category, the parent is the part carrying a mount point
                // named MNT_ plus the category name, such as MNT_Stock for category Stock.
                if (parentPart != null)
                {
                    this.parentPartInfo = parentPart.partInfo;
                }
            }
            
            // With neither an original part nor a parent there is nowhere to attach a new part, so
            // the mode exits.
            if (this.parentPartInfo == null)
            {
                Debug.LogError("[PartSelectMode] Parent part and original part are both null");
                ModeManager.ExitCurrentMode(true);
                return false;
            }
        }

        // see if we can get the parent part info from the original part
        else
        {
            // An existing part's own parent overrides any parent set earlier through
            // SetParentPart.
            GunModelPart parent = originalPart.GetParentPart();
            if (parent != null)
            {
                this.parentPartInfo = parent.partInfo;
            }
        }

        // get a list of what to display and what to parse.
        this.displayAvailableParts = new List<PartInformation>();
        this.currentlyDisplayedParts = new List<PartInformation>();
        // Paging starts from the first page after every category load.
        this.currentItemOffset = 0;

        return true;
    }

    /// <summary>
    /// Rebuilds both lists from availableParts: filter, sort, then cut one page. The featured-plus
    /// overlay is shown only for the list in its natural state: no filter in the list, incompatible
    /// parts not being hidden, and the comparer on its default sort; any of these clears
    /// showFeaturedPlusPart.
    /// </summary>
    private void FilterAndSortParts()
    {
        this.displayAvailableParts.Clear();
        this.currentlyDisplayedParts.Clear();

        // if no sorting occurs, no part should receive focus
        bool showFeaturedPlusPart = true;

        //filter out the available parts
        foreach (PartInformation partInfo in this.availableParts)
        {
            // first check to see if the part is supposed to be displayed
            bool showPart = true;

            // apply filters
            if (this.filters != null)
            {
                foreach (PartFilter filter in this.filters)
                {
                    // Any filter in the list, even one that keeps the part, counts as filtering
                    // and suppresses the featured-plus overlay.
                    showFeaturedPlusPart = false;
                    // A true result means this filter rejects the part; one rejecting filter is
                    // enough.
                    if (filter.FilterPartInformation(partInfo))
                    {
                        showPart = false;
                        break;
                    }
                }
            }

            if (showPart && hideIncompatible)
            {
                if (GunModel.currentGun.PartCausesConflict(partInfo, false))
                {
                    showPart = false;
                }
                showFeaturedPlusPart = false;
            }

            // When UIManager's free flag is set, parts without a valid manufacturer are never
            // listed.
            if (UIManager.GUNSTRUCTION_FREE && !partInfo.manufacturer.valid)
            {
                showPart = false;
            }

            if (showPart)
            {
                this.displayAvailableParts.Add(partInfo);
            }
        }

        if (this.comparer != null)
        {
            // Sorting happens after filtering and before paging, so page boundaries follow the
            // sorted order.
            this.displayAvailableParts.Sort(this.comparer);
            if (!comparer.defaultSort)
            {
                showFeaturedPlusPart = false;
            }
        }

        bool showNextButton = false;

        int currentIndex = 0;
        int extraParts = 0;

        // make sure we don't skip any imageitems
        if (this.currentItemOffset >= this.displayAvailableParts.Count)
        {
            // An offset past the end, such as 150 with 120 parts, falls back to the first page
            // instead of showing an empty one.
            this.currentItemOffset = 0;
        }

        // now generate the displayed part list
        foreach (PartInformation part in this.displayAvailableParts)
        {
            // Featured-plus, hero and selected parts are pinned to every page and counted in
            // extraParts, so they do not use up the maxItemsPerScreen slots meant for regular
            // parts.
            if (part.isFeaturedPlus)
            {
                this.currentlyDisplayedParts.Add(part);
                extraParts++;
            }
            else if (part.isHeroPart > 0)
            {
                this.currentlyDisplayedParts.Add(part);
                extraParts++;
            }
            else if (selectedPartInfo != null && selectedPartInfo == part)
            {
                this.currentlyDisplayedParts.Add(part);
                extraParts++;
            }
            else if (currentIndex >= this.currentItemOffset && this.currentlyDisplayedParts.Count - extraParts < this.maxItemsPerScreen)
            {
                // With 120 regular parts and offset 50, indices 50 to 99 are added; after that the
                // regular count is 50 and later parts are skipped.
                this.currentlyDisplayedParts.Add(part);
            }

            currentIndex++;

            // selection of which part is occuring... lets see if we need a next button
            if (this.currentlyDisplayedParts.Count - extraParts >= this.maxItemsPerScreen &&
                currentIndex < this.displayAvailableParts.Count)
            {
                // Next appears once a full page of regular parts is reached and more sorted parts
                // follow; in the example above, after index 99 currentIndex is 100, below 120, so
                // Next shows, while at offset 100 only 20 fit and it does not.
                showNextButton = true;
            }
        }

        // Prev appears on every page but the first.
        bool showPrevButton = (this.currentItemOffset == 0) ? false : true;
        this.imageSelectionScene.AddParts(SELECT_PART_EVENT, this.currentlyDisplayedParts, showNextButton, showPrevButton);

        if (this.selectedPartInfo != null)
        {
            // The info panel shows the selection only if its thumbnail is on the page; otherwise
            // the panel hides.
            if (imageSelectionScene.SetSelectedButton(this.selectedPartInfo.id))
            {
                this.ShowPartInfoUI(this.selectedPartInfo);
            }
            else
            {
                this.ShowPartInfoUI(null);
            }
        }
        else 
        {
            this.ShowPartInfoUI(null);
        }

        // Only the first entry of the page is considered for the overlay.
        if (showFeaturedPlusPart && this.currentlyDisplayedParts.Count > 0)
        {
            PartInformation fpPart = this.currentlyDisplayedParts[0];

            if (fpPart.isFeaturedPlus)
            {
                bool conflictedPart = GunModel.currentGun.PartCausesConflict(fpPart, false);
                UIManager.DisplayPartSelectOverlay(fpPart.image, new UIEvent(SELECT_PART_EVENT, fpPart.id.ToString()), conflictedPart);

                // When the original part was scratch, the featured-plus part is selected
                // automatically after a short delay.
                if (this.originalPartIsScratch)
                {
                    ModeManager.Coroutine(this.SelectFeaturedPlusPart(fpPart.id));
                }
            }
        }
        else
        {
            UIManager.ClosePartSelectOverlay();
        }
    }

    /// <summary>
    /// Waits half a second, then runs the same filter, sort and paging steps and finally closes the
    /// downloading scene. It appends to displayAvailableParts and currentlyDisplayedParts without
    /// emptying them, so callers must clear both first. Unlike FilterAndSortParts, hiding
    /// incompatible parts does not by itself suppress the featured-plus overlay here.
    /// </summary>
    public IEnumerator FilterAndSortPartsCoRoutine()
    {
        yield return new WaitForSeconds(0.5f);

        // if no sorting occurs, no part should receive focus
        bool showFeaturedPlusPart = true;

        // filter out the available parts
        foreach (PartInformation partInfo in this.availableParts)
        {
            // first check to see if the part is supposed to be displayed
            bool showPart = true;

            // apply filters
            if (this.filters != null)
            {
                foreach (PartFilter filter in this.filters)
                {
                    showFeaturedPlusPart = false;
                    if (filter.FilterPartInformation(partInfo))
                    {
                        showPart = false;
                        break;
                    }
                }
            }

            if (showPart && hideIncompatible && GunModel.currentGun.PartCausesConflict(partInfo, false))
            {
                showPart = false;
            }

            if (UIManager.GUNSTRUCTION_FREE && !partInfo.manufacturer.valid)
            {
                showPart = false;
            }

            if (showPart)
            {
                this.displayAvailableParts.Add(partInfo);
            }
        }

        if (this.comparer != null)
        {
            this.displayAvailableParts.Sort(this.comparer);
            if (!comparer.defaultSort)
            {
                showFeaturedPlusPart = false;
            }
        }

        bool showNextButton = false;

        int currentIndex = 0;
        int extraParts = 0; // keep track of the extra parts in the list

        // make sure we don't skip any imageitems
        if (this.currentItemOffset >= this.displayAvailableParts.Count)
        {
            this.currentItemOffset = 0;
        }

        // now generate the displayed part list
        foreach (PartInformation part in this.displayAvailableParts)
        {
            if (part.isFeaturedPlus)
            {
                this.currentlyDisplayedParts.Add(part);
                extraParts++;
            }
            else if (part.isHeroPart > 0)
            {
                this.currentlyDisplayedParts.Add(part);
                extraParts++;
            }
            else if (selectedPartInfo != null && selectedPartInfo == part)
            {
                this.currentlyDisplayedParts.Add(part);
                extraParts++;
            }
            else if (currentIndex >= this.currentItemOffset && this.currentlyDisplayedParts.Count - extraParts < this.maxItemsPerScreen)
            {
                this.currentlyDisplayedParts.Add(part);
            }

            currentIndex++;

            // selection of which part is occuring... lets see if we need a next button
            if (this.currentlyDisplayedParts.Count - extraParts >= this.maxItemsPerScreen &&
                currentIndex < this.displayAvailableParts.Count)
            {
                showNextButton = true;
            }
        }

        bool showPrevButton = (this.currentItemOffset == 0) ? false : true;
        this.imageSelectionScene.AddParts(SELECT_PART_EVENT, this.currentlyDisplayedParts, showNextButton, showPrevButton);

        if (this.selectedPartInfo != null)
        {
            if (imageSelectionScene.SetSelectedButton(this.selectedPartInfo.id))
            {
                this.ShowPartInfoUI(this.selectedPartInfo);
            }
            else
            {
                this.ShowPartInfoUI(null);
            }
        }
        else
        {
            this.ShowPartInfoUI(null);
        }

        if (showFeaturedPlusPart && this.currentlyDisplayedParts.Count > 0)
        {
            PartInformation fpPart = this.currentlyDisplayedParts[0];

            if (fpPart.isFeaturedPlus)
            {
                bool conflictedPart = GunModel.currentGun.PartCausesConflict(fpPart, false);
                UIManager.DisplayPartSelectOverlay(fpPart.image, new UIEvent(SELECT_PART_EVENT, fpPart.id.ToString()), conflictedPart);

                if (this.originalPartIsScratch)
                {
                    ModeManager.Coroutine(this.SelectFeaturedPlusPart(fpPart.id));
                }
            }
        }
        else
        {
            UIManager.ClosePartSelectOverlay();
        }

        UIManager.DisplayDownloadingScene(false, false);
    }

    /// <summary>
    /// Highlights the overlay, waits 1.25 seconds, then selects the part through the normal
    /// SelectPart event path.
    /// </summary>
    public IEnumerator SelectFeaturedPlusPart(int _partID)
    {
        UIManager.SelectPartSelectOverlay(true);
        yield return new WaitForSeconds(1.25f);
        this.ProcessEvent(SELECT_PART_EVENT, _partID.ToString());
    }

    /// <summary>
    /// Fills the info panel for the given part and shows it, or hides it for null; the total MSRP
    /// is recalculated first in either case. Metadata rows are built in pairs from the category's
    /// relevantMetadata in list order, keeping only entries with a displayOrder of zero or more and
    /// a non-null value for this part.
    /// </summary>
    private void ShowPartInfoUI(PartInformation _partInfo)
    {
        GunModel.currentGun.CalculateTotalMSRP();

        // if no selected part - hide any info scene elements
        if (_partInfo == null)
        {
            infoScene.hidden = true;
            return;
        }

        // if the owned check is at least initialized
        if (this.ownedCheckButton != null)
        {
            // The owned tick follows selectedPartInfo rather than the part passed in, and is
            // hidden when there is no selection or no backpack.
            if (this.selectedPartInfo == null || UserInformation.backpack == null)
            {
                this.ownedCheckButton.hidden = true;
            }
            else
            {
                Backpack backpack = UserInformation.backpack;
                if (backpack != null)
                {
                    if (backpack.OwnsPart(this.selectedPartInfo))
                    {
                        this.ownedCheckButton.SetDynamicText("X");
                    }
                    else
                    {
                        this.ownedCheckButton.SetDynamicText(string.Empty);
                    }
                }
            }
        }

        List<string> categoryList = new List<string>();
        List<string> metaDataList = new List<string>();

        foreach (CategoryMetadata metadata in this.category.relevantMetadata)
        {
            if (metadata.displayOrder < 0)
            {
                continue;
            }

            string metaData = _partInfo.GetMetadataValue(metadata.name);
            if (metaData != null)
            {
                categoryList.Add(metadata.displayName);
                metaDataList.Add(metaData);
            }
        }

        foreach (SceneElementInformation element in infoScene.elements)
        {
            UIElement uiElement = element.element;
            // The owned button was already set above, so the loop skips it.
            if (uiElement == this.ownedCheckButton)
            {
                continue;
            }

            switch (uiElement.name)
            {
                case "PartSelect_VendorLogo":
                    // The logo shows only for a valid manufacturer whose logo is available.
                    if (_partInfo.manufacturer == null || !_partInfo.manufacturer.valid)
                    {
                        uiElement.hidden = true;
                        break;
                    }
                    Texture2D vendorLogo = null;

                    if (_partInfo.manufacturer != null)
                    {
                        vendorLogo = _partInfo.manufacturer.GetLogo();
                    }

                    if (vendorLogo != null)
                    {
                        uiElement.SetDynamicLabel(vendorLogo, true, true);
                        uiElement.hidden = false;
                    }
                    else
                    {
                        uiElement.hidden = true;
                    }
                    break;

                case "PartSelect_ManufacturerLogoFrame":
                    if (this.selectedPartInfo != null && this.selectedPartInfo.manufacturer != null && this.selectedPartInfo.manufacturer.valid)
                    {
                        uiElement.hidden = false;
                    }
                    else
                    {
                        uiElement.hidden = true;
                    }
                    break;

                case "PartSelect_ReticleBackdrop":
                    uiElement.hidden = true;
                    // Both reticle elements start hidden and appear only when the part has a
                    // reticle image.
                    if (_partInfo.reticleImage != null)
                    {
                        uiElement.hidden = false;
                    }
                    break;

                case "PartSelect_Reticle":
                    uiElement.hidden = true;
                    if (_partInfo.reticleImage != null)
                    {
                        UILabel reticleLabel = (UILabel)uiElement;
                        reticleLabel.SetDynamicLabel(_partInfo.reticleImage, true, true);
                        uiElement.hidden = false;
                    }
                    break;
            }

            // Text elements are matched by the segment after the first underscore; anything left
            // unmatched is treated as a numbered Category or Field slot.
            if (uiElement.hasText && uiElement.dynamicText)
            {
                string[] splitName = uiElement.name.Split(new char[] { '_' });
                if (splitName.Length > 1 && splitName[1].Equals("CategoryName"))
                {
                    uiElement.SetDynamicText(this.categoryName);
                }
                else if (splitName.Length > 1 && splitName[1].Equals("PartName"))
                {
                    uiElement.SetDynamicText(_partInfo.displayName);
                }
                else if (splitName.Length > 1 && splitName[1].Equals("Price"))
                {
                    // A price that formats as $0.00 is shown as N/A instead.
                    string priceText = _partInfo.msrp.ToString("$0.00");
                    if (priceText.Equals("$0.00"))
                    {
                        priceText = "N/A";
                    }
                    uiElement.SetDynamicText(priceText);
                }
                else if (splitName.Length > 1 && splitName[1].Equals("Manufacturer"))
                {
                    if (_partInfo.manufacturer != null)
                    {
                        uiElement.SetDynamicText(_partInfo.manufacturer.name);
                    }
                }
                else if (splitName.Length > 1 && splitName[1].Equals("Weight"))
                {
                    float partWeight = _partInfo.weight;
                    string weight = null;
                    // Weight is in ounces; above 16 it is split into whole pounds and remaining
                    // ounces, so 35 becomes 2 lbs 3.00 oz, while exactly 16 stays 16.00 oz.
                    if (partWeight > 16.0f)
                    {
                        weight = ((int)(partWeight / 16.0f)).ToString("0") + " lbs " + (partWeight % 16.0f).ToString("0.00") + " oz";
                    }
                    else
                    {
                        weight = partWeight.ToString("0.00") + " oz";
                    }
                    // populate data here
                    uiElement.SetDynamicText(weight);
                }
                // parse the name to see if its a category or field
                else
                {
                    int size = uiElement.name.Length;
                    // The slot number is the last two characters of the name, counted from 1:
                    // PartSelect_Field03 reads 03, becomes index 2 and shows the third metadata
                    // value, and slots beyond the list get empty text.
                    string value = uiElement.name.Substring(size - 2, 2);
                    int number = -1;
                    if (!int.TryParse(value, out number) || number < 0)
                    {
                        Debug.LogWarning("[PartSelectMode] Unable parse int in element name " + uiElement.name);
                    }
                    else
                    {
                        // switch to an index system
                        number--;

                        if (uiElement.name.StartsWith("PartSelect_Category"))
                        {
                            if (number < categoryList.Count)
                            {
                                uiElement.SetDynamicText(categoryList[number]);
                            }
                            else
                            {
                                uiElement.SetDynamicText(string.Empty);
                            }
                        }
                        else if (uiElement.name.StartsWith("PartSelect_Field"))
                        {
                            if (number < metaDataList.Count)
                            {
                                uiElement.SetDynamicText(metaDataList[number]);
                            }
                            else
                            {
                                uiElement.SetDynamicText(string.Empty);
                            }
                        }
                    }
                }
            }
        }
        infoScene.hidden = false;
    }

    /// <summary>
    /// Each selection starts by destroying every loaded model, hero ones included; a null part
    /// stops after that cleanup. Reselecting a non-scratch original then reuses originalGun, while
    /// any other part gets a fresh copy of originalGun with the original part hidden and the new
    /// model loading asynchronously.
    /// </summary>
    public void SetSelectedPart(PartInformation _partInfo)
    {
        foreach (GunModelPart m in this.downloadedParts.Values)
        {
            m.Destroy();
        }
        this.downloadedParts.Clear();

        // set information
        if (_partInfo == null)
        {
            return;
        }

        SplytUtils.SetSelectedPart(this.transaction, _partInfo);

        this.selectedPartInfo = _partInfo;

        if (_partInfo.isFeaturedPlus)
        {
            UIManager.SelectPartSelectOverlay(true);
        }
        else
        {
            UIManager.SelectPartSelectOverlay(false);
        }

        if (this.imageSelectionScene.SetSelectedButton(this.selectedPartInfo.id))
        {
            this.ShowPartInfoUI(this.selectedPartInfo);
        }
        else
        {
            this.ShowPartInfoUI(null);
        }

        // A part may carry a SelectPrompt metadata value, which is shown as a message when the
        // part is chosen.
        string selectText = _partInfo.GetMetadataValue("SelectPrompt");
        if (selectText != null)
        {
            UIManager.DisplayMessageScene(selectText, "CloseMessageBox", string.Empty);
        }

        // destroy the modified gunmodel.
        if (GunModel.currentGun != null && GunModel.currentGun != this.originalGun)
        {
            // Any earlier copy is discarded, so each selection starts from the untouched original.
            UnityEngine.Object.Destroy(GunModel.currentGun.gameObject);
        }

        // if the part is the same as original part and its not scratch, re-use the original models
        if (_partInfo == this.originalPartInfo && !this.originalPartIsScratch)
        {
            GunModel.currentGun = originalGun;
            GunModel.currentGun.Show(true);
            GunModel.currentGun.CalculateTotalMSRP();
            return;
        }

        // create a copy of the gun and only show the copied parts
        GunModel.currentGun = this.originalGun.CreateCopy();
        // The original stays alive but hidden, so Remove, a No answer or a later selection can
        // return to it.
        this.originalGun.Show(false);

        // if the original part is valid, hide it
        if (this.originalPartInfo != null)
        {
            GunModelPart originalPart = GunModel.currentGun.GetPart(this.originalPartInfo);
            if (originalPart != null)
            {
                originalPart.ShowPart(false);
            }
        }

        // if the part is loaded already, skip loading
        if (this.downloadedParts.ContainsKey(_partInfo.id))
        {
            this.SwapOrAddSelectedPart(this.downloadedParts[_partInfo.id]);
            return;
        }

        GunModelPart modelPart = GunModelPart.CreateInstance(_partInfo.displayName);
        modelPart.SetPartInfo(_partInfo);
        modelPart.ShowPart(false);

        // SwapOrAddSelectedPart runs when loading finishes and attaches a clone to the copied gun;
        // meanwhile the ModelData state makes Update watch the load for failure.
        modelPart.loadFinishedCb += SwapOrAddSelectedPart;
        this.downloadedParts.Add(_partInfo.id, modelPart);

        modelPart.transform.ParentAndResetTransform(SceneUtils.GetGunModelNodeTransform());

        // download the required model if needed - while displaying "DOWNLOADING...."
        downloadingState = DownloadingState.ModelData;
        modelPart.LoadPrefab();
        UIManager.DisplayDownloadingScene(true, true);
    }

    // This is used to apply the actually selected part to the current copy of the gun.
    private void SwapOrAddSelectedPart(GunModelPart _selectedPart)
    {
        // Attaches a clone, so the loaded model in downloadedParts stays owned by this mode and is
        // destroyed with the others later. The clone replaces the original part in place when the
        // copy still has it; otherwise it goes on the parent part, and with neither nothing is
        // attached.
        GunModelPart newSelectedPart = GameObject.Instantiate(_selectedPart);
        newSelectedPart.name = _selectedPart.name;
        newSelectedPart.FinishCopying(_selectedPart);

        // if original part, remove original part, attach to original part's parent, add part as well as attach mounts
        if(this.originalPartInfo != null)
        {
            GunModelPart originalGunPart = GunModel.currentGun.GetPart(this.originalPartInfo);
            if (originalGunPart != null)
            {
                // Swapping keeps the original's place among the gun's parts; conflicts and total
                // price are recalculated after every change.
                GunModel.currentGun.SwapParts(originalGunPart, newSelectedPart);
                GunModel.currentGun.CheckForConflicts();
                GunModel.currentGun.CalculateTotalMSRP();
                return;
            }
        }

        // this should align all the parents/mountpoints etc.
        // otherwise, the parent was null, so just slap it on the parent part
        if (this.parentPartInfo != null)
        {
            GunModelPart parentModelPart = GunModel.currentGun.GetPart(this.parentPartInfo);
            if (!newSelectedPart.AttachToPossibleParentPart(parentModelPart))
            {
                Debug.LogWarning("[GunModel] Failed to attach swap part to original part's parent part");
            }

            GunModel.currentGun.AddGunModelPart(newSelectedPart);
            GunModel.currentGun.CheckForConflicts();
            GunModel.currentGun.CalculateTotalMSRP();
            return;
        }

        Debug.LogError("[PartSelectMode] SwapOrAddSelectedPart - no valid original part or parent part found");
    }

    /// <summary>
    /// Commits the edit: a copy takes the original's name and becomes the only gun, as the original
    /// is destroyed; the choice is recorded on the transaction before the mode is exited.
    /// </summary>
    public void AttachSelectedPartAndExit()
    {
        // If we have copied the GunModel, keep the copy and destroy the original
        if (GunModel.currentGun != this.originalGun)
        {
            GunModel.currentGun.name = this.originalGun.name;
            UnityEngine.Object.Destroy(this.originalGun.gameObject);
        }
        
        SplytUtils.AttachSelectedPart(this.transaction, this.selectedPartInfo);

        GunModel.currentGun.UnghostAllParts();
        GunModel.currentGun.CalculateTotalMSRP();
        ModeManager.ExitCurrentMode(true);
    }

    /// <summary>
    /// Discards the edit: a copy is destroyed and originalGun becomes current again, the discard is
    /// recorded on the transaction, and the mode is exited.
    /// </summary>
    public void AttachOriginalPartAndExit()
    {
        //restore the cached original gun
        if (GunModel.currentGun != this.originalGun)
        {
            UnityEngine.Object.Destroy(GunModel.currentGun.gameObject);
            GunModel.currentGun = this.originalGun;
        }

        SplytUtils.DiscardSelectedPart(this.transaction, selectedPartInfo);

        GunModel.currentGun.UnghostAllParts();
        GunModel.currentGun.CalculateTotalMSRP();
        ModeManager.ExitCurrentMode(true);
    }
}
