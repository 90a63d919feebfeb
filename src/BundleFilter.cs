/*
 * Decides whether one bundle is excluded by a single criterion, returning true to drop it. The
 * constructor chosen sets the mode: the string constructors fill filterValue for case-insensitive
 * equality, while the range constructor leaves it null and sets inclusive bounds. FilterBundle
 * handles the fixed fields Manufacturer, MSRP, Available and the price and length bounds directly.
 * Any other filterField is treated as a metadata key, with a range test when filterValue is null
 * and an equality test otherwise. Numbers inside metadata text are read through
 * PartFilter.TryReadNumber, so bundles and parts parse them alike.
 */
using UnityEngine;

[System.Serializable]
public class BundleFilter
{
	public BundleFilter(string _filterName, string _filterField, string _filterDisplayField, string _filterValue) { filterName = _filterName; filterField = _filterField; filterDisplayField = _filterDisplayField; filterValue = _filterValue; }
	public BundleFilter(string _filterField, string _filterValue) { filterField = _filterField; filterValue = _filterValue; }
	/// <summary>
	/// Leaving filterValue null is what sends a metadata field to the range test in FilterBundle.
	/// </summary>
	public BundleFilter(string _filterField, float _minimumValue, float _maximumValue) { filterField = _filterField; filterValue = null; minimumValue = _minimumValue; maximumValue = _maximumValue; }

	public string filterName;
	public string filterField;
	public string filterDisplayField;
	public string filterValue;
	
	/// <summary>
	/// Inclusive bounds read only by FilterFloatValue: with 10 and 20, a value of 20 is kept and
	/// 20.5 is dropped.
	/// </summary>
	public float minimumValue;
	public float maximumValue;

	// Returns true if these bundles should be filtered OUT
	public bool FilterBundle(BundleInformation _bundle)
	{
		// A null bundle is kept rather than dropped.
		if(_bundle == null)
			return false;

		switch(filterField)
		{
			case "Manufacturer":
				if(_bundle.manufacturer != null)
					return FilterStringValue(_bundle.manufacturer.name);
				return true;
			case "MSRP":
				return FilterFloatValue(_bundle.msrp);
			// Ignores filterValue: every bundle marked no longer available is dropped.
			case "Available":
				return _bundle.noLongerAvailable;
			// The bound is parsed from filterValue with the invariant culture, so "12.5" reads the
			// same on any device locale, and an unparsable bound drops every bundle. With "100",
			// an msrp of 99.99 is dropped and 100 is kept.
			case "Price Min":
			{
				float minPrice = 0f;
				
				if(float.TryParse(filterValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out minPrice) && _bundle.msrp >= minPrice)
					return false;
				
				return true;
			}
			case "Price Max":
			{
				float maxPrice = 0f;
				
				if(float.TryParse(filterValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out maxPrice) && _bundle.msrp <= maxPrice)
					return false;
				
				return true;
			}
			// "Length" metadata is preferred and "BarrelLength" is used only when it is missing or
			// empty; a bundle with neither is dropped.
			case "Length Min":
			{
				float minLength = 0f;
				
				if(float.TryParse(filterValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out minLength))
				{
					string lengthValue = _bundle.GetMetadataValue("Length");
					
					if(string.IsNullOrEmpty(lengthValue))
						lengthValue = _bundle.GetMetadataValue("BarrelLength");
				
					if(!string.IsNullOrEmpty(lengthValue))
					{
						// The number is pulled from the text as in the number path below, so "16 in"
						// reads as 16; a length with no number filters the bundle out.
						float barrelLength = 0f;
						
						if(PartFilter.TryReadNumber(lengthValue, out barrelLength) && barrelLength >= minLength)
							return false;
					}
				}
				
				return true;
			}
			case "Length Max":
			{
				float maxLength = 0f;
				
				if(float.TryParse(filterValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out maxLength))
				{
					string lengthValue = _bundle.GetMetadataValue("Length");
					
					if(string.IsNullOrEmpty(lengthValue))
						lengthValue = _bundle.GetMetadataValue("BarrelLength");
				
					if(!string.IsNullOrEmpty(lengthValue))
					{
						float barrelLength = 0f;
						
						if(PartFilter.TryReadNumber(lengthValue, out barrelLength) && barrelLength <= maxLength)
							return false;
					}
				}
				
				return true;
			}
		}
		
		// Any other field is a metadata key; a bundle without that key is dropped whichever mode
		// is set.
		string metadataValue = _bundle.GetMetadataValue(filterField);
		
		if(metadataValue == null)
			return true;

		// Is this a numerical field?
		if(filterValue == null)
		{
			float number = 0f;
			
			// With no digits the bundle is filtered out.
			if(!PartFilter.TryReadNumber(metadataValue, out number))
				return true;
			
			return FilterFloatValue(number);
		}

		// It's a string field
		return FilterStringValue(metadataValue);
	}
	
	/// <summary>
	/// Compares whole strings ignoring case, so "ACME" matches a filter of "acme" and the bundle is
	/// kept; any other text drops it.
	/// </summary>
	bool FilterStringValue(string _value)
	{
		if(_value == null)
			return true;
		
		string lowercaseFilterValue = filterValue.ToLowerInvariant();
		string lowercaseValue = _value.ToLowerInvariant();
		
		bool returnVal = !(lowercaseFilterValue.Equals(lowercaseValue));

		Debug.Log("[BundleFilter] Filter: "+filterField + " Value: ("+lowercaseFilterValue+") Gun: ("+lowercaseValue+") Returns: "+returnVal);
		
		return returnVal;
	}
	
	bool FilterFloatValue(float _value)
	{
		bool returnVal = (_value < minimumValue || _value > maximumValue);

		Debug.Log("[BundleFilter] Filter: "+filterField + " Value: ("+minimumValue+", "+maximumValue+") Gun: ("+_value+") Returns: "+returnVal);

		return returnVal;
	}
}
