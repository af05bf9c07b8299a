/*
 * Options overlay for the word list: sort order, ascending or descending, and up to six filter
 * slots. It copies WordScene's settings into its own fields, its buttons edit only those copies,
 * and Refresh redraws every button from them. OK writes the copies back, stores order and
 * direction in SaveData.Common and chooses the filter mode; the back button returns without
 * writing anything. Each filter slot opens WordFilterScene, which writes into CurrentFilter, and
 * SceneActivate redraws when this scene becomes active again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public sealed class WordOptionScene : SceneBase
{
	private Button up, down;
	private Button button1, button2;
    /// <summary>
    /// Per slot: null means no button is made, "" means shown with no filter, and any other string
    /// is the active filter value.
    /// </summary>
    public string[] CurrentFilter = new string[6];
    private Button[] filterButton;
    private GameObject[] filterText;
    private WordScene wordScene;
	private WordScene.SortOrder order;
	private bool IsAscent;


    public void SetWordScene(WordScene s)
    {
        this.wordScene = s;
    }

    public override void SceneStart()
    {
        StartCoroutine(WordOptionStart());
    }

    IEnumerator WordOptionStart()
    {
        yield return new WaitWhile(() => wordScene == null);

        order = wordScene.Order;
        IsAscent = wordScene.IsAscent;
        // Copied element by element into this scene's own array, so edits stay local until OK.
        for (int i = 0; i < CurrentFilter.Length; i++)
        {
            if (wordScene.CurrentFilter[i] != null)
                CurrentFilter[i] = wordScene.CurrentFilter[i];
            else
                CurrentFilter[i] = null;
        }

        var list = new List<Button>() { };

        filterButton = new Button[6];
        filterText = new GameObject[6];

        var b = Game.NewButton(20f, 10f, GameInitialize.PS4BackKeyImageOff, 30f, null, true);
        b.SetPressedImage(GameInitialize.PS4BackKeyImageOn);
        b.OnClicked = () =>
        {
            Game.ReturnScene();
        };

        var ok = Game.NewButton(260f, 10f, "b33_off", 30f, null, true);
        ok.SetPressedImage("b33_on");
        ok.OnClicked = () =>
        {
            wordScene.Order = order;
            wordScene.IsAscent = IsAscent;
            // Hands over this scene's array itself, so from here on WordScene holds the same
            // instance.
            wordScene.CurrentFilter = CurrentFilter;

            // Orders are saved as the integers 0 to 2; any other order leaves the saved value
            // unchanged.
            if (order == WordScene.SortOrder.S0) SaveData.Common.order = 0;
            else if (order == WordScene.SortOrder.S1) SaveData.Common.order = 1;
            else if (order == WordScene.SortOrder.S2) SaveData.Common.order = 2;
            SaveData.Common.IsAscent = IsAscent;
            SaveData.SaveCommon();

            // The filter mode is Filter as soon as one slot is non-empty; null and "" slots both
            // count as no filter.
            var f = false;
            foreach (var cf in wordScene.CurrentFilter)
            {
                if (!string.IsNullOrEmpty(cf)) f = true;
            }

            if (f) wordScene.SetFilterMode(WordScene.FilterMode.Filter);
            else wordScene.SetFilterMode(WordScene.FilterMode.None);

            Game.ReturnScene();
        };

        var bg = Game.NewSprite(0f, 0f, "black", 0f);
		bg.Scale (new Vector2(80, 45));
		GameExtention.SetAlpha (bg.gameObject, 0.5f);

		var backBanner01 = Game.NewSprite(40f, 130f, "as_back_01");

        var tx1 = Game.NewSprite(303f, 160f, "as_l00", 2f);
        button1 = Game.NewButton(90f, 200f, "as_b00_off", 2f);
        button1.OnClicked = () =>
        {
            order = WordScene.SortOrder.S0;
            Refresh();
        };
        list.Add(button1);

        button2 = Game.NewButton(390f, 200f, "as_b02_off", 2f);
        button2.OnClicked = () =>
        {
            order = WordScene.SortOrder.S1;
            Refresh();
        };
        list.Add(button2);

        var tx2 = Game.NewSprite(990f, 160f, "as_l01", 2f);

        up = Game.NewButton(1010, 200, "as_ar_u_off", 2f);
        up.OnClicked = () =>
        {
            IsAscent = true;
            Refresh();
        };
        list.Add(up);

        down = Game.NewButton(1100, 200, "as_ar_d_off", 2f);
        down.OnClicked = () =>
        {
            IsAscent = false;
            Refresh();
        };
        list.Add(down);

        var tx3 = Game.NewSprite(540f, 300f, "as_l02", 3f);

        for (int i = 0; i < 6; i++)
        {
            // The loop variable i is shared by all iterations, so this copy gives each click
            // handler its own slot number.
            int index = i;

            if (CurrentFilter[i] == null) continue;

            // A grid of three columns; for example slot 4 lands at px 100+360 = 460 and py 340+120
            // = 460.
            var px = 100 + (360 * (i % 3));
            var py = 340 + (120 * (i / 3));

            if (CurrentFilter[i].Length > 0)
            {
                filterButton[i] = Game.NewButton(px, py, "as_b04_on", 3f);
            }
            else
            {
                filterButton[i] = Game.NewButton(px, py, "as_b04_off", 3f);
            }

            Game.NewText(px, py, 4, wordScene.FilterList[i].name, 10, new Rect(px + 30, py + 30, 150, 10), Color.black, Game.TextAlign.Left);

            filterButton[i].OnClicked = () =>
            {
                // The reference to this scene goes to the filter scene through a scene-change
                // task, after that scene exists; WordFilterScene waits for it before building.
                Game.ChangeScene("WordFilterScene", Game.SceneMode.Overlay);
                SceneBase.AddSceneChangeTask(() =>
                {
                    GameObject.Find("WordFilterScene").GetComponent<WordFilterScene>()
                    .SetWordScene(wordScene, this, index);
                });
            };
            list.Add(filterButton[i]);
        }

        var clearButton = Game.NewButton(525, 590, "as_b03_off", 3f);
        clearButton.SetPressedImage("as_b03_on");
        clearButton.OnClicked = () =>
        {
            // Only non-null slots become "", so a slot without a button stays null and Refresh
            // never reads Length on null.
            for (int i = 0; i < 6; i++)
            {
                if (CurrentFilter[i] == null) continue;
                CurrentFilter[i] = "";
            }
            Refresh();
        };

        Refresh();


        list.Add(clearButton);
        KeyInput.SetAutoOrder(list.ToArray(), 1f, 2f);
        key.FirstTarget = list[0].gameObject;
        key.ShortcutCancel = b;
        key.ShortcutOption = ok;
	}

	/// <summary>
	/// Redraws all buttons from the local state: the chosen direction and order are lit and the
	/// others grayed, with S2 graying both order buttons. Each filter button shows its value in
	/// white, or the no-filter text in black when the slot is "".
	/// </summary>
	private void Refresh()
	{
		if (IsAscent) {
			up.SetImage ("as_ar_u_on", "as_ar_u_on");
			down.SetImage ("as_ar_d_gray", "as_ar_d_gray");
		} else {
			up.SetImage ("as_ar_u_gray", "as_ar_u_gray");
			down.SetImage ("as_ar_d_on", "as_ar_d_on");
		}

		if (order == WordScene.SortOrder.S0) {
			button1.SetImage ("as_b00_on", "as_b00_on");
			button2.SetImage ("as_b02_gray", "as_b02_gray");
		} else if (order == WordScene.SortOrder.S1) {
			button1.SetImage ("as_b00_gray", "as_b00_gray");
			button2.SetImage ("as_b02_on", "as_b02_on");
		} else if (order == WordScene.SortOrder.S2) {
			button1.SetImage ("as_b00_gray", "as_b00_gray");
			button2.SetImage ("as_b02_gray", "as_b02_gray");
		}

		for (var j = 0; j < 6; j++)
		{
		    // A button exists only where CurrentFilter was non-null at creation, and later writes
		    // store only strings, so the Length check below is safe.
		    if (filterButton[j]  == null)
		        continue;

		    var text = "无筛选";
		    // ReSharper disable once TooWideLocalVariableScope
		    Color color;
		    if (CurrentFilter[j].Length > 0)
		    {
		        text = CurrentFilter[j];
		        filterButton[j].SetImage("as_b04_on", "as_b04_on");
		        color = Color.white;
		    }
		    else
		    {
		        filterButton[j].SetImage("as_b04_off", "as_b04_off");
                color = Color.black;
		    }
            filterButton[j].SetText(text, 24, color);
        }
        
        
	}

    public override void SceneActivate()
	{
		base.SceneActivate();
		// up is assigned only inside the setup coroutine, so this skips Refresh until the buttons
		// exist.
		if (up != null) {
			Refresh ();
		}
	}


}
