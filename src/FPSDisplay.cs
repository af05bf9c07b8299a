/*
 * Shows a smoothed frame time and frame rate in the top-left corner.
 */
using UnityEngine;

public class FPSDisplay : MonoBehaviour
{
	float deltaTime = 0.0f;

	void Update()
	{
		// Exponential moving average with weight 0.1, e.g. an average of 20 ms and a 30 ms frame
		// give 21 ms.
		deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
	}

	void OnGUI()
	{
		int w = Screen.width, h = Screen.height;

		GUIStyle style = new GUIStyle();

		Rect rect = new Rect(0, 0, w, h * 2 / 100);
		style.alignment = TextAnchor.UpperLeft;
		// Integer math: at 1080 pixels high, 2160 / 100 gives a 21-pixel font and label height.
		style.fontSize = h * 2 / 100;
		style.normal.textColor = new Color (1.0f, 1f, 1f, 1.0f);
		float msec = deltaTime * 1000.0f;
		float fps = 1.0f / deltaTime;
		string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
		GUI.Label(rect, text, style);
	}
}
