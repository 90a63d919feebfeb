/*
 * Defines the shared base for the UI elements, built as a ScriptableObject through the Create
 * factory, which picks a subclass by UIElementType. Unity runs OnEnable on each new instance, and
 * it gives the element its own GUIStyle before the subclass OnStart hook sets the type.
 * LoadFromXml then fills the name, the screen alignment, the bounding box and the anchor, and
 * passes Text and Image children into that style. Initialize must run after an anchor is set,
 * because it builds displayBoundingBox through the anchor and then copies the loaded style into
 * storedStyle.
 */
using System;
using System.Xml;
using UnityEngine;

/// <summary>
/// Base class for every element of the user interface - holds the bounding box,
/// anchor, alignment, style and the text/image information loaded from XML.
/// </summary>
public class UIElement : ScriptableObject
{
	/// <summary>
	/// Any value except None makes GetScreenBoundingBox replace the box's x; the y position is
	/// never changed by alignment.
	/// </summary>
	public enum ScreenAlignment
	{
		None	= 0,
		Left	= 1,
		Right	= 2,
		Split	= 3,
	}
	
	/// <summary>
	/// Placeholder held in text when the XML marks the text dynamic, until SetDynamicText replaces
	/// it.
	/// </summary>
	public const string DYNAMIC_TEXT = "Dynamic Text";
	
	public UIScene				scene;
	public UIAnchor				anchor;
	/// <summary>
	/// Raw rectangle read from XML; displayBoundingBox is the version that CalculateBoundingBox
	/// derives from it through the anchor.
	/// </summary>
	public Rect					boundingBox;
	public Rect					displayBoundingBox;
	protected bool				isHidden;
	public UIElementType		type;
	public GUIStyle				style;
	public GUIStyle				storedStyle;
	public bool					hasText;
	public ScreenAlignment		screenAlignment;
	/// <summary>
	/// Multiplied by Screen.height, so 0.05 on a 600-pixel-high screen shifts the element 30
	/// pixels.
	/// </summary>
	public float				screenAlignmentOffset;
	/// <summary>
	/// Number of equal columns and the column index used by Split alignment; the slot is multiplied
	/// by the column width, so slot 0 centres on the left edge.
	/// </summary>
	public int					screenAlignmentCount;
	public int					screenAlignmentSlot;
	public bool					dynamicText;
	public string				text;
	public FontManager.FONT_NAMES	selectedFont;
	public FontManager.FONT_SIZES	selectedFontSize;
	public bool					hasImage;
	public bool					dynamicImages;
	public bool					consumesInput;
	/// <summary>
	/// Unscaled offset from XML; UILabel rescales it to the screen size on every Display.
	/// </summary>
	public Vector2				storedContentOffset = Vector2.zero;
	
	public UIElement()
	{
		
	}
	
	public virtual bool hidden
	{
		get { return isHidden; }
		set { isHidden = value; }
	}
	
	/// <summary>
	/// Each alignment first sets x relative to the anchor by subtracting anchor.position.x, and
	/// then the anchor position is added back. For example, with Right alignment, Screen.width 960,
	/// a box 200 wide and an offset of 0, the result is screen x 760.
	/// </summary>
	public Rect GetScreenBoundingBox()
	{
		Rect screenBox = new Rect(displayBoundingBox);
		
		switch (screenAlignment)
		{
			case ScreenAlignment.Left:
				screenBox.x = -anchor.position.x + Screen.height*screenAlignmentOffset;
				break;
			case ScreenAlignment.Right:
				screenBox.x = Screen.width - anchor.position.x - displayBoundingBox.width + Screen.height*screenAlignmentOffset;
				break;
			case ScreenAlignment.Split:
				// A count of 0 skips the division and leaves x at displayBoundingBox.x.
				if (screenAlignmentCount > 0)
				{
					// The integer division truncates before the conversion to float: with
					// Screen.width 960, a count of 4, slot 1 and a width of 100, xPerCol is 240
					// and the final x is 190.
					float xPerCol = Screen.width/screenAlignmentCount;
					float centerX = 0 - anchor.position.x;
					centerX += xPerCol * screenAlignmentSlot;
					centerX -= displayBoundingBox.width/2;
					screenBox.x = centerX;
				}
				break;
			case ScreenAlignment.None:
				break;
		}
		
		screenBox.x += anchor.position.x;
		screenBox.y += anchor.position.y;
		
		return screenBox;
	}
	
	/// <summary>
	/// Returns null for any type not in the switch; the Unity default name is kept when _name is
	/// null.
	/// </summary>
	public static UIElement Create(UIElementType _type, string _name = null)
	{
		UIElement element = null;
		
		switch (_type)
		{
			case UIElementType.Label:		element = ScriptableObject.CreateInstance<UILabel>();		break;
			case UIElementType.Button:		element = ScriptableObject.CreateInstance<UIButton>();		break;
			case UIElementType.TextField:	element = ScriptableObject.CreateInstance<UITextField>();	break;
			case UIElementType.ScrollBar:	element = ScriptableObject.CreateInstance<UIScrollBar>();	break;
			case UIElementType.Animation:	element = ScriptableObject.CreateInstance<UIAnimation>();	break;
			case UIElementType.Slider:		element = ScriptableObject.CreateInstance<UISlider>();		break;
			case UIElementType.Texture:		element = ScriptableObject.CreateInstance<UITexture>();		break;
		}
		
		if (element == null)	{ return null; }
		
		if (_name != null)
		{
			element.name = _name;
		}
		
		return element;
	}
	
	/// <summary>
	/// Sets the raw box and the anchor but does not call Initialize, so displayBoundingBox stays
	/// empty until Initialize runs.
	/// </summary>
	public static UIElement Create(UIElementType _type, string _name, float _x, float _y, float _width, float _height, UIAnchor _anchor)
	{
		UIElement element = null;
		
		switch (_type)
		{
			case UIElementType.Label:		element = ScriptableObject.CreateInstance<UILabel>();		break;
			case UIElementType.Button:		element = ScriptableObject.CreateInstance<UIButton>();		break;
			case UIElementType.TextField:	element = ScriptableObject.CreateInstance<UITextField>();	break;
			case UIElementType.ScrollBar:	element = ScriptableObject.CreateInstance<UIScrollBar>();	break;
			case UIElementType.Animation:	element = ScriptableObject.CreateInstance<UIAnimation>();	break;
			case UIElementType.Slider:		element = ScriptableObject.CreateInstance<UISlider>();		break;
			case UIElementType.Texture:		element = ScriptableObject.CreateInstance<UITexture>();		break;
		}
		
		if (element == null)	{ return null; }
		
		element.name			= _name;
		element.boundingBox		= new Rect(_x, _y, _width, _height);
		element.anchor			= _anchor;
		
		return element;
	}
	
	/// <summary>
	/// Runs when CreateInstance builds the object, so the style exists and the subclass has set its
	/// type before any XML loading; the button-only colours and textures depend on that type.
	/// </summary>
	public void OnEnable()
	{
		style = new GUIStyle();
		OnStart();
	}
	
	public virtual void OnStart()
	{
		
	}
	
	/// <summary>
	/// Throws if anchor is still null; storedStyle is a snapshot of the style as it stands at this
	/// call.
	/// </summary>
	public virtual void Initialize()
	{
		CalculateBoundingBox();
		storedStyle = new GUIStyle(style);
	}
	
	public void CalculateBoundingBox()
	{
		displayBoundingBox = anchor.CreateDisplayBoundingBox(boundingBox);
	}
	
	/// <summary>
	/// Style members are copied one by one into this element's own GUIStyle, so the two elements do
	/// not share a style object; the focused state, the name and the screen alignment fields are
	/// not copied.
	/// </summary>
	public virtual void CopyInformation(UIElement _element)
	{
		boundingBox			= _element.boundingBox;
		anchor				= _element.anchor;
		displayBoundingBox	= _element.displayBoundingBox;
		consumesInput		= _element.consumesInput;
		// Assigned through the virtual property, so a subclass override of hidden runs here too.
		hidden				= _element.hidden;
		hasText				= _element.hasText;
		dynamicText			= _element.dynamicText;
		hasImage			= _element.hasImage;
		dynamicImages		= _element.dynamicImages;
		selectedFont		= _element.selectedFont;
		selectedFontSize	= _element.selectedFontSize;
		text				= _element.text;
		
		style.alignment				= _element.style.alignment;
		style.border				= _element.style.border;
		style.clipping				= _element.style.clipping;
		style.contentOffset			= _element.style.contentOffset;
		style.font					= _element.style.font;
		style.fontSize				= _element.style.fontSize;
		style.fontStyle				= _element.style.fontStyle;
		style.normal.background		= _element.style.normal.background;
		style.normal.textColor		= _element.style.normal.textColor;
		style.hover.background		= _element.style.hover.background;
		style.hover.textColor		= _element.style.hover.textColor;
		style.active.background		= _element.style.active.background;
		style.active.textColor		= _element.style.active.textColor;
		style.wordWrap				= _element.style.wordWrap;
	}
	
	public virtual void SetDynamicText(string _value)
	{
		if (dynamicText)
		{
			text = _value;
		}
	}
	
	/// <summary>
	/// Does nothing when the element was not loaded with an Image node; each flag chooses one style
	/// state to overwrite.
	/// </summary>
	public virtual void SetDynamicLabel(Texture2D _image, bool _normal = true, bool _hover = false, bool _pressed = false)
	{
		if (!hasImage)	{ return; }
		
		if (_normal)	{ style.normal.background = _image; }
		if (_hover)		{ style.hover.background = _image; }
		if (_pressed)	{ style.active.background = _image; }
	}
	
	/// <summary>
	/// Only the first requested state is returned, checked in the order normal, hover, pressed, so
	/// the default arguments return the normal background.
	/// </summary>
	public virtual Texture2D GetDynamicLabel(bool _normal = true, bool _hover = false, bool _pressed = false)
	{
		if (!hasImage)	{ return null; }
		
		if (_normal)	{ return style.normal.background; }
		if (_hover)		{ return style.hover.background; }
		if (_pressed)	{ return style.active.background; }
		
		return null;
	}
	
	public virtual void Display(bool _useMatrix, bool _allowInput)
	{
		
	}
	
	public virtual void Update()
	{
		
	}
	
	/// <summary>
	/// Returns false when the name or anchor attribute, a usable BoundingBox child or a matching
	/// anchor is missing. Attributes that cannot be parsed throw instead of returning false. Absent
	/// alignment attributes reset to None and zero, but an absent consumesInput keeps its current
	/// value.
	/// </summary>
	public virtual bool LoadFromXml(XmlNode _node)
	{
		if (_node.Attributes["name"] == null || _node.Attributes["anchor"] == null)
		{
			Debug.LogWarning("[UIElement] Unable to load UIElement - missing name and/or anchor attribute");
			return false;
		}
		
		name = _node.Attributes["name"].Value;
		
		if (_node.Attributes["screenAlignment"] != null)
		{
			// Enum.Parse is case-sensitive and throws ArgumentException for a name not in
			// ScreenAlignment.
			screenAlignment = (ScreenAlignment)Enum.Parse(typeof(ScreenAlignment), _node.Attributes["screenAlignment"].Value);
		}
		else
		{
			screenAlignment = ScreenAlignment.None;
		}
		
		if (_node.Attributes["screenAlignmentOffset"] != null)
		{
			screenAlignmentOffset = float.Parse(_node.Attributes["screenAlignmentOffset"].Value);
		}
		else
		{
			screenAlignmentOffset = 0.0f;
		}
		
		if (_node.Attributes["screenAlignmentCount"] != null)
		{
			screenAlignmentCount = int.Parse(_node.Attributes["screenAlignmentCount"].Value);
		}
		else
		{
			screenAlignmentCount = 0;
		}
		
		if (_node.Attributes["screenAlignmentSlot"] != null)
		{
			screenAlignmentSlot = int.Parse(_node.Attributes["screenAlignmentSlot"].Value);
		}
		else
		{
			screenAlignmentSlot = 0;
		}
		
		bool foundBoundingBox = false;
		// Only the first BoundingBox child that holds a rectangle is used; any later ones are
		// ignored.
		foreach (XmlNode child in _node.ChildNodes)
		{
			if (XML.InvalidXmlNode(child, "BoundingBox"))	{ continue; }
			if (!XML.NodeContainsRect(child))				{ continue; }
			
			foundBoundingBox	= true;
			boundingBox			= XML.GetRectFromNode(child);
			break;
		}
		
		if (!foundBoundingBox)
		{
			Debug.LogWarning("[UIElement] Unable to load UIElement " + name + " - invalid/missing bounding box");
			return false;
		}
		
		if (_node.Attributes["consumesInput"] != null)
		{
			// Only the exact string True enables it; true or 1 give false.
			consumesInput = _node.Attributes["consumesInput"].Value.Equals("True");
		}
		
		anchor = UIManager.FindAnchor(_node.Attributes["anchor"].Value, null);
		if (anchor == null)
		{
			Debug.LogWarning("[UIElement] Unable to load UIElement " + name + " - invalid anchor");
			return false;
		}
		
		// Text and Image children are read only after the anchor lookup succeeds, so a failed load
		// leaves the style untouched.
		foreach (XmlNode child in _node.ChildNodes)
		{
			if (XML.InvalidXmlNode(child, null))	{ continue; }
			
			if (child.Name.Equals("Text"))
			{
				LoadTextInformation(child);
			}
			else if (child.Name.Equals("Image"))
			{
				LoadImageInformation(child);
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Passed to FontManager.GetFont, and it casts the loaded object straight to Font.
	/// </summary>
	public void FontLoadedCb(UnityEngine.Object o, string identifier)
	{
		style.font = (Font)o;
	}
	
	/// <summary>
	/// A dynamic flag wins over value; if neither is present, text keeps whatever it held before.
	/// Hover and pressed colours are applied only to buttons, while normal applies to every type.
	/// </summary>
	public void LoadTextInformation(XmlNode _node)
	{
		hasText = true;
		
		if (_node.Attributes["dynamic"] != null && _node.Attributes["dynamic"].Value.Equals("True"))
		{
			dynamicText	= true;
			text		= DYNAMIC_TEXT;
		}
		else if (_node.Attributes["value"] != null)
		{
			text = _node.Attributes["value"].Value;
		}
		
		foreach (XmlNode child in _node.ChildNodes)
		{
			if (XML.InvalidXmlNode(child, null))	{ continue; }
			
			if (child.Name.Equals("Color"))
			{
				if (child.Attributes["type"] == null)	{ continue; }
				
				Color color			= XML.GetColorFromNode(child);
				string colorType	= child.Attributes["type"].Value;
				
				if (colorType.Equals("normal"))
				{
					style.normal.textColor = color;
				}
				else if (type == UIElementType.Button)
				{
					if (colorType.Equals("hover"))
					{
						style.hover.textColor = color;
					}
					if (colorType.Equals("pressed"))
					{
						style.active.textColor = color;
					}
				}
			}
			else if (child.Name.Equals("Style"))
			{
				if (child.Attributes["alignment"] != null)
				{
					style.alignment = (TextAnchor)Enum.Parse(typeof(TextAnchor), child.Attributes["alignment"].Value);
				}
				if (child.Attributes["wordWrap"] != null)
				{
					style.wordWrap = child.Attributes["wordWrap"].Value.Equals("True");
				}
				if (child.Attributes["clipping"] != null)
				{
					style.clipping = (TextClipping)Enum.Parse(typeof(TextClipping), child.Attributes["clipping"].Value);
				}
				
				foreach (XmlNode styleChild in child.ChildNodes)
				{
					if (XML.InvalidXmlNode(styleChild, null))	{ continue; }
					
					if (styleChild.Name.Equals("Font"))
					{
						if (styleChild.Attributes["selectedFont"] != null)
						{
							selectedFont = (FontManager.FONT_NAMES)Enum.Parse(typeof(FontManager.FONT_NAMES), styleChild.Attributes["selectedFont"].Value);
						}
						if (styleChild.Attributes["selectedFontSize"] != null)
						{
							selectedFontSize = (FontManager.FONT_SIZES)Enum.Parse(typeof(FontManager.FONT_SIZES), styleChild.Attributes["selectedFontSize"].Value);
						}
						
						// Runs even without either attribute, so it requests the font from the
						// current selectedFont and selectedFontSize values.
						FontManager.Instance.GetFont(selectedFont, selectedFontSize, new FontManager.AssetDownloadedCallback(FontLoadedCb));
					}
					else if (styleChild.Name.Equals("contentOffset") && styleChild.Attributes["x"] != null && styleChild.Attributes["y"] != null)
					{
						float offsetX		= float.Parse(styleChild.Attributes["x"].Value);
						float offsetY		= float.Parse(styleChild.Attributes["y"].Value);
						// The unscaled offset is kept apart from style.contentOffset so that later
						// scaling always starts from the XML value.
						storedContentOffset	= new Vector2(offsetX, offsetY);
						style.contentOffset	= storedContentOffset;
					}
				}
			}
		}
	}
	
	public void LoadImageInformation(XmlNode _node)
	{
		hasImage = true;
		
		if (_node.Attributes["dynamic"] != null && _node.Attributes["dynamic"].Value.Equals("True"))
		{
			dynamicImages = true;
		}
		
		foreach (XmlNode child in _node.ChildNodes)
		{
			if (XML.InvalidXmlNode(child, null))	{ continue; }
			
			if (child.Name.Equals("Texture"))
			{
				// An empty path still assigns null, which clears the background for that state.
				if (child.Attributes["type"] == null || child.Attributes["path"] == null)	{ continue; }
				
				string path			= child.Attributes["path"].Value;
				Texture2D texture	= null;
				
				if (path.Length > 0)
				{
					texture = (Texture2D)Resources.Load(path);
					if (texture == null)
					{
						Debug.LogWarning("[UIElement] Unable to load Texture: " + path);
					}
				}
				
				string textureType = child.Attributes["type"].Value;
				
				if (textureType.Equals("normal"))
				{
					style.normal.background = texture;
				}
				else if (type == UIElementType.Button)
				{
					if (textureType.Equals("hover"))
					{
						style.hover.background = texture;
					}
					else if (textureType.Equals("pressed"))
					{
						// A pressed texture also becomes the focused background.
						style.active.background		= texture;
						style.focused.background	= texture;
					}
				}
			}
			else if (child.Name.Equals("Border"))
			{
				// A Border is skipped unless all four sides are given.
				if (child.Attributes["left"] == null || child.Attributes["right"] == null ||
					child.Attributes["top"] == null || child.Attributes["bottom"] == null)
				{
					continue;
				}
				
				int left	= int.Parse(child.Attributes["left"].Value);
				int right	= int.Parse(child.Attributes["right"].Value);
				int top		= int.Parse(child.Attributes["top"].Value);
				int bottom	= int.Parse(child.Attributes["bottom"].Value);
				
				style.border = new RectOffset(left, right, top, bottom);
			}
		}
		
		// Only a warning: elements with dynamic images and animations are exempt, and the load
		// continues either way.
		if (!dynamicImages && type != UIElementType.Animation &&
			style.normal.background == null && style.hover.background == null && style.active.background == null)
		{
			Debug.LogWarning("[UIElement] Failed to load any images for element " + name + " this indicates\nthat the element is set up wrong or the images are not in the correct location");
		}
	}
}
