/*
 * Builds persistent screen-wide objects: a disabled screenshot camera, a hidden loading sprite, a
 * black fade sprite that starts fully transparent, and a HideBox of four black side sprites. The
 * camera, the loading sprite and any existing FadeSprite are reused, but every CreateObjects call
 * adds a new HideBox. FixedUpdate fits the main camera to the safe area every tick, and Update
 * resets the resolution on entering fullscreen. UnlockTrophy sets achievements through Steamworks
 * user stats.
 */
using UnityEngine;

public class StaticViewController : MonoBehaviour
{
    public GameObject MainCamera;
    public static GameObject ScreenShotCamera = null;
    public static SpriteBase Loading = null;

    public const string kEmptySlotIconFileName = "SaveIconEmpty.png";
    public const string kSlotIconFileName = "SaveIcon.png";
    private bool FullScreen;

    void Awake()
    {
        CreateObjects();
    }

    //アプリ再起動しなくてもストーリーを新しくみたい場合はここを呼ぶ必要がある
    public static void ReCreateObjects()
    {
        if (ScreenShotCamera != null)
        {
            // The static fields are set to null, so deferred Destroy is enough here for
            // CreateObjects to rebuild these objects.
            Destroy(ScreenShotCamera);
            ScreenShotCamera = null;
        }
        if (Loading != null)
        {
            Destroy(Loading.gameObject);
            Loading = null;
        }
        GameObject b = GameObject.Find("FadeSprite");
        // DestroyImmediate is needed because CreateObjects looks up FadeSprite by name in the same
        // frame; a deferred Destroy would leave it findable and no new one would be built.
        if (b != null)
            DestroyImmediate(b);
        GameObject h = GameObject.Find("HideBox");
        if (h != null)
            Destroy(h);
        CreateObjects();
    }

    public static void CreateObjects()
    {
		//スクリーンキャプチャ用のカメラ
		if (ScreenShotCamera == null) 
		{
			ScreenShotCamera = (GameObject)Instantiate(Resources.Load("Prefab/ScreenShotCamera"));
			ScreenShotCamera.name = "ScreenShotCamera";
			DontDestroyOnLoad(ScreenShotCamera);
			ScreenShotCamera.gameObject.SetActive(false);
		}

		if (Loading == null)
        {
			// Placed at (1140, 592), the bottom right of the 1280×720 layout, at z -1001, one unit
			// nearer than the fade sprite's -1000.
			Loading = Game.NewSprite(1140, 592, "loading", 0, false, false, true);
			Loading.GetComponent<SpriteRenderer>().sortingOrder=100;
			Loading.gameObject.SetZ(-1001);
			// DontDestroyOnLoad only works on root objects, so the sprite is detached first.
			Loading.transform.parent = null;
			Loading.gameObject.SetActive(false);

			DontDestroyOnLoad(Loading.gameObject);
        }
        Debug.Log("SafeArea" + Screen.safeArea + "/" + Screen.safeArea.yMin + "/" + Screen.safeArea.yMax + "/" + Screen.safeArea.x + "/" + Screen.safeArea.y); ;
        Debug.Log("Screen " + Screen.width + "/" + Screen.height);
        GameObject fade = GameObject.Find("FadeSprite");
        if (fade == null)
        {

            if (fade != null)
                Destroy(fade);

            {
                SpriteBase fadeSprite = Game.NewSprite(0, 0, "white", 0, false, false, true);
                // The scale stretches the sprite far beyond the visible area. Its tint is black,
                // and the zero-time iTween fade sets alpha to 0 at once, so it stays invisible
                // until something fades it in.
                fadeSprite.transform.localScale = new Vector3(8000, 4500, 1);
                fadeSprite.transform.position = new Vector3(0, 0, -1000);
                fadeSprite.transform.parent = null;
                fadeSprite.name = "FadeSprite";
                fadeSprite.GetComponent<SpriteRenderer>().sortingOrder = (100);
                fadeSprite.GetComponent<SpriteRenderer>().color = Color.black;
                iTween.FadeTo(fadeSprite.gameObject, iTween.Hash("alpha", 0f, "time", 0));

                //フェイルセーフ処理はここではやらない
                
                DontDestroyOnLoad(fadeSprite.gameObject);
            }
        }

        GameObject hideBox = new GameObject();
        hideBox.transform.parent = null;
        hideBox.name = "HideBox";
        AutoHideBox hb = hideBox.gameObject.AddComponent<AutoHideBox>();
        DontDestroyOnLoad(hideBox);
        // One sprite per side, offset by a full screen width or height; the index order matches
        // the fields assigned below (left, right, top, bottom).
        Vector2[] offset = {
            new Vector2(-1280, 0),
            new Vector2(1280, 0),
            new Vector2(0, -720),
            new Vector2(0, 720),
        };

        for (int i = 0; i < 4; i++)
        {
            SpriteBase sp = Game.NewSprite(offset[i].x, offset[i].y, "black", 0, false, false, true);
            if(i ==0)
            {
                hb.sb_left = sp;
            }
            else if(i == 1)
            {
                hb.sb_right = sp;
            }
            else if(i == 2)
            {
                hb.sb_top = sp;
            }
            else if (i == 3)
            {
                hb.sb_bottom = sp;
            }
            sp.Scale(new Vector3(80f, 45f));
            sp.GetComponent<SpriteRenderer>().sortingLayerName = "UI";
            sp.GetComponent<SpriteRenderer>().sortingOrder = (5000);
            sp.transform.parent = hideBox.transform;
        }
    }

    void FixedUpdate()
    {
        // Example: with the safe area equal to the screen, a 1024×768 display (ratio 1.33) gives
        // 360 × 1.778 / 1.333 = 480, so 1280 units still fit across. A wider screen keeps 360. A
        // safe area shorter than the screen raises the size further and shifts the camera down by
        // half the cut-off part in 720-unit terms.
        float uiRatio = 16f / 9f;
        Rect safeArea = Screen.safeArea;
        float screenRatio = 1f * safeArea.width / safeArea.height;
        float uiHeight = 720f / 2;
        if (screenRatio < uiRatio)
        {
            uiHeight = 720f / 2 * (uiRatio / screenRatio);
        }
        float diff = safeArea.height / Screen.height;
        uiHeight /= diff;

        double diffBlockSize = (1 - diff) * 720 / 2; //セーフエリアからはみ出ているサイズ

        Camera.main.orthographicSize = (float)uiHeight;
        //セーフエリアに合わせて移動
        Camera.main.transform.localPosition = new Vector2(0, (int)-diffBlockSize);
    }

    /// <summary>
    /// The achievement name is the id as text. The first block only logs whether the achievement is
    /// already unlocked, and StoreStats runs only when SetAchievement succeeds.
    /// </summary>
    public void UnlockTrophy(int id)
    {
        if (SteamManager.Initialized)
        {
            if (Steamworks.SteamUserStats.RequestCurrentStats())
            {
                bool flag = false;
                Steamworks.SteamUserStats.GetAchievement(id + "", out flag);
                if (flag)
                {
                    Debug.Log("実績解除OK" + id);
                }
                else
                {
                    Debug.Log("実績解除まだ" + id);
                }
            }
            if (Steamworks.SteamUserStats.RequestCurrentStats())
            {
                if (Steamworks.SteamUserStats.SetAchievement(id + ""))
                {
                    Steamworks.SteamUserStats.StoreStats();
                }
            }
        }
        else
        {
            Debug.Log("Steam初期化まだ");
        }
    }

    void OnLowMemory()
    {
        Game.ClearCache(); 
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
        Debug.Log("低メモリ！！！！低メモリ！！！！低メモリ！！！！低メモリ！！！！");
    }

    void Update()
    {

        //windowモードからフルスクリーンになったときの処理
        if (FullScreen != Screen.fullScreen && Screen.fullScreen)
        {
            // This runs only on the frame fullscreen turns on, because FullScreen holds the
            // previous frame's state.
            Screen.SetResolution(1280, 720, Screen.fullScreen);
        }
        FullScreen = Screen.fullScreen;
    }
}
