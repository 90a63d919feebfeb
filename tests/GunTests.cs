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

	public static TheoryData<string, string, Caliber.Diameter, (int, int, string, Vector3)[]> ScratchBuilds = new TheoryData<string, string, Caliber.Diameter, (int, int, string, Vector3)[]>
	{
		{ "AR15", "300 BLK", Caliber.Diameter.cal300blk, new[] { (122, 111, "MNT_Barrel", new Vector3(0, 0.591f, 3.937f)),
			(141, 122, "MNT_MuzzleDevice", new Vector3(0, 0, 11.496f)), (191, 101, "MNT_Magazine", new Vector3(0, -1.181f, 1.575f)) } },
		// the AK's calibers have scratch bundles of their own (gun.xml's ScratchBundleId545x39 and ScratchBundleId762x39)
		{ "AK", "7.62X39", Caliber.Diameter.cal762x39, new[] { (302, 301, "MNT_Barrel", new Vector3(0, 0.394f, 4.921f)),
			(307, 302, "MNT_MuzzleDevice", new Vector3(0, 0, 15.984f)), (308, 301, "MNT_TriggerGroup", new Vector3(0, -1.181f, -1.181f)) } },
		// the M870 has one caliber: STANDARD builds the scratch gun of the active one (gun.xml's ScratchBundleId223)
		{ "M870", "STANDARD", Caliber.Diameter.cal223rem, new[] { (402, 401, "MNT_Barrel", new Vector3(0, 0.394f, 4.331f)),
			(403, 401, "MNT_HandGuard", new Vector3(0, -0.787f, 5.905f)), (405, 401, "MNT_TriggerGroup", new Vector3(0, -1.181f, -0.787f)) } },
	};

	[Theory]
	[MemberData(nameof(ScratchBuilds))]
	public void ScratchBuildOfTheChosenCaliberShows(string _gun, string _caliber, Caliber.Diameter _diameter, (int, int, string, Vector3)[] _mounted)
	{
		using (Play play = new Play().Run("frames 120"))
		{
			play.Press(_gun, 240);
			play.Press("BUILD", 5);
			play.Press("SCRATCH", 5);
			play.Press(_caliber);
			Assert.Equal(_diameter, GunModel.activeCaliber.calSize);
			Assert.True(play.Shows("PARTS"));
			AssertMounted(GunModel.currentGun, _mounted);
		}
	}

	[Fact]
	public void NewPartsWithNoScratchGunInTheCaliberLeavesTheNextScratchBuildInTheViewer()
	{
		using (Play play = new Play().Run("frames 120"))
		{
			play.Press("AK", 240);
			GunModel.activeCaliber = new Caliber("cal300blk");	// as after an AR15 .300 BLK build: the AK has no scratch gun in it
			play.Press("NEW PARTS", 100);
			Assert.True(play.Shows("AK PLATFORM"));
			play.Press("BUILD", 5).Press("SCRATCH", 5).Press("7.62X39", 120);
			Assert.Equal(ModeType.ModelViewer, ModeManager.CurrentMode().type);
		}
	}

	public static TheoryData<string, string, string, string, string, (int, int, string, Vector3)[]> Templates = new TheoryData<string, string, string, string, string, (int, int, string, Vector3)[]>
	{
		{ "AR15", "thumb_acme", "555-0100", "thumb_1201", "$1349.00", new[] { (142, 122, "MNT_MuzzleDevice", new Vector3(0, 0, 11.496f)),
			(152, 182, "MNT_Stock", new Vector3(0, 0, -5.905f)), (112, 102, "MNT_UpperReceiver", new Vector3(0, 1.181f, 0)) } },
		// a maker with template guns for several platforms keeps only the AK's (listed under .223: the AK menu sets no caliber;
		// its 7.62x39 entry carries only that caliber's attribute)
		{ "AK", "thumb_summit", "AK and shotgun parts.", "thumb_3201", "$979.00", new[] { (302, 301, "MNT_Barrel", new Vector3(0, 0.394f, 4.921f)),
			(307, 302, "MNT_MuzzleDevice", new Vector3(0, 0, 15.984f)), (306, 301, "MNT_Magazine", new Vector3(0, -1.378f, 1.181f)),
			(308, 301, "MNT_TriggerGroup", new Vector3(0, -1.181f, -1.181f)) } },
	};

	[Theory]
	[MemberData(nameof(Templates))]
	public void TemplateFromAManufacturerShows(string _gun, string _maker, string _makerInfo, string _template, string _msrp, (int, int, string, Vector3)[] _mounted)
	{
		using (Play play = new Play().Run("frames 120"))
		{
			play.Press(_gun, 240);
			play.Press("BUILD", 5);
			play.Press("TEMPLATE");
			// only the manufacturer with prebuilt guns is offered
			Assert.Equal(new[] { _maker }, GUI.Drawn.Where(c => c.Image != null && c.Image.StartsWith("thumb_")).Select(c => c.Image).Distinct());
			play.Run("press " + _maker + "\nframes 5");
			Assert.True(play.Shows(_makerInfo));
			play.Press("SELECT");
			play.Run("press " + _template + "\nframes 60");
			Assert.True(play.Shows(_msrp));
			play.Press("SELECT", 10);
			AssertMounted(GunModel.currentGun, _mounted);
		}
	}
}
