/*
 * Scenes are named groups of shared UI elements. A scene is built by type through Create. It fills
 * its element list from XML by looking up each name in UIManager, and on Load it points every
 * element back at itself and applies the element's stored hidden flag. Each frame, Display and
 * Update walk the visible elements, while ProcessEvent handles show, hide and link events and
 * passes everything else to UIManager. Temporary elements sit in a separate list that Display
 * draws but that Update, hover checks and name lookups never touch. Subclasses change behaviour
 * through OnStart, OnElementAdded and the virtual display, load and input methods.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;

[System.Serializable]
public class UIScene: ScriptableObject
{
	// UIScene Type
	public UISceneType type;
	
	// UIScene Scene hidden field
	public bool hidden;
	
	// UIScene Elements list
	public List<SceneElementInformation> elements;
	
	// UIScene Temporary Elements list
	public List<UIElement> temporaryElements = new List<UIElement>();
	
	// UIScene Static Creation Method
	public static UIScene Create(UISceneType _type)
	{
		// Returns null for any type not listed below, and unlike the overload that takes a name,
		// it sets neither the name nor a bounding box.
		UIScene newScene = null;
		switch(_type)
		{
		case UISceneType.Normal:
			newScene = ScriptableObject.CreateInstance<UIScene>();
			break;
		case UISceneType.DropDown:
			newScene =  ScriptableObject.CreateInstance<UIDropDown>();
			break;
		case UISceneType.ScrollView:
			newScene = ScriptableObject.CreateInstance<UIScrollViewScene>();
			break;
		case UISceneType.ImageSelect:
			newScene = ScriptableObject.CreateInstance<ImageSelectScene>();
			break;
		case UISceneType.PartList:
			newScene = ScriptableObject.CreateInstance<PartListScene>();
			break;
		case UISceneType.FilterScene:
			newScene = ScriptableObject.CreateInstance<FilterScene>();
			break;
		case UISceneType.LoadScene:
			newScene = ScriptableObject.CreateInstance<LoadScene>();
			break;
		case UISceneType.SaveScene:
			newScene = ScriptableObject.CreateInstance<SaveScene>();
			break;
		}
		return newScene;
	}
	
	// UIScene Static Creation Method
	public static UIScene Create(string _name, UISceneType _type, Rect _boundingBox)
	{
		// Only the dropdown, scroll view, image select and part list types take _boundingBox; the
		// other listed types ignore it, and an unlisted type falls through to return null.
		Debug.Log("[UIScene] Create() - Creating scene: " + _name);
		switch(_type)
		{
			case UISceneType.Normal:
				UIScene newScene = ScriptableObject.CreateInstance<UIScene>();
				newScene.name = _name;
				return newScene;
			case UISceneType.FilterScene:
				FilterScene newFilterScene = ScriptableObject.CreateInstance<FilterScene>();
				newFilterScene.name = _name;
				return newFilterScene;
			case UISceneType.DropDown:
				UIDropDown newDropDown = ScriptableObject.CreateInstance<UIDropDown>();
				newDropDown.name = _name;
				newDropDown.boundingBox = _boundingBox;
				return newDropDown;
			case UISceneType.ScrollView:
				UIScrollViewScene newScrollView = ScriptableObject.CreateInstance<UIScrollViewScene>();
				newScrollView.name = _name;
				newScrollView.boundingBox = _boundingBox;
				return newScrollView;
			case UISceneType.ImageSelect:
				ImageSelectScene newImageSelect = ScriptableObject.CreateInstance<ImageSelectScene>();
				newImageSelect.name = _name;
				newImageSelect.boundingBox = _boundingBox;
				return newImageSelect;
			case UISceneType.PartList:
				PartListScene newPartList = ScriptableObject.CreateInstance<PartListScene>();
				newPartList.name = _name;
				newPartList.boundingBox = _boundingBox;
				return newPartList;
			case UISceneType.LoadScene:
				LoadScene newLoadScene = ScriptableObject.CreateInstance<LoadScene>();
				newLoadScene.name = _name;
				return newLoadScene;
			case UISceneType.SaveScene:
				SaveScene newSaveScene = ScriptableObject.CreateInstance<SaveScene>();
				newSaveScene.name = _name;
				return newSaveScene;
		}
		return null;
	}
	
	// UIScene OnEnable method
	public void OnEnable()
	{
		// OnEnable runs on every enable, so type and the element list are reset each time; setting
		// type before OnStart lets a subclass overwrite it there, as the scroll view does.
		type = UISceneType.Normal;
		elements = new List<SceneElementInformation>();
		OnStart();
	}
	
	// UIScene OnStart method
	public virtual void OnStart()
	{
	}
	
	// UIScene Initialize method
	public virtual void Initialize()
	{
		hidden = true;
	}
	
	// Check for mouse hover on scene that is not a scroll view
	public bool MouseHoverInScene()
	{	
		// Only persistent elements are tested, so temporary elements and gaps between elements
		// never count as hover.
		foreach(SceneElementInformation elementInformation in elements)
		{
			// Check hover position
			Rect boundingBox = elementInformation.element.GetScreenBoundingBox();
			if(boundingBox.Contains(InputManager.mousePosition))
				return true;
		}
		
		// Hover position wasn't found in any element
		return false;
	}
	
	// UIScene AddElement method
	public SceneElementInformation AddElement(UIElement _element, bool _hidden = false)
	{
		if(_element == null)
			return null;
		
		// The element's scene field is not set here; Load assigns it, so an element added after
		// Load keeps its previous scene reference until the next Load.
		SceneElementInformation newElementInformation = new SceneElementInformation(_element, _hidden);
		elements.Add(newElementInformation);
		// Hook for subclasses; the scroll view uses it to regrow its scrollable content area.
		OnElementAdded();
		
		return newElementInformation;
	}
	
	// Performed when an element is added to the scene
	protected virtual void OnElementAdded()
	{
	}
	
	// UIScene AddTemporaryElement method
	public void AddTemporaryElement(UIElement _element)
	{
		if(_element == null)
			return;
		
		// Temporary elements never pass through Load, so their scene reference and bounding box
		// are set here at once.
		_element.scene = this;
		_element.CalculateBoundingBox();
		
		temporaryElements.Add(_element);
		OnElementAdded();
	}
	
	// UIScene ClearTemporaryElements method
	public virtual void ClearTemporaryElements()
	{
		// Only the list is emptied and OnElementAdded is not called, so a scroll view's content
		// size keeps the extent it had before clearing.
		temporaryElements.Clear();
	}
	
	// UIScene Load method
	public virtual void Load()
	{
		Debug.Log("[UIScene] Loading scene: " + name);
		foreach(SceneElementInformation elementInformation in elements)
		{
			// Each load reapplies the hidden flag read from XML, so runtime Show or Hide changes
			// do not survive an unload and reload.
			elementInformation.element.hidden = elementInformation.hidden;
			elementInformation.element.scene = this;
		}
	}
	
	// UIScene Unload method
	public virtual void Unload()
	{
		Debug.Log("[UIScene] Unloading scene: " + name);
	}
	
	// UIScene Captures Input method - default to false
	public virtual bool UISceneConsumesInput(Vector2 _position)
	{
		// Base scenes never claim input; the scroll view overrides this with its screen rectangle.
		return false;
	}
	
	// UIScene Display method
	public virtual void Display(bool _allowInput)
	{
		if(hidden || elements == null)
			return;
		
		// Draw scene elements
		foreach(SceneElementInformation elementInformation in elements)
		{
			if(elementInformation.element.hidden)
				continue;
			
			// Passing true makes each element apply its own anchor matrix, whereas the scroll view
			// passes false to draw inside its viewport.
			elementInformation.element.Display(true, _allowInput);
		}
		
		// Draw temporary scene elements
		foreach(UIElement element in temporaryElements)
		{
			if(element.hidden)
				continue;
			
			element.Display(true, _allowInput);
		}
	}
	
	// UIScene Update method
	public virtual void Update()
	{
		// Temporary elements are drawn by Display but are not updated here.
		if(hidden || elements == null)
			return;
		
		// Update scene elements
		foreach(SceneElementInformation elementInformation in elements)
		{
			if(elementInformation.element.hidden)
				continue;
			
			elementInformation.element.Update();
		}
	}
	
	// Allow scene to process event
	public virtual bool ProcessEvent(string _event, string _value, string _value2 = null)
	{
		Debug.Log("[UIScene] Processing Event: " + _event + " Data: " + _value);
		// Show, Hide and ToggleHidden act on every element whose name exactly matches _value, and
		// they return true even when nothing matches.
		switch(_event)
		{
		case "ToggleHidden":
			Debug.Log("[UIScene] Toggle Hide Event");
			foreach(SceneElementInformation elementInformation in elements)
			{
				if(elementInformation.element.name.Equals(_value))
					elementInformation.element.hidden = !elementInformation.element.hidden;
			}
			return true;
		case "Hide":
			Debug.Log("[UIScene] Hide Event");
			foreach(SceneElementInformation elementInformation in elements)
			{
				if(elementInformation.element.name.Equals(_value))
					elementInformation.element.hidden = true;
			}
			return true;
		case "Show":
			Debug.Log("[UIScene] Show Event");
			foreach(SceneElementInformation elementInformation in elements)
			{
				if(elementInformation.element.name.Equals(_value))
					elementInformation.element.hidden = false;
			}
			return true;
		case "LaunchDealerLink":
			// _value must hold at least six comma-separated parts or the indexing throws; part 4
			// is also opened as a URL.
			string[] splytDealerArguments = _value.Split(new char[]{','});
			SplytUtils.LaunchDealerLink(splytDealerArguments[0], splytDealerArguments[1], splytDealerArguments[2], splytDealerArguments[3], splytDealerArguments[4], splytDealerArguments[5]);
			WebUtils.OpenUrl(splytDealerArguments[4], null, false);
			return true;
		case "LaunchURL":
			// The third argument is true here but false for the two link events beside this one.
			WebUtils.OpenUrl(_value, null, true);
			return true;
		case "LaunchAdLinkURL":
			// _value needs at least two comma-separated parts; the second is both recorded and
			// opened as a URL.
			string[] splytAdArguments = _value.Split(new char[]{','});
			SplytUtils.LaunchAdLink(splytAdArguments[0], splytAdArguments[1]);
			WebUtils.OpenUrl(splytAdArguments[1], null, false);
			return true;
		}
		// Events the scene does not handle fall through to UIManager, and its result is returned.
		return UIManager.ProcessEvent(_event, _value, _value2);
	}
	
	// UIScene GetUIElement method for scripting
	public UIElement GetUIElement(string _value)
	{
		// The first element with an exactly matching name wins; temporary elements are not
		// searched, and a miss returns null.
		foreach(SceneElementInformation elementInformation in elements)
		{
			if(elementInformation.element.name.Equals(_value))
				return elementInformation.element;
		}
		
		return null;
	}
	
	// UIScene Load From XML method
	public virtual bool LoadFromXml(XmlNode _node)
	{
		// Discard any nodes without a scene name
		if(_node.Attributes["name"] == null)
			return false;
		
		// Get Name
		name = _node.Attributes["name"].Value;
		
		// Check for elements
		foreach(XmlNode childNode in _node.ChildNodes)
		{
			if(XML.InvalidXmlNode(childNode, "UIElement"))
				continue;
			
			if(childNode.Attributes["name"] == null)
				continue;
			
			string elementName = childNode.Attributes["name"].Value;
			
			bool hidden = false;
			// Only the exact text True marks the element hidden; values such as true or 1 leave it
			// visible.
			if(childNode.Attributes["hidden"] != null)
				hidden = childNode.Attributes["hidden"].Value.Equals("True");
			
			// The scene keeps a reference to an element found by name in UIManager rather than
			// building its own.
			UIElement foundElement = UIManager.FindElement(elementName, null);
			
			// If the element is not null then add it to the scene
 			if(foundElement != null)
				AddElement(foundElement, hidden);
			else
				Debug.LogWarning("[UIScene] Could not find element (" + elementName + ") in list of elements");
		}
		
		// A node with a name counts as loaded even when some or all of its elements could not be
		// found.
		return true;
	}
}
