using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One exploded view, a child of the ExplodeGroups_&lt;GunType&gt; object, found by ExplodeManager by
/// its GameObject name ("FullGun", a category name from a SetExplodeCategory button,
/// "PaintExplodeGroups", "PhotoExplodeGroups"). Below it are ExplodeButtons and explode nodes:
/// every other object, named after the part category whose parts move onto it. Entering moves the
/// gun's parts onto the nodes and shows the buttons that suit the gun; exiting moves them back.
/// An EitherOrExplodeGroup on the same object is told about both and about button presses.
/// </summary>
public class ExplodeGroup : MonoBehaviour
{
	/// <summary>
	/// Categories whose parts stay hidden when this group has no node for them, even where their
	/// parent part is shown (other parts without a node show with a shown parent).
	/// </summary>
	public List<string> hiddenPartCategories = new List<string>();

	private List<GameObject> explodeNodes;
	private List<ExplodeButton> explodeButtons;
	private bool entered = false;

	public bool Entered
	{
		get { return entered; }
	}

	public void Enter()
	{
		// The nodes and buttons are collected on the first entry, before any part has been moved
		// below a node.
		if (explodeNodes == null)
		{
			explodeNodes = new List<GameObject>();
			explodeButtons = new List<ExplodeButton>();
			CollectNodesAndButtons(transform);
		}
		gameObject.SetActive(true);
		entered = true;

		foreach (ExplodeButton button in explodeButtons)
		{
			button.SetExplodeGroup(this);
			button.gameObject.SetActive(ButtonSuitsGun(button));
		}

		GunModel.currentGun.MoveToExplodeNodes(explodeNodes, hiddenPartCategories ?? new List<string>(), false);

		EitherOrExplodeGroup eitherOrExplodeGroup = GetComponent<EitherOrExplodeGroup>();
		if (eitherOrExplodeGroup != null)
		{
			eitherOrExplodeGroup.EnteredExplodeGroup(explodeNodes);
		}
	}

	/// <summary>
	/// The parts move back animated, so GunModel's "no longer moving" callback follows.
	/// </summary>
	public void Exit()
	{
		if (entered)
		{
			entered = false;
			EitherOrExplodeGroup eitherOrExplodeGroup = GetComponent<EitherOrExplodeGroup>();
			if (eitherOrExplodeGroup != null)
			{
				eitherOrExplodeGroup.ExitedExplodeGroup();
			}
			GunModel.currentGun.MoveToNormalPosition(false);
		}
		gameObject.SetActive(false);
	}

	public void ButtonPressed(ExplodeButton _button)
	{
		EitherOrExplodeGroup eitherOrExplodeGroup = GetComponent<EitherOrExplodeGroup>();
		if (eitherOrExplodeGroup != null)
		{
			eitherOrExplodeGroup.ButtonPressed(_button);
		}
	}

	private void CollectNodesAndButtons(Transform _parent)
	{
		for (int index = 0; index < _parent.childCount; ++index)
		{
			Transform child = _parent.GetChild(index);
			ExplodeButton button = child.GetComponent<ExplodeButton>();
			if (button != null)
			{
				explodeButtons.Add(button);
				continue;
			}
			explodeNodes.Add(child.gameObject);
			CollectNodesAndButtons(child);
		}
	}

	/// <summary>
	/// A button hides in the calibers its properties name, and needs a part on the gun in each of
	/// its required sub-categories.
	/// </summary>
	private bool ButtonSuitsGun(ExplodeButton _button)
	{
		ExplodeButtonProperties properties = _button.ExtraButtonProperties;
		bool hidden = false;
		switch (GunModel.activeCaliber.calSize)
		{
			case Caliber.Diameter.cal22lr:		hidden = properties.hiddenIn22; break;
			case Caliber.Diameter.cal223rem:	hidden = properties.hiddenIn223; break;
			case Caliber.Diameter.cal65grendel:	hidden = properties.hiddenIn65; break;
			case Caliber.Diameter.cal68spc:		hidden = properties.hiddenIn68; break;
			case Caliber.Diameter.cal300blk:	hidden = properties.hiddenIn300; break;
			case Caliber.Diameter.cal9mm:		hidden = properties.hiddenIn9; break;
			case Caliber.Diameter.cal308Win:	hidden = properties.hiddenIn308; break;
			case Caliber.Diameter.cal65cm:		hidden = properties.hiddenIn65cm; break;
			case Caliber.Diameter.cal308GII:	hidden = properties.hiddenIn308GII; break;
			case Caliber.Diameter.cal545x39:	hidden = properties.hiddenIn545x39; break;
			case Caliber.Diameter.cal762x39:	hidden = properties.hiddenIn762x39; break;
		}
		if (hidden)
		{
			return false;
		}
		if (properties.requiredSubCategories != null)
		{
			foreach (string categoryName in properties.requiredSubCategories)
			{
				Category category = Category.GetCategory(categoryName);
				if (category == null || GunModel.currentGun.GetCategoryPart(category) == null)
				{
					return false;
				}
			}
		}
		return true;
	}
}
