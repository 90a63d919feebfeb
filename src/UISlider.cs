/*
 * A slider element holds a value between a minimum and maximum read from XML. It is drawn
 * horizontally or vertically with Unity's GUI slider, in a box pinned to a screen edge or slot
 * like the other elements.
 */
using UnityEngine;

using System.Xml;

public class UISlider: UIElement
{
	public bool horizontal;
	public float sliderValue;
	public float sliderMinimum;
	public float sliderMaximum;
	
	public override void OnStart()
	{
		type = UIElementType.Slider;
		horizontal = true;
		sliderValue = 0f;
		sliderMinimum = 0f;
		// The range stays zero to zero until LoadFromXml supplies bounds.
		sliderMaximum = 0f;
	}
	
	// UISlider CopyElement method
	public override void CopyInformation(UIElement _element)
	{
		if(_element.type != UIElementType.Slider)
			return;
		
		base.CopyInformation(_element);
	}
	
	public float GetSliderValue()
	{
		return sliderValue;
	}
	
	public override void Display(bool _useAnchor, bool _allowInput)
	{
		if(_useAnchor)
			GUI.matrix = anchor.matrix;
		
		Rect calculateDisplayBoundingBox = displayBoundingBox;
		if(screenAlignment == ScreenAlignment.Left)
			calculateDisplayBoundingBox = new Rect(-anchor.position.x + Screen.height * screenAlignmentOffset, displayBoundingBox.y, displayBoundingBox.width, displayBoundingBox.height);
		else if(screenAlignment == ScreenAlignment.Right)
			calculateDisplayBoundingBox = new Rect(Screen.width - anchor.position.x - displayBoundingBox.width + Screen.height * screenAlignmentOffset, displayBoundingBox.y, displayBoundingBox.width, displayBoundingBox.height);
		else if(screenAlignment == ScreenAlignment.Split && screenAlignmentCount > 0)
		{
			// Screen.width and screenAlignmentCount are ints, so this is integer division.
			float dividedWidth = Screen.width / screenAlignmentCount;
			
			float newPositionX = -anchor.position.x;
			newPositionX += dividedWidth * screenAlignmentSlot;
			newPositionX -= displayBoundingBox.width / 2;
			
			calculateDisplayBoundingBox = new Rect(newPositionX, displayBoundingBox.y, displayBoundingBox.width, displayBoundingBox.height);
		}
		
		float tempSliderValue = 0.0f;
		if(horizontal)
			tempSliderValue = GUI.HorizontalSlider(calculateDisplayBoundingBox, sliderValue, sliderMinimum, sliderMaximum);
		else
			tempSliderValue = GUI.VerticalSlider (calculateDisplayBoundingBox, sliderValue, sliderMinimum, sliderMaximum);
		
		// The slider is still drawn without input, but the value it returns is discarded.
		if(_allowInput)
			sliderValue = tempSliderValue;
	}
	
	public override bool LoadFromXml(XmlNode _node)
	{
		if(!base.LoadFromXml(_node))
			return false;
		
		if(_node.Attributes["horizontal"] != null)
			horizontal = bool.Parse(_node.Attributes["horizontal"].Value);
		
		// A missing bound keeps its earlier value, which is zero after OnStart.
		if(_node.Attributes["minimum"] != null)
			sliderMinimum = float.Parse(_node.Attributes["minimum"].Value);
		
		if(_node.Attributes["maximum"] != null)
			sliderMaximum = float.Parse(_node.Attributes["maximum"].Value);
		
		// Every load starts at the midpoint: a minimum of 0 and a maximum of 10 give 5.
		sliderValue = (sliderMinimum + sliderMaximum) * 0.5f;
		
		return true;
	}
}
