/*
 * Shows a shogi board whose pieces, hands and move record come from text resources, and replays
 * any recorded position with an optional animation of its last move. Awake loads the shared
 * piece-id to image table once. CreateShogi builds the board, mask and square anchors, and
 * LoadBoard parses a record into the default board, hands and Kifu. ShogiTurn rebuilds a position
 * from the defaults by applying the moves FindTurnList returns, then draws it through SetKoma and
 * SetHand. CreateShogi has to run first, because SetKoma, ShogiZoom and ShogiTe read KomaPosition
 * and ShogiMask.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class Shogi : MonoBehaviour {

  /// <summary>
  /// Base sort order: board and stands use PRI, cursors PRI+1, pieces PRI+2, hand counts PRI+3 and
  /// move-number digits PRI+5.
  /// </summary>
  const int PRI = 50;

  /// <summary>
  /// Indexed [x, y], where x is 9 minus the file number and y is the row number minus one.
  /// </summary>
  int[,] DefaultBoard = new int[9,9];                          // 初期盤面
  /// <summary>
  /// Counts per piece kind, index 0..6; SetHand draws index i with image i+1 here and image i+21
  /// for OpHand.
  /// </summary>
  int[] PlHand = new int[7];                                   // プレイヤーの持ち駒 駒台上
  int[] OpHand = new int[7];                                   // 相手の持ち駒 　   駒台上
  int[] DefaultPlHand = new int[7];                            // プレイヤーの持ち駒の初期値
  int[] DefaultOpHand = new int[7];                            // 相手の持ち駒の初期値
  int[,] CurrentBoard = new int[9,9];                          // 現在の盤面

  /// <summary>
  /// Keyed by the Turn text of each LOG line, such as "3" or "3_2".
  /// </summary>
  Dictionary<string, Log> Kifu = new Dictionary<string, Log>();// 棋譜 
  SpriteBase[,] KomaSprite = new SpriteBase[9, 9];             // 盤上の駒
  /// <summary>
  /// Empty anchors parented to this transform, so zooming moves them and pieces snap to them.
  /// </summary>
  Transform[,] KomaPosition = new Transform[9, 9];             // 盤面座標、中心の位置情報

  List<Button> SelectButton = new List<Button>();              // 選択肢ボタン
  List<SpriteBase> CursorList = new List<SpriteBase>();        // 指示カーソル

  GameObject ShogiBoard;                                       // 将棋盤 
  GameObject ShogiMask;                                        // シャドー、影
  GameObject ShogiHand;                                        // 持ち駒の駒台
  GameObject BlinkObject;                                      // 点滅表示
  GameObject TeObject;                                         // 手数の表示

  GameObject animationTarget;                                  // アニメーションするオブジェクト
  Vector2    animationFrom;                                    // 移動元座標
  Vector2    animationTo;                                      // 移動先座標
  System.Action animationCallback;                             // アニメーションが終わった時の処理
  /// <summary>
  /// Animation stage: "" idle, then "LARGE", "MOVE" and "SMALL" as each tween completes.
  /// </summary>
  string animationMode = "";                                   // 状態



  /// <summary>
  /// One LOG line: board coordinates are 0-based, or -1 for "0" (a drop from the hand), and Label
  /// is the choice-button text.
  /// </summary>
  public struct Log
  {
    public string Turn;
    public string Label;
    public int FromX;
    public int FromY;
    public int ToX;
    public int ToY;
    public int Kid;
  }
  /// <summary>
  /// 駒の画像を統括している
  /// </summary>
  public static Dictionary<int, string> KomaImage = new Dictionary<int, string>();
  void Awake()
  {
    // The table is static, so it is filled once and shared by every instance.
    if (KomaImage.Count == 0) {
      // Lines are split on CRLF only; lines after "@@KOMA" are "id,image path", and BOARD lines
      // are ignored here.
      string[] kdef = Resources.Load<TextAsset>("script/shogikomadef").text.Split(new string[]{"\r\n"}, System.StringSplitOptions.None);
      string label = "";
      for (int i = 0; i < kdef.Length; ++i)
      {
        string line = kdef[i].Trim();
        if (line.StartsWith("@@")) {
          label = line.Substring(2);
        } else {
          if (label == "BOARD") {
          } else if (label == "KOMA") {
            string[] vals = line.Split(',');
            KomaImage[int.Parse(vals[0])] = vals[1];
          }
        }
      }
    }
  }

  void OnDestroy()
  {
    // The mask and hand objects are not children of this object, so they are destroyed here;
    // TeObject is a child of ShogiMask and goes with it.
    if (ShogiMask != null)
      Destroy(ShogiMask);
    if (ShogiHand != null)
      Destroy(ShogiHand);
  }
  /// <summary>
  /// 棋譜を読み込んで盤面を表示する
  /// </summary>
  public void LoadBoard(string file) {
    // An empty record name removes the whole board.
    if (file == "")
    {
      Destroy(gameObject);
      return;
    }
    // Sections start with "@@"; blank lines and lines starting with "//" are skipped.
    TextAsset data = Resources.Load<TextAsset>("script/kifu/" + file);

    string[] kdef = data.text.Split(new string[]{"\r\n"}, System.StringSplitOptions.None);
    string label = "";
    int line_b = 0;
    int line_s = 0;
    for (int i = 0; i < kdef.Length; ++i)
    {
      string line = kdef[i].Trim();
      if (line.Length <= 0 || line.StartsWith("//"))
        continue;
      
      if (line.StartsWith("@@")) {
        label = line.Substring(2);
      } else {
        if (label == "BOARD") {
          string[] vals = line.Split(',');
          // Each BOARD line is one row of nine values stored by column, so the nth row fills
          // DefaultBoard[0..8, n].
          for (int j = 0; j < 9; ++j)
            DefaultBoard[j,line_b] = System.Convert.ToInt32(vals[j]);
          ++line_b;
        } else if (label == "STOCK") {
          string[] vals = line.Split(',');
          for (int j = 0; j < 7; ++j) {
            // The first STOCK line is the opponent's hand and the second the player's.
            if (line_s == 0)
              OpHand[j] = int.Parse(vals[j]);
            if (line_s == 1)
              PlHand[j] = int.Parse(vals[j]);
          }
          ++line_s;
        } else if (label == "LOG") {
          string[] vals = line.Split(',');
          Log l = new Log();
          l.Turn  = vals[0];
          l.Label = vals[1];
          // Files count right to left, so file "7" becomes x = 2 and row "6" becomes y = 5.
          l.FromX = vals[2] == "0" ? -1 : 9 - int.Parse(vals[2]);
          l.FromY = vals[3] == "0" ? -1 : int.Parse(vals[3]) - 1;
          l.ToX   = vals[4] == "0" ? -1 : 9 - int.Parse(vals[4]);
          l.ToY   = vals[5] == "0" ? -1 : int.Parse(vals[5]) - 1;
          l.Kid   = int.Parse(vals[6]);
          // Dictionary.Add throws on a duplicate Turn key.
          Kifu.Add(l.Turn, l);
        }
      }
    }

    // The parsed hands become the defaults that ShogiTurn restores before each replay.
    System.Array.Copy(OpHand, DefaultOpHand, DefaultOpHand.Length);
    System.Array.Copy(PlHand, DefaultPlHand, DefaultPlHand.Length);
    CurrentBoard = DefaultBoard;
    SetKoma(DefaultBoard);
    SetHand();
  }

  /// <summary>
  /// 将棋画面を作成する
  /// </summary>  
  public void CreateShogi() {
    //  将棋盤の作成
    {
      SpriteBase sp = Game.NewSprite(405, 0, "shogi/chessboard01", PRI);
      sp.Scale(new Vector3(0.5f, 0.5f));
      // The mask reuses this sprite, so pieces set to VisibleInsideMask only show inside the board
      // outline, also when zoomed.
      sp.GetComponent<SpriteRenderer>().maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
      transform.position = sp.transform.position;
      sp.transform.parent = transform;

      SpriteMask mask = Game.NewGameObject("ShogiMask").AddComponent<SpriteMask>();
      mask.sprite = sp.GetComponent<SpriteRenderer>().sprite;
      mask.transform.localScale = sp.transform.localScale;
      mask.transform.position = sp.transform.position;
      ShogiMask = mask.gameObject;


      // 将棋盤上の駒の位置情報を作成
      for (int y = 0; y < 9; ++y) {
        for (int x = 0; x < 9; ++x) {
          // A temporary sprite at the square's screen spot gives its world position; only the
          // empty anchor is kept. This reads KomaImage[1], so Awake must have loaded the table.
          SpriteBase test = Game.NewSprite(429 + x * 47, 24 + y * 47, KomaImage[1], PRI + 2);
          test.Scale(new Vector3(0.5f, 0.5f));
          GameObject obj = new GameObject("shogipos_" + x + "_" + y);
          obj.transform.position = test.transform.position;
          KomaPosition[x, y] = obj.transform;
          obj.transform.parent = transform;
          Destroy(test.gameObject);
        }
      }
    }
    SetHand();
  }

  /// <summary>
  /// 持ち駒の作成
  /// </summary>
  public void SetHand()
  {
    // The whole stand group is rebuilt on each call, so counts always match the arrays.
    if (ShogiHand != null)
      Destroy(ShogiHand);
    ShogiHand = Game.NewGameObject("ShogiHand");
    // 将棋盤の作成
    {
      SpriteBase sp = Game.NewSprite(310, 0, "shogi/chessboard02", PRI);
      sp.Scale(new Vector3(0.5f, 0.5f));
      sp.transform.parent = ShogiHand.transform;
    }

    // 将棋つまみの作成
    {
      SpriteBase sp = Game.NewSprite(880, 90, "shogi/chessboard03", PRI);
      sp.Scale(new Vector3(0.5f, 0.5f));
      sp.transform.parent = ShogiHand.transform;
    }

    // 相手の駒台
    for (int i = 0; i < 7; ++i)
    {
      if (OpHand[i] >= 1)
      {
        SpriteBase sp;
        // 将棋の駒
        sp = Game.NewSprite(322, 29 + 47 * i, KomaImage[i + 21], PRI + 2);
        sp.Scale(0.5f);
        sp.transform.parent = ShogiHand.transform;
        // 駒の数
        sp = Game.NewSplitSprite(368, 41 + 47 * i, "shogi/mochi_no", PRI + 3, 10, 2, OpHand[i] - 1);
        sp.Scale(0.5f);
        sp.transform.parent = ShogiHand.transform;
      }
    }

    // プレイヤーの駒台
    for (int i = 0; i < 7; ++i)
    {
      // Player rows run in reverse: row 0 shows index 6 with image 7, row 6 shows index 0 with
      // image 1.
      int index = 7 - i - 1;
      if (PlHand[index] >= 1)
      {
        SpriteBase sp;
        // 将棋の駒
        sp = Game.NewSprite(892, 119 + 47 * i, KomaImage[7-i], PRI + 2);
        sp.Scale(0.5f);
        sp.transform.parent = ShogiHand.transform;
        // 駒の数
        sp = Game.NewSplitSprite(938, 131 + 47 * i, "shogi/mochi_no", PRI + 3, 10, 2, PlHand[index] - 1);
        sp.Scale(0.5f);
        sp.transform.parent = ShogiHand.transform;
      }
    }
  }

  /// <summary>
  /// 指定した盤面を表示する
  /// </summary>
  public void SetKoma(int[,] board) {
    // Every old piece sprite is destroyed first; values without an image entry, such as 0, leave
    // the square empty.
    for (int y = 0; y < 9; ++y) {
      for (int x = 0; x < 9; ++x) {
        if (KomaSprite[x, y] != null) {
          Destroy(KomaSprite[x, y].gameObject);
          KomaSprite[x, y] = null;
        }
        int num = board[x,y];
        if (KomaImage.ContainsKey(num)) {
          string file = KomaImage[num];
          SpriteBase kom = Game.NewSprite(429 + x * 47, 24 + y * 47, file, PRI + 2);
          kom.transform.parent = transform;
          KomaSprite[x, y] = kom;
          kom.GetComponent<SpriteRenderer>().maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
          kom.Scale(new Vector3(0.5f, 0.5f));
          // The sprite is snapped to the anchor so it follows the board's current zoom and offset.
          kom.transform.position = KomaPosition[x, y].position;
        }
      }
    }
  }

  /// <summary>
  /// 駒を移動する
  /// </summary>
  /// <param name="obj">駒</param>
  /// <param name="from">移動元</param>
  /// <param name="to">移動先</param>
  public void MoveAnimation(SpriteBase obj, int[] from, int[] to, System.Action callback) {
    // A null sprite means no piece at the source square, so nothing moves and the callback is not
    // called.
    if (obj == null) {
      Debug.Log("移動元には駒がありません/" + from[0] + "," + from[1]);
      return;
    }
    animationTarget = obj.gameObject;
    animationTo     = KomaPosition[to[0], to[1]].position;
    animationFrom   = KomaPosition[from[0],from[1]].position;
    animationCallback = callback;

    // Starts the stage sequence; each tween's oncomplete calls MoveAnimationCall again by name on
    // this object.
    MoveAnimationCall();
  }

  /// <summary>
  /// アニメーションの初期化
  /// </summary>
  public void MoveAnimationCall()
  {
    Debug.Log("MoveAnimation" + animationMode);
    // 移動完了の場合
    if (animationMode == "SMALL") {
      // Final stage: the mode resets before the callback runs, so the callback can start a new
      // animation.
      animationMode = "";

      // アニメーション完了通知
      animationCallback();
      // 前面に表示
      animationTarget.SetZ(animationTarget.Z() + 1);

      SoundController.PlaySE(SoundController.SE.SHOGI_KOMA);
    // 初期化
    } else if (animationMode == "") {
      // 初期化
      animationTarget.SetZ(animationTarget.Z() - 1);

      iTween.ScaleTo(animationTarget, iTween.Hash(
        "scale",     animationTarget.transform.localScale * 1.2f,
        "time",      0.03f,
        "oncomplete", "MoveAnimationCall",
        "oncompletetarget", gameObject
      ));
      animationMode = "LARGE";
    } else if (animationMode == "LARGE") {

      // Moves at speed 1000 after a 0.21 s pause, so the time depends on distance.
      iTween.MoveTo(animationTarget, iTween.Hash(
        "x",     animationTo.x,
        "y",     animationTo.y,
        "delay", 0.21d,
        "speed", 1000f,
        "oncomplete", "MoveAnimationCall",
        "oncompletetarget", gameObject
      ));
      animationMode = "MOVE";
    // 移動
    } else if (animationMode == "MOVE") {
      // Reverses the 1.2 scale-up once the piece has arrived.
      iTween.ScaleTo(animationTarget, iTween.Hash(
        "scale",     animationTarget.transform.localScale / 1.2f,
        "delay",     0.21d,
        "time",      0.03f,
        "oncomplete", "MoveAnimationCall",
        "oncompletetarget", gameObject
      ));
      animationMode = "SMALL";
    }
  }

  /// <summary>
  /// 将棋をズーム、指定した場所で行なう
  /// </summary>
  public void ShogiZoom(float zoom, int x, int y) {
    if (zoom > 0) {
      // Turns a file number into 10 minus file, so file 5 row 5 gives no offset and file 7 row 5
      // shifts the board 94 times zoom to the right.
      x = 9 - (x - 1);
      // Pieces are redrawn so they snap to the anchors after the scale change.
      SetKoma(CurrentBoard);
      transform.localScale = new Vector3(zoom, zoom, 1);

      // The mask does not move, so the board is recentred on it before shifting to the chosen
      // square.
      transform.position = ShogiMask.transform.position;
      gameObject.transform.Translate(new Vector3((5 - x) * 47 * zoom, (y - 5) * 47 * zoom));
    }
  }

  /// <summary>
  /// 将棋を表示する
  /// </summary>
  /// <param name="tl">表示する補正手数</param>
  public void ShogiTurn(string tl, int animation = 1, int te = -1) {
    // The list runs from the first move to tl itself; an unknown tl gives an empty list.
    List<Log> ll = FindTurnList(tl);

    int[,] tmp1Board = new int[9, 9];
    int[,] tmp2Board = new int[9, 9];

    // Hands and both boards start from the defaults, since the position is replayed from scratch
    // each time.
    System.Array.Copy(DefaultOpHand, OpHand, DefaultOpHand.Length);
    System.Array.Copy(DefaultPlHand, PlHand, DefaultPlHand.Length);
    System.Array.Copy(DefaultBoard, tmp1Board, DefaultBoard.Length);
    System.Array.Copy(DefaultBoard, tmp2Board, DefaultBoard.Length);
    // 手数が0
    if (tl == "0") {
      SetKoma(DefaultBoard);
      SetHand();
      return;
    }
    // 該当なし
    if (ll.Count == 0)
      return;
    
    // 盤面再現
    for (int i = 0; i < ll.Count; ++i) {
      Log l = ll[i];
      // 移動情報
      // タマ取り
      int num = tmp1Board[l.ToX, l.ToY];
      // Only a captured value whose last digit is at most 7 goes to a hand, at index (num-1)%10;
      // capturing 23 adds one to PlHand[2].
      if (num != 0 && num % 10 <= 7) {
        // プレイヤーの持ち駒を増やす
        if (num > 20)
          PlHand[(num - 1) % 10]++;
        // 相手の持ち駒を増やす
        else
          OpHand[(num - 1) % 10]++;
      }
      // 駒を打った
      if (l.FromX == -1 || l.FromY == -1) {
        // 相手の持ち駒を減らす
        if (l.Kid > 20)
          OpHand[(l.Kid - 1) % 10]--;
        // プレイヤーの持ち駒を減らす
        else
          PlHand[(l.Kid - 1) % 10]--;
        // A drop puts Kid on the target square; the hand is chosen by Kid above 20.
        tmp1Board[l.ToX, l.ToY] = l.Kid;
      } else {
        // 移動
        if (l.Kid == 0) {
          // Kid 0 keeps the moving piece's value, and any other Kid replaces it at the target.
          tmp1Board[l.ToX, l.ToY]      = tmp1Board[l.FromX, l.FromY];
        } else {
          tmp1Board[l.ToX, l.ToY]      = l.Kid;
        }
        tmp1Board[l.FromX, l.FromY]  = 0;
      }

      // 移動の一つ前の情報を記憶
      if (i == ll.Count - 2)
        System.Array.Copy(tmp1Board, tmp2Board, tmp1Board.Length);
    }

    // 盤面を登録
    CurrentBoard = tmp1Board;
    // 移動しない
    if (animation == 0) {
      SetKoma(CurrentBoard);
      SetHand();
    // 移動する
    } else {
      // The position before the last move is shown, so only the last move's piece is animated.
      SetKoma(tmp2Board);

      Log l = ll[ll.Count - 1];

      // 打った
      if (l.FromX < 0 || l.FromY < 0)
      {
        // 駒台を再セット
        SetHand();
        // For a drop, the final board is drawn first and the dropped piece is scaled up and back
        // in place, since source and target are the same square.
        SetKoma(CurrentBoard);
        //  移動する駒を再配置
        MoveAnimation(KomaSprite[l.ToX,l.ToY], new int[2]{ l.ToX, l.ToY}, new int[2]{ l.ToX, l.ToY}, ()=>{
          SetHand();
          SetKoma(CurrentBoard);
        });
      // 移動した
      } else {
        MoveAnimation(KomaSprite[l.FromX, l.FromY], new int[2] { l.FromX, l.FromY }, new int[2] { l.ToX, l.ToY }, () =>
        {
          SetKoma(CurrentBoard);
          // 駒台を再セット
          SetHand();
        });
      }
    }
    if (te == -1)
    {
      string[] ch = tl.Split('_');
      // With no explicit number, the part of tl before the first underscore is shown, so "12_3"
      // shows 12.
      ShogiTe(int.Parse(ch[0]));
    }
    else
    {
      ShogiTe(te);
    }
  }

  /// <summary>
  /// 指定したTLの後の棋譜を表示する
  /// </summary>
  /// <param name="tl">参照するtl</param>
  /// <returns>解析終わった後の、TLリスト</returns>
  public List<Log> FindTurnList(string tl)
  {
    // Keys are a move number followed by optional underscore-joined branch labels.
    if (Kifu.ContainsKey(tl) == false)
      return new List<Log>();

    List<Log> lst = new List<Log>();
    {
      string[] vals1 = tl.Split('_');
      // 範囲の指定回数
      int n = int.Parse(vals1[0]);
      // 検索用内部文字列
      string tmp;
      if (vals1.Length > 1)
        tmp = "_" + string.Join("_", vals1, 1, vals1.Length - 1);
      else
        tmp = "";
      

      // 現局面から到達可能な指示を表示
      for (int N = n; true; --N)
      {
        // 検索用文字列生成
        string arg1 = N + tmp;
        
        // 該当する棋譜があれば追加
        if (Kifu.ContainsKey(arg1))
          lst.Add(Kifu[arg1]);
        // 終わり
        if (N < 1)
        {
          // 最後の階層だったら終わる
          if (tmp.Contains("_") == false)
            break;
          // 次の階層へ
          tmp = Regex.Replace(tmp, "_[^_]+?$", string.Empty);

          // 次のループ用
          N = n + 1;
        }
      }
    }
    // Reversing puts the shallowest, earliest moves first, so "3_2" yields 0, 1, 2, 3, 0_2, 1_2,
    // 2_2, 3_2 for the keys that exist.
    lst.Reverse();

    return lst;
  }

  /// <summary>
  /// 先に予測を表示する
  /// </summary>
  public void ShogiSelect(string tl, KeyInput k, System.Action<int> a)
  {
    // 全消し
    SelectButton.Clear();

    List<Log> arg1 = new List<Log>();
    // 候補を探す
    for(int i = 1; i <= 4; ++i)
    {
      // Candidate branches are tl_1 to tl_4, and any missing keys are skipped.
      if (Kifu.ContainsKey(tl + "_" + i))
        arg1.Add(Kifu[tl + "_" + i]);
    }
    for (int i = 0; i < arg1.Count; ++i)
    {
      Log l = arg1[i];
      int n = i;
      // Buttons are 270 apart and centred on 495: two sit at 360 and 630, three at 225, 495 and
      // 765.
      Button b = Game.NewButton(495 - (arg1.Count - 1) * (270 / 2) + i * 270, 540, "shogi/shogisel_off",565, l.Label);
      b.SetPressedImage("shogi/shogisel_on", "");
      b.OnClicked = ()=>{
        // 抜けるときにクリックされた場合、選択として処理する(遷移するときちゃんとボタンを削除します)
        if (k.target == b.gameObject)
        {
          foreach (var s in SelectButton)
            Destroy(s.gameObject);
          if (k != null) {
            k.target = null;
            k.OnArrowKey = null;
            k.ClearCursor();
          }
          ClearShogiCursor();
          a(n);
          return;
        }
        ShogiCursor(arg1[n]);
        k.SetCursor(b.gameObject);
      };
      SelectButton.Add(b);
    }
    KeyInput.SetAutoOrder(SelectButton.ToArray());
    // The first button becomes the start target, so at least one candidate key must exist.
    k.FirstTarget = SelectButton[0].gameObject;

    // Arrow keys preview the move of whichever button now has focus.
    k.OnArrowKey = (KeyInput.Direction d) => {
      int num = 0;
      // 現在地点の場所を見つける
      for (; num < SelectButton.Count; ++num)
      {
        if (k.target == SelectButton[num].gameObject)
          break;
      }
      if (num >= 0)
        ShogiCursor(arg1[num]);
    };
  }
  /// <summary>
  /// 棋譜カーソル
  /// </summary>
  void ShogiCursor(Log l)
  {
    SpriteBase sp;
    ClearShogiCursor();
    // 打ったコマ
    if (l.FromX == -1 && l.FromY == -1)
    {
      // プレイヤーの指し手
      if (l.Kid >= 20)
        sp = Game.NewSprite(322, 29 + 47 * ((l.Kid % 10) - 1), "shogi/waku_base", PRI + 1);
      else
        sp = Game.NewSprite(892, 119 + 47 * (7 - (l.Kid % 10)), "shogi/waku_base", PRI + 1);
    }
    else
    {
      sp = Game.NewSprite(429 + l.FromX * 47, 24 + l.FromY * 47, "shogi/waku_base", PRI + 1);
    }
    sp.Scale(transform.localScale / 2);
    CursorList.Add(sp);

    sp = Game.NewSprite(429 + l.ToX * 47, 24 + l.ToY * 47, "shogi/waku_select", PRI + 1);
    // 点滅の表示
    sp.OnUpdate = ()=>{
      // Alpha rises from 0 to 1 and falls back over each 2-second cycle, while the scale goes from
      // 40 up to 65.
      float n = Time.fixedTime % 2.0f;
      if (n <= 1.0f)
        sp.gameObject.SetAlpha(n);
      else if (n <= 2.0f)
        sp.gameObject.SetAlpha(2 - n);

      sp.gameObject.transform.localScale = new Vector3((0.8f + n / 2 * 0.5f) * 50, (0.8f + n / 2 * 0.5f) * 50, 1);
    };
    sp.Scale(transform.localScale / 2);
    CursorList.Add(sp);
  }

  /// <summary>
  /// 将棋の点滅を表示する
  /// </summary>
  public void ShogiBlink(int x, int y)
  {
    if (BlinkObject != null)
      Destroy(BlinkObject);

    // x and y are file and row numbers from 1 to 9; anything else only clears the old blink.
    if (x <= 0 || y <= 0 || x > 9 || y > 9)
      return;

    SpriteBase sp = Game.NewSprite(429 + (9 - x) * 47, 24 + (y - 1) * 47, "shogi/waku_base", PRI + 1);
    // 点滅の表示
    sp.OnUpdate = () => {
      float n = Time.fixedTime % 2.0f;
      if (n <= 1.0f)
        sp.gameObject.SetAlpha(n);
      else if (n <= 2.0f)
        sp.gameObject.SetAlpha(2 - n);
    };
    sp.Scale(transform.localScale / 2);
    // Placed on the anchor and parented to the board, so it follows zoom and stays clipped by the
    // mask.
    sp.gameObject.transform.position = KomaPosition[9 - x, y - 1].position;
    sp.gameObject.SetZ(-PRI - 1);
    BlinkObject = sp.gameObject;
    BlinkObject.transform.parent = transform;
    sp.GetComponent<SpriteRenderer>().maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
  }

  private void ClearShogiCursor()
  {
    foreach (var c in CursorList)
      Destroy(c.gameObject);
    CursorList.Clear();
  }

  private void ShogiTe(int te)
  {
    // At most four digits are drawn, so larger values show 9999.
    if (te > 9999)
      te = 9999;
    if (TeObject != null)
      Destroy(TeObject);

    // Zero or less removes the display.
    if (te <= 0)
      return;

    TeObject = Game.NewGameObject();
    TeObject.transform.parent = ShogiMask.transform;

    // Digits are drawn from the right, 22 pixels apart: 123 puts 3 at 941, 2 at 919 and 1 at 897.
    Game.NewSprite(875 + 66, 22, "te_" + (te % 10), PRI + 5)                            .transform.parent = TeObject.transform;
    if (te >= 10)
      Game.NewSprite(875 + 44, 22, "te_" + ((te/10) % 10), PRI + 5)                     .transform.parent = TeObject.transform;
    if (te >= 100)
      Game.NewSprite(875 + 22, 22, "te_" + ((te/100) % 10), PRI + 5)                .transform.parent = TeObject.transform;
    if (te >= 1000)
      Game.NewSprite(875 + 0, 22, "te_" + ((te/1000) % 10), PRI + 5)             .transform.parent = TeObject.transform;
    // The label sprite sits below the digits.
    Game.NewSprite(875, 50, "te_me", PRI + 5).transform.parent = TeObject.transform;
  }
}
