/*
 * Minimal mode that loads its UI scene on enter and resume and unloads it on suspend and exit. It
 * handles no events of its own.
 */
using UnityEngine;

public class ModularPartMode : Mode
{
    const string initialSceneName = "ModularPart_Scene";

    public ModularPartMode() : base(ModeType.ModularPart)
    {
    }

    public override void Enter()
    {
        base.Enter();

        Debug.Log("[ModularPartMode] Enter()");

        LoadUI();

        state = ModeState.Active;
    }

    public override void Suspend(ModeType _nextModeType)
    {
        Debug.Log("[ModularPartMode] Suspend()");
        UnloadUI();

        state = ModeState.Suspended;
    }

    public override void Resume(ModeType _previousModeType)
    {
        Debug.Log("[ModularPartMode] Resume()");
        LoadUI();
        state = ModeState.Active;
    }

    public override void Exit()
    {
        base.Exit();

        Debug.Log("[ModularPartMode] Exit()");
        state = ModeState.Exitting;
        UnloadUI();
    }

    public override bool CanExit()
    {
        Debug.Log("[ModularPartMode] CanExit()");

        // A non-forced exit is allowed only while the mode is active, so a suspended or already
        // exiting instance refuses it.
        return state == ModeState.Active;
    }

    protected override void LoadUI()
    {
        UIManager.LoadScene(initialSceneName, false);
    }

    protected override void UnloadUI()
    {
        UIManager.UnloadScene(initialSceneName);
    }


    public override bool ProcessEvent(string _event, string _value, string _value2)
    {
        // Always returns false, so every event reaching this mode is reported as unhandled.
        Debug.Log("[ModularPartMode] ProcessEvent( " + _event + " Data:" + _value + " )");

        return false;
    }
}
