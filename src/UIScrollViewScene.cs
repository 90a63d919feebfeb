/*
 * A scene that draws its elements inside a scrollable viewport placed on screen by its own
 * translation matrix. Its bounding box is given in scaled units around the screen centre.
 * CalculateBoundingBox turns it into a matrix position plus a visible rectangle at the origin.
 * CalculateViewBoundingBox grows the content area to the furthest right and bottom edges of all
 * elements and is rerun whenever one is added. Display wraps element drawing in a GUI scroll view,
 * and UISceneConsumesInput reports positions that land on the same screen rectangle.
 */
using UnityEngine;

using System;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;

public class UIScrollViewScene: UIScene
{
	// UIScrollViewScene bounding box
	public Rect boundingBox;
	public Rect displayBoundingBox;
	protected Rect viewBoundingBox;
	
	public UIElement.ScreenAlignment screenAlignment;
	public float screenAlignmentOffset;
	
	protected Vector2 scrollPosition;
	
	protected Matrix4x4 matrix;
	
	// UIScrollViewScene OnStart method
	public override void OnStart()
	{
		type = UISceneType.ScrollView;
	}
	
	// UIScrollViewScene Initialize method
	public override void Initialize()
	{
		base.Initialize();
		CalculateBoundingBox();
		scrollPosition = Vector2.zero;
	}
	
	// UIScrollViewScene CalculateBoundingBox method
	public virtual void CalculateBoundingBox()
	{
		Vector3 position = Vector3.zero;
		// Box coordinates are relative to the screen centre: x of -100 with scaleX 2 and
		// halfScreenWidth 640 places the scene at x 440.
		position.x = boundingBox.x * UIManager.scaleX + UIManager.halfScreenWidth;
		position.y = boundingBox.y * UIManager.scaleY + UIManager.halfScreenHeight;
		
		float displayWidth = boundingBox.width * UIManager.scaleX;
		float displayHeight = boundingBox.height * UIManager.scaleY;
		
		// The rectangle sits at the origin because the matrix built below supplies the position.
		displayBoundingBox = new Rect(0, 0, displayWidth, displayHeight);
		
		CalculateViewBoundingBox();
		
		matrix = Matrix4x4.TRS(position, Quaternion.identity, Vector3.one);
	}
	
	// UIScrollViewScene CalculateViewBoundingBox method
	public virtual void CalculateViewBoundingBox()
	{
		// Starting at zero means content never extends left of or above the origin, so negative
		// element offsets add no scrollable area.
		float maxWidth = 0;
		float maxHeight = 0;
		
		foreach(SceneElementInformation elementInformation in elements)
		{
			if(elementInformation == null || elementInformation.element == null)
				continue;
			
			// Each element's display box is used as it currently stands, so it must already be
			// calculated when this runs.
			Rect elementBoundingBox = elementInformation.element.displayBoundingBox;
			
			float elementMaxWidth = elementBoundingBox.x + elementBoundingBox.width;
			if(elementMaxWidth > maxWidth)
				maxWidth = elementMaxWidth;
			
			float elementMaxHeight = elementBoundingBox.y + elementBoundingBox.height;
			if(elementMaxHeight > maxHeight)
				maxHeight = elementMaxHeight;
		}
		
		foreach(UIElement element in temporaryElements)
		{
			if(element == null)
				continue;
			
			Rect elementBoundingBox = element.displayBoundingBox;
			
			float elementMaxWidth = elementBoundingBox.x + elementBoundingBox.width;
			if(elementMaxWidth > maxWidth)
				maxWidth = elementMaxWidth;
			
			float elementMaxHeight = elementBoundingBox.y + elementBoundingBox.height;
			if(elementMaxHeight > maxHeight)
				maxHeight = elementMaxHeight;
		}
		
		viewBoundingBox = new Rect(0,0,maxWidth,maxHeight);
	}
	
	protected override void OnElementAdded()
	{
		// Keeps the content size in step as AddElement and AddTemporaryElement append, including
		// while XML is loading.
		CalculateViewBoundingBox();
	}
	
	// UIScrollViewScene Load method
	public override void Load()
	{
		base.Load();
		// Every load starts scrolled back to the top-left.
		scrollPosition = Vector2.zero;
	}
	
	// UIScrollViewScene Captures Input method
	public override bool UISceneConsumesInput(Vector2 _position)
	{
		float captureX = boundingBox.x * UIManager.scaleX + UIManager.halfScreenWidth;
		float captureY = boundingBox.y * UIManager.scaleY + UIManager.halfScreenHeight;
		float captureWidth = boundingBox.width * UIManager.scaleX;
		float captureHeight = boundingBox.height * UIManager.scaleY;
		
		// Display draws at the matrix's position plus its shifted rect, so the scene position cancels out
		if(screenAlignment == UIElement.ScreenAlignment.Left)
			captureX = Screen.height * screenAlignmentOffset;
		else if(screenAlignment == UIElement.ScreenAlignment.Right)
			captureX = Screen.width - displayBoundingBox.width + Screen.height * screenAlignmentOffset;
		
		Rect captureBoundingBox = new Rect(captureX, captureY, captureWidth, captureHeight);
		return captureBoundingBox.Contains(_position);
	}
	
	// UIScrollViewScene Display method
	public override void Display(bool _allowInput)
	{
		if(hidden)
			return;
		
		Vector3 position = Vector3.zero;
		position.x = boundingBox.x * UIManager.scaleX + UIManager.halfScreenWidth;
		position.y = boundingBox.y * UIManager.scaleY + UIManager.halfScreenHeight;
		
		Rect displayCalculated = displayBoundingBox;
		if(screenAlignment == UIElement.ScreenAlignment.Left)
			displayCalculated = new Rect(-position.x + Screen.height * screenAlignmentOffset, displayBoundingBox.y, displayBoundingBox.width, displayBoundingBox.height);
		else if(screenAlignment == UIElement.ScreenAlignment.Right)
			displayCalculated = new Rect(Screen.width - position.x - displayBoundingBox.width + Screen.height * screenAlignmentOffset, displayBoundingBox.y, displayBoundingBox.width, displayBoundingBox.height);
		
		
		// Elements are drawn with false for _useAnchor below, so they are placed relative to this
		// matrix and the scroll view rather than their own anchors.
		GUI.matrix = matrix;
		// Touch scrolling is applied even when input is not allowed.
		scrollPosition = InputManager.TouchDeviceScroll(scrollPosition);
		// Without input the view is still drawn at its current position, but any change the GUI
		// reports is discarded.
		if(_allowInput)
			scrollPosition = GUI.BeginScrollView (displayCalculated, scrollPosition, viewBoundingBox);
		else
			GUI.BeginScrollView (displayCalculated, scrollPosition, viewBoundingBox);
		
		// Draw scene elements
		foreach(SceneElementInformation elementInformation in elements)
		{
			if(elementInformation.element.hidden)
				continue;
			
			elementInformation.element.Display(false, _allowInput);
		}
		
		// Draw temporary scene elements
		foreach(UIElement element in temporaryElements)
		{
			if(element.hidden)
				continue;
			
			element.Display(false, _allowInput);
		}
		
		// Must pair with BeginScrollView above; returning between the two would leave the GUI clip
		// unbalanced.
		GUI.EndScrollView();
	}
	
	// UIScrollViewScene Load From XML method
	public override bool LoadFromXml(XmlNode _node)
	{
		// The base loads the element list first, so content size is worked out before boundingBox
		// is read; Initialize recomputes both afterwards.
		if(!base.LoadFromXml(_node))
			return false;
		
		if(_node.Attributes["screenAlignment"]!=null)
			screenAlignment = (UIElement.ScreenAlignment)Enum.Parse(typeof(UIElement.ScreenAlignment), _node.Attributes["screenAlignment"].Value);
		else
			screenAlignment = UIElement.ScreenAlignment.None;
		
		if(_node.Attributes["screenAlignmentOffset"] != null)
			screenAlignmentOffset = float.Parse(_node.Attributes["screenAlignmentOffset"].Value);
		else
			screenAlignmentOffset = 0;
		
		foreach(XmlNode childNode in _node.ChildNodes)
		{
			if(XML.InvalidXmlNode(childNode, "BoundingBox"))
				continue;
			
			if(!XML.NodeContainsRect(childNode))
				continue;
			
			// Only the first BoundingBox child holding a rect is used; without one, boundingBox
			// keeps its previous value.
			boundingBox = XML.GetRectFromNode(childNode);
			break;
		}
		
		return true;
	}
}
