/*
 * Passes a completed mouse click on this collider to targetExplodeButton.
 */
using UnityEngine;

public class ColliderClicked : MonoBehaviour
{
	public ExplodeButton targetExplodeButton;
	
    public void OnMouseUpAsButton()
	{
		if(targetExplodeButton != null)
		{
			targetExplodeButton.Clicked();
		}
	}
}
