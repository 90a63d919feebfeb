/*
 * Shows a horizontally scrolling strip of selectable images, such as parts, bundles, guns, vendors
 * and paint swatches, each with a tap-to-select button and optional status icons. Each public Add
 * method turns its source records into ImageSelectionData entries and passes them to
 * AddSelectionData. AddSelectionData rebuilds the labels, icons and buttons from template elements
 * that Initialize cached, so Initialize must run first. Display draws the strip inside a GUI group
 * shifted by the scroll position. Update handles taps itself by testing the pointer against each
 * mapped button, and while a touch rests on an item it fills the name, manufacturer, logo and
 * reticle boxes. Unload can destroy the item textures.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class ImageSelectScene : UIScrollViewScene {
    /// <summary>
    /// Event names raised by the generated Next and Prev buttons; both are sent with an empty
    /// argument.
    /// </summary>
    public const string NEXT_EVENT = "NextParts";
    public const string PREV_EVENT = "PrevParts";

    /// <summary> Scrolling offset is applied when the view bounding box is smaller than the display bounding box </summary>
    private float scrollOffset = 0f;

    /// <summary>
    /// Scene-level elements that Initialize caches from each element name's suffix; any without a
    /// matching element stays null, and Display and Update check for null before using them.
    /// </summary>
    private UIScrollBar scrollBar = null;

    private UILabel nameBox = null;
    private UILabel mfrBox = null;
    private UITexture mfrLogo = null;

    /// <summary>
    /// The reticle, name, manufacturer and logo elements are drawn only while displayNameBox is
    /// true, which Update sets when a touch rests on an item.
    /// </summary>
    private UITexture selectionReticle = null;
    /// <summary>
    /// Template label that each item's image is copied from; AddSelectionData refuses to build the
    /// strip without it.
    /// </summary>
    private UILabel selectionImage = null;
    /// <summary>
    /// Template for every item button. Its width is the spacing between items, and its normal
    /// background is the highlight that SetSelectedButton applies.
    /// </summary>
    private UIButton selectionButton = null;

    private UIButton nextButton = null;
    private UIButton prevButton = null;

    private UILabel nextLabel = null;
    private UILabel prevLabel = null;
    /// <summary>
    /// displayNameButton records which button filled the name box, so Update can skip rescanning
    /// while the touch stays on that button.
    /// </summary>
    private bool displayNameBox = false;
    private UIButton displayNameButton = null;

    /// <summary>
    /// Set each Update while the pointer is over the part-select overlay button. It blocks input to
    /// the strip in Display and hides the name box.
    /// </summary>
    private bool partSceneOverlayActive = false;
    private Rect partSceneOverLayBounds;

    private enum CustomIcons {Conflicts, Owned, Featured};
    /// <summary>
    /// Template labels for each icon kind, keyed by the element name suffix. Per-item copies are
    /// made from these in AddInformationalIcon.
    /// </summary>
    private Dictionary<CustomIcons, UILabel> informationalIcons = new Dictionary<CustomIcons, UILabel>();

    /// <summary>
    /// One entry in the strip. The image, value, name, manufacturer and flags come from the Add
    /// methods. The button, offset and icon instances are filled in while AddSelectionData lays the
    /// entry out.
    /// </summary>
    class ImageSelectionData {
        public Texture2D image = null;
        public string value = null;
        public string name = null;
        public int sortOrder = 0;
        public Manufacturer manufacturer = null;

        public bool featured = false;
        public bool featuredPlus = false;
        public bool conflicts = false;
        public bool owned = false;

        /// <summary>
        /// Icon labels made for this entry, created lazily so that each kind appears at most once
        /// per entry.
        /// </summary>
        public Dictionary<CustomIcons, UILabel> informationalIcons = null;

        public UIButton button = null;
        /// <summary>
        /// Horizontal position of the entry in the strip; its icons are shifted by it as well.
        /// </summary>
        public Vector2 offset = Vector2.zero;

        public Texture2D reticleImage = null;
    }
    /// <summary>
    /// Maps each entry's value string to its entry and is hit-tested by Update. Next and Prev get
    /// synthetic keys. Clear does not empty it, but AddSelectionData does.
    /// </summary>
    Dictionary<string, ImageSelectionData> selectionMapping = new Dictionary<string, ImageSelectionData>();

    /// <summary>
    /// Orders entries by ascending sortOrder, with null entries first; equal sortOrders compare as
    /// 0.
    /// </summary>
    private class ImageSelectionComparer : IComparer<ImageSelectionData> {
        public int Compare(ImageSelectionData _iSel1, ImageSelectionData _iSel2) {
            if (_iSel1 == null && _iSel2 == null) return 0;

            if (_iSel1 == null) return -1;
            if (_iSel2 == null) return 1;

            if (_iSel1.sortOrder != _iSel2.sortOrder) {
                if (_iSel1.sortOrder < _iSel2.sortOrder) return -1;
                if (_iSel2.sortOrder < _iSel1.sortOrder) return 1;
            }

            return 0;
        }
    }

    /// <summary>
    /// Generated buttons, kept apart from temporaryElements so Display can draw them after the
    /// labels.
    /// </summary>
    List<UIElement> buttonElements = new List<UIElement>();
    /// <summary>
    /// When true, Unload destroys every entry's texture through RemoveDownloadedImages.
    /// </summary>
    public bool deleteImagesOnExit = true;

    public override void OnStart() {
        this.type = UISceneType.ImageSelect;
    }

    public override void Initialize()
    {
        UnityEngine.Debug.Log("[ImageSelectScene] Initialize image select scene");
        base.Initialize();

        // Use element name and cache pointers to important elements
        foreach (SceneElementInformation info in elements)
        {
            string name = info.element.name;
            // Only the text after the first underscore picks the role. For example,
            // "Strip_ScrollBar" gives "ScrollBar", while "A_B_Next" gives "B_Next" and falls to
            // the warning.
            int indexOfUnderscore = name.IndexOf("_");
            // Names with no underscore, or that begin with one, are skipped with a warning.
            if (indexOfUnderscore <= 0)
            {
                UnityEngine.Debug.LogWarning("[ImageSelectScene] Element (" + name + ") does not follow naming convention");
                continue;
            }

            string componentType = name.Substring(indexOfUnderscore + 1);
            switch (componentType)
            {
                case "ScrollBar":
                    // The casts throw if an element's type does not match its suffix.
                    scrollBar = (UIScrollBar) info.element;
                    break;
                case "NameBox":
                    nameBox = (UILabel) info.element;
                    break;
                case "ManufacturerBox":
                    mfrBox = (UILabel) info.element;
                    break;
                case "ManufacturerLogo":
                    mfrLogo = (UITexture) info.element;
                    break;
                case "SelectButton":
                    selectionButton = (UIButton) info.element;
                    break;
                case "Texture":
                    selectionImage = (UILabel) info.element;
                    break;
                case "Conflicts" :
                    // Dictionary.Add throws if two elements share an icon suffix.
                    this.informationalIcons.Add(CustomIcons.Conflicts, (UILabel)info.element);
                    break;
                case "Owned" :
                    this.informationalIcons.Add(CustomIcons.Owned, (UILabel)info.element);
                    break;
                case "Featured" :
                    this.informationalIcons.Add(CustomIcons.Featured, (UILabel)info.element);
                    break;
                case "Reticle":
                    selectionReticle = (UITexture) info.element;
                    break;
                case "Prev":
                    prevButton = (UIButton) info.element;
                    break;
                case "PrevLabel":
                    prevLabel = (UILabel) info.element;
                    break;
                case "Next":
                    nextButton = (UIButton) info.element;
                    break;
                case "NextLabel":
                    nextLabel = (UILabel) info.element;
                    break;
                default:
                    UnityEngine.Debug.LogWarning("[ImageSelectScene] Unsupported element (" + name + ")");
                    break;
            }
        }

        // Clear out especially Reticle
        ClearTemporaryElements();
    }
    public override void CalculateBoundingBox()
    {
        Vector3 position = Vector3.zero;
        // Converts the scene box, whose origin is the screen centre, into pixels. For example, x =
        // -100 with scaleX 2 on a 1280-wide screen gives -200 + 640 = 440.
        position.x = boundingBox.x * UIManager.scaleX + UIManager.halfScreenWidth;
        position.y = boundingBox.y * UIManager.scaleY + UIManager.halfScreenHeight;
        float width = boundingBox.width * UIManager.scaleX;
        float height = boundingBox.height * UIManager.scaleY;

        displayBoundingBox = new Rect(0, 0, width, height);
        // The view box is computed while the display width is still the scaled scene width, so the
        // centring offset is based on that width rather than the screen width set below.
        CalculateViewBoundingBox();

        matrix = Matrix4x4.TRS(position, Quaternion.identity, Vector3.one);

        displayBoundingBox.width = Screen.width;  // Scroll view adds an extra 80pix, causing disappping scenes

        // If a scroll bar exists, _override user set settings
        if (scrollBar) {
            // Passes the current display and view sizes to the scroll bar, so it always reflects
            // the strip built most recently.
            scrollBar.SetScrollBarInformation(displayBoundingBox, viewBoundingBox);
        }
    }

    public override void CalculateViewBoundingBox()
    {
        // Finds the right and bottom edges furthest out among the labels and icons in
        // temporaryElements; buttons are not measured.
        float max_x = 0, max_y = 0;
        foreach (UIElement element in temporaryElements)
        {
            if (element == null) {continue;}

            var box_bound = element.displayBoundingBox;
            float relative_x = box_bound.x + box_bound.width;
            if (relative_x > max_x) {
                max_x = relative_x;
            }

            float relative_y = box_bound.y + box_bound.height;
            if (relative_y > max_y) {
                max_y = relative_y;
            }
        }

        // If view bounding box is smaller than the display bounding box, scroll to center
        if (max_x <= displayBoundingBox.width) {
            // Centres a strip that is narrower than the display. For example, a width of 1000 with
            // content reaching 600 gives an offset of 200, and Display adds it to the scroll
            // position.
            scrollOffset = (displayBoundingBox.width - max_x) * 0.5f;
        } else {
            scrollOffset = 0f;  
        }

        // The view is never smaller than the display, so the group drawn in Display covers at
        // least the visible area.
        if (max_x < displayBoundingBox.width) {
            max_x = displayBoundingBox.width;
        }

        if (max_y < displayBoundingBox.height) {
            max_y = displayBoundingBox.height;
        }

        viewBoundingBox = new Rect(0, 0, max_x, max_y);
    }

    public override void Load()
    {
        base.Load();

        // Starts with the name box hidden, so it does not show details left over from an earlier
        // visit.
        displayNameButton = null;
        displayNameBox = false;

        InputManager.SetupTouch(0f, 1f);
        // Resets the scroll position through InputManager each time the scene loads.
        scrollPosition = InputManager.ResetScrollPosition(scrollPosition);
    }

    public override void Unload()
    {
        base.Unload();
        if (deleteImagesOnExit) {
            // Destroys the textures before Clear, while selectionMapping still refers to them.
            RemoveDownloadedImages();
        }

        displayNameButton = null;
        displayNameBox = false;

        Clear();
    }

    public override void Display(bool _allowInput)
    {
        if (hidden) return;

        // The scene matrix places the scroll bar and the detail boxes, which do not scroll.
        GUI.matrix = matrix;

        if (scrollBar != null)
        {
            scrollBar.Display(false, _allowInput);
            // Once the scroll bar has been drawn, no element drawn after it receives input. Taps
            // on items are handled in Update instead.
            _allowInput = false;

            // Update scrollPosition.x of scrollbar
            float diff = scrollOffset - scrollBar.GetScrollValue();
            if (diff != scrollPosition.x) {
                scrollPosition.x = diff;
            }
        }

        if (nameBox != null && displayNameBox) {
            nameBox.Display(false, _allowInput);
        }
        if (mfrBox != null && displayNameBox) {
            mfrBox.Display(false, _allowInput);
        }
        if (mfrLogo != null && displayNameBox) {
            mfrLogo.Display(false, _allowInput);
        }
        if (selectionReticle != null && displayNameBox) {
            selectionReticle.Display(false, _allowInput);
        }

        Matrix4x4 gui_matrix_cache = GUI.matrix;

        // Applies the scroll translation to everything drawn in the group below; the saved matrix
        // is restored at the end.
        GUI.matrix *= Matrix4x4.TRS(scrollPosition, Quaternion.identity, Vector3.one);
        // Shifts the group rectangle left by half a screen for drawing. The adjustment must stay
        // paired with the restore after EndGroup, or the stored view box drifts every frame.
        viewBoundingBox.x -= UIManager.halfScreenWidth;
        GUI.BeginGroup(viewBoundingBox);

        if (partSceneOverlayActive)
        {
            _allowInput = false;
        }

        // Separate button rendering to avoid bug where
        // the label elements are rendered above the buttons
        foreach (UIElement element in temporaryElements)
        {
            if (element.hidden) { continue; }
            element.Display(false, _allowInput);
        }
        foreach (UIElement element in buttonElements)
        {
            if (element.hidden || (scrollBar == element)) { continue; } 
            element.Display(false, _allowInput);
        }

        GUI.EndGroup();
        viewBoundingBox.x += UIManager.halfScreenWidth;

        GUI.matrix = gui_matrix_cache;
    }

    public void RemoveDownloadedImages() {
        foreach(ImageSelectionData selection in this.selectionMapping.Values) {
            // Nulls each field after destroying it, so a later call skips that entry.
            // DestroyImmediate with allowDestroyingAssets set to true also removes asset textures.
            if (selection.image != null) {
                UnityEngine.Object.DestroyImmediate(selection.image, true);
                selection.image = null;
            }
        }
    }

    public void Clear() {
        // Removes only the generated elements and resets the view box; selectionMapping is emptied
        // separately, in AddSelectionData.
        this.temporaryElements.Clear();
        this.buttonElements.Clear();
        this.viewBoundingBox = new Rect();
    }

    public bool SetSelectedButton(int _value) {
        // Converts the number to a string so it matches keys built with id.ToString().
        return this.SetSelectedButton(_value.ToString());
    }

    public bool SetSelectedButton(string _value) {
        // A null value clears the highlight from every button and reports false.
        if (_value == null) {
            foreach (UIElement element in buttonElements) {
                if(element.type != UIElementType.Button) { continue; }
                element.style.normal.background = null;
            }

            return false;
        }

        // An unknown value returns false and leaves the current highlight as it is.
        if (!this.selectionMapping.ContainsKey(_value)) {
            return false;
        }

        ImageSelectionData selection = this.selectionMapping[_value];

        bool success = false;
        foreach (UIElement element in buttonElements) {
            if(element.type != UIElementType.Button) { continue; }
            if((UIButton)element == selection.button) {
                // Gives the matched button the template's background and clears all others, so at
                // most one button shows the highlight. The result is true only if the entry's
                // button is still in buttonElements.
                element.style.normal.background = selectionButton.style.normal.background;
                success = true;
            } else {
                element.style.normal.background = null;
            }
        }

        return success;
    }

    public void SetSelectedButtonOwnedIcon(string _value, bool _owned) {
        // Nothing happens when the value is unknown or the owned state is unchanged, so repeated
        // calls add no duplicate icons.
        if(!this.selectionMapping.ContainsKey(_value)) { return; }

        ImageSelectionData selection = this.selectionMapping[_value];
        if(selection.owned == _owned) { return; }

        selection.owned = _owned;

        if(_owned) {
            // Places the icon at the entry's stored offset, so it lines up with an item already
            // laid out.
            this.AddInformationalIcon(selection, CustomIcons.Owned);
        } else {
            if(selection.informationalIcons != null && selection.informationalIcons.ContainsKey(CustomIcons.Owned)) {
                UILabel label = selection.informationalIcons[CustomIcons.Owned];
                selection.informationalIcons.Remove(CustomIcons.Owned);
                // Removing the label from temporaryElements stops Display from drawing it; the
                // template icon is left untouched.
                if(this.temporaryElements.Contains(label)) {
                    this.temporaryElements.Remove(label);
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the whole strip from scratch: clears all temporary elements, buttons and the
    /// value-to-selection map, then lays items left to right at one selection-button width apart.
    /// An empty list leaves the strip empty. The Next and
    /// Prev entries are appended to the caller's list and mapped under "NEXT_n" and "PREV_n" keys
    /// so that Update can hit-test them like any other item.
    /// </summary>
    private void AddSelectionData(string _selectedEvent, List<ImageSelectionData> selectionDatum
                    , bool _nextButton, bool _prevButton)
    {
        // Both templates are needed, because every item copies the image label and the button.
        if (selectionButton == null || selectionImage == null)
        {
            UnityEngine.Debug.LogWarning("[ImageSelectScene] Unable to add to scene due to missing ui elements");
            return;
        }

        // Populate Display based on list
        this.Clear();
        this.selectionMapping.Clear();

        // An empty list leaves the strip cleared and the mapping empty.
        if (selectionDatum.Count <= 0) { return; }

        // Populate display beginning at 0 0
        float spacing = selectionButton.boundingBox.width;
        int order = 0;

        // Featured Info is first element and it is not the only element
        int first_index = 0;
        // When the first item is featured-plus and has no conflict, and others follow, Prev is
        // placed after it instead of at the start. For example, with three items and Prev: item0
        // is at order 0, Prev at 1, item1 at 2, item2 at 3 and Next at 4.
        if (selectionDatum[0].featuredPlus && !selectionDatum[0].conflicts && selectionDatum.Count > 1) {
            first_index = 1;
        }

        UIButton prevBtn = null;
        foreach (ImageSelectionData data in selectionDatum)
        {
            // Add Prev button
            if(_prevButton && order == first_index) {

                UILabel label_prev = (UILabel) UIElement.Create(UIElementType.Label);
                label_prev.CopyInformation(this.prevLabel);
                label_prev.boundingBox.x += (order * spacing);
                label_prev.boundingBox.y += 0;
                this.AddTemporaryElement(label_prev);

                prevBtn = (UIButton) UIElement.Create(UIElementType.Button);
                prevBtn.CopyInformation(this.prevButton);
                prevBtn.boundingBox.x += (order * spacing);
                prevBtn.boundingBox.y += 0;
                prevBtn.style.normal.background = null;
                prevBtn.scene = this;
                prevBtn.CalculateBoundingBox();
                this.buttonElements.Add(prevBtn);
                prevBtn.pressEvents.Add(new UIEvent(PREV_EVENT, String.Empty));

                order++;
            }

            // Add selection button
            data.offset = new Vector2(order * spacing, 0);

            // Create and update texture
            UILabel label = (UILabel) UIElement.Create(UIElementType.Label);
            label.CopyInformation(this.selectionImage);
            label.boundingBox.x += data.offset.x;
            label.boundingBox.y += data.offset.y;
            // The label displays the entry's texture; Unload's RemoveDownloadedImages destroys
            // that same texture.
            label.SetDynamicLabel(data.image, true, false, false);
            this.AddTemporaryElement(label);

            // Add icons if applicable
            if(data.conflicts) {
                this.AddInformationalIcon(data, CustomIcons.Conflicts);
            }
            if(data.featured) {
                this.AddInformationalIcon(data, CustomIcons.Featured);
            }
            if(data.owned) {
                this.AddInformationalIcon(data, CustomIcons.Owned);
            }

            // Create associated button and attach events
            UIButton button = (UIButton) UIElement.Create(UIElementType.Button);
            button.CopyInformation(this.selectionButton);
            button.boundingBox.x += data.offset.x;
            button.boundingBox.y += data.offset.y;
            button.style.normal.background = null;
            button.scene = this;
            button.CalculateBoundingBox();
            this.buttonElements.Add(button);
            // A tap sends the caller's event with this entry's value as its argument.
            button.pressEvents.Add(new UIEvent(_selectedEvent, data.value));

            // Assocaite UIButton with ImageSelection
            data.button = button;

            // Update dictionaty mapping
            this.selectionMapping[data.value] = data;

            // Hacky way to offset header elements
            order++;
        }

        if (_nextButton) {

            UILabel label_next = (UILabel) UIElement.Create(UIElementType.Label);
            label_next.CopyInformation(this.nextLabel);
            label_next.boundingBox.x += (order * spacing);
            label_next.boundingBox.y += 0;
            this.AddTemporaryElement(label_next);

            UIButton nextBtn = (UIButton) UIElement.Create(UIElementType.Button);
            nextBtn.CopyInformation(this.nextButton);
            nextBtn.boundingBox.x += (order * spacing);
            nextBtn.boundingBox.y += 0;
            nextBtn.style.normal.background = null;
            nextBtn.scene = this;
            nextBtn.CalculateBoundingBox();
            this.buttonElements.Add(nextBtn);
            nextBtn.pressEvents.Add(new UIEvent(NEXT_EVENT, String.Empty));

            ImageSelectionData nextBtnSel = new ImageSelectionData();
            nextBtnSel.button = nextBtn;
            // Next and Prev get mapping entries with no value or name, so Update can hit-test them
            // and send their events like any other item. Their keys include the order, for example
            // "NEXT_4".
            this.selectionMapping["NEXT_" + order] = nextBtnSel;
            // The caller's list is extended with these synthetic entries.
            selectionDatum.Add(nextBtnSel);

            order++;
        }

        if (prevBtn != null) {
            ImageSelectionData btnSel = new ImageSelectionData();
            btnSel.button = prevBtn;
            // Prev is registered after Next, so its key uses the count after Next, for example
            // "PREV_5".
            this.selectionMapping["PREV_" + order] = btnSel;
            selectionDatum.Add(btnSel);
        }

        // Recomputes the layout and scroll bar now that the strip's contents have changed.
        this.CalculateBoundingBox();
    }

    private void AddInformationalIcon(ImageSelectionData _selectionData, CustomIcons _icon) {
        if (_selectionData == null) { return; }

        // Does nothing when Initialize found no template for this icon kind.
        if (!this.informationalIcons.ContainsKey(_icon) || this.informationalIcons[_icon] == null) {
            return;
        }

        // An entry never receives two copies of the same icon kind.
        if (_selectionData.informationalIcons != null &&_selectionData.informationalIcons.ContainsKey(_icon)) {
            return;
        }

        UILabel icon_element = (UILabel) UIElement.Create(UIElementType.Label);
        icon_element.CopyInformation(this.informationalIcons[_icon]);
        icon_element.boundingBox.x += _selectionData.offset.x;
        icon_element.boundingBox.y += _selectionData.offset.y;
        this.AddTemporaryElement(icon_element);

        if (_selectionData.informationalIcons == null) {
            _selectionData.informationalIcons = new Dictionary<CustomIcons, UILabel>();
        }
        _selectionData.informationalIcons.Add(_icon, icon_element);
    }

    public override void Update()
    {
        if (hidden) return;
        base.Update();

        // Checks the part-select overlay first, so a pointer over its button blocks input to the
        // strip for this frame.
        Vector2 mousePosTest = InputManager.mousePosition;
        partSceneOverlayActive = false;
        if (UIManager.partSelectOverlayScene != null)
        {
            Vector2 mousePos = mousePosTest;
            foreach (SceneElementInformation info in UIManager.partSelectOverlayScene.elements)
            {
                UIElement element = info.element;
                // Only elements with this exact name count; if several match, any one under the
                // pointer sets the flag.
                if (element.name.Equals("PartSelect_Overlay_Button"))
                {
                    UIButton button = (UIButton)element;

                    partSceneOverLayBounds = button.displayBoundingBox;
                    if (button.displayBoundingBox.Contains(mousePos))
                    {
                        partSceneOverlayActive = true;
                    }
                }
            }
        }

        // The input system is broken for ui elements.... so this is the workaround for dealing with buttons
        // since dealing with the scene's scroll bar is fairly easy
        mousePosTest.y = UIManager.screenHeight - mousePosTest.y;

        float x = boundingBox.x * UIManager.scaleX;
        // The strip rectangle in pixels. Its y is measured from the screen centre, matching the
        // position set in CalculateBoundingBox.
        float y = boundingBox.y * UIManager.scaleY + UIManager.halfScreenHeight;
        float w = boundingBox.width * UIManager.scaleX;
        float h = boundingBox.height * UIManager.scaleY;

        Rect boundingBoxRect = new Rect(x, y, w, h);
        // Counts only a release with no scroll momentum and no movement this frame, so a drag that
        // scrolls the strip does not select an item.
        if (InputManager.leftMouseButton.justUp && InputManager.scrollMomentum.magnitude == 0 && !InputManager.MovedThisFrame)
        {
            Vector2 mousePos = mousePosTest;
            // Moves the pointer into the strip's scrolled space, where the button boxes were
            // computed.
            mousePos.x -= x + scrollPosition.x;
            mousePos.y -= y;

            // Interact with toggle button images
            foreach (ImageSelectionData selection in this.selectionMapping.Values)
            {
                if(selection.button == null) { continue; }
                // Every mapped button that contains the point plays its click sound and sends its
                // events, including Next and Prev.
                if (selection.button.displayBoundingBox.Contains(mousePos))
                {
                    if (selection.button._ButtonClick != null)
                    {
                        Camera.main.GetComponent<AudioSource>().PlayOneShot(selection.button._ButtonClick);
                    }
                    if (selection.button.pressEvents.Count > 0)
                    {
                        // Events are sent through a coroutine run by ModeManager, so they run from
                        // there rather than inside this loop.
                        ModeManager.Coroutine(selection.button.SendEvents());
                    }
                }
            }
        }

        // Remove picture name information if needed
        if (Input.touchCount == 0) { return; }

        // The details hide when the pointer leaves the strip or is over the overlay button.
        if (partSceneOverlayActive || !boundingBoxRect.Contains(mousePosTest))
        {
            displayNameBox = false;
            displayNameButton = null;
            return;
        }

        mousePosTest.x -= x + scrollPosition.x;
        mousePosTest.y -= y;

        // if the display name button exists 
        // and the name box is being displayed
        // and the mouse remains within this button, don't update
        if (displayNameButton != null && displayNameBox && displayNameButton.displayBoundingBox.Contains(mousePosTest))
        {
            // No need to check for and through all elements since they don't change position
            return;
        }

        // Stays false unless the scan below finds a button under the touch.
        displayNameBox = false;

        // Otherwise, find a new display name button
        foreach (ImageSelectionData selection in this.selectionMapping.Values)
        {
            if(selection.button == null) { continue; }

            if (selection.button.displayBoundingBox.Contains(mousePosTest))
            {
                displayNameBox = true;
                displayNameButton = selection.button;

                if (nameBox != null)
                {
                    nameBox.SetDynamicText(selection.name);
                }
                if (mfrBox != null)
                {
                    // Entries without a manufacturer, such as vendors and swatches, show an empty
                    // manufacturer line.
                    if (selection.manufacturer != null)
                    {
                        mfrBox.SetDynamicText(selection.manufacturer.name);
                    }
                    else
                    {
                        mfrBox.SetDynamicText(String.Empty);
                    }
                }
                if (mfrLogo != null)
                {
                    // A logo is shown only for a valid manufacturer; otherwise the texture is
                    // cleared so no earlier logo remains.
                    if (selection.manufacturer != null && selection.manufacturer.valid)
                    {
                        mfrLogo.texture = selection.manufacturer.GetThumbnail();
                    }
                    else
                    {
                        mfrLogo.texture = null;
                    }
                }
                if (selectionReticle != null)
                {
                    // Clears the reticle for entries that have none, so no image from an earlier
                    // item remains.
                    if (selection.reticleImage != null)
                    {
                        selectionReticle.texture = selection.reticleImage;
                    }
                    else
                    {
                        selectionReticle.texture = null;
                    }
                }
            }
        }
    }

    // _nextButton && _prevButton are not backed up. This assumes that nothing
    // else is being selected from a separate menu while this one is open
    // In terms of updating these values, the new scroll position should be
    // updated based on the removed item and if it returned to default position
    public void AddFullGuns(string _selectedEvent, List<FullGunBundle> _fullGuns, bool _nextButton=false, bool _prevButton=false)
    {
        List<ImageSelectionData> selectionDatum = new List<ImageSelectionData>();
        foreach (FullGunBundle fgb in _fullGuns)
        {
            // Guns with a missing bundle or image are left out.
            if (fgb == null || fgb.bundle == null || fgb.bundle.image == null) { continue; }

            // Only guns whose caliber size matches the active gun's caliber are listed.
            if (fgb.gunCaliber.calSize != GunModel.activeCaliber.calSize)
            {
                // Skip this gun, not the same ammo type
                continue;
            }

            ImageSelectionData selection = new ImageSelectionData();
            selection.image = fgb.bundle.image;
            selection.value = fgb.id.ToString();
            selection.name = fgb.name;
            selection.manufacturer = fgb.bundle.manufacturer;

            selectionDatum.Add(selection);
        }

        this.AddSelectionData(_selectedEvent, selectionDatum, _nextButton, _prevButton);
    }

    public void AddNewParts(string _selectedEvent, ref List<NewPartListInfo> NewPartList, bool _nextButton=false, bool _prevButton=false)
    {
        List<ImageSelectionData> selectionDatum = new List<ImageSelectionData>();
        // Unlike the other builders, no entries are filtered out, so items without an image are
        // still added.
        foreach (NewPartListInfo newPart in NewPartList)
        {
            ImageSelectionData selection = new ImageSelectionData();
            selection.image = newPart.image;
            selection.value = newPart.id.ToString();
            selection.name = newPart.name;
            selection.manufacturer = newPart.manufacturer;

            selectionDatum.Add(selection);
        }

        this.AddSelectionData(_selectedEvent, selectionDatum, _nextButton, _prevButton);
    }

    public void AddVendors(string _selectedEvent, ref List<int> ManufacturerIDs, bool _nextButton=false, bool _prevButton=false)
    {
        List<ImageSelectionData> selectionDatum = new List<ImageSelectionData>();
        // Goes through the global manufacturer list, so the strip follows that list's order rather
        // than the order of ManufacturerIDs.
        foreach (Manufacturer manufacturer in Manufacturer.manufacturers)
        {
            // Only show active vendors with a full gun
            if (manufacturer == null || !manufacturer.valid || manufacturer.fullGuns.Count <= 0) { continue; }

            // A missing thumbnail is only logged; the vendor is still added with a null image.
            if (manufacturer.GetThumbnail() == null)
            {
                UnityEngine.Debug.LogWarning("No thumbnail for manufacturer! Create One!!");
            }

            // A vendor appears only if its id is in ManufacturerIDs; break keeps it to one entry
            // per vendor.
            foreach (int id in ManufacturerIDs)
            {
                if (id == manufacturer.id)
                {
                    ImageSelectionData selection = new ImageSelectionData();
                    selection.image = manufacturer.GetThumbnail();
                    selection.value = manufacturer.id.ToString();
                    selection.name = manufacturer.name;
                    selection.manufacturer = null;       // Don't allow thumbnail to generate name

                    selectionDatum.Add(selection);
                    break;
                }
            }

        }
        AddSelectionData(_selectedEvent, selectionDatum, _nextButton, _prevButton);
    }

    public void AddColorSwatches(string _selectedEvent, bool _nextButton=false, bool _prevButton=false)
    {

        ImageSelectionComparer comparer = new ImageSelectionComparer();

        List<ImageSelectionData> selectionDatum = new List<ImageSelectionData>();
        foreach (ColorSwatch colorSwatch in Swatches.colorSwatches.Values)
        {
            if (colorSwatch == null) { continue; }

            // Only the first paint swatch's selectable flag decides whether the colour is listed.
            if(!colorSwatch.paintSwatches[0].selectable) {
                continue;
            }

            ImageSelectionData selection = new ImageSelectionData();
            selection.image = colorSwatch.texture;
            selection.value = colorSwatch.id.ToString();
            selection.name = colorSwatch.name;
            selection.manufacturer = null;       // Don't allow thumbnail to generate name
            selection.sortOrder = colorSwatch.sortOrder;

            selectionDatum.Add(selection);
        }

        // Sort elements by sort order
        selectionDatum.Sort(comparer);

        this.AddSelectionData(_selectedEvent, selectionDatum, _nextButton, _prevButton);
    }

    public void AddCamoSwatches(string _selectedEvent, bool _nextButton=false, bool _prevButton=false)
    {

        ImageSelectionComparer comparer = new ImageSelectionComparer();

        List<ImageSelectionData> selectionDatum = new List<ImageSelectionData>();
        foreach (CamoSwatch camoSwatch in Swatches.camoSwatches.Values)
        {
            if (camoSwatch == null) { continue; }

            // As with colours, the first paint swatch decides whether the camo is listed.
            if(!camoSwatch.paintSwatches[0].selectable) {
                continue;
            }

            ImageSelectionData selection = new ImageSelectionData();
            selection.image = camoSwatch.texture;
            selection.value = camoSwatch.id.ToString();
            selection.name = camoSwatch.name;
            selection.manufacturer = null;       // Don't allow thumbnail to generate name
            selection.sortOrder = camoSwatch.sortOrder;

            selectionDatum.Add(selection);
        }

        // Sort elements by sort order
        selectionDatum.Sort(comparer);

        this.AddSelectionData(_selectedEvent, selectionDatum, _nextButton, _prevButton);
    }

    public void AddBundles(string _selectedEvent, List<BundleInformation> _bundles, bool _nextButton=false, bool _prevButton=false) {

        List<ImageSelectionData> selectionDatum = new List<ImageSelectionData>();
        foreach (BundleInformation bInfo in _bundles)
        {
            if (bInfo == null || bInfo.image == null) {continue;}

            ImageSelectionData selection = new ImageSelectionData();
            selection.image = bInfo.image;
            selection.value = bInfo.id.ToString();
            selection.name = bInfo.displayName;
            selection.manufacturer = bInfo.manufacturer;
            // Any positive isHeroBundle value marks the bundle as featured, which adds the
            // Featured icon.
            selection.featured = (bInfo.isHeroBundle > 0);

            selectionDatum.Add(selection);
        }

        this.AddSelectionData(_selectedEvent, selectionDatum, _nextButton, _prevButton);
    }

    public void AddParts(string _selectedEvent, List<PartInformation> _parts, bool _nextButton=false, bool _prevButton=false)
    {
        List<ImageSelectionData> selectionDatum = new List<ImageSelectionData>();
        foreach (PartInformation partInfo in _parts)
        {
            if (partInfo == null || partInfo.image == null)
            {
                // Skip and don't show a part if it has no image or if there's no info?
                UnityEngine.Debug.LogWarning("Failed to add a part to image select, no image or no info");
                continue;
            }
            ImageSelectionData selection = new ImageSelectionData();
            selection.image = partInfo.image;
            selection.value = partInfo.id.ToString();
            selection.name = partInfo.displayName;
            selection.manufacturer = partInfo.manufacturer;
            // The conflict check uses the current gun, so the Conflicts icon shows whether fitting
            // this part would conflict.
            selection.conflicts = GunModel.currentGun.PartCausesConflict(partInfo, false);
            selection.featured = (partInfo.isHeroPart > 0);
            // A featured-plus part that is listed first and has no conflict moves the Prev button
            // to after it.
            selection.featuredPlus = partInfo.isFeaturedPlus;
            selection.owned = false;
            // Ownership comes from the user's backpack; SetSelectedButtonOwnedIcon can change it
            // later without rebuilding the strip.
            selection.owned = UserInformation.backpack.OwnsPart(partInfo);

            // Only parts with a reticle image set one; the others keep null, so the reticle box is
            // cleared when they are touched.
            if (partInfo.reticleImage != null) {
                selection.reticleImage = partInfo.reticleImage;
            }

            selectionDatum.Add(selection);
        }

        this.AddSelectionData(_selectedEvent, selectionDatum, _nextButton, _prevButton);
    }
}
