using UnityEngine;

/// <summary>
/// Screen mode that moves the camera to the named aim-down-sight location and shows its own UI
/// scene; it forwards every UI event to lower modes.
/// </summary>
public class AimDownSightMode : Mode
{
    private const string initialSceneName = "AimDownSight_Scene";
    private const string adsCameraName = "ADSCamLocation";

    public AimDownSightMode() : base(ModeType.AimDownSight)
    {
    }

    //Called when entering this mode
    public override void Enter()
    {
        //Call base class to do the standard stuff first
        base.Enter();
        Debug.Log("[AimDownSightMode] Enter()");

        // The camera target is set before the transition, so the transition moves toward this
        // location and not toward the previous mode's target.
        CameraManager.SetTargetFromCameraSettings(adsCameraName);
        CameraManager.TransitionToTarget(null, CustomCameraMode.AimDownSight);

        //Load the UI
        LoadUI();

        //Set the current state
        state = ModeState.Active;
    }

    //Called when suspending this mode to go to screenshots
    public override void Suspend(ModeType _nextModeType)
    {
        Debug.Log("[AimDownSightMode] Suspend()");

        //Unload the UI - We do not simply disable it because the UI information may change when we return
        UnloadUI();

        //Set the current state
        state = ModeState.Suspended;
    }

    //Called when resuming this mode from screenshots
    public override void Resume(ModeType _previousModeType)
    {
        Debug.Log("[AimDownSightMode] Resume()");

        // Resume repeats the camera setup from Enter, because the mode that ran while this one was
        // suspended may have moved the camera.
        CameraManager.SetTargetFromCameraSettings(adsCameraName);
        CameraManager.TransitionToTarget(null, CustomCameraMode.AimDownSight);

        //Load the UI
        LoadUI();

        //Set the current state
        state = ModeState.Active;
    }

    //Called when exiting this mode
    public override void Exit()
    {
        //Call base class to do the standard stuff first
        base.Exit();
        Debug.Log("[AimDownSightMode] Exit()");

        //Set the current state
        state = ModeState.Exitting;

        //Unload the UI
        UnloadUI();
    }

    //Check to see if this Mode can exit
    public override bool CanExit()
    {
        Debug.Log("[AimDownSightMode] CanExit()");

        //Mode can only exit if in an "Active" state
        return state == ModeState.Active;
    }

    public override void Update()
    {
        //do nothing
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

    //Called when an event needs to be processed by a mode
    //All UI Events are sent to the currently active mode
    //Return false if event needs to be passed to a lower mode
    public override bool ProcessEvent(string _event, string _value, string _value2)
    {
        Debug.Log("[AimDownSightMode] ProcessEvent( " + _event + " Data:" + _value + " )");

        // Returns false so every event falls through to a lower mode; this mode handles none
        // itself.
        return false;
    }
}
