using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Changing the build: the exploded view's 3D buttons, the part picker and the bundle picker.</summary>
public class PartsTests
{
	/// <summary>The hero AR15 in the exploded view, drilled into its upper.</summary>
	static Play ExplodedUpper()
	{
		Play play = new Play().Run("frames 120");
		play.Press("AR15", 240);
		play.Press("HERO GUN", 120);
		play.Press("PARTS", 60);
		Tap(play, "Btn_Upper");
		return play;
	}

	/// <summary>Taps a 3D object where the camera shows it, as the player's screen lists it.</summary>
	static void Tap(Play _play, string _name)
	{
		GameObject button = Engine.AllGameObjects.First(o => o.name == _name && o.activeInHierarchy);
		Vector3 point = Camera.main.WorldToScreenPoint(button.GetComponent<Collider>().bounds.center);
		_play.Run(string.Format(System.Globalization.CultureInfo.InvariantCulture, "tap {0} {1}\nframes 90", point.x, Screen.height - point.y));
	}

	/// <summary>Opens a drop-down by its arrow, right of the last drawn label with that text, and picks an item.</summary>
	static void Choose(Play _play, string _shown, string _item)
	{
		Rect label = GUI.Drawn.Last(c => c.Kind == "Label" && c.Text == _shown).Rect;
		_play.Run(string.Format(System.Globalization.CultureInfo.InvariantCulture, "tap {0} {1}\nframes 5", label.xMax + 20, label.center.y));
		_play.Press(_item, 5);
	}

	static string[] Thumbnails()
	{
		return GUI.Drawn.Where(c => c.Image != null && c.Image.StartsWith("thumb_")).OrderBy(c => c.Rect.x).Select(c => c.Image).ToArray();
	}

	static int PartId(string _category)
	{
		GunModelPart part = GunModel.currentGun.GetCategoryPart(Category.GetCategory(_category));
		return part == null ? 0 : part.partInfo.id;
	}

	[Fact]
	public void ExplodeButtonLeadsToAPickerAndTheChosenPartReplacesTheOld()
	{
		using (Play play = ExplodedUpper())
		{
			Tap(play, "Btn_Barrel");
			Assert.True(play.Shows("PART SELECT"));
			Assert.Equal(new[] { "thumb_121", "thumb_122" }, Thumbnails());
			// the short barrel conflicts with the gun's long handguard: marked, and hidden on request
			Rect conflict = GUI.Drawn.Single(c => c.Image == "UI_Icon_Conflict").Rect;
			Assert.Equal(GUI.Drawn.Single(c => c.Image == "thumb_122").Rect.x, conflict.x);
			play.Press("HIDE INCOMPATIBLE", 5);
			Assert.Equal(new[] { "thumb_121" }, Thumbnails());
			play.Press("HIDE INCOMPATIBLE", 5);

			play.Run("press thumb_122\nframes 60");
			play.Press("DONE");
			// a featured-plus part (131) is offered left of the strip, and its tile chooses it
			Tap(play, "Btn_HandGuard");
			Assert.Equal(new[] { "thumb_131", "thumb_131", "thumb_132" }, Thumbnails());
			Rect tile = GUI.Drawn.Where(c => c.Image == "thumb_131").OrderBy(c => c.Rect.x).First().Rect;
			play.Run("press thumb_132\nframes 60\ntap " + (int)tile.center.x + " " + (int)tile.center.y + "\nframes 60");
			Assert.True(play.Shows("Acme 15in Quad Rail"));
			play.Press("DONE");
			play.Press("BACK");
			play.Press("BACK");
			Assert.True(play.Shows("PARTS"));
			Assert.Equal(122, PartId("Barrel"));
			Assert.Null(GunModel.currentGun.GetPart(PartInformation.GetPartInformation(121)));
			GunModelPart barrel = GunModel.currentGun.GetCategoryPart(Category.GetCategory("Barrel"));
			Transform mount = barrel.GetParentPart().GetMountPointTransform("MNT_Barrel");
			Assert.True(Vector3.Distance(mount.position, barrel.transform.position) < 0.001f);
		}
	}

	[Fact]
	public void SortAndFilterChangeTheListAndAnEmptyResultShowsNothing()
	{
		using (Play play = ExplodedUpper())
		{
			Tap(play, "Btn_Barrel");
			Choose(play, "Default", "MSRP");
			Assert.Equal(new[] { "thumb_121", "thumb_122" }, Thumbnails());
			play.Press("ASC", 5);
			Assert.Equal(new[] { "thumb_122", "thumb_121" }, Thumbnails());

			play.Press("FILTER", 10);
			Choose(play, "Select", "Manufacturer");
			Choose(play, "Acme Arms", "Northwind Precision");
			play.Press("APPLY", 10);
			Assert.Equal(new[] { "thumb_122" }, Thumbnails());

			play.Press("FILTER", 10);
			Choose(play, "Select", "Price Min");
			Choose(play, "20.00", "1000.00");
			play.Press("APPLY", 10);
			Assert.Empty(Thumbnails());
			Assert.True(play.Shows("PART SELECT"));
		}
	}

	[Fact]
	public void LengthSortAndFilterReadDottedLengthsUnderACommaDecimalLocaleAndARowWithNoCriterionFiltersNothing()
	{
		using (Play play = ExplodedUpper())
		{
			Tap(play, "Btn_Barrel");
			System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
			System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			try
			{
				// the 11.5in barrel is shorter than the 16in one, and the only one up to 12in
				Choose(play, "Default", "LENGTH");
				Assert.Equal(new[] { "thumb_122", "thumb_121" }, Thumbnails());
				play.Press("FILTER", 10);
				Choose(play, "Select", "Length Max");
				Choose(play, "5", "12");
				play.Press("APPLY", 10);
				Assert.Equal(new[] { "thumb_122" }, Thumbnails());
			}
			finally
			{
				System.Globalization.CultureInfo.CurrentCulture = culture;
			}
			// a row ticked beside it before a criterion is chosen filters nothing more
			play.Press("FILTER", 10);
			Rect box = GUI.Drawn.Where(c => c.Kind == "Button" && c.Text == "" && c.Rect.x < 150).OrderBy(c => c.Rect.y).First().Rect;
			play.Run("tap " + (int)box.center.x + " " + (int)box.center.y + "\nframes 5").Press("APPLY", 10);
			Assert.Equal(new[] { "thumb_122" }, Thumbnails());
		}
	}

	[Fact]
	public void RemovingAnOptionalPartTakesItOffTheGun()
	{
		using (Play play = ExplodedUpper())
		{
			// the red dot goes on a rail through the accessories manager only, so the exploded view offers it no button
			Assert.DoesNotContain(Engine.AllGameObjects, o => o.name == "Btn_RedDot" && o.activeInHierarchy);
			Assert.Equal(141, PartId("MuzzleDevice"));
			Tap(play, "Btn_MuzzleDevice");
			play.Press("REMOVE", 10);
			play.Press("DONE");
			Assert.True(play.Shows("EXPLODED VIEW"));
			Assert.Equal(0, PartId("MuzzleDevice"));
			Assert.Equal(121, PartId("Barrel"));
		}
	}

	[Fact]
	public void APickedBundleReplacesThePartsOfItsCategories()
	{
		using (Play play = ExplodedUpper())
		{
			Tap(play, "Btn_Bundle_Upper");
			Assert.True(play.Shows("BUNDLE PART SELECT"));
			// this kit names its barrel's mount point, and neither it nor that barrel carries a locker id
			play.Run("press thumb_1302\nframes 60");
			play.Press("DONE");
			Assert.True(play.Shows("EXPLODED VIEW"));
			Assert.Equal(new[] { 112, 122, 132, 101 }, new[] { PartId("UpperReceiver"), PartId("Barrel"), PartId("HandGuard"), PartId("LowerReceiver") });
			// the info page's SELECT chooses as DONE does
			Tap(play, "Btn_Bundle_Upper");
			play.Run("press thumb_1301\nframes 60").Press("MORE INFO", 100);
			Assert.DoesNotContain("Exception", play.Log("press SELECT\nframes 200"));
			Assert.True(play.Shows("EXPLODED VIEW"));
			Assert.Equal(new[] { 111, 121, 131 }, new[] { PartId("UpperReceiver"), PartId("Barrel"), PartId("HandGuard") });

			// the flash hider's and the suppressor's bundles are either/or: each takes the other's place
			Tap(play, "Btn_QDSuppressor");
			play.Run("press thumb_211\nframes 60").Press("DONE");
			Assert.Equal(new[] { 211, 0 }, new[] { PartId("QDSuppressor"), PartId("MuzzleDevice") });
			Tap(play, "Btn_MuzzleDevice");
			play.Run("press thumb_141\nframes 60").Press("DONE");
			Assert.Equal(new[] { 0, 141 }, new[] { PartId("QDSuppressor"), PartId("MuzzleDevice") });
			// and each side's bundle button offers a maker's kit
			Tap(play, "Btn_Bundle_QDSuppressor");
			play.Run("press thumb_1404\nframes 60").Press("DONE");
			Assert.Equal(new[] { 212, 0 }, new[] { PartId("QDSuppressor"), PartId("MuzzleDevice") });
			Tap(play, "Btn_Bundle_MuzzleDevice");
			play.Run("press thumb_1403\nframes 60").Press("DONE");
			Assert.Equal(new[] { 0, 142 }, new[] { PartId("QDSuppressor"), PartId("MuzzleDevice") });
		}
	}
}
