/*
 * Gathers the Revit elements for one code-tracker category setting, classifies them with the
 * NS3451 system and NS3457 component calculators, numbers them through a TFMVirtualNumbering,
 * writes the results to shared parameters and shows them in the form's grid. The constructor picks
 * the setting, CanExecute resolves the categories and grid column positions, and Execute then does
 * the work, so the calls must come in that order. Execute collects and filters elements, links
 * dependents or circuit members to their host systems, and writes classifications in one
 * transaction. It writes numbers and parameters in a second transaction and finally rebuilds the
 * grid. If any element is held by another user, the run stops and only a report is shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using CommonUtils;
using ObvoLia.Classifications;
using ObvoLia.Parameters;

namespace ObvoLia
{
    /// <summary>
    /// Holds one run's state: the chosen setting, the resolved category list, the calculators and
    /// the grid column positions are shared by all the methods below.
    /// </summary>
    internal class TFMCore
    {
        private Document Doc { get; set; }
        private UIDocument UIdoc { get; set; }
        /// <summary>
        /// The per-category setting when one exists for the form's category, otherwise the global
        /// setting with the form's category attached; stays null if no settings are stored.
        /// </summary>
        private CodeTrackerStorageEx Settings { get; set; }
        private GlobalSettingsEx GlobalSettings { get; set; }
        private NS3451Calculator _NS3451Calculator { get; set; }
        private NS3457Calculator _NS3457Calculator { get; set; }
        private CategoryItem CategoryItem { get; set; }
        /// <summary>
        /// Grid column positions looked up by column name in CanExecute; SetCellColor treats -1 as
        /// an absent column and skips it.
        /// </summary>
        private int iType { get; set; }
        private int iSys { get; set; }
        private int iSys1 { get; set; }
        private int iSys2 { get; set; }
        private int iCompOcc { get; set; }
        private int iComp { get; set; }
        private int iCompT1 { get; set; }
        private int iCompT2 { get; set; }
        private DataGridView DataGridView { get; set; }
        private string StartPath { get; set; }
        private CodeUI Form { get; set; }
        private ProgressDialog progressDialog { get; set; }
        /// <summary>
        /// Filled by CanExecute and read by element collection and validation to branch on curtain,
        /// roof and panel cases.
        /// </summary>
        private List<BuiltInCategory> BuiltInCats { get; set; } = new List<BuiltInCategory>();
        /// <summary>
        /// One shared style instance is assigned to every cell whose class code is not found in its
        /// standard's table.
        /// </summary>
        private readonly DataGridViewCellStyle StyleError = new()
        {
            Alignment = DataGridViewContentAlignment.MiddleCenter,
            BackColor = System.Drawing.Color.PaleVioletRed
        };
        /// <summary>
        /// The fourteen shared TFM parameters that ResetRefValues blanks on excluded elements; the
        /// location parameter is not among them.
        /// </summary>
        private List<Guid> BuiltInTFMGuids = new List<Guid>()
        {
            SharedParamUtil.GuidRefString,
            SharedParamUtil.GuidRefStringHist1,
            SharedParamUtil.GuidRefStringHist2,
            SharedParamUtil.GuidRefPriSysOcc,
            SharedParamUtil.GuidRefPriSysComp,
            SharedParamUtil.GuidRefPriSysClass,
            SharedParamUtil.GuidRefPriSysNo1,
            SharedParamUtil.GuidRefPriSysNo2,
            SharedParamUtil.GuidRefCompOcc,
            SharedParamUtil.GuidRefCompOccNo,
            SharedParamUtil.GuidRefCompType,
            SharedParamUtil.GuidRefCompClass,
            SharedParamUtil.GuidRefCompTypeNo1,
            SharedParamUtil.GuidRefCompTypeNo2,
        };
        /// <summary>
        /// Maps an element type id to the material resolved for it, so each wall, floor, roof,
        /// ceiling or pad type is looked up once per run.
        /// </summary>
        private Dictionary<ElementId, Material> TypeMaterialCache { get; set; } = new Dictionary<ElementId, Material>();
        /// <summary>
        /// Names of every stored setting except the global one; used to decide whether a category
        /// has its own setting.
        /// </summary>
        private List<string> AllSettingIds { get; set; } = new List<string>();
        public TFMCore(UIDocument uidoc, CodeUI form, ProgressDialog progress)
        {
            Doc = uidoc.Document;
            UIdoc = uidoc;
            Form = form;
            StartPath = Doc.PathName;
            CategoryItem = Form.CategoryItem;
            progressDialog = progress;
            TypeMaterialCache = new Dictionary<ElementId, Material>();
            var name = CategoryItem.Name;
            // If no settings can be read the constructor stops here, leaving Settings,
            // GlobalSettings and DataGridView unset, so CanExecute and Execute would not be
            // usable.
            if (!CodeTrackerStorageEx.GetAllSettings(Doc, out var settings))
            {
                return;
            }
            // The global entry is left out so that a Contains test answers whether a category has
            // a dedicated setting.
            AllSettingIds = settings.Keys.Where(t => t != CodeTrackerUtils._Global).ToList(); ;
            // The setting is chosen by exact name match; for example a category named like a
            // stored key uses that key's setting, and any other name falls back to the global
            // setting.
            if (settings.ContainsKey(CategoryItem.Name))
            {
                Settings = settings[CategoryItem.Name];
                name = CategoryItem.Name;
            }
            else
            {
                Settings = settings[CodeTrackerUtils._Global];
                // The global setting has no category of its own, so the form's category is
                // attached for the collection and validation code that reads
                // Settings.CategoryItem.
                Settings.CategoryItem = CategoryItem;
                name = CodeTrackerUtils._Global;
            }
            GlobalSettings = GlobalSettingsEx.GetSettings(Doc, false);
            // Shows on the form which setting, dedicated or global, this run will use.
            form.lbSettingsName.Text = name;
            DataGridView = Form.dataGridView1;
        }

        /// <summary>
        /// Checks preconditions and prepares the state that Execute and the grid code need; returns
        /// false after telling the user why it stopped.
        /// </summary>
        public bool CanExecute()
        {
            // Stops when the active document path differs from the one stored at construction,
            // because the collected settings and ids belong to that document.
            if (!CodeTrackerUtils.ActiveProjectUnChanged(StartPath, Doc.PathName))
            {

                Form.SelectedRows = new List<DataGridViewRow>();
                MessageBox.Show("Active project has changed please restart function", "Active Project");
                return false;
            }
            if (CodeTrackerUtils.GetCategories(Doc, Settings, out var categories))
            {
                BuiltInCats = categories;
                // Curtain panels or mullions alone are only processed when they have their own
                // setting; otherwise they are handled with curtain systems and walls and this run
                // is refused.
                if (categories.Count == 1)
                {
                    var cat = categories[0];
                    if (cat == BuiltInCategory.OST_CurtainWallPanels || cat == BuiltInCategory.OST_CurtainWallMullions)
                    {
                        // The category's display label is compared with the setting names, so the
                        // setting must be named after that label.
                        var categoryName = LabelUtils.GetLabelFor(cat);
                        if (!AllSettingIds.Contains(categoryName))
                        {
                            MessageBox.Show($"{categoryName} are currently a part of Curtain Systems and Curtain Walls.\nTo process them separately create a dedicated setting for them.", categoryName);
                            return false;
                        }
                    }
                } 
            }
            else
            {
                MessageBox.Show($"Could not get categories");
                return false;
            }
            // Resolved here by column name so AddRow can colour cells even if the columns are
            // reordered; SetCellReadOnly, by contrast, relies on fixed positions 0 to 8.
            iType = CodeTrackerUtils.GetDataGridColumnIndex(DataGridView, "cType");
            iSys = CodeTrackerUtils.GetDataGridColumnIndex(DataGridView, "cRefPriSysClass");
            iSys1 = CodeTrackerUtils.GetDataGridColumnIndex(DataGridView, "cRefPriSysNo1");
            iSys2 = CodeTrackerUtils.GetDataGridColumnIndex(DataGridView, "cRefPriSysNo2");
            iCompOcc = CodeTrackerUtils.GetDataGridColumnIndex(DataGridView, "cRefCompOccNo");
            iComp = CodeTrackerUtils.GetDataGridColumnIndex(DataGridView, "cRefCompClass");
            iCompT1 = CodeTrackerUtils.GetDataGridColumnIndex(DataGridView, "cRefCompTypeNo1");
            iCompT2 = CodeTrackerUtils.GetDataGridColumnIndex(DataGridView, "cRefCompTypeNo2");

            return true;
        }
        /// <summary>
        /// Runs the whole pass: collect, link dependents, classify, number, write parameters,
        /// refresh the grid. Returns false on owner conflicts, cancel or any exception, and true
        /// only when the grid was rebuilt.
        /// </summary>
        public bool Execute(TFMVirtualNumbering numbering)
        {
            // A new dialog replaces the one given to the constructor and is disposed when the
            // method returns; the finally block closes it on every exit path.
            using var dlgProgress = progressDialog = new ProgressDialog(
            string.Format("Analyze classifications"), string.Format("Loading: "),
            0, 1, 100, false, true);
            try
            {
                progressDialog.UseTimer = true;
                // Launch the modeless dialog
                progressDialog.RunDialog();
                // Do some work and iterate the progressDialog.ProgressValue, 
                // Set the text on the progress dialog
                progressDialog.ProgressTextPrefix = $"Analyzing classifications...";

                Form.SelectedRows = new List<DataGridViewRow>();
                // Both calculators are built per run because they capture the current setting,
                // categories and classification mode chosen on the form.
                _NS3451Calculator = new NS3451Calculator(Doc, Settings, BuiltInCats, Form.ClassificationMode);

                _NS3457Calculator = new NS3457Calculator(Doc, Settings, GlobalSettings, BuiltInCats, Form.ClassificationMode);
                var projectLocation = string.Empty;
                // The project-level location value becomes the default location handed to every
                // system through SetLocationData.
                if (CodeTrackerUtils.GetNonEmptyParameterString(Doc.ProjectInformation.get_Parameter(SharedParamUtil.GuidRefPriSysLoc), out var refPriSysLoc))
                {
                    projectLocation = refPriSysLoc;
                }
                // Elements caught by any other stored filter or by the global filter are excluded
                // here and again when dependents are validated.
                var toExclude = GetElementsInFilters();
                // Owners lists users holding elements; ResetRefValues on excluded elements has
                // already been committed by this point even if the run then stops.
                var systemData = GetCodeElementInstance(Settings, toExclude, out var inUse);

                if (inUse.Any()) //if any sub components (children) are in use
                {
                    CoWorkerExit(inUse);
                    progressDialog.CloseIt();
                    return false;
                }

                // With dependents enabled each collected item is treated as a system host, and its
                // members are gathered either from the circuit (electrical circuit setting) or
                // from dependent elements.
                for (int i = 0; i < systemData.Count(); i++)
                {
                    if (Settings.IncludeDependents)
                    {
                        systemData[i].IsSystem = true;
                        if (Settings.CategoryItem.SelectionId == (int)BuiltInCategory.OST_ElectricalCircuit)
                        {
                            var es = systemData[i].Element as ElectricalSystem;

                            // A circuit caught by a filter keeps no members, but it stays in
                            // systemData and is still classified.
                            if (!toExclude.Contains(es.Id))
                            {
                                    var items = es.Elements.Cast<Element>().Select(elem => elem).ToList();

                                    // Members pass the same validation as hosts, with isDependents
                                    // set so categories that have their own setting are left to
                                    // that setting.
                                    var circuitMembers = ValidateElements(toExclude, items, true, out var circuitOwners);

                                    if (circuitOwners.Any())
                                    {
                                        // One locked circuit member aborts the whole run before
                                        // any classification is written.
                                        CoWorkerExit(circuitOwners);
                                        return false;
                                    }
                                    // Each member is flagged and linked back to its host, so later
                                    // steps copy the host's system class and numbers onto it.
                                    systemData[i].Members = circuitMembers;
                                    systemData[i].Members.ForEach(t => t.IsMember = true);
                                    systemData[i].Members.ForEach(t => t.System = systemData[i]);
                            }
                        }
                        else
                        {
                            // Only dependents in CodeTrackerUtils.DependentCategories are
                            // considered, for example fittings hosted by a system.
                            var dependents = systemData[i].Element.GetDependentElements(new ElementMulticategoryFilter(CodeTrackerUtils.DependentCategories)); 
                            if (dependents.Any())
                            {
                                // The host itself is removed from its own dependents so it does
                                // not appear as its own member.
                                IEnumerable<Element> dependentElements = new FilteredElementCollector(Doc, dependents).WhereElementIsNotElementType().Where(t => t.Id != systemData[i].Element.Id);

                                var dependentSubSet = ValidateElements(toExclude, dependentElements.ToList(), true, out var dependentOwners); //any system fitting or such will also get another ref number
                                
                                if (dependentOwners.Any())
                                {
                                    CoWorkerExit(dependentOwners);
                                    return false;
                                }
                                systemData[i].Members = dependentSubSet;
                                systemData[i].Members.ForEach(t => t.IsMember = true);
                                systemData[i].Members.ForEach(t => t.System = systemData[i]);
                            }
                        }
                    }
                }
                
                progressDialog.ProgressMax = systemData.Count();
                progressDialog.ProgressText = $"Analyzing...";

                // All classification reads and detections for hosts and members happen in this
                // single transaction; each host is analysed before its members because members
                // inherit from it.
                using (Transaction t = new Transaction(Doc, "Set Classifications"))
                {
                    t.Start();

                    for (int cs = 0; cs < systemData.Count(); cs++)
                    {
                        // Location is set before analysis so that the analysis sees the project
                        // location when the element carries none.
                        CodeTrackerUtils.SetLocationData(systemData[cs], projectLocation);
                        AnalyzeSystems(systemData[cs]);
                        AnalyzeComponents(systemData[cs]);
                        for (int cc = 0; cc < (systemData[cs].Members.Count); cc++)
                        {
                            // Cancelling returns inside the using block, so the transaction is
                            // disposed without Commit and Revit rolls back what was set in it.
                            if (progressDialog.CancelPending)
                            {
                                return false;
                            }

                            // Members always take the host's system class and first number; the
                            // second number is inherited only when the host's value is locked.
                            systemData[cs].Members[cc].RefPriSysClass = systemData[cs].RefPriSysClass;
                            systemData[cs].Members[cc].RefPriSysNo1 = systemData[cs].RefPriSysNo1;
                            if (systemData[cs].Members[cc].System.ParameterStatus.RefPriSysNo2Locked)
                            {
                                systemData[cs].Members[cc].RefPriSysNo2 = systemData[cs].RefPriSysNo2;
                            }
                            else
                            {
                                // An unlocked host lets each member keep its own second number,
                                // read from the configured parameter, when it is short enough.
                                if (CodeTrackerUtils.GetParameterDataValue(systemData[cs].Members[cc], Settings.IdRefPriSysNo2, out var refPriSysNo2Value))
                                {
                                    if (string.IsNullOrEmpty(refPriSysNo2Value))
                                    {
                                        systemData[cs].Members[cc].RefPriSysNo2 = string.Empty;
                                    }

                                    // Values under five characters are kept and locked. For
                                    // example "123" parses and locks as "123", while "AB12" fails
                                    // the parse and falls through to the regex below. "12345"
                                    // takes neither branch.
                                    if (refPriSysNo2Value.Length < 5 && int.TryParse(refPriSysNo2Value, out int no2))
                                    {
                                        systemData[cs].Members[cc].RefPriSysNo2 = refPriSysNo2Value;
                                        systemData[cs].Members[cc].ParameterStatus.RefPriSysNo2Locked = !string.IsNullOrEmpty(refPriSysNo2Value);
                                    }
                                    else
                                    {
                                        // Keeps only the trailing digits. For example "AB12"
                                        // matches "12", which is stored and locked; a value with
                                        // no trailing digits leaves the member's number unchanged.
                                        Match m = new Regex(@"\d+$").Match(refPriSysNo2Value);
                                        if (m.Success && refPriSysNo2Value.Length < 5)
                                        {
                                            systemData[cs].Members[cc].RefPriSysNo2 = m.Value;
                                            systemData[cs].Members[cc].ParameterStatus.RefPriSysNo2Locked = true;
                                        }
                                    }
                                }
                            }

                            // A member's own non-empty location overrides the one inherited from
                            // its host.
                            if (CodeTrackerUtils.GetNonEmptyParameterString(systemData[cs].Members[cc].Element.get_Parameter(SharedParamUtil.GuidRefPriSysLoc), out var sysLoc))
                            {
                                systemData[cs].Members[cc].RefPriSysLoc = sysLoc;
                            }

                            // Components are analysed per member too, because component class and
                            // type numbers belong to each element, not to the system.
                            AnalyzeComponents(systemData[cs].Members[cc]);
                        }
                    }
                    t.Commit();
                }

                progressDialog.ProgressText = $"Numbering...";
                if (progressDialog.CancelPending)
                {
                    return false;
                }

                // A full reset clears the numbering caches for hosts and members; otherwise
                // existing numbers are gathered first so new ones avoid them.
                if (Form.ResetAll)
                {
                    numbering.ResetAllCache(systemData);
                    numbering.ResetAllCache(systemData.SelectMany(t => t.Members));
                }
                else
                {
                    numbering.GetSystemNumbering(systemData, Form.ResetAll);
                    numbering.GetSystemNumbering(systemData.SelectMany(t => t.Members), Form.ResetAll);
                    numbering.GetComponentNumbering(systemData, Form.ResetAll);
                    numbering.GetComponentNumbering(systemData.SelectMany(t => t.Members), Form.ResetAll);
                }

                // The second transaction writes numbers and then every TFM parameter, using the
                // values prepared above.
                using (Transaction t = new Transaction(Doc, "Set Remaining Numbering"))
                {
                    t.Start();
                    //set tables first
                    numbering.SetSystemNumbering(systemData, Form.ResetAll);

                    if (Settings.IncludeDependents)
                    {
                        var all = systemData.AsEnumerable();

                        var members = systemData.SelectMany(t => t.Members);
                        foreach (var member in members)
                        {
                            // Members are written with their host's final first number
                            // immediately, so the automatic second numbering below sees the
                            // updated value.
                            member.RefPriSysNo1 = member.System.RefPriSysNo1;
                            CodeTrackerUtils.SetParameterString(member.Element, SharedParamUtil.GuidRefPriSysNo1, member.RefPriSysNo1);
                        }
                        // Union gives hosts followed by members; component and occurrence
                        // numbering then run over both sets together.
                        all = all.Union(members);
                        //set side info by first num list 
                        numbering.SetAutoRefPriSysNo2(members, Form.ResetAll);

                        numbering.SetComponentNumbering(all, Form.ResetAll);

                        numbering.SetAutoRefCompOccNo(all, Form.ResetAll);
                    }
                    else
                    {

                        numbering.SetComponentNumbering(systemData, Form.ResetAll);

                        numbering.SetAutoRefCompOccNo(systemData, Form.ResetAll);

                    }

                    // Hosts and members are written in the same order they were numbered;
                    // UpdateParameters writes combined values, then system values, then component
                    // values.
                    for (int cs = 0; cs < systemData.Count(); cs++)
                    {
                        UpdateParameters(systemData[cs]);
                        for (int cc = 0; cc < (systemData[cs].Members.Count); cc++)
                        {
                            UpdateParameters(systemData[cs].Members[cc]);
                        }
                    }

                    t.Commit();
                }

                PopulateDataGridView(systemData);
            }
            catch (Exception e)
            {
                // Any exception is shown as a plain message and the run reports failure;
                // transactions still open are disposed by their using blocks.
                MessageBox.Show(e.Message);
                progressDialog?.CloseIt();
                return false;
            }
            finally
            {
                progressDialog?.CloseIt();
            }
            return true;
        }

        /// <summary>
        /// Puts a header line in front of the list it is given, so the caller's list is changed,
        /// shows it in a Report window and always returns false so callers can return its result.
        /// </summary>
        internal bool CoWorkerExit(List<string> coworkers)
        {
            string first;
            // The header wording depends on whether any numbering part is automatic, since
            // automatic numbering cannot be completed while elements are locked.
            if (IsAutoSettings())
            {
                first = "Auto numbering is in use, the following needs to be resolved first:";
            }
            else
            {
                first = "Cannot update TFM parameters before the following is resolved: (You can always do this later)";
            }
            coworkers.Insert(0, first);
            new Report(coworkers).Show();
            return false;
        }

        /// <summary>
        /// True when any of the five numbering parameters is set to _Auto; class parameters are not
        /// checked.
        /// </summary>
        internal bool IsAutoSettings()
        {
            var no1Auto = Settings.IdRefPriSysNo1.Name == CodeTrackerUtils._Auto;
            var no2Auto = Settings.IdRefPriSysNo2.Name == CodeTrackerUtils._Auto;
            var occAuto = Settings.IdRefCompOccNo.Name == CodeTrackerUtils._Auto;
            var no1CompAuto = Settings.IdRefCompTypeNo1.Name == CodeTrackerUtils._Auto;
            var no2CompAuto = Settings.IdRefCompTypeNo2.Name == CodeTrackerUtils._Auto;

            return no1Auto || no2Auto || occAuto || no1CompAuto || no2CompAuto;
        }

        /// <summary>
        /// The main material is resolved before the existing values are read and the system class
        /// is detected. Detection runs only when no system class was found on the element.
        /// </summary>
        private void AnalyzeSystems(CodeStructure item)
        {
            SetMainMaterial(item);
            _NS3451Calculator.GetExistingRefPriSysValues(item);
            if (string.IsNullOrEmpty(item.RefPriSysClass))
            {
                _NS3451Calculator.DetectRefPriSysClass(item);
            }
        }
        /// <summary>
        /// The system class is always written; each number is written only when its setting is not
        /// automatic or when the item's value is locked.
        /// </summary>
        internal void UpdateSystemParameters(CodeStructure cs)
        {
            CodeTrackerUtils.SetParameterString(cs.Element, SharedParamUtil.GuidRefPriSysClass, cs.RefPriSysClass);
            // Reads the form's setting rather than the Settings field; both are expected to
            // describe the same configuration.
            if (Form.Settings.IdRefPriSysNo1.Name != CodeTrackerUtils._Auto || cs.ParameterStatus.RefPriSysNo1Locked)
            {
                CodeTrackerUtils.SetParameterString(cs.Element, SharedParamUtil.GuidRefPriSysNo1, cs.RefPriSysNo1);
            }
            if (Form.Settings.IdRefPriSysNo2.Name != CodeTrackerUtils._Auto || cs.ParameterStatus.RefPriSysNo2Locked)
            {
                CodeTrackerUtils.SetParameterString(cs.Element, SharedParamUtil.GuidRefPriSysNo2, cs.RefPriSysNo2);
            }

        }
        /// <summary>
        /// Same rule as the system parameters: the class is always written, while occurrence and
        /// type numbers are skipped when their setting is automatic and the value is unlocked.
        /// </summary>
        internal void UpdateComponentParameters(CodeStructure cs)
        {
            CodeTrackerUtils.SetParameterString(cs.Element, SharedParamUtil.GuidRefCompClass, cs.RefCompClass);
            if (Form.Settings.IdRefCompOccNo.Name != CodeTrackerUtils._Auto || cs.ParameterStatus.RefCompOccNoLocked)
            {
                CodeTrackerUtils.SetParameterString(cs.Element, SharedParamUtil.GuidRefCompOccNo, cs.RefCompOccNo);
            }
            if (Form.Settings.IdRefCompTypeNo1.Name != CodeTrackerUtils._Auto || cs.ParameterStatus.RefCompTypeNo1Locked)
            {
                CodeTrackerUtils.SetParameterString(cs.Element, SharedParamUtil.GuidRefCompTypeNo1, cs.RefCompTypeNo1);
            }
            if (Form.Settings.IdRefCompTypeNo2.Name != CodeTrackerUtils._Auto || cs.ParameterStatus.RefCompTypeNo2Locked)
            {
                CodeTrackerUtils.SetParameterString(cs.Element, SharedParamUtil.GuidRefCompTypeNo2, cs.RefCompTypeNo2);
            }
        }
        internal void UpdateParameters(CodeStructure cs)
        {
            UpdateCombinedParameters(cs);
            UpdateSystemParameters(cs);
            UpdateComponentParameters(cs);
        }
        /// <summary>
        /// Writes the derived strings (location, full reference, occurrences, component type) and
        /// IFC values; these have no lock rules and are always written.
        /// </summary>
        internal void UpdateCombinedParameters(CodeStructure cs)
        {
            // Location is normalised by FormatRefPriSysLoc before writing, so the stored text may
            // differ from cs.RefPriSysLoc.
            string formattedRefPriSysLoc = CodeTrackerUtils.FormatRefPriSysLoc(cs.RefPriSysLoc);
            CodeTrackerUtils.SetParameterString(cs.Element, SharedParamUtil.GuidRefPriSysLoc, formattedRefPriSysLoc);
            CodeTrackerUtils.SetParameterString(cs.Element, SharedParamUtil.GuidRefString, cs.RefString);
            CodeTrackerUtils.SetParameterString(cs.Element, SharedParamUtil.GuidRefPriSysOcc, cs.RefPriSysOcc);
            CodeTrackerUtils.SetParameterString(cs.Element, SharedParamUtil.GuidRefCompOcc, cs.RefCompOcc);
            CodeTrackerUtils.SetParameterString(cs.Element, SharedParamUtil.GuidRefCompType, cs.RefCompType);
            CodeTrackerUtils.UpdateIFCParameters(GlobalSettings, cs);
        }
        /// <summary>
        /// Mirrors AnalyzeSystems for NS3457: existing component values are read first, and
        /// detection runs only when no component class was found.
        /// </summary>
        private void AnalyzeComponents(CodeStructure item)
        {
            _NS3457Calculator.GetExistingRefCompValues(item);
            if (string.IsNullOrEmpty(item.RefCompClass))
            {
                _NS3457Calculator.DetectRefCompClass(item);
            }
        }
        /// <summary>
        /// Rebuilds every row from data and stores in the grid's Tag a map from each host row index
        /// to its members' row indices.
        /// </summary>
        private void PopulateDataGridView(IEnumerable<CodeStructure> data)
        {
            // Sort column and direction are captured before the rows are cleared; None counts as
            // ascending.
            var selected = DataGridView.SortedColumn;
            var sortDirection = ((DataGridView.SortOrder == SortOrder.Ascending || DataGridView.SortOrder == SortOrder.None) ? ListSortDirection.Ascending : ListSortDirection.Descending);
            // Initial is true only when the grid had no rows before this call, so the sort below
            // is applied once, on the first fill.
            var initial = DataGridView.Rows.Count == 0;

            DataGridView.Rows.Clear();
            // With dependents, sorting is switched off so member rows stay directly below their
            // host row.
            if (Settings.IncludeDependents)
            {
                foreach (DataGridViewColumn column in Form.dataGridView1.Columns)
                {
                    column.SortMode = DataGridViewColumnSortMode.NotSortable;
                }
            }
            else
            {
                foreach (DataGridViewColumn column in Form.dataGridView1.Columns)
                {
                    column.SortMode = DataGridViewColumnSortMode.Automatic;
                }
                if (selected == null)
                {
                    // With no sorted column yet, the first column is used.
                    selected = DataGridView.Columns[0];
                }
                if (initial)
                {
                    DataGridView.Sort(selected, sortDirection);
                }
            }

            SortedDictionary<int, List<int>> sortedDictionary = new SortedDictionary<int, List<int>>();
            for (int i = 0; i < data.Count(); i++)
            {
                var item = data.ElementAt(i);

                // A host that AddRow skips loses its members too, since they are only added inside
                // this branch.
                if (AddRow(item, out int outerIndex))
                {
                    //get index of newly created row and insert list
                    List<int> memberRows = new List<int>();
                    for (int j = 0; j < item.Members.Count; j++)
                    {
                        if (AddRow(item.Members[j], out int innerIndex))
                        {
                            memberRows.Add(innerIndex);
                        }
                    }
                    // Keys are row indices returned by Rows.Add, so each is unique within one
                    // fill; skipped members are simply absent from a host's list.
                    sortedDictionary.Add(outerIndex, memberRows);
                }
            };

            //edit list so that is refers to list of system members and their rows
            DataGridView.Tag = sortedDictionary;
            DataGridView.Refresh();
        }
        /// <summary>
        /// Adds one styled row and returns its index; invalid, excluded, missing or deleted
        /// elements get no row and rowIndex stays -1.
        /// </summary>
        private bool AddRow(CodeStructure item, out int rowIndex)
        {
            rowIndex = -1;
            if (item.Invalid || item.IsExcluded || item.Element == null || !item.Element.IsValidObject)
            {
                return false;
            }

            var row = CreateDataGridRow(item);
            SetCellReadOnly(row, item);
            // Columns 0 and 1 receive a placeholder value and are never shown as locked, so they
            // get only the member italics or the host and default colours.
            SetCellColor(row.Cells, item, 0, "_", false, item.IsMember);
            SetCellColor(row.Cells, item, 1, "_", false, item.IsMember);
            SetCellColor(row.Cells, item, iSys, item.RefPriSysClass, item.ParameterStatus.RefPriSysClassLocked, item.IsMember);
            SetCellColor(row.Cells, item, iSys1, item.RefPriSysNo1, item.ParameterStatus.RefPriSysNo1Locked, item.IsMember);
            // From the second system number on, isSystemMember is not passed, so member rows get
            // lock or host colours in these columns.
            SetCellColor(row.Cells, item, iSys2, item.RefPriSysNo2, item.ParameterStatus.RefPriSysNo2Locked);
            SetCellColor(row.Cells, item, iCompOcc, item.RefCompOccNo, item.ParameterStatus.RefCompOccNoLocked);
            SetCellColor(row.Cells, item, iComp, item.RefCompClass, item.ParameterStatus.RefCompClassLocked);
            SetCellColor(row.Cells, item, iCompT1, item.RefCompTypeNo1, item.ParameterStatus.RefCompTypeNo1Locked);
            SetCellColor(row.Cells, item, iCompT2, item.RefCompTypeNo2, item.ParameterStatus.RefCompTypeNo2Locked);

            // An error style overrides the colour set above when a non-empty class code is not a
            // key in the NS3451 table.
            if (!string.IsNullOrEmpty(item.RefPriSysClass) && !NS3451Calculator.NS3451.ContainsKey(item.RefPriSysClass))
            {
                row.Cells[iSys].Style = StyleError;
            }
            if (!string.IsNullOrEmpty(item.RefCompClass) && !NS3457Calculator.NS3457.ContainsKey(item.RefCompClass))
            {
                row.Cells[iComp].Style = StyleError;
            }

            rowIndex = this.DataGridView.Rows.Add(row);
            return true;
        }

        /// <summary>
        /// Orders by FamilyAndType using SortByStringComparer and returns a new list.
        /// </summary>
        private List<CodeStructure> SortData(IEnumerable<CodeStructure> data)
        {
            return data.OrderBy(t => t.FamilyAndType, new SortByStringComparer()).ToList();
        }
        /// <summary>
        /// Works by fixed cell position, which must match the order built in CreateRowArray: 0
        /// name, 1 reference, 2 system class, 3 first number, 4 second number, 5 occurrence, 6
        /// component class, 7 and 8 type numbers.
        /// </summary>
        internal void SetCellReadOnly(DataGridViewRow row, CodeStructure item)
        {
            for (int i = 0; i < row.Cells.Count; i++)
            {
                DataGridViewCell cell = row.Cells[i];
                if (i < 2)
                {
                    // Name, reference string and system class are never edited in the grid.
                    cell.ReadOnly = true;
                }
                else if (i == 2)
                {
                    cell.ReadOnly = true;
                }
                else if (i == 3)
                {
                    // Members show their host's first number, so it is read-only for them, as it
                    // is when the setting is _None.
                    if (item.IsMember || Settings.IdRefPriSysNo1.Name == CodeTrackerUtils._None)
                    {
                        cell.ReadOnly = true;
                    }
                    else
                    {
                        if (Settings.IdRefPriSysNo1.Name == CodeTrackerUtils._Auto)
                        {
                            // With automatic numbering, editability of the number follows the lock
                            // state of the system class parameter rather than its own.
                            cell.ReadOnly = CodeTrackerUtils.IsReadOnly(Settings.IdRefPriSysClass, item);
                        }
                        else
                        {
                            cell.ReadOnly = CodeTrackerUtils.IsReadOnly(Settings.IdRefPriSysNo1, item);
                        }
                    }
                }
                else if (i == 4)
                {
                    if (Settings.IdRefPriSysNo2.Name == CodeTrackerUtils._None)
                    {
                        cell.ReadOnly = true;
                    }
                    else
                    {
                        if (Settings.IdRefPriSysNo2.Name == CodeTrackerUtils._Auto)
                        {
                            cell.ReadOnly = CodeTrackerUtils.IsReadOnly(Settings.IdRefPriSysClass, item);
                        }
                        else
                        {
                            cell.ReadOnly = CodeTrackerUtils.IsReadOnly(Settings.IdRefPriSysNo2, item);
                        }
                    }
                }
                else if (i == 5)
                {
                    // Occurrence numbers are read-only for both automatic and _None settings;
                    // otherwise the parameter's own lock decides.
                    var reset = Form.Settings.IdRefCompOccNo.Name == CodeTrackerUtils._Auto || Form.Settings.IdRefCompOccNo.Name == CodeTrackerUtils._None;

                    cell.ReadOnly = reset || CodeTrackerUtils.IsReadOnly(Settings.IdRefCompOccNo, item);
                }
                else if (i == 6)
                {
                    // Component class is read-only.
                    cell.ReadOnly = true;
                }
                else if (i == 7)
                {
                    if (Settings.IdRefCompTypeNo1.Name == CodeTrackerUtils._None)
                    {
                        cell.ReadOnly = true;
                    }
                    else
                    {
                        if (Settings.IdRefCompTypeNo1.Name == CodeTrackerUtils._Auto)
                        {
                            // As for system numbers, an automatic type number follows the
                            // component class parameter's read-only state.
                            cell.ReadOnly = CodeTrackerUtils.IsReadOnly(Settings.IdRefCompClass, item);
                        }
                        else
                        {
                            cell.ReadOnly = CodeTrackerUtils.IsReadOnly(Settings.IdRefCompTypeNo1, item);
                        }
                    }
                }
                else if (i == 8)
                {
                    if (Settings.IdRefCompTypeNo2.Name == CodeTrackerUtils._None)
                    {
                        cell.ReadOnly = true;
                    }
                    else
                    {
                        if (Settings.IdRefCompTypeNo2.Name == CodeTrackerUtils._Auto)
                        {
                            cell.ReadOnly = CodeTrackerUtils.IsReadOnly(Settings.IdRefCompClass, item);
                        }
                        else
                        {
                            cell.ReadOnly = CodeTrackerUtils.IsReadOnly(Settings.IdRefCompTypeNo2, item);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Colour rules in priority order: -1 skips, member cells get italics only, locked cells
        /// grey, hosts of a system-host setting blue, everything else white.
        /// </summary>
        private void SetCellColor(DataGridViewCellCollection cells, CodeStructure item, int i, string value, bool isLocked, bool isSystemMember = false)
        {
            if (i == -1) return;

            if (isSystemMember)
            {
                // The member branch returns before any background is set, so member cells keep the
                // default background.
                cells[i].Style.Font = new System.Drawing.Font(Control.DefaultFont, System.Drawing.FontStyle.Italic);
                return;
            }
            if (isLocked)
            {
                cells[i].Style.BackColor = System.Drawing.Color.LightGray;
                return;
            }
            // The host check uses item.IsMember rather than the isSystemMember argument, so member
            // rows in the later columns are never coloured blue.
            if (CodeTrackerUtils.IsSystemHost(Form.Settings) && !item.IsMember)
            {
                cells[i].Style.BackColor = System.Drawing.Color.PowderBlue;
                return;
            }
            cells[i].Style.BackColor = System.Drawing.Color.White;
        }
        /// <summary>
        /// The row's Tag holds the CodeStructure so grid handlers can reach the item behind a row.
        /// </summary>
        private DataGridViewRow CreateDataGridRow(CodeStructure c)
        {
            string[] rowArray = CreateRowArray(c);
            DataGridViewRow dataGridViewRow = new DataGridViewRow() { Tag = c };
            dataGridViewRow.CreateCells(DataGridView, rowArray);
            return dataGridViewRow;
        }

        private string[] CreateRowArray(CodeStructure c)
        {
            // MEP systems show their occurrence text and other elements their family and type; an
            // empty occurrence value always falls back to the element name, whatever the element
            // is.
            var element = c.Element is MEPSystem ? c.RefPriSysOcc : c.FamilyAndType;
            if (string.IsNullOrEmpty(c.RefPriSysOcc))
            {
                element = c.Element.Name;
            }
            var list = new List<string>()
            {
                element,
                c.RefString,
                c.RefPriSysVisible,
                c.System.RefPriSysNo1,
                c.RefPriSysNo2,
                c.RefCompOccNo,
                c.RefCompClassVisible,
                c.RefCompTypeNo1,
                c.RefCompTypeNo2
            };
            return list.ToArray();
        }
        /// <summary>
        /// Finds one material per type to guide class detection: the structural material for wall
        /// and floor types, the last compound layer for ceiling, roof and pad types.
        /// </summary>
        void SetMainMaterial(CodeStructure item)
        {
            if (item.ElementType == null)
            {
                return;
            }
            // Only successful lookups are cached, so types with no resolvable material are looked
            // up again for every instance.
            if (TypeMaterialCache.ContainsKey(item.ElementType.Id))
            {
                item.SignificantMaterial = TypeMaterialCache[item.ElementType.Id];
                return;
            }
            var elementType = item.ElementType;
            if (elementType is WallType || elementType is FloorType)
            {
                if (CodeTrackerUtils.GetParameterValueAsElementId(item.ElementType, BuiltInParameter.STRUCTURAL_MATERIAL_PARAM, out ElementId materialId))
                {
                    if (Doc.GetElement(materialId) is Material material)
                    {
                        item.SignificantMaterial = material;
                        TypeMaterialCache.Add(item.ElementType.Id, material);
                        return;
                    }
                }
            }
            else if (elementType is CeilingType || elementType is RoofType || elementType is BuildingPadType)
            {
                if(CodeTrackerUtils.GetCompoundStructure(item.ElementType, out var cs))
                {
                    // The layer at index LayerCount - 1 is used; for example a three-layer roof
                    // type takes the material of layer 2.
                    ElementId mainMaterialId = cs.GetMaterialId(cs.LayerCount - 1);
                    if (Doc.GetElement(mainMaterialId) is Material material)
                    {
                        item.SignificantMaterial = material;
                        TypeMaterialCache.Add(item.ElementType.Id, material);
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the element source for the setting's category, then passes every candidate
        /// through ValidateElements as top-level items.
        /// </summary>
        private List<CodeStructure> GetCodeElementInstance(CodeTrackerStorageEx settings, List<ElementId> toExclude, out List<string> owners)
        {
            owners = new List<string>();
            var elements = new List<Element>();
            if (settings.CategoryItem.IsCustomCircuitCategory)
            {
                // The system type is the text after the first colon, trimmed; for example a name
                // of "Circuits: Data" yields "Data". A name with no colon would throw here.
                var systemTypeName = settings.CategoryItem.Name.Split(':')[1].Trim();
                elements = GetElectricalSystemElements(systemTypeName);
            }
            else if (settings.CategoryItem.IsPanelBoardCategory)
            {
                elements = GetPanelsWithCircuits();
            }
            else
            {
                // A category item backed by a stored parameter filter takes its elements straight
                // from that filter, ahead of the special cases below.
                if (CodeTrackerUtils.GetParameterFilterElement(Doc, settings.CategoryItem.SelectionId, out var filter))
                {
                    elements = CodeTrackerUtils.GetElementsByFilter(filter);
                }
                else
                {
                    // A curtain systems setting also takes roofs whose type family is "Sloped
                    // Glazing", since those act as glazing systems.
                    if (BuiltInCats.Count == 1 && BuiltInCats.Contains(BuiltInCategory.OST_CurtaSystem))
                    {
                        ElementCategoryFilter roofFilter = new ElementCategoryFilter(BuiltInCategory.OST_Roofs);
                        FilteredElementCollector roofCollector = new FilteredElementCollector(Doc).WhereElementIsNotElementType().WherePasses(roofFilter);

                        foreach (var element in roofCollector)
                        {
                            if (Doc.GetElement(element.GetTypeId()) is RoofType rt && rt.FamilyName == "Sloped Glazing")
                            {
                                elements.Add(element);
                            }
                        }
                        var curtainSystems = new FilteredElementCollector(Doc).WhereElementIsNotElementType().OfCategoryId(new ElementId(BuiltInCategory.OST_CurtaSystem));
                        foreach (var element in curtainSystems)
                        {
                            elements.Add(element);
                        }

                    }
                    else if (BuiltInCats.Count == 1 && BuiltInCats.Contains(BuiltInCategory.OST_Roofs))
                    {
                        ElementCategoryFilter roofFilter = new ElementCategoryFilter(BuiltInCategory.OST_Roofs);
                        FilteredElementCollector roofCollector = new FilteredElementCollector(Doc).WhereElementIsNotElementType().WherePasses(roofFilter);

                        foreach (var element in roofCollector)
                        {
                            if (Doc.GetElement(element.GetTypeId()) is RoofType rt && rt.FamilyName != "Sloped Glazing")
                            {
                                elements.Add(element);
                            }
                        }
                    }
                    else if (settings.CategoryItem.SelectionId == (int)BuiltInCategory.OST_ElectricalCircuit)
                    {
                        ElementCategoryFilter ecFilter = new ElementCategoryFilter(BuiltInCategory.OST_ElectricalCircuit);
                        elements = new FilteredElementCollector(Doc).WhereElementIsNotElementType().WherePasses(ecFilter).ToList();
                    }
                    else
                    {
                        ElementMulticategoryFilter filterMC = new ElementMulticategoryFilter(BuiltInCats);
                        elements = new FilteredElementCollector(Doc).WhereElementIsNotElementType().WherePasses(filterMC).ToList();
                    }
                }
            }

            return ValidateElements(toExclude, elements, false, out owners);
        }

        /// <summary>
        /// Filters candidates to those this setting should number and wraps each in a CodeStructure
        /// with its type. Elements held by another user are reported in owners instead, unless
        /// deleted in central.
        /// </summary>
        private List<CodeStructure> ValidateElements(List<ElementId> toExclude, List<Element> elements, bool isDependents, out List<string> owners)
        {
            owners = new List<string>();
            var elementList = new List<Element>();
            // The phase comes from the setting's PhaseId; when it resolves to a Phase, only
            // elements that are New in that phase pass.
            var scope = (Doc.GetElement(new ElementId(Settings.PhaseId)) as Phase);
            ElementPhaseStatusFilter phaseFilter = null;

            if (scope != null)
            {
                phaseFilter = new ElementPhaseStatusFilter(scope.Id, ElementOnPhaseStatus.New);
            }

            // A transaction is needed because excluded elements have their reference values
            // cleared while they are filtered.
            using (Transaction t = new Transaction(Doc, "Get Elements"))
            {
                t.Start();

                foreach (var element in elements)
                {
                    if (!SharedParameterFactory.ElementIsAvailable(element, out string owner, out ModelUpdatesStatus status))
                    {
                        if (status != ModelUpdatesStatus.DeletedInCentral)
                        {
                            owners.Add(owner);
                        }
                    }
                    else
                    {
                        // Elements caught by other filters are skipped without clearing, unlike
                        // elements flagged as excluded, whose TFM values are blanked.
                        if (toExclude.Contains(element.Id))
                        {
                            continue;
                        }
                        if (CodeTrackerUtils.IsExcluded(element))
                        {
                            ResetRefValues(element);
                            continue;
                        }

                        // Only main-model elements and those in primary design options are
                        // numbered.
                        if (element.DesignOption != null && !element.DesignOption.IsPrimary)
                        {
                            continue;
                        }

                        if (phaseFilter != null)
                        {
                            if (!phaseFilter.PassesFilter(element))
                            {
                                continue;
                            }
                        }

                        if (IsDummyPlaceholder(element))
                        {
                            continue;
                        }

                        bool isEquipmentCategory = Settings.CategoryItem.IsCustomCircuitCategory || Settings.CategoryItem.IsPanelBoardCategory;
                        // Elements connected to electrical systems are left to the circuit and
                        // panel settings, so other settings skip them.
                        bool isElectricalEquipment = (element is FamilyInstance fi && fi.MEPModel != null && fi.MEPModel.GetElectricalSystems().Any());

                        if (!isEquipmentCategory && isElectricalEquipment)
                        {
                            continue;
                        }
                        var isCurtainMember = CodeTrackerUtils.IsCurtainMember(element);
                        var anyMatch = AllSettingIds.Contains(element.Category.Name);
                        // A dependent whose category has its own setting is left to that setting,
                        // except under custom circuit settings where every circuit member belongs
                        // to the circuit.
                        if (isDependents)
                        {
                            if (anyMatch && !Settings.CategoryItem.IsCustomCircuitCategory) continue;
                        }
                        else
                        {
                            // Top-level curtain panels and mullions are only taken when their
                            // category has a dedicated setting.
                            if (isCurtainMember && !anyMatch)
                            {
                                continue;
                            }
                        }

                        if (element is Wall && !isCurtainMember)
                        {
                            bool isCurtainWall = element is Wall wall && wall.WallType.Kind == WallKind.Curtain;
                            // A curtain walls setting takes only curtain walls; any other wall
                            // setting takes only non-curtain walls.
                            if (CategoryItem.Name == CodeTrackerUtils._CurtainWalls)
                            {
                                if (isCurtainWall)
                                {
                                    elementList.Add(element);
                                }
                            }
                            else
                            {
                                if (!isCurtainWall)
                                {
                                    elementList.Add(element);
                                }
                            }
                        }
                        else if (element.Category.Id == new ElementId(BuiltInCategory.OST_Walls))
                        {
                            // Family instances in the walls category are left out of the curtain
                            // walls run.
                            if (element is FamilyInstance && CategoryItem.Name == CodeTrackerUtils._CurtainWalls)
                            {
                                continue;
                            }
                            elementList.Add(element);
                        }
                        else
                        {
                            // A curtain panels setting keeps only panels, walls or direct shapes
                            // in panel slots and drops empty system panels.
                            if (BuiltInCats.Any() && BuiltInCats.First() == BuiltInCategory.OST_CurtainWallPanels)
                            {
                                if (!(element is Autodesk.Revit.DB.Panel) && !(element is Wall) && !(element is DirectShape))
                                {
                                    continue;
                                }
                                if (Doc.GetElement(element.GetTypeId()) is ElementType et && et.FamilyName == "Empty System Panel")
                                {
                                    continue;
                                }
                            }
                            elementList.Add(element);
                        }
                    }
                }
                t.Commit();
            }
            return elementList.Select(t => new CodeStructure(Settings, t, Doc.GetElement(t.GetTypeId()) as ElementType)).ToList();
        }

        /// <summary>
        /// Returns electrical equipment instances that have at least one assigned electrical
        /// system; equipment with no circuits is ignored.
        /// </summary>
        private List<Element> GetPanelsWithCircuits()
        {
            var collector = new FilteredElementCollector(Doc)
            .OfClass(typeof(FamilyInstance))
            .OfCategory(BuiltInCategory.OST_ElectricalEquipment)
            .WhereElementIsNotElementType();

            var list = new List<Element>();

            foreach (var instance in collector)
            {
                if (instance is FamilyInstance fi && fi.MEPModel != null)
                {
                    if (fi.MEPModel is ElectricalEquipment ee && ee.GetAssignedElectricalSystems().Any())
                    {
                        list.Add(fi);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// True for curtain panel instances whose type is an empty system panel or is named "Wall";
        /// such slots are never numbered.
        /// </summary>
        private bool IsDummyPlaceholder(Element e)
        {
            if (e == null) return false;
            if (e.Category.Id != new ElementId(BuiltInCategory.OST_CurtainWallPanels)) return false;
            if (!(Doc.GetElement(e.GetTypeId()) is ElementType et)) return false;
            return et.FamilyName == "Empty System Panel" || et.Name == "Wall";
        }

        /// <summary>
        /// Collects ids caught by every stored filter except the one behind the current category,
        /// plus the global element filter, with duplicates removed.
        /// </summary>
        private List<ElementId> GetElementsInFilters()
        {
            var list = new List<ElementId>();
            foreach (var id in FilterStorageEx.Get(Doc))
            {
                // Skipping the current selection's own filter keeps its elements from being
                // excluded from their own run.
                if (Form.CategoryItem.SelectionId != id.Value)
                {
                    if (CodeTrackerUtils.GetFilterCategories(Doc, id.IntegerValue, out var categories, out var filter))
                    {
                        var categoryFilter = new ElementMulticategoryFilter(categories);
                        // An element must pass both the filter's rules and its category list to be
                        // excluded.
                        var andFilter = new LogicalAndFilter(filter.GetElementFilter(), categoryFilter);
                        var collector = new FilteredElementCollector(Doc).WhereElementIsNotElementType().WherePasses(andFilter);
                        if (collector.Any())
                        {
                            list.AddRange(collector.ToElementIds());
                        }
                    }
                }
            }
            if (CodeTrackerUtils.GetFilterCategories(Doc, GlobalSettings.IdElementFilter, out var filterCategories, out var globalFilter))
            {
                var categoryFilterGlobal = new ElementMulticategoryFilter(filterCategories);
                var elementFilterGlobal = globalFilter.GetElementFilter();
                var all = new LogicalAndFilter(elementFilterGlobal, categoryFilterGlobal);
                var globalCollector = new FilteredElementCollector(Doc).WhereElementIsNotElementType().WherePasses(categoryFilterGlobal).WherePasses(elementFilterGlobal);
                var count = globalCollector.Count();
                if (globalCollector.Any())
                {
                    list.AddRange(globalCollector.ToElementIds());
                }
            }
            list = list.Distinct().ToList();
            return list;
        }

        /// <summary>
        /// Blanks every TFM parameter in BuiltInTFMGuids; elements that are not available are left
        /// untouched.
        /// </summary>
        private void ResetRefValues(Element e)
        {
            if (!SharedParameterFactory.ElementIsAvailable(e, out _))
            {
                return;
            }
            foreach (var guid in BuiltInTFMGuids)
            {
                SharedParameterFactory.SetStringParameter("", e, guid);
            }
        }

        /// <summary>
        /// Returns electrical systems of the named type, or all electrical systems when the name
        /// does not give a usable type.
        /// </summary>
        private List<Element> GetElectricalSystemElements(string systemTypeName)
        {
            var collector = new FilteredElementCollector(UIdoc.Document)
                .WhereElementIsNotElementType()
                .OfClass(typeof(ElectricalSystem)).Cast<ElectricalSystem>();

            List<ElectricalSystem> matchingSystems = new List<ElectricalSystem>();

            // Parsing ignores case, so "data" matches the Data member. Enum.TryParse also accepts
            // numeric text, and IsDefined rejects numbers outside the enum, which then fall back
            // to all systems.
            if (Enum.TryParse<ElectricalSystemType>(systemTypeName, true, out var systemType))
            {
                if (Enum.IsDefined(typeof(ElectricalSystemType), systemType))
                {
                    if (systemType != ElectricalSystemType.UndefinedSystemType)
                    {
                        return collector.Where(t => t.SystemType == systemType).Select(t => t as Element).ToList();
                    }
                }
            }
            return collector.Select(t => t as Element).ToList();

        }
    }
}
