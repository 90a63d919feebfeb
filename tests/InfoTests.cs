using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

public class InfoTests
{
	static Play NewParts(string _gun = "AR15")
	{
		Play play = new Play().Run("frames 120");
		play.Press(_gun, 240);
		play.Press("NEW PARTS", 200);
		return play;
	}

	static Play HeroGun()
	{
		Play play = new Play().Run("frames 120");
		play.Press("AR15", 240);
		return play.Press("HERO GUN", 120);
	}

	/// <summary>From the model viewer, the picker for a category of the upper, through the exploded view's 3D buttons.</summary>
	static Play Picker(string _button, Play _play = null)
	{
		Play play = _play ?? HeroGun();
		play.Press("PARTS", 60);
		foreach (string name in new[] { "Btn_Upper", _button })
		{
			GameObject button = Engine.AllGameObjects.First(o => o.name == name && o.activeInHierarchy);
			Vector3 point = Camera.main.WorldToScreenPoint(button.GetComponent<Collider>().bounds.center);
			play.Run(string.Format(CultureInfo.InvariantCulture, "tap {0} {1}\nframes 90", point.x, Screen.height - point.y));
		}
		return play;
	}

	[Fact]
	public void PartInfoFromAPickerShowsTheCatalogueReticleAndDealerLink()
	{
		using (Play play = HeroGun())
		{
			play.Press("ACCESSORIES").Press("ADD", 5).Press("RED DOT", 120).Run("press thumb_201\nframes 60");
			play.Press("MORE INFO", 100);
			foreach (string text in new[] { "RedDot", "Acme Red Dot", "$159.00", "Acme Arms", "5.00 oz", "DOT", "2", "Acme Red Dot for the AR15.", "SELECT" })
				Assert.True(play.Shows(text), text);
			play.Press("RETICLE", 30);
			Assert.Equal(128, UIManager.GetUIElement("Reticle_Reticle").GetDynamicLabel().width);
			play.Press("CLOSE RETICLE", 10);
			Assert.False(play.Shows("CLOSE RETICLE"));
			Assert.Contains("OpenURL: http://localhost/shop/guncounter?item=p201", play.Log("press logo_guncounter\nframes 5"));
			// BACK returns to the picker with the part still chosen, and SELECT chooses it as the picker's DONE does
			Assert.DoesNotContain("Exception", play.Log("press BACK\nframes 100"));
			play.Press("MORE INFO", 100);
			Assert.DoesNotContain("Exception", play.Log("press SELECT\nframes 200"));
			Assert.IsType<AccessoriesManagerMode>(ModeManager.CurrentMode());
		}
	}

	[Fact]
	public void PartInfoWeightOverAPoundCountsWholePounds()
	{
		using (Play play = Picker("Btn_Barrel"))
		{
			play.Run("press thumb_122\nframes 60");
			play.Press("MORE INFO", 100);
			Assert.True(play.Shows("1 lbs 15.50 oz"));
			play.Press("BACK", 60);
			Assert.True(play.Shows("PART SELECT"));
			// SELECT chooses the part as the picker's DONE does
			play.Press("MORE INFO", 100).Press("SELECT", 200);
			Assert.True(play.Shows("EXPLODED VIEW"));
			Assert.Contains(GunModel.currentGun.parts, p => p.partInfo.id == 122);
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
			// a second visit's GEAR LOCKER opens the bundle's link once
			play.Run("press newpart_1302\nframes 30").Press("INFO", 100);
			Assert.Single(play.Log("press GEAR LOCKER\nframes 5").Split('\n'), l => l.StartsWith("OpenURL: "));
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

	[Fact]
	public void NewPartWithNoMakerShowsItsInfoBuyAndDealer()
	{
		using (Play play = NewParts())
		{
			Assert.DoesNotContain("Exception", play.Log("press newpart_163\nframes 30"));
			Assert.True(play.Shows("Overmolded Grip") && play.Shows("$19.00"));
			play.Press("BUY", 10);
			Assert.Contains(GUI.Drawn, c => c.Kind == "Button" && c.Image == "logo_rangesupply");
			play.Press("CLOSE", 10);
			Assert.DoesNotContain("Exception", play.Log("press INFO\nframes 100"));
			Assert.IsType<PartInfoMode>(ModeManager.CurrentMode());
			// its dealer's button is offered
			Assert.True(play.Shows("Overmolded Grip") && play.Shows("3.00 oz"));
			Assert.Contains(GUI.Drawn, c => c.Kind == "Button" && c.Image == "logo_rangesupply");
			play.Press("BACK", 60);
			Assert.True(play.Shows("NEW PARTS MODE"));
		}
	}

	[Fact]
	public void NewPartsOfTheM870ListItsOwnAndBackLeaves()
	{
		using (Play play = NewParts("M870"))
		{
			Assert.True(play.Shows("Summit 870 Forend"));
			Assert.DoesNotContain(GUI.Drawn, c => c.Image == "newpart_202");
			play.Press("BACK", 60);
			Assert.True(play.Shows("M870 PLATFORM"));
		}
	}

	[Fact]
	public void StatisticsSumTheHeroGunsPartsAndFollowASwap()
	{
		using (Play play = HeroGun())
		{
			// the hero AR15's parts weigh 93.5 oz; they are bundle 1000's, so the cost is the bundle's
			play.Press("STATS", 30);
			Assert.True(play.Shows("5 lbs 13.50 oz") && play.Shows("$1199.00"));
			// the length, butt to muzzle device, and the length of pull, in inches
			Assert.True(play.Shows("37.48 inches") && play.Shows("14.96 inches"));
			play.Press("BACK", 30);
			Picker("Btn_Barrel", play).Run("press thumb_122\nframes 60");
			play.Press("DONE");
			play.Press("BACK");
			play.Press("BACK");
			play.Press("STATS", 30);
			// the 36 oz barrel gave way to a 31.5 oz one bought apart from the bundle for $259
			Assert.True(play.Shows("5 lbs 9.00 oz") && play.Shows("$1458.00"));
			// 4.49 in less barrel, but the 15 in handguard now reaches past the muzzle device
			Assert.True(play.Shows("34.25 inches"));
			play.Press("PART DETAIL", 5);
			Assert.True(play.Shows("Northwind 11.5in Barrel") && play.Shows("Weight: 31.5 oz") && !play.Shows("5 lbs 9.00 oz"));
			play.Press("OVERVIEW", 5);
			Assert.True(play.Shows("5 lbs 9.00 oz"));
		}
	}
}
