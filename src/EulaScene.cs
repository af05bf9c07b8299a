/*
 * Decides whether to show the end-user agreement screen before the title sub-screen. As written,
 * EulaCheck returns false, so SceneStart only queues a change to TitleSubScene. In the other
 * branch, it builds notice texts, a button that calls EulaView, an agree button and a disagree
 * button. Agreeing records the choice through EulaCheckOK and goes to TitleSubScene. Declining
 * goes back to TitleScene.
 */
using UnityEngine;
using System;
using System.Linq;


public class EulaScene : SceneBase
{

    /// <summary>
    /// This goes straight to TitleSubScene without building any agreement screen.
    /// </summary>
    public static void StartEura()
    {
        Game.ChangeScene("TitleSubScene", Game.SceneMode.Single);
    }

    // メソッド /////////////////////////////////////////////////
    public override void SceneStart()
    {
        EulaScene.EulaInit();

        // Nothing assigns this value afterwards, so the version label reads just "Ver.".
        string eulaveVer = "";

        if (EulaScene.EulaCheck())
        {
            Debug.Log("最终用户许可协议");
            Game.NewText(50f, 50f, 100, "游玩本游戏前，需要用户@n同意本最终用户许可协议", 24, new Rect(50,50,1180,100), default(Color), Game.TextAlign.Center);
            Game.NewText(50f, 300f, 100, "※最终用户许可协议及用户隐私@n可随时返回标题页面确认", 24, new Rect(50,300,1180,350), default(Color), Game.TextAlign.Center);


            //読むボタン
            Button yomuButton = Game.NewButton(202,200,"chart_box_off", 110);
            yomuButton.SetPressedImage("chart_box_on");
            yomuButton.Scale(new Vector2(1.5f,1.5f));
            yomuButton.OnClicked = () =>
            {
                EulaView();
            };

            Game.NewText(202,200,115, "最终用户许可协议及用户隐私", 28, new Rect(202,200,1280-202*2, 120), default(Color), Game.TextAlign.Center);
            Game.NewText(202,300,115, "Ver."+eulaveVer, 28, new Rect(202,300,1280-202*2, 120), default(Color), Game.TextAlign.Right);


            //okボタン
            Button okButton = Game.NewButton(900, 600, "c03_off", 100, "同意");
            // The agreement is recorded before the scene change.
            okButton.OnClicked = () =>
            {
                EulaCheckOK();
                Game.ChangeScene("TitleSubScene", Game.SceneMode.Single);
            };
            okButton.SetPressedImage("c03_on");


            //noボタン
            Button noButton = Game.NewButton(600, 600, "c03_off", 100, "不同意");
            // Declining leads to TitleScene, not TitleSubScene.
            noButton.OnClicked = () =>
            {
                Game.ChangeScene("TitleScene", Game.SceneMode.Single);
            };
            noButton.SetPressedImage("c03_on");
        }
        else
        {
            // The change is queued through AddSceneChangeTask instead of being made directly
            // inside SceneStart.
            AddSceneChangeTask(() => {
                Game.ChangeScene("TitleSubScene", Game.SceneMode.Single);
            });

        }
    }
    void Update()
    {
    }

    public static void EulaInit(){
    }


    private void EulaView(){
    }

    private void EulaCheckOK(){
    }


    /// <summary>
    /// Returning false makes SceneStart skip the agreement screen.
    /// </summary>
    private static bool EulaCheck(){
        return false;
    }

    private static string EulaVer(){
        return "";
    }

}
