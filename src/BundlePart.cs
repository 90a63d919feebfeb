using UnityEngine;
using System;
using System.Xml;

[System.Serializable]
public class BundlePart
{
	public int id = -1; //id in database
	public int index = -1; //index value of child (0 is applied first)
	public int parentPartIndex = -1; //index of the part we want to attach to (if -1 apply to root parent)
	public Category parentPartCategory;//The category the attach object needs to be.
	public string mountPoint;//The attachpoint on the parent we need to mount to (if blank use the parentpartcategorymount)
	public string mountPercent;//Description on how much we want to stick into the parent mountpoint. Default Zero zero adds full length of mountpoint to length of part.
	public string mountGroupName; //group name for the mounts used in the xml
	public bool flipped = false; //if true the part is flipped on its mounting point
	public bool scratch = false; //if true this part is not added to weapon/model for modification (ie bipods)
	public ColorSwatch colorSwatch; //force this color on it (since the xml doesn't save color)
	public CamoSwatch camoSwatch; //force this camo on it (since the xml doesn't save camo)
	public float camoScale; //scale of the camo to apply to it
 	public string initialAnimation; //animation to play at first in build mode
	public PartInformation part; //Part this bundle part #is#.
	public BundlePart()
	{
		
	}
	#region Public Functions
	//sets the part information based around the id value, returns false if the we
	//failed to get the information
	public bool SetPartInformation()
	{
		if(id < 0)
			return false;
		if(part != null)
			return true;
		PartInformation newInformation = PartInformation.GetPartInformation(id);
		if(newInformation == null)
			return false;
		part = newInformation;
		return true;
	}
	#endregion

	#region Static Functions
	/// <summary>
	/// Returns null only when id is missing. int.Parse throws on a malformed id, index or
	/// parentPartIndex.
	/// </summary>
	public static BundlePart CreatFromXml(XmlNode _node)
	{
		if(_node.Attributes["id"] == null)
			return null;
		BundlePart bundlePart = new BundlePart();
		bundlePart.id = int.Parse(_node.Attributes["id"].Value);
		if(_node.Attributes["index"] != null)
		{
			bundlePart.index = int.Parse(_node.Attributes["index"].Value);
		}
		if(_node.Attributes["parentPartIndex"] != null)
		{
			bundlePart.parentPartIndex = int.Parse(_node.Attributes["parentPartIndex"].Value);
		}
		if(_node.Attributes["parentPartCategoryId"] != null)
		{
			int newCategoryId = -1;
			// A bad or negative id still falls through to GetCategory, using the parsed value or
			// 0.
			if(!int.TryParse(_node.Attributes["parentPartCategoryId"].Value, out newCategoryId)
			   || newCategoryId < 0)
			{
				Debug.LogWarning("[BundlePart] Unable to parse category id: "
				                 + _node.Attributes["parentPartCategoryId"].Value);
			}
			bundlePart.parentPartCategory = Category.GetCategory(newCategoryId);
			if(bundlePart.parentPartCategory == null)
			{
				Debug.LogWarning("[BundlePart] Unable to find category id: " + newCategoryId);
			}
		}
		if(_node.Attributes["mountPoint"] != null)
		{
			bundlePart.mountPoint = _node.Attributes["mountPoint"].Value;
		}
		if(_node.Attributes["mountPercent"] != null)
		{
			bundlePart.mountPercent = _node.Attributes["mountPercent"].Value;
		}
		if(_node.Attributes["mountGroupName"] != null)
		{
			bundlePart.mountGroupName = _node.Attributes["mountGroupName"].Value;
		}
		// flipped and scratch are true when the attribute is present, whatever its value.
		if(_node.Attributes["flipped"] != null)
		{
			bundlePart.flipped = true;
		}
		// A scratch part never gets a color or camo, and color takes priority over camo.
		if(_node.Attributes["scratch"] != null)
		{
			bundlePart.scratch = true;
		}
		//generate color/camo swatch
		else if(_node.Attributes["colorId"] != null)
		{
			int colorId = -1;
			// Color id 0 is rejected here, though camo id 0 is allowed below.
			if(int.TryParse(_node.Attributes["colorId"].Value, out colorId) 
			   && colorId > 0)
			{
				bundlePart.colorSwatch = Swatches.GetColorSwatch(colorId);
				if(bundlePart.colorSwatch == null)
				{
					Debug.LogWarning("[BundlePart] Unable to find color swatch with id (" + colorId + ")");
				}
			}
			else
			{
				Debug.LogWarning("[BundlePart] Unable to parse color id (" 
				                 + _node.Attributes["colorId"].Value + ")");
			}	
		}
		else if(_node.Attributes["camoId"] != null  
		   && _node.Attributes["camoScale"] != null)
		{
			int camoId = -1;
			if(int.TryParse(_node.Attributes["camoId"].Value, out camoId) 
			   && camoId >= 0)
			{
				// Writes camoScale directly, so a scale that is rejected still stays on the part.
				if(float.TryParse(_node.Attributes["camoScale"].Value, out bundlePart.camoScale)
				   && bundlePart.camoScale > 0.0f)
				{
					bundlePart.camoSwatch = Swatches.GetCamoSwatch(camoId);
					if(bundlePart.camoSwatch == null)
					{
						Debug.LogWarning("[BundlePart] Unable to find camo swatch with id (" + camoId + ")");
					}	
				}
				else
				{
					Debug.LogWarning("[BundlePart] Unable to parse camo scale ("
					                 + _node.Attributes["camoScale"].Value + ")");
				}	
			}
			else
			{
				Debug.LogWarning("[BundlePart] Unable to parse camo id (" 
				                 + _node.Attributes["camoId"].Value + ")");
			}	
		}
		if(_node.Attributes["initialAnimation"] != null
			 && _node.Attributes["initialAnimation"].Value.Length > 0)
		{
			bundlePart.initialAnimation = _node.Attributes["initialAnimation"].Value;
		}
		return bundlePart;
	}
	#endregion
}
