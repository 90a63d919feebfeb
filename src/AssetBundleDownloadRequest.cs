/*
 * Describes one asset bundle fetch and runs it as a coroutine. A constructor records the bundle
 * name, the cache revision and one of two callback kinds. WaitForDownloadRequest then waits for
 * the cache, downloads the bundle or loads it from cache, and loads a GameObject asset named after
 * the bundle. It passes the result to whichever callbacks are set. On failure ErrorOccurred stores
 * the message and notifies the plain callback with a null object. The error and success paths both
 * call WebUtils.RemoveDownloadingAssetBundle with the bundle name.
 */
using UnityEngine;
using System;
using System.Collections;
using Gunstruction;

[Serializable]
public class AssetBundleDownloadRequest
{
	public delegate void AssetBundleDownloadedCallback(UnityEngine.Object _object, string _identifier, BundleInformation _bundleInfo);
	public delegate void AssetDownloadedCallback(UnityEngine.Object _object, string _identifier);

	public AssetDownloadedCallback callback;
	/// <summary>
	/// Only the constructor that takes a BundleInformation fills this, and that BundleInformation
	/// is passed back to it unchanged.
	/// </summary>
	public AssetBundleDownloadedCallback callbackAB;
	public string bundleName;
	public int revision;
	public string error;
	public float timeout;
	/// <summary>
	/// When false, the plain callback receives the loaded asset and callbackAB receives the
	/// bundle's mainAsset; when true, both receive the AssetBundle itself.
	/// </summary>
	public bool returnBundle = false;
	public BundleInformation bundle;

	public AssetBundleDownloadRequest(PrefabInformation _prefab, AssetDownloadedCallback _callback, bool _returnBundle = false, float _timeout = 120f)
	{
		bundleName = _prefab.name;
		revision = _prefab.revision;
		if( _callback != null )
			callback += _callback;
		error = null;
		timeout = _timeout;
		returnBundle = _returnBundle;
	}

	public AssetBundleDownloadRequest(string _name, int _revision, AssetDownloadedCallback _callback, bool _returnBundle = false, float _timeout = 120f)
	{
		bundleName = _name;
		revision = _revision;
		if( _callback != null )
			callback += _callback;
		error = null;
		timeout = _timeout;
		returnBundle = _returnBundle;
	}

	public AssetBundleDownloadRequest(string _name, int _revision, AssetBundleDownloadedCallback _callback, BundleInformation _bundle, bool _returnBundle = false, float _timeout = 120f)
	{
		bundleName = _name;
		revision = _revision;
		bundle = _bundle;
		if( _callback != null )
			callbackAB += _callback;
		error = null;
		timeout = _timeout;
		returnBundle = _returnBundle;
	}

	public IEnumerator WaitForDownloadRequest()
	{
		// LoadFromCacheOrDownload needs the cache, so the coroutine polls once per frame until
		// Caching.ready is set.
		while( !Caching.ready )
		{
			yield return null;
		}

		string url = WebUtils.AssetBundleURL( bundleName );
		// revision is the cache version: a bundle cached under the same URL and revision is loaded
		// locally, otherwise it is downloaded.
		WWW www = WWW.LoadFromCacheOrDownload( url, revision );

		if( www == null )
		{
			yield break;
		}

		if( WebUtils._CrackedDevice )
			yield return new WaitForSeconds(120);

		yield return www;

		if( string.IsNullOrEmpty( www.error ) )
		{
			if( www.assetBundle == null || WebUtils._CrackedDevice )
			{
				Debug.LogWarning("[AssetBundleDownloadRequest] Error downloading: " + www.url + " Returned null asset bundle");
				ErrorOccurred("Null Asset Returned");
				yield break;
			}
		}
		else
		{
			Debug.LogWarning("[AssetBundleDownloadRequest] Error downloading: " + www.url);
			ErrorOccurred( www.error );
			yield break;
		}

		AssetBundle assetBundle = www.assetBundle;
		// The asset name looked up is the bundle name itself, so the bundle must contain a
		// GameObject of that name for request.asset to be non-null.
		AssetBundleRequest request = assetBundle.LoadAssetAsync( bundleName, typeof( GameObject ) );

		yield return request;

		WebUtils.RemoveDownloadingAssetBundle( bundleName );

		Debug.Log("[AssetBundleDownloadRequest] Finished downloading: " + www.url + " Sending downloaded callback(s)");

		if( callback != null )
		{
			if( returnBundle == false )
				callback( request.asset, bundleName );
			else
				callback( assetBundle, bundleName );
		}

		if( callbackAB != null )
		{
			if( returnBundle == true )
				callbackAB( assetBundle, bundleName, bundle );
			else
				callbackAB( assetBundle.mainAsset, bundleName, bundle );
		}

		// Unload(false) frees the bundle's data but keeps objects already loaded from it, so
		// callbacks must take what they need before returning.
		assetBundle.Unload( false );
		www.Dispose();
		Resources.UnloadUnusedAssets();
	}

	void ErrorOccurred(string _error)
	{
		error = _error;
		// Call the callback with null to indicate failure.
		if( callback != null )
		{
			// A null object tells the plain callback the request failed; the message stays
			// readable in error.
			callback( null, bundleName );
		}

		WebUtils.RemoveDownloadingAssetBundle( bundleName );
	}
}
