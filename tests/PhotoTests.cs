/*
 * Drives photo mode of the AR15 hero gun through player commands and checks the loaded room,
 * lights, camera, filters and saved files. Each test opens a fresh Play through OpenPhotoMode and
 * disposes it at the end. SetSlider, Room and RoomLight read back from the last drawn frame and
 * from whatever room sits under Room_Node. Room asserts a single child there, so a background or
 * preset change must replace the previous room, not add a second one. The locale test sets
 * CurrentCulture only around the preset press and restores it in finally, so later asserts and
 * tests run under the original culture.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using Xunit;

public class PhotoTests
{
	/// <summary>The AR15 hero gun in the model viewer, then photo mode.</summary>
	static Play OpenPhotoMode()
	{
		// Each Press first asserts the button was drawn in the last frame, so the frame counts
		// give the platform menu and the hero gun time to load before the next button is looked
		// for.
		Play play = new Play().Run("frames 120").Press("AR15", 240).Press("HERO GUN", 300).Press("PHOTO", 60);
		Assert.IsType<PhotoMode>(ModeManager.CurrentMode());
		return play;
	}

	/// <summary>Drags the slider drawn _index-th after the control showing _after to its start or its end.</summary>
	static void SetSlider(Play _play, string _after, int _index, bool _toEnd)
	{
		List<GUI.DrawnControl> drawn = GUI.Drawn.ToList();
		// Finds the first control whose text is _after and counts sliders from there: with _index
		// 1 after "MAIN LIGHT" it skips one slider and takes the second. If no control has that
		// text, FindIndex gives -1, Skip(-1) skips nothing, and sliders are counted from the top
		// of the frame.
		GUI.DrawnControl slider = drawn.Skip(drawn.FindIndex(c => c.Text == _after)).Where(c => c.Kind == "Slider").ElementAt(_index);
		// The drag keeps its y and ends 40 pixels beyond the slider's left or right edge, so it
		// finishes outside the slider, past the chosen end.
		_play.Run(string.Format(System.Globalization.CultureInfo.InvariantCulture, "drag {0} {1} {2} {1}\nframes 5",
			slider.Rect.center.x, slider.Rect.center.y, _toEnd ? slider.Rect.xMax + 40 : slider.Rect.x - 40));
	}

	static Transform Room()
	{
		Transform roomNode = GameObject.Find("Room_Node").transform;
		Assert.Equal(1, roomNode.childCount);
		return roomNode.GetChild(0);
	}

	static Light RoomLight(string _name)
	{
		return Room().GetComponentsInChildren<Transform>().Single(t => t.name == _name).GetComponent<Light>();
	}

	[Fact]
	public void BackgroundChangeLoadsTheRoomWithItsLights()
	{
		using (Play play = OpenPhotoMode())
		{
			play.Press("BACKGROUND").Press("PICK ROOM").Press("WORKSHOP");
			Assert.Equal("ENV_Workshop", Room().name);
			Assert.NotNull(RoomLight("PornFill"));
			Assert.NotNull(RoomLight("PornFill_Back"));
			Assert.True(play.Shows("WORKSHOP"));
		}
	}

	[Fact]
	public void PresetSetsCameraAndLightsThenALightGoesOffAndChangesColour()
	{
		using (Play play = OpenPhotoMode())
		{
			play.Press("PRESETS").Press("PICK PRESET").Press("CONCRETE BUNKER");
			Assert.Equal("ENV_ConcreteBunker", Room().name);
			Assert.Equal(40f, Camera.main.fieldOfView);
			Light main = RoomLight("PornFill_Back");
			Assert.Equal(new Color(1f, 0.85f, 0.7f, 1f), main.color);
			// Intensity is compared to 3 decimal places rather than exactly, since it is a float.
			Assert.Equal(1.2f, main.intensity, 3);
			Assert.False(RoomLight("PornFill").enabled);

			play.Press("LIGHTS", 5).Run("press MAIN LIGHT\nframes 5");
			Assert.False(main.enabled);
			// Moving the second slider after MAIN LIGHT to its start leaves red, blue and alpha at
			// the preset's values and changes only green, as the next assertion expects.
			SetSlider(play, "MAIN LIGHT", 1, false);
			Assert.Equal(new Color(1f, 0f, 0.7f, 1f), main.color);
		}
	}

	[Fact]
	public void PresetReadsTheSameOnACommaLocale()
	{
		using (Play play = OpenPhotoMode())
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			// de-DE writes decimals with a comma, so the preset must still load as 40 and 1.2 when
			// the current culture would not read "1.2" as a number.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try { play.Press("PRESETS").Press("PICK PRESET").Press("CONCRETE BUNKER"); }
			finally { CultureInfo.CurrentCulture = culture; }
			Assert.Equal(40f, Camera.main.fieldOfView);
			Assert.Equal(new Color(1f, 0.85f, 0.7f, 1f), RoomLight("PornFill_Back").color);
			Assert.Equal(1.2f, RoomLight("PornFill_Back").intensity, 3);
		}
	}

	[Fact]
	public void RotateTurnsTheGunAboutTheCameraAxesAndTheFilterArrowKeepsItsDrag()
	{
		using (Play play = OpenPhotoMode())
		{
			play.Press("MOVE GUN", 5).Run("tap 159 145\nframes 5");	// the ROTATE (DRAG) toggle
			Transform gun = GunModel.currentGun.rootPart.transform.parent;
			play.Run("drag 300 300 900 300\nframes 5");
			Quaternion turned = gun.rotation;
			play.Run("drag 500 100 500 500\nframes 5");
			// a vertical drag turns the gun about the camera's up axis, however it was turned before
			Vector3 up = Camera.main.transform.up;
			// Applying the rotation change to the camera's up vector leaves it unchanged only when
			// the change turns about that axis. Together with the NotEqual check, this shows the
			// second drag did turn the gun, and only about up.
			Assert.True((gun.rotation * Quaternion.Inverse(turned) * up - up).magnitude < 0.001f);
			Assert.NotEqual(turned, gun.rotation);

			play.Run("tap 159 145\nframes 5").Press("FILTERS", 5);	// rotate off: a drag orbits the camera
			GUI.DrawnControl arrow = GUI.Drawn.Single(c => c.Text == "PICK FILTER");
			Vector3 camera = Camera.main.transform.position;
			// The drag starts on the filter picker's arrow, and the camera must end where it was:
			// a drag that begins on that control is not taken as an orbit.
			play.Run(string.Format(CultureInfo.InvariantCulture, "drag {0} {1} 500 400\nframes 30", arrow.Rect.center.x, arrow.Rect.center.y));
			Assert.Equal(camera, Camera.main.transform.position);
		}
	}

	[Fact]
	public void TwoFiltersGoOnAndASliderSetsTheirValue()
	{
		using (Play play = OpenPhotoMode())
		{
			play.Press("FILTERS", 5).Press("PICK FILTER", 5).Press("Noise", 5).Press("PICK FILTER", 5).Press("Bloom", 5);
			SetSlider(play, "BLOOM", 0, true);
			Assert.True(Camera.main.GetComponent<NoiseAndGrain>().enabled);
			Assert.True(Camera.main.GetComponent<BloomAndFlares>().enabled);
			Assert.False(Camera.main.GetComponent<SepiaTone>().enabled);
			// camFX is a private instance field, so reflection reads it from the current mode. The
			// check compares the whole comma-joined string, including its trailing comma.
			List<CameraFX> camFX = (List<CameraFX>)typeof(PhotoMode).GetField("camFX", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ModeManager.CurrentMode());
			Assert.Equal("true,3,0.5,", camFX.OfType<CameraFX_Bloom>().Single().Get_FXValues());
		}
	}

	[Fact]
	public void CaptureSavesA16x9PngToTheGalleryAndFacebookWithoutSignInAsksToLogIn()
	{
		using (Play play = OpenPhotoMode())
		{
			play.Press("16x9", 5).Press("CAPTURE", 5).Press("SAVE TO GALLERY", 10);
			Assert.True(play.Shows("Saved Screenshot to your Camera Roll."));
			Texture2D png = new Texture2D(1, 1);
			Assert.True(png.LoadImage(File.ReadAllBytes(Path.Combine(play.dataPath, "Gallery", "Screenshots.png"))));
			// A 512-pixel height with a 16:9 ratio gives a width of about 910 (512 × 16 / 9 ≈
			// 910.2). The ratio is checked to 2 decimals.
			Assert.Equal(16f / 9f, (float)png.width / png.height, 2);
			Assert.Equal(512, png.height);

			play.Press("OK", 5).Press("CAPTURE", 5).Press("SAVE TO GALLERY", 10);
			Assert.True(File.Exists(Path.Combine(play.dataPath, "Gallery", "Screenshots-2.png")));	// the gallery keeps both
			play.Press("OK", 5).Press("CAPTURE", 5).Press("FACEBOOK", 10);
			Assert.True(play.Shows("Redirected you to login to Facebook.\nWhen you return, touch the Facebook button again!"));
			play.Press("OK", 5);	// the message box is static UI state: left open, the next test would start under it
		}
	}
}
