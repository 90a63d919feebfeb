/*
 * Checks the start screen: the platform choice into each main menu and back, the AR308 that stays
 * locked in the free build, and the web-link panel with links that must not load. Each test starts
 * a fresh Play and runs 120 frames, so the platform menu is drawn before the first press.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void PlatformChoiceLeadsToEachMainMenuAndBack()
	{
		using (Play play = new Play().Run("frames 120"))
		{
			Assert.True(play.Shows("CHOOSE A PLATFORM"));
			play.Press("AR15", 240);
			Assert.True(play.Shows("AR15 PLATFORM"));
			foreach (string button in new[] { "HERO GUN", "BUILD", "LOAD", "NEW PARTS" })
				Assert.True(play.Shows(button), button);
			Assert.NotNull(Category.GetCategory("LowerReceiver"));
			play.Press("BACK");
			Assert.True(play.Shows("CHOOSE A PLATFORM"));
		}
	}

	[Fact]
	public void M870OpensItsOwnMainMenuWithItsHeroGun()
	{
		using (Play play = new Play().Run("frames 120"))
		{
			play.Press("M870", 240);
			Assert.True(play.Shows("M870 PLATFORM"));
			Assert.True(play.Shows("HERO GUN"));
			Assert.Equal("M870", GunModel.heroGun.gunType);
			Assert.True(GunModel.heroGun.IsLoaded());
			// each maker's Valid_M870 is read, and a maker with none (Northwind) is not valid
			Assert.All(Manufacturer.manufacturers, m => Assert.Equal(m.name != "Northwind Precision", m.valid));
			// the forend's side rail, of a type RailSpacing.xml does not list, keeps only its begin point
			GunModelPart forend = GunModel.heroGun.parts.Single(p => p.partInfo.id == 403);
			Assert.Equal(new[] { "RAIL_Weaver_SIDE_001" }, forend.rails.Single(r => r.type == "Weaver").mountPoints.Select(t => t.name));
		}
	}

	[Fact]
	public void FreeBuildKeepsAR308Locked()
	{
		using (Play play = new Play().Run("frames 120"))
		{
			play.Press("AR308", 10);
			// StartsWith is used because the prompt's text goes on past the part checked here.
			Assert.Contains(GUI.Drawn, c => c.Text != null && c.Text.StartsWith("AR308 Platform available for purchase\n\nPlease upgrade to full version"));
			play.Press("NO", 10);
			Assert.True(play.Shows("CHOOSE A PLATFORM"));
			// After NO, the AR308 flag stays false and the mode is back to the platform menu's.
			Assert.False(UIManager.GUNSTRUCTION_AR308);
			Assert.IsType<MainerMenuMode>(ModeManager.CurrentMode());
		}
	}

	[Fact]
	public void UnknownGunLinkOfThisSiteLeavesTheLinkPanelInReach()
	{
		using (Play play = new Play().Run("frames 120"))
		{
			play.Press("WEB LINK", 5);
			play.Run("tap 560 310\nframes 2\ntype http://localhost/gunstruction/?guid=0F8FAD5B-D9CB-469F-A165-70867728950E\nframes 60");
			// With this guid, no download is shown, and CANCEL must still be there to close the
			// panel.
			Assert.False(play.Shows("DOWNLOADING..."));
			play.Press("CANCEL", 5);
			Assert.True(play.Shows("CHOOSE A PLATFORM"));
		}
	}

	[Fact]
	public void ForeignWebLinkLoadsNothing()
	{
		using (Play play = new Play().Run("frames 120"))
		{
			play.Press("WEB LINK", 5);
			play.Run("tap 560 310\nframes 2\ntype http://example.com/?guid=0f8fad5b-d9cb-469f-a165-70867728950e\nframes 30");
			Assert.Contains(GUI.Drawn, c => c.Kind == "TextField" && c.Text.StartsWith("http://example.com/"));
			// A link on another host sets no shared gun, even though it carries a guid.
			Assert.Null(WebUtils.SharedGunGUID);
			Assert.False(play.Shows("DOWNLOADING..."));
			play.Press("CANCEL", 5);
			Assert.True(play.Shows("CHOOSE A PLATFORM"));
			// After CANCEL, the panel's title is no longer drawn at all.
			Assert.False(play.Shows("PASTE A SHARED GUN LINK"));
		}
	}
}
