/*
 * Builds the save and load screen: four pages of six slot buttons, each showing the stored date,
 * label, start of the last message, and a thumbnail or auto-save mark. The static SaveLoadMode
 * decides what a click does. SceneStart lays out the fixed buttons and the page indicator.
 * ChangePage rebuilds the slot grid under one parent object whenever the page changes or a save
 * finishes. Clicks open SaveDialog or LoadDialog, which turn key input off while the dialog is
 * open and chain the asynchronous SaveData calls before redrawing or starting the main scene.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// セーブとロードのシーン
/// </summary>
public class SaveLoadScene2 : SceneBase
{
	/// <summary>
	/// Parent of every object on the current page; destroying it in ChangePage removes the whole
	/// slot grid at once.
	/// </summary>
	GameObject Slot;
	public enum Mode
	{
		Save,
		Load,
		Title,
	}
	/// <summary>
	/// Static so it survives the Replace scene change done by the switch button; Title mode acts
	/// like Load but gets no switch button.
	/// </summary>
	public static Mode SaveLoadMode = Mode.Save;

	Button bg;
	PageIndicator pageIndicator;
	/// <summary>
	/// Four pages of six buttons give 24 positions, covering slots 0 to 22 plus auto-save slot 23.
	/// </summary>
	const int PAGE_MAX = 4;

	List<Object> imageSprite = new List<Object>();

	public override void SceneStart()
	{
		base.SceneStart();

		Game.NewSprite(0, 0, "bg01", 0, false, false, true);
		Button returnButton = Game.NewButton(10, 10, GameInitialize.PS4BackKeyImageOff, 50);
		returnButton.OnClicked = () =>
		{
			//bgが出ている時は入力しない
			if (bg != null)
			{
				return;
			}

			Game.ReturnScene();
		};
		returnButton.SetPressedImage(GameInitialize.PS4BackKeyImageOn);

		Button switchButton = null;
		if (SaveLoadMode != Mode.Title)
		{
			switchButton = Game.NewButton(1050, 10, (SaveLoadMode == Mode.Load ? "b22_off" : "b23_off"), 50);
			switchButton.OnClicked = () =>
			{
				//bgが出ている時は入力しない
				if (bg != null)
				{
					return;
				}

				if (SaveLoadMode == Mode.Save)
				{
					SaveLoadMode = Mode.Load;
				}
				else
				{
					SaveLoadMode = Mode.Save;
				}
				Game.ChangeScene("SaveLoadScene2", Game.SceneMode.Replace);
			};
			switchButton.SetPressedImage(SaveLoadMode == Mode.Load ? "b22_on" : "b23_on");
		}

		key.ShortcutCancel = returnButton;
		key.ShortcutMenu = switchButton;

		pageIndicator = PageIndicator.NewPageIndicator(key, PAGE_MAX, 45);
		// The page number argument is ignored; ChangePage reads pageIndicator.Page itself.
		pageIndicator.OnChangePage = (int p) =>
		{
			ChangePage();
		};

		Game.NewSprite( 440, 10, SaveLoadMode == Mode.Save ? "l01" : "l02", 50);

		// Slot n sits at grid position n + 1 because position 0 is the auto-save slot, so its page
		// is (n + 1) / 6; for n = 5 the position is 6 and the page is 1.
		int last = FindLatestSlot();
		if (last != 23)
		{
			pageIndicator.SetPage((last + 1) / 6);
		}

		Debug.Log("最新存档为slot" + last);
		// Only the loading modes pass the latest slot, so the cursor starts on it; Save mode
		// starts on the first button.
		if (SaveLoadMode == Mode.Load || SaveLoadMode == Mode.Title)
		{
			ChangePage(last);
		}
		else
		{
			ChangePage();
		}
	}

	void Update()
	{

	}

	void OnDestroy()
	{
		ClearImageSprite();
	}

	void ClearImageSprite()
	{
		foreach (Object o in imageSprite)
		{
			Destroy(o);
		}
		imageSprite.Clear();
	}

	/// <summary>
	/// last is a slot number; the button at position count + page * 6 holds slot position - 1, so
	/// that test finds the newest save's button, and -1 keeps the cursor on the first button.
	/// </summary>
	void ChangePage(int last = -1)
	{
		if (Slot != null)
		{
			Destroy(Slot);
		}
		ClearImageSprite();
		Slot = Game.NewGameObject();
		Slot.name = "SLOT";

		int count = 0;
		var buttonList = new List<Button>();
		Button latestButton = null;
		int page = pageIndicator.Page;

		// Positions fill the left column top to bottom (y 105, 285, 465) and then the right column
		// at x 640; this is also the cursor order.
		for (int j = 0; j < 2; j++)
		{
			for (int i = 0; i < 3; i++)
			{
				var b = SlotButton(count + page * 6, 10 + j * 630, 105 + 180 * i);
				buttonList.Add(b);

				if (last == (count + page * 6 - 1))
				{
					latestButton = b;
				}
				count++;
			}
		}

		KeyInput.SetAutoOrder(buttonList.ToArray());
		key.ClearCursor();
		key.FirstTarget = buttonList[0].gameObject;

		if (latestButton != null)
		{
			key.FirstTarget = latestButton.gameObject;
		}
	}


	/// <summary>
	/// Position 0 maps to auto-save slot 23 and every other position p to slot p - 1, so page 0
	/// shows slots 23, 0, 1, 2, 3, 4.
	/// </summary>
	Button SlotButton(int slot, int x, int y)
	{
		if (slot == 0)
		{
			slot = 23;
		}
		else
		{
			slot -= 1;
		}
		GameObject obj = Game.NewGameObject();
		obj.name = "SLOT" + slot;
		obj.transform.parent = Slot.transform;

		//ボタンを作る
		Button button = Game.NewButton(x, y, "c05_off", 30);
		button.OnClicked = () =>
		{
			// Manual saves into slot 23 are refused, and empty slots cannot be loaded.
			if (SaveLoadMode == Mode.Save && slot != 23)
			{
				SaveDialog(slot);
			}
			if (SaveLoadMode == Mode.Load || SaveLoadMode == Mode.Title)
			{
				if (SaveData.IsActive(slot))
				{
					LoadDialog(slot);
				}
			}
			key.SetCursor(button.gameObject, false);
		};
		button.gameObject.transform.parent = obj.transform;

		if (SaveLoadMode == Mode.Save)
		{
			Game.NewSprite(x, y, SaveLoadMode == Mode.Save ? "scr_save_ico" : "scr_load_ico", 32).transform.parent = obj.transform;
		}

		//セーブデータがあるなら
		if (SaveData.IsActive(slot))
		{
			//日付を表示
			SaveData.SlotMeta slotMeta = SaveData.Common.SlotMeta[slot];
			string str = slotMeta.DateStringMeta;
			Color col = Color.white;
			GameObject go = Game.NewText(x+130, y+22, 40, str, 24, new Rect(x+130, y+22, 440, 40),col,Game.TextAlign.Right);
			go.transform.parent = obj.transform;

			string str2 = slotMeta.LastSaveLabelMeta;
			// A 20-character label becomes its first 12 characters plus the two-character
			// ellipsis, 14 in all.
			if (str2.Length > 14)
			{
				//14文字を超えるならトリミングして後ろに……を表示
				str2 = str2.Substring(0, 12) + "……";
			}
			//セーブしたときのパレットを出す
			GameObject go2 = Game.NewText(x+300, y+62, 32, str2, 20, new Rect(x+115, y+42, 300, 32), Color.cyan, Game.TextAlign.Left);
			go2.transform.parent = obj.transform;

			//セリフを2つに分ける
			string str3 = slotMeta.LastMesMeta.Substring(0, System.Math.Min(9, slotMeta.LastMesMeta.Length));
			// The first line holds at most 9 characters and the second holds the rest; each drops
			// one leading mark from the character class so that a line does not open with
			// punctuation.
			str3 = System.Text.RegularExpressions.Regex.Replace(str3, "^[、|。|？|！]", string.Empty);

			string str4 = slotMeta.LastMesMeta.Length > 9 ? slotMeta.LastMesMeta.Substring(9) : "";
			str4 = System.Text.RegularExpressions.Regex.Replace(str4, "^[、|。|？|！]", string.Empty);

			GameObject go3 = Game.NewText(x+320, y+92, 32, str3, 20, new Rect(x+130, y+62, 300, 32), Color.yellow, Game.TextAlign.Left);
			go3.transform.parent = obj.transform;

			//2段目の後ろの方に……を足す
			GameObject go4 = Game.NewText(x + 320, y+122, 32, str4 + "……", 20, new Rect(x+130, y+62, 300, 32), Color.yellow, Game.TextAlign.Left);
			go4.transform.parent = obj.transform;

			//サムネイルを表示する
			if (slot != 23)
			{

				if (slotMeta.ThumbStringMeta.Length > 0)
				{ //サムネイルを表示する
					// The render texture only supplies the texture's starting size and the sprite
					// rectangle; LoadImage decodes the Base64 image bytes into the texture.
					RenderTexture renderTexture = Resources.Load("Prefab/ScreenShotTexture") as RenderTexture;

					int width = renderTexture.width;
					int height = renderTexture.height;
					Texture2D baseTexture = new Texture2D(width, height);

					byte[] bytes = System.Convert.FromBase64String(slotMeta.ThumbStringMeta);
					var pixelateTexture = baseTexture.LoadImage(bytes);

					SpriteBase thumbBase = Game.NewSprite(x + 30, y + 18, "white", 31);
					var sprite = Sprite.Create(baseTexture, new Rect(0, 0, width, height), new Vector2(0, 1));
					thumbBase.GetComponent<SpriteRenderer>().sprite = sprite;
					thumbBase.gameObject.transform.parent = obj.transform;
					// The texture and sprite are not freed with the slot object, so they are kept
					// to be destroyed at the next redraw or when the screen closes.
					imageSprite.Add(baseTexture);
					imageSprite.Add(sprite);
				}
			} //サムネイルを表示する
			else
			{   //オートセーブの場合は確認用だけにする。
				SpriteBase auto = Game.NewSprite(x + 35, y + 25, "save_auto", 31);
				auto.gameObject.transform.parent = obj.transform;
			}
		}//セーブデータがあるなら
		else
		{
			Color col = Color.white;
			string autoLetter = "NO DATA";
			if (slot == 23)
			{
				autoLetter = "AUTO SAVE";
				col = Color.green;
			}
			GameObject go = Game.NewText(x + 130-20, y + 22, 40, autoLetter, 30, new Rect(x + 130-20, y + 22, 440, 48), col,Game.TextAlign.Right);
			go.transform.parent = obj.transform;
		}
		return button;
	}

	int FindLatestSlot()
	{
		// Scans slots 0 to 22 for the largest DateLongMeta; ties keep the lower slot, and slot 0
		// is returned when no value is positive.
		int r = 0;
		long longest = 0;
		for (int i = 0; i < 23; i++)
		{
			if (SaveData.Common.SlotMeta[i].DateLongMeta > longest)
			{
				longest = SaveData.Common.SlotMeta[i].DateLongMeta;
				r = i;
			}
		}
		return r;
	}

	void SaveDialog(int slot)
	{
		//メッセージを選択
		string message = SaveData.IsActive(slot) ? "要覆盖存档吗？" : "要保存在此栏位吗？";
		// Overwriting an active slot and saving into an empty one use different prompts and button
		// images.
		string ok = SaveData.IsActive(slot) ? "b02c_on" : "b04_on";
		string nm = SaveData.IsActive(slot) ? "b02c_off" : "b04_off";

		Dialog d = Dialog.NewDialog(message, ok, nm, "b03_on", "b03_off");
		key.ButtonInput = false;
		key.CursorInput = false;
		d.OnYes = () =>
		{
			KeyInput.AllLock = true;
			if (StaticViewController.Loading != null)
			{
				StaticViewController.Loading.gameObject.SetActive(true);
			}

			// The thumbnail is a screenshot of the MainScene root, which is switched on for the
			// capture and then restored; without that root nothing is saved.
			var go = Game.FindRootObject("MainScene");
			if (go != null)
			{
				bool orig = go.activeSelf;
				if (!go.activeSelf)
				{
					go.SetActive(true);
				}
				StartCoroutine(Game.TakeScreenshot(go, null, (string str) =>
				{
					go.SetActive(orig);
					SaveData.Slot.ThumbString = str;
					// The slot is written first, then the common data, and only then is the page
					// redrawn to show the new date and thumbnail.
					SaveData.SaveSlot(slot, () =>
					{
						SaveData.SaveCommon(() =>
						{
							ChangePage();
							if (StaticViewController.Loading != null)
							{
								StaticViewController.Loading.gameObject.SetActive(false);
							}

							Game.ShowToast("已保存");
						});
					});
				}));
			}
		};
		d.OnRemove = () =>
		{
			key.ButtonInput = true;
			key.CursorInput = true;
		};
	}

	void LoadDialog(int slot)
	{
		key.ButtonInput = false;
		key.CursorInput = false;

		var d = Dialog.NewDialog("要读取该存档吗？", "b02a_on", "b02a_off", "b03_on", "b03_off");
		d.OnYes = () =>
		{
			SoundController.StopBGM();

			// The main scene starts from the callback, once SaveData.Slot holds the loaded data,
			// including FromBadEnd.
			SaveData.LoadSlot(slot, () =>
			{
				Game.ShowToast("已读取");
				MainScene.StartMain("", "", true, SaveData.Slot.FromBadEnd);
			});
		};
		// Input is restored only on No; the Yes path goes on to start the main scene.
		d.OnNo = () =>
		{
			key.ButtonInput = true;
			key.CursorInput = true;
		};
	}
}
