/*
 * Instantiates the assigned prefab as a child of this object on Start. If the new object carries a
 * Script_SpriteStudio_Root, that root is linked back to this object and takes this object's draw
 * manager when it has none of its own.
 */
using UnityEngine;

[System.Serializable]

/* パーツ情報管理クラス */
[ExecuteInEditMode]
public class Script_SpriteStudio_ControlPrefab : MonoBehaviour
{
	public Script_SpriteStudio_ManagerDraw	InstanceManagerDraw;

	/* Prefabからのインスタンス化(制御対象/Prefabを指定(SSAEのファイル名に"_Prefab"を加えた物)) */
	public Object	PrefabUnderControl;

	/* ゲーム開始時処理 */
	void Start()
	{
		if(null == PrefabUnderControl)
		{	/* Do Nothing */
			return;
		}

		/* 子キャラとしてのPrefabインスタンス化処理 */
		GameObject	Object = Library_SpriteStudio.Miscellaneousness.Asset.PrefabInstantiateChild(gameObject, (GameObject)PrefabUnderControl, null);
		if(null != Object)
		{	/* Prefab化成功 */
			Script_SpriteStudio_Root	ScriptRoot = Object.GetComponent<Script_SpriteStudio_Root>();
			if(null != ScriptRoot)
			{	/* ルートパーツへの情報セットアップ */
				ScriptRoot.InstanceGameObjectControl = gameObject;
				// A draw manager already set on the root is kept; only an empty one is filled from
				// this object.
				if(null == ScriptRoot.InstanceManagerDraw)
				{	/* 描画制御スクリプトの継承 */
					ScriptRoot.InstanceManagerDraw = InstanceManagerDraw;
				}
			}
		}

		return;
	}
}
