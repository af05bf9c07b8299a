/*
 * Lists note or dictionary words that the saved flags have unlocked, shows one word's details on
 * the right, and marks it read. OpenWordScene sets Data and InitialId on the loaded scene, and
 * WordStart waits for that before building the UI. Load parses the definition file into list and
 * one button per word in buttonList. Sort then orders list and computes each word's show field,
 * and Page lays out the shown buttons, the scrollbar and key navigation. The filter, order and
 * all-read buttons, and SceneActivate after the option overlay, re-run Sort and Page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class WordScene : SceneBase
{
	/// <summary>
	/// Fields up to t5 come from one comma-separated DATA line; show and isNew are computed at
	/// runtime and must be written back into list because this is a struct.
	/// </summary>
	public struct Word{
		public int flag;
		public int kidokuFlag;
		public int s0;
		public int s1;
		public int s2;
		public string image;
		public string name;
		public string body;
		public string t0;
		public string t1;
		public string t2;
		public string t3;
		public string t4;
		public string t5;
		internal bool show;
		internal bool isNew;
	}
	/// <summary>
	/// w is the slot in FilterList and CurrentFilter; t picks which of t0..t5 the selected value is
	/// compared against.
	/// </summary>
	public struct Filter{
		public int w;
		public int t;
		public string name;
		public List<string> condition;
	}

	internal class WordButton{
		internal int id;
		internal SpriteBase newSprite;
		internal Button button;
	}

	Scroll scroll;

	/// <summary>
	/// scrollber_posY is recomputed by setScrollBar so that shorter scrollbars sit lower.
	/// </summary>
	float scrollber_posX = 475;
	float scrollber_posY = 250;

	GameObject rightText;
	GameObject scrollber;
	SpriteBase scrollPosObj;

	Button[] scrollButtons;
	Button filterButton;

	public Filter[] FilterList = new Filter[6];
	/// <summary>
	/// null marks an unused slot and "" a defined but unselected filter; any other value restricts
	/// the list in Filter mode.
	/// </summary>
	public string[] CurrentFilter = new string[6];
	List<Word> list = new List<Word>();
	/// <summary>
	/// Keyed by s0, so each word's s0 must be unique or Load's Add throws.
	/// </summary>
	Dictionary<int, WordButton> buttonList = new Dictionary<int, WordButton> ();
	/// <summary>
	/// Keyed by index into list and refilled in display order by Page; Page and scrollTo read its
	/// Values as that order.
	/// </summary>
	Dictionary<int, Button> activeList = new Dictionary<int, Button>();
	SpriteBase noData;

	public bool IsAscent;
	bool filterActivated = false;

	public enum SortOrder
	{
		S0,S1,S2
	}
	public SortOrder Order = SortOrder.S0;

	public enum WordData
	{
		None,
		Note,
		Dictionary
	}
	public WordData Data = WordData.None;

	public enum FilterMode
	{
		None,
		Read,
		Filter
	}

	/// <summary>
	/// The task is queued before the scene change so it can find the new WordScene object and set
	/// Data, which releases the wait in WordStart.
	/// </summary>
	public static void OpenWordScene(WordData d, int id = -1){
		SceneBase.AddSceneChangeTask (() => {
			GameObject go = GameObject.Find("WordScene");
			if (go!=null){
				WordScene ws = go.GetComponent<WordScene>();
				ws.InitialId = id;
				ws.Data = d;
			}
		});
		Game.ChangeScene ("WordScene", Game.SceneMode.Additive);
	}

	IEnumerator WordStart(){
		// Nothing can be built until Data is known, because Load and the title sprite depend on
		// it.
		yield return new WaitWhile (() => {
			return Data==WordData.None;
		});

		for (int i=0;i<6;++i){
			CurrentFilter[i] = null;
		}

		scroll = gameObject.AddComponent<Scroll> ();

		Button b = Game.NewButton(20, 10, GameInitialize.PS4BackKeyImageOff, 30, null, true);
		b.SetPressedImage(GameInitialize.PS4BackKeyImageOn,"");

		b.OnClicked = () => {
			// Common save data is written before leaving so sort and filter choices persist.
			SaveData.SaveCommon(()=>{
				Game.ReturnScene();
			}); 
		};
		Game.NewSprite (440, 10, Data == WordData.Note ? "sh_l03b" : "sh_l03c", 30);
		Game.NewSprite (0, 0, "bg01", 0);
		Game.NewSprite (90, 190, "ch_back", 1);
		Game.NewSprite (0, 0, "opt_back_shade03", 20);
		Game.NewSprite (0, 690, "opt_back_shade02",20,false,false,true);

		filterButton = Game.NewButton(70, 110, "b30a_off", 30, null, true);
		filterButton.SetPressedImage("b30a_on","");

		// Cycles None to Filter if any filter value is selected, otherwise to Read; Filter goes to
		// Read and Read back to None. The list is then re-filtered and re-laid out.
		filterButton.OnClicked = () => {
			if (Mode == FilterMode.None){
				if (filterActivated){
					SetFilterMode(FilterMode.Filter);
				}
				else{
					Mode = FilterMode.Read;
					SetFilterMode(FilterMode.Read);
				}
			}
			else if (Mode == FilterMode.Filter){
				SetFilterMode(FilterMode.Read);
			}
			else if (Mode == FilterMode.Read){
				SetFilterMode(FilterMode.None);
			}
			Sort();
			Page();
		};
		Button orderButton = Game.NewButton (750, 110 , "b31_off", 30, null, true);
		orderButton.SetPressedImage("b31_on","");
		orderButton.OnClicked = () => {
			// Scrolling is off while the option overlay is open; SceneActivate turns it back on
			// and re-sorts with whatever the overlay changed.
			scroll.Enabled = false;
			Game.ChangeScene("WordOptionScene", Game.SceneMode.Overlay);
			SceneBase.AddSceneChangeTask(()=>{
				GameObject.Find("WordOptionScene").GetComponent<WordOptionScene>().SetWordScene(this);
			});
		};
		Button allReadButton = Game.NewButton (980, 110, "b32_off", 30, null, true);
		allReadButton.SetPressedImage("b32_on","");
		allReadButton.OnClicked = () => {
			AllRead();
		};

		// Load must come before Sort and Page, or there would be no words or buttons to lay out.
		Load ();

		Order = (SaveData.Common.order==1) ? SortOrder.S1 : SortOrder.S0;
		IsAscent = SaveData.Common.IsAscent;
		// Only saved code 1 restores Read; code 2 (Filter) comes back as None.
		SetFilterMode( (SaveData.Common.filterMode == 1) ? FilterMode.Read : FilterMode.None );
		Sort ();

		Page ();

		// Opening on a given word works only if that word is currently shown; it is selected,
		// scrolled to the centre and given the cursor.
		if (InitialId>=0){
			for (int i=0;i<list.Count;++i){
				if (list[i].s0==InitialId && activeList.ContainsKey(i)){
					ShowText(InitialId);
					scroll.CenterToObject(activeList[i]);
					key.SetCursor(activeList[i].gameObject, false);
				}
			}
		}

		key.ShortcutCancel = b;
		key.ShortcutL1 = filterButton;
		key.ShortcutR1 = allReadButton;
		key.ShortcutOption = orderButton;
	}

	public int InitialId = -1;

	public override void SceneStart(){
		StartCoroutine (WordStart ());
	}

	/// <summary>
	/// Skipped until WordStart has built the scroll; afterwards it rebuilds the list and clears the
	/// right-hand details.
	/// </summary>
	public override void SceneActivate(){
		base.SceneActivate ();

		if (scroll != null) {
			Sort();
			Page();

			ShowText(-1);
			scroll.Enabled = true;
		}
	}

	void Update(){
		updateScrollPosObj ();
	}

	public SortedDictionary<string, int> ConditionList = new SortedDictionary<string, int>();

	/// <summary>
	/// Hides every word button, then shows only words with show set, 80 apart from y=210, so the
	/// third shown word lands at 210 + 2*80 = 370.
	/// </summary>
	void Page(){
		int n = 0;
		scroll.Clear (true);
		activeList.Clear();

		foreach (WordButton w in buttonList.Values){
			w.button.gameObject.SetActive(false);
		}
		for (int i=0;i<list.Count;++i){
			if (list[i].show){
				WordButton button = null;
				if (buttonList.TryGetValue(list[i].s0, out button)){
					button.button.gameObject.SetActive(true);
					button.button.setPos (50, 210 + n * 80);
					activeList.Add(i, button.button);
					scroll.Add(button.button);
					++n;
				}
			}
		}

		if (noData != null){
			GameObject.Destroy(noData.gameObject);
			noData = null;
		}
		// One scrollbar dot per six entries plus one, capped at 10: 25 entries give 5 dots, 70
		// give 10.
		setScrollBar (Mathf.Min(activeList.Count / 6 + 1, 10));

		// With no entries, key navigation is detached, a placeholder sprite is shown, and the
		// scrollbar is hidden so its dots cannot be clicked.
		if (activeList.Count == 0){
			key.ClearCursor();
			key.FirstTarget = null;
			key.OnArrowKey = null;
			noData = Game.NewSprite_ByCenterXY(640, 360, "ui/bg03", 25);
			if (rightText != null){
				Destroy(rightText.gameObject);
			}
			rightText = null;
			if (scrollber != null){
				scrollber.gameObject.SetActive(false);
			}
			return;
		}
		
		if (scrollber != null){
			scrollber.gameObject.SetActive(true);
		}

		var temp = new List<Button>(activeList.Values);
		var array =  temp.ToArray();
		KeyInput.SetStraightOrder(array, KeyInput.Direction.Down);

		scroll.SetAutoBounds (new Rect (86, 200, 584, 500),new Rect(0,0,0,30));
		key.ClearCursor ();
		key.FirstTarget = temp[0].gameObject;

		key.OnArrowKey = (dir) =>{
			scroll.CenterToObject (key.target.GetComponent<SpriteBase>());
			key.SetCursor(key.target);
		};
		key.OnScroll = (p, c) => {
			key.ClearCursor();
		};

		if (rightText != null){
			Destroy(rightText.gameObject);
		}
		rightText = null;			

		// Left and right jump by roughly one scrollbar segment: 25 entries with 5 dots give jump
		// 6, so entry 22 goes right to 24 (clamped) and entry 3 goes left to 0.
		int jump = 0;
		if (scrollButtons.Length > 1){
			jump = temp.Count / (scrollButtons.Length - 1);
		}
		if (jump < 1){
			jump = 1;
		}
		for (int i=0;i<temp.Count;++i){
			int r = Mathf.Min(i + jump, temp.Count - 1);
			int l = Mathf.Max(i - jump, 0);
			if (r != i){
				temp[i].Right = temp[r].gameObject;
			}
			if (l != i){
				temp[i].Left = temp[l].gameObject;
			}
		}
	}

	/// <summary>
	/// Maps a 0..1 fraction onto yMin..yMax and sets the cursor's first target to the entry near
	/// that point. With yMin 0, yMax 400 and pos 0.5, a is 200 and t = floor((200+250)/80) = 5.
	/// </summary>
	public void scrollTo(float pos){

		if (pos < 0){
			pos = 0;
		}
		if (pos > 1){
			pos = 1;
		}
		var a = scroll.yMin * (1 - pos) + scroll.yMax * pos;
		scroll.ScrollToPosition (new Vector2 (scroll.xMin, a));
		key.ClearCursor ();

		var temp = new List<Button>(activeList.Values);
		// The ends pick the first and last entries exactly instead of relying on the row estimate.
		if (pos == 0){
			key.FirstTarget = temp[0].gameObject;
		}
		else if (pos == 1){
			key.FirstTarget = temp[temp.Count - 1].gameObject;
		}
		else{
			int t = Mathf.FloorToInt((a - scroll.yMin + 250) / 80);
			if (t < 0){
				t = 0;
			}
			if (t >= temp.Count){
				t = temp.Count - 1;
			}
			key.FirstTarget = temp[t].gameObject;
		}
	}
	
	/// <summary>
	/// Rebuilds the dot column from scratch each time; its top moves 20 down per missing dot so the
	/// column stays centred, e.g. 5 dots start at y=350 and 10 at y=250.
	/// </summary>
	void setScrollBar(int num){
		if (scrollber == null) {
			scrollber = Game.NewGameObject ();
			scrollber.name = "scrollber";
		}
		if (scrollButtons != null){
			foreach (var Button in scrollButtons){
				if (Button != null){
					Destroy(Button.gameObject);
				}
			}
			scrollButtons = null;
		}

		scrollber_posY = 250 + 20 * (10 - num);

		scrollButtons = new Button[num];
		for (int i = 0; i<scrollButtons.Length; ++i) {
			scrollButtons [i] = Game.NewButton (scrollber_posX, scrollber_posY + 40 * i, "p04", 30, null, true);
			// A single dot gets no click action, since its fraction would divide by zero; abspos
			// is a per-iteration local so each closure keeps its own value.
			if (scrollButtons.Length > 1){
				float abspos = (float) i / (float) (scrollButtons.Length - 1);
				scrollButtons [i].OnClicked = () => {
					scrollTo (abspos);
				};
			}
			scrollButtons [i].transform.SetParent (scrollber.transform);
		}
		if (scrollPosObj == null)
		{
			scrollPosObj = Game.NewSprite (scrollber_posX, scrollber_posY, "p03", 31);
			scrollPosObj.transform.SetParent (scrollber.transform);
		}
		updateScrollPosObj ();
	}

	/// <summary>
	/// Runs every frame to move the marker to the dot nearest the current scroll fraction: with 5
	/// dots at fraction 0.6, round(4*0.6) = 2, so it sits 80 below the first dot.
	/// </summary>
	void updateScrollPosObj(){
		if (scrollPosObj != null){
			if (scrollButtons != null && scrollButtons.Length != 0){
				scrollPosObj.gameObject.SetActive(true);
				float pos = (scroll.ScrollObject.transform.position.y - scroll.yMin) / (scroll.yMax - scroll.yMin);
				scrollPosObj.setPos (scrollber_posX, scrollber_posY + 40 * Mathf.RoundToInt( (scrollButtons.Length - 1) * pos ));
			}
			else{
				scrollPosObj.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Linear search by s0; returns a default Word when nothing matches, which ShowText treats as
	/// no selection (SceneActivate passes -1 for this).
	/// </summary>
	Word Find(int i){
		foreach (var it in list){
			if (it.s0 == i){
				return it;
			}
		}
		return new Word ();
	}

	/// <summary>
	/// Highlights the matching button and removes its new marker, then rebuilds the right-hand
	/// panel and sets the word's read flag.
	/// </summary>
	void ShowText(int index){
		Word w = Find (index);
		if (rightText != null){
			Destroy(rightText);
			rightText = null;
		}
		foreach (var item in buttonList.Values){
			if (item.id == w.s0){
				item.button.SetImage("ch_c_on","ch_c_on");
				if (item.newSprite != null){
					Destroy(item.newSprite.gameObject);
					item.newSprite = null;
				}
			}
			else{
				item.button.SetImage("ch_c_off","ch_c_off");
			}
		}
		// Field-wise struct comparison against a default Word, meaning Find matched nothing.
		if (w.Equals(new Word())){
			return;
		}

		rightText = Game.NewGameObject ();
		Game.NewText (540, 235, 32, w.name,32,new Rect(0, 0, 640, 48), new Color(1f, 0.247059f, 0.498039f),Game.TextAlign.Center).transform.parent = rightText.transform;
		Game.NewText (540, 235, 32, "No." + w.s0,24,new Rect(0, 0, 640, 48), new Color(1f, 0.247059f, 0.498039f),Game.TextAlign.Left).transform.parent = rightText.transform;
		Game.NewText (540, 283, 32, w.t1 + "  " + w.t0,24,new Rect(0, 0, 640, 36),new Color(0.658823f, 0.658823f, 0.658823f),Game.TextAlign.Right).transform.parent = rightText.transform;
		Game.NewText (540, 379, 32, w.body,32,new Rect(0, 0, 640, 264),new Color(1f, 1f, 1f),Game.TextAlign.Left).transform.parent = rightText.transform;
		if (w.image != null) {
			// Created off-screen first because its size is only known after loading; it is then
			// anchored by its bottom-right corner at (1180, 595).
			SpriteBase im = Game.NewSprite (-1000, -1000, w.image, 31);
			im.setPos (1180 - im.Width (), 595 - im.Height ());
			im.transform.parent = rightText.transform;
		}
		SaveData.SetFlag(FlagType.Global,w.kidokuFlag,true);
	}

	void Load(){
		// The file is split into sections by lines starting with "@@"; the text after the marker
		// names the section for the lines that follow.
		string[] lines = Script.LoadTextAndSplit (Data == WordData.Dictionary ? "def/dicsdef" : "def/notedef");

		string Tag = "";
		foreach (var line in lines) {
			if (line.StartsWith("@@")){
				Tag = line.Substring(2);
				continue;
			}
			// A DATA line needs 14 columns; flag and kidokuFlag must be integers or Parse throws,
			// while unparsable sort keys stay 0. Only words whose flag is set are kept.
			if (Tag == "DATA"){
				Word w = new Word();
				string[] s = line.Split(new char[]{','});
				w.flag = int.Parse(s[0]);
				w.kidokuFlag = int.Parse(s[1]);
				int.TryParse(s[2], out w.s0);
				int.TryParse(s[3], out w.s1);
				int.TryParse(s[4], out w.s2);
				w.image = s[5];
				w.name = s[6];
				w.body = s[7];
				w.t0 = s[8];
				w.t1 = s[9];
				w.t2 = s[10];
				w.t3 = s[11];
				w.t4 = s[12];
				w.t5 = s[13];
				if (SaveData.GetFlag(FlagType.Global, w.flag)){
					list.Add(w);
				}
			}
			if (Tag == "FILTER"){
				Filter f = new Filter();
				string[] s = line.Split(new char[]{','});

				// Each of the first two columns drops its first character and parses the rest, so
				// a one-character column parses as empty and the line is skipped; w must be 0..5
				// to index the arrays.
				if (s[0].Length<1 || s[1].Length<1 || !int.TryParse(s[0].Substring(1,s[0].Length-1),out f.w) || !int.TryParse(s[1].Substring(1,s[1].Length-1),out f.t))
					continue;

				f.name = s[2];
				f.condition = new List<string>();

				FilterList[f.w] = f;
				CurrentFilter[f.w] = "";
			}
			// Every section whose tag starts with T lists values for filters with the same t. The
			// condition list is shared by reference, so adding through the struct copy updates
			// FilterList. A repeated value makes ConditionList.Add throw.
			if (Tag.StartsWith("T")){
				int t = int.Parse(Tag.Substring(1));
				foreach (Filter f in FilterList){
					if (f.t == t && f.condition!=null){
						string[] s = line.Split(new char[]{','});
						f.condition.Add(s[1]);
						ConditionList.Add(s[1],0);
					}
				}
			}
		}

		for (int i=0;i<list.Count;++i){
			int posx = 60;
			int posy = 210;

			// All buttons start at one spot; Page positions the ones shown.
			Button b = Game.NewButton(posx, posy, "ch_c_off", 11);

			Game.NewText(posx + 24, posy + 20, 12, "No." + list[i].s0.ToString("D3"), 14,new Rect(posx, posy, 70, 40), Color.white,Game.TextAlign.Left).transform.parent = b.transform;
			Game.NewText(posx + 94, posy + 10, 12, list[i].name, 20,new Rect(posx, posy, 304, 40), Color.white,Game.TextAlign.Left).transform.parent = b.transform;
			Game.NewText(posx + 94, posy + 44, 12, "[" + list[i].t0 + "]", 12,new Rect(posx, posy, 259, 18), Color.white,Game.TextAlign.Right).transform.parent = b.transform;
			Game.NewText(posx + 96, posy + 44, 12, list[i].t1, 12,new Rect(posx, posy, 120, 18), Color.white,Game.TextAlign.Left).transform.parent = b.transform;
			
			WordButton wb = new WordButton ();
			wb.button = b;
			Word temp = list[i];
			// Unread words get a new marker, and isNew is written back into list because temp is a
			// copy.
			if (!SaveData.GetFlag(FlagType.Global, list[i].kidokuFlag)){
				SpriteBase newSprite = Game.NewSprite (posx + 354, posy + 10, "new", 13);
				newSprite.transform.parent = b.transform;
				wb.newSprite = newSprite;
				temp.isNew = true;
				list[i] = temp;
			}
			// Copied to a local so each click handler captures this word's s0.
			int index = list [i].s0;
			wb.id = index;
			b.OnClicked = () => {
				ShowText(index);
			};
			buttonList.Add(list[i].s0, wb);
		}

		ConditionCheck ();
	}

	void Sort(){
		// Multiplying both keys by -1 reverses the comparison for descending order.
		int minus = IsAscent ? 1 : -1;
		if (Order == SortOrder.S0){
			list.Sort((a, b) => {
				return minus * a.s0 - minus * b.s0;
			});
		}
		if (Order == SortOrder.S1){
			list.Sort((a, b) => {
				return minus * a.s1 - minus * b.s1;
			});
		}
		if (Order == SortOrder.S2){
			list.Sort((a, b) => {
				return minus * a.s2 - minus * b.s2;
			});
		}

		for (int i=0;i<list.Count;++i){
			Word w = list[i];
			w.show = true;
			string[] s = new string[6] {w.t0, w.t1, w.t2, w.t3, w.t4, w.t5};
			// Reset per word but computed from CurrentFilter alone, so after the loop it is true
			// when any filter value is selected and the list is not empty.
			filterActivated = false;
			for (int n=0;n<6;++n){
				if (CurrentFilter[n]!= null && CurrentFilter[n] != ""){
					int t = FilterList[n].t;
					if (CurrentFilter[n] != s[t]){
						w.show = false;
					}
					filterActivated = true;
				}
			}
			// Filter results only survive in Filter mode; None shows every word, and Read shows
			// unread words plus the word opened by InitialId.
			if (Mode == FilterMode.None){
				w.show = true;
			}
			else if (Mode == FilterMode.Read){
				if (w.isNew){
					w.show = true;
				}
				else if (w.s0 == InitialId){
					w.show = true;
				}
				else{
					w.show = false;
				}
			}
			list[i] = w;
		}
	}

	/// <summary>
	/// Updates the button image and the saved code (None 0, Read 1, Filter 2) and saves it at once.
	/// </summary>
	public void SetFilterMode(FilterMode mode){
		Mode = mode;
		if (Mode == FilterMode.None){
			filterButton.SetImage("b30a_off","b30a_on");
			SaveData.Common.filterMode = 0;
		}
		else if (Mode == FilterMode.Filter){
			filterButton.SetImage("b30b_off","b30b_on");
			SaveData.Common.filterMode = 2;
		}
		else if (Mode == FilterMode.Read){
			filterButton.SetImage("b30c_off","b30c_on");
			SaveData.Common.filterMode = 1;
		}
		SaveData.SaveCommon(null);
	}
	/// <summary>
	/// Overwritten in WordStart before the first Sort.
	/// </summary>
	public FilterMode Mode = FilterMode.Filter;

	/// <summary>
	/// For each condition value, counts how many loaded words carry it in any of t0..t5; a word
	/// repeating a value in two columns counts twice.
	/// </summary>
	void ConditionCheck(){
		foreach (Word w in list){
			if (ConditionList.ContainsKey(w.t0)){
				ConditionList[w.t0]++;
			}
			if (ConditionList.ContainsKey(w.t1)){
				ConditionList[w.t1]++;
			}
			if (ConditionList.ContainsKey(w.t2)){
				ConditionList[w.t2]++;
			}
			if (ConditionList.ContainsKey(w.t3)){
				ConditionList[w.t3]++;
			}
			if (ConditionList.ContainsKey(w.t4)){
				ConditionList[w.t4]++;
			}
			if (ConditionList.ContainsKey(w.t5)){
				ConditionList[w.t5]++;
			}
		}
	}

	void AllRead(){
		// Key input stays off while the dialog is open; OnRemove turns it back on.
		key.Enabled = false;

		Dialog d = Dialog.NewDialog ("要全部设置为已读吗？" , "b04_on" , "b04_off" , "b03_on" , "b03_off", 36);
		d.OnYes = () => {
			// Sets the read flag of every loaded word whose unlock flag is set and removes all new
			// markers; isNew in list is not cleared here, so Read mode keeps showing these words
			// after the next Sort.
			for (int i=0;i<list.Count;++i){
				if (SaveData.GetFlag(FlagType.Global, list[i].flag)){
					SaveData.SetFlag(FlagType.Global,list[i].kidokuFlag,true);
				}
			}
			Game.ShowToast("已全部设置为已读");
			foreach (WordButton wc in buttonList.Values){
				if (wc.newSprite != null){
					Destroy(wc.newSprite.gameObject);
					wc.newSprite=null;
				}
			}
		};
		d.OnRemove = () => {
			key.Enabled = true;
		};
	}
}
