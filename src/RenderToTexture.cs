/*
 * Declares an empty MonoBehaviour and an empty serializable settings class.
 */
using UnityEngine;

public class RenderToTexture : MonoBehaviour 
{
}

[System.Serializable]
public class RenderToTextureSettings
{
}
