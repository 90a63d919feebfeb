/*
 * These facts open paint mode on the hero AR15 and check parts' materials after colour, camo,
 * apply to all, erase and explode. Part finds a gun part by id, and Materials gathers every
 * material of its renderers. Tap turns a part or a point into a tap command, and TapSwatch picks a
 * swatch by its place in the strip on show.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Paint mode on the hero AR15: colour, camo, apply to all, erase, explode.</summary>
public class PaintTests
{
	static Play EnterPaint()
	{
		Play play = new Play().Run("frames 120");
		play.Press("AR15", 240);
		play.Press("HERO GUN", 240);
		play.Press("PAINT", 30);
		return play;
	}

	static GunModelPart Part(int _id)
	{
		return GunModel.currentGun.parts.First(p => p.partInfo.id == _id);
	}

	static Material[] Materials(int _id)
	{
		// Every material of every renderer is gathered, so checks that take [0] read only the
		// first.
		return Part(_id).renderers.SelectMany(r => r.GetComponent<Renderer>().materials).ToArray();
	}

	static void Tap(Play _play, float _x, float _y)
	{
		_play.Run(string.Format(System.Globalization.CultureInfo.InvariantCulture, "tap {0} {1}\nframes 5", _x, _y));
	}

	/// <summary>Taps the middle of a part on the screen.</summary>
	static void Tap(Play _play, int _id)
	{
		// Only the first renderer's centre is used, with y flipped to the top-left origin that tap
		// commands use.
		Vector3 at = Camera.main.WorldToScreenPoint(Part(_id).renderers[0].GetComponent<Renderer>().bounds.center);
		Tap(_play, at.x, Screen.height - at.y);
	}

	/// <summary>Taps the n-th swatch of the strip on show: its cells stand on the strip's scroll bar.</summary>
	static string TapSwatch(Play _play, int _index)
	{
		Rect bar = GUI.Drawn.Single(c => c.Kind == "Scrollbar").Rect;
		// Swatch cells are the labels whose bottom lies within one pixel of the scroll bar's top,
		// ordered left to right; ElementAt throws if _index is out of range.
		Rect r = GUI.Drawn.Where(c => c.Kind == "Label" && Mathf.Abs(c.Rect.yMax - bar.y) < 1).OrderBy(c => c.Rect.x).ElementAt(_index).Rect;
		// The log is returned, so the caller can count the events one tap raised.
		return _play.Log(string.Format(System.Globalization.CultureInfo.InvariantCulture, "tap {0} {1}\nframes 5", r.center.x, r.center.y));
	}

	[Fact]
	public void ColourOnePart()
	{
		using (Play play = EnterPaint())
		{
			Color magazine = Materials(191)[0].color;
			play.Press("COLOR");
			// one tap on a swatch is one selection
			Assert.Single(TapSwatch(play, 1).Split('\n'), l => l.StartsWith("[ModeManager] Processing Event: SelectColorSwatch"));
			Assert.True(play.Shows("Desert Sand"));
			Tap(play, 161);
			Tap(play, 191);
			// The cell at index 1 gives swatch 2, so index 2 gives swatch 3 in the other facts.
			Assert.All(Materials(161), m => Assert.Equal(Swatches.GetColorSwatch(2).color, m.color));
			Assert.Equal(magazine, Materials(191)[0].color);	// IsPaintable No
			// The last Paint transaction names the magazine, the part tapped last, even though its
			// colour stayed the same.
			Splyt.Transaction paint = Splyt.Instrumentation.transactions.Last(t => t.category == "Paint");
			Assert.True(paint.begun);
			Assert.Equal("Acme 30rd Magazine", paint.properties["part"]);
			play.Press("DONE");
			// DONE ends the transaction that the taps began.
			Assert.True(paint.ended);
		}
	}

	[Fact]
	public void CamoWithItsSpread()
	{
		using (Play play = EnterPaint())
		{
			play.Press("CAMO");
			play.Run("press camo_woodland\nframes 5");
			GUI.DrawnControl slider = GUI.Drawn.Single(c => c.Kind == "Slider");
			// The slider is tapped at a fifth of its width, and the stock's camo spread reads 1.2
			// to two decimal places.
			Tap(play, slider.Rect.x + slider.Rect.width * 0.2f, slider.Rect.center.y);
			Tap(play, 151);
			Material stock = Materials(151)[0];
			Assert.Equal("SWAP_Camo", stock.shader.name);
			Assert.Equal("camo_woodland", stock.GetTexture("_Camo").name);
			Assert.Equal(1.2f, stock.GetFloat("_CamoSpread"), 2);
		}
	}

	[Fact]
	public void ApplyToAllEraseOneEraseAll()
	{
		using (Play play = EnterPaint())
		{
			// Part 191 is left out because its colour stays unchanged, as the next lines check.
			int[] paintable = { 101, 111, 121, 131, 151, 161 };
			Color black = Materials(121)[0].color, green = Swatches.GetColorSwatch(3).color;
			play.Press("COLOR");
			TapSwatch(play, 2);
			play.Press("APPLY TO ALL");
			Assert.All(paintable, id => Assert.Equal(green, Materials(id)[0].color));
			Assert.NotEqual(green, Materials(191)[0].color);
			play.Press("ERASE");
			Tap(play, 151);
			// ERASE restores only the tapped stock's first colour, and ERASE ALL then restores
			// every listed part.
			Assert.Equal(black, Materials(151)[0].color);
			Assert.Equal(green, Materials(101)[0].color);
			play.Press("ERASE ALL");
			Assert.All(paintable, id => Assert.Equal(black, Materials(id)[0].color));
		}
	}

	[Fact]
	public void ExplodeToPaintAndBack()
	{
		using (Play play = EnterPaint())
		{
			Vector3 upper = Part(111).transform.position;
			play.Press("EXPLODE", 120);
			Assert.True(ExplodeManager.InExplodeGroup("PaintExplodeGroups"));
			Assert.NotEqual(upper, Part(111).transform.position);
			play.Press("COLOR");
			TapSwatch(play, 2);
			Tap(play, 111);
			Assert.Equal(Swatches.GetColorSwatch(3).color, Materials(111)[0].color);
			play.Press("EXPLODE", 120);
			Assert.False(ExplodeManager.InExplodeGroup("PaintExplodeGroups"));
			// The second EXPLODE leaves the explode group and puts the upper back at its exact
			// starting position.
			Assert.Equal(upper, Part(111).transform.position);
		}
	}
}
