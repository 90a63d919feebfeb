/*
 * Draws a clickable GUI button from a GUIContent and style, and sends its press events to the
 * owning scene after the frame ends. LoadFromXml reads an optional click sound path and a list of
 * name/value events; Initialize then falls back to a default sound and copies the text into the
 * content. Display moves the draw rectangle for left, right or split screen alignment and scales
 * the content offset to the resolution. On a click it flips an optional toggle state, plays the
 * sound and starts SendEvents.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;


public class UIButton : UIElement
{
	public List< UIEvent >	pressEvents; 
	public AudioClip 		_ButtonClick = null;
    public bool 			Toggle_Button = false;
    public bool 			Toggle_CanOff = true;
    /// <summary>
    /// Used only by toggle buttons; SetToggleState swaps the style to match it.
    /// </summary>
    private bool 			_toggleState = false;
    public GUIContent 		content; // This is the full content for the button which includes the text

    private string 			ButtonClickSoundName = "Audio/button-10";
	
	
	public override void OnStart()
	{
		type = UIElementType.Button;		
		content = new GUIContent();
		pressEvents = new List< UIEvent >();
    }

    public override void Initialize()
    {
        base.Initialize();

        if (_ButtonClick == null)
            _ButtonClick = Resources.Load(ButtonClickSoundName) as AudioClip;
		
		content.text = text;
    }

    // Copies all the variables from given element into us
    public override void CopyInformation( UIElement _element )
	{
		if ( _element.type != UIElementType.Button )
			return;

		base.CopyInformation( _element );

		UIButton button = (UIButton)_element;

		_ButtonClick = button._ButtonClick;
        // Builds fresh UIEvent objects from name and value so the two buttons do not share event
        // instances; relies on pressEvents having been created in OnStart.
        pressEvents.Clear();
        foreach (UIEvent pressEvent in button.pressEvents)
        {
            UIEvent newEvent = new UIEvent(pressEvent.name, pressEvent.value);
            pressEvents.Add(newEvent);
        }
	}
	
	public override void SetDynamicText( string _value ) 
	{
		if ( dynamicText ) 
		{
			text = _value;
			content.text = text;
		}
	}

    public override void Display(bool _useAnchor, bool _allowInput)
    {
        Rect drawRect = displayBoundingBox;

        if (screenAlignment == ScreenAlignment.Left)
        {
            // GUI.matrix translates by the anchor position, so subtracting anchor.position.x puts
            // the rectangle at the screen's left edge, offset by a fraction of screen height.
            drawRect = new Rect(-anchor.position.x + Screen.height * screenAlignmentOffset, displayBoundingBox.y, displayBoundingBox.width, displayBoundingBox.height);
        }
        else if (screenAlignment == ScreenAlignment.Right)
        {
            drawRect = new Rect(Screen.width - anchor.position.x - displayBoundingBox.width + Screen.height * screenAlignmentOffset, displayBoundingBox.y, displayBoundingBox.width, displayBoundingBox.height);
        }
        else if (screenAlignment == ScreenAlignment.Split && screenAlignmentCount > 0)
        {
            // Splits the screen width into equal slots. For example, width 960 with 3 slots gives
            // 320, and slot 1 centers the button on screen x 320 by subtracting half its width.
            float width = Screen.width / screenAlignmentCount;

            float posX = -anchor.position.x;
            posX += (width * screenAlignmentSlot);
            posX -= displayBoundingBox.width / 2f;

            drawRect = new Rect(posX, displayBoundingBox.y, displayBoundingBox.width, displayBoundingBox.height);
        }

        if (_useAnchor) //we need to set the gui matrix to use this elements anchor
            GUI.matrix = anchor.matrix;

        // Keeps the content offset by the same percentage based on the screen resolution
        float heightScale = (float)Screen.height / 600f;
        float widthScale = ((float)Screen.width / 960f);

        // Scales against a 960 by 600 reference: at 1920 by 1200, a stored offset of (10, 5)
        // becomes (20, 10).
        style.contentOffset = new Vector2(storedContentOffset.x * widthScale, storedContentOffset.y * heightScale);

        if (_allowInput == false)		//We just want to display the GUI with no input (ignored)
            GUI.Label(drawRect, content, style);

        else if (GUI.Button(drawRect, content, style))
        {
            Debug.Log("[UIButton] Pressed button " + name + " Press Events: " + pressEvents.Count);

            if (Toggle_Button)
            {
                // XOR flips the state. If the flip would turn it off and Toggle_CanOff is false,
                // it is forced back on, so such a button stays on once pressed.
                _toggleState ^= true;
                if (_toggleState == false && !Toggle_CanOff)
                    _toggleState = true;

                SetToggleState(_toggleState);

            }
	
			
            if (_ButtonClick != null)
                Camera.main.GetComponent<AudioSource>().PlayOneShot(_ButtonClick);
						
			if ( pressEvents.Count > 0 ) ModeManager.Coroutine( SendEvents() );		

        }

    }

    public void SetToggleState(bool _value)
    {
        if (_value)
        {
            // When on, every state uses the stored active look, so the button appears held down.
            style.normal = storedStyle.active;
            style.hover = storedStyle.active;
            style.active = storedStyle.active;
        }
        else
        {
            style.normal = storedStyle.normal;
            style.hover = storedStyle.hover;
            style.active = storedStyle.active;
        }
    }
	
	//	we need a coroutine so that the mouseup event happens before the ui is potentially deleted
	public IEnumerator SendEvents()
	{
		yield return new WaitForEndOfFrame();
		
		foreach ( UIEvent pressEvent in pressEvents )
		{			

            Debug.Log("[UIButton] Button " + name + " Press Event: " + pressEvent.ToString());
			// Each event goes to the owning scene in list order, with no second value.
			scene.ProcessEvent( pressEvent.name , pressEvent.value , null );

		}


	}

    #region FileInterface

	public override bool LoadFromXml( XmlNode _node )
	{
		if ( base.LoadFromXml( _node ) == false )
			return false;

	    // Go through all children nodes		
		foreach ( XmlNode child in _node.ChildNodes ) 
		{						

			if ( XML.InvalidXmlNode( child , null ) )
				continue;

			if( child.Name.Equals("ButtonSounds") ) 
			{
                LoadButtonSoundInformation(child);
			}
			else 
			if( child.Name.Equals("PressEvents") ) 
			{
                LoadEventInformation(child);
			}
		}

		return true;
	}
	
	public void LoadEventInformation( XmlNode _node )
	{
		foreach ( XmlNode child in _node.ChildNodes ) 
		{						
			if ( XML.InvalidXmlNode( child , "Event" ) )
				continue;

			// Events missing either attribute are skipped rather than failing the whole load.
			if ( child.Attributes[ "name" ] == null || child.Attributes[ "value" ] == null )
				continue;

		  	UIEvent tempEvent = new UIEvent( child.Attributes[ "name" ].Value , child.Attributes[ "value" ].Value );
			
			pressEvents.Add(tempEvent);
		}		 
	}

	public void LoadButtonSoundInformation( XmlNode _node )
	{
		if ( _node.Attributes[ "path" ] != null )
		{
			string path = _node.Attributes[ "path" ].Value;
	
			// If the path does not resolve to an AudioClip, the result is null and Display plays
			// no click.
			_ButtonClick = Resources.Load(path) as AudioClip;
		}
	}

    #endregion
}
