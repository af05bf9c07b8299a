using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Page marks at the bottom of the screen with arrow buttons on each side. The arrows, or the
/// L1/R1 keys of the KeyInput it is bound to, turn the page; OnChangePage gets the new page.
/// </summary>
public class PageIndicator : MonoBehaviour
{
	public Action<int> OnChangePage;
	/// <summary>
	/// While false the page can't be turned.
	/// </summary>
	public bool active = true;

	int page = 0;
	int pageMax = 1;
	float priority;
	Button left, right;
	List<SpriteBase> marks = new List<SpriteBase>();

	public int Page
	{
		get { return page; }
	}

	public static PageIndicator NewPageIndicator(KeyInput key, int pages, float priority)
	{
		PageIndicator p = Game.NewGameObject("PageIndicator").AddComponent<PageIndicator>();
		p.pageMax = Math.Max(pages, 1);
		p.priority = priority;

		// The marks are centred at the bottom, 40 apart, with the arrows just outside them.
		float x = 640 - p.pageMax * 20;
		p.left = Game.NewButton(x - 60, 660, "bs01_l_off", priority);
		p.left.SetPressedImage("bs01_l_on");
		p.left.transform.parent = p.transform;
		p.left.OnClicked = () => p.Turn(-1);
		p.right = Game.NewButton(x + p.pageMax * 40 + 20, 660, "bs01_r_off", priority);
		p.right.SetPressedImage("bs01_r_on");
		p.right.transform.parent = p.transform;
		p.right.OnClicked = () => p.Turn(1);

		p.ShowMarks();
		p.SetKey(key);
		return p;
	}

	/// <summary>
	/// Binds L1 and R1 of the key to the arrows.
	/// </summary>
	public void SetKey(KeyInput key)
	{
		key.ShortcutL1 = left;
		key.ShortcutR1 = right;
	}

	void Turn(int step)
	{
		if (!active)
		{
			return;
		}
		int next = Mathf.Clamp(page + step, 0, pageMax - 1);
		if (next != page)
		{
			SetPage(next);
		}
	}

	public void SetPage(int p)
	{
		page = Mathf.Clamp(p, 0, pageMax - 1);
		ShowMarks();
		if (OnChangePage != null)
		{
			OnChangePage(page);
		}
	}

	void ShowMarks()
	{
		foreach (SpriteBase s in marks)
		{
			Destroy(s.gameObject);
		}
		marks.Clear();
		for (int i = 0; i < pageMax; i++)
		{
			SpriteBase mark = Game.NewSprite(640 - pageMax * 20 + i * 40 + 10, 670, i == page ? "page_on" : "page_off", priority);
			mark.transform.parent = transform;
			marks.Add(mark);
		}
	}
}
