using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Downloads the font bundles once (one per FONT_NAMES member, holding a Font asset named
/// "<Name>_<pixels>" for every size in the fontSizes table) and hands the fonts to UI elements by
/// name and size, the pixel size picked for the screen height.
/// </summary>
public class FontManager
{
	public enum FONT_NAMES
	{
		Regular,
		Bold,
	}
	
	public enum FONT_SIZES
	{
		small,
		medium,
		large,
	}
	
	public delegate void AssetDownloadedCallback(UnityEngine.Object _object, string _identifier);
	
	private static FontManager instance = null;
	public static FontManager Instance
	{
		get
		{
			if (instance == null)	{ instance = new FontManager(); }
			return instance;
		}
	}
	
	// Pixel sizes by screen height, sorted by resolution.
	private static fontSizes[] sizeTable =
	{
		new fontSizes(480, 12, 16, 22),
		new fontSizes(768, 16, 22, 30),
		new fontSizes(1536, 32, 44, 60),
	};
	
	private Dictionary<string, Font> fonts = new Dictionary<string, Font>();
	
	/// <summary>
	/// Fetches every font bundle and keeps its fonts, then calls _onPrepared. A bundle that fails is
	/// logged and skipped, so its elements keep the default font.
	/// </summary>
	public IEnumerator PrepareFonts(Action _onPrepared)
	{
		foreach (FONT_NAMES fontName in Enum.GetValues(typeof(FONT_NAMES)))
		{
			DownloadRequest request = WebUtils.FontQuery(fontName.ToString());
			yield return request.WaitForDownloadRequest();
			
			if (!string.IsNullOrEmpty(request.error) || request.www == null || request.www.assetBundle == null)
			{
				Debug.LogError("[FontManager] Failed to load font bundle " + request.url + " error " + request.error);
				continue;
			}
			
			AssetBundle bundle = request.www.assetBundle;
			foreach (fontSizes row in sizeTable)
			{
				foreach (int pixels in new int[] { row.small, row.medium, row.large })
				{
					string assetName = FontAssetName(fontName, pixels);
					if (fonts.ContainsKey(assetName))	{ continue; }
					
					Font font = bundle.LoadAsset(assetName, typeof(Font)) as Font;
					if (font == null)
					{
						Debug.LogWarning("[FontManager] Font " + assetName + " is not in " + request.url);
						continue;
					}
					fonts[assetName] = font;
				}
			}
			// Unload(false) keeps the fonts already loaded from the bundle.
			bundle.Unload(false);
			request.www.Dispose();
		}
		
		Debug.Log("[FontManager] Fonts prepared: " + fonts.Count);
		if (_onPrepared != null)	{ _onPrepared(); }
	}
	
	/// <summary>
	/// Calls back at once with the font for the current screen height, or with null (the default
	/// font) when it was not downloaded.
	/// </summary>
	public void GetFont(FONT_NAMES _font, FONT_SIZES _size, AssetDownloadedCallback _callback)
	{
		string assetName = FontAssetName(_font, PixelSize(_size));
		Font font = null;
		if (!fonts.TryGetValue(assetName, out font))
		{
			Debug.LogWarning("[FontManager] Font " + assetName + " not loaded, using the default font");
		}
		if (_callback != null)	{ _callback(font, assetName); }
	}
	
	private static string FontAssetName(FONT_NAMES _font, int _pixels)
	{
		return _font.ToString() + "_" + _pixels;
	}
	
	// The row with the largest resolution not above the screen height, or the first row.
	private static int PixelSize(FONT_SIZES _size)
	{
		fontSizes row = sizeTable[0];
		foreach (fontSizes candidate in sizeTable)
		{
			if (candidate.resolution <= Screen.height)	{ row = candidate; }
		}
		
		switch (_size)
		{
		case FONT_SIZES.small:
			return row.small;
		case FONT_SIZES.large:
			return row.large;
		default:
			return row.medium;
		}
	}
}
