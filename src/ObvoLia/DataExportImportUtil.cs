/*
 * Moves reference-designation data between a Revit model and tab-delimited text files, showing it
 * in a WinForms grid in between. ReadFile parses a file whose first column holds IFC GUIDs and
 * turns each row into a CodeStructure linked to a model element through a GUID lookup built on
 * first use. PopulateDataGridView shows those items, one row each, with the item kept in the row's
 * Tag. DoImport then writes the values from the tagged rows into the elements' shared parameters
 * in one transaction. The export side checks a schedule's fields and writes the IFC GUID and the
 * chosen parameter values of each element in the schedule to a temporary file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.IFC;
using Microsoft.VisualBasic.FileIO;

namespace ObvoLia
{
    class DataExportImportUtil
    {
        #region Init

        /// <summary>
        /// Filled on first read of IFC_GUID and never rebuilt, so elements added or re-tagged later
        /// are not seen by this instance.
        /// </summary>
        private Dictionary<string, Element> ifcGuidCache;
        private Document Doc { get; set; }
        /// <summary>
        /// Lookup from IFC GUID text to element, built from the model the first time it is read.
        /// Building it also fills DuplicateGuids, so that map only holds data once this property
        /// has been read.
        /// </summary>
        private Dictionary<string, Element> IFC_GUID
        {
            get 
            {
                if (ifcGuidCache == null)
                {
                    ifcGuidCache = PrepareIfcGuidCache(Doc);
                }
                return ifcGuidCache;
            }
        }
        
        /// <summary>
        /// GUIDs seen on more than one element, mapped to the names of the extra elements. The
        /// first element with a given GUID is kept in the lookup and is not listed here, so a GUID
        /// shared by three elements lists two names.
        /// </summary>
        private Dictionary<string, List<string>> DuplicateGuids { get; set; }

        /// <summary>
        /// Goes through the non-type elements of the valid categories and keys each one by its
        /// IFC_GUID parameter text. Elements whose GUID is not read by GetStringValueSafe are left
        /// out, so rows that use them find no element. DuplicateGuids must already exist, which the
        /// constructor makes sure of.
        /// </summary>
        private Dictionary<string, Element> PrepareIfcGuidCache(Document document)
        {
            var categoryFilter = new ElementMulticategoryFilter(CodeTrackerUtils.ValidCategories);
            Dictionary < string, Element> validElements = new Dictionary<string, Element>();

            FilteredElementCollector collector = new FilteredElementCollector(document).WhereElementIsNotElementType().WherePasses(categoryFilter);
            foreach (Element elem in collector)
            {
                if (SharedParameterFactory.GetStringValueSafe(elem, BuiltInParameter.IFC_GUID, out string ifcGuidValue))
                {
                    // The first element found with a GUID keeps the key. Later ones are only
                    // recorded as duplicates, so lookups always return that first element.
                    if (!validElements.ContainsKey(ifcGuidValue))
                    {
                        validElements.Add(ifcGuidValue, elem);
                    }
                    else
                    {
                        if (DuplicateGuids.ContainsKey(ifcGuidValue))
                        {
                            DuplicateGuids[ifcGuidValue].Add(elem.Name);
                        }
                        else
                        {
                            DuplicateGuids.Add(ifcGuidValue, new List<string> { elem.Name });
                        }
                    }
                }

            }
            return validElements;
        }

        #endregion Init

        #region DataGrid

        /// <summary>
        /// Header the first column must match (after trim and upper-casing) on import, and the
        /// header written first on export.
        /// </summary>
        readonly string FirstIdColumn = "IFCGUID";
        /// <summary>
        /// Red, centred style used to mark a row's id cell when no model element matched its GUID.
        /// </summary>
        private readonly DataGridViewCellStyle StyleError =
            new DataGridViewCellStyle
            {
                Alignment = DataGridViewContentAlignment.MiddleCenter,
                BackColor = System.Drawing.Color.PaleVioletRed
            };

        /// <summary>
        /// Only stores the document and makes the duplicate map. The GUID lookup is built later, on
        /// first use.
        /// </summary>
        public DataExportImportUtil(Document doc)
        {
            Doc = doc;
            DuplicateGuids = new Dictionary<string, List<string>>();
        }
        
        /// <summary>
        /// Clears the grid and rebuilds one column per header, using the header text as both the
        /// name and the caption, then adds one row per item in the given order. The header list
        /// decides which CodeStructure fields appear, through GetItemValue.
        /// </summary>
        public void PopulateDataGridView(DataGridView dataGridView1, List<string> headers, IEnumerable<CodeStructure> data)
        {
            dataGridView1.Rows.Clear();
            dataGridView1.Columns.Clear();

            foreach (var header in headers)
            {
                dataGridView1.Columns.Add(header, header);
            }
            // Add the rows to the table
            for (int i = 0; i < data.Count(); i++)
            {
                var item = data.ElementAt(i);
                AddRow(dataGridView1, headers, item);
            }

            dataGridView1.Refresh();
        }

        /// <summary>
        /// Marks the first cell, which holds the IFC GUID when headers start with it, so the user
        /// can see which rows will be skipped on import.
        /// </summary>
        private void AddRow(DataGridView dataGridView1, List<string> headers, CodeStructure item)
        {
            DataGridViewRow newRow = CreateDataGridRow(dataGridView1, headers, item);
            if (item.Element == null)
            {
                newRow.Cells[0].Style = StyleError;
            }
            dataGridView1.Rows.Add(newRow);
        }

        /// <summary>
        /// Builds the row's cell texts in header order and attaches the CodeStructure itself, so
        /// DoImport can read the values back from the item instead of from the cell texts.
        /// </summary>
        private DataGridViewRow CreateDataGridRow(DataGridView dataGridView1, List<string> headers, CodeStructure c)
        {
            var items = new string[headers.Count];
            for (int i = 0; i < headers.Count(); i++)
            {
                var header = headers[i];
                items[i] = GetItemValue(header, c);
            }
            // DoImport only acts on rows whose Tag is a CodeStructure, so rows built any other way
            // are ignored.
            DataGridViewRow row = new DataGridViewRow
            {
                Tag = c
            };
            row.CreateCells(dataGridView1, items);
            return row;
        }
        
        /// <summary>
        /// Header groups for systems, component types and component occurrences. If any name of a
        /// group appears as a grid column, DoImport writes that whole group.
        /// </summary>
        List<string> SystemProperties = new() { PropertyId.RefPriSysClass.ToString(), PropertyId.RefPriSysNo1.ToString(), PropertyId.RefPriSysNo2.ToString() };
        List<string> CompTypeProperties = new() { PropertyId.RefCompClass.ToString(), PropertyId.RefCompTypeNo1.ToString(), PropertyId.RefCompTypeNo2.ToString() };
        List<string> CompInstProperties = new() { PropertyId.RefCompOccNo.ToString() };

        /// <summary>
        /// Maps a column header to the matching CodeStructure field. The first comparison is
        /// lower-case, and the others ignore case using the invariant culture, so "refprisysno1"
        /// and "RefPriSysNo1" give the same value. Unknown headers give an empty cell.
        /// </summary>
        private string GetItemValue(string header, CodeStructure c)
        {
            if (header.ToLower() == "ifcguid")
            {
                return c.SortId;
            }
            else if (header.Equals(PropertyId.RefPriSysLoc.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                return c.RefPriSysLoc;
            }
            else if (header.Equals(PropertyId.RefPriSysComp.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                return c.RefPriSysComp;
            }
            else if (header.Equals(PropertyId.RefPriSysClass.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                return c.RefPriSysClass;
            }
            else if (header.Equals(PropertyId.RefPriSysNo1.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                return c.RefPriSysNo1;
            }
            else if (header.Equals(PropertyId.RefPriSysNo2.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                return c.RefPriSysNo2;
            }
            else if (header.Equals(PropertyId.RefCompOccNo.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                return c.RefCompOccNo;
            }
            else if (header.Equals(PropertyId.RefCompClass.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                return c.RefCompClass;
            }
            else if (header.Equals(PropertyId.RefCompTypeNo1.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                return c.RefCompTypeNo1;
            }
            else if (header.Equals(PropertyId.RefCompTypeNo2.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                return c.RefCompTypeNo2;
            }

            return string.Empty;
        }
        #endregion DataGrid

        #region Read Data

        /// <summary>
        /// Reads a tab-delimited file into CodeStructure items. The first row gives the headers,
        /// and each later row becomes one item. The method returns false if the file is missing,
        /// the first column is not IFCGUID, no known header is found, the headers break the
        /// dependency rules in IsValidData, or any row throws. On success headers holds the kept
        /// header names in file order. Errors are shown in message boxes rather than thrown.
        /// </summary>
        public bool ReadFile(string path, out string[] headers, out List<CodeStructure> data)
        {
            data = new List<CodeStructure>();
            headers = null;

            if (!File.Exists(path))
            {
                return false;
            }

            var delimiter = '\t';
            string delim = delimiter.ToString();

            string refPriSysLocProject = string.Empty;
            // Project-wide location value. SetLocationData gives it to matched items whose own
            // location cell is empty.
            if (CodeTrackerUtils.GetNonEmptyParameterString(this.Doc.ProjectInformation.get_Parameter(SharedParamUtil.GuidRefPriSysLoc), out string projectValue))
            {
                refPriSysLocProject = projectValue;
            }


            // Key is the file column index and value is the exportable name it matched. Columns
            // with unknown headers get no entry, so later positions skip them; for example, file
            // columns 0, 2 and 3 kept give columns = {0, 2, 3}.
            Dictionary<int, string> ColVal = new();
            // The file column of each kept header, in the order of headers.
            int[] columns = null;

            bool isFirstRow = true;
            using (TextFieldParser reader = new TextFieldParser($@"{path}"))
            {
                reader.TextFieldType = FieldType.Delimited;
                reader.Delimiters = new string[] { delim };
                // Trimming here and again when reading cells means padded GUIDs still match the
                // lookup keys.
                reader.TrimWhiteSpace = true;
                try
                {
                    while (!reader.EndOfData)
                    {
                        try
                        {
                            var lineItems = reader.ReadFields();
                            if  (isFirstRow)
                            {
                                //Validating first column
                                if (!lineItems[0].Trim().ToUpper().Equals(FirstIdColumn))
                                {
                                    MessageBox.Show("Error", $"First column name needs to be \"{FirstIdColumn}\"");
                                    return false;
                                }

                                // Every header cell is tested, including the first. Whether the
                                // IFCGUID column is kept depends on its name being in the
                                // exportable list.
                                for (var i = 0; i < lineItems.Length; i++)
                                {
                                    var originHeader = lineItems[i].Trim();
                                    var toTest = originHeader.ToUpper();
                                    // Header matching is case-insensitive against the exportable
                                    // names. The exportable name's own spelling is kept as the
                                    // value, and the file column index is the key. Columns with
                                    // unknown names are left out of ColVal.
                                    if (SharedParamUtil.ExportableTFMParameterNames.Where(t => t.ToUpper() == toTest).Any())
                                    {
                                        ColVal.Add(key: i, value: SharedParamUtil.ExportableTFMParameterNames.First(t => t.ToUpper() == toTest));
                                    }
                                }
                                isFirstRow = false;
                                // Checked before any data row is read, so a bad header set stops
                                // the import with no items built.
                                if (!IsValidData(ColVal.Values.ToList(), out string msg))
                                {
                                    MessageBox.Show(msg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    return false;
                                }
                                // Keys and Values of the same dictionary enumerate in matching
                                // order, which keeps headers[i] paired with columns[i].
                                headers = ColVal.Values.ToArray();
                                columns = ColVal.Keys.ToArray();
                            }
                            else
                            {
                                // If every header was dropped, IsValidData has already failed, so
                                // this only guards rows reached without a successful header pass.
                                if (headers.Length == 0)
                                {
                                    return false;
                                }
                                // A row with fewer fields than the highest kept column index
                                // throws here, and the catch below reports it and ends the read
                                // with false.
                                var cItems = new string[headers.Length];
                                for (var i= 0; i < cItems.Length; i++)
                                {
                                    // Slot i holds the file column kept for headers[i].
                                    cItems[i] = lineItems[columns[i]].Trim();
                                }
                                // Builds the item, matches its element and fills in the location.
                                // Every row is added, matched or not, so unmatched ones can still
                                // be shown and marked in the grid.
                                CodeStructure item = CreateValidItem(headers, cItems,refPriSysLocProject);
                                data.Add(item);
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                            return false;
                        }
                    }
                    // Duplicates within the file and duplicates within the model both cause the
                    // same warning. Reading still succeeds either way.
                    var guids = data.Select(t => t.SortId).ToList();
                    var distinct = guids.Distinct().ToList();
                    var hasDuplicateGuids = guids.Count != distinct.Count;
                    // HasDuplicateGuids is only set by CreateValidItem, so the model side counts
                    // only when a duplicated GUID appears in this file.
                    if (this.HasDuplicateGuids | hasDuplicateGuids)
                    {
                        
                        MessageBox.Show($"Duplicate IfcGuids found.{Environment.NewLine}This will likely lead to duplicate RefStrings", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }

                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Fills RefPriSysLoc in order of priority: a value from the file is kept, then the project
        /// value is used, then the element's own parameter. Items with no matched element are left
        /// as they are.
        /// </summary>
        private void SetLocationData(CodeStructure item, string globalValue)
        {
            if (!string.IsNullOrEmpty(item.RefPriSysLoc))
            {
                return;
            }

            if (item.Element == null)
            {
                return;
            }

            // A non-empty project value always wins over the element's own value, so the element
            // parameter is only read when the project has none.
            if (!string.IsNullOrEmpty(globalValue))
            {
                item.RefPriSysLoc = globalValue;
                return;
            }

            if (CodeTrackerUtils.GetNonEmptyParameterString(item.Element.get_Parameter(SharedParamUtil.GuidRefPriSysLoc), out string locValue))
            {
                item.RefPriSysLoc = locValue;
            }
        }

        /// <summary>
        /// Set by CreateValidItem when a row's GUID is one the model shares between several
        /// elements. It is never reset, so it stays true for later reads on the same instance.
        /// </summary>
        private bool HasDuplicateGuids { get; set; }

        /// <summary>
        /// Builds a CodeStructure from one row's kept values. The value in slot 0 is looked up as
        /// an IFC GUID, and reading IFC_GUID here is what first builds the model lookup. Each slot
        /// is then stored under its header's name, and the location fallback runs last.
        /// </summary>
        private CodeStructure CreateValidItem(string[] headers, string[] values,string refPriSysLocProject)
        {
            CodeStructure item = new CodeStructure(new CodeTrackerStorageEx(), null);
            for (var i = 0; i < values.Count(); i++)
            {
                // Only slot 0 is matched, so this relies on the kept IFCGUID column being first.
                // Rows whose GUID is not in the model keep a null Element.
                if (i == 0 && IFC_GUID.ContainsKey(values[i]))
                {
                    item.Element = IFC_GUID[values[i]];
                    //Check for Duplicate Guids
                    if (DuplicateGuids.ContainsKey(values[i]))
                    {
                        this.HasDuplicateGuids = true;
                    }
                }
                // The element is attached before the values are set, so SetLocationData below can
                // see both the file values and the element.
                SetItemValue(ref item, headers[i], values[i]);
            }
            this.SetLocationData(item, refPriSysLocProject);
            return item;
        }
        /// <summary>
        /// Checks that each numbering field comes with the field it depends on: No2 needs No1, No1
        /// needs the class, and the occurrence number needs the component class. For example,
        /// {RefPriSysNo2, RefPriSysNo1} fails on the second check because RefPriSysClass is
        /// missing. The first broken rule sets the message that is returned.
        /// </summary>
        private bool IsValidData(List<string> data, out string msg)
        {
            msg = string.Empty;

            if (!data.Any())
            {
                msg = "No valid TFM fields found";
                return false;
            }

            // Names are compared exactly here, which works because ReadFile stores the exportable
            // list's own spelling.
            if (data.Contains(PropertyId.RefPriSysNo2.ToString()))
            {
                if (!data.Contains(PropertyId.RefPriSysNo1.ToString()))
                {
                    msg = "Importing RefPriSysNo2 without a RefPriSysNo1 is not valid";
                    return false;
                }
            }

            if (data.Contains(PropertyId.RefPriSysNo1.ToString()))
            {
                if (!data.Contains(PropertyId.RefPriSysClass.ToString()))
                {
                    msg = $"Importing RefPriSysNo1 without a RefPriSysClass is not valid";
                    return false;
                }
            }

            if (data.Contains(PropertyId.RefCompTypeNo2.ToString()))
            {
                if (!data.Contains(PropertyId.RefCompTypeNo1.ToString()))
                {
                    msg = "Importing RefCompTypeNo2 without a RefCompTypeNo1 is not valid";
                    return false;
                }
            }

            if (data.Contains(PropertyId.RefCompTypeNo1.ToString()))
            {
                if (!data.Contains(PropertyId.RefCompClass.ToString()))
                {
                    msg = "Importing RefCompTypeNo1 without a RefCompClass is not valid";
                    return false;
                }
            }

            if (data.Contains(PropertyId.RefCompOccNo.ToString()))
            {
                if (!data.Contains(PropertyId.RefCompClass.ToString()))
                {
                    msg = "Importing RefCompOccNo without a RefCompClass is not valid";
                    return false;
                }
            }

            return true;
        }

        #endregion Read Data

        #region Export

        /// <summary>
        /// Maps each usable schedule field's parameter id to its column heading. It returns false
        /// as soon as any field's heading is not an exportable name, or if no field could be
        /// mapped. Only instance-type fields are mapped, and those are kept when they are shared
        /// parameters or defined built-in ones.
        /// </summary>
        public bool GetExportableParameters(ViewSchedule vs,
            out Dictionary<ElementId, string> rvtParam_tfmParam)
        {
            rvtParam_tfmParam = new Dictionary<ElementId, string>();
            
            ScheduleDefinition sd = vs.Definition;
            IList<ScheduleFieldId> fieldIds = sd.GetFieldOrder();
            foreach (ScheduleFieldId fieldId in fieldIds)
            {
                var field = sd.GetField(fieldId);
                // One foreign column rejects the whole schedule rather than being skipped.
                if(!SharedParamUtil.ExportableTFMParameterNames.Contains(field.ColumnHeading))
                {
                    return false;
                }

                bool isParameter;
                BuiltInParameter builtIn;

                if (field.FieldType == ScheduleFieldType.Instance)
                {
                    // Built-in parameters have negative ids that are not document elements, so
                    // this test only finds shared parameters. The enum parse below covers the
                    // built-in case.
                    bool isSharedParam = (Doc.GetElement(field.ParameterId) as SharedParameterElement != null);
                    // Enum.TryParse accepts the numeric string, and IsDefined then drops numbers
                    // that have no named BuiltInParameter.
                    isParameter =  Enum.TryParse(field.ParameterId.Value.ToString(), true, out builtIn)
                        && Enum.IsDefined(typeof(BuiltInParameter), builtIn);
                    
                    // The non-short-circuit | evaluates both tests, which are already computed
                    // anyway; either being true is enough.
                    if(isSharedParam | isParameter)
                    {
                        rvtParam_tfmParam.Add(field.ParameterId, field.ColumnHeading);
                    }
                }
            }

            if(!rvtParam_tfmParam.Any())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes a tab-separated file to a new temporary path in code page 1252. The header row is
        /// IFCGUID followed by the mapped headings, and there is one line per element the collector
        /// finds for the schedule's view. Header and values both enumerate the same dictionary, so
        /// their columns line up. It returns false with a message if there are no elements or
        /// writing fails.
        /// </summary>
        public bool DoScheduleExport(ViewSchedule vs, Dictionary<ElementId, string> rvtParam_tfmParam, out string filePath)
        {
            // GetTempFileName creates an empty file and returns its path, so the writer below
            // overwrites it (append is false).
            filePath = Path.GetTempFileName();
            var delim = "\t";
            Encoding enc = Encoding.GetEncoding(1252);
            if (!Directory.Exists(Path.GetDirectoryName(filePath)))
            {
                MessageBox.Show("Result", "Path is invalid");
                return false;
            }

            // Collecting with the view id limits the set to that schedule's view, and the category
            // filter matches the one used for the GUID lookup.
            FilteredElementCollector collector = new FilteredElementCollector(this.Doc, vs.Id)
                .WhereElementIsNotElementType()
                .WherePasses(new ElementMulticategoryFilter(CodeTrackerUtils.ValidCategories));
            if (!collector.Any())
            {
                MessageBox.Show("Result", "No elements found");
                return false;
            }
            var items = new List<string>();
            Stopwatch sw = new Stopwatch();
            try
            {
                // With two mapped headings A and B the header becomes "IFCGUID", tab, "A", tab,
                // "B", with no tab after the last one.
                var cHeader = FirstIdColumn+delim;
                for (int i = 0; i < rvtParam_tfmParam.Count(); i++)
                {
                    if (i < rvtParam_tfmParam.Count() - 1)
                    {
                        cHeader += rvtParam_tfmParam.ElementAt(i).Value + delim;
                    }
                    else
                    {
                        cHeader += rvtParam_tfmParam.ElementAt(i).Value;
                    }
                }
                items.Add(cHeader);

                sw.Start();
                for (int i = 0; i < collector.Count(); i++)
                {
                    // ElementAt on a collector enumerates it again on each call, so each pass
                    // costs a scan.
                    var elem = collector.ElementAt(i);

                    // A collected element without an IFC GUID parameter gets an empty id cell.
                    var line = GetIfcGuid(elem) + delim;

                    //write each parameter
                    for (var j = 0; j < rvtParam_tfmParam.Count(); j++)
                    {
                        var tp = rvtParam_tfmParam.ElementAt(j);
                        var paramId = tp.Key;
                        Parameter parameter = null;
                        // A negative id is a built-in parameter and is cast straight to the enum.
                        // A positive id is resolved through its SharedParameterElement to the GUID
                        // used for lookup.
                        if(paramId.Value < 0)
                        {
                            var builtInParam = (BuiltInParameter)paramId.Value;
                            parameter = GetParameter(elem, builtInParam);
                        }
                        else
                        {
                            if(Doc.GetElement(paramId) is SharedParameterElement sharParam)
                            {
                                parameter = GetParameter(elem, sharParam.GuidValue); 
                            }
                        }

                        string value = "";
                        if (parameter != null)
                        {
                            // Only string values come out. AsString returns null for other storage
                            // types, so numeric or id parameters export as empty cells.
                            value = parameter.AsString() ?? "";
                        }

                        if (j < rvtParam_tfmParam.Count() - 1)
                        {
                            line += value + delim;
                        }
                        else
                        {
                            line += value;
                        }
                    }
                    items.Add(line);
                }
                sw.Stop();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }


            StreamWriter sWriter = null;
            try
            {
                // Lines are written in order, so the header stays first. The explicit Close inside
                // using is harmless because disposing again has no effect.
                using (sWriter = new StreamWriter(filePath, false, enc))
                {
                    for (int i = 0; i < items.Count(); i++)
                    {
                        sWriter.WriteLine(items[i]);
                    }
                    sWriter.Close();
                }
            }
            catch (Exception ex)
            {
                if(sWriter != null)
                    sWriter.Close();
                MessageBox.Show(ex.Message, "Error");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Lets Revit write the schedule as shown, with tab fields, no quoting and no title or
        /// header and footer rows, into a fresh temporary file name split into folder and name. It
        /// always returns true, because a failure in Export propagates as an exception.
        /// </summary>
        public bool DoViewScheduleExport(ViewSchedule vs, out string filePath)
        {
            var options = new ViewScheduleExportOptions();
            options.HeadersFootersBlanks = false;
            options.Title = false;
            options.FieldDelimiter = "\t";
            options.TextQualifier = ExportTextQualifier.None;

            // Get Temp FilePath
            filePath = Path.GetTempFileName();
            var directory = Path.GetDirectoryName(filePath);
            var filename = Path.GetFileName(filePath);
            // Export writes into the folder under the given name, reusing the empty file that
            // GetTempFileName created.
            vs.Export(directory, filename, options);

            return true;
        }

        /// <summary>
        /// Gives an empty string for a null element or a missing or null IFC_GUID value, so the
        /// export line still gets its id cell.
        /// </summary>
        private string GetIfcGuid(Element e)
        {
            if (e == null)
            {
                return string.Empty;
            }

            return e.get_Parameter(BuiltInParameter.IFC_GUID)?.AsString() ?? string.Empty;
        }
        
        /// <summary>
        /// Finds a parameter by shared GUID or built-in enum, first on the element itself and then
        /// on its type element. Any other object type gives null.
        /// </summary>
        private Parameter GetParameter(Element elem, object data)
        {
            if (data == null)
            {
                return null;
            }

            if (data is Guid)
            {
                var guid = (Guid)data;
                var param = elem.get_Parameter(guid);
                if (param != null)
                {
                    return param;
                }
                // Falling back to the type lets type-level parameters, such as component type
                // values, be exported for each instance.
                var typeId = elem.GetTypeId();
                if (typeId != null)
                {
                    if (Doc.GetElement(typeId) is ElementType type)
                    {
                        var typeParam = type.get_Parameter(guid);
                        if (typeParam != null)
                        {
                            return typeParam;
                        }
                    }
                }
            }
            else if (data is BuiltInParameter)
            {
                var builtInParam = (BuiltInParameter)data;
                var param = elem.get_Parameter(builtInParam);
                if (param != null)
                {
                    return param;
                }
                var typeId = elem.GetTypeId();
                if (typeId != null)
                {
                    if (Doc.GetElement(typeId) is ElementType type)
                    {
                        var typeParam = type.get_Parameter(builtInParam);
                        if (typeParam != null)
                        {
                            return typeParam;
                        }
                    }
                }
            }
            return null;
        }
        #endregion Export

        #region Import
        /// <summary>
        /// Plain holder for one row's reference fields. Every string field starts empty instead of
        /// null.
        /// </summary>
        internal class TFMXData
        {
            public string Guid { get; set; } = string.Empty;
            public string RefPriSysLoc { get; set; } = string.Empty;
            public string RefPriSysClass { get; set; } = string.Empty;
            public string RefPriSysComp { get; set; } = string.Empty;
            public string RefPriSysNo1 { get; set; } = string.Empty;
            public string RefPriSysNo2 { get; set; } = string.Empty;
            public string RefCompOccNo { get; set; } = string.Empty;
            public string RefCompClass { get; set; } = string.Empty;
            public string RefCompTypeNo1 { get; set; } = string.Empty;
            public string RefCompTypeNo2 { get; set; } = string.Empty;
            public Element Element { get; set; }
        }

        /// <summary>
        /// Writes the tagged grid items into their elements inside a single transaction, then
        /// reports how many were processed and how many had no element. Which groups of parameters
        /// get written is decided once, from the grid's column headers, before any row is touched.
        /// </summary>
        public bool DoImport(DataGridView dataGridView1)
        {
            var successCount = 0;
            var missingCount = 0;
            // Each flag is true when the grid has any column of that group. For example, a grid
            // with only RefPriSysClass still writes the system's No1 and No2 from the items, which
            // may be empty.
            var doSystems = DoImportOfType(dataGridView1, SystemProperties);
            var doCompTypes = DoImportOfType(dataGridView1, CompTypeProperties);
            var doCompInst = DoImportOfType(dataGridView1, CompInstProperties);

            using (Transaction t = new Transaction(Doc, "Import TFM Data"))
            {
                t.Start();
                for (var index = 0; index < dataGridView1.Rows.Count; index++)
                {
                    DataGridViewRow row = dataGridView1.Rows[index];

                    // Rows without a CodeStructure tag, such as a blank new row, are skipped and
                    // not counted.
                    if(row.Tag is CodeStructure cs)
                    {
                        if(cs.Element == null)
                        {
                            //No Revit element was found for this Id
                            missingCount++;
                            continue;
                        }
                        bool cellHasParams = false;
                        for (var j = 0; j < row.Cells.Count; j++)
                        {
                            // The availability check and the write run once for each cell of the
                            // row. A row counts as a success if any pass was available.
                            if (!SharedParameterFactory.ElementIsAvailable(cs.Element, out string msg))
                            {
                                continue;
                            }

                            SetRefParameters(cs, doSystems, doCompTypes, doCompInst);
                            cellHasParams = true;
                        }
                        // Success means the parameters were attempted. Individual
                        // SetParameterString results are not checked, so a read-only or missing
                        // parameter still counts.
                        if (cellHasParams)
                        {
                            successCount++;
                        }
                    }
                }
                t.Commit();
            }
            var msg1 = successCount.ToString() + " elements processed.";
            // The missing line only appears when at least one tagged row had no matched element.
            var msg2 = missingCount == 0 ? "" : Environment.NewLine + Environment.NewLine + missingCount.ToString() + " elements MISSING";
            MessageBox.Show(msg1 + msg2,"Report",MessageBoxButtons.OK,MessageBoxIcon.Information);
            return true;
        }

        /// <summary>
        /// Returns true if any grid column header equals any of the given names, ignoring case.
        /// Columns whose header value is null are ignored.
        /// </summary>
        private bool DoImportOfType(DataGridView dgv, List<string> properties)
        {
            foreach (var column in dgv.Columns.Cast<DataGridViewColumn>()
                .Where(dg => dg.HeaderCell.Value != null)
                .Select(dg => (string)dg.HeaderCell.Value))
            {
                foreach (var tfm in properties)
                {
                    if (IsEqual(column, tfm))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Uses culture-sensitive ToLower on both strings, unlike the invariant comparisons in
        /// GetItemValue.
        /// </summary>
        private bool IsEqual(string a, string b)
        {
            a = a.ToLower();
            b = b.ToLower();
            return a == b; 
        }
        /// <summary>
        /// Removes every leading plus sign, so "+A1" and "++A1" both become "A1". Null and empty
        /// values pass through unchanged.
        /// </summary>
        private string FormatRefPriSysLoc(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            value = value.TrimStart('+');
            return value;
        }

        /// <summary>
        /// Writes the location every time, then each group that has a column in the grid. The
        /// override parameters get the same values as the occurrence or type fields next to them.
        /// The full reference string is only written when all three groups are present.
        /// </summary>
        private void SetRefParameters(CodeStructure cs, bool doSystems, bool doCompTypes, bool doCompInst)
        {
            // The stored parameter never keeps the leading plus, whatever the file contained.
            var priSysLocValue = FormatRefPriSysLoc(cs.RefPriSysLoc);
            SetParameterString(cs.Element, SharedParamUtil.GuidRefPriSysLoc, priSysLocValue);
            
            if (doSystems)
            {
                SetParameterString(cs.Element, SharedParamUtil.GuidRefPriSysClass, cs.RefPriSysClass);
                SetParameterString(cs.Element, SharedParamUtil.GuidRefPriSysNo1, cs.RefPriSysNo1);
                SetParameterString(cs.Element, SharedParamUtil.GuidRefPriSysNo2, cs.RefPriSysNo2);
                SetParameterString(cs.Element, SharedParamUtil.GuidRefPriSysOcc, cs.RefPriSysOcc);
                SetParameterString(cs.Element, SharedParamUtil.GuidRefPriSysOverride, cs.RefPriSysOcc);
            }

            if (doCompTypes)
            {
                SetParameterString(cs.Element, SharedParamUtil.GuidRefCompClass, cs.RefCompClass);
                SetParameterString(cs.Element, SharedParamUtil.GuidRefCompTypeNo1, cs.RefCompTypeNo1);
                SetParameterString(cs.Element, SharedParamUtil.GuidRefCompTypeNo2, cs.RefCompTypeNo2);
                SetParameterString(cs.Element, SharedParamUtil.GuidRefCompOcc, cs.RefCompOcc);
                SetParameterString(cs.Element, SharedParamUtil.GuidRefCompType, cs.RefCompType);
                SetParameterString(cs.Element, SharedParamUtil.GuidRefCompTypeOverride, cs.RefCompType);
            }

            if (doCompInst)
            {
                SetParameterString(cs.Element, SharedParamUtil.GuidRefCompInstOverride, cs.RefCompOccNo);
                SetParameterString(cs.Element, SharedParamUtil.GuidRefCompOccNo, cs.RefCompOccNo);
            }

            // Non-short-circuit & on bools, so all three flags must be true.
            if (doSystems & doCompTypes & doCompInst)
            {
                SetParameterString(cs.Element, SharedParamUtil.GuidRefString, cs.RefString);
            }
        }
        /// <summary>
        /// Sets a shared parameter by GUID. It returns false for a null, deleted or invalid
        /// element, or for a parameter that is missing or read-only, so callers can ignore
        /// parameters the element does not carry. The Set call needs an open transaction, which
        /// DoImport provides.
        /// </summary>
        private bool SetParameterString(Element elem, Guid guid, string value)
        {
            if (elem == null)
            {
                return false;
            }

            if (!elem.IsValidObject)
            {
                return false;
            }

            Parameter param = elem.get_Parameter(guid);
            if (param == null || param.IsReadOnly)
            {
                return false;
            }
            return param.Set(value);
        }
        /// <summary>
        /// Stores one cell value in the item field named by the column. Matching is exact and
        /// case-sensitive, so names must use the spelling of the exportable list. Unknown names
        /// change nothing.
        /// </summary>
        private void SetItemValue(ref CodeStructure item, string columnName, string value)
        {
            // A cell holding the literal "<varies>" leaves the field at its previous value instead
            // of storing that text.
            if (value == "<varies>")
            {
                return;
            }

            // There is no case for RefString or the override fields, so files can only set the
            // listed fields, and the rest keep the values from the new CodeStructure.
            switch(columnName)
            {
                case "IfcGUID":
                    item.SortId = value;
                    break;
                case "RefPriSysLoc":
                    item.RefPriSysLoc = value;
                    break;
                case "RefPriSysComp":
                    item.RefPriSysComp = value;
                    break;
                case "RefPriSysClass":
                    item.RefPriSysClass = value;
                    break;
                case "RefPriSysNo1":
                    item.RefPriSysNo1 = value;
                    break;
                case "RefPriSysNo2":
                    item.RefPriSysNo2 = value;
                    break;
                case "RefCompOccNo":
                    item.RefCompOccNo = value;
                    break;
                case "RefCompClass":
                    item.RefCompClass = value;
                    break;
                case "RefCompTypeNo1":
                    item.RefCompTypeNo1 = value;
                    break;
                case "RefCompTypeNo2":
                    item.RefCompTypeNo2 = value;
                    break;
            }
        }
        #endregion Import
    }
}
