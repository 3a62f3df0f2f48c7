/*
 * Persists a list of element IDs inside the Revit document through extensible storage, on a
 * DataStorage element found by the schema GUID and storage name. SaveSettings opens its own
 * transaction, creates the storage element and schema when absent, and overwrites the stored ID
 * array. Get reads without a transaction and creates nothing, returning an empty list when
 * storage, schema, entity or field is missing, otherwise the stored IDs minus null and invalid
 * ones.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using CommonUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ObvoLia
{
    public class FilterStorageEx
    {
        /// <summary>
        /// Used both for Schema.Lookup and, in string form, to find the DataStorage, so data saved
        /// under another GUID is not found by Get.
        /// </summary>
        public static Guid SchemaGuid = new Guid("ce4217a1-ebd4-4513-9bc5-088e9c5a76a0");
        public static string SchemaName = "ElementFilterSettings";
        public static string DataStorageName = "UserFilterSettings";
        /// <summary>
        /// Same text as the "ElemId" literal used in getSchema, SaveSettings and Get; they must
        /// stay identical for saved data to be read back.
        /// </summary>
        public const string fieldNameElemId = "ElemId";

        /// <summary>
        /// 获取schema过滤器参数
        /// </summary>
        private static Schema myschema
        {
            // Reassigned on every getSchema call, becoming null when the lookup fails and create
            // is false.
            get;
            set;
        }

        /// <summary>
        /// 添加或更新自定义数据存储（DataStorage）中的选中元素 ID 列表
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="elementIds">选中元素 ID 列表</param>
        public static void SaveSettings(Document doc, IList<ElementId> elementIds)
        {
            using (Transaction transaction = new Transaction(doc, "UpdateFilterSettings"))
            {
                transaction.Start();
                // An existing storage element is reused; only when the lookup returns null is a
                // new one created and given DataStorageName.
                DataStorage dataStorage = CommonUtils.StorageUtil.GetDataStorage(SchemaGuid.ToString(), DataStorageName, doc);
                if (dataStorage == null)
                {
                    dataStorage = DataStorage.Create(doc);
                    dataStorage.Name = DataStorageName;
                }
                Schema schema = FilterStorageEx.getSchema(true);
                Entity entity = dataStorage.GetEntity(schema);
                // A storage element without an entity of this schema yields an entity whose Schema
                // is null, so a fresh entity is built.
                if (entity == null || entity.Schema == null)
                {
                    entity = new Entity(schema);
                }
                // The whole array is replaced, not merged: saving {7} over a stored {3, 5} leaves
                // only {7}.
                entity.Set<IList<ElementId>>("ElemId", elementIds);
                // Entity changes are only persisted once written back to the element with
                // SetEntity.
                dataStorage.SetEntity(entity);
                transaction.Commit();
            }
        }

        /// <summary>
        /// 从doc的自定义数据存储获取ElementIds
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static IList<ElementId> Get(Document doc)
        {
            DataStorage dataStorage = CommonUtils.StorageUtil.GetDataStorage(SchemaGuid.ToString(), DataStorageName, doc);
            if (dataStorage == null)
            {
                return new List<ElementId>();
            }
            // Lookup is used instead of getSchema so reading never registers the schema.
            Schema schema = Schema.Lookup(FilterStorageEx.SchemaGuid);
            IList<ElementId> result;
            if (schema == null)
            {
                result = new List<ElementId>();
            }
            else
            {
                Entity entity = dataStorage.GetEntity(schema);
                if (entity == null || entity.Schema == null)
                {
                    result = new List<ElementId>();
                }
                else
                {
                    IList<ElementId> list = entity.Get<IList<ElementId>>("ElemId");
                    if (list == null)
                    {
                        result = new List<ElementId>();
                    }
                    else
                    {
                        // Only null and InvalidElementId entries are dropped: stored {101,
                        // Invalid, 205} returns {101, 205}, and IDs of elements no longer in the
                        // document are kept.
                        list = (from el in (from el in list
                                            where el != null
                                            select el)
                                where el != ElementId.InvalidElementId
                                select el).ToList<ElementId>();
                        result = list;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 获取FilterSelectorStorage模式schema
        /// </summary>
        /// <param name="create"></param>
        /// <returns></returns>
        private static Schema getSchema(bool create = false)
        {
            Schema result;
            FilterStorageEx.myschema = Schema.Lookup(FilterStorageEx.SchemaGuid);
            if (FilterStorageEx.myschema != null)
            {
                result = FilterStorageEx.myschema;
            }
            else
            {
                if (!create)
                {
                    result = null;
                }
                else
                {
                    // Builds the schema with a single ElementId array field; Finish registers it
                    // so later Lookup calls find it.
                    SchemaBuilder schemaBuilder = new SchemaBuilder(FilterStorageEx.SchemaGuid);
                    schemaBuilder.SetSchemaName("ElementFilterSettings");
                    schemaBuilder.AddArrayField("ElemId", typeof(ElementId));
                    FilterStorageEx.myschema = schemaBuilder.Finish();
                    result = FilterStorageEx.myschema;
                }
            }
            return result;
        }
    }
}
