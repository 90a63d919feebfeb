/*
 * Holds a named pair of start and end transforms. DetachMountPoints unparents whichever of the two
 * is set. DestroyMountPoints destroys both game objects and clears the fields.
 */
using UnityEngine;

[System.Serializable]
public class AttachRange
{
    public  string name;
    public  Transform start;
    public  Transform end;

    
    public AttachRange(string _name, Transform _start, Transform _end )
    {
        name    = _name;
        start   = _start;
        end     = _end;
    }

	public void DetachMountPoints()
	{
		if (start != null)
		{
			SceneUtils.ParentAndResetTransform(start, null);
		}
		if (end != null)
		{
			SceneUtils.ParentAndResetTransform(end, null);
		}
	}

    public void DestroyMountPoints()
    {
        if (start != null)
        {
            GameObject.Destroy(start.gameObject);
        }
        // The field is cleared even when it was already null, so a second call destroys nothing.
        start = null;

        if (end != null)
        {
            GameObject.Destroy(end.gameObject);
        }
        end = null;
    }
}
