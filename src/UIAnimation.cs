/*
 * Plays a looping sequence of textures as a GUI label. LoadFromXml fills the texture list from
 * Resources paths and starts playback. Display then steps a frame counter and draws the current
 * texture.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class UIAnimation : UIElement
{
	public List< Texture2D >	textures;
	/// <summary>
	/// Stays -1 after OnStart, which keeps Display from drawing; LoadFromXml sets it to 0 to start
	/// playback.
	/// </summary>
	public 			int 		currentTexture  = -1;
	public 			int			framesPerTexture = 0;
		
	private int					framesLeft;

	public override void OnStart()
	{
		type = UIElementType.Animation;	
		textures = new List< Texture2D >();
		currentTexture = -1;
		framesPerTexture = 0;
	}

	// Copies all the variables from given element into us
	public override void CopyInformation( UIElement _element )
	{
		if ( _element.type != UIElementType.Animation )
			return;

		base.CopyInformation( _element );

		UIAnimation animation = (UIAnimation)_element;
		textures = new List< Texture2D >( animation.textures );
		currentTexture = animation.currentTexture;
		framesPerTexture = animation.framesPerTexture;
	}
	
	public override void Display( bool _useAnchor , bool _allowInput )
	{
		if ( _useAnchor )   //we need to set the gui matrix to use this elements anchor
			GUI.matrix = anchor.matrix;

		if ( currentTexture >= 0 )
		{
			if ( textures.Count == 0 )
				return;

			// With framesPerTexture 2, framesLeft runs 2, 1, 0, -1 across calls and the texture
			// advances on -1, so each texture stays for three calls. Because framesLeft starts at
			// 0, the first call moves straight off index 0.
			framesLeft--;

			if ( framesLeft < 0 )
			{
				currentTexture++;

				if ( currentTexture >= textures.Count )
					currentTexture = 0;

				framesLeft = framesPerTexture;
			}
			
			GUI.Label( displayBoundingBox , textures[ currentTexture ] );
		}
	}
			
    #region FileInterface

	public override bool LoadFromXml( XmlNode _node )
	{
		if ( base.LoadFromXml( _node ) == false )
			return false;

		if ( _node.Attributes[ "framesPerTexture" ] != null )
			framesPerTexture = int.Parse( _node.Attributes[ "framesPerTexture" ].Value );

   		foreach ( XmlNode child in _node ) 
		{		
			if ( XML.InvalidXmlNode( child , "Texture" ) )
				continue;
			
			if ( child.InnerText == null ) continue;

			Texture2D tempTexture = Resources.Load( child.InnerText , typeof (Texture2D) ) as Texture2D;

			if ( tempTexture != null )
				textures.Add( tempTexture );
		}

		currentTexture = 0;
		return true;
	}
    #endregion
}
