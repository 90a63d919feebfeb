/*
 * Runs a scene as a drop-down list: a selected-value label and an arrow button when collapsed,
 * plus a scrolling column of item buttons when expanded. Load finds template elements among the
 * scene's elements by name suffix. AddSelection clones those templates into temporary elements,
 * one button (and optionally a check-box toggle) per entry. Press events from those buttons come
 * back through ProcessEvent, which changes the label, flips Expanded and the check marks, and
 * forwards unhandled or pass-through events to the base scene. Display draws the fixed parts, then
 * draws the elements and items inside a scroll view while expanded.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class UIDropDown : UIScene
{
    public Rect boundingBox;
    public Rect displayBoundingBox;
	/// <summary>
	/// Content size for the expanded scroll view; it is rebuilt from the temporary elements
	/// whenever they change or the list opens or closes.
	/// </summary>
	protected Rect viewBoundingBox;
    public UIElement.ScreenAlignment screenAlignment = UIElement.ScreenAlignment.None;
    public float screenAlignmentOffset = 0;

    protected Vector2 scrollPosition;
    protected Matrix4x4 matrix;

    /// <summary>
    /// Y offset for the next item button. It grows by the unselected template's height per entry
    /// and resets to 0 when temporary elements are cleared.
    /// </summary>
    private float currentYPos;
	/// <summary>
	/// Label showing the chosen value, created by the first AddSelection call; it is the only
	/// temporary element left visible when collapsed.
	/// </summary>
	private UILabel currentButton;
	private bool Expanded = false;
	private UIButton unselectedItemTemplate;
	private UILabel selectedItemTemplate;
	private UIButton downArrow;
	private UITexture background;
	private UIButton toggleButtonTemplate;

	public bool SelectingForcesToggleOn = false;
	public bool ForceDisableInput = false;
    public bool AllowSelectPassThru = false;

	List<string> selections = new List<string>();
	
	public override void OnStart()
	{
		type = UISceneType.DropDown;
	}
	
	public override void Initialize()
	{
		base.Initialize();
		
		CalculateBoundingBox();
		
		scrollPosition = Vector2.zero;
	}
	
	public bool IsExpanded()
	{
		return Expanded;
	}
		
	/// <summary>
	/// Needs Load to have found the _unselectedItem and _selectedItem templates. With a template
	/// height of 30, entries land at y 0, 30, 60 and so on. Each item button sends Select with its
	/// text. Its toggle is named text plus "_toggle" so that ToggleCheckBox and ProcessEvent can
	/// find it by name.
	/// </summary>
	public void AddSelection( string _text , bool _defaultCheckBox = false ) 
	{
		selections.Add( _text );

		UIButton itemButton = (UIButton)UIElement.Create( UIElementType.Button , null );
		itemButton.name = _text;
		itemButton.boundingBox = unselectedItemTemplate.boundingBox;
		itemButton.pressEvents.Add( new UIEvent( "Select" , _text ) );
		itemButton.style = unselectedItemTemplate.style;
		itemButton.anchor = UIManager.FindAnchor("Center");
		itemButton.boundingBox.y = currentYPos;
		currentYPos += unselectedItemTemplate.boundingBox.height;

		itemButton.dynamicText = true;
		itemButton.SetDynamicText( _text );
		itemButton.scene = this;
		
		itemButton.CalculateBoundingBox();
        AddTemporaryElement( itemButton );

		if ( toggleButtonTemplate != null ) 
		{
			UIButton toggle = (UIButton)UIElement.Create( UIElementType.Button , null );
			toggle.name = _text + "_toggle";
			toggle.boundingBox = toggleButtonTemplate.boundingBox;
			toggle.pressEvents.Add( new UIEvent( "Toggle" , _text ) );
			toggle.style = toggleButtonTemplate.style;
			toggle.anchor = UIManager.FindAnchor("Center");
			toggle.boundingBox.y = itemButton.boundingBox.y;
			
			toggle.dynamicText = true;
			if ( _defaultCheckBox ) 
			{
				toggle.SetDynamicText( "X" );
			} 
			else 
			{
				toggle.SetDynamicText( string.Empty );
			}
			toggle.CalculateBoundingBox();
			toggle.scene = this;
			AddTemporaryElement( toggle );
		}
		
		// Only the first entry creates the label, so it shows that entry until a Select or
		// SetInitialValue changes it.
		if ( currentButton == null ) 
		{
			currentButton = (UILabel)UIElement.Create( UIElementType.Label );
			currentButton.name = _text;
			currentButton.boundingBox = selectedItemTemplate.boundingBox;
			currentButton.style = selectedItemTemplate.style;
			currentButton.anchor = UIManager.FindAnchor("Center");
			
			currentButton.dynamicText = true;
			currentButton.SetDynamicText( _text );
			currentButton.CalculateBoundingBox();
			currentButton.scene = this;
	        AddTemporaryElement( currentButton );
		}

        // Hides the new entry right away if the list is collapsed.
        UpdateExpanded();
	}

	public void ToggleCheckBox( string _value , bool _toggle ) 
	{
		string toggleName = _value + "_toggle";
		// Sets every temporary element with the matching name; "X" marks the box checked and an
		// empty string unchecks it.
		foreach ( UIElement element in temporaryElements ) 
		{
			if ( element.name == toggleName ) 
			{
				if ( _toggle ) 
				{
					element.SetDynamicText( "X" );
				} 
				else 
				{
					element.SetDynamicText( string.Empty );
				}
			}
		}
	}
	
	public virtual void CalculateBoundingBox() 
	{
        Vector3 position = Vector3.zero;			
		// Scene coordinates are offsets from screen center. For example, x -100 with scaleX 2 on a
		// 960-wide screen gives 280. The display box stays at the origin because the matrix
		// carries this translation.
		position.x = boundingBox.x * UIManager.scaleX + UIManager.halfScreenWidth;
		position.y = boundingBox.y * UIManager.scaleY + UIManager.halfScreenHeight;	
	
		float w = boundingBox.width * UIManager.scaleX;
		float h = boundingBox.height * UIManager.scaleY;
		
		displayBoundingBox = new Rect( 0 , 0 , w , h );
		
		CalculateViewBoundingBox();
	
		matrix = Matrix4x4.TRS( position , Quaternion.identity , Vector3.one );	
	}
	
	public virtual void CalculateViewBoundingBox() 
	{
		float maxWidth = 0;
		float maxHeight = 0;
		
		foreach ( UIElement element in temporaryElements ) 
		{
			if ( element == null ) continue;
			
			// The label and arrow are drawn outside the scroll view, so they do not count toward
			// its content size.
			if ( element == currentButton ) continue;
			if ( element == downArrow ) continue;
			
			Rect displayBB = element.displayBoundingBox;
			float curX = displayBB.x + displayBB.width;
			if ( curX > maxWidth ) 
			{
				maxWidth = curX;
			}
			
			float curY = displayBB.y + displayBB.height;
			if ( curY > maxHeight ) 
			{
				maxHeight = curY;
			}
		}

        float viewWidth = maxWidth - 61;
		viewBoundingBox = new Rect( 0 , 0 , viewWidth , maxHeight );
    }
	
	protected override void OnElementAdded() 
	{
		CalculateViewBoundingBox();
	}
	
	public override void Unload() 
	{
		base.Unload();
		
		ClearTemporaryElements();
		// Unload also drops the label reference, so the next AddSelection makes a new one.
		currentButton = null;
		Expanded = false;
		currentYPos = 0;
	}
	
	public override void ClearTemporaryElements() 
	{
		base.ClearTemporaryElements();
		currentYPos = 0;
		Expanded = false;
	}
	
	public override void Load() 
	{		
		base.Load();
		
		scrollPosition = Vector2.zero;
		
		// Templates are matched by this scene's name plus a suffix. The item templates are hidden
		// so that only their clones are shown.
		foreach ( SceneElementInformation item in elements ) 
		{
			UIElement curElement = item.element;
			if ( curElement.name == name + "_downArrow" ) 
			{
				downArrow = (UIButton)curElement;
			} 
			else 
			if ( curElement.name == name + "_selectedItem" ) 
			{
				selectedItemTemplate = (UILabel)curElement;
				selectedItemTemplate.hidden = true;
			}   
			else 
			if ( curElement.name == name + "_unselectedItem" ) 
			{
				unselectedItemTemplate = (UIButton)curElement;
				unselectedItemTemplate.hidden = true;
			}  
			else 
			if ( curElement.name == name + "_background" ) 
			{
				background = (UITexture)curElement;
			}
			else 
			if ( curElement.name == name + "_toggleCheckBox" ) 
			{
				toggleButtonTemplate = (UIButton)curElement;
				toggleButtonTemplate.hidden = true;
			}
		}
	}

	/// <summary>
	/// Builds a new arrow whose Expand event carries this drop-down's name. It reuses the other
	/// drop-down's template and background element objects and takes only its box size, so the
	/// position comes from this instance.
	/// </summary>
	public void CopyFrom( UIDropDown other ) 
	{
		downArrow = (UIButton)UIElement.Create( UIElementType.Button , null );
		downArrow.name = name + "DownArrow";
		downArrow.boundingBox = other.downArrow.boundingBox;
		downArrow.pressEvents.Add( new UIEvent( "Expand" , name ) );
		downArrow.style = other.downArrow.style;
		downArrow.anchor = UIManager.FindAnchor("Center");
		downArrow.CalculateBoundingBox();
		downArrow.scene = this;
		downArrow.hidden = false;
		
		AddElement( downArrow );

		selectedItemTemplate = other.selectedItemTemplate;
		unselectedItemTemplate = other.unselectedItemTemplate;
		toggleButtonTemplate = other.toggleButtonTemplate;
		background = other.background;

		boundingBox.width = other.boundingBox.width;
		boundingBox.height = other.boundingBox.height;
		screenAlignment = other.screenAlignment;
		screenAlignmentOffset = other.screenAlignmentOffset;
		CalculateBoundingBox();
	}
	
	private void UpdateExpanded() 
	{
		// Touches only temporary elements; scene elements such as the arrow keep their own hidden
		// flags.
		if ( Expanded ) 
		{
			foreach ( UIElement element in temporaryElements )
			{
				element.hidden = false;		
			}
		} 
		else 
		{
			foreach ( UIElement element in temporaryElements ) 
			{
				if ( element != currentButton )
				{
					element.hidden = true;
				}
			}
		}
	}

	public string GetValue() 
	{
		if ( currentButton != null ) 
		{
			return currentButton.text;
		}
		return null;
	}

    /// <summary>
    /// Close returns true after closing, while Expand toggles and then also passes the event on to
    /// the base scene.
    /// </summary>
    public override bool ProcessEvent(string _event, string _value, string _value2)
    {
        Debug.Log("[UIDropDown] ProcessEvent: " + _event + " Data:" + _value);
        switch (_event)
        {
            case "Close":
                Expanded = false;
                UpdateExpanded();
                CalculateViewBoundingBox();
                return true;
            case "Expand":
                Expanded = !Expanded;
                UpdateExpanded();
                CalculateViewBoundingBox();
                break;
            // Assumes AddSelection has already created the label.
            case "SetInitialValue":
                currentButton.SetDynamicText(_value);
                Expanded = false;
                UpdateExpanded();
                return true;
            case "Select":
                if (Expanded)
                {
                    currentButton.SetDynamicText(_value);
                    Expanded = false;
                    UpdateExpanded();
                    // Raised through this same method, which passes it to the base scene because
                    // no case here handles it; the value is this drop-down's name.
                    ProcessEvent("DropdownSelectionChanged", name, null);
                    if (SelectingForcesToggleOn)
                    {
                        string toggleName = _value + "_toggle";
                        foreach (UIElement element in temporaryElements)
                        {
                            if (element.name == toggleName)
                            {
                                element.SetDynamicText("X");
                                // Reports "name|value" with "true" as the second value, reaching
                                // the base scene the same way as the selection change.
                                ProcessEvent("DropdownToggleChanged", name + "|" + _value, "true");
                            }
                        }
                    }
                }

                // with pass-through enabled, selecting also lets the event continue to the scene's own handling
                if (!AllowSelectPassThru)
                    return true;
                break;

            case "Toggle":
                // Check boxes respond only while expanded; a Toggle while collapsed goes on to the
                // base scene.
                if (Expanded)
                {
                    string toggleName = _value + "_toggle";
                    foreach (UIElement element in temporaryElements)
                    {
                        if (element.name == toggleName)
                        {
                            string toggled = "false";
                            if (element.text == "X")
                            {
                                element.SetDynamicText(string.Empty);
                            }
                            else
                            {
                                element.SetDynamicText("X");
                                toggled = "true";
                            }
                            // The second value is "true" when the box became checked and "false"
                            // when it was cleared.
                            ProcessEvent("DropdownToggleChanged", name + "|" + _value, toggled);
                        }
                    }
                    return true;
                }
                break;
        }

        return base.ProcessEvent(_event, _value, _value2);
    }

	public override bool UISceneConsumesInput( Vector2 _position ) 
	{
		Rect bRect;
		// When expanded, the hit area is the whole box. When collapsed, it is the label's size
		// plus the arrow's width, starting at the same scaled corner. For example, a label 200
		// wide and an arrow 40 wide at scaleX 1.5 give a 360-wide area.
		if ( Expanded ) 
		{
	        float xPos = boundingBox.x * UIManager.scaleX + UIManager.halfScreenWidth;
    	    float yPos = boundingBox.y * UIManager.scaleY + UIManager.halfScreenHeight;
			float w = boundingBox.width * UIManager.scaleX;
			float h = boundingBox.height * UIManager.scaleY;
			bRect = new Rect( xPos , yPos , w , h );
		}
		else 
		{
	        float xPos = boundingBox.x * UIManager.scaleX + UIManager.halfScreenWidth;
    	    float yPos = boundingBox.y * UIManager.scaleY + UIManager.halfScreenHeight;
			float w = currentButton.boundingBox.width * UIManager.scaleX;
			float h = currentButton.boundingBox.height * UIManager.scaleY;
			bRect = new Rect( xPos , yPos , w , h );
			
			bRect.width += downArrow.boundingBox.width * UIManager.scaleX;
		}
		
		return bRect.Contains(_position);
	}

    public override void Display( bool _allowInput ) 
	{
		// Passes false down so that buttons draw as labels and take no clicks.
		if ( ForceDisableInput ) 
		{
			_allowInput = false;
		}

        if (hidden)
            return;
		
        GUI.matrix = matrix;
	
        Vector3 position = Vector3.zero;			
		position.x = boundingBox.x * UIManager.scaleX + UIManager.halfScreenWidth;
		position.y = boundingBox.y * UIManager.scaleY + UIManager.halfScreenHeight;	
		
        Rect drawRect = displayBoundingBox;

        if (screenAlignment == UIElement.ScreenAlignment.Left)
        {
            // Same edge-alignment rule as UIButton, using the box position computed above in place
            // of an anchor.
            drawRect = new Rect(-position.x + Screen.height * screenAlignmentOffset, displayBoundingBox.y, displayBoundingBox.width, displayBoundingBox.height);
        }
        else if (screenAlignment == UIElement.ScreenAlignment.Right)
        {
            drawRect = new Rect(Screen.width - position.x - displayBoundingBox.width + Screen.height * screenAlignmentOffset, displayBoundingBox.y, displayBoundingBox.width, displayBoundingBox.height);
        }
		
		if ( Expanded && background ) 
		{
			// The drop-down's alignment is pushed onto each part before drawing so that they move
			// together.
			background.screenAlignment = screenAlignment;
			background.screenAlignmentOffset = screenAlignmentOffset;
			background.Display( false , _allowInput );
		}
		
		if ( currentButton && !currentButton.hidden ) 
		{
			currentButton.screenAlignment = screenAlignment;
			currentButton.screenAlignmentOffset = screenAlignmentOffset;
			currentButton.Display( false , _allowInput );
		}
		
		if ( downArrow && !downArrow.hidden ) 
		{
			downArrow.screenAlignment = screenAlignment;
			downArrow.screenAlignmentOffset = screenAlignmentOffset;
			downArrow.Display( false , _allowInput );
		}
		
		if ( Expanded ) 
		{
			Rect rect = drawRect;
			// The scroll area starts below the selected-value label and is shortened by the same
			// height.
			rect.y += selectedItemTemplate.displayBoundingBox.height;
			rect.height -= selectedItemTemplate.displayBoundingBox.height;
			if ( _allowInput ) 
			{
				scrollPosition = GUI.BeginScrollView( rect , scrollPosition , viewBoundingBox );
			} 
			else 
			{
				GUI.BeginScrollView( drawRect , scrollPosition , viewBoundingBox );
			}
		}
	
	    // Scene elements other than the arrow and background, then the visible item clones, are
	    // drawn inside the scroll view when expanded.
	    foreach ( SceneElementInformation item in elements )
    	{	
			if ( item.element.hidden )
				continue;
			
			if ( item.element == downArrow ) 
				continue;
			if ( item.element == background )
				continue;
			
			item.element.Display( false , _allowInput );
		}
		
	    foreach ( UIElement item in temporaryElements )
    	{
			if ( item.hidden )
				continue;
			
			if ( item == currentButton ) 
				continue;
			if ( item == downArrow )
				continue;
			
			item.Display( false , _allowInput );
		}

		if ( Expanded ) 
		{
			// Closes the scroll view opened above under the same Expanded condition.
			GUI.EndScrollView();
		}
	}

    #region FileInterface

    public override bool LoadFromXml( XmlNode _node )
	{
		if ( base.LoadFromXml( _node ) == false )
			return false;
	
        if (_node.Attributes[ "screenAlignment" ] != null ) 
		{
            // System.Enum.Parse throws on a name that is not a ScreenAlignment member.
            screenAlignment = (UIElement.ScreenAlignment)System.Enum.Parse( typeof(UIElement.ScreenAlignment) , _node.Attributes[ "screenAlignment" ].Value );
    	} 
		else 
		{
            screenAlignment = UIElement.ScreenAlignment.None;
		}

        if (_node.Attributes[ "screenAlignmentOffset" ] != null) 
		{
            screenAlignmentOffset = float.Parse( _node.Attributes[ "screenAlignmentOffset" ].Value );
    	} 
		else 
		{
            screenAlignmentOffset = 0;
		}
		

	    // Go through all children nodes		
		foreach ( XmlNode child in _node.ChildNodes ) 
		{					  
			if ( XML.InvalidXmlNode( child , "BoundingBox" ) )
				continue;
						
			if ( XML.NodeContainsRect( child ) == false )
				continue;

			// Only the first BoundingBox child holding a valid rect is used.
			boundingBox = XML.GetRectFromNode( child );
			break;
		}
		
		return true;
	}

    #endregion
}
