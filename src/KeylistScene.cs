/*
 * Builds a scrollable list of 20 key entries from script/keylist. Each row's title comes from the
 * second column and its body from the third, and a row is unlocked by the global save flag whose
 * number equals its 1-based row id. Locked rows get an overlay sprite and no title, and clicking
 * them does nothing. Clicking an unlocked row replaces the body text panel and highlights that
 * row. Arrow-key moves recentre the scroll view on the targeted row.
 */
using System.Collections.Generic;
using UnityEngine;

public class KeylistScene : SceneBase
{

    List<Button> KeylistButtons = new List<Button>();

    GameObject TextSprite;

    Scroll scroll;
    /// <summary>
    /// Y position for the next row; Button advances it by 100 per row.
    /// </summary>
    int py = 120;
    float scrollY = 0;
    float yMax;
    float yMin;


    public override void SceneStart()
    {
        base.SceneStart();

        scroll = gameObject.AddComponent<Scroll>();

        string linestr = Resources.Load<TextAsset>("script/keylist").text;
        List<string> titleList = new List<string>();
        List<string> bodyList = new List<string>();

        // Splits on CRLF only, and each line must have at least three comma-separated fields; the
        // first field is not read.
        List<string> lines = new List<string>(linestr.Split(new string[] { "\r\n" }, System.StringSplitOptions.None));

        foreach (string l in lines)
        {
            string[] line = l.Split(',');
            titleList.Add(line[1]);
            bodyList.Add(line[2]);
        }

        Game.NewSprite(0, 0, "menu_back", 1);
        Game.NewButton(0, 0, "opt_back_shade01", 49).Scale(new Vector3(1.0f, 0.5f, 1.0f));

        var tex = Resources.Load<Sprite>("l10");
        Game.NewSprite(440, 0, "l10", 50);

        Button key_back = Game.NewButton(10, 10, GameInitialize.PS4BackKeyImageOff, 50);
        key_back.OnClicked = () => { Game.ReturnScene(); };
        key_back.SetPressedImage(GameInitialize.PS4BackKeyImageOn);

        SpriteBase sp = Game.NewSprite(670, 130, "black", 49);
        sp.Scale(new Vector3(28.125f, 33.75f, 1f));
        GameExtention.SetAlpha(sp.gameObject, 0.5f);

        // Needs at least 20 parsed lines, because row i reads entry i − 1.
        for (int i = 1; i <= 20; i++)
        {
            Button(i, titleList[i - 1], bodyList[i - 1]);
        }
        key.OnScroll = (pos, dif) => { key.ClearCursor(); };
        key.ShortcutCancel = key_back;
        key.OnArrowKey = (d) =>
        {
            Button target = key.target.GetComponent<Button>();
            int index = 0;

            for (index = 0; index < KeylistButtons.Count; ++index)
            {
                if (target == KeylistButtons[index])
                {
                    break;
                }
            }
            // Target row offset from the view centre: row index 3 gives 3·100 + 120 − 360 = 60.
            scrollY = index * 100 + 120 - 360;
            key.SetCursor(key.target);

            scroll.CenterToObject(key.target.GetComponent<SpriteBase>());
        };

        KeyInput.SetAutoOrder(KeylistButtons.ToArray(), 1, 1, float.MaxValue, float.MaxValue);

        key.FirstTarget = KeylistButtons[0].gameObject;
        key.SetLayer("Default", Game.Layer + 1);

        yMax = 1460;
        yMin = 0;
        scroll.SetAutoBounds(new Rect(670, 130, 450, 540));
    }

    /// <summary>
    /// Creates one row, parents its pieces under a named group added to the scroll, and returns
    /// those pieces.
    /// </summary>
    List<GameObject> Button(int id, string title, string body)
    {
        List<GameObject> lst = new List<GameObject>();
        GameObject group = new GameObject();
        group.name = "Button" + id;

        Button btn = Game.NewButton(160, py, "c04_off", 19);
        btn.OnClicked = () =>
        {
            if (!SaveData.GetFlag(FlagType.Global, id))
            {
                return;
            }
            if (TextSprite != null)
            {
                // The previous body text is removed at once so only one panel is shown.
                GameObject.DestroyImmediate(TextSprite);
            }
            TextSprite = Game.NewText(680, 130, 55, body, 24, new Rect(670, 130, 430, 540), UnityEngine.Color.white, Game.TextAlign.Left);

            // Resets every row to the off texture, then marks only the clicked one on.
            foreach (Button b in KeylistButtons)
            {
                GameExtention.SetTexture(b, "c04_off");
            }

            GameExtention.SetTexture(btn, "c04_on");

        };
        lst.Add(btn.gameObject);
        KeylistButtons.Add(btn);
        if (!SaveData.GetFlag(FlagType.Global, id))
        {
            SpriteBase nonNumSB = Game.NewSprite(378, py + 18, "select_e01", 25);
            lst.Add(nonNumSB.gameObject);
        }

        lst.AddRange(keySprite(185, py + 25, id));
        if (SaveData.GetFlag(FlagType.Global, id))
        {
            GameObject titleText = Game.NewText(260, py, 30, title, 30, new Rect(260, py, 320, 100), Color.white, Game.TextAlign.Center);
            lst.Add(titleText);
        }
        py += 100;
        foreach (GameObject o in lst)
        {
            o.transform.parent = group.transform;
        }

        scroll.Add(group);

        return lst;
    }


    /// <summary>
    /// Draws a two-digit key number over a badge sprite: id 7 uses chrt_el0 and chrt_el7, so values
    /// above 99 have no matching tens sprite.
    /// </summary>
    List<GameObject> keySprite(int x, int y, int number)
    {
        List<GameObject> lst = new List<GameObject>();

        SpriteBase keySB = Game.NewSprite(x, y, "chrt_element06a", 20);
        lst.Add(keySB.gameObject);
        keySB = Game.NewSprite(x + 11, y + 6, "chrt_el" + (number / 10), 21);
        lst.Add(keySB.gameObject);
        keySB = Game.NewSprite(x + 25, y + 6, "chrt_el" + (number % 10), 21);
        lst.Add(keySB.gameObject);

        return lst;
    }
}
