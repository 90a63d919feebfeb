/*
 * Loads part-conflict rules from ConflictData XML and tests parts against named searches. A load
 * first reads every Searches section into a table keyed by name, then reads the Conflicts
 * sections, whose Search entries are resolved against that table. A search matches a part when the
 * categories are the same object and every criterion holds against the part's metadata. Equality
 * and list criteria compare strings, and ordered criteria compare parsed numbers. A load replaces
 * the static possibleConflicts only when it yields at least one search and at least one conflict.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.Text.RegularExpressions;
using System;

public class PartConflict
{
   	/// <summary>
   	/// Holds the same search instances as the owning table. PartConflict_Search doesn't override
   	/// Equals, so ContainsSearch compares references.
   	/// </summary>
   	public List<PartConflict_Search> searchCriteria;

	public PartConflict() {
		this.searchCriteria = new List<PartConflict_Search>();
	}
	
	public bool ContainsSearch(PartConflict_Search _search) {
		return searchCriteria.Contains(_search);
	}


    /// <summary>
    /// Unknown search names are skipped with a warning, and FindSearch also logs an error for them.
    /// The conflict is still returned, possibly with no searches, and is never null.
    /// </summary>
    public static PartConflict CreateFromXML(XmlNode _node, PartConflicts _possibleConflicts) {
        PartConflict conflict = new PartConflict();
        foreach (XmlNode partNode in _node.ChildNodes) {
            if (XML.InvalidXmlNode(partNode, "Search"))
                continue;
            
            PartConflict_Search searchCriteria = _possibleConflicts.FindSearch(partNode.InnerText);
            if (searchCriteria != null && searchCriteria.name != null)
                conflict.searchCriteria.Add(searchCriteria);
            else {
                Debug.LogWarning("[PartConflicts] Could not find search (" + partNode.InnerText + ") to add to current conflict");            
			}
        }

        return conflict;
    }
}
 
public class PartConflict_Search
{
	public string name;
	public Category category;
	public List<PartConflict_SearchCriterion> criteria;
	
	public PartConflict_Search() {
		criteria = new List<PartConflict_SearchCriterion>();
	}

	public bool PartSatisfiesSearchCriteria(PartInformation _partToCheck) {
		// Compares references. When the category lookup failed and left this field null, the
		// search matches only parts whose category is also null.
		if (_partToCheck.category != category)
			return false;
		
		// With an empty criteria list, every part in the category matches.
		foreach (PartConflict_SearchCriterion criterion in criteria) {
			if (!criterion.PartSatisfiesCriterion(_partToCheck))
				return false;
		}
		
		return true;
	}
	
	public static PartConflict_Search CreateFromXML(XmlNode _node) {
		PartConflict_Search newSearch = new PartConflict_Search();
		foreach (XmlNode partNode in _node.ChildNodes) {
			if (XML.InvalidXmlNode(partNode, null))
				continue;
			
			switch (partNode.Name) {
            case "Name":
				newSearch.name = partNode.InnerText;
                    break;
			case "Category":
				// Reads Category.categories, so categories must be loaded before conflicts. The
				// warning shows the name only if Name came before Category in the element.
				newSearch.category = Category.GetCategory(partNode.InnerText);                
				if (newSearch.category == null)
					Debug.LogWarning("[PartConflicts] Unable to find category " + partNode.InnerText + " used in part conflict " + newSearch.name);
                    break;
                case "Criterion":
				PartConflict_SearchCriterion newSearchCriterion = PartConflict_SearchCriterion.CreateFromXML(partNode);
				if (newSearchCriterion != null)
					newSearch.criteria.Add(newSearchCriterion);
                    break;
				}
		}
		
		return newSearch;
	}
}
 
public class PartConflict_SearchCriterion
{
	/// <summary>
	/// Invalid is 0, the default, and stays in place when the type attribute isn't recognised. Such
	/// a criterion goes through the numeric parsing and ends at the final return false.
	/// </summary>
	public enum CriterionType
	{
		Invalid = 0,
		Value = 1,
		NotValue = 2,
		List = 3,
		NotInList = 4,
		LessThan = 5,
		LessThanOrEqual = 6,
		GreaterThan = 7,
		GreaterThanOrEqual = 8
	};
	
	public CriterionType type;
	public string metadata;
	public string criterionValue;
	public List<string> criterionValues;
	
	public PartConflict_SearchCriterion() {
		criterionValues = new List<string>();
	}

	public bool PartSatisfiesCriterion(PartInformation _partToCheck) {

		// When GetMetadataValue returns null, every criterion type fails, NotValue and NotInList
		// included.
		string metadataValue = _partToCheck.GetMetadataValue(metadata);
		if (metadataValue == null)
			return false;			

		switch (type) {
		case CriterionType.Value:
			// Plain string equality, so it is case- and whitespace-sensitive.
			return (criterionValue == metadataValue);
		case CriterionType.NotValue:
			return (criterionValue != metadataValue);
		
		case CriterionType.List:
			foreach (string enumerator in criterionValues) {
				if (enumerator == metadataValue)
					return true;
			}
			return false;
		case CriterionType.NotInList:
			bool contains = false;
			foreach (string enumerator in criterionValues) {
				if (enumerator == metadataValue)
					contains = true;
			}
			return !contains; 
		}
		
		// Used only when plain parsing fails; it takes the first numeric-looking substring. "18.3
		// in" fails double.TryParse, then matches "18.3", which parses. A sign is captured only
		// together with a decimal point, as in "-2.5mm".
		Regex expression = new Regex(@"([-+]?[0-9]*\.)?[0-9]+");
		// will have captures if valid is like 18 or 18.3
	
		double valueFromCriteria = 0.0f;
		// criterionValue can be null for list types or an empty element. Matching an empty string
		// gives an empty value, which fails to parse and logs the error.
		if (!double.TryParse(criterionValue, out valueFromCriteria)) {
			Match match = expression.Match(criterionValue ?? string.Empty);
			string tempString = match.Value;
			if (!double.TryParse(tempString, out valueFromCriteria)) {
				Debug.LogError("[PartConflicts] Bad Criterion: " + criterionValue);	
				return false;
			}
		}
		
		double valueFromMetadata = 0.0f;
		if (!double.TryParse(metadataValue, out valueFromMetadata)) {
			Match match = expression.Match(metadataValue);
			String tempString = match.Value;
			if (!double.TryParse(tempString, out valueFromMetadata)) {
				Debug.LogError("[PartConflicts] Bad Metadata: " + metadataValue);	
				return false;
			}
		}
		
		// The part's value is on the left. With criterion "16" and metadata "14.5", LessThan is
		// true and GreaterThan is false.
		switch (type) {
		case CriterionType.LessThan:
			return (valueFromMetadata < valueFromCriteria);
		case CriterionType.LessThanOrEqual:
			return (valueFromMetadata <= valueFromCriteria);
		case CriterionType.GreaterThan:
			return (valueFromMetadata > valueFromCriteria);
		case CriterionType.GreaterThanOrEqual:
			return (valueFromMetadata >= valueFromCriteria);
		}
		
		return false;
	}
	
	/// <summary>
	/// Returns null only when type or metadata is missing. An unrecognised type still yields a
	/// criterion, with type Invalid.
	/// </summary>
	public static PartConflict_SearchCriterion CreateFromXML(XmlNode _node) {
		if (_node.Attributes["type"] == null || _node.Attributes["metadata"] == null)
			return null;
		
		PartConflict_SearchCriterion criterion = new PartConflict_SearchCriterion();
			
		switch (_node.Attributes["type"].Value) {
		case "Value":
				criterion.type = CriterionType.Value;				
			break;
		case "NotValue":
				criterion.type = CriterionType.NotValue;
			break;
		case "List":
				criterion.type = CriterionType.List;
			break;
		case "NotInList":
				criterion.type = CriterionType.NotInList;
			break;
		case "LessThan":
				criterion.type = CriterionType.LessThan;
			break;
		case "LessThanOrEqual":
				criterion.type = CriterionType.LessThanOrEqual;
			break;
		case "GreaterThan":
				criterion.type = CriterionType.GreaterThan;
			break;
		case "GreaterThanOrEqual":
				criterion.type = CriterionType.GreaterThanOrEqual;
			break;
		}
		
		criterion.metadata = _node.Attributes["metadata"].Value;
		
		if ((criterion.type == CriterionType.List) || (criterion.type == CriterionType.NotInList)) {
			// Every child node becomes one list entry through its InnerText, whatever its element
			// name.
			foreach (XmlNode node in _node.ChildNodes) {
				criterion.criterionValues.Add(node.InnerText);
			}
		}
		else {
			// InnerText joins the text of all descendants, so nested elements add to the compared
			// value.
			criterion.criterionValue = _node.InnerText;
		}
		
		return criterion;
	}		
}
 
public class PartConflicts
{
	public Dictionary<string, PartConflict_Search> searchList;
	public List<PartConflict> partConflicts;
	
	/// <summary>
	/// Replaced only by a successful load, so a failed load keeps the previous rules.
	/// </summary>
	public static PartConflicts possibleConflicts = null;
	
	public PartConflicts() {
		searchList = new Dictionary<string, PartConflict_Search>();
		partConflicts = new List<PartConflict>();
	}
	
	/// <summary>
	/// Dictionary.Add throws on a null name or a repeated name, so each search needs a unique Name.
	/// </summary>
	public void AddSearch(PartConflict_Search _searchToAdd) {
		searchList.Add(_searchToAdd.name, _searchToAdd);
	}
	
	public void AddConflict(PartConflict _conflictToAdd) {
		partConflicts.Add(_conflictToAdd);
	}
	
	/// <summary>
	/// An unknown name logs an error and returns null.
	/// </summary>
	public PartConflict_Search FindSearch(string _searchName) {
		if (searchList.ContainsKey(_searchName))
			return searchList[_searchName];

		Debug.LogError("[PartConflicts] Bad name inputted in comflict xml "+ _searchName);
		return null;
	}
	
	/// <summary>
	/// Takes XML text, while CreateFromXML below takes a file path. The steps are the same, except
	/// that here the empty-result warnings are muted when UIManager.GUNSTRUCTION_SOLSANIA is set.
	/// </summary>
	public static bool LoadFromXML(string _content) {	
		XmlNode partConflictRoot = XML.LoadRootXmlNode( _content, "ConflictData");
		if (partConflictRoot == null)
			return false;
		
		PartConflicts impossiblePartSequenceList = new PartConflicts();
		foreach (XmlNode passNode in partConflictRoot.ChildNodes) {
			if (XML.InvalidXmlNode(passNode, "Searches"))
				continue;
			
			foreach (XmlNode everyOtherPartNode in passNode.ChildNodes) {
				if (XML.InvalidXmlNode(everyOtherPartNode, "Search"))
					continue;
				
				PartConflict_Search search = PartConflict_Search.CreateFromXML(everyOtherPartNode);
				if (search != null)
					impossiblePartSequenceList.AddSearch(search);
			}
		}
		
		// A second pass over the same root, so a Conflict can name any Search in the file wherever
		// its section appears.
		foreach (XmlNode passNode in partConflictRoot.ChildNodes) {
			if (XML.InvalidXmlNode(passNode, "Conflicts"))
				continue;
			
			foreach (XmlNode everyOtherPartNode in passNode.ChildNodes) {
				if (XML.InvalidXmlNode(everyOtherPartNode, "Conflict"))
					continue;
				
				PartConflict conflict = PartConflict.CreateFromXML(everyOtherPartNode, impossiblePartSequenceList);
				if (conflict != null)
					impossiblePartSequenceList.AddConflict(conflict);
			}
		}
		
		if (impossiblePartSequenceList.searchList.Count == 0) {
            if (!UIManager.GUNSTRUCTION_SOLSANIA)
				Debug.LogWarning("[PartConflicts] Error loading Conflicts Data: No Searches Found");
			return false;
		}
		
		if (impossiblePartSequenceList.partConflicts.Count == 0) {
            if (!UIManager.GUNSTRUCTION_SOLSANIA)
				Debug.LogWarning("[PartConflicts] Error loading Conflicts Data: No Conflicts  Found");
			return false;
		}

		possibleConflicts = impossiblePartSequenceList;
		return true;
	}
	
	/// <summary>
	/// Returns a bool and stores its result in possibleConflicts rather than returning an instance.
	/// </summary>
	public static bool CreateFromXML(string _filePath) {
		XmlNode partConflictRoot = XML.LoadRootXmlNodeFromFile( _filePath, "ConflictData");
		if (partConflictRoot == null)
			return false;
		
		PartConflicts impossiblePartSequenceList = new PartConflicts();
		foreach (XmlNode passNode in partConflictRoot.ChildNodes) {
			if (XML.InvalidXmlNode(passNode, "Searches"))
				continue;
			
			foreach (XmlNode everyOtherPartNode in passNode.ChildNodes) {
				if (XML.InvalidXmlNode(everyOtherPartNode, "Search"))
					continue;
				
				PartConflict_Search search = PartConflict_Search.CreateFromXML(everyOtherPartNode);
				if (search != null)
					impossiblePartSequenceList.AddSearch(search);
			}
		}
		
		foreach (XmlNode passNode in partConflictRoot.ChildNodes) {
			if (XML.InvalidXmlNode(passNode, "Conflicts"))
				continue;
			
			foreach (XmlNode everyOtherPartNode in passNode.ChildNodes) {
				if (XML.InvalidXmlNode(everyOtherPartNode, "Conflict"))
					continue;
				
				PartConflict conflict = PartConflict.CreateFromXML(everyOtherPartNode, impossiblePartSequenceList);
				if (conflict != null)
					impossiblePartSequenceList.AddConflict(conflict);
			}
		}
		
		if (impossiblePartSequenceList.searchList.Count == 0) {
			Debug.LogWarning("[PartConflicts] Error loading ("+_filePath+") Conflicts Data: No Searches Found");
			return false;
		}
		
		if (impossiblePartSequenceList.partConflicts.Count == 0) {
			Debug.LogWarning("[PartConflicts] Error loading ("+_filePath+") Conflicts Data: No Conflicts  Found");
			return false;
		}

		possibleConflicts = impossiblePartSequenceList;
		return true;
	}
}
