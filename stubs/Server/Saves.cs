// The saving scripts: saveGun.html stores the gun the form describes under a new GUID, sharedGun.html and
// sharedGunType.html answer it back (404 for an unknown GUID), saveOwned.html and backpack.html keep and answer
// a user's owned parts and slot saves. Everything is kept as XML files in the data folder beside www/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

static class Saves
{
	public static readonly string[] Scripts = { "saveGun.html", "sharedGun.html", "sharedGunType.html", "saveOwned.html", "backpack.html" };
	static readonly object sync = new object();

	// Answers a POST to one of Scripts; null for an unknown gun.
	public static byte[] Answer(string _script, List<KeyValuePair<string, string>> _fields, string _dataDir)
	{
		var form = new Dictionary<string, string>();
		foreach (var field in _fields) form[field.Key] = field.Value;
		string Get(string key) => form.TryGetValue(key, out string value) ? value : null;
		string guns = Path.Combine(_dataDir, "guns");
		lock (sync)
		{
			Directory.CreateDirectory(guns);
			switch (_script)
			{
				case "saveGun.html":
				{
					string guid = Guid.NewGuid().ToString().ToUpperInvariant();
					XElement gun = SavedGun(form, guid);
					File.WriteAllText(Path.Combine(guns, guid + ".xml"), gun.ToString());
					return Bytes(new XElement("SavedGuns", new XElement("SavedGun", gun.Attributes(),
						new XElement("Data", new XElement("GUID", guid)))));
				}
				case "sharedGun.html":
				case "sharedGunType.html":
				{
					string guid = Get("id") ?? "";
					string file = Path.Combine(guns, guid + ".xml");
					return Regex.IsMatch(guid, "^[A-F0-9]{8}(-[A-F0-9]{4}){3}-[A-F0-9]{12}$") && File.Exists(file) ? File.ReadAllBytes(file) : null;
				}
				case "saveOwned.html":
				{
					var owned = new XElement("OwnedParts", form.Where(f => f.Key.StartsWith("part_")).Select(f => new XElement("Part", new XAttribute("id", f.Value))));
					File.WriteAllText(Path.Combine(_dataDir, "owned_" + int.Parse(Get("userId")) + ".xml"), owned.ToString());
					return Bytes(new XElement("Saved"));
				}
				default: // backpack.html: the user's slot saves of that gun (the latest in each slot) and owned parts
				{
					int user = int.Parse(Get("userId"));
					string ownedFile = Path.Combine(_dataDir, "owned_" + user + ".xml");
					var slots = new SortedDictionary<int, XElement>();
					foreach (FileInfo file in new DirectoryInfo(guns).GetFiles("*.xml").OrderBy(f => f.LastWriteTimeUtc))
					{
						XElement gun = XElement.Load(file.FullName);
						if ((string)gun.Attribute("userId") == user.ToString() && (string)gun.Element("Gun") == Get("gunID") && gun.Attribute("index") != null)
							slots[(int)gun.Attribute("index")] = gun;
					}
					return Bytes(new XElement("Backpack", new XElement("SavedGuns", slots.Values),
						File.Exists(ownedFile) ? XElement.Load(ownedFile) : new XElement("OwnedParts")));
				}
			}
		}
	}

	// The SavedGun document GunModel.LoadGunFromXml reads, from the fields GunModel.AddFormData and Backpack send.
	static XElement SavedGun(Dictionary<string, string> _form, string _guid)
	{
		string Get(string key) => _form.TryGetValue(key, out string value) ? value : null;
		var gun = new XElement("SavedGun");
		if (Get("saveSlot") != null && Get("saveName") != null)
			gun.Add(new XAttribute("index", Get("saveSlot")), new XAttribute("name", Uri.UnescapeDataString(Get("saveName").Replace('+', ' '))));
		if (Get("userId") != null) gun.Add(new XAttribute("userId", Get("userId")));
		gun.Add(new XElement("Gun", Get("gunID")), new XElement("Caliber", Get("caliber")),
			new XElement("Data", new XElement("GUID", _guid), new XElement("Gun", Get("gunID")), new XElement("Caliber", Get("caliber"))));
		var bundles = new XElement("Bundles");
		for (int i = 1; i <= int.Parse(Get("numBundles") ?? "0"); i++)
		{
			string n = i.ToString("D3");
			if (Get("bundle_" + n) == null) continue;
			var bundle = new XElement("Bundle", new XAttribute("id", Get("bundle_" + n)));
			if (Get("bundlePrice_" + n) != null) bundle.Add(new XAttribute("price", Get("bundlePrice_" + n)));
			bundles.Add(bundle);
		}
		var parts = new XElement("Parts");
		var attributes = new[] { ("partIndex_", "index"), ("partId_", "id"), ("parentPartIndex_", "parentPartIndex"),
			("mountPoint_", "mountPoint"), ("mountPercent_", "mountPercent"), ("mountGroupName_", "mountGroupName"),
			("partBundleId_", "bundleId"), ("partAnimation_", "initialAnimation"), ("partScratch_", "scratch"),
			("partFlipped_", "flipped"), ("partColorId_", "colorId"), ("partCamoId_", "camoId"),
			("partCamoScale_", "camoScale"), ("partPrice_", "price") };
		for (int i = 1; i <= int.Parse(Get("numParts") ?? "0"); i++)
		{
			string n = i.ToString("D3");
			if (Get("partId_" + n) == null) continue;
			parts.Add(new XElement("Part", attributes.Where(a => Get(a.Item1 + n) != null).Select(a => new XAttribute(a.Item2, Get(a.Item1 + n)))));
		}
		gun.Add(bundles, parts);
		return gun;
	}

	static byte[] Bytes(XElement _element) => new UTF8Encoding(false).GetBytes(_element.ToString(SaveOptions.DisableFormatting));
}
