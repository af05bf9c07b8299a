/*
 * Sets up shared state when a scene's controller wakes. A persistent StaticViewController with its
 * own camera and a SoundController are created only when no object of that name exists yet. A text
 * resource is parsed, once per run, into static tables that map ids to asset paths. The render
 * callbacks forward to actions that other code can assign.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ViewController : MonoBehaviour
{
    public static readonly string DefaultFont = "mplus-2p-regular";
    public SoundController sound;
    public static Camera ScreenShotCamera;
    public Camera MainCameraPrefab;
    public MovieTexture[] Video;
    
    /// <summary>
    /// Static, so the resource table is parsed once per run even when several ViewControllers wake,
    /// and nothing here resets it.
    /// </summary>
    private static bool isImageLoaded = false;
    public static Dictionary<int, string> BG_PATH = new Dictionary<int, string>();
    public static Dictionary<int, string> BUST_PATH = new Dictionary<int, string>();
    public static Dictionary<int, string> SS_PATH = new Dictionary<int, string>();
    /// <summary>
    /// The nested tables map an id to an ordered list of values, keyed 0, 1, 2 by their column
    /// position on the line.
    /// </summary>
    public static Dictionary<int, Dictionary<int, string>> ITEM_PATH = new Dictionary<int, Dictionary<int, string>>();

    public static Dictionary<int, Dictionary<int, string>> BROW_PATH = new Dictionary<int, Dictionary<int, string>>();
    public static Dictionary<int, Dictionary<int, string>> EYE_PATH = new Dictionary<int, Dictionary<int, string>>();
    public static Dictionary<int, Dictionary<int, string>> MOUTH_PATH = new Dictionary<int, Dictionary<int, string>>();
    public static Dictionary<int, Dictionary<int, string>> COLOR_PATH = new Dictionary<int, Dictionary<int, string>>();

    /// <summary>
    /// One emotion entry: a path plus a position, both parsed from a "path|x|y" field.
    /// </summary>
    public class EMO
    {
        public string EMO_PATH;
        public Vector2 EMO_POSITION;
        public EMO(string path, Vector2 pos)
        {
            EMO_PATH = path;
            EMO_POSITION = pos;
        }
    }
    public static Dictionary<int, Dictionary<int, EMO>> EMO_DATA = new Dictionary<int, Dictionary<int, EMO>>();

    public static Dictionary<int, Dictionary<int, string>> BUTTON_PATH = new Dictionary<int, Dictionary<int, string>>();

    private void Awake()
    {
        // The lookup is by name, and the object gets that name right after creation, so a later
        // Awake after a scene load skips this block.
        if (GameObject.Find("StaticViewController") == null)
        {
            GameObject obj = new GameObject();
            StaticViewController staticViewController = obj.AddComponent<StaticViewController>();
            obj.name = "StaticViewController";
            DontDestroyOnLoad(obj);
            Game.Mono = obj.GetComponent<StaticViewController>();
            // The camera is also kept across scene loads and is handed to the persistent
            // controller as its main camera.
            Camera camera = Instantiate(MainCameraPrefab);
            DontDestroyOnLoad(camera);
            camera.name = "MainCamera";
            staticViewController.MainCamera = camera.gameObject;
        }

        #region SoundController
        if (GameObject.Find("SoundController") == null)
        {
            // Common save data is loaded just before the sound controller is created, and only
            // when it is first created.
            SaveData.LoadCommon();
            UnityEngine.Object obj = Instantiate(Resources.Load("Prefab/SoundController"),
                new Vector3(0, 0, 0),
                Quaternion.identity);
            obj.name = "SoundController";
            sound = (obj as GameObject).GetComponent<SoundController>();
        }
        // Covers the case where a SoundController already exists and this instance has none
        // assigned.
        if (sound == null && GameObject.Find("SoundController") != null)
        {
            sound = GameObject.Find("SoundController").GetComponent<SoundController>();
        }
        #endregion

        if (!isImageLoaded) {
            TextAsset textAsset = Resources.Load<TextAsset>("def/resourcedef");
            // Data lines that come before any "@@" header go into BG_PATH.
            object dictionary = BG_PATH;

            string[] table = textAsset.text.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            for (int i = 0; i < table.Length; i++) {
                // Lines are split on CRLF pairs; blank lines and lines starting with "#" or "//"
                // are skipped.
                if (table[i].Length == 0 || table[i].StartsWith("#") || table[i].StartsWith("//")) continue;

                // A header picks its target table by the first marker word it contains, checked in
                // array order, so "@@EYE" selects EYE_PATH. If no marker matches, dictionary ends
                // as null and the following data lines are ignored until the next header.
                if (table[i].StartsWith("@@")) {
                    string[] marker = new string[] { "BACKGROUND", "CHARACTER", "SPRITESTUDIO", "ITEM", "BROW", "EYE", "MOUTH", "COLOR", "EMO", "BUTTON"};
                    object[] dictionaryMatch = new object[] {
                        BG_PATH, BUST_PATH, SS_PATH, ITEM_PATH,
                        BROW_PATH, EYE_PATH, MOUTH_PATH, COLOR_PATH,
                        EMO_DATA, BUTTON_PATH
                    };
                    int j = 0;
                    foreach (string mark in marker) {
                        if (table[i].Contains(mark)) {
                            dictionary = dictionaryMatch[j];
                            break;
                        } else {
                            dictionary = null;
                            j++;
                        }
                    }
                } else {
                    // The first comma field holds ids separated by '|', and the rest are values.
                    // For a nested table, "3|4,a,b" stores {0:"a", 1:"b"} under both 3 and 4. A
                    // line with a single field is skipped, and int.Parse throws on an id that is
                    // not a number.
                    string[] param = table[i].Split(',');
                    string[] index = param[0].Split('|');
                    if (param.Length > 1) {
                        foreach (string tmp in index) {
                            int id = int.Parse(tmp);
                            // Flat tables keep only the second field, and a later line with the
                            // same id overwrites the earlier one.
                            if (dictionary is Dictionary<int, string>) {
                                (dictionary as Dictionary<int, string>)[id] = param[1];
                            } else if (dictionary is Dictionary<int, Dictionary<int, string>>) {
                                string[] path = new string[param.Length - 1];
                                Array.Copy(param, 1, path, 0, param.Length - 1);
                                Dictionary<int, Dictionary<int, string>> target = dictionary as Dictionary<int, Dictionary<int, string>>;
                                // Each id gets a fresh inner table, which replaces whatever an
                                // earlier line stored for that id.
                                target[id] = new Dictionary<int, string>();
                                for (int j = 0; j < path.Length; j++) {
                                    target[id][j] = path[j];
                                }
                            } else if (dictionary is Dictionary<int, Dictionary<int, EMO>>) {
                                string[] path = new string[param.Length - 1];
                                Array.Copy(param, 1, path, 0, param.Length - 1);
                                Dictionary<int, Dictionary<int, EMO>> target = dictionary as Dictionary<int, Dictionary<int, ViewController.EMO>>;
                                target[id] = new Dictionary<int, ViewController.EMO>();
                                for (int j = 0; j < path.Length; j++) {
                                    string[] tmpdata = path[j].Split(new string[] { "|" }, StringSplitOptions.None);
                                    // An entry with fewer than three '|' parts is skipped, which
                                    // leaves a gap in the index sequence.
                                    if (tmpdata.Length >= 3) {
                                        float x = float.Parse(tmpdata[1]);
                                        float y = float.Parse(tmpdata[2]);
                                        target[id][j] = new ViewController.EMO(tmpdata[0], new Vector2(x, y));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            isImageLoaded = true;
        }



        // Sets linear easing as the default for every iTween animation started afterwards.
        iTween.Defaults.easeType = iTween.EaseType.linear;
        Debug.Log("Create Viewcontroller");
    }

	private void Update()
	{
	}

    public Action OnPostRenderAction;
    /// <summary>
    /// Unity calls this only when the component sits on a GameObject with a Camera; it runs the
    /// assigned action, if any.
    /// </summary>
    public void OnPostRender() {
        if (OnPostRenderAction != null) {
            OnPostRenderAction();
        }
    }
    public Action OnPreRenderAction;
    public void OnPreRender() {
        if (OnPreRenderAction != null) {
            OnPreRenderAction();
        }
    }

    public GameObject FadeSprite;

}
