using UnityEngine;

/// <summary>
/// Enters and exits the explode groups by name. The groups are the ExplodeGroup children of the
/// ExplodeGroups_&lt;GunType&gt; object that MainMenuMode places under Gunstruction. Entering a group
/// shows it and hides the others; exiting it hides it.
/// </summary>
public static class ExplodeManager
{
	public static void EnterExplodeGroup(string _groupName)
	{
		ExplodeGroup group = GetExplodeGroup(_groupName);
		if (group == null)
		{
			Debug.LogWarning("[ExplodeManager] EnterExplodeGroup() Could not find explode group " + _groupName);
			return;
		}
		Transform groups = group.transform.parent;
		for (int index = 0; index < groups.childCount; ++index)
		{
			Transform child = groups.GetChild(index);
			if (child != group.transform && child.GetComponent<ExplodeGroup>() != null)
			{
				child.gameObject.SetActive(false);
			}
		}
		Debug.Log("[ExplodeManager] Entering explode group " + _groupName);
		group.Enter();
	}

	public static void ExitExplodeGroup(string _groupName)
	{
		ExplodeGroup group = GetExplodeGroup(_groupName);
		if (group == null)
		{
			Debug.LogWarning("[ExplodeManager] ExitExplodeGroup() Could not find explode group " + _groupName);
			return;
		}
		Debug.Log("[ExplodeManager] Exiting explode group " + _groupName);
		group.Exit();
	}

	public static bool InExplodeGroup(string _groupName)
	{
		ExplodeGroup group = GetExplodeGroup(_groupName);
		return group != null && group.Entered;
	}

	/// <summary>
	/// Null when the groups have not been loaded or none has that name. Hidden groups are found
	/// too, since the search goes through the children and not GameObject.Find.
	/// </summary>
	public static ExplodeGroup GetExplodeGroup(string _groupName)
	{
		GameObject groups = GameObject.Find("ExplodeGroups_" + SceneManager.GunType);
		if (groups == null)
		{
			return null;
		}
		for (int index = 0; index < groups.transform.childCount; ++index)
		{
			Transform child = groups.transform.GetChild(index);
			if (child.name == _groupName)
			{
				ExplodeGroup group = child.GetComponent<ExplodeGroup>();
				if (group != null)
				{
					return group;
				}
			}
		}
		return null;
	}
}
