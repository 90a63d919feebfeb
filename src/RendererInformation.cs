/*
 * Records the renderer's materials on Awake so they can be swapped out and restored later. Camo
 * and colour are applied by switching each recorded material between the diffuse and camo shader
 * pairs, located by name and held in static fields. SetOriginalMaterials replaces the recorded
 * set. ApplySpecialMaterial overrides the displayed materials without touching that set, so
 * RevertToOriginalMaterials can bring it back.
 */
using UnityEngine;

public class RendererInformation : MonoBehaviour
{
	public static Shader camoShader;
	public static Shader diffuseShader;
	public static Shader lowResDiffuseShader;
	public static Shader lowResCamoShader;
	public Material[] originalMaterials;

	public void Awake()
	{
		// Every instance's Awake reassigns these statics, so the latest Shader.Find result is what
		// all instances use.
		camoShader = Shader.Find("SWAP_Camo");
		diffuseShader = Shader.Find("SWAP_Diffuse");
		lowResDiffuseShader = Shader.Find("SWAP_Diffuse_LowRes");
		lowResCamoShader = Shader.Find("SWAP_Camo_LowRes");
        
		if (GetComponent<Renderer>() == null || GetComponent<Renderer>().materials.Length == 0)
			return;

		// Only captured when none are set yet, so an earlier SetOriginalMaterials call is kept.
		if (originalMaterials == null)
		{
			originalMaterials = GetComponent<Renderer>().materials;
		}
	} // Awake()

	/// <summary>
	/// Fills every slot with the one material, shows it and makes it the set that revert and
	/// camo/colour changes work on.
	/// </summary>
	public void SetOriginalMaterials(Material _material)
	{
		if (GetComponent<Renderer>() == null || GetComponent<Renderer>().materials.Length == 0)
			return;

		int size = GetComponent<Renderer>().materials.Length;
		originalMaterials = new Material[size];
		for (int i = 0; i < size; ++i)
		{
			originalMaterials[i] = _material;
		}
		GetComponent<Renderer>().materials = originalMaterials;
	} // SetOriginalMaterials()

	/// <summary>
	/// Uses a fresh array, so originalMaterials is left untouched for RevertToOriginalMaterials.
	/// </summary>
	public void ApplySpecialMaterial(Material _material)
	{
		if (GetComponent<Renderer>() == null || GetComponent<Renderer>().materials.Length == 0)
			return;

		int size = GetComponent<Renderer>().materials.Length;
		Material[] tempMats = new Material[size];
		for (int i = 0; i < size; ++i)
		{
			tempMats[i] = _material;
		}
		GetComponent<Renderer>().materials = tempMats;
	} // ApplySpecialMaterial()

	public void RevertToOriginalMaterials()
	{
		if (GetComponent<Renderer>() != null && originalMaterials != null)
		{
			GetComponent<Renderer>().materials = originalMaterials;
		}
	} // RevertToOriginalMaterials()

	public bool SetCamo(CamoSwatch _camoSwatch, float _camoScale)
	{
		if (GetComponent<Renderer>() == null || GetComponent<Renderer>().materials.Length == 0)
			return false;

		if (originalMaterials == null)
			return false;

		// Diffuse materials are first switched to their camo counterpart. Any material whose
		// shader is still not camo after that is skipped.
		foreach (Material _material in originalMaterials)
		{
			if (_material.shader.name == diffuseShader.name)
				_material.shader = camoShader;

			if (_material.shader.name == lowResDiffuseShader.name)
				_material.shader = lowResCamoShader;

			if (_material.shader.name != camoShader.name && _material.shader.name != lowResCamoShader.name)
				continue;

			_material.SetTexture("_Camo", _camoSwatch.texture);

			_material.SetFloat("_CamoSpread", _camoScale);
		}
		// Reassigning the recorded array also replaces any special material currently shown.
		GetComponent<Renderer>().materials = originalMaterials;
		return true;
	}

	public bool SetColor(ColorSwatch _colorSwatch)
	{
		if (GetComponent<Renderer>() == null || GetComponent<Renderer>().materials.Length == 0)
			return false;

		if (originalMaterials == null)
			return false;

		// Camo materials are switched back to the diffuse variants before the colour is set. Other
		// shaders keep their own colour.
		foreach (Material _material in originalMaterials)
		{
			if (_material.shader.name == camoShader.name)
				_material.shader = diffuseShader;

			if (_material.shader.name == lowResCamoShader.name)
				_material.shader = lowResDiffuseShader;

			if (_material.shader.name != diffuseShader.name && _material.shader.name != lowResDiffuseShader.name)
				continue;

			_material.color = _colorSwatch.color;
		}
		GetComponent<Renderer>().materials = originalMaterials;
		return true;
	}

	public bool SetCamoScale(float _camoScale)
	{
		if (GetComponent<Renderer>() == null || GetComponent<Renderer>().materials.Length == 0)
			return false;

		foreach (Material _material in originalMaterials)
		{
			// Only materials using the high-resolution camo shader are updated here.
			if (_material.shader == camoShader)
			{
				_material.SetFloat("_CamoSpread", _camoScale);
			}
		}
		GetComponent<Renderer>().materials = originalMaterials;
		return true;
	}
}
