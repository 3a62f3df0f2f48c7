/*
 * Runs one Code Tracker pass for the category item chosen in the CodeUI form and shows the results
 * in its grid. The constructor picks the saved settings for that item, or the global ones if it
 * has none. ValidateSelection must run before ExecuteClassification, because it fills the category
 * list that collection and filtering read. ExecuteClassification collects eligible elements,
 * skipping ids claimed by other saved filters and by the global filter. With dependents included,
 * it hangs member elements under each system, classifies systems and then members (members copy
 * their parent's system values), assigns and numbers reference values inside a transaction, and
 * fills the grid. The grid column indexes found in FillGrid are then used by AddRow and StyleCell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using CommonUtils;
using ObvoLia;

internal class CodeTrackerPresenter
{
  private Document document;
  private UIDocument uiDocument;
  /// <summary>
  /// Settings for this category item, or the shared global entry when the item has none; it stays
  /// null if no settings could be read.
  /// </summary>
  private CodeTrackerStorageEx settings;
  private GlobalSettingsEx globalSettings;
  private CodeItemQueries codeItemQueries;
  private CodeItemQueries2 codeItemQueries2;
  /// <summary>
  /// Empty until ValidateSelection succeeds; collection, curtain-panel filtering and the
  /// grouped-category checks all read it.
  /// </summary>
  private List<BuiltInCategory> categories = new List<BuiltInCategory>();
  private CategoryItem categoryItem;
  /// <summary>
  /// The column index fields are found by header text in FillGrid and are -1 when the grid has no
  /// such column; StyleCell ignores -1.
  /// </summary>
  private int codeColumn;
  private int rpsEventColumn;
  private int rpsEventDefaultColumn;
  private int circuitNumberColumn;
  private int secondCircuitNumberColumn;
  private int componentSpaceColumn;
  private int componentCodeColumn;
  private int componentTypeNumberColumn;
  private int secondComponentTypeNumberColumn;
  /// <summary>
  /// One style object shared by every flagged cell; AddRow gives it to cells whose class value is
  /// not in the known maps.
  /// </summary>
  private DataGridViewCellStyle invalidValueStyle = new DataGridViewCellStyle()
  {
    Alignment = DataGridViewContentAlignment.MiddleLeft,
    BackColor = System.Drawing.Color.PaleVioletRed
  };
  private DataGridView dataGrid;
  private string projectPath;
  private CodeUI codeUI;
  private ProgressDialog progressDialog;
  /// <summary>
  /// Maps an element type id to the material found for it, so each wall, floor, ceiling, roof or
  /// pad type is resolved at most once per presenter.
  /// </summary>
  private Dictionary<ElementId, Material> materialCache = new Dictionary<ElementId, Material>();
  /// <summary>
  /// Names of all saved settings except the global one; FilterEligibleElements tests element
  /// category names against it to decide whether a category has its own setting.
  /// </summary>
  private List<string> settingNames = new List<string>();
  /// <summary>
  /// Shared parameters blanked by ClearSharedParameters on excluded elements; SharedParameterGuid01
  /// is not in the list, since it is read from project information for the project code.
  /// </summary>
  private List<Guid> sharedParameterGuids = new List<Guid>()
  {
    IfcSharedParameters.SharedParameterGuid11,
    IfcSharedParameters.SharedParameterGuid15,
    IfcSharedParameters.SharedParameterGuid16,
    IfcSharedParameters.SharedParameterGuid12,
    IfcSharedParameters.SharedParameterGuid02,
    IfcSharedParameters.SharedParameterGuid04,
    IfcSharedParameters.SharedParameterGuid05,
    IfcSharedParameters.SharedParameterGuid06,
    IfcSharedParameters.SharedParameterGuid13,
    IfcSharedParameters.SharedParameterGuid08,
    IfcSharedParameters.SharedParameterGuid14,
    IfcSharedParameters.SharedParameterGuid07,
    IfcSharedParameters.SharedParameterGuid09,
    IfcSharedParameters.SharedParameterGuid10
  };
  private List<int> systemCategoryIds = new List<int>()
  {
    (int)BuiltInCategory.OST_DuctSystem,
    (int)BuiltInCategory.OST_PipingSystem,
    (int)BuiltInCategory.OST_ElectricalCircuit,
    (int)BuiltInCategory.OST_Stairs,
    (int)BuiltInCategory.OST_Ramps,
    (int)BuiltInCategory.OST_CurtaSystem
  };

  /// <summary>
  /// If no settings can be read, the constructor returns early and leaves settings, globalSettings,
  /// the settings label and dataGrid unset, so later calls depend on this step having succeeded.
  /// </summary>
  public CodeTrackerPresenter(UIDocument uiDocument, CodeUI codeUI, ProgressDialog progressDialog)
  {
    this.document = uiDocument.Document;
    this.uiDocument = uiDocument;
    this.codeUI = codeUI;
    this.projectPath = this.document.PathName;
    this.categoryItem = this.codeUI.CategoryItem;
    this.progressDialog = progressDialog;
    this.materialCache = new Dictionary<ElementId, Material>();
    string settingsName = this.categoryItem.Name;
    IDictionary<string, CodeTrackerStorageEx> allSettings;
    if (!CodeTrackerStorageEx.GetAllSettings(this.document, out allSettings))
      return;
    // The global entry is left out so that settingNames holds only per-category or per-filter
    // setting names.
    this.settingNames = allSettings.Keys.Where<string>(name => name != CodeTrackerUtils._Global).ToList<string>();
    if (allSettings.ContainsKey(this.categoryItem.Name))
    {
      this.settings = allSettings[this.categoryItem.Name];
      settingsName = this.categoryItem.Name;
    }
    else
    {
      // Falling back to the global entry sets CategoryItem on that shared storage object, so
      // collection and filtering then run for this item under the global configuration.
      this.settings = allSettings[CodeTrackerUtils._Global];
      this.settings.CategoryItem = this.categoryItem;
      settingsName = CodeTrackerUtils._Global;
    }
    this.globalSettings = GlobalSettingsEx.GetSettings(this.document, false);
    codeUI.lbSettingsName.Text = settingsName;
    this.dataGrid = this.codeUI.dataGridView1;
  }

  /// <summary>
  /// Returns false and shows a message when the form belongs to a different model, when no
  /// categories are configured, or when only curtain wall panels are selected but no setting named
  /// after that category's label exists; otherwise stores the categories for ExecuteClassification.
  /// </summary>
  public bool ValidateSelection()
  {
    List<BuiltInCategory> categories;
    // Compares the path captured in the constructor with the active document's path, so a form
    // left open while the user switches models is not run against the wrong document.
    if (!CodeTrackerUtils.ActiveProjectUnChanged(this.projectPath, this.uiDocument.Application.ActiveUIDocument.Document.PathName))
    {
      this.codeUI.SelectedRows = new List<DataGridViewRow>();
      System.Windows.Forms.MessageBox.Show("Please close manage form.", "Code Tracker was open for a different model");
      return false;
    }
    if (!CodeTrackerUtils.GetCategories(this.document, this.settings, out categories))
    {
      System.Windows.Forms.MessageBox.Show("Please Configure Code Tracker first.");
      return false;
    }
    this.categories = categories;
    // Curtain wall panels alone need their own setting (keyed by the category label), because
    // FilterEligibleElements only keeps curtain members when their category has a setting.
    if (categories.Count == 1 && categories.First<BuiltInCategory>() == BuiltInCategory.OST_CurtainWallPanels)
    {
      string labelFor = LabelUtils.GetLabelFor(BuiltInCategory.OST_CurtainWallPanels);
      if (!this.settingNames.Contains(labelFor))
      {
        System.Windows.Forms.MessageBox.Show("There is no Curtain Wall Type Instance-Based Exclude Filter set.\r\n\r\nFor Curtain Walls you will need to create this filter and add curtain walls based on this instance parameter.\r\n\r\nWall filters should still exclude all curtain walls except for some specific storefront curtain walls." + labelFor, labelFor);
        return false;
      }
    }
    return true;
  }

  /// <summary>
  /// Replaces the progress dialog passed to the constructor with a new one for this run. A pending
  /// cancel returns false before anything is written in the numbering transaction; the finally
  /// block closes the dialog on every path.
  /// </summary>
  public bool ExecuteClassification()
  {
    ProgressDialog progressDialog = new ProgressDialog(string.Format("Scanning PS events and ensuring data accuracy"), string.Format("Analyzing and sorting elements..."), 0, 1, 100, false, true);
    this.progressDialog = progressDialog;
    using (progressDialog)
    {
      try
      {
        this.progressDialog.UseTimer = true;
        this.progressDialog.RunDialog();
        this.progressDialog.ProgressTextPrefix = "Scanning and updating RPS events...";
        this.codeUI.SelectedRows = new List<DataGridViewRow>();
        this.codeItemQueries = new CodeItemQueries(this.document, this.settings, this.categories, this.codeUI.ClassificationMode);
        this.codeItemQueries2 = new CodeItemQueries2(this.document, this.settings, this.globalSettings, this.categories, this.codeUI.ClassificationMode);
        string projectCode = string.Empty;
        string parameterValue;
        // The project code comes from a shared parameter on project information and stays empty if
        // that parameter is missing or blank.
        if (CodeTrackerUtils.GetNonEmptyParameterString(this.document.ProjectInformation.get_Parameter(IfcSharedParameters.SharedParameterGuid01), out parameterValue))
          projectCode = parameterValue;
        RefNumberAssigner numberAssigner = new RefNumberAssigner(this.document, this.settings);
        // These are ids already claimed by other saved filters and by the global
        // filter; they are skipped when collecting so that no element is coded under two settings.
        List<ElementId> excludedIds = this.GetElementIdsOfOtherFilters();
        List<CodeStructure> allData = this.CollectCodeItems(this.settings, excludedIds);
        // Marks every collected item as a system when dependents are included, and gives each one
        // its members. Electrical circuits use the circuit's own element set. Other elements use
        // dependent elements in CodeTrackerUtils.DependentCategories, minus the element itself.
        for (int systemIndex = 0; systemIndex < allData.Count<CodeStructure>(); ++systemIndex)
        {
          ElectricalSystem element;
          if (this.settings.IncludeDependents)
          {
            allData[systemIndex].IsSystem = true;
            if (this.settings.CategoryItem.SelectionId == (int)BuiltInCategory.OST_ElectricalCircuit)
            {
              element = allData[systemIndex].Element as ElectricalSystem;
              // A circuit claimed by another filter gets no members here, so its members list
              // stays as CodeStructure created it.
              if (!excludedIds.Contains(element.Id))
              {
                // asMembers is true, so elements whose category has its own setting are dropped
                // here and coded under that setting instead.
                List<CodeStructure> members = this.FilterEligibleElements(excludedIds, element.Elements.Cast<Element>().Select<Element, Element>(member => member).ToList<Element>(), true);
                allData[systemIndex].Members = members;
                allData[systemIndex].Members.ForEach(member => member.IsMember = true);
                // The back-reference lets GetRowValues and the member copy below read values from
                // the owning system.
                allData[systemIndex].Members.ForEach(member => member.System = allData[systemIndex]);
              }
            }
            else
            {
              ICollection<ElementId> dependentElements = allData[systemIndex].Element.GetDependentElements(new ElementMulticategoryFilter(CodeTrackerUtils.DependentCategories));
              if (dependentElements.Any<ElementId>())
              {
                IEnumerable<Element> source = new FilteredElementCollector(this.document, dependentElements).WhereElementIsNotElementType().Where<Element>(dependent => dependent.Id != allData[systemIndex].Element.Id);
                List<CodeStructure> members = this.FilterEligibleElements(excludedIds, source.ToList<Element>(), true);
                allData[systemIndex].Members = members;
                allData[systemIndex].Members.ForEach(member => member.IsMember = true);
                allData[systemIndex].Members.ForEach(member => member.System = allData[systemIndex]);
              }
            }
          }
        }
        this.progressDialog.ProgressMax = allData.Count;
        this.progressDialog.ProgressText = "Checking RPS values and setting defaults...";
        for (int dataIndex = 0; dataIndex < allData.Count<CodeStructure>(); ++dataIndex)
        {
          // Parents are classified before their members, because each member copies the parent's
          // location, class and number values below before its own component classification runs.
          CodeTrackerUtils.SetLocationData(allData[dataIndex], projectCode);
          this.ApplySystemClassification(allData[dataIndex]);
          this.ApplyComponentClassification(allData[dataIndex]);
          for (int memberIndex = 0; memberIndex < allData[dataIndex].Members.Count<CodeStructure>(); ++memberIndex)
          {
            // Cancel is checked only per member and once after the loop, so a run with no members
            // cannot stop partway through this stage.
            if (this.progressDialog.CancelPending)
              return false;
            allData[dataIndex].Members[memberIndex].RefPriSysLoc = allData[dataIndex].RefPriSysLoc;
            allData[dataIndex].Members[memberIndex].RefPriSysClass = allData[dataIndex].RefPriSysClass;
            allData[dataIndex].Members[memberIndex].RefPriSysNo1 = allData[dataIndex].RefPriSysNo1;
            // The event value is read through the parent's System reference, not from the parent
            // itself, unlike the three values copied above.
            allData[dataIndex].Members[memberIndex].RefPriSysComp = allData[dataIndex].System.RefPriSysComp;
            if (this.settings.CategoryItem.SelectionId == (int)BuiltInCategory.OST_ElectricalCircuit)
              allData[dataIndex].Members[memberIndex].RefPriSysNo2 = allData[dataIndex].RefPriSysNo2;
            this.ApplyComponentClassification(allData[dataIndex].Members[memberIndex]);
          }
          this.progressDialog.ProgressText = "Confirming RPS data...";
        }
        if (this.progressDialog.CancelPending)
          return false;
        // ResetAll clears the automatic references instead of assigning new ones; the numbering
        // calls in the transaction below still receive the same flag.
        if (this.codeUI.ResetAll)
        {
          numberAssigner.ClearAutoRefs(allData);
          numberAssigner.ClearAutoRefs(allData.SelectMany<CodeStructure, CodeStructure>(item => item.Members));
        }
        else
        {
          numberAssigner.AssignPriSysNoValues(allData, this.codeUI.ResetAll);
          numberAssigner.AssignPriSysNoValues(allData.SelectMany<CodeStructure, CodeStructure>(item => item.Members), this.codeUI.ResetAll);
          numberAssigner.AssignCompValues(allData, this.codeUI.ResetAll);
          numberAssigner.AssignCompValues(allData.SelectMany<CodeStructure, CodeStructure>(item => item.Members), this.codeUI.ResetAll);
        }
        // All numbering writes happen in this one transaction, so they are committed together; an
        // exception skips the commit and the using block disposes the transaction.
        using (Transaction transaction = new Transaction(this.document, "TFM Code Tracker"))
        {
          transaction.Start();
          // System numbers are grouped over top-level items only; members get their first number
          // from the parent copy above.
          numberAssigner.NumberPriSysNoGroups(allData, this.codeUI.ResetAll);
          if (this.settings.IncludeDependents)
          {
            IEnumerable<CodeStructure> systems = allData.AsEnumerable<CodeStructure>();
            IEnumerable<CodeStructure> members = allData.SelectMany<CodeStructure, CodeStructure>(item => item.Members);
            // Union drops duplicate entries, so an object present both as a system and as a member
            // is numbered once in the type and occurrence passes.
            IEnumerable<CodeStructure> codeStructures = systems.Union<CodeStructure>(members);
            numberAssigner.NumberPriSysNo2Groups(members, this.codeUI.ResetAll);
            numberAssigner.NumberCompTypeGroups(codeStructures, this.codeUI.ResetAll);
            numberAssigner.NumberCompOccNoGroups(codeStructures, this.codeUI.ResetAll);
          }
          else
          {
            numberAssigner.NumberCompTypeGroups(allData, this.codeUI.ResetAll);
            numberAssigner.NumberCompOccNoGroups(allData, this.codeUI.ResetAll);
          }
          transaction.Commit();
        }
        this.FillGrid(allData);
      }
      catch (Exception ex)
      {
        System.Windows.Forms.MessageBox.Show(ex.Message);
        if (this.progressDialog != null)
          this.progressDialog.CloseIt();
      }
      finally
      {
        if (this.progressDialog != null)
          this.progressDialog.CloseIt();
      }
    }
    return true;
  }

  private bool IsGroupedSystemCategory()
  {
    // True only for stairs, ramps, curtain systems, electrical circuits and the curtain-walls
    // item, and only when dependents are included; StyleCell then greys parent system rows that
    // have a value.
    bool isSystemCategory = this.settings.CategoryItem.SelectionId == (int)BuiltInCategory.OST_Stairs || this.settings.CategoryItem.SelectionId == (int)BuiltInCategory.OST_Ramps || this.settings.CategoryItem.Name == CodeTrackerUtils._CurtainWalls || this.settings.CategoryItem.SelectionId == (int)BuiltInCategory.OST_CurtaSystem || this.settings.CategoryItem.SelectionId == (int)BuiltInCategory.OST_ElectricalCircuit;
    return isSystemCategory & this.settings.IncludeDependents;
  }

  /// <summary>
  /// Runs system, type and occurrence numbering in that order and stops at the first step that
  /// returns false; a pending cancel returns false before any step runs.
  /// </summary>
  private bool NumberItems(RefNumberAssigner numberAssigner, IEnumerable<CodeStructure> items)
  {
    if (this.progressDialog.CancelPending)
      return false;
    if (!numberAssigner.NumberPriSysNoGroups(items, this.codeUI.ResetAll))
      return false;
    if (!numberAssigner.NumberCompTypeGroups(items, this.codeUI.ResetAll))
      return false;
    return numberAssigner.NumberCompOccNoGroups(items, this.codeUI.ResetAll);
  }

  /// <summary>
  /// Sets the significant material first, then applies overrides. The default system class is
  /// assigned only if overrides left RefPriSysClass empty, so an existing or overridden class is
  /// never replaced.
  /// </summary>
  private void ApplySystemClassification(CodeStructure item)
  {
    this.SetSignificantMaterial(item);
    this.codeItemQueries.TryApplyOverrides(item);
    if (string.IsNullOrEmpty(item.RefPriSysClass))
      this.codeItemQueries.AssignSystemClass(item);
    CodeTrackerUtils.GetRefPriSysClassPA(item);
  }

  /// <summary>
  /// Rule-based classification runs only when ApplyParameters left RefCompClass empty. The helper
  /// calls after it run in a fixed order: the component class first, then an empty RefPriSysComp is
  /// filled, then the class values.
  /// </summary>
  private void ApplyComponentClassification(CodeStructure item)
  {
    this.codeItemQueries2.ApplyParameters(item);
    if (string.IsNullOrEmpty(item.RefCompClass))
      this.codeItemQueries2.TryClassifyByRules(item);
    CodeTrackerUtils.GetRefCompClass2b(item);
    CodeTrackerUtils.SetRefPriSysCompIfEmpty(item);
    CodeTrackerUtils.GetRefPriCompClassPA(item);
    CodeTrackerUtils.GetRefPriSysClassPA(item);
  }

  /// <summary>
  /// Clears and rebuilds every row. With dependents included, sorting is turned off so member rows
  /// stay right below their system row; otherwise rows are sorted and the user may sort columns.
  /// </summary>
  private void FillGrid(IEnumerable<CodeStructure> items)
  {
    DataGridViewRowCollection rows = this.dataGrid.Rows;
    rows.Clear();
    if (this.settings.IncludeDependents)
    {
      foreach (DataGridViewColumn dataGridViewColumn in this.codeUI.dataGridView1.Columns)
        dataGridViewColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
    }
    else
    {
      foreach (DataGridViewColumn dataGridViewColumn in this.codeUI.dataGridView1.Columns)
        dataGridViewColumn.SortMode = DataGridViewColumnSortMode.Automatic;
      items = CodeTrackerUtils.SortData(items);
    }
    // Headers are looked up on every fill because GetRowValues adds some columns only when the
    // matching setting is configured; a missing header yields -1.
    this.codeColumn = CodeTrackerUtils.GetDataGridColumnIndex(this.dataGrid, "Code");
    this.rpsEventColumn = CodeTrackerUtils.GetDataGridColumnIndex(this.dataGrid, "RPS Event");
    this.rpsEventDefaultColumn = CodeTrackerUtils.GetDataGridColumnIndex(this.dataGrid, "RPS Event Default");
    this.circuitNumberColumn = CodeTrackerUtils.GetDataGridColumnIndex(this.dataGrid, "Circuit Number");
    this.secondCircuitNumberColumn = CodeTrackerUtils.GetDataGridColumnIndex(this.dataGrid, "Second Circuit Number");
    this.componentSpaceColumn = CodeTrackerUtils.GetDataGridColumnIndex(this.dataGrid, "Component Space");
    this.componentCodeColumn = CodeTrackerUtils.GetDataGridColumnIndex(this.dataGrid, "Component Code");
    this.componentTypeNumberColumn = CodeTrackerUtils.GetDataGridColumnIndex(this.dataGrid, "Component Type Number");
    this.secondComponentTypeNumberColumn = CodeTrackerUtils.GetDataGridColumnIndex(this.dataGrid, "Second Component Type Number");
    for (int index = 0; index < items.Count<CodeStructure>(); ++index)
    {
      // Each system row is followed by its member rows, so the grid order matches the
      // parent/member structure.
      CodeStructure codeStructure = items.ElementAt<CodeStructure>(index);
      this.AddRow(codeStructure);
      for (int i = 0; i < codeStructure.Members.Count; ++i)
        this.AddRow(codeStructure.Members[i]);
    }
    this.dataGrid.Refresh();
  }

  /// <summary>
  /// Skips items that are invalid, excluded, without an element, or whose element is no longer
  /// valid. The skip is per row, so members are still added when their parent row is skipped.
  /// </summary>
  private void AddRow(CodeStructure item)
  {
    if (item.Invalid || item.IsExcluded || (item.Element == null || !item.Element.IsValidObject))
      return;
    DataGridViewRow row = this.CreateRow(item);
    // Columns 0 and 1 are styled with an empty value, which gives a white background and, for
    // members, italics.
    this.StyleCell(row.Cells, item, 0, "", false, item.IsMember);
    this.StyleCell(row.Cells, item, 1, "", false, item.IsMember);
    this.StyleCell(row.Cells, item, this.rpsEventColumn, item.RefPriSysComp, item.ParameterStatus.RefPriSysCompLocked, item.IsMember);
    this.StyleCell(row.Cells, item, this.rpsEventDefaultColumn, item.RefPriSysClass, item.ParameterStatus.RefPriSysClassLocked, item.IsMember);
    this.StyleCell(row.Cells, item, this.circuitNumberColumn, item.RefPriSysNo1, item.ParameterStatus.RefPriSysNo1Locked, item.IsMember);
    // The remaining columns pass no isMember flag, so member rows are italic only in the first
    // five styled columns.
    this.StyleCell(row.Cells, item, this.secondCircuitNumberColumn, item.RefPriSysNo2, item.ParameterStatus.RefPriSysNo2Locked);
    this.StyleCell(row.Cells, item, this.componentSpaceColumn, item.RefCompOccNo, item.ParameterStatus.RefCompOccNoLocked);
    this.StyleCell(row.Cells, item, this.componentCodeColumn, item.RefCompClass, item.ParameterStatus.RefCompClassLocked);
    this.StyleCell(row.Cells, item, this.componentTypeNumberColumn, item.RefCompTypeNo1, item.ParameterStatus.RefCompTypeNo1Locked);
    this.StyleCell(row.Cells, item, this.secondComponentTypeNumberColumn, item.RefCompTypeNo2, item.ParameterStatus.RefCompTypeNo2Locked);
    // Class codes missing from the lookup maps are marked by replacing the cell style with the
    // shared invalid style; this runs after StyleCell, so it wins over the colours set there.
    if (!string.IsNullOrEmpty(item.RefPriSysClass) && !CodeItemQueries.CategoryClassMap.ContainsKey(item.RefPriSysClass))
      row.Cells[this.rpsEventDefaultColumn].Style = this.invalidValueStyle;
    if (!string.IsNullOrEmpty(item.RefCompClass) && !CodeItemQueries2.ComponentSystemMap.ContainsKey(item.RefCompClass))
      row.Cells[this.componentCodeColumn].Style = this.invalidValueStyle;
    this.dataGrid.Rows.Add(row);
  }

  /// <summary>
  /// The order of checks decides the colour. A missing column does nothing. Members get italics. An
  /// empty value is white. A parent row in a grouped system category is grey whatever its lock
  /// state. Otherwise a locked parameter is grey and an unlocked one white.
  /// </summary>
  private void StyleCell(
    DataGridViewCellCollection cells,
    CodeStructure item,
    int columnIndex,
    string value,
    bool isLocked,
    bool isMember = false)
  {
    if (columnIndex == -1)
      return;
    if (isMember)
      cells[columnIndex].Style.Font = new System.Drawing.Font(System.Windows.Forms.Control.DefaultFont, System.Drawing.FontStyle.Italic);
    if (string.IsNullOrEmpty(value))
    {
      cells[columnIndex].Style.BackColor = System.Drawing.Color.White;
      return;
    }
    // Example: a stair system with dependents showing "ST" goes grey even if unlocked, while its
    // member rows still follow their own lock state.
    if (this.IsGroupedSystemCategory() && !item.IsMember)
    {
      cells[columnIndex].Style.BackColor = System.Drawing.Color.LightGray;
      return;
    }
    cells[columnIndex].Style.BackColor = isLocked ? System.Drawing.Color.LightGray : System.Drawing.Color.White;
  }

  /// <summary>
  /// The item is stored in the row's Tag so that code reading the selected rows can recover the
  /// CodeStructure behind each row.
  /// </summary>
  private DataGridViewRow CreateRow(CodeStructure item)
  {
    string[] values = this.GetRowValues(item);
    DataGridViewRow row = new DataGridViewRow();
    row.Tag = item;
    // CreateCells fills cells by position, so the value array from GetRowValues must list values
    // in the grid's column order.
    row.CreateCells(this.dataGrid, values);
    return row;
  }

  /// <summary>
  /// Builds values in column order. The name column and reference string come first. The optional
  /// columns follow only when their setting is not None, matching the columns present in the grid.
  /// </summary>
  private string[] GetRowValues(CodeStructure item)
  {
    string str = "";
    // MEP systems show their occurrence reference in the first column; other elements show family
    // and type.
    if (item.Element is MEPSystem)
      str = item.RefPriSysOcc;
    else
      str = item.FamilyAndType;
    List<string> stringList = new List<string>()
    {
      str,
      item.RefString
    };
    if (this.settings.IdRefPriSysComp.Name != CodeTrackerUtils._None)
      stringList.Add(item.RefPriSysCompVisible);
    stringList.Add(item.RefPriSysVisible);
    if (this.settings.IdRefPriSysNo1.Name != CodeTrackerUtils._None)
      stringList.Add(item.System.RefPriSysNo1);
    if (this.settings.IdRefPriSysNo2.Name != CodeTrackerUtils._None)
      stringList.Add(item.RefPriSysNo2);
    if (this.settings.IdRefCompOccNo.Name != CodeTrackerUtils._None)
      stringList.Add(item.RefCompOccNo);
    stringList.Add(item.RefCompClassVisible);
    if (this.settings.IdRefCompTypeNo1.Name != CodeTrackerUtils._None)
      stringList.Add(item.RefCompTypeNo1);
    if (this.settings.IdRefCompTypeNo2.Name != CodeTrackerUtils._None)
      stringList.Add(item.RefCompTypeNo2);
    return stringList.ToArray();
  }

  /// <summary>
  /// Walls and floors take the structural material parameter from their type. Ceilings, roofs and
  /// pads take the material of the last compound-structure layer. Other types, and types where no
  /// material is found, leave SignificantMaterial unchanged.
  /// </summary>
  private void SetSignificantMaterial(CodeStructure item)
  {
    if (item.ElementType == null)
      return;
    // Only found materials are cached, so a type with no readable material is checked again for
    // each element that uses it.
    if (this.materialCache.ContainsKey(item.ElementType.Id))
      item.SignificantMaterial = this.materialCache[item.ElementType.Id];
    else if (item.ElementType is WallType || item.ElementType is FloorType)
    {
      ElementId materialId;
      if (!CodeTrackerUtils.GetParameterValueAsElementId(item.ElementType, BuiltInParameter.STRUCTURAL_MATERIAL_PARAM, out materialId))
        return;
      Material element = this.document.GetElement(materialId) as Material;
      if (element == null)
        return;
      item.SignificantMaterial = element;
      this.materialCache.Add(item.ElementType.Id, element);
    }
    else
    {
      if (!(item.ElementType is CeilingType || item.ElementType is RoofType || item.ElementType is BuildingPadType))
        return;
      CompoundStructure compoundStructure;
      if (!CodeTrackerUtils.GetCompoundStructure(item.ElementType, out compoundStructure))
        return;
      // Example: a roof type with 3 layers reads the material of layer index 2.
      ElementId materialId = compoundStructure.GetMaterialId(compoundStructure.LayerCount - 1);
      Material element = this.document.GetElement(materialId) as Material;
      if (element == null)
        return;
      item.SignificantMaterial = element;
      this.materialCache.Add(item.ElementType.Id, element);
    }
  }

  /// <summary>
  /// Picks one source of candidates; the first matching branch wins. These are a saved parameter
  /// filter for the item, roofs plus curtain systems, plain roofs, electrical circuits, or the
  /// configured categories. All candidates then pass through FilterEligibleElements.
  /// </summary>
  private List<CodeStructure> CollectCodeItems(
    CodeTrackerStorageEx storage,
    List<ElementId> excludedIds)
  {
    List<Element> elements = new List<Element>();
    ParameterFilterElement filterElement;
    if (CodeTrackerUtils.GetParameterFilterElement(this.document, storage.CategoryItem.SelectionId, out filterElement))
    {
      elements = CodeTrackerUtils.GetElementsByFilter(filterElement);
    }
    else if (this.categories.Count == 1 && this.categories.Contains(BuiltInCategory.OST_CurtaSystem))
    {
      ElementCategoryFilter roofFilter = new ElementCategoryFilter(BuiltInCategory.OST_Roofs);
      foreach (Element element in new FilteredElementCollector(this.document).WhereElementIsNotElementType().WherePasses(roofFilter))
      {
        if (this.document.GetElement(element.GetTypeId()) is RoofType roofType && roofType.FamilyName == "Mass-Roof")
          elements.Add(element);
      }
      FilteredElementCollector elementCollector = new FilteredElementCollector(this.document);
      ElementId categoryId = new ElementId(BuiltInCategory.OST_CurtaSystem);
      foreach (Element element in elementCollector.WhereElementIsNotElementType().OfCategoryId(categoryId))
        elements.Add(element);
    }
    else if (this.categories.Count == 1 && this.categories.Contains(BuiltInCategory.OST_Roofs))
    {
      ElementCategoryFilter roofFilter = new ElementCategoryFilter(BuiltInCategory.OST_Roofs);
      foreach (Element element in new FilteredElementCollector(this.document).WhereElementIsNotElementType().WherePasses(roofFilter))
      {
        if (this.document.GetElement(element.GetTypeId()) is RoofType roofType && roofType.FamilyName != "Mass-Roof")
          elements.Add(element);
      }
    }
    else if (storage.CategoryItem.SelectionId == (int)BuiltInCategory.OST_ElectricalCircuit)
    {
      ElementCategoryFilter circuitFilter = new ElementCategoryFilter(BuiltInCategory.OST_ElectricalCircuit);
      elements = new FilteredElementCollector(this.document).WhereElementIsNotElementType().WherePasses(circuitFilter).ToList<Element>();
      // The circuit type is the text after a single colon in the item name. For example, "X:
      // PowerCircuit" gives "PowerCircuit". A name without exactly one colon gives an empty
      // string, which GetElectricalSystems treats as all systems.
      string[] nameParts = this.settings.CategoryItem.Name.Split(':');
      List<Element> systems;
      if (nameParts.Count<string>() == 2)
      {
        string circuitTypeString = nameParts[1].Trim();
        systems = this.GetElectricalSystems(circuitTypeString);
      }
      else
        systems = this.GetElectricalSystems("");
      // The category-filtered list collected above is replaced by the system list, so only the
      // systems returned by GetElectricalSystems go on to filtering.
      elements = systems;
    }
    else
    {
      ElementMulticategoryFilter multicategoryFilter = new ElementMulticategoryFilter(this.categories);
      elements = new FilteredElementCollector(this.document).WhereElementIsNotElementType().WherePasses(multicategoryFilter).ToList<Element>();
    }
    return this.FilterEligibleElements(excludedIds, elements);
  }

  /// <summary>
  /// Filters elements and wraps the survivors in CodeStructure objects. The transaction is needed
  /// because excluded elements have their shared parameters blanked while filtering.
  /// </summary>
  private List<CodeStructure> FilterEligibleElements(
    List<ElementId> excludedIds,
    List<Element> elements,
    bool asMembers = false)
  {
    List<Element> elementList = new List<Element>();
    using (Transaction transaction = new Transaction(this.document, "Verifying categories and ensuring element eligibility."))
    {
      transaction.Start();
      foreach (Element element in elements)
      {
        // Ids claimed by other filters are skipped before the exclusion check, so their parameters
        // are not cleared here.
        if (excludedIds.Contains(element.Id))
          continue;
        if (CodeTrackerUtils.IsExcluded(element))
        {
          this.ClearSharedParameters(element);
          continue;
        }
        // Elements in a non-primary design option and curtain filler panels are never coded.
        if (element.DesignOption != null && !element.DesignOption.IsPrimary || this.IsFillerPanel(element))
          continue;
        bool isCurtainMember = CodeTrackerUtils.IsCurtainMember(element);
        bool hasOwnSetting = this.settingNames.Contains(element.Category.Name);
        // As members, elements whose category has its own setting are left to that setting. At top
        // level, curtain members are kept only when their category has a setting.
        if (asMembers)
        {
          if (hasOwnSetting)
            continue;
        }
        else if (isCurtainMember && !hasOwnSetting)
          continue;
        if (element is Wall wall && !isCurtainMember)
        {
          bool isCurtainWall = wall.WallType.Kind == WallKind.Curtain;
          // The curtain-walls item keeps only curtain-kind walls; every other item keeps only
          // non-curtain walls, so a wall belongs to exactly one of the two.
          if (this.categoryItem.Name == CodeTrackerUtils._CurtainWalls ? isCurtainWall : !isCurtainWall)
            elementList.Add(element);
        }
        else if (element.Category.Id == new ElementId(BuiltInCategory.OST_Walls))
        {
          // Other elements in the wall category, such as family instances, are kept unless the
          // item is curtain walls and the element is a family instance.
          if (!(element is FamilyInstance) || this.categoryItem.Name != CodeTrackerUtils._CurtainWalls)
            elementList.Add(element);
        }
        else
        {
          // When the first configured category is curtain wall panels, only panels, walls and
          // direct shapes are kept, and the filler family is dropped.
          if (this.categories.First<BuiltInCategory>() == BuiltInCategory.OST_CurtainWallPanels)
          {
            if (!(element is Autodesk.Revit.DB.Panel) && !(element is Wall) && !(element is DirectShape))
              continue;
            if (this.document.GetElement(element.GetTypeId()) is ElementType elementType && elementType.FamilyName == "Generic - Filler 1.0")
              continue;
          }
          elementList.Add(element);
        }
      }
      transaction.Commit();
    }
    return elementList.Select<Element, CodeStructure>(this.CreateCodeStructure).ToList<CodeStructure>();
  }

  /// <summary>
  /// A filler is a curtain wall panel whose type has the filler family name or the recessed filler
  /// type name; every other element, including a null one, returns false.
  /// </summary>
  private bool IsFillerPanel(Element element)
  {
    if (element == null || element.Category.Id != new ElementId(BuiltInCategory.OST_CurtainWallPanels))
      return false;
    if (!(this.document.GetElement(element.GetTypeId()) is ElementType elementType))
      return false;
    return elementType.FamilyName == "Generic - Filler 1.0" || elementType.Name == "Recessed_Filler Wall";
  }

  /// <summary>
  /// Gathers ids matched by every other saved filter setting and by the global filter, so
  /// ExecuteClassification can skip elements already coded elsewhere. The current item's own filter
  /// is skipped by name.
  /// </summary>
  private List<ElementId> GetElementIdsOfOtherFilters()
  {
    List<ElementId> source = new List<ElementId>();
    IDictionary<string, CodeTrackerStorageEx> allSettings;
    if (CodeTrackerStorageEx.GetAllSettings(this.document, out allSettings))
    {
      foreach (KeyValuePair<string, CodeTrackerStorageEx> keyValuePair in allSettings.Where<KeyValuePair<string, CodeTrackerStorageEx>>(entry => entry.Key.StartsWith(CodeTrackerUtils._FilterPrefix)))
      {
        // Settings without a CategoryItem cannot name a filter, so they are ignored.
        if (!(keyValuePair.Key == this.settings.CategoryItem.Name) && keyValuePair.Value.CategoryItem != null)
        {
          List<BuiltInCategory> categories;
          ParameterFilterElement filterElement;
          if (CodeTrackerUtils.GetFilterCategories(this.document, keyValuePair.Value.CategoryItem.SelectionId, out categories, out filterElement))
          {
            ElementMulticategoryFilter multicategoryFilter = new ElementMulticategoryFilter(categories);
            ElementFilter elementFilter = filterElement.GetElementFilter();
            // An element counts only if it passes both the filter's rules and one of the filter's
            // categories.
            LogicalAndFilter logicalAndFilter = new LogicalAndFilter(elementFilter, multicategoryFilter);
            FilteredElementCollector elementCollector = new FilteredElementCollector(this.document).WhereElementIsNotElementType().WherePasses(logicalAndFilter);
            if (elementCollector.Any<Element>())
              source.AddRange(elementCollector.ToElementIds());
          }
        }
      }
      source = source.Distinct<ElementId>().ToList<ElementId>();
    }
    ParameterFilterElement globalFilterElement;
    List<BuiltInCategory> globalCategories;
    // The global filter is added even when the settings dictionary could not be read, and the
    // final Distinct removes ids found by more than one filter.
    if (CodeTrackerUtils.GetFilterCategories(this.document, this.globalSettings.IdElementFilter, out globalCategories, out globalFilterElement))
    {
      ElementMulticategoryFilter multicategoryFilter = new ElementMulticategoryFilter(globalCategories);
      ElementFilter elementFilter = globalFilterElement.GetElementFilter();
      FilteredElementCollector elementCollector = new FilteredElementCollector(this.document).WhereElementIsNotElementType().WherePasses(multicategoryFilter).WherePasses(elementFilter);
      if (elementCollector.Any<Element>())
        source.AddRange(elementCollector.ToElementIds());
    }
    source = source.Distinct<ElementId>().ToList<ElementId>();
    return source;
  }

  /// <summary>
  /// Blanks every listed shared parameter, so an excluded element keeps no old code values; nothing
  /// is written when SharedParameterFactory reports the element as not available.
  /// </summary>
  private void ClearSharedParameters(Element element)
  {
    string error;
    if (!SharedParameterFactory.ElementIsAvailable(element, out error))
      return;
    foreach (Guid g in this.sharedParameterGuids)
      SharedParameterFactory.SetStringParameter("", element, g);
  }

  /// <summary>
  /// Unlike GetElectricalSystems, an unparsable or undefined type name returns an empty list
  /// instead of all systems.
  /// </summary>
  private List<CodeStructure> CollectCircuitItems(string systemTypeName)
  {
    IEnumerable<ElectricalSystem> source = new FilteredElementCollector(this.uiDocument.Document).WhereElementIsNotElementType().OfClass(typeof (ElectricalSystem)).Cast<ElectricalSystem>();
    ElectricalSystemType systemType;
    if (!Enum.TryParse<ElectricalSystemType>(systemTypeName, true, out systemType) || !Enum.IsDefined(typeof (ElectricalSystemType), systemType) || systemType == ElectricalSystemType.UndefinedSystemType)
      return new List<CodeStructure>();
    List<ElectricalSystem> electricalSystemList = source.Where<ElectricalSystem>(system => system.SystemType == systemType).ToList<ElectricalSystem>();
    List<CodeStructure> codeStructureList = new List<CodeStructure>();
    foreach (ElectricalSystem electricalSystem in electricalSystemList)
    {
      if (CodeTrackerUtils.IsExcluded(electricalSystem))
      {
        this.ClearSharedParameters(electricalSystem);
      }
      else
      {
        // Spare and space circuits, empty circuits and circuits without base equipment are skipped
        // without clearing their parameters.
        if (electricalSystem.CircuitType == CircuitType.Spare || electricalSystem.CircuitType == CircuitType.Space || electricalSystem.IsEmpty || electricalSystem.BaseEquipment == null)
          continue;
        CodeStructure codeStructure = new CodeStructure(this.settings, electricalSystem, this.document.GetElement(electricalSystem.GetTypeId()) as ElementType);
        if (this.settings.IncludeDependents)
        {
          IEnumerable<Element> memberElements = electricalSystem.Elements.Cast<Element>().Select<Element, Element>(member => member);
          List<CodeStructure> members = new List<CodeStructure>();
          foreach (Element member in memberElements)
          {
            if (CodeTrackerUtils.IsExcluded(member))
            {
              this.ClearSharedParameters(member);
            }
            else
            {
              CodeStructure memberStructure = new CodeStructure(this.settings, member, this.document.GetElement(member.GetTypeId()) as ElementType);
              members.Add(memberStructure);
            }
          }
          codeStructure.Members = members;
        }
        codeStructureList.Add(codeStructure);
      }
    }
    return codeStructureList;
  }

  /// <summary>
  /// Enum.TryParse here ignores case and also accepts numeric text, so IsDefined rejects numbers
  /// outside the enum. For example, "lightingcircuit" parses, while "" or an unknown name returns
  /// every electrical system.
  /// </summary>
  private List<Element> GetElectricalSystems(string systemTypeName)
  {
    IEnumerable<ElectricalSystem> source = new FilteredElementCollector(this.uiDocument.Document).WhereElementIsNotElementType().OfClass(typeof (ElectricalSystem)).Cast<ElectricalSystem>();
    ElectricalSystemType result;
    if (Enum.TryParse<ElectricalSystemType>(systemTypeName, true, out result) && Enum.IsDefined(typeof (ElectricalSystemType), result) && result != ElectricalSystemType.UndefinedSystemType)
      return source.Where<ElectricalSystem>(system => system.SystemType == result).Select<ElectricalSystem, Element>(system => system).ToList<Element>();
    return source.Select<ElectricalSystem, Element>(system => system).ToList<Element>();
  }

  private CodeStructure CreateCodeStructure(Element element)
  {
    // The type is fetched from the element's type id; the cast yields null when that lookup does
    // not return an ElementType, which SetSignificantMaterial treats as no type.
    return new CodeStructure(this.settings, element, this.document.GetElement(element.GetTypeId()) as ElementType);
  }
}
