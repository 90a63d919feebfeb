using UnityEngine;
using System.Xml;

public class UIAnchor : ScriptableObject
{
	[System.NonSerialized]
	public Vector2	position;
		
	// The x and y--in float, on percentage, etc--are stored in the editor file .xml
	public float    x = 0.0f;
	public float	y = 0.0f;
	public Matrix4x4 matrix;

	// Create an anchor with the specified values and initialize it
	static public UIAnchor Create( string _name , float _x , float _y )
	{
		UIAnchor anchor = ScriptableObject.CreateInstance< UIAnchor >();

		if ( anchor == null ) return null;

		anchor.name = _name;
		anchor.x = _x;
		anchor.y = _y;

		anchor.Initialize();
		return anchor;
	}

	// Init the anchor 
	public void Initialize()
	{
		position = Vector2.zero;
		CalculatePosition();
	}

	
	// Calculate anchor position in screen coordinates from this anchor's X and Y values 
	// and what's the current screen resolution and aspect ratio.

	public void CalculatePosition()
	{
		// Anchor x and y are offsets from screen centre in scaled units; with scaleX 2 and
		// halfScreenWidth 480, x = -100 gives position.x 280.
		position.x = x * UIManager.scaleX + UIManager.halfScreenWidth;
		position.y = y * UIManager.scaleY + UIManager.halfScreenHeight;			        

		// GUI.matrix is set from this matrix, so elements drawn with it are translated by the
		// anchor position.
		matrix.SetTRS( position , Quaternion.identity , Vector3.one );		
	}

	// Converts the UIScene-relative bounding box to a display-relative bounding box (based off the current anchor)
	public Rect CreateDisplayBoundingBox( Rect _boundingBox )
	{
		// Only scales the box; the anchor translation is applied through the GUI matrix, not added
		// here.
		_boundingBox.x *= UIManager.scaleX;
		_boundingBox.y *= UIManager.scaleY;
		_boundingBox.width *= UIManager.scaleX;
		_boundingBox.height *= UIManager.scaleY;
		
		return _boundingBox;
	}
	
	#region FileInterface

	public bool LoadFromXml( XmlNode _node )
	{
		// All three attributes are required; a node missing any of them leaves the anchor
		// unchanged.
		if ( _node.Attributes[ "name" ] == null || _node.Attributes[ "x" ] == null || _node.Attributes[ "y" ] == null )
			return false;

		name = _node.Attributes[ "name" ].Value;
		// float.Parse uses the current culture and throws on malformed text.
		x = float.Parse( _node.Attributes[ "x" ].Value );
		y = float.Parse( _node.Attributes[ "y" ].Value );

		position = Vector2.zero;
		CalculatePosition();
		return true;
	}
	#endregion
}
