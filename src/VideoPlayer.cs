/*
 * PlayVideo builds a 1280×720 object carrying this component plus a full-screen click catcher. A
 * static playLock allows only one such player at a time. End stops any Unity VideoPlayer on the
 * object, destroys it, runs onEnd once and releases the lock. The cancel key handler is attached
 * after a delay started in Start.
 */
using UnityEngine;
using System;

public class VideoPlayer : MonoBehaviour {
    public GameObject target;
    public string movieName;
    private Action onEnd;
    private MovieTexture movie;

    private bool WaitForEnd;

    /// <summary>
    /// Because the lock is static, a second PlayVideo before End returns null; End is the only
    /// place that clears it.
    /// </summary>
    static bool playLock;

    public static GameObject PlayVideo(string movieName, Action onEnd = null)
    {
        if (playLock)
            return null;
        playLock = true;
        GameObject target = null;
        Debug.Log("PlayVideo" + movieName);
        target = new GameObject();
        if (target != null)
        {
            target.transform.localScale = new Vector3(1280, 720, 1);
            target.AddComponent<VideoPlayer>();
            target.GetComponent<VideoPlayer>().target = target;
            target.transform.position = new Vector3(0, 0, -900);
            target.name = "VideoPlayer";
            target.GetComponent<VideoPlayer>().movieName = movieName;
            target.GetComponent<VideoPlayer>().onEnd = onEnd;
        }
        // Parented to target below, so Destroy(target) removes the button as well.
        Button videoEnd = Game.NewEmptyButton(0,0,1280,720,0);
		videoEnd.name = "Next";
		videoEnd.GetComponent<Renderer>().sortingOrder = 100;
		videoEnd.OnClicked = () =>
		{
			target.GetComponent<VideoPlayer>().End();
		};
		videoEnd.transform.parent = target.transform;
		return target;
	}

    private KeyInput key;
    void Start()
    {
        StartCoroutine(Game.Delay(1, () =>
        {
            key = gameObject.AddComponent<KeyInput>();
            key.OnCancelKey = ()=> {
                End();
            };
        }));
        Debug.Log("Start Mivie");
    }
    private static void V_loopPointReached(UnityEngine.Video.VideoPlayer source)
    {
        Debug.Log("VideoloopPpoint");
        VideoPlayer vp;
        if ((vp = source.gameObject.GetComponent<VideoPlayer>()) != null)
        {
            vp.End();
        }
    }

    void End()
    {
        // Once the lock is released, later End calls from a click or the cancel key do nothing.
        if (!playLock)
            return;
        Debug.Log("End Mivie");
        Debug.Log("Target" + target);
        if (target != null)
        {
            Debug.Log("MovieDestroy");
            UnityEngine.Video.VideoPlayer player = target.GetComponent<UnityEngine.Video.VideoPlayer>();
            if (player != null)
                player.Stop();
            Destroy(target);
        }
        if(onEnd != null)
        {
            onEnd();
            // Clearing the callback means it runs at most once per player.
            onEnd = null;
        }
        playLock = false;
        Resources.UnloadUnusedAssets();
    }

    void OnPreRender()
    {
    }

    void OnPostRender()
    {
    }
    void Update()
    {
    }

}
