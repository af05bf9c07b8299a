/*
 * Shows the ending list, where unlocked endings become buttons that replay their scene and locked
 * ones show a placeholder. SceneStart first sets global flag 36 once all 25 flags from 11 to 35
 * are set. It then reads "def/endlistdef" into flagList, one entry per line. The first five
 * entries fill a top row, and the next 21 fill a 3 by 7 grid. A single counter c indexes flagList
 * and the three image arrays together. After the automatic key order is set, each row's left and
 * right links are rewritten so that horizontal movement stays within its row. The back button and
 * the cancel shortcut go to TitleSubScene.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class EndlistScene : SceneBase
{
    /// <summary>
    /// These are indexed by the same counter c as flagList. Indices 0 to 4 are the top row and 5 to
    /// 25 are the grid, so all three arrays hold 26 names.
    /// </summary>
    private string[] offImage = new string[] {
        "ui_endlist/el_ss01_off","ui_endlist/el_ss02_off","ui_endlist/el_ss03_off","ui_endlist/el_ss04_off","ui_endlist/el_ss05_off",
        "ui_endlist/el_ic01_off","ui_endlist/el_ic01_off","ui_endlist/el_ic01_off","ui_endlist/el_ic01_off","ui_endlist/el_ic01_off",
        "ui_endlist/el_ic01_off","ui_endlist/el_ic01_off","ui_endlist/el_ic01_off","ui_endlist/el_ic01_off","ui_endlist/el_ic01_off",
        "ui_endlist/el_ic01_off","ui_endlist/el_ic01_off","ui_endlist/el_ic01_off","ui_endlist/el_ic01_off","ui_endlist/el_ic01_off",
        "ui_endlist/el_ic01_off","ui_endlist/el_ic01_off","ui_endlist/el_ic01_off","ui_endlist/el_ic01_off","ui_endlist/el_ic01_off",
        "ui_endlist/el_ic02_off"
    };
    private string[] onImage = new string[] {
        "ui_endlist/el_ss01_on","ui_endlist/el_ss02_on","ui_endlist/el_ss03_on","ui_endlist/el_ss04_on","ui_endlist/el_ss05_on",
        "ui_endlist/el_ic01_on","ui_endlist/el_ic01_on","ui_endlist/el_ic01_on","ui_endlist/el_ic01_on","ui_endlist/el_ic01_on",
        "ui_endlist/el_ic01_on","ui_endlist/el_ic01_on","ui_endlist/el_ic01_on","ui_endlist/el_ic01_on","ui_endlist/el_ic01_on",
        "ui_endlist/el_ic01_on","ui_endlist/el_ic01_on","ui_endlist/el_ic01_on","ui_endlist/el_ic01_on","ui_endlist/el_ic01_on",
        "ui_endlist/el_ic01_on","ui_endlist/el_ic01_on","ui_endlist/el_ic01_on","ui_endlist/el_ic01_on","ui_endlist/el_ic01_on",
        "ui_endlist/el_ic02_on"
    };
    private string[] noImage = new string[] {
        "ui_endlist/el_ss00_off","ui_endlist/el_ss00_off","ui_endlist/el_ss00_off","ui_endlist/el_ss00_off","ui_endlist/el_ss00_off",
        "ui_endlist/el_ic00_off","ui_endlist/el_ic00_off","ui_endlist/el_ic00_off","ui_endlist/el_ic00_off","ui_endlist/el_ic00_off",
        "ui_endlist/el_ic00_off","ui_endlist/el_ic00_off","ui_endlist/el_ic00_off","ui_endlist/el_ic00_off","ui_endlist/el_ic00_off",
        "ui_endlist/el_ic00_off","ui_endlist/el_ic00_off","ui_endlist/el_ic00_off","ui_endlist/el_ic00_off","ui_endlist/el_ic00_off",
        "ui_endlist/el_ic00_off","ui_endlist/el_ic00_off","ui_endlist/el_ic00_off","ui_endlist/el_ic00_off","ui_endlist/el_ic00_off",
        "ui_endlist/el_ic00_off"
    };
    /// <summary>
    /// These are the digit sprites 0 to 9 used to draw the two-digit number on each unlocked grid
    /// cell.
    /// </summary>
    private string[] NumImage = new string[] {
        "ui_endlist/el_no0","ui_endlist/el_no1","ui_endlist/el_no2","ui_endlist/el_no3","ui_endlist/el_no4","ui_endlist/el_no5","ui_endlist/el_no6","ui_endlist/el_no7","ui_endlist/el_no8","ui_endlist/el_no9"
    };

    /// <summary>
    /// This holds one parsed line of the list definition; only id, flag, script and label are
    /// filled in SceneStart.
    /// </summary>
    struct EndList
    {
        internal int id;
        internal int flag;
        internal string script;
        internal string label;
        internal string onImage;
        internal string offImage;
        internal string noImage;
    }

    private List<EndList> flagList = new List<EndList>();

    private bool debug = false;

    private Button back;

    public override void SceneStart()
    {
        base.SceneStart();
        //「セーブデータ読み込みなしでタイトル表示」の状態の場合に
        //このシーンでセーブすると「常識」が解放されない件対応
        SaveData.DefSlot();

        SoundController.PlayBGM(2);
        Game.NewSprite(0, 0, "bg01", 0);
        // The loop covers flags 11 through 35, which is 25 flags, so c reaches 25 only when every
        // one of them is set.
        int c = 0;
        for (int i = 11; i <= 35; i++)
        {
            if (SaveData.GetFlag(FlagType.Global, i))
            {
                c++;
            }
        }
        if (c >= 25)
        {
            SaveData.SetFlag(FlagType.Global, 36, true);
        }

        back = Game.NewButton(10, 10, GameInitialize.PS4BackKeyImageOff, 50);
        back.OnClicked = () =>
        {
            Game.ChangeScene("TitleSubScene");
        };
        back.SetPressedImage(GameInitialize.PS4BackKeyImageOn);



        // Each line is split as "id,flag,script,label". int.Parse throws on a non-numeric field,
        // and at least 26 lines are needed because flagList is read up to index 25.
        string[] lines = Script.LoadTextAndSplit("def/endlistdef");
        foreach (string line in lines)
        {
            var d = line.Split(',');
            EndList end = default(EndList);
            end.id = int.Parse(d[0]);
            end.flag = int.Parse(d[1]);
            end.script = d[2];
            end.label = d[3];
            flagList.Add(end);
        }

        Game.NewSprite_ByCenterXY(
            640, 55, "l05", 50);

        var buttons = new List<Button>();
        var run = new List<Button>();
        var omake = new List<Button>[] { new List<Button>(), new List<Button>(), new List<Button>() };
        c = 0;
        // Top-row x is 140 + 250 * i, so i = 4 gives 1140, all at y 190.
        for (int i = 0; i < 5; i++)
        {
            EndList end = flagList[c];
            float x = 140 + 250 * i;
            float y = 190;
            if (SaveData.GetFlag(FlagType.Global, end.flag))
            {
                Button but = Game.NewButton_ByCenterXY(
                        x, y,
                        offImage[c],
                        20
                );
                but.SetPressedImage(onImage[c]);
                // end is a fresh struct copy in each iteration, so each button's closure keeps its
                // own script and label.
                but.OnClicked = () =>
                {
                    MainScene.StartMain(end.script, end.label, false, true);
                };
                run.Add(but);
            }
            else
            {
                Game.NewSprite_ByCenterXY(x, y, noImage[c], 20);
            }
            c++;
        }
        // Top-row buttons are added first, so the initial cursor target is the first unlocked
        // top-row entry when one exists.
        buttons.AddRange(run);
        // c continues from 5 to 25 here. Cells sit at x = 130 + 170 * j and y = 335 + 140 * i.
        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 7; j++)
            {
                EndList end = flagList[c];
                float x = 130 + (170 * j);
                float y = 335 + (140 * i);
                if (SaveData.GetFlag(FlagType.Global, end.flag))
                {
                    Button but = Game.NewButton_ByCenterXY(
                                x, y, offImage[c], 40);
                    but.SetPressedImage(onImage[c]);
                    but.OnClicked = () =>
                    {
                        MainScene.StartMain(end.script, end.label, false, true);
                    };
                    omake[i].Add(but);
                    // The shown number is c - 4, so the first grid cell shows 01 and the last
                    // shows 21. For example, c = 17 gives 13, which is drawn as the tens digit 1
                    // and the ones digit 3.
                    int number = (c - 4) / 10;
                    int number2 = (c - 4) % 10;
                    // The digits are parented to the button, so they follow its transform.
                    Game.NewSprite_ByCenterXY(x - 16, y, NumImage[number], 41).transform.parent = but.transform;
                    Game.NewSprite_ByCenterXY(x + 16, y, NumImage[number2], 41).transform.parent = but.transform;
                }
                else
                {
                    Game.NewSprite_ByCenterXY(x, y, noImage[c], 40);
                }
                c++;
            }
            buttons.AddRange(omake[i]);
        }
        // The automatic order covers all unlocked buttons; the loops below then replace their Left
        // and Right links.
        KeyInput.SetAutoOrder(buttons.ToArray(), 1, 1);
        if (buttons.Count > 0)
        {
            key.FirstTarget = buttons[0].gameObject;
        }
        // Links join only neighbouring unlocked buttons in the same list, so locked cells are
        // skipped. The row ends get null so the cursor does not leave the row sideways.
        for (int i = 0; i < run.Count; i++)
        {
            int Rightnum = i + 1;
            int Leftnum = i - 1;
            if (0 <= Rightnum && Rightnum < run.Count)
            {
                run[i].Right = run[Rightnum].gameObject;
            }
            else
            {
                run[i].Right = null;
            }

            if (0 <= Leftnum && Leftnum < run.Count)
            {
                run[i].Left = run[Leftnum].gameObject;
            }
            else
            {
                run[i].Left = null;
            }
        }
        for (int i = 0; i < omake.Length; i++)
        {
            for (int j = 0; j < omake[i].Count; j++)
            {
                int Rightnum = j + 1;
                int Leftnum = j - 1;
                if (0 <= Rightnum && Rightnum < omake[i].Count)
                {
                    omake[i][j].Right = omake[i][Rightnum].gameObject;
                }
                else
                {
                    omake[i][j].Right = null;
                }

                if (0 <= Leftnum && Leftnum < omake[i].Count)
                {
                    omake[i][j].Left = omake[i][Leftnum].gameObject;
                }
                else
                {
                    omake[i][j].Left = null;
                }
            }
        }
        // The cancel key triggers the back button.
        key.ShortcutCancel = back;
    }

    void Update()
    {
    }

    /// <summary>
    /// This stops the BGM and then starts GameInitialize.EndlistScript at the given label.
    /// </summary>
    void Jump(string flag)
    {
        SoundController.StopBGM();
        MainScene.StartMain(GameInitialize.EndlistScript, flag, false, true);
    }
}
