/*
 * Loads a script text asset from Resources, splits it into lines and keeps them in Data, indexing
 * every line that starts with #L( or #X( by its title and line position; #X( titles are also
 * listed as hidden. KanjiScript is a separate static tool that counts the non-ASCII characters
 * across all script assets and writes them, most frequent first, to kanji.txt under the persistent
 * data path.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;

public class Script
{
	public List<string> Data = new List<string>();
	public SortedDictionary<string, int> LabelList = new SortedDictionary<string, int>();
	public List<string> HiddenLabel = new List<string>();
	public List<int> LabelIndex = new List<int>();
	public List<string> LabelTitle = new List<string>();
	public string FileName = "";
	
	public void Parce(List<string> lines)
	{
		//パース前段階処理
		Data.Clear();
		LabelList.Clear();
		LabelIndex.Clear();
		LabelTitle.Clear();
		HiddenLabel.Clear();
		
		for(int i = 0; i < lines.Count; i++)
		{
			string result = lines[i];
			// Label lines stay in Data too, so a label's stored index is its line position. The
			// title is the text between the first '(' and the first ')', so "#L(start)" gives
			// "start".
			if(result.StartsWith("#L(") || result.StartsWith("#X("))
			{
				Data.Add(result);
				string resultConv = result.Substring(1);
				int start = resultConv.IndexOf("(");
				int end = resultConv.IndexOf(")");
			
				string labelTitle = resultConv.Substring(start + 1, end - start - 1);
				
				// A repeated title keeps only its last line here, while LabelIndex and LabelTitle
				// record every occurrence in order.
				LabelList[labelTitle] = i;
				LabelIndex.Add(i);
				LabelTitle.Add(labelTitle);
				if(result.StartsWith("#X(") && HiddenLabel.Contains(labelTitle) == false)
				{
					HiddenLabel.Add(labelTitle);
				}
			}
			else
			{
				Data.Add(result);
			}
		}
	}
	
	public void LoadFile(string script)
	{
		Debug.Log(script + "をロードします");
		TextAsset tmpText = Resources.Load<TextAsset>(script);
		// A missing or empty asset leaves the previously parsed data and FileName unchanged.
		if(tmpText == null || tmpText.text.Length <= 0)
		{
			return;
		}
		// Only CRLF separates lines, so a file saved with bare LF parses as a single line.
		List<string> splitText = new List<string>(tmpText.text.Split(new string[] {"\r\n"}, System.StringSplitOptions.None));
		Parce(splitText);
		FileName = script;
	}
	
	public static string[] LoadTextAndSplit(string script)
	{
		TextAsset tmpText = Resources.Load<TextAsset>(script);
		return tmpText.text.Split(new string[] {"\r\n"}, System.StringSplitOptions.None);
	}
	
	/***********/
	/* static 処理 */
	/***********/
	
	//頻出漢字スクリプトを作る
	static SortedDictionary<char, int> AllKanji = new SortedDictionary<char, int>();
	public static void KanjiScript()
	{
		StringBuilder sb = new StringBuilder();
		foreach (TextAsset res in Resources.LoadAll<TextAsset>("script"))
		{
			Debug.Log("ファイル解析中" + res.name);
			// The class [\n-~] removes every character from newline up to tilde, which covers
			// printable ASCII, so mostly non-ASCII text is left to count.
			string textFromIdx = System.Text.RegularExpressions.Regex.Replace(res.text, "[\\n-~]","");
			for (var charIdx = 0; charIdx < textFromIdx.Length; charIdx++)
			{
			var c = textFromIdx[charIdx];
			if (AllKanji.ContainsKey(c))
			{
			AllKanji[c]++;
			}
			else
			{
			AllKanji.Add(c, 1);
			}
			}
			AllKanji.Remove('\n');
		}
	
		//降順ソート
		var MyList = new List<KeyValuePair<char, int>>(AllKanji);
		// Sorts so the highest count comes first.
		MyList.Sort(delegate(KeyValuePair<char, int> a, KeyValuePair<char, int> b)
		{
			return b.Value - a.Value;
		}
		);
		int i = 0;
		foreach (var s in MyList)
		{
			sb.Append(s.Key);
			i++;
			// Adds a newline after every 20 characters, and after every 60 a #MesEnd()/#MesSta()
			// pair splits the output into message blocks.
			if (i % 20 == 0 && i > 0)
			{
				
			sb.Append("\n");
				
			}
				if (i % 60 == 0 && i > 0)
				{
					
				sb.Append("#MesEnd()\n#MesSta()\n");
				}
		}
	
		StreamWriter sw = new StreamWriter(Application.persistentDataPath + "/kanji.txt", false, System.Text.Encoding.UTF8);
		sw.Write(sb.ToString());
		sw.Close();
		Debug.Log("ファイル解析終了");
	}
}
