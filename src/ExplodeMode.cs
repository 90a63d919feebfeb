using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ExplodeMode : Mode {

    const string topLevelExplodeCategory = "FullGun";
    const string initialSceneName = "Explode_Scene";

    public const string explodeCameraAnimation = "ExplodeTransition";

    public static float EXPLODE_TIME = 0.2f;

    static Stack<string> explodeCategoryStack;
    static string currentExplodeCategory;
    CameraSettings previousCameraSettings;

    public ExplodeMode () : base (ModeType.Explode) {
	}

	public override void Enter () {
		base.Enter ();
	
		Debug.Log ("[ExplodeMode] Enter()");

		previousCameraSettings = CameraManager.GetCurrentCameraSettings ();

		CameraManager.OrbitMode (false);
		
		LoadUI();
        // The history starts empty on every Enter, even though the stack field is static.
        explodeCategoryStack = new Stack<string>();
        SetCurrentExplodeCategory(topLevelExplodeCategory);
        state = ModeState.Active;
    }

    /// <summary>
    /// Suspend this mode because either another mode was entered on top of us (such as the 
    ///  customization picker) or a screen is being displayed that takes over (such as 
    /// the ads screen)
    /// </summary>
    /// <param name="_nextModeType"></param>
    public override void Suspend (ModeType _nextModeType) {
        
		Debug.Log ("[ExplodeMode] Suspend()");

		UnloadUI();
        // The group is exited while suspended; Resume enters it again.
        ExplodeManager.ExitExplodeGroup (currentExplodeCategory);
                
        // Store current transform and zoom so that we can resume here after
        
		previousCameraSettings = CameraManager.GetCurrentCameraSettings ();

		state = ModeState.Suspended;
	}

	/// <summary>
	/// Resume this mode because either another mode was entered on top of us (such as the 
	/// customization picker) or we're returning from some other mode that took over 
	/// (such as the ads screen)
	/// </summary>
	/// <param name="_previousModeType"></param>
	public override void Resume (ModeType _previousModeType) {
		
		Debug.Log ("[ExplodeMode] Resume()");

		if ( previousCameraSettings != null )
		{
			// Restores the camera captured in Suspend, snapping rather than animating.
			CameraManager.SetTargetFromCameraSettings (previousCameraSettings);
			CameraManager.SnapToTarget(false);
		}
		
		previousCameraSettings = CameraManager.GetCurrentCameraSettings ();

		CameraManager.OrbitMode (false);

		LoadUI();
        // Same category as before Suspend, so this only re-enters the group that Suspend exited,
        // and the back history is kept.
        SetCurrentExplodeCategory(currentExplodeCategory);
        state = ModeState.Active;
	}

	/// <summary>
	/// Exit this mode because the player has clicked the X because they're moving on to another mode
	/// </summary>
	public override void Exit () {
		
		base.Exit ();

		Debug.Log ("[ExplodeMode] Exit()");
		state = ModeState.Exitting;
				
		UnloadUI();
		ExplodeManager.ExitExplodeGroup (currentExplodeCategory);
	}
		
	/// <summary>
	/// Determines whether this mode is busy and can be exited.
	/// </summary>
	public override bool CanExit () {

		Debug.Log ( "[ExplodeMode] CanExit()" );

		// Only an active mode may exit, so a suspended or already exiting mode refuses.
		return ( state == ModeState.Active );
	}

	protected override void LoadUI()
	{
		UIManager.LoadScene(initialSceneName, false, false);

	}

	protected override void UnloadUI()
	{
		UIManager.UnloadScene(initialSceneName);
	}

	public override bool ProcessEvent ( string _event, string _value, string _value2 )
	{
		Debug.Log ("[ExplodeMode] ProcessEvent( " + _event + " Data:" + _value + " )");
		
		switch (_event)
		{
			case "GoBack":
				// The user clicked the "Back" button
				Debug.Log ("[ExplodeMode] GoBack - previous explode category or exit mode");
				GoToPreviousExplodeCategory();
				break;
			case "SetExplodeCategory":
				Debug.Log ("[ExplodeMode] SetExplodeCategory - drill down to the specified category");
				SetCurrentExplodeCategory(_value);
				break;
			default:
				break;
		}

		// Always reports false, including for "GoBack" and "SetExplodeCategory".
		return false;
	}

	private void SetCurrentExplodeCategory(string _explodeCategory)
	{
		Debug.Log ("[ExplodeMode] Drill down to " + _explodeCategory);

		// Selecting the category already shown, or re-entering it on Resume, adds no stack entry
		// and does not exit the group before entering it again.
		if (currentExplodeCategory != null && currentExplodeCategory != _explodeCategory)
		{
			explodeCategoryStack.Push (currentExplodeCategory);
			ExplodeManager.ExitExplodeGroup (currentExplodeCategory);
		}

		currentExplodeCategory = _explodeCategory;
		ExplodeManager.EnterExplodeGroup (currentExplodeCategory);
	
	}

	private void GoToPreviousExplodeCategory()
	{
		//back through explode stack
		if (currentExplodeCategory == topLevelExplodeCategory) 
		{
			Debug.Log ("[ExplodeMode] Going back to previous mode");
			//go back to main mode
            GunModel.currentGun.MoveToNormalPosition(true);
            ModeManager.ExitCurrentMode(false);
			return;
		}

		Debug.Log ("[ExplodeMode] Going back from current exploded view " + currentExplodeCategory);

		ExplodeManager.ExitExplodeGroup (currentExplodeCategory);
		// The popped value is assigned first so that SetCurrentExplodeCategory sees an unchanged
		// category and pushes nothing; only EnterExplodeGroup runs. That is why the current group
		// is exited explicitly on the line above.
		currentExplodeCategory = explodeCategoryStack.Pop ();
		SetCurrentExplodeCategory (currentExplodeCategory);

	}
}
