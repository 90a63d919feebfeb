/*
 * Drives the save dialog. Load pairs each "Text_Slot<n>" field with its "Save_Slot<n>" button in
 * one per-slot cluster and fills the field with the name stored in PlayerPrefs, or with the
 * empty-slot placeholder. Entering a name or pressing a slot button goes through SaveGun, which
 * records the target slot and name in shared fields. It then uploads at once for a free slot, or
 * shows an overwrite prompt and hides the scene until the OVERWRITE_SAVE_EVENT answer. The upload
 * callbacks show the share URL and relabel the slot, and SaveGunCallback_iOS stores the returned
 * GUID where LoadScene reads it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SaveScene : UIScene
{
    private const string EMPTY_SAVE_SLOT = " - EMPTY - ";

    public const string OVERWRITE_SAVE_EVENT = "OverwriteSave";

    public const string overwriteSavePromptMessage = "OVERWRITE SAVED GUN?";

    private const string unauthorizedMessage = "YOU MUST BE LOGGED IN TO\nYOUR GUNBUILDER.EXAMPLE ACCOUNT TO\nACCESS THE SAVE FEATURES";

    // cached references for textFields to display share URL and save names
    private UITextField shareUrlTextField;

    /// <summary>
    /// Clusters keyed by the slot number parsed from element names. A field and a button with the
    /// same number share one cluster.
    /// </summary>
    private Dictionary<int, SavedGunUIElements> savedGunUIElements = new Dictionary<int, SavedGunUIElements>();
    /// <summary>
    /// The pending save target is set by SaveGun and read by the overwrite handler and the
    /// callbacks; -1 means no save has been started.
    /// </summary>
    private int saveSlot = -1;
    private string saveName;

    public override void OnStart()
    {
        type = UISceneType.SaveScene;
    }

    public override void Load()
    {
        Debug.Log("[SaveScene] Loading scene: " + name);

        base.Load();

        foreach (SceneElementInformation data in elements)
        {
            UIElement element = data.element;
            string prefix = null;
            switch (element.type)
            {
                case UIElementType.TextField:
                    if (element.name.Equals("Save_SaveCode"))
                    {
                        shareUrlTextField = (UITextField)element;
                        shareUrlTextField.SetDynamicText(string.Empty);
                        // continue moves on to the next element, so the share field never goes
                        // through the slot parsing below.
                        continue;
                    }
                    prefix = "Text_Slot";
                    break;
                case UIElementType.Button:
                    prefix = "Save_Slot";
                    break;
                default:
                    // Elements other than text fields and buttons are skipped.
                    continue;
            }

            if (!element.name.StartsWith(prefix))
            {
                continue;
            }

            int index = -1;
            // With prefix "Text_Slot", the name "Text_Slot2" gives slot 2.
            if (!int.TryParse(element.name.Substring(prefix.Length), out index) || index < 0)
            {
                Debug.LogWarning("[SaveScene] Failed to parse save slot id: " + element.name.Substring(prefix.Length));
                break;
            }

            SavedGunUIElements uiCluster = null;
            // Whichever of the field and the button comes first creates the cluster, and the
            // second one joins it.
            if (!savedGunUIElements.ContainsKey(index))
            {
                uiCluster = new SavedGunUIElements();
                savedGunUIElements.Add(index, uiCluster);
            }
            else
            {
                uiCluster = savedGunUIElements[index];
            }

            if (savedGunUIElements == null)
                break;

            switch (element.type)
            {
                case UIElementType.TextField:
                    string savedName = PlayerPrefs.GetString(SceneManager.GunType + "_SlotName_" + index.ToString(), string.Empty);
                    // The placeholder is also stored as the cluster's saveName, which is how
                    // SaveGun recognises a free slot.
                    if (string.IsNullOrEmpty(savedName)) savedName = EMPTY_SAVE_SLOT;
                    uiCluster.saveName = savedName;
                    UITextField tempField = (UITextField)element;
                    tempField.nonFocusedText = savedName;
                    tempField.SetDynamicText(savedName);
                    uiCluster.textField = tempField;
                    break;
                case UIElementType.Button:
                    uiCluster.saveButton = (UIButton)element;
                    break;
            }
        }
    }

    public override void Unload()
    {
        Debug.Log("[SaveScene] Unlading scene: " + name);

        base.Unload();

        savedGunUIElements.Clear();
    }

    public override bool ProcessEvent(string _event, string _value, string _value2)
    {
        Debug.Log("[SaveScene] Processing Event: " + _event + " Data: " + _value);

        switch (_event)
        {
            case "GenerateShareURL":
                // Slot -1 and a null name share the gun without tying it to a slot.
                // ShareGunCallback puts the resulting URL in the share field.
                ModeManager.Coroutine(Backpack.ShareCurrentGun(ShareGunCallback, -1, null));
                SplytUtils.SharedGun(false);
                return true;
            case "TextFieldFocused":
                foreach (int slot in savedGunUIElements.Keys)
                {
                    UITextField field = savedGunUIElements[slot].textField;
                    if (field == null || !field.name.Equals(_value))
                        continue;

                    // The placeholder is cleared when its field gains focus, so typing starts from
                    // an empty field.
                    if (field.text.Equals(EMPTY_SAVE_SLOT))
                    {
                        field.text = string.Empty;
                    }
                    break;
                }
                return true;
            case "TextFieldEntered":
                foreach (int slot in savedGunUIElements.Keys)
                {
                    SavedGunUIElements uiCluster = savedGunUIElements[slot];
                    if (uiCluster == null || uiCluster.textField == null || !uiCluster.textField.name.Equals(_value))
                        continue;

                    // Saving requires canSaveAndLoad; otherwise only a message is shown.
                    if (!UserInformation.canSaveAndLoad)
                    {
                        UIManager.DisplayMessageScene(
                            unauthorizedMessage,
                            "CloseMessageBox",
                            string.Empty
                        );
                        return true;
                    }

                    string tempName = uiCluster.textField.text.Trim();
                    // A blank name, or the untouched placeholder, saves nothing.
                    if (tempName.Equals(EMPTY_SAVE_SLOT.Trim()) || tempName.Length == 0)
                        break;

                    SaveGun(slot, tempName);
                    break;
                }
                return true;
            case "SaveSlot":
                int saveSlotIndex = -1;
                // Only slots 1 to 10 are accepted; "0", "11" or non-numbers are ignored.
                if (!int.TryParse(_value, out saveSlotIndex) || saveSlotIndex <= 0 || saveSlotIndex > 10)
                    return true;

                if (savedGunUIElements.ContainsKey(saveSlotIndex))
                {
                    // The slot's cluster needs a text field here, since its text is read directly.
                    string tempName = savedGunUIElements[saveSlotIndex].textField.text.Trim();
                    if (tempName.Equals(EMPTY_SAVE_SLOT.Trim()) || tempName.Length == 0)
                    {
                        // An empty or placeholder name becomes a default, such as "Slot 3" for
                        // slot 3.
                        tempName = "Slot " + saveSlotIndex.ToString();
                    }

                    SaveGun(saveSlotIndex, tempName);
                }
                return true;
            case OVERWRITE_SAVE_EVENT:
                // "Yes" writes the name and uploads using the slot and name recorded by SaveGun.
                // Any other answer only shows the scene again, without saving.
                if (_value.Equals("Yes"))
                {
                    if (saveName.Length > 0)
                    {
                        PlayerPrefs.SetString(SceneManager.GunType + "_SlotName_" + saveSlot.ToString(), saveName);
                        ModeManager.Coroutine(Backpack.ShareCurrentGun_iOS(SaveGunCallback_iOS, saveSlot, saveName));
                    }
                }
                else
                {
                    hidden = false;
                }
                return true;
        }

        return base.ProcessEvent(_event, _value, _value2);
    }

    public void SaveGun(int _index, string _saveName)
    {
        // The dictionary indexer throws if the slot has no cluster.
        SavedGunUIElements uiCluster = savedGunUIElements[_index];
        if (uiCluster == null) return;

        saveSlot = _index;
        saveName = _saveName;

        // Focus is dropped before deciding, whichever path follows.
        uiCluster.textField.DropFocus();

        if (saveName.Length == 0)
            return;

        // A slot whose recorded name is empty or the placeholder is free and is saved at once. The
        // name is written now, and the GUID is written only when the callback receives one.
        if (uiCluster.saveName.Length == 0 || uiCluster.saveName.Equals(EMPTY_SAVE_SLOT))
        {
            PlayerPrefs.SetString(SceneManager.GunType + "_SlotName_" + saveSlot.ToString(), saveName);
            ModeManager.Coroutine(Backpack.ShareCurrentGun(SaveGunCallback_iOS, saveSlot, saveName));
        }
        else
        {
            // A taken slot needs confirmation. The OVERWRITE_SAVE_EVENT handler then uses the
            // saveSlot and saveName set above.
            UIManager.DisplayConfirmationScene(overwriteSavePromptMessage, null);

            // do not want to display this scene under the confirmation scene
            hidden = true;
        }
    }

    /// <summary>
    /// A null GUID means the upload failed. The bool result lets the other callbacks stop early.
    /// </summary>
    public bool ShareGunCallback(string _guid)
    {
        if (_guid == null)
        {
            Debug.LogWarning("[SaveScene] Failed to save gun: " + _guid);
            UIManager.DisplayMessageScene("SAVE FAILED", "CloseMessageBox", string.Empty);
            return false;
        }

        if (shareUrlTextField != null)
        {
            shareUrlTextField.SetDynamicText(WebUtils.ShareURL(_guid));
        }

        UIManager.DisplayMessageScene("SAVE SUCCESSFUL", "CloseMessageBox", string.Empty);

        hidden = false;

        return true;
    }

    public bool SaveGunCallback(string _guid)
    {
        // This variant relabels the slot only while its cluster still exists, and it stores no
        // GUID.
        if (!ShareGunCallback(_guid))
        {
            return false;
        }

        if (saveSlot < 0 || saveName == null || !savedGunUIElements.ContainsKey(saveSlot))
        {
            return false;
        }

        SavedGunUIElements uiCluster = savedGunUIElements[saveSlot];
        uiCluster.saveName = saveName;

        UITextField savedNameField = uiCluster.textField;
        if (savedNameField != null)
        {
            savedNameField.nonFocusedText = saveName;
            savedNameField.SetDynamicText(saveName);
        }

        hidden = false;

        return true;
    }

    public bool SaveGunCallback_iOS(string _guid)
    {
        if (!ShareGunCallback(_guid))
        {
            return false;
        }

        // Left during the upload, Unload has cleared the slots: there is no field to update, and the GUID is stored all the same
        SavedGunUIElements uiCluster = savedGunUIElements.ContainsKey(saveSlot) ? savedGunUIElements[saveSlot] : new SavedGunUIElements();
        // The name is recorded even on a detached cluster, and the GUID write below does not
        // depend on the cluster.
        uiCluster.saveName = saveName;

        UITextField savedNameField = uiCluster.textField;
        if (savedNameField != null)
        {
            savedNameField.nonFocusedText = saveName;
            savedNameField.SetDynamicText(saveName);
        }

        // LoadScene's "LoadSlot" event reads this key. PlayerPrefs.Save writes the preferences out
        // at once.
        PlayerPrefs.SetString(SceneManager.GunType + "_Slot_" + saveSlot.ToString(), _guid);
        PlayerPrefs.Save();

        hidden = false;

        return true;
    }

    /// <summary>
    /// Groups the controls of one slot with the name currently held in that slot; the placeholder
    /// marks a free slot.
    /// </summary>
    private class SavedGunUIElements
    {
        public UITextField textField;
        public UIButton saveButton;
        public string saveName = string.Empty;
    }
}
