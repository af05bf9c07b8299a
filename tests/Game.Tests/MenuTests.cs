/*
 * Drives the in-game menu of the story by clicks, keys and waits, then checks the active scene,
 * the lines of Host.Look and the save data. Each test runs in Sandbox.Run with its own data folder
 * and begins with StartStory. After that, Next advances messages and Menu opens the menu and
 * presses one button on its row. The helpers share nothing but screen coordinates, so every test
 * relies on the layout those numbers encode and on waits long enough for each scene change.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// What the story opens: the in-game menu, the backlog, save and load, options, chapter skip and
/// the way back to the title.
/// </summary>
public class MenuTests
{
	static MainScene Main()
	{
		return GameObject.Find("MainScene").GetComponent<MainScene>();
	}

	/// <summary>
	/// Scene names are compared right after waits, so each wait before a check must cover the scene
	/// transition.
	/// </summary>
	static string Active()
	{
		return SceneManager.GetActiveScene().name;
	}

	static void StartStory(string data)
	{
		// (30, 40) on the title menu is Start, the same point StoryTests uses; the one-second wait
		// lets MainScene load and show its first message.
		Sandbox.Start("TitleSubScene", data);
		Host.Click(30, 40);
		Host.Wait(1);
	}

	static void Next(int messages)
	{
		// One click at the screen centre per message, each followed by a one-second wait so the
		// text is finished before the next click; zero or fewer messages clicks nothing.
		for (int i = 0; i < messages; i++)
		{
			Host.Click(640, 300);
			Host.Wait(1);
		}
	}

	/// <summary>
	/// Opens the menu and presses its n-th button (0 save, 1 load, 2 backlog, 3 options, 4 chapter
	/// skip, 5 title, 6 hide, 7 chart, 8 summary, 9 close).
	/// </summary>
	static void Menu(int button)
	{
		// The first click opens the menu; its buttons sit 124 pixels apart on the row at y 600.5,
		// so button 0 (save) is at x 20.5 and button 7 (chart) at 20.5 + 124 × 7 = 888.5.
		Host.Click(312.5f, 689.5f);
		Host.Wait(0.5f);
		Host.Click(20.5f + 124 * button, 600.5f);
		Host.Wait(0.5f);
	}

	/// <summary>
	/// Clicks on through the messages up to the choice, takes its first answer and waits out the
	/// tip notice of 将棋部.
	/// </summary>
	static void ToShogiClub()
	{
		// Three messages bring up the choice, and (189.5, 232.5) is its first answer, as in
		// StoryTests; the five seconds cover the fade and the tip notice.
		Next(3);
		Host.Click(189.5f, 232.5f);
		Host.Wait(5);
	}

	static void Yes()
	{
		// The dialog needs a moment to appear before its confirm button at (668.5, 539.5) is
		// pressed; the quit dialog in StoryTests has its cancel button on the same row at x 348.5.
		Host.Wait(0.3f);
		Host.Click(668.5f, 539.5f);
		Host.Wait(0.5f);
	}

	[Fact]
	public void BacklogListsTheMessagesAndClosesBackToTheStory()
	{
		Sandbox.Run(() =>
		{
			StartStory(Sandbox.Data("backlog"));
			Next(2);
			// Key A opens the backlog after two messages, so it holds the first three texts.
			Host.Key(KeyCode.A);
			Host.Wait(0.5f);
			Assert.Equal("BacklogScene", Active());
			string[] lines = Host.Look().Split('\n');
			int first = System.Array.FindIndex(lines, l => l.StartsWith("text \"小明\\n放学后"));
			int second = System.Array.FindIndex(lines, l => l.StartsWith("text \"小雪\\n你还在啊"));
			int third = System.Array.FindIndex(lines, l => l.StartsWith("text \"要去将棋部吗？\""));
			// FindIndex gives -1 when a line is missing, so first >= 0 together with strictly
			// rising indices proves that all three lines are present and in order.
			Assert.True(first >= 0 && second > first && third > second);
			// This image is part of the story screen, where it comes back after Escape, and it is
			// not drawn while the backlog covers that screen.
			Assert.DoesNotContain("image xb12_off", Host.Look());

			// The scroll position is taken at the newest entry; two Up presses must lower its y.
			float newest = GameObject.Find("BacklogScene/Scroll").transform.position.y;
			Host.Key(KeyCode.UpArrow);
			Host.Key(KeyCode.UpArrow);
			Assert.True(GameObject.Find("BacklogScene/Scroll").transform.position.y < newest);

			// Escape returns to MainScene with the current message still shown, its text ending in
			// a newline.
			Host.Key(KeyCode.Escape);
			Host.Wait(0.5f);
			Assert.Equal("MainScene", Active());
			Assert.Contains("image xb12_off", Host.Look());
			Assert.Contains("text \"要去将棋部吗？\\n\"", Host.Look());
			Assert.Empty(Host.Errors);
		});
	}

	[Fact]
	public void SavingAsksWritesTheSlotAndAsksAgainToOverwrite()
	{
		Sandbox.Run(() =>
		{
			string data = Sandbox.Data("save");
			StartStory(data);
			// Menu(0) opens SaveLoadScene2 in Save mode, showing four page images and the auto
			// save entry.
			Menu(0);
			Assert.Equal("SaveLoadScene2", Active());
			Assert.Equal(SaveLoadScene2.Mode.Save, SaveLoadScene2.SaveLoadMode);
			string list = Host.Look();
			Assert.Equal(4, list.Split('\n').Count(l => l.StartsWith("image page_o")));
			Assert.Contains("text \"AUTO SAVE\"", list);

			// (10, 285) is the first slot, save0.json: the first save asks for confirmation, and
			// once the file exists the same click asks to overwrite instead.
			Host.Click(10, 285);
			Host.Wait(0.3f);
			Assert.Contains("要保存在此栏位吗？", Host.Look());
			Yes();
			Assert.True(File.Exists(Path.Combine(data, "save", "save0.json")));
			string saved = Host.Look();
			Assert.Contains("text \"已保存\"", saved);
			Assert.Contains("text \"放学后\"", saved);
			Assert.Contains("text \"放学后的教室里只剩\"", saved);
			// The slot shows the same date string that SaveData keeps in its slot metadata.
			Assert.Contains(SaveData.Common.SlotMeta[0].DateStringMeta, saved);

			// A page redraw frees the thumbnail it replaces.
			Sprite thumb = GameObject.Find("SLOT").GetComponentsInChildren<SpriteRenderer>().Single(r => r.sprite.name == "").sprite;
			// Changing page and coming back redraws the slot; Unity's == reports a destroyed
			// Sprite as null, which is how the assertion sees that the old thumbnail was freed.
			Host.Click(740, 660);
			Host.Click(500, 660);
			Assert.True(thumb == null);

			Host.Click(10, 285);
			Host.Wait(0.3f);
			Assert.Contains("要覆盖存档吗？", Host.Look());
		});
	}

	[Fact]
	public void LoadingASlotResumesTheStoryWhereItWasSaved()
	{
		Sandbox.Run(() =>
		{
			StartStory(Sandbox.Data("load"));
			// Joins the club at the choice, saves into the first slot and closes the save screen
			// with Escape.
			Next(3);
			Host.Click(189.5f, 232.5f);
			Host.Wait(2);
			Menu(0);
			Host.Click(10, 285);
			Yes();
			Host.Key(KeyCode.Escape);
			Host.Wait(0.5f);

			// Going back to the title and clearing local flag 1 means the load has to restore that
			// flag from the slot.
			Game.ChangeScene("TitleSubScene");
			Host.Wait(0.5f);
			SaveData.SetFlag(FlagType.Local, 1, false);
			// (30, 130) is the title menu's Load button; (10, 465) is a slot that was never
			// written, so clicking it must open no Dialog.
			Host.Click(30, 130);
			Host.Wait(0.5f);
			Host.Click(10, 465);
			Host.Wait(0.5f);
			Assert.Empty(GameObject.FindObjectsOfType<Dialog>());
			Host.Click(10, 285);
			Yes();
			// The story comes back with the saved background, character, text and flag, with
			// bgm_01 playing.
			Assert.Equal("MainScene", Active());
			string screen = Host.Look();
			Assert.Contains("image bg/bg001", screen);
			Assert.Contains("image chara/ch02_body", screen);
			Assert.Contains("太好了，部室就在三楼。", screen);
			Assert.True(SaveData.GetFlag(FlagType.Local, 1));
			Assert.Equal("bgm_01", SoundController.GetBGMSource().clip.name);
			Assert.True(SoundController.IsPlaying());

			// Menu(1) opens the same screen in Load mode, and (1050, 10) switches it to Save mode
			// in place, so the story and the save screen stay loaded as two scenes.
			Menu(1);
			Assert.Equal(SaveLoadScene2.Mode.Load, SaveLoadScene2.SaveLoadMode);
			Host.Click(1050, 10);
			Host.Wait(0.5f);
			Assert.Equal(SaveLoadScene2.Mode.Save, SaveLoadScene2.SaveLoadMode);
			Assert.Equal(2, SceneManager.sceneCount);
		});
	}

	[Fact]
	public void OptionsTakeEffectAreSavedAndInitializeClearsTheSaves()
	{
		Sandbox.Run(() =>
		{
			string data = Sandbox.Data("options");
			Sandbox.Start("TitleSubScene", data);
			// (30, 490) on the title menu opens OptionScene.
			Host.Click(30, 490);
			Host.Wait(0.5f);
			Assert.Equal("OptionScene", Active());
			// The text speed slider's rightmost step draws text at once.
			Host.Click(895, 200);
			Host.Wait(0.2f);
			// The rightmost text-speed step stores 0.
			Assert.Equal(0, SaveData.Common.MessageSpeed);
			// After Key Z the same click stores BgmVolume 4, which the BGM source plays at volume
			// 1.
			Host.Key(KeyCode.Z);
			Host.Wait(0.2f);
			Host.Click(895, 200);
			Host.Wait(0.2f);
			Assert.Equal(4, SaveData.Common.BgmVolume);
			Assert.Equal(1f, SoundController.GetBGMSource().volume);
			// Leaving with Escape writes common.json, and the file must hold both new values.
			Host.Key(KeyCode.Escape);
			Host.Wait(0.5f);
			string common = File.ReadAllText(Path.Combine(data, "save", "common.json"));
			Assert.Contains("\"MessageSpeed\":0", common);
			Assert.Contains("\"BgmVolume\":4", common);

			// With speed 0 the whole first message is shown within a tenth of a second.
			Host.Click(30, 40);
			Host.Wait(0.1f);
			Assert.Contains("text \"放学后的教室里只剩下我一个人。\\n\"", Host.Look());

			Menu(3);
			Assert.Equal("OptionScene", Active());
			// Nine Down presses from the first row reach the initialize entry. Return asks first,
			// and confirming goes back to the title with every save file deleted and MessageSpeed
			// reset to 2.
			Host.Key(KeyCode.DownArrow);
			for (int i = 0; i < 8; i++)
				Host.Key(KeyCode.DownArrow);
			Host.Key(KeyCode.Return);
			Host.Wait(0.3f);
			Assert.Contains("即将开始初始化", Host.Look());
			Host.Wait(0.3f);
			Host.Click(668.5f, 539.5f);
			Host.Wait(1);
			Assert.Equal("TitleSubScene", Active());
			Assert.Empty(Directory.GetFiles(Path.Combine(data, "save")));
			Assert.Equal(2, SaveData.Common.MessageSpeed);
		});
	}

	[Fact]
	public void ChapterSkipStopsAtTheChoiceAndTitleAsksFirst()
	{
		Sandbox.Run(() =>
		{
			StartStory(Sandbox.Data("chapter-skip"));
			// Chapter skip runs on to the choice by itself and opens no CustomDialog on the way.
			Menu(4);
			Host.Wait(2);
			Assert.Contains("text \"今天先回家\"", Host.Look());
			Assert.Null(GameObject.Find("CustomDialog"));

			// After one more second the first answer is taken; Menu(5) then asks before returning
			// to the title, and Yes confirms.
			Host.Wait(1);
			Host.Click(189.5f, 232.5f);
			Host.Wait(2);
			Menu(5);
			Assert.Contains("要返回标题画面吗？", Host.Look());
			Yes();
			Assert.Equal("TitleSubScene", Active());
		});
	}

	[Fact]
	public void HideTakesTheUiAwayUntilAClickOrEscapeAndTheStoryGoesOn()
	{
		Sandbox.Run(() =>
		{
			StartStory(Sandbox.Data("hide"));
			Next(1);
			// Menu(6) hides the message, the name and the menu image; a click brings them back on
			// the same message instead of advancing.
			Menu(6);
			string screen = Host.Look();
			Assert.DoesNotContain("你还在啊", screen);
			Assert.DoesNotContain("小雪", screen);
			Assert.DoesNotContain("image xb12_off", screen);
			Host.Click(640, 300);
			Host.Wait(0.5f);
			screen = Host.Look();
			Assert.Contains("text \"你还在啊？要不要来将棋部看看？\\n\"", screen);
			Assert.Contains("image xb12_off", screen);

			// Escape also ends hiding, and only the click after it advances to the choice.
			Menu(6);
			Host.Key(KeyCode.Escape);
			Host.Wait(0.5f);
			Assert.Contains("text \"你还在啊？要不要来将棋部看看？\\n\"", Host.Look());
			Next(1);
			Assert.Contains("text \"要去将棋部吗？\\n\"", Host.Look());
		});
	}

	[Fact]
	public void TheChartOpensAtTheStorysLabelAndBackReturnsToTheSameMessage()
	{
		Sandbox.Run(() =>
		{
			StartStory(Sandbox.Data("menu-chart"));
			Next(1);
			// Menu(7) opens ChartScene with the current label's node and the marker above it, both
			// checked by their positions in Host.Look.
			Menu(7);
			Assert.Equal("ChartScene", Active());
			// 放学后 is the first node; the marker sits over it, in the middle.
			string screen = Host.Look();
			Assert.Contains("image ui_chart/ch_elm01  (639.5, 359.5", screen);
			Assert.Matches(@"image ui_chart/ch_no0\d  \(639.5, 289.5", screen);
			// (10, 10) is Back; it returns to the message that was shown before the chart opened.
			Host.Click(10, 10);
			Host.Wait(0.5f);
			Assert.Equal("MainScene", Active());
			Assert.Contains("text \"你还在啊？要不要来将棋部看看？\\n\"", Host.Look());

			// Menu(9) closes the menu. After the club choice, the chart draws the same node with
			// its stop image.
			Menu(9);
			ToShogiClub();
			Menu(7);
			screen = Host.Look();
			Assert.Contains("image ui_chart/ch_elm01_stop  (639.5, 359.5", screen);
			Assert.Matches(@"image ui_chart/ch_no0\d  \(639.5, 289.5", screen);
			Host.Click(10, 10);
			Host.Wait(0.5f);

			// 傍晚 is not in the position table.
			Menu(9);
			Next(1);
			Menu(7);
			Assert.Contains("image ui/bg02", Host.Look());
			Host.Click(10, 10);
			Host.Wait(0.5f);
			Assert.Contains("text \"将棋部……好像有点意思。\\n\"", Host.Look());
			Assert.Empty(Host.Errors);
		});
	}

	[Fact]
	public void AChartNodeOpenedFromTheMenuStartsTheStoryAtItsLabel()
	{
		Sandbox.Run(() =>
		{
			StartStory(Sandbox.Data("menu-chart-node"));
			Next(1);
			Menu(7);
			// Clicking the centre node (640, 360) restarts the story at its label: the chart is
			// unloaded, leaving one scene, and the first message is shown again.
			Host.Click(640, 360);
			Host.Wait(1);
			Assert.Equal("MainScene", Active());
			Assert.Equal(1, SceneManager.sceneCount);
			Assert.Contains("text \"放学后的教室里只剩下我一个人。\\n\"", Host.Look());
		});
	}

	[Fact]
	public void TheSummaryOpensAtTheStorysSectionAndReadStartsAnother()
	{
		Sandbox.Run(() =>
		{
			StartStory(Sandbox.Data("menu-summary"));
			ToShogiClub();
			// Menu(8) opens SummaryScene with the current section's images and text; Escape
			// returns to the story line.
			Menu(8);
			Assert.Equal("SummaryScene", Active());
			string screen = Host.Look();
			Assert.Contains("image ch_e  (167, 101", screen);
			Assert.Contains("image ch_d  (53, 277", screen);
			Assert.Contains("text \"去不去将棋部，由我决定。\"", screen);
			Host.Key(KeyCode.Escape);
			Host.Wait(0.5f);
			Assert.Contains("太好了，部室就在三楼。", Host.Look());

			Menu(8);
			// (86, 200) picks a section and (1000, 600) reads it, which restarts the story at its
			// first message with the summary unloaded.
			Host.Click(86, 200);
			Host.Click(1000, 600);
			Host.Wait(1);
			Assert.Equal(1, SceneManager.sceneCount);
			Assert.Contains("text \"放学后的教室里只剩下我一个人。\\n\"", Host.Look());
			Assert.Empty(Host.Errors);
		});
	}

	[Fact]
	public void TheSummaryWithNoSectionUnlockedIgnoresArrowsAndBackReturns()
	{
		Sandbox.Run(() =>
		{
			StartStory(Sandbox.Data("menu-summary-empty"));
			// Clearing global flag 700 before opening the summary leaves it with no section, so
			// Down has nothing to move to and Escape must still return without errors.
			SaveData.SetFlag(FlagType.Global, 700, false);
			Menu(8);
			Host.Key(KeyCode.DownArrow);
			Host.Key(KeyCode.Escape);
			Host.Wait(0.5f);
			Assert.Equal("MainScene", Active());
			Assert.Empty(Host.Errors);
		});
	}
}
