/*
 * Static helpers that find and cache fixed scene transforms by path under the Gunstruction object,
 * plus transform reset and layer helpers. A cached transform is looked up again only while it
 * compares equal to null. Unity's comparison also reports destroyed objects as null, so a
 * transform destroyed with its scene is found again in the next one.
 */
using UnityEngine;

public static class SceneUtils
{
	public static Transform gunModelNodeTransform = null;
	public static Transform accessoriesFloatAreaTransform;
	public static Transform partInfoNodeTransform;

	public static Transform GetGunModelNodeTransform()
	{
		if( gunModelNodeTransform == null )
		{
			gunModelNodeTransform = GetTransform( "Gunstruction" );
		}
		return gunModelNodeTransform;
	}

	public static Transform GetAccessoriesFloatAreaTransform()
	{
		if( accessoriesFloatAreaTransform == null )
		{
			accessoriesFloatAreaTransform = GetTransform( "Gunstruction/AccessoriesFloatArea" );
		}
		return accessoriesFloatAreaTransform;
	}

	/// <summary>
	/// Falls back from the category's group to a Default group, then to the float area itself.
	/// AccessoriesGroups must exist under the float area for the lookups to run.
	/// </summary>
	public static Transform GetAccesorySpawnPoint( string _categoryName )
	{
		Transform accessoriesFloatAreaTransform = GetAccessoriesFloatAreaTransform();
		Transform accessoriesGroups = accessoriesFloatAreaTransform.FindChild("AccessoriesGroups");
		Transform returnValue = accessoriesGroups.FindChild( _categoryName );
		if( returnValue != null )
			return returnValue;
		returnValue = accessoriesGroups.FindChild("Default");
		if( returnValue != null )
			return returnValue;
		return accessoriesFloatAreaTransform;
	}

	public static Transform GetPartInfoNodeTransform()
	{
		if( partInfoNodeTransform == null )
		{
			partInfoNodeTransform = GetTransform( "Gunstruction/PartInfoNode" );
		}
		return partInfoNodeTransform;
	}
	
	private static Transform GetTransform( string _name )
	{
		// GameObject.Find takes a slash path from the hierarchy root and finds only active
		// objects; a miss gives null to the caller.
		GameObject go = GameObject.Find( _name );

		if( go == null )
			return null;
		
		return go.transform;
	}

	/// <summary>
	/// Extension method that reparents, then sets unit scale and zero local rotation and position,
	/// so the child sits exactly at the parent's origin. Setting parent keeps the world pose, so
	/// the reset must come after it.
	/// </summary>
	public static void ParentAndResetTransform( this Transform _transform, Transform _parentTransform )
	{
		_transform.parent = _parentTransform;
		ResetTransform( _transform );
	}

	public static void ResetTransform( Transform _transform )
	{
		_transform.localScale = Vector3.one;
		_transform.localRotation = Quaternion.identity;
		_transform.localPosition = Vector3.zero;
	}

	public static void SetLayerRecursively( Transform _transform, int _layer)
	{
		if( _transform == null )
			return;

		_transform.gameObject.layer = _layer;
		
		// Iterating a Transform visits its direct children, so the recursion covers the whole
		// subtree, inactive objects included.
		foreach( Transform child in _transform )
		{
			SetLayerRecursively(child, _layer);
		}
	}
}
