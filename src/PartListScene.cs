/*
 * Builds a scrolling table of rows by copying template elements. Initialize picks each template by
 * the second '_' token of its element name. AddCurrentGunParts or AddOwnedParts then clears the
 * table and, row by row, copies templates through DuplicateElement: each copy is shifted down by
 * the row index times the odd-row background height, and its buttons are tagged with the row's id
 * as event value. selectionMapping links that id to the row's part, bundle or model part and to
 * its copied controls, so ProcessEvent, ToggleButton and the query methods work from the marks and
 * text in those controls. Display draws only the copies, inside a scroll view whose content size
 * is viewBoundingBox.
 */
using System.Collections.Generic;
using UnityEngine;

public class PartListScene : UIScrollViewScene
{
    /// <summary>
    /// These names serve both as the press events put on copied buttons and as the cases in
    /// ProcessEvent; the event value is always the row id.
    /// </summary>
    public const string PART_BUTTON_EVENT = "InfoMode";
    public const string BUNDLE_BUTTON_EVENT = "BundleInfoMode";
    public const string TOGGLE_OWNED_EVENT = "ToggleOwned";
    public const string TOGGLE_REMOVE_EVENT = "ToggleRemove";
    public const string BUY_BUTTON_EVENT = "Buy";

    // references, do not need to be copied
    private UIButton partButton;
    /// <summary>
    /// Like partButton, each of these is a template found by Initialize. Rows get copies of it, and
    /// Display never draws the template itself because it draws only temporary elements.
    /// </summary>
    private UIButton ownedButton;
    private UIButton removeButton;
    private UILabel msrpLabel;
    private UITextField priceTextField;
    private UIButton buyButton;

    // row backgrounds
    private UILabel backgroundOddRowLabel;
    /// <summary>
    /// The even-row and bundle backgrounds are optional, and GetBackgroundLabel falls back when
    /// they are missing. The odd-row label is required, since it also supplies the row height.
    /// </summary>
    private UILabel backgroundEvenRowLabel;
    private UILabel backgroundBundleOddRowLabel;
    private UILabel backgroundBundleEvenRowLabel;

    // keep track of changes
    public bool changesNotApplied = false;

    // keep a dict to quickly lookup parts
    private Dictionary<string, PartSelectionData> selectionMapping = new Dictionary<string, PartSelectionData>();
    
    public override void OnStart()
    {
        type = UISceneType.PartList;
    }

    public override void Initialize()
    {
        Debug.Log("[PartListScene] Initialize swatch select scene");

        base.Initialize();

        foreach (SceneElementInformation data in elements)
        {
            // A name such as "PartList_Paid" yields "Paid", which makes that element the price
            // field template. Names without a '_' are skipped. A cast throws if an element's type
            // does not match its role.
            string[] nameTokens = data.element.name.Split(new char[] { '_' });
            if (nameTokens.Length < 2) continue;
            string function = nameTokens[1];

            switch (function)
            {
                case "Part":
                {
                    partButton = (UIButton)data.element;
                    break;
                }
                case "Owned":
                {
                    ownedButton = (UIButton)data.element;
                    break;
                }
                case "Remove":
                {
                    removeButton = (UIButton)data.element;
                    break;
                }
                case "MSRP":
                {
                    msrpLabel = (UILabel)data.element;
                    break;
                }
                case "Paid":
                {
                    priceTextField = (UITextField)data.element;
                    break;
                }
                case "Buy":
                {
                    buyButton = (UIButton)data.element;
                    break;
                }
                case "OddRowBackground":
                {
                    backgroundOddRowLabel = (UILabel)data.element;
                    break;
                }
                case "EvenRowBackground":
                {
                    backgroundEvenRowLabel = (UILabel)data.element;
                    break;
                }
                case "BundleOddRowBackground":
                {
                    backgroundBundleOddRowLabel = (UILabel)data.element;
                    break;
                }
                case "BundleEvenRowBackground":
                {
                    backgroundBundleEvenRowLabel = (UILabel)data.element;
                    break;
                }
                default:
                    break;
            }
        }

        // reset scroll position
        scrollPosition = InputManager.ResetScrollPosition(scrollPosition);

        // Removes rows left from an earlier build, so the table stays empty until one of the Add
        // methods runs.
        ClearTemporaryElements();
    }

    public override void CalculateBoundingBox()
    {
        base.CalculateBoundingBox();
    }

    public override void CalculateViewBoundingBox()
    {
        // The content size is the furthest right and bottom edge of the copied elements. For
        // example, a copy at x 10 and width 100 plus another at x 50 and width 40 give a maxX of
        // 110.
        float maxX = 0f;
        float maxY = 0f;
        foreach (UIElement element in temporaryElements)
        {
            if (element == null) continue;
            // Row backgrounds are renamed "Background_<id>" when copied. Skipping them lets only
            // the row's controls decide the content size.
            if (element.type == UIElementType.Label && element.name.StartsWith("Background"))
                continue;

            UnityEngine.Rect elementDisplayBoundingBox = element.displayBoundingBox;
            float testX = elementDisplayBoundingBox.x + elementDisplayBoundingBox.width;
            if (testX > maxX)
            {
                maxX = testX;
            }
            float testY = elementDisplayBoundingBox.y + elementDisplayBoundingBox.height;
            if (testY > maxY)
            {
                maxY = testY;
            }
        }

        viewBoundingBox = new UnityEngine.Rect(0f, 0f, maxX, maxY);
    }

    public override void Unload()
    {
        base.Unload();

        Clear();
    }

    public override void Display(bool _allowInput)
    {
        if (hidden)
        {
            return;
        }

        // Applies the scene's GUI matrix before the scroll view is drawn.
        GUI.matrix = matrix;

        // Touch drags move the scroll position before BeginScrollView uses it.
        scrollPosition = InputManager.TouchDeviceScroll(scrollPosition);

        if (_allowInput)
        {
            scrollPosition = GUI.BeginScrollView(displayBoundingBox, scrollPosition, viewBoundingBox);
        }
        else
        {
            // Without input the returned position is discarded, so dragging the scroll bar cannot
            // move the view.
            GUI.BeginScrollView(displayBoundingBox, scrollPosition, viewBoundingBox);
        }

        foreach (UIElement element in temporaryElements)
        {
            if (element.hidden) continue;
            element.Display(false, _allowInput);
        }

        GUI.EndScrollView();
    }

    public void Clear()
    {
        // Any temporary text field that holds keyboard focus is released before the list is
        // emptied, so focus is not left on a control that is no longer drawn.
        string focusedName = GUI.GetNameOfFocusedControl();

        foreach (UIElement element in temporaryElements)
        {
            if (element.type != UIElementType.TextField)
            {
                continue;
            }

            if (element.name.Equals(focusedName))
            {
                UIManager.DropFocus(element.name);
            }
        }
        temporaryElements.Clear();

        // The view size is reset, so the scroll area has no extent until rows are rebuilt.
        viewBoundingBox = default(UnityEngine.Rect);
    }

    public override bool ProcessEvent(string _event, string _value, string _value2)
    {
        Debug.Log("[PartListScene] ProcessEvent( " + _event + " Data:" + _value + " )");

        switch (_event)
        {
            case BUY_BUTTON_EVENT:
                // _value is the row id. A part row takes precedence; a bundle header row has no
                // part info and falls to the bundle branch.
                PartInformation selectedPartInfo = selectionMapping[_value].partInfo;
                BundleInformation selectedBundleinfo = selectionMapping[_value].bundleInfo;
                if (selectedPartInfo != null)
                {
                    UIManager.DisplayBuyScene(
                        ref selectedPartInfo.dealers,
                        selectedPartInfo.displayName,
                        selectedPartInfo.manufacturer.name,
                        selectedPartInfo.category.name,
                        selectedPartInfo.msrp.ToString(),
                        selectedPartInfo.isHeroPart
                        );
                }
                else if (selectedBundleinfo != null)
                {
                    UIManager.DisplayBuyScene(
                        ref selectedBundleinfo.dealers,
                        selectedBundleinfo.displayName,
                        selectedBundleinfo.manufacturer.name,
                        selectedBundleinfo.category.name,
                        selectedBundleinfo.msrp.ToString(),
                        selectedBundleinfo.isHeroBundle
                        );
                }

                return true;
            case TOGGLE_OWNED_EVENT:
                {
                    // A row without an owned button, such as a bundle header, reaches ToggleButton
                    // with null, and ToggleButton returns without changing anything.
                    if (selectionMapping.ContainsKey(_value))
                    {
                        ToggleButton(selectionMapping[_value].ownedButton);
                    }
                    return true;
                }
            case TOGGLE_REMOVE_EVENT:
                {
                    if (selectionMapping.ContainsKey(_value))
                    {
                        ToggleButton(selectionMapping[_value].removeButton);
                    }
                    return true;
                }
            case PART_BUTTON_EVENT:
                // switch to mode "PartInfoMode" with data !_value
                {
                    // Unknown ids are consumed silently. Only single-part and bundle-member rows
                    // carry part info, so only they open the part info mode.
                    if (!selectionMapping.ContainsKey(_value))
                    {
                        return true;
                    }

                    PartInformation partInfo = selectionMapping[_value].partInfo;
                    if (partInfo != null)
                    {
                        PartInfoMode mode = (PartInfoMode)ModeManager.CreateMode(ModeType.PartInfo);
                        mode.partInfo = partInfo;
                        ModeManager.EnterMode(mode);
                    }
                    return true;
                }
            case BUNDLE_BUTTON_EVENT:
                {
                    if (!selectionMapping.ContainsKey(_value))
                    {
                        return true;
                    }

                    BundleInformation bundleInfo = selectionMapping[_value].bundleInfo;
                    if (bundleInfo != null)
                    {
                        // The bundle's category name is passed along with the bundle itself.
                        BundleInfoMode mode = (BundleInfoMode)ModeManager.CreateMode(ModeType.BundleInfo);
                        mode.selectedBundle = bundleInfo;
                        mode.categoryName = bundleInfo.category.name;
                        ModeManager.EnterMode(mode);
                    }
                    return true;
                }
        }

        return base.ProcessEvent(_event, _value, _value2);
    }

    public void AddCurrentGunParts()
    {
        // The odd-row label is needed because its height sets the row spacing.
        if (GunModel.currentGun == null || backgroundOddRowLabel == null) return;

        Clear();
        selectionMapping.Clear();
        changesNotApplied = false;

        // Row n sits n times this height below the templates. With a height of 30, the third row
        // (counter 2) is shifted by 60.
        float rowHeight = backgroundOddRowLabel.boundingBox.height;
        int rowCounter = 0;
        float rowOffset = rowCounter * rowHeight;

        // ToArray gives a separate array, so entries can be nulled below without touching the
        // gun's own part list.
        GunModelPart[] gunParts = GunModel.currentGun.parts.ToArray();
        for (int i = 0; i < gunParts.Length; i++)
        {
            if (gunParts[i] == null || gunParts[i].isScratchPart || gunParts[i].BeingDestroyed)
                continue;

            PartInformation partInfo = gunParts[i].partInfo;
            if (partInfo == null) continue;

            string partId = gunParts[i].uniqueIndex.ToString();

            BundleInformation bundleInfo = gunParts[i].partOfBundle;
            if (bundleInfo != null)
            {
                // The "Bundle_" prefix keeps bundle header ids apart from the numeric part ids
                // used by every other row.
                string bundleId = "Bundle_" + bundleInfo.id.ToString();

                PartSelectionData bundleSelectionData = new PartSelectionData();
                bundleSelectionData.bundleInfo = bundleInfo;
                selectionMapping.Add(bundleId, bundleSelectionData);

                string priceString = string.Empty;
                float priceValue = GunModel.currentGun.GetUserBundlePrice(bundleInfo);
                // A zero user price leaves the field blank; any other value shows as, for example,
                // "$12.50".
                if (priceValue != 0f)
                    priceString = priceValue.ToString("$0.00");

                UIElement tempBackgroundBundle = DuplicateElement(
                    GetBackgroundLabel(rowCounter, true),
                    rowOffset,
                    partId
                    );

                // Renaming the copy lets CalculateViewBoundingBox recognise it as a background.
                tempBackgroundBundle.name = "Background_" + bundleId;

                DuplicateElement(
                    partButton,
                    rowOffset,
                    bundleId,
                    bundleInfo.displayName,
                    BUNDLE_BUTTON_EVENT
                    );

                DuplicateElement(
                    msrpLabel,
                    rowOffset,
                    bundleId,
                    bundleInfo.msrp.ToString("$0.00")
                    );

                // the used User selects to track GunParts separately, need the unique Id to reference this textField
                bundleSelectionData.priceTextField = (UITextField)DuplicateElement(
                    priceTextField,
                    rowOffset,
                    bundleId,
                    priceString
                    );
                // The bundle header carries the only price field for the bundle, and member rows
                // get none. GetCurrentGunTotalPrice therefore counts a bundle once, and the header
                // has no owned button.
                bundleSelectionData.priceTextField.useDefaultFocus = false;

                bundleSelectionData.removeButton = (UIButton)DuplicateElement(
                    removeButton,
                    rowOffset,
                    bundleId,
                    null,
                    TOGGLE_REMOVE_EVENT
                    );

                bundleSelectionData.buyButton = (UIButton)DuplicateElement(
                    buyButton,
                    rowOffset,
                    bundleId,
                    "BUY",
                    BUY_BUTTON_EVENT
                    );

                // move to the next row
                rowCounter++;
                // The header takes one row, and its members follow directly below it.
                rowOffset = rowCounter * rowHeight;

                // make a row for each part of the bundle
                for (int j = i; j < gunParts.Length; j++)
                {
                    // Starting at j = i includes the part that introduced the bundle. Members are
                    // listed in the order they appear in the part array.
                    if (gunParts[j] == null || gunParts[j].isScratchPart || gunParts[j].partOfBundle != bundleInfo) continue;
                    partInfo = gunParts[j].partInfo;
                    if (partInfo == null) continue;

                    partId = gunParts[j].uniqueIndex.ToString();

                    bundleSelectionData = new PartSelectionData();
                    bundleSelectionData.modelPart = gunParts[j];
                    bundleSelectionData.partInfo = partInfo;
                    // Each member entry is nulled once its row is built, so the outer loop skips
                    // it. Otherwise that entry would add the "Bundle_" header again, and Add
                    // throws on the repeated key.
                    selectionMapping.Add(partId, bundleSelectionData);

                    string ownershipMarker = string.Empty;
                    if (UserInformation.backpack.OwnsPart(partInfo))
                        ownershipMarker = "X";

                    tempBackgroundBundle = DuplicateElement(
                        GetBackgroundLabel(rowCounter, true),
                        rowOffset,
                        partId
                        );

                    tempBackgroundBundle.name = "Background_" + partId;

                    DuplicateElement(
                        partButton,
                        rowOffset,
                        partId,
                        partInfo.displayName,
                        PART_BUTTON_EVENT
                        );

                    // Members show "-" for MSRP because the price lives on the header row.
                    DuplicateElement(
                        msrpLabel,
                        rowOffset,
                        partId,
                        "-"
                        );

                    // track owned status
                    bundleSelectionData.ownedButton = (UIButton)DuplicateElement(
                        ownedButton,
                        rowOffset,
                        partId,
                        ownershipMarker,
                        TOGGLE_OWNED_EVENT
                        );

                    // A member row has owned, remove and buy buttons but no price field.
                    bundleSelectionData.removeButton = (UIButton)DuplicateElement(
                        removeButton,
                        rowOffset,
                        partId,
                        null,
                        TOGGLE_REMOVE_EVENT
                        );

                    bundleSelectionData.buyButton = (UIButton)DuplicateElement(
                        buyButton,
                        rowOffset,
                        partId,
                        "BUY",
                        BUY_BUTTON_EVENT
                        );

                    // remove this model part from the parts list to avoid duplicates
                    gunParts[j] = null;

                    // move to the next row
                    rowCounter++;
                    rowOffset = rowCounter * rowHeight;
                }
            }
            else
            {
                PartSelectionData singleSelectionData = new PartSelectionData();
                singleSelectionData.modelPart = gunParts[i];
                singleSelectionData.partInfo = partInfo;
                // Dictionary.Add throws if two parts share a uniqueIndex.
                selectionMapping.Add(partId, singleSelectionData);

                string ownershipMarker = string.Empty;
                if (UserInformation.backpack.OwnsPart(partInfo))
                    ownershipMarker = "X";

                string priceString = string.Empty;
                if (gunParts[i].userPrice != 0f)
                    priceString = gunParts[i].userPrice.ToString("$0.00");

                UIElement tempBackground = DuplicateElement(
                    GetBackgroundLabel(rowCounter),
                    rowOffset,
                    partId
                    );

                tempBackground.name = "Background_" + partId;

                DuplicateElement(
                    partButton,
                    rowOffset,
                    partId,
                    partInfo.displayName,
                    PART_BUTTON_EVENT
                    );

                string msrpString = partInfo.msrp.ToString("$0.00");
                // A part with an MSRP of zero shows "N/A" instead of "$0.00".
                if (msrpString.Equals("$0.00"))
                {
                    msrpString = "N/A";
                }

                DuplicateElement(
                    msrpLabel,
                    rowOffset,
                    partId,
                    msrpString
                    );

                // the used User selects to track GunParts separately, need the unique Id to reference this textField
                singleSelectionData.priceTextField = (UITextField)DuplicateElement(
                    priceTextField,
                    rowOffset,
                    partId,
                    priceString
                    );
                singleSelectionData.priceTextField.useDefaultFocus = false;

                // track owned status
                singleSelectionData.ownedButton = (UIButton)DuplicateElement(
                    ownedButton,
                    rowOffset,
                    partId,
                    ownershipMarker,
                    TOGGLE_OWNED_EVENT
                    );

                singleSelectionData.removeButton = (UIButton)DuplicateElement(
                    removeButton,
                    rowOffset,
                    partId,
                    null,
                    TOGGLE_REMOVE_EVENT
                    );

                singleSelectionData.buyButton = (UIButton)DuplicateElement(
                    buyButton,
                    rowOffset,
                    partId,
                    "BUY",
                    BUY_BUTTON_EVENT
                    );

                // move to the next row
                rowCounter++;
                rowOffset = rowCounter * rowHeight;
            }
        }

        // The bounds are recomputed once, after every row has been added.
        CalculateBoundingBox();
    }

    public void AddOwnedParts(List<PartInformation> _ownedParts)
    {
        if (_ownedParts == null || backgroundOddRowLabel == null) return;

        Clear();
        selectionMapping.Clear();
        changesNotApplied = false;

        float rowHeight = backgroundOddRowLabel.boundingBox.height;
        int rowCounter = 0;
        foreach (PartInformation partInfo in _ownedParts)
        {
            if (partInfo == null) continue;

            // Rows here are keyed by part id, so a part listed twice makes Add throw.
            string partId = partInfo.id.ToString();
            PartSelectionData ownedSelectionData = new PartSelectionData();
            ownedSelectionData.partInfo = partInfo;
            selectionMapping.Add(partId, ownedSelectionData);

            // increment the row marker
            float rowOffset = rowCounter * rowHeight;

            // create a row background
            UIElement tempBackground = DuplicateElement(
                GetBackgroundLabel(rowCounter),
                rowOffset,
                partId
                );

            // The table for owned parts uses only plain backgrounds and has no bundle rows.
            tempBackground.name = "Background_" + partId;

            // display namebutton for this part
            DuplicateElement(
                partButton,
                rowOffset,
                partId,
                partInfo.displayName,
                PART_BUTTON_EVENT
                );

            // Each row starts marked "X". These rows have no price, remove or buy controls, so
            // this table's total price is 0 and its removal list is empty.
            ownedSelectionData.ownedButton = (UIButton)DuplicateElement(
                ownedButton,
                rowOffset,
                partId,
                "X",
                TOGGLE_OWNED_EVENT
                );

            rowCounter++;
        }

        CalculateBoundingBox();
    }

    private UILabel GetBackgroundLabel(int _rowNumber, bool _bundle = false)
    {
        UILabel result = backgroundOddRowLabel;
        // Row 0 gets the odd-row label and row 1 the even-row label. The result is never null
        // while backgroundOddRowLabel is set, which the Add methods check first.
        bool isOddRow = (_rowNumber % 2) == 1;
        // Bundle colouring is used only when both bundle labels exist; otherwise bundle rows fall
        // back to the plain alternation.
        if (_bundle && backgroundBundleOddRowLabel != null && backgroundBundleEvenRowLabel != null)
        {
            result = backgroundBundleOddRowLabel;
            if (isOddRow) result = backgroundBundleEvenRowLabel;
        }
        else
        {
            if (isOddRow && backgroundEvenRowLabel != null) result = backgroundEvenRowLabel;
        }

        return result;
    }

    private UIElement DuplicateElement(UIElement _element, float _rowOffset, string _partIdString, string _dynamicText = null, string _pressEvent = null)
    {
        // A missing template yields null, which callers cast and store as a missing control.
        if (_element == null) return null;

        // create a temporary display element
        UIElement tempElement = UIElement.Create(_element.type, _element.name + "_" + _partIdString);
        tempElement.CopyInformation(_element);
        // Only the vertical position changes; everything else comes from CopyInformation.
        tempElement.boundingBox.y += _rowOffset;
        if (_dynamicText != null)
            tempElement.SetDynamicText(_dynamicText);

        AddTemporaryElement(tempElement);

        if (_pressEvent != null && tempElement.type == UIElementType.Button)
        {
            UIButton tempButton = (UIButton)tempElement;
            // The row id becomes the event value, which ProcessEvent looks up in selectionMapping.
            tempButton.pressEvents.Add(new UIEvent(_pressEvent, _partIdString));
        }

        return tempElement;
    }

    public void ToggleButton(UIButton _button)
    {
        if (_button == null) return;

        Debug.Log("[PartListScene] ToggleButton: " + _button.name);

        string newText = "X";
        // The mark flips between "X" and empty; any other text becomes "X".
        if (_button.text.Equals("X")) newText = string.Empty;

        _button.SetDynamicText(newText);

        // The flag stays set until AddCurrentGunParts or AddOwnedParts rebuilds the table.
        changesNotApplied = true;
    }

    // interprets the _textFieldName and updates GunModel.currentGun
    public void UpdateCurrentGunModelTextField(string _textFieldName)
    {
        // The field is found by its copied name; the loop does not stop at the first match.
        foreach (PartSelectionData selectionData in selectionMapping.Values)
        {
            if (selectionData == null || selectionData.priceTextField == null) continue;

            if (!selectionData.priceTextField.name.Equals(_textFieldName))
                continue;

            string newValue = selectionData.priceTextField.text;
            float pricePaid = 0f;
            string dynamicText = string.Empty;

            // A leading '$' is trimmed, so "$12.5" parses to 12.5 and is shown again as "$12.50".
            // On a failed parse TryParse leaves pricePaid at 0.
            if (float.TryParse(newValue.TrimStart('$'), out pricePaid))
            {
                dynamicText = pricePaid.ToString("$0.00");
            }
            // A field left empty, or that does not parse, is blanked and its price reset to 0, so
            // the total counts the MSRP again.
            if (selectionData.modelPart != null)
            {
                // Member and single-part rows store the price on their model part, while bundle
                // headers store it on the gun through SetUserBundlePrice.
                selectionData.modelPart.userPrice = pricePaid;
            }
            else if (selectionData.bundleInfo != null)
            {
                GunModel.currentGun.SetUserBundlePrice(selectionData.bundleInfo, pricePaid);
            }

            selectionData.priceTextField.SetDynamicText(dynamicText);
        }
    }

    public float GetCurrentGunTotalPrice()
    {
        float total = 0f;

        foreach (PartSelectionData selectionData in selectionMapping.Values)
        {
            // Only rows with a price field count, namely single parts and bundle headers, so
            // bundle members are not added twice.
            if (selectionData == null || selectionData.priceTextField == null) continue;

            float price = 0f;
            if (selectionData.modelPart != null)
            {
                price = selectionData.modelPart.userPrice;
                // A zero user price falls back to MSRP. A part at 0 with an MSRP of 40 plus a
                // bundle priced at 100 gives a total of 140.
                if (price == 0f)
                    price = selectionData.partInfo.msrp;
            }
            else if (selectionData.bundleInfo != null)
            {
                price = GunModel.currentGun.GetUserBundlePrice(selectionData.bundleInfo);
                if (price == 0)
                    price = selectionData.bundleInfo.msrp;
            }

            total += price;
        }

        return total;
    }

    public PartInformation GetAssociatedPartInformation(string _partInfoId)
    {
        if (!selectionMapping.ContainsKey(_partInfoId))
        {
            return null;
        }
        // Bundle header rows hold no part info and return null as well.
        return selectionMapping[_partInfoId].partInfo;
    }

    public List<PartInformation> GetOwnedPartsList(bool _toRemove)
    {
        List<PartInformation> result = new List<PartInformation>();

        foreach (PartSelectionData selectionData in selectionMapping.Values)
        {
            if (selectionData == null || selectionData.partInfo == null || selectionData.ownedButton == null) continue;

            bool isOwned = selectionData.ownedButton.text.Equals("X");
            // With _toRemove true this returns parts whose "X" was cleared; with false it returns
            // those still marked. Rows without an owned button never appear.
            if ((_toRemove && !isOwned) || (!_toRemove && isOwned))
            {
                result.Add(selectionData.partInfo);
            }
        }

        return result;
    }

    public List<GunModelPart> GetPartsToRemove()
    {
        List<GunModelPart> result = new List<GunModelPart>();

        foreach (PartSelectionData selectionData in selectionMapping.Values)
        {
            if (selectionData == null || selectionData.removeButton == null || !selectionData.removeButton.text.Equals("X"))
                continue;

            // check if this button is a bundle row
            BundleInformation bundle = selectionData.bundleInfo;
            // A marked bundle header removes every member row of that bundle in the table, whether
            // or not the member is marked itself.
            if (bundle != null)
            {
                foreach (PartSelectionData rowSelectionData in selectionMapping.Values)
                {
                    GunModelPart tempPart = rowSelectionData.modelPart;

                    if (tempPart == null || tempPart.partOfBundle != bundle)
                        continue;

                    // The Contains check keeps a part listed once when both its header and its own
                    // row are marked.
                    if (!result.Contains(tempPart))
                        result.Add(tempPart);
                }
            }
            else
            {
                GunModelPart part = selectionData.modelPart;
                if (part != null && !result.Contains(selectionData.modelPart))
                    result.Add(selectionData.modelPart);
            }
        }

        return result;
    }

    // little class to keep track of the touch buttons to lookup via a single Id
    private class PartSelectionData
    {
        /// <summary>
        /// There is one instance per row, and the fields set depend on the row kind. A single part
        /// sets all but bundleInfo; a bundle header sets bundleInfo, price, remove and buy; a
        /// bundle member sets the model part, part info, owned, remove and buy; an owned-list row
        /// sets only partInfo and ownedButton.
        /// </summary>
        public GunModelPart modelPart;
        public PartInformation partInfo;
        public BundleInformation bundleInfo;

        public UIButton ownedButton;
        public UIButton removeButton;
        public UIButton buyButton;
        public UITextField priceTextField;
    }
}
