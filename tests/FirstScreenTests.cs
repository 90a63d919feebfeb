/*
 * Each test starts the game through Play, runs frames, presses buttons by their labels and checks
 * which text is shown or logged. The first test follows the news panel through its link and back
 * to the platform choice. The second checks that a new in-app message appears only once, even
 * after a restart. The third clears the cache and checks that loading the hero gun again writes
 * new bundle files.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Issue 11 on the first screen: heads-up news, the in-app message, clear cache (upgrades: UpgradeTests).</summary>
public class FirstScreenTests
{
	[Fact]
	public void HeadsUpShowsOpensItsLinkAndCloses()
	{
		using (Play play = new Play().Run("frames 120"))
		{
			play.Press("NEWS", 10);
			Assert.True(play.Shows("New parts this week!\nTry the Northwind Micro Dot."));
			Assert.Contains("OpenURL: http://localhost/news", play.Log("press READ MORE\nframes 5"));
			play.Press("CLOSE", 5);
			Assert.False(play.Shows("READ MORE"));
			Assert.True(play.Shows("CHOOSE A PLATFORM"));
		}
	}

	[Fact]
	public void NewInAppMessageShowsOnceAndNotAfterARestart()
	{
		using (Play play = new Play())
		{
			PlayerPrefs.SetInt("InAppMessageId", 7);	// the user saw message 7; the server now has message 0
			play.Run("frames 120");
			Assert.True(play.Shows("Welcome to the stand-in server."));
			play.Press("OK", 5);
			Assert.False(play.Shows("Welcome to the stand-in server."));
			// Reusing the first run's data path makes this a restart; the AR15 button proves the
			// first screen drew even though the message stayed hidden.
			using (Play restart = new Play(_dataPath: play.dataPath).Run("frames 120"))
			{
				Assert.False(restart.Shows("Welcome to the stand-in server."));
				Assert.Contains(GUI.Drawn, c => c.Kind == "Button" && c.Text == "AR15");
			}
		}
	}

	[Fact]
	public void ClearCacheMakesTheNextHeroGunFetchItsBundlesAgain()
	{
		using (Play play = new Play().Run("frames 120"))
		{
			// Loading AR15 first gives the clear-cache step something to remove before the gun is
			// fetched again.
			play.Press("AR15", 240).Press("BACK", 60).Press("CLEAR CACHE", 5).Press("YES", 5);
			Assert.True(play.Shows("Cache Cleared"));
			play.Press("OK", 5);
			string cache = Path.Combine(play.dataPath, "Cache");
			// Files already in the cache are left out, so only files written by the second load
			// are counted.
			string[] before = Directory.GetFiles(cache);
			play.Press("AR15", 240);
			Assert.True(GunModel.heroGun.IsLoaded());
			string[] fetched = Directory.GetFiles(cache).Except(before).ToArray();
			Assert.NotEmpty(fetched);
			// revision.xml's revisions + the cleared-cache modifier 1: the parts' 1, and the full gun's and its explode groups' 2
			Assert.Equal(new[] { "_2", "_3" }, fetched.Select(f => f.Substring(f.LastIndexOf('_'))).Distinct().OrderBy(s => s));
		}
	}
}
