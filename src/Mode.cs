/*
 * Base for the app's modes: it stores the mode type, lifecycle state and download state, starting
 * at Created and Idle. Subclasses supply suspend, resume, event handling and UI loading; by
 * default a mode may suspend or exit only while Active.
 */
using System;
using UnityEngine;


[Serializable]
public abstract class Mode
{	
	public static int UniqueTransactionId = 0;
	public ModeType type;
	public ModeState state;
	public DownloadingState downloadingState;
	public Splyt.Transaction transaction;

	public Mode(ModeType _modeType)
	{
	    type = _modeType;
	    state = ModeState.Created;
	    downloadingState = DownloadingState.Idle;
	}
	
	public virtual void Enter()
	{
	}
	public abstract void Suspend(ModeType _nextModeType);
	public abstract void Resume(ModeType _previousModeType);
	
	public virtual bool CanSuspend()
	{
	    return (state == ModeState.Active);
	}
	
	public virtual bool CanExit()
	{
	    return (state == ModeState.Active);
	}
	
	public virtual void Exit()
	{
	}
	
	public virtual void Update()
	{
	}
	
	public abstract bool ProcessEvent(string _eventHash, string _value, string _value2);
	
	public bool DownloadFailed()
	{
	    return (downloadingState == DownloadingState.Failed);
	}
	
	/// <summary>
	/// Finished, Failed and Idle count as not downloading; every other state counts as downloading.
	/// </summary>
	public bool IsDownloading()
	{
		switch(downloadingState)
		{
			case DownloadingState.Finished:
			case DownloadingState.Failed:
			case DownloadingState.Idle:
				return false;
		}
		
		return true;
	}
	
	protected abstract void LoadUI();
	protected abstract void UnloadUI();
}
