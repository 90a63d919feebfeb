/*
 * Holds one assembled gun as a Unity component: an ordered list of GunModelPart objects hung from
 * a root part, scope groups that tie a scope to its mounts, and the bundles whose prices replace
 * those of their member parts. Parts join through AddPart, AddGunModelPart, AddScopeGroup or the
 * swap methods, all of which end in AddToPartList, which places parents ahead of their children
 * and hands out unique indices from a counter shared with scope groups. Guns are built from saved
 * XML, from full-gun or partial bundles, or by copying another GunModel, and each of these paths
 * ends with ResetUniqueIndices. Download coroutines set downloadingGunState, and Update polls
 * IsLoaded until the models are in, then ticks the parts and reports when an animated move ends.
 * Static fields hold the current gun and the caliber shared by every instance.
 */
using UnityEngine;
using System.Xml;
using System.Collections;
using System.Collections.Generic;

public class GunModel : MonoBehaviour
{
	/// <summary>
	/// CalculateTotalMSRP mirrors this gun's total into the price tally label. AddPartRecursive and
	/// RemovePartRecursive send their first add or remove to it rather than to the instance they
	/// are called on.
	/// </summary>
	public static GunModel currentGun = null;
	public static GunModel heroGun = null;
	public static GunModel downloadingGun = null;
	/// <summary>
	/// Shared by every GunModel. The XML loaders overwrite it with the loaded gun's caliber,
	/// AttachDefaultPartIfMissing reads its size to decide whether a category is optional, and
	/// AddFormData saves it. Loading one gun therefore changes the caliber seen by all of them.
	/// </summary>
	public static Caliber activeCaliber = new Caliber("cal223rem");

	public delegate void ApplyBundleComplete();
	/// <summary>
	/// Set by ApplyBundle. BundleDownloadedCallback calls it once at its end and then clears it,
	/// which can be a later frame when an asset bundle must download first.
	/// </summary>
	public ApplyBundleComplete applyBundleCB = null;

	/// <summary>
	/// Bundles whose parts are on the gun, each held once by AddBundle. CalculateTotalMSRP adds
	/// each bundle's msrp in place of its member parts' prices.
	/// </summary>
	public List<BundleInformation> bundles = new List<BundleInformation>();
	/// <summary>
	/// User-entered prices keyed by bundle. They are written to the form only on a user save, and
	/// CreateCopy gives the copy its own dictionary.
	/// </summary>
	public Dictionary<BundleInformation, float> bundlePrices = new Dictionary<BundleInformation, float>();
	public string gunType = null;
	public string gunCaliber = null;
	public bool wasModified = false;
	/// <summary>
	/// The next index GetUniqueIndex hands out to parts and scope groups. A value of -1 on a part
	/// or group means it has no index yet.
	/// </summary>
	public int uniqueIndex = 0;
	/// <summary>
	/// AddToPartList inserts a part before the first of its children already listed, so parents
	/// come ahead of their children. CreateCopy, ResetUniqueIndices and AddFormData all walk the
	/// list in this order.
	/// </summary>
	public List<GunModelPart> parts = null;
	public List<ScopeGroup> groups = null;

	/// <summary>
	/// Cached results of IsLoaded. AddToPartList clears loaded when a part arrives without a loaded
	/// model, and ApplyBundle clears it before new parts arrive.
	/// </summary>
	public bool loaded = false;
	public bool loadFailed = false;
	public Category rootCategory = null;
	public GunModelPart rootPart = null;
	/// <summary>
	/// True while a move started by MoveToNormalPosition or MoveToExplodeNodes is animating. Update
	/// clears it once no part is still moving and then fires the callback.
	/// </summary>
	private bool partsMoving = false;

	public delegate void PartsNoLongerMovingDelegate(bool _interrupted);
	/// <summary>
	/// The single pending listener for the end of a move. Replacing it calls the old listener with
	/// true; a finished move calls it with false.
	/// </summary>
	private PartsNoLongerMovingDelegate partsNoLongerMovingCallback = null;

	/// <summary>
	/// Sum computed by CalculateTotalMSRP. Adding or removing parts does not update it by itself.
	/// </summary>
	public float gunTotalMSRP = 0.0f;

	/// <summary>
	/// Cached lookup of the price label, shared by all guns. It is looked up again on each update
	/// until it is found.
	/// </summary>
	private static UILabel priceTallyLabel = null;

	/// <summary>
	/// Progress of the current download. ModelData makes Update poll IsLoaded until the state
	/// becomes Finished or Failed, and DownloadFailed reports Failed.
	/// </summary>
	private DownloadingState downloadingGunState = DownloadingState.None;


	//**************************  Basic Functionality ***********************

	public static GunModel CreateInstance(string _gunType, string _rootCategory) 
	{
		// AddComponent below runs Awake, so the lists exist before Show(false), which here acts on
		// an empty parts list. The root category is resolved by name. The new object is parented
		// under the scene's gun node when SceneUtils finds one and stays at the scene root
		// otherwise.
		GameObject gunGameObject = new GameObject("GunModel - NO NAME");
		if (gunGameObject == null) 
		{
			Debug.LogWarning("[GunModel] Could not create GameObject for new GunModel");
			return null;
		}

		GunModel newGunModel = gunGameObject.AddComponent<GunModel>();
		if (newGunModel == null) 
		{
			Debug.LogWarning("[GunModel] Could not create GunModelPart for new GunModel");
			return null;
		}
		newGunModel.gunType = _gunType;
		newGunModel.rootCategory = Category.GetCategory(_rootCategory);
		newGunModel.Show(false);

		Transform gunNodeTransform = SceneUtils.GetGunModelNodeTransform();
		if (gunNodeTransform != null) {
			SceneUtils.ParentAndResetTransform(newGunModel.transform, gunNodeTransform);
		}

		return newGunModel;
	}


	/// <summary>
	/// Starts the counter at 1, so the first index handed out is 1. This lets indices after
	/// ResetUniqueIndices equal list position plus one.
	/// </summary>
	private void Awake()
	{
		uniqueIndex = 1;
		parts = new List<GunModelPart>();
		groups = new List<ScopeGroup>();
		rootPart = null;
		gunTotalMSRP = 0.0f;
		wasModified = false;
	}

	
	/// <summary>
	/// Destroys each part that still has part information. It walks a copy of the list so that
	/// whatever part.Destroy does to parts cannot disturb the enumeration. Afterwards parts and
	/// bundles are null, and AddBundle and RemoveBundle return early on the null bundle list.
	/// </summary>
	public void OnDestroy()
	{
		Debug.Log("[GunModel] OnDestroy() - " + name);
		rootPart = null;

		if (parts != null) {
			List<GunModelPart> partsList = new List<GunModelPart>();
			foreach (GunModelPart part in parts) {
				partsList.Add(part);
			}

			foreach (GunModelPart part in partsList) {
				if (part != null && part.partInfo != null) {
					part.Destroy();
				}
			}

			parts.Clear();
			parts = null;
		}
		if (bundles != null) {
			bundles.Clear();
		}
		bundles = null;
	}


	/// <summary>
	/// Turns every listed part into a scratch part; null entries are skipped.
	/// </summary>
	public void ScratchModel()
	{
		foreach (GunModelPart part in parts) {
			if (part != null) {
				part.ScratchPart();
			}
		}
	}


	/// <summary>
	/// Clones this gun with Instantiate and then rebuilds the copy's parts, groups and bundles by
	/// hand. Cloned components are matched to the originals by uniqueIndex, which Instantiate
	/// carries over. Ordinary parts are relinked first, in list order, then each scope group with
	/// its scope and mounts, and any clone left unmatched is destroyed. The copy ends with freshly
	/// renumbered indices.
	/// </summary>
	public GunModel CreateCopy() 
	{
		//turn on all parts to set their prefabs
		Show(true);

		// Awake runs on the clone, so its parts and groups lists start empty and are filled by the
		// loops below rather than by Instantiate.
		GunModel newGun = Instantiate(this);

		//parent to the node that holds the guns
		SceneUtils.ParentAndResetTransform(newGun.transform, SceneUtils.GetGunModelNodeTransform());

		newGun.name = name + "_Copy";

		//copy all variables
		newGun.uniqueIndex = uniqueIndex;
		newGun.loaded = loaded;
		newGun.loadFailed = loadFailed;
		// The category is looked up again by id rather than copied by reference.
		newGun.rootCategory = Category.GetCategory(rootCategory.id);

		// Bundles are rebuilt later, because AddToPartList re-adds the bundle of any relinked
		// non-scratch part that carries one.
		newGun.bundles.Clear();

		//get copies of parts and groups
		List<GunModelPart> partsCopies = new List<GunModelPart>();
		// Holds every GunModelPart under the clone. Matches are removed as they are used, and
		// whatever remains at the end is destroyed.
		GunModelPart[] newComponents = newGun.GetComponentsInChildren<GunModelPart>();
		foreach (GunModelPart part in newComponents) {
			partsCopies.Add(part);
		}
		List<ScopeGroup> groupsCopies = new List<ScopeGroup>();
		ScopeGroup[] newGroups = newGun.GetComponentsInChildren<ScopeGroup>();
		foreach (ScopeGroup group in newGroups) {
			groupsCopies.Add(group);
		}

		//get list of parts that are inside scope group
		List<GunModelPart> scopePartsList = new List<GunModelPart>();
		if (groups != null) 
		{
			foreach (ScopeGroup group in groups) 
			{
				if (group.scope != null) {
					scopePartsList.Add(group.scope);
				}
				foreach (ScopeMountInformation mount in group.mounts) {
					if (mount.mount != null) {
						scopePartsList.Add(mount.mount);
					}
				}
			}
		}
					
		//go through and link all of the parts with their copies
		foreach (GunModelPart originalPart in parts) 
		{
			if (originalPart == null || originalPart.partInfo == null) {
				continue;
			}

			//ignore scope or mounts
			if (scopePartsList.Contains(originalPart)) {
				continue;
			}

			//find part copy
			GunModelPart partCopy = null;
			foreach (GunModelPart tempPart in partsCopies) {
				if (tempPart.uniqueIndex == originalPart.uniqueIndex) {
					partCopy = tempPart;
					break;
				}
			}

			if (partCopy == null) {
				continue;
			}

			partCopy.FinishCopying(originalPart);

			if (originalPart == rootPart) {
				newGun.rootPart = partCopy;
			}

			// The parent is identified by uniqueIndex, and the mount point by the name of the
			// transform the part hangs from. GetPart(-1) on the copy finds nothing, so a part
			// without a parent takes AddPart's root path. A child's parent must already be in the
			// copy, which the parent-first order of parts provides.
			GunModelPart parentPart = originalPart.GetParentPart();
			int parentPartIndex = -1;
			string mountPointName = null;
			if (parentPart != null) {
				parentPartIndex = parentPart.uniqueIndex;
				if (originalPart.transform.parent != null) {
					mountPointName = originalPart.transform.parent.name;
				}
			}
			
			GunModelPart newGunModelPartParent = newGun.GetPart(parentPartIndex);
			newGun.AddPart(partCopy, newGunModelPartParent, mountPointName);

			// Removing the match shortens later searches and keeps it from being destroyed at the
			// end.
			partsCopies.Remove(partCopy);
		}

		if (groups != null) {
			//go through and link all of the scope groups with their copies
			foreach (ScopeGroup originalGroup in groups) 
			{
				if (originalGroup == null) {
					continue;
				}

				//find group copy
				ScopeGroup groupCopy = null;
				foreach (ScopeGroup tempGroup in groupsCopies) {
					if (tempGroup.uniqueIndex == originalGroup.uniqueIndex) {
						groupCopy = tempGroup;
						break;
					}
				}
				if (groupCopy == null) {
					Debug.LogWarning("[GunModel] Failed to create scope group copy for " + name);
					continue;
				}

				GunModelPart scopeCopy = null;
				//find scope copy
				foreach (GunModelPart tempPart in partsCopies) {
					if (tempPart.uniqueIndex == originalGroup.scope.uniqueIndex) {
						scopeCopy = tempPart;
						scopeCopy.FinishCopying(originalGroup.scope);
						break;
					}
				}

				// A group whose scope has no clone is skipped, and its group clone is destroyed
				// with the leftovers.
				if (scopeCopy == null) {
					continue;
				}

				partsCopies.Remove(scopeCopy);
				
				//setup group
				groupCopy.scope = scopeCopy;
				
				//find the mount copies
				foreach (ScopeMountInformation originalMountInfo in originalGroup.mounts) 
				{
					// For each original mount, this finds its clone, adds it, and rebuilds a
					// ScopeMountInformation with the same bound range names and T. The scope is
					// added just before the first mount with a higher index, which keeps the
					// original index order. For example, scope 7 with mounts 5 and 9 gives mount
					// 5, scope 7, mount 9. If every mount has a lower index, the block after the
					// loop adds the scope last.
					GunModelPart mountPartCopy = null;
					//find mount part copy
					foreach (GunModelPart tempPart in partsCopies) {
						if (tempPart.uniqueIndex == originalMountInfo.mount.uniqueIndex) {
							mountPartCopy = tempPart;
							mountPartCopy.FinishCopying(originalMountInfo.mount);
							break;
						}
					}
					
					if (mountPartCopy == null) {
						continue;
					}
                    
					//add scope before mount
					if (scopeCopy != null && scopeCopy.uniqueIndex < mountPartCopy.uniqueIndex) {
						//do not use AddPartRecursive, because it will add the other groups
						newGun.AddGunModelPart(scopeCopy);
						// Clearing scopeCopy marks the scope as added, so neither a later mount
						// nor the no-mount branch adds it again.
						scopeCopy = null;
					}
					
					//add mount
					//do not use AddPartRecursive, because it will add the other groups
					newGun.AddGunModelPart(mountPartCopy);
					partsCopies.Remove(mountPartCopy);
					
					// Built against groupCopy.scope, the cloned scope, because scopeCopy may
					// already have been cleared above.
					ScopeMountInformation mountInfo = new ScopeMountInformation(groupCopy.scope);
					mountInfo.mount = mountPartCopy;
					mountInfo.mount.scopeGroup = groupCopy;
					
					foreach (string rangeName in originalMountInfo.boundRangeNames) {
						mountInfo.boundRangeNames.Add(rangeName);
					}
					
					// Carries the mount's position along its range over to the copy through GetT
					// and SetFromT.
					mountInfo.SetFromT(originalMountInfo.GetT());
					
					groupCopy.mounts.Add(mountInfo);
				}
				
				//group with no mounts
				if (scopeCopy != null) {
					//do not use AddPartRecursive, because it will add the other groups
					newGun.AddGunModelPart(scopeCopy);
				}
				
				newGun.groups.Add(groupCopy);
				groupsCopies.Remove(groupCopy);
			}
		}

		// A new dictionary with the same keys and prices, so later price edits on either gun do
		// not reach the other.
		newGun.bundlePrices = new Dictionary<BundleInformation, float>(bundlePrices);

		//destroy all the extra objects
		foreach (GunModelPart part in partsCopies) {
			Destroy(part.gameObject);
		}

		foreach (ScopeGroup group in groupsCopies) {
			Destroy(group.gameObject);
		}

		// Renumbers the copy's parts 1..n in its own list order.
		newGun.ResetUniqueIndices();

		return newGun;
	}

	/// <summary>
	/// Post-increment: returns the current counter, then advances it. After a reset the first call
	/// returns 1 and leaves the counter at 2.
	/// </summary>
	public int GetUniqueIndex()
	{
		return uniqueIndex++;
	}


	/// <summary>
	/// Renumbers parts by list position, starting at 1, and regenerates their names; scope groups
	/// keep their indices. Example: three parts get 1, 2 and 3, and the next GetUniqueIndex returns
	/// 4.
	/// </summary>
	public void ResetUniqueIndices() 
	{
		if (parts == null) {
			return;
		}

		uniqueIndex = 1;
		foreach (GunModelPart part in parts) {
			part.uniqueIndex = GetUniqueIndex();
			part.GenerateName();
		}
	}


	/// <summary>
	/// Inserts a price for the bundle or overwrites the stored one.
	/// </summary>
	public void SetUserBundlePrice(BundleInformation _bundle, float _price) {
		if (bundlePrices.ContainsKey(_bundle)) {
			bundlePrices[_bundle] = _price;
		}
		else {
			bundlePrices.Add(_bundle, _price);
		}
	}

	/// <summary>
	/// Returns 0 for a bundle with no stored price.
	/// </summary>
	public float GetUserBundlePrice(BundleInformation _bundle) {
		if (bundlePrices.ContainsKey(_bundle)) {
			return bundlePrices[_bundle];
		}
		return 0.0f;
	}


	/// <summary>
	/// Once loaded is true it is returned without a recheck. Otherwise, with at least one part, it
	/// assumes success and walks the parts. A failed part sets loadFailed and stops the scan, and a
	/// part still without a model clears loaded. Example: parts [loaded, pending, failed] give
	/// loaded false and loadFailed true, while [loaded, loaded] gives true. An empty gun returns
	/// false and leaves loadFailed unchanged.
	/// </summary>
	public bool IsLoaded()
	{
		if (loaded) {
			return true;
		}

		if (parts.Count == 0) {
			return false;
		}

		loaded = true;
		loadFailed = false;
		foreach (GunModelPart part in parts) {
			if (part.loadFailed) {
				loaded = false;
				loadFailed = true;
				break;
			}

			if (!part.modelLoaded) {
				loaded = false;
			}
		}

		return loaded;
	}


	//********************************* Bundles ***************************

	public bool AddBundle(BundleInformation _bundleInfo)
	{
		// Resolves the bundle by id through BundleInformation.GetBundleInformation, so the list
		// stores the registry's instance. It returns false for a null argument, an unknown id, or
		// a null list after OnDestroy. A bundle already present returns false with a log.
		if (_bundleInfo == null) {
			return false;
		}

		BundleInformation bundleInfo = BundleInformation.GetBundleInformation(_bundleInfo.id);
		if (bundleInfo == null) {
			return false;
		}

		if (bundles == null) {
			return false;
		}

		if (bundles.Contains(bundleInfo)) {
			Debug.Log("[GunModel] Trying to add the same bundle to the gun " + _bundleInfo.displayName);
			return false;
		}

		bundles.Add(bundleInfo);

		return true;
	}

	public void RemoveBundle(BundleInformation _bundleInfo)
	{
		// Every part of the bundle becomes an individual part through SetBundle(null) before the
		// bundle itself is dropped.
		if (_bundleInfo == null) {
			return;
		}

		if (bundles == null || !bundles.Contains(_bundleInfo)) {
			return;
		}

		Debug.Log("[GunModel] Removing bundle " + _bundleInfo.displayName);
		//change any parts assigned to this bundle to be individual parts
		foreach (GunModelPart part in parts) {
			if (part.partOfBundle == _bundleInfo) {
				part.SetBundle(null);
			}
		}

		bundles.Remove(_bundleInfo);
	}


	//*************************** ScopeGroups Functionality ************************

	/**
	 * This method does not add scope mounts to the group because they do not exist when the group is created
	 */
	public bool AddScopeGroup(ScopeGroup _group, int _parentPartIndex = -1, string _mountPoint = null, bool _moveAsGroup = false) 
	{
		// The parent is found by uniqueIndex among listed parts. Listed parts always carry an
		// index, so the default -1 finds no parent and a real index is needed. A group without an
		// index draws one from the same counter as the parts, and only the group's scope joins the
		// parts list.
		if (groups.Contains(_group)) {
			Debug.LogWarning("[GunModel] Trying to add the same group to the model " + name);
			return false;
		}

		GunModelPart parentPart = null;
		foreach (GunModelPart part in parts) {
			if (part.uniqueIndex == _parentPartIndex) {
				parentPart = part;
				break;
			}
		}
		if (parentPart == null) {
			Debug.LogWarning("[GunModel] Failed to add group to model (" + name + ") because parent part (" + _parentPartIndex + ") was not found");
			return false;
		}

		//set parent part and mount point
		_group.SetParentPart(parentPart, _mountPoint, _moveAsGroup);

		if (_group.uniqueIndex < 0) {
			_group.uniqueIndex = GetUniqueIndex();
			_group.GenerateName();
		}

		groups.Add(_group);

		//add scope to part list
		AddToPartList(_group.scope);

		return true;
	}


	/// <summary>
	/// Drops the group and marks it unindexed, so a later AddScopeGroup gives it a fresh index.
	/// Each part from GetParts is then removed together with its descendants.
	/// </summary>
	public void RemoveScopeGroup(ScopeGroup _group)
	{
		if (_group == null) {
			return;
		}

		if (groups == null || !groups.Contains(_group)) {
			return;
		}

		groups.Remove(_group);
		_group.uniqueIndex = -1;

		List<GunModelPart> parts = _group.GetParts();
		foreach (GunModelPart part in parts) {
			RemovePartRecursive(part);
		}
	}


	/// <summary>
	/// Re-adds a detached subtree. The top part goes to currentGun under the part holding
	/// _uniqueIndex in this gun. Each descendant from GetComponentsInChildren is re-added under its
	/// recorded parent's index, at the name of the transform it hangs from. A descendant that is a
	/// group's scope goes back through AddScopeGroup as a moving group, which also puts the scope
	/// back in the list.
	/// </summary>
	public void AddPartRecursive(GunModelPart _part, int _uniqueIndex, string _mountPointName)
	{
		currentGun.AddPart(_part, GetPart(_uniqueIndex), _mountPointName);

		GunModelPart[] moveParts = _part.gameObject.GetComponentsInChildren<GunModelPart>();
		foreach (GunModelPart part in moveParts) {
			if (part == _part) {
				continue;
			}
			
			if (part.scopeGroup && part.scopeGroup.scope == part) {
				if (part.scopeGroup.parentPart) {
					//mount cannot be added without the scope, so scope won't be added back to the list
					AddScopeGroup(part.scopeGroup, part.scopeGroup.parentPart.uniqueIndex, part.scopeGroup.transform.parent.name, true);
				}
			}
			else if (part)	{
				AddPart(part, GetPart(part.parentPart.uniqueIndex), part.transform.parent.name);
			}
		}
	}

	/// <summary>
	/// Mirror of AddPartRecursive. The top part is removed from currentGun when there is one, then
	/// each descendant is removed from this gun's lists. A descendant with a scope group and a
	/// parent part also takes its group out, and RemoveScopeGroup in turn removes that group's
	/// parts.
	/// </summary>
	public void RemovePartRecursive(GunModelPart _part)
	{
		if (currentGun != null) {
			currentGun.RemovePart(_part);
		}

		GunModelPart[] removeParts = _part.gameObject.GetComponentsInChildren<GunModelPart>();
		foreach(GunModelPart part in removeParts) {
			if (part == _part) {
				continue;
			}
			
			//Remove the gunModelPart from all of the lists
			if (part.scopeGroup && part.parentPart) {    
				RemoveScopeGroup(part.scopeGroup);                       
			}
			if (part) {
				RemovePart(part);                        
			}
		}
	}


	/**
	 * Remove from old parent part first then add to new parent part
	 * This is SPECIFICALLY FOR CHANGING THE PARENT OF THE LOWER RECEIVER HandGuard (has two parents) 
	 */
	public bool ReparentPart(GunModelPart _modelPart, GunModelPart _parentPart, string _mountPoint = null)
	{
		// The two bookkeeping steps come in pairs. The old parent forgets the child before the
		// part leaves the list, and the new parent records it only when AddPart succeeds. A failed
		// add therefore leaves the part off the list and recorded as a child of neither parent.
		if (_modelPart.parentPart != null) {
			_modelPart.parentPart.RemoveChild(_modelPart);
		}

		RemovePart(_modelPart);
		bool added = AddPart(_modelPart, _parentPart, _mountPoint);
		if (added) {
			_parentPart.AddChild(_modelPart);
		}

		return added;
	}


	/// <summary>
	/// A part already listed is refused. Without a parent, the part becomes the root, which only a
	/// part of the gun's root category may be, and is parented directly under this object's
	/// transform. Otherwise SetParentPart must accept the parent and mount point.
	/// </summary>
	public bool AddPart(GunModelPart _modelPart, GunModelPart _parentPart = null, string _mountPoint = null)
	{
		if (parts.Contains(_modelPart)) {
			Debug.LogWarning("[GunModel] Trying to add the same part (" + _modelPart.name + ") to the model " + name);
			return false;
		}

		if (_parentPart == null) {
			if (_modelPart.partInfo.category != rootCategory) {
				Debug.LogWarning("[GunModel] Failed to add root part (" + _modelPart.name + ") to model " + name); 
				return false;
			}
			//only for root part
			rootPart = _modelPart;
			SceneUtils.ParentAndResetTransform(rootPart.transform, transform);
		}
		else {
			//for everything else
			if (!_modelPart.SetParentPart(_parentPart, _mountPoint)) {
				Debug.LogWarning("[GunModel] Failed to add root part (" + _modelPart.name + ") to parent part " + _parentPart.name); 
				return false;
			}
		}

		AddToPartList(_modelPart);

		return true;
	}


	/// <summary>
	/// The shared entry into parts. It refuses duplicates, clears loaded for a part whose model is
	/// not loaded, places the part, gives it an index if it has none, and points it at this gun. It
	/// also registers the part's bundle unless the part is scratch.
	/// </summary>
	private void AddToPartList(GunModelPart _modelPart) 
	{
		if (parts.Contains(_modelPart)) {
			Debug.LogWarning("[GunModel] Trying to add the same part to the list of parts in the gun model");
			return;
		}

		if (!_modelPart.modelLoaded) {
			loaded = false;
		}

		//keep list of parts ordered based off parent part
		bool add = true;
		// Inserts the part before its earliest child already listed, so the parent precedes its
		// children. Example: parts [A, B, C] and a new P whose children are B and C give indices 1
		// and 2, so insertIndex is 1 and the result is [A, P, B, C]. With no listed children,
		// insertIndex stays at Count and the part is appended.
		if (_modelPart.HasChildren()) {
			int insertIndex = parts.Count;
			foreach (GunModelPart child in _modelPart.GetChildren()) {
				int childIndex = parts.IndexOf(child);
				if (childIndex >= 0 && childIndex < insertIndex) {
					insertIndex = childIndex;
				}
			}

			if (insertIndex < parts.Count) {
				add = false;
				parts.Insert(insertIndex, _modelPart);
			}
		}

		if (add) {
			parts.Add(_modelPart);
		}

		if (_modelPart.uniqueIndex < 0) {
			_modelPart.uniqueIndex = GetUniqueIndex();
			_modelPart.GenerateName();
		}

		_modelPart.gunModel = this;

		if (!_modelPart.isScratchPart && _modelPart.partOfBundle != null && !bundles.Contains(_modelPart.partOfBundle)) {
			AddBundle(_modelPart.partOfBundle);
		}
	}


	/// <summary>
	/// Rebuilds bundles from the non-scratch parts that name one; AddBundle keeps each bundle only
	/// once.
	/// </summary>
	public void UpdateBundles() 
	{
		bundles.Clear();
		foreach (GunModelPart part in parts) {
			if (!part.isScratchPart && part.partOfBundle != null && !bundles.Contains(part.partOfBundle)) {
				AddBundle(part.partOfBundle);
			}
		}
	}


	/**
	 * Does not remove it from scopeGroup
	 */
	private void RemoveFromPartList(GunModelPart _modelPart)
	{
		// The part's index and gun link are cleared even if it was not listed. Since the part has
		// already left parts, the loop below sees only other parts of the same bundle. The bundle
		// is dropped only when none of them remains.
		if (parts.Contains(_modelPart)) {
			parts.Remove(_modelPart);
		}

		_modelPart.uniqueIndex = -1;
		_modelPart.gunModel = null;

		//remove bundle (only when attaching part)
		if (_modelPart.partOfBundle != null) {
			BundleInformation bundleInfo = _modelPart.partOfBundle;
			if (bundles.Contains(bundleInfo)) {
				bool remove = true;
				
				//check if any other parts belong to this bundle
				//which there shouldn't be any because all the pieces of the bundle are removed when it goes in
				foreach (GunModelPart otherModelPart in parts) {
					if (bundleInfo != otherModelPart.partOfBundle) {
						continue;
					}
					
					remove = false;
					break;
				}
				
				if (remove) {
					RemoveBundle(bundleInfo);
				}
			}
		}
	}


	public GunModelPart GetRootPart() {
		return rootPart;
	}


	/// <summary>
	/// Returns the first listed part whose part information is this exact object, or null.
	/// </summary>
	public GunModelPart GetPart(PartInformation _partInfo)
	{
		foreach (GunModelPart part in parts) {
			if (part.partInfo == _partInfo) {
				return part;
			}
		}

		return null;
	}


	/// <summary>
	/// Returns the first listed part with that uniqueIndex, or null.
	/// </summary>
	public GunModelPart GetPart(int _index)
	{
		foreach (GunModelPart part in parts) {
			if (part.uniqueIndex == _index) {
				return part;
			}
		}

		return null;
	}

	//****************************************** Parts Functionality ************************
	
	public float GetLenghtOfPull()
	{
		// Measures along z from the trigger group's position to the rear parts. A zero-size box at
		// the trigger group grows to cover the stock, the receiver extension with its children,
		// the butt pad and the grip. The trigger group must be on the gun, because its transform
		// is read directly.
		GunModelPart stock = GetCategoryPart(Category.GetCategory("Stock"), null);
		GunModelPart extension = GetCategoryPart(Category.GetCategory("ReceiverExtension"), null);
		GunModelPart triggerGroup = GetCategoryPart(Category.GetCategory("TriggerGroup"), null);
		GunModelPart buttpad = GetCategoryPart(Category.GetCategory("ButtPad"), null);
		GunModelPart chassis = GetCategoryPart(Category.GetCategory("Chassis"), null);
		GunModelPart grip = GetCategoryPart(Category.GetCategory("Grip"), null);

		Bounds gunBounds = new Bounds(triggerGroup.transform.position, Vector3.zero);
		if (stock) {
			gunBounds.Encapsulate(stock.GetBoundsNoChildren());
		}
		if (extension) {
			gunBounds.Encapsulate(extension.GetBounds());
		}
		if (buttpad) {
			gunBounds.Encapsulate(buttpad.GetBoundsNoChildren());
		}
		if (grip) {
			gunBounds.Encapsulate(grip.GetBoundsNoChildren());
		}
		if (chassis) {
			//ignore chassis when it is sticking out the back of the gun
			Bounds notWithinRange = new Bounds(chassis.transform.position, Vector3.zero);
			notWithinRange.Encapsulate(chassis.GetBoundsNoChildren());
			// rangeCenter.z is the chassis box's maximum z, measured from the centre of the other
			// bounds. Example: gun centre z 0 and size z 0.30, with chassis centre z 0.25 and size
			// z 0.30, give 0.25 + 0.15 = 0.40. That exceeds 0.30, so 0.40 is returned instead of
			// the gun size.
			Vector3 rangeCenter = notWithinRange.center - gunBounds.center + notWithinRange.size/2.0f;
			if (rangeCenter.z > gunBounds.size.z) {
				return rangeCenter.z;
			}
		}

		return gunBounds.size.z;
	}
	

	/// <summary>
	/// Gives the front-to-back length along z of the box covering whichever of these parts are
	/// present: barrel, muzzle device, stock, receiver extension with children, handguard, butt
	/// pad, chassis, grip and QD suppressor.
	/// </summary>
	public float GetOverallLength() 
	{
		GunModelPart stock = GetCategoryPart(Category.GetCategory("Stock"), null);
		GunModelPart extension = GetCategoryPart(Category.GetCategory("ReceiverExtension"), null);
		GunModelPart barrel = GetCategoryPart(Category.GetCategory("Barrel"), null);
		GunModelPart muzzle = GetCategoryPart(Category.GetCategory("MuzzleDevice"), null);
		GunModelPart handguard = GetCategoryPart(Category.GetCategory("HandGuard"), null);
		GunModelPart buttpad = GetCategoryPart(Category.GetCategory("ButtPad"), null);
		GunModelPart chassis = GetCategoryPart(Category.GetCategory("Chassis"), null);
		GunModelPart grip = GetCategoryPart(Category.GetCategory("Grip"), null);
		GunModelPart qd = GetCategoryPart(Category.GetCategory("QDSuppressor"), null);

		Bounds gunLength = new Bounds(Vector3.zero, Vector3.zero);
		// Moving the centre to the barrel's box before encapsulating keeps the zero-size starting
		// box at the world origin out of the measure.
		if (barrel) {
			Bounds localBounds = barrel.GetBoundsNoChildren();
			gunLength.center = localBounds.center;
			gunLength.Encapsulate(localBounds);
		}
		if (muzzle) {
			gunLength.Encapsulate(muzzle.GetBoundsNoChildren());
		}
		if (stock) {
			gunLength.Encapsulate(stock.GetBoundsNoChildren());
		}
		if (extension) {
			gunLength.Encapsulate(extension.GetBounds());
		}
		if (handguard) {
			gunLength.Encapsulate(handguard.GetBoundsNoChildren());
		}
		if (buttpad) {
			gunLength.Encapsulate(buttpad.GetBoundsNoChildren());
		}
		if (chassis) {
			gunLength.Encapsulate(chassis.GetBoundsNoChildren());
		}
		if (grip) {
			gunLength.Encapsulate(grip.GetBoundsNoChildren());
		}
		if (qd) {
			gunLength.Encapsulate(qd.GetBoundsNoChildren());
		}

		return gunLength.size.z;
	}


	//gets the part on the gun that is of the specified category
	public GunModelPart GetCategoryPart(Category _category, string _mountPoint = null)
	{
		// Returns the first listed part of the category, so when a category holds several
		// accessories only the earliest is found. Parts without part information are skipped with
		// a warning.
		if (parts == null) {
			return null;
		}

		foreach (GunModelPart part in parts) {
			if (part == null || part.partInfo == null) {
				Debug.LogWarning("[GunModel] Found a null part in the list of gun model parts");
				continue;
			}

			if (part.partInfo.category != _category) {
				continue;
			}

			// Compares the name of the mount point the part sits on against _mountPoint.
			if (_mountPoint != null) {
				if (part.transform.parent == null || !part.transform.parent.name.Equals(_mountPoint)) {
					continue;
				}
			}

			return part;
		}

		return null;
	}


	/// <summary>
	/// Finds the first part that offers a mount point transform with exactly this name; parts
	/// without mount points are skipped.
	/// </summary>
	public GunModelPart GetPartWithMountPointByName(string name) {
		foreach (GunModelPart part in parts) {
			if (part.mountPoints == null) {
				continue;
			}
			
			foreach (Transform mountPoint in part.mountPoints) {
				if (mountPoint.name == name) {
					return part;
				}
			}
		}
		return null;
	}


	/// <summary>
	/// Adds up the weights that are known, meaning 0 or more, and prefixes ~ when any weight is
	/// negative. Weights are in ounces; above 16, whole pounds and remaining ounces are shown, so
	/// 40 becomes 2 lbs 8.00 oz. Exactly 16 stays 16.00 oz, because the test is strictly greater.
	/// </summary>
	public string GetWeightString()
	{
		bool weightUnknown = false;
		float weight = 0.0f;

		foreach (GunModelPart part in parts) {
			float pweight = part.partInfo.weight;
			if (pweight >= 0) {
				weight += pweight;
			}
			else {
				weightUnknown = true;
			}
		}

		string weightString = string.Empty;
		if (weightUnknown)
		{
			weightString = "~";
		}

		if (weight > 16.0f)
		{
			//1 pound = 16 ounces
			weightString += ((int)weight / 16).ToString("0") + " lbs " + (weight % 16.0f).ToString("0.00") + " oz";
		}
		else 
		{
			weightString += weight.ToString("0.00") + " oz";
		}

		return weightString;
	}


	/// <summary>
	/// Prices each part on its own unless it is scratch or belongs to a bundle, then adds each
	/// bundle's msrp once. Example: parts at 100 and 50, a bundle part at 80, a scratch part at 30
	/// and a bundle at 300 give 450. Only the current gun pushes its total to the price label.
	/// </summary>
	public void CalculateTotalMSRP()
	{
		gunTotalMSRP = 0.0f;
		foreach (GunModelPart part in parts) {
			if (part == null || part.partInfo == null) {
				Debug.LogWarning("[GunModel] Found bad modelPart in parts list");
				continue;
			}

			//do not add price of parts that are part of the either selected scratch or bundle
			if (part.isScratchPart || part.partOfBundle != null) {
				continue;
			}
			gunTotalMSRP += part.partInfo.msrp;
		}

		foreach (BundleInformation bundle in bundles) {
			gunTotalMSRP += bundle.msrp;
		}

		if (currentGun == this) {
			UpdateCurrentGunMSRP();
		}
	}
	

	/// <summary>
	/// Rechecks each attached part against the rest of the gun and sets its incompatible state from
	/// the result. Passing true also marks the parts it conflicts with. Scratch and null parts are
	/// skipped.
	/// </summary>
	public void CheckForConflicts()
	{
		foreach (GunModelPart part in parts) 
		{
			if (part == null) {
				Debug.Log("[GunModel] Found a null part in gun model parts");
				continue;
			}
			
			//only check conflicts for attached parts
			if (part.isScratchPart) {
				continue;
			}

			PartInformation pInfo = part.partInfo;
			bool hasConflict = CheckPartForConflict(pInfo, true);
			part.IncompatiblePart(hasConflict);
		}		
	}
	

	/// <summary>
	/// Exposes CheckPartForConflict. The part need not be on the gun, because the test reads only
	/// its information.
	/// </summary>
	public bool PartCausesConflict(PartInformation _part, bool _applyIncompatibleMaterialToModel)
	{
		return CheckPartForConflict(_part, _applyIncompatibleMaterialToModel);
	}


	/// <summary>
	/// A conflict is a set of searches. _part triggers one when it satisfies one of the conflict's
	/// searches and, for each other search, some listed non-scratch part of that search's category
	/// satisfies it. The current occupant of _part's category counts as replaced by _part and never
	/// takes part. Every matching conflict is evaluated, so with marking on, the parts of all
	/// conflicts found are marked.
	/// </summary>
	private bool CheckPartForConflict(PartInformation _part, bool _applyIncompatibleMaterial)
	{
		if (_part == null) {
			return false;
		}

		GunModelPart partInSlot = GetCategoryPart(_part.category);
		
		//if the part is already in the slot, then it's ok to check against it, so ignore it in the loop
		if (partInSlot != null && partInSlot.partInfo == _part) {
			partInSlot = null;
		}

		PartConflicts possibleConflicts = PartConflicts.possibleConflicts;
		if (possibleConflicts == null) {
			return false;
		}

		bool foundConflict = false;

		foreach (string conflictName in possibleConflicts.searchList.Keys)
		{
			PartConflict_Search conflictSearch = possibleConflicts.searchList[conflictName];
			if (conflictSearch == null) {
				Debug.Log("[GunModel] Found a null search: " + conflictName);
				continue;
			}

			if (!conflictSearch.PartSatisfiesSearchCriteria(_part)) {
				continue;
			}

			foreach (PartConflict conflict in possibleConflicts.partConflicts)
			{
				if (!conflict.ContainsSearch(conflictSearch)) {
					continue;
				}
				
				List<GunModelPart> removeConflictParts = new List<GunModelPart>();
				
				bool foundAllConflictParts = true;
				
				//ignore parts in the same category
				foreach (PartConflict_Search tmpConflictSearch in conflict.searchCriteria) {
					if (tmpConflictSearch == null || tmpConflictSearch == conflictSearch) {
						continue;
					}
					
					GunModelPart conflictPart = null;
					
					//find some part for the rest of the conflict to meet it's conditions
					foreach (GunModelPart part in parts) {
						if (part == null) {
							Debug.Log("[GunModel] Found a null part in gun model parts");
							continue;
						}
						
						PartInformation pInfo = part.partInfo;
						
						// The slot occupant is evaluated as _part, which the next check skips. The
						// part that _part would replace is therefore never counted toward a
						// conflict.
						if (partInSlot != null && partInSlot == part) {
							pInfo = _part;
						}
						else if (part.isScratchPart) {
							continue;
						}
						
						if (pInfo == null || pInfo == _part || pInfo.category != tmpConflictSearch.category) {
							continue;
						}
						
						if (!tmpConflictSearch.PartSatisfiesSearchCriteria(pInfo)) {
							continue;
						}
						
						conflictPart = part;
						break;
					}
					
					// One unmet search leaves the conflict unmet, but the remaining searches are
					// still scanned.
					if (conflictPart == null) {
						foundAllConflictParts = false;
					}
					else {
						removeConflictParts.Add(conflictPart);
					}
				}
				
				if (foundAllConflictParts) {
					foundConflict = true;
					
					//make all parts that need to be put on incompatible
					if (_applyIncompatibleMaterial) {
						foreach (GunModelPart part in removeConflictParts) {
							part.IncompatiblePart(true);
						}
					}
				}
				//end conflict loop
			}
			//end conflict search loop
		}

		return foundConflict;
	}


	public void RemovePart(GunModelPart _modelPart)
	{
		// Only a listed part is taken out of the lists, which RemoveFromPartList does. The part's
		// GameObject and its parent link are left in place.
		if (_modelPart == null) {
			return;
		}

		if (parts == null || !parts.Contains(_modelPart)) {
			return;
		}

		RemoveFromPartList(_modelPart);
	}


	public bool AddGunModelPart(GunModelPart _modelPart)
	{
		// Adds a part that is already positioned, without calling SetParentPart. The part is
		// shown, refused when its category is taken unless it is an accessory, and then listed.
		// CreateCopy uses this for scopes and mounts.
		if (_modelPart == null || _modelPart.partInfo == null) {
			return false;
		}
		_modelPart.ShowPart(true);
		
		if (!_modelPart.partInfo.isAccessory && GetCategoryPart(_modelPart.partInfo.category) != null) {
			Debug.LogWarning("[GunModel] Trying to add gun model part of category " + _modelPart.partInfo.category.name + " when a part with that category already exists");
			return false;
		}
	
		AddToPartList(_modelPart);
		_modelPart.gunModel = this;

		return true;
	}


	/**
	 * Swaps the parts in the gun model, the _partInGun must be attached to the model
	 * If the _originalPart is specified, then the parts of the _originalPart are attempted to be added to the _swapPart
	 */
	public bool SwapParts(GunModelPart _partInGun, GunModelPart _swapPart, GunModelPart _originalPart, bool removeUnattachedParts = false) 
	{
		// The children to move come from _originalPart when it has any, otherwise from the part
		// being replaced. A child that will not attach to _swapPart is hidden. It is then either
		// removed from the lists or, when _originalPart is given, reattached to it. _partInGun is
		// unlisted but not destroyed here.
		if (_partInGun == null || _swapPart == null) {
			return false;
		}

		if (!parts.Contains(_partInGun)) {
			Debug.LogWarning("[GunModel] Trying to swap a part that is not in the gun model");
			return false;
		}

		List<GunModelPart> children = null;
		//use the specified children to readd
		if (_originalPart != null) {
			children = _originalPart.GetChildren();
		}
		//if no children were specified, the use the swap parts children
		if (children == null || children.Count <= 0) {
			children = _partInGun.GetChildren();
		}
		
		//attach _swapPart to the parts that were attached to the _partInGun
		foreach (GunModelPart child in children) {
			if (!child.AttachToPossibleParentPart(_swapPart)) {
				Debug.Log("[GunModel] Failed to attach " + child.name + " to " + _swapPart.name);
				child.ShowPart(false);
				if (removeUnattachedParts) {
					RemovePart(child);
				}
				else {
					//attempt to re-add it to the original part
					if (_originalPart != null && !child.AttachToPossibleParentPart(_originalPart)) {
						Debug.LogWarning("[GunModel] Failed to attach " + child.name + " to " + _originalPart.name);
					}
				}
			}
			else {
				child.ShowPart(true);
				Debug.Log("[GunModel] Attaching " + child.name + " to " + _swapPart.name);
			}
		}
		
		//make sure to assign it as the new root part
		if (rootPart == _partInGun) {
			Debug.Log("[GunModel] Swapped root part (" + _swapPart.name + ")");
			rootPart = _swapPart;
			SceneUtils.ParentAndResetTransform(rootPart.transform, transform);
		}
		
		//remove from gun model no matter what
		RemoveFromPartList(_partInGun);
		
		//add the swap part to the gun model - but add the rest of the parts first
		//after they are added, the uniqueIndex will no longer be -1
		AddToPartList(_swapPart);

		_swapPart.gunModel = this;
		
		return true;
	}


	/**
	 * Swaps the parts in the gun model, the _originalPart must be attached to the model's parts, and the swap part must be explicitly specified
	 */
	public bool SwapParts(GunModelPart _originalPart, GunModelPart _swapPart) 
	{
		// Unlike the four-argument overload, this one destroys children that do not fit _swapPart
		// and destroys _originalPart itself. The swap part takes the original's parent, or becomes
		// the root parented under this gun when the original was the root. If attaching to the
		// parent fails, the swap part is still listed.
		if (_originalPart == null || _swapPart == null) {
			return false;
		}
		_swapPart.ShowPart(true);

		if (!parts.Contains(_originalPart)) {
			Debug.LogWarning("[GunModel] Trying to swap a part that is not in the gun model");
			return false;
		}
		
		//attach _swapPart to the parts that were attached to the _partInGun
		foreach (GunModelPart child in _originalPart.GetChildren()) {
			if (child == null) {
				continue;
			}

			if (!child.AttachToPossibleParentPart(_swapPart)) {
				Debug.Log("[GunModel] Failed to attach " + child.name + " to " + _swapPart.name);
				child.Destroy();
			}
			else {
				Debug.Log("[GunModel] Attached " + child.name + " to " + _swapPart.name);
			}
		}
		
		//if the part has a _partInGun, set the _swapPart parent to the _originalPart's parent
		if (_originalPart.parentPart != null) {
			if (!_swapPart.AttachToPossibleParentPart(_originalPart.parentPart)) {
				Debug.LogWarning("[GunModel] Failed to attach swap part (" + _swapPart.name + ") to original part's parent part (" + _originalPart.name + ")");
			}
		}
		//make sure to assign it as the new root part
		else if (rootPart == _originalPart) {
			SceneUtils.ParentAndResetTransform(_swapPart.transform, transform);
			rootPart = _swapPart;
		}
		
		//remove from gun model listing
		RemoveFromPartList(_originalPart);
		
		//add anything in the scratch or part pile back to the parts pile
		_originalPart.Destroy();
		
		//add the swap part to the gun model - but add the rest of the parts first, after they are added, the uniqueIndex will no longer be -1
		AddToPartList(_swapPart);

		_swapPart.gunModel = this;
		
		return true;
	}
	
	
	/// <summary>
	/// The root category can always attach. A category missing from the gun needs some part
	/// offering a mount point named MNT_ plus the category name; for example, an absent Grip needs
	/// MNT_Grip. For a category already present, its parent must still offer the mount point named
	/// in the part's information.
	/// </summary>
	public bool CanAttachCategory(Category _category) 
	{
		if (_category == null) {
			return false;
		}
		
		//canAttach root category
		if (_category == rootCategory) {
			return true;
		}
		
		GunModelPart part = GetCategoryPart(_category);
		GunModelPart parentPart = null;
		if (part == null) {
			parentPart = GetPartWithMountPointByName("MNT_" + _category.name);
			if (parentPart == null) {
				return false;
			}
			return true;
		}
		
		parentPart = part.GetParentPart();
		if (parentPart == null) {
			return false;
		}
		return parentPart.GetMountPointTransform(part.partInfo.mountPointName) != null;
	}
	
	/// <summary>
	/// True when the listed part of _parentPartCategory has a mount point named MNT_ plus
	/// _categoryName. False when no such part is on the gun.
	/// </summary>
	public bool CanAttachOptionalPart(string _categoryName, Category _parentPartCategory)
	{
		GunModelPart part = GetCategoryPart(_parentPartCategory);
		if (part == null) {
			return false;
		}
		
		return part.GetMountPointTransform("MNT_" + _categoryName) != null;
	}
	
	/// <summary>
	/// Coroutine that adds a category's default part as a scratch part. It does so only when the
	/// category is missing, its parent category is on the gun, the category is not optional for the
	/// active caliber, and the default id is not -1. The part's information is downloaded first,
	/// and a failed download sets the state to Failed. The part is attached at MNT_ plus the
	/// category name, and nothing is added if the id still has no information.
	/// </summary>
	public IEnumerator AttachDefaultPartIfMissing(string _categoryName, Category _parentPartCategory) 
	{
		Category category = Category.GetCategory(_categoryName);
		GunModelPart part = GetCategoryPart(category);
		//already exists
		if (part != null) {
			yield break;
		}

		GunModelPart parentPart = GetCategoryPart(_parentPartCategory);
		if (parentPart == null) {
			yield break;
		}

		// optionalInCalibers is indexed by the active caliber's size cast to int.
		if (category.optionalInCalibers[(int)activeCaliber.calSize]) {
			yield break;
		}

		int id = category.defaultPartID;
		if (id == -1) {
			yield break;
		}

		//download default part
		List<int> missingPartIds = new List<int>();
		missingPartIds.Add(id);
		
		if (missingPartIds != null) {
			// request the part information, and wait
			yield return StartCoroutine(PartInformation.DownloadInformation(WebUtils.PartListQuery(missingPartIds, true), null));
			if (PartInformation.DownloadFailed()) {
				Debug.LogWarning("[GunModel] Could not download specified parts required for the gun");
				downloadingGunState = DownloadingState.Failed;
				yield break;
			}
		}
		
		if (PartInformation.availableGunParts.ContainsKey(id)) {
			PartInformation selectedPartInfo = PartInformation.availableGunParts[id];
			GunModelPart selectedPart = GunModelPart.CreateInstance(selectedPartInfo.displayName);
			selectedPart.SetPartInfo(selectedPartInfo, true);
			selectedPart.ScratchPart();
			selectedPart.LoadPrefab();
			
			//attach
			AddPart(selectedPart, parentPart, "MNT_" + _categoryName);
		}
	}


	public void ScratchOrRemovePart(GunModelPart _modelPart) 
	{
		// Accessories, and parts of categories optional in this caliber, are destroyed outright.
		// Any other part stays on the gun as a scratch part. Its bundle is dropped when no other
		// part belongs to it, and accessories attached to it are destroyed.
		if (_modelPart == null) {
			return;
		}
		
		if (parts == null || !parts.Contains(_modelPart)) {
			return;
		}

		//remove accessories from the list
		if (_modelPart.partInfo.isAccessory || _modelPart.partInfo.category.OptionalInThisCaliber()) {
			_modelPart.Destroy();
			return;
		}

		//remove bundle (when scratching out a part)
		if (_modelPart.partOfBundle != null) {
			BundleInformation bundleInfo = _modelPart.partOfBundle;
			if (bundles.Contains(bundleInfo)) {
				bool remove = true;
				
				//check if any other parts belong to this bundle
				foreach (GunModelPart part in parts) {
					if (bundleInfo != part.partOfBundle) {
						continue;
					}

					if (_modelPart == part) {
						continue;
					}

					remove = false;
					break;
				}
				
				if (remove) {
					RemoveBundle(bundleInfo);
				}
			}
		}

		_modelPart.ScratchPart();

		//remove accessories
		List<GunModelPart> accessories = new List<GunModelPart>();
		foreach (GunModelPart child in _modelPart.GetChildren()) {
			if (child == null || child.partInfo == null || !child.partInfo.isAccessory) {
				continue;
			}
			
			accessories.Add(child);
		}
		foreach (GunModelPart accessory in accessories) {
			accessory.Destroy();
		}
	}


	public void MoveToNormalPosition(bool _snapToNormalPostion)
	{
		// Sends each part to its saved transform and shows it. A snap leaves partsMoving false, so
		// no end-of-move callback fires. An animated move sets partsMoving for Update to watch.
		partsMoving = !_snapToNormalPostion;
		foreach (GunModelPart part in parts) {
			if (part == null) {
				Debug.LogWarning("[GunModel] modelpart is null");
				continue;
			}

			part.MoveToSavedTransform(_snapToNormalPostion);
			part.ShowPart(true);
		}
	}


	/**
	 * Use this for displaying the gun webplayer
	 */
	public void MoveToExplodeNodes(List<GameObject> _explodeNodes, List<string> _hiddenPartCategories, bool _snapToExplodePositions)
	{
		// Each part moves to the first active node named after its category and is shown, and
		// parts with no such node are hidden. Unmatched parts are then shown again, unless their
		// category is in _hiddenPartCategories or their ancestor chain reaches a hidden category.
		if (_explodeNodes == null) {
			Debug.LogWarning("[GunModel] No specified explode nodes");
			return;
		}

		partsMoving = !_snapToExplodePositions;
		List<GunModelPart> unmatchedPartsList = new List<GunModelPart>();
		foreach (GunModelPart part in parts) {
			if (part == null) {
				Debug.LogWarning("[GunModel] model is null or has no game object in MoveToExplodeGroup");
				continue;
			}
			
			Category category = part.partInfo.category;
			GameObject explodeNode = null;
			
			//grab the explode node that the model belongs to
			foreach (GameObject tmpExplodeNode in _explodeNodes) {
				if (!tmpExplodeNode.name.Equals(category.name)) {
					continue;
				}
				if (!tmpExplodeNode.active) {
					continue;
				}
				explodeNode = tmpExplodeNode;
				break;
			}
			
			if (explodeNode != null) {
				part.MoveToTransform(explodeNode.transform, _snapToExplodePositions);
				part.ShowPart(true);
			}
			else {
				part.ShowPart(false);
				unmatchedPartsList.Add(part);
			}
		}
		
		foreach (GunModelPart part in unmatchedPartsList) {
			if (part == null || part.partInfo == null) {
				continue;
			}
			
			if (_hiddenPartCategories.Contains(part.partInfo.category.name)) {
				continue;
			}
			
			// A scope is judged by its group's parent part rather than by GetParentPart.
			GunModelPart parentPart = null;
			if (part.scopeGroup != null) 
			{
				parentPart = part.scopeGroup.parentPart;
			} else {
				parentPart = part.GetParentPart();
			}
			
			//see if the parent part is supposed to be hidden
			while (parentPart != null && parentPart.partInfo != null && !parentPart.shown) 
			{
				if (_hiddenPartCategories.Contains(parentPart.partInfo.category.name)) {
					parentPart = null;
				}
				else {
					parentPart = parentPart.GetParentPart();
				}
			}
			
			if (parentPart != null) {
				part.ShowPart(true);
			}
		}
	}

	public void Show(bool _show)
	{
		// Shows or hides every listed part.
		foreach (GunModelPart part in parts) {
			part.ShowPart(_show);
		}
	}


	public void GhostAllParts()
	{
		GhostAllPartsExcept(null, true);
	}

	public void GhostAllPartsExceptCategory(Category _category)
	{
		GhostAllPartsExcept(_category, true);
	}

	public void GhostAllPartsExceptAccessories()
	{
		GhostAllPartsExcept(null, false);
	}

	/// <summary>
	/// Ghosts every part except those of _category and, when _includeAccessories is false,
	/// accessories. It only switches ghosting on, so spared parts keep whatever ghost state they
	/// had; UnghostAllParts clears it for all. The three public wrappers choose the arguments: no
	/// part spared, one category spared, or accessories spared.
	/// </summary>
	private void GhostAllPartsExcept(Category _category, bool _includeAccessories)
	{
		foreach (GunModelPart part in parts) {
			if (part == null) {
				Debug.LogWarning("[GunModel] model part is null - something went wrong");
				continue;
			}

			bool shouldGhost = true;

			//so accessories won't be ghosted
			if (!_includeAccessories && part.partInfo.isAccessory){ 
				shouldGhost = false;
			}

			//so we don't ghost the thing we are working on
			if (_category != null && part.partInfo.category == _category) {
				shouldGhost = false;
			}

			if (shouldGhost) {
				Debug.Log("[GunModel] " + part.name + " (" + part.partInfo.category + ") will be ghosted");
			}
			else {
				Debug.Log("[GunModel] " + part.name + " (" + part.partInfo.category + ") will NOT be ghosted");
			}

			if (shouldGhost){
				part.GhostPart(true);
			}
		}
	}


	public void UnghostAllParts()
	{
		foreach (GunModelPart part in parts) {
			if (part == null) {
				Debug.LogWarning("[GunModel] Found null model part in list of parts");
				continue;
			}
			
			part.GhostPart(false);
		}
	}


	/// <summary>
	/// Drives the parts itself. While a download is in ModelData, it only polls IsLoaded, moving
	/// the state to Finished or Failed, and the parts are not updated. Otherwise it calls each
	/// part's Update. When a tracked move has started and no part has moveToTransform set, it
	/// clears partsMoving and starts the coroutine that reports the end of the move.
	/// </summary>
	public void Update()
	{
		if (parts == null) {
			return;
		}

		if (downloadingGunState == DownloadingState.ModelData) 
		{
			if (IsLoaded()) {
				downloadingGunState = DownloadingState.Finished;
			}
			else if (loadFailed) {
				downloadingGunState = DownloadingState.Failed;
			}
		}
		else {
			bool partsAreMoving = false;
			foreach (GunModelPart part in parts) {
				if (part != null) {
					part.Update();
					
					if (part.moveToTransform) {
						partsAreMoving = true;
					}
				}
			}
			
			if (partsMoving && !partsAreMoving) {
				partsMoving = false;
				StartCoroutine(SendPartsNoLongerMovingCallback());
			}
		}
	}

	/// <summary>
	/// Waits for the end of two frames, then calls the pending callback with false, meaning not
	/// interrupted. The callback is then cleared so it runs only once.
	/// </summary>
	public IEnumerator SendPartsNoLongerMovingCallback()
	{
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		if (partsNoLongerMovingCallback != null) {
			partsNoLongerMovingCallback(false);
		}
		partsNoLongerMovingCallback = null;
	}


	/// <summary>
	/// A callback still pending is called with true to report an interrupted move before the new
	/// one replaces it. Passing null simply cancels the old callback that way.
	/// </summary>
	public void SetPartsNoLongerMovingCallback(PartsNoLongerMovingDelegate _callback)
	{
		if (partsNoLongerMovingCallback != null) {
			partsNoLongerMovingCallback(true);
		}
		partsNoLongerMovingCallback = null;
		partsNoLongerMovingCallback += _callback;
	}

	

	
	/// <summary>
	/// Forwards the flag to every listed part, as AddRigidBodies does below.
	/// </summary>
	public void EnableMeshColliders(bool _enable)
	{
		foreach (GunModelPart part in parts) {
			part.EnableMeshColliders(_enable);
		}
	}

	public void AddRigidBodies(bool _add)
	{
		foreach (GunModelPart part in parts) {
			part.AddRigidBody(_add);
		}
	}



	/// <summary>
	/// Static, so it reads currentGun rather than the caller. The total gets a dollar sign and two
	/// decimals, so 1234.5 gives $1234.50. When the PriceTally label cannot be found, nothing is
	/// shown and the lookup is retried next time.
	/// </summary>
	private static void UpdateCurrentGunMSRP() 
	{
		Debug.Log("[GunModel] UpdateCurrentGunMSRP : " + currentGun.gunTotalMSRP.ToString("$0.00"));
		
		if (priceTallyLabel == null) {
			priceTallyLabel = (UILabel)UIManager.GetUIElement("PriceTally", UIElementType.Label);
		}

		if (priceTallyLabel == null) {
			return;
		}

		priceTallyLabel.SetDynamicText(currentGun.gunTotalMSRP.ToString("$0.00"));
	}

	//*************************** Loading/Saving With The Server **************************

	public bool DownloadFailed()
	{
		return (downloadingGunState == DownloadingState.Failed);
	}

	// -------------------
	// Download entire guns from the server
	
	public void FullGunDownloadedCallback(Object _assetBundle, string identifier) 
	{
		// Asset-load callback for DownloadFullGun that hands the asset bundle to every listed part
		// to load its prefab. It leaves the download state alone; Update sees the models arrive
		// through IsLoaded.
		AssetBundle assetBundle = (AssetBundle)_assetBundle;

		if (assetBundle != null) {
			foreach (GunModelPart part in parts) {
				part.LoadPrefabFromBundle(assetBundle, identifier);
			}
		}
		else {
			Debug.LogError("[GunModel] Failed to download asset bundle for full gun");
		}
	}
	
	/// <summary>
	/// Coroutine that builds the part tree from the bundle's part list. It then asks WebUtils for
	/// the asset named Bundle_ plus category name, an underscore and the id, so category FullGun
	/// with id 12 gives Bundle_FullGun_12. ModelData is set before building so Update waits for the
	/// models, and a failed build sets Failed instead. The coroutine ends without waiting for the
	/// asset.
	/// </summary>
	public IEnumerator DownloadFullGun(BundleInformation _fullGunBundle, string _gunName = null) 
	{
		Debug.Log("[GunModel] DownloadFullGun");

		downloadingGunState = DownloadingState.ModelData;
		
		if (!LoadGunFromBundle(_fullGunBundle)) {
			Debug.LogWarning("[GunModel] Failed to load specified gun");
			downloadingGunState = DownloadingState.Failed;
			yield break;
		}
		
		if (_gunName != null) {
			name = _gunName + " - " + name;
		}
		
		WebUtils.LoadAsset("Bundle_" + _fullGunBundle.category.name + "_" + _fullGunBundle.id, Revision.FullgunRevision, FullGunDownloadedCallback, true);
	}
	
	public bool LoadGunFromBundle(BundleInformation _fullGunBundle)
	{
		// Builds parts from the bundle in order. The first must be the root: index at most 1, no
		// parent index above 0, and the scene's root category; otherwise it is destroyed and false
		// is returned. Later parts find their parent by index among parts already added, and a
		// missing parent drops only that part. Parts on a UMNT_ mount point are locked to their
		// parent.
		name = _fullGunBundle.displayName;
		gunCaliber = _fullGunBundle.GetMetadataValue("Caliber");
		
		// Working list of non-null parts. Each part is removed once processed, so a part listed
		// twice in the bundle is built only once.
		List<BundlePart> partsToParse = new List<BundlePart>();
		foreach (BundlePart bundlePart in _fullGunBundle.bundleParts) {
			if (bundlePart == null) {
				continue;
			}
			partsToParse.Add(bundlePart);
		}
		
		Dictionary<string, List<GunModelPart>> mountGroupParts = new Dictionary<string, List<GunModelPart>>();
		Dictionary<int, float> mountGroupPercents = new Dictionary<int, float>();

		//load parts
		bool rootPart = true;
		foreach (BundlePart bundlePart in _fullGunBundle.bundleParts) {
			if (bundlePart == null || !partsToParse.Contains(bundlePart)) {
				continue;
			}
			
			partsToParse.Remove(bundlePart);
			GunModelPart part = GunModelPart.LoadFromBundlePart(_fullGunBundle, bundlePart);

			if (rootPart) {
				if (bundlePart.index > 1 || bundlePart.parentPartIndex > 0 || !(part.partInfo.category.name.Equals(SceneManager.GunRootCategory))) {
					Debug.LogWarning("[GunModel] First part " + part.name + " is not the root part or contains bad data");
					part.Destroy();
					
					return false;
				}
				AddPart(part);
				rootPart = false;
			}
			else {
				//Load parent
				GunModelPart parentPart = GetPart(bundlePart.parentPartIndex);
				if (parentPart == null) {
					Debug.LogWarning("[GunModel] Failed to find parent part with index (" + bundlePart.parentPartIndex + ")");
					part.Destroy();
					continue;
				}
				
				if (bundlePart.mountGroupName == null) {
					AddPart(part, parentPart, bundlePart.mountPoint);
					if (bundlePart.mountPoint != null && bundlePart.mountPoint.StartsWith("UMNT_")) {
						part.LockedToParent = true;
					}
				}
				else 
				{
					List<GunModelPart> mountGroups = null;
					bool newMountGroup = false;
					if (!mountGroupParts.ContainsKey(bundlePart.mountGroupName)) {
						mountGroups = new List<GunModelPart>();
						mountGroupParts[bundlePart.mountGroupName] = mountGroups;
						newMountGroup = true;
					}
					else {
						mountGroups = mountGroupParts[bundlePart.mountGroupName];
					}

					mountGroups.Add(part);

					// The first part seen for a group name is attached normally. Its mount percent
					// is stored under its index for the scope that follows, and an unparsable
					// percent destroys the part after it was added.
					if (newMountGroup) {
						AddPart(part, parentPart, bundlePart.mountPoint);

						//add the first of the mount groups
						float mountPercent = 0.0f;
						if (!float.TryParse(bundlePart.mountPercent, out mountPercent)) {
							Debug.LogWarning("[GunModel] Failed to parse mount percent (" + bundlePart.mountPercent + ")");
							part.Destroy();
						}
						else {
							mountGroupPercents[part.uniqueIndex] = mountPercent;
						}
					}
					//each additional mount group part only has the first of the mount groups as a parent part
					else if (bundlePart.mountPercent == null) {
						// A later part with no percent is the group's scope, whose parent in the
						// data is the group's first mount. The group is attached where that mount
						// hangs, at the mount's own parent and mount-point name. The scope's local
						// transform is reset, and the first mount becomes the primary mount at its
						// stored percent.
						GameObject scopeMountGameObj = new GameObject(bundlePart.mountGroupName);
						ScopeGroup scopeMountGroup = scopeMountGameObj.AddComponent<ScopeGroup>();
						scopeMountGroup.scope = part;
						part.scopeGroup = scopeMountGroup;

						if (!mountGroupPercents.ContainsKey(parentPart.uniqueIndex)) {
							Debug.LogWarning("[GunModel] Failed to find original mount percent for uniqueIndex (" + parentPart.uniqueIndex + ")");
							part.Destroy();
							continue;
						}

						AddScopeGroup(scopeMountGroup, parentPart.parentPart.uniqueIndex, parentPart.transform.parent.name);
						part.transform.localPosition = Vector3.zero;
						part.transform.localRotation = Quaternion.identity;
						part.transform.localScale = Vector3.one;
						float originalMountPercent = mountGroupPercents[parentPart.uniqueIndex];
						scopeMountGroup.AddPrimaryMount(parentPart, bundlePart.mountPoint, originalMountPercent);
					}
					//mounts that are added to an existing group
					else {
						float mountPercent = 0.0f;
						if (!float.TryParse(bundlePart.mountPercent, out mountPercent)) {
							Debug.LogWarning("[GunModel] Failed to parse mount percent (" + bundlePart.mountPercent + ")");
							part.Destroy();
						}
						else {
							//add the mount group where the parent part of the mount is the first of the mounts (the originalscopegroup where the scope was)
							ScopeGroup scopeMountGroup = null;
							foreach (ScopeGroup group in groups) {
								scopeMountGroup = group;
							}

							if (scopeMountGroup == null) {
								Debug.LogWarning("[GunModel] Failed to find expected mount group (" + bundlePart.mountGroupName + ")");
								part.Destroy();
							}
							else {
								AddPart(part, parentPart, bundlePart.mountPoint);
								scopeMountGroup.AddScopeMount(part);
							}
						}
					}
				}
			}
		}
		
		ResetUniqueIndices();
		return true;
	}

	// -------------------

	//Bundles includes post scratch parts
	public bool ApplyBundle(BundleInformation _bundle, ApplyBundleComplete _callback = null)
	{
		// A callback passed in replaces any stored one, and a null argument keeps the stored one.
		// Either-or groups are settled first; then the models are fetched and
		// BundleDownloadedCallback places the parts. The method returns true in every case.
		if (_callback != null) {
			applyBundleCB = _callback;
		}

		//check for either or groups, to see if the bundle and gun contain parts from each group
		foreach (EitherOrGroup eitherOrGroup in EitherOrGroup.eitherOrGroups) 
		{
			// In each either-or group, the first listed part whose category is either root
			// category decides the gun's side, and the first bundle part decides the bundle's
			// side. When the sides differ, every part on the gun's side is removed and destroyed,
			// found by the categories of that side's bundle parts.
			BundleInformation otherBundle = null;
			foreach (GunModelPart part in parts) 
			{
				if (eitherOrGroup.rootCategoryA == part.partInfo.category) {
					otherBundle = eitherOrGroup.groupA;
					break;
				}
				else if (eitherOrGroup.rootCategoryB == part.partInfo.category) {
					otherBundle = eitherOrGroup.groupB;
					break;
				}
			}

			//gun doesn't contain either of these parts
			if (otherBundle == null) {
				continue;
			}

			BundleInformation currentBundle = null;
			foreach (BundlePart part in _bundle.bundleParts) 
			{
				if (eitherOrGroup.rootCategoryA == part.part.category) {
					currentBundle = eitherOrGroup.groupA;
					break;
				}
				else if (eitherOrGroup.rootCategoryB == part.part.category) {
					currentBundle = eitherOrGroup.groupB;
					break;
				}
			}

			//the bundle being applied doesn't contain either of these parts
			if (currentBundle == null) {
				continue;
			}

			if (currentBundle != otherBundle) {
				Debug.Log("[GunModel] ApplyBundle - gun contains parts from one either-or-group (" + eitherOrGroup.name + ") group and the bundle contains parts from the other group");
				foreach (BundlePart part in otherBundle.bundleParts) {
					GunModelPart otherPart = GetCategoryPart(part.part.category);
					if (otherPart != null) {
						Debug.Log("[GunModel] ApplyBundle - deleting either or part (" + otherPart.name + ")");
						RemovePart(otherPart);
						otherPart.Destroy();
					}
				}
			}
		}

		// Cleared so that IsLoaded rechecks the parts once the new ones arrive.
		loaded = false;

		// Only these three bundle categories download a model, under the asset name Bundle_ plus
		// category and id. Any other bundle is applied at once with no asset bundle, and each part
		// then loads its own prefab.
		if (_bundle.category.name.Equals("Bundle_Upper") ||
		    _bundle.category.name.Equals("Bundle_Lower") ||
		    _bundle.category.name.Equals("FullGun")) {
			WebUtils.LoadAsset_Bundles("Bundle_" + _bundle.category.name + "_" + _bundle.id, Revision.BundleRevision, BundleDownloadedCallback, _bundle, true);
		}
		else {
			//custom ammo barrel - no model downloaded
			BundleDownloadedCallback(null, string.Empty, _bundle);
		}
		return true;
	}

	public void BundleDownloadedCallback(Object _assetBundle, string identifier, BundleInformation _bundle) 
	{
		// Places a bundle's parts on the gun, whether or not an asset bundle arrived. Parts are
		// handled in order, and partsInFile maps each bundle index to the gun part that now stands
		// for it, so later parts can find a parent inside the bundle. Each part either replaces
		// the gun's part of its category at the same mount point, or is added under its parent.
		AssetBundle assetBundle = (AssetBundle)_assetBundle;

		AddBundle(_bundle);

		List<BundlePart> partsToParse = new List<BundlePart>();
		foreach (BundlePart bundlePart in _bundle.bundleParts) {
			if (bundlePart == null) {
				continue;
			}
			partsToParse.Add(bundlePart);
		}

		Dictionary<int, GunModelPart> partsInFile = new Dictionary<int, GunModelPart>();
		//All parts in the list - mounted together because the only part that is explicitly mounted is the first one
		Dictionary<string, List<GunModelPart>> mountGroupParts = new Dictionary<string, List<GunModelPart>>();
		//All mount percents in the list - looked up when mounted to parent part
		Dictionary<int, float> mountGroupPercents = new Dictionary<int, float>();

		foreach (BundlePart bundlePart in _bundle.bundleParts) {
			if (bundlePart == null || !partsToParse.Contains(bundlePart)) {
				continue;
			}

			Debug.Log("[GunModel] ApplyBundle - Bundle part id: " + bundlePart.id);
			
			partsToParse.Remove(bundlePart);
			GunModelPart modelPart = GunModelPart.LoadFromBundlePart(_bundle, bundlePart);
			
			//Load parent (checking post scratch bundle part)
			GunModelPart parentPart = null;
			// Example: a bundle part with parent index 2 uses whatever part index 2 became, even a
			// kept original. With no such entry, it falls back to the gun's part of the parent
			// category.
			if (bundlePart.parentPartIndex > 0 && partsInFile.ContainsKey(bundlePart.parentPartIndex)) {
				parentPart = partsInFile[bundlePart.parentPartIndex];
			}
			else if (bundlePart.parentPartCategory != null) {
				parentPart = GetCategoryPart(bundlePart.parentPartCategory);
			}
			
			//Find original part (checking post scratch bundle part)
			GunModelPart originalPart = GetCategoryPart(modelPart.partInfo.category, bundlePart.mountPoint);

			//ignore this part, so the checking on if the parent part can be added later is correct, the parent part will be destroyed at the end of the method
			if (parentPart == null && originalPart == null) {
				Debug.Log("[BundleSelectMode] Found bundle part without parent part or original part (" + bundlePart.id + ")");
				modelPart.Destroy();
				continue;
			}
			
			//Handle next linking parts in post scratch bundles
			if (bundlePart.scratch) {
				// A scratch bundle part only links its children, which are the bundle parts whose
				// parent index equals its index. If the gun's current part lacks a mount point
				// that any child needs, the bundle's part is swapped in. Otherwise the gun part is
				// kept and stands for this index. A scratch part with no original on the gun falls
				// through to normal handling below.
				Debug.Log("[GunModel] ApplyBundle - Bundle part id: " + bundlePart.id + " is a scratch part");
				
				//find link
				List<BundlePart> linkParts = new List<BundlePart>();
				// The scan starts at the list position equal to this part's index and collects
				// every bundle part whose parent index matches it.
				for (int i = bundlePart.index; i < _bundle.bundleParts.Count; i++) {
					if (_bundle.bundleParts[i].parentPartIndex == bundlePart.index) {
						linkParts.Add(_bundle.bundleParts[i]);
					}
				}
				
				if (linkParts.Count <= 0) {
					Debug.LogWarning("[GunModel] Failed to find child bundle parts for the scratch bundle part (" + bundlePart.index + ")");
					modelPart.Destroy();
					continue;
				}

				//and then must be swapped back in because the bundle part 
				if (originalPart != null) {
					//check if linkID only exists on the original part
					bool originalLacksLinkMountPoint = false;
					foreach (BundlePart linkPart in linkParts) {
						string linkPartMountPoint = linkPart.mountPoint;
						//mount point isn't always survive, so check the part's mount point
						if (linkPartMountPoint == null) {
							PartInformation pInfo = PartInformation.GetPartInformation(linkPart.id);
							if (pInfo != null) {
								linkPartMountPoint = pInfo.mountPointName;
							}
						}
						
						foreach (Transform currentMountPoint in originalPart.mountPoints) {
							if (!currentMountPoint.name.Equals(linkPartMountPoint)) {
								continue;
							}

							// Clearing the name marks this mount point as found on the original
							// part.
							linkPartMountPoint = null;
							break;
						}

						if (linkPartMountPoint != null) {
							originalLacksLinkMountPoint = true;
							break;
						}
					}
					
					if (originalLacksLinkMountPoint)
					{
						//put the original part back and move on
						if (!SwapParts(originalPart, modelPart)) {
							Debug.LogError("[BundleSelectMode] Failed to swap parts back to the original part");
							modelPart.Destroy();
						}
						else {
							partsInFile.Add(bundlePart.index, modelPart);
							modelPart.LoadPrefab();
							
							originalPart.Destroy();
						}
						continue;
					}
					else 
					{
						// The bundle's copy is not needed. The original stays and is recorded so
						// the linked children attach to it.
						partsInFile.Add(bundlePart.index, originalPart);
						modelPart.Destroy();
						continue;
					}
				}
			}


			//for all non-scratch parts at this point:
			//load the new part
			Debug.Log("[GunModel] ApplyBundle - Bundle part id: " + bundlePart.id + " is not a scratch part");
			// The prefab comes from the downloaded asset bundle when there is one; otherwise
			// LoadPrefab fetches it on its own.
			partsInFile.Add(bundlePart.index, modelPart);
			//only do this once
			if (assetBundle != null) {
				modelPart.LoadPrefabFromBundle(assetBundle, identifier);
			}
			else {
				modelPart.LoadPrefab();
			}

			//not mounted like following mounts
			if (bundlePart.mountGroupName == null) {
				//and then swap it with the original part
				if (originalPart != null) {
					// Replacement goes through the two-argument SwapParts, which moves the
					// original's children onto the new part and destroys those that do not fit.
					Debug.Log("[GunModel] ApplyBundle - Swapping Bundle part id: " + bundlePart.id + " for original part " + originalPart.name);
					if (!SwapParts(originalPart, modelPart)) {
						Debug.LogError("[BundleSelectMode] Failed to swap parts");
						modelPart.Destroy();
					}
					else {
						originalPart.Destroy();
					}
				}
				//or add it to the new parent
				else {
					Debug.Log("[GunModel] ApplyBundle - Attaching Bundle part id: " + bundlePart.id + " to parent part " + parentPart.name);
					if (!AddPart(modelPart, parentPart, bundlePart.mountPoint)) {
						Debug.LogWarning("[GunModel] Failed to add bundle part (" + bundlePart.index + ": " + modelPart.name + ")");
						modelPart.Destroy();
					}
					else if (bundlePart.mountPoint != null && bundlePart.mountPoint.StartsWith("UMNT_")) {
						// A UMNT_ mount point locks the added part to its parent.
						modelPart.LockedToParent = true;
					}
				}
			}
			//mounted like following mounts
			else {
				// Handles the same three cases as LoadGunFromBundle. The first part of a group
				// name is added normally with its percent stored. A later part without a percent
				// becomes the scope, with the first part as primary mount. Any other part joins
				// the group found by name, with its own mount point and percent.
				Debug.Log("[GunModel] ApplyBundle - Bundle part id: " + bundlePart.id + " is a mount group part");
				List<GunModelPart> mountGroups = null;
				bool newMountGroup = false;
				if (!mountGroupParts.ContainsKey(bundlePart.mountGroupName)) {
					mountGroups = new List<GunModelPart>();
					mountGroupParts[bundlePart.mountGroupName] = mountGroups;
					newMountGroup = true;
				}
				else {
					mountGroups = mountGroupParts[bundlePart.mountGroupName];
				}

				mountGroups.Add(modelPart);

				if (newMountGroup) {
					//just add it like it was a normal part - and follow up with the rest of the parts below
					if (!AddPart(modelPart, parentPart, bundlePart.mountPoint)) {
						Debug.LogWarning("[GunModel] Failed to add first mount group bundle part (" + bundlePart.index + ": " + modelPart.name + ")");
						modelPart.Destroy();
					}
					else {
						//add the first of the mount groups
						float mountPercent = 0.0f;
						if (!float.TryParse(bundlePart.mountPercent, out mountPercent)) {
							Debug.LogWarning("[GunModel] Failed to parse mount percent (" + bundlePart.mountPercent + ")");
							modelPart.Destroy();
						}
						else {
							mountGroupPercents[modelPart.uniqueIndex] = mountPercent;
						}
					}
				}
				else if (bundlePart.mountPercent == null) {
					GameObject scopeMountGameObj = new GameObject(bundlePart.mountGroupName);
					ScopeGroup scopeMountGroup = scopeMountGameObj.AddComponent<ScopeGroup>();
					scopeMountGroup.scope = modelPart;
					modelPart.scopeGroup = scopeMountGroup;

					// The scope's parent must be the group's first part, whose percent was stored
					// under its index; otherwise the scope is destroyed.
					if (!mountGroupPercents.ContainsKey(parentPart.uniqueIndex)) {
						Debug.LogWarning("[GunModel] Failed to find original mount percent for uniqueIndex (" + parentPart.uniqueIndex + ")");
						modelPart.Destroy();
						continue;
					}

					AddScopeGroup(scopeMountGroup, parentPart.parentPart.uniqueIndex, parentPart.transform.parent.name);
					modelPart.transform.localPosition = Vector3.zero;
					modelPart.transform.localRotation = Quaternion.identity;
					modelPart.transform.localScale = Vector3.one;
					float originalMountPercent = mountGroupPercents[parentPart.uniqueIndex];
					scopeMountGroup.AddPrimaryMount(parentPart, bundlePart.mountPoint, originalMountPercent);
				}
				//mounts that are added to an existing group
				else {
					float mountPercent = 0.0f;
					if (!float.TryParse(bundlePart.mountPercent, out mountPercent)) {
						Debug.LogWarning("[GunModel] Failed to parse mount percent (" + bundlePart.mountPercent + ")");
						modelPart.Destroy();
					}
					else {
						//select scopeGroup
						ScopeGroup scopeMountGroup = null;
						foreach (ScopeGroup group in groups) {
							if (!group.name.Equals(bundlePart.mountGroupName)) {
								continue;
							}
							
							scopeMountGroup = group;
							break;
						}

						if (scopeMountGroup == null) {
							Debug.LogWarning("[GunModel] Failed to find expected mount group (" + bundlePart.mountGroupName + ")");
							modelPart.Destroy();
						}
						else {						
							AddPart(modelPart, parentPart, bundlePart.mountPoint);
							scopeMountGroup.AddScopeMount(modelPart, bundlePart.mountPoint, mountPercent);
						}
					}
				}
			}
		}
		
		// Renumbers all parts, then fires and clears the stored callback so it runs once per
		// apply.
		ResetUniqueIndices();

		if (applyBundleCB != null) {
			applyBundleCB();
			applyBundleCB = null;
		}
	}
	
	// -------------------

	public IEnumerator DownloadSavedGunFromGUID(string _guid) 
	{
		// Coroutine that fetches a shared gun by guid through WebUtils and loads it with
		// DownloadSavedGun. A request error, or content without a SavedGun root, sets the state to
		// Failed.
		Debug.Log("[GunModel] DownloadSavedGunFromGUID " + _guid);
		DownloadRequest request = WebUtils.SharedGunQuery(_guid);
		yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest()); 
		if (!string.IsNullOrEmpty(request.error)) {
			Debug.LogError("[GunModel] Failed to download shared gun from the web " + request.error);
			downloadingGunState = DownloadingState.Failed;
			yield break;
		}
			
		Debug.Log("[GunModel] DownloadSavedGunFromGUID() content " + request.www.text);
		XmlNode node = XML.LoadRootXmlNode(request.www.text, "SavedGun"); 
		if (node == null) {
			Debug.LogError("[GunModel] Failed to download shared gun - invalid content");
			downloadingGunState = DownloadingState.Failed;
			yield break;
		}
		yield return StartCoroutine(DownloadSavedGun(node));
	}

	public IEnumerator DownloadSavedGun(XmlNode _savedGunNode, bool _loadHidden = false) 
	{
		// Coroutine that first downloads information for any parts and bundles named in the XML
		// that are not cached yet. It then builds the gun with LoadGunFromXml and starts each
		// part's prefab load; any failure sets Failed and stops. Only then does it set ModelData,
		// so Update polls IsLoaded to reach Finished or Failed.
		Debug.Log("[GunModel] DownloadSavedGun");

		//Load parts
		List<int> missingPartIds = GetRequiredPartIdsFromXml(_savedGunNode);
		// A null list means nothing is missing, so the download is skipped.
		if (missingPartIds != null) {
			// request the part information, and wait
			yield return StartCoroutine(PartInformation.DownloadInformation(WebUtils.PartListQuery(missingPartIds, true), null));
			if (PartInformation.DownloadFailed()) {
				Debug.LogWarning("[GunModel] Could download specified parts required for the gun");
				downloadingGunState = DownloadingState.Failed;
				yield break;
			}
		}
		
		Debug.Log("[GunModel] DownloadSavedGun(): GetRequiredBundleIdsFromXml()");
		List<int> missingBundleIds = GetRequiredBundleIdsFromXml(_savedGunNode);
		if (missingBundleIds != null) {
			yield return StartCoroutine(BundleInformation.DownloadInformation(WebUtils.BundleListQuery(missingBundleIds), true));
			if (BundleInformation.DownloadFailed()) {
				Debug.LogWarning("[GunModel] Could download specified bundles required for the gun");
				downloadingGunState = DownloadingState.Failed;
				yield break;
			}
		}
		
		Debug.Log("[GunModel] DownloadSavedGun(): LoadGunFromXml()");
		//load gun
		if (!LoadGunFromXml(_savedGunNode)) {
			Debug.LogWarning("[GunModel] Failed to load specified gun");
			downloadingGunState = DownloadingState.Failed;
			yield break;
		}
		
		Debug.Log("[GunModel] DownloadSavedGun(): LoadPrefab()");
		//load prefabs
		foreach (GunModelPart modelPart in parts) {
			modelPart.LoadPrefab();
		}
		
		if (_loadHidden) {
			Show(false);
		}

		downloadingGunState = DownloadingState.ModelData;
	}
	

	public void AddFormData(WWWForm _form, bool _userSave)
	{
		// Renumbering first makes each part's saved index equal its position plus one, matching
		// its field suffix: the third part writes partIndex_003 = 3 along with partId_003. Parent
		// links are saved by these indices, and LoadGunFromXml reads them back as parentPartIndex.
		// Prices are written only for a user save.
		ResetUniqueIndices();

		_form.AddField("gunType", gunType);
		_form.AddField("caliber", GunModel.activeCaliber.getString());

		//the backend also expects a numeric gun id
		int gunID = 0;
		// Maps the gun type to the numeric id the backend expects; any other type sends 0.
		switch (gunType) {
		case "AR15":
			gunID = 1;
			break;
		case "AR308":
			gunID = 2;
			break;
		case "AK":
			gunID = 3;
			break;
		case "M870":
			gunID = 4;
			break;
		case "R700":
			gunID = 5;
			break;
		}
		_form.AddField("gunID", gunID);
		
		// The count includes null entries, whose slots are skipped, so suffix numbers can have
		// gaps.
		_form.AddField("numBundles", bundles.Count);
		for (int i = 0; i < bundles.Count; i++) {
			BundleInformation bundle = bundles[i];
			if (bundle == null) {
				continue;
			}
			int index = i+1;
			// Three-digit, zero-padded suffix, so index 7 gives 007.
			string indexString = index.ToString("D3");
			_form.AddField("bundle_" + indexString, bundle.id);
			if (_userSave && bundlePrices.ContainsKey(bundle)) {
				_form.AddField("bundlePrice_" + indexString, bundlePrices[bundle].ToString("0.00"));
			}
		}
		
		_form.AddField("numParts", parts.Count);
		for (int i = 0; i < parts.Count; i++) {
			GunModelPart part = parts[i];
			if (part == null) {
				continue;
			}

			int index = i+1;
			string indexString = index.ToString("D3");
			
			_form.AddField("partIndex_" + indexString, part.uniqueIndex);
			_form.AddField("partId_" + indexString, part.partInfo.id);
			
			GunModelPart parentModelPart = part.parentPart;
			string mountPoint = null;
			ScopeMountInformation mountInfo = null;
			// A scope is saved as a child of its group's first mount, with that mount's first
			// bound range name as its mount point and no percent. LoadGunFromXml uses the missing
			// percent to tell a scope from a mount. A mount keeps its own parent, and its
			// ScopeMountInformation is looked up to supply the percent.
			if (part.scopeGroup != null) {
				if (part.scopeGroup.scope == part) {
					parentModelPart = part.scopeGroup.mounts[0].mount;
					mountPoint = part.scopeGroup.mounts[0].boundRangeNames[0];
				}
				else {
					foreach (ScopeMountInformation info in part.scopeGroup.mounts) {
						if (info == null || info.mount != part) {
							continue;
						}
						
						mountInfo = info;
						break;
					}
				}
			}
			
			if (parentModelPart != null && parentModelPart.partInfo != null && parentModelPart.partInfo.category != null) {
				_form.AddField("parentPartIndex_" + indexString, parentModelPart.uniqueIndex);
				_form.AddField("parentPartCategoryId_" + indexString, parentModelPart.partInfo.category.id);
				
				// A mount point is saved only when it differs from the part's default one, or when the
				// part is a scope group's mount, whose group name and percent are saved with it.
				if (mountPoint == null && part.transform.parent != null && (mountInfo != null || !part.transform.parent.name.Equals(part.partInfo.mountPointName))) {
					mountPoint = part.transform.parent.name;
				}
				
				if (mountPoint != null) {
					_form.AddField("mountPoint_" + indexString, mountPoint);	
					if (mountInfo != null) {
						_form.AddField("mountPercent_" + indexString, mountInfo.GetT().ToString());
					}	
					if (part.scopeGroup != null) {
						_form.AddField("mountGroupName_" + indexString, part.scopeGroup.name);
					}
				}
			}

			if (part.partOfBundle != null) {
				_form.AddField("partBundleId_" + indexString, part.partOfBundle.id);
			}

			// The animation is saved only when the current one differs from the animation
			// component's default clip.
			if (part.GetComponent<Animation>() != null && part.currentAnimation != null && part.GetComponent<Animation>().clip != null && !part.currentAnimation.Equals(part.GetComponent<Animation>().clip.name)) {
				_form.AddField("partAnimation_" + indexString, part.currentAnimation);
			}

			if (part.isScratchPart) {
				_form.AddField("partScratch_" + indexString, 1);
			}
			
			if (part.isFlipped) {
				_form.AddField("partFlipped_" + indexString, 1);
			}
			
			// Swatches with negative ids are not saved.
			if (part.colorSwatch != null && part.colorSwatch.id >= 0) {
				_form.AddField("partColorId_" + indexString, part.colorSwatch.id);
			}
			
			if (part.camoSwatch != null && part.camoSwatch.id >= 0) {
				_form.AddField("partCamoId_" + indexString, part.camoSwatch.id);
				_form.AddField("partCamoScale_" + indexString, part.camoScale.ToString("0.00"));
			}
			
			// A user price of zero is not saved.
			if (_userSave && part.userPrice != 0.0f) {
				_form.AddField("partPrice_" + indexString, part.userPrice.ToString("0.00"));
			}
		}
	}


	private XmlNode LoadGunRootXmlNode(string _content)
	{
		// Reads the GunModel root of the content. The caliber and rootCategoryId attributes must
		// exist, and the id must parse and name the same category as the scene's gun root
		// category. On success it sets the name, defaulting to Gun_NoName, plus the gun caliber
		// and the shared caliber. Any failure returns null without changing them.
		Debug.Log("[GunModel] Loading gun model from content");
		XmlNode gunModelNode = XML.LoadRootXmlNode(_content, "GunModel"); 
		if (gunModelNode == null) {
			Debug.LogWarning("[GunModel] Could not find GunModel node");
			return null;
		}

		//make sure caliber and root category data is there
		if (gunModelNode.Attributes["caliber"] == null || gunModelNode.Attributes["rootCategoryId"] == null) {
			Debug.LogWarning("[GunModel] Could not find GunModel information");
			return null;
		}
		Category rootCategory = Category.GetCategory(SceneManager.GunRootCategory);
		int rootCategoryId = -1;
		if (!int.TryParse(gunModelNode.Attributes["rootCategoryId"].Value, out rootCategoryId) || rootCategory == null || rootCategory != Category.GetCategory(rootCategoryId)) {
			Debug.LogWarning("[GunModel] Invalid rootCategory");
			return null;
		}
		
		//set data
		if (gunModelNode.Attributes["name"] != null) {
			name = gunModelNode.Attributes["name"].Value;
		}
		else {
			name = "Gun_NoName";
		}

		gunCaliber = gunModelNode.Attributes["caliber"].Value;
		activeCaliber.SetFromString(gunCaliber);
		return gunModelNode;
	}

	private XmlNode LoadFullGunRootXmlNode(string _content)
	{
		// Reads a full-gun Bundle document: sets the name, defaulting to FullGun_NoName, takes the
		// caliber from the Caliber entry under Metadata, and returns the Parts child, or null.
		Debug.Log("[GunModel] Loading full gun model from content:\n" + _content);
		XmlNode modelNode = XML.LoadRootXmlNode(_content, "Bundle"); 
		if (modelNode == null) {
			Debug.LogWarning("[GunModel] Could not find FullGun's Bundle node");
			return null;
		}
		
		//set name
		if (modelNode.Attributes["name"] != null) {
			name = modelNode.Attributes["name"].Value;
		}
		else {
			name = "FullGun_NoName";
		}

		//get caliber
		foreach (XmlNode child in modelNode.ChildNodes) {
			if (XML.InvalidXmlNode(child, "Metadata")) {
				continue;
			}
			
			foreach (XmlNode subchild in child.ChildNodes) {
				if (XML.InvalidXmlNode(subchild, "Caliber")) {
					continue;
				}
				
				gunCaliber = subchild.InnerText;
				activeCaliber.SetFromString(gunCaliber);
				break;
			}
			break;
		}

		//return part nodes
		foreach (XmlNode child in modelNode.ChildNodes) {
			if (XML.InvalidXmlNode(child)) {
				continue;
			}
			
			if (child.Name.Equals("Parts")) {
				return child;
			}
		}
		return null;
	}


	public List<int> GetRequiredPartIdsFromXml(XmlNode _rootNode) 
	{
		// Collects ids from the first Parts child whose information is not cached, skipping
		// missing, unparsable or non-positive ids. It returns null when there is no Parts node or
		// nothing to fetch, and callers read null as no download needed. An uncached id that
		// repeats is listed each time it appears.
		if (_rootNode == null) {
			return null;
		}
		
		XmlNode partsNode = null;
		foreach (XmlNode childNode in _rootNode.ChildNodes) {
			if (XML.InvalidXmlNode(childNode, "Parts")) {
				continue;
			}

			partsNode = childNode;
			break;
		}

		if (partsNode == null) {
			return null;
		}

		List<int> ids = new List<int>();
		
		//load all parts
		foreach (XmlNode partNode in partsNode.ChildNodes) {
			if (XML.InvalidXmlNode(partNode, "Part")) {
				continue;
			}
			
			int partId = -1;
			if (partNode.Attributes["id"] == null || !int.TryParse(partNode.Attributes["id"].Value, out partId) || partId <= 0) {
				Debug.LogWarning("[GunModel] Part node does not contain a valid part id");
				continue;
			}
			
			if (PartInformation.ContainsPartInformation(partId)) {
				continue;
			}
			
			ids.Add(partId);
		}

		if (ids.Count > 0) {
			return ids;
		}
		return null;
	}
	
	public List<int> GetRequiredBundleIdsFromXml(XmlNode _rootNode) 
	{
		// The same scan for bundle ids, under the first Bundles child.
		if (_rootNode == null) {
			return null;
		}
		
		XmlNode bundlesNode = null;
		foreach (XmlNode childNode in _rootNode.ChildNodes) {
			if (XML.InvalidXmlNode(childNode, "Bundles")) {
				continue;
			}
			
			bundlesNode = childNode;
			break;
		}
		
		if (bundlesNode == null) {
			return null;
		}
		
		List<int> ids = new List<int>();
		
		//load all parts
		foreach (XmlNode bundleNode in bundlesNode.ChildNodes) {
			if (XML.InvalidXmlNode(bundleNode, "Bundle")) {
				continue;
			}
			
			int bundleId = -1;
			if (bundleNode.Attributes["id"] == null || !int.TryParse(bundleNode.Attributes["id"].Value, out bundleId) || bundleId <= 0) {
				Debug.LogWarning("[GunModel] Bundle node does not contain a valid bundle id");
				continue;
			}
			
			if (BundleInformation.ContainsBundleInformation(bundleId)) {
				continue;
			}
			
			ids.Add(bundleId);
		}
		
		if (ids.Count > 0) {
			return ids;
		}
		return null;
	}


	public bool LoadGunFromXml(XmlNode _rootNode)
	{
		// Builds the gun from saved XML. Data and Parts children are required, and Bundles is
		// optional. Data supplies the caliber, which also sets the shared caliber. Bundles are
		// listed directly, with prices kept when above zero. Parts follow in file order: the first
		// must be the root, other parts attach under the part with their parentPartIndex, scope
		// groups are rebuilt from mountGroupName and mountPercent, and indices are renumbered at
		// the end.
		if (_rootNode == null) {
			return false;
		}

		XmlNode dataNode = null;
		XmlNode bundlesNode = null;
		XmlNode partsNode = null;
		
		foreach (XmlNode childNode in _rootNode.ChildNodes) {
			if (XML.InvalidXmlNode(childNode)) {
				continue;
			}
			
			switch (childNode.Name) {
			case "Data":
				dataNode = childNode;
				break;
			case "Bundles":
				bundlesNode = childNode;
				break;
			case "Parts":
				partsNode = childNode;
				break;
			}
		}
		
		if (dataNode == null || partsNode == null) {
			return false;
		}

		foreach (XmlNode childNode in dataNode.ChildNodes) {
			if (XML.InvalidXmlNode(childNode)) {
				continue;
			}
			
			switch (childNode.Name) {
			case "Gun":
				//ignore
				break;
			case "Caliber":
				gunCaliber = childNode.InnerText.Trim();
				activeCaliber.SetFromString(gunCaliber);
				break;
			}
		}

		if (bundlesNode != null) {
			foreach (XmlNode bundle in bundlesNode.ChildNodes) {
				if (XML.InvalidXmlNode(bundle, "Bundle")) {
					continue;
				}
				
				if (bundle.Attributes["id"] == null) {
					continue;
				}
				
				int id = -1;
				if (!int.TryParse(bundle.Attributes["id"].Value, out id) || id <= 0) {
					Debug.LogWarning("[GunModel] Failed to process bundleId: " + bundle.Attributes["id"].Value);
					continue;
				}
				
				BundleInformation bundleInfo = BundleInformation.GetBundleInformation(id);
				if (bundleInfo == null) {
					continue;
				}
				
				bundles.Add(bundleInfo);
				
				if (bundle.Attributes["price"] != null) {
					float price = 0.0f;
					if (float.TryParse(bundle.Attributes["price"].Value, out price) && price > 0.0f) {
						bundlePrices.Add(bundleInfo, price);
					}
				}
			}
		}


		//parse all mount group scopes
		List<XmlNode> mountGroupNodes = new List<XmlNode>();
		List<string> scopeIndices = new List<string>();
		List<ScopeGroup> scopeGroups = new List<ScopeGroup>();

		foreach (XmlNode node in partsNode.ChildNodes) {
			if (XML.InvalidXmlNode(node, "Part")) {
				continue;
			}
			
			if (node.Attributes["index"] == null || node.Attributes["parentPartIndex"] == null) {
				continue;
			}
			
			if (node.Attributes["mountGroupName"] != null) {
				if (node.Attributes["mountPercent"] == null) {
					scopeIndices.Add(node.Attributes["index"].Value);
					Debug.Log("Found scope part index " + node.Attributes["index"].Value);
				}
				else {
					mountGroupNodes.Add(node);
				}
			}
		}

		//load parts
		List<KeyValuePair<XmlNode, GunModelPart>> mountsAdded = new List<KeyValuePair<XmlNode, GunModelPart>>();

		bool rootPart = true;
		foreach (XmlNode node in partsNode.ChildNodes) 
		{
			if (XML.InvalidXmlNode(node, "Part")) {
				Debug.LogWarning("[GunModel] Load gun from XML node does not contain a valid part node");
				continue;
			}
			
			if (node.Attributes["index"] == null) {
				Debug.LogWarning("[GunModel] Load gun from XML node has no index");
				continue;
			}
			
			if (node.Attributes["id"] == null) {
				Debug.LogWarning("[GunModel] Part node does not contain a valid part id");
				break;
			}
			
			// A part that cannot be created fails the whole load.
			GunModelPart modelPart = GunModelPart.LoadFromXMLNode(node);
			if (modelPart == null)
			{
				Debug.LogWarning("[GunModel] Failed to load part " + node.Attributes["id"].Value);
				return false;
			}

			// Scratch and flipped are set by the attribute's presence, whatever its value.
			if (node.Attributes["scratch"] != null) {
				modelPart.isScratchPart = true;
			}
			if (node.Attributes["flipped"] != null) {
				modelPart.isFlipped = true;
			}
			
			if (node.Attributes["price"] != null) {
				// An unparsable price leaves userPrice at 0, because TryParse writes 0 on failure.
				float.TryParse(node.Attributes["price"].Value, out modelPart.userPrice);
			}

			if (node.Attributes["bundleId"] != null) {
				int bundleId = -1;
				if (int.TryParse(node.Attributes["bundleId"].Value, out bundleId) && bundleId > 0) {
					BundleInformation bundle = BundleInformation.GetBundleInformation(bundleId);
					if (bundle != null) {
						modelPart.partOfBundle = bundle;
					}
				}
				// A bundle id that fails to parse or resolve leaves the part outside any bundle,
				// with a warning.
				if (modelPart.partOfBundle == null) {
					Debug.LogWarning("[GunModel] Failed to parse or find bundle id " + node.Attributes["bundleId"].Value);
				}
			}
			
			// The first valid part node must be of the scene's root category, or the load fails.
			if (rootPart) {
				if (!modelPart.partInfo.category.name.Equals(SceneManager.GunRootCategory)) {
					Debug.LogWarning("[GunModel] First part " + modelPart.name + " is not the root part");
					return false;
				}

				AddPart(modelPart);
				rootPart = false;
			}
			//all non root parts
			else if (node.Attributes["parentPartIndex"] == null) {
				Debug.LogWarning("[GunModel] Parent index not provided for " + modelPart.name + " skipping part");
			}
			else {
				// int.Parse throws on a value that is not a whole number.
				int parentPartIndex = int.Parse(node.Attributes["parentPartIndex"].Value);
				string mountPoint = null;
				bool lockedToParent = false;
				// A part is locked to its parent when its saved mount point, or else its default
				// mount point, starts with UMNT_.
				if (node.Attributes["mountPoint"] != null) {
					mountPoint = node.Attributes["mountPoint"].Value;
					if (mountPoint.StartsWith("UMNT_")) {
						lockedToParent = true;
					}
				}
				else if (modelPart.partInfo.mountPointName.StartsWith("UMNT_")) {
					lockedToParent = true;
				}
				
				Debug.Log("Processing node index " + node.Attributes["index"].Value);
				
				//deal with mounts
				if (node.Attributes["mountGroupName"] != null) {
					// A node with a group name and a percent is a mount; it is attached normally
					// and remembered in mountsAdded for its group. A node with a group name but no
					// percent is the scope.
					if (node.Attributes["mountPercent"] != null) {
						mountsAdded.Add(new KeyValuePair<XmlNode, GunModelPart>(node, modelPart));
						AddPart(modelPart, GetPart(parentPartIndex), mountPoint);
						if (lockedToParent) {
							modelPart.LockedToParent = true;
						}
					}
					else {
						// The scope's saved parent is the group's first mount. The group is
						// attached at that mount's own parent and mount-point name and named from
						// the file, and the scope's local transform is reset. Mounts already read
						// for the same group are bound now; the mount the scope hangs from also
						// gets its saved percent and the range named by the scope's mount point.
						GameObject scopeMountGameObj = new GameObject("mountGroup");
						ScopeGroup scopeMountGroup = scopeMountGameObj.AddComponent<ScopeGroup>();
						scopeMountGroup.scope = modelPart;
						modelPart.scopeGroup = scopeMountGroup;
						scopeGroups.Add(scopeMountGroup);
						
						GunModelPart parentModelPart = null;
						foreach (GunModelPart part in parts) {
							if (part.uniqueIndex != parentPartIndex) {
								continue;
							}
							parentModelPart = part;
							break;
						}
						
						// Without the mount or the mount's parent, the scope is not added to the
						// gun.
						if (parentModelPart == null || parentModelPart.parentPart == null) {
							Debug.LogWarning("Failed to find mount point for scope when loading scope group");
							continue;
						}

						AddScopeGroup(scopeMountGroup, parentModelPart.parentPart.uniqueIndex, parentModelPart.transform.parent.name, false);
						scopeMountGroup.name = node.Attributes["mountGroupName"].Value;
						modelPart.transform.localPosition = Vector3.zero;
						modelPart.transform.localRotation = Quaternion.identity;
						modelPart.transform.localScale = Vector3.one;
						
						//Loop and search for the mounts
						foreach (KeyValuePair<XmlNode, GunModelPart> mountAdded in mountsAdded) {
							if (scopeMountGroup.name == mountAdded.Key.Attributes["mountGroupName"].Value) {
								ScopeMountInformation info = scopeMountGroup.AddScopeMountFromXml(mountAdded.Value);

								if (mountAdded.Value.uniqueIndex == parentPartIndex) {
									string tmpPercent = mountAdded.Key.Attributes["mountPercent"].Value;
									float t = 0.0f;
									if (!float.TryParse(tmpPercent, out t)) {
										Debug.LogWarning("Failed to parse float when loading scope group");
									}
									foreach (AttachRange range in scopeMountGroup.scope.attachRanges) {
										if (range.name == mountPoint) {
											info.boundRangeNames.Add(range.name);
											scopeMountGroup.SetFromT(info, t);
											break;
										}
									}
								}
							}
						}
					}
				}
				else {
					AddPart(modelPart, GetPart(parentPartIndex), mountPoint);
					if (lockedToParent) {
						modelPart.LockedToParent = true;
					}
				}
			}
		}

		// Second pass over every created group. Its mounts are rebuilt from all mounts in the file
		// with the same group name, including those listed after the scope, and RebindAllMounts is
		// then called on the group.
		foreach (ScopeGroup scopeMountGroup in scopeGroups) {
			scopeMountGroup.mounts.Clear();
			foreach (KeyValuePair<XmlNode, GunModelPart> mountAdded in mountsAdded) {
				if (scopeMountGroup.name == mountAdded.Key.Attributes["mountGroupName"].Value) {
					scopeMountGroup.AddScopeMountFromXml(mountAdded.Value);
				}
			}
			scopeMountGroup.RebindAllMounts();
		}

		ResetUniqueIndices();
		
		return true;
	}
}
