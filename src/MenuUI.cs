using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The in-game menu that MainScene slides up from below: save, load, backlog, options, chapter
/// skip, back to the title, hiding the story's UI, the flow chart, the story summary, and close.
/// It hides with the story while a screen opened from it is on top, and tells MainScene when it
/// closes.
/// </summary>
public class MenuUI : MonoBehaviour
{
	MainScene main;
	KeyInput key;
	List<Button> buttons = new List<Button>();

	/// <summary>
	/// Builds the menu for a position of (0,0); MainScene then slides it from y -720 to -510, so
	/// it ends 510 lower than built.
	/// </summary>
	public void Create(MainScene main)
	{
		this.main = main;
		transform.parent = main.sceneObject.transform;

		SpriteBase back = Game.NewSprite(0, 40, "menu_bg", 600);
		back.transform.parent = transform;

		AddButton("m_save", () => OpenSaveLoad(SaveLoadScene2.Mode.Save));
		AddButton("m_load", () => OpenSaveLoad(SaveLoadScene2.Mode.Load));
		AddButton("m_log", () =>
		{
			Close();
			main.ShowBacklog();
		});
		AddButton("m_option", () => Game.ChangeScene("OptionScene", Game.SceneMode.Additive));
		AddButton("m_skip", () =>
		{
			Close();
			main.ChapterSkip();
		});
		AddButton("m_title", () =>
		{
			key.Enabled = false;
			Dialog dialog = Dialog.NewDialog("要返回标题画面吗？");
			dialog.OnYes = () => main.ToTitle();
			dialog.OnNo = () => key.Enabled = true;
		});
		AddButton("m_hide", () =>
		{
			main.Hide();
			Close();
		});
		AddButton("m_chart", () => ChartScene.OpenChartScene());
		AddButton("m_summary", () => Game.ChangeScene("SummaryScene", Game.SceneMode.Additive));
		Button close = AddButton("m_close", Close);

		key = gameObject.AddComponent<KeyInput>();
		key.ShortcutCancel = close;
		KeyInput.SetStraightOrder(buttons.ToArray(), KeyInput.Direction.Right);
		key.FirstTarget = buttons[0].gameObject;
	}

	Button AddButton(string image, Action onClicked)
	{
		Button b = Game.NewButton(20 + buttons.Count * 124, 90, image + "_off", 610);
		b.SetPressedImage(image + "_on");
		b.OnClicked = onClicked;
		b.transform.parent = transform;
		buttons.Add(b);
		return b;
	}

	static void OpenSaveLoad(SaveLoadScene2.Mode mode)
	{
		SaveLoadScene2.SaveLoadMode = mode;
		Game.ChangeScene("SaveLoadScene2", Game.SceneMode.Additive);
	}

	/// <summary>
	/// Slides the menu down and away, and gives the story its input back.
	/// </summary>
	void Close()
	{
		key.Enabled = false;
		iTween.MoveTo(gameObject, new Vector3(0, -720, 0), 0.2f);
		Destroy(gameObject, 0.2f);
		main.MenuClosed();
	}
}
