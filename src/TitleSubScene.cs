/*
 * Builds the title menu: a column of main buttons that open other scenes, and a gallery submenu
 * that slides out beside them. Two KeyInput components share the controls. The inherited key
 * drives the main column and subkey drives the open submenu, and the code enables only one of them
 * at a time. SubButtonAdd slides a submenu in and hands focus to subkey once the animation ends.
 * ClearSub animates the submenu out, destroys it and gives focus back to key. Main buttons that
 * open another scene call ClearSub first when subkey is enabled, so no submenu outlives the menu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class TitleSubScene : SceneBase
{
    /// <summary>
    /// Second key handler for the submenu, created disabled in SceneStart and switched on only by
    /// SubButtonAdd's delayed callback.
    /// </summary>
    private KeyInput subkey;
    private bool subLock; //サブボタン切り替え時にtrueにして余計な操作を防ぐ
    private List<Button> buttonList = new List<Button>();
    /// <summary>
    /// Buttons of the submenu currently shown; ClearSub animates and destroys them, then empties
    /// the list.
    /// </summary>
    private List<Button> subButtonList = new List<Button>();


	public override void SceneStart()
	{
		SaveData.DefSlot();
		// Added disabled so that only the main key reacts until a submenu opens.
		subkey = gameObject.AddComponent<KeyInput>();
		subkey.enabled = false;
        
		var sp = Game.NewSprite(0f, 0f, "key_visual_sub", 0f);
		// Pulses the background sprite's alpha toward 0.5 and back every 0.8281 seconds, forever.
		iTween.FadeTo(sp.gameObject, iTween.Hash( "loopType", "pingpong", "alpha", 0.5f, "time", 0.8281f));

		// Main buttons are stacked at x 30, every 90 units from y 40 to 580; the order they enter
		// buttonList becomes their key navigation order in SetAutoOrder.
		var button = Game.NewButton(30f, 40f, "sh_ti_b01_off", 15f);
		button.SetPressedImage("sh_ti_b01_on");
		button.OnClicked = () =>
		{
			if (subkey.enabled) ClearSub(true);
			// Global flag 3001 decides whether Start opens the chart scene or runs the start
			// script from its start label.
			if (SaveData.GetFlag(FlagType.Global, 3001))
			{
				ChartScene.OpenChartScene("CH0000", 1, 1, Game.SceneMode.Additive);
			}
			else
			{
				MainScene.StartMain(GameInitialize.StartScript, GameInitialize.StartLabel);
			}
		};
		buttonList.Add(button);

		button = Game.NewButton(30, 130, "sh_ti_b02_off", 1f);
		button.SetPressedImage("sh_ti_b02_on");
		button.OnClicked = () =>
		{
			if (subkey.enabled) ClearSub(true);
		    SaveLoadScene2.SaveLoadMode = SaveLoadScene2.Mode.Title;
		    Game.ChangeScene("SaveLoadScene2", Game.SceneMode.Additive);
		};
		buttonList.Add(button);

		button = Game.NewButton(30f, 220f, "sh_ti_b03_off", 1f);
		button.SetPressedImage("sh_ti_b03_on");
		button.OnClicked = () =>
		{
			if (subkey.enabled) ClearSub(true);
			WordScene.OpenWordScene(WordScene.WordData.Note);
		};
		buttonList.Add(button);

		// Without global flag 1, the fourth slot shows the locked image and gets no OnClicked, but
		// it is still added to buttonList so the column keeps its key order.
		if (SaveData.GetFlag(FlagType.Global, 1))
		{
			button = Game.NewButton(30f, 310f, "sh_ti_b04_off", 1f);
			button.SetPressedImage("sh_ti_b04_on");
			button.OnClicked = () =>
			{
				if (subkey.enabled) ClearSub(true);
				ShogiIndexScene.OpenIndexScene(ShogiIndexScene.IndexType.Index, -1, -1,
					Game.SceneMode.Additive);
			};
		}
		else
		{
			button = Game.NewButton(30f, 310f, "sh_ti_b04_u_off", 1f);
			button.SetPressedImage("sh_ti_b04_u_on");
		}

		buttonList.Add(button);

		button = Game.NewButton(30, 400, "sh_ti_b05_off");
		button.SetPressedImage("sh_ti_b05_on");
		// The gallery entry opens a submenu instead of a scene, and RightTask receives the same
		// delegate so that input opens it too.
		button.OnClicked = () => SubButtonGallery();
		button.RightTask = button.OnClicked;
		buttonList.Add(button);

		button = Game.NewButton(30, 490, "sh_ti_b06_off");
		button.OnClicked = () =>
		{
			if (subkey.enabled) ClearSub(true);
		    Game.ChangeScene("OptionScene", Game.SceneMode.Additive);
		};
		button.SetPressedImage("sh_ti_b06_on");
		buttonList.Add(button);

		button = Game.NewButton(30, 580, "sh_ti_b07_off");
		button.SetPressedImage("sh_ti_b07_on");
		button.OnClicked = () =>
		{
			if (subkey.enabled) ClearSub(true);
			Game.ChangeScene("LicenseScene", Game.SceneMode.Additive);
		};
		buttonList.Add(button);

		// Quit button in the top right corner; key is disabled while the dialog is shown and
		// re-enabled by the dialog's OnRemove.
		button = Game.NewButton(1210, 10, "b02h_off", 10f);
		button.OnClicked = () =>
		{
			key.Enabled = false;
			Dialog d = Dialog.NewDialog("要结束吗？", "b04_on", "b04_off",
				"b03_on", "b03_off", 36);
			d.OnYes = () => { Application.Quit(); };
			d.OnRemove = () => { key.Enabled = true; };
		};
		button.SetPressedImage("b02h_on");
		buttonList.Add(button);

		KeyInput.SetAutoOrder(buttonList.ToArray(), 1f);
		key.FirstTarget = buttonList[0].gameObject;

		// While a submenu is open, cancel or the left arrow closes it without clearing the main
		// cursor.
		subkey.OnCancelKey = () => ClearSub();
		subkey.OnArrowKey = d => { if (d == KeyInput.Direction.Left) ClearSub(); };
	}

	public override void SceneActivate()
	{
		base.SceneActivate();
		SoundController.PlayBGM(999);
	}

	/// <summary>
	/// Reverses SubButtonAdd for each shown button: it moves the button back by 70*i+10 in y, then
	/// after 0.2 s slides it 350 left while fading it out, and destroys it at 0.3 s. With an empty
	/// list it only swaps the handlers back. clearCursor is true when the caller leaves for another
	/// scene.
	/// </summary>
	private void ClearSub(bool clearCursor = false)
	{
		for (int i = 0; i < subButtonList.Count; i++)
		{
		    iTween.MoveBy(subButtonList[i].gameObject, iTween.Hash("time", 0.1f, "x", 0, "y", 70 * i + 10));
		    iTween.MoveBy(subButtonList[i].gameObject, iTween.Hash("time", 0.1f, "delay", 0.2f, "x", -350, "y", 0));
		    iTween.FadeTo(subButtonList[i].gameObject, iTween.Hash("time", 0.1f, "delay", 0.2f, "alpha", 0));
		    UnityEngine.Object.Destroy(subButtonList[i].gameObject, 0.3f);
		}

		// The list is emptied right away, even though the objects live 0.3 s longer, so a submenu
		// built in that time never picks up the old buttons.
		subButtonList.Clear();
		subkey.enabled = false;
		key.enabled = true;
		if (clearCursor) key.ClearCursor();
	}

	/// <summary>
	/// Each button slides 350 right in 0.1 s, then after 0.2 s moves by -(70*i+10) in y; for
	/// example b[2] ends 150 below its start. b must hold at least one button because b[0] becomes
	/// the first target.
	/// </summary>
	private void SubButtonAdd(Button[] b, bool showcursor = true)
	{
		subLock = true;

		for (int i = 0; i < b.Length; i++)
		{
			iTween.MoveBy(b[i].gameObject, new Vector2(350, 0), 0.1f);
			iTween.MoveBy(b[i].gameObject, iTween.Hash("time", 0.1f, "delay", 0.2f, "x", 0, "y", -70 * i - 10));
			subButtonList.Add(b[i]);
		}
			
		KeyInput.SetAutoOrder(b, 1f);
		subkey.ClearCursor();
		subkey.FirstTarget = b[0].gameObject;
		// key goes off at once but subkey only comes on after the delay, so during those 0.31 s
		// neither handler responds and subLock blocks a second submenu.
		key.enabled = false;

		// 0.31 s is just past the 0.3 s that the two moves take (0.2 s delay plus 0.1 s).
		StartCoroutine(Game.Delay(0.31f, () =>
		{
			subLock = false;
			subkey.enabled = true;

			if (showcursor)
			{
				subkey.target = b[0].gameObject;
				subkey.SetCursor(subkey.target);
			}
		}));
	}

	/// <summary>
	/// Three-entry submenu; the buttons start at y 239 to 241, nearly the same spot, and
	/// SubButtonAdd's offsets spread them 70 apart.
	/// </summary>
	private void SubButtonData()
	{
		if (subLock) return;
		ClearSub();

		var b = new Button[3];
		b[0] = Game.NewButton(56, 239, "sh_ti_b03a_off");
		b[0].OnClicked = () =>
		{
			ClearSub();
			WordScene.OpenWordScene(WordScene.WordData.Note);
		};
		b[1] = Game.NewButton(56, 240, "sh_ti_b03b_off", 11f);
		b[1].OnClicked = () =>
		{
			ClearSub();
			Game.ChangeScene("HeroineScene", Game.SceneMode.Additive);
		};
		b[2] = Game.NewButton(56, 241, "sh_ti_b03c_off", 12f);
		b[2].OnClicked = () =>
		{
			ClearSub();
			WordScene.OpenWordScene(WordScene.WordData.Dictionary);
		};

		SubButtonAdd(b);
	}

	private void SubButtonStudy()
	{
		if (subLock) return;
		bool fTsume = true;

		ClearSub();

		var b = new Button[2];
		b[0] = Game.NewButton(56, 329, "sh_ti_b04a_off");
		b[0].OnClicked = () => { ClearSub(); ShogiIndexScene.OpenIndexScene(
			ShogiIndexScene.IndexType.Study, -1, -1, Game.SceneMode.Additive); };
		// When fTsume is false the second entry shows the blank image and its click does nothing.
		b[1] = Game.NewButton(56, 330, fTsume ? "sh_ti_b04b_off" : "sh_ti_b00_off", 11f);
		b[1].OnClicked = () => { if (!fTsume) return; ClearSub();
			ShogiIndexScene.OpenIndexScene( ShogiIndexScene.IndexType.Tsume, -1, -1, Game.SceneMode.Additive); };

		SubButtonAdd(b);
	}

	private void SubButtonGallery(bool showcursor = true)
	{
		if (subLock) return;
		ClearSub();

		var b = new Button[5];
		b[0] = Game.NewButton(56, 419, "sh_ti_b05a_off");
		b[0].OnClicked = () =>
		{
			ClearSub(true);
			Game.ChangeScene("GalleryScene", Game.SceneMode.Additive);
		};
		// Read once when the submenu is built; the click handler uses this captured value, so the
		// media player entry stays locked until the submenu is rebuilt.
		var mediaFlag = SaveData.GetFlag(FlagType.Global, 1);
		b[1] = Game.NewButton(56, 420, mediaFlag ? "sh_ti_b05b_off" : "sh_ti_b00_off", 11f);
		b[1].OnClicked = () =>
		{
			if (!mediaFlag) return;
			ClearSub(true);
			Game.ChangeScene("MediaPlayerScene", Game.SceneMode.Additive);
		};
		b[2] = Game.NewButton(56, 421, "sh_ti_b05c_off", 12f);
		b[2].OnClicked = () =>
		{
			ClearSub(true);
			Game.ChangeScene("EndlistScene", Game.SceneMode.Additive);
		};
		b[3] = Game.NewButton(56, 422, "sh_ti_b05d_off", 13f);
		b[3].OnClicked = () =>
		{
			ClearSub(true);
			Game.ChangeScene("KeylistScene", Game.SceneMode.Additive);
		};
		b[4] = Game.NewButton(56, 423, "sh_ti_b05e_off", 14f);
		b[4].OnClicked = () =>
		{
			ClearSub(true);
			Game.ChangeScene("ExtraScene", Game.SceneMode.Additive);
		};

		SubButtonAdd(b, showcursor);
	}
}
