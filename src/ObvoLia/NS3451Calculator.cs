/*
 * Assigns NS 3451 classification codes to model elements wrapped in CodeStructure items.
 * GetExistingRefPriSysValues first copies any class and number values already stored on the
 * element and locks the fields that hold valid data. DetectRefPriSysClass then fills in the class
 * from the configured rule set. If no rule matches and built-in detection is on, it uses
 * GetRefPriSysClass, which switches on the element's category id and hands off to keyword,
 * wall-type, host and width helpers. The constructor fixes the detection flags, rule set and
 * settings that both paths share. The static NS3451 lookup is built lazily from NS3451_2022_8, so
 * that list must be filled before the lookup is first read.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvoLia
{
    internal partial class NS3451Calculator
    {
        private Document Doc { get; set; }
        /// <summary>
        /// Maps each code to its short description. The map is built from NS3451_2022_8 on first
        /// access and cached in m_NS3451, so later changes to that list are not reflected.
        /// ToDictionary throws if the list is still null or if two items share a Code.
        /// </summary>
        public static Dictionary<string, string> NS3451 
        { 
            get 
            { 
                if (m_NS3451 == null)
                {
                    m_NS3451 = NS3451_2022_8.ToDictionary(t => t.Code, u => u.ShortDescription);
                }
                return m_NS3451;
            } 
        }
        private static Dictionary<string, string> m_NS3451;

        public static List<CodeItem> NS3451_2010;

        public static List<CodeItem> NS3451_2022;

        public static List<CodeItem> NS3451_2022_8;

        public static List<CodeItem> NS3451_2022_8_1;

        /// <summary>
        /// Starts as an empty list so that Rule.Evaluate always receives a list. It stays empty
        /// unless the constructor enables rule-set detection.
        /// </summary>
        public List<Rule> RuleSet { get; set; } = new List<Rule>();

        private CodeTrackerStorageEx Settings { get; set; }

        private bool UseRuleSetDetection { get; set; }

        private bool UseBuiltInDetection { get; set; }

        /// <summary>
        /// Project-level location value read from Project Information in the constructor. It stays
        /// empty when that parameter is missing or blank.
        /// </summary>
        private string RefPriSysLocProject { get; set; } = string.Empty;

        private string RefComplexProject { get; set; } = string.Empty;

        /// <summary>
        /// Reads both detection flags from the mode through CodeTrackerUtils and loads the system
        /// rule set for the given categories only when rule-set detection is on. The settings
        /// object is kept for the parameter ids used later by GetExistingRefPriSysValues and
        /// GetCircuitNumber.
        /// </summary>
        public NS3451Calculator(Document doc, CodeTrackerStorageEx settings, List<BuiltInCategory> bics, ClassificationMode mode)
        {
            Doc = doc;
            RuleSetStorageEx ruleSetStorage = new RuleSetStorageEx(Doc);

            UseRuleSetDetection = CodeTrackerUtils.UseRuleSetDetection(mode);
            if (UseRuleSetDetection)
            {
                RuleSet = ruleSetStorage.GetSystemRuleSet(doc, bics);
            }
            UseBuiltInDetection = CodeTrackerUtils.UseBuiltInDetection(mode);
            Settings = settings;
            // The location value is looked up on Project Information by its shared-parameter GUID,
            // and it is copied only when GetNonEmptyParameterString reports a non-empty string.
            if (CodeTrackerUtils.GetNonEmptyParameterString(Doc.ProjectInformation.get_Parameter(SharedParamUtil.GuidRefPriSysLoc), out string refPriSysLoc))
            {
                RefPriSysLocProject = refPriSysLoc;
            }
        }

        /// <summary>
        /// Copies values already on the element into item and sets lock flags so that later
        /// detection keeps them. Returns false only when item has no element. When
        /// GetRefPriSysOverride succeeds, it sets SystemIsOverriden and returns true before any
        /// class or number parsing. In every other case it returns true, even if nothing was read.
        /// </summary>
        public bool GetExistingRefPriSysValues(CodeStructure item)
        {
            if (item.Element == null)
            {
                return false;
            }
            // PostRefString is looked up by parameter name, while the location and class values
            // use shared-parameter GUIDs or configured ids.
            if (CodeTrackerUtils.GetNonEmptyParameterString(item.Element.LookupParameter("PostRefString"), out string postRefString))
            {
                item.PostRefString = postRefString;
            }
            if (CodeTrackerUtils.GetNonEmptyParameterString(item.Element.get_Parameter(SharedParamUtil.GuidRefPriSysLoc), out string refPriSysLoc))
            {
                item.RefPriSysLoc = refPriSysLoc;
            }
            if (CodeTrackerUtils.GetRefPriSysOverride(item))
            {
                item.SystemIsOverriden = true;
                return true;
            }
            // The combined class parameter is used only when Decompose splits it and the class
            // part is a key of NS3451. Each number part is kept only if it is at most five
            // characters long. No2 is considered only when No1 passed that length check. A number
            // is locked only when it is non-empty.
            if (CodeTrackerUtils.GetParameterDataValue(item, PropertyId.RefPriSysClass, Settings.IdRefPriSysClass, out string classValue) && CodeTrackerUtils.Decompose(classValue, out string refPriSysClass, out string refPriSysNo, out string refPriSysNo2, out int _) && NS3451.ContainsKey(refPriSysClass))
            {
                item.RefPriSysClass = refPriSysClass;
                item.ParameterStatus.RefPriSysClassLocked = true;
                if (refPriSysNo.Length <= 5)
                {
                    item.RefPriSysNo1 = refPriSysNo;
                    item.ParameterStatus.RefPriSysNo1Locked = refPriSysNo != string.Empty;
                    if (refPriSysNo2.Length <= 5)
                    {
                        item.RefPriSysNo2 = refPriSysNo2;
                        item.ParameterStatus.RefPriSysNo2Locked = refPriSysNo2 != string.Empty;
                    }
                }
            }
            // A separately configured No1 parameter overrides the number taken from the class
            // string. It must be shorter than five characters and parse as an int: "12" is kept,
            // while "12345" and "A1" are ignored.
            if (CodeTrackerUtils.GetParameterDataValue(item, Settings.IdRefPriSysNo1, out string no1Value) && no1Value.Length < 5 && int.TryParse(no1Value, out int _))
            {
                item.RefPriSysNo1 = no1Value;
                item.ParameterStatus.RefPriSysNo1Locked = no1Value != string.Empty;
            }
            if (CodeTrackerUtils.GetParameterDataValue(item, Settings.IdRefPriSysNo2, out string no2Value))
            {
                // An empty No2 clears the value.
                if (string.IsNullOrEmpty(no2Value))
                {
                    item.RefPriSysNo2 = string.Empty;
                }
                else if (no2Value.Length < 5 && int.TryParse(no2Value, out int _))
                {
                    // A short integer such as "7" or "0203" is taken as it stands and locked.
                    item.RefPriSysNo2 = no2Value;
                    item.ParameterStatus.RefPriSysNo2Locked = no2Value != string.Empty;
                }
                else
                {
                    // Any other No2 text falls back to its trailing run of digits. "K-0203" yields
                    // "0203", which is four characters and is kept. "X12345" yields "12345" and is
                    // rejected by the length check. Text with no trailing digits leaves No2
                    // unchanged.
                    System.Text.RegularExpressions.Match match = new System.Text.RegularExpressions.Regex("\\d+$").Match(no2Value);
                    if (match.Success && match.Value.Length < 5)
                    {
                        item.RefPriSysNo2 = match.Value;
                        item.ParameterStatus.RefPriSysNo2Locked = true;
                    }
                }
            }
            // A number field mapped to the _None placeholder is cleared and unlocked, whatever was
            // read above. These two checks must stay last so they win over every earlier
            // assignment.
            if (Settings.IdRefPriSysNo1.Name == CodeTrackerUtils._None)
            {
                item.ParameterStatus.RefPriSysNo1Locked = false;
                item.RefPriSysNo1 = string.Empty;
            }
            if (Settings.IdRefPriSysNo2.Name == CodeTrackerUtils._None)
            {
                item.ParameterStatus.RefPriSysNo2Locked = false;
                item.RefPriSysNo2 = string.Empty;
            }
            return true;
        }

        /// <summary>
        /// Elements with connectors are skipped and return false. Otherwise the rule set is tried
        /// first, and its value wins. Built-in detection runs only if no rule matched and the mode
        /// allows it. Returns true when the class is still empty afterwards, so true means nothing
        /// was detected. If neither path runs, the existing class is left untouched.
        /// </summary>
        public bool DetectRefPriSysClass(CodeStructure item)
        {
            if (item.HasConnectors)
            {
                return false;
            }

            // The family and type name is upper-cased once here, so every keyword check downstream
            // can compare against upper-case keywords.
            string FAMILY_TYPE = item.FamilyAndType.ToUpper();
            if (Rule.Evaluate(RuleSet, item, out string value))
            {
                item.RefPriSysClass = value;
            }
            else if (UseBuiltInDetection)
            {
                item.RefPriSysClass = GetRefPriSysClass(item, FAMILY_TYPE);
            }
            return string.IsNullOrEmpty(item.RefPriSysClass);
        }

        /// <summary>
        /// Picks a code from the element's category id, compared as a long, so named
        /// BuiltInCategory members and raw negative ids share one switch. Unlisted categories, and
        /// cases whose checks all fail, give an empty string. Some helpers also write to item, as
        /// GetRebarSystem does.
        /// </summary>
        private string GetRefPriSysClass(CodeStructure item, string FAMILY_TYPE)
        {
            string result = string.Empty;
            if (item.Element == null)
            {
                return result;
            }
            // An id reaches the nested switch under default only when none of these outer cases
            // matches it.
            switch (item.Element.Category.Id.Value)
            {
                case (long)BuiltInCategory.OST_StructuralFoundation:
                    result = NSGetStructFoundSystemCode(item);
                    break;
                case -2009030L:
                    result = "2140";
                    break;
                case -2009017L:
                    result = GetRebarSystem(item);
                    break;
                case (long)BuiltInCategory.OST_CurtaSystem:
                case (long)BuiltInCategory.OST_CurtainWallMullions:
                    result = "2630";
                    break;
                case (long)BuiltInCategory.OST_StructuralColumns:
                    result = "2220";
                    break;
                case (long)BuiltInCategory.OST_Columns:
                    result = "2220";
                    break;
                case (long)BuiltInCategory.OST_StructuralFraming:
                    result = "2230";
                    break;
                case (long)BuiltInCategory.OST_StructuralFramingSystem:
                    result = "2230";
                    break;
                case (long)BuiltInCategory.OST_Walls:
                    result = NSGetWallSystemCode(item);
                    break;
                case (long)BuiltInCategory.OST_ElectricalFixtures:
                    // Electrical fixtures are classified with the same keyword table as furniture
                    // and casework.
                    result = NSGetFurnCaseSystemCode(item.FamilyAndType.ToUpper());
                    break;
                case (long)BuiltInCategory.OST_CurtainWallPanels:
                    {
                        // A curtain panel takes its code from the function of its host wall.
                        // "SPILE" in the name selects 2320 or 2420 instead of 2330 or 2430. A
                        // panel whose host is not a Wall, or whose wall function is neither
                        // exterior nor interior, keeps an empty result.
                        if (item.Element is Panel panel && panel.Host is Wall wall)
                        {
                            if (wall.WallType.Function == WallFunction.Exterior)
                            {
                                result = ((!item.FamilyAndType.ToUpper().Contains("SPILE")) ? "2330" : "2320");
                            }
                            else if (wall.WallType.Function == WallFunction.Interior)
                            {
                                result = ((!item.FamilyAndType.ToUpper().Contains("SPILE")) ? "2430" : "2420");
                            }
                        }
                        break;
                    }
                case (long)BuiltInCategory.OST_Windows:
                    result = NSGetWinSystemCode(item);
                    break;
                case (long)BuiltInCategory.OST_Doors:
                    result = NSGetDoorSystemCode(item);
                    break;
                case (long)BuiltInCategory.OST_Floors:
                    {
                        // GetWidth returns the total layer thickness in internal units, which is
                        // converted to millimetres here. A 30 mm floor gets 2550 at once, while a
                        // 200 mm floor falls through to the name checks. Floors without a compound
                        // structure skip this test.
                        if (CodeTrackerUtils.GetCompoundStructure(item.ElementType, out var compoundStructure) && 50.0 > UnitUtils.ConvertFromInternalUnits(compoundStructure.GetWidth(), UnitTypeId.Millimeters))
                        {
                            result = "2550";
                            break;
                        }
                        // The type name is tried first, then the name of the significant material
                        // through the Element overload. If neither matches, the floor defaults to
                        // 2510.
                        if (NSMatchFloorNamesToSystem(FAMILY_TYPE, out string value))
                        {
                            result = value;
                        }
                        else if (NSMatchFloorNamesToSystem(item.SignificantMaterial, out value))
                        {
                            result = value;
                        }
                        else
                        {
                            result = "2510";
                        }
                        break;
                    }
                case (long)BuiltInCategory.OST_Ceilings:
                    {
                        // Matching keywords in the type name give 2570. Failing that, the same
                        // keywords are tested on the name of the material's surface foreground
                        // fill pattern. Anything that matches neither, including a missing
                        // material or pattern, ends as 2560.
                        if (CodeTrackerUtils.IsDimensionalFormat(FAMILY_TYPE) || FAMILY_TYPE.Contains("SYSTEM") || FAMILY_TYPE.Contains("HYGIENE"))
                        {
                            result = "2570";
                        }
                        else if (FAMILY_TYPE.Contains("ÅPEN") || FAMILY_TYPE.Contains("SPILE"))
                        {
                            result = "2570";
                        }
                        else if (item.SignificantMaterial != null && Doc.GetElement(item.SignificantMaterial.SurfaceForegroundPatternId) is FillPatternElement fillPatternElement)
                        {
                            // The pattern name is upper-cased so it can be compared with the same
                            // keywords used for the type name.
                            string patternName = fillPatternElement.Name.ToUpper();
                            if (CodeTrackerUtils.IsDimensionalFormat(patternName) || patternName.Contains("SYSTEM") || patternName.Contains("HYGIENE"))
                            {
                                result = "2570";
                            }
                            else if (patternName.Contains("ÅPEN") || patternName.Contains("SPILE"))
                            {
                                result = "2570";
                            }
                        }
                        if (string.IsNullOrEmpty(result))
                        {
                            result = "2560";
                        }
                        break;
                    }
                case (long)BuiltInCategory.OST_Roofs:
                    result = NSGetRoofSystemCode(item);
                    break;
                case -2001393L:
                    result = "2600";
                    break;
                case -2001390L:
                    result = "2600";
                    break;
                case -2001260L:
                    result = "7630";
                    break;
                default:
                    switch (item.Element.Category.Id.Value)
                    {
                        case (long)BuiltInCategory.OST_Conduit:
                        case (long)BuiltInCategory.OST_CableTray:
                            {
                                // MatchName looks for "TELE" or "AUTOMATISERING" in the name. A
                                // match gives 5110, and every other conduit or cable tray gives
                                // 4110.
                                if (CodeTrackerUtils.MatchName(new List<string> { "TELE", "AUTOMATISERING" }, FAMILY_TYPE, ""))
                                {
                                    result = "5110";
                                }
                                else
                                {
                                    result = "4110";
                                }
                                break;
                            }
                        case (long)BuiltInCategory.OST_Stairs:
                        case -2000919L:
                        case -2000920L:
                            result = NSGetStairSystemCode(item);
                            break;
                        case (long)BuiltInCategory.OST_Ramps:
                            result = "2830";
                            break;
                        case -2001052L:
                            result = "6210";
                            break;
                        case -2001263L:
                        case -2001036L:
                            result = "7610";
                            break;
                        case (long)BuiltInCategory.OST_ElectricalEquipment:
                            // Only "KANAL", "SOLCELLE" and "SOLAR" give a code here, and they are
                            // tested in that order. A name containing both "KANAL" and a solar
                            // word therefore gets 4110. All other equipment stays empty.
                            if (FAMILY_TYPE.Contains("KANAL"))
                            {
                                result = "4110";
                            }
                            else if (FAMILY_TYPE.Contains("SOLCELLE"))
                            {
                                result = "4710";
                            }
                            else if (FAMILY_TYPE.Contains("SOLAR"))
                            {
                                result = "4710";
                            }
                            break;
                        case -2001392L:
                            result = "2100";
                            break;
                        case (long)BuiltInCategory.OST_Topography:
                            result = "7620";
                            break;
                        case (long)BuiltInCategory.OST_Casework:
                        case -2001043L:
                        case (long)BuiltInCategory.OST_Furniture:
                            result = NSGetFurnCaseSystemCode(item.FamilyAndType.ToUpper());
                            break;
                        case (long)BuiltInCategory.OST_Rebar:
                        case (long)BuiltInCategory.OST_AreaRein:
                        case (long)BuiltInCategory.OST_FabricReinforcement:
                            result = GetRebarSystem(item);
                            break;
                        case -2008149L:
                        case (long)BuiltInCategory.OST_ConduitFitting:
                        case (long)BuiltInCategory.OST_CableTrayFitting:
                            {
                                // Fittings use the same TELE or AUTOMATISERING test as conduits
                                // and cable trays above.
                                if (CodeTrackerUtils.MatchName(new List<string> { "TELE", "AUTOMATISERING" }, FAMILY_TYPE, ""))
                                {
                                    result = "5110";
                                }
                                else
                                {
                                    result = "4110";
                                }
                                break;
                            }
                        case -2001354L:
                            // This category gets 2420 only when the name contains "WALL", "STUD"
                            // or "STENDER". Otherwise it stays empty.
                            if (FAMILY_TYPE.Contains("WALL") || FAMILY_TYPE.Contains("STUD") || FAMILY_TYPE.Contains("STENDER"))
                            {
                                result = "2420";
                            }
                            break;
                        case -2001391L:
                            result = "3102";
                            break;
                        case -2000175L:
                        case -2000948L:
                        case (long)BuiltInCategory.OST_StairsRailing:
                        case -2000123L:
                            // NSGetRailingSystemCode always returns 2870, so every category in
                            // this group gets that code.
                            result = NSGetRailingSystemCode(item);
                            break;
                        case -2000947L:
                        case -2000946L:
                            result = "2870";
                            break;
                        case (long)BuiltInCategory.OST_Planting:
                            result = "7720";
                            break;
                        case -2001336L:
                            result = "2210";
                            break;
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Reads No2 from the electrical system rather than from the element, keeps its trailing
        /// digits and locks No2. A circuit value "L1-07" gives "07". Unlike
        /// GetExistingRefPriSysValues, this applies no length limit, and a value with no trailing
        /// digits changes nothing.
        /// </summary>
        private void GetCircuitNumber(CodeStructure item, ElectricalSystem es)
        {
            if (CodeTrackerUtils.GetParameterDataValue(es, Settings.IdRefPriSysNo2, out string circuitValue))
            {
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("\\d+$");
                System.Text.RegularExpressions.Match match = regex.Match(circuitValue);
                if (match.Success)
                {
                    item.RefPriSysNo2 = match.Value;
                    item.ParameterStatus.RefPriSysNo2Locked = true;
                }
            }
        }

        /// <summary>
        /// Copies the class and both numbers from the host that GetRebarHost finds for the rebar,
        /// reading them by shared-parameter GUID. The class is written to item directly as well as
        /// returned. Each number is copied only when non-empty, even if the host has no class.
        /// Returns an empty string when there is no host or the host class is blank.
        /// </summary>
        private string GetRebarSystem(CodeStructure item)
        {
            string result = "";
            if (CodeTrackerUtils.GetRebarHost(item.Element, out Element host))
            {
                if (CodeTrackerUtils.GetNonEmptyParameterString(host.get_Parameter(SharedParamUtil.GuidRefPriSysClass), out string hostClass))
                {
                    item.RefPriSysClass = hostClass;
                    result = hostClass;
                }
                if (CodeTrackerUtils.GetNonEmptyParameterString(host.get_Parameter(SharedParamUtil.GuidRefPriSysNo1), out string hostNo1))
                {
                    item.RefPriSysNo1 = hostNo1;
                }
                if (CodeTrackerUtils.GetNonEmptyParameterString(host.get_Parameter(SharedParamUtil.GuidRefPriSysNo2), out string hostNo2))
                {
                    item.RefPriSysNo2 = hostNo2;
                }
            }
            return result;
        }

        /// <summary>
        /// A null element gives false with an empty value. Otherwise the element's Name is tested
        /// by the string overload.
        /// </summary>
        private bool NSMatchFloorNamesToSystem(Element elem, out string value)
        {
            value = "";
            if (elem == null)
            {
                return false;
            }
            return NSMatchFloorNamesToSystem(elem.Name, out value);
        }

        /// <summary>
        /// Keyword groups are tried in order and the first match wins. A name matching both
        /// "BALKONG" and "BETONG" gets 2840, because the balcony group comes earlier. Returns true
        /// only when a code was set. toTest must not be null, since it is upper-cased first.
        /// </summary>
        private bool NSMatchFloorNamesToSystem(string toTest, out string value)
        {
            string upper = toTest.ToUpper();
            value = string.Empty;
            if (CodeTrackerUtils.MatchName(new List<string> { "GRUNN", "SÅLE", "MARK" }, upper, ""))
            {
                value = "2520";
            }
            else if (CodeTrackerUtils.MatchName(new List<string> { "REPO", "LANDING" }, upper, ""))
            {
                value = "2810";
            }
            else if (CodeTrackerUtils.MatchName(new List<string> { "OPPFOR", "PÅSTØP" }, upper, ""))
            {
                value = "2530";
            }
            else if (CodeTrackerUtils.MatchName(new List<string> { "DATA" }, upper, ""))
            {
                value = "2540";
            }
            else if (CodeTrackerUtils.MatchName(new List<string> { "BALKONG", "VERANDA" }, upper, ""))
            {
                value = "2840";
            }
            else if (CodeTrackerUtils.MatchName(new List<string> { "PLASSTØPT", "BETONG", "HULLDEKKE", "BJELKELAG", "CONCRETE" }, upper, ""))
            {
                value = "2510";
            }
            else if (CodeTrackerUtils.MatchName(new List<string> { "FUNDAMENT" }, upper, ""))
            {
                value = "2100";
            }
            return !string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Family-based foundations give 2150 when IsPile matches the name and 2160 otherwise. Wall
        /// foundation types give 2160, and floor types give 2520. Any other type gives an empty
        /// string.
        /// </summary>
        private string NSGetStructFoundSystemCode(CodeStructure item)
        {
            if (item.ElementType is FamilySymbol)
            {
                if (CodeTrackerUtils.IsPile(item.FamilyAndType.ToUpper()))
                {
                    return "2150";
                }
                return "2160";
            }
            if (item.ElementType is WallFoundationType)
            {
                return "2160";
            }
            if (item.ElementType is FloorType)
            {
                return "2520";
            }
            return "";
        }

        /// <summary>
        /// System walls are checked in this order: curtain walls, then foundation and retaining
        /// functions, then "STØTTE" in the name, and only then exterior, structural and thickness.
        /// Family-based and DirectShape walls use shorter variants of the same tests. Anything else
        /// gives an empty string.
        /// </summary>
        private string NSGetWallSystemCode(CodeStructure item)
        {
            if (item.ElementType is WallType wallType)
            {
                WallFunction function = wallType.Function;
                if (wallType.Kind == WallKind.Curtain)
                {
                    if (function == WallFunction.Exterior)
                    {
                        return !item.FamilyAndType.ToUpper().Contains("SPILE") ? "2330" : "2320";
                    }
                    if (function == WallFunction.Interior)
                    {
                        return !item.FamilyAndType.ToUpper().Contains("SPILE") ? "2430" : "2420";
                    }
                    // A curtain wall whose function is neither exterior nor interior is treated as
                    // exterior without the "SPILE" check.
                    return "2330";
                }
                if (function.Equals(WallFunction.Foundation))
                {
                    return "2160";
                }
                if (function.Equals(WallFunction.Retaining))
                {
                    return "2140";
                }
                if (item.FamilyAndType.ToUpper().Contains("STØTTE"))
                {
                    return "2140";
                }
                bool isExterior = CodeTrackerUtils.IsExterior(item.Element);
                // A wall counts as structural if IsStructural says so or a construction keyword
                // appears in the name. This list also includes "CONCRETE", while the family and
                // DirectShape branches below do not.
                bool isStructural = CodeTrackerUtils.IsStructural(item) || CodeTrackerUtils.MatchName(new List<string>
            {
                "BETONG",
"BÆRENDE",
"STØP",
"LECA",
"MUR",
"CONCRETE"
            }, item.FamilyAndType.ToUpper(), "");
                // Width is in internal units and is compared with 65 mm converted to the same
                // units. A 50 mm exterior wall gets 2350 whether or not it is structural. A 200 mm
                // structural exterior wall gets 2310, and a 200 mm non-structural interior wall
                // gets 2420.
                double width = wallType.Width;
                if (isExterior)
                {
                    if (UnitUtils.ConvertToInternalUnits(65.0, UnitTypeId.Millimeters) > width)
                    {
                        return "2350";
                    }
                    return isStructural ? "2310" : "2320";
                }
                if (UnitUtils.ConvertToInternalUnits(65.0, UnitTypeId.Millimeters) > width)
                {
                    return "2360";
                }
                return isStructural ? "2410" : "2420";
            }
            // Family-based walls have no thickness test, so they always land in the 2310, 2320,
            // 2410 or 2420 groups.
            if (item.ElementType is FamilySymbol)
            {
                bool isExterior = CodeTrackerUtils.IsExterior(item);
                bool isStructural = CodeTrackerUtils.IsStructural(item) || CodeTrackerUtils.MatchName(new List<string>
            {
                "BETONG",
"BÆRENDE",
"STØP",
"LECA",
"MUR"
            }, item.FamilyAndType.ToUpper(), "");
                if (isExterior)
                {
                    return isStructural ? "2310" : "2320";
                }
                return isStructural ? "2410" : "2420";
            }
            if (item.Element is DirectShape)
            {
                // A DirectShape's width comes from its "BaseQuantities.Width" parameter and is
                // compared with 65 mm in internal units. When that parameter cannot be read, the
                // thin-wall test is skipped.
                if (CodeTrackerUtils.GetParameterValueAsDouble(item.Element, "BaseQuantities.Width", out double width) && UnitUtils.ConvertToInternalUnits(65.0, UnitTypeId.Millimeters) > width)
                {
                    return "2350";
                }
                bool isExterior = CodeTrackerUtils.IsExterior(item);
                bool isStructural = CodeTrackerUtils.IsStructural(item) || CodeTrackerUtils.MatchName(new List<string>
            {
                "BETONG",
"BÆRENDE",
"STØP",
"LECA",
"MUR"
            }, item.FamilyAndType.ToUpper(), "");
                if (isExterior)
                {
                    return isStructural ? "2310" : "2320";
                }
                return isStructural ? "2410" : "2420";
            }
            return string.Empty;
        }

        /// <summary>
        /// An exterior family window hosted in a roof gets 2630, and any other exterior window gets
        /// 2340. An interior window gets 2440 without a host check. DirectShape windows are split
        /// only into exterior and interior.
        /// </summary>
        private string NSGetWinSystemCode(CodeStructure item)
        {
            if (item.Element is FamilyInstance familyInstance)
            {
                if (CodeTrackerUtils.IsExterior(item))
                {
                    if (familyInstance.Host is RoofBase)
                    {
                        return "2630";
                    }
                    return "2340";
                }
                return "2440";
            }
            if (item.Element is DirectShape)
            {
                return CodeTrackerUtils.IsExterior(item) ? "2340" : "2440";
            }
            return string.Empty;
        }

        /// <summary>
        /// Unlike windows, doors check the roof host before the exterior test, so every roof-hosted
        /// door gets 2630, interior or not.
        /// </summary>
        private string NSGetDoorSystemCode(CodeStructure item)
        {
            if (item.Element is FamilyInstance familyInstance)
            {
                if (familyInstance.Host is RoofBase)
                {
                    return "2630";
                }
                return CodeTrackerUtils.IsExterior(item) ? "2340" : "2440";
            }
            if (item.Element is DirectShape)
            {
                return CodeTrackerUtils.IsExterior(item) ? "2340" : "2440";
            }
            return string.Empty;
        }

        /// <summary>
        /// "Sloped Glazing" is compared exactly and case-sensitively against the type's family
        /// name. Curtain system types also give 2630, "PREFAB" in the name gives 2670, and
        /// everything else gives 2610.
        /// </summary>
        private string NSGetRoofSystemCode(CodeStructure item)
        {
            if (item.ElementType != null && item.ElementType.FamilyName == "Sloped Glazing")
            {
                return "2630";
            }
            if (item.ElementType is CurtainSystemType)
            {
                return "2630";
            }
            if (item.FamilyAndType.ToUpper().Contains("PREFAB"))
            {
                return "2670";
            }
            return "2610";
        }

        /// <summary>
        /// Stairs, and the two other categories routed here, are split only into exterior (2820)
        /// and everything else (2810).
        /// </summary>
        private string NSGetStairSystemCode(CodeStructure item)
        {
            return CodeTrackerUtils.IsExterior(item) ? "2820" : "2810";
        }

        private string NSGetRailingSystemCode(CodeStructure item)
        {
            return "2870";
        }

        /// <summary>
        /// Expects an upper-cased name. Keyword groups are tested in order with plain substring
        /// matching, and the first hit wins. "KJØKKENBENK" gives 2730 before the "BENK" group is
        /// reached, and "BADEKAR" hits "BAD" and gives 2740. A name with none of the keywords gives
        /// an empty string.
        /// </summary>
        private string NSGetFurnCaseSystemCode(string FAMILY_TYPE)
        {
            foreach (string keyword in new List<string>
        {
            "PIPE",
"PEIS",
"ILDSTED",
"SKORSTEIN"
        })
            {
                if (FAMILY_TYPE.Contains(keyword))
                {
                    return "2710";
                }
            }
            foreach (string keyword in new List<string>
        {
            "KJØKKEN"
        })
            {
                if (FAMILY_TYPE.Contains(keyword))
                {
                    return "2730";
                }
            }
            foreach (string keyword in new List<string>
        {
            "BAD"
        })
            {
                if (FAMILY_TYPE.Contains(keyword))
                {
                    return "2740";
                }
            }
            foreach (string keyword in new List<string>
        {
            "SKAP",
"SKUFF",
"KABINETT",
"REOL",
"RACK",
"HYLLE",
"SHELF"
        })
            {
                if (FAMILY_TYPE.Contains(keyword))
                {
                    return "2750";
                }
            }
            foreach (string keyword in new List<string>
        {
            "STOL",
"CHAIR",
"SITTEBENK",
"BORD",
"SOFA",
"SENG",
"BENK",
"TABLE",
"DESK",
"STOOL",
"BENCH"
        })
            {
                if (FAMILY_TYPE.Contains(keyword))
                {
                    return "2760";
                }
            }
            foreach (string keyword in new List<string>
        {
            "SKILT",
            "TAVLE"
        })
            {
                if (FAMILY_TYPE.Contains(keyword))
                {
                    return "2770";
                }
            }
            return "";
        }
    }
}
