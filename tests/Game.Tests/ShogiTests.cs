/*
 * Checks the shogi board of the story, started either through MainScene.StartMain with a lesson
 * title or through the title's lists. Piece positions are matched with At, which builds the start
 * of an image line of Host.Look. The coordinates follow the square formula above: file 5, rank 2
 * is at (429 + 47 × 4, 24 + 47) = (617, 71). Some tests call Shogi's methods directly and others
 * step the story with Next, so the turn keys and the record they name must stay in step with these
 * expected squares.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The shogi board in the story (record script/kifu/study01, story script/shogi01) and the three
/// lists that start its lessons. Squares: file f, rank r has its top-left at (429 + 47 (9 - f),
/// 24 + 47 (r - 1)); the player's hand is at x 892, the opponent's at x 322.
/// </summary>
public class ShogiTests
{
	/// <summary>
	/// The string ends at the comma after y, so the match holds whatever fields follow; the zoom
	/// checks append " 1x1)" to pin the scale.
	/// </summary>
	static string At(string image, string x, string y)
	{
		return "image " + image + "  (" + x + ", " + y + ",";
	}

	static void Next()
	{
		// The 1.5 s wait, longer than in the other tests, lets the turn a message plays be drawn
		// before the next check.
		Host.Click(640, 300);
		Host.Wait(1.5f);
	}

	[Fact]
	public void BoardShowsTheRecordReplaysTurnsReportsTheChoiceAndBlinksAndZooms()
	{
		Sandbox.Run(() =>
		{
			Sandbox.Start("TitleScene", Sandbox.Data("shogi-board"));
			// The record opens with the gote king on file 5 rank 1 (617, 24), a gote pawn on rank
			// 4 (24 + 47 × 3 = 165), the sente rook on rank 8 (353) and a gold in the player's
			// hand at x 892.
			MainScene.StartMain("shogi01", "第一局：中路突破");
			Host.Wait(1);
			string screen = Host.Look();
			Assert.Contains(At("shogi/koma_g_ou", "617", "24"), screen);
			Assert.Contains(At("shogi/koma_g_fu", "617", "165"), screen);
			Assert.Contains(At("shogi/koma_s_hi", "617", "353"), screen);
			Assert.Contains(At("shogi/koma_s_kin", "892", "213"), screen);

			MainScene main = GameObject.Find("MainScene").GetComponent<MainScene>();
			Shogi board = GameObject.Find("Shogi").GetComponent<Shogi>();
			// Key 3_2 replays the line up to that turn: the gold moves from the hand to 5-2 (617,
			// 71), a gote pawn stands on rank 5 (212) and a pawn lies in the opponent's hand at x
			// 322.
			board.ShogiTurn("3_2");
			Host.Wait(1);
			screen = Host.Look();
			Assert.Contains(At("shogi/koma_s_kin", "617", "71"), screen);
			Assert.DoesNotContain(At("shogi/koma_s_kin", "892", "213"), screen);
			Assert.Contains(At("shogi/koma_g_fu", "617", "212"), screen);
			Assert.Contains(At("shogi/koma_g_fu", "322", "29"), screen);
			Assert.Contains("image te_3", screen);

			// With the extra argument 0, a 0.1 s wait is enough for the king to stand on 5-2 and
			// for a gold to appear in gote's hand.
			board.ShogiTurn("4_2", 0);
			Host.Wait(0.1f);
			screen = Host.Look();
			Assert.Contains(At("shogi/koma_g_ou", "617", "71"), screen);
			Assert.Contains(At("shogi/koma_g_kin", "322", "217"), screen);
			Assert.DoesNotContain(At("shogi/koma_g_ou", "617", "24"), screen);

			int chosen = -1;
			// ShogiSelect reads MainScene's key input. Two Right presses move the select frame to
			// 5-2 while the hand square keeps its base frame, and Return passes 1 to the callback
			// and removes the select images.
			board.ShogiSelect("3", main.key, n => chosen = n);
			Host.Key(KeyCode.RightArrow);
			Host.Key(KeyCode.RightArrow);
			screen = Host.Look();
			Assert.Contains(At("shogi/waku_base", "892", "213"), screen);
			Assert.Contains(At("shogi/waku_select", "617", "71"), screen);
			Host.Key(KeyCode.Return);
			Host.Wait(0.1f);
			Assert.Equal(1, chosen);
			Assert.DoesNotContain("shogi/shogisel_off", Host.Look());

			// File 1, rank 9 gives x 429 + 47 × 8 = 805 and y 24 + 47 × 8 = 400.
			board.ShogiBlink(1, 9);
			Host.Wait(0.5f);
			Assert.Contains(At("shogi/waku_base", "805", "400"), Host.Look());
			// After ShogiZoom(2, 5, 5), the gote pawn is drawn at (593.5, 188.5) at 1x1, while the
			// sente king and all frames are no longer drawn.
			board.ShogiZoom(2, 5, 5);
			Host.Wait(0.1f);
			screen = Host.Look();
			Assert.Contains(At("shogi/koma_g_fu", "593.5", "188.5") + " 1x1)", screen);
			Assert.DoesNotContain("shogi/koma_s_ou", screen);
			Assert.DoesNotContain("shogi/waku_base", screen);
			Assert.Empty(Host.Errors);
		});
	}

	[Fact]
	public void BranchKeysReplayTheRootLineThenTheirOwnBranchOnly()
	{
		Sandbox.Run(() =>
		{
			Sandbox.Start("TitleScene", Sandbox.Data("shogi-branch"));
			MainScene.StartMain("shogi01", "第一局：中路突破");
			Host.Wait(1);
			Shogi board = GameObject.Find("Shogi").GetComponent<Shogi>();
			// A branch key yields the root turns followed by its own: 4_2 gives 1, 2, 3_2, 4_2
			// without 3_1, while a bare 3 and 5_1 both give empty lists.
			Assert.Equal(new[] { "1", "2", "3_2", "4_2" }, board.FindTurnList("4_2").Select(l => l.Turn));
			Assert.Equal(new[] { "1", "2", "3_1" }, board.FindTurnList("3_1").Select(l => l.Turn));
			Assert.Empty(board.FindTurnList("3"));
			Assert.Empty(board.FindTurnList("5_1"));
		});
	}

	[Fact]
	public void TheTitlesShogiButtonOpensTheListWhoseReadStartsTheLesson()
	{
		Sandbox.Run(() =>
		{
			Sandbox.Start("TitleScene", Sandbox.Data("shogi-list"));
			// Global flag 1 is set before (100, 100) leaves the title art and (30, 310) opens
			// ShogiIndexScene.
			SaveData.SetFlag(FlagType.Global, 1, true);
			Host.Click(100, 100);
			Host.Wait(0.5f);
			Host.Click(30, 310);
			Host.Wait(0.5f);
			Assert.Equal("ShogiIndexScene", SceneManager.GetActiveScene().name);
			string screen = Host.Look();
			Assert.Contains("image l12", screen);
			Assert.Contains("text \"第一局：中路突破\"  (90, 210,", screen);
			Assert.Contains("text \"第二局：打金\"  (90, 290,", screen);
			Assert.DoesNotContain("c03b_off", screen);

			// Clicking the entry at y 290 marks it with ch_b_on, shows its players and text, and
			// brings up the read button at (960, 580); (20, 10) returns to the title menu, which
			// is then the only scene.
			Host.Click(60, 290);
			screen = Host.Look();
			Assert.Contains(At("ch_b_on", "60", "290"), screen);
			Assert.Contains("text \"先手：小明\\n后手：小雪\\n持驹金的用法\"", screen);
			Assert.Contains(At("c03b_off", "960", "580"), screen);
			Host.Click(20, 10);
			Host.Wait(0.5f);
			Assert.Equal(1, SceneManager.sceneCount);
			Assert.Equal("TitleSubScene", SceneManager.GetActiveScene().name);

			Host.Click(30, 310);
			Host.Wait(0.5f);
			// Choosing the first entry and reading it starts its lesson in MainScene at the
			// starting position.
			Host.Click(60, 210);
			Host.Click(960, 580);
			Host.Wait(1);
			Assert.Equal("MainScene", SceneManager.GetActiveScene().name);
			screen = Host.Look();
			Assert.Contains("text \"这是今天的局面。你的持驹是一枚金。\\n\"", screen);
			Assert.Contains(At("shogi/koma_g_ou", "617", "24"), screen);
			Assert.Empty(Host.Errors);
		});
	}

	[Fact]
	public void TheLessonPlaysTurnsAndBranchesOnTheConfirmedMove()
	{
		Sandbox.Run(() =>
		{
			Sandbox.Start("TitleScene", Sandbox.Data("shogi-story"));
			MainScene.StartMain("shogi01", "第一局：中路突破", false, false);
			Host.Wait(1);
			// Turn 1 puts the sente pawn on 5-5 (24 + 47 × 4 = 212) with te_1; turn 2 leaves a
			// gote pawn there and one in gote's hand with te_2; the third message frames 5-5.
			Next();
			string screen = Host.Look();
			Assert.Contains(At("shogi/koma_s_fu", "617", "212"), screen);
			Assert.Contains("image te_1", screen);
			Next();
			screen = Host.Look();
			Assert.Contains(At("shogi/koma_g_fu", "617", "212"), screen);
			Assert.Contains(At("shogi/koma_g_fu", "322", "29"), screen);
			Assert.Contains("image te_2", screen);
			Next();
			Assert.Contains(At("shogi/waku_base", "617", "212"), Host.Look());

			// At the move choice, the first click on (630, 540) only selects, framing 5-2 while
			// the gold stays in hand. The second click confirms, plays turn 3 with its reply text
			// and clears every frame.
			Next();
			screen = Host.Look();
			Assert.Contains("text \"▲同飞\"", screen);
			Assert.Contains("text \"▲5二金打\"", screen);
			Host.Click(630, 540);
			Host.Wait(0.5f);
			screen = Host.Look();
			Assert.Contains(At("shogi/waku_select", "617", "71"), screen);
			Assert.Contains(At("shogi/koma_s_kin", "892", "213"), screen);
			Host.Click(630, 540);
			Host.Wait(1.5f);
			screen = Host.Look();
			Assert.Contains("text \"打金？没有保护啊。\\n\"", screen);
			Assert.Contains(At("shogi/koma_s_kin", "617", "71"), screen);
			Assert.Contains("image te_3", screen);
			Assert.DoesNotContain("shogi/waku", screen);

			// The next turns give gote a gold, then zoom on the gote king at (593.5, 94.5) at 1x1.
			Next();
			Assert.Contains(At("shogi/koma_g_kin", "322", "217"), Host.Look());
			Next();
			screen = Host.Look();
			Assert.Contains("text \"仔细看看5三附近。\\n\"", screen);
			Assert.Contains(At("shogi/koma_g_ou", "593.5", "94.5") + " 1x1)", screen);
			Assert.DoesNotContain("shogi/koma_s_ou", screen);
			Assert.Empty(Host.Errors);
		});
	}

	[Fact]
	public void BackToIndexReturnsToTheListOfItsTypeWithTheEntryChosen()
	{
		Sandbox.Run(() =>
		{
			Sandbox.Start("TitleScene", Sandbox.Data("shogi-back"));
			// Started with the second title, the first Next returns to ShogiIndexScene with that
			// entry, at y 290, chosen.
			MainScene.StartMain("shogi01", "第二局：打金", false, false);
			Host.Wait(1);
			Next();
			Assert.Equal("ShogiIndexScene", SceneManager.GetActiveScene().name);
			string screen = Host.Look();
			Assert.Contains("image sh_l04a", screen);
			Assert.Contains("text \"第一课：步的交换\"  (90, 210,", screen);
			Assert.Contains(At("ch_b_on", "60", "290"), screen);
			Assert.Contains("text \"从持驹打到棋盘上\"", screen);

			// Reading on leads to the next list, sh_l04b, again with its second entry marked;
			// after its first entry is read, the list comes back with y 210 marked.
			Host.Click(960, 580);
			Host.Wait(1);
			Next();
			screen = Host.Look();
			Assert.Contains("image sh_l04b", screen);
			Assert.Contains("text \"第一题：中路\"  (90, 210,", screen);
			Assert.Contains(At("ch_b_on", "60", "290"), screen);
			Assert.Contains("text \"对方的王能吃吗\"", screen);

			Host.Click(60, 210);
			Host.Click(960, 580);
			Host.Wait(1);
			Next();
			screen = Host.Look();
			Assert.Contains("image sh_l04b", screen);
			Assert.Contains(At("ch_b_on", "60", "210"), screen);
			Assert.Empty(Host.Errors);
		});
	}

	[Fact]
	public void AGameSavedOnTheBoardLoadsWithTheSamePosition()
	{
		Sandbox.Run(() =>
		{
			Sandbox.Start("TitleScene", Sandbox.Data("shogi-save"));
			MainScene.StartMain("shogi01", "第一局：中路突破", false, false);
			Host.Wait(1);
			// Save followed by SaveSlot(0) stores the starting position in slot 0; the messages
			// that follow and the final wait leave slot 23 written for the second run.
			GameObject.Find("MainScene").GetComponent<MainScene>().Save();
			SaveData.SaveSlot(0);
			Next();
			Next();
			Next();
			Assert.Contains("注意5五这一格", Host.Look());
			Host.Wait(1);
		});
		Sandbox.Run(() =>
		{
			// Passing false keeps the first run's folder, so its saves are found by the fresh
			// static state.
			Sandbox.Start("TitleScene", Sandbox.Data("shogi-save", false));
			// Slot 23 restores the board at turn 2: pawns on 5-5 and in gote's hand, the gold
			// still in hand, te_2 and the 5-5 frame.
			SaveData.LoadSlot(23, () => MainScene.StartMain("", "", true, SaveData.Slot.FromBadEnd));
			Host.Wait(0.3f);
			string screen = Host.Look();
			Assert.Contains("注意5五这一格", screen);
			Assert.Contains(At("shogi/koma_g_fu", "617", "212"), screen);
			Assert.Contains(At("shogi/koma_g_fu", "322", "29"), screen);
			Assert.Contains(At("shogi/koma_s_kin", "892", "213"), screen);
			Assert.Contains("image te_2", screen);
			Assert.Contains(At("shogi/waku_base", "617", "212"), screen);

			// Loading slot 0 on top of it returns to the starting position, with the sente pawn on
			// 5-6 (24 + 47 × 5 = 259), exactly one board image and no turn image, so nothing of
			// the earlier board is left.
			SaveData.LoadSlot(0, () => MainScene.StartMain("", "", true, SaveData.Slot.FromBadEnd));
			Host.Wait(0.5f);
			screen = Host.Look();
			Assert.Contains("这是今天的局面", screen);
			Assert.Contains(At("shogi/koma_s_fu", "617", "259"), screen);
			Assert.Single(Regex.Matches(screen, "shogi/chessboard02"));
			Assert.DoesNotContain("image te_", screen);
			Assert.Empty(Host.Errors);
		});
	}
}
