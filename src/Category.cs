/*
 * Keeps the gun-part categories read from CategoryData XML in one static registry keyed by name.
 * LoadCategoriesFromXml passes each Category element to CreateFromXML and registers the result, so
 * later lookups by name or id read that registry. Each category carries optional flags per
 * caliber, a bundle flag, a default part id, metadata descriptors kept in display order, and
 * preview rotation and scale. Loading never clears the registry, so ResetCategories must run
 * before a fresh load, or names already present are rejected as duplicates.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using System;

[System.Serializable]
public class Category {
	public int id = -1;
	public string name;
	public bool isBundle = false;
	/// <summary>
	/// Indexed by Caliber.Diameter values cast to int, with calCount slots. The plain "Optional"
	/// tag sets the allcal slot, and the other tags each set their own caliber's slot.
	/// </summary>
	public bool[] optionalInCalibers = new bool[(int)Caliber.Diameter.calCount];
	public int defaultPartID = -1;

	public Vector3 rotation;
	public float scale;

	/// <summary>
	/// CreateFromXML keeps this list sorted by ascending displayOrder. It is excluded from
	/// serialization.
	/// </summary>
	[NonSerialized]	public List<CategoryMetadata> relevantMetadata = new List<CategoryMetadata>();

	public Category(int _id, string _name) {
		id = _id;
		name = _name;
	}


	/// <summary>
	/// Shared static state for every caller. Lookup by name is a key hit, while lookup by id has to
	/// scan the values.
	/// </summary>
	[NonSerialized] public static Dictionary<string, Category> categories = new Dictionary<string, Category>();
	
	public static void ResetCategories() {
		categories.Clear();
	}

	/// <summary>
	/// An unknown name logs a warning and returns null instead of throwing, so callers must check
	/// for null.
	/// </summary>
	public static Category GetCategory(string _categoryName) {
		if (categories.ContainsKey( _categoryName)) {
			return categories[_categoryName];
		}

		Debug.LogWarning("[Category] Unable to find category " + _categoryName + " in list of current categories");
		return null;
	}

	/// <summary>
	/// Names are the only thing checked for duplicates, so two categories can share an id. In that
	/// case the one the dictionary enumerates first is returned.
	/// </summary>
	public static Category GetCategory(int _categoryId) {
		foreach (Category category in categories.Values) {
			if (category.id == _categoryId) {				
				return category;
			}
		}

		Debug.LogWarning("[Category] Unable to find category id " + _categoryId + " in list of current categories");
		return null;
	}
	
	/// <summary>
	/// Returns false only when the CategoryData root can't be loaded. Invalid, rejected or
	/// duplicate entries are skipped, and the method still returns true.
	/// </summary>
	public static bool LoadCategoriesFromXml(string _content) {
		Debug.Log("[Category] Loading gun part categories");
		
		XmlNode rootNode = XML.LoadRootXmlNode( _content, "CategoryData");
		if (rootNode == null)
			return false;
		
		foreach (XmlNode node in rootNode.ChildNodes) {
			if (XML.InvalidXmlNode( node, "Category"))
				continue;

			Category category = CreateFromXML( node);
			if (category != null) {
				// The first category loaded under a name wins, and later ones with the same name
				// are dropped.
				if (!categories.ContainsKey( category.name)) {
					categories.Add( category.name, category);				
				}
				else {
					Debug.LogWarning("[Category] Duplicate part categories: " + category.name);
				}
			}
		}	

		return true;
	}

	/// <summary>
	/// Returns true if this category is optional for the currently active cartridge caliber
	/// </summary>
	/// <returns></returns>
	public bool OptionalInThisCaliber() {
		// Slot 0 overrides the per-caliber flag. A caliber size of calCount or more throws
		// IndexOutOfRangeException.
		return optionalInCalibers[ (int)Caliber.Diameter.allcal] || optionalInCalibers[ ( int)GunModel.activeCaliber.calSize];
	}

	/// <summary>
	/// Returns null when id or name is missing, or when id is not a non-negative integer. Child
	/// elements are matched by exact name, unknown ones are ignored, and a repeated child such as
	/// defaultPart overwrites the earlier value.
	/// </summary>
	public static Category CreateFromXML(XmlNode _node) {
		if (_node.Attributes["id"] == null || _node.Attributes["name"] == null)
			return null;
	
		int newId = -1;	
		if (!Int32.TryParse( _node.Attributes["id"].Value, out newId) || newId < 0 ) {
			Debug.LogWarning("[Category] Invalid part id: " + _node.Attributes["id"].Value + " for category " + _node.Attributes["name"].Value);
			return null;
		}

		Category category = new Category( newId, _node.Attributes["name"].Value);

		foreach (XmlNode node in _node.ChildNodes) {
			switch (node.Name) {
			case "Optional":
				category.optionalInCalibers[ (int)Caliber.Diameter.allcal] = true;			
				break;
			case "Optional22":
				category.optionalInCalibers[ (int)Caliber.Diameter.cal22lr] = true;
				break;
			case "Optional223":
				category.optionalInCalibers[ (int)Caliber.Diameter.cal223rem] = true;
				break;
			case "Optional65":
				category.optionalInCalibers[ (int)Caliber.Diameter.cal65grendel] = true;
				break;
			case "Optional68":
				category.optionalInCalibers[ (int)Caliber.Diameter.cal68spc] = true;
				break;
			case "Optional300":
				category.optionalInCalibers[ (int)Caliber.Diameter.cal300blk] = true;
				break;
			case "Optional9":
				category.optionalInCalibers[ (int)Caliber.Diameter.cal9mm] = true;
				break;
			case "Optional308":
				category.optionalInCalibers[ (int)Caliber.Diameter.cal308Win] = true;
				break;
			case "Optional65cm":
				category.optionalInCalibers[ (int)Caliber.Diameter.cal65cm] = true;
				break;
			case "Optional308GII":
				category.optionalInCalibers[ (int)Caliber.Diameter.cal308GII] = true;
				break;
			case "Optional545x39":
				category.optionalInCalibers[ (int)Caliber.Diameter.cal545x39] = true;
				break;
			case "Optional762x39":
				category.optionalInCalibers[ (int)Caliber.Diameter.cal762x39] = true;
				break;
			case "Bundle":
				category.isBundle = true;
				break;
			case "defaultPart":
				int defaultPartId = -1;
				
				// A defaultPart element without an ID attribute throws NullReferenceException. A
				// non-numeric ID leaves defaultPartID unchanged.
				if (Int32.TryParse( node.Attributes["ID"].Value, out defaultPartId))
                    category.defaultPartID = defaultPartId;
                break;
            case "RelevantMetadata":
			XmlNodeList childNodes = node.ChildNodes;
			foreach (XmlNode childNode in childNodes)
			{
				CategoryMetadata cm = CategoryMetadata.CreateFromXML(childNode);
				if (cm != null)
				{
					// Finds the first entry with a larger displayOrder and inserts before it, so
					// equal orders keep file order. With existing orders 1,3,3,5, a new 3 stops at
					// index 3 and lands after both 3s.
					int idx = 0;
					foreach (CategoryMetadata metadataInList in category.relevantMetadata)
					{
						if (metadataInList.displayOrder > cm.displayOrder)
						{
							break;
						}
						idx++;
					}
					category.relevantMetadata.Insert(idx, cm);
				}
			}
			break;
		case "PreviewTransform":
			foreach (XmlNode transformNodes in node.ChildNodes)
			{
				if (transformNodes.Name.Equals("Scale"))
				{
					if (transformNodes.Attributes["xyz"] != null)
					{
						// float.Parse uses the current culture and throws on bad text. Without a
						// Scale element, scale stays 0.
						category.scale = float.Parse(transformNodes.Attributes["xyz"].Value);
					}
				}
				else if (transformNodes.Name.Equals("Rot"))
				{
					category.rotation = XML.GetVector3FromNode(transformNodes);
				}
			}
			break;
		}
		}

		return category;
	}
}
