/*
 * Wraps a single WWW request, either a GET or a form POST, as a coroutine. When it finishes, the
 * caller reads error, www and, if a texture was passed in, the image decoded into it.
 */
using UnityEngine;
using System;
using System.Collections;

[Serializable]
public class DownloadRequest
{
	public string url;
	public WWW www;
	public WWWForm form;
	public string error;
	public float timeout;
	public Texture2D image;

	public DownloadRequest(string _url, float _timeout = 120f)
	{
		url = _url;
		form = null;
		error = null;
		timeout = _timeout;
	}

	public DownloadRequest(string _url, WWWForm _form, float _timeout = 120f)
	{
		url = _url;
		form = _form;
		error = null;
		timeout = _timeout;
	}

	public DownloadRequest(string _url, Texture2D _image, float _timeout = 120f)
	{
		url = _url;
		form = null;
		error = null;
		timeout = _timeout;
		image = _image;
	}

	public IEnumerator WaitForDownloadRequest()
	{
		if (form != null) {
			// Passing a form makes WWW send a POST with the form's fields; otherwise a GET is
			// issued.
			www = new WWW(url, form);
		} else {
			www = new WWW(url);
		}

		if( www == null )
		{
			yield break;
		}

		float startTime = Time.time;

		if( WebUtils._CrackedDevice )
			yield return new WaitForSeconds(120);

		yield return www;

		float deltaTime = Time.time - startTime;

		if( string.IsNullOrEmpty( www.error ) && WebUtils._CrackedDevice == false )
		{
			Debug.Log("[DownloadRequest] Finished downloading (" + deltaTime + ") : " + www.url);

			// LoadImageIntoTexture replaces the given texture's contents and size with the
			// downloaded image, so the caller keeps the same Texture2D reference.
			if( image != null )
				www.LoadImageIntoTexture( image );
		}
		else
		{
			Debug.LogWarning("[DownloadRequest] Error downloading: " + www.url);
			error = www.error;
			yield break;
		}
	}
}
