using UnityEngine;
using System;
using System.Collections.Generic;

[RequireComponent(typeof(ExplodeGroup))]
public class EitherOrExplodeGroup : MonoBehaviour
{
	public string eitherOrGroupName;
	public string commonRootPartCategoryName;
	public EitherOrButton eitherOrButton1;
	public EitherOrButton eitherOrButton2;
	
	private EitherOrGroup		eitherOrGroup;
	private EitherOrButton		eitherOrButton;
	private bool				addGroupToGunOnExit = false;
	private BundleInformation	scratchBundle;
	private BundleInformation	originalBundle;
	private GunModelPart[]		scratchParts;
	private GunModel			originalGun;
	
	[Serializable()]
	public class EitherOrButton
	{
		public ExplodeButton button;
		public ExplodeButton bundleButton;
		public string buttonCategory;
	}
	
	/// <summary>
	/// Runs on entering the exploded view; it either hides both button pairs when neither group
	/// mounts on the root part, or prepares a scratch copy of the group not currently on the gun.
	/// </summary>
	public void EnteredExplodeGroup(List<GameObject> _explodeNodes)
	{
		if(eitherOrGroupName == null) //shouldn't happen
		{
			return;
		}

		ExplodeGroup eitherExplodeGroup = gameObject.GetComponent<ExplodeGroup>();
		if(eitherExplodeGroup == null) 
		{
			return;
		}
		
		// Clear add button flag.
		addGroupToGunOnExit = false;
		
		GunModelPart rootPart = GunModel.currentGun.GetCategoryPart(Category.GetCategory(commonRootPartCategoryName));
		if(rootPart == null)
		{
			return;
		}

		if(!EitherOrFitsInCurrentGun())
		{
			// Destroy the buttons
			if(eitherOrButton1.bundleButton != null)
			{
				eitherOrButton1.bundleButton.gameObject.SetActive(false);
			}
			eitherOrButton1.button.gameObject.SetActive(false);
			
			if(eitherOrButton2.bundleButton != null)
			{
				eitherOrButton2.bundleButton.gameObject.SetActive(false);
			}
			eitherOrButton2.button.gameObject.SetActive(false);

		}
		else
		{
			// Check to see if we are returning to the group
			if(eitherOrGroup != null)
			{
				Debug.Log("[EitherOrExplodeGroup] EnteredExplodeGroup - returning into the explode group");
				// Unattach scratch part
				GunModel gun =  GunModel.currentGun;
				bool changed = false;
				foreach(BundlePart bundlePart in scratchBundle.bundleParts)
				{
					GunModelPart newPart = gun.GetCategoryPart(bundlePart.part.category);
					// Any non-scratch part in a scratch bundle category means the user swapped
					// parts, so the copy is kept and the two bundles trade roles for next time.
					if(newPart != null && !newPart.isScratchPart) //If anything in the scratch bundle is NOT a scratchpart, that means we changed parts.
					{
						changed = true;
						break;
					}
				}
				
				if(changed)
				{
					Debug.Log("[EitherOrExplodeGroup] EnteredExplodeGroup - Scratch bundle changed");
					Destroy(originalGun.gameObject); //destory original
					originalGun = null;
					BundleInformation temp = scratchBundle;
					scratchBundle = originalBundle;
					originalBundle = temp;
				}
				else
				{
					Debug.Log("[EitherOrExplodeGroup] EnteredExplodeGroup - Scratch bundle did not change");
					Destroy(GunModel.currentGun.gameObject);
					GunModel.currentGun = originalGun;
				}
				scratchParts = null;
			}
			else
			{
				InitializeEitherOrGroup();
			}
			
			DeterminEitherOrButton();
			CreateScratchGroup(_explodeNodes);
		}
	}
	
	private bool EitherOrFitsInCurrentGun()
	{
		GunModelPart rootPart = GunModel.currentGun.GetCategoryPart(Category.GetCategory(commonRootPartCategoryName));
		EitherOrGroup eitherOrgroup = EitherOrGroup.GetEitherOrGroup(eitherOrGroupName);
		
		// Only root bundle parts (parentPartIndex -1) are checked; the groups fit if any of them
		// has a mount point on the root part.
		foreach(BundlePart bundlePart in eitherOrgroup.groupA.bundleParts)
		{
			if(bundlePart.parentPartIndex == -1)
			{
				if(rootPart.GetMountPointTransform(bundlePart.part.mountPointName) != null)
				{
					return true;
				}
			}
		}
		
		foreach(BundlePart bundlePart in eitherOrgroup.groupB.bundleParts)
		{
			if(bundlePart.parentPartIndex == -1)
			{
				if(rootPart.GetMountPointTransform(bundlePart.part.mountPointName) != null)
				{
					return true;
				}
			}
		}
		
		return false;
	}
	
	private void InitializeEitherOrGroup() 
	{		
		eitherOrGroup = EitherOrGroup.GetEitherOrGroup(eitherOrGroupName);
		if(eitherOrGroup.groupA == null || eitherOrGroup.groupB == null)
		{
			return;
		}
		
		scratchBundle = eitherOrGroup.groupA;
		originalBundle = eitherOrGroup.groupB;

		// Figure out whcih group belongs on the currentGun. Chose the one that fits in the spot,
		// if unsure pick groupA. 
		// originalBundle and scratchBundle stay intially as they were defined in the XML
		// scratchBundle might flip after both buttons have been pressed.
		foreach(BundlePart bundlePart in originalBundle.bundleParts)
		{
			if(bundlePart.parentPartIndex == -1)
			{
				// Will the bundle fit in the current gun
				if(GunModel.currentGun.GetCategoryPart(bundlePart.part.category) == null)
				{
					// No, flip groupA and groupB
					scratchBundle = eitherOrGroup.groupB;
					originalBundle = eitherOrGroup.groupA;
					break;
				}
			}
		}
	}

	private void DeterminEitherOrButton()
	{	
		eitherOrButton = null;
		// Selects the button pair whose category matches the scratch bundle; ButtonPressed then
		// ignores all other buttons. When nothing matches, eitherOrButton stays null and no press
		// takes effect.
		if(eitherOrButton1.buttonCategory.Equals(scratchBundle.category.name))
		{	
			eitherOrButton = eitherOrButton1;
		}
		else if(eitherOrButton2.buttonCategory.Equals(scratchBundle.category.name))
		{
			eitherOrButton = eitherOrButton2;
		}
		else
		{
			Debug.Log("[EitherOrExplodeGroup] Is not setup for the specified either or group (namely the buttons) "+ scratchBundle.category.name );
			return;
		}	
	}
		
	
	
	private void CreateScratchGroup(List<GameObject> _explodeNodes)
	{		
		// Create the parts. Copy over XML information from the appropriate bundle into scratch bundle in order 
		// of hierarchy (make sure the a parent part exist before a child part)
		// Assume that eitherOrBundle.bundlepart[0] is the root part. (index should also be 0 ) 
		int len = scratchBundle.bundleParts.Count;
		BundlePart[] temp = new BundlePart[len];
		foreach(BundlePart bundlePart in scratchBundle.bundleParts)
		{
			// Bundle part indices are 1-based and must cover 1..Count exactly; a gap or duplicate
			// leaves a null slot or throws. Index 1 must be the root part.
			temp[bundlePart.index-1] = bundlePart;
		}
		
		// Create all the objects in order that they are listed in temp.
		scratchParts = new GunModelPart[len];
		foreach(BundlePart bundlePart in temp)
		{
			int index = bundlePart.index-1;
			scratchParts[index] = GunModelPart.CreateInstance("ScratchBundlePart_"+bundlePart.id);
			if(scratchParts[index] == null)
			{
				continue;
			}
			scratchParts[index].isScratchPart = true;
			scratchParts[index].SetPartInfo(bundlePart.part, true);
			scratchParts[index].LoadPrefab();
			
			// Parents must have a lower index than their children so the parent is already built;
			// 0 or less means no parent inside the bundle.
			if(bundlePart.parentPartIndex > 0)
			{
				scratchParts[index].SetParentPart(scratchParts[bundlePart.parentPartIndex-1], scratchParts[index].partInfo.mountPointName);
			}
		}

		// Move scratch part to expodegroup
		foreach(GameObject node in _explodeNodes)
		{
			if(node.name.Equals(scratchParts[0].partInfo.category.name))
			{
				SceneUtils.ParentAndResetTransform(scratchParts[0].transform, node.transform);
			}
		}
	}
	
	public void ExitedExplodeGroup()
	{
		// Check to see that the explode group is setup correctly. If not then exit.
		if(eitherOrGroup == null)
		{
			return;
		}
		
		// Set by ButtonPressed. The current gun is copied and the original hidden so that
		// returning without changes can restore it.
		if(addGroupToGunOnExit)
		{
			Debug.Log("[EitherOrExplodeGroup] addGroupToGunOnExit");
				
			addGroupToGunOnExit = false;
			Category rootCategory = Category.GetCategory(commonRootPartCategoryName);

			// Copy old gun
			originalGun = GunModel.currentGun;
			originalGun.MoveToNormalPosition(true);
			GunModel.currentGun = originalGun.CreateCopy();
			originalGun.Show(false);
			GunModel gun = GunModel.currentGun;
			
			// Find the original bundle's parts and remove them.
			foreach(BundlePart longBarrelpart in originalBundle.bundleParts)
			{
				GunModelPart curPart = gun.GetCategoryPart(longBarrelpart.part.category);
				if(curPart != null)
				{
					curPart.ShowPart(false);
					gun.RemovePart(curPart);
				}
			}
			
			// Attach scratch bundle
			foreach(GunModelPart scratchPart in scratchParts)
			{
				if(scratchPart == null)
					continue;
				
				gun.AddGunModelPart(scratchPart);
			}
			
			// Attach scratch root part the gun specified by commonRootPartCategoryName
			if(scratchParts[0] != null)
			{
				GunModelPart rootPart = gun.GetCategoryPart(rootCategory);
				scratchParts[0].SetParentPart(rootPart);
			}
		}
		else
		{
			// Clean up
			if(scratchParts == null)
			{
				return;
			}
			
			// Destroy is called on each entry without a null check, though creation may have left
			// slots empty.
			for(int i=0; i<scratchParts.Length;i++)
			{
				scratchParts[i].Destroy();
			}
			scratchParts = null;
			eitherOrGroup = null;
		}
	}
	
	public void ButtonPressed(ExplodeButton _pressedButton)
	{
		if(eitherOrButton == null || (eitherOrButton.button != _pressedButton && eitherOrButton.bundleButton != _pressedButton))
		{
			return;
		}
		
		addGroupToGunOnExit = true;
	}
}
