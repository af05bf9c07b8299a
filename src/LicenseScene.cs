/*
 * Pages through twelve full-screen help and license images. Arrow keys, the on-screen left and
 * right buttons, the L1 and R1 shortcuts and flick gestures all go through key.OnArrowKey. That
 * handler clamps the page number to the image list and redraws the sprite.
 */
using UnityEngine;

public class LicenseScene : SceneBase
{
    string[] imgList = new string[]{
        "license/help01",
        "license/help02",
        "license/help03",
        "license/help04",
        "license/help05",
        "license/help06",
        "license/license01",
        "license/license02",
        "license/license03",
        "license/license04",
        "license/license05",
        "license/license06",
    };

    SpriteBase Image;

    int page = 0;

    public override void SceneStart()
    {
        var tmp = imgList;
        base.SceneStart();

        Image = Game.NewSprite(0, 0, tmp[page], 0);

        Button back = Game.NewButton(0, 10, GameInitialize.PS4BackKeyImageOff, 60);
        back.OnClicked = () => End();
        back.SetPressedImage(GameInitialize.PS4BackKeyImageOn);

        key.ShortcutCancel = back;

        key.OnArrowKey = d =>
        {
            if (d == KeyInput.Direction.Left)
            {
                page--;
            }
            else if (d == KeyInput.Direction.Right)
            {
                page++;
            }
            // Clamping keeps the page within 0–11, so pressing past either end redraws the same
            // image.
            if (page < 0)
            {
                page = 0;
            }
            if (page >= tmp.Length)
            {
                page = tmp.Length - 1;
            }

            // The current image is destroyed before a new one is created, even when the page did
            // not change.
            if (Image != null)
            {
                GameObject.Destroy(Image.gameObject);
            }
            Image = Game.NewSprite(0, 0, tmp[page], 0);
        };

        Button LeftBtn = null;
        Button RightBtn = null;
        LeftBtn = Game.NewButton(20, 650, "bs01_l_off", 30);
        LeftBtn.SetPressedImage("bs01_l_on");

        RightBtn = Game.NewButton(1170, 650, "bs01_r_off", 30);
        RightBtn.SetPressedImage("bs01_r_on");

        if (LeftBtn != null)
        {
            LeftBtn.OnClicked = () => { key.OnArrowKey(KeyInput.Direction.Left); };
            RightBtn.OnClicked = () => { key.OnArrowKey(KeyInput.Direction.Right); };
            key.ShortcutL1 = LeftBtn;
            key.ShortcutR1 = RightBtn;
        }

        // A flick to the right goes to the previous page and a flick to the left goes to the next
        // one.
        key.OnFlick = (dir, num) =>
        {
            if (dir == KeyInput.Direction.Right)
            {
                key.OnArrowKey(KeyInput.Direction.Left);
            }
            if (dir == KeyInput.Direction.Left)
            {
                key.OnArrowKey(KeyInput.Direction.Right);
            }
        };

        key.ShortcutCancel = back;
    }

    void End()
    {
        Game.ReturnScene();
    }
}
