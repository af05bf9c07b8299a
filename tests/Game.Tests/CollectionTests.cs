/*
 * Checks the collection screens from the player's side: each test runs in Sandbox.Run, starts
 * TitleScene with its own data set, sets global flags to unlock entries, and opens a screen
 * through title menu clicks, the screen's own opening method or Game.ChangeScene. Assertions read
 * Host.Look, SaveData and the scene count, which after closing a screen is expected back at one.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The screens of what the player has collected: the glossary with its order and filter overlays,
/// the heroine profiles, the gallery, the media player and the key list.
/// </summary>
public class CollectionTests
{
	/// <summary>
	/// Counts images by exact name: the space after the name keeps a longer name with the same
	/// start from counting, and the name is used as a regex pattern.
	/// </summary>
	static int Count(string screen, string image)
	{
		return Regex.Matches(screen, "image " + image + " ").Count;
	}

	[Fact]
	public void NotesFromTheTitleListUnlockedEntriesAndMarkThemRead()
	{
		Sandbox.Run(() =>
		{
			Sandbox.Start("TitleScene", Sandbox.Data("notes"));
			// Flags 101 and 102 unlock two notes and 103 stays unset, so 终局笔记 is missing and both
			// listed notes carry a new mark.
			SaveData.SetFlag(FlagType.Global, 101, true);
			SaveData.SetFlag(FlagType.Global, 102, true);
			Host.Click(100, 100);
			Host.Wait(0.5f);
			Host.Click(30, 220);
			Host.Wait(0.5f);
			string screen = Host.Look();
			Assert.Contains("入门笔记", screen);
			Assert.Contains("棋盘笔记", screen);
			Assert.DoesNotContain("终局笔记", screen);
			Assert.Equal(2, Count(screen, "new"));

			// The newest id is on top; choosing it shows its text and clears its mark.
			Host.Click(50, 210);
			screen = Host.Look();
			Assert.Contains("关于棋盘的笔记。", screen);
			Assert.Equal(1, Count(screen, "new"));
			// Reading the note shows in global flag 112; marking all read further down sets 111 as
			// well.
			Assert.True(SaveData.GetFlag(FlagType.Global, 112));

			// Each click at (70, 110) steps the view button: its image reads b30c_off after the
			// first click and b30a_off after the second.
			Host.Click(70, 110);
			Assert.Contains("image b30c_off", Host.Look());
			Host.Click(70, 110);
			Assert.Contains("image b30a_off", Host.Look());

			Host.Click(980, 110);
			Host.Wait(0.5f);
			Assert.Contains("要全部设置为已读吗？", Host.Look());
			Host.Click(668.5f, 539.5f);
			Assert.Equal(0, Count(Host.Look(), "new"));
			Assert.True(SaveData.GetFlag(FlagType.Global, 111));

			Host.Click(20, 10);
			Host.Wait(0.5f);
			Assert.Equal("TitleSubScene", SceneManager.GetActiveScene().name);
			Assert.Equal(1, SceneManager.sceneCount);
			Assert.Empty(Host.Errors);
		});
		// A fresh run over the same data, with false passed to Sandbox.Data, checks that flag 111
		// set in the first run is still set.
		Sandbox.Run(() =>
		{
			Sandbox.Start("TitleScene", Sandbox.Data("notes", false));
			Assert.True(SaveData.GetFlag(FlagType.Global, 111));
		});
	}

	[Fact]
	public void DictionaryOrderIsSetInItsOverlayAndBackDiscardsIt()
	{
		Sandbox.Run(() =>
		{
			Sandbox.Start("TitleScene", Sandbox.Data("dictionary"));
			foreach (int flag in new[] { 121, 122, 123 })
				SaveData.SetFlag(FlagType.Global, flag, true);
			WordScene.OpenWordScene(WordScene.WordData.Dictionary);
			Host.Wait(0.5f);
			Assert.Contains("text \"No.003\"  (74, 230", Host.Look());

			// Sort key s1, descending: 将棋 (s1 3) comes first. OK applies and saves it.
			Host.Key(KeyCode.C);
			Host.Wait(0.5f);
			Host.Click(390, 200);
			Assert.Contains("image as_b02_on  (390, 200", Host.Look());
			Host.Click(260, 10);
			Host.Wait(0.5f);
			Assert.Contains("text \"No.001\"  (74, 230", Host.Look());
			Assert.Equal(1, SaveData.Common.order);

			// Back discards.
			Host.Click(750, 110);
			Host.Wait(0.5f);
			// A different order is picked at (90, 200) and dropped by Escape, so both the list and
			// the saved order stay as OK left them.
			Host.Click(90, 200);
			Host.Key(KeyCode.Escape);
			Host.Wait(0.5f);
			Assert.Contains("text \"No.001\"  (74, 230", Host.Look());
			Assert.Equal(1, SaveData.Common.order);
			Assert.Empty(Host.Errors);
		});
	}

	[Fact]
	public void TheNotesOrderScreenTakesTheInputAloneAndItsFilterNarrowsTheList()
	{
		Sandbox.Run(() =>
		{
			Sandbox.Start("TitleScene", Sandbox.Data("notes-filter"));
			foreach (int flag in new[] { 101, 102, 103 })
				SaveData.SetFlag(FlagType.Global, flag, true);
			Host.Click(100, 100);
			Host.Wait(0.5f);
			Host.Click(30, 220);
			Host.Wait(0.5f);

			// A glossary row under the order screen doesn't open; its OK key applies once.
			Host.Click(750, 110);
			Host.Wait(0.5f);
			Host.Click(50, 210);
			Assert.DoesNotContain("的笔记。", Host.Look());
			Host.Key(KeyCode.C);
			Host.Wait(0.5f);
			Assert.Equal("WordScene", SceneManager.GetActiveScene().name);
			Assert.Equal(2, SceneManager.sceneCount);

			// Opened again over the rebuilt list, the rows under it still don't open.
			Host.Click(750, 110);
			Host.Wait(0.5f);
			Host.Click(50, 210);
			Assert.DoesNotContain("的笔记。", Host.Look());

			// The filter slot lists the terms in use; 人物 leaves two notes.
			Host.Click(100, 340);
			Host.Wait(0.5f);
			Assert.Equal("WordFilterScene", SceneManager.GetActiveScene().name);
			// (348, 100) picks the term 人物 and (260, 10) confirms it; the filter mode saved is 2,
			// shown by the b30b_off button.
			Host.Click(348, 100);
			Host.Wait(0.5f);
			Host.Click(260, 10);
			Host.Wait(0.5f);
			string screen = Host.Look();
			Assert.Contains("入门笔记", screen);
			Assert.Contains("终局笔记", screen);
			Assert.DoesNotContain("棋盘笔记", screen);
			Assert.Contains("image b30b_off", screen);
			Assert.Equal(2, SaveData.Common.filterMode);
			Assert.Empty(Host.Errors);
		});
	}

	[Fact]
	public void TheStorysTipOpensItsNoteEvenInTheUnreadView()
	{
		Sandbox.Run(() =>
		{
			Sandbox.Start("TitleScene", Sandbox.Data("tip"));
			// #Tips(message,0,1,101) has set flag 101; note 1 was read before and the unread view
			// is on.
			SaveData.SetFlag(FlagType.Global, 101, true);
			SaveData.SetFlag(FlagType.Global, 102, true);
			SaveData.SetFlag(FlagType.Global, 111, true);
			SaveData.Common.filterMode = 1;
			// Note 1 is opened by id although it is read and the unread view is on: its text
			// shows, ch_c_on is drawn, and the list still holds 棋盘笔记.
			WordScene.OpenWordScene(WordScene.WordData.Note, 1);
			Host.Wait(0.5f);
			string screen = Host.Look();
			Assert.Contains("故事开头留下的第一条笔记。", screen);
			Assert.Contains("image ch_c_on", screen);
			Assert.Contains("棋盘笔记", screen);
			Assert.Empty(Host.Errors);
		});
	}

	[Fact]
	public void AnArrowKeyOnAnEmptyUnreadViewDoesNothing()
	{
		Sandbox.Run(() =>
		{
			Sandbox.Start("TitleScene", Sandbox.Data("empty"));
			SaveData.SetFlag(FlagType.Global, 101, true);
			SaveData.SetFlag(FlagType.Global, 111, true);
			// The only unlocked note, 101, is already read through flag 111; after A the
			// background ui/bg03 is still drawn, and DownArrow on that view must raise no error.
			WordScene.OpenWordScene(WordScene.WordData.Note);
			Host.Wait(0.5f);
			Host.Key(KeyCode.A);
			Assert.Contains("image ui/bg03", Host.Look());
			Host.Key(KeyCode.DownArrow);
			Assert.Empty(Host.Errors);
		});
	}

	[Fact]
	public void HeroineProfilesOpenByClickTurnTheirPagesAndCloseThenTheScreen()
	{
		Sandbox.Run(() =>
		{
			Sandbox.Start("TitleScene", Sandbox.Data("heroine"));
			foreach (int flag in new[] { 201, 202, 204 })
				SaveData.SetFlag(FlagType.Global, flag, true);
			Game.ChangeScene("HeroineScene", Game.SceneMode.Additive);
			Host.Wait(0.5f);
			string screen = Host.Look();
			// Flags 201, 202 and 204 unlock the profiles; the thumbnails sit 240 apart, from x 40
			// to 280, and the first is drawn as chara_th01b.
			Assert.Contains("image chara_th01b  (40, 125", screen);
			Assert.Contains("image chara_th02  (280, 125", screen);

			// Clicking the first thumbnail opens its later introduction with the page marker at
			// 650; A turns back to the first one, marker 40 to the left at 610.
			Host.Click(40, 125);
			screen = Host.Look();
			Assert.Contains("少女甲的第二次介绍。", screen);
			Assert.Contains("image page_on  (650, 670", screen);
			Host.Key(KeyCode.A);
			screen = Host.Look();
			Assert.Contains("少女甲的初次介绍。", screen);
			Assert.Contains("image page_on  (610, 670", screen);

			// The first Escape closes only the profile, leaving the thumbnails; the second leaves
			// the screen for TitleScene.
			Host.Key(KeyCode.Escape);
			screen = Host.Look();
			Assert.DoesNotContain("少女甲", screen);
			Assert.Contains("image chara_th02", screen);
			Host.Key(KeyCode.Escape);
			Host.Wait(0.5f);
			Assert.Equal("TitleScene", SceneManager.GetActiveScene().name);
			Assert.Equal(1, SceneManager.sceneCount);
			Assert.Empty(Host.Errors);
		});
	}

	[Fact]
	public void AProfileOpenedByIdShowsThatRecordWhenAnEarlierOneIsLocked()
	{
		Sandbox.Run(() =>
		{
			Sandbox.Start("TitleScene", Sandbox.Data("heroine-id"));
			foreach (int flag in new[] { 202, 203 })
				SaveData.SetFlag(FlagType.Global, flag, true);
			// Record 2 opens by its id with flags 202 and 203 set and 201 unset, and the picture
			// chara_st01b is shown.
			HeroineScene.OpenHeroinScene("2");
			Host.Wait(0.5f);
			string screen = Host.Look();
			Assert.Contains("少女甲的第二次介绍。", screen);
			Assert.Contains("image chara_st01b", screen);
			Assert.Empty(Host.Errors);
		});
	}

	[Fact]
	public void GalleryShowsUnlockedThumbnailsTurnsPagesAndStepsThroughAPicture()
	{
		Sandbox.Run(() =>
		{
			Sandbox.Start("TitleScene", Sandbox.Data("gallery"));
			foreach (int flag in new[] { 301, 302, 303, 314 })
				SaveData.SetFlag(FlagType.Global, flag, true);
			Host.Click(100, 100);
			Host.Wait(0.5f);
			Host.Click(30, 400);
			Host.Wait(0.5f);
			Host.Click(406, 429);
			Host.Wait(0.5f);
			string screen = Host.Look();
			// Page one draws twelve c10 frames; thumbnails sit 294 apart, from 198.5 to 492.5,
			// gal_th03 is not drawn, and two q4_n2 images appear.
			Assert.Equal(12, Count(screen, "c10"));
			Assert.Contains("image gal_th01  (198.5, 209.5", screen);
			Assert.Contains("image gal_th02  (492.5, 209.5", screen);
			Assert.DoesNotContain("gal_th03", screen);
			Assert.Equal(2, Count(screen, "q4_n2"));

			// S turns to the second page, which holds one frame with gal_th13 in the first slot,
			// so thumbnail 13 is the first past the twelve of page one.
			Host.Key(KeyCode.S);
			screen = Host.Look();
			Assert.Equal(1, Count(screen, "c10"));
			Assert.Contains("image gal_th13  (198.5, 209.5", screen);
			Host.Key(KeyCode.A);

			Host.Click(198.5f, 209.5f);
			Host.Wait(0.5f);
			Assert.Contains("image gal_cg01  (639.5, 359.5", Host.Look());
			// A click on the picture steps to its next image, gal_cg01b, replacing gal_cg01;
			// Return then closes the viewer.
			Host.Click(639.5f, 359.5f);
			Host.Wait(0.5f);
			screen = Host.Look();
			Assert.Contains("image gal_cg01b", screen);
			Assert.DoesNotContain("image gal_cg01 ", screen);
			Host.Key(KeyCode.Return);
			Host.Wait(0.5f);
			Assert.DoesNotContain("gal_cg", Host.Look());

			Host.Key(KeyCode.Escape);
			Host.Wait(0.5f);
			Assert.Equal("TitleSubScene", SceneManager.GetActiveScene().name);
			Assert.Empty(Host.Errors);
		});
	}

	[Fact]
	public void AGalleryPictureStartsAtItsFirstUnlockedImage()
	{
		Sandbox.Run(() =>
		{
			Sandbox.Start("TitleScene", Sandbox.Data("gallery-locked"));
			SaveData.SetFlag(FlagType.Global, 302, true);
			Game.ChangeScene("GalleryScene", Game.SceneMode.Additive);
			Host.Wait(0.5f);
			string screen = Host.Look();
			Assert.Contains("image gal_th01b  (198.5, 209.5", screen);
			Assert.Contains("image q4_n1", screen);
			Host.Click(198.5f, 209.5f);
			Host.Wait(0.5f);
			// With only flag 302 set, the picture opens at gal_cg01b, and the next click closes
			// the viewer.
			Assert.Contains("image gal_cg01b", Host.Look());
			Host.Click(639.5f, 359.5f);
			Host.Wait(0.5f);
			Assert.DoesNotContain("gal_cg", Host.Look());
			Assert.Empty(Host.Errors);
		});
	}

	[Fact]
	public void MediaPlayerPlaysAndStopsTheMusicPlaysTheMovieAndCancelReturnsOnce()
	{
		Sandbox.Run(() =>
		{
			Sandbox.Start("TitleScene", Sandbox.Data("media"));
			SaveData.SetFlag(FlagType.Global, 1, true);
			Host.Click(100, 100);
			Host.Wait(0.5f);
			Host.Click(30, 400);
			Host.Wait(0.5f);
			Host.Click(406, 500);
			Host.Wait(0.5f);
			Assert.Equal("MediaPlayerScene", SceneManager.GetActiveScene().name);

			// (60, 140) chooses the track and (855, 495) plays it on BGMSource; C stops it.
			Host.Click(60, 140);
			string screen = Host.Look();
			Assert.Contains("标题画面的乐曲。", screen);
			Assert.Contains("image c07_cl01_on", screen);
			AudioSource bgm = GameObject.Find("SoundController/BGMSource").GetComponent<AudioSource>();
			Host.Click(855, 495);
			Host.Wait(0.5f);
			Assert.Equal("bgm_01", bgm.clip.name);
			Assert.True(bgm.isPlaying);
			Host.Key(KeyCode.C);
			Assert.False(bgm.isPlaying);

			Host.Click(60, 220);
			Assert.Contains("游戏开头的动画。", Host.Look());
			GameObject scene = Game.FindRootObject("MediaPlayerScene");
			// Playing the movie hides the scene root at once; the VideoPlayer in
			// stubs/Unity/Video.cs ends a movie on the next frame, so half a second later the
			// player object is gone and the scene is shown again.
			Host.Click(855, 495);
			Assert.False(scene.activeSelf);
			Host.Wait(0.5f);
			Assert.Null(GameObject.Find("VideoPlayer"));
			Assert.True(scene.activeSelf);

			Host.Key(KeyCode.Escape);
			Host.Wait(0.5f);
			Assert.Equal("TitleSubScene", SceneManager.GetActiveScene().name);
			Assert.Equal(1, SceneManager.sceneCount);
			Assert.Empty(Host.Errors);
		});
	}

	[Fact]
	public void KeyListShowsTwentyKeysAndOpensOnlyTheUnlockedOnes()
	{
		Sandbox.Run(() =>
		{
			Sandbox.Start("TitleScene", Sandbox.Data("keylist"));
			SaveData.SetFlag(FlagType.Global, 2, true);
			SaveData.SetFlag(FlagType.Global, 5, true);
			Host.Click(100, 100);
			Host.Wait(0.5f);
			Host.Click(30, 400);
			Host.Wait(0.5f);
			Host.Click(406, 642);
			Host.Wait(0.5f);
			// Button20 exists and Button21 does not, so the list stops at twenty keys; flags 2 and
			// 5 unlock 钥匙二 and 钥匙五.
			Assert.NotNull(GameObject.Find("Button20"));
			Assert.Null(GameObject.Find("Button21"));
			string screen = Host.Look();
			Assert.Contains("钥匙二", screen);
			Assert.Contains("钥匙五", screen);
			Assert.DoesNotContain("钥匙三", screen);

			// (160, 320) gives no description while (160, 220), key 2, shows its text with its
			// button drawn as c04_on.
			Host.Click(160, 320);
			Assert.DoesNotContain("说明", Host.Look());
			Host.Click(160, 220);
			screen = Host.Look();
			Assert.Contains("这是钥匙二的说明。", screen);
			Assert.Contains("image c04_on  (160, 220", screen);

			Host.Key(KeyCode.Escape);
			Host.Wait(0.5f);
			Assert.Equal("TitleSubScene", SceneManager.GetActiveScene().name);
			Assert.Equal(1, SceneManager.sceneCount);
			Assert.Empty(Host.Errors);
		});
	}
}
