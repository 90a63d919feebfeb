using UnityEngine;

using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using System;
using System.Collections;

public class UITextField: UIElement
{
	public bool multiLine;
	public bool selectTextOnEnter;
	public bool copyTextOnSelect;
	
	private bool getFocus;
	private bool hasFocus;
	
	public bool useDefaultFocus = true;
	
	public int maxLength = 256;
	public string nonFocusedText = string.Empty;

	/// <summary>
	/// Shared by all text fields. While set, it overrides the focus query for every field this
	/// frame.
	/// </summary>
	private static string CurrentSelectedTextBox = null;
	
	// UITextField hidden property used to handle losing focus when element gets hidden
	public override bool hidden
	{
		// Any hide or show change makes UIManager drop this field's focus, so a hidden field keeps
		// no keyboard focus.
		set
		{
			isHidden = value;
			UIManager.DropFocus(name);
		}
	}
	
	// UIElement OnStart method
	public override void OnStart()
	{
		type = UIElementType.TextField;
		text = string.Empty;
		hasText = true;
		dynamicText = true;
	}

	// UIElement Initialize method
	public override void Initialize()
	{
		// Copy over boundingBox data to the display data
		base.Initialize();
		
		// When placeholder text is set, it replaces the current text until the field gains focus.
		text = (nonFocusedText.Length > 0)?nonFocusedText:text;
	}
	
	// UITextField CopyElement method
	public override void CopyInformation(UIElement _element)
	{
		if(_element.type != UIElementType.TextField)
			return;
		
		base.CopyInformation(_element);
	}
	
	// UITextField RecaculateHeight method
	public void RecalculateHeight()
	{
		displayBoundingBox.height = style.CalcHeight(new GUIContent(text), displayBoundingBox.width);
	}
	
	// UITextField Display method
	public override void Display(bool _useAnchor, bool _allowInput)
	{
		if(_useAnchor)
			GUI.matrix = anchor.matrix;
		
		// The control name must be set just before the control is created, so CheckFocus can find
		// it by name.
		GUI.SetNextControlName(name);
		
		if(!_allowInput)
		{
			// Without input the field is drawn as a plain label and the focus state is not
			// checked.
			GUI.Label(displayBoundingBox, text, style);
			return;
		}
		
		string editedText = string.Empty;
		if(multiLine)
			editedText = GUI.TextArea  (displayBoundingBox, text, maxLength, style);
		else
			editedText = GUI.TextField (displayBoundingBox, text, maxLength, style);
		
		if(_allowInput && editedText != text)
		{
			text = editedText;

			CurrentSelectedTextBox = name;
			// The event is deferred to the end of the frame, so the scene handles it outside the
			// GUI pass.
			ModeManager.Coroutine(SendEvent(CHANGED_EVENT, name));
		}

		// With default focus on, the override is cleared and focus comes from
		// GUI.GetNameOfFocusedControl.
		if (useDefaultFocus)
			CurrentSelectedTextBox = null;

		CheckFocus(CurrentSelectedTextBox);
	}
	
	public const string FOCUSED_EVENT = "TextFieldFocused";
	public const string ENTERED_EVENT = "TextFieldEntered";
	public const string CANCELED_EVENT = "TextFieldCanceled";
	public const string CHANGED_EVENT = "TextFieldChanged";
	
	private void CheckFocus(string focusedControl = null)
	{
		if(focusedControl == null)
			focusedControl = GUI.GetNameOfFocusedControl();
		
		// Throws if the focused-control name is null. Focus is matched by this element's name, so
		// duplicate names share focus.
		bool focus = focusedControl.Equals(name);
		if(getFocus)
		{
			Debug.Log("[UITextField] getFocus " + name);
			if(!focus)
				GUI.FocusControl(name);
			getFocus = false;
		}
		
		// UITextField has focus
		if(hasFocus)
		{
			// Lost Focus
			if(!focus)
			{
				Debug.Log("[UITextField] CheckFocus " + name + " - Lost Focus");
				DropFocus();
				ModeManager.Coroutine(SendEvent(CANCELED_EVENT, name));
			}
			else switch(UIManager.pressedKey)
			{
				// User pressed the Enter key
				case KeyCode.Return:
					Debug.Log("[UITextField] CheckFocus " + name + " - Enter Pressed");
					ModeManager.Coroutine(SendEvent(ENTERED_EVENT, name));
					break;
				// User pressed the Escape key
				case KeyCode.Escape:
					Debug.Log("[UITextField] CheckFocus " + name + " - Escape Pressed");
					DropFocus();
					ModeManager.Coroutine(SendEvent(CANCELED_EVENT, name));
					break;
			}
		}
		// Not currently in focus
		else if(focus) 
		{
			Debug.Log("[UITextField] CheckFocus " + name + " - Gained Focus");
			hasFocus = true;
			
			// The placeholder is cleared on focus unless select-on-enter is set, in which case the
			// text stays and is selected. Text the user typed stays.
			text = nonFocusedText.Length > 0 && !selectTextOnEnter && text == nonFocusedText? string.Empty:text;
			
			if(selectTextOnEnter)
			{
				focusedControl = null;
				// Takes the TextEditor of the control that now has keyboard focus, so this works
				// only while this field is focused.
				TextEditor te = (TextEditor)GUIUtility.GetStateObject (
					typeof(TextEditor), 
					GUIUtility.keyboardControl);
				if(te != null)
				{
					te.SelectAll();
					if (copyTextOnSelect)
					{
						te.Copy();
					}
				}
			}
		}
	}
	
	public IEnumerator SendEvent(string _event, string _value)
	{
		// Waits until the end of the frame, so the event reaches the scene after GUI processing.
		yield return new WaitForEndOfFrame();
		scene.ProcessEvent(_event, _value, null);
	}
	
	// UITextField GetFocus method
	public void GetFocus()
	{
		getFocus = true;
	}
	
	// UITextField DropFocus method
	public void DropFocus()
	{
		getFocus = false;
		hasFocus = false;
		
		// The placeholder comes back on losing focus only where nothing was typed.
		text = (nonFocusedText.Length > 0 && text.Length == 0)?nonFocusedText:text;
		UIManager.DropFocus(name);
	}
	
	// UITextField Load From XML method
	public override bool LoadFromXml(XmlNode _node)
	{
		if(!base.LoadFromXml(_node))
			return false;
		
		// int.Parse and bool.Parse throw on malformed values, which aborts the load.
		if(_node.Attributes["maxLength"] != null)
			maxLength = int.Parse(_node.Attributes["maxLength"].Value);
		
		if(_node.Attributes["multiLine"] != null)
			multiLine = bool.Parse(_node.Attributes["multiLine"].Value);
		
		if(_node.Attributes["selectTextOnEnter"] != null)
			selectTextOnEnter = bool.Parse(_node.Attributes["selectTextOnEnter"].Value);
		
		if(_node.Attributes["copyTextOnSelect"] != null)
			copyTextOnSelect = bool.Parse(_node.Attributes["copyTextOnSelect"].Value);
		
		if(_node.Attributes["nonFocusedText"] != null)
			nonFocusedText = _node.Attributes["nonFocusedText"].Value;
		
		return true;
	}
}
