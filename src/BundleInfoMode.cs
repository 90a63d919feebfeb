/*
 * Shows an information panel for one selected bundle. Enter and Resume aim the camera at a setting
 * named from the gun type and category, then build three UI scenes: the info panel, a scrolling
 * description and a scrolling part list. Suspend and Exit tear those scenes down again. LoadUI
 * fills the scenes from selectedBundle: a generated label for each part, paired metadata keys and
 * values, fixed fields, and one dealer button per dealer. The first dealer button's default
 * textures and press event are captured during loading and put back on every dealer button in
 * UnloadUI. selectedBundle and categoryName must be set before Enter, and LoadUI must run before
 * UnloadUI because unloading uses partListScene.
 */
using System.Collections.Generic;
using UnityEngine;

public class BundleInfoMode : Mode
{
    /// <summary>
    /// Prefix of the camera setting name; Enter and Resume append "_", SceneManager.GunType, "_"
    /// and categoryName.
    /// </summary>
    private const string BUNDLEINFO_CAMERA_PREPEND = "Cam_BundleInfo";

    /// <summary>
    /// Base of the ARF_FORUMS button link; the bundle's gearLockerID is appended to it.
    /// </summary>
    private const string GearLocker_URL = "http://www.gearsite.example/gear-locker/gearLockerItem.html?i=";

    /// <summary>
    /// These scene names are used by both LoadScene and UnloadScene, so both sides stay in step
    /// only while they are shared.
    /// </summary>
    private const string initialSceneName = "BundlePartInfo_Scene";
    private const string partDescriptionScrollName = "PartInfo_Description_PanelScene";
    private const string partListScrollName = "BundlePartInfo_PartList_PanelScene";
    private UIScene partInfoScene;
    private UIScene partDescriptionScrollScene;
    private UIScene partListScene;
    /// <summary>
    /// Defaults captured from the first dealer button before bundle dealers overwrite it, so
    /// UnloadUI can restore every dealer button to that look and action.
    /// </summary>
    private Texture2D DealerButton_Default_Nrml = null;
    private Texture2D DealerButton_Default_Hover = null;
    private Texture2D DealerButton_Default_Pressed = null;
    private UIEvent DealerButton_Default_Event = null;
    /// <summary>
    /// Dealer buttons collected from the info scene in the scene's element order; LoadUI fills it
    /// and UnloadUI resets and empties it.
    /// </summary>
    private List<UIButton> DealerButtons = new List<UIButton>();

    /// <summary>
    /// Read throughout LoadUI for parts, category, metadata, manufacturer, weight, price and
    /// dealers, so it must be assigned before Enter or Resume.
    /// </summary>
    public BundleInformation selectedBundle;
    /// <summary>
    /// Becomes the last segment of the camera setting name.
    /// </summary>
    public string categoryName;
    /// <summary>
    /// Decides whether the price tally, backpack and select elements are shown in LoadUI.
    /// </summary>
    public bool ShowSelectButton = true;

    public BundleInfoMode()
        : base(ModeType.BundleInfo)
    {
    }

    public override void Enter()
    {
        base.Enter();

        Debug.Log("[BundleInfoMode] Enter()");

        SplytUtils.BundleInfo(transaction, selectedBundle);

        CameraManager.SetTargetFromCameraSettings(BUNDLEINFO_CAMERA_PREPEND + "_" + SceneManager.GunType + "_" + categoryName);
        CameraManager.TransitionToTarget(null, CustomCameraMode.Static, false);

        LoadUI();

        GunModel.currentGun.CalculateTotalMSRP();

        state = ModeState.Active;
        downloadingState = DownloadingState.ModelData;
        // Exit calls SetupTouch with the two arguments swapped.
        InputManager.SetupTouch(1f, 0f);
    }

    public override void Suspend(ModeType _nextModeType)
    {
        Debug.Log("[BundleInfoMode] Suspend()");
        // Only the UI is removed here; Resume rebuilds it, but unlike Enter it does not repeat the
        // SplytUtils call or the MSRP recalculation.
        UnloadUI();

        state = ModeState.Suspended;
    }

    public override void Resume(ModeType _previousModeType)
    {
        Debug.Log("[BundleInfoMode] Resume()");

        CameraManager.SetTargetFromCameraSettings(BUNDLEINFO_CAMERA_PREPEND + "_" + SceneManager.GunType + "_" + categoryName);
        CameraManager.TransitionToTarget(null, CustomCameraMode.Static, false);

        LoadUI();

        state = ModeState.Active;
    }

    public override void Exit()
    {
        base.Exit();

        Debug.Log("[BundleInfoMode] Exit()");
        // State is set to Exitting before the UI is unloaded.
        state = ModeState.Exitting;

        UnloadUI();
        InputManager.SetupTouch(0f, 1f);
    }

    public override bool CanExit()
    {
        Debug.Log("[BundleInfoMode] CanExit()");
        // Leaving is refused while the gun model is still loading, and otherwise allowed only in
        // the Active state.
        if (!GunModel.currentGun.IsLoaded())
        {
            return false;
        }
        return (state == ModeState.Active);
    }

    protected override void LoadUI()
    {
        partInfoScene = UIManager.LoadScene(initialSceneName);
        partDescriptionScrollScene = UIManager.LoadScene(partDescriptionScrollName);
        partListScene = UIManager.LoadScene(partListScrollName);

        // PartName serves as a template: its x, width, style and line height shape every generated
        // part label. Dividing lineHeight by screen height gives a screen fraction, e.g. 20 on an
        // 800-pixel screen is 0.025.
        UIElement partNameElement = partListScene.GetUIElement("PartName");
        float labelHeight = (partNameElement.style.lineHeight / UIManager.screenHeight);
        float currY = 0.0f;
        for (int i = 0; i < selectedBundle.bundleParts.Count; ++i)
        {
            // Each label is named after its part's category name followed by "name", and is
            // anchored at the upper left.
            UIElement parentElement = UIElement.Create(UIElementType.Label, selectedBundle.bundleParts[i].part.category.name + "name", partNameElement.boundingBox.x, currY, partNameElement.boundingBox.width, labelHeight, UIManager.FindAnchor("UpperLeft"));
            parentElement.hasText = parentElement.dynamicText = true;
            parentElement.style = partNameElement.style;
            parentElement.SetDynamicText(selectedBundle.bundleParts[i].part.displayName);
            // Each row advances currY by one and a half label heights; with 0.025, the rows sit at
            // 0, 0.0375 and 0.075.
            currY += labelHeight;

            // Generated labels are temporary, and UnloadUI removes them through
            // ClearTemporaryElements.
            partListScene.AddTemporaryElement(parentElement);
            parentElement.Initialize();

            currY += labelHeight / 2f;
        }

        // Now that we know the size of the view bounding box for the scroll scene, we must calculate it
        ((UIScrollViewScene)partListScene).CalculateViewBoundingBox();

        // Now build a list of our part's metadata
        List<string> metadataKeyList = new List<string>();
        List<string> metadataValueList = new List<string>();
        // Metadata with a negative displayOrder, and metadata with no value on the bundle, are
        // both skipped. Keys and values are added together, so the same index in both lists always
        // refers to one entry.
        foreach (CategoryMetadata meta in selectedBundle.category.relevantMetadata)
        {
            if (meta.displayOrder < 0)
                continue;

            string attribute = selectedBundle.GetMetadataValue(meta.name);
            if (attribute != null)
            {
                metadataKeyList.Add(meta.displayName);
                metadataValueList.Add(attribute);
            }
        }

        foreach (SceneElementInformation sei in partDescriptionScrollScene.elements)
        {
            UIElement element = sei.element;

            // Only the dynamic text element named Description receives the bundle's description,
            // and the cast below expects that element to be a UILabel.
            if (element.hasText && element.dynamicText && element.name.Equals("Description"))
            {
                // Update any text fields with the information we got from our bundle
                element.SetDynamicText(selectedBundle.GetMetadataValue("Description"));

                // Determine the height that we should be. If we're taller than a single line, we will need
                // to resize textfields appropriately
                UILabel uiLabel = (UILabel)element;
                // The label height is recalculated from the new text before the scroll view bounds
                // are measured below.
                uiLabel.RecalculateHeight();
            }
        }

        // Now that we know the size of the view bounding box for the scroll scene, we must calculate it
        ((UIScrollViewScene)partDescriptionScrollScene).CalculateViewBoundingBox();

        for (int i = 0; i < partInfoScene.elements.Count; ++i)
        {
            UIElement element = partInfoScene.elements[i].element;

            // The first dealer button supplies the default textures and first press event, each
            // taken only when none is held yet.
            if (element.name.StartsWith("PartInfo_Dealer01"))
            {
                if (DealerButton_Default_Nrml == null)
                    DealerButton_Default_Nrml = ((UIButton)element).GetDynamicLabel(true, false, false);

                if (DealerButton_Default_Hover == null)
                    DealerButton_Default_Hover = ((UIButton)element).GetDynamicLabel(false, true, false);

                if (DealerButton_Default_Pressed == null)
                    DealerButton_Default_Pressed = ((UIButton)element).GetDynamicLabel(false, false, true);

                if (DealerButton_Default_Event == null)
                    DealerButton_Default_Event = ((UIButton)element).pressEvents[0];

                // Buttons enter the list in scene element order, and dealers are later assigned to
                // them in that order.
                DealerButtons.Add((UIButton)element);
            }
            else if (element.name.StartsWith("PartInfo_Dealer02"))
            {
                DealerButtons.Add((UIButton)element);
            }
            else if (element.name.StartsWith("PartInfo_Dealer03"))
            {
                DealerButtons.Add((UIButton)element);
            }
            else if (element.name.StartsWith("PartInfo_Dealer04"))
            {
                DealerButtons.Add((UIButton)element);
            }
            else if (element.name.StartsWith("PartInfo_Dealer05"))
            {
                DealerButtons.Add((UIButton)element);
            }
            else if (element.name.StartsWith("PartInfo_Dealer06"))
            {
                DealerButtons.Add((UIButton)element);
            }

            // These elements follow ShowSelectButton, and their hidden flag is written every time
            // the UI loads.
            if (element.name.StartsWith("PriceTally") ||
                element.name.StartsWith("PriceTally_TIP") ||
                element.name.StartsWith("BackPack") ||
                element.name.StartsWith("PartInfo_Select"))
            {
                if (ShowSelectButton)
                    element.hidden = false;
                else
                    element.hidden = true;
            }

            // Text is only written to elements that both carry text and allow it to change.
            bool hasText = element.hasText && element.dynamicText;

            switch (element.name)
            {
                case "PartInfo_ReviewNumber":
                    break;
                // The frame is hidden under the same condition as the logo.
                case "PartInfo_ManufacturerLogoFrame":
                    // The frame and the logo are hidden together when there is no manufacturer or
                    // it is not valid.
                    if (selectedBundle.manufacturer == null || !selectedBundle.manufacturer.valid)
                    {
                        element.hidden = true;
                    }
                    break;
                case "BundlePartInfo_ManufacturerLogo":
                    if (selectedBundle.manufacturer == null || !selectedBundle.manufacturer.valid)
                    {
                        element.hidden = true;
                    }
                    else
                    {
                        // Get the vendor logo
                        Texture2D vendorLogo = null;
                        if (selectedBundle.manufacturer != null)
                        {
                            vendorLogo = selectedBundle.manufacturer.GetLogo();
                        }

                        // A valid manufacturer without a logo texture still hides the logo
                        // element.
                        if (vendorLogo != null)
                        {
                            element.SetDynamicLabel(vendorLogo);
                            element.hidden = false;
                        }
                        else
                        {
                            element.hidden = true;
                        }
                        break;
                    }
                    break;
                case "PartInfo_Category01":
                    if (hasText)
                    {
                        element.SetDynamicText(selectedBundle.category.name);
                    }
                    break;
                case "PartInfo_Field01":
                    if (hasText)
                    {
                        element.SetDynamicText(selectedBundle.displayName);
                    }
                    break;
                case "PartInfo_Category02":
                    if (hasText)
                    {
                        element.SetDynamicText("MSRP");
                    }
                    break;
                case "PartInfo_Field02":
                    if (hasText)
                    {
                        // Formats the price with two decimals, e.g. 12.5 becomes "$12.50".
                        element.SetDynamicText(selectedBundle.msrp.ToString("$0.00"));
                    }
                    break;
                case "PartInfo_Category03":
                    if (hasText)
                    {
                        element.SetDynamicText("Manufacturer");
                    }
                    break;
                case "PartInfo_Field03":
                    if (hasText && selectedBundle.manufacturer != null)
                    {
                        element.SetDynamicText(selectedBundle.manufacturer.name);
                    }
                    break;
                case "PartInfo_Category04":
                    if (hasText)
                    {
                        element.SetDynamicText("Weight");
                    }
                    break;
                case "PartInfo_Field04":
                    if (hasText)
                    {
                        float calculatedWeight = 0.0f;
                        // calculate the total weight of all parts
                        foreach(BundlePart p in selectedBundle.bundleParts)
                        {
                            // Parts with no PartInformation add nothing to the total.
                            PartInformation pi = PartInformation.GetPartInformation(p.id);
                            if (pi != null)
                            {
                                calculatedWeight += pi.weight;
                            }
                        }

                        string displayWeight = null;

                        // Weight is summed in ounces and shown in pounds and ounces only above 16.
                        // For example, 37.5 gives Floor(2.34) = 2 and 37.5 % 16 = 5.5, so "2 lbs
                        // 5.50 oz", while exactly 16 stays "16.00 oz".
                        if (calculatedWeight > 16.0f)
                        {
                            displayWeight = Mathf.Floor(calculatedWeight / 16.0f).ToString("0") + " lbs " + (calculatedWeight % 16.0f).ToString("0.00") + " oz";
                        }
                        else
                        {
                            displayWeight = calculatedWeight.ToString("0.00") + " oz";                            
                        }

                        element.SetDynamicText(displayWeight);
                    }
                    break;
                case "ARF_FORUMS":
                    element.hidden = false;
                    UIButton button = (UIButton)element;
                    // The existing press events are replaced so the button opens only the current
                    // bundle's link.
                    button.pressEvents.Clear();
                    button.pressEvents.Add(new UIEvent("LaunchURL", GearLocker_URL + selectedBundle.gearLockerID.ToString()));
                    break;
                case "PartInfo_ReticleBackdrop":
                    element.hidden = true;
                    break;
                case "PartInfo_Reticle":
                    element.hidden = true;
                    break;

                // MISC CASE
                default:
                    // Metadata slots are read from the last two characters of the name, and slot
                    // 05 maps to list index 0. For example, PartInfo_Field07 gives index 2, the
                    // third value; a slot past the end of the list gets empty text.
                    if (hasText && element.name.StartsWith("PartInfo_"))
                    {
                        int length = element.name.Length;
                        string slotText = element.name.Substring(length - 2, 2);

                        int index = -1;
                        // A name whose last two characters are not a number only logs a warning
                        // and leaves the element unchanged.
                        if (int.TryParse(slotText, out index) == true && index >= 0)
                        {
                            index -= 5;
                            if (element.name.StartsWith("PartInfo_Category"))
                            {
                                if (index < metadataKeyList.Count)
                                {
                                    element.SetDynamicText(metadataKeyList[index]);
                                }
                                else
                                {
                                    element.SetDynamicText(string.Empty);
                                }
                            }
                            else if (element.name.StartsWith("PartInfo_Field"))
                            {
                                if (index < metadataValueList.Count)
                                {
                                    element.SetDynamicText(metadataValueList[index]);
                                }
                                else
                                {
                                    element.SetDynamicText(string.Empty);
                                }
                            }
                        }
                        else
                        {
                            Debug.LogWarning("[PartInfoMode] Unable to parse int in element name " + element.name);
                        }
                    }
                    break;
            }
        }

        // Dealers fill the buttons in order, and the loop stops once every button is used, so any
        // further dealers get no button.
        if (selectedBundle.dealers != null)
        {
            int count = 0;
            foreach (KeyValuePair<Dealer, string> kvp in selectedBundle.dealers)
            {
                DealerButtons[count].SetDynamicLabel(kvp.Key.GetLogo());
                DealerButtons[count].hidden = false;

                DealerButtons[count].pressEvents.Clear();
                string buttonEventData = string.Empty;
                // The event data is comma-separated: display name, category, manufacturer name or
                // empty, MSRP, link and dealer name. The link is dealerPreURL followed by the
                // dealer's value when dealerPreURL is set, and the value alone otherwise.
                if (!string.IsNullOrEmpty(kvp.Key.dealerPreURL))
                    buttonEventData = selectedBundle.displayName + "," + selectedBundle.category.name + "," + (selectedBundle.manufacturer != null ? selectedBundle.manufacturer.name : string.Empty) + "," + selectedBundle.msrp.ToString() + "," + kvp.Key.dealerPreURL + kvp.Value + "," + kvp.Key.name;
                else
                    buttonEventData = selectedBundle.displayName + "," + selectedBundle.category.name + "," + (selectedBundle.manufacturer != null ? selectedBundle.manufacturer.name : string.Empty) + "," + selectedBundle.msrp.ToString() + "," + kvp.Value + "," + kvp.Key.name;

                DealerButtons[count].pressEvents.Add(new UIEvent("LaunchDealerLink", buttonEventData));
                ++count;

                if (count >= DealerButtons.Count)
                    break;
            }
        }
    }

    protected override void UnloadUI()
    {
        // The info scene is unloaded before its dealer buttons are restored below; the button
        // objects are still held in DealerButtons.
        UIManager.UnloadScene(initialSceneName);
        UIManager.UnloadScene(partDescriptionScrollName);

        // Generated part labels are cleared before the part list scene itself is unloaded.
        partListScene.ClearTemporaryElements();
        UIManager.UnloadScene(partListScrollName);

        // Each dealer button gets its captured default textures and default press event back and
        // is hidden again.
        foreach (UIButton button in DealerButtons)
        {
            button.SetDynamicLabel(DealerButton_Default_Nrml);
            button.SetDynamicLabel(DealerButton_Default_Hover, false, true, false);
            button.SetDynamicLabel(DealerButton_Default_Pressed, false, false, true);
            button.hidden = true;
            button.pressEvents.Clear();
            button.pressEvents.Add(DealerButton_Default_Event);
        }
        // Emptying the list keeps the next LoadUI from adding the same buttons twice.
        DealerButtons.Clear();

        DealerButton_Default_Hover = null;
        DealerButton_Default_Hover = null;
        DealerButton_Default_Pressed = null;
        DealerButton_Default_Event = null;
    }

    /// <summary>
    /// Only LoadPartURL is handled; it reports true even when there is no manufacturer URL to open,
    /// and every other event returns false.
    /// </summary>
    public override bool ProcessEvent(string _event, string _value, string _value2)
    {
        Debug.Log("[BundleInfoMode] ProcessEvent( " + _event + " Data:" + _value + " )");

        switch (_event)
        {
            case "LoadPartURL":
                {
                    string url = null;
                    if (selectedBundle.manufacturer != null)
                    {
                        url = selectedBundle.manufacturer.url;
                    }

                    if (url != null)
                    {
                        WebUtils.OpenUrl(url, "VendorLogo");
                    }
                    return true;
                }
        }

        return false;
    }
}
