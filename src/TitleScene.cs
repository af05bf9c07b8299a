/*
 * Shows the title screen: a pulsing key visual, the logo, a pulsing prompt and a license line,
 * plus an empty button covering 1280x720. Clicking that button or pressing submit calls
 * EulaScene.StartEura. Each activation stops the current BGM, clears the cache and starts BGM 999.
 */
using UnityEngine;

/**タイトルの表示．*/
public class TitleScene : SceneBase {

    /** Priritec Adv 起動バッファ．*/
    protected AndroidJavaObject PriritecAdvPop;
    /** 広告表示中か．*/
    bool IsAdOpen;
    SpriteBase t;
    public override void SceneStart() {
        Debug.Log("TitleScene");
        Debug.Log("标题画面");

        SaveData.DefSlot();
        // pingpong makes the fade run back and forth between the starting alpha and 0.5, each leg
        // taking 0.8281 s.
        iTween.FadeTo(Game.NewSprite_ByCenterXY(640,360,"key_visual",0).gameObject,iTween.Hash("loopType","pingpong","alpha",0.5f,"time",0.8281f));

        Game.NewSprite_ByCenterXY(270,360,"title_logo",2);


        iTween.FadeTo(Game.NewSprite_ByCenterXY(260,570,"tb00_off",2.0f).gameObject,iTween.Hash("loopType","pingpong","alpha",0.3f,"time",2.0f,"easetype","easeInOutSine"));
        
        
        Game.NewSprite_ByCenterXY(924,666,"t_license",3);

        Button start=Game.NewEmptyButton(0,0,1280,720,3);
        start.OnClicked=()=>{
            EulaScene.StartEura();
            NewsViewOff();
        };

        key.OnSubmitKey=()=>{
            start.OnClicked();
        };
    }

    public override void SceneActivate(){
        base.SceneActivate();

        SoundController.StopBGM ();
        Game.ClearCache();

        NewsViewOn();
        SoundController.PlayBGM(999);
    }
    
    public void NewsViewOn(){}
    
    public void NewsViewOff(){}
}
