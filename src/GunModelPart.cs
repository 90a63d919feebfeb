using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;

// Holds the (Unity 4.0) object that describes a gun part
public class GunModelPart : MonoBehaviour
{
	private const int maximumExplodeFrames = 45;
	
	private const string MATERIAL_PATH = "Materials/";
	private const string SCRATCH_MATERIAL = "Holograph_SCRATCH_LowRes";
	private const string GHOST_MATERIAL = "Holograph_LowRes";
	private const string INCOMPATIBLE_MATERIAL = "Holograph_FUBAR_LowRes";
	private const string ANIMATION_INDICATOR_MATERIAL = "Holograph_Animated_LowRes";
	
	private const float COLOR_FAIL_TIME = 1f;
	
	private string MountedToPointName = "";
	
	// these are shared between all gun model parts
	private static Material scratchMaterial = null;
	private static Material ghostMaterial;
	private static Material incompatibleMaterial;
	private static Material animationIndicatorMaterial;
	
	//
	// Handy info
	//
	public int uniqueIndex = -1;
	public PartInformation partInfo;
	public GunModel gunModel;

	// who are the parents and children?
	public GunModelPart parentPart;
	public List<GunModelPart> childrenGunModelParts = new List<GunModelPart>();
	public bool ignoreCollisions = false;
	
	// objects we are currently colliding with
	public List<GameObject> collidingObjects = new List<GameObject>();
	
	// should it be shown?
	public bool shown = true;
	public bool isScratchPart = false;
	public bool isIncompatible = false;
	public bool isGhosted = false;
	public bool isColliding = false;
	public bool modelLoaded = false;
	public bool loadFailed = false;
	
	// current color
	public ColorSwatch colorSwatch = null;
	public CamoSwatch camoSwatch = null;
	public float camoScale = 0;
	
	// cache of things we also need
	private Transform savedParentTransform = null;
	public List<RendererInformation> renderers = new List<RendererInformation>();
	public List<Transform> mountPoints = new List<Transform>();
	public List<Transform> accessoryMountPoints = new List<Transform>();
	
	// related to owning bundle
	[NonSerialized]
	public BundleInformation partOfBundle;
	
	// what price did we pay for this bundle part
	public float userPrice = 0f;
	
	// moving in editBundle
	public bool moveToTransform = false;
	private Vector3 movePositionVelocity = new Vector3();
	private Vector3 moveRotationVelocity = new Vector3();
	public int movingFramesLeft = 0;
	
	// animation that should be played (and it's color coded animation clips)
	public string currentAnimation = null;
	public List<string> animationClips = null;
	
	// colliders
	public List<MeshCollider> meshColliders = null;
	
	public List<RailInformation> rails = null;
	public List<AttachRange> attachRanges = null;
	
	// user defined shaders and materials
	public static Shader camoShader;
	public static Shader camoRimShader;
	public static Shader diffuseShader;
	public static Shader diffuseRimShader;
	
	//
	// Callbacks
	//
	public delegate void LoadFinishedCallback(GunModelPart part);
	public LoadFinishedCallback loadFinishedCb;
	
	// Scope Mount Groups
	public ScopeGroup scopeGroup;
	
	// colorFailTimer
	private float colorFailTime = 0f;
	
	//
	// To Suppress Warnings
	//
	private bool beingDestroyed = false;
	public bool BeingDestroyed { get { return beingDestroyed; } }
	
	/// <summary>
	/// Read by callers only, nothing in this class branches on it.
	/// </summary>
	public bool LockedToParent = false;
	/// <summary>
	/// When set, the part gets a local Z rotation of 180 degrees after it is mounted in
	/// SetParentPart and again when its model finishes loading.
	/// </summary>
	public bool isFlipped = false;
	
	// load materials from the local disk
	static void LoadMaterials()
	{
		// The shared materials are loaded once for all parts. Ones that fail are retried on the
		// next Awake.
		if (scratchMaterial == null)
		{
			scratchMaterial = (Material)Resources.Load(MATERIAL_PATH + SCRATCH_MATERIAL, typeof(Material));
			if (scratchMaterial == null)
				Debug.LogError("[GunModelPart] Unable to load scratchMaterial: "+SCRATCH_MATERIAL);
		}
		
		if (ghostMaterial == null)
		{
			ghostMaterial = (Material)Resources.Load(MATERIAL_PATH + GHOST_MATERIAL, typeof(Material));
			if (ghostMaterial == null)
				Debug.LogError("[GunModelPart] Unable to load ghostMaterials: "+GHOST_MATERIAL);
		}
		
		if (incompatibleMaterial == null)
		{
			incompatibleMaterial = (Material)Resources.Load(MATERIAL_PATH + INCOMPATIBLE_MATERIAL, typeof(Material));
			if (incompatibleMaterial == null)
				Debug.LogError("[GunModelPart] Unable to load incompatibleMaterials: "+INCOMPATIBLE_MATERIAL);
		}
		
		if (animationIndicatorMaterial == null)
		{
			animationIndicatorMaterial = (Material)Resources.Load(MATERIAL_PATH + ANIMATION_INDICATOR_MATERIAL, typeof(Material));
			if (animationIndicatorMaterial == null)
				Debug.LogError("[GunModelPart] Unable to load animationIndicatorMaterials: "+ANIMATION_INDICATOR_MATERIAL);
		}
	}
	
	/// <summary>
	/// factory method for making gun model parts
	/// </summary>
	/// <param name="_name">name of game object (unique name)</param>
	/// <param name="_gunModel">parent gun model (in some cases may not be null)</param>
	/// <returns>new GunModelPart, without a prefab, color or an attchment point</returns>
	public static GunModelPart CreateInstance(string _name, GunModel _gunModel = null)
	{
		// create a game object in the scene
		GameObject go = new GameObject(_name);
		// new GameObject never returns null, so this check never fires.
		if (go == null)
		{
			Debug.LogWarning("[GunModelPart] Could not create GameObject for " + _name);
			return null;
		}
		
		GunModelPart gunModPart = go.AddComponent<GunModelPart>();
		if (gunModPart == null)
		{
			Debug.LogWarning("[GunModelPart] Could not create GunModelPart for " + _name);
			return null;
		}
		
		gunModPart.gunModel = _gunModel;
		if (_gunModel != null)
		{
			SceneUtils.ParentAndResetTransform(go.transform, _gunModel.transform);
		}
		
		return gunModPart;
	}
	
	/// <summary>
	/// awake will be called when the gun model part is created
	/// </summary>
	public void Awake()
	{
		// load the materials (will only load one time)
		LoadMaterials();
		
		// hook up shaders
		if (camoShader == null) camoShader = Shader.Find("SWAP_Camo");
		if (camoRimShader == null) camoRimShader = Shader.Find("SWAP_CamoRim");
		if (diffuseShader == null) diffuseShader = Shader.Find("SWAP_Diffuse");
		if (diffuseRimShader == null) diffuseRimShader = Shader.Find("SWAP_DiffuseRim");
	}
	
	/// <summary>
	/// Forcing a destroy, without checking who owns us
	/// </summary>
	public void Destroy()
	{
		beingDestroyed = true;
		partOfBundle = null;
		
		if (gameObject != null)
			Destroy(gameObject);
	}
	
	/// <summary>
	/// Callback when the part gets destroyed
	/// </summary>
	public void OnDestroy()
	{
		Debug.Log("[GunModelPart] OnDestroy() - " + name);
		// for each colliding object remove ourselves as a collision in them
		foreach (GameObject go in collidingObjects)
		{
			GunModelPart p = go.GetComponent<GunModelPart>();
			p.RemoveCollision(gameObject);
		}
		
		// inform our parent gun model if we are still a child
		if (gunModel != null)
			gunModel.RemovePart(this);
		
		// clear our information
		partInfo = null;
		savedParentTransform = null;
		// remove ourselves from our parent part information
		if (parentPart != null)
			parentPart.RemoveChild(this);
		parentPart = null;
		
		// and children
		if (scopeGroup != null)
			scopeGroup.RemoveMount(this);
		// Children are only detached from this parent, they are not destroyed. The list is then
		// set to null, so later AddChild calls on this part would throw.
		if (childrenGunModelParts != null && childrenGunModelParts.Count > 0)
		{
			foreach (GunModelPart child in childrenGunModelParts)
			{
				child.RemoveParentPart(this);
			}
		}
		childrenGunModelParts = null;
	}
	
	// make up a readable unique name for the part
	public void GenerateName()
	{
		// Zero-pads both numbers to three digits. For example, index 7 and id 42 give "007_042_"
		// followed by the display name.
		name = uniqueIndex.ToString("D3") + "_" + partInfo.id.ToString("D3") + "_" + partInfo.displayName;
	}
	
	/// <summary>
	/// Fill out a new game objects data from the data of another
	/// Used for cloning
	/// </summary>
	/// <param name="_originalGunModelPart"></param>
	public void FinishCopying(GunModelPart _originalGunModelPart)
	{
		// Looks the part up again by id so the copy points at the shared PartInformation entry,
		// not a duplicated one. The clone must already hold a non-null partInfo here.
		partInfo = PartInformation.GetPartInformation(partInfo.id);
		
		// set mounting point
		MountedToPointName = _originalGunModelPart.MountedToPointName;
		
		// copy animation and color
		partOfBundle = null;
		if (_originalGunModelPart != null)
		{
			if (_originalGunModelPart.partOfBundle != null && _originalGunModelPart.partOfBundle.bundleParts.Count > 0)
			{
				SetBundle(_originalGunModelPart.partOfBundle);
			}
			
			if (GetComponent("Animation") != null && GetComponent<Animation>().clip != null)
			{
				// The prefab's default clip is sampled first so the animation is bound correctly,
				// then the original part's pose is applied over it.
				ApplyAnimation(GetComponent<Animation>().clip.name);	// this line is needed to make sure that the animation is bound correctly
				ApplyAnimation(_originalGunModelPart.currentAnimation);
			}
			
			// Camo is copied only when this part's own camo swatch has id -1. camoSwatch must be
			// non-null at this point or this line throws.
			if (_originalGunModelPart.partInfo.camoSwatch != null && _originalGunModelPart.partInfo.camoSwatch.texture != null && camoSwatch.id == -1)
			{
				camoSwatch = _originalGunModelPart.partInfo.camoSwatch;
				camoScale = _originalGunModelPart.camoScale;
				// Clamps the copied scale up to the swatch minimum. For example, scale 0 with a
				// minimum of 0.5 becomes 0.5.
				if(camoScale < camoSwatch.minimum)
					camoScale = camoSwatch.minimum;
				SetCamo(camoSwatch, camoScale, false, false);
			}
			
			if(_originalGunModelPart.colorSwatch != null && !String.IsNullOrEmpty(_originalGunModelPart.colorSwatch.name))
			{
				colorSwatch = _originalGunModelPart.colorSwatch;
				// this will propagate color to all of the renderers
				SetColor(colorSwatch, false, false);
			}
			
			// Runs after colour and camo so that any scratch, ghost, incompatible or colliding
			// material ends up on top of the new colours.
			ApplyMaterials();
		}
	}
	
	// apply shared materials that are based on our state
	private void ApplyMaterials()
	{
		// The scratch material is applied first, because the ghost, incompatible and colliding
		// calls below return early for scratch parts and leave it in place.
		if (isScratchPart)
		{
			ChangeMaterial(scratchMaterial);
		}
		
		GhostPart(isGhosted);
		IncompatiblePart(isIncompatible);
		CollidingPart(isColliding);
	}
	
	// make gun model part get into a particular animation loop state
	private void ApplyAnimation(string _animationName)
	{
		// only one animation clip can be active at a time- turn off the rest
		if (GetComponent("Animation") == null || _animationName == null || GetComponent<Animation>()[_animationName] == null)
			return;

		Debug.Log("[GunModelPart] Applying animation " + _animationName + " on " + name);

		// Enabling the state at full weight with normalizedTime 1 and calling Sample() poses the
		// model at the clip's last frame. Disabling it afterwards keeps the pose without leaving
		// the clip playing.
		AnimationState animationState = GetComponent<Animation>()[_animationName];
		animationState.enabled = true;
		animationState.weight = 1;
		animationState.normalizedTime = 1;
		GetComponent<Animation>().Sample();
		animationState.enabled = false;
		
		currentAnimation = _animationName;
	}
	
	// assign the animation from the prefab gameobject
	public void CopyAnimations(GameObject _gameObjectToCopy, List<string> _animationClips = null)
	{	
		if(_gameObjectToCopy.GetComponent<Animation>() == null) return;
		else if(GetComponent<Animation>() == null)
			gameObject.AddComponent<Animation>();

		// let's create a private copy
		GetComponent<Animation>().clip = _gameObjectToCopy.GetComponent<Animation>().clip;
		animationClips = new List<string>();
		
		if(_animationClips != null)
		{
			foreach(string animationClipName in _animationClips)
			{
				animationClips.Add(animationClipName);
			}
		}
		
		foreach(AnimationState animationState in _gameObjectToCopy.GetComponent<Animation>())
		{
			string animationName = animationState.name;
			
			GetComponent<Animation>().AddClip(_gameObjectToCopy.GetComponent<Animation>()[animationName].clip, animationName);

			if(_animationClips == null)
				animationClips.Add(animationName);
		}
		
		if(currentAnimation == null && GetComponent<Animation>().clip != null)			
			currentAnimation = GetComponent<Animation>().clip.name;
		
		Debug.Log("[GunModelPart] CopyAnimations() - Applying animation " + currentAnimation + " on " + name);
		ApplyAnimation (currentAnimation);
	}
	
	// grabbing mesh colliders for this component
	public void GetMeshColliders()
	{
		meshColliders = new List<MeshCollider>();
		
		foreach(RendererInformation renderer in renderers)
		{
			MeshFilter filter = renderer.gameObject.GetComponent<MeshFilter>();
			if(filter == null || filter.mesh == null)
				continue;
			
			MeshCollider collider = renderer.gameObject.GetComponent<MeshCollider>();

			// this one may need to be created
			if(collider == null)
			{
				Debug.Log("[GunModelPart] GetMeshColliders() - " + name + " unable to get mesh collider, generating new one.");
				collider = renderer.gameObject.AddComponent<MeshCollider>();
			}
			// The colliders start disabled. EnableMeshColliders turns them on.
			collider.enabled = false;
			
			meshColliders.Add(collider);
		}
	}
	
	// no gravity for our attachable objects
	public void AddRigidBody(bool _add)
	{
		Rigidbody rb = gameObject.GetComponent<Rigidbody>();
		
		// The body added here has no gravity and is frozen in both position and rotation.
		if (_add && rb == null)
		{
			rb = gameObject.AddComponent<Rigidbody>();
			rb.useGravity = false;
			rb.constraints = RigidbodyConstraints.FreezePosition;
			rb.freezeRotation = true;
			return;
		}
		
		if (!_add && rb != null)
		{
			Destroy(rb);
			rb = null;
		}
	}
	
	// create/fill out game object info without creating a prefab
	public void SetPartInfo(PartInformation _partInfo, bool _createOffsets = true)
	{
		partInfo = _partInfo;
		// Builds placeholder mount transforms from the prefab offsets so children can attach
		// before the model itself has loaded.
		if(_createOffsets && partInfo != null && partInfo.prefab != null && partInfo.prefab.mountPoints != null)
		{
			List<Transform> _railMountPoints = new List<Transform>();
			List<Transform> _attachRangeMountPoints = new List<Transform>();
			
			foreach(PrefabMountPointOffset mountPointOffset in partInfo.prefab.mountPoints)
			{
				GameObject mountPointGO = new GameObject(mountPointOffset.name);
				if (mountPointGO == null)
					continue;
				
				Transform trans = mountPointGO.transform;
				SceneUtils.ParentAndResetTransform(trans, transform);
				trans.localPosition = mountPointOffset.position;
				trans.localRotation = mountPointOffset.rotation;
				
				// add it to the lists
				int underscoreIdx = mountPointOffset.name.IndexOf("_");
				if (underscoreIdx <= 0)
				{
					continue;
				}

				string prefix = mountPointOffset.name.Substring(0, underscoreIdx);
				switch (prefix)
				{
				case "MNT":
    				if (mountPoints == null)
    					mountPoints = new List<Transform>();
					mountPoints.Add(trans);
					break;
				
				case "UMNT":
    				if (accessoryMountPoints == null)
    					accessoryMountPoints = new List<Transform>();
					accessoryMountPoints.Add(trans);
					break;
				
				case "RAIL":
					_railMountPoints.Add(trans);
					break;
				
				case "ATT":
					_attachRangeMountPoints.Add(trans);
					break;
				}
			}
			ProcessSpecialTransforms(_railMountPoints, _attachRangeMountPoints);
		}
		
		// The layer is picked from the CollisionType metadata. An unknown value keeps the current
		// layer and logs an error. partInfo must not be null at this point, even when it was null
		// above.
		switch(partInfo.GetMetadataValue("CollisionType"))
		{
		case "Part": 
			gameObject.layer = LayerMask.NameToLayer("Part");
			break;
		
		case "ModularPart":
			gameObject.layer = LayerMask.NameToLayer("ModularPart");
			break;
		
		case "ModularRail":
			gameObject.layer = LayerMask.NameToLayer("ModularRail");
			break;
		
		case "Riser":
			gameObject.layer = LayerMask.NameToLayer("Riser");
			break;
		
		default:
			Debug.LogError("Unsupported CollisionType on part " + name);
			break;
		}
	
		// Parts that are no longer available are given an msrp of 0. This changes the shared
		// PartInformation, not just this part.
		if(partInfo.noLongerAvailable)
		{
			partInfo.msrp = 0f;
		}
		
		// A colour swatch takes priority over camo. Camo starts at its minimum scale.
		if (partInfo.colorSwatch != null)
		{
			colorSwatch = partInfo.colorSwatch;
			camoSwatch = null;
			camoScale = 0;
		}
		else if (partInfo.camoSwatch != null)
		{
			colorSwatch = null;
			camoSwatch = partInfo.camoSwatch;
			camoScale = camoSwatch.minimum;
		}
	}
	
	private void ProcessSpecialTransforms(List<Transform> _railMountPoints, List<Transform> _attachRangeMountPoints)
	{
		// Begin transforms with no matching end are skipped with a warning. If none pair up, the
		// list stays null rather than empty.
		rails = null;
		attachRanges = null;
		
		// find transforms with RAIL_BGN_ and RAIL_END in the name, make them the create the renderers for these parts
		string RAIL_MOUNT_START = "RAIL_";
		string BEGIN = "_BGN_";
		string END = "_END_";
		foreach(Transform transform in _railMountPoints)
		{
			string _fullName = transform.name;
			
			// this is not the beginning of a rail- skip it
			if (!_fullName.Contains(BEGIN))
			{
				continue;
			}
			
			int start = _fullName.IndexOf(RAIL_MOUNT_START);
			int end = _fullName.IndexOf(BEGIN);
			if (start < 0 || end < 0)
				continue;
			start += RAIL_MOUNT_START.Length;
			// Splits names of the form RAIL_<prefix>_BGN_<suffix>. For example, "RAIL_TOP_BGN_A"
			// gives the prefix "TOP", the suffix "A" and the end name "RAIL_TOP_END_A".
			string _prefix = _fullName.Substring(start, end-start);
			string _suffix = _fullName.Substring(end + BEGIN.Length);
			// build the end name
			string _endName = RAIL_MOUNT_START + _prefix + END + _suffix;
			Debug.Log("[GunModelPart] Converting rails (" + _fullName + ") (" + _endName + " )");
			// try to find an end point
			Transform _endTransform = null;
			foreach (Transform _modelTransform in _railMountPoints)
			{
				if (_modelTransform.name.Equals(_endName))
				{
					_endTransform = _modelTransform;
					break;
				}
			}
			
			if (_endTransform == null)
			{
				Debug.LogWarning ("[GunModelPart] Could not find end rail transform " + _endName + " for GunModelPart " + name);
				continue;
			}
			
			RailInformation rail = RailInformation.CreateRailInformation(this, _suffix, _prefix, transform, _endTransform);
			if (rail != null)
			{
				if (rails == null)
					rails = new List<RailInformation>();
				rails.Add(rail);
			}
		}
		
		// find all the attachment ranges
		foreach(Transform transform in _attachRangeMountPoints)
		{
			if (!transform.name.StartsWith("ATT_RNG_BGN_"))
			{
				continue;
			}
			
			// 12 is the length of "ATT_RNG_BGN_", so the rest of the name is the range type. For
			// example, "ATT_RNG_BGN_X" pairs with "ATT_RNG_END_X".
			string _type = transform.name.Substring(12);
			string _endName = "ATT_RNG_END_" + _type;
			Transform _endTransform = null;
			foreach (Transform _modelTransform in _attachRangeMountPoints)
			{
				if (_modelTransform.name.Equals(_endName))
				{
					_endTransform = _modelTransform;
					break;
				}
			}

			if (_endTransform == null)
			{
				Debug.LogWarning ("[GunModelPart] Could not find end attach range transform " + _endName + " for GunModelPart " + name);
				continue;
			}
			
			AttachRange attachRange = new AttachRange(_type, transform, _endTransform);
			if (attachRange != null)
			{
				if (attachRanges == null)
					attachRanges = new List<AttachRange>();
				attachRanges.Add(attachRange);
			}
		}
	}
	
	/// <summary>
	/// does the model part's ancestor chain inlcude the given gun model part
	/// </summary>
	/// <param name="_modelPart"></param>
	/// <returns></returns>
	public bool IsAncestor(GunModelPart _modelPart)
	{
		if (_modelPart == null)
			return false;
		
		for (GunModelPart _parent = parentPart; _parent != null; _parent = _parent.parentPart)
		{
			if (_parent == _modelPart)
				return true;
		}
		return false;
	}
	
	// unparent the part (e.g. make it a child of this game object)
	public void RemoveFromParentPart()
	{
		// if the part is not parented, nothing to do
		if (parentPart == null)
			return;
		
		// remove the part from the parent
		parentPart.RemoveChild(this);
		parentPart = null;
		
		// remove the connection in the model
		SceneUtils.ParentAndResetTransform(transform, null);
	}
	
	// follow me!
	public bool SetParentPart(GunModelPart _parentPart, string _mountPoint = null)
	{
		if (_parentPart == null)
		{
			Debug.LogWarning("[GunModelPart] SetParentPart() - parent part is null");
			return false;
		}
		
		string _mountPointName = _mountPoint;
		// With no explicit mount point, the part's default mount point is used. MountedToPointName
		// still stores the argument, which may be null.
		if (_mountPointName == null)
		{
			_mountPointName = partInfo.mountPointName;
		}
		int idx = _mountPointName.IndexOf("_");
		if (idx <= 0)
		{
			Debug.LogWarning("[GunModelPart] SetParentPart() - mount point is invalid: " + _mountPointName);
			return false;
		}
		
		// lookup the mount transform in the parent
		string _mountType = _mountPointName.Substring(0, idx);
		Transform mountTransform = null;
		// Only MNT, UMNT and RAIL mounts can be resolved here. Any other prefix falls through and
		// fails as not found.
		switch (_mountType)
		{
		case "MNT":
			if (_parentPart.mountPoints != null)
			{
				foreach (Transform _trans in _parentPart.mountPoints)
				{
					if (_trans.name.Equals(_mountPointName))
					{
						mountTransform = _trans;
						break;
					}
				}
			}
			break;

		case "UMNT":
			if (_parentPart.accessoryMountPoints != null)
			{
				foreach (Transform _trans in _parentPart.accessoryMountPoints)
				{
					if (_trans.name.Equals(_mountPointName))
					{
						mountTransform = _trans;
						break;
					}
				}
			}
			break;

		case "RAIL":
			if (_parentPart.rails != null)
			{
				foreach (RailInformation _rail in _parentPart.rails)
				{
					if (_rail.mountPoints != null)
					{
						foreach(Transform _trans in _rail.mountPoints)
						{
							if (_trans.name.Equals(_mountPointName))
							{
								mountTransform = _trans;
								break;
							}
						}
						if (mountTransform != null)
							break;
					}
				}
			}
			break;
		}
		
		if (mountTransform == null)
		{
			Debug.LogWarning("[GunModelPart] Failed to find expected mount point " + _mountPointName + " in parent part " + _parentPart.name);
			return false;
		}

		// set somethinge
		parentPart = _parentPart;
		// AddChild does not add the same part twice, so calling this again leaves only one entry.
		parentPart.AddChild(this);
		MountedToPointName = _mountPoint;
		
		// add us to the parent
		SceneUtils.ParentAndResetTransform(transform, mountTransform);
		if (isFlipped)
			this.transform.localRotation = Quaternion.Euler(this.transform.localRotation.eulerAngles.x, this.transform.localRotation.eulerAngles.y, 180);
		
		return true;
	}
	
	//
	// Loading
	//
	
	public void LoadPrefab()
	{
		loadFailed = false;
		modelLoaded = false;
		WebUtils.LoadAsset(partInfo, DownloadedCallback);
	}
	private void LoadFailed()
	{
		loadFailed = true;
		loadFinishedCb = null;
	}
	
	public void LoadPrefabFromBundle(AssetBundle _assetBundle, string identifier)
	{
		// verify part still exists before doing anything
		if (partInfo == null)
		{
			Debug.Log("[GunModelPart] DownloadedCallback on deleted part - exitting callback");
			return;
		}
		
		// Tries the bare prefab name first, then the same name with ".prefab" added.
		UnityEngine.Object loadedObject = _assetBundle.LoadAsset(partInfo.prefab.name, typeof(GameObject));
		if (loadedObject == null)
			loadedObject = _assetBundle.LoadAsset(partInfo.prefab.name + ".prefab", typeof(GameObject));
		
		if (loadedObject != null)
		{
			StartCoroutine(DownloadedCallbackCoroutine(loadedObject, partInfo.prefab.name));
		}
		else
		{
			LoadFailed();
			Debug.LogError("Failed to find part " + partInfo.prefab.name + " in fullgun bundle " + identifier);
		}
	}
	
	
	//
	//			DOWNLOADED CALLBACK
	//
	public void DownloadedCallback(UnityEngine.Object prefabObject, string identifier)
	{
		// verify part still exists before doing anything
		if (partInfo == null)
		{
			Debug.Log("[GunModelPart] DownloadedCallback on deleted part - exitting callback");
			return;
		}

		if(prefabObject != null)
		{
			StartCoroutine(DownloadedCallbackCoroutine(prefabObject, identifier));
		}
		else
		{
			LoadFailed();
		}
	}

	public IEnumerator DownloadedCallbackCoroutine(UnityEngine.Object prefabObject, string identifier)
	{
		// another sanity check
		Debug.Log("[GunModelPart] DownloadedCallback on " + identifier);
		
		GameObject prefabGameObject = null;
		if (prefabObject is GameObject)
		{
			prefabGameObject = (GameObject)prefabObject;
		}
		if (prefabGameObject == null)
		{
			Debug.LogError("[GunModelPart] Download callback passed wrong kind of object");
			LoadFailed();
			yield break;
		}

		// verify part still exists before doing anything
		if (partInfo == null)
		{
			Debug.Log("[GunModelPart] DownloadedCallback on deleted part - exitting callback");
			// The part can be torn down while the coroutine is running. OnDestroy nulls partInfo,
			// so this check is done again here.
			yield break;
		}
		
		GameObject instatiatedGameObject = Instantiate(prefabGameObject, Vector3.zero, Quaternion.identity) as GameObject;
		
		// following line will fix the shaders on iOS
		ShaderCopyHACK.HACKFixShadersFromAssetBundle(instatiatedGameObject, false);

		SceneUtils.ParentAndResetTransform(instatiatedGameObject.transform, transform);
		
		// reparent any mount points, since we will be deleting the prefab objects
		if (mountPoints != null)
		{
			foreach (Transform _mountPoint in mountPoints)
			{
				SceneUtils.ParentAndResetTransform (_mountPoint, null);
			}
		}
		
		if (accessoryMountPoints != null)
		{
			foreach (Transform _mountPoint in accessoryMountPoints)
			{
				SceneUtils.ParentAndResetTransform (_mountPoint, null);
			}
		}
		
		if (rails != null)
		{
			foreach (RailInformation _rail in rails)
			{
				_rail.DetachMountPoints();
			}
		}
				
		if (attachRanges != null)
		{
			foreach (AttachRange _attachRange in attachRanges)
			{
				_attachRange.DetachMountPoints();
			}
		}
		
		// take the mount points off the list
		List<Transform> oldMountPoints = mountPoints;
		List<Transform> oldAccessoryMountPoints = accessoryMountPoints;
		List<RailInformation> oldRails = rails;
		List<AttachRange> oldAttachRanges = attachRanges;
		// Cleared so that FindMountPoints fills these lists only with the transforms from the
		// loaded model.
		mountPoints = null;
		accessoryMountPoints = null;
		rails = null;
		attachRanges = null;
		
		// unparent all the children of the new model and parent them
		// to the new game object
		List<Transform> transformsToReparent = new List<Transform>();
		foreach (Transform childTransform in instatiatedGameObject.transform)
		{
			transformsToReparent.Add(childTransform);
		}
		
		foreach (Transform childTransform in transformsToReparent)
		{
			// Each child takes this part's collision layer, which was set from the CollisionType
			// metadata.
			childTransform.parent = transform;
			SceneUtils.SetLayerRecursively(childTransform, this.gameObject.layer);
		}
		
		// copy over animations, clear out current list of renderers
		CopyAnimations(instatiatedGameObject);
		// The renderer list is rebuilt by FindMountPoints below. Without the clear, renderers from
		// an earlier load would be listed twice.
		renderers.Clear();
		
		// searh for existing mount points so we can reparent them
		List<Transform> railMountPoints = new List<Transform>();
		List<Transform> attachRangeMountPoints = new List<Transform>();
		FindMountPoints(transform, railMountPoints, attachRangeMountPoints);
		
		// search for special transform so we can build up information
		ProcessSpecialTransforms(railMountPoints, attachRangeMountPoints);
		
		// take the old and new mount points, and assign the children to the prefab attachment points
		ReparentMountPoints(oldMountPoints, oldAccessoryMountPoints, oldRails, oldAttachRanges);
		// collect mesh colliders for this part
		GetMeshColliders();
		
		// destroy the copied game object to prevent leak
		Destroy(instatiatedGameObject);

		// apply the color and material
		if (colorSwatch != null)
		{
			SetColor(colorSwatch, false, true);
		}
		else if (camoSwatch != null)
		{
			SetCamo(camoSwatch, camoScale, false, true);
		}
		else
		{
			Debug.LogWarning("[GunModelPart] Failed to apply color or camo swatch - both are null for part " + name);
		}
		
		// Must run after SetColor and SetCamo, which reset the renderer materials, so that the
		// highlight state is applied last.
		ApplyMaterials();
		
		ShowPart(shown);
		modelLoaded = true;
		
		if (GetComponent("Animation") != null)
		{
			GetComponent<Animation>().playAutomatically = false;
		}
		
		if (isFlipped)
			this.transform.localRotation = Quaternion.Euler(this.transform.localRotation.eulerAngles.x, this.transform.localRotation.eulerAngles.y, 180);
		
		// The callback fires only on success. LoadFailed clears it, so a failed load never reports
		// back.
		if (loadFinishedCb != null)
		{                            
			gameObject.active = true;
			loadFinishedCb(this);
		}
	}

	// color mate
	public void SetCamo(CamoSwatch _camoSwatch, float _camoScale, bool _showFailure = true, bool _nullColor = true)
	{
		// Scratch parts keep their scratch material, so the colour and camo state is left
		// unchanged.
		if (isScratchPart)
		// to prevent a large refactor we're bailing on scratch parts here since no functions are called
		// after this function to override this color & texture.
			return;

		bool _appliedMaterial = false;
		
		if (_nullColor)
			colorSwatch = null;
		
		camoScale = _camoScale;
		camoSwatch = _camoSwatch;
		
		// Only parts whose IsPaintable metadata is exactly "Yes" are painted. The swatch is stored
		// even when nothing is painted.
		if(partInfo.GetMetadataValue("IsPaintable") == "Yes")
		{
			// and apply it to it's renderers
			foreach (RendererInformation _rendererInfo in renderers)
			{
				if (_rendererInfo.SetCamo(camoSwatch, camoScale))
				{
					_appliedMaterial = true;
				}
			}
		}
		
		// When no renderer accepts the camo, the part flashes the incompatible material for
		// COLOR_FAIL_TIME seconds.
		if (_showFailure && !_appliedMaterial)
		{
			IncompatiblePart(true);
			// set timer to come back from that
			colorFailTime = COLOR_FAIL_TIME;
		}
	}

	// colortime baby
	public void SetColor(ColorSwatch _colorSwatch, bool _showFailure, bool _nullCamo = true)
	{
		// to prevent a large refactor we're bailing on scratch parts here since no functions are called
		// after this function to override this color & texture.
		if (isScratchPart)
			return;

		bool _appliedColor = false;

		// clear our camo swatch if we get a new color
		if (_nullCamo)
			camoSwatch = null;
		
		colorSwatch = _colorSwatch;

		if(partInfo.GetMetadataValue("IsPaintable") == "Yes")
		{
			// and apply it to it's renderers
			foreach (RendererInformation _rendererInfo in renderers)
			{
				if (_rendererInfo != null && _rendererInfo.SetColor(colorSwatch))
				{
					_appliedColor = true;
				}
			}
		}
		
		if (_showFailure && !_appliedColor)
		{
			IncompatiblePart(true);
			// set timer to come back from that
			colorFailTime = COLOR_FAIL_TIME;
		}
	}
	
	public void ClearColor()
	{
		if (isScratchPart)
		// to prevent a large refactor we're bailing on scratch parts here since no functions are called
		// after this function to override this color & texture.
			return;

		// Camo with a texture takes priority over the part's default colour.
		if (partInfo.camoSwatch != null && partInfo.camoSwatch.texture != null)
		{
			colorSwatch = null;
			camoSwatch = partInfo.camoSwatch;
			camoScale = camoSwatch.minimum;
			SetCamo(camoSwatch, camoScale, false);
		}
		else if (partInfo.colorSwatch != null)
		{
			colorSwatch = partInfo.colorSwatch;
			camoSwatch = null;
			camoScale = 0.0f;
			SetColor(colorSwatch, false);
		}
	}
	
	public void SetCamoScale(float _scale)
	{
		if (isScratchPart)
		// to prevent a large refactor we're bailing on scratch parts here since no functions are called
		// after this function to override this color & texture.
			return;

		// Renderers are updated only when the scale actually changes.
		if (_scale != camoScale)
		{
			camoScale = _scale;
			
			foreach (RendererInformation _rendererInfo in renderers)
			{
				_rendererInfo.SetCamoScale(camoScale);
			}
		}
	}
	
	//
	// Render Helpers
	//
	
	// find all mount points in a part (recursively)
	private void FindMountPoints(Transform _transform, List<Transform> _railMountPoints, List<Transform> _attachRangeMountPoints)
	{
		// basic case of leaf renders (no childrent)
		if (_transform.GetComponent<Renderer>() != null)
		{
			RendererInformation _rendererInfo = _transform.gameObject.GetComponent<RendererInformation>();
			if (_rendererInfo == null)
			{
				_rendererInfo = _transform.gameObject.AddComponent<RendererInformation>();
				if (isScratchPart)
				{
					// warehouse scratches don't need hacking, _rendererInfo applies shared material if needed (CC)
					_rendererInfo.SetOriginalMaterials(scratchMaterial);
				}
			}
			renderers.Add(_rendererInfo);
		}
		else
		{
			// is this a mount point?
			int idx = _transform.name.IndexOf("_");
			string type = null;
			if(idx > 0)
			{
				type = _transform.name.Substring(0, idx);
			}
			if(type != null)
			{
				switch (type)
				{
				case "MNT":
					if(mountPoints == null)
						mountPoints = new List<Transform>();
					mountPoints.Add(_transform);
					// A second underscore in an MNT name is only warned about. The transform is
					// still registered.
					if(_transform.name.IndexOf('_', idx+1) > 0)
						Debug.LogWarning("[GunModelPart] Mounting point (" + _transform.name + ") possible named wrong?");
					break;
				case "UMNT":
    				if(accessoryMountPoints == null)
    					accessoryMountPoints = new List<Transform>();
					accessoryMountPoints.Add(_transform);
					break;
				
				case "RAIL":
					_railMountPoints.Add(_transform);
					break;
				
				case "ATT":
					_attachRangeMountPoints.Add(_transform);
					break;
				}
			}
		}

		foreach (Transform _child in _transform)
		{
			FindMountPoints(_child, _railMountPoints, _attachRangeMountPoints);
		}
	}
	
	// go through matching mount points- put old children in new locations
	private void ReparentMountPoints(List<Transform> _oldMountPoints, List<Transform> _oldAccessoryMountPoints, List<RailInformation> _oldRails, List<AttachRange> _oldAttachRanges)
	{
		// first do the general mount points
		if (mountPoints != null && _oldMountPoints != null)
		{
			foreach (Transform _newMount in mountPoints)
			{
				foreach (Transform _oldMount in _oldMountPoints)
				{
					if (_oldMount.name.Equals(_newMount.name))
					{
						// take the children of the old count and parent them to the new mount
						List<Transform> newChildList = new List<Transform>();
						foreach (Transform _child in _oldMount)
						{
							newChildList.Add(_child);
						}
						
						foreach (Transform _child in newChildList)
						{
							SceneUtils.ParentAndResetTransform(_child, _newMount);
						}
						
						// take the mount out of the list
						_oldMountPoints.Remove(_oldMount);
						Destroy(_oldMount.gameObject);
						break;
					}
				}
			}
		}
		
		// and the accessory mount points	
		if (accessoryMountPoints != null &&  _oldAccessoryMountPoints != null)
		{
			foreach (Transform _newMount in accessoryMountPoints)
			{
				foreach (Transform _oldMount in _oldAccessoryMountPoints)
				{
					if (_oldMount.name.Equals(_newMount.name))
					{
						// take the children of the old count and parent them to the new mount
						List<Transform> newChildList = new List<Transform>();
						foreach (Transform _child in _oldMount)
						{
							newChildList.Add(_child);
						}
						
						foreach (Transform _child in newChildList)
						{
							SceneUtils.ParentAndResetTransform(_child, _newMount);
						}
						
						// take the mount out of the list
						_oldAccessoryMountPoints.Remove(_oldMount);
						Destroy(_oldMount.gameObject);
						break;
					}
				}
			}
		}
		
		// and the rails mount points
		if (_oldRails != null && rails != null)
		{
			foreach(RailInformation _rail in rails)
			{
				List<Transform> _oldRailTransforms = null;
				
				// find the same rail with the same name
				foreach(RailInformation _oldRail in _oldRails)
				{
					if (_oldRail.name.Equals(_rail.name))
					{
						_oldRailTransforms = _oldRail.mountPoints;
						break;
					}
				}
				
				if (_oldRailTransforms == null)
					continue;
				
				// go through rail mount points and reparent
				foreach (Transform _railMount in _rail.mountPoints)
				{
					// find the matching transform
					Transform _oldRailTransform = null;
					foreach(Transform _testOldTransform in _oldRailTransforms)
					{
						if (_railMount.name.Equals(_testOldTransform.name))
						{
							_oldRailTransform = _testOldTransform;
							break;
						}
					}
					if (_oldRailTransform != null)
					{
						// parent any children of the old rail transform
						if (_oldRailTransform.childCount > 0)
						{
							List<Transform> _children = new List<Transform>();
							foreach (Transform _transform in _oldRailTransform)
							{
								_children.Add(_transform);
							}
							
							foreach (Transform _transform in _children)
							{
								SceneUtils.ParentAndResetTransform(_transform, _railMount);
							}
						}
						
						// delete the old transform
						_oldRailTransforms.Remove(_oldRailTransform);
						Destroy(_oldRailTransform.gameObject);
					}
				}
			}
		}

		// and intentionaly delete the attach range mount points
		if (_oldAttachRanges != null)
		{
			foreach(AttachRange _attachRange in _oldAttachRanges)
			{
				if (_attachRange.start != null)
				{
					Destroy(_attachRange.start.gameObject);
				}
				if (_attachRange.end != null)
				{
					Destroy (_attachRange.end.gameObject);
				}
			}
		}
	}

	/// <summary>
	/// Add a child to the model part, ensuring not to have duplicates
	/// </summary>
	/// <param name="_modelPart"></param>
	public void AddChild(GunModelPart _modelPart)
	{
		if (!childrenGunModelParts.Contains(_modelPart))
		{
			childrenGunModelParts.Add(_modelPart);
		}
	}
	
	public void AddChild(GunModelPart _modelPart, string _mountPointName)
	{
		if(gunModel)	// use gun model to redo all the child structures
		 	gunModel.AddPartRecursive(_modelPart, uniqueIndex, _mountPointName);
		else			// if we don't have a gunModel adjust the single part manually
			_modelPart.SetParentPart(this, _mountPointName);
		
	}
	
	/// <summary>
	/// remove a child from the model part
	/// </summary>
	/// <param name="_modelPart"></param>
	public void RemoveChild(GunModelPart _modelPart)
	{
		// When there is a gun model, the part is removed from its structures as well as from the
		// local child list.
		if(gunModel)
			gunModel.RemovePartRecursive(_modelPart);
		
		if (childrenGunModelParts != null && childrenGunModelParts.Contains(_modelPart))
		{
			childrenGunModelParts.Remove(_modelPart);
		}
	}

	/// <summary>
	/// remove a parent from the parent part (if they are the same as this part's)
	/// </summary>
	/// <param name="_modelPart"></param>
	public void RemoveParentPart(GunModelPart _parentPart)
	{
		if (_parentPart == parentPart)
		{
			parentPart = null;
		}
	}

	/// <summary>
	/// does the model part have children
	/// </summary>
	/// <returns></returns>
	public bool HasChildren()
	{
		// Only children that still point back to this part count. Null or reparented entries are
		// skipped.
		foreach(GunModelPart _testPart in childrenGunModelParts)
		{
			if (_testPart == null)
			{
				continue;
			}
			if (_testPart.GetParentPart() == this)
			{
				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// get the children of the model part, if any
	/// </summary>
	/// <returns></returns>
	public List<GunModelPart> GetChildren()
	{
		return childrenGunModelParts;
	}
	
	/// <summary>
	/// return the parent model par of this part, if any
	/// </summary>
	/// <returns></returns>
	public GunModelPart GetParentPart()
	{
		return parentPart;
	}
	
	// bundle setter
	//	make sure that we respect the local version of the bundle
	public void SetBundle(BundleInformation _bundle)
	{
		// Uses the locally registered copy of the bundle with the same id.
		if(_bundle != null) {
			_bundle = BundleInformation.GetBundleInformation(_bundle.id);
		}
		partOfBundle = _bundle;
	}
	
	// given the name of a mount point return the GunModelPart's attachment point transform associated with it
	// Note: this should not be used with rail mount points
	public Transform GetMountPointTransform(string _mountPoint)
	{
		if (mountPoints != null)
		{
			foreach (Transform _testPoint in mountPoints)
			{
				if(_testPoint == null)
				{
					continue;
				}
				if (_testPoint.name.Equals(_mountPoint))
				{
					return _testPoint;
				}
			}
		}
		
		return null;
	}
	
	// given the name of a rail mount point, return the transform that represents this mount point
	public Transform GetRailTransform(string _mountPoint)
	{
		if (rails != null)
		{
			foreach (RailInformation _testPoint in rails)
			{
				if(_testPoint == null)
				{
					continue;
				}
					
				foreach (Transform _testTransform in _testPoint.mountPoints)
				{
					if (_testTransform.name.Equals(_mountPoint))
					{
						return _testTransform;
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Attach this part to a new parent if it's the right type
	/// </summary>
	/// <param name="_parentPart"></param>
	/// <returns>if the part was able to be connected</returns>
	public bool AttachToPossibleParentPart(GunModelPart _parentPart)
	{
		if (partInfo == null || _parentPart == null || _parentPart.partInfo == null)
		{
			return false;
		}
		
		if (_parentPart.gameObject == null)
			return false;
		
		// is this part a accessory and does it have a rail that it is currently attached to
		if (partInfo.isAccessory && parentPart != null)
		{
			// accessories are by default placed the same category as the last class, but might not be the first connection point
			if (parentPart.partInfo.category.id != _parentPart.partInfo.category.id)
				return true;
			
			// is there a rail in the new part with the same name
			Transform _railTransform = _parentPart.GetRailTransform(MountedToPointName);
			if (_railTransform != null)
			{
				if (_parentPart != null)
				{
					// fixup heirarchy to the new parent
					parentPart = _parentPart;
					parentPart.AddChild(this, MountedToPointName);
				}
								
				// fix transform and scale
				transform.parent = _railTransform;
				transform.localPosition = Vector3.zero;
				transform.localScale = Vector3.one;

				// don't want move to transform
				moveToTransform = false;

				// are we the controlling mount?
				if (scopeGroup != null && scopeGroup.ControllingMount == this)
				{
					// fix up gun model mount
					scopeGroup.parentPart = _parentPart;
				
					// fix transform and scale
					scopeGroup.transform.parent = _railTransform;
					scopeGroup.transform.localRotation = Quaternion.identity;
					scopeGroup.transform.localPosition = Vector3.zero;
					scopeGroup.transform.localScale = Vector3.one;
										
					moveToTransform = false;
				}
				
				return true;
			}
		}
		
		// otherwise find the transform using normal pass
		Transform mountPointTransform = _parentPart.GetMountPointTransform(partInfo.mountPointName);
		if (mountPointTransform != null)
		{
			SetParentTransform(mountPointTransform, true, _parentPart);
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Set the parent transform manually
	/// </summary>
	/// <param name="_parent">new transform parent</param>
	/// <param name="_snapToTransform">should we just set the position and rotation</param>
	public void SetParentTransform(Transform _parent, bool _snapToTransform, GunModelPart _parentPart, string _mountPointName = null)
	{
		if (_parentPart != null)
		{
			// fixup heirarchy to the new parent
			parentPart = _parentPart;
			// With no mount point name, the part is added only to the child list. With a name,
			// AddChild goes through gunModel and rebuilds the child structures.
			if(_mountPointName == null)
				parentPart.AddChild(this);
			else
				parentPart.AddChild(this, _mountPointName);
		}

		transform.parent = _parent;
		
		if (_snapToTransform)
		{
			transform.localRotation = Quaternion.identity;
			transform.localPosition = Vector3.zero;
			transform.localScale = Vector3.one;
			moveToTransform = false;
		}
		else
		{
			moveToTransform = true;
			moveRotationVelocity = Vector3.zero;
			movePositionVelocity = Vector3.zero;
			// The animated move is given up to maximumExplodeFrames Update calls before Update
			// snaps it to the target.
			movingFramesLeft = maximumExplodeFrames;
		}
	}
	
	// explode mode setter
	public void MoveToTransform(Transform _transform, bool _snapToTransform)
	{
		// Only the first parent is saved, so moving several times in a row still returns to where
		// the part started.
		if (savedParentTransform == null)
		{
			savedParentTransform = transform.parent;
		}
		SetParentTransform(_transform, _snapToTransform, null);
	}

	// explode mode reversal
	public void MoveToSavedTransform(bool _snapToTransform)
	{
		if (savedParentTransform == null)
		{
			// With no saved parent, a snap just ends any move still in progress.
			if (_snapToTransform && moveToTransform)
			{
				moveToTransform = false;
				transform.localRotation = Quaternion.identity;
				transform.localPosition = Vector3.zero;
				transform.localScale = Vector3.one;
			}
			return;
		}
		
		SetParentTransform(savedParentTransform, _snapToTransform, null);
		savedParentTransform = null;
	}
	
	// next animation
	public void PlayNextAnimation()
	{
		Debug.Log("[GunModelPart] PlayNextAnimation");
		
		// With one clip or none there is nothing to cycle to, so the call does nothing.
		if (GetComponent("Animation") == null || animationClips == null || animationClips.Count <= 1)
			return;
		
		// IndexOf returns -1 when currentAnimation is null or not in the list, so the +1 starts at
		// clip 0. With 3 clips and the current one at index 2, the index wraps from 3 back to 0.
		int _idx = animationClips.IndexOf(currentAnimation) + 1;

		if (_idx >= animationClips.Count)
			_idx = 0;
		
		string animationClipName = animationClips[_idx];

		GetComponent<Animation>().Play(animationClipName);
		currentAnimation = animationClipName;
	}

	// turn us into a scratch part
	public void ScratchPart()
	{
		isScratchPart = true;
		partOfBundle = null;
		
		foreach (RendererInformation r in renderers)
		{
			r.SetOriginalMaterials(scratchMaterial);	// warehouse scratches don't need hacking, RendererInfo applies shared material if needed (CC)
		}
	}
	
	// turn on/off render for the part
	public void ShowPart(bool _show)
	{
		shown = _show;
		foreach (RendererInformation renderer in renderers)
		{			
			if (renderer == null)
				continue;
			renderer.gameObject.active = _show;
		}
	}
	
	public void GhostPart(bool _ghost)
	{
		// scratch parts keep their scratch material, as in the other setters below
		if (isScratchPart)
			return;

		isGhosted = _ghost;
		// While the part is incompatible, that material takes precedence. Only the flag is
		// recorded here.
		if (isIncompatible)
		{
			return;
		}
		
		if (_ghost)
		{
			ChangeMaterial(ghostMaterial);
		}
		else
		{
			RevertToOriginalMaterials();
		}
	}

	public void CollidingPart(bool _colliding)
	{
		// to prevent a large refactor we're bailing on scratch parts here since no functions are called
		// after this function to override this color & texture.
		if (isScratchPart)
			return;

		isColliding = _colliding;
		
		// The colliding material overrides everything. When the collision clears, the incompatible
		// material stays if it is set, otherwise ghost, otherwise the original materials.
		if (isColliding)
		{
			ChangeMaterial(incompatibleMaterial);
		}
		else if (!isIncompatible)
		{
			if (isGhosted)
			{
				ChangeMaterial(ghostMaterial);
			}
			else
			{
				RevertToOriginalMaterials();
			}
		}
	}
	
	/// <summary>
	/// Make the part look incompatible (usually when on bundle view)
	/// </summary>
	/// <param name="_incompatible"></param>
	public void IncompatiblePart(bool _incompatible)
	{
		// to prevent a large refactor we're bailing on scratch parts here since no functions are called
		// after this function to override this color & texture.
		if (isScratchPart)
			return;
		
		isIncompatible = _incompatible;
		
		if (isIncompatible)
		{
			ChangeMaterial(incompatibleMaterial);
		}
		else if (isGhosted)
		{
			ChangeMaterial(ghostMaterial);
		}
		else
		{
			RevertToOriginalMaterials();
		}
	}
	
	/// <summary>
	/// Make the part show as an animation driving part (usually on bundle view)
	/// </summary>
	/// <param name="_apply"></param>
	public void ApplyAnimationIndicatorMaterials(bool _apply)
	{
		// to prevent a large refactor we're bailing on scratch parts here since no functions are called
		// after this function to override this color & texture.
		if (isScratchPart)
			return;
		
		if(_apply)
		{
			ChangeMaterial(animationIndicatorMaterial);
		}
		else
		{
			RevertToOriginalMaterials();
		}
	}
	
	// apply given material to all part renderers
	private void ChangeMaterial(Material _material)
	{
		if (_material == null)
		{
			Debug.LogError("[GunModelPart] Can not change material for " + name + " to null");
			return;
		}
		
		foreach (RendererInformation _rendererInfo in renderers)
		{
			_rendererInfo.ApplySpecialMaterial(_material);
		}
	}
	
	// make all part renderers use their original material
	private void RevertToOriginalMaterials()
	{		
		foreach (RendererInformation _rendererInfo in renderers)
		{
			_rendererInfo.RevertToOriginalMaterials();
		}
	}
	
	//
	// ANIMATION
	//
	public void Update()
	{
		/***************
		 * Move To Transform
		 ****************/
		if (moveToTransform)
		{
			// Eases each Euler angle to 0 and the position to the origin within the new parent.
			// After maximumExplodeFrames frames, Update forces the exact identity pose.
			Vector3 _rot = transform.localRotation.eulerAngles;
			_rot.x = Mathf.SmoothDampAngle(_rot.x, 0, ref moveRotationVelocity.x, ExplodeMode.EXPLODE_TIME);
			_rot.y = Mathf.SmoothDampAngle(_rot.y, 0, ref moveRotationVelocity.y, ExplodeMode.EXPLODE_TIME);
			_rot.z = Mathf.SmoothDampAngle(_rot.z, 0, ref moveRotationVelocity.z, ExplodeMode.EXPLODE_TIME);
			transform.localRotation = Quaternion.Euler(_rot);
			
			Vector3 _loc = transform.localPosition;
			
			_loc.x = Mathf.SmoothDamp(_loc.x, 0, ref movePositionVelocity.x, ExplodeMode.EXPLODE_TIME);
			_loc.y = Mathf.SmoothDamp(_loc.y, 0, ref movePositionVelocity.y, ExplodeMode.EXPLODE_TIME);
			_loc.z = Mathf.SmoothDamp(_loc.z, 0, ref movePositionVelocity.z, ExplodeMode.EXPLODE_TIME);
			transform.localPosition = _loc;
			
			movingFramesLeft--;
			
			if (movingFramesLeft <= 0)
			{
				transform.localPosition = Vector3.zero;
				transform.localRotation = Quaternion.identity;
				
				movingFramesLeft = 0;
				moveToTransform = false;
			}
		}
		
		// color fail for gray out
		if (colorFailTime > 0f)
		{
			colorFailTime -= Time.deltaTime;
			if (colorFailTime <= 0f)
			{
				IncompatiblePart(false);
			}
		}
	}

	/***************
	 *			COLLISION CODE
	 ***************/
	public void OnCollisionEnter(Collision other)
	{
		// Each object is counted once, so a single exit is enough to clear it.
		if(collidingObjects.Contains(other.transform.gameObject))
		{
			Debug.Log("GunModelPart OnCollision Enter: Object is already colliding, ignoring");
			return;
		}
		
		GunModelPart gunMod = other.transform.gameObject.GetComponent<GunModelPart>();
		if(gunMod == null)
		{
			Debug.Log("GunModelPart OnCollision Enter: collision with something that is not a gun model part?");
			return;
		}
		
		if (!ignoreCollisions)
		{
	 		Debug.Log("[GunModelPart] OnCollisionEnter " + name);
			
			GameObject owner = transform.gameObject;
			// first check to see if we are a sibling or parent or child of the colliding object
			if (owner != null)
			{
				Transform collideTransform = other.transform;
				
				// check siblings
				GunModelPart parentPart = GetParentPart();
				if (parentPart != null)
				{
					GameObject parentObject = parentPart.transform.gameObject;
					if (parentObject != null)
					{
						if (parentObject.transform == collideTransform)
						{
							return;
						}
						
						foreach (MeshCollider parentMeshCollider in parentPart.meshColliders)
						{
							if (parentMeshCollider.gameObject.transform == collideTransform)
							{
								return;
							}
						}
					}
				}
				
				// check children
				Transform[] children = owner.GetComponentsInChildren<Transform>(true);
				foreach (Transform child in children)
				{
					if (child == collideTransform)
					{
						return;
					}
				}
				
				// check scope rules
				ScopeGroup scopeGroup = gunMod.scopeGroup;
				// The scope group is taken from the other part, and the rules only apply when that
				// group contains the other object.
				if (scopeGroup && scopeGroup.Contains(other.gameObject) && scopeGroup.ShouldIgnoreCollision(gameObject, other.gameObject))
				{
					return;
				}
			}
			
			collidingObjects.Add(other.transform.gameObject);
			CollidingPart(true);
		}
	}
	
	public void OnCollisionExit(Collision other)
	{
		Debug.Log("[GunModelPart] OnCollisionExit " + name);
		RemoveCollision(other.transform.gameObject);
	}

	// used to manual call removal of a collider (e.g. canceling animation explode)
	public void RemoveCollision(GameObject _collider)
	{
		// The highlight is removed only once the last colliding object is gone.
		if (collidingObjects.Count <= 0)
		{
			return;
		}
		
		collidingObjects.Remove(_collider);
		if (collidingObjects.Count == 0)
		{
			CollidingPart(false);
		}
	}

	/***************
	 * MESH COLLIDERS
	 **************/
	public void EnableMeshColliders(bool _enabled)
	{
		if (meshColliders == null)
			return;
		
		foreach (MeshCollider _collider in meshColliders)
		{
			_collider.enabled = _enabled;
		}
	}
	
	// is the passed mesh collider part of this gun model part?
	public bool MeshColliderHit(MeshCollider _meshCollider)
	{
		if (_meshCollider == null)
			return false;
		
		// meshColliders stays null until GetMeshColliders has run, and this loop throws before
		// then.
		foreach (MeshCollider _collider in meshColliders)
		{
			if (_collider == _meshCollider)
				return true;
		}
		
		return false;
	}
	
	// return a bounds that covers the entire mesh renderers of the part
	public Bounds GetBounds()
	{
		Renderer[] meshRenderers = GetComponentsInChildren<Renderer>();
		// The bounds start as a zero-size box at the part's origin, so the origin is always
		// included even when the renderers are somewhere else.
		Bounds _bounds = new Bounds(transform.position, Vector3.zero);
		foreach (Renderer render in meshRenderers)
		{
			_bounds.Encapsulate(render.bounds);
		}
		return _bounds;
	}
	
	// return a bounds that covers the entire mesh renderers of the part but not the parts of our children
	public Bounds GetBoundsNoChildren()
	{
		Bounds bounds = new Bounds(transform.position, Vector3.zero);
		BoundsRecurse(transform, ref bounds);
		return bounds;
	}
	private void BoundsRecurse(Transform _trans, ref Bounds _bound)
	{
		// don't recurse into mount points belonging to children
		if(_trans.name.StartsWith("MNT_"))
		{
			return;
		}
		
		Renderer render = _trans.GetComponent<Renderer>();
		if(render)
		{
			_bound.Encapsulate(render.bounds);
		}
		
		for(int i=0; i<_trans.childCount; i++)
		{
			BoundsRecurse(_trans.GetChild(i), ref _bound);
		}
	}
	
	/// <summary>
	/// A special cloning type of function that will return all the model parts from a bundle.
	/// This will result in a single gun model part with a bundleID and several sub parts in the bundlePart.childrenGunModelParts
	/// </summary>
	/// <param name="_bundle"></param>
	/// <param name="_bundlePart"></param>
	/// <returns></returns>
	public static GunModelPart LoadFromBundlePart(BundleInformation _bundle, BundlePart _bundlePart)
	{
		if (_bundle == null || _bundlePart == null)
			return null;
		
		Debug.Log("[GunModelPart] LoadFromBundlePart Index " + _bundlePart.index + " " + _bundlePart.id + " Bundle:" + _bundle.displayName);

		
		// grab bundle & part ids
		int _index = _bundlePart.index;
		int _partId = _bundlePart.id;

		PartInformation partInformation = PartInformation.GetPartInformation(_partId);

		if (partInformation == null)
		{
			Debug.LogWarning("[GunModelPart] Invalid Part id: " + _partId);
			return null;
		}

		// create a game object in the scene
		GameObject go = new GameObject("GunModelPart_" + _index);
		if (go == null)
		{
			Debug.LogWarning("[GunModelPart] Could not create GameObject for GunModelPart_" + _index);
			return null;
		}
		
		GunModelPart gunModPart = go.AddComponent<GunModelPart>();
		if (gunModPart == null)
		{
			Debug.LogWarning("[GunModelPart] Could not create GunModelPart for GunModelPart_" + _index);
			return null;
		}

		gunModPart.uniqueIndex = _index;
		gunModPart.SetPartInfo (partInformation, true);
		gunModPart.GenerateName();
		gunModPart.isFlipped = _bundlePart.flipped;

		// A scratch part skips colour and camo. Otherwise colour wins over camo.
		if (_bundlePart.scratch)
		{
			gunModPart.isScratchPart = true;
		}
		else if (_bundlePart.colorSwatch != null)
		{
			gunModPart.SetColor(_bundlePart.colorSwatch, false);
		}
		else if (_bundlePart.camoSwatch != null)
		{
			gunModPart.SetCamo(_bundlePart.camoSwatch, _bundlePart.camoScale, false);
		}
		
		gunModPart.currentAnimation = _bundlePart.initialAnimation;
		
		gunModPart.partOfBundle = _bundle;

		return gunModPart;
	}

	/// <summary>
	/// Load a general type of gun from an XML subnode
	/// </summary>
	/// <param name="_node"></param>
	/// <returns></returns>
	public static GunModelPart LoadFromXMLNode(XmlNode _node)
	{
		if(_node.Attributes["index"]==null || _node.Attributes["id"]==null)
		{
			Debug.LogWarning("[GunModelPart] Part node does not contain a valid index or part id");
			return null;
		}
		
		Debug.Log("[GunModelPart] LoadFromXMLNode Index " + _node.Attributes["index"].Value + " " + _node.Attributes["id"].Value);
		
		// grab bundle & part ids
		int _index = int.Parse(_node.Attributes["index"].Value);
		int _partId = int.Parse(_node.Attributes["id"].Value);
		PartInformation _partInformation = PartInformation.GetPartInformation(_partId);

		if (_partInformation == null)
		{
			Debug.LogWarning("[GunModelPart] Invalid Part id: " + _partId);
			return null;
		}

		// create a game object in the scene
		GameObject go = new GameObject("GunModelPart_" + _index);
		if (go == null)
		{
			Debug.LogWarning("[GunModelPart] Could not create GameObject for GunModelPart_" + _index);
			return null;
		}
		
		GunModelPart gunModPart = go.AddComponent<GunModelPart>();
		if (gunModPart == null)
		{
			Debug.LogWarning("[GunModelPart] Could not create GunModelPart for GunModelPart_" + _index);
			return null;
		}

		gunModPart.uniqueIndex = _index;
		gunModPart.SetPartInfo (_partInformation, true);
		gunModPart.GenerateName();
		
		// if there is a bundle
		if(_node.Attributes["bundleId"] != null)
		{
			// if we did not succeed in the bundleId parsing let the user know
			int _bundleId = -1;
			// Only positive bundle ids are looked up. Any other value leaves the part without a
			// bundle and logs a warning.
			if (int.TryParse(_node.Attributes["bundleId"].Value, out _bundleId) && _bundleId > 0)
			{
				BundleInformation _bundle = BundleInformation.GetBundleInformation(_bundleId);
				if (_bundle != null)
				{
					gunModPart.partOfBundle = _bundle;
				}
			}
			if (gunModPart.partOfBundle == null)
			{
				Debug.LogWarning("[GunModel] Failed to parse or find bundle id " + _node.Attributes["bundleId"].Value);
			}
		}
		
		// if there is color overriden
		if(_node.Attributes["colorId"] != null)
		{
			int _colorId = -1;
			if (int.TryParse(_node.Attributes["colorId"].Value, out _colorId))
			{
				ColorSwatch _color = Swatches.GetColorSwatch(_colorId);
				if (_color != null)
				{
					gunModPart.SetColor(_color, false);
				}
			}
		}

		// if there is camo overriden
		if(_node.Attributes["camoId"] != null && _node.Attributes["camoScale"] != null)
		{
			int _camoId = -1;
			float _camoScale = 0;
			if (int.TryParse(_node.Attributes["camoId"].Value, out _camoId) && float.TryParse(_node.Attributes["camoScale"].Value, out _camoScale))
			{
				CamoSwatch _camo = Swatches.GetCamoSwatch(_camoId);
				if (_camo != null)
				{
					gunModPart.SetCamo(_camo, _camoScale, false);
				}
			}
		}
		
		if(_node.Attributes["initialAnimation"] != null)
		{
			gunModPart.currentAnimation = _node.Attributes["initialAnimation"].Value;
		}

		return gunModPart;
	}
}
