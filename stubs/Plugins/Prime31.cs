// Stand-in for the Prime31 plugins: GoogleIAB billing that answers unpaid, and EtceteraAndroid's save to a local gallery folder.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Prime31
{
	public static class GoogleIAB
	{
		// The SKUs the store says are owned; empty unless a test's own call fills it.
		public static HashSet<string> ownedSkus = new HashSet<string>();

		public static void init(string _publicKey)
		{
			Debug.Log("[GoogleIAB] init");
		}

		public static void queryInventory(string[] _skus)
		{
			List<string> owned = new List<string>();
			foreach (string sku in _skus ?? new string[0])
			{
				if (ownedSkus.Contains(sku)) owned.Add(sku);
			}
			Debug.Log("[GoogleIAB] queryInventory: owned [" + string.Join(",", owned) + "]");
		}

		public static void purchaseProduct(string _sku, string _developerPayload)
		{
			if (ownedSkus.Contains(_sku))
				Debug.Log("[GoogleIAB] purchaseProduct " + _sku + ": owned");
			else
				Debug.Log("[GoogleIAB] purchaseProduct " + _sku + ": failed, unpaid");
		}
	}

	public static class EtceteraAndroid
	{
		// Copies the PNG at _path into <persistentDataPath>/Gallery/<_title>.png, or <_title>-2.png,
		// -3 and on when that name is taken, so the gallery keeps every picture.
		public static bool saveImageToGallery(string _path, string _title)
		{
			string folder = Path.Combine(Application.persistentDataPath, "Gallery");
			Directory.CreateDirectory(folder);
			string target = Path.Combine(folder, _title + ".png");
			for (int n = 2; File.Exists(target); ++n)
				target = Path.Combine(folder, _title + "-" + n + ".png");
			File.Copy(_path, target);
			Debug.Log("[EtceteraAndroid] saveImageToGallery " + _path + " -> " + target);
			return true;
		}
	}
}
