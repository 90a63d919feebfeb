/*
 * Orders BundleInformation objects for sorting. A caller picks one sort key with
 * SetComparisonField and then hands the comparer to a sort. Compare first applies fixed tiers:
 * nulls, then the hero flag, then manufacturer validity. Only after those does it compare by the
 * chosen key, and descendingOrder flips only that key result. Reset clears every key, so non-null
 * bundles that pass the tiers compare equal.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Globalization;

public class BundleInformationComparer : IComparer<BundleInformation>
{	
	public bool compareHeroParts = true;
	public bool sortVendorCompleteParts = true;
	public bool descendingOrder = false;

	bool manufacturer = false;
	bool msrp = false;
	bool available = false;
	bool releaseDate = false;

	string metadataField = null;
	string metadataType = null;

	public BundleInformationComparer()
	{
		Reset();
	}
	
	public void Reset()
	{
		compareHeroParts = true;
		sortVendorCompleteParts = true;
		descendingOrder = false;

		manufacturer = false;
		msrp = false;
		available = false;
		releaseDate = false;
		
		metadataField = null;
		metadataType = null;
	}

	/// <summary>
	/// Every key flag is cleared first, so at most one key is active. Any name that is not
	/// recognised becomes a metadata field name. The default empty metadataType matches no case, so
	/// metadata values then compare equal.
	/// </summary>
	public void SetComparisonField(string _fieldName, bool _descendingOrder=false, string _metadataType="")
	{
		descendingOrder = _descendingOrder;

		manufacturer = false;
		msrp = false;
		available = false;
		releaseDate = false;

		metadataField = null;
		metadataType = _metadataType;

		switch (_fieldName)
		{
		case "Manufacturer":
			manufacturer = true;
			break;
		case "MSRP":
			msrp = true;
			break;
		case "Available":
			available = true;
			break;
		case "Newly Added":
			releaseDate = true;
			break;
		default:
			metadataField = _fieldName;
			break;
		}
	}
	
	public int Compare(BundleInformation _bundle1, BundleInformation _bundle2)
	{
		// Nulls sort first, and because these return early, descendingOrder never moves them.
		if (_bundle1 == null && _bundle2 == null)
			return 0;
		else if (_bundle1 == null)
			return -1;
		else if (_bundle2 == null)
			return 1;
		
		// The bundle with the larger isHeroBundle value sorts first. This early return is not
		// reversed by descendingOrder.
		if (compareHeroParts && _bundle1.isHeroBundle != _bundle2.isHeroBundle)
		{
			if (_bundle1.isHeroBundle > _bundle2.isHeroBundle)
				return -1;
			else if (_bundle2.isHeroBundle > _bundle1.isHeroBundle)
				return 1;
		}

		// Applies only when both manufacturers exist. The one whose manufacturer is valid sorts
		// ahead in either direction.
		if (sortVendorCompleteParts && _bundle1.manufacturer != null && _bundle2.manufacturer != null && _bundle1.manufacturer.valid != _bundle2.manufacturer.valid)
		{
			if (_bundle1.manufacturer.valid) return -1;
			else if (_bundle2.manufacturer.valid) return 1;
		}		

		int result = 0;

		// If either manufacturer is null, none of the later branches run and the pair ties.
		if (manufacturer && _bundle1.manufacturer != null && _bundle2.manufacturer != null)
		{
			result = _bundle1.manufacturer.name.CompareTo(_bundle2.manufacturer.name);
		}
		else if (msrp)
		{
			result = _bundle1.msrp.CompareTo(_bundle2.msrp);
		}
		else if (releaseDate)
		{
			// The arguments are swapped so that the higher id sorts first in ascending order.
			result = _bundle2.id.CompareTo(_bundle1.id);
		}
		else if (available)
		{
			// A bundle still available, with noLongerAvailable false, sorts before one that is
			// not.
			if (_bundle1.noLongerAvailable != _bundle2.noLongerAvailable)
			{
				if (!_bundle1.noLongerAvailable) result = -1;
				if (!_bundle2.noLongerAvailable) result = 1;
			}
		}
		else if (!string.IsNullOrEmpty(metadataField))
		{
			string data1 = _bundle1.GetMetadataValue(metadataField);
			string data2 = _bundle2.GetMetadataValue(metadataField);

			// A bundle that has the value sorts before one that lacks it; two that lack it tie.
			if (data1 == null || data2 == null)
			{
				if (data1 != null)
					result = -1;
				else if (data2 != null) result = 1;
			}
			else
			{
				switch (metadataType)
				{
				case "Number":
					//Looks for matches against a pattern for a number value like 1.2345. This will pull the value out of a string like 'VEO 1.0X'
					Regex regex = new Regex(@"[-+]?([0-9]*\.)?[0-9]+");
					string val1 = regex.Match(data1).Value;
					string val2 = regex.Match(data2).Value;
					// If either value has no number in it, the whole strings are compared instead.
					if (!string.IsNullOrEmpty(val1) && !string.IsNullOrEmpty(val2))
					{
						float floatVal1 = float.Parse(val1, CultureInfo.InvariantCulture);
						float floatVal2 = float.Parse(val2, CultureInfo.InvariantCulture);
						
						result = floatVal1.CompareTo(floatVal2);
					}
					else
					{
						result = data1.CompareTo(data2);
					}
					break;
				case "Alpha":
					result = data1.CompareTo(data2);
					break;
				case "TwistRate":
					string[] data1Splits = data1.Split(':');
					string[] data2Splits = data2.Split(':');
					// Only values with exactly one colon are compared, by the number after it.
					// "1:10" compares as 10 and "1:9.45" as 9.45; any other form leaves the pair equal.
					float twistRate1 = 0;
					float twistRate2 = 0;
					// The existing comment above covers which twist-rate values are compared and
					// what they compare as.
					if (data1Splits.Length == 2 && data2Splits.Length == 2 && float.TryParse(data1Splits[1], NumberStyles.Float, CultureInfo.InvariantCulture, out twistRate1) && float.TryParse(data2Splits[1], NumberStyles.Float, CultureInfo.InvariantCulture, out twistRate2))
					{
						result = twistRate1.CompareTo(twistRate2);
					}
					break;
				case "Mag":
					string mag1 = data1;
					string mag2 = data2;
					
					// Only a value with exactly one hyphen is cut down to the part after it, so
					// "3-9x" becomes "9x".
					string[] splitMag1 = mag1.Split('-');
					string[] splitMag2 = mag2.Split('-');
					
					if (splitMag1.Length == 2)
					{
						mag1 = splitMag1[1];
					}
					
					if (splitMag2.Length == 2)
					{
						mag2 = splitMag2[1];
					}
					
					// The last character is dropped before parsing. For example, "9x" parses as 9
					// and "4x" as 4, so 4x sorts before 3-9x.
					string compMag1 = mag1.Substring(0,System.Math.Max(mag1.Length - 1, 0));
					string compMag2 = mag2.Substring(0,System.Math.Max(mag2.Length - 1, 0));
					
					float mag1Val = 0;
					float mag2Val = 0;
					
					if (float.TryParse(compMag1, NumberStyles.Float, CultureInfo.InvariantCulture, out mag1Val) && float.TryParse(compMag2, NumberStyles.Float, CultureInfo.InvariantCulture, out mag2Val))
					{
						result = mag1Val.CompareTo(mag2Val);
					}
					else
					{
						// When parsing fails, a warning is logged and the pair stays equal.
						Debug.LogWarning("[PartInformationComparer] Failed to parse magnifcation value (1:"+compMag1+", 2:" + compMag2+")");
					}
					break;
				default:
					break;
				}
			}
		}

		// Negating reverses only the key result. The null, hero and vendor tiers above already
		// returned.
		if (descendingOrder)
		{
			return result * -1;
		}
		
		return result;
	}
}
