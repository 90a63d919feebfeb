/*
 * Switches the app between screen modes and routes UI event strings to whichever mode is active. A
 * single ModeManager instance, reached through static wrappers, holds the active mode plus a stack
 * of suspended ones. Entering a mode suspends the current one and pushes it; exiting pops the top
 * one back and resumes it. Load must run after Awake to install the first mode, because entering,
 * exiting and event handling log an error and do nothing while the current mode is null. The
 * manager also lends its MonoBehaviour so that mode objects can start coroutines.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using com.zalravex.valrilin.web;
using Splyt;

public class ModeManager : MonoBehaviour
{
    /// <summary>
    /// Set by the latest Awake. Every static member acts through it and does nothing, returning
    /// null or false, while it is null.
    /// </summary>
    private static ModeManager singleton = null;
    public Mode currentMode;
    /// <summary>
    /// Holds modes suspended by entering a new one, most recent on top; exiting pops one to resume.
    /// The first mode set by Load is never pushed, so the stack is empty while that mode is active.
    /// </summary>
    private Stack<Mode> previousModeStack;

    public void Awake()
    {
        // A second instance only logs a warning and then takes over the singleton reference, so
        // the last component to wake wins.
        if (singleton != null)
        {
            Debug.LogWarning("[ModeManager] ModeManager script already initialized");
        }
        singleton = this;
        Debug.Log("[ModeManager] Awake()");

        // The stack is created here, so Load and any transition must come after Awake.
        previousModeStack = new Stack<Mode>();
    }

    public static void Load()
    {
        if (null != singleton)
        {
            // The first mode is assigned directly, with no suspend or push, so nothing lies
            // beneath it to return to.
            singleton.currentMode = new MainerMenuMode();
            singleton.currentMode.Enter();
        }
    }

    /// <summary>
    /// Starts the routine on this component so that mode objects can run coroutines. It returns
    /// null when no manager exists, and the routine then never runs.
    /// </summary>
    public static Coroutine Coroutine(IEnumerator _routine)
    {
        if (singleton != null)
        {
            return singleton.StartCoroutine(_routine);
        }

        return null;
    }

    public static Mode CurrentMode()
    {
        if (singleton == null)
        {
            return null;
        }

        return singleton.currentMode;
    }

    /// <summary>
    /// Public entry point for transitions. It never forces the switch, so the current mode's
    /// CanSuspend decides whether the switch happens.
    /// </summary>
    public static void EnterMode(Mode _mode)
    {
        if (singleton == null)
        {
            return;
        }

        singleton.SingletonEnterMode(_mode);
    }

    public static void ExitCurrentMode(bool _forceExit = false)
    {
        if (singleton == null)
        {
            return;
        }

        singleton.SingletonExitCurrentMode(_forceExit);
    }

    public static bool ProcessEvent(string _event, string _value = null, string _value2 = null)
    {
        if (singleton == null)
        {
            return false;
        }

        return singleton.SingletonProcessEvent(_event, _value, _value2);
    }

    /// <summary>
    /// A null mode, which is what CreateMode returns for unknown names, is ignored. If neither
    /// _forceEnter nor CanSuspend allows the switch, the current mode stays and _mode is dropped
    /// without Enter being called.
    /// </summary>
    void SingletonEnterMode(Mode _mode, bool _forceEnter = false)
    {
        if (_mode == null)
        {
            return;
        }

        if (InvalidCurrentMode() == true)
        {
            return;
        }

        // Enter new mode, save previous mode
        Debug.Log("[ModeManager] EnterMode - Current Mode: " + currentMode.type.ToString() + " New Mode: " + _mode.type.ToString());
        if (_forceEnter == true || currentMode.CanSuspend() == true)
        {
            currentMode.Suspend(_mode.type);
            // Suspend may leave the state unchanged. In that case the old mode is not pushed and
            // is simply replaced, so a later exit returns to whatever lies below it on the stack.
            if (currentMode.state == ModeState.Suspended)
            {
                // Only save the current mode if it was suspended succesfully
                previousModeStack.Push(currentMode);
            }
            // The outgoing mode is suspended, and learns the incoming type through Suspend's
            // argument, before the new mode enters.
            currentMode = _mode;
            currentMode.Enter();
        }
    }

    public void SingletonExitCurrentMode(bool _forceExit = false)
    {
        if (InvalidCurrentMode() == true)
        {
            return;
        }

        // Exit current mode, restore previous mode
        Debug.Log("[ModeManager] ExitCurrentMode: " + currentMode.type.ToString() + " Force Exit: " + _forceExit);
        // CanExit may veto the exit, for example by showing a confirmation prompt and returning
        // false; _forceExit skips that check.
        if (_forceExit == true || currentMode.CanExit() == true)
        {
            // The type is captured before Exit so that the resumed mode can be told which mode it
            // is returning from.
            ModeType exittingMode = currentMode.type;// save this off
            currentMode.Exit();
            // Needs at least one suspended mode on the stack. Stack.Pop throws
            // InvalidOperationException on an empty stack, which is the situation while the mode
            // set by Load is active.
            currentMode = previousModeStack.Pop();// restore the last mode
            currentMode.Resume(exittingMode);
        }
    }

    public void Update()
    {
        // Current mode needs updating every frame
        if (currentMode != null)
        {
            currentMode.Update();
        }
    }

    /// <summary>
    /// Returns true when a core transition consumed the event; otherwise it returns whatever the
    /// active mode reports.
    /// </summary>
    public bool SingletonProcessEvent(string _event, string _value = null, string _value2 = null)
    {
        if (InvalidCurrentMode() == true)
        {
            return false;
        }

        Debug.Log("[ModeManager] Processing Event: " + _event + " Data: " + _value);

        // Core mode events that will never be overridden by a mode
        switch (_event)
        {
            case "ExitMode":
                {
                    Debug.Log("[ModeManager] ExitMode Event");
                    ExitCurrentMode();
                    return true;
                }
            case "ForceExitMode":
                {
                    Debug.Log("[ModeManager] ForceExitMode Event");
                    ExitCurrentMode(true);
                    return true;
                }
            // _value carries a mode name as CreateMode(string) spells it, for example
            // "Paint_Mode". An unknown name yields null, which EnterMode ignores, and the event
            // still reports true.
            case "EnterMode":
                {
                    Debug.Log("[ModeManager] EnterMode: " + _value);
                    Mode mode = CreateMode(_value);
                    EnterMode(mode);
                    return true;
                }
            // The three select events copy _value into the new mode's category and then break
            // instead of returning. After the switch, the same event is also passed to
            // ProcessEvent of whichever mode is now current: the new one if the switch happened,
            // the old one if it was refused.
            case "EnterPartSelect":
                {
                    Debug.Log("[ModeManager] EnterPartSelect");
                    PartSelectMode mode = (PartSelectMode)CreateMode(ModeType.PartSelect);
                    mode.categoryName = _value;
                    EnterMode(mode);
                    break;
                }
            case "EnterBundleSelect":
                {
                    Debug.Log("[ModeManager] EnterBundleSelect");
                    BundleSelectMode mode = (BundleSelectMode)CreateMode(ModeType.BundleSelect);
                    mode.categoryName = _value;
                    EnterMode(mode);
                    break;
                }
            case "EnterAccessoryPartSelect":
                {
                    Debug.Log("[ModeManager] EnterAccessoryPartSelect");
                    AccessoriesPartSelectMode mode = (AccessoriesPartSelectMode)CreateMode(ModeType.AccessoriesPartSelect);
                    mode.categoryName = _value;
                    EnterMode(mode);
                    break;
                }
        }

        // Send all other events to the current mode
        return currentMode.ProcessEvent(_event, _value, _value2);
    }

    /// <summary>
    /// Maps event-level mode names to ModeType values and delegates to the enum overload. The names
    /// do not always match the enum members; for example, "BundlePartSelect_Mode" gives
    /// ModeType.BundleSelect. Unmatched names are logged as errors and return null.
    /// </summary>
    public static Mode CreateMode(string _mode)
    {
        if (singleton == null)
        {
            return null;
        }

        switch (_mode)
        {
            case "MainMenu_Mode":
                {
                    return CreateMode(ModeType.MainMenu);
                }
            case "MainerMenu_Mode":
                {
                    return CreateMode(ModeType.MainerMenu);
                }
            case "GunPorn_Mode":
                {
                    return CreateMode(ModeType.ModelViewer);
                }
            case "Explode_Mode":
                {
                    return CreateMode(ModeType.Explode);
                }
            case "PartSelect_Mode":
                {
                    return CreateMode(ModeType.PartSelect);
                }
            case "PartInfo_Mode":
                {
                    return CreateMode(ModeType.PartInfo);
                }
            case "BundlePartSelect_Mode":
                {
                    return CreateMode(ModeType.BundleSelect);
                }
            case "BundlePartInfo_Mode":
                {
                    return CreateMode(ModeType.BundleInfo);
                }
            case "AccessoriesManager_Mode":
                {
                    return CreateMode(ModeType.AccessoriesManager);
                }
            case "AccessoriesPartSelect_Mode":
                {
                    return CreateMode(ModeType.AccessoriesPartSelect);
                }
            case "Paint_Mode":
                {
                    return CreateMode(ModeType.Paint);
                }
            case "Statistics_Mode":
                {
                    return CreateMode(ModeType.Statistics);
                }
            case "VendorSelect_Mode":
                {
                    return CreateMode(ModeType.VendorSelect);
                }
            case "ModularPart_Mode":
                {
                    return CreateMode(ModeType.ModularPart);
                }
            case "Animation_Mode":
                {
                    return CreateMode(ModeType.Animation);
                }
            case "AimDownSight_Mode":
                {
                    return CreateMode(ModeType.AimDownSight);
                }
            case "Backpack_Mode":
                {
                    return CreateMode(ModeType.Backpack);
                }
            case "Photo_Mode":
                {
                    return CreateMode(ModeType.PhotoMode);
                }
            case "NewPartsMode":
                {
                    return CreateMode(ModeType.NewPartsMode);
                }

        }

        Debug.LogError("[ModeManager] Trying to enter unknown mode " + _mode.ToString());
        return null;
    }

    /// <summary>
    /// Builds a fresh instance that has not yet been entered on each call. A type without a case is
    /// logged and yields null, and both overloads return null when no manager exists.
    /// </summary>
    public static Mode CreateMode(ModeType _mode)
    {
        if (singleton == null)
        {
            return null;
        }

        Mode newMode = null;

        switch (_mode)
        {
            case ModeType.MainMenu:
                {
                    newMode = new MainMenuMode();
                    break;
                }
            case ModeType.MainerMenu:
                {
                    newMode = new MainerMenuMode();
                    break;
                }
            case ModeType.ModelViewer:
                {
                    newMode = new ModelViewerMode();
                    break;
                }
            case ModeType.Explode:
                {
                    newMode = new ExplodeMode();
                    break;
                }
            case ModeType.PartSelect:
                {
                    newMode = new PartSelectMode();
                    break;
                }
            case ModeType.PartInfo:
                {
                    newMode = new PartInfoMode();
                    break;
                }
            case ModeType.BundleSelect:
                {
                    newMode = new BundleSelectMode();
                    break;
                }
            case ModeType.BundleInfo:
                {
                    newMode = new BundleInfoMode();
                    break;
                }
            case ModeType.AccessoriesManager:
                {
                    newMode = new AccessoriesManagerMode();
                    break;
                }
            case ModeType.AccessoriesPartSelect:
                {
                    newMode = new AccessoriesPartSelectMode();
                    break;
                }
            case ModeType.Paint:
                {
                    newMode = new PaintMode();
                    break;
                }
            case ModeType.Statistics:
                {
                    newMode = new StatisticsMode();
                    break;
                }
            case ModeType.VendorSelect:
                {
                    newMode = new VendorSelectMode();
                    break;
                }
            case ModeType.ModularPart:
                {
                    newMode = new ModularPartMode();
                    break;
                }
            case ModeType.Animation:
                {
                    newMode = new AnimationMode();
                    break;
                }
            case ModeType.AimDownSight:
                {
                    newMode = new AimDownSightMode();
                    break;
                }
            case ModeType.Backpack:
                {
                    newMode = new BackpackMode();
                    break;
                }
            case ModeType.PhotoMode:
                {
                    newMode = new PhotoMode();
                    break;
                }
            case ModeType.NewPartsMode:
                {
                    newMode = new NewPartsMode();
                    break;
                }
            default:
                {
                    Debug.LogError("[ModeManager] Trying to enter unknown mode " + _mode.ToString());
                    break;
                }

        }

        return newMode;
    }

    /// <summary>
    /// Guard shared by entering, exiting and event handling; it logs an error as a side effect
    /// whenever it returns true.
    /// </summary>
    bool InvalidCurrentMode()
    {
        if (currentMode == null)
        {
            Debug.LogError("[ModeManager] Current mode is null");
            return true;
        }

        return false;
    }
}
