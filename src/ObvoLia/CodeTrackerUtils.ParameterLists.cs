/*
 * Builds lists of ParameterData entries describing which Revit parameters can be offered for a
 * category, a parameter filter element or a set of element types, and finds the filterable model
 * categories that accept given parameters. The instance-based entry points sample one element of a
 * category, and sometimes its type, and pass each through GetParameters(List, Element), which keys
 * shared parameters by GUID text and built-in ones by integer text. When the document holds no
 * matching element, they return generic string parameter sets instead. Most results come back
 * sorted by name. The category lookups read the excludedCategoryIds set kept elsewhere in this
 * class.
 */
using System;
using System.Collections.Generic;
using System.Linq;

#region Revit附加组件库的命名空间
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
#endregion

namespace ObvoLia
{
    public static partial class CodeTrackerUtils
    {
        /// <summary>
        /// 自定义参数管理器
        /// </summary>
        /// <returns></returns>
        public static List<ParameterData> GetParameters(Document Doc, int value)
        {
            List<ParameterData> parames = new List<ParameterData>();
            List<BuiltInCategory> builtInCategories = new List<BuiltInCategory>();
            // A value below -1 is read as a BuiltInCategory number. Anything else, including -1,
            // is looked up as the id of a parameter filter element.
            if (value < -1)
            {
                // TryParse accepts numeric text for any integer, so a number with no named member
                // still parses; only the IsDefined check below rejects it.
                if (Enum.TryParse(value.ToString(), true, out BuiltInCategory builtInCategory))
                {
                    if (Enum.IsDefined(typeof(BuiltInCategory), builtInCategory))
                    {
                        builtInCategories.Add(builtInCategory);
                    }
                }
            }
            else
            {
                ParameterFilterElement element = Doc.GetElement(new ElementId(value)) as ParameterFilterElement;
                if (element != null)
                {
                    ICollection<ElementId> categories = element.GetCategories();
                    // Categories the filter holds that cannot be filtered are dropped before each
                    // id's integer value is cast to a BuiltInCategory.
                    ICollection<ElementId> filterCategories = ParameterFilterUtilities.RemoveUnfilterableCategories(categories);
                    foreach (var item in filterCategories)
                    {
                        BuiltInCategory builtInCategory = (BuiltInCategory)item.IntegerValue;
                        builtInCategories.Add(builtInCategory);
                    }
                }
                else
                {
                    // When the value names no filter element, the result is default string,
                    // instance string and text-typed shared parameters bound in the document,
                    // sorted by name, with no per-category scan and no merging.
                    List<ParameterData> dataList = GetSharedParameterData(Doc, Doc.ParameterBindings, SpecTypeId.String.Text);
                    parames.AddRange(GetDefaultStringParameters());
                    parames.AddRange(GetInstanceStringParameters());
                    parames.AddRange(dataList);
                    parames = parames.OrderBy(param => param.Name).ToList();
                    return parames;
                }
            }

            // Each category is scanned on its own, so a parameter found in several categories is
            // listed once per category until the next step merges them.
            foreach (var item in builtInCategories)
            {
                List<ParameterData> dataList = GetCategoryParameters(Doc, item);
                parames.AddRange(dataList);
            }
            // Entries are merged by display name, keeping the one from the earliest category in
            // the list. For example, if walls and doors both yield "Mark", the walls entry
            // survives. The final order is by key text, not by name.
            parames = parames.GroupBy(data => data.Name).Select(g => g.First()).OrderBy(param => param.ParameterKey).ToList();
            return parames;
        }

        /// <summary>
        /// Key值去重
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="bic"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private static List<ParameterData> DeduplicateParameterData(Document doc, List<BuiltInCategory> bic, List<ParameterData> data)
        {
            Guid guid = new Guid();
            IEnumerable<ElementId> builtInCategory = bic.Select(x => new ElementId(x)).Distinct();
            // Grouping keeps the first occurrence of each key in the incoming order, and the
            // stable name sort after it leaves equal names in that order.
            data = data.GroupBy(item => item.ParameterKey).Select(g => g.First()).OrderBy(item => item.Name).ToList();
            List<ElementId> parameterIds = new List<ElementId>();
            // The body ends in a return, so this loop runs once.
            while (true)
            {
                foreach (var item in data)
                {
                    if (ParseValue(item.ParameterKey, out object keys))
                    {
                        if (keys is Guid)
                        {
                            guid = (Guid)keys;
                            SharedParameterElement sharedParameter = SharedParameterElement.Lookup(doc, guid);
                            parameterIds.Add(sharedParameter.Id);
                        }
                        else if (keys is ElementId id)
                        {
                            parameterIds.Add(id);
                        }
                    }
                }
                parameterIds = parameterIds.Distinct().ToList();
                List<ParameterData> items = new List<ParameterData>();
                List<string> seenKeys = new List<string>();
                // Over the already grouped list, this pass keeps the first entry per key again,
                // and the result is ordered by key text.
                foreach (var item in data)
                {
                    if (seenKeys.Contains(item.ParameterKey)) continue;
                    items.Add(item);
                    seenKeys.Add(item.ParameterKey);
                }
                return items.OrderBy(item => item.ParameterKey).ToList();
            }
        }

        private static List<ParameterData> GetCategoryParameters(Document doc, BuiltInCategory builtInCategory)
        {
            // Gathers the parameters of one sample instance of the category plus its type, or
            // falls back to the generic string sets when the document has no instance of it.
            List<ParameterData> parameters = new List<ParameterData>();
            FilteredElementCollector collector =
                new FilteredElementCollector(doc).WhereElementIsNotElementType().OfCategoryId(new ElementId(builtInCategory));
            // Every path through the body returns, so the loop runs once.
            while (true)
            {
                if (!collector.Any())
                {
                    parameters.AddRange(GetDefaultStringParameters());
                    parameters.AddRange(GetInstanceStringParameters());
                    parameters = parameters.OrderBy(param => param.Name).ToList();
                    return parameters;
                }
                Element element = null;
                // For doors and windows a hosted instance is preferred as the sample. If none has
                // a host, the first instance is used anyway.
                if (builtInCategory == BuiltInCategory.OST_Doors || builtInCategory == BuiltInCategory.OST_Windows)
                {
                    IEnumerable<FamilyInstance> familyInstances = collector.Where(e => e is FamilyInstance).Cast<FamilyInstance>().Where(x => x.Host != null);
                    if (familyInstances.Any())
                        element = familyInstances.First();
                    else
                    {
                        element = collector.FirstElement();
                    }
                }
                else
                {
                    element = collector.FirstElement();
                }
                GetParameters(parameters, element);

                // When the lookup yields no ElementType, the cast gives null and the call below
                // adds nothing.
                ElementType elementType = doc.GetElement(element.GetTypeId()) as ElementType;
                GetParameters(parameters, elementType);

                {
                    // 族与类型
                    AddTypeParameter();
                    // 族与类型
                    AddFamilyParameter();
                }

                void AddTypeParameter()
                {
                    // The type and family name entries are added only when the sample did not
                    // already supply them. They are matched by key text equal to the built-in
                    // parameter's integer value, the same form GetParameters gives built-in keys.
                    int key = (int)BuiltInParameter.ELEM_TYPE_PARAM;
                    if (!parameters.Where(data => data.ParameterKey == key.ToString()).Any())
                    {
                        ParameterData data = GetBuiltInData((BuiltInParameter)key, false, SpecTypeId.String.Text);
                        parameters.Add(data);
                    }
                }
                void AddFamilyParameter()
                {
                    int key = (int)BuiltInParameter.ELEM_FAMILY_PARAM;
                    if (!parameters.Where(data => data.ParameterKey == key.ToString()).Any())
                    {
                        ParameterData data = GetBuiltInData((BuiltInParameter)key, false, SpecTypeId.String.Text);
                        parameters.Add(data);
                    }
                }
                // Unlike the empty case, this list is left in element order.
                // GetParameters(Document, int) sorts the merged result by key.
                return parameters;
            }
        }

        public static List<ParameterData> GetTypeParameters(Document Doc, BuiltInCategory bic, ForgeTypeId typeId)
        {
            // Collects the writable parameters whose data type equals typeId across every element
            // type in one category, listing each parameter id once.
            List<ParameterData> parames = new List<ParameterData>();
            FilteredElementCollector collector = new FilteredElementCollector(Doc)
                .WhereElementIsElementType()
                .OfCategoryId(new ElementId(bic));
            // With no types, only the default string set is returned, without the instance string
            // set that the instance scans add.
            if (!collector.Any())
            {
                parames.AddRange(GetDefaultStringParameters());
                parames = parames.OrderBy(param => param.Name).ToList();
                return parames;
            }
            List<ElementId> parameterIds = new List<ElementId>();
            foreach (ElementType item in collector)
            {
                if (item == null) continue;

                // 仅查找指定数据类型的参数
                IEnumerable<Parameter> parameters = item.GetOrderedParameters().Where(x => x.Definition.GetDataType() == typeId);
                foreach (Parameter param in parameters)
                {
                    // Read-only parameters are never recorded in parameterIds, so they are tested
                    // again on each later type and skipped again.
                    if (parameterIds.Contains(param.Id))
                    {
                        continue;
                    }

                    // 仅查找非只读参数
                    if (param.IsReadOnly) continue;
                    // A parameter with a positive id that does not resolve to a
                    // SharedParameterElement is recorded so later types skip it at once, and it is
                    // never listed.
                    if (param.Id.IntegerValue > 0)
                    {
                        Element element = Doc.GetElement(param.Id);
                        if (!(element is SharedParameterElement))
                        {
                            parameterIds.Add(param.Id);
                            continue;
                        }
                    }
                    // Entries here are keyed by the parameter's element id, so a shared parameter
                    // gets its id rather than the GUID key that GetParameters(List, Element) and
                    // the list overload below use.
                    var data = new ParameterData()
                    {
                        Name = param.Definition.Name,
                        ParameterKey = param.Id.ToString(),
                        Instance = false,
                        ParameterType = param.Definition.GetDataType()
                    };
                    parames.Add(data);
                    parameterIds.Add(param.Id);
                }
            }
            return parames.OrderBy(param => param.Name).ToList();
        }

        public static List<ParameterData> GetTypeParameters(Document Doc, List<BuiltInCategory> bics, ForgeTypeId typeId)
        {
            // This works like the single-category overload over several categories, but builds
            // keys the way GetParameters(List, Element) does.
            List<ParameterData> parames = new List<ParameterData>();
            ElementMulticategoryFilter filter = new ElementMulticategoryFilter(bics);
            FilteredElementCollector collector = new FilteredElementCollector(Doc)
                .WhereElementIsElementType()
                .WherePasses(filter);
            if (!collector.Any())
            {
                parames.AddRange(GetDefaultStringParameters());
                parames = parames.OrderBy(param => param.Name).ToList();
                return parames;
            }
            List<ElementId> parameterIds = new List<ElementId>();
            foreach (ElementType item in collector)
            {
                if (item == null) continue;

                // 仅查找指定数据类型的参数
                IEnumerable<Parameter> parameters = item.GetOrderedParameters().Where(x => x.Definition.GetDataType() == typeId);
                foreach (Parameter param in parameters)
                {
                    if (parameterIds.Contains(param.Id))
                    {
                        continue;
                    }

                    // 仅查找非只读参数
                    if (param.IsReadOnly) continue;

                    // Shared parameters are keyed by GUID text and built-in ones by integer text.
                    // A positive id that is not shared leaves the name empty, so the check below
                    // skips it without recording it.
                    string name = "";
                    if (param.Id.IntegerValue > 0)
                    {
                        SharedParameterElement sharedParameter = Doc.GetElement(param.Id) as SharedParameterElement;
                        if (sharedParameter != null)
                        {
                            name = sharedParameter.GuidValue.ToString();
                        }
                    }
                    else
                    {
                        name = param.Id.IntegerValue.ToString();
                    }

                    if (string.IsNullOrEmpty(name)) continue;

                    var data = new ParameterData()
                    {
                        Name = param.Definition.Name,
                        ParameterKey = name,
                        Instance = false,
                        ParameterType = param.Definition.GetDataType()
                    };
                    parames.Add(data);
                    parameterIds.Add(param.Id);
                }
            }
            return parames.OrderBy(param => param.Name).ToList();
        }

        /// <summary>
        /// 自定义参数管理器
        /// </summary>
        /// <returns></returns>
        public static List<ParameterData> GetParameters(Document Doc, List<BuiltInCategory> bics)
        {
            List<ParameterData> parames = new List<ParameterData>();
            ElementMulticategoryFilter filter = new ElementMulticategoryFilter(bics);
            FilteredElementCollector collector = new FilteredElementCollector(Doc)
                    .WhereElementIsNotElementType()
                    .WherePasses(filter);
            if (!collector.Any())
            {
                parames.AddRange(GetDefaultStringParameters());
                parames.AddRange(GetInstanceStringParameters());
                parames = parames.OrderBy(param => param.Name).ToList();
                return parames;
            }
            // Only the first instance found across all listed categories is sampled, so parameters
            // that exist only on the other categories are not found.
            Element element = collector.FirstElement();
            GetParameters(parames, element);

            ElementType elementType = Doc.GetElement(element.GetTypeId()) as ElementType;
            // Type parameters are appended after the instance ones with no merging, so the same
            // name can appear in both sets.
            GetParameters(parames, elementType);

            // 添加族名称及类型名称
            ParameterData pd = GetBuiltInData(BuiltInParameter.ELEM_TYPE_PARAM, false, SpecTypeId.String.Text);
            // These checks use the key that GetBuiltInData produces, so an entry the sample
            // already supplied is not added twice.
            if (!parames.Any(data => data.ParameterKey == pd.ParameterKey)) parames.Add(pd);
            ParameterData pt = GetBuiltInData(BuiltInParameter.ELEM_FAMILY_PARAM, false, SpecTypeId.String.Text);
            if (!parames.Any(data => data.ParameterKey == pt.ParameterKey)) parames.Add(pt);
            parames = parames.OrderBy(param => param.Name).ToList();
            return parames;
        }

        public static void GetParameters(List<ParameterData> data, Element elem)
        {
            // A null element adds nothing, which lets callers pass a type lookup that found no
            // ElementType.
            if (elem == null) return;
            IList<Parameter> parameters = elem.GetOrderedParameters();
            foreach (Parameter parameter in parameters)
            {
                string key;
                // A positive id marks a non-built-in parameter. Only shared ones are kept, keyed
                // by GUID text, and any other such parameter is skipped.
                if (parameter.Id.IntegerValue > 0)
                {
                    SharedParameterElement sharedParameter = elem.Document.GetElement(parameter.Id) as SharedParameterElement;
                    if (sharedParameter == null) continue;
                    key = sharedParameter.GuidValue.ToString();
                }
                else
                {
                    key = parameter.Id.IntegerValue.ToString();
                    // A built-in parameter that is not text is kept only when it has a display
                    // string. Text parameters are kept even when empty.
                    if (parameter.Definition.GetDataType() != SpecTypeId.String.Text)
                    {
                        if (parameter.AsValueString() == null) continue;
                    }
                }
                // Parameters whose names start with this prefix are left out, whatever their key.
                if (parameter.Definition.Name.StartsWith("内置"))
                {
                    continue;
                }
                var item = new ParameterData();
                item.Name = parameter.Definition.Name;
                item.ParameterKey = key;
                // Instance is true for any element that is not an ElementType.
                item.Instance = (elem is ElementType) ? false : true;
                item.ParameterType = parameter.Definition.GetDataType();
                // Entries are appended without checking for duplicates; the callers merge or leave
                // them.
                data.Add(item);
            }
        }

        /// <summary>
        /// 获取所有可过滤的类别
        /// </summary>
        /// <param name="doc">当前文档</param>
        /// <param name="idParameter">参数ID</param>
        /// <returns></returns>
        public static List<ElementId> GetAllFilterableCategories(Document doc, ElementId idParameter)
        {
            List<ElementId> GetAllFilterableCategories = new List<ElementId>();
            // An invalid parameter id starts the list with three fixed categories, and the scan
            // below still runs with that id; Distinct drops a category the scan adds again.
            if (idParameter == ElementId.InvalidElementId)
            {
                GetAllFilterableCategories = new List<ElementId>
                {
                    new ElementId(BuiltInCategory.OST_Walls),
                    new ElementId(BuiltInCategory.OST_ElectricalFixtures),
                    new ElementId(BuiltInCategory.OST_DuctTerminal),
                };
            }
            // Every filterable category is a candidate. Those not present in the document, those
            // that are not model categories and those in excludedCategoryIds are skipped.
            ICollection<ElementId> categories = ParameterFilterUtilities.GetAllFilterableCategories();
            foreach (var item in categories)
            {
                Category category = Category.GetCategory(doc, item);
                if (category == null) continue;

                // 排除掉非模型类别
                if (category.CategoryType != CategoryType.Model)
                {
                    continue;
                }

                // 排除掉属于项目系统的类别
                if (excludedCategoryIds.Contains(item))
                {
                    continue;
                }
                // 通过Enumerable扩展方法来检查该元素在集合中是否至少存在一个满足给定条件的元素
                ICollection<ElementId> c = new List<ElementId>() { item };
                IList<ElementId> p = new List<ElementId>() { idParameter };
                // GetInapplicableParameters returns the parameters in p that cannot filter the
                // categories in c. An empty result means the one parameter applies to this
                // category, so the category is kept.
                if (!ParameterFilterUtilities.GetInapplicableParameters(doc, c, p).Any())
                {
                    GetAllFilterableCategories.Add(item); // 存储类别
                }
            }
            // Distinct also removes a fixed category that the scan added a second time.
            return GetAllFilterableCategories.Distinct().ToList();
        }

        /// <summary>
        /// 获取所有可过滤的类别
        /// </summary>
        /// <param name="doc">当前文档</param>
        /// <param name="idParameters">参数ID</param>
        /// <returns></returns>
        public static List<ElementId> GetAllFilterableCategories(Document doc, List<ElementId> idParameters)
        {
            // The result is a union: a category is kept if any one of the listed parameters
            // applies to it, not only if all do. An empty parameter list gives an empty result.
            List<ElementId> GetAllFilterableCategories = new List<ElementId>();

            foreach (var idParameter in idParameters)
            {
                // Each invalid id adds the three fixed categories again, and the Distinct at the
                // end removes the repeats.
                if (idParameter == ElementId.InvalidElementId)
                {
                    GetAllFilterableCategories.Add(new ElementId(BuiltInCategory.OST_Walls));
                    GetAllFilterableCategories.Add(new ElementId(BuiltInCategory.OST_ElectricalFixtures));
                    GetAllFilterableCategories.Add(new ElementId(BuiltInCategory.OST_DuctTerminal));
                }
                // The filterable category set is fetched again for each parameter, so the scan
                // costs one full pass per id.
                ICollection<ElementId> categories = ParameterFilterUtilities.GetAllFilterableCategories();
                foreach (var item in categories)
                {
                    Category category = Category.GetCategory(doc, item);
                    if (category == null) continue;

                    // 排除掉非模型类别
                    if (category.CategoryType != CategoryType.Model)
                    {
                        continue;
                    }

                    // 排除掉属于项目系统的类别
                    if (excludedCategoryIds.Contains(item))
                    {
                        continue;
                    }
                    // 通过Enumerable扩展方法来检查该元素在集合中是否至少存在一个满足给定条件的元素
                    ICollection<ElementId> c = new List<ElementId>() { item };
                    IList<ElementId> p = new List<ElementId>() { idParameter };
                    if (!ParameterFilterUtilities.GetInapplicableParameters(doc, c, p).Any())
                    {
                        GetAllFilterableCategories.Add(item); // 存储类别
                        // The category name goes to debug output once for each parameter that
                        // accepts it, so it can print several times.
                        System.Diagnostics.Debug.WriteLine(category.Name);
                    }
                }
            }
            return GetAllFilterableCategories.Distinct().ToList();
        }

        /// <summary>
        /// 对编码数据进行排序
        /// </summary>
        /// <param name="data">需要排序的编码数据</param>
        /// <returns>排序后的编码数据</returns>
        public static List<CodeStructure> SortData(IEnumerable<CodeStructure> data)
        {
            // The comparer decides the UINumber order. OrderBy is stable, so equal numbers keep
            // their input order, and a new list is returned while the input is left unchanged.
            return data.OrderBy(x => x.UINumber, new SortByStringComparer()).ToList();
        }
    }
}
