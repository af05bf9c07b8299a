/*
 * Runs the boot sequence: a full-screen black backdrop, a common save load and rewrite, two timed
 * logo fades, then the "OP" video, after which it switches to TitleScene in single mode. Each step
 * starts the next only from the previous step's callback, so the order is fixed by nesting.
 * SaveCheck calls the first Logo coroutine, whose completion starts the second, whose completion
 * plays the video. LogoWithClick is an alternative logo step that waits for a click or the submit
 * key instead of a timer.
 */
using System.Collections;
using UnityEngine;

public class SplashScene : SceneBase {
    /** ロゴ１．*/
    SpriteBase logo1;
    /** ロゴ２．*/
    SpriteBase logo2;
    /** 黒背景．*/
    SpriteBase bg;
    public override void SceneStart() {
        bool initialized=SteamManager.Initialized;
        
        base.SceneStart();
        //適当に黒
        bg = Game.NewSprite(0, 0, "black", 0);
        bg.Scale(new Vector3(80, 45));
        // complete1 runs after the first logo and only then starts the second one, handing it
        // complete2.
        System.Action complete1=()=>{
            System.Action complete2=()=>{
                Game.CheckCrack();
                //これないとPS4でアプリ落ちる
                Game.NewText(3000,3000,0,"　",1,new Rect(3000,3000,3001,3001),default(Color),Game.TextAlign.Center);
                Game.PlayVideo("OP",()=>{
                    Game.ChangeScene("TitleScene",Game.SceneMode.Single);
                });
            };
            StartCoroutine(Logo("madewithunity-logo-rgb",complete2));
        };
        SaveCheck(()=>StartCoroutine(Logo("logo_large",complete1)));
    }

    IEnumerator Logo(string name,System.Action next=null){
        //生成されるのは次のフレーム
        yield return new WaitForEndOfFrame();
        //画面の真正面に置く
        var logo1=Game.NewSprite(9999,9999,name,0);
        logo1.transform.position=new Vector3(0,0,-1);
        //透明にしておく
        GameExtention.SetAlpha(logo1.gameObject,0);
        iTween.FadeTo(logo1.gameObject,1,0.5f);
        // Waiting 2.5 s from the start of the 0.5 s fade-in leaves the logo fully opaque for about
        // 2 s.
        yield return new WaitForSeconds(2.5f);
        iTween.FadeTo(logo1.gameObject,0,0.5f);
        // 0.52 s is slightly longer than the 0.5 s fade-out, so next runs once the logo is already
        // transparent; each logo takes about 3.02 s plus one frame.
        yield return new WaitForSeconds(0.52f);
        if(next!=null){
            next();
        }
    }


    IEnumerator LogoWithClick(string name,System.Action next=null){
        //生成されるのは次のフレーム
        yield return new WaitForEndOfFrame();

        //画面の真正面に置く
        var logo1=Game.NewButton(9999,9999,name,0);
        logo1.transform.position=new Vector3(0,0,-1);
        //透明にしておく
        GameExtention.SetAlpha(logo1.gameObject,0);
        iTween.FadeTo(logo1.gameObject,1,0.5f);


        System.Action kettei=null;

        //実行ボタン
        key.OnSubmitKey=()=>{
            //ロゴをクリック
            if(logo1!=null&&logo1.OnClicked!=null){
                logo1.OnClicked();
            }
        };

        var playVideo=Game.NewSprite(1173,611,"a01_1",550);
        playVideo.SetAnimation(3,new string[]{"a01_1","a01_2","a01_3","a01_4"});

        var hash=iTween.Hash("loopType","pingpong");
        hash["alpha"]=0f;
        iTween.FadeTo(playVideo.gameObject,hash);
        
        kettei=()=>{
            Debug.Log("Next");
            // Clearing kettei first turns later clicks or submit presses into no-ops, so next
            // fires once; next is called without a null check here.
            kettei=null;
            GameExtention.SetColor(bg.gameObject,Color.black);
            Destroy(logo1.gameObject,0.5f);
            Destroy(playVideo.gameObject,0.5f);
            iTween.FadeTo(logo1.gameObject,0,0.5f);
            StartCoroutine(Game.Delay(0.5f,()=>{
                next();
            }));
        };

        //ロゴをクリックした場合
        logo1.OnClicked=()=>{
            if(kettei!=null){
                kettei();
            }
        };

    }

    private bool SaveCheck(System.Action callback){
        bool result=true;
        SpriteBase black=Game.NewSprite(0,0,"black",551);
        black.Scale(new Vector3(80,45));
        // The cover sprite stays until LoadCommon and then SaveCommon have both called back; only
        // then does the logo sequence start.
        SaveData.LoadCommon(()=>{
            SaveData.SaveCommon(()=>{
                Destroy(black.gameObject);
                callback();
            });
        });
        return result;
    }
}
