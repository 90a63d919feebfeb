/*
 * Holds the signed-in user's id and name parsed from an XML response, with a device-based fallback
 * id for anonymous users.
 */
using System;
using UnityEngine;
using System.Xml;

public static class UserInformation
{
	public static int id = -1;
	public static string userName = "Anonymous";
	public static string deviceId;
	public static bool canSaveAndLoad;
	
	public static Backpack backpack;
	
	public static void Initialize()
	{
		deviceId = SystemInfo.deviceUniqueIdentifier;
	}
	
	public static string GetScreenshotId(int saveSlot = -1)
	{
		// Any id below zero, as before a successful load, yields "anon_" plus deviceId, which
		// Initialize must have filled.
		if(id < 0)
		{
			return "anon_" + deviceId;
		}
		else
		{
			return id.ToString();
		}
	}

	public static bool LoadFromXml(string _content)
	{
		Debug.Log("[UserInformation] Loading user information from " + _content);
		XmlNode rootNode = XML.LoadRootXmlNode( _content, "arfgsiAPI");
		if(rootNode == null)
		{
			return false;
		}
		
		foreach(XmlNode node in rootNode.ChildNodes)
		{
			if( XML.InvalidXmlNode(node))
			{
				continue;
			}
			
			switch(node.Name)
			{
				case "userID":
					if(!int.TryParse(node.InnerText.Trim(), out id))
					{
						Debug.LogWarning("[UserInformation] Failed to parse user id");
					}
				break;
				case "userName":
					userName = node.InnerText.Trim();
				break;
			}
		}
		
		// canSaveAndLoad is set here only, never cleared, and needs a positive id and a non-empty
		// name.
		if(id > 0 && userName.Length > 0)
		{
			canSaveAndLoad = true;
		}
		
		return true;
	}
}
