/*
 * Builds a chapter-by-chapter synopsis chart from the comma-separated script/indexdef file and
 * lets the player pick an entry to read. SceneStart parses every row into ArasujiObject entries
 * grouped by chapter, derives the unlocked page count from global flags, and creates the arrows,
 * chapter buttons and input handlers. CreateChart tears down the previous page and calls ChartBox
 * for each unlocked entry. ChartBox lays out one row, adds it to the shared scroll and KeyButton
 * list, and wires its click to show the title, the detail and a read button that saves and starts
 * MainScene.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class SummaryScene : SceneBase {
    Dictionary<int,List<ArasujiObject>> ScriptLines=new Dictionary<int,List<ArasujiObject>>();
    List<Button> ChapterButton=new List<Button>();
    List<Button> KeyButton=new List<Button>();
    List<GameObject> ChartObjectList=new List<GameObject>();
    Scroll scroll;
    int page=1;
    int pageMax=1;
    Button yomu;
    GameObject titleText;
    GameObject detailText;
    ArasujiObject selected;
    /// <summary>
    /// Row button whose label equals the slot's last save label. CreateChart resets it and ChartBox
    /// sets it; it is used to center the scroll and to set the first cursor target.
    /// </summary>
    Button Now;
    int flagNumStart=-1;
    public override void SceneStart() {
        base.SceneStart();
        scroll=gameObject.AddComponent<Scroll>();

        key.SetLayer("Default",Game.Layer);

        Game.NewSprite(440,0,"l18",60);
        Game.NewSprite(0,0,"menu_back",0);

        var small=Game.NewButton(0,10,GameInitialize.PS4BackKeyImageOff,60);
        small.OnClicked=()=>{
            End();
        };
        small.SetPressedImage(GameInitialize.PS4BackKeyImageOn);
        key.ShortcutCancel=small;

        //外部読み込み
        foreach(string line in Script.LoadTextAndSplit("script/indexdef")){
            // Each row needs at least 15 fields: column 0 is not read, and columns 1, 2 and 11
            // must parse as integers, since int.Parse throws otherwise.
            string[] spl=line.Split(',');
            if(spl.Length>0){
                //データ読み込みを行う

                //ch
                int chapther=int.Parse(spl[1]);
                if(!ScriptLines.ContainsKey(chapther)){
                    ScriptLines.Add(chapther,new List<ArasujiObject>());
                }
                var data=new ArasujiObject();
                //ヘッダ情報
                data.chapter=chapther;
                data.section=int.Parse(spl[2]);
                
                data.ch1=spl[3];
                data.ch2=spl[4];
                data.ch3=spl[5];
                data.ch4=spl[6];
                data.ch5=spl[7];
                data.ch6=spl[8];
                data.loop=spl[9];
                data.branch=spl[10];
                data.flag=int.Parse(spl[11]);
                data.script=spl[12];
                data.label=spl[13];
                data.detail=spl[14];
                
                ScriptLines[chapther].Add(data);

                if(flagNumStart==-1){
                    flagNumStart=data.flag;
                }
                //フラグ検証
                if(SaveData.GetFlag(FlagType.Global,data.flag)){
                    //解放されているページ数の把握
                    if(data.chapter>pageMax){
                        // pageMax becomes the highest chapter that has a row whose flag was set
                        // when read; pages above it get no chapter button.
                        pageMax=data.chapter;
                    }

                    //突然フラグが立っちゃったバージョンに対応するため、開放直後のものは全部リリースする
                    for(int flagnum=flagNumStart;flagnum<data.flag;flagnum++){
                        // Unlocking a row also sets every flag from the first row's flag up to its
                        // own. With flagNumStart 100 and flag 105 set, flags 100 to 104 are set,
                        // and rows read later see them in their own check.
                        SaveData.SetFlag(FlagType.Global,flagnum,true);
                    }

                }
            }
        }
        
        var left=Game.NewButton(85,110,"bs01_l_off",61);
        left.OnClicked=()=>{
            page--;
            if(page<1){
                page=1;
                return;
            }
            CreateChart(page);
        };
        left.SetPressedImage("bs01_l_on");
        key.ShortcutL1=left;

        // This x works out to 145+80*pageMax, the slot just after the last chapter button. With
        // pageMax 3 the buttons sit at 145, 225 and 305 and this arrow at 385.
        var right=Game.NewButton(1105-(12-pageMax)*80,110,"bs01_r_off",61);
        right.OnClicked=()=>{
            page++;
            if(page>pageMax){
                page=pageMax;
                return;
            }
            CreateChart(page);
        };
        right.SetPressedImage("bs01_r_on");
        key.ShortcutR1=right;

        // A rightward flick goes to the previous page and a leftward flick to the next, routed
        // through the arrow buttons so their clamping applies.
        key.OnFlick=(KeyInput.Direction dir,int num)=>{
            if(dir==KeyInput.Direction.Right){
                left.OnClicked();
            }
            if(dir==KeyInput.Direction.Left){
                right.OnClicked();
            }
        };


        for(int i=0;i<pageMax;i++){
            var btn=Game.NewButton(145+80*i,110,"ctb_n_off",62);
            ChapterButton.Add(btn);
            // Per-iteration copy, shadowing the page field, so each closure opens its own chapter
            // instead of the final loop value.
            int page=i;
            btn.OnClicked=()=>{
                Debug.Log("ボタン押され"+page);
                CreateChart(page+1);
            };
            // Two-digit number sprite for page i+1: i 0 gives ctb_n01, i 9 gives ctb_n10, i 11
            // gives ctb_n12.
            Game.NewSprite(170+80*i,120,(i<9?"ctb_n0":"ctb_n1")+((i+1)%10),63);
        }


        var chButton=Game.NewButton(80,190,"ch_back",35);
        
        Game.NewSprite(0,0,"ch_mask",50);

        //最終記録位置で出発
        int selectedPage=-1;
        // Marks the chapter that holds the last save label, 22 px right of its button. The chart
        // opens on that chapter whenever the label is found, even if GetLabel is 0, and on chapter
        // 1 otherwise.
        if((selectedPage=FindPageFromLabel(SaveData.Slot.LastSaveLabel))!=-1 && SaveData.GetLabel(SaveData.Slot.LastSaveLabel)!=0){
            Game.NewSprite(167+(selectedPage-1)*80,101,"ch_e",100);
        }
        CreateChart(selectedPage>0?selectedPage:1);
        
        //どちらかしか実行されない
        key.OnArrowKey=(KeyInput.Direction dir)=>{
            if(key.target==null) return;
            scroll.CenterToObject(key.target.GetComponent<SpriteBase>());
            key.SetCursor(key.target,false);
        };

        key.OnScroll=(Vector2 a,Vector2 b)=>{
            key.ClearCursor();
        };
    }

    /// <summary>
    /// Cursor, key list and selection texts are cleared before the chapter is checked, so a chapter
    /// with no rows shows no selection. Now is cleared first so that only a row built in this pass
    /// becomes the target.
    /// </summary>
    private void CreateChart(int chapter){
        //最終記録位置をクリア
        Now=null;
        page=chapter;

        //現在の画像をクリー
        int c=0;
        foreach(var btn in ChapterButton){
            if(page==c+1){
                GameExtention.SetTexture(ChapterButton[c],"ctb_n_on");
            }else{
                GameExtention.SetTexture(ChapterButton[c],"ctb_n_off");
            }
            c++;
        }


        //見えてるやつを消す
        key.ClearCursor();
        KeyButton.Clear();
        
        //カーソルハイライトはこっちで決める

        if(detailText!=null){
            Destroy(detailText);
            detailText=null;
        }
        if(titleText!=null){
            Destroy(titleText);
            titleText=null;
        }
        if(yomu!=null){
            Destroy(yomu.gameObject);
            yomu=null;
            key.ShortcutMenu=null;
        }


        scroll.Clear();
        if(!ScriptLines.ContainsKey(chapter)){
            return;
        }
        
        //リストにあるobjectを削除
        foreach(var obj in ChartObjectList){
            Destroy(obj);
        }
        //リストをクリア
        ChartObjectList.Clear();
        //アラスジのヘッダー
        ChartObjectList.Add(Game.NewButton(86,120,"ch_line",39).gameObject);

        for(int i=0;i<ScriptLines[chapter].Count;i++){
            var ara=ScriptLines[chapter][i];
            //フラグチェック
            if(SaveData.GetFlag(FlagType.Global,ara.flag)){
                //計算しやすいように位置を求める
                var obj=ChartBox(ara.section,ara);
                ChartObjectList.Add(obj);
            }
        }
        scroll.SetAutoBounds(new Rect(86,200,584,520));
        if(Now!=null){
            scroll.CenterToObject(Now);
            key.FirstTarget=Now.gameObject;
        }
    }
    private GameObject ChartBox(int id,ArasujiObject ara){
        var go=Game.NewGameObject();
        go.name="ChartBox";
        // Rows are spaced 80 px by section number, not by list position: section 1 sits at y 200
        // and section 3 at 360, so a locked section leaves a gap.
        int add=(id-1)*80;
        //アラスジのシートを設置
        var line = Game.NewButton(86,200+add,"ch_line",39);
        line.transform.parent = go.transform;

        Button highlite=Game.NewButton(86,200+add,"chart_box_off",40);
        highlite.transform.parent=go.transform;
        KeyButton.Add(highlite);
        
        ara.button=highlite;
        highlite.OnClicked=()=>{
            Debug.Log(ara.detail);
            selected=ara;
            if(detailText!=null){
                Destroy(detailText);
            }
            detailText=Game.NewText(720,450,50,selected.detail,28,default(Rect),Color.white,Game.TextAlign.Left);
            if(titleText!=null){
                Destroy(titleText);
            }
            titleText=Game.NewText(720,300,50,selected.label,34,default(Rect),Color.white,Game.TextAlign.Left);
            if(yomu!=null){
                Destroy(yomu.gameObject);
            }
            yomu=Game.NewButton(1000,600,"b02e_off",40);
            // selected is read at click time, so this starts the most recently clicked row, and
            // only after the common save has called back.
            yomu.OnClicked=()=>{
                SoundController.StopBGM();
                SaveData.SaveCommon(()=>{
                    MainScene.StartMain(selected.script,selected.label);
                });
            };
            yomu.SetPressedImage("b02e_on");
            key.ShortcutMenu=yomu;
            //ボタンリストの中でさっき押されたボタンを光らせる
            foreach(var btn in KeyButton){
                if(btn==ara.button){
                    GameExtention.SetTexture(btn,"chart_box_on");
                }else{
                    GameExtention.SetTexture(btn,"chart_box_off");
                }
            }
        };
        if(id>=10){
            var ch = Game.NewSprite(112,220+add,"ch_n0"+(id/10),41);
            ch.transform.parent = go.transform;
        }
        // Sections of 10 or more get a tens digit at x 112 and the units digit moves to 142, so
        // section 12 uses ch_n01 then ch_n02.
        var ch0 = Game.NewSprite(112+(id>=10?30:0),220+add,"ch_n0"+(id%10),41);
        ch0.transform.parent = go.transform;

        //左に１から６までの数字を置く
        var texts=new string[]{ara.ch1,ara.ch2,ara.ch3,ara.ch4,ara.ch5,ara.ch6};
        //リストの中で使われているやつを置く
        
        for(int ofs=0;ofs<texts.Length;ofs++){
            var ch1 = Game.NewSprite(165+ofs*80,200+add,"ch_ic_"+texts[ofs],42);
            ch1.transform.parent = go.transform;
        }
        //折り返し
        var loops=ara.loop.Split(':');
        // The loop field must be exactly two colon-separated parts to draw its pair of sprites 40
        // px apart; any other form draws nothing.
        if(loops.Length==2){
            //左下
            var ch1 = Game.NewSprite(606,180+add,"ch_lg_"+loops[0],42);
            ch1.transform.parent = go.transform;
            //右下
            var ch2 = Game.NewSprite(606,180+add+40,"ch_lg_"+loops[1],42);
            ch2.transform.parent = go.transform;
        }
        if(ara.branch=="1"){
            //右下
            var ch3 = Game.NewSprite(650,216+add,"ch_c",43);
            ch3.transform.parent = go.transform;
        }
        
        
        if(ara.label == SaveData.Slot.LastSaveLabel){
            //最終位置を追加
            var ainame=Game.NewSprite(53,212+add-15,"ch_d",43);
            ainame.transform.parent = go.transform;
            // Invoking the click here shows the last saved entry's title, detail and read button
            // as soon as the chart opens.
            highlite.OnClicked();
            Now=highlite;
        }
        //スクロールに追加
        scroll.Add(go);
        
        // Recomputed after each row over every row so far, so once the last row is added the order
        // covers the whole chapter.
        KeyInput.SetAutoOrder(KeyButton.ToArray(),1,1,float.MaxValue,float.MaxValue);
        key.FirstTarget=KeyButton[0].gameObject;

        return go;
    }

    int FindPageFromLabel(string label){
        int chapter=-1;
        foreach(var lines in ScriptLines.Values){
            foreach(var line in lines){
                if(line.label==label){
                    chapter=line.chapter;
                    return chapter;
                }
            }
        }
        return chapter;
    }

    void Update () {
    }

    void End(){
        Game.ReturnScene();
    }

    /// <summary>
    /// One row of the index file; ChartBox fills in button so that clicks can highlight this row
    /// among KeyButton.
    /// </summary>
    class ArasujiObject{
        internal string ch1;
        internal string ch2;
        internal string ch3;
        internal string ch4;
        internal string ch5;
        internal string ch6;
        internal string loop;
        internal int chapter;
        internal int section;
        internal string branch;
        internal int flag;
        internal string script;
        internal string label;
        internal string detail;
        internal Button button;
    }
}
