/*
 * Requests a change to the splash scene as soon as this component starts.
 */
using UnityEngine;

public class DownloadScene : MonoBehaviour
{
    void Start()
    {
        Game.ChangeScene("SplashScene", Game.SceneMode.Single);
    }
}
