/*
 * These facts run the backpack screens of the AR15 and AK through Play scripts: saving and
 * overwriting slot 1, loading from a slot or a share link, cart prices and owned parts, and a
 * refused Facebook login. OpenBackpack prepares the gun and opens the backpack. TapObject taps 3D
 * buttons through the camera, while Tap hits IMGUI controls found in GUI.Drawn. Link reads the
 * share link shown, and Parts reduces a gun to a sorted text, so a saved gun and a loaded one can
 * be compared.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class BackpackTests
{
	// The AR15 hero gun in the model viewer, its barrel swapped for the short one when asked, then the backpack.
	static Play OpenBackpack(bool _swapBarrel = false)
	{
		Play play = new Play().Run("frames 120");
		play.Press("AR15", 240).Press("HERO GUN", 120);
		// The swap goes through PARTS and the 3D upper and barrel buttons, picks barrel thumb_122,
		// then backs out to the model viewer.
		if (_swapBarrel)
		{
			play.Press("PARTS");
			TapObject(play, "Btn_Upper");
			TapObject(play, "Btn_Barrel");
			play.Run("press thumb_122\nframes 60");
			play.Press("DONE").Press("BACK").Press("BACK");
		}
		return play.Press("BACKPACK", 30);
	}

	static void TapObject(Play _play, string _name)
	{
		// Only an active object counts, so an inactive one with the same name is skipped; First
		// throws if none is active.
		GameObject button = Engine.AllGameObjects.First(o => o.name == _name && o.activeInHierarchy);
		Vector3 point = Camera.main.WorldToScreenPoint(button.GetComponent<Collider>().bounds.center);
		// The coordinates are cut to whole pixels, and y is flipped, because world-to-screen y
		// starts at the bottom.
		_play.Run("tap " + (int)point.x + " " + (int)(Screen.height - point.y) + "\nframes 90");
	}

	static void Tap(Play _play, GUI.DrawnControl _control, int _frames = 30)
	{
		// Drawn rects already start at the top left, so no flip is needed.
		_play.Run("tap " + (int)_control.Rect.center.x + " " + (int)_control.Rect.center.y + "\nframes " + _frames);
	}

	static GUI.DrawnControl Drawn(string _kind, Func<GUI.DrawnControl, bool> _where = null)
	{
		// A null _where matches every control of the kind; First throws if none is drawn.
		return GUI.Drawn.First(c => c.Kind == _kind && (_where == null || _where(c)));
	}

	static string Link()
	{
		return GUI.Drawn.First(c => c.Text != null && c.Text.StartsWith("http://")).Text;
	}

	static string Parts(GunModel _gun)
	{
		// Each part becomes id@mount:swatch, with an empty mount for a part without a parent part
		// and an empty swatch for none, for example 122@MNT_Barrel:. The entries are sorted so the
		// parts' order does not matter.
		return string.Join(",", _gun.parts.Select(p => p.partInfo.id + "@" + (p.parentPart ? p.transform.parent.name : "") + ":" + p.colorSwatch?.id).OrderBy(s => s));
	}

	// Types a name into slot 1's field and saves it with Return; returns the share link shown.
	static string SaveSlot1(Play _play, string _name)
	{
		Tap(_play, Drawn("TextField"), 2);
		// Return ends the typing and saves the slot.
		_play.Run("type " + _name + "\nkey Return\nframes 60");
		return Link();
	}

	[Fact]
	public void SaveToASlotThenOverwriteAfterTheQuestion()
	{
		using (Play play = OpenBackpack())
		{
			string link = SaveSlot1(play, "My Build");
			Assert.True(play.Shows("SAVE SUCCESSFUL"));
			// The link ends with a 36-character upper-case GUID.
			Assert.Matches("^http://localhost/gunstruction/\\?guid=[A-F0-9-]{36}$", link);
			play.Press("OK", 5);
			// a new name typed over the saved one is kept when a tap elsewhere ends the typing
			Tap(play, Drawn("TextField"), 2);
			play.Run("type Second Build\nframes 2\ntap 900 250\nframes 5");
			play.Press("SAVE SLOT 1", 5);
			Assert.True(play.Shows("OVERWRITE SAVED GUN?"));
			play.Press("YES");
			Assert.True(play.Shows("SAVE SUCCESSFUL"));
			// Overwriting gives a new link.
			Assert.NotEqual(link, Link());
			play.Press("OK", 5);
			// The name is stored in PlayerPrefs under a key made from the gun type and the slot
			// number.
			Assert.Equal("Second Build", PlayerPrefs.GetString("AR15_SlotName_1"));
			Assert.True(play.Shows("Second Build"));
		}
	}

	[Fact]
	public void AKLinkOpensTheAKFromTheStart()
	{
		using (Play play = new Play().Run("frames 120"))
		{
			play.Press("AK", 240).Press("HERO GUN", 120).Press("BACKPACK", 30);
			string link = SaveSlot1(play, "My AK");
			play.Press("OK", 5);
			// The second Play starts the app anew, so the link alone must bring back the AK.
			using (Play restart = new Play().Run("frames 120"))
			{
				restart.Press("WEB LINK", 5);
				Tap(restart, Drawn("TextField"), 2);
				restart.Run("type " + link + "\nframes 300");
				Assert.True(restart.Shows("BACKPACK"));
				Assert.Equal("AK", GunModel.currentGun.gunType);
				Assert.Equal("Receiver", SceneManager.GunRootCategory);
			}
		}
	}

	[Fact]
	public void SavedGunLoadsFromItsSlotAndFromItsShareLink()
	{
		using (Play play = OpenBackpack(true))
		{
			GunModel.currentGun.parts.First(p => p.partInfo.id == 151).SetColor(Swatches.GetColorSwatch(2), false);
			string saved = Parts(GunModel.currentGun);
			Assert.Contains("122@MNT_Barrel", saved);
			string link = SaveSlot1(play, "Short Barrel");
			// YES answers the question shown on leaving the gun, and LOAD opens the list of saved
			// guns.
			play.Press("OK", 5).Press("BACK").Press("BACK", 5).Press("YES", 120).Press("LOAD", 5);
			// an empty slot, a link of another site and an unknown gun of this one load nothing
			Tap(play, Drawn("Button", c => c.Text == " - EMPTY - "));
			Tap(play, Drawn("TextField"), 2);
			// The last 36 characters are the GUID, put behind a link of another site.
			play.Run("type http://example.com/?guid=" + link.Substring(link.Length - 36) + "\nframes 30");
			Assert.True(play.Shows("LOAD A SAVED GUN"));
			play.Press("Short Barrel", 240);
			GunModel loaded = GunModel.currentGun;
			// A gun loaded from a slot is named Shared Gun and has the same parts, mounts and
			// swatches as when it was saved.
			Assert.Equal("Shared Gun", loaded.name);
			Assert.Equal(saved, Parts(loaded));

			play.Press("BACK", 5).Press("YES", 120).Press("BACK", 120).Press("WEB LINK", 5);
			Tap(play, Drawn("TextField"), 2);
			play.Run("type " + link + "\nframes 300");
			Assert.True(play.Shows("BACKPACK"));
			// The link builds a new GunModel with the same parts, not the one already loaded.
			Assert.NotSame(loaded, GunModel.currentGun);
			Assert.Equal(saved, Parts(GunModel.currentGun));
		}
	}

	[Fact]
	public void UnknownGunOfThisSiteFailsToDownload()
	{
		using (Play play = new Play().Run("frames 120"))
		{
			play.Press("AR15", 240).Press("LOAD", 5);
			Tap(play, Drawn("TextField"), 2);
			// A fresh GUID names no saved gun.
			play.Run("type http://localhost/gunstruction/?guid=" + Guid.NewGuid().ToString().ToUpperInvariant() + "\nframes 60");
			Assert.True(play.Shows("FAILED TO DOWNLOAD GUN."));
			play.Press("OK", 5);	// the message box is static: left open, it would outlive this scene
		}
	}

	[Fact]
	public void CartTotalsFollowThePricePaidAndAnOwnedPartIsKept()
	{
		using (Play play = OpenBackpack().Press("CURRENT GUN", 30))
		{
			Assert.True(play.Shows("$1199.00"));
			GUI.DrawnControl lower = Drawn("Button", c => c.Text == "Acme AR15 Lower");
			// The owned toggle is the button on the lower's row with x above 700, and X marks it
			// as owned before the tap.
			GUI.DrawnControl owned = Drawn("Button", c => c.Rect.y == lower.Rect.y && c.Rect.x > 700);
			bool wasOwned = owned.Text == "X";
			Tap(play, owned, 5);
			Tap(play, Drawn("TextField"), 2);
			play.Run("type 999\nkey Return\nframes 10");
			// After 999 and Return, $999.00 appears twice, while $1199.00 is still shown.
			Assert.Equal(2, GUI.Drawn.Count(c => c.Text == "$999.00"));
			Assert.True(play.Shows("$1199.00"));
			// the price shown in currency form is kept on Return; emptied, the paid total counts the MSRP again
			Tap(play, Drawn("TextField"), 2);
			play.Run("key Return\nframes 10");
			Assert.Equal(2, GUI.Drawn.Count(c => c.Text == "$999.00"));
			Tap(play, Drawn("TextField"), 2);
			// Seven backspaces clear $999.00, which has seven characters, and so the paid total no
			// longer shows $999.00.
			play.Run(string.Concat(Enumerable.Repeat("key Backspace\n", 7)) + "key Return\nframes 10");
			Assert.DoesNotContain(GUI.Drawn, c => c.Text == "$999.00");
			play.Press("APPLY CHANGES").Press("OWNED PARTS", 30);
			// The tap toggled the lower's owned state, so the owned list and its display flip from
			// what they were.
			Assert.Equal(!wasOwned, UserInformation.backpack.ownedPartIds.Contains(101));
			Assert.Equal(!wasOwned, play.Shows("Acme AR15 Lower"));
			// a new session lists it on first opening, though the hero gun's parts are known already
			using (Play restart = new Play(_dataPath: play.dataPath).Run("frames 120"))
			{
				// The restart shares the first Play's data path, so the owned part is read from
				// what the first session saved.
				restart.Press("AR15", 240).Press("HERO GUN", 120).Press("BACKPACK", 30).Press("OWNED PARTS", 30);
				Assert.Equal(!wasOwned, restart.Shows("Acme AR15 Lower"));
			}
		}
	}

	[Fact]
	public void FacebookLoginIsRefusedAndNothingIsPosted()
	{
		using (Play play = OpenBackpack())
		{
			string log = play.Log("press FACEBOOK LOGIN\nframes 10");
			// The login fails with an error response, posts nothing, and the login button stays.
			Assert.Contains("[Error] Error Response:", log);
			Assert.DoesNotContain("[FB] API", log);
			Assert.True(play.Shows("FACEBOOK LOGIN"));
			Assert.False(play.Shows("FACEBOOK SHARE"));
		}
	}
}
