/*
 * Builds a credits roll from the "script/credit" file and scrolls it every frame at a speed that a
 * click or the submit key toggles. SceneStart turns each displayed script line into a text object
 * and records the roll's total height in lineLength. Update moves all rows by the same amount and
 * adds that amount to scroll. Once scroll passes the roll plus its start offset, Update shows the
 * license text. Four seconds later it returns to the previous scene and queues a task that calls
 * Operate(null) on the object named "MainScene".
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class EndingScene : SceneBase
{
    private Script script = new Script();
    private List<GameObject> MessageBuffer = new List<GameObject>();
    public int messageSpeed = 4;
    public int lineLength = 0;
    public float scroll = 0;

    public override void SceneStart()
    {
        Button buttonSpeed = Game.NewButton(
            0,
            0,
            "black",
            0,
            null
        );
        buttonSpeed.Scale(new Vector3(80, 45, 1));
        buttonSpeed.OnClicked = () =>
        {
            // Only the values 4 and 16 toggle; any other value set in the inspector stays
            // unchanged.
            if (messageSpeed == 4)
            {
                messageSpeed = 16;
            }
            else if (messageSpeed == 16)
            {
                messageSpeed = 4;
            }
        };
        // The submit key runs the button's own handler, so a key press and a click toggle the
        // speed the same way.
        key.OnSubmitKey = () =>
        {
            buttonSpeed.OnClicked();
        };
        script.LoadFile("script/credit");

        int line = 0;

        // Rows start at y 960 and step by 64, so the third displayed row sits at 960 + 2 * 64 =
        // 1088.
        foreach (String s in script.Data)
        {
            GameObject sprite = null;
            //コメント
            if (!s.StartsWith("//"))
            {
                // The "%r" prefix is stripped, and the rest of the line is drawn in red.
                if (s.StartsWith("%r"))
                {
                    string temp = s.Substring(2);
                    sprite = Game.NewText(0, 960 + line * 64, 22, temp, 32, new Rect(0, 960 + line * 64, 1280, 128), Color.red, Game.TextAlign.Center);

                } else
                {
                    sprite = Game.NewText(0, 960 + line * 64, 22, s, 32, new Rect(0, 960 + line * 64, 1280, 128), Color.white, Game.TextAlign.Center);
                }
                if(sprite != null)
                {
                    MessageBuffer.Add(sprite);
                }
                // Only displayed rows advance the counter, so "//" lines leave no gap in the roll.
                line++;
            }
        }
        // For example, 20 displayed rows give a height of 1280.
        lineLength = line * 64;
        base.SceneStart();
    }

    void Update()
    {
        // The speed is 50 units per second times messageSpeed: 200 per second normally and 800
        // when fast.
        float MoveSpeed = Time.deltaTime * 50 * messageSpeed;
        foreach (GameObject sprite in MessageBuffer)
        {
            sprite.transform.Translate(new Vector3(0, MoveSpeed, 0));
        }
        scroll += MoveSpeed;
        // Setting lineLength to int.MaxValue makes this test fail from then on, so the license
        // text and the delayed return happen once.
        if (scroll > lineLength + 960 && lineLength < int.MaxValue)
        {
            lineLength = int.MaxValue;
            Game.NewText(0, 0, 22, GameInitialize.EndingLicense, 40, new Rect(0, 720, 1280, 720), Color.white, Game.TextAlign.Center);


            StartCoroutine(Game.Delay(4, () =>
            {
                SceneBase.AddSceneChangeTask(() =>
                {
                    // If the object or its MainScene component is missing, the task does nothing.
                    GameObject gameObject = GameObject.Find("MainScene");
                    if (gameObject == null) return;
                    var mainScene = gameObject.GetComponent<MainScene>();
                    if (mainScene == null) return;
                    mainScene.Operate(null);
                });
                Game.ReturnScene(null, false);
            }));
        }
    }
}
