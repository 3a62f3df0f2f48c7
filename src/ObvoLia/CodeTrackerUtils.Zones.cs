/*
 * Static helpers for Revit rooms, areas and spaces (the zones) and for parameter work around them.
 * One method checks that reference text values on elements are unique, and others collect zones
 * while skipping zero-area ones. Others read a parameter into a plain object, validate configured
 * parameters against an element, extract boundary or level outline loops, and read or write XML.
 * The methods are mostly independent: both GetZones overloads rely on IsUnplacedSpatialElement,
 * ParameterValid and IsSharedParameterValid both decode keys through ParseValue, and
 * IsRefStringUnique limits its search with the class's ValidCategories set.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.IFC;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ObvoLia
{
    public static partial class CodeTrackerUtils
    {
        /// <summary>
        /// Returns true only when no value is duplicated. A missing parameter or no matching
        /// elements return false after showing a dialog; duplicates return false after showing
        /// the clash error and listing them.
        /// </summary>
        public static bool IsRefStringUnique(Document doc, Guid _sharedParameterGuid)
        {
            SharedParameterElement referenceSPE = SharedParameterElement.Lookup(doc, _sharedParameterGuid);
            if (referenceSPE == null)
            {
                TaskDialog.Show("Error", "The 'Ref Text Parameter' value in Settings is not valid. Please set the 'Ref Text Parameter' in settings.");
                return false;
            }

            // Only instances in the categories of ValidCategories are considered, and only those
            // whose reference parameter value begins with "MC:".
            ElementMulticategoryFilter CatMCFilter = new ElementMulticategoryFilter(ValidCategories);

            ParameterValueProvider referenceTextPVProvider = new ParameterValueProvider(referenceSPE.Id);
            FilterStringRuleEvaluator fNABeginWith = new FilterStringBeginsWith();
            FilterStringRule fRule = new FilterStringRule(referenceTextPVProvider, fNABeginWith, "MC:");
            ElementParameterFilter fltr = new ElementParameterFilter(fRule);

            FilteredElementCollector collector = new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .WherePasses(CatMCFilter)
                .WherePasses(fltr);

            if (collector.Count() == 0)
            {
                TaskDialog.Show("Error", "No elements were found matching the 'Ref Text Parameter' in settings. Please set the 'Ref Value to Write' in settings.");
                return false;
            }

            // Each element yields its parameter by GUID, so every value is read from the same
            // shared parameter that the filter tested.
            var parameterValues = collector.Select(element => element.get_Parameter(_sharedParameterGuid));

            // Grouping is by exact string, so "MC:a" and "MC:A" fall in different groups and do
            // not clash. The query is deferred and is evaluated again by Any and by the loop
            // below.
            var redundantParameters = parameterValues
                .GroupBy(parameter => parameter.AsString())
                .Where(group => group.Count() > 1);

            // An empty result means every value is unique.
            if (!redundantParameters.Any())
            {
                return true;
            }

            TaskDialog.Show("Error", "Always write values must be unique. Please check and ensure that no 'Ref Text Parameter' value is clashing.");

            // Each duplicated value appears once in the list, however many elements share it.
            string duplicateValues = string.Empty;
            foreach (var group in redundantParameters)
            {
                duplicateValues += group.Key + Environment.NewLine;
            }
            duplicateValues += Environment.NewLine;

            System.Windows.Forms.MessageBox.Show(duplicateValues, "Duplicate (case-sensitive) Always Write Values:");

            return false;
        }
        /// <summary>
        /// Returns the non-type elements in the document that match both the filter's categories
        /// and its element filter. A null filter gives an empty list.
        /// </summary>
        public static List<Element> GetElementsByFilter(ParameterFilterElement pfe)
        {
            if (pfe == null) return new List<Element>();

            ElementFilter selectionFilter = pfe.GetElementFilter();

            FilteredElementCollector collector = new FilteredElementCollector(pfe.Document)
                .WhereElementIsNotElementType()
                .WherePasses(new ElementMulticategoryFilter(pfe.GetCategories()));

            // GetElementFilter can be null when the filter defines categories only, and then the
            // category restriction alone applies.
            if (selectionFilter != null) collector.WherePasses(selectionFilter);

            return collector.ToList();
        }
        /// <summary>
        /// Creates a view filter on the given categories with a single parameter rule. As with any
        /// Revit document change, the caller must have a transaction open.
        /// </summary>
        public static ParameterFilterElement CreateParameterFilterElement(Document doc, ICollection<ElementId> categoryIds,
            string name, FilterRule rule)
        {
            ParameterFilterElement pfe = ParameterFilterElement.Create(doc, name, categoryIds);
            pfe.SetElementFilter(new ElementParameterFilter(rule));
            return pfe;
        }

        /// <summary>
        /// Builds boundary options whose location follows the document's area and volume settings
        /// for the element's kind. It falls back to Finish for null input, for a non-spatial
        /// element, or when no settings are found.
        /// </summary>
        public static SpatialElementBoundaryOptions GetSpatialElementBoundaryOptions(SpatialElement spatialElement)
        {
            SpatialElementBoundaryOptions retVal = new SpatialElementBoundaryOptions();
            retVal.SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Finish;
            // The do/while(false) block lets the null check leave through break and still return
            // the default options.
            do
            {
                if (spatialElement == null) break;

                SpatialElementType spaceType;
                if (spatialElement is Room)
                    spaceType = SpatialElementType.Room;
                else if (spatialElement is Area)
                    spaceType = SpatialElementType.Area;
                else if (spatialElement is Space)
                    spaceType = SpatialElementType.Space;
                else
                    return retVal;

                AreaVolumeSettings areaVolumeSettings = AreaVolumeSettings.GetAreaVolumeSettings(spatialElement.Document);
                if (null != areaVolumeSettings)
                    retVal.SpatialElementBoundaryLocation = areaVolumeSettings.GetSpatialElementBoundaryLocation(spaceType);
            } while (false);
            return retVal;
        }
        /// <summary>
        /// Collects the non-type elements passing the filter across the whole document and drops
        /// zero-area rooms, areas and spaces. A null filter gives an empty list.
        /// </summary>
        public static List<Element> GetZones(Document doc, ElementFilter filter)
        {
            if (filter == null) return new List<Element>();

            List<Element> zones = new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .WherePasses(filter)
                .ToList();

            var retVal = new List<Element>();
            foreach (Element z in zones)
            {
                if (IsUnplacedSpatialElement(z)) continue;
                retVal.Add(z);
            }
            return retVal;
        }
        /// <summary>
        /// Same as the overload above, but the collector is scoped to the given view, so only
        /// elements that view can show are returned. activeView must not be null.
        /// </summary>
        public static List<Element> GetZones(Document doc, ElementFilter filter, View activeView)
        {
            if (filter == null) return new List<Element>();

            List<Element> zones = new FilteredElementCollector(doc, activeView.Id)
                .WhereElementIsNotElementType()
                .WherePasses(filter)
                .ToList();

            var retVal = new List<Element>();
            foreach (Element z in zones)
            {
                if (IsUnplacedSpatialElement(z)) continue;
                retVal.Add(z);
            }
            return retVal;
        }
        /// <summary>
        /// A room, area or space whose Area is exactly 0 counts as unplaced. Any other element,
        /// including one that is none of these three, returns false.
        /// </summary>
        public static bool IsUnplacedSpatialElement(Element e)
        {
            Room room = e as Room;
            if (room != null) //rooms
            {
                if (room.Area == 0) return true;
                else return false;
            }

            Area area = e as Area;
            if (area != null) //areas
            {
                if (area.Area == 0) return true;
                else return false;
            }

            Space space = e as Space;
            if (space != null) //spaces
            {
                if (space.Area == 0) return true;
                else return false;
            }
            return false;
        }
        /// <summary>
        /// Converts a parameter into a plain value for export. retValue is DBNull for a Double with
        /// no value, a double or ElementId as stored, 0 or 1 for Yes/No, and the workset name for
        /// "(Zone) Name" in a workshared model. Otherwise an Integer gives the integer when its
        /// display string parses as a number and that display string when it does not. A String
        /// gives the string or the level name override, and any other storage type gives
        /// string.Empty.
        /// </summary>
        public static void GetParameterValue(Document doc,Parameter para, WorksetTable wsTable, out Object retValue)
        {
            retValue = DBNull.Value;
            do
            {
                StorageType storageType = para.StorageType;
                switch (storageType)
                {
                    case StorageType.Double:
                        if (para.HasValue == false) { retValue = DBNull.Value; return; }
                        retValue = para.AsDouble(); return;
                    case StorageType.ElementId:
                        retValue = para.AsElementId(); return;
                    case StorageType.Integer:
                        // A Yes/No value is clamped: any nonzero stored integer, such as 2, is
                        // reported as 1.
                        if (SpecTypeId.Boolean.YesNo == para.Definition.GetDataType())
                        {
                            if (para.AsInteger() == 0) retValue = 0;
                            else retValue = 1;
                            return;
                        }
                        if (para.Definition.Name == "(Zone) Name" && doc.IsWorkshared)
                        {
                            // The workset is taken from the parameter's owning element, so the
                            // value reported is where that element lives, not what the parameter
                            // holds.
                            WorksetId wsID = doc.GetWorksetId(para.Element.Id);
                            Workset ws = wsTable.GetWorkset(wsID);
                            if (ws != null)
                            {
                                retValue = ws.Name;
                                return;
                            }
                        }
                        // For an integer shown with a unit, such as "3 mm", the parse fails and
                        // the display text is returned instead of the number. A null display
                        // string also fails the parse and yields null.
                        string val = para.AsValueString();
                        double dblValue;
                        if (!double.TryParse(val, out dblValue))
                        {
                            retValue = para.AsValueString();
                            return;
                        }
                        retValue = para.AsInteger();
                        return;
                    case StorageType.String:
                        retValue = para.AsString();
                        // The override is only applied to the "(Zone) Level" parameter, and only
                        // when LevelUtil reports one for the element.
                        if (para.Definition.Name == "(Zone) Level" && LevelUtil.GetNameOverride(para.Element, LevelUtil.TFMOverridesLevelParameter, out string levelOverride))
                        {
                            retValue = levelOverride;
                        }
                        return;
                    default:
                        break;
                }
                // Reached only for storage types the switch does not return from, such as None.
                retValue = string.Empty;
            }
            while (false);
        }
        /// <summary>
        /// ElementId equality compares the integer values, so a fresh ElementId built from each
        /// category matches the category id of any element.
        /// </summary>
        public static bool IsSpatialCategory(ElementId idCategory)
        {
            return idCategory == new ElementId(BuiltInCategory.OST_Rooms)
                || idCategory == new ElementId(BuiltInCategory.OST_MEPSpaces)
                || idCategory == new ElementId(BuiltInCategory.OST_Areas);

        }
        /// <summary>
        /// parameterId is a stored integer id. Negative values are treated as built-in parameters,
        /// and positive values as the id of a SharedParameterElement in Doc. Returns true only when
        /// the zone has that parameter and its string is non-empty, with valueToWrite holding it.
        /// </summary>
        public static bool GetWriteValue(Document Doc, Element zone, int parameterId, out string valueToWrite)
        {
            valueToWrite = null;
            do
            {
                ElementId paraId = new ElementId(parameterId);
                if (paraId == null || paraId == ElementId.InvalidElementId) return false;

                Parameter writeValueParameter = null;
                if (paraId.IntegerValue < 0)
                {
                    BuiltInParameter bip = (BuiltInParameter)paraId.IntegerValue;
                    writeValueParameter = zone.get_Parameter(bip);
                }
                else
                {
                    SharedParameterElement sharedParameterElement = Doc.GetElement(paraId) as SharedParameterElement;
                    if (sharedParameterElement != null)
                    {
                        // The GUID is checked against the zone's own document before reading, so a
                        // shared parameter defined in Doc but absent from the zone's document
                        // leaves the parameter null.
                        SharedParameterElement para = SharedParameterElement.Lookup(zone.Document, sharedParameterElement.GuidValue);
                        if (para != null) writeValueParameter = zone.get_Parameter(sharedParameterElement.GuidValue);
                    }
                }

                if (writeValueParameter == null) return false;
                valueToWrite = writeValueParameter.AsString();
            }
            while (false);
            return !string.IsNullOrEmpty(valueToWrite);
        }
        /// <summary>
        /// Reads "Heights From Floor Finish" and returns true only when it is a length with a value
        /// above zero, giving that value in feet, Revit's internal length unit. A missing
        /// parameter, a non-length parameter or an empty value all return false with height 0.
        /// </summary>
        static bool HasPositiveLength(Element e, out double height)
        {
            height = 0.0;
            do
            {
                Parameter p = e.LookupParameter("Heights From Floor Finish");
                if (p == null) return false;
                if (p.Definition.GetDataType() == SpecTypeId.Length && p.HasValue) height = p.AsDouble();
            }
            while (false);
            return height > 0.0;
        }
        /// <summary>
        /// Always returns true, even when the level has no geometry, solid or edge loop. Callers
        /// must check profile for null.
        /// </summary>
        static bool TryGetLevelOutline(Document doc, Level level, out CurveLoop profile)
        {
            profile = null;
            do
            {
                // The geometry is requested for the active graphical view, so what the level
                // yields depends on which view is active when this runs.
                UIDocument uidoc = new UIDocument(doc);
                Options opt = new Options() { View = uidoc.ActiveGraphicalView, IncludeNonVisibleObjects = true };
                GeometryElement ge = level.get_Geometry(opt);
                if (ge == null) break;
                // The first face of the first solid in the level geometry, as seen in the active
                // graphical view with hidden objects included, is taken as the outline.
                Solid geomSolid = ge.Where(o => o is Solid).FirstOrDefault() as Solid;
                if (geomSolid == null) break;
                PlanarFace topFace = geomSolid.Faces[0] as PlanarFace;
                IList<CurveLoop> topEdges = topFace.GetEdgesAsCurveLoops();

                // With no edge loops the method returns early, leaving profile null.
                if (topEdges == null || topEdges.Count == 0) return true;
                profile = topEdges[0];
            }
            while (false);
            return true;
        }
        /// <summary>
        /// Returns the first loop of the zone's boundary under the given options. Any exception
        /// from the exporter call, or an empty result, returns false with profile null.
        /// </summary>
        static bool TryGetRoomBoundary(SpatialElement elementA, SpatialElementBoundaryOptions sebo, out CurveLoop profile)
        {
            profile = null;

            IList<CurveLoop> cs = new List<CurveLoop>();
            try
            {
                cs = ExporterIFCUtils.GetRoomBoundaryAsCurveLoopArray(elementA, sebo, true);
            }
            catch
            {
                return false;
            }

            if (cs.Count > 0)
            {
                profile = cs[0];
                return true;
            }
            else return false;
        }
        /// <summary>
        /// Checks that the configured parameter can be written on the item. The key is decoded by
        /// ParseValue: a Guid is looked up as a shared parameter and an ElementId as a built-in
        /// parameter. The Instance flag chooses the element itself or its type. msg holds the
        /// reason whenever false is returned.
        /// </summary>
        public static bool ParameterValid(CodeStructure item, ParameterData parameterData, out string msg)
        {
            msg = string.Empty;
            do
            {
                if (parameterData == null || string.IsNullOrEmpty(parameterData.ParameterKey))
                {
                    msg = "ERROR: Parameter is NULL";
                    return false;
                }

                object convertedValue;
                if (!ParseValue(parameterData.ParameterKey, out convertedValue))
                {
                    msg = "ERROR: Failed to parse parameter";
                    return false;
                }

                Element e = parameterData.Instance ? item.Element : item.ElementType;

                if (e == null)
                {
                    msg = "Element Null";
                    return false;
                }

                // A shared parameter passes only when the element has it and it is writable.
                if (convertedValue is Guid)
                {
                    Guid guid = (Guid)convertedValue;
                    Parameter parameter = e.get_Parameter(guid);
                    if (parameter == null)
                    {
                        msg = "ERROR: Element doesn't have parameter '" + parameterData.Name + "' for category '" + e.Category.Name + "'";
                        return false;
                    }
                    if (parameter.IsReadOnly)
                    {
                        msg = "ERROR: Target parameter '" + parameterData.Name + "' is read-only";
                        return false;
                    }
                    return true;
                }

                if (convertedValue is ElementId)
                {
                    ElementId bipID = (convertedValue as ElementId);
                    BuiltInParameter bip;
                    // Enum.TryParse accepts any integer string, so IsDefined is what limits this
                    // to real BuiltInParameter members. An id that is not a member, such as a
                    // positive one, falls to the else branch and passes unchecked.
                    bool IsValidBip = Enum.TryParse<BuiltInParameter>(bipID.IntegerValue.ToString(), true, out bip) && Enum.IsDefined(typeof(BuiltInParameter), bip);
                    if (IsValidBip)
                    {
                        Parameter parameter = e.get_Parameter(bip);
                        if (parameter == null)
                        {
                            msg = "ERROR: Element doesn't have parameter '" + parameterData.Name + "' for category '" + e.Category.Name + "'";
                            return false;
                        }
                        if (parameter.IsReadOnly)
                        {
                            msg = "ERROR: Target parameter '" + parameterData.Name + "' is read-only";
                            return false;
                        }
                    }
                    else
                    {
                        return true;
                    }
                    return true;
                }
            }
            while (false);
            // Decoded values that are neither Guid nor ElementId are reported as valid.
            return true;
        }
        /// <summary>
        /// Returns true when the key decodes to a GUID of a shared parameter present in doc, with
        /// guid set to it. A key that decodes to any other type returns true and leaves guid as the
        /// default. An empty or undecodable key returns false.
        /// </summary>
        public static bool IsSharedParameterValid(Document doc, ParameterData parameterData, out Guid guid)
        {
            guid = default(Guid);
            do
            {
                if (parameterData == null || string.IsNullOrEmpty(parameterData.ParameterKey)) return false;

                object convertedValue;
                if (!ParseValue(parameterData.ParameterKey, out convertedValue)) return false;

                if (convertedValue is Guid)
                {
                    guid = (Guid)convertedValue;
                    break;
                }
                return true;
            }
            while (false);
            return SharedParameterElement.Lookup(doc, guid) != null;
        }
        public static bool HasParameter(Element elem, Guid guid)
        {
            return elem.get_Parameter(guid) != null;
        }
        public static bool HasParameter(Element elem, BuiltInParameter bip)
        {
            return elem.get_Parameter(bip) != null;
        }
        /// <summary>
        /// Reads an XML file serialized as T. retval is the result cast to List&lt;Rule&gt;, so it
        /// is null whenever T deserializes to some other type, and the method still returns true
        /// then. Deserialization errors return false with the message and stack trace in error. The
        /// reader is opened outside the try, so a missing or unreadable path throws to the caller.
        /// </summary>
        public static bool Deserialize<T>(string path, out string error, out List<Rule> retval)
        {
            retval = new List<Rule>() { };
            error = string.Empty;
            var serialize = new System.Xml.Serialization.XmlSerializer(typeof(T));
            using (StreamReader reader = new StreamReader(path))
            {
                try
                {
                    retval = serialize.Deserialize(reader) as List<Rule>;
                    return true;
                }
                catch (InvalidOperationException ex)
                {
                    error = ex.Message + " " + ex.StackTrace;
                    return false;
                }
                catch (Exception ex)
                {
                    error = ex.Message + " " + ex.StackTrace;
                    return false;
                }
            }
        }
        /// <summary>
        /// Serializes data as XML into path, creating the file or overwriting it, since the writer
        /// does not append.
        /// </summary>
        public static void SaveXML<T>(T data, string path)
        {

            //Save the data
            var serialize = new System.Xml.Serialization.XmlSerializer(typeof(T));
            // The using block closes the file even when serialization throws, but a partly written
            // file can then remain.
            using (StreamWriter writer = new StreamWriter(path, false))
            {
                serialize.Serialize(writer, data);
            }
        }
    }
}
