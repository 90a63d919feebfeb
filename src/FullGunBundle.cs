/*
 * Parses one full-gun bundle entry from XML into an id, a file name and a caliber. CreateFromXML
 * returns null when id or file is missing or the id isn't an integer, and it leaves name and
 * bundle unset.
 */
using System.Xml;
using UnityEngine;

[System.Serializable]
public class FullGunBundle {
	public FullGunBundle() {}

	public int id = -1;
	public string filename;
	public string name;
	public Caliber gunCaliber;
	public BundleInformation bundle;

	public static FullGunBundle CreateFromXML(XmlNode _node) {
		// Only id and file are required. Any integer id is accepted, negative ones included.
		if (_node.Attributes["id"] == null || _node.Attributes["file"] == null)
			return null;

		FullGunBundle fullGunBundle = new FullGunBundle();
		// TryParse writes straight into the field, and on failure the whole entry is discarded.
		if (!int.TryParse(_node.Attributes["id"].Value, out fullGunBundle.id)) {
			Debug.LogWarning("[FullGunBundle] failed to parse full gun bundle id (" + _node.Attributes["id"].Value + ") ");
			return null;
		}

		// The first caliber attribute in the chain below with a non-empty value sets gunCaliber,
		// and with none it stays null. A missing attribute counts as empty.
		fullGunBundle.filename = _node.Attributes["file"].Value;
		//get the caliber as well
		if (!string.IsNullOrEmpty(_node.Attributes["cal223rem"]?.Value))
			fullGunBundle.gunCaliber = new Caliber( "cal223rem");
		else if (!string.IsNullOrEmpty(_node.Attributes["cal22lr"]?.Value))
			fullGunBundle.gunCaliber = new Caliber( "cal22lr");
		else if (!string.IsNullOrEmpty(_node.Attributes["cal65grendel"]?.Value))
			fullGunBundle.gunCaliber = new Caliber("cal65grendel");
		else if (!string.IsNullOrEmpty(_node.Attributes["cal68spc"]?.Value))
			fullGunBundle.gunCaliber = new Caliber("cal68spc");
		else if (!string.IsNullOrEmpty(_node.Attributes["cal300blk"]?.Value))
			fullGunBundle.gunCaliber = new Caliber("cal300blk");
		else if (!string.IsNullOrEmpty(_node.Attributes["cal9mm"]?.Value))
			fullGunBundle.gunCaliber = new Caliber("cal9mm");
		else if (!string.IsNullOrEmpty(_node.Attributes["cal308Win"]?.Value))
			fullGunBundle.gunCaliber = new Caliber("cal308Win");
        else if (!string.IsNullOrEmpty(_node.Attributes["cal65cm"]?.Value))
			fullGunBundle.gunCaliber = new Caliber("cal65cm");
		else if (!string.IsNullOrEmpty(_node.Attributes["cal308GII"]?.Value))
			fullGunBundle.gunCaliber = new Caliber("cal308GII");
		else if (!string.IsNullOrEmpty(_node.Attributes["cal545x39"]?.Value))
			fullGunBundle.gunCaliber = new Caliber("cal545x39");
		else if (!string.IsNullOrEmpty(_node.Attributes["cal762x39"]?.Value))
			fullGunBundle.gunCaliber = new Caliber("cal762x39");

		// Only whether a caliber attribute's value is empty matters. The Caliber is built from the
		// attribute's name, so cal9mm="1" gives new Caliber("cal9mm").
		return fullGunBundle;
	}
}
