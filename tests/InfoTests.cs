using UnityEngine;
using Xunit;

public class InfoTests
{
	static Play NewParts()
	{
		Play play = new Play().Run("frames 120");
		play.Press("AR15", 240);
		play.Press("NEW PARTS", 200);
		return play;
	}

	[Fact]
	public void PartInfoShowsTheCatalogueReticleAndDealerLink()
	{
		using (Play play = NewParts())
		{
			play.Press("INFO", 100);
			foreach (string text in new[] { "RedDot", "Northwind Micro Dot", "$299.00", "Northwind Precision", "3.50 oz", "DOT", "3", "Northwind Micro Dot for the AR15." })
				Assert.True(play.Shows(text), text);
			play.Press("RETICLE", 30);
			Assert.Equal(128, ((UILabel)UIManager.GetUIElement("Reticle_Reticle", UIElementType.Label)).GetDynamicLabel(true, false, false).width);
			play.Press("CLOSE RETICLE", 10);
			Assert.False(play.Shows("CLOSE RETICLE"));
			Assert.Contains("OpenURL: http://localhost/shop/rangesupply?item=202", play.Log("press logo_rangesupply\nframes 5"));
		}
	}

	[Fact]
	public void BundleInfoListsItsParts()
	{
		using (Play play = NewParts())
		{
			play.Run("press newpart_1302\nframes 30");
			play.Press("INFO", 100);
			foreach (string text in new[] { "Northwind Carbine Upper Kit", "$699.00", "3 lbs 0.00 oz", "Northwind Slick Upper", "Northwind 11.5in Barrel", "Northwind 10in M-LOK Handguard" })
				Assert.True(play.Shows(text), text);
			Assert.Contains(GunModel.currentGun.parts, p => p.partInfo.id == 122 && p.modelLoaded);
			play.Press("BACK", 60);
			Assert.True(play.Shows("NEW PARTS MODE"));
		}
	}

	[Fact]
	public void NewPartsListsTheCatalogueAndOpensInfoAndBuy()
	{
		using (Play play = NewParts())
		{
			Assert.True(play.Shows("NEW PARTS MODE"));
			Assert.Contains(GUI.Drawn, c => c.Image == "newpart_202");
			Assert.Contains(GUI.Drawn, c => c.Image == "newpart_1302");
			play.Press("BUY", 10);
			Assert.Contains(GUI.Drawn, c => c.Kind == "Button" && c.Image == "logo_rangesupply");
			play.Press("CLOSE", 10);
			Assert.DoesNotContain(GUI.Drawn, c => c.Image == "logo_rangesupply");
			play.Press("INFO", 100);
			Assert.True(play.Shows("GEAR LOCKER") && !play.Shows("SELECT"));
			play.Press("BACK", 60);
			Assert.True(play.Shows("NEW PARTS MODE"));
		}
	}
}
