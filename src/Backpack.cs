/*
 * Keeps a user's owned part ids and saved gun slots, and moves them between the game and the web
 * service. DownloadBackpack fetches the user's XML, and LoadFromXml builds a Backpack from it that
 * is installed as UserInformation.backpack. Ownership then changes through AddOwnedPart and
 * RemoveOwnedPart, and SaveOwnedLists posts the id list back. originalOwnedPartIds is the snapshot
 * of what was last loaded or saved, and OwnedPartsNeedToBeSaved compares against it so saves run
 * only when something changed. ShareCurrentGun posts the current gun and reads back its GUID,
 * while the load methods start a gun download by slot index or by GUID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Xml;
using UnityEngine;
using Facebook.Unity;

public class Backpack {
	public delegate void UploadScreenshotCallback(string _screenshotLocation);
	/// <summary>
	/// Receives the GUID returned by the save request, or null when the request failed or the
	/// response held no usable GUID.
	/// </summary>
	public delegate bool SaveFinishedCallback(string _guid);
	public delegate void UploadFinishedCallback(bool _result);

	#region class SavedGunInformation ============================================================

	/// <summary>
	/// Holds one saved gun parsed from a SavedGun XML node; the node itself is kept so its parts
	/// can be read later by GetSavedGunsPartIds and passed to GunModel.DownloadSavedGun.
	/// </summary>
	class SavedGunInformation {
		public int index = -1;
		public string name;
		public string guid;
		public System.Xml.XmlNode xmlNode;

		public SavedGunInformation(System.Xml.XmlNode _xmlNode) {
			xmlNode = _xmlNode;
			// Only the first Data child is inspected, and within it only the first GUID child; the
			// two breaks stop both loops after that.
			foreach (System.Xml.XmlNode childNode in xmlNode.ChildNodes) {
				if (XML.InvalidXmlNode(childNode,"Data")) { continue; }
				foreach (System.Xml.XmlNode dataNode in childNode.ChildNodes) {
					if (XML.InvalidXmlNode(dataNode,"GUID")) { continue; }
					guid = dataNode.InnerText.Trim();
					// A 38-character value has its first and last characters dropped, which turns
					// a braced GUID into its 36-character form; anything that then fails
					// WebUtils.IsValidGUID leaves guid null.
					if (guid.Length == 38) {
						guid = guid.Substring(1,guid.Length-2);
					}
					if (!WebUtils.IsValidGUID(guid)) {
						guid = null;
					}
					break;
				}
				break;
			}
			// index stays -1 when either attribute is missing, and name may be set even when index
			// is rejected. int.TryParse writes its result before the check, so "abc" leaves index
			// 0 and "-2" leaves -2; callers treat only index > 0 as a usable slot.
			if (xmlNode.Attributes["index"] == null || xmlNode.Attributes["name"] == null) { return; }
			name = xmlNode.Attributes["name"].Value;
			if (name.Length == 0) { return; }
			if (!int.TryParse(xmlNode.Attributes["index"].Value,out index) || index <= 0) { return; }
		}
	}
	#endregion ====================================================================================

	private const string loadSceneName = "Load_Scene";

	/// <summary>
	/// Cache of part objects built from ownedPartIds; it is null until AddOwnedPart or
	/// UpdateOwnedPartList first runs.
	/// </summary>
	public List<PartInformation> ownedParts;
	/// <summary>
	/// Saved gun slots keyed by their positive index.
	/// </summary>
	private Dictionary<int,SavedGunInformation> savedGuns = new Dictionary<int, SavedGunInformation>();
	/// <summary>
	/// The id list that SaveOwnedLists uploads and OwnsPart checks.
	/// </summary>
	public List<int> ownedPartIds = new List<int>();
    /// <summary>
    /// Copy of ownedPartIds as of the last load or successful save, used only to detect unsaved
    /// changes.
    /// </summary>
    public List<int> originalOwnedPartIds = new List<int>();

	public Backpack() {

	}

	public bool OwnsPart(PartInformation _partInfo) {
		return _partInfo != null ? ownedPartIds.Contains(_partInfo.id) : false;
	}

	/// <summary>
	/// Negative ids are ignored, but id 0 is accepted here even though SaveOwnedLists does not send
	/// ids &lt;= 0. The id is appended only when missing, so the id list gains no duplicates.
	/// </summary>
	public void AddOwnedPart(PartInformation _partInfo) {
		if (_partInfo == null || _partInfo.id < 0) { return; }
		if (ownedParts == null) {
			ownedParts = new List<PartInformation>();
		}
		if (ownedParts.Contains(_partInfo)) { return; }
		ownedParts.Add(_partInfo);
		if (!ownedPartIds.Contains(_partInfo.id)) {
			ownedPartIds.Add(_partInfo.id);
		}
	}

	public void RemoveOwnedPart(PartInformation _partInfo) {
		if (_partInfo == null || _partInfo.id < 0) { return; }
		if (ownedParts != null && ownedParts.Contains(_partInfo)) {
			ownedParts.Remove(_partInfo);
		}
		if (ownedPartIds.Contains(_partInfo.id)) {
			ownedPartIds.Remove(_partInfo.id);
		}
	}

	/// <summary>
	/// Rebuilds ownedParts from ownedPartIds; ids that PartInformation.GetPartInformation cannot
	/// resolve are skipped, so ownedParts can be shorter than the id list.
	/// </summary>
	public void UpdateOwnedPartList() {
		if (ownedParts == null) {
			ownedParts = new List<PartInformation>();
		} else {
			ownedParts.Clear();
		}
		foreach (int partid in ownedPartIds) {
			PartInformation pInfo = PartInformation.GetPartInformation(partid);
			if (pInfo != null) {
				ownedParts.Add(pInfo);
			}
		}
	}

	/// <summary>
	/// Order is ignored: original [1,2] against owned [2,1] has equal counts and every id present,
	/// so it returns false, while owned [1,3] returns true because 2 is missing. After the count
	/// test only originals are looked up, so original [1,1] against owned [1,2] also returns false.
	/// </summary>
	public bool OwnedPartsNeedToBeSaved() {
		if (ownedPartIds.Count != originalOwnedPartIds.Count) { return true; }
		foreach (int id in originalOwnedPartIds) {
			if (!ownedPartIds.Contains(id)) { return true; }
		}
		return false;
	}

	public string GetSavedGunName(int _index) {
		return savedGuns.ContainsKey(_index) ? savedGuns[_index].name : null;
	}

	public string GetSavedGunGUID(int _index) {
		return savedGuns.ContainsKey(_index) ? savedGuns[_index].guid : null;
	}

	/// <summary>
	/// Unknown indices are ignored silently. The load dialog is closed and the downloading scene
	/// shown before the download coroutine starts, and GunModel.downloadingGun is set before the
	/// DownloadingSavedGun event is raised.
	/// </summary>
	public void LoadSavedGunFromIndex(int _index) {
		if (!savedGuns.ContainsKey(_index)) { return; }
		Debug.Log("[Backpack] LoadSavedGunFromIndex "+_index);
		SavedGunInformation savedGunInfo = savedGuns[_index];
		CloseLoadDialog();
		UIManager.DisplayDownloadingScene(true);
		GunModel tempGun = GunModel.CreateInstance(SceneManager.GunType,SceneManager.GunRootCategory);
		tempGun.name = savedGunInfo.name;
		ModeManager.Coroutine(tempGun.DownloadSavedGun(savedGunInfo.xmlNode));
		GunModel.downloadingGun = tempGun;
		ModeManager.ProcessEvent("DownloadingSavedGun");
	}

	/// <summary>
	/// Same sequence as LoadSavedGunFromIndex, but the gun comes from a GUID alone, so it needs no
	/// backpack entry and gets a fixed display name.
	/// </summary>
	public static void LoadSavedGunFromGUID(string _guid)
    {
		Debug.Log("[Backpack] LoadSavedGunFromGUID "+_guid);
		CloseLoadDialog();
		UIManager.DisplayDownloadingScene(true);

		GunModel tempGun = GunModel.CreateInstance(SceneManager.GunType,SceneManager.GunRootCategory);
		tempGun.name = "Shared Gun";
		ModeManager.Coroutine(tempGun.DownloadSavedGunFromGUID(_guid));
		GunModel.downloadingGun = tempGun;
		ModeManager.ProcessEvent("DownloadingSavedGun");
	}

	/// <summary>
	/// Starts a save with the uploading scene shown, only when the owned ids differ from the
	/// snapshot; the coroutine is started, not awaited, so this returns before the upload finishes.
	/// </summary>
	public static void SavedOwnedLists () {
		if (!UserInformation.canSaveAndLoad) { return; }
		if (UserInformation.backpack.OwnedPartsNeedToBeSaved()) {
			ModeManager.Coroutine(UserInformation.backpack.SaveOwnedLists(true));
		} 
	}

    /// <summary>
    /// A null callback ends the coroutine before anything is captured.
    /// </summary>
    public static IEnumerator UploadScreenshot(UploadScreenshotCallback _callback, string _shareGUID)
    {
        if (_callback == null) { yield break; }
        // ReadPixels reads the current screen, so waiting for the end of the frame lets rendering
        // finish before the capture.
        yield return new WaitForEndOfFrame();
        int width = Screen.width;
        int height = Screen.height;
        var tex = new Texture2D(width, height, TextureFormat.RGB24, false);
        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        tex.Apply();
        // Only the PNG bytes are kept, so the texture is destroyed right after encoding.
        byte[] bytes = tex.EncodeToPNG();
        UnityEngine.Object.Destroy(tex);

        ModeManager.Coroutine(UploadScreenshotToWeb(_callback, bytes, _shareGUID));
    }

    /// <summary>
    /// Posts the image and a message containing the share URL to the Graph API me/photos endpoint.
    /// FB.API is given no result callback, and _callback is invoked with "FINISHED" right after the
    /// request is issued rather than when it completes.
    /// </summary>
    public static IEnumerator UploadScreenshotToWeb(UploadScreenshotCallback _callback, byte[] bytes, string _shareGUID)
    {
        string shareLocation = "share";
        WWWForm wwwForm = new WWWForm();
        wwwForm.AddBinaryData("image", bytes, "test.png");
        wwwForm.AddField("message", "Check out my build in @GUNSTRUCTION.\nThe Ultimate 3D Firearm Configurator.:\n"+WebUtils.ShareURL(_shareGUID));
        FB.API("me/photos", HttpMethod.POST, null, wwwForm);

        _callback("FINISHED");
        yield return false;
    }

    private static void LogCallback(ResultBase result)
    {
        Debug.LogError("[Backpack] LogCallback error " + result.Error);
    }

    /// <summary>
    /// Variant of ShareCurrentGun that sends only the gun's own form data: userSave is false, so no
    /// slot, name or user fields are added and the returned gun is not stored in savedGuns. The
    /// GUID comes from the first SavedGun node under a SavedGuns root, and the callback receives
    /// null on any failure.
    /// </summary>
    public static IEnumerator ShareCurrentGun_iOS(SaveFinishedCallback _callback = null, int _index = -1, string _saveName = null)
    {
		Debug.Log("[Backpack] ShareCurrentGun "+_index+" with name "+_saveName);
		UIManager.DisplayUploadingScene(true);

		WWWForm form = new WWWForm();

		bool userSave = false;
		GunModel.currentGun.AddFormData(form, userSave);
		
		DownloadRequest request = WebUtils.SaveGunQuery(form);
		yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());
		string generatedGuid = null;
		if (!string.IsNullOrEmpty(request.error)) {
			Debug.LogWarning("[Backpack] ShareCurrentGun Failed to save specified gun: "+request.error);
		} else {
			Debug.Log("[Backpack] ShareCurrentGun save query Result:\n" + request.www.text);
			
			XmlNode savedGunNode = null;
			XmlNode rootNode = XML.LoadRootXmlNode(request.www.text,"SavedGuns");
			if (rootNode != null) {
				foreach (XmlNode childNode in rootNode.ChildNodes) {
					if (XML.InvalidXmlNode(childNode,"SavedGun")) { continue; }
					savedGunNode = childNode;
					break;
				}
				
				if (savedGunNode != null) {
					SavedGunInformation savedGun = new SavedGunInformation(savedGunNode);
					generatedGuid = savedGun.guid;
					if (userSave) {
						UserInformation.backpack.savedGuns[_index] = savedGun;
					}
				}
			}
		}

		// The uploading scene is hidden and SplytUtils.SavedGun called whether or not the save
		// succeeded, here and in ShareCurrentGun.
		UIManager.DisplayUploadingScene(false);
		SplytUtils.SavedGun(_index);

		if (_callback != null) {
			_callback(generatedGuid);
		}
	}

	/// <summary>
	/// Saves the current gun and hands its new GUID to the callback. Pending owned-part changes are
	/// saved first and waited on, so that save finishes before the gun request is built.
	/// </summary>
	public static IEnumerator ShareCurrentGun(SaveFinishedCallback _callback = null, int _index = -1, string _saveName = null) {
        Debug.Log("[Backpack] ShareCurrentGun " + _index + " with name " + _saveName);
        UIManager.DisplayUploadingScene(true);
		if (UserInformation.canSaveAndLoad && UserInformation.backpack.OwnedPartsNeedToBeSaved()) {
			yield return ModeManager.Coroutine(UserInformation.backpack.SaveOwnedLists());
		}

		WWWForm form = new WWWForm();

		bool userSave = false;
		// The gun goes into a user slot only when a non-negative index, a name and save/load
		// rights are all present; _index = -1 or a null name makes it an anonymous share.
		if (_index >= 0 && _saveName != null && UserInformation.canSaveAndLoad) {
			form.AddField("saveSlot", _index);
			form.AddField("saveName", WWW.EscapeURL(_saveName));
			userSave = true;
		}

		if (UserInformation.canSaveAndLoad) {
			form.AddField("userId", UserInformation.id);
			form.AddField("userName", WWW.EscapeURL(UserInformation.userName));
		}
		GunModel.currentGun.AddFormData(form, userSave);
		
		DownloadRequest request = WebUtils.SaveGunQuery(form);
		yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());
		string generatedGuid = null;
		if (!string.IsNullOrEmpty(request.error)) {
			Debug.LogWarning("[Backpack] ShareCurrentGun Failed to save specified gun: "+request.error);
		} else {
			Debug.Log("[Backpack] ShareCurrentGun save query Result:\n" + request.www.text);
			XmlNode savedGunNode = null;
			// Only the first SavedGun child of the SavedGuns root is used; a missing root or child
			// leaves generatedGuid null.
			XmlNode rootNode = XML.LoadRootXmlNode(request.www.text,"SavedGuns");
			if (rootNode != null) {
				foreach (XmlNode childNode in rootNode.ChildNodes) {
					if (XML.InvalidXmlNode(childNode,"SavedGun")) { continue; }
					savedGunNode = childNode;
					break;
				}
				
				if (savedGunNode != null) {
					SavedGunInformation savedGun = new SavedGunInformation(savedGunNode);
					generatedGuid = savedGun.guid;
					// The indexer replaces any gun already in that slot, unlike the Add used when
					// loading.
					if (userSave) {
						UserInformation.backpack.savedGuns[_index] = savedGun;
					}
				}
			}
		}

		UIManager.DisplayUploadingScene(false);
        SplytUtils.SavedGun(_index);

        if (_callback != null) {
			// The callback's bool return value is not used.
			_callback.Invoke(generatedGuid);
		}
	}

	/// <summary>
	/// Replaces UserInformation.backpack with the user's stored backpack. Without save/load rights
	/// an empty backpack is installed at once, before any downloading scene is shown.
	/// </summary>
	public static IEnumerator DownloadBackpack(bool _showDownloadingScene = false) {
		Debug.Log("[Backpack] DownloadBackpack");
		if (!UserInformation.canSaveAndLoad) {
			UserInformation.backpack = new Backpack();
			yield break;
		}
		if (_showDownloadingScene) {
			UIManager.DisplayDownloadingScene(true);
		}

		if (UserInformation.canSaveAndLoad) {
			DownloadRequest request = WebUtils.UserLoadQuery();
			if (request != null) {
				yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());
				if (string.IsNullOrEmpty(request.error)) {
					Backpack backpack = LoadFromXml(request.www.text);
					if (backpack != null) {
						UserInformation.backpack = backpack;
					} else {
						Debug.LogError("[MainMenuMode] Failed to load user saved from database");
					}
				} else {
					Debug.LogError("[MainMenuMode] Failed to load user saved information from the web "+request.error);
				}
			}
			// On a failed request or unparsable response the existing backpack is kept, and an
			// empty one is created only if none exists, so UserInformation.backpack is set after
			// this runs.
			if (UserInformation.backpack == null) {
				UserInformation.backpack = new Backpack();
			}
		}

		if (_showDownloadingScene) {
			UIManager.DisplayDownloadingScene(false);
		}
	}

	// Saves the backpacks owned parts back into the database
	public IEnumerator SaveOwnedLists(bool _showUploadingScene = false, UploadFinishedCallback _callback = null) {
		Debug.Log("[Backpack] SaveOwnedLists");
		if (!UserInformation.canSaveAndLoad) {
			yield break;
		}
		if (_showUploadingScene) {
			UIManager.DisplayUploadingScene(true);
		}

		WWWForm form = new WWWForm();
		form.AddField("userId",UserInformation.id);
		form.AddField("userName",UserInformation.userName);
		// numParts is the full list length, while the loop below skips ids <= 0, so there can be
		// fewer part fields than numParts.
		form.AddField("numParts",ownedPartIds.Count);
		for (int index=0;index<ownedPartIds.Count;++index) {
			int id = ownedPartIds[index];
			if (id <= 0) { continue; }
			// Field names use the 1-based list position padded to five digits, so the first id
			// goes in part_00001 and the twelfth in part_00012; a skipped id leaves a gap in the
			// numbering.
			string fieldIndex = (index+1).ToString("D5");
			form.AddField("part_"+fieldIndex,id);
		}
		DownloadRequest request = WebUtils.SaveOwnedQuery(form);
		yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());

		bool result = false;
		// The snapshot is refreshed only on success, so after a failure OwnedPartsNeedToBeSaved
		// still reports the changes and a later save sends them again.
		if (string.IsNullOrEmpty(request.error)) {
			originalOwnedPartIds.Clear();
			foreach (int id in ownedPartIds) {
				originalOwnedPartIds.Add(id);
			}
			result = true;
		} else {
			Debug.LogWarning("[Backpack] SaveOwnedLists Failed to save: "+request.error);
		}

		if (_showUploadingScene) {
			UIManager.DisplayUploadingScene(false);
		}
		if (_callback != null) {
			_callback(result);
		}
	}

	/// <summary>
	/// Returns null when there is no Backpack root; child sections may appear in any order, and
	/// unrecognised ones are ignored.
	/// </summary>
	public static Backpack LoadFromXml(string _content) {
		Debug.Log("[Backpack] Loading backpack from "+_content);
		XmlNode rootNode = XML.LoadRootXmlNode(_content,"Backpack");
		if (rootNode == null) { return null; }
		Backpack backpack = new Backpack();
		foreach (XmlNode childNode in rootNode.ChildNodes) {
			if (XML.InvalidXmlNode(childNode)) { continue; }
			switch (childNode.Name) {
				case "SavedGuns":
					backpack.GetSavedGunsFromXml(childNode);
					break;
				case "OwnedParts":
					backpack.LoadOwnedPartsFromXml(childNode);
					break;
			}
		}
		return backpack;
	}

	/// <summary>
	/// Only slots with a positive index are kept. Dictionary.Add throws if two SavedGun nodes carry
	/// the same index.
	/// </summary>
	void GetSavedGunsFromXml(XmlNode _node) {
		foreach (XmlNode childNode in _node.ChildNodes) {
			if (XML.InvalidXmlNode(childNode,"SavedGun")) { continue; }
			SavedGunInformation savedGun = new SavedGunInformation(childNode);
			if (savedGun != null && savedGun.index>0) {
				savedGuns.Add(savedGun.index,savedGun);
			}
		}
	}

	/// <summary>
	/// Ids are appended to the existing list, id 0 included, while unparsable or negative ids are
	/// logged and skipped. The snapshot is then reset to match, so a freshly loaded backpack
	/// reports nothing to save.
	/// </summary>
	void LoadOwnedPartsFromXml(XmlNode _node) {
		foreach (XmlNode childNode in _node.ChildNodes) {
			if (XML.InvalidXmlNode(childNode,"Part")) { continue; }
			if (childNode.Attributes["id"] == null) { continue; }
			int partId = -1;
			if (int.TryParse(childNode.Attributes["id"].Value,out partId) && partId >= 0) {
				ownedPartIds.Add(partId);
			} else {
				Debug.LogWarning("[Backpack] Failed to load owned part with id: "+childNode.Attributes["id"].Value);
			}
		}
        originalOwnedPartIds.Clear();
        foreach (int id in ownedPartIds)
        {
            originalOwnedPartIds.Add(id);
        }
	}

	/// <summary>
	/// Gathers part ids from the Parts children of every saved gun's XML node; the part nodes'
	/// names are not checked, and an id used by several guns appears once per use.
	/// </summary>
	public List<int> GetSavedGunsPartIds() {
		List<int> partIds = new List<int>();
		foreach (SavedGunInformation saveGunInfo in savedGuns.Values) {
			foreach (XmlNode childNode in saveGunInfo.xmlNode.ChildNodes) {
				if (XML.InvalidXmlNode(childNode,"Parts")) { continue; }
				foreach (XmlNode partNode in childNode.ChildNodes) {
					if (partNode.Attributes["id"] == null) { continue; }
					int partId = -1;
					if (int.TryParse(partNode.Attributes["id"].Value,out partId) && partId >= 0) {
						partIds.Add(partId);
					} else {
						Debug.LogWarning("[Backpack] Failed to load saved gun part id: "+partNode.Attributes["id"].Value);
					}
				}
			}
		}
		return partIds;
	}

	#region Saved Scene Management
	
	/// <summary>
	/// Both dialog methods use loadSceneName, so the dialog is opened and closed through the same
	/// scene.
	/// </summary>
	public static void DisplayLoadDialog() {
		UIManager.LoadScene(loadSceneName,true);
	}

	public static void CloseLoadDialog() {
		UIManager.UnloadScene(loadSceneName);
	}

	#endregion
}
