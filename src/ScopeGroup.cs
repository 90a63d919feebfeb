/*
 * Keeps a scope and the mount parts under it together as one unit, so that moving, flipping,
 * attaching or detaching any one of them repositions the others. Positions come from pairs of
 * attach ranges: each mount range at index i is paired with a scope range whose name is stored at
 * the same index in ScopeMountInformation.boundRangeNames. calculateT projects points onto those
 * ranges so that parts can be clamped inside them. During a drag, UpdateMove keeps the parts
 * aligned. On release, MouseReleased absorbs loose optic or light mounts, snaps the group to the
 * gun's mount points and registers it with GunModel.currentGun, or sends it to the float area.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Most members read scope without a null check, so a group needs its scope set (CreateInstance or
/// CreateFromBundleParts) before any other call.
/// </summary>
public class ScopeGroup : MonoBehaviour {
    public GunModelPart scope;
    /// <summary>
    /// Set to the first mount added through AddScopeMountFromXml, by AddPrimaryMount, and by
    /// MouseReleased once a controlling mount is found.
    /// </summary>
    public GunModelPart ControllingMount;
    /// <summary>
    /// Created empty in Awake; entry order matters, because GetParts lists mounts in this order and
    /// CreateFromBundleParts aligns the group to entry 0.
    /// </summary>
    public List<ScopeMountInformation> mounts;
    /// <summary>
    /// Assigned only by SetParentPart, even when the requested mount point is then not found.
    /// </summary>
    public GunModelPart parentPart;

    /// <summary>
    /// Stays -1 until assigned, so GenerateName on a fresh group gives "mountGroup_-001".
    /// </summary>
    public int uniqueIndex = -1;

    public void GenerateName() {
        // "D3" zero-pads to at least three digits: uniqueIndex 7 gives "mountGroup_007" and 1234
        // gives "mountGroup_1234".
        name = "mountGroup_" + uniqueIndex.ToString("D3");
    }

    /// <summary>
    /// The group is unregistered and the price recalculated first, then the scope, each mount and
    /// finally this GameObject are destroyed.
    /// </summary>
    public void DeleteGroup() {
        GunModel.currentGun.RemoveScopeGroup(this);
        GunModel.currentGun.CalculateTotalMSRP();
        scope.Destroy();

        // Each entry is removed from the list before its part is destroyed, so the loop ends when
        // the list is empty, whatever Destroy does.
        while (mounts.Count > 0) {
            GunModelPart temp = mounts[0].mount;

            mounts.Remove(mounts[0]);
            temp.Destroy();
        }

        Destroy(gameObject);
    }

    public bool CanDetach() {
        // Only a group holding at least one mount can be split apart.
        return mounts.Count > 0;
    }

    /// <summary>
    /// The group stays attached to its scope, which keeps scope.scopeGroup. The mounts are released
    /// from the group and set 1 unit below while the scope goes 1 unit above, leaving a 2 unit
    /// vertical gap. Both kinds of part also get local x reset to 0 under the float area.
    /// </summary>
    public void Detach(AccessoriesManagerMode _accessoryManagerMode) {
        GunModel.currentGun.RemoveScopeGroup(this);
        GunModel.currentGun.CalculateTotalMSRP();
        transform.parent = SceneUtils.GetAccessoriesFloatAreaTransform();
        // The world-space lift happens before local x is zeroed, so the vertical offset survives
        // the local reset.
        scope.transform.position += new Vector3(0, 1f, 0);
        scope.transform.localPosition = new Vector3(0, scope.transform.localPosition.y, scope.transform.localPosition.z);

        while (mounts.Count > 0) {
            GameObject mountGameObject = mounts[0].mount.gameObject;
            // Clearing the back-reference lets MouseReleased pick this mount up again later as a
            // free part.
            mounts[0].mount.scopeGroup = null;
            mounts.Remove(mounts[0]);

            mountGameObject.transform.parent = SceneUtils.GetAccessoriesFloatAreaTransform();
            mountGameObject.transform.localPosition = new Vector3(0, mountGameObject.transform.localPosition.y, mountGameObject.transform.localPosition.z);
            mountGameObject.transform.position += new Vector3(0, -1f, 0);
        }
    }

    /// <summary>
    /// Drops the first entry whose mount is the given part, and does nothing if there is none. The
    /// part's scopeGroup and ControllingMount are left unchanged.
    /// </summary>
    public void RemoveMount(GunModelPart _mount) {
        ScopeMountInformation foundMount = null;

        foreach (ScopeMountInformation mountInfo in mounts) {
            if (mountInfo.mount == _mount) {
                foundMount = mountInfo;
                break;
            }
        }
        if (foundMount != null) {
            mounts.Remove(foundMount);
        }
    }

    /// <summary>
    /// The prefix of _mountPoint picks the transform list to search on the parent: "MNT_" uses
    /// mountPoints, "UMNT_" uses accessoryMountPoints, and "RAIL_" uses every rail's mountPoints.
    /// Other prefixes find nothing and log an error. parentPart is updated before the search, so it
    /// keeps the new value even when the lookup fails.
    /// </summary>
    public void SetParentPart(GunModelPart _parentPart, string _mountPoint, bool moveAsGroup) {
        if (_parentPart == null) {
            Debug.LogWarning("[GunModelPart] SetParentPart() - parent part is null");
            return;
        }

        parentPart = _parentPart;

        switch (_mountPoint) {
            // A null mount point records the parent without moving the group.
            case null:
                return;
        }

        Transform locationTransform = null;

        // "UMNT_" does not start with "MNT_", so the two prefixes never overlap.
        if (_mountPoint.StartsWith("MNT_")) {
            foreach (Transform mountPoint in parentPart.mountPoints) {
                if (mountPoint.name.Equals(_mountPoint)) {
                    locationTransform = mountPoint;
                    break;
                }
            }
        } else if (_mountPoint.StartsWith("UMNT_")) {
            foreach (Transform mountPoint in parentPart.accessoryMountPoints) {
                if (mountPoint.name.Equals(_mountPoint)) {
                    locationTransform = mountPoint;
                    break;
                }
            }
        } else if (_mountPoint.StartsWith("RAIL_")) {
            if (parentPart.rails != null) {
                foreach (RailInformation railInfo in parentPart.rails) {
                    if (railInfo.mountPoints == null) {
                        continue;
                    }

                    foreach (Transform mountPoint in railInfo.mountPoints) {
                        if (mountPoint.name.Equals(_mountPoint)) {
                            locationTransform = mountPoint;
                            break;
                        }
                    }

                    // Stops scanning the remaining rails after the first rail with a match.
                    if (locationTransform != null) {
                        break;
                    }
                }
            }
        }

        if (locationTransform == null) {
            Debug.LogError($"[GunModelPart] Could not find expected mount point {_mountPoint} in parent part {parentPart.name}");
            return;
        }
        // Unity keeps world position when a transform's parent is set. Detaching the scope and
        // then reattaching it therefore leaves the scope where it was while only the group object
        // moves.
        if (moveAsGroup == false) {
            scope.transform.parent = null;
        }
        SceneUtils.ParentAndResetTransform(transform, locationTransform);
        if (moveAsGroup == false) {
            scope.transform.parent = transform;
        }
    }

    public List<GunModelPart> GetParts() {
        // The scope comes first, followed by the mounts in list order.
        List<GunModelPart> partList = new List<GunModelPart>();

        partList.Add(scope);
        foreach (ScopeMountInformation mountInfo in mounts) {
            partList.Add(mountInfo.mount);
        }

        return partList;
    }

    /// <summary>
    /// Generates a new scope group from a preexisting gun model part
    /// </summary>
    /// <param name="_scope">A pre-instantiated gun model part that points to a valid scope</param>
    public static ScopeGroup CreateInstance(GunModelPart _scope) {
        // AddComponent on the new active GameObject runs Awake, so mounts already exists when this
        // method returns. The scope is linked to the group but is not reparented under it.
        GameObject newObject = new GameObject(_scope.name + "_Group");
        ScopeGroup newScopeGroup = newObject.AddComponent<ScopeGroup>();
        newScopeGroup.scope = _scope;
        newScopeGroup.scope.scopeGroup = newScopeGroup;
        
        return newScopeGroup;
    }

    public void Awake() {
        // Every group starts with an empty mount list.
        mounts = new List<ScopeMountInformation>();
    }

    /// <summary>
    /// Matches the scope or any mount's GameObject; it returns false for an empty mount list unless
    /// the object is the scope.
    /// </summary>
    public bool Contains(GameObject _objToFind) {
        if (scope.gameObject == _objToFind) {
            return true;
        }

        foreach (ScopeMountInformation mountInfo in mounts) {
            if (mountInfo.mount.gameObject == _objToFind) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True only for a scope–mount pair of this group. Two mounts of the group, or two objects that
    /// do not include the scope, return false.
    /// </summary>
    public bool ShouldIgnoreCollision(GameObject _obj1, GameObject _obj2) {
        if ((scope.gameObject == _obj1 || scope.gameObject == _obj2) == false) {
            return false;
        }

        foreach (ScopeMountInformation mountInfo in mounts) {
            if (mountInfo.mount.gameObject == _obj1 || mountInfo.mount.gameObject == _obj2) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Links the part and adds it without binding any scope range or moving anything; the first
    /// mount added this way becomes ControllingMount.
    /// </summary>
    public ScopeMountInformation AddScopeMountFromXml(GunModelPart _scopeMount) {
        ScopeMountInformation mount = new ScopeMountInformation(scope);
        mount.mount = _scopeMount;
        mount.mount.scopeGroup = this;

        if (mounts.Count == 0) {
            ControllingMount = _scopeMount;
        }

        mounts.Add(mount);
        return mount;
    }

    /// <summary>
    /// Moves the scope, not the mount, so that the point at fraction _t along the first bound range
    /// lands on the mount's first range start. Example: a bound range from x=0 to x=10, _t=0.3 and
    /// a mount start at x=5 give c=3, so the scope shifts +2 along x.
    /// </summary>
    public void SetFromT(ScopeMountInformation mount, float _t) {
        // A flipped scope has its z rotation forced to 180 before the positions are read, because
        // the range positions depend on that rotation.
        if (scope.isFlipped) {
            scope.transform.localRotation = Quaternion.Euler(scope.transform.localRotation.eulerAngles.x, scope.transform.localRotation.eulerAngles.y, 180);
        }
        var bStart = mount.boundRanges[0].start.position;
        var bEnd = mount.boundRanges[0].end.position;
        var mStart = mount.ranges[0].start.position;

        Vector3 c = bStart + _t * (bEnd - bStart);

        Vector3 diff = mStart - c;
        scope.transform.position += diff;
    }

    /// <summary>
    /// The controlling part flips in place by setting its z angle to 180 or 0. Every other part is
    /// turned 180 degrees about the world up axis through the controlling part's position, and its
    /// isFlipped flag is toggled. Rebinding then pairs ranges to whichever scope ranges now lie
    /// nearest, and MouseReleased snaps the result.
    /// </summary>
    public void Rotate(AccessoriesManagerMode _accessoriesManagerMode, GunModelPart controllingObject) {
        controllingObject.isFlipped = !controllingObject.isFlipped;
        if (controllingObject.isFlipped) {
            controllingObject.transform.localRotation = Quaternion.Euler(controllingObject.transform.localRotation.eulerAngles.x, controllingObject.transform.localRotation.eulerAngles.y, 180);
        } else {
            controllingObject.transform.localRotation = Quaternion.Euler(controllingObject.transform.localRotation.eulerAngles.x, controllingObject.transform.localRotation.eulerAngles.y, 0);
        }

        // When the scope itself is the controlling part, its flag was already toggled above and
        // must not be toggled twice.
        if (controllingObject != scope) {
            scope.transform.RotateAround(controllingObject.transform.position, Vector3.up, 180);
            scope.isFlipped = !scope.isFlipped;
        }

        foreach (ScopeMountInformation mountInfo in mounts) {
            if (controllingObject != mountInfo.mount) {
                mountInfo.mount.isFlipped = !mountInfo.mount.isFlipped;
                mountInfo.mount.transform.RotateAround(controllingObject.transform.position, Vector3.up, 180);
            }
        }

        RebindAllMounts();
        MouseReleased(_accessoriesManagerMode, controllingObject.transform);
    }

    /// <summary>
    /// Throws away every stored pairing and rebinds each mount range to the scope range chosen for
    /// its midpoint, so the names stay index-aligned with ranges.
    /// </summary>
    public void RebindAllMounts() {
        foreach (ScopeMountInformation mountInfo in mounts) {
            mountInfo.boundRangeNames.Clear();

            for (int i = 0; i < mountInfo.mount.attachRanges.Count; ++i) {
                mountInfo.boundRangeNames.Add(getBestAttachRange(mountInfo.ranges[i].start.position, mountInfo.ranges[i].end.position).name);
            }
        }
    }

    /// <summary>
    /// Loads in a scope group from xml, so it needs to use the saved values explicitly
    /// </summary>
    public void AddScopeMount(GunModelPart _scopeMount, string _mountRange, float _mountPercent) {
        ScopeMountInformation mount = new ScopeMountInformation(scope);
        mount.mount = _scopeMount;
        mount.mount.scopeGroup = this;

        // Binds only the named scope range and places the mount with the saved fraction. If no
        // scope range has that name, the mount is still added, but it has no bound range and is
        // not moved.
        foreach (AttachRange stopper in scope.attachRanges) {
            if (stopper.name == _mountRange) {
                mount.boundRangeNames.Add(stopper.name);
                mount.SetFromT(_mountPercent);
                break;
            }
        }

        mounts.Add(mount);
    }

    /// <summary>
    /// Sets the main mount part, and configure the rest of the scope group to mount here
    /// </summary>
    public void AddPrimaryMount(GunModelPart _mount, string _mountRange, float _mountPercent) {
        ScopeMountInformation mount = new ScopeMountInformation(scope);
        mount.mount = _mount;
        mount.mount.scopeGroup = this;

        // Here the scope is moved to the mount through ScopeGroup.SetFromT, unlike the
        // mount-moving SetFromT used when loading.
        foreach (AttachRange stopper in scope.attachRanges) {
            if (stopper.name == _mountRange) {
                mount.boundRangeNames.Add(stopper.name);
                SetFromT(mount, _mountPercent);
                break;
            }
        }

        mounts.Add(mount);

        // Every further mount range gets a bound name for the scope range nearest its midpoint. A
        // mount range is skipped only when its own name already appears in the bound names.
        foreach (AttachRange stopper in mount.mount.attachRanges) {
            if (mount.boundRangeNames.Contains(stopper.name)) {
                continue;
            }

            mount.boundRangeNames.Add(getBestAttachRange(stopper.start.position, stopper.end.position).name);
        }

        ControllingMount = _mount;
    }

    public void AddScopeMount(GunModelPart _scopeMount) {
        // The TubeSize metadata values must compare equal; otherwise the mount is rejected before
        // anything is linked or moved.
        if (scope.partInfo.GetMetadataValue("TubeSize") != _scopeMount.partInfo.GetMetadataValue("TubeSize")) {
            Debug.LogWarning("Scope TubeSize does not match Scope Mount TubeSize");
            return;
        }

        ScopeMountInformation mount = new ScopeMountInformation(scope);
        mount.mount = _scopeMount;
        mount.mount.scopeGroup = this;

        mounts.Add(mount);

        // Center the mount on the main attach range
        if (mount.ranges.Count > 1) {
            // With more than one range, the mount is first shifted so that its first range start
            // sits at the midpoint of the scope's first range.
            var mRangeStart = mount.ranges[0].start.position;
            var mRangeEnd = mount.ranges[0].end.position;

            var scopMountStart = mount.scope.attachRanges[0].start.position;
            var scopMountEnd = mount.scope.attachRanges[0].end.position;
            var scopeMountPos = scopMountStart + 0.5f * (scopMountEnd - scopMountStart);

            mount.mount.transform.position = scopeMountPos - mRangeStart + mount.mount.transform.position;
        }

        // Each mount range is bound to the best scope range for its midpoint. The mount is then
        // slid as in calculateNewPosition so that both ends of that range are clamped inside the
        // bound range. The scope needs at least one attach range, because the chosen range's name
        // is read without a null check.
        for (int i = 0; i < _scopeMount.attachRanges.Count; ++i) {
            var mRangeStart = mount.ranges[i].start.position;
            var mRangeEnd = mount.ranges[i].end.position;

            AttachRange bestAttachRange = getBestAttachRange(mRangeStart, mRangeEnd);
            mount.boundRangeNames.Add(bestAttachRange.name);

            float t;
            var sRangeStart = mount.boundRanges[i].start.position;
            var sRangeEnd = mount.boundRanges[i].end.position;

            //should take the middle of mount
            Vector3 diff;
            diff = mRangeStart - mRangeEnd;

            // Worked example: a bound range from x=0 to x=10, with the mount range start at 12 and
            // end at 14 (diff -2). The first t is 1.2, clamped to 1, so p=10 and p2=12. That gives
            // t 1.2, clamped to 1, so p2=10 and p=8. The mount moves by -4, leaving its range at
            // 8..14-4=10.
            t = calculateT(sRangeStart, sRangeEnd, mRangeStart);
            if (t < 0) t = 0;
            if (t > 1) t = 1;
            Vector3 p = sRangeStart + t * (sRangeEnd - sRangeStart);
            Vector3 p2 = p - diff;

            t = calculateT(sRangeStart, sRangeEnd, p2);
            if (t < 0) t = 0;
            if (t > 1) t = 1;
            p2 = sRangeStart + t * (sRangeEnd - sRangeStart);
            p = p2 + diff;

            // Each pass reads the positions again after the previous move, so a later range can
            // pull the mount off an earlier one.
            mount.mount.transform.position = p - mRangeStart + mount.mount.transform.position;
        }

        // The check covers every mount in the group, not only the new one. The retry runs in
        // reverse order, so range 0 is clamped last and takes priority.
        if (!AreAllMountsValid()) {
            for (int i = _scopeMount.attachRanges.Count - 1; i >= 0; --i) {
                var mRangeStart = mount.ranges[i].start.position;
                var mRangeEnd = mount.ranges[i].end.position;

                AttachRange bestAttachRange = getBestAttachRange(mRangeStart, mRangeEnd);
                mount.boundRangeNames[i] = bestAttachRange.name;

                float t;
                var sRangeStart = mount.boundRanges[i].start.position;
                var sRangeEnd = mount.boundRanges[i].end.position;

                //should take the end of mount (the part on the gun)
                Vector3 diff;
                diff = mRangeStart - mRangeEnd;

                t = calculateT(sRangeStart, sRangeEnd, mRangeStart);
                if (t < 0) t = 0;
                if (t > 1) t = 1;
                Vector3 p = sRangeStart + t * (sRangeEnd - sRangeStart);
                Vector3 p2 = p - diff;

                t = calculateT(sRangeStart, sRangeEnd, p2);
                if (t < 0) t = 0;
                if (t > 1) t = 1;
                p2 = sRangeStart + t * (sRangeEnd - sRangeStart);
                p = p2 + diff;

                mount.mount.transform.position = p - mRangeStart + mount.mount.transform.position;
            }
        }

        // Collisions between the scope and the new mount are switched off only when every mount
        // sits inside its ranges; in the other case the mount stays in the list and only an error
        // is logged.
        if (AreAllMountsValid()) {
            _scopeMount.RemoveCollision(scope.gameObject);
            scope.RemoveCollision(_scopeMount.gameObject);
        } else {
            Debug.LogError("Scope mount could not bind to object, not added to scope group");
        }
    }

    /// <summary>
    /// Moves only the mount, clamping each mount range onto its paired bound range. The range start
    /// is clamped first; the end position implied by that start is then clamped, and the start is
    /// derived back from it. This keeps both ends inside whenever the mount range is no longer than
    /// the bound range. Ranges are processed in index order, so the last one wins.
    /// </summary>
    private void calculateNewPosition(ScopeMountInformation mountInfo) {
        float t;
        for (int i = 0; i < mountInfo.ranges.Count; ++i) {
            var bStart = mountInfo.boundRanges[i].start.position;
            var bEnd = mountInfo.boundRanges[i].end.position;
            var start = mountInfo.ranges[i].start.position;
            var end = mountInfo.ranges[i].end.position;

            Vector3 diff = start - end;

            t = calculateT(bStart, bEnd, start);
            if (t < 0) t = 0;
            if (t > 1) t = 1;
            Vector3 p = bStart + t * (bEnd - bStart);
            Vector3 p2 = p - diff;

            t = calculateT(bStart, bEnd, p2);
            if (t < 0) t = 0;
            if (t > 1) t = 1;
            p2 = bStart + t * (bEnd - bStart);
            p = p2 + diff;

            mountInfo.mount.transform.position = p - start + mountInfo.mount.transform.position;
        }
    }

    /// <summary>
    /// Moves the scope so that the mount's range fits inside the bound range. Worked example: a
    /// bound range 0..10 with the mount range 12..14. t(start)=1.2 is clamped to 1, so p=10 and
    /// diff=2, and the shifted range is 2..12. t(end 14) is clamped to 1, so p=10 and diff=4. The
    /// scope moves +4, its range becomes 4..14, and the mount range 12..14 fits inside.
    /// </summary>
    private void calculateNewScopePosition(ScopeMountInformation controllingMount) {
        float t;
        for (int i = 0; i < controllingMount.ranges.Count; ++i) {
            var bStart = controllingMount.boundRanges[i].start.position;
            var bEnd = controllingMount.boundRanges[i].end.position;
            var start = controllingMount.ranges[i].start.position;
            var end = controllingMount.ranges[i].end.position;

            t = calculateT(bStart, bEnd, start);
            if (t < 0) t = 0;
            if (t > 1) t = 1;
            Vector3 p = bStart + t * (bEnd - bStart);

            Vector3 diff = start - p;
            Vector3 p2 = bStart + diff;
            Vector3 p3 = bEnd + diff;

            t = calculateT(p2, p3, end);
            if (t < 0) t = 0;
            if (t > 1) t = 1;
            p = bStart + t * (bEnd - bStart);
            diff = end - p;

            p2 = bStart + diff;
            p3 = bEnd + diff;

            scope.transform.position = p2 - bStart + scope.transform.position;
        }
    }

    // If valid, return true, else return false so it ca be put back
    public bool MouseReleased(AccessoriesManagerMode _accessoriesManagerMode, Transform controllingObject) {
        // Null arguments return false before anything changes.
        if (_accessoriesManagerMode == null || controllingObject == null) {
            return false;
        }

        GunModelPart controllingPart = controllingObject.GetComponent<GunModelPart>();

        // Colliding optic or light mounts that belong to no group are taken off the gun and bound
        // into this group before snapping.
        List<GunModelPart> scopes = new List<GunModelPart>();
        foreach (GameObject obj in scope.collidingObjects) {
            if (obj == null) {
                continue;
            }

            // Each non-null colliding object must carry a GunModelPart, since part is read without
            // a check.
            GunModelPart part = obj.GetComponent<GunModelPart>();
            ScopeGroup scopeGroup = part.scopeGroup;

            if (scopeGroup != null) {
                continue;
            }
            if (part.partInfo.category == Category.GetCategory("MountOptic") || part.partInfo.category == Category.GetCategory("MountLight")) {
                scopes.Add(part);
            }
        }

        foreach (GunModelPart s in scopes) {
            GunModel.currentGun.RemovePart(s);
            AddScopeMount(s);
        }

        // When the scope was dragged, a mount has to be promoted to controlling part, because the
        // gun attaches the group through a mount.
        if (controllingPart == scope) {
            bool addedMount = false;
            foreach (ScopeMountInformation mount in mounts) {
                calculateNewPosition(mount);

                Transform t = null;
                GunModelPart p = null;
                List<Transform> excludedTransforms = new List<Transform>();
                string mountPoint = mount.mount.partInfo.mountPointName;

                // The search is limited to points matching the mount's mountPointName; a null
                // transform means no candidate exists.
                float bestDist = _accessoriesManagerMode.FindBestMountPoint(mount.mount, out t, out p, null, mountPoint);
                if (t == null) {
                    continue;
                }

                // Up to three candidates are tested. Each rejected point is added to
                // excludedTransforms, so the next search returns a different one. A candidate is
                // accepted only when the returned value is below 1 and the mount's ranges would
                // still fit the scope there.
                for (int i = 0; i < 3; ++i) {
                    if (bestDist < 1f && isNewMountPositionValid(mount, t.transform.position)) {
                        // Found
                        mount.mount.transform.position = t.transform.position;
                        mount.mount.IncompatiblePart(false);
                        if (!addedMount) {
                            addedMount = true;
                            // The first accepted mount becomes the controlling part and ends the
                            // search, so the other mounts are handled in the shared pass below.
                            controllingPart = mount.mount;
                        }
                        break;
                    } else {
                        if (t == null) {
                            break;
                        }
                        excludedTransforms.Add(t.transform);
                        bestDist = _accessoriesManagerMode.FindBestMountPoint(mount.mount, out t, out p, excludedTransforms, mountPoint);
                    }
                }
                if (addedMount) {
                    break;
                }
            }
            // If no mount found a point, the group is unregistered, the price is recalculated and
            // the whole group goes to the float area; false tells the caller to put the group
            // back.
            if (!addedMount) {
                GunModel.currentGun.RemoveScopeGroup(this);
                GunModel.currentGun.CalculateTotalMSRP();

                transform.parent = SceneUtils.GetAccessoriesFloatAreaTransform();
                foreach (ScopeMountInformation childMount in mounts) {
                    childMount.mount.transform.parent = SceneUtils.GetAccessoriesFloatAreaTransform();
                }

                _accessoriesManagerMode.SetActiveMountPoints(true);
                _accessoriesManagerMode.SetFloatAreaMountPoints();
                return false;
            }
        }

        ScopeMountInformation controllingMount = null;
        foreach (ScopeMountInformation mountInfo in mounts) {
            if (mountInfo.mount == controllingPart) {
                controllingMount = mountInfo;
                break;
            }
        }

        if (controllingMount != null) {
            ControllingMount = controllingMount.mount;

            Transform t = null;
            GunModelPart p = null;
            string mountPoint = controllingMount.mount.partInfo.mountPointName;

            float bestDist = _accessoriesManagerMode.FindBestMountPoint(controllingMount.mount, out t, out p, null, mountPoint);
            // The same value-below-1 test applies here, but without the range-fit check.
            if (bestDist < 1f) {
                controllingMount.mount.transform.position = t.transform.position;

                // The controlling mount is re-registered under the parent part's uniqueIndex and
                // the mount transform's name, and the group with it. The group is removed first,
                // so this is not a duplicate registration.
                GunModel.currentGun.RemoveScopeGroup(this);
                GunModel.currentGun.RemovePartRecursive(controllingMount.mount);
                GunModel.currentGun.AddPartRecursive(controllingMount.mount, p.uniqueIndex, t.name);
                GunModel.currentGun.AddScopeGroup(this, p.uniqueIndex, t.name, false);
                GunModel.currentGun.CalculateTotalMSRP();

                _accessoriesManagerMode.SetActiveMountPoints(true);
                _accessoriesManagerMode.SetFloatAreaMountPoints();

                // The scope is then moved onto the snapped controlling mount.
                calculateNewScopePosition(controllingMount);
            } else {
                GunModel.currentGun.RemoveScopeGroup(this);
                GunModel.currentGun.CalculateTotalMSRP();

                transform.parent = SceneUtils.GetAccessoriesFloatAreaTransform();
                foreach (ScopeMountInformation childMount in mounts) {
                    childMount.mount.transform.parent = SceneUtils.GetAccessoriesFloatAreaTransform();
                }

                _accessoriesManagerMode.SetActiveMountPoints(true);
                _accessoriesManagerMode.SetFloatAreaMountPoints();
                return false;
            }
        } else {
            Debug.LogError("Updating scope group could not find the controlling mount");
        }

        // Every other mount follows the scope and then tries up to three mount points, checking
        // only the range fit.
        foreach (ScopeMountInformation mountInfo in mounts) {
            if (mountInfo == controllingMount) {
                continue;
            }

            calculateNewPosition(mountInfo);

            Transform t = null;
            GunModelPart p = null;
            List<Transform> excludedTransforms = new List<Transform>();

            string mountPoint = mountInfo.mount.partInfo.mountPointName;

            _accessoriesManagerMode.FindBestMountPoint(mountInfo.mount, out t, out p, null, mountPoint);
            bool added = false;
            for (int i = 0; i < 3 && t != null; ++i) {
                if (isNewMountPositionValid(mountInfo, t.transform.position)) {
                    mountInfo.mount.transform.position = t.transform.position;
                    added = true;
                    mountInfo.mount.IncompatiblePart(false);
                    GunModel.currentGun.RemovePartRecursive(mountInfo.mount);
                    GunModel.currentGun.AddPartRecursive(mountInfo.mount, p.uniqueIndex, t.name);
                    break;
                } else {
                    excludedTransforms.Add(t.transform);
                    _accessoriesManagerMode.FindBestMountPoint(mountInfo.mount, out t, out p, excludedTransforms, mountPoint);
                }
            }

            // A mount with no fitting point stays in the group but is flagged through
            // IncompatiblePart(true).
            if (!added) {
                // Show red
                mountInfo.mount.IncompatiblePart(true);
            }
        }
        // True is returned even when no controlling mount was found.
        return true;
    }

    /// <summary>
    /// Tests a position without moving the mount. Each range end is translated by the offset from
    /// the current transform to _newPosition, and its t on the paired bound range must lie strictly
    /// between -0.001 and 1.001.
    /// </summary>
    public bool isNewMountPositionValid(ScopeMountInformation _mountInfo, Vector3 _newPosition) {
        float t = 0;
        for (int i = 0; i < _mountInfo.ranges.Count; ++i) {
            var bStart = _mountInfo.boundRanges[i].start.position;
            var bEnd = _mountInfo.boundRanges[i].end.position;
            var start = _newPosition + (_mountInfo.ranges[i].start.position - _mountInfo.mount.transform.position);
            var end = _newPosition + (_mountInfo.ranges[i].end.position - _mountInfo.mount.transform.position);

            t = calculateT(bStart, bEnd, start);
            if (t <= -0.001f) {
                return false;
            }
            if (t >= 1.001f) {
                return false;
            }

            t = calculateT(bStart, bEnd, end);
            if (t <= -0.001f) {
                return false;
            }
            if (t >= 1.001f) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Called while dragging. A dragged scope pulls every mount along its ranges. A dragged mount
    /// moves the scope first, and the remaining mounts then follow the scope.
    /// </summary>
    public void UpdateMove(Transform controllingObject) {
        if (controllingObject == scope.transform) {
            foreach (ScopeMountInformation info in mounts) {
                calculateNewPosition(info);
            }
        } else {
            ScopeMountInformation controllingMount = null;
            foreach (ScopeMountInformation info in mounts) {
                if (info.mount.transform == controllingObject) {
                    controllingMount = info;
                    break;
                }
            }
            if (controllingMount != null) {
                calculateNewScopePosition(controllingMount);
            } else {
                Debug.LogError("Updating scope group could not find the controlling mount");
            }

            foreach (ScopeMountInformation info in mounts) {
                if (info == controllingMount) {
                    continue;
                }
                calculateNewPosition(info);
            }
        }
    }

    /// <summary>
    /// Uses the same tolerance as isNewMountPositionValid but at current positions, for all mounts.
    /// An empty group counts as valid.
    /// </summary>
    private bool AreAllMountsValid() {
        float t = 0;

        foreach (ScopeMountInformation mountInfo in mounts) {
            for (int i = 0; i < mountInfo.ranges.Count; ++i) {
                var bStart = mountInfo.boundRanges[i].start.position;
                var bEnd = mountInfo.boundRanges[i].end.position;
                var start = mountInfo.ranges[i].start.position;
                var end = mountInfo.ranges[i].end.position;

                t = calculateT(bStart, bEnd, start);
                if (t <= -0.001f) {
                    return false;
                }
                if (t >= 1.001f) {
                    return false;
                }

                t = calculateT(bStart, bEnd, end);
                if (t <= -0.001f) {
                    return false;
                }
                if (t >= 1.001f) {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Returns null on any null argument or when no mount loads. The group is built under _gunModel
    /// with the scope as a child.
    /// </summary>
    public static ScopeGroup CreateFromBundleParts(GunModel _gunModel, GunModelPart _modelPart, BundleInformation _bundle, List<BundlePart> _scopeGroupBundleParts) {
        if (_gunModel == null || _modelPart == null || _bundle == null || _scopeGroupBundleParts == null) {
            return null;
        }

        Debug.Log("[ScopeGroup] Creating scope group for: " + _modelPart.name);

        GameObject newGroupObject = new GameObject("ScopeGroup_" + _modelPart.name);
        if (newGroupObject == null) {
            return null;
        }

        ScopeGroup newGroup = newGroupObject.AddComponent<ScopeGroup>();
        if (newGroup == null) {
            return null;
        }

        SceneUtils.ParentAndResetTransform(newGroup.transform, _gunModel.transform);
        newGroup.scope = _modelPart;
        newGroup.scope.scopeGroup = newGroup;
        SceneUtils.ParentAndResetTransform(_modelPart.transform, newGroup.transform);

        // Move mounts to their correct final positions
        List<GunModelPart> scopeGroupGunParts = new List<GunModelPart>();
        bool foundMount = true;
        // Each pass takes the first usable bundle part whose parentPartIndex equals the scope's
        // uniqueIndex. Passes repeat until one finds nothing, so mounts are added in list order.
        while (foundMount) {
            foundMount = false;
            BundlePart mountPart = null;

            foreach (BundlePart currentPart in _scopeGroupBundleParts) {
                if (currentPart == null || currentPart.mountPoint == null || currentPart.mountPercent == null) {
                    continue;
                }

                if (currentPart.parentPartIndex < 0 || currentPart.parentPartIndex != _modelPart.uniqueIndex) {
                    continue;
                }

                mountPart = currentPart;
                // The match is removed from the caller's list, which it changes, and the foreach
                // stops right away, so the list is never changed during enumeration.
                _scopeGroupBundleParts.Remove(mountPart);
                break;
            }

            if (mountPart != null) {
                foundMount = true;
                GunModelPart scopeMountGunPart = GunModelPart.LoadFromBundlePart(_bundle, mountPart);
                SceneUtils.ParentAndResetTransform(scopeMountGunPart.transform, newGroup.transform);
                scopeGroupGunParts.Add(scopeMountGunPart);

                string targetMountRange = mountPart.mountPoint;
                float targetMountPercent = 0;
                // On a failed parse, float.TryParse leaves 0, so the mount goes to the start of
                // its range. Parsing follows the current culture's number format.
                if (!float.TryParse(mountPart.mountPercent, out targetMountPercent)) {
                    Debug.LogWarning("[ScopeGroup] Failed to parse mountPercent: " + mountPart.mountPercent + " for Scope Group " + newGroup.scope.name);
                }

                newGroup.AddScopeMount(scopeMountGunPart, targetMountRange, targetMountPercent);
            }
        }

        // Without a mount the group cannot attach, so every part created here is destroyed.
        if (newGroup.mounts.Count <= 0 || newGroup.mounts[0].mount == null) {
            newGroup.scope.Destroy();
            foreach (GunModelPart gmp in scopeGroupGunParts) {
                gmp.Destroy();
            }
            Destroy(newGroup.gameObject);
            return null;
        }

        // All parts shift by the same offset, so the first mount's origin lands on the group
        // origin and the relative layout is kept.
        Vector3 offset = newGroup.transform.position - newGroup.mounts[0].mount.transform.position;
        foreach (ScopeMountInformation smi in newGroup.mounts) {
            smi.mount.transform.position += offset;
        }
        newGroup.scope.transform.position += offset;

        return newGroup;
    }

    private AttachRange getBestAttachRange(Vector3 _rangeStart, Vector3 _rangeEnd) {
        // The range midpoint stands in for the whole range.
        Vector3 center = _rangeStart + (_rangeEnd - _rangeStart) * 0.5f;
        return getBestAttachRange(center);
    }

    /// <summary>
    /// Picks the scope range with the smallest absolute t for the point, which favours ranges whose
    /// start lies near its projection: t=-0.2 beats t=0.5. Ties keep the earlier range, and null
    /// comes back when the scope has no ranges.
    /// </summary>
    private AttachRange getBestAttachRange(Vector3 _pos) {
        if (scope == null || scope.attachRanges == null || scope.attachRanges.Count == 0) {
            return null;
        }

        float bestAbsT = 99999.9f;
        AttachRange bestRange = null;

        foreach (AttachRange stopper in scope.attachRanges) {
            var sRangeStart = stopper.start.position;
            var sRangeEnd = stopper.end.position;

            float newVal = Mathf.Abs(calculateT(sRangeStart, sRangeEnd, _pos));
            if (newVal < bestAbsT) {
                bestAbsT = newVal;
                bestRange = stopper;
            }
        }

        return bestRange;
    }

    /// <summary>
    /// Returns the fraction of the way from _p1 to _p2 of the point's projection onto that line. It
    /// is unclamped, so values below 0 or above 1 lie outside the segment. Example: _p1=(0,0,0),
    /// _p2=(2,0,0) and _proj=(1,5,0) give 2/4=0.5. A zero-length line gives 0.
    /// </summary>
    public static float calculateT(Vector3 _p1, Vector3 _p2, Vector3 _proj) {
        Vector3 diff = _p2 - _p1;
        float lengthSq = diff.sqrMagnitude;
        if (lengthSq == 0) {
            return 0; // both start and end of line had the same point
        }
        return Vector3.Dot(_proj - _p1, diff) / lengthSq;
    }
}

/// <summary>
/// Pairs one mount part with the group's scope. Index i of the mount's ranges is matched with index
/// i of boundRangeNames.
/// </summary>
[System.Serializable]
public class ScopeMountInformation {
    public GunModelPart scope;
    public GunModelPart mount;
    public List<string> boundRangeNames = new List<string>();

    public ScopeMountInformation(GunModelPart _scope) {
        scope = _scope;
    }

    /// <summary>
    /// This is the mount's own attach range list itself, so changes to mount.attachRanges show
    /// through it.
    /// </summary>
    public List<AttachRange> ranges {
        get {
            return mount.attachRanges;
        }
    }

    /// <summary>
    /// Rebuilt on every access, in boundRangeNames order. A name that matches no scope range is
    /// dropped, which shifts later indices, and a name matching several ranges adds each of them.
    /// </summary>
    public List<AttachRange> boundRanges {
        get {
            List<AttachRange> returnValue = new List<AttachRange>();
            foreach (string stopperName in boundRangeNames) {
                foreach (AttachRange currentStopper in scope.attachRanges) {
                    if (currentStopper.name == stopperName) {
                        returnValue.Add(currentStopper);
                    }
                }
            }
            return returnValue;
        }
    }

    /// <summary>
    /// This is the t of the mount's first range start on the first bound range, or 0 when either
    /// list is empty.
    /// </summary>
    public float GetT() {
        if (boundRanges.Count == 0 || ranges.Count == 0) {
            return 0;
        }
        var bStart = boundRanges[0].start.position;
        var bEnd = boundRanges[0].end.position;
        var mStart = ranges[0].start.position;
        return ScopeGroup.calculateT(bStart, bEnd, mStart);
    }

    /// <summary>
    /// Moves only the mount, putting its first range start at fraction _t of the first bound range:
    /// a range 0..8 with _t=0.25 puts the start at 2. Both lists must be non-empty.
    /// </summary>
    public void SetFromT(float _t) {
        var bStart = boundRanges[0].start.position;
        var bEnd = boundRanges[0].end.position;
        var mStart = ranges[0].start.position;

        Vector3 c = bStart + _t * (bEnd - bStart);

        mount.transform.position = c - mStart + mount.transform.position;
    }
}
