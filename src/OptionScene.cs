/*
 * Runs an options screen with a system page and a sound page, each laid out as a scrolling column
 * of rows whose controls write straight into the save object, the global flags or the screen mode.
 * SceneStart builds the fixed header and wires key input, then ToSystem or ToSound rebuild the
 * page: they reset the layout cursor (cx, cy), clear the scroll content and ButtonMap, add rows
 * through Separator and Button, then call LoadOptionFlag so every control matches the stored
 * settings. Each row control feeds a DidSelectButton overload, which changes the setting and
 * queues LoadOptionFlag for the next frame. Leaving saves common data before returning to the
 * previous scene.
 */
using Rect = UnityEngine.Rect;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using MessagePack;
using AdvScript;

public class OptionScene : SceneBase {

    /// <summary>
    /// Page starts as its first member, Sound, so the ToSystem call in SceneStart passes its
    /// early-return guard and builds the system page.
    /// </summary>
    enum Page {
        Sound,
        System,
    };
    /// <summary>
    /// Row background buttons in build order; this order becomes the key navigation order, and the
    /// first entry is the initial cursor target.
    /// </summary>
    List<Button> DummyButton = new List<Button>();
    List<Button> SelectButtonList = new List<Button>();
    private Page page;
    private Button SystemButton;
    private Button SoundButton;
    private Scroll scroll;
    /// <summary>
    /// Layout cursor shared by Separator and Button; each page build resets it before adding rows.
    /// </summary>
    private int cx;
    private int cy;
    const string SoundTextureOn = "opt_w_03_on";
    const string SoundTextureOff = "opt_w_03_off";
    const string SystemTextureOn = "opt_w_02_on";
    const string SystemTextureOff = "opt_w_02_off";

    /// <summary>
    /// VOICE_CH1 through VOICE_CH18 are tested as a numeric range in DidSelectButton, so members
    /// must not be inserted or reordered inside that span.
    /// </summary>
    enum ButtonName {
        CONFIG,
        SECRET,
        TEXT_SPEED,
        AUTO_SPEED,
        HORROR,
        SKIP_ALL,
        TEXTBOX,
        BUTTON_HIDE,
        OPERATION_GUIDE,
        VIBRATE,
        QUALITY,
        EFFECT_CUT,
        INITIALIZE,
        RUBY,
        ANALYTICS,
        PRIVACY,
        NOTICE,


        VOICE_CH1,
        VOICE_CH2,
        VOICE_CH3,
        VOICE_CH4,
        VOICE_CH5,
        VOICE_CH6,
        VOICE_CH7,
        VOICE_CH8,
        VOICE_CH9,
        VOICE_CH10,
        VOICE_CH11,
        VOICE_CH12,
        VOICE_CH13,
        VOICE_CH14,
        VOICE_CH15,
        VOICE_CH16,
        VOICE_CH17,
        VOICE_CH18,
        VOICE_CH,
        SOUND_SYSTEM,
        SOUND_SE,
        SOUND_BGM,
        VOICE_ALL,
        UNLOCK,
        LICENSE,
        SWITCH_KEY_SWAP,
        SOUND_VOICE,
        FULL_SCREEN,
        PC_KEY,
    }
    /// <summary>
    /// Setting-to-control map that LoadOptionFlag refreshes; it is cleared on every page switch, so
    /// it holds only the current page's controls.
    /// </summary>
    Dictionary<ButtonName, Button> ButtonMap = new Dictionary<ButtonName, Button>();
    /// <summary>
    /// Filled only for type 4 rows, with the first character id from the chara list.
    /// </summary>
    Dictionary<ButtonName, int> CharaMap = new Dictionary<ButtonName, int>();

    public override void SceneStart() {
        base.SceneStart();
        scroll = gameObject.AddComponent<Scroll>();

        Game.NewSprite(0, 0, "bg01", 0);

        Game.NewSprite(0, 0, "opt_back_shade01", 20);
        Game.NewSprite(0, 690, "opt_back_shade02", 20);
        Game.NewSprite(440, 10, "l03", 30);
        // The page toggle shows its "on" image on the system page and its "off" image on the sound
        // page.
        SystemButton = Game.NewButton(1040, 10, SystemTextureOn, 30);
        SystemButton.OnClicked = () => {
            if (page == Page.System) {
                ToSound();
            } else {
                ToSystem();
            }
        };
        SystemButton.SetPressedImage(null);
        // Back button; it is also registered as the cancel shortcut below, so the cancel key
        // leaves the scene the same way.
        var b = Game.NewButton(20, 10, GameInitialize.PS4BackKeyImageOff, 60);
        b.OnClicked = () => {
            End();
        };
        b.SetPressedImage(GameInitialize.PS4BackKeyImageOn);
        ToSystem();
        // Scrolling by touch or wheel drops the key cursor so it does not point at a row that has
        // moved.
        key.OnScroll = (Vector2 current, Vector2 delta) => {
            key.ClearCursor();
        };
        key.ShortcutCancel = b;
        key.OnArrowKey = (KeyInput.Direction dir) => {
            var ti = key.target.GetComponent<Button>();
            int i = 0;
            for (i = 0; i < DummyButton.Count; i++) {
                if (ti == DummyButton[i]) {
                    break;
                }
            }
            // After key input has moved the target, the scroll centres the new row and the cursor
            // is redrawn on it.
            scroll.CenterToObject(key.target.GetComponent<SpriteBase>());
            key.SetCursor(key.target);
        };
        // The menu key switches pages the same way the page toggle button does.
        key.OnMenuKey = () => {
            switch (page) {
                case Page.Sound:
                    ToSystem();
                    break;
                case Page.System:
                    ToSound();
                    break;
            }
        };
    }

    /// <summary>
    /// Returns early when already on this page, so the scroll content is not rebuilt for nothing.
    /// </summary>
    void ToSystem() {
        if (page == Page.System) return;
        page = Page.System;
        SystemButton.SetImage(SystemTextureOn, SystemTextureOn);
        // Frees textures left over from the page that was just torn down.
        Resources.UnloadUnusedAssets();
        DummyButton.Clear();
        key.ClearCursor();
        // First separator goes at (205, 110); rows indent 100 pixels further right.
        cx = 205;
        cy = 110;
        scroll.Clear();
        ButtonMap.Clear();
        Separator("opt_tl01");
        Button("opt_sys_l03", 3, "opt_bar_02", ButtonName.TEXT_SPEED);
        Button("opt_sys_l04", 3, "opt_bar_02", ButtonName.AUTO_SPEED);
        Button("opt_sys_l06", 2, "b10_d_on", ButtonName.SKIP_ALL);
        Separator("opt_tl02");
        Button("opt_sys_l18", 2, "b10_a_on", ButtonName.NOTICE);
        Button("opt_sys_l07", 3, "opt_bar_03", ButtonName.TEXTBOX);
        Button("opt_sys_l08", 2, "b10_a_on", ButtonName.BUTTON_HIDE);
        Button("opt_sys_l24", 2, "b10_n_off", ButtonName.FULL_SCREEN);
        Button("opt_sys_l25", 2, "b10_n_off", ButtonName.PC_KEY);
        Separator("opt_tl03");
        Button("opt_sys_l14", 1, "b10_e_off", ButtonName.INITIALIZE, "b10_e_on");
        Button("opt_sys_l22", 1, "b10_e_off", ButtonName.UNLOCK, "b10_e_on");
        // Runs after all rows exist so every ButtonMap entry already has its control to update.
        LoadOptionFlag();
        key.ClearCursor();
        KeyInput.SetAutoOrder(DummyButton.ToArray());
        // Needs at least one row built with Button; a page with only separators would fail here.
        key.FirstTarget = DummyButton[0].gameObject;
        // Both page builds use the same scroll bounds, so content position does not depend on the
        // page.
        scroll.SetAutoBounds(new UnityEngine.Rect(170, 110, 1110, 610), new UnityEngine.Rect(0, 0, 0, 30));
    }

    void ToSound() {
        if (page == Page.Sound) return;
        page = Page.Sound;
        SystemButton.SetImage(SystemTextureOff, SystemTextureOff);
        DummyButton.Clear();
        key.ClearCursor();
        Resources.UnloadUnusedAssets();
        cx = 205;
        cy = 110;
        scroll.Clear();
        ButtonMap.Clear();
        Separator("opt_tl04");
        Button("opt_sou_l02", 3, "opt_bar_01", ButtonName.SOUND_BGM);
        Button("opt_sou_l03", 3, "opt_bar_01", ButtonName.SOUND_SE);
        LoadOptionFlag();
        key.ClearCursor();
        KeyInput.SetAutoOrder(DummyButton.ToArray());
        key.FirstTarget = DummyButton[0].gameObject;
        scroll.SetAutoBounds(new UnityEngine.Rect(170, 110, 1110, 610), new UnityEngine.Rect(0, 0, 0, 30));
    }

    /// <summary>
    /// Title plate at layer 10 with its label at layer 11; it is not added to DummyButton, so key
    /// navigation skips it.
    /// </summary>
    void Separator(string text) {
        var spr = Game.NewSprite(cx, cy, "opt_w_01", 10);
        scroll.Add(spr);
        spr = Game.NewSprite(cx, cy, text, 11);
        scroll.Add(spr);
        cy += 50;
    }

    /// <summary>
    /// Adds one row at the current cursor and moves the cursor 90 pixels down. Example: on the
    /// system page the first separator sits at y 110 and moves cy to 160, so the first row is drawn
    /// at (305, 160) and the next at y 250. type 1 is a push button, type 2 a toggle, and types 3
    /// and 4 a five-step slider.
    /// </summary>
    void Button(string text, int type, string buttonName, ButtonName name, string chara = "", string voice = "") {
        cx += 100;
        var i = Game.NewButton(cx, cy, "opt_w_00_off", 10);
        scroll.Add(i);
        DummyButton.Add(i);
        var spr = Game.NewSprite(cx + 24, cy + 20, text, 11);
        // Every part of the row is parented to the background button so it scrolls with it.
        spr.transform.parent = i.transform;
        if (type == 1) {
            Debug.Log(cx);
            var buttonObject = Game.NewButton(cx + 473, cy + 20, buttonName, 12);
            buttonObject.OnClicked = () => {
                DidSelectButton(name);
            };
            buttonObject.transform.parent = i.transform;
            // Add throws on a duplicate key, so a name may appear only once per page for button
            // rows, while slider rows overwrite through the indexer.
            ButtonMap.Add(name, buttonObject);
            // Pressing the centre key on the row acts like clicking its control.
            i.CenterkeyTask = () => {
                buttonObject.OnClicked();
            };
            // For push buttons chara is read as a pressed-image texture name, not as a character
            // list.
            if (chara != "") {
                buttonObject.SetPressedImage(chara);
            }
        } else if (type == 2) {
            var buttonObject = Game.NewButton(cx + 393, cy + 20, buttonName, 12);
            buttonObject.OnClicked = () => {
                DidSelectButton(name);
            };
            buttonObject.transform.parent = i.transform;
            ButtonMap.Add(name, buttonObject);
            i.CenterkeyTask = () => {
                buttonObject.OnClicked();
            };
        } else if (type == 3 || type == 4) {
            // Slider: bar sprite, a knob that LoadOptionFlag moves, and five invisible 50-pixel
            // hit areas starting at cx+365, so area k selects level k (0 to 4).
            var t = Game.NewSprite(cx + 333, cy + 20, buttonName, 12);
            t.transform.parent = i.transform;
            var t2 = Game.NewButton(cx + 365, cy + 20, "q01", 13);
            ButtonMap[name] = t2;
            t2.transform.parent = i.transform;
            for (int cti = 0; cti < 5; cti++) {
                // Copies the loop variable so each click handler keeps its own level.
                int cnt = cti;
                var o = Game.NewEmptyButton(cx + 365 + (50 * cnt), cy + 20, 50, 55, 12);
                o.OnClicked = () => {
                    DidSelectButton(name, cnt, chara, voice);
                };
                o.transform.parent = i.transform;
            }
            if (type == 4 && chara!=null && "" != chara) {
                // chara is a comma-separated id list; "3,5" stores 3.
                var charaId = int.Parse(chara.Split(',')[0]);
                CharaMap[name] = charaId;
            }

            // Left and right keys step the slider by one level through the clamping overload.
            i.RightTask = () => {
                DidSelectButton(name, 0, chara, voice, 1);
            };
            i.LeftTask = () => {
                DidSelectButton(name, 0, chara, voice, -1);
            };
        }
        cy += 90;
        // Undoes the indent so the next separator or row starts at x 205 again.
        cx -= 100;
    }

    /// <summary>
    /// Toggles and actions need no level or voice data, so they pass level 0 and empty strings.
    /// </summary>
    void DidSelectButton(ButtonName button) {
        DidSelectButton(button, 0, "", "");
    }

    /// <summary>
    /// Reads the current level of a slider setting, adds indexChange and clamps to 0..4 before
    /// applying it. Speeds are stored reversed to slider position, so MessageSpeed 1 gives index 3;
    /// a right step makes 4, and the applying overload then stores 4 - 4 = 0.
    /// </summary>
    void DidSelectButton(ButtonName button, int i, string chara, string voice, int indexChange) {
        int index = 0;
        if (button == ButtonName.TEXT_SPEED) {
            index = 4 - save.MessageSpeed;
        } else if (button == ButtonName.AUTO_SPEED) {
            index = 4 - save.AutoSpeed;
        } else if (button == ButtonName.TEXTBOX) {
            index = save.Opacity;
        } else if (button == ButtonName.SOUND_BGM) {
            index = save.BgmVolume;
        } else if (button == ButtonName.SOUND_SE) {
            index = save.SeVolume;
        } else if (button == ButtonName.SOUND_VOICE) {
            // The first id in AllCharaVoiceNum stands for the shared voice volume.
            index = save.VoiceVolume[GameInitialize.AllCharaVoiceNum[0]];
        }


        // A voice channel row reads its level from the first character id in its chara list.
        if ((int)button >= (int)ButtonName.VOICE_CH1 && (int)button <= (int)ButtonName.VOICE_CH18) {
            var sp = chara.Split(',');
            int cid = int.Parse(sp[0]);
            index = save.VoiceVolume[cid];
        }
        index += indexChange;
        if (index > 4) {
            index = 4;
        }
        if (index < 0) {
            index = 0;
        }

        DidSelectButton(button, index, chara, voice);
    }

    /// <summary>
    /// Applies one setting; every check is independent, so a name matches at most one block.
    /// Toggles flip the stored value, while sliders store index directly or as 4 - index for the
    /// two speeds.
    /// </summary>
    void DidSelectButton(ButtonName button, int index, string chara, string voice) {
        Debug.Log("DidSelectButton" + button);
        if (button == ButtonName.SECRET) {
            SaveData.SetFlag(FlagType.Global, GameInitialize.SecretScriptFlag, !SaveData.GetFlag(FlagType.Global, GameInitialize.SecretScriptFlag));
        }
        if (button == ButtonName.HORROR) {
            SaveData.SetFlag(FlagType.Global, GameInitialize.HorrorFlag, !SaveData.GetFlag(FlagType.Global, GameInitialize.HorrorFlag));
        }
        if (button == ButtonName.EFFECT_CUT) {
            SaveData.SetFlag(FlagType.Global, GameInitialize.EffectCutFlag, !SaveData.GetFlag(FlagType.Global, GameInitialize.EffectCutFlag));
        }
        if (button == ButtonName.SKIP_ALL) {
            save.AllSkip = !save.AllSkip;
        }
        if (button == ButtonName.BUTTON_HIDE) {
            save.ButtonHide = !save.ButtonHide;
        }
        if (button == ButtonName.VIBRATE) {
            save.Vibration = !save.Vibration;
            if (save.Vibration) {
                Game.Vibrate();
            }
        }
        if (button == ButtonName.QUALITY) {
            save.LowTexture = !save.LowTexture;
            // Low-texture mode also caps the frame rate at 30 instead of 60.
            Application.targetFrameRate = save.LowTexture ? 30 : 60;
        }
        if (button == ButtonName.INITIALIZE) {
            // Only opens a confirmation dialog; nothing is deleted until the player confirms.
            Clear();
        }
        if (button == ButtonName.TEXT_SPEED) {
            save.MessageSpeed = 4 - index;
        }

        if (button == ButtonName.AUTO_SPEED) {
            save.AutoSpeed = 4 - index;
        }
        if (button == ButtonName.TEXTBOX) {
            save.Opacity = index;
        }
        if (button == ButtonName.SOUND_SYSTEM) {
            save.SystemSound = !save.SystemSound;
        }
        if (button == ButtonName.RUBY) {
            save.RubyMode = !save.RubyMode;
        }
        if (button == ButtonName.SWITCH_KEY_SWAP) {
            save.SwapSwitchKey = !save.SwapSwitchKey;
        }
        if (button == ButtonName.NOTICE) {
            save.ShowNotice = !save.ShowNotice;
        }

        if (button == ButtonName.UNLOCK) {
            MainScene.StartMain(GameInitialize.AllUnlockScript, GameInitialize.AllUnlockLabel, false, false);
        }
        if (button == ButtonName.LICENSE) {
            Game.ChangeScene("LicenseScene", Game.SceneMode.Additive);
        }
        if (button == ButtonName.FULL_SCREEN) {
            Screen.fullScreen = !Screen.fullScreen;
        }
        if (button == ButtonName.PC_KEY) {
            save.KeyAssign_PC = !save.KeyAssign_PC;
        }

        if (button == ButtonName.SOUND_BGM) {
            save.BgmVolume = index;
            // Applies the new BGM level at once; the SE branch plays a sample sound so the level
            // can be heard.
            SoundController.SetVolume();
        }
        if (button == ButtonName.SOUND_SE) {
            save.SeVolume = index;
            SoundController.PlaySE(1);
        }
        if (button == ButtonName.SOUND_VOICE) {
            foreach (var cid in GameInitialize.AllCharaVoiceNum) {
                save.VoiceVolume[cid] = index;
            }
        }

        // Writes the level to every id in the chara list, then plays the row's voice sample under
        // the first id.
        if ((int)button >= (int)ButtonName.VOICE_CH1 && (int)button <= (int)ButtonName.VOICE_CH18 && "" != chara) {
            var sp = chara.Split(',');
            foreach (var s in sp) {
                save.VoiceVolume[int.Parse(s)] = index;
            }
            SoundController.PlayVoice(voice, sp[0], null);
        }
        // The refresh is queued for the next frame rather than run at once.
        StartCoroutine(Game.NextFrame(() => {
            LoadOptionFlag();
        }));
    }


    /// <summary>
    /// Makes each control on the current page show the stored value. ChangeButton sets the captured
    /// button only when the name is in ButtonMap, so entries for the other page are skipped.
    /// </summary>
    void LoadOptionFlag() {
        Button button = null;
        Func<ButtonName, bool> ChangeButton = (n) => {
            if (ButtonMap.ContainsKey(n)) {
                button = ButtonMap[n];
                return true;
            }
            return false;
        };
        if (ChangeButton(ButtonName.SECRET)) {
            button.SetTexture(SaveData.GetFlag(FlagType.Global, GameInitialize.SecretScriptFlag) ? "b10_a_on" : "b10_a_off");
        }
        if (ChangeButton(ButtonName.HORROR)) {
            // HORROR, SKIP_ALL and QUALITY show their "on" image when the stored value is false.
            button.SetTexture((!SaveData.GetFlag(FlagType.Global, GameInitialize.HorrorFlag)) ? "b10_a_on" : "b10_a_off");
        }
        if (ChangeButton(ButtonName.SKIP_ALL)) {
            button.SetTexture((!save.AllSkip) ? "b10_d_on" : "b10_d_off");
        }
        if (ChangeButton(ButtonName.BUTTON_HIDE)) {
            button.SetTexture(save.ButtonHide ? "b10_a_on" : "b10_a_off");
        }
        if (ChangeButton(ButtonName.VIBRATE)) {
            button.SetTexture(save.Vibration ? "b10_a_on" : "b10_a_off");
        }
        if (ChangeButton(ButtonName.QUALITY)) {
            button.SetTexture((!save.LowTexture) ? "b10_c_on" : "b10_c_off");
        }
        if (ChangeButton(ButtonName.EFFECT_CUT)) {
            button.SetTexture(SaveData.GetFlag(FlagType.Global, GameInitialize.EffectCutFlag) ? "b10_k_on" : "b10_k_off");
        }
        ChangeButton(ButtonName.ANALYTICS);

        if (ChangeButton(ButtonName.TEXT_SPEED)) {
            // Knob x is its start plus 50 per level, minus scrollY to keep it in line with the
            // scrolled row; MessageSpeed 1 gives level 3, so +150.
            button.setPos(button.InitialPos.x + (50 * (4 - save.MessageSpeed)), button.InitialPos.y - scroll.scrollY);
        }
        if (ChangeButton(ButtonName.AUTO_SPEED)) {
            button.setPos(button.InitialPos.x + (50 * (4 - save.AutoSpeed)), button.InitialPos.y - scroll.scrollY);
        }
        if (ChangeButton(ButtonName.NOTICE)) {
            button.SetTexture(save.ShowNotice ? "b10_a_on" : "b10_a_off");
        }
        if (ChangeButton(ButtonName.TEXTBOX)) {
            button.setPos(button.InitialPos.x + (50 * (save.Opacity)), button.InitialPos.y - scroll.scrollY);
        }
        if (ChangeButton(ButtonName.FULL_SCREEN)) {
            button.SetTexture(Screen.fullScreen ? "b10_n_on" : "b10_n_off");
            // Records the mode just shown so Update can detect a later change.
            FullScreen = Screen.fullScreen;
        }
        if (ChangeButton(ButtonName.PC_KEY)) {
            button.SetTexture(save.KeyAssign_PC ? "b10_a_on" : "b10_a_off");
        }
        if (ChangeButton(ButtonName.SOUND_BGM)) {
            button.setPos(button.InitialPos.x + (50 * (save.BgmVolume)), button.InitialPos.y - scroll.scrollY);
        }
        if (ChangeButton(ButtonName.SOUND_SE)) {
            button.setPos(button.InitialPos.x + (50 * (save.SeVolume)), button.InitialPos.y - scroll.scrollY);
        }
        if (ChangeButton(ButtonName.SOUND_VOICE)) {
            // A missing voice entry is shown as level 2.
            button.setPos(button.InitialPos.x + (50 * (save.VoiceVolume.GetOrDefault(GameInitialize.AllCharaVoiceNum[0], 2))), button.InitialPos.y - scroll.scrollY);
        }
        if (ChangeButton(ButtonName.SOUND_SYSTEM)) {
            button.SetTexture(save.SystemSound ? "b10_a_on" : "b10_a_off");
        }
        if (ChangeButton(ButtonName.RUBY)) {
            button.SetTexture(save.RubyMode ? "b10_g_on" : "b10_g_off");
        }
        if (ChangeButton(ButtonName.SWITCH_KEY_SWAP)) {
            // Shows the "off" image when the swap is enabled.
            button.SetTexture(save.SwapSwitchKey ? "b10_m_off" : "b10_m_on");
        }

    }



    /// <summary>
    /// While the dialog is open, key input and scrolling are disabled; closing it re-enables them.
    /// </summary>
    void Clear() {
        var d = Dialog.NewDialog("即将开始初始化\n存档及设置，确定吗？", "b02i_on", "b02i_off", "b03_on", "b03_off", 36);
        key.Enabled = false;
        scroll.Enabled = false;
        d.OnYes = () => {
            // All input stays locked until the deletion callback runs, then the game moves to the
            // title scene.
            KeyInput.AllLock = true;
            Game.ShowToast("已初始化");
            SaveData.DeleteAllData(() => {
                KeyInput.AllLock = false;
                Game.ChangeScene("TitleSubScene", Game.SceneMode.Single);
            });
        };
        d.OnRemove = () => {
            key.Enabled = true;
            scroll.Enabled = true;
        };

    }



    void End() {
        // The scene returns only inside the save callback, so it never leaves before the save
        // finishes.
        SaveData.SaveCommon( () => {
            Game.ReturnScene(null, false);
        });
    }

    /// <summary>
    /// Full-screen state last shown by the toggle; only LoadOptionFlag writes it, and only while
    /// that toggle is on the current page.
    /// </summary>
    bool FullScreen;

    // Update is called once per frame
    void Update() {
        // A screen-mode change from any source refreshes the controls.
        if (FullScreen != Screen.fullScreen) LoadOptionFlag();
    }
}
