using UnityEngine;

/// <summary>
/// Lets the user tap parts of the current gun to play their animations, one clip per tap in
/// sequence.
/// </summary>
public class AnimationMode : Mode
{
	private const string initialCameraName = "Cam_GunPorn";
	private const string initialSceneName = "Animation_Scene";
	
	public AnimationMode() : base(ModeType.Animation)
	{
	}
	
	//Called when entering this mode
	public override void Enter()
	{
		//Call base class to do the standard stuff first
		base.Enter();
		Debug.Log("[AnimationMode] Enter()");

		// No gun model in scene - exit mode
		if( GunModel.currentGun == null )
		{
			Debug.Log("[AnimationMode] Current gun is null - exitting mode");
			// Forced, since CanExit refuses a mode that is not Active yet; the setup below needs a gun.
			ModeManager.ExitCurrentMode(true);
			return;
		}

		//Set the camera
		SetInitialCamera();

		//Load the UI
		LoadUI();

		//Enable mesh colliders so parts can be clicked
		EnableMeshColliders(true);
		
		//Set the current state
		state = ModeState.Active;
	}

	//Called when suspending this mode to go to screenshots
	public override void Suspend(ModeType _nextModeType)
	{
		Debug.Log("[AnimationMode] Suspend()");
		
		//Unload the UI - We do not simply disable it because the UI information may change when we return
		UnloadUI();

		//Disable mesh colliders so the camera can orbit and zoom without hitting parts
		EnableMeshColliders(false);
		
		//Set the current state
		state = ModeState.Suspended;
	}

	//Called when resuming this mode from screenshots
	public override void Resume(ModeType _previousModeType)
	{
		Debug.Log("[AnimationMode] Resume()");
		
		//Set the camera
		SetInitialCamera();

		//Load the UI
		LoadUI();
		
		//Enable mesh colliders so parts can be clicked
		EnableMeshColliders(true);

		//Set the current state
		state = ModeState.Active;
	}
	
	//Check to see if this Mode can exit
	public override bool CanExit()
	{
		Debug.Log("[AnimationMode] CanExit()");

		//Mode can only exit if in an "Active" state
        //This prevents going to another mode while exiting a mode
		return state == ModeState.Active;
	}
	
	//Called when exiting this mode
	public override void Exit()
	{
		//Call base class to do the standard stuff first
		base.Exit();
		Debug.Log("[AnimationMode] Exit()");
		
		//Unload the UI
		state = ModeState.Exitting;
		// The state is set to Exitting before the UI is unloaded, so CanExit returns false while
		// the exit is still in progress.
		UnloadUI();

		//Disable mesh colliders so the camera can orbit and zoom without hitting parts
		EnableMeshColliders(false);
	}

	// Set the initial camera
	public void SetInitialCamera()
	{
		CameraManager.SetTargetFromCameraSettings(initialCameraName);
		CameraManager.SetOrbitTargetFromTransform(SceneUtils.GetGunModelNodeTransform());
		CameraManager.SnapToTarget(true);
		// Orbiting starts switched off, so the first tap reaches a part instead of turning the
		// camera.
		CameraManager.OrbitMode(false); //Stop orbiting until the user clicks or curls on the screen
	}

	//Specific routines called when UI is loaded or unloaded
	protected override void LoadUI()
	{
		UIManager.LoadScene(initialSceneName, false);
	}
	
	protected override void UnloadUI()
	{
		UIManager.UnloadScene(initialSceneName);
	}
	
	//Called once per frame
	public override void Update()
	{
		// Only a click frame leads to a raycast; on any other frame the method returns at once.
		if( !InputManager.leftMouseButton.clicked ) return;

		// check to see if the gun model part was hit
		RaycastHit rayhit = new RaycastHit();
		Ray ray = Camera.main.ScreenPointToRay(InputManager.mousePosition);
		if( !Physics.Raycast( ray, out rayhit ) ) return;

		// Find the part that was hit
		Debug.Log( "[AnimationMode] Clicked on " + rayhit.transform.gameObject.name );
		// Parts are matched by the collider that was hit. If the hit object has no MeshCollider,
		// null is passed and any match depends on MeshColliderHit.
		MeshCollider meshColliderHit = rayhit.transform.gameObject.GetComponent<MeshCollider>();
		foreach( GunModelPart part in GunModel.currentGun.parts )
		{
			// play the next animation in sequence
			if( part.MeshColliderHit( meshColliderHit ) == true )
			{
				// The analytics call is made before the animation plays, and the loop stops at the
				// first matching part, so one click plays at most one animation.
				SplytUtils.AnimatePart(transaction, part);
				part.PlayNextAnimation();
				break;
			}
		}
	}
	
	//Called when an event needs to be processed by a mode
	//All UI Events are sent to the currently active mode
	//Return false if event needs to be passed to a lower mode
	public override bool ProcessEvent(string _event, string _value, string _value2)
	{
		Debug.Log("[AnimationMode] ProcessEvent( " + _event + " Data:" + _value + " )");
		
		return false;	//ALL MODES MUST RETURN FALSE AT MINIMUM
	}
	
	//Mesh Collider enable/disable
    //These colliders are only enabled when the mode is active
    //and only on parts that have animations (no point in clicking parts without animations)
	private void EnableMeshColliders( bool _enable )
	{
		// Exit runs it too, also when Enter found no gun
		if( GunModel.currentGun == null ) return;

		foreach( GunModelPart part in GunModel.currentGun.parts )
		{
			// part has no animations - skip it
			if( part.animationClips == null || part.animationClips.Count == 0 || part.meshColliders == null )
			{
				// A part with a null or empty clip list, or with no colliders, is skipped. Its
				// colliders and indicator materials are never touched, so it cannot be clicked.
				continue;
			}

			part.EnableMeshColliders( _enable );
			part.ApplyAnimationIndicatorMaterials( _enable );
		}
	}
}
