/*
 * Builds the static color and camo swatch tables from a Swatches XML document and then hangs paint
 * entries off them. LoadSwatchesFromXml works in two passes: first it parses every ColorSwatch and
 * CamoSwatch node and gives each color swatch a one-pixel texture, then it parses Paint nodes,
 * each of which looks up its swatch by id and adds itself to that swatch's paintSwatches list.
 * Swatches built from part information use id -1 and are never put in the tables.
 */
using System;
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

[Serializable()]
public class CamoSwatch
{
	public int id = -1;
	public string name;
	public float minimum;
	public float maximum;
	public float defaultValue;
	public int sortOrder;
	public Texture2D texture;
	
	/// <summary>
	/// Filled only by PaintSwatch.CreateFromXML through AddPaintSwatch and created lazily, so a
	/// swatch without paints keeps null here.
	/// </summary>
	[NonSerialized()] public List<PaintSwatch> paintSwatches;
	
	public void AddPaintSwatch( PaintSwatch _paintSwatch)
	{
		if(_paintSwatch == null)
		{
			return;
		}
		if(paintSwatches == null)
		{
			paintSwatches = new List<PaintSwatch>();
		}
		
		paintSwatches.Add(_paintSwatch);
	}
	
	/// <summary>
	/// Returns null as soon as any step fails, dropping the whole swatch: id, name and filename
	/// must exist, id must parse and be non-negative, the texture must load by filename from
	/// UIManager.camoSwatches, and minimum, maximum, default and sortOrder must all parse.
	/// </summary>
	public static CamoSwatch CreateFromXML(XmlNode _node)
	{
		if(_node.Attributes["id"] == null ||
		   _node.Attributes["name"] == null ||
		   _node.Attributes["filename"] == null)
		{
			return null;
		}
		
		CamoSwatch swatch = new CamoSwatch();
		
		// Negative ids are rejected, which keeps -1 free for swatches made from part information.
		if(!int.TryParse(_node.Attributes["id"].Value, out swatch.id) || swatch.id < 0)
		{
			Debug.LogWarning("[CamoSwatch] CreateFromXML() - Unable to parse camo swatch index "+_node.Attributes["id"].Value);
			return null;
		}
		
		swatch.name = _node.Attributes["name"].Value;
		string filename = _node.Attributes["filename"].Value;
		if(UIManager.camoSwatches == null)
		{
			Debug.LogWarning("[CamoSwatch] CreateFromXML() - Unable to load camo texture "+filename+" from ImageBundles");
			return null;
		}
		
		swatch.texture = (Texture2D) UIManager.camoSwatches.LoadAsset(filename);
		
		if(swatch.texture == null)
		{
			Debug.LogWarning("[CamoSwatch] CreateFromXML() - Unable to load camo texture "+filename);
			return null;
		}
		
		if(!float.TryParse(_node.Attributes["minimum"].Value, out swatch.minimum))
		{
			Debug.LogWarning("[CamoSwatch] CreateFromXML() - Unable to parse camo swatch minimum value "+_node.Attributes["minimum"].Value);
			return null;
		}
		
		if(!float.TryParse(_node.Attributes["maximum"].Value, out swatch.maximum))
		{
			Debug.LogWarning("[CamoSwatch] CreateFromXML() - Unable to parse camo swatch maximum value "+_node.Attributes["maximum"].Value);
			return null;
		}
		
		if(!float.TryParse(_node.Attributes["default"].Value, out swatch.defaultValue))
		{
			Debug.LogWarning("[CamoSwatch] CreateFromXML() - Unable to parse camo swatch default value "+_node.Attributes["default"].Value);
			return null;
		}
		
		if(!int.TryParse(_node.Attributes["sortOrder"].Value, out swatch.sortOrder))
		{
			Debug.LogWarning("[CamoSwatch] CreateFromXML() - Unable to parse camo swatch sort order value "+_node.Attributes["sortOrder"].Value);
			return null;
		}
		
		return swatch;
	}
	
	/// <summary>
	/// Builds an unlisted swatch for one part: id -1, texture from UIManager.camoSwatches, and
	/// minimum and maximum both set to the scale attribute, so a scale of 2.5 gives a fixed range
	/// of 2.5 to 2.5; defaultValue and sortOrder stay 0.
	/// </summary>
	public static CamoSwatch CreateFromPartInformationXML(XmlNode _node)
	{
		if(_node.Attributes["filename"] == null)
		{
			return null;
		}
		
		CamoSwatch swatch = new CamoSwatch();
		swatch.id = -1;
		swatch.name = "PartSwatch";
		
		string filename = _node.Attributes["filename"].Value;
		swatch.texture = (Texture2D) UIManager.camoSwatches.LoadAsset(filename);
		
		if(swatch.texture == null)
		{
			Debug.LogWarning("[CamoSwatch] CreateFromXML() - Unable to load camo texture "+filename);
			return null;
		}
		
		float scale = 0;
		if(!float.TryParse(_node.Attributes["scale"].Value, out scale))
		{
			Debug.LogWarning("[CamoSwatch] CreateFromXML() - Unable to parse camo swatch scale value "+_node.Attributes["scale"].Value);
			return null;
		}
		
		swatch.minimum = scale;
		swatch.maximum = scale;
		
		return swatch;
	}
}

[Serializable()]
public class ColorSwatch
{
	public int id = -1;
	public string name;
	public Color color;
	public Texture2D texture;
	public int sortOrder;
	
	[NonSerialized()] public List<PaintSwatch> paintSwatches;
	
	/// <summary>
	/// Bakes color into a 1x1 texture; Clamp wrapping keeps every sample on that one pixel, and
	/// Apply uploads it to the GPU.
	/// </summary>
	public void CreateTexture()
	{
		Color[] colors  = new Color[1];
		colors[0] = color;
		texture = new Texture2D(1, 1);
		texture.wrapMode = TextureWrapMode.Clamp;
		texture.SetPixels(colors);
		texture.Apply();
	}
	
	public void AddPaintSwatch(PaintSwatch _paintSwatch)
	{
		if(_paintSwatch == null)
		{
			return;
		}
		if(paintSwatches == null)
		{
			paintSwatches = new List<PaintSwatch>();
		}
		
		paintSwatches.Add(_paintSwatch);
	}
	
	/// <summary>
	/// Needs id and name, a non-negative id and a parseable sortOrder; the color comes from
	/// XML.GetColorFromNode and the texture is made later by LoadSwatchesFromXml.
	/// </summary>
	public static ColorSwatch CreateFromXML(XmlNode _node)
	{
		if(_node.Attributes["id"] == null ||
		   _node.Attributes["name"] == null)
		{
			return null;
		}
		
		ColorSwatch swatch = new ColorSwatch();
		
		if(!int.TryParse(_node.Attributes["id"].Value, out swatch.id) || swatch.id < 0)
		{
			Debug.LogWarning("[ColorSwatch] CreateFromXML() - Unable to parse color swatch index "+_node.Attributes["id"].Value);
			return null;
		}
		
		swatch.name = _node.Attributes["name"].Value;
		swatch.color = XML.GetColorFromNode(_node);
		if(!int.TryParse(_node.Attributes["sortOrder"].Value, out swatch.sortOrder))
		{
			Debug.LogWarning("[ColorSwatch] CreateFromXML() - Unable to parse color swatch sort order value "+_node.Attributes["sortOrder"].Value);
			return null;
		}
		
		return swatch;
	}
	
	/// <summary>
	/// Makes an unlisted id -1 swatch from the node's color; no texture is created here.
	/// </summary>
	public static ColorSwatch CreateFromPartInformationXML(XmlNode _node)
	{
		ColorSwatch swatch = new ColorSwatch();
		swatch.id = -1;
		swatch.name = "PartSwatch";
		
		swatch.color = XML.GetColorFromNode(_node);
		return swatch;
	}
}

[Serializable()]
public class PaintSwatch
{
	public int id = -1;
	public string name;
	public bool selectable = true;
	public Manufacturer manufacturer;
	public string description;
	public string paintType;
	public bool highTemp;
	
	/// <summary>
	/// Returns false only when id, name, or both colorId and camoId are missing; otherwise it
	/// returns true even if the referenced swatch is not found, in which case the paint is kept
	/// nowhere.
	/// </summary>
	public static bool CreateFromXML(XmlNode _node)
	{
		if(_node.Attributes["id"] == null ||
		   _node.Attributes["name"] == null ||
		   (_node.Attributes["colorId"] == null && _node.Attributes["camoId"] == null))
		{
			return false;
		}
		
		PaintSwatch paint = new PaintSwatch();
		paint.name = _node.Attributes["name"].Value;
		
		foreach(XmlNode node in _node.ChildNodes)
		{
			switch(node.Name)
			{
				case "manufacturerId":
					int manufacturerId = -1;
					// On failure TryParse leaves 0 in manufacturerId, and the lookup still runs
					// with that value.
					if(!int.TryParse(node.InnerText, out manufacturerId))
					{
						Debug.LogWarning("[PartInformation] Unable to parse manufacturer id "+node.InnerText+" for paint swatch "+paint.name);
					}
					paint.manufacturer = Manufacturer.GetManufacturer(manufacturerId);
					break;
				case "description":
					paint.description = node.InnerText;
				break;
				case "paintType":
					paint.paintType = node.InnerText;
				break;
				case "selectable":
					// Only the exact text "1" makes the paint selectable; an absent element keeps
					// the default of true.
					if(node.InnerText == "1")
					{
						paint.selectable = true;
					}
					else
					{
						paint.selectable = false;
					}
				break;
				case "highTemp":
					// The element's presence alone sets the flag; its text is not read.
					paint.highTemp = true;
				break;
			}
		}
		
		// When both ids are present, colorId wins and camoId is ignored.
		if(_node.Attributes["colorId"] != null)
		{
			int colorSwatchId = -1;
			
			if(!int.TryParse(_node.Attributes["colorId"].Value, out colorSwatchId))
			{
				Debug.LogWarning("[PartInformation] Unable to parse color id "+_node.Attributes["colorId"].Value+" for paint swatch "+paint.name);
			}
			ColorSwatch swatch = Swatches.GetColorSwatch(colorSwatchId);
			if(swatch != null)
			{
				swatch.AddPaintSwatch(paint);
			}
		}
		else
		{
			int camoSwatchId = -1;
			
			if(!int.TryParse(_node.Attributes["camoId"].Value, out camoSwatchId))
			{
				Debug.LogWarning("[PartInformation] Unable to parse camo id "+_node.Attributes["camoId"].Value+" for paint swatch "+paint.name);
			}
			CamoSwatch swatch =  Swatches.GetCamoSwatch(camoSwatchId);
			if(swatch != null)
			{
				swatch.AddPaintSwatch(paint);
			}
		}
		
		return true;
	}
}

[Serializable()]
public class Swatches
{
	public static Dictionary<int,ColorSwatch> colorSwatches = new Dictionary<int, ColorSwatch>();
	public static Dictionary<int,CamoSwatch> camoSwatches = new Dictionary<int, CamoSwatch>();
	
	// Returns true if we need to download new part data
    // and false if the local data is good to use
    public static bool NeedToLoadSwatches()
    {	
		// Any cached entry in either table counts as loaded, so this returns true only when both
		// are empty.
		if( colorSwatches.Count > 0 )
		{
			return false;
		}
		
		if( camoSwatches.Count > 0 )
		{
			return false;
		}
        
        // nothing is cached, let's load it all.
        return true;
    }
	
	/// <summary>
	/// Needed before a reload, since LoadSwatchesFromXml adds to the existing tables and keeps the
	/// first swatch for a repeated id.
	/// </summary>
	public static void ClearSwatches()
	{
		colorSwatches.Clear();
		camoSwatches.Clear();
	}
	
	public static ColorSwatch GetColorSwatch(int _colorSwatchId)
	{
		// Unknown ids log a warning and yield null instead of throwing, which PaintSwatch checks
		// before attaching a paint.
		if(!colorSwatches.ContainsKey(_colorSwatchId))
		{
			Debug.LogWarning("[Swatches] Unable to find color swatch id "+_colorSwatchId+" in list of current color swatches");
			return null;
		}
		
		return colorSwatches[_colorSwatchId];
	}
	
	public static CamoSwatch GetCamoSwatch(int _camoSwatchId)
	{
		if(!camoSwatches.ContainsKey(_camoSwatchId))
		{
			Debug.LogWarning("[Swatches] Unable to find camo swatch id "+_camoSwatchId+" in list of current camo swatches");
			return null;
		}
		
		return camoSwatches[_camoSwatchId];
	}
	
	/// <summary>
	/// Returns false only when the Swatches root cannot be loaded; nodes that fail to parse are
	/// skipped without changing the result.
	/// </summary>
	public static bool LoadSwatchesFromXml(string _content)
	{
		Debug.Log("[Swatches] Loading swatches from " + _content);
		XmlNode rootNode = XML.LoadRootXmlNode( _content, "Swatches");
		if(rootNode == null)
		{
			return false;
		}
		
		// First parse all swatches
		foreach(XmlNode node in rootNode.ChildNodes)
		{
			if( XML.InvalidXmlNode(node))
			{
				continue;
			}
			
			switch(node.Name)
			{
				case "ColorSwatch":
					ColorSwatch colorSwatch = ColorSwatch.CreateFromXML(node);
					if(colorSwatch != null)
					{
						// A repeated id keeps the swatch read first and logs the later one.
						if(!colorSwatches.ContainsKey(colorSwatch.id))
						{
							colorSwatches.Add(colorSwatch.id,colorSwatch);
						}
						else
						{
							Debug.LogWarning("[Swatches] Trying to add duplicate color swatch: "+colorSwatch.id);
						}
					}
					break;
				case "CamoSwatch":
					CamoSwatch camoSwatch = CamoSwatch.CreateFromXML(node);
					if(camoSwatch != null)
					{
						if(!camoSwatches.ContainsKey(camoSwatch.id))
						{
							camoSwatches.Add(camoSwatch.id,camoSwatch);
						}
						else
						{
							Debug.LogWarning("[Swatches] Trying to add duplicate camo swatch: "+camoSwatch.id);
						}
					}
					break;
			}
		}
		
		// Now that all swatches are created, create dynamically the ColorSwatch textures
		foreach(ColorSwatch colorSwatch in colorSwatches.Values)
		{
			colorSwatch.CreateTexture();
		}
		
		// Now parse paint swatches
		foreach(XmlNode node in rootNode.ChildNodes)
		{
			if(XML.InvalidXmlNode(node,"Paint"))
			{
				continue;
			}
			
			PaintSwatch.CreateFromXML(node);
		}
		
		return true;
	}
}
