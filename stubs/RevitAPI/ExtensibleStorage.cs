// Stand-in of the Revit API (RevitAPI.dll): extensible storage - schemas, fields, entities, data storage.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
	/// <summary>What AddSimpleField, AddArrayField and AddMapField give back.</summary>
	public class FieldBuilder { }

	public enum ContainerType { Simple = 0, Array = 1, Map = 2 }

	public class Field
	{
		internal Field(Schema schema, string name, ContainerType container, Type valueType, Type keyType)
		{ Schema = schema; FieldName = name; ContainerType = container; ValueType = valueType; KeyType = keyType; }
		public Schema Schema { get; }
		public string FieldName { get; }
		public ContainerType ContainerType { get; }
		public Type ValueType { get; }
		public Type KeyType { get; }
	}

	public class Schema
	{
		private static readonly Dictionary<Guid, Schema> Registry = new Dictionary<Guid, Schema>();
		internal readonly List<Field> Fields = new List<Field>();

		internal Schema(Guid guid, string name) { GUID = guid; SchemaName = name; }

		public Guid GUID { get; }
		public string SchemaName { get; }
		public string VendorId { get; internal set; } = "";

		public static Schema Lookup(Guid guid) { lock (Registry) return Registry.TryGetValue(guid, out Schema s) ? s : null; }
		public static IList<Schema> ListSchemas() { lock (Registry) return Registry.Values.ToList(); }

		internal static Schema Register(Schema s)
		{
			lock (Registry)
			{
				if (Registry.TryGetValue(s.GUID, out Schema old)) return old;
				Registry[s.GUID] = s;
				return s;
			}
		}

		public Field GetField(string name) => Fields.FirstOrDefault(f => f.FieldName == name);
	}


	public class SchemaBuilder
	{
		private readonly Guid guid;
		private string name = "";
		private readonly List<(string Name, ContainerType Container, Type Value, Type Key)> fields = new List<(string, ContainerType, Type, Type)>();

		public SchemaBuilder(Guid guid) { this.guid = guid; }

		/// <summary>
		/// The name is stored without any check in this stub, unlike Revit, whose SchemaBuilder
		/// throws for a name it does not accept as a schema name.
		/// </summary>
		public SchemaBuilder SetSchemaName(string schemaName) { name = schemaName; return this; }

		private FieldBuilder Add(string fieldName, ContainerType c, Type value, Type key)
		{
			if (fields.Any(f => f.Name == fieldName)) throw new Exceptions.ArgumentException("A field with this name already exists.");
			fields.Add((fieldName, c, value, key));
			return new FieldBuilder();
		}

		/// <summary>
		/// Each of these returns an empty FieldBuilder in this stub. Revit's FieldBuilder can set a
		/// field's documentation, units and subschema, and none of that exists here.
		/// </summary>
		public FieldBuilder AddSimpleField(string fieldName, Type fieldType) => Add(fieldName, ContainerType.Simple, fieldType, null);
		public FieldBuilder AddArrayField(string fieldName, Type fieldType) => Add(fieldName, ContainerType.Array, fieldType, null);
		public FieldBuilder AddMapField(string fieldName, Type keyType, Type valueType) => Add(fieldName, ContainerType.Map, valueType, keyType);

		public Schema Finish()
		{
			Schema s = new Schema(guid, name);
			foreach (var f in fields) s.Fields.Add(new Field(s, f.Name, f.Container, f.Value, f.Key));
			return Schema.Register(s);
		}
	}

	public class Entity
	{
		internal readonly Dictionary<string, object> Data = new Dictionary<string, object>();

		public Entity() { }
		public Entity(Schema schema) { Schema = schema; }
		public Entity(Guid schemaGuid) { Schema = Schema.Lookup(schemaGuid); }

		public Schema Schema { get; private set; }
		public Guid SchemaGUID => Schema?.GUID ?? Guid.Empty;
		public bool IsValid() => Schema != null;

		internal Entity Copy()
		{
			Entity e = new Entity(Schema);
			foreach (var kv in Data) e.Data[kv.Key] = CopyValue(kv.Value);
			return e;
		}

		private static object CopyValue(object v)
		{
			if (v is IDictionary<string, string> map) return new Dictionary<string, string>(map);
			if (v is IList<ElementId> ids) return new List<ElementId>(ids);
			if (v is IList<string> strings) return new List<string>(strings);
			if (v is IList<int> ints) return new List<int>(ints);
			return v;
		}

		private Field Find(string name)
		{
			Field f = Schema?.GetField(name);
			if (f == null) throw new Exceptions.ArgumentException("The field '" + name + "' is not in the entity's schema.");
			return f;
		}

		private void Check<T>(Field f)
		{
			Type t = typeof(T);
			bool ok = f.ContainerType == ContainerType.Simple ? t == f.ValueType
				: f.ContainerType == ContainerType.Array ? typeof(IList<>).MakeGenericType(f.ValueType).IsAssignableFrom(t) || t == typeof(IList<>).MakeGenericType(f.ValueType)
				: t == typeof(IDictionary<,>).MakeGenericType(f.KeyType, f.ValueType) || typeof(IDictionary<,>).MakeGenericType(f.KeyType, f.ValueType).IsAssignableFrom(t);
			if (!ok) throw new Exceptions.InvalidOperationException("The type does not match the field '" + f.FieldName + "'.");
		}

		public T Get<T>(string fieldName) => Get<T>(Find(fieldName));

		public T Get<T>(Field field)
		{
			if (field == null) throw new Exceptions.ArgumentException("The field is null.");
			Check<T>(field);
			if (Data.TryGetValue(field.FieldName, out object v)) return (T)CopyValue(v);
			if (field.ContainerType == ContainerType.Map) return (T)(object)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(field.KeyType, field.ValueType));
			if (field.ContainerType == ContainerType.Array) return (T)(object)Activator.CreateInstance(typeof(List<>).MakeGenericType(field.ValueType));
			if (typeof(T) == typeof(string)) return (T)(object)"";
			if (typeof(T) == typeof(ElementId)) return (T)(object)ElementId.InvalidElementId;
			return default(T);
		}

		public void Set<T>(string fieldName, T value) => Set(Find(fieldName), value);

		public void Set<T>(Field field, T value)
		{
			if (field == null) throw new Exceptions.ArgumentException("The field is null.");
			Check<T>(field);
			Data[field.FieldName] = CopyValue(value);
		}

		public void Clear(string fieldName) => Data.Remove(fieldName);
	}

	public class DataStorage : Element
	{
		public static DataStorage Create(Document document) => document.Add(new DataStorage());
	}
}
