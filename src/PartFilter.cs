/*
 * Decides whether one part is excluded by a single criterion, returning true to drop it, in the
 * same way as BundleFilter. Unlike BundleFilter, it holds a list of accepted values, and a part is
 * kept when it matches any of them. It adds a Weight check and two mount checks: HasMount looks at
 * the prefab's mount point names, and MountsTo looks at the part's own mount point name. Range
 * mode is chosen when filterValues is null, as the range constructor leaves it, or empty.
 * TryReadNumber is the shared reader of numbers in metadata text.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class PartFilter
{
	public PartFilter(string _filterName, string _filterField, string _filterDisplayField, string _filterValue) { filterName = _filterName; filterField = _filterField; filterDisplayField = _filterDisplayField; filterValues = new List<string>(); filterValues.Add(_filterValue); }
	public PartFilter(string _filterField, string _filterValue) { filterField = _filterField; filterValues = new List<string>(); filterValues.Add(_filterValue); }
	/// <summary>
	/// The caller's list is stored by reference, so later changes to that list change this filter.
	/// </summary>
	public PartFilter(string _filterField, List<string> _filterValues) { filterField = _filterField; filterValues = _filterValues; }
	public PartFilter(string _filterField, float _minimumValue, float _maximumValue) { filterField = _filterField; filterValues = null; minimumValue = _minimumValue; maximumValue = _maximumValue; }

	public string filterName;
	public string filterField;
	public string filterDisplayField;
	public List<string> filterValues;
	
	public float minimumValue;
	public float maximumValue;

	// Returns true if these bundles should be filtered OUT
	public bool FilterPartInformation(PartInformation _partInfo)
	{
		if(_partInfo == null)
			return false;

		switch(filterField)
		{
			case "Manufacturer":
				if(_partInfo.manufacturer != null)
					return FilterStringValue(_partInfo.manufacturer.name);
				return true;
			case "MSRP":
				return FilterFloatValue(_partInfo.msrp);
			case "Weight":
				return FilterFloatValue(_partInfo.weight);
			case "Available":
				return _partInfo.noLongerAvailable;
			// The part is kept when any prefab mount point name equals any filter value exactly,
			// case included; a part with no prefab or no mount list is dropped.
			case "HasMount":		// Only valid for filtering non-appearance parts
				if(_partInfo.prefab != null && _partInfo.prefab.mountPoints != null)
				{
					foreach(PrefabMountPointOffset mount in _partInfo.prefab.mountPoints)
					{
						foreach(string filterValue in filterValues)
						{
							if(mount.name == filterValue)
								return false;
						}
					}
				}
				return true;
			// The name is either one mount or a comma-separated list whose pieces are compared
			// exactly, so in "Rail, Muzzle" the second piece is " Muzzle" with its space. An empty
			// filterValues list drops the part.
			case "MountsTo":		// Only valid for filtering non-appearance parts
			{
				foreach(string filterValue in filterValues)
				{
					// Is it a comma-separated list of possible mounts?
					if(_partInfo.mountPointName.IndexOf(',') > 0)
					{
						string[] mountPoints = _partInfo.mountPointName.Split(',');
						
						foreach(string mountPoint in mountPoints)
						{
							if(mountPoint == filterValue)
								return false;		// We found a mount were interested in
						}
					}
					else
					{
						if(_partInfo.mountPointName == filterValue)
							return false;
					}
				}
				return true;
			}
			// Only the first entry of filterValues is read as the bound; the price and length
			// cases work as in BundleFilter.
			case "Price Min":
			{
				float minPrice = 0f;
				
				if(float.TryParse(filterValues[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out minPrice) && _partInfo.msrp >= minPrice)
					return false;
				
				return true;
			}
			case "Price Max":
			{
				float maxPrice = 0f;
				
				if(float.TryParse(filterValues[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out maxPrice) && _partInfo.msrp <= maxPrice)
					return false;
				
				return true;
			}
			case "Length Min":
			{
				float minLength = 0f;
				
				if(float.TryParse(filterValues[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out minLength))
				{
					string lengthValue = _partInfo.GetMetadataValue("Length");
					
					if(string.IsNullOrEmpty(lengthValue))
						lengthValue = _partInfo.GetMetadataValue("BarrelLength");
				
					if(!string.IsNullOrEmpty(lengthValue))
					{
						float barrelLength = 0f;
						
						if(TryReadNumber(lengthValue, out barrelLength) && barrelLength >= minLength)
							return false;
					}
				}
				
				return true;
			}
			case "Length Max":
			{
				float maxLength = 0f;
				
				if(float.TryParse(filterValues[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out maxLength))
				{
					string lengthValue = _partInfo.GetMetadataValue("Length");
					
					if(string.IsNullOrEmpty(lengthValue))
						lengthValue = _partInfo.GetMetadataValue("BarrelLength");
				
					if(!string.IsNullOrEmpty(lengthValue))
					{
						float barrelLength = 0f;
						
						if(TryReadNumber(lengthValue, out barrelLength) && barrelLength <= maxLength)
							return false;
					}
				}
				
				return true;
			}
		}
		
		string metadataValue = _partInfo.GetMetadataValue(filterField);
		
		if(metadataValue == null)
			return true;

		// Is this a numerical field?
		if(filterValues == null || filterValues.Count == 0)
		{
			float number = 0f;
			
			// With no digits the part is filtered out.
			if(!TryReadNumber(metadataValue, out number))
				return true;
			
			return FilterFloatValue(number);
		}

		// It's a string field
		return FilterStringValue(metadataValue);
	}
	
	/// <summary>
	/// Reads the first number in a metadata value, so "16 in" reads as 16; false when it holds no
	/// digits. Parts and bundles both read numbers this way.
	/// </summary>
	public static bool TryReadNumber(string _text, out float _number)
	{
		// The pattern takes the first run of digits with an optional decimal part: "16.5 in" reads
		// as 16.5 and "about 7" as 7. Text with no digits gives no match, so the parse fails and
		// false is returned; the shown callers pass only non-null text.
		string numberText = System.Text.RegularExpressions.Regex.Match(_text, @"(([-+]?[0-9]*\.)?[0-9]+)").Value;
		return float.TryParse(numberText, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _number);
	}
	
	/// <summary>
	/// Matches whole strings against each value ignoring case and stops at the first match. The
	/// result is that of the last comparison made, so with an empty list the part is dropped.
	/// </summary>
	bool FilterStringValue(string _value)
	{
		if(_value == null)
			return true;
		
		bool returnVal = true;

		foreach(string filterValue in filterValues)
		{
			string lowercaseFilterValue = filterValue.ToLowerInvariant();
			string lowercaseValue = _value.ToLowerInvariant();
			
			returnVal = !(lowercaseFilterValue.Equals(lowercaseValue));
	
			Debug.Log("[PartFilter] Filter: "+filterField + " Value: ("+lowercaseFilterValue+") Gun: ("+lowercaseValue+") Returns: "+returnVal);
		
			if(!returnVal)
				break;
		}
		return returnVal;
	}
	
	/// <summary>
	/// Inclusive bounds, as in BundleFilter: a value equal to minimumValue or maximumValue is kept.
	/// </summary>
	bool FilterFloatValue(float _value)
	{
		bool returnVal = (_value < minimumValue || _value > maximumValue);

		Debug.Log("[PartFilter] Filter: "+filterField + " Value: ("+minimumValue+", "+maximumValue+") Gun: ("+_value+") Returns: "+returnVal);

		return returnVal;
	}
}
