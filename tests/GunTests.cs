using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>A gun reaches the model viewer from the main menu, with each part at its parent's mount point.</summary>
public class GunTests
{
	/// <summary>Each (child part id, parent part id, mount point) of the gun: the child's root is in the parent's
	/// part tree at the point the parent's mount point offset (mountPoints.html, or the rail spacing along a rail)
	/// gives.</summary>
	static void AssertMounted(GunModel _gun, params (int child, int parent, string mount, Vector3 offset)[] _expected)
	{
		Assert.Equal(ModeType.ModelViewer, ModeManager.CurrentMode().type);
		Assert.True(_gun.IsLoaded());
		foreach (var e in _expected)
		{
			GunModelPart child = _gun.parts.Single(p => p.partInfo.id == e.child);
			GunModelPart parent = _gun.parts.Single(p => p.partInfo.id == e.parent);
			Assert.Same(parent, child.GetParentPart());
			Assert.Equal(e.mount, child.transform.parent.name);
			Vector3 expected = parent.transform.TransformPoint(e.offset);
			Assert.True(Vector3.Distance(expected, child.transform.position) < 1e-4f,
				e.child + " at " + child.transform.position + ", expected " + expected);
			Assert.True(child.GetComponentsInChildren<MeshRenderer>().Length > 0, e.child + " has no model");
		}
	}

	[Fact]
	public void HeroGunShowsWithItsPartsOnTheirMountPoints()
	{
		using (Play play = new Play().Run("frames 120"))
		{
			play.Press("AR15", 240);
			play.Press("HERO GUN");
			Assert.True(play.Shows("PARTS"));
			AssertMounted(GunModel.currentGun,
				(111, 101, "MNT_UpperReceiver", new Vector3(0, 1.181f, 0)),
				(121, 111, "MNT_Barrel", new Vector3(0, 0.591f, 3.937f)),
				(141, 121, "MNT_MuzzleDevice", new Vector3(0, 0, 15.984f)),
				(151, 181, "MNT_Stock", new Vector3(0, 0, -4.331f)),
				(201, 111, "RAIL_PIC_TOP_004", new Vector3(0, 1.378f, -3.543f + 3 * 0.984f)));
		}
	}

	[Fact]
	public void ScratchBuildOfTheChosenCaliberShows()
	{
		using (Play play = new Play().Run("frames 120"))
		{
			play.Press("AR15", 240);
			play.Press("BUILD", 5);
			play.Press("SCRATCH", 5);
			play.Press("300 BLK");
			Assert.Equal(Caliber.Diameter.cal300blk, GunModel.activeCaliber.calSize);
			Assert.True(play.Shows("PARTS"));
			AssertMounted(GunModel.currentGun,
				(122, 111, "MNT_Barrel", new Vector3(0, 0.591f, 3.937f)),
				(141, 122, "MNT_MuzzleDevice", new Vector3(0, 0, 11.496f)),
				(191, 101, "MNT_Magazine", new Vector3(0, -1.181f, 1.575f)));
		}
	}

	[Fact]
	public void TemplateFromAManufacturerShows()
	{
		using (Play play = new Play().Run("frames 120"))
		{
			play.Press("AR15", 240);
			play.Press("BUILD", 5);
			play.Press("TEMPLATE");
			// only the manufacturer with prebuilt guns is offered
			Assert.Equal(new[] { "thumb_acme" }, GUI.Drawn.Where(c => c.Image != null && c.Image.StartsWith("thumb_")).Select(c => c.Image).Distinct());
			play.Run("press thumb_acme\nframes 5");
			Assert.True(play.Shows("555-0100"));
			play.Press("SELECT");
			play.Run("press thumb_1201\nframes 60");
			Assert.True(play.Shows("$1349.00"));
			play.Press("SELECT", 10);
			AssertMounted(GunModel.currentGun,
				(142, 122, "MNT_MuzzleDevice", new Vector3(0, 0, 11.496f)),
				(152, 182, "MNT_Stock", new Vector3(0, 0, -5.905f)),
				(112, 102, "MNT_UpperReceiver", new Vector3(0, 1.181f, 0)));
		}
	}
}
