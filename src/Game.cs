using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

/// <summary>
/// Game-wide services: scene changes with a return stack, the factories that place sprites,
/// buttons and texts in the 1280x720 layout (origin top-left, y down), images, coroutine helpers,
/// notices, movies and platform calls.
/// </summary>
public static class Game
{
	public enum SceneMode
	{
		/// <summary>Replaces every scene.</summary>
		Single,
		/// <summary>Goes on top; the scene below is hidden until it returns.</summary>
		Additive,
		/// <summary>Goes on top; the scene below stays visible but takes no input until it returns.</summary>
		Overlay,
		/// <summary>Takes the place of the top scene.</summary>
		Replace,
	}

	public enum TextAlign
	{
		None,
		Left,
		Center,
		Right,
	}

	/// <summary>
	/// Sorting order given to new renderers, the base layer of the top scene.
	/// </summary>
	public static int Layer = 0;
	/// <summary>
	/// Set while a scene change runs; input waits for it.
	/// </summary>
	public static bool SceneChangeLock = false;
	/// <summary>
	/// Runs the coroutines that outlive a scene.
	/// </summary>
	public static MonoBehaviour Mono;

	static Dictionary<string, Texture2D> imageCache = new Dictionary<string, Texture2D>();
	/// <summary>
	/// The key inputs and colliders of each scene under an overlay, turned off until it comes back.
	/// </summary>
	static Dictionary<string, List<Behaviour>> pausedInput = new Dictionary<string, List<Behaviour>>();

	/// <summary>
	/// Builds what Unity keeps as prefab assets and hooks the scene builder, before the first scene
	/// loads.
	/// </summary>
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
	static void Boot()
	{
		SceneManager.sceneLoaded += BuildScene;

		GameObject sound = new GameObject("SoundController");
		Resources.Add("Prefab/SoundController", sound);
		// [0] BGM, [1] SE and system SE, [2] voice, [3] effect, [4] video.
		sound.AddComponent<SoundController>().MixerGroup = new List<AudioMixerGroup> {
			new AudioMixerGroup("BGM"), new AudioMixerGroup("SE"), new AudioMixerGroup("Voice"),
			new AudioMixerGroup("Effect"), new AudioMixerGroup("Video"),
		};

		GameObject camera = new GameObject("MainCamera");
		Resources.Add("Prefab/MainCamera", camera);
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		camera.transform.position = new Vector3(0, 0, -10);

		GameObject shot = new GameObject("ScreenShotCamera");
		Resources.Add("Prefab/ScreenShotCamera", shot);
		shot.AddComponent<Camera>();

		Resources.Add("Prefab/ScreenShotTexture", new RenderTexture(160, 90, 24));
	}

	static Type SceneType(string sceneName)
	{
		Type t = typeof(Game).Assembly.GetType(sceneName);
		return t != null && t.IsSubclassOf(typeof(MonoBehaviour)) ? t : null;
	}

	/// <summary>
	/// What a scene asset held: the ViewController object with its View, and the root object
	/// named after the scene carrying the component of that name. The scene is activated once
	/// its Start has run.
	/// </summary>
	static void BuildScene(Scene scene, LoadSceneMode mode)
	{
		Type type = SceneType(scene.name);
		if (type == null)
		{
			Debug.LogError("Scene '" + scene.name + "' is not part of the build.");
			return;
		}
		SceneManager.SetActiveScene(scene);

		GameObject controller = new GameObject("ViewController");
		controller.tag = "ViewController";
		controller.SetActive(false);
		GameObject view = new GameObject("View");
		view.AddComponent<SpriteRenderer>();
		view.transform.parent = controller.transform;
		controller.AddComponent<ViewController>().MainCameraPrefab = Resources.Load<GameObject>("Prefab/MainCamera").GetComponent<Camera>();
		controller.SetActive(true);

		GameObject root = new GameObject(scene.name);
		if (scene.name == "MainScene")
		{
			// The story's texts and the places of its message window, backgrounds and characters.
			Child(root, "Message", 100, 496, 500).AddComponent<Message>();
			Child(root, "Name", 60, 412, 500).AddComponent<Message>();
			Child(root, "MESBOX_WINDOW", 100, 496, 500);
			Child(root, "MESBOX_FULL", 100, 60, 500);
			Child(root, "BG", 0, 0, 0);
			Child(root, "SLOT", 0, 0, 0);
		}
		root.AddComponent(type);
		Mono.StartCoroutine(Activate(scene.name));
	}

	static GameObject Child(GameObject parent, string name, float x, float y, float priority)
	{
		GameObject obj = new GameObject(name);
		obj.transform.parent = parent.transform;
		obj.transform.position = new Vector3(x - 640, 360 - y, -priority);
		return obj;
	}

	static IEnumerator Activate(string sceneName)
	{
		// Start runs before the first Update of the scene, so SceneStart has run by now.
		yield return null;
		GameObject root = FindRootObject(sceneName);
		if (root != null)
		{
			root.SetActive(true);
			SceneManager.SetActiveScene(root.scene);
			List<Behaviour> paused;
			if (pausedInput.Remove(sceneName, out paused))
			{
				paused.ForEach(b => b.enabled = true);
			}
			SceneBase sceneBase = root.GetComponent<SceneBase>();
			if (sceneBase != null)
			{
				sceneBase.SceneActivate();
			}
		}
		SceneChangeLock = false;
	}

	public static void ChangeScene(string sceneName, SceneMode mode = SceneMode.Single)
	{
		if (SceneType(sceneName) == null)
		{
			Debug.LogError("Scene '" + sceneName + "' is not part of the build.");
			return;
		}
		SceneChangeLock = true;
		Scene top = SceneManager.GetActiveScene();
		switch (mode)
		{
			case SceneMode.Single:
				SceneManager.LoadScene(sceneName, LoadSceneMode.Single);
				break;
			case SceneMode.Additive:
				GameObject below = FindRootObject(top);
				if (below != null)
				{
					below.SetActive(false);
				}
				SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
				break;
			case SceneMode.Overlay:
				// The scene below stays in sight, but input goes to the overlay alone.
				pausedInput[top.name] = top.GetRootGameObjects().SelectMany(g => g.GetComponentsInChildren<Behaviour>()).Where(b => (b is KeyInput || b is Collider2D) && b.enabled).ToList();
				pausedInput[top.name].ForEach(b => b.enabled = false);
				SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
				break;
			case SceneMode.Replace:
				SceneManager.UnloadSceneAsync(top.name);
				SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
				break;
		}
	}

	/// <summary>
	/// Closes the top scene, or every scene above the named one, and activates the scene that
	/// comes back. A name that is not loaded starts that scene alone.
	/// </summary>
	public static void ReturnScene(string sceneName = null, bool flag = true)
	{
		int count = SceneManager.sceneCount;
		int target = count - 2;
		if (sceneName != null)
		{
			target = -1;
			for (int i = 0; i < count; i++)
			{
				if (SceneManager.GetSceneAt(i).name == sceneName)
				{
					target = i;
				}
			}
			if (target < 0)
			{
				ChangeScene(sceneName, SceneMode.Single);
				return;
			}
		}
		if (target < 0)
		{
			Debug.Log("No scene to return to.");
			return;
		}
		SceneChangeLock = true;
		for (int i = count - 1; i > target; i--)
		{
			SceneManager.UnloadSceneAsync(SceneManager.GetSceneAt(i).name);
		}
		Mono.StartCoroutine(Activate(SceneManager.GetSceneAt(target).name));
	}

	public static GameObject FindRootObject(Scene scene)
	{
		return scene.GetRootGameObjects().FirstOrDefault(o => o.name == scene.name);
	}

	/// <summary>
	/// Finds the root of a loaded scene even while it is hidden; null when it is not loaded.
	/// </summary>
	public static GameObject FindRootObject(string sceneName)
	{
		Scene scene = SceneManager.GetSceneByName(sceneName);
		return scene.IsValid() ? FindRootObject(scene) : null;
	}

	public static GameObject NewGameObject(string name = "GameObject")
	{
		GameObject obj = new GameObject(name);
		GameObject root = FindRootObject(SceneManager.GetActiveScene());
		if (root != null)
		{
			obj.transform.parent = root.transform;
		}
		return obj;
	}

	/// <summary>
	/// The named image from the streaming assets (a PNG), or a blank 1x1 texture when there is
	/// no such image.
	/// </summary>
	public static Texture2D LoadStreamImage(string name, bool cache)
	{
		Texture2D texture;
		if (imageCache.TryGetValue(name, out texture))
		{
			return texture;
		}
		texture = new Texture2D(1, 1);
		string file = Path.Combine(Application.streamingAssetsPath, name + ".png");
		if (File.Exists(file))
		{
			texture.LoadImage(File.ReadAllBytes(file));
		}
		texture.name = name;
		if (cache)
		{
			imageCache[name] = texture;
		}
		return texture;
	}

	public static void ClearCache()
	{
		imageCache.Clear();
	}

	static Sprite NewImage(string image)
	{
		Texture2D t = LoadStreamImage(image, true);
		return Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f), 100);
	}

	public static Sprite[] NewFrameAnimation(string[] names)
	{
		return names.Select(NewImage).ToArray();
	}

	/// <summary>
	/// One texture pixel is one layout unit (scale 100 at 100 pixels per unit), z is -priority,
	/// and x,y is the top-left corner.
	/// </summary>
	static T NewSpriteObject<T>(float x, float y, string image, float priority, Sprite sprite) where T : SpriteBase
	{
		GameObject obj = NewGameObject(image);
		SpriteRenderer renderer = obj.AddComponent<SpriteRenderer>();
		renderer.sprite = sprite;
		renderer.sortingOrder = Layer;
		T s = obj.AddComponent<T>();
		obj.transform.localScale = new Vector3(100, 100, 1);
		obj.SetZ(-priority);
		s.setPos(x, y);
		s.InitialPos = new Vector2(x, y);
		s.Priority = priority;
		s.Size = new Vector2(s.Width(), s.Height());
		s.ImageName = image;
		s.ParentScene = SceneManager.GetActiveScene().name;
		return s;
	}

	/// <summary>
	/// The three options choose image variants of the original art (story layers and system
	/// images), which is not part of this project; every image loads the same way here.
	/// </summary>
	public static SpriteBase NewSprite(float x, float y, string image, float priority = 0, bool option1 = false, bool option2 = false, bool option3 = false)
	{
		return NewSpriteObject<SpriteBase>(x, y, image, priority, NewImage(image));
	}

	public static SpriteBase NewSprite_ByCenterXY(float x, float y, string image, float priority)
	{
		SpriteBase s = NewSprite(0, 0, image, priority);
		s.setCenterPos(x, y, true);
		return s;
	}

	/// <summary>
	/// Shows cell index of the image cut into cols x rows, counted row by row from the top-left.
	/// </summary>
	public static SpriteBase NewSplitSprite(float x, float y, string image, float priority, int cols, int rows, int index)
	{
		Texture2D t = LoadStreamImage(image, true);
		float w = (float)t.width / cols;
		float h = (float)t.height / rows;
		Rect cell = new Rect(w * (index % cols), h * (rows - 1 - index / cols), w, h);
		return NewSpriteObject<SpriteBase>(x, y, image, priority, Sprite.Create(t, cell, new Vector2(0.5f, 0.5f), 100));
	}

	/// <summary>
	/// A clickable image. keyImage looks for the PC-key variant of a UI image; a picture shown
	/// full (keyImage false) keeps its own image.
	/// </summary>
	public static Button NewButton(float x, float y, string image, float priority = 0, string text = null, bool keyImage = true, int fontSize = 32, Color color = default(Color))
	{
		Sprite sprite = NewImage(image);
		Button b = NewSpriteObject<Button>(x, y, image, priority, sprite);
		if (keyImage)
		{
			b.SetNormalImage(image);
		}
		else
		{
			b.NormalImage_NotKeyAssign = sprite;
			b.NormalImage = sprite;
			b.NormalImageName = image;
		}
		b.gameObject.AddComponent<BoxCollider2D>();
		b.SetText(text, fontSize, color);
		return b;
	}

	public static Button NewButton_ByCenterXY(float x, float y, string image, float priority)
	{
		Button b = NewButton(0, 0, image, priority);
		b.setCenterPos(x, y, true);
		return b;
	}

	/// <summary>
	/// An invisible clickable area w x h with its top-left at x,y.
	/// </summary>
	public static Button NewEmptyButton(float x, float y, float w, float h, float priority)
	{
		Button b = NewSpriteObject<Button>(x, y, "", priority, null);
		b.transform.position = new Vector3(x - 640 + w / 2, 360 - y - h / 2, -priority);
		b.Size = new Vector2(w, h);
		b.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(w / 100, h / 100);
		return b;
	}

	/// <summary>
	/// Breaks text (with "@n" as a line break) into lines no wider than width; a width that can't
	/// hold a character keeps the lines.
	/// </summary>
	static string Wrap(string text, float fontSize, float width)
	{
		string[] lines = text.Replace("@n", "\n").Split('\n');
		if (width < fontSize)
		{
			return string.Join("\n", lines);
		}
		List<string> result = new List<string>();
		foreach (string line in lines)
		{
			string current = "";
			float w = 0;
			foreach (char c in line)
			{
				float cw = (c < 0x2E80 ? 0.5f : 1f) * fontSize;
				if (w + cw > width && current.Length > 0)
				{
					result.Add(current);
					current = "";
					w = 0;
				}
				current += c;
				w += cw;
			}
			result.Add(current);
		}
		return string.Join("\n", result);
	}

	static GameObject NewTextObject(float x, float y, int priority, string text, float fontSize, Color color, TextAnchor anchor, TextAlignment alignment)
	{
		GameObject obj = NewGameObject("Text");
		TextMesh mesh = obj.AddComponent<TextMesh>();
		obj.AddComponent<MeshRenderer>().sortingOrder = Layer;
		mesh.text = text;
		mesh.fontSize = Mathf.RoundToInt(fontSize);
		// A line is fontSize units high: fontSize * characterSize / 10.
		mesh.characterSize = 10 * fontSize / mesh.fontSize;
		mesh.color = color == default(Color) ? Color.white : color;
		mesh.anchor = anchor;
		mesh.alignment = alignment;
		obj.transform.position = new Vector3(x - 640, 360 - y, -priority);
		return obj;
	}

	/// <summary>
	/// A text in the box of rect's size with its top-left at x,y: wrapped to the box's width,
	/// aligned in it (Center also centres it in the box's height). The default rect gives no
	/// box: the text starts at x,y.
	/// </summary>
	public static GameObject NewText(float x, float y, int priority, string text, int fontSize, Rect rect = default(Rect), Color color = default(Color), TextAlign align = TextAlign.None)
	{
		text = Wrap(text, fontSize, rect.width);
		switch (align)
		{
			case TextAlign.Center:
				return NewTextObject(x + rect.width / 2, y + rect.height / 2, priority, text, fontSize, color, TextAnchor.MiddleCenter, TextAlignment.Center);
			case TextAlign.Right:
				return NewTextObject(x + rect.width, y, priority, text, fontSize, color, TextAnchor.UpperRight, TextAlignment.Right);
			default:
				return NewTextObject(x, y, priority, text, fontSize, color, TextAnchor.UpperLeft, TextAlignment.Left);
		}
	}

	/// <summary>
	/// A text centred on x,y, wrapped at maxWidth when that is positive.
	/// </summary>
	public static GameObject NewText_Center(float x, float y, int priority, string text, float fontSize, Color color, int maxWidth)
	{
		return NewTextObject(x, y, priority, Wrap(text, fontSize, maxWidth), fontSize, color, TextAnchor.MiddleCenter, TextAlignment.Center);
	}

	public static IEnumerator Delay(float seconds, Action action)
	{
		yield return new WaitForSeconds(seconds);
		action();
	}

	public static IEnumerator EndFrame(Action action)
	{
		yield return new WaitForEndOfFrame();
		action();
	}

	public static IEnumerator NextFrame(Action action)
	{
		yield return null;
		action();
	}

	public static void ShowLoading(bool isShow)
	{
		StaticViewController.Loading.gameObject.SetActive(isShow);
	}

	/// <summary>
	/// A short notice at the bottom of the screen that outlives scene changes and goes away by
	/// itself.
	/// </summary>
	public static void ShowToast(string message)
	{
		GameObject toast = NewTextObject(640, 660, 1100, message, 28, Color.white, TextAnchor.MiddleCenter, TextAlignment.Center);
		toast.name = "Toast";
		toast.GetComponent<Renderer>().sortingOrder = 200;
		toast.transform.parent = null;
		UnityEngine.Object.DontDestroyOnLoad(toast);
		iTween.FadeTo(toast, iTween.Hash("alpha", 0f, "time", 0.3f, "delay", 1.5f));
		UnityEngine.Object.Destroy(toast, 2f);
	}

	/// <summary>
	/// Shows the "please wait" dialog (named CustomDialog, which keeps the story's input off),
	/// then calls onShown once it is on screen.
	/// </summary>
	public static IEnumerator ShowWaitDialog(Action onShown)
	{
		GameObject dialog = NewTextObject(640, 360, 1100, "请稍候……", 36, Color.white, TextAnchor.MiddleCenter, TextAlignment.Center);
		dialog.name = "CustomDialog";
		dialog.GetComponent<Renderer>().sortingOrder = 200;
		dialog.transform.parent = null;
		UnityEngine.Object.DontDestroyOnLoad(dialog);
		yield return null;
		onShown();
	}

	public static IEnumerator CloseWaitDialog(Action onClosed)
	{
		GameObject dialog = GameObject.Find("CustomDialog");
		if (dialog != null)
		{
			UnityEngine.Object.Destroy(dialog);
		}
		yield return null;
		onClosed();
	}

	/// <summary>
	/// Takes the target's picture at the screenshot texture's size and hands it on as a Base64
	/// PNG. Nothing is drawn here, so the picture is blank.
	/// </summary>
	public static IEnumerator TakeScreenshot(GameObject target, Camera camera, Action<string> onDone)
	{
		yield return new WaitForEndOfFrame();
		RenderTexture size = Resources.Load("Prefab/ScreenShotTexture") as RenderTexture;
		Texture2D picture = new Texture2D(size.width, size.height);
		picture.Apply();
		onDone(Convert.ToBase64String(picture.EncodeToPNG()));
	}

	public static void PlayVideo(string name, Action onEnd)
	{
		VideoPlayer2.PlayVideo(name, onEnd);
	}

	public static void UnlockTrophy(int id)
	{
		(Mono as StaticViewController).UnlockTrophy(id);
	}

	public static void Vibrate()
	{
		Handheld.Vibrate();
	}

	public static void ReviewDialog()
	{
		UnityEngine.iOS.Device.RequestStoreReview();
	}

	/// <summary>
	/// The copy check: a copy not started through Steam is not genuine, and the game quits.
	/// </summary>
	public static void CheckCrack()
	{
		if (!SteamManager.Initialized)
		{
			Debug.Log("Steam is not running: not a genuine copy.");
			Application.Quit();
		}
	}
}
