/*
 * Assigns component class codes and type numbers to elements wrapped in CodeStructure items, using
 * the NS3457 code table. GetExistingRefCompValues first takes the class, type numbers and
 * occurrence number that the element's parameters already hold, and marks them as locked.
 * DetectRefCompClass then looks for a class in three places: the loaded rule set, the significant
 * material's name, and finally the built-in rules of EvaluateRefCompClass. The classification mode
 * given to the constructor decides whether rules are loaded and whether the built-in rules run.
 * EvaluateRefCompClass works through the RefCompClass field and the ComponentCache dictionary. The
 * rebar helpers find a reinforcement element's host and copy its system values.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Structure;

namespace ObvoLia
{
    internal partial class NS3457Calculator
    {
        /// <summary>
        /// Piping systems whose type equals this value get KRC in EvaluateRefCompClass, and every
        /// other piping system type gets KRA.
        /// </summary>
        private const PipeSystemType GasPipeSystemType = (PipeSystemType)24;

        /// <summary>
        /// Maps each component code in TFMNSComponents to its short description. It is built on
        /// first read, so TFMNSComponents has to be filled before then. GetExistingRefCompValues
        /// uses its keys to reject unknown classes read from parameters. ToDictionary throws if two
        /// entries share the same code.
        /// </summary>
        public static Dictionary<string, string> NS3457
        {                       
            get
            {
                if (m_NS3457 == null)
                {
                    m_NS3457 = TFMNSComponents.ToDictionary(t => t.Code, u => u.ShortDescription);
                }
                return m_NS3457;
            }
        }

        /// <summary>
        /// Backing field for NS3457; being static, it is shared by all calculators and stays null
        /// until the property is first read.
        /// </summary>
        private static Dictionary<string, string> m_NS3457;
        /// <summary>
        /// Supplies the parameter ids read by GetExistingRefCompValues; an id whose name is
        /// CodeTrackerUtils._None switches the matching type number off.
        /// </summary>
        private CodeTrackerStorageEx Settings { get; set; }
        /// <summary>
        /// Supplies the door fire-rating parameter id used by EvaluateRefCompClass.
        /// </summary>
        private GlobalSettingsEx GlobalSettings { get; set; }
        private bool UseRuleSetDetection { get; set; }
        private bool UseBuiltInDetection { get; set; }
        /// <summary>
        /// Stays the empty list unless rule-set detection was enabled when the calculator was
        /// built.
        /// </summary>
        private List<Rule> Rules { get; set; } = new List<Rule>();
        /// <summary>
        /// Working value for EvaluateRefCompClass: cleared at the start of each call, set by the
        /// category switch, then copied to the item at the end.
        /// </summary>
        private string RefCompClass { get; set; } = string.Empty;
        private static List<CodeItem> TFMPAKomponents;
        private static List<CodeItem> TFMNSComponents;
        /// <summary>
        /// Maps an element type id to the class already found for that type.
        /// </summary>
        private Dictionary<ElementId, string> ComponentCache { get; set; }
        private Document Doc { get; set; }

        /// <summary>
        /// The mode sets rule-set detection and built-in detection separately, so both, either or
        /// neither may be on. Rules are loaded only for the given built-in categories and only when
        /// rule-set detection is on. The global settings object is used as passed in.
        /// </summary>
        public NS3457Calculator(Document doc, CodeTrackerStorageEx settings, GlobalSettingsEx globalSettings, List<BuiltInCategory> bics, ClassificationMode mode)
        {
            Doc = doc;
            var storage = new RuleSetStorageEx(Doc);
            UseRuleSetDetection = CodeTrackerUtils.UseRuleSetDetection(mode);
            if (UseRuleSetDetection)
            {
                Rules = storage.GetComponentRuleSet(doc, bics);
            }

            UseBuiltInDetection = CodeTrackerUtils.UseBuiltInDetection(mode);
            ComponentCache = new Dictionary<ElementId, string>();
            Settings = settings;
            GlobalSettings = globalSettings;
        }

        /// <summary>
        /// Same as the other constructor, but rules are filtered by category ids and the global
        /// settings are read from the document.
        /// </summary>
        public NS3457Calculator(Document doc, CodeTrackerStorageEx settings, List<ElementId> categoryIds, ClassificationMode mode)
        {
            Doc = doc;
            var storage = new RuleSetStorageEx(Doc);
            UseRuleSetDetection = CodeTrackerUtils.UseRuleSetDetection(mode);
            if (UseRuleSetDetection)
            {
                Rules = storage.GetComponentRuleSet(doc, categoryIds);
            }

            UseBuiltInDetection = CodeTrackerUtils.UseBuiltInDetection(mode);
            ComponentCache = new Dictionary<ElementId, string>();
            Settings = settings;
            GlobalSettings = GlobalSettingsEx.GetSettings(doc, false);
        }

        /// <summary>
        /// Copies values the element already carries into the item and marks each one found as
        /// locked. An instance override only sets ComponentInstIsOverriden and leaves the
        /// occurrence number unread. A type override sets ComponentTypeIsOverriden and returns at
        /// once, so class, type numbers and the _None clearing below are all skipped.
        /// </summary>
        public void GetExistingRefCompValues(CodeStructure item)
        {
            if (CodeTrackerUtils.GetRefCompInstOverride(item))
            {
                item.ComponentInstIsOverriden = true;
            }
            else if (CodeTrackerUtils.GetParameterDataValue(item, Settings.IdRefCompOccNo, out var occNoValue))
            {
                item.RefCompOccNo = occNoValue;
                item.ParameterStatus.RefCompOccNoLocked = true;
            }

            if (CodeTrackerUtils.GetRefCompTypeOverride(item))
            {
                item.ComponentTypeIsOverriden = true;
                return;
            }

            // The class parameter holds a combined value that Decompose splits into class and two
            // type numbers, and the class is taken only when it is a key of NS3457. The first type
            // number is kept only if it has at most five characters. The second is kept only when
            // the first was kept and it too has at most five. Empty parts are stored but not
            // locked.
            if (CodeTrackerUtils.GetParameterDataValue(item, PropertyId.RefCompClass, Settings.IdRefCompClass, out var classValue)
                && CodeTrackerUtils.Decompose(classValue, out var compClass, out var refCompTypeNo1, out var refCompTypeNo2, out _)
                && NS3457.ContainsKey(compClass))
            {
                item.RefCompClass = compClass;
                item.ParameterStatus.RefCompClassLocked = true;
                if (refCompTypeNo1.Length <= 5)
                {
                    item.RefCompTypeNo1 = refCompTypeNo1;
                    item.ParameterStatus.RefCompTypeNo1Locked = !string.IsNullOrEmpty(refCompTypeNo1);
                    if (refCompTypeNo2.Length <= 5)
                    {
                        item.RefCompTypeNo2 = refCompTypeNo2;
                        item.ParameterStatus.RefCompTypeNo2Locked = !string.IsNullOrEmpty(refCompTypeNo2);
                    }
                }
            }

            // Falls back to the separate type number parameter only when the combined value gave
            // nothing. The value must have at most five characters and parse as an int, so "00123"
            // is taken while "12A" and "123456" are not.
            if (string.IsNullOrEmpty(item.RefCompTypeNo1)
                && CodeTrackerUtils.GetParameterDataValue(item, Settings.IdRefCompTypeNo1, out var typeNo1Value)
                && typeNo1Value.Length <= 5
                && int.TryParse(typeNo1Value, out var _))
                
            {
                item.RefCompTypeNo1 = typeNo1Value;
                item.ParameterStatus.RefCompTypeNo1Locked = !string.IsNullOrEmpty(typeNo1Value);
            }

            // Same fallback for the second type number; it runs even when the first type number
            // was not found.
            if (string.IsNullOrEmpty(item.RefCompTypeNo2)
                && CodeTrackerUtils.GetParameterDataValue(item, Settings.IdRefCompTypeNo2, out var typeNo2Value)
                && typeNo2Value.Length <= 5 && int.TryParse(typeNo2Value, out var _))
            {
                item.RefCompTypeNo2 = typeNo2Value;
                item.ParameterStatus.RefCompTypeNo2Locked = !string.IsNullOrEmpty(typeNo2Value);
            }

            // A type number parameter id named _None means that number is not used, so it is
            // cleared and unlocked even if a value was read above.
            if (Settings.IdRefCompTypeNo1.Name == CodeTrackerUtils._None)
            {
                item.ParameterStatus.RefCompTypeNo1Locked = false;
                item.RefCompTypeNo1 = string.Empty;
            }

            if (Settings.IdRefCompTypeNo2.Name == CodeTrackerUtils._None)
            {
                item.ParameterStatus.RefCompTypeNo2Locked = false;
                item.RefCompTypeNo2 = string.Empty;
            }
        }

        /// <summary>
        /// Tries three sources in order and stops at the first that yields a code. First the rule
        /// set is applied to the item, then to the upper-case name of the item's significant
        /// material. Last comes EvaluateRefCompClass, whose result is returned as is.
        /// </summary>
        public bool DetectRefCompClass(CodeStructure item)
        {
            if (Rule.Evaluate(Rules, item, out var compCode))
            {
                item.RefCompClass = compCode;
                return true;
            }

            if(item.SignificantMaterial != null)
            {
                var materialName = item.SignificantMaterial.Name.ToUpper();
                if (Rule.Evaluate(Rules, materialName, out compCode))
                {
                    item.RefCompClass = compCode;
                    return true;
                }
            }

            return EvaluateRefCompClass(item);
        }

        /// <summary>
        /// Takes a category id value. Built-in category ids are negative, so any value above -1,
        /// such as 0 or a user category id, returns false before the cast. Only the four
        /// reinforcement categories below return true.
        /// </summary>
        public bool IsRebar(long id)
        {
            if (id > -1)
            {
                return false;
            }

            var cat = (BuiltInCategory) id;
            return cat == BuiltInCategory.OST_Rebar
                   || cat == BuiltInCategory.OST_FabricAreas
                   || cat == BuiltInCategory.OST_FabricReinforcement
                   || cat == BuiltInCategory.OST_PathRein;
        }

        /// <summary>
        /// Panels report their own Host, and Rebar elements go through GetRebarHost. A null element
        /// or any other element type yields false with host left null.
        /// </summary>
        private bool GetHost(Element element, out Element host)
        {
            host = null;
            if (element is null)
            {
                return false;
            }

            if (element is Panel panel)
            {
                host = panel.Host;
                
                return host != null;
            }

            if (element is Rebar rebar && GetRebarHost(element, out host))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Copies the host's primary system class and both system numbers onto the item, then
        /// returns the class. It returns an empty string when there is no host or the host's class
        /// parameter is empty. Each value is copied only when the host's parameter is non-empty, so
        /// the numbers can be set even when the class is not.
        /// </summary>
        private string GetRebarSystem(CodeStructure item)
        {
            var sys = "";
            if (!GetRebarHost(item.Element, out var host))
            {
                return sys;
            }

            if (CodeTrackerUtils.GetNonEmptyParameterString(host.get_Parameter(SharedParamUtil.GuidRefPriSysClass), out var hostClass))
            {
                item.RefPriSysClass = hostClass;
                sys = hostClass;
            }

            if (CodeTrackerUtils.GetNonEmptyParameterString(host.get_Parameter(SharedParamUtil.GuidRefPriSysNo1), out var hostNo1))
            {
                item.RefPriSysNo1 = hostNo1;
            }

            if (CodeTrackerUtils.GetNonEmptyParameterString(host.get_Parameter(SharedParamUtil.GuidRefPriSysNo2), out var hostNo2))
            {
                item.RefPriSysNo2 = hostNo2;
            }

            return sys;
        }

        /// <summary>
        /// Resolves the host of a Rebar, RebarInSystem, AreaReinforcement or FabricSheet through
        /// the document. Any other element type, or a host id the document cannot resolve, returns
        /// false.
        /// </summary>
        private bool GetRebarHost(Element elem, out Element host)
        {
            host = null;
            if (elem is Rebar rebar)
            {
                host = Doc.GetElement(rebar.GetHostId());
            }
            else if (elem is RebarInSystem ris)
            {
                host = Doc.GetElement(ris.GetHostId());
            }
            else if (elem is AreaReinforcement area)
            {
                host = Doc.GetElement(area.GetHostId());
            }
            else if (elem is FabricSheet sheet)
            {
                host = Doc.GetElement(sheet.HostId);
            }

            return host != null;
        }

        /// <summary>
        /// Built-in detection. A chain of special cases by type or element kind can return early,
        /// then a switch on category id sets RefCompClass through name tests or helper methods.
        /// When built-in detection is off it returns false at once without touching the item;
        /// otherwise the item's class is overwritten at the end, even with an empty value.
        /// </summary>
        public bool EvaluateRefCompClass(CodeStructure item)
        {
            if (!UseBuiltInDetection)
            {
                return false;
            }
            ComponentCache = new Dictionary<ElementId, string>();
            // The class is now computed rather than read from a parameter, so it is no longer
            // marked as locked.
            item.ParameterStatus.RefCompClassLocked = false;
            RefCompClass = string.Empty;
            // The type's category is preferred; elements without a type use their own category.
            var catId = item.ElementType is null ? item.Element.Category.Id : item.ElementType.Category.Id;

            // A door counts as fire-rated when its fire-rating parameter holds two or more digits,
            // so "EI30" gives DBZ while "EI3" falls through to GetFireRating. A door matching
            // neither test leaves this chain and reaches the switch, where GetDoorWinComponentCode
            // decides.
            if (catId == new ElementId(BuiltInCategory.OST_Doors))
            {
                if (CodeTrackerUtils.GetParameterDataValue(item, GlobalSettings.IdDoorFireRating, out var fireRating))
                {
                    var digitCount = fireRating.Count(char.IsDigit);
                    if (digitCount > 1)
                    {
                        item.RefCompClass = "DBZ";
                        return true;
                    }
                }

                if (CodeTrackerUtils.GetFireRating(item, out _))
                {
                    item.RefCompClass = "DBZ";
                    return true;
                }
            }
            else if (item.ElementType is WallType wt)
            {
                // Only basic walls thinner than 65 mm are caught here. Width is in Revit's
                // internal feet, so the limit is about 0.213 ft and a 50 mm wall (about 0.164 ft)
                // qualifies. Names with BRANN or FIRE get QZA and other thin walls get EBA;
                // thicker walls go on to GetWallCompCode in the switch.
                if (wt.Kind == WallKind.Basic && UnitUtils.ConvertToInternalUnits(65, UnitTypeId.Millimeters) > wt.Width)
                {
                    var name = wt.Name.ToUpper();
                    if (name.Contains("BRANN") || name.Contains("FIRE"))
                    {
                        item.RefCompClass = "QZA";
                    }
                    else
                    {
                        item.RefCompClass = "EBA";
                    }

                    return true;
                }
            }
            else if (item.ElementType is FloorType ft)
            {
                // Floor types without a compound structure skip this test. Otherwise the total
                // structure width is converted to millimetres, and a floor under 65 mm, such as 40
                // mm, gets EBB.
                var structure = ft.GetCompoundStructure();
                if (structure != null)
                {
                    var fw = structure.GetWidth();
                    if (65 > UnitUtils.ConvertFromInternalUnits(fw, UnitTypeId.Millimeters))
                    {
                        item.RefCompClass = "EBB";
                        return true;
                    }
                }
            }
            else if (item.Element is DuctInsulation || item.Element is PipeInsulation)
            {
                // Duct and pipe insulation gets BIB regardless of its category.
                item.RefCompClass = "BIB";
                return true;
            }
            else if (catId == new ElementId(BuiltInCategory.OST_DuctTerminal) && item.Element is FamilyInstance ductTerminal)
            {
                // Exhaust air gives SFZ; return air and supply air both give SQZ.
                if (CodeTrackerUtils.GetDuctSystemType(item.Element, Domain.DomainHvac, out var dst))
                {
                    if (dst == DuctSystemType.ExhaustAir)
                    {
                        item.RefCompClass = "SFZ";
                        return true;
                    }

                    if (dst == DuctSystemType.ReturnAir)
                    {
                        item.RefCompClass = "SQZ";
                        return true;
                    }

                    if (dst == DuctSystemType.SupplyAir)
                    {
                        item.RefCompClass = "SQZ";
                        return true;
                    }
                }

                return true;
            }

            // Elements without a type use the invalid id as their cache key.
            var id = item.ElementType?.Id ?? ElementId.InvalidElementId;
            if (ComponentCache.ContainsKey(id))
            {
                item.RefCompClass = ComponentCache[id];
                return true;
            }

            // The type name is upper-cased, so every Contains test below compares against
            // upper-case text.
            var typeName = item.FamilyAndType.ToUpper();
            if (string.IsNullOrEmpty(typeName))
            {
                typeName = "";
            }

            // Any type name containing BRANNISO gets QZA before its category is even checked.
            if (typeName.Contains("BRANNISO"))
            {
                item.RefCompClass = "QZA";
                return true;
            }

            // Each case sets RefCompClass or leaves it empty, and categories not listed here leave
            // it empty.
            switch (catId.Value)
            {
                case (long)BuiltInCategory.OST_StructuralFoundation:
                    RefCompClass = GetStructFoundComponentCode(item);
                    break;
                case (long)BuiltInCategory.OST_StructuralColumns:
                    RefCompClass = "ASA";
                    break;
                case (long)BuiltInCategory.OST_Columns:
                    RefCompClass = "ASB";
                    break;
                case (long)BuiltInCategory.OST_StructuralFraming:
                    RefCompClass = "ABA";
                    break;
                case (long)BuiltInCategory.OST_StructuralFramingSystem:
                    RefCompClass = "ABA";
                    break;
                case (long)BuiltInCategory.OST_Walls:
                    RefCompClass = GetWallCompCode(item);
                    break;
                case (long)BuiltInCategory.OST_Doors:
                    RefCompClass = GetDoorWinComponentCode(item);
                    break;
                case (long)BuiltInCategory.OST_Windows:
                    RefCompClass = GetDoorWinComponentCode(item);
                    break;
                case (long)BuiltInCategory.OST_Floors:
                    // Foundation slabs get AHG; other floors are classified from the
                    // family-and-type text by GetFloorComponentCode.
                    if (item.ElementType is FloorType ft && ft.IsFoundationSlab)
                    {
                        RefCompClass = "AHG";
                    }
                    else
                    {
                        RefCompClass = GetFloorComponentCode(item.FamilyAndType);
                    }
                    break;
                case (long)BuiltInCategory.OST_Ceilings:
                    {
                        // Ceilings are tested first by type name, then by the name of the
                        // significant material's surface foreground fill pattern. When neither
                        // matches they get EHA, a fallback that works because RefCompClass was
                        // cleared at the start of the method.
                        if (CodeTrackerUtils.IsDimensionalFormat(typeName) || typeName.Contains("SYSTEM") || typeName.Contains("HYGIENE"))
                        {
                            RefCompClass = "EHB";
                        }
                        else if (typeName.Contains("ÅPEN") || typeName.Contains("SPILE"))
                        {
                            RefCompClass = "EHC";
                        }
                        else if (item.SignificantMaterial != null
                                 && Doc.GetElement(item.SignificantMaterial.SurfaceForegroundPatternId) is FillPatternElement patt)
                        {
                            var ptname = patt.Name.ToUpper();
                            if (CodeTrackerUtils.IsDimensionalFormat(ptname) || ptname.Contains("SYSTEM") || ptname.Contains("HYGIENE"))
                            {
                                RefCompClass = "EHB";
                            }
                            else if (ptname.Contains("ÅPEN") || ptname.Contains("SPILE"))
                            {
                                RefCompClass = "EHC";
                            }
                        }

                        if (string.IsNullOrEmpty(RefCompClass))
                        {
                            RefCompClass = "EHA";
                        }
                    }
                    break;
                case (long)BuiltInCategory.OST_CurtainWallPanels:
                    {
                        // A panel with no materials and GLAS in its name gets AGZ. Otherwise it
                        // gets APZ unless at least one of its materials has non-zero transparency,
                        // so a panel with no materials and no GLAS in its name keeps APZ.
                        var matIds = item.Element.GetMaterialIds(false);
                        if (matIds.Count == 0 && item.Element.Name.ToUpper().Contains("GLAS"))
                        {
                            RefCompClass = "AGZ";
                        }
                        else
                        {
                            RefCompClass = "APZ";
                            foreach (var m in matIds)
                            {
                                if (Doc.GetElement(m) is Material mat && mat.Transparency > 0)
                                {
                                    RefCompClass = "AGZ";
                                    break;
                                }
                            }
                        }
                        // The panel's class is also stored under the item's IdType.
                        if (!ComponentCache.ContainsKey(item.IdType))
                        {
                            ComponentCache.Add(item.IdType, RefCompClass);
                        }
                    }
                    break;
                case (long)BuiltInCategory.OST_CurtaSystem:
                    RefCompClass = "AGZ";
                    break;
                case (long)BuiltInCategory.OST_CurtainWallMullions:
                    RefCompClass = "AED";
                    break;
                case (long)BuiltInCategory.OST_Roofs:
                    RefCompClass = GetRoofComponentCode(item);
                    break;
                case -2001390L:
                    RefCompClass = "ALA";
                    break;
                case -2001393L:
                    RefCompClass = "ALA";
                    break;
                case -2001392L:
                    RefCompClass = "AHF";
                    break;
                case (long)BuiltInCategory.OST_FlexDuctCurves:
                    RefCompClass = "KKA";
                    break;
                case -2001263L:
                    RefCompClass = "VDZ";
                    break;
                case (long)BuiltInCategory.OST_Planting:
                    RefCompClass = "VPZ";
                    break;
                case (long)BuiltInCategory.OST_FlexPipeCurves:
                    RefCompClass = "KRA";
                    break;
                case (long)BuiltInCategory.OST_Furniture:
                    RefCompClass = GetFurnCaseComponentCode(typeName);
                    break;
                case -2001043L:
                    RefCompClass = GetFurnCaseComponentCode(typeName);
                    break;
                case (long)BuiltInCategory.OST_FurnitureSystems:
                    RefCompClass = GetFurnCaseComponentCode(typeName);
                    break;
                case (long)BuiltInCategory.OST_Casework:
                    RefCompClass = GetFurnCaseComponentCode(typeName);
                    break;
                case (long)BuiltInCategory.OST_Ramps:
                    RefCompClass = "CGB";
                    break;
                case (long)BuiltInCategory.OST_Stairs:
                case -2000919L:
                case -2000123L:
                    RefCompClass = "CTB";
                    break;
                case -2000175L:
                case (long)BuiltInCategory.OST_StairsRailing:
                case -2000946L:
                case -2000947L:
                case -2000948L:
                    RefCompClass = "QMA";
                    break;
                case -2000920L:
                    RefCompClass = "CTC";
                    break;
                case -2001391L:
                    RefCompClass = "KQF";
                    break;
                case (long)BuiltInCategory.OST_Topography:
                    RefCompClass = "VDZ";
                    break;
                case (long)BuiltInCategory.OST_Rebar:
                    RefCompClass = "BAA";
                    break;
                case -2001354L:
                    // Only names containing WALL, STUD or STENDER get AVC; other elements in this
                    // category stay empty.
                    if (typeName.Contains("WALL") || typeName.Contains("STUD") || typeName.Contains("STENDER"))
                    {
                        RefCompClass = "AVC";
                    }
                    break;
                case (long)BuiltInCategory.OST_FabricReinforcement:
                case (long)BuiltInCategory.OST_FabricAreas:
                    RefCompClass = "BAA";
                    break;
                case (long)BuiltInCategory.OST_CableTray:
                case (long)BuiltInCategory.OST_CableTrayFitting:
                    RefCompClass = "CRB";
                    break;
                case (long)BuiltInCategory.OST_Conduit:
                case (long)BuiltInCategory.OST_ConduitFitting:
                case -2008149L:
                    RefCompClass = "KQG";
                    break;
                case (long)BuiltInCategory.OST_PipeCurves:
                case (long)BuiltInCategory.OST_PipeFitting:
                    {
                        // GASS is tested first, so it wins over RØR I RØR when a name holds both;
                        // anything else gets KRA.
                        if (typeName.Contains("GASS"))
                        {
                            RefCompClass = "KRC";
                        }
                        else if (typeName.Contains("RØR I RØR"))
                        {
                            RefCompClass = "KRB";
                        }
                        else
                        {
                            RefCompClass = "KRA";
                        }
                    }
                    break;
                case (long)BuiltInCategory.OST_Sprinklers:
                    RefCompClass = "UZA";
                    break;
                case (long)BuiltInCategory.OST_PlumbingFixtures:
                    {
                        // The four tests are independent and run in order, so the last match wins:
                        // a name containing both VASK and SLUK ends as KNA. A name matching none
                        // of them leaves the class empty.
                        if (typeName.Contains("WC") || typeName.Contains("TOALETT") || typeName.Contains("URINAL")
                                 || typeName.Contains("TOILET") || typeName.Contains("LAVATORY"))
                        {
                            RefCompClass = "NXZ";
                        }
                        if (typeName.Contains("SERVANT") || typeName.Contains("VASK") || typeName.Contains("KAR")
                                 || typeName.Contains("SINK"))
                        {
                            RefCompClass = "NYZ";
                        }

                        if (typeName.Contains("DUSJ") || typeName.Contains("KABINETT") || typeName.Contains("SHOWER"))
                        {
                            RefCompClass = "FIZ";
                        }

                        if (typeName.Contains("SLUK") || typeName.Contains("DRAIN"))
                        {
                            RefCompClass = "KNA";
                        }
                    }
                    break;
                case (long)BuiltInCategory.OST_DuctCurves:
                    RefCompClass = "KKA";
                    break;
                case (long)BuiltInCategory.OST_DuctFitting:
                    RefCompClass = "KKA";
                    break;
                case (long)BuiltInCategory.OST_DataDevices:
                case (long)BuiltInCategory.OST_ElectricalEquipment:
                case (long)BuiltInCategory.OST_ElectricalFixtures:
                    RefCompClass = ComponentElectricalDetectionByName(typeName);
                    break;
                case (long)BuiltInCategory.OST_ElectricalCircuit:
                    // Power circuit, balanced and unbalanced systems give KWA, and every other
                    // electrical system type gives KWB. An element that is not an ElectricalSystem
                    // leaves the class empty.
                    if (item.Element is ElectricalSystem es)
                    {
                        if (es.SystemType == ElectricalSystemType.PowerCircuit
                            || es.SystemType == ElectricalSystemType.PowerBalanced
                            || es.SystemType == ElectricalSystemType.PowerUnBalanced)
                        {
                            RefCompClass = "KWA";
                        }
                        else
                        {
                            RefCompClass = "KWB";
                        }
                    }
                    break;
                case (long)BuiltInCategory.OST_PipingSystem:
                    if (item.Element is PipingSystem ps)
                    {
                        // Compared with GasPipeSystemType: a match gives KRC and anything else
                        // gives KRA.
                        if (ps.SystemType != GasPipeSystemType)
                        {
                            RefCompClass = "KRA";
                        }
                        else
                        {
                            RefCompClass = "KRC";
                        }
                    }
                    break;
                case (long)BuiltInCategory.OST_DuctSystem:
                    if (item.Element is MechanicalSystem dc)
                    {
                        // Systems whose type is DuctSystemType.Fitting stay empty; all other duct
                        // systems get KKA.
                        if (dc.SystemType != DuctSystemType.Fitting)
                        {
                            RefCompClass = "KKA";
                        }
                    }
                    break;
                case (long)BuiltInCategory.OST_LightingDevices:
                case (long)BuiltInCategory.OST_FireAlarmDevices:
                    RefCompClass = ComponentElectricalDetectionByName(typeName);
                    break;
                case (long)BuiltInCategory.OST_LightingFixtures:
                    // Lighting fixtures not matched by name fall back to UPC, while the other
                    // electrical categories may stay empty.
                    RefCompClass = ComponentElectricalDetectionByName(typeName);
                    if (string.IsNullOrEmpty(RefCompClass))
                    {
                        RefCompClass = "UPC";
                    }
                    break;
                case (long)BuiltInCategory.OST_CommunicationDevices:
                case (long)BuiltInCategory.OST_SecurityDevices:
                case (long)BuiltInCategory.OST_SpecialityEquipment:
                    RefCompClass = ComponentElectricalDetectionByName(typeName);
                    break;
                case (long) BuiltInCategory.OST_Wire:
                    // A wire on an MEP system takes its class from that system through
                    // GetWireRefPriSysComp; a wire with no system gets KWA.
                    if (item.Element is Wire w && w.MEPSystem != null)
                    {
                        RefCompClass = CodeTrackerUtils.GetWireRefPriSysComp(w.MEPSystem);
                    }
                    else
                    {
                        RefCompClass = "KWA";
                    }
                    break;
            }

            // Only non-empty results are cached, and an existing entry for this type is never
            // replaced.
            if (!string.IsNullOrEmpty(RefCompClass) && !ComponentCache.ContainsKey(id))
            {
                ComponentCache.Add(id, RefCompClass);
            }

            // The return value tells whether the item now has a class. For example, a category
            // missing from the switch leaves it empty and returns false.
            item.RefCompClass = RefCompClass;
            return !string.IsNullOrEmpty(item.RefCompClass);
        }
    }
}
