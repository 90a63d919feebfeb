/*
 * A clickable button whose child meshes report clicks back to it; a click plays a sound and the
 * click animation. Once the animation stops, Update restores the transform, tells the
 * ExplodeGroup, and then either opens a part or bundle selection mode itself or hands eventName
 * and eventValue to ModeManager. Per-caliber flags in ExplodeButtonProperties can swap in other
 * category names.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable()]
public class ExplodeButtonProperties
{
    public bool hiddenIn22 = false;
    public bool hiddenIn223 = false;
    public bool hiddenIn65 = false;
    public bool hiddenIn68 = false;
    public bool hiddenIn300 = false;
    public bool hiddenIn9 = false;
    public bool hiddenIn308 = false;
    public bool hiddenIn65cm = false;
    public bool hiddenIn308GII = false;
    public bool hiddenIn545x39 = false;
    public bool hiddenIn762x39 = false;
    /// <summary>
    /// The optionalIn flags are read by HandleSpecialEvents: the one matching
    /// GunModel.activeCaliber decides whether optionalPartCategory and parentCategoryOfOptionalPart
    /// below replace the button's own values.
    /// </summary>
    public bool optionalIn22 = false;
    public bool optionalIn223 = false;
    public bool optionalIn65 = false;
    public bool optionalIn68 = false;
    public bool optionalIn300 = false;
    public bool optionalIn9 = false;
    public bool optionalIn308 = false;
    public bool optionalIn65cm = false;
    public bool optionalIn308GII = false;
    public bool optionalIn545x39 = false;
    public bool optionalIn762x39 = false;
    public string optionalPartCategory;
    public string parentCategoryOfOptionalPart;
    public List<string> requiredSubCategories;
}

public class ExplodeButton : MonoBehaviour 
{
	public string eventName;
	public string eventValue;
	public string optionalPartCategory;
	public string parentCategoryOfOptionalPart;
	public string clickAnimation = "EXPLODE_SCALE";
	public AudioClip _ButtonClick;
	private string ButtonClickSoundName = "Audio/button-10";
	
	public ExplodeButtonProperties ExtraButtonProperties = new ExplodeButtonProperties();
	
	private const float clickAnimationTargetWeight = 1.0f;
	private const float clickAnimationFadeLength = 0.0f;
	/// <summary>
	/// Set by Clicked and cleared by Update once the animation has stopped, so the event fires once
	/// per run of the animation.
	/// </summary>
	private bool playingClickAnimation;
	/// <summary>
	/// Local transform captured in Awake and written back after each click animation, undoing
	/// whatever the animation moved or scaled.
	/// </summary>
	private Vector3 originalPosition;
	private Vector3 originalRotation;
	private Vector3 originalScale;
	private ExplodeGroup explodeGroup;

	// Use this for initialization
	public void Awake () 
    {
		playingClickAnimation = false;
		// Every child mesh gets a ColliderClicked pointing here, so a click on any part of the
		// button reaches Clicked; a mesh without a collider gets no OnMouseUpAsButton.
		MeshRenderer[] meshList =  gameObject.GetComponentsInChildren<MeshRenderer>();
		foreach(MeshRenderer mesh in meshList)
		{
			ColliderClicked testClick = mesh.gameObject.AddComponent<ColliderClicked>();
			testClick.targetExplodeButton = this;
		}
		originalPosition = transform.localPosition;
		originalRotation = transform.localRotation.eulerAngles;
		originalScale = transform.localScale;
		// Falls back to the clip at ButtonClickSoundName under Resources when none is assigned in
		// the inspector.
		if(_ButtonClick == null)
		{
			_ButtonClick = (AudioClip)Resources.Load(ButtonClickSoundName);
		}
	}
	
	public void SetExplodeGroup(ExplodeGroup _explodeGroup)
	{
		explodeGroup = _explodeGroup;
	}
	
	public void Clicked()
	{
		Debug.Log("[ExplodeButton] Clicked");
		if(_ButtonClick != null)
		{
			Camera.main.GetComponent<AudioSource>().PlayOneShot(_ButtonClick);
		}

				// Weight 1 with zero fade applies the animation at once; the event itself waits
				// for Update to see the animation finish.
				GetComponent<Animation>().Blend(clickAnimation, clickAnimationTargetWeight, clickAnimationFadeLength);
				playingClickAnimation = true;
	}
	
	// Update is called once per frame
	public void Update () 
	{
		// True only on the first frame after the click animation stops playing.
		if(playingClickAnimation && GetComponent<Animation>().IsPlaying(clickAnimation) == false)
		{
			playingClickAnimation = false;
			transform.localPosition = originalPosition;
			transform.localRotation = Quaternion.Euler(originalRotation);
			transform.localScale = originalScale;
			
			Debug.Log("[ExplodeButton] ClickedAnimationEnded: "+name+" Sending event: "+ eventName + " Value:" + eventValue);

			// The explode group hears about the press before any event is dispatched, even when
			// HandleSpecialEvents consumes the event.
			if( explodeGroup != null)
			{
				explodeGroup.ButtonPressed(this);
			}

			// Allow mode handled events to bubble up before Mode Event manager
			if(HandleSpecialEvents())
			{
				return;
			}
			
			if(eventName != null && eventValue != null)
			{
				ModeManager.ProcessEvent(eventName, eventValue);
			}
		}
	}

	/// <summary>
	/// Returns true when it has entered a selection mode itself, which keeps Update from also
	/// sending the event to ModeManager. With the active caliber cal308Win and optionalIn308 set,
	/// the categories come from ExtraButtonProperties; otherwise the button's own two fields are
	/// used.
	/// </summary>
	private bool HandleSpecialEvents()
	{
		bool needOptionalPartity = false;
		string _optionalPartCategory = optionalPartCategory;
		string _parentCategoryOfOptionalPart = parentCategoryOfOptionalPart;

		// A caliber without a case here leaves the flag false.
		switch (GunModel.activeCaliber.calSize)
		{
			case Caliber.Diameter.cal223rem:
				needOptionalPartity = ExtraButtonProperties.optionalIn223;
				break;

			case Caliber.Diameter.cal22lr:
				needOptionalPartity = ExtraButtonProperties.optionalIn22;
				break;

			case Caliber.Diameter.cal300blk:
				needOptionalPartity = ExtraButtonProperties.optionalIn300;
				break;

			case Caliber.Diameter.cal65grendel:
				needOptionalPartity = ExtraButtonProperties.optionalIn65;
				break;

			case Caliber.Diameter.cal68spc:
				needOptionalPartity = ExtraButtonProperties.optionalIn68;
				break;

			case Caliber.Diameter.cal9mm:
				needOptionalPartity = ExtraButtonProperties.optionalIn9;
				break;

			case Caliber.Diameter.cal308Win:
				needOptionalPartity = ExtraButtonProperties.optionalIn308;
				break;

			case Caliber.Diameter.cal65cm:
				needOptionalPartity = ExtraButtonProperties.optionalIn65cm;
				break;
			
			case Caliber.Diameter.cal308GII:
				needOptionalPartity = ExtraButtonProperties.optionalIn308GII;
				break;

			case Caliber.Diameter.cal545x39:
				needOptionalPartity = ExtraButtonProperties.optionalIn545x39;
				break;

			case Caliber.Diameter.cal762x39:
				needOptionalPartity = ExtraButtonProperties.optionalIn762x39;
				break;
		}

		if (needOptionalPartity)
		{
			_optionalPartCategory = ExtraButtonProperties.optionalPartCategory;
			_parentCategoryOfOptionalPart = ExtraButtonProperties.parentCategoryOfOptionalPart;
		}


		// Both categories must be non-empty, and the parent category must also resolve through
		// Category.GetCategory.
		if(_optionalPartCategory != null && _optionalPartCategory.Length > 0 &&
		   _parentCategoryOfOptionalPart != null && _parentCategoryOfOptionalPart.Length > 0)
		{
			Category parentPartCategory = Category.GetCategory(_parentCategoryOfOptionalPart);
			if(parentPartCategory != null)
			{
				if(eventName.Equals("EnterPartSelect"))
				{
					// The part selection is scoped to the current gun's part in the parent
					// category, with eventValue as the category to choose from.
					GunModelPart parentPart = GunModel.currentGun.GetCategoryPart(parentPartCategory);
					PartSelectMode mode = (PartSelectMode) ModeManager.CreateMode(ModeType.PartSelect);
					mode.categoryName = eventValue;
					mode.SetParentPart(parentPart);
					ModeManager.EnterMode(mode);
					return true;
				}
				
				if(eventName.Equals("EnterBundleSelect"))
				{
					BundleSelectMode mode = (BundleSelectMode) ModeManager.CreateMode(ModeType.BundleSelect);
					mode.categoryName = eventValue;
					ModeManager.EnterMode(mode);
					return true;
				}
			}
			else
			{
				Debug.LogWarning("[ExplodeButton] HandleSpecialEvents() Could not find specified parent part category \""+_parentCategoryOfOptionalPart+"\"");
			}
		}
		// Also reached for any other eventName, leaving the event for ModeManager.
		return false;
	}
}
