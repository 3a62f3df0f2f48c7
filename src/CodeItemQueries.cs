/*
 * Works out classification codes for Revit elements and writes them onto a CodeStructure: a
 * reference-system class, a component code and two system numbers. Each of these gets a locked
 * flag when its value came from existing parameter data. The constructor reads the classification
 * mode to decide whether rule-set rules are loaded and whether built-in category detection may
 * run, and it takes a project code from a project information shared parameter. TryApplyOverrides
 * fills the system numbers from stored parameters or from electrical systems. AssignSystemClass
 * picks the class from the rules when Rule.Evaluate reports a match, or else from
 * DetermineSystemClass, which switches on the element's category and tests names, materials, hosts
 * and fill patterns. The class maps used for validation are static and are built lazily from
 * static code item lists shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using ObvoLia;

partial class CodeItemQueries
{
    /// <summary>
    /// Revit document whose project information supplies ProjectCode and in which ceiling fill
    /// patterns are resolved.
    /// </summary>
    private Document Document { get; set; }

    /// <summary>
    /// Lazy caches behind CategoryClassMap and FamilyClassMap. Once built they are never rebuilt
    /// here, so later changes to categoryCodeItems or familyCodeItems are not seen by the maps.
    /// </summary>
    private static Dictionary<string, string> categoryClassMap = null;
    private static Dictionary<string, string> familyClassMap = null;

    /// <summary>
    /// Static lists shared by all instances. categoryCodeItems and familyCodeItems must be assigned
    /// before either map below is first read, because ToDictionary on a null list throws.
    /// </summary>
    public static List<CodeItem> elementCodeItems;
    public static List<CodeItem> typeCodeItems;
    public static List<CodeItem> familyCodeItems;
    public static List<CodeItem> categoryCodeItems;

    public static Dictionary<string, string> CategoryClassMap
    {
        get
        {
            // ToDictionary throws if two items share a Code, so category codes must be unique.
            // Keys use the default case-sensitive string comparer.
            if (categoryClassMap == null) categoryClassMap = categoryCodeItems.ToDictionary(code => code.Code, code => code.ShortDescription);
            return categoryClassMap;
        }
    }

    public static Dictionary<string, string> FamilyClassMap
    {
        get
        {
            // Built the same way as CategoryClassMap, so duplicate family codes also throw on
            // first access.
            if (familyClassMap == null) familyClassMap = familyCodeItems.ToDictionary(code => code.Code, code => code.ShortDescription);
            return familyClassMap;
        }
    }

    /// <summary>
    /// Filled only when rule-set detection is on; otherwise it stays empty and AssignSystemClass
    /// evaluates an empty list.
    /// </summary>
    public List<Rule> Rules { get; set; } = new List<Rule>();
    CodeTrackerStorageEx TrackerStorage { get; set; }
    Boolean UseRuleSetDetection { get; set; }
    Boolean UseBuiltInDetection { get; set; }
    /// <summary>
    /// Stays empty unless the project information parameter holds a non-empty value.
    /// </summary>
    String ProjectCode { get; set; } = string.Empty;
    String DefaultValue { get; set; } = string.Empty;

    public CodeItemQueries(Document doc, CodeTrackerStorageEx storage, List<BuiltInCategory> incudedCategories, ClassificationMode mode)
    {
        Document = doc;

        var ruleSetStorage = new RuleSetStorageEx(Document);

        UseRuleSetDetection = CodeTrackerUtils.UseRuleSetDetection(mode);
        // Only rules for the included categories are loaded.
        if (UseRuleSetDetection) Rules = ruleSetStorage.GetSystemRuleSet(doc, incudedCategories);

        UseBuiltInDetection = CodeTrackerUtils.UseBuiltInDetection(mode);
        TrackerStorage = storage;

        string prefix;
        // The early return leaves ProjectCode empty; it is the last step, so nothing else is
        // skipped.
        if (CodeTrackerUtils.GetNonEmptyParameterString(Document.ProjectInformation.get_Parameter(IfcSharedParameters.SharedParameterGuid01), out prefix) == false) return;
        ProjectCode = prefix;
    }

    /// <summary>
    /// Returns false only when the structure has no element; every path with an element returns
    /// true, including the override shortcut. The No1 data is read before the No2 fallbacks, so a
    /// No2 taken from it takes precedence over them.
    /// </summary>
    public bool TryApplyOverrides(CodeStructure cs)
    {
        if (cs.Element != null)
        {
            string postRefString;
            // PostRefString is replaced only by a non-empty parameter value; otherwise its
            // previous value is kept.
            if (CodeTrackerUtils.GetNonEmptyParameterString(cs.Element.LookupParameter(StringLookup.Get(73739)), out postRefString)) cs.PostRefString = postRefString;
            if (CodeTrackerUtils.GetRefPriSysOverride(cs))
            {
                cs.SystemIsOverriden = true;
                return true; // If Reference Assembly System has been overriden we're done
            }

            // Default reference values come from GetRefPriSys first, so the reads below overwrite
            // them only where a usable value is found.
            CodeTrackerUtils.GetRefPriSys(cs, TrackerStorage);

            string strCode, sysNo1, sysNo2, rest;
            // Check for parameter data from parameter data first
            if (CodeTrackerUtils.GetParameterDataValue(cs, TrackerStorage.IdRefPriSysNo1, out strCode))
            {
                // When the stored No1 text decomposes, its first part becomes No1. If the No2 slot
                // is configured as the subdivision, the second part becomes No2; the rest is
                // discarded.
                if (CodeTrackerUtils.DecomposeString(strCode, out sysNo1, out sysNo2, out rest))
                {
                    // Parts of five characters or more are rejected, so four characters is the
                    // longest accepted. Rejecting sysNo1 also drops sysNo2, since the No2 check is
                    // nested inside.
                    if (sysNo1.Length < 5)
                    {
                        cs.RefPriSysNo1 = sysNo1;
                        cs.ParameterStatus.RefPriSysNo1Locked = !String.IsNullOrEmpty(sysNo1);
                        if (TrackerStorage.IdRefPriSysNo2.Name == CodeTrackerUtils._SubDivision && sysNo2.Length < 5)
                        {
                            cs.RefPriSysNo2 = sysNo2;
                            cs.ParameterStatus.RefPriSysNo2Locked = !String.IsNullOrEmpty(sysNo2);
                        }
                    }
                }
            }
            if (String.IsNullOrEmpty(cs.RefPriSysNo2))
            {
                // When the No2 slot names an electrical-system parameter, an ordinary element
                // takes No2 from the electrical system it belongs to, with no length limit,
                // instead of from its own parameters.
                if (TrackerStorage.IdRefPriSysNo2.Name.StartsWith(CodeTrackerUtils._ElectricalSystemPrefix))
                {
                    if (cs.Element is ElectricalSystem electricalSystem) ApplyElectricalSystemNumber(cs, electricalSystem);
                    else
                    {
                        // The as cast gives null for any element that is not a FamilyInstance.
                        if (CodeTrackerUtils.GetElectricalSystem(cs.Element as FamilyInstance, out ElectricalSystem elSystem))
                        {
                            string systemNo2;
                            if (CodeTrackerUtils.GetParameterDataValue(elSystem, TrackerStorage.IdRefPriSysNo2, out systemNo2))
                            {
                                cs.RefPriSysNo2 = systemNo2;
                                cs.ParameterStatus.RefPriSysNo2Locked = !String.IsNullOrEmpty(cs.RefPriSysNo2);
                            }
                        }
                    }
                }
                else
                {
                    // Electrical systems are handled the same way in both branches; only ordinary
                    // elements differ.
                    if (cs.Element is ElectricalSystem electricalSystem) ApplyElectricalSystemNumber(cs, electricalSystem);
                    else
                    {
                        string no2;
                        // Values of five characters or more are ignored for RefPriSysNo2.
                        if (CodeTrackerUtils.GetParameterDataValue(cs, TrackerStorage.IdRefPriSysNo2, out no2) && no2.Length < 5)
                        {
                            cs.RefPriSysNo2 = no2;
                            cs.ParameterStatus.RefPriSysNo2Locked = !String.IsNullOrEmpty(no2);
                        }
                    }
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Decomposes the component parameter into four parts and reads them in one of two layouts:
    /// component, class, No1, No2 when part1 is a known component system, or else class, No1, No2
    /// when part1 is a known category class. Each later part is taken only when every earlier one
    /// was accepted and its slot is configured as the subdivision. The value is read through the
    /// TrackerStorage property, while slot names are checked on the storage argument. The method
    /// returns false on every path.
    /// </summary>
    private bool ApplyComponentParameters(CodeStructure cs, CodeTrackerStorageEx storage)
    {
        string componentCode;
        if (CodeTrackerUtils.GetParameterDataValue(cs, TrackerStorage.IdRefPriSysComp, out componentCode))
        {
            string part1, part2, part3, part4;
            if (CodeTrackerUtils.DecomposeString(componentCode, out part1, out part2, out part3, out part4))
            {
                // part2 must be under five characters before either layout is tried, while No1 and
                // No2 parts accept up to five characters. For example, a part2 of "ABCDE" rejects
                // the whole code.
                if (part2.Length < 5)
                {
                    if (CodeItemQueries2.ComponentSystemMap.ContainsKey(part1))
                    {
                        cs.RefPriSysComp = part1;
                        cs.ParameterStatus.RefPriSysCompLocked = !String.IsNullOrEmpty(part1);
                        if (CategoryClassMap.ContainsKey(part2) && storage.IdRefPriSysClass.Name == CodeTrackerUtils._SubDivision)
                        {
                            cs.RefPriSysClass = part2;
                            cs.ParameterStatus.RefPriSysClassLocked = !String.IsNullOrEmpty(part2);
                            if (storage.IdRefPriSysNo1.Name == CodeTrackerUtils._SubDivision && part3.Length <= 5)
                            {
                                cs.RefPriSysNo1 = part3;
                                cs.ParameterStatus.RefPriSysNo1Locked = !String.IsNullOrEmpty(part3);
                                if (storage.IdRefPriSysNo2.Name == CodeTrackerUtils._SubDivision && part4.Length <= 5)
                                {
                                    cs.RefPriSysNo2 = part4;
                                    cs.ParameterStatus.RefPriSysNo2Locked = !String.IsNullOrEmpty(part4);
                                }
                            }
                        }
                    }
                    else if (CategoryClassMap.ContainsKey(part1))
                    {
                        cs.RefPriSysClass = part1;
                        cs.ParameterStatus.RefPriSysClassLocked = !String.IsNullOrEmpty(part1);
                        if (storage.IdRefPriSysNo1.Name == CodeTrackerUtils._SubDivision && part2.Length <= 5)
                        {
                            cs.RefPriSysNo1 = part2;
                            cs.ParameterStatus.RefPriSysNo1Locked = !String.IsNullOrEmpty(part2);
                            if (storage.IdRefPriSysNo2.Name == CodeTrackerUtils._SubDivision && part3.Length <= 5)
                            {
                                cs.RefPriSysNo2 = part3;
                                cs.ParameterStatus.RefPriSysNo2Locked = !String.IsNullOrEmpty(part3);
                            }
                        }
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Elements with connectors are left alone and report false. Rules take precedence over
    /// built-in detection; when no rule matches and built-in detection is off, RefPriSysClass keeps
    /// whatever it already held. The result is true when the class is still empty afterwards, and
    /// false when it holds a value.
    /// </summary>
    public bool AssignSystemClass(CodeStructure cs)
    {
        if (cs.HasConnectors) return false;
        // Uppercased once so the Contains checks in DetermineSystemClass and its helpers compare
        // upper-case text.
        string familyAndType = cs.FamilyAndType.ToUpper();
        string priOnly;
        if (Rule.Evaluate(Rules, cs, out priOnly)) cs.RefPriSysClass = priOnly;
        else if (UseBuiltInDetection == true) cs.RefPriSysClass = DetermineSystemClass(cs, familyAndType);
        return String.IsNullOrEmpty(cs.RefPriSysClass);
    }

    /// <summary>
    /// Maps the element's category id to a class code, refining some categories by host wall
    /// function, layer thickness, name, material, fill pattern or host parameters. Categories given
    /// as raw integer ids are matched exactly like the named BuiltInCategory values. An empty
    /// return means unclassified: a null element, an unlisted category, or a branch that finds no
    /// match.
    /// </summary>
    private string DetermineSystemClass(CodeStructure cs, string familyAndType)
    {
        string strOut = string.Empty;
        if (cs.Element == null) return strOut;
        switch (cs.Element.Category.Id.IntegerValue)
        {
            case (int)BuiltInCategory.OST_StructuralFoundation:
                strOut = ProcessStructuralFoundation(cs);
                break;
            case (int)BuiltInCategory.OST_StructuralColumns:
            case (int)BuiltInCategory.OST_Columns:
                strOut = StringLookup.Get(73753);
                break;
            case (int)BuiltInCategory.OST_StructuralFraming:
            case (int)BuiltInCategory.OST_StructuralFramingSystem:
                strOut = StringLookup.Get(73756);
                break;
            case (int)BuiltInCategory.OST_Walls:
                strOut = ProcessWall(cs);
                break;
            case (int)BuiltInCategory.OST_CurtainWallPanels:
                Wall host;
                // host is null unless the element is a Panel hosted by a Wall. Such panels, and
                // panels in walls whose function is neither exterior nor interior, stay
                // unclassified.
                if (cs.Element is Panel panel && panel.Host is Wall hostWall) host = hostWall; else host = null;
                if (host != null)
                {
                    if (host.WallType.Function == WallFunction.Exterior)
                    {
                        if (cs.FamilyAndType.ToUpper().Contains(StringLookup.Get(73747))) strOut = StringLookup.Get(73769); else strOut = StringLookup.Get(73772);
                    }
                    else if (host.WallType.Function == WallFunction.Interior)
                    {
                        if (cs.FamilyAndType.ToUpper().Contains(StringLookup.Get(73747))) strOut = StringLookup.Get(73763); else strOut = StringLookup.Get(73766);
                    }
                }
                break;
            case (int)BuiltInCategory.OST_Doors:
                strOut = ProcessDoor(cs);
                break;
            case (int)BuiltInCategory.OST_Windows:
                strOut = ProcessWindow(cs);
                break;
            case (int)BuiltInCategory.OST_CurtaSystem:
            case (int)BuiltInCategory.OST_CurtainWallMullions:
                strOut = StringLookup.Get(73789);
                break;
            case (int)BuiltInCategory.OST_Floors:
                CompoundStructure structure;
                string code;
                // GetWidth returns internal feet, which are converted to millimetres, and a total
                // under 50 mm wins over every other test. For example, 0.1 ft gives 30.48 mm and
                // takes the thin code, while 0.5 ft gives 152.4 mm and falls through to name,
                // material and then the default.
                if (CodeTrackerUtils.GetCompoundStructure(cs.ElementType, out structure) && 50d > UnitUtils.ConvertFromInternalUnits(structure.GetWidth(), UnitTypeId.Millimeters)) strOut = StringLookup.Get(73776);
                else if (TryClassifyByName(familyAndType, out code)) strOut = code;
                else if (TryClassifyByMaterial(cs.SignificantMaterial, out code)) strOut = code;
                else strOut = StringLookup.Get(73783);
                break;
            case (int)BuiltInCategory.OST_Ceilings:
                // Ceilings are tested by name first, then by the name of the significant
                // material's surface foreground fill pattern using the same tests, and finally
                // fall back to the default below.
                if (CodeTrackerUtils.IsDimensionalFormat(familyAndType) || familyAndType.Contains(StringLookup.Get(74186)) || familyAndType.Contains(StringLookup.Get(74179)))
                {
                    strOut = StringLookup.Get(74203);
                }
                else if (familyAndType.Contains(StringLookup.Get(74206)) || familyAndType.Contains(StringLookup.Get(73747)))
                {
                    strOut = StringLookup.Get(74203);
                }
                else if (cs.SignificantMaterial != null)
                {
                    // The as cast yields null for anything that is not a FillPatternElement, which
                    // skips the pattern tests.
                    FillPatternElement pattern = Document.GetElement(cs.SignificantMaterial.SurfaceForegroundPatternId) as FillPatternElement;
                    if (pattern != null)
                    {
                        string patternName = pattern.Name.ToUpper();
                        if (CodeTrackerUtils.IsDimensionalFormat(patternName) || patternName.Contains(StringLookup.Get(74186)) || patternName.Contains(StringLookup.Get(74179)))
                        {
                            strOut = StringLookup.Get(74203);
                        }
                        else if (patternName.Contains(StringLookup.Get(74206)) || patternName.Contains(StringLookup.Get(73747)))
                        {
                            strOut = StringLookup.Get(74203);
                        }
                    }
                }
                // Reached whenever neither the name tests nor the pattern tests chose a code,
                // including when no material is set.
                if (String.IsNullOrEmpty(strOut)) strOut = StringLookup.Get(74196);
                break;
            case (int)BuiltInCategory.OST_Roofs:
                strOut = ProcessRoof(cs);
                break;
            case -2001393:
            case -2001390:
                strOut = StringLookup.Get(74219);
                break;
            case -2001392:
                strOut = StringLookup.Get(74222);
                break;
            case (int)BuiltInCategory.OST_Furniture:
            case -2001043:
            case (int)BuiltInCategory.OST_Casework:
            case (int)BuiltInCategory.OST_ElectricalFixtures:
                // Passes the same upper-case text as familyAndType, recomputed from cs.
                strOut = ProcessFamilyName(cs.FamilyAndType.ToUpper());
                break;
            case (int)BuiltInCategory.OST_Ramps:
                strOut = StringLookup.Get(74213);
                break;
            case (int)BuiltInCategory.OST_Stairs:
            case -2000919:
            case -2000920:
                strOut = ProcessStairs(cs);
                break;
            case -2000175:
            case -2000948:
            case (int)BuiltInCategory.OST_StairsRailing:
            case -2000123:
                strOut = ProcessRailing(cs);
                break;
            case -2000947:
            case -2000946:
                strOut = StringLookup.Get(74232);
                break;
            case -2001354:
                if (familyAndType.Contains(StringLookup.Get(74239)) || familyAndType.Contains(StringLookup.Get(74226)) || familyAndType.Contains(StringLookup.Get(74121))) strOut = StringLookup.Get(73763);
                break;
            case -2001391:
                strOut = StringLookup.Get(74113);
                break;
            case -2001263:
            case -2001036:
                strOut = StringLookup.Get(74116);
                break;
            case (int)BuiltInCategory.OST_Planting:
                strOut = StringLookup.Get(74139);
                break;
            case (int)BuiltInCategory.OST_Rebar:
            case (int)BuiltInCategory.OST_AreaRein:
            case (int)BuiltInCategory.OST_FabricReinforcement:
            case -2009017:
                // Besides returning the class, ResolveRebarClass writes No1 and No2 straight onto
                // cs from the host.
                strOut = ResolveRebarClass(cs);
                break;
            case (int)BuiltInCategory.OST_CableTray:
            case (int)BuiltInCategory.OST_Conduit:
            case (int)BuiltInCategory.OST_CableTrayFitting:
            case (int)BuiltInCategory.OST_ConduitFitting:
            case -2008149:
                // Names matching either token get one code; every other tray or conduit element
                // gets the other code.
                if (CodeTrackerUtils.MatchName(new List<string>() { StringLookup.Get(74142), StringLookup.Get(74133) }, familyAndType, "")) strOut = StringLookup.Get(74146); else strOut = StringLookup.Get(74169);
                break;
            case -2001260:
                strOut = StringLookup.Get(74172);
                break;
            case -2009030:
                strOut = StringLookup.Get(74163);
                break;
            case -2001336:
                strOut = StringLookup.Get(74166);
                break;
            case -2001052:
                strOut = StringLookup.Get(74061);
                break;
            case (int)BuiltInCategory.OST_Topography:
                strOut = StringLookup.Get(74048);
                break;
            case (int)BuiltInCategory.OST_ElectricalEquipment:
                // Tokens are tested in order, so a name containing the first token takes its code
                // even if a later token also occurs. A name with none of them stays unclassified.
                if (familyAndType.Contains(StringLookup.Get(32643))) strOut = StringLookup.Get(74169);
                else if (familyAndType.Contains(StringLookup.Get(31956))) strOut = StringLookup.Get(74055);
                else if (familyAndType.Contains(StringLookup.Get(31983))) strOut = StringLookup.Get(74055);
                break;
            default:
                break;
        }
        return strOut;
    }

    /// <summary>
    /// Copies class, No1 and No2 from the host's shared parameters, each only when non-empty. No1
    /// and No2 are set even when the class parameter is empty, in which case an empty string is
    /// returned. With no host, nothing changes and the result is empty.
    /// </summary>
    private string ResolveRebarClass(CodeStructure cs)
    {
        string primaryType = "";
        if (CodeTrackerUtils.GetRebarHost(cs.Element, out Element host))
        {
            string hostClass;
            if (CodeTrackerUtils.GetNonEmptyParameterString(host.get_Parameter(IfcSharedParameters.SharedParameterGuid04), out hostClass))
            {
                cs.RefPriSysClass = hostClass;
                primaryType = hostClass;
            }
            string hostNo1;
            if (CodeTrackerUtils.GetNonEmptyParameterString(host.get_Parameter(IfcSharedParameters.SharedParameterGuid05), out hostNo1)) cs.RefPriSysNo1 = hostNo1;
            string hostNo2;
            if (CodeTrackerUtils.GetNonEmptyParameterString(host.get_Parameter(IfcSharedParameters.SharedParameterGuid06), out hostNo2)) cs.RefPriSysNo2 = hostNo2;
        }
        return primaryType;
    }

    /// <summary>
    /// A null material gives false with an empty code; otherwise the material's name is classified
    /// like a family and type name.
    /// </summary>
    private bool TryClassifyByMaterial(Element material, out string assemblyCode)
    {
        assemblyCode = "";
        if (material == null) return false;
        return TryClassifyByName(material.Name, out assemblyCode);
    }

    /// <summary>
    /// Uppercases the text and tests the token groups in fixed order; the first group with a match
    /// decides, so a name that matches two groups takes the earlier code. Returns true only when a
    /// code was chosen, and assemblyCode is empty otherwise. A null argument throws at ToUpper.
    /// </summary>
    private bool TryClassifyByName(string ifcElement, out string assemblyCode)
    {
        string strOut = string.Empty;
        string property = ifcElement.ToUpper();
        if (CodeTrackerUtils.MatchName(new List<string>() { StringLookup.Get(74065), StringLookup.Get(74071), StringLookup.Get(74093) }, property, "")) strOut = StringLookup.Get(74080);
        else if (CodeTrackerUtils.MatchName(new List<string>() { StringLookup.Get(74087), StringLookup.Get(74106) }, property, "")) strOut = StringLookup.Get(74098);
        else if (CodeTrackerUtils.MatchName(new List<string>() { StringLookup.Get(73993), StringLookup.Get(73998) }, property, "")) strOut = StringLookup.Get(74009);
        else if (CodeTrackerUtils.MatchName(new List<string>() { StringLookup.Get(32407) }, property, "")) strOut = StringLookup.Get(74012);
        else if (CodeTrackerUtils.MatchName(new List<string>() { StringLookup.Get(74003), StringLookup.Get(74027) }, property, "")) strOut = StringLookup.Get(74019);
        else if (CodeTrackerUtils.MatchName(new List<string>() { StringLookup.Get(74022), StringLookup.Get(74035), StringLookup.Get(75464), StringLookup.Get(75458), StringLookup.Get(75484) }, property, "")) strOut = StringLookup.Get(73783);
        else if (CodeTrackerUtils.MatchName(new List<string>() { StringLookup.Get(75479) }, property, "")) strOut = StringLookup.Get(74222);
        assemblyCode = strOut;
        return !String.IsNullOrEmpty(assemblyCode);
    }

    #region Electrical Sytem Parameter Locking

    /// <summary>
    /// Takes No2 from the electrical system's own parameter when it contains text of the form "26
    /// 13 13" followed by two five-digit groups joined by a hyphen, with an optional "-VH" and two
    /// digits, e.g. "26 13 13 12345-67890-VH01". Only the matched text is stored, and No2 is
    /// locked. Without a match, cs is left unchanged.
    /// </summary>
    private void ApplyElectricalSystemNumber(CodeStructure cs, ElectricalSystem system)
    {
        string systemNo2;
        if (CodeTrackerUtils.GetParameterDataValue(system, TrackerStorage.IdRefPriSysNo2, out systemNo2))
        {
            Regex rx = new Regex(@"26\s13\s13\s\d{5}-\d{5}(-VH\d{2})?");
            Match matches = rx.Match(systemNo2);
            // Every match is visited and overwrites the previous one, so with several matches the
            // last one wins. The component lookup repeats per match with the same outcome.
            while (matches.Success)
            {
                cs.RefPriSysNo2 = matches.Value;
                cs.ParameterStatus.RefPriSysNo2Locked = true;
                Parameter prm = system.BaseEquipment?.get_Parameter(BuiltInParameter.DISTRIBUTION_SYSTEM_CLASSIFICATION);
                // The null-conditional chain leaves classification null when the system has no
                // base equipment or the parameter is missing, which fails the check below.
                string classification = prm?.AsValueString();
                // The component code is only taken from the base equipment when its distribution
                // system classification displays as "Power"; any other classification, or a system
                // without base equipment, leaves RefPriSysComp untouched.
                if (classification == "Power")
                {
                    Parameter descriptionParameter = system.BaseEquipment.get_Parameter(BuiltInParameter.FABRICATION_PART_DESCRIPTION);
                    if (CodeTrackerUtils.GetNonEmptyParameterString(descriptionParameter, out string description))
                    {
                        // Keeps only the digits, e.g. "Panel 4-21" becomes "421". The value is
                        // used only when it is a known component system code.
                        string result = new String(description.Where(c => char.IsDigit(c)).ToArray());
                        if (CodeItemQueries2.ComponentSystemMap.ContainsKey(result))
                        {
                            cs.RefPriSysComp = result;
                            cs.ParameterStatus.RefPriSysCompLocked = true;
                        }
                    }
                }

                matches = matches.NextMatch();
            }
        }

    }
    #endregion
}
