/*
 * Installs a list of shared parameters into a Revit project and builds schedules that show them,
 * and offers static helpers for reading and writing element parameter values. Parameter setup
 * starts in InitSIMBAParameters, which checks the requested list for unique names and GUIDs. It
 * then runs CreateParameterSetup, which writes or validates a shared parameter text file in the
 * temp folder, points the application at it, and binds each definition to its categories in one
 * transaction through AttachSharedParameter. InitSIMBASchedules and InitNONSSchedules read the
 * document's parameter bindings, keep the visible shared parameters whose GUIDs appear in
 * SimbaParameterSetup, and create schedules that hold them as instance fields. The read and write
 * helpers use none of the instance state.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using System;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using Autodesk.Revit.ApplicationServices;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI.Selection;
using Application = Autodesk.Revit.ApplicationServices.Application;
using View = Autodesk.Revit.DB.View;
using Autodesk.Revit.Exceptions;

namespace ObvoLia
{
    /// <summary>
    /// The Init methods read doc, PROPS_TO_CREATE, SimbaParameterSetup and NONS_Psets without null
    /// checks, so these must hold values before those methods run.
    /// </summary>
    class SharedParameterFactory
    {
        /// <summary>
        /// Data types whose vary-across-groups setting CreateParameterSetup leaves untouched, even
        /// when the requested value differs.
        /// </summary>
        static List<ForgeTypeId> NonVaryingParameterTypes = new List<ForgeTypeId>
        {
            SpecTypeId.Angle,
            SpecTypeId.Int.Integer,
            SpecTypeId.Slope,
            SpecTypeId.Number,
            SpecTypeId.Boolean.YesNo,
            SpecTypeId.Length
        };

        /// <summary>
        /// Group that receives every definition this class writes into the shared parameter file;
        /// nameof gives the literal text ObvoLia.
        /// </summary>
        private readonly string groupName = nameof(ObvoLia);
        /// <summary>
        /// Only the values are read here. Their union is the set of parameter names that go into
        /// the NONS_PSET_PROPERTIES schedule rather than into IFC_PSET_PROPERTIES.
        /// </summary>
        private Dictionary<string, List<string>> NONS_Psets;

        /// <summary>
        /// Supplies the GUID and Name of each parameter that the schedule builders look for in the
        /// document bindings.
        /// </summary>
        private List<ParameterCache> SimbaParameterSetup;

        private List<SharedProperty> PROPS_TO_CREATE { get; set; }
        private Document doc { get; set; }
        /// <summary>
        /// Full path of the shared parameter file, reassigned from ParameterFile by
        /// CreateParameterSetup and by CreateSharedParameterFile.
        /// </summary>
        private string path { get; set; }

        /// <summary>
        /// Refuses the whole list before the document is touched when two entries share a name, two
        /// share a GUID, or any GUID is empty. For example, two entries with the same GUID give one
        /// distinct GUID against a count of two, so false is returned. Distinct compares names
        /// case-sensitively.
        /// </summary>
        public bool InitSIMBAParameters()
        {
            if(PROPS_TO_CREATE.Select(t=>t.Name).Distinct().Count()!= PROPS_TO_CREATE.Count)
                return false;
            var distinct_guids = PROPS_TO_CREATE.Select(t => t.Guid).Distinct();
            if (distinct_guids.Count() != PROPS_TO_CREATE.Count)
                return false;
            if (distinct_guids.Contains(Guid.Empty))
                return false;

            // Passes on the instance's own document and list; with no local name, the file name
            // comes from the assembly.
            return CreateParameterSetup(doc, PROPS_TO_CREATE);
        }

        /// <summary>
        /// Creates one single-category schedule per bound category, listing as instance fields
        /// every visible shared parameter from SimbaParameterSetup bound to it. A parameter bound
        /// to Walls and Doors lands in both schedules. Existing schedules are not looked up, so
        /// each call adds another set. Always returns true.
        /// </summary>
        public bool InitSIMBASchedules()
        {
            var bindings = doc.ParameterBindings;
            IEnumerable<Guid> SimbaParameterGuids = SimbaParameterSetup.Select(t => t.GUID);

            // Maps a category id to the parameter element ids bound to it, in binding-map order.
            Dictionary<ElementId, List<ElementId>> ParametersToAdd = new Dictionary<ElementId, List<ElementId>>();

            DefinitionBindingMapIterator iterator = bindings.ForwardIterator(); 
            
            // Skips hidden definitions, project parameters that are not shared, and shared
            // parameters whose GUID is not in SimbaParameterSetup.
            while (iterator.MoveNext())
            {
                ElementBinding binding = (ElementBinding)iterator.Current;
                if (binding == null)
                    continue;
                InternalDefinition definition = iterator.Key as InternalDefinition;
                if (!definition.Visible)
                    continue;
                ParameterElement element = doc.GetElement(definition.Id) as ParameterElement;
                if (!(element is SharedParameterElement))
                    continue;
                SharedParameterElement sharedParameter = element as SharedParameterElement;
                if (!SimbaParameterGuids.Contains(sharedParameter.GuidValue))
                    continue;
                foreach (Category category in binding.Categories)
                {
                    if (ParametersToAdd.ContainsKey(category.Id))
                    {
                        ParametersToAdd[category.Id].Add(element.Id);
                    }
                    else
                    {
                        ParametersToAdd.Add(category.Id, new List<ElementId> { element.Id });
                    }
                }
            }

            // Area schedules need an area scheme, and the first scheme found in the document is
            // used for them; without one the Areas category is skipped below.
            var AreaScheme = new FilteredElementCollector(doc).OfClass(typeof(AreaScheme)).Cast<AreaScheme>().FirstOrDefault();

            // All schedules are created and filled in one transaction, so an exception from any
            // AddField leaves the block uncommitted and every schedule is rolled back.
            using (Transaction tx = new Transaction(doc, "Create SIMBA Schedules"))
            {
                tx.Start();
                foreach (var schedulableCategory in ParametersToAdd)
                {
                    // Bound categories that cannot be scheduled, and Areas without an area scheme,
                    // are skipped.
                    if (!ViewSchedule.IsValidCategoryForSchedule(schedulableCategory.Key))
                        continue;
                    if (AreaScheme == null && schedulableCategory.Key.Equals(new ElementId(BuiltInCategory.OST_Areas)))
                        continue;
                    ViewSchedule tempView = null;
                    // Areas needs the overload that takes an area scheme; other categories use the
                    // plain overload.
                    if (schedulableCategory.Key.Equals(new ElementId(BuiltInCategory.OST_Areas)))
                    {
                        tempView = ViewSchedule.CreateSchedule(doc, schedulableCategory.Key, AreaScheme.Id);
                    }
                    else
                    {
                        tempView = ViewSchedule.CreateSchedule(doc, schedulableCategory.Key);
                    }
                    foreach (var parameter in schedulableCategory.Value)
                    {
                        tempView.Definition.AddField(ScheduleFieldType.Instance, parameter);
                    }
                }
                tx.Commit();
            }
            return true;
        }


        /// <summary>
        /// Builds two multi-category schedules: NONS_PSET_PROPERTIES holds the SimbaParameterSetup
        /// parameters whose names appear in NONS_Psets, and IFC_PSET_PROPERTIES holds the rest. A
        /// schedule is created only when no non-template schedule of that exact name exists, so a
        /// second call leaves both unchanged even if the parameters changed. Always returns true.
        /// </summary>
        public bool InitNONSSchedules()
        {
            List<string> NONS_Parameters = NONS_Psets.SelectMany(t => t.Value).ToList();
            var bindings = doc.ParameterBindings;
            IEnumerable<Guid> SimbaParameterGuids = SimbaParameterSetup.Select(t => t.GUID);
            // Membership in the NONS set is decided by name. For example, if NONS_Psets lists A
            // and B and SimbaParameterSetup holds A, B and C, the NONS set is A and B, and C goes
            // to the other list.
            IEnumerable<Guid> NONS_ParameterGuids = SimbaParameterSetup
                .Where(t => NONS_Parameters.Contains(t.Name))
                .Select(t => t.GUID);

            // The split is exclusive: removing the NONS GUIDs here means no parameter can go into
            // both schedules.
            SimbaParameterGuids = SimbaParameterGuids.Except(NONS_ParameterGuids).ToList();

            DefinitionBindingMapIterator iterator = bindings.ForwardIterator();
            var NONS_Parameter_ids = new List<ElementId>();
            var other_PSETS_Parameter_ids = new List<ElementId>();
            while (iterator.MoveNext())
            {
                ElementBinding binding = (ElementBinding)iterator.Current;
                if (binding == null)
                    continue;
                InternalDefinition definition = iterator.Key as InternalDefinition;
                if (!definition.Visible)
                    continue;
                ParameterElement element = doc.GetElement(definition.Id) as ParameterElement;
                if (!(element is SharedParameterElement))
                    continue;
                SharedParameterElement sharedParameter = element as SharedParameterElement;
                if (NONS_ParameterGuids.Contains(sharedParameter.GuidValue))
                {
                    NONS_Parameter_ids.Add(sharedParameter.Id);
                    continue;
                }
                if (SimbaParameterGuids.Contains(sharedParameter.GuidValue))
                {
                    other_PSETS_Parameter_ids.Add(sharedParameter.Id);
                    continue;
                }
            }
            // Both lookups match the exact, case-sensitive name and run when Any is called inside
            // the transaction.
            var scheds_nons = new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .OfClass(typeof(ViewSchedule))
                .Cast<ViewSchedule>().Where(t => !t.IsTemplate)
                .Where(t=>t.Name == "NONS_PSET_PROPERTIES");

            var scheds_ifc = new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .OfClass(typeof(ViewSchedule))
                .Cast<ViewSchedule>().Where(t => !t.IsTemplate)
                .Where(t => t.Name == "IFC_PSET_PROPERTIES");
            using (Transaction tx = new Transaction(doc, "Create SIMBA Schedules"))
            {
                tx.Start();
                if (!scheds_nons.Any())
                {
                    // Passing ElementId.InvalidElementId as the category makes a multi-category
                    // schedule, so parameters from any bound category can sit in the same
                    // schedule.
                    ViewSchedule nons_pset = ViewSchedule.CreateSchedule(doc, ElementId.InvalidElementId);
                    nons_pset.Name = "NONS_PSET_PROPERTIES";

                    // Parameter ids that the new schedule does not offer as schedulable fields are
                    // skipped instead of added.
                    var available = nons_pset.Definition.GetSchedulableFields().Select(x => x.ParameterId);

                    foreach (var parameter in NONS_Parameter_ids)
                    {
                        if (!available.Contains(parameter))
                            continue;
                        nons_pset.Definition.AddField(ScheduleFieldType.Instance, parameter);
                    }
                }
                if (!scheds_ifc.Any())
                {
                    ViewSchedule ifc_pset = ViewSchedule.CreateSchedule(doc, ElementId.InvalidElementId);
                    ifc_pset.Name = "IFC_PSET_PROPERTIES";

                    var available = ifc_pset.Definition.GetSchedulableFields().Select(x => x.ParameterId);
                    foreach (var parameter in other_PSETS_Parameter_ids)
                    {
                        if (!available.Contains(parameter))
                            continue;
                        ifc_pset.Definition.AddField(ScheduleFieldType.Instance, parameter);
                    }
                }

                tx.Commit();
            }
            return true;
        }


        /// <summary>
        /// Returns false for family documents, for a file that fails validation, or for a binding
        /// that cannot be replaced. When the file at ParameterFile(localName) is missing it is
        /// created from the list; when present it is validated and extended. Revit's shared
        /// parameter file setting stays pointed at it afterwards. Each property is then bound as an
        /// instance or type parameter to those of its categories that accept bound parameters.
        /// </summary>
        public bool CreateParameterSetup(Document doc, List<SharedProperty> PROPS_TO_CREATE, string localName = "")
        {
            if (doc.IsFamilyDocument)
            {
                return false;
            }

            path = ParameterFile(localName);
            using (Transaction t = new Transaction(doc, "SIMBAParameterSetup"))
            {
                t.Start();

                BindingMap parameterBindingMap = doc.ParameterBindings;
                DefinitionFile definitionFile;

                if (!File.Exists(path))
                {
                    List<ExternalDefinition> created;
                    // Writing the file puts the previous shared parameter file setting back, so
                    // the setting is pointed at path again before the file is opened.
                    CreateSharedParameterFile(doc.Application, PROPS_TO_CREATE, out created, localName);

                    doc.Application.SharedParametersFilename = path;
                    definitionFile = doc.Application.OpenSharedParameterFile();
                }
                else
                {
                    doc.Application.SharedParametersFilename = path;
                    definitionFile = doc.Application.OpenSharedParameterFile();
                }

                // Validation also appends definitions that an existing file lacks, so a file
                // written from a shorter list is extended rather than rejected.
                if (!ValidateDefinitionFile(definitionFile, PROPS_TO_CREATE))
                {
                    TaskDialog.Show("Shared parameter file", "The existing parameter file is not valid,\n it may have been edited manually.\n Please remove the parameter first");
                    // Returning inside the using block leaves the transaction uncommitted, so
                    // disposing it rolls back everything done in it.
                    return false;
                }

                // Definitions are looked up by name within the ObvoLia group.
                DefinitionGroup definitionGroup = definitionFile.Groups.get_Item(groupName);
                foreach (var property in PROPS_TO_CREATE)
                {
                    ExternalDefinition defWeNeed = definitionGroup.Definitions.get_Item(property.Name) as ExternalDefinition;

                    ElementBinding bindingWeNeed;
                    if (property.Instance)
                    {
                        bindingWeNeed = doc.Application.Create.NewInstanceBinding(GetCategorySet(doc, property.BindingCategoryIds));
                    }
                    else
                    {
                        bindingWeNeed = doc.Application.Create.NewTypeBinding(GetCategorySet(doc, property.BindingCategoryIds));
                    }

                    SharedParameterElement sharedParameterElement = AttachSharedParameter(doc, property, defWeNeed, bindingWeNeed, parameterBindingMap);
                    // A null result from a failed rebind returns false, and the uncommitted
                    // transaction also drops the bindings made earlier in this call.
                    if (sharedParameterElement == null)
                        return false;

                    // Vary-across-groups is touched only for instance parameters, and only when it
                    // differs and the data type is not in NonVaryingParameterTypes. Any exception
                    // from the change is swallowed, which keeps the current setting.
                    if (property.Instance)
                    {
                        InternalDefinition idef = sharedParameterElement.GetDefinition();

                        try
                        {
                            if (idef.VariesAcrossGroups != property.VariesAcrossGroups && !NonVaryingParameterTypes.Contains(idef.GetDataType()))
                                idef.SetAllowVaryBetweenGroups(doc, property.VariesAcrossGroups);
                        }
                        catch
                        {
                        }
                    }
                }

                t.Commit();
            }

            return true;
        }


        /// <summary>
        /// Makes the document hold the definition with the requested binding and returns its
        /// element. A parameter absent from the document is inserted. One present with a different
        /// data type is deleted along with its values, then inserted fresh. One present but unbound
        /// is inserted. One already bound is kept when the category sets match, otherwise rebound
        /// with ReInsert, giving null when that fails.
        /// </summary>
        private SharedParameterElement AttachSharedParameter(Document doc, SharedProperty property, ExternalDefinition defWeNeed, ElementBinding bindingWeNeed, BindingMap parameterBindingMap)
        {
            SharedParameterElement tempParameter = SharedParameterElement.Lookup(doc, defWeNeed.GUID);
            if (tempParameter == null)
            {
                parameterBindingMap.Insert(defWeNeed, bindingWeNeed, property.ParameterGroup);
                // The element is fetched again by GUID, because Insert only reports success.
                return SharedParameterElement.Lookup(doc, property.Guid);
            }

            var currentDefinition = tempParameter.GetDefinition();
            if (currentDefinition.GetDataType() != defWeNeed.GetDataType())
            {
                doc.Delete(tempParameter.Id);
                doc.Regenerate();
                parameterBindingMap.Insert(defWeNeed, bindingWeNeed, property.ParameterGroup);
                return SharedParameterElement.Lookup(doc, property.Guid);
            }

            // The binding map is queried with the document's internal definition, not the external
            // one from the file.
            ElementBinding currentBinding = parameterBindingMap.get_Item(currentDefinition) as ElementBinding;
            if (currentBinding == null)
            {
                parameterBindingMap.Insert(defWeNeed, bindingWeNeed, property.ParameterGroup);
                return SharedParameterElement.Lookup(doc, property.Guid);
            }

            // For example, a parameter bound to Walls and Doors but requested for Walls only
            // leaves Doors after the first Except, so the binding is replaced.
            List<ElementId> currentBindingCategoryIds = new List<ElementId>();

            foreach (Category item in currentBinding.Categories)
            {
                currentBindingCategoryIds.Add(item.Id);
            }
            // The existing binding is kept only when it covers exactly the requested categories;
            // a category bound but not requested, or requested but not bound, causes a rebind.
            if (!currentBindingCategoryIds.Except(property.BindingCategoryIds).Any()
                && !property.BindingCategoryIds.Except(currentBindingCategoryIds).Any())
            {
                return tempParameter;
            }

            // ReInsert replaces the binding of a definition that is already bound; a false result
            // from it becomes a null return.
            if (!parameterBindingMap.ReInsert(defWeNeed, bindingWeNeed, property.ParameterGroup))
            {
                return null;
            }

            return tempParameter;
        }


        /// <summary>
        /// Builds a path in the user's temp folder from localName when that is not empty, or else
        /// from the executing assembly's file name without extension, with .txt added. For example,
        /// an assembly Tools.dll gives Tools.txt in the temp folder.
        /// </summary>
        private string ParameterFile(string localName = "")
        {
            string fileName = Path.GetFileNameWithoutExtension(new FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).Name);
            if (localName != "")
            {
                fileName = localName;
            }

            return Path.Combine(Path.GetTempPath(), fileName + ".txt");
        }


        /// <summary>
        /// Creates or empties the file at path, points Revit at it just long enough to write the
        /// definitions, then restores the previous shared parameter file setting. Always returns
        /// true; created receives the new definitions.
        /// </summary>
        private bool CreateSharedParameterFile(Application app, List<SharedProperty> PROPS_TO_CREATE, out List<ExternalDefinition> created, string localName = "")
        {
            path = ParameterFile(localName);
            string sharedParametersFilename = app.SharedParametersFilename;
            app.SharedParametersFilename = path;
            // A StreamWriter opened without append truncates an existing file to zero length, so
            // the definitions are written into an empty file.
            new StreamWriter(path, append: false).Close();
            DefinitionFile definitionFile = app.OpenSharedParameterFile();
            CreateExternalDefinitions(definitionFile, PROPS_TO_CREATE, out created);
            app.SharedParametersFilename = sharedParametersFilename;
            return true;
        }


        /// <summary>
        /// Adds each entry of toCreate to the ObvoLia group, creating that group first when the
        /// file lacks it. The name, GUID, data type, visibility, modifiability and description come
        /// from each entry.
        /// </summary>
        private void CreateExternalDefinitions(DefinitionFile definitionFile, List<SharedProperty> toCreate, out List<ExternalDefinition> created)
        {
            created = new List<ExternalDefinition>();
            DefinitionGroup group = definitionFile.Groups.get_Item(groupName);
            if (group == null)
            {
                group = definitionFile.Groups.Create(groupName);
            }

            foreach (var item in toCreate)
            {
                ExternalDefinitionCreationOptions options = new ExternalDefinitionCreationOptions(item.Name, item.ParameterType)
                {
                    UserModifiable = item.UserModifiable,
                    GUID = item.Guid,
                    Description = item.Description,
                    Visible = item.Visible
                };
                created.Add((group.Definitions.Create(options)) as ExternalDefinition);
            }
        }

        /// <summary>
        /// Checks the file against the requested list and appends what is missing. A duplicate name
        /// or GUID anywhere across all groups makes ToDictionary throw, which yields false. Each
        /// property is matched by name first, then by GUID, and a match must agree in data type,
        /// modifiability, visibility, GUID and name, so a file entry with the right name but a
        /// different GUID fails. Properties matched by neither go to CreateExternalDefinitions.
        /// </summary>
        private bool ValidateDefinitionFile(DefinitionFile file, List<SharedProperty> PROPS_TO_CREATE)
        {
            List<SharedProperty> toCreate = new List<SharedProperty>();
            var definitions = file.Groups.Cast<DefinitionGroup>()
            .SelectMany(dg => dg.Definitions.Cast<ExternalDefinition>());

            Dictionary<string, ExternalDefinition> nameToSharedParameter = new Dictionary<string, ExternalDefinition>();
            Dictionary<Guid, ExternalDefinition> guidToSharedParameter = new Dictionary<Guid, ExternalDefinition>();

            try
            {
                nameToSharedParameter = definitions
                     .ToDictionary(t => t.Name, v => v);

                guidToSharedParameter = definitions
                    .ToDictionary(t => t.GUID, v => v);
            }
            catch (Exception)
            {
                return false;
            }

            for (int i = 0; i < PROPS_TO_CREATE.Count; i++)
            {
                if (nameToSharedParameter.ContainsKey(PROPS_TO_CREATE[i].Name))
                {
                    if (!IsEqual(nameToSharedParameter[PROPS_TO_CREATE[i].Name], PROPS_TO_CREATE[i]))
                        return false;
                    continue;
                }
                else if (guidToSharedParameter.ContainsKey(PROPS_TO_CREATE[i].Guid))
                {
                    if (!IsEqual(guidToSharedParameter[PROPS_TO_CREATE[i].Guid], PROPS_TO_CREATE[i]))
                        return false;
                    continue;
                }
                toCreate.Add(PROPS_TO_CREATE[i]);
            }
            List<ExternalDefinition> created;
            CreateExternalDefinitions(file, toCreate, out created);
            return true;
        }
        /// <summary>
        /// Descriptions are not compared, so a changed description alone still passes. The GUID
        /// check compares string forms, which are equal exactly when the GUIDs are.
        /// </summary>
        private bool IsEqual(ExternalDefinition propWeHave, SharedProperty propWeNeed)
        {
            if (propWeHave.GetDataType() != propWeNeed.ParameterType)
                return false;
            if (propWeHave.UserModifiable != propWeNeed.UserModifiable)
                return false;
            if (propWeHave.Visible != propWeNeed.Visible)
                return false;
            if (propWeHave.GUID.ToString() != propWeNeed.Guid.ToString())
                return false;
            if (propWeHave.Name != propWeNeed.Name)
                return false;
            return true;
        }
        /// <summary>
        /// Categories that do not accept bound parameters are dropped without notice, so the set
        /// can be smaller than ids, or empty.
        /// </summary>
        private CategorySet GetCategorySet(Document doc, List<ElementId> ids)
        {
            CategorySet categorySet = new CategorySet();
            foreach (ElementId item in ids)
            {
                Category category = Category.GetCategory(doc, item);
                if (category.AllowsBoundParameters)
                {
                    categorySet.Insert(category);
                }
            }
            return categorySet;
        }
            /// <summary>
        /// An element can be written when it still exists and is not a read-only link element;
        /// message tells why not.
        /// </summary>
        public static bool ElementIsAvailable(Element element, out string message)
        {
            message = string.Empty;
            if (element == null || !element.IsValidObject)
            {
                message = "The element is no longer in the model.";
                return false;
            }
            // For an element from a read-only document, message carries that document's title
            // rather than a sentence.
            if (element.Document.IsReadOnly)
            {
                message = element.Document.Title;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Also gives the element's state against the central model; a model that is not
        /// work-shared is always current.
        /// </summary>
        public static bool ElementIsAvailable(Element element, out string owner, out ModelUpdatesStatus status)
        {
            // Sets status to CurrentWithCentral for every element before delegating; owner
            // receives the message from the two-argument overload.
            status = ModelUpdatesStatus.CurrentWithCentral;
            return ElementIsAvailable(element, out owner);
        }

        /// <summary>
        /// An empty string stands equally for a missing parameter, a non-text parameter and an
        /// empty value.
        /// </summary>
        public static string GetStringParameter(Element element, Guid guid)
        {
            return GetStringValueSafe(element, guid, out string value) ? value : string.Empty;
        }

        public static string GetStringParameter(Element element, BuiltInParameter builtInParameter)
        {
            return GetStringValueSafe(element, builtInParameter, out string value) ? value : string.Empty;
        }

        /// <summary>
        /// True when the element has the parameter and it holds a non-empty text.
        /// </summary>
        public static bool GetStringValueSafe(Element element, Guid guid, out string value)
        {
            // A null element yields a null parameter through the ?. operator, and so false with an
            // empty value.
            return GetStringValueSafe(element?.get_Parameter(guid), out value);
        }

        public static bool GetStringValueSafe(Element element, BuiltInParameter builtInParameter, out string value)
        {
            return GetStringValueSafe(element?.get_Parameter(builtInParameter), out value);
        }

        public static bool GetStringValueSafe(Element element, string parameterName, out string value)
        {
            return GetStringValueSafe(element?.LookupParameter(parameterName), out value);
        }

        /// <summary>
        /// Like GetStringValueSafe, but a parameter of another storage type gives its value as text.
        /// </summary>
        public static bool GetStringValueStringSafe(Element element, BuiltInParameter builtInParameter, out string value)
        {
            Parameter parameter = element?.get_Parameter(builtInParameter);
            // A text parameter gives its stored text; any other gives its display text from
            // AsValueString, such as a length formatted in project units. A null from either
            // becomes empty.
            value = parameter == null ? string.Empty
                : (parameter.StorageType == StorageType.String ? parameter.AsString() : parameter.AsValueString()) ?? string.Empty;
            return value.Length > 0;
        }

        private static bool GetStringValueSafe(Parameter parameter, out string value)
        {
            // Only parameters stored as text count, and a null AsString becomes empty, so false
            // means missing, non-text or empty.
            value = parameter != null && parameter.StorageType == StorageType.String ? parameter.AsString() ?? string.Empty : string.Empty;
            return value.Length > 0;
        }

        /// <summary>
        /// Writes the value when it differs from the stored one. A missing, read-only or
        /// differently typed parameter gives false.
        /// </summary>
        public static bool SetStringParameter(string value, Parameter parameter, bool isVariable = true)
        {
            if (parameter == null || parameter.IsReadOnly || parameter.StorageType != StorageType.String) return false;
            // Null and empty count as the same value, so writing null over an empty parameter
            // returns true without calling Set; a null value is written as empty.
            if ((parameter.AsString() ?? string.Empty) == (value ?? string.Empty)) return true;
            return parameter.Set(value ?? string.Empty);
        }

        /// <summary>
        /// The element only has to be non-null; the value goes to the given parameter even if that
        /// parameter belongs to another element.
        /// </summary>
        public static bool SetStringParameter(string value, Element element, Parameter parameter)
        {
            return element != null && SetStringParameter(value, parameter);
        }

        public static bool SetStringParameter(string value, Element element, Guid guid)
        {
            // Looks the parameter up on the element; a null element or an absent parameter ends in
            // false.
            return SetStringParameter(value, element?.get_Parameter(guid));
        }

        public static bool SetStringParameter(string value, Element element, BuiltInParameter builtInParameter)
        {
            return SetStringParameter(value, element?.get_Parameter(builtInParameter));
        }

        public static bool SetStringParameter(string value, Element element, Definition definition)
        {
            return SetStringParameter(value, element?.get_Parameter(definition));
        }

        public static bool SetIntParameter(int value, Parameter parameter, bool isVariable = true)
        {
            if (parameter == null || parameter.IsReadOnly || parameter.StorageType != StorageType.Integer) return false;
            // A value that is already stored returns true without writing; otherwise the result of
            // Set is returned.
            return parameter.AsInteger() == value || parameter.Set(value);
        }

        public static bool SetDoubleParameter(double value, Parameter parameter, bool isVariable = true)
        {
            if (parameter == null || parameter.IsReadOnly || parameter.StorageType != StorageType.Double) return false;
            // Doubles are compared exactly, so a value that differs only in its last bits is
            // written again.
            return parameter.AsDouble() == value || parameter.Set(value);
        }

        public static bool SetElementIdParameter(ElementId value, Parameter parameter, bool isVariable = true)
        {
            if (parameter == null || parameter.IsReadOnly || parameter.StorageType != StorageType.ElementId) return false;
            // A matching stored id skips Set and returns true; otherwise the result of Set is
            // returned.
            return parameter.AsElementId() == value || parameter.Set(value);
        }
    }
}
