/*
 * Boots the game from its first scenes and checks the splash, the copy check, the title art, the
 * licence pages and the common save data. Two of the tests use two sandbox runs that share only
 * their data folder.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The start of the game: boot, splash, copy check, title screen, licence screen and the common
/// save data.
/// </summary>
public class StartTests
{
	[Fact]
	public void BootShowsBothLogosThenTheCopyCheckQuits()
	{
		Sandbox.Run(() =>
		{
			// Without Steam, the splash shows logo_large and then the Unity logo, and after about
			// eight seconds the game quits while still on SplashScene.
			Sandbox.Start("DownloadScene", Sandbox.Data("boot"));
			Assert.Equal("SplashScene", SceneManager.GetActiveScene().name);
			Host.Wait(1);
			Assert.Contains("image logo_large", Host.Look());
			Host.Wait(3);
			string second = Host.Look();
			Assert.DoesNotContain("image logo_large", second);
			Assert.Contains("image madewithunity-logo-rgb", second);
			Host.Wait(4);
			Assert.True(Host.Quit);
			Assert.Equal("SplashScene", SceneManager.GetActiveScene().name);
		});
		Sandbox.Run(() =>
		{
			// An empty common.json, as an interrupted write leaves it, starts like a first run.
			string data = Sandbox.Data("boot-empty");
			Directory.CreateDirectory(Path.Combine(data, "save"));
			File.WriteAllBytes(Path.Combine(data, "save", "common.json"), new byte[0]);
			// The zero-length file must not stop the splash from showing its first logo.
			Sandbox.Start("DownloadScene", data);
			Host.Wait(1);
			Assert.Contains("image logo_large", Host.Look());
		});
	}

	[Fact]
	public void WithSteamTheOpeningMovieLeadsToTheTitle()
	{
		Sandbox.Run(() =>
		{
			// Setting Initialized before the start takes the Steam path: eight seconds later the
			// game is on TitleScene, has not quit, and the VideoPlayer is gone.
			SteamManager.Initialized = true;
			Sandbox.Start("DownloadScene", Sandbox.Data("steam"));
			Host.Wait(8);
			Assert.False(Host.Quit);
			Assert.Equal("TitleScene", SceneManager.GetActiveScene().name);
			Assert.Null(GameObject.Find("VideoPlayer"));
		});
	}

	[Fact]
	public void TitleShowsItsArtAndAClickLeadsToTheTitleMenu()
	{
		Sandbox.Run(() =>
		{
			Sandbox.Start("TitleScene", Sandbox.Data("title"));
			string screen = Host.Look();
			foreach (string image in new[] { "key_visual", "title_logo", "tb00_off", "t_license" })
				Assert.Contains("image " + image, screen);
			Host.Click(100, 100);
			Host.Wait(0.5f);
			Assert.Equal("TitleSubScene", SceneManager.GetActiveScene().name);
			Assert.Empty(Host.Errors);
		});
	}

	[Fact]
	public void LicensePagesStepAndStopAtEachEndThenReturn()
	{
		Sandbox.Run(() =>
		{
			Sandbox.Start("TitleScene", Sandbox.Data("license"));
			// Opening LicenseScene additively covers the title art. Left on the first page stays
			// put, and twelve Right presses stop on the last page, license06.
			Game.ChangeScene("LicenseScene", Game.SceneMode.Additive);
			Host.Wait(0.5f);
			Assert.Contains("image license/help01", Host.Look());
			Assert.DoesNotContain("image key_visual", Host.Look());

			Host.Key(KeyCode.LeftArrow);
			Assert.Contains("image license/help01", Host.Look());
			Host.Click(1170, 650);
			Assert.Contains("image license/help02", Host.Look());
			for (int i = 0; i < 12; i++)
				Host.Key(KeyCode.RightArrow);
			Assert.Contains("image license/license06", Host.Look());

			bool activated = false;
			// Escape must run the task added here, and closing the licence leaves the title as the
			// only scene.
			SceneBase.AddSceneChangeTask(() => activated = true);
			Host.Key(KeyCode.Escape);
			Host.Wait(0.5f);
			Assert.True(activated);
			Assert.Equal(1, SceneManager.sceneCount);
			Assert.Contains("image key_visual", Host.Look());
		});
	}

	[Fact]
	public void CommonDataWrittenByOneRunIsReadByTheNext()
	{
		Sandbox.Run(() =>
		{
			string data = Sandbox.Data("common");
			// Host.Start is called without Sandbox.Start's wait, so the settings change before the
			// half-second wait in which common.json is written.
			Host.Start(typeof(Game).Assembly, data, "SplashScene");
			SaveData.Common.MessageSpeed = 4;
			SaveData.SetFlag(FlagType.Global, 7, true);
			Host.Wait(0.5f);
			Assert.True(File.Exists(Path.Combine(data, "save", "common.json")));
		});
		Sandbox.Run(() =>
		{
			// The second run reopens the same folder, so its new static state can only come from
			// that file.
			Sandbox.Start("TitleScene", Sandbox.Data("common", false));
			Assert.Equal(4, SaveData.Common.MessageSpeed);
			Assert.True(SaveData.GetFlag(FlagType.Global, 7));
		});
	}
}
