/*
 * Shows a chapter-by-chapter list of game records or puzzles, with a detail pane for the chosen
 * entry. OpenIndexScene queues a task that sets Type on the new scene. IndexStart waits for Type
 * before loading the matching definition file, picking the chapter image sets and drawing page 0.
 * page rebuilds the scrollable entry buttons for one chapter, and Show replaces the body text and
 * read button for one entry. The read button saves common data before starting the main scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// タイトルメニュー下段の棋譜の表示を行うシーン
/// </summary>
public class ShogiIndexScene : SceneBase
{
	List<Button> labelButton = new List<Button>();
	List<IndexDef> indexList = new List<IndexDef>();
	List<IndexDef> pageIndexList = new List<IndexDef>();

	//拡張したスクロールビュー
	Scroll scroll;

	List<Button> buttonList = new List<Button>();
	Button yomu;
	GameObject text;

	string[] chapterList = new string[] { "1", "2", "3" };
	string[] titleButtonListOff = new string[] { "sh_idx_b01_off", "sh_idx_b02_off", "sh_idx_b03_off" };
	string[] titleButtonListOn = new string[] { "sh_idx_b01_on", "sh_idx_b02_on", "sh_idx_b03_on" };


	string[] tsumeChapterList = new string[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "11", "12" };
	string[] tsumeButtonListOff = new string[] { "bs01_c01_off", "bs01_c02_off", "bs01_c03_off", "bs01_c04_off", "bs01_c05_off", "bs01_c06_off", "bs01_c07_off", "bs01_c08_off", "bs01_c09_off", "bs01_c10_off", "bs01_c11_off", "bs01_c12_off" };
	string[] tsumeButtonListOn = new string[] { "bs01_c01_on", "bs01_c02_on", "bs01_c03_on", "bs01_c04_on", "bs01_c05_on", "bs01_c06_on", "bs01_c07_on", "bs01_c08_on", "bs01_c09_on", "bs01_c10_on", "bs01_c11_on", "bs01_c12_on" };

	string[] studyChapterList = new string[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "11", "12" };
	string[] studyButtonListOff = new string[] { "bs01_c01_off", "bs01_c02_off", "bs01_c03_off", "bs01_c04_off", "bs01_c05_off", "bs01_c06_off", "bs01_c07_off", "bs01_c08_off", "bs01_c09_off", "bs01_c10_off", "bs01_c11_off", "bs01_c12_off" };
	string[] studyButtonListOn = new string[] { "bs01_c01_on", "bs01_c02_on", "bs01_c03_on", "bs01_c04_on", "bs01_c05_on", "bs01_c06_on", "bs01_c07_on", "bs01_c08_on", "bs01_c09_on", "bs01_c10_on", "bs01_c11_on", "bs01_c12_on" };

	SortedDictionary<int, int> countList = new SortedDictionary<int, int>();
	List<int> pageList = new List<int>();
	int pageCount;

	int countMax;

	//指定した局面を最初から表示します
	public int InitialSection = -1;
	public int InitialChapter = -1;

	public IndexType Type = IndexType.None;

	/// <summary>
	/// The task runs when SceneActivate drains the queue; if no object named ShogiIndexScene exists
	/// then, Type stays None.
	/// </summary>
	public static void OpenIndexScene(IndexType type, int initialChapter = -1, int initialSection = -1, Game.SceneMode mode = Game.SceneMode.Additive)
	{
		//シーン生成後にタイプを渡すタスクを登録する
		SceneChangeTask.Enqueue(() =>
		{
			var addScene = GameObject.Find("ShogiIndexScene");
			if (addScene != null)
			{
				ShogiIndexScene si = addScene.GetComponent<ShogiIndexScene>();
				si.Type = type;
				si.InitialChapter = initialChapter;
				si.InitialSection = initialSection;
			}
		});
		Game.ChangeScene("ShogiIndexScene", mode);
	}

	/// <summary>
	/// シーン開始時に呼ばれるイベント
	/// </summary>
	public override void SceneStart()
	{
		StartCoroutine(IndexStart());
	}

	/// <summary>
	/// Everything after the first yield needs Type, so without the queued task the coroutine never
	/// gets further.
	/// </summary>
	IEnumerator IndexStart()
	{
		//加算シーンに状態遷移が引き継がれないためシーン生成後にタイプを伝える
		yield return new WaitWhile(() => Type == IndexType.None);
		//種類ごとのボタンイメージを設定する
		if (Type == IndexType.Study)
		{
			chapterList = studyChapterList;
			titleButtonListOff = studyButtonListOff;
			titleButtonListOn = studyButtonListOn;
		}
		else if (Type == IndexType.Tsume)
		{
			chapterList = tsumeChapterList;
			titleButtonListOff = tsumeButtonListOff;
			titleButtonListOn = tsumeButtonListOn;
		}

		//スクロールビューをRootオブジェクトに追加する
		scroll = gameObject.AddComponent<Scroll>();

		Button cancel = Game.NewButton(20, 10, GameInitialize.PS4BackKeyImageOff, 30);
		cancel.SetPressedImage(GameInitialize.PS4BackKeyImageOn);
		cancel.OnClicked = () =>
		{
			Game.ChangeScene("TitleSubScene", Game.SceneMode.Single);
		};

		Load();

		if (Type == IndexType.Index)
		{
			Game.NewSprite(440, 10, "l12", 30);
			countMax = chapterList.Length;
		}
		else if (Type == IndexType.Study)
		{
			Game.NewSprite(440, 10, "sh_l04a", 30);
			countMax = studyChapterList.Length;
		}
		else if (Type == IndexType.Tsume)
		{
			Game.NewSprite(440, 10, "sh_l04b", 30);
			countMax = tsumeChapterList.Length;
		}

		//背景
		Game.NewSprite(0, 0, "bg01", 0);
		Game.NewSprite(80, 190, "ch_back", 1);
		//背景シャドー
		Game.NewSprite(0, 0, "opt_back_shade03", 20);
		Game.NewSprite(0, 690, "opt_back_shade02", 20);

        key.ShortcutCancel = cancel;
		// Arrow keys scroll the list so the newly targeted button is centered.
		key.OnArrowKey = (KeyInput.Direction dir) =>
		{
			if (key.target)
			{
				scroll.CenterToObject(key.target.GetComponent<SpriteBase>());
				key.SetCursor(key.target);
			}
		};

		pageCount = 0;
		page(pageCount);

		// Chapter n is page index n - 1, and section n is expected at button n - 1, which holds
		// when the sorted sections run 1, 2, 3 without gaps.
		if(InitialChapter != -1 && InitialSection != -1)
		{
			page(InitialChapter - 1);
			IndexDef index = Find(InitialChapter, InitialSection);
			Show(index);
			scroll.CenterToObject(buttonList[InitialSection - 1]);
            key.FirstTarget = buttonList[InitialSection - 1].gameObject;

			// Reset so the jump happens once.
			InitialChapter = -1;
			InitialSection = -1;
		}
	}

	/// <summary>
	/// chapter is a zero-based index into chapterList; entries match when their chapter number
	/// equals the parsed label, so index 0 selects chapter 1.
	/// </summary>
	void page(int chapter)
	{
		foreach (Button b in buttonList)
		{
			Destroy(b.gameObject);
		}
		buttonList.Clear();

		if (yomu != null)
		{
			Destroy(yomu.gameObject);
			yomu = null;
		}

		if (text != null)
		{
			Destroy(text);
			text = null;
		}

		//カテゴリ一致するものを探す
		var prev = new List<IndexDef>();
		foreach (IndexDef def in indexList)
		{
			if (int.Parse(chapterList[chapter]) == def.chapter)
			{
				prev.Add(def);
			}
		}

		//セクション順にソートする
		prev.Sort((IndexDef a, IndexDef b) =>
		{
			return a.section - b.section;
		});

		pageIndexList.Clear();
		pageIndexList.AddRange(prev);

		scroll.Clear();
		//空のリストなら何も表示しない
		if (pageIndexList.Count == 0)
		{
			key.ClearCursor();
			key.FirstTarget = null;

			//No Dataと表示する
			text = Game.NewText(80, 160, 100, "No Data", 40, new Rect(80, 160, 1120, 530), default(Color), Game.TextAlign.Center);
			// Returning here leaves pageCount and the chapter label images unchanged.
			return;
		}
		else
		{
			for (int i = 0; i < prev.Count; i++)
			{
				IndexDef d = prev[i];
				// Rows are 80 units apart starting at y 210, and each label text is parented to
				// its button so it is destroyed with it.
				Button button = Game.NewButton(60, 210 + i * 80, "ch_b_off", 15);
				button.SetPressedImage("ch_b_on");
				button.OnClicked = () =>
				{
					Show(d);
				};
				scroll.Add(button);
				buttonList.Add(button);

				var textObj = Game.NewText(90, 210 + i * 80, 16, d.label, 32, new Rect(90, 210 + i * 80, 524, 80), default(Color), Game.TextAlign.Left);
                textObj.transform.parent = button.transform;
            }

			KeyInput.SetAutoOrder(buttonList.ToArray());
			if (buttonList.Count > 0)
			{
				key.FirstTarget = buttonList[0].gameObject;
                key.target = null;
            }

            scroll.SetAutoBounds(new Rect(86, 200, 584, 480));
		}

        //ページの表示を切り替える
        pageCount = pageList.FindIndex((int c)=> { return c == chapter; });

		//章ラベルを切り替える
		for (int i = 0; i < labelButton.Count; i++)
		{
			// Label button i stands for zero-based chapter pageList[i] and takes its images from
			// the title arrays at that index; only the shown chapter gets the on image.
			int p = pageList[i];
			if (p == chapter)
			{
				labelButton[i].SetImage(titleButtonListOn[p], titleButtonListOn[p]);
			}
			else
			{
				labelButton[i].SetImage(titleButtonListOff[p], titleButtonListOff[p]);
			}

		}
		key.ClearCursor();
	}

	void Update()
	{

	}

	/// <summary>
	/// 局面を探す
	/// </summary>
	/// <param name="chapter">章</param>
	/// <param name="section">局面</param>
	/// <returns></returns>
	IndexDef Find(int chapter, int section)
	{
		foreach (IndexDef def in indexList)
		{
			if (def.section == section && def.chapter == chapter)
			{
				return def;
			}
		}
		// A default IndexDef has chapter and section 0, which Show treats as nothing to show.
		return new IndexDef();
	}

	/// <summary>
	/// 局面を表示する
	/// </summary>
	/// <param name="index"></param>
	void Show(IndexDef index)
	{
		if (index.chapter == 0 && index.section == 0)
		{
			return;
		}

		//文字と読むボタンを削除する
		if (yomu != null)
		{
			Destroy(yomu.gameObject);
		}

		if (text != null)
		{
			Destroy(text);
		}

		//読むボタンを追加する
		yomu = Game.NewButton(960, 580, "c03b_off", 50);
		text = Game.NewText(740, 210, 49, index.body, 32, new Rect(740, 210, 300, 400), default(Color), Game.TextAlign.Center);
		yomu.OnClicked = () =>
		{
			SoundController.StopBGM();
			// Common data is saved before the main scene starts with this entry's file and label.
			SaveData.SaveCommon(() =>
			{
				MainScene.StartMain(index.file, index.label, false, false);
			});
		};

		//ボタンの色を切り替える
		int n = -1;
		for (int i = 0; i < pageIndexList.Count; i++)
		{
			// Entries are matched by chapter and section; n stays -1 when the entry is not on this
			// page, leaving every button off.
			if ((pageIndexList[i].chapter + "_" + pageIndexList[i].section) == (index.chapter + "_" + index.section))
			{
				n = i;
				break;
			}
		}

		for (int i = 0; i < buttonList.Count; i++)
		{
			Button b = buttonList[i];
			if (i == n)
			{
				b.SetImage("ch_b_on", "ch_b_on");
			}
			else
			{
				b.SetImage("ch_b_off", "ch_b_off");
			}
		}
		key.ShortcutMenu = yomu;
	}

	/// <summary>
	/// 棋譜定義ファイルを読み込む
	/// </summary>
	void Load()
	{
		//局面ファイル定義ファイルを探し出す
		string[] chunks = null;
		if (Type == IndexType.Index)
		{
			chunks = Script.LoadTextAndSplit("def/indexdef");
		}
		else if (Type == IndexType.Tsume)
		{
			chunks = Script.LoadTextAndSplit("def/indexdef_puzzle");
		}
		else if (Type == IndexType.Study)
		{
			chunks = Script.LoadTextAndSplit("def/indexdef_school");
		}
		//格納したデータ分ループ回して棋譜局面情報取り出し
		for (int i = 0; i < chunks.Length; i++)
		{
			Debug.Log(chunks[i]);
			// Each record is comma-separated as flag, chapter, section, file, label and body; it
			// needs at least six fields, a failed number parse leaves 0, and text after a sixth
			// comma is dropped.
			string[] elements = chunks[i].Split(',');
			IndexDef d = new IndexDef();
			int.TryParse(elements[0], out d.flag);
			int.TryParse(elements[1], out d.chapter);
			int.TryParse(elements[2], out d.section);
			d.file = elements[3];
			d.label = elements[4];
			d.body = elements[5];
			//対局情報情報を公開条件に使う「定跡」「実戦」フラグをオンにする
			//存在しないフラグ（存在しないデータ）の場合でも書き換える
			SaveData.SetFlag(FlagType.Global, d.flag, true);
			if (SaveData.GetFlag(FlagType.Global, d.flag))
			{
				//対局情報で取り出したフラグがTureなら候補に格納していく
				indexList.Add(d);
				//退避している章数がなかったら
				if (!countList.ContainsKey(d.chapter))
				{
					//0で初期化する
					countList[d.chapter] = 0;
				}
				// countList counts the entries kept for each chapter number.
				countList[d.chapter]++;
			}
		}

		// SortedDictionary keys come out ascending, so pageList holds zero-based chapter indices
		// in order; chapters 1 and 3 give [0, 2].
		pageList.Clear();
		foreach (int key in countList.Keys)
		{
			pageList.Add(key - 1);
		}

	}

	/// <summary>
	/// None marks a scene whose type has not arrived yet; IndexStart waits while it holds.
	/// </summary>
	public enum IndexType
	{
		None,
		//メインメニュー用の棋譜
		Index,
		//メインメニュー学校用
		Study,
		//メインメニューツメウチ将棋用
		Tsume
	}

	/// <summary>
	/// A struct, so the read button's closure in Show keeps its own copy of the entry.
	/// </summary>
	struct IndexDef
	{
		// フラグ
		public int flag;
		//章
		public int chapter;
		//節
		public int section;
		//ファイル名
		public string file;
		//局面名
		public string label;
		//記事
		public string body;
	}
}
