/*
 * Base for the scenes: Start makes the last loaded scene active, finds its root object,
 * ViewController and view, adds a KeyInput, and then calls the subclass's SceneStart. After that
 * it places an almost transparent black button at layer -1 to catch clicks behind the scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// シーンクラスの基底クラス、ViewControllerとKeyInput、GameのFindRootObjectを取得可能
/// </summary>
public class SceneBase : MonoBehaviour
{
	public ViewController controller;
	public GameObject SSView;

	public KeyInput key;

	public GameObject sceneObject;
	public SaveData.CommonData save;

	/// <summary>
	/// Actions queued here run in order on the next SceneActivate, letting a caller pass settings
	/// to a scene that does not exist yet.
	/// </summary>
	public static Queue<System.Action> SceneChangeTask = new Queue<System.Action>();
	public static void AddSceneChangeTask(System.Action t)
	{
		SceneChangeTask.Enqueue(t);
	}

	public const float SCROLL_FACTOR = 3;

	public void Start()
	{
		SceneManager.SetActiveScene(SceneManager.GetSceneAt(SceneManager.sceneCount - 1));
		sceneObject = Game.FindRootObject(SceneManager.GetActiveScene());

		//コントローラーを探す
		GameObject[] controllers = GameObject.FindGameObjectsWithTag("ViewController");
		foreach (GameObject c in controllers)
		{
			if (c.scene == SceneManager.GetActiveScene())
			{
				controller = c.GetComponent<ViewController>();
			}
		}

		//SSViewを探す
		SSView = GameObject.Find("ViewController/View");
		SSView.transform.parent = sceneObject.transform;

		key = gameObject.AddComponent<KeyInput>();

		save = SaveData.Common;

		//ビューレイヤーに応じて描画順序を調整
		SSView.GetComponent<Renderer>().sortingOrder = Game.Layer;

		SceneStart();

		//背景に黒で描いてマウスが返事しないようにする
		Button button = Game.NewButton(0, 0, "black", -1);
		button.Scale(new Vector3(80, 45, 1));
		button.gameObject.SetAlpha(0.01f);
		button.name = "BackgroundButton";

	}

	public void UnloadScene()
	{
	}

	public void PauseScene()
	{

	}

	public void ResumeScene()
	{

	}

	public virtual void SceneStart()
	{
	}

	public virtual void SceneActivate()
	{
		while (SceneChangeTask.Count > 0)
		{
			SceneChangeTask.Dequeue()();
			Debug.Log("SceneChangeTask");
		}
	}

	public virtual void SceneUpdate()
	{
	}

	double delta = 0;
	void Update()
	{
		delta += Time.deltaTime;

		// SceneUpdate runs about 30 times a second; leftover time is dropped, so at 60 fps it runs
		// roughly every other frame.
		if (delta < 1d / 30)
		{
			return;
		}
		delta = 0;

		SceneUpdate();
	}
}
