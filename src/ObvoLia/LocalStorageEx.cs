/*
 * Stores short string values on single elements through an extensible-storage schema identified by
 * a GUID from StringLookup. GetSchema finds that schema or, when asked to create, builds it with
 * six string fields. GetEntity returns the element's entity or a new one. Set writes a value
 * together with the element's UniqueId, and Get returns a value only while that stored UniqueId
 * still matches, so data copied along with an element is ignored.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using System.Windows.Controls;
using Document = Autodesk.Revit.DB.Document;
using Element = Autodesk.Revit.DB.Element;

namespace ObvoLia
{
	public class LocalStorageEx
	{
		internal readonly string storageKey = StringLookup.crr(73941);

		public const string fieldNameElemId = "ElemId";

		public const string fldNameRefPriSysNo1 = "SysNo1";

		public const string fldNameRefPriSysNo2 = "SysNo2";

		public const string fldNameRefCompOccNo = "CompOcc";

		public const string fldNameRefCompTypeNo1 = "CompNo1";

		public const string fldNameRefCompTypeNo2 = "CompNo2";

		/// <summary>
		/// Static, so every instance looks up and creates the same schema.
		/// </summary>
		private static Guid schemaGuid = new Guid(StringLookup.crr(73864));

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Schema schema;

		private Schema StorageSchema
		{
			get
			{
				return schema;
			}
			set
			{
				schema = value;
			}
		}

		/// <summary>
		/// Runs inside a SubTransaction, so the caller must already have an open Transaction on the
		/// element's document. Each write also stores the element's UniqueId next to the value; an
		/// entity stamped with another element's UniqueId (carried over by a copy) is replaced by
		/// an empty one first, so none of its values become this element's.
		/// </summary>
		public void Set(Element element, string fieldName, string value)
		{
			using (SubTransaction subTransaction = new SubTransaction(element.Document))
			{
				subTransaction.Start();
				Entity entity = GetEntity(element, create: true);
				Field field = StorageSchema.GetField(fieldName);
				Field uniqueIdField = StorageSchema.GetField(StringLookup.crr(74513));
				if (entity.Get<string>(uniqueIdField) != element.UniqueId)
				{
					entity = new Entity(StorageSchema);
				}
				entity.Set(field, value);
				entity.Set(uniqueIdField, element.UniqueId);
				// SetEntity replaces the element's entity for this schema. Values written earlier
				// in other fields survive only when the existing entity was reused above.
				element.SetEntity(entity);
				subTransaction.Commit();
			}
		}

		public bool Get(Element element, string fieldName, out string value)
		{
			value = string.Empty;
			// Reading needs no transaction and never creates the schema, so a document without the
			// schema returns false.
			if (element == null || !element.IsValidObject)
			{
				return false;
			}
			Entity entity = GetEntity(element, create: false);
			if (entity == null)
			{
				return false;
			}
			Field uniqueIdField = StorageSchema.GetField(StringLookup.crr(74513));
			if (uniqueIdField == null)
			{
				return false;
			}
			string storedUniqueId = entity.Get<string>(uniqueIdField);
			if (element.UniqueId != storedUniqueId)
			{
				return false;
			}
			Field field = StorageSchema.GetField(fieldName);
			try
			{
				value = entity.Get<string>(field);
			}
			catch
			{
			}
			// A missing value, an empty one and a read that threw all leave value empty and are
			// reported the same way, as false.
			return !string.IsNullOrEmpty(value);
		}

		private Entity GetEntity(Element element, bool create)
		{
			StorageSchema = GetSchema(create);
			if (StorageSchema != null)
			{
				Entity entity = element.GetEntity(StorageSchema);
				// An invalid entity is treated like no entity at all: null when reading and a
				// fresh empty entity when writing.
				if (entity != null && entity.IsValid())
				{
					return entity;
				}
				if (create)
				{
					return new Entity(StorageSchema);
				}
			}
			return null;
		}

		private Schema GetSchema(bool create)
		{
			StorageSchema = Schema.Lookup(schemaGuid);
			if (StorageSchema == null)
			{
				if (!create)
				{
					return null;
				}
				SchemaBuilder schemaBuilder = new SchemaBuilder(schemaGuid);
				schemaBuilder.SetSchemaName(StringLookup.crr(74518));
				// Set and Get read the element's UniqueId from this first field. The builder runs
				// only when Lookup finds no schema for the GUID, so changing the fields here does
				// not alter a schema that is already registered.
				schemaBuilder.AddSimpleField(StringLookup.crr(74513), typeof(string));
				schemaBuilder.AddSimpleField(StringLookup.crr(74559), typeof(string));
				schemaBuilder.AddSimpleField(StringLookup.crr(74548), typeof(string));
				schemaBuilder.AddSimpleField(StringLookup.crr(73933), typeof(string));
				schemaBuilder.AddSimpleField(StringLookup.crr(73925), typeof(string));
				schemaBuilder.AddSimpleField(StringLookup.crr(73949), typeof(string));
				StorageSchema = schemaBuilder.Finish();
			}
			return StorageSchema;
		}
	}
}
