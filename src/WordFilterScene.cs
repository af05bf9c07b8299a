/*
 * Overlay that lists the values one filter slot of the word list can take and writes the chosen
 * value into WordOptionScene.CurrentFilter before returning. WordOptionScene opens it and only
 * then calls SetWordScene from a scene-change task, so the coroutine started in SceneStart waits
 * for both references before it builds anything. The first entry clears the slot; the others come
 * from that slot's condition words.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public sealed class WordFilterScene : SceneBase
{
    private Scroll scroll;
    private WordScene wordScene;
    private WordOptionScene wordOptionScene;
    private int index;

    /// <summary>
    /// filterIndex selects both the FilterList entry to read and the CurrentFilter slot to write;
    /// nothing is built until this has been called.
    /// </summary>
    public void SetWordScene(WordScene w, WordOptionScene wo, int filterIndex)
    {
        this.wordScene = w;
        this.wordOptionScene = wo;
        this.index = filterIndex;
    }
    IEnumerator WordFitlerStart()
    {
        yield return new WaitWhile(() => wordScene == null);
        yield return new WaitWhile(() => wordOptionScene == null);

        scroll = gameObject.AddComponent<Scroll>();
        var back = Game.NewButton(20f, 10f, GameInitialize.PS4BackKeyImageOff, 30f, null, true);
        back.SetPressedImage(GameInitialize.PS4BackKeyImageOn);
        back.OnClicked = () =>
        {
            Game.ReturnScene();
        };
        var sp = Game.NewSprite(0, 0, "black", 0f);
        sp.Scale(new Vector2(80, 45));
        sp.gameObject.SetAlpha(0.5f);

        var backBanner02 = Game.NewSprite(295f, 0f, "as_back_02");

        var list = new List<Button>();

        // Writes "" rather than null: in WordOptionScene null means the slot has no button, while
        // "" means it is shown but unfiltered.
        var b = Game.NewButton(348, 20, "ch_b_off", 2f, "无筛选");
        b.OnClicked = () =>
        {
            wordOptionScene.CurrentFilter[index] = "";
            Game.ReturnScene();
        };
        scroll.Add(b);
        list.Add(b);

        WordScene.Filter wf = wordScene.FilterList[index];
        var j = 0;

        // Only words whose ConditionList value is nonzero get a button. j counts only those, so
        // buttons sit 80 apart with no gaps; the first one is at y 100, below the clear entry at
        // 20.
        for (int i = 0; i < wf.condition.Count; i++)
        {
            // Declared inside the loop, so each click handler captures its own word.
            string word = wf.condition[i];

            if (wordScene.ConditionList[word] != 0)
            {
                b = Game.NewButton(348, 20 + (80 * j) + 80, "ch_b_off", 2f, word);
                b.OnClicked = () =>
                {
                    wordOptionScene.CurrentFilter[index] = word;
                    Game.ReturnScene();
                };
                scroll.Add(b);
                list.Add(b);
                j++;
            }
        }
        scroll.SetAutoBounds(new Rect(295, 0, 676, 680));

        key.ShortcutCancel = back;

        KeyInput.SetAutoOrder(list.ToArray(), 1f);
        key.FirstTarget = list[0].gameObject;

        // On every arrow move the scroll centers the new target before the cursor is redrawn over
        // it.
        key.OnArrowKey = (KeyInput.Direction dir) =>
        {
            scroll.CenterToObject(key.target.GetComponent<SpriteBase>());
            key.SetCursor(key.target);
        };
    }

    public override void SceneStart()
    {
        StartCoroutine(WordFitlerStart());
    }

    void Update()
    {
    }
}
