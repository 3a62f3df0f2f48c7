/*
 * Static helpers for a Revit add-in that classify model elements, resolve hosts and duct system
 * types, build parameter filters and collect matching instances, and turn a saved category
 * selection into a list of BuiltInCategory values. GetCategories and GetFilterCategories read the
 * shared static category lists, so ValidCategories must be assigned before either is called, or
 * Contains throws. The parameter helpers build ParameterData entries through GetBuiltInData, and
 * GetParameterItems sorts parameter ids into labelled items. Category and parameter enum values
 * are built from raw integers, since Revit built-in ids are negative.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvoLia
{
    /// <summary>
    /// Utilities for Code Tracker
    /// </summary>
    public static partial class CodeTrackerUtils
    {
        /// <summary>
        ///   Default Defines
        /// </summary>
        #region "Defaults"

        public static readonly string _Auto = "<Auto>";
        public static readonly string _None = "<None>";
        public static readonly string _SubDivision = "<Subdivision>";
        public static readonly string _UseMapping = "<UseMapping>";
        public static readonly string _ElementName = "<ElementName>";
        public static readonly string _Default = "<Default>";
        public static readonly string _LocationElem = "<Element>";
        public static readonly string _LocationProject = "<Project>";
        public static readonly string _CurtainWalls = "Curtain Walls";

        public static readonly string _Global = "Global";

        public static readonly string AppFolder;

        public static readonly string _NamePrefix = "_DSR_Family Name";
        public static readonly string _FilterPrefix = "_DSR_Filter";
        public static readonly string _ElectricalSystemPrefix = "Electrical";

        #endregion

        private static List<ElementId> excludedCategoryIds;

        public static Dictionary<MEPSystemClassification, Type> MEPSystemClassifications;

        private static ParameterData FallbackPriSysData;

        private static ParameterData FallbackCompData;

        public static List<string> ReadOnlySystemParameters;

        private static string illegalChars;

        private static int codePage;

        public static List<Type> CompoundStructuralTypes;

        public static List<Type> CompoundNonStructuralTypes;

        public static List<ElementId> NoMEPNameCategories;

        /// <summary>
        /// GetCategories returns this list by reference for the cable tray/conduit selection, so a
        /// caller that edits its result edits this shared list.
        /// </summary>
        public static List<BuiltInCategory> CabletrayConduitCategories;

        public static List<BuiltInCategory> DependentCategories;

        public static List<BuiltInCategory> SystemDependentCategories;

        public static ICollection<BuiltInCategory> SystemCategories;

        /// <summary>
        /// GetFilterCategories keeps a filter's category only if it is in this set, so a filter
        /// whose categories all fall outside it counts as having none.
        /// </summary>
        public static ICollection<BuiltInCategory> ValidCategories;

        private static readonly List<ElementId> ExcludedCategories;

        public static List<ElementId> UnSupportedZoneCategories;

        public static List<ElementId> ExcludedInDropDowns;

        /// <summary>
        /// Compares today's date, with the time of day dropped, against a fixed cutoff; the test is
        /// strictly greater, so on the cutoff day itself the preview is not yet expired.
        /// </summary>
        public static bool PreviewExpired()
        {

            const int year = 2025, month = 9, day = 15;
            var expirationDate = new DateTime(year, month, day);
            return DateTime.Today > expirationDate;
        }

        private static int CurrentIndex { get; set; }

        /// <summary>
        /// Plain ordinal string equality: two nulls count as unchanged, but null against an empty
        /// path counts as changed.
        /// </summary>
        public static bool ActiveProjectUnChanged(string currentDocPath, string docPath)
        {
            return currentDocPath == docPath;
        }

        /// <summary>
        /// Ludicrous turns on both detections, so this and UseRuleSetDetection both return true for
        /// it; for any other mode only BuiltInOnly returns true here, and RuleSetsOnly returns
        /// false here but true there.
        /// </summary>
        public static bool UseBuiltInDetection(ClassificationMode mode)
        {
            if (mode != ClassificationMode.Ludicrous)
            {
                return mode == ClassificationMode.BuiltInOnly;
            }
            return true;
        }

        public static bool UseRuleSetDetection(ClassificationMode mode)
        {
            if (mode != ClassificationMode.Ludicrous)
            {
                return mode == ClassificationMode.RuleSetsOnly;
            }
            return true;
        }

        /// <summary>
        /// Returns false both when no element has this id and when the element is of another type,
        /// because the as-cast yields null in either case.
        /// </summary>
        public static bool GetParameterFilterElement(Document doc, int id, out ParameterFilterElement pfe)
        {
            pfe = doc.GetElement(new ElementId(id)) as ParameterFilterElement;
            return pfe != null;
        }

        /// <summary>
        /// BuiltInCats is never null on return, and false is returned only when the filter route
        /// fails. For example, a SelectionId of -5 yields a one-entry list holding
        /// (BuiltInCategory)(-5). An id of -1 is not below -1, so it falls through to the name test
        /// and then the filter lookup.
        /// </summary>
        public static bool GetCategories(Document doc, CodeTrackerStorageEx Settings, out List<BuiltInCategory> BuiltInCats)
        {
            BuiltInCats = new List<BuiltInCategory>();
            // A SelectionId below -1 is taken as a BuiltInCategory value (category ids are
            // negative); others are the cable tray/conduit group or the id of a saved ParameterFilterElement.
            if (Settings.CategoryItem.SelectionId < -1)
            {
                List<BuiltInCategory> list = new List<BuiltInCategory>();
                list.Add((BuiltInCategory)Settings.CategoryItem.SelectionId);
                BuiltInCats = list;
            }
            else if (Settings.CategoryItem.Name == typeof(CableTrayConduitBase).Name)
            {
                BuiltInCats = CabletrayConduitCategories;
            }
            else
            {
                // The name test above is reached only for ids of -1 or more, so a built-in
                // category id always wins over a matching name.
                if (!GetFilterCategories(doc, Settings.CategoryItem.SelectionId, out var bics, out var pfe))
                {
                    return false;
                }
                BuiltInCats = bics;
            }
            return true;
        }

        /// <summary>
        /// elem.Category must be non-null, or the cast on the next line throws. Doors and windows
        /// are decided by their host wall alone, curtain panels always count, the listed member
        /// categories are passed to IsRailingMember, and every other category returns false.
        /// </summary>
        public static bool IsCurtainMember(Autodesk.Revit.DB.Element elem)
        {
            BuiltInCategory builtInCategory = (BuiltInCategory)elem.Category.Id.IntegerValue;

            // Doors and windows count only when hosted by a curtain wall
            if (builtInCategory.Equals(BuiltInCategory.OST_Doors) || builtInCategory.Equals(BuiltInCategory.OST_Windows))
            {
                if (elem is FamilyInstance familyInstance && familyInstance.Host is Wall wall)
                {
                    return wall.WallType.Kind == WallKind.Curtain;
                }

                return false;
            }

            // Curtain panels always count
            if (elem.Category.Id == new ElementId(BuiltInCategory.OST_CurtainWallPanels))
            {
                return true;
            }

            // The list is rebuilt on every call; membership is only the first test, and the
            // element must also pass the host checks in IsRailingMember.
            var railingMemberCategories = CurtainMemberCategories();
            if (railingMemberCategories.Contains(builtInCategory))
            {
                return IsRailingMember(elem);
            }

            return false;
        }

        private static List<BuiltInCategory> CurtainMemberCategories()
        {
            return new List<BuiltInCategory>
            {
                (BuiltInCategory)(-2000946),
                (BuiltInCategory)(-2000947),
                BuiltInCategory.OST_StairsRailing,
                (BuiltInCategory)(-2000175),
                (BuiltInCategory)(-2000949)
            };
        }

        /// <summary>
        /// Rails of the continuous, top and hand kinds count only when they carry a host railing id
        /// that is neither null nor invalid, a Railing only when HasHost is set, and any other
        /// element type returns false.
        /// </summary>
        private static bool IsRailingMember(Autodesk.Revit.DB.Element elem)
        {
            if (elem is ContinuousRail continuousRail && 
                ((continuousRail.HostRailingId != null) && (continuousRail.HostRailingId != ElementId.InvalidElementId)))
            {
                return true;
            }

            if (elem is Railing railing && railing.HasHost)
            {
                return true;
            }

            if (elem is TopRail topRail && 
                (topRail.HostRailingId != null && topRail.HostRailingId != ElementId.InvalidElementId))
            {
                return true;
            }

            return elem is HandRail handRail && (handRail.HostRailingId != null 
                && handRail.HostRailingId != ElementId.InvalidElementId);

        }
        
        /// <summary>
        /// Same test as the door and window branch of IsCurtainMember, without the panel and
        /// railing cases. A door hosted by a basic wall, or one with no host, returns false.
        /// </summary>
        public static bool IsDoorWinCurtainMember(Autodesk.Revit.DB.Element elem)
        {
            BuiltInCategory builtInCategory = (BuiltInCategory)elem.Category.Id.IntegerValue;

            if (builtInCategory.Equals(BuiltInCategory.OST_Doors) || builtInCategory.Equals(BuiltInCategory.OST_Windows))
            {
                if (!(elem is FamilyInstance familyInstance))
                {
                    return false;
                }

                if (!(familyInstance.Host is Wall wall))
                {
                    return false;
                }

                return wall.WallType.Kind == WallKind.Curtain;
            }

            return false;
        }

        /// <summary>
        /// Returns true for anything that is not a curtain panel, and also for a curtain panel
        /// whose element is not a Wall. For a Wall in that category the named integer parameter on
        /// its wall type decides: only the value 1 counts, and a missing parameter gives false.
        /// </summary>
        public static bool IsWallCurtainMember(CodeStructure item)
        {
            BuiltInCategory builtInCategory = (BuiltInCategory)item.Element.Category.Id.IntegerValue;
            if (builtInCategory.Equals(BuiltInCategory.OST_CurtainWallPanels) && item.Element is Wall wall)
            {
                Parameter parameter = wall.WallType.LookupParameter("UM_Tipo de Muro");
                if (parameter != null)
                {
                    return parameter.AsInteger() == 1;
                }
                else
                    return false;
            }

            return true;
        }

        /// <summary>
        /// False is returned both when the id is not a filter and when none of the filter's
        /// categories are in ValidCategories. In the second case pfe is still set, so callers can
        /// tell the cases apart by checking it for null. Kept categories follow the filter's own
        /// order.
        /// </summary>
        public static bool GetFilterCategories(Document doc, int iid, out List<BuiltInCategory> bics, out ParameterFilterElement pfe)
        {
            bics = new List<BuiltInCategory>();
            ElementId id = new ElementId(iid);
            pfe = (doc.GetElement(id) as ParameterFilterElement);
            if (pfe == null)
            {
                return false;
            }
            ICollection<ElementId> categories = pfe.GetCategories();
            foreach (ElementId item in categories)
            {
                BuiltInCategory builtInCategory = (BuiltInCategory)item.IntegerValue;
                if (ValidCategories.Contains(builtInCategory))
                {
                    bics.Add(builtInCategory);
                }
            }
            return bics.Any();
        }

        /// <summary>
        /// Matches elements whose parameter text equals value, across the whole document, with
        /// element types excluded.
        /// </summary>
        public static List<Autodesk.Revit.DB.Element> GetElementsEqualsValue(Document doc, ElementId idParameter, string value)
        {
            ElementParameterFilter filter = GetStringEqualsFilter(idParameter, value);
            return GetFilteredElements(doc, filter);
        }

        public static List<Autodesk.Revit.DB.Element> GetElementsHasValue(Document doc, ElementId idParameter)
        {
            ElementParameterFilter filter = GetHasValueFilter(idParameter);
            return GetFilteredElements(doc, filter);
        }

        /// <summary>
        /// Matches elements on which the parameter has a value assigned, whatever that value is.
        /// </summary>
        public static ElementParameterFilter GetHasValueFilter(ElementId idParameter)
        {
            FilterRule rule = new HasValueFilterRule(idParameter);
            return new ElementParameterFilter(rule);
        }

        public static ElementParameterFilter GetStringEqualsFilter(ElementId idParameter, string value)
        {
            ParameterValueProvider pvp = new ParameterValueProvider(idParameter);
            FilterStringRuleEvaluator sre = new FilterStringEquals();
            FilterRule rule = new FilterStringRule(pvp, sre, value);
            return new ElementParameterFilter(rule);
        }

        /// <summary>
        /// Collects from the whole document, not from a view, and drops element types, so only
        /// instances reach the filter.
        /// </summary>
        public static List<Autodesk.Revit.DB.Element> GetFilteredElements(Document doc, ElementFilter filter)
        {
            return new FilteredElementCollector(doc).WhereElementIsNotElementType().WherePasses(filter).ToList();
        }

        /// <summary>
        /// Returns a new list on every call, so callers may change it without affecting later
        /// calls.
        /// </summary>
        public static List<BuiltInCategory> HiddenCategories()
        {
            return new List<BuiltInCategory>
            {
              (BuiltInCategory)(-2000920),
              (BuiltInCategory)(-2000919),
              (BuiltInCategory)(-2000123),
              (BuiltInCategory)(-2000946),
              BuiltInCategory.OST_CurtaSystem
            };
        }

        /// <summary>
        /// Element types are tested in order and the first match decides. A Rebar whose host lookup
        /// fails is not one of the later types, so it ends in the final name check. Railings
        /// resolve their host through HostId. A continuous rail takes two steps, from rail to host
        /// railing and from that railing to its host. Stair runs and landings return their Stairs
        /// element.
        /// </summary>
        public static bool GetHost(Autodesk.Revit.DB.Element element, out Autodesk.Revit.DB.Element host)
        {
            host = null;
            if (element == null)
            {
                return false;
            }

            if (element is Panel panel)
            {
                host = panel.Host;
                return host != null;
            }
            if (element is Rebar && GetRebarHost(element, out host))
            {
                return true;
            }
            if (element is Wall wall)
            {
                ElementId stackedWallOwnerId = wall.StackedWallOwnerId;
                // An unstacked wall carries the invalid id rather than null, so the lookup finds
                // no element and false is returned.
                if (stackedWallOwnerId != null)
                {
                    host = element.Document.GetElement(stackedWallOwnerId);
                    return host != null;
                }
                return false;
            }
            if (element is Railing railing)
            {
                if (railing.HasHost)
                {
                    host = element.Document.GetElement(railing.HostId);
                    return host != null;
                }
                return false;
            }
            else if (element is ContinuousRail continuousRail)
            {
                // The pattern match fails when the host railing id resolves to nothing or to a
                // non-Railing, which returns false before the second lookup.
                if (!(element.Document.GetElement(continuousRail.HostRailingId) is Railing railing2) || railing2.HostId == null)
                {
                    return false;
                }
                host = element.Document.GetElement(railing2.HostId);
                return host != null;
            }
            else if (element is StairsRun stairsRun)
            {
                host = stairsRun.GetStairs();
                return host != null;
            }
            else if (element is StairsLanding stairsLanding)
            {
                host = stairsLanding.GetStairs();
                return host != null;
            }
            if (HasNamedFamilyHost(element))
                return host != null;
            return false;
        }

        /// <summary>
        /// Elements in the one excluded category return false at once. Otherwise the test passes
        /// only when the element's type is an ElementType whose family name equals the fixed text,
        /// and elements whose type lookup yields no ElementType return false.
        /// </summary>
        private static bool HasNamedFamilyHost(Autodesk.Revit.DB.Element elem)
        {
            if (elem.Category.Id != new ElementId((BuiltInCategory)(-2000123)))
            {
                ElementType elementType = elem.Document.GetElement(elem.GetTypeId()) as ElementType;
                return ((elementType != null) ? (elementType.FamilyName == "Pipe Schedule") : false);
            }
            return false;
        }

        /// <summary>
        /// Handles four reinforcement kinds, each through its own host accessor; any other element
        /// gets a null host. The result is true only when the host id resolves to an element in the
        /// same document.
        /// </summary>
        public static bool GetRebarHost(Autodesk.Revit.DB.Element elem, out Autodesk.Revit.DB.Element host)
        {
            Document document = elem.Document;
            if (elem is Rebar rebar)
            {
                host = document.GetElement(rebar.GetHostId());
            }
            else if (elem is RebarInSystem rebarInSystem)
            {
                host = document.GetElement(rebarInSystem.GetHostId());
            }
            else if (elem is AreaReinforcement areaReinforcement)
            {
                host = document.GetElement(areaReinforcement.GetHostId());
            }
            else if (elem is FabricSheet fabricSheet)
            {
                host = document.GetElement(fabricSheet.HostId);
            }
            else
            {
                host = null;
            }
            return host != null;
        }

        /// <summary>
        /// Only the first connector in the requested domain is read, in ConnectorManager order, and
        /// later connectors are never consulted. For example, with a pipe connector listed before a
        /// supply air connector and the domain set to DomainHvac, the supply air connector decides.
        /// If that first connector is UndefinedSystemType, the result is false even when a later
        /// one is defined.
        /// </summary>
        public static bool GetDuctSystemType(Autodesk.Revit.DB.Element elem, Domain domain, out DuctSystemType dst)
        {
            bool found;
            if (!(elem is FamilyInstance familyInstance))
            {
                dst = DuctSystemType.UndefinedSystemType;
                found = false;
            }
            else
            {
                if (familyInstance.MEPModel == null || familyInstance.MEPModel.ConnectorManager == null)
                {
                    dst = DuctSystemType.UndefinedSystemType;
                    found = false;
                }
                else
                {
                    // Materialized once so the LINQ query below can be enumerated twice, by Any
                    // and First, without reading the connector set again.
                    List<Connector> allConnectors = familyInstance.MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList();
                    IEnumerable<Connector> connectors = from a in allConnectors
                                                        where a.Domain == domain
                                                        select a;
                    if (!connectors.Any())
                    {
                        dst = DuctSystemType.UndefinedSystemType;
                        found = false;
                    }
                    else
                    {
                        dst = connectors.First().DuctSystemType;
                        found = dst != DuctSystemType.UndefinedSystemType;
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Negative ids are treated as built-in parameters and labelled through LabelUtils; any id
        /// whose label lookup throws is skipped rather than failing the whole list. Other ids are
        /// read as elements and take the element's name. The result is sorted by Name with the
        /// default string comparer, so input order is lost.
        /// </summary>
        public static List<ParameterItem> GetParameterItems(Document doc, List<ElementId> parameterIds)
        {
            List<ParameterItem> list = new List<ParameterItem>();
            foreach (ElementId parameterId in parameterIds)
            {
                if (parameterId.IntegerValue < 0)
                {
                    BuiltInParameter builtInParameter = (BuiltInParameter)parameterId.IntegerValue;
                    string text = "";
                    try
                    {
                        text = LabelUtils.GetLabelFor(builtInParameter);
                    }
                    catch
                    {
                        continue;
                    }
                    ParameterItem item = new ParameterItem(parameterId.IntegerValue, text);
                    list.Add(item);
                }
                else
                {
                    string name = doc.GetElement(parameterId).Name;
                    ParameterItem item = new ParameterItem(parameterId.IntegerValue, name);
                    list.Add(item);
                }
            }
            return (from x in list
                    orderby x.Name
                    select x).ToList();
        }

        /// <summary>
        /// ParameterKey stores the enum's integer as text, so a bip of -5 gives the key "-5", which
        /// can be parsed back to the same BuiltInParameter.
        /// </summary>
        public static ParameterData GetBuiltInData(BuiltInParameter bip, bool instance, ForgeTypeId specTypeId)
        {
            return new ParameterData
            {
                Name = LabelUtils.GetLabelFor(bip),
                ParameterKey = ((int)bip).ToString(),
                Instance = instance,
                ParameterType = specTypeId
            };
        }

        /// <summary>
        /// All entries are type-level text parameters, with instance set to false, and are listed
        /// in the order they are added here; each label lookup goes through LabelUtils, so an id it
        /// cannot label throws here.
        /// </summary>
        private static List<ParameterData> GetDefaultStringParameters()
        {
            List<ParameterData> list = new List<ParameterData>();
            ParameterData item = GetBuiltInData(BuiltInParameter.UNIFORMAT_CODE, instance: false, SpecTypeId.String.Text);
            list.Add(item);
            item = GetBuiltInData(BuiltInParameter.KEYNOTE_PARAM, instance: false, SpecTypeId.String.Text);
            list.Add(item);
            item = GetBuiltInData((BuiltInParameter)(-1010105), instance: false, SpecTypeId.String.Text);
            list.Add(item);
            item = GetBuiltInData((BuiltInParameter)(-1001405), instance: false, SpecTypeId.String.Text);
            list.Add(item);
            item = GetBuiltInData((BuiltInParameter)(-1010109), instance: false, SpecTypeId.String.Text);
            list.Add(item);
            item = GetBuiltInData(BuiltInParameter.ELEM_TYPE_PARAM, instance: false, SpecTypeId.String.Text);
            list.Add(item);
            item = GetBuiltInData(BuiltInParameter.ELEM_FAMILY_PARAM, instance: false, SpecTypeId.String.Text);
            list.Add(item);
            item = GetBuiltInData((BuiltInParameter)(-1010103), instance: false, SpecTypeId.String.Text);
            list.Add(item);
            return list;
        }

        /// <summary>
        /// The instance-level counterpart of the type defaults, holding the mark and comments
        /// parameters with instance set to true.
        /// </summary>
        private static List<ParameterData> GetInstanceStringParameters()
        {
            List<ParameterData> list = new List<ParameterData>();
            ParameterData item = GetBuiltInData(BuiltInParameter.ALL_MODEL_MARK, instance: true, SpecTypeId.String.Text);
            list.Add(item);
            item = GetBuiltInData(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS, instance: true, SpecTypeId.String.Text);
            list.Add(item);
            return list;
        }
        /// <summary>
        /// Convenience method for lazy developers
        /// </summary>
        public static List<ParameterData> GetParameters(Document Doc, BuiltInCategory bic)
        {
            // The category's integer value is passed on unchanged, so this overload and the int
            // overload return the same result for the same category.
            return GetParameters(Doc, (int)bic);
        }

       
    }
}
