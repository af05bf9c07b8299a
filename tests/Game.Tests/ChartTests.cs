/*
 * Drives the flow chart through the sandbox: every test runs inside Sandbox.Run, starts TitleScene
 * with a named data set, and then acts only through Host clicks, keys, drags and waits or direct
 * SaveData writes. Results are read from the Host.Look dump, whose lines name an image or text
 * with its position, and from object lookups and the active scene.
 */
using System.Text.RegularExpressions;
using AdvChart;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The story's flow chart: opened from the title menu's Start once global flag 3001 is set, drawn
/// from the def_chart_* files.
/// </summary>
public class ChartTests
{
	/// <summary>
	/// Starts at the title, goes to the title menu, sets flag 3001 and the label the story last
	/// reached (the menu has just reset the slot), and presses Start.
	/// </summary>
	static void OpenFromTitle(string data, string label)
	{
		Sandbox.Start("TitleScene", Sandbox.Data(data));
		Host.Click(100, 100);
		Host.Wait(0.5f);
		SaveData.SetFlag(FlagType.Global, 3001, true);
		SaveData.Slot.LastSaveLabel = label;
		Host.Click(30, 40);
		Host.Wait(0.5f);
	}

	/// <summary>
	/// The key stays in Input.Held for half a second of frames, then leaves Held and is put in
	/// Input.Up for one more frame, so a key that acts while held is seen many times.
	/// </summary>
	static void Hold(KeyCode key)
	{
		Input.Held.Add(key);
		Input.Down.Add(key);
		Host.Wait(0.5f);
		Input.Held.Remove(key);
		Input.Up.Add(key);
		Host.Frame();
	}

	static float Zoom()
	{
		// Zoom is read as the x scale of the parent of node G0001, the object that holds that
		// node.
		return GameObject.Find("G0001").transform.parent.localScale.x;
	}

	[Fact]
	public void StartOpensTheChartWithItsNodesLinesLockAndMarker()
	{
		Sandbox.Run(() =>
		{
			OpenFromTitle("chart-open", "将棋部");
			Assert.Equal("ChartScene", SceneManager.GetActiveScene().name);
			string screen = Host.Look();
			// The first node sits in the middle; cells are 80 apart.
			Assert.Contains("image ui_chart/ch_elm01  (639.5, 359.5", screen);
			Assert.Contains("image ui_chart/ch_line24  (719.5, 359.5", screen);
			Assert.Contains("image ui_chart/ch_elm01_stop  (799.5, 359.5", screen);
			Assert.Contains("image ui_chart/ch_line13  (639.5, 439.5", screen);
			Assert.Contains("image ui_chart/ch_elm02  (639.5, 519.5", screen);
			foreach (string text in new[] { "序章", "第二章", "支线" })
				Assert.Contains("text \"" + text + "\"", screen);
			// The marker, an image ch_no0 with any digit, sits 70 above the locked node at (799.5,
			// 359.5): 359.5 - 70 = 289.5.
			Assert.Matches(new Regex(@"image ui_chart/ch_no0\d  \(799.5, 289.5"), screen);
			foreach (string node in new[] { "G0001", "G0002", "G0003" })
				Assert.NotNull(GameObject.Find(node).GetComponent<Button>().OnClicked);
			Assert.Empty(Host.Errors);
		});
	}

	[Fact]
	public void ArrowsFollowTheLinksDragScrollsZoomWorksAndTheMinimapFollows()
	{
		Sandbox.Run(() =>
		{
			OpenFromTitle("chart-move", "");
			KeyInput key = GameObject.Find("ChartScene").GetComponent<ChartScene>().key;
			// path[i] is the node selected after keys[i]: the first DownArrow only selects G0001,
			// then Down goes to G0003, Up back, Right to G0002 and Left back.
			string[] path = { "G0001", "G0003", "G0001", "G0002", "G0001" };
			KeyCode[] keys = { KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.UpArrow, KeyCode.RightArrow, KeyCode.LeftArrow };
			for (int i = 0; i < keys.Length; i++)
			{
				Host.Key(keys[i]);
				Assert.Equal(path[i], key.target.name);
			}

			Transform node = GameObject.Find("G0001").transform;
			Transform window = GameObject.Find("window").transform;
			Vector3 nodeAt = node.position, windowAt = window.position;
			// Dragging left and up by 100 moves the nodes left and up in world space, where y
			// grows upward, and the minimap window moves too.
			Host.Drag(600, 400, 500, 300);
			Assert.True(node.position.x < nodeAt.x && node.position.y > nodeAt.y);
			Assert.NotEqual(windowAt, window.position);

			float windowSize = window.localScale.x;
			// A drag that starts and ends at one point works as a click: (1220, 570) zooms in past
			// 1.2 and shrinks the minimap window, and (1220, 660) zooms out.
			Host.Drag(1220, 570, 1220, 570);
			Assert.True(Zoom() > 1.2f);
			Assert.True(window.localScale.x < windowSize);
			float zoom = Zoom();
			Host.Drag(1220, 660, 1220, 660);
			Assert.True(Zoom() < zoom);
			zoom = Zoom();
			Hold(KeyCode.A);
			Assert.True(Zoom() < zoom);
			zoom = Zoom();
			Hold(KeyCode.S);
			Assert.True(Zoom() > zoom);
			zoom = Zoom();
			Host.Wheel(1);
			Assert.True(Zoom() < zoom);
			Host.Wheel(-1);
			Host.Wheel(-1);
			Assert.True(Zoom() > zoom);
			Assert.Empty(Host.Errors);
		});
	}

	[Fact]
	public void AChartNodeOpensTheChildBackReturnsAndAStoryNodeStartsTheStory()
	{
		Sandbox.Run(() =>
		{
			OpenFromTitle("chart-jump", "");
			// (640, 520) is the cell below the middle, where this data puts the chart node that
			// opens the child chart.
			Host.Click(640, 520);
			Host.Wait(0.5f);
			string screen = Host.Look();
			Assert.Contains("image ui_chart/ch_title01", screen);
			Assert.Contains("text \"续篇\"", screen);

			Host.Click(1160, 55);
			Host.Wait(0.5f);
			screen = Host.Look();
			Assert.Contains("image ui_chart/ch_title00", screen);
			// The back button's cell, the chart node, comes to the middle.
			Assert.Contains("image ui_chart/ch_elm02  (639.5, 359.5", screen);

			Host.Click(10, 10);
			Host.Wait(0.5f);
			Assert.Equal("TitleSubScene", SceneManager.GetActiveScene().name);
			Assert.Equal(1, SceneManager.sceneCount);
			Assert.Empty(Host.Errors);

			Host.Click(30, 40);
			Host.Wait(0.5f);
			Host.Click(640, 360);
			Host.Wait(0.5f);
			Assert.Equal("MainScene", SceneManager.GetActiveScene().name);
			Assert.Equal("放学后", SaveData.Slot.LastSaveLabel);
		});
	}

	[Fact]
	public void TheLockLiftsWithItsFlagAndTheMarkerFollowsThePositionTableColumn()
	{
		Sandbox.Run(() =>
		{
			// Flag 3002 is set before the chart opens, so the node at (799.5, 359.5) is drawn
			// without its lock.
			SaveData.SetFlag(FlagType.Global, 3002, true);
			OpenFromTitle("chart-rules", "将棋部");
			string screen = Host.Look();
			Assert.Contains("image ui_chart/ch_elm01  (799.5, 359.5", screen);
			Assert.DoesNotContain("_stop", screen);

			// "将棋部" names a cell in the child chart's column too.
			Host.Click(640, 520);
			Host.Wait(0.5f);
			Assert.Matches(new Regex(@"image ui_chart/ch_no0\d  \(639.5, 289.5"), Host.Look());
			Assert.Empty(Host.Errors);
		});
	}

	[Fact]
	public void RequirementsJoinFlagsOfBothKindsWithNegation()
	{
		Sandbox.Run(() =>
		{
			// Split keeps the spaces, giving "c5 " and " !s6"; the checks show c reads a global
			// flag, s a local one and ! negates, and an empty string, split into one empty part,
			// checks as true.
			var requirement = new Requirement("c5 & !s6".Split('&'));
			Assert.False(requirement.check());
			SaveData.SetFlag(FlagType.Global, 5, true);
			Assert.True(requirement.check());
			SaveData.SetFlag(FlagType.Local, 6, true);
			Assert.False(requirement.check());
			Assert.True(new Requirement("".Split('&')).check());
		});
	}
}
