/*
 * Builds a scrollable media list from the comma-separated lines of "def/mediadef" and lets the
 * user pick an entry, read its detail text and play or stop it. Clicking a list button records it
 * in Selected, swaps its highlight and creates the Play and Stop buttons on the first selection.
 * Play sends type 0 entries to the BGM player, while type 1 entries hide the scene, play a video
 * and show the scene again when the video ends. A three-button scroll bar jumps the list to the
 * top, middle or bottom, and its marker is moved every frame to follow the list. Left and right
 * keys jump focus by a fixed number of buttons, and up and down use the order set by
 * KeyInput.SetAutoOrder.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// メディアプレイヤー
/// </summary>
public class MediaPlayerScene : SceneBase
{
    float scrollber_posX = 635.0f;
    float scrollber_posY = 330.0f;

    Scroll scroll;

    GameObject scrollber;
    SpriteBase scrollPosObj;
    Button[] scrollButtons;

    GameObject DetailText;

    //選択中の項目
    MusicLine Selected;
    //再生ボタン
    Button Play;
    //停止ボタン
    Button Stop;

    //リスト１項目を保持するクラス
    class MusicLine
    {
        //分類(stream, movie)
        public int type;
        //ファイル名
        public string fileName;
        //名前
        public string title;
        //詳細
        public string detail;
        //番号
        public string number;
        //リストを表示する実行ボタン
        public Button button;
    };

    //再生するアイテムのリスト
    List<MusicLine> MusicList = new List<MusicLine>();
    //リストのボタンオブジェクトだけを保持しているリスト。フォーカス移動用。
    List<Button> ButtonList = new List<Button>();

    public override void SceneStart()
    {
        base.SceneStart();

        scroll = gameObject.AddComponent<Scroll>();

        Button back = Game.NewButton(20.0f, 10.0f,
            GameInitialize.PS4BackKeyImageOff, 50.0f);
        back.OnClicked = delegate ()
        {
            Game.ReturnScene();
        };
        back.SetPressedImage(GameInitialize.PS4BackKeyImageOn);

        Game.NewSprite(0.0f, 0.0f, "bg01");
        Game.NewSprite(440.0f, 10.0f, "l16", 100);
        Game.NewSprite(695.0f, 125.0f, "f02", 42);
        Game.NewSprite(0.0f, 0.0f, "opt_back_shade01", 49);
        Game.NewSprite(0.0f, 690.0f, "opt_back_shade02", 49);

        string[] songList = Script.LoadTextAndSplit("def/mediadef");
        var count = 0;

        foreach (var song in songList)
        {
            count++;   //行数カウント

            string[] args = song.Split(',');

            // Only fields 1 to 5 of each line are used, and field 0 is skipped. Each line needs at
            // least six fields, and a non-numeric type makes int.Parse throw.
            btn(int.Parse(args[1]), args[2], args[3], args[4], args[5]);
        }

        scroll.SetAutoBounds(new Rect(25.0f, 100.0f, 695.0f, 620.0f),
                new Rect(0, 50.0f, 0, 50.0f));
        KeyInput.SetAutoOrder(ButtonList.ToArray(), 1, 1, float.MaxValue, float.MaxValue);
        // An empty definition file leaves ButtonList empty, so this index throws.
        key.FirstTarget = ButtonList[0].gameObject;

        scroll.DoScroll(new Vector3(0, 200, 0));

        scrollber = Game.NewGameObject();
        scrollber.name = "scrollber";

        scrollButtons = new Button[3];
        for (int i = 0; i < scrollButtons.Length; i++)
        {

            // With three buttons this gives 0, 0.5 and 1. Because pos is declared inside the loop,
            // each delegate keeps its own value.
            float pos = (float)i / (scrollButtons.Length - 1);

            scrollButtons[i] = Game.NewButton(scrollber_posX, scrollber_posY + 40 * i, "p04", 30);

            scrollButtons[i].OnClicked = delegate () { scrollTo(pos); };
            scrollButtons[i].transform.SetParent(scrollber.transform);
        }
        scrollPosObj = Game.NewSprite(scrollber_posX, scrollber_posY, "p03", 31);
        scrollPosObj.transform.SetParent(scrollber.transform);

        //キーボード操作時のボタンスクロール
        var step = 0;
        if (scrollButtons.Length > 1)
        {
            // The left and right jump equals the button count divided by the gaps between scroll
            // buttons. For example, 10 entries and 3 scroll buttons give a step of 5.
            step = ButtonList.Count / (scrollButtons.Length - 1);
        }
        if (step < 1)
        {
            step = 1;
        }
        // The targets are clamped to the list ends. With 10 entries and a step of 5, button 7 goes
        // right to 9 and left to 2, and the last button gets no Right link.
        for (int i = 0; i < ButtonList.Count; i++)
        {
            int right = Mathf.Min(i + step, ButtonList.Count - 1);
            int left = Mathf.Max(i - step, 0);
            if (right != i)
            {
                ButtonList[i].Right = ButtonList[right].gameObject;
            }
            if (left != i)
            {
                ButtonList[i].Left = ButtonList[left].gameObject;
            }
        }
        key.OnArrowKey = delegate (KeyInput.Direction dir)
        {
            // Focus can move to a button outside the visible area, so the list is centred on it
            // before the cursor is drawn.
            scroll.CenterToObject(key.target.GetComponent<SpriteBase>());
            key.SetCursor(key.target);
        };
        //マウススクロールではマウスボタンが移動先のボタンに乗ってしまっていることがあるので、カーソルを消しておく。
        key.OnScroll = delegate (Vector2 cur, Vector2 delta)
        {
            key.ClearCursor();
        };
        key.ShortcutCancel = back;
        key.SetLayer("UI");
    }

    //メニューボタンとオプションボタンのオブジェクトを作ります。
    void showPlayButton()
    {
        // The buttons are created on the first selection only. Later selections reuse them, and
        // they act on whatever Selected holds when pressed.
        if (Play != null || Stop != null)
        {
            return;
        }
        Play = Game.NewButton(855.0f, 495.0f, "mpb01_off");
        Play.OnClicked = delegate ()
        {    //再生
            if (Selected != null)
            {
                if (Selected.type == 0)
                {    //音のみ
                    SoundController.PlayBGM(Selected.fileName, true);
                }
                else if (Selected.type == 1)
                {    //動画
                    // The scene is hidden and the BGM is stopped while the video plays. The
                    // callback makes the scene active again.
                    sceneObject.SetActive(false);
                    SoundController.StopBGM();
                    System.Action videoPlayEnd = delegate ()
                    {    //動画再生の最後に呼ばれる。
                        sceneObject.SetActive(true);
                    };
                    Game.PlayVideo(Selected.fileName, videoPlayEnd);
                }
            }
        };
        Play.SetPressedImage("mpb01_on");

        Stop = Game.NewButton(855.0f, 575.0f, "mpb02_off");
        Stop.OnClicked = delegate ()
        {    //停止
            SoundController.StopBGM();
        };
        Stop.SetPressedImage("mpb02_on");

        key.ShortcutMenu = Play;
        key.ShortcutOption = Stop;
    }

    /// <summary>
    /// This value is shared across every call to btn, so each new entry sits 80 units below the
    /// last one: 90, 170, 250 and so on.
    /// </summary>
    int y = 0;   //ボタンの縦座標
    void btn(int type, string number, string fileName, string title, string detail)
    {
        string typeName = (type == 0) ? "c07_cl01_off" : "c07_cl02_off";
        Button b = Game.NewButton(60, 90 + y, typeName, 30);
        b.OnClicked = delegate ()
        {
            if (DetailText != null)
            {
                Destroy(DetailText);
            }
            // The entry is found by its number field minus one, not by its position in the file.
            // This only matches when the numbers run 1 to N in file order.
            int lineNum = int.Parse(number) - 1;
            MusicLine line = MusicList[lineNum];
            GameObject txt = Game.NewText(745, 125, 43, line.detail,
                30, new Rect(695, 125, 550, 350));
            DetailText = txt;
            DetailText.transform.parent = sceneObject.transform;

            Selected = line;
            // Every button is reset to its off image first, so only the clicked one stays
            // highlighted.
            foreach (MusicLine item in MusicList)
            {
                GameExtention.SetTexture(item.button.gameObject,
                    (item.type == 0) ? "c07_cl01_off" : "c07_cl02_off");
            }
            GameExtention.SetTexture(b, (line.type == 0) ? "c07_cl01_on" : "c07_cl02_on");
            showPlayButton();
        };
        scroll.Add(b);

        //ボタンの上に置く文字
        GameObject t = Game.NewText(132, 90 + y, 31, number + " " + title, 28,
                new Rect(132, 124, 100, 80), Color.white);
        scroll.Add(t);

        y += 80;  //ボタンの縦スペースを空ける

        MusicLine ml = new MusicLine();
        ml.number = number;
        ml.type = type;
        ml.fileName = fileName;
        ml.button = b;
        ml.detail = detail;
        MusicList.Add(ml);

        ButtonList.Add(b);
    }

    /// <summary>
    /// スクロールバーを指定位置にして、スクロールさせます。
    /// </summary>
    /// <param name="pos">スクロールバーの位置(0:上端 ～ 1:下端)</param>
    public void scrollTo(float pos)
    {
        if (pos < 0) { pos = 0; }
        if (pos > 1) { pos = 1; }
        // The vertical target is a linear blend between yMin and yMax, so a pos of 0.5 scrolls to
        // the midpoint.
        scroll.ScrollToPosition(new Vector2(scroll.xMin, scroll.yMin * (1 - pos) + scroll.yMax * pos));

        //上端移動時
        if (pos == 0)
        {
            key.FirstTarget = ButtonList[0].gameObject;
        }
        //下端移動時
        else if (pos == 1)
        {
            key.FirstTarget = ButtonList[ButtonList.Count - 1].gameObject;
        }
        else
        {
            // For positions between the ends, the button closest in proportion gets focus. For
            // example, 9 entries with a pos of 0.5 focus index 4.
            key.FirstTarget = ButtonList[Mathf.RoundToInt(
                (ButtonList.Count - 1) * pos)].gameObject;
        }
    }

    /// <summary>
    /// scrollBerを更新する関数です
    /// </summary>
    void updateScrollPosObj()
    {
        if (scrollPosObj != null)
        {
            // This is the list's scroll offset normalised to 0 to 1. It is rounded to the nearest
            // scroll-button slot, so with three buttons a pos of 0.3 rounds 0.6 to slot 1 and
            // places the marker at y 370.
            float pos = (scroll.ScrollObject.transform.position.y
                                - scroll.yMin) / (scroll.yMax - scroll.yMin);
            scrollPosObj.setPos(scrollber_posX,
                                    scrollber_posY + 40 * (Mathf.RoundToInt(
                                            (scrollButtons.Length - 1) * pos)), 1, 1);
        }
    }

    /// <summary>
    /// The marker is recalculated every frame, so it follows mouse, key and button scrolling alike.
    /// </summary>
    void Update()
    {
        updateScrollPosObj();
    }
}
