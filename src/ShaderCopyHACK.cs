using UnityEngine;

public class ShaderCopyHACK
{
	/// <summary>
	/// Load Asset Bundle Shaders HACK. Unity removes shaders if they are in zipped asset bundles. 
	/// So after loading an asset reference via www.assetBundle.mainAsset, you need to run this to replace all the shaders with ones from the Resources folder
	/// This method can only be called on the main thread.
	/// 
	/// Use the top  Gunstruction->Assets->Create All->Assets from unzipped AssetBundles for iOS
	/// and
	/// Gunstruction->Assets->Create All->Dev from unzipped AssetBundles for Mac and Standalone
	/// to unzip the web player assets for testing. There are properties in Unity's Editor at the top of the Build 
	/// Settings-> Player Settings-> Editor Tab-> Compression.
	/// 
	/// This also needs to be run on all Web Player Objects to fix the Z-bleeding issues with the scopes. I can't think
	/// of a cleaner way to do it. It's usually in the main thread because there's no reason to try or except it.
	/// 
	/// EXAMPLE USE:
	/// 
	/// GameObject loadedObj = (GameObject)assetBundle.LoadAsset("placeholdermodelName");
	/// 
	/// GameObject instantiatedObj = Object.Instantiate(loadedObj);
	/// 
	/// ShaderCopyHACK.HACKFixShadersFromAssetBundle(instantiatedObj);
	/// 
	/// </summary>
	/// <param name="go">Go.</param>
	/// <param name="debugLog">If set to <c>true</c> debug log.</param>

	public ShaderCopyHACK()
	{
	}

	/// <summary>
	/// Walks go and every descendant. Each renderer's materials are replaced by clones that use the
	/// shader of the same name from Shader.Find.
	/// </summary>
	public static void HACKFixShadersFromAssetBundle( GameObject go, bool debugLog = false )
	{
		if( go == null )
			return;

		if( debugLog == true )
		{
			Debug.LogWarning("HACKFixShadersFromAssetBundle: " + go + " under parent " + go.transform.parent + " with " + go.transform.childCount + " children", go);
		}
		
		foreach( Renderer r in go.GetComponents<Renderer>() )
		{
			if( r == null )
				continue;
			
			Material[] mats = r.sharedMaterials;
			
			if( mats != null )
			{
				for( int i = 0; i < mats.Length; i++ )
				{
					Material mat = mats[i];
					if( mat != null && mat.shader != null )
					{
						// Cloning first leaves the original shared material, which other renderers
						// may use, on its old shader.
						Material clone = Object.Instantiate( mat );
						mats[i] = clone;
						
						string shaderName = mat.shader.name;
						// When Shader.Find returns null, the clone keeps the bundle's shader and
						// an error is logged.
						Shader shader = Shader.Find( shaderName );
						
						if( shader != null )
						{
							clone.shader = shader;
						}
						else
						{
							Debug.LogError( "Unable to refresh shader: " + shaderName + " in material " + mat.name );
						}
					}
					else
					{
						// Null slots and materials with no shader pass through unchanged.
						mats[i] = mat;
					}
				}

				// sharedMaterials returns a copy of the array, so the edited array must be
				// assigned back.
				r.sharedMaterials = mats;
			}
		}

		// GetComponents only looks at this object, so children are handled by recursion.
		for( int i = 0; i < go.transform.childCount; i++ )
		{
			HACKFixShadersFromAssetBundle(go.transform.GetChild(i).gameObject,debugLog);
		}
	}
}
