// Replacement of the three SpriteStudio members the game calls: a prefab made a child of an object,
// and the root component that links back to the object controlling it.
using UnityEngine;

public class Script_SpriteStudio_ManagerDraw : MonoBehaviour { }

public class Script_SpriteStudio_Root : MonoBehaviour
{
    public GameObject InstanceGameObjectControl;
    public Script_SpriteStudio_ManagerDraw InstanceManagerDraw;
}

public static class Library_SpriteStudio
{
    public static class Miscellaneousness
    {
        public static class Asset
        {
            /// <summary>
            /// Makes a copy of the prefab as a child of the parent, keeping the prefab's local
            /// placement; an old instance given is destroyed first.
            /// </summary>
            public static GameObject PrefabInstantiateChild(GameObject parent, GameObject prefab, GameObject instanceOld)
            {
                if (instanceOld != null)
                    Object.Destroy(instanceOld);
                if (prefab == null)
                    return null;
                return (GameObject)Runtime.Instantiate(prefab, parent.transform);
            }
        }
    }
}
