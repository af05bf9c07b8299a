/*
 * Lists five extra scenarios as buttons and shows the chosen one's description with a read button.
 * The arrays extraTitle, extraBody and extraScript are parallel, indexed 0 to 4. Each click
 * replaces the single description text and the single read button held in bodyText and ReadButton.
 * It also highlights the clicked entry and rebuilds the key order so the new read button can be
 * reached. The read button starts the scenario through MainScene.StartMain. The back button and
 * the cancel shortcut return to TitleScene.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ExtraScene : SceneBase
{
    private GameObject bodyText;
    private List<Button> ExtraButtons = new List<Button>();
    private Button ReadButton;
    private readonly string[] extraTitle = new string[]
    {
        "第一次的，女生会。@n～大小姐和大家的星期日～",
        "　　志乃×亚须！@n～山王机械店的攻防战～",
        "　　All is Vain@n～黑幕视角下的DMLC～",
        "　　往事『仓姬缘起』@n～某破解僧的故事～",
        "　　　　黑山羊之夜@n～牧场、家畜与恶魔～"
    };

    private readonly string[] extraBody = new string[]
    {
        "剧透等级：★★☆@n　完整收录了4月22日举行@n　的女生会情形！@n　天马行空的天然冷系主人公@n　有笑有危机有福利的一天。@n　请尽情享受！ ",
        "剧透等级：★☆☆@n　本篇故事稍早时，以严和市@n　为舞台，描写了『志乃歌偷@n　拍事件』前因后果的Side@n　Story。@n　志乃歌和亚须贺的小学・初@n　中时期的秘密故事也会揭露。 ",
        "剧透等级：★★★@n　能窥见死亡竞赛恋爱喜剧黑@n　幕的阴谋与苦恼的禁忌插曲。@n　强烈建议通关真结局后阅览。@n　不知为何那孩子也会大量出@n　演！",
        "剧透等级：★★☆@n　百年前发生的事情记录。@n　以时代小说风格描写成为死@n　亡竞赛恋爱喜剧间接原因的@n　某件事，以及某血亲被引导@n　至美笹木之地的缘由。",
        "剧透等级：★★★@n　强强强强烈建议の@n　通关真结局后阅览。@n　对在意副标题，及想更了解@n　“那个”世界的玩家们来说，@n　这是窥探一二的机会。",
    };
    private readonly string[] extraScript = new string[]
    {
        "scenario_a01",
        "scenario_a02",
        "scenario_a03",
        "scenario_a04",
        "scenario_a05"
    };

    public override void SceneStart()
    {
        Game.NewSprite(0, 0, "menu_back", 0);
        Button back = Game.NewButton(10, 0, GameInitialize.PS4BackKeyImageOff, 10);
        back.OnClicked = () =>
        {
            Game.ReturnScene("TitleScene");
        };
        back.SetPressedImage(GameInitialize.PS4BackKeyImageOn);
        Game.NewSprite(440, 0, "l12", 20);
        // The buttons sit 100 apart starting at y 120, at 120, 220 and so on up to 520. Every one
        // is enabled and has an empty item id.
        for (int i = 0; i < 5; i++)
        {
            button(160, 120 + i * 100, extraTitle[i], extraBody[i], extraScript[i], "", true);
        }
        // This is a half-transparent black panel at 670,130 placed behind the description text.
        SpriteBase body = Game.NewSprite(670, 130, "black", 30);
        body.Scale(new Vector3(27.5f, 25.625f, 1));
        body.gameObject.SetAlpha(0.5f);
        KeyInput.SetAutoOrder(ExtraButtons.ToArray(), 1, 1);
        // Index 0 exists because the loop above always adds five buttons.
        key.FirstTarget = ExtraButtons[0].gameObject;
        key.ShortcutCancel = back;
    }
    void Update()
    {
    }

    void button(int x, int y, string title, string body, string script, string itemId, bool enabled)
    {
        Button but = Game.NewButton(x, y, "c04_off", 20, title, true, 28);
        ExtraButtons.Add(but);

        float height = but.GetComponent<Renderer>().bounds.size.y;
        but.OnClicked = () =>
        {
            // The previous text and read button are destroyed first, so only one of each exists at
            // a time.
            if (bodyText != null)
            {
                UnityEngine.Object.Destroy(bodyText);
            }
            bodyText = Game.NewText(
                670,
                130,
                31,
                body,
                24,
                new Rect(670 + 10, 130, 440, 410),
                Color.white,
                Game.TextAlign.Center);


            if (ReadButton != null)
            {
                UnityEngine.Object.Destroy(ReadButton.gameObject);
            }

            ReadButton = Game.NewButton(
                670 + 110,
                550,
                enabled ? "c03b_off" : "c03a_off",
                30
            );

            // enabled is captured per entry; a disabled entry shows the c03a images and its read
            // button does nothing.
            ReadButton.OnClicked = () =>
            {
                if (enabled)
                {
                    // The script name is passed as both file and label, so each scenario starts at
                    // a label named like its file.
                    MainScene.StartMain(script, script, false, false);
                }
            };
            ReadButton.SetPressedImage(enabled ? "c03b_on" : "c03a_on");





            // Every entry is reset to the off texture before the clicked one is lit.
            foreach (Button bu in ExtraButtons)
            {
                bu.SetTexture("c04_off");
            }

            but.SetTexture("c04_on");


            // The read button is a new object after each click, so the key order is rebuilt with
            // it placed after the list.
            var buttons = new List<Button>();
            buttons.AddRange(ExtraButtons);
            buttons.Add(ReadButton);
            KeyInput.SetAutoOrder(buttons.ToArray(), 1, 1);

            key.SetCursor(but.gameObject, false);
        };
    }
}
