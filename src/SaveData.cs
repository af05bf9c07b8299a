/*
 * Holds game-wide settings, read progress and global flags in the static Common and dictionaries,
 * and the current playthrough in the static Slot, and saves them as JSON under the persistent data
 * path's save folder: common.json for Common and saveN.json for each slot. JsonUtility cannot
 * store the dictionaries or the ImgItem grid, so saving first flattens them into line-based
 * strings on the serialized object, and loading decodes them back after FromJsonOverwrite. Each
 * JSON string is wrapped as a BinaryFormatter string object when written and unwrapped by
 * ReadSavedString when read. SaveSlot only updates the slot summary in Common.SlotMeta, which
 * reaches disk on the next SaveCommon.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System;

public class SaveData
{
	/// <summary>
	/// Slots run from 0 to 24. Index 23 is the autosave, and IsActive maps 24 to common.json, so
	/// every slot number passed to SaveSlotMeta must fall in this range.
	/// </summary>
	public const int SAVE_SIZE = 25;

	/**********/
	[Serializable] /* コモンデータ定義 */
	/**********/
	public class CommonData
	{
		public volatile int SaveVersion = 1;

		//システムセーブ
		/* テキストスピード */
		public volatile int MessageSpeed = 2;
		/* オートモードスピード */
		public volatile int AutoSpeed = 2;
		/* BGM音量 */
		public volatile int BgmVolume = 2;
		/* SE音量 */
		public volatile int SeVolume = 2;
		/* VOICE音量 */
		public volatile Dictionary<int, int> VoiceVolume = new Dictionary<int, int>();
		/* メッセージ ウインドウ デフォルト透明度 */
		public volatile int Opacity = 2;
		/* ボタン表示状態 */
		public volatile bool ButtonHide = false;
		/* モバイル端末の画像品質 */
		public volatile bool LowTexture = false;
		/* 既読スキップ */
		public volatile bool AllSkip = false;
		/* 振動ONOFF */
		public volatile bool Vibration = true;
		public volatile bool SystemSound = false;
		/* NoticeONOFF */
		public volatile bool ShowNotice = true;
		/* ルビモード */
		public volatile bool RubyMode = false;
		/* PCのキーセット */
		public volatile bool KeyAssign_PC = true;
		/* スイッチキー入れ替え */
		public volatile bool SwapSwitchKey = false;
		public volatile int order = 0;
		public volatile bool IsAscent = false;
		public volatile int filterMode = 0;
		
		/// <summary>
		/// These four strings exist only to carry dictionaries through JsonUtility, which does not
		/// serialize Dictionary fields. SaveCommon fills them just before ToJson, and
		/// OverwriteCommon decodes them after loading.
		/// </summary>
		public string ReadChapterString = "";
		public string ReadLabelString = "";
		public string FlagString = "";
		/// <summary>
		/// Holds VoiceVolume as "key,value" lines. OverwriteCommon does not blank this one after
		/// decoding, unlike the other three.
		/// </summary>
		public string VoiceVolumeString = "";
		
		/// <summary>
		/// Holds one summary per slot. The constructor fills every entry so readers never meet a
		/// null, and SaveSlotMeta replaces an entry whenever that slot is saved.
		/// </summary>
		public SlotMeta[] SlotMeta = new SlotMeta[SAVE_SIZE];

		internal CommonData()
		{
			for(int i = 0; i < SAVE_SIZE; i++)
			{
				SlotMeta[i] = new SlotMeta();
			}
		}
	}
	
	/// <summary>
	/// Maps each chapter name to an int-to-bool table of read progress. It is static rather than
	/// part of CommonData and is persisted through ReadChapterString.
	/// </summary>
	internal static Dictionary<string, Dictionary<int, bool>> ReadChapter = new Dictionary<string, Dictionary<int, bool>>();
	/// <summary>
	/// Holds the read level of each label, persisted through ReadLabelString. PutLabel keeps a
	/// level of 2 from dropping back to 1.
	/// </summary>
	internal static Dictionary<string, int> ReadLabel = new Dictionary<string, int>();
	/// <summary>
	/// Global flags shared by all slots, persisted in common.json through FlagString. Local flags
	/// live in Slot.LocalFlag instead.
	/// </summary>
	internal static Dictionary<int, bool> Flag = new Dictionary<int, bool>();
	public static CommonData Common = new CommonData();

	/**********/
	[Serializable] /* スロットデータ定義 */
	/**********/
	public class SlotData
	{
		//スロット番号
		public int Slot;
		
		//シーン名
		public string IndexLabel;
		
		//音楽・背景
		public string Bgm;                      //BGMファイル名
		public string BgmNumber;                //BGM番号
		public string BgColor;                  //背景色
	
		//メッセージ設定
		public string MesColor;                 //デフォルトのメッセージ色
		public string MesType;                  //文字表示演出
		public string MesWin;                   //ウインドウ
		public string MesName;                  //メッセージ・名前ラベルの名前
		public string ImgBack;                  //背景画像
		public string FlagMesAuto;              //AUTO・SKIP使用可能
		public string QuakeFlag;                //画面震度
		public string Date;                     //セーブ日時
		public string LocalFlagString;
		public string ImgItemString;
		public bool   FromBadEnd;               //バッドエンドから生存
	
		//バストスプライト
		public string[] ImgBust = new string[10];        //バスト画像
		public string[] ImgFace = new string[10];        //目口画像
		public string[] ImgEmo = new string[10];         //効果画像
		public string[] ImgAlpha = new string[10];       //透明度
		public string[] ImgScale = new string[10];       //スケール
		public string[] ImgAnim = new string[10];        //アニメーション
		/// <summary>
		/// JsonUtility does not serialize jagged arrays, so SlotJSON flattens this 10 by 10 grid
		/// into ImgItemString and OverwriteSlot rebuilds it.
		/// </summary>
		public string[][] ImgItem = new string[10][];    //効果画像

		/// <summary>
		/// This field is non-public and a Dictionary, so JsonUtility skips it. It travels as
		/// LocalFlagString in "key,value" lines.
		/// </summary>
		internal Dictionary<int, bool> LocalFlag = new Dictionary<int, bool>();
		
		//アンカーメニュー情報
		public string ScriptName = "";          //スクリプトフォルダ名
		public string LastMes = "";             //最後のメッセージ
		public string LastSaveLabel = "";       //最後のセーブ地点
		public string DateString = "";          //日付
		public string ThumbString = "";         //サムネイル画像
	
		//復帰地点保存
		public long DateLong;
		public string kokuhaku = "";
		public string RecBlock = "";


		//将棋関係
		public string ShogiBoard = "";
		public string ShogiTurn = "";
		public string ShogiBlink = "";
		public string ShogiZoom = "";
		
		/// <summary>
		/// Each ImgItem row starts as ten empty strings so EncodeArray and ClearBustSlot can index
		/// every cell of the grid.
		/// </summary>
		public SlotData()
		{
			for(int i =0; i < 10; i++)
			{
				ImgItem[i] = new string[]{"","","","","","","","","",""};
			}
		}
	}
	
	public const int SLOT_AUTO_SAVE = 23;
	public const int SLOT_SYSTEM_SAVE = 24;
	public static SlotData Slot = new SlotData();	
	
	/**********/
	[Serializable] /* スロットデータ簡易定義 */
	/**********/
	public class SlotMeta
	{
		public bool   IsActive;
		public string LastSaveLabelMeta = "";
		public string LastMesMeta = "";
		public string DateStringMeta = "";
		public long   DateLongMeta;
		public string ThumbStringMeta = "";
	}
	
	/// <summary>
	/// The trailing slash lets callers append bare file names such as "common.json" or
	/// "save3.json".
	/// </summary>
	static string saveFolder = Application.persistentDataPath + "/save/";
	static SaveData shared = new SaveData();
	
	//インスタンス
	public static SaveData Instance()
	{
		return shared;
	}
	
	private SaveData()
	{
		
	}
	
	/// <summary>
	/// Replaces Common, Slot and the instance, and empties the static dictionaries in place. Memory
	/// goes back to defaults; files on disk are left untouched.
	/// </summary>
	public static void Initialize()
	{

		Common = new CommonData();
		Slot = new SlotData();
		Flag = new Dictionary<int, bool>();
		shared = new SaveData();
		ReadChapter.Clear();
		ReadLabel.Clear();
		Flag.Clear();
	}
	
	public static void DefSlot()
	{
		Slot = new SlotData();
	}

	
	
	/* COMMON */
	//Common
	public static void SaveCommon(Action callback = null)
	{
		
		// Input stays locked while the file is written; it is unlocked and the file closed even if
		// the write throws.
		KeyInput.AllLock = true;
		Debug.Log("SaveCommon");
		
		if(Directory.Exists(saveFolder)==false)
		{
			Directory.CreateDirectory(saveFolder);
		}

		// The dictionaries must be encoded before ToJson, since only these string fields reach the
		// JSON.
		Common.ReadChapterString = EncodeChapter();
		Common.ReadLabelString = EncodeLabel();
		Common.FlagString = EncodeFlag(Flag);
		Common.VoiceVolumeString = EncodeFlag(Common.VoiceVolume);
		//シリアライズ(json化)

		string strJsonData = JsonUtility.ToJson(Common); //念の為エンコードしておく

		Encoding.UTF8.GetBytes(strJsonData);
		
		//書式子を作る：Save++++++++++++++++++++++++++++++++++++++++++++++++++++++++
		BinaryFormatter bf = new BinaryFormatter();
		//ファイルストリームを開く
		FileStream file = null;
		try
		{
			file = File.Create (saveFolder + "common.json");
			// The JSON is stored as a single BinaryFormatter string object rather than as plain
			// text, which is the layout ReadSavedString expects on load.
			bf.Serialize(file, strJsonData);
		}
		finally
		{
			if (file != null) file.Close();
			KeyInput.AllLock = false;
		}
		
		// This is reached only when the write did not throw.
		if(callback != null)
		{
			//コールバック
			callback();
		}
	}
	
	public static void LoadCommon(Action callback = null)
	{
		// For the system slot IsActive checks common.json, so a first run with no file keeps the
		// default settings and still calls the callback.
		if (!IsActive(SLOT_SYSTEM_SAVE))
		{
			if (callback != null)
			{
				//コールバック
				callback();
			}
			return;
		}

		Debug.Log("LoadCommon");
		//書式を読む：Load++++++++++++++++++++++++++++++++++++++++++++++++++++++++
	
		//ファイルストリームを開く
		FileStream file = File.Open(saveFolder + "common.json", FileMode.Open);
		// An empty file keeps the defaults and still calls the callback, as the missing-file case.
		if(file.Length == 0)
		{
			file.Close();
			if(callback != null)
			{
				//コールバック
				callback();
			}
			return;
		}
		string jsonString;
		try
		{
			jsonString = ReadSavedString(file);
		}
		finally
		{
			file.Close();
		}
		// Decoding also rebuilds Flag, ReadChapter, ReadLabel and VoiceVolume from the loaded
		// strings.
		OverwriteCommon(jsonString);
		
		if(callback != null)
		{
			//コールバック
			callback();
		}
	}
	
	static void OverwriteCommon(string json)
	{
		if(json.Length > 0)
		{
			// FromJsonOverwrite updates only fields present in the JSON, so fields missing from an
			// older file keep their current values.
			JsonUtility.FromJsonOverwrite(json, Common);
		}
		// Each decoder clears its dictionary first and then refills it from the string, so an
		// empty string leaves the dictionary empty.
		DecodeFlag(Common.FlagString, Flag);
		DecodeChapter(Common.ReadChapterString);
		DecodeLabel(Common.ReadLabelString);
		DecodeFlag(Common.VoiceVolumeString, Common.VoiceVolume);
	
		// Blanking the strings drops the copies; SaveCommon rebuilds them from the dictionaries on
		// the next save.
		Common.FlagString = "";
		Common.ReadChapterString = "";
		Common.ReadLabelString = "";
	}
	
	/* SLOT */
	//SlotMeta
	static void SaveSlotMeta(int slot)
	{
		Debug.Log("SaveSlotMeta" + slot);
		// Copies the menu summary from Slot into Common in memory only. It reaches disk on the
		// next SaveCommon.
		SlotMeta meta = new SlotMeta();
		meta.IsActive = true;
		meta.LastSaveLabelMeta = Slot.LastSaveLabel; //Caution シーン変わったら上書きされてまうで
		meta.LastMesMeta = Slot.LastMes;
		meta.DateStringMeta = Slot.DateString;
		meta.DateLongMeta = Slot.DateLong;
		meta.ThumbStringMeta = Slot.ThumbString;
		Common.SlotMeta[slot] = meta;
	}
	
	//SlotSave
	public static void SaveSlot(int slot, Action callback = null)
	{
		Debug.Log("SaveSlot");
		
		if(Directory.Exists(saveFolder)==false)
		{
			Directory.CreateDirectory(saveFolder);
		}
		
		//シリアライズ(json化)
		
		/* できちゃったjson文字列 */
		string strJsonData = SlotJSON(slot);
		Debug.Log("JSON Save = " + strJsonData);
		
		Encoding.UTF8.GetBytes(strJsonData);
		
		// The file name is "save" plus the slot number, so slot 3 gives save3.json, the same name
		// IsActive and LoadSlot build.
		string tmpPath = saveFolder + "save" + slot + ".json";
		
		//書式子を作る：Save++++++++++++++++++++++++++++++++++++++++++++++++++++++++
		BinaryFormatter bf = new BinaryFormatter();
		//ファイルストリームを開く
		FileStream file = File.Create (tmpPath);
		bf.Serialize(file, strJsonData);
		file.Close();

		// This runs after SlotJSON so the meta picks up the DateString and DateLong stamped for
		// this save.
		SaveSlotMeta(slot);
		
		if(callback != null)
		{
			//コールバック
			callback();
		}
	}

	/// <summary>
	/// Stamps the save time into Slot, flattens ImgItem and LocalFlag into strings, sets the slot
	/// number and serializes Slot. The default 23 is SLOT_AUTO_SAVE. DateLong holds local-time
	/// ticks, and DateString holds the same moment as year/month/day hour:minute.
	/// </summary>
	public static string SlotJSON(int slot = 23)
	{
		DateTime now = System.DateTime.UtcNow.ToLocalTime();

		Slot.DateLong = now.Ticks;
		Slot.DateString = now.ToString("yyyy/MM/dd HH:mm");
	
		//構造体capsule2020/11/04
		Slot.ImgItemString = EncodeArray(Slot.ImgItem);
		Slot.LocalFlagString = EncodeFlag(Slot.LocalFlag);
		
		Slot.Slot = slot;
		return JsonUtility.ToJson(Slot);
	}
	
	//SlotLoad
	public static void LoadSlot(int slot, Action callback = null, bool forceDialog = false)
	{
		Debug.Log("LoadSlot");
		
		string tmpPath = saveFolder + "save" + slot + ".json";
		
		// Slot is reset before the file check, so a missing or empty file leaves a fresh SlotData.
		// Those two early returns skip the callback.
		DefSlot();
		
		//書式を読む：Load++++++++++++++++++++++++++++++++++++++++++++++++++++++++
		
		//ファイルストリームを開く
		if(File.Exists(tmpPath)==false)
		{
			return;
		}
		
		FileStream file = File.Open(tmpPath, FileMode.Open);
		if(file.Length == 0)
		{
			file.Close();
			return;
		}
		string jsonString;
		try
		{
			jsonString = ReadSavedString(file);
		}
		finally
		{
			file.Close();
		}
		OverwriteSlot(slot, jsonString);
		
		if(callback != null)
		{
			//コールバック
			callback();
		}
	}
	
	//BinaryFormatterで書き込んだ単一の文字列を読み出す（ヘッダ + 文字列レコードのみ受け付ける）
	private static string ReadSavedString(Stream stream)
	{
		// Reads the layout BinaryFormatter writes for one string. That layout is a header record,
		// a 0 byte followed by four Int32 fields, then a string record, a 6 byte with an Int32
		// object id, then the string with BinaryReader's length prefix.
		BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
		if(reader.ReadByte() != 0)
		{
			throw new SerializationException("Unexpected save data header.");
		}
		// The four header Int32 values are skipped without being checked.
		reader.ReadInt32();
		reader.ReadInt32();
		reader.ReadInt32();
		reader.ReadInt32();
		if(reader.ReadByte() != 6)
		{
			throw new SerializationException("Unexpected save data record.");
		}
		reader.ReadInt32();
		// ReadString reads a 7-bit encoded length and then that many UTF-8 bytes, the same prefix
		// the writer used for the string value.
		return reader.ReadString();
	}
	
	static void OverwriteSlot(int slot, string json)
	{
		//jsonから上書き
		if(json.Length > 0)
		{
			// Fields missing from the JSON keep the defaults DefSlot set just before.
			JsonUtility.FromJsonOverwrite(json, Slot);
		}
		else
		{
			Debug.Log(slot + "似乎是空档或已损坏");
		}
	
		//構造体capsule2020/11/04
		Slot.ImgItem = DecodeArray(Slot.ImgItemString);
		Slot.ImgItemString = "";
		// LocalFlag is cleared and refilled, then LocalFlagString is blanked until the next
		// SlotJSON.
		DecodeFlag(Slot.LocalFlagString, (Slot.LocalFlag));
		Slot.LocalFlagString = "";
	}
	
	/// <summary>
	/// i is a bust position from 0 to 9, and the ImgItem row at i must hold at least ten cells.
	/// </summary>
	public static void ClearBustSlot(int i)
	{
		Slot.ImgBust[i] = "";
		Slot.ImgFace[i] = "";
		Slot.ImgEmo[i] = "";
		Slot.ImgAlpha[i] = "";
		Slot.ImgScale[i] = "";
		Slot.ImgAnim[i] = "";
		
		for(int j = 0; j < 10; j++)
		{
			Slot.ImgItem[i][j] = "";
		}
	}
	
	public static bool IsActive(int slot)
	{
		string tmpPath = saveFolder + "save" + slot + ".json";
	
		// Slot 24 has no save file of its own; it counts as active when common.json exists.
		if(slot == SLOT_SYSTEM_SAVE)
		{
			tmpPath = saveFolder + "common.json";
		}
	
		return File.Exists(tmpPath);
	}
	
	
	/***************/
	/* エンコード・デコード */
	/***************/
	
	/* 未読部分のエンコード・デコード */
	static string EncodeLabel()
	{
		// Writes one "label:value" line per entry. A label containing ':' would not parse back in
		// DecodeLabel.
		var sb = new StringBuilder();
		foreach (KeyValuePair<string, int> pair in ReadLabel)
		{
			sb.AppendLine(pair.Key + ":" + pair.Value);
		}
		return sb.ToString();
	}
	
	static void DecodeLabel(string sb)
	{
		ReadLabel.Clear();
		foreach (var i in sb.Split(new string[] {System.Environment.NewLine}, System.StringSplitOptions.None))
		{
			if(i.Length > 0)
			{
				string[] resultSplit = i.Split(new Char[]{':'});
				// Splits on ':' and parses the second part. int.Parse throws on a malformed line,
				// which aborts the whole load.
				ReadLabel[resultSplit[0]] = int.Parse(resultSplit[1]);
			}	
		}
	}
	
	static string EncodeChapter()
	{
		// Writes each chapter name on its own line, followed by "key:True" or "key:False" lines.
		// For chapter c1 holding {3: true} the text is "c1" then "3:True".
		var sb = new StringBuilder();
		foreach (KeyValuePair<string, Dictionary<int, bool>> pair in ReadChapter)
		{
			string key = pair.Key;
			sb.AppendLine(key);
	
			foreach (KeyValuePair<int, bool> super_pair in pair.Value)
			{
				sb.AppendLine(super_pair.Key + ":" + super_pair.Value.ToString());
			}
		}
		return sb.ToString();
	}
	
	static void DecodeChapter(string sb)
	{
		ReadChapter.Clear();
		var resultString = sb.Split(new string[] {System.Environment.NewLine}, System.StringSplitOptions.None);
		
		Dictionary<int, bool> super_dic = null;
		
		for(int i = 0; i < resultString.Length; i++)
		{
			string b = resultString[i];
			if(b.Length == 0)
			{
				continue;
			}
			string[] resultSplit = b.Split(new Char[]{':'});
	
			// A line with no ':' opens a new chapter, and each following two-part line goes into
			// the chapter opened most recently. The text must therefore start with a chapter line.
			if(resultSplit.Length == 1)
			{
				super_dic = new Dictionary<int, bool>();
				ReadChapter[resultSplit[0]] = super_dic;
			}
			else if(resultSplit.Length == 2)
			{
				super_dic[int.Parse(resultSplit[0])] = bool.Parse(resultSplit[1]);
			}
		}
	}
	
	static string[][] DecodeArray(string sb)
	{
		List<string[]> arr = new List<string[]>();
		if(sb.Length > 0)
		{
			var resultString = sb.Split(new string[] {System.Environment.NewLine}, System.StringSplitOptions.None);
			foreach(string line in resultString)
			{
				arr.Add(line.Split(new Char[]{':'}));
			}
		}
		return arr.ToArray();
	}
	
	static string EncodeArray(string[][] arr)
	{
		// Always writes exactly ten rows of ten cells joined by nine colons. A row with "a" first,
		// "b" third and the rest empty becomes "a::b" followed by seven colons, and cells
		// containing ':' would shift on decode.
		int length_i = 10;
		int length_j = 10;
		var sb = new StringBuilder();
		
		for(int i = 0; i < length_i; i++)
		{
			string tmpLine = "";
			for(int j = 0; j < length_j; j++)
			{
				if(j < (length_j - 1))
				{
					tmpLine += arr[i][j]  + ":";
				}
				else if(j == (length_j - 1))
				{
					tmpLine += arr[i][j];
				}
			}
			sb.AppendLine(tmpLine);
		}
		
		return sb.ToString();
	}
	
	static void DecodeFlag(string sb, Dictionary<int, int> flagList)
	{
		// Parses "key,value" lines into ints, as used for VoiceVolume. The target is cleared
		// first, so the string fully replaces its contents.
		var resultString = sb.Split(new string[] {System.Environment.NewLine}, System.StringSplitOptions.None);
	
		flagList.Clear();
		for(int i = 0; i < resultString.Length; i++)
		{
			string b = resultString[i];
			if(b.Length == 0)
			{
				continue;
			}
			var resultSplit = b.Split(new Char[]{','});
			
			flagList[int.Parse(resultSplit[0])] = int.Parse(resultSplit[1]);
		}
	}
	
	static string EncodeFlag(Dictionary<int, int> flagList)
	{
		var sb = new StringBuilder();
		foreach (KeyValuePair<int, int> pair in flagList)
		{
			sb.AppendLine(pair.Key + "," + pair.Value);
		}
		return sb.ToString();
	}
	
	static void DecodeFlag(string sb, Dictionary<int, bool> flagList)
	{
		// Values are the "True" or "False" text EncodeFlag writes; bool.Parse accepts them in any
		// letter case.
		var resultString = sb.Split(new string[] {System.Environment.NewLine}, System.StringSplitOptions.None);
	
		flagList.Clear();
		for(int i = 0; i < resultString.Length; i++)
		{
			string b = resultString[i];
			if(b.Length == 0)
			{
				continue;
			}
			var resultSplit = b.Split(new Char[]{','});
			
			flagList[int.Parse(resultSplit[0])] = bool.Parse(resultSplit[1]);
		}
	}
	
	static string EncodeFlag(Dictionary<int, bool> flagList)
	{
		var sb = new StringBuilder();
		foreach (KeyValuePair<int, bool> pair in flagList)
		{
			sb.AppendLine(pair.Key + "," + pair.Value.ToString());
		}
		return sb.ToString();
	}
	
	/* フラグ関係 */
	public static bool GetFlag(FlagType type, int number)
	{
		// A flag that was never set reads as false, and any FlagType other than Global or Local
		// also gives false.
		if(type == FlagType.Global)
		{
			if (!Flag.ContainsKey(number)) { return false; }
			return Flag[number];
		}
		if(type == FlagType.Local)
		{
			if (!Slot.LocalFlag.ContainsKey(number)) { return false; }
			return Slot.LocalFlag[number];
		}
		return false;
	}
	
	public static void SetFlag(FlagType type, int number, bool value)
	{
		// Global flags reach common.json on the next SaveCommon. Local flags belong to the current
		// Slot and are saved with it.
		if(type == FlagType.Global)
		{
			Flag[number] = value;
			return;
		}
		if(type == FlagType.Local)
		{
			Slot.LocalFlag[number] = value;
		}
	}
	
	public static int GetLabel(string label)
	{
		// Null, empty and unknown labels all read as level 0.
		if ( label == null || "" == label ) return 0;
		if (!ReadLabel.ContainsKey(label)) { return 0; }
		return ReadLabel[label];
	}

	public static void PutLabel(string label, int value, bool hidden = false)
	{
		if ( label == null ) return;
		if (!hidden)
		{
			// The last label is recorded even when the level below is not stored.
			Slot.LastSaveLabel = label;
		}
		// A label already at 2 is not lowered to 1. PutLabel(label, 1) after 2 leaves 2, while any
		// other value, including 0, overwrites it.
		if (GetLabel(label) == 2 && value == 1)
		{
			return;//レベルアップ
		}
		ReadLabel[label] = value;
	}
	
	public static bool IsSecretMode()
	{
		// Secret mode is the global flag whose number is GameInitialize.SecretScriptFlag.
		return GetFlag(FlagType.Global, GameInitialize.SecretScriptFlag);
	}
	
	/* リセット周り */
	public static void DeleteAllData(System.Action callback)
	{
		
		// Deletes every file directly under the save folder, leaving subfolders, then Initialize
		// resets the in-memory state so the callback sees defaults.
		if(Directory.Exists(saveFolder)==true)
		{
			string[] tmpFileNames = Directory.GetFiles (saveFolder);
			foreach (string tmpFile in tmpFileNames) 
			{
				File.Delete(tmpFile);
			}
		}
		Initialize();
		if(callback != null)
		{
			//コールバック
			callback();
		}
	}
}
