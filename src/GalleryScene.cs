/*
 * Shows a paged CG gallery and a full-screen viewer. SceneStart reads "def/gallerydef", grouping
 * consecutive rows with the same number in field 1 into one GalleryLine; field 2 is the thumbnail,
 * field 3 the image and field 4 the unlock flag. ChangePage rebuilds a 3 by 4 thumbnail grid under
 * ThumbList for the current page. ShowImage opens an image as the full-screen button bg, and each
 * click on it moves to the next unlocked image or closes the viewer. While bg is set, Update
 * blocks the cursor, and the home button and page changes are ignored.
 */
using UnityEngine;
using System.Collections.Generic;

public class GalleryScene : SceneBase
{

    private int page = 0;
    private int pageMax = 0;
    private Button[] pageButton = new Button[7];
    private string[] list;
    private List<Button> galButton = new List<Button>();

    private GameObject ThumbList;
    private Button bg;
    private Button destroyBg;
    private Button lastClickButton;
    private GameObject tama;
    /// <summary>
    /// thumb, image and flag are parallel lists, where index i describes the i-th image of one
    /// gallery.
    /// </summary>
    private class GalleryLine
    {
        internal int id;
        //内部数值
        internal int count;
        //内部数值（計算用）ギャラリー中の立ち絵数
        internal List<string> thumb = new List<string>();
        //サムネイルの一覧
        internal List<string> image = new List<string>();
        //立ち絵の一覧
        internal List<int> flag = new List<int>();
        //frag(1~10000)
    }

    //ギャラリーリストを登録
    private SortedDictionary<int, GalleryLine> GalleryList = new SortedDictionary<int, GalleryLine>();

    //ページインジケータ
    PageIndicator p;

    //リセットの有無
    private bool showImageLock = false;

    public override void SceneStart()
    {
        base.SceneStart();
        ThumbList = Game.NewGameObject();
        Game.NewSprite(0, 0, "bg01", 0);


        //HOMEボタン
        Button home = Game.NewButton(10, 10, GameInitialize.PS4BackKeyImageOff, 50);

        home.OnClicked = () =>
        {
            if (bg == null)
            {
                Game.ReturnScene();
            }
        };
        home.SetPressedImage(GameInitialize.PS4BackKeyImageOn);


        string[] lines = Script.LoadTextAndSplit("def/gallerydef");

        // Starting at -1 makes the first row always open a new group.
        int ien = -1;

        int imagecount = 0;
        GalleryLine galleryLine = new GalleryLine();

        foreach (string line in lines)
        {
            var d = line.Split(',');


            /**
             * 1：01～10 （69：00～09）
             * 2：11～20    （・・・）
             * 3：21～30    （・・・）
             * 4：31～40    （・・・）
             * 5：41～50    （・・・）
             * 　同じギャラリー番号：80+
             * 
             * 同じギャラリー番号→リストに入れる
             * 違うギャラリー番号（新規）→ 0クリアしつつリストに入れる
             * 但し、同じ番号がきたら別リスト
             */


            if (ien != int.Parse(d[1]))
            {
                ien = int.Parse(d[1]);
                galleryLine = new GalleryLine();
                imagecount = 0;
                galleryLine.id = ien;
                GalleryList[ien] = galleryLine;
            }

            galleryLine.thumb.Add(d[2]);
            galleryLine.flag.Add(int.Parse(d[4]));
            galleryLine.image.Add(d[3]);
            imagecount++;
            galleryLine.count = imagecount;


        }

        // The 1f forces float division; for example, 25 galleries give ceil(25 / 12) = 3 pages.
        pageMax = (int)System.Math.Ceiling(1f * GalleryList.Count / 12);

        p = PageIndicator.NewPageIndicator(key, pageMax, 30);
        //ページ送りボタン生成
        p.OnChangePage = (pi) =>
        {
            if (bg == null)
            {
                page = pi;
                ChangePage();
            }
        };

        key.ShortcutCancel = home;


        Game.NewSprite(440, 10, "l11", 50);

        //決定キーの対応
        key.OnSubmitKey = () =>
        {
            if (bg != null)
            {
                bg.OnClicked();
            }
        };
        key.SetLayer("Default", Game.Layer);

        //更新
        ChangePage();
    }

    void Update()
    {
        // The cursor is cleared every frame while an image is open, so thumbnails cannot be
        // selected behind it.
        if (bg != null)
        {
            key.ClearCursor();
            key.target = null;
            key.CursorInput = false;
        }
        else
        {
            key.CursorInput = true;
        }
    }


    void ChangePage()
    {
        // Destroying the container removes every thumbnail, frame and counter parented to it.
        Destroy(ThumbList);
        key.ClearCursor();


        galButton.Clear();
        ThumbList = Game.NewGameObject();

        // The counter is incremented before use, so page 0 shows keys 1 to 12 and page 1 shows
        // keys 13 to 24.
        int cgCounter = page * 12;

        for (int y = 0; y < 3; y++)
        {
            for (int x = 0; x < 4; x++)
            {
                cgCounter++;
                // break leaves only the inner loop; the later rows also break at once because the
                // counter keeps rising.
                if (cgCounter > GalleryList.Count) { break; }
                float ditColX = 199 + (294 * x);
                float ditRawY = 210 + (170 * y);

                GalleryLine gl = GalleryList[cgCounter];

                // The frame is drawn for every existing cell, even when it is locked.
                Game.NewSprite_ByCenterXY(ditColX, ditRawY, "c10", 29).gameObject.transform.parent = ThumbList.transform;

                //キープ用（ページ一番目の代表画像）
                string imageName = "";

                //キープ用（ページ一番目の画像のinc数）
                int w = 0;
                int first = 0;
                // The first unlocked image supplies the thumbnail and the start index, and w
                // counts all unlocked images.
                for (int i = 0; i < gl.image.Count; i++)
                {
                    if (SaveData.GetFlag(FlagType.Global, gl.flag[i]))
                    {
                        if (imageName == "")
                        {
                            imageName = gl.thumb[i];
                            first = i;
                        }
                        w++;
                    }
                }

                // A gallery with no unlocked image gets no button.
                if (imageName != "")
                {
                    Button but = Game.NewButton_ByCenterXY(
                                ditColX, ditRawY,
                                imageName,
                                30
                    );
                    but.OnClicked = () =>
                    {
                    if (bg == null)
                        {
                            lastClickButton = but;
                            ShowImage(gl, first);
                        }
                    };

                    but.gameObject.transform.parent = ThumbList.transform;
                    galButton.Add(but);
                }

                //数値表示
                if (gl.image.Count > 1)
                {
                    ThumbCount(x, y, w, gl.image.Count);
                    gl.count = w;
                }

            }
        }

        if (galButton.Count > 0)
        {
            KeyInput.SetAutoOrder(galButton.ToArray(), 1, 1);
            key.FirstTarget = galButton[0].gameObject;
        }

        //タマちゃんアニメーション
        int tamaOffset = 370 - (pageMax - 7) * 40;


        //特別加算値の調整
        if (tama != null)
        {
            iTween.MoveTo(tama, GameExtention.Pos3(tama, tamaOffset + (80 * page), 650), 20f / 60f);
        }
    }

    void ThumbCount(int i, int j, int count, int max)
    {
        // Nothing is drawn when no image is unlocked.
        if (count <= 0 || max <= 0) { return; }

        float offsetCountX = 341 + (294 * i);
        float offsetCountY = 290 + (170 * j);
        int layer = 31;

        // The count and max values choose the sprite names directly, so each value needs a
        // matching "q4_n" sprite. The q04 backing is drawn one layer below them.
        Game.NewSprite(offsetCountX - 60 + 6, offsetCountY - 60 + 26, "q4_n" + count, layer + 1).gameObject.transform.parent = ThumbList.transform;
        Game.NewSprite(offsetCountX - 60 + 20, offsetCountY - 60 + 26, "q4_sh", layer + 1).gameObject.transform.parent = ThumbList.transform;
        Game.NewSprite(offsetCountX - 60 + 33, offsetCountY - 60 + 26, "q4_n" + max, layer + 1).gameObject.transform.parent = ThumbList.transform;
        Game.NewSprite(offsetCountX - 60, offsetCountY - 60, "q04", layer).gameObject.transform.parent = ThumbList.transform;
    }


#pragma warning disable S1226 // Method parameters, caught exceptions and foreach variables' initial values should not be ignored
    void ShowImage(GalleryLine line, int num)
    {
        Debug.Log("ShowImage" + line.image[0] + num);
        // A call made during the 0.3 second lock after closing is ignored.
        if (showImageLock) { return; }


        // The old image fades out and is destroyed after 0.3 seconds, even when the new index then
        // turns out to be locked.
        if (bg != null)
        {
            destroyBg = bg;
            bg = null;
            p.active = true;
            iTween.FadeTo(destroyBg.gameObject, 0, 0.3f);
            Destroy(destroyBg.gameObject, 0.3f);
        }
        //ギャラリー全部見たら呼ばれる
        if (num >= line.image.Count)
        {
            bg = null;
            p.active = true;
            showImageLock = true;
            if (lastClickButton != null)
            {
                key.target = lastClickButton.gameObject;
            }
            else
            {
                key.target = key.FirstTarget;
            }
            key.SetCursor(key.target, false);
            StartCoroutine(Game.Delay(0.3f, () =>
            {
                showImageLock = false;

            }));

            return;
        }
        // A locked index shows nothing.
        if (!SaveData.GetFlag(FlagType.Global, line.flag[num]))
        {
            Debug.Log("表示できないギャラリー");
            return;
        }

        // Layer 101 places the image above the grid. It is set transparent at once and then faded
        // in over 0.3 seconds.
        bg = Game.NewButton(0, 0, line.image[num], 101, null, false);
        p.active = false;
        iTween.FadeTo(bg.gameObject, 0, 0.0001f);
        iTween.FadeTo(bg.gameObject, 1, 0.3f);

        bg.OnClicked = () =>
        {
            //イベント汎用

            for (int i = num + 1; i < line.image.Count; i++)
            {
                if (SaveData.GetFlag(FlagType.Global, line.flag[i]))
                {
                    ShowImage(line, i);
                    return;
                }
            }


            //表示中の立ち絵を消す
            ShowImage(line, 9999);


        };

        // The image is pinned to 0,0 in local space.
        Vector3 t = bg.transform.localPosition;

        t.x = 0;
        t.y = 0;
        bg.transform.localPosition = t;

    }
#pragma warning restore S1226 // Method parameters, caught exceptions and foreach variables' initial values should not be ignored
}
