/*
 * Serializable name and value pair; SetName renames it after construction.
 */
using System;

[Serializable]
public class UIEvent
{
	public string name;
	public string value;
	
	public UIEvent(string _name, string _value)
	{
		name	= _name;
		value	= _value;
	}
	
	public void SetName(string _name)
	{
		name = _name;
	}
}
