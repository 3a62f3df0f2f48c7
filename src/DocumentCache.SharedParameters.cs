/*
 * Imports a list of cached parameter descriptions into a Revit project as shared parameters, then
 * builds schedules that show them. TrySaveSharedParameters checks the items and passes them to
 * BindSharedParameters. That method points the application at a text file in the temp folder and
 * creates or extends the file. It then checks the file's existing definitions against the items
 * and inserts or rebinds each parameter, all inside one transaction. CreateSchedulesForBindings
 * and EnsureParameterSchedules read the document's binding map afterwards, keep the visible shared
 * parameters whose GUIDs appear in Parameters, and create schedules in their own transactions.
 * These methods share SharedParameterFilePath, GroupName and the Items, Parameters and
 * ParameterNamesByGroup collections.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;


partial class DocumentCache
{

    /// <summary>
    /// Returns false without touching the document when two items share a ParameterName or a
    /// ParameterGuid. For example, three items where two have the same name give a distinct count
    /// of 2 against 3. Otherwise the result is whatever BindSharedParameters returns for the items,
    /// using the default file name.
    /// </summary>
    public bool TrySaveSharedParameters()
    {
        var distinctField = Items.Select(f => f.ParameterName).Distinct();
        if (distinctField.Count() != Items.Count) return false;
        var distinctVal = Items.Select(f => f.ParameterGuid).Distinct();

        if (distinctVal.Count() != Items.Count) return false;
        if (distinctVal.Contains(Guid.Empty)) return false;
        return BindSharedParameters(RevitDocument, Items);
    }

    /// <summary>
    /// Creates one new schedule per bound category, each listing the shared parameters bound to
    /// that category. It first collects the categories of every visible shared parameter in the
    /// binding map whose GUID is in Parameters, then creates all schedules in one transaction.
    /// Existing schedules are not looked up, so each call adds another set.
    /// </summary>
    public bool CreateSchedulesForBindings()
    {
        BindingMap bindingMap = RevitDocument.ParameterBindings;
        IEnumerable<Guid> parameterGuids = Parameters.Select(r => r.ParameterGuid);
        Dictionary<ElementId, List<ElementId>> rebuildCategory = new Dictionary<ElementId, List<ElementId>>();

        DefinitionBindingMapIterator iterator = bindingMap.ForwardIterator();
        while (iterator.MoveNext())
        {
            ElementBinding binding = iterator.Current as ElementBinding;
            if (binding == null) continue;
            var def = iterator.Key as InternalDefinition;
            if (def.Visible == false) continue;

            // The definition's Id is the parameter's element id, and only SharedParameterElement
            // results are kept, so project parameters that are not shared drop out here.
            Element ele = RevitDocument.GetElement(def.Id);
            if (!(ele is SharedParameterElement)) continue;
            SharedParameterElement shared = ele as SharedParameterElement;
            if (parameterGuids.Contains(shared.GuidValue) == false) continue;

            // Turns parameter-to-categories into category-to-parameters. For example, P bound to
            // Walls and Doors and Q bound to Walls give Walls: [P, Q] and Doors: [P].
            foreach (Category cat in binding.Categories)
            {
                if (rebuildCategory.ContainsKey(cat.Id)) rebuildCategory[cat.Id].Add(ele.Id);
                else rebuildCategory.Add(cat.Id, new List<ElementId>(){ele.Id});
            }
        }
        var areaSchemes = new FilteredElementCollector(RevitDocument).OfClass(typeof(AreaScheme)).Cast<AreaScheme>();
        // Area schedules need an area scheme; without one the Areas category is skipped below.
        var areaScheme = areaSchemes.FirstOrDefault();
        using (Transaction t = new Transaction(RevitDocument, "Re build Schedules"))
        {
            t.Start();
            foreach (var item in rebuildCategory)
            {
                // Bound categories that cannot be scheduled, and Areas when there is no area
                // scheme, are skipped rather than failing the transaction.
                if (ViewSchedule.IsValidCategoryForSchedule(item.Key) == false) continue;
                if (areaScheme == null && item.Key.Equals(new ElementId(BuiltInCategory.OST_Areas))) continue;
                ViewSchedule vs = null;
                // Areas schedules are created against the first area scheme found; every other
                // category uses the single-category overload.
                if (item.Key.Equals(new ElementId(BuiltInCategory.OST_Areas))) vs = ViewSchedule.CreateSchedule(RevitDocument, item.Key, areaScheme.Id);
                else vs = ViewSchedule.CreateSchedule(RevitDocument, item.Key);

                foreach (ElementId parameterId in item.Value)
                {
                    // Fields are added in the order in which the binding map iterator returned the
                    // parameters.
                    vs.Definition.AddField(ScheduleFieldType.Instance, parameterId);
                }
            }
            t.Commit();
        }
        return true;
    }
    
    /// <summary>
    /// Makes sure two multi-category schedules with fixed names exist. The first holds shared
    /// parameters whose names appear in ParameterNamesByGroup, and the second holds the rest of
    /// Parameters. A schedule is created only when no non-template schedule has that exact name,
    /// and a schedule that already exists keeps its fields unchanged.
    /// </summary>
    public bool EnsureParameterSchedules()
    {
        List<String> shareName = ParameterNamesByGroup.SelectMany(t => t.Value).ToList();
        BindingMap bindingMap = RevitDocument.ParameterBindings;
        IEnumerable<Guid> parameterGuids = Parameters.Select(r=>r.ParameterGuid);
        // A parameter whose Name is in any group goes to the grouped set, and Except leaves the
        // remaining GUIDs, so each GUID lands in at most one set. For example, Parameters {A, B,
        // C} with only A listed in a group give grouped {A} and other {B, C}.
        IEnumerable<Guid> groupedGuids = Parameters.Where(r=>shareName.Contains(r.Name)).Select(r=>r.ParameterGuid);
        // ToList fixes the result once, instead of re-running Except on every Contains call in the
        // loop below.
        parameterGuids = parameterGuids.Except(groupedGuids).ToList();

        DefinitionBindingMapIterator iterator = bindingMap.ForwardIterator();
        List<ElementId> groupedParameterIds = new List<ElementId>();
        List<ElementId> otherParameterIds = new List<ElementId>();
        while (iterator.MoveNext())
        {
            ElementBinding binding = iterator.Current as ElementBinding;
            if (binding == null)continue;
            var def = iterator.Key as InternalDefinition;
            if (def.Visible == false) continue;

            Element ele = RevitDocument.GetElement(def.Id);
            if (!(ele is SharedParameterElement))continue;
            SharedParameterElement shared = ele as SharedParameterElement;
            // The grouped set is checked first, so a GUID in both sets would be listed only in the
            // grouped schedule.
            if (groupedGuids.Contains(shared.GuidValue)) groupedParameterIds.Add(ele.Id);
            else if (parameterGuids.Contains(shared.GuidValue)) otherParameterIds.Add(ele.Id);
        }

        // Templates are excluded, so a template with a matching name does not stop the schedule
        // from being created. These queries run lazily when Any() is called inside the
        // transaction.
        var schedules = new FilteredElementCollector(RevitDocument).WhereElementIsNotElementType().OfClass(typeof(ViewSchedule)).Cast<ViewSchedule>()
            .Where(vs=>!vs.IsTemplate);
        var groupedSchedules = schedules.Where(vs=>vs.Name == "Shared_Parameters_需求表");
        var otherSchedules = schedules.Where(vs=>vs.Name == "Shared_Parameters_IDS表");
        using (Transaction t = new Transaction(RevitDocument, "Re build Schedules"))
        {
            t.Start();
            if (!groupedSchedules.Any())
            {
                // Passing InvalidElementId as the category creates a multi-category schedule.
                var vs = ViewSchedule.CreateSchedule(RevitDocument, ElementId.InvalidElementId);
                vs.Name = "Shared_Parameters_需求表";
                // Only parameter ids offered among the new schedule's schedulable fields are
                // added; a bound parameter the schedule cannot show is skipped rather than passed
                // to AddField.
                var schedulableField = vs.Definition.GetSchedulableFields().Select(f => f.ParameterId);
                foreach (var ele in groupedParameterIds)
                {
                    if (schedulableField.Contains(ele)) vs.Definition.AddField(ScheduleFieldType.Instance,ele);
                }
            }

            if (!otherSchedules.Any())
            {
                var vs = ViewSchedule.CreateSchedule(RevitDocument, ElementId.InvalidElementId);
                vs.Name = "Shared_Parameters_IDS表";
                var schedulableField = vs.Definition.GetSchedulableFields().Select(f => f.ParameterId);
                foreach (var ele in otherParameterIds)
                {
                    if (schedulableField.Contains(ele)) vs.Definition.AddField(ScheduleFieldType.Instance,ele);
                }
            }
            t.Commit();
        }

        return true;

    }
    /// <summary>
    /// Writes the items into the shared parameter file and binds each of them in one transaction.
    /// It returns false for family documents, for file definitions that conflict with the items,
    /// and when a rebind fails. Returning from inside the using block leaves the transaction
    /// uncommitted, so disposing it rolls back every binding made so far.
    /// </summary>
    private bool BindSharedParameters(Document doc, List<CachedElement> items, string CurSharedPath = "")
    {
        if (doc.IsFamilyDocument)
        {
            return false;
        }
        SharedParameterFilePath = GetTempSharedParameterFile(CurSharedPath);
        using (Transaction t = new Transaction(doc, "Add Shared Parameter"))
        {

            TransactionStatus tStatus = t.Start(); // Start recording transaction information

            BindingMap currDoc_bindingMap = doc.ParameterBindings; //A Document Binding Map
            // A missing file is created from all items. CreateSharedParameterFile restores the
            // application's previous file setting, so the path has to be set again right after.
            if (!File.Exists(SharedParameterFilePath))
            {
                List<ExternalDefinition> outDefs;
                CreateSharedParameterFile(doc.Application, items, out outDefs, CurSharedPath);
                doc.Application.SharedParametersFilename = SharedParameterFilePath;
            }
            else
            {
                // From here on the application's shared parameter file is the temp file, and this
                // method does not switch it back.
                doc.Application.SharedParametersFilename = SharedParameterFilePath;
            }

            DefinitionFile definitionFile = doc.Application.OpenSharedParameterFile();
            // Checks every item against the file and appends missing definitions to GroupName. On
            // a conflict the user sees an error dialog and nothing is bound.
            if (!ResolveExistingDefinitions(definitionFile, items))
            {
                //被禁用了共享参数或者共享参数文件被他人修改过，警告用户无法导入。
                TaskDialog.Show("错误", "导入失败，请检查您的共享参数文件是否被更改！");
                return false;
            }

            // Definitions are looked up by name within GroupName only.
            DefinitionGroup definitionGroup = definitionFile.Groups.get_Item(GroupName);
            foreach (CachedElement item in items)
            {

                ExternalDefinition newDefinition = definitionGroup.Definitions.get_Item(item.ParameterName) as ExternalDefinition;

                ElementBinding eleBinding;
                // IsInstance selects an instance or a type binding; categories that cannot take
                // bound parameters are dropped from the set.
                if (item.IsInstance == true) eleBinding = doc.Application.Create.NewInstanceBinding(GetBindableCategories(doc, item.Categories));
                else eleBinding = doc.Application.Create.NewTypeBinding(GetBindableCategories(doc, item.Categories));

                SharedParameterElement sharedParameterElement = InsertOrUpdateBinding(doc, item, newDefinition, eleBinding, currDoc_bindingMap);
                // A null result means ReInsert failed; returning here also undoes the items
                // already bound earlier in this loop.
                if (sharedParameterElement == null) return false;

                // Only instance parameters go on to the vary-across-groups setting.
                if (item.IsInstance == false) continue;

                InternalDefinition internalDefinition = sharedParameterElement.GetDefinition();
                try
                {
                    if (internalDefinition.VariesAcrossGroups != item.VaryAcrossGroups)
                    {
                        // Data types in NonVaryingDataTypes are skipped and keep their current
                        // setting. Any exception from the setter is swallowed, so a failed change
                        // leaves the parameter as it was without failing the import.
                        if (!NonVaryingDataTypes.Contains(internalDefinition.GetDataType())) internalDefinition.SetAllowVaryBetweenGroups(doc, item.VaryAcrossGroups);
                    }



                }
                catch
                {
                }
            }

            t.Commit();       //Transaction t will end here.

        }
        return true;
    }

    /// <summary>
    /// Brings one parameter's binding in line with the item and returns its SharedParameterElement.
    /// If the parameter is absent from the document, it is inserted. If it has a different data
    /// type, it is deleted and inserted again. If it has no element binding, it is inserted. If it
    /// is bound to a different set of categories, it is reinserted. When the categories already
    /// match, nothing changes, and null is returned only when ReInsert reports failure.
    /// </summary>
    private SharedParameterElement InsertOrUpdateBinding(Document doc, CachedElement item, ExternalDefinition newDefinition, ElementBinding eleBinding,
        BindingMap currDoc_bindingMap)
    {
        SharedParameterElement sharedParameterElement = SharedParameterElement.Lookup(doc, newDefinition.GUID); //SharedParameterElement
        if (sharedParameterElement == null)
        {
            currDoc_bindingMap.Insert(newDefinition, eleBinding,
                item.ParameterGroup);
            // After an insert, the element is found again by the item's GUID, which matches the
            // definition's GUID because ResolveExistingDefinitions compared both.
            return SharedParameterElement.Lookup(doc, item.ParameterGuid);
        }
        InternalDefinition currentDefinition = sharedParameterElement.GetDefinition();
        if (currentDefinition.GetDataType() != newDefinition.GetDataType())
        {
            // Deleting the SharedParameterElement removes the parameter, its values and its
            // binding before the definition with the new data type is inserted again.
            doc.Delete(sharedParameterElement.Id);
            doc.Regenerate();
            currDoc_bindingMap.Insert(newDefinition, eleBinding,
                item.ParameterGroup);
            return SharedParameterElement.Lookup(doc, item.ParameterGuid);
        }
        ElementBinding lookupBinding = currDoc_bindingMap[currentDefinition] as ElementBinding;
        if (lookupBinding == null)
        {
            currDoc_bindingMap.Insert(newDefinition, eleBinding,
                item.ParameterGroup);
            return SharedParameterElement.Lookup(doc, item.ParameterGuid);
        }
        List<ElementId> catId = new List<ElementId>();
        foreach (Category cat in lookupBinding.Categories) catId.Add(cat.Id);
        // True when the bound categories and the item's list are the same set. For example, bound
        // {A} and requested {A,B}, or bound {A,B} and requested {A}, give false and trigger a rebind.
        bool hasSameCate = !catId.Except(item.Categories).Any() && !item.Categories.Except(catId).Any();
        if (hasSameCate) return sharedParameterElement;

        // ReInsert replaces the existing binding with eleBinding, so categories missing from the
        // item's list stop being bound.
        Boolean addResult =
            currDoc_bindingMap.ReInsert(newDefinition, eleBinding,
                item.ParameterGroup);
        if (addResult == false)
        {
            return null;
        }


        return sharedParameterElement;
    }


    ///  <summary>
    /// Get the absolute path of the shared parameter file.
    ///  </summary>
    ///  <param name="CurSharedPath"></param>
    ///  <returns></returns>
    private string GetTempSharedParameterFile(string CurSharedPath = "")
    {
        // For example, an executing assembly named Foo.dll with no name passed in gives Foo.txt in
        // the user's temp folder, while a passed name bar gives bar.txt there.
        String Name = Path.GetFileNameWithoutExtension(new FileInfo(Assembly.GetExecutingAssembly().Location).Name);
        string sharedName = CurSharedPath == "" ? Name : CurSharedPath;
        return Path.Combine(Path.GetTempPath(), sharedName + ".txt");
    }
    /// <summary>
    /// The method used for creating a new Shared Parameters text file.
    /// </summary>
    /// <param name="app">Revit Application</param>
    /// <param name="items">Shared parameters to write</param>
    /// <param name="definitions">Created definitions</param>
    /// <returns></returns>
    private bool CreateSharedParameterFile(Autodesk.Revit.ApplicationServices.Application app,
        List<CachedElement> items, out List<ExternalDefinition> definitions, String CurSharedPath = "")
    {
        SharedParameterFilePath = GetTempSharedParameterFile(CurSharedPath);
        // The application's current file setting is saved here and restored once the definitions
        // have been written.
        String lastSharedFile = app.SharedParametersFilename;
        app.SharedParametersFilename = SharedParameterFilePath;
        // Opening the writer with append set to false creates or truncates the file, so the file
        // opened below starts with no groups.
        StreamWriter sw = new StreamWriter(SharedParameterFilePath, false);
        sw.Close();
        DefinitionFile definitionFile = app.OpenSharedParameterFile();
        AddDefinitions(definitionFile, items, out definitions);

        app.SharedParametersFilename = lastSharedFile;
        return true;
    }

    /// <summary>
    /// Writes one definition per item into GroupName, creating the group if the file lacks it, and
    /// returns the created definitions. Each definition takes the item's GUID, name, data type,
    /// description and flags.
    /// </summary>
    private void AddDefinitions(DefinitionFile definitionFile, List<CachedElement> items, out List<ExternalDefinition> definitions)
    {
        definitions = new List<ExternalDefinition>();
        DefinitionGroup definitionGroup = definitionFile.Groups.get_Item(GroupName);
        if (definitionGroup == null)
        {
            definitionGroup = definitionFile.Groups.Create(GroupName);
        }

        foreach (CachedElement item in items)
        {
            var options = new ExternalDefinitionCreationOptions(item.ParameterName, item.DataType)
            {
                UserModifiable = item.UserModifiable,
                GUID = item.ParameterGuid,
                Description = item.Description,
                Visible = item.Visible,
            };
            definitions.Add(definitionGroup.Definitions.Create(options) as ExternalDefinition);
        }
    }
    ///  <summary>
    /// Check if the Definition in the txt file is the same with the one defined by ProjectParaData object.
    /// </summary>
    ///  <param name="definitionFile"></param>
    ///  <param name="items"></param>
    ///  <returns></returns>
    private bool ResolveExistingDefinitions(DefinitionFile definitionFile, List<CachedElement> items)
    {
        List<CachedElement> missingItems = new List<CachedElement>();
        // Gathers the definitions of every group in the file, not only those in GroupName.
        IEnumerable<ExternalDefinition> allDefinitions = definitionFile.Groups.Cast<DefinitionGroup>()
            .SelectMany(dg => dg.Definitions.Cast<ExternalDefinition>(), (dg, df) => df);

        Dictionary<string, ExternalDefinition> dicName = new Dictionary<string, ExternalDefinition>();
        Dictionary<Guid, ExternalDefinition> dicGuid = new Dictionary<Guid, ExternalDefinition>();
        try
        {
            // ToDictionary throws on a repeated key, so a file holding two definitions with the
            // same name or the same GUID, even in different groups, fails the whole check.
            dicName = allDefinitions.ToDictionary(k => k.Name, v => v);
            dicGuid = allDefinitions.ToDictionary(k => k.GUID, v => v);
        }
        catch
        {
            return false;
        }
        // Items are matched by name first and by GUID only when the name is absent.
        // IsCompatibleDefinition compares both, so a file entry Width with GUID G1 against an item
        // Width with GUID G2 returns false.
        for (int i = 0; i < items.Count; i++)
        {
            if (dicName.ContainsKey(items[i].ParameterName))
            {
                if (!IsCompatibleDefinition(dicName[items[i].ParameterName], items[i])) return false;
            }
            else if (dicGuid.ContainsKey(items[i].ParameterGuid))
            {
                if (!IsCompatibleDefinition(dicGuid[items[i].ParameterGuid], items[i])) return false;
            }
            else missingItems.Add(items[i]);
        }

        // Items found under neither key are appended to GroupName, so the later lookup by name in
        // BindSharedParameters can find them.
        AddDefinitions(definitionFile, missingItems, out var _);
        return true;
    }
    
    ///  <summary>
    /// Check is the definition properties are the same
    ///  </summary>
    ///  <param name="definition"></param>
    ///  <param name="item"></param>
    ///  <returns></returns>
    private bool IsCompatibleDefinition(ExternalDefinition definition, CachedElement item)
    {
        if (definition.GetDataType() != item.DataType) return false;
        if (definition.UserModifiable != item.UserModifiable) return false;
        if (definition.Visible != item.Visible) return false;
        if (definition.GUID.ToString() != item.ParameterGuid.ToString()) return false;
        if (definition.Name != item.ParameterName) return false;
        return true;
    }

    /// <summary>
    /// Categories whose AllowsBoundParameters is false are skipped, so an item whose categories are
    /// all of that kind gets an empty set.
    /// </summary>
    private CategorySet GetBindableCategories(Document doc, List<ElementId> categoryIds)
    {
        CategorySet newCategSet = new CategorySet();
        foreach (ElementId categoryId in categoryIds)
        {
            Category newCateg = Category.GetCategory(doc, categoryId);
            if (newCateg.AllowsBoundParameters == false)
                continue;

            newCategSet.Insert(newCateg);
        }
        return newCategSet;
    }
    ///  <summary>
    /// 取消设置Vary features in instance groups（这些类型无法取消设置）
    ///  </summary>
    private static List<ForgeTypeId> NonVaryingDataTypes = new List<ForgeTypeId>
    {
        SpecTypeId.Angle, SpecTypeId.Int.Integer, SpecTypeId.Slope, SpecTypeId.Number, SpecTypeId.Boolean.YesNo,
        SpecTypeId.Length, 
    };
    

    private partial class CachedElement
    {
        /// <summary>
        /// Must be unique among the items given to TrySaveSharedParameters, and is the key used to
        /// find the definition within GroupName.
        /// </summary>
        public string ParameterName { get; set; } //Parameter name
        public ForgeTypeId DataType { get; set; } //Parameter type
        public Guid ParameterGuid { get; set; }  //GUID
        /// <summary>
        /// Compared as a set with the categories already bound, and filtered by
        /// AllowsBoundParameters only when the binding's CategorySet is built.
        /// </summary>
        public List<ElementId> Categories { get; set; } //Cate ID
        public string Description { get; set; } //描述
        /// <summary>
        /// Written to new definitions and compared with existing ones; a mismatch with the file
        /// stops the import.
        /// </summary>
        public bool UserModifiable { get; set; }
        public bool IsHidden { get; set; }
        public bool Visible { get; set; }   //Visible
        /// <summary>
        /// Applied only to instance parameters whose data type is not in NonVaryingDataTypes.
        /// </summary>
        public bool VaryAcrossGroups { get; set; }   //VariesAcrossGroups 
        public bool IsInstance { get; set; }   //Instance or Type Parameter
        /// <summary>
        /// Passed as the group argument to both BindingMap.Insert and ReInsert.
        /// </summary>
        public ForgeTypeId ParameterGroup { get; set; } //导入参数时的参数分组
    }
}
