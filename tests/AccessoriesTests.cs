/*
 * Each fact starts its own Play, drives the app with command scripts from the main menu into the
 * hero AR15's model viewer, and checks the scene in between. Screen points for drags and taps come
 * from ScreenOf, so every command uses top-left screen coordinates. Add returns the part the
 * accessory picker placed through AccessoriesManagerMode.partInfoPart. Floating lists the parts
 * under the float area, and RailPoint finds a named mount point on any rail of the current gun.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The accessories manager and its picker, scopes on rails, and the animation and aim down sight views, from the model viewer of the hero AR15.</summary>
public class AccessoriesTests
{
	/// <summary>
	/// The frames lines let the app run between the presses that open the AR15 and then its hero
	/// gun.
	/// </summary>
	const string Viewer = "frames 120\npress AR15\nframes 240\npress HERO GUN\nframes 400";

	/// <summary>A world point where the player's commands take it: from the top left of the screen.</summary>
	static Vector2 ScreenOf(Vector3 _world)
	{
		// WorldToScreenPoint measures y from the bottom, so it is flipped: on a 768 pixel high
		// screen, y 100 becomes 668.
		Vector3 p = Camera.main.WorldToScreenPoint(_world);
		return new Vector2(p.x, Screen.height - p.y);
	}

	/// <summary>Drags a part by its body so that its origin lands on the screen point of the target.</summary>
	static string Drag(GunModelPart _part, Vector3 _target)
	{
		// The grab point is the collider's centre, the part's visible body, because the part's
		// origin need not lie on it.
		Vector2 from = ScreenOf(_part.GetComponentInChildren<Collider>().bounds.center);
		// Moving the grab point by the same screen offset as origin to target drops the origin on
		// the target: from (400,300), origin (380,310), target (500,310) gives (520,300).
		Vector2 to = from + ScreenOf(_target) - ScreenOf(_part.transform.position);
		// The invariant culture writes the decimal point as a dot on every locale, and the ten
		// frames let the drop finish.
		return string.Format(System.Globalization.CultureInfo.InvariantCulture, "drag {0} {1} {2} {3}\nframes 10", from.x, from.y, to.x, to.y);
	}

	static Transform RailPoint(string _name)
	{
		// Only parts with rails are searched; First throws if no mount point has the name.
		return GunModel.currentGun.parts.Where(p => p.rails != null).SelectMany(p => p.rails).SelectMany(r => r.mountPoints).First(t => t.name == _name);
	}

	static GunModelPart[] Floating()
	{
		return SceneUtils.GetAccessoriesFloatAreaTransform().GetComponentsInChildren<GunModelPart>();
	}

	/// <summary>Opens the add scene, picks the part from the accessory picker and comes back with it in the float area.</summary>
	static GunModelPart Add(Play _play, string _category, string _thumbnail)
	{
		// The picker's DONE must lead back to the manager before partInfoPart is read, as the next
		// line checks.
		_play.Press(_category, 120).Run("press " + _thumbnail + "\nframes 60").Press("DONE");
		Assert.IsType<AccessoriesManagerMode>(ModeManager.CurrentMode());
		return AccessoriesManagerMode.partInfoPart;
	}

	[Fact]
	public void RedDotMountsOnTheNearestRailPointDetachesCopiesAndTrashes()
	{
		// The using block disposes the Play even when an assertion fails.
		using (Play play = new Play().Run(Viewer))
		{
			play.Press("ACCESSORIES").Press("ADD", 5);
			// The starting total is captured so later totals are checked against it.
			float msrp = GunModel.currentGun.gunTotalMSRP;
			GunModelPart dot = Add(play, "RED DOT", "thumb_201");
			Assert.Contains(dot, Floating());

			Transform point = RailPoint("RAIL_PIC_TOP_002");
			// The target is 0.315 off the mount point along z, yet the dot ends up parented to
			// that point.
			play.Run(Drag(dot, point.position + new Vector3(0, 0, 0.315f)));
			Assert.Equal(point, dot.transform.parent);
			Assert.Contains(dot, GunModel.currentGun.parts);
			// Once mounted, the dot's 159 is added to the gun's total.
			Assert.Equal(msrp + 159, GunModel.currentGun.gunTotalMSRP);

			play.Press("COPY");
			// Single holds only if exactly one copy with id 201 floats, so the mounted dot is not
			// counted twice.
			Assert.Single(Floating(), p => p.partInfo.id == 201);

			// Dragging up by 51.181 takes the dot off the rail: it leaves the parts list, floats
			// beside its copy, and its price leaves the total.
			play.Run(Drag(dot, dot.transform.position + new Vector3(0, 51.181f, 0)));
			Assert.DoesNotContain(dot, GunModel.currentGun.parts);
			Assert.Equal(2, Floating().Count(p => p.partInfo.id == 201));
			Assert.Equal(msrp, GunModel.currentGun.gunTotalMSRP);

			play.Press("TRASH");
			// A destroyed Unity object compares equal to null through Unity's overloaded ==, which
			// Assert.Null would not use.
			Assert.True(dot == null);
		}
	}

	[Fact]
	public void ScopeWithItsMountBindsToTheScopeRangeOnTheRail()
	{
		using (Play play = new Play().Run(Viewer))
		{
			play.Press("ACCESSORIES").Press("ADD", 5);
			float msrp = GunModel.currentGun.gunTotalMSRP;
			GunModelPart scope = Add(play, "SCOPE", "thumb_221");
			// The mount is added as Add does, so partInfoPart now holds the mount, not the scope.
			play.Press("MOUNT", 120).Run("press thumb_231\nframes 60").Press("DONE");
			GunModelPart mount = AccessoriesManagerMode.partInfoPart;

			// a tap on the mount's top, where it touches the scope, joins it to the scope's group
			Vector2 top = ScreenOf(mount.transform.position + new Vector3(0, 1.378f, 0));
			play.Run(string.Format(System.Globalization.CultureInfo.InvariantCulture, "tap {0} {1}\nframes 10", top.x, top.y));
			Assert.Same(scope.scopeGroup, mount.scopeGroup);
			// Single throws unless the group holds exactly one mount binding.
			ScopeMountInformation binding = scope.scopeGroup.mounts.Single();
			Assert.Equal(new[] { "TUBE" }, binding.boundRangeNames);

			Transform point = RailPoint("RAIL_PIC_TOP_003");
			play.Run(Drag(mount, point.position));
			Assert.Equal(point, mount.transform.parent);
			// GetT is checked to lie between 0 and 1, inclusive.
			Assert.InRange(binding.GetT(), 0f, 1f);
			Assert.Contains(scope, GunModel.currentGun.parts);
			// After the mount is on the rail, both the scope's 449 and the mount's 89 are counted.
			Assert.Equal(msrp + 449 + 89, GunModel.currentGun.gunTotalMSRP);
			play.Press("DETACH");
			// One DETACH takes both prices out of the total.
			Assert.Equal(msrp, GunModel.currentGun.gunTotalMSRP);
		}
	}

	[Fact]
	public void ChargingHandleAnimatesAndAimDownSightMovesTheCamera()
	{
		using (Play play = new Play().Run(Viewer))
		{
			play.Press("ANIMATE", 30);
			// Find returns null if part 111 has no child named ChargingHandle.
			Transform handle = GunModel.currentGun.parts.Single(p => p.partInfo.id == 111).transform.Find("ChargingHandle");
			float closed = handle.localPosition.z;
			Vector2 at = ScreenOf(handle.GetComponent<Collider>().bounds.center);
			play.Run(string.Format(System.Globalization.CultureInfo.InvariantCulture, "tap {0} {1}\nframes 30", at.x, at.y));
			// The tap slides the handle back by 1.575 along local z, compared to three decimal
			// places.
			Assert.Equal(closed - 1.575f, handle.localPosition.z, 3);
			play.Press("BACK", 30);

			Vector3 viewer = Camera.main.transform.position;
			play.Press("AIM");
			// AIM puts the camera exactly at the ADS camera location, and BACK restores the exact
			// position it had before.
			Assert.Equal(CameraManager.cameraSettings["ADSCamLocation"].position, Camera.main.transform.position);
			play.Press("BACK");
			Assert.Equal(viewer, Camera.main.transform.position);
		}
	}

	[Fact]
	public void ModularPickerOfTheTemplateKeepsItsListOverPartInfo()
	{
		// The gun comes from the first AR15 template of the Acme maker, not from the hero gun.
		using (Play play = new Play().Run("frames 120\npress AR15\nframes 240\npress BUILD\nframes 5\npress TEMPLATE\nframes 60\npress thumb_acme\nframes 5"))
		{
			play.Press("SELECT").Run("press thumb_1201\nframes 60").Press("SELECT", 400);
			play.Press("ACCESSORIES").Press("ADD", 5).Press("MODULAR", 120).Run("press thumb_241\nframes 60");
			play.Press("MORE INFO", 100).Press("BACK", 100);
			// After MORE INFO and BACK, the modular picker must not show the message about an
			// unsupported handguard.
			Assert.False(play.Shows("Your current handguard does not support\nmodular parts. To use modular parts, please\nselect a modular handguard."));
			Assert.Contains(GUI.Drawn, c => c.Kind == "Button" && c.Text == "MORE INFO");
		}
	}

	[Fact]
	public void AKWithoutQDSuppressorsStaysInTheManager()
	{
		using (Play play = new Play().Run("frames 120"))
		{
			play.Press("AK", 240).Press("HERO GUN", 400).Press("ACCESSORIES").Press("ADD", 5);
			// Log runs the script and returns what was logged during it.
			Assert.DoesNotContain("Exception", play.Log("press QD SUPPRESSOR\nframes 60"));
			Assert.IsType<AccessoriesManagerMode>(ModeManager.CurrentMode());
			Assert.True(play.Shows("ADD"));
		}
	}

	[Fact]
	public void GoingHomeWithAnUnattachedPartAsksAndYesDeletesIt()
	{
		using (Play play = new Play().Run(Viewer))
		{
			play.Press("ACCESSORIES").Press("ADD", 5);
			GunModelPart dot = Add(play, "RED DOT", "thumb_201");
			// With the dot still floating, HOME asks before leaving.
			play.Press("HOME", 5);
			Assert.True(play.Shows("RETURN HOME AND\nDELETE UNATTACHED PARTS?"));
			play.Press("YES");
			// YES destroys the unattached dot, empties the float area and returns to the model
			// viewer.
			Assert.True(dot == null);
			Assert.Empty(Floating());
			Assert.IsType<ModelViewerMode>(ModeManager.CurrentMode());
		}
	}
}
