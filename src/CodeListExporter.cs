/*
 * Exports the classification code tables held in CodeItemQueries and CodeItemQueries2 to
 * semicolon-delimited Windows-1252 files, converts semicolon lists into
 * UserLevelComponent/CodeStyle markup, and checks three-character codes from a CSV against those
 * tables. Each exporter checks only that the target folder exists, then writes the whole file in
 * one pass, overwriting any existing file. The numbered exports restart at 101 for each new first
 * character. The hierarchical exports write the one-character roots first, then each longer code
 * with its parent, which is the code less its last character. The Revit document is used only by
 * WriteBuiltInCategoryReport, which filters built-in categories through excludedCategories.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows;
using ObvoLia;

/// <summary>
/// Keeps no per-call state; each method opens and closes its own files, so the methods can be
/// called in any order.
/// </summary>
internal class CodeListExporter
{
    /// <summary>
    /// Categories that WriteBuiltInCategoryReport leaves out even when they are model categories
    /// that allow bound parameters. Entries are matched with Contains against new ElementId(categ),
    /// so a value is skipped whether it is listed by name or as a cast integer.
    /// </summary>
    readonly List<ElementId> excludedCategories = new List<ElementId>
    { 
        new ElementId((BuiltInCategory)(-2000908)),
        new ElementId(BuiltInCategory.OST_Areas),
        new ElementId(BuiltInCategory.OST_RvtLinks),
        new ElementId((BuiltInCategory)(-2000996)),
        new ElementId(BuiltInCategory.OST_Materials),
        new ElementId(BuiltInCategory.OST_ProjectInformation),
        new ElementId(BuiltInCategory.OST_HVAC_Zones),
        new ElementId(BuiltInCategory.OST_Sheets),
        new ElementId(BuiltInCategory.OST_CurtainWallPanels),
        new ElementId((BuiltInCategory)(-2000930)),
        new ElementId(BuiltInCategory.OST_DetailComponents),
        new ElementId((BuiltInCategory)(-2008063)),
        new ElementId((BuiltInCategory)(-2008070)),
        new ElementId((BuiltInCategory)(-2008123)),
        new ElementId((BuiltInCategory)(-2008122)),
        new ElementId((BuiltInCategory)(-2000911)),
        new ElementId((BuiltInCategory)(-2003417)),
        new ElementId((BuiltInCategory)(-2003414)),
        new ElementId(BuiltInCategory.OST_Rooms),
        new ElementId(BuiltInCategory.OST_MEPSpaces),
        new ElementId((BuiltInCategory)(-2008185)),
        new ElementId((BuiltInCategory)(-2003418)),
        new ElementId(BuiltInCategory.OST_Mass),
        new ElementId((BuiltInCategory)(-2000833)),
        new ElementId((BuiltInCategory)(-2009037)),
        new ElementId((BuiltInCategory)(-2001268)),
        new ElementId((BuiltInCategory)(-2001265)),
        new ElementId((BuiltInCategory)(-2009013)),
        new ElementId((BuiltInCategory)(-2001339)),
        new ElementId(BuiltInCategory.OST_Levels)
    };
    /// <summary>
    /// Writes each code of familyCodeItems as code;number. The number starts at 101 and restarts at
    /// 101 whenever the first character changes, e.g. sorted codes A1, A2, B1 give A1;101, A2;102,
    /// B1;101. Nothing is written if the folder of path does not exist.
    /// </summary>
    public void WriteSortedCodeIndex(string path)
    {
        var directory = Path.GetDirectoryName(path);
        if (System.IO.Directory.Exists(directory) == false)
            return;

        // ToDictionary throws ArgumentException if two items share a Code, so codes must be
        // unique. The description is collected but only the key is written.
        var dict = CodeItemQueries.familyCodeItems.ToDictionary(i => i.Code, i => i.ShortDescription);

        // Sorting by key groups the codes by first character, which the per-letter numbering
        // relies on. With unsorted input, a letter that came back would restart at 101 and repeat
        // numbers.
        var sortedCodes = new SortedDictionary<string, string>(dict);
        // The separator placed between code and number comes from
        // StaticMethods.UserLocalCodePage5Semicolon.
        var delimiter = StaticMethods.UserLocalCodePage5Semicolon();
        var encoding = Encoding.GetEncoding(1252);
        // First() throws InvalidOperationException when familyCodeItems is empty, before the file
        // is created. The first key's first character seeds prev, so the first code starts at 101
        // without a reset.
        var prev = sortedCodes.First().Key[0];
        using (StreamWriter sw = new StreamWriter(path, false, encoding))
        {
            int number = 101;
            for (int i = 0; i < sortedCodes.Count(); i++)
            {
                var kvp = sortedCodes.ElementAt(i);
                var name = kvp.Key.Trim();
                // The letter comparison runs before the length check below, so a one-character
                // code still resets the counter for its letter.
                if (prev != name[0])
                {
                    prev = name[0];
                    number = 101;
                }

                if (name.Length < 2)
                    continue;

                sw.WriteLine($"{name}{delimiter}{number}");
                number++;
            }
            sw.Close();
        }
    }

    /// <summary>
    /// Uses the same per-letter numbering as WriteSortedCodeIndex, but over the keys of
    /// CodeItemQueries2.ComponentSystemMap in the map's own enumeration order, with no sorting
    /// here. If that order does not group keys by first character, a letter seen again restarts at
    /// 101.
    /// </summary>
    public void WriteNumberedLookupFile(string path)
    {
        var directory = Path.GetDirectoryName(path);
        if (System.IO.Directory.Exists(directory) == false)
            return;
        var delimiter = StaticMethods.UserLocalCodePage5Semicolon();
        var encoding = Encoding.GetEncoding(1252);

        using (StreamWriter sw = new StreamWriter(path, false, encoding))
        {
            int number = 101;
            // First() runs after the StreamWriter has opened, so an empty map throws and leaves an
            // empty file at path.
            var prev = CodeItemQueries2.ComponentSystemMap.First().Key[0];
            for (int i = 0; i < CodeItemQueries2.ComponentSystemMap.Count; i++)
            {
                var kvp = CodeItemQueries2.ComponentSystemMap.ElementAt(i);
                var name = kvp.Key.Trim();

                // Here short keys are skipped before the letter comparison, so they never move
                // prev or reset the counter.
                if (name.Length < 2)
                    continue;

                if (name[0] != prev)
                {
                    number = 101;
                    prev = name[0];
                }

                sw.WriteLine($"{name}{delimiter}{number}");
                number++;

            }
            sw.Close();
        }
    }
    /// <summary>
    /// Writes each familyCodeItems code as code;description;level;-1. The level is the 1-based
    /// position of the code's length in the list of distinct lengths, taken in the order they first
    /// appear among the sorted keys. For keys A, AB, ABC, B the lengths list is [1, 2, 3], so A and
    /// B get 1, AB gets 2 and ABC gets 3. The last column is always -1.
    /// </summary>
    public void WriteCodeIndexWithLevels(string path)
    {
        var directory = Path.GetDirectoryName(path);
        if (System.IO.Directory.Exists(directory) == false)
            return;

        var dict = CodeItemQueries.familyCodeItems.ToDictionary(i => i.Code, i => i.ShortDescription);

        var sortedCodes = new SortedDictionary<string, string>(dict);

        var delimiter = StaticMethods.UserLocalCodePage5Semicolon();

        var encoding = Encoding.GetEncoding(1252);
        using (StreamWriter sw = new StreamWriter(path, false, encoding))
        {

            // Distinct keeps first-seen order, so the levels depend on key order: if the first
            // sorted key were two characters long, length 2 would become level 1.
            List<int> codeLengths = sortedCodes.Keys.Select(x => x.Length).Distinct().ToList();

            foreach (KeyValuePair<string, string> kvp in sortedCodes)
            {
                // IndexOf cannot return -1 here because every key length is in codeLengths, so ID
                // is always at least 1.
                var ID = (codeLengths.IndexOf(kvp.Key.Length) + 1);
                var P = -1;
                IList<string> strList = new List<string> { kvp.Key, kvp.Value, ID.ToString(), P.ToString() };

                // Descriptions are joined as they are, without quoting, so a description that
                // contains the delimiter adds a column.
                var csvline = String.Join(delimiter, strList);

                sw.WriteLine(csvline);
            }
            sw.Close();
        }
    }
    /// <summary>
    /// Writes the one-character keys of ComponentSystemMap as key;value. Then, group by group, it
    /// writes each longer key starting with that character as key;value;parent, e.g. A12 gets
    /// parent A1. Keys whose first character has no one-character entry are not written, and the
    /// parent is not checked against the map.
    /// </summary>
    public void WriteHierarchicalLookup(string path)
    {
        var directory = Path.GetDirectoryName(path);
        if (System.IO.Directory.Exists(directory) == false)
            return;
        var delimiter = StaticMethods.UserLocalCodePage5Semicolon();
        var encoding = Encoding.GetEncoding(1252);
        using (StreamWriter sw = new StreamWriter(path, false, encoding))
        {
            // topLevel is a deferred query enumerated twice, once for the root lines and once for
            // the groups, so all roots come before all children.
            var topLevel = CodeItemQueries2.ComponentSystemMap.Where(i => i.Key.Length == 1);

            foreach (KeyValuePair<string, string> kvp in topLevel)
            {
                sw.WriteLine($"{kvp.Key}{delimiter}{kvp.Value}");
            }

            foreach (KeyValuePair<string, string> group in topLevel)
            {
                // A one-character prefix matches by first character. The group's own key also
                // matches and is skipped below.
                var groupEntries = CodeItemQueries2.ComponentSystemMap.Where(i => i.Key.StartsWith(group.Key));
                for (int i = 0; i < groupEntries.Count(); i++)
                {
                    var kvp = groupEntries.ElementAt(i);
                    if (kvp.Key.Length == 1)
                        continue;
                    // Remove drops only the last character, so the parent of a three-character key
                    // is its two-character prefix, not the group root.
                    var parent = kvp.Key.Remove(kvp.Key.Length - 1, 1);
                    sw.WriteLine($"{kvp.Key}{delimiter}{kvp.Value}{delimiter}{parent}");

                }

            }
            sw.Close();
        }
    }
    /// <summary>
    /// Uses the same layout and rules as WriteHierarchicalLookup, but reads from
    /// CodeItemQueries2.ClassificationMap.
    /// </summary>
    public void WriteHierarchicalCodeLookup(string path)
    {
        var directory = Path.GetDirectoryName(path);
        if (System.IO.Directory.Exists(directory) == false)
            return;
        var delimiter = StaticMethods.UserLocalCodePage5Semicolon();
        var encoding = Encoding.GetEncoding(1252);
        using (StreamWriter sw = new StreamWriter(path, false, encoding))
        {
            var topLevel = CodeItemQueries2.ClassificationMap.Where(i => i.Key.Length == 1);

            foreach (KeyValuePair<string, string> kvp in topLevel)
            {
                sw.WriteLine($"{kvp.Key}{delimiter}{kvp.Value}");
            }

            foreach (KeyValuePair<string, string> group in topLevel)
            {
                var groupEntries = CodeItemQueries2.ClassificationMap.Where(i => i.Key.StartsWith(group.Key));
                for (int i = 0; i < groupEntries.Count(); i++)
                {
                    var kvp = groupEntries.ElementAt(i);
                    if (kvp.Key.Length == 1)
                        continue;
                    var parent = kvp.Key.Remove(kvp.Key.Length - 1, 1);
                    sw.WriteLine($"{kvp.Key}{delimiter}{kvp.Value}{delimiter}{parent}");

                }

            }
            sw.Close();
        }
    }
    /// <summary>
    /// Reads the same ComponentSystemMap and writes the same layout as WriteHierarchicalLookup:
    /// root lines first, then key;value;parent lines.
    /// </summary>
    public void WriteHierarchicalLookupWithTail(string path)
    {
        var directory = Path.GetDirectoryName(path);
        if (System.IO.Directory.Exists(directory) == false)
            return;
        var delimiter = StaticMethods.UserLocalCodePage5Semicolon();
        var encoding = Encoding.GetEncoding(1252);
        using (StreamWriter sw = new StreamWriter(path, false, encoding))
        {
            var topLevel = CodeItemQueries2.ComponentSystemMap.Where(i => i.Key.Length == 1);

            foreach (KeyValuePair<string, string> kvp in topLevel)
            {
                sw.WriteLine($"{kvp.Key}{delimiter}{kvp.Value}");
            }

            foreach (KeyValuePair<string, string> group in topLevel)
            {
                var groupEntries = CodeItemQueries2.ComponentSystemMap.Where(i => i.Key.StartsWith(group.Key));
                for (int i = 0; i < groupEntries.Count(); i++)
                {
                    var kvp = groupEntries.ElementAt(i);
                    if (kvp.Key.Length == 1)
                        continue;
                    var parent = kvp.Key.Remove(kvp.Key.Length - 1, 1);
                    sw.WriteLine($"{kvp.Key}{delimiter}{kvp.Value}{delimiter}{parent}");

                }

            }
            sw.Close();
        }
    }
    /// <summary>
    /// Turns a semicolon-separated file, read as code page 1252, into a UserLevelComponent named
    /// projectName with one CodeStyle line per input line. The first field becomes Num and the
    /// escaped second field becomes Text, e.g. 101;Pipes &amp; fittings gives Num="101" Text="Pipes
    /// &amp;amp; fittings". Lines keep input order and are neither sorted nor deduplicated.
    /// </summary>
    public void ConvertSemicolonListToLines(string source, string target, string projectName)
    {
        // The output uses StreamWriter's default UTF-8 encoding while the input is read as 1252.
        // The file is created before the source is opened, so a missing source still leaves the
        // two opening tags behind.
        using (System.IO.StreamWriter file = new System.IO.StreamWriter(target))
        {
            // projectName and Num go into attributes as given. Only Text passes through
            // SecurityElement.Escape, which replaces <, >, &, " and '.
            file.WriteLine("<UserLevelComponent Name=\"" + projectName + "\">");
            file.WriteLine("<Description>");

            var delimiter = ';';
            var encoding = Encoding.GetEncoding(1252);

            using (Microsoft.VisualBasic.FileIO.TextFieldParser parser = new Microsoft.VisualBasic.FileIO.TextFieldParser(source, encoding))
            {
                parser.TextFieldType = Microsoft.VisualBasic.FileIO.FieldType.Delimited;
                parser.Delimiters = new string[] { delimiter.ToString() };

                // The outer catch ends reading on any other failure, but the closing tags are
                // still written because they follow the parser's using block.
                try
                {
                    while (!parser.EndOfData)
                    {
                        // A line that ReadFields cannot parse, such as one with an unbalanced
                        // quote, throws MalformedLineException. The empty catch drops it and
                        // reading goes on with the next line.
                        try
                        {
                            string[] fields = parser.ReadFields();
                            if (fields.Count() < 1)
                                continue;

                            var Num = fields[0].Trim();

                            // Text is taken from the second field whenever the line has one.
                            if (fields.Count() > 1)
                            {
                                var text = System.Security.SecurityElement.Escape(fields[1].Trim());
                                var line = "<CodeStyle Num=\"" + Num + "\" DataType=\"1\" Size=\"0\" Text=\"" + text + "\"></CodeStyle>";
                                file.WriteLine(line);
                            }
                            else
                            {
                                var line = "<CodeStyle Num=\"" + Num + "\" DataType=\"1\" Size=\"0\" Text=\"\"></CodeStyle>";
                                file.WriteLine(line);
                            }
                        }
                        catch { }
                        
                    }
                }
                catch { }
                
            }
            file.WriteLine("</Description>");
            file.WriteLine("</UserLevelComponent>");

            file.Close();
        }
    }
    /// <summary>
    /// Performs the same conversion as ConvertSemicolonListToLines, with the same parsing, the same
    /// CodeStyle format and the same handling of short or unreadable lines.
    /// </summary>
    public void ConvertSemicolonListToCodes(string source, string target, string projectName)
    {
        using (System.IO.StreamWriter file = new System.IO.StreamWriter(target))
        {
            file.WriteLine("<UserLevelComponent Name=\"" + projectName + "\">");
            file.WriteLine("<Description>");


            var delimiter = ';';
            var encoding = Encoding.GetEncoding(1252);

            using (Microsoft.VisualBasic.FileIO.TextFieldParser parser = new Microsoft.VisualBasic.FileIO.TextFieldParser(source, encoding))
            {
                parser.TextFieldType = Microsoft.VisualBasic.FileIO.FieldType.Delimited;
                parser.Delimiters = new string[] { delimiter.ToString() };

                try
                {
                    while (!parser.EndOfData)
                    {
                        try
                        {
                            string[] fields = parser.ReadFields();
                            if (fields.Count() < 1)
                                continue;

                            var Num = fields[0].Trim();

                            if (fields.Count() > 1)
                            {
                                var text = System.Security.SecurityElement.Escape(fields[1].Trim());
                                var line = "<CodeStyle Num=\"" + Num + "\" DataType=\"1\" Size=\"0\" Text=\"" + text + "\"></CodeStyle>";
                                file.WriteLine(line);
                            }
                            else
                            {
                                var line = "<CodeStyle Num=\"" + Num + "\" DataType=\"1\" Size=\"0\" Text=\"\"></CodeStyle>";
                                file.WriteLine(line);
                            }
                        }
                        catch { }
                        
                    }
                }
                catch { }
                
            }
            file.WriteLine("</Description>");
            file.WriteLine("</UserLevelComponent>");

            file.Close();
        }
    }
    /// <summary>
    /// Writes a template to a fixed path listing each built-in category that exists in doc, is a
    /// model category, allows bound parameters and is not in excludedCategories. Each gets one
    /// empty CodeStyle line with the enum name in a trailing XML comment. A header comment block
    /// and an extra outer Description element wrap the UserLevelComponent.
    /// </summary>
    public void WriteBuiltInCategoryReport(Document doc)
    {
        string path = "c:\\temp\\bsub_Classic_Mechanical.xml";

        using (System.IO.StreamWriter file = new System.IO.StreamWriter(path))
        {
            file.WriteLine("<!--");
            file.WriteLine("################################# COMPONENT LEVEL CODES ########################################");
            file.WriteLine("###Component -level codes can be used for filtration, grouping and other.###");
            file.WriteLine();

            file.WriteLine("############################## CONTENT SDIAWDDLE: Default  #####################################");
            file.WriteLine("-->");
            file.WriteLine("<Description>");
            file.WriteLine();

            file.WriteLine("<UserLevelComponent Name=\"bsub_Classic_Mechanical\">");
            file.WriteLine("<Description>");

            // Enum.GetValues returns every BuiltInCategory member, including ones the document
            // does not hold; the checks below filter those out.
            var names = Enum.GetValues(typeof(BuiltInCategory));
            foreach (BuiltInCategory categ in names)
            {
                if (excludedCategories.Contains(new ElementId(categ)))
                    continue;

                Category cat = null;
                // An exception from GetCategory skips that value, the same way a null result does
                // below.
                try
                {
                    cat = Category.GetCategory(doc, categ);
                }
                catch
                {
                    continue;
                }
                if (cat == null)
                    continue;
                if (cat.AllowsBoundParameters == false)
                    continue;
                if (cat.CategoryType != CategoryType.Model)
                    continue;

                // Num and Text are left empty to be filled in by hand. categ.ToString() gives the
                // enum member name, or the number for a value that has no name.
                file.WriteLine("<CodeStyle Num=\"\" DataType=\"1\" Size=\"0\" Text=\"\"></CodeStyle> <!--" + categ.ToString() + "-->");

            }
            file.WriteLine("</Description>");
            file.WriteLine("</UserLevelComponent>");
            file.WriteLine("</Description>");

            file.Close();
        }
    }
    /// <summary>
    /// Reads number;text pairs, keeps the first text for each integer key and writes them as
    /// CodeStyle lines in ascending numeric order. For example, 9;B and 10;A come out as 9 then 10,
    /// unlike a string sort. Lines with fewer than two fields or an unparseable number are skipped.
    /// </summary>
    public void WriteSortedIntKeyFile(string source, string target, string projectName)
    {
        var entries = new SortedDictionary<int, string>();
        using (System.IO.StreamWriter file = new System.IO.StreamWriter(target))
        {
            file.WriteLine("<UserLevelComponent Name=\"" + projectName + "\">");
            file.WriteLine("<Description>");


            var delimiter = ';';
            var encoding = Encoding.GetEncoding(1252);

            using (Microsoft.VisualBasic.FileIO.TextFieldParser parser = new Microsoft.VisualBasic.FileIO.TextFieldParser(source, encoding))
            {
                parser.TextFieldType = Microsoft.VisualBasic.FileIO.FieldType.Delimited;
                parser.Delimiters = new string[] { delimiter.ToString() };

                try
                {
                    while (!parser.EndOfData)
                    {
                        try
                        {
                            string[] fields = parser.ReadFields();
                            if (fields.Count() < 2)
                                continue;

                            var numberText = fields[0].Trim();
                            // A non-numeric or out-of-range first field throws here and the catch
                            // drops the line. Leading zeros vanish, so 0101 and 101 are the same
                            // key.
                            var key = Convert.ToInt32(numberText);
                            var text = fields[1].Trim();

                            // Add throws on a repeated key, so the first line with a given number
                            // wins and later ones are dropped without notice.
                            entries.Add(key, text);

                        }
                        catch { }
                        

                    }
                    // Writing waits until the whole source is read, so the output follows key
                    // order rather than input order. It sits inside the outer try, so a failure
                    // here leaves a partial list before the closing tags.
                    foreach (var item in entries)
                    {
                        var line = "<CodeStyle Num=\"" + item.Key.ToString() + "\" DataType=\"1\" Size=\"0\" Text=\"" + System.Security.SecurityElement.Escape(item.Value) + "\"></CodeStyle>";
                        file.WriteLine(line);
                    }
                }
                catch { }
            }
            file.WriteLine("</Description>");
            file.WriteLine("</UserLevelComponent>");

            file.Close();
        }
    }
    /// <summary>
    /// Works like WriteSortedIntKeyFile, then adds the four-character keys of
    /// CodeItemQueries.CategoryClassMap as integers before writing, so both sources appear in one
    /// numerically sorted list. Where a number exists in both, the file's text is kept and the
    /// clash is written to debug output.
    /// </summary>
    public void WriteMergedSortedIntKeyFile(string source, string target,string projectName)
    {
        var entries = new SortedDictionary<int, string>();
        using (System.IO.StreamWriter file = new System.IO.StreamWriter(target))
        {
            file.WriteLine("<UserLevelComponent Name=\"" + projectName + "\">");
            file.WriteLine("<Description>");

            var delimiter = ';';
            var encoding = Encoding.GetEncoding(1252);

            using (Microsoft.VisualBasic.FileIO.TextFieldParser parser = new Microsoft.VisualBasic.FileIO.TextFieldParser(source, encoding))
            {
                parser.TextFieldType = Microsoft.VisualBasic.FileIO.FieldType.Delimited;
                parser.Delimiters = new string[] { delimiter.ToString() };

                try
                {
                    while (!parser.EndOfData)
                    {
                        try
                        {
                            string[] fields = parser.ReadFields();
                            if (fields.Count() < 2)
                                continue;

                            var numberText = fields[0].Trim();
                            var key = Convert.ToInt32(numberText);
                            var text = fields[1].Trim();

                            entries.Add(key, text);

                        }
                        catch { }
                        
                        
                    }

                    // Only keys of exactly four characters are merged. A key such as 0123 converts
                    // to 123 and can clash with a three-digit number from the file.
                    var list = CodeItemQueries.CategoryClassMap.Where(j => j.Key.Length == 4).ToList();

                    foreach (var item in list)
                    {
                        // A non-numeric four-character key throws here, outside the per-line
                        // catch. The outer catch then skips the rest of the merge and the whole
                        // write loop, leaving only the opening and closing tags.
                        var ikey = Convert.ToInt32(item.Key);
                        if (!entries.ContainsKey(ikey))
                            entries.Add(ikey, item.Value);
                        else
                            System.Diagnostics.Debug.WriteLine(item.Key + " nameykonflickt " + item.Value);
                    }

                    foreach (var item in entries)
                    {
                        var line = "<CodeStyle Num=\"" + item.Key.ToString() + "\" DataType=\"1\" Size=\"0\" Text=\"" + System.Security.SecurityElement.Escape(item.Value) + "\"></CodeStyle>";
                        file.WriteLine(line);
                    }
                }
                catch { }
            }
            file.WriteLine("</Description>");
            file.WriteLine("</UserLevelComponent>");

            file.Close();
        }
    }
    /// <summary>
    /// Reads the first field of each line of a fixed CSV and keeps those exactly three characters
    /// long. It shows in a message box, one per line, each of them that is not a three-character
    /// Code in CodeItemQueries.typeCodeItems. Codes repeated in the file are listed as often as
    /// they occur, and an empty box means all were found.
    /// </summary>
    public void ShowMissingThreeCharCodes()
    {
        var path = "c:\\temp\\bktop_mo_ftp_level3.csv";
        var encoding = Encoding.GetEncoding(1252);
        var delimiter = ';';
        var delimiterstr = delimiter.ToString();
        // The parser is created outside the try, so a missing file throws to the caller and no box
        // is shown.
        using (Microsoft.VisualBasic.FileIO.TextFieldParser parser = new Microsoft.VisualBasic.FileIO.TextFieldParser(path, encoding))
        {
            parser.TextFieldType = Microsoft.VisualBasic.FileIO.FieldType.Delimited;
            parser.Delimiters = new string[] { delimiterstr };

            var list = new List<string>();
            try
            {
                var source = new List<string>();
                while (!parser.EndOfData)
                {
                    try
                    {
                        string[] fields = parser.ReadFields();
                        if (fields.Count() == 0)
                            continue;

                        var key = fields[0].Trim();

                        source.Add(key);
                    }
                    catch { }
                }

                var target = CodeItemQueries.typeCodeItems.Where(i => i.Code.Length == 3).Select(i => i.Code).ToList();

                // The length is checked after Trim, so a padded three-character value still
                // counts.
                var threeCharCodes = source.Where(i => i.Length == 3).ToList();

                foreach (var item in threeCharCodes)
                {
                    // The message lists missing codes in the order they appear in the file.
                    if (target.Contains(item) == false)
                        list.Add(item);
                }
            }
            catch (Exception ex)
            {
                // An error after the read loop is only printed to debug output; the box still
                // shows whatever was collected before it.
                System.Diagnostics.Debug.Print(ex.Message);
            }
            string res = "";

            foreach (var item in list)
            {
                res = res + item + Environment.NewLine;
            }
            MessageBox.Show(res);
        }
    }
    /// <summary>
    /// Runs the same check as ShowMissingThreeCharCodes on another fixed CSV, comparing against the
    /// three-character keys of CodeItemQueries2.ComponentSystemMap.
    /// </summary>
    public void ShowMissingThreeCharKeys()
    {
        var path = "c:\\temp\\bktop_mo_ftp_erp_rev.csv";
        var encoding = Encoding.GetEncoding(1252);
        var delimiter = ';';
        var delimiterstr = delimiter.ToString();
        using (Microsoft.VisualBasic.FileIO.TextFieldParser parser = new Microsoft.VisualBasic.FileIO.TextFieldParser(path, encoding))
        {
            parser.TextFieldType = Microsoft.VisualBasic.FileIO.FieldType.Delimited;
            parser.Delimiters = new string[] { delimiterstr };

            var list = new List<string>();
            try
            {
                var source = new List<string>();
                while (!parser.EndOfData)
                {
                    try
                    {
                        string[] fields = parser.ReadFields();
                        if (fields.Count() == 0)
                            continue;

                        var key = fields[0].Trim();

                        source.Add(key);
                    }
                    catch { }
                }

                // Map keys are compared as they are while file values are trimmed, so a map key
                // with surrounding spaces never matches.
                var target = CodeItemQueries2.ComponentSystemMap.Where(i => i.Key.Length == 3).Select(i => i.Key).ToList();

                var threeCharCodes = source.Where(i => i.Length == 3).ToList();

                foreach (var item in threeCharCodes)
                {
                    if (target.Contains(item) == false)
                        list.Add(item);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.Print(ex.Message);
            }
            string res = "";

            foreach (var item in list)
            {
                res = res + item + Environment.NewLine;
            }
            MessageBox.Show(res);
        }
    }


}
