/*
 * Builds a scrollable, zoomable chart screen from comma- and '|'-separated text definitions loaded
 * with Resources.Load from the "def/" folder. OpenChartScene queues a task that runs readFiles and
 * then showChartMap on the scene's ChartScene component, and only then requests the scene change;
 * SceneStart has already created the scroll container and input handlers those calls rely on.
 * readFiles fills the shared dictionaries of grids, lines, graphics, chart layouts, per-save
 * positions and lockdown requirements, which showChartMap turns into a 2D list of Chip cells. From
 * those cells it links keyboard navigation between buttons, fits scroll bounds and zoom, and draws
 * a minimap. Update then keeps the minimap's view rectangle in step with the scroll position every
 * frame.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Text.RegularExpressions;

using AdvChart;

/// <summary>
/// Scene component for the chart; readFiles must run before showChartMap, because every lookup
/// reads the dictionaries readFiles fills.
/// </summary>
public class ChartScene : SceneBase {
    /// <summary>
    /// Created in SceneStart; every chart sprite and button is added to it, and its bounds drive
    /// the zoom fit and the minimap.
    /// </summary>
    private Scroll2 scroll;

    public const float ChipWidth = 80f;
    public const float ChipHeight = 80f;

    /// <summary>
    /// Horizontal pixel step between icons drawn by showIcon.
    /// </summary>
    public const float IconSpace = 36f;

	//ファイル名
	private const string FileName_DefChartMap = "def_chart_map";
	/// <summary>
	/// Resource names under "def/"; each file is split only on "\r\n", so a file whose lines end in
	/// a bare "\n" reads as one long row.
	/// </summary>
	private const string FileName_DefChartGrid= "def_chart_grid";
	private const string FileName_DefChartGridGraphic = "def_chart_grid_name";
	private const string FileName_DefChartLine = "def_chart_line";
	private const string FileName_DefChartLineGraphic = "def_chart_line_name";
	private const string FileName_DefChartPosition = "def_chart_position";
	private const string FileName_DefChartLockDown = "def_chart_lockdown";

	//Chart情報
	private Dictionary<string, ChartMapData> ChartMapList = new Dictionary<string, ChartMapData>();
	/// <summary>
	/// Grid ID (starting with "G") to its candidate variants in file order; showChartMap uses the
	/// first variant whose requirement passes.
	/// </summary>
	private Dictionary<string, List<ChipGrid>> GridList = new Dictionary<string, List<ChipGrid>>();
	/// <summary>
	/// GridGraphic entries keyed by the ID MyChartConvert.StrToGridGraphic returns; the first row
	/// with a given ID wins.
	/// </summary>
	private Dictionary<string, GridGraphic> GridGraphicList = new Dictionary<string, GridGraphic>();
	/// <summary>
	/// Line ID (starting with "L") to its candidate variants, chosen the same way as GridList.
	/// </summary>
	private Dictionary<string, List<ChipLine>> LineList = new Dictionary<string, List<ChipLine>>();
	private Dictionary<string, LineGraphic> LineGraphicList = new Dictionary<string, LineGraphic>();
	/// <summary>
	/// Save label to a map from chart ID to a "x|y|..." position string with 1-based cell
	/// coordinates.
	/// </summary>
	private Dictionary<string, Dictionary<string, string>> ChartPositionList = new Dictionary<string, Dictionary<string, string>>();
	/// <summary>
	/// Grid or line ID to every Requirement block whose "@@" header preceded that ID in the
	/// lockdown file.
	/// </summary>
	private Dictionary<string, List<Requirement>> LockdownList = new Dictionary<string, List<Requirement>>();


    /// <summary>
    /// Entry point for opening a chart; ChartID "" with JumpX/JumpY of -1 lets showChartMap pick
    /// the chart and cell from the last save's position data.
    /// </summary>
    public static void OpenChartScene(string ChartID = "", int JumpX = -1, int JumpY = -1, Game.SceneMode sceneMode = Game.SceneMode.Additive)
    {
        
        // The task is registered before Game.ChangeScene is called, so it is queued by the time
        // the scene change is requested.
        SceneBase.AddSceneChangeTask(delegate ()
        {
            Game.ShowLoading(isShow: true);

            // The loading indicator is hidden only inside this branch, so it stays visible if no
            // "ChartScene" object is found.
            GameObject gameObject = GameObject.Find("ChartScene");
            if (gameObject != null)
            {
                var script = gameObject.GetComponent<ChartScene>();

                script.readFiles();
                script.showChartMap(ChartID,JumpX,JumpY);


                Game.ShowLoading(false);
            }
        });
        Game.ChangeScene("ChartScene", sceneMode);
    }
    /// <summary>
    /// Sets up the parts that exist for every chart (scroll, background, back and zoom buttons,
    /// input callbacks); the chart itself is drawn later by showChartMap.
    /// </summary>
    public override void SceneStart()
    {
        base.SceneStart();

        scroll = this.gameObject.AddComponent<Scroll2>();

        Game.NewSprite(0, 0, "bg01", 0f, false, false, true);

		Button btn_menu = Game.NewButton(10, 10, GameInitialize.PS4BackKeyImageOff, 500f);
		btn_menu.OnClicked = delegate{
			Game.ReturnScene(null, false);
		};
		btn_menu.SetPressedImage(GameInitialize.PS4BackKeyImageOn);

		// The zoom buttons are stored in fields so showChartMap can hide them when there is no
		// chart to show.
		ZoomInButton= Game.NewButton_ByCenterXY(1220,570, ZoomIn_fName_off, 500f);
		// OnHold repeats while the button is held, so each callback nudges the zoom by a small
		// step of +2 or -2.
		ZoomInButton.OnHold = delegate {Zoom(2f);};
		ZoomInButton.SetNormalImage_KeyPC("ui_v_pc/"+ZoomIn_fName_off);
		ZoomInButton.SetPressedImage(ZoomIn_fName_on,"ui_v_pc/"+ZoomIn_fName_on);

		ZoomOutButton= Game.NewButton_ByCenterXY(1220,660, ZoomOut_fName_off, 500f);
		ZoomOutButton.OnHold = delegate {Zoom(-2f);};
		ZoomOutButton.SetNormalImage_KeyPC("ui_v_pc/"+ZoomOut_fName_off);
		ZoomOutButton.SetPressedImage(ZoomOut_fName_on,"ui_v_pc/"+ZoomOut_fName_on);


        // Dragging clears the keyboard cursor and scrolls by the negated drag delta, so the
        // content follows the pointer.
        key.OnScroll = delegate (Vector2 point, Vector2 dif) {
            key.ClearCursor();
            scroll.DoScroll(new Vector3(-dif.x, -dif.y));
        };
        // Arrow keys move key.target via the Up/Down/Left/Right links set in showChartMap; this
        // callback only re-centres the view on the new target and redraws the cursor there.
        key.OnArrowKey = (KeyInput.Direction dir) => 
        {
            if(key.target == null)
            {
                return;
            }

            scroll.CenterToObject(key.target.GetComponent<SpriteBase>());


            key.SetCursor(key.target);
        };
        key.OnMouseWheel = (float value) =>
        {
            // Wheel input is scaled by -4, so one positive wheel step zooms out by four units.
            Zoom(-value*4);
        };
        key.ShortcutCancel = btn_menu;
		key.ShortcutL1 = ZoomOutButton;
		key.ShortcutR1 = ZoomInButton;

    }

	/// <summary>
	/// Reads six definition files in a fixed order into the dictionaries; each section starts again
	/// from its own row list, and all dictionaries are only added to, never cleared.
	/// </summary>
	private void readFiles()
	{ 
		// Grid file: a row "@@G..." opens a block and each following non-empty row is one ChipGrid
		// variant for that ID.
		string[] rows = (Resources.Load("def/" + FileName_DefChartGrid) as TextAsset).text.Split(new string[] { "\r\n" }, System.StringSplitOptions.None);
		string row = "";
		string gridID = "";
		//Grid
		for (int j = 0; j < rows.Length; j++)
		{
			row = rows[j];
			if (!string.IsNullOrEmpty(row))
			{
				if (row.StartsWith("@@"))
				{
					gridID = row.Substring(2);
					// A header whose ID does not start with "G", or whose ID already has rows,
					// clears gridID so its rows are skipped until the next header.
					if (!gridID.StartsWith("G"))
					{
						gridID = "";
					}
					else
					{
						if (GridList.ContainsKey(gridID))
						{
							gridID = "";
						}
					}
				}
				else if (!string.IsNullOrEmpty(gridID))
				{
					// The key is created with the first data row, so a header followed by no rows
					// never enters GridList.
					if (!GridList.ContainsKey(gridID))
					{
						GridList.Add(gridID, new List<ChipGrid>());
					}
					GridList[gridID].Add(MyChartConvert.StrToChipGrid(row));
				}
			}
		}
		//Grid Graphic
		rows = (Resources.Load("def/" + FileName_DefChartGridGraphic) as TextAsset).text.Split(new string[] { "\r\n" }, System.StringSplitOptions.None);
		row = "";
		string gridGraphicID = "";
		for (int j = 0; j < rows.Length; j++)
		{
			row = rows[j];
			gridGraphicID = "";
			if (!string.IsNullOrEmpty(row))
			{
				// One graphic per row; a row the converter rejects (empty ID or null data) is
				// dropped.
				GridGraphic GridGraphicData = MyChartConvert.StrToGridGraphic(row, out gridGraphicID);
				if (!string.IsNullOrEmpty(gridGraphicID) && GridGraphicData != null)
				{
					if (GridGraphicList.ContainsKey(gridGraphicID))
					{
						gridGraphicID = "";
					}
					else
					{
						GridGraphicList.Add(gridGraphicID, GridGraphicData);
					}
				}
			}
		}
		//Line
		rows = (Resources.Load("def/" + FileName_DefChartLine) as TextAsset).text.Split(new string[] { "\r\n" }, System.StringSplitOptions.None);
		row = "";
		string lineID = "";
		for (int j = 0; j < rows.Length; j++)
		{
			row = rows[j];
			if (!string.IsNullOrEmpty(row))
			{
				if (row.StartsWith("@@"))
				{
					// Line file uses the same block format as the grid file, with IDs that must
					// start with "L".
					lineID = row.Substring(2);
					if (!lineID.StartsWith("L"))
					{
						lineID = "";
					}
					else
					{
						if (LineList.ContainsKey(lineID))
						{
							lineID = "";
						}
					}
				}
				else if (!string.IsNullOrEmpty(lineID))
				{
					if (!LineList.ContainsKey(lineID))
					{
						LineList.Add(lineID, new List<ChipLine>());
					}
					LineList[lineID].Add(MyChartConvert.StrToChipLine(row));
				}
			}
		}
		//Line Graphic
		rows = (Resources.Load("def/" + FileName_DefChartLineGraphic) as TextAsset).text.Split(new string[] { "\r\n" }, System.StringSplitOptions.None);
		row = "";
		string lineGraphicID = "";
		for (int j = 0; j < rows.Length; j++)
		{
			row = rows[j];
			lineGraphicID = "";
			if (!string.IsNullOrEmpty(row))
			{
				LineGraphic LineGraphicData = MyChartConvert.StrToLineGraphic(row, out lineGraphicID);
				if (!string.IsNullOrEmpty(lineGraphicID) && LineGraphicData != null)
				{
					if (LineGraphicList.ContainsKey(lineGraphicID))
					{
						lineGraphicID = "";
					}
					else
					{
						LineGraphicList.Add(lineGraphicID, LineGraphicData);
					}
				}
			}
		}
		//Map
		rows = (Resources.Load("def/" + FileName_DefChartMap) as TextAsset).text.Split(new string[] { "\r\n" }, System.StringSplitOptions.None);
		row = "";
		string chartID = "";
		for (int j = 0; j < rows.Length; j++)
		{
			row = rows[j];
			// Map file header is "@@ChartID,imageName,backButton"; the last two fields are
			// optional and default to "" and unset.
			if (row.StartsWith("@@"))
			{
				// Example: "@@C01,map_a,C02|3|4" gives chartID "C01", image "map_a" and back
				// target "C02|3|4".
				string[] blocks = row.Substring(2).Split(","[0]);
				chartID = blocks[0];
				if (string.IsNullOrEmpty(chartID))
				{
					chartID = "";
				}
				else if (!chartID.StartsWith("C"))
				{
					chartID = "";
				}
				else if (ChartMapList.ContainsKey(chartID))
				{
					chartID = "";
				}
				else
				{
					if (blocks.Length >= 2)
					{
						ChartMapList.Add(chartID, new ChartMapData(blocks[1]));
					}
					else
					{
						ChartMapList.Add(chartID, new ChartMapData(""));
					}
					if (blocks.Length >= 3)
					{
						ChartMapList[chartID].ChartBackButton = blocks[2];
					}
				}
			}
			else if (!string.IsNullOrEmpty(chartID) && ChartMapList.ContainsKey(chartID))
			{
				if(!string.IsNullOrEmpty(row))
				{
					string[] blocks = row.Split(","[0]);

					// Each data row becomes one map row and each comma cell one cell ID, so the
					// row's position in the file is its y index and the cell's position is its x
					// index.
					ChartMapList[chartID].ChartMap.Add(new List<string>(blocks));
				}
				else
				{
					// Empty rows are kept as empty lists so later rows keep their y index; this is
					// why this section does not skip empty rows like the others.
					ChartMapList[chartID].ChartMap.Add(new List<string>());
				}
			}
		}
		//Position
		rows = (Resources.Load("def/" + FileName_DefChartPosition) as TextAsset).text.Split(new string[] { "\r\n" }, System.StringSplitOptions.None);
		row = "";
		// Column headers from the last "@@POS" row; column k of each data row is stored under
		// ChapterKeys[k], and column 0 is the save label.
		List<string> ChapterKeys = new List<string>();
		for (int j = 0; j < rows.Length; j++)
		{
			row = rows[j];
			if (!string.IsNullOrEmpty(row))
			{
				string[] blocks = row.Split(","[0]);
				if (row.StartsWith("@@POS")) {
					ChapterKeys = new List<string>(blocks);
				}
				else
				{
					// The first row for a save label wins; later rows with the same label are
					// ignored.
					string SaveDataLabel = blocks[0];
					if (!string.IsNullOrEmpty(SaveDataLabel) && !ChartPositionList.ContainsKey(SaveDataLabel))
					{
						Dictionary<string, string> posList = new Dictionary<string, string>();
						//例えば、SaveDataがChapter2の時、blocks[1]ではChapter１のとき、という設定をしている・・・
						for (int k = 1; k < blocks.Length; k++)
						{
							// Cells past the header's column count are dropped, and empty cells
							// are still stored as "".
							if (k < ChapterKeys.Count)
							{
								posList.Add(ChapterKeys[k], blocks[k]);
							}
						}
						// A label only enters ChartPositionList if at least one column was
						// matched.
						if (posList.Count > 0)
						{
							ChartPositionList.Add(SaveDataLabel, posList);
						}
					}
				}
			}
		}

		//Lockdown
		rows = (Resources.Load("def/" + FileName_DefChartLockDown) as TextAsset).text.Split(new string[] { "\r\n" }, System.StringSplitOptions.None);
		row = "";
		// Current requirement block; an "@@" header splits its conditions on '&', and each
		// following row is an ID that receives this same block.
		Requirement RequirementData = null;
		for (int j = 0; j < rows.Length; j++)
		{
			row = rows[j];
			if (!string.IsNullOrEmpty(row))
			{
				if (row.StartsWith("@@"))
				{
					// A header producing no conditions makes the next rows ignored, since the
					// branch below needs at least one requirement.
					RequirementData = new Requirement(row.Substring(2).Split("&"[0]));
				}
				else if (RequirementData != null && RequirementData.requirements.Count > 0)
				{
					string lockdownKey = row;
					if (!LockdownList.ContainsKey(lockdownKey))
					{
						LockdownList.Add(lockdownKey, new List<Requirement>());
					}
					LockdownList[lockdownKey].Add(RequirementData);
				}
			}
		}


	}
	/// <summary>
	/// One map cell: a grid (isGrid, with a button), a line (type, button only for two-ended
	/// lines), or an empty default.
	/// </summary>
	class Chip
	{
		public bool isGrid;
		public LineType type; 
		public Button btn;
		public bool isLockdown;
		public bool isNowPos;
		/// <summary>
		/// Neighbour links indexed by direction minus one: 0 down, 1 left, 2 up, 3 right, matching
		/// the "from" codes used by the route searches.
		/// </summary>
		public Chip[] ToChip = new Chip[4];
		/// <summary>
		/// Minimap tint; CreateGrid changes it for some grid images.
		/// </summary>
		public Color color = Color.white;

		public Chip()
		{

		}
	}
	/// <summary>
	/// Draws one chart. Choice of chart: a known JumpChartID, else the last save's position data,
	/// else a placeholder background. Then it builds cells, links navigation, sets scroll bounds,
	/// draws the minimap and fits the zoom.
	/// </summary>
	private void showChartMap(string JumpChartID = "", int JumpGridX = -1, int JumpGridY = -1) {
		// An unknown chart ID is treated as no request at all, which also drops the requested
		// cell.
		if (!string.IsNullOrEmpty(JumpChartID) && !ChartMapList.ContainsKey(JumpChartID))
		{
			JumpChartID = "";
			JumpGridX = -1;
			JumpGridY = -1;
		}
		if(string.IsNullOrEmpty(JumpChartID))
		{
			string SaveDataLabel = SaveData.Slot.LastSaveLabel;
			if(ChartPositionList.ContainsKey(SaveDataLabel))
			{
				// Every entry whose value has at least three '|' parts overwrites JumpChartID, so
				// the last such entry visited wins.
				foreach(KeyValuePair<string, string> KVPair in ChartPositionList[SaveDataLabel])
				{
					string[] blocks = KVPair.Value.Split("|"[0]);
					if (blocks.Length >= 3)
					{
						JumpChartID = KVPair.Key;
						// The single '&' runs both TryParse calls; only when both succeed are the
						// 1-based values turned 0-based, e.g. "3|2|0" gives cell (2,1).
						int grid_x;
						int grid_y;
						if (int.TryParse(blocks[0], out grid_x) &
							int.TryParse(blocks[1], out grid_y))
						{
							grid_x --;
							grid_y --;
							JumpGridX = grid_x;
							JumpGridY = grid_y;
						}
					}
				}
			}
		}
		// If JumpChartID is set here but is not a key of ChartMapList, neither branch below runs
		// and nothing chart-specific is drawn.
		if(string.IsNullOrEmpty(JumpChartID))
		{
			//データがないので、はじめのシーンになっている。とでもしておこうか・・・
			Game.NewSprite_ByCenterXY(640, 360, "ui/bg02", 1);
			ZoomInButton.gameObject.SetActive(false);
			ZoomOutButton.gameObject.SetActive(false);
		}
		else if (ChartMapList.ContainsKey(JumpChartID))
		{
			ChartMapData ChartData = ChartMapList[JumpChartID];
			List<List<Chip>> ListChips = new List<List<Chip>>();
			List<List<string>> testChips = ChartData.ChartMap;

			// Chart title image at the top of the screen; it is not added to scroll, so it does
			// not move or zoom.
			SpriteBase sp = Game.NewSprite_ByCenterXY(960, 50, ChartData.ChartImageName, 310);

			if(!string.IsNullOrEmpty(ChartData.ChartBackButton))
			{
				// Back-button format is "chartID|x|y" with 1-based cells; the button is made only
				// when the chart exists and both numbers parse.
				string[] blocks = ChartData.ChartBackButton.Split("|"[0]);
				if (blocks.Length >= 3)
				{
					string toCartID = blocks[0];
					int toX=-1;
					int toY=-1;
					if(ChartMapList.ContainsKey(toCartID) 
						&& int.TryParse(blocks[1],out toX)
						&& int.TryParse(blocks[2],out toY))
					{
						toX--;
						toY--;

						Button btn = Game.NewButton_ByCenterXY(
							1160, 55, this.chartBack_fName_off, 500);

						btn.SetNormalImage_KeyPC("ui_v_pc/" + chartBack_fName_off);
						btn.SetPressedImage(chartBack_fName_on, "ui_v_pc/" + chartBack_fName_on);


						btn.OnClicked = delegate (){
							OpenChartScene(toCartID, toX, toY, Game.SceneMode.Replace);
						};
						// Also bound to the menu shortcut, so the key opens the parent chart.
						key.ShortcutMenu = btn;
					}
				}
			}

			// Builds ListChips with the same shape as the map rows; every cell gets a Chip, and
			// cells that are empty or whose variants all fail stay as the empty default.
			for (int j = 0; j < testChips.Count; j++)
			{
				ListChips.Add(new List<Chip>());
				for (int i = 0; i < testChips[j].Count; i++)
				{
					ListChips[j].Add(new Chip());
					// An ID found in GridList is never looked up in LineList, so a grid ID shadows
					// a line ID with the same text.
					string id = testChips[j][i];
					if (!string.IsNullOrEmpty(id))
					{
						//Grid
						if (GridList.ContainsKey(id))
						{
							foreach (ChipGrid chipGrid in GridList[id])
							{
								// Variants are tested in file order and the first passing one is
								// drawn; later ones are not considered.
								if (chipGrid.requirement.check())
								{
									ListChips[j][i] = CreateGrid(i, j, id, chipGrid);
									break;
								}
							}
						}
						//Line
						else if (LineList.ContainsKey(id))
						{
							foreach (ChipLine chipLine in LineList[id])
							{
								if (chipLine.requirement.check())
								{
									ListChips[j][i] = CreateLine(i, j, id, chipLine);
									break;
								}
							}
						}
					}
				}
			}

			// The "current position" cell for this chart needs only two '|' parts, unlike the
			// three needed to choose the jump chart above.
			string SaveDataLabel = SaveData.Slot.LastSaveLabel;
			int nowGridX = -1;
			int nowGridY = -1;
			if (ChartPositionList.ContainsKey(SaveDataLabel)
				&& ChartPositionList[SaveDataLabel].ContainsKey(JumpChartID))
			{
				string posInfo = ChartPositionList[SaveDataLabel][JumpChartID];
				string[] blocks = posInfo.Split("|"[0]);
				if (blocks.Length >= 2)
				{
					if (int.TryParse(blocks[0], out nowGridX))
					{
						nowGridX--;
					}
					else
					{
						nowGridX = -1;
					}
					if (int.TryParse(blocks[1], out nowGridY))
					{
						nowGridY--;
					}
					else
					{
						nowGridY = -1;
					}
				}
			}


			// First pass over cells that have a button: pick the initial focus, place the
			// current-position marker and resolve each direction's route neighbour.
			for (int j = 0; j < ListChips.Count; j++)
			{
				for (int i = 0; i < ListChips[j].Count; i++)
				{
					if (ListChips[j][i].btn != null)
					{
						//Focus
						if (key.FirstTarget == null)
						{
							// The first button in row-major order becomes the default focus; a
							// button at the jump cell then replaces it.
							key.FirstTarget = ListChips[j][i].btn.gameObject;
						}
						if (JumpGridX == i && JumpGridY == j)
						{
							key.FirstTarget = ListChips[j][i].btn.gameObject;
						}
						//IconPos
						if (ListChips[j][i].isGrid && 
							nowGridX==i && nowGridY == j)
						{
							// Cell centre is x*80+40, and the marker sits 70 pixels above it; for
							// cell (2,1) that is (200, 50).
							SpriteBase NowIcon = Game.NewSprite_ByCenterXY(
								nowGridX * 80 + 40, nowGridY * 80 + 40 - 70, "ui_chart/ch_no01", 290);
							NowIcon.SetAnimation(3, new string[] {
								"ui_chart/ch_no01",
								"ui_chart/ch_no02",
								"ui_chart/ch_no03",
								"ui_chart/ch_no04",
								"ui_chart/ch_no05",
								"ui_chart/ch_no06",
								"ui_chart/ch_no07",
								"ui_chart/ch_no08",
							});
							scroll.Add(NowIcon);
							ListChips[j][i].isNowPos = true; 
						}
						//Route
						for (int k = 1; k <= 4; k++)
						{
							// Only empty links are filled, with the button chip reached from this
							// cell in direction k.
							if (ListChips[j][i].ToChip[k-1]==null)
							{
								ListChips[j][i].ToChip[k-1] = getGoToChip_route(ListChips, i, j, k);
							}
						}
					}
				}
			}

			//move
			for (int j = 0; j < ListChips.Count; j++)
			{
				// Second pass turns the ToChip links into keyboard navigation targets for each
				// button.
				for (int i = 0; i < ListChips[j].Count; i++)
				{
					if (ListChips[j][i].btn != null)
					{

						for (int k = 1; k <= 4; k++)
						{
							GameObject toGo = null;
							if (toGo  == null)
							{
								// Search order for each direction: follow the route, then scan
								// straight for up to 8 cells, then follow the route in a paired
								// direction (1 uses 4, 2 uses 3, 3 uses 2, 4 uses 1).
								toGo = getGoToObj_route(ListChips, i, j, k);
							}
							if (toGo == null)
							{
								toGo = getGoToObj_way(ListChips, i, j, k);
							}
							//代わりに遠いものを探す
							if (toGo == null)
							{
								if (k == 1) { toGo = getGoToObj_route(ListChips, i, j, 4); }
								else if (k == 2) { toGo = getGoToObj_route(ListChips, i, j, 3); }
								else if (k == 3) { toGo = getGoToObj_route(ListChips, i, j, 2); }
								else if (k == 4) { toGo = getGoToObj_route(ListChips, i, j, 1); }
							}
							if (toGo != null)
							{
								// Direction codes map to button links as 1 Down, 2 Left, 3 Up, 4
								// Right; a direction with no target keeps whatever the Button
								// already had.
								if (k == 1) { ListChips[j][i].btn.Down = toGo; }
								else if (k == 2) { ListChips[j][i].btn.Left = toGo; }
								else if (k == 3) { ListChips[j][i].btn.Up = toGo; }
								else if (k == 4) { ListChips[j][i].btn.Right = toGo; }
							}
						}
					}
				}
			}

			// Must run after all sprites are added to scroll, since it measures their renderers;
			// showMiniMap and the zoom fit below both read the bounds it sets.
			setScrollStatus();

			showMiniMap(ListChips);

			float ScreenWidth = 1280;
			float ScreenHeight = 720;

			Vector2 pos = scroll.ScrollObject.transform.position;
			// Content extent around the current scroll position, doubled and padded by 160 (two
			// 80-pixel cells).
			float width = Mathf.Max(
				Mathf.Abs(scroll.xMax - pos.x), 
				Mathf.Abs(scroll.xMin - pos.x)) * 2 + 160;
			float height = Mathf.Max(
				Mathf.Abs(scroll.yMax - pos.y),
				Mathf.Abs(scroll.yMin - pos.y)) * 2 + 160;
		
			// Fit scale is capped at 1 so small charts are never enlarged; e.g. a width of 3200
			// gives 1280/3200 = 0.4, which is raised to the 0.6 floor.
			float zoomscale = Mathf.Min(ScreenWidth / width, ScreenHeight / height, 1);
			if (zoomscale < 0.6f)
			{
				zoomscale = 0.6f;
			}
			scroll.ZoomTo(zoomscale);
		}
	}
	//補間チップから行き先を静的に探す
	private Chip getGoToChip_route(List<List<Chip>> ListChips,int fromX, int fromY, int from)
	{
		//from  1:from down 2>from left 3>from up 4>from right
		Chip gotoChip = null;
		// Walks cell by cell from (fromX,fromY) in direction "from" and returns the first chip
		// that has a button; it returns null on leaving the map, on coming back to the start cell,
		// or on reaching a buttonless chip whose type gives no way on.
		int now_x = fromX;
		int now_y = fromY;
		// Steps to the first neighbour; y grows downward, so direction 1 moves down and 3 moves
		// up.
		if (from == 1) { now_y ++; }
		else if (from == 2) { now_x --; }
		else if (from == 3) { now_y --; }
		else if (from == 4) { now_x ++; }

		bool FinishFlag = false;
		while (FinishFlag == false)
		{
			if (now_y >= 0 && now_y < ListChips.Count)
			{
				if (now_x >= 0 && now_x < ListChips[now_y].Count)
				{
					// Reaching the start cell again ends the search with no result.
					if (now_y == fromY && now_x == fromX) { 
						//無理な時（ないかもー）
						FinishFlag = true; 
					}
					else
					{
						Chip newChip =  ListChips[now_y][now_x];
							// Any chip with a button ends the walk, including two-ended line
							// chips, since CreateLine gives those a button.
							if (newChip.btn!=null)
							{
								//goFound
								gotoChip = newChip;
								FinishFlag = true;
							}
							else
							{
								// For a buttonless chip, its line type and the current direction
								// decide the next step; e.g. moving down (1) into a line12 chip
								// continues right (4), while line13 continues down.
								if (from == 1)
								{
									if (newChip.type == LineType.line12) { from = 4; now_x++; }
									else if (newChip.type == LineType.line13) { from = 1; now_y++; }
									else if (newChip.type == LineType.line14) { from = 2; now_x--; }
									else { 
										//エラー？
										FinishFlag = true;
									}
								}
								else if (from == 2)
								{
									if (newChip.type == LineType.line12) { from = 3; now_y--; }
									else if (newChip.type == LineType.line23) { from = 1; now_y++; }
									else if (newChip.type == LineType.line24) { from = 2; now_x--; }
									else { 
										//エラー？
										FinishFlag = true;
									}
								}
								else if (from == 3)
								{
									if (newChip.type == LineType.line13) { from = 3; now_y--; }
									else if (newChip.type == LineType.line23) { from = 4; now_x++; }
									else if (newChip.type == LineType.line34) { from = 2; now_x--; }
									else { 
										//エラー？
										FinishFlag = true;
									}
								}
								else if (from == 4)
								{
									if (newChip.type == LineType.line14) { from = 3; now_y--; }
									else if (newChip.type == LineType.line24) { from = 4; now_x++; }
									else if (newChip.type == LineType.line34) { from = 1; now_y++; }
									else { 
										//エラー？
										FinishFlag = true;
									}
								}
								else
								{ 
									//エラー？
									FinishFlag = true;
								}
							}
					}
				}
				else
				{ 
					//goFound
					FinishFlag = true; 
				}
			}
			else
			{ 
				//goFound
				FinishFlag = true;
			}
		}

		return gotoChip;
	}

	//補間チップから行き先を探す
	private GameObject getGoToObj_route(List<List<Chip>> ListChips, int fromX, int fromY, int from)
	{
		//from  1:from down 2>from left 3>from up 4>from right
		GameObject gotoObj = null;
		if (fromY >= 0 && fromY < ListChips.Count && fromX >= 0 && fromX < ListChips[fromY].Count)
		{
			// Follows ToChip links from a button: grids end the walk; line chips with two or more
			// onward links (not counting the chip just left) end it at that line; a line with
			// exactly one onward link is passed through. Returns null when the first link is
			// missing.
			Chip NowChip = ListChips[fromY][fromX];
			// First hop is this cell's precomputed link for the direction; NowChip then always
			// holds the chip just left, so that link is not counted as onward.
			Chip newChip = NowChip.ToChip[from - 1];
			Chip beforeChip = null;
			bool FinishFlag = false;
			while (FinishFlag == false)
			{
				if (newChip != null)
				{
					if (newChip.isGrid)
					{
						gotoObj = newChip.btn.gameObject;
						FinishFlag = true;
					}
					else
					{
						// multi records whether one onward link has already been seen in this
						// chip; finding a second makes the chip a branch point and stops the walk
						// there.
						bool multi = false;
						//multi line
						if (newChip.ToChip[0] != null && newChip.ToChip[0] != NowChip)
						{
							if (multi)
							{
								gotoObj = newChip.btn.gameObject;
								FinishFlag = true;
								break;
							}
							else
							{
								multi = true;
								beforeChip = newChip.ToChip[0];
							}
						}
						if (newChip.ToChip[1] != null && newChip.ToChip[1] != NowChip)
						{
							if (multi)
							{
								gotoObj = newChip.btn.gameObject;
								FinishFlag = true;
								break;
							}
							else
							{
								multi = true;
								beforeChip = newChip.ToChip[1];
							}
						}
						if (newChip.ToChip[2] != null && newChip.ToChip[2] != NowChip)
						{
							if (multi)
							{
								gotoObj = newChip.btn.gameObject;
								FinishFlag = true;
								break;
							}
							else
							{
								multi = true;
								beforeChip = newChip.ToChip[2];
							}
						}
						if (newChip.ToChip[3] != null && newChip.ToChip[3] != NowChip)
						{
							if (multi)
							{
								gotoObj = newChip.btn.gameObject;
								FinishFlag = true;
								break;
							}
							else
							{
								multi = true;
								beforeChip = newChip.ToChip[3];
							}
						}
						//ToChipが存在している
						if (beforeChip != null)
						{
							//元に戻っている
							if (beforeChip == ListChips[fromY][fromX])
							{
								// The single onward link leads back to the start cell, so the
								// start's own button is returned.
								gotoObj = ListChips[fromY][fromX].btn.gameObject;
								FinishFlag = true;
							}
							else
							{
								// Advance one hop: the line chip becomes the "came from" chip and
								// its only onward link becomes the next chip.
								NowChip = newChip;
								newChip = beforeChip;
								beforeChip = null;
							}
						}
						else
						{
							// A line with no onward links is a dead end, so its own button is the
							// target.
							gotoObj = newChip.btn.gameObject;
							FinishFlag = true;
						}
					}
				}
				else
				{
					FinishFlag = true;
				}
			}
		}
		return gotoObj;
	}

	//補間チップで例外が発生した時にマップの終端まで探す
	private GameObject getGoToObj_way(List<List<Chip>> ListChips, int fromX, int fromY, int from)
	{
		// Scans straight in direction "from" for up to 8 cells and returns the first button found;
		// cells outside a row or the map are skipped without ending the scan.
		GameObject gotoObj = null;
		int now_x = fromX;
		int now_y = fromY;
		for (int counter = 0; counter < 8; counter++)
		{

			if (from == 1) { now_y++; }
			else if (from == 2) { now_x--; }
			else if (from == 3) { now_y--; }
			else if (from == 4) { now_x++; }
			if (now_y >= 0 && now_y < ListChips.Count && now_x >= 0 && now_x < ListChips[now_y].Count)
			{
				Chip newChip = ListChips[now_y][now_x];
				if (newChip.btn != null)
				{
					//goFound
					gotoObj = newChip.btn.gameObject;
					break;
				}
			}
		}
		return gotoObj;
	}

    /// <summary>
    /// Draws one grid cell (button, symbol, label, icons) at its map position and returns a Chip
    /// with isGrid set, its button, its lockdown state and its minimap colour.
    /// </summary>
    private Chip CreateGrid(int GridX, int GridY, string gridID, ChipGrid chipGrid)
    {
        // Cell centre in scroll space: column 3, row 2 gives (280, 200).
        Vector2 pos = new Vector2(
            GridX * 80+40, GridY * 80+40);

		// Locked down when this ID has lockdown blocks and
		// MyChartFunction.checkRequirementsList_OR accepts them; a locked cell uses the graphic's
		// stop image.
		bool isLockdown = LockdownList.ContainsKey(gridID)
			&& MyChartFunction.checkRequirementsList_OR(LockdownList[gridID]);

        string gridImg = "";
		int textWidth = -1;
		// With no matching graphic the button is made with an empty image name and the text keeps
		// width -1.
		if (GridGraphicList.ContainsKey(chipGrid.GridGraphicID))
		{
			GridGraphic GData = GridGraphicList[chipGrid.GridGraphicID];
			if (isLockdown)
			{
				gridImg = GData.stopImageName;
			}
			else{
				gridImg = GData.ImageName;
			}
			textWidth = GData.textWidth;
		}

        Button grid = Game.NewButton_ByCenterXY(pos.x, pos.y, gridImg, 200f);
        grid.name = gridID;

        // Added to scroll before the symbol and text, which are then parented to the button so
        // they move with it.
        scroll.Add(grid);

		string symbol = chipGrid.Symbol;
		if (!string.IsNullOrEmpty(symbol))
		{
			SpriteBase symbolMark = Game.NewSprite_ByCenterXY(
				pos.x, pos.y, symbol, 210);
			scroll.Add(symbolMark);
			symbolMark.transform.SetParent(grid.transform);
		}

        // Type 1 opens the main scene, type 2 opens another chart; any other value leaves the
        // button without a click handler.
        int gridType = chipGrid.GridType;

        string JumpTo = "";
		if (gridType == 1)
		{
			// Format "value0|target"; values[0] is passed as the first argument of
			// MainScene.StartMain and target as the second, and target also fills "@j" in the
			// label.
			string[] values = chipGrid.JumpTo.Split("|"[0]);
			if (values.Length >= 2)
			{
				//１つ目の値はカラムであって、日付にしない。
				//２つ目の値はジャンプ先で、日付らしい部分は後で表示用に排除する
				JumpTo = values[1];

				//あとはクリックイベントを作っておくぐらい。
				if (grid != null)
				{
					grid.OnClicked = delegate(){
						MainScene.StartMain(values[0],JumpTo);
					};
				}
			}
		}
		else if (gridType == 2)
		{
			// Format "chartID|x|y" with 1-based cells; a part that does not parse becomes -1,
			// which no cell index matches, so focus falls back to the first button.
			string[] blocks = chipGrid.JumpTo.Split("|"[0]);
			if (blocks.Length >= 3)
			{
				string ChartID = blocks[0];
				int JumpX = -1;
				int JumpY = -1;
				if (int.TryParse(blocks[1], out JumpX))
				{
					JumpX--;
				}
				else
				{
					JumpX = -1;
				}
				if (int.TryParse(blocks[2], out JumpY))
				{
					JumpY--;
				}
				else
				{
					JumpY = -1;
				}
				//もしChartIDが存在しないときは・・・・！
				if (ChartMapList.ContainsKey(ChartID))
				{
					if (grid != null)
					{
						grid.OnClicked = delegate() {
							OpenChartScene(ChartID, JumpX, JumpY, Game.SceneMode.Replace);
						};
					}
				}
				else
				{
					// A target chart that is not loaded gets an empty click handler.
					if (grid != null)
					{
						//ダミーの処理
						grid.OnClicked = delegate () {
						};
					}
				}
			}
		}

		//@jだけだと日付入りの、@jnd入りだと日付を除去したJumpToに置き換える
		string pattern = @"^(?<date>[0-9]{1,2}/[0-9]{1,2}（[日一二三四五六]{1}）)(?<text>.*)$";
		// Matches a leading "month/day（weekday）" prefix; for "3/14（日）Title" the remainder is
		// "Title", and text without that prefix is used as is.
		Match m = Regex.Match(JumpTo, pattern);
		string removeDateText;
		if (m.Success)
		{
			m.Result("${date}");
			removeDateText = m.Result("${text}");
		}
		else
		{
			removeDateText = JumpTo;
		}

		//チップ名をフォーマットして表示
		string gridText = chipGrid.GridText.Replace("@jnd", removeDateText).Replace("@j", JumpTo);
        // "@jnd" is replaced before "@j" so the shorter token does not eat the start of the longer
        // one; an empty label draws no text.
        if (!string.IsNullOrEmpty(gridText))
        {
            GameObject text = Game.NewText_Center(pos.x, pos.y,
                220, gridText, 20f, Color.black, textWidth);
            scroll.Add(text);
			text.transform.SetParent(grid.transform);
		}

        // Icons go 44 pixels below the centre and are centred as a group (ByCenterPos true).
        showIcon(pos.x, pos.y+44, chipGrid.Icons,230, true);

        Chip chip = new Chip();
        chip.isGrid = true;
        chip.btn = grid;
        chip.isLockdown = isLockdown;
		// Minimap tint depends on the chosen image name, so a locked cell using its stop image may
		// keep the default white.
		if (gridImg.Equals("ui_chart/ch_elm04") || gridImg.Equals("ui_chart/ch_elm05")){
			chip.color = Color.green;
		}
		else if (gridImg.Equals("ui_chart/ch_elm02")){
			chip.color = Color.cyan;
		}
		else if (gridImg.Equals("ui_chart/ch_elm08")){
			chip.color = new Color(1f,0.498f,0.6588235f);//pink
		}
        return chip;
    }
    /// <summary>
    /// Draws one line cell and returns a Chip holding its line type; only the six two-ended types
    /// get a button, so only they take part in keyboard focus and route searches.
    /// </summary>
    private Chip CreateLine(int GridX, int GridY, string lineID, ChipLine chipLine)
    {
        Vector2 pos = new Vector2(
            GridX * 80 + 40, GridY * 80 + 40);

		bool isLockdown = LockdownList.ContainsKey(lineID)
			&& MyChartFunction.checkRequirementsList_OR(LockdownList[lineID]);

		Chip chip = new Chip();
		
		if (LineGraphicList.ContainsKey(chipLine.LineGraphicID))
		{
			LineGraphic lineGData = LineGraphicList[chipLine.LineGraphicID];

			string lineImg="";
			if (isLockdown)
			{
				lineImg = lineGData.stopImageName;
			}
			else
			{
				lineImg = lineGData.ImageName;
			}
			LineType t = lineGData.type;

			// Any other type, or a missing graphic, leaves chip.type at its default and draws
			// nothing but the symbol and icons.
			if (t == LineType.line12 || t == LineType.line14 || t == LineType.line23 || t == LineType.line34 || t == LineType.line13 || t == LineType.line24)
			{
				Button line = Game.NewButton_ByCenterXY(pos.x, pos.y, lineImg, 100f);
				line.name = lineID;
				scroll.Add(line);
				chip.type = lineGData.type;
				chip.btn = line;
			}
			else if (t == LineType.line1234)
			{
				// The four-way piece is a plain sprite, so its Chip has no btn and the navigation
				// loops skip it.
				SpriteBase line = Game.NewSprite_ByCenterXY(pos.x, pos.y, lineImg, 100);
				line.name = lineID;
				scroll.Add(line);
				chip.type = lineGData.type;
			}
		}
		string symbol = chipLine.Symbol;
		if (!string.IsNullOrEmpty(symbol))
		{
			SpriteBase symbolMark = Game.NewSprite_ByCenterXY(
				pos.x, pos.y, symbol, 110);
			scroll.Add(symbolMark);
		}

        // Line icons start 44 pixels right of the centre and are not re-centred.
        showIcon(pos.x+44, pos.y, chipLine.Icons,120);

        chip.isLockdown = isLockdown;
        return chip;
    }

    /// <summary>
    /// Parses icon specs of the form prefix, flag scope, "flagNum~iconNum", e.g. "fc12~7" is prefix
    /// f, global flag 12, number 07. Each spec that yields an image draws a flag icon and two digit
    /// sprites at IconSpace steps; with ByCenterPos the row is then centred on x.
    /// </summary>
    private void showIcon(float x, float y, string[] Icons, int priority,bool ByCenterPos = false)
    {
        List<SpriteBase> spList = new List<SpriteBase>();
        int ImageCount = 0;
        // Specs with an unknown prefix or scope, or numbers that do not parse, are skipped without
        // using a slot.
        foreach (string icon in Icons)
        {
            float newX = x + IconSpace * ImageCount;
            float newY = y;


            string symbol = "";
            FlagType flagtype = FlagType.Global;
            int flagNum = -1;
            int icoNum = -1;

            // Spaces are removed first, so "f c 12~7" reads like "fc12~7".
            string iconTrim = icon.Replace(" ", "");
			// "fa" and "fb" are tested before plain "f" because all three start with "f".
			if (iconTrim.StartsWith("f"))
			{
				if (iconTrim.StartsWith("fa"))
				{
					symbol = "fa"; 
					iconTrim = iconTrim.Substring(2);
				}
				else if (iconTrim.StartsWith("fb"))
				{
					symbol = "fb";
					iconTrim = iconTrim.Substring(2);
				}
				else
				{
					symbol = "f";
					iconTrim = iconTrim.Substring(1);
				}
			}
			else if (iconTrim.StartsWith("k"))
			{
				symbol = "k";
				iconTrim = iconTrim.Substring(1);
			}
			else if (iconTrim.StartsWith("r"))
			{
				symbol = "r";
				iconTrim = iconTrim.Substring(1);
			}
			else
			{
				continue;
			}
			if (!string.IsNullOrEmpty(iconTrim))
			{
				// "c" selects the global flag set and "s" the local one.
				if (iconTrim.StartsWith("c"))
				{
					flagtype = FlagType.Global;
					iconTrim = iconTrim.Substring(1);
				}
				else if (iconTrim.StartsWith("s"))
				{
					flagtype = FlagType.Local;
					iconTrim = iconTrim.Substring(1);
				}
				else
				{
					continue;
				}

				if (!string.IsNullOrEmpty(iconTrim))
				{
					string pattern = @"^(?<fNum>[0-9]*)~(?<showNum>[0-9]*)(?<tmp>.*)$";
					Match m = Regex.Match(iconTrim, pattern);


					if (m.Success && 
						int.TryParse(m.Result("${fNum}"), out flagNum) &&
						int.TryParse(m.Result("${showNum}"), out icoNum)
					  )
					{
						iconTrim = m.Result("${tmp}");

						// The prefix and the flag decide the image; "k" and "r" show only when the
						// flag is set, so an unset flag draws nothing for them.
						bool flag = SaveData.GetFlag(flagtype, flagNum);
						string flagIcon = "";
						if (symbol.Equals("f"))
						{
							if (flag) { flagIcon = "ui_chart/ch_ico03_on"; }
							else { flagIcon = "ui_chart/ch_ico02_on"; }
						}
						else if (symbol.Equals("fa"))
						{
							if (flag) { flagIcon = "ui_chart/ch_ico02_off"; }
							else { flagIcon = "ui_chart/ch_ico02_on"; }
						}
						else if (symbol.Equals("fb"))
						{
							if (flag) { flagIcon = "ui_chart/ch_ico03_on"; }
							else { flagIcon = "ui_chart/ch_ico03_off"; }
						}
						else if (symbol.Equals("k"))
						{
							if (flag) { flagIcon = "ui_chart/ch_ico01_on"; }
						}
						else if (symbol.Equals("r"))
						{
							if (flag) { flagIcon = "ui_chart/ch_ico04_on"; }
						}
						
						// Two digit sprites show iconNum: 7 gives digits 0 and 7, 23 gives 2 and
						// 3.
						string icoNumTens = "ui_chart/ch_ico_no" + (icoNum / 10);
						string icoNumOnebyte = "ui_chart/ch_ico_no" + (icoNum % 10);
						if (!string.IsNullOrEmpty(flagIcon))
						{
							SpriteBase sp = Game.NewSprite_ByCenterXY(newX, newY, flagIcon, priority);
							scroll.Add(sp);
							SpriteBase spNum10 = Game.NewSprite_ByCenterXY(newX-5, newY-8, icoNumTens, priority + 10);
							scroll.Add(spNum10);
							SpriteBase spNum1 = Game.NewSprite_ByCenterXY(newX+5, newY-8, icoNumOnebyte, priority + 10);
							scroll.Add(spNum1);
							// Only drawn icons advance the slot count, so skipped specs leave no
							// gap.
							ImageCount++;

							if (ByCenterPos)
							{
								spList.Add(sp);
								spList.Add(spNum10);
								spList.Add(spNum1);
							}
						}
					}
				}
			}
        }

		if (ImageCount > 0 & ByCenterPos)
		{
			// Shifts every collected sprite left by half the row's extra width; three icons span
			// 72 pixels beyond the first, so each moves 36 left.
			float scrollX = -(ImageCount - 1) * IconSpace / 2;

			foreach (SpriteBase sp in spList)
			{
				sp.setPos(sp.InitialPos.x + scrollX, sp.InitialPos.y, 1, 1);
			}

		}
    }
    /// <summary>
    /// Derives scroll bounds from the centres of every renderer under the scroll object, padded by
    /// half a cell (40) on each side, then resets the scroll and centres on the focused button.
    /// </summary>
    private void setScrollStatus()
    {
        if (scroll.ScrollObject != null)
        {
            float ScreenWidth = 1280;
            float ScreenHeight = 720;
            // All four screen margins are half the screen, so the formulas below reduce to the
            // negated padded extremes.
            float ScreenRight = ScreenWidth / 2;
            float ScreenLeft = ScreenWidth / 2;
            float ScreenTop = ScreenHeight / 2;
            float ScreenBottom = ScreenHeight / 2;

            float scrollX = 0;
            float scrollY = 0;

			float scrollYMin = 0;
			float scrollYMax = 0;

            float objLeftMax = float.MaxValue;
            float objRightMax = float.MinValue;
            float objTopMax = float.MaxValue;
            float objBottomMax = float.MinValue;

            // Inactive children are included, so hidden sprites still widen the bounds.
            Renderer[] renders = scroll.ScrollObject.GetComponentsInChildren<Renderer>(true);
            foreach (Renderer render in renders)
            {
                if (render != null)
				{
                    // Uses world-space bounds, so the result depends on where the scroll object
                    // sits when this runs.
                    float render_x = (render.bounds.min.x + render.bounds.max.x) / 2;
                    float render_y = (render.bounds.min.y + render.bounds.max.y) / 2;

                    //ここから下のブロックは、Viewportを含めた絶対座標系で見ているので、
                    //xがゼロで表示されている左端の座標はー640になっていることに注意

                    //最も小さなx　＝　スクロールミニマムを制限する
                    //だからオブジェクトあがミニマムを越えないように、という意味で、
                    //オブジェクトの最小に対して左スクロールを決める。
                    if (objLeftMax > render_x-40)
                    {
                        objLeftMax = render_x-40;
                    }
                    //最も大きなx
                    if (objRightMax < render_x + 40)
                    {
                        objRightMax = render_x + 40;
                    }
                    //最も小さなy
                    if (objTopMax > render_y-40)
                    {
                        objTopMax = render_y-40;
                    }
                    //最も大きなy
                    if (objBottomMax < render_y+40)
                    {
                        objBottomMax = render_y+40;
                    }
                }
            }

            // Example: renderer centres from x 0 to 1000 give objLeftMax -40 and objRightMax 1040,
            // so the horizontal values passed are -1040 and 40.
            scrollYMax = ScreenHeight / 2 - objBottomMax - ScreenBottom;
            scrollYMin = -ScreenHeight / 2 - objTopMax + ScreenTop;

            scrollX = ScreenWidth / 2 - objRightMax - ScreenRight;
            scrollY = -ScreenWidth / 2 - objLeftMax + ScreenLeft;


            // The four limits are passed in the order y-max, y-min, then the two horizontal
            // values.
            scroll.SetScrollBounds(new Rect(0, 0, 1280, 720),
                scrollYMax, scrollYMin, scrollX, scrollY);

            // Resets the scroll offset before centring so the centring starts from a known origin.
            scroll.scrollX = 0f;
            scroll.scrollY = 0f;
            scroll.DoScroll(new Vector3(0, 0));

            if (key.FirstTarget != null)
            {
                scroll.CenterToObject(key.FirstTarget.GetComponent<SpriteBase>());
            }
        }
    }

	private string ZoomIn_fName_on = "ui_chart/ch_z01_on";
	private string ZoomIn_fName_off = "ui_chart/ch_z01_off";
	private string ZoomOut_fName_on = "ui_chart/ch_z02_on";
	private string ZoomOut_fName_off = "ui_chart/ch_z02_off";

	private string chartBack_fName_on = "ui_chart/ch_cb_on";
	private string chartBack_fName_off = "ui_chart/ch_cb_off";

	/// <summary>
	/// Set in SceneStart; showChartMap disables both when no chart is shown.
	/// </summary>
	private Button ZoomInButton;
	private Button ZoomOutButton;

	//ズーム
	private void Zoom(float ZoomSpeed)
	{
		// Does nothing if SceneStart has not yet created the scroll.
		if (scroll != null)
		{
			scroll.ZoomBySpeed(ZoomSpeed);
		}
	}

	/// <summary>
	/// Minimap layout: base_posX is recomputed in showMiniMap so the map's right edge stays near x
	/// 1160, and chipscale sizes an 8-pixel cell to fit a 100 by 400 area.
	/// </summary>
	private float base_posX = 1160;
	private float base_posY = 110;
	private float minimapSizeX = 100;
	private float minimapSizeY = 400;
	private float chipscale = 0.5f;
	private GameObject minimapButtons;
	private GameObject minimapChips;
	/// <summary>
	/// Draws the minimap: finds the occupied cell range, sizes cells to fit, adds clickable
	/// translucent background boxes that scroll the chart, then draws one tinted sprite per
	/// occupied cell.
	/// </summary>
	private void showMiniMap(List<List<Chip>> ListChips)
	{
		// minX starts at 100 so any occupied column lowers it; maxX and maxY are exclusive, and
		// minY counts leading rows with nothing in them.
		ListChips_minX = 100;
		ListChips_maxX = 0;
		ListChips_minY = 0;
		ListChips_maxY = 0;

		for (int y = 0; y < ListChips.Count; y++)
		{
			bool isLineFound = false;
			for (int x=0;x<ListChips[y].Count;x++)
			{
				if (ListChips[y][x].isGrid || ListChips[y][x].type != LineType.none)
				{
					isLineFound = true;
					if (ListChips_minX > x) { ListChips_minX = x; }
					if (ListChips_maxX < (x + 1))
					{
						ListChips_maxX = x + 1;
					}
				}
			}
			// Example: rows 0–1 empty and rows 2–5 occupied give minY 2 and maxY 6.
			if (isLineFound) { ListChips_maxY = y + 1; }
			else
			{
				if (ListChips_maxY == 0) { ListChips_minY = y + 1; }
			}
		}

		//minimap用の親ができてないなら作る
		if (minimapParent == null)
		{
			// Parents are created once and reused across calls.
			minimapParent = Game.NewGameObject();
			minimapParent.name = "minimap";
		}

		if (minimapButtons == null)
		{
			minimapButtons = Game.NewGameObject();
			minimapButtons.name = "buttons";
			minimapButtons.transform.SetParent(minimapParent.transform);
		}
		if (minimapChips == null)
		{
			minimapChips = Game.NewGameObject();
			minimapChips.name = "chips";
			minimapChips.transform.SetParent(minimapParent.transform);
		}

		// Cross-multiplied aspect test; for 20 columns by 10 rows, 20*400 is not below 10*100, so
		// width decides: 100/20/8 = 0.625.
		if (((float)(ListChips_maxX - ListChips_minX)) * minimapSizeY < ((float)(ListChips_maxY - ListChips_minY)) * minimapSizeX)
		{
			//Yの方がデカい。Yを基準に考える
			chipscale = minimapSizeY / ((float)(ListChips_maxY - ListChips_minY)) / 8;
		}
		else{
			//Xの方がデカい。Xを基準に考える
			chipscale = minimapSizeX / ((float)(ListChips_maxX - ListChips_minX)) / 8;
		}
		// Cells are never drawn larger than 8 pixels.
		if (chipscale > 1) { chipscale = 1; }

		// Moves the origin right by half the occupied width.
		base_posX = 1160 + chipscale * 4 * ((float)(ListChips_maxX - ListChips_minX));
		float minX = base_posX - chipscale * 8 * (float)(ListChips_maxX + 1 - ListChips_minX);
		float minY = base_posY + chipscale * 8 * (float)(ListChips_minY - 1);
		// Background area is the occupied range plus one cell of margin on each side.
		float width = (float)(ListChips_maxX - ListChips_minX + 2) * chipscale * 8;
		float height = (float)(ListChips_maxY - ListChips_minY + 2) * chipscale * 8;

		//16に限らない。にはしているが、端数が出るときもある・・・
		int boxX = Mathf.FloorToInt(width/8);
		// Background is split into boxes about 8 pixels wide, never fewer than 3 per axis, so
		// clicks map to coarse positions.
		int boxY = Mathf.FloorToInt(height / 8);
		if (boxX < 3) { boxX = 3; }
		if (boxY < 3) { boxY = 3; }


		float chipW = width /  boxX;
		float chipH = height / boxY;

		for (int y = 0; y < boxY; y++)
		{
			for (int x = 0; x < boxX; x++)
			{
				Button bgchip = Game.NewButton(minX+chipW*x, minY+chipH*y, "black", 300f);
				bgchip.name = "chip_"+y+"_"+x;

				//ガラスの質感にしてみる
				GameExtention.SetAlpha(bgchip.gameObject,0.75f);

				//親子にする
				bgchip.transform.SetParent(minimapButtons.transform);
				
				// Scaled by the box size over 16.
				bgchip.Scale(new Vector2(chipW/16, chipH/16));

				//移動先のパーセントを求める
				float jump_x=0.5f;
				float jump_y=0.5f;
				// Box index becomes a fraction with both ends pinned; for 5 boxes, x 0..4 gives 0,
				// 0.25, 0.5, 0.75, 1.
				if(x==0){jump_x = 0;}
				else if(x==boxX-1){jump_x = 1;}
				else if((boxX-1)>0){
					jump_x = x / (float)(boxX-1);
				}
				if(y==0){jump_y = 0;}
				else if(y==boxY-1){jump_y = 1;}
				else if((boxY-1)>0){
					jump_y = y / (float)(boxY-1);
				}

				// The x fraction is inverted before scrolling, matching the (1-pan_x) used by
				// updateMinimapWindow.
				bgchip.OnClicked = delegate(){
					OnClickMinimap(1-jump_x,jump_y);
				};

			}
		}

        // Loop includes a one-cell margin; cells outside the map or of type none draw nothing.
        for (int y = ListChips_minY - 1; y < ListChips_maxY + 1; y++)
        {
            for (int x = ListChips_minX - 1; x < ListChips_maxX + 1; x++)
            {
                string imgName = "_debug/mini_nothing";
				Color chipColor = Color.white;
				bool isNowPos = false;

                if (y < ListChips.Count && y >= 0 && x < ListChips[y].Count && x >= 0)
                {
					chipColor = ListChips[y][x].color;
					isNowPos = ListChips[y][x].isNowPos;
					if (ListChips[y][x].isGrid)
					{
						imgName = "_debug/mini_grid";
					}
					else
					{
                    	if (ListChips[y][x].type == LineType.none)
                    	{
						continue;
                    	}
                    	//4方向分岐線を埋めるため追記
                    	else if (ListChips[y][x].type == LineType.line1234)
                    	{
						// The four-way piece image is picked from which neighbours are occupied,
						// in top, right, down, left order; neighbours above and to the right only
						// give "_debug/line1100".
						string topFull = "0";
						string leftFull = "0";
						string downFull = "0";
						string rightFull = "0";
						if (y - 1 >= 0 && x < ListChips[y - 1].Count)
						{
							if (ListChips[y - 1][x].isGrid ||
							     (ListChips[y - 1][x].type != LineType.none))
							{
								topFull = "1";
							}
						}
						if (x + 1 < ListChips[y].Count)
						{
							if (ListChips[y][x + 1].isGrid ||
							     (ListChips[y][x + 1].type != LineType.none))
							{
								rightFull = "1";
							}
						}
						if (y + 1 < ListChips.Count && x < ListChips[y + 1].Count)
						{
							if (ListChips[y + 1][x].isGrid ||
							     (ListChips[y + 1][x].type != LineType.none))
							{
								downFull = "1";
							}
						}
						if (x - 1 >= 0)
						{
							if (ListChips[y][x - 1].isGrid ||
							     (ListChips[y][x - 1].type != LineType.none))
							{
								leftFull = "1";
							}
						}

						imgName = "_debug/line"
							+ topFull + rightFull + downFull + leftFull;


                    	}
                    	else
                    	{
						imgName = "_debug/line" + MyChartConvert.LineTypeToStr(ListChips[y][x].type);
                    	}
					}

                    // Cell x is measured back from base_posX by columns left of maxX, and y down
                    // from base_posY by row index.
                    SpriteBase sp = Game.NewSprite(
                        base_posX - chipscale*8 * ((float)(ListChips_maxX - x)),
                        base_posY + chipscale*8 * (float)(y),
						imgName, 301f);
					GameExtention.SetColor(sp.gameObject, chipColor);
					GameExtention.SetAlpha(sp.gameObject, 0.75f);

					//親子にする
					sp.transform.SetParent(minimapChips.transform);

					sp.Scale(chipscale);
					if (isNowPos)
					{
						SpriteBase sp2 = Game.NewSprite(
							base_posX - chipscale*8 * ((float)(ListChips_maxX - x)),
							base_posY + chipscale*8 * (float)(y),	
							"_debug/mini_grid", 302f);
						GameExtention.SetColor(sp2.gameObject, Color.red);
						GameExtention.SetAlpha(sp2.gameObject, 0.75f);
						//親子にする
						sp2.transform.SetParent(minimapChips.transform);
						sp2.Scale(chipscale);
						// The red overlay on the current-position cell fades its alpha to 0 and
						// back every 0.8 seconds.
						iTween.ColorTo(sp2.gameObject, iTween.Hash("a", 0f, "time", 0.8f,"loopType","pingpong"));
					}
                }
            }
        }
	}

	/// <summary>
	/// Scrolls so the view lands at fractions (x, y) of the scroll range; values are clamped to
	/// 0..1.
	/// </summary>
	public void OnClickMinimap(float x,float y)
	{
		if(x<0){x=0;}
		if(x>1){x=1;}
		if(y<0){y=0;}
		if(y>1){y=1;}

		float scale = scroll.ScrollObject.transform.localScale.x;
        // Bounds are scaled by the current zoom; x 0.25 gives 0.75*xMin*scale + 0.25*xMax*scale.
        float jumpX = scroll.xMin * scale * (1-x) + scroll.xMax * scale * x;
        float jumpY = scroll.yMin * scale * (1-y) + scroll.yMax * scale * y;

        scroll.ScrollToPosition(new Vector2(jumpX, jumpY));
	}

	/// <summary>
	/// Moves and resizes the translucent view rectangle on the minimap to match the current scroll
	/// position and zoom.
	/// </summary>
	public void updateMinimapWindow()
	{
		// minimapParent is made only by showMiniMap, so nothing happens before a chart is drawn or
		// when none exists.
		if (scroll != null && minimapParent != null)
		{
			float scale = scroll.ScrollObject.transform.localScale.x;//ズーム倍率を得る
			float minX = base_posX - chipscale * 8 * ((float)(ListChips_maxX - ListChips_minX));
			float minY = base_posY + chipscale * 8 * ((float)ListChips_minY);
			float width = ((float)(ListChips_maxX - ListChips_minX)) * chipscale * 8;
			float height = ((float)(ListChips_maxY - ListChips_minY)) * chipscale * 8;

			// Position as a fraction of the scaled scroll range, the inverse of OnClickMinimap.
			float pan_x = (scroll.ScrollObject.transform.position.x-scroll.xMin*scale) / (scroll.xMax*scale-scroll.xMin*scale);
			float pan_y = (scroll.ScrollObject.transform.position.y-scroll.yMin*scale) / (scroll.yMax*scale-scroll.yMin*scale);

			float now_x = minX + width * (1-pan_x);
			float now_y = minY + height * pan_y;

			
			// Rectangle size scales inversely with zoom, so zooming in shrinks the rectangle.
			Vector2 scalechip =  new Vector2(160, 90) * chipscale/scale/20;
			
			// Created on the first call, then only moved and rescaled.
			if (minimap_window == null)
			{
				minimap_window = Game.NewSprite_ByCenterXY(now_x,now_y,"white",303f);
				minimap_window.name = "window";
				GameExtention.SetAlpha(minimap_window.gameObject, 0.4f);
				minimap_window.transform.SetParent(minimapParent.transform);
				minimap_window.Scale(scalechip);
			}
			else
			{
				minimap_window.setCenterPos(now_x, now_y,scalechip);
				minimap_window.Scale (scalechip);
			}
		}
	}

	/// <summary>
	/// Runs each frame so the minimap rectangle follows drags, wheel zoom and button zoom.
	/// </summary>
	void Update () {
		updateMinimapWindow();
	}

	private SpriteBase minimap_window;
	/// <summary>
	/// Occupied cell range found by showMiniMap and reused each frame by updateMinimapWindow; max
	/// values are exclusive.
	/// </summary>
	private int ListChips_minX;
	private int ListChips_maxX;
	private int ListChips_minY;
	private int ListChips_maxY;
	private GameObject minimapObjects;
	private GameObject minimapParent;
}
