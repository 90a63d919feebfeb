/*
 * Pairs two bundles as mutually exclusive choices, read from EitherOrGroups XML. LoadFromXml
 * stores only the two bundle ids and adds them to the caller's id list so those bundles can be
 * loaded. SetBundleInformation must run afterwards to resolve the ids to BundleInformation objects
 * and to take each side's root category from its first bundle part. Both lookups scan the static
 * list.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

[System.Serializable]
public class EitherOrGroup
{
    public string name;
    public BundleInformation groupA;
    public BundleInformation groupB;
    public Category rootCategoryA;
    public Category rootCategoryB;

    /// <summary>
    /// -1 marks an id that is unset or failed to parse.
    /// </summary>
    public int groupAId = -1;
    public int groupBId = -1;


    public EitherOrGroup() {}


    public static List<EitherOrGroup> eitherOrGroups = new List<EitherOrGroup>();

    public static void ResetEitherOrGroup() {
        eitherOrGroups.Clear();
    }

    /// <summary>
    /// Locates an Either or group containing the specified parameter
    /// </summary>
    /// <param name="_category"></param>
    /// <returns></returns>
    public static EitherOrGroup GetEitherOrGroup(Category _category) {
        // Reads groupA.category, so it must run after SetBundleInformation. A group left
        // unresolved makes it throw NullReferenceException. It matches on the bundles' own
        // categories, not on rootCategoryA or rootCategoryB.
        foreach (EitherOrGroup eitherOrGroup in eitherOrGroups) { 
            if (eitherOrGroup.groupA.category == _category || eitherOrGroup.groupB.category == _category)
                return eitherOrGroup;        
        }

        return null;
    }

    public static EitherOrGroup GetEitherOrGroup( string _groupName) {
        foreach (EitherOrGroup eogroup in eitherOrGroups) {
            // Exact, case-sensitive match that returns the first group with that name.
            if (eogroup.name.Equals( _groupName))
                return eogroup;
        }

        return null;
    }

    /// <summary>
    /// Processes every group even after a failure and returns false if any group lacks a bundle or
    /// a root category. Failed groups stay in the list with null fields.
    /// </summary>
    public static bool SetBundleInformation() {
        bool errors = false;

        foreach (EitherOrGroup eogroup in eitherOrGroups) {
            eogroup.groupA = BundleInformation.GetBundleInformation(eogroup.groupAId);
            eogroup.groupB = BundleInformation.GetBundleInformation(eogroup.groupBId);

            if (eogroup.groupA == null || eogroup.groupB == null) {
                Debug.LogWarning("[EitherOrGroup] Failed to connect groupA or groupB for either or group (" + eogroup.name + ")");
                errors = true;
            }
            else {
                if (eogroup.groupA.bundleParts.Count > 0)
                {
                    // A side's root category is the category of the part with the first id in its
                    // bundle. An empty bundle leaves it null, which fails the check below.
                    PartInformation piA = PartInformation.GetPartInformation(eogroup.groupA.bundleParts[0].id);
                    if (piA != null)
                    {
                        eogroup.rootCategoryA = piA.category;
                    }
                }

                if (eogroup.groupB.bundleParts.Count > 0)
                {
                    PartInformation piB = PartInformation.GetPartInformation(eogroup.groupB.bundleParts[0].id);
                    if (piB != null)
                    {
                        eogroup.rootCategoryB = piB.category;
                    }
                }

                if (eogroup.rootCategoryA == null || eogroup.rootCategoryB == null)
                {
                    Debug.LogWarning("[EitherOrGroup] Failed to find root category for groupA or groupB for either or group (" + eogroup.name + ")");
                    errors = true;
                }
            }
        }

        return !errors;
    }

    /// <summary>
    /// Appends to the static list without clearing it. Returns false only when the root is missing.
    /// A group with a missing attribute is skipped silently.
    /// </summary>
    public static bool LoadFromXml(string _content, List<int> _bundleIds) {
        Debug.Log("[EitherOrGroup] Loading either or groups\n" + _content);
        
        XmlNode rootNode = XML.LoadRootXmlNode(_content, "EitherOrGroups");
        if (rootNode == null)
            return false;

        foreach (XmlNode node in rootNode.ChildNodes) {
            if (XML.InvalidXmlNode(node, "EitherOrGroup"))
                continue;

            EitherOrGroup eitherOrGroup = new EitherOrGroup();
            if (node.Attributes["name"] == null || node.Attributes["bundleAId"] == null || node.Attributes["bundleBId"] == null)
                continue;

            eitherOrGroup.name = node.Attributes["name"].Value;
            // A failed TryParse sets the id to 0, so it is set to -1 to fail the non-negative
            // check below.
            if (!int.TryParse(node.Attributes["bundleAId"].Value, out eitherOrGroup.groupAId)) {
                Debug.LogWarning("[PartInformation] Unable to parse group A bundle id " + node.Attributes["bundleAId"].Value + " for part " + eitherOrGroup.name);
                eitherOrGroup.groupAId = -1;
            }

            if (!int.TryParse(node.Attributes["bundleBId"].Value, out eitherOrGroup.groupBId)) {
                Debug.LogWarning("[PartInformation] Unable to parse group A bundle id " + node.Attributes["bundleBId"].Value + " for part " + eitherOrGroup.name);
                eitherOrGroup.groupBId = -1;
            }
            
            // Both ids must be valid. With bundleAId="3" and bundleBId="x", B becomes -1, so the
            // group is dropped and neither id is added. Each id enters _bundleIds at most once.
            if (eitherOrGroup.groupAId >= 0 && eitherOrGroup.groupBId >= 0) {
                if (!_bundleIds.Contains( eitherOrGroup.groupAId))
                    _bundleIds.Add( eitherOrGroup.groupAId);

                if (!_bundleIds.Contains( eitherOrGroup.groupBId))
                    _bundleIds.Add( eitherOrGroup.groupBId);

                eitherOrGroups.Add( eitherOrGroup);
            }
        }

        return true;
    }
}
