/*
 * Plays StreamingAssets/Movies/<name>.mp4 on the main camera's near plane, with its audio sent to
 * SoundController's video source. PlayVideo builds a persistent full-screen button carrying this
 * component and a Unity VideoPlayer. A click, the cancel key added after a delay, or the clip
 * reaching its end all call End. End runs onEnd, pauses BGM and destroys the object.
 */
using UnityEngine;
using UnityEngine.Video;
using System;

public class VideoPlayer2 : MonoBehaviour {

    void Start()
    {
        StartCoroutine(Game.Delay(1, () =>
        {
            KeyInput key = gameObject.AddComponent<KeyInput>();
            key.OnCancelKey = () => {
                End();
            };
        }));
    }
    Action onEnd;

    void Update()
    {
    }

    public static GameObject PlayVideo(string movieName, Action onEnd = null)
    {
        Button target = Game.NewEmptyButton(0, 0, 1280, 720, 0);
        target.name = "VideoPlayer";
        target.transform.parent = null;
        // Keeps the movie running across scene loads until End destroys it.
        DontDestroyOnLoad(target);

        VideoPlayer2 player = target.gameObject.AddComponent<VideoPlayer2>();
        player.onEnd = onEnd;

        target.OnClicked = () =>
        {
            player.End();
        };
        
        UnityEngine.Video.VideoPlayer sb = target.gameObject.AddComponent<UnityEngine.Video.VideoPlayer>();
        sb.renderMode = VideoRenderMode.CameraNearPlane;
        sb.audioOutputMode=VideoAudioOutputMode.AudioSource;
        // GetVideoSource returns null when no SoundController is found.
        sb.SetTargetAudioSource (0, SoundController.GetVideoSource ());
        sb.url = Application.streamingAssetsPath + "/Movies/" + movieName + ".mp4";
        Debug.Log("VideoPath = " + sb.url);
        sb.targetCamera =Camera.main;
        sb.Play();
        // The handler finds this component on the same object, so only players built here end
        // themselves.
        sb.loopPointReached += V_loopPointReached;
        return target.gameObject;
    }


    private static void V_loopPointReached(UnityEngine.Video.VideoPlayer source)
    {
        VideoPlayer2 vp;
        if ((vp = source.gameObject.GetComponent<VideoPlayer2>()) != null)
        {
            vp.End();
        }
    }

    void End()
    {
        if (onEnd != null)
        {
            onEnd();
        }
        // StopBGM pauses rather than stops, so music paused here can resume later.
        SoundController.StopBGM();
        Destroy(gameObject);
    }
}
