/*
 * Shows an unlockable character gallery: SceneStart reads def/chardef into 45 slot lists and draws
 * a 5×3 thumbnail grid per page. A slot appears only if at least one of its records has its global
 * save flag set. Clicking a thumbnail opens an overlay rooted at Sub, where a sub-indicator pages
 * through that slot's unlocked records and HeroinePage rebuilds the detail view. End closes the
 * overlay first and leaves the scene only on a second cancel. OpenHeroinScene loads the scene
 * additively and then runs OpenHeroin to jump straight to one record by id.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;

public class HeroineScene : SceneBase
{
    /// <summary>
    /// One parsed chardef row: num is the grid slot, flag is the global save flag that unlocks it,
    /// and id ranks records that share a slot.
    /// </summary>
    private struct Heroine
    {
        internal int num;
        internal int id;
        internal int flag;
        internal string thumb;
        internal string image;
        internal string background;
        internal int x; // image position
        internal int y; // image position
        internal string name;
        internal string detail;
    };
    /// <summary>
    /// One list per grid slot, indexed by num; a slot may hold several records.
    /// </summary>
    private List<List<Heroine>> CharaDef = new List<List<Heroine>>();

    /// <summary>
    /// Everything ChangePage draws on the grid, kept so the next page change can destroy it.
    /// </summary>
    private List<SpriteBase> buttonList = new List<SpriteBase>();
    /// <summary>
    /// Only the clickable thumbnails, used for cursor ordering; locked placeholders are left out.
    /// </summary>
    private List<Button> targetButton = new List<Button>();
    /// <summary>
    /// Unlocked records of the slot open in the overlay; a sub-indicator page number indexes this
    /// list.
    /// </summary>
    private List<Heroine> HeroinPageList;

    /// <summary>
    /// Root of the detail overlay; while it is non-null the overlay counts as open.
    /// </summary>
    private GameObject Sub;
    private GameObject SubPage;
    private int pageMax = 1;

    /// <summary>
    /// Indexed by thumbnail page, so it has one title per page of 15 slots.
    /// </summary>
    private readonly string[] PageTitle =
    {
        "sh_03a_l01",
        "sh_03a_l02",
        "sh_03a_l03",
    };

    private GameObject PageTitleImage = null;
    private PageIndicator indicator, subIndicator;

    private IEnumerator OpenHeroin(string str)
    {
        int id = int.Parse(str);
        // Waits until SceneStart has created the slot lists before searching them.
        yield return new WaitWhile(() => CharaDef.Count == 0);
        for (int i = 0; i < CharaDef.Count; ++i)
        {
            List<Heroine> l = CharaDef[i];
            for (int j = 0; j < l.Count; ++j)
            {
                Heroine h = l[j];
                // A record that matches the id but whose flag is still locked is skipped.
                if (h.id == id && SaveData.GetFlag(FlagType.Global, h.flag))
                {
                    ShowHeroine(l);
                    HeroinePage(h);
                    // The outer loop index is the slot number, so i / 15 gives its thumbnail page;
                    // the sub-indicator only counts unlocked records, so h's page is its place
                    // among them.
                    indicator.SetPage(i / 15);
                    subIndicator.SetPage(HeroinPageList.IndexOf(h));
                }
            }
        }
    }

    public override void SceneStart()
    {
        Game.NewSprite(0, 0, "bg01", 0, false, false, true);
        Button back = Game.NewButton(10, 10, GameInitialize.PS4BackKeyImageOff, 200);
        back.OnClicked = () => End();
        back.SetPressedImage(GameInitialize.PS4BackKeyImageOn);

        key.ShortcutCancel = back;

        string[] line = Script.LoadTextAndSplit("def/chardef");

        // 45 slots at 15 per page give three grid pages.
        int count = 45;
        for (int i = 0; i < count; ++i)
        {
            List<Heroine> lst = new List<Heroine>();
            CharaDef.Add(lst);
        }
        foreach (string l in line)
        {
            Heroine h = default(Heroine);
            string[] buf = l.Split(',');
            h.id = int.Parse(buf[0]);
            h.flag = int.Parse(buf[1]);
            // The first character of the third column is dropped before parsing, and the result
            // must be 0–44 to index CharaDef.
            h.num = int.Parse(buf[2].Substring(1));
            h.thumb = buf[3];
            h.background = buf[4];
            h.image = buf[5];
            h.name = buf[6];
            h.detail = buf[7];
            CharaDef[h.num].Add(h);

            if (SaveData.GetFlag(FlagType.Global, h.flag))
            {
                // The tiny addend rounds an exact multiple up: num 15 gives 1.000001, which
                // becomes 2 pages, while num 14 gives 1 page.
                if (System.Math.Ceiling(h.num / (float)15 + 0.000001f) > pageMax)
                {
                    pageMax = (int)System.Math.Ceiling(h.num / (float)15 + 0.000001f);
                }
            }
        }

        // The indicator does not exist yet, so this first call draws page 0.
        ChangePage();

        indicator = PageIndicator.NewPageIndicator(key, pageMax, 30);
        indicator.OnChangePage = (i) => ChangePage();
    }

    private void ChangePage()
    {
        int page = 0;
        if(indicator)
            page = indicator.Page;

        foreach (SpriteBase sp in buttonList)
        {
            Destroy(sp.gameObject);
        }
        buttonList.Clear();
        targetButton.Clear();
        key.ClearCursor();

        if (PageTitleImage != null)
        {
            Destroy(PageTitleImage);
        }
        PageTitleImage = Game.NewSprite(440, 10, PageTitle[page], 50).gameObject;

        int heroinCnt = page * 15;

        for (int i = 0; i < 15; ++i)
        {
            List<Heroine> lst = CharaDef[i + heroinCnt];
            if (lst.Count == 0)
            {
                continue;
            }
            // Slot i on a page maps to a 5-wide, 3-high grid; i = 7 gives column 2, row 1, drawn
            // at (520, 295).
            int x = i % 5;
            int y = (i / 5) % 3;

            bool flg = false;
            int num = 0;
            int id = -1;
            // Among unlocked records, the one with the highest id supplies the thumbnail.
            for (int j = 0; j < lst.Count; ++j)
            {
                Heroine h = lst[j];
                if (SaveData.GetFlag(FlagType.Global, h.flag))
                {
                    flg = true;
                    if (id < h.id)
                    {
                        num = j;
                        id = h.id;
                    }
                }
            }

            if (flg)
            {
                Button thBtn = Game.NewButton(40 + 240 * x, 125 + 170 * y, lst[num].thumb, 30);
                thBtn.OnClicked = () => ShowHeroine(lst);
                buttonList.Add(thBtn);
                targetButton.Add(thBtn);
            }
            else
            {
                // A slot with only locked records shows a non-clickable placeholder.
                SpriteBase sp = Game.NewSprite(40 + 240 * x, 125 + 170 * y, "movement/000_non", 30, false, false, true);
                buttonList.Add(sp);
            }
        }

        if (targetButton.Count > 0)
        {
            // Cursor order and the first target are set only when the page has a clickable
            // thumbnail.
            KeyInput.SetAutoOrder(targetButton.ToArray(), 1f, 1f, float.MaxValue, float.MaxValue);
            key.FirstTarget = targetButton[0].gameObject;
        }
    }

    private void ShowHeroine(List<Heroine> list)
    {
        // Ignores clicks while an overlay is already open.
        if (Sub != null)
        {
            return;
        }

        List<Heroine> table = new List<Heroine>();
        for (int i = 0; i < list.Count; ++i)
        {
            if (SaveData.GetFlag(FlagType.Global, list[i].flag))
            {
                table.Add(list[i]);
            }
        }
        // Does nothing if no record in the slot is unlocked.
        if (table.Count <= 0)
        {
            return;
        }

        Sub = Game.NewGameObject();
        HeroinPageList = table;
        SpriteBase base_sp = Game.NewSprite(530, 40, "f03", 110);
        base_sp.transform.parent = Sub.transform;
        // Full-screen empty button parented to the overlay, so it is destroyed with it.
        Button btn = Game.NewEmptyButton(0, 0, 1280, 720, 100);
        btn.gameObject.transform.parent = Sub.transform;

        // Grid cursor input is turned off while the overlay is shown and restored in End.
        key.CursorInput = false;

        subIndicator = PageIndicator.NewPageIndicator(key, table.Count, 130);
        subIndicator.OnChangePage = (i) => HeroinePage(HeroinPageList[i]);
        subIndicator.transform.parent = Sub.transform;
        // The overlay opens on the last unlocked record in the slot.
        subIndicator.SetPage(table.Count - 1);
    }

    private void HeroinePage(Heroine h)
    {
        if (Sub == null)
        {
            return;
        }
        // Only one detail page exists at a time; the previous one is destroyed before rebuilding.
        if (SubPage)
        {
            Destroy(SubPage);
        }
        SubPage = Game.NewGameObject();
        SubPage.transform.parent = Sub.transform;
        SpriteBase sp_sp = Game.NewSprite(0, 0, h.background, 100);
        sp_sp.transform.parent = SubPage.transform;
        SpriteBase base_sp = Game.NewSprite(0, 0, "bg01", 101);
        base_sp.transform.parent = SubPage.transform;
        SpriteBase image_sp = Game.NewSprite(h.x, h.y + 100, h.image, 120);
        image_sp.transform.parent = SubPage.transform;

        GameObject name_go = Game.NewText(530, 40, 115, h.name, 40, new Rect(530, 40, 720, 100), Color.white, Game.TextAlign.Center);
        name_go.gameObject.transform.parent = SubPage.transform;

        GameObject detail_go = Game.NewText(570, 100, 116, h.detail, 32, new Rect(570, 100, 680, 540), Color.white, Game.TextAlign.Left);
        detail_go.gameObject.transform.parent = SubPage.transform;
    }

    public static void OpenHeroinScene(string id)
    {
        Game.ChangeScene("HeroineScene", Game.SceneMode.Additive);
        // The lookup runs as a scene-change task, after the additively loaded scene's object can
        // be found by name.
        SceneBase.AddSceneChangeTask(()=> {
            HeroineScene HeroineSceneGO = GameObject.Find("HeroineScene").GetComponent<HeroineScene>();
            Game.Mono.StartCoroutine(HeroineSceneGO.OpenHeroin(id));
        });
    }

    private void End()
    {
        // The first cancel closes only the overlay, and the main indicator gets the key input
        // back.
        if (Sub != null)
        {
            Destroy(Sub);
            Sub = null;
            key.CursorInput = true;
            indicator.SetKey(key);
            return;
        }

        Game.ReturnScene();
    }
}
