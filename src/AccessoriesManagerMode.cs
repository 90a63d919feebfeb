/*
 * Runs the accessories screen as a Mode. It turns the current gun between a sorted set of view
 * yaws, lets the user click, drag and drop accessory parts, and routes UI events to detach, trash,
 * flip, copy or open part-selection modes. GetRotations collects every mount point and the view
 * stops, SetActiveMountPoints keeps only the mount points facing the current stop, and
 * SetFloatAreaMountPoints lists the mount points of loose parts in the float area. Update drags
 * the held part, previewing nearby mounts, and on release uses FindBestMountPoint to attach, lock,
 * trash or float it. Nearly every change to the part tree is followed by
 * SetActiveMountPoints(true) and SetFloatAreaMountPoints, so both mount lists match the new tree.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Enter and Resume set the state to Active, Suspend sets it to Suspended and Exit to Exitting.
/// CanExit refuses unless the state is Active.
/// </summary>
public class AccessoriesManagerMode : Mode
{
	/// <summary>
	/// Camera settings entry applied by SetInitialCamera before the orbit target is set to the gun
	/// node.
	/// </summary>
	private const string initialCameraName = "Cam_AccessoriesManager";
	private const string initialSceneName = "AccessoriesManager_Scene";
	/// <summary>
	/// Shown only while partInfoPart is set; Update sets its hidden flag every frame.
	/// </summary>
	private const string infoSceneName = "AccessoriesManagerInfo_Scene";
	/// <summary>
	/// Loaded on demand by ToggleAddScene; addScene holds it while it is loaded and is null
	/// otherwise.
	/// </summary>
	private const string addSceneName = "AccessoriesManagerAdd_Scene";
	
	/// <summary>
	/// These three elements are hidden or shown together by InitRotateUI.
	/// </summary>
	private const string rotateUpButtonName = "AccessoriesManager_But_Up";
	private const string rotateDownButtonName = "AccessoriesManager_But_Down";
	private const string rotateBackgroundName = "AccessoriesManager_Circle";

	/// <summary>
	/// Shown by CanExit when loose parts remain in the float area; answering Yes destroys them and
	/// exits the mode.
	/// </summary>
	private const string backPromptMessage = "RETURN HOME AND\nDELETE UNATTACHED PARTS?";
	private const string addScopeMountToScopeMessage = "Add a scope mount?";
	
	/// <summary>
	/// Sorted, distinct view yaws in degrees, built by GetRotations. Each mount yaw adds itself and
	/// its opposite, e.g. a mount at 270 adds 90 and 270.
	/// </summary>
	private List<float> rotations = new List<float>();
	/// <summary>
	/// Yaw that Update lerps the gun toward; always set as 360 minus rotation.
	/// </summary>
	private Quaternion targetRotation = Quaternion.identity;
	
	private UIScene AccessoriesScene = null;
	private UIScene InfoScene = null;
	private UIScene addScene = null;
	/// <summary>
	/// Group value last chosen by ToggleAddSceneAccessoryGroup, null when no group is open. It is
	/// compared with Equals, so choosing the same group again closes it.
	/// </summary>
	private string showingAddSceneGroup = null;
	
	/// <summary>
	/// Info-scene widgets found by LoadUI. RotateGun, Update and the events show or hide the four
	/// buttons to match the selected part.
	/// </summary>
	private UIElement selectedPartNameUI = null;
	private UIElement detachButtonUI = null;
	private UIElement mountButtonUI = null;
	private UIElement copyButtonUI = null;
	private UIElement rotateButtonUI = null;

	/// <summary>
	/// Current view stop, one of the values in rotations, or 0 when there are none. RotateGun finds
	/// its neighbours by an exact IndexOf match.
	/// </summary>
	private float rotation = 0.0f;
	/// <summary>
	/// True while Update is still lerping the gun toward targetRotation.
	/// </summary>
	private bool rotatingGun = false;
	private Transform accessoriesFloatAreaTransform = null;
	/// <summary>
	/// Screen rectangles of the drop zones captured by LoadUI. They are tested against a mouse
	/// point whose y is measured down from the top of the screen.
	/// </summary>
	private Rect trashBoundingBox = new Rect();
	private Rect backPackBoundingBox = new Rect();
	private Rect floatAreaTopBoundingBox = new Rect();
	private Rect floatAreaBottomBoundingBox = new Rect();
	
	/// <summary>
	/// Set when a drag starts. screenPoint keeps the part's screen depth and heldOffset the gap
	/// between the part and the cursor's world point at that depth, so the grabbed spot stays under
	/// the cursor.
	/// </summary>
	private Vector3 screenPoint = Vector3.zero;
	private Vector3 heldOffset = Vector3.zero;
	private Transform heldTransform = null;
	/// <summary>
	/// Three lists: all mount points on the gun's parts, the subset facing the current view, and
	/// those on loose float-area parts. FindBestMountPoint searches only the last two.
	/// </summary>
	private List<MountInformation> allMountPoints = new List<MountInformation>();
	private List<MountInformation> activeMountPoints = new List<MountInformation>();
	private List<MountInformation> floatAreaActiveMountPoints = new List<MountInformation>();
	/// <summary>
	/// Part being dragged. It is set together with heldTransform on a click and cleared on mouse
	/// release, in Suspend and in RotateGun.
	/// </summary>
	public static GunModelPart heldPart = null;

	public AccessoriesManagerMode()
		: base( ModeType.AccessoriesManager )
	{
	}
	
	// this holds the current part which is displaying info - set in Update by mouse input if the top part in a stack of parts is a "part" part
	public static GunModelPart partInfoPart = null;
	
	// Enter()
	// We're starting the mode for the first time
	public override void Enter()
	{
		base.Enter();
		
		Debug.Log( "[AccessoriesManagerMode] Enter()" );
		
		SetInitialCamera();
		
		LoadUI();
		
		// The float area holds loose parts. If it is missing, the error is logged and
		// ExitCurrentMode(true) is called.
		accessoriesFloatAreaTransform = SceneUtils.GetAccessoriesFloatAreaTransform();
		
		if (accessoriesFloatAreaTransform == null)
		{
			Debug.LogError( "[AccessoriesManagerMode] - Failed to get accessories float area transform" );
			ModeManager.ExitCurrentMode(true);
		}

		// GetRotations sets rotation to the smallest stop and fills allMountPoints. It must
		// therefore run before targetRotation is set and before SetActiveMountPoints, which reuses
		// that list without repopulating it.
		GetRotations();

		// Gun colliders stay off here; SetActiveMountPoints switches on only the colliders of
		// parts under facing mount points.
		GunModel.currentGun.EnableMeshColliders(false);
		// Stop 90 gives a target yaw of 270 and stop 0 gives 360; Update lerps the gun there.
		targetRotation = Quaternion.Euler( new Vector3(0, 360.0f-rotation, 0) );
		rotatingGun = true;

		// setup mount points to start
		SetActiveMountPoints();
		
		// Needs AccessoriesScene, so it runs after LoadUI.
		InitRotateUI();
		
		state = ModeState.Active;
	}

	// Suspend()
	// We're suspending the mode to either enter a menu mode or the next mode
	public override void Suspend( ModeType _nextModeType )
	{
		Debug.Log( "[AccessoriesManagerMode] Suspend()" );
		
		// Clears selection and drag state so nothing stays held across modes.
		partInfoPart = null;
		heldPart = null;
		heldTransform = null;
		
		// if not entering a mode which makes use of the float area (ie entering add accessory mode from the backpack)
		if (_nextModeType != ModeType.AccessoriesPartSelect)
		{
			// re-orient gun pointing forwards
			GunModel.currentGun.transform.localRotation = Quaternion.identity;
			// disable float area so we can add any held part
			accessoriesFloatAreaTransform.gameObject.SetActiveRecursively(false);
		}
		
		// Outside AccessoriesPartSelect the float area has just been deactivated. The gun's own
		// colliders and rigid bodies are turned off in every case.
		GunModel.currentGun.EnableMeshColliders(false);
		GunModel.currentGun.AddRigidBodies( false );
		
		// Unloading also drops any open add scene and group.
		UnloadUI();
		
		state = ModeState.Suspended;
	}

	// Resume()
	// We're going back in to the mode from another mode
	public override void Resume( ModeType _previousModeType )
	{
		Debug.Log( "[AccessoriesManagerMode] Resume()" );
		
		SetInitialCamera();
		
		// Reactivated because Suspend deactivated it unless the next mode was
		// AccessoriesPartSelect.
		accessoriesFloatAreaTransform.gameObject.SetActiveRecursively(true);
		
		// reenable all mesh colliders
		GunModelPart[] parts = accessoriesFloatAreaTransform.GetComponentsInChildren<GunModelPart>();
		// Parts flagged BeingDestroyed are skipped, so they do not get colliders or rigid bodies
		// back.
		foreach (GunModelPart p in parts)
		{
			if (p.BeingDestroyed)
				continue;
			
			p.EnableMeshColliders( true );
			p.AddRigidBody( true );
		}
		
		// Rebuilt from the float area's current children.
		SetFloatAreaMountPoints();
		
		// disable gun mesh colliders
		GunModel.currentGun.EnableMeshColliders(false);
		
		// The stop chosen before suspending is reused, and the gun is set straight to it instead
		// of lerping from forward.
		targetRotation = Quaternion.Euler( new Vector3(0, 360.0f-rotation, 0) );
		GunModel.currentGun.transform.localRotation = targetRotation;
		rotatingGun = true;

		// setup mount points to start
		SetActiveMountPoints();
		
		// LoadUI fills the name label from partInfoPart, which Suspend cleared, so the label comes
		// back empty.
		LoadUI();
		
		InitRotateUI();
		
		state = ModeState.Active;
	}
	
	// CanExit()
	// This is called before Exit()
	//
	// if any parts are in float area - ask whether to return home and delete the unattached parts
	public override bool CanExit()
	{
		Debug.Log( "[AccessoriesManagerMode] CanExit()" );
		
		// A suspended or exiting mode never permits exit.
		if (state != ModeState.Active)
			return false;

		// get all children of the float area
		GunModelPart[] parts = accessoriesFloatAreaTransform.GetComponentsInChildren<GunModelPart>();
		// An empty float area lets the exit go through at once.
		if (parts.Length == 0)
			return true;

		// With loose parts left, the exit waits on the prompt. The answer returns as
		// ConfirmBoxResult, where Yes destroys those parts and calls ExitCurrentMode.
		UIManager.DisplayConfirmationScene( backPromptMessage, null );

		return false;
	}
	
	// Exit()
	// We're completely exiting the mode
	public override void Exit()
	{			
		base.Exit();
		
		Debug.Log("[AccessoriesManagerMode] Exit()" );
		
		state = ModeState.Exitting;
		
		// re-orient gun pointing forwards
		GunModel.currentGun.transform.localRotation = Quaternion.identity;
		GunModel.currentGun.EnableMeshColliders(false);
		GunModel.currentGun.AddRigidBodies( false );
		
		UnloadUI();
		
		// Dropped so that a later Enter looks the float area up again.
		accessoriesFloatAreaTransform = null;
	}
	
	/// <summary>
	/// Places the camera from its settings entry, pans it to z -5, orbits it around the gun node
	/// and snaps it to that target.
	/// </summary>
	public void SetInitialCamera()
	{
		CameraManager.SetTargetFromCameraSettings( initialCameraName );
		CameraManager.ZPanAndZoom( new Vector3(0, 0, -5) );
		CameraManager.SetOrbitTargetFromTransform( SceneUtils.GetGunModelNodeTransform() );
		CameraManager.SnapToTarget( true );
	}
	
	protected override void LoadUI()
	{
		// Both scenes load together; UnloadUI unloads them by the same names.
		AccessoriesScene = UIManager.LoadScene( initialSceneName );
		InfoScene = UIManager.LoadScene( infoSceneName );
		
		// Counts the drop-zone elements found. Each of the four names is expected once, so any
		// other total triggers the warning below.
		int numGood = 0;
		// get the screen bounding box for the bins
		foreach (SceneElementInformation element in AccessoriesScene.elements)
		{
			UIElement ele = element.element;
			switch (ele.name)
			{
			case "AccessoriesPartSelect_Trash":
				trashBoundingBox = ele.GetScreenBoundingBox();
				numGood++;
				Debug.Log( "[AccessoriesManagerMode] trashBoundingBox:" + trashBoundingBox );
				break;
				
			case "BackPack":
				backPackBoundingBox = element.element.GetScreenBoundingBox();
				numGood++;
				Debug.Log( "[AccessoriesManagerMode] backPackBoundingBox:" + backPackBoundingBox );
				break;
				
			case "AccessoriesManager_FloatAreaTop":
				floatAreaTopBoundingBox = element.element.GetScreenBoundingBox();
				numGood++;
				Debug.Log( "[AccessoriesManagerMode] floatAreaTopBoundingBox:" + floatAreaTopBoundingBox );
				break;
				
			case "AccessoriesManager_FloatAreaBottom":
				floatAreaBottomBoundingBox = element.element.GetScreenBoundingBox();
				numGood++;
				Debug.Log( "[AccessoriesManagerMode] floatAreaBottomBoundingBox:" + floatAreaBottomBoundingBox );
				break;
			}
		}

		foreach (SceneElementInformation element in InfoScene.elements)
		{
			UIElement ele = element.element;

			// Info elements are matched on the piece after the first underscore, e.g.
			// Info_TweakSelectedMount gives TweakSelectedMount. Names with no underscore are
			// skipped.
			string[] elementNameArray = element.element.name.Split('_');
			if (elementNameArray.Length <= 1)
				continue;
			switch (elementNameArray[1])
			{
			case "TweakSelectedBox":
				// Only a text element with dynamic text becomes the name label. It is filled from
				// partInfoPart, or emptied when nothing is selected.
				if (ele.hasText && ele.dynamicText)
				{
					selectedPartNameUI = ele;

					if (partInfoPart != null)
					{
						selectedPartNameUI.SetDynamicText(partInfoPart.partInfo.displayName);
					}
					else
					{
						selectedPartNameUI.SetDynamicText(string.Empty);
					}
				}
				break;
				
			case "TweakSelectedDetach":
				detachButtonUI = ele;
				break;
				
			case "TweakSelectedMount":
				mountButtonUI = ele;
				break;
				
			case "TweakSelectedCopyPart":
				copyButtonUI = ele;
				break;
				
			case "TweakSelectedRotate":
				rotateButtonUI = ele;
				break;
			}
		}
		
		// if got back the four bounding boxes we expect
		if (numGood != 4)
		{
			Debug.LogWarning( "[AccessoriesManagerMode] Failed to find required ui scene elements in " + AccessoriesScene.name );
		}
	}
	
	protected override void UnloadUI()
	{				
		UIManager.UnloadScene( initialSceneName );
		UIManager.UnloadScene( infoSceneName );
		
		// The add scene is unloaded only if it is loaded, and its open group is forgotten either
		// way.
		if (addScene != null)
		{
			UIManager.UnloadScene( addSceneName );
		}
		addScene = null;
		showingAddSceneGroup = null;
	}
	
	bool MouseInUI()
	{
		// Only the add scene counts as UI here; when it is not loaded, every click reaches the
		// raycast in Update.
		if (addScene != null)
		{
			return addScene.MouseHoverInScene();
		}	
		
		return false;
	}
	
	/// <summary>
	/// One mount point on a part, with its yaw and, for rail mounts, the rail type. An empty type
	/// marks a plain accessory mount point.
	/// </summary>
	private class MountInformation
	{
		public Transform mountPoint;
		public GunModelPart modelPart;
		public float rotation;
		public string railMountPointType;
		
		public MountInformation(Transform _mountPoint, GunModelPart _modelPart, string _railMountPointType)
		{
			mountPoint = _mountPoint;
			modelPart = _modelPart;
			railMountPointType = _railMountPointType;
			// The initial yaw is the sum of the mount's and the part's local yaws, e.g. 90 + 180 =
			// 270. GetRotations reads this value before any UpdateRotation.
			rotation = 	mountPoint.localEulerAngles.y + modelPart.transform.localEulerAngles.y;
		}

		public void UpdateRotation(Quaternion rotationAdjustment)
		{
			if (mountPoint == null)
				return;
			
			// Recomputed as the world yaw of the mount after rotationAdjustment is applied.
			// SetActiveMountPoints passes the inverse of the root part's rotation, giving a yaw
			// relative to the root.
			rotation =  ( rotationAdjustment * mountPoint.rotation ).eulerAngles.y;

			if (rotation >= 360.0f)
				rotation -= 360.0f;
		}

		public bool AlwaysOn()
		{
			// mount points on the stock are always used unless the stock has a parent (which would be a receiver with a mount point on the bottom)
			if (mountPoint.name.EndsWith("Stock") && (modelPart.parentPart == null))
			{
				return true;
			}
			
			return false;
		}

	}
	
	/// <summary>
	/// Rebuilds allMountPoints from every gun part's accessory and rail mount points, then derives
	/// the view stops from their yaws.
	/// </summary>
	private void GetRotations()
	{
		allMountPoints.Clear();
		rotations.Clear();
		foreach (GunModelPart part in GunModel.currentGun.parts)
		{
			if (part == null)
				continue;
			
			// add mount points for the current set of gun parts
			if (part.accessoryMountPoints != null)
			{
				foreach (Transform mountPoint in part.accessoryMountPoints)
				{
					allMountPoints.Add( new MountInformation(mountPoint, part, string.Empty) );
				}
			}
			
			if (part.rails != null)
			{
				foreach (RailInformation rail in part.rails)
				{
					if (rail == null || rail.mountPoints == null)
						continue;
					
					foreach (Transform mountPoint in rail.mountPoints)
					{
						allMountPoints.Add( new MountInformation(mountPoint, part, rail.type) );
					}
				}
			}
		}
		
		foreach (MountInformation mp in allMountPoints)
		{
			// A yaw of 180 or more is folded down by 180, and both the folded value and its
			// opposite are added. Yaws 270 and 90 therefore both give the pair 90 and 270.
			float rotVal = mp.rotation;
			if (rotVal >= 180)
			{
				rotVal -= 180;
			}
			
			float rotVal2 = rotVal + 180;
			
			// add rotation only if isn't in the list
			if (!rotations.Contains(rotVal))
			{
				rotations.Add( rotVal );
			}
			
			if (!rotations.Contains(rotVal2))
			{
				rotations.Add( rotVal2 );
			}
		}
		
		// Sorted ascending, so RotateGun steps through the stops in yaw order and the first stop
		// is the smallest. With no mount points the view stays at 0.
		rotations.Sort();
		
		if (rotations.Count != 0)
		{
			rotation = rotations[0];
		}
		else
		{
			rotation = 0.0f;
		}
	}
	
	private void InitRotateUI()
	{
		// Each mount point adds two distinct stops, so a count of 1 or less means the gun has no
		// mount points and the arrows are hidden.
		bool hide = rotations.Count <= 1;
		
		foreach (SceneElementInformation element in AccessoriesScene.elements)
		{
			switch (element.element.name)
			{
				case rotateBackgroundName:
				case rotateUpButtonName:
				case rotateDownButtonName:
					element.element.hidden = hide;
					break;
			}
		}
	}
	
	/// <summary>
	/// Recomputes activeMountPoints for the current stop and turns colliders and rigid bodies on
	/// for parts under facing mounts and off for the rest. Pass true after the part tree changes so
	/// allMountPoints is rebuilt first.
	/// </summary>
	public void SetActiveMountPoints( bool _repopulateAllMountPointsList = false )
	{
		if (_repopulateAllMountPointsList)
		{
			allMountPoints.Clear();
			
			foreach (GunModelPart part in GunModel.currentGun.parts)
			{
				if (part == null)
					continue;

				if (part.accessoryMountPoints != null)
				{
					foreach (Transform mountPoint in part.accessoryMountPoints)
					{
						allMountPoints.Add( new MountInformation(mountPoint, part, string.Empty) );
					}
				}
				
				if (part.rails != null)
				{
					foreach (RailInformation rail in part.rails)
					{
						if (rail == null || rail.mountPoints == null)
							continue;
						
						foreach (Transform mountPoint in rail.mountPoints)
						{
							allMountPoints.Add( new MountInformation(mountPoint, part, rail.type) );
						}
					}
				}
			}
		}
		
		activeMountPoints.Clear();
		
		// The opposite stop also counts, e.g. rotation 270 gives 90, so both sides of a mount axis
		// are active together.
		float rotVal = rotation + 180;
		if (rotVal >= 360)
		{
			rotVal -= 360;
		}
		
		// activeMountPoints is already cleared, so with no gun or root part the list stays empty.
		if (GunModel.currentGun == null || GunModel.currentGun.rootPart == null)
			return;

		// Removes the root part's world rotation from each mount's rotation before comparing yaws.
		Quaternion inverse = Quaternion.Inverse( GunModel.currentGun.rootPart.transform.rotation );
		foreach (MountInformation mp in allMountPoints)
		{
			if (mp == null || mp.mountPoint == null)
				continue;
			
			// Parts parented under this mount transform; their colliders are set below.
			GunModelPart[] gunModelParts = mp.mountPoint.GetComponentsInChildren<GunModelPart>();
			
			bool enableColliders = false;
		
			mp.UpdateRotation(inverse);
			
			// A mount point is active if its recomputed yaw is within 0.01 degrees of a view stop,
			// which sums local yaws, or if AlwaysOn holds.
			if (mp.AlwaysOn() || Mathf.Abs(Mathf.DeltaAngle(mp.rotation, rotation)) < 0.01f || Mathf.Abs(Mathf.DeltaAngle(mp.rotation, rotVal)) < 0.01f)
			{
				enableColliders = true;
				
				activeMountPoints.Add(mp); // cache active mount points
			}
			
			// Parts under inactive mount points lose their colliders and rigid bodies, so raycast
			// clicks reach only parts on facing mounts.
			foreach (GunModelPart gunModelPart in gunModelParts)
			{
				gunModelPart.EnableMeshColliders( enableColliders );
				gunModelPart.AddRigidBody( enableColliders );
			}
		}
	}
	
	/// <summary>
	/// Rebuilds floatAreaActiveMountPoints from scratch with every accessory and rail mount point
	/// on parts anywhere under the float area. This lets loose parts serve as mount targets in
	/// FindBestMountPoint.
	/// </summary>
	public void SetFloatAreaMountPoints()
	{
		floatAreaActiveMountPoints.Clear();
		
		GunModelPart[] gunModelParts = accessoriesFloatAreaTransform.GetComponentsInChildren<GunModelPart>();
			
		foreach (GunModelPart gunModelPart in gunModelParts)
		{
			if (gunModelPart == null)
				continue;
			
			if (gunModelPart.accessoryMountPoints != null)
			{
				foreach (Transform mountPoint in gunModelPart.accessoryMountPoints)
				{
					floatAreaActiveMountPoints.Add(new MountInformation(mountPoint, gunModelPart, string.Empty));
				}
			}

			if (gunModelPart.rails != null)
			{
				foreach (RailInformation rail in gunModelPart.rails)
				{
					if (rail == null || rail.mountPoints == null)
						continue;
					
					foreach (Transform mountPoint in rail.mountPoints)
					{
						floatAreaActiveMountPoints.Add( new MountInformation(mountPoint, gunModelPart, rail.type) );
					}
				}
			}
		}
	}
	
	// RotateGun()
	// step to the previous or next view rotation
	private void RotateGun( bool _up )
	{
		// With stops 0, 90, 180, 270, stepping down from 270 wraps to 0 and stepping up from 0
		// wraps to 270.
		int i = rotations.IndexOf( rotation );

		if (!_up)
		{
			i++;
			if (i >= rotations.Count)
			{
				i = 0;
			}
		}
		else
		{
			i--;
			if (i < 0)
			{
				i = rotations.Count-1;
			}
		}
		
		rotation = rotations[i];			
		
		targetRotation = Quaternion.Euler( new Vector3(0, 360.0f-rotation, 0) );
		rotatingGun = true;
		// Mount points are switched for the new stop at once, before the gun finishes turning.
		SetActiveMountPoints();
		
		// Selection and drag are dropped because the selected part may now face away.
		partInfoPart = null;
		heldPart = null;
		heldTransform = null;
		
		// hide the button scene elements until the rotation is done
		detachButtonUI.hidden = true;
		mountButtonUI.hidden = true;
		copyButtonUI.hidden = true;
		rotateButtonUI.hidden = true;
	}
	
	// Update()
	// Update called when we're in Active state
	public override void Update()
	{	
		// smoothly rotate gun
		if (rotatingGun)
		{
			// A lerp factor of deltaTime times 10 eases toward the target, covering about a tenth
			// of the remaining angle per frame at 100 fps (10 × 0.01).
			GunModel.currentGun.transform.localRotation = Quaternion.Lerp( GunModel.currentGun.transform.localRotation, targetRotation, Time.deltaTime * 10.0f );
			
			// When the yaw reads within 0.01 of rotation, the gun is snapped to targetRotation and
			// rotatingGun is cleared; until then the lerp continues each frame.
			if (Mathf.Abs(GunModel.currentGun.transform.localRotation.eulerAngles.y - rotation) < 0.01f)
			{
				rotatingGun = false;
				GunModel.currentGun.transform.localRotation = targetRotation;
			}
		}
		
		// show/hide info box for selected part
		if (partInfoPart == null)
		{
			// The info scene follows the selection every frame.
			InfoScene.hidden = true;
		}
		else
		{
			InfoScene.hidden = false;
		}
		
		// Three exclusive input cases: dragging while the button is held, picking on the press,
		// and dropping once the button is up with a part still held.
		if (heldTransform != null && InputManager.leftMouseButton.down)
		{
			// Keeps the grab depth from screenPoint so the part moves in a plane facing the
			// camera, shifted by heldOffset.
			Vector3 curScreenPoint = new Vector3( InputManager.mousePosition.x, InputManager.mousePosition.y, screenPoint.z );	
			Vector3 curPosition = Camera.main.ScreenToWorldPoint( curScreenPoint ) + heldOffset;
			heldTransform.position = curPosition;

			Transform mount = null;
			GunModelPart part = null;
			// Uses the part's full mountPointName as the name filter while dragging.
			float sqrPartDist = FindBestMountPoint( heldPart, out mount, out part, null, heldPart.partInfo.mountPointName );
			
			// Within squared distance 5 in the y-z plane, the part takes the mount's rotation as a
			// preview. Attaching on release needs a squared distance under 1.
			if (sqrPartDist < 5.0f)
			{
				heldTransform.rotation = mount.rotation;
				// A flipped part keeps a 180 degree roll on top of the mount's rotation.
				if (heldPart.isFlipped)
				{
					heldTransform.localRotation = Quaternion.Euler(heldTransform.localRotation.eulerAngles.x, heldTransform.localRotation.eulerAngles.y, 180);
				}
			}
			
			ScopeGroup scopeGroup = heldPart.scopeGroup;
			if (scopeGroup)
			{
				// The scope group moves its members along with the held part.
				scopeGroup.UpdateMove(heldTransform);
			}
		}
		else if (InputManager.leftMouseButton.justDown && !MouseInUI() )
		{
			// A press over the add scene is ignored; otherwise the ray picks the first collider
			// hit.
			RaycastHit hit = new RaycastHit();
			Ray ray = Camera.main.ScreenPointToRay( InputManager.mousePosition );
			
			// select the clicked accessory part and pick it up if it isn't locked to a parent
			if (Physics.Raycast(ray, out hit))
			{
				Debug.Log( "[AccessoriesManagerMode] Clicked on " + hit.transform.gameObject.name );
				
				// Walks up from the hit collider through its parents. The first accessory part
				// found becomes the selection, and the first unlocked accessory is picked up,
				// which ends the walk.
				Transform t = hit.transform;
				GunModelPart realTopPart = hit.transform.gameObject.GetComponent<GunModelPart>();
				// Selection is cleared before the walk, so a click that finds no accessory leaves
				// nothing selected.
				partInfoPart = null;
				while (t)
				{
					realTopPart = t.gameObject.GetComponent<GunModelPart>();
					
					if (realTopPart && realTopPart.partInfo.isAccessory)
					{						
						// A part locked to a parent whose mount point name starts with MNT_ is
						// unlocked here, so it can be dragged off in the same click.
						if (realTopPart.LockedToParent)
						{
							// unlock currently locked parts
							if (realTopPart.parentPart != null && realTopPart.parentPart.partInfo.mountPointName.StartsWith("MNT_"))
							{
								UnlockFromParent(realTopPart);
							}
						}
						
						// stuff for display
						if (partInfoPart == null)
						{
							partInfoPart = realTopPart;
							selectedPartNameUI.SetDynamicText( partInfoPart.partInfo.displayName );

							// Detach shows when the part or a part below it is locked, copy and
							// rotate always show, and mount shows for mountable categories.
							if (CanBeDetached(partInfoPart))
							{
								detachButtonUI.hidden = false;
							}
							else
							{
								detachButtonUI.hidden = true;
							}

							if (partInfoPart)
							{
								copyButtonUI.hidden = false;
								rotateButtonUI.hidden = false;
							}

							// hide the mount part listing button for parts attached in the mod tree
							if (CanBeMounted(partInfoPart))
							{
								mountButtonUI.hidden = false;
							}
							else
							{
								mountButtonUI.hidden = true;
							}
						}
						
						// we can now switch the locked to parent state, and move the currently locked to parent part
						if (realTopPart.LockedToParent == false)
						{
							// Only an unlocked accessory is held. A locked one is selected, but
							// the walk continues upward to find a movable ancestor.
							heldTransform = t;
							heldPart = heldTransform.GetComponent<GunModelPart>();
							
							if (heldTransform != null)
							{
								// Records the screen depth and cursor offset used by the drag
								// branch above.
								screenPoint = Camera.main.WorldToScreenPoint( heldTransform.position );
								heldOffset = heldTransform.position - Camera.main.ScreenToWorldPoint(new Vector3(InputManager.mousePosition.x, InputManager.mousePosition.y, screenPoint.z));
							}
							
							break;
						}
					}					

					t = t.parent;
				}
				
				// t is null only if the walk reached the top without picking anything up. This
				// also happens when a locked part was only selected.
				if (t == null)
				{
					Debug.LogError( "[AccessoriesManagerMode] Could not find gun model part in " + hit.transform.gameObject.name );
				}
			}
		}
		else if (heldPart != null)
		{			
			// A new token is in our hand, check for trash, and floating bounds, if not, transfer to another mode/part of the mode
			ScopeGroup scopeGroup = heldPart.scopeGroup;
			// A scope group handles its own release. Trash deletes the group; otherwise
			// MouseReleased decides, and when it returns false the float areas are checked.
			if (scopeGroup)
			{
				// UI rectangles measure y from the top, so the mouse y is flipped.
				Vector2 mousePosition = new Vector2( InputManager.mousePosition.x, UIManager.screenHeight-InputManager.mousePosition.y );
				
				if (trashBoundingBox.Contains(mousePosition))
				{
					scopeGroup.DeleteGroup();
					SetActiveMountPoints(true);
					SetFloatAreaMountPoints();
				}
				else if (scopeGroup.MouseReleased(this, heldTransform) == false)
				{				
					CheckFloatAreas(mousePosition, heldPart, scopeGroup);
				}
			}
			else
			{			
				// Optic and light mounts dropped while touching a part of a scope group are added
				// to that group and skip the drop handling below.
				bool mountedOnScope = false;
				
				if (partInfoPart.partInfo.category == Category.GetCategory("MountOptic") || partInfoPart.partInfo.category == Category.GetCategory("MountLight"))
				{
					foreach (GameObject go in partInfoPart.collidingObjects)
					{
						GunModelPart gmp = go.GetComponent<GunModelPart>();
						if (gmp)
						{
							ScopeGroup parentScopeGroup = gmp.scopeGroup;
							if (parentScopeGroup)
							{
								mountedOnScope = true;
								// Only the first touching part that has a scope group receives the
								// mount.
								parentScopeGroup.AddScopeMount(partInfoPart);
								
								// show detach button so we can kill the mount point
								detachButtonUI.hidden = false;

								GunModel.currentGun.CalculateTotalMSRP();
								
								SetActiveMountPoints(true);
								SetFloatAreaMountPoints();
								break;
							}
						}
						else
						{
							Debug.LogError( "Error: null part in the colliding objects list for part " + partInfoPart );
						}
					}
				}
				
				if (!mountedOnScope)
				{
					Vector2 mousePosition = new Vector2( InputManager.mousePosition.x, UIManager.screenHeight-InputManager.mousePosition.y );
					
					Debug.Log( "[AccessoriesManagerMode] released held object at " + mousePosition.x + ", " + mousePosition.y );
				
					// Drop targets are tried in order: trash, backpack, mount-point matching for
					// parts with MountPoint metadata, and otherwise the generic search at the end.
					if (trashBoundingBox.Contains(mousePosition))
					{
						Debug.Log( "[AccessoriesManagerMode] Dropped held object in trash" );
						// The part leaves the gun's part list before it is destroyed, and the
						// price is recomputed.
						GunModel.currentGun.RemovePartRecursive( heldPart );
						GunModel.currentGun.CalculateTotalMSRP();
						heldPart.Destroy();
						SetActiveMountPoints(true);
						SetFloatAreaMountPoints();
					}
					else if (backPackBoundingBox.Contains(mousePosition))
					{
						// Dropping on the backpack only logs; the part stays where it was
						// released.
						Debug.Log( "[AccessoriesManagerMode] Dropped held object in backpack" );
					}
					else if (heldPart.partInfo.GetMetadataValue("MountPoint") != null)
					{						
						string expectedMountPointName = heldPart.partInfo.mountPointName;
						
						// In assets.xml for modular parts, the mount points are defined as multiple entries with commas between them
						// this causes confusion here, so let's split them up and try our best to match one
						if (expectedMountPointName.IndexOf(',') > 0)
						{
							string[] expectedMountPointNameArray = expectedMountPointName.Split(',');
							// Each name in the list is tried in order until one attaches. A name
							// starting with RAIL_ takes the rail path, any other name the lock
							// path.
							foreach (string s in expectedMountPointNameArray)
							{
								expectedMountPointName = s;
								if (expectedMountPointName.StartsWith("RAIL_"))
								{								
									bool mounted = false;
									
									Transform newMount = null;
									GunModelPart newPart = null;
									// Rail mounts reparent the part under the chosen rail slot by
									// name. Attaching needs a squared distance under 1 in the y-z
									// plane.
									float sqrPartDist = FindBestMountPoint( heldPart, out newMount, out newPart, null, expectedMountPointName );
									if (newMount != null)
									{
										Debug.Log( "[AccessoriesManagerMode] best mount point is " + newMount.name + " sqDistance " + sqrPartDist );
									}
									
									if (newMount && sqrPartDist < 1.0f)
									{
										newPart.RemoveChild(heldPart);
										newPart.AddChild(heldPart, newMount.name);

										GunModel.currentGun.CalculateTotalMSRP();
										mounted = true;
									}
									else
									{
										// A miss leaves the part loose: it is removed from any
										// parent part and parented to the float area.
										CheckFloatAreas(mousePosition, heldPart, null);
										if (heldPart.parentPart)
										{
											heldPart.parentPart.RemoveChild(heldPart);
										}
										
										GunModel.currentGun.CalculateTotalMSRP();
										
										heldPart.transform.parent = accessoriesFloatAreaTransform;
									}
									
									// Refreshed after every attempt, so the next name in the list
									// searches the updated mount points.
									SetActiveMountPoints(true);
									SetFloatAreaMountPoints();
									
									if (mounted)
									{
										break;
									}
								}
								else // search for other mount point name
								{
									bool mounted = false;
									
									// look for a valid mount point first
									Transform newMount = null;
									GunModelPart newPart = null;
									float sqrPartDist = FindBestMountPoint( heldPart, out newMount, out newPart, null, expectedMountPointName );
									
									// Non-rail mounts lock the part to the found part through
									// LockToParent, which refreshes the mount lists itself.
									if (sqrPartDist < 1.0f)
									{
										Debug.Log("Found Mount Object " + newPart.name);
										LockToParent( heldPart, newPart );
										
										// A locked part can be detached but is not offered the
										// mount listing.
										detachButtonUI.hidden = false;
										mountButtonUI.hidden = true;
										
										mounted = true;
									}
									else
									{
										CheckFloatAreas(mousePosition, heldPart, null);
									}								
									
									if (mounted)
									{
										break;
									}
								}
							}
						}
						else // single mount point
						{
							Debug.Log( "[AccessoriesManagerMode] Dropped held object - looking for " + expectedMountPointName );
							
							// try to stick onto a valid mount point
							if (expectedMountPointName.StartsWith("RAIL_"))
							{
								// look for a valid mount point first
								Transform newMount = null;
								GunModelPart newPart = null;
								// Same rail attach as the comma-list case, for a single name.
								float sqrPartDist = FindBestMountPoint( heldPart, out newMount, out newPart, null, expectedMountPointName );
								if (newMount != null)
								{
									Debug.Log( "[AccessoriesManagerMode] best mount point is " + newMount.name + " sqDistance " + sqrPartDist );
								}
								
								if (newMount && sqrPartDist < 1.0f)
								{
									newPart.RemoveChild(heldPart);
									newPart.AddChild(heldPart, newMount.name);

									GunModel.currentGun.CalculateTotalMSRP();
								}
								else
								{
									CheckFloatAreas(mousePosition, heldPart, null);
									if (heldPart.parentPart)
									{
										heldPart.parentPart.RemoveChild(heldPart);
									}

									GunModel.currentGun.CalculateTotalMSRP();
									
									heldPart.transform.parent = accessoriesFloatAreaTransform;
								}
								
								SetActiveMountPoints(true);
								SetFloatAreaMountPoints();
							}
							else
							{							
								// look for a valid mount point first
								Transform newMount = null;
								GunModelPart newPart = null;
								// A plain mount name locks on within squared distance 1. A miss
								// only goes to CheckFloatAreas, and the part stays where it was
								// dropped.
								float sqrPartDist = FindBestMountPoint( heldPart, out newMount, out newPart, null, expectedMountPointName );
								
								if (sqrPartDist < 1.0f)
								{
									Debug.Log("Found Mount Object " + newPart.name);
									LockToParent( heldPart, newPart );
									
									detachButtonUI.hidden = false;
									mountButtonUI.hidden = true;
								}
								else
								{
									CheckFloatAreas(mousePosition, heldPart, null );
								}
							}
						}
					}
					else // not a mount point object dropped here
					{
						// if another part is looking for me
						for (int i = 0; i < accessoriesFloatAreaTransform.childCount; ++i)
						{
							// A loose float-area part that names a mount point is locked onto the
							// held part if an empty accessory mount point on the held part has
							// that exact name. That mount must lie within squared distance 1,
							// measured in all three axes here.
							Transform t = accessoriesFloatAreaTransform.GetChild(i);
							GunModelPart floatingPart = t.GetComponent<GunModelPart>();
							if (floatingPart)
							{
								string mountPointName = floatingPart.partInfo.GetMetadataValue("MountPoint");
								
								if (mountPointName != null)
								{
									if (heldPart.accessoryMountPoints != null)
									{
										foreach (Transform transform in heldPart.accessoryMountPoints)
										{
											// do not disturb existing children
											if (transform.childCount == 0 && transform.name == mountPointName)
											{
												Vector3 delta = transform.position - floatingPart.transform.position;
												float sqrDist = delta.sqrMagnitude;

												if (sqrDist < 1.0f)
												{
													Debug.Log("Found Object looking to mount to held object " + floatingPart.name);
													floatingPart.SetParentPart( heldPart, floatingPart.partInfo.mountPointName );
													floatingPart.LockedToParent = true;
													
													detachButtonUI.hidden = false;
													mountButtonUI.hidden = true;
												}
											}
										}
									}
								}
							}
						}
						
						// The held part itself then looks for any eligible mount point, with no
						// name filter.
						string expectedMountPointName = heldPart.partInfo.mountPointName;
						Debug.Log( "[AccessoriesManagerMode] Dropped held object - looking for " + expectedMountPointName );

						// look for a valid mount point first
						Transform newMount1 = null;
						GunModelPart newPart1 = null;
						float sqrPartDist = FindBestMountPoint( heldPart, out newMount1, out newPart1, null, null );
						if (newMount1 != null)
						{
							Debug.Log( "[AccessoriesManagerMode] best mount point is " + newMount1.name + " sqDistance " + sqrPartDist );
						}
									
						// It is attached under that mount by name if within squared distance 1;
						// otherwise it becomes a loose float-area part.
						if (newMount1 && sqrPartDist < 1.0f)
						{
							newPart1.RemoveChild(heldPart);
							newPart1.AddChild(heldPart, newMount1.name);
							GunModel.currentGun.CalculateTotalMSRP();
						}
						else
						{
							CheckFloatAreas(mousePosition, heldPart, null);
							if (heldPart.parentPart)
							{
								heldPart.parentPart.RemoveChild(heldPart);
							}
							
							GunModel.currentGun.CalculateTotalMSRP();

							heldPart.transform.parent = accessoriesFloatAreaTransform;
						}
						
						SetActiveMountPoints(true);
						SetFloatAreaMountPoints();
					}
				}
			}
			
			// The drop is finished whatever happened, so the hold ends here.
			heldPart = null;
			heldTransform = null;
		}
	}
	
	/// <summary>
	/// Logs whether the drop point lies in either float-area rectangle; it changes no state.
	/// </summary>
	private void CheckFloatAreas(Vector2 _uiPosition, GunModelPart _modelPart, ScopeGroup _group = null)
	{
		if (floatAreaTopBoundingBox.Contains(_uiPosition) || floatAreaBottomBoundingBox.Contains(_uiPosition))
		{
			Debug.Log( "[AccessoriesManagerMode] Dropped in draggable area" );
		}
		else
		{
			Debug.Log( "[AccessoriesManagerMode] Not dropped in draggable area" );
		}
	}
	
	/// <summary>
	/// Clears the lock, moves the part under the float area, and removes it from its parent part in
	/// both directions. If the gun lists the part, RemovePartRecursive drops it and the price is
	/// recomputed; the mount lists are then refreshed.
	/// </summary>
	private void UnlockFromParent( GunModelPart _unlock )
	{
		_unlock.LockedToParent = false;
		_unlock.transform.parent = accessoriesFloatAreaTransform;
		_unlock.parentPart.RemoveChild(_unlock);
		_unlock.RemoveParentPart(_unlock.parentPart);

		if (GunModel.currentGun.parts.Contains(_unlock))
		{
			GunModel.currentGun.RemovePartRecursive( _unlock );
			GunModel.currentGun.CalculateTotalMSRP();
		}
		
		SetActiveMountPoints(true);
		SetFloatAreaMountPoints();
	}

	/// <summary>
	/// Links the part to its parent using its own mountPointName and locks it. When the parent
	/// belongs to the gun, the part is added under the parent's uniqueIndex and the name of the
	/// transform it now sits under, and the price is recomputed.
	/// </summary>
	private void LockToParent( GunModelPart _part, GunModelPart _parent )
	{
		_part.SetParentPart(_parent, _part.partInfo.mountPointName);
		_part.parentPart.AddChild(_part);
		_part.LockedToParent = true;

		if (GunModel.currentGun.parts.Contains(_parent))
		{
			GunModel.currentGun.AddPartRecursive( _part, _part.parentPart.uniqueIndex, _part.transform.parent.name );
			GunModel.currentGun.CalculateTotalMSRP();
		}
		
		SetActiveMountPoints(true);
		SetFloatAreaMountPoints();
	}
	
	
	// callback
	private void CopyLoadFinished( GunModelPart part )
	{
		part.EnableMeshColliders(true);
		part.AddRigidBody( true );
	}

	/// <summary>
	/// Returns true for every known event, even when it does nothing, and false for anything else.
	/// </summary>
	public override bool ProcessEvent (string _event, string _value, string _value2)
	{	
		Debug.Log( "[AccessoriesManagerMode] ProcessEvent( " + _event + " Data:" + _value + " )" );

		switch (_event)
		{
		case "RotateUp":
			RotateGun(true);
			return true;

		case "RotateDown":
			RotateGun(false);
			return true;
			
		case "ToggleAddScene":
			// Toggles the add scene; addScene records whether it is loaded.
			if (addScene != null)
			{
				UIManager.UnloadScene( addSceneName );
				addScene = null;
			}
			else
			{
				addScene = UIManager.LoadScene( addSceneName );
			}
			return true;
			
		case "UnloadAddScene":
			if (addScene != null)
			{
				UIManager.UnloadScene( addSceneName );
			}
			addScene = null;
			return true;
			
		case "ToggleAddSceneAccessoryGroup":
			// Picking a different group reloads the add scene, if loaded, and remembers the group.
			// Picking the same group again closes it.
			if (showingAddSceneGroup == null || !showingAddSceneGroup.Equals(_value))
			{
				if (addScene != null)
				{
					addScene.Load();
				}
				
				showingAddSceneGroup = _value;
			}
			else
			{
				showingAddSceneGroup = null;
			}
			
			return true;
			
		case "InfoMode":
			// Opens the part info mode with the selected part's info; without a selection nothing
			// happens.
			if (partInfoPart)
			{
				PartInfoMode infoMode = (PartInfoMode)ModeManager.CreateMode(ModeType.PartInfo);
				infoMode.partInfo = partInfoPart.partInfo;
				ModeManager.EnterMode( infoMode );
			}
			return true;
			
		case "Detach":
			// process detach from parent
			if (partInfoPart)
			{
				// The detach button hides, and the mount button shows if the part is mountable.
				detachButtonUI.hidden = true;
				
				if (CanBeMounted(partInfoPart))
				{
					mountButtonUI.hidden = false;
				}
				
				if (partInfoPart)
				{
					ScopeGroup scopeGroup = partInfoPart.scopeGroup;
					// A scope group detaches itself and returns before the mount lists are
					// refreshed here.
					if (scopeGroup)
					{					
						scopeGroup.Detach( this );
						return true;
					}
				}			
				
				DetachPartsFromParent( partInfoPart );
				
				SetActiveMountPoints( true );
				SetFloatAreaMountPoints();
			}
			return true;

		case "Trash":
			if (partInfoPart != null)
			{
				ScopeGroup scopeGroup = partInfoPart.scopeGroup;
				// A scope group is deleted only if the mouse is over the trash box. A single part
				// is always removed from the gun, repriced and destroyed.
				if (scopeGroup)
				{
					Vector2 mousePosition = new Vector2( InputManager.mousePosition.x, UIManager.screenHeight-InputManager.mousePosition.y );
					
					if (trashBoundingBox.Contains(mousePosition))
					{
						scopeGroup.DeleteGroup();
					}
				}
				else
				{
					GunModel.currentGun.RemovePartRecursive( partInfoPart );
					GunModel.currentGun.CalculateTotalMSRP();
					partInfoPart.Destroy();
				}
				
				// Either way the selection and all four buttons are cleared.
				partInfoPart = null;
				selectedPartNameUI.SetDynamicText(string.Empty);
				
				detachButtonUI.hidden = true;
				mountButtonUI.hidden = true;
				copyButtonUI.hidden = true;
				rotateButtonUI.hidden = true;
				
				SetActiveMountPoints(true);
				SetFloatAreaMountPoints();
			}
			return true;
			
		case "RotatePart":
			// process rotate part
			if (partInfoPart)
			{
				ScopeGroup scopeGroup = partInfoPart.scopeGroup;
				if (scopeGroup)
				{
					scopeGroup.Rotate( this, partInfoPart );
				}
				else
				{
					// Flipping toggles a 180 degree roll about z while keeping x and y. This
					// matches the roll Update applies when dragging a flipped part.
					partInfoPart.isFlipped = !partInfoPart.isFlipped;
					if (partInfoPart.isFlipped)
					{
						partInfoPart.transform.localRotation = Quaternion.Euler( partInfoPart.transform.localRotation.eulerAngles.x, partInfoPart.transform.localRotation.eulerAngles.y, 180.0f );
					}
					else
					{
						partInfoPart.transform.localRotation = Quaternion.Euler( partInfoPart.transform.localRotation.eulerAngles.x, partInfoPart.transform.localRotation.eulerAngles.y, 0.0f );
					}
				}				
			}
			return true;
			
		case "CopyPart":
			// process copy part
			if (partInfoPart)
			{
				GunModelPart part = null;
				// The copy is a new part built from the same part info. The callback is attached
				// before LoadPrefab so that it runs when loading finishes.
				part = GunModelPart.CreateInstance(partInfoPart.partInfo.displayName, null);
				part.SetPartInfo(partInfoPart.partInfo, true);
				part.loadFinishedCb += new GunModelPart.LoadFinishedCallback( CopyLoadFinished );
				part.LoadPrefab();
				
				// The copy starts loose in the float area, at the spawn point for its category.
				SceneUtils.ParentAndResetTransform( part.transform, accessoriesFloatAreaTransform );
				
				SetFloatAreaMountPoints();
				
				Transform spawnPoint = SceneUtils.GetAccesorySpawnPoint( part.partInfo.category.name );
				part.transform.position = spawnPoint.position;
				part.transform.rotation = spawnPoint.rotation;
				
				// if copied part is a mount group, create an instance of a scope group component and copy/paste subcomponents
				if (part.partInfo.GetMetadataValue("MountGroup") == "Yes")
				{
					// For MountGroup parts, a MountGroup object is placed under the float area
					// with the copy beneath it, and its ScopeGroup takes the copy as its scope.
					GameObject sg = new GameObject( "MountGroup" );
					SceneUtils.ParentAndResetTransform( sg.transform, part.transform.parent );
					part.transform.parent = sg.transform;

					ScopeGroup scopeGroup = sg.AddComponent<ScopeGroup>();
					scopeGroup.scope = part;
					part.scopeGroup = scopeGroup;
				}
			}
			return true;
			
		case "EnterQDSuppressor":
		{
			Debug.Log( "[ModeManager] EnterAccessoryPartSelect" );
			// Opens part selection on QDSuppressor parts that mount to any mount point name on the
			// gun, with each name listed once.
			AccessoriesPartSelectMode bpMode = (AccessoriesPartSelectMode)ModeManager.CreateMode(ModeType.AccessoriesPartSelect);
			bpMode.categoryName = "QDSuppressor";
			bpMode.ResetFilters();
			
			List<string> mountPointGunModelPartNames = new List<string>();
			foreach (MountInformation mp in allMountPoints)
			{
				if (!mountPointGunModelPartNames.Contains(mp.mountPoint.name))
				{
					mountPointGunModelPartNames.Add(mp.mountPoint.name);
				}
			}
			bpMode.AddFilter( new PartFilter("MountsTo", mountPointGunModelPartNames) );
			ModeManager.EnterMode(bpMode);
			return true;
		}
			
		case "EnterModularParts":
		{
			// maintain a list of rail categories
			AccessoriesPartSelectMode bpMode = (AccessoriesPartSelectMode)ModeManager.CreateMode(ModeType.AccessoriesPartSelect);
			// Only rail mount points count here. Each rail type is turned into a mount point name
			// by RailInformation and listed once.
			bpMode.categoryName = "Modular";
			bpMode.ResetFilters();
			
			List<string> mountPointGunModelPartNames = new List<string>();
			foreach (MountInformation mp in allMountPoints)
			{
				if (string.IsNullOrEmpty(mp.railMountPointType))
					continue;
				
				string mountPointGunModelPartName = RailInformation.GetMountPointName(mp.railMountPointType);
				if (!mountPointGunModelPartNames.Contains(mountPointGunModelPartName))
				{
					mountPointGunModelPartNames.Add(mountPointGunModelPartName);
				}
			}
			bpMode.AddFilter(new PartFilter("MountsTo", mountPointGunModelPartNames) );
			ModeManager.EnterMode(bpMode);
			
			return true;
		}
			
		case "Mount":
			// process mounting
			if (partInfoPart == null)
				return true;

			// Optics open MountOptic and lights open MountLight, filtered by HasMount when the
			// part has MountPoint metadata and by TubeSize otherwise. MountOptic and MountRiser
			// open MountOptic and Bipod opens MountBipod, using only HasMount; any other category
			// opens nothing.
			switch (partInfoPart.partInfo.category.name)
			{				
				case "RedDot":
				case "Scope":
				case "NightVision":
				case "Magnifier":
				{
					AccessoriesPartSelectMode bpMode = (AccessoriesPartSelectMode)ModeManager.CreateMode(ModeType.AccessoriesPartSelect);
					bpMode.categoryName = "MountOptic";
					bpMode.ResetFilters();
					if (partInfoPart.partInfo.GetMetadataValue("MountPoint") != null)
					{
						bpMode.AddFilter(new PartFilter("HasMount", partInfoPart.partInfo.mountPointName));
					}
					else
					{
						bpMode.AddFilter(new PartFilter("TubeSize", partInfoPart.partInfo.GetMetadataValue("TubeSize")));
					}
					ModeManager.EnterMode(bpMode);
				}
				break;
					
				case "Laser":
				case "FlashLight":
				{
					AccessoriesPartSelectMode bpMode = (AccessoriesPartSelectMode)ModeManager.CreateMode(ModeType.AccessoriesPartSelect);
					bpMode.categoryName = "MountLight";
					bpMode.ResetFilters();
					if (partInfoPart.partInfo.GetMetadataValue("MountPoint") != null)
					{
						bpMode.AddFilter(new PartFilter("HasMount", partInfoPart.partInfo.mountPointName));
					}
					else
					{
						bpMode.AddFilter(new PartFilter("TubeSize", partInfoPart.partInfo.GetMetadataValue("TubeSize")));
					}
					ModeManager.EnterMode(bpMode);
				}
				break;
					
				case "MountOptic":
				case "MountRiser":
				{
					AccessoriesPartSelectMode bpMode = (AccessoriesPartSelectMode)ModeManager.CreateMode(ModeType.AccessoriesPartSelect);
					bpMode.categoryName = "MountOptic";
					bpMode.ResetFilters();
					if (partInfoPart.partInfo.GetMetadataValue("MountPoint") != null)
					{
						bpMode.AddFilter(new PartFilter("HasMount", partInfoPart.partInfo.mountPointName));
					}
					ModeManager.EnterMode(bpMode);
				}
				break;
				
				case "Bipod":
				{
					AccessoriesPartSelectMode bpMode = (AccessoriesPartSelectMode)ModeManager.CreateMode(ModeType.AccessoriesPartSelect);
					bpMode.categoryName = "MountBipod";
					bpMode.ResetFilters();
					if (partInfoPart.partInfo.GetMetadataValue("MountPoint") != null)
					{
						bpMode.AddFilter(new PartFilter("HasMount", partInfoPart.partInfo.mountPointName));
					}
					ModeManager.EnterMode(bpMode);
				}
				break;
			}
			return true;
			
		case "ConfirmBoxResult":
		{
			// The text is read before the scene closes, because it identifies which prompt was
			// answered.
			string confirmBoxText = UIManager.GetConfirmationSceneText();
			UIManager.CloseConfirmationScene();
			
			switch (confirmBoxText)
			{
			// Matches by the prompt text, which CanExit passes to DisplayConfirmationScene.
			case backPromptMessage:
				switch(_value)
				{
				case "Yes":
					// delete unused floating parts
					foreach (Transform child in accessoriesFloatAreaTransform)
					{
						// Every float-area child except AccessoriesGroups is destroyed before the
						// mode exits.
						if (child.name == "AccessoriesGroups")
							continue;
						
						GameObject.Destroy( child.gameObject );
					}

					// exit mode
					ModeManager.ExitCurrentMode( true );
					
					break;
				
				case "No":
					break;
				}
				break;
			}
			return true;
		}
		
		default:
			return false;
		}
	}
	
	/// <summary>
	/// Uses partInfoPart's scope group when it has one. Otherwise returns true if _part is a locked
	/// accessory, or if it or any part beneath it is locked.
	/// </summary>
	private bool CanBeDetached(GunModelPart _part)
	{
		if (partInfoPart)
		{
			ScopeGroup scopeGroup = partInfoPart.scopeGroup;
			if (scopeGroup)
			{
				return scopeGroup.CanDetach();
			}
		}
		
		if (_part.partInfo.isAccessory)
		{
			if (_part.LockedToParent)
				return true;
		}
		
		GunModelPart[] gunModelParts = _part.GetComponentsInChildren<GunModelPart>();
		foreach (GunModelPart gunModelPart in gunModelParts)
		{
			if (gunModelPart && gunModelPart.LockedToParent)
			{
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Decides from partInfoPart alone. True for scope-group members in Scope, RedDot, FlashLight
	/// or Magnifier, for any part in the listed categories, or for the one exact display name;
	/// otherwise false.
	/// </summary>
	private bool CanBeMounted(GunModelPart _part)
	{
		if (partInfoPart)
		{
			ScopeGroup scopeGroup = partInfoPart.scopeGroup;
			if (scopeGroup)
			{
				switch (partInfoPart.partInfo.category.name)
				{
				case "Scope":
				case "RedDot":
				case "FlashLight":
				case "Magnifier":
					return true;
				}
			}
		}
		
		if (partInfoPart)
		{
			switch (partInfoPart.partInfo.category.name)
			{				
			case "RedDot":
			case "Scope":
			case "NightVision":
			case "Magnifier":
			case "Laser":
			case "FlashLight":
			case "MountRiser":
			case "Bipod":
				return true;
				
			default:
				break;
			}
			
			if (partInfoPart.partInfo.displayName.Equals("TM14 Ring Mount"))
			{
				return true;
			}
		}
		
		return false;
	}
	
	private void DetachPartsFromParent(GunModelPart _part)
	{
		// go up gun model parts until a root model part is found and detach all children after it
		GunModelPart rootPart = _part;
		// The walk keeps the outermost locked accessory found, so detaching a part deep in a stack
		// releases the whole locked chain. With none found, the part itself is the root.
		Transform t = _part.gameObject.transform;
		while (t)
		{
			GunModelPart gmp = t.gameObject.GetComponent<GunModelPart>();
			if (gmp && gmp.partInfo.isAccessory && gmp.LockedToParent)
			{
				rootPart = gmp;
			}
			t = t.parent;
		}

		GunModelPart[] gunModelParts = rootPart.GetComponentsInChildren<GunModelPart>();			
		// Each locked part in the root's subtree, root included, is unlocked into the float area.
		// Its local x is then zeroed and it is lifted 1 unit in world y.
		foreach (GunModelPart gmp in gunModelParts)
		{	
			if (gmp && gmp.LockedToParent)
			{
				UnlockFromParent( gmp );
				
				// move up 1.0f away from the barrel (or the scope?)
				gmp.transform.localPosition = new Vector3(0, gmp.transform.localPosition.y, gmp.transform.localPosition.z);
				gmp.transform.position = gmp.transform.position + new Vector3(0, 1.0f, 0);
			}
		}				
	}
	
	/// <summary>
	/// Returns the smallest squared distance, ignoring x, from the part to an eligible mount point,
	/// with that mount and its part as outputs. Returns 999 with both outputs null when the part is
	/// null or nothing is closer than 999.
	/// </summary>
	public float FindBestMountPoint(GunModelPart _modelPart, out Transform bestMountPoint, out GunModelPart bestPart, List<Transform> blackList = null, string _expectedMountPointName = null)
	{
		float bestDistance = 999;
		bestMountPoint = null;
		bestPart = null;
		
		if (_modelPart == null)
		{
			return bestDistance;
		}
		
		Vector3 testPos = _modelPart.transform.position;

		// Float-area mounts are searched first, and a later candidate must be strictly closer, so
		// on a tie a float-area mount wins over a gun mount.
		foreach (MountInformation mi in floatAreaActiveMountPoints) // float area mount points first
		{
			// Skips the part's own mount points, blacklisted transforms, and mounts whose part
			// reports IsAncestor of the tested part.
			if (mi == null || mi.mountPoint == null || mi.modelPart == _modelPart)
				continue;
			
			if (blackList != null && blackList.Contains(mi.mountPoint))
			{
				continue;
			}
			
			if (mi.modelPart != null && mi.modelPart.IsAncestor(_modelPart))
			{
				continue;
			}

			if (_expectedMountPointName != null)
			{
				// Rail mounts match the name as a prefix and other mounts need the exact name; a
				// null name accepts every mount.
				if (!string.IsNullOrEmpty(mi.railMountPointType))
				{
					if (!mi.mountPoint.name.StartsWith(_expectedMountPointName))
					{
						continue;
					}
				}
				else if (!mi.mountPoint.name.Equals(_expectedMountPointName))
				{
					continue;
				}
			}

			Vector3 distance = mi.mountPoint.position - testPos;
			
			distance.x = 0; // only want the y and z distances for the question of best part
			
			// Example: an offset of (3, 0.6, 0.8) becomes (0, 0.6, 0.8), squared length 1.0, which
			// is not under the attach threshold of 1.
			float sqrMagnitude = distance.sqrMagnitude;
			if (sqrMagnitude < bestDistance)
			{
				bestDistance = sqrMagnitude;
				bestMountPoint = mi.mountPoint;
				bestPart = mi.modelPart;
			}
		}
		
		// The gun's mount points facing the current view are filtered the same way.
		foreach (MountInformation mi in activeMountPoints) // active on gun mount points next
		{
			if (mi == null || mi.mountPoint == null || mi.modelPart == _modelPart)
				continue;
			
			if (blackList != null && blackList.Contains(mi.mountPoint))
			{
				continue;
			}
			
			if (mi.modelPart != null && mi.modelPart.IsAncestor(_modelPart))
			{
				continue;
			}
			
			if (_expectedMountPointName != null)
			{
				if (!string.IsNullOrEmpty(mi.railMountPointType))
				{
					if (!mi.mountPoint.name.StartsWith(_expectedMountPointName))
					{
						continue;
					}
				}
				else if (!mi.mountPoint.name.Equals(_expectedMountPointName))
				{
					continue;
				}
			}
			
			Vector3 distance = mi.mountPoint.position - testPos;
			
			distance.x = 0; // only want the y and z distances for the question of best part
			
			float sqrMagnitude = distance.sqrMagnitude;
			if (sqrMagnitude < bestDistance)
			{
				bestDistance = sqrMagnitude;
				bestMountPoint = mi.mountPoint;
				bestPart = mi.modelPart;
			}
		}

        return bestDistance;
	}
}
