/*
 * Fills in classification fields on a CodeStructure for a Revit element, drawing on the element's
 * own parameters, its reinforcement or panel host, a rule set and a built-in fallback. A
 * constructor captures the document, tracker storage and settings, and loads rules only when the
 * classification mode turns rule detection on. ApplyParameters copies values already present in
 * parameters into the code and marks each one locked. TryClassifyByRules then picks a component
 * class by trying rules and finally the built-in path. Two static lookup tables, built on first
 * access and then kept, are shared by every instance.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;
using System.Linq;
using ObvoLia;

internal partial class CodeItemQueries2
{
  /// <summary>
  /// Cached code-to-short-description lookup; it stays null until ComponentSystemMap is first read,
  /// and is then reused by every instance.
  /// </summary>
  private static Dictionary<string, string> componentSystemLookup;
  private static Dictionary<string, string> classLookup;
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private Dictionary<ElementId, string> elementClasses;
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private string label = string.Empty;
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private Autodesk.Revit.DB.Document revitDocument;
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private CodeTrackerStorageEx trackerStorage;
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private GlobalSettingsEx settings;
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private bool useRuleSet;
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private bool useBuiltIn;
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private List<Rule> rules = new List<Rule>();
  private static List<CodeItem> classItems;
  private static List<CodeItem> componentItems;

  /// <summary>
  /// Built lazily from componentItems on first read. ToDictionary throws if two items share a code.
  /// The selector delegates are created once and stored in SelectorCache by the null-coalescing
  /// assignments, so later calls reuse them.
  /// </summary>
  public static Dictionary<string, string> ComponentSystemMap
  {
    get
    {
      if (CodeItemQueries2.componentSystemLookup == null)
        CodeItemQueries2.componentSystemLookup = CodeItemQueries2.componentItems.ToDictionary<CodeItem, string, string>(CodeItemQueries2.SelectorCache.CodeSelector ?? (CodeItemQueries2.SelectorCache.CodeSelector = new Func<CodeItem, string>(CodeItemQueries2.SelectorCache.Instance.SelectCode)), CodeItemQueries2.SelectorCache.ShortDescriptionSelector ?? (CodeItemQueries2.SelectorCache.ShortDescriptionSelector = new Func<CodeItem, string>(CodeItemQueries2.SelectorCache.Instance.SelectShortDescription)));
      return CodeItemQueries2.componentSystemLookup;
    }
  }

  /// <summary>
  /// Same lazy pattern as ComponentSystemMap, but built from classItems through the code-value and
  /// short-description-value selectors.
  /// </summary>
  public static Dictionary<string, string> ClassificationMap
  {
    get
    {
      if (CodeItemQueries2.classLookup == null)
        CodeItemQueries2.classLookup = CodeItemQueries2.classItems.ToDictionary<CodeItem, string, string>(CodeItemQueries2.SelectorCache.CodeKeySelector ?? (CodeItemQueries2.SelectorCache.CodeKeySelector = new Func<CodeItem, string>(CodeItemQueries2.SelectorCache.Instance.SelectCodeValue)), CodeItemQueries2.SelectorCache.ShortDescriptionKeySelector ?? (CodeItemQueries2.SelectorCache.ShortDescriptionKeySelector = new Func<CodeItem, string>(CodeItemQueries2.SelectorCache.Instance.SelectShortDescriptionValue)));
      return CodeItemQueries2.classLookup;
    }
  }

  private string Label
  {
    get => label;
    set => label = value;
  }

  private Dictionary<ElementId, string> ElementClassMap
  {
    get => elementClasses;
    set => elementClasses = value;
  }

  private Document RevitDocument
  {
    get => revitDocument;
    set => revitDocument = value;
  }

  private CodeTrackerStorageEx TrackerStorage
  {
    get => trackerStorage;
    set => trackerStorage = value;
  }

  private GlobalSettingsEx Settings
  {
    get => settings;
    set => settings = value;
  }

  private List<Rule> Rules
  {
    get => rules;
    set => rules = value;
  }

  private bool UseRuleSetDetection
  {
    get => useRuleSet;
    set => useRuleSet = value;
  }

  private bool UseBuiltInDetection
  {
    get => useBuiltIn;
    set => useBuiltIn = value;
  }

  /// <summary>
  /// Rule-set detection and built-in detection are separate flags, both derived from the mode, so
  /// either, both or neither may be active. Rules are loaded for the given categories only when
  /// rule detection is on; otherwise the empty list from the field initializer stays.
  /// </summary>
  public CodeItemQueries2(
    Document document,
    CodeTrackerStorageEx storage,
    GlobalSettingsEx globals,
    List<BuiltInCategory> categoryItems,
    ClassificationMode mode)
  {
    this.RevitDocument = document;
    RuleSetStorageEx ruleSetStorageEx = new RuleSetStorageEx(this.RevitDocument);
    this.UseRuleSetDetection = CodeTrackerUtils.UseRuleSetDetection(mode);
    if (this.UseRuleSetDetection)
      this.Rules = ruleSetStorageEx.GetComponentRuleSet(document, categoryItems);
    this.UseBuiltInDetection = CodeTrackerUtils.UseBuiltInDetection(mode);
    this.ElementClassMap = new Dictionary<ElementId, string>();
    this.TrackerStorage = storage;
    this.Settings = globals;
  }

  /// <summary>
  /// This overload reads the global settings from the document itself.
  /// </summary>
  public CodeItemQueries2(
    Document document,
    CodeTrackerStorageEx storage,
    List<ElementId> idItems,
    ClassificationMode mode)
  {
    this.RevitDocument = document;
    RuleSetStorageEx ruleSetStorageEx = new RuleSetStorageEx(this.RevitDocument);
    this.UseRuleSetDetection = CodeTrackerUtils.UseRuleSetDetection(mode);
    // This overload selects the rule set by element ids instead of categories.
    if (this.UseRuleSetDetection)
      this.Rules = ruleSetStorageEx.GetComponentRuleSet(document, idItems);
    this.UseBuiltInDetection = CodeTrackerUtils.UseBuiltInDetection(mode);
    this.ElementClassMap = new Dictionary<ElementId, string>();
    this.TrackerStorage = storage;
    this.Settings = GlobalSettingsEx.GetSettings(document, false);
  }

  /// <summary>
  /// The order of steps matters. The primary system is read first, then the occurrence number
  /// unless the instance is overridden. If the type is overridden, the method returns at once,
  /// which also skips the rebar host values, the type numbers and the door class remapping. Every
  /// value taken from a parameter sets its matching Locked flag.
  /// </summary>
  public void ApplyParameters(CodeStructure code)
  {
    string rg;
    if (CodeTrackerUtils.GetParameterDataValue(code, this.TrackerStorage.IdRefPriSysComp, out rg))
    {
      string system;
      // Only the first part of the decomposed string is used, and it is kept only if it is a known
      // key in ComponentSystemMap; unknown systems leave RefPriSysComp as it was.
      if (CodeTrackerUtils.DecomposeString(rg, out system, out string _, out string _))
      {
        if (CodeItemQueries2.ComponentSystemMap.ContainsKey(system))
        {
          code.RefPriSysComp = system;
          code.ParameterStatus.RefPriSysCompLocked = true;
        }
      }
    }
    // An instance override takes precedence, so the occurrence number parameter is not read at all
    // in that case.
    if (CodeTrackerUtils.GetRefCompInstOverride(code))
    {
      code.ComponentInstIsOverriden = true;
    }
    else if (CodeTrackerUtils.GetParameterDataValue(code, this.TrackerStorage.IdRefCompOccNo, out rg))
    {
      code.RefCompOccNo = rg;
      code.ParameterStatus.RefCompOccNoLocked = true;
    }
    if (CodeTrackerUtils.GetRefCompTypeOverride(code))
    {
      code.ComponentTypeIsOverriden = true;
      return;
    }
    // For reinforcement and fabric categories, the host's primary system class and, in auto mode,
    // its system number are taken over. The initial assignment of element is replaced by
    // TryGetHost, which sets it to null when no host is found.
    if (this.IsRebarCategory(this.TrackerStorage.CategoryItem.SelectionId))
    {
      Autodesk.Revit.DB.Element element = code.Element;
      if (this.TryGetHost(code.Element, out element))
      {
        string stringParameterValue;
        if (CodeTrackerUtils.GetNonEmptyParameterString(element.get_Parameter(IfcSharedParameters.SharedParameterGuid04), out stringParameterValue))
        {
          code.RefPriSysClass = stringParameterValue;
          code.ParameterStatus.RefPriSysClassLocked = true;
        }
        if (this.TrackerStorage.IdRefPriSysNo1.Name == CodeTrackerUtils._Auto)
        {
          string systemNumber;
          if (CodeTrackerUtils.GetNonEmptyParameterString(element.get_Parameter(IfcSharedParameters.SharedParameterGuid05), out systemNumber))
          {
            code.RefPriSysNo1 = systemNumber;
            code.ParameterStatus.RefPriSysNo1Locked = true;
          }
        }
      }
    }
    // GetRefCompType runs first, and the parameter below is consulted only if it left
    // RefCompTypeNo1 empty.
    CodeTrackerUtils.GetRefCompType(code, this.TrackerStorage, this.Settings.IdDoorFireRating);
    if (string.IsNullOrEmpty(code.RefCompTypeNo1))
    {
      string typeNo1;
      string typeNo2;
      if (CodeTrackerUtils.GetParameterDataValue(code, this.TrackerStorage.IdRefCompTypeNo1, out rg))
      {
        // In subdivision mode the parameter is split. Each part is accepted only if it is at most
        // 5 characters; a null part compares as false and is skipped, and a 6-character part such
        // as "ABCDEF" is rejected. If the split fails, control falls through to the whole-string
        // branch with its 12-character limit.
        if (this.TrackerStorage.IdRefCompTypeNo1.Name == CodeTrackerUtils._SubDivision && CodeTrackerUtils.DecomposeString(rg, out typeNo1, out typeNo2, out string _))
        {
          if (typeNo1?.Length <= 5)
          {
            code.RefCompTypeNo1 = typeNo1;
            code.ParameterStatus.RefCompTypeNo1Locked = true;
          }
          if (this.TrackerStorage.IdRefCompTypeNo2.Name == CodeTrackerUtils._SubDivision)
          {
            if (typeNo2?.Length <= 5)
            {
              code.RefCompTypeNo2 = typeNo2;
              code.ParameterStatus.RefCompTypeNo2Locked = true;
            }
          }
        }
        else if (rg.Length <= 12)
        {
          code.RefCompTypeNo1 = rg;
          code.ParameterStatus.RefCompTypeNo1Locked = true;
        }
      }
    }
    // Read regardless of the branch above, so a value here replaces any RefCompTypeNo2 taken from
    // the subdivision split. It is locked only when non-empty.
    if (CodeTrackerUtils.GetParameterDataValue(code, this.TrackerStorage.IdRefCompTypeNo2, out rg))
    {
      code.RefCompTypeNo2 = rg;
      code.ParameterStatus.RefCompTypeNo2Locked = !string.IsNullOrEmpty(rg);
    }
    // For doors, two specific component classes are remapped to alternatives. The second check
    // runs after the first, so a class produced by the first remap can be remapped again if it
    // matches.
    if (code.Element.Category.Id == new ElementId(Autodesk.Revit.DB.BuiltInCategory.OST_Doors))
    {
      if (code.RefCompClass == StringLookup.crr(148312))
        code.RefCompClass = StringLookup.crr(148317);
      if (code.RefCompClass == StringLookup.crr(148305))
        code.RefCompClass = StringLookup.crr(148306);
    }
  }

  /// <summary>
  /// Tries three sources in turn and stops at the first match: the rules against the whole code,
  /// then the rules against the upper-cased name of the significant material, then the built-in
  /// classifier. This method does not check UseRuleSetDetection itself.
  /// </summary>
  public bool TryClassifyByRules(CodeStructure code)
  {
    string ruleClass;
    if (Rule.Evaluate(this.Rules, code, out ruleClass))
    {
      code.RefCompClass = ruleClass;
      return true;
    }
    if (code.SignificantMaterial != null)
    {
      string materialClass;
      if (Rule.Evaluate(this.Rules, code.SignificantMaterial.Name.ToUpper(), out materialClass))
      {
        code.RefCompClass = materialClass;
        return true;
      }
    }
    return this.TryClassifyByBuiltIn(code);
  }

  /// <summary>
  /// Built-in categories have negative ids, so any id of zero or above returns false before the
  /// cast. A negative id that is not one of the four reinforcement categories also gives false.
  /// </summary>
  public bool IsRebarCategory(int categoryId)
  {
    if (categoryId > -1)
      return false;
    Autodesk.Revit.DB.BuiltInCategory builtInCategory = (Autodesk.Revit.DB.BuiltInCategory) categoryId;
    return builtInCategory == Autodesk.Revit.DB.BuiltInCategory.OST_Rebar || builtInCategory == Autodesk.Revit.DB.BuiltInCategory.OST_FabricAreas || builtInCategory == Autodesk.Revit.DB.BuiltInCategory.OST_FabricReinforcement || builtInCategory == Autodesk.Revit.DB.BuiltInCategory.OST_AreaRein;
  }

  /// <summary>
  /// Panels report their host directly. Every other element goes through the reinforcement host
  /// lookup. Returns false, with host null, for a null element or one that has no host.
  /// </summary>
  private bool TryGetHost(Autodesk.Revit.DB.Element element, out Autodesk.Revit.DB.Element host)
  {
    host = null;
    if (element != null)
    {
      if (element is Autodesk.Revit.DB.Panel panel)
      {
        host = panel.Host;
        return host != null;
      }
      if (this.TryGetRebarHost(element, out host))
        return true;
    }
    return false;
  }

  /// <summary>
  /// Unlike TryGetHost, this looks only at reinforcement hosts, not panels. The class, number 1 and
  /// number 2 are each copied when non-empty, independently of one another. The return value is the
  /// host's class, or an empty string when there is none.
  /// </summary>
  private string ApplyPrimarySystemParameters(CodeStructure code)
  {
    string id = string.Empty;
    if (code.Element != null)
    {
      Autodesk.Revit.DB.Element host;
      if (this.TryGetRebarHost(code.Element, out host))
      {
        string hostClass;
        if (CodeTrackerUtils.GetNonEmptyParameterString(host.get_Parameter(IfcSharedParameters.SharedParameterGuid04), out hostClass))
        {
          code.RefPriSysClass = hostClass;
          id = hostClass;
        }
        string hostNo1;
        if (CodeTrackerUtils.GetNonEmptyParameterString(host.get_Parameter(IfcSharedParameters.SharedParameterGuid05), out hostNo1))
          code.RefPriSysNo1 = hostNo1;
        string hostNo2;
        if (CodeTrackerUtils.GetNonEmptyParameterString(host.get_Parameter(IfcSharedParameters.SharedParameterGuid06), out hostNo2))
          code.RefPriSysNo2 = hostNo2;
      }
    }
    return id;
  }

  /// <summary>
  /// Each of the four reinforcement types exposes its host id differently, and FabricSheet uses a
  /// property rather than a method. Any other element leaves host null.
  /// </summary>
  private bool TryGetRebarHost(Autodesk.Revit.DB.Element element, out Autodesk.Revit.DB.Element host)
  {
    host = null;
    if (element is Rebar rebar)
      host = this.RevitDocument.GetElement(rebar.GetHostId());
    else if (element is RebarInSystem rebarInSystem)
      host = this.RevitDocument.GetElement(rebarInSystem.GetHostId());
    else if (element is AreaReinforcement areaReinforcement)
      host = this.RevitDocument.GetElement(areaReinforcement.GetHostId());
    else if (element is FabricSheet fabricSheet)
      host = this.RevitDocument.GetElement(fabricSheet.HostId);
    return host != null;
  }

  /// <summary>
  /// A temporary CodeStructure is built so that an explicit primary system class on the element is
  /// preferred. Only when that is empty does the element kind choose a default, tested in order:
  /// walls split by exterior or interior, then floors, structural columns, structural framing, slab
  /// edges and wall foundations. Slab edges reuse the floor entry and wall foundations reuse the
  /// exterior-wall entry. An element matching none of these gives an empty string.
  /// </summary>
  private string GetComponentClass(Autodesk.Revit.DB.Element element)
  {
    string id = string.Empty;
    if (element != null)
    {
      ElementType elementType = this.RevitDocument.GetElement(element.GetTypeId()) as ElementType;
      CodeStructure codeStructure = new CodeStructure(this.TrackerStorage, element, elementType);
      if (!string.IsNullOrEmpty(codeStructure.RefPriSysClass))
        id = codeStructure.RefPriSysClass;
      else if (element is Wall)
        id = CodeTrackerUtils.IsExterior(element) ? StringLookup.crr(75422) : StringLookup.crr(75432);
      else if (element is Floor)
        id = StringLookup.crr(73783);
      else if (element.Category.Id == new ElementId(Autodesk.Revit.DB.BuiltInCategory.OST_StructuralColumns))
        id = StringLookup.crr(73753);
      else if (element.Category.Id == new ElementId(Autodesk.Revit.DB.BuiltInCategory.OST_StructuralFraming))
        id = StringLookup.crr(73756);
      else if (element is SlabEdge)
        id = StringLookup.crr(73783);
      else if (element is WallFoundation)
        id = StringLookup.crr(75422);
    }
    return id;
  }
}
