/*
 * Each frame after other updates, places four sprites as bars framing a 1280x720 area with a 180
 * margin, and widens the side bars or the top and bottom bars by the surplus when the screen is
 * not 16:9.
 */
using UnityEngine;

public class AutoHideBox : MonoBehaviour {
	private float yobun = 180;
	public SpriteBase sb_top;
	public SpriteBase sb_bottom;
	public SpriteBase sb_right;
	public SpriteBase sb_left;
	private void LateUpdate()
	{
		float xobun = yobun;
		float yobun2 = yobun;
		// Example: a 2560x1080 screen spans 720*2560/1080 = 1706.67 units wide, so each side gets
		// (1706.67-1280)/2 = 213.33 plus 180, giving 393.33.
		if (Screen.width*9>Screen.height*16)
		{
			xobun = ((720f * (float)Screen.width / (float)Screen.height) - 1280f)/2;
			xobun += yobun;
		}
		else if (Screen.width*9<Screen.height*16)
		{
			yobun2 = ((1280f * (float)Screen.height / (float)Screen.width) - 720f)/2;
			yobun2 += yobun;
		}
		sb_left.setPos(-xobun, -yobun);
		sb_left.Scale(new Vector3(xobun / 16f, (720 + yobun * 2) / 16));
		sb_right.setPos(1280, -yobun);
		sb_right.Scale(new Vector3(xobun / 16f, (720 + yobun * 2) / 16));
		sb_top.setPos(-yobun, -yobun2);
		sb_top.Scale(new Vector3((1280 + yobun * 2) / 16, yobun2 / 16));
		sb_bottom.setPos(-yobun, 720);
		sb_bottom.Scale(new Vector3((1280 + yobun * 2) / 16, yobun2 / 16));
	}
}
