/*
 * Plain field holder describing one part or bundle entry, with no behaviour of its own.
 */
using UnityEngine;
using System.Xml.Serialization;

public class NewPartListInfo
{
	public string				name;
    public int					id;
    public string				desc;
    public string				category;
    public Manufacturer			manufacturer;
    public string				fileName;
    public bool					isBundle;
    public Texture2D			image;
}
