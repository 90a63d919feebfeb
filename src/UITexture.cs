/*
 * An element that draws a region of a texture loaded from Resources, positioned like other
 * elements by its anchor and screen alignment. LoadFromXml reads the texture path and the region,
 * CopyInformation carries both over to a copy, and Display draws only when a texture is present.
 */
using UnityEngine;

using System.Xml;

public class UITexture: UIElement
{
	// UITexture reference
	public Texture2D texture;
	
	// UITexture region to draw from the texture file
	public Rect textureCoordinates = new Rect(0, 0, 1, 1);
	
	// UIElement OnStart method
	public override void OnStart()
	{
		type = UIElementType.Texture;
		hasText = false;
		hasImage = false;
	}
	
	public override void CopyInformation(UIElement _element)
	{
		if(_element.type != UIElementType.Texture)
			return;
		
		base.CopyInformation(_element);
		
		// The type check above guards this cast; an element reporting the Texture type that is not
		// a UITexture would throw here.
		UITexture other = (UITexture)_element;
		// The texture reference is shared with the source element rather than duplicated.
		this.texture = other.texture;
		this.textureCoordinates = other.textureCoordinates;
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
			float dividedWidth = Screen.width / screenAlignmentCount;
			
			float newPositionX = -anchor.position.x;
			newPositionX += dividedWidth * screenAlignmentSlot;
			newPositionX -= displayBoundingBox.width / 2;
			
			calculateDisplayBoundingBox = new Rect(newPositionX, displayBoundingBox.y, displayBoundingBox.width, displayBoundingBox.height);
		}
		
		// Nothing is drawn without a texture. The coordinates are normalised, so the default
		// 0,0,1,1 draws the whole image.
		if(texture != null)
			GUI.DrawTextureWithTexCoords(calculateDisplayBoundingBox, texture, textureCoordinates);
	}
	
	// UIElement Load From XML method
	public override bool LoadFromXml(XmlNode _node)
	{
		if(!base.LoadFromXml(_node))
			return false;
		
		foreach(XmlNode childNode in _node.ChildNodes)
		{
			if(XML.InvalidXmlNode(childNode, null))
				continue;
			
			// Children are read in order, so a later Texture or TextureCoordinates child overrides
			// an earlier one.
			switch(childNode.Name)
			{
				case "Texture":
					if(childNode.Attributes["path"] != null)
					{
						string resourcePath = childNode.Attributes["path"].Value;
						// A missing resource leaves texture null, and a resource that is not a
						// Texture2D makes the cast throw.
						texture = (Texture2D)Resources.Load (resourcePath);
					}
				break;
				case "TextureCoordinates":
					textureCoordinates = XML.GetRectFromNode(childNode);
				break;
			}
		}
		
		return true;
	}
}
