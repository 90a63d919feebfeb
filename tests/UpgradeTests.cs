using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Issue 11 in the model viewer: the upgrade and restore buttons, and the ad banner of the free build.</summary>
public class UpgradeTests
{
	[Fact]
	public void UpgradeFromTheViewerIsUnpaidAndRestoreRestoresNothing()
	{
		using (Play play = new Play().Run("frames 120"))
		{
			play.Press("AR308", 5).Press("YES", 240);	// "upgrade to full version": straight to the AR15 hero gun's viewer
			Assert.IsType<ModelViewerMode>(ModeManager.CurrentMode());
			Assert.Contains("[GoogleIAB] purchaseProduct net.gunstruction.lite.fullupgrade: failed, unpaid", play.Log("press UPGRADE\nframes 30"));
			Assert.Contains("[GoogleIAB] queryInventory: owned []", play.Log("press RESTORE\nframes 30"));
			Assert.True(UIManager.GUNSTRUCTION_FREE);
			Assert.Contains(GUI.Drawn, c => c.Kind == "Button" && c.Rect.x < 30 && c.Rect.y < 30 && c.Text == "");	// the ad banner
			play.Press("BACK", 5).Press("YES", 60).Press("BACK", 60).Press("AR308", 5);
			Assert.Contains(GUI.Drawn, c => c.Text != null && c.Text.EndsWith("Please upgrade to full version\nbefore adding AR308."));
			play.Press("NO", 5);	// the prompt would outlive this scene
		}
	}

	[Fact]
	public void AdBannerShowsTheAdImageAndATapOpensAndReportsItsLink()
	{
		using (Play play = new Play().Run("frames 120"))
		{
			play.Press("AR15", 240).Press("HERO GUN", 240);
			UIElement ad = UIManager.loadedScenes.First(s => s.name == "GunPorn_Scene").GetUIElement("AdSpot_L");
			Texture2D image = ad.GetDynamicLabel();
			Assert.True(!ad.hidden && image.width == 256 && image.height == 64);	// ad_acme.png
			Assert.Contains("OpenURL: http://localhost/makers/acme", play.Log("tap 100 40\nframes 5"));
			Splyt.Transaction report = Splyt.Instrumentation.transactions.Last(t => t.category == "LaunchAdLink");
			Assert.Equal("Acme Arms", report.properties["ad"]);
			Assert.Equal("http://localhost/makers/acme", report.properties["url"]);
		}
	}
}
