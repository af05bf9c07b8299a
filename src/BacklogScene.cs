/*
 * Shows the backlog as an overlay scene. On start it raises the game layer, dims the screen and
 * wires a back button, which is also the cancel shortcut, to Remove. ShowLog stacks one text
 * object per log entry in a Scroll, adds a voice replay button to entries that have a voice, and
 * gives the arrow keys a selected index that drives scrolling and the cursor. A column of page
 * buttons built by setScrollBar jumps to proportional positions through scrollTo, and Update keeps
 * a marker sprite on the button nearest the current scroll offset. Remove lowers the layer, tells
 * the main scene and returns to it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class BacklogScene : SceneBase
{
    public override void SceneStart()
    {
        base.SceneStart();

        // The matching decrement is in Remove, so each start must be paired with one Remove.
        Game.Layer++;
        SceneManager.SetActiveScene(SceneManager.GetSceneByName("BacklogScene"));

        // The dimmer is a button scaled up and set to 75% alpha.
        black = Game.NewButton(0f, 0f, "black", 20f, null, true, 32, default(Color));
        black.Scale(new Vector3(80f, 45f, 1f));
        black.gameObject.SetAlpha(0.75f);
        close = Game.NewButton(0f, 0f, GameInitialize.PS4BackKeyImageOff, 100f, null, true, 32, default(Color));
        close.OnClicked = delegate ()
        {
            Remove();
        };
        close.SetPressedImage(GameInitialize.PS4BackKeyImageOn, "");
        // The cancel key triggers the same Remove as clicking the close button.
        key.ShortcutCancel = close;

        // ShowLog adds every entry to this Scroll, so SceneStart must run before ShowLog.
        scroll = gameObject.AddComponent<Scroll>();
    }

    private void Update()
    {
        // The cursor is set again every frame, so the target chosen by the arrow handler stays
        // highlighted.
        if (key.target != null)
        {
            key.SetCursor(key.target, false);
        }

        updateScrollPosObj();
    }

    public void ShowLog(MainScene.BackLog[] list, MainScene main)
    {
        this.main = main;

        // An empty list returns before the key handlers and the page buttons are set up, so the
        // arrow handler, which indexes LogList, is never installed.
        if (list.Length == 0)
        {
            return;
        }

        int index = 0;
        int vIndex = 0;
        // num is the running y. Each entry takes its text height plus a 120 gap. With heights 60
        // and 90, the first spans 80–140 (PosY 110) and the second spans 260–350 (PosY 305).
        int num = 80;

        foreach (MainScene.BackLog log in list)
        {
            Log log2 = new Log();
            this.LogList.Add(log2);
            int num2 = num;
            // TrimEnd with an empty array removes trailing whitespace.
            string str = log.message.TrimEnd(new char[0]);
            GameObject gameObject = Game.NewText(300, num, 30, str, 28, default(Rect), log.color, Game.TextAlign.None);
            this.scroll.Add(gameObject);
            int num3 = (int)gameObject.Height();
            index++;
            this.yMax += num3;
            num += num3;
            log2.TextSprite = gameObject;
            if ("" != log.voice && log.voice != null)
            {
                // vIndex advances for every entry, voiced or not, so this copy equals the entry's
                // index in list and each delegate keeps its own value.
                int voiceCount = vIndex;
                Button button = Game.NewButton(230, (num + num2) / 2 - 30, "log_vo_off", 30, null, true, 32, default(Color));

                button.OnClicked = delegate ()
                {
                    // The voice string must hold a '|' so that s[1] exists.
                    string[] s = list[voiceCount].voice.Split('|');
                    int vv = list[voiceCount].voiceEffect;
                    controller.sound.SoundEffect("Voice", vv);
                    SoundController.PlayVoice(s[0], s[1], null);

                };

                button.SetPressedImage("log_vo_on", "");
                this.scroll.Add(button);
                log2.VoiceButton = button;
            }
            // PosY is the midpoint of the text's vertical span, and every scroll target subtracts
            // 360 from it.
            log2.PosY = (num + num2) / 2;
            index++;
            vIndex++;
            num += 120;
            this.yMax += 120;
        }

        this.yMax -= 360;
        this.yMin -= 360;

        key.OnScroll = delegate (Vector2 cur, Vector2 delta)
        {
            key.ClearCursor(null);
        };

        key.OnArrowKey = delegate (KeyInput.Direction d)
        {
            if (d == KeyInput.Direction.Down)
            {
                IndexCount++;
            }
            else if (d == KeyInput.Direction.Up)
            {
                IndexCount--;
            }
            else if (d == KeyInput.Direction.Right)
            {
                // Right moves one page step. With 5 buttons and pos 0.5: round(2) + 1 = 3, and 3/4
                // = 0.75 goes to scrollTo.
                float pos = (scroll.ScrollObject.transform.position.y - scroll.yMin) / (scroll.yMax - scroll.yMin);
                float dir = (float)(Mathf.RoundToInt(((scrollButtons.Length - 1) * pos)) + 1) / (float)(scrollButtons.Length - 1);
                scrollTo(dir);
            }
            else if (d == KeyInput.Direction.Left)
            {
                float pos = (scroll.ScrollObject.transform.position.y - scroll.yMin) / (scroll.yMax - scroll.yMin);
                float dir = (float)(Mathf.RoundToInt(((scrollButtons.Length - 1) * pos)) - 1) / (float)(scrollButtons.Length - 1);
                scrollTo(dir);
            }
            // Up and Down can step past either end, so the index is clamped before LogList is
            // read.
            if (IndexCount < 0)
            {
                IndexCount = 0;
            }
            else if (IndexCount >= LogList.Count)
            {
                IndexCount = LogList.Count - 1;
            }
            
            scrollY = LogList[IndexCount].PosY - 360;

            scroll.ScrollToPosition(new Vector2(0, scrollY));

            if (LogList[IndexCount].VoiceButton != null)
            {
                key.target = LogList[IndexCount].VoiceButton.gameObject;
                key.SetCursor(key.target, false);
            }
            else
            {
                key.ClearCursor(null);
            }
        };

        // The view opens on the last entry.
        IndexCount = LogList.Count - 1;

        scrollY = LogList[IndexCount].PosY - 360;

        scroll.DoScroll(new Vector3());
        key.SetLayer("UI");

        scroll.SetAutoBounds(new Rect(400, 0, 880, 720), new Rect(0, 200, 0, 200));
        scroll.DoScroll(new Vector3(0,-scrollY,0));

        // Page count is ceil((range + 320) / 720), capped at 10. A range of 1800 gives ceil(2.94)
        // = 3 buttons.
        setScrollBar(Mathf.Min(Mathf.CeilToInt((scroll.yMax - scroll.yMin + 320) / 720),10));

        updateScrollPosObj();
    }

    private void setScrollBar(int num)
    {
        if (scrollber == null)
        {
            scrollber = Game.NewGameObject();
            scrollber.name = "scrollber";
        } 
        if(scrollButtons != null)
        {
            foreach (var i in scrollButtons)
            {
                if (i != null) UnityEngine.Object.Destroy(i.gameObject);
            }
            scrollButtons = null;
        }
        
        // Buttons sit 40 apart, and each missing button moves the start down 20, which centres the
        // column. For 3 buttons the y values are 300, 340 and 380.
        scrollber_posY = 160 + 20 * (10-num);
        scrollButtons = new Button[num];
        for (int i = 0; i < scrollButtons.Length; i++)
        {
            scrollButtons[i] = Game.NewButton(scrollber_posX, scrollber_posY + 40 * i, "p04", 30, null, true, 32, default(Color));
            // A single button gets no handler, since i / (n - 1) would divide by zero.
            if (scrollButtons.Length > 1)
            {
                float pos = (float)i / (scrollButtons.Length - 1);
                scrollButtons[i].OnClicked = delegate()
                {
                    scrollTo(pos);
                };
            }
            scrollButtons[i].transform.SetParent(scrollber.transform);
        }

        // The marker is created once and kept when the buttons are rebuilt.
        if(scrollPosObj == null)
        {
            scrollPosObj = Game.NewSprite(scrollber_posX, scrollber_posY, "p03", 31);
            scrollPosObj.transform.SetParent(scrollber.transform);
        }
    }

    /// <summary>
    /// Maps a 0–1 fraction to a log index, clamping at the ends. With 11 entries, 0.75 gives
    /// RoundToInt(7.5) = 8.
    /// </summary>
    public void scrollTo(float pos)
    {
        if (pos <= 0)
        {
            IndexCount = 0;
        }
        else if (pos >= 1)
        {
            IndexCount = LogList.Count - 1;
        }
        else
        {
            IndexCount = Mathf.RoundToInt((LogList.Count - 1) * pos);
        }

        scrollY = LogList[IndexCount].PosY - 360;

        scroll.ScrollToPosition(new Vector2(0, scrollY));
    }


    void updateScrollPosObj()
    {
        if(scrollPosObj != null)
        {
            // The marker snaps to the nearest button: the scroll fraction times (n - 1), rounded,
            // times 40.
            float pos = (scroll.ScrollObject.transform.position.y - scroll.yMin) / (scroll.yMax - scroll.yMin);
            scrollPosObj.setPos(scrollber_posX, scrollber_posY + 40 * Mathf.RoundToInt((scrollButtons.Length - 1) * pos), 1f, 1f);
        }
    }

    public void Remove()
    {
        Game.Layer--;
        // Uses the main scene stored by ShowLog.
        this.main.BacklogClosed();

        Game.ReturnScene("MainScene", true);
    }

    private List<Log> LogList = new List<Log>();
    /// <summary>
    /// Holds one log entry: its text object, a voice button that stays null when the entry has no
    /// voice, and its vertical centre.
    /// </summary>
    private class Log
    {
        public GameObject TextSprite;
        public Button VoiceButton;
        public int PosY;
    }

    private Button close;
    private Button black;
    private MainScene main;
    private int yMin;
    private int yMax;
    private float scrollY;
    private int IndexCount;


    private Scroll scroll;

    private GameObject scrollber;
    private SpriteBase scrollPosObj;

    private float scrollber_posX = 1200.0f;
    private float scrollber_posY = 160.0f;

    private Button[] scrollButtons;

}
