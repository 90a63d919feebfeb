using System;
using UnityEngine;

/// <summary>
/// The UILabel is the representation of a label - displaying text, no 
/// user interaction, just displaying an image and some text.
/// </summary>
public class UILabel : UIElement
{
	public UILabel()
	{
		
	}
	
	public GUIContent content;
	
	public override void OnStart()
	{
		type		= UIElementType.Label;
		content		= new GUIContent();
	}
	
	public override void Initialize()
	{
		base.Initialize();

		// content is created in OnStart, so text has to be copied into it again after loading.
		content.text	= text;
	}
	
	public override void CopyInformation(UIElement _element)
	{
		// Copying from any other element type is ignored, so no fields change.
		if (_element.type != UIElementType.Label)	{ return; }
		base.CopyInformation(_element);
	}
	
	public override void SetDynamicText(string _value)
	{
		// Non-dynamic labels keep the text they loaded from XML.
		if (dynamicText)
		{
			text			= _value;
			content.text	= text;
		}
	}
	
	/// This function should be called whenever we change the width of a label - this will resize
	/// it accordingly and we can compensate such as moving the element up or down, or
	/// whatever based on those needs (this case is specifically for the donation amount
	/// label to center it underneath the avatar).  It should be safe to call this whenever we change
	/// the width, but it might not be preferable (as it would be more expensive)
	public void RecalculateHeight()
	{
		// The width stays fixed and only the height follows the wrapped text of content, so
		// content.text must be set before this is called.
		displayBoundingBox.height = style.CalcHeight(content, displayBoundingBox.width);
	}
	
	
	public override void Display(bool _useAnchor, bool _allowInput)
	{
		// Create local version of display bounding box to ensure it displays
		// properly, even if we change it on the fly
		Rect bb = displayBoundingBox;
		
		if (this.screenAlignment == UIElement.ScreenAlignment.Left)
		{
			// Subtracting the anchor position cancels the anchor translation applied through
			// GUI.matrix, so x becomes an absolute screen position.
			bb = new Rect(-anchor.position.x + Screen.height*screenAlignmentOffset,
						  displayBoundingBox.y,
						  displayBoundingBox.width,
						  displayBoundingBox.height);
		}
		else if (this.screenAlignment == UIElement.ScreenAlignment.Right)
		{
			// Right alignment measures from the right screen edge, and subtracting the width keeps
			// the label's right side at that edge; the offset is a fraction of screen height, not
			// width.
			bb = new Rect(Screen.width - anchor.position.x - displayBoundingBox.width + Screen.height*screenAlignmentOffset,
						  displayBoundingBox.y,
						  displayBoundingBox.width,
						  displayBoundingBox.height);
		}
		else if (this.screenAlignment == UIElement.ScreenAlignment.Split)
		{
			// A count of zero leaves the anchored box unchanged and avoids division by zero.
			if (screenAlignmentCount > 0)
			{
				// Figure out the width of each hypothetical column on the screen
				float xPerCol = Screen.width/screenAlignmentCount;
				// With a count of 4 on a 960 wide screen, each column is 240 wide, and slot 1
				// centres the label at x = 240 minus half its width.
				float centerX = 0 - anchor.position.x;
				centerX += xPerCol * screenAlignmentSlot;
				centerX -= displayBoundingBox.width/2;
				
				bb = new Rect(centerX,
							  displayBoundingBox.y, 
							  displayBoundingBox.width, 
							  displayBoundingBox.height);
			}
		}
		
		if (_useAnchor)
		{
			GUI.matrix = anchor.matrix;
		}
		
		// Text offsets are authored for a 960x600 screen and scaled per axis, so on a 1920x1200
		// screen an XML offset of (10, 5) is drawn at (20, 10).
		float heightScale	= ((float) Screen.height)/600.0f;
		float widthScale	= ((float) Screen.width)/960.0f;
		
		// This rebuilds the offset from storedContentOffset every frame rather than scaling
		// style.contentOffset, so repeated calls never compound the scale.
		style.contentOffset = new Vector2(storedContentOffset.x * widthScale, storedContentOffset.y * heightScale);
		
		GUI.Label(bb, content, style);
	}
}
