/*
 * Runs a script-driven visual novel scene: plain text lines of the loaded Script are collected
 * into a buffer, and lines starting with "#" are parsed by Program and dispatched as commands
 * inside Operate. Most commands both change the view (sprites, sound, message window, shogi board)
 * and store their own command string into SaveData.Slot, so Load can replay those strings to
 * rebuild the screen and then resume from the saved label. Update drives Auto and Skip playback,
 * counts down Wait timers and shows the status hints, while the bottom buttons and key handlers
 * change speed and status or open the menu, backlog and note screens. The fields operating,
 * waiting, status and chapterSkip are the shared gates that decide whether Operate may advance,
 * draw, or only record state. Choices, shogi selections, autosaves and movies clear operating and
 * later set it again from callbacks that call Operate to resume.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;
using System.Text.RegularExpressions;

public class MainScene : SceneBase
{
	/// <summary>
	/// Number of character slots; Load clears and replays this many slots, and bustSprite and
	/// charaNum are also sized for ten entries.
	/// </summary>
	public const int SLOT_SIZE = 10;
	/// <summary>
	/// Number of item entries per slot that Load replays from SaveData.Slot.ImgItem.
	/// </summary>
	public const int ITEM_SIZE = 10;

	/// <summary>
	/// Which overlay currently owns the scene; an Operate call with no string only advances in
	/// Normal, and the menu, backlog and hide transitions check and set this value.
	/// </summary>
	public enum Status
	{
		Normal,
		Menu,
		Backlog,
		Hide,
		Chart
	}

	/// <summary>
	/// Playback mode: Update advances the script on its own in Auto, and steps through already-read
	/// text in Skip.
	/// </summary>
	public enum Speed
	{
		Normal,
		Skip,
		Auto
	}

	/// <summary>
	/// Position in script.Data of the line most recently handled; Operate increments it before
	/// reading, so it points at the last executed line.
	/// </summary>
	public int Index;
	/// <summary>
	/// Comparison register read by If and JumpC; it is written by choice buttons, CmpS, CmpC, CmpP
	/// and the ShogiSelect callback.
	/// </summary>
	int Cmp;

	/// <summary>
	/// Indexes into the four texture-name arrays below, so every array must keep this order and
	/// have at least seven entries; SKIP_NO is the greyed skip image that SetAlready uses when the
	/// current text has not been read.
	/// </summary>
	enum ButtonTexture
	{
		MENU = 0,
		CHART = 1,
		DATA = 2,
		LOG = 3,
		AUTO = 4,
		SKIP = 5,
		SKIP_NO = 6
	}

	/// <summary>
	/// Pressed-state textures for the bottom buttons, indexed by ButtonTexture.
	/// </summary>
	static readonly string[] ButtonTextureOn =
	{
		"xb12_on",
		"xb05_on",
		"xb15_on",
		"xb04_on",
		"xb01_on",
		"xb02_on",
		"xb02_gray",
	};

	/// <summary>
	/// Normal-state textures for the bottom buttons, indexed by ButtonTexture; SetAlready swaps the
	/// skip entry with the SKIP_NO entry.
	/// </summary>
	static readonly string[] ButtonTextureOff =
	{
		"xb12_off",
		"xb05_off",
		"xb15_off",
		"xb04_off",
		"xb01_off",
		"xb02_off",
		"xb02_gray",
	};

	
	/// <summary>
	/// PC-key variants of the pressed textures; callers prefix each entry with "ui_v_pc/ui/".
	/// </summary>
	static readonly string[] ButtonTextureOn_PCKey =
	{
		"ps_xb12_on",
		"xb05_on",
		"ps_xb15_on",
		"ps_xb04_on",
		"ps_xb01_on",
		"ps_xb02_on",
		"ps_xb02_gray"
	};
	
	/// <summary>
	/// PC-key variants of the normal textures, also used with the "ui_v_pc/ui/" prefix.
	/// </summary>
	static readonly string[] ButtonTextureOff_PCKey =
	{
		"ps_xb12_off",
		"xb05_off",
		"ps_xb15_off",
		"ps_xb04_off",
		"ps_xb01_off",
		"ps_xb02_off",
		"ps_xb02_gray"
	};

	/// <summary>
	/// Value CmpP stores in Cmp; the same constant also serves as the batch size between yields in
	/// DoChapterSkip, the sortingOrder of notices, the three-digit threshold in ShowNewTipsCount
	/// and the id cutoff for drawing flag numbers in Key.
	/// </summary>
	const int CMP_P = 100;

    //UI buttons of game scene
    Button buttonMenu;
    /// <summary>
    /// Bottom-row buttons; the ones that are created are added to buttonUI so Hide, Unhide and
    /// ButtonHide move or toggle them together.
    /// </summary>
    Button buttonChart;
    Button buttonData;
    Button buttonAuto;
    Button buttonSkip;
    Button buttonLog;

	/// <summary>
	/// Main text renderer; MesEnd feeds it the buffered page and stores its returned text in the
	/// backlog.
	/// </summary>
	Message message;
	/// <summary>
	/// Speaker name renderer, parented to nameBack in SceneStart so it moves and hides with the
	/// name plate.
	/// </summary>
	Message nameMessage;

	/// <summary>
	/// Full-screen transparent button that advances the text on tap; WipeOut and WipeIn also tint
	/// and fade it to cover the screen.
	/// </summary>
	Button white;
    /// <summary>
    /// Full-screen sprite tinted black at start; BgColor recolours it.
    /// </summary>
    SpriteBase bgWhite;
    SpriteBase messageBox; //Dialog window
    SpriteBase nameBack; //Name tips background
    public Speed speed;
	

    /// <summary>
    /// Current background sprite; ImgBack destroys and replaces it, ImgBackOff removes it, and
    /// FadeTo/MoveTo/RotateTo target it for id 10.
    /// </summary>
    SpriteBase bgBack;
    /// <summary>
    /// Update shows this hint only while speed is Skip on already-read text, and autoToast only
    /// while speed is Auto.
    /// </summary>
    SpriteBase skipToast; //Fast-forward hint
    SpriteBase autoToast; //Automatic play hint
    SpriteBase messageToast; //Waiting-for-input hint
    SpriteBase hideToast;
    SpriteBase kokuhaku; //Confession characters
    SpriteBase kokuhaku_h;  //heartbeat

    /// <summary>
    /// Anchor objects whose positions MesType copies onto the message, choosing the window layout
    /// or the full-screen layout.
    /// </summary>
    GameObject MESBOX_WINDOW;
    GameObject MESBOX_FULL;

    /// <summary>
    /// Backlog entries in play order; MesEnd caps it at 50 by dropping the oldest entry, and Load
    /// clears it.
    /// </summary>
    Queue<BackLog> backLogList = new Queue<BackLog>();
    /// <summary>
    /// Script currently being read; Jump replaces its contents when the target file differs and
    /// Load creates a new one.
    /// </summary>
    Script script = new Script();
    /// <summary>
    /// Checked before almost every user action; Hide, ShowBacklog and the menu button move it away
    /// from Normal, and Unhide, BacklogClosed and MenuClosed move it back.
    /// </summary>
    public Status status;
	/// <summary>
	/// True while a voice started by MesSta is playing; Auto mode does not call Operate until the
	/// voice callback clears it.
	/// </summary>
	bool voiceWait;
    /// <summary>
    /// While true, Operate records state-changing commands into SaveData.Slot and then returns
    /// before drawing anything; DoChapterSkip sets it around its fast scan.
    /// </summary>
    bool chapterSkip;
    /// <summary>
    /// Master gate for advancing: an Operate call with no string returns while it is false, and
    /// choices, waits on replay, autosave, movies and shogi selection clear it until their
    /// callbacks set it again.
    /// </summary>
    bool operating;
	/// <summary>
	/// Set only at stopping points such as a finished page or a shown choice, and cleared whenever
	/// a new line is read, so menu, note and log actions only open on a settled state.
	/// </summary>
	bool savable;
    /// <summary>
    /// Seconds left in the current Wait; Update subtracts deltaTime each frame and calls Operate on
    /// the frame it crosses zero, after which it keeps going negative, which the Skip step in
    /// Update requires.
    /// </summary>
    float waiting = 0;
    /// <summary>
    /// Tap debounce: each tap sets it to 0.3 seconds and further taps are ignored until Update has
    /// counted it down past zero.
    /// </summary>
    float tapWait = 0;
    /// <summary>
    /// Last value given by the data command; the command string itself is stored in
    /// SaveData.Slot.Date for Load.
    /// </summary>
    public string date;
    bool secret;
    /// <summary>
    /// Set by FlagMesAuto to force Auto playback; taps on the screen are ignored while it is true.
    /// </summary>
    bool flagMesAuto;

    /// <summary>
    /// Whether the name plate should be visible, so MesWin and Unhide can bring it back after
    /// hiding the window.
    /// </summary>
    bool showName;


    StringBuilder sb = new StringBuilder();
    /// <summary>
    /// Per-slot container objects created by ImgBust, each holding a child named BODY; a null entry
    /// means the slot is empty.
    /// </summary>
    GameObject[] bustSprite = new GameObject[10];
    /// <summary>
    /// Character number shown in each slot, used to look up face, emotion and item texture tables
    /// for that slot.
    /// </summary>
    int[] charaNum = new int[10];
    /// <summary>
    /// Set by L labels and the Save command, and consumed at the next MesEnd, which runs AutoSave
    /// once.
    /// </summary>
    bool autoSave;

    /// <summary>
    /// Speaker name set by MesName; MesEnd prefixes it to the backlog entry and then clears it, so
    /// each page needs its own MesName.
    /// </summary>
    string charaName = "";

    /// <summary>
    /// Voice of the current page in "file|id" form, stored with each backlog entry; empty when the
    /// page has no voice.
    /// </summary>
    string lastVoice;
    /// <summary>
    /// Label recorded by Save as the resume point, updated by L/X commands and by Jump.
    /// </summary>
    string lastLabel;
    /// <summary>
    /// Whether the current label had already been read; skipping only starts when it is true, and
    /// MesEnd drops back to Normal speed on unread text.
    /// </summary>
    public bool already;
    List<SpriteBase> buttonUI = new List<SpriteBase>();
    /// <summary>
    /// Last effect id from SoundEffect, stored with every backlog entry; it starts at -1 before any
    /// SoundEffect command.
    /// </summary>
    int soundEffect = -1;


    /// <summary>
    /// Choice bars, buttons and condition markers created for the current selection; all are
    /// destroyed when one choice is picked or when Load runs.
    /// </summary>
    List<GameObject> dialogList = new List<GameObject>();
    /// <summary>
    /// Notices waiting while another is on screen; ShowNotice keeps at most three and drops the
    /// oldest.
    /// </summary>
    Queue<Notice> NoticeQueue = new Queue<Notice>();

    int CurrentFrame;
    /// <summary>
    /// Frames since the bottom buttons were last restored; Update hides them once it reaches 150
    /// when the ButtonHide option is on.
    /// </summary>
    int ButtonHideCount = 0;
    /// <summary>
    /// Invisible strip that brings hidden buttons back; it is non-null exactly while ButtonHide has
    /// moved the buttons away.
    /// </summary>
    Button buttonRestore;

	int quakeFlag = 0;

	public bool LoadFlag = false;

    /// <summary>
    /// Parent object for buttons made by the Button command between SelectGroup and EndSelectGroup;
    /// a picked button fades and destroys the whole group.
    /// </summary>
    GameObject SelectButtonGroup;

    /// <summary>
    /// True only while Load replays saved commands, so the Shogi command keeps the saved turn,
    /// blink and zoom strings instead of clearing them.
    /// </summary>
    bool loading;

	/// <summary>
	/// A notice held in NoticeQueue; function picks the background image and what the read button
	/// opens, and id is passed to that screen.
	/// </summary>
	struct Notice
	{
		internal string message;
		internal string function;
		internal string id;
		internal bool queued;
	}

    /// <summary>
    /// One backlog entry; message already holds the text returned by Message.Mes, with the rendered
    /// name in front when a speaker was set.
    /// </summary>
    public struct BackLog
    {
        public string message;
        public string voice;
        public Color color;
        public int voiceEffect;

        public BackLog(string message, string voice, Color color, int voiceEffect)
        {
            this.message = message;
            this.voice = voice;
            this.color = color;
            this.voiceEffect = voiceEffect;
        }
    }
    /// <summary>
    /// Queues work that runs after the scene change to "MainScene" finishes: a new game resets the
    /// slot, jumps to the label and starts reading, while a load starts the Load coroutine that
    /// replays the saved slot.
    /// </summary>
    public static void StartMain(string script, string label, bool isLoad = false, bool isBad = false)
    {
        Debug.Log("主场景开始");
        AddSceneChangeTask(() =>
        {
            Game.ShowLoading(true);
            GameObject main = GameObject.Find("MainScene");
            if (main != null)
            {
                MainScene mainScene = main.GetComponent<MainScene>();
                mainScene.savable = false;
                if (!isLoad)
                {
                    //ロード以外はスロットなどのデータを初期化
                    SaveData.DefSlot();
                    // Jump leaves Index on the label's line and Operate increments before reading,
                    // so reading starts on the line right after the one Jump stored.
                    mainScene.Jump(script, label);
                    mainScene.operating = true;
                    mainScene.Operate(null);
                }
                else
                {
                    //ロードしたらスロット情報からデータを上書き
                    mainScene.StartCoroutine(mainScene.Load());
                    // Load runs up to its first yield inside StartCoroutine, so this keeps Operate
                    // stopped until Load sets operating back to true after the replay.
                    mainScene.operating = false;
                }
                // Read by the End command, which sends a bad-end run to EndlistScene instead of
                // the title.
                SaveData.Slot.FromBadEnd = isBad;
                Game.ShowLoading(false);
            }
        });
        Game.ChangeScene("MainScene", Game.SceneMode.Single);
    }
    /// <summary>
    /// Blocks menu, note, log and flick actions during a Wait, and otherwise reports whether the
    /// script reached a stopping point.
    /// </summary>
    bool CheckSavable()
    {
        if (waiting > 0)
            return false;
        return savable;
    }
    /// <summary>
    /// Builds the message window, name plate, heartbeat overlay, bottom buttons, tap target, key
    /// bindings and status hints; operating stays false until StartMain begins reading.
    /// </summary>
    public override void SceneStart()
    {
        base.SceneStart();

        message = GameObject.Find("MainScene/Message").GetComponent<Message>();
        nameMessage = GameObject.Find("MainScene/Name").GetComponent<Message>();


        //メッセージ用の背景
        messageBox = Game.NewSprite(0, 466, "x00_c00", 490);
        // Window opacity is a quarter of the saved Opacity setting; SceneActivate applies it again
        // when returning from other scenes.
        messageBox.gameObject.SetAlpha(0.25f * save.Opacity);
        
        
        nameBack = Game.NewSprite(0, 396, "x07", 490);
        nameBack.gameObject.SetAlpha(0.25f * save.Opacity);

        // Parenting the name text to its plate makes Hide's slide and MesWin's toggles affect both
        // together.
        nameMessage.transform.parent = nameBack.transform;
        nameBack.gameObject.SetActive(false);

        kokuhaku = Game.NewSprite_ByCenterXY(30, 645, "wl_base", 515);
        kokuhaku_h = Game.NewSprite_ByCenterXY(30, 645, "wl_h00", 516);

        // The heartbeat layer is a child of the base sprite so hiding or sliding the base also
        // affects it.
        kokuhaku_h.transform.SetParent(kokuhaku.transform);
        kokuhaku.gameObject.SetActive(false);




        //左下にあるボタンを設置
        buttonMenu = Game.NewButton_ByCenterXY(313, 690, ButtonTextureOff[(int)ButtonTexture.MENU], 520);
        // Each bottom button is centred at y 690, 218 pixels apart, and receives separate PC-key
        // textures built from the "ui_v_pc/ui/" prefix plus the PCKey arrays.
        buttonMenu.SetNormalImage_KeyPC("ui_v_pc/ui/" + ButtonTextureOff_PCKey[(int)ButtonTexture.MENU]);
        buttonMenu.SetPressedImage(ButtonTextureOn[(int)ButtonTexture.MENU], "ui_v_pc/ui/"+ ButtonTextureOn_PCKey[(int)ButtonTexture.MENU]);
        // Opens only from Normal status at a savable point: it stops auto or skip, slides the
        // MenuUI up from y -720 to -510 in 0.2 s, saves the resume state and disables key input
        // until MenuClosed.
        buttonMenu.OnClicked = () =>
        {
            if (status != Status.Normal) return;
            if (!CheckSavable()) return;

            SpeedNormal();
            GameObject menu = new GameObject();
            menu.name = "MenuUI";
            MenuUI menuUi = menu.AddComponent<MenuUI>();
            menuUi.Create(this);
            menuUi.transform.position = new Vector3(0, -720);
            iTween.MoveTo(menu, new Vector3(0, -510, 0), 0.2f);
            Save();
            status = Status.Menu;
            key.Enabled = false;

        };
        buttonUI.Add(buttonMenu);


        //回想モード
        buttonData = Game.NewButton_ByCenterXY(531, 690, ButtonTextureOff[(int)ButtonTexture.DATA], 520);
        // Saves the resume state before opening the note screen so the slot matches the point the
        // player left from.
        buttonData.OnClicked = () =>
        {
            if (!CheckSavable()) return;
            if (status != Status.Normal && status != Status.Menu) return;
            SpeedNormal();

            Save();
            WordScene.OpenWordScene(WordScene.WordData.Note);
        };
        buttonUI.Add(buttonData);

        //PCショートカット 回想モード
        buttonData.SetNormalImage_KeyPC("ui_v_pc/ui/" + ButtonTextureOff_PCKey[(int)ButtonTexture.DATA]);
        buttonData.SetPressedImage(ButtonTextureOn[(int)ButtonTexture.DATA], "ui_v_pc/ui/" + ButtonTextureOn_PCKey[(int)ButtonTexture.DATA]);

        //LOG
        buttonLog = Game.NewButton_ByCenterXY(749, 690, ButtonTextureOff[(int)ButtonTexture.LOG], 520);
        // Opens the backlog from Normal or Menu status at a savable point.
        buttonLog.OnClicked = () =>
        {
            if (!CheckSavable()) return;

            if (status != Status.Normal && status != Status.Menu) return;
            ShowBacklog();
        };
        buttonUI.Add(buttonLog);

        //PCショートカット バックログ
		buttonLog.SetNormalImage_KeyPC("ui_v_pc/ui/" + ButtonTextureOff_PCKey[(int)ButtonTexture.LOG]);
		buttonLog.SetPressedImage(ButtonTextureOn[(int)ButtonTexture.LOG], "ui_v_pc/ui/" + ButtonTextureOn_PCKey[(int)ButtonTexture.LOG]);

        //AUTO
        buttonAuto = Game.NewButton_ByCenterXY(967, 690, ButtonTextureOff[(int)ButtonTexture.AUTO], 520);
        // Toggles Auto: Normal or Skip switches to Auto, and Auto switches back to Normal.
        buttonAuto.OnClicked = () =>
        {
            if (status != Status.Normal && status != Status.Menu) return;
            if (speed == Speed.Normal || speed == Speed.Skip)
            {
                speed = Speed.Auto;
            }
            else
            {
                SpeedNormal();
            }
        };
        buttonUI.Add(buttonAuto);

        //PCショートカット オート
        buttonAuto.SetNormalImage_KeyPC("ui_v_pc/ui/" + ButtonTextureOff_PCKey[(int)ButtonTexture.AUTO]);
        buttonAuto.SetPressedImage(ButtonTextureOn[(int)ButtonTexture.AUTO], "ui_v_pc/ui/" + ButtonTextureOn_PCKey[(int)ButtonTexture.AUTO]);

        //SKIP
        buttonSkip = Game.NewButton_ByCenterXY(1185, 690, ButtonTextureOff[(int)ButtonTexture.SKIP], 520);
        // Skip can be turned on only for already-read text, but the check lets it be turned off at
        // any time because speed is already Skip.
        buttonSkip.OnClicked = () =>
        {
            if (!already && speed != Speed.Skip) return;
            if (status != Status.Normal && status != Status.Menu) return;
            if (speed == Speed.Normal || speed == Speed.Auto)
            {
                SpeedSkip();
            }
            else
            {
                SpeedNormal();
            }
        };
        buttonUI.Add(buttonSkip);

        //PCショートカット メッセージスキップ
        buttonSkip.SetNormalImage_KeyPC("ui_v_pc/ui/" + ButtonTextureOff_PCKey[(int)ButtonTexture.SKIP]);
        buttonSkip.SetPressedImage(ButtonTextureOn[(int)ButtonTexture.SKIP], "ui_v_pc/ui/" + ButtonTextureOn_PCKey[(int)ButtonTexture.SKIP]);

        //フルスクリーンボタン
        white = Game.NewButton(0, 0, "white", 0);
        // The "white" texture scaled by 80 x 45 covers the full screen, so the button catches taps
        // anywhere not taken by another button.
        white.Scale(new Vector2(80, 45));
        // Tap order matters: auto or skip is stopped first, then message.Skip() gets the chance to
        // finish the current text, and Operate only advances when Skip returns false; a hidden
        // window is restored only when no Wait is running.
        white.OnClicked = () =>
        {
            Debug.Log("Index=" + Index);
            if (status == Status.Menu) return;
            if (flagMesAuto) return;
            if (tapWait > 0) return;

            if (speed == Speed.Skip || speed == Speed.Auto)
            {
                SpeedNormal();
            }

            if (!message.Skip())
            {
                Operate();
            }


            if (status != Status.Normal && waiting <= 0)
            {
                Unhide();
            }
            tapWait = 0.3f;
        };
		// The submit key reuses the tap handler so both inputs share the same checks.
		key.OnSubmitKey = () =>
		{
			white.OnClicked();
		};
		if ( buttonMenu != null )
		key.ShortcutMenu = buttonMenu;
		// R1 cycles Normal to Auto to Skip to Normal; SpeedSkip does nothing on unread text, so
		// from Auto on unread text the speed stays Auto.
		key.OnR1Key = () =>
		{
			if (status != Status.Normal && status != Status.Menu) return;
			if ( speed == Speed.Normal )
			{
				SpeedAuto();
			}
			else if ( speed == Speed.Auto )
			{
				SpeedSkip();
			}
			else
			{
				SpeedNormal();
			}
			
		};
		if ( buttonLog != null )
		key.ShortcutL1 = buttonLog;
		if ( buttonData != null )
		key.ShortcutOption = buttonData;
		
		// Flick down hides the window and flick up opens the log, both only at a savable point.
		key.OnFlick = ( KeyInput.Direction d,int touchId ) =>
		{
			if (!CheckSavable()) return;
			if ( d == KeyInput.Direction.Down )
			{
				Hide();
			}
			else if ( d == KeyInput.Direction.Up )
			{
				buttonLog.OnClicked();
			}
		};

		// Cancel always returns to Normal speed, restores a hidden window and removes any notice
		// on screen.
		key.OnCancelKey = () =>
		{
			SpeedNormal();
			if ( status == Status.Hide ) Unhide();
			var notice = GameObject.Find("Notice");
			if ( notice )
			{
				Destroy(notice);
			}
            
        };


		// Placed one z step from the menu button and made fully transparent so it stays an
		// invisible tap target.
		white.gameObject.SetZ(buttonMenu.gameObject.Z () + 1);
		white.gameObject.SetAlpha(0);


        //黒いフェードイン、アウト用
        bgWhite = Game.NewSprite(0, 0, "white", 0);
        // The scaled full-screen sprite is tinted black and used as the backdrop behind the
        // background.
        bgWhite.name = "bgWhite";
        bgWhite.Scale(new Vector2(80, 45));
        bgWhite.gameObject.SetColor(Color.black);

        // The window anchor is moved to the message's starting position, so MesType 0 can later
        // restore that position.
        MESBOX_WINDOW = GameObject.Find("MainScene/MESBOX_WINDOW");
        MESBOX_WINDOW.transform.position = message.transform.position;

        MESBOX_FULL = GameObject.Find("MainScene/MESBOX_FULL");

        // Both speed hints share a spot and animate between two frames; Update decides which one
        // is visible.
        skipToast = Game.NewSprite(1149, 471, "skip_01", 521);
        skipToast.gameObject.SetActive(false);
        skipToast.SetAnimation(20, "skip_01", "skip_02");

        autoToast = Game.NewSprite(1149, 471, "auto_01", 521);
        autoToast.gameObject.SetActive(false);
        autoToast.SetAnimation(20, "auto_01", "auto_02");

        messageToast = Game.NewSprite(1173, 611, "a01_1", 550);
        // The integer division gives an animation interval of 3.
        messageToast.SetAnimation(15/5, "a01_1", "a01_2", "a01_3", "a01_4", "a01_5", "a01_6", "a01_7", "a01_8");
        messageToast.gameObject.SetActive(false);

		// Draws the new-notes badge on the data button at start, and again after every activation.
		ShowNewTipsCount();

        operating = false;
    }

    /// <summary>
    /// Runs when the scene becomes active again, reapplying settings that other screens may have
    /// changed.
    /// </summary>
    public override void SceneActivate()
    {
        base.SceneActivate();
        if (messageBox != null)
        {
            messageBox.gameObject.SetAlpha(0.25f * save.Opacity);
        }

        if (nameBack != null)
        {
            nameBack.gameObject.SetAlpha(0.25f * save.Opacity);
        }


        // Calling the restore strip's release handler brings hidden bottom buttons back after
        // returning.
        if (buttonRestore != null)
        {
            buttonRestore.OnReleased();

        }
        // With the all-skip setting on, every text counts as read so skip is available.
        if (SaveData.Common.AllSkip)
        {
            SetAlready(true);
        }

        // Returning from the chart screen puts the scene back into Normal status.
        if (status == Status.Chart) { status = Status.Normal; }

        // A custom dialog still open keeps key input disabled.
        if (GameObject.Find("CustomDialog") != null)
        {
            key.Enabled = false;
        }

         ShowNewTipsCount();

        


    }



    void FixedUpdate()
    {

    }


    void Update()
    {
        // Skip moves on one step at a time once the text has finished drawing. skipWaitFlag stops a
        // second DoOperate from starting while one is still pending.
        if (speed == Speed.Skip && already &&
            !message.Skip() && !nameMessage.Skip() && waiting < 0 && operating && !skipWaitFlag)
        {
            // The flag is set before starting the coroutine so later frames see it and do not
            // start a second step.
            skipWaitFlag = true;
            StartCoroutine(DoOperate());
        }

        // Only one speed hint is visible at a time, and the skip hint appears only when skip is
        // active on read text.
        if (speed == Speed.Skip && already)
        {
            if (!skipToast.isActiveAndEnabled)
            {
                skipToast.gameObject.SetActive(true);
            }

            if (autoToast.isActiveAndEnabled)
            {
                autoToast.gameObject.SetActive(false);
            }
        }
        else if (speed == Speed.Auto)
        {
            if (skipToast.isActiveAndEnabled)
            {
                skipToast.gameObject.SetActive(false);
            }
            if (!autoToast.isActiveAndEnabled)
            {
                autoToast.gameObject.SetActive(true);

            }
            // In Auto, Operate is attempted every frame once the message no longer reports
            // IsSkipping and no voice is pending; Operate's own checks on operating, waiting and
            // status stop it at choices and waits.
            if (!message.IsSkipping() && !voiceWait)
            {
                Operate();
            }
        }
        else
        {
            if (skipToast.isActiveAndEnabled)
            {
                skipToast.gameObject.SetActive(false);
            }

            if (autoToast.isActiveAndEnabled)
            {
                autoToast.gameObject.SetActive(false);
            }
        }

        // The waiting-for-input hint appears only in Normal speed and status, while operating with
        // an active message, and when message.Check() returns false.
        if (!message.Check() && status == Status.Normal && message.isActiveAndEnabled && operating && speed == Speed.Normal)
        {
            if (!messageToast.isActiveAndEnabled)
            {
                messageToast.gameObject.SetActive(true);
            }
        }
       
        else
        {
            if (messageToast.isActiveAndEnabled)
            {
                messageToast.gameObject.SetActive(false);
            }
        }


        //待ちが終わったら次の処理実行
        if (waiting > 0 && waiting - Time.deltaTime <= 0)
        {
            // This fires on the single frame where waiting crosses zero: with waiting 0.02 and
            // deltaTime 0.016 it only drops to 0.004, and on the next frame it is zeroed and
            // Operate runs.
            waiting = 0;
            Operate();
        }
        waiting -= Time.deltaTime;

        tapWait -= Time.deltaTime;

        ButtonHideCount++;
        // At 150 frames, about 2.5 seconds at 60 fps, the buttons slide away; the check on
        // buttonRestore stops this from repeating while they are already hidden.
        if (save.ButtonHide && ButtonHideCount >= 150 && buttonRestore == null)
        {
            ButtonHide();
        }
        


        CurrentFrame++;

    }

    /// <summary>
    /// Static, so the flag is shared by every MainScene instance.
    /// </summary>
    static bool skipWaitFlag = false;
    /// <summary>
    /// Steps once for Skip: it waits until the end of the frame before running Operate, and clears
    /// the flag one frame later, so Update starts at most one step per frame.
    /// </summary>
    IEnumerator DoOperate()
    {
        yield return new WaitForEndOfFrame();
        Operate();
        yield return new WaitForEndOfFrame();
        skipWaitFlag = false;
    }

    /// <summary>
    /// Script interpreter. With no argument it reads the next line and keeps looping line by line
    /// until a command breaks or returns or operating is cleared; with a string it runs that line
    /// first, which Load, DoChapterSkip and nested Wait calls use. Any exception is caught and
    /// logged with the file name and a one-based line number.
    /// </summary>
    public void Operate(string str = null)
    {
        try
        {
                    // The gates on operating, waiting and status apply only to reading the next
                    // line; explicit command strings always run.
                    if (str == null)
            {
                if (!operating || waiting > 0)
                    return;
                if (status != Status.Normal)
                    return;
                // When the script has no further line, str stays null and the call returns without
                // doing anything.
                if (script.Data.Count > Index + 1)
                {
                    Index++;
                    savable = false;
                    str = script.Data[Index];
                }
            }
            if (str == null || str == "")
                return;

            //色
            Color col = Color.clear;
            // Set by Ret; when an End command is reached in the same call with value 1, a purchase
            // dialog follows the return to the title.
            int endFlag = 0;

            // Name colours indexed by MesName's second parameter; out-of-range indexes fall back
            // to entry 0.
            Color[] hairColor = new Color[]
            {new Color(1f, 1f, 1f),
                new Color(0.8745098f, 0.6352941f, 0.011764706f),
                new Color(0.7372549f, 1f, 0.2784314f),
                new Color(0.9764706f, 0.8823529f, 0.24313726f),
                new Color(0.6627451f, 0.9647059f, 0.93333334f),
                new Color(0.92156863f, 0.7764706f, 0.81960785f),
                new Color(0.40392157f, 0.627451f, 0.69411767f),
                new Color(0.7764706f, 0.69803923f, 0.69411767f),
                new Color(0.7490196f, 0.6352941f, 0.88235295f),
                new Color(0.99607843f, 0.4117647f, 0.7058824f),
                new Color(0.9843137f, 0.43529412f, 0.36078432f),
                new Color(1f, 0f, 0f)
            };

            // Message colours indexed by MesColor's parameter.
            Color[] mesColor = new Color[]
            {
                new Color(1f, 1f, 1f),
                new Color(1f, 0f, 0f),
                new Color(0, 1, 1),
                new Color(0.5019608f, 0.5019608f, 0.5019608f),//GRAY
            };




            while (true)
            {
                // Anything starting with "#" is a command; other lines are page text for the
                // buffer.
                if (str.StartsWith("#"))
                {
                    string body = null;
                    string[] param = null;
                    Program(str, out body, out param);
                    // MesEnd flushes the buffered page to the message, passing true as the second
                    // argument in Skip, and records the result in the backlog.
                    if (body == "MesEnd")
                    {
                        // During a chapter skip nothing is drawn, and the page buffer is left as
                        // it is.
                        if (chapterSkip)
                            return;
                        string s = sb.ToString();
                        sb = new StringBuilder();
                        string mes = "";
                        if (speed == Speed.Skip)
                        {
							mes = message.Mes(s, true);
                        }
                        else
                        {
							mes = message.Mes(s);
                        }
                        //名前を表示しているときは、名前とメッセージをバックログに追加
                        if (charaName != "")
                        {
							// The rendered name is put in front of the message text so the backlog
							// entry shows both.
							mes = nameMessage.Mes(charaName, true) + mes;
                        }
                        else
                        {
                            // col is local to this Operate call, so it holds a name colour only
                            // when MesName ran earlier in the same call.
                            col = Color.white;
                        }

                        backLogList.Enqueue(new BackLog(mes, lastVoice, col,soundEffect));

                        // Keeps the backlog at 50 entries at most; the 51st page removes the
                        // oldest one.
                        if (backLogList.Count > 50)
                            backLogList.Dequeue();

                        charaName = "";
                        if (status != Status.Hide)
                        {
                            message.gameObject.SetActive(true);
                        }
                        // An autosave requested by a label or Save command runs once the page is
                        // shown.
                        if (autoSave)
                        {
                            AutoSave();
                        }
                        // Reaching unread text ends Skip mode here.
                        if (!already && speed == Speed.Skip)
                        {
                            SpeedNormal();
                        }
                        // The page is complete, so saving is allowed; the break stops the loop
                        // until a tap or Auto calls Operate again.
                        savable = true;
                        break;
                    }
                    else if (body == "MesSta")
                    {
                        if (chapterSkip)
                            return;
                        // voice
                        if (param.Length >= 2)
                        {
                            // Voice plays unless skipping read text; lastVoice is recorded either
                            // way so the backlog can replay it. "#MesSta()" yields one empty
                            // parameter, so it clears lastVoice.
                            if (!(speed == Speed.Skip && already))
                            {
                                voiceWait = true;
                                SoundController.PlayVoice(param[0], param[1], () =>
								                          {
									voiceWait = false;
								});
							}
							lastVoice = param[0] + "|" + param[1];
						}
						else
						{
							lastVoice = "";
                        }
                    }
					
                    else if (body == "Select" || body == "SelectLimited")
                    {
						// First parameter is the number of choices; the rest are the choice texts,
						// or text and condition pairs for SelectLimited. The break stops reading
						// until a choice is clicked.
						int num = int.Parse(param[0]);
						string[] args = new string[param.Length - 1];
						Array.Copy(param, 1, args, 0, param.Length - 1);
						SelectButton(num, args, body == "SelectLimited");
						savable = true;
						break;
					}
					
					else if (body == "SelectGroup")
					{
						// Starts a new button group, destroying any previous group first.
						if (SelectButtonGroup != null)
						{
							Destroy(SelectButtonGroup);
						}
						SelectButtonGroup = Game.NewGameObject();
					}
					else if (body == "EndSelectGroup")
					{
						// Gives the grouped buttons keyboard order and focuses the first child,
						// then stops reading until one of the buttons is clicked.
						KeyInput.SetAutoOrder(GameExtention.GetChildrenComponent<Button>(SelectButtonGroup.transform),
											  1, 1, float.MaxValue, float.MaxValue);
						key.FirstTarget = SelectButtonGroup.transform.GetChild(0).gameObject;
						operating = false;
						SpeedNormal();
						savable = true;
						break;
					}
					else if (body == "Button")
					{
						// Adds one button to the current SelectButtonGroup.
						SelectButton(param);
					}

					// その場ジャンプ
					else if (body == "Jump")
                    {
                        // Jump leaves Index on the label line and the loop's Index++ then moves
                        // past it.
                        Jump(script.FileName, param[0]);
                    }

                    else if (body == "JumpC")
                    {

						// Jumps only when Cmp equals the first parameter.
						if (Cmp == int.Parse(param[0]))
						{
							Jump(script.FileName, param[1]);
						}
                    }

                    else if (body == "JumpF")
                    {
						// Jumps to a label in another script file.
						Jump(param[0], param[1]);
                    }

                    //条件分岐
                    else if (body == "If")
                    {
                        // Operators are "0" or "==", "1" or ">=", and "2" or "<="; any other
                        // operator leaves f false and the block is skipped.
                        bool f = false;
                        if (param[0] == "0" || param[0] == "==")
                        {
                            if (Cmp == int.Parse(param[1]))
                                f = true;
                        }
                        else if (param[0] == "1" || param[0] == ">=")
                        {
                            if (Cmp >= int.Parse(param[1]))
                                f = true;
                        }
                        else if (param[0] == "2" || param[0] == "<=")
                        {
                            if (Cmp <= int.Parse(param[1]))
                                f = true;
                        }

                        // FindLine(true) returns the matching Else or EndIf line; the loop's
                        // Index++ then moves past that line, so a false If resumes on the first
                        // line of the Else branch or after EndIf.
                        if (!f)
                        {
                            Index = FindLine(true);
                        }
                    }

                    else if (body == "Else")
                    {
                        // Reached only after running a true branch; FindLine(false) ignores Else
                        // at depth zero and returns the matching EndIf.
                        Index = FindLine(false);
                    }
                    //条件分岐
                    else if (body == "EndIf")
                    {
                        //処理はなし
                    }

					else if ( body == "Quake" )
					{
						// The return ends the whole Operate call in Skip, so the following lines
						// run on the next call.
						if ( speed == Speed.Skip ) return;
						iTween.ShakePosition(GameObject.Find("MainScene/BG"),
						                     iTween.Hash("x", 30f, "y", 30f, "time", 0.5f));
						iTween.ShakePosition(GameObject.Find("MainScene/SLOT"),
											 iTween.Hash("x", 30f, "y", 30f, "time", 0.5f));
					}
                    else if ( body == "QuakeStart" )
					{
                        // The command string is stored before the early return so Load can restart
                        // the shake; the amplitude is 10 per unit, so q 3 shakes by 30 in each
                        // axis for an effectively endless time.
                        SaveData.Slot.QuakeFlag = str;
                        if (chapterSkip || speed == Speed.Skip) return;
						int q = int.Parse(param[0]);
						iTween.ShakePosition(GameObject.Find("MainScene/BG"),
						                     iTween.Hash("x", 10f * q, "y", 10f * q, "time", 99999999));
						iTween.ShakePosition(GameObject.Find("MainScene/SLOT"),
						                     iTween.Hash("x", 10f * q, "y", 10f * q, "time", 99999999));
					}
					else if ( body == "QuakeStop" )
					{
                        // Stopping the tween leaves the objects offset, so both are put back at
                        // the origin.
                        SaveData.Slot.QuakeFlag = str;
                        if (chapterSkip) return;
						var bg = GameObject.Find("MainScene/BG");
						iTween.Stop(bg);
						bg.transform.position = new Vector3(0,0,0);
						var slot = GameObject.Find("MainScene/SLOT");
						iTween.Stop(slot);
						slot.transform.position = new Vector3(0,0,0);
					}
					else if ( body == "Vib" )
					{
                        if ( SaveData.Common.Vibration )
                        {
							Game.Vibrate();
                        }
					}
					else if ( body == "Se" )
					{
						if ( speed != Speed.Skip )
						{
							SoundController.PlaySE(int.Parse(param[0]));
						}
					}
					else if ( body == "Bgm" )
					{
						// An empty parameter replays the stored BgmNumber; during a chapter skip
						// only the number and command are recorded.
						SaveData.Slot.Bgm = str;
						if (chapterSkip)
						{
						    if (param[0] != "")
						    {
						        SaveData.Slot.BgmNumber = param[0];
						    }
							return;
						}
						
						if ( param[0] != "" )
						{
						    SaveData.Slot.BgmNumber = param[0];
							SoundController.PlayBGM(int.Parse(param[0]));
						}
						else
						{
							SoundController.PlayBGM(int.Parse(SaveData.Slot.BgmNumber));
							
						}
						
						SoundController.SetVolume(1);
						
					}
					else if (body == "BgmStop")
					{
						SaveData.Slot.Bgm = str;
						if (chapterSkip) return;
						SoundController.StopBGM();
					}
					else if (body == "BgmOut")
					{
						// Stores a stop command rather than this fade, so Load does not restart
						// the music; the default fade time is 20.
						SaveData.Slot.Bgm = "#BgmStop()";
						if (chapterSkip) return;
						int time = 20;
						if (param.Length != 0 && "" != param[0])
						{
							time = int.Parse(param[0]);
						}
						if (SoundController.IsPlaying())
						{
							SoundController.FadeOut(time);
						}
						else
						{
							SoundController.SetVolume(0);
						}
					}
					else if (body == "BgmIn")
					{
                        // Stores an empty Bgm command so Load replays the saved BgmNumber; without
                        // music playing the volume is just set to full.
                        SaveData.Slot.Bgm = "#Bgm()";
						if (chapterSkip) return;
						int time = 20;
						if (param.Length != 0 && "" != param[0])
						{
							time = int.Parse(param[0]);
						}
						if (SoundController.IsPlaying())
						{
							SoundController.SetVolume(0);
							SoundController.FadeIn(time);
						}
						else
						{
							SoundController.SetVolume(1);
						}
					}
					else if (body == "SoundEffect")
                    {
                        // The effect id is the second parameter and is also kept for the backlog
                        // entries.
                        soundEffect = int.Parse(param[1]);
                        controller.sound.SoundEffect(param[0], soundEffect);
                    }
                    
					else if (body == "SpriteStudioOn")
                    {
                        // Replaces the object named "SLOT" plus the slot under SSView; depth is 20
                        // + 20 * slot, so slot 2 gets z -60, while slot 9 is placed relative to
                        // the menu button.
                        int slot = int.Parse(param[0]);
                        SaveData.Slot.ImgBust[slot] = str;
                        if (chapterSkip) return;
                        Transform child = SSView.transform.Find("SLOT" + slot);
						if (child != null)
						{
							Destroy(child.gameObject);
						}
						int depth = 20 + slot * 20;
						if (slot == 9)
						{
							depth = -(int)buttonMenu.gameObject.Z() - 21;
						}
						UnityEngine.Object showObj = Resources.Load(ViewController.SS_PATH[int.Parse(param[1])]);
						// A missing resource ends the Operate call here, after the old object has
						// already been destroyed.
						if (showObj == null) return;
                        GameObject c = (GameObject)Instantiate(showObj);
						c.transform.parent = SSView.transform;
						c.SetZ(-depth);
						c.name = "SLOT" + slot;
					}
					else if (body == "SpriteStudioOff")
                    {
                        int slot = int.Parse(param[0]);
                        SaveData.Slot.ImgBust[slot] = str;
                        if (chapterSkip) return;
                        Transform child = SSView.transform.Find("SLOT" + slot);
						if (child != null)
						{
							Destroy(child.gameObject);
						}
					}
					else if (body == "ImgBust")
                    {
                        // Parameters are slot, character number, x and a value passed as r, with y
                        // 0 and yAuto true. An occupied slot has its saved data cleared first so
                        // older face, emotion and item commands are not replayed over the new
                        // character.
                        int slot = int.Parse(param[0]);
                        if (bustSprite[slot] != null)
                        {
                            SaveData.ClearBustSlot(slot);
                        }
                        SaveData.Slot.ImgBust[slot] = str;
                        if (chapterSkip) return;
                        ImgBust(int.Parse(param[0]), int.Parse(param[1]), int.Parse(param[2]), 0, int.Parse(param[3]), true);
					}
					else if (body == "ImgBustAdv")
                    {
                        // Parameter order is slot, character, x, y, fade, direction and time; fade
                        // and time are in tenths of a second.
                        int slot = int.Parse(param[0]);
                        if (bustSprite[slot] != null)
                        {
                            SaveData.ClearBustSlot(slot);
                        }
                        SaveData.Slot.ImgBust[slot] = str;
                        if (chapterSkip) return;

                        int direction = int.Parse(param[5]);
                        int fade = int.Parse(param[4]);
                        int time = int.Parse(param[6]);

                        ImgBust(int.Parse(param[0]), int.Parse(param[1]), int.Parse(param[2]), int.Parse(param[3]), 0, false, direction, fade, time);
					}
					else if (body == "ImgBustXY")
                    {
                        // Same as ImgBust but with an explicit y and no entry animation.
                        int slot = int.Parse(param[0]);
                        if (bustSprite[slot] != null)
                        {
                            SaveData.ClearBustSlot(slot);
                        }
                        SaveData.Slot.ImgBust[slot] = str;
                        if (chapterSkip) return;
                        ImgBust(int.Parse(param[0]), int.Parse(param[1]), int.Parse(param[2]), int.Parse(param[3]), int.Parse(param[4]), false);
					}
					else if (body == "ImgBustXYScaled")
                    {
                        // Scale parameters are percentages, so 150 becomes 1.5 times.
                        int slot = int.Parse(param[0]);
                        if (bustSprite[slot] != null)
                        {
                            SaveData.ClearBustSlot(slot);
                        }
                        SaveData.Slot.ImgBust[slot] = str;
                        if (chapterSkip) return;
                        ImgBust(int.Parse(param[0]), int.Parse(param[1]), int.Parse(param[2]), int.Parse(param[3]), int.Parse(param[4]), false, 0, 0, 0, 0.01f * int.Parse(param[5]), 0.01f * int.Parse(param[6]));
                    }
					else if (body == "ImgBustOff")
                    {
                        // Clears the slot's saved data, records the off command, and removes the
                        // slot object immediately.
                        int slot = int.Parse(param[0]);
                        SaveData.ClearBustSlot(slot);
                        SaveData.Slot.ImgBust[slot] = str;
                        if (chapterSkip) return;
                        ClearSlotSprite(slot);
 					}
					else if (body == "ImgBustOffAdv")
                    {
                        // The slot is saved as a plain ImgBustOff command, so Load removes the
                        // character without replaying the exit animation.
                        int direction = int.Parse(param[3]);
                        int slot = int.Parse(param[0]);
                        SaveData.ClearBustSlot(slot);
                        SaveData.Slot.ImgBust[slot] = "#ImgBustOff(" + slot + ")";
                        if (chapterSkip) return;

                        int time = int.Parse(param[1]);
                        int fade = int.Parse(param[2]);

						ImgBustOff(slot, time, fade, direction);
					}
					else if (body == "ImgFace")
					{

					}
					else if (body == "ImgFaceAdv")
                    {
                        // Face parameters are slot, brow, eye, mouth, face colour and the eye
                        // index used for blinking, where a negative value means no blink.
                        SaveData.Slot.ImgFace[int.Parse(param[0])] = str;
                        if (chapterSkip) return;
                        int slot = int.Parse(param[0]);
                        int brow = int.Parse(param[1]);
                        int eye = int.Parse(param[2]);
                        int mouth = int.Parse(param[3]);
                        int faceColor = int.Parse(param[4]);
                        int shutEye = int.Parse(param[5]);

                        ImgFace(slot, brow, eye, mouth, faceColor, shutEye);
                    }
					else if (body == "ImgEmo")
                    {
                        // An emotion index of -1 removes the current emotion sprite.
                        SaveData.Slot.ImgEmo[int.Parse(param[0])] = str;
                        if (chapterSkip) return;
                        int slot = int.Parse(param[0]);
                        int chara = int.Parse(param[1]);
                        int emo = int.Parse(param[2]);

                        ImgEmo(slot, chara, emo);
                    }
					else if (body == "ImgItem")
                    {
                        // SaveData.Slot.ImgItem keeps one command string per slot and item index;
                        // a visible value of 0 removes the item.
                        int slot = int.Parse(param[0]);
                        int item = int.Parse(param[1]);
                        int visible = int.Parse(param[2]);
                        SaveData.Slot.ImgItem[slot][item] = str;
                        if (chapterSkip) return;

                        ImgItem(slot, item, visible);
                    }
					else if (body == "ImgBack")
                    {
                        // The background command is recorded before the chapter-skip check so Load
                        // restores it.
                        SaveData.Slot.ImgBack = str;
                        if (chapterSkip) return;
                        ImgBack(int.Parse(param[0]));
                    }
					else if (body == "ImgBackOff")
                    {
                        SaveData.Slot.ImgBack = str;
                        if (chapterSkip) return;
                        if (bgBack != null)
                        {
                            Destroy(bgBack.gameObject);
                            bgBack = null;
                        }
                    }
					else if (body == "ImgAlpha")
                    {
                        // Alpha is given in percent, so 50 becomes 0.5 on the BODY sprite.
                        int slot = int.Parse(param[0]);
                        int alpha = int.Parse(param[1]);
                        SaveData.Slot.ImgAlpha[slot] = str;
                        if (chapterSkip) return;
                        if (bustSprite[slot] != null)
                            bustSprite[slot].transform.Find("BODY").gameObject.SetAlpha(alpha * 0.01f);
                    }
					else if (body == "ImgScale")
                    {
                        // The second parameter is used as a whole-number scale factor on BODY.
                        int slot = int.Parse(param[0]);
                        int alpha = int.Parse(param[1]);
                        SaveData.Slot.ImgScale[slot] = str;
                        if (chapterSkip) return;
                        if (bustSprite[slot] != null)
                            bustSprite[slot].transform.Find("BODY").gameObject.ScaleTo(new Vector3(alpha, alpha, 1f));
                    }
					else if (body == "ImgAnim")
                    {
                        int slot = int.Parse(param[0]);
                        int type = int.Parse(param[1]);
                        int vector = int.Parse(param[2]);
                        // This local named speed hides the speed field inside this branch.
                        int speed = int.Parse(param[3]);
                        int velocity = int.Parse(param[4]);

                        SaveData.Slot.ImgAnim[slot] = str;
                        if (chapterSkip) return;
                        Quake(bustSprite[slot], type, vector, speed, velocity);
                    }


					else if (body == "BgColor")
					{
                        // Channels are given as 0 to 255 and divided by 255.
                        SaveData.Slot.BgColor = str;
                        if (chapterSkip) return;
                        bgWhite.gameObject.SetColor(new Color(float.Parse(param[0]) / 255, float.Parse(param[1]) / 255,float.Parse(param[2]) / 255));
					}

					else if (body == "MesColor")
					{
						SaveData.Slot.MesColor = str;
                        if (chapterSkip) return;
                        message.baseColor = mesColor[int.Parse(param[0])];
					}
					else if (body == "MesType")
					{
						// Clears the message, then moves it to the window anchor without the box
						// for 0, or to the full-screen anchor with the box for 1.
						SaveData.Slot.MesType = str;
                        if (chapterSkip) return;
                        message.Mes("", true);
					    if (param[0] == "0")
					    {
					        message.transform.position = MESBOX_WINDOW.transform.position;
                            messageBox.gameObject.SetActive(false);
					    }
					    else if (param[0] == "1")
					    {
					        message.transform.position = MESBOX_FULL.transform.position;
                            messageBox.gameObject.SetActive(true);
					    }
					}
					else if (body == "MesWin")
					{
                        // -1 hides the box and any visible name plate; other values show them,
                        // with "1" picking a different box texture.
                        SaveData.Slot.MesWin = str;
                        if (chapterSkip) return;
                        if (messageBox != null)
					    {
					        if (param[0] == "-1")
					        {
					            messageBox.gameObject.SetActive(false);
					            if (showName)
					            {
					                nameBack.gameObject.SetActive(false);
					                nameMessage.gameObject.SetActive(false);
					            }
					        }
					        else
					        {
					            messageBox.gameObject.SetActive(true);
					            if (showName)
					            {
					                nameBack.gameObject.SetActive(true);
					                nameMessage.gameObject.SetActive(true);
					            }

                            
					            if (param[0] == "0")
					            {
					                messageBox.SetTexture("x00_c00");
					                secret = false;
					            }
					            else if (param[0] == "1")
					            {
					                messageBox.SetTexture("x00_c01");
					                secret = false;
					            }
					            else if (param[0] == "2")
					            {
					                messageBox.SetTexture("x00_c00");
					                secret = false;
					            }
					            else if (param[0] == "3")
					            {
					                messageBox.SetTexture("x00_c00");
					                secret = false;
					            }
					            else if (param[0] == "4")
					            {
					                messageBox.SetTexture("x00_c00");
					                secret = false;
					            }
					           
					            else if (param[0] == "5")
					            {
					                messageBox.SetTexture("x00_c00");
					                secret = false;
					            }
					        }
					    }
					  
					}
					else if (body == "MesName")
					{
						// A name colour index outside hairColor falls back to 0; an empty name
						// hides the plate and turns showName off.
						SaveData.Slot.MesName = str;
                        if (chapterSkip) return;
						int namecolor = 0 ;
						if ( param.Length >= 2 )
						{
							namecolor = int.Parse(param[1]);
						}
						if ( namecolor < 0 || namecolor >= hairColor.Length ) namecolor = 0;
						charaName = param[0];
						col = hairColor[namecolor];
						
						if (col == Color.clear)
						{
							col = new Color(88, 255, 88);
						}

						nameMessage.baseColor = col;

					    if (charaName == "")
					    {
					        nameBack.gameObject.SetActive(false);
					        nameMessage.gameObject.SetActive(false);
					        showName = false;
					    }
					    else
					    {
					        nameBack.gameObject.SetActive(true);
					        nameMessage.gameObject.SetActive(true);
					        if (namecolor == 0)
					        {
					            nameBack.SetTexture("x07");
					            secret = false;
					        }
					        else if (namecolor == 1)
					        {
					            nameBack.SetTexture("x07");
					            secret = false;
					        }
					        else if (namecolor == 2)
					        {
					            nameBack.SetTexture("x07");
      					      secret = false;
					        }
					        else if (namecolor == 3)
					        {
					            nameBack.SetTexture("x07");
					            secret = false;
					        }
					        else if (namecolor == 4)
					        {
					            nameBack.SetTexture("x07");
					            secret = false;
					        }
					       
					        else if (namecolor == 5)
					        {
					            nameBack.SetTexture("x07");
					            secret = false;
					        }
                            // The plate is shown at a quarter of the saved Opacity, the same as
                            // the message box.
                            nameBack.gameObject.SetAlpha(save.Opacity * 0.25f);
                            showName = true;
                        }
                        
					}
					else if (body == "WipeOut")
                    {
                        //fadeOut
                        if (param.Length > 1)
                            Debug.Log("#WipeOut(" + param[0] + "," + param[1] + ")");
                        else
                            Debug.Log("#WipeOut(" + param[0] + ")");
                        // Time is in tenths of a second with a default of 10, one second; a second
                        // parameter that fails to parse sets time to 0.
                        int time = 10;
                        if (param.Length > 1)
                            int.TryParse(param[1], out time);
                        Color[] c = {Color.black, Color.white, Color.red, Color.green, Color.blue};
                        // Colour index 0 to 4 picks black, white, red, green or blue.
                        Color bgColor = c[int.Parse(param[0])];

                        // In Skip the cover becomes solid black at once and the loop continues.
                        if (speed == Speed.Skip)
                        {
                            bgColor = Color.black;
                            white.gameObject.SetColor(bgColor);
                            white.gameObject.SetAlpha(1f);
                            iTween.Stop(white.gameObject);
                        }
                        else
                        {
                            // The cover fades in over 0.1 * time seconds and a nested Wait of the
                            // same length holds reading; a time of 0 covers at once and keeps
                            // reading.
                            if (time > 0)
                            {
                                white.gameObject.SetAlpha(0f);
                                white.gameObject.SetColor(bgColor);
                                iTween.FadeTo(white.gameObject, 1f, 0.1f * time);
                                Operate("#Wait(" + time + ")");
                            }
                            else
                            {
                                white.gameObject.SetColor(bgColor);
                                white.gameObject.SetAlpha(1f);
                                iTween.Stop(white.gameObject);
                                Operate();
                            }
                            return;
                        }
                    }
                    else if (body == "WipeIn")
                    {
                        //fadeIn
                        int time = 10;
                        // Mirrors WipeOut but fades the cover out, unloading unused assets before
                        // the reveal.
                        if (param.Length > 1)
                            int.TryParse(param[1], out time);
                        Color[] c = {Color.black, Color.white, Color.red, Color.green, Color.blue};
                        Color bgColor = c[int.Parse(param[0])];
                        if (speed == Speed.Skip)
                        {
                            bgColor = Color.black;
                            white.gameObject.SetColor(bgColor);
                            white.gameObject.SetAlpha(0f);
                            iTween.Stop(white.gameObject);
                        }
                        else
                        {
                            if (time > 0)
                            {
                                white.gameObject.SetAlpha(1f);
                                white.gameObject.SetColor(bgColor);
                                Resources.UnloadUnusedAssets();
                                iTween.FadeTo(white.gameObject, 0f, 0.1f * time);
                                Operate("#Wait(" + time + ")");
                            }
                            else
                            {
                                white.gameObject.SetColor(bgColor);
                                white.gameObject.SetAlpha(0f);
                                Resources.UnloadUnusedAssets();
                                iTween.Stop(white.gameObject);
                                Operate();
                            }
                            return;
                        }
                    }
                    else if (body == "FlagSON")
                    {
                        // S commands set flags with FlagType.Local and C commands with
                        // FlagType.Global.
                        SaveData.SetFlag(FlagType.Local, int.Parse(param[0]), true);
                    }
                    else if (body == "FlagSOFF")
                    {
                        SaveData.SetFlag(FlagType.Local, int.Parse(param[0]), false);
                    }
                   
                    else if (body == "CmpS")
                    {
                        // Cmp becomes 1 when the flag is set, 0 otherwise.
                        int i = int.Parse(param[0]);
                        if (SaveData.GetFlag(FlagType.Local, i))
                        {
                            Cmp = 1;
                        }
                        else
                        {
                            Cmp = 0;
                        }
                    }
                    else if (body == "FlagCON")
                    {
                        SaveData.SetFlag(FlagType.Global, int.Parse(param[0]), true);
                    }
                    else if (body == "FlagCOFF")
                    {
                        SaveData.SetFlag(FlagType.Global, int.Parse(param[0]), false);
                    }
                   
                    else if (body == "CmpC")
                    {
                        int i = int.Parse(param[0]);
                        if (SaveData.GetFlag(FlagType.Global, i))
                        {
                            Cmp = 1;
                        }
                        else
                        {
                            Cmp = 0;
                        }
                    }
                    else if (body == "data")
                    {
                        // The command string is stored so Load restores date.
                        SaveData.Slot.Date = str;
                        date = param[0];
                    }


                    else if (body == "CmpP")
                    {
                        Cmp = CMP_P;
                    }

                    else if (body == "End" || body == "BackToIndex")
                    {
                        // Stops reading; a bad-end run goes to EndlistScene, BackToIndex opens the
                        // index scene with type 0, 1 or 2 plus the given state and selection, and
                        // anything else returns to the title.
                        operating = false;
                        savable = false;
                        if (SaveData.Slot.FromBadEnd)
                        {
                            Game.ChangeScene("EndlistScene");
                        }
                        else if (body == "BackToIndex")
                        {
                            int backState = int.Parse(param[1]);
                            int backSelect = int.Parse(param[2]);
                            if (param[0] == "0")
                            {
                                ShogiIndexScene.OpenIndexScene(ShogiIndexScene.IndexType.Index, backState, backSelect);
                            }
                            else if (param[0] == "1")
                            {
                                ShogiIndexScene.OpenIndexScene(ShogiIndexScene.IndexType.Study, backState, backSelect);
                            }
                            else if (param[0] == "2")
                            {
                                ShogiIndexScene.OpenIndexScene(ShogiIndexScene.IndexType.Tsume, backState, backSelect);
                            }
                        }
                        else
                        {
                            ToTitle();
							if ( endFlag == 1 )
							{
								Dialog.NewDialog("タイトル画面の購入ボタンから\n本編の続きを購入することができます",
								                 "b02e_on", "b02e_off", "b03_on","b03_off" ,36);
							}
                        }
                        SaveData.ClearBustSlot(0);
                        break;
                    }
                    else if (body == "FlagMesAuto")
                    {
                        if (param[0] == "0")
                        {
                            SpeedNormal();
                            flagMesAuto = false;
                        }
                        else if (param[0] == "1")
                        {
                            speed = Speed.Auto;
                            flagMesAuto = true;
                        }

                        savable = true;
                        break;
                    }
                    else if (body == "L" || body == "X")
                    {
						// A label counts as read when SaveData already has it, or when all-skip is
						// on; it is then recorded with value 2 in secret mode or 1 otherwise,
						// marked hidden for X.
						if (SaveData.GetLabel(param[0]) != 0)
						{
							SetAlready(true);
						}
						else
						{
							SetAlready(false);
						}
						if ( SaveData.Common.AllSkip )
						{
							SetAlready(true);
						}
                        lastLabel = param[0];
                        SaveData.PutLabel(param[0], SaveData.IsSecretMode() ? 2 : 1, body == "X");

                        // Only L labels schedule an autosave and unload unused assets.
                        if (body == "L")
                        {
                            autoSave = true;
                            Resources.UnloadUnusedAssets();
                        }
                    }
                    else if (body == "Wait")
                    {
						// While not operating, as during Load's replay, a Wait ends the call
						// without starting a timer.
						if ( !operating ) return;
                        nameBack.gameObject.SetActive(false);
                        showName = false;
                        float time = int.Parse(param[0]);
                        if (speed == Speed.Skip)
                            time = 0.001f;
                        // Duration is in tenths of a second plus two frames, so #Wait(10) at 60
                        // fps gives about 1.033 seconds; Update resumes reading when it reaches
                        // zero.
                        waiting = time * 0.1f + (Time.deltaTime * 2);
                        message.gameObject.SetActive(false);
                        if (speed == Speed.Normal)
                        {
                            Operate();
                        }
                        return;
                    }
                    else if (body == "Staff")
                    {
						// Stops auto or skip and the voice, then adds the ending scene on top.
						SpeedNormal ();
						SoundController.StopVoice();
						Game.ChangeScene("EndingScene", Game.SceneMode.Additive);
						return;
                    }
                    else if (body == "Save")
                    {
                        autoSave = true;
                        //ここに特に処理はない
                    }
                    else if (body == "Movie")
                    {
                        // Reading, keys and the message are turned off during the video;
                        // restoreFunc puts them back, including the previous key state, and
                        // continues reading.
                        SpeedNormal();
                        SoundController.StopBGM();
                        SoundController.StopVoice();
                        ClearNotice();
                        operating = false;

                        bool enabled = key.Enabled;
                        key.Enabled = false;
                        message.gameObject.SetActive(false);
                        Action restoreFunc = delegate {
                            operating = true;
                            message.gameObject.SetActive(true);
                            key.Enabled = enabled;
                            Operate();
                        };
                        Game.PlayVideo(param[0], restoreFunc);
                        return;
                    }
					else if (body == "Trophy" )
					{
						Game.UnlockTrophy(int.Parse(param[0]));
					}
                    else if (body == "Ret")
                    {
                        // A value of 2 queues the review dialog to open after the next scene
                        // change.
                        endFlag = int.Parse(param[0]);
						if (endFlag == 2)
						{
							SceneBase.AddSceneChangeTask(() => {
								Game.ReviewDialog();
							});
						}
                    }


					else if (body == "FadeTo" || body == "MoveTo" || body == "RotateTo")
					{
						// Parameters are target id, time in tenths of a second, a value held in
						// slot and an optional level; id 10 targets the background, any other id
						// targets that slot's BODY.
						int slot = 0 ;
						int level = 0;
						int id = int.Parse(param[0]);
						float time = int.Parse(param[1]) * 0.1f ;
						slot = int.Parse(param[2]);
						if ( param.Length > 3 )
						{
							level = int.Parse(param[3]);
						}
						GameObject target = null;
						GameObject trans = null;
						if ( id == 10 )
						{
							trans = bgBack.gameObject;
							target = trans;
						}
						else
						{
							trans = bustSprite[id];
							target = bustSprite[id].transform.Find("BODY").gameObject;
						}
						if ( target != null )
						{
							// Pos3 is called with the same two values before any of the three
							// tweens.
							target.Pos3(slot,level);
							if ( body == "FadeTo" )
							{
								// For FadeTo the value is a percentage, so 50 fades to alpha 0.5.
								iTween.FadeTo(trans,iTween.Hash("alpha",slot / 100f, "time",time));
							}
							else if ( body == "MoveTo" )
							{
								// Converts top-left pixel offsets to centre-origin coordinates:
								// BODY 400 wide with offset 100 gives x -640 + 200 + 100 = -340.
								iTween.MoveTo(target,iTween.Hash("x",-640 + target.Width() / 2 + slot, "y", 360 - target.Height() / 2 - level, "time",time,"easeType",iTween.EaseType.easeOutCubic));
							}
							else if ( body == "RotateTo" )
							{
								// For RotateTo the level value is the y rotation in degrees.
								iTween.RotateTo(trans,iTween.Hash("y",level,"time",time));
							}
						}
					}
					else if ( body == "LayerTo" )
					{
						// Sets the slot container's z to the negative of the given value.
						int id = int.Parse(param[0]);
                        int z = int.Parse(param[1]);
                        bustSprite[id].SetZ(-z);
					}
					else if (body == "Tips")
                    {
                        // Shows a tip once: the notice appears only when the global flag in the
                        // fourth parameter is unset, and the flag is set even during a chapter
                        // skip so the tip is still counted as seen.
                        int flag = int.Parse(param[3]);
                        if (!SaveData.GetFlag(FlagType.Global, flag))
                        {
                            if (!chapterSkip)
                            {
                                ShowNotice(param[0], param[1], param[2]);
                            }
                            SaveData.SetFlag(FlagType.Global, flag, true);
                            ShowNewTipsCount();
                        }
                    }
                    else if (body == "Kokuhaku")
                    {
                        //告白時のキャラ全体の色付け
                        SaveData.Slot.kokuhaku = str;
                        // -1 or any negative number hides the heartbeat overlay; 0 to 4 pick its
                        // texture.
                        if (chapterSkip) return;
                        int num = int.Parse(param[0]);
                        if (kokuhaku != null)
                        {
                            if (num < 0)
                            {
                                kokuhaku.gameObject.SetActive(false);
                            }
                            else
                            {
                                kokuhaku.gameObject.SetActive(true);
                                if (num == 0)
                                {
                                    kokuhaku_h.SetTexture("wl_h00");
                                }
                                else if (num == 1)
                                {
                                    kokuhaku_h.SetTexture("wl_h01");
                                }
                                else if (num == 2)
                                {
                                    kokuhaku_h.SetTexture("wl_h02");
                                }
                                else if (num == 3)
                                {
                                    kokuhaku_h.SetTexture("wl_h03");
                                }
                                else if (num == 4)
                                {
                                    kokuhaku_h.SetTexture("wl_h04");
                                }
                            }
                        }
                    }
                    else if (body == "Shogi")
                    {
                        // A fresh board clears saved turn, blink and zoom, except during Load,
                        // which replays them next; an empty board parameter only removes the
                        // current board.
                        SaveData.Slot.ShogiBoard = str;
                        if (!loading)
                        {
                            SaveData.Slot.ShogiTurn = "";
                            SaveData.Slot.ShogiBlink = "";
                            SaveData.Slot.ShogiZoom = "";
                        }
                        string board = param[0];

                        GameObject b = GameObject.Find("Shogi");
                        if (param[0] != "")
                        {
                            if (b != null)
                            {
                                Destroy(b);
                            }
                            Shogi s = Game.NewGameObject("Shogi").AddComponent<Shogi>();
                            s.CreateShogi();
                            s.LoadBoard(board);
                        }
                        else
                        {
                            if (b != null)
                            {
                                Destroy(b);
                            }
                        }
                    }
                    else if (body == "ShogiSelect")
                    {
                        GameObject b = GameObject.Find("Shogi");
                        if (b != null)
                        {
                             // The callback stores the selection in Cmp and resumes reading; until
                             // then reading is stopped at a savable point.
                             b.GetComponent<Shogi>().ShogiSelect(param[0], key, sel => {
                                Cmp = sel;
                                operating = true; Operate();
                            });
                             operating = false;
                            SpeedNormal();
                            savable = true;
                        }
                        return;
                    }


                    else if (body == "ShogiBlink")
                    {
                        // Highlights moves from start to end on the current board, if one exists.
                        SaveData.Slot.ShogiBlink = str;
                        int start = int.Parse(param[0]);
                        int end = int.Parse(param[1]);
                        GameObject b = GameObject.Find("Shogi");
                        if (b != null)
                        {
                            b.GetComponent<Shogi>().ShogiBlink(start, end);
                        }
                    }
                    else if (body == "ShogiZoom")
                    {
                        // Zoom takes a float factor and two integer coordinates.
                        SaveData.Slot.ShogiZoom = str;
                        GameObject b = GameObject.Find("Shogi");
                        if (b != null)
                        {
                            b.GetComponent<Shogi>().ShogiZoom(float.Parse(param[0]), int.Parse(param[1]), int.Parse(param[2]));
                        }
                    }
                    else if (body == "ShogiTurn")
                    {
                        SaveData.Slot.ShogiTurn = str;
                        GameObject b = GameObject.Find("Shogi");
                        if (b != null)
                        {

                            // On replay from Load, where operating is false, the move is shown
                            // without animation: the second ShogiTurn param is forced to "0".
                            if (!operating && param.Length >= 2)
                            {
                                param[1] = "0";
                            }
                            // One parameter animates only while operating; a second sets the
                            // animation mode; a third is passed through as the last argument.
                            if (param.Length == 1)
                            {
                                b.GetComponent<Shogi>().ShogiTurn(param[0], operating ? 1 : 0, -1);
                            }
                            else if (param.Length == 2)
                            {
                                b.GetComponent<Shogi>().ShogiTurn(param[0], int.Parse(param[1]), -1);
                            }
                            else if (param.Length == 3)
                            {
                                b.GetComponent<Shogi>().ShogiTurn(param[0], int.Parse(param[1]), int.Parse(param[2]));
                            }
                        }
                    }
                    else if (body == "RecBlock")
                    {
                        // The count is applied only when it parses as an integer.
                        SaveData.Slot.RecBlock = str;
                        if (chapterSkip) return;
                        int cnt = -1;
                        if (int.TryParse(param[0], out cnt))
                        {
                            RecBlock(cnt);
                        }
                    }
                }
                else
                {
                    // "@n" marks the line break inside the page buffer.
                    sb.Append(str);
                    sb.Append("@n");
                }

                //メッセージ処理終わったら表示待ちの通知を出してみる
                if (NoticeQueue.Count > 0)
                {
                    // Shows one queued notice after each handled line.
                    ShowNotice(NoticeQueue.Dequeue());
                }
                // Commands that clear operating, such as choices and autosave, end the loop here.
                if (!operating)
                    break;

                // Reading stops when the script runs past its last line.
                Index++;
                if (Index >= script.Data.Count)
                    break;

                str = script.Data[Index];
            }
        }
        catch (Exception ex)
        {
            // Logs the one-based line number, the command text and the exception; the rest of the
            // line's effects are abandoned.
            Debug.LogError("何かしらのエラー[" + script.FileName + ":" + (Index + 1) + "]");
            Debug.LogError("実行文 : " + str);
            Debug.LogError("Error:" + ex.Message + "\n" + ex.StackTrace);
        }
    }

    /// <summary>
    /// Stops reading while the resume state is written to slot 23 and then the common data; only
    /// after both saves finish does the callback fade the icon over 3 seconds and let reading
    /// continue.
    /// </summary>
    void AutoSave()
    {
        if (!operating)
        {
            autoSave = false;
            return;
        }
        // The early branch drops a pending autosave when reading is already stopped, as during
        // Load's replay.
        operating = false;
        var spr = Game.NewSprite(1218, 591, "autosave01", 550);
        spr.SetAnimation(10, "autosave01", "autosave02", "autosave03", "autosave04");
        autoSave = false;
        Save();
        SaveData.SaveSlot(23, () => {
            SaveData.SaveCommon(() => {
                iTween.FadeTo(spr.gameObject, 0f, 3);
                Destroy(spr.gameObject, 3);
                operating = true;
            });
        });

    }

    /// <summary>
    /// Builds stacked choice bars and buttons: rows are 128 pixels apart around a base of 360 - 64
    /// * num, so three choices sit at y 168, 296 and 424. A click records its index in Cmp and
    /// resumes reading.
    /// </summary>
    void SelectButton(int num, string[] args, bool limited)
    {
        //初期値戻し
        operating = false;
        // Stops reading and auto or skip while the choices are shown.
        SpeedNormal();

		List<Button> buttonList = new List<Button>();
        //選択肢ボタンを表示する
        for (int i = 0; i < num; i++)
        {
            // Limited choices take text and condition in pairs, so choice i uses entries 2i and
            // 2i+1.
            var text = limited ? args[i * 2] : args[i];
            var condition = limited ? args[i * 2 + 1] : "";

            int baseY = 360 - (num * 64);
            SpriteBase bar = Game.NewSprite(189, baseY + (128 * i), "select_bar_u01_1", 562);
            bar.SetAnimation(4, "select_bar_u01_1", "select_bar_u01_2",
					                "select_bar_u01_3", "select_bar_u01_4",
					                "select_bar_u01_3", "select_bar_u01_2"
			);
			dialogList.Add(bar.gameObject);
            
			// "@s" in choice text becomes a full-width space.
			text = text.Replace("@s", "　");
            Button btn = Game.NewButton(189, baseY + (128 * i), "select_bar_off", 563, text, true, 32, Color.black);
			dialogList.Add(btn.gameObject);

            // Copies i into a fresh variable so each click handler keeps its own choice index.
            int val = i;
            // Clicks are ignored while the button is disabled, still fading in below 0.8 alpha, or
            // when status is not Normal.
            btn.OnClicked = () =>
            {
                if (!btn.Enabled) { return; }
                if ( btn.gameObject.GetAlpha() < 0.8f ) { return; }
				if (status != Status.Normal) { return; }
                foreach (GameObject b in dialogList)
                {
                    if (b != btn.gameObject)
                    {
                        Destroy(b);
                    }
                    else
                    {
                        iTween.FadeTo(btn.gameObject, 0, 1);
                        Destroy(btn.gameObject, 1);
                    }
                }
                dialogList.Clear();
				Cmp = val;
				key.ClearCursor(null);
				key.FirstTarget = null;
                // waiting still holds 0.1 seconds when the delayed callback calls Operate after 1
                // second, so reading actually resumes when Update counts waiting down at about 1.1
                // seconds.
                waiting = 1.1f;
                StartCoroutine(Game.Delay(1f, () =>
				          {
					operating = true;
					Operate();
				}));

			};
            buttonList.Add(btn);
            // Key returns true when a required flag is missing; such a button loses its text and
            // is disabled.
            if (Key(btn, condition) && btn.Text != null)
            {
                Destroy(btn.Text);
                btn.Enabled = false;
            }
            // Fades in to 0.8 alpha, the same level the click handler requires.
            btn.gameObject.SetAlpha(0);
            iTween.FadeTo(btn.gameObject, iTween.Hash("alpha", 0.8, "time", 1f));
        }


		// Sets keyboard order over the buttons and focuses the first choice.
		KeyInput.SetAutoOrder(buttonList.ToArray(),1,1,float.MaxValue,float.MaxValue);
		key.FirstTarget = buttonList[0].gameObject;

        operating = false;
    }

    /// <summary>
    /// Button command: parameters are the Cmp value, a button style id, x, y, text, font size, a
    /// flag key and a replacement text. A key starting with C checks a global flag and S a local
    /// one; when the flag is set the button uses the disabled texture and gets no click handler.
    /// </summary>
    void SelectButton(string[] param)
    {
        int num = int.Parse(param[0]);
        int buttonId = int.Parse(param[1]);
        int x = int.Parse(param[2]);
        int y = int.Parse(param[3]);
        string text = "";
        int fontSize = 30;
        string flagKey = "";
        string t = "";
        if ( param.Length >= 5 )
        {
            text = param[4];
        }

        if ( param.Length >= 6 )
        {
			// An empty font size keeps the default of 30.
			fontSize = param[5].Length > 0 ? int.Parse(param[5]) : 30;
		}

        bool disableF = false;
        if ( param.Length >= 7 )
        {
            flagKey = param[6];
            if ( param.Length >= 8 )
            {
				t = param[7];
			}
			if ( flagKey.StartsWith("C") )
			{
				disableF = SaveData.GetFlag(FlagType.Global, int.Parse(flagKey.Substring(1)));
			}
			else if ( flagKey.StartsWith("S") )
			{
				disableF = SaveData.GetFlag(FlagType.Local, int.Parse(flagKey.Substring(1)));
			}
		}
		
		// BUTTON_PATH entries hold pressed, normal and disabled textures in that order.
		string off = (!disableF) ? ViewController.BUTTON_PATH[buttonId][1] : ViewController.BUTTON_PATH[buttonId][2];
		string on = (!disableF) ? ViewController.BUTTON_PATH[buttonId][0] : ViewController.BUTTON_PATH[buttonId][2];

		// z is 564 plus the choice value, and the replacement text is shown only for a disabled
		// button that has one.
		var btn = Game.NewButton(x, y, off, 564 + num, (disableF && t.Length > 0) ? t : text, true, fontSize);
		btn.SetPressedImage(on, "");
		
		if ( !disableF )
		{
			// A click fades the whole group over 1 second and, as with SelectButton, reading
			// resumes once waiting runs out at about 1.1 seconds.
			btn.OnClicked = () =>
			{
				Cmp = num;
				key.ClearCursor(null);
				key.FirstTarget = null;
				iTween.FadeTo(SelectButtonGroup, 0, 1);
				waiting = 1.1f;
				StartCoroutine(Game.Delay(1f, () =>
				          {
					Destroy(SelectButtonGroup);
					operating = true;
					Operate();
				}));

			};
		}
        btn.transform.parent = SelectButtonGroup.transform;

    }
    
	/// <summary>
	/// Checks conditions joined by "&amp;" and draws markers on the button. "d" followed by an id
	/// draws a cleared marker and returns false at once when that global flag is set; "f" followed
	/// by an id marks the button disabled when that flag is unset. Returns whether the button
	/// should be disabled.
	/// </summary>
	bool Key(SpriteBase btn, string str)
	{
		bool dis = false;
		var cs = str.Split('&');
		foreach ( var c in cs )
		{
			if ( c.StartsWith("d") )
			{
				int doneId = int.Parse(c.Substring(1));
				if ( SaveData.GetFlag(FlagType.Global, doneId) )
				{
					var vec = btn.gameObject.Pos2(btn.gameObject.transform.position);
					vec.x += btn.gameObject.Width() - 96;
					vec.y += (btn.gameObject.Height() - 64) / 2;
					SpriteBase cleared = Game.NewSprite(vec.x, vec.y, "select_e03", -btn.gameObject.Z() + 1);
					dialogList.Add(cleared.gameObject);
					return false;
				}
			}
			else if ( c.StartsWith("f") )
			{
				int doneId = int.Parse(c.Substring(1));
				if ( !SaveData.GetFlag(FlagType.Global, doneId) )
				{
					dis = true;
					break;
				}
			}
		}
        // alt counts every condition in the string, so a marker's offset depends on its position
        // among all conditions.
        int alt = 0;
        float z = -btn.gameObject.Z() + 1;
        if ( dis )
		{
			var vec = btn.gameObject.Pos2(btn.gameObject.transform.position);
			vec.x += (btn.gameObject.Width() - 64) / 2;
			vec.y += (btn.gameObject.Height() - 64) / 2;
			SpriteBase error = Game.NewSprite(vec.x, vec.y, "select_e01", z);
			dialogList.Add(error.gameObject);
		}

		// Each "f" condition below 100 gets an on or off marker with its id in two digits: id 37
		// draws "chrt_el3" and "chrt_el7".
		foreach ( var c in cs )
		{
			if ( c.StartsWith("f") )
			{
				int doneId = int.Parse(c.Substring(1));
				if ( doneId >= CMP_P ) continue;
				var path = SaveData.GetFlag(FlagType.Global, doneId) ? "select_e02_on" : "select_e02_off";
				var vec = btn.gameObject.Pos2(btn.gameObject.transform.position);
				// Markers step 48 pixels left for each condition, starting 96 pixels from the
				// button's right side.
				vec.x += btn.gameObject.Width() - 96 - 48 * alt;
				vec.y += (btn.gameObject.Height() - 64) / 2;
				SpriteBase ok = Game.NewSprite(vec.x, vec.y, path, z + alt);
				dialogList.Add(ok.gameObject);
				SpriteBase num1 = Game.NewSprite(vec.x + 18, vec.y + 11, "chrt_el" + doneId/10, z + 1 + alt);
				dialogList.Add(num1.gameObject);
				SpriteBase num2 = Game.NewSprite(vec.x + 31, vec.y + 11, "chrt_el" + doneId%10, z + 1 + alt);
				dialogList.Add(num2.gameObject);
			}
			alt++;
		}
		return dis;
    }

    /// <summary>
    /// Moves reading to a label: updates the read state for skip, records the label as read, loads
    /// another script file when needed and restores operating afterwards. A missing label sends
    /// reading to the start of the file.
    /// </summary>
    void Jump(string scriptName, string label)
    {
		if (SaveData.GetLabel(label) != 0)
		{
			SetAlready(true);
		}
		else
		{
			SetAlready(false);
		}
		if ( SaveData.Common.AllSkip )
		{
			SetAlready(true);
		}
		// The label is stored with value 2 in secret mode or 1 otherwise, and marked hidden when
		// the script lists it in HiddenLabel.
		SaveData.PutLabel(label, SaveData.IsSecretMode() ? 2 : 1, script.HiddenLabel.Contains(label));
        // operating is turned off while the file loads and restored afterwards, so the caller's
        // running state is kept.
        bool f = operating;
        operating = false;
        savable = false;

        if (script.FileName != scriptName)
        {
            script.LoadFile("script/" + scriptName);
        }
        if (script.LabelList.ContainsKey(label))
        {
            lastLabel = label;
            Index = script.LabelList[label];
        }
        else
        {
            Debug.Log("由于跳跃至不存在的文本部分，现返回文本开头部分");
            Index = 0;
        }
        operating = f;
    }

    /// <summary>
    /// Slides all bottom buttons down 100 over one second and puts a full-width 1280 x 40 strip at
    /// y 680; releasing the strip snaps the buttons back and removes it.
    /// </summary>
    void ButtonHide()
    {
        ButtonHideCount = 0;
        if (buttonRestore != null)
        {
            Destroy(buttonRestore.gameObject);
        }
        foreach (SpriteBase s in buttonUI)
        {
            iTween.MoveBy(s.gameObject, ((Vector2)new Vector2(0, -100)), 1f);
        }
        int y = 680;
        buttonRestore = Game.NewEmptyButton(0, y, 1280, 40, 1001);
        buttonRestore.OnReleased = () =>
        {
            foreach (SpriteBase s in buttonUI)
            {
                iTween.Stop(s.gameObject);
                s.RestoreInitialPos();
            }
            
            ButtonHideCount = 0;
            Destroy(buttonRestore.gameObject);
            buttonRestore = null;
        };
    }
    /// <summary>
    /// Splits "#Name(a,b)" into body "Name" and params ["a","b"]; "#Wait(10)" gives "Wait" and
    /// ["10"], and empty parentheses give one empty string. A line without "(" throws, which
    /// Operate catches and logs.
    /// </summary>
    void Program(string str, out string body, out string[] param)
    {
        //先頭の#を除く
        string t = str.Substring(1);
        // Only the first ")" ends the parameter list, and parameters cannot contain commas.
        int start = t.IndexOf("(");
        int end = t.IndexOf(")");
        body = t.Substring(0, start);
        string p = t.Substring(start + 1, end - start - 1);
        param = p.Split(',');
    }

    /// <summary>
    /// Scans forward from the line after Index for the line that ends the current If branch,
    /// tracking nested If depth so inner EndIf lines are skipped. With f true, an Else at depth
    /// zero also stops it. Example: If at 10, nested If at 12, EndIf at 14, Else at 15 returns 15.
    /// </summary>
    int FindLine(bool f)
    {
        int cnt = 0;
        int n = Index + 1;
        while (true)
        {
            string str = script.Data[n];
            if (str.StartsWith("#"))
            {
                string body;
                string[] param;
                Program(str, out body, out param);
                // Stopping lines only count at depth zero; nested blocks change cnt below.
                if (cnt == 0)
                {
                    if (body == "EndIf" || (body == "Else" && f))
                    {
                        break;
                    }
                }
                if (body == "If")
                {
                    cnt++;
                }
                else if (body == "EndIf")
                {
                    cnt--;
                }
            }
            n++;
        }
        return n;
    }

    /// <summary>
    /// Replaces the background sprite under MainScene/BG, so QuakeStart and QuakeStop also move it.
    /// </summary>
    void ImgBack(int n)
    {
        if (bgBack != null)
        {
            Destroy(bgBack.gameObject);
        }
        bgBack = Game.NewSprite(0, 0, ViewController.BG_PATH[n], 10, true);
        bgBack.transform.parent = GameObject.Find("MainScene/BG").transform;

    }

    /// <summary>
    /// Builds a slot container named after the slot under MainScene/SLOT with a child sprite named
    /// BODY. Container z is 20 + 20 * slot, and slot 9 sits relative to the menu button. Outside
    /// Skip, direction 1 to 4 slides it in from the right, bottom, left or top over 0.1 * time
    /// seconds, and fade fades BODY in over 0.1 * fade seconds.
    /// </summary>
    void ImgBust(int slot, int number, float x, float y, int r, bool yAuto,
                 int direction = 0, int fade = 0, int time = 0, float scaleX = 1f, float scaleY = 1f)
    {
        string path = null;
        if (ViewController.BUST_PATH.ContainsKey(number))
        {
            path = ViewController.BUST_PATH[number];
        }
        else
        {
            Debug.Log("立绘未实装");
        }

		// Any previous container is destroyed immediately, so the new one can reuse the slot's
		// name in the same frame.
		if ( bustSprite[slot] != null )
		{
			ClearSlotSprite(slot);
		}

		int z = 20 + slot * 20;
		if ( slot == 9 ) z = -(int)buttonMenu.gameObject.Z() - 21;
		GameObject b = new GameObject();
		b.name = "" + slot;
		b.transform.parent = GameObject.Find("MainScene/SLOT").transform ;
		b.transform.localScale = new Vector3(scaleX, scaleY, 1f);
		b.AddComponent<SpriteBase>();
		
        SpriteBase sprite = Game.NewSprite(x, y, path, z);
	    sprite.setPos(x, y,scaleX,scaleY);
        sprite.transform.parent = b.transform;
		sprite.transform.localScale = new Vector3(100,100,1); //SpriteBaseで1が100にされたのでこうしないといけない
		sprite.name = "BODY";
        bustSprite[slot] = b;
        charaNum[slot] = number;

        // pos is the final position; the container is moved off screen and tweened back to it.
        var pos = b.transform.position;

        if (direction != 0 && speed != Speed.Skip)
        {
           
            if (direction == 1)
            {
                //右
                b.transform.position = new Vector3(640, pos.y, pos.z);
            }
            else if (direction == 2)
            {
                //下
                b.transform.position = new Vector3(pos.x, - 360, pos.z);
            }
            else if(direction == 3)
            {
                //左
                b.transform.position = new Vector3(-640, pos.y, pos.z);
            }
            else if (direction == 4)
            {
                //上
                b.transform.position = new Vector3(pos.x,  360, pos.z);
            }
            iTween.MoveTo(b, pos, 0.1f * time);
        }
        
        //透過系処理
        if (fade != 0 && speed != Speed.Skip)
        {
            sprite.gameObject.SetAlpha(0);
            iTween.FadeTo(sprite.gameObject, iTween.Hash("alpha", 1, "time", 0.1f * fade));
        }
       
    }

	/// <summary>
	/// Removes a slot's character: in Skip, or with neither fade nor direction, it is removed at
	/// once; otherwise it fades over 0.1 * fade seconds and is cleared later, and with a direction
	/// it moves off screen over 0.1 * time seconds.
	/// </summary>
	void ImgBustOff(int slot, int fade, int direction,int time)
    {
        GameObject bust = bustSprite[slot];
        if (bustSprite[slot] != null)
        {
            if (speed == Speed.Skip || (fade == 0 && direction == 0))
            {
                ClearSlotSprite(slot);
                return;
            }

            if (fade > 0)
            {
                iTween.FadeTo(bustSprite[slot], iTween.Hash("a", 0, "time", 0.1f * fade));
                // The delayed clear runs only if the slot still holds this same container, so a
                // character placed during the fade is not removed.
                var deleteBust = bustSprite[slot];
                var bustSlot = slot;
                StartCoroutine(Game.Delay(fade * 0.1f, () => {
                      if (deleteBust == bustSprite[bustSlot])
                      {
                          ClearSlotSprite(slot);
                          deleteBust = null;
                      }
                }));
                if (bustSprite[slot] != null)
                {
                    Destroy(bustSprite[slot].transform.Find("Color"));
                }


            }
            if (direction != 0)
            {
                bust.X();
                bust.Y();
                float targetX = 0;
                float targetY = 0;
                var body = bustSprite[slot].transform.Find("BODY").gameObject;
                // Direction 1 exits past the left edge, 2 below, 3 past the right edge and 4
                // above; each target adds BODY's size so it ends fully off screen.
                if (direction == 1)
                {
                    targetX = -640 - body.Width();
                    targetY = bust.Y();
                }
                else if (direction == 2)
                {
                    targetX = bust.X();
                    targetY = -360 - body.Height();
                }
                else if (direction == 3)
                {
                    targetX = 640 + body.Width();
                    targetY = bust.Y();
                }
                else if (direction == 4)
                {
                    targetX = bust.X();
                    targetY = 360 + body.Height();
                }
                iTween.MoveTo(bust, new Vector3(targetX, targetY, bust.Z()), 0.1f * time);
            }
        }
    }

    /// <summary>
    /// Puts item sprite item (1-based index into the character's ITEM_PATH list) onto a slot's
    /// BODY, or removes it when visible is 0.
    /// </summary>
    void ImgItem(int slot, int item, int visible)
    {
        //その場でインスタンスを作って返るのではないので、データから再度取得する必要がある
        GameObject bust = GameObject.Find("MainScene/SLOT/" + slot + "/BODY");
        if (bust == null)
            return;

        int no = charaNum[slot];

        if (visible == 0)
        {
            Destroy(GameObject.Find("MainScene/SLOT/" + slot + "/BODY/ITEM" + item));
            return;
        }

        // Replaces any existing sprite with the same item number before creating the new one.
        if (ViewController.ITEM_PATH[no] != null && ViewController.ITEM_PATH[no].Count > item - 1)
        {
            Destroy(GameObject.Find("MainScene/SLOT/" + slot + "/BODY/ITEM" + item));
            SpriteBase itemSprite = Game.NewSprite(0, 0, ViewController.ITEM_PATH[no][item -1], -bust.Z() + 5 + item);
            itemSprite.transform.parent = bust.transform;
			itemSprite.transform.localScale = new Vector3(1,1,1);
			itemSprite.gameObject.AddComponent<FollowFade>();

            Vector3 v = bust.transform.position;
            // Offsets by half the size difference: BODY 400 wide and item 100 wide moves the item
            // 150 pixels left from BODY's position.
            v.x -= (bust.Width() - itemSprite.Width()) / 2;
            v.y += (bust.Height() - itemSprite.Height()) / 2;
			itemSprite.gameObject.transform.position = v;
			// The item is pushed 10 + item units along z, so higher item numbers are placed
			// further along.
			itemSprite.gameObject.transform.Translate(new Vector3(0,0, -10 - item));
			itemSprite.name = "ITEM" + item;
		}
    }
	/// <summary>
	/// Replaces the eye, brow, mouth and face-colour layers on a slot's BODY when the character's
	/// tables have that index; layers without a matching entry are left as they are. Each new layer
	/// is parented and aligned by the helper a.
	/// </summary>
	void ImgFace(int slot, int brow, int eye, int mouth, int faceColor, int shutEye)
	{
         
	    GameObject bust = GameObject.Find("MainScene/SLOT/" + slot + "/BODY");
		if ( bust == null ) return;
		SpriteBase imgBust = bust.GetComponent<SpriteBase>();
		int no = charaNum[slot];
	    int count = 1;
	    // Every layer added in this call gets one more z step in front of BODY, from count 1
	    // upwards.
	    Action<SpriteBase, string> a = (SpriteBase s, string name) =>
	    {
				s.transform.parent = bust.transform;
				s.transform.localScale = new Vector3(1, 1, 1);
				if ( s.gameObject.GetComponent<FollowFade>() == null )
				{
					s.gameObject.AddComponent<FollowFade>();
				}
				Vector3 v = bust.transform.position;
				v.x -= (bust.Width() - s.Width()) / 2;
				v.y += (bust.Height() - s.Height()) / 2;
				v.z = bust.transform.position.z - (count);
				s.transform.position = v;
				s.name = name;
				count++;
	    };
		if ( ViewController.EYE_PATH.ContainsKey(no) && ViewController.EYE_PATH[no].Count > eye )
		{
			SpriteBase face = null;
			Destroy(GameObject.Find("MainScene/SLOT/" + slot + "/BODY/EYE"));
			// With a blink eye, the sprite alternates open and closed frames with random open
			// times: r.Next(60) gives 0 to 59, so the first two open spans last 50 to 109 frames.
			if ( shutEye >= 0 )
			{
				face = Game.NewSprite(0, 0, ViewController.EYE_PATH[no][eye], 0, bust != null, false);
				string open = ViewController.EYE_PATH[no][eye];
				string close = ViewController.EYE_PATH[no][shutEye];
				face.SetAnimation(0, open, close);
				face.TimingArray = new[] { 50 + r.Next(60), 4, 50 + r.Next(60), 4, 10 + r.Next(3), 4 };
			}
			else
			{
				face = Game.NewSprite(0, 0, ViewController.EYE_PATH[no][eye], 0, bust != null, false);
			}
			a(face,"EYE");
		}

		if ( ViewController.BROW_PATH.ContainsKey(no) && ViewController.BROW_PATH[no].Count > brow )
		{
	        
	        Destroy(GameObject.Find("MainScene/SLOT/" + slot + "/BODY/BROW") );
	        SpriteBase browSprite = Game.NewSprite(0, 0, ViewController.BROW_PATH[no][brow], 0, bust != null, false);
	        a(browSprite, "BROW");
		}

		if ( ViewController.MOUTH_PATH.ContainsKey(no) && ViewController.MOUTH_PATH[no].Count > mouth )
		{
	        
	        Destroy(GameObject.Find("MainScene/SLOT/" + slot + "/BODY/MOUTH"));
			SpriteBase mouthSprite = Game.NewSprite(0, 0, ViewController.MOUTH_PATH[no][mouth], 0, bust != null, false);
	        a(mouthSprite,"MOUTH");
		}

		if ( ViewController.COLOR_PATH.ContainsKey(no) && ViewController.COLOR_PATH[no].Count > faceColor )
		{
	        
	        Destroy(GameObject.Find("MainScene/SLOT/" + slot + "/BODY/COLOR"));
			// An empty colour entry removes the colour layer.
			if ( "" != ViewController.COLOR_PATH[no][faceColor])
			{
	            SpriteBase colorSprite = Game.NewSprite(0, 0, ViewController.COLOR_PATH[no][faceColor], 0, bust != null, false);
				a(colorSprite,"COLOR");
			}
			else
			{
				Destroy(GameObject.Find("MainScene/SLOT/" + slot + "/BODY/COLOR"));
			}
		}


	}

	/// <summary>
	/// Places an emotion sprite for a slot using its 1-based index into the character's EMO_DATA
	/// list; -1 removes it, and a null entry also removes it.
	/// </summary>
	void ImgEmo(int slot, int chara, int emo)
	{
		if ( emo == -1 )
		{
			Destroy(GameObject.Find("MainScene/SLOT/" + slot + "/BODY/EMO") );
			return;
		}
		GameObject bust = GameObject.Find("MainScene/SLOT/" + slot + "/BODY");
		if ( bust == null ) return;
		SpriteBase imgBust = bust.GetComponent<SpriteBase>();
		int no = charaNum[slot];
		Action<SpriteBase,string,Vector2> a = (SpriteBase s, string name,Vector2 vec2 ) =>
		{
			s.transform.parent = bust.transform;
			s.transform.localScale = new Vector3(1, 1, 1);
			if ( s.gameObject.GetComponent<FollowFade>() == null )
			{
				s.gameObject.AddComponent<FollowFade>();
			}
			Vector3 v = bust.transform.position;
			v.x -= (bust.Width() - s.Width()) / 2;
			v.y += (bust.Height() - s.Height()) / 2;
			// The emotion sits 5 z units in front of BODY, then is shifted by the table position
			// divided by 100, with y pointing down: (200, 50) moves it +2 in x and -0.5 in y.
			v.z = bust.transform.position.z - 5;
			s.transform.position = v;
			Vector3 v2 = s.transform.localPosition;
			v2.x += vec2.x / 100;
			v2.y -= vec2.y / 100;
			s.transform.localPosition = v2;
			s.name = name;
		};

		if ( ViewController.EMO_DATA.ContainsKey(no) && ViewController.EMO_DATA[no].Count > (emo - 1))
		{
			Destroy(GameObject.Find("MainScene/SLOT/" + slot + "/BODY/EMO"));
			if ( ViewController.EMO_DATA[no][emo - 1] != null)
			{
				SpriteBase emoSprite = Game.NewSprite(0, 0, ViewController.EMO_DATA[no][emo - 1].EMO_PATH, 0, bust != null, false);
				a(emoSprite,"EMO",ViewController.EMO_DATA[no][emo - 1].EMO_POSITION );
			}
			else
			{
				Destroy(GameObject.Find("MainScene/SLOT/" + slot + "/BODY/EMO"));
			}
		}
	}

	/// <summary>
	/// Starts a repeating motion on a slot container: vector 1 moves x, 2 moves y, 3 both. Types 1
	/// and 2 set a per-frame OnUpdate on its SpriteBase, type 3 uses an endless looping iTween
	/// shake of 5 units. The speed parameter hides the speed field inside this method.
	/// </summary>
	void Quake(GameObject spr, int type, int vector, int speed, int velocity)
	{
		Debug.Log("type=" + type + "," + vector + "," +  speed + "," + velocity);
		bool isX = false;
		bool isY = false;
		if ( vector == 1 )
		{
			isX = true;
		}
		if ( vector == 2 )
		{
			isY = true;
		}
		if ( vector == 3 )
		{
			isX = true;
			isY = true;
		}

		if ( type == 1 )
		{
			// This local sb hides the StringBuilder field inside this block.
			SpriteBase sb = spr.GetComponent<SpriteBase>();
			sb.OnUpdate = () => {
				if ( spr == null )
				{
					sb.OnUpdate = null;
					return;
				}
                // The offset is built from time and frame count scaled by speed and velocity /
                // 100.
                float x = (float)(velocity * 0.01 * Math.Abs((Time.time / 2 * speed * 0.01) % 100 + ((Time.frameCount / 2f * speed * 0.01D) % 100 - 100)));
				spr.transform.localPosition = new Vector3( isX ? x : 0 , isY ? x : 0 );
			};
		}else if ( type == 2 )
		{
			SpriteBase sb = spr.GetComponent<SpriteBase>();
			float deltaTime = 0;
			sb.OnUpdate = () => {
				deltaTime += Time.deltaTime;
				// Moves on a circle of radius velocity with a period of speed / 10 seconds, so
				// speed 20 repeats every two seconds.
				float x = (float)Math.Cos(10 * deltaTime * Math.PI * 2 / speed) * velocity;
                float y = (float)Math.Sin(10 * deltaTime * Math.PI * 2 / speed) * velocity;
				spr.transform.localPosition = new Vector3( isX ? x : 0 , isY ? y : 0 );
			};
		}else if ( type == 3 )
		{
			iTween.ShakePosition(spr,iTween.Hash("x",isX ? 5 : 0,"y",isY ? 5 : 0, "time", 999999, "loopType","loop"));
		}
	}
	

    /// <summary>
    /// DestroyImmediate means a later GameObject.Find on the same path in this frame, as ImgFace
    /// and ImgItem do, finds only the replacement object.
    /// </summary>
    void ClearSlotSprite(int slot)
    {
        bustSprite[slot] = null;
        //ここはゲームオブジェクトで見つける
        GameObject slotObj = GameObject.Find("MainScene/SLOT/" + slot);
        if (slotObj != null)
        {
            DestroyImmediate(slotObj);
        }
    }

	/// <summary>
	/// Shared random source for blink timings.
	/// </summary>
	static System.Random r = new System.Random();

    /// <summary>
    /// Sets whether the current text counts as read and swaps the skip button between its normal
    /// and greyed textures; during a chapter skip only the flag changes.
    /// </summary>
    public void SetAlready(bool flag)
    {
		already = flag;
        if (buttonSkip != null && !chapterSkip)
        {
            buttonSkip.SetNormalImage(flag ? ButtonTextureOff[(int)ButtonTexture.SKIP] : ButtonTextureOff[(int)ButtonTexture.SKIP_NO],"");
            buttonSkip.SetPressedImage(flag ? ButtonTextureOn[(int)ButtonTexture.SKIP] :ButtonTextureOff[(int)ButtonTexture.SKIP_NO],"");
        }
    }

    public void SpeedNormal()
    {
        speed = Speed.Normal;
    }
    /// <summary>
    /// Skip is refused on unread text; starting it stops voice and sound effects.
    /// </summary>
    public void SpeedSkip()
    {
        if ( !already ) return;
        speed = Speed.Skip;
        SoundController.StopVoice();
        SoundController.StopSE();
    }
    public void SpeedAuto()
    {
        speed = Speed.Auto;
    }
    /// <summary>
    /// Opens the backlog as an overlay from Normal or Menu; once the scene change finishes, the
    /// entries are passed as an array in oldest-first order and the window is hidden.
    /// </summary>
    public void ShowBacklog()
    {
        if (GameObject.Find("BacklogScene") != null)
            return;

        if (status != Status.Normal && status != Status.Menu)
            return;
        status = Status.Backlog;
        Game.ChangeScene("BacklogScene", Game.SceneMode.Overlay);
        AddSceneChangeTask(() =>
        {
            GameObject b = GameObject.Find("BacklogScene");
            if (b != null)
            {
                b.GetComponent<BacklogScene>().ShowLog(backLogList.ToArray(), this);
                Hide();
            }
        });
    }

    /// <summary>
    /// Returns to Normal only when the backlog was the active status, then restores the window.
    /// </summary>
    public void BacklogClosed()
    {
        if (status == Status.Backlog)
        {
            status = Status.Normal;
        }
        Unhide();
    }

    /// <summary>
    /// Re-enables key input that the menu button disabled.
    /// </summary>
    public void MenuClosed()
    {
        if (status == Status.Menu)
        {
            status = Status.Normal;
        }
        key.Enabled = true;
    }

    /// <summary>
    /// Turns off the buttons and text, slides the window, name plate and heartbeat overlay down 500
    /// over 0.3 seconds, and hides slot 9. Only Normal or Menu switch to Hide, so other statuses
    /// stay as they are.
    /// </summary>
    public void Hide()
    {
        foreach (SpriteBase s in buttonUI)
        {
            s.gameObject.SetActive(false);
        }
        message.gameObject.SetActive(false);
        iTween.MoveBy(messageBox.gameObject, ((Vector2) new Vector2(0, -500)), 0.3f);
        nameMessage.gameObject.SetActive(false);
        iTween.MoveBy(nameBack.gameObject, ((Vector2) new Vector2(0, -500)), 0.3f);
        iTween.MoveBy(kokuhaku.gameObject, ((Vector2) new Vector2(0, -500)), 0.3f);

		if ( bustSprite[9] != null )
		{
			bustSprite[9].gameObject.SetActive(false);
		}
        if (status == Status.Normal || status == Status.Menu)
        {
            status = Status.Hide;
        }
        SpeedNormal();
		if ( hideToast != null )
		{
			hideToast.gameObject.SetActive(true);
		}
    }

    /// <summary>
    /// Reverses Hide by stopping the slide tweens and restoring the saved positions; the name shows
    /// again only if showName is set, and the button hide timer restarts.
    /// </summary>
    public void Unhide()
    {
        foreach (SpriteBase s in buttonUI)
        {
            s.gameObject.SetActive(true);
        }
        message.gameObject.SetActive(true);
        iTween.Stop(messageBox.gameObject);
        messageBox.RestoreInitialPos();
        if (showName)
        {
            nameMessage.gameObject.SetActive(true);
        }

        iTween.Stop(nameBack.gameObject);
        nameBack.RestoreInitialPos();
        iTween.Stop(kokuhaku.gameObject);
        kokuhaku.RestoreInitialPos();
        if (bustSprite[9] != null)
        {
            bustSprite[9].gameObject.SetActive(true);
        }
        if (status == Status.Hide)
        {
            status = Status.Normal;
        }
        ButtonHideCount = 0;
        if (hideToast != null)
        {
            hideToast.gameObject.SetActive(false);
        }
    }



    /// <summary>
    /// Available only while reading; it stops reading, enters chapter-skip mode and runs
    /// DoChapterSkip after the wait dialog appears.
    /// </summary>
    public void ChapterSkip()
	{
        if (!operating) return;
        operating = false;
        chapterSkip = true;
        StartCoroutine(Game.ShowWaitDialog(() => {
			key.Enabled = false;
			// スキップには時間がかかるのでコルーチンを開始
			StartCoroutine(DoChapterSkip());
            
        }));
    }
	/// <summary>
	/// Scans forward line by line, running only commands whose text starts with one of the listed
	/// prefixes so their state is recorded without drawing, and stops at the next choice, End,
	/// ShogiSelect or EndSelectGroup line. It then saves and reloads slot 23 and restarts the scene
	/// from the last label it passed.
	/// </summary>
	public IEnumerator DoChapterSkip()
	{
	    int cnt = 0;
		while (true)
		{
            Index++;
            string i = script.Data[Index];
			// Prefix matching means "#ImgBust" also covers every ImgBust variant and
			// "#SpriteStudio" covers On and Off; plain text lines and commands such as Wait or Se
			// are passed over.
			foreach ( string c in new string[]{"#L","#X","#If","#EndIf","#Jump","#Else","#FlagS","#Cmp",
				"#FlagC","#FlagI","#QuakeStart","#QuakeStop","#Bgm","#BgmStop","#BgmOut","#BgmIn","#ImgBust","#ImgBustAdv",
				"#ImgBustXY","#ImgBustXYScaled","#ImgBustOff","#ImgBustOffAdv","#ImgFaceAdv","#ImgEmo","#ImgItem",
				"#ImgBack","#ImgBackOff","#ImgAlpha","#ImgScale","#ImgAnim","#BgColor","#MesColor","#MesType","#MesWin",
				"#MesName","#MesSta","#MesEnd","#SpriteStudio" ,"#Trophy","#data","#Button","#Kokuhaku","#Shogi",
				"#Tips","#RecBlock" })
			{
				if ( i.StartsWith(c) )
				{
					Operate(i);
					break;
				}
			}

            // "#EndSelectGroup" also stops the scan, since it starts with "#End" but not "#EndIf".
            if ((i.StartsWith("#Select") && !i.StartsWith("#SelectGroup")) || (i.StartsWith("#End") && !i.StartsWith("#EndIf")) || i.StartsWith("#ShogiSelect"))
            {
                break;
            }
            // Yields once every 100 lines so the wait dialog keeps animating.
            if (++cnt % CMP_P == 0)
            {
                yield return null;
            }
        }
        Index--;
        chapterSkip = false;
        // The saved summary text is set to a fixed placeholder, since no page was shown.
        message.LastMes = "（跳过选项后的文件数据）";
        Save();
        
        // Saves slot 23 and common data, loads slot 23 again and restarts through StartMain in
        // load mode, so the scene is rebuilt only from saved data.
        StartCoroutine(Game.CloseWaitDialog(() => {
            //読み込みとセーブが上手くかみ合わない場合があるのでいったんセーブしてからそれを読み込む
            SaveData.SaveSlot(23, delegate {
                SaveData.SaveCommon(delegate {
                    SaveData.LoadSlot(23, delegate {
                        StartMain("", "", true, SaveData.Slot.FromBadEnd);
                    }, false);
                });
            });
        }));
	}

    /// <summary>
    /// Rebuilds the scene from the saved slot by running each stored command string through Operate
    /// while operating is false, then resumes reading at the saved label. Empty or null entries
    /// return at once, so unset state is skipped.
    /// </summary>
    public IEnumerator Load()
    {
        loading = true;
        Game.ShowLoading(true);
        //1フレーム待つ

        yield return new WaitForEndOfFrame();
        Resources.UnloadUnusedAssets();
        
        //スプライトのクリア
        for (int i = 0; i < SLOT_SIZE; i++)
        {
            // Clearing every slot and the choice objects first means the replayed commands start
            // from an empty stage.
            ClearSlotSprite(i);
        }

		foreach (GameObject b in dialogList)
		{
			Destroy(b);
		}

        SoundController.StopBGM();
        //念のためにオペレートを終える
        operating = false;
        // A new Script object is loaded from the saved file name.
        script = new Script();
        script.LoadFile(SaveData.Slot.ScriptName);
        // Scene-wide state is replayed before the per-slot commands.
        Operate(SaveData.Slot.ImgBack);
        Operate(SaveData.Slot.Bgm);
        Operate(SaveData.Slot.BgColor);
        Operate(SaveData.Slot.MesColor);
        Operate(SaveData.Slot.MesType);
        Operate(SaveData.Slot.MesWin);
        Operate(SaveData.Slot.MesName);
		Operate(SaveData.Slot.QuakeFlag);
        Operate(SaveData.Slot.Date);
        Operate(SaveData.Slot.ShogiBoard);
        Operate(SaveData.Slot.ShogiTurn);
        Operate(SaveData.Slot.ShogiBlink);
        Operate(SaveData.Slot.ShogiZoom);
        Operate(SaveData.Slot.kokuhaku);
        Operate(SaveData.Slot.RecBlock);
        // Each slot replays its ImgBust first, because the face, emotion and item commands look up
        // that slot's BODY.
        for (int i = 0; i < SLOT_SIZE; i++)
        {
            Operate(SaveData.Slot.ImgBust[i]);
            Operate(SaveData.Slot.ImgFace[i]);
            Operate(SaveData.Slot.ImgEmo[i]);
            Operate(SaveData.Slot.ImgScale[i]);
            Operate(SaveData.Slot.ImgAlpha[i]);
            Operate(SaveData.Slot.ImgAnim[i]);
            for (int j = 0; j < ITEM_SIZE; j++)
            {
                Operate(SaveData.Slot.ImgItem[i][j]);
            }
        }
        // Replay is over, so the Shogi command clears turn, blink and zoom again and no Wait from
        // the replay is left pending.
        loading = false;
        waiting = 0;
        // The saved label must exist in LabelList; a missing key throws here.
        Index = script.LabelList[SaveData.Slot.IndexLabel];
        lastLabel = SaveData.Slot.IndexLabel;
        lastVoice = "";
        backLogList.Clear();
        white.gameObject.SetColor(Color.clear);
        Game.ShowLoading(false);
        
        operating = true;
        // Reopens the menu when the load happened while the menu was open.
        if (status == Status.Menu)
        {
            buttonMenu.OnClicked();
        }
        message.LastMes = SaveData.Slot.LastMes;
        // Index is stepped back so that Operate's increment lands on the label line itself: label
        // at 120 sets Index 119, and the next line read is 120.
        if (Index > 0)
            Index--;
        
        Operate();
    }

    /// <summary>
    /// Stores the resume point: the last label, the script file and up to 15 characters of the last
    /// message.
    /// </summary>
    public void Save()
    {
        SaveData.Slot.IndexLabel = lastLabel;
        SaveData.Slot.ScriptName = script.FileName;
        string s = message.LastMes;
        //空白、改行を取り除く
        string temp = Regex.Replace(s, "[\\s*|\\n*|\\r*]", string.Empty);
        // The pattern is a character class, so it removes every whitespace character plus any "*"
        // or "|"; "Hello, world" becomes "Hello,world", which the next line then cuts to 15
        // characters.
        int max = temp.Length < 15 ? temp.Length : 15;
        SaveData.Slot.LastMes = temp.Substring(0, max);
    }

    /// <summary>
    /// Stops music and voice, then changes to the title sub-scene once common data has been saved.
    /// </summary>
    public void ToTitle()
    {
        SoundController.StopBGM();
        SoundController.StopVoice();
        SaveData.SaveCommon(() =>
                            Game.ChangeScene("TitleSubScene")
                           );
    }




    /// <summary>
    /// Drops queued notices and the one currently on screen.
    /// </summary>
    void ClearNotice()
    {
        NoticeQueue.Clear();
        Destroy(GameObject.Find("Notice"));
    }
    void ShowNotice(Notice n)
    {
        ShowNotice(n.message, n.function, n.id);
    }

    /// <summary>
    /// Shows a sliding notice. While one is already visible, new ones are queued and the queue
    /// keeps three at most; when notices are turned off in the settings, the queue is emptied.
    /// </summary>
    void ShowNotice(string message, string function, string id)
    {
        if (!save.ShowNotice)
        {
            NoticeQueue.Clear();
            return;
        }
        int x = 1280;
        int y = 0;
        if (GameObject.Find("Notice") != null)
        {
            Notice q = new Notice();
            q.message = message;
            q.function = function;
            q.id = id;
            q.queued = true;
            NoticeQueue.Enqueue(q);
            if (NoticeQueue.Count > 3)
            {
                NoticeQueue.Dequeue();
            }
            return;
        }
        GameObject obj = Game.NewGameObject("Notice");
        string img = "";
        // function "0", "1" or "2" picks the background image and what the read button opens:
        // notes, the heroine scene or the dictionary.
        if (function == "0")
        {
            img = "notice_back_01";
        }
        if (function == "1")
        {
            img = "notice_back_02";
        }
        if (function == "2")
        {
            img = "notice_back_03";
        }

        SpriteBase bg = Game.NewSprite(x, y, img, 560);
        bg.gameObject.SetAlpha(0.8f);
        // Notice parts use sortingOrder 100 so they draw above the scene.
        bg.GetComponent<Renderer>().sortingOrder = CMP_P;
        bg.transform.parent = obj.transform;
        Button readBtn = Game.NewButton(x + 685, y + 15, "notice_read_off",561);
        readBtn.OnClicked = () =>
        {
            int i = -1;
            // id is parsed for the word scenes, using -1 when it is not a number; the heroine
            // scene receives the string.
            int.TryParse(id, out i);
            if (function == "0")
            {
                WordScene.OpenWordScene(WordScene.WordData.Note, i);
            }
            if (function == "1")
            {
				HeroineScene.OpenHeroinScene(id);
            }
            if (function == "2")
            {
                WordScene.OpenWordScene(WordScene.WordData.Dictionary, i);
            }
            key.ShortcutPlus = null;
            Destroy(obj);
        };
        readBtn.SetPressedImage("notice_read_on", "");
        readBtn.GetComponent<Renderer>().sortingOrder = CMP_P;
        readBtn.transform.parent = obj.transform;
        // The plus shortcut points at the read button while the notice is visible and is cleared
        // when the notice goes.
        key.ShortcutPlus = readBtn;

        GameObject msgTxt = Game.NewText(x + 60, y + 15, 562, message, 24, new Rect(x + 60, y + 15, 700, 50), new Color(52.0f / 255, 32.0f / 255, 14.0f / 255), Game.TextAlign.Left);
        msgTxt.GetComponent<Renderer>().sortingOrder = CMP_P;
        msgTxt.transform.parent = obj.transform;





        // Created at x 1280, the group slides to -830 in 0.3 seconds, then after 3 seconds moves
        // to 830 and fades over 0.2 seconds.
        iTween.MoveTo(obj, (Vector2)new Vector2(-x + 450, y), 0.3f);
        iTween.MoveTo(obj, iTween.Hash("delay", 3.0f, "x", x - 450, "time", 0.2f));
        iTween.FadeTo(obj, iTween.Hash("delay", 3.0f, "alpha", 0, "time", 0.2f));
        // The notice is removed at 3.3 seconds and the next queued one starts at 3.4 seconds, only
        // while the scene object is active.
        StartCoroutine(Game.Delay(3.3f, () => {
            key.ShortcutPlus = null;
            Destroy(obj);
        }));
        StartCoroutine(Game.Delay(3.4f, () => {
            //こうしないとNoticeが押したあとも表示し続けてしまう
            if (NoticeQueue.Count > 0 && sceneObject.activeSelf)
            {
                Notice q = NoticeQueue.Dequeue();
                ShowNotice(q.message, q.function, q.id);
            }
        }));
        // A second timed destroy at 5 seconds covers the case where the first delayed callback
        // does not run.
        if (obj != null)
        {
            Destroy(obj, 5f);
        }
    }

    void RecBlock(int n)
    {
        if (n != 0)
        {
        }
    }

    /// <summary>
    /// Badge background and three digit sprites for ones, tens and hundreds, all created on first
    /// use and reused afterwards.
    /// </summary>
    SpriteBase newTipsNum_bg;
    SpriteBase[] newTipsNum = new SpriteBase[3];
    /// <summary>
    /// Draws the count of new notes on the data button. Digits are placed at centerX + setX - 9 *
    /// i, so for 23 setX is 4.5, the 3 goes at 597.5, the 2 at 588.5, and the hundreds digit is
    /// hidden because showNum has become 0.
    /// </summary>
    void ShowNewTipsCount()
    {
      
        //新TIPSの数を求める
        int newTips = getCount_newTips();
        int showNum = newTips; //数字を減らすため

         float centerX = 593;
        float centerY = 675;

        if(newTipsNum_bg == null)
        {
            newTipsNum_bg = Game.NewSprite_ByCenterXY(centerX, centerY, "ui/badge_bg", 521);
            newTipsNum_bg.transform.SetParent(buttonData.transform);
        }   

        // The badge is hidden when nothing is new; counts above 999 show only their last three
        // digits.
        newTipsNum_bg.gameObject.SetActive(newTips > 0);

        float setX = 0;
        if(newTips < 10)
        {
            setX = 0;
        }
        else if(newTips < CMP_P )
        {
            setX = 4.5f;
        }
        else 
        {
            setX = 9f;
        } 

            for (int i = 0; i < newTipsNum.Length; i++)
            {
                int num = showNum % 10;
                
                if (newTipsNum[i] != null)
                {
                    // Existing digit sprites get a new sprite built from a freshly loaded texture
                    // on every call.
                    Texture2D tmpTexture = Game.LoadStreamImage("ui/badge_no" + num, true);
                    Sprite tempSprite = Sprite.Create(tmpTexture ,new Rect (0, 0, tmpTexture.width, tmpTexture.height) ,new Vector2(0.5f,0.5f), 100, 0, SpriteMeshType.FullRect);
                    newTipsNum[i].GetComponent<SpriteRenderer>().sprite = tempSprite;
                    newTipsNum[i].transform.SetParent(newTipsNum_bg.transform);
                    newTipsNum[i].X = newTipsNum_bg.X + setX - 9*i;
                }
                else 
                {
                    SpriteBase temp = Game.NewSprite_ByCenterXY(centerX + setX - 9*i, centerY, "ui/badge_no" + num, 522);
                    newTipsNum[i] = temp;
                }
                // Leading zeros stay hidden because each digit is only active while some value is
                // left.
                newTipsNum[i].gameObject.SetActive(showNum > 0);
                int c = showNum / 10;
                showNum = c;
            }

    }

    /// <summary>
    /// Maps each note's appearance flag to the flag used as its read marker, filled once from
    /// def/notedef.
    /// </summary>
    private Dictionary<int,int> kidokuFlags = new Dictionary<int, int>();
    /// <summary>
    /// Counts notes whose first global flag is set and whose second is not. The definition file is
    /// read once: "@@" lines start a section, and each "a,b" line in the DATA section adds one
    /// pair. A repeated first number makes Dictionary.Add throw.
    /// </summary>
    int getCount_newTips()
    {
        int count = 0;

        if(!isLoaded)
        {
            var tmp = Script.LoadTextAndSplit("def/notedef");
            string key = "";
            foreach (var line in tmp)
            {
                if (line.StartsWith("@@"))
                {
                    key = line.Substring(2); //2文字分除く
                }
                else
                {
                    if(key == "DATA")
                    {
                        string[] d = line.Split(',');
                        int f, p;
                        // Lines whose first two fields are not both integers are skipped.
                        if(int.TryParse(d[0], out f) && int.TryParse(d[1], out p))
                        {
                            kidokuFlags.Add(f,p);
                        }
                    }
                }
            }   
            isLoaded = true; 
        }
        foreach (var item in kidokuFlags)
        {
            if(SaveData.GetFlag(FlagType.Global, item.Key ) && 
                    !SaveData.GetFlag(FlagType.Global, item.Value))
            {
                //出現済みで未読のもの
                count++;
            }
        }

        return count;
    }
    /// <summary>
    /// Marks that kidokuFlags has been filled, so the file is read only once per scene instance.
    /// </summary>
    bool isLoaded = false;

}
