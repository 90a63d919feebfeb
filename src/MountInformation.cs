using System;
using UnityEngine;

[Serializable]
public class MountInformation
{
	public Transform mountPoint;
	public float rotation;
	public GunModelPart modelPart;
	public string railMountPointType = string.Empty;

	/// <summary>
	/// If the mount point is null, the constructor stops early, leaving modelPart null, rotation 0
	/// and the rail type empty.
	/// </summary>
	public MountInformation(Transform _mountPoint, GunModelPart _modelPart, string _railType = "")
	{
		mountPoint = _mountPoint;
		if (mountPoint == null)
			return;
		modelPart = _modelPart;
		railMountPointType = _railType;
		rotation = round(mountPoint.localRotation.eulerAngles.y) % 360f;
	}

	private float round(float _in)
	{
		// Snaps to the nearest multiple of 5 degrees, e.g. 92.4 becomes 90 and 357.6 becomes 360.
		return (Mathf.Round(_in / 5f) * 5f);
	}

	// Update the rotation (check quadrant) relative to part.
	public void UpdateRotation(Quaternion _inverse)
	{
		// find the part relative to mount point. (which is subtracted by the part's inverse.)
		// this gets the mount point's y rotation so that we can matcht he closest angle we want to rotate it to.
		Quaternion rot = _inverse * mountPoint.rotation;
		rotation = round(rot.eulerAngles.y);

		// clamp our rotation value (just incase)
		if (rotation >= 360f)
			rotation -= 360f;
		// Rounding can give 360 (e.g. 358 rounds to 360), so this wraps it back to 0 and keeps
		// rotation in [0, 360).
		if (rotation < 0f)
			rotation += 360f;
	}

	public bool AlwaysOn()
	{
		// Needs modelPart and its part info to be set, so a mount built with a null transform
		// cannot use this.
		switch (modelPart.partInfo.category.name)
		{
			case "MuzzleDevice":
				return true;
			default:
				return false;
		}
	}
}
