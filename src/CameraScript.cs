using UnityEngine;

/// <summary>
/// Forwards this camera's render callbacks to the object named "ViewController", which must exist
/// at Start.
/// </summary>
public class CameraScript : MonoBehaviour
{
    ViewController controller;

    // Use this for initialization
    void Start()
    {
        controller = GameObject.Find("ViewController").GetComponent<ViewController>();
    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnPostRender()
    {
        controller.OnPostRender();
    }

    void OnPreRender()
    {
        controller.OnPreRender();
    }
}
