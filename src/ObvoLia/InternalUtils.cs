/*
 * Generates lookup text files and C# source fragments from the NS3451 and NS3457 code tables held
 * by NS3451Calculator and NS3457Calculator, and checks external code lists against those tables.
 * The five writers that take only a file path return silently if the target folder is missing.
 * Otherwise they overwrite the file with Windows-1252 rows separated by semicolons or tabs. The
 * class generators read a semicolon-separated file with TextFieldParser and emit C#
 * list-initializer text: a header line, one CodeItem line per accepted row, then a closing brace.
 * CreateCategoryClass instead walks the Revit BuiltInCategory enum against a document, the two
 * check methods report unknown codes in a message box, and the only instance state is
 * ThingsWeCantUse, which CreateCategoryClass reads.
 */
using Microsoft.VisualBasic.FileIO;
using System;
using System.Collections.Generic;
using System.Linq; 
using System.Windows;

namespace ObvoLia
{
	/// <summary>
	/// Apart from the readonly ThingsWeCantUse list the class holds no state, so an instance can be
	/// created just to call one generator.
	/// </summary>
	internal class InternalUtils
	{
		/// <summary>
		/// Writes one "code;number" row for each NS3451_2022_8 code of two or more characters, in
		/// sorted order, numbering from 101 within each run of codes that share a first character.
		/// For sorted codes 2, 21, 22, 3, 31 the output is 21;101, 22;102, 31;101. The
		/// single-character codes are not written but still start a new run.
		/// </summary>
		public void CreateRefPriSysNo1(string filePath)
		{
			if (System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(filePath)) == false)
			{
				return;
			}

			// ToDictionary throws if two items share a Code. The SortedDictionary then orders
			// codes with the default string comparer, which the per-run numbering depends on.
			SortedDictionary<string, string> dict = new SortedDictionary<string, string>(NS3451Calculator.NS3451_2022_8.ToDictionary(t => t.Code, u => u.ShortDescription));

			string delimiter = ";";
			System.Text.Encoding iso = System.Text.Encoding.GetEncoding(1252);

			// Seeding with the first key's first character lets the first row count from 101
			// without a reset; this throws on an empty table.
			var firstChar = dict.First().Key[0];
			using (System.IO.StreamWriter sw = new System.IO.StreamWriter(filePath, false, iso))
			{
				int counter = 101;
				for (int i = 0; i < dict.Count(); i++)
				{
					var nsKey = dict.ElementAt(i).Key.Trim();

					// This check comes before the length filter, so a one-character code also
					// resets the counter for the codes after it.
					if (firstChar != nsKey[0])
					{
						firstChar = nsKey[0];
						counter = 101;
					}

					if (nsKey.Length >= 2)
					{
						sw.WriteLine(nsKey + delimiter + counter.ToString());
						counter++;
					}
				}

				sw.Close();
			}
		}
		/// <summary>
		/// Numbers NS3457 keys the same way as CreateRefPriSysNo1, but in whatever order that
		/// collection yields them, with no sorting here. The first-character reset only happens for
		/// keys of two or more characters, so a one-character key never touches the counter.
		/// </summary>
		public void CreateRefCompTypeNo1(string filePath)
		{
			string delimiter = ";";
			System.Text.Encoding iso = System.Text.Encoding.GetEncoding(1252);

			if (System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(filePath)) == false)
			{
				return;
			}

			using (System.IO.StreamWriter sw = new System.IO.StreamWriter(filePath, false, iso))
			{
				int counter = 101;
				var firstChar = NS3457Calculator.NS3457.First().Key[0];
				// Count() and ElementAt(i) each enumerate the collection again, so the loop relies
				// on it yielding keys in the same order every time.
				for (int i = 0; i < NS3457Calculator.NS3457.Count(); i++)
				{
					var nsKey = NS3457Calculator.NS3457.ElementAt(i).Key.Trim();
					if (nsKey.Length >= 2)
					{
						if (nsKey[0] != firstChar)
						{
							counter = 101;
							firstChar = nsKey[0];
						}

						sw.WriteLine(nsKey + delimiter + counter.ToString());
						counter++;
					}
				}

				sw.Close();
			}
		}
		/// <summary>
		/// Writes one tab-separated row per NS3451_2022_8 code: the code, its short description, a
		/// 1-based level and a fixed -1. The level is where the code's length first appears among
		/// the sorted codes. For 2, 21, 211, 22 the lengths appear as 1, 2, 3, so 211 gets level 3
		/// and 22 gets level 2.
		/// </summary>
		public void CreateUniCodeFile(string filePath)
		{
			if (System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(filePath)) == false)
			{
				return;
			}

			SortedDictionary<string, string> dict = new SortedDictionary<string, string>(NS3451Calculator.NS3451_2022_8.ToDictionary(t => t.Code, u => u.ShortDescription));
			string delimiter = "\t";
			System.Text.Encoding iso = System.Text.Encoding.GetEncoding(1252);
			using (System.IO.StreamWriter sw = new System.IO.StreamWriter(filePath, false, iso))
			{
				// Distinct keeps first-appearance order, so levels follow the sort order, not the
				// length values. For sorted codes 1, 111, 12 the list is 1, 3, 2, so 111 gets
				// level 2 and 12 gets level 3.
				var allKeyValuesLengths = dict.Keys.Select(t => t.Length).Distinct().ToList();
				foreach (var kvp in dict)
				{
					int lengthIndex = allKeyValuesLengths.IndexOf(kvp.Key.Length) + 1;
					// Every row carries -1 in the last column; no parent lookup is made.
					int parIndex = -1;

					IList<string> myList = new List<string> { kvp.Key, kvp.Value, lengthIndex.ToString(), parIndex.ToString() };
					string myListString = String.Join(delimiter, myList);
					sw.WriteLine(myListString);
				}

				sw.Close();
			}
		}
		/// <summary>
		/// Writes a tab-separated keynote table from NS3457. Every one-character key comes first,
		/// with its value. Then, for each of those keys, every longer key starting with it follows,
		/// with its value and a parent formed by dropping the last character, so 231 gets parent
		/// 23. Keys whose first character has no one-character entry are never written.
		/// </summary>
		public void CreateNSKeynoteFile(string filePath)
		{
			string delimiter = "\t";
			System.Text.Encoding iso = System.Text.Encoding.GetEncoding(1252);

			if (System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(filePath)) == false)
			{
				return;
			}

			using (System.IO.StreamWriter sw = new System.IO.StreamWriter(filePath, false, iso))
			{
				// Where is deferred, so this filter runs again each time one of the loops below
				// iterates it.
				var topLevelCodes = NS3457Calculator.NS3457.Where(t => t.Key.Length == 1);

				foreach (var kvp in topLevelCodes)
				{
					sw.WriteLine(kvp.Key + delimiter + kvp.Value);
				}

				foreach (var pair in topLevelCodes)
				{
					// The prefix is one character, so this selects the whole group, including the
					// top-level key itself, which the length check below skips.
					var dict = NS3457Calculator.NS3457.Where(t => t.Key.StartsWith(pair.Key));
					for (int i = 0; i < dict.Count(); i++)
					{
						var nsPair = dict.ElementAt(i);
						if (nsPair.Key.Length != 1)
						{
							// The parent is the key minus one character, written whether or not
							// such a key exists in NS3457.
							string nsParentKey = nsPair.Key.Remove(nsPair.Key.Length - 1, 1);
							sw.WriteLine(nsPair.Key + delimiter + nsPair.Value + delimiter + nsParentKey);
						}
					}
				}

				sw.Close();
			}
		}
		/// <summary>
		/// Produces the same rows as CreateNSKeynoteFile: top-level keys with their values, then
		/// each longer key with its value and the key minus its last character as parent.
		/// </summary>
		public void CreateSharedParameterFile(string filePath)
		{
			string delimiter = "\t";
			System.Text.Encoding iso = System.Text.Encoding.GetEncoding(1252);

			if (System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(filePath)) == false)
			{
				return;
			}

			using (System.IO.StreamWriter sw = new System.IO.StreamWriter(filePath, false, iso))
			{
				var topLevelCodes = NS3457Calculator.NS3457.Where(t => t.Key.Length == 1);

				foreach (var kvp in topLevelCodes)
				{
					sw.WriteLine(kvp.Key + delimiter + kvp.Value);
				}

				foreach (var pair in topLevelCodes)
				{
					var dict = NS3457Calculator.NS3457.Where(t => t.Key.StartsWith(pair.Key));
					for (int i = 0; i < dict.Count(); i++)
					{
						var nsPair = dict.ElementAt(i);
						if (nsPair.Key.Length != 1)
						{
							string nsParentKey = nsPair.Key.Remove(nsPair.Key.Length - 1, 1);
							sw.WriteLine(nsPair.Key + delimiter + nsPair.Value + delimiter + nsParentKey);
						}
					}
				}

				sw.Close();
			}
		}
		/// <summary>
		/// Turns a semicolon-separated Windows-1252 file into the text of a C# List&lt;CodeItem&gt;
		/// field named className. Each row's trimmed first field becomes Code, its second field, if
		/// any, becomes ShortDescription, and LongDescription is always empty. Field text is placed
		/// between quotes as it stands. The output uses the StreamWriter default encoding, not
		/// 1252.
		/// </summary>
		public void CreateCodeItemClass(string fileToRead, string fileToWrite, string className)
		{

			using (System.IO.StreamWriter sw = new System.IO.StreamWriter(fileToWrite))
			{
				sw.WriteLine("private static List<CodeItem> " + className + " = new List<CodeItem>()");
				sw.WriteLine("{");

				var iso = System.Text.Encoding.GetEncoding(1252);

				var l_delimiter = ";";
				TextFieldParser MyReader = new Microsoft.VisualBasic.FileIO.TextFieldParser(fileToRead, iso)
				{
					TextFieldType = Microsoft.VisualBasic.FileIO.FieldType.Delimited, Delimiters = new string[] { l_delimiter }
				};
				try
				{
					// The inner catch drops only the row whose parsing throws; the outer catch
					// ends reading, but the closing brace is still written after it.
					while (!MyReader.EndOfData)
					{
						try
						{
							string[] line = MyReader.ReadFields();

							// Guards against a row with no fields, so line[0] can be read.
							if (line.Count() < 1)
							{
								continue;
							}

							var code = line[0].Trim();

							// A description is taken whenever a row has a second field.
							if (line.Count() > 1)
							{
								var description = line[1].Trim();
								string insertRow = "new CodeItem{Code=\"" + code + "\", ShortDescription=\"" + description + "\", LongDescription=\"\"},";
								sw.WriteLine(insertRow);
							}
							else
							{
								string insertRow = "new CodeItem{Code=\"" + code + "\", ShortDescription=\"\", LongDescription=\"\"},";
								sw.WriteLine(insertRow);
							}
						}
						catch
						{

						}
					}
				}
				catch
				{

				}

				sw.WriteLine("};");

				sw.Close();
			}

		}
		/// <summary>
		/// Handles rows exactly as CreateCodeItemClass does: trimmed first field as Code, optional
		/// second field as ShortDescription, rows that fail to parse skipped, and the closing brace
		/// always written. Only the header line differs.
		/// </summary>
		public void CreateCategoryFilterClass(string fileToRead, string fileToWrite, string className)
		{

			using (System.IO.StreamWriter sw = new System.IO.StreamWriter(fileToWrite))
			{
				sw.WriteLine("private static List<ElementId> " + className + " = new List<ElementId>()");
				sw.WriteLine("{");

				var iso = System.Text.Encoding.GetEncoding(1252);

				var l_delimiter = ";";
				TextFieldParser MyReader = new Microsoft.VisualBasic.FileIO.TextFieldParser(fileToRead, iso)
				{
					TextFieldType = Microsoft.VisualBasic.FileIO.FieldType.Delimited,
					Delimiters = new string[] { l_delimiter }
				};
				try
				{
					while (!MyReader.EndOfData)
					{
						try
						{
							string[] line = MyReader.ReadFields();

							if (line.Count() < 1)
							{
								continue;
							}

							var code = line[0].Trim();

							if (line.Count() > 1)
							{
								var description = line[1].Trim();
								string insertRow = "new CodeItem{Code=\"" + code + "\", ShortDescription=\"" + description + "\", LongDescription=\"\"},";
								sw.WriteLine(insertRow);
							}
							else
							{
								string insertRow = "new CodeItem{Code=\"" + code + "\", ShortDescription=\"\", LongDescription=\"\"},";
								sw.WriteLine(insertRow);
							}
						}
						catch
						{

						}
					}
				}
				catch
				{

				}

				sw.WriteLine("};");

				sw.Close();
			}

		}
		/// <summary>
		/// Generates the source of a static CategoryFiltering class listing the BuiltInCategory
		/// members that, in the given document, resolve to a model category allowing bound
		/// parameters. Members in ThingsWeCantUse are skipped before the document is queried. Any
		/// member whose GetCategory call throws or returns null is left out. The output path is
		/// fixed and the file is overwritten.
		/// </summary>
		public void CreateCategoryClass(Autodesk.Revit.DB.Document doc)
		{

			using (System.IO.StreamWriter sw = new System.IO.StreamWriter(@"C:\Dev\SimbaManage2023\ObvoLia\CategoryFiltering.cs"))
			{
				sw.WriteLine("using Autodesk.Revit.DB;");
				sw.WriteLine("using System;");
				sw.WriteLine("using System.Collections.Generic;");
				sw.WriteLine("");
				sw.WriteLine("namespace ObvoLia");
				sw.WriteLine("{");
				sw.WriteLine("");
				sw.WriteLine("public static class CategoryFiltering");
				sw.WriteLine("{");
				sw.WriteLine("public static List<BuiltInCategory> ValidCategories = new List<BuiltInCategory>()");
				sw.WriteLine("{");
				foreach (object i in System.Enum.GetValues(typeof(Autodesk.Revit.DB.BuiltInCategory)))
				{
					var cat = (Autodesk.Revit.DB.BuiltInCategory)i;
					// Each enum value is wrapped in an ElementId so it can be matched against the
					// list, whose entries are built both from enum members and from raw ids.
					if (ThingsWeCantUse.Contains(new Autodesk.Revit.DB.ElementId(cat)))
					{
						continue;
					}

					Autodesk.Revit.DB.Category category = null;
					try
					{
						// A throwing lookup is treated the same as a missing category: the member
						// is skipped.
						category = Autodesk.Revit.DB.Category.GetCategory(doc, cat);

					}
					catch (Exception)
					{
						continue;
					}

					if (category != null)
					{
						// Both conditions must hold, so non-model categories are dropped even when
						// they accept bound parameters.
						if (category.AllowsBoundParameters && category.CategoryType == Autodesk.Revit.DB.CategoryType.Model)
						{
							sw.WriteLine("BuiltInCategory." + cat.ToString() + ",");
						}
					}
				}
				sw.WriteLine("};");
				sw.WriteLine("}");
				sw.WriteLine("}");
				sw.Close();
			}
		}
		/// <summary>
		/// Reads rows whose first field is a whole number and writes them as CodeItem lines in
		/// numeric order, with the trimmed second field as ShortDescription. Rows with fewer than
		/// two fields, a non-numeric first field or an already-seen code are skipped, so the first
		/// occurrence wins. Codes are written back from the number, so 0123 becomes 123.
		/// </summary>
		public void MergeCodeItems(string fileToRead, string fileToWrite, string className)
		{
			var dict = new SortedDictionary<long, string>();
			using (System.IO.StreamWriter sw = new System.IO.StreamWriter(fileToWrite))
			{
				sw.WriteLine("private static List<CodeItem> " + className + " = new List<CodeItem>()");
				sw.WriteLine("{");

				var iso = System.Text.Encoding.GetEncoding(1252);

				var l_delimiter = ";";
				TextFieldParser MyReader = new Microsoft.VisualBasic.FileIO.TextFieldParser(fileToRead, iso)
				{
					TextFieldType = Microsoft.VisualBasic.FileIO.FieldType.Delimited, Delimiters = new string[] { l_delimiter }
				};
				try
				{
					while (!MyReader.EndOfData)
					{
						try
						{
							string[] line = MyReader.ReadFields();

							if (line.Count() < 2)
							{
								continue;
							}

							var code = Convert.ToInt64(line[0].Trim());
							var desc = line[1].Trim();

							// Add throws on a duplicate key, and the catch below turns that into
							// skipping the later row.
							dict.Add(code, desc);
						}
						catch
						{

						}
					}

					// Rows are written only after the whole file is read, so they come out in
					// numeric order: 200 before 1000, the reverse of a string sort.
					foreach (var pair in dict)
					{
						string insertRow = "new CodeItem{Code=\"" + pair.Key.ToString() + "\", ShortDescription=\"" + pair.Value + "\", LongDescription=\"\"},";
						sw.WriteLine(insertRow);
					}
				}
				catch
				{

				}

				sw.WriteLine("};");

				sw.Close();
			}
		}
		/// <summary>
		/// Works like MergeCodeItems, then adds every four-character NS3451 key not already read
		/// from the file. Entries from the file keep their own descriptions, and the standard only
		/// fills gaps. The merged set is written in numeric order.
		/// </summary>
		public void MergeStandards(string fileToRead, string fileToWrite, string className)
		{
			var dict = new SortedDictionary<long, string>();
			using (System.IO.StreamWriter sw = new System.IO.StreamWriter(fileToWrite))
			{
				sw.WriteLine("private static List<CodeItem> " + className + " = new List<CodeItem>()");
				sw.WriteLine("{");

				var iso = System.Text.Encoding.GetEncoding(1252);

				var l_delimiter = ";";
				TextFieldParser MyReader = new Microsoft.VisualBasic.FileIO.TextFieldParser(fileToRead, iso)
				{
					TextFieldType = Microsoft.VisualBasic.FileIO.FieldType.Delimited, Delimiters = new string[] { l_delimiter }
				};
				try
				{
					while (!MyReader.EndOfData)
					{
						try
						{
							string[] line = MyReader.ReadFields();

							if (line.Count() < 2)
							{
								continue;
							}

							var code = Convert.ToInt64(line[0].Trim());
							var desc = line[1].Trim();

							dict.Add(code, desc);
						}
						catch
						{

						}
					}

					// Each such key goes through Convert.ToInt64. If one is not numeric, the
					// exception reaches the outer catch, no CodeItem rows are written, and the
					// file holds only the header lines and the closing brace.
					var fourDigitCodes = NS3451Calculator.NS3451.Where(t => t.Key.Length == 4).ToList();
					foreach (var pair in fourDigitCodes)
					{
						var currentCode = Convert.ToInt64(pair.Key);
						if (!dict.ContainsKey(currentCode))
						{
							dict.Add(currentCode, pair.Value);
						}
					}

					foreach (var pair in dict)
					{
						string insertRow = "new CodeItem{Code=\"" + pair.Key.ToString() + "\", ShortDescription=\"" + pair.Value + "\", LongDescription=\"\"},";
						sw.WriteLine(insertRow);
					}
				}
				catch
				{

				}

				sw.WriteLine("};");

				sw.Close();
			}
		}
		/// <summary>
		/// Shows in a message box the three-character codes from the first field of a fixed
		/// semicolon-separated file that are not among the three-character codes of NS3451_2022.
		/// Codes of other lengths are ignored, and a code repeated in the file is listed once per
		/// occurrence. The parser is created outside the try, so a missing file throws to the
		/// caller; an empty result shows an empty box.
		/// </summary>
		public void KCS_SYSTEM_CHECK()
        {
			var fileToRead = @"C:\Users\jdoe\OneDrive - Telsatra\Dokumenter\02 Konsulent\CYMEZA\KCS_SYSTEMS.txt";

			var iso = System.Text.Encoding.GetEncoding(1252);
			var l_delimiter = ";";
			TextFieldParser MyReader = new TextFieldParser(fileToRead, iso)
			{
				TextFieldType = Microsoft.VisualBasic.FileIO.FieldType.Delimited,
				Delimiters = new string[] { l_delimiter }
			};

			var missingFromStandard = new List<string>();

			try
			{
				var fromFile = new List<string>();
				while (!MyReader.EndOfData)
				{
					try
					{
						var line = MyReader.ReadFields();

						if (line.Count() == 0)
						{
							continue;
						}

						var code = line[0].Trim();
						fromFile.Add(code);
					}
					catch
					{

					}
				}

				var standardCodes = NS3451Calculator.NS3451_2022.Where(t => t.Code.Length == 3).Select(t => t.Code).ToList();
				// Comparison is of trimmed strings with default equality, so 21A and 21a count as
				// different codes.
				foreach (var item in fromFile.Where(t => t.Length == 3).ToList())
				{
					if (!standardCodes.Contains(item))
					{
						missingFromStandard.Add(item);
					}
				}
			}
			catch (Exception)
			{

			}

			var showString = "";
			foreach (var item in missingFromStandard)
            {
				showString += item + System.Environment.NewLine;
            }
			MessageBox.Show(showString);
        }
		/// <summary>
		/// Runs the same check as KCS_SYSTEM_CHECK, but against the three-character keys of NS3457
		/// and with its own fixed input file.
		/// </summary>
		public void KCS_COMPONENT_CHECK()
		{
			var fileToRead = @"C:\Users\jdoe\OneDrive - Telsatra\Dokumenter\02 Konsulent\CYMEZA\KCS_COMPONENTS.txt";

			var iso = System.Text.Encoding.GetEncoding(1252);
			var l_delimiter = ";";
			TextFieldParser MyReader = new TextFieldParser(fileToRead, iso)
			{
				TextFieldType = Microsoft.VisualBasic.FileIO.FieldType.Delimited,
				Delimiters = new string[] { l_delimiter }
			};

			var missingFromStandard = new List<string>();

			try
			{
				var fromFile = new List<string>();
				while (!MyReader.EndOfData)
				{
					try
					{
						var line = MyReader.ReadFields();

						if (line.Count() == 0)
						{
							continue;
						}

						var code = line[0].Trim();
						fromFile.Add(code);
					}
					catch
					{

					}
				}

				var standardCodes = NS3457Calculator.NS3457.Where(t => t.Key.Length == 3).Select(t => t.Key).ToList();
				foreach (var item in fromFile.Where(t => t.Length == 3).ToList())
				{
					if (!standardCodes.Contains(item))
					{
						missingFromStandard.Add(item);
					}
				}
			}
			catch (Exception)
			{

			}

			var showString = "";
			foreach (var item in missingFromStandard)
			{
				showString += item + System.Environment.NewLine;
			}
			MessageBox.Show(showString);
		}

		/// <summary>
		/// Categories that CreateCategoryClass never writes, whatever the document reports. Entries
		/// are given either as BuiltInCategory members or as raw negative ids, and both forms are
		/// compared as ElementIds.
		/// </summary>
		private readonly List<Autodesk.Revit.DB.ElementId> ThingsWeCantUse = new List<Autodesk.Revit.DB.ElementId>
			{
				new Autodesk.Revit.DB.ElementId(-2000908L),
				new Autodesk.Revit.DB.ElementId(Autodesk.Revit.DB.BuiltInCategory.OST_Areas),
				new Autodesk.Revit.DB.ElementId(Autodesk.Revit.DB.BuiltInCategory.OST_RvtLinks),
				new Autodesk.Revit.DB.ElementId(-2000996L),
				new Autodesk.Revit.DB.ElementId(Autodesk.Revit.DB.BuiltInCategory.OST_Materials),
				new Autodesk.Revit.DB.ElementId(Autodesk.Revit.DB.BuiltInCategory.OST_ProjectInformation),
				new Autodesk.Revit.DB.ElementId(Autodesk.Revit.DB.BuiltInCategory.OST_HVAC_Zones),
				new Autodesk.Revit.DB.ElementId(Autodesk.Revit.DB.BuiltInCategory.OST_Sheets),
				new Autodesk.Revit.DB.ElementId(Autodesk.Revit.DB.BuiltInCategory.OST_CurtainWallPanels),
				new Autodesk.Revit.DB.ElementId(-2000930L),
				new Autodesk.Revit.DB.ElementId(Autodesk.Revit.DB.BuiltInCategory.OST_DetailComponents),
				new Autodesk.Revit.DB.ElementId(-2008063L),
				new Autodesk.Revit.DB.ElementId(-2008070L),
				new Autodesk.Revit.DB.ElementId(-2008123L),
				new Autodesk.Revit.DB.ElementId(-2008122L),
				new Autodesk.Revit.DB.ElementId(-2000911L),
				new Autodesk.Revit.DB.ElementId(-2003417L),
				new Autodesk.Revit.DB.ElementId(-2003414L),
				new Autodesk.Revit.DB.ElementId(Autodesk.Revit.DB.BuiltInCategory.OST_Rooms),
				new Autodesk.Revit.DB.ElementId(Autodesk.Revit.DB.BuiltInCategory.OST_MEPSpaces),
				new Autodesk.Revit.DB.ElementId(-2008185L),
				new Autodesk.Revit.DB.ElementId(-2003418L),
				new Autodesk.Revit.DB.ElementId(Autodesk.Revit.DB.BuiltInCategory.OST_Mass),
				new Autodesk.Revit.DB.ElementId(-2000833L),
				new Autodesk.Revit.DB.ElementId(-2009037L),
				new Autodesk.Revit.DB.ElementId(-2001268L),
				new Autodesk.Revit.DB.ElementId(-2001265L),
				new Autodesk.Revit.DB.ElementId(-2009013L),
				new Autodesk.Revit.DB.ElementId(-2001339L),
				new Autodesk.Revit.DB.ElementId(Autodesk.Revit.DB.BuiltInCategory.OST_Levels)
			};
	}
}
