/*
 * Orders PartInformation entries for a part list by applying a fixed chain of rules in turn. First
 * come nulls, then the hero-part, vendor-validity and conflict checks, each of which can be
 * switched off. Last comes one chosen field: a built-in field, or a named metadata value parsed
 * according to a type tag. The instance is stateful, so callers configure it with Reset or
 * SetComparisonField before sorting. Only the final field step is reversed by descendingOrder.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Globalization;

public class PartInformationComparer : IComparer<PartInformation>
{
    /// <summary>
    /// These three priority switches are left alone by SetComparisonField and turned back on only
    /// by Reset, so turning one off persists across field changes.
    /// </summary>
    public bool defaultSort;
    public bool compareHeroParts;
    public bool sortVendorCompleteParts;
    public bool descendingOrder;
    public bool sortConflicts;
    /// <summary>
    /// SetComparisonField sets at most one of these five flags. When none is set and metadataField
    /// is null, the field step in Compare yields 0.
    /// </summary>
    bool manufacturer;
    bool msrp;
    bool weight;
    bool available;
    bool releaseDate;
    /// <summary>
    /// metadataField holds any field name that is not one of the five built-in names. metadataType
    /// chooses how Compare reads its values: "Number", "Alpha", "TwistRate" or "Mag", with anything
    /// else giving a tie.
    /// </summary>
    string metadataField;
    string metadataType;

    public PartInformationComparer()
    {
        Reset();
    }

    /// <summary>
    /// Restores the initial state: ascending order, all priority rules on, and no field chosen, so
    /// non-null parts that pass the priority rules equally compare as 0.
    /// </summary>
    public void Reset()
    {
        defaultSort = true;
        compareHeroParts = true;
        sortVendorCompleteParts = true;
        sortConflicts = true;
        descendingOrder = false;
        manufacturer = false;
        msrp = false;
        weight = false;
        available = false;
        releaseDate = false;
        metadataField = null;
        metadataType = null;
    }

    /// <summary>
    /// Switches to a single sort field, clearing whichever field was chosen before, and stores the
    /// metadata type even when a built-in name is picked.
    /// </summary>
    public void SetComparisonField(string _fieldName, bool _descendingOrder = false, string _metadataType = "")
    {
        defaultSort = false;
        descendingOrder = _descendingOrder;

        manufacturer = false;
        msrp = false;
        weight = false;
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
            case "Weight":
                weight = true;
                break;
            case "Available":
                available = true;
                break;
            case "Newly Added":
                releaseDate = true;
                break;
            // Any unrecognised name, including an empty one, is treated as a metadata key; an
            // empty or null key later skips the metadata branch.
            default:
                metadataField = _fieldName;
                break;
        }
    }

    /// <summary>
    /// Each rule below returns as soon as it separates the two parts, so an earlier rule always
    /// outranks a later one.
    /// </summary>
    public int Compare(PartInformation _partInfo1, PartInformation _partInfo2)
    {
        // NEVER EVER EVER EVER return 0 for an uneual comparison or C# gets REALLY confused
        // and the order of the output parts goes droopy and you can no longer find your part and
        // you lose a whole bunch of time fixing it or rolling back source control and almost
        // screw up a major release because of a tiny oversight

        if (_partInfo1 == null && _partInfo2 == null)
        {
            return 0;
        }

        // A null part sorts before any non-null part.
        if (_partInfo1 == null)
        {
            return -1;
        }

        if (_partInfo2 == null)
        {
            return 1;
        }


        // The larger isHeroPart value sorts first, for example 1 before 0.
        if (compareHeroParts && _partInfo1.isHeroPart != _partInfo2.isHeroPart)
        {
            // hero parts get priority
            if (_partInfo1.isHeroPart > _partInfo2.isHeroPart)
                return -1;
            else if (_partInfo2.isHeroPart > _partInfo1.isHeroPart)
                return 1;
        }

        // Only applied when both parts have a manufacturer; if either lacks one, this rule is
        // skipped.
        if (sortVendorCompleteParts &&
            _partInfo1.manufacturer != null && _partInfo2.manufacturer != null &&
            _partInfo1.manufacturer.valid != _partInfo2.manufacturer.valid)
        {
            // valid parts from vendors complete the gun and get priority
            if (_partInfo1.manufacturer.valid)
                return -1;
            else if (_partInfo2.manufacturer.valid)
                return 1;
        }


        if (sortConflicts)
        {
            // put conflicting parts towards the back; two conflicting parts go on to the field
            bool conflict1 = GunModel.currentGun.PartCausesConflict(_partInfo1, false);
            if (conflict1 != GunModel.currentGun.PartCausesConflict(_partInfo2, false))
                return conflict1 ? 1 : -1;
        }

        // Stays 0 when the chosen field cannot tell the parts apart.
        int comparisonResult = 0;

        // If either manufacturer is null, the chain falls through to the metadata branch, and
        // metadataField is null after choosing "Manufacturer", so the result is a tie.
        if (manufacturer && _partInfo1.manufacturer != null && _partInfo2.manufacturer != null)
        {
            // sort alphabetically by manufacturer name
            comparisonResult = _partInfo1.manufacturer.name.CompareTo(_partInfo2.manufacturer.name);
        }
        else if (msrp)
        {
            comparisonResult = _partInfo1.msrp.CompareTo(_partInfo2.msrp);
        }
        else if (weight)
        {
            comparisonResult = _partInfo1.weight.CompareTo(_partInfo2.weight);
        }
        else if (releaseDate)
        {
            // sort so that newest parts are placed first in the rebuild
			comparisonResult = _partInfo2.id.CompareTo(_partInfo1.id);
        }
        else if (available)
        {
            // The part that is still available sorts first; two parts with the same flag tie.
            if(_partInfo1.noLongerAvailable != _partInfo2.noLongerAvailable)
            {
                if (!_partInfo1.noLongerAvailable)
                    comparisonResult = -1;

                if (!_partInfo2.noLongerAvailable)
                    comparisonResult = 1;
            }
						
		}
		else if (!string.IsNullOrEmpty(metadataField))
        {
            string metadataValue1 = _partInfo1.GetMetadataValue(metadataField);
            string metadataValue2 = _partInfo2.GetMetadataValue(metadataField);

            // A part that has the field sorts before one that lacks it; two that lack it tie.
            if (metadataValue1 == null || metadataValue2 == null)
            {
                if (metadataValue1 != null)
                    comparisonResult = -1;
                else if (metadataValue2 != null)
                    comparisonResult = 1;
            }
            else
            {
                switch (metadataType)
                {
                    case "Number":
                        // Takes the first signed decimal in the text, for example "12.5 in" gives
                        // "12.5" and "-.75mm" gives "-.75".
                        Regex rgx = new Regex(@"[-+]?([0-9]*\.)?[0-9]+");
                        string mat1 = rgx.Match(metadataValue1).Value;
                        string mat2 = rgx.Match(metadataValue2).Value;


                        if (!string.IsNullOrEmpty(mat1) && !string.IsNullOrEmpty(mat2))
                        {
                            float val1 = float.Parse(mat1, CultureInfo.InvariantCulture);
                            float val2 = float.Parse(mat2, CultureInfo.InvariantCulture);
                            comparisonResult = val1.CompareTo(val2);
                        }
                        else
                            // failed to parse, sorting by string
                            comparisonResult = metadataValue1.CompareTo(metadataValue2);
                        break;
                    case "Alpha":
                        comparisonResult = metadataValue1.CompareTo(metadataValue2);
                        break;
                    case "TwistRate":
                        // sort based on the second number
                        string[] parts1 = metadataValue1.Split(':');
                        string[] parts2 = metadataValue2.Split(':');

                        // Compares the number after the colon, e.g. "1:7" against "1:10" gives 7 <
                        // 10, and "1:9.45" reads as 9.45. Values without exactly one colon and a
                        // number after it tie.
                        float twist1 = 0.0f;
                        float twist2 = 0.0f;
                        if (parts1.Length == 2 && parts2.Length == 2 && float.TryParse(parts1[1], NumberStyles.Float, CultureInfo.InvariantCulture, out twist1) && float.TryParse(parts2[1], NumberStyles.Float, CultureInfo.InvariantCulture, out twist2))
                        {
                            comparisonResult = twist1.CompareTo(twist2);

                        }
                        break;
                    case "Mag":
                        // sort based on the decimal value
                        string commonOptics1 = metadataValue1;
                        string commonOptics2 = metadataValue2;

                        // A range such as "3-9x" keeps the piece after the dash, "9x"; text with
                        // no dash or more than one dash is used whole.
                        string[] commonOptics1Parts = metadataValue1.Split('-');
                        string[] commonOptics2Parts = metadataValue2.Split('-');

                        if (commonOptics1Parts.Length == 2)
                        {
                            commonOptics1 = commonOptics1Parts[1];
                        }

                        if (commonOptics2Parts.Length == 2)
                        {
                            commonOptics2 = commonOptics2Parts[1];
                        }

                        // Drops the final character, for example "9x" becomes "9". Math.Max keeps
                        // an empty value from giving a negative length, leaving "", which then
                        // fails to parse.
                        string commonOpticsNumber1 = commonOptics1.Substring(0, Math.Max(commonOptics1.Length - 1, 0));
                        string commonOpticsNumber2 = commonOptics2.Substring(0, Math.Max(commonOptics2.Length - 1, 0));

                        float commonOpticsFloat1 = 0.0f;
                        float commonOpticsFloat2 = 0.0f;

                        if (float.TryParse(commonOpticsNumber1, NumberStyles.Float, CultureInfo.InvariantCulture, out commonOpticsFloat1) && float.TryParse(commonOpticsNumber2, NumberStyles.Float, CultureInfo.InvariantCulture, out commonOpticsFloat2))
                        {
                            comparisonResult = commonOpticsFloat1.CompareTo(commonOpticsFloat2);
                        }
                        else
                        {
                            // On a failed parse the pair is left tied at 0.
                            Debug.LogWarning("[PartInformationComparer] Failed to parse magnifcation value (1:" + commonOpticsNumber1 + ", 2:" + commonOpticsNumber2 + ")");
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        // Only the field result is negated; nulls, hero parts, vendor validity and conflicts keep
        // their direction, so a conflicting part still sorts after a non-conflicting one.
        if (descendingOrder)
            return comparisonResult * -1;

        return comparisonResult;
    }
}
