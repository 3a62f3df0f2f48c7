// Stand-in of the Revit API (RevitAPI.dll): the model file. Revit's .rvt is binary; this stand-in
// keeps a model as XML that a person can write by hand, and writes the whole state back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace Autodesk.Revit.DB
{
	internal static class ModelFile
	{
		private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		private static Type ClassOf(string name)
		{
			Type t = typeof(Element).Assembly.GetTypes().FirstOrDefault(x => x.Name == name && typeof(Element).IsAssignableFrom(x));
			return t ?? throw new FormatException("Unknown element class '" + name + "' in the model file.");
		}

		private static long ParseCategory(string s) =>
			long.TryParse(s, out long v) ? v : (long)(BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), s);

		private static string KeyOf(XElement p)
		{
			if (p.Attribute("key") != null) return (string)p.Attribute("key");
			if (p.Attribute("bip") != null)
			{
				string b = (string)p.Attribute("bip");
				return "b:" + (int.TryParse(b, out int v) ? v : (int)(BuiltInParameter)Enum.Parse(typeof(BuiltInParameter), b));
			}
			if (p.Attribute("guid") != null) return "g:" + new Guid((string)p.Attribute("guid"));
			return "n:" + (string)p.Attribute("name");
		}

		private static object Parse(StorageType t, string s)
		{
			switch (t)
			{
				case StorageType.Integer: return int.Parse(s, Inv);
				case StorageType.Double: return double.Parse(s, Inv);
				case StorageType.ElementId: return new ElementId(long.Parse(s, Inv));
				default: return s;
			}
		}

		private static string Format(object v) =>
			v is double d ? d.ToString("R", Inv) : v is IFormattable f ? f.ToString(null, Inv) : v?.ToString() ?? "";

		/// <summary>
		/// Revit opens a model from its binary file; this loads the XML form instead. Schemas are
		/// registered first so that ReadEntity can look up each entity's fields. Elements come
		/// next, and parameter bindings last, because they fetch the shared parameter elements
		/// already inserted.
		/// </summary>
		public static Document Read(Application app, string path)
		{
			XElement root = XDocument.Load(path).Root;
			Document doc = new Document(app)
			{
				Title = (string)root.Attribute("title") ?? System.IO.Path.GetFileNameWithoutExtension(path),
				IsFamilyDocument = (bool?)root.Attribute("family") ?? false,
				PathName = System.IO.Path.GetFullPath(path),
			};
			foreach (XElement s in root.Elements("Schema"))
			{
				SchemaBuilder sb = new SchemaBuilder(new Guid((string)s.Attribute("guid")));
				sb.SetSchemaName((string)s.Attribute("name"));
				foreach (XElement f in s.Elements("Field"))
				{
					Type value = Type.GetType((string)f.Attribute("value"));
					string container = (string)f.Attribute("container");
					if (container == "Map") sb.AddMapField((string)f.Attribute("name"), Type.GetType((string)f.Attribute("key")), value);
					else if (container == "Array") sb.AddArrayField((string)f.Attribute("name"), value);
					else sb.AddSimpleField((string)f.Attribute("name"), value);
				}
				sb.Finish();
			}
			foreach (XElement x in root.Elements("Element"))
			{
				Element e = (Element)Activator.CreateInstance(ClassOf((string)x.Attribute("class")), true);
				e.Id = new ElementId(long.Parse((string)x.Attribute("id")));
				e.SetNameQuietly((string)x.Attribute("name"));
				if (x.Attribute("category") != null) e.CategoryId = new ElementId(ParseCategory((string)x.Attribute("category")));
				if (x.Attribute("type") != null) e.TypeElementId = new ElementId(long.Parse((string)x.Attribute("type")));
				if (x.Attribute("level") != null) e.LevelElementId = new ElementId(long.Parse((string)x.Attribute("level")));
				if (x.Attribute("host") != null) e.HostElementId = new ElementId(long.Parse((string)x.Attribute("host")));
				if (e is ElementType et) et.FamilyName = (string)x.Attribute("family") ?? "";
				foreach (XElement p in x.Elements("Param"))
				{
					StorageType t = (StorageType)Enum.Parse(typeof(StorageType), (string)p.Attribute("storage") ?? "String");
					e.Values[KeyOf(p)] = new StoredValue
					{
						Type = t, Value = Parse(t, p.Value), ReadOnly = (bool?)p.Attribute("readonly") ?? false,
						Name = (string)p.Attribute("label") ?? (p.Attribute("key") == null && p.Attribute("bip") == null ? (string)p.Attribute("name") : null),
					};
				}
				foreach (XElement en in x.Elements("Entity")) e.Entities[new Guid((string)en.Attribute("schema"))] = ReadEntity(en);
				(e as IModelFileData)?.Read(x);
				doc.Insert(e);
			}
			foreach (XElement b in root.Elements("Binding"))
			{
				SharedParameterElement spe = (SharedParameterElement)doc.GetElement(new ElementId(long.Parse((string)b.Attribute("parameter"))));
				CategorySet cats = new CategorySet();
				foreach (XElement c in b.Elements("Category")) cats.Insert(Category.GetCategory(doc, new ElementId(ParseCategory((string)c.Attribute("id")))));
				ElementBinding binding = (string)b.Attribute("kind") == "Type" ? (ElementBinding)new TypeBinding(cats) : new InstanceBinding(cats);
				doc.ParameterBindings.Map[spe.Id.Value] = (spe.GetDefinition(), binding, new ForgeTypeId((string)b.Attribute("group")));
			}
			return doc;
		}

		private static Entity ReadEntity(XElement en)
		{
			Schema schema = Schema.Lookup(new Guid((string)en.Attribute("schema")));
			Entity entity = new Entity(schema);
			foreach (XElement f in en.Elements("Field"))
			{
				Field field = schema.GetField((string)f.Attribute("name"));
				if (field.ContainerType == ContainerType.Map)
				{
					var map = (System.Collections.IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(field.KeyType, field.ValueType));
					foreach (XElement i in f.Elements("Item")) map[ParseSimple(field.KeyType, (string)i.Attribute("key"))] = ParseSimple(field.ValueType, i.Value);
					entity.Data[field.FieldName] = map;
				}
				else if (field.ContainerType == ContainerType.Array)
				{
					var list = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(field.ValueType));
					foreach (XElement i in f.Elements("Item")) list.Add(ParseSimple(field.ValueType, i.Value));
					entity.Data[field.FieldName] = list;
				}
				else entity.Data[field.FieldName] = ParseSimple(field.ValueType, f.Value);
			}
			return entity;
		}

		private static object ParseSimple(Type t, string s)
		{
			if (t == typeof(ElementId)) return new ElementId(long.Parse(s, Inv));
			if (t == typeof(Guid)) return new Guid(s);
			if (t == typeof(string)) return s;
			return Convert.ChangeType(s, t, Inv);
		}

		public static void Write(Document doc, string path)
		{
			XElement root = new XElement("Model", new XAttribute("title", doc.Title), new XAttribute("family", doc.IsFamilyDocument));
			HashSet<Guid> used = new HashSet<Guid>(doc.Elements.Values.SelectMany(e => e.Entities.Keys));
			foreach (Schema s in Schema.ListSchemas().Where(s => used.Contains(s.GUID)))
				root.Add(new XElement("Schema", new XAttribute("guid", s.GUID), new XAttribute("name", s.SchemaName ?? ""),
					s.Fields.Select(f => new XElement("Field", new XAttribute("name", f.FieldName), new XAttribute("container", f.ContainerType),
						new XAttribute("value", f.ValueType.AssemblyQualifiedName), f.KeyType == null ? null : new XAttribute("key", f.KeyType.AssemblyQualifiedName)))));
			foreach (Element e in doc.Elements.Values)
			{
				XElement x = new XElement("Element", new XAttribute("id", e.Id.Value), new XAttribute("class", e.GetType().Name), new XAttribute("name", e.Name ?? ""));
				if (e.CategoryId != ElementId.InvalidElementId) x.Add(new XAttribute("category", e.CategoryId.Value));
				if (e.TypeElementId != ElementId.InvalidElementId) x.Add(new XAttribute("type", e.TypeElementId.Value));
				if (e.LevelElementId != ElementId.InvalidElementId) x.Add(new XAttribute("level", e.LevelElementId.Value));
				if (e.HostElementId != ElementId.InvalidElementId) x.Add(new XAttribute("host", e.HostElementId.Value));
				if (e is ElementType et) x.Add(new XAttribute("family", et.FamilyName ?? ""));
				foreach (var kv in e.Values)
				{
					XElement p = new XElement("Param", new XAttribute("key", kv.Key), new XAttribute("storage", kv.Value.Type), Format(kv.Value.Value));
					if (kv.Value.ReadOnly) p.Add(new XAttribute("readonly", true));
					if (kv.Value.Name != null) p.Add(new XAttribute("label", kv.Value.Name));
					x.Add(p);
				}
				foreach (var kv in e.Entities)
				{
					XElement en = new XElement("Entity", new XAttribute("schema", kv.Key));
					foreach (var d in kv.Value.Data)
					{
						if (d.Value is System.Collections.IDictionary map)
							en.Add(new XElement("Field", new XAttribute("name", d.Key),
								map.Keys.Cast<object>().Select(k => new XElement("Item", new XAttribute("key", Format(k)), Format(map[k])))));
						else if (d.Value is System.Collections.IList list && !(d.Value is string))
							en.Add(new XElement("Field", new XAttribute("name", d.Key), list.Cast<object>().Select(i => new XElement("Item", Format(i)))));
						else en.Add(new XElement("Field", new XAttribute("name", d.Key), Format(d.Value)));
					}
					x.Add(en);
				}
				(e as IModelFileData)?.Write(x);
				root.Add(x);
			}
			foreach (var b in doc.ParameterBindings.Map)
				root.Add(new XElement("Binding", new XAttribute("parameter", b.Key), new XAttribute("kind", b.Value.Binding is TypeBinding ? "Type" : "Instance"),
					new XAttribute("group", b.Value.Group?.TypeId ?? ""), b.Value.Binding.Categories.Select(c => new XElement("Category", new XAttribute("id", c.Id.Value)))));
			new XDocument(root).Save(path);
		}
	}

	/// <summary>What an element class keeps in the model file beyond the common attributes.</summary>
	internal interface IModelFileData
	{
		void Read(XElement x);
		void Write(XElement x);
	}
}
