/*
 * Moves codification values between a Revit model and delimited text files, and shows imported
 * values in a DataGridView before writing them onto elements. Export collects the schedule's
 * usable fields, then writes a header (marker cell plus headings) and one row per element keyed by
 * its IFC GUID. Import checks the marker and headings, maps each row to a CodeStructure, and
 * matches column 0 to a model element through a lazily built IFC GUID dictionary. The header keys
 * and structures it returns fit FillGrid's tabKeys and codeStructs. WriteToElements then sets
 * shared parameters inside one transaction. The GUID dictionary, its duplicate list and Id_Error
 * persist for the whole instance.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using System.Collections.Generic;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Microsoft.VisualBasic.FileIO;
using ObvoLia;

internal partial class ScheduleSyncer
{

    private Document Doc { get; set; }

    #region Dictionaries

    /// <summary>
    /// Cache behind TakeData_Dic; null until first read.
    /// </summary>
    private Dictionary<string, Element> take_data = null;
    /// <summary>
    /// IFC GUID to element for the model, built on first access and then reused for the life of
    /// this instance. Elements added or renumbered after that first read are not seen.
    /// </summary>
    private Dictionary<string, Element> TakeData_Dic
    {
        get
        {
            if (this.take_data == null)
            {
                this.take_data = TakeData_Dic_Fct(Doc);
            }
            return this.take_data;
        }
    }
    /// <summary>
    /// Backing field for TakeData_Dic_Error. The constructor sets it before any lookup, because
    /// TakeData_Dic_Fct writes into it.
    /// </summary>
    private Dictionary<string, List<string>> takedata_dic;
    /// <summary>
    /// GUIDs shared by more than one element, each mapped to the names of the second and later
    /// elements. The first element for a GUID is only in TakeData_Dic, not in this list.
    /// </summary>
    private Dictionary<string, List<string>> TakeData_Dic_Error
    {
        get { return this.takedata_dic; }
        set { this.takedata_dic = value; }
    }

    #endregion

    /// <summary>
    /// Marker expected, upper-cased, in the first header cell of an import file and written as the
    /// first header cell on export. KnownKey also reads it as the id column heading.
    /// </summary>
    private readonly String LandeTroCode = StringLookup.crr(30259);
    /// <summary>
    /// Applied to the first cell of rows whose CodeStructure found no model element.
    /// </summary>
    private readonly DataGridViewCellStyle missingStyle = new DataGridViewCellStyle() { Alignment = DataGridViewContentAlignment.MiddleLeft, BackColor = System.Drawing.Color.PaleVioletRed };
    /// <summary>
    /// Set by GetCodeStructure when a row's id matches a GUID listed in TakeData_Dic_Error. Nothing
    /// here clears it, so once true it stays true for later imports on the same instance.
    /// </summary>
    private bool Id_Error { get; set; } = false;

    /// <summary>
    /// Heading groups checked by ValidHeaderKeys. Any one heading from a group present in the grid
    /// enables writing that whole group in SetString.
    /// </summary>
    private List<String> priSysKeys = new List<String>() { PropertyId.RefPriSysClass.ToString(), PropertyId.RefPriSysNo1.ToString(), PropertyId.RefPriSysNo2.ToString() };
    private List<String> compKeys = new List<String>() { PropertyId.RefCompClass.ToString(), PropertyId.RefCompTypeNo1.ToString(), PropertyId.RefCompTypeNo2.ToString() };
    private List<String> occKeys = new List<String>() { PropertyId.RefCompOccNo.ToString() };

    public ScheduleSyncer(Document doc)
    {
        this.Doc = doc;
        this.TakeData_Dic_Error = new Dictionary<string, List<string>>();
    }

    //Import
    public void FillGrid(DataGridView dataGrid, List<string> tabKeys, IEnumerable<CodeStructure> codeStructs)
    {
        DataGridViewRowCollection rows = dataGrid.Rows;

        rows.Clear();

        #region Columns Header

        DataGridViewColumnCollection coll = dataGrid.Columns;

        coll.Clear();

        foreach (String k in tabKeys) dataGrid.Columns.Add(k, k);

        #endregion

        #region Rows from Data

        for (int i = 0; i < codeStructs.Count(); i++)
        {
            CodeStructure codeStruct = codeStructs.ElementAt(i);
            this.AddRowFromTemplate(dataGrid, tabKeys, codeStruct);
        }

        #endregion

        dataGrid.Refresh();
    }
    /// <summary>
    /// Rows whose structure has no element get missingStyle on cell 0, so unmatched ids stand out
    /// before writing.
    /// </summary>
    private void AddRowFromTemplate(DataGridView dataGrid, List<String> tabKeys, CodeStructure codeStruct)
    {
        DataGridViewRow row = GetRowFromTemplate(dataGrid, tabKeys, codeStruct);
        if (codeStruct.Element == null) { row.Cells[0].Style = missingStyle; }
        dataGrid.Rows.Add(row);
    }
    private DataGridViewRow GetRowFromTemplate(DataGridView dataGrid, List<String> tabKeys, CodeStructure codeStruct)
    {
        String[] cells = new String[tabKeys.Count];

        for (int i = 0; i < tabKeys.Count(); i++) cells[i] = GetValue(tabKeys[i], codeStruct);

        // The CodeStructure rides on the row's Tag; WriteToElements reads it back from there
        // rather than from the cell text.
        DataGridViewRow row = new DataGridViewRow() { Tag = codeStruct };
        row.CreateCells(dataGrid, cells);

        return row;
    }
    /// <summary>
    /// Maps a column key to the matching CodeStructure property, ignoring case. The id key is
    /// ParameterNames[0], the same string KnownKey returns for the marker column, so that column
    /// shows SortId. Keys that match nothing give an empty cell.
    /// </summary>
    private String GetValue(string tabKey, CodeStructure codeStruct)
    {
        if (tabKey.ToLower() == IfcSharedParameters.ParameterNames[0].ToLower()) return codeStruct.SortId;
        else if (tabKey.Equals(PropertyId.RefPriSysLoc.ToString(), StringComparison.InvariantCultureIgnoreCase)) return codeStruct.RefPriSysLoc;
        else if (tabKey.Equals(PropertyId.RefPriSysComp.ToString(), StringComparison.InvariantCultureIgnoreCase)) return codeStruct.RefPriSysComp;
        else if (tabKey.Equals(PropertyId.RefPriSysClass.ToString(), StringComparison.InvariantCultureIgnoreCase)) return codeStruct.RefPriSysClass;
        else if (tabKey.Equals(PropertyId.RefPriSysNo1.ToString(), StringComparison.InvariantCultureIgnoreCase)) return codeStruct.RefPriSysNo1;
        else if (tabKey.Equals(PropertyId.RefPriSysNo2.ToString(), StringComparison.InvariantCultureIgnoreCase)) return codeStruct.RefPriSysNo2;
        else if (tabKey.Equals(PropertyId.RefCompOccNo.ToString(), StringComparison.InvariantCultureIgnoreCase)) return codeStruct.RefCompOccNo;
        else if (tabKey.Equals(PropertyId.RefCompClass.ToString(), StringComparison.InvariantCultureIgnoreCase)) return codeStruct.RefCompClass;
        else if (tabKey.Equals(PropertyId.RefCompTypeNo1.ToString(), StringComparison.InvariantCultureIgnoreCase)) return codeStruct.RefCompTypeNo1;
        else if (tabKey.Equals(PropertyId.RefCompTypeNo2.ToString(), StringComparison.InvariantCultureIgnoreCase)) return codeStruct.RefCompTypeNo2;
        else return String.Empty;
    }

    public bool ImportCsv(String file_path, out String[] headerKeys, out List<CodeStructure> structures)
    {
        structures = new List<CodeStructure>();

        headerKeys = null;

        // A missing path returns false with structures empty and headerKeys null.
        if (!File.Exists(file_path)) return false;

        String separator = StringLookup.crr(29812); //the export's column separator
        String projectLocation = String.Empty;

        // The project-wide location, when the project information holds one, overrides per-element
        // locations in AddLocation for every row of this import.
        if (CodeTrackerUtils.GetNonEmptyParameterString(Doc.ProjectInformation.get_Parameter(IfcSharedParameters.SharedParameterGuid01), out String projectValue))
        {
            projectLocation = projectValue;
        }

        // Column index in the file to accepted key; unknown headings are left out, so indexes can
        // have gaps.
        Dictionary<int, String> hKeys = new Dictionary<int, String>();
        // The file column of each accepted header key, in the order of headerKeys.
        int[] headerColumns = null;

        bool getHeaders = true;

        using (TextFieldParser parser = new TextFieldParser(file_path))
        {
            parser.TextFieldType = FieldType.Delimited;
            parser.SetDelimiters(separator);
            parser.TrimWhiteSpace = true;
            try
            {
                while (!parser.EndOfData)
                {
                    String[] fields = parser.ReadFields(); //Processing row

                    if (getHeaders)
                    {
                        #region Get Headers

                        String code = fields[0].Trim().ToUpper();
                        // The cell is upper-cased before the comparison, so the file may spell the
                        // marker in any case. Because the marker passes this test, KnownKey also
                        // maps column 0 to the id key, so column 0 is always the first kept
                        // column.
                        if (code.Equals(LandeTroCode) == false)
                        {
                            System.Windows.Forms.MessageBox.Show("File seems not corresponding to LandeTro specifications.", "Get codification data - Header : " + LandeTroCode + " is like a secret handshake !");
                            return false;
                        }

                        for (int i = 0; i < fields.Length; i++)
                        {
                            String key = KnownKey(fields[i].Trim());
                            if (key == null) continue;
                            // Keyed by column, so two headings that resolve to the same key are
                            // both kept. AddVal then writes both, and the later column's value
                            // wins.
                            hKeys.Add(i, key);
                        }

                        getHeaders = false;

                        // Validation runs on the kept keys only. For example, a header carrying a
                        // characterising Number 1 but no Class is rejected here, before any data
                        // row is read.
                        if (!ValidKeys(hKeys.Values.ToList(), out String err))
                        {
                            System.Windows.Forms.MessageBox.Show(err, "Get codification data - Header", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return false;
                        }

                        // A Dictionary enumerates Keys and Values in the same order, so
                        // headerKeys[i] and headerColumns[i] always describe the same column.
                        headerKeys = hKeys.Values.ToArray();
                        headerColumns = hKeys.Keys.ToArray();

                        continue;

                        #endregion
                    }

                    if (headerKeys.Length == 0) return false; //The keys from the first line (=Headers) are not valid

                    #region Get Informations fom other lines

                    // One slot per accepted header key; slot i takes the file column that hKeys
                    // kept for that key, so dropped columns never shift the values.
                    String[] vals = new String[headerKeys.Length];
                    for (int i = 0; i < vals.Length; i++)
                    {
                        // A data row with fewer fields than a kept column index throws here; the
                        // catch below turns that into a message and false for the whole import.
                        vals[i] = fields[headerColumns[i]].Trim();
                    }

                    CodeStructure codeStruct = GetCodeStructure(headerKeys, vals, projectLocation);

                    structures.Add(codeStruct);

                    #endregion
                }

                #region Check IDs

                // Rows are compared by SortId; two rows with an equal SortId count as a duplicate.
                List<String> ids = structures.Select(el => el.SortId).ToList();
                List<String> distinctIds = ids.Distinct().ToList();
                bool duplicate = ids.Count != distinctIds.Count;
                // Only a warning: the method still returns true with every structure, including
                // rows whose id is duplicated in the file or in the model.
                if (Id_Error | duplicate)
                {
                    String txt = "> ERROR : Invalid data" + Environment.NewLine +
                        "Some incoming data are invalid please to on buttong Take data to show this list. This data will be cleared when files will be checking and integrating to the project.";

                    DialogResult result = System.Windows.Forms.MessageBox.Show(txt, "CodeTracker - Get Elements informations from file ", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                }

                #endregion
            }
            catch (Exception ex)
            {
                // Any parsing or mapping failure ends the import with false. Structures already
                // collected stay in the out list.
                System.Windows.Forms.MessageBox.Show(ex.Message);
                return false;
            }
        }

        return true;
    }
    /// <summary>
    /// Fills RefPriSysLoc only when the file left it empty and an element matched. Precedence is
    /// the file value, then the project location, then the element's own location parameter.
    /// Example: file cell empty, project location "B1" gives "B1" even if the element holds "A2".
    /// </summary>
    private void AddLocation(CodeStructure codeStruct, String projectLocation)
    {
        if (!String.IsNullOrEmpty(codeStruct.RefPriSysLoc)) return;

        if (codeStruct.Element == null) return;

        if (!String.IsNullOrEmpty(projectLocation))
        {
            codeStruct.RefPriSysLoc = projectLocation;
            return;
        }

        if (!CodeTrackerUtils.GetNonEmptyParameterString(codeStruct.Element.get_Parameter(IfcSharedParameters.SharedParameterGuid01), out String refPriSysLoc)) return;
        codeStruct.RefPriSysLoc = refPriSysLoc;
    }

    //SubFunctions
    private void AddVal(ref CodeStructure codeStruct, String val, String key)
    {
        // A value equal to this lookup string is skipped, leaving the property at its previous
        // value.
        if (val == StringLookup.crr(30161)) return;

        // Case-sensitive comparisons. They match the PropertyId names exactly because KnownKey
        // returns those names verbatim.
        if (key == StringLookup.crr(30184)) codeStruct.SortId = val;
        else if (key == PropertyId.RefPriSysLoc.ToString()) codeStruct.RefPriSysLoc = val;
        else if (key == PropertyId.RefPriSysComp.ToString()) codeStruct.RefPriSysComp = val;
        else if (key == PropertyId.RefPriSysClass.ToString()) codeStruct.RefPriSysClass = val;
        else if (key == PropertyId.RefPriSysNo1.ToString()) codeStruct.RefPriSysNo1 = val;
        else if (key == PropertyId.RefPriSysNo2.ToString()) codeStruct.RefPriSysNo2 = val;
        else if (key == PropertyId.RefCompOccNo.ToString()) codeStruct.RefCompOccNo = val;
        else if (key == PropertyId.RefCompClass.ToString()) codeStruct.RefCompClass = val;
        else if (key == PropertyId.RefCompTypeNo1.ToString()) codeStruct.RefCompTypeNo1 = val;
        else if (key == PropertyId.RefCompTypeNo2.ToString()) codeStruct.RefCompTypeNo2 = val;
    }

    //Elements by IFC GUID
    private Dictionary<string, Element> TakeData_Dic_Fct(Document doc)
    {
        //get all matching elements in a file
        ElementMulticategoryFilter mcf = new ElementMulticategoryFilter(CodeTrackerUtils.ValidCategories);
        Dictionary<string, Element> idDic = new Dictionary<string, Element>();
        // Instances only, limited to the categories in ValidCategories.
        var col = new FilteredElementCollector(doc).WhereElementIsNotElementType().WherePasses(mcf);

        //Check if duplicates, collect the IFC GUID
        foreach (Element element in col)
        {
            // Elements without a readable IFC GUID never enter either dictionary, so no file row
            // can match them.
            if (SharedParameterFactory.GetStringValueSafe(element, BuiltInParameter.IFC_GUID, out String idValue))
            {
                // The first element seen keeps the GUID. Later ones are recorded by name in
                // TakeData_Dic_Error, which GetCodeStructure uses to raise Id_Error.
                if (!idDic.ContainsKey(idValue)) idDic.Add(idValue, element);
                else
                {
                    if (TakeData_Dic_Error.ContainsKey(idValue)) TakeData_Dic_Error[idValue].Add(element.Name);
                    else TakeData_Dic_Error.Add(idValue, new List<string>() { element.Name });
                }
            }
        }

        return idDic;
    }
    //Compare the fields of the ScheduleDefinition to the list of parameter names
    public bool CollectScheduleFields(ViewSchedule schedule, out Dictionary<ElementId, string> parameterIds)
    {
        //Creation of the output variable for next steps
        parameterIds = new Dictionary<ElementId, string>();
        // Fields are visited in the schedule's displayed column order. ExportScheduleCsv writes
        // columns in parameterIds' order.
        ScheduleDefinition definition = schedule.Definition;

        //Retrieval of the parameters that are in the schedule and that are approved to use it
        var fieldOrder = definition.GetFieldOrder();
        foreach (var sfid in fieldOrder)
        {
            var sf = definition.GetField(sfid);
            // One unknown heading aborts the whole collection with false. Fields already added
            // remain in parameterIds.
            if (KnownKey(sf.ColumnHeading) == null) return false; //Check if the heading is a known parameter name

            //Filter : only instance parameters which are shared or built-in
            if (sf.FieldType == ScheduleFieldType.Instance && (Doc.GetElement(sf.ParameterId) is SharedParameterElement ||
               (Enum.TryParse<BuiltInParameter>(sf.ParameterId.IntegerValue.ToString(), true, out var builtInParam) && Enum.IsDefined(typeof(BuiltInParameter), builtInParam))))
                {
                    // Reached for shared parameters and for ids naming a defined built-in
                    // parameter. TryParse accepts any numeric string, which is why IsDefined
                    // follows it. A parameter that appears twice in the schedule makes Add throw.
                    parameterIds.Add(sf.ParameterId, sf.ColumnHeading);
                }
                continue;
        }
        
        //return false if no data has been collected
        return parameterIds.Any();
    }
    //Export the schedule values (header and one line per element) to a temporary file
    public bool ExportScheduleCsv(ViewSchedule schedule, Dictionary<ElementId, string> parameterIds, out String file_path)
    {
        //Creation of the temporary file
        String tempPath = Path.GetTempFileName();
        // Set before any check, so on every false return the caller still receives the path of the
        // created temp file.
        file_path = tempPath;

        //Column separator
        String separator = StringLookup.crr(29812);

        // Windows-1252 code page for the written text.
        Encoding encoding = Encoding.GetEncoding(1252);

        //Check temp file's location
        if (!Directory.Exists(Path.GetDirectoryName(tempPath)))
        {
            System.Windows.Forms.MessageBox.Show(StringLookup.crr(27883), StringLookup.crr(29814));
            return false;
        }

        //Gets all instances of the schedule in the valid categories
        FilteredElementCollector col = new FilteredElementCollector(Doc, schedule.Id)
            .WhereElementIsNotElementType()
            .WherePasses(new ElementMulticategoryFilter(CodeTrackerUtils.ValidCategories));

        // The collector is scoped to the schedule view, so only elements the schedule shows are
        // exported.
        if (!col.Any())
        {
            System.Windows.Forms.MessageBox.Show(StringLookup.crr(27883), StringLookup.crr(29702));
            return false;
        }

        //Initialization of the return list
        List<String> lines = new List<String>();

        Stopwatch sw = new Stopwatch();

        try
        {
            //Creation of the strings for the first row of the file
            String header = LandeTroCode + separator;
            // Example: two collected fields A and B give marker, A, B joined by the separator,
            // with no trailing separator. ImportCsv later reads the marker cell as the id column.
            for (int i = 0; i < parameterIds.Count(); i++)
            {
                if (i < parameterIds.Count() - 1)
                    header += parameterIds.ElementAt(i).Value + separator;
                else
                    header += parameterIds.ElementAt(i).Value;
            }

            //Add the first row to the list
            lines.Add(header);
            sw.Start();

            //Take the data from the element and write in the row
            foreach (Element element in col)
            {
                //Retrieve the Id of the element
                String eId = GetIdOfElement(element);
                // Each row starts with the element's IFC GUID, empty when it has none. Rows with
                // an empty id find no element on re-import.
                String line = eId + separator;

                for (int i = 0; i < parameterIds.Count(); i++)
                {
                    // Header and rows both index parameterIds with ElementAt(i), so cell i of
                    // every row lines up with heading i.
                    ElementId id = parameterIds.ElementAt(i).Key;
                    Parameter element_param = null;

                    //Retrieve the parameters of the element
                    if (id.IntegerValue < 0)
                    {
                        BuiltInParameter builtInParameter = (BuiltInParameter)id.IntegerValue;
                        element_param = GetElementParameter(element, builtInParameter);
                    }
                    else
                    {
                        SharedParameterElement sharedParamElem = Doc.GetElement(id) as SharedParameterElement;

                        if (sharedParamElem != null)
                        {
                            element_param = GetElementParameter(element, sharedParamElem.GuidValue);
                        }
                    }

                    //Put the values in the list for the corresponding column
                    String result = "";
                    // AsString yields null for parameters that do not store text, so numeric
                    // fields export as empty cells.
                    if (element_param != null) result = element_param.AsString() ?? "";

                    if (i < parameterIds.Count() - 1) //not the last one
                        line += result + separator;
                    else //last one
                        line += result;
                }
                lines.Add(line);
            }

            sw.Stop();
        }
        catch (Exception exc)
        {
            System.Windows.Forms.MessageBox.Show(exc.Message);
            return false;
        }

        //Writes the data on the file previously created
        StreamWriter stream = null;
        try
        {
            // append is false, so the temp file is overwritten with the header line and then one
            // line per element.
            using (stream = new StreamWriter(tempPath, false, encoding))
            {
                for (int i = 0; i < lines.Count(); i++)
                {
                    stream.WriteLine(lines[i]);
                }

                stream.Close();
            }
        }
        catch (Exception exc) //Messagebox : error when writing file
        {
            if (stream != null) stream.Close();
            System.Windows.Forms.MessageBox.Show(exc.Message, StringLookup.crr(28634));
            return false;
        }

        return true;
    }

    public bool ExportScheduleToTemp(ViewSchedule schedule, out String file_path)
    {
        // Revit's own schedule export, without headers, footers, blank rows or the title, using
        // the same separator and no text qualifier.
        ViewScheduleExportOptions options = new ViewScheduleExportOptions();
        options.HeadersFootersBlanks = false;
        options.Title = false;
        options.FieldDelimiter = StringLookup.crr(29812);
        options.TextQualifier = ExportTextQualifier.None;

        file_path = Path.GetTempFileName();
        String folder = Path.GetDirectoryName(file_path);
        String name = Path.GetFileName(file_path);

        // Export writes into the temp file name just reserved. Exceptions from it are not caught
        // here, and the method otherwise always returns true.
        schedule.Export(folder, name, options);

        return true;
    }

    //Parameter of the element for a schedule column
    private Parameter GetElementParameter(Element element, BuiltInParameter parameter)
    {
        return element.get_Parameter(parameter);
    }
    private Parameter GetElementParameter(Element element, Guid guid)
    {
        return element.get_Parameter(guid);
    }

    //IFC GUID of the element
    private String GetIdOfElement(Element element)
    {
        // Empty for a null element, a missing IFC GUID parameter or a null value.
        return element == null ? string.Empty : element.get_Parameter(BuiltInParameter.IFC_GUID)?.AsString() ?? string.Empty;
    }

    //Import
    public bool WriteToElements(DataGridView dataGrid)
    {
        int importedCount = 0, missingCount = 0;
        // Decided once from the grid's headings and applied to every row. Example: a grid holding
        // only the component class heading writes the component group, but neither the
        // primary-system nor occurrence-number groups.
        bool priSys = ValidHeaderKeys(dataGrid, priSysKeys);
        bool comp = ValidHeaderKeys(dataGrid, compKeys);
        bool occ = ValidHeaderKeys(dataGrid, occKeys);

        // All parameter writes share this one transaction, committed once after every row.
        using (Transaction trans = new Transaction(Doc, "CodeTracker - Add data from file"))
        {
            trans.Start();
                       
            for (int i = 0; i < dataGrid.Rows.Count; i++)
            {
                DataGridViewRow row = dataGrid.Rows[i];

                // Rows without a CodeStructure tag are skipped without being counted.
                if (!(row.Tag is CodeStructure codeStruct)) continue;
                // Unmatched rows are counted for the summary message and never written.
                if (codeStruct.Element == null) { missingCount++; continue; }

                bool valuesEdited = false;

                for (int j = 0; j < row.Cells.Count; j++)
                {
                    // SetString runs once for each cell while the element is available, writing
                    // the same values each pass. valuesEdited only records that at least one pass
                    // happened.
                    if (!SharedParameterFactory.ElementIsAvailable(codeStruct.Element, out String error)) continue;

                    SetString(codeStruct, priSys, comp, occ);

                    valuesEdited = true;
                }

                // Counted once per row, not per cell.
                if (valuesEdited) importedCount += 1;
            }

            trans.Commit();
        }

        String run = importedCount + StringLookup.crr(29752);
        // The missing-row line is added only when at least one row had no element.
        String err = missingCount == 0 ? "" : Environment.NewLine + Environment.NewLine +
            missingCount + StringLookup.crr(30159);
        String txt = run + err;

        MessageBox.Show(txt, StringLookup.crr(30364),
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        return true;
    }

    //SubFunctions
    private bool ValidHeaderKeys(DataGridView dataGrid, List<String> keys)
    {
        // Columns with a null header are ignored before comparing.
        IEnumerable<String> columnHeaders = dataGrid.Columns.Cast<DataGridViewColumn>()
            .Where(a => a.HeaderCell.Value != null)
            .Select(b => (String)b.HeaderCell.Value);

        foreach (String heading in columnHeaders)
        {
            foreach (String key in keys)
            {
                // Comparison ignores case. One matching heading is enough to return true for the
                // whole group.
                if (this.SameString(heading, key)) return true;
            }
        }
        return false;
    }
    private bool SameString(String s1, String s2)
    {
        s1 = s1.ToLower();
        s2 = s2.ToLower();
        return s1 == s2;
    }
    /// <summary>
    /// Removes every leading plus sign: "++A1" gives "A1". Null or empty input is returned
    /// unchanged.
    /// </summary>
    private String TrimLeadingPlus(String txt)
    {
        if (String.IsNullOrEmpty(txt)) return txt;
        txt = txt.TrimStart('+');
        return txt;
    }
    private void SetString(CodeStructure codeStruct, bool priSys, bool comp, bool occ)
    {
        // The location is written whatever the group flags are, with leading plus signs removed.
        String refPriSysLoc = TrimLeadingPlus(codeStruct.RefPriSysLoc);
        SetParameter(codeStruct.Element, IfcSharedParameters.SharedParameterGuid01, refPriSysLoc);

        if (priSys)
        {
            SetParameter(codeStruct.Element, IfcSharedParameters.SharedParameterGuid02, codeStruct.RefPriSysComp);
            SetParameter(codeStruct.Element, IfcSharedParameters.SharedParameterGuid04, codeStruct.RefPriSysClass);
            SetParameter(codeStruct.Element, IfcSharedParameters.SharedParameterGuid05, codeStruct.RefPriSysNo1);
            SetParameter(codeStruct.Element, IfcSharedParameters.SharedParameterGuid06, codeStruct.RefPriSysNo2);
            // Some values are written to two parameters: RefPriSysOcc to GUID12 and GUID36,
            // RefCompType to GUID14 and GUID37, RefCompOccNo to GUID38 and GUID08.
            SetParameter(codeStruct.Element, IfcSharedParameters.SharedParameterGuid12, codeStruct.RefPriSysOcc);
            SetParameter(codeStruct.Element, IfcSharedParameters.SharedParameterGuid36, codeStruct.RefPriSysOcc);
        }

        if (comp)
        {
            SetParameter(codeStruct.Element, IfcSharedParameters.SharedParameterGuid07, codeStruct.RefCompClass);
            SetParameter(codeStruct.Element, IfcSharedParameters.SharedParameterGuid09, codeStruct.RefCompTypeNo1);
            SetParameter(codeStruct.Element, IfcSharedParameters.SharedParameterGuid10, codeStruct.RefCompTypeNo2);
            SetParameter(codeStruct.Element, IfcSharedParameters.SharedParameterGuid13, codeStruct.RefCompOcc);
            SetParameter(codeStruct.Element, IfcSharedParameters.SharedParameterGuid14, codeStruct.RefCompType);
            SetParameter(codeStruct.Element, IfcSharedParameters.SharedParameterGuid37, codeStruct.RefCompType);
        }

        if (occ)
        {
            SetParameter(codeStruct.Element, IfcSharedParameters.SharedParameterGuid38, codeStruct.RefCompOccNo);
            SetParameter(codeStruct.Element, IfcSharedParameters.SharedParameterGuid08, codeStruct.RefCompOccNo);
        }

        // Non-short-circuit and on bools: the combined reference string and both history values
        // are written only when all three groups are present.
        if (!(priSys & comp & occ)) return;

        SetParameter(codeStruct.Element, IfcSharedParameters.SharedParameterGuid11, codeStruct.RefString);
        SetParameter(codeStruct.Element, IfcSharedParameters.SharedParameterGuid15, CodeTrackerUtils.RefStringHist1(codeStruct));
        SetParameter(codeStruct.Element, IfcSharedParameters.SharedParameterGuid16, CodeTrackerUtils.RefStringHist2(codeStruct));
    }
    /// <summary>
    /// Returns false, without writing, for a null or deleted element and for a missing or read-only
    /// parameter. Otherwise it returns whatever Parameter.Set reports.
    /// </summary>
    private bool SetParameter(Element element, Guid guid, String value)
    {
        if (element == null) return false;
        if (!element.IsValidObject) return false;

        Parameter param = element.get_Parameter(guid);
        if (param == null || param.IsReadOnly) return false;

        return param.Set(value);
    }

    //Helpers
    private CodeStructure GetCodeStructure(String[] headerKeys, String[] vals, String projectLocation)
    {
        // Element starts null and stays null unless the row's id matches.
        CodeStructure codeStruct = new CodeStructure(new CodeTrackerStorageEx(), null);

        for (int i = 0; i < vals.Count(); i++)
        {
            #region ById

            // Only the first value, the id column (file column 0), is used to look up the element
            // by IFC GUID.
            if (i == 0 && TakeData_Dic.ContainsKey(vals[i]))
            {
                codeStruct.Element = TakeData_Dic[vals[i]];
                // A match on a GUID that several model elements share keeps the first element and
                // flags the import for the duplicate warning.
                if (TakeData_Dic_Error.ContainsKey(vals[i])) Id_Error = true;
            }

            #endregion

            AddVal(ref codeStruct, vals[i], headerKeys[i]);
        }

        // Runs after all values are assigned, so a location read from the file takes precedence
        // over project or element values.
        AddLocation(codeStruct, projectLocation);

        return codeStruct;
    }
    // The properties of the parameter names after the id name, in the order of ParameterNames.
    private static readonly PropertyId[] namedKeys = { PropertyId.RefPriSysLoc, PropertyId.RefPriSysComp, PropertyId.RefPriSysClass, PropertyId.RefPriSysNo1,
        PropertyId.RefPriSysNo2, PropertyId.RefCompOccNo, PropertyId.RefCompClass, PropertyId.RefCompTypeNo1, PropertyId.RefCompTypeNo2 };
    /// <summary>
    /// The key a heading is read under, or null for an unknown one. Headings are the parameters'
    /// names (ParameterNames); the code reads them under the id name and the PropertyId names. The
    /// marker column and the IFC GUID column hold the ids.
    /// </summary>
    private String KnownKey(String heading)
    {
        String k = heading.ToUpper();
        // Example: a heading equal, ignoring case, to ParameterNames[3] gives n = 3 and returns
        // namedKeys[2], RefPriSysClass. The marker or the IFC GUID label gives n = 0 and the id
        // key. No match gives -1 and null.
        int n = k == LandeTroCode || k == LabelUtils.GetLabelFor(BuiltInParameter.IFC_GUID).ToUpper() ? 0
            : IfcSharedParameters.ParameterNames.FindIndex(el => el.ToUpper() == k);
        return n < 0 ? null : n == 0 ? IfcSharedParameters.ParameterNames[0] : namedKeys[n - 1].ToString();
    }
    /// <summary>
    /// Checks that each dependent key comes with the key it relies on: No2 needs No1, No1 needs the
    /// primary Class, Type No2 needs Type No1, and both Type No1 and the Occurrence Number need the
    /// component Class. Only presence in the list is tested. An empty list fails.
    /// </summary>
    private bool ValidKeys(List<String> key_strings, out String err_txt)
    {
        String response = String.Empty;

        if (!key_strings.Any())
        {
            err_txt = "The file seems not be valid. It doesn't contain characterising ifValues.";
            return false;
        }
        else
        {
            if (key_strings.Contains(PropertyId.RefPriSysNo2.ToString()) && !key_strings.Contains(PropertyId.RefPriSysNo1.ToString()))
            {
                err_txt = "The file seems not be valid. There is a characterising Number 2 but not a characterising Number 1 (The Number 1 should be specified first).";
                return false;
            }

            if (key_strings.Contains(PropertyId.RefPriSysNo1.ToString()) && !key_strings.Contains(PropertyId.RefPriSysClass.ToString()))
            {
                err_txt = "The file seems not be valid. There is a characterising Number 1 but not a characterising Class (The Class should be specified first).";
                return false;
            }

            if (key_strings.Contains(PropertyId.RefCompTypeNo2.ToString()) && !key_strings.Contains(PropertyId.RefCompTypeNo1.ToString()))
            {
                err_txt = "The file seems not be valid. There is a characterising Type Number 2 but not a characterising Type Number 1 (The Type Number 1 should be specified first).";
                return false;
            }

            if (key_strings.Contains(PropertyId.RefCompTypeNo1.ToString()) && !key_strings.Contains(PropertyId.RefCompClass.ToString()))
            {
                err_txt = "The file seems not be valid. There is a characterising Type Number 1 but not a characterising Class (The Class should be specified first).";
                return false;
            }

            if (key_strings.Contains(PropertyId.RefCompOccNo.ToString()) && !key_strings.Contains(PropertyId.RefCompClass.ToString()))
            {
                err_txt = "The file seems not be valid. There is a characterising Occurence Number but not a characterising Class (The Class should be specified first).";
                return false;
            }
        }
        err_txt = String.Empty;
        return true;
    }

    /// <summary>
    /// Plain holder for an element and the sort id plus nine code values, each string defaulting to
    /// empty so reads never meet null.
    /// </summary>
    internal class StructureFields
    {
        public Element Element { get; set; }
        public String SortId { get; set; } = String.Empty;
        public String RefPriSysLoc { get; set; } = String.Empty;
        public String RefPriSysComp { get; set; } = String.Empty;
        public String RefPriSysClass { get; set; } = String.Empty;
        public String RefPriSysNo1 { get; set; } = String.Empty;
        public String RefPriSysNo2 { get; set; } = String.Empty;
        public String RefCompOccNo { get; set; } = String.Empty;
        public String RefCompClass { get; set; } = String.Empty;
        public String RefCompTypeNo1 { get; set; } = String.Empty;
        public String RefCompTypeNo2 { get; set; } = String.Empty;
    }

}
