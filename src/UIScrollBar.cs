/*
 * A scroll bar element keeps a scroll offset along one axis and draws it with Unity's
 * immediate-mode scrollbar. The box can be pinned to the screen's left or right edge or to an
 * evenly spaced slot. SetScrollBarInformation sizes the range from a visible box and a content
 * box, and GetScrollPercent turns the offset into a fraction of the scrollable distance.
 */
using UnityEngine;

using System;
using System.Xml;

public class UIScrollBar: UIElement
{
	public bool horizontal;
	public float scrollValue;
	public float scrollMinimum;
	public float scrollMaximum;
	public float scrollTotal;
	public float scrollBarSize;
	
	public override void OnStart()
	{
		type = UIElementType.ScrollBar;
		horizontal = true;
	}
	
	public override void Initialize()
	{
		base.Initialize();
		
		// The offset is reset through InputManager, and only the x component is kept, even for a
		// vertical bar.
		scrollValue = InputManager.ResetScrollPosition(new Vector2(scrollValue, 0)).x;
		InputManager.SetupTouch(0,1);
	}
	
	// UIScrollBar CopyElement method
	public override void CopyInformation(UIElement _element)
	{
		if(_element.type != UIElementType.ScrollBar)
			return;
		
		base.CopyInformation(_element);
	}
	
	public void SetScrollBarInformation(Rect _displayBoundingBox, Rect _viewBoundingBox)
	{
		scrollValue 	= 0.0f;
		scrollMinimum 	= 0.0f;
		
		if(horizontal)
		{
			scrollMaximum 	= _viewBoundingBox.width;
			scrollBarSize 	= _displayBoundingBox.width;
		}
		else
		{
			scrollMaximum 	= _viewBoundingBox.height;
			scrollBarSize 	= _displayBoundingBox.height;
		}
		
		// This is the scrollable distance: with a content width of 800 and a visible width of 200,
		// scrollTotal is 600.
		scrollTotal = scrollMaximum - scrollMinimum - scrollBarSize;
	}
	
	public float GetScrollValue()
	{
		return scrollValue;
	}
	
	public float GetScrollPercent()
	{
		// Content no larger than the view leaves scrollTotal at zero or below, so the percent is
		// pinned to zero instead of dividing.
		if(scrollTotal <= 0.0f)
			return 0.0f;
		
		// Continuing the example, a scrollValue of 300 over a scrollTotal of 600 returns 0.5.
		return (scrollValue / scrollTotal);
	}
	
	public Vector2 UpdateScrollVector(Vector2 _scrollPosition)
	{
		if(horizontal)
			_scrollPosition.x = scrollValue;
		else
			_scrollPosition.y = scrollValue;
		
		return _scrollPosition;
	}
	
	public void SetScrollValue(Vector2 _scrollPosition)
	{
		if(horizontal)
			scrollValue = _scrollPosition.x;
		else
			scrollValue = _scrollPosition.y;
	}
	
	public override void Display(bool _useAnchor, bool _allowInput)
	{
		if(_useAnchor)
			GUI.matrix = anchor.matrix;
		
		Rect calculateDisplayBoundingBox = displayBoundingBox;
		// anchor.position.x is subtracted so that, under the anchor matrix, the box lands
		// Screen.height * screenAlignmentOffset from the chosen screen edge.
		if(screenAlignment == ScreenAlignment.Left)
			calculateDisplayBoundingBox = new Rect(-anchor.position.x + Screen.height * screenAlignmentOffset, displayBoundingBox.y, displayBoundingBox.width, displayBoundingBox.height);
		else if(screenAlignment == ScreenAlignment.Right)
			calculateDisplayBoundingBox = new Rect(Screen.width - anchor.position.x - displayBoundingBox.width + Screen.height * screenAlignmentOffset, displayBoundingBox.y, displayBoundingBox.width, displayBoundingBox.height);
		else if(screenAlignment == ScreenAlignment.Split && screenAlignmentCount > 0)
		{
			// Screen.width and screenAlignmentCount are both ints, so this divides as integers:
			// 1280 over 3 gives 426, and slot 1 then centres the box on x 426.
			float dividedWidth = Screen.width / screenAlignmentCount;
			
			float newPositionX = -anchor.position.x;
			newPositionX += dividedWidth * screenAlignmentSlot;
			newPositionX -= displayBoundingBox.width / 2;
			
			calculateDisplayBoundingBox = new Rect(newPositionX, displayBoundingBox.y, displayBoundingBox.width, displayBoundingBox.height);
		}
		
		// Touch scrolling goes through the x component whatever the orientation, and it applies
		// even when input is not allowed.
		scrollValue = InputManager.TouchDeviceScroll(new Vector2(scrollValue, 0)).x;
		
		float tempScrollValue = scrollValue;
		if(horizontal)
			tempScrollValue = GUI.HorizontalScrollbar(calculateDisplayBoundingBox, scrollValue, scrollBarSize, scrollMinimum, scrollMaximum);
		else
			tempScrollValue = GUI.VerticalScrollbar (calculateDisplayBoundingBox, scrollValue, scrollBarSize, scrollMinimum, scrollMaximum);
		
		// Without input the bar is still drawn, but the value the GUI call returns is discarded.
		if(_allowInput)
			scrollValue = tempScrollValue;
	}
	
	public override bool LoadFromXml(XmlNode _node)
	{
		if(!base.LoadFromXml(_node))
			return false;
		
		if(_node.Attributes["horizontal"] != null)
			horizontal = bool.Parse(_node.Attributes["horizontal"].Value);
		
		// Missing alignment attributes reset to their defaults rather than keeping values from an
		// earlier load.
		if(_node.Attributes["screenAlignment"] != null)
			screenAlignment = (ScreenAlignment)Enum.Parse(typeof(ScreenAlignment), _node.Attributes["screenAlignment"].Value);
		else
			screenAlignment = ScreenAlignment.None;
		
		if(_node.Attributes["screenAlignmentOffset"] != null)
			screenAlignmentOffset = float.Parse(_node.Attributes["screenAlignmentOffset"].Value);
		else
			screenAlignmentOffset = 0;
		
		if(_node.Attributes["screenAlignmentCount"] != null)
			screenAlignmentCount = int.Parse(_node.Attributes["screenAlignmentCount"].Value);
		else
			screenAlignmentCount = 0;
		
		if(_node.Attributes["screenAlignmentSlot"] != null)
			screenAlignmentSlot = int.Parse(_node.Attributes["screenAlignmentSlot"].Value);
		else
			screenAlignmentSlot = 0;
		
		return true;
	}
}
