/*
 * Builds the load dialog and loads a saved gun from a slot or from a pasted share URL. Load scans
 * the scene's elements by name: it keeps slot buttons keyed by the number after "Load_Slot", the
 * login label and the share-URL text field, then labels each slot button with the name stored in
 * PlayerPrefs under the same keys that SaveScene writes. ProcessEvent hands a slot's stored GUID,
 * or one taken from the pasted URL, to Backpack. Unload empties the slot map and drops the text
 * field, so the next Load starts from nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class LoadScene : UIScene
{
    /// <summary>
    /// Placeholder text for a slot with no stored name. SaveScene uses the same text and treats a
    /// slot showing it as free.
    /// </summary>
    private const string EMPTY_SAVE_SLOT = " - EMPTY - ";

    /// <summary>
    /// Slot buttons keyed by the number after "Load_Slot" in their names. Load fills this map and
    /// Unload empties it.
    /// </summary>
    private Dictionary<int, UIButton> savedGunButtons = new Dictionary<int, UIButton>();
    private UILabel loginLabel;
    private UITextField urlTextField;

    public override void OnStart()
    {
        type = UISceneType.LoadScene;
    }

    public override void Load()
    {
        Debug.Log("[LoadScene] Loading scene: " + name);

        base.Load();

        foreach (SceneElementInformation data in elements)
        {
            UIElement element = data.element;
            switch (element.type)
            {
                case UIElementType.Button:
                    if (element.name.StartsWith("Load_Slot"))
                    {
                        int index = -1;
                        // The suffix after "Load_Slot" must parse as a non-negative int.
                        // "Load_Slot3" gives slot 3, while "Load_Slot-1" or "Load_SlotA" is only
                        // logged and skipped.
                        if (int.TryParse(element.name.Substring("Load_Slot".Length), out index) && index >= 0)
                        {
                            // Dictionary.Add throws on a repeated key, so each slot number may
                            // belong to only one button per Load.
                            savedGunButtons.Add(index, (UIButton)element);
                        }
                        else
                        {
                            Debug.LogWarning("[LoadScene] Failed to parse save slot id: " + element.name.Substring("Load_Slot".Length));
                        }
                    }
                    break;
                case UIElementType.Label:
                    if (element.name.Equals("Load_LoginMessage"))
                    {
                        loginLabel = (UILabel)element;
                    }
                    break;
                case UIElementType.TextField:
                    if (element.name.Equals("Save_ShareURL"))
                    {
                        urlTextField = (UITextField)element;
                    }
                    break;
            }
        }

        // This runs after the scan because it reads the label and buttons found there. It sets
        // loginLabel.hidden directly, so the scene needs a "Load_LoginMessage" label.
        ShowAuthorizedElements_iOS();
    }

    public override void Unload()
    {
        Debug.Log("[LoadScene] Unlading scene: " + name);

        base.Unload();

        // Emptying the map lets the next Load add the same slot numbers again without Add
        // throwing.
        savedGunButtons.Clear();
        urlTextField = null;
    }

    public override bool ProcessEvent(string _event, string _value, string _value2)
    {
        Debug.Log("[LoadScene] Processing Event: " + _event + " Data: " + _value);

        switch (_event)
        {
            case "LoadSlot":
                // The key is the gun type, "_Slot_" and the slot number, which is where
                // SaveScene.SaveGunCallback_iOS stores the GUID. An unset key yields an empty
                // string, so an unused slot loads nothing, but the event still counts as handled.
                string gunGUID = PlayerPrefs.GetString(SceneManager.GunType + "_Slot_" + _value);
                if (gunGUID != string.Empty)
                {
                    Backpack.LoadSavedGunFromGUID(gunGUID);
                }
                return true;
            case "CloseLoadDialog":
                Backpack.CloseLoadDialog();
                return true;
            case "TextFieldChanged":
                if (urlTextField != null)
                {
                    // The pasted text is turned into a GUID. A null result leaves the current gun
                    // unchanged.
                    string gunId = WebUtils.GetSavedGunGUID(urlTextField.text);
                    if (gunId != null)
                    {
                        Backpack.LoadSavedGunFromGUID(gunId);
                    }
                }
                return true;
        }

        // Events not named above go to the base scene.
        return base.ProcessEvent(_event, _value, _value2);
    }

    private void ShowAuthorizedElements_iOS()
    {
        // always hide the "you must login to..." message on iOS
        loginLabel.hidden = true;

        // Every slot button is shown, whatever the login state. Each is labelled with the name
        // stored under the gun type, "_SlotName_" and the slot, or with the placeholder when no
        // name is stored.
        foreach (int slot in savedGunButtons.Keys)
        {
            UIButton saveButton = savedGunButtons[slot];
            if (saveButton == null) continue;

            saveButton.hidden = false;
            string saveName = PlayerPrefs.GetString(SceneManager.GunType + "_SlotName_" + slot.ToString(), string.Empty);
            if (!string.IsNullOrEmpty(saveName))
            {
                saveButton.SetDynamicText(saveName);
            }
            else
            {
                saveButton.SetDynamicText(EMPTY_SAVE_SLOT);
            }
        }
    }

    private void ShowAuthorizedElements()
    {
        // Unlike the iOS variant, this gates the dialog on UserInformation.canSaveAndLoad and
        // takes slot names from the backpack rather than PlayerPrefs.
        bool isAuthorized = UserInformation.canSaveAndLoad;

        // The login message shows exactly when the user may not save and load; the slot buttons
        // follow the opposite rule.
        loginLabel.hidden = isAuthorized;

        foreach (int slot in savedGunButtons.Keys)
        {
            UIButton saveButton = savedGunButtons[slot];
            if (saveButton == null) continue;

            saveButton.hidden = !isAuthorized;

            // no need to go further if not authorized
            if (!isAuthorized) continue;

            // A null name marks an unused slot, which gets the placeholder.
            string saveName = UserInformation.backpack.GetSavedGunName(slot);
            if (saveName != null)
            {
                saveButton.SetDynamicText(saveName);
            }
            else
            {
                saveButton.SetDynamicText(EMPTY_SAVE_SLOT);
            }
        }
    }
}
