/*
 * Reads and writes typed values kept in Revit extensible storage. Every read finds the schema by
 * its GUID and the storage element by name through GetDataStorage, then goes through ReadField,
 * which returns null when any piece is missing. Every write goes through Write, which makes the
 * schema, the storage element and the entity as needed and passes the entity to a change callback.
 * Objects are turned into text and back through Serialize and Deserialize.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace CommonUtils
{
    /// <summary>
    /// Extensible-storage helpers: one DataStorage element per schema, named after the schema, with
    /// string fields and string-to-string map fields whose values are XmlSerializer XML. Reads
    /// never change the document; writes open their own transaction when none is open.
    /// </summary>
    public static class StorageUtil
    {
        /// <summary>
        /// Of the DataStorage elements with this name, picks the first that carries the schema's
        /// entity, else the first one with the name, else null; for example, two elements named X
        /// where only the second holds the schema gives the second.
        /// </summary>
        public static DataStorage GetDataStorage(string guid, string name, Document doc)
        {
            Guid schemaGuid = new Guid(guid);
            List<DataStorage> storages = new FilteredElementCollector(doc).OfClass(typeof(DataStorage)).Cast<DataStorage>()
                .Where(x => x.Name == name).ToList();
            return storages.FirstOrDefault(x => x.GetEntitySchemaGuids().Contains(schemaGuid)) ?? storages.FirstOrDefault();
        }

        /// <summary>
        /// Gives null when the field, the storage or the text is missing or empty, and also when
        /// the XML does not deserialize as T.
        /// </summary>
        public static T ReadDataFromStringFieldStorage_<T>(string name, string guid, string dataName, Document doc, bool readOnly) where T : class
        {
            string xml = ReadField<string>(name, guid, dataName, doc);
            return string.IsNullOrEmpty(xml) ? null : Deserialize<T>(xml);
        }

        /// <summary>
        /// Precondition: data is not null, since Serialize takes its runtime type; the whole field
        /// text is replaced.
        /// </summary>
        public static bool WriteStringFieldToStorage(string name, string guid, string dataName, object data, Document doc)
        {
            string xml = Serialize(data);
            return Write(name, guid, dataName, typeof(string), doc, entity => entity.Set(dataName, xml));
        }

        public static IDictionary<string, string> ReadDataDictionary_(string name, string guid, string dataName, Document doc, bool readOnly)
        {
            // Never returns null: a missing field or storage gives a new empty dictionary, which
            // is not stored.
            return ReadField<IDictionary<string, string>>(name, guid, dataName, doc) ?? new Dictionary<string, string>();
        }

        public static bool WriteMapFieldToStorage(string name, string guid, string dataName, Dictionary<string, string> data, Document doc)
        {
            // The map is copied and replaces the stored one whole, so stored keys that are not in
            // data are dropped.
            return Write(name, guid, dataName, typeof(IDictionary<string, string>), doc,
                entity => entity.Set<IDictionary<string, string>>(dataName, new Dictionary<string, string>(data)));
        }

        public static bool WriteMapFieldToStorage(string name, string guid, string mapFieldName, string elementKey, object dataStorage, Document doc)
        {
            string xml = Serialize(dataStorage);
            return Write(name, guid, mapFieldName, typeof(IDictionary<string, string>), doc, entity =>
            {
                // Only the entry under elementKey changes; the other keys already in the map are
                // written back unchanged.
                IDictionary<string, string> map = entity.Get<IDictionary<string, string>>(mapFieldName);
                map[elementKey] = xml;
                entity.Set(mapFieldName, map);
            });
        }

        /// <summary>
        /// With create set, a missing value gives a new default object, and missing storage is made.
        /// </summary>
        public static T ReadDataFromDataMapStringStorage_<T>(string name, string guid, string mapFieldName, string key, Document doc, bool create) where T : class, new()
        {
            IDictionary<string, string> map = ReadDataFromDataMapStringStorage_(name, guid, mapFieldName, doc, create);
            if (map != null && map.TryGetValue(key, out string xml))
            {
                return Deserialize<T>(xml);
            }
            // Without create, a missing key or storage gives null; XML that fails to deserialize
            // gives null in either mode.
            return create ? new T() : null;
        }

        public static IDictionary<string, string> ReadDataFromDataMapStringStorage_(string name, string guid, string mapFieldName, Document doc, bool create)
        {
            IDictionary<string, string> map = ReadField<IDictionary<string, string>>(name, guid, mapFieldName, doc);
            if (map == null && create)
            {
                // The empty change still makes the schema, the storage element and the entity, so
                // the next read finds them; the map returned is a fresh empty one, not the stored
                // object.
                Write(name, guid, mapFieldName, typeof(IDictionary<string, string>), doc, entity => { });
                map = new Dictionary<string, string>();
            }
            return map;
        }

        public static bool DeleteDataMapFieldKey(Document doc, string guid, string mapFieldName, string key)
        {
            Schema schema = Schema.Lookup(new Guid(guid));
            // The storage name is the registered schema's name; an unregistered GUID gives a null
            // name, so ReadField returns null and the method returns false without writing.
            IDictionary<string, string> map = ReadField<IDictionary<string, string>>(schema?.SchemaName, guid, mapFieldName, doc);
            // A key that is not in the map also returns false, and nothing is written.
            if (map == null || !map.Remove(key))
            {
                return false;
            }
            return Write(schema.SchemaName, guid, mapFieldName, typeof(IDictionary<string, string>), doc, entity => entity.Set(mapFieldName, map));
        }

        private static T ReadField<T>(string name, string guid, string fieldName, Document doc) where T : class
        {
            Schema schema = Schema.Lookup(new Guid(guid));
            Field field = schema?.GetField(fieldName);
            if (field == null || name == null)
            {
                return null;
            }
            DataStorage storage = GetDataStorage(guid, name, doc);
            Entity entity = storage?.GetEntity(schema);
            if (entity == null || !entity.IsValid())
            {
                return null;
            }
            try
            {
                return entity.Get<T>(field);
            }
            catch
            {
                // A field of another kind under the same name holds no value of this kind.
                return null;
            }
        }

        private static bool Write(string name, string guid, string fieldName, Type fieldType, Document doc, Action<Entity> change)
        {
            // When the caller already has a transaction open, the change joins it and the caller
            // commits; otherwise this method starts and commits its own.
            Transaction transaction = doc.IsModifiable ? null : new Transaction(doc, "Write " + name);
            try
            {
                transaction?.Start();
                Schema schema = GetOrCreateSchema(name, guid, fieldName, fieldType);
                DataStorage storage = GetDataStorage(guid, name, doc);
                if (storage == null)
                {
                    storage = DataStorage.Create(doc);
                    storage.Name = name;
                }
                Entity entity = storage.GetEntity(schema);
                if (entity == null || !entity.IsValid())
                {
                    entity = new Entity(schema);
                }
                change(entity);
                storage.SetEntity(entity);
                transaction?.Commit();
                return true;
            }
            finally
            {
                // If any step throws, the started transaction is disposed without Commit, which
                // rolls it back, and the exception still reaches the caller.
                transaction?.Dispose();
            }
        }

        private static Schema GetOrCreateSchema(string name, string guid, string fieldName, Type fieldType)
        {
            // An existing schema is returned as it is, whatever fields it has, so fieldName and
            // fieldType shape only a schema made here.
            Schema schema = Schema.Lookup(new Guid(guid));
            if (schema != null)
            {
                return schema;
            }
            SchemaBuilder builder = new SchemaBuilder(new Guid(guid));
            builder.SetSchemaName(name);
            if (fieldType == typeof(string))
            {
                // A string fieldType gives a simple field, and any other type gives a
                // string-to-string map.
                builder.AddSimpleField(fieldName, typeof(string));
            }
            else
            {
                builder.AddMapField(fieldName, typeof(string), typeof(string));
            }
            return builder.Finish();
        }

        private static string Serialize(object data)
        {
            XmlSerializer serializer = new XmlSerializer(data.GetType());
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, data);
                return writer.ToString();
            }
        }

        private static T Deserialize<T>(string xml) where T : class
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                using (StringReader reader = new StringReader(xml))
                {
                    return (T)serializer.Deserialize(reader);
                }
            }
            catch
            {
                // Malformed XML, or XML written for another type, gives null instead of an
                // exception.
                return null;
            }
        }
    }
}
