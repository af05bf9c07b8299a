/*
 * Plays the title menu and the opening story by clicks and keys, then checks scenes, screen text,
 * flags and save files. StartStory and ToChoiceAndJoin use the same screen points as the menu
 * tests. Two tests run twice over one kept data folder, so the second run sees what the first one
 * stored.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The title menu and the story of script/scenario.
/// </summary>
public class StoryTests
{
	/// <summary>
	/// Finds the running MainScene so its speed can be read or it can be called directly.
	/// </summary>
	static MainScene Main()
	{
		return GameObject.Find("MainScene").GetComponent<MainScene>();
	}

	static string Screen()
	{
		return Host.Look();
	}

	/// <summary>
	/// Starts the story from the title menu's Start button.
	/// </summary>
	static void StartStory(string data)
	{
		Sandbox.Start("TitleSubScene", data);
		Host.Click(30, 40);
		Host.Wait(1);
	}

	/// <summary>
	/// Clicks on through the messages up to the choice and takes its first answer.
	/// </summary>
	static void ToChoiceAndJoin()
	{
		// Three clicks bring up the choice; (189.5, 232.5) is its first answer, and the two
		// seconds cover the fade.
		for (int i = 0; i < 3; i++)
		{
			Host.Click(640, 300);
			Host.Wait(1);
		}
		Host.Click(189.5f, 232.5f);
		Host.Wait(2);
	}

	[Fact]
	public void TitleMenuButtonsOpenTheirScreensAndQuitAsks()
	{
		Sandbox.Run(() =>
		{
			Sandbox.Start("TitleSubScene", Sandbox.Data("title-menu"));
			// (30, 130) opens SaveLoadScene2 in Title mode; Escape comes back from it.
			Host.Click(30, 130);
			Host.Wait(0.5f);
			Assert.Equal("SaveLoadScene2", SceneManager.GetActiveScene().name);
			Assert.Equal(SaveLoadScene2.Mode.Title, SaveLoadScene2.SaveLoadMode);
			Host.Key(KeyCode.Escape);
			Host.Wait(0.5f);

			// The cursor starts on Start; two steps down is the glossary.
			Host.Key(KeyCode.DownArrow);
			Host.Key(KeyCode.DownArrow);
			Host.Key(KeyCode.DownArrow);
			// Return opens the item under the cursor, here WordScene.
			Host.Key(KeyCode.Return);
			Host.Wait(0.5f);
			Assert.Equal("WordScene", SceneManager.GetActiveScene().name);
			Host.Key(KeyCode.Escape);
			Host.Wait(0.5f);

			// After (30, 400), sh_ti_b05a_off is drawn and sh_ti_b05b_off is not.
			Host.Click(30, 400);
			Host.Wait(0.5f);
			Assert.Contains("image sh_ti_b05a_off", Screen());
			Assert.DoesNotContain("image sh_ti_b05b_off", Screen());

			// (1210, 10) asks before quitting: (348.5, 539.5) cancels and the game keeps running,
			// while (668.5, 539.5) confirms and Host.Quit becomes true.
			Host.Click(1210, 10);
			Host.Wait(0.5f);
			Assert.Contains("text \"要结束吗？\"", Screen());
			Host.Click(348.5f, 539.5f);
			Host.Wait(0.5f);
			Assert.DoesNotContain("要结束吗？", Screen());
			Assert.False(Host.Quit);
			Host.Click(1210, 10);
			Host.Wait(0.5f);
			Host.Click(668.5f, 539.5f);
			Assert.True(Host.Quit);
		});
	}

	[Fact]
	public void StoryShowsTextChoiceBranchTipMovieAndEnds()
	{
		Sandbox.Run(() =>
		{
			Sandbox.Start("TitleSubScene", Sandbox.Data("story"));
			Host.Click(30, 40);
			// At 0.2 s the first message is only partly drawn; one click completes it rather than
			// advancing.
			Host.Wait(0.2f);
			Assert.Contains("text \"放学", Screen());
			Assert.DoesNotContain("一个人。", Screen());
			Host.Click(640, 300);
			Assert.Contains("text \"放学后的教室里只剩下我一个人。\\n\"", Screen());
			Assert.Contains("text \"小明\"", Screen());
			Assert.Contains("image bg/bg001", Screen());

			Host.Wait(0.5f);
			Host.Click(640, 300);
			Host.Wait(1);
			Assert.Contains("image chara/ch02_body", Screen());
			Host.Click(640, 300);
			Host.Wait(1);
			Host.Click(640, 300);
			Host.Wait(1);
			Assert.Contains("text \"今天先回家\"", Screen());
			Host.Click(189.5f, 232.5f);
			// The dictionary's tip notice, once the choice has faded, shows for 3.3 s.
			Host.Wait(5);
			// Taking the first answer sets local flag 1, and a line the script holds is never
			// shown.
			Assert.True(SaveData.GetFlag(FlagType.Local, 1));
			Assert.Contains("太好了，部室就在三楼。", Screen());
			Assert.DoesNotContain("这一行不会被显示。", Screen());

			Host.Click(640, 300);
			Host.Wait(0.5f);
			Assert.Contains("text \"新的记录：将棋部\"", Screen());
			// (1135.5, 15.5) opens the notice's entry in WordScene with InitialId 1, and Escape
			// returns to the story.
			Host.Click(1135.5f, 15.5f);
			Host.Wait(1);
			Assert.Equal("WordScene", SceneManager.GetActiveScene().name);
			Assert.Equal(1, GameObject.Find("WordScene").GetComponent<WordScene>().InitialId);
			Host.Key(KeyCode.Escape);
			Host.Wait(1);

			// The last message leads to EndingScene, which sets global flag 3001 while no Steam
			// achievement is recorded; 20 s later its closing text is shown, and a click returns
			// to the title menu.
			Host.Click(640, 300);
			Host.Wait(1);
			Assert.Equal("EndingScene", SceneManager.GetActiveScene().name);
			Assert.True(SaveData.GetFlag(FlagType.Global, 3001));
			Assert.Empty(Steamworks.SteamUserStats.Achieved);
			Host.Wait(20);
			Assert.Contains("第一天就这样结束了。", Screen());
			Host.Click(640, 300);
			Host.Wait(1);
			Assert.Equal("TitleSubScene", SceneManager.GetActiveScene().name);
			Assert.Empty(Host.Errors);
		});
	}

	[Fact]
	public void TheStorysHeroineAndDictionaryTipsOpenTheirEntriesAndBackReturns()
	{
		Sandbox.Run(() =>
		{
			StartStory(Sandbox.Data("tips"));
			Host.Click(640, 300);
			Host.Wait(1);
			Assert.Contains("text \"新的人物：少女甲\"", Screen());
			// The heroine's notice opens her profile from the same point as the dictionary tip.
			Host.Click(1135.5f, 15.5f);
			Host.Wait(1);
			Assert.Contains("少女甲的初次介绍。", Screen());
			// The first Back closes the profile, the second the screen.
			Host.Key(KeyCode.Escape);
			Host.Key(KeyCode.Escape);
			Host.Wait(1);
			Assert.Contains("text \"你还在啊？要不要来将棋部看看？\\n\"", Screen());

			Host.Click(640, 300);
			Host.Wait(1);
			Host.Click(640, 300);
			Host.Wait(1);
			Host.Click(189.5f, 232.5f);
			Host.Wait(2);
			Host.Click(1135.5f, 15.5f);
			Host.Wait(1);
			Assert.Equal(WordScene.WordData.Dictionary, GameObject.Find("WordScene").GetComponent<WordScene>().Data);
			Assert.Contains("一种两人对弈的棋类游戏。", Screen());
			Host.Key(KeyCode.Escape);
			Host.Wait(1);
			Assert.Contains("太好了，部室就在三楼。", Screen());
			Assert.Empty(Host.Errors);
		});
	}

	[Fact]
	public void AutoGoesOnByItselfAndHiddenUiComesBackOnClick()
	{
		Sandbox.Run(() =>
		{
			StartStory(Sandbox.Data("auto"));
			// One S press switches to Auto, which reaches the choice within eight seconds without
			// clicks.
			Host.Key(KeyCode.S);
			Assert.Equal(MainScene.Speed.Auto, Main().speed);
			Host.Wait(8);
			Assert.Contains("text \"今天先回家\"", Screen());

			// A downward flick hides the UI, and Escape brings it back.
			Main().key.OnFlick(KeyInput.Direction.Down, 1);
			Host.Wait(0.5f);
			Assert.DoesNotContain("要去将棋部吗？", Screen());
			Host.Key(KeyCode.Escape);
			Host.Wait(0.5f);
			Assert.Contains("要去将棋部吗？", Screen());
		});
	}

	[Fact]
	public void SkipRunsOnlyOverTextReadInAnEarlierPlay()
	{
		Sandbox.Run(() =>
		{
			StartStory(Sandbox.Data("skip"));
			// In a first play two S presses still leave Auto on; going back to the title ends the
			// run with the text read so far.
			Host.Key(KeyCode.S);
			Host.Key(KeyCode.S);
			Assert.Equal(MainScene.Speed.Auto, Main().speed);
			ToChoiceAndJoin();
			Main().ToTitle();
			Host.Wait(1);
		});
		Sandbox.Run(() =>
		{
			// The second run keeps the folder, so the same two presses give Skip, which reaches
			// the choice within half a second.
			StartStory(Sandbox.Data("skip", false));
			Host.Key(KeyCode.S);
			Host.Key(KeyCode.S);
			Assert.Equal(MainScene.Speed.Skip, Main().speed);
			Host.Wait(0.5f);
			Assert.Contains("text \"今天先回家\"", Screen());
			Host.Wait(1);
			Host.Click(189.5f, 232.5f);
			Host.Wait(1.5f);
			// The choice turned skip off; it goes on over read text to the first unread one.
			Host.Key(KeyCode.S);
			Host.Key(KeyCode.S);
			Host.Wait(1);
			Assert.Equal(MainScene.Speed.Normal, Main().speed);
			Assert.Contains("将棋部……", Screen());
		});
	}

	[Fact]
	public void AutosaveAfterALabelLoadsBackFromTheTitle()
	{
		Sandbox.Run(() =>
		{
			string data = Sandbox.Data("autosave");
			StartStory(data);
			ToChoiceAndJoin();
			// The click after the choice passes a label, and the autosave writes slot 23,
			// save23.json.
			Host.Click(640, 300);
			Host.Wait(0.5f);
			Assert.True(File.Exists(Path.Combine(data, "save", "save23.json")));

			Game.ChangeScene("TitleSubScene");
			Host.Wait(0.5f);
			SaveData.SetFlag(FlagType.Local, 1, false);
			Host.Click(30, 130);
			Host.Wait(0.5f);
			// (10, 105) is the auto save slot, above slot 0 at y 285; confirming restores the
			// background, character, text and local flag 1.
			Host.Click(10, 105);
			Host.Wait(0.5f);
			Host.Click(668.5f, 539.5f);
			Host.Wait(1);
			string screen = Screen();
			Assert.Contains("image bg/bg001", screen);
			Assert.Contains("image chara/ch02_body", screen);
			Assert.Contains("将棋部……好像有点意思。", screen);
			Assert.True(SaveData.GetFlag(FlagType.Local, 1));
		});
	}
}
