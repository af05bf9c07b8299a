using System;
using System.Collections.Generic;
using System.Linq;

namespace AdvChart
{
	/// <summary>
	/// The sides a line joins: 1 top, 2 right, 3 bottom, 4 left.
	/// </summary>
	public enum LineType
	{
		none,
		line12,
		line13,
		line14,
		line23,
		line24,
		line34,
		line1234,
	}

	public class Requirement
	{
		public List<string> requirements = new List<string>();

		public Requirement(string[] parts)
		{
			foreach (string p in parts)
			{
				if (!string.IsNullOrEmpty(p.Trim()))
				{
					requirements.Add(p.Trim());
				}
			}
		}

		/// <summary>
		/// True when every condition holds.
		/// </summary>
		public bool check()
		{
			foreach (string r in requirements)
			{
				bool not = r.StartsWith("!");
				string flag = not ? r.Substring(1) : r;
				FlagType type = flag.StartsWith("s") ? FlagType.Local : FlagType.Global;
				if (SaveData.GetFlag(type, int.Parse(flag.Substring(1))) == not)
				{
					return false;
				}
			}
			return true;
		}
	}

	public class ChartMapData
	{
		public string ChartImageName;
		/// <summary>
		/// "ChartID|x|y" (counted from 1) that the back button opens; empty for none.
		/// </summary>
		public string ChartBackButton = "";
		/// <summary>
		/// Rows of cells, each a grid or line ID or empty.
		/// </summary>
		public List<List<string>> ChartMap = new List<List<string>>();

		public ChartMapData(string chartImageName)
		{
			ChartImageName = chartImageName;
		}
	}

	public class ChipGrid
	{
		public Requirement requirement;
		public string GridGraphicID;
		/// <summary>
		/// 1 opens the story at "script|label", 2 another chart at "ChartID|x|y".
		/// </summary>
		public int GridType;
		public string JumpTo;
		public string GridText;
		public string Symbol;
		public string[] Icons;
	}

	public class GridGraphic
	{
		public string ImageName;
		public string stopImageName;
		/// <summary>
		/// Width the text wraps at; -1 for none.
		/// </summary>
		public int textWidth = -1;
	}

	public class ChipLine
	{
		public Requirement requirement;
		public string LineGraphicID;
		public string Symbol;
		public string[] Icons;
	}

	public class LineGraphic
	{
		public string ImageName;
		public string stopImageName;
		public LineType type;
	}

	/// <summary>
	/// Reads the rows of the story's flow chart (def/def_chart_*) for ChartScene. Rows are
	/// comma-separated:
	///   grid       requirement,graphicID,type,jumpTo,text,symbol,icons
	///   grid name  id,image,stopImage,textWidth
	///   line       requirement,graphicID,symbol,icons
	///   line name  id,image,stopImage,lineType
	/// A requirement is conditions joined by '&amp;', each a flag "c&lt;n&gt;" (global) or
	/// "s&lt;n&gt;" (local) that must be set, or with a leading '!' must not be; an empty one always
	/// holds. Icons are joined by ';'.
	/// </summary>
	public static class MyChartConvert
	{
		static string Field(string[] f, int i)
		{
			return i < f.Length ? f[i] : "";
		}

		static string[] Icons(string s)
		{
			return s.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
		}

		public static ChipGrid StrToChipGrid(string row)
		{
			string[] f = row.Split(',');
			int type;
			int.TryParse(Field(f, 2), out type);
			return new ChipGrid
			{
				requirement = new Requirement(Field(f, 0).Split('&')),
				GridGraphicID = Field(f, 1),
				GridType = type,
				JumpTo = Field(f, 3),
				GridText = Field(f, 4),
				Symbol = Field(f, 5),
				Icons = Icons(Field(f, 6)),
			};
		}

		/// <summary>
		/// Null, with an empty id, for a row without an id and an image.
		/// </summary>
		public static GridGraphic StrToGridGraphic(string row, out string id)
		{
			string[] f = row.Split(',');
			id = Field(f, 0);
			if (f.Length < 2)
			{
				id = "";
				return null;
			}
			int width;
			return new GridGraphic
			{
				ImageName = f[1],
				stopImageName = Field(f, 2),
				textWidth = int.TryParse(Field(f, 3), out width) ? width : -1,
			};
		}

		public static ChipLine StrToChipLine(string row)
		{
			string[] f = row.Split(',');
			return new ChipLine
			{
				requirement = new Requirement(Field(f, 0).Split('&')),
				LineGraphicID = Field(f, 1),
				Symbol = Field(f, 2),
				Icons = Icons(Field(f, 3)),
			};
		}

		/// <summary>
		/// Null, with an empty id, for a row without an id, an image and a known line type.
		/// </summary>
		public static LineGraphic StrToLineGraphic(string row, out string id)
		{
			string[] f = row.Split(',');
			id = Field(f, 0);
			LineType type;
			if (f.Length < 4 || !Enum.TryParse(f[3], out type))
			{
				id = "";
				return null;
			}
			return new LineGraphic
			{
				ImageName = f[1],
				stopImageName = f[2],
				type = type,
			};
		}

		/// <summary>
		/// The sides as four 0/1 digits: top, right, bottom, left.
		/// </summary>
		public static string LineTypeToStr(LineType type)
		{
			string sides = type == LineType.none ? "" : type.ToString().Substring(4);
			return string.Concat("1234".Select(c => sides.IndexOf(c) >= 0 ? "1" : "0"));
		}
	}

	public static class MyChartFunction
	{
		/// <summary>
		/// True when any of the requirements holds.
		/// </summary>
		public static bool checkRequirementsList_OR(List<Requirement> list)
		{
			return list.Any(r => r.check());
		}
	}
}
