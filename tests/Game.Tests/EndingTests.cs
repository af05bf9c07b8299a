/*
 * Plays the screens reached once the story is over: each test starts TitleScene with its own data
 * set, gets to a screen through title menu clicks, Game.ChangeScene or MainScene.StartMain, and
 * checks Host.Look, TextMesh objects, SaveData flags and which scenes are loaded.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The screens after the story: the staff roll, the ending list, the story summary and the extra
/// stories.
/// </summary>
public class EndingTests
{
	[Fact]
	public void StaffRollScrollsOverTheStoryThenTheStoryGoesOn()
	{
		Sandbox.Run(() =>
		{
			Sandbox.Start("TitleScene", Sandbox.Data("staff"));
			MainScene.StartMain("scenario", "傍晚");
			Host.Wait(1);
			// The last page before #Movie and #Staff; the movie ends at once.
			Host.Click(600, 600);
			Host.Wait(0.5f);
			Assert.Equal("EndingScene", SceneManager.GetActiveScene().name);
			Assert.False(Game.FindRootObject("MainScene").activeSelf);
			// Keyed by text, so ToDictionary throws if two roll lines share a text; each value is
			// that line's colour.
			var lines = Object.FindObjectsOfType<TextMesh>().ToDictionary(t => t.text, t => t.color);
			// The comment line is left out.
			Assert.Equal(3, lines.Count);
			Assert.Equal(Color.red, lines["制作人员"]);
			Assert.Equal(Color.white, lines["剧本　小林"]);
			Assert.Equal(Color.white, lines["程序　小林"]);

			Transform red = Object.FindObjectsOfType<TextMesh>().First(t => t.text == "制作人员").transform;
			// The roll rises about 200 per second: one second moves it 190 to 210. After a click
			// half a second moves 390 to 410, four times as fast, and after Return half a second
			// moves 90 to 110, the first speed again.
			float y = red.position.y;
			Host.Wait(1);
			Assert.InRange(red.position.y - y, 190, 210);
			Host.Click(600, 600);
			y = red.position.y;
			Host.Wait(0.5f);
			Assert.InRange(red.position.y - y, 390, 410);
			Host.Key(KeyCode.Return);
			y = red.position.y;
			Host.Wait(0.5f);
			Assert.InRange(red.position.y - y, 90, 110);

			// Two seconds on, the closing notice has replaced the names; 4.5 seconds later only
			// one scene is loaded and the story shows its next line.
			Host.Wait(2);
			string end = Host.Look();
			Assert.Contains("text \"本游戏的全部内容受著作权法保护\"", end);
			Assert.DoesNotContain("小林", end);
			Host.Wait(4.5f);
			Assert.Equal(1, SceneManager.sceneCount);
			Assert.Contains("text \"第一天就这样结束了。\\n\"", Host.Look());
			Assert.Empty(Host.Errors);
		});
	}

	[Fact]
	public void EndingListReplaysAnUnlockedEndingAndComesBack()
	{
		Sandbox.Run(() =>
		{
			Sandbox.Start("TitleScene", Sandbox.Data("endlist"));
			SaveData.SetFlag(FlagType.Global, 600, true);
			Host.Click(100, 100);
			Host.Wait(0.5f);
			Host.Click(30, 400);
			Host.Wait(1);
			Host.Click(406, 571);
			Host.Wait(0.5f);
			string list = Host.Look();
			// Flag 600 unlocks the ending at (139.5, 189.5); four el_ss00 placeholders and
			// twenty-one el_ic00 icons are drawn besides it.
			Assert.Contains("image ui_endlist/el_ss01_off  (139.5, 189.5", list);
			Assert.Equal(4, Regex.Matches(list, "image ui_endlist/el_ss00_off").Count);
			Assert.Equal(21, Regex.Matches(list, "image ui_endlist/el_ic00_off").Count);

			// A locked ending is a placeholder without a button.
			Host.Click(389.5f, 189.5f);
			Host.Wait(0.5f);
			Assert.Equal("EndlistScene", SceneManager.GetActiveScene().name);

			// The unlocked ending replays in the story, and a click on its last line brings back
			// the ending list.
			Host.Click(139.5f, 189.5f);
			Host.Wait(1);
			Assert.Contains("text \"太好了，部室就在三楼。\\n\"", Host.Look());
			Host.Click(600, 600);
			Host.Wait(1);
			Assert.Equal("EndlistScene", SceneManager.GetActiveScene().name);
			Host.Key(KeyCode.Escape);
			Host.Wait(0.5f);
			Assert.Equal("TitleSubScene", SceneManager.GetActiveScene().name);
			Assert.Equal(1, SceneManager.sceneCount);
			Assert.Empty(Host.Errors);
		});
	}

	[Fact]
	public void SummaryShowsTheUnlockedChaptersAndReadsASection()
	{
		Sandbox.Run(() =>
		{
			Sandbox.Start("TitleScene", Sandbox.Data("summary"));
			SaveData.SetFlag(FlagType.Global, 702, true);
			Host.Click(100, 100);
			Host.Wait(0.5f);
			Game.ChangeScene("SummaryScene", Game.SceneMode.Additive);
			Host.Wait(0.5f);
			// The sections before an unlocked one are unlocked with it.
			Assert.True(SaveData.GetFlag(FlagType.Global, 701));
			string first = Host.Look();
			// The first chapter tab at (145, 110) is on and the second at (225, 110) off; the
			// first chapter lists two section boxes.
			Assert.Contains("image ctb_n_on  (145, 110", first);
			Assert.Contains("image ctb_n_off  (225, 110", first);
			Assert.Equal(2, Regex.Matches(first, "image chart_box_off").Count);

			Host.Click(86, 280);
			string section = Host.Look();
			Assert.Contains("text \"将棋部\"", section);
			Assert.Contains("text \"去不去将棋部，由我决定。\"", section);
			Assert.Contains("image b02e_off  (1000, 600", section);

			// The second chapter holds one box; its section 傍晚 is picked at (86, 200), and the
			// button at (1000, 600) starts the story there.
			Host.Click(225, 110);
			string second = Host.Look();
			Assert.Single(Regex.Matches(second, "image chart_box_off"));
			Assert.DoesNotContain("text \"将棋部\"", second);
			Host.Click(86, 200);
			Assert.Contains("text \"傍晚\"", Host.Look());
			Host.Click(1000, 600);
			Host.Wait(1);
			Assert.Equal("MainScene", SceneManager.GetActiveScene().name);
			Assert.Contains("text \"将棋部……好像有点意思。\\n\"", Host.Look());
			Assert.Empty(Host.Errors);
		});
	}

	[Fact]
	public void SummaryHidesLockedSectionsAndChaptersAndBackReturns()
	{
		Sandbox.Run(() =>
		{
			Sandbox.Start("TitleScene", Sandbox.Data("summary-locked"));
			// With only flag 700 set, one chapter tab and one section box are shown, and 701 stays
			// unset because no later section is unlocked.
			SaveData.SetFlag(FlagType.Global, 700, true);
			Host.Click(100, 100);
			Host.Wait(0.5f);
			Game.ChangeScene("SummaryScene", Game.SceneMode.Additive);
			Host.Wait(0.5f);
			string screen = Host.Look();
			Assert.Single(Regex.Matches(screen, "image ctb_n_"));
			Assert.Single(Regex.Matches(screen, "image chart_box_off"));
			Assert.False(SaveData.GetFlag(FlagType.Global, 701));

			Host.Key(KeyCode.Escape);
			Host.Wait(0.5f);
			Assert.Equal("TitleSubScene", SceneManager.GetActiveScene().name);
			Assert.Equal(1, SceneManager.sceneCount);
			Assert.Empty(Host.Errors);
		});
	}

	[Fact]
	public void ExtraStoryShowsItsSynopsisAndReadsToItsEnd()
	{
		Sandbox.Run(() =>
		{
			Sandbox.Start("TitleScene", Sandbox.Data("extra"));
			Host.Click(100, 100);
			Host.Wait(0.5f);
			Host.Click(30, 400);
			Host.Wait(0.5f);
			Host.Click(406, 713);
			Host.Wait(0.5f);
			string titles = Host.Look();
			// Five c04_off titles are listed and no synopsis until one is chosen; (160, 320)
			// chooses an entry and shows its spoiler level, (780, 550) starts its story, and
			// reading to its end returns to the title menu scene.
			Assert.Equal(5, Regex.Matches(titles, "image c04_off").Count);
			Assert.Contains("黑山羊之夜", titles);
			Assert.DoesNotContain("剧透等级", titles);

			Host.Click(160, 320);
			string chosen = Host.Look();
			Assert.Contains("image c04_on  (160, 320", chosen);
			Assert.Contains("text \"剧透等级：★★★\\n　能窥见", chosen);
			Host.Click(780, 550);
			Host.Wait(1);
			Assert.Contains("text \"黑幕的人也有自己的烦恼。\\n\"", Host.Look());
			Host.Click(600, 600);
			Host.Wait(1);
			Assert.Equal("TitleSubScene", SceneManager.GetActiveScene().name);
			Assert.Empty(Host.Errors);
		});
	}
}
